/*
 * Shows one database table from a chosen DataCenter in a paged, editable grid inside a
 * custom-chromed WPF window. self_Loaded binds the paging labels and starts a 500 ms
 * DispatcherTimer whose ticks call ReLoad. Once LoadDataBase has stored a DataCenter and a table
 * name, ReLoad re-resolves the table, rebuilds the columns when the table object changes, recounts
 * rows and calls LoadPage when the page changed or the grid is empty. LoadPage fills the shared
 * Data table, which the grid shows through its DefaultView, under lockData. Edits, deletes and
 * clears become filter strings built from row values and are sent to the DataCenter. StopLoadPage
 * lets an insert pause page loading for about a second.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Modules.Database;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Threading;
using BradeZo.Dispatch.LowCode;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using IEditor = BradeZo.Dispatch.LowCode.IEditor;

namespace BradeZo.Model
{
    public partial class DataViewer : Window,INotifyPropertyChanged,IEditor
    {
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters of Count,
        /// PageCount and CurPage notify the OneWay bindings created in self_Loaded without passing
        /// a name.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Last table passed to CreateGridView, including null; ReLoad compares it by reference
        /// with the freshly resolved Table and rebuilds the columns only when they differ.
        /// </summary>
        IDTable tablePrev = null;

        /// <summary>
        /// 缓存数据
        /// </summary>
        public DataTable Data { get; set; } = new DataTable();

        /// <summary>
        /// 数据锁定
        /// </summary>
        readonly object lockData = new object();

        /// <summary>
        /// 数据表
        /// </summary>
        public IDTable Table { get; set; } = null;
        /// <summary>
        /// Set only by LoadDataBase; ReLoad looks the table up again by this name on every tick, so
        /// a replaced table object in the DataCenter is picked up.
        /// </summary>
        public string CurTableName { get; set; } = null;
        /// <summary>
        /// 每页显示数量
        /// </summary>
        public int PageSize { get; set; } = 20;

        private int count = 0;
        /// <summary>
        /// 总数量
        /// </summary>
        public int Count { get => count; set { count = value; OnPropertyChanged(); } }

        private int pageCount = 0;
        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount { get => pageCount; set { pageCount = value; OnPropertyChanged(); } }

        private int curPage = 0;
        /// <summary>
        /// 当前页号
        /// </summary>
        public int CurPage { get => curPage; set { curPage = value; OnPropertyChanged(); } }

        /// <summary>
        /// Null until LoadDataBase runs; ReLoad returns early while it is null, so the timer does
        /// nothing before a table is chosen.
        /// </summary>
        DataCenter dataCenter = null;

        /// <summary>
        /// 查询字符串
        /// </summary>
        public string QueryString { get; set; } = "";

        /// <summary>
        /// 排序字符串
        /// </summary>
        public string SortString { get; set; } = "";

        /// <summary>
        /// Page number recorded at the end of the last LoadPage that was not blocked by
        /// StopLoadPage; ReLoad reloads only when CurPage differs from it or the grid has no rows,
        /// which keeps the 500 ms timer from querying the same page again.
        /// </summary>
        int curPagePrev = -1;

        /// <summary>
        /// Init has an empty body; the timer, bindings and data center list are set up in
        /// self_Loaded once the window has loaded.
        /// </summary>
        public DataViewer()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// 上一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrevPageClick(object sender, RoutedEventArgs e)
        {
            // Page 0 is the lower bound, so on the first page the click just reloads it.
            if (CurPage > 0)
                CurPage--;

            // Every user action clears StopLoadPage first, so it overrides the pause set by
            // AddListClick and the page loads at once.
            StopLoadPage = false;
            LoadPage();
        }
        /// <summary>
        /// 下一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextPageClick(object sender, RoutedEventArgs e)
        {
            // Pages are zero-based and CurPage may equal PageCount, the same upper bound ReLoad
            // clamps to.
            if (CurPage < PageCount)
                CurPage++;

            StopLoadPage = false;
            LoadPage();
        }
        /// <summary>
        /// 第一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FirstPageClick(object sender, RoutedEventArgs e)
        {
            CurPage = 0;

            StopLoadPage = false;
            LoadPage();
        }
        /// <summary>
        /// 最后一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LastPageClick(object sender, RoutedEventArgs e)
        {
            // PageCount is already the index of the last page, so both branches end with CurPage
            // == PageCount.
            if (PageCount == 0)
                CurPage = 0;
            else
                CurPage = PageCount;

            StopLoadPage = false;
            LoadPage();
        }
        /// <summary>
        /// 输入页数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TB_CurPage_LostFocus(object sender, RoutedEventArgs e)
        {
            // Convert.ToInt32 throws on text such as "abc" or a number out of Int32 range, and the
            // catch turns that into page 0. The result is then clamped to 0..PageCount, so "99"
            // with PageCount 4 gives 4. TB_CurPage is bound OneWay, so typed text reaches CurPage
            // only through this handler.
            int cur = 0;
            try
            {
                cur = Convert.ToInt32(TB_CurPage.Text);
            }
            catch
            {
                cur = 0;
            }

            if (cur < 0)
                cur = 0;
            if (cur > PageCount)
                cur = PageCount;
            CurPage = cur;

            StopLoadPage = false;
            LoadPage();
        }

        /// <summary>
        /// 加载某页数据
        /// </summary>
        public void LoadPage()
        {
            // While an insert is pending this returns before curPagePrev is updated, so ReLoad
            // sees the page as not loaded and retries on a later tick.
            if (StopLoadPage)
                return;

            if (Table != null)
            {
                // The page is fetched with the current SortString as ordering and QueryString as
                // filter; with no dataCenter rd is null and the grid keeps its old rows.
                var rd = dataCenter?.QueryPage(Table.Name, CurPage, PageSize, "", SortString, QueryString);
                if (rd != null)
                {
                    // lockData is also taken by listView_CellEditEnding and ReLoad, both of which
                    // call LoadPage while holding it; a C# lock is re-entrant on the same thread,
                    // so that nesting does not deadlock.
                    lock (lockData)
                    {
                        // Because all rows were just removed, the check below is true for every
                        // incoming row and each one gets a new DataRow.
                        Data.Rows.Clear();
                        
                        int rowindex = 0;
                        foreach (var row in rd)
                        {
                            if (rowindex >= Data.Rows.Count)
                                Data.Rows.Add(Data.NewRow());

                            var daRow = Data.Rows[rowindex];
                            foreach (var col in row)
                            {
                                // Values are copied by column name, so every name in the result
                                // must match a column made by CreateGridView; the DataRow indexer
                                // throws ArgumentException for an unknown name.
                                daRow[col.Name] = col.Value;
                            }
                            rowindex++;
                        }
                    }
                }
            }

            // Recorded even when Table or the query result was null, so ReLoad will not retry the
            // same page until CurPage changes or the grid is empty.
            curPagePrev = CurPage;
        }

        /// <summary>
        /// 根据 Table 生成 布局
        /// </summary>
        /// <param name="table"></param>
        public void CreateGridView(IDTable table)
        {
            // Stored before the null check so that ReLoad also treats a null table as already
            // handled.
            tablePrev = table;

            if (table == null)
                return;

            // Columns are rebuilt from the table's field list and added by name only, which makes
            // them string columns, so the grid shows and edits every value as text.
            Data.Clear();
            Data.Columns.Clear();
            Data.Rows.Clear();

            var idexist = false;

            // Duplicate field names are skipped through Contains, since adding an existing column
            // name would throw.
            foreach (var item in table.Fields)
            {
                if (!Data.Columns.Contains(item.FieldName))
                    Data.Columns.Add(item.FieldName);

                if (item.FieldName == "id")
                    idexist = true;
            }

            // An "id" column is always present; GetEditInfo and GetQueryString stop collecting
            // conditions once they reach it.
            if (!idexist)
                Data.Columns.Add("id");

            // ItemsSource is cleared first because Items.Clear throws while ItemsSource is set;
            // rebinding to Data.DefaultView then lets the grid generate columns for the new
            // schema.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                listView.ItemsSource = null;
                listView.Columns.Clear();
                listView.Items.Clear();
                listView.ItemsSource = Data.DefaultView;
                listView.Items.Refresh();
            });
        }

        #region 数据相关

        /// <summary>
        /// 从支持读取
        /// </summary>
        public void LoadDataBase(DataCenter dc, string tableName)
        {
            // A null or empty table name leaves the current table and data center unchanged.
            if (String.IsNullOrEmpty(tableName))
                return;

            CurTableName = tableName;
            dataCenter = dc;

            // Only the columns are built here; the next timer tick's ReLoad counts the rows and
            // loads the first page.
            Table = dataCenter[CurTableName];
            if (Table != null)
                CreateGridView(Table);
        }
        #endregion

        #region 数据增删改查命令
        /// <summary>
        /// Builds a filter that identifies the edited row from its other cell values and converts
        /// the new text to the edited field's type; it returns (filter, converted value) for
        /// DataCenter.Update. With columns name, age, id and age being edited, the filter is "name
        /// = x AND id = y", with x and y formatted by DDatabaseHelper.
        /// </summary>
        public Tuple<string, object> GetEditInfo(IDTable table, DataColumnCollection columns, DataRow row, string changeItem, string newvalue)
        {
            Tuple<string, object> rt = null;

            List<string> queryparams = new List<string>();
            var changefield = table.Fields.Where(x => x.FieldName == changeItem).FirstOrDefault();
            foreach (DataColumn column in columns)
            {
                var key = column.ColumnName;
                // The edited column is left out of the filter, so the match rests only on the
                // row's other columns.
                if (key == changeItem)
                    continue;

                var value = row[column];
                // Null and empty cells, and DBNull whose ToString is empty, add no condition.
                if (value == null || value.ToString() == "")
                {
                    continue;
                }

                // Table fields are formatted and quoted through DDatabaseHelper for their field
                // type; columns that are not fields, such as an added "id", are written as the raw
                // value.
                var field = table.Fields.Where(x => x.FieldName == key).FirstOrDefault();
                if (field != null)
                {
                    var prm = new DValue { Name = key, Value = value };
                    var tstr = DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(prm, new List<IDField> { field }), value);
                    queryparams.Add(string.Format("{0} = {1}", key, tstr));
                }
                else
                    queryparams.Add(string.Format("{0} = {1}", key, value));


                // Columns after "id" are not used, because the loop stops once the id condition is
                // added.
                if (key == "id")
                    break;
            }
            string qstr = String.Join(" AND ", queryparams);

            object obj = null;
            // Assist.ConvertTo turns the edited text into the field's declared type before it is
            // sent to Update.
            Assist.ConvertTo(changefield.Type, typeof(string), newvalue, ref obj);
            rt = new Tuple<string, object>(qstr, obj);

            return rt;
        }
        /// <summary>
        /// 获取查询条件描述
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public string GetQueryString(IDTable table, DataColumnCollection columns, DataRow row)
        {
            // Same filter building as in GetEditInfo but over all columns; the "id" check sits
            // inside the non-empty branch, so an empty id does not end the loop. A row with only
            // empty cells gives an empty string from Join.
            List<string> queryparams = new List<string>();
            foreach (DataColumn column in columns)
            {
                var key = column.ColumnName;

                object value = row[column];
                if (value == null || value.ToString() == "")
                {
                }
                else
                {
                    var field = table.Fields.Where(x => x.FieldName == key).FirstOrDefault();
                    if (field != null)
                    {
                        var prm = new DValue { Name = key, Value = value };
                        var tstr = DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(prm, new List<IDField> { field }), value);
                        queryparams.Add(string.Format("{0} = {1}", key, tstr));
                    }
                    else
                        queryparams.Add(string.Format("{0} = {1}", key, value));

                    if (key == "id")
                        break;
                }
            }
            string qstr = String.Join(" AND ", queryparams);
            return qstr;
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listView_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Handles only committed edits; a cancelled edit leaves the database untouched.
            if (Table == null || Data == null)
                return;

            lock (lockData)
            {
                if (e.EditAction == DataGridEditAction.Commit)
                {
                    var column = e.Column as DataGridBoundColumn;
                    // The row index is used directly on Data.Rows; that matches because
                    // listView_Sorting marks sorting handled, so the DefaultView keeps the
                    // DataTable's row order.
                    var rowIndex = e.Row.GetIndex();
                    if (column != null)
                    {
                        var changeItem = column.Header.ToString();
                        var row = Data.Rows[rowIndex];

                        var tb = e.EditingElement as TextBox;
                        var newValue = tb.Text.ToString(); 
                        try
                        {
                            // Any failure in building the filter, converting the value or updating
                            // is swallowed, and the grid keeps showing the edited text until the
                            // next reload.
                            var query = GetEditInfo(Table, Data.Columns, row, changeItem, newValue);
                            dataCenter?.Update(Table.Name, g => { g[changeItem] = query.Item2; }, query.Item1);

                            // Called while lockData is held; see the re-entrancy note in LoadPage.
                            LoadPage();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            // Each selected row is deleted with its own filter from GetQueryString; a failed row
            // is skipped and the rest still run.
            var rsts = listView.SelectedItems;
            if (rsts == null || rsts.Count == 0)//不存在
                return;

            if (MessageBox.Show(CoreHelper.Map("确认删除这些数据吗？不可恢复，数据无价！"), CoreHelper.Map("警告！"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                foreach (DataRowView it in rsts)
                {
                    try
                    {
                        var qs = GetQueryString(Table, Data.Columns, it.Row);
                        dataCenter?.Delete(Table.Name, qs);
                    }
                    catch
                    {
                    }
                }

                // Reload after deleting; the count and page clamping update on the next ReLoad
                // tick.
                StopLoadPage = false;
                LoadPage();
            }
        }
        /// <summary>
        /// 清空
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            // Three confirmations are required before everything matching the current QueryString
            // is deleted.
            if (MessageBox.Show(CoreHelper.Map("确认清空当前查找的所有数据吗？不可恢复，数据无价！"), CoreHelper.Map("警告！"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (MessageBox.Show(CoreHelper.Map("真的要删除当前所有数据？"), CoreHelper.Map("警告！"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (MessageBox.Show(CoreHelper.Map("真的要删除当前所有数据？"), CoreHelper.Map("警告！"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            // The same QueryString that filters the grid is used as the delete
                            // filter, so what is removed is what the current search matches, not
                            // just the visible page.
                            dataCenter?.Delete(Table.Name, QueryString);
                        }
                        catch
                        {
                        }
                        StopLoadPage = false;
                        LoadPage();
                    }
                }
            }
        }

        /// <summary>
        /// 按照查询条件查找
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueryActionClick(object sender, RoutedEventArgs e)
        {
            // The text is used as typed as the filter for QueryPage and QueryCount; Count and
            // PageCount follow on the next ReLoad tick.
            QueryString = TB_QueryString.Text;
            
            StopLoadPage = false;
            LoadPage();
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Each click moves the column through unsorted, ascending, descending and back to
            // unsorted, keeping the order text in SortString for LoadPage.
            var direction = e.Column.SortDirection;
            if (direction == ListSortDirection.Ascending)
            {
                SortString = string.Format("order by {0} DESC", e.Column.Header.ToString());
                e.Column.SortDirection = ListSortDirection.Descending;
            }
            else if (direction == ListSortDirection.Descending)
            {
                SortString = "";
                e.Column.SortDirection = null;
            }
            else if (e.Column.SortDirection == null)
            {
                SortString = string.Format("order by {0} ASC", e.Column.Header.ToString());
                e.Column.SortDirection = ListSortDirection.Ascending;
            }

            StopLoadPage = false;
            LoadPage();

            // Marking the event handled stops the grid's own in-memory sort, so ordering comes
            // only from the query and row indexes stay aligned with Data.Rows.
            e.Handled = true;
        }

        /// <summary>
        /// Run by the timer every 500 ms; it returns early until LoadDataBase has set a table name
        /// and data center.
        /// </summary>
        public void ReLoad()
        {
            if (String.IsNullOrEmpty(CurTableName))
                return;

            if (dataCenter == null)
                return;

            Table = dataCenter[CurTableName];
            if(tablePrev != Table)
                CreateGridView(Table);

            if(Table != null)
            {
                // count.Value is read because dataCenter was checked for null above.
                var count = dataCenter?.QueryCount(Table.Name, QueryString);
                Count = count.Value;
                // Both branches give Count / PageSize, taken as the zero-based index of the last
                // page: Count 45 with PageSize 20 gives PageCount 2, so pages 0, 1 and 2 hold 20,
                // 20 and 5 rows.
                int last = Count % PageSize;
                PageCount = last == 0 ? Count / PageSize : Count / PageSize;

                // Keeps CurPage within 0..PageCount when rows were deleted or the filter changed,
                // e.g. CurPage 5 after Count falls to 30 becomes 1.
                if (CurPage > PageCount)
                    CurPage = PageCount;
                else if (CurPage <= 0)
                    CurPage = 0;

                lock (lockData)
                {
                    // Reloading only on a page change or an empty grid stops every tick from
                    // querying the same page again.
                    if (curPagePrev != CurPage || Data.Rows.Count == 0)
                        LoadPage();
                }
            }
        }

        #endregion

        DispatcherTimer _timer = null;

        public void Init()
        {
        }

        /// <summary>
        /// Exceptions from ReLoad are caught here so they do not escape the Dispatcher, and polling
        /// continues on the next tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                ReLoad();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Detaches and stops the timer started in self_Loaded so it no longer calls ReLoad.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _timer.Tick -= Timer_Tick;
            _timer.Stop();
            _timer = null;
        }

        /// <summary>
        /// 宽度太小时自适应宽度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listView_AutoGeneratedColumns(object sender, EventArgs e)
        {
            var columns = listView.Columns;
            if (columns == null || columns.Count == 0)
                return;

            double sumwidth = 0;
            foreach (var col in columns)
            {
                sumwidth += col.ActualWidth;
            }

            var lastwidth = columns[columns.Count-1].ActualWidth;
            columns[columns.Count - 1].Width = lastwidth + 150;
        }

        private void RefreshPageClick(object sender, RoutedEventArgs e)
        {
            StopLoadPage = false;
            LoadPage();
        }

        /// <summary>
        /// Clears both the text box and the active filter, so the next load and count cover the
        /// whole table.
        /// </summary>
        private void QueryClearClick(object sender, RoutedEventArgs e)
        {
            TB_QueryString.Text = "";
            QueryString = "";

            StopLoadPage = false;
            LoadPage();
        }

        /// <summary>
        /// Gate for LoadPage; AddListClick sets it and its delayed continuation clears it, and the
        /// button handlers clear it before loading.
        /// </summary>
        private bool stopLoadPage = false;

        public bool StopLoadPage { get => stopLoadPage; set { stopLoadPage = value; } }

        /// <summary>
        /// Ignored while a previous insert is still pending, so clicks within that second add
        /// nothing.
        /// </summary>
        private void AddListClick(object sender, RoutedEventArgs e)
        {
            if (StopLoadPage)
                return;

            if (Table == null)
                return;

            // Jumps to the last page and loads it before the insert, so the new record is expected
            // to appear on the page being shown.
            CurPage = PageCount;
            LoadPage();

            // Set before inserting so ReLoad's timer calls to LoadPage return at once while the
            // insert settles.
            StopLoadPage = true;
            // The empty callback sets no fields, so the record gets whatever defaults the
            // DataCenter applies.
            dataCenter?.Insert(Table.Name, f =>{ });

            // After about one second on a pool thread the flag is cleared and the page is reloaded
            // on the UI thread through ThreadInvoker.
            Task.Run(() =>
            {
                Task.Delay(1000).Wait();
            }).ContinueWith(t => {
                this.StopLoadPage = false;
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    LoadPage();
                });
            });
        }

        /// <summary>
        /// Exports the whole table, ignoring QueryString and SortString, to a CSV file in pages of
        /// 1000 rows on a background task.
        /// </summary>
        private void ExportClick(object sender, RoutedEventArgs e)
        {
            if (Table == null)
                return;

            StringBuilder strBufferLine = new StringBuilder();

            // Built but not passed to any query below.
            var ctable = string.Format("(select * from {0})", this.Table.Name);
            if (MessageBox.Show(CoreHelper.Map("确定导出全部数据库当前表中的数据"), CoreHelper.Map("警告询问"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    //保存窗口
                    System.Windows.Forms.SaveFileDialog fd = new System.Windows.Forms.SaveFileDialog();
                    fd.Title = CoreHelper.Map("文件保存路径");
                    fd.Filter = "(*.csv)|*.csv";
                    fd.AddExtension = true;

                    if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // recordTimes is the last page index: 2500 rows give 2, so pages 0, 1 and
                        // 2 are read. If count is null, i <= null is false and the loop writes
                        // nothing.
                        var count = dataCenter?.QueryCount(Table.Name, "");
                        int? recordTimes = count == null ? null : count / 1000;

                        Task.Run(() =>
                        {
                            // Opens the file for overwrite with Encoding.Default; the writer lives
                            // on the pool thread for the whole export.
                            using (StreamWriter writer = new StreamWriter((fd.FileName), false, Encoding.Default))
                            {
                                for (int i = 0; i <= recordTimes; i++)
                                {
                                    var rd = dataCenter?.QueryPage(Table.Name, i, 1000, "", "", "");
                                    if (rd != null)
                                    {
                                        //字段名
                                        if (i == 0)
                                        {
                                            foreach (var row in rd)
                                            {
                                                foreach (var col in row)
                                                {
                                                    strBufferLine.Append(col.Name);
                                                    strBufferLine.Append(",");
                                                }
                                                break;
                                            }
                                            strBufferLine.Append("\r\n");
                                        }

                                        foreach (var row in rd)
                                        {
                                            // Every value, and every header name, is followed by a
                                            // comma, so each line ends with a trailing comma.
                                            foreach (var col in row)
                                            {
                                                strBufferLine.Append(col.Value);
                                                strBufferLine.Append(",");
                                            }

                                            // No line break after the last row of a page, because
                                            // WriteLine adds one when the page's buffer is
                                            // written.
                                            if (row != rd.Last())
                                                strBufferLine.Append("\r\n");
                                        }
                                    }

                                    // The shared buffer is flushed to the file once per page and
                                    // cleared, so memory holds at most one page of text.
                                    writer.WriteLine(strBufferLine);
                                    strBufferLine.Clear();
                                }

                                writer.Flush();
                                writer.Close();
                            }
                        }).ContinueWith(t => {

                        });
                    }
                });
            }
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // OneWay bindings show CurPage, PageCount and Count; changes arrive through
            // OnPropertyChanged, and typed page numbers go back only through TB_CurPage_LostFocus.
            TB_CurPage.SetBinding(TextBox.TextProperty, new Binding { Source = this, Path = new PropertyPath("CurPage"), Mode = BindingMode.OneWay });
            TB_PagesCount.SetBinding(TextBlock.TextProperty, new Binding { Source = this, Path = new PropertyPath("PageCount"), Mode = BindingMode.OneWay });
            TB_Count.SetBinding(TextBlock.TextProperty, new Binding { Source = this, Path = new PropertyPath("Count"), Mode = BindingMode.OneWay, StringFormat = CoreHelper.Map("共") + "{0}" + CoreHelper.Map("条记录") });

            // Starts the 500 ms polling that drives ReLoad for the window's lifetime;
            // UserControl_Unloaded stops it.
            _timer = new DispatcherTimer();
            _timer.Tick += Timer_Tick;
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Start();

            //// 数据中心选择
            //列出所有的数据中心
            var rst = DataCenterGlobal.Instance.DataCenters.Select(x => x.Name).ToList();

            foreach (var item in rst)
            {
                // CB_DataCenterName contains the actual ComboBox, located with FindChild; the same
                // holds for CB_TableName.
                CB_DataCenterName.FindChild<ComboBox>()!.Items.Add(item);
            }
        }

        /// <summary>
        /// 当数据中心选择发生变化 填充名单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refills the table list for the chosen data center, clearing it first so names from
            // the previous center do not remain.
            var cb = sender as ComboBox;
            var dataCenterName = cb.SelectedItem as string;
            if (dataCenterName != null)
            {
                var dc = DataCenterGlobal.Instance.DataCenters.WhereFirstOrDefault(x => x.Name == dataCenterName);
                if (dc != null)
                {
                    CB_TableName.FindChild<ComboBox>()!.Items.Clear();
                    foreach (var item in dc.Tables)
                    {
                        CB_TableName.FindChild<ComboBox>()!.Items.Add(item.Name);
                    }
                }
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeDataCenter_Click(object sender, RoutedEventArgs e)
        {
            // If no table is selected, tableName is null and LoadDataBase returns without changing
            // anything.
            var dataCenterName = CB_DataCenterName.FindChild<ComboBox>()!.SelectedItem as string;
            var tableName = CB_TableName.FindChild<ComboBox>()!.SelectedItem as string;

            var dc = DataCenterGlobal.Instance.DataCenters.WhereFirstOrDefault(x => x.Name == dataCenterName);

            LoadDataBase(dc, tableName);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove runs until the button is released, so a MouseLeftButtonUp is raised by hand
            // afterwards for handlers that expect one.
            e.Handled = true;
            this.DragMove();

            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonUpEvent
            });
        }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// True while the window fills the work area; Max uses it to choose between enlarging and
        /// restoring.
        /// </summary>
        public bool MaxFlag { get; set; } = false;
        //最大窗口与小窗口切换前状态
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;
        /// <summary>
        /// Toggles between filling SystemParameters.WorkArea and the bounds saved before enlarging.
        /// WindowState is reset to Normal first so the Left, Top, Width and Height set below take
        /// effect.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                // ActualWidth and ActualHeight are saved because they hold the rendered size even
                // when Width or Height were never set.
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
                // If the saved bounds exactly fill the work area, it falls back to 800x600
                // centered instead of the stored bounds.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top &&
                    heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    // Centres the 800x600 window in the work area: for 1920x1040 it is placed at
                    // Left 560, Top 220.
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
    }
}
