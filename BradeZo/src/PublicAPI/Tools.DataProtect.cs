/*
 * Keeps registered object properties and observable collections in step with a database. The
 * change handlers OnDPPropertyChanged and OnCollectionChanged look up the matching DPStruct and
 * store the new value, or operation records, on it. They then queue it in whichever of two refresh
 * buffers currentBuffer names, and DPProcessFunc later drains them through WriteDataToDB.
 * ReadDataFromDB applies one stored row back onto its object with the struct's handlers detached,
 * and clears ReadDataFinished so flushing holds off until restores settle. RefreshAllData,
 * SaveAllData and CloseDataProtect act on every struct of one database name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Threading;
using System.Reflection;
using System.Windows.Documents;
using BradeZo.Dispatch;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System.Collections;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SQLite;

namespace BradeZo.PublicAPI
{
    public static partial class Tools
    {
        public partial class DP
        {

            /// <summary>
            /// Only fills each matching struct's pending data (operation records or ValueTmp)
            /// through RefreshDataToDP; nothing reaches the database until SaveAllData or the DP
            /// thread writes it. A name with no registered database asset makes the call do
            /// nothing.
            /// </summary>
            public static void RefreshAllData(string dbName)
            {
                SqlAssetInterface sqLiteAsset = GetSqLiteAssetFromDbName(dbName);
                if (sqLiteAsset == null) return;
                // Holding lockDPList keeps DPList stable while it is enumerated; CloseDataProtect
                // and the DP thread's flush take the same lock.
                lock (lockDPList)
                {
                    foreach (DPStruct item in DPList)
                    {
                        if (item.DbName != dbName) continue;
                        RefreshDataToDP(item);
                    }
                }
            }

            /// <summary>
            /// Writes every struct of dbName at once, bypassing the refresh buffers; InitSystemDP
            /// calls RefreshAllData first so the current values are what get written.
            /// </summary>
            public static void SaveAllData(string dbName)
            {
                SqlAssetInterface sqLiteAsset = GetSqLiteAssetFromDbName(dbName);
                if (sqLiteAsset == null) return;
                lock (lockDPList)
                {
                    foreach (DPStruct item in DPList)
                    {
                        if (item.DbName != dbName) continue;
                        WriteDataToDB(item);
                    }
                }
            }

            /// <summary>
            /// Turns one collection change into operation records on the owning struct, then queues
            /// the struct for the next flush. Dictionaries record the change itself with its
            /// starting index, while lists are recorded again in full whenever the positions of
            /// later elements would shift.
            /// </summary>
            public void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // sender is the collection itself; a collection with no registered struct yields
                // null and the event is ignored.
                DPStruct s = GetDPFromOCObj(sender);
                if (s == null) return;


                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    if (s.OcType == DPStruct.OCTypeEnum.Dictionary)
                    {
                        int newStartingIndex = 0;
                        newStartingIndex = e.NewStartingIndex;
                        foreach (var obj in e.NewItems)
                        {
                            s.OCOperateRecordAdd(newStartingIndex.ToString(), DPStruct.OCOperateRecordEnum.Add, s.OcType, obj);
                        }
                    }
                    else if (s.OcType == DPStruct.OCTypeEnum.List)
                    {
                        IList list = sender as IList;
                        // Example: inserting x at 0 into [a, b] gives Count 3 and NewStartingIndex
                        // 0, which is not 2, so the records become Reset, then Add 0 x, Add 1 a,
                        // Add 2 b. Appending c to [a, b] gives index 2 = Count - 1 and only Add 2
                        // c.
                        if (e.NewStartingIndex != list.Count - 1)//中间添加元素
                        {
                            // Earlier pending records are discarded because the Reset plus the
                            // full re-add already describes the whole list.
                            s.OCOperateRecordClear();
                            s.OCOperateRecordAdd("", DPStruct.OCOperateRecordEnum.Reset, s.OcType, null);
                            int i = 0;
                            foreach (var obj in list)
                            {
                                s.OCOperateRecordAdd(i.ToString(), DPStruct.OCOperateRecordEnum.Add, s.OcType, obj);
                                i++;
                            }
                        }
                        else
                        {
                            int newStartingIndex = 0;
                            newStartingIndex = e.NewStartingIndex;
                            foreach (var obj in e.NewItems)
                            {
                                s.OCOperateRecordAdd(newStartingIndex.ToString(), DPStruct.OCOperateRecordEnum.Add, s.OcType, obj);
                            }
                        }
                    }
                    //判断是否插入到list中间
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove || (e.Action == NotifyCollectionChangedAction.Move && s.OcType == DPStruct.OCTypeEnum.List))
                {
                    // Dictionary removals are recorded with the removed object and
                    // OldStartingIndex as the record key.
                    if (s.OcType == DPStruct.OCTypeEnum.Dictionary)
                    {
                        int oldStartingIndex = 0;
                        oldStartingIndex = e.OldStartingIndex;
                        foreach (var obj in e.OldItems)
                        {
                            s.OCOperateRecordAdd(oldStartingIndex.ToString(), DPStruct.OCOperateRecordEnum.Remove, s.OcType, obj);
                        }
                    }
                    else if (s.OcType == DPStruct.OCTypeEnum.List)
                    {
                        // A removal or move shifts the positions of later elements, so the list is
                        // stored again from scratch: Reset, then one Add per element with its
                        // current index.
                        IList list = sender as IList;
                        if (list != null)
                        {
                            s.OCOperateRecordClear();
                            s.OCOperateRecordAdd("", DPStruct.OCOperateRecordEnum.Reset, s.OcType, null);
                            int i = 0;
                            foreach (var obj in list)
                            {
                                s.OCOperateRecordAdd(i.ToString(), DPStruct.OCOperateRecordEnum.Add, s.OcType, obj);
                                i++;
                            }
                        }
                    }

                }
                else if (e.Action == NotifyCollectionChangedAction.Replace)
                {
                    // Replace keeps positions, so for lists and dictionaries alike only the new
                    // item is recorded against its index.
                    int newStartingIndex = 0;
                    newStartingIndex = e.NewStartingIndex;
                    foreach (var obj in e.NewItems)
                    {
                        s.OCOperateRecordAdd(newStartingIndex.ToString(), DPStruct.OCOperateRecordEnum.Replace, s.OcType, obj);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // Pending records are dropped and a single Reset is stored; after a Clear the
                    // collection is empty, so that one record describes it.
                    s.OCOperateRecordClear();
                    s.OCOperateRecordAdd("", DPStruct.OCOperateRecordEnum.Reset, s.OcType, null);
                }
                else if (e.Action == NotifyCollectionChangedAction.Move)
                {

                }

                //获取数据库对象
                SqlAssetInterface sqLiteAsset = GetSqLiteAssetFromDbName(s.DbName);
                // The records above are added even when the database is not registered. Only the
                // queueing is skipped. A Move on a list re-records the whole list and queues the struct.
                if (sqLiteAsset == null) return;
                // The struct goes into whichever buffer currentBuffer names at this moment.
                // DPProcessFunc flips currentBuffer before draining the other buffer, so events
                // and the flush mostly lock different lists. A struct may be queued many times in
                // one cycle.
                if (currentBuffer == UsingDPListRefreshBuffer.Buffer1)
                {
                    lock (lockDPListRefreshBuffer1)
                    {
                        DPListRefreshBuffer1.Add(s);
                    }
                }
                else if (currentBuffer == UsingDPListRefreshBuffer.Buffer2)
                {
                    lock (lockDPListRefreshBuffer2)
                    {
                        DPListRefreshBuffer2.Add(s);
                    }
                }

            }

            /// <summary>
            /// Read-only pair of a property name and its new value, carried by DPPropertyChanged to
            /// OnDPPropertyChanged.
            /// </summary>
            public class DPEventArgs
            {
                private object propertyValue;

                private string propertyName;

                public DPEventArgs(string _propertyName, object _propertyValue)
                {
                    this.propertyName = _propertyName;
                    this.propertyValue = _propertyValue;
                }

                public string PropertyName
                {
                    get { return propertyName; }
                }

                public object PropertyValue
                {
                    get { return this.propertyValue; }
                }
            }

            public delegate void DPPropertyChanged(object sender, DPEventArgs e);

            /// <summary>
            /// Handles a simple property change: the struct is found by owner object and property
            /// name, and the new value is parked in ValueTmp, which WriteDataToDB reads only at
            /// flush time.
            /// </summary>
            public void OnDPPropertyChanged(object sender, DPEventArgs e)
            {
                DPStruct s = GetDPFromObjAndProperty(sender, e.PropertyName);
                if (s == null) return;
                //获取数据库对象
                SqlAssetInterface sqLiteAsset = GetSqLiteAssetFromDbName(s.DbName);
                if (sqLiteAsset == null) return;

                // Only the latest value survives a cycle: if the property changes to 1, 2 and 3
                // within 500 ms, ValueTmp ends at 3 and the flush, which drops repeated queue
                // entries, writes 3 once.
                s.ValueTmp = e.PropertyValue;
                if (currentBuffer == UsingDPListRefreshBuffer.Buffer1)
                {
                    lock (lockDPListRefreshBuffer1)
                    {
                        DPListRefreshBuffer1.Add(s);
                    }
                }
                else if (currentBuffer == UsingDPListRefreshBuffer.Buffer2)
                {
                    lock (lockDPListRefreshBuffer2)
                    {
                        DPListRefreshBuffer2.Add(s);
                    }
                }


            }

            #region 工具函数
            /// <summary>
            /// True for any CLR array type, such as int[] or string[,]; false for null.
            /// </summary>
            public static bool IsArray(object o)
            {
                if (o == null) return false;
                else if (o.GetType().IsArray) return true;
                return false;
            }
            /// <summary>
            /// Matches only objects whose generic definition is List&lt;&gt; itself: new
            /// List&lt;int&gt;() passes, while ObservableCollection&lt;int&gt; or DList&lt;int&gt;
            /// fails because their definitions are different types.
            /// </summary>
            public static bool IsList(object o)
            {
                if (o == null)
                    return false;
                else
                    return o is IList && o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>));
            }

            /// <summary>
            /// Same test for Dictionary&lt;,&gt;: only a Dictionary&lt;TKey, TValue&gt; instance
            /// passes, and ObservableDictionary or DDic instances fail.
            /// </summary>
            public static bool IsDictionary(object o)
            {
                if (o == null)
                    return false;
                else
                    return o is IDictionary && o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(Dictionary<,>));
            }

            /// <summary>
            /// Compares the exact open generic definition, so DList&lt;string&gt; passes, but a
            /// non-generic subclass such as class Names : ObservableCollection&lt;string&gt; fails
            /// because its own type is not generic.
            /// </summary>
            public static bool IsObservable(object o)
            {
                if (o == null)
                    return false;
                else
                {
                    bool b = o.GetType().IsGenericType && (
                    o.GetType().GetGenericTypeDefinition() == typeof(ObservableCollection<>) ||
                    o.GetType().GetGenericTypeDefinition() == typeof(DList<>)
                    || o.GetType().GetGenericTypeDefinition() == typeof(DDic<,>)
                    || o.GetType().GetGenericTypeDefinition() == typeof(ObservableDictionary<,>));
                    return b;
                }
            }

            /// <summary>
            /// Storage column kind chosen for a value: INTEGER goes to the Int columns (bool as 1
            /// or 0), REAL to the Double columns and TEXT to the String columns, as toJson,
            /// WriteDataToDB and ReadDataFromDB use it.
            /// </summary>
            internal enum DBDataTypeEnum
            {
                TEXT,
                INTEGER,
                REAL
            }



            /// <summary>
            /// Database kind passed to DataProtectInit; InitSystemDP opens the system database as
            /// SqLite.
            /// </summary>
            public enum DataBaseTypeEnum
            {
                SqLite = 0,
                mySql = 1
            }

            public enum RefreshModeEnum
            {
                DataChanged = 0,
                TimeInterval = 1

            }

            public enum RecoveryModeEnum
            {
                OnceTime = 0,
                EveryTime = 1
            }

            /// <summary>
            /// Names which refresh buffer currently receives queued structs; the DP thread drains
            /// the other one.
            /// </summary>
            internal enum UsingDPListRefreshBuffer
            {
                Buffer1,
                Buffer2
            }
            #endregion


            /// <summary>
            /// Database assets registered with data protection, paired with the lockSqLiteAssetList
            /// lock object.
            /// </summary>
            internal static List<SqlAssetInterface> SqLiteAssetList = new List<SqlAssetInterface>();
            private static readonly object lockSqLiteAssetList = new object();
            /// <summary>
            /// Every registered struct, one per protected property or collection; every enumeration
            /// of it in this class happens under lockDPList.
            /// </summary>
            internal static List<DPStruct> DPList = new List<DPStruct>();
            private static readonly object lockDPList = new object();
            public static bool RunFlag = false;

            /// <summary>
            /// Double buffer of structs waiting to be written: change events append to the buffer
            /// currentBuffer names, each under its own lock, while the DP thread swaps and drains.
            /// </summary>
            internal static List<DPStruct> DPListRefreshBuffer1 = new List<DPStruct>();
            internal static List<DPStruct> DPListRefreshBuffer2 = new List<DPStruct>();
            internal static readonly object lockDPListRefreshBuffer1 = new object();
            internal static readonly object lockDPListRefreshBuffer2 = new object();
            /// <summary>
            /// Starts at Buffer1, so the first events land in DPListRefreshBuffer1.
            /// </summary>
            internal static UsingDPListRefreshBuffer currentBuffer = UsingDPListRefreshBuffer.Buffer1;
            /// <summary>
            /// True while no restore is in progress, and it starts true so flushing can begin at
            /// once. ReadDataFromDB clears it, and DPProcessFunc sets it back once
            /// ReadDataFinishedDelay (in ms) has counted down to zero.
            /// </summary>
            internal static bool ReadDataFinished = true;
            internal static int ReadDataFinishedDelay = 0;

            /// <summary>
            /// ObservableCollection subclass with no added members; IsObservable names its generic
            /// definition explicitly because it compares definitions exactly.
            /// </summary>
            public class DList<T> : ObservableCollection<T>
            {
                public DList() : base()
                {

                }
            }

            /// <summary>
            /// ObservableDictionary subclass with no added members, listed in IsObservable for the
            /// same reason as DList.
            /// </summary>
            public class DDic<TKey, TValue> : ObservableDictionary<TKey, TValue>
            {
                public DDic() : base()
                {

                }
            }


            /// <summary>
            /// Returns false while a restore is settling, that is until the DP thread has counted
            /// about 500 ms past the last value ReadDataFromDB applied.
            /// </summary>
            public static bool GetReadDataFinishedStatus()
            {
                return ReadDataFinished;
            }

            /// <summary>
            /// Value types get a new zeroed instance (0 for int, false for bool), and reference
            /// types get null. ReadDataFromDB uses it to pad a list up to a restored index.
            /// </summary>
            internal static object GetDefaultValue(Type t)
            {
                if (t.IsValueType)
                    return Activator.CreateInstance(t);

                return null;
            }

            //返回值表示是否需要重新保存数据
            internal static bool ReadDataFromDB(DPStruct dp, Dictionary<string, object> item)
            {
                // item is one stored row keyed by column name, and its ValueTypeName picks the
                // path: "OC" rows hold one collection element applied to OcObj, and other rows
                // hold a simple value set through ObjPropertyInfo. Returns false for an empty row,
                // an empty index or text column, or a failed list conversion, and true otherwise,
                // even when the assignment failed and was only traced.
                PropertyInfo propertyInfoTmp = dp.ObjPropertyInfo;
                if (item == null || item.Count == 0) return false;
                string avlueTypeNameString = item["ValueTypeName"].ToString();
                if (avlueTypeNameString == "OC")
                {
                    if (dp.OcType == DPStruct.OCTypeEnum.List)
                    {
                        // A list is restored only when the property type has exactly one generic
                        // argument, the element type.
                        var itemType = dp.PropertyType.GetGenericArguments();//泛型类型
                        if (itemType.Length == 1)
                        {
                            Type preType = itemType[0];
                            object retObj = null;
                            try
                            {
                                // For lists the element's position is stored as text in
                                // DicListKeyStringValue; an empty position leaves nothing to
                                // restore.
                                string indexString = item["DicListKeyStringValue"].ToString();
                                if (indexString == "") return false;
                                int index = Convert.ToInt32(indexString);
                                // Elements implementing DPInterface are stored by GUID in
                                // SecondValueInt and resolved to the live object; an unknown GUID
                                // leaves retObj null, and null is still written at the index.
                                if (preType.GetInterfaces().Contains(typeof(DPInterface)) || preType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(DPInterface)))
                                {
                                    long guid = Convert.ToInt64(item["SecondValueInt"].ToString());
                                    object foundObj = GetObjFromGUID(guid);
                                    if (foundObj != null)
                                    {
                                        retObj = foundObj;
                                    }
                                }
                                else
                                {
                                    // Other elements are read from the SecondValue column that
                                    // matches DicListValTypeEnum.
                                    if (dp.DicListValTypeEnum == DBDataTypeEnum.TEXT)
                                    {
                                        string ss = item["SecondValueString"].ToString();
                                        if (ss == null || ss == "") return false;
                                        retObj = CoreHelper.fromString(item["SecondValueString"].ToString(), dp.ValuePropertyInfo, null);
                                    }
                                    else if (dp.DicListValTypeEnum == DBDataTypeEnum.REAL)
                                    {
                                        retObj = Convert.ChangeType(item["SecondValueDouble"], dp.ValuePropertyInfo);
                                    }
                                    else if (dp.DicListValTypeEnum == DBDataTypeEnum.INTEGER)
                                    {
                                        retObj = Convert.ChangeType(item["SecondValueInt"], dp.ValuePropertyInfo);
                                    }
                                }
                                // Clearing ReadDataFinished with a 500 ms delay holds back the DP
                                // thread's flush while rows are restored, and detaching the
                                // collection handler keeps this write from raising the struct's
                                // own handler.
                                try
                                {
                                    ReadDataFinished = false;
                                    ReadDataFinishedDelay = 500;
                                    dp.EventCollectionChangedInfo?.RemoveEventHandler(dp.OcObj, dp.DelegateEntityCollectionChanged);
                                    try
                                    {
                                        IList list = dp.OcObj as IList;
                                        // Example: with list [a, b] and index 4, Count 2 is too
                                        // small, so three defaults are added until Count is 5 and
                                        // index 4 is the last slot, then list[4] = retObj. Index 1
                                        // instead replaces b directly.
                                        if (index < list.Count)//替换或插入元素
                                            list[index] = retObj;
                                        else
                                        {
                                            while (index != list.Count - 1)
                                            {
                                                list.Add(GetDefaultValue(preType));
                                            }
                                            list[index] = retObj;
                                        }
                                    }
                                    catch
                                    {
                                        // A type mismatch in the assignment is traced and skipped;
                                        // the handler is still attached again below.
                                        trace($"{dp.ObjTypeName}-Key:{dp.KeyPropertyValue}-数据恢复失败，类型不匹配或数据结构发生变化！请删除数据库重新建立。", 0);
                                    }
                                    dp.EventCollectionChangedInfo?.AddEventHandler(dp.OcObj, dp.DelegateEntityCollectionChanged);
                                }
                                catch
                                {
                                    // Attaches the handler again if anything above throws outside
                                    // the inner catch, so the collection keeps reporting changes.
                                    dp.EventCollectionChangedInfo?.AddEventHandler(dp.OcObj, dp.DelegateEntityCollectionChanged);
                                }
                            }
                            catch
                            {
                                // Parse or conversion failures, for example a non-numeric index,
                                // return false without touching the list.
                                return false;
                            }
                        }
                    }
                    else if (dp.OcType == DPStruct.OCTypeEnum.Dictionary)
                    {
                        // Dictionaries need exactly two generic arguments, the key and value
                        // types.
                        var itemType = dp.PropertyType.GetGenericArguments();//泛型类型
                        if (itemType.Length == 2)
                        {
                            Type preType = itemType[0];
                            Type valueType = itemType[1];
                            object retObjKey = null;
                            object retObjValue = null;
                            // Keys implementing DPInterface are stored by GUID in
                            // DicListKeyIntValue; an unknown GUID leaves the key null.
                            if (preType.GetInterfaces().Contains(typeof(DPInterface)) || preType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(DPInterface)))
                            {
                                string tstring = item["DicListKeyIntValue"].ToString();
                                if (tstring == null || tstring == "") return false;
                                long guid = Convert.ToInt64(item["DicListKeyIntValue"].ToString());
                                object foundObj = GetObjFromGUID(guid);
                                if (foundObj != null)
                                {
                                    retObjKey = foundObj;
                                }
                                else
                                {
                                }
                            }
                            else
                            {
                                // Plain keys come from the DicListKey column that matches
                                // DicListKeyValTypeEnum.
                                if (dp.DicListKeyValTypeEnum == DBDataTypeEnum.TEXT)
                                {
                                    string ss = item["DicListKeyStringValue"].ToString();
                                    if (ss == null || ss == "") return false;
                                    retObjKey = CoreHelper.fromString(item["DicListKeyStringValue"].ToString(), dp.KeyPropertyInfo, null);
                                }
                                else if (dp.DicListKeyValTypeEnum == DBDataTypeEnum.REAL)
                                {
                                    retObjKey = Convert.ChangeType(item["DicListKeyDoubleValue"], dp.KeyPropertyInfo);
                                }
                                else if (dp.DicListKeyValTypeEnum == DBDataTypeEnum.INTEGER)
                                {
                                    retObjKey = Convert.ChangeType(item["DicListKeyIntValue"], dp.KeyPropertyInfo);
                                }
                            }
                            // Values are resolved the same way from the SecondValue columns, with
                            // DPInterface values found by the GUID in SecondValueInt.
                            if (valueType.GetInterfaces().Contains(typeof(DPInterface)) || valueType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(DPInterface)))
                            {
                                long guid = Convert.ToInt64(item["SecondValueInt"].ToString());
                                object foundObj = GetObjFromGUID(guid);
                                if (foundObj != null)
                                {
                                    retObjValue = foundObj;
                                }
                                else
                                {
                                }
                            }
                            else
                            {
                                if (dp.DicListValTypeEnum == DBDataTypeEnum.TEXT)
                                {
                                    string ss = item["SecondValueString"].ToString();
                                    if (ss == null || ss == "") return false;
                                    retObjValue = CoreHelper.fromString(item["SecondValueString"].ToString(), dp.ValuePropertyInfo, null);
                                }
                                else if (dp.DicListValTypeEnum == DBDataTypeEnum.REAL)
                                {
                                    retObjValue = Convert.ChangeType(item["SecondValueDouble"], dp.ValuePropertyInfo);
                                }
                                else if (dp.DicListValTypeEnum == DBDataTypeEnum.INTEGER)
                                {
                                    retObjValue = Convert.ChangeType(item["SecondValueInt"], dp.ValuePropertyInfo);
                                }
                            }
                            try
                            {
                                ReadDataFinished = false;
                                ReadDataFinishedDelay = 500;
                                dp.EventCollectionChangedInfo?.RemoveEventHandler(dp.OcObj, dp.DelegateEntityCollectionChanged);
                                try
                                {
                                    IDictionary dic = dp.OcObj as IDictionary;
                                    // With Dictionary<,> a key that is already present makes Add
                                    // throw; the catch below traces it and the method still
                                    // returns true.
                                    dic.Add(retObjKey, retObjValue);

                                }
                                catch
                                {
                                    trace($"{dp.ObjTypeName}-Key:{dp.KeyPropertyValue}-数据恢复失败，类型不匹配或数据结构发生变化！请删除数据库重新建立。", 0);
                                }
                                dp.EventCollectionChangedInfo?.AddEventHandler(dp.OcObj, dp.DelegateEntityCollectionChanged);
                            }
                            catch
                            {
                                dp.EventCollectionChangedInfo?.AddEventHandler(dp.OcObj, dp.DelegateEntityCollectionChanged);
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    // Simple values come from ValueString, ValueDouble or ValueInt as ValTypeEnum
                    // chooses; a null result skips the assignment but still returns true.
                    object _value = null;
                    if (dp.ValTypeEnum == DBDataTypeEnum.TEXT)
                    {
                        string ss = item["ValueString"].ToString();
                        if (ss == null || ss == "") return false;
                        _value = CoreHelper.fromString(item["ValueString"].ToString(), propertyInfoTmp);
                    }
                    else if (dp.ValTypeEnum == DBDataTypeEnum.REAL)
                    {
                        _value = Convert.ChangeType(item["ValueDouble"], dp.PropertyType);
                    }
                    else if (dp.ValTypeEnum == DBDataTypeEnum.INTEGER)
                    {
                        _value = Convert.ChangeType(item["ValueInt"], dp.PropertyType);
                    }

                    if (_value != null)
                    {
                        ReadDataFinished = false;
                        ReadDataFinishedDelay = 500;
                        // The assignment is passed to ThreadInvoker.Instance.RunByUiThread. The
                        // flags are set again inside so the 500 ms wait counts from when it
                        // actually runs, and the property handler is detached around SetValue so
                        // it does not fire for the restored value.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            ReadDataFinished = false;
                            ReadDataFinishedDelay = 500;
                            dp.EventInfo?.RemoveEventHandler(dp.Obj, dp.DelegateEntity);
                            try
                            {
                                propertyInfoTmp.SetValue(dp.Obj, _value);
                            }
                            catch
                            {
                                trace($"{dp.ObjTypeName}-Key:{dp.KeyPropertyValue}-数据恢复失败，类型不匹配或数据结构发生变化！请删除数据库重新建立。", 0);
                            }
                            dp.EventInfo?.AddEventHandler(dp.Obj, dp.DelegateEntity);
                        });
                    }
                    return true;
                }
            }

            /// <summary>
            /// Splits one value into the three column forms. Only the output matching typeString is
            /// filled, and the others keep 0, 0 and "". Integer types go through Convert.ToInt64,
            /// so only a ulong beyond the long range throws OverflowException.
            /// </summary>
            internal static void toJson(Type ptype, DBDataTypeEnum typeString, object val,
                out long valueInt, out double valueDouble, out string valueString)
            {
                valueInt = 0;
                valueDouble = 0;
                valueString = "";
                if (typeString == DBDataTypeEnum.INTEGER)
                {
                    // Types under INTEGER that match neither branch, such as sbyte or char, leave
                    // valueInt at 0.
                    if (ptype == typeof(int) || ptype == typeof(long) || ptype == typeof(ulong) || ptype == typeof(short) || ptype == typeof(byte) || ptype == typeof(uint) || ptype == typeof(ushort))
                    {
                        valueInt = Convert.ToInt64(val);
                    }
                    else if (ptype == typeof(bool))
                    {
                        var a = (bool)val;
                        if (a)
                            valueInt = 1;
                        else
                            valueInt = 0;
                    }
                }
                else if (typeString == DBDataTypeEnum.REAL)
                {
                    // float and decimal are converted to double, so a decimal such as 0.1m is
                    // stored as the nearest double.
                    if (ptype == typeof(double) || ptype == typeof(float) || ptype == typeof(decimal))
                    {
                        valueDouble = Convert.ToDouble(val);
                    }
                }
                else if (typeString == DBDataTypeEnum.TEXT)
                {
                    valueString = SqlHelper.ConvertPropertyValueToDBValue(ptype, val);
                }
            }

            /// <summary>
            /// Loads the object's current state into the struct as pending data without writing it.
            /// Collections get one Add record per element numbered from 0, and simple properties
            /// copy ObjFirstValue into ValueTmp. Existing records are not cleared first. Returns
            /// early for a null dp, an unregistered database or a null ObjFirstValue.
            /// </summary>
            internal static void RefreshDataToDP(DPStruct dp)
            {
                if (dp == null) return;
                SqlAssetInterface sqLiteAsset = GetSqLiteAssetFromDbName(dp.DbName);
                if (sqLiteAsset == null) return;
                if (dp.ObjFirstValue == null) return;
                if (dp.IsOC)
                {
                    if (dp.OcType == DPStruct.OCTypeEnum.List)
                    {
                        IList list = dp.ObjFirstValue as IList;
                        int i = 0;
                        foreach (var obj in list)
                        {
                            dp.OCOperateRecordAdd(i.ToString(), DPStruct.OCOperateRecordEnum.Add, dp.OcType, obj);
                            i++;
                        }
                    }
                    else if (dp.OcType == DPStruct.OCTypeEnum.Dictionary)
                    {
                        IDictionary dic = dp.ObjFirstValue as IDictionary;
                        int i = 0;
                        // Enumerating through the non-generic IDictionary interface yields boxed
                        // entries, so for a Dictionary<,> each obj is a DictionaryEntry holding
                        // key and value; i only numbers the records.
                        foreach (var obj in dic)
                        {
                            dp.OCOperateRecordAdd(i.ToString(), DPStruct.OCOperateRecordEnum.Add, dp.OcType, obj);
                            i++;
                        }
                    }
                }
                else
                    dp.ValueTmp = dp.ObjFirstValue;

            }

            /// <summary>
            /// Sends a struct's pending data to its database under the table name "dp". Collections
            /// replay their operation records and then drop them, while simple properties copy
            /// ValueTmp into the field that ValTypeEnum chooses and upsert one row.
            /// </summary>
            internal static void WriteDataToDB(DPStruct dp)
            {
                if (dp == null) return;
                SqlAssetInterface sqLiteAsset = GetSqLiteAssetFromDbName(dp.DbName);
                if (sqLiteAsset == null) return;
                if (dp.IsOC)
                {
                    // Records are replayed in the order they were added, so a Reset from
                    // OnCollectionChanged clears the stored elements before the Add records after
                    // it insert them again. Add and Replace share the same insert-or-update call.
                    dp.OCOperateRecordForEach(record => {
                        if (record.Operate == DPStruct.OCOperateRecordEnum.Add)
                        {
                            sqLiteAsset.InsertOrUpdateTableOC("dp", dp, record);
                        }
                        else if (record.Operate == DPStruct.OCOperateRecordEnum.Remove)
                        {
                            sqLiteAsset.RemoveOC("dp", dp, record);
                        }
                        else if (record.Operate == DPStruct.OCOperateRecordEnum.Replace)
                        {
                            sqLiteAsset.InsertOrUpdateTableOC("dp", dp, record);
                        }
                        else if (record.Operate == DPStruct.OCOperateRecordEnum.Reset)
                        {
                            sqLiteAsset.ClearOC("dp", dp, record);
                        }
                    });
                    // Clearing afterwards means the next write sends only later changes; if a call
                    // above throws, this line is skipped and the records stay on the struct.
                    dp.OCOperateRecordClear();
                }
                else//简单类型
                {
                    Type ptype = dp.PropertyType;//参数类型
                    DBDataTypeEnum typeString = dp.ValTypeEnum;
                    object val = dp.ValueTmp;
                    if (typeString == DBDataTypeEnum.INTEGER)
                    {
                        // A null ValueTmp leaves ValueInt at its previous value, while a null bool
                        // is stored as 0; types other than the listed ones and bool leave ValueInt
                        // unchanged.
                        if (ptype == typeof(int) || ptype == typeof(long) || ptype == typeof(ulong) || ptype == typeof(short) || ptype == typeof(byte) || ptype == typeof(uint) || ptype == typeof(ushort))
                        {
                            if (val != null)
                                dp.ValueInt = Convert.ToInt64(val);
                        }
                        else if (ptype == typeof(bool))
                        {
                            if (val != null)
                            {
                                var a = (bool)val;
                                if (a)
                                    dp.ValueInt = 1;
                                else
                                    dp.ValueInt = 0;
                            }
                            else
                                dp.ValueInt = 0;


                        }
                    }
                    else if (typeString == DBDataTypeEnum.REAL)
                    {
                        // A null ValueTmp, or a REAL type other than double, float or decimal,
                        // leaves ValueDouble unchanged.
                        if (ptype == typeof(double) || ptype == typeof(float) || ptype == typeof(decimal))
                        {
                            if (val != null)
                            {
                                dp.ValueDouble = Convert.ToDouble(val);
                            }
                        }
                    }
                    else if (typeString == DBDataTypeEnum.TEXT)
                    {
                        dp.ValueString = SqlHelper.ConvertPropertyValueToDBValue(ptype, val);
                    }
                    // Only the field for the chosen kind was updated; InsertOrUpdateTable2
                    // receives the whole struct.
                    sqLiteAsset.InsertOrUpdateTable2("dp", dp);
                }
            }

            /// <summary>
            /// Opens the "system" database once, and only after a project is open: it initialises
            /// data protection, records the current values of its structs, then writes them.
            /// initSystemDP is set before the work, so later loop passes skip it.
            /// </summary>
            public void InitSystemDP()
            {
                if (DataModel.model.IsOpenedProject && initSystemDP == false)
                {
                    recordTime = DateTime.Now;
                    initSystemDP = true;
                    DataProtectInit("system", DataBaseTypeEnum.SqLite, "", "", "", "");
                    double msAfterInit;
                    double msAfterRefresh;
                    double msAfterSave;
                    // Elapsed times are measured from recordTime after each stage, and Duration
                    // makes each span non-negative even if the clock moves back.
                    DateTime newtime = DateTime.Now;
                    TimeSpan ts = newtime.Subtract(recordTime);
                    ts = ts.Duration();
                    msAfterInit = ts.TotalMilliseconds;
                    RefreshAllData("system");
                    newtime = DateTime.Now;
                    ts = newtime.Subtract(recordTime);
                    ts = ts.Duration();
                    msAfterRefresh = ts.TotalMilliseconds;
                    SaveAllData("system");
                    newtime = DateTime.Now;
                    ts = newtime.Subtract(recordTime);
                    ts = ts.Duration();
                    msAfterSave = ts.TotalMilliseconds;
                }
            }

            /// <summary>
            /// Loop that only polls InitSystemDP every 10 ms and never returns; it does not flush
            /// any buffer.
            /// </summary>
            internal void DPSystemProcessFunc()
            {
                while (true)
                {
                    InitSystemDP();
                    Thread.Sleep(10);
                }


            }

            /// <summary>
            /// The DP thread: every 10 ms it opens the system database once a project is open,
            /// ends a restore 500 ms after its last read (ReadDataFinishedDelay, in ms), and every
            /// 500 ms outside a restore swaps the refresh buffers and writes what the change events
            /// queued in the old one.
            /// </summary>
            private void DPProcessFunc()
            {
                while (true)
                {
                    InitSystemDP();
                    // Each pass counts 10 ms for its Sleep, so 500 ms means 50 passes; work time
                    // and Sleep overshoot make the real interval longer.
                    if (!ReadDataFinished)
                    {
                        ReadDataFinishedDelay -= 10;
                        if (ReadDataFinishedDelay <= 0) ReadDataFinished = true;
                    }
                    Delay_500msCnt += 10;
                    // The flush waits while a restore is running, and Delay_500msCnt keeps rising
                    // meanwhile, so the first pass after ReadDataFinished turns true flushes at
                    // once.
                    if (Delay_500msCnt >= 500 && ReadDataFinished)
                    {
                        Delay_500msCnt = 0;
                        List<DPStruct> queued;
                        // currentBuffer is flipped before the old buffer is drained so new events
                        // go to the other list. The old buffer's lock is still taken because an
                        // event that read currentBuffer just before the flip may still be adding;
                        // anything it adds after the copy is drained on the following swap back.
                        if (currentBuffer == UsingDPListRefreshBuffer.Buffer1)
                        {
                            currentBuffer = UsingDPListRefreshBuffer.Buffer2;
                            lock (lockDPListRefreshBuffer1) { queued = DPListRefreshBuffer1.ToList(); DPListRefreshBuffer1.Clear(); }
                        }
                        else
                        {
                            currentBuffer = UsingDPListRefreshBuffer.Buffer1;
                            lock (lockDPListRefreshBuffer2) { queued = DPListRefreshBuffer2.ToList(); DPListRefreshBuffer2.Clear(); }
                        }
                        // Writing under lockDPList keeps CloseDataProtect from removing structs
                        // mid-write. Distinct drops repeated entries, and a failing write is
                        // traced without stopping the others.
                        lock (lockDPList)
                        {
                            foreach (var dp in queued.Distinct())
                            {
                                try { WriteDataToDB(dp); }
                                catch (Exception ex) { trace(ex.Message); }
                            }
                        }
                    }
                    Thread.Sleep(10);
                }
            }

            /// <summary>
            /// Unregisters every struct of dbName. Each struct's handler in EventInfo is detached
            /// from Obj where both Obj and DelegateEntity exist, and all matches are removed from
            /// DPList. Matches are collected first because removing from a List&lt;T&gt; while
            /// enumerating it throws InvalidOperationException.
            /// </summary>
            public static void CloseDataProtect(string dbName)
            {
                lock (lockDPList)
                {

                    List<DPStruct> tobeRemove = new List<DPStruct>();
                    foreach (var dpitem in DPList)
                    {
                        if (dpitem.DbName != dbName) continue;
                        tobeRemove.Add(dpitem);
                        if (dpitem.Obj == null) continue;
                        if (dpitem.DelegateEntity == null) continue;
                        var f = dpitem.Obj;
                        // A failure to detach is ignored so the remaining structs are still
                        // processed and removed.
                        try { dpitem.EventInfo?.RemoveEventHandler(f, dpitem.DelegateEntity); }
                        catch { }
                    }
                    foreach (var item in tobeRemove)
                    {
                        DPList.Remove(item);
                    }
                }
            }

        }
    }
}
