/*
 * Keeps extra named values attached to arbitrary objects in one static dictionary, shared by every
 * AdditionSenderProperty instance, and reads and writes them through a two-key indexer. Each
 * sender maps to a list of PropertyDataInfo entries, and both accessors reach that dictionary only
 * under propertyDicLock. A read finds an entry by name and converts its stored value according to
 * its PropertyType. A write converts the incoming value the same way before storing it, and can
 * deep copy objects through a JSON round trip. The indexer only reads and updates entries already
 * in the dictionary and never adds a sender or a name.
 */
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualBasic;
using MySqlX.XDevAPI.Relational;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection.Metadata;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace BradeZo.PublicAPI
{
    public static partial class Tools
    {
        

        /// <summary>
        /// 추가 속성대입및 가져오기를 위한 정의
        /// </summary>
        public partial class AdditionSenderProperty
        {
            
            /// <summary>
            /// One named value held for a sender; PropertyType decides how the indexer converts the
            /// value on each read and write, and DeepCopyFlag is consulted only for OBJECT entries.
            /// </summary>
            public class PropertyDataInfo
            {
                /// <summary>
                /// 속성 이름
                /// </summary>
                public string PropertyName { get; set; }
                /// <summary>
                /// 속성 값
                /// </summary>
                public dynamic PropertyValue { get; set; }
                /// <summary>
                /// 객체 깊은 복사 여부
                /// </summary>
                public bool DeepCopyFlag { get; set; }
                /// <summary>
                /// 속성 종류
                /// </summary>
                public PropertyTypeEnum PropertyType { get; set; }
            }
            /// <summary>
            /// Both accessors lock this object, so one accessor never walks a sender's list while
            /// the other is assigning into it.
            /// </summary>
            private static readonly object propertyDicLock = new object();
            /// <summary>
            /// 어떤 객체에 추가적인 속성들을 지정하기 위한 딕션네리
            /// </summary>
            private static Dictionary<object, List<PropertyDataInfo>> propertyDic = new Dictionary<object, List<PropertyDataInfo>>();

            /// <summary>
            /// 객체에 지정된 추가 속성 값 가져오기 및 대입
            /// </summary>
            /// <param name="sender">호출 주체자</param>
            /// <param name="PropertyName">이름</param>
            /// <returns>반환된 프로퍼티</returns>
            public dynamic this[object sender, string PropertyName]
            {
                get
                {
                    // A null sender cannot be a Dictionary key, so a read for it returns null
                    // without taking the lock.
                    if (sender == null) return null;
                    else
                    {
                        lock (propertyDicLock)
                        {
                            // A sender with no list, an empty list or no entry by this name falls
                            // through to the final null, so null can mean absent as well as a
                            // stored null or a failed conversion.
                            if (propertyDic.ContainsKey(sender))
                            {
                                if (propertyDic[sender] != null && propertyDic[sender].Count > 0)
                                {
                                    foreach (PropertyDataInfo pr in propertyDic[sender])
                                    {
                                        // Names are compared with string ==, which is ordinal and
                                        // case-sensitive.
                                        if (pr.PropertyName == PropertyName)
                                        {
                                            try
                                            {
                                                // An entry whose PropertyType matches no case
                                                // produces no return, so the loop moves on to later
                                                // entries with the same name.
                                                switch (pr.PropertyType)
                                                {
                                                    case PropertyTypeEnum.BOOL:
                                                        return Convert.ToBoolean(pr.PropertyValue);
                                                    case PropertyTypeEnum.BYTE:
                                                        return Convert.ToByte(pr.PropertyValue);
                                                    case PropertyTypeEnum.SHORT:
                                                        return Convert.ToInt16(pr.PropertyValue);
                                                    case PropertyTypeEnum.INT:
                                                        return Convert.ToInt32(pr.PropertyValue);
                                                    case PropertyTypeEnum.LONG:
                                                        return Convert.ToInt64(pr.PropertyValue);
                                                    // FLOAT entries come back as double, not float; a
                                                    // stored 1.5f is returned as the double 1.5.
                                                    case PropertyTypeEnum.FLOAT:
                                                        return Convert.ToDouble(pr.PropertyValue);
                                                    case PropertyTypeEnum.DOUBLE:
                                                        return Convert.ToDouble(pr.PropertyValue);
                                                    case PropertyTypeEnum.STRING:
                                                        return Convert.ToString(pr.PropertyValue);
                                                    case PropertyTypeEnum.OBJECT:
                                                        return pr.PropertyValue;
                                                }
                                            }
                                            catch
                                            {
                                                // A value the conversion rejects, such as an INT
                                                // entry holding "abc", which raises FormatException,
                                                // is reported as null rather than as an exception.
                                                return null;
                                            }
                                        }

                                    }
                                }

                            }

                        }
                        return null;
                    }
                }
                set
                {
                    // Writes for a null sender are ignored.
                    if (sender != null)
                    {
                        lock (propertyDicLock)
                        {

                            // Only existing entries are updated; if the sender or the name is not
                            // already in the dictionary, the assignment is silently dropped.
                            if (propertyDic.ContainsKey(sender))
                            {
                                if (propertyDic[sender] != null && propertyDic[sender].Count > 0)
                                {
                                    foreach (PropertyDataInfo pr in propertyDic[sender])
                                    {
                                        if (pr.PropertyName == PropertyName)
                                        {
                                            // A conversion or copy that throws is swallowed and
                                            // the old value stays, because the assignment happens
                                            // only after the conversion succeeds; writing 300 to a
                                            // BYTE entry raises OverflowException and leaves the
                                            // stored byte unchanged.
                                            try
                                            {
                                                // The incoming value is converted to the entry's
                                                // declared type before it is stored, so an INT entry
                                                // assigned the string "42" stores the int 42, and a
                                                // later read returns 42.
                                                switch (pr.PropertyType)
                                                {
                                                    case PropertyTypeEnum.BOOL:
                                                        pr.PropertyValue = Convert.ToBoolean(value); break;
                                                    case PropertyTypeEnum.BYTE:
                                                        pr.PropertyValue = Convert.ToByte(value); break;
                                                    case PropertyTypeEnum.SHORT:
                                                        pr.PropertyValue = Convert.ToInt16(value); break;
                                                    case PropertyTypeEnum.INT:
                                                        pr.PropertyValue = Convert.ToInt32(value); break;
                                                    case PropertyTypeEnum.LONG:
                                                        pr.PropertyValue = Convert.ToInt64(value); break;
                                                    // FLOAT entries are stored as double, matching what
                                                    // the getter returns for them.
                                                    case PropertyTypeEnum.FLOAT:
                                                        pr.PropertyValue = Convert.ToDouble(value); break;
                                                    case PropertyTypeEnum.DOUBLE:
                                                        pr.PropertyValue = Convert.ToDouble(value); break;
                                                    case PropertyTypeEnum.STRING:
                                                        pr.PropertyValue = Convert.ToString(value); break;
                                                    case PropertyTypeEnum.OBJECT:
                                                        // With DeepCopyFlag set, the stored object is a copy
                                                        // made by serializing to JSON and reading it back,
                                                        // so later changes to the caller's object do not
                                                        // reach the stored one; the copy is made while the
                                                        // lock is held.
                                                        if (pr.DeepCopyFlag)
                                                        {
                                                            var temp = JsonConvert.SerializeObject(value);
                                                            // The copy is read back as the runtime type of the
                                                            // written value, so a deep-copied entry keeps the
                                                            // caller's class.
                                                            var obj = JsonConvert.DeserializeObject(temp, ((object)value)?.GetType());
                                                            pr.PropertyValue = obj;
                                                        }
                                                        else
                                                        {
                                                            // Without the flag the same reference is stored, so
                                                            // the caller and every later reader share one object
                                                            // and see each other's changes.
                                                            pr.PropertyValue = value;
                                                        }
                                                        break;
                                                }
                                            }
                                            catch
                                            {

                                            }
                                            // Stops after the first entry with this name, so
                                            // entries with the same name further down the list are
                                            // never written.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
