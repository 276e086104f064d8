/*
 * Provides the rule model's shared helpers: a locked table that relays values among VariateNode
 * instances sharing a key, reflection-based value conversion and type-compatibility checks, a WPF
 * outline-intersection helper, and a small property-binding system. In that system WhenAnyValue
 * creates or reuses one NotifyInfo per watched object and property name, kept in the static
 * NotifyInfoList. BindTo or Subscribe then record a target both in that NotifyInfo and in the
 * watched object's per-property tables, and attach the handler. When a property setter calls
 * OnNotifyChanged, the handler finds the tables by property name, converts and writes each bound
 * target property, and runs each subscription through SubscribeFunc. ClearBindTo, UnSubscribe and
 * ClearSubscribe undo these records, detach the handler once the object has nothing left, and drop
 * emptied NotifyInfo entries, so WhenAnyValue must run before any bind or subscribe call that uses
 * its result.
 */
using BradeZo.Dispatch;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using System;
using System.Collections.Generic; 
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows; 
using System.Windows.Media;

namespace BradeZo.Model.Rule
{
    /// <summary>
    /// 辅助方法类
    /// </summary>
    public static class Assist
    {
        /// <summary>
        /// Maps a key to the nodes that share that variable. Every method that touches it takes
        /// variateDicLock, so adds, removals, clears and triggers on the table do not interleave
        /// across threads.
        /// </summary>
        static Dictionary<string, List<VariateNode>> VariateDic = new Dictionary<string, List<VariateNode>>();
        static readonly object variateDicLock = new object();
        /// <summary>
        /// 变量表添加
        /// </summary>
        /// <param name="key"></param>
        /// <param name="varirableNode"></param>
        public static void VariateDicAdd(string key, VariateNode node)
        {
            lock (variateDicLock)
            {
                // A new key gets a one-element list, while an existing key has the node appended.
                // Adding the same node twice leaves it in the list twice, and each later
                // VariateDicAction call then reaches it twice.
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
                        List<VariateNode> nodes = new List<VariateNode>();
                        nodes.Add(node);
                        VariateDic.Add(key, nodes);
                    }
                }
            }
        }

        /// <summary>
        /// 变量表移除
        /// </summary>
        /// <param name="key"></param>
        /// <param name="node"></param>
        public static void VariateDicRemove(string key, VariateNode node)
        {
            lock (variateDicLock)
            {
                // Only the first occurrence of node is removed, and the key stays even when its
                // list becomes empty; VariateDicAction skips such keys through its Count check.
                if (VariateDic.ContainsKey(key))
                {
                    if (VariateDic[key] != null && VariateDic[key].Contains(node))
                        VariateDic[key].Remove(node);
                }
            }
        }

        /// <summary>
        /// 变量表清除
        /// </summary>
        public static void VariateDicClear()
        {
            lock (variateDicLock)
            {
                // Drops every key and node at once; nodes added afterwards start from an empty
                // table.
                VariateDic.Clear();
            }
        }

        /// <summary>
        /// 变量表触发
        /// </summary>
        /// <param name="key"></param>
        /// <param name="node"></param>
        /// <param name="value"></param>
        public static void VariateDicAction(string key, VariateNode node, object value, bool readFlag = false)
        {
            lock (variateDicLock)
            {
                // A missing key, a null list or an empty list makes the call do nothing, so
                // triggering a variable no node has registered is harmless.
                if (VariateDic.ContainsKey(key) && VariateDic[key] != null && VariateDic[key].Count > 0)
                {
                    var variateNodes = VariateDic[key];
                    // Write direction example: key "x" holds [A, B, C] and A calls with value 5,
                    // so B and C each get TriggerOutputValue(5) while A, the caller, is skipped.
                    // TriggerOutputValue runs while the table lock is held, so these calls finish
                    // before another thread can change the table.
                    foreach (var _node in variateNodes)
                    {
                        if (_node != node)
                        {
                            // With readFlag the direction flips and value is ignored: for [A, B,
                            // C] called by A, A receives B's currentValue, the first other node in
                            // list order, and the method returns at once without visiting C.
                            if (readFlag)
                            {
                                node.TriggerOutputValue(_node.currentValue);
                                return;
                            }
                            _node.TriggerOutputValue(value);
                        }
                    }
                }
            }
        }







        /// <summary>
        /// The eleven built-in numeric primitives. char and bool are absent, so IsNumericType is
        /// false for them and ConvertTo and TypeCheck handle them through their other branches.
        /// </summary>
        private static readonly HashSet<Type> NumericTypes = new HashSet<Type>()
        {
            typeof(sbyte), typeof(byte), typeof(ushort), typeof(uint), typeof(ulong),
            typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal)
        };



        /// <summary>
        /// 获取缓存类
        /// </summary>
        /// <param name="info"></param>
        /// <param name="name"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static HelperInfo Append(this HelperInfo info, string name, string message)
        {
            // A null receiver yields a fresh HelperInfo, so a chain can begin from a null
            // variable, but the caller must keep the result, e.g. h = h.Append("step", "ok"),
            // because h itself is not changed by the call.
            if (info == null) info = new HelperInfo();
            info.AddItem(name, message);
            return info;
        }

        /// <summary>
        /// 获取缓存类
        /// </summary>
        /// <param name="info"></param>
        /// <param name="name"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static HelperInfo Append(this HelperInfo info, string message)
        {
            // Same null handling as the named overload; the item has no name, so
            // HelperInfo.ToString prints only its message.
            if (info == null) info = new HelperInfo();
            info.AddItem(message);
            return info;
        }


        /// <summary>
        /// 字符串化缓存类
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string ToString(this HelperInfo info)
        {
            // A null HelperInfo becomes "" instead of throwing; a non-null one resolves to the
            // instance ToString, which joins the items with CRLF.
            if (info == null) return "";
            return info.ToString();
        }

        /// <summary>
        /// 获取属性的别名
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string GetNameAlias(this System.Reflection.PropertyInfo property)
        {
            // Reads NameAliasAttribute from the property; a property without it gives "" rather
            // than null, so callers can test the result with string.IsNullOrEmpty.
            NameAliasAttribute nameAlias = (NameAliasAttribute)Attribute.GetCustomAttribute(property, typeof(NameAliasAttribute));
            if (nameAlias == null) return "";
            return nameAlias.Name;
        }

        /// <summary>
        /// 转换
        /// 会尝试将值转换为字符串格式
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <param name="valType"></param>
        /// <param name="value"></param>
        /// <param name="_out"></param>
        /// <returns></returns>
        public static bool ConvertTo<T>(Type target, Type valType, object value, ref object _out)
        {
            // The type-based rules run first and their success is returned as is. Only when they
            // reject the pair is a string value parsed again through To<T>; any exception on that
            // path, such as value.ToString() on a null value, turns into false.
            if (ConvertTo(target, valType, value, ref _out)) return true;
            try
            {
                if (valType == typeof(string))
                {
                    _out = value.ToString().To<T>();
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
        /// 绑定类型转换处理
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ConvertTo(Type target, Type valType, object value, ref object _out)
        {
            // Checks run top to bottom and the first match wins. Identical types, an object
            // target, and a nullable target fed its own underlying type pass the value through
            // untouched, since a boxed int can be stored into an int? property by reflection.
            if (target == valType) { _out = value; return true; }
            else if (target == typeof(object)) { _out = value; return true; }
            else if (target == typeof(bool?) && valType == typeof(bool)) { _out = value; return true; }
            else if (target == typeof(int?) && valType == typeof(int)) { _out = value; return true; }
            else if (target == typeof(float?) && valType == typeof(float)) { _out = value; return true; }
            else if (target == typeof(double?) && valType == typeof(double)) { _out = value; return true; }
            else if (target == typeof(long?) && valType == typeof(long)) { _out = value; return true; }
            else if (target == typeof(byte?) && valType == typeof(byte)) { _out = value; return true; }

            else if (valType == typeof(System.Collections.ObjectModel.ObservableCollection<string>) && target == typeof(string))
            {
                // Both collection branches must come before the general string rule below, which
                // would otherwise turn the collection into its type name through ToString. Here
                // the list is serialised as JSON array text, e.g. ["a","b"].
                var val = value as System.Collections.ObjectModel.ObservableCollection<string>;
                var jsonStr = Newtonsoft.Json.Linq.JArray.FromObject(val);
                _out = jsonStr?.ToString();
                return true;
            }
            else if (target == typeof(System.Collections.ObjectModel.ObservableCollection<string>) && valType == typeof(string))
            {
                // The reverse direction parses JSON array text into a new
                // ObservableCollection<string>. Text that is not a JSON array makes JArray.Parse
                // throw, and with no catch around this branch the exception reaches the caller.
                var jsonStr = Newtonsoft.Json.Linq.JArray.Parse((value as string));
                _out = jsonStr.ToObject<System.Collections.ObjectModel.ObservableCollection<string>>();
                return true;
            }
            else if (target == typeof(string)) { _out = value?.ToString(); return true; }

            else if (target.IsNumericType() && valType.IsNumericType() || (target.IsNumericType() && valType == typeof(object)))
            {
                // Nullable numeric target: a null value stays null, anything else goes through
                // Convert to the underlying type and is boxed. E.g. 3.7 into int? becomes 4
                // because Convert.ToInt32 rounds to nearest, and 2.5 becomes 2 because halves
                // round to even.
                if (Nullable.GetUnderlyingType(target) != null)
                {
                    if (value == null) { _out = null; return true; }
                    try
                    {
                        if (target == typeof(sbyte))
                            _out = Convert.ToSByte(value);
                        else if (target == typeof(byte))
                            _out = Convert.ToByte(value);
                        else if (target == typeof(ushort))
                            _out = Convert.ToUInt16(value);
                        else if (target == typeof(uint))
                            _out = Convert.ToUInt32(value);
                        else if (target == typeof(ulong))
                            _out = Convert.ToUInt64(value);
                        else if (target == typeof(short))
                            _out = Convert.ToInt16(value);
                        else if (target == typeof(int))
                            _out = Convert.ToInt32(value);
                        else if (target == typeof(long))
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
                        else if (target == typeof(ushort?))
                            _out = Convert.ToUInt16(value);
                        else if (target == typeof(uint?))
                            _out = Convert.ToUInt32(value);
                        else if (target == typeof(ulong?))
                            _out = Convert.ToUInt64(value);
                        else if (target == typeof(short?))
                            _out = Convert.ToInt16(value);
                        else if (target == typeof(int?))
                            _out = Convert.ToInt32(value);
                        else if (target == typeof(long?))
                            _out = Convert.ToInt64(value);
                        else if (target == typeof(float?))
                            _out = Convert.ToSingle(value);
                        else if (target == typeof(double?))
                            _out = Convert.ToDouble(value);
                        else if (target == typeof(decimal?))
                            _out = Convert.ToDecimal(value);


                        // Out-of-range input, e.g. 300 into byte?, makes Convert throw
                        // OverflowException, which the catch turns into false with _out left as it
                        // was.
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {
                    // A null value for a non-nullable numeric target becomes zero of that exact
                    // type, e.g. (int)0 or (decimal)0, so the boxed type matches what the property
                    // setter expects.
                    if (value == null)
                    {
                        try
                        {
                            if (target == typeof(sbyte))
                                _out = (sbyte)0;
                            else if (target == typeof(byte))
                                _out = (byte)0;
                            else if (target == typeof(ushort))
                                _out = (ushort)0;
                            else if (target == typeof(uint))
                                _out = (uint)0;
                            else if (target == typeof(ulong))
                                _out = (ulong)0;
                            else if (target == typeof(short))
                                _out = (short)0;
                            else if (target == typeof(int))
                                _out = (int)0;
                            else if (target == typeof(long))
                                _out = (long)0;
                            else if (target == typeof(float))
                                _out = (float)0;
                            else if (target == typeof(double))
                                _out = (double)0;
                            else if (target == typeof(decimal))
                                _out = (decimal)0;

                            else if (target == typeof(sbyte?))
                                _out = Convert.ToSByte(value);
                            else if (target == typeof(byte?))
                                _out = Convert.ToByte(value);
                            else if (target == typeof(ushort?))
                                _out = Convert.ToUInt16(value);
                            else if (target == typeof(uint?))
                                _out = Convert.ToUInt32(value);
                            else if (target == typeof(ulong?))
                                _out = Convert.ToUInt64(value);
                            else if (target == typeof(short?))
                                _out = Convert.ToInt16(value);
                            else if (target == typeof(int?))
                                _out = Convert.ToInt32(value);
                            else if (target == typeof(long?))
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
                        // Non-null values for non-nullable targets use the same Convert calls: 3.7
                        // into int gives 4, a string "12" arriving with valType object gives 12
                        // for an int target, and -1 into uint overflows and returns false.
                        try
                        {
                            if (target == typeof(sbyte))
                                _out = Convert.ToSByte(value);
                            else if (target == typeof(byte))
                                _out = Convert.ToByte(value);
                            else if (target == typeof(ushort))
                                _out = Convert.ToUInt16(value);
                            else if (target == typeof(uint))
                                _out = Convert.ToUInt32(value);
                            else if (target == typeof(ulong))
                                _out = Convert.ToUInt64(value);
                            else if (target == typeof(short))
                                _out = Convert.ToInt16(value);
                            else if (target == typeof(int))
                                _out = Convert.ToInt32(value);
                            else if (target == typeof(long))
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
                            else if (target == typeof(ushort?))
                                _out = Convert.ToUInt16(value);
                            else if (target == typeof(uint?))
                                _out = Convert.ToUInt32(value);
                            else if (target == typeof(ulong?))
                                _out = Convert.ToUInt64(value);
                            else if (target == typeof(short?))
                                _out = Convert.ToInt16(value);
                            else if (target == typeof(int?))
                                _out = Convert.ToInt32(value);
                            else if (target == typeof(long?))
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
                // Last branch, for non-numeric targets such as bool or DateTime: only a string
                // source is tried, parsed with To(target). Because To returns null instead of
                // throwing, a failed parse still returns true with _out null, while any other
                // source type returns false.
                try
                {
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

        /// <summary>
        /// 是否是数字类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static bool IsNumericType(this Type type)
        {
            // Accepts both T and T?; for a non-nullable type GetUnderlyingType gives null and
            // HashSet.Contains(null) is simply false, so int? is numeric and string is not, with
            // no extra null check.
            return NumericTypes.Contains(type) || NumericTypes.Contains(Nullable.GetUnderlyingType(type));
        }
        /// <summary>
        /// 绑定类型判断
        /// </summary>
        /// <typeparam name="TSender"></typeparam>
        /// <typeparam name="TRet"></typeparam>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool Is<T>(this Type type) where T : struct
        {
            // True for exactly T or Nullable<T>: typeof(int?).Is<int>() is true, while
            // typeof(long).Is<int>() is false.
            if (typeof(T) == type) return true;
            if (typeof(T?) == type) return true;
            return false;
        }

        /// <summary>
        /// 类型判断
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="outputType"></param>
        /// <param name="inputType"></param>
        /// <returns></returns>
        public static bool TypeCheck<T>(Type outputType, Type inputType)
        {
            // Decides whether a value of outputType may feed an input of inputType, with the same
            // groups ConvertTo handles: exact match, object inputs, a primitive and its nullable
            // form, string inputs fed by one of six primitives, and numeric pairs. E.g. double
            // output into an int? input passes by the numeric rule, but string output into an int
            // input fails.
            if (outputType == inputType) return true;
            else if (inputType == typeof(object)) return true;
            else if (inputType.Is<bool>() && outputType.Is<bool>()) return true;
            else if (inputType.Is<int>() && outputType.Is<int>()) return true;
            else if (inputType.Is<float>() && outputType.Is<float>()) return true;
            else if (inputType.Is<double>() && outputType.Is<double>()) return true;
            else if (inputType.Is<long>() && outputType.Is<long>()) return true;
            else if (inputType.Is<byte>() && outputType.Is<byte>()) return true;
            else if (inputType == typeof(string) &&
                (outputType.Is<bool>() ||
                outputType.Is<int>() ||
                outputType.Is<float>() ||
                outputType.Is<double>() ||
                outputType.Is<long>() ||
                outputType.Is<byte>())) return true;

            else if (outputType.IsNumericType() && inputType.IsNumericType() || (inputType.IsNumericType() && outputType == typeof(object))) return true;
            // Everything else, such as a bool output into an int input, is rejected.
            return false;
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T To<T>(this IConvertible obj)
        {
            // Convert.ChangeType cannot target Nullable<T> itself, so a nullable T is converted to
            // its underlying type and the boxed result unboxes into T?. Every failure returns
            // default, which is null for T? and zero for value types, so "abc".To<int>() gives 0,
            // the same as "0".
            Type t = typeof(T);
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(System.Nullable<>)))
            {
                if (obj == null)
                {
                    return (T)(object)null;
                }
                else
                {
                    try
                    {
                        return (T)Convert.ChangeType(obj, Nullable.GetUnderlyingType(t));
                    }
                    catch
                    {
                        return default;
                    }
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
        /// 类型转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T To<T>(this object obj)
        {
            // Same rules as the IConvertible overload for any object. Convert.ChangeType needs the
            // value to implement IConvertible unless it already has the target type; otherwise it
            // throws and the catch returns default.
            Type t = typeof(T);
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Nullable<>)))
            {
                if (obj == null)
                {
                    return (T)(object)null;
                }
                else
                {
                    try
                    {

                        return (T)Convert.ChangeType(obj, Nullable.GetUnderlyingType(t));

                    }
                    catch
                    {
                        return default;
                    }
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
        /// 类型转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object To(this object obj, Type type)
        {
            // Runtime-type form used by ConvertTo. Any failure returns null, even for a value-type
            // target, so the caller receives null rather than a zero.
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)))
            {
                if (obj == null)
                {
                    return null;
                }
                else
                {
                    try
                    {
                        return Convert.ChangeType(obj, Nullable.GetUnderlyingType(type));

                    }
                    catch
                    {
                        return null;
                    }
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
        /// Approximates where the outlines of two shapes cross. Shapes that overlap along a stretch
        /// give one point in the middle of that stretch rather than two end points, and the body
        /// runs lazily, only when the result is enumerated.
        /// </summary>
        public static IEnumerable<Point> GetIntersectionPoints(Geometry g1, Geometry g2)
        {
            // Widening with a 1-unit pen turns even a bare line into a thin area, so the
            // intersection of two crossing lines is a small patch instead of an empty result.
            var og1 = g1.GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
            var og2 = g2.GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
            var cg = new CombinedGeometry(GeometryCombineMode.Intersect, og1, og2);
            // Flattening replaces curves with line segments, leaving one closed figure per overlap
            // patch.
            var pg = cg.GetFlattenedPathGeometry();
            //获取交点
            foreach (PathFigure figure in pg.Figures)
            {
                // Each patch is reduced to the centre of its bounding box. Example: two lines
                // crossing at (10,10) overlap in a patch spanning about 9.5 to 10.5 on each axis,
                // whose centre is (10,10).
                var fig = new PathGeometry(new PathFigure[] { figure }).Bounds;
                yield return new Point(fig.Left + fig.Width / 2, fig.Top + fig.Height / 2);
            }

        }





        /// <summary>
        /// Global cache of NotifyInfo objects, one per watched object and property name.
        /// WhenAnyValue reuses an entry from here, and the clear methods drop an entry once it has
        /// neither bindings nor subscriptions.
        /// </summary>
        public static List<NotifyInfo> NotifyInfoList = new List<NotifyInfo>();
        static readonly object lockNotifyInfoList = new object();
        /// <summary>
        /// 通知消息列表添加
        /// </summary>
        /// <param name="notifyInfo"></param>
        public static void NotifyInfoListAdd(NotifyInfo notifyInfo)
        {
            lock (lockNotifyInfoList)
            {
                // NotifyInfo does not override Equals, so this de-duplicates by reference: the
                // same instance is listed once, but two instances for the same object and property
                // would both be kept.
                if (NotifyInfoList.IndexOf(notifyInfo) == -1)
                    NotifyInfoList.Add(notifyInfo);
            }
        }

        /// <summary>
        /// 通知消息列表移除
        /// </summary>
        /// <param name="notifyInfo"></param>
        public static void NotifyInfoListRemove(NotifyInfo notifyInfo)
        {
            lock (lockNotifyInfoList)
            {
                if (NotifyInfoList.Contains(notifyInfo))
                    NotifyInfoList.Remove(notifyInfo);
            }
        }

        /// <summary>
        /// 通知消息列表查找已存在的通知消息
        /// </summary>
        /// <param name="notifyObj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static NotifyInfo NotifyInfoListLookup(NotifyChangedObject obj, string name)
        {
            lock (lockNotifyInfoList)
            {
                // Matches the object by reference and the property by exact, case-sensitive name;
                // returns null when nothing watches that pair.
                var existTmp = NotifyInfoList.Where(x => x.Notify == obj && x.PropertyName == name).FirstOrDefault();
                return existTmp;
            }
        }

        /// <summary>
        /// 线程安全指定对象操作
        /// </summary>
        /// <param name="notifyObj"></param>
        /// <param name="action"></param>
        public static void NotifyInfoListSafetyFor(this NotifyChangedObject obj, Action<NotifyInfo> action)
        {
            lock (lockNotifyInfoList)
            {
                // ToList takes a snapshot, so action may call NotifyInfoListRemove on the entry it
                // receives. Monitor locks are re-entrant on one thread, so that nested lock does
                // not deadlock, and changing the live list does not disturb this loop.
                var existTmpList = NotifyInfoList.Where(x => x.Notify == obj).ToList();
                foreach (var existTmp in existTmpList)
                {
                    action.Invoke(existTmp);
                }
            }
        }


        /// <summary>
        /// 在运行时使用反射创建泛型列表
        /// </summary>
        /// <param name="t">泛型类型</param>
        /// <returns></returns>
        public static object CreateListFromType(Type t)
        {
            // 1. Get System.Type for List<>
            Type listType = typeof(List<>);
            // 2. Create constructed type List<t> using MakeGenericType.
            Type constructedListType = listType.MakeGenericType(t);
            // 3. Create an instance using Activator.
            object instanceOfMyType = Activator.CreateInstance(constructedListType);
            // Example: typeof(int) yields an empty List<int> typed as object; callers cast it or
            // use it through IList.
            return instanceOfMyType;
        }



        /// <summary>
        /// 绑定绑定值变化时，根据字段名激活通知，性能略差
        /// </summary>
        /// <typeparam name="TSender"></typeparam>
        /// <param name="notifyInner"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static NotifyInfo WhenAnyValue<TSender>(this TSender notifyInner, string srcName)
        {
            // Objects that are not NotifyChangedObject cannot be watched, so null is returned for
            // them.
            if (!(notifyInner is NotifyChangedObject)) return null;
            var notifyObj = notifyInner as NotifyChangedObject;
            // Reusing the cached entry keeps one handler and one set of binding lists per object
            // and property, however often WhenAnyValue is called for the same pair.
            var existTmp = NotifyInfoListLookup(notifyObj, srcName);
            if (existTmp != null) return existTmp;
            NotifyInfo notifyInfo = new NotifyInfo(notifyObj, srcName);

            // Runs synchronously on the thread that raised NotifyChanged, inside the setter that
            // called OnNotifyChanged, so bound targets are written and subscriptions run before
            // that setter returns.
            NotifyChangedEventHandler handler = (NotifyChangedObject sender, NotifyChangedEventArgs e) =>
            {
                var notifyObj = sender;
                // The tables are found by the property name carried in the event, not by this
                // NotifyInfo's own name; if neither table has an entry for that name, the change
                // is ignored.
                var existTmp = notifyObj.GetPropertyBindInfo(e.PropertyName);
                var value = e.NewValue;
                var valueSender = e.ValueSender;

                if (existTmp != null)
                {
                    // Bindings are pushed while the source's binding-list lock is held, so a
                    // concurrent BindTo or ClearBindTo on the same object waits until this loop
                    // ends.
                    notifyObj.SafetyActionAcceptInfoList((NotifyChangedObject obj) =>
                    {
                        // While the source is disabled the change is dropped for bindings, and it
                        // is not replayed when Disable is cleared.
                        if (obj.Disable) return;
                        foreach (var acceptInfo in existTmp.Item3)
                        {
                            // Bindings whose destination property was not found by reflection stay
                            // registered but are skipped here.
                            if (acceptInfo.AcceptType != null && acceptInfo.AcceptProperty != null)
                            {
                                // valueSender is the endpoint the setter passed to
                                // OnNotifyChanged, handed on so the target can see where the value
                                // came from.
                                ValuePassFunc(notifyObj, acceptInfo, valueSender, value);
                            }
                        }
                    });
                }
                // Subscriptions run after all bindings for this change, so a callback already sees
                // the bound targets holding the new value.
                var existSubscribeTmp = notifyObj.GetPropertyBindSubscribeInfo(e.PropertyName);
                if (existSubscribeTmp != null)
                {
                    notifyObj.SafetyActionSubscribeInfoList((NotifyChangedObject obj) =>
                    {
                        if (obj.Disable) return;
                        foreach (var subscribeInfo in existSubscribeTmp.Item3)
                        {
                            if (subscribeInfo.ActionWithArgs != null || subscribeInfo.ActionWithArgsWithValueSender != null)
                            {
                                // notifyObj becomes the callback's first value argument and the
                                // new value the second; SubscribeFunc serialises calls per
                                // subscription.
                                SubscribeFunc(subscribeInfo, valueSender, notifyObj, value);


                            }

                        }
                    });
                }


            };
            // The delegate is stored before it is attached so BindTo, Subscribe and the clear
            // methods can later attach and detach this exact instance.
            notifyInfo.Handler = handler;
            notifyInfo.Notify.AddHander(handler);

            // Cached only after the handler exists, so entries returned by NotifyInfoListLookup
            // carry their handler.
            NotifyInfoListAdd(notifyInfo);
            return notifyInfo;
        }

        public static void ValuePassFunc(NotifyChangedObject sender, AcceptInfo _acceptInfo, object valueSender, object value)
        {
            object _out = null;
            // Conversion uses the source object's virtual ConvertTo, whose base version passes the
            // value unchanged; without an override, a value whose type differs from the
            // destination property makes SetValue throw ArgumentException.
            if (sender.ConvertTo(value, _acceptInfo.AcceptProperty.PropertyType, ref _out))
            {
                var acceptObj = _acceptInfo.Accept as NotifyChangedObject;
                // The target's ValueSender is set before SetValue, so it is already in place while
                // the target's setter runs; targets that are not NotifyChangedObject just receive
                // the value.
                if (acceptObj != null) acceptObj.ValueSender = valueSender;
                _acceptInfo.AcceptProperty.SetValue(_acceptInfo.Accept, _out);

            }
        }
        public static void SubscribeFunc(SubscribeInfo subscribeInfo, object valueSender, object param1, object param2)
        {
            // The event starts signalled, so the first call passes. WaitOne and Set around the
            // call let only one thread at a time run this subscription's action, and callers on
            // other threads block until it returns. A nested call on the same thread runs
            // without waiting.
            bool nested = System.Threading.Monitor.IsEntered(subscribeInfo);
            if (!nested) subscribeInfo.Sem.WaitOne();
            try
            {
                lock (subscribeInfo)
                {
                    // When both callbacks are set, the three-argument one runs and the
                    // two-argument one is skipped.
                    if (subscribeInfo.ActionWithArgsWithValueSender != null)
                        subscribeInfo.ActionWithArgsWithValueSender.Invoke(valueSender, param1, param2);
                    else if (subscribeInfo.ActionWithArgs != null)
                        subscribeInfo.ActionWithArgs.Invoke(param1, param2);
                }
            }
            finally
            {
                if (!nested) subscribeInfo.Sem.Set();
            }
        }



        /// <summary>
        /// 绑定值变化时，激活通知
        /// </summary>
        /// <typeparam name="TSender"></typeparam>
        /// <typeparam name="TRet"></typeparam>
        /// <param name="notifyInner"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        public static NotifyInfo WhenAnyValue<TSender, TRet>(this TSender notifyInner, System.Linq.Expressions.Expression<Func<TSender, TRet>> src)
        {
            if (!(notifyInner is NotifyChangedObject)) return null;
            if (src == null || src.Body == null) return null;
            // The body must be a plain member access such as x => x.Speed, which gives "Speed";
            // any other body makes this cast throw InvalidCastException.
            System.Linq.Expressions.MemberExpression expression = (System.Linq.Expressions.MemberExpression)src.Body;
            string srcName = expression.Member.Name;
            return WhenAnyValue(notifyInner, srcName);
        }


        /// <summary>
        /// 绑定
        /// </summary>
        /// <typeparam name="TSender"></typeparam>
        /// <param name="notifyInfo"></param>
        /// <param name="accept"></param>
        /// <param name="destName"></param>
        public static void BindTo<TSender>(this NotifyInfo notifyInfo, TSender accept, string destName)
        {
            // A null NotifyInfo or target is ignored, and an existing binding for the same target
            // object and destination name returns early, so repeating BindTo neither duplicates
            // the binding nor repeats the initial push.
            if (notifyInfo == null || accept == null) return;
            var existTmp = notifyInfo.AcceptInfoListExist(accept, destName);
            if (existTmp != null) return;


            ///新的绑定
            AcceptInfo acceptInfo = new AcceptInfo();
            acceptInfo.NotifyInfo = notifyInfo;
            ///当类型匹配时创建绑定
            if (notifyInfo.NotifyType != null)
            {

                ///当源类型匹配时
                object notifyPropertyValue;
                ///当类型匹配时
                if (accept is RuleTriggerIOInput triggerIO)
                {
                    var bindType = triggerIO.GetType().Name;
                    ///新建信息
                    acceptInfo.Accept = accept;
                    acceptInfo.AcceptType = accept.GetType();
                }
                ///其他类型
                notifyPropertyValue = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);

                ///新建信息
                acceptInfo.Accept = accept;
                acceptInfo.AcceptType = accept.GetType();

                ///赋值一次
                if (acceptInfo.AcceptType != null)
                {
                    // The destination lookup includes non-public instance properties. A name with
                    // no match leaves AcceptProperty null, so no initial push happens and the
                    // handler later skips this binding.
                    acceptInfo.AcceptProperty = acceptInfo.AcceptType.GetProperty(destName,
                         System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                         System.Reflection.BindingFlags.NonPublic);
                    if (acceptInfo.AcceptProperty != null)
                    {
                        // Initial synchronisation: the target receives the source's current value
                        // immediately, with a null value sender, before any change has been
                        // notified.
                        ValuePassFunc(notifyInfo.Notify, acceptInfo, null, notifyPropertyValue);
                    }
                }
            }
            acceptInfo.AcceptDestPropertyName = destName;
            // Attaching is a no-op when a handler is already on the object. The binding is then
            // recorded in the object's per-property table, which the handler reads, and in this
            // NotifyInfo's list, which the duplicate check above and ClearBindTo read.
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            notifyInfo.Notify.CreatePropertyBindInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, acceptInfo);
            notifyInfo.AcceptInfoListAdd(acceptInfo);
            var obj = accept;
            //绑定对象是发送对象
            if (obj is NotifyChangedObject notify)
            {
                var existNotifyTmp = NotifyInfoListLookup(notify, destName);
                if (existNotifyTmp != null)
                {
                    var existAcceptInfoTmp = existNotifyTmp.AcceptInfoListExist(notifyInfo.Notify, notifyInfo.PropertyName);
                    if (existAcceptInfoTmp != null)
                    {

                    }
                }
            }


        }

        /// <summary>
        /// 绑定
        /// </summary>
        /// <typeparam name="TSender"></typeparam>
        /// <typeparam name="TRet"></typeparam>
        /// <param name="notifyInfo"></param>
        /// <param name="accept"></param>
        /// <param name="dest"></param>
        public static void BindTo<TSender, TRet>(this NotifyInfo notifyInfo, TSender accept, System.Linq.Expressions.Expression<Func<TSender, TRet>> dest)
        {
            if (dest == null || dest.Body == null) return;
            // Same member-expression rule as WhenAnyValue: dest => dest.Value binds to "Value".
            System.Linq.Expressions.MemberExpression expression = (System.Linq.Expressions.MemberExpression)dest.Body;
            string destName = expression.Member.Name;
            BindTo(notifyInfo, accept, destName);
        }



        /// <summary>
        /// 解绑
        /// </summary>
        /// <typeparam name="TSender"></typeparam>
        /// <param name="notifyInfo"></param>
        /// <param name="accept"></param>
        /// <param name="dest"></param>
        public static void ClearBindTo<TSender>(this NotifyInfo notifyInfo, TSender accept, string destName)
        {
            // Removes the binding from both places it was recorded; on the object side the first
            // match is removed from every property's entry, so one target property bound from
            // several source properties loses all of those bindings.
            notifyInfo.Notify.AcceptInfoListRemove(accept, destName);
            notifyInfo.AcceptInfoListRemove(accept, destName);
            // The one handler serves every property of the object, so it is detached only when no
            // property has bindings or subscriptions left; detaching earlier would silence the
            // rest. AddHander can attach a handler again after this.
            if (notifyInfo.Notify.AcceptInfoList.Count == 0 && notifyInfo.Notify.SubscribeInfoList.Count == 0)
            {
                ///当没有绑定与订阅时，进行资源释放
                notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
            }
            // Once this NotifyInfo has neither bindings nor subscriptions it leaves the global
            // cache, so the next WhenAnyValue for the same pair builds a fresh entry with a new
            // handler.
            if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
            {
                ///当全都没有绑定和订阅时
                NotifyInfoListRemove(notifyInfo);
            }


        }


        /// <summary>
        /// 解绑
        /// </summary>
        /// <typeparam name="TSender"></typeparam>
        /// <typeparam name="TRet"></typeparam>
        /// <param name="notifyInfo"></param>
        /// <param name="accept"></param>
        /// <param name="dest"></param>
        public static void ClearBindTo<TSender, TRet>(this NotifyInfo notifyInfo, TSender accept, System.Linq.Expressions.Expression<Func<TSender, TRet>> dest)
        {
            if (dest == null || dest.Body == null) return;
            // Same member-expression rule as the BindTo overload.
            System.Linq.Expressions.MemberExpression expression = (System.Linq.Expressions.MemberExpression)dest.Body;
            string destName = expression.Member.Name;
            ClearBindTo(notifyInfo, accept, destName);
        }



        /// <summary>
        /// 退订
        /// </summary>
        /// <param name="notifyInfo"></param>
        /// <param name="action"></param>
        public static void UnSubscribe(this NotifyInfo notifyInfo, Action<object, object> action)
        {

            // The subscription entry is looked up first so the same instance can be removed from
            // the object's table for this property.
            var subscribeTmp = notifyInfo.SubscribeInfoListExist(action);
            notifyInfo.Notify.SafetyActionSubscribeInfoList((NotifyChangedObject obj) =>
            {
                var entry = obj.GetPropertyBindSubscribeInfo(notifyInfo.PropertyName);
                // List.Remove returns false when the entry is absent, so the Count test runs only
                // after a real removal; an emptied property entry is dropped so
                // GetPropertyBindSubscribeInfo stops finding it.
                if (entry != null && subscribeTmp != null && entry.Item3.Remove(subscribeTmp) && entry.Item3.Count == 0)
                    obj.SubscribeInfoList.Remove(entry);
            });
            // Then removed from this NotifyInfo's own list by delegate equality, which decides
            // whether the cache entry is now empty.
            notifyInfo.SubscribeInfoListRemove(action);
            // Same detach and cache rules as ClearBindTo.
            if (notifyInfo.Notify.AcceptInfoList.Count == 0 && notifyInfo.Notify.SubscribeInfoList.Count == 0)
            {
                ///当没有绑定与订阅时，进行资源释放
                notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
            }
            if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
            {
                ///当全都没有绑定和订阅时
                NotifyInfoListRemove(notifyInfo);
            }
        }
        /// <summary>
        /// 清除所有订阅
        /// </summary>
        /// <param name="obj"></param>
        public static void ClearSubscribe(this NotifyChangedObject obj)
        {
            // Runs for every NotifyInfo watching obj; bindings are left in place, so the handler
            // stays attached while any binding remains.
            obj.NotifyInfoListSafetyFor((NotifyInfo notifyInfo) =>
            {
                // This clears the object's whole subscription table across all properties, so the
                // first NotifyInfo visited already empties it for the others.
                notifyInfo.Notify.SubscribeInfoListClear();
                notifyInfo.SubscribeInfoListClear();
                if (notifyInfo.Notify.AcceptInfoList.Count == 0 && notifyInfo.Notify.SubscribeInfoList.Count == 0)
                {
                    ///当没有绑定与订阅时，进行资源释放
                    notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
                }
                if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
                {
                    ///当全都没有绑定和订阅时
                    NotifyInfoListRemove(notifyInfo);
                }
            });
        }



        /// <summary>
        /// 订阅
        /// </summary>
        /// <param name="notifyInfo"></param>
        /// <param name="action"></param>
        /// <param name="actionWhenBinding"></param>
        public static void Subscribe(this NotifyInfo notifyInfo, Action<object, object> action, bool actionWhenBinding = true)
        {
            // Subscriptions are de-duplicated by delegate equality, which holds when two delegates
            // share the same target and method.
            var existTmp = notifyInfo.SubscribeInfoListExist(action);
            if (existTmp != null) return;


            SubscribeInfo subscribeInfo = new SubscribeInfo();
            subscribeInfo.NotifyInfo = notifyInfo;
            // With actionWhenBinding the callback runs once right away with the object and the
            // property's current value, on the caller's thread and outside SubscribeFunc, so it
            // does not wait on the subscription's event; registration happens only after that call
            // returns.
            if (actionWhenBinding)
            {
                if (notifyInfo.NotifyType != null)
                {
                    if (action != null)
                    {
                        var value = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);
                        action.Invoke(notifyInfo.Notify, value);
                    }
                }
            }
            subscribeInfo.ActionWithArgs = action;
            // Same order as BindTo: attach the handler if none is attached, record the entry in
            // the object's per-property table that the handler reads, then in this NotifyInfo's
            // list used for de-duplication and UnSubscribe.
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            notifyInfo.Notify.CreatePropertyBindSubscribeInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, subscribeInfo);
            notifyInfo.SubscribeInfoListAdd(subscribeInfo);

        }
        /// <summary>
        /// 订阅
        /// </summary>
        /// <param name="notifyInfo"></param>
        /// <param name="action"></param>
        /// <param name="actionWhenBinding"></param>
        public static void Subscribe(this NotifyInfo notifyInfo, Action<object, object, object> action, bool actionWhenBinding = true)
        {
            var existTmp = notifyInfo.SubscribeInfoListExist(action);
            if (existTmp != null) return;


            SubscribeInfo subscribeInfo = new SubscribeInfo();
            subscribeInfo.NotifyInfo = notifyInfo;
            if (actionWhenBinding)
            {
                if (notifyInfo.NotifyType != null)
                {
                    if (action != null)
                    {
                        var value = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);
                        // The immediate call passes null as value sender, since no change event
                        // produced the value.
                        action.Invoke(null, notifyInfo.Notify, value);
                    }
                }
            }
            // Stored in the three-argument slot, which SubscribeFunc prefers over ActionWithArgs.
            subscribeInfo.ActionWithArgsWithValueSender = action;
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            notifyInfo.Notify.CreatePropertyBindSubscribeInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, subscribeInfo);
            notifyInfo.SubscribeInfoListAdd(subscribeInfo);

        }



        /// <summary>
        /// 缓存消息类
        /// </summary>
        public class HelperItem
        {
            /// <summary>
            /// 缓存的名称
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 缓存的消息
            /// </summary>
            public string Message { get; set; }

            /// <summary>
            /// Message-only item: Name stays null, so HelperInfo.ToString prints it without a
            /// prefix.
            /// </summary>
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
        /// 缓存信息类
        /// 主要用于日志记录
        /// 有名称，消息2个字段名
        /// </summary>
        public class HelperInfo : List<HelperItem>
        {
            /// <summary>
            /// Guards only the two AddItem methods; the inherited List members and ToString do not
            /// take it.
            /// </summary>
            private readonly object lockInfo = new object();

            /// <summary>
            /// 添加日志项
            /// </summary>
            /// <param name="name"></param>
            /// <param name="message"></param>
            public void AddItem(string name, string message)
            {
                lock (lockInfo)
                {
                    Add(new HelperItem(name, message));
                }
            }

            /// <summary>
            /// 添加日志项
            /// </summary>
            /// <param name="message"></param>
            public void AddItem(string message)
            {
                lock (lockInfo)
                {
                    Add(new HelperItem(message));
                }
            }
            public override string ToString()
            {
                if (Count == 0) return "";
                var list = new List<string>();
                foreach (var item in this)
                {
                    // Names that are null, empty or whitespace are left out. Example: items ("A",
                    // "x") and (null, "y") give "A: x\r\ny".
                    if (string.IsNullOrWhiteSpace(item.Name))
                        list.Add($"{item.Message}");
                    else
                        list.Add($"{item.Name}: {item.Message}");
                }
                // Items are joined with CRLF and no trailing line break; an empty list already
                // returned "".
                return string.Join("\r\n", list);
            }
        }


        /// <summary>
        /// Signature of NotifyChanged: the raising object and the event data carrying property
        /// name, new value and value sender.
        /// </summary>
        public delegate void NotifyChangedEventHandler(NotifyChangedObject sender, NotifyChangedEventArgs e);
        /// <summary>
        /// Base for objects whose property changes drive the binding system; the binding and
        /// subscription tables kept here are what the handler built by WhenAnyValue reads when the
        /// event fires.
        /// </summary>
        public class NotifyChangedObject
        {
            /// <summary>
            /// 属性变化通知事件
            /// </summary>
            public event NotifyChangedEventHandler NotifyChanged;

            /// <summary>
            /// OnNotifyChanged通知
            /// 基于[CallerMemberName]结果
            /// </summary>
            /// <typeparam name="TReturn"></typeparam>
            /// <param name="fieldvalue"></param>
            /// <param name="newvalue"></param>
            /// <param name="propertyName"></param>
            public void OnNotifyChanged<TReturn>(ref TReturn fieldvalue, object endpoint, TReturn newvalue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                // The field is written before the event fires, so handlers reading the property by
                // reflection already see the new value. The event fires on every call, even when
                // the value did not change.
                fieldvalue = newvalue;
                // CallerMemberName fills propertyName with the calling member's name: a Speed
                // setter calling OnNotifyChanged(ref speed, null, value) raises "Speed", which
                // must equal the name given to WhenAnyValue for the tables to match. endpoint
                // becomes the event's ValueSender.
                NotifyChanged?.Invoke(this, new NotifyChangedEventArgs(propertyName, newvalue, endpoint));
            }



            /// <summary>
            /// OnNotifyChanged通知
            /// 基于[CallerMemberName]结果
            /// </summary>
            /// <typeparam name="TReturn"></typeparam>
            /// <param name="fieldvalue"></param>
            /// <param name="newvalue"></param>
            /// <param name="propertyName"></param>
            public void OnNotifyChanged<TReturn>(TReturn newvalue, object endpoint, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                // For properties without a backing field: only raises the event, with the same
                // name and sender rules as the overload above.
                NotifyChanged?.Invoke(this, new NotifyChangedEventArgs(propertyName, newvalue, endpoint));
            }

            /// <summary>
            /// 消息处理
            /// </summary>
            /// <param name="handler"></param>
            public void AddHander(NotifyChangedEventHandler handler)
            {
                // A handler is attached only while none is, and calls made while one is attached
                // are ignored. Each handler looks up the binding and subscription tables by
                // e.PropertyName, so the one attached handler routes changes for every watched
                // property of this object.
                if (NotifyChanged == null)
                    NotifyChanged += handler;
            }

            /// <summary>
            /// 转换
            /// </summary>
            /// <param name="value"></param>
            /// <param name="target"></param>
            /// <param name="_out"></param>
            /// <returns></returns>
            public virtual bool ConvertTo(object value, Type target, ref object _out)
            {
                // Base conversion accepts every value unchanged. ValuePassFunc calls it on the
                // source object, so a subclass can override it to adapt values to the destination
                // property's type or to return false and skip the write.
                _out = value;
                return true;
            }

            /// <summary>
            /// 禁用事件
            /// </summary>
            private bool disable = false;
            /// <summary>
            /// Checked by the WhenAnyValue handler on each change. While true, NotifyChanged still
            /// fires but changes are neither pushed to bound targets nor passed to subscriptions;
            /// being virtual, a subclass can compute it.
            /// </summary>
            public virtual bool Disable { get { return disable; } set { disable = value; } }

            /// <summary>
            /// 值发送对象
            /// </summary>
            private object valueSender = null;
            /// <summary>
            /// Written by ValuePassFunc on a bound target just before its property is set.
            /// </summary>
            public object ValueSender { get { return valueSender; } set { valueSender = value; } }







            public readonly object lockSem = new object();



            /// <summary>
            /// 绑定消息列表
            /// </summary>
            public List<Tuple<string, PropertyInfo, List<AcceptInfo>>> AcceptInfoList { get; set; } = new List<Tuple<string, PropertyInfo, List<AcceptInfo>>>();
            private readonly object lockAcceptInfoList = new object();


            /// <summary>
            /// Keeps at most one entry per property name, each holding the name, the source
            /// PropertyInfo and the list of bindings. The first binding creates the entry with the
            /// given PropertyInfo and later ones append to it without replacing that PropertyInfo.
            /// </summary>
            public void CreatePropertyBindInfo(string name, PropertyInfo propertyInfo, AcceptInfo info)
            {
                lock (lockAcceptInfoList)
                {
                    var existTmp = AcceptInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    if (existTmp == null)
                    {
                        var inner = new Tuple<string, PropertyInfo, List<AcceptInfo>>(name, propertyInfo, new List<AcceptInfo>());
                        inner.Item3.Add(info);
                        AcceptInfoList.Add(inner);
                    }
                    else
                    {
                        existTmp.Item3.Add(info);
                    }
                }
            }

            /// <summary>
            /// Returns null when the property has no bindings; the handler uses that to skip the
            /// binding loop.
            /// </summary>
            public Tuple<string, PropertyInfo, List<AcceptInfo>> GetPropertyBindInfo(string name)
            {
                lock (lockAcceptInfoList)
                {
                    var existTmp = AcceptInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    return existTmp;

                }

            }
            public void AcceptInfoListRemove(object Accept, string AcceptPropertyName)
            {
                lock (lockAcceptInfoList)
                {
                    // Emptied entries are collected and removed after the loop, because removing
                    // from AcceptInfoList inside the foreach would throw
                    // InvalidOperationException.
                    List<Tuple<string, PropertyInfo, List<AcceptInfo>>> removeTmp = new List<Tuple<string, PropertyInfo, List<AcceptInfo>>>();
                    ///寻找需要移除的表项
                    foreach (var info in AcceptInfoList)
                    {
                        var acceptInfoList = info.Item3;
                        // Only the first match per property entry is removed, by target reference
                        // and destination name.
                        var matchTmp = acceptInfoList.Where(x => x.Accept == Accept && x.AcceptDestPropertyName == AcceptPropertyName).FirstOrDefault();
                        if (matchTmp != null)
                        {
                            acceptInfoList.Remove(matchTmp);
                            if (acceptInfoList.Count == 0) removeTmp.Add(info);
                        }
                    }
                    ///移除表项
                    foreach (var item in removeTmp)
                    {
                        AcceptInfoList.Remove(item);
                    }
                }
            }
            /// <summary>
            /// Runs action while holding the binding-list lock, so the handler's iteration and this
            /// object's own add and remove calls exclude each other.
            /// </summary>
            public void SafetyActionAcceptInfoList(Action<NotifyChangedObject> action)
            {
                lock (lockAcceptInfoList)
                {
                    action.Invoke(this);
                }
            }





            /// <summary>
            /// 订阅消息列表
            /// </summary>
            public List<Tuple<string, PropertyInfo, List<SubscribeInfo>>> SubscribeInfoList { get; set; } = new List<Tuple<string, PropertyInfo, List<SubscribeInfo>>>();
            private readonly object lockSubscribeInfoList = new object();


            /// <summary>
            /// Same one-entry-per-name rule as CreatePropertyBindInfo, for subscriptions.
            /// </summary>
            public void CreatePropertyBindSubscribeInfo(string name, PropertyInfo propertyInfo, SubscribeInfo info)
            {
                lock (lockSubscribeInfoList)
                {
                    var existTmp = SubscribeInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    if (existTmp == null)
                    {
                        var inner = new Tuple<string, PropertyInfo, List<SubscribeInfo>>(name, propertyInfo, new List<SubscribeInfo>());
                        inner.Item3.Add(info);
                        SubscribeInfoList.Add(inner);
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
                    var existTmp = SubscribeInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    return existTmp;
                }

            }
            /// <summary>
            /// Matches on ActionWithArgs; like AcceptInfoListRemove it removes the first match per
            /// property entry and drops emptied entries after the loop.
            /// </summary>
            public void SubscribeInfoListRemove(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    List<Tuple<string, PropertyInfo, List<SubscribeInfo>>> removeTmp = new List<Tuple<string, PropertyInfo, List<SubscribeInfo>>>();
                    ///寻找需要移除的表项
                    foreach (var info in SubscribeInfoList)
                    {
                        var subscribeInfoList = info.Item3;
                        var matchTmp = subscribeInfoList.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                        if (matchTmp != null)
                        {
                            subscribeInfoList.Remove(matchTmp);
                            if (subscribeInfoList.Count == 0) removeTmp.Add(info);
                        }
                    }
                    ///移除表项
                    foreach (var item in removeTmp)
                    {
                        SubscribeInfoList.Remove(item);
                    }
                }
            }
            /// <summary>
            /// Empties subscriptions for all properties at once; bindings are untouched.
            /// </summary>
            public void SubscribeInfoListClear()
            {
                lock (lockSubscribeInfoList)
                {
                    SubscribeInfoList.Clear();
                }
            }

            /// <summary>
            /// Subscription counterpart of SafetyActionAcceptInfoList, used by the handler and by
            /// UnSubscribe.
            /// </summary>
            public void SafetyActionSubscribeInfoList(Action<NotifyChangedObject> action)
            {
                lock (lockSubscribeInfoList)
                {
                    action.Invoke(this);
                }
            }
        }


        /// <summary>
        /// Event data for NotifyChanged; the handler reads PropertyName to find tables, NewValue to
        /// pass on and ValueSender to forward.
        /// </summary>
        public class NotifyChangedEventArgs : EventArgs
        {
            /// <summary>
            /// 新的值
            /// </summary>
            public object NewValue { get; set; }

            /// <summary>
            /// 值的发送对象
            /// </summary>
            public object ValueSender { get; set; }

            /// <summary>
            /// 通知对象属性名称
            /// </summary>
            public string PropertyName { get; set; }

            /// <summary>
            /// 消息变化
            /// </summary>
            /// <param name="propertyName">属性名称</param>
            /// <param name="newValue">新值</param>
            /// <param name="valueSender">值发送方</param>
            public NotifyChangedEventArgs(string propertyName, object newValue = null, object valueSender = null)
            {
                // newValue and valueSender default to null when a caller omits them.
                PropertyName = propertyName;
                NewValue = newValue;
                ValueSender = valueSender;
            }
        }



        /// <summary>
        /// 任务缓冲池
        /// </summary>
        public class TaskBufferType
        {
            /// <summary>
            /// 任务列表
            /// </summary>
            public List<Task> TaskList { get; set; } = new List<Task>();
            /// <summary>
            /// Guards TaskList for adding, popping and starting the head task.
            /// </summary>
            private readonly object lockTaskList = new object();

            /// <summary>
            /// 任务列表添加
            /// 每个任务结束后会自动启动列表中的下一个任务
            /// </summary>
            /// <param name="task"></param>
            public void TaskListAdd(Task task)
            {
                lock (lockTaskList)
                {
                    // Each task gets its continuation before it joins the queue, so unstarted
                    // tasks run one after another in add order once RunTask starts the first.
                    // Example: [A, B, C]; RunTask starts A; A's end removes A and starts B; B's
                    // end starts C; C's end leaves the list empty.
                    task.ContinueWith(new Action<Task>((Task t) =>
                    {
                        Task _task = PopNext(t);
                        if (_task != null)
                        {
                            // Locking the task object pairs this Status check and Start with the
                            // same lock in RunTask, so a task is not started twice, which would
                            // make Start throw InvalidOperationException.
                            lock (_task)
                            {
                                if (_task.Status == TaskStatus.Created)
                                {
                                    _task.Start();
                                }
                            }
                        }
                    }));
                    // If the queue had already drained, nothing starts a task added now until
                    // RunTask is called again.
                    TaskList.Add(task);
                }
            }

            /// <summary>
            /// 抛出下一个任务项
            /// </summary>
            /// <param name="task"></param>
            /// <returns></returns>
            public Task PopNext(Task task)
            {
                // The finished task is removed by reference, and the new head is returned but
                // stays in the list until it finishes itself; an empty list returns null.
                lock (lockTaskList)
                {
                    if (task != null)
                        TaskList.Remove(task);
                    if (TaskList.Count > 0) return TaskList[0];

                }
                return null;
            }

            /// <summary>
            /// 运行任务项
            /// </summary>
            public void RunTask()
            {
                lock (lockTaskList)
                {
                    // Only the head is started here; later tasks start through continuations.
                    // Calling it while the head runs does nothing, since its status is no longer
                    // Created.
                    if (TaskList.Count > 0)
                    {
                        Task task = TaskList[0];
                        lock (task)
                        {
                            if (task.Status == TaskStatus.Created)
                            {
                                task.Start();
                            }
                        }
                    }

                }
            }

        }



        /// <summary>
        /// 通知容器
        /// </summary>
        public class NotifyInfo
        {

            /// <summary>
            /// 通知对象类型
            /// </summary>
            public Type NotifyType { get; set; }


            /// <summary>
            /// 通知对象
            /// </summary>
            public NotifyChangedObject Notify { get; set; }







            /// <summary>
            /// 通知对象属性名称
            /// </summary>
            public string PropertyName { get; set; }




            /// <summary>
            /// 通知对象属性信息
            /// </summary>
            public PropertyInfo NotifyProperty { get; set; }



            /// <summary>
            /// 通知对象Handler
            /// </summary>
            public NotifyChangedEventHandler Handler { get; set; }

            /// <summary>
            /// These read Count without taking the list locks.
            /// </summary>
            public bool AcceptInfoListEmpty { get => AcceptInfoList.Count == 0; }
            public bool SubscribeInfoListEmpty { get => SubscribeInfoList.Count == 0; }



            private readonly object lockSubscribeInfoList = new object();
            private readonly object lockAcceptInfoList = new object();
            /// <summary>
            /// 订阅Action列表
            /// </summary>
            public List<SubscribeInfo> SubscribeInfoList { get; set; } = new List<SubscribeInfo>();


            /// <summary>
            /// 绑定对象列表
            /// </summary>
            public List<AcceptInfo> AcceptInfoList { get; set; } = new List<AcceptInfo>();

            /// <summary>
            /// 绑定通知任务缓冲池
            /// </summary>
            public TaskBufferType SubscribeInfoTaskBuffer { get; set; } = new TaskBufferType();



            /// <summary>
            /// Matches the target by reference and the destination name exactly; BindTo uses the
            /// result to reject a duplicate binding.
            /// </summary>
            public AcceptInfo AcceptInfoListExist(object accept, string acceptPropertyName)
            {
                lock (lockAcceptInfoList)
                {
                    var existTmp = AcceptInfoList.Where(x => x.Accept == accept && x.AcceptDestPropertyName == acceptPropertyName).FirstOrDefault();
                    return existTmp;
                }
            }

            public void AcceptInfoListAdd(AcceptInfo acceptInfo)
            {
                lock (lockAcceptInfoList)
                {
                    // De-duplicates by reference; a second AcceptInfo for the same target and name
                    // is not caught here, only by AcceptInfoListExist.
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
            /// Returns true when the list is empty afterwards, whether or not a match was found.
            /// The nested removal call re-enters lockAcceptInfoList, which Monitor allows on the
            /// same thread.
            /// </summary>
            public bool AcceptInfoListRemove(object Accept, string AcceptPropertyName)
            {
                lock (lockAcceptInfoList)
                {
                    var existTmp = AcceptInfoList.Where(x => x.Accept == Accept && x.AcceptDestPropertyName == AcceptPropertyName).FirstOrDefault();
                    if (existTmp != null)
                    {
                        AcceptInfoListRemove(existTmp);
                    }
                    if (AcceptInfoList.Count == 0) return true;
                    return false;
                }
            }



            /// <summary>
            /// Two lookups, one per callback shape, each comparing only its own slot by delegate
            /// equality.
            /// </summary>
            public SubscribeInfo SubscribeInfoListExist(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    var existTmp = SubscribeInfoList.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                    return existTmp;

                }
            }
            public SubscribeInfo SubscribeInfoListExist(Action<object, object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    var existTmp = SubscribeInfoList.Where(x => x.ActionWithArgsWithValueSender == action).FirstOrDefault();
                    return existTmp;

                }
            }

            /// <summary>
            /// De-duplicates by reference, as AcceptInfoListAdd does.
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
            /// Same return rule as AcceptInfoListRemove(object, string): true when the list is
            /// empty afterwards.
            /// </summary>
            public bool SubscribeInfoListRemove(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    var existTmp = SubscribeInfoList.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                    if (existTmp != null)
                    {
                        SubscribeInfoListRemove(existTmp);
                    }
                    if (SubscribeInfoList.Count == 0) return true;
                    return false;
                }
            }




            public NotifyInfo(NotifyChangedObject notify, string propertyName)
            {
                Notify = notify;
                // The runtime type is used, so properties declared on a subclass of
                // NotifyChangedObject are found.
                NotifyType = notify.GetType();
                PropertyName = propertyName;
                // Public and non-public instance properties are searched; a name with no match
                // leaves NotifyProperty null.
                NotifyProperty = NotifyType.GetProperty(PropertyName,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic);
            }
        }


        /// <summary>
        /// One subscription: its callback, the NotifyInfo it belongs to, and the event that
        /// serialises its runs.
        /// </summary>
        public class SubscribeInfo
        {
            /// <summary>
            /// Only one of the two callbacks is set by each Subscribe overload.
            /// </summary>
            public Action<object, object> ActionWithArgs { get; set; }
            public Action<object, object, object> ActionWithArgsWithValueSender { get; set; }


            public NotifyInfo NotifyInfo { get; set; }
            /// <summary>
            /// Created signalled, so the first SubscribeFunc call passes without waiting; being
            /// auto-reset, it returns to unsignalled after each successful WaitOne.
            /// </summary>
            public System.Threading.AutoResetEvent Sem { get; set; } = new System.Threading.AutoResetEvent(true);
        }


        /// <summary>
        /// One binding from a watched property to a property on a target object.
        /// </summary>
        public class AcceptInfo
        {
            /// <summary>
            /// AcceptType and AcceptProperty are filled by BindTo; the handler skips any entry
            /// where either is null.
            /// </summary>
            public Type AcceptType { get; set; }
            public PropertyInfo AcceptProperty { get; set; }
            public object Accept { get; set; }
            public string AcceptDestPropertyName { get; set; }
            public NotifyInfo NotifyInfo { get; set; }
            public System.Reflection.MethodInfo GetListCount { get; set; } = null;
            public System.Reflection.MethodInfo NotifyChangedTrigger { get; set; } = null;
            public int MaxListCount { get; set; } = 256;
        }



    }
}
