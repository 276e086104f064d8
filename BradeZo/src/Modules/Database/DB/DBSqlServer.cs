/*
 * Wraps SQL Server behind the IDDatabase operations. Init builds the connection string from the
 * server, database and login properties, creates the database named by DbName if it is absent, and
 * starts a background loop. Most query and write methods open their own SqlConnection and switch
 * to DbName before running one statement. Insert and update requests can instead be queued through
 * the Cache methods into DValues, guarded by lockDValues; the loop drains that queue every 500 ms,
 * using one transaction per pass. Most methods report failure by returning false, null or 0
 * instead of throwing, and Dispose stops the loop.
 */
using BradeZo.Dispatch.LowCode;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Modules.Database.DB {
    /// <summary>
    /// 数据库-SqlServer类
    /// </summary>
    public class DBSqlServer : IDDatabase, IDisposable {
        #region 绑定

        /// <summary>
        /// 绑定数据中心
        /// </summary>
        public IDataCenter BindingDataCenter { get; set; }

        #endregion
        #region 属性

        /// <summary>
        /// 类型
        /// </summary>
        public DataBaseTypeEnum DBType => DataBaseTypeEnum.SqlServer;

        /// <summary>
        /// 数据库名称（在配置文件中使用）
        /// </summary>
        public string DbName { get; set; } = null;

        /// <summary>
        /// 连接字符串（内部使用）
        /// </summary>
        public string ConnectionString { get; set; } = null;

        /// <summary>
        /// 服务器名称
        /// </summary>
        public string ServerName { get; set; } = null;

        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DatabaseName { get; set; } = null;

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; } = null;

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; } = null;

        #endregion
        #region 变量

        /// <summary>
        /// 中断标记
        /// </summary>
        private bool breakFlag = false;

        /// <summary>
        /// 取消指令集
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// 缓存队列锁
        /// </summary>
        private readonly object lockDValues = new object();

        /// <summary>
        /// 缓存队列
        /// </summary>
        internal DValueList DValues { get; set; } = new DValueList();

        #endregion
        #region 构造函数
        /// <summary>
        /// Does no work. ConnectionString is built only by Init, so unless ConnectionString is
        /// assigned directly, the server, login and DbName properties must be set and Init called
        /// before any other member is used.
        /// </summary>
        public DBSqlServer() {
        }
        #endregion
        #region 初始化

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public bool Init() {
            //数据库连接串
            ConnectionString = string.Format("Server={0};Database={1};User ID={2};Password={3}", ServerName, DatabaseName, UserName, Password);

            // The connection opens against DatabaseName from the connection string, and the CREATE
            // DATABASE check runs there. Any exception here makes Init return false before the
            // background loop starts, so entries queued later through the cache methods would stay
            // in DValues unwritten.
            try {
                //连接数据库
                using (var cn = new SqlConnection(ConnectionString)) {
                    using (var cmd = cn.CreateCommand()) {
                        cn.Open();
                        //创建数据库
                        cmd.CommandText = "IF NOT EXISTS (SELECT * FROM sys.databases WHERE name = @name) BEGIN  DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC(@sql);END;";
                        // The name is passed as a parameter and wrapped with QUOTENAME inside
                        // dynamic SQL, because CREATE DATABASE cannot take a variable as its name
                        // directly.
                        cmd.Parameters.AddWithValue("@name", DbName);
                        cmd.ExecuteNonQuery();
                        // Switching to DbName confirms the new or existing database can be used; a
                        // failure throws into the catch and Init returns false.
                        cn.ChangeDatabase(DbName);
                    }
                }
            } catch {
                return false;
            }


            // The token given to Task.Run only matters if it is cancelled before the task starts.
            // The loop itself stops only through breakFlag, which it checks after each pass and
            // its 500 ms wait.
            cancellationTokenSource = new CancellationTokenSource();
            Task.Run(async () => {
                // removes collects the queue entries written in the current pass. It is cleared at
                // the start of each pass and again when a pass throws, so failed entries and
                // entries the pass did not reach stay queued and are retried next time.
                List<DValueCollection> removes = new List<DValueCollection>();
                while (true) {
                    removes.Clear();
                    try {
                    // Each pass opens a fresh connection and one transaction shared by every
                    // queued write of that pass. If opening the connection or switching database
                    // fails, the catch empties removes and the whole queue is kept.
                    using (var cn = new SqlConnection(ConnectionString)) {
                        cn.Open();
                        cn.ChangeDatabase(DbName);
                        using var transaction = cn.BeginTransaction();
                        List<IGrouping<string, DValueCollection>> groups;
                        // The queue is snapshotted and grouped by Table under the lock, because
                        // GroupBy buffers its source. Entries enqueued during the pass wait for
                        // the next pass, and the database work runs outside the lock.
                        lock (lockDValues) {
                            groups = DValues.GroupBy(x => x.Table).ToList();
                        }
                        foreach (var group in groups) {
                            // Within one table, all queued inserts run before all queued updates,
                            // whatever order they were enqueued in. Entries whose Operator is
                            // neither Insert nor Update are neither written nor removed.
                            List<DValueCollection> inserts = group.Where(x => x.Operator == DValueCollection.OperatorEnum.Insert).ToList();
                            List<DValueCollection> updates = group.Where(x => x.Operator == DValueCollection.OperatorEnum.Update).ToList();
                            // Each entry goes through its own call with a one-item list. The
                            // returned flag therefore tells whether that single entry succeeded,
                            // and only successful entries are added to removes.
                            foreach (var item in inserts) {
                                if (await InsertManyInternal(cn, transaction, group.Key, l => l.Add(item)))
                                    removes.Add(item);
                            }
                            foreach (var item in updates) {
                                if (await UpdateManyInternal(cn, transaction, group.Key, l => l.Add(item)))
                                    removes.Add(item);
                            }
                        }
                        // One commit covers every statement of the pass. If it throws, the catch
                        // empties removes, so nothing is dequeued and all entries are retried,
                        // including those whose statements had reported success.
                        await transaction.CommitAsync();
                    }
                    } catch {
                        removes.Clear();
                    }
                    // Only the entries listed in removes are taken out; anything enqueued while
                    // the pass ran stays in the queue for the next pass.
                    lock (lockDValues) {
                        foreach (var item in removes) {
                            DValues.Remove(item);
                        }
                    }
                    // Queued data is written in passes spaced by this 500 ms wait plus the run
                    // time of the pass itself.
                    await Task.Delay(500);
                    if (breakFlag) {
                        break;
                    }
                }
            }, cancellationTokenSource.Token).ContinueWith((task) => {
            }, TaskContinuationOptions.LongRunning);
            // True means the database was reachable and the loop has started. After this point the
            // cache methods only report that an entry was queued, not that it was written.
            return true;
        }

        #endregion

        #region SQL

        /// <summary>
        /// 执行非查询语句
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public object ExecuteNonQuery(string query) {
            // Returns the affected-row count as a boxed int; SqlCommand reports -1 for statements
            // other than INSERT, UPDATE and DELETE. Any failure, whether connecting, switching
            // database or executing, yields null instead.
            try {
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var cmd = cn.CreateCommand()) {
                        cmd.CommandText = query;
                        return cmd.ExecuteNonQuery();
                    }
                }
            } catch { }

            return null;
        }

        /// <summary>
        /// 表信息
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <returns></returns>
        public List<(int, string nama, string tipe)> TableInfo(string tbl) {
            // An empty name gives null. Connection, query and schema failures also give null, so
            // callers cannot tell these cases apart.
            if (string.IsNullOrEmpty(tbl)) return null;

            //存储库
            List<(int Index, string FieldName, string FieldTypeDescribe)> list = new List<(int Index, string FieldName, string FieldTypeDescribe)>();
            DataTable dt = new DataTable();
            try {
                QueryResult rst = null;
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var cmd = cn.CreateCommand()) {
                        // A plain select is executed only so the reader can describe its result.
                        // GetSchemaTable then yields one row per result column, in column order,
                        // with ColumnName and DataType among its columns.
                        cmd.CommandText = string.Format("select * from {0}", tbl);
                        try {
                            SqlDataReader rd = cmd.ExecuteReader();
                            dt = rd.GetSchemaTable();
                        } catch (Exception) {
                            return null;
                        }
                    }
                }
            } catch (Exception) {
                return null;
            }
            // index is the zero-based column position. For example, a table with columns Id and
            // Name gives entries numbered 0 and 1.
            int index = 0;
            foreach (DataRow row in dt.Rows) {
                int _index = index;
                string _name = row[dt.Columns["ColumnName"]].To<string>();
                string _desc = "";
                // The column's CLR type is described through DBMySql's conversion helpers, not the
                // SqlServer ones further down in this class, so the third tuple item follows
                // DBMySql's mapping. A column without a Type keeps an empty description.
                if (row[dt.Columns["DataType"]] != null && row[dt.Columns["DataType"]] is Type t) {
                    var sqlType = DBMySql.CsharpType2SqlType(t);
                    _desc = DBMySql.SqlType2SqlTypeString(sqlType);
                }

                list.Add((_index, _name, _desc));

                index++;
            }

            // The tuple element names differ between the local list and the declared return type.
            // Only positions matter for tuple conversion, so the list is returned as it is.
            return list;
        }

        /// <summary>
        /// 查询表是否存在
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <returns></returns>
        public bool TableExists(string tbl) {
            // Looks the name up in INFORMATION_SCHEMA.TABLES, matching TABLE_NAME in any schema of
            // DbName. That view lists views as well as base tables, so a view with this name also
            // gives true.
            if (string.IsNullOrEmpty(tbl)) return false;

            try {
                QueryResult rst = null;
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var cmd = cn.CreateCommand()) {
                        cmd.CommandText = "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tbl";
                        cmd.Parameters.AddWithValue("@tbl", tbl);
                        SqlDataReader rd = null;

                        try {
                            rd = cmd.ExecuteReader();
                            // No rows means no match. Otherwise the rows are read into a
                            // QueryResult only so they can be counted, and a count of one or more
                            // gives true.
                            if (!rd.HasRows) {
                                rd.Close();
                                return false;
                            }
                            rst = new QueryResult();

                            while (rd.Read()) {
                                DValueCollection r = new DValueCollection();
                                for (int i = 0; i < rd.FieldCount; i++) {
                                    r[rd.GetName(i)] = rd.GetValue(i);
                                }

                                rst.Add(r);
                            }

                            if (rst.Count >= 1) {
                                rd.Close();
                                return true;
                            }
                            rd.Close();
                        } catch (Exception) {
                            rd.Close();
                            return false;
                        }
                    }
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 建表
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="createStr">建表字段语句</param>
        /// <returns></returns>
        public bool CreateTable(string tbl, string createStr) {
            // createStr is placed verbatim inside the parentheses, so it must be a complete T-SQL
            // column list such as "Id int primary key, Name nvarchar(50)". Creation is skipped
            // when sysobjects already lists the name as a user table, which is xtype 'U'.
            try {
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var cmd = cn.CreateCommand()) {
                        cmd.CommandText = string.Format("IF NOT EXISTS (SELECT * FROM sysobjects WHERE name=@tbl and xtype='U')    CREATE TABLE {0} (        {1}    )", tbl, createStr);
                        cmd.Parameters.AddWithValue("@tbl", tbl);
                        int nr = cmd.ExecuteNonQuery();
                        // The result depends on the count that ExecuteNonQuery returns being
                        // non-zero; a zero count or any exception gives false.
                        if (nr != 0) return true;
                    }
                }
            } catch { }
            return false;
        }

        /// <summary>
        /// 查询记录数
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="where">条件-SQL字符串</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        public int QueryCount(string tbl, string where, params object[] para) {
            // WhereToParameters rewrites the caller's condition using para. If it throws, the
            // count is reported as 0, the same value that an empty table or a failed query gives.
            string strQuery = "";
            string strWhere = "";
            if (!string.IsNullOrEmpty(where)) {
                try {
                    strWhere = DDatabaseHelper.WhereToParameters(where, para);
                } catch {
                    return 0;
                }
            }
            // The keyword check is case-sensitive. A rewritten condition that contains lowercase
            // "where" is appended as it is; otherwise "where" is added in front. For example, "age
            // > 3" gives "select COUNT(*) from T where age > 3", and "where age > 3" gives the
            // same statement.
            if (strWhere != "" && strWhere.IndexOf("where") == -1)
                strQuery = string.Format("select COUNT(*) from {0} where {1}", tbl, strWhere);
            else if (strWhere != "" && strWhere.IndexOf("where") != -1)
                strQuery = string.Format("select COUNT(*) from {0} {1}", tbl, strWhere);
            else
                strQuery = string.Format("select COUNT(*) from {0}", tbl);

            try {
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var cmd = cn.CreateCommand()) {
                        cmd.CommandText = strQuery;
                        cmd.AddWhereParameters(para);
                        // COUNT(*) comes back as a single scalar and is parsed from its text form.
                        // A null scalar or a parse failure is caught like any other error and
                        // gives 0.
                        return int.Parse(cmd.ExecuteScalar().ToString());
                    }
                }
            } catch { }
            return 0;
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="str">SQL字符串</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        public QueryResult QueryLow(string str, params object[] para) {
            // Without parameters, str runs unchanged. With parameters, it is rewritten first, and
            // a rewrite that throws or returns an empty string gives null.
            if (string.IsNullOrEmpty(str)) return null;

            string strQuery = "";
            if (para != null && para.Length > 0) {
                try {
                    strQuery = DDatabaseHelper.WhereToParameters(str, para);
                } catch {
                    return null;
                }

                if (string.IsNullOrEmpty(strQuery)) return null;
            } else
                strQuery = str;

            QueryResult rst = null;
            // Opening the connection and switching to DbName sit outside the try. Connection
            // failures therefore reach the caller as exceptions, rather than as the null that
            // other failures give.
            using (var cn = new SqlConnection(ConnectionString)) {
                cn.Open();
                cn.ChangeDatabase(DbName);
                using (var cmd = cn.CreateCommand()) {
                    cmd.CommandText = strQuery;
                    cmd.AddWhereParameters(para);
                    SqlDataReader rd = null;

                    try {
                        rd = cmd.ExecuteReader();
                        // A statement that returns no result set, such as an UPDATE, reports
                        // FieldCount 0 and gives null. A SELECT that matches nothing gives an
                        // empty QueryResult instead.
                        if (rd.FieldCount == 0) {
                            rd.Close();
                            return null;
                        }
                        rst = new QueryResult();

                        while (rd.Read()) {
                            // Each row becomes a DValueCollection keyed by column name, filled in
                            // reader column order.
                            DValueCollection r = new DValueCollection();
                            for (int i = 0; i < rd.FieldCount; i++) {
                                r[rd.GetName(i)] = rd.GetValue(i);
                            }

                            rst.Add(r);
                        }
                        rd.Close();
                    } catch (Exception) {
                        rd?.Close();
                        return null;
                    }
                }
            }
            return rst;
        }

        /// <summary>
        /// 查询记录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="whereStr">where</param>
        /// <param name="orderStr">order</param>
        /// <param name="limitStr">limit</param>
        /// <returns></returns>
        public QueryResult Query(string tableName, string whereStr, string orderStr, string limitStr) {
            // The four fragments are joined with spaces as given, so each must carry its own
            // keyword. For example, ("T", "where id > 5", "order by id", "") runs "select * from T
            // where id > 5 order by id ". SQL Server has no LIMIT clause, so limitStr must be text
            // it accepts in that position, such as an OFFSET/FETCH clause, or be empty.
            if (string.IsNullOrEmpty(tableName)) return null;

            QueryResult rst = null;

            using (var cn = new SqlConnection(ConnectionString)) {
                SqlDataReader rd = null;
                try {
                    cn?.Open();
                    cn.ChangeDatabase(DbName);

                    using (var cmd = cn.CreateCommand()) {
                        cmd.CommandText = string.Format("select * from {0} {1} {2} {3}", tableName, whereStr, orderStr, limitStr);

                        rd = cmd.ExecuteReader();
                        // Unlike QueryLow, the whole body here sits inside the try, so a failure
                        // to open the connection also gives null. A statement without a result set
                        // gives null, and a select matching nothing gives an empty QueryResult.
                        if (rd.FieldCount == 0) {
                            rd.Close();
                            return null;
                        }
                        rst = new QueryResult();

                        while (rd.Read()) {
                            DValueCollection r = new DValueCollection();
                            for (int i = 0; i < rd.FieldCount; i++) {
                                r[rd.GetName(i)] = rd.GetValue(i);
                            }

                            rst.Add(r);
                        }
                        rd.Close();
                    }
                } catch (Exception) {
                    rd?.Close();
                    return null;
                }
            }
            return rst;
        }


        /// <summary>
        /// 更新记录
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="action">更新字段委托</param>
        /// <param name="where">where</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        public bool Update(string tbl, Action<DValueCollection> action, string where, params object[] para) {
            // Returns false for an empty table name or a missing action, before anything touches
            // the database.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            string strWhere = "";
            // An empty where leaves strWhere empty, and the update then applies to every row of
            // the table.
            if (!string.IsNullOrEmpty(where)) {
                try {
                    strWhere = DDatabaseHelper.WhereToParameters(where, para);
                } catch {
                    return false;
                }
            }

            // The action fills the column values. If it adds none, the SET list below is empty,
            // the statement fails and false is returned.
            DValueCollection insertFields = new DValueCollection();
            action(insertFields);

            try {
                // fieldsConfig is the table's field description from DDatabaseHelper. ObjToString
                // and AutoAddQuotation use it to turn each value into the text embedded in the
                // statement.
                IList<IDField> fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var transaction = cn.BeginTransaction()) {
                        List<string> temp = new List<string>();
                        foreach (var val in insertFields) {
                            // Each field becomes "Name = value", with the value text produced by
                            // the two helpers. For example, fields Age and City give "Age = <Age
                            // text>,City = <City text>".
                            temp.Add(string.Format("{0} = {1}", val.Name
                                , DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(val, fieldsConfig), fieldsConfig, val)));
                        }
                        string fieldSet = string.Join(",", temp);

                        using (var cmd = cn.CreateCommand()) {
                            cmd.Transaction = transaction;
                            if (strWhere != "") cmd.CommandText = string.Format("update {0} set {1} where {2}", tbl, fieldSet, strWhere);
                            else cmd.CommandText = string.Format("update {0} set {1}", tbl, fieldSet);
                            // Only para from the where condition is bound to the command; the SET
                            // values are already part of the command text.
                            cmd.AddWhereParameters(para);
                            cmd.ExecuteNonQuery();
                        }
                        // The single statement is committed on success. The method returns true
                        // even when no row matched the condition.
                        transaction.Commit();
                    }
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 插入记录
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="action">更新字段委托</param>
        /// <returns></returns>
        public bool Insert(string tbl, Action<DValueCollection> action) {
            // Same guard as Update: an empty table name or a null action gives false without
            // connecting.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            DValueCollection insertFields = new DValueCollection();
            action(insertFields);

            try {
                IList<IDField> fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var transaction = cn.BeginTransaction()) {
                        // Names and values come from the same collection in the same order, so the
                        // column list and the value list line up position by position.
                        string fieldsStr = string.Join(",", insertFields.Select(x => x.Name));
                        string valuesStr = string.Join(",", insertFields.Select(x => x != null ? DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x) : null));

                        using (var cmd = cn.CreateCommand()) {
                            cmd.Transaction = transaction;
                            if (fieldsStr != "" && valuesStr != "") cmd.CommandText = string.Format("insert into {0} ({1}) values ({2})", tbl, fieldsStr, valuesStr);
                            else cmd.CommandText = string.Format("insert into {0} () values()", tbl);
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            } catch (Exception) {
                return false;
            }
            // True means the insert ran and was committed. Any exception, including one from
            // GetFields, gives false.
            return true;
        }


        /// <summary>
        /// 插入Cache队列Insert操作
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="action">操作委托</param>
        /// <returns></returns>
        public bool InsertCache(string tbl, Action<DValueCollection> action) {
            // Nothing is written here. The filled collection is tagged with the table and queued
            // for the background loop, so true only means the entry was queued. If Init never
            // started the loop, the entry stays in DValues.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            DValueCollection inserts = new DValueCollection();
            action(inserts);

            if (inserts == null) return false;

            // The loop groups entries by Table, so the table must be set before the entry becomes
            // visible to the loop. That is why it comes before the locked Add.
            inserts.Table = tbl;

            lock (lockDValues) {
                DValues.Add(inserts);
            }

            return true;
        }


        /// <summary>
        /// 插入Cache队列Update操作
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="action">操作委托</param>
        /// <param name="where">where</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        public bool UpdateCache(string tbl, Action<DValueCollection> action, string where, params object[] para) {
            // The where condition is rewritten now, so a bad condition fails here with false
            // rather than later inside the loop.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            string strWhere = "";
            if (!string.IsNullOrEmpty(where)) {
                try {
                    strWhere = DDatabaseHelper.WhereToParameters(where, para);
                } catch {
                    return false;
                }
            }

            DValueCollection updates = new DValueCollection();
            // Operator, WhereString and WherePara are set before the action runs. The loop uses
            // them to route the entry to UpdateManyInternal and to rebuild its WHERE clause and
            // parameters later.
            updates.Operator = DValueCollection.OperatorEnum.Update;
            updates.WhereString = strWhere;
            updates.WherePara = para;
            action(updates);

            if (updates == null) return false;

            updates.Table = tbl;

            lock (lockDValues) {
                DValues.Add(updates);
            }

            return true;
        }



        /// <summary>
        /// 插入记录到Cache队列
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="action">更新字段委托</param>
        /// <returns></returns>
        public bool InsertCache(string tbl, Action<DValueList> action) {
            // An empty list gives false and queues nothing. Otherwise every item is tagged with
            // the table, and all items are added in one locked step, so a loop pass sees either
            // none of them or all of them.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            DValueList inserts = new DValueList();
            action(inserts);

            if (inserts == null || inserts.Count == 0) return false;

            lock (lockDValues) {
                foreach (var item in inserts) {
                    item.Table = tbl;
                    DValues.Add(item);
                }
            }

            return true;
        }


        /// <summary>
        /// 内层插入方法
        /// </summary>
        /// <param name="cn">外层链接</param>
        /// <param name="transaction">事务</param>
        /// <param name="tbl">表名</param>
        /// <param name="action">更新字段委托</param>
        /// <returns></returns>
        public async Task<bool> InsertManyInternalEx(object cn, object transaction, string tbl, Action<DValueList> action) {
            // The untyped arguments are cast with as, so an object of another type arrives in
            // InsertManyInternal as null.
            return await InsertManyInternal((cn as SqlConnection), (transaction as SqlTransaction), tbl, action);
        }

        /// <summary>
        /// 内层插入方法
        /// </summary>
        /// <param name="cn">外层链接</param>
        /// <param name="transaction">事务</param>
        /// <param name="tbl">表名</param>
        /// <param name="action">更新字段委托</param>
        /// <returns></returns>
        internal async Task<bool> InsertManyInternal(SqlConnection cn, SqlTransaction transaction, string tbl, Action<DValueList> action) {
            // Runs on the caller's connection and transaction and never opens, commits or rolls
            // back anything; the caller owns both. One INSERT runs per collection, in list order.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            DValueList insertses = new DValueList();
            action(insertses);
            // The first failing statement ends the loop with false. Statements that already ran
            // remain in the caller's transaction, and the caller decides whether they are
            // committed.
            try {
                IList<IDField> fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                foreach (var valuelist in insertses) {
                    string fieldsStr = string.Join(",", valuelist.Select(x => x.Name));
                    string valuesStr = string.Join(",", valuelist.Select(x => x != null ? DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x) : null));

                    using (var cmdTmp = cn.CreateCommand()) {
                        cmdTmp.CommandText = string.Format("insert into {0} ({1}) values ({2})", tbl, fieldsStr, valuesStr);
                        cmdTmp.Transaction = transaction;
                        await cmdTmp.ExecuteNonQueryAsync();
                    }
                }
            } catch (Exception) {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 内层更新方法
        /// </summary>
        /// <param name="cn">外层连接</param>
        /// <param name="transaction">事务</param>
        /// <param name="tbl">表名</param>
        /// <param name="action">更新字段委托</param>
        /// <returns></returns>
        internal async Task<bool> UpdateManyInternal(SqlConnection cn, SqlTransaction transaction, string tbl, Action<DValueList> action) {
            // Like InsertManyInternal, this works inside the caller's transaction. Each collection
            // carries its own WhereString and WherePara, which UpdateCache sets.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            DValueList updateses = new DValueList();
            action(updateses);
            try {
                IList<IDField> fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                foreach (var vals in updateses) {
                    List<string> temp = new List<string>();
                    foreach (var item in vals) {
                        temp.Add(string.Format("{0} = {1}", item.Name
                            , DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(item, fieldsConfig), fieldsConfig, item)));
                    }
                    string fieldSet = string.Join(",", temp);

                    using (var cmdTmp = cn.CreateCommand()) {
                        // An empty WhereString updates every row of the table.
                        if (vals.WhereString != "") cmdTmp.CommandText = string.Format("update {0} set {1} where {2}", tbl, fieldSet, vals.WhereString);
                        else cmdTmp.CommandText = string.Format("update {0} set {1}", tbl, fieldSet);
                        // Each command binds only its own entry's parameters, so entries with
                        // different conditions do not share values.
                        cmdTmp.AddWhereParameters(vals.WherePara);
                        cmdTmp.Transaction = transaction;
                        await cmdTmp.ExecuteNonQueryAsync();
                    }
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }



        /// <summary>
        /// 批量插入记录
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="action">更新字段委托</param>
        /// <returns></returns>
        public bool InsertMany(string tbl, Action<DValueList> action) {
            // All rows go through one connection and one transaction. A failure on any row throws
            // before Commit, and disposing the uncommitted transaction rolls back the rows already
            // inserted, so the call is all or nothing.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            DValueList insertses = new DValueList();
            action(insertses);

            try {
                IList<IDField> fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var transaction = cn.BeginTransaction()) {
                        foreach (var valuelist in insertses) {
                            string fieldsStr = string.Join(",", valuelist.Select(x => x.Name));
                            string valuesStr = string.Join(",", valuelist.Select(x => x != null ? DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x) : null));

                            using (var cmdTmp = cn.CreateCommand()) {
                                cmdTmp.Transaction = transaction;
                                cmdTmp.CommandText = string.Format("insert into {0} ({1}) values ({2})", tbl, fieldsStr, valuesStr);
                                int nr = cmdTmp.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// 不存在插入，存在则作更新操作
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool InsertUpdate(string tbl, Action<DValueCollection> action) {
            // Emulates insert-or-update in one statement. The existing row is found by the fields
            // that fieldsConfig marks as primary key or unique.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            DValueCollection vals = new DValueCollection();
            action(vals);
            try {
                IList<IDField> fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var transaction = cn.BeginTransaction()) {
                        string fieldTmp = string.Join(",", vals.Select(x => x.Name));
                        string valueTmp = string.Join(",", vals.Select(x => x != null ? DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x) : null));
                        List<string> temp = new List<string>();
                        List<string> keys = new List<string>();
                        // Fields marked PRIMARY_KEY or UNIQUE become match conditions in keys; all
                        // other fields go to temp as SET assignments. A null fieldsConfig sends
                        // every field to temp.
                        foreach (var val in vals) {
                            (fieldsConfig?.Any(f => f.FieldName == val.Name && (f.PRIMARY_KEY || f.UNIQUE)) == true ? keys : temp).Add(string.Format("{0} = {1}", val.Name
                                , DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(val, fieldsConfig), fieldsConfig, val)));
                        }
                        string fieldSet = string.Join(",", temp);
                        // Key conditions are joined with or, so a row matching any one key counts
                        // as existing. With no key fields, the condition is 1 = 0, the existence
                        // test is always false, and the row is always inserted.
                        string keyWhere = keys.Count > 0 ? string.Join(" or ", keys) : "1 = 0";

                        // For example, Id as primary key plus Name gives "if not exists (select 1
                        // from T where Id = <id>) insert into T (Id,Name) values (<id>,<name>)
                        // else update T set Name = <name> where Id = <id>". When every field is a
                        // key, fieldSet is empty, the else part is dropped and an existing row is
                        // left unchanged.
                        using (var cmd = cn.CreateCommand()) {
                            cmd.Transaction = transaction;
                            //SQL Server没有on duplicate key：按表中主键或唯一字段的值找行，没有则插入，有则更新其余字段
                            cmd.CommandText = string.Format("if not exists (select 1 from {0} where {4}) insert into {0} ({1}) values ({2})" + (fieldSet != "" ? " else update {0} set {3} where {4}" : ""), tbl, fieldTmp, valueTmp, fieldSet, keyWhere);
                            int nr = cmd.ExecuteNonQuery();
                            // Both paths commit and return true, so the result does not show
                            // whether a row was inserted, updated or left untouched. Only an
                            // exception gives false.
                            if (nr > 0) {
                                transaction.Commit();
                                return true;
                            }
                        }
                        transaction.Commit();
                    }
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// 不存在插入，存在则作更新操作
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <param name="where">where</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        public bool InsertUpdate(string tbl, Action<DValueCollection> action, string where, params object[] para) {
            // Unlike the key-based overload, the caller's condition decides whether the row
            // exists. An empty condition, or one that cannot be rewritten, gives false and nothing
            // is written.
            if (string.IsNullOrEmpty(tbl) || action == null) return false;

            DValueCollection insertses = new DValueCollection();
            action(insertses);

            string strWhere = "";
            try {
                strWhere = DDatabaseHelper.WhereToParameters(where, para);
            } catch {
                return false;
            }

            if (string.IsNullOrEmpty(strWhere)) return false;

            try {
                IList<IDField> fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var transaction = cn.BeginTransaction()) {
                        using (var cmd = cn.CreateCommand()) {
                            cmd.Transaction = transaction;
                            //1.查询符合条件的记录是否存在，这里使用top 1，是为了提高查询速度，这里只需查是否存在即可
                            cmd.CommandText = string.Format("select top 1 * from {0} where {1}", tbl, strWhere);
                            // The parameters stay attached to cmd, so the later update can reuse
                            // them for the same condition without binding them again.
                            cmd.AddWhereParameters(para);
                            SqlDataReader rd = null;
                            try {
                                rd = cmd.ExecuteReader();
                                // The reader must be closed before the same connection runs
                                // another command. Without multiple active result sets, a
                                // connection allows only one open reader, hence the Close before
                                // the insert or the update.
                                if (!rd.HasRows) {
                                    rd.Close();
                                    //2.执行插入方法
                                    string fieldsStr = string.Join(",", insertses.Select(x => x.Name));
                                    string valuesStr = string.Join(",", insertses.Select(x => x != null ? DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x) : null));

                                    cmd.CommandText = string.Format("insert into {0} ({1}) values ({2})", tbl, fieldsStr, valuesStr);
                                    cmd.ExecuteNonQuery();
                                } else {
                                    rd.Close();
                                    //2.执行更新方法
                                    List<string> temp = new List<string>();
                                    foreach (var val in insertses) {
                                        temp.Add(string.Format("{0} = {1}", val.Name
                                            , DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(val, fieldsConfig), fieldsConfig, val)));
                                    }
                                    string fieldSet = string.Join(",", temp);

                                    cmd.CommandText = string.Format("update {0} set {1} where {2}", tbl, fieldSet, strWhere);
                                    cmd.ExecuteNonQuery();
                                }
                                rd.Close();
                            } catch (Exception) {
                                rd?.Close();
                                return false;
                            }
                        }
                        // The existence check and the write share one transaction and are
                        // committed together.
                        transaction.Commit();
                    }
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除表
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <returns></returns>
        public bool DeleteTable(string tbl) {
            // Drops the table only when sysobjects lists it as a user table. A missing table still
            // gives true; only an exception gives false.
            if (string.IsNullOrEmpty(tbl)) return false;

            try {
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var transaction = cn.BeginTransaction()) {
                        using (var cmd = cn.CreateCommand()) {
                            cmd.Transaction = transaction;
                            cmd.CommandText = string.Format("IF EXISTS (SELECT * FROM sysobjects WHERE name=@tbl and xtype='U')    DROP TABLE {0}", tbl);
                            cmd.Parameters.AddWithValue("@tbl", tbl);
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            } catch (Exception) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="tbl">表名</param>
        /// <param name="where">where</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        public bool Delete(string tbl, string where, params object[] para) {
            // An empty or null where leaves strWhere empty, which deletes every row of the table.
            // The result is true whether or not any rows were removed.
            if (string.IsNullOrEmpty(tbl)) return false;

            string strWhere = "";
            if (!string.IsNullOrEmpty(where)) {
                try {
                    strWhere = DDatabaseHelper.WhereToParameters(where, para);
                } catch {
                    return false;
                }
            }

            try {
                using (var cn = new SqlConnection(ConnectionString)) {
                    cn.Open();
                    cn.ChangeDatabase(DbName);
                    using (var transaction = cn.BeginTransaction()) {
                        using (var cmd = cn.CreateCommand()) {
                            cmd.Transaction = transaction;
                            if (strWhere != "") cmd.CommandText = string.Format("delete from {0} where {1}", tbl, strWhere);
                            else cmd.CommandText = string.Format("delete from {0}", tbl);
                            cmd.AddWhereParameters(para);
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            } catch (Exception) {
                return false;
            }

            return true;
        }
        #endregion

        #region 释放

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose() {
            // Only breakFlag stops the loop: it finishes its current pass and 500 ms wait, then
            // exits. Cancel affects the task only if it has not started yet. Entries left in
            // DValues after the loop exits are not written.
            breakFlag = true;
            cancellationTokenSource?.Cancel();
        }
        #endregion

        #region 辅助转换

        /// <summary>
        /// 将Sql字段类型转换为C#字段类型
        /// </summary>
        /// <param name="sqlType">数据库字段类型</param>
        /// <returns></returns>
        public static Type SqlType2CsharpType(SqlDbType sqlType) {
            // Maps each listed SqlDbType to the CLR type its values are handled as. Binary, image,
            // timestamp, udt, uniqueidentifier, varbinary, sql_variant and xml all map to object.
            switch (sqlType) {
                // 64位整数
                case SqlDbType.BigInt:
                    return typeof(Int64);    // bigint
                // 二进制数据（最大长度8000 B）
                case SqlDbType.Binary:
                    return typeof(object);   // binary
                // 布尔值
                case SqlDbType.Bit:
                    return typeof(Boolean);  // bit
                // 字符串（最大长度8000 B）
                case SqlDbType.Char:
                    return typeof(String);   // char
                // 日期时间
                case SqlDbType.DateTime:
                    return typeof(DateTime); // datetime
                case SqlDbType.Decimal:
                    return typeof(Decimal);  // decimal numeric
                case SqlDbType.Float:
                    return typeof(Double);   // float
                // 二进制图像数据（最大长度2147483647 B）
                case SqlDbType.Image:
                    return typeof(object);   // image
                // 32位整数
                case SqlDbType.Int:
                    return typeof(Int32);    // int
                // 货币
                case SqlDbType.Money:
                    return typeof(Decimal);  // money
                // 可变字符串（最大长度1073741823 B）
                case SqlDbType.NChar:
                    return typeof(String);   // nchar
                case SqlDbType.NText:
                    return typeof(String);   // ntext
                case SqlDbType.NVarChar:
                    return typeof(String);   // nvarchar ntext
                case SqlDbType.Real:
                    return typeof(Single);   // real
                case SqlDbType.SmallDateTime:
                    return typeof(DateTime); // smalldatetime
                case SqlDbType.SmallInt:
                    return typeof(Int16);    // smallint
                case SqlDbType.SmallMoney:
                    return typeof(Decimal);  // smallmoney
                // 可变字符串（最大长度2147483647 B）
                case SqlDbType.Text:
                    return typeof(String);   // text
                // 最终导致行更新的自动生成的时间戳
                case SqlDbType.Timestamp:
                    return typeof(object);   // timestamp
                // 8位无符号整数
                case SqlDbType.TinyInt:
                    return typeof(Byte);     // tinyint
                // .NET Framework类型（尚无相应的SQL Server类型）
                case SqlDbType.Udt:
                    return typeof(object);   // udt
                // 全局标识符
                case SqlDbType.UniqueIdentifier:
                    return typeof(object);   // uniqueidentifier
                // 二进制数据（最大长度8000 B）
                case SqlDbType.VarBinary:
                    return typeof(object);   // varbinary
                // 可变字符串（最大长度8000 B）
                case SqlDbType.VarChar:
                    return typeof(String);   // varchar
                // 代表除text、ntext和timestamp外任何SQL Server值的特殊数据类型
                case SqlDbType.Variant:
                    return typeof(object);   // sql_variant
                // 可以存储XML文件或片段的特殊数据类型
                case SqlDbType.Xml:
                    return typeof(object);   // xml

                    //参考 http://msdn.microsoft.com/zh-cn/library/system.data.sqldbtype.aspx
            }

            // Reached only for SqlDbType values without a case, such as SqlDbType.Date. Every
            // value the name mapping below can yield has a case above.
            return null;
        }

        /// <summary>
        /// 将C#字段类型转换为Sql字段类型
        /// </summary>
        /// <param name="csharpType">C#类型</param>
        /// <returns></returns>
        public static SqlDbType CsharpType2SqlType(Type csharpType) {
            // Not the inverse of SqlType2CsharpType: String maps to Text and Double maps to Real,
            // so Float goes to Double and then to Real. Any type not matched here, such as Guid,
            // falls back to Text.
            if (csharpType == typeof(Int64)) return SqlDbType.BigInt;
            if (csharpType == typeof(Boolean)) return SqlDbType.Bit;
            if (csharpType == typeof(String)) return SqlDbType.Text;
            if (csharpType == typeof(DateTime)) return SqlDbType.DateTime;
            if (csharpType == typeof(Decimal)) return SqlDbType.Decimal;
            if (csharpType == typeof(Single)) return SqlDbType.Real;
            if (csharpType == typeof(Double)) return SqlDbType.Real;
            if (csharpType == typeof(Int32)) return SqlDbType.Int;
            if (csharpType == typeof(Int16)) return SqlDbType.SmallInt;
            if (csharpType == typeof(Byte)) return SqlDbType.TinyInt;
            if (csharpType == typeof(object)) return SqlDbType.SmallInt;

            return SqlDbType.Text;
        }
        #endregion

        #region 辅助插值

        /// <summary>
        /// SqlServer数据库字段类型映射Map
        /// </summary>
        private static Dictionary<string, SqlDbType> SqlTypeString2SqlTypeMapping { get; set; } = new Dictionary<string, SqlDbType>() {
            { "int",SqlDbType.Int },
            { "varchar",SqlDbType.VarChar },
            { "bit",SqlDbType.Bit },
            { "datetime",SqlDbType.DateTime },
            { "decimal",SqlDbType.Decimal },
            { "float",SqlDbType.Float },
            { "image",SqlDbType.Image },
            { "money",SqlDbType.Money },
            { "ntext",SqlDbType.NText },
            { "nvarchar",SqlDbType.NVarChar },
            { "smalldatetime",SqlDbType.SmallDateTime },
            { "smallint",SqlDbType.SmallInt },
            { "text",SqlDbType.Text },
            { "bigint",SqlDbType.BigInt },
            { "binary",SqlDbType.Binary },
            { "char",SqlDbType.Char },
            { "nchar",SqlDbType.NChar },
            { "numeric",SqlDbType.Decimal },
            { "real",SqlDbType.Real },
            { "smallmoney",SqlDbType.SmallMoney },
            { "sql_variant",SqlDbType.Variant },
            { "timestamp",SqlDbType.Timestamp },
            { "tinyint",SqlDbType.TinyInt },
            { "uniqueidentifier",SqlDbType.UniqueIdentifier },
            { "varbinary",SqlDbType.VarBinary },
            { "xml",SqlDbType.Xml }
        };


        /// <summary>
        /// 将Sql字段类型描述转换为Sql字段类型
        /// </summary>
        /// <param name="sqlTypeString">Sql字段类型描述</param>
        /// <returns></returns>
        public static SqlDbType SqlTypeString2SqlType(string sqlTypeString) {
            // The lookup is exact and case-sensitive, so "int" gives Int while "INT" or "int(11)"
            // fall back to Text. A null argument makes ContainsKey throw.
            if (SqlTypeString2SqlTypeMapping.ContainsKey(sqlTypeString)) return SqlTypeString2SqlTypeMapping[sqlTypeString];

            return SqlDbType.Text;
        }


        /// <summary>
        /// 将Sql字段类型转换为Sql字段类型描述
        /// </summary>
        /// <param name="dbType">Sql字段类型</param>
        /// <returns></returns>
        public static string SqlType2SqlTypeString(SqlDbType? dbType) {
            // A null type and any type missing from the mapping, such as SqlDbType.Date, both give
            // "text".
            if (dbType == null)
                return "text";

            // Reverse lookup: the first mapping entry whose value equals dbType supplies the name.
            // Decimal has two entries, decimal and numeric.
            if (SqlTypeString2SqlTypeMapping.Where(x => x.Value == dbType).Any()) {
                return SqlTypeString2SqlTypeMapping.Where(x => x.Value == dbType).FirstOrDefault().Key;
            }

            return "text";
        }


        /// <summary>
        /// 将Sql字段类型描述转换为C#字段类型
        /// </summary>
        /// <param name="sqlTypeString">Sql字段类型描述</param>
        /// <returns></returns>
        public static Type SqlTypeString2CsharpType(string sqlTypeString) {
            // An unknown name passes through Text, so it comes back as String.
            SqlDbType _s = SqlTypeString2SqlType(sqlTypeString);

            return SqlType2CsharpType(_s);
        }

        /// <summary>
        /// 将Sql字段类型描述转换为C#字段类型描述
        /// </summary>
        /// <param name="sqlTypeString">Sql字段类型描述</param>
        /// <returns></returns>
        public static string SqlTypeString2CsharpTypeString(string sqlTypeString) {
            // Returns the CLR short name; for example, "bigint" gives BigInt, then Int64, then
            // "Int64". SqlTypeString2SqlType only yields types that have a case in
            // SqlType2CsharpType, so _s is not null here.
            Type _s = SqlTypeString2CsharpType(sqlTypeString);

            return _s.Name;
        }

        #endregion
    }
}
