/*
 * Shows the text lines of an Endpoint's editor as a scrolling console with pause, clear, a size
 * limit and text search. Init subscribes to Model.Editor.Items, and each added string becomes a
 * timestamped ConsoleItem in ConsoleOutput, the collection the view lists. The oldest rows are
 * dropped to respect BufferCount, which the checkbox switches between 64 and 1024. SearchNext
 * scrolls to matches one at a time, and skipIdx remembers which rows it has already visited.
 * Unloading detaches the handler and clears Model.EditorView.
 */
using BradeZo.UControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    public partial class EditorTextArea : UserControl, INotifyPropertyChanged, IEditor
    {
        public ObservableCollection<ConsoleItem> ConsoleOutput
        {
            get => consoleOutput;
            set { consoleOutput = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Upper limit on ConsoleOutput rows; the checkbox handler sets it to 64 or 1024.
        /// </summary>
        public int BufferCount { get; set; } = 64;
        /// <summary>
        /// 控制台是否暂停运行
        /// </summary>
        public bool Pause { get; set; } = false;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 实体
        /// </summary>
        public Endpoint Model { get; set; }

        /// <summary>
        /// Starts with one placeholder item, which stays until it is cleared or trimmed as the
        /// oldest row.
        /// </summary>
        private ObservableCollection<ConsoleItem> consoleOutput = new ObservableCollection<ConsoleItem>() { new ConsoleItem("空...") };
        
        /// <summary>
        /// This holds the rows SearchNext has already jumped to, so each Enter or 搜索 click moves on
        /// to the next match. It is emptied on new items, a reset, or a new search term.
        /// </summary>
        List<ConsoleItem> skipIdx = new List<ConsoleItem>();

        /// <summary>
        /// 创建控制台对象
        /// </summary>
        /// <param name="endpoint">关联的实体对象</param>
        public EditorTextArea(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Registering this control as the model's view is undone in UserControl_Unloaded,
            // which also removes the handler added below.
            Model.EditorView = this;
            Model.Editor.Items.CollectionChanged += Items_CollectionChanged;
        }
        /// <summary>
        /// 添加时滚动到底部
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The whole update, including the change to ConsoleOutput and the scroll, runs inside
            // the action given to RunByUiThread.
            ThreadInvoker.Instance.RunByUiThread(new Action(() =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // While paused, added lines are dropped, not queued, so they never appear
                    // after ResumeClick.
                    if (Pause) return;
                    // New rows shift positions, so previous search progress is discarded and the
                    // next search restarts from the top.
                    skipIdx.Clear();
                    foreach (var dat in e.NewItems)
                    {
                        // Items that are not strings become ConsoleItems with null Text.
                        var item = new ConsoleItem(dat as string);
                        ConsoleOutput.Add(item);
                    }

                    // Removes one oldest row: with BufferCount 64, the 65th row pushes out row 0
                    // and the count is back to 64.
                    if (ConsoleOutput.Count > BufferCount)
                    {
                        ConsoleOutput.RemoveAt(0);
                    }
                    Scroller.ScrollToBottom();
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // Runs even while paused, so clearing the source always empties the console.
                    skipIdx.Clear();
                    ConsoleOutput.Clear();
                }
            }));
            
        }
        /// <summary>
        /// 按钮清屏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            ConsoleOutput.Clear();
        }

        /// <summary>
        /// 卸载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
            Model.Editor.Items.CollectionChanged -= Items_CollectionChanged;
        }
        /// <summary>
        /// 暂停按钮按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PauseClick(object sender, RoutedEventArgs e)
        {
            Pause = true;
            // The opacity swap shows which of the two buttons currently has an effect.
            ResumeBtn.Opacity = 1;
            PauseBtn.Opacity = 0.3;
        }
        /// <summary>
        /// 恢复按钮按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResumeClick(object sender, RoutedEventArgs e)
        {
            Pause = false;
            ResumeBtn.Opacity = 0.3;
            PauseBtn.Opacity = 1;
        }
        /// <summary>
        /// 状态改变
        /// </summary>
        private void BulletCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Runs for both states: checked raises the limit to 1024, unchecked lowers it to 64
            // and trims the oldest rows at once; rows already dropped are not restored.
            if (BulletCheckBox.IsChecked.Value)
            {
                BufferCount = 1024;
            }
            else
            {
                BufferCount = 64;
                while (ConsoleOutput.Count > BufferCount)
                {
                    ConsoleOutput.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchNext(object sender, RoutedEventArgs e)
        {
            // Both the key and each row text are lower-cased, so matching ignores case; an empty
            // key matches every row at index 0.
            string key = SearchText.Text.ToLower();
            try
            {
                //计算要滚动到的垂直偏移
                double y = 0;
                var isFound = false;
                var findIndex = false;
                // y accumulates the height of each row above the chosen match; for example a 20px
                // non-matching row, then a 20px match already in skipIdx, then a new match gives y
                // = 40 + its character top + 8.
                foreach (ConsoleItem item in ConsoleOutput)
                {
                    if (item.Text.ToLower().IndexOf(key) == -1)
                    {
                        ContentPresenter c = StackPanelItems.ItemContainerGenerator.ContainerFromItem(item) as ContentPresenter;
                        y += c.ActualHeight;//没找到字符串的话就加上本行的高度
                        continue;
                    }
                    isFound = true;
                    ContentPresenter c1 = StackPanelItems.ItemContainerGenerator.ContainerFromItem(item) as ContentPresenter;
                    // Matches visited by earlier searches count as height and are passed over,
                    // which is how repeated searches step down the list.
                    if (skipIdx.Count > 0 && skipIdx.Contains(item))
                    {
                        y += c1.ActualHeight;
                        continue;
                    }
                    DataTemplate t = c1.ContentTemplate;
                    // The match is selected inside the row template's TextBox named tempText, and
                    // its character rectangle gives the offset within the row.
                    TextBox textbox = (TextBox)t.FindName("tempText", c1);
                    var idx = item.Text.ToLower().IndexOf(key);
                    var len = key.Length;
                    textbox.Select(idx, len);
                    var rect = textbox.GetRectFromCharacterIndex(idx);
                    y += rect.Top + 8;
                    skipIdx.Add(item);
                    findIndex = true;
                    break;
                }
                // Matches exist but all were visited, so the list is reset and the next search
                // wraps to the first match; this call still scrolls to the summed height of all
                // rows.
                if(isFound && !findIndex)
                {
                    skipIdx.Clear();
                }
                // Any exception in the search, such as a row without a generated container or with
                // null Text, reaches the empty catch, so no scroll happens.
                Scroller.ScrollToVerticalOffset(y);
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// 搜索框回车
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // SearchNext never reads its event args, so passing null is harmless; refocusing
                // lets Enter be pressed again to reach the next match.
                SearchNext(sender, null);
                SearchText.Focus();
            }
        }
        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A changed term makes the visited rows meaningless, so the next search starts from
            // the first match.
            skipIdx.Clear();
        }
        /// <summary>
        /// 数据: 时间、文本
        /// </summary>
        public class ConsoleItem
        {
            /// <summary>
            /// 日志的时间
            /// </summary>
            public string Date { get; set; }
            /// <summary>
            /// 日志的内容
            /// </summary>
            public string Text { get; set; }
            public ConsoleItem(string text)
            {
                // The time is stamped when the item is created, down to milliseconds, not when the
                // source line was produced.
                Date= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss-fff");
                Text = text;
            }
        }

    }
}
