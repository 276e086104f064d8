/*
 * Wraps one SQLite file, opened in WAL mode, behind the IDDatabase operations. Init must run
 * first: it builds ConnectionString, checks that a connection opens, and starts a background loop.
 * Every 500 ms that loop writes the rows queued by InsertCache and UpdateCache in one transaction.
 * All other methods open a short-lived connection per call, bind values as numbered parameters,
 * and turn any exception into false, null or 0. Dispose ends the background loop through
 * breakFlag.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Modules.Database.DB {
    /// <summary>
    /// SQLite资料库介面：一个库一个文件 DataBase\{DbName}\{DbName}.db（或 SpecialFileDirectory\{DbName}.db）。
    /// 写入的值都作为参数传入
    /// </summary>
    public class DBSqlite : IDDatabase, IDisposable {

        /// <summary>
        /// Queue of pending writes, shared by the caching methods and the background loop; every
        /// access takes lockDValues.
        /// </summary>
        internal DValueList DValues { get; set; } = new();
        /// <summary>
        /// Only Dispose sets this, and the loop checks it after each 500 ms wait, so a pass already
        /// under way still completes.
        /// </summary>
        private bool breakFlag = false;
        private readonly object lockDValues = new object();

        CancellationTokenSource cancellationTokenSource = null;

        public IDataCenter BindingDataCenter { get; set; }

        public DataBaseTypeEnum DBType { get { return DataBaseTypeEnum.Sqlite; } }

        public string DbName { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// 数据库文件所在文件夹，为空时用程序目录下的DataBase\{DbName}
        /// </summary>
        public string SpecialFileDirectory { get; set; }

        public bool Init() {
            string dir = string.IsNullOrEmpty(SpecialFileDirectory) ? Associate.GetApplicationDirectory() + "\\DataBase\\" + DbName : SpecialFileDirectory;
            try {
                Directory.CreateDirectory(dir);
                // FailIfMissing = false lets the Open below create the file when it does not exist
                // yet.
                var builder = new SQLiteConnectionStringBuilder {
                    DataSource = Path.Combine(dir, DbName + ".db"),
                    FailIfMissing = false,
                    JournalMode = SQLiteJournalModeEnum.Wal,
                    DefaultTimeout = 30,
                };
                ConnectionString = builder.ToString();
                // Opens and disposes one connection at once, so a bad path or unreadable file
                // makes Init return false before the writer loop starts.
                using var conn = Open();
            }
            catch {
                return false;
            }

            cancellationTokenSource = new CancellationTokenSource();
            // The token only stops the task from starting if it is cancelled first; once the task
            // runs, only breakFlag ends the loop.
            Task.Run(async () => {
                List<DValueCollection> removes = new();
                while (true) {
                    removes.Clear();
                    try {
                    lock (lockDValues) {
                        // The lock is held for the whole pass, database work included, so
                        // InsertCache and UpdateCache callers wait until the pass ends.
                        if (DValues.Count > 0) {
                            using var cn = Open();
                            using var transaction = cn.BeginTransaction();
                            // Groups rows by target table. Inserts run as "replace into", so a
                            // queued row whose key already exists overwrites that row. Updates
                            // reuse the WhereString and WherePara captured when they were queued.
                            foreach (var group in DValues.GroupBy(x => x.Table)) {
                                foreach (var item in group.ToList()) {
                                    // A row that fails stays queued for the next pass; it does not
                                    // block the rows queued after it.
                                    try {
                                        if (item.Operator == DValueCollection.OperatorEnum.Insert)
                                            Execute(cn, $"replace into `{group.Key}` ({string.Join(",", item.Select(x => x.Name))}) values ({Names(item)})", item, group.Key);
                                        else
                                            Execute(cn, $"update `{group.Key}` set {SetString(item)}" + (string.IsNullOrEmpty(item.WhereString) ? "" : $" where {item.WhereString}"), item, group.Key, item.WherePara);
                                        removes.Add(item);
                                    }
                                    catch {
                                    }
                                }
                            }
                            // Successful rows leave the queue only after the commit. If the commit
                            // throws, the outer catch keeps every row queued, and the next pass
                            // retries them.
                            transaction.Commit();
                            foreach (var remove in removes)
                                DValues.Remove(remove);
                        }
                    }
                    }
                    catch {
                    }
                    // The pause happens whether or not anything was queued, so cached writes reach
                    // the file roughly one wait period after being queued.
                    await Task.Delay(500);
                    if (breakFlag) break;
                }
            }, cancellationTokenSource.Token);
            return true;
        }

        /// <summary>
        /// The caller owns the returned open connection, and every caller here disposes it with
        /// using.
        /// </summary>
        SQLiteConnection Open() {
            var conn = new SQLiteConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 值的参数名 @p0,@p1...
        /// </summary>
        static string Names(DValueCollection values) {
            // Three values give "@p0,@p1,@p2", the same indexes that Execute binds in enumeration
            // order.
            return string.Join(",", values.Select((x, i) => "@p" + i));
        }

        static string SetString(DValueCollection values) {
            return string.Join(",", values.Select((x, i) => $"{x.Name} = @p{i}"));
        }

        /// <summary>
        /// 执行一条语句，values的值按顺序作为 @p0,@p1... 传入，where的para作为 @ws0,@ws1... 传入
        /// </summary>
        int Execute(SQLiteConnection cn, string sql, DValueCollection values, string tbl, object[] para = null) {
            using var cmd = cn.CreateCommand();
            cmd.CommandText = sql;
            // The field lookup runs only when values are given; DDL and deletes pass null values
            // and skip it.
            cmd.AddWhereParameters(para);
            if (values != null) {
                var fields = DDatabaseHelper.GetFields(this, tbl);
                int i = 0;
                foreach (var v in values)
                    cmd.Parameters.AddWithValue("@p" + i++, DDatabaseHelper.ObjToString(v, fields));
            }
            return cmd.ExecuteNonQuery();
        }

        static QueryResult Read(SQLiteCommand cmd) {
            var result = new QueryResult();
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) {
                DValueCollection values = new DValueCollection();
                for (int i = 0; i < reader.FieldCount; i++) {
                    var value = reader.GetValue(i);
                    // Columns read as byte arrays are decoded as UTF-8 text, so a BLOB column
                    // comes back as a string; other values keep the provider's type.
                    values[reader.GetName(i)] = value is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : value;
                }
                result.Add(values);
            }
            return result;
        }

        /// <summary>
        /// An empty where yields "", so callers can leave out the where clause. With no para the
        /// text is used unchanged; otherwise DDatabaseHelper.WhereToParameters rewrites it.
        /// </summary>
        static string Format(string where, object[] para) {
            if (string.IsNullOrEmpty(where)) return "";
            return para != null && para.Length > 0 ? DDatabaseHelper.WhereToParameters(where, para) : where;
        }

        /// <summary>
        /// Runs any SQL text and returns the affected row count as an object, or null on any error.
        /// </summary>
        public object ExecuteNonQuery(string query) {
            try {
                using var cn = Open();
                return Execute(cn, query, null, null);
            }
            catch {
                return null;
            }
        }

        public bool TableExists(string tbl) {
            if (string.IsNullOrEmpty(tbl)) return false;
            try {
                using var cn = Open();
                using var cmd = cn.CreateCommand();
                cmd.CommandText = "select count(*) from sqlite_master where type = 'table' and name = @name";
                cmd.Parameters.AddWithValue("@name", tbl);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// 列的序号、名称、类型；表不存在时为空列表
        /// </summary>
        public List<(int, string nama, string tipe)> TableInfo(string tbl) {
            // An empty name gives null, while a missing table or an error gives an empty list, so
            // callers must handle both.
            if (string.IsNullOrEmpty(tbl)) return null;
            var ret = new List<(int, string, string)>();
            try {
                using var cn = Open();
                using var cmd = cn.CreateCommand();
                cmd.CommandText = $"PRAGMA table_info(`{tbl}`)";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                    ret.Add((Convert.ToInt32(reader["cid"]), reader["name"].ToString(), reader["type"].ToString()));
            }
            catch {
            }
            return ret;
        }

        public bool CreateTable(string tbl, string createStr) {
            try {
                using var cn = Open();
                // IF NOT EXISTS makes a repeat call on an existing table succeed without changing
                // it, even when createStr differs.
                Execute(cn, $"CREATE TABLE IF NOT EXISTS `{tbl}` ({createStr})", null, null);
                return true;
            }
            catch {
                return false;
            }
        }

        public int QueryCount(string tbl, string where, params object[] para) {
            try {
                string str = Format(where, para);
                using var cn = Open();
                using var cmd = cn.CreateCommand();
                // A formatted filter that already contains the lowercase word "where" is used as
                // it stands; "id = 1" becomes "where id = 1". An error returns 0, the same as an
                // empty table.
                cmd.CommandText = $"select COUNT(*) from `{tbl}` " + (str == "" ? "" : str.IndexOf("where") == -1 ? $"where {str}" : str);
                cmd.AddWhereParameters(para);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch {
                return 0;
            }
        }

        public QueryResult QueryLow(string str, params object[] para) {
            // Returns null both for an empty statement and for any error, and an empty QueryResult
            // when no row matches.
            if (string.IsNullOrEmpty(str)) return null;
            try {
                using var cn = Open();
                using var cmd = cn.CreateCommand();
                cmd.CommandText = Format(str, para);
                cmd.AddWhereParameters(para);
                return Read(cmd);
            }
            catch {
                return null;
            }
        }

        public QueryResult Query(string tableName, string whereStr, string orderStr, string limitStr) {
            if (string.IsNullOrEmpty(tableName)) return null;
            // whereStr, orderStr and limitStr are inserted verbatim, so each carries its own
            // keyword, e.g. "where id = 1", "order by id", "limit 10"; no parameters are bound.
            return QueryLow($"select * from `{tableName}` {whereStr} {orderStr} {limitStr}");
        }

        public bool Update(string tbl, Action<DValueCollection> action, string where, params object[] para) {
            if (string.IsNullOrEmpty(tbl) || action == null) return false;
            try {
                string str = Format(where, para);
                DValueCollection fields = new DValueCollection();
                // The callback supplies the column-value pairs; without a where, every row of the
                // table is updated.
                action(fields);
                using var cn = Open();
                Execute(cn, $"update `{tbl}` set {SetString(fields)}" + (str == "" ? "" : $" where {str}"), fields, tbl, para);
                return true;
            }
            catch {
                return false;
            }
        }

        public bool Insert(string tbl, Action<DValueCollection> action) {
            if (string.IsNullOrEmpty(tbl) || action == null) return false;
            DValueCollection values = new DValueCollection();
            action(values);
            try {
                using var cn = Open();
                // A callback that adds nothing still inserts one row made only of column defaults.
                if (values.Any())
                    Execute(cn, $"insert into `{tbl}` ({string.Join(",", values.Select(x => x.Name))}) values ({Names(values)})", values, tbl);
                else
                    Execute(cn, $"insert into `{tbl}` default values", null, tbl);
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// 有相同主键的行时替换它，没有时插入
        /// </summary>
        public bool InsertUpdate(string tbl, Action<DValueCollection> action) {
            if (string.IsNullOrEmpty(tbl) || action == null) return false;
            DValueCollection values = new DValueCollection();
            action(values);
            try {
                using var cn = Open();
                // SQLite REPLACE deletes any row that conflicts on a unique key and inserts the
                // new one, so columns not given here take their defaults.
                Execute(cn, $"replace into `{tbl}` ({string.Join(",", values.Select(x => x.Name))}) values ({Names(values)})", values, tbl);
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// 有符合where的行时更新，没有时插入
        /// </summary>
        public bool InsertUpdate(string tbl, Action<DValueCollection> action, string where, params object[] para) {
            if (string.IsNullOrEmpty(tbl) || action == null) return false;
            DValueCollection values = new DValueCollection();
            action(values);
            try {
                string str = Format(where, para);
                // An empty where returns false, since there is no condition to test for an
                // existing row.
                if (str == "") return false;
                using var cn = Open();
                using var transaction = cn.BeginTransaction();
                using var cmd = cn.CreateCommand();
                cmd.CommandText = $"select count(*) from `{tbl}` where {str}";
                cmd.AddWhereParameters(para);
                // The count and the write share one transaction; zero matching rows gives an
                // insert, and two matching rows are both updated.
                if (Convert.ToInt64(cmd.ExecuteScalar()) == 0)
                    Execute(cn, $"insert into `{tbl}` ({string.Join(",", values.Select(x => x.Name))}) values ({Names(values)})", values, tbl);
                else
                    Execute(cn, $"update `{tbl}` set {SetString(values)} where {str}", values, tbl, para);
                transaction.Commit();
                return true;
            }
            catch {
                return false;
            }
        }

        public bool UpdateCache(string tbl, Action<DValueCollection> action, string where, params object[] para) {
            if (string.IsNullOrEmpty(tbl) || action == null) return false;
            string str;
            try {
                // The where text is formatted at queue time, so a failure here returns false at
                // once. Failures in the later write are only retried by the background loop.
                str = Format(where, para);
            }
            catch {
                return false;
            }
            DValueCollection values = new DValueCollection();
            values.Operator = DValueCollection.OperatorEnum.Update;
            values.WhereString = str;
            values.WherePara = para;
            action(values);
            // Table is set after the callback, so tbl overrides any table the callback set.
            values.Table = tbl;
            lock (lockDValues) {
                DValues.Add(values);
            }
            return true;
        }

        public bool InsertMany(string tbl, Action<DValueList> action) {
            if (string.IsNullOrEmpty(tbl) || action == null) return false;
            DValueList valuelist = new DValueList();
            action(valuelist);
            try {
                using var cn = Open();
                using var transaction = cn.BeginTransaction();
                // All rows share one transaction; if any row throws, the transaction is disposed
                // without a commit and none of the batch is kept.
                foreach (DValueCollection values in valuelist)
                    Execute(cn, $"replace into `{tbl}` ({string.Join(",", values.Select(x => x.Name))}) values ({Names(values)})", values, tbl);
                transaction.Commit();
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// 在调用方的连接和事务里写入（有相同主键时替换）
        /// </summary>
        public async Task<bool> InsertManyInternalEx(object cn, object transaction, string tbl, Action<DValueList> action) {
            // cn must be an open SQLiteConnection owned by the caller; it is neither opened nor
            // disposed here, and the field info is fetched once for all rows.
            if (string.IsNullOrEmpty(tbl) || action == null || cn is not SQLiteConnection conn) return false;
            DValueList valuelist = new DValueList();
            action(valuelist);
            try {
                var fields = DDatabaseHelper.GetFields(this, tbl);
                foreach (DValueCollection values in valuelist) {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = $"replace into `{tbl}` ({string.Join(",", values.Select(x => x.Name))}) values ({Names(values)})";
                    int i = 0;
                    foreach (var v in values)
                        cmd.Parameters.AddWithValue("@p" + i++, DDatabaseHelper.ObjToString(v, fields));
                    await cmd.ExecuteNonQueryAsync();
                }
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Queues one row and returns true at once; it reaches the table on a later pass of the
        /// loop that Init started.
        /// </summary>
        public bool InsertCache(string tbl, Action<DValueCollection> action) {
            if (string.IsNullOrEmpty(tbl) || action == null) return false;
            DValueCollection values = new DValueCollection();
            action(values);
            values.Table = tbl;
            lock (lockDValues) {
                DValues.Add(values);
            }
            return true;
        }

        public bool InsertCache(string tbl, Action<DValueList> action) {
            if (string.IsNullOrEmpty(tbl) || action == null) return false;
            DValueList valuelist = new DValueList();
            action(valuelist);
            // An empty list returns false and queues nothing; the rows are added under one lock,
            // so the writer never sees only part of the list.
            if (valuelist.Count == 0) return false;
            lock (lockDValues) {
                foreach (DValueCollection values in valuelist) {
                    values.Table = tbl;
                    DValues.Add(values);
                }
            }
            return true;
        }

        public bool Delete(string tbl, string where, params object[] para) {
            if (string.IsNullOrEmpty(tbl)) return false;
            try {
                string str = Format(where, para);
                using var cn = Open();
                // Without a where, every row of the table is deleted.
                Execute(cn, $"delete from `{tbl}`" + (str == "" ? "" : $" where {str}"), null, tbl, para);
                return true;
            }
            catch {
                return false;
            }
        }

        public bool DeleteTable(string tbl) {
            if (string.IsNullOrEmpty(tbl)) return false;
            try {
                using var cn = Open();
                Execute(cn, $"DROP TABLE IF EXISTS `{tbl}`", null, tbl);
                return true;
            }
            catch {
                return false;
            }
        }

        public void Dispose() {
            breakFlag = true;
            // Only ends the background loop, since no connection is held between calls; rows still
            // queued when the loop ends are left unwritten.
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// C#类型在SQLite里的类型：INTEGER、REAL、TEXT
        /// </summary>
        public static string GetTypeToTypeString(Type type) {
            // A nullable type maps like its underlying type, so int? gives INTEGER; decimal gives
            // REAL, and unlisted types such as DateTime or string give TEXT.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong))
                return "INTEGER";
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                return "REAL";
            return "TEXT";
        }
    }
}
