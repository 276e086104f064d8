/*
 * Reads custom attributes attached to enum members and maps enum values to and from descriptions,
 * indexes, symbols, parameter lists, child lists, image paths and integer bit masks. Forward
 * lookups take one enum value, find its field with GetField(value.ToString()) and read the first
 * matching attribute. Reverse lookups scan every public field of the enum type and return the
 * first member whose attribute or name matches. The int/string-list pair both use
 * GetDescriptionByName, so a mask turned into descriptions turns back into the same mask. There is
 * no cached or shared state: every call reflects again, and most misses return an empty value, a
 * default member or -1 rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Core
{
       /// <summary>
       /// 枚举扩展类
       /// </summary>
       public static class Enum_Untity
    {

            /// <summary>
            /// Generic helper for listing the members of an enum type as typed values.
            /// </summary>
            public static class EnumUtil
            {
                public static IEnumerable<T> GetValues<T>()
                {
                    // Enum.GetValues throws ArgumentException when T is not an enum, and returns
                    // the members sorted by their unsigned underlying values rather than by
                    // declaration order.
                    return Enum.GetValues(typeof(T)).Cast<T>();
                }
            }

            #region CustomAttributeClass

            /// <summary>
            /// 特性：创建描述属性类
            /// AttributeUsage 属性确定可以对其应用 Attribute 类的项的用法。
            /// AttributeTargets 指定可以应用属性的应用程序元素
            /// class / enum / Field
            /// </summary>
            [AttributeUsage(AttributeTargets.All)]
            public class DescriptionUserDefineAttribute : Attribute
            {
                /// <summary>
                /// 构造函数
                /// </summary>
                /// <param name="descriptionUserDefine">描述</param>
                public DescriptionUserDefineAttribute(string descriptionUserDefine)
                {
                    // Both properties take the same argument and are get-only, so for every
                    // instance they hold the same text; GetEnumFromDescription compares against
                    // both.
                    this.DescriptionUserDefineOrigin = descriptionUserDefine;
                    this.DescriptionUserDefine = descriptionUserDefine;
                }

                /// <summary>
                /// 原始描述，设置属性可读，但不能修改内容
                /// </summary>
                public string DescriptionUserDefineOrigin { get; }

                /// <summary>
                /// 设置属性可读，但不能修改内容
                /// </summary>
                public string DescriptionUserDefine { get; }
            }

            /// <summary>
            /// 特性：枚举下的参数类型和单位描述
            /// </summary>
            [AttributeUsage(AttributeTargets.Field)]
            public class ParaDescriptionAttribute : Attribute
            {
                /// <summary>
                /// 构造函数
                /// </summary>
                /// <param name="paraDescription">参数描述</param>
                public ParaDescriptionAttribute(string paraDescription)
                {
                    // The text may carry several entries separated by '|'; GetParaListByName
                    // splits it, while GetParaDescriptionByName returns it whole.
                    this.ParaDescription = paraDescription;
                }

                /// <summary>
                /// 设置属性可读，但不能修改内容
                /// </summary>
                public string ParaDescription { get; }
            }


            /// <summary>
            /// 特性：枚举下的参数类型
            /// </summary>
            [AttributeUsage(AttributeTargets.Field)]
            public class ChildrenAttribute : Attribute
            {
                /// <summary>
                /// 构造函数
                /// </summary>
                /// <param name="children">子元素</param>
                public ChildrenAttribute(string children)
                {
                    // A '|'-separated list such as "a|b|c", which GetChildrenAttributeByName
                    // splits into ["a","b","c"].
                    this.Children = children;
                }

                /// <summary>
                /// 设置属性可读，但不能修改内容
                /// </summary>
                public string Children { get; }
            }
        /// <summary>
        /// 特性：枚举下的标识
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class SymbolAttribute : Attribute
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="symbol">标识</param>
            public SymbolAttribute(string symbol)
            {
                // May hold several '|'-separated symbols: GetSymbolListByName splits them, whereas
                // GetSymbolByName and GetAllItemSymbolDictionary use the whole string as is.
                this.Symbol = symbol;
            }

            /// <summary>
            /// 设置属性可读，但不能修改内容
            /// </summary>
            public string Symbol { get; }
        }
        /// <summary>
        /// 特性：枚举下的标识
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class SymbolEnumAttribute : Attribute
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="symbol">标识</param>
            public SymbolEnumAttribute(int symbol)
            {
                // Para1 is the default property name read by GetEnumAttributeByName, so that
                // method can fetch this value without naming the property.
                this.Para1 = symbol;
            }

            /// <summary>
            /// 设置属性可读，但不能修改内容
            /// </summary>
            public int Para1 { get; }
        }
        /// <summary>
        /// 特性：鼠标提示
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class ToolTipAttribute : Attribute
        {

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="toolTip">提示</param>
            public ToolTipAttribute(string toolTip)
            {
                this.ToolTip = toolTip;
            }

            /// <summary>
            /// 设置属性可读，但不能修改内容
            /// </summary>
            public string ToolTip { get; }
        }
        /// <summary>
        /// Marks a member with an integer index, read by GetIndexByName, searched by
        /// GetEnumFromIndex and used as the "[n]" prefix in GetEnumFromIndexDescription.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class IndexAttribute : Attribute
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="index">下标</param>
            public IndexAttribute(int index)
            {
                this.Index = index;
            }

            /// <summary>
            /// 设置属性可读，但不能修改内容
            /// </summary>
            public int Index { get; }
            }
            /// <summary>
            /// Holds either an int range or a double range, depending on which constructor the
            /// attribute usage binds to.
            /// </summary>
            [AttributeUsage(AttributeTargets.Field)]
            public class RangeAttribute : Attribute
            {
                /// <summary>
                /// 构造函数
                /// </summary>
                /// <param name="min">最小值</param>
                /// <param name="max">最大值</param>
                public RangeAttribute(int min, int max)
                {
                    // Only the int pair is set here, so MinDouble and MaxDouble stay 0; [Range(1,
                    // 10)] binds to this overload because both arguments are int literals.
                    this.Min = min;
                    this.Max = max;
                }
            /// <summary>
            /// [Range(0.5, 2.5)] binds to this overload and leaves Min and Max at 0, so readers
            /// must know which pair the member was given.
            /// </summary>
            public RangeAttribute(double minDouble, double maxDouble)
            {
                this.MinDouble = minDouble;
                this.MaxDouble = maxDouble;
            }
                /// <summary>
                /// 设置属性可读，但不能修改内容
                /// </summary>
                public int Min { get; }
                /// <summary>
                /// 设置属性可读，但不能修改内容
                /// </summary>
                public int Max { get; }

            /// <summary>
            /// 设置属性可读，但不能修改内容
            /// </summary>
            public double MinDouble { get; }
            /// <summary>
            /// 设置属性可读，但不能修改内容
            /// </summary>
            public double MaxDouble { get; }
        }

            /// <summary>
            /// Stores an image path per member, returned by GetImageByName, which gives an empty
            /// string when the attribute is absent.
            /// </summary>
            [AttributeUsage(AttributeTargets.Field)]
            public class ImageAttribute : Attribute
            {
                /// <summary>
                /// 构造函数
                /// </summary>
                /// <param name="image">图片路径</param>
                public ImageAttribute(string image)
                {
                    this.Image = image;
                }

                /// <summary>
                /// 设置属性可读，但不能修改内容
                /// </summary>
                public string Image { get; }
            }

            #endregion CustomAttributeClass






            #region Int绑定List字符串


            /// <summary>
            /// Int绑定字符串List
            /// </summary>
            /// <param name="enumInt">enumInt</param>
            /// <typeparam name="T">enum</typeparam>
            /// <returns>返回字符串List</returns>
            public static List<string> ChangeEnumIntToStringList<T>(int enumInt)
            {
                // Collects the description of every member that shares at least one bit with
                // enumInt; with members A=1, B=2, C=4, the mask 5 yields the descriptions of A and
                // C in GetValues order.
                List<string> strList = new List<string>();
                Type type = typeof(T);
                // A non-enum T returns null here, unlike the reverse method below, which returns
                // 0.
                if (type.IsEnum)
                {
                    Array enumValueArray = Enum.GetValues(type);
                    foreach (var item in enumValueArray)
                    {
                        // A member whose value is 0 never passes this test, and a combined member
                        // such as AB=3 passes whenever either of its bits is set. The unboxing
                        // cast to int needs the enum's underlying type to be int.
                        if ((enumInt & (int)item) != 0 )
                        {
                            // GetDescriptionByName falls back to the member name, so members
                            // without a description still add their name.
                            strList.Add(item.GetDescriptionByName());
                        }
                    }
                    return strList;
                }
                return null;
            }

            /// <summary>
            /// 字符串List绑定Int
            /// </summary>
            /// <param name="strList">字符串List</param>
            /// <typeparam name="T">enum</typeparam>
            /// <returns>返回Int</returns>
            public static int ChangeStringListToEnumInt<T>(List<string> strList)
            {
                // Inverse of ChangeEnumIntToStringList: ORs together every member whose
                // description is in strList; for A=1, B=2, C=4, the list [descA, descC] gives 5.
                int enumInt = 0;
                Type type = typeof(T);
                if (type.IsEnum)
                {
                    Array enumValueArray = Enum.GetValues(type);
                    foreach (var item in enumValueArray)
                    {
                        string enumStr = item.GetDescriptionByName();
                        // Strings in the list that match no description are ignored, and
                        // duplicates have no extra effect because OR is idempotent.
                        if (strList.Contains(enumStr))
                        {
                            enumInt |= (int)item;
                        }
                    }
                    return enumInt;
                }
                return 0;
            }

            /// <summary>
            /// 按键去除重复项
            /// </summary>
            public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
            {
                // Keeps the first element seen for each key and drops later ones with an equal
                // key, in source order; ["ab","ac","b"] keyed by first letter gives ["ab","b"].
                HashSet<TKey> seenKeys = new HashSet<TKey>();
                // As an iterator this body only runs when the result is enumerated, so keys are
                // tracked per enumeration and a fresh HashSet is built each time.
                foreach (TSource element in source)
                {
                    if (seenKeys.Add(keySelector(element)))
                    {
                        yield return element;
                    }
                }
            }

            #endregion Int绑定List字符串

            #region 获取特性

            /// <summary>
            /// 通过下标枚举方法
            /// </summary>
            /// <typeparam name="T">枚举类型</typeparam>
            /// <param name="idx">下标</param>
            /// <returns>具体枚举</returns>
            public static T GetEnumFromIndex<T>(this int idx)
            {
                // Returns the first field whose IndexAttribute equals idx; when none matches it
                // returns default(T), the enum's zero value, which may also be a real member.
                Type enumType = typeof(T);
                // 首先检查下类型是不是枚举
                if (!enumType.IsEnum) 
                    throw new InvalidOperationException();
                // 遍历枚举的所有字段
                foreach (FieldInfo fieldInfo in enumType.GetFields())
                {
                    // 查看是否使用了IndexAttribute
                    IndexAttribute attribute
                        = Attribute.GetCustomAttribute(
                            fieldInfo, typeof(IndexAttribute))
                            as IndexAttribute;
                    // Fields without IndexAttribute, including the enum's internal value field,
                    // are skipped, so unindexed members can never be returned.
                    if (attribute != null)
                    {
                        if (attribute.Index == idx)
                            return (T)fieldInfo.GetValue(null);
                    }
                }
                return default(T);
            }


            /// <summary>
            /// 通过下标和枚举描述获取枚举项
            /// </summary>
            /// <typeparam name="T">枚举类型</typeparam>
            /// <param name="description">描述</param>
            /// <returns>具体枚举</returns>
            public static T GetEnumFromIndexDescription<T>(this string description)
            {
                // Matching depends on which attributes a field has: with both an index and a
                // description, the text must be "[index]description"; with only a description, the
                // plain description; with no description, the field name.
                Type enumType = typeof(T);
                // 首先检查下类型是不是枚举
                if (!enumType.IsEnum)
                    throw new InvalidOperationException();
                // 遍历枚举的所有字段
                foreach (FieldInfo fieldInfo in enumType.GetFields())
                {
                    // 查看是否使用了DescriptionUserDefineAttribute和IndexAttribute
                    DescriptionUserDefineAttribute attributeDsc
                        = Attribute.GetCustomAttribute(
                            fieldInfo, typeof(DescriptionUserDefineAttribute))
                            as DescriptionUserDefineAttribute;
                    IndexAttribute attributeIndex
                        = Attribute.GetCustomAttribute(
                            fieldInfo, typeof(IndexAttribute))
                            as IndexAttribute;
                    if (attributeDsc != null)
                    {
                        if(attributeIndex != null)
                        {
                            // For Index 3 and description "Motor", only the exact text "[3]Motor"
                            // matches; plain "Motor" does not match such a member.
                            if ("[" + attributeIndex.Index.ToString() + "]" + attributeDsc.DescriptionUserDefine == description)
                                return (T)fieldInfo.GetValue(null);
                        }
                        else
                        {
                            // 是否是需要的描述
                            if (attributeDsc.DescriptionUserDefine == description)
                                return (T)fieldInfo.GetValue(null);
                        }

                    }
                    else
                    {
                        // 没有使用DescriptionUserDefineAttribute
                        if (fieldInfo.Name == description)
                            return (T)fieldInfo.GetValue(null);
                    }
                }
                // No match gives the enum's zero value rather than an exception.
                return default(T);
            }

            /// <summary>
            /// 通过枚举描述获取枚举项
            /// </summary>
            /// <typeparam name="T">枚举类型</typeparam>
            /// <param name="description">描述</param>
            /// <returns>具体枚举</returns>
            public static T GetEnumFromDescription<T>(this string description)
            {
                // Looks up a member by description, by original description or, for members
                // without a description, by field name, then falls back to Enum.Parse.
                Type enumType = typeof(T);
                // 首先检查下类型是不是枚举
                if (!enumType.IsEnum) 
                    throw new InvalidOperationException();


                // 遍历枚举的所有字段
                DescriptionUserDefineAttribute attribute;
                foreach (FieldInfo fieldInfo in enumType.GetFields())
                {
                    // 查看是否使用了DescriptionUserDefineAttribute
                    attribute
                        = Attribute.GetCustomAttribute(
                            fieldInfo, typeof(DescriptionUserDefineAttribute))
                            as DescriptionUserDefineAttribute;
                    // A described member is matched only through its description here, not its
                    // name; its name can still succeed later through Enum.Parse.
                    if (attribute != null)
                    {
                        // 是否是需要的描述
                        if (attribute.DescriptionUserDefine == description || attribute.DescriptionUserDefineOrigin == description)
                            return (T)fieldInfo.GetValue(null);
                    }
                    else
                    {
                        // 没有使用DescriptionUserDefineAttribute
                        if (fieldInfo.Name == description)
                            return (T)fieldInfo.GetValue(null);
                    }
                }

                // Enum.Parse is case-sensitive here (ignoreCase false) and also accepts numeric
                // text such as "2", which gives value 2 even if no member has it, and
                // comma-separated member names.
                try
                {
                    // Any parse failure, including null or unknown text, is swallowed so the
                    // method falls through to the default value.
                    object? objCach = Enum.Parse(enumType, description, false);
                    if (objCach != null)
                    {
                        return (T)objCach;
                    }

                }
                catch
                { }


                return default(T);
            }

            /// <summary>
            /// Builds one entry per enum member in GetFields order, holding its description, or an
            /// empty string when it has none; unlike GetDescriptionByName there is no fallback to
            /// the member name.
            /// </summary>
            public static List<string> GetAllItemDescription(this Type enumName)
            {
                List<string> strValueList = new List<string>();
                FieldInfo[] fieldInfo = enumName.GetFields();


                foreach (FieldInfo x in fieldInfo)
                {
                    // The enum's internal value field has the underlying integral type, not the
                    // enum type, so this test keeps only the real members.
                    if (!x.FieldType.IsEnum) continue;
                    string strValue = string.Empty;
                    object[] arrObj = x.GetCustomAttributes(typeof(DescriptionUserDefineAttribute), false);
                    if (arrObj.Length > 0)
                    {
                        strValue = ((DescriptionUserDefineAttribute)arrObj[0]).DescriptionUserDefine;
                    }
                    else
                    {
                        strValue = "";
                    }
                    strValueList.Add(strValue);
                }
                return strValueList;
            }

            /// <summary>
            /// Maps each member's Symbol text to the member, reading fields from enumName but
            /// casting values to T, so both must name the same enum type.
            /// </summary>
            public static Dictionary<string, T> GetAllItemSymbolDictionary<T>(this Type enumName)
            {
                Type enumType = typeof(T);
                if (!enumType.IsEnum)
                    throw new InvalidOperationException();
                Dictionary<string, T> dicValue = new Dictionary<string, T>();
                FieldInfo[] fieldInfo = enumName.GetFields();


                foreach (FieldInfo x in fieldInfo)
                {
                    if (!x.FieldType.IsEnum) continue;
                    string strSymbol = string.Empty;
                    object[] arrObj = x.GetCustomAttributes(typeof(SymbolAttribute), false);
                    if (arrObj.Length > 0)
                    {
                        strSymbol = ((SymbolAttribute)arrObj[0]).Symbol;
                    }
                    else
                    {
                        // Members without SymbolAttribute all get the empty-string key, so only
                        // the first of them is stored.
                        strSymbol = "";
                    }
                    // Duplicate symbols keep the first member found; later members with the same
                    // symbol are left out instead of making Add throw.
                    if(!dicValue.ContainsKey(strSymbol))
                        dicValue.Add(strSymbol, (T)x.GetValue(null));
                }
                return dicValue;
            }

        /// <summary>
        /// 获取枚举下的子元素
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>子元素列表</returns>
        public static List<string> GetChildrenAttributeByName<T>(this T enumItemName)
        {
            // ToString gives a member name only for a defined single member; a value such as 7 or
            // a flag combination "A, B" has no field of that name, so GetField returns null.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo == null)
            {
                return new List<string>();
            }

            ChildrenAttribute[] attributes = (ChildrenAttribute[])fieldInfo.GetCustomAttributes(typeof(ChildrenAttribute), false);

            // Only the first ChildrenAttribute is read; the AttributeUsage does not allow several
            // per field anyway.
            if (attributes != null && attributes.Length > 0)
            {
                string strChildren = attributes[0].Children;
                // Empty pieces are dropped, so "a||b|" yields ["a","b"], and an empty attribute
                // string yields an empty list.
                string[] strArry = strChildren.Split('|', StringSplitOptions.RemoveEmptyEntries);

                List<string> strList = new List<string>();
                strList.AddRange(strArry);
                return strList;
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// 获取枚举下参数列表
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>参数列表</returns>
        public static List<string> GetParaListByName<T>(this T enumItemName)
        {
            // Same lookup as GetChildrenAttributeByName but over ParaDescriptionAttribute; an
            // undefined value or a missing attribute gives an empty list.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo == null)
            {
                return new List<string>();
            }

            ParaDescriptionAttribute[] attributes = (ParaDescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(ParaDescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                string strPara = attributes[0].ParaDescription;
                string[] strArry = strPara.Split('|', StringSplitOptions.RemoveEmptyEntries);

                List<string> strList = new List<string>();
                strList.AddRange(strArry);
                return strList;
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// 枚举下用作IO口顺序连接的参数
        /// 注意：用于对枚举进行IO口手动连接向导配置，数量需和枚举一致
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>标识列表</returns>
        public static List<string> GetSymbolListByName<T>(this T enumItemName)
        {
            // Splits the member's Symbol text on '|' into an ordered list; an undefined value or a
            // missing attribute gives an empty list.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo == null)
            {
                return new List<string>();
            }

            SymbolAttribute[] attributes = (SymbolAttribute[])fieldInfo.GetCustomAttributes(typeof(SymbolAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                string strSymbol = attributes[0].Symbol;
                string[] strArry = strSymbol.Split('|', StringSplitOptions.RemoveEmptyEntries);

                List<string> strList = new List<string>();
                strList.AddRange(strArry);
                return strList;
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// 获取枚举备注信息
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>备注信息</returns>
        public static string GetParaDescriptionByName<T>(this T enumItemName)
        {
            // Returns the unsplit ParaDescription text, or an empty string for an undefined value
            // or a member without the attribute.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo == null)
            {
                return "";
            }

            ParaDescriptionAttribute[] attributes = (ParaDescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(ParaDescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].ParaDescription;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 获取枚举备注信息
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>备注信息</returns>
        public static string GetParaDescriptionByNameNormal<T>(this T enumItemName)
        {
            // Same body as GetParaDescriptionByName: the whole ParaDescription text, or an empty
            // string.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo == null)
            {
                return "";
            }

            ParaDescriptionAttribute[] attributes = (ParaDescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(ParaDescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].ParaDescription;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 根据枚举名称获取别名
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>别名</returns>
        public static string GetDescriptionByName<T>(this T enumItemName)
            {
                // Used by the mask conversions above, so changing what it returns changes the
                // strings those methods produce and accept.
                FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
                if (fieldInfo == null)
                {
                    return "";
                }

                DescriptionUserDefineAttribute[] attributes = (DescriptionUserDefineAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionUserDefineAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    return attributes[0].DescriptionUserDefine;
                }
                else
                {
                    // Without a description the member name is returned, so every defined member
                    // gets a non-empty label.
                    return enumItemName.ToString().ToString();
                }
            }

        /// <summary>
        /// 根据枚举名称获取Image类型枚举的url路径
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>图片路径</returns>
        public static string GetImageByName<T>(this T enumItemName)
        {
            // Returns the member's image path, or an empty string when the value is undefined or
            // has no ImageAttribute.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo == null)
            {
                return "";
            }

            ImageAttribute[] attributes = (ImageAttribute[])fieldInfo.GetCustomAttributes(typeof(ImageAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Image;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 根据枚举名称获取Index类型枚举对应的Index
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>下标</returns>
        public static int GetIndexByName<T>(this T enumItemName)
        {
            // -1 marks both an undefined value and a member without IndexAttribute, so callers
            // cannot tell these two cases apart.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo == null)
            {
                return -1;
            }

            IndexAttribute[] attributes = (IndexAttribute[])fieldInfo.GetCustomAttributes(typeof(IndexAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Index;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 根据枚举名称获取Symbol类型枚举
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <returns>标识</returns>
        public static string GetSymbolByName<T>(this T enumItemName)
        {
            // A value with no matching field skips the whole else branch and ends at the
            // empty-string return below.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo == null)
            {
            }
            else
            {
                SymbolAttribute[] attributes = (SymbolAttribute[])fieldInfo.GetCustomAttributes(typeof(SymbolAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    return attributes[0].Symbol;
                }
                else
                {
                    // Members without SymbolAttribute return their name here, whereas
                    // GetAllItemSymbolDictionary keys such members by an empty string.
                    return enumItemName.ToString().ToString();
                }
            }

            return"";

        }

        /// <summary>
        /// 根据枚举名称获取指定特性的属性值
        /// </summary>
        /// <typeparam name="T">枚举类型</typeparam>
        /// <typeparam name="T2">特性类型</typeparam>
        /// <typeparam name="T3">属性值类型</typeparam>
        /// <param name="enumItemName">枚举项</param>
        /// <param name="attributeName">属性名</param>
        /// <returns>属性值</returns>
        public static T3 GetEnumAttributeByName<T, T2, T3>(this T enumItemName, string attributeName = "Para1")
        {
            // Reads a property of the first T2 attribute on the member by reflection; for example,
            // GetEnumAttributeByName<MyEnum, SymbolEnumAttribute, int>() returns that attribute's
            // Para1.
            FieldInfo fieldInfo = enumItemName.GetType().GetField(enumItemName.ToString());
            if (fieldInfo != null)
            {
                // The `as T2[]` cast works because GetCustomAttributes with a type argument
                // returns an array of that attribute type; a missing attribute leaves the array
                // empty, which returns default below.
                T2[]? attributes = fieldInfo.GetCustomAttributes(typeof(T2), false) as T2[];

                if (attributes != null && attributes.Length > 0)
                {
                    PropertyInfo? info = typeof(T2).GetProperty(attributeName);
                    // attributeName must name a public property of T2, and its boxed value must
                    // unbox or cast exactly to T3; for value types, an int property needs T3 =
                    // int, not long.
                    return (T3)info.GetValue(attributes[0]);
                }
                else
                {
                    return default;
                }
            }
            else
                return default;
        }

        #endregion 获取特性
    }
}
