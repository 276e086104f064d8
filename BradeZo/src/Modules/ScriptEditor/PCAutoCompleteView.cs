using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ScintillaNET;
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// The script editor's completion list: a popup under the caret of the active Scintilla that
    /// shows the items matching the word being typed. Up/Down choose, Enter or Tab put the chosen
    /// text in place of the word, Escape closes; the chosen item's declaration shows beside it.
    /// </summary>
    public class PCAutoCompleteView
    {
        private readonly EditorEntity editor;
        private readonly Popup popup;
        private readonly ListBox listBox;
        private Scintilla target;
        private List<PCAutoCompleteInfo> items = new List<PCAutoCompleteInfo>();
        private ShowSymbolInfoPopup symbolInfo;

        public PCAutoCompleteView(EditorEntity editor)
        {
            this.editor = editor;
            listBox = new ListBox { DisplayMemberPath = nameof(PCAutoCompleteInfo.Text), MaxHeight = 240, MinWidth = 200 };
            listBox.MouseDoubleClick += (s, e) => Insert();
            listBox.SelectionChanged += ListBox_SelectionChanged;
            popup = new Popup { Child = listBox, StaysOpen = true, Placement = PlacementMode.Relative, AllowsTransparency = true };
        }

        /// <summary>
        /// The shortest typed fragment that opens the list.
        /// </summary>
        public int MinFragmentLength { get; set; } = 1;

        public bool IsShown => popup.IsOpen;

        /// <summary>
        /// Follows another editor: keys in it drive the list from now on.
        /// </summary>
        public void TargetSettings(Scintilla scintilla)
        {
            // Re-targeting the same editor returns early, so its KeyDown handler is never attached
            // twice.
            if (target == scintilla)
                return;
            if (target != null)
                target.KeyDown -= Target_KeyDown;
            // The list is closed before switching, so a list opened for the previous editor does
            // not stay up over the new one.
            Close();
            target = scintilla;
            if (target != null)
                target.KeyDown += Target_KeyDown;
        }

        /// <summary>
        /// The candidates for the word at the caret; null closes the list.
        /// </summary>
        public void SetAutocompleteItems(List<PCAutoCompleteInfo> list)
        {
            // Null is stored as an empty list, so a later Refresh never iterates null.
            items = list ?? new List<PCAutoCompleteInfo>();
            if (list == null)
            {
                Close();
                return;
            }
            Refresh();
        }

        private string Fragment()
        {
            int pos = target.CurrentPosition;
            // With onlyWordCharacters true the start stops at the first non-word character, so
            // right after a '.' start equals pos and the fragment is empty.
            int start = target.WordStartPosition(pos, true);
            return target.GetTextRange(start, pos - start);
        }

        private void Refresh()
        {
            if (target == null)
                return;
            string fragment = Fragment();
            // At the default MinFragmentLength of 1 an empty fragment closes here, so the
            // list-everything branch below is reached only when MinFragmentLength is 0.
            if (fragment.Length < MinFragmentLength)
            {
                Close();
                return;
            }
            List<PCAutoCompleteInfo> shown = new List<PCAutoCompleteInfo>();
            foreach (var item in items)
            {
                if (item?.Text == null)
                    continue;
                // An empty fragment (after a '.') lists every candidate.
                item.Result = fragment.Length == 0 ? PCAutoCompleteInfo.CompareResult.Visible : item.Compare(fragment);
                if (item.Result != PCAutoCompleteInfo.CompareResult.Hidden)
                    shown.Add(item);
            }
            if (shown.Count == 0)
            {
                Close();
                return;
            }
            // Sorted by Text, with the first item preselected, so Enter or Tab always has
            // something to insert.
            listBox.ItemsSource = shown.OrderBy(x => x.Text).ToList();
            listBox.SelectedIndex = 0;
            PlaceAtCaret();
            popup.IsOpen = true;
        }

        private void PlaceAtCaret()
        {
            // The offsets are measured in target but applied relative to the active document's
            // editor, so the list sits under the caret only when these are the same control.
            var host = editor.ActiveDocument?.Scintilla;
            if (host == null)
                return;
            int pos = target.CurrentPosition;
            // One line height plus two pixels below the caret, so the list opens under the typed
            // line instead of covering it.
            Point point = new Point(target.PointXFromPosition(pos), target.PointYFromPosition(pos) + target.Font.Height + 2);
            var source = PresentationSource.FromVisual(host);
            if (source?.CompositionTarget != null)
                point = source.CompositionTarget.TransformFromDevice.Transform(point);
            popup.PlacementTarget = host;
            popup.HorizontalOffset = point.X;
            popup.VerticalOffset = point.Y;
        }

        public void Close()
        {
            popup.IsOpen = false;
            symbolInfo?.SetVisible(false);
        }

        /// <summary>
        /// Puts the chosen item's text in place of the typed fragment.
        /// </summary>
        private void Insert()
        {
            if (target == null || !(listBox.SelectedItem is PCAutoCompleteInfo item))
                return;
            int pos = target.CurrentPosition;
            int start = target.WordStartPosition(pos, true);
            // Selects from the caret back to the word start, so ReplaceSelection swaps the whole
            // fragment, e.g. "Cons" becomes "Console".
            target.SetSelection(pos, start);
            target.ReplaceSelection(item.Text);
            Close();
        }

        private void Target_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // While the list is closed, every key goes to the editor untouched.
            if (!popup.IsOpen)
                return;
            int count = listBox.Items.Count;
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Down:
                    // Clamped at both ends: Down on the last item and Up on the first leave the
                    // selection where it is.
                    listBox.SelectedIndex = Math.Min(listBox.SelectedIndex + 1, count - 1);
                    break;
                case System.Windows.Forms.Keys.Up:
                    listBox.SelectedIndex = Math.Max(listBox.SelectedIndex - 1, 0);
                    break;
                case System.Windows.Forms.Keys.Enter:
                case System.Windows.Forms.Keys.Tab:
                    Insert();
                    break;
                case System.Windows.Forms.Keys.Escape:
                    Close();
                    break;
                default:
                    // Other keys return before Handled is set, so ordinary typing still reaches
                    // the editor.
                    return;
            }
            listBox.ScrollIntoView(listBox.SelectedItem);
            e.Handled = true;
            // Without SuppressKeyPress, Enter and Tab would also put a newline or tab into the
            // editor after the insert.
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Shows the declaration and comments of the chosen member beside the list.
        /// </summary>
        private async void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (target == null || !(listBox.SelectedItem is PCAutoCompleteInfo item) || editor.ActiveDocument == null)
                return;
            List<MemberXmlInfo> infos = null;
            try
            {
                // A failed lookup is swallowed and only hides the declaration panel.
                infos = await editor.FindSymbolsExtension(target, target.CurrentPosition, item.Text);
            }
            catch
            {
            }
            // IsOpen is checked again after the await, because the list may have closed while the
            // lookup ran.
            if (infos == null || infos.Count == 0 || !popup.IsOpen)
            {
                symbolInfo?.SetVisible(false);
                return;
            }
            if (symbolInfo == null)
                symbolInfo = new ShowSymbolInfoPopup(editor, this, infos) { PlacementTarget = listBox, Placement = PlacementMode.Right };
            else
            {
                symbolInfo.MxiList = infos;
                symbolInfo.Refresh();
            }
            symbolInfo.SetVisible(true);
        }
    }
}
