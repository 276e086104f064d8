/*
 * Shows one database table in a WPF DataGrid one page at a time and turns grid actions into data
 * center calls: cell edits become updates, selected rows become deletes, and buttons insert,
 * clear, filter, sort and export to CSV. LoadDataBase picks the data source and table and builds
 * the columns. A 500 ms dispatcher timer started on Loaded then calls ReLoad, which recounts rows,
 * clamps the page and reloads it when needed. LoadPage fills the shared DataTable from QueryPage
 * under lockData, and StopLoadPage holds it off while a new record is being inserted.
 */
using BradeZo.Modules.Database;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using BradeZo.Modules.Database.DB;
using Timer = System.Windows.Threading.DispatcherTimer;
using MessageBox = System.Windows.MessageBox;
using DataGridBoundColumn = System.Windows.Controls.DataGridBoundColumn;
using DataGridCellEditEndingEventArgs = System.Windows.Controls.DataGridCellEditEndingEventArgs;
using UserControl = System.Windows.Controls.UserControl;
using TextBox = System.Windows.Controls.TextBox;
using Binding = System.Windows.Data.Binding;
using BradeZo.Model;
using System.Windows.Data;
using BradeZo.Converter;

namespace BradeZo.Dispatch.LowCode.Controls.Editor;

/// <summary>
///     EditorDataViewer.xaml 的交互逻辑
/// </summary>
public partial class EditorDataViewer : UserControl, INotifyPropertyChanged, IEditor
{
    /// <summary>
    /// Raises PropertyChanged so the one-way bindings set up in self_Loaded for the page box, page
    /// count and record count refresh.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Rows of the current page. Its DefaultView is the grid's ItemsSource, so columns and rows are
    /// changed in place rather than the table being replaced.
    /// </summary>
    public DataTable Data { get; set; } = new DataTable();
    /// <summary>
    /// Guards Data's rows across LoadPage, ReLoad and cell editing. Monitor locks are reentrant, so
    /// LoadPage taking it again inside ReLoad or listView_CellEditEnding does not block.
    /// </summary>
    private readonly object lockData = new object();
    /// <summary>
    /// Table the grid columns were last built for; ReLoad compares it by reference with a freshly
    /// looked-up table to decide whether to rebuild columns.
    /// </summary>
    private IDTable tablePrev = null;
    public IDTable Table { get; set; } = null;
    public string CurTableName { get; set; } = null;
    /// <summary>
    /// Rows per page, passed to QueryPage and used by ReLoad to derive PageCount.
    /// </summary>
    public int PageSize { get; set; } = 20;
    private int count = 0;
    private int pageCount = 0;
    private int curPage = 0;
    private DataCenter dataCenter = null;
    public string QueryString { get; set; } = "";
    public string SortString { get; set; } = "";

    /// <summary>
    /// Page index LoadPage last ran for; starting at -1 makes the first ReLoad always load a page.
    /// </summary>
    private int curPagePrev = -1;
    private Timer _timer = null;
    bool stopLoadPage = false;
    /// <summary>
    /// Model must be set before Init, which registers this control as the endpoint's editor view.
    /// </summary>
    public EditorDataViewer(Endpoint endpoint)
    {
        InitializeComponent();
        Model = endpoint;
        Init();
    }

    public Endpoint Model { get; set; }
    public int Count
    {
        get => count;
        set 
        { 
            count = value; 
        OnPropertyChanged("Count");
        }
    }
    public int PageCount
    {
        get => pageCount;
        set
        {
            pageCount = value;
            OnPropertyChanged("PageCount");
        }
    }
    public int CurPage
    {
        get => curPage;
        set
        {
            curPage = value;
            OnPropertyChanged("CurPage");
        }   
    }
    /// <summary>
    /// Page indexes are zero-based, and the paging handlers keep CurPage within 0..PageCount.
    /// </summary>
    private void PrevPageClick(object sender, RoutedEventArgs e)
    {
        if (CurPage > 0)
            CurPage--;
        // Clearing the flag lets a manual page change reload even during the one-second pause
        // AddListClick sets after inserting.
        StopLoadPage = false;
        LoadPage();
    }

    private void NextPageClick(object sender, RoutedEventArgs e)
    {
        // Increments up to PageCount itself, since PageCount is used as the last page index rather
        // than a number of pages.
        if (CurPage < PageCount)
            CurPage++;
        StopLoadPage = false;
        LoadPage();
    }

