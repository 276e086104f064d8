/*
 * Stores DPStruct records as table rows through two SqlAssetInterface implementations, one over
 * MySQL and one over a SQLite file, and holds the helpers those rows rely on. Each database method
 * formats its SQL text from the table name plus field, value or WHERE strings taken from the
 * DPStruct. It then opens the connection, runs one statement and closes it again, reporting
 * failure as false or null instead of throwing. For collection changes, an OCOperateRecordStruct
 * describes one list element or dictionary entry, which is written into the DPStruct's second-key
 * and second-value fields before the statement is built. DPStruct's reflection helpers select
 * properties by marker attribute, and an observable dictionary raises change events for its
 * indexer, Add, Remove and Clear.
 */
using MySql.Data.MySqlClient;
using BradeZo.Dispatch;
using BradeZo.Model;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using static BradeZo.PublicAPI.Tools.DPStruct;

namespace BradeZo.PublicAPI
{
    public static partial class Tools
    {
        public partial class mySqlAsset : SqlAssetInterface
        {
            /// <summary>
            /// 删除一个OC
            /// </summary>
            public bool ClearOC(string tableName, DPStruct dp, OCOperateRecordStruct record)
            {
                // An empty table name is rejected before any connection work; a null name is not
                // equal to "" and passes this check.
                if (tableName == "")
                    return false;

                // The WHERE condition comes from dp alone through GetUpdateKeyOCKey. Unlike the
                // SQLite RemoveOC, record is never read here, so the element fields in dp keep
                // whatever they held.
                string updatekey = dp.GetUpdateKeyOCKey(dp);
                // Open and Close bracket one statement. Every exit after a successful Open calls
                // Close first, so the connection is not held between calls.
                if (!Open())
                {
                    return false;
                }
                var cmd = new MySqlCommand("", dbConnection);
                // Every row that matches the condition is deleted, not just the first.
                cmd.CommandText = string.Format("delete from {0} where {1};", tableName, updatekey);
                try
                {
                    // The affected-row count is not checked, so deleting zero rows still returns
                    // true.
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Any exception is swallowed and reported as false, after closing the
                    // connection.
                    Close();
                    return false;
                }
                Close();
                return true;
            }

