/*
 * Shows a WPF log viewer that lists .log files from the project's Logs folder or dropped onto the
 * list, parses the selected file in a background task into Slogs, and shows a filtered copy,
 * Slogs_Filter, in LV_Logs. RefreshFilter applies type, source, focus mode and up to three search
 * texts after each load or filter change. The live handler repeats the same test per entry when
 * SLogs.Instance.NewAdded reports entries for the file being viewed. Rich text for each row is
 * built lazily: scrolling queues the visible SLog items in NeedRefreshs under _lock, and
 * LV_Logs_LayoutUpdated fills the RichTextBox of each row whose container exists. Slogs and
 * Slogs_Filter are shared with the loader task and the live handler under _lock2, while breakFlag
 * and last_position let a new load stop the one still running.
 */
using Newtonsoft.Json;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using BradeZo.Dispatch;
using BradeZo.Model;
using BradeZo.UControl;

namespace BradeZo.Modules.LogViewer
{
    /// <summary>
    /// LogViewerWin.xaml 的交互逻辑
    /// </summary>
    public partial class LogViewerWin : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the four column widths. The starting values 5, 180, 80 and 80 are the
        /// same ones the focus handlers restore when both focus modes are off.
        /// </summary>
        private GridLength column1Width = new GridLength(5);

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The setters pass their names explicitly, so a binding on Column1Width to Column4Width or
        /// on Percent updates when they change.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }  

        /// <summary>
        /// Width of the first log column, set by the focus-mode handlers. The setter raises
        /// PropertyChanged so a binding on this name picks up the new width.
        /// </summary>
        public GridLength Column1Width
        {
            get
            {
                return column1Width;
            }
            set
            {
                column1Width = value;
                OnPropertyChanged("Column1Width");
            }
        }
        GridLength column2Width = new GridLength(180);

        /// <summary>
        /// Second column width: 100 while a focus mode is on, 180 otherwise.
        /// </summary>
        public GridLength Column2Width
        {
            get
            {
                return column2Width;
            }
            set
            {
                column2Width = value;
                OnPropertyChanged("Column2Width");
            }
        }
        GridLength column3Width = new GridLength(80);

        /// <summary>
        /// Third column width: 60 while a focus mode is on, 80 otherwise.
        /// </summary>
        public GridLength Column3Width
        {
            get
            {
                return column3Width;
            }
            set
            {
                column3Width = value;
                OnPropertyChanged("Column3Width");
            }
        }
        GridLength column4Width = new GridLength(80);

        /// <summary>
        /// Fourth column width: 60 while a focus mode is on, 80 otherwise.
        /// </summary>
        public GridLength Column4Width
        {
            get
            {
                return column4Width;
            }
            set
            {
                column4Width = value;
                OnPropertyChanged("Column4Width");
            }
        }

        /// <summary>
        /// Logs whose row rich text still has to be built. The scroll handler and RefreshFilter
        /// fill it and LV_Logs_LayoutUpdated drains it, all under _lock. An item stays queued until
        /// its row container exists.
        /// </summary>
        public List<SLog> NeedRefreshs { get; set; } = new List<SLog>();
        /// <summary>
        /// Guards NeedRefreshs only; the log lists use _lock2.
        /// </summary>
        private object _lock = new object();

        public LogViewerWin()
        {
            InitializeComponent();

        }

        /// <summary>
        /// True while the view should follow new live entries to the bottom. It is set by the
        /// scroll handler when viewing the live file and by Btn_Bottom_Click, and read when live
        /// entries arrive.
        /// </summary>
        bool autoBottom = false;
        ScrollViewer? scrollViewer = null;
        /// <summary>
        /// Every file offered in LV, from the Logs folder and from drops, added in step with
        /// LV.Items.
        /// </summary>
        List<FileInfo> Files = new List<FileInfo>();

        /// <summary>
        /// Chooses between plain rendering and tokenised link rendering in ProcessMessage. It
        /// starts as false.
        /// </summary>
        bool LinkMode { get; set; } = false;
        /// <summary>
        /// Kept in a field so Window_Unloaded can unsubscribe this same delegate from
        /// SLogs.Instance.NewAdded.
        /// </summary>
        Action<IList<SLog>> eventAdded = null;
        /// <summary>
        /// The filter boxes get their saved selections before their SelectionChanged handlers are
        /// attached, and the live handler is subscribed last, after everything it reads is set up.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadingProgress.Minimum = 0;
            this.LoadingProgress.Maximum = 100;
            // The progress bar follows Percent, which the loader moves from 0 to 100.
            this.LoadingProgress.SetBinding(ProgressBar.ValueProperty, new Binding("Percent") { Source = this, Mode = BindingMode.OneWay });
            // Index 0 of CB_SearchMode is the AND mode and index 1 the OR mode. RefreshFilter and
            // the live handler test SelectedIndex, not the item text.
            this.CB_SearchMode.Items.Add(CoreHelper.Map("与关系"));
            this.CB_SearchMode.Items.Add(CoreHelper.Map("或关系"));
            this.CB_SearchMode.SelectedItem = CoreHelper.Map("与关系");

            // The log folder is <project file directory>\<PureString(ProjectName)>\Logs. With no
            // project path or name, or before the log writer has made the folder, the file list
            // starts empty and only dropped files can be opened.
            if (!string.IsNullOrEmpty(Global.Instance.CurrentProjectPath) &&
                !string.IsNullOrEmpty(DataModel.model.ProjectName))
            {
                var directory = Path.GetDirectoryName(Global.Instance.CurrentProjectPath);
                var path = directory + "\\" +
                    SCanvas.PureString(DataModel.model.ProjectName) + "\\Logs";
                // 获取目录中的文件
                var d = new DirectoryInfo(path);
                if (d.Exists)
                    foreach (FileInfo f in d.EnumerateFiles())
                    {
                        this.LV.Items.Add(f);
                        Files.Add(f);
                    }

            }

