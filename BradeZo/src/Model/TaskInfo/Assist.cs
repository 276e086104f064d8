/*
 * Provides the value conversion helpers, a keyed registry of VariateNode groups, a geometry
 * intersection helper, and a property binding and notification system built on
 * NotifyChangedObject. Callers start with WhenAnyValue on a source object and property, which
 * creates or reuses a NotifyInfo in the static NotifyInfoList and attaches one change handler.
 * BindTo or Subscribe then add AcceptInfo or SubscribeInfo records both to that NotifyInfo and to
 * the source object's per-property lists. When the source calls OnNotifyChanged, the handler looks
 * up those lists by property name. It writes the converted value into bound target properties
 * through ValuePassFunc and runs subscriber callbacks, either at once or queued through
 * TaskBufferType. ClearBindTo, UnSubscribe and ClearSubscribe remove records, detach the handler
 * once the source has no records left, and drop the NotifyInfo once its own lists are empty.
 */
using BradeZo.Dispatch;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace BradeZo.Model.TaskInfo
{
    public static class Assist
    {
        /// <summary>
        /// Works on a null receiver because extension methods are static calls. When info is null a
        /// new HelperInfo is created, so callers must keep the returned instance, as in info =
        /// info.Append("Port", "busy").
        /// </summary>
        public static HelperInfo Append(this HelperInfo info, string name, string message)
        {
            if (info == null)
                info = new HelperInfo();
            info.AddItem(name, message);
            return info;
        }
        /// <summary>
        /// Adds an item with no name, which HelperInfo.ToString prints as the bare message. Like
        /// the other overload, it creates the HelperInfo when info is null and returns the instance
        /// that holds the item.
        /// </summary>
        public static HelperInfo Append(this HelperInfo info, string message)
        {
            if (info == null)
                info = new HelperInfo();
            info.AddItem(message);
            return info;
        }
        /// <summary>
        /// Instance methods win over extension methods in C#, so info.ToString() always binds to
        /// HelperInfo.ToString and throws on null. This null-tolerant form is reached only by the
        /// static call Assist.ToString(info), which gives "" for null.
        /// </summary>
        public static string ToString(this HelperInfo info)
        {
            if (info == null)
                return "";
            else
                return info.ToString();
        }

        /// <summary>
        /// NameAliasAttribute获取
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string GetNameAlias(this PropertyInfo property)
        {
            // Gives "" when the property has no NameAliasAttribute, so callers get an empty string
            // rather than null.
            NameAliasAttribute customAttribute = (NameAliasAttribute)Attribute.GetCustomAttribute(property, typeof(NameAliasAttribute));
            if (customAttribute == null)
                return "";
            else
                return customAttribute.Name;
        }

        /// <summary>
        /// Tries the non-generic overload first and falls back only when it returns false. The
        /// fallback handles only string-typed values and converts their text through To&lt;T&gt;.
        /// To&lt;T&gt; turns conversion errors into default(T), so this path reports true even when
        /// the text does not parse, and only an exception thrown before that reaches the catch.
        /// </summary>
        public static bool ConvertTo<T>(Type target, Type valType, object value, ref object _out)
        {
            bool res = ConvertTo(target, valType, value, ref _out);
            if (res)
                return true;
            try
            {
                // Other value types fail here with _out left as the caller passed it.
                if (valType == typeof(string))
                {
                    // The explicit IConvertible cast picks the To<T>(IConvertible) overload for
                    // the string.
                    _out = ((System.IConvertible)value.ToString()).To<T>();
                    return true;
                }
            }
            catch 
            { 
                return false; 
            }

            return false;
        }

        /// <summary>
        /// 值转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="target"></param>
        /// <param name="_out"></param>
        /// <returns></returns>
        public static bool ConvertTo(Type target, Type valType, object value, ref object _out)
        {
            // Branch order decides the result. Exact type match and object targets come first,
            // then the boxed-to-Nullable cases, then the two JSON collection cases, then any
            // string target, then numeric conversions, and finally parsing of string values. On
            // every false return _out keeps the value the caller passed in.
            if (target == valType)
            {
                _out = value;
                return true;
            }
            else if (target == typeof(object))
            {
                // Any value, including null, is accepted for an object target without change.
                _out = value;
                return true;
            }
            else if (target == typeof(bool?) && valType == typeof(bool))
            {
                // A boxed bool unboxes directly to bool?, so the value is stored as it is; the
                // int, float, double, long and byte cases below rely on the same rule.
                _out = value;
                return true;

            }
            else if (target == typeof(int?) && valType == typeof(int))
            {
                _out = value;
                return true;

            }
            else if (target == typeof(float?) && valType == typeof(float)) { 
                _out = value;
                return true;
            }
            else if (target == typeof(double?) && valType == typeof(double))
            {
                _out = value;
                return true;
            }
            else if (target == typeof(long?) && valType == typeof(long))
            {
                _out = value;
                return true;
            }
            else if (target == typeof(byte?) && valType == typeof(byte))
            {
                _out = value;
                return true;
            }
            else if (valType == typeof(ObservableCollection<string>) && target == typeof(string))
            {
                // The collection is written as JSON array text, so ["a","b"] becomes a JSON array
                // string rather than the collection type name. This branch comes before the
                // general string branch, which would otherwise use ToString.
                ObservableCollection<string> collection = value as ObservableCollection<string>;
                JArray jSrc = JArray.FromObject(collection);
                _out = jSrc?.ToString();
                return true;
            }
            else if (target == typeof(ObservableCollection<string>) && valType == typeof(string))
            {
                // The text must be a JSON array such as ["a","b"]. This branch has no try block,
                // so JArray.Parse throws on other text and that exception reaches the caller
                // instead of producing false.
                JArray jSrc = JArray.Parse(value as string);
                _out = jSrc.ToObject<ObservableCollection<string>>(); 
                return true;
            }
            else if (target == typeof(string))
            {
                // Any other value becomes its ToString text, and a null value stays null while
                // still returning true.
                _out = value?.ToString();
                return true;
            }
            else if ((target.IsNumericType() && valType.IsNumericType()) || (target.IsNumericType() && valType == typeof(object)))
            {
                // Numeric conversion applies when both types are numeric, or when the target is
                // numeric and the value is typed as object. GetUnderlyingType is non-null only for
                // Nullable targets, so this arm handles targets such as int?. A null value becomes
                // null, and a non-null value is converted to the underlying type and stored boxed,
                // which a nullable property accepts.
                if (Nullable.GetUnderlyingType(target) is Type UT) {
                    if (value == null)
                    {
                        _out = null;
                        return true;
                    }
                    else
                    {
                        try
                        {
                            // In this nullable arm only the comparisons against the ? types can
                            // match. Convert rounds to even and checks range: 2.5 becomes 2 and
                            // 3.5 becomes 4 for Int32. A value of 300 for byte? throws
                            // OverflowException, and text that does not parse throws
                            // FormatException; both are caught and give false.
                            if (target == typeof(sbyte))
                                _out = Convert.ToSByte(value);
                            else if (target == typeof(byte))
                                _out = Convert.ToByte(value);
                            else if (target == typeof(UInt16))
                                _out = Convert.ToUInt16(value);
                            else if (target == typeof(UInt32))
                                _out = Convert.ToUInt32(value);
                            else if (target == typeof(UInt64))
                                _out = Convert.ToUInt64(value);
                            else if (target == typeof(Int16))
                                _out = Convert.ToInt16(value);
                            else if (target == typeof(Int32))
                                _out = Convert.ToInt32(value);
                            else if (target == typeof(Int64))
                                _out = Convert.ToInt64(value);
                            else if (target == typeof(float))
                                _out = Convert.ToSingle(value);
                            else if (target == typeof(double))
                                _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal))
                                _out = Convert.ToDecimal(value);
                            else if (target == typeof(sbyte?))
                                _out = Convert.ToSByte(value);
                            else if (target == typeof(byte?))
                                _out = Convert.ToByte(value);
                            else if (target == typeof(UInt16?))
                                _out = Convert.ToUInt16(value);
                            else if (target == typeof(UInt32?))
                                _out = Convert.ToUInt32(value);
                            else if (target == typeof(UInt64?))
                                _out = Convert.ToUInt64(value);
                            else if (target == typeof(Int16?))
                                _out = Convert.ToInt16(value);
                            else if (target == typeof(Int32?))
                                _out = Convert.ToInt32(value);
                            else if (target == typeof(Int64?))
                                _out = Convert.ToInt64(value);
                            else if (target == typeof(float?))
                                _out = Convert.ToSingle(value);
                            else if (target == typeof(double?))
                                _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal?))
                                _out = Convert.ToDecimal(value);
                            return true;
                        }
                        catch {
                            return false;
                        }
                    }
                }
                else
                {
                    // A null value for a non-nullable numeric target becomes that type's zero, so
                    // null for an int target gives a boxed 0 and true. The nullable comparisons
                    // further down cannot match here because the target is not Nullable.
                    if (value == null)
                    {
                        try
                        {
                            if (target == typeof(sbyte))
                                _out = new sbyte();
                            else if (target == typeof(byte))
                                _out = new byte();
                            else if (target == typeof(UInt16))
                                _out = new UInt16();
                            else if (target == typeof(UInt32))
                                _out = new UInt32();
                            else if (target == typeof(UInt64))
                                _out = new UInt64();
                            else if (target == typeof(Int16))
                                _out = new Int16();
                            else if (target == typeof(Int32))
                                _out = new Int32();
                            else if (target == typeof(Int64))
                                _out = new Int64();
                            else if (target == typeof(float))
                                _out = new float();
                            else if (target == typeof(double))
                                _out = new double();
                            else if (target == typeof(decimal))
                                _out = new decimal();
                            else if (target == typeof(sbyte?))
                                _out = Convert.ToSByte(value);
                            else if (target == typeof(byte?))
                                _out = Convert.ToByte(value);
                            else if (target == typeof(UInt16?))
                                _out = Convert.ToUInt16(value);
                            else if (target == typeof(UInt32?))
                                _out = Convert.ToUInt32(value);
                            else if (target == typeof(UInt64?))
                                _out = Convert.ToUInt64(value);
                            else if (target == typeof(Int16?))
                                _out = Convert.ToInt16(value);
                            else if (target == typeof(Int32?))
                                _out = Convert.ToInt32(value);
                            else if (target == typeof(Int64?))
                                _out = Convert.ToInt64(value);
                            else if (target == typeof(float?))
                                _out = Convert.ToSingle(value);
                            else if (target == typeof(double?))
                                _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal?))
                                _out = Convert.ToDecimal(value);
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A non-null value is converted with Convert, which checks range. For
                        // example, a long of 5000000000 sent to an int target throws
                        // OverflowException, which gives false with _out untouched; 12.7 sent to
                        // Int32 gives 13.
                        try
                        {
                            if (target == typeof(sbyte))
                                _out = Convert.ToSByte(value);
                            else if (target == typeof(byte))
                                _out = Convert.ToByte(value);
                            else if (target == typeof(UInt16))
                                _out = Convert.ToUInt16(value);
                            else if (target == typeof(UInt32))
                                _out = Convert.ToUInt32(value);
                            else if (target == typeof(UInt64))
                                _out = Convert.ToUInt64(value);
                            else if (target == typeof(Int16))
                                _out = Convert.ToInt16(value);
                            else if (target == typeof(Int32))
                                _out = Convert.ToInt32(value);
                            else if (target == typeof(Int64))
                                _out = Convert.ToInt64(value);
                            else if (target == typeof(float))
                                _out = Convert.ToSingle(value);
                            else if (target == typeof(double))
                                _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal))
                                _out = Convert.ToDecimal(value);
                            else if (target == typeof(sbyte?))
                                _out = Convert.ToSByte(value);
                            else if (target == typeof(byte?))
                                _out = Convert.ToByte(value);
                            else if (target == typeof(UInt16?))
                                _out = Convert.ToUInt16(value);
                            else if (target == typeof(UInt32?))
                                _out = Convert.ToUInt32(value);
                            else if (target == typeof(UInt64?))
                                _out = Convert.ToUInt64(value);
                            else if (target == typeof(Int16?))
                                _out = Convert.ToInt16(value);
                            else if (target == typeof(Int32?))
                                _out = Convert.ToInt32(value);
                            else if (target == typeof(Int64?))
                                _out = Convert.ToInt64(value);
                            else if (target == typeof(float?))
                                _out = Convert.ToSingle(value);
                            else if (target == typeof(double?))
                                _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal?))
                                _out = Convert.ToDecimal(value);
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // Only values typed as string are parsed here, through To(object, Type), which
                    // returns null instead of throwing. So "abc" for a DateTime target gives _out
                    // null and true. A null value throws on ToString and gives false; any other
                    // value type gives false.
                    if (valType == typeof(string))
                    {
                        _out = value.ToString().To(target);
                        return true;
                    }
                }
                catch 
                {
                    return false;
                }

                return false;
            }
        }

        internal static bool IsNumericType(this Type type)
        {
            // Matches the eleven types in NumericTypes and their Nullable forms. GetUnderlyingType
            // returns null for non-nullable types and Contains(null) is false, so bool, char,
            // string and enums are not numeric.
            return NumericTypes.Contains(type) || NumericTypes.Contains(Nullable.GetUnderlyingType(type));
        }

        public static bool Is<T>(this Type type)
            where T : struct
        {
            // Accepts T itself or its Nullable form: typeof(int?).Is<int>() is true, while
            // typeof(long).Is<int>() is false.
            if (typeof(T) == type)
                return true;
            if (typeof(T?) == type)
                return true;
            return false;
        }

        /// <summary>
        /// 类型检查
        /// </summary>
        /// <param name="outputType"></param>
        /// <param name="inputType"></param>
        /// <returns></returns>
        public static bool TypeCheck<T>(Type outputType, Type inputType)
        {
            // Decides whether a value of outputType may be connected to an input of inputType
            // without converting anything. It accepts the same type, any output into an object
            // input, and the same primitive with or without Nullable on either side. It also
            // accepts bool and numeric primitives into a string input, and any numeric type into
            // any numeric type.
            if (outputType == inputType)   // 看此对象表示的类型与指定类型是否为同一类型
            {
                return true;
            }
            else if (inputType == typeof(object))
            {
                // An object input accepts every output type.
                return true;
            }
            else if (inputType.Is<bool>() && outputType.Is<bool>())
            {
                return true;
            }
            else if (inputType.Is<int>() && outputType.Is<int>())
            {
                return true;
            }
            else if (inputType.Is<float>() && outputType.Is<float>())
            {
                return true;

            }
            else if (inputType.Is<double>() && outputType.Is<double>())
            {
                return true;
            }
            else if (inputType.Is<long>() && outputType.Is<long>())
            {
                return true;
            }
            else if (inputType.Is<byte>() && outputType.Is<byte>())
            {
                return true;
            }
            else if (inputType == typeof(string) && (outputType.Is<bool>()||outputType.Is<int>() || outputType.Is<float>() || outputType.Is<double>() || outputType.Is<long>() || outputType.Is<byte>()))
            {
                // A string input takes bool, int, float, double, long or byte outputs, with or
                // without Nullable. A string output into an int input does not match here or
                // below, because string is not numeric.
                return true;
            }
            else if ((outputType.IsNumericType() && inputType.IsNumericType()) || (inputType.IsNumericType() && outputType == typeof(object)))
                return true;
            // Numeric widening and narrowing both pass, so a double output into an int? input is
            // accepted; a numeric input with an object output is accepted too.
            return false;
        }

        /// <summary>
        /// 获得此泛型实例表示的类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T To<T>(this IConvertible obj)
        {
            // Convert.ChangeType rejects Nullable<> as a conversion type, so Nullable targets are
            // converted to their underlying type and the boxed result is unboxed to T. Any
            // conversion error gives default(T). So "12".To<int?>() is 12, "x".To<int?>() is null
            // and "x".To<int>() is 0. Text is parsed with the current thread culture.
            Type t = typeof(T);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (obj == null)
                {
                    // Unboxing a null reference to a Nullable T yields a null value, so this cast
                    // does not throw.
                    return (T)(object)null;
                }
                try
                {
                    // Converts to the underlying type before the result is unboxed to T.
                    return (T)Convert.ChangeType(obj, Nullable.GetUnderlyingType(t));
                }
                catch
                {
                    return default(T);
                }
            }
            else
            {
                try
                {
                     return (T)Convert.ChangeType(obj, t);
                }
                catch
                {
                    return default(T);
                }
            }
        }
        /// <summary>
        /// Same rules as the IConvertible overload. ChangeType throws InvalidCastException for a
        /// value that is not IConvertible, unless it already has the target type. Because that
        /// exception is caught, such values give default(T).
        /// </summary>
        public static T To<T>(this object obj)
        {
            Type t = typeof(T);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (obj == null)
                {
                    return (T)(object)null;
                }
                try
                {
                    return (T)Convert.ChangeType(obj, Nullable.GetUnderlyingType(t));
                }
                catch
                {
                    return default(T);
                }
            }
            else
            {
                try
                {
                    return (T)Convert.ChangeType(obj, t);
                }
                catch
                {
                    return default(T);
                }
            }
        }
        /// <summary>
        /// Untyped form used by the string fallback in ConvertTo. Every failure gives null, and so
        /// does a null value sent to a non-nullable value type, because ChangeType throws there;
        /// the caller gets null rather than zero.
        /// </summary>
        public static object To(this object obj,Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (obj == null)
                {
                    return null;
                }
                try
                {
                    return Convert.ChangeType(obj, Nullable.GetUnderlyingType(type));
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                try
                {
                    return Convert.ChangeType(obj, type);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 计算两个几何元素覆盖的交点
        /// </summary>
        /// <param name="g1"></param>
        /// <param name="g2"></param>
        /// <returns></returns>
        public static IEnumerable<Point> GetIntersectionPoints(Geometry g1, Geometry g2)
        {
            // Each geometry is first widened by a 1-unit pen into the area around its outline.
            // That lets lines and curves, which have no area, still intersect, and makes filled
            // shapes count only where their borders cross, not where their interiors overlap.
            Geometry og1 = g1.GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
            Geometry og2 = g2.GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
            // The two widened outlines are intersected, leaving one small region near each
            // crossing.
            CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Intersect, og1, og2);

            // Flattening turns curved segments into line segments, so each separate overlap region
            // becomes one figure.
            PathGeometry pg = cg.GetFlattenedPathGeometry();
            foreach (PathFigure figure in pg.Figures)
            {
                // The point for each figure is the centre of its bounding box. Two lines crossing
                // at (10,10) overlap in a region about one unit square around it, and the centre
                // gives (10,10).
                Rect fig = new PathGeometry(new PathFigure[] { figure }).Bounds;
                // The iterator is lazy, so the geometry work runs only when the caller enumerates
                // the result.
                yield return new Point(fig.Left + (fig.Width / 2), fig.Top + (fig.Height / 2));
            }
        }

        /// <summary>
        /// Process-wide groups of VariateNode keyed by name. Every access goes through
        /// variateDicLock, so nodes on different threads see a consistent group list.
        /// </summary>
        private static Dictionary<string, List<VariateNode> > VariateDic = new Dictionary<string, List<VariateNode> >();
        private static readonly object variateDicLock = new object();
        /// <summary>
        /// The first node for a key creates its list. Later nodes are appended without a duplicate
        /// check, so adding the same node twice puts it in the group twice.
        /// </summary>
        public static void VariateDicAdd(string key,VariateNode node)
        {
            lock (variateDicLock) {
                if (!VariateDic.ContainsKey(key))
                    VariateDic.Add(key, new List<VariateNode>() { node });
                else
                {
                    if (VariateDic[key] != null)
                    {
                        VariateDic[key].Add(node);
                    }
                    else
                    {
                        List<VariateNode> newList = new List<VariateNode>();
                        newList.Add(node);
                        VariateDic.Add(key, newList);
                    }
                }
            }
        }
        /// <summary>
        /// List.Remove drops only the first occurrence of the node. A group left empty stays in the
        /// dictionary under its key.
        /// </summary>
        public static void VariateDicRemove(string key,VariateNode node)
        {
            lock (variateDicLock)
            {
                if (VariateDic.ContainsKey(key))
                {
                    if (VariateDic[key] != null && VariateDic[key].Contains(node))
                        VariateDic[key].Remove(node);
                }
            }
        }
        /// <summary>
        /// Drops every group at once; nodes must be added again before VariateDicAction reaches
        /// them.
        /// </summary>
        public static void VariateDicClear()
        {
            lock (variateDicLock)
            {
                VariateDic.Clear();
            }
        }

        /// <summary>
        /// Does nothing when the key is unknown or its group is empty. The calling node is skipped
        /// by reference in both modes.
        /// </summary>
        public static void VariateDicAction(string key, VariateNode node, object value,bool readFlag = false)
        {
            lock (variateDicLock) {
                // The whole pass runs under the lock, so TriggerOutputValue executes while it is
                // held. The Monitor is re-entrant, so a call back into these methods on the same
                // thread proceeds, while other threads wait.
                if (VariateDic.ContainsKey(key) && VariateDic[key] != null && VariateDic[key].Count > 0)
                {
                    List<VariateNode> list = VariateDic[key];
                    foreach (VariateNode var in list)
                    {
                        if (var != node)
                        {
                            // In read mode the caller takes currentValue from the first other node
                            // in list order and the loop stops. With group [A,B,C] and caller B, B
                            // receives A's value.
                            if (readFlag)
                            {
                                node.TriggerOutputValue(var.currentValue);
                                break;
                            }
                            else
                            {
                                // In write mode every other node gets the value. With group
                                // [A,B,C], caller B and value 5, A and C are each triggered with
                                // 5.
                                var.TriggerOutputValue(value);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Backs IsNumericType. char, bool and the native integer types are not listed, so they
        /// never count as numeric.
        /// </summary>
        private static HashSet<Type> NumericTypes = new HashSet<Type>
        {
            typeof(sbyte), typeof(byte),
            typeof(ushort), typeof(uint), typeof(ulong),
            typeof(short), typeof(int), typeof(long),
            typeof(float), typeof(double),
            typeof(decimal),
        };

        /// <summary>
        /// One message line; Name may be null, and HelperInfo.ToString then prints only the
        /// message.
        /// </summary>
        public class HelperItem
        {
            public string Name { get; set; }
            public string Message { get; set; }
            public HelperItem(string message)
            {
                Message = message;
            }
            public HelperItem(string name, string message)
            {
                Name = name;
                Message = message;
            }
        }

        /// <summary>
        /// A list of messages. Only AddItem takes lockInfo, so inherited List members such as Add,
        /// the indexer and enumeration in ToString are not serialized against AddItem.
        /// </summary>
        public class HelperInfo : List<HelperItem>
        {
            /// <summary>
            /// Private lock shared by both AddItem overloads, so concurrent AddItem calls do not
            /// corrupt the list.
            /// </summary>
            private readonly object lockInfo = new object();
            public void AddItem(string name, string message)
            {
                lock (lockInfo)
                {
                    Add(new HelperItem(name, message));
                }
            }
            public void AddItem(string message)
            {
                lock (lockInfo)
                {
                    Add(new HelperItem(message));
                }
            }
            public override string ToString()
            {
                // An empty list gives "" rather than a blank line.
                if (Count == 0)
                {
                    return "";
                }
                List<string> s = new List<string>();
                foreach (var item in this)
                {
                    // A null, empty or whitespace name prints the message alone.
                    if (string.IsNullOrWhiteSpace(item.Name))
                        s.Add(string.Format("{0}", item.Message));
                    else
                        s.Add(string.Format("{0}: {1}", item.Name, item.Message));
                }
                // Lines are joined with CRLF. For example, ("Port","busy") and (null,"retry") give
                // "Port: busy\r\nretry".
                return string.Join("\r\n", s);
            }
        }

        /// <summary>
        /// Handlers receive the raising object typed as NotifyChangedObject, so handler code can
        /// read its binding lists without a cast.
        /// </summary>
        public delegate void NotifyChangedEventHandler(NotifyChangedObject sender, NotifyChangedEventArgs e);

        /// <summary>
        /// Base for objects whose property changes drive bindings and subscriptions. It holds
        /// per-property AcceptInfo and SubscribeInfo lists, each under its own lock, that the
        /// handler made by WhenAnyValue reads on every change.
        /// </summary>
        public class NotifyChangedObject
        {
            public event NotifyChangedEventHandler NotifyChanged;

            /// <summary>
            /// Stores the new value and then raises the event, with no equality check, so setting
            /// the same value raises it again. CallerMemberName fills in the calling property name,
            /// which must match the name given to WhenAnyValue, because the handler finds records
            /// by e.PropertyName. The endpoint argument becomes the event's ValueSender.
            /// </summary>
            public void OnNotifyChanged<TReturn>(ref TReturn fieldvalue, object endpoint, TReturn newvalue, [CallerMemberName] string propertyName = "")
            {
                fieldvalue = newvalue;
                // Handlers run synchronously on the thread that set the property, after the field
                // already holds the new value.
                NotifyChanged?.Invoke(this, new NotifyChangedEventArgs(propertyName, newvalue, endpoint));
            }

            /// <summary>
            /// Raises the change without storing anything, for properties whose backing value is
            /// kept elsewhere.
            /// </summary>
            public void OnNotifyChanged<TReturn>(TReturn newvalue, object endpoint, [CallerMemberName] string propertyName = "")
            {
                NotifyChanged?.Invoke(this, new NotifyChangedEventArgs(propertyName, newvalue, endpoint));
            }

            /// <summary>
            /// Attaches the handler only when no handler is attached at all, so repeated BindTo and
            /// Subscribe calls do not stack copies. Any later different handler is silently
            /// ignored. The handler from WhenAnyValue looks up records by the event's property name
            /// on the sender, so one attached handler serves every property of the object.
            /// </summary>
            public void AddHander(NotifyChangedEventHandler handler)
            {
                if (NotifyChanged == null)
                    NotifyChanged += handler;
            }

            /// <summary>
            /// 数据类型转换，如果不特殊处理，直接返回输入的数据
            /// </summary>
            /// <param name="value"></param>
            /// <param name="target"></param>
            /// <param name="_out"></param>
            /// <returns></returns>
            public virtual bool ConvertTo(object value, Type target, ref object _out)
            {
                // ValuePassFunc calls this on the source object, so a subclass can override it to
                // convert values for its targets. The base version always succeeds and passes the
                // value through unchanged.
                _out = value;
                return true;
            }

            private bool disable = false;
            private object valueSender = null;
            /// <summary>
            /// When true, the change handler returns before forwarding to targets and before
            /// running subscribers for this object. The property is virtual, so a subclass may
            /// react to the switch.
            /// </summary>
            public virtual bool Disable
            {
                get => disable;

                set
                {
                    disable = value;
                }
            }

            /// <summary>
            /// ValuePassFunc sets this on a target that is a NotifyChangedObject just before
            /// writing its property. That lets the target's setter pass the original sender on to
            /// OnNotifyChanged.
            /// </summary>
            public object ValueSender
            {
                get => valueSender;

                set
                {
                    valueSender = value;
                }
            }

            public readonly object lockSem = new object();

            /// <summary>
            /// When true, subscriber callbacks run on the raising thread inside the handler. When
            /// false, each call is queued on the subscriber's NotifyInfo task buffer and run later
            /// on the thread pool.
            /// </summary>
            public bool ForceSyncSubscribe { get; set; } = false;

            /// <summary>
            /// 被绑定的属性记录：被绑定属性名称<属性接口，【接口列表】>
            /// </summary>
            public List<Tuple<string, PropertyInfo, List<AcceptInfo>>> AcceptInfoList { get; set; } = new List<Tuple<string, PropertyInfo, List<AcceptInfo>>>();
            /// <summary>
            /// Guards AcceptInfoList in the methods below. The list is public with a setter, so
            /// code that uses it directly bypasses this lock.
            /// </summary>
            private readonly object lockAcceptInfoList = new object();
            /// <summary>
            /// Keeps one tuple per source property name and appends the AcceptInfo to it. The
            /// PropertyInfo from the first call for a name is the one kept. The info itself is not
            /// checked for duplicates; BindTo checks the NotifyInfo before calling this.
            /// </summary>
            public void CreatePropertyBindInfo(string name, PropertyInfo propertyInfo,AcceptInfo info)
            {
                lock (lockAcceptInfoList)
                {
                    Tuple<string, PropertyInfo, List<AcceptInfo>> existTmp = AcceptInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    if (existTmp == null)
                    {
                        Tuple<string, PropertyInfo, List<AcceptInfo>> create = new Tuple<string, PropertyInfo, List<AcceptInfo>>(name, propertyInfo, new List<AcceptInfo>());
                        create.Item3.Add(info);
                        AcceptInfoList.Add(create);
                    }
                    else
                    {
                        existTmp.Item3.Add(info);
                    }
                }
            }

            /// <summary>
            /// Returns the live tuple, not a copy, or null when the property has no bindings. The
            /// handler reads its list inside SafetyActionAcceptInfoList, so those reads hold the
            /// same lock.
            /// </summary>
            public Tuple<string, PropertyInfo, List<AcceptInfo>> GetPropertyBindInfo(string name)
            {
                lock (lockAcceptInfoList)
                {
                    Tuple<string, PropertyInfo, List<AcceptInfo>> existTmp = AcceptInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    return existTmp;
                }
            }

            /// <summary>
            /// Removes at most one matching AcceptInfo from each property's list, across all
            /// properties. Tuples left empty are collected and removed after the loop, because
            /// removing from AcceptInfoList while enumerating it would throw
            /// InvalidOperationException.
            /// </summary>
            public void AcceptInfoListRemove(object Accept, string AcceptPropertyName)
            {
                lock (lockAcceptInfoList)
                {
                    List<Tuple<string, PropertyInfo, List<AcceptInfo>>> nullIIAList = new List<Tuple<string, PropertyInfo, List<AcceptInfo>>>();
                    foreach (var item in AcceptInfoList)
                    {
                        // Matches the target object by reference and the destination property by
                        // name.
                        var newList = item.Item3.Where(x => x.Accept == Accept && x.AcceptDestPropertyName == AcceptPropertyName).FirstOrDefault();
                        if (newList != null)
                        {
                            item.Item3.Remove(newList);
                            if (item.Item3.Count == 0)
                                nullIIAList.Add(item);
                        }
                    }
                    // Second pass drops the properties that no longer have any binding.
                    foreach (var item in nullIIAList)
                    {
                        AcceptInfoList.Remove(item);
                    }
                }
            }

            /// <summary>
            /// Runs the action with the accept lock held. The Monitor is re-entrant, so the action
            /// may call other members here that take the same lock on the same thread.
            /// </summary>
            public void SafetyActionAcceptInfoList(Action<NotifyChangedObject> action)
            {
                lock (lockAcceptInfoList)
                {
                    action(this);
                }
            }

            /// <summary>
            /// 被绑定的属性记录：被绑定属性名称<属性接口，【接口列表】>
            /// </summary>
            public List<Tuple<string, PropertyInfo, List<SubscribeInfo>>> SubscribeInfoList { get; set; } = new List<Tuple<string, PropertyInfo, List<SubscribeInfo>>>();
            /// <summary>
            /// Guards SubscribeInfoList, separately from the accept lock, so forwarding to targets
            /// and running subscribers do not block each other.
            /// </summary>
            private readonly object lockSubscribeInfoList = new object();
            /// <summary>
            /// Same grouping as CreatePropertyBindInfo: one tuple per property name, with each new
            /// SubscribeInfo appended. Subscribe checks for duplicates on the NotifyInfo before
            /// calling this.
            /// </summary>
            public void CreatePropertyBindSubscribeInfo(string name, PropertyInfo propertyInfo, SubscribeInfo info)
            {
                lock (lockSubscribeInfoList)
                {
                    Tuple<string, PropertyInfo, List<SubscribeInfo>> existTmp = SubscribeInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    if (existTmp == null)
                    {
                        Tuple<string, PropertyInfo, List<SubscribeInfo>> create = new Tuple<string, PropertyInfo, List<SubscribeInfo>>(name, propertyInfo, new List<SubscribeInfo>());
                        create.Item3.Add(info);
                        SubscribeInfoList.Add(create);
                    }
                    else
                    {
                        existTmp.Item3.Add(info);
                    }
                }
            }

            public Tuple<string, PropertyInfo, List<SubscribeInfo>> GetPropertyBindSubscribeInfo(string name)
            {
                lock (lockSubscribeInfoList)
                {
                    Tuple<string, PropertyInfo, List<SubscribeInfo>> existTmp = SubscribeInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    return existTmp;
                }
            }

            /// <summary>
            /// Matches only the two-argument delegate, so subscriptions made with the
            /// three-argument overload are never removed here. Delegates compare equal only when
            /// method and target are the same, so a second lambda instance with the same body does
            /// not match.
            /// </summary>
            public void SubscribeInfoListRemove(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    List<Tuple<string, PropertyInfo, List<SubscribeInfo>>> nullIIAList = new List<Tuple<string, PropertyInfo, List<SubscribeInfo>>>();
                    foreach (var item in SubscribeInfoList)
                    {
                        // Only the first matching entry of each property is removed.
                        var newList = item.Item3.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                        if (newList != null)
                        {
                            item.Item3.Remove(newList);
                            if (item.Item3.Count == 0)
                                nullIIAList.Add(item);
                        }
                    }
                    foreach (var item in nullIIAList)
                    {
                        SubscribeInfoList.Remove(item);
                    }
                }
            }

            /// <summary>
            /// Removes subscriptions for every property of this object. Accept bindings are kept.
            /// </summary>
            public void SubscribeInfoListClear()
            {
                lock (lockSubscribeInfoList)
                {
                    SubscribeInfoList.Clear();
                }
            }

            /// <summary>
            /// Used by the handler and UnSubscribe so that reading or changing subscription lists
            /// happens under the same lock.
            /// </summary>
            public void SafetyActionSubscribeInfoList(Action<NotifyChangedObject> action)
            {
                lock (lockSubscribeInfoList)
                {
                    action(this);
                }
            }
        }

        /// <summary>
        /// Change payload. ValueSender carries the endpoint given to OnNotifyChanged and is passed
        /// on to targets and to three-argument subscribers.
        /// </summary>
        public class NotifyChangedEventArgs : EventArgs
        {
            public object NewValue { get; set; } = null;              // new value of related property
            public object ValueSender { get; set; } = null;
            public string PropertyName { get; set; } = "";

            public NotifyChangedEventArgs(string propertyName, object newValue = null, object valueSender = null)
            {
                PropertyName = propertyName;
                NewValue = newValue;
                ValueSender = valueSender;
            }
        }
        /// <summary>
        /// 通知信息记录类
        /// </summary>
        public static List<NotifyInfo> NotifyInfoList = new List<NotifyInfo>();
        /// <summary>
        /// Guards NotifyInfoList in the helpers below; the list itself is a public field, so direct
        /// use of it bypasses the lock.
        /// </summary>
        private static readonly object lockNotifyInfoList = new object();
        /// <summary>
        /// Entries are deduplicated by reference; NotifyInfo does not override Equals, so two
        /// records for the same object and property can both be stored.
        /// </summary>
        public static void NotifyInfoListAdd(NotifyInfo notifyInfo)
        {
            lock (lockNotifyInfoList)
            {
                if (NotifyInfoList.IndexOf(notifyInfo) == -1)
                    NotifyInfoList.Add(notifyInfo);
            }
        }
        public static void NotifyInfoListRemove(NotifyInfo notifyInfo)
        {
            lock (lockNotifyInfoList)
            {
                if (NotifyInfoList.Contains(notifyInfo))
                    NotifyInfoList.Remove(notifyInfo);
            }
        }
        /// <summary>
        /// 通知记录列表查询
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static NotifyInfo NotifyInfoListLookup(NotifyChangedObject obj, string name)
        {
            // Matches the object by reference and the property by exact name. WhenAnyValue uses
            // this to hand back an existing record instead of creating a second one.
            lock (lockNotifyInfoList)
            {
                NotifyInfo existTmp = NotifyInfoList.Where(x => x.Notify == obj && x.PropertyName == name).FirstOrDefault();
                return existTmp;
            }
        }
        /// <summary>
        /// 通知记录列表安全访问
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="action"></param>
        public static void NotifyInfoListSafetyFor(this NotifyChangedObject obj, System.Action<NotifyInfo> action)
        {
            // Matching entries are copied with ToList before the loop. The action may therefore
            // remove entries from NotifyInfoList, as ClearSubscribe does, and the removal
            // re-enters this lock on the same thread.
            lock (lockNotifyInfoList)
            {
                List<NotifyInfo> existTmp = NotifyInfoList.Where(x => x.Notify == obj).ToList();
                foreach (var item in existTmp)
                {
                    action(item);
                }
            }
        }

        /// <summary>
        /// 任务缓存队列
        /// </summary>
        public class TaskBufferType
        {
            /// <summary>
            /// Guards TaskList; the list also has a public setter, so direct access bypasses it.
            /// </summary>
            private readonly object lockTaskList = new object();
            public List<System.Threading.Tasks.Task> TaskList { get; set; } = new List<System.Threading.Tasks.Task>();
            /// <summary>
            /// Queues an unstarted task so that tasks run one after another in insertion order. The
            /// continuation is attached before the task is queued. It runs however the task ends,
            /// even if it threw, removes it, and starts the new head. For example, with queue
            /// [A,B], RunTask starts A; when A ends, PopNext removes A and B starts.
            /// </summary>
            public void TaskListAdd(System.Threading.Tasks.Task task)
            {
                lock (lockTaskList)
                {
                    task.ContinueWith(t => {
                        System.Threading.Tasks.Task nextTask = PopNext(t);
                        if (nextTask != null)
                        {
                            // Both the continuation and RunTask may try to start the same head.
                            // Locking the task and checking for Created makes only one of them
                            // call Start, which would throw InvalidOperationException on a task
                            // that has already started.
                            lock (nextTask)
                            {
                                if (nextTask.Status == TaskStatus.Created)
                                {
                                    nextTask.Start();
                                }
                            }
                        }
                    });
                    TaskList.Add(task);
                }
            }
            /// <summary>
            /// Removes the finished task and returns the new head without removing it; the head
            /// stays in the list until its own continuation runs. It returns null when nothing is
            /// left.
            /// </summary>
            public System.Threading.Tasks.Task PopNext(System.Threading.Tasks.Task task)
            {
                lock (lockTaskList)
                {
                    if (task != null)
                        TaskList.Remove(task);
                    if (TaskList.Count > 0)
                        return TaskList[0];
                }
                return null;
            }
            /// <summary>
            /// Starts the head only if it has not started yet, so calling it after every
            /// TaskListAdd does nothing while an earlier task is still running.
            /// </summary>
            public void RunTask()
            {
                lock (lockTaskList)
                {
                    if (TaskList.Count > 0)
                    {
                        System.Threading.Tasks.Task nextTask = TaskList[0];
                        lock (nextTask)
                        {
                            if (nextTask.Status == TaskStatus.Created)
                            {
                                nextTask.Start();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 通知信息类
        /// </summary>
        public class NotifyInfo
        {
            /// <summary>
            /// Resolves the property once, including non-public ones. srcName must name a property
            /// of the object, otherwise NotifyProperty stays null, and BindTo and Subscribe read
            /// the current value through it. A null notify throws here on GetType.
            /// </summary>
            public NotifyInfo(NotifyChangedObject notify, string propertyName)
            {
                Notify = notify;
                NotifyType = notify.GetType();
                PropertyName = propertyName;
                NotifyProperty = NotifyType.GetProperty(PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            }

            public Type NotifyType { get; set; } = null;
            public NotifyChangedObject Notify { get; set; } = null;
            public string PropertyName { get; set; } = "";
            public PropertyInfo NotifyProperty { get; set; } = null;
            /// <summary>
            /// The change handler made by WhenAnyValue. It is kept so the cleanup methods can
            /// detach it with -=.
            /// </summary>
            public NotifyChangedEventHandler Handler { get; set; } = null;
            public List<SubscribeInfo> SubscribeInfoList { get; set; } = new List<SubscribeInfo>();
            private readonly object lockSubscribeInfoList = new object();

            /// <summary>
            /// One queue per source record, so queued callbacks for this property run one at a time
            /// in the order the changes happened.
            /// </summary>
            public TaskBufferType SubscribeInfoTaskBuffer { get; set; } = new TaskBufferType();

            public List<AcceptInfo> AcceptInfoList { get; set; } = new List<AcceptInfo>();
            private readonly object lockAcceptInfoList = new object();
            /// <summary>
            /// These emptiness checks read Count without taking the list locks.
            /// </summary>
            public bool AcceptInfoListEmpty => AcceptInfoList.Count == 0;
            public bool SubscribeInfoListEmpty => SubscribeInfoList.Count == 0;

            /// <summary>
            /// Finds the binding for one target object, by reference, and one destination property
            /// name. BindTo uses it to skip a second identical binding.
            /// </summary>
            public AcceptInfo AcceptInfoListExist(object accept, string acceptPropertyName)
            {
                lock (lockAcceptInfoList)
                {
                    AcceptInfo existTmp = AcceptInfoList.Where(x => x.Accept == accept && x.AcceptDestPropertyName == acceptPropertyName).FirstOrDefault();
                    return existTmp;
                }
            }

            /// <summary>
            /// Ignores an AcceptInfo instance that is already in the list.
            /// </summary>
            public void AcceptInfoListAdd(AcceptInfo acceptInfo)
            {
                lock (lockAcceptInfoList)
                {
                    if (AcceptInfoList.IndexOf(acceptInfo) == -1)
                        AcceptInfoList.Add(acceptInfo);
                }
            }

            public void AcceptInfoListRemove(AcceptInfo acceptInfo)
            {

                lock (lockAcceptInfoList)
                {
                    if (AcceptInfoList.Contains(acceptInfo))
                        AcceptInfoList.Remove(acceptInfo);
                }
            }

            /// <summary>
            /// Returns true when no bindings remain, which callers can use to decide on cleanup.
            /// The inner Remove call re-enters the same lock on this thread.
            /// </summary>
            public bool AcceptInfoListRemove(object Accept, string AcceptPropertyName)
            {
                lock (lockAcceptInfoList)
                {
                    var acceptInfo = AcceptInfoList.Where(x => x.Accept == Accept && x.AcceptDestPropertyName == AcceptPropertyName).FirstOrDefault();
                    if (acceptInfo != null)
                    {
                        AcceptInfoListRemove(acceptInfo);
                    }
                    return AcceptInfoList.Count == 0;
                }
            }


            /// <summary>
            /// Lookup for subscriptions made with the two-argument callback.
            /// </summary>
            public SubscribeInfo SubscribeInfoListExist(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    SubscribeInfo existTmp = SubscribeInfoList.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                    return existTmp;
                }
            }

            /// <summary>
            /// Lookup for subscriptions made with the three-argument callback, which also receive
            /// the value sender.
            /// </summary>
            public SubscribeInfo SubscribeInfoListExist(Action<object, object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    SubscribeInfo existTmp = SubscribeInfoList.Where(x => x.ActionWithArgsWithValueSender == action).FirstOrDefault();
                    return existTmp;
                }
            }

            /// <summary>
            /// Ignores a SubscribeInfo instance that is already listed.
            /// </summary>
            public void SubscribeInfoListAdd(SubscribeInfo subscribeInfo)
            {
                lock (lockSubscribeInfoList)
                {
                    if (SubscribeInfoList.IndexOf(subscribeInfo) == -1)
                        SubscribeInfoList.Add(subscribeInfo);
                }
            }
            public void SubscribeInfoListRemove(SubscribeInfo subscribeInfo)
            {

                lock (lockSubscribeInfoList)
                {
                    if (SubscribeInfoList.Contains(subscribeInfo))
                        SubscribeInfoList.Remove(subscribeInfo);
                }
            }

            public void SubscribeInfoListClear()
            {
                lock (lockSubscribeInfoList)
                {
                    SubscribeInfoList.Clear();
                }
            }

            /// <summary>
            /// Only two-argument callbacks can match; returns true when the record has no
            /// subscriptions left.
            /// </summary>
            public bool SubscribeInfoListRemove(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    var subscribeInfo = SubscribeInfoList.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                    if (subscribeInfo != null)
                    {
                        SubscribeInfoListRemove(subscribeInfo);
                    }
                    return SubscribeInfoList.Count == 0;
                }
            }
        }
        /// <summary>
        /// One subscription. Subscribe sets exactly one of the two delegates, and SubscribeFunc
        /// prefers the three-argument one when both are present.
        /// </summary>
        public class SubscribeInfo
        {
            public Action<object, object> ActionWithArgs { get; set; } = null;
            public Action<object, object, object> ActionWithArgsWithValueSender { get; set; } = null;
            public NotifyInfo NotifyInfo { get; set; } = null;

            /// <summary>
            /// Each subscriber has its own event, so callbacks of different subscribers never wait
            /// for each other.
            /// </summary>
            public AutoResetEvent Sem { get; set; } = new AutoResetEvent(true);
        }

        /// <summary>
        /// Writes a changed source value into one target. The source's ConvertTo decides the
        /// converted value, and a failed conversion leaves the target untouched.
        /// </summary>
        public static void ValuePassFunc(NotifyChangedObject sender, AcceptInfo  _acceptInfo, object valueSender,object value)
        {
            object cv = null;   // 值转型
            if (_acceptInfo.IsList)
            {
                // List targets take the value type from the property type's first generic
                // argument, which must itself be generic with at least two arguments. For
                // ObservableCollection<KeyValuePair<object,double>> the value is converted to
                // double.
                Type type = _acceptInfo.AcceptProperty.PropertyType.GenericTypeArguments.Length > 0 ? _acceptInfo.AcceptProperty.PropertyType.GenericTypeArguments[0] : null;
                type = type.GenericTypeArguments.Length > 0 ? type.GenericTypeArguments[1] : null;
                if (type != null && sender.ConvertTo(value, type, ref cv))
                {
                    // ListAdd is invoked on the target object with the sender and the converted
                    // value. When IsList is set, ListAdd, GetListCount, ListRemoveAt and
                    // NotifyChangedTrigger must all be set, since each is invoked here.
                    _acceptInfo.ListAdd.Invoke(_acceptInfo.Accept, new object[] {valueSender, cv});
                    int count = (int)_acceptInfo.GetListCount.Invoke(_acceptInfo.Accept, null);
                    // Trims the oldest entry once the count passes MaxListCount: with 256, the
                    // 257th add removes index 0 and leaves 256 entries.
                    if (count > _acceptInfo.MaxListCount)
                        _acceptInfo.ListRemoveAt.Invoke(_acceptInfo.Accept, new object[] { 0 });
                    // Raised after adding and trimming, so listeners see the final list.
                    _acceptInfo.NotifyChangedTrigger.Invoke(_acceptInfo.Accept, null);
                }
            }
            else
            {
                // With the base ConvertTo the value passes through as it is. It must then already
                // be assignable to the property type, otherwise SetValue throws ArgumentException.
                if (sender.ConvertTo(value, _acceptInfo.AcceptProperty.PropertyType, ref cv))
                {
                    NotifyChangedObject notifyObj = _acceptInfo.Accept as NotifyChangedObject;
                    // The sender is set before the property so that the target's setter can read
                    // it. If that setter calls OnNotifyChanged, the change moves on through the
                    // target's own bindings.
                    if(notifyObj != null)
                        notifyObj.ValueSender = valueSender;
                    _acceptInfo.AcceptProperty.SetValue(_acceptInfo.Accept, cv);
                }
            }
        }

        public static void SubscribeFunc(SubscribeInfo subscribeInfo,object valueSender, object param1, object param2)
        {
            // The semaphore starts signalled. It lets one call of this subscriber run at a time,
            // whether the call came through the sync path or the queued path. A nested call on
            // the same thread runs without waiting.
            bool nested = System.Threading.Monitor.IsEntered(subscribeInfo);
            // A call nested inside this subscriber's own callback on the same thread already holds
            // the lock. Waiting there would deadlock, because the event stays unsignaled until the
            // outer call returns.
            if (!nested) subscribeInfo.Sem.WaitOne();
            try
            {
                // The lock both marks the call as in progress for the nested check above and
                // serializes callers that skipped the wait.
                lock (subscribeInfo)
                {
                    if (subscribeInfo.ActionWithArgsWithValueSender != null)
                        subscribeInfo.ActionWithArgsWithValueSender(valueSender, param1, param2);
                    else if (subscribeInfo.ActionWithArgs != null)
                        subscribeInfo.ActionWithArgs(param1, param2);
                }
            }
            finally
            {
                // Set in finally so that a callback that throws does not leave the event
                // unsignaled and block every later call of this subscriber.
                if (!nested) subscribeInfo.Sem.Set();
            }
        }

        /// <summary>
        /// Returns null when the object is not a NotifyChangedObject. Repeated calls for the same
        /// object and property return the same record, so bindings made through either call share
        /// its lists and handler.
        /// </summary>
        public static NotifyInfo WhenAnyValue<TSender>(this TSender notifyInner, string srcName)
        {
            if (!(notifyInner is NotifyChangedObject))
                return null;
            NotifyChangedObject sender = notifyInner as NotifyChangedObject;
            NotifyInfo existTmp = NotifyInfoListLookup(sender, srcName);
            if (existTmp != null)
                return existTmp;

            NotifyInfo notifyInfo = new NotifyInfo(sender, srcName);

            // The handler reads records from the raising object by e.PropertyName, not from this
            // NotifyInfo, so the one handler that AddHander keeps serves every property of that
            // object. Targets are updated first, under the accept lock, then subscribers run under
            // the subscribe lock.
            NotifyChangedEventHandler handler = (NotifyChangedObject sender, NotifyChangedEventArgs e) => {
                var notifyObj = sender;
                var existTmp = notifyObj.GetPropertyBindInfo(e.PropertyName);
                var value = e.NewValue;
                var valueSender = e.ValueSender;
                if (existTmp != null)
                {
                    notifyObj.SafetyActionAcceptInfoList(_ => {
                        if (_.Disable)
                            return;
                        foreach (var _acceptInfo in existTmp.Item3)
                        {
                            // BindTo also stores records whose destination property was not found;
                            // those have no AcceptProperty and are skipped here.
                            if (_acceptInfo.AcceptType != null && _acceptInfo.AcceptProperty != null)
                            {
                                ValuePassFunc(notifyObj, _acceptInfo,valueSender, value);
                            }
                        }
                    });
                }
                var existSubscribeTmp = notifyObj.GetPropertyBindSubscribeInfo(e.PropertyName);
                if (existSubscribeTmp != null)
                {
                    notifyObj.SafetyActionSubscribeInfoList(_ => {
                        if (_.Disable)
                            return;
                        foreach (var _subscribeInfo in existSubscribeTmp.Item3)
                        {
                            if (_subscribeInfo.ActionWithArgs != null || _subscribeInfo.ActionWithArgsWithValueSender != null)
                            {
                                // In the sync path the callback runs on the raising thread while
                                // the subscribe lock is held.
                                if (notifyObj.ForceSyncSubscribe)
                                {
                                    SubscribeFunc(_subscribeInfo, valueSender, _, value);
                                }
                                else
                                {
                                    // Each change gets its own unstarted task that captures that
                                    // change's value and sender. So quick changes 1, 2, 3 reach
                                    // the callback as 1, 2, 3, in order, through the subscriber's
                                    // own NotifyInfo queue.
                                    _subscribeInfo.NotifyInfo.SubscribeInfoTaskBuffer.TaskListAdd(
                                       new System.Threading.Tasks.Task(()=>
                                       {
                                           SubscribeFunc(_subscribeInfo, valueSender, _, value);
                                       })
                                      );
                                    // Starts the queue if it is idle; if a task is already
                                    // running, this task waits for the continuation chain.
                                    _subscribeInfo.NotifyInfo.SubscribeInfoTaskBuffer.RunTask();
                                }
                            }
                        }
                    });
                }
            };
            // Stored before attaching so the cleanup methods can later detach this exact delegate.
            notifyInfo.Handler = handler;
            // Does nothing when another handler is already attached to the object; the attached
            // one still serves this property.
            notifyInfo.Notify.AddHander(handler);
            // Registration makes later lookups for the same object and property return this
            // record.
            NotifyInfoListAdd(notifyInfo);
            return notifyInfo;
        }

        
        /// <summary>
        /// Builds an empty List of the given element type at run time; for typeof(int) it returns a
        /// new List&lt;int&gt; typed as object.
        /// </summary>
        public static object CreateListFromType(Type t)
        {
            Type genericListType = typeof(List<>);
            Type concreteListType = genericListType.MakeGenericType(t);
            object list = Activator.CreateInstance(concreteListType);
            return list;
        }

        /// <summary>
        /// 绑定方法：等号右侧通知消息，当消息发生变化后，将变化内容传递到绑定对象左侧对应名称的属性
        /// </summary>
        /// <typeparam name="TSender"></typeparam>
        /// <typeparam name="TRet"></typeparam>
        /// <param name="notifyInner"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        public static NotifyInfo WhenAnyValue<TSender, TRet>(this TSender notifyInner, System.Linq.Expressions.Expression<Func<TSender, TRet>> src)
        {
            // The lambda body must be a plain member access: x => x.Speed gives "Speed". A body
            // such as x => x.Speed + 1, or a value-type property returned as object, which adds a
            // Convert node, makes the cast throw InvalidCastException.
            if (!(notifyInner is NotifyChangedObject))
                return null;
            if (src == null || src.Body == null)
                return null;
            System.Linq.Expressions.MemberExpression body = (System.Linq.Expressions.MemberExpression)src.Body;
            string name = body.Member.Name;
            return WhenAnyValue(notifyInner, name);
        }

        /// <summary>
        /// Returns without change when this target and destination name are already bound to the
        /// record. Otherwise it copies the current source value into the target once, then
        /// registers the binding so later changes keep the target updated.
        /// </summary>
        public static void BindTo<TSender>(this NotifyInfo notifyInfo, TSender accept, string destName)
        {
            if (notifyInfo.AcceptInfoListExist(accept, destName) != null)
                return;
            
            AcceptInfo acceptInfo = new AcceptInfo();
            //闭包变量装载
            acceptInfo.NotifyInfo = notifyInfo;

            if (notifyInfo.NotifyType != null)
            {
                if (accept as TaskIOInput is TaskIOInput)
                {
                    string inStr = (accept as TaskIOInput).GetType().Name;
                    acceptInfo.Accept = accept;
                    acceptInfo.AcceptType = accept.GetType();
                }

                // Reads the current source value for the first transfer; this needs NotifyProperty
                // to be non-null.
                object src = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);

                acceptInfo.Accept = accept;
                acceptInfo.AcceptType = accept.GetType();
                if (acceptInfo.AcceptType != null)
                {
                    // Looks up the destination property, including non-public ones. When no
                    // property with that name exists the first transfer is skipped, but the
                    // binding is still registered.
                    acceptInfo.AcceptProperty = acceptInfo.AcceptType.GetProperty(destName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (acceptInfo.AcceptProperty != null)
                    {
                        // 第一次执行绑定指令时执行一次信号传送；
                        // 传入sender后接受列表将会绑定接收到的上级sender，而不是传递方sender
                        if (acceptInfo.IsList)
                            ValuePassFunc(notifyInfo.Notify, acceptInfo, notifyInfo.Notify, src);
                        else
                            ValuePassFunc(notifyInfo.Notify, acceptInfo,null, src);
                    }
                }
            }

            acceptInfo.AcceptDestPropertyName = destName;
            // Attaching the handler here covers a source whose handler was detached by an earlier
            // cleanup while the NotifyInfo was still reused.
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            // The binding goes on both the source object, where the handler finds it, and the
            // NotifyInfo, where duplicate checks and cleanup find it.
            notifyInfo.Notify.CreatePropertyBindInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, acceptInfo);
            notifyInfo.AcceptInfoListAdd(acceptInfo);
            var existTmp = accept;
            if (existTmp is NotifyChangedObject)
            {
                NotifyInfo subObj = NotifyInfoListLookup(existTmp as NotifyChangedObject, destName);
                if (subObj != null)
                {
                    AcceptInfo subInfo = subObj.AcceptInfoListExist(notifyInfo.Notify, notifyInfo.PropertyName);
                    if (subInfo != null)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Same member-access rule for the lambda as the expression form of WhenAnyValue; a null
        /// expression is ignored.
        /// </summary>
        public static void BindTo<TSender,TRet>(this NotifyInfo notifyInfo, TSender accept, System.Linq.Expressions.Expression<Func<TSender, TRet>> dest)
        {
            if (dest == null || dest.Body == null)
                return;
            System.Linq.Expressions.MemberExpression body = (System.Linq.Expressions.MemberExpression)dest.Body;
            string destName = body.Member.Name;
            BindTo(notifyInfo, accept, destName);
        }

        /// <summary>
        /// Removes the binding from both places. The handler is detached only when the source
        /// object has no bindings or subscriptions left for any property, and the record leaves the
        /// global list only when its own lists are empty, so a later WhenAnyValue creates a fresh
        /// one.
        /// </summary>
        public static void ClearBindTo<TSender>(this NotifyInfo notifyInfo, TSender accept, string destName)
        {
            notifyInfo.Notify.AcceptInfoListRemove(accept, destName);
            notifyInfo.AcceptInfoListRemove(accept, destName);
            if (notifyInfo.Notify.AcceptInfoList.Count == 0 && notifyInfo.Notify.SubscribeInfoList.Count == 0)
            {
                notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
            }
            if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
            {
                NotifyInfoListRemove(notifyInfo);
            }
        }
        
        /// <summary>
        /// Expression form of ClearBindTo; the lambda must be a plain member access such as x =&gt;
        /// x.Speed.
        /// </summary>
        public static void ClearBindTo<TSender,TRet>(this NotifyInfo notifyInfo, TSender accept, System.Linq.Expressions.Expression<Func<TSender, TRet>> dest)
        {
            if (dest == null || dest.Body == null)
                return;
            System.Linq.Expressions.MemberExpression body = (System.Linq.Expressions.MemberExpression)dest.Body;
            string destName = body.Member.Name;
            ClearBindTo(notifyInfo, accept, destName);
        }

        /// <summary>
        /// Removes a two-argument subscription: first from the source object's list for this
        /// property, dropping that property's entry when it becomes empty, then from the record.
        /// The same detach and drop rules as ClearBindTo follow.
        /// </summary>
        public static void UnSubscribe(this NotifyInfo notifyInfo, Action<object, object> action)
        {
            var subscribeTmp = notifyInfo.SubscribeInfoListExist(action);
            notifyInfo.Notify.SafetyActionSubscribeInfoList((NotifyChangedObject obj) =>
            {
                var entry = obj.GetPropertyBindSubscribeInfo(notifyInfo.PropertyName);
                // Remove returns false when the entry is not in the list, so the property entry is
                // dropped only after an actual removal that left it empty.
                if (entry != null && subscribeTmp != null && entry.Item3.Remove(subscribeTmp) && entry.Item3.Count == 0)
                    obj.SubscribeInfoList.Remove(entry);
            });
            notifyInfo.SubscribeInfoListRemove(action);
            if (notifyInfo.Notify.AcceptInfoList.Count == 0 && notifyInfo.Notify.SubscribeInfoList.Count == 0)
            {
                notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
            }
            if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
            {
                NotifyInfoListRemove(notifyInfo);
            }
        }

        /// <summary>
        /// Clears every subscription of every record registered for this object, while accept
        /// bindings stay in place. Removing records during the pass is possible because
        /// NotifyInfoListSafetyFor iterates over a copy.
        /// </summary>
        public static void ClearSubscribe(this NotifyChangedObject obj)
        {
            obj.NotifyInfoListSafetyFor(notifyInfo => { 
                notifyInfo.Notify.SubscribeInfoListClear();

                notifyInfo.SubscribeInfoListClear();

                if (notifyInfo.Notify.AcceptInfoList.Count == 0 && notifyInfo.Notify.SubscribeInfoList.Count == 0)
                {
                    notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
                }
                if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
                {
                    NotifyInfoListRemove(notifyInfo);
                }
            });
        }

        /// <summary>
        /// Ignores a delegate that is already subscribed to the record. With actionWhenBinding, the
        /// action first runs once on the calling thread with the source object and its current
        /// value, before registration, without the semaphore or the queue. For a property holding 3
        /// this calls action(obj, 3) right away; later changes arrive through the handler.
        /// </summary>
        public static void Subscribe(this NotifyInfo notifyInfo, Action<object,object> action, bool actionWhenBinding = true)
        {
            if (notifyInfo.SubscribeInfoListExist(action) != null)
                return;

            SubscribeInfo subscribeInfo = new SubscribeInfo();
            //闭包变量装载
            subscribeInfo.NotifyInfo = notifyInfo;

            if (actionWhenBinding)
            {
                if (notifyInfo.NotifyType != null)
                {
                    if (action != null)
                    {
                        object src = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);

                        action(notifyInfo.Notify, src);
                    }
                }
            }
            subscribeInfo.ActionWithArgs = action;
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            notifyInfo.Notify.CreatePropertyBindSubscribeInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, subscribeInfo);
            // Registered in both places, like BindTo, so that both the handler and cleanup can
            // find it.
            notifyInfo.SubscribeInfoListAdd(subscribeInfo);
        }
        /// <summary>
        /// The first call made during subscription passes null as the value sender. Later calls
        /// pass the ValueSender of each change event, the endpoint given to OnNotifyChanged.
        /// </summary>
        public static void Subscribe(this NotifyInfo notifyInfo, Action<object, object, object> action, bool actionWhenBinding = true)
        {
            if (notifyInfo.SubscribeInfoListExist(action) != null)
                return;

            SubscribeInfo subscribeInfo = new SubscribeInfo();
            //闭包变量装载
            subscribeInfo.NotifyInfo = notifyInfo;

            if (actionWhenBinding)
            {
                if (notifyInfo.NotifyType != null)
                {
                    if (action != null)
                    {
                        object src = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);

                        action(null, notifyInfo.Notify, src);
                    }
                }
            }
            subscribeInfo.ActionWithArgsWithValueSender = action;
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            notifyInfo.Notify.CreatePropertyBindSubscribeInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, subscribeInfo);
            notifyInfo.SubscribeInfoListAdd(subscribeInfo);
        }

        /// <summary>
        /// One binding target: the object, its destination property and, for list targets, the
        /// reflected methods that ValuePassFunc invokes on the object.
        /// </summary>
        public class AcceptInfo
        {
            public Type AcceptType { get; set; } = null;
            public PropertyInfo AcceptProperty { get; set; } = null;
            public object Accept { get; set; } = null;
            public string AcceptDestPropertyName { get; set; }
            /// <summary>
            /// BindTo leaves this false, so unless other code sets it and the list methods, values
            /// are written through AcceptProperty.SetValue.
            /// </summary>
            public bool IsList { get; set; } = false;
            public MethodInfo ListAdd { get; set; } = null;
            public MethodInfo ListRemove { get; set; } = null;
            public MethodInfo ListRemoveAt { get; set; } = null;
            public MethodInfo ListClear { get; set; } = null;
            public MethodInfo GetListCount { get; set; } = null;
            public MethodInfo NotifyChangedTrigger { get; set; } = null;
            /// <summary>
            /// Upper bound kept by ValuePassFunc for list targets, enforced by removing index 0
            /// once after each add that passes it.
            /// </summary>
            public int MaxListCount { get; set; } = 256;
            /// <summary>
            /// Back reference to the source record this binding belongs to.
            /// </summary>
            public NotifyInfo NotifyInfo { get; set; } = null;
        }
    }
}