            /// <summary>
            /// 增量更新
            /// </summary>
            public bool InsertOrUpdateTableOC(string tableName, DPStruct dp, OCOperateRecordStruct record)
            {
                if (tableName == "")
                    return false;

                string fieldstr = "";
                string valuestr = "";

                //开始根据添加或更新来组建更新字符串
                if (record.OcType == OCTypeEnum.List)
                {
                    // A list element is identified by its index: SecondKeyPropertyName becomes
                    // "Index" and record.IdxKey goes into the string key column. The int and
                    // double key columns keep whatever dp already held.
                    dp.SecondKeyPropertyName = "Index";
                    dp.DicListKeyStringValue = record.IdxKey;

                    var obj = record.OperateObj;
                    // A DPInterface element is stored as a reference. The numeric value columns
                    // are zeroed and the text column gets a literal already wrapped in SQL single
                    // quotes; for example, GUID 42 gives 'GUID:42'.
                    if (obj is DPInterface)
                    {
                        //如果是DP接口则存储GUID
                        dp.SecondValueInt = 0;
                        dp.SecondValueDouble = 0.0;
                        dp.SecondValueString = string.Format("'GUID:{0}'", (obj as DPInterface).GUID);
                    }
                    else
                    {
                        // Other elements go through toJson, which fills the int, double and string
                        // value columns in one call. obj.GetType() is the element's runtime type,
                        // so OperateObj must not be null here.
                        Tools.DP.toJson(obj.GetType(), dp.DicListValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                        dp.SecondValueInt = intValue;
                        dp.SecondValueDouble = doubleValue;
                        dp.SecondValueString = strcopy;
                    }
                }
                else if (record.OcType == OCTypeEnum.Dictionary)
                {
                    // A dictionary entry must be an object whose type has exactly two generic
                    // arguments, such as KeyValuePair<TKey,TValue>. With any other count, the
                    // method returns false before touching the database.
                    var gentypes = record.OperateObj.GetType().GetGenericArguments();
                    var opType = record.OperateObj.GetType();
                    if (gentypes.Length == 2)
                    {
                        // Key and Value are looked up by name through reflection. The entry type
                        // must expose both properties, because GetValue on a null PropertyInfo
                        // throws outside any try block.
                        var propInfo_Key = opType.GetProperty("Key");
                        var propInfo_Val = opType.GetProperty("Value");

                        object objKey = propInfo_Key.GetValue(record.OperateObj);
                        object objVal = propInfo_Val.GetValue(record.OperateObj);
                        //设置key
                        var obj = objKey;
                        // A DPInterface key is recorded under SecondKeyPropertyName "GUID", with
                        // its GUID cast to int in the int key column and the other key columns
                        // cleared. For example, GUID 7 gives int 7, double 0 and string "".
                        if (obj is DPInterface)
                        {
                            //如果是DP接口则存储GUID

                            dp.SecondKeyPropertyName = "GUID";
                            dp.DicListKeyIntValue = (int)((DPInterface)obj).GUID;
                            dp.DicListKeyDoubleValue = 0;
                            dp.DicListKeyStringValue = "";
                        }
                        else
                        {
                            // Any other key is serialized by toJson using the declared Key
                            // property type and DicListKeyValTypeEnum, and the row is marked
                            // "Json".
                            Tools.DP.toJson(propInfo_Key.PropertyType, dp.DicListKeyValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                            dp.SecondKeyPropertyName = "Json";
                            dp.DicListKeyIntValue = intValue;
                            dp.DicListKeyDoubleValue = doubleValue;
                            dp.DicListKeyStringValue = strcopy;
                        }

                        //设置val
                        obj = objVal;
                        // Unlike the list branch, a DPInterface value puts its GUID in the int
                        // value column and the fixed text 'GUID' in the string column.
                        if (obj is DPInterface)
                        {
                            //如果是DP接口则存储GUID
                            dp.SecondValueInt = (int)((DPInterface)obj).GUID;
                            dp.SecondValueDouble = 0.0;
                            dp.SecondValueString = "'GUID'";
                        }
                        else
                        {
                            // Any other value is serialized using the declared Value property type
                            // and DicListValTypeEnum.
                            Tools.DP.toJson(propInfo_Val.PropertyType, dp.DicListValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                            dp.SecondValueInt = intValue;
                            dp.SecondValueDouble = doubleValue;
                            dp.SecondValueString = strcopy;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // When OcType is neither List nor Dictionary, no second fields are set and dp is
                // written as it arrived. This MySQL path asks GetFullFieldString for false, while
                // the SQLite versions pass true.
                fieldstr = dp.GetFullFieldString(false);
                valuestr = dp.GetFullValueString(dp);

                if (!Open())
                {
                    return false;
                }
                var cmd = new MySqlCommand("", dbConnection);
                // MySQL REPLACE INTO deletes any existing row colliding on a primary or unique key
                // before inserting, so the same call both adds and updates an element.
                cmd.CommandText = string.Format("replace into {0} {1} values {2};", tableName, fieldstr, valuestr);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }
        }

        /// <summary>
        /// Keeps one SQLiteConnection to a database file in a DataProtect folder under the
        /// application directory. OpenOrCreateDatabase or CreateDatabase must run first; until then
        /// the connection is null, and each method that opens it returns false or null.
        /// </summary>
        public class SqLiteAsset : SqlAssetInterface
        {
            /// <summary>
            /// The name last passed to OpenOrCreateDatabase or CreateDatabase, without folder or
            /// ".db" extension.
            /// </summary>
            private string dbName = "";
            /// <summary>
            /// Set by OpenOrCreateDatabase and CreateDatabase, then opened and closed around each
            /// statement by the methods below.
            /// </summary>
            private SQLiteConnection dbConnection = null;

            public string DbName { get => dbName; set => dbName = value; }

            /// <summary>
            /// Returns false when there is no connection or opening throws, and true when the
            /// connection is already open, so repeated calls are harmless.
            /// </summary>
            public bool Open()
            {
                if (dbConnection == null)
                    return false;

                if (dbConnection.State == System.Data.ConnectionState.Open)
                    return true;

                try
                {
                    dbConnection.Open();
                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }

            /// <summary>
            /// Returns false only when there is no connection or closing throws; an already closed
            /// connection counts as success.
            /// </summary>
            public bool Close()
            {
                if (dbConnection == null)
                    return false;

                if (dbConnection.State == System.Data.ConnectionState.Closed)
                    return true;

                try
                {
                    dbConnection.Close();
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// 按名称打开数据库，如果数据库不存在则创建数据库
            /// </summary>
            public void OpenOrCreateDatabase(string dbName, bool ignoreProjectName = false)
            {
                // DbName is recorded before the file check, so it changes even when creation later
                // yields no connection.
                DbName = dbName;
                // The path is built by string concatenation with backslashes; for example, name
                // "main" gives <application dir>\DataProtect\main.db.
                string path = Associate.GetApplicationDirectory() + @"\DataProtect\" + dbName + ".db";
                SQLiteConnection dbConnection = null;
                // An existing file gets a connection string with SQLite format 3, 4096-byte pages,
                // cache size 10000, write-ahead logging, pooling and default timeout 500. The
                // connection is only constructed here; Open opens it later.
                if (System.IO.File.Exists(path))
                {
                    //打开数据库
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder
                    {
                        DataSource = path,
                        Version = 3,
                        PageSize = 4096,
                        CacheSize = 10000,
                        JournalMode = SQLiteJournalModeEnum.Wal,
                        Pooling = true,
                        LegacyFormat = false,
                        DefaultTimeout = 500,
                    };
                    dbConnection = new SQLiteConnection(connstr.ToString());
                }
                else
                {
                    // A missing file is created instead. CreateDatabase returns null when no
                    // project name is set and ignoreProjectName is false, which leaves the field
                    // null so later calls fail.
                    dbConnection = CreateDatabase(dbName, ignoreProjectName);
                }
                // The local variable shadows the field. This assignment publishes the connection,
                // including the null case from CreateDatabase.
                this.dbConnection = dbConnection;
                // The "dp" table is ensured on every open. CreateTable returns false when the
                // table already exists, and the result is ignored.
                CreateTable("dp");
            }

            /// <summary>
            /// 按名称创建数据库
            /// </summary>
            internal SQLiteConnection CreateDatabase(string dbName, bool ignoreProjectName = false)
            {
                DbName = dbName;
                // The DataProtect folder is created on demand so that CreateFile below has a
                // target directory.
                if (!System.IO.Directory.Exists(Associate.GetApplicationDirectory() + @"\DataProtect"))
                {
                    System.IO.Directory.CreateDirectory(Associate.GetApplicationDirectory() + @"\DataProtect");
                }
                // The non-short-circuit | evaluates both sides. The file is created when the model
                // has a non-empty project name or the caller passes ignoreProjectName; for
                // example, an empty ProjectName with ignoreProjectName false skips creation and
                // returns null.
                if (!string.IsNullOrEmpty(Model.DataModel.model.ProjectName) | ignoreProjectName)
                {
                    var path = Associate.GetApplicationDirectory() + @"\DataProtect\" + dbName + ".db";
                    // SQLiteConnection.CreateFile writes an empty database file, replacing any
                    // file already at that path.
                    SQLiteConnection.CreateFile(path);
                    //打开数据库
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder
                    {
                        DataSource = path,
                        Version = 3,
                        PageSize = 4096,
                        CacheSize = 10000,
                        JournalMode = SQLiteJournalModeEnum.Wal,
                        Pooling = true,
                        LegacyFormat = false,
                        DefaultTimeout = 500,
                    };

                    // These connection settings duplicate those in OpenOrCreateDatabase, so
                    // changing one set without the other makes new and reopened databases behave
                    // differently.
                    SQLiteConnection dbConnection = new SQLiteConnection(connstr.ToString());
                    // The connection is stored in the field as well as returned, so callers other
                    // than OpenOrCreateDatabase still leave the instance usable.
                    this.dbConnection = dbConnection;
                    return dbConnection;
                }

                return null;
            }

            /// <summary>
            /// 查询表名是否存在
            /// </summary>
            public bool TableExist(string tableName)
            {
                // A failure to open is reported the same as a missing table.
                if (!Open())
                    return false;

                bool retv = false;
                var cmd = new SQLiteCommand(dbConnection);
                // sqlite_master lists every table by name, sorted here by name.
                cmd.CommandText = @"SELECT name FROM sqlite_master WHERE type='table' order by name";

                var reader = cmd.ExecuteReader();
                // A database with no tables returns false immediately.
                if (!reader.HasRows)
                {
                    return false;
                }
                List<string> tableList = new List<string>();
                while (reader.Read())
                {
                    tableList.Add(reader.GetValue(0).ToString());
                }
                // Matching is an exact, case-sensitive string comparison through List.Contains;
                // for example, tables "dp" and "log" with tableName "dp" give true.
                if (tableList.Contains(tableName)) retv = true;

                Close();
                return retv;
            }

            public bool CreateTable(string tableName)
            {
                // TableExist opens and closes the connection itself, so Open has to be called
                // again below.
                if (TableExist(tableName))
                {
                    return false;
                }
                if (!Open())
                    return false;

                bool bRet = false;

                string strfiled = "";
                // The columns are an autoincrement id, the owner identity columns, the second-key
                // columns, the value columns and the second-value columns. GetUpdateKey and
                // GetUpdateKey2 use property names as column names, so each DPStruct property in
                // the update set needs a column spelled the same.
                strfiled += string.Format("{0} {1} {2} {3},", "id", "INTEGER", "PRIMARY KEY", "AUTOINCREMENT");
                strfiled += string.Format("{0} {1},", "ProjectName", "TEXT");
                strfiled += string.Format("{0} {1},", "ObjTypeName", "TEXT");
                strfiled += string.Format("{0} {1},", "KeyPropertyName", "TEXT");
                strfiled += string.Format("{0} {1},", "KeyPropertyValue", "TEXT");

                strfiled += string.Format("{0} {1},", "SecondKeyPropertyName", "TEXT");
                strfiled += string.Format("{0} {1},", "DicListKeyIntValue", "INTEGER");
                strfiled += string.Format("{0} {1},", "DicListKeyDoubleValue", "REAL");
                strfiled += string.Format("{0} {1},", "DicListKeyStringValue", "TEXT");

                strfiled += string.Format("{0} {1},", "OriginTypeName", "TEXT");
                strfiled += string.Format("{0} {1},", "PropertyName", "TEXT");
                strfiled += string.Format("{0} {1},", "ValueTypeName", "TEXT");
                strfiled += string.Format("{0} {1},", "ValueInt", "INTEGER");
                strfiled += string.Format("{0} {1},", "ValueDouble", "REAL");
                strfiled += string.Format("{0} {1},", "ValueString", "TEXT");

                strfiled += string.Format("{0} {1},", "SecondValueInt", "INTEGER");
                strfiled += string.Format("{0} {1},", "SecondValueDouble", "REAL");
                // The last column is left without a trailing comma because ",unique(...)" is
                // appended right after the list.
                strfiled += string.Format("{0} {1}", "SecondValueString", "TEXT");//最后一个别加逗号，方便后面唯一键值设置

                try
                {
                    var cmd = new SQLiteCommand(dbConnection);
                    // GetUpdateKey2(true) supplies the unique column list with each name in single
                    // quotes. "on conflict replace" makes any insert that collides on those
                    // columns replace the old row, so plain inserts into this table behave as
                    // upserts.
                    cmd.CommandText = string.Format("create table {0} ({1},unique({2}) on conflict replace)", tableName, strfiled, DPStruct.GetUpdateKey2(true));
                    var rev = cmd.ExecuteNonQuery();
                    // bRet is true only when ExecuteNonQuery reports a nonzero count; an exception
                    // also yields false.
                    if (rev == 0)
                    {
                        //没有任何记录
                    }
                    else
                    {
                        bRet = true;
                    }
                }
                catch
                {
                    bRet = false;
                }
                Close();

                return bRet;
            }

            /// <summary>
            /// 查询符合dp的条目是否存在
            /// </summary>
            public bool QueryTableBoolean(string tableName, DPStruct dp)
            {
                if (tableName == "")
                    return false;

                // The condition comes from GetUpdateKey, which may rewrite an empty dp.ValueString
                // to '' on the caller's object as a side effect.
                string updatekey = dp.GetUpdateKey(dp);
                if (!Open())
                {
                    return false;
                }
                var cmd = new SQLiteCommand(dbConnection);
                cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1}", tableName, updatekey);
                try
                {
                    var reader = cmd.ExecuteReader();

                    // Any matching row gives true; no rows or an exception give false, and both
                    // paths close the connection.
                    if (reader.HasRows)
                    {
                        Close();
                        return true;
                    }
                    Close();
                    return false;
                }
                catch
                {
                    Close();
                    return false;
                }
            }

            /// <summary>
            /// 查询信息
            /// </summary>
            public List<Dictionary<string, object>> QueryTable(string tableName, DPStruct dp)
            {
                if (tableName == "")
                    return null;

                string updatekey = "";
                // OC entries are matched through GetUpdateKeyOCKey, and plain entries through
                // GetUpdateKey.
                if (dp.IsOC)
                    updatekey = dp.GetUpdateKeyOCKey(dp);
                else
                    updatekey = dp.GetUpdateKey(dp);
                if (!Open())
                {
                    return null;
                }

                List<Dictionary<string, object>> infos = new List<Dictionary<string, object>>();
                var cmd = new SQLiteCommand(dbConnection);
                cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1}", tableName, updatekey);
                try
                {
                    var reader = cmd.ExecuteReader();
                    if (reader.FieldCount == 0)    //If there is no such type in the table.
                    {
                        return null;
                    }
                    // Each row becomes a dictionary from column name to the value returned by the
                    // reader, so SQL NULL columns arrive as DBNull.Value.
                    while (reader.Read())
                    {
                        Dictionary<string, object> fieldinfo = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            fieldinfo.Add(reader.GetName(i), reader.GetValue(i));
                        }
                        infos.Add(fieldinfo);
                    }
                }
                catch
                {
                    Close();
                    return null;
                }
                // A query that matches nothing returns an empty list, which is distinct from null:
                // null means bad input, an open failure or an error.
                Close();
                return infos;
            }

            public bool InsertTable(string tableName, DPStruct dp)
            {
                if (tableName == "")
                    return false;

                string fieldstr = "";
                string valuestr = "";

                // The field list and value tuple are placed as "(fields) values (values)", so both
                // must list columns in the same order.
                fieldstr = dp.GetFullFieldString(true);
                valuestr = dp.GetFullValueString(dp);

                if (!Open())
                {
                    return false;
                }
                var cmd = new SQLiteCommand(dbConnection);
                // This is a plain insert, but in a table made by CreateTable, the unique clause's
                // replace rule still overwrites a row with the same update key.
                cmd.CommandText = string.Format("insert into {0} {1} values {2}", tableName, fieldstr, valuestr);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }

            /// <summary>
            /// Identical to InsertTable except for the explicit "or replace", which replaces on any
            /// unique or primary key conflict regardless of how the table was created.
            /// </summary>
            public bool InsertOrUpdateTable2(string tableName, DPStruct dp)
            {
                if (tableName == "")
                    return false;

                string fieldstr = "";
                string valuestr = "";

                fieldstr = dp.GetFullFieldString(true);
                valuestr = dp.GetFullValueString(dp);

                if (!Open())
                {
                    return false;
                }
                var cmd = new SQLiteCommand(dbConnection);
                cmd.CommandText = string.Format("insert or replace into {0} {1} values {2}", tableName, fieldstr, valuestr);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }

            /// <summary>
            /// 删除一个OC
            /// </summary>
            public bool RemoveOC(string tableName, DPStruct dp, OCOperateRecordStruct record)
            {
                if (tableName == "")
                    return false;

                string updatekey = "";
                //开始根据添加或更新来组建更新字符串
                if (record.OcType == OCTypeEnum.List)
                {
                    dp.SecondKeyPropertyName = "Index";
                    dp.DicListKeyStringValue = record.IdxKey;

                    var obj = record.OperateObj;
                    if (obj is DPInterface)
                    {
                        //如果是DP接口则存储GUID
                        dp.SecondValueInt = 0;
                        dp.SecondValueDouble = 0.0;
                        dp.SecondValueString = string.Format("'GUID:{0}'", (obj as DPInterface).GUID);
                    }
                    else
                    {
                        Tools.DP.toJson(obj.GetType(), dp.DicListValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                        dp.SecondValueInt = intValue;
                        dp.SecondValueDouble = doubleValue;
                        dp.SecondValueString = strcopy;
                    }
                }
                else if (record.OcType == OCTypeEnum.Dictionary)
                {
                    var gentypes = record.OperateObj.GetType().GetGenericArguments();
                    var opType = record.OperateObj.GetType();
                    if (gentypes.Length == 2)
                    {
                        var propInfo_Key = opType.GetProperty("Key");
                        var propInfo_Val = opType.GetProperty("Value");

                        object objKey = propInfo_Key.GetValue(record.OperateObj);
                        object objVal = propInfo_Val.GetValue(record.OperateObj);
                        //设置key
                        var obj = objKey;
                        if (obj is DPInterface)
                        {
                            //如果是DP接口则存储GUID

                            dp.SecondKeyPropertyName = "GUID";
                            dp.DicListKeyIntValue = (int)((DPInterface)obj).GUID;
                            dp.DicListKeyDoubleValue = 0;
                            dp.DicListKeyStringValue = "";
                        }
                        else
                        {
                            Tools.DP.toJson(propInfo_Key.PropertyType, dp.DicListKeyValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                            dp.SecondKeyPropertyName = "Json";
                            dp.DicListKeyIntValue = intValue;
                            dp.DicListKeyDoubleValue = doubleValue;
                            dp.DicListKeyStringValue = strcopy;
                        }

                        //设置val
                        obj = objVal;
                        if (obj is DPInterface)
                        {
                            //如果是DP接口则存储GUID
                            dp.SecondValueInt = (int)((DPInterface)obj).GUID;
                            dp.SecondValueDouble = 0.0;
                            dp.SecondValueString = "'GUID'";
                        }
                        else
                        {
                            Tools.DP.toJson(propInfo_Val.PropertyType, dp.DicListValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                            dp.SecondValueInt = intValue;
                            dp.SecondValueDouble = doubleValue;
                            dp.SecondValueString = strcopy;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }


                // Here the condition comes from GetUpdateKey over the filled dp, while ClearOC
                // uses GetUpdateKeyOCKey without touching the element fields.
                updatekey = dp.GetUpdateKey(dp);
                if (!Open())
                {
                    return false;
                }
                var cmd = new SQLiteCommand(dbConnection);
                cmd.CommandText = string.Format("delete from {0} where {1}", tableName, updatekey);
                try
                {
                    // Deleting zero rows still returns true; only an exception reports false.
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }
            /// <summary>
            /// 删除一个OC
            /// </summary>
            public bool ClearOC(string tableName, DPStruct dp, OCOperateRecordStruct record)
            {
                if (tableName == "")
                    return false;

                // As in the MySQL version, record is not read; the condition depends only on dp.
                string updatekey = dp.GetUpdateKeyOCKey(dp);
                if (!Open())
                {
                    return false;
                }
                var cmd = new SQLiteCommand(dbConnection);
                cmd.CommandText = string.Format("delete from {0} where {1}", tableName, updatekey);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }

            /// <summary>
            /// 增量更新
            /// </summary>
            public bool InsertOrUpdateTableOC(string tableName, DPStruct dp, OCOperateRecordStruct record)
            {
                if (tableName == "")
                    return false;

                string fieldstr = "";
                string valuestr = "";

                //开始根据添加或更新来组建更新字符串
                if (record.OcType == OCTypeEnum.List)
                {
                    // The element encoding matches the MySQL version: an index in the string key
                    // column for lists, and a Key/Value split with GUID or toJson handling for
                    // dictionary entries.
                    dp.SecondKeyPropertyName = "Index";
                    dp.DicListKeyStringValue = record.IdxKey;

                    var obj = record.OperateObj;
                    if (obj is DPInterface)
                    {
                        //如果是DP接口则存储GUID
                        dp.SecondValueInt = 0;
                        dp.SecondValueDouble = 0.0;
                        dp.SecondValueString = string.Format("'GUID:{0}'", (obj as DPInterface).GUID);
                    }
                    else
                    {
                        Tools.DP.toJson(obj.GetType(), dp.DicListValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                        dp.SecondValueInt = intValue;
                        dp.SecondValueDouble = doubleValue;
                        dp.SecondValueString = strcopy;
                    }
                }
                else if (record.OcType == OCTypeEnum.Dictionary)
                {
                    var gentypes = record.OperateObj.GetType().GetGenericArguments();
                    var opType = record.OperateObj.GetType();
                    if (gentypes.Length == 2)
                    {
                        var propInfo_Key = opType.GetProperty("Key");
                        var propInfo_Val = opType.GetProperty("Value");

                        object objKey = propInfo_Key.GetValue(record.OperateObj);
                        object objVal = propInfo_Val.GetValue(record.OperateObj);
                        //设置key
                        var obj = objKey;
                        if (obj is DPInterface)
                        {
                            //如果是DP接口则存储GUID

                            dp.SecondKeyPropertyName = "GUID";
                            dp.DicListKeyIntValue = (int)((DPInterface)obj).GUID;
                            dp.DicListKeyDoubleValue = 0;
                            dp.DicListKeyStringValue = "";
                        }
                        else
                        {
                            Tools.DP.toJson(propInfo_Key.PropertyType, dp.DicListKeyValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                            dp.SecondKeyPropertyName = "Json";
                            dp.DicListKeyIntValue = intValue;
                            dp.DicListKeyDoubleValue = doubleValue;
                            dp.DicListKeyStringValue = strcopy;
                        }

                        //设置val
                        obj = objVal;
                        if (obj is DPInterface)
                        {
                            //如果是DP接口则存储GUID
                            dp.SecondValueInt = (int)((DPInterface)obj).GUID;
                            dp.SecondValueDouble = 0.0;
                            dp.SecondValueString = "'GUID'";
                        }
                        else
                        {
                            Tools.DP.toJson(propInfo_Val.PropertyType, dp.DicListValTypeEnum, obj, out long intValue, out double doubleValue, out string strcopy);
                            dp.SecondValueInt = intValue;
                            dp.SecondValueDouble = doubleValue;
                            dp.SecondValueString = strcopy;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // Passes true to GetFullFieldString, as InsertTable and InsertOrUpdateTable2 do.
                fieldstr = dp.GetFullFieldString(true);
                valuestr = dp.GetFullValueString(dp);

                if (!Open())
                {
                    return false;
                }
                var cmd = new SQLiteCommand(dbConnection);
                // Together with the table's unique clause, writing the same element a second time
                // overwrites the first row instead of adding one.
                cmd.CommandText = string.Format("insert or replace into {0} {1} values {2}", tableName, fieldstr, valuestr);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }
        }
        #region ObservableDictionary
        /// <summary>
        /// https://stackoverflow.com/questions/909569/is-there-an-observabledictionary-in-net
        /// </summary>
        [NotAPI]
        public class ObservableDictionary<TKey, TValue>
         : Dictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
        {
            /// <summary>
            /// The constructors pass straight to Dictionary's, so capacity and comparer behave as
            /// in the base class. A source dictionary is copied in without raising any events.
            /// </summary>
            public ObservableDictionary() : base()
            { }

            public ObservableDictionary(int capacity) : base(capacity)
            { }

            public ObservableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
            { }

            public ObservableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
            {
            }

            public ObservableDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer)
            {
            }

            public ObservableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer)
            {
            }

            /// <summary>
            /// The indexer, Add, Remove and Clear hide the Dictionary members with new rather than
            /// overriding them. Calls made through a Dictionary&lt;TKey,TValue&gt; or IDictionary
            /// reference run the base members and raise no events.
            /// </summary>
            public new TValue this[TKey key]
            {
                get
                {
                    return base[key];
                }

                set
                {
                    TValue oldValue = default(TValue);
                    // TryGetValue decides between Replace and Add. When the key is absent,
                    // oldValue stays default and only the Add branch uses the new item.
                    bool exists = TryGetValue(key, out oldValue);
                    KeyValuePair<TKey, TValue> oldItem = new KeyValuePair<TKey, TValue>(key, oldValue);

                    // The value is stored before the event is raised, so handlers see the new
                    // contents. The index comes from a fresh copy of Keys, which costs a pass over
                    // every key on each set.
                    base[key] = value;
                    KeyValuePair<TKey, TValue> newItem = new KeyValuePair<TKey, TValue>(key, value);
                    if (exists)
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                                                                newItem, oldItem, Keys.ToList().IndexOf(key)));
                    else
                    {
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                                newItem, Keys.ToList().IndexOf(key)));
                        // Count changes only when a key is added, so a replace raises no
                        // PropertyChanged.
                        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                    }
                }
            }

            /// <summary>
            /// A key that is already present is ignored silently, with no event, where
            /// Dictionary.Add would throw ArgumentException.
            /// </summary>
            public new void Add(TKey key, TValue value)
            {
                if (!ContainsKey(key))
                {
                    KeyValuePair<TKey, TValue> item = new KeyValuePair<TKey, TValue>(key, value);
                    base.Add(key, value);
                    // The index is taken after base.Add, so it reflects the key's position in the
                    // enumeration after insertion.
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                            item, Keys.ToList().IndexOf(key)));
                    OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                }
            }

            /// <summary>
            /// Returns false and raises nothing when the key is absent.
            /// </summary>
            public new bool Remove(TKey key)
            {
                TValue value;
                if (TryGetValue(key, out value))
                {
                    // this[key] goes through the hiding getter, which reads the base dictionary,
                    // so it yields the same value TryGetValue returned.
                    KeyValuePair<TKey, TValue> item = new KeyValuePair<TKey, TValue>(key, this[key]);
                    bool result = base.Remove(key);
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                                                    item, Keys.ToList().IndexOf(key)));
                    OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                    return result;
                }
                return false;
            }

            /// <summary>
            /// Reset and a Count change are raised even when the dictionary was already empty.
            /// </summary>
            public new void Clear()
            {
                base.Clear();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged;
            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                // Handlers run synchronously on the calling thread. An exception from a handler
                // reaches the caller after the dictionary has already changed.
                if (CollectionChanged != null)
                    CollectionChanged(this, e);
            }
            /// <summary>
            /// Within this class, every call passes "Count".
            /// </summary>
            protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, e);
            }
        }
        #endregion


        public partial class DPStruct
        {
            /// <summary>
            /// Collects readable properties of objType of any visibility, instance or static, that
            /// carry Full_PROPERTYAttribute. Marked properties without a getter are skipped, and a
            /// type with no marked properties gives an empty list.
            /// </summary>
            static public List<System.Reflection.PropertyInfo> GetFullPropertyList(Type objType)
            {
                List<System.Reflection.PropertyInfo> propertyInfos = new List<System.Reflection.PropertyInfo>();
                foreach (var p in objType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {

                    if (p.CanRead)
                    {
                        Full_PROPERTYAttribute att = (Full_PROPERTYAttribute)Attribute.GetCustomAttribute(p, typeof(Full_PROPERTYAttribute));
                        if (att != null)
                        {
                            propertyInfos.Add(p);
                        }
                    }

                }
                return propertyInfos;
            }

            /// <summary>
            /// Same scan as GetFullPropertyList, keyed on Part_PROPERTYAttribute.
            /// </summary>
            static public List<System.Reflection.PropertyInfo> GetPartPropertyList(Type objType)
            {
                List<System.Reflection.PropertyInfo> propertyInfos = new List<System.Reflection.PropertyInfo>();
                foreach (var p in objType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {

                    if (p.CanRead)
                    {
                        Part_PROPERTYAttribute att = (Part_PROPERTYAttribute)Attribute.GetCustomAttribute(p, typeof(Part_PROPERTYAttribute));
                        if (att != null)
                        {
                            propertyInfos.Add(p);
                        }
                    }

                }
                return propertyInfos;
            }

            /// <summary>
            /// Same scan, keyed on Update_PROPERTYAttribute.
            /// </summary>
            static public List<System.Reflection.PropertyInfo> GetUpdatePropertyList(Type objType)
            {
                List<System.Reflection.PropertyInfo> propertyInfos = new List<System.Reflection.PropertyInfo>();
                foreach (var p in objType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {

                    if (p.CanRead)
                    {
                        Update_PROPERTYAttribute att = (Update_PROPERTYAttribute)Attribute.GetCustomAttribute(p, typeof(Update_PROPERTYAttribute));
                        if (att != null)
                        {
                            propertyInfos.Add(p);
                        }
                    }

                }
                return propertyInfos;
            }

            /// <summary>
            /// Same scan, keyed on OCKey_PROPERTYAttribute.
            /// </summary>
            static public List<System.Reflection.PropertyInfo> GetOCKeyPropertyList(Type objType)
            {
                List<System.Reflection.PropertyInfo> propertyInfos = new List<System.Reflection.PropertyInfo>();
                foreach (var p in objType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {

                    if (p.CanRead)
                    {
                        OCKey_PROPERTYAttribute att = (OCKey_PROPERTYAttribute)Attribute.GetCustomAttribute(p, typeof(OCKey_PROPERTYAttribute));
                        if (att != null)
                        {
                            propertyInfos.Add(p);
                        }
                    }

                }
                return propertyInfos;
            }

            /// <summary>
            /// 用于关联sql语句，关键字的str形式
            /// </summary>
            public string GetUpdateKey(DPStruct dp)
            {
                List<string> updateKey = new List<string>();
                string retv = "";
                // This mutates the caller's dp: an empty ValueString becomes the literal '' so its
                // clause reads "ValueString = ''" instead of ending at the equals sign.
                if (dp.ValueString == "") dp.ValueString = "''";
                // Values are read from the dp argument, not from this instance.
                foreach (var prop in UpdatePropertyList)
                {
                    object objValue = prop.GetValue(dp);


                    // Every property except ValueString is converted by
                    // ConvertPropertyValueToDBValue. ValueString is inserted as stored, so it must
                    // already be an SQL literal with its own quotes; for example, ObjTypeName plus
                    // an empty ValueString gives "ObjTypeName = <converted> AND ValueString = ''".
                    var valuestr = Tools.SqlHelper.ConvertPropertyValueToDBValue(prop.PropertyType, prop.GetValue(dp));
                    if (prop.Name == "ValueString") updateKey.Add(string.Format("{0} = {1}", prop.Name, objValue));
                    else updateKey.Add(string.Format("{0} = {1}", prop.Name, valuestr));
                }
                // Clauses are joined with " AND ", so every update property must match; an empty
                // property list gives an empty string.
                retv = string.Join(" AND ", updateKey);

                return retv;
            }
            /// <summary>
            /// Lists the same UpdatePropertyList names in the same order, separated by commas.
            /// withDot wraps each name in single quotes; for example, names A and B give "'A','B'"
            /// with true and "A,B" with false. CreateTable passes true for its unique clause.
            /// </summary>
            public static string GetUpdateKey2(bool withDot = true)
            {
                List<string> updateKey = new List<string>();
                string retv = "";
                foreach (var prop in UpdatePropertyList)
                {

                    if (withDot) updateKey.Add(string.Format("'{0}'", prop.Name));
                    else updateKey.Add(string.Format("{0}", prop.Name));
                }
                retv = string.Join(",", updateKey);

                return retv;
            }

        }
    }
}