            // The ScrollViewer inside LV_Logs' template. If none is found, no scroll hook is
            // attached and rows are queued for rendering only by RefreshFilter.
            this.scrollViewer = FindVisualChild<ScrollViewer>(LV_Logs);
            if (this.scrollViewer != null)
            {
                // The vertical scroll bar is found by its template part name. Every scroll,
                // whether by wheel, drag or ScrollToEnd, then runs the handler below.
                var scrollBar = this.scrollViewer.Template.FindName("PART_VerticalScrollBar", this.scrollViewer) as ScrollBar;
                if (scrollBar != null)
                {
                    // 监听滚动条的 ValueChanged 事件
                    scrollBar.ValueChanged += (a, b) =>
                    {

                        // Auto-follow is only tracked for the live log file. For other files
                        // autoBottom keeps its last value.
                        if (this.selectedFile?.FullName == SLogs.Instance.FilePath)
                        {
                            // Offsets are compared with the item count, so they are treated as row
                            // counts. With 500 rows, offset 470 and a 25-row viewport, 470 + 25 +
                            // 10 = 505 ≥ 500 and autoBottom turns on; at offset 400 it turns off.
                            if (scrollViewer.VerticalOffset + scrollViewer.ViewportHeight + 10 >= this.LV_Logs.Items.Count)
                                autoBottom = true;
                            else autoBottom = false;
                        }
                        // The range to render is one row above and one below the viewport, floored
                        // at 0. Offset 40 with a 20-row viewport gives StartOffset 39 and Length
                        // 22, so rows 39 to 60 are queued.
                        this.StartOffset = (int)scrollViewer.VerticalOffset >= 1 ? (int)scrollViewer.VerticalOffset - 1 : (int)scrollViewer.VerticalOffset;
                        this.Length = (int)scrollViewer.ViewportHeight + 2;

                        var needRefreshs = new List<ListBoxItem>();
                        // Rows that were already rendered can be queued again here.
                        // LV_Logs_LayoutUpdated removes rendered ones and collapses duplicates.
                        lock (_lock)
                        {
                            for (var offset = StartOffset; offset < StartOffset + Length; offset++)
                            {
                                // Stops when the range runs past the last row.
                                if (offset >= this.LV_Logs.Items.Count)
                                {
                                    break;
                                }
                                // Items that are not SLog are skipped.
                                var obj = this.LV_Logs.Items[offset] as SLog;
                                if (obj != null)
                                    this.NeedRefreshs.Add(obj);
                            }
                        }

                    };

                }

            }
            // 添加支持的类型
            var _source = new List<string>();
            // The type box offers every SLogTypeEnum name. RefreshFilter turns the unselected
            // names into notUseType.
            foreach (var item in Enum.GetValues(typeof(SLogTypeEnum)))
            {
                _source.Add(((SLogTypeEnum)item).ToString());
            }
            // ########################################################################################################
            this.CBX_Type.ItemsSource = _source;
            // Restores the selection that CBX_Type_SelectionChanged saved in
            // Global.Instance.Log_ViewType.
            foreach (var item in Global.Instance.Log_ViewType)
            {
                this.CBX_Type.SelectedItems.Add(item);
            }

            // Attached only after the saved selection is restored. Restoring it therefore does not
            // run RefreshFilter or rewrite Log_ViewType while it is being read.
            this.CBX_Type.SelectionChanged += CBX_Type_SelectionChanged;
            // ########################################################################################################
            _source = new List<string>();
            // The source box offers every SLogSourceEnum name in the same way.
            foreach (var item in Enum.GetValues(typeof(SLogSourceEnum)))
            {
                _source.Add(((SLogSourceEnum)item).ToString());
            }
            this.CBX_Source.ItemsSource = _source;
            foreach (var item in Global.Instance.Log_ViewSource)
            {
                this.CBX_Source.SelectedItems.Add(item);
            }

            // Attached after restoring Log_ViewSource, for the same reason as CBX_Type.
            this.CBX_Source.SelectionChanged += CBX_Source_SelectionChanged;
            // ########################################################################################################
            this.CBK_TaskFocus.IsChecked = Global.Instance.Log_TaskFocus;
            // Both check boxes mirror flags in Global.Instance, which RefreshFilter and the live
            // handler read directly.
            this.CBK_ConsoleFocus.IsChecked = Global.Instance.Log_ConsoleFocus;
            // 添加动态监听 

