/*
 * Keeps one persistence record per watched object property, plus a registry that binds live object
 * properties to database rows. DPStruct holds a record's identity and value columns. Its methods
 * walk four static, attribute-filtered property lists to build SQL column lists, value tuples and
 * condition text. DP keeps two lock-guarded registries, one of database assets and one of DPStruct
 * records. DataProtectInit must register a database before SetDataProtect can bind a property to
 * it; SetDataProtect hooks DPPropertyChanged and, for observable collections, CollectionChanged.
 * RecoveryAllData and RecoveryData feed stored rows to ReadDataFromDB, and SaveData hands a record
 * to WriteDataToDB.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
namespace BradeZo.PublicAPI
{
    public static partial class Tools
    {
        public partial class DPStruct
        {
            /// <summary>
            /// 得到属性列表keyValue,正常Key类型是string,如果在KeyLength标记时标记了一个有效长度，则Key类型是char类型，长度就是KeyLength设置的长度,为保证添加数据库的SQL语句不出错，请虽然保证key的长度
            /// </summary>
            /// <returns></returns>
            public static string GetUpdateKey3()
            {
                // Builds a comma-separated column declaration list from UpdatePropertyList,
                // appending "(n)" to each column whose property carries a KeyLength attribute
                // other than -1.
                List<string> keyValueList = new List<string>();
                string keyValue = "";
                int keyLength = -1;
                foreach (System.Reflection.PropertyInfo pi in UpdatePropertyList)
                {
                    // Reset for every property, so a length found on the previous property never
                    // carries over to one without a KeyLength attribute.
                    keyLength = -1;
                    object[] o = pi.GetCustomAttributes(true);
                    foreach (object va in o)
                    {
                        // If a property carried several KeyLength attributes the last one
                        // enumerated would win; each property here carries at most one.
                        if (va is BradeZo.Dispatch.KeyLengthAttribute kla)
                        {
                            keyLength = kla.KeyLength;
                        }
                    }
                    // Example: ObjTypeName with KeyLength(30) gives "ObjTypeName(30)",
                    // ValueTypeName with KeyLength(10) gives "ValueTypeName(10)", and
                    // DicListKeyIntValue with KeyLength(-1) matches the default and gives a bare
                    // "DicListKeyIntValue".
                    keyValueList.Add(string.Format("{0}{1}", pi.Name, keyLength == -1 ? "" : "(" + keyLength.ToString() + ")"));
                }
                // The result has no surrounding parentheses, unlike GetFieldString and
                // GetFullFieldString; an empty UpdatePropertyList yields "".
                keyValue = string.Join(",", keyValueList);
                return keyValue;
            }

            /// <summary>
            /// 得到ObservableCollection关键键值，根据KeyProperty_ATTRIBUTE属性决定哪些属性需要注明，如果没有KeyProperty_ATTRIBUTE属性注明，则全部注明，可等同于特征属性
            /// </summary>
            /// <returns></returns>
            public string GetUpdateKeyOCKey(DPStruct dp)
            {
                // Produces a WHERE-style condition by joining "Name = value" pairs for every
                // property in OCKeyPropertyList with " AND ".
                List<string> keyValueList = new List<string>();
                string keyValue = "";
                // ValueString is inserted raw below, so an empty value is replaced by the
                // two-character literal '' to keep the condition well formed. This permanently
                // changes the record passed in: after the call its ValueString holds '' rather
                // than "".
                if (dp.ValueString == "") dp.ValueString = "''";
                foreach (System.Reflection.PropertyInfo pi in OCKeyPropertyList)
                {
                    // The raw value is kept for the ValueString case, where no conversion is
                    // applied.
                    object objTmp = pi.GetValue(dp);
                    // Every other property is rendered through
                    // SqlHelper.ConvertPropertyValueToDBValue using its declared type.
                    string objStr = SqlHelper.ConvertPropertyValueToDBValue(pi.PropertyType, pi.GetValue(dp));
                    // If ValueString is in the list, it is written as stored; an empty ValueString
                    // would otherwise leave "ValueString = " with nothing after the equals sign.
                    if (pi.Name == "ValueString") keyValueList.Add(string.Format("{0} = {1}", pi.Name, objTmp));
                    else keyValueList.Add(string.Format("{0} = {1}", pi.Name, objStr));
                }
                // Example with two key properties: "ObjTypeName = <a> AND PropertyName = <b>",
                // where each <x> is the converted text.
                keyValue = string.Join(" AND ", keyValueList);
                return keyValue;
            }

            /// <summary>
            /// 得到数据库插入fields字符串
            /// </summary>
            /// <returns></returns>
            public string GetFieldString()
            {
                // Builds the parenthesised, single-quoted column name list for an insert from
                // PartPropertyList, for example "('ObjTypeName','KeyPropertyName')".
                List<string> keyValueList = new List<string>();
                string keyValue = "";
                foreach (System.Reflection.PropertyInfo pi in PartPropertyList)
                {
                    keyValueList.Add(string.Format("'{0}'", pi.Name));
                }
                keyValue = string.Join(",", keyValueList);
                // Parentheses are added even when the list is empty, giving "()".
                keyValue = "(" + keyValue + ")";
                return keyValue;
            }

            /// <summary>
            /// 得到数据库插入values字符串
            /// </summary>
            /// <param name="dp"></param>
            /// <returns></returns>
            public string GetValString(DPStruct dp)
            {
                // Builds the parenthesised values tuple that pairs with GetFieldString; both walk
                // PartPropertyList in the same order, so column n lines up with value n.
                List<string> keyValueList = new List<string>();
                string keyValue = "";
                // Same '' placeholder as in GetUpdateKeyOCKey, because ValueString is inserted
                // unconverted; the change stays on the record.
                if (dp.ValueString == "") dp.ValueString = "''";
                foreach (System.Reflection.PropertyInfo pi in PartPropertyList)
                {
                    object objTmp = pi.GetValue(dp);
                    string objStr = SqlHelper.ConvertPropertyValueToDBValue(pi.PropertyType, pi.GetValue(dp));
                    // ValueString goes in raw and every other property goes through the DB value
                    // conversion.
                    if (pi.Name == "ValueString") keyValueList.Add(string.Format("{0}", objTmp));
                    else keyValueList.Add(string.Format("{0}", objStr));
                }
                // Example: two properties with converted texts A and B give "(A,B)".
                keyValue = string.Join(",", keyValueList);
                keyValue = "(" + keyValue + ")";
                return keyValue;
            }
            /// <summary>
            /// Builds "Name = value" pairs over PartPropertyList joined by commas without
            /// parentheses, the shape an UPDATE SET list takes. ValueString is written raw and gets
            /// the same '' placeholder when empty.
            /// </summary>
            public string KeyValueString(DPStruct dp)
            {
                List<string> keyValueList = new List<string>();
                string keyValue = "";
                if (dp.ValueString == "") dp.ValueString = "''";
                foreach (System.Reflection.PropertyInfo pi in PartPropertyList)
                {
                    object objTmp = pi.GetValue(dp);
                    string objStr = SqlHelper.ConvertPropertyValueToDBValue(pi.PropertyType, pi.GetValue(dp));
                    if (pi.Name == "ValueString") keyValueList.Add(string.Format("{0} = {1}", pi.Name, objTmp));
                    else keyValueList.Add(string.Format("{0} = {1}", pi.Name, objStr));
                }
                keyValue = string.Join(",", keyValueList);
                return keyValue;
            }
            /// <summary>
            /// 得到模块中所有FULL标记的属性的valueString,一般来说，FULL标记的属性是VALUE，VALUE_TYPE,
            /// </summary>
            /// <param name="dp"></param>
            /// <returns></returns>
            public string GetFullValueString(DPStruct dp)
            {
                // Builds the parenthesised values tuple over FullPropertyList, matching the column
                // order of GetFullFieldString.
                List<string> keyValueList = new List<string>();
                string keyValue = "";
                // Both ValueString and SecondValueString are inserted unconverted, so each gets
                // the '' placeholder when empty; the change persists on the record.
                if (dp.ValueString == "") dp.ValueString = "''";
                if (dp.SecondValueString == "") dp.SecondValueString = "''";
                foreach (System.Reflection.PropertyInfo pi in FullPropertyList)
                {
                    object objTmp = pi.GetValue(dp);
                    // Unlike the other builders, the value is read once and the same object feeds
                    // both the raw and the converted path.
                    string objStr = SqlHelper.ConvertPropertyValueToDBValue(pi.PropertyType, objTmp);
                    // Example: ValueString "''" and a converted ObjTypeName text T give "('',T)"
                    // in list order.
                    if (pi.Name == "ValueString" || pi.Name == "SecondValueString") keyValueList.Add(string.Format("{0}", objTmp));
                    else keyValueList.Add(string.Format("{0}", objStr));
                }
                keyValue = string.Join(",", keyValueList);
                keyValue = "(" + keyValue + ")";
                return keyValue;
            }


            /// <summary>
            /// 得到模块中所有FULL标记的属性的key, 
            /// </summary>
            /// <returns></returns>
            public string GetFullFieldString(bool withDot = true)
            {
                // Lists FullPropertyList names in parentheses. withDot true wraps each name in
                // single quotes, "('ProjectName','ObjTypeName')", and false leaves them bare,
                // "(ProjectName,ObjTypeName)".
                List<string> keyList = new List<string>();
                string keyValue = "";
                foreach (System.Reflection.PropertyInfo pi in FullPropertyList)
                {
                    if (withDot) keyList.Add(string.Format("'{0}'", pi.Name)); else keyList.Add(string.Format("{0}", pi.Name));
                }
                keyValue = string.Join(",", keyList);
                keyValue = "(" + keyValue + ")";
                return keyValue;
            }

            /// <summary>
            /// 得到一个Observablecollection最小的Key,根据KeyProperty_ATTRIBUTE属性决定哪些属性需要添加，如果没有KeyProperty_ATTRIBUTE属性注明，则全部注明，可等同于特征属性
            /// 在OC对象插入数据库语句时，需要指明OC元素的位置，没有其他选项，因为这是他的原有设计
            /// </summary>
            /// <returns></returns>
            public static string GetFieldKey()
            {
                // Static twin of GetFieldString: same list, same quoting and same parenthesised
                // output, usable without a DPStruct instance.
                List<string> keyValueList = new List<string>();
                string keyValue = "";
                foreach (System.Reflection.PropertyInfo pi in PartPropertyList)
                {
                    keyValueList.Add(string.Format("'{0}'", pi.Name));
                }
                keyValue = string.Join(",", keyValueList);
                keyValue = "(" + keyValue + ")";
                return keyValue;
            }

            /// <summary>
            /// The watched object whose property this record persists; lookups compare it by
            /// reference.
            /// </summary>
            private object obj = null;
            private object valueTmp = null;
            private string dbName = "";
            private string projectName = "";
            private string objTypeName = "";
            private string typeName = "";
            private string keyPropertyName = "";
            private string keyPropertyValue = "";
            private string secondkeyPropertyName = "";
            /// <summary>
            /// 如果ObservableCollection是一个List,那么KeyInt是List的序号,如果是Dictionary,那么KeyInt是Dictionary的Key,如果Key不是整型，那么KeyString=Key.ToString()
            /// </summary>
            private long secondKeyIntValue = 0;

            /// <summary>
            /// 一般用于Dictionary的KeyInt不等于整数的情况
            /// </summary>
            private double secondKeyDoubleValue = 0;
            /// <summary>
            /// 一般用于Dictionary的KeyString不等于整数的情况
            /// </summary>
            private string secondKeyStringValue = "";
            private string propertyName = "";
            /// <summary>
            /// valueType类型
            /// </summary>
            private string valueType = "";

            private string valueString = "";
            private double valueDouble = 0;
            private long valueInt = 0;

            
            private string secondValueString = "";
            private double secondValueDouble = 0;
            private long secondValueInt = 0;

            /// <summary>
            /// Database type of the dictionary key or list index; it stays INTEGER for lists and is
            /// taken from the first generic argument for dictionaries.
            /// </summary>
            private DP.DBDataTypeEnum secondKeyValTypeEnum = DP.DBDataTypeEnum.INTEGER;
            /// <summary>
            /// Database type of the collection's element or dictionary value, taken from the last
            /// generic argument.
            /// </summary>
            private DP.DBDataTypeEnum secondValTypeEnum = DP.DBDataTypeEnum.INTEGER;


            /// <summary>
            /// Kept so the same DPPropertyChanged handler can be removed from the old object and
            /// re-added to a new one when a record is re-bound.
            /// </summary>
            private Delegate delegateEntity = null;
            /// <summary>
            /// Kept with eventCollectionChangedInfo and ocObj so the CollectionChanged handler can
            /// be detached from the previous collection instance.
            /// </summary>
            private Delegate delegateEntityCollectionChanged = null;
            private DP.DBDataTypeEnum valTypeEnum = DP.DBDataTypeEnum.INTEGER;
            private Type propertyType = null;

            private System.Reflection.EventInfo eventInfo = null;   //返回的是DPPropertyChanged属性事件所属
            private System.Reflection.EventInfo eventCollectionChangedInfo = null;
            private DP.RecoveryModeEnum mode = DP.RecoveryModeEnum.OnceTime;
            private OCTypeEnum ocType = OCTypeEnum.List;


            /// <summary>
            /// Despite the name these hold Types: the dictionary key type and the element or value
            /// type.
            /// </summary>
            private Type keyPropertyInfo = null;
            private Type valuePropertyInfo = null;
            private System.Reflection.PropertyInfo objPropertyInfo = null;
            private object objFirstValue = null;
            /// <summary>
            /// Selects how a watched collection is keyed: by list position or by dictionary key.
            /// </summary>
            public enum OCTypeEnum
            {
                List = 0,
                Dictionary = 1
            }
            /// <summary>
            /// These names echo NotifyCollectionChangedAction, but the numbers differ (Reset is 2
            /// here) and there is no Move, so convert by name, not by value.
            /// </summary>
            public enum OCOperateRecordEnum
            {
                Add = 0,
                Remove = 1,
                Reset   =2,
                Replace = 3
            }
            /// <summary>
            /// One queued collection change: the affected index or key as text, the kind of change,
            /// the collection kind and the object involved.
            /// </summary>
            public class OCOperateRecordStruct
            {
                /// <summary>
                /// Parameter order is idxKey, operate, ocType, operateObj, which differs from the
                /// field order below.
                /// </summary>
                public OCOperateRecordStruct(string idxKey,OCOperateRecordEnum operate, OCTypeEnum ocType, object operateObj)
                {
                    this.operate = operate;
                    this.idxKey = idxKey;
                    this.operateObj = operateObj;
                    this.octype = ocType;
                }
                private string idxKey = null;
                private object operateObj = null;
                private OCOperateRecordEnum operate = OCOperateRecordEnum.Reset;
                private OCTypeEnum octype = OCTypeEnum.List;
                public OCOperateRecordEnum Operate { get => operate; set => operate = value; }
                public string IdxKey { get => idxKey; set => idxKey = value; }
                public object OperateObj { get => operateObj; set => operateObj = value; }
                public OCTypeEnum OcType { get => octype; set => octype = value; }
            }
            /// <summary>
            /// Queue of pending collection changes for this record, guarded by
            /// lockOCOperateRecordEnum in the three methods below.
            /// </summary>
            private ObservableCollection<OCOperateRecordStruct> ocOperateRecord = new ObservableCollection<OCOperateRecordStruct>();
            private readonly object lockOCOperateRecordEnum = new object();
            /// <summary>
            /// Appends under the lock, so concurrent collection change handlers do not interleave
            /// writes to the queue.
            /// </summary>
            public void OCOperateRecordAdd( string idxKey, OCOperateRecordEnum operate, OCTypeEnum ocType, object operateObj)
            {
                lock (lockOCOperateRecordEnum)
                {
                    ocOperateRecord.Add(new OCOperateRecordStruct(idxKey,operate, ocType, operateObj));
                }
            }
           /// <summary>
           /// Empties the queue under the same lock, so a clear cannot race an add or an
           /// in-progress ForEach.
           /// </summary>
           public  void OCOperateRecordClear()
            {
                lock (lockOCOperateRecordEnum)
                {
                    ocOperateRecord.Clear();
                }
            }
            /// <summary>
            /// Runs the action on each queued record while holding the lock. The lock is
            /// re-entrant, so an action that calls OCOperateRecordAdd or OCOperateRecordClear would
            /// change the collection mid-enumeration and throw InvalidOperationException.
            /// </summary>
            public void OCOperateRecordForEach(Action<OCOperateRecordStruct> action)
            {
                lock(lockOCOperateRecordEnum)
                {
                    foreach(var t in ocOperateRecord)
                    action(t);
                }
            }

            /// <summary>
            /// The collection instance currently hooked for CollectionChanged; GetDPFromOCObj finds
            /// the record by reference equality on this value.
            /// </summary>
            private object ocObj = null;

            /// <summary>
            /// Compared by reference in GetDPFromObjAndProperty, so a different instance with equal
            /// content is a different key.
            /// </summary>
            public object Obj { get => obj; set => obj = value; }

            /// <summary>
            /// 将要保存数据库的保存类型
            /// </summary>
            internal DP.DBDataTypeEnum ValTypeEnum { get => valTypeEnum; set => valTypeEnum = value; }
            /// <summary>
            /// Declared type of the watched property, set from PropertyInfo.PropertyType rather
            /// than from the runtime value.
            /// </summary>
            public Type PropertyType { get => propertyType; set => propertyType = value; }
            public object ValueTmp { get => valueTmp; set => valueTmp = value; }
            public Delegate DelegateEntity { get => delegateEntity; set => delegateEntity = value; }
            public Delegate DelegateEntityCollectionChanged { get => delegateEntityCollectionChanged; set => delegateEntityCollectionChanged = value; }
            public System.Reflection.EventInfo EventInfo { get => eventInfo; set => eventInfo = value; }
            public System.Reflection.EventInfo EventCollectionChangedInfo { get => eventCollectionChangedInfo; set => eventCollectionChangedInfo = value; }
            /// <summary>
            /// RecoveryAllData checks this: OnceTime records are skipped once RunFlag is set.
            /// </summary>
            public DP.RecoveryModeEnum Mode { get => mode; set => mode = value; }
            private bool isArray = false;
            private bool isDic = false;
            private bool isList = false;
            private bool isOC = false;
            /// <summary>
            /// These four flags are set from the property's runtime value in SetDataProtect; they
            /// stay unchanged when that value is null.
            /// </summary>
            public bool IsArray { get => isArray; set => isArray = value; }
            public bool IsDic { get => isDic; set => isDic = value; }
            public bool IsList { get => isList; set => isList = value; }
            public bool IsOC { get => isOC; set => isOC = value; }

            /// <summary>
            /// In a static field initializer GetCurrentMethod is the type initializer, so
            /// DeclaringType is DPStruct and each list is built once when the type is first used.
            /// </summary>
            public static List<System.Reflection.PropertyInfo> FullPropertyList = GetFullPropertyList(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            public static List<System.Reflection.PropertyInfo> PartPropertyList = GetPartPropertyList(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            public static List<System.Reflection.PropertyInfo> UpdatePropertyList = GetUpdatePropertyList(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            public static List<System.Reflection.PropertyInfo> OCKeyPropertyList = GetOCKeyPropertyList(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            //-------------FullParam--------------

            ///用于插入数据库sql语言查询数据自身的关键字(仅仅是数据库自身排序，未必是数据KEY)
            [Dispatch.Full_PROPERTY]
            [Dispatch.OCKey_PROPERTY]
            public string ProjectName { get => projectName; set => projectName = value; }

            /// <summary>
            /// 类名称
            /// </summary>
            /// 
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.OCKey_PROPERTY]
            [Dispatch.KeyLength(30)]
            public string ObjTypeName { get => objTypeName; set => objTypeName = value; }

            /// <summary>
            /// 存储key属性的名称一般是GUID
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.OCKey_PROPERTY]
            [Dispatch.KeyLength(30)]
            public string KeyPropertyName { get => keyPropertyName; set => keyPropertyName = value; }
            /// <summary>
            /// 存储key属性的名称一般是GUID对应的值
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.OCKey_PROPERTY]
            [Dispatch.KeyLength(30)]
            public string KeyPropertyValue { get => keyPropertyValue; set => keyPropertyValue = value; }


            /// <summary>
            /// Holds the short name of the watched property's declared type, for example "Int32"
            /// for an int property, set from pType.Name in SetDataProtect.
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.OCKey_PROPERTY]
            [Dispatch.KeyLength(30)]
            public string OriginTypeName { get => typeName; set => typeName = value; }

            /// <summary>
            /// 属性的名称
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.OCKey_PROPERTY]
            [Dispatch.KeyLength(30)]
            public string PropertyName { get => propertyName; set => propertyName = value; }

            /// <summary>
            /// valueType类型
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.OCKey_PROPERTY]
            [Dispatch.KeyLength(10)]
            public string ValueTypeName { get => valueType; set => valueType = value; }
            //-------------FullParam结束----------


            //-------------PartParam--------------
            ///string类型简要信息
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            public string ValueString { get => valueString; set => valueString = value; }
            ///double类型简要信息
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            public double ValueDouble { get => valueDouble; set => valueDouble = value; }
            ///int类型简要信息
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            public long ValueInt { get => valueInt; set => valueInt = value; }

            //-------------PartParam结束-------


            //-------------UpdateParam---------
            
            [Dispatch.Full_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.KeyLength(30)]
            public string SecondKeyPropertyName { get => secondkeyPropertyName; set => secondkeyPropertyName = value; }
            /// <summary>
            /// 如果ObservableCollection是一个List,那么KeyInt是List的序号,如果是Dictionary,那么KeyInt是Dictionary的Key,如果Key不是整型，那么SecondKeyStringValue=对象的TOString
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.KeyLength(-1)]
            public long DicListKeyIntValue { get => secondKeyIntValue; set => secondKeyIntValue = value; }
            /// <summary>
            /// Numeric key column for dictionaries whose key is not an integer; KeyLength(-1) makes
            /// GetUpdateKey3 emit it without a length suffix.
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.KeyLength(-1)]
            public double DicListKeyDoubleValue { get => secondKeyDoubleValue; set => secondKeyDoubleValue = value; }

            /// <summary>
            /// 如果ObservableCollection是一个List, 那么该值为保存对象的(List).ToString的值
            /// 如果是Dictionary,Key不是整型， 那么SecondKeyStringValue=对象的Key.ToString
            ///如果是Dictionary,Key是整型，那么用KeyInt的方式来标记，当保存到数据库得时候需要使用KeyInt忽略Key的值
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Update_PROPERTY]
            [Dispatch.Part_PROPERTY]
            [Dispatch.KeyLength(30)]
            public string DicListKeyStringValue { get => secondKeyStringValue; set => secondKeyStringValue = value; }

            ///最终精简后的格式，只用标记该数据的唯一数据，也就是VALUE的值
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            public string SecondValueString { get => secondValueString; set => secondValueString = value; }
            ///最终精简后的格式，只用标记该数据的唯一数据，也就是VALUE的值
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            public double SecondValueDouble { get => secondValueDouble; set => secondValueDouble = value; }
            /// <summary>
            /// Integer form of the second value; tagged Full and Part only, so it carries no
            /// KeyLength and no Update tag.
            /// </summary>
            [Dispatch.Full_PROPERTY]
            [Dispatch.Part_PROPERTY]
            public long SecondValueInt { get => secondValueInt; set => secondValueInt = value; }


            /// <summary>
            /// Carries no column attribute; it ties the record to a registered database, and
            /// recovery skips records whose DbName differs from the one requested.
            /// </summary>
            public string DbName { get => dbName; set => dbName = value; }

            /// <summary>
            /// Internal, like ValTypeEnum, so only this assembly sets the stored database types of
            /// collection keys and values.
            /// </summary>
            internal DP.DBDataTypeEnum DicListValTypeEnum { get => secondValTypeEnum; set => secondValTypeEnum = value; }
            internal DP.DBDataTypeEnum DicListKeyValTypeEnum { get => secondKeyValTypeEnum; set => secondKeyValTypeEnum = value; }
           
            /// <summary>
            /// Set only for dictionaries; the list branch of SetDataProtect leaves it unchanged.
            /// </summary>
            public Type KeyPropertyInfo { get => keyPropertyInfo; set => keyPropertyInfo = value; }
            public Type ValuePropertyInfo { get => valuePropertyInfo; set => valuePropertyInfo = value; }
            /// <summary>
            /// Reflection handle of the watched property on the object's type, saved so later reads
            /// and writes need not look it up again.
            /// </summary>
            public System.Reflection.PropertyInfo ObjPropertyInfo { get => objPropertyInfo; set => objPropertyInfo = value; }
            /// <summary>
            /// The property value seen at registration, stored only when that value was non-null.
            /// </summary>
            public object ObjFirstValue { get => objFirstValue; set => objFirstValue = value; }
            public object OcObj { get => ocObj; set => ocObj = value; }
            /// <summary>
            /// Exposes the change queue itself, so code using this property bypasses the lock used
            /// by the three methods above.
            /// </summary>
            public ObservableCollection<OCOperateRecordStruct> OcOperateRecord { get => ocOperateRecord; set => ocOperateRecord = value; }
            public OCTypeEnum OcType { get => ocType; set => ocType = value; }
        }

        public partial class DP
        {
            /// <summary>
            /// 一般系统调用配置反射扫描，该模块的所有函数将会被加载，初始化动作，相当于其他类的static {}方法
            /// 没有多余功能，防止补充其他意想不到的功能而初始化
            /// </summary>
            private Thread DPProcess = null;
            /// <summary>
            /// Initialised when this DP instance is constructed.
            /// </summary>
            private DateTime recordTime = DateTime.Now;
            private bool initSystemDP = false;
            public int Delay_500msCnt = 0;
            /// <summary>The one DP, whose thread starts with the first use of the DP statics.</summary>
            private static readonly DP instance = new DP();

            /// <summary>
            /// Starts the background worker that runs DPProcessFunc; the thread is a background
            /// thread at BelowNormal priority, so it does not keep the process alive.
            /// </summary>
            public DP()
            {
                DPProcess = new Thread(DPProcessFunc);
                DPProcess.IsBackground = true;
                DPProcess.Priority = ThreadPriority.BelowNormal;
                DPProcess.Start();
                // Reading HttpServer.Instance runs its getter once during DP construction; the
                // returned value is not kept.
                var httpServer = BradeZo.PublicAPI.WebHttp.HttpServer.Instance;
            }

            /// <summary>
            /// 添加数据库
            /// </summary>
            /// <param name="asset"></param>
            internal static void SqLiteAssetListAdd(SqlAssetInterface asset)
            {
                // Adds under the registry lock and ignores an asset already present, so repeated
                // registration leaves one entry.
                lock (lockSqLiteAssetList)
                {
                    if (!SqLiteAssetList.Contains(asset)) SqLiteAssetList.Add(asset);
                }
            }

            /// <summary>
            /// 移除数据库
            /// </summary>
            /// <param name="asset"></param>
            internal static void SqLiteAssetListRemove(SqlAssetInterface asset)
            {
                // Removing an asset that is not registered does nothing.
                lock (lockSqLiteAssetList)
                {
                    if (SqLiteAssetList.Contains(asset)) SqLiteAssetList.Remove(asset);
                }
            }

            /// <summary>
            /// 从数据库名称获取对应的SqlAsset
            /// </summary>
            internal static SqlAssetInterface GetSqLiteAssetFromDbName(string dbName)
            {
                // Linear scan returning the first asset whose DbName matches exactly, or null; the
                // lock is released before the null return.
                lock (lockSqLiteAssetList)
                {
                    foreach (SqlAssetInterface asset in SqLiteAssetList)
                    {
                        if (asset.DbName == dbName) return asset;
                    }
                }
                return null;
            }

            /// <summary>
            /// 数据库安装，用于使用者将数据库文件安装在本模块进行管理，本函数可以重复安装，比如，指定一个已经创建的数据库文件，该函数将会忽略创建步骤，仿佛调用了一次数据库
            /// 非常灵活易于使用，在创建数据库的同时，系统自动创建了dp和并且按照dp的数据格式创建了数据表格
            /// </summary>
            /// <param name="dbName"></param>
            public static void DataProtectInit(string dbName, DataBaseTypeEnum dbType = DataBaseTypeEnum.SqLite, string mySqlServer = "", string mySqlPort = "", string mySqlUserName = "", string mySqlPassword = "")
            {
                // Lookup is by name only, so dbType is ignored when the database is already
                // registered.
                SqlAssetInterface existSql = GetSqLiteAssetFromDbName(dbName);
                if (existSql != null)       //存在，则重新打开并刷新，重新创建表格，刷新默认值
                {
                    // For an existing MySQL asset the connection settings are overwritten with the
                    // passed values, including empty defaults when the caller omits them.
                    if (existSql is mySqlAsset mysqlExist)
                    {
                        mysqlExist.MySqlServer = mySqlServer;
                        mysqlExist.MySqlPort = mySqlPort;
                        mysqlExist.MySqlUserName = mySqlUserName;
                        mysqlExist.MySqlPassword = mySqlPassword;
                    }
                    // Reopens with false as the second argument, in contrast to true for a new
                    // asset below.
                    existSql.OpenOrCreateDatabase(dbName, false);
                }
                else                        //不存在，说明尚未创建过该数据库
                {
                    SqlAssetInterface sqlAsset = null;
                    // Any dbType other than SqLite produces a MySQL asset built from the
                    // connection parameters.
                    if (dbType == DataBaseTypeEnum.SqLite) sqlAsset = new SqLiteAsset();
                    else sqlAsset = new mySqlAsset(mySqlServer, mySqlPort, mySqlUserName, mySqlPassword);
                    // Registered before opening, so GetSqLiteAssetFromDbName can find it even if
                    // the open call throws. Example: a second DataProtectInit("a") finds the asset
                    // added by the first and takes the reopen path.
                    SqLiteAssetListAdd(sqlAsset);
                    sqlAsset.OpenOrCreateDatabase(dbName, true);
                }
            }



            /// <summary>
            /// 添加数据恢复变量
            /// </summary>
            /// <param name="dp"></param>
            internal static void DPListAdd(DPStruct dp)
            {
                // Records are deduplicated by Contains under lockDPList, so adding the same
                // DPStruct twice keeps one entry.
                lock (lockDPList)
                {
                    if (!DPList.Contains(dp)) DPList.Add(dp);
                }
            }

            /// <summary>
            /// 移除数据恢复变量
            /// </summary>
            /// <param name="dp"></param>
            internal static void DPListRemove(DPStruct dp)
            {
                // Removing a record that is not in the list does nothing.
                lock (lockDPList)
                {
                    if (DPList.Contains(dp)) DPList.Remove(dp);
                }
            }

            /// <summary>
            /// 从对象名称和属性名称获得数据恢复变量
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="propertyName"></param>
            /// <returns></returns>
            internal static DPStruct GetDPFromObjAndProperty(object obj, string propertyName)
            {
                // Finds the first record bound to this exact object instance (reference equality
                // on Obj) and property name, or null.
                lock (lockDPList)
                {
                    foreach (DPStruct dp in DPList)
                    {
                        if (dp.Obj == obj && dp.PropertyName == propertyName) return dp;
                    }
                    return null;
                }
            }


            /// <summary>
            /// Finds the record whose hooked collection is this exact instance, which lets a
            /// CollectionChanged sender be mapped back to its record.
            /// </summary>
            internal static DPStruct GetDPFromOCObj(object ocObj)
            {
                lock (lockDPList)
                {
                    foreach (DPStruct dp in DPList)
                    {
                        if (dp.OcObj == ocObj) return dp;
                    }
                    return null;
                }
            }

            /// <summary>
            /// 从对象名称和属性名称获得数据恢复变量
            /// </summary>
            /// <param name="keyPropertyName"></param>
            /// <param name="keyPropertyValue"></param>
            /// <param name="propertyName"></param>
            /// <returns></returns>
            internal static DPStruct GetDPFromObjAndProperty(string keyPropertyName, string keyPropertyValue, string propertyName)
            {
                // Matches by key property name, key value text and property name, so a new object
                // carrying the same key value as an earlier one is mapped back to the earlier
                // record.
                lock (lockDPList)
                {
                    foreach (DPStruct dp in DPList)
                    {
                        if (dp.KeyPropertyName == keyPropertyName && dp.KeyPropertyValue == keyPropertyValue && dp.PropertyName == propertyName) return dp;
                    }
                    return null;
                }
            }

            /// <summary>
            /// 设定数据备份模块参数
            /// </summary>
            /// <param name="dbName"></param>
            /// <param name="obj"></param>
            /// <param name="propertyName"></param>
            /// <param name="mode"></param>
            /// <param name="keyProperty"></param>
            /// <returns></returns>
            public static string SetDataProtect(string dbName, object obj, string propertyName, RecoveryModeEnum mode = RecoveryModeEnum.OnceTime, string keyProperty = "GUID")
            {
                // Returns null on success and an error message string on any failure.
                if (obj == null) return "对象设置不正确";
                // A boxed value type reports a non-class runtime type and is rejected here.
                if (!obj.GetType().IsClass) return "对象不可以是值类型或接口";
                SqlAssetInterface asset = GetSqLiteAssetFromDbName(dbName);
                if (asset == null) return "找不到对应的数据库，请检查dbName是否正确";
                DPStruct dp = null;
                bool isNewDPStruct = false;
                Type objType = obj.GetType();

                // First tries the exact object instance; the record is reused only if it belongs
                // to the same database.
                DPStruct existDp = GetDPFromObjAndProperty(obj, propertyName);
                if (existDp != null && existDp.DbName == dbName) dp = existDp;
                else
                {
                    // Falls back to the key property's value, converted the same way as
                    // KeyPropertyValue at 799, so the text comparison in the lookup lines up with
                    // stored records.
                    System.Reflection.PropertyInfo keyPropertyInfo = objType.GetProperty(keyProperty, System.Reflection.BindingFlags.Public |
                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (keyPropertyInfo != null)
                    {
                        object keyValue = keyPropertyInfo.GetValue(obj);
                        string keyString = SqlHelper.ConvertPropertyValueToDBValue(keyPropertyInfo.PropertyType, keyValue);
                        existDp = GetDPFromObjAndProperty(keyProperty, keyString, propertyName);
                    }
                    // A match with another DbName does not count, so the same property bound to a
                    // second database gets its own record.
                    if (existDp != null && existDp.DbName == dbName) dp = existDp;
                    else
                    {
                        dp = new DPStruct();
                        isNewDPStruct = true;
                    }
                }



                dp.DbName = dbName;
                // Only the file name without extension is kept; for example a project path ending
                // in Line1.prj gives ProjectName "Line1".
                dp.ProjectName = System.IO.Path.GetFileNameWithoutExtension(BradeZo.Model.DataModel.model.ProjectName);
                System.Reflection.EventInfo eventInfo = objType.GetEvent("DPPropertyChanged");
                // The object's type must expose an event named DPPropertyChanged; without it the
                // call fails before anything is hooked or stored.
                if (eventInfo == null) return "对象类型没有注册属性改变事件，请检查obj是否正确";
                dp.EventInfo = eventInfo;

                System.Reflection.PropertyInfo propertyInfo = objType.GetProperty(propertyName, System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (propertyInfo == null) return "无法通过属性名称找到对应属性，请检查propertyName是否正确";
                // Only a new record gets a freshly built handler; a reused record moves its stored
                // delegate to the new object in the else branch.
                if (isNewDPStruct)              //只对isNewDPStruct创造的dp添加该属性改变事件的监控，意味着新增的关键属性不能被监控
                {
                    System.Reflection.MethodInfo methodInfo = typeof(DP).GetMethod("OnDPPropertyChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    try
                    {
                        Type handlerType = eventInfo.EventHandlerType;
                        // Binds the public instance method OnDPPropertyChanged to the event's
                        // handler type with a null target; a signature mismatch throws and is
                        // reported as an error.
                        var propertyChangedHandler = Delegate.CreateDelegate(handlerType, null, methodInfo);
                        dp.DelegateEntity = propertyChangedHandler;
                        eventInfo.AddEventHandler(obj, propertyChangedHandler);
                    }
                    catch
                    {
                        return "创建委托失败，请检查obj是否正确";
                    }
                }
                else
                {
                    try
                    {
                        // Must run before Obj is overwritten at 706, because it detaches the
                        // handler from the previously bound object. Failures here and in the
                        // re-add are swallowed so rebinding always proceeds.
                        dp.EventInfo.RemoveEventHandler(dp.Obj, dp.DelegateEntity);
                    }
                    catch
                    {

                    }
                    try
                    {
                        dp.EventInfo.AddEventHandler(obj, dp.DelegateEntity);
                    }
                    catch
                    {

                    }

                }
                if (propertyInfo != null)
                {
                    // From here on the record describes the current object and property, whether
                    // it was reused or new.
                    dp.Obj = obj;
                    dp.Mode = mode;          //设定为一直保持
                    Type pType = propertyInfo.PropertyType;
                    // The database type comes from the property's declared type, so a property
                    // declared as object maps by that declared type.
                    DBDataTypeEnum dbType = SqlHelper.ConvertPropertyTypeToDBType(pType);
                    dp.ObjTypeName = objType.Name;
                    dp.KeyPropertyName = keyProperty;
                    dp.PropertyName = propertyName;
                    dp.ValTypeEnum = dbType;
                    dp.PropertyType = pType;
                    // Holds the enum name of the database type, and becomes "OC" below when the
                    // runtime value is an observable collection.
                    dp.ValueTypeName = dbType.ToString();
                    dp.OriginTypeName = pType.Name;
                    dp.ObjPropertyInfo = propertyInfo;
                    // Classification below uses the runtime value; when it is null the collection
                    // flags and hooks are left unchanged.
                    object? curPropertyValue = propertyInfo.GetValue(obj);
                    if (curPropertyValue != null)
                    {
                        dp.ObjFirstValue = curPropertyValue;
                        bool probablyOc = IsList(curPropertyValue);
                        bool probablyDic = IsDictionary(curPropertyValue);
                        bool probablyArray = IsArray(curPropertyValue);
                        bool probablyObservable = IsObservable(curPropertyValue);
                        dp.IsList = probablyOc;
                        dp.IsDic = probablyDic;
                        dp.IsArray = probablyArray;
                        dp.IsOC = probablyObservable;
                        if (dp.IsOC)
                        {
                            dp.ValueTypeName = "OC";
                            Type curPropertyType = curPropertyValue.GetType();
                            System.Reflection.EventInfo ecc = null;
                            // DDic and ObservableDictionary are treated as dictionaries: the key
                            // and value database types and Types come from the two generic
                            // arguments.
                            if (curPropertyType.IsGenericType && (curPropertyType.GetGenericTypeDefinition() == typeof(DP.DDic<,>) || curPropertyType.GetGenericTypeDefinition() == typeof(ObservableDictionary<,>)))
                            {
                                dp.OcType = DPStruct.OCTypeEnum.Dictionary;
                                Type[] gerneralType = curPropertyType.GetGenericArguments();
                                if (gerneralType.Length == 2)
                                {
                                    dp.DicListKeyValTypeEnum = SqlHelper.ConvertPropertyTypeToDBType(gerneralType[0]);
                                    dp.DicListValTypeEnum = SqlHelper.ConvertPropertyTypeToDBType(gerneralType[1]);
                                }
                                Type[] types = curPropertyType.GetGenericArguments();
                                dp.KeyPropertyInfo = types[0];
                                dp.ValuePropertyInfo = types[1];

                            }
                            else if (curPropertyType.IsGenericType && (curPropertyType.GetGenericTypeDefinition() == typeof(System.Collections.ObjectModel.ObservableCollection<>) || curPropertyType.GetGenericTypeDefinition() == typeof(DP.DList<>)))
                            {
                                dp.OcType = DPStruct.OCTypeEnum.List;
                                Type[] gerneralType = curPropertyType.GetGenericArguments();
                                if (gerneralType.Length == 1)
                                {
                                    dp.DicListKeyValTypeEnum = DBDataTypeEnum.INTEGER;
                                    dp.DicListValTypeEnum = SqlHelper.ConvertPropertyTypeToDBType(gerneralType[0]);
                                }
                                Type[] types = curPropertyType.GetGenericArguments();
                                dp.ValuePropertyInfo = types[0];
                            }


                            // The event is looked up on the declared property type, so a property
                            // declared without a CollectionChanged event gets no collection hook
                            // even when its value has one.
                            ecc = propertyInfo.PropertyType.GetEvent("CollectionChanged");
                            if (ecc != null)
                            {
                                // Detaches the handler from the previously hooked collection
                                // before rebinding, so re-registration does not leave the old
                                // instance hooked.
                                if (dp.OcObj != null && dp.DelegateEntityCollectionChanged != null && dp.EventCollectionChangedInfo != null)
                                {
                                    try
                                    {
                                        dp.EventCollectionChangedInfo.RemoveEventHandler(dp.OcObj, dp.DelegateEntityCollectionChanged);
                                    }
                                    catch
                                    {

                                    }
                                }
                                dp.EventCollectionChangedInfo = ecc;
                                System.Reflection.MethodInfo methodInfoCollectionChanged = typeof(DP).GetMethod("OnCollectionChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                try
                                {
                                    // OcObj is updated only after the delegate is created, so if
                                    // creation throws the previous OcObj and delegate stay while
                                    // EventCollectionChangedInfo already points to the new event.
                                    var collectionChangedHandler = Delegate.CreateDelegate(ecc.EventHandlerType, null, methodInfoCollectionChanged);
                                    dp.DelegateEntityCollectionChanged = collectionChangedHandler;
                                    dp.OcObj = curPropertyValue;
                                    System.Collections.Specialized.INotifyCollectionChanged c = curPropertyValue as System.Collections.Specialized.INotifyCollectionChanged;
                                    ecc.AddEventHandler(c, collectionChangedHandler);
                                }

                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    // Recomputed so KeyPropertyValue reflects the current object's key; if the key
                    // property is missing, the previous value stays.
                    System.Reflection.PropertyInfo propertyTmp = objType.GetProperty(keyProperty, System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (propertyTmp != null)
                    {
                        var keyTmp = propertyTmp.GetValue(obj);
                        dp.KeyPropertyValue = SqlHelper.ConvertPropertyValueToDBValue(propertyTmp.PropertyType, keyTmp);
                    }

                    // Queries the dp table with this record and inserts a row only when none is
                    // found, so repeat registrations do not add rows.
                    bool isPropertyExist = asset.QueryTableBoolean("dp", dp);              //如果有，不再添加，如果没有，增加
                    if (!isPropertyExist) asset.InsertTable("dp", dp);
                }
                else return "无法通过属性名称找到对应属性，请检查propertyName是否正确";
                // Only new records are added; reused ones are already in DPList.
                if (isNewDPStruct) DPListAdd(dp);

                return null;
            }



            /// <summary>
            /// 恢复所有数据,这个函数可以在系统启动完全后调用，将所有的关联数据库模式恢复，如果模式标记为一次运行，则恢复完全后，自动更改为临时EveryTime模式
            /// </summary>
            /// <returns></returns>
            public static string RecoveryAllData(string dbName)
            {
                // Returns "" when every record recovers, the not-found message when the database
                // is unknown, or else the message of the last failing record.
                SqlAssetInterface asset = GetSqLiteAssetFromDbName(dbName);

                if (asset == null) return "找不到对应的数据库，请检查dbName是否正确";
                string errMsg = "";
                lock (lockDPList)
                {
                    foreach (DPStruct dp in DPList)
                    {
                        try
                        {
                            // Records bound to other databases are skipped inside the loop rather
                            // than filtered beforehand.
                            if (dp.DbName != dbName) continue;
                            // After any call has set RunFlag, later calls skip OnceTime records,
                            // so those are restored at most on the first recovery run.
                            if (RunFlag && dp.Mode == RecoveryModeEnum.OnceTime)        //如果restartFlag被设置，当再次运行的时候不应该被恢复
                            {
                                continue;
                            }

                            List<Dictionary<string, object>> queryList = asset.QueryTable("dp", dp);
                            if (queryList != null && queryList.Count > 0)
                            {
                                // Rows are ordered by DicListKeyStringValue as text before being
                                // replayed, so "10" sorts before "2"; a null column value throws
                                // and is reported through errMsg.
                                if (queryList.Count > 1) queryList = queryList.OrderBy(x => x["DicListKeyStringValue"].ToString()).ToList();     //为OC添加Add语句顺序排序，不然可能会更改OC的原有真是顺序
                                foreach (Dictionary<string, object> dicTmp in queryList)
                                {
                                    // Each row is handed to ReadDataFromDB while lockDPList is
                                    // held, so other threads that use the record registry wait
                                    // until recovery finishes.
                                    ReadDataFromDB(dp, dicTmp);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The loop continues after a failure, and each new failure overwrites
                            // the message of the one before.
                            errMsg = "恢复数据失败：" + ex.Message;
                        }
                    }
                }

                // Sets RunFlag, then spins without sleeping until ReadDataFinished is true, so the
                // call returns only after that flag is set elsewhere.
                RunFlag = true;
                while (!ReadDataFinished) ;
                return errMsg;
            }

            /// <summary>
            /// 恢复数据
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="propertyName"></param>
            public static void RecoveryData(string dbName, object obj, string propertyName)
            {
                // Returns silently when the database or the record is not found, unlike
                // RecoveryAllData, which reports errors.
                SqlAssetInterface asset = GetSqLiteAssetFromDbName(dbName);
                if (asset == null) return;
                DPStruct dp = GetDPFromObjAndProperty(obj, propertyName);
                if (dp == null) return;
                // Rows are replayed in query order with no sort and regardless of Mode.
                List<Dictionary<string, object>> queryList = asset.QueryTable("dp", dp);
                if (queryList != null && queryList.Count > 0)
                {
                    foreach (Dictionary<string, object> dicTmp in queryList)
                    {
                        ReadDataFromDB(dp, dicTmp);
                    }
                }
            }


            /// <summary>
            /// dbName only has to name a registered asset; the record is located by object instance
            /// and property name and passed to WriteDataToDB.
            /// </summary>
            public static void SaveData(string dbName, object obj, string propertyName)
            {
                SqlAssetInterface asset = GetSqLiteAssetFromDbName(dbName);
                if (asset == null) return;
                DPStruct dp = GetDPFromObjAndProperty(obj, propertyName);
                if (dp == null) return;
                WriteDataToDB(dp);
            }

        }
    }

}
