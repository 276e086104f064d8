/*
 * Shows the rows of one database table inside a node, using a data-viewer editor, for a database
 * type picked from a combo box. Load subscribes one shared handler to the type, table name and
 * viewer inputs. Picking the Mysql type (index 1) adds five connection inputs at run time, tracks
 * them in IOEx, refills them from the save slots and subscribes the same handler to them. The
 * handler keeps selecttedType and Paras current and calls LoadDataBase on the viewer once enough
 * inputs are set. A 500 ms timer waits until the viewer control exists, then triggers the first
 * load once.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using static BradeZo.Model.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 数据库浏览器
    /// </summary>
    public class DatabaseViewerNode : LowCodeNode
    {
        public override string Name => NameDefine;


        /// <summary>
        /// Combo box index of the database type: 0 Sqlite, 1 Mysql, 2 SqlServer, in the order the
        /// constructor adds the items; only index 1 adds extra inputs.
        /// </summary>
        private ValueNodeInput<int?> DataBaseType = new ValueNodeInput<int?>()
        {
            Name = "数据库类型",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorComboBoxVM()
        };


        /// <summary>
        /// The five Mysql inputs are not registered in the constructor; the DataBaseType branch
        /// adds them only when index 1 is chosen and removes them through IOEx on the next type
        /// change.
        /// </summary>
        private ValueNodeInput<string> MysqlDBName = new ValueNodeInput<string>()
        {
            Name = "Mysql数据库名称",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM()

        };

        private ValueNodeInput<string> MysqlUrl = new ValueNodeInput<string>()
        {
            Name = "Mysql Url地址",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM()

        };

        private ValueNodeInput<int?> MysqlPort = new ValueNodeInput<int?>()
        {
            Name = "Mysql 端口",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM()

        };

        private ValueNodeInput<string> MysqlUser = new ValueNodeInput<string>()
        {
            Name = "Mysql 用户名",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM()

        };

        private ValueNodeInput<string> MysqlPassword = new ValueNodeInput<string>()
        {
            Name = "Mysql 密码",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM()

        };

        private ValueNodeInput<string> TableName = new ValueNodeInput<string>()
        {
            Name = "表名称",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("要查阅的数据库表名称").ToString(),
        };


        /// <summary>
        /// Holds the data-viewer editor; every load casts its EditorView to EditorDataViewer, so
        /// the view must be that control type. Its connection endpoint is hidden, so the value
        /// comes from the editor.
        /// </summary>
        private ValueNodeInput<object> TableViewer = new ValueNodeInput<object>()
        {
            Name = "浏览器",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorDataViewerVM(),
            HideConnectionEndpoint = true,
        };

        /// <summary>
        /// These save slots keep the last complete set of Mysql connection values while the Mysql
        /// inputs are removed, and are copied back into those inputs when Mysql is chosen again.
        /// </summary>
        private NodeSaveInfo SaveMysqlDBName = new NodeSaveInfo() { Name = "Mysql数据库名称" };
        private NodeSaveInfo SaveMysqlUrl = new NodeSaveInfo() { Name = "Mysql数据库地址" };
        private NodeSaveInfo SaveMysqlPort = new NodeSaveInfo() { Name = "Mysql数据库端口" };
        private NodeSaveInfo SaveMysqlUser = new NodeSaveInfo() { Name = "Mysql数据库用户名" };
        private NodeSaveInfo SaveMysqlPassword = new NodeSaveInfo() { Name = "Mysql数据库密码" };

        public DatabaseViewerNode()
        {
            Helper = new Assist.HelperInfo().Append("提供数据库查询工具，可自定义查询数据库中指定数据表的数据内容（仅支持数据库功能块所创建的数据库文件），除了支持分页查询，排序浏览等，同时也支持数据表内容修改、删除、清空等操作，以及自定义SQL条件语句查询内容").ToString();

            //输出枚举类型下拉框
            DataBaseType.Editor.Items.Add("Sqlite");
            DataBaseType.Editor.Items.Add("Mysql");
            DataBaseType.Editor.Items.Add("SqlServer");
            DataBaseType.Editor.Value = 0;


            // Only these three inputs are always present; the Mysql inputs come and go with the
            // selected type.
            InputsAdd(DataBaseType);
            InputsAdd(TableName);
            InputsAdd(TableViewer);



            //要存储的信息，注意非端点信息不可使用lambda表达式绑定值
            SaveInfosAdd(SaveMysqlDBName);
            SaveInfosAdd(SaveMysqlUrl);
            SaveInfosAdd(SaveMysqlPort);
            SaveInfosAdd(SaveMysqlUser);
            SaveInfosAdd(SaveMysqlPassword);
        }
        /// <summary>
        /// Endpoints added for the current database type; the type handler removes each of them
        /// from the node and clears the list before adding those of the new type.
        /// </summary>
        public BradeZo.Model.Global.SafeList<Endpoint> IOEx { get; set; } = new BradeZo.Model.Global.SafeList<Endpoint>();


        /// <summary>
        /// Selected type index kept by the handler and passed to every LoadDataBase call; it starts
        /// at 0 (Sqlite), matching the combo box default.
        /// </summary>
        private int selecttedType = 0;
        /// <summary>
        /// Connection arguments for LoadDataBase; for Mysql it holds name, address, port, user and
        /// password in that order, and it is empty for the other types.
        /// </summary>
        private List<object> Paras = new List<object>();

        /// <summary>
        /// Kept in a field so that the same delegate instance can be unsubscribed from the Mysql
        /// inputs before it is subscribed again.
        /// </summary>
        private System.Action<object?, object?> actionSelf = null;
        public override void Load()
        {
            // One handler for every subscribed input: obj tells which input changed and val is its
            // new value.
            actionSelf = new Action<object?, object?>((obj, val) =>
            {
                if (obj == TableName)
                {
                    if (val != null && TableName.Value != null)
                    {
                        string tableName = (string)val;

                        // The viewer control may not exist yet; in that case the change is skipped
                        // and the timer makes the first load later.
                        if (TableViewer.EditorView != null)
                        {
                            EditorDataViewer dataViewer = (EditorDataViewer)TableViewer.EditorView;
                            // Only null is checked here; the type actually passed is
                            // selecttedType, which the DataBaseType branch sets.
                            if (DataBaseType.Value != null)
                                dataViewer.LoadDataBase((int)selecttedType, tableName, Paras.ToArray());
                        }
                    }
                }
                else if (obj == TableViewer)
                {
                    if (val != null && TableViewer.Value != null)
                    {
                        // A change of the viewer value reloads with the current table name, not
                        // with val.
                        string tableName = (string)TableName.Value;
                        if (TableViewer.EditorView != null)
                        {
                            EditorDataViewer dataViewer = (EditorDataViewer)TableViewer.EditorView;
                            if (DataBaseType.Value != null)
                                dataViewer.LoadDataBase((int)selecttedType, tableName, Paras.ToArray());
                        }
                    }
                }
                else if (obj == MysqlDBName || obj == MysqlUrl || obj == MysqlPort || obj == MysqlUser || obj == MysqlPassword)
                {
                    // Paras is cleared before the five values are checked, so while any Mysql
                    // field is null Paras stays empty and no load is made.
                    string tableName = (string)TableName.Value;
                    if (TableViewer.EditorView != null)
                    {
                        Paras.Clear();

                        EditorDataViewer dataViewer = (EditorDataViewer)TableViewer.EditorView;
                        if (DataBaseType.Value != null)
                        {
                            string dbName = MysqlDBName.Value;
                            string url = MysqlUrl.Value;
                            int? port = MysqlPort.Value;
                            string user = MysqlUser.Value;
                            string password = MysqlPassword.Value;

                            // For example, with name, address, port 3306, user and password all
                            // set, the save slots take these values and the viewer loads with
                            // selecttedType 1 and those five values as Paras.
                            if (dbName != null && url != null && port != null && user != null && password != null)
                            {
                                SaveMysqlDBName.Data = dbName;
                                SaveMysqlUrl.Data = url;
                                SaveMysqlPort.Data = port;
                                SaveMysqlUser.Data = user;
                                SaveMysqlPassword.Data = password;


                                Paras.Add(MysqlDBName.Value);
                                Paras.Add(MysqlUrl.Value);
                                Paras.Add(MysqlPort.Value);
                                Paras.Add(MysqlUser.Value);
                                Paras.Add(MysqlPassword.Value);
                                dataViewer.LoadDataBase((int)selecttedType, tableName, Paras.ToArray());
                            }
                        }
                    }
                }
                else if (obj == DataBaseType)
                {
                    if (val != null)
                    {
                        // The cast expects val to be an int, since the combo box index is stored
                        // in a nullable int input.
                        selecttedType = ((int?)val).Value;
                        // Adding and removing endpoints changes the node's inputs, so the rebuild
                        // runs on the UI thread; selecttedType is set before it, outside that
                        // call.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            Paras.Clear();
                            // IOEx is read before it is cleared, so every endpoint of the previous
                            // type is detached from the node.
                            foreach (var item in IOEx)
                            {
                                if (item is InputEndpoint inputEndpoint)
                                    InputsRemove(inputEndpoint);
                                else if (item is OutputEndpoint outputEndpoint)
                                    OutputsRemove(outputEndpoint);
                            }
                            IOEx.Clear();
                            // val is the boxed index, so the constant patterns match 0, 1 and 2;
                            // cases 0 and 2 leave only the three fixed inputs and an empty Paras.
                            switch (val)
                            {
                                case 0:   //Sqlite 数据库
                                    break;
                                case 1:

                                    // Removing any earlier subscription first means switching to
                                    // Mysql again does not attach actionSelf twice to the same
                                    // input.
                                    MysqlDBName.WhenAnyValue(x => x.Value)?.UnSubscribe(actionSelf);
                                    MysqlUrl.WhenAnyValue(x => x.Value)?.UnSubscribe(actionSelf);
                                    MysqlPort.WhenAnyValue(x => x.Value)?.UnSubscribe(actionSelf);
                                    MysqlUser.WhenAnyValue(x => x.Value)?.UnSubscribe(actionSelf);
                                    MysqlPassword.WhenAnyValue(x => x.Value)?.UnSubscribe(actionSelf);


                                    IOEx.Add(MysqlDBName);
                                    IOEx.Add(MysqlUrl);
                                    IOEx.Add(MysqlPort);
                                    IOEx.Add(MysqlUser);
                                    IOEx.Add(MysqlPassword);


                                    InputsAdd(MysqlDBName);
                                    InputsAdd(MysqlUrl);
                                    InputsAdd(MysqlPort);
                                    InputsAdd(MysqlUser);
                                    InputsAdd(MysqlPassword);


                                    // Saved values are written to both the editors and the inputs
                                    // before the handler is subscribed, so these assignments do
                                    // not reach the Mysql branch through these subscriptions.
                                    MysqlDBName.Editor.Value = SaveMysqlDBName.Data?.To<string>();
                                    MysqlUrl.Editor.Value = SaveMysqlUrl.Data?.To<string>();
                                    MysqlPort.Editor.Value = SaveMysqlPort.Data?.To<int?>();
                                    MysqlUser.Editor.Value = SaveMysqlUser.Data?.To<string>();
                                    MysqlPassword.Editor.Value = SaveMysqlPassword.Data?.To<string>();


                                    MysqlDBName.Value = SaveMysqlDBName.Data?.To<string>();
                                    MysqlUrl.Value = SaveMysqlUrl.Data?.To<string>();
                                    MysqlPort.Value = SaveMysqlPort.Data?.To<int?>();
                                    MysqlUser.Value = SaveMysqlUser.Data?.To<string>();
                                    MysqlPassword.Value = SaveMysqlPassword.Data?.To<string>();



                                    MysqlDBName.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
                                    MysqlUrl.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
                                    MysqlPort.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
                                    MysqlUser.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
                                    MysqlPassword.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
                                    // Paras is filled from the restored values, which may be null
                                    // if nothing was saved yet; the Mysql branch reloads only once
                                    // all five are set.
                                    Paras.Add(MysqlDBName.Value);
                                    Paras.Add(MysqlUrl.Value);
                                    Paras.Add(MysqlPort.Value);
                                    Paras.Add(MysqlUser.Value);
                                    Paras.Add(MysqlPassword.Value);
                                    break;


                                case 2:
                                    break;
                            }

                        });

                    }
                }
            });


            // The handler is attached in Load, after the constructor has filled the combo box; the
            // Mysql inputs get it later from the type branch.
            DataBaseType.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
            TableName.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
            TableViewer.WhenAnyValue(x => x.Value).Subscribe(actionSelf);

            // Polls every 500 ms until the viewer control exists, because the handler skips loads
            // while EditorView is null.
            _timer = new DispatcherTimer();
            _timer.Tick += Timer_Tick;
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Start();
        }
        private DispatcherTimer _timer = null;

        private void Timer_Tick(object? sender, EventArgs e)
        {
            try
            {
                if (TableViewer.EditorView != null)
                {
                    // The timer is stopped before the load, so the first load is tried once; if it
                    // throws, the exception is caught and dropped and no retry follows.
                    _timer.Stop();
                    EditorDataViewer dataViewer = (EditorDataViewer)TableViewer.EditorView;
                    dataViewer.LoadDataBase((int)selecttedType, TableName.Value, Paras.ToArray());
                }

            }
            catch
            {

            }
        }
        /// <summary>
        /// Detaches the tick handler so later ticks no longer reach this node.
        /// </summary>
        public override void Dispose()
        {
            _timer.Tick -= Timer_Tick;
            base.Dispose();
        }

        /// <summary>
        /// Category under which the node appears in the editor menu.
        /// </summary>
        public static NodeSort MainType { get; set; } = new DataNodeType();

        public static string NameDefine { get; set; } = "数据库浏览器";

        /// <summary>
        /// 编辑器中显示的图标
        /// </summary>
        public static string FIcon { get; set; } = "\uE6F3";

        /// <summary>
        /// Endpoint properties found by reflection; GetCurrentMethod runs inside the static
        /// initializer, so DeclaringType is DatabaseViewerNode.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
