/*
 * Attaches named, typed values to arbitrary objects by keeping them in the shared propertyDic,
 * keyed by the object itself, with one list of PropertyDataInfo entries per object. PropertyCreat
 * both adds and updates: it takes propertyDicLock, finds or creates the object's list, then either
 * appends a new entry or overwrites the value of the entry with the same name. An existing name
 * can only be rewritten with its original PropertyTypeEnum, and OBJECT values may be stored as a
 * JSON deep copy instead of a shared reference.
 */
namespace BradeZo.PublicAPI
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public static partial class Tools
    {

        /// <summary>
        /// 对象扩展属性工具类
        /// </summary>
        public partial class AdditionSenderProperty
        {
            /// <summary>
            /// 给某个对象创建属性
            /// </summary>
            /// <param name="sender">进行扩展的对象本身</param>
            /// <param name="propertyName">属性名称，该名称在相同对象下不可重复</param>
            /// <param name="propertyValue">属性存储的值</param>
            /// <param name="dataType">属性值的类型</param>
            /// <param name="deepCopy">如果属性类型为object，那么可以选择是否深拷贝，使用深拷贝要保证该类型可被序列化</param>
            public static bool PropertyCreat(object sender, string propertyName, object propertyValue, PropertyTypeEnum dataType = PropertyTypeEnum.OBJECT, bool deepCopy = false)
            {
                // A null sender cannot be a dictionary key, so it is refused with false before the
                // lock is taken.
                if (sender == null) return false;
                // The lookup, the search and the append must all happen under one lock. Otherwise
                // two callers could both miss the same name and add duplicate entries.
                lock (propertyDicLock)
                {
                    // There are three paths: a key with a list, a key with a null list, and no
                    // key. The last two create a fresh list holding only the new entry.
                    if (propertyDic.ContainsKey(sender))
                    {
                        // A key may be present with a null list. That case is handled in the else
                        // branch below by replacing it with a new list.
                        if (propertyDic[sender] != null)
                        {
                            //查询对象属性 
                            int iPos = -1;
                            // This is a linear search by exact, case-sensitive name. For a list
                            // [A, B] and name "B", it stops at i = 1, so iPos = 1.
                            for (int i = 0; i < propertyDic[sender].Count; i++)
                            {
                                if (propertyName == propertyDic[sender][i].PropertyName)
                                {
                                    iPos = i;
                                    break;
                                }
                            }
                            // When no entry has the name, the new entry keeps dataType and
                            // deepCopy as given.
                            if (iPos == -1)//如果此扩展属性不存在，直接添加属性信息
                            {
                                PropertyDataInfo info = new PropertyDataInfo();
                                info.PropertyName = propertyName;
                                info.PropertyType = dataType;
                                info.DeepCopyFlag = deepCopy;
                                // Only OBJECT values can be deep-copied; every other type stores
                                // the value as passed, and deepCopy is just recorded.
                                if (dataType == PropertyTypeEnum.OBJECT)
                                {
                                    if (deepCopy)//使用深拷贝
                                    {
                                        // The copy round-trips through JSON as the value's own
                                        // type. The value must be serializable, or this throws
                                        // inside the lock and nothing is stored.
                                        info.PropertyValue = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(propertyValue), propertyValue?.GetType());//创建深拷贝属性值
                                    }
                                    else//不使用深拷贝
                                    {
                                        info.PropertyValue = propertyValue;
                                    }
                                }
                                else info.PropertyValue = propertyValue;
                                // Appending keeps names unique per sender, because a match found
                                // above never reaches this line.
                                propertyDic[sender].Add(info);
                            }
                            else
                            {
                                //属性信息类型和将要添加的属性的类型不同，返回false
                                if (propertyDic[sender][iPos].PropertyType != dataType) return false;
                                else
                                {
                                    // Updating changes only PropertyValue. The name, type and
                                    // DeepCopyFlag recorded when the entry was created stay as
                                    // they were, while this call's deepCopy still chooses how the
                                    // new value is copied.
                                    if (dataType == PropertyTypeEnum.OBJECT)
                                    {
                                        if (deepCopy)//使用深拷贝
                                        {
                                            // The value is copied as in the create path, so the
                                            // same serializability requirement applies.
                                            propertyDic[sender][iPos].PropertyValue = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(propertyValue), propertyValue?.GetType());//创建深拷贝属性值
                                        }
                                        else//不使用深拷贝
                                        {
                                            // Without deep copy, the entry shares the caller's
                                            // reference, so later changes to that object show
                                            // through the property.
                                            propertyDic[sender][iPos].PropertyValue = propertyValue;
                                        }
                                    }
                                    else
                                    {
                                        // Non-OBJECT types are stored as passed.
                                        propertyDic[sender][iPos].PropertyValue = propertyValue;
                                    }
                                }
                            }
                        }
                        else//如果对象的扩展属性为null初始化
                        {
                            PropertyDataInfo info = new PropertyDataInfo();
                            info.PropertyName = propertyName;
                            info.PropertyType = dataType;
                            info.DeepCopyFlag = deepCopy;
                            if (dataType == PropertyTypeEnum.OBJECT)
                            {
                                if (deepCopy)//使用深拷贝
                                {
                                    info.PropertyValue = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(propertyValue), propertyValue?.GetType());//创建深拷贝属性值
                                }
                                else//不使用深拷贝
                                {
                                    info.PropertyValue = propertyValue;
                                }
                            }
                            else info.PropertyValue = propertyValue;
                            // The null list is replaced in place under the existing key rather
                            // than added again, since Add would throw for a key that is already
                            // present.
                            propertyDic[sender] = new List<PropertyDataInfo>();
                            propertyDic[sender].Add(info);
                        }
                    }
                    else
                    {
                        // This sender has never had a property, so it gets its first entry.
                        PropertyDataInfo info = new PropertyDataInfo();
                        info.PropertyName = propertyName;
                        info.PropertyType = dataType;
                        info.DeepCopyFlag = deepCopy;
                        if (dataType == PropertyTypeEnum.OBJECT)
                        {
                            if (deepCopy)//使用深拷贝
                            {
                                info.PropertyValue = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(propertyValue), propertyValue?.GetType());//创建深拷贝属性值
                            }
                            else//不使用深拷贝
                            {
                                info.PropertyValue = propertyValue;
                            }
                        }
                        else info.PropertyValue = propertyValue;
                        List<PropertyDataInfo> dataList = new List<PropertyDataInfo>();
                        dataList.Add(info);
                        // Add is safe here because ContainsKey above was false and the lock is
                        // still held.
                        propertyDic.Add(sender, dataList);
                    }
                }
                // True means a value was added or overwritten; the only false results are a null
                // sender or a type mismatch.
                return true;
            }
        }
    }
}
