/*
 * Stores and reads rows in a MySQL database on behalf of the IDDatabase interface. Most public
 * methods open their own connection from ConnectionString, switch to DbName, run one statement or
 * a short sequence, and turn failures into false, null or 0. Init must run first: it builds
 * ConnectionString, creates the database if it is absent, and starts a background loop that every
 * 500 ms writes the DValues cache, grouped by table, inside one transaction. InsertCache and
 * UpdateCache fill that cache, and lockDValues is shared between them and the loop. Dispose stops
 * the loop, and the static helpers at the end map between SQL type names, SqlDbType and CLR types
 * for TableInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using BradeZo.Dispatch.LowCode;
using DataTable = System.Data.DataTable;

namespace BradeZo.Modules.Database.DB {
    /// <summary>
    /// MySQL资料库介面
    /// </summary>
    public class DBMySql : IDDatabase, IDisposable {

        /// <summary>
        /// Pending writes queued by InsertCache and UpdateCache, each tagged with its Table and
        /// Operator. An entry leaves the list only after the background loop has written it and the
        /// transaction has committed, so an entry whose write fails is retried on every later
        /// cycle.
        /// </summary>
        internal DValueList DValues { get; set; } = new();
        /// <summary>
        /// Set by Dispose and read by the background loop only after each 500 ms delay, so the loop
        /// can run one more full cycle after Dispose is called.
        /// </summary>
        private bool breakFlag = false;

        /// <summary>
        /// Created in Init and passed to Task.Run. The loop body never reads the token, so stopping
        /// the loop depends on breakFlag.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// 绑定数据中心
        /// </summary>
        public IDataCenter BindingDataCenter { get; set; }

        /// <summary>
        /// 资料库类型
        /// </summary>
        public DataBaseTypeEnum DBType { get { return DataBaseTypeEnum.Mysql; } }


        /// <summary>
        /// 资料库名称
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// 服务器IP
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Written into the port key of the connection string that Init builds.
        /// </summary>
        public int ServerPort { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public bool Init() {
            // The string names no database, so CREATE DATABASE can run before the database exists.
            // Every later method therefore calls ChangeDatabase(DbName) after opening. The string
            // is rebuilt on each Init call from the current property values.
            ConnectionString = $"server={ServerUrl};port ={ServerPort};uid={UserName};pwd={Password};CharSet=utf8;persistsecurityinfo = True;";

            // Any failure to connect, create or select the database returns false before the
            // background loop is started.
            try {
                // 创建数据库
                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                using MySqlCommand cmd = conn.CreateCommand();
                conn.Open();
                // IF NOT EXISTS leaves an existing database and its tables untouched. The name is
                // wrapped in backticks.
                cmd.CommandText = $"CREATE DATABASE IF NOT EXISTS `{DbName}`";
                cmd.ExecuteNonQuery();
                // Selecting the new database here confirms it can be used. A failure falls to the
                // catch and returns false.
                conn.ChangeDatabase(DbName);
            }
            catch {
                return false;
            }

            // A fresh token source is made for each successful Init, and Dispose cancels it.
            cancellationTokenSource = new CancellationTokenSource();

            Task.Run(async () => {
                // The list is reused across cycles and cleared at the top of each one, so it only
                // ever holds the entries written in the current cycle.
                List<DValueCollection> removes = new();
                while (true) {
                    removes.Clear();
                    try {
                    // The lock is held for the whole flush, database work included. InsertCache
                    // and UpdateCache callers therefore block while a cycle is writing, and no
                    // entry can be added between the writes and the removal below. The awaits are
                    // resolved with GetResult because C# does not allow await inside a lock block.
                    lock (lockDValues) {
                        using MySqlConnection cn = new MySqlConnection(ConnectionString);
                        cn.Open();
                        cn.ChangeDatabase(DbName);
                        using MySqlTransaction transaction = cn.BeginTransaction();
                        // Entries are grouped by target table. Within each table all inserts run
                        // before all updates, whatever order they were queued in.
                        var groups = DValues.GroupBy(x => x.Table);
                        foreach (var group in groups) {
                            var inserts = group.Where(x => x.Operator == DValueCollection.OperatorEnum.Insert).ToList();
                            var updates = group.Where(x => x.Operator == DValueCollection.OperatorEnum.Update).ToList();
                            // Each cached insert is sent alone as a one-item list. A row that
                            // fails therefore returns false and stays cached without stopping the
                            // other rows of this cycle.
                            foreach (var insert in inserts) {
                                if (InsertManyInternal(cn, transaction, group.Key, (l) => {
                                    l.Add(insert);
                                }).GetAwaiter().GetResult())
                                    removes.Add(insert);
                            }
                            // Updates replay the where text and parameters that UpdateCache stored
                            // on the entry.
                            foreach (var update in updates) {
                                if (UpdateManyInternal(cn, transaction, group.Key, (l) => {
                                    l.Add(update);
                                }).GetAwaiter().GetResult())
                                    removes.Add(update);
                            }
                        }
                        // Commit comes before removal. If Commit throws, the catch below skips the
                        // removal and every entry is written again on the next cycle, which is why
                        // the insert path uses replace into.
                        transaction.Commit();
                        foreach (var remove in removes) {
                            DValues.Remove(remove);
                        }
                    }
                    }
                    catch {
                    }
                    // The delay follows every cycle, including failed ones, because exceptions are
                    // swallowed. A lost connection is simply retried after 500 ms.
                    await Task.Delay(500);
                    if(breakFlag) break;
                }
            }, cancellationTokenSource.Token).ContinueWith(task => {
            }, TaskContinuationOptions.LongRunning);
            // Returns true as soon as the loop has been queued. Nothing has been written at this
            // point.
            return true;
        }

        /// <summary>
        /// 执行sql
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public object ExecuteNonQuery(string query) {
            // Runs raw SQL and returns the affected-row count boxed as object, or null on any
            // failure. Callers must tell null apart from a count of 0.
            try {
                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;

                int r = cmd.ExecuteNonQuery();

                return r;

            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// 字段名称 类型
        /// </summary>
        /// <param name="tbl"></param>
        /// <returns></returns>
        public List<(int, string nama, string tipe)> TableInfo(string tbl) {
            // An empty name returns null, the same as a failed query.
            if(string.IsNullOrEmpty(tbl))
                return null;
            List<(int, string, string)> ret = new();
            DataTable table = new DataTable();

            try {
                QueryResult query_result = null;
                using MySqlConnection cn = new MySqlConnection(ConnectionString);
                cn.Open();
                cn.ChangeDatabase(DbName);
                using MySqlCommand cmd = cn.CreateCommand();
                // Only the schema of the result is used. GetSchemaTable describes the columns
                // without reading any row, so even an empty table yields its column list.
                cmd.CommandText = $"select * from `{tbl}`";
                try {
                    MySqlDataReader MySqlDataReader = cmd.ExecuteReader();
                    table = MySqlDataReader.GetSchemaTable();
                }
                catch (Exception ex) {
                    // A missing table or bad name makes the query throw, and this returns null.
                    return null;
                }
            }
            catch (Exception ex) {
                return null;
            }
            // Column positions are zero-based and follow the order of the schema rows, which is
            // the select * column order.
            int index = 0;
            foreach (DataRow row in table.Rows) {
                {
                    int INDEX = index;
                    string columnName = row[table.Columns["ColumnName"]].To<string>();
                    string typeStr = "";
                    // DataType holds the CLR type of the column. It is mapped to SqlDbType and
                    // then to a type name. For example, int gives SqlDbType.Int and then "int",
                    // double gives Real and then "real", and object gives SmallInt and then
                    // "smallint". A row with no Type leaves the name empty.
                    if (row[table.Columns["DataType"]] != null && row[table.Columns["DataType"]] is Type type) {
                        SqlDbType sqlDbType = CsharpType2SqlType(type);
                        typeStr = SqlType2SqlTypeString(sqlDbType);
                    }
                    ret.Add(new(INDEX, columnName, typeStr));
                }
               // The counter advances for every schema row, so the first tuple value equals the
               // column's position.
               index++;
            }

            return ret;
        }

        /// <summary>
        /// 表是否存在
        /// </summary>
        /// <param name="tbl"></param>
        /// <returns></returns>
        public bool TableExists(string tbl) {
            // An empty name is reported as not existing without touching the database.
            if (string.IsNullOrEmpty(tbl))
                return false;
            try {
                QueryResult query_result = null;
                using MySqlConnection cn = new MySqlConnection(ConnectionString);
                cn.Open();
                cn.ChangeDatabase(DbName);
                using MySqlCommand cmd = cn.CreateCommand();
                // The lookup goes through information_schema, so it works without selecting from
                // the table itself. The schema is matched against BindingDataCenter.Name, not
                // DbName, so the two must name the same schema for the answer to match the
                // database the other methods use. A null BindingDataCenter throws, and the outer
                // catch turns that into false.
                cmd.CommandText = "select * from information_schema.tables where table_schema=@schema and table_name=@table";
                cmd.Parameters.AddWithValue("@schema", this.BindingDataCenter.Name);
                cmd.Parameters.AddWithValue("@table", tbl);
                MySqlDataReader MySqlDataReader = null;
                try {
                    MySqlDataReader = cmd.ExecuteReader();
                    // FieldCount is zero only when the statement produced no result set.
                    if (MySqlDataReader.FieldCount == 0) {
                        MySqlDataReader.Close();
                        return false;
                    }
                    // The rows are copied only so they can be counted. Any matching row means the
                    // table exists.
                    query_result = new QueryResult();
                    while (MySqlDataReader.Read()) //读全部数据
                    {
                        DValueCollection values = new DValueCollection();
                        for (int i = 0; i < MySqlDataReader.FieldCount; i++) //读该行全部列数据
                        {
                            values[(MySqlDataReader.GetName(i))] = MySqlDataReader.GetValue(i);
                        }
                        query_result.Add(values);
                    }
                    if (query_result.Count < 1) {
                        MySqlDataReader.Close();
                        return false;
                    }
                    else
                        MySqlDataReader.Close();
                }
                catch (Exception ex) {
                    // When ExecuteReader itself throws, the reader is still null and Close throws
                    // again. The outer catch handles that, so the result is false either way.
                    MySqlDataReader.Close();
                    return false;
                }
            }
            catch (Exception ex) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 构建表
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="createStr"></param>
        /// <returns></returns>
        public bool CreateTable(string tbl, string createStr) {
            try {
                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlCommand cmd = conn.CreateCommand();
                // createStr is placed verbatim between the parentheses as the column and key
                // definitions, for example "id int primary key, name varchar(32)". An existing
                // table is left unchanged and still counts as success.
                cmd.CommandText = $"CREATE TABLE IF NOT EXISTS `{tbl}` ({createStr})";
                int affectedRows = cmd.ExecuteNonQuery();

                // Any non-negative count is treated as success. Failures arrive as exceptions
                // instead and return false.
                if (affectedRows >= 0)
                    return true;

            }
            catch {
            }
            return false;
        }

        /// <summary>
        /// 查询数量
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public int QueryCount(string tbl, string where, params object[] para) {
            string sql = "";
            string str = "";

            if (!string.IsNullOrEmpty(where)) {
                try {
                    // Converts the caller's where text and values into SQL. A conversion error
                    // returns 0, which looks the same as an empty table.
                    str = DDatabaseHelper.WhereToParameters(where, para);
                }
                catch {
                    return 0;
                }
            }

            // If the converted text already contains "where", it is appended after the table name
            // as it is. Otherwise "where" is inserted first. For example, "id=@0" becomes "select
            // COUNT(*) from `t` where id=@0". The check is case-sensitive, so only lowercase
            // "where" is recognised. An empty where counts the whole table.
            if (str != "" && str.IndexOf("where") == -1)
                sql = $"select COUNT(*) from `{tbl}` where {str}";
            else if (str != "" && str.IndexOf("where") != -1)
                sql = $"select COUNT(*) from `{tbl}` {str}";
            else
                sql = $"select COUNT(*) from `{tbl}`";

            try {
                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.AddWhereParameters(para);

                // COUNT(*) is read back through its string form. A count above int.MaxValue makes
                // int.Parse throw, and like any other failure that returns 0.
                int r = int.Parse(cmd.ExecuteScalar().ToString());

                return r;
            }
            catch {
            }
            return 0;
        }

        /// <summary>
        /// 底层方法查询
        /// </summary>
        /// <param name="str"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public QueryResult QueryLow(string str, params object[] para) {
            if (string.IsNullOrEmpty(str))
                return null;

            string sql = "";
            // With values, the text goes through WhereToParameters and must convert to non-empty
            // SQL. Without values, the text is run as raw SQL.
            if (para != null && para.Length != 0) {
                try {
                    sql = DDatabaseHelper.WhereToParameters(str, para);
                }
                catch {
                    return null;
                }
                if (string.IsNullOrEmpty(sql))
                    return null;
            }
            else
                sql = str;

            QueryResult query_result = null;

            using MySqlConnection cn = new MySqlConnection(ConnectionString);
            // Opening and selecting the database happen outside the try. A connection failure here
            // therefore propagates to the caller instead of returning null.
            cn.Open();
            cn.ChangeDatabase(DbName);
            using MySqlCommand cmd = cn.CreateCommand();
            cmd.CommandText = sql;
            cmd.AddWhereParameters(para);
            MySqlDataReader MySqlDataReader = null;
            try {
                MySqlDataReader = cmd.ExecuteReader();
                // A statement with no result set, such as an UPDATE, returns null. A SELECT that
                // matches nothing returns an empty QueryResult instead.
                if (MySqlDataReader.FieldCount == 0) {
                    MySqlDataReader.Close();
                    return null;
                }
                query_result = new QueryResult();
                while (MySqlDataReader.Read()) //读全部数据
                {
                    DValueCollection values = new DValueCollection();
                    for (int i = 0; i < MySqlDataReader.FieldCount; i++) //读该行全部列数据
                    {
                        // Each row becomes a collection keyed by column name, holding the raw
                        // provider values.
                        values[(MySqlDataReader.GetName(i))] = MySqlDataReader.GetValue(i);
                    }
                    query_result.Add(values);
                }
                MySqlDataReader.Close();
            }
            catch (Exception ex) {
                // The reader may still be null if ExecuteReader threw, hence the null-conditional
                // Close.
                MySqlDataReader?.Close();
                return null;
            }
            return query_result;
        }

        /// <summary>
        /// 查询部分字段数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="whereStr"></param>
        /// <returns></returns>
        public QueryResult Query(string tableName, string whereStr, string orderStr, string limitStr) {
            // Only the table name is required. The other three parts may be empty.
            if (string.IsNullOrEmpty(tableName))
                return null;

            QueryResult query_result = null;

            using MySqlConnection cn = new MySqlConnection(ConnectionString);
            MySqlDataReader MySqlDataReader = null;
            try {
                if (cn == null)
                    return null;
                cn.Open();
                cn.ChangeDatabase(DbName);
                using MySqlCommand cmd = cn.CreateCommand();

                // The four parts are joined with spaces exactly as given. whereStr must carry its
                // own "where" keyword and the table name gets no backticks. For example, ("users",
                // "where id=1", "order by id", "limit 10") gives "select * from users where id=1
                // order by id limit 10". Empty parts only add spaces.
                cmd.CommandText = $"select * from {tableName} {whereStr} {orderStr} {limitStr}";

                MySqlDataReader = cmd.ExecuteReader();
                // As in QueryLow, a statement without a result set returns null rather than an
                // empty result.
                if (MySqlDataReader.FieldCount == 0) {
                    MySqlDataReader.Close();
                    return null;
                }

                query_result = new QueryResult();
                while (MySqlDataReader.Read()) //读全部数据
                {
                    DValueCollection values = new DValueCollection();
                    for (int i = 0; i < MySqlDataReader.FieldCount; i++) //读该行全部列数据
                    {
                        values[(MySqlDataReader.GetName(i))] = MySqlDataReader.GetValue(i);
                    }
                    query_result.Add(values);
                }

                MySqlDataReader.Close();

            }
            catch (Exception ex) {
                // A failure before the reader exists, such as a failed Open, returns null without
                // closing anything.
                if (MySqlDataReader == null)
                    return null;

                MySqlDataReader.Close();
                return null;
            }
            return query_result;
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <param name="where"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public bool Update(string tbl, Action<DValueCollection> action, string where, params object[] para) {
            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            string str = "";
            // An empty where leaves str empty, and the update then applies to every row of the
            // table.
            if (!string.IsNullOrEmpty(where)) {
                try {
                    str = DDatabaseHelper.WhereToParameters(where, para);
                }
                catch {
                    return false;
                }
            }

            DValueCollection fields = new DValueCollection();
            // The caller fills in the column values to set.
            action(fields);

            try {

                // The table's field configuration is read once and used below to format every
                // value.
                var fieldsConfig = DDatabaseHelper.GetFields(this, tbl);

                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlTransaction transaction = conn.BeginTransaction();
                List<string> equals = new List<string>();
                foreach (var item in fields) {
                    // Each value is written into the SQL text as a literal, using the field
                    // configuration to decide how it is formatted and quoted. Column names are not
                    // quoted. Only the where part uses para.
                    equals.Add($"{item.Name} = {DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(item, fieldsConfig), fieldsConfig, item)}");
                }
                // An empty collection gives an empty SET list, so MySQL rejects the statement and
                // the method returns false.
                string setStr = string.Join(",", equals);
                using MySqlCommand cmd = conn.CreateCommand();
                if (str != "") cmd.CommandText = $"update `{tbl}` set {setStr} where {str}";
                else cmd.CommandText = $"update `{tbl}` set {setStr}";
                cmd.AddWhereParameters(para);
                cmd.ExecuteNonQuery();
                // Success means the statement ran. An update that matches no row still returns
                // true.
                transaction.Commit();
            }
            catch (Exception ex) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool Insert(string tbl, Action<DValueCollection> action) {

            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            DValueCollection values = new DValueCollection();
            action(values);

            try {

                var fieldsConfig = DDatabaseHelper.GetFields(this, tbl);

                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlTransaction transaction = conn.BeginTransaction();
                // Names and values come from the same collection in the same order, so each column
                // lines up with its value.
                var fieldsStr = string.Join(",", values.Select(x => x.Name));
                var valuesStr = string.Join(",", values.Select(x => DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x)));
                using MySqlCommand cmd = conn.CreateCommand();
                // An empty collection falls back to inserting one row of column defaults.
                if (fieldsStr != "" && valuesStr != "") cmd.CommandText = $"insert into `{tbl}` ({fieldsStr}) values ({valuesStr})";
                else cmd.CommandText = $"insert into `{tbl}` () values()";
                cmd.ExecuteNonQuery();
                transaction.Commit();
            }
            catch (Exception ex) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only queues the row; the background loop started by Init writes it later. True means the
        /// row was queued, not that it was stored, and without Init nothing is ever written.
        /// </summary>
        public bool InsertCache(string tbl, Action<DValueCollection> action) {

            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            DValueCollection values = new DValueCollection();
            action(values);
            if (values == null)
                return false;
            // Table is set after the callback runs, so the callback cannot redirect the row to
            // another table. Operator is not set here.
            values.Table = tbl;
            lock (lockDValues) {
                DValues.Add(values);
            }
            return true;
        }

        /// <summary>
        /// Queues an update for the background loop. The where text is converted now, and both it
        /// and para are kept on the entry so the loop can rebuild the command later.
        /// </summary>
        public bool UpdateCache(string tbl, Action<DValueCollection> action, string where, params object[] para) {

            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            string str = "";
            if (!string.IsNullOrEmpty(where)) {
                try {
                    str = DDatabaseHelper.WhereToParameters(where, para);
                }
                catch {
                    return false;
                }
            }

            DValueCollection values = new DValueCollection();
            // Operator, WhereString and WherePara are set before the callback, so a callback that
            // changes them changes what the loop runs.
            values.Operator = DValueCollection.OperatorEnum.Update;
            values.WhereString = str; 
            values.WherePara = para;
            action(values);

            if (values == null)
                return false;
            values.Table = tbl;
            lock (lockDValues) {
                DValues.Add(values);
            }
            return true;
        }

        /// <summary>
        /// Queues many rows for one table in one call. An empty list queues nothing and returns
        /// false.
        /// </summary>
        public bool InsertCache(string tbl, Action<DValueList> action) {

            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            DValueList valuelist = new DValueList();
            action(valuelist);

            if (valuelist == null || valuelist.Count ==0)
                return false;

            // The whole batch is added under one lock, so a flush cycle sees either all of these
            // rows or none of them.
            lock (lockDValues) {
                foreach (DValueCollection values in valuelist) {
                    values.Table = tbl;
                    DValues.Add(values);
                }
            }

            return true;
        }

        /// <summary>
        /// Takes the connection and transaction as object and casts them with as. Values of any
        /// other type become null, and the resulting exception inside InsertManyInternal makes it
        /// return false.
        /// </summary>
        public async Task<bool> InsertManyInternalEx(object cn, object transaction, string tbl, Action<DValueList> action) {
            
            return await InsertManyInternal(cn as MySqlConnection, transaction as MySqlTransaction, tbl, action);
        }

        /// <summary>
        /// Writes rows on a connection the caller has already opened and leaves committing to the
        /// caller. The background loop uses it with one-item lists.
        /// </summary>
        internal async Task<bool> InsertManyInternal(MySqlConnection cn, MySqlTransaction transaction, string tbl, Action<DValueList> action) {

            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            DValueList valuelist = new DValueList();
            action(valuelist);

            try {

                var fieldsConfig = DDatabaseHelper.GetFields(this, tbl);

                foreach (DValueCollection values in valuelist) {
                    var fieldsStr = string.Join(",", values.Select(x => x.Name));
                    var valuesStr = string.Join(",", values.Select(x => DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x)));
                    using MySqlCommand cmdTmp = cn.CreateCommand();
                    // replace into removes any existing row with the same primary or unique key
                    // and then inserts the new one. A cached row written again after a failed
                    // commit therefore replaces its earlier copy instead of failing on a duplicate
                    // key.
                    cmdTmp.CommandText = $"replace into `{tbl}` ({fieldsStr}) values ({valuesStr})";
                    // The first failing row stops the list. Rows already sent stay on the
                    // connection until the caller commits or rolls back.
                    await cmdTmp.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replays cached updates on the caller's connection, and the caller commits.
        /// </summary>
        internal async Task<bool> UpdateManyInternal(MySqlConnection cn, MySqlTransaction transaction, string tbl, Action<DValueList> action) {

            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            DValueList valuelist = new DValueList();
            action(valuelist);
            try {
                var fieldsConfig = DDatabaseHelper.GetFields(this, tbl);

                foreach (DValueCollection values in valuelist) {
                    List<string> equals = new List<string>();
                    foreach (var item in values) {
                        equals.Add($"{item.Name} = {DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(item, fieldsConfig), fieldsConfig, item)}");
                    }
                    string setStr = string.Join(",", equals);
                    using MySqlCommand cmdTmp = cn.CreateCommand();
                    // WhereString was converted by UpdateCache. An empty one updates every row of
                    // the table.
                    if (values.WhereString != "") cmdTmp.CommandText = $"update `{tbl}` set {setStr} where {values.WhereString}";
                    else cmdTmp.CommandText = $"update `{tbl}` set {setStr}";
                    // The values stored at queue time are applied to the rebuilt command.
                    cmdTmp.AddWhereParameters(values.WherePara);
                    await cmdTmp.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 插入数据 多行
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool InsertMany(string tbl, Action<DValueList> action) {

            // Inserts every row in one transaction. The first failing row throws, the transaction
            // is disposed without Commit and MySQL rolls it back, so either all rows are stored or
            // none are.
            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            DValueList valuelist = new DValueList();
            action(valuelist);

            try {

                var fieldsConfig = DDatabaseHelper.GetFields(this, tbl);

                using MySqlConnection conn = new MySqlConnection(ConnectionString);

                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlTransaction transaction = conn.BeginTransaction();
                foreach (DValueCollection values in valuelist) {
                    var fieldsStr = string.Join(",", values.Select(x => x.Name));
                    var valuesStr = string.Join(",", values.Select(x => DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x)));
                    using MySqlCommand cmd = conn.CreateCommand();
                    // This is a plain insert, unlike the replace used by the cache loop. One
                    // duplicate key fails the whole batch.
                    cmd.CommandText = $"insert into `{tbl}` ({fieldsStr}) values ({valuesStr})";
                    int result = cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch (Exception ex) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 没有kv插入 有kv更新
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool InsertUpdate(string tbl, Action<DValueCollection> action) {
            // Relies on MySQL's ON DUPLICATE KEY UPDATE. When the new row collides on a primary or
            // unique key, the existing row is set to the same values instead.
            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            DValueCollection values = new DValueCollection();
            action(values);

            try {

                var fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlTransaction transaction = conn.BeginTransaction();
                var fieldsStr = string.Join(",", values.Select(x => x.Name));
                var valuesStr = string.Join(",", values.Select(x => DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x)));

                List<string> equals = new List<string>();
                foreach (var item in values) {
                    equals.Add($"{item.Name} = {DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(item, fieldsConfig), fieldsConfig, item)}");
                }
                string setStr = string.Join(",", equals);

                using MySqlCommand cmd = conn.CreateCommand();

                // MySQL reports 1 affected row for a new row, 2 for a changed row and 0 when the
                // existing row already held these values.
                cmd.CommandText = $"insert into `{tbl}` ({fieldsStr}) values ({valuesStr}) on duplicate key update {setStr}";
                int affectedRows = cmd.ExecuteNonQuery();
                // Both branches commit and return true, so the affected count does not change the
                // result.
                if (affectedRows > 0) {
                    transaction.Commit();
                    return true;
                }

                transaction.Commit();
            }
            catch (Exception ex) {
                return false;
            }


            return true;
        }


        /// <summary>
        /// 有kv更新无kv插入
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool InsertUpdate(string tbl, Action<DValueCollection> action, string where, params object[] para) {
            // Unlike the keyed overload, this one decides between insert and update by probing
            // with the where condition.
            if (string.IsNullOrEmpty(tbl) || action == null)
                return false;

            DValueCollection values = new DValueCollection();
            action(values);

            string str = "";
            try {
                // The where condition is required here. A conversion error or empty result returns
                // false before any connection is opened.
                str = DDatabaseHelper.WhereToParameters(where, para);
            }
            catch {
                return false;
            }
            if (string.IsNullOrEmpty(str))
                return false;

            try {
                var fieldsConfig = DDatabaseHelper.GetFields(this, tbl);
                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlTransaction transaction = conn.BeginTransaction();

                using MySqlCommand cmd = conn.CreateCommand();

                // The probe reads at most one row, because only its existence matters. The table
                // name is not wrapped in backticks here.
                cmd.CommandText = $"select * from {tbl} where {str} limit 1";
                cmd.AddWhereParameters(para);

                MySqlDataReader MySqlDataReader = null;
                try {
                    MySqlDataReader = cmd.ExecuteReader();

                    // The reader is closed before the same command runs again, because a MySQL
                    // connection allows only one open reader at a time.
                    if (!MySqlDataReader.HasRows) {
                        MySqlDataReader.Close();

                        var fieldsStr = string.Join(",", values.Select(x => x.Name));
                        var valuesStr = string.Join(",", values.Select(x => DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(x, fieldsConfig), fieldsConfig, x)));

                        // The command is reused. Its CommandText is replaced, but the parameters
                        // bound for the probe are still attached.
                        cmd.CommandText = $"insert into `{tbl}` ({fieldsStr}) values ({valuesStr})";
                        cmd.ExecuteNonQuery();
                    }
                    else {
                        MySqlDataReader.Close();

                        List<string> equals = new List<string>();
                        foreach (var item in values) {
                            equals.Add($"{item.Name} = {DDatabaseHelper.AutoAddQuotation(DDatabaseHelper.ObjToString(item, fieldsConfig), fieldsConfig, item)}");
                        }
                        string setStr = string.Join(",", equals);

                        // The update reuses the same converted where text and the parameters
                        // already bound for the probe, so it targets exactly the rows the probe
                        // matched.
                        cmd.CommandText = $"update `{tbl}` set {setStr} where {str}";
                        cmd.ExecuteNonQuery();
                    }
                    MySqlDataReader.Close();
                    // Commit covers only the single insert or update, since the probe does not
                    // change anything.
                    transaction.Commit();
                }
                catch (Exception ex) {
                    if (MySqlDataReader == null)
                        return false;

                    MySqlDataReader.Close();
                    return false;
                }
            }
            catch (Exception ex) {
                return false;
            }


            return true;
        }

        /// <summary>
        /// 删除表
        /// </summary>
        /// <param name="tbl"></param>
        /// <returns></returns>
        public bool DeleteTable(string tbl) {
            if (string.IsNullOrEmpty(tbl))
                return false;

            try {
                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlTransaction transaction = conn.BeginTransaction();
                using MySqlCommand cmd = conn.CreateCommand();

                // A missing table still succeeds, because of IF EXISTS.
                cmd.CommandText = $"DROP TABLE IF EXISTS `{tbl}`";
                cmd.ExecuteNonQuery();
                transaction.Commit();
            }
            catch (Exception ex) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="where"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public bool Delete(string tbl, string where, params object[] para) {
            if (string.IsNullOrEmpty(tbl))
                return false;

            string str = "";
            // An empty where leaves str empty, and then every row of the table is deleted.
            if (!string.IsNullOrEmpty(where)) {
                try {
                    str = DDatabaseHelper.WhereToParameters(where, para);
                }
                catch {
                    return false;
                }
            }

            try {
                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                conn.Open();
                conn.ChangeDatabase(DbName);
                using MySqlTransaction transaction = conn.BeginTransaction();
                using MySqlCommand cmd = conn.CreateCommand();

                if (str != "") cmd.CommandText = $"delete from `{tbl}` where {str}";
                else cmd.CommandText = $"delete from `{tbl}`";
                cmd.AddWhereParameters(para);

                cmd.ExecuteNonQuery();
                // A delete that matches no rows still commits and returns true.
                transaction.Commit();
            }
            catch (Exception ex) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does not wait for the loop to finish and does not flush the cache. Entries still queued
        /// when the loop exits are never written.
        /// </summary>
        public void Dispose() {
            breakFlag = true;
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Guards DValues between the cache methods and the background loop.
        /// </summary>
        private readonly object lockDValues = new object();

        /// <summary>
        /// Maps lowercase SQL type names to SqlDbType. Lookups use the dictionary's default
        /// comparer, so they are case-sensitive. "decimal" and "numeric" both map to Decimal.
        /// </summary>
        private static Dictionary<string, SqlDbType> SqlTypeString2SqlTypeMapping { get; set; } = new Dictionary<string, SqlDbType>() {
            { "int", SqlDbType.Int },
            { "varchar", SqlDbType.VarChar },
            { "bit", SqlDbType.Bit },
            { "datetime", SqlDbType.DateTime },
            { "decimal", SqlDbType.Decimal },
            { "float", SqlDbType.Float },
            { "image", SqlDbType.Image },
            { "money", SqlDbType.Money },
            { "ntext", SqlDbType.NText },
            { "nvarchar", SqlDbType.NVarChar },
            { "smalldatetime", SqlDbType.SmallDateTime },
            { "smallint", SqlDbType.SmallInt },
            { "text", SqlDbType.Text },
            { "bigint", SqlDbType.BigInt },
            { "binary", SqlDbType.Binary },
            { "char", SqlDbType.Char },
            { "nchar", SqlDbType.NChar },
            { "numeric", SqlDbType.Decimal },
            { "real", SqlDbType.Real },
            { "smallmoney", SqlDbType.SmallMoney },
            { "sql_variant", SqlDbType.Variant },
            { "timestamp", SqlDbType.Timestamp },
            { "tinyint", SqlDbType.TinyInt },
            { "uniqueidentifier", SqlDbType.UniqueIdentifier },
            { "varbinary", SqlDbType.VarBinary },
            { "xml", SqlDbType.Xml } };

        /// <summary>
        /// Maps SqlDbType to a CLR type. Binary, image, variant, xml, timestamp and
        /// uniqueidentifier all give object.
        /// </summary>
        public static Type SqlType2CsharpType(SqlDbType sqlType) {
            switch (sqlType) {
                case SqlDbType.BigInt:
                    return typeof(long);
                case SqlDbType.Binary:
                    return typeof(object);
                case SqlDbType.Bit:
                    return typeof(bool);
                case SqlDbType.Char:
                    return typeof(string);
                case SqlDbType.DateTime:
                    return typeof(DateTime);
                case SqlDbType.Decimal:
                    return typeof(decimal);
                case SqlDbType.Float:
                    return typeof(double);
                case SqlDbType.Image:
                    return typeof(object);
                case SqlDbType.Int:
                    return typeof(int);
                case SqlDbType.Money:
                    return typeof(decimal);
                case SqlDbType.NChar:
                    return typeof(string);
                case SqlDbType.NText:
                    return typeof(string);
                case SqlDbType.NVarChar:
                    return typeof(string);
                case SqlDbType.Real:
                    return typeof(float);
                case SqlDbType.SmallDateTime:
                    return typeof(DateTime);
                case SqlDbType.SmallInt:
                    return typeof(short);
                case SqlDbType.SmallMoney:
                    return typeof(decimal);
                case SqlDbType.Text:
                    return typeof(string);
                case SqlDbType.Timestamp:
                    return typeof(object);
                case SqlDbType.TinyInt:
                    return typeof(byte);
                case SqlDbType.Udt:
                    return typeof(object);
                case SqlDbType.UniqueIdentifier:
                    return typeof(object);
                case SqlDbType.VarBinary:
                    return typeof(object);
                case SqlDbType.VarChar:
                    return typeof(string);
                case SqlDbType.Variant:
                    return typeof(object);
                case SqlDbType.Xml:
                    return typeof(object);
                default:
                    // Unlisted values such as Date or Time give null. Every value in
                    // SqlTypeString2SqlTypeMapping, and Text, has a case above, so the
                    // string-based helpers never reach this branch.
                    return null;
            }
        }

        /// <summary>
        /// The mapping is lossy. float and double both become Real, object becomes SmallInt, and
        /// any other type, such as Guid or byte[], becomes Text. A double therefore maps back
        /// through SqlType2CsharpType as float.
        /// </summary>
        public static SqlDbType CsharpType2SqlType(Type csharpType) {
            if (csharpType == typeof(long))
                return SqlDbType.BigInt;
            else if (csharpType == typeof(bool))
                return SqlDbType.Bit;
            else if (csharpType == typeof(string))
                return SqlDbType.Text;
            else if (csharpType == typeof(DateTime))
                return SqlDbType.DateTime;
            else if (csharpType == typeof(decimal))
                return SqlDbType.Decimal;
            else if (csharpType == typeof(float))
                return SqlDbType.Real;
            else if (csharpType == typeof(double))
                return SqlDbType.Real;
            else if (csharpType == typeof(int))
                return SqlDbType.Int;
            else if (csharpType == typeof(short))
                return SqlDbType.SmallInt;
            else if (csharpType == typeof(byte))
                return SqlDbType.TinyInt;
            else if (csharpType == typeof(object))
                return SqlDbType.SmallInt;
            else
                return SqlDbType.Text;
        }

        /// <summary>
        /// An unknown or differently cased name falls back to Text. For example, "INT" gives Text,
        /// while "int" gives Int. A null name makes ContainsKey throw.
        /// </summary>
        public static SqlDbType SqlTypeString2SqlType(string sqlTypeString) {
            if (SqlTypeString2SqlTypeMapping.ContainsKey(sqlTypeString))
                return SqlTypeString2SqlTypeMapping[sqlTypeString];
            else
                return SqlDbType.Text;
        }

        /// <summary>
        /// Finds the first name mapped to the given type. For example, SqlDbType.Int gives "int".
        /// Null, and types with no name in the mapping such as Udt, give "text". Because two names
        /// share Decimal, the name returned for Decimal is whichever the dictionary enumerates
        /// first.
        /// </summary>
        public static string SqlType2SqlTypeString(SqlDbType? dbType) {
            if (dbType == null)
                return "text";
            else if (SqlTypeString2SqlTypeMapping.Where(x => x.Value == dbType).Any())
                return SqlTypeString2SqlTypeMapping.Where(x => x.Value == dbType).FirstOrDefault().Key;
            else
                return "text";
        }

        /// <summary>
        /// Combines the two lookups, so unknown names end up as string. For example, "json" gives
        /// Text and then string, while "bigint" gives long.
        /// </summary>
        public static Type SqlTypeString2CsharpType(string sqlTypeString) {
            var dbType = SqlTypeString2SqlType(sqlTypeString);
            return SqlType2CsharpType(dbType);
        }

        /// <summary>
        /// Returns the CLR short type name. For example, "bigint" gives "Int64", "tinyint" gives
        /// "Byte" and "varbinary" gives "Object".
        /// </summary>
        public static string SqlTypeString2CsharpTypeString(string sqlTypeString) {
            var type = SqlTypeString2CsharpType(sqlTypeString);
            return type.Name;
        }

    }
}
