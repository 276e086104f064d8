/*
 * Lets a low-code flow read rows from one table of a chosen database. The constructor registers
 * the type selector, table name, filter text and TI inputs, the result and TO outputs, and five
 * saved MySQL settings. Load subscribes one handler, dof, to value changes of the type selector
 * and TI, and dof branches on which endpoint raised the change. Picking a type swaps the extra
 * MySQL inputs in or out and selects or builds the DataCenter kept in dataCenter. Editing a MySQL
 * input rebuilds that DataCenter, and a true TI value runs the query.
 */
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Model.Global;
using BradeZo.Modules.Database;
using BradeZo.Modules.Database.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class DatabaseAccessNode:LowCodeNode
    {
        /// <summary>
        /// Returns the static NameDefine, so every instance shows the same label.
        /// </summary>
        public override string Name { get => NameDefine; }
        /// <summary>
        /// Holds an index into the combo items added in the constructor: 0 Sqlite, 1 Mysql, 2
        /// SqlServer.
        /// </summary>
        ValueNodeInput<int?> DataBaseType = new ValueNodeInput<int?>() { Name = "数据库类型", Editor = new EditorComboBoxVM() }; 
        /// <summary>
        /// The five MySQL inputs are not added in the constructor; dof adds them only when type 1
        /// is chosen and records them in IOEx so a later type change can remove them.
        /// </summary>
        ValueNodeInput<string> MysqlDBName = new ValueNodeInput<string>() { Name = "Mysql数据库名称", Editor = new EditorTextBoxVM() };
        ValueNodeInput<string> MysqlUrl = new ValueNodeInput<string>() { Name = "Mysql Url地址", Editor = new EditorTextBoxVM() };
        ValueNodeInput<int?> MysqlPort = new ValueNodeInput<int?>() { Name = "Mysql 端口", Editor = new EditorTextBoxVM() };
        ValueNodeInput<string> MysqlUser = new ValueNodeInput<string>() { Name = "Mysql 用户名", Editor = new EditorTextBoxVM() };
        ValueNodeInput<string> MysqlPassword = new ValueNodeInput<string>() { Name = "Mysql 密码", Editor = new EditorTextBoxVM() };
        ValueNodeInput<string> TableName = new ValueNodeInput<string>() { Name = "表名称", Editor = new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append("设置需要访问的数据库表的名称").ToString() };
        ValueNodeInput<string> QueryString = new ValueNodeInput<string>() { Name = "查询字符串", Editor = new EditorTextBoxVM(),Helper = new Assist.HelperInfo().Append("设置需要增加的查询条件").ToString() };
        /// <summary>
        /// dof queries only when the new value is true; a false or null value skips the query but
        /// is still copied to TO.
        /// </summary>
        ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>() { Name = "立即查询", Editor = new EditorCheckBoxVM(), Helper = new Assist.HelperInfo().Append("立即查询标记位，一旦从FALSE跃迁至TRUE，则立即开始查询").ToString() };
        /// <summary>
        /// Receives the QueryResult when it has at least one row, otherwise null.
        /// </summary>
        ValueNodeOutput<object> Output = new ValueNodeOutput<object>() { Name = "输出数据",Editor=null, Helper = new Assist.HelperInfo().Append("根据不同设置，输出的数据").ToString() };
        ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>() { Name = "信号输出", Editor=null };
        /// <summary>
        /// Copies of the MySQL settings that dof writes once all five inputs are non-null, and
        /// reads back to refill the inputs when type 1 is selected again.
        /// </summary>
        NodeSaveInfo SaveMysqlDBName = new NodeSaveInfo() { Name="Mysql数据库名称"};
        NodeSaveInfo SaveMysqlUrl = new NodeSaveInfo() { Name = "Mysql数据库地址" };
        NodeSaveInfo SaveMysqlPort = new NodeSaveInfo() { Name = "Mysql数据库端口" };
        NodeSaveInfo SaveMysqlUser = new NodeSaveInfo() { Name = "Mysql数据库用户名" };
        NodeSaveInfo SaveMysqlPassword = new NodeSaveInfo() { Name = "Mysql数据库密码" };
        /// <summary>
        /// The source queried when TI turns true; Sqlite points it at the global LowCodeDataCenter,
        /// while MySQL builds its own through DataCenterHelper and disposes the one it replaces.
        /// </summary>
        DataCenter dataCenter = null;
        public static new NodeSort MainType { get; set; } = new DataNodeType();
        public static new string NameDefine { get; set; } = "访问器";
        public static new string FIcon { get; set; } = "\ue6f6";
        /// <summary>
        /// Reads the endpoint properties of the declaring type once, in the static initializer.
        /// </summary>
        public static new List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Extra endpoints added for the current type, so a type switch removes exactly those
        /// before adding others.
        /// </summary>
        public SafeList<Endpoint> IOEx { get; set; } = new SafeList<Endpoint>();
        public DatabaseAccessNode() : base()
        {
            Helper = new Assist.HelperInfo().Append("提供数据库的指定数据表访问工具，可访问指定数据表的数据内容").ToString();
            DataBaseType.Editor.Items.Add("Sqlite");
            DataBaseType.Editor.Items.Add("Mysql");
            DataBaseType.Editor.Items.Add("SqlServer");
            // Starts the selector on index 0, Sqlite.
            DataBaseType.Editor.Value = 0;
            InputsAdd(DataBaseType);
            InputsAdd(TableName);
            InputsAdd(QueryString);
            InputsAdd(TI);
            OutputsAdd(Output);
            OutputsAdd(TO);
            SaveInfosAdd(SaveMysqlDBName);
            SaveInfosAdd(SaveMysqlUrl);
            SaveInfosAdd(SaveMysqlPort);
            SaveInfosAdd(SaveMysqlUser);
            SaveInfosAdd(SaveMysqlPassword);
        }
        int selecttedType = 0;
        /// <summary>
        /// Kept in a field so the handler subscribed in Load and in the MySQL branch can be passed
        /// to UnSubscribe as the same delegate.
        /// </summary>
        Action<object,object> actionSelf = null;
        public override void Load()
        {
            actionSelf = new Action<object, object>(dof);
            // Both subscriptions route to dof, which tells the sources apart by its first
            // argument.
            DataBaseType.WhenAnyValue(x => x.Value).Subscribe(actionSelf, true);
            TI.WhenAnyValue(x => x.Value).Subscribe(actionSelf, true);
        }
        /// <summary>
        /// obj is the endpoint whose value changed and val its new value; the branches compare obj
        /// by reference against the endpoint fields.
        /// </summary>
        private void dof(object obj, object val)
        {
            // A change to any MySQL input rebuilds the connection, but only once all five values
            // are non-null; filling url, port, user and password and then dbName builds it on the
            // last edit.
            if(obj == MysqlDBName|| obj == MysqlUrl|| obj == MysqlPort || obj == MysqlUser || obj == MysqlPassword)
            {
                string tableName = TableName.Value;
                if (DataBaseType.Value != null)
                {
                    string dbName = MysqlDBName.Value;
                    string url = MysqlUrl.Value;
                    int? port = MysqlPort.Value;
                    string user = MysqlUser.Value;
                    string password = MysqlPassword.Value;
                    if (dbName != null && url != null && port != null && user != null && password != null)
                    {
                        // The saved copies are updated on every complete set of values, before the
                        // type index is checked.
                        SaveMysqlDBName.Data = dbName;
                        SaveMysqlUrl.Data = url;
                        SaveMysqlPort.Data = port;
                        SaveMysqlUser.Data = user;
                        SaveMysqlPassword.Data = password;
                        // Only type 1 builds a MySQL center, and any existing one is disposed
                        // first so only one is held.
                        if (DataBaseType.Value == 1)
                        {
                            if (this.dataCenter != null)
                                DataCenterHelper.Dispose(this.dataCenter);
                            // The factory is keyed by dbName and receives a callback that fills
                            // the connection settings on the new DBMySql.
                            this.dataCenter = DataCenterHelper.DataCenterFactory<DBMySql>(dbName, (db) =>
                            {
                                db.DbName = dbName;
                                db.ServerUrl = url;
                                db.ServerPort = port.Value;
                                db.UserName = user;
                                db.Password = password;
                            });
                        }
                    }
                }
            }
            else if (obj == DataBaseType)
            {
                // A null selection leaves the endpoints and dataCenter unchanged.
                if (val != null)
                {
                    this.selecttedType = (int)val;
                    // The endpoint changes and the DataCenter switch are passed to RunByUiThread
                    // as one block.
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        // Removes whatever the previous type added, so switching from 1 to 0 drops
                        // the five MySQL inputs.
                        foreach (var item in this.IOEx)
                            if (item is InputEndpoint)
                                InputsRemove(item as InputEndpoint);
                            else if (item is OutputEndpoint)
                                OutputsRemove(item as OutputEndpoint);
                        this.IOEx.Clear();
                        switch ((int?)val)
                        {
                            case 0: this.dataCenter = Model.Global.Instance.LowCodeDataCenter; break;
                            case 1:
                                // Unsubscribing first means selecting MySQL again does not stack a
                                // second subscription on each input; the null-conditional covers
                                // WhenAnyValue returning null.
                                MysqlDBName.WhenAnyValue(x => x.Value)?.UnSubscribe(this.actionSelf);
                                MysqlUrl.WhenAnyValue(x => x.Value)?.UnSubscribe(this.actionSelf);
                                MysqlPort.WhenAnyValue(x => x.Value)?.UnSubscribe(this.actionSelf);
                                MysqlUser.WhenAnyValue(x => x.Value)?.UnSubscribe(this.actionSelf);
                                MysqlPassword.WhenAnyValue(x => x.Value)?.UnSubscribe(this.actionSelf);
                                this.IOEx.Add(this.MysqlDBName);
                                this.IOEx.Add(this.MysqlUrl);
                                this.IOEx.Add(this.MysqlPort);
                                this.IOEx.Add(this.MysqlUser);
                                this.IOEx.Add(this.MysqlPassword);
                                InputsAdd(this.MysqlDBName);
                                InputsAdd(this.MysqlUrl);
                                InputsAdd(this.MysqlPort);
                                InputsAdd(this.MysqlUser);
                                InputsAdd(this.MysqlPassword);
                                // Restores the saved settings into both editor and value; a null
                                // Data gives null, otherwise it is converted with To<T>.
                                this.MysqlDBName.Editor.Value = this.SaveMysqlDBName.Data == null ? null : this.SaveMysqlDBName.Data.To<string>();
                                this.MysqlUrl.Editor.Value = this.SaveMysqlUrl.Data == null ? null : this.SaveMysqlUrl.Data.To<string>();
                                this.MysqlPort.Editor.Value = this.SaveMysqlPort.Data == null ? default(int?) : this.SaveMysqlPort.Data.To<int?>();
                                this.MysqlUser.Editor.Value = this.SaveMysqlUser.Data == null ? null : this.SaveMysqlUser.Data.To<string>();
                                this.MysqlPassword.Editor.Value = this.SaveMysqlPassword.Data == null ? null : this.SaveMysqlPassword.Data.To<string>();
                                this.MysqlDBName.Value = this.SaveMysqlDBName.Data == null ? null : this.SaveMysqlDBName.Data.To<string>();
                                this.MysqlUrl.Value = this.SaveMysqlUrl.Data == null ? null : this.SaveMysqlUrl.Data.To<string>();
                                this.MysqlPort.Value = this.SaveMysqlPort.Data == null ? default(int?) : this.SaveMysqlPort.Data.To<int?>();
                                this.MysqlUser.Value = this.SaveMysqlUser.Data == null ? null : this.SaveMysqlUser.Data.To<string>();
                                this.MysqlPassword.Value = this.SaveMysqlPassword.Data == null ? null : this.SaveMysqlPassword.Data.To<string>();
                                // Following the unsubscribe above, this leaves one handler per
                                // MySQL input.
                                this.MysqlDBName.WhenAnyValue(x => x.Value).Subscribe(this.actionSelf, true);
                                this.MysqlUrl.WhenAnyValue(x => x.Value).Subscribe(this.actionSelf, true);
                                this.MysqlPort.WhenAnyValue(x => x.Value).Subscribe(this.actionSelf, true);
                                this.MysqlUser.WhenAnyValue(x => x.Value).Subscribe(this.actionSelf, true);
                                this.MysqlPassword.WhenAnyValue(x => x.Value).Subscribe(this.actionSelf, true);
                                // The old center is disposed and cleared, so if any restored
                                // setting is null dataCenter stays null and TI queries do nothing
                                // until the inputs are completed.
                                if (this.dataCenter != null)
                                    DataCenterHelper.Dispose(this.dataCenter);
                                this.dataCenter = null;
                                string dbName = MysqlDBName.Value;
                                string url = MysqlUrl.Value;
                                int? port = MysqlPort.Value;
                                string user = MysqlUser.Value;
                                string password = MysqlPassword.Value;
                                if (dbName != null && url != null && port != null && user != null && password != null)
                                    this.dataCenter = DataCenterHelper.DataCenterFactory<DBMySql>(dbName, (db) =>
                                    {
                                        db.DbName = dbName;
                                        db.ServerUrl = url;
                                        db.ServerPort = port.Value;
                                        db.UserName = user;
                                        db.Password = password;
                                    });
                                break;
                            case 2: break;
                        }
                    });
                }
            }
            else if (obj == TI)
            {
                // GetValueOrDefault treats a null value as false.
                if (((bool?)val).GetValueOrDefault())
                {
                    // A null filter becomes an empty string so the trimming and prefix checks
                    // below can run.
                    string queryFilter = QueryString.Value == null ? "" : QueryString.Value;
                    if (dataCenter != null && TableName.Value != null)
                    {
                        // The indexer lookup confirms the table exists; if it returns null no
                        // query runs and Output keeps its last value.
                        var table = dataCenter[TableName.Value];
                        if (table != null)
                        {
                            QueryResult dt = null;
                            // Leading spaces are trimmed so "  where id=1" is recognised; only the
                            // spellings where, Where and WHERE count, and any other text gets
                            // "where " prefixed, e.g. "id = 3" becomes "where id = 3".
                            queryFilter = queryFilter.TrimStart(' ');
                            if (queryFilter.StartsWith("where") || queryFilter.StartsWith("Where") || queryFilter.StartsWith("WHERE"))
                                dt = dataCenter.Query(TableName.Value, queryFilter);
                            else dt = dataCenter.Query(TableName.Value, "where " + queryFilter);
                            // A null or empty result sets Output to null rather than passing on an
                            // empty result.
                            if (dt != null && dt.Count > 0)
                                Output.Value = dt;
                            else Output.Value = null;
                        }
                    }
                }
                // TO echoes every TI value, including false and null, after any query has
                // finished.
                TO.Value = (bool?)val;
            }
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