    private void FirstPageClick(object sender, RoutedEventArgs e)
    {
        CurPage = 0;
        StopLoadPage = false;
        LoadPage();
    }

    private void LastPageClick(object sender, RoutedEventArgs e)
    {
        // Either branch gives PageCount, so this always jumps to the last index.
        CurPage = PageCount == 0 ? 0 : (PageCount);
        StopLoadPage = false;
        LoadPage();
    }

    /// <summary>
    /// Applies a page number typed into TB_CurPage when the box loses focus.
    /// </summary>
    private void TB_CurPage_LostFocus(object sender, RoutedEventArgs e)
    {
        int x = 0;
        // Text that is not an integer falls back to page 0. The value is then clamped, so with
        // PageCount 2, typing "99" gives page 2 and "-3" gives page 0.
        try
        {
            x = Convert.ToInt32(TB_CurPage.Text);
        }
        catch
        {
            x = 0;
        }

        if (x < 0)
            x = 0;
        if (x > PageCount)
            x = PageCount;
        CurPage = x;
        StopLoadPage = false;
        LoadPage();
    }

    /// <summary>
    /// Replaces the rows of Data with one page from the data center, using CurPage, PageSize,
    /// SortString and QueryString; does nothing while StopLoadPage is set or no table is chosen.
    /// </summary>
    public void LoadPage()
    {
        if (StopLoadPage)
            return;
        if (Table != null)
        {
            // A null dataCenter or a null result leaves the grid rows as they are.
            var res = dataCenter?.QueryPage(Table.Name, CurPage, PageSize, "", SortString, QueryString);
            if (res != null)
            {
                lock (lockData)
                {
                    // Rows are cleared first, so the index test below always adds a fresh DataRow
                    // per result row. Each item's Name must match a column built by
                    // CreateGridView, or the assignment throws.
                    Data.Rows.Clear();
                    int index = 0;
                    foreach (var row in res)
                    {
                        if (index >= Data.Rows.Count)
                            Data.Rows.Add(Data.NewRow());
                        var dataRow = Data.Rows[index];
                        foreach (var item in row)
                        {
                            dataRow[item.Name] = item.Value;
                        }

                        index++;
                    }
                }
            }
        }
        // Recorded even when no query ran, so ReLoad will not retry the same page unless the grid
        // is empty.
        curPagePrev = CurPage;
    }
    /// <summary>
    /// Rebuilds Data's columns from the table's field list, appending an "id" column at the end
    /// when no field has that name, then rebinds the grid.
    /// </summary>
    public void CreateGridView(IDTable table)
    {
        // Stored before the null check, so a null table also counts as the last built table in
        // ReLoad's comparison.
        tablePrev = table;
        if (table == null)
            return;
        Data.Clear();
        Data.Columns.Clear();
        Data.Rows.Clear();
        bool idf = false;
        // A field name that occurs twice gets only one column.
        foreach (var fi in table.Fields)
        {
            if (!Data.Columns.Contains(fi.FieldName))
                Data.Columns.Add(fi.FieldName);
            if (fi.FieldName == "id")
                idf = true;
        }
        if (!idf)
            Data.Columns.Add("id");
        // On the UI thread the grid is detached and its columns cleared before rebinding, so it
        // regenerates columns from the new DataTable schema.
        ThreadInvoker.Instance.RunByUiThread(() =>
        {
            listView.ItemsSource = null;
            listView.Columns.Clear();
            listView.Items.Clear();
            listView.ItemsSource = Data.DefaultView;
            listView.Items.Refresh();
        });
    }
    /// <summary>
    /// Type 0 uses the program-wide low-code data center; type 1 connects to MySQL with paras in
    /// the order database name, server URL, port, user name, password. Other type values leave
    /// dataCenter and Table unchanged. Columns are built only when the table lookup returns
    /// non-null.
    /// </summary>
    public void LoadDataBase(int type, string tableName, object[] paras)
    {
        if (string.IsNullOrEmpty(tableName))
            return ;
        CurTableName = tableName;
        if (type == 0)
        {
            dataCenter = BradeZo.Model.Global.Instance.LowCodeDataCenter;
            Table = dataCenter[CurTableName];
        }
        else if (type == 1)
        {
            // With any other parameter count, type 1 changes nothing.
            if (paras.Length == 5)
            {
                string dbName = Assist.To<string>(paras[0]);
                string url = Assist.To<string>(paras[1]);
                int port = Assist.To<int>(paras[2]);
                string user = Assist.To<string>(paras[3]);
                string password = Assist.To<string>(paras[4]);
                // If a string parameter is null, the previous data center is kept and the table is
                // looked up there.
                if (dbName != null && url != null && user != null && password != null)
                {
                    // The previous data center is disposed before it is replaced.
                    if (dataCenter != null)
                    {
                        dataCenter?.Dispose();
                    }
                    dataCenter = DataCenterHelper.DataCenterFactory<DBMySql>(dbName,
                        (db) =>
                        {
                            db.DbName = dbName;
                            db.ServerUrl = url;
                            db.ServerPort = port;
                            db.UserName = user;
                            db.Password = password;
                        });
                }
                Table = dataCenter[CurTableName];
            }
        }
        if (Table != null)
            CreateGridView(Table);
    }
    /// <summary>
    /// Builds the condition that identifies a row for an update, and converts the new cell text to
    /// the field's type. Each non-empty column other than the edited one adds "column = value",
    /// joined with " AND ". The loop stops after the id column. With fields name, age, id, a row of
    /// "a", 3, 7 and age edited, the result is "name = … AND id = …" plus the converted new age.
    /// changeItem must name a field of table, since field.Type is read without a null check.
    /// </summary>
    public Tuple<string, object> GetEditInfo(IDTable table, DataColumnCollection columns, 
        DataRow row, string changeItem, string newvalue)
    {
        Tuple<string, object> res = null;
        List<string> strList = new List<string>();
        IDField field = table.Fields
            .Where(x => x.FieldName == changeItem).FirstOrDefault();
        foreach (DataColumn col in columns)
        {
            string colName = col.ColumnName;
            if (colName == changeItem)
                continue;
            object obj = row[col];
            // DBNull values, whose text is empty, are skipped like null and empty ones.
            if (obj == null || obj.ToString() == "")
                continue;
            var fb = table.Fields
                .Where(x => x.FieldName == colName).FirstOrDefault();
            // Values of known fields are formatted through ObjToString and AutoAddQuotation; other
            // columns are inserted as their plain text.
            if (fb != null)
            {
                var nv = new DValue() { Name = colName, Value = obj };
                var quotedValue = nv.ObjToString(new List<IDField>() { fb }).AutoAddQuotation(obj);
                strList.Add(string.Format("{0} = {1}", colName, quotedValue));
            }
            else strList.Add(string.Format("{0} = {1}", colName, obj));
            if(colName == "id")
                break;
        }
        string query = string.Join(" AND ", strList);
        object value = null;
        // Converts newvalue from string to field.Type and stores the result in value.
        Assist.ConvertTo(field.Type, typeof(string), newvalue, ref value);
        res = new Tuple<string, object>(query, value);
        return res;
    }
    /// <summary>
    /// Builds the same condition as GetEditInfo but over every column, with no column skipped;
    /// RemoveClick uses it to target one row for deletion.
    /// </summary>
    public string GetQueryString(IDTable table, DataColumnCollection columns,
        DataRow row)
    {
        List<string> strList = new List<string>();
        foreach (DataColumn col in columns)
        {
            string colName = col.ColumnName;
            object obj = row[col];
            if (obj == null || obj.ToString() == "")
                continue;
            var fb = table.Fields
                .Where(x => x.FieldName == colName).FirstOrDefault();
            if (fb != null)
            {
                var nv = new DValue() { Name = colName, Value = obj };
                var quotedValue = nv.ObjToString(new List<IDField>() { fb }).AutoAddQuotation(obj);
                strList.Add(string.Format("{0} = {1}", colName, quotedValue));
            }
            else strList.Add(string.Format("{0} = {1}", colName, obj));
            if (colName == "id")
                break;
        }
        string query = string.Join(" AND ", strList);
        return query;
    }
    /// <summary>
    /// Writes a committed cell edit to the database and reloads the page.
    /// </summary>
    private void listView_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (Table == null || Data == null)
            return;
        lock (lockData)
        {
            // Cancelled edits and columns that are not bound columns are ignored.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                if (e.Column is DataGridBoundColumn column)
                {
                    // The grid row index is used directly as an index into Data.Rows. This holds
                    // because sorting is done by the query, with listView_Sorting marking the
                    // event handled, so the view keeps table order.
                    var index = e.Row.GetIndex();
                    string itemName = column.Header.ToString();
                    var row = Data.Rows[index];
                    var cell = e.EditingElement as TextBox;
                    string value = cell.Text.ToString();
                    try
                    {
                        // Item1 is the condition text and Item2 the typed new value that the
                        // setter assigns.
                        var query = GetEditInfo(Table, Data.Columns, row, itemName, value);
                        dataCenter?.Update(Table.Name, (f) =>
                        {
                            f[itemName] = query.Item2;
                        },
                        query.Item1);
                        LoadPage();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, CoreHelper.Map("警告！"));
                        LoadPage();
                    }
                }
            }
        }
    }

    /// <summary>
    /// After confirmation, deletes each selected row matched by GetQueryString. A failure on one
    /// row is swallowed and the remaining rows are still tried, then the page is reloaded.
    /// </summary>
    private void RemoveClick(object sender, RoutedEventArgs e)
    {
        System.Collections.IList list = listView.SelectedItems;
        if (list == null || list.Count == 0)
            return;
        if (MessageBox.Show(CoreHelper.Map("确认删除这些数据吗？不可恢复，数据无价！"),
            CoreHelper.Map("警告！"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            foreach (DataRowView item in list)
            {
                try
                {
                    var str = GetQueryString(Table, Data.Columns, item.Row);
                    dataCenter?.Delete(Table.Name, str);
                }
                catch { }
            }
            StopLoadPage = false;
            LoadPage();
        }
    }

    /// <summary>
    /// After two confirmations, deletes with the current QueryString as the condition, meaning the
    /// rows matching the active filter.
    /// </summary>
    private void ClearClick(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show(CoreHelper.Map("确认清空当前查找的所有数据吗？不可恢复，数据无价！"),
            CoreHelper.Map("警告！"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            if (MessageBox.Show(CoreHelper.Map("真的要删除当前所有数据？"),
                CoreHelper.Map("警告！"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    dataCenter?.Delete(Table.Name, QueryString);
                }
                catch { }
                StopLoadPage = false;
                LoadPage();
            }
        }
    }

    /// <summary>
    /// The filter text becomes QueryString, used both for paging and for QueryCount in ReLoad.
    /// </summary>
    private void QueryActionClick(object sender, RoutedEventArgs e)
    {
        QueryString = TB_QueryString.Text;
        StopLoadPage = false;
        LoadPage();
    }

    /// <summary>
    /// Cycles the column through no sort, ascending, descending and back to no sort, building an
    /// "order by" clause that QueryPage applies. Setting Handled stops the grid from also sorting
    /// the current page in memory.
    /// </summary>
    private void listView_Sorting(object sender, DataGridSortingEventArgs e)
    {
        if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
        {
            SortString = string.Format("order by {0} DESC", e.Column.Header.ToString());
            e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;
        }
        else if(e.Column.SortDirection == System.ComponentModel.ListSortDirection.Descending)
        {
            SortString = "";
            e.Column.SortDirection = null;
        }
        else if (e.Column.SortDirection == null)
        {
            SortString = string.Format("order by {0} ASC", e.Column.Header.ToString());
            e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
        }
        StopLoadPage = false;
        LoadPage();
        e.Handled = true;
    }
    /// <summary>
    /// Runs on every timer tick.
    /// </summary>
    public void ReLoad()
    {
        if (string.IsNullOrEmpty(CurTableName))
            return;
        if (dataCenter == null)
            return ;
        // The table is looked up again each time, so if the data center returns a different table
        // object, the columns are rebuilt.
        Table = dataCenter[CurTableName];
        if(tablePrev != Table)
            CreateGridView(Table);
        if (Table != null)
        {
            // The count honours the current filter. Either branch gives PageCount = Count /
            // PageSize, so 45 rows at 20 per page gives 2 (pages 0 to 2), and 40 rows also gives
            // 2.
            Count = (dataCenter?.QueryCount(Table.Name, QueryString)).Value;
            int yu = Count % PageSize;
            PageCount = (yu == 0 ? (Count / PageSize) : (Count / PageSize));
            // Keeps CurPage within 0..PageCount after the row count changes.
            if (CurPage > PageCount) CurPage = PageCount;
            else if (CurPage <= 0) CurPage = 0;
            lock (lockData)
            {
                // Loads only when the page changed since the last load or the grid is empty, so an
                // idle tick costs just the count query.
                if (curPagePrev != CurPage || Data.Rows.Count == 0)
                    LoadPage();
            }
        }
    }
    public void Init()
    {
        Model.EditorView = this;
        Model.EditorValueInput<string>("");
    }

    /// <summary>
    /// Any exception from ReLoad is discarded, and the next tick 500 ms later tries again.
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
    /// Hides the grid and shrinks its grid row to zero height.
    /// </summary>
    private void CollapsedClick(object sender, RoutedEventArgs e)
    {
        listView.Visibility = Visibility.Collapsed;
        MainGrid.RowDefinitions[0].Height = new GridLength(0);
    }

    private void VisibleClick(object sender, RoutedEventArgs e)
    {
        listView.Visibility = Visibility.Visible;
        MainGrid.RowDefinitions[0].Height = GridLength.Auto;
    }

    /// <summary>
    /// Unhooks and stops the timer created in self_Loaded and detaches from the endpoint; a later
    /// Loaded creates a new timer.
    /// </summary>
    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        _timer.Tick -= Timer_Tick;
        _timer.Stop();
        _timer = null;
        Model.EditorView = null;
    }

    private void listView_AutoGeneratedColumns(object sender, EventArgs e)
    {
        var columns = listView.Columns;
        if(columns == null || columns.Count == 0)
            return;
        double last = columns[columns.Count - 1].ActualWidth;
        columns[columns.Count - 1].Width = last + 150;
    }

    private void RefreshPageClick(object sender, RoutedEventArgs e)
    {
        StopLoadPage = false;
        LoadPage();
    }

    /// <summary>
    /// Clears the filter box and the filter itself, then reloads the current page unfiltered.
    /// </summary>
    private void QueryClearClick(object sender, RoutedEventArgs e)
    {
        TB_QueryString.Text = "";
        QueryString = "";
        StopLoadPage = false;
        LoadPage();
    }

    /// <summary>
    /// While true, LoadPage returns at once. AddListClick sets it for about one second, and each
    /// user paging, filter or refresh action clears it.
    /// </summary>
    public bool StopLoadPage
    {
        get => stopLoadPage;
        set
        {stopLoadPage = value; }
    }

    /// <summary>
    /// Adds one empty record: shows the last page, blocks loading, inserts, then after one second
    /// re-enables loading and reloads. Returning early while StopLoadPage is set means a second
    /// click within that second inserts nothing.
    /// </summary>
    private void AddListClick(object sender, RoutedEventArgs e)
    {
        if (StopLoadPage || Table == null)
            return;
        CurPage = PageCount;
        LoadPage();
        StopLoadPage = true;
        // The setter assigns no fields, so the inserted record has only values the data center
        // supplies.
        dataCenter?.Insert(Table.Name, (f) => { });
        Task.Run(() =>
        {
            Task.Delay(1000).Wait();
        }).ContinueWith(t =>
        {
            StopLoadPage = false;
            // The continuation runs on a pool thread, so LoadPage is marshalled back to the UI
            // thread.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                LoadPage();
            });
        });
    }

    /// <summary>
    /// Exports every row of the current table to a CSV file in pages of 1000, on a background task.
    /// </summary>
    private void ExportClick(object sender, RoutedEventArgs e)
    {
        if (Table != null)
        {
            var strBufferLine = new StringBuilder();
            if (MessageBox.Show(CoreHelper.Map("确定导出全部数据库当前表中的数据"),
                CoreHelper.Map("警告询问"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    SaveFileDialog fd = new SaveFileDialog();
                    fd.Title = CoreHelper.Map("文件保存路径");
                    fd.Filter = "(*.csv)|*.csv";
                    fd.AddExtension = true;
                    if (fd.ShowDialog() == DialogResult.OK)
                    {
                        // Counts all rows with no condition; the export ignores QueryString and
                        // SortString.
                        var count = dataCenter?.QueryCount(Table.Name, "");
                        // The loop below runs from 0 to recordTimes inclusive, so 2500 rows gives
                        // 2 and pages 0, 1 and 2. A null count makes `i <= recordTimes` false, so
                        // the file is created with nothing written.
                        int? recordTimes = count == null ? null : count / 1000;
                        // The StringBuilder is captured by the task and reused for each page.
                        Task.Run(() =>
                        {
                            using var streamWriter = new System.IO.StreamWriter(fd.FileName, false, Encoding.Default);
                            for (int i = 0; i <= recordTimes; i++)
                            {
                                var res = dataCenter?.QueryPage(Table.Name, i, 1000, "", "", "");
                                if (res != null)
                                {
                                    // The header comes from the first row of the first page, each
                                    // name followed by a comma.
                                    if (i == 0)
                                    {
                                        foreach (var row in res)
                                        {
                                            foreach (var item in row)
                                            {
                                                strBufferLine.Append(item.Name);
                                                strBufferLine.Append(",");
                                            }
                                            break;
                                        }
                                        strBufferLine.Append("\r\n");
                                    }
                                    // Values are appended as their text, each followed by a comma.
                                    // Rows are separated by CRLF except after the last, and
                                    // WriteLine ends the page.
                                    foreach (var row in res)
                                    {
                                        foreach (var item in row)
                                        {
                                            strBufferLine.Append(item.Value);
                                            strBufferLine.Append(",");
                                        }
                                        if(row != res.Last())
                                            strBufferLine.Append("\r\n");
                                    }
                                }
                                // When a page query returns null, the builder is empty and an
                                // empty line is written.
                                streamWriter.WriteLine(strBufferLine);
                                strBufferLine.Clear();

                            }
                            streamWriter.Flush();
                            streamWriter.Close();
                        });
                    }
                });
            }
        }
    }

    /// <summary>
    /// Binds IsEnabled of the grid and of the editing and paging controls to the inverted LockFlag
    /// of Model.Parent, so they are disabled while the parent is locked.
    /// </summary>
    private void self_Loaded(object sender, RoutedEventArgs e)
    {
        listView.SetBinding(UControl.FButton.IsEnabledProperty, 
            new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
            });
        AddListBtn.SetBinding(UControl.FButton.IsEnabledProperty, 
            new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
            });
        RemoveBtn.SetBinding(UControl.FButton.IsEnabledProperty, 
            new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
            });
        ClearBtn.SetBinding(UControl.FButton.IsEnabledProperty,
            new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
            });

        TB_CurPage.SetBinding(UControl.FButton.IsEnabledProperty, new Binding("LockFlag")
        {
            Source = Model.Parent,
            Mode = BindingMode.OneWay,
            Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
        }); 
        FirstPage.SetBinding(UControl.FButton.IsEnabledProperty, new Binding("LockFlag")
        {
            Source = Model.Parent,
            Mode = BindingMode.OneWay,
            Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
        });
        PrevPage.SetBinding(UControl.FButton.IsEnabledProperty, new Binding("LockFlag")
        {
            Source = Model.Parent,
            Mode = BindingMode.OneWay,
            Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
        });
        NextPage.SetBinding(UControl.FButton.IsEnabledProperty, new Binding("LockFlag")
        {
            Source = Model.Parent,
            Mode = BindingMode.OneWay,
            Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
        });
        LastPage.SetBinding(UControl.FButton.IsEnabledProperty, new Binding("LockFlag")
        {
            Source = Model.Parent,
            Mode = BindingMode.OneWay,
            Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
        });

        RefreshPage.SetBinding(UControl.FButton.IsEnabledProperty, new Binding("LockFlag")
        {
            Source = Model.Parent,
            Mode = BindingMode.OneWay,
            Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
        });
        RefreshPage.SetBinding(UControl.FButton.IsEnabledProperty, new Binding("LockFlag")
        {
            Source = Model.Parent,
            Mode = BindingMode.OneWay,
            Converter = BradeZo.Converter.XConverter.BooleanInvertConverter
        });
        // The page box shows CurPage one way; typed values come back through TB_CurPage_LostFocus.
        TB_CurPage.SetBinding(TextBox.TextProperty, new Binding("CurPage")
        {
            Source = this,
            Mode = BindingMode.OneWay
        });
        TB_PagesCount.SetBinding(TextBlock.TextProperty, new Binding("PageCount")
        {
            Source = this,
            Mode = BindingMode.OneWay
        });
        // Shows Count between the mapped prefix and suffix text.
        TB_Count.SetBinding(TextBlock.TextProperty, new Binding("Count")
        {
            Source = this,
            Mode = BindingMode.OneWay,
            StringFormat = CoreHelper.Map("共") + "{0}" + CoreHelper.Map("条记录")
        });

        // Polling starts only once the control is loaded, calling ReLoad every 500 ms until
        // UserControl_Unloaded stops it.
        _timer = new Timer();
        _timer.Tick += Timer_Tick;
        _timer.Interval = TimeSpan.FromMilliseconds(500);
        _timer.Start();
    }
}
