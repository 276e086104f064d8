/*
 * Buffers rows for SQLite tables in memory and writes them to disk in batches from a background
 * thread, and also builds SQL text for reading those tables back. Callers describe a table with
 * TableDefine and FieldCollection.Add, then pass values through InsertNewRecord, which builds a
 * RecordType and puts it into whichever of two dictionaries is current. A buffered record whose
 * conflict-detect values all equal a new record's values is replaced by the new one. The thread
 * started by DP_StatisticInit first builds the connection string, then about every two seconds
 * switches the current buffer and writes out the other one in a single transaction using "insert
 * or replace". The query methods turn (field, value, mode) tuples into WHERE fragments and return
 * each row as a dictionary from column name to value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// Holds the table definitions, the two record buffers, the current-buffer flag and the
    /// connection string. A shared instance is reachable through Instance. The constructor is
    /// public, so further instances can be made, but each one keeps its own buffers and field list.
    /// </summary>
    public class DBTools
    {
        #region FieldType
        /// <summary>
        /// Describes one column. Type is the SQL type text written into CREATE TABLE. ObjType is
        /// passed to SqlHelper when values are turned into SQL text. DefaultValue is written when a
        /// record carries null for this field. ConflictDetect makes the field part of both the
        /// buffer matching key and the table's unique constraint. Parent points back to the owning
        /// FieldCollection, and its LimitRows is read when old rows are trimmed.
        /// </summary>
        public class FieldType
        {
            /// <summary>
            /// 父级
            /// </summary>
            public FieldCollection Parent { get; set; }
            /// <summary>
            /// 字段名
            /// </summary>
            public string Name { get; set; } = "";
            /// <summary>
            /// 字段类型, 如INTERGER
            /// </summary>
            public string Type { get; set; } = "";
            /// <summary>
            /// 字段对应的CS类型
            /// </summary>
            public Type ObjType { get; set; }
            /// <summary>
            /// 该字段的默认值
            /// </summary>
            public dynamic DefaultValue { get; set; }
            /// <summary>
            /// 该字段插入时是否需要传入值
            /// </summary>
            public bool NeedPassValue { get; set; } = true;
            /// <summary>
            /// 冲突检测
            /// </summary>
            public bool ConflictDetect { get; set; } = false;
        }
        #endregion

        #region ValueType
        /// <summary>
        /// One field's value inside a RecordType. Field links the value to its column; conflict
        /// matching reads both Field and Value.
        /// </summary>
        public class ValueType
        {
            /// <summary>
            /// 字段
            /// </summary>
            public FieldType Field { get; set; }
            /// <summary>
            /// Both InsertNewValueRecord overloads set this to Field.Name.
            /// </summary>
            public string FieldName { get; set; }
            public enum ValueTypeEnum
            {
                Bool,
                Byte,
                Ushort,
                Short,
                Uint,
                Int,
                Ulong,
                Long,
                Float,
                Double,
                String,
                Object
            }
            private ValueTypeEnum valueType = ValueTypeEnum.Bool;

            /// <summary>
            /// Returns Value as dynamic. GetFieldAndValueString treats a null result as "write the
            /// field's DefaultValue instead".
            /// </summary>
            public dynamic GetValue()
            {
                return Value;
            }

            /// <summary>
            /// 写入字段对应的值
            /// </summary>
            /// <param name="value"></param>
            public void WriteValue(object value)
            {
                valueType = ValueTypeEnum.Object;
                // The value is stored exactly as given, with no conversion. Conversion to SQL text
                // happens only at flush time in GetFieldAndValueString, using the field's ObjType.
                Value = value;
            }

            /// <summary>
            /// Null means no value was supplied. When the record is written, the field's
            /// DefaultValue takes its place.
            /// </summary>
            public object Value { get; set; } = null;
        }
        #endregion

        #region RecordType
        /// <summary>
        /// One pending row for TableName. Its values are keyed by FieldType instance. FieldType
        /// does not override Equals, so lookups succeed only with the same FieldType objects that
        /// the table's FieldCollection created.
        /// </summary>
        public class RecordType
        {
            public string TableName { get; set; }
            public Dictionary<FieldType, ValueType> FieldValuePair { get; set; }

            public RecordType()
            {
                FieldValuePair = new Dictionary<FieldType, ValueType>();
            }
            public void Add(FieldType field, ValueType value)
            {
                // Dictionary.Add throws if the same field is added twice. Each builder method adds
                // every field at most once.
                FieldValuePair.Add(field, value);
            }

            /// <summary>
            /// Returns null both when the field is absent and when its stored value is null.
            /// Conflict matching in AddToRecordsBuffer cannot tell these two cases apart.
            /// </summary>
            public dynamic GetValue(FieldType field)
            {
                if (FieldValuePair.ContainsKey(field))
                    return FieldValuePair[field].Value;

                return null;
            }

            /// <summary>
            /// Takes over the other record's dictionary object rather than copying its entries, so
            /// a later Add on either record shows up in both.
            /// </summary>
            public void CopyFrom(RecordType other)
            {
                FieldValuePair = other.FieldValuePair;
                TableName = other.TableName;
            }
        }
        #endregion

        #region FieldCollection
        /// <summary>
        /// Schema for one table. FieldTypeList keeps the fields in the order they were added, and
        /// that order becomes the CREATE TABLE column order. NeedPassFieldTypeList and
        /// ConflictFieldTypeList are subsets that Add fills at the same time.
        /// </summary>
        public class FieldCollection
        {
            /// <summary>
            /// 表名
            /// </summary>
            public string TableName { get; set; }
            /// <summary>
            /// 最大行数
            /// </summary>
            public int LimitRows { get; set; } = 0;
            /// <summary>
            /// 所有字段
            /// </summary>
            public List<FieldType> FieldTypeList { get; set; }
            /// <summary>
            /// 所有插入时需要输入值的字段
            /// </summary>
            public List<FieldType> NeedPassFieldTypeList { get; set; }
            /// <summary>
            /// 所有参与冲突检测的字段
            /// </summary>
            public List<FieldType> ConflictFieldTypeList { get; set; }
            /// <summary>
            /// Linear search with an exact, case-sensitive comparison. It returns the first field
            /// with that name, or null if there is none. Add does not reject duplicate names, so a
            /// later duplicate is never found here.
            /// </summary>
            public FieldType GetFieldFromName(string name)
            {
                foreach (var item in FieldTypeList)
                {
                    if (item.Name == name)
                        return item;
                }
                return null;
            }
            public FieldCollection(string tableName, int limitRows)
            {
                TableName = tableName;
                LimitRows = limitRows;
                FieldTypeList = new List<FieldType>();
                NeedPassFieldTypeList = new List<FieldType>();
                ConflictFieldTypeList = new List<FieldType>();
            }

            /// <summary>
            /// 添加字段
            /// </summary>
            /// <typeparam name="T">字段对应的CS类型</typeparam>
            /// <param name="name">字段名</param>
            /// <param name="type">字段类型</param>
            /// <param name="defaultValue">默认值</param>
            /// <param name="needPassValue">插入时是否需要传入值</param>
            public void Add<T>(string name, string type, object defaultValue, bool needPassValue = true, bool conflictDetect = false)
            {
                // T is recorded only as ObjType. No value is checked against it here.
                var fieldType = new FieldType()
                {
                    Parent = this,
                    Name = name,
                    Type = type,
                    ObjType = typeof(T),
                    DefaultValue = defaultValue,
                    NeedPassValue = needPassValue,
                    ConflictDetect = conflictDetect
                };

                FieldTypeList.Add(fieldType);
                // A field added with needPassValue false never enters a record built by
                // InsertNewValueRecord. Such a field is therefore left out of the INSERT column
                // list, and SQLite supplies its value.
                if (needPassValue)
                    NeedPassFieldTypeList.Add(fieldType);
                // Conflict fields feed both the duplicate replacement in AddToRecordsBuffer and
                // the "unique(...) on conflict replace" clause that CreateTable writes.
                if (conflictDetect)
                    ConflictFieldTypeList.Add(fieldType);
            }

            /// <summary>
            /// Calls func once for each need-pass field, in list order, and stores whatever it
            /// returns. If func throws, the empty catch ends the loop, and the record comes back
            /// holding only the fields filled so far. A flush then writes the missing columns with
            /// no value, so SQLite supplies them.
            /// </summary>
            public RecordType InsertNewValueRecord(Func<FieldType, object> func)
            {
                var record = new RecordType();
                record.TableName = TableName;
                try
                {                   
                    foreach (var field in NeedPassFieldTypeList)
                    {
                        var value = new ValueType();
                        value.Field = field;
                        dynamic obj = func(field);
                        value.WriteValue(obj);
                        value.FieldName = field.Name;
                        record.Add(field, value);
                    }
                }
                catch
                {

                }

                return record;
            }

            /// <summary>
            /// Pre-fills a dictionary with every need-pass field name mapped to null, so the
            /// callback only sets the values it knows. Example: fields a and b, and the callback
            /// sets info["a"] = 5. The record then gets a = 5 and b = null, and b is written with
            /// its DefaultValue at flush time.
            /// </summary>
            public RecordType InsertNewValueRecord(Action<Dictionary<string, object>> func)
            {
                var record = new RecordType();
                record.TableName = TableName;
                try
                {
                    Dictionary<string, object> info = new Dictionary<string, object>();
                    foreach (var item in NeedPassFieldTypeList)
                    {
                        info.Add(item.Name, null);
                    }

                    try
                    {
                        // If the callback throws, the entries it set before failing are kept, and
                        // the rest stay null. Building the record continues.
                        func(info);
                    }
                    catch
                    {
                       
                    }

                    foreach (var item in info)
                    {
                        var field = item.Key;
                        dynamic value = item.Value;
                        // If the callback added a name that is not a field of this table, this
                        // returns null and the fieldType.Name access below throws. The outer catch
                        // then returns the record with only the entries processed before that
                        // name.
                        var fieldType = GetFieldFromName(field);

                        var dValue = new ValueType();
                        dValue.Field = fieldType;
                        dValue.WriteValue(value);
                        dValue.FieldName = fieldType.Name;
                        record.Add(fieldType, dValue);
                    }                  
                }
                catch
                {

                }

                return record;
            }
        }
        #endregion

        #region 单例
        /// <summary>
        /// Created by the static initializer, so the DataBase folder is created when the type is
        /// first used. The setter lets callers swap in another instance.
        /// </summary>
        private static DBTools instance = new DBTools();
        public static DBTools Instance
        {
            get => instance;
            set => instance = value;
        }
        #endregion

        /// <summary>
        /// Makes sure the DataBase folder exists under the application directory, because
        /// OpenOrCreateDatabase places the .db file inside it.
        /// </summary>
        public DBTools()
        {
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\DataBase"))
                Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\DataBase");
        }

        #region 统计线程

        public List<FieldCollection> FieldsCollection { get => fieldsCollection; set => fieldsCollection = value; }
        public CurrentRecordsBuffer CurrentBuffer { get => currentBuffer; set => currentBuffer = value; }
        public Dictionary<string, List<RecordType>> RecordsBuffer1 { get => recordsBuffer1; set => recordsBuffer1 = value; }
        public Dictionary<string, List<RecordType>> RecordsBuffer2 { get => recordsBuffer2; set => recordsBuffer2 = value; }

        private Thread DP_StatisticThread = null;
        private List<FieldCollection> fieldsCollection = new List<FieldCollection>();
        public enum CurrentRecordsBuffer
        {
            Buffer1,
            Buffer2
        }
        /// <summary>
        /// The buffer that AddToRecordsBuffer currently writes into. The other buffer is the one
        /// the background thread flushes.
        /// </summary>
        private CurrentRecordsBuffer currentBuffer = CurrentRecordsBuffer.Buffer1;
        private Dictionary<string, List<RecordType>> recordsBuffer1 = new Dictionary<string, List<RecordType>>();
        private Dictionary<string, List<RecordType>> recordsBuffer2 = new Dictionary<string, List<RecordType>>();
        /// <summary>
        /// AddToRecordsBuffer takes lockCurrentBuffer first and then a buffer lock. The background
        /// thread takes each of these locks on its own, never one inside another.
        /// </summary>
        private readonly object lockRecordsBuffer1 = new object();
        private readonly object lockRecordsBuffer2 = new object();
        private readonly object lockCurrentBuffer = new object();
        /// <summary>
        /// Static, so every DBTools instance shares it. It is passed on to OpenOrCreateDatabase
        /// when the thread starts.
        /// </summary>
        static string projectName = "";
        /// <summary>
        /// Each call starts a new background thread. The connection string is built on that thread,
        /// so queries issued before it reaches OpenOrCreateDatabase run with an empty connection
        /// string. Because the thread is a background thread, it does not keep the process alive.
        /// </summary>
        public void DP_StatisticInit(string projName)
        {
            projectName = projName;

            DP_StatisticThread = new Thread(DP_StatisticThreadFunc);
            DP_StatisticThread.IsBackground = true;
            DP_StatisticThread.Priority = ThreadPriority.BelowNormal;
            DP_StatisticThread.Start();
        }
        /// <summary>
        /// Runs forever. count counts 500 ms sleeps, so the swap and flush happen on every fourth
        /// tick, roughly every two seconds plus the time the flush takes.
        /// </summary>
        internal void DP_StatisticThreadFunc()
        {
            int count = 0;
            OpenOrCreateDatabase(projectName, "database");
            while (true)
            {
                Thread.Sleep(500);
                count++;
                if (count >= 4)
                {
                    // Swap order: clear the idle buffer (it was flushed during the previous
                    // cycle), point producers at it, then flush the buffer they were using. The
                    // flushed records stay in place until the next swap clears them. A flush that
                    // fails is therefore not retried, and its records are lost.
                    if (currentBuffer == CurrentRecordsBuffer.Buffer1)
                    {
                        lock (lockRecordsBuffer2)
                        {
                            RecordsBuffer2.Clear();
                        }
                        // AddToRecordsBuffer holds lockCurrentBuffer for its whole add, so this
                        // switch waits for any add in progress. After the switch, no record can
                        // land in Buffer1 while it is being flushed.
                        lock (lockCurrentBuffer)
                            currentBuffer = CurrentRecordsBuffer.Buffer2;
                        try
                        {
                            lock(lockRecordsBuffer1)
                            {
                                // InsertOrUpdateTableContinuous reports most failures through its
                                // return value, which is ignored here. The catch only handles
                                // exceptions that escape it.
                                if (RecordsBuffer1.Count > 0)
                                    InsertOrUpdateTableContinuous(RecordsBuffer1);
                            }
                        }
                        catch (Exception)
                        {

                        }                                               
                    }
                    else if (currentBuffer == CurrentRecordsBuffer.Buffer2)
                    {
                        // Mirror of the Buffer1 branch with the roles of the two buffers reversed.
                        lock (lockRecordsBuffer1)
                        {
                            RecordsBuffer1.Clear();
                        }
                        lock (lockCurrentBuffer)
                            currentBuffer = CurrentRecordsBuffer.Buffer1;
                        try
                        {
                            lock (lockRecordsBuffer2)
                            {
                                if (RecordsBuffer2.Count > 0)
                                    InsertOrUpdateTableContinuous(RecordsBuffer2);
                            }
                        }
                        catch (Exception)
                        {

                        }                        
                    }
                    count = 0;
                }
            }
        }
        /// <summary>
        /// Puts a record into the current buffer under that table's name. If the record has
        /// conflict-detect fields and a buffered record of the same table matches all of them, the
        /// new record takes the place of the last such match, keeping its position. Otherwise the
        /// record is appended. Example: conflict field "code", and the buffer holds code=A (v1) and
        /// then code=B. Adding code=A (v2) overwrites the v1 entry, so the list is still A, B.
        /// </summary>
        public void AddToRecordsBuffer(RecordType recordType)
        {
            lock (lockCurrentBuffer)
            {
            if (CurrentBuffer == CurrentRecordsBuffer.Buffer1)
            {
                lock (lockRecordsBuffer1)
                {
                    if (!RecordsBuffer1.ContainsKey(recordType.TableName))
                        RecordsBuffer1.Add(recordType.TableName, new List<RecordType>());

                    // The conflict values come from the new record's own entries. A conflict field
                    // that the record does not carry, such as one with NeedPassValue false, is not
                    // compared.
                    var conflictList = recordType.FieldValuePair.Values.Where(x => x.Field.ConflictDetect == true).ToList();
                    if (conflictList.Count > 0)
                    {
                        // A buffered record matches only when every conflict value agrees. A
                        // non-null stored value is compared with Equals, which also checks the
                        // type, so a boxed int 1 does not equal a long 1. A null stored value
                        // matches only a null new value.
                        var matchList = RecordsBuffer1[recordType.TableName].Where(x =>
                        {
                            int count = 0;
                            foreach (var item in conflictList)
                            {
                                object value = x.GetValue(item.Field);
                                if (value != null)
                                {                                    
                                    if (value.Equals(item.Value))
                                        count++;
                                }
                                else
                                {
                                    if (x.GetValue(item.Field) == item.Value)
                                    {
                                        count++;
                                    }
                                }
                            }
                            if (count == conflictList.Count)
                                return true;
                            else
                                return false;
                        });
                        if (matchList!=null && matchList.Count() > 0)
                        {
                            // Where is lazy, so Count and Last run the predicate again. IndexOf
                            // compares RecordType references, which finds exactly the entry that
                            // matched.
                            var lastItem = matchList.Last();
                            var index = RecordsBuffer1[recordType.TableName].IndexOf(lastItem);
                            if (index != -1)
                                RecordsBuffer1[recordType.TableName][index] = recordType;
                            // The replacing record is not appended as well. Adds made through this
                            // method therefore keep at most one record per set of conflict values
                            // in a buffer.
                            return;
                        }
                    }

                    RecordsBuffer1[recordType.TableName].Add(recordType);
                }
            }
            else if (CurrentBuffer == CurrentRecordsBuffer.Buffer2)
            {
                // Same steps as the Buffer1 branch, applied to Buffer2 while it is current.
                lock (lockRecordsBuffer2)
                {
                    if (!RecordsBuffer2.ContainsKey(recordType.TableName))
                        RecordsBuffer2.Add(recordType.TableName, new List<RecordType>());

                    var conflictList = recordType.FieldValuePair.Values.Where(x => x.Field.ConflictDetect == true).ToList();
                    if (conflictList.Count > 0)
                    {
                        var matchList = RecordsBuffer2[recordType.TableName].Where(x =>
                        {
                            int count = 0;
                            foreach (var item in conflictList)
                            {
                                object value = x.GetValue(item.Field);
                                if (value != null)
                                {
                                    if (value.Equals(item.Value))
                                        count++;
                                }
                                else
                                {
                                    if (x.GetValue(item.Field) == item.Value)
                                    {
                                        count++;
                                    }
                                }
                            }

                            if (count == conflictList.Count)
                                return true;
                            else
                                return false;
                        });
                        if (matchList!=null && matchList.Count() > 0)
                        {
                            var lastItem = matchList.Last();
                            var index = RecordsBuffer2[recordType.TableName].IndexOf(lastItem);
                            if (index != -1)
                                RecordsBuffer2[recordType.TableName][index] = recordType;
                            return;
                        }
                    }

                    RecordsBuffer2[recordType.TableName].Add(recordType);
                }
            }
            }

           
        }
        #endregion



        #region 数据库插入
        /// <summary>
        /// Returns the existing collection if a table with this name is already defined. In that
        /// case the new limitRows is ignored, and fields added afterwards go onto the same
        /// collection. Defining a table does not create it in the database; CreateTable does that.
        /// </summary>
        public FieldCollection TableDefine(string tableName, int limitRows)
        {
            var fCollection = GetTable(tableName);
            if (fCollection != null)
                return fCollection;

            var collection = new FieldCollection(tableName, limitRows);
            lock (lockFieldsCollection)
            {
                FieldsCollection.Add(collection);
            }
            
            return collection;
        }

        private readonly object lockFieldsCollection = new object();

        /// <summary>
        /// Linear search under lockFieldsCollection with an exact name comparison. It returns the
        /// first match, or null if there is none.
        /// </summary>
        public FieldCollection GetTable(string tableName)
        {
            lock(lockFieldsCollection)
            {
                foreach (var item in FieldsCollection)
                {
                    if (item.TableName == tableName)
                        return item;
                }
            }

            return null;
        }

        /// <summary>
        /// A record for a table that was never defined is dropped without notice. Otherwise the
        /// record is only buffered; it reaches the database at the next flush.
        /// </summary>
        public void InsertNewRecord(string tableName, Func<FieldType, object> func)
        {
            var table = GetTable(tableName);
            if (table == null)
                return;

            var newRecord = table.InsertNewValueRecord(func);

            if (newRecord != null)
                AddToRecordsBuffer(newRecord);
        }

        /// <summary>
        /// Same as the overload above, but the values come from a dictionary that the callback
        /// fills.
        /// </summary>
        public void InsertNewRecord(string tableName, Action<Dictionary<string, object>> func)
        {
            var table = GetTable(tableName);
            if (table == null)
                return;

            var newRecord = table.InsertNewValueRecord(func);

            if (newRecord != null)
                AddToRecordsBuffer(newRecord);
        }
        #endregion

        #region Sqlite数据库操作函数

        private System.Data.SQLite.SQLiteConnectionStringBuilder connBuilder = null;
        private string connBuilderString = "";

        /// <summary>
        /// 生成数据库连接字符串
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="dbName"></param>
        public void OpenOrCreateDatabase(string projectName, string dbName)
        {
            connBuilder = new System.Data.SQLite.SQLiteConnectionStringBuilder();
            var path = Associate.GetApplicationDirectory();
            connBuilder.DataSource = path + "\\DataBase\\" + dbName + ".db"; //数据库地址
            connBuilder.SyncMode = SynchronizationModes.Off;   // 启动异步模式                                         
            connBuilder.JournalMode = SQLiteJournalModeEnum.Memory;  // 内存方式处理回滚日志      
            connBuilder.FailIfMissing = false;  //数据库不存在时创建     
            connBuilder.PageSize = 65536;       // 数据库读写页大小
            connBuilder.UseUTF16Encoding = true; // 使用UTF16字符
            connBuilder.CacheSize = 60000; // 缓存大小
            connBuilder.BinaryGUID = true;      // 以二进制方式存储GUID
            connBuilder.DateTimeFormat = SQLiteDateFormats.Ticks;   // 以ticks方式存储日期

            // Every query and write method below opens a fresh connection from this string and
            // closes it when the method returns.
            connBuilderString = connBuilder.ToString();
        }
        /// <summary>
        /// Equal produces "=". Like produces a contains-match with % on both sides. Between reads a
        /// "low/high" value and produces a range.
        /// </summary>
        public enum QueryModeEnum
        {
            Equal,
            Like,
            Between
        }
        /// <summary>
        /// Bottom2Top adds ORDER BY id DESC. Top2Bottom adds no ORDER BY.
        /// </summary>
        public enum QueryDirectionEnum
        {
            Top2Bottom,
            Bottom2Top
        }
        /// <summary>
        /// Turns each tuple into one SQL fragment; callers join the fragments with " and ". A null
        /// list gives an empty list. If the table is unknown, the fragments built so far are
        /// returned. field.ObjType is read without a check, so a field name missing from the table
        /// throws out of this method. Field names are inserted as given.
        /// </summary>
        public List<string> GetSearchList(string tableName, List<Tuple<string, object, QueryModeEnum>> queryPara)
        {
            if (queryPara == null) return new List<string>();
            List<string> paraList = new List<string>();
            if (queryPara != null && queryPara.Count != 0)
            {
                foreach (var para in queryPara)
                {
                    string fieldName = para.Item1;
                    dynamic fieldValue = para.Item2;
                    QueryModeEnum queryMode = para.Item3;
                    var fieldCollections = GetTable(tableName);
                    if (fieldCollections == null) return paraList;
                    var field = fieldCollections.GetFieldFromName(fieldName);
                    if (queryMode == QueryModeEnum.Equal)
                    {
                        // Example: ("id", 5, Equal) becomes "id = " followed by whatever SqlHelper
                        // returns for 5 with the field's ObjType.
                        paraList.Add(string.Format("{0} {1} {2}", fieldName, "=", SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, fieldValue)));
                    }
                    else if (queryMode == QueryModeEnum.Like)
                    {
                        string valueStr = "";
                        string oriTempStr = SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, fieldValue);
                        // If the converted value is wrapped in single quotes, one quote is
                        // stripped from each end and the text is re-wrapped with % wildcards so it
                        // matches anywhere. For example, 'abc' becomes name like '%abc%', and an
                        // unquoted 12 becomes '%12%'.
                        if (oriTempStr.StartsWith("'") && oriTempStr.EndsWith("'"))
                        {
                            var tempStr = oriTempStr.Substring(1);
                            var finalStr = tempStr.Substring(0, tempStr.Length - 1);
                            valueStr = "'%" + finalStr + "%'";
                        }
                        else
                        {
                            valueStr = "'%" + oriTempStr + "%'";
                        }
                        paraList.Add(string.Format("{0} {1} {2}", fieldName, "like", valueStr));
                    }
                    else if (queryMode == QueryModeEnum.Between)
                    {
                        string valueStr = SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, fieldValue);
                        // The converted value is split on '/'. The first part is an exclusive
                        // lower bound (>) and the second an inclusive upper bound (<=), each
                        // quoted. "10/20" gives f > '10' and f <= '20'. "/20" gives only f <=
                        // '20'. "/" adds nothing. A value without '/' makes subValues[1] throw.
                        var subValues = valueStr.Split('/');
                        var subValue1 = subValues[0];
                        var subValue2 = subValues[1];
                        if (subValue1 != "")
                        {
                            if (subValue2 == "")
                                paraList.Add(string.Format("{0} {1} '{2}'", fieldName, ">", subValue1));
                            else
                                paraList.Add(string.Format("{0} {1} '{2}' and {3} {4} '{5}'", fieldName, ">", subValue1, fieldName, "<=", subValue2));
                        }
                        else
                        {
                            if (subValue2 != "")
                            {
                                paraList.Add(string.Format("{0} {1} '{2}'", fieldName, "<=", subValue2));
                            }
                        }
                    }
                }
            }
            return paraList;
        }

        /// <summary>
        /// Counts rows with a non-null id that match queryStr, which is raw WHERE text such as
        /// joined GetSearchList output. The table needs an id column. It returns 0 for an empty
        /// table name and 0 when the query fails. The optional ORDER BY does not change the count.
        /// </summary>
        public long QueryCountLowLevel(string tableName, string queryStr, QueryDirectionEnum direction = QueryDirectionEnum.Top2Bottom)
        {
            long count = 0;
            if (tableName == "")
                return count;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string dirStr = "";
                        if (direction == QueryDirectionEnum.Bottom2Top)
                            dirStr = "ORDER BY id DESC";
                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT COUNT(id) FROM {0} {1}", tableName, dirStr);
                        else
                            cmd.CommandText = String.Format("SELECT COUNT(id) FROM {0} WHERE {1} {2}", tableName, queryStr, dirStr);
                        SQLiteDataReader SQLiteDataReader = null;
                        try
                        {
                            SQLiteDataReader = cmd.ExecuteReader();

                            if (SQLiteDataReader.FieldCount == 0)
                            {
                                SQLiteDataReader.Close();
                                return count;
                            }

                            // COUNT yields a single row, so this loop reads one value.
                            while (SQLiteDataReader.Read())
                            {
                                count = Convert.ToInt64(SQLiteDataReader.GetValue(0));
                            }
                            SQLiteDataReader.Close();
                        }
                        catch (System.Exception)
                        {
                            if (SQLiteDataReader != null)
                                SQLiteDataReader.Close();
                            return 0;
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
            
            return count;
        }

        /// <summary>
        /// Runs SELECT * with an optional raw WHERE, order and page, and returns each row as a
        /// column-name-to-value dictionary. SQL NULL comes back as DBNull. It returns null for an
        /// empty table name, when the reader fails or when there are no columns. If the connection
        /// fails to open, it returns an empty list, so callers meet both null and empty.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableLowLevel(string tableName, string queryStr, QueryDirectionEnum direction = QueryDirectionEnum.Top2Bottom, int startIdx = -1, int endIdx = -1)
        {
            if (tableName == "")
                return null;
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string dirStr = "";
                        if (direction == QueryDirectionEnum.Bottom2Top)
                            dirStr = "ORDER BY id DESC";

                        string limitStr = "";
                        // The condition is false only when both indexes are -1, which means no
                        // paging. Example 20 and 30 gives limit 10 offset 20. Example 9 and 3
                        // (start greater than end) gives limit 1 offset 3, a single row. Example 5
                        // and 5 gives limit 0, which returns no rows.
                        if (startIdx != endIdx || startIdx != -1)
                        {
                            int limit = 0;
                            if (startIdx > endIdx)
                            {
                                limit = 1;
                                limitStr = string.Format("limit {0} offset {1}", limit, endIdx);
                            }
                            else
                            {
                                limit = endIdx - startIdx;
                                limitStr = string.Format("limit {0} offset {1}", limit, startIdx);
                            }

                        }

                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT * FROM {0} {1} {2}", tableName, dirStr, limitStr);
                        else
                            cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} {3}", tableName, queryStr, dirStr, limitStr);
                            
                        SQLiteDataReader SQLiteDataReader = null;
                        try
                        {
                            SQLiteDataReader = cmd.ExecuteReader();

                            if (SQLiteDataReader.FieldCount == 0)
                            {
                                SQLiteDataReader.Close();
                                return null;
                            }

                            while (SQLiteDataReader.Read())
                            {
                                Dictionary<string, object> item = new Dictionary<string, object>();
                                for (int i = 0; i < SQLiteDataReader.FieldCount; i++)
                                {
                                    // Dictionary.Add throws on a repeated column name. The catch
                                    // below then makes the method return null.
                                    item.Add(SQLiteDataReader.GetName(i), SQLiteDataReader.GetValue(i));
                                }
                                result.Add(item);
                            }
                            SQLiteDataReader.Close();
                        }
                        catch (System.Exception)
                        {
                            if (SQLiteDataReader != null)
                                SQLiteDataReader.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
                        
            return result;
        }

        /// <summary>
        /// Same as QueryTableLowLevel, but the order comes from a JSON string such as
        /// {"name":"code","order":"desc"}. With no sort string, the order is id descending. Rows
        /// are ordered by LENGTH first and then by value, so numeric text sorts as 9 before 10.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableLowLevelSort(string tableName, string queryStr, string sort = "", int startIdx = -1, int endIdx = -1)
        {
            if (tableName == "")
                return null;
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string dirStr = "";
                        if (sort == "")
                            dirStr = "ORDER BY id DESC";
                        else
                        {
                            JObject json = JObject.Parse(sort);
                            // Backticks are doubled before SqliteEscape wraps the name, so the
                            // name stays one quoted identifier. Bad JSON or a missing key throws
                            // outside the inner try, and the method then returns an empty list.
                            string sortName = SqliteEscape(json["name"].ToString().Replace("`", "``"));
                            // Any order value other than "desc", compared case-insensitively after
                            // trimming, gives ASC.
                            string sortOrder = json["order"].ToString().Trim().Equals("desc", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
                            dirStr = " ORDER BY LENGTH(" + sortName + ")," + sortName + " " + sortOrder + " ";
                        }

                        string limitStr = "";
                        if (startIdx != endIdx || startIdx != -1)
                        {
                            int limit = 0;
                            if (startIdx > endIdx)
                            {
                                limit = 1;
                                limitStr = string.Format("limit {0} offset {1}", limit, endIdx);
                            }
                            else
                            {
                                limit = endIdx - startIdx;
                                limitStr = string.Format("limit {0} offset {1}", limit, startIdx);
                            }
                        }

                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT * FROM {0} {1} {2}", tableName, dirStr, limitStr);
                        else
                            cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} {3}", tableName, queryStr, dirStr, limitStr);
                        SQLiteDataReader SQLiteDataReader = null;
                        try
                        {
                            SQLiteDataReader = cmd.ExecuteReader();

                            if (SQLiteDataReader.FieldCount == 0)
                            {
                                SQLiteDataReader.Close();
                                return null;
                            }

                            while (SQLiteDataReader.Read())
                            {
                                Dictionary<string, object> item = new Dictionary<string, object>();
                                for (int i = 0; i < SQLiteDataReader.FieldCount; i++)
                                {
                                    item.Add(SQLiteDataReader.GetName(i), SQLiteDataReader.GetValue(i));
                                }
                                result.Add(item);
                            }
                            SQLiteDataReader.Close();
                        }
                        catch (System.Exception)
                        {
                            if (SQLiteDataReader != null)
                                SQLiteDataReader.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
            
            return result;
        }


        /// <summary>
        /// Builds the WHERE text from the tuples and delegates the query. A null or empty tuple
        /// list selects every row. Exceptions thrown by GetSearchList are not caught here.
        /// </summary>
        public List<Dictionary<string, object>> QueryTable(string tableName, List<Tuple<string, object, QueryModeEnum>> queryPara = null, QueryDirectionEnum direction = QueryDirectionEnum.Top2Bottom, int startIdx = -1, int endIdx = -1)
        {
            if (tableName == "")
                return null;
            List<string> paraList = GetSearchList(tableName, queryPara);
            string queryStr = "";
            if (paraList.Count != 0)
                queryStr = string.Join(" and ", paraList);

            return QueryTableLowLevel(tableName, queryStr, direction, startIdx, endIdx);
        }

        /// <summary>
        /// The sorting counterpart of QueryTable; it passes the sort JSON through to
        /// QueryTableLowLevelSort.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableSort(string tableName, List<Tuple<string, object, QueryModeEnum>> queryPara = null, string sort = "", int startIdx = -1, int endIdx = -1)
        {
            if (tableName == "")
                return null;
            List<string> paraList = GetSearchList(tableName, queryPara);
            string queryStr = "";
            if (paraList.Count != 0)
                queryStr = string.Join(" and ", paraList);

            return QueryTableLowLevelSort(tableName, queryStr, sort, startIdx, endIdx);
        }

        /// <summary>
        /// Reads every table name from sqlite_master and checks it with List.Contains, which
        /// compares ordinally. It returns false when there are no tables and when any step throws.
        /// </summary>
        public bool TableExist(string tableName)
        {
            bool exist = false;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' order by name";
                        SQLiteDataReader SQLiteDataReader = cmd.ExecuteReader();
                        if (!SQLiteDataReader.HasRows)
                        {
                            SQLiteDataReader.Close();
                            return false;
                        }

                        List<string> temp = new List<string>();
                        while (SQLiteDataReader.Read())
                        {
                            temp.Add(SQLiteDataReader.GetValue(0).ToString());
                        }
                        if (temp.Contains(tableName))
                            exist = true;
                        SQLiteDataReader.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
            


            return exist;                
        }

        /// <summary>
        /// Returns false if the table already exists or the statement fails. Columns are written as
        /// "name type" in definition order, and conflict fields go into a unique clause with "on
        /// conflict replace". Example: id "INTEGER PRIMARY KEY" and code "TEXT" as the conflict
        /// field give: create table `t` (id INTEGER PRIMARY KEY,code TEXT,unique('code') on
        /// conflict replace).
        /// </summary>
        public bool CreateTable(string tableName, FieldCollection fieldsSettings)
        {
            if (TableExist(tableName))
                return false;

            bool result = false;

            List<string> vars = new List<string>();
            List<string> cNames = new List<string>();
            foreach (var item in fieldsSettings.FieldTypeList)
            {
                vars.Add(string.Format("{0} {1}", item.Name, item.Type));
            }
            foreach (var item in fieldsSettings.ConflictFieldTypeList)
            {
                cNames.Add(string.Format("'{0}'", item.Name));
            }
            string varStr = string.Join(",", vars);
            string cStr = "";
            // With no fields, the statement becomes "create table `t` ()", which SQLite rejects,
            // so false is returned.
            if (vars.Count > 0)
                cStr = string.Join(",", cNames);

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        if (cStr != "")
                            cmd.CommandText = String.Format("create table {0} ({1},unique({2}) on conflict replace)",SqliteEscape(tableName), varStr, cStr);
                        else
                            cmd.CommandText = String.Format("create table {0} ({1})",SqliteEscape(tableName), varStr);

                        int exeRst = cmd.ExecuteNonQuery();
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Builds the column list and the VALUES tuples for one multi-row INSERT. Column names are
        /// taken only from the first record; values of later records are matched to those columns
        /// by position in their own dictionaries. Example: two records carrying a and b give
        /// ('a','b') and two tuples, each holding the converted a and b.
        /// </summary>
        public Tuple<string, string> GetFieldAndValueString(List<RecordType> records)
        {
            bool isFirst = false;
            List<string> fieldList = new List<string>();
            string fieldStr = "";
            List<List<string>> valueList = new List<List<string>>();
            foreach (var item in records)
            {
                List<string> itemValueList = new List<string>();
                foreach (var pair in item.FieldValuePair)
                {
                    var field = pair.Key;
                    var value = pair.Value;
                    // isFirst turns true after the first record has been read, and from then on
                    // names are no longer collected.
                    if (!isFirst)
                    {
                        fieldList.Add(string.Format("'{0}'", field.Name));
                    }
                    var converted = value.GetValue();
                    if (converted == null)
                    {
                        // A missing value falls back to the field's DefaultValue, converted with
                        // the same ObjType.
                        itemValueList.Add(string.Format("{0}", SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, field.DefaultValue)));
                    }
                    else
                    {
                        itemValueList.Add(string.Format("{0}", SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, converted)));
                    }
                    
                }
                valueList.Add(itemValueList);
                isFirst = true;
            }
            fieldStr = "(" + string.Join(",", fieldList) + ")";
            List<string> valueStrList = new List<string>();
            foreach (List<string> item in valueList)
            {
                string singleValueStr = "(" + string.Join(",", item) + ")";
                valueStrList.Add(singleValueStr);
            }

            var valueStr = string.Join(",", valueStrList);
            
            return new Tuple<string, string>(fieldStr, valueStr);
        }

        /// <summary>
        /// 如果超过最大行数1000行，那么执行删除，让行数回到上限
        /// </summary>
        /// <param name="records"></param>
        public void DetectOverLimit(string tableName, List<RecordType> records)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    //获取行数上限
                    if (records != null && records.Count > 0)
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            FieldType field1 = records[0].FieldValuePair.First().Key;
                            // The limit comes from the Parent of the first record's first field.
                            // With LimitRows 0, trimming starts once the span reaches 1000.
                            int rowsLimitation = field1.Parent.LimitRows;

                            //获取总共有多少行记录
                            cmd.CommandText = string.Format("select MaxRowId - MinRowId + 1 from (select max(id) as MaxRowId from {0}) JOIN (select min(id) as MinRowId from {0});", tableName);
                            SQLiteDataReader SQLiteDataReader = cmd.ExecuteReader();
                            int count = 0;
                            if (SQLiteDataReader.HasRows)
                            {
                                SQLiteDataReader.Read();
                                try
                                {
                                    count = SQLiteDataReader.GetInt32(0);
                                }
                                catch
                                {

                                }
                                SQLiteDataReader.Close();
                            }
                                
                            //获取第一个记录的rowid
                            cmd.CommandText = string.Format("SELECT * FROM {0} LIMIT 1", tableName);
                            SQLiteDataReader = cmd.ExecuteReader();
                            if (SQLiteDataReader.HasRows)
                            {
                                SQLiteDataReader.Read();
                                int firstRow = 0;
                                try
                                {
                                    firstRow = SQLiteDataReader.GetInt32(0);
                                }
                                catch
                                {

                                }
                                SQLiteDataReader.Close();
                                // The 1000-row margin makes deletion happen in batches rather than
                                // on every flush.
                                if (count >= rowsLimitation + 1000)
                                {
                                    int rowsToDelete = count - rowsLimitation;
                                    cmd.CommandText = string.Format("delete from {0} where rowid between {1} and {2}", tableName, firstRow, firstRow + rowsToDelete);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
         
        }

        /// <summary>
        /// Trims every table first, each with its own connection. Then it inserts each table's
        /// records in one transaction with one multi-row "insert or replace" per table. If any
        /// statement throws, Commit is never reached, disposing the transaction rolls back every
        /// table, and false is returned. A buffer creates a key only together with its first
        /// record, so each list here is non-empty.
        /// </summary>
        public bool InsertOrUpdateTableContinuous(Dictionary<string, List<RecordType>> recordsList)
        {
            foreach (var item in recordsList)
            {
                string tableName = item.Key;
                var records = item.Value;
                DetectOverLimit(tableName, records);                
            }
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        foreach (var item in recordsList)
                        {
                            string tableName = item.Key;
                            var records = item.Value;
                            var fieldAndValueStrings = GetFieldAndValueString(records);
                            string fieldStr = fieldAndValueStrings.Item1;
                            string valueStr = fieldAndValueStrings.Item2;
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                // With "or replace" and the table's "unique ... on conflict
                                // replace", a row with the same conflict values or primary key
                                // overwrites the stored one instead of failing.
                                cmd.CommandText = String.Format("insert or replace into {0} {1} values {2}", SqliteEscape(tableName), fieldStr, valueStr);
                                cmd.ExecuteNonQuery();
                            }
                        }                        
                        transaction.Commit();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps the text in backticks only. Embedded backticks are not doubled here;
        /// QueryTableLowLevelSort doubles them before calling. Example: my table becomes `my
        /// table`.
        /// </summary>
        public static string SqliteEscape(string keyWord)
        {
            return string.Format("`{0}`", keyWord);
        }
        /// <summary>
        /// Writes one table's records immediately, without the buffer, and then trims on the same
        /// connection. This trim uses the real COUNT(id) rather than the id span used by
        /// DetectOverLimit. An empty table name gives false. If the insert or trim throws, false is
        /// returned. If the connection itself cannot open, the outer catch lets the method return
        /// true.
        /// </summary>
        public bool InsertOrUpdateTable(string tableName, List<RecordType> records)
        {
            if (tableName == "")
                return false;

            var fieldAndValueStrings = GetFieldAndValueString(records);

            string fieldStr = fieldAndValueStrings.Item1;
            string valueStr = fieldAndValueStrings.Item2;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = String.Format("insert or replace into {0} {1} values {2}", tableName, fieldStr, valueStr);
                        try
                        {                        
                            int exeRst = cmd.ExecuteNonQuery();

                            if (records != null && records.Count > 0)
                            {
                                FieldType field1 = records[0].FieldValuePair.First().Key;
                                int rowsLimitation = field1.Parent.LimitRows;

                                cmd.CommandText = string.Format("SELECT COUNT(id) from {0}", tableName);
                                // The delete range follows the same rule as DetectOverLimit:
                                // rowids from the first row up to first plus (count - LimitRows).
                                var count = (long)cmd.ExecuteScalar();
                                cmd.CommandText = string.Format("SELECT * FROM {0} LIMIT 1", tableName);
                                SQLiteDataReader SQLiteDataReader = cmd.ExecuteReader();

                                if (SQLiteDataReader.HasRows)
                                {
                                    SQLiteDataReader.Read();
                                    // The insert has already run when this line executes. If
                                    // reading the first column as Int32 throws, false is returned
                                    // even though the rows were written.
                                    int firstRow = SQLiteDataReader.GetInt32(0);
                                    SQLiteDataReader.Close();
                                    if (count >= rowsLimitation + 1000)
                                    {
                                        long rowsToDelete = count - rowsLimitation;
                                        cmd.CommandText = string.Format("delete from {0} where rowid between {1} and {2}", tableName, firstRow, firstRow + rowsToDelete);
                                        int exeRst2 = cmd.ExecuteNonQuery();
                                    }
                                }                            
                            }
                        }
                        catch (System.Exception)
                        {
                            return false;
                        }
                    }
                }

            }
            catch (Exception)
            {
                
            }
            
            return true;        
        }
        #endregion
    }
}
