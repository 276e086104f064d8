/*
 * Docked console panel that sends Console output into the TB_Console list through a
 * TextBoxOutputter and keeps the entries in the shared Model.DataModel.model between visits.
 * UserControl_Loaded clears writeFlag on the previous static outputter and installs a new one as
 * Console.Out and as Global.Instance.Outputter. It then refills the list from ConsoleTextInfoList,
 * and UserControl_Unloaded copies the displayed entries back, so both handlers must run in pairs
 * for entries to persist. The remaining handlers read or write model flags for pause, console
 * mode, auto-scroll and index filters. They also offer a wrapped text search, copying, grouping by
 * Idx, double-click jumps into the script editor, and saving the list to a text file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using AvalonDock.Layout;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.UConsole
{
    /// <summary>
    /// ConsoleCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class ConsoleCtrl : Windows.DockUserControl
    {
        /// <summary>
        /// These are static, so every instance shares them; they colour an entry's border and its
        /// triangle glyph on hover, and the unselected border keeps a 0x60 alpha so it stays faint.
        /// </summary>
        static Brush borderUnselecttedBrush = "#60f0f0f0".ToBrush();
        static Brush trangleUnselecttedBrush = "#c0c0c0".ToBrush();
        static Brush borderSelecttedBrush = "#f0f0f0".ToBrush();
        static Brush trangleSelecttedBrush = "#f0f0f0".ToBrush();
        /// <summary>
        /// Only sets up the docked window here; Console output is not taken over until
        /// UserControl_Loaded runs.
        /// </summary>
        public ConsoleCtrl()
        {
            InitializeComponent();

            Init(Windows.ModeEnum.Control, false, 800, 400, "控制台".Map(), "&#xe710;", MainGrid, controlBar);
            this.TopMost = false;
            this.Transparent = true;
            this.EmbeddedMode = Windows.EmbeddedModeEnum.BottomDock;
        }

        /// <summary>
        /// Static, so one outputter is shared by every ConsoleCtrl; each load replaces it after
        /// clearing writeFlag on the one it displaces.
        /// </summary>
        internal static PublicAPI.Tools.TextBoxOutputter outputter =
            null;

        /// <summary>
        /// Takes over Console.Out at construction, passing false as the outputter's second
        /// argument, whereas UserControl_Loaded later builds another one with true.
        /// </summary>
        public ConsoleCtrl(bool record)
        {
            InitializeComponent();
            Init(Windows.ModeEnum.Control, false, 800, 400, "控制台".Map(), "&#xe710;", MainGrid, controlBar);
            this.TopMost = false;
            this.Transparent = true;
            this.EmbeddedMode = Windows.EmbeddedModeEnum.BottomDock;
            outputter = new PublicAPI.Tools.TextBoxOutputter(TB_Console, false);
            Console.SetOut(outputter);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The combo index equals the ConsoleModeEnum ordinal, the same cast that
            // CB_ConsoleMode_SelectionChanged applies in reverse.
            this.CB_ConsoleMode.SelectedIndex = (int)(Model.DataModel.model.ConsoleMode);

            // Loading always resumes tracing, even if the panel was paused when it was last
            // unloaded.
            Model.DataModel.model.StopTrace = false;

            // Clears writeFlag on the old outputter before the new one takes over Console.Out, so
            // the old and new outputters are not both left flagged.
            if (outputter != null)
                outputter.writeFlag = false;
            outputter = new PublicAPI.Tools.TextBoxOutputter(TB_Console, true);
            Model.Global.Instance.Outputter = outputter;
            Console.SetOut(outputter);
            // The list is rebuilt from the model snapshot that UserControl_Unloaded stored, so
            // entries survive an unload and reload.
            this.TB_Console.Items.Clear();

            if (Model.DataModel.model.ConsoleTextInfoList != null && Model.DataModel.model.ConsoleTextInfoList.Count > 0)
            {
                // The list's RenderSize is zeroed while the saved entries are added, then put back
                // to its earlier value.
                var size = TB_Console.RenderSize;
                TB_Console.RenderSize = new System.Windows.Size(0, 0);
                foreach (var item in Model.DataModel.model.ConsoleTextInfoList)
                {
                    this.TB_Console.Items.Add(item);
                }
                TB_Console.RenderSize = size;
            }
            // Binds to the Items collection's Count, so the label follows adds, clears and
            // restores; for example, 12 entries show the mapped label followed by ":12".
            TBK_RecordsCount.SetBinding(TextBlock.TextProperty, new Binding("Count") { Source = TB_Console.Items, Mode = BindingMode.OneWay, StringFormat = "当前记录数".Map() + ":{0}" });
        }

        /// <summary>
        /// Mirrors the model's filter index list into CB_Filter, and runs after every filter add,
        /// remove or clear.
        /// </summary>
        public void RefreshFilterComboBox()
        {
            this.CB_Filter.Items.Clear();

            foreach (var info in Model.DataModel.model.ConsoleFilterIdxList)
            {
                this.CB_Filter.Items.Add(info);
            }
        }

        /// <summary>
        /// Depth-first search for the first FrameworkElement whose Tag string equals name,
        /// returning null if there is none; a matching element is returned without searching its
        /// children, and non-FrameworkElement children are skipped together with their subtrees.
        /// </summary>
        public static FrameworkElement? GetControlByTag(DependencyObject parent, string name)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child != null)
                {
                    if (child.Tag as string == name)
                    {
                        return child; //找到了
                    }
                    else
                    {
                        var finder = GetControlByTag(child, name);
                        if (finder != null)
                        {
                            return finder; //递归找
                        }
                    }
                }
            }
            return null;
        }

        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        /// <summary>
        /// Empties only the displayed list; the model copy is overwritten with this list on the
        /// next unload.
        /// </summary>
        private void Btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            this.TB_Console.Items.Clear();
        }

        /// <summary>
        /// Drops the global outputter reference and snapshots the displayed entries into the model,
        /// replacing the earlier snapshot, for UserControl_Loaded to restore.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.Global.Instance.Outputter = null;
            if (outputter != null)
                outputter.writeFlag = false;

            Model.DataModel.model.ConsoleTextInfoList.Clear();
            Model.DataModel.model.ConsoleTextInfoList.AddRange(this.TB_Console.Items.OfType<PublicAPI.Tools.ConsoleTextInfo>());

        }
        /// <summary>
        /// Search state shared by FindNext, FindPrev and TB_Console_SelectionChanged: the last
        /// search text, a pointer into foundList, and the last wrapped match list.
        /// </summary>
        string finderPrev = "";
        int finder_Rptr = 0;
        List<PublicAPI.Tools.ConsoleTextInfo> foundList = new List<PublicAPI.Tools.ConsoleTextInfo>();

        /// <summary>
        /// Pause and resume only flip the model's StopTrace flag; loading the control also resets
        /// it to false.
        /// </summary>
        private void Click_Pause(object sender, RoutedEventArgs e)
        {
            Model.DataModel.model.StopTrace = true;
        }

        private void Click_Resume(object sender, RoutedEventArgs e)
        {
            Model.DataModel.model.StopTrace = false;
        }

        private void CB_ConsoleMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model.DataModel.model.ConsoleMode = (Model.DataModel.ConsoleModeEnum)(this.CB_ConsoleMode.SelectedIndex);

            // Entering Console_Watch mode empties the displayed list.
            if (Model.DataModel.model.ConsoleMode == Model.DataModel.ConsoleModeEnum.Console_Watch)
            {
                this.TB_Console.Items.Clear();
            }
        }

        private void Click_CancelFilter(object sender, RoutedEventArgs e)
        {
            // Acts only when the selected filter is a string; the model list is changed first,
            // then the combo is rebuilt from it.
            if (this.CB_Filter.SelectedItem != null && this.CB_Filter.SelectedItem is string finder)
            {
                Model.DataModel.model.ConsoleFilterIdxListRemove(finder);
                RefreshFilterComboBox();
            }
        }

        private void Click_ClearFilter(object sender, RoutedEventArgs e)
        {
            Model.DataModel.model.ConsoleFilterIdxListClear();
            RefreshFilterComboBox();
        }

        private void MI_Copy(object sender, RoutedEventArgs e)
        {
            // Exceptions from the clipboard call are swallowed, so a failed copy leaves no trace.
            if (this.TB_Console.SelectedItem != null)
            {
                var info = (PublicAPI.Tools.ConsoleTextInfo)(this.TB_Console.SelectedItem);
                try
                {
                    System.Windows.Forms.Clipboard.SetText(info.Text);
                }
                catch
                {

                }
            }
        }

        private void MI_Filter(object sender, RoutedEventArgs e)
        {
            if (this.TB_Console.SelectedItem != null)
            {
                var info = (PublicAPI.Tools.ConsoleTextInfo)(this.TB_Console.SelectedItem);
                // The selected entry's Idx is stored as a string filter, matching the string type
                // that Click_CancelFilter expects from CB_Filter.
                Model.DataModel.model.ConsoleFilterIdxListAdd(info.Idx.ToString());
                RefreshFilterComboBox();
            }
        }


        /// <summary>
        /// Ptr to struct POINT
        /// </summary>
        [DllImport("user32")]
        private static extern int GetCaretPos(out Point p);


        private void CB_Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Hover handlers find the Polygon tagged "triangle" inside the hovered Border and switch
        /// both the border and the triangle to the matching brush pair.
        /// </summary>
        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            var triangle = GetControlByTag(border, "triangle") as Polygon;
            border.BorderBrush = borderSelecttedBrush;
            triangle.Fill = trangleSelecttedBrush;
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            var triangle = GetControlByTag(border, "triangle") as Polygon;
            border.BorderBrush = borderUnselecttedBrush;
            triangle.Fill = trangleUnselecttedBrush;
        }

        /// <summary>
        /// A left click sets Show on every entry with the clicked entry's Idx to the opposite of
        /// the last such entry's value, so a mixed group becomes uniform; if that last entry shows,
        /// all are hidden.
        /// </summary>
        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var border = sender as Border;
                var data = (PublicAPI.Tools.ConsoleTextInfo)border.DataContext;
                var last = this.TB_Console.Items
                   .Cast<PublicAPI.Tools.ConsoleTextInfo>()
                   .Where(x => x.Idx == data.Idx).LastOrDefault();
                var sameList = this.TB_Console.Items
                   .Cast<PublicAPI.Tools.ConsoleTextInfo>()
                   .Where(x => x.Idx == data.Idx).ToList();
                if (sameList.Count > 0 && last != null)
                {
                    foreach (var item in sameList)
                    {
                        if (last.Show)
                            item.Show = false;
                        else
                            item.Show = true;
                    }
                }
            }
        }

        private void Click_FindNext(object sender, RoutedEventArgs e)
        {
            var finder = TB_Find.Text;


            // Changing the search text restarts the pointer at the head of the match list.
            if (finder != finderPrev)
            {
                finder_Rptr = 0;

            }
            finderPrev = finder;

            if (finder == "") return;
            int currentIdx = -1;
            // With no selection the search starts at index 0, so the list covers every item in
            // order.
            if (this.TB_Console.SelectedItem == null)
                currentIdx = 0;
            else
                currentIdx = this.TB_Console.Items.IndexOf(this.TB_Console.SelectedItem);
            // Matches from the selection to the end come first, then those before it, wrapping
            // around the selection; with 5 items, selection at 3 and matches at 1 and 4, the list
            // is [4, 1].
            foundList = this.TB_Console.Items
               .Cast<PublicAPI.Tools.ConsoleTextInfo>().Skip(currentIdx)
               .Where(x => x.Text.Contains(finder)).ToList();

            var temp = this.TB_Console.Items
               .Cast<PublicAPI.Tools.ConsoleTextInfo>().Take(currentIdx)
               .Where(x => x.Text.Contains(finder)).ToList();
            foundList.AddRange(temp);

            // A pointer past the end wraps back to the first match.
            if (finder_Rptr >= foundList.Count)
                finder_Rptr = 0;
            // SelectedItem is set before the pointer moves, so the SelectionChanged check sees the
            // match and keeps the pointer. The list starts at the new selection, so 1 is the next
            // match.
            if (finder_Rptr >= 0 && finder_Rptr < foundList.Count)
            {
                // Example: with the selection at 3 and matches at 1, 3 and 4, the first press
                // builds [3, 4, 1] and keeps 3, the next press reads pointer 1 and selects 4, and
                // from 4 the list [4, 1, 3] leads to 1.
                var info = foundList[finder_Rptr];
                if (info != null)
                {
                    this.TB_Console.SelectedItem = info;
                    this.TB_Console.ScrollIntoView(info);

                }
                finder_Rptr = 1;

            }
        }

        /// <summary>
        /// Builds the same wrapped list as FindNext and takes its last entry, the nearest earlier
        /// match, wrapping to the end when none precede.
        /// </summary>
        private void Click_FindPrev(object sender, RoutedEventArgs e)
        {
            var finder = TB_Find.Text;

            if (finder != finderPrev)
            {
                finder_Rptr = 0;

            }
            finderPrev = finder;

            if (finder == "") return;
            int currentIdx = -1;
            if (this.TB_Console.SelectedItem == null)
                currentIdx = 0;
            else
                currentIdx = this.TB_Console.Items.IndexOf(this.TB_Console.SelectedItem);
            foundList = this.TB_Console.Items
               .Cast<PublicAPI.Tools.ConsoleTextInfo>().Skip(currentIdx)
               .Where(x => x.Text.Contains(finder)).ToList();

            var temp = this.TB_Console.Items
               .Cast<PublicAPI.Tools.ConsoleTextInfo>().Take(currentIdx)
               .Where(x => x.Text.Contains(finder)).ToList();
            foundList.AddRange(temp);

            // Example: with the selection at 3 and matches at 1 and 4, the list is [4, 1] and 1 is
            // chosen; with only later matches, as in [4], the last entry wraps to the end.
            if (foundList.Count > 0)
                finder_Rptr = foundList.Count - 1;
            if (finder_Rptr >= 0 && finder_Rptr < foundList.Count)
            {
                var info = foundList[finder_Rptr];
                if (info != null)
                {
                    this.TB_Console.SelectedItem = info;
                    this.TB_Console.ScrollIntoView(info);

                }
                // Leaves the pointer at 1 as FindNext does, so a following FindNext with the same
                // text reads entry 1 of its own list.
                finder_Rptr = 1;

            }
        }

        private void TB_Console_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Auto-scroll is on only while the view rests at the bottom; for example, offset 500
            // of 500 scrollable sets it, and any smaller offset clears it.
            var scoll = e.OriginalSource as ScrollViewer;
            if (e.VerticalOffset == scoll.ScrollableHeight)
            {
                Model.DataModel.model.ConsoleAutoScrollFlag = true;
            }
            else
            {
                Model.DataModel.model.ConsoleAutoScrollFlag = false;
            }
        }

        private void TB_Console_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the user picks an item other than the current match, the pointer resets to 0,
            // so the next FindNext starts from a list headed at that item.
            if (finder_Rptr >= 0 && finder_Rptr < foundList.Count)
            {
                if ((object)foundList[finder_Rptr] != this.TB_Console.SelectedItem)
                {
                    finder_Rptr = 0;

                }
            }
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseLeftButtonDownProcess(sender, e);

        }

        /// <summary>
        /// A double-click on an entry whose text contains the mapped trace marker reads a file name
        /// and line number from it and moves the script editor there.
        /// </summary>
        private void ListItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (this.TB_Console.SelectedItem is PublicAPI.Tools.ConsoleTextInfo info)
                {
                    if (info.Text.Contains("可能的异常跟踪双击自动跳转".Map()))
                    {
                        try
                        {
                            if (Model.Global.Instance?.ScriptEditor?.ScriptEditorCtrl != null)
                            {
                                // Takes the text between the mapped file label and the line label,
                                // skipping 4 characters after the first and dropping 2 before the
                                // second; the line number is cut the same way up to the function
                                // label. A parse or editor failure lands in the empty catch.
                                var filename = info.Text.Substring(info.Text.IndexOf("文件".Map()) + 4, info.Text.IndexOf("行号".Map()) - info.Text.IndexOf("文件".Map()) - 4 - 2);
                                var line = Convert.ToInt32(info.Text.Substring(info.Text.IndexOf("行号".Map()) + 4, info.Text.IndexOf("可能的所在函数".Map()) - info.Text.IndexOf("行号".Map()) - 4 - 2));
                                Model.Global.Instance.ScriptEditor.ScriptEditorCtrl.MoveTo(new ScriptEditor.EditorEntity.PositionRecord(filename, line, 0));

                            }
                        }
                        catch
                        {

                        }


                    }

                }
            }
        }

        private void SaveConsoleText(object sender, RoutedEventArgs e)
        {
            // Returns without opening a dialog when the list is empty.
            if (TB_Console.Items == null || TB_Console.Items.Count == 0) return;
            var sb = new System.Text.StringBuilder();
            foreach (var item in this.TB_Console.Items)
            {
                // Each entry's Text becomes one CRLF-terminated line, in list order.
                if (item is PublicAPI.Tools.ConsoleTextInfo info)
                    sb.Append(info.Text + "\r\n");
            }
            //弹出PC文件夹路径保存
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Title = "文件保存路径".Map();
            sfd.Filter = @"(*.txt)|*.txt";
            sfd.AddExtension = true;
            // Writes the file as UTF-8 only when the dialog is confirmed, so cancelling saves
            // nothing.
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.IO.File.WriteAllText(sfd.FileName, sb.ToString(), System.Text.Encoding.UTF8);
            }
        }
    }
}
