/*
 * AppTask keeps a named table of items keyed by the column KeyPara, backed by a DataCenter
 * database connection that all tasks of the same database type share. The constructor runs under a
 * static lock. It unregisters an earlier task with the same name, prepares a per-project
 * directory, picks or builds the shared DataCenter named "AppTask", and registers the new task in
 * AppTaskGlobal. Callers then declare columns with AddPara and call GenerateDB to load rows or
 * create the table. Items are fetched or created through the string indexer, which raises
 * AddedEvent, and Remove and RemoveTrigger raise RemovedEvent. AppTaskHelper.AppTaskFactory reuses
 * a registered task when it matches, and otherwise builds a new one.
 */
using BradeZo.Modules.Database;
using BradeZo.Modules.Database.DB;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BradeZo.Model
{
    /// <summary>
    /// -有操作变化的地方产生事件改变
    /// </summary>
    public class AppTask : IDisposable
    {
        /// <summary>
        /// Static, so construction of every AppTask is serialized: the same-name check, directory
        /// setup, DataCenter choice and registration never interleave between threads. Other
        /// members do not take this lock.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// param carries connection settings only for Mysql (url, port, user, password) and
        /// SqlServer (server, database, user, password). A wrong count or wrong types, or dbType
        /// None, leaves DataCenter null, but the task is still registered. The default here is
        /// None, while the property default and AppTaskFactory default are DBSqlite.
        /// </summary>
        public AppTask(string name, string keyPara, DBTypeEnum dbType = DBTypeEnum.None, params object[] param)
        {
            lock (_lock)
            {
                // Only the first task with this name is disposed, and Dispose only unregisters it,
                // so its DataCenter and items stay as they are.
                var samename = AppTaskGlobal.Instance.Tasks.FirstOrDefault(x => x.Name == name);
                samename?.Dispose();
                if (!Directory.Exists(AppTaskDirectory))
                {
                    Directory.CreateDirectory(AppTaskDirectory);
                }
                // Plain concatenation relies on AppTaskDirectory ending in a backslash, as the
                // default value does, giving ...\AppTask\<ProjectName>.
                var appTaskPath = AppTaskDirectory + DataModel.model.ProjectName;
                if (!Directory.Exists(appTaskPath))
                {
                    Directory.CreateDirectory(appTaskPath);
                    if (Directory.Exists(AppTaskDirectory))
                    {
                        // Runs only when the project directory was just created. Top-level files
                        // whose name without extension starts with "AppTask" are copied in and
                        // overwrite any existing file of the same name. The match is
                        // case-sensitive, so "AppTask.db" is copied and "apptask.db" is not.
                        var files = Directory.GetFiles(AppTaskDirectory, "*.*", SearchOption.TopDirectoryOnly);
                        foreach (var fe in files)
                        {
                            var f = Path.GetFileNameWithoutExtension(fe);
                            var ff = Path.GetFileName(fe);
                            if (f.StartsWith("AppTask"))
                            {
                                //copy
                                File.Copy(fe, appTaskPath + "\\" + ff, true);
                            }
                        }
                    }
                }
                Name = name;
                DBType = dbType;
                KeyPara = keyPara;
                //创建DataCenter
                if (DBType == DBTypeEnum.DBSqlite)
                {
                    // An existing SQLite DataCenter named "AppTask" is reused without comparing
                    // its directory with appTaskPath, so whichever directory it was made with
                    // stays in use.
                    var dcs = DataCenterGlobal.Instance.DataCenters.FirstOrDefault(x => x.Name == "AppTask" && x.DBType == DataBaseTypeEnum.Sqlite);
                    if (dcs == null)
                    {
                        DataCenter = DataCenterHelper.DataCenterFactory<DBSqlite>("AppTask", db =>
                        {
                            db.DbName = "AppTask";
                            db.SpecialFileDirectory = appTaskPath;
                        });
                    }
                    else DataCenter = dcs;
                }
                else if (DBType == DBTypeEnum.Mysql)
                {
                    // The port (param[1]) only has to pass CoreHelper.IsInteger, and
                    // Convert.ToInt32 turns it into the value that is compared and stored.
                    if (param.Length == 4)
                    {
                        if (param[0] is string && param[2] is string && param[3] is string && CoreHelper.IsInteger(param[1]))
                        {
                            var dcs = DataCenterGlobal.Instance.DataCenters.FirstOrDefault(x => x.Name == "AppTask" && x.DBType == DataBaseTypeEnum.Mysql);
                            // A shared DataCenter with other connection settings is unregistered, not
                            // disposed, since tasks already holding it keep using it; a new one is
                            // then made with these settings.
                            if (dcs?.Database is DBMySql mysql && (mysql.ServerUrl != param[0] as string || mysql.ServerPort != Convert.ToInt32(param[1]) || mysql.UserName != param[2] as string || mysql.Password != param[3] as string))
                            {
                                DataCenterGlobal.Instance.DataCenters.Remove(dcs);
                                dcs = null;
                            }
                            if (dcs == null)
                            {
                                DataCenter = DataCenterHelper.DataCenterFactory<DBMySql>("AppTask", db =>
                                {
                                    db.DbName = "AppTask";
                                    db.ServerUrl = param[0] as string;
                                    db.ServerPort = Convert.ToInt32(param[1]);
                                    db.UserName = param[2] as string;
                                    db.Password = param[3] as string;
                                });
                            }
                            else DataCenter = dcs;
                        }
                    }
                }
                else if (DBType == DBTypeEnum.SqlServer)
                {
                    if (param.Length == 4)
                    {
                        // Unlike MySQL, the second value is the database name, so all four values
                        // must be strings.
                        if (param[0] is string && param[1] is string && param[2] is string && param[3] is string)
                        {
                            var dcs = DataCenterGlobal.Instance.DataCenters.FirstOrDefault(x => x.Name == "AppTask" && x.DBType == DataBaseTypeEnum.SqlServer);
                            // As for MySQL, a shared DataCenter with other connection settings is
                            // unregistered, not disposed.
                            if (dcs?.Database is DBSqlServer sqlServer && (sqlServer.ServerName != param[0] as string || sqlServer.DatabaseName != param[1] as string || sqlServer.UserName != param[2] as string || sqlServer.Password != param[3] as string))
                            {
                                DataCenterGlobal.Instance.DataCenters.Remove(dcs);
                                dcs = null;
                            }
                            if (dcs == null)
                            {
                                DataCenter = DataCenterHelper.DataCenterFactory<DBSqlServer>("AppTask", db =>
                                {
                                    db.DbName = "AppTask";
                                    db.ServerName = param[0] as string;
                                    db.DatabaseName = param[1] as string;
                                    db.UserName = param[2] as string;
                                    db.Password = param[3] as string;
                                });
                            }
                            else DataCenter = dcs;
                        }
                    }
                }
                // Registration happens whatever database type was chosen and whether or not a
                // DataCenter was found.
                AppTaskGlobal.Instance.Tasks.Add(this);
            }
        }
        /// <summary>
        /// None means no database: DataCenter stays null, so GenerateDB does nothing and Remove
        /// cannot delete rows.
        /// </summary>
        public enum DBTypeEnum
        {
            None = 0,
            DBSqlite,
            Mysql,
            SqlServer
        }
        /// <summary>
        /// Holds one callback per name; AddSubscribe replaces the callback of an existing name
        /// instead of adding a second entry.
        /// </summary>
        public class Subscribe
        {
            public string Name { get; set; }
            public Action<AppTaskItem, object> Callback { get; set; }
        }
        public string Name { get; set; }
        public string KeyPara { get; set; }
        public string AppTaskDirectory { get; set; } = Associate.GetApplicationDirectory() + "\\AppTask\\";
        /// <summary>
        /// Column definitions in the order they were added. GenerateDB compares their count with
        /// the stored table and creates one field for each.
        /// </summary>
        public Global.SafeList<CommonPara> Paras { get; set; } = new Global.SafeList<CommonPara>();
        public Global.SafeList<AppTaskItem> Items { get; set; } = new Global.SafeList<AppTaskItem>();
        public DBTypeEnum DBType { get; set; } = DBTypeEnum.DBSqlite;
        /// <summary>
        /// GenerateDB overwrites this with its argument, whose default is false, so after a plain
        /// GenerateDB() call it is false despite the default of true here.
        /// </summary>
        public bool DBCahceMode { get; set; } = true;
        /// <summary>
        /// 具备一定格式的订阅发布结构
        /// </summary>
        public Global.SafeList<Subscribe> Subscribes { get; set; } = new Global.SafeList<Subscribe>();
        /// <summary>
        /// Only removes the item from memory and does not touch the database, unlike Remove.
        /// RemovedEvent is raised even if the item was not in Items.
        /// </summary>
        public void RemoveTrigger(AppTaskItem remove)
        {
            Items.Remove(remove);
            RemovedEvent?.Invoke(this, new RemovedEventArgs(remove));
        }
        #region Event
        public event AddedEventHandler AddedEvent;
        public event RemovedEventHandler RemovedEvent;
        #endregion
        /// <summary>
        /// This getter finds or creates an item and never returns null unless key is null or empty.
        /// It searches linearly, comparing each item's KeyPara value with key by Equals. On a miss
        /// it creates the item, adds it and raises AddedEvent, so merely reading an unknown key, as
        /// Test does with "0002", adds that item.
        /// </summary>
        public AppTaskItem this[string key]
        {
            get
            {
                if (string.IsNullOrEmpty(key)) return null;
                var f = Items.Where(x => x[KeyPara].Equals(key)).FirstOrDefault();
                if (f == null)
                {
                    f = new AppTaskItem(this, key);
                    Items.Add(f);
                    AddedEvent?.Invoke(this, new AddedEventArgs(f));
                }
                return f;
            }
        }
        /// <summary>
        /// 建表的时候生成字段
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="para">参数</param>
        public void AddPara<T>(string para)
        {
            // A second call with the same name is ignored, so the first type wins. Call this
            // before GenerateDB, which reads Paras to check and create the table.
            var f = Paras.Where(x => x.Name == para).Any();
            if (!f) Paras.Add(new CommonPara(para, typeof(T)));
        }
        public DataCenter DataCenter { get; set; } = null;
        public void AddSubscribe(string name, Action<AppTaskItem, object> callback)
        {
            if (string.IsNullOrEmpty(name) || callback == null) return;
            var f = Subscribes.Where(x => x.Name == name).FirstOrDefault();
            if (f == null)
            {
                f = new Subscribe
                {
                    Name = name,
                    Callback = callback
                };
                Subscribes.Add(f);
            }
            else f.Callback = callback;
        }
        /// <summary>
        /// An unknown name is ignored. An exception thrown by the callback is logged with its stack
        /// trace and swallowed, so the caller carries on.
        /// </summary>
        internal void SubscribeInvoke(string name, AppTaskItem item, object value)
        {
            var f = Subscribes.Where(x => x.Name == name).FirstOrDefault();
            if (f != null)
            {
                try
                {
                    f.Callback?.Invoke(item, value);
                }
                catch (Exception ex)
                {
                    (ex.Message + "\r\n" + ex.StackTrace).trace(0);
                }
            }
        }
        /// <summary>
        /// 根据Items以及Paras生成DB
        /// </summary>
        public void GenerateDB(bool dbCahceMode = false)
        {
            // Items are cleared first and rebuilt from the table. A table whose column count is
            // not Paras.Count + 1 (the +1 is the id column) is dropped along with its rows. For
            // example, three paras need exactly four columns. Otherwise each row with a non-null
            // key becomes an item, and later rows repeating an already loaded key are skipped, so
            // the first row wins.
            DBCahceMode = dbCahceMode;
            if (DataCenter != null)
            {
                Items.Clear();
                if (DataCenter.TableExists(Name))
                {
                    List<(int, string, string)> cols = DataCenter.TableInfo(Name);
                    if (cols.Count != Paras.Count + 1) DataCenter.DeleteTable(Name);
                    else
                    {
                        var qr = DataCenter.Query(Name, "", "", "");
                        foreach (DValueCollection row in qr)
                        {
                            if (row[KeyPara] == null) continue;
                            AppTaskItem ti = new AppTaskItem(this, row[KeyPara]?.ToString());
                            if (Items.Where(x => x[KeyPara].ToString() == row[KeyPara]?.ToString()).Any()) continue;
                            Items.Add(ti);
                        }
                    }
                }
                // Checks the DataCenter's Tables list rather than TableExists, so the table is
                // rebuilt here after it was dropped above or when it was never made.
                if (!DataCenter.Tables.Where(x => x.Name == Name).Any())
                {
                    DTable dt = new DTable(Name, "");
                    // Every table gets an auto-increment integer primary key "id" ahead of the
                    // declared columns, which is why the column check above adds one.
                    DTableHelper.AddField<int>(dt, "id", "", f =>
                    {
                        f.PRIMARY_KEY = true;
                        f.NOT_NULL = true;
                        f.AUTO_INCREMENT = true;
                    });
                    // Reflection is used because each column's type is only known at run time as
                    // para.Type. GetMethod by name throws if DTableHelper has more than one
                    // AddField overload.
                    var method = typeof(DTableHelper).GetMethod("AddField", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    Paras.Foreach(para =>
                    {
                        var me = method.MakeGenericMethod(para.Type);
                        // The arguments are the table, the field name, the name again for the
                        // third string argument, and Type.Missing twice so MethodBase.Invoke uses
                        // those optional parameters' defaults. The last argument is null, so no
                        // configuration callback is passed, unlike the id field.
                        me.Invoke(null, new object[] { dt, para.Name, para.Name, Type.Missing, Type.Missing, null });
                    });
                    DataCenter.CreateTable(dt);
                }
            }
        }
        /// <summary>
        /// An unknown name returns without change. Otherwise the rows whose KeyPara equals the
        /// item's key are deleted first, with AutoAddQuotation formatting the literal, and then the
        /// item is dropped from memory and RemovedEvent raised. DataCenter must be set.
        /// </summary>
        public void Remove(string itemName)
        {
            var item = Items.Where(x => x[KeyPara] == itemName).FirstOrDefault();
            if (item == null) return;
            DataCenter.Delete(Name, $"{KeyPara} = {item[KeyPara].ToString().AutoAddQuotation(item[KeyPara])}");
            Items.Remove(item);
            RemovedEvent?.Invoke(this, new RemovedEventArgs(item));
        }
        /// <summary>
        /// Only unregisters the task from AppTaskGlobal; its DataCenter, items and subscriptions
        /// are left untouched.
        /// </summary>
        public void Dispose()
        {
            AppTaskGlobal.Instance.Tasks.Remove(this);
        }
    }
    public static class AppTaskHelper
    {
        /// <summary>
        /// 工厂方法保证唯一性
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dbType"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static AppTask AppTaskFactory(string name, string keyPara, AppTask.DBTypeEnum dbType = AppTask.DBTypeEnum.DBSqlite, params object[] param)
        {
            var f = AppTaskGlobal.Instance.Tasks.Where(x => x.Name == name && x.KeyPara == keyPara && x.DBType == dbType).FirstOrDefault();
            if (f != null)
            {
                //校验需要创建的对象和f是否为同一个
                if (f.DBType == AppTask.DBTypeEnum.Mysql)
                {
                    var db = f.DataCenter?.Database as DBMySql;
                    if (f.DataCenter == null) f = null;
                    if (db != null)
                    {
                        if (param.Length == 4)
                        {
                            try
                            {
                                if (db.ServerUrl != param[0] as string) f = null;
                                if (db.ServerPort != Convert.ToInt32(param[1])) f = null;
                                if (db.UserName != param[2] as string) f = null;
                                if (db.Password != param[3] as string) f = null;
                            }
                            catch
                            {
                                f = null;
                            }
                        }
                        else f = null;
                    }
                }
            }
            if (f == null) f = new AppTask(name, keyPara, dbType, param);
            return f;
        }
        /// <summary>
        /// Shows the required order: construct, declare columns including the key column TaskId,
        /// GenerateDB, then read and write through the indexer. Reading tg["0002"] already creates
        /// item 0002, and Remove("0001") deletes its row as well.
        /// </summary>
        public static void Test()
        {
            var tg = new AppTask("test", "TaskId", AppTask.DBTypeEnum.DBSqlite);
            tg.AddPara<string>("TaskId");
            tg.AddPara<string>("TaskType");
            tg.AddPara<int>("battery");
            tg.GenerateDB(false);
            var v = tg["0002"]["TaskType"];
            tg["0001"]["TaskType"] = "测试类型";
            tg["0002"]["TaskType"] = "测试类型";
            tg["0002"]["battery"] = 6;
            tg.Remove("0001");
        }
    }
}
