/*
 * Defines a low-code node that keeps one database table in step with a user-defined field list,
 * and writes dictionary input into that table when a trigger fires. Load subscribes a single
 * handler to the node's inputs. Changes to the database type, table name, field definition or
 * MySQL connection values all lead into RecreateTable, which picks a data center, compares the
 * stored schema with the field list and rebuilds the table when they differ. A change of database
 * type also adds or removes the MySQL inputs on the UI thread, restoring their values from the
 * save infos. A true value on the trigger input inserts the matching dictionary entries through
 * the data center's insert cache, and the output mirrors the trigger.
 */
using Modbus.Device;
using Newtonsoft.Json;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Model;
using BradeZo.Modules.Database;
using BradeZo.Modules.Database.DB;
using ScintillaNET;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class DatabaseNode : LowCodeNode
    {
        /// <summary>
        /// The display name comes from the static NameDefine, so every instance reports the same
        /// name.
        /// </summary>
        public override string Name => NameDefine;

        /// <summary>
        /// Holds the selected combo index: RecreateTable treats null or 0 as the shared low-code
        /// data center and 1 as MySQL, and assigns no data center for 2.
        /// </summary>
        private ValueNodeInput<int?> DataBaseType = new ValueNodeInput<int?>
        {
            Name = "数据库类型",
            Editor = new Editor.EditorComboBoxVM()
        };

        /// <summary>
        /// The five MySQL inputs are not registered in the constructor. The DataBaseType handler
        /// adds them only when index 1 is chosen, and RecreateTable uses them only when all five
        /// are non-null.
        /// </summary>
        private ValueNodeInput<string> MysqlDBName = new ValueNodeInput<string>
        {
            Name = "Mysql数据库名称",
            Editor = new Editor.EditorTextBoxVM()
        };

        private ValueNodeInput<string> MysqlUrl = new ValueNodeInput<string>
        {
            Name = "Mysql Url地址",
            Editor = new Editor.EditorTextBoxVM()
        };

        private ValueNodeInput<int?> MysqlPort = new ValueNodeInput<int?>
        {
            Name = "Mysql 端口",
            Editor = new Editor.EditorTextBoxVM()
        };

        private ValueNodeInput<string> MysqlUser = new ValueNodeInput<string>
        {
            Name = "Mysql 用户名",
            Editor = new Editor.EditorTextBoxVM()
        };

        private ValueNodeInput<string> MysqlPassword = new ValueNodeInput<string>
        {
            Name = "Mysql 密码",
            Editor = new Editor.EditorTextBoxVM()
        };

        /// <summary>
        /// The same string is used as the key for the data center lookup and as the database table
        /// name when the table is created.
        /// </summary>
        private ValueNodeInput<string> TableName = new ValueNodeInput<string>
        {
            Name = "表名称",
            Editor = new Editor.EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("设置数据库内表的名称，注意，不能与其他相同功能块的表名称重复").ToString()
        };

        /// <summary>
        /// Expected to hold an ObservableCollection&lt;DatabaseFieldType&gt;. Every handler checks
        /// for that type and skips recreation while any entry has an empty Name or ValueType.
        /// </summary>
        private ValueNodeInput<object> FieldDefine = new ValueNodeInput<object>
        {
            Name = "字段定义",
            Editor = new Editor.EditorFieldWithTypeVM(),
            HideConnectionEndpoint = true,
            Helper = new Assist.HelperInfo().Append("定义表的字段，包括定义字段名称，类型，是否支持冲突检测等。" +
            "值得注意的是，一旦修改字段定义，原来的数据将全部丢失，修改表名称不会导致这个问题。").ToString()
        };

        private ValueNodeInput<int?> MaxRecordCnt = new ValueNodeInput<int?>()
        {

            Name = "最大记录数",
            Editor = new Editor.EditorFieldWithTypeVM(),
            ExpertEndpoint = true,
            HideConnectionEndpoint = true,
            Helper = new Assist.HelperInfo().Append("设置该表最大数据记录数量，默认10000条记录").ToString()
        };

        /// <summary>
        /// Read only when the trigger fires. It must be an IDictionary, and only keys whose
        /// ToString matches a field name are written.
        /// </summary>
        private ValueNodeInput<object> DictionaryInput = new ValueNodeInput<object>
        {
            Name = "字典输入",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("配合字典输入，用于插入或更新记录").ToString()
        };

        /// <summary>
        /// Trigger input handled in the TI branch of the handler built in Load.
        /// </summary>
        private ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>
        {
            Name = "插入或更新记录",
            Editor = new Editor.EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo().Append("插入或更新记录信号，一旦从False跃迁至True，则立刻将字典输入记录到数据库中").ToString()
        };

        /// <summary>
        /// Set to the trigger's value after each trigger notification, whether or not a record was
        /// written.
        /// </summary>
        private ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>
        {
            Name = "插入或更新记录成",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("插入或更新数据库完成标记").ToString()
        };

        /// <summary>
        /// These save infos persist the MySQL settings: RecreateTable writes them once all five
        /// inputs are set, and the DataBaseType handler reads them back into the inputs.
        /// </summary>
        private NodeSaveInfo SaveMysqlDBName = new NodeSaveInfo
        {
            Name = "Mysql数据库名称"
        };

        private NodeSaveInfo SaveMysqlUrl = new NodeSaveInfo
        {
            Name = "Mysql数据库地址"
        };

        private NodeSaveInfo SaveMysqlPort = new NodeSaveInfo
        {
            Name = "Mysql数据库端口"
        };

        private NodeSaveInfo SaveMysqlUser = new NodeSaveInfo
        {
            Name = "Mysql数据库用户名"
        };

        private NodeSaveInfo SaveMysqlPassword = new NodeSaveInfo
        {
            Name = "Mysql数据库密码"
        };

        /// <summary>
        /// Either the shared low-code instance (type 0 or null) or a MySQL one built in
        /// RecreateTable. It stays null until RecreateTable assigns one, and while null the trigger
        /// writes nothing.
        /// </summary>
        DataCenter dataCenter = null;

        /// <summary>
        /// Records the endpoints added for the current database type, so the next type change can
        /// remove exactly those from the node before adding new ones.
        /// </summary>
        public BradeZo.Model.Global.SafeList<Endpoint> IOEx { get; set; } = new BradeZo.Model.Global.SafeList<Endpoint>();

        /// <summary>
        /// Names the table that a rebuild backs up and drops. It is set to the current name at the
        /// end of every RecreateTable call that gets past the data-center check.
        /// </summary>
        private string tableNamePrev = "";

        /// <summary>
        /// Items are added in the order whose indices RecreateTable and the type handler switch on,
        /// and the default value 0 selects the first item. The MySQL inputs and MaxRecordCnt are
        /// not registered here.
        /// </summary>
        public DatabaseNode()
        {
            Helper = new Assist.HelperInfo().Append("用于创建数据库的数据表，可自定义数据表的数据组成字段及数据类型，同时支持字典表形式的数据内容直接插入或更新数据表内容").ToString();
            DataBaseType.Editor.Items.Add("Sqlite");
            DataBaseType.Editor.Items.Add("Mysql");
            DataBaseType.Editor.Items.Add("SqlServer");
            DataBaseType.Editor.Value = 0;
            InputsAdd(DataBaseType);
            InputsAdd(TableName);
            InputsAdd(FieldDefine);
            InputsAdd(DictionaryInput);
            InputsAdd(TI);
            OutputsAdd(TO);
            SaveInfosAdd(SaveMysqlDBName);
            SaveInfosAdd(SaveMysqlUrl);
            SaveInfosAdd(SaveMysqlPort);
            SaveInfosAdd(SaveMysqlUser);
            SaveInfosAdd(SaveMysqlPassword);
        }

        /// <summary>
        /// Chooses the data center for type, then decides whether the table named tableName must be
        /// rebuilt to match fields by comparing column names (excluding the auto-increment id
        /// column) and stored types. A rebuild drops the table named in tableNamePrev, recreates it
        /// and copies back the rows that fit.
        /// </summary>
        public void RecreateTable(int? type, string tableName, ObservableCollection<DatabaseFieldType> fields)
        {
            if (type == null || type == 0)
            {
                dataCenter = BradeZo.Model.Global.Instance.LowCodeDataCenter;
            }
            else if (type == 1)
            {
                var dbName = MysqlDBName.Value;
                var url = MysqlUrl.Value;
                var port = MysqlPort.Value;
                var user = MysqlUser.Value;
                var password = MysqlPassword.Value;
                // All five values must be present. Otherwise no new data center is built and any
                // data center held from an earlier call stays in use.
                if (dbName != null && url != null && port != null && user != null && password != null)
                {
                    SaveMysqlDBName.Data = dbName;
                    SaveMysqlUrl.Data = url;
                    SaveMysqlPort.Data = port;
                    SaveMysqlUser.Data = user;
                    SaveMysqlPassword.Data = password;

                    // Any earlier data center held by this node, other than the shared one, is
                    // disposed before the new one replaces it.
                    if (dataCenter != null)
                        DataCenterHelper.Dispose(dataCenter);

                    // The database name goes to the factory, and the callback fills in the
                    // connection settings. The cast of port from int? cannot throw here because
                    // port was checked for null above.
                    dataCenter = DataCenterHelper.DataCenterFactory<DBMySql>(dbName, db =>
                    {
                        db.DbName = dbName;
                        db.ServerUrl = url;
                        db.ServerPort = (int)port;
                        db.UserName = user;
                        db.Password = password;
                    });
                }
            }

            // The field is still null here when no branch above assigned a data center and none
            // was held from an earlier call, for example type 2 on a fresh node or MySQL with a
            // missing setting.
            if (dataCenter == null)
                return;

            // A null lookup means the data center has no table definition registered under this
            // name, so the database itself is checked next.
            IDTable table = dataCenter[tableName];
            bool needRecreate = false;
            if (table == null)
            {
                var exists = dataCenter.TableExists(tableName);
                if (exists)
                {
                    //检查结构是否一致
                    var fieldsInDB = dataCenter.TableInfo(tableName);
                    if (fieldsInDB != null)
                    {
                        // Column names are compared with the field list, ignoring the id column
                        // that every created table gets.
                        List<string> fieldListInDB = fieldsInDB.Where(x => x.nama != "id").Select(x => x.nama).ToList();
                        List<string> fieldList = fields.Select(x => x.Name).ToList();

                        if (fieldListInDB.Count != fieldList.Count)
                        {
                            // Pointing tableNamePrev at the existing table makes the rebuild below
                            // back up and drop it before creating the new layout.
                            needRecreate = true;
                            tableNamePrev = tableName;
                        }

                        if (!needRecreate)
                        {
                            // Intersect removes duplicates, so this set check also catches
                            // repeated names. DB columns [a, b] against fields [a, a] pass the
                            // count test (2 = 2) but intersect to [a], count 1, so the table is
                            // rebuilt.
                            List<string> te = fieldListInDB.Intersect(fieldList).ToList();

                            if (te.Count != fieldListInDB.Count || te.Count != fieldList.Count)
                            {
                                needRecreate = true;
                                tableNamePrev = tableName;
                            }

                            if (!needRecreate)
                            {
                                // With the names matching, each column's stored type is checked:
                                // TEXT allows "字符串" or "日期时间", REAL only "浮点数", and INTEGER "布尔值"
                                // or "整数". Any other stored type passes without a check.
                                foreach (var info in fieldsInDB)
                                {
                                    if (info.nama == "id")
                                        continue;

                                    var field = fields.Where(x => x.Name == info.nama).FirstOrDefault();
                                    if (field == null)
                                        continue;

                                    if (info.tipe == "TEXT" && (field.ValueType != "字符串" && field.ValueType != "日期时间"))
                                    {
                                        needRecreate = true;
                                        tableNamePrev = tableName;
                                        break;
                                    }
                                    else if (info.tipe == "REAL" && field.ValueType != "浮点数")
                                    {
                                        needRecreate = true;
                                        tableNamePrev = tableName;
                                        break;
                                    }
                                    else if (info.tipe == "INTEGER" && (field.ValueType != "布尔值" && field.ValueType != "整数"))
                                    {
                                        needRecreate = true;
                                        tableNamePrev = tableName;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The table is absent from the database, so it will be created. tableNamePrev
                    // takes the new name, so the backup and drop below target the new name and
                    // leave any table under an earlier name in the database.
                    needRecreate = true;
                    tableNamePrev = tableName;
                }

                // The schema already matches, or TableInfo returned null. Only the in-memory
                // definition is registered, with the same id column and field mapping as a
                // rebuild, and the existing rows stay in place.
                if (!needRecreate)
                {
                    DTableHelper.DTableFactory(dataCenter, tableName, tableName, table =>
                    {
                        //创建表
                        table.AddField<int>("id", "", f =>
                        {
                            f.PRIMARY_KEY = true;
                            f.NOT_NULL = true;
                            f.AUTO_INCREMENT = true;
                        }, SqlDbType.Int);

                        //添加字段
                        foreach (var f in fields)
                        {
                            // Each ValueType maps to a CLR type and an SQL type: "字符串" to
                            // string/Text, "日期时间" to DateTime/DateTime, "布尔值" to bool/TinyInt,
                            // "浮点数" to double/Real, "整数" to int/Int. ConflictDetect marks the
                            // column UNIQUE, and any other ValueType adds no column.
                            if (f.ValueType == "字符串")
                                table.AddField<string>(f.Name, f.Name,
                                    f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<string>>)null,
                                    SqlDbType.Text);
                            else if (f.ValueType == "日期时间")
                                table.AddField<DateTime>(f.Name, f.Name,
                                    f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<DateTime>>)null,
                                    SqlDbType.DateTime);
                            else if (f.ValueType == "布尔值")
                                table.AddField<bool>(f.Name, f.Name,
                                    f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<bool>>)null,
                                    SqlDbType.TinyInt);
                            else if (f.ValueType == "浮点数")
                                table.AddField<double>(f.Name, f.Name,
                                    f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<double>>)null,
                                    SqlDbType.Real);
                            else if (f.ValueType == "整数")
                                table.AddField<int>(f.Name, f.Name,
                                    f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<int>>)null,
                                    SqlDbType.Int);
                        }
                    }); ;
                }
            }
            else
            {
                // The table is already registered, so the same name and type comparison runs
                // against its field definitions. tableNamePrev is not changed in this branch, so a
                // rebuild drops the table named by the previous call.
                var l = table.Fields.Where(x => x.FieldName != "id").Select(x => x.FieldName).ToList();
                var m = fields.Select(x => x.Name).ToList();
                if (l.Count != m.Count)
                    needRecreate = true;

                if (!needRecreate)
                {
                    var te = l.Intersect(m).ToList();

                    if (te.Count != l.Count || te.Count != m.Count)
                        needRecreate = true;
                }
                if (!needRecreate)
                {
                    foreach (var field in table.Fields)
                    {
                        if (field.FieldName == "id")
                            continue;

                        var f = fields.Where(x => x.Name == field.Name).FirstOrDefault();
                        if (f == null)
                            continue;

                        if (field.DbTypeString == "TEXT" && (f.ValueType != "字符串" && f.ValueType != "日期时间"))
                        {
                            needRecreate = true;
                            break;
                        }
                        else if (field.DbTypeString == "REAL" && f.ValueType != "浮点数")
                        {
                            needRecreate = true;
                            break;
                        }
                        else if (field.DbTypeString == "INTEGER" && (f.ValueType != "布尔值" && f.ValueType != "整数"))
                        {
                            needRecreate = true;
                            break;
                        }
                    }
                }
            }

            if (needRecreate)
            {
                QueryResult backupRecords = null;
                if (!string.IsNullOrEmpty(tableNamePrev))
                {
                    var recordCount = dataCenter.QueryCount(tableNamePrev, "");
                    // Only tables with 1 to 999 rows are backed up. A table with 1500 rows, or
                    // with none, is dropped with nothing to restore.
                    if (recordCount > 0 && recordCount < 1000)
                        backupRecords = dataCenter.Query(tableNamePrev);

                    // The old table is dropped whether or not a backup was taken.
                    dataCenter.DeleteTable(tableNamePrev);
                }

                // Uses the same id column and field mapping as the registration above, so a
                // rebuilt table and a registered one have identical definitions.
                DTableHelper.DTableFactory(dataCenter, tableName, tableName, table =>
                {
                    //创建表
                    table.AddField<int>("id", "", f =>
                    {
                        f.PRIMARY_KEY = true;
                        f.NOT_NULL = true;
                        f.AUTO_INCREMENT = true;
                    }, SqlDbType.Int);

                    //添加字段
                    foreach (var f in fields)
                    {

                        if (f.ValueType == "字符串")
                            table.AddField<string>(f.Name, f.Name,
                                f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<string>>)null,
                                SqlDbType.Text);
                        else if (f.ValueType == "日期时间")
                            table.AddField<DateTime>(f.Name, f.Name,
                                f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<DateTime>>)null,
                                SqlDbType.DateTime);
                        else if (f.ValueType == "布尔值")
                            table.AddField<bool>(f.Name, f.Name,
                                f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<bool>>)null,
                                SqlDbType.TinyInt);
                        else if (f.ValueType == "浮点数")
                            table.AddField<double>(f.Name, f.Name,
                                f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<double>>)null,
                                SqlDbType.Real);
                        else if (f.ValueType == "整数")
                            table.AddField<int>(f.Name, f.Name,
                                f.ConflictDetect ? (i) => { i.UNIQUE = true; } : (Action<DField<int>>)null,
                                SqlDbType.Int);
                    }
                });

                if (backupRecords != null && backupRecords.Count > 0)
                {
                    // Backed-up rows are inserted in one InsertMany call. Each row copies only the
                    // columns whose names are still in fields, so removed columns are discarded
                    // and new columns stay unset.
                    dataCenter.InsertMany(tableName, l =>
                    {
                        foreach (var r in backupRecords)
                        {
                            // A row that throws while being added is skipped, and the remaining
                            // rows are still copied.
                            try
                            {
                                DDatabaseHelper.Add(l, f =>
                                {
                                    foreach (var v in r)
                                    {
                                        var name = v.Name;
                                        if (fields.Where(x => x.Name == name).Any())
                                        {
                                            f[name] = r[name];
                                        }
                                    }
                                });
                            }
                            catch
                            {
                            }
                        }
                    });
                }
            }

            // Remembered so that a later rebuild of an already registered table knows which name
            // to drop.
            tableNamePrev = tableName;
        }

        /// <summary>
        /// Kept in a field so that the same delegate instance can be unsubscribed from the MySQL
        /// inputs before they are subscribed again.
        /// </summary>
        private Action<object, object> actionSelf = null;

        /// <summary>
        /// Builds the single handler that receives every watched change, identified by the endpoint
        /// object passed as obj. It then subscribes the handler to the type, table name, field
        /// definition and trigger inputs; the type branch subscribes the MySQL inputs later.
        /// </summary>
        public override void Load()
        {
            actionSelf = (obj, val) =>
            {
                if (obj == TableName)
                {
                    // In this branch val is the new table name, and the field list is read from
                    // FieldDefine.
                    if (val != null && FieldDefine.Value != null && FieldDefine.Value is ObservableCollection<DatabaseFieldType>)
                    {
                        var max = MaxRecordCnt.Value == null ? 10000 : MaxRecordCnt.Value.Value;
                        var tableName = (string)val;
                        var fieldTypes = (FieldDefine.Value as ObservableCollection<DatabaseFieldType>);
                        // le counts incomplete field entries. With one entry missing its
                        // ValueType, le is 1 and the table is left alone until the definition is
                        // complete.
                        int le = fieldTypes.Where(x => string.IsNullOrEmpty(x.Name) || string.IsNullOrEmpty(x.ValueType)).Count();
                        if (le == 0)
                            RecreateTable(DataBaseType.Value, tableName, fieldTypes);
                    }
                }
                else if (obj == FieldDefine)
                {
                    if (val != null && TableName.Value != null && FieldDefine.Value is ObservableCollection<DatabaseFieldType>)
                    {
                        var max = MaxRecordCnt.Value == null ? 10000 : MaxRecordCnt.Value.Value;
                        var tableName = TableName.Value;
                        // In this branch val carries the new collection and is used directly as
                        // the field list.
                        var fieldTypes = val as ObservableCollection<DatabaseFieldType>;
                        int le = fieldTypes.Where(x => string.IsNullOrEmpty(x.Name) || string.IsNullOrEmpty(x.ValueType)).Count();
                        if (le == 0)
                            RecreateTable(DataBaseType.Value, tableName, fieldTypes);
                    }
                }
                else if (obj == DataBaseType)
                {
                    // The endpoint changes run on the UI thread, and RecreateTable runs inside the
                    // same callback after the inputs are rebuilt.
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        // Removes the endpoints added for the previous type before adding any for
                        // the new one.
                        foreach (var item in IOEx)
                        {
                            if (item is InputEndpoint)
                                InputsRemove(item as InputEndpoint);
                            else if (item is OutputEndpoint)
                                OutputsRemove(item as OutputEndpoint);
                        }
                        IOEx.Clear();

                        // val is the boxed selected index, and only index 1 adds endpoints.
                        switch (val)
                        {
                            case 0:
                                break;
                            case 1:
                                {
                                    // Unsubscribing first stops repeated switches to MySQL from
                                    // registering the handler more than once per input.
                                    Assist.WhenAnyValue(MysqlDBName, x => x.Value)?.UnSubscribe(actionSelf);
                                    Assist.WhenAnyValue(MysqlUrl, x => x.Value)?.UnSubscribe(actionSelf);
                                    Assist.WhenAnyValue(MysqlPort, x => x.Value)?.UnSubscribe(actionSelf);
                                    Assist.WhenAnyValue(MysqlUser, x => x.Value)?.UnSubscribe(actionSelf);
                                    Assist.WhenAnyValue(MysqlPassword, x => x.Value)?.UnSubscribe(actionSelf);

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

                                    // Saved settings are restored to both the editor and the value
                                    // while the handler is unsubscribed, so these assignments do
                                    // not each call RecreateTable.
                                    MysqlDBName.Editor.Value = SaveMysqlDBName.Data.To<string>();
                                    MysqlUrl.Editor.Value = SaveMysqlUrl.Data.To<string>();
                                    MysqlPort.Editor.Value = SaveMysqlPort.Data.To<int?>();
                                    MysqlUser.Editor.Value = SaveMysqlUser.Data.To<string>();
                                    MysqlPassword.Editor.Value = SaveMysqlPassword.Data.To<string>();
                                    MysqlDBName.Value = SaveMysqlDBName.Data.To<string>();
                                    MysqlUrl.Value = SaveMysqlUrl.Data.To<string>();
                                    MysqlPort.Value = SaveMysqlPort.Data.To<int?>();
                                    MysqlUser.Value = SaveMysqlUser.Data.To<string>();
                                    MysqlPassword.Value = SaveMysqlPassword.Data.To<string>();

                                    Assist.WhenAnyValue(MysqlDBName, x => x.Value).Subscribe(actionSelf, true);
                                    Assist.WhenAnyValue(MysqlUrl, x => x.Value).Subscribe(actionSelf, true);
                                    Assist.WhenAnyValue(MysqlPort, x => x.Value).Subscribe(actionSelf, true);
                                    Assist.WhenAnyValue(MysqlUser, x => x.Value).Subscribe(actionSelf, true);
                                    Assist.WhenAnyValue(MysqlPassword, x => x.Value).Subscribe(actionSelf, true);
                                }
                                break;
                            case 2:
                                break;
                        }

                        // The table is then checked against the newly selected type, provided the
                        // field list exists and is complete.
                        var max = MaxRecordCnt.Value == null ? 10000 : MaxRecordCnt.Value.Value;
                        var tableName = TableName.Value;
                        var fieldTypes = FieldDefine.Value as ObservableCollection<DatabaseFieldType>;
                        if (fieldTypes != null)
                        {
                            int le = fieldTypes.Where(x => string.IsNullOrEmpty(x.Name) || string.IsNullOrEmpty(x.ValueType)).Count();
                            if (le == 0)
                                RecreateTable(DataBaseType.Value, tableName, fieldTypes);
                        }
                    });
                }
                else if (obj == MysqlDBName || obj == MysqlUrl || obj == MysqlPort || obj == MysqlUser || obj == MysqlPassword)
                {
                    // Any change to a MySQL setting re-runs RecreateTable, which builds a
                    // connection only once all five settings are non-null.
                    if (FieldDefine.Value != null && TableName.Value != null && FieldDefine.Value is ObservableCollection<DatabaseFieldType>)
                    {
                        var max = MaxRecordCnt.Value == null ? 10000 : MaxRecordCnt.Value.Value;
                        var tableName = TableName.Value;
                        var fieldTypes = FieldDefine.Value as ObservableCollection<DatabaseFieldType>;
                        if (fieldTypes != null)
                        {
                            int le = fieldTypes.Where(x => string.IsNullOrEmpty(x.Name) || string.IsNullOrEmpty(x.ValueType)).Count();
                            if (le == 0)
                                RecreateTable(DataBaseType.Value, tableName, fieldTypes);
                        }
                    }
                }
                else if (obj == TI)
                {
                    // Any notification carrying true triggers a write, while false or null writes
                    // nothing.
                    if ((bool?)val == true)
                    {
                        // Writing needs a data center, a registered table and a non-empty
                        // IDictionary.
                        if (dataCenter != null && TableName.Value != null && FieldDefine.Value != null && DictionaryInput.Value != null && DictionaryInput.Value is IDictionary)
                        {
                            var fields = FieldDefine.Value as ObservableCollection<DatabaseFieldType>;
                            var tableNow = dataCenter[TableName.Value];
                            var dic = DictionaryInput.Value as IDictionary;
                            if (tableNow != null && fields != null && fields.Count > 0 && dic.Count > 0)
                            {
                                // Each key is matched against field names by its ToString, and
                                // null or unknown keys are skipped. With fields [temp, time] and
                                // the dictionary {temp: 21.5, note: "x"}, only temp is written.
                                dataCenter.InsertCache(TableName.Value, f =>
                                {
                                    foreach (var key in dic.Keys)
                                    {
                                        if (key == null)
                                            continue;

                                        var field = fields.Where(x => x.Name == key.ToString()).FirstOrDefault();
                                        if (field == null)
                                            continue;

                                        var fieldValue = dic[key];
                                        f[field.Name] = fieldValue;
                                    }
                                });
                            }
                        }
                    }
                    // The output follows the trigger value on every trigger notification, even
                    // when the write above was skipped.
                    TO.Value = (bool?)val;
                }
            };

            Assist.WhenAnyValue(DataBaseType, x => x.Value).Subscribe(actionSelf, true);
            Assist.WhenAnyValue(TableName, x => x.Value).Subscribe(actionSelf, true);
            Assist.WhenAnyValue(FieldDefine, x => x.Value).Subscribe(actionSelf, true);
            Assist.WhenAnyValue(TI, x => x.Value).Subscribe(actionSelf, true);
        }

        /// <summary>
        /// Delegates entirely to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Static metadata shared by every instance; NameDefine also supplies the instance Name.
        /// </summary>
        public static NodeSort MainType { get; set; } = new DataNodeType();
        public static string NameDefine { get; set; } = "数据库";
        public static string FIcon { get; set; } = "\ue6df";
        /// <summary>
        /// Collected once by reflection over the declaring type when the static members are
        /// initialized.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
