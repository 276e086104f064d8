/*
 * Wraps one SQLite database file. Table definitions are declared in memory as field collections,
 * and records are built from a caller's name-to-value callback. Inserts are queued in two
 * alternating buffers; each call to DbOperateThreadFunc swaps them and writes the full one out as
 * one multi-row insert-or-replace per table inside a single transaction. At the start of each
 * write a background task trims every table whose row count exceeds its LimitRows by deleting the
 * lowest rowids. Queries, counts, updates, deletes and schema changes skip the buffers and run at
 * once, each on its own connection built from the connection string the constructor prepares.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BradeZo.PublicAPI
{
    /// <summary>
    /// Every instance owns one connection string, a list of registered table definitions guarded by
    /// lockFieldsCollection, and two record buffers. Writers add to whichever buffer currentBuffer
    /// names while DbOperateThreadFunc writes the other one.
    /// </summary>
    public class DbOperate
    {
        /// <summary>
        /// Bottom2Top makes the query and count methods append ORDER BY id DESC, which needs an id
        /// column such as the one CreateTable adds; Top2Bottom adds no ORDER BY and leaves row
        /// order to SQLite.
        /// </summary>
        public enum QueryDirectionEnum
        {
            Top2Bottom,
            Bottom2Top
        }
        /// <summary>
        /// Names the buffer that AddToRecordsBuffer currently fills; DbOperateThreadFunc flips it
        /// before writing out the other one.
        /// </summary>
        public enum CurrentRecordsBuffer
        {
            Buffer1,
            Buffer2
        }
        /// <summary>
        /// Chooses how GetSearchList turns one (name, value, mode) tuple into a SQL condition.
        /// Equal gives name = value, Like wraps the value in % wildcards, and Between splits a
        /// low/high value into an exclusive lower and an inclusive upper bound.
        /// </summary>
        public enum QueryModeEnum
        {
            Equal,
            Like,
            Between
        }
        // 数据类型数据定义
        public class FieldType
        {
            /// <summary>
            /// Back reference to the collection that created this field; DetectOverLimit reads
            /// LimitRows through the Parent of a record's first field.
            /// </summary>
            public FieldCollection Parent { get; set; }
            // 名称
            public string Name { get; set; }
            // 类型
            public string Type { get; set; }
            /// <summary>
            /// The Type string above is the SQL column declaration, written verbatim into CREATE
            /// TABLE. ObjType is the CLR type handed to ConvertPropertyValueToDBValue when this
            /// field's values are rendered as SQL literals; the non-generic Add sets it only for
            /// TEXT, INTEGER and REAL and leaves it null otherwise.
            /// </summary>
            public Type ObjType { get; set; }
            /// <summary>
            /// Rendered in place of a null value when GetFieldAndValueString builds insert rows;
            /// the non-generic Add leaves it null. The flags below decide whether the field is
            /// preloaded into callback dictionaries and whether it joins the UNIQUE constraint and
            /// buffer de-duplication.
            /// </summary>
            public dynamic DefaultValue { get; set; }
            // 必须有值
            public bool NeedPassValue { get; set; }
            // 冲突检测
            public bool ConflictDetect { get; set; }
        }
        // 实际数值
        public class ValueType
        {
            /// <summary>
            /// Kinds a value can be tagged with; WriteValue tags every value as Object.
            /// </summary>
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
            /// <summary>
            /// The field this value belongs to. Statement builders use its ObjType and DefaultValue
            /// to render the literal, and AddToRecordsBuffer checks its ConflictDetect flag.
            /// </summary>
            public FieldType Field { get; set; }
            public string FieldName { get; set; }
            /// <summary>
            /// Raw value from the callback dictionary. Null means no value was given, which inserts
            /// replace with the field default and updates skip.
            /// </summary>
            public object Value { get; set; }
            private ValueTypeEnum valueType = ValueTypeEnum.Bool;

            public object GetValue()
            {
                return Value;
            }
            /// <summary>
            /// Stores whatever object the callback supplied without conversion; conversion to a SQL
            /// literal happens later, when statements are built.
            /// </summary>
            public void WriteValue(object value)
            {
                valueType = ValueTypeEnum.Object;
                this.Value = value;
            }
        }
        // 数据记录数据定义
        public class RecordType
        {
            /// <summary>
            /// Table the record is queued under. AddToRecordsBuffer uses it as the buffer
            /// dictionary key, and the flush uses that key as the INSERT target.
            /// </summary>
            public string TableName { get; set; }
            /// <summary>
            /// Keys are FieldType objects, compared by reference because FieldType does not
            /// override equality, so lookups succeed only with the same instances the owning
            /// collection holds.
            /// </summary>
            public Dictionary<FieldType, ValueType> FieldValuePair { get; set; }
            public RecordType()
            {
                this.FieldValuePair = new Dictionary<FieldType, ValueType>();
            }
            /// <summary>
            /// Dictionary.Add throws ArgumentException when the same field instance is added twice.
            /// </summary>
            public void Add(FieldType field, ValueType value)
            {
                this.FieldValuePair.Add(field, value);
            }
            /// <summary>
            /// Returns null both for a field the record lacks and for a field whose stored value is
            /// null; AddToRecordsBuffer uses it to compare conflict fields of buffered records.
            /// </summary>
            public dynamic GetValue(FieldType field)
            {
                if (this.FieldValuePair.ContainsKey(field))
                    return this.FieldValuePair[field].Value;
                else
                    return null;
            }
            /// <summary>
            /// Assigns the other record's dictionary reference rather than copying entries, so
            /// afterwards both records share one dictionary and a change made through either shows
            /// in both.
            /// </summary>
            public void CopyFrom(RecordType other)
            {
                this.FieldValuePair = other.FieldValuePair;
                this.TableName = other.TableName;
            }
        }
        // 数据表数据定义
        public class FieldCollection
        {
            // 表名
            public string TableName { get; set; }
            // 限制存储条数
            public int LimitRows { get; set; }
            // 字段列表
            public List<FieldType> FieldTypeList { get; set; }
            // 需要手动修改的字段列表
            public List<FieldType> NeedPassFieldTypeList { get; set; }
            // 需要做冲突检测的字段列表
            public List<FieldType> ConflictFieldTypeList { get; set; }
            /// <summary>
            /// Empties all three field lists but keeps TableName, LimitRows and the Limiting flag.
            /// </summary>
            public void Clear()
            {
                this.FieldTypeList.Clear();
                this.NeedPassFieldTypeList.Clear();
                this.ConflictFieldTypeList.Clear();
            }
            /// <summary>
            /// Linear search by exact, case-sensitive name. With duplicate names the first one
            /// added wins, and an unknown name gives null.
            /// </summary>
            public FieldType GetFieldFromName(string name)
            {
                foreach (FieldType field in FieldTypeList)
                {
                    if (field.Name == name)
                        return field;
                }
                return null;
            }
            /// <summary>
            /// Set by DetectOverLimit2 while a trimming task for this table runs, and reset by that
            /// task's continuation, so a later flush skips starting another trim while it is set.
            /// </summary>
            public bool Limiting { get; set; } = false;
            /// <summary>
            /// LimitRows is the row count DetectOverLimitFunc trims the table down to; the three
            /// lists start empty and are filled by the Add overloads.
            /// </summary>
            public FieldCollection(string tableName, int limitRows)
            {
                this.TableName = tableName;
                this.LimitRows = limitRows;
                this.FieldTypeList = new List<FieldType>();
                this.NeedPassFieldTypeList = new List<FieldType>();
                this.ConflictFieldTypeList = new List<FieldType>();
            }
            /// <summary>
            /// Base overload. The type string is the literal SQL column declaration, which lets
            /// CreateTable add 'INTEGER PRIMARY KEY AUTOINCREMENT'. Each Add appends to
            /// FieldTypeList, and also to NeedPassFieldTypeList or ConflictFieldTypeList when the
            /// flags are set. Names are not checked for duplicates, and returning this lets calls
            /// be chained, as in table.Add&lt;int&gt;("a").Add&lt;string&gt;("b").
            /// </summary>
            public FieldCollection Add<T>(string name, string type, object defaultValue, bool needPassValue = true, bool conflictDetect = false)
            {
                FieldType fieldType;
                fieldType = new FieldType()
                {
                    Parent = this,
                    Name = name,
                    Type = type,
                    ObjType = typeof(T),
                    DefaultValue = defaultValue,
                    NeedPassValue = needPassValue,
                    ConflictDetect = conflictDetect
                };
                this.FieldTypeList.Add(fieldType);
                if (needPassValue)
                    this.NeedPassFieldTypeList.Add(fieldType);
                if (conflictDetect)
                    this.ConflictFieldTypeList.Add(fieldType);
                return this;
            }
            /// <summary>
            /// Maps only the exact strings TEXT, INTEGER and REAL to string, int and double; any
            /// other spelling, such as lowercase text, leaves ObjType null. No default value is
            /// set. ConvertToFieldCollection uses this overload with the declared types read back
            /// from SQLite.
            /// </summary>
            public FieldCollection Add(string name, string type, bool needPassValue = true, bool conflictDetect = false)
            {
                Type t = null;
                if (type == "TEXT")
                {
                    t = typeof(string);
                }
                else if (type == "INTEGER")
                {
                    t = typeof(int);
                }
                else if (type == "REAL")
                {
                    t = typeof(double);
                }
                FieldType fieldType;
                fieldType = new FieldType()
                {
                    Parent = this,
                    Name = name,
                    Type = type,
                    ObjType = t,
                    NeedPassValue = needPassValue,
                    ConflictDetect = conflictDetect
                };
                this.FieldTypeList.Add(fieldType);
                if (needPassValue)
                    this.NeedPassFieldTypeList.Add(fieldType);
                if (conflictDetect)
                    this.ConflictFieldTypeList.Add(fieldType);
                return this;
            }
            /// <summary>
            /// Derives the column type from T through ConvertPropertyTypeToDBType and replaces a
            /// null default with the zero of that column type. For T = int with a null default, the
            /// field becomes INTEGER with default 0. When T maps to none of the three results, the
            /// type stays empty and the default is kept as given.
            /// </summary>
            public FieldCollection Add<T>(string name, dynamic defaultValue, bool needPassValue = true, bool conflictDetect = false)
            {
                string type = "";

                // type was just set to empty, so this block always runs.
                if (type == "")
                {
                    var dboType = Tools.SqlHelper.ConvertPropertyTypeToDBType(typeof(T));
                    if (dboType == Tools.DP.DBDataTypeEnum.TEXT)
                    {
                        type = "TEXT";
                        defaultValue = (defaultValue == null) ? ("") : (defaultValue);
                    }
                    else if (dboType == Tools.DP.DBDataTypeEnum.INTEGER)
                    {
                        type = "INTEGER";
                        defaultValue = (defaultValue == null) ? (0) : (defaultValue);
                    }
                    else if (dboType == Tools.DP.DBDataTypeEnum.REAL)
                    {
                        type = "REAL";
                        defaultValue = (defaultValue == null) ? (0.0) : (defaultValue);
                    }
                }
                FieldType fieldType;
                fieldType = new FieldType()
                {
                    Parent = this,
                    Name = name,
                    Type = type,
                    ObjType = typeof(T),
                    DefaultValue = defaultValue,
                    NeedPassValue = needPassValue,
                    ConflictDetect = conflictDetect
                };
                this.FieldTypeList.Add(fieldType);
                if (needPassValue)
                    this.NeedPassFieldTypeList.Add(fieldType);
                if (conflictDetect)
                    this.ConflictFieldTypeList.Add(fieldType);
                return this;
            }
            /// <summary>
            /// Same mapping as the overload above, but with fixed defaults of empty string, 0 or
            /// 0.0, then delegates to the explicit-type overload. For example,
            /// Add&lt;double&gt;("temp") gives a REAL field that defaults to 0.0, is preloaded into
            /// callbacks and is not conflict-checked.
            /// </summary>
            public FieldCollection Add<T>(string name, bool needPassValue = true, bool conflictDetect = false)
            {
                string type = "";
                dynamic defaultValue = null;

                if (type == "")
                {
                    var dboType = Tools.SqlHelper.ConvertPropertyTypeToDBType(typeof(T));
                    if (dboType == Tools.DP.DBDataTypeEnum.TEXT)
                    {
                        type = "TEXT";
                        defaultValue = "";
                    }
                    else if (dboType == Tools.DP.DBDataTypeEnum.INTEGER)
                    {
                        type = "INTEGER";
                        defaultValue = 0;
                    }
                    else if (dboType == Tools.DP.DBDataTypeEnum.REAL)
                    {
                        type = "REAL";
                        defaultValue = 0.0;
                    }
                }
                return this.Add<T>(name, type, defaultValue, needPassValue, conflictDetect);
            }
            // 非线程安全
            internal RecordType InsertNewValueRecord(Action<Dictionary<string, object>> func)
            {
                // Builds a record for InsertNewRecord. The callback receives a dictionary
                // preloaded with one null entry per NeedPassFieldTypeList field and fills in
                // values by field name.
                RecordType record = new RecordType();
                record.TableName = this.TableName;
                try
                {
                    // Fields flagged needPassValue false, such as the id column CreateTable adds,
                    // are left out, so the INSERT omits them and SQLite assigns their values.
                    Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
                    foreach (var field in this.NeedPassFieldTypeList)
                    {
                        keyValuePairs.Add(field.Name, null);
                    }
                    // An exception from the callback is swallowed; whatever it wrote before
                    // throwing is still turned into the record.
                    try
                    {
                        func(keyValuePairs);
                    }
                    catch { }
                    // Keys the callback adds beyond the preloaded ones are processed too. If such
                    // a key is not a field of the table, GetFieldFromName returns null and reading
                    // field.Name throws; the outer catch then returns the record with only the
                    // pairs handled before it.
                    foreach(var kvpair in keyValuePairs)
                    {
                        var key = kvpair.Key;
                        var value = kvpair.Value;
                        var field = this.GetFieldFromName(key);

                        DbOperate.ValueType valueType = new DbOperate.ValueType();
                        valueType.Field = field;
                        // Null entries stay null here; GetFieldAndValueString later swaps them for
                        // the field's DefaultValue.
                        valueType.WriteValue(value);
                        valueType.FieldName = field.Name;
                        record.Add(field, valueType);
                    }
                }
                catch
                { }
                return record;
            }
            /// <summary>
            /// Same construction as InsertNewValueRecord, used by UpdateTableRecord. Here, entries
            /// left null mean the column is not touched, because GetFieldAndValueSetString skips
            /// null values.
            /// </summary>
            internal RecordType UpdateValueRecord(Action<Dictionary<string, object>> func)
            {
                RecordType record = new RecordType();
                record.TableName = this.TableName;
                try
                {
                    Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
                    foreach (var field in this.NeedPassFieldTypeList)
                    {
                        keyValuePairs.Add(field.Name, null);
                    }
                    try
                    {
                        func(keyValuePairs);
                    }
                    catch { }
                    foreach (var kvpair in keyValuePairs)
                    {
                        var key = kvpair.Key;
                        var value = kvpair.Value;
                        var field = this.GetFieldFromName(key);

                        DbOperate.ValueType valueType = new DbOperate.ValueType();
                        valueType.Field = field;
                        valueType.WriteValue(value);
                        valueType.FieldName = field.Name;
                        record.Add(field, valueType);
                    }
                }
                catch
                { }
                return record;
            }
        }
        /// <summary>
        /// Uses script.db inside a folder named dbName under DbHelper.DbHelperDir. No connection is
        /// kept open; only the connection string is prepared.
        /// </summary>
        public DbOperate(string dbName)
        {
            this.DbName = dbName;
            // 初始化并打开数据库
            OpenOrCreateDatabase(dbName);
        }
        /// <summary>
        /// Uses dir\dbName.db instead; for example, dir C:\data and dbName log give C:\data\log.db.
        /// </summary>
        public DbOperate(string dir, string dbName)
        {
            this.DbName = dbName;
            // 初始化并打开数据库
            OpenOrCreateDatabaseLowCode(dir, dbName);
        }
        public string DbName { get; set; }
        public int UpdateTime { get; set; }
        public DateTime RecordTime { get; set; }
        /// <summary>
        /// Table definitions registered through TableDefine; GetTable, DeleteTable and RenameTable
        /// read and change this list under lockFieldsCollection.
        /// </summary>
        private List<DbOperate.FieldCollection> fieldsCollection = new List<FieldCollection>();
        public List<DbOperate.FieldCollection> FieldsCollection
        {
            get
            {
                return fieldsCollection;
            }
            set
            {
                fieldsCollection = value;
            }
        }
        private readonly object lockFieldsCollection = new object();
        /// <summary>
        /// Buffer that new records go to; it starts as Buffer1 and is switched under
        /// lockCurrentBuffer.
        /// </summary>
        private DbOperate.CurrentRecordsBuffer currentBuffer = DbOperate.CurrentRecordsBuffer.Buffer1;
        public DbOperate.CurrentRecordsBuffer CurrentBuffer
        {
            get
            {
                return currentBuffer;
            }
            set
            {
                currentBuffer = value;
            }
        }
        /// <summary>
        /// Per-table lists of pending records keyed by table name. AddToRecordsBuffer fills it
        /// while it is current, and DbOperateThreadFunc writes it after the switch, both under
        /// lockRecordsBuffer1. RecordsBuffer2 below works the same way with lockRecordsBuffer2.
        /// </summary>
        private Dictionary<string, List<RecordType>> recordsBuffer1 = new Dictionary<string, List<RecordType>>();
        public Dictionary<string, List<RecordType>> RecordsBuffer1
        {
            get
            {
                return recordsBuffer1;
            }
            set
            {
                recordsBuffer1 = value;
            }
        }
        private readonly object lockRecordsBuffer1 = new object();
        private Dictionary<string, List<RecordType>> recordsBuffer2 = new Dictionary<string, List<RecordType>>();
        public Dictionary<string, List<RecordType>> RecordsBuffer2
        {
            get
            {
                return recordsBuffer2;
            }
            set
            {
                recordsBuffer2 = value;
            }
        }
        private readonly object lockRecordsBuffer2 = new object();
        /// <summary>
        /// AddToRecordsBuffer holds this for the whole add, so a buffer switch cannot fall between
        /// choosing a buffer and adding to it.
        /// </summary>
        private readonly object lockCurrentBuffer = new object();
        SQLiteConnectionStringBuilder connBuilder = null;
        /// <summary>
        /// Built once by the constructor. Every database method creates a fresh SQLiteConnection
        /// from this string and disposes it before returning.
        /// </summary>
        private string connBuilderString = "";
        public string ConnBuilderString { get { return this.connBuilderString; } }
        /// <summary>
        /// One flush step of the double buffer. Each call empties the idle buffer, makes it current
        /// so new records land there, then writes the buffer that was just current. A written
        /// buffer is not cleared here; it stays until the next call empties it right before making
        /// it current again. Write errors are swallowed, so the records of a failed write are
        /// dropped at that next clear.
        /// </summary>
        internal void DbOperateThreadFunc()
        {
            if (currentBuffer == CurrentRecordsBuffer.Buffer1)
            {
                // Clearing before the switch means this buffer starts empty when
                // AddToRecordsBuffer begins filling it; the records it held were written by the
                // previous call.
                lock (lockRecordsBuffer2)
                {
                    RecordsBuffer2.Clear();
                }
                lock (lockCurrentBuffer)
                    currentBuffer = CurrentRecordsBuffer.Buffer2;
                // 记录Buffer1中的记录
                try
                {
                    // Holding lockRecordsBuffer1 during the write keeps its lists from changing
                    // while they are turned into SQL. New adds are not held up, because they now
                    // go to Buffer2.
                    lock (lockRecordsBuffer1)
                    {
                        if (RecordsBuffer1.Count > 0)
                            InsertOrUpdateTableContinuous(RecordsBuffer1);
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else if (currentBuffer == CurrentRecordsBuffer.Buffer2)
            {
                // Mirror of the branch above, with the roles of the two buffers swapped.
                lock (lockRecordsBuffer1)
                {
                    RecordsBuffer1.Clear();
                }
                lock (lockCurrentBuffer)
                    currentBuffer = CurrentRecordsBuffer.Buffer1;
                // 记录Buffer2中的记录
                try
                {
                    lock (lockRecordsBuffer2)
                    {
                        if (RecordsBuffer2.Count > 0)
                            InsertOrUpdateTableContinuous(RecordsBuffer2);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Ensures the directory exists, creates an empty database file when none is there, and
        /// builds the connection string. The two branches set identical options and differ only in
        /// the CreateFile call.
        /// </summary>
        public void OpenOrCreateDatabaseLowCode(string dir,  string dbName)
        {
            // A backslash is appended so the file name joins cleanly; dir C:\data becomes
            // C:\data\.
            if (!dir.EndsWith("\\"))
                dir += "\\";
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            string databaseName = dir + dbName + ".db";

            //文件存在
            if (File.Exists(databaseName))
            {
                // 采用写入缓冲的方式进行管理
                connBuilder = new SQLiteConnectionStringBuilder();
                // Connection options: SQLite format version 3, 4096-byte pages, a cache size of
                // 10000, write-ahead logging so readers are not blocked by the writer, and
                // connection pooling so the many short-lived connections opened by other methods
                // can reuse handles.
                connBuilder.DataSource = databaseName;
                connBuilder.Version = 3;
                connBuilder.PageSize = 4096;
                connBuilder.CacheSize = 10000;
                connBuilder.JournalMode = SQLiteJournalModeEnum.Wal;
                connBuilder.Pooling = true;
                connBuilder.LegacyFormat = false;
                connBuilder.DefaultTimeout = 500;
                connBuilderString = connBuilder.ToString() ;
            }
            else//文件不存在
            {
                //创建文件
                SQLiteConnection.CreateFile(databaseName);
                // 采用写入缓冲的方式进行管理
                connBuilder = new SQLiteConnectionStringBuilder();
                connBuilder.DataSource = databaseName;
                connBuilder.Version = 3;
                connBuilder.PageSize = 4096;
                connBuilder.CacheSize = 10000;
                connBuilder.JournalMode = SQLiteJournalModeEnum.Wal;
                connBuilder.Pooling = true;
                connBuilder.LegacyFormat = false;
                connBuilder.DefaultTimeout = 500;
                connBuilderString = connBuilder.ToString();
            }
        }
        /// <summary>
        /// Built by plain concatenation: DbHelperDir + dbName is the folder and script.db the file.
        /// A base of D:\db\ and dbName demo give D:\db\demo\script.db, so the base has to end with
        /// a separator for the folder to sit inside it.
        /// </summary>
        public void OpenOrCreateDatabase(string dbName)
        {
            string dbDir = DbHelper.DbHelperDir;
            string folderPath = dbDir + dbName;

            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            string databaseName = dbDir + dbName + "\\script.db";
            //文件存在
            if (File.Exists(databaseName))
            {
                // 采用写入缓冲的方式进行管理
                connBuilder = new SQLiteConnectionStringBuilder();
                connBuilder.DataSource = databaseName;
                connBuilder.Version = 3;
                connBuilder.PageSize = 4096;
                connBuilder.CacheSize = 10000;
                connBuilder.JournalMode = SQLiteJournalModeEnum.Wal;
                connBuilder.Pooling = true;
                connBuilder.LegacyFormat = false;
                connBuilder.DefaultTimeout = 500;
                connBuilderString = connBuilder.ToString();
            }
            else//文件不存在
            {
                //创建文件
                SQLiteConnection.CreateFile(databaseName);
                // 采用写入缓冲的方式进行管理
                connBuilder = new SQLiteConnectionStringBuilder();
                connBuilder.DataSource = databaseName;
                connBuilder.Version = 3;
                connBuilder.PageSize = 4096;
                connBuilder.CacheSize = 10000;
                connBuilder.JournalMode = SQLiteJournalModeEnum.Wal;
                connBuilder.Pooling = true;
                connBuilder.LegacyFormat = false;
                connBuilder.DefaultTimeout = 500;
                connBuilderString = connBuilder.ToString();
            }
        }
        /// <summary>
        /// Nothing to release, because no connection outlives a single method call.
        /// </summary>
        public void Dispose()
        {
        }
        /// <summary>
        /// Queues one record in the current buffer under its table name. If the record has
        /// conflict-detect fields, a buffered record of the same table whose values for all those
        /// fields compare equal with == is replaced in place, and the method returns; otherwise the
        /// record is appended. This matches the table's UNIQUE ... ON CONFLICT REPLACE rule, so a
        /// repeated key replaces its pending record instead of adding another one.
        /// </summary>
        internal void AddToRecordsBuffer(RecordType recordType)
        {
            lock (lockCurrentBuffer)
            {
            if (CurrentBuffer == CurrentRecordsBuffer.Buffer1)
            {
                lock (lockRecordsBuffer1)
                {
                    if (!RecordsBuffer1.ContainsKey(recordType.TableName))
                        RecordsBuffer1.Add(recordType.TableName, new List<RecordType>());
                    // Taken from the new record's own values; empty when the table has no
                    // conflict-detect fields, and the record is then simply appended.
                    var conflictList = recordType.FieldValuePair.Values.Where(x => x.Field.ConflictDetect).ToList();
                    if (conflictList.Count > 0)
                    {
                        // A buffered record matches only when cnt reaches the number of conflict
                        // fields. With conflict fields name and unit, a buffered record with the
                        // same name but a different unit does not match and is kept.
                        var replaceRecords = RecordsBuffer1[recordType.TableName]
                        .Where(x=>
                        {
                            int cnt = 0;
                            foreach(var pair in conflictList)
                            {
                                if (x.GetValue(pair.Field) == pair.Value)
                                {
                                    cnt++;
                                }
                            }
                            if (cnt == conflictList.Count)
                                return true;
                            else
                                return false;
                        });
                        // Where never returns null, so the Count test alone decides. When several
                        // buffered records match, only the last one is replaced, at its own index.
                        if(replaceRecords!=null && replaceRecords.Count() > 0)
                        {
                            var lastRecord = replaceRecords.Last();
                            var index = RecordsBuffer1[recordType.TableName].IndexOf(lastRecord);
                            if (index != -1)
                                RecordsBuffer1[recordType.TableName][index] = recordType;
                            return;
                        }
                    }
                    RecordsBuffer1[recordType.TableName].Add(recordType);
                }
            }
            else if (CurrentBuffer == CurrentRecordsBuffer.Buffer2)
            {
                // Same logic as the Buffer1 branch, applied to RecordsBuffer2 under its own lock.
                lock (lockRecordsBuffer2)
                {
                    if (!RecordsBuffer2.ContainsKey(recordType.TableName))
                        RecordsBuffer2.Add(recordType.TableName, new List<RecordType>());
                    var conflictList = recordType.FieldValuePair.Values.Where(x => x.Field.ConflictDetect).ToList();
                    if (conflictList.Count > 0)
                    {
                        var replaceRecords = RecordsBuffer2[recordType.TableName]
                        .Where(x =>
                        {
                            int cnt = 0;
                            foreach (var pair in conflictList)
                            {
                                if (x.GetValue(pair.Field) == pair.Value)
                                {
                                    cnt++;
                                }
                            }
                            if (cnt == conflictList.Count)
                                return true;
                            else
                                return false;
                        });
                        if (replaceRecords != null && replaceRecords.Count() > 0)
                        {
                            var lastRecord = replaceRecords.Last();
                            var index = RecordsBuffer2[recordType.TableName].IndexOf(lastRecord);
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
        /// <summary>
        /// Returns the registered definition with this name, or registers a new empty one;
        /// limitRows applies only when a new one is created. Only the in-memory definition is made
        /// here; CreateTable builds the SQL table.
        /// </summary>
        public FieldCollection TableDefine(string tableName, int limitRows = 1000)
        {
            var table = GetTable(tableName);
            if (table != null)
                return table;
            FieldCollection newFieldCollection = new FieldCollection(tableName, limitRows);
            lock (lockFieldsCollection)
            {
                FieldsCollection.Add(newFieldCollection);
            }
            return newFieldCollection;
        }
        /// <summary>
        /// Exact name match over the registered definitions; null when none matches.
        /// </summary>
        public FieldCollection GetTable(string tableName)
        {
            lock (lockFieldsCollection)
            {
                foreach (var table in FieldsCollection)
                {
                    if (table.TableName == tableName)
                        return table;
                }
            }
            return null;
        }
        /// <summary>
        /// Buffered insert: the record reaches the database only when DbOperateThreadFunc writes
        /// out the buffer it was added to. An unregistered table name is ignored without error.
        /// </summary>
        public void InsertNewRecord(string tableName, Action<Dictionary<string, object>> func)
        {
            var table = GetTable(tableName);
            if (table == null)
                return;
            var record = table.InsertNewValueRecord(func);
            if (record != null)
                AddToRecordsBuffer(record);
        }
        /// <summary>
        /// Runs arbitrary SQL text in its own transaction. Returns an empty string on success and
        /// the exception message on failure.
        /// </summary>
        public string ExecuteNonQuery(string cmdStr)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();

                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = cmdStr;
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }
        /// <summary>
        /// Immediate update, not buffered. Fields the callback sets become the SET list, and
        /// queryStr is inserted verbatim as the WHERE clause; a callback setting value and a
        /// queryStr of id = 7 give UPDATE t SET value = &lt;literal&gt; WHERE id = 7. Returns an
        /// empty string on success, the error message on failure, and a non-empty message when the
        /// table is not registered.
        /// </summary>
        public string UpdateTableRecord(string tableName, Action<Dictionary<string,object>> func, string queryStr)
        {
            var table = GetTable(tableName);
            if (table == null)
                return "无法找到该表";
            var record = table.UpdateValueRecord(func);
            if (record != null)
            {
                try
                {
                    using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                    {
                        conn.Open();

                        using (SQLiteTransaction transaction = conn.BeginTransaction())
                        {
                            // Null when every callback value is null; the statement then has
                            // nothing after SET, and SQLite's error message is returned.
                            string fieldAndValueString = GetFieldAndValueSetString(record);
                            
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = String.Format("UPDATE {0} SET {1} WHERE {2}",tableName,fieldAndValueString,queryStr);
                                cmd.ExecuteNonQuery();
                            }
                            transaction.Commit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            return "";
        }
        /// <summary>
        /// Counts rows matching queryStr, used verbatim as the WHERE clause or omitted when empty.
        /// Returns 0 for an empty table name or a failed read.
        /// </summary>
        public long QueryCountLowLevel(string tableName, string queryStr, DbOperate.QueryDirectionEnum direction = DbOperate.QueryDirectionEnum.Top2Bottom)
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
                        string sortStr = "";
                        // The ORDER BY does not change a COUNT, but it still has to name an
                        // existing column; otherwise the statement fails and 0 is returned.
                        if (direction == QueryDirectionEnum.Bottom2Top)
                            sortStr = "ORDER BY id DESC";
                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT COUNT(*) FROM {0} {1}", tableName, sortStr);
                        else
                            cmd.CommandText = String.Format("SELECT COUNT(*) FROM {0} WHERE {1} {2}", tableName, queryStr, sortStr);

                        SQLiteDataReader reader = null;
                        try
                        {
                            reader = cmd.ExecuteReader();
                            // A reader without columns means no result set, so 0 is returned.
                            if (reader.FieldCount == 0)
                            {
                                reader.Close();
                                return count;
                            }
                            // COUNT(*) yields a single row, whose value becomes the result.
                            while (reader.Read())
                            {
                                count = Convert.ToInt64(reader.GetValue(0));
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            if (reader != null)
                                reader.Close();
                            // Any error while reading returns 0 rather than a partial value.
                            return 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Errors while opening the connection end up here as well, returning 0.
            return count;
        }
        /// <summary>
        /// Overload taking raw ORDER BY text. It also returns 0 when TableExist reports the table
        /// missing, before any count is tried.
        /// </summary>
        public long QueryCountLowLevel(string tableName, string queryStr, string sortStr)
        {
            long count = 0;
            if (tableName == "")
                return count;

            if (!this.TableExist(tableName))
                return count;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT COUNT(*) FROM {0} {1}", tableName, sortStr);
                        else
                            cmd.CommandText = String.Format("SELECT COUNT(*) FROM {0} WHERE {1} {2}", tableName, queryStr, sortStr);

                        SQLiteDataReader reader = null;
                        try
                        {
                            reader = cmd.ExecuteReader();
                            if (reader.FieldCount == 0)
                            {
                                reader.Close();
                                return count;
                            }
                            while (reader.Read())
                            {
                                count = Convert.ToInt64(reader.GetValue(0));
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            if (reader != null)
                                reader.Close();
                            return 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return count;
        }
        /// <summary>
        /// Turns query tuples into SQL condition strings, converting each value with
        /// ConvertPropertyValueToDBValue and the field's ObjType. A null or empty list gives no
        /// conditions. Each name has to be a field of the registered table, because an unknown name
        /// leaves field null and reading ObjType then throws.
        /// </summary>
        public List<string> GetSearchList(string tableName, List<Tuple<string, object, QueryModeEnum>> queryPara)
        {
            if (queryPara == null)
                return new List<string>();

            List<string> searchConditions = new List<string>();
            if (queryPara != null && queryPara.Count != 0)
            {
                foreach (var searchPara in queryPara)
                {
                    var name = searchPara.Item1;
                    dynamic value = searchPara.Item2;
                    var type = searchPara.Item3;

                    // An unregistered table ends the loop and returns what has been gathered,
                    // which is nothing, since every iteration looks up the same table.
                    var table = GetTable(tableName);
                    if (table == null)
                        return searchConditions;
                    var field = table.GetFieldFromName(name);

                    if (type == QueryModeEnum.Equal)
                    {
                        searchConditions.Add(string.Format("{0} {1} {2}", name, "=", Tools.SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, value)));
                    }
                    else if (type == QueryModeEnum.Like)
                    {
                        string vs = "";
                        string valueStr = Tools.SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, value);
                        // A quoted literal is unwrapped before the wildcards are added, so 'abc'
                        // becomes '%abc%' rather than '%'abc'%'; an unquoted one is wrapped as it
                        // is, so 42 becomes '%42%'.
                        if (valueStr.StartsWith("'") && valueStr.EndsWith("'"))
                        {
                            var val = valueStr.Substring(1);
                            var val1 = val.Substring(0, val.Length - 1);
                            vs = "'%" + val1 + "%'";
                        }
                        else
                        {
                            vs = "'%" + valueStr + "%'";
                        }
                        searchConditions.Add(string.Format("{0} {1} {2}", name, "like", vs));
                    }
                    else if (type == QueryModeEnum.Between)
                    {
                        // The converted text has to contain a slash: the part before it is the
                        // lower bound and the part after it the upper bound, each quoted as text.
                        // For 10/20 the condition is name > '10' and name <= '20'; for /20 it is
                        // name <= '20'; for 10/ it is name > '10'; for / nothing is added.
                        string vs = Tools.SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, value);
                        var bounds = vs.Split('/');
                        var leftValue = bounds[0];
                        var rightValue = bounds[1];
                        if (leftValue != "")
                        {
                            if (rightValue == "")
                                searchConditions.Add(string.Format("{0} {1} '{2}'", name, ">", leftValue));
                            else
                                searchConditions.Add(string.Format("{0} {1} '{2}' and {3} {4} '{5}'", name, ">", leftValue, name, "<=", rightValue));
                        }
                        else
                        {
                            if (rightValue != "")
                            {
                                searchConditions.Add(string.Format("{0} {1} '{2}'", name, "<=", rightValue));
                            }
                        }
                    }
                }

            }
            return searchConditions;
        }
        /// <summary>
        /// Counts rows matching the tuple conditions joined with and; without tuples, every row is
        /// counted.
        /// </summary>
        public long QueryCount(string tableName, List<Tuple<string, object, QueryModeEnum>> queryPara = null, DbOperate.QueryDirectionEnum direction = DbOperate.QueryDirectionEnum.Top2Bottom)
        {
            long count = 0;
            if (tableName == "")
                return count;

            // 计算搜索条件字符串
            List<String> searchConditions = GetSearchList(tableName, queryPara);
            
            // 圆整
            string queryStr = "";
            if (searchConditions.Count != 0)
                queryStr = string.Join(" and ", searchConditions);
            return this.QueryCountLowLevel(tableName, queryStr, direction);
        }
        /// <summary>
        /// Page numbers start at 1. pageSize 20 and pageNum 3 give start 40 and end 60, which
        /// QueryTableLowLevel turns into limit 20 offset 40.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableAutoPage(string tableName, int pageSize, int pageNum, string queryStr = "", DbOperate.QueryDirectionEnum direction = DbOperate.QueryDirectionEnum.Top2Bottom)
        {
            var totalLength = this.QueryCountLowLevel(tableName, queryStr, direction);
            var pageNumIx = pageNum - 1;
            var start = pageNumIx * pageSize;
            var end = (pageNumIx + 1) * pageSize;
            return this.QueryTableLowLevel(tableName, queryStr, direction, start, end);

        }

        /// <summary>
        /// Same paging with raw ORDER BY text. This pair returns null when the table does not
        /// exist.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableAutoPage(string tableName, int pageSize, int pageNum, string queryStr = "", string sortStr = "")
        {
            var totalLength = this.QueryCountLowLevel(tableName, queryStr, sortStr);
            var pageNumIx = pageNum - 1;
            var start = pageNumIx * pageSize;
            var end = (pageNumIx + 1) * pageSize;
            return this.QueryTableLowLevel(tableName, queryStr, sortStr, start, end);

        }
        /// <summary>
        /// Returns one page as a JSON string with totalLength, the count of all matching rows,
        /// curLength, the rows in this page, and rows, one object per row with every value
        /// converted to a string. Returns null when the query fails or the page is empty.
        /// </summary>
        public string QueryTableAutoPageJson(string tableName, int pageSize, int pageNum, string queryStr = "", DbOperate.QueryDirectionEnum direction = DbOperate.QueryDirectionEnum.Top2Bottom)
        {
            var totalLength = this.QueryCountLowLevel(tableName, queryStr, direction);
            var pageNumIx = pageNum - 1;
            var start = pageNumIx * pageSize;
            var end = (pageNumIx + 1) * pageSize;
            List<Dictionary<string, object>> data = QueryTableLowLevel(tableName,queryStr,direction,start,end);

            // 数据记录
            if (data == null)
                return null;
            JArray res = new JArray();
            foreach (var record in data)
            {
                JObject jo = new JObject();
                foreach (var pair in record)
                {
                    var fieldName = pair.Key;
                    var value = pair.Value;
                    // ToString turns every column into text, so numbers lose their JSON number
                    // type, and a NULL column, read as DBNull, becomes an empty string.
                    jo.Add(new JProperty(fieldName, value.ToString()));
                }
                res.Add(jo);
            }
            if (res != null && res.Count > 0)
            {
                // 响应包
                JObject jo = new JObject();
                jo.Add(new JProperty("totalLength", totalLength));
                jo.Add(new JProperty("curLength", res.Count));

                JArray jArray = new JArray();
                foreach (var j in res)
                {
                    jArray.Add(j);
                }
                jo.Add(new JProperty("rows", jArray));

                string resstr = jo.ToString();
                return resstr;
            }
            return null;

        }
        /// <summary>
        /// Runs QueryTable and renders each row as a JSON object of string values; null when the
        /// query failed.
        /// </summary>
        public JArray QueryTableJson(string tableName, List<Tuple<string, object,DbOperate.QueryModeEnum>> queryPara, DbOperate.QueryDirectionEnum direction = DbOperate.QueryDirectionEnum.Top2Bottom, int startIdx = -1, int endIdx = -1)
        {
            List<Dictionary<string, object>> data = QueryTable(tableName, queryPara, direction, startIdx, endIdx);
            // 数据记录
            if (data == null)
                return null;
            JArray res = new JArray();
            foreach (var record in data)
            {
                JObject jo = new JObject();
                foreach (var pair in record)
                {
                    var fieldName = pair.Key;
                    var value = pair.Value;
                    jo.Add(new JProperty(fieldName, value.ToString()));
                }
                res.Add(jo);
            }
            return res;
        }
        /// <summary>
        /// Same rendering over QueryTableLowLevel, with queryStr used verbatim as the WHERE clause.
        /// </summary>
        public JArray QueryTableJsonLowLevel(string tableName,  string queryStr, DbOperate.QueryDirectionEnum direction = DbOperate.QueryDirectionEnum.Top2Bottom, int startIdx = -1, int endIdx = -1)
        {
            List<Dictionary<string, object>> data = QueryTableLowLevel(tableName, queryStr, direction, startIdx, endIdx);
            // 数据记录
            if (data == null)
                return null;
            JArray res = new JArray();
            foreach (var record in data)
            {
                JObject jo = new JObject();
                foreach (var pair in record)
                {
                    var fieldName = pair.Key;
                    var value = pair.Value;
                    jo.Add(new JProperty(fieldName, value.ToString()));
                }
                res.Add(jo);
            }
            return res;
        }
        /// <summary>
        /// Same rendering over QueryTableSort, whose sort argument is the JSON spec read by
        /// QueryTableLowLevelSort.
        /// </summary>
        public JArray QueryTableJsonSort(string tableName, List<Tuple<string, object, DbOperate.QueryModeEnum>> queryPara, string sort="", int startIdx = -1, int endIdx = -1)
        {
            List<Dictionary<string, object>> data = QueryTableSort(tableName, queryPara, sort, startIdx, endIdx);
            // 数据记录
            if (data == null)
                return null;
            JArray res = new JArray();
            foreach (var record in data)
            {
                JObject jo = new JObject();
                foreach (var pair in record)
                {
                    var fieldName = pair.Key;
                    var value = pair.Value;
                    jo.Add(new JProperty(fieldName, value.ToString()));
                }
                res.Add(jo);
            }
            return res;
        }
        /// <summary>
        /// Same rendering over QueryTableLowLevelSort, with a raw WHERE clause and a JSON sort
        /// spec.
        /// </summary>
        public JArray QueryTableJsonLowLevelSort(string tableName, string queryStr,string sort = "", int startIdx = -1, int endIdx = -1)
        {
            List<Dictionary<string, object>> data = QueryTableLowLevelSort(tableName, queryStr,sort, startIdx, endIdx);
            // 数据记录
            if (data == null)
                return null;
            JArray res = new JArray();
            foreach (var record in data)
            {
                JObject jo = new JObject();
                foreach (var pair in record)
                {
                    var fieldName = pair.Key;
                    var value = pair.Value;
                    jo.Add(new JProperty(fieldName, value.ToString()));
                }
                res.Add(jo);
            }
            return res;
        }
        /// <summary>
        /// Selects every column of the rows matching queryStr, with optional ordering and paging,
        /// and returns one dictionary per row keyed by column name. Returns null for an empty table
        /// name, a result without columns or a read error; a failure to open the connection gives
        /// an empty list instead.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableLowLevel(string tableName, string queryStr, DbOperate.QueryDirectionEnum direction = DbOperate.QueryDirectionEnum.Top2Bottom, int startIdx = -1, int endIdx = -1)
        {
            if (tableName == "")
                return null;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string sortStr = "";
                        if (direction == QueryDirectionEnum.Bottom2Top)
                            sortStr = "ORDER BY id DESC";
                        string limitStr = "";
                        // Paging is skipped only when both indices are -1, the defaults. startIdx
                        // 20 and endIdx 30 give limit 10 offset 20; equal indices such as 5 and 5
                        // give limit 0, so no rows come back.
                        if(startIdx!=endIdx || startIdx != -1)
                        {
                            int limit = 0;
                            // A start past the end returns just the row at offset endIdx: startIdx
                            // 30 and endIdx 10 give limit 1 offset 10.
                            if(startIdx > endIdx)
                            {
                                // FIFO, start from end, at least 1
                                limit = 1;
                                limitStr = string.Format("limit {0} offset {1}", limit, endIdx);
                            }
                            else
                            {
                                // FILO, start from start, get end - start
                                limit = endIdx - startIdx;
                                limitStr = string.Format("limit {0} offset {1}", limit, startIdx);
                            }
                        }
                        // Clauses follow SQL order, WHERE then ORDER BY then LIMIT, so queryStr
                        // must hold only a condition.
                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT * FROM {0} {1} {2}", tableName, sortStr,limitStr);
                        else
                            cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} {3}", tableName, queryStr, sortStr, limitStr);
                        SQLiteDataReader reader = null;
                        try
                        {
                            reader = cmd.ExecuteReader();
                            if (reader.FieldCount == 0)
                            {
                                reader.Close();
                                return null;
                            }
                            while (reader.Read())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row.Add(reader.GetName(i), reader.GetValue(i));
                                }
                                rows.Add(row);
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            if (reader != null)
                                reader.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Also reached when opening the connection failed; rows is then empty, not null.
            return rows;
        }
        /// <summary>
        /// Variant taking raw ORDER BY text, inserted as it is, so it must include the ORDER BY
        /// keywords. It also returns null when TableExist reports the table missing.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableLowLevel(string tableName, string queryStr, string sortStr = "", int startIdx = -1, int endIdx = -1)
        {
            if (tableName == "")
                return null;

            if (!this.TableExist(tableName))
                return null;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string limitStr = "";
                        if (startIdx != endIdx || startIdx != -1)
                        {
                            int limit = 0;
                            if (startIdx > endIdx)
                            {
                                // FIFO, start from end, at least 1
                                limit = 1;
                                limitStr = string.Format("limit {0} offset {1}", limit, endIdx);
                            }
                            else
                            {
                                // FILO, start from start, get end - start
                                limit = endIdx - startIdx;
                                limitStr = string.Format("limit {0} offset {1}", limit, startIdx);
                            }
                        }
                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT * FROM {0} {1} {2}", tableName, sortStr, limitStr);
                        else
                            cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} {3}", tableName, queryStr, sortStr, limitStr);
                        SQLiteDataReader reader = null;
                        try
                        {
                            reader = cmd.ExecuteReader();
                            if (reader.FieldCount == 0)
                            {
                                reader.Close();
                                return null;
                            }
                            while (reader.Read())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row.Add(reader.GetName(i), reader.GetValue(i));
                                }
                                rows.Add(row);
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            if (reader != null)
                                reader.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return rows;
        }
        /// <summary>
        /// Executes queryStr as a complete SQL statement and returns its rows; tableName only has
        /// to be non-empty and is not otherwise used.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableLowLevelQuery(string tableName, string queryStr)
        {
            if (tableName == "")
                return null;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = queryStr;
                        SQLiteDataReader reader = null;
                        try
                        {
                            reader = cmd.ExecuteReader();
                            if (reader.FieldCount == 0)
                            {
                                reader.Close();
                                return null;
                            }
                            while (reader.Read())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row.Add(reader.GetName(i), reader.GetValue(i));
                                }
                                rows.Add(row);
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            if (reader != null)
                                reader.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return rows;
        }
        /// <summary>
        /// Returns the last rows. With the default empty sort it orders by id descending, so the
        /// default limit of 1 gives the row with the highest id; a non-empty sort is used verbatim
        /// and must contain ORDER BY.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableLowLevelLast(string tableName, string queryStr, string sort="", int limit = 1)
        {
            if (tableName == "")
                return null;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
			string sortStr = "";
			if(sort == "")
				sortStr = "ORDER BY id DESC";
			else
			{
				sortStr = sort; 
			}
                        // limit is used as given, with no check; the default 1 returns at most one
                        // row.
                        string limitStr = string.Format("limit {0}", limit);
                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT * FROM {0} {1} {2}", tableName, sortStr, limitStr);
                        else
                            cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} {3}", tableName, queryStr, sortStr, limitStr);
                        SQLiteDataReader reader = null;
                        try
                        {
                            reader = cmd.ExecuteReader();
                            if (reader.FieldCount == 0)
                            {
                                reader.Close();
                                return null;
                            }
                            while (reader.Read())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row.Add(reader.GetName(i), reader.GetValue(i));
                                }
                                rows.Add(row);
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            if (reader != null)
                                reader.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return rows;
        }
        /// <summary>
        /// Sort variant whose sort argument is JSON with name and order keys. Paging and return
        /// values follow QueryTableLowLevel.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableLowLevelSort(string tableName, string queryStr,string sort = "", int startIdx = -1, int endIdx = -1)
        {
            if (tableName == "")
                return null;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string sortStr = "";
                        if (sort == "")
                            sortStr = "ORDER BY id DESC";
                        else
                        {
                            // A sort string that is not JSON, or that lacks name or order, throws
                            // here; the outer catch swallows it and an empty list is returned.
                            JObject jo = JObject.Parse(sort);
                            // The column name is quoted as an SQL identifier, with embedded double
                            // quotes doubled, so a name a"b becomes "a""b".
                            string sortName = "\"" + jo["name"].ToString().Replace("\"", "\"\"") + "\"";
                            // The order is normalised to DESC or ASC, ignoring case and
                            // surrounding spaces; anything else becomes empty, which SQLite treats
                            // as ascending.
                            string sortOrder = jo["order"].ToString().Trim();
                            if (string.Equals(sortOrder, "DESC", StringComparison.OrdinalIgnoreCase))
                                sortOrder = "DESC";
                            else if (string.Equals(sortOrder, "ASC", StringComparison.OrdinalIgnoreCase))
                                sortOrder = "ASC";
                            else
                                sortOrder = "";
                            // Sorting by length first orders numeric text naturally: 9 comes
                            // before 10 even though '10' sorts before '9' as text. The direction
                            // applies only to the second key, so lengths always ascend;
                            // {"name":"code","order":"desc"} gives ORDER BY LENGTH("code"),"code"
                            // DESC.
                            sortStr = " ORDER BY LENGTH(" + sortName + ")," + sortName + " " + sortOrder + " ";
                        }
                        string limitStr = "";
                        if (startIdx != endIdx || startIdx != -1)
                        {
                            int limit = 0;
                            if (startIdx > endIdx)
                            {
                                // FIFO, start from end, at least 1
                                limit = 1;
                                limitStr = string.Format("limit {0} offset {1}", limit, endIdx);
                            }
                            else
                            {
                                // FILO, start from start, get end - start
                                limit = endIdx - startIdx;
                                limitStr = string.Format("limit {0} offset {1}", limit, startIdx);
                            }
                        }
                        if (queryStr == "")
                            cmd.CommandText = String.Format("SELECT * FROM {0} {1} {2}", tableName, sortStr, limitStr);
                        else
                            cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} {2} {3}", tableName, queryStr, sortStr, limitStr);
                        SQLiteDataReader reader = null;
                        try
                        {
                            reader = cmd.ExecuteReader();
                            if (reader.FieldCount == 0)
                            {
                                reader.Close();
                                return null;
                            }
                            while (reader.Read())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row.Add(reader.GetName(i), reader.GetValue(i));
                                }
                                rows.Add(row);
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            if (reader != null)
                                reader.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return rows;
        }
        // 条件检索数据表
        public List<Dictionary<string, object>> QueryTable(string tableName, List<Tuple<string,object,QueryModeEnum>> queryPara=null, DbOperate.QueryDirectionEnum direction = DbOperate.QueryDirectionEnum.Top2Bottom, int startIdx=-1, int endIdx = -1)
        {
            // Builds the WHERE text from the tuples with GetSearchList, joined with and, then
            // defers to QueryTableLowLevel with the same paging and direction rules.
            if (tableName == "")
                return null;
            // 计算搜索条件字符串
            List<String> searchConditions = GetSearchList(tableName, queryPara);

            // 圆整
            string queryStr = "";
            if(searchConditions.Count!=0)
                queryStr = string.Join(" and ", searchConditions);
            return this.QueryTableLowLevel(tableName, queryStr, direction, startIdx, endIdx);
        }
        /// <summary>
        /// Same as QueryTable, but ordered by the JSON sort spec read by QueryTableLowLevelSort.
        /// </summary>
        public List<Dictionary<string, object>> QueryTableSort(string tableName, List<Tuple<string, object, QueryModeEnum>> queryPara = null, string sort = "", int startIdx = -1, int endIdx = -1)
        {
            if (tableName == "")
                return null;
            // 计算搜索条件字符串
            List<String> searchConditions = GetSearchList(tableName, queryPara);

            // 圆整
            string queryStr = "";
            if (searchConditions.Count != 0)
                queryStr = string.Join(" and ", searchConditions);
            return this.QueryTableLowLevelSort(tableName, queryStr, sort, startIdx, endIdx);
        }
        /// <summary>
        /// Deletes matching rows at once, or every row when queryStr is empty. Returns an empty
        /// string on success and the exception message otherwise. Records still waiting in a buffer
        /// are not affected and are written at the next flush.
        /// </summary>
        public string DeleteRecord(string tableName, string queryStr)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        if (queryStr != "")
                            cmd.CommandText = string.Format("DELETE FROM {0} WHERE {1}", tableName, queryStr);
                        else
                            cmd.CommandText = string.Format("DELETE FROM {0}", tableName);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }
        /// <summary>
        /// Removes every row but keeps the table; returns false on any error.
        /// </summary>
        public bool DeleteAllRecord(string tableName)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("DELETE FROM {0}", tableName);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the names of all tables from sqlite_master and checks for an exact, case-sensitive
        /// match. Any error, including a failure to open the database, yields false.
        /// </summary>
        public bool TableExist(string tableName)
        {
            bool res = false;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' order by name";
                        SQLiteDataReader sr = cmd.ExecuteReader();
                        if (!sr.HasRows)
                        {
                            sr.Close();
                            return false;
                        }
                        
                        List<string> nameList = new List<string>();
                        while (sr.Read())
                        {
                            nameList.Add(sr.GetValue(0).ToString());
                        }

                        if (nameList.Contains(tableName))
                            res = true;
                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }
        public DbOperate.FieldCollection ConvertToFieldCollection(string tableName)
        {
            DbOperate.FieldCollection newTable = new DbOperate.FieldCollection(tableName, 100000);
            List<Tuple<string, string,string,string>> NameTypeModeMinimum = new List<Tuple<string, string, string, string>>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "select * from pragma_table_info(@tableName)";
                        cmd.Parameters.AddWithValue("@tableName", tableName);
                        SQLiteDataReader sr = cmd.ExecuteReader();
                        if (!sr.HasRows)
                        {
                            sr.Close();
                            return null;
                        }
                        while (sr.Read())
                        {
                            NameTypeModeMinimum.Add(new Tuple<string, string, string, string>(sr.GetValue(1).ToString(), sr.GetValue(2).ToString(), sr.GetValue(3).ToString(), sr.GetValue(4).ToString()));
                        }

                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            newTable.TableName = tableName;
            newTable.LimitRows = 100000;
            if (NameTypeModeMinimum.Count > 0)
            {
                foreach (var nameType in NameTypeModeMinimum)
                {
                    var name = nameType.Item1;
                    var type = nameType.Item2;
                    // Through the non-generic Add, every column, an id column included, becomes a
                    // needPassValue field without a default, and any type other than exactly TEXT,
                    // INTEGER or REAL leaves ObjType null.
                    newTable.Add(name, type);
                }
            }
            return newTable;
        }
        /// <summary>
        /// Maps column name to declared type for an existing table; null when the table does not
        /// exist or the read fails.
        /// </summary>
        public Dictionary<string, string> GetFields(string tableName)
        {
            Dictionary<string, string> NameTypeModeMinimum = new Dictionary<string, string>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "select * from pragma_table_info(@tableName)";
                        cmd.Parameters.AddWithValue("@tableName", tableName);
                        SQLiteDataReader sr = cmd.ExecuteReader();
                        if (!sr.HasRows)
                        {
                            sr.Close();
                            return null;
                        }
                        while (sr.Read())
                        {
                            NameTypeModeMinimum.Add(sr.GetValue(1).ToString(), sr.GetValue(2).ToString());
                        }

                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            return NameTypeModeMinimum;
        }
        public bool CreateTable(DbOperate.FieldCollection fieldsSettings)
        {
            return CreateTable(fieldsSettings.TableName,fieldsSettings);
        }
        /// <summary>
        /// Creates the SQL table from a definition; returns false when a table of that name already
        /// exists or the statement fails.
        /// </summary>
        internal bool CreateTable(string tableName, DbOperate.FieldCollection fieldsSettings)
        {
            bool res = false;
            if (TableExist(tableName))
                return false;
            // When no field's type contains AUTOINCREMENT, an id INTEGER PRIMARY KEY AUTOINCREMENT
            // field that needs no passed value is appended to the definition itself. It becomes
            // the last column and stays in the definition, so a later call does not add it again.
            if (fieldsSettings.FieldTypeList.Count<=0 || fieldsSettings.FieldTypeList.Where(x=>x.Type.Contains("AUTOINCREMENT")).Count()<=0)
            {
                fieldsSettings.Add<int>("id", "INTEGER PRIMARY KEY AUTOINCREMENT", 0, false);
            }
            List<string> fieldTypes = new List<string>();
            List<string> conflictSetFieldNames = new List<string>();

            string chs = "";
            string cfs = "";
            var fieldTypeList = fieldsSettings.FieldTypeList.ToList();
            foreach (var field in fieldTypeList)
            {
                // Each column is written as 'name' TYPE, for example 'value' REAL.
                fieldTypes.Add(string.Format("'{0}' {1}", field.Name, field.Type));
            }
            var conflictFieldTypeList = fieldsSettings.ConflictFieldTypeList.ToList();
            foreach(var field in conflictFieldTypeList)
            {
                conflictSetFieldNames.Add(string.Format("'{0}'", field.Name));
            }
            chs = string.Join(",", fieldTypes);
            // cfs stays empty when there are no conflict-detect fields, which selects the CREATE
            // TABLE form without a UNIQUE clause.
            if (fieldTypes.Count > 0)
                cfs = string.Join(",", conflictSetFieldNames);
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Fields name TEXT with conflict detection and value REAL give create
                        // table 't' ('name' TEXT,'value' REAL,'id' INTEGER PRIMARY KEY
                        // AUTOINCREMENT,unique('name') on conflict replace). On a duplicate name,
                        // SQLite deletes the old row before inserting the new one.
                        if (cfs != "")
                            cmd.CommandText = string.Format("create table '{0}' ({1},unique({2}) on conflict replace)", tableName, chs,cfs);
                        else
                            cmd.CommandText = string.Format("create table '{0}' ({1})", tableName, chs);
                        var ress = cmd.ExecuteNonQuery();
                        res = true;
                    }
                }
            }
            catch (Exception ex)
            {
                res = false;
            }
            return res;
        }
        /// <summary>
        /// Drops the SQL table and returns false when it does not exist. Unless light is true,
        /// every registered definition with that name is also removed, even if the drop failed.
        /// </summary>
        public bool DeleteTable(string tablename, bool light = false)
        {
            if (!TableExist(tablename))
                return false;
            bool res = false;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("DROP TABLE {0}", tablename);
                        var ress = cmd.ExecuteNonQuery();
                        res = true;
                    }
                }
            }
            catch (Exception ex)
            {
                res = false;
            }
            
            if(!light)
            {
                lock (lockFieldsCollection)
                {
                    // Iterates over a copy so that entries can be removed from FieldsCollection
                    // inside the loop.
                    var tables = FieldsCollection.ToList();
                    foreach (var table in tables)
                    {
                        if (table.TableName == tablename)
                            FieldsCollection.Remove(table);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Renames the SQL table when oldname exists and newname does not, then renames matching
        /// registered definitions, even if the ALTER failed. Records already buffered under the old
        /// name keep that name.
        /// </summary>
        public bool RenameTable(string oldname, string newname)
        {
            if (!TableExist(oldname))
                return false;
            if (TableExist(newname))
                return false;
            bool res = false;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("ALTER TABLE {0} RENAME TO {1}", oldname, newname);
                        var ress = cmd.ExecuteNonQuery();
                        res = true;
                    }
                }
            }
            catch (Exception ex)
            {
                res = false;
            }
            lock (lockFieldsCollection)
            {
                var tables = FieldsCollection.ToList();
                foreach (var table in tables)
                {
                    if (table.TableName == oldname)
                        table.TableName = newname;
                }
            }
            return res;
        }
        /// <summary>
        /// Builds the SET list for UpdateTableRecord as name = literal pairs joined by commas, such
        /// as a = x,b = y. Pairs whose value is null are skipped, so those columns keep their
        /// stored values; returns null when nothing is left.
        /// </summary>
        internal string GetFieldAndValueSetString(RecordType record)
        {
            if (record == null)
                return null;
            List<string> fieldNames = new List<string>();
            List<string> fieldValues = new List<string>();
            foreach (var pair in record.FieldValuePair)
            {
                var field = pair.Key;
                var value = pair.Value;
                dynamic curV = value.GetValue();
                if (curV == null)
                    continue;
                fieldNames.Add(string.Format("{0}", field.Name));
                if (curV == null)
                {
                    fieldValues.Add(string.Format("{0}", Tools.SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, field.DefaultValue)));
                }
                else
                {
                    fieldValues.Add(string.Format("{0}", Tools.SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, curV)));
                }
            }

            List<string> resCmdStrs = new List<string>();
            for (int i = 0; i < fieldNames.Count; i++)
            {
                var fieldName = fieldNames[i];
                var fieldValue = fieldValues[i];
                resCmdStrs.Add(string.Format("{0} = {1}", fieldName, fieldValue));
            }
            if (resCmdStrs.Count == 0)
                return null;
            return string.Join(",", resCmdStrs);
        }
        /// <summary>
        /// Builds the column list and the multi-row VALUES text for one table's insert. Column
        /// names come from the first record only, while each record adds a row in its own pair
        /// order, so rows line up with columns only when all records hold the same fields in the
        /// same order. Two records with name and value give ('name','value') and (x1,y1),(x2,y2).
        /// </summary>
        internal Tuple<string, string> GetFieldAndValueString(List<RecordType> records)
        {
            bool isPassColumn = false;
            List<string> fieldNames = new List<string>();
            string fieldString = "";
            List<List<string>> rows = new List<List<string>>();
            foreach (var record in records)
            {
                // 一条条记录解析
                List<string> row = new List<string>();
                foreach (var pair in record.FieldValuePair)
                {
                    var field = pair.Key;
                    var value = pair.Value;
                    if (!isPassColumn)
                    { 
                        fieldNames.Add(string.Format("'{0}'", field.Name));
                    }
                    dynamic curV = value.GetValue();

                    // A null value is rendered from the field's DefaultValue instead, so a field
                    // the callback left unset still gets a value in the row and the row keeps its
                    // column count.
                    if (curV == null)
                    {
                        row.Add(string.Format("{0}", Tools.SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, field.DefaultValue)));
                    }
                    else
                    {
                        row.Add(string.Format("{0}", Tools.SqlHelper.ConvertPropertyValueToDBValue(field.ObjType, curV)));
                    }
                }
                rows.Add(row);
                // After the first record, column names are no longer collected.
                isPassColumn = true;
            }

            // 统合列名
            fieldString = "(" + string.Join(",", fieldNames) + ")";
            // 统合数据库值
            List<string> valueList = new List<string>();
            // 逐条记录进行统合
            foreach(var row in rows)
            {
                // Each record becomes one parenthesised tuple, and the tuples are joined by commas
                // into a single VALUES list.
                var value = "(" + string.Join(",", row) + ")";
                valueList.Add(value);
            }
            string valueString = string.Join(",", valueList);
            return new Tuple<string, string>(fieldString, valueString);
        }
        // 检测记录数目是否超限
        // 本函数可能与主线程发生冲突，因此必须在bufferd线程中运行
        // 本函数的响应对象use table现在可能是正在记录中的表，因为buffer双缓冲区替换时机不同
        //     因此需要做table是否还在的检测
        internal void DetectOverLimit2(string tableName, List<RecordType> records)
        {
            // Starts a background trim for a registered table unless one is already running for
            // it. The trim runs as a Task that the calling flush does not wait for, and an
            // unregistered table name is ignored.
            var table = this.GetTable(tableName);
            if (table == null)
                return;
            if (table.Limiting)
            {
                return;
            }
            // Set before the task starts so that a following flush sees it. The continuation
            // clears it once DetectOverLimitFunc returns, which also happens after an error,
            // because that method catches everything.
            table.Limiting = true;
            Task<FieldCollection> task1 = new Task<FieldCollection>(() => DetectOverLimitFunc(table, records));
            task1.Start();
            task1.ContinueWith((res) =>
            {
                var delResTable = res.Result;
                delResTable.Limiting = false;
            });
        }
        /// <summary>
        /// Counts the table's rows and, when the count exceeds LimitRows, deletes the surplus rows
        /// with the lowest rowids. With LimitRows 1000 and 1250 rows, diff is 250, so the 250
        /// smallest rowids are deleted and 1000 rows remain. Always returns the table it was given,
        /// so the continuation can clear its flag.
        /// </summary>
        private FieldCollection DetectOverLimitFunc(FieldCollection table, List<RecordType> records)
        {
            var tableName = table.TableName;
            try
            {
                // The table may have been dropped between the flush and the start of this task,
                // while the buffer still held records for it.
                if (!TableExist(tableName))
                    return table;
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    // An empty record list skips the trim entirely.
                    if (records != null && records.Count > 0)
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            int limit = table.LimitRows;
                            cmd.CommandText = string.Format("SELECT COUNT(*) FROM {0}", tableName);
                            long count = 0;
                            SQLiteDataReader reader = cmd.ExecuteReader();
                            if (reader.FieldCount == 0)
                            {
                                reader.Close();
                                return table;
                            }
                            while (reader.Read())
                            {
                                count = Convert.ToInt64(reader.GetValue(0));
                            }
                            reader.Close();

                            var diff = count - limit;
                            if (diff > 0)
                            {
                                // 判断是否超限，如果超限开始擦除
                                cmd.CommandText = string.Format("delete from {0} where rowid IN (select rowid from {0} order by rowid limit {1})", tableName, diff);
                            }
                            // When diff is not positive, the command text is still the count
                            // query, so this runs it again and deletes nothing.
                            var success = cmd.ExecuteNonQuery();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return table;
        }
        /// <summary>
        /// Trims by id span rather than by row count. The span is max(id) - min(id) + 1, and rows
        /// are deleted only when it reaches LimitRows + 1000, from the first row's first-column
        /// value through that value plus span - LimitRows, inclusive. With LimitRows 1000 and ids 1
        /// to 2500, the span 2500 is at least 2000, so rowids 1 to 1501 go and 999 rows remain.
        /// </summary>
        internal void DetectOverLimit(string tableName, List<RecordType> records)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    if (records != null && records.Count > 0)
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            // The limit is read through the Parent of the first record's first
                            // field.
                            var firstRecordKVPairs = records[0].FieldValuePair.First();
                            var checkField = firstRecordKVPairs.Key;
                            var limit = checkField.Parent.LimitRows;
                            cmd.CommandText = string.Format("select MaxRowId - MinRowId + 1 from (select max(id) as MaxRowId from {0}) JOIN (select min(id) as MinRowId from {0});", tableName);
                            SQLiteDataReader sr = cmd.ExecuteReader();
                            int maxId = 0;
                            if (sr.HasRows)
                            {
                                sr.Read();
                                try
                                {
                                    maxId = sr.GetInt32(0);
                                }
                                catch
                                {

                                }
                                sr.Close();
                            }

                            // firstId comes from the first column of the first row returned; a
                            // value that cannot be read as an int leaves it 0.
                            cmd.CommandText = string.Format("SELECT * FROM {0} LIMIT 1", tableName);
                            sr = cmd.ExecuteReader();
                            if (sr.HasRows)
                            {
                                sr.Read();
                                int firstId = 0;
                                try
                                {
                                    firstId = sr.GetInt32(0);
                                }
                                catch
                                {

                                }
                                
                                sr.Close();
                                if (maxId >= limit + 1000)
                                {
                                    // 判断是否超限，如果超限开始擦除
                                    int diff = maxId - limit;
                                    cmd.CommandText = string.Format("delete from {0} where rowid between {1} and {2}", tableName, firstId, firstId + diff);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Writes one whole buffer: for each table, one insert or replace statement carrying all
        /// its rows, with every table in one transaction on one connection. Returns false when a
        /// table yields no columns or no values, or when any statement fails; DbOperateThreadFunc
        /// ignores the result.
        /// </summary>
        internal bool InsertOrUpdateTableContinuous(Dictionary<string, List<RecordType>> recordsList)
        {
            // 检测记录数目是否超限，同一记录的多次调用是幂等的，多次调用没有副作用
            foreach (var keyValuePair in recordsList)
            {
                var tableName = keyValuePair.Key;
                var recordsL = keyValuePair.Value;
                // Trimming starts before the insert and runs alongside it, so a table may hold
                // more than LimitRows rows after this flush until a later trim.
                DetectOverLimit2(tableName, recordsL);
            }
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connBuilderString))
                {
                    conn.Open();
                    // 在整批预读取一个数量的记录之后开启事务
                    // 延迟了记录刷新动作
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        // The dictionary's enumeration order decides the order in which tables are
                        // written.
                        foreach (var keyValuePair in recordsList)
                        {
                            var tableName = keyValuePair.Key;
                            var records = keyValuePair.Value;

                            Tuple<string, string> tuple = GetFieldAndValueString(records);
                            var fieldString = tuple.Item1;
                            var valueString = tuple.Item2;
                            // An empty column list or value text returns false inside the
                            // transaction, which is then disposed without Commit, so statements
                            // already run for earlier tables in this batch are not committed.
                            if (fieldString.Trim(new char[] { '(', ')', ',' }).Length == 0)
                                return false;
                            if (valueString.Trim(new char[] { '(', ')', ',' }).Length == 0)
                                return false;

                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                // Table t with records (x1,y1) and (x2,y2) gives insert or replace
                                // into t ('name','value') values (x1,y1),(x2,y2); rows that
                                // conflict on the UNIQUE constraint or the primary key are
                                // replaced.
                                cmd.CommandText = String.Format("insert or replace into {0} {1} values {2}", tableName, fieldString, valueString);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // Commit comes only after every table's statement has run, so a failure
                        // part-way leaves none of this batch written.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
    }
}