            eventAdded = _slogs =>
            {
                // Live entries are used only while the selected file is the one SLogs.Instance
                // reports as its FilePath; otherwise the batch is ignored.
                if (this.selectedFile?.FullName == SLogs.Instance.FilePath)
                    try
                    {
                        // The batch is copied into a new list before switching to the UI thread,
                        // so the UI work uses the items present when the event fired.
                        var slogs = _slogs.ToList();
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            foreach (var item in slogs)
                            {
                                // _lock2 is taken per entry, keeping Slogs and Slogs_Filter
                                // consistent with a loader task that may be adding under the same
                                // lock.
                                lock (_lock2)
                                {
                                    // TypeString is filled from Type because the filters compare
                                    // type names as strings, the same form the file loader parses
                                    // from text.
                                    item.TypeString = item.Type.ToString();
                                    // Every live entry goes into Slogs even if the filter hides
                                    // it, so a later RefreshFilter can show it.
                                    Slogs.Add(item);
                                    string searchText1 = this.TB_Search1.Text?.ToLower();
                                    string searchText2 = this.TB_Search2.Text?.ToLower();
                                    string searchText3 = this.TB_Search3.Text?.ToLower();

                                    // Source exclusions for this entry: Task focus hides every
                                    // source except Task, Console focus hides every source except
                                    // Console, and otherwise the names left unselected at the last
                                    // RefreshFilter apply. Task focus is checked first.
                                    var _notUseSource = new List<string>();
                                    if (Global.Instance.Log_TaskFocus)
                                    {
                                        foreach (var itemtype in Enum.GetValues(typeof(SLogSourceEnum)))
                                        {
                                            if ((SLogSourceEnum)itemtype == SLogSourceEnum.Task) continue;
                                            _notUseSource.Add(((SLogSourceEnum)itemtype).ToString());
                                        }
                                    }
                                    else if (Global.Instance.Log_ConsoleFocus)
                                    {
                                        foreach (var itemtype in Enum.GetValues(typeof(SLogSourceEnum)))
                                        {
                                            if ((SLogSourceEnum)itemtype == SLogSourceEnum.Console) continue;
                                            _notUseSource.Add(((SLogSourceEnum)itemtype).ToString());
                                        }
                                    }
                                    else
                                        _notUseSource.AddRange(this.notUseSource);

                                    // With all three search boxes empty, only type and source
                                    // decide.
                                    if (string.IsNullOrEmpty(searchText1) &&
                                        string.IsNullOrEmpty(searchText2) &&
                                        string.IsNullOrEmpty(searchText3))
                                    {
                                        if (item != null && !string.IsNullOrEmpty(item.Source) && !string.IsNullOrEmpty(item.TypeString) &&
                                                _notUseSource.IndexOf(item.Source) == -1 && this.notUseType.IndexOf(item.TypeString) == -1)
                                        {
                                            Slogs_Filter.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        // In AND mode an empty box never excludes anything, since
                                        // Contains("") is true. Boxes "err", "", "" keep only
                                        // messages containing "err".
                                        if (CB_SearchMode.SelectedIndex == 0)
                                        {
                                            // 与关系
                                            if (item != null && !string.IsNullOrEmpty(item.Source) && !string.IsNullOrEmpty(item.TypeString) &&
                                                _notUseSource.IndexOf(item.Source) == -1 && this.notUseType.IndexOf(item.TypeString) == -1 &&
                                                (item.Message.ToLower().Contains(searchText1) && item.Message.ToLower().Contains(searchText2) && item.Message.ToLower().Contains(searchText3))
                                                )
                                            {
                                                Slogs_Filter.Add(item);
                                            }

                                        }
                                        else if (CB_SearchMode.SelectedIndex == 1)
                                        {
                                            // 或关系
                                            if (item != null && !string.IsNullOrEmpty(item.Source) && !string.IsNullOrEmpty(item.TypeString) &&
                                                _notUseSource.IndexOf(item.Source) == -1 && this.notUseType.IndexOf(item.TypeString) == -1 &&
                                                ((searchText1 != "" && item.Message.ToLower().Contains(searchText1)) || (searchText2 != "" && item.Message.ToLower().Contains(searchText2)) || (searchText3 != "" && item.Message.ToLower().Contains(searchText3)))
                                                )
                                            {
                                                // Reached in OR mode when the message contains the
                                                // text of any non-empty box; empty boxes are
                                                // skipped. Boxes "err", "warn", "" keep messages
                                                // with either word.
                                                Slogs_Filter.Add(item);
                                            }

                                        }
                                    }
                                }
                            }

                            // 滚动到底部
                            if (autoBottom)
                                scrollViewer.ScrollToEnd();
                            // Redraws after the additions. Rows that scrolling brings into view
                            // are queued for rich text by the scroll bar handler.
                            this.LV_Logs.InvalidateVisual();



                        });
                    }
                    catch (Exception ex)
                    {
                    }
            };
            // Subscribed after the filter boxes and scroll hook exist; Window_Unloaded removes it.
            SLogs.Instance.NewAdded += eventAdded;
        }

        /// <summary>
        /// Runs after each layout pass of LV_Logs and renders the queued rows whose ListBoxItem now
        /// exists. Rows not yet generated stay queued for a later pass.
        /// </summary>
        private void LV_Logs_LayoutUpdated(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (NeedRefreshs.Count > 0)
                {
                    List<SLog> removes = new List<SLog>();
                    foreach (var item in NeedRefreshs)
                    {
                        if (item == null)
                            continue;
                        // ContainerFromItem gives null until the row is generated, for example
                        // just after RefreshFilter rebinds ItemsSource.
                        ListBoxItem? lb = this.LV_Logs.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                        if (lb != null)
                        {
                            removes.Add(item);
                            // The row template's RichTextBox receives a new FlowDocument built
                            // from the message.
                            var rt = FindVisualChild<RichTextBox>(lb);
                            string msg = item.Message;
                            var flowDoc = new FlowDocument();
                            // An empty message leaves the RichTextBox as it was, but the item is
                            // still removed from the queue.
                            if (!string.IsNullOrEmpty(msg))
                            {
                                try
                                {
                                    ProcessMessage(rt, flowDoc, msg);
                                }
                                catch
                                {
                                    // If ProcessMessage throws, the whole message is written as
                                    // plain text in the normal colour so the row still shows it.
                                    var _docContent = new TextRange(flowDoc.ContentEnd, flowDoc.ContentEnd);
                                    _docContent.Text = msg;
                                    _docContent.ApplyPropertyValue(TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                                    _docContent.ApplyPropertyValue(TextElement.ForegroundProperty, this.normalTextColor);
                                    _docContent.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                                    _docContent.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                                    rt.Document = flowDoc;
                                }
                            }
                        }
                    }
                    // Each queued occurrence of a rendered item was added to removes, so all its
                    // copies go. Duplicates among the rest are then collapsed, all under _lock.
                    foreach (var item in removes)
                        this.NeedRefreshs.Remove(item);
                    this.NeedRefreshs = NeedRefreshs.Distinct().ToList();
                }

            }

        }

        /// <summary>
        /// Builds a row's rich text. In plain mode it fills flowDoc and installs it; in link mode
        /// it ignores flowDoc and appends to the RichTextBox's current document.
        /// </summary>
        public void ProcessMessage(RichTextBox richText, FlowDocument flowDoc, string message)
        {
            // 分隔消息为普通文本和超链接文本片段
            if (!LinkMode)
            {

                // Inserting at ContentEnd of the new, empty document makes message the document's
                // whole text.
                var _docContent = new TextRange(flowDoc.ContentEnd, flowDoc.ContentEnd);
                _docContent.Text = message;
                _docContent.ApplyPropertyValue(TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                _docContent.ApplyPropertyValue(TextElement.ForegroundProperty, this.normalTextColor);
                _docContent.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                _docContent.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                richText.Document = flowDoc;

                richText.SetValue(Block.LineHeightProperty, 1d);
            }
            else
            {
                // Link mode only adds to a document with exactly one block. After the paragraph is
                // added the count is 2, so later calls leave the row unchanged.
                if (richText.Document.Blocks?.Count == 1)
                {
                    // Both the ASCII and the full-width comma split the text, as do the full stop,
                    // space, colon and line breaks.
                    char[] delimiters = { ',', '，', '。', ' ', ':', '\r', '\n' };
                    var para = new Paragraph();
                    TextBlock tb = new TextBlock();
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.Margin = new Thickness(1, 2, 1, 2);
                    List<string> _strs = new List<string>();
                    // 输出分割后的结果
                    List<char> _tmps = new List<char>();
                    // Each delimiter closes the current run and becomes its own one-character
                    // token, so "a:bc d" gives "a", ":", "bc", " ", "d". Two delimiters in a row,
                    // or a leading delimiter, also add an empty run.
                    for (int i = 0; i < message.Length; i++)
                    {
                        if (delimiters.Contains(message[i]))
                        {
                            var _str = new string(_tmps.ToArray());
                            _strs.Add(_str);
                            _tmps.Clear();
                            _strs.Add(message[i].ToString());
                        }
                        else
                        {
                            _tmps.Add(message[i]);
                        }
                    }
                    // Text after the last delimiter becomes the final token.
                    if (_tmps.Count > 0)
                        _strs.Add(new string(_tmps.ToArray()));

                    foreach (var _str in _strs)
                    {
                        // Any one-character token, delimiter or not, is plain text. In "a:bc d"
                        // that covers "a" and "d", so only "bc" becomes a link.
                        if (_str.Length == 1)
                        {
                            var plainText = new TextBlock();
                            plainText.TextWrapping = TextWrapping.Wrap;
                            plainText.Margin = new Thickness(0);
                            plainText.Text = _str;
                            this.FontSize = 11;
                            tb.Inlines.Add(plainText);
                            continue;
                        }

                        // Longer tokens, and empty ones, become hyperlinks with no underline that
                        // hold a TextBlock styled from the application resource.
                        var hyperlink = new Hyperlink();
                        hyperlink.IsEnabled = true;
                        hyperlink.TextDecorations = null;
                        var inlines = hyperlink.Inlines;
                        var content = new TextBlock();
                        content.Text = _str;
                        content.Style = Application.Current.FindResource("普通文本样式_靠左") as Style;
                        content.FontSize = 11;
                        content.Margin = new Thickness(0);
                        content.Height = double.NaN;

                        inlines.Add(content);
                        hyperlink.Click += (sender, e) =>
                        {
                        };
                        tb.Inlines.Add(hyperlink);
                    }

                    // All tokens sit in one wrapping TextBlock inside one new paragraph.
                    para.Inlines.Add(tb);
                    richText.Document.Blocks.Add(para);
                }
            }


        }
        /// <summary>
        /// Load progress from 0 to 100, shown by LoadingProgress through the binding made in
        /// Window_Loaded.
        /// </summary>
        public double Percent
        {
            get
            {
                return percent;
            }
            set
            {
                percent = value;
                OnPropertyChanged("Percent");
            }
        }
        double percent = 0;
        /// <summary>
        /// Token of the current load. Cancelling it only stops a task that has not begun running,
        /// so a loop already reading is stopped through breakFlag.
        /// </summary>
        public CancellationTokenSource? Cts { get; set; }

        /// <summary>
        /// Reloads selectedFile from the start. It detaches the list, clears Slogs, asks any
        /// running load to stop, then starts a task that reads the file after 500 ms and calls
        /// LoadFinished at the end. It touches TBK_Loading, so it is called on the UI thread.
        /// </summary>
        public void LoadFile()
        {
            Percent = 0;
            try
            {
                // 清理原有的绑定
                BindingOperations.ClearAllBindings(LV_Logs);

                // 加载文件信息
                lock (_lock2)
                    Slogs.Clear();

                Percent = 0;
                TBK_Loading.Text = CoreHelper.Map("加载中");
                // Tells a load already in its read loop to stop at its next line. The new task
                // clears the flag only after its 500 ms delay, which gives the old loop time to
                // see it.
                breakFlag = true;
                last_position = 0;

                Cts?.Cancel();
                Cts = new CancellationTokenSource();
                // With no file selected, Slogs stays empty and nothing is read.
                if (this.selectedFile != null)
                {

                    int cnt = 0;
                    Task.Run(async () =>
                    {
                        await Task.Delay(500);
                        breakFlag = false;
                        // Opened with FileShare.ReadWrite so a file the logger still has open for
                        // writing can be read.
                        using (FileStream fs = new FileStream(this.selectedFile.FullName,
                                                    FileMode.Open, FileAccess.Read,
                                                    FileShare.ReadWrite))
                        {
                            fs.Position = last_position;
                            List<string> append = new List<string>();
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                string? line = "";

                                // Builds the prefix that each entry's first line starts with. The
                                // first four characters of the name are skipped, the text up to
                                // the first '.' is split on '_', and the first part is read as
                                // yyyyMMdd. A name of four characters plus "YYYYMMDD_HH.log" gives
                                // "[YYYY-MM-DD HH".
                                string temp = this.selectedFile.Name.Substring(4);
                                temp = temp.Substring(0, temp.IndexOf("."));
                                string[] splits = temp.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                                var y = splits[0].Substring(0, 4);
                                var m = splits[0].Substring(4, 2);
                                var d = splits[0].Substring(6, 2);
                                string head = $"[{y}-{m}-{d} {splits[1]}";

                                while (line != null)
                                {
                                    // The position is recorded before each read. StreamReader
                                    // buffers ahead, so BaseStream.Position can be past the line
                                    // being read, and the progress figure runs ahead of parsing.
                                    last_position = sr.BaseStream.Position;
                                    line = sr.ReadLine();

                                    // A line starting with head opens a new entry, so the entry
                                    // gathered in append is complete and is parsed now. The first
                                    // head line finds append empty and parses nothing.
                                    if (line != null && line.StartsWith(head))
                                    {
                                        try
                                        {
                                            string str = "";
                                            if (append?.Count > 0)
                                            {
                                                str = string.Join(Environment.NewLine, append); ;
                                                str = str.Trim('\r', '\n', ' ');
                                                append.Clear();
                                            }
                                            append.Add(line);

                                            if (!string.IsNullOrEmpty(str) && str.StartsWith(head))
                                            {
                                                // Fields are cut at the first ']', '<', ',' and '>'.
                                                // Time runs from after '[' to ']', type from '<' to
                                                // ',', source from ',' to '>', and the message
                                                // starts four characters after ">-". A malformed
                                                // entry throws and is dropped by the empty catch.
                                                string time = str.Substring(1, str.IndexOf("]") - 1);
                                                string type = str.Substring(str.IndexOf("<") + 1, str.IndexOf(",") - str.IndexOf("<") - 1);
                                                string src = str.Substring(str.IndexOf(",") + 1, str.IndexOf(">") - str.IndexOf(",") - 1);
                                                string msg = str.Substring(str.IndexOf(">-") + 4);
                                                lock (_lock2)
                                                {
                                                    var slog = new SLog()
                                                    {
                                                        OccurTime = time,
                                                        TypeString = type,
                                                        Source = src,
                                                        Message = msg
                                                    };
                                                    this.Slogs.Add(slog);

                                                }
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    else
                                    {
                                        // Continuation lines join the current entry, except lines
                                        // starting with the dash separator or "NewCreate".
                                        if (line != null)
                                        {
                                            if (!line.StartsWith("-----------") && !line.StartsWith("NewCreate"))
                                                append.Add(line);
                                        }
                                        // At end of file the last gathered entry is parsed without
                                        // the head check, and only then is the load marked complete,
                                        // so the shown list includes it.
                                        if (line == null)// 最后一行
                                        {
                                            try
                                            {
                                                string str = "";
                                                if (append?.Count > 0)
                                                {
                                                    str = string.Join(Environment.NewLine, append); ;
                                                    str = str.Trim('\r', '\n', ' ');
                                                    append.Clear();
                                                }

                                                if (!string.IsNullOrEmpty(str))
                                                {
                                                    string time = str.Substring(1, str.IndexOf("]") - 1);
                                                    string type = str.Substring(str.IndexOf("<") + 1, str.IndexOf(",") - str.IndexOf("<") - 1);
                                                    string src = str.Substring(str.IndexOf(",") + 1, str.IndexOf(">") - str.IndexOf(",") - 1);
                                                    string msg = str.Substring(str.IndexOf(">-") + 4);
                                                    lock (_lock2)
                                                    {
                                                        var slog = new SLog()
                                                        {
                                                            OccurTime = time,
                                                            TypeString = type,
                                                            Source = src,
                                                            Message = msg
                                                        };
                                                        this.Slogs.Add(slog);
                                                    }
                                                }


                                            }
                                            catch
                                            {
                                            }
                                            ThreadInvoker.Instance.RunByUiThread(() =>
                                            {
                                                Percent = 100;
                                                TBK_Loading.Text = CoreHelper.Map("加载完成");
                                                LoadFinished();

                                            });
                                        }


                                    }

                                    // Set by a newer LoadFile call. This loop resets last_position
                                    // and the flag on the way out.
                                    if (breakFlag)
                                    {
                                        last_position = 0;
                                        breakFlag = false;
                                        break;
                                    }
                                    cnt++;
                                    // Every 1024 lines the UI gets a progress update and the loop
                                    // yields for 1 ms. With last_position 5,000,000 in a
                                    // 10,000,000-byte file, Percent becomes 50.
                                    if (cnt >= 1024)
                                    {
                                        cnt = 0;
                                        ThreadInvoker.Instance.RunByUiThread(() =>
                                        {
                                            double _value = (last_position * 100d) / selectedFile.Length;
                                            Percent = _value > 100 ? 100 : _value;
                                            // Because the position counts buffered bytes, this can
                                            // reach 100 before end of file. LoadFinished then runs
                                            // here and again in the end-of-file branch.
                                            if (_value >= 100)
                                            {
                                                TBK_Loading.Text = CoreHelper.Map("加载完成");
                                                LoadFinished();
                                            }
                                        });

                                        await Task.Delay(1);
                                    }
                                }
                            }
                        }
                    }, Cts.Token).ContinueWith(task =>
                    {
                        // Runs when the task completes or faults, but not when it was cancelled
                        // before starting. An exception in the loader therefore also ends with
                        // breakFlag cleared.
                        breakFlag = false;
                    }, TaskContinuationOptions.NotOnCanceled);
                }

            }
            catch
            {

            }


        }

        /// <summary>
        /// Byte offset written by the loader and reset by LoadFile; it is the progress numerator.
        /// </summary>
        long last_position = 0;
        /// <summary>
        /// Stop request from LoadFile to the running loader loop.
        /// </summary>
        bool breakFlag = false;
        /// <summary>
        /// All entries of the loaded file plus live additions, guarded by _lock2.
        /// </summary>
        public List<SLog> Slogs { get; set; } = new List<SLog>();
        /// <summary>
        /// What LV_Logs shows. RefreshFilter replaces the instance and, because no PropertyChanged
        /// is raised for it, binds again afterwards. The live handler adds to the current instance.
        /// </summary>
        public ObservableCollection<SLog> Slogs_Filter { get; set; } = new ObservableCollection<SLog>();
        /// <summary>
        /// Names of types unselected at the last RefreshFilter. The live handler reuses this list
        /// and notUseSource.
        /// </summary>
        List<string> notUseType = new List<string>();
        List<string> notUseSource = new List<string>();
        private readonly object _lock2 = new object();
        /// <summary>
        /// Set from LV and compared with SLogs.Instance.FilePath to tell whether it is the live
        /// file.
        /// </summary>
        FileInfo? selectedFile = null;
        public bool NeedRefresh { get; set; } = false;

        System.Windows.Media.Brush normalTextColor = CoreHelper.ToBrush("#E8E8E8");
        /// <summary>
        /// Rebuilds Slogs_Filter from Slogs using the current selections and search texts, rebinds
        /// LV_Logs, scrolls to the top and queues the first 100 rows for rendering. It reads
        /// controls, so it runs on the UI thread.
        /// </summary>
        public void RefreshFilter()
        {
            // 清理原有的绑定
            BindingOperations.ClearAllBindings(LV_Logs);


            var _temp1 = new List<string>();
            foreach (var item in Enum.GetValues(typeof(SLogTypeEnum)))
            {
                _temp1.Add(((SLogTypeEnum)item).ToString());
            }
            var useTypes = this.CBX_Type.SelectedItems.Cast<string>().ToList();
            // The filters keep what to exclude: all enum names minus the selected ones. With
            // nothing selected, every entry whose type is an enum name is excluded.
            notUseType = _temp1.Except(useTypes).ToList();
            // ###########
            _temp1 = new List<string>();
            foreach (var item in Enum.GetValues(typeof(SLogSourceEnum)))
            {
                _temp1.Add(((SLogSourceEnum)item).ToString());
            }
            var useSources = this.CBX_Source.SelectedItems.Cast<string>().ToList();
            notUseSource = _temp1.Except(useSources).ToList();

            lock (_lock2)
            {
                string searchText1 = this.TB_Search1.Text?.ToLower();
                string searchText2 = this.TB_Search2.Text?.ToLower();
                string searchText3 = this.TB_Search3.Text?.ToLower();

                // Same focus rules as the live handler: Task focus first, then Console focus, then
                // the unselected sources.
                var _notUseSource = new List<string>();
                if (Global.Instance.Log_TaskFocus)
                {
                    foreach (var itemtype in Enum.GetValues(typeof(SLogSourceEnum)))
                    {
                        if ((SLogSourceEnum)itemtype == SLogSourceEnum.Task) continue;
                        _notUseSource.Add(((SLogSourceEnum)itemtype).ToString());
                    }
                }
                else if (Global.Instance.Log_ConsoleFocus)
                {
                    foreach (var itemtype in Enum.GetValues(typeof(SLogSourceEnum)))
                    {
                        if ((SLogSourceEnum)itemtype == SLogSourceEnum.Console) continue;
                        _notUseSource.Add(((SLogSourceEnum)itemtype).ToString());
                    }
                }
                else
                    _notUseSource.AddRange(notUseSource);

                // An empty Source or TypeString always excludes an entry.
                if (string.IsNullOrEmpty(searchText1) &&
                    string.IsNullOrEmpty(searchText2) &&
                    string.IsNullOrEmpty(searchText3))
                {
                    Slogs_Filter = new ObservableCollection<SLog>(Slogs.Where(x =>
                    x != null && !string.IsNullOrEmpty(x.Source) && !string.IsNullOrEmpty(x.TypeString) &&
                    _notUseSource.IndexOf(x.Source) == -1 &&
                    notUseType.IndexOf(x.TypeString) == -1));
                }
                else
                {
                    // With search text present and SelectedIndex neither 0 nor 1, Slogs_Filter
                    // keeps its previous contents.
                    if (CB_SearchMode.SelectedIndex == 0)
                    {
                        Slogs_Filter = new ObservableCollection<SLog>(Slogs.Where(x =>
                                        x != null && !string.IsNullOrEmpty(x.Source) && !string.IsNullOrEmpty(x.TypeString) &&
                                        _notUseSource.IndexOf(x.Source) == -1 && notUseType.IndexOf(x.TypeString) == -1 &&
                                        (x.Message.ToLower().Contains(searchText1) && x.Message.ToLower().Contains(searchText2) && x.Message.ToLower().Contains(searchText3))
                                        ));
                    }
                    else if (CB_SearchMode.SelectedIndex == 1)
                    {
                        Slogs_Filter = new ObservableCollection<SLog>(Slogs.Where(x =>
                                        x != null && !string.IsNullOrEmpty(x.Source) && !string.IsNullOrEmpty(x.TypeString) &&
                                        _notUseSource.IndexOf(x.Source) == -1 && notUseType.IndexOf(x.TypeString) == -1 &&
                                        ((searchText1 != "" && x.Message.ToLower().Contains(searchText1)) || (searchText2 != "" && x.Message.ToLower().Contains(searchText2)) || (searchText3 != "" && x.Message.ToLower().Contains(searchText3)))
                                        ));
                    }
                }
            }

            // The binding reads Slogs_Filter by name from this window, so it picks up the new
            // instance.
            this.LV_Logs.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Slogs_Filter") { Source = this, Mode = BindingMode.OneWay });

            // 滚动到顶部
            scrollViewer?.ScrollToTop();


            // The scroll handler recomputes these on the next scroll; 100 matches the rows queued
            // below.
            StartOffset = 0;
            Length = 100;
            lock (_lock)
                NeedRefreshs.AddRange(Slogs_Filter.Take(100).ToList());



        }
        /// <summary>
        /// Called on the UI thread when a load ends, to show the loaded entries through the filter.
        /// </summary>
        public void LoadFinished()
        {

            RefreshFilter();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops the shared SLogs.Instance from calling into this closed window.
                SLogs.Instance.NewAdded -= eventAdded;
            }
            catch
            {

            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove returns only after the button is released, and the drag consumes the real
        /// button-up. A MouseLeftButtonUp is therefore raised afterwards for handlers that wait for
        /// it.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            this.RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(e.MouseDevice, e.Timestamp, System.Windows.Input.MouseButton.Left)
            { RoutedEvent = Window.MouseLeftButtonUpEvent });
        }

        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection keeps the last loaded file on screen.
            if (this.LV.SelectedItem == null)
                return;
            selectedFile = (FileInfo)this.LV.SelectedItem;
            LoadFile();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void LV_Logs_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void LV_Logs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ListItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Depth-first search. Each child is tested before its own children, so the first match in
        /// child order wins; a null depObj or no match gives null.
        /// </summary>
        public static T? FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }
                    else
                    {
                        T childOfChild = FindVisualChild<T>(child);
                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Leaving any search box reapplies the filter.
        /// </summary>
        private void TB_Search_LostFocus(object sender, RoutedEventArgs e)
        {
            RefreshFilter();
        }
        /// <summary>
        /// 日志过滤指定选择的类型 -> 不采用多选下拉框的更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CBX_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The filter is refreshed first, then the selection is saved in
            // Global.Instance.Log_ViewType for the next window's Window_Loaded.
            RefreshFilter();
            Global.Instance.Log_ViewType.Clear();
            foreach (var item in this.CBX_Type.SelectedItems)
            {
                var tp = item as string;
                Global.Instance.Log_ViewType.Add(tp);
            }

        }
        /// <summary>
        /// 日志过滤指定选择的来源 -> 不采用多选下拉框的更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CBX_Source_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The filter is refreshed first, then the selection is saved in
            // Global.Instance.Log_ViewSource for the next window's Window_Loaded.
            RefreshFilter();
            Global.Instance.Log_ViewSource.Clear();
            foreach (var item in this.CBX_Source.SelectedItems)
            {
                var source = item as string;
                Global.Instance.Log_ViewSource.Add(source);
            }
        }

        private void TopMostChanged(object sender, RoutedEventArgs e)
        {
            // Toggles Topmost and switches the button glyph to match.
            this.Topmost = !this.Topmost;
            if (this.Topmost)
            {
                Btn_TopMostChanged.FIcon3 = "\ue966";
            }
            else
            {
                Btn_TopMostChanged.FIcon3 = "\ue70b";
            }
        }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;

        }
        public bool MaxFlag { get; set; } = false;
        /// <summary>
        /// Maximising sets the bounds to SystemParameters.WorkArea rather than using
        /// WindowState.Maximized, and saves the previous bounds for restore.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            // The state is set to Normal first so the explicit bounds below take effect from any
            // state.
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;

                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;

            }
            else
            {
                // If the saved bounds cover the work area exactly, it is restored to 800 × 600
                // and centred. For a 1920 × 1040 work area that gives Left 560 and Top 220.
                // Otherwise the saved bounds are used.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                MaxFlag = false;
            }
        }

        /// <summary>
        /// Bounds before maximising, used by Max when restoring.
        /// </summary>
        double leftPrev = 0d, topPrev = 0d, widthPrev = 0d, heightPrev = 0d;
        public bool HideSide { get; set; } = false;
        /// <summary>
        /// Toggles the side panel between a 16-pixel strip and the 180-pixel file list.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            HideSide = !HideSide;
            if (HideSide)
            {
                this.SideGrid.ColumnDefinitions[0].Width = new GridLength(16);
                this.LV.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SideGrid.ColumnDefinitions[0].Width = new GridLength(180);
                this.LV.Visibility = Visibility.Visible;
            }
        }

        private void Btn_Search_Click(object sender, RoutedEventArgs e)
        {
            RefreshFilter();
        }

        /// <summary>
        /// Accepts dropped .log files by copying each one to Temp under the application directory
        /// with ".import" appended, overwriting any earlier copy; the copy is what gets listed. The
        /// check is case-sensitive, so ".LOG" is skipped, and a failing copy skips that file.
        /// </summary>
        private void LV_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);

                // 显示拖放的文件列表
                foreach (string file in droppedFiles)
                {
                    // 不是 log 文件跳过
                    if (!file.EndsWith(".log"))
                    {
                        continue;
                    }

                    try
                    {
                        // The extra extension follows the first '.', so LoadFile's name parsing
                        // builds the same head as for the original name.
                        string destinationFileName = Associate.GetApplicationDirectory() + "\\Temp\\" + System.IO.Path.GetFileName(file) + ".import";

                        // 复制文件到目标路径
                        File.Copy(file, destinationFileName, true);
                        var f = new FileInfo(destinationFileName);
                        this.LV.Items.Add(f);
                        Files.Add(f);
                    }
                    catch
                    {

                    }
                }
            }

        }

        private void CB_SearchMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Task focus and console focus exclude each other: turning one on clears the other in
        /// Global and in its check box. Either one gives narrow columns, a zero-height header row,
        /// a collapsed file list and a hidden search panel. Turning both off restores the widths,
        /// header row and search panel, but leaves the side panel as it is.
        /// </summary>
        private void CBK_TaskFocus_Checked(object sender, RoutedEventArgs e)
        {
            Global.Instance.Log_TaskFocus = this.CBK_TaskFocus.IsChecked.Value;
            if (Global.Instance.Log_TaskFocus)
            {
                Global.Instance.Log_ConsoleFocus = false;
                this.CBK_ConsoleFocus.IsChecked = false;
            }
            if (Global.Instance.Log_TaskFocus || Global.Instance.Log_ConsoleFocus)
            {
                this.Column1Width = new GridLength(5);
                this.Column2Width = new GridLength(100);
                this.Column3Width = new GridLength(60);
                this.Column4Width = new GridLength(60);
                this.SecondGrid.RowDefinitions[0].Height = new GridLength(0);
                this.SideGrid.ColumnDefinitions[0].Width = new GridLength(16);
                this.LV.Visibility = Visibility.Collapsed;
                this.SP_Search.Visibility = Visibility.Collapsed;
                this.HideSide = true;
            }
            else
            {
                this.SecondGrid.RowDefinitions[0].Height = new GridLength(26);
                this.Column1Width = new GridLength(5);
                this.Column2Width = new GridLength(180);
                this.Column3Width = new GridLength(80);
                this.Column4Width = new GridLength(80);
                this.SP_Search.Visibility = Visibility.Visible;
            }

            RefreshFilter();
        }

        /// <summary>
        /// Mirror of CBK_TaskFocus_Checked for console focus. Its focus branch leaves SP_Search
        /// visibility unchanged.
        /// </summary>
        private void CBK_ConsoleFocus_Checked(object sender, RoutedEventArgs e)
        {
            Global.Instance.Log_ConsoleFocus = this.CBK_ConsoleFocus.IsChecked.Value;
            if (Global.Instance.Log_ConsoleFocus)
            {
                Global.Instance.Log_TaskFocus = false;
                this.CBK_TaskFocus.IsChecked = false;
            }
            if (Global.Instance.Log_TaskFocus || Global.Instance.Log_ConsoleFocus)
            {
                this.Column1Width = new GridLength(5);
                this.Column2Width = new GridLength(100);
                this.Column3Width = new GridLength(60);
                this.Column4Width = new GridLength(60);
                this.SecondGrid.RowDefinitions[0].Height = new GridLength(0);
                this.SideGrid.ColumnDefinitions[0].Width = new GridLength(16);
                this.LV.Visibility = Visibility.Collapsed;
                this.HideSide = true;
            }
            else
            {
                this.SecondGrid.RowDefinitions[0].Height = new GridLength(26);
                this.Column1Width = new GridLength(5);
                this.Column2Width = new GridLength(180);
                this.Column3Width = new GridLength(80);
                this.Column4Width = new GridLength(80);
                this.SP_Search.Visibility = Visibility.Visible;
            }
            RefreshFilter();
        }

        /// <summary>
        /// Also turns autoBottom on, so live entries keep scrolling the list down.
        /// </summary>
        private void Btn_Bottom_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer?.ScrollToBottom();
            autoBottom = true;
        }

        private void Btn_Top_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer?.ScrollToTop();

        }

        /// <summary>
        /// Range of rows the scroll handler last queued; RefreshFilter resets it to 0 and 100.
        /// </summary>
        private int StartOffset = 0;
        private int Length = 0;
        /// <summary>
        /// Converter instances exposed as static properties so bindings can reach them through a
        /// static member.
        /// </summary>
        public static BackgroundColorSLogTypeEnumConverter BackgroundColorSLogTypeEnumConverter { get; set; } = new BackgroundColorSLogTypeEnumConverter();
        public static BackgroundColorSLogSourceEnumConverter BackgroundColorSLogSourceEnumConverter { get; set; } = new BackgroundColorSLogSourceEnumConverter();
    }
}
