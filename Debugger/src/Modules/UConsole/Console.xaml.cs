/*
 * Runs a dockable console panel that captures everything written through System.Console into a
 * list of ConsoleTextInfo entries. On load it makes a new TextBoxOutputter the process-wide
 * console writer and restores the entries held in DataModel.model. On unload it copies the list
 * back into the model, so a later load can show it again. The panel also supports pausing the
 * trace, filtering by entry Idx, collapsing entries that share an Idx, wrap-around text search,
 * opening a script file from an exception trace line, copying a line and saving all lines to a
 * text file.
 */
using Debugger.Model;
using Debugger.Modules.ScriptEditor.EditorEntity;
using Debugger.PublicAPI.Tools;
using Debugger.Viewer.View;
using Debugger.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static Debugger.PublicAPI.Tools.ConsoleTextInfo;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.Forms.DataFormats;
using Grid = System.Windows.Controls.Grid;
using ListBox = System.Windows.Controls.ListBox;
using MenuItem = System.Windows.Controls.MenuItem;
using Message = System.Windows.Forms.Message;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Debugger.Modules.UConsole
{
    /// <summary>
    ///     ConsoleCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class ConsoleCtrl : DockUserControl
    {
        /// <summary>
        /// Shared by every instance: each load replaces it, and the previous writer has its
        /// writeFlag cleared first so that only the newest one is active.
        /// </summary>
        internal static TextBoxOutputter outputter;

        [DllImport("user32", EntryPoint = "GetCaretPos")]
        private static extern int GetCaretPos(out Point p);

        /// <summary>
        /// Matches from the last search, rotated so the entry at the selected index comes first and
        /// the matches before the selection come last.
        /// </summary>
        List<ConsoleTextInfo> foundList = new List<ConsoleTextInfo>();

        /// <summary>
        /// Index into foundList of the match the next forward search selects; after a hit it is set
        /// to 1, the first match past the now-selected one.
        /// </summary>
        private int finder_Rptr = 0;
        /// <summary>
        /// Search text of the previous search; when the text changes, finder_Rptr restarts at 0.
        /// </summary>
        private string finderPrev = "";

        /// <summary>
        /// Hover colours for each expander's border and its triangle, chosen by the mouse enter and
        /// leave handlers.
        /// </summary>
        private static Brush borderUnselecttedBrush = CoreHelper.ToBrush("#60f0f0f0");
        private static Brush trangleUnselecttedBrush = CoreHelper.ToBrush("#c0c0c0");
        private static Brush borderSelecttedBrush = CoreHelper.ToBrush("#f0f0f0");
        private static Brush trangleSelecttedBrush = CoreHelper.ToBrush("#f0f0f0");

        public ConsoleCtrl()
        {
            InitializeComponent();
            // Both constructors use the same Init arguments and docking settings; only the second
            // also redirects console output at construction time.
            Init(ModeEnum.Control, false, 800, 400, CoreHelper.Map("控制台"), "&#xe710;", MainGrid, controlBar);
            TopMost = false;
            Transparent = true;
            EmbeddedMode = EmbeddedModeEnum.BottomDock;
        }

        public ConsoleCtrl(bool record)
        {
            InitializeComponent();
            Init(ModeEnum.Control, false, 800, 400, CoreHelper.Map("控制台"), "&#xe710;", MainGrid, controlBar);
            TopMost = false;
            Transparent = true;
            EmbeddedMode = EmbeddedModeEnum.BottomDock;
            // A writer built here with false is replaced by UserControl_Loaded, which builds one
            // with true.
            outputter = new TextBoxOutputter(TB_Console, false);
            System.Console.SetOut(outputter);
        }

        #region  Uctl

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CB_ConsoleMode.SelectedIndex = (int)DataModel.model.ConsoleMode;
            DataModel.model.StopTrace = false;
            // The old writer is switched off before the new one takes over.
            if (outputter != null) outputter.writeFlag = false;
            outputter = new TextBoxOutputter(TB_Console, true);

            Global.Instance.Outputter = outputter;
            System.Console.SetOut(outputter);
            #region 加载所有的文本

            TB_Console.Items.Clear();
            if (DataModel.model.ConsoleTextInfoList != null && DataModel.model.ConsoleTextInfoList.Count > 0)
            {
                // The render size is set to zero during the bulk add and restored afterwards.
                var size = TB_Console.RenderSize;
                TB_Console.RenderSize = new Size(0, 0);

                foreach (var obj in DataModel.model.ConsoleTextInfoList)
                {
                    TB_Console.Items.Add(obj);
                }

                TB_Console.RenderSize = size;
            }

            #region 设置个数

            // The count label follows TB_Console.Items through a one-way binding, so clearing or
            // adding entries updates it with no further code.
            TBK_RecordsCount.SetBinding(TextBlock.TextProperty, new Binding("Count")
            {
                Source = TB_Console.Items,
                Mode = BindingMode.OneWay,
                StringFormat = CoreHelper.Map("当前记录数") + ":{0}"
            });

            #endregion
            #endregion
        }

        /// <summary>
        ///     刷新过滤器
        /// </summary>
        public void RefreshFilterComboBox()
        {
            CB_Filter.Items.Clear();

            foreach (var str in DataModel.model.ConsoleFilterIdxList)
            {
                CB_Filter.Items.Add(str);
            }
        }

        /// <summary>
        /// Searches the visual tree depth first and returns the first FrameworkElement whose Tag is
        /// a string equal to name, or null. Children that are not FrameworkElement are neither
        /// matched nor descended into.
        /// </summary>
        public static FrameworkElement GetControlByTag(DependencyObject parent, string name)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child != null)
                {
                    if ((child.Tag as string) == name)
                    {
                        return child;
                    }

                    var obj = GetControlByTag(child, name);
                    if (obj != null)
                    {
                        return obj;
                    }
                }
            }

            return null;
        }

        #endregion

        #region  Listener

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Only the on-screen list is cleared; the model keeps its previous entries until
            // Unloaded overwrites them.
            TB_Console.Items.Clear();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.Instance.Outputter=null;
            if (outputter != null) outputter.writeFlag = false;
            // The model list is replaced, not appended to, so each unload stores exactly the
            // entries visible at that moment, for UserControl_Loaded to restore.
            DataModel.model.ConsoleTextInfoList.Clear();
            DataModel.model.ConsoleTextInfoList.AddRange(TB_Console.Items.OfType<ConsoleTextInfo>());
        }

        private void Click_Pause(object sender, RoutedEventArgs e)
        {
            // Pause and resume only toggle StopTrace in the model.
            DataModel.model.StopTrace = true;
        }

        private void Click_Resume(object sender, RoutedEventArgs e)
        {
            DataModel.model.StopTrace = false;
        }

        private void CB_ConsoleMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The combo box index is cast straight to ConsoleModeEnum, so the item order in the
            // combo box must match the enum values. Switching to Console_Watch empties the list.
            DataModel.model.ConsoleMode = (DataModel.ConsoleModeEnum)CB_ConsoleMode.SelectedIndex;
            if (DataModel.model.ConsoleMode == DataModel.ConsoleModeEnum.Console_Watch)
            {
                TB_Console.Items.Clear();
            }
        }

        private void Click_CancelFilter(object sender, RoutedEventArgs e)
        {
            // Only a string selection is removed from the model's filter list; the combo box is
            // then rebuilt from the model.
            if (CB_Filter.SelectedItem != null && CB_Filter.SelectedItem is string)
            {
                DataModel.model.ConsoleFilterIdxListRemove(CB_Filter.SelectedItem as string);
                RefreshFilterComboBox();
            }
        }

        private void Click_ClearFilter(object sender, RoutedEventArgs e)
        {
            DataModel.model.ConsoleFilterIdxListClear();
            RefreshFilterComboBox();
        }

        private void MI_Copy(object sender, RoutedEventArgs e)
        {
            if (TB_Console.SelectedItem != null)
            {
                // Clipboard failures are swallowed, so a failed copy leaves the clipboard
                // unchanged and shows no error.
                ConsoleTextInfo item = (ConsoleTextInfo)TB_Console.SelectedItem;
                try
                {
                    System.Windows.Forms.Clipboard.SetText(item.Text);
                }
                catch//偶现一个问题，始终无法解决
                { }
            }
        }

        private void MI_Filter(object sender, RoutedEventArgs e)
        {
            if (TB_Console.SelectedItem != null)
            {
                ConsoleTextInfo item = (ConsoleTextInfo)TB_Console.SelectedItem;
                // The filter stores the entry's Idx as text, so it applies to every entry sharing
                // that Idx, not just the selected line.
                DataModel.model.ConsoleFilterIdxListAdd(item.Idx.ToString());
                RefreshFilterComboBox();
            }
        }

        #endregion

        private void CB_Filter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each hover handler assumes the border holds a Polygon tagged "triangle" in its
            // visual tree.
            Border _Border = sender as Border;
            Polygon _Polygon = GetControlByTag(_Border, "triangle") as Polygon;
            _Border.BorderBrush = borderSelecttedBrush;
            _Polygon.Fill = trangleSelecttedBrush;
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border _Border = sender as Border;
            Polygon _Polygon = GetControlByTag(_Border, "triangle") as Polygon;
            _Border.BorderBrush = borderUnselecttedBrush;
            _Polygon.Fill = trangleUnselecttedBrush;
        }

        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                Border _Border = sender as Border;
                Polygon _Polygon = GetControlByTag(_Border, "triangle") as Polygon;

                RotateTransform r = _Polygon.RenderTransform as RotateTransform;
                ConsoleTextInfo data = (ConsoleTextInfo)_Border.DataContext;
                // The last entry with the clicked Idx decides the new state, and every entry with
                // that Idx gets the opposite. For example, if the last entry has Show true, all
                // entries in the group get Show false. A non-empty msgs means group is non-null.
                var group = TB_Console.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == data.Idx).LastOrDefault();
                var msgs = TB_Console.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == data.Idx).ToList();

                if (msgs.Count > 0)
                {
                    if (group != null)
                    {
                        foreach (var item in msgs)
                        {
                            if (group.Show)
                                item.Show = false;
                            else
                                item.Show = true;
                        }
                    }
                }
            }
        }

        private void Click_FindNext(object sender, RoutedEventArgs e)
        {
            string finder = TB_Find.Text;
            // Changing the search text restarts the search at the first entry of the rotated list.
            if (finder != finderPrev)
            {
                finder_Rptr = 0;
            }
            finderPrev = finder;
            if (finder == "") return;
            int curidx = 0;
            if (TB_Console.SelectedItem == null)
                curidx = 0;
            else
                curidx = TB_Console.Items.IndexOf(TB_Console.SelectedItem);

            //完全不匹配的情况，是无越界问题
            foundList = TB_Console.Items.Cast<ConsoleTextInfo>().Skip(curidx).Where(x => x.Text.Contains(finder)).ToList();
            //查找从0开始到当前点的所有符合数据
            var _founList = TB_Console.Items.Cast<ConsoleTextInfo>().Take(curidx).Where(x=>x.Text.Contains(finder)).ToList();
            // foundList now holds the matches from the selection to the end, followed by those
            // before it. Example: matches at 2, 5 and 9 with the selection at 5 give [5, 9, 2];
            // with the pointer at 1 the next search selects 9, then [9, 2, 5] selects 2.
            foundList.AddRange(_founList);
            //当下一个不存在时，跳转到list的第一个
            if (finder_Rptr >= foundList.Count)
            {
                // Past the end wraps to the first match. With a single match, or when the pointer
                // is 1 but only one match exists, this picks entry 0.
                finder_Rptr = 0;
            }

            if (finder_Rptr >= 0 && finder_Rptr < foundList.Count)
            {
                var finded = foundList[finder_Rptr];
                if (finded != null)
                {
                    TB_Console.SelectedItem = finded;
                    TB_Console.ScrollIntoView(finded);
                }
                // Setting SelectedItem above raises TB_Console_SelectionChanged while the pointer
                // still names the chosen match, so it is not reset there.
                finder_Rptr = 1;
            }
        }

        private void Click_FindPrev(object sender, RoutedEventArgs e)
        {
            string finder = TB_Find.Text;
            if (finder != finderPrev)
            {
                finder_Rptr = 0;
            }
            finderPrev = finder;
            if (finder == "") return;
            int curidx = 0;
            if (TB_Console.SelectedItem == null)
                curidx = 0;
            else
                curidx = TB_Console.Items.IndexOf(TB_Console.SelectedItem);
            // Same rotation as the forward search: selection onward first, earlier matches last.
            foundList = TB_Console.Items.Cast<ConsoleTextInfo>().Skip(curidx).Where(x => x.Text.Contains(finder)).ToList();
            var _founList = TB_Console.Items.Cast<ConsoleTextInfo>().Take(curidx).Where(x => x.Text.Contains(finder)).ToList();
            foundList.AddRange(_founList);
            // Stepping back takes the last entry of the rotated list, the nearest earlier match,
            // and wraps to the end when none precede.
            if (foundList.Count > 0) finder_Rptr = foundList.Count - 1;
            if (finder_Rptr >= 0 && finder_Rptr < foundList.Count)
            {
                var finded = foundList[finder_Rptr];
                if (finded != null)
                {
                    TB_Console.SelectedItem = finded;
                    TB_Console.ScrollIntoView(finded);
                }
                // Leaves the pointer at 1, so a following forward search selects the match after
                // the newly selected one.
                finder_Rptr = 1;
            }
        }

        private void TB_Console_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The auto-scroll flag is set only when the vertical offset equals the scrollable
            // height exactly, that is, the list is scrolled fully to the bottom.
            var scrollViewer = e.OriginalSource as ScrollViewer;
            //当列表滚动到末尾，获取了自动滚动的功能，否则关闭
            if (e.VerticalOffset == scrollViewer.ScrollableHeight)
            {
                DataModel.model.ConsoleAutoScrollFlag = true;
            }
            else
            {
                DataModel.model.ConsoleAutoScrollFlag = false;
            }
        }

        private void TB_Console_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // If the user selects an entry other than the current match, the pointer drops to 0,
            // so the next forward search starts at the selected entry when it matches, or else at
            // the first match after it.
            if (finder_Rptr < 0 || finder_Rptr >= foundList.Count) return;
            if (foundList[finder_Rptr] != TB_Console.SelectedItem)
            {
                finder_Rptr = 0;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseLeftButtonDownProcess(sender, e);
        }

        /// <summary>
        /// 列表项鼠标左键双击
        /// </summary>
        private void ListItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs only on a double click of an entry whose text contains the mapped
            // exception-trace marker, and only when a script editor is open.
            if (e.ClickCount == 2)
            {
                var item = TB_Console.SelectedItem as ConsoleTextInfo;
                if (item != null)
                {
                    if (item.Text.Contains(CoreHelper.Map("可能的异常跟踪双击自动跳转")))
                    {
                        try
                        {
                            if (Global.Instance?.ScriptEditor?.ScriptEditorCtrl != null)
                            {
                                var text = item.Text;
                                // The file name starts 4 characters after the mapped file marker
                                // and ends 2 characters before the line marker. Example: markers
                                // at 10 and 40 give Substring(14, 24), characters 14 to 37.
                                var file = text.Substring(text.IndexOf(CoreHelper.Map("文件")) + 4, text.IndexOf(CoreHelper.Map("行号")) - text.IndexOf(CoreHelper.Map("文件")) - 4 - 2);
                                // The line number is cut the same way, between the line marker and
                                // the function marker. Any parse or range error is swallowed by
                                // the empty catch and the editor does not move.
                                var line = Convert.ToInt32(text.Substring(text.IndexOf(CoreHelper.Map("行号")) + 4, text.IndexOf(CoreHelper.Map("可能的所在函数")) - text.IndexOf(CoreHelper.Map("行号")) - 4 - 2));
                                Global.Instance.ScriptEditor.ScriptEditorCtrl.MoveTo(new PositionRecord(file, line, 0));
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        private void SaveConsoleText(object sender, RoutedEventArgs e)
        {
            // An empty list returns before the dialog opens, so no file is created.
            if (TB_Console.Items == null || TB_Console.Items.Count == 0) return;
            var sb = new System.Text.StringBuilder();
            foreach (var itm in TB_Console.Items)
            {
                var txt = itm as ConsoleTextInfo;
                // Entries that are not ConsoleTextInfo are skipped. Each kept line ends in CRLF.
                if (txt != null) sb.Append(txt.Text + "\r\n");
            }
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Title = CoreHelper.Map("文件保存路径");
            dlg.Filter = "(*.txt)|*.txt";
            dlg.AddExtension = true;
            // The file is written only when the dialog returns OK, as UTF-8 text; an existing file
            // at that path is overwritten.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                File.WriteAllText(dlg.FileName, sb.ToString(), System.Text.Encoding.UTF8);
            }
        }
    }
}
