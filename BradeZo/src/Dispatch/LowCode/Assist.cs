/*
 * Carries property changes between objects of a low-code node graph. A NotifyChangedObject raises
 * NotifyChanged. WhenAnyValue registers one NotifyInfo per object and property in the static
 * NotifyInfoList and supplies the handler that, on each change, reads the object's binding and
 * subscription tables by property name. BindTo writes changes into a target property through
 * ValuePassFunc, and Subscribe runs callbacks inline or through a per-NotifyInfo task queue.
 * WhenAnyValue comes first; ClearBindTo, UnSubscribe and ClearSubscribe undo the links and detach
 * the handler and registry entry once nothing is left. Shared VariateNode groups, type conversion
 * and geometry helpers also live here.
 */
using Microsoft.CSharp;
using Modbus.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Items;
using BradeZo.Model.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BradeZo.Dispatch.LowCode
{
    public static class Assist
    {
        /// <summary>
        /// Groups VariateNode instances by key so that nodes sharing a key act as one variable: a
        /// write from one member is pushed to the others, and a read takes another member's current
        /// value.
        /// </summary>
        private static Dictionary<string, List<VariateNode>> VariateDic = new Dictionary<string, List<VariateNode>>();
        /// <summary>
        /// Every access to VariateDic goes through this lock, including the whole push loop in
        /// VariateDicAction, so group membership cannot change while a value is being handed out.
        /// </summary>
        private static readonly object variateDicLock = new object();
        /// <summary>
        /// Creates the group on first use of a key and appends to it afterwards. The same node can
        /// be added twice, in which case it appears twice in the list and is skipped twice by
        /// VariateDicAction.
        /// </summary>
        public static void VariateDicAdd(string key, VariateNode node)
        {
            lock (variateDicLock)
            {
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
                        var list = new List<VariateNode>();
                        list.Add(node);
                        VariateDic.Add(key, list);
                    }
                }
            }
            
        }
        /// <summary>
        /// Removes one occurrence of the node from its group. The key stays in the dictionary even
        /// when its list becomes empty; VariateDicAction then finds a count of zero and does
        /// nothing.
        /// </summary>
        public static void VariateDicRemove(string key, VariateNode node)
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
        /// Drops every group at once, so every node has to register again with VariateDicAdd before
        /// it takes part in sharing.
        /// </summary>
        public static void VariateDicClear()
        {
            lock (variateDicLock)
            {
                VariateDic.Clear();
            }
        }
        /// <summary>
        /// With readFlag false, pushes value to every other node in the key's group. Example: group
        /// [A, B, C], A calls with 5, so B and C each get TriggerOutputValue(5) and A is skipped.
        /// With readFlag true the caller instead receives one other node's currentValue. An unknown
        /// key or empty group does nothing.
        /// </summary>
        public static void VariateDicAction(string key, VariateNode node, object value, bool readFlag = false)
        {
            lock (variateDicLock)
            {
                if (VariateDic.ContainsKey(key))
                {
                    if (VariateDic[key] != null && VariateDic[key].Count > 0)
                    {
                        var list = VariateDic[key];
                        foreach (var item in list)
                        {
                            // The calling node is excluded by reference, so a node never feeds its
                            // own value back to itself.
                            if (item != node)
                            {
                                // In read mode only the first other node in list order supplies
                                // the value, and the method returns at once. Example: B reads from
                                // group [A, B, C] and receives A's currentValue; C is never
                                // consulted.
                                if (readFlag)
                                {
                                    node.TriggerOutputValue(item.currentValue);
                                    return;
                                }
                                else
                                    item.TriggerOutputValue(value);
                            }
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// One message line, with an optional name that ToString prints as a prefix.
        /// </summary>
        public class HelperItem
        {
            public String Name { get; set; }
            public String Message { get; set; }
            public HelperItem(String message)
            {
                Message = message;
            }
            public HelperItem(String name, String message)
            {
                Name = name;
                Message = message;
            }
        }
        /// <summary>
        /// Message list that can be filled from several threads through AddItem, whose lock guards
        /// the list's own Add.
        /// </summary>
        public class HelperInfo : List<HelperItem>
        {
            private readonly object lockInfo = new object();
            public void AddItem(String name, String message)
            {
                lock(lockInfo)
                    Add(new HelperItem(name, message));
            }
            public void AddItem(String message)
            {
                lock (lockInfo)
                    Add(new HelperItem(message));
            }
            /// <summary>
            /// Returns an empty string for an empty list; otherwise one line per item, with the
            /// name only when it is not blank.
            /// </summary>
            public override String ToString()
            {
                if (Count == 0)
                    return "";

                var tmp = new List<String>();
                foreach (var item in this)
                {
                    if(String.IsNullOrWhiteSpace(item.Name))
                        tmp.Add(String.Format("{0}", item.Message));
                    else
                        tmp.Add(String.Format("{0}: {1}", item.Name, item.Message));
                }
                
                // Example: items ("Port", "missing") and (null, "stopped") give "Port: missing"
                // and "stopped" joined by CRLF into two lines.
                return String.Join("\r\n", tmp);
            }
        }
        /// <summary>
        /// Creates the list when info is null, so callers must keep the returned instance rather
        /// than the variable they passed in; passing an existing list adds to it and returns that
        /// same object.
        /// </summary>
        public static HelperInfo Append(this HelperInfo info, string name, string message)
        {
            if (info == null)
                info = new HelperInfo();
            info.AddItem(name, message);
            return info;
        }
        public static HelperInfo Append(this HelperInfo info, string message)
        {
            if (info == null)
                info = new HelperInfo();
            info.AddItem(message);
            return info;
        }
        /// <summary>
        /// Normal call syntax always binds to HelperInfo's own ToString override. This version is
        /// reached only as a static call, Assist.ToString(info), which turns a null list into an
        /// empty string instead of throwing.
        /// </summary>
        public static string ToString(this HelperInfo info)
        {
            if (info == null)
                return "";
            return info.ToString();
        }
        /// <summary>
        /// Reads the NameAliasAttribute placed on the property and returns its Name, or an empty
        /// string when the property carries no such attribute.
        /// </summary>
        public static string GetNameAlias(this PropertyInfo property)
        {
            var filter = (NameAliasAttribute)Attribute.GetCustomAttribute(property, typeof(NameAliasAttribute));
            if(filter == null)
                return "";

            return filter.Name;
        }
        /// <summary>
        /// Tries the non-generic ConvertTo first and returns its result when it succeeds. Only when
        /// that reports failure does a string source get a second attempt through To&lt;T&gt;. Any
        /// exception ends in false.
        /// </summary>
        public static bool ConvertTo<T>(Type target, Type valType, object value, ref object _out)
        {
            if(ConvertTo(target, valType, value, ref _out))
                return true;

            try
            {
                if (valType == typeof(string))
                {
                    // Goes through the IConvertible overload of To<T>, which yields default(T)
                    // rather than throwing on a failed parse.
                    _out = (T)(((IConvertible)(value.ToString())).To<T>());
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
        /// Picks the first branch whose source and target types match, so the order of the checks
        /// decides the result. It returns true when _out holds a value for target and false when no
        /// rule applies or a numeric conversion throws. Special cases for StateType, Agv and
        /// collections come before the plain identity check.
        /// </summary>
        public static bool ConvertTo(Type target, Type valType, object value, ref object _out)
        {
            // A bool or bool? becomes a StateType carrying that state; a null source becomes a
            // StateType whose State is false.
            if(target == typeof(StateMachineNode.StateType) && (valType == typeof(bool?) || valType == typeof(bool)))
            {
                _out = new StateMachineNode.StateType() { State = value != null ? (bool)value : false };
                return true;
            }
            else if (valType == typeof(StateMachineNode.StateType) && (target == typeof(bool?) || target == typeof(bool)))
            {
                // The reverse keeps null: a null StateType gives a null bool? instead of false.
                _out = value != null ? ((StateMachineNode.StateType)value).State : default(bool?);
                return true;
            }
            else if(valType == typeof(IAgv) && target == typeof(Agv))
            {
                _out = value as Agv;
                return true;
            }
            else if (valType == typeof(Agv) && target == typeof(IAgv))
            {
                _out = value as IAgv;
                return true;
            }
            else if (target == valType)
            {
                _out = value;
                return true;
            }
            else if (target == typeof(object))
            {
                _out = value;
                return true;
            }
            else if (target == typeof(bool?) && valType == typeof(bool))
            {
                _out = value;
                return true;
            }
            else if (target == typeof(int?) && valType == typeof(int))
            {
                _out = value;
                return true;
            }
            else if (target == typeof(float?) && valType == typeof(float))
            {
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
                var ex = value as ObservableCollection<string>;
                var arr = JArray.FromObject(ex);
                _out = arr?.ToString();
                return true;
            }
            else if (target == typeof(ObservableCollection<string>) && valType == typeof(string))
            {
                var jsonStr = value as string;
                var arr = JArray.Parse(jsonStr);
                _out = arr.ToObject<ObservableCollection<string>>();
                return true;
            }
            else if (target == typeof(string) && valType == typeof(EditorEditableListView.KVItems))
            {
                var ex = value as EditorEditableListView.KVItems;
                var arr = new JArray();
                foreach (var item in ex.Items)
                {
                    if (item.Value != null && item.Value is EditorEditableListView.KVItems)
                    {
                    }
                    else
                    {
                        JObject valueObj = JObject.FromObject(item);
                        arr.Add(valueObj);
                    }
                }
                var str = arr?.ToString();
                _out = str;
                return true;
            }
            else if (valType == typeof(string) && target == typeof(EditorEditableListView.KVItems))
            {
                var jsonStr = value as string;
                var tmp = JsonConvert.DeserializeObject<ObservableCollection<EditorEditableListView.Item>>(jsonStr);
                _out = new EditorEditableListView.KVItems() { Items = tmp };
                return true;
            }
            else if (target == typeof(string) && valType == typeof(EditorEditableListBox.LBItems))
            {
                var ex = value as EditorEditableListBox.LBItems;
                var arr = new JArray();
                foreach (var item in ex.Items)
                {
                    if (item.Value != null && item.Value is EditorEditableListBox.LBItems)
                    {
                    }
                    else
                    {
                        JObject valueObj = JObject.FromObject(item);
                        arr.Add(valueObj);
                    }
                }
                var str = arr?.ToString();
                _out = str;
                return true;
            }
            else if (valType == typeof(string) && target == typeof(EditorEditableListBox.LBItems))
            {
                var jsonStr = value as string;
                var tmp = JsonConvert.DeserializeObject<ObservableCollection<EditorEditableListBox.LBItem>>(jsonStr);
                _out = new EditorEditableListBox.LBItems() { Items = tmp };
                return true;
            }
            else if (target == typeof(string))
            {
                _out = value?.ToString();
                return true;
            }
            else if (target.IsNumericType() && valType.IsNumericType() ||
                target.IsNumericType() && valType == typeof(object))
            {

                // Nullable.GetUnderlyingType is non-null only for a nullable target such as int?,
                // and for such a target a null value stays null.
                if (Nullable.GetUnderlyingType(target) != null)
                {
                    //目标包括为null
                    if (value == null)
                    {
                        _out = null;
                        return true;
                    }
                    else
                    {
                        try
                        {
                            // Example: target int? and value 3.7 give 4 through Convert.ToInt32;
                            // value 2.5 gives 2. The result is boxed as the plain underlying type.
                            if (target == typeof(sbyte)) _out = Convert.ToSByte(value);
                            else if (target == typeof(byte)) _out = Convert.ToByte(value);
                            else if (target == typeof(ushort)) _out = Convert.ToUInt16(value);
                            else if (target == typeof(uint)) _out = Convert.ToUInt32(value);
                            else if (target == typeof(ulong)) _out = Convert.ToUInt64(value);
                            else if (target == typeof(short)) _out = Convert.ToInt16(value);
                            else if (target == typeof(int)) _out = Convert.ToInt32(value);
                            else if (target == typeof(long)) _out = Convert.ToInt64(value);
                            else if (target == typeof(float)) _out = Convert.ToSingle(value);
                            else if (target == typeof(double)) _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal)) _out = Convert.ToDecimal(value);

                            else if (target == typeof(sbyte?)) _out = Convert.ToSByte(value);
                            else if (target == typeof(byte?)) _out = Convert.ToByte(value);
                            else if (target == typeof(ushort?)) _out = Convert.ToUInt16(value);
                            else if (target == typeof(uint?)) _out = Convert.ToUInt32(value);
                            else if (target == typeof(ulong?)) _out = Convert.ToUInt64(value);
                            else if (target == typeof(short?)) _out = Convert.ToInt16(value);
                            else if (target == typeof(int?)) _out = Convert.ToInt32(value);
                            else if (target == typeof(long?)) _out = Convert.ToInt64(value);
                            else if (target == typeof(float?)) _out = Convert.ToSingle(value);
                            else if (target == typeof(double?)) _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal?)) _out = Convert.ToDecimal(value);
                            // Reached even when no line above matched, in which case _out keeps
                            // whatever the caller passed in.
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //目标不可能为null
                    if (value == null)
                    {
                        // A null value for a non-nullable number becomes zero of that exact type,
                        // so the target never receives null.
                        try
                        {
                            if (target == typeof(sbyte)) _out = (sbyte)0;
                            else if (target == typeof(byte)) _out = (byte)0;
                            else if (target == typeof(ushort)) _out = (ushort)0;
                            else if (target == typeof(uint)) _out = (uint)0;
                            else if (target == typeof(ulong)) _out = (ulong)0;
                            else if (target == typeof(short)) _out = (short)0;
                            else if (target == typeof(int)) _out = (int)0;
                            else if (target == typeof(long)) _out = (long)0;
                            else if (target == typeof(float)) _out = (float)0;
                            else if (target == typeof(double)) _out = (double)0;
                            else if (target == typeof(decimal)) _out = (decimal)0;

                            else if (target == typeof(sbyte?)) _out = Convert.ToSByte(value);
                            else if (target == typeof(byte?)) _out = Convert.ToByte(value);
                            else if (target == typeof(ushort?)) _out = Convert.ToUInt16(value);
                            else if (target == typeof(uint?)) _out = Convert.ToUInt32(value);
                            else if (target == typeof(ulong?)) _out = Convert.ToUInt64(value);
                            else if (target == typeof(short?)) _out = Convert.ToInt16(value);
                            else if (target == typeof(int?)) _out = Convert.ToInt32(value);
                            else if (target == typeof(long?)) _out = Convert.ToInt64(value);
                            else if (target == typeof(float?)) _out = Convert.ToSingle(value);
                            else if (target == typeof(double?)) _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal?)) _out = Convert.ToDecimal(value);
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Out-of-range or unparsable input throws inside Convert and turns into
                        // false. Example: target byte and value 300 raise an overflow, so the
                        // method returns false.
                        try
                        {
                            if (target == typeof(sbyte)) _out = Convert.ToSByte(value);
                            else if (target == typeof(byte)) _out = Convert.ToByte(value);
                            else if (target == typeof(ushort)) _out = Convert.ToUInt16(value);
                            else if (target == typeof(uint)) _out = Convert.ToUInt32(value);
                            else if (target == typeof(ulong)) _out = Convert.ToUInt64(value);
                            else if (target == typeof(short)) _out = Convert.ToInt16(value);
                            else if (target == typeof(int)) _out = Convert.ToInt32(value);
                            else if (target == typeof(long)) _out = Convert.ToInt64(value);
                            else if (target == typeof(float)) _out = Convert.ToSingle(value);
                            else if (target == typeof(double)) _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal)) _out = Convert.ToDecimal(value);

                            else if (target == typeof(sbyte?)) _out = Convert.ToSByte(value);
                            else if (target == typeof(byte?)) _out = Convert.ToByte(value);
                            else if (target == typeof(ushort?)) _out = Convert.ToUInt16(value);
                            else if (target == typeof(uint?)) _out = Convert.ToUInt32(value);
                            else if (target == typeof(ulong?)) _out = Convert.ToUInt64(value);
                            else if (target == typeof(short?)) _out = Convert.ToInt16(value);
                            else if (target == typeof(int?)) _out = Convert.ToInt32(value);
                            else if (target == typeof(long?)) _out = Convert.ToInt64(value);
                            else if (target == typeof(float?)) _out = Convert.ToSingle(value);
                            else if (target == typeof(double?)) _out = Convert.ToDouble(value);
                            else if (target == typeof(decimal?)) _out = Convert.ToDecimal(value);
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
                // Neither side is numeric here. A DateTime target is tried first, then a string
                // source; any other combination falls through to false.
                try
                {
                    //DateTime
                    if (target == typeof(System.DateTime))
                    {
                        try
                        {
                            // Three exact formats are tried in turn with the invariant culture:
                            // milliseconds after a dash, then no milliseconds, then milliseconds
                            // after a colon. If none matches, control falls through to the string
                            // conversion below.
                            _out = DateTime.ParseExact(value.ToString(), "yyyy-MM-dd HH:mm:ss-fff", System.Globalization.CultureInfo.InvariantCulture);
                            return true;
                        }
                        catch
                        {
                            try
                            {
                                _out = DateTime.ParseExact(value.ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                return true;
                            }
                            catch
                            {
                                try
                                {
                                    _out = DateTime.ParseExact(value.ToString(), "yyyy-MM-dd HH:mm:ss:fff", System.Globalization.CultureInfo.InvariantCulture);
                                    return true;
                                }
                                catch
                                {
                                    
                                }
                            }
                            
                        }
                        
                    }
                }
                catch
                {
                    
                }

                // A string source goes through To(target), which gives null instead of throwing on
                // a bad parse. The method therefore reports success here even when the text could
                // not be parsed; only an exception such as a null value returns false.
                try
                {
                    //String转数值类型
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
            }
            // Reached when no rule covers the type pair, for example a non-numeric class into
            // another unrelated class.
            return false;
        }
        /// <summary>
        /// The eleven built-in numeric types; the nullable forms are matched through IsNumericType.
        /// </summary>
        private static HashSet<Type> NumericTypes = new HashSet<Type>()
        {
            typeof(sbyte),typeof(byte),
            typeof(ushort),typeof(uint),typeof(ulong),
            typeof(short),typeof(int),typeof(long),
            typeof(float),typeof(double),typeof(decimal)
        };
        /// <summary>
        /// Also accepts the nullable form. Example: typeof(int?) unwraps to int, which is in the
        /// set, so the result is true. Nullable.GetUnderlyingType gives null for non-nullable
        /// types, and a HashSet lookup of null simply answers false.
        /// </summary>
        internal static bool IsNumericType(this Type type)
        {
            return NumericTypes.Contains(type) ||
                   NumericTypes.Contains(Nullable.GetUnderlyingType(type));
        }
        /// <summary>
        /// True when the type is T itself or Nullable&lt;T&gt;. Example:
        /// typeof(double?).Is&lt;double&gt;() is true, while typeof(float).Is&lt;double&gt;() is
        /// false.
        /// </summary>
        public static bool Is<T>(this Type type) where T : struct
        {
            //处理可空类型
            if (typeof(T) == type)
                return true;

            if (typeof(T?) == type)
                return true;

            return false;
        }
        /// <summary>
        /// Decides whether an output port type may connect to an input port type. Matching or
        /// nullable-compatible primitives, an object input, a string input fed by bool, int, float,
        /// double, long or byte, any numeric pair, and a numeric input with an object output all
        /// pass. Example: output int and input string? is allowed, but output string into input int
        /// is refused.
        /// </summary>
        public static bool TypeCheck<T>(Type outputType, Type inputType)
        {
            //检查包含Port输入输出类型
            if (outputType == typeof(StateMachineNode.StateType) || 
                inputType == typeof(StateMachineNode.StateType))
            {
                // StateType ports connect only to StateType ports, even when the other side is
                // object, so this check must stay ahead of the object rule below.
                if (outputType != inputType)
                    return false;
            }
            
            //处理object类型
            if (outputType == inputType)
            {
                return true;
            }
            else if (inputType == typeof(object))
            {
                // An object input takes any output type.
                return true;
            }

            //bool
            else if (inputType.Is<bool>() && outputType.Is<bool>())
            {
                return true;
            }

            //int
            else if (inputType.Is<int>() && outputType.Is<int>())
            {
                return true;
            }
            //float
            else if (inputType.Is<float>() && outputType.Is<float>())
            {
                return true;
            }

            //double
            else if (inputType.Is<double>() && outputType.Is<double>())
            {
                return true;
            }

            //long
            else if (inputType.Is<long>() && outputType.Is<long>())
            {
                return true;
            }

            //byte
            else if (inputType.Is<byte>() && outputType.Is<byte>())
            {
                return true;
            }

            else if (inputType == typeof(string) && (outputType.Is<bool>() || outputType.Is<int>() || outputType.Is<float>() || outputType.Is<double>() || outputType.Is<long>() || outputType.Is<byte>()))
            {
                return true;
            }
            else if (outputType.IsNumericType() && inputType.IsNumericType() ||
                     inputType.IsNumericType() && outputType == typeof(object))
                return true;

            return false;
        }
        /// <summary>
        /// Converts with Convert.ChangeType. A nullable T converts to the underlying type. Any
        /// conversion failure yields default(T), so "abc" into int gives 0, and failure looks the
        /// same as a real zero.
        /// </summary>
        public static T To<T>(this IConvertible obj)
        {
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
                        // Nullable targets convert to the underlying type, because
                        // Convert.ChangeType cannot target Nullable<T> directly; the boxed result
                        // then unboxes into T.
                        return (T)Convert.ChangeType(obj, Nullable.GetUnderlyingType(t));
                    }
                    catch
                    {
                        return default(T);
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
        /// Same conversion rules as the IConvertible overload, for any object value; a failed
        /// conversion is silent and gives default(T).
        /// </summary>
        public static T To<T>(this object obj)
        {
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
                        return default(T);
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
        /// Runtime-type version used by ConvertTo for string sources. Failure gives null, not an
        /// exception, and for a non-nullable value type that null is what callers receive.
        /// </summary>
        public static object To(this object obj, Type type)
        {
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)))
            {
                if (obj == null)
                {
                    return null;
                }
                else
                {
                    // Only a nullable bool target reaches here, because a plain bool is not a
                    // generic type. For it an empty string counts as false instead of failing to
                    // parse.
                    if(type == typeof(bool) || type == typeof(bool?))
                    {
                        if (obj is string && obj.ToString() == "")
                            return false;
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
        /// Finds the points where two outlines cross. Both geometries are widened by a 1-unit pen,
        /// the areas are intersected, and the centre of each resulting region is yielded. The
        /// result is lazy, so the geometry work runs only when the sequence is enumerated.
        /// </summary>
        public static IEnumerable<Point> GetIntersectionPoints(Geometry g1, Geometry g2)
        {
            // Widening turns each outline into a thin filled area, which makes an intersection of
            // the areas possible even when the inputs are bare lines.
            var og1 = g1.GetWidenedPathGeometry(new Pen(System.Windows.Media.Brushes.Black, 1));
            var og2 = g2.GetWidenedPathGeometry(new Pen(System.Windows.Media.Brushes.Black, 1));

            var cg = new CombinedGeometry(GeometryCombineMode.Intersect, og1, og2);
            var pg = cg.GetFlattenedPathGeometry();
            foreach (var figure in pg.Figures)
            {
                // Each flattened figure is one small overlap region; the centre of its bounding
                // box stands for one crossing point.
                var fig = new PathGeometry(new[] { figure }).Bounds;
                yield return new Point(fig.Left + fig.Width / 2, fig.Top + fig.Height / 2);
            }
        }
        /// <summary>
        /// Registry of every live NotifyInfo, one per object and property name created through
        /// WhenAnyValue. It is public, but the methods below read and change it under
        /// lockNotifyInfoList.
        /// </summary>
        public static List<Assist.NotifyInfo> NotifyInfoList = new List<Assist.NotifyInfo>();
        private static readonly object lockNotifyInfoList = new object();
        /// <summary>
        /// Adds the entry only if that same instance is not already present, then refreshes
        /// Global.Instance.BindSum.
        /// </summary>
        public static void NotifyInfoListAdd(Assist.NotifyInfo notifyInfo)
        {
            lock(lockNotifyInfoList)
            {
                if (NotifyInfoList.IndexOf(notifyInfo) == -1)
                    NotifyInfoList.Add(notifyInfo);

                // BindSum is the total number of accept bindings across all registered entries,
                // recomputed at the moment an entry joins or leaves.
                Global.Instance.BindSum = NotifyInfoList.Sum(x => x.AcceptInfoList.Count);
            }
            
        }
        /// <summary>
        /// Removes the entry if present and recomputes BindSum in the same way as the add.
        /// </summary>
        public static void NotifyInfoListRemove(Assist.NotifyInfo notifyInfo)
        {
            lock (lockNotifyInfoList)
            {
                if (NotifyInfoList.Contains(notifyInfo))
                    NotifyInfoList.Remove(notifyInfo);
                Global.Instance.BindSum = NotifyInfoList.Sum(x => x.AcceptInfoList.Count);
            }
        }
        /// <summary>
        /// Matches the object by reference and the property by exact name; null means WhenAnyValue
        /// has not yet registered that pair.
        /// </summary>
        public static Assist.NotifyInfo NotifyInfoListLookup(Assist.NotifyChangedObject obj, string name)
        {
            lock (lockNotifyInfoList)
            {
                var nodeInfo = NotifyInfoList.Where(x => x.Notify == obj && x.PropertyName == name).FirstOrDefault();

                return nodeInfo;
            }
        }
        /// <summary>
        /// Runs the action once for each registry entry belonging to obj, while holding the
        /// registry lock.
        /// </summary>
        public static void NotifyInfoListSafetyFor(this Assist.NotifyChangedObject obj, Action<Assist.NotifyInfo> action)
        {
            lock (lockNotifyInfoList)
            {
                // The matches are copied first, so the action may call NotifyInfoListRemove; the
                // lock is re-entrant on the same thread and the copied list is unaffected by the
                // removal.
                var list = NotifyInfoList.Where(x => x.Notify == obj).ToList();
                foreach (var item in list)
                {
                    action.Invoke(item);
                }
            }
        }

        /// <summary>
        /// Builds an empty List&lt;t&gt; at run time and returns it as object. Example: typeof(int)
        /// gives a new List&lt;int&gt;.
        /// </summary>
        public static object CreateListFromType(Type t)
        {
            var genericListType = typeof(List<>);
            var concreteListType = genericListType.MakeGenericType(t);
            return Activator.CreateInstance(concreteListType);
        }
        /// <summary>
        /// Returns the registry entry for obj and srcName, creating it when needed. A new entry is
        /// given one handler that serves any property of the object, because it reads the property
        /// name from the event arguments. A sender that is not a NotifyChangedObject gives null.
        /// </summary>
        public static Assist.NotifyInfo WhenAnyValue<TSender>
            (
                this TSender notifyInner,
                string srcName
            )
        {
            var ret = notifyInner as Assist.NotifyChangedObject;
            if (ret == null)
                return null;

            var notifyObj = ret as Assist.NotifyChangedObject;
            // Reusing the existing entry keeps one NotifyInfo per object and property, so bindings
            // and subscriptions made in separate calls share one set of lists and one task queue.
            var result = NotifyInfoListLookup(notifyObj, srcName);
            if (result != null)
                return result;

            var notifyInfo = new Assist.NotifyInfo(notifyObj, srcName);
            // Runs on every NotifyChanged of the object. It first writes the new value into all
            // bound targets and then runs the subscribers, each under the lock of its table.
            var handler = new Assist.NotifyChangedEventHandler((Assist.NotifyChangedObject sender, Assist.NotifyChangedEventArgs e) =>
            {
                var notifyObj = sender as Assist.NotifyChangedObject;

                // The object's own table, keyed by the changed property's name, holds every
                // AcceptInfo added through BindTo for that property.
                var existTmp = notifyObj.GetPropertyBindInfo(e.PropertyName);
                var newValue = e.NewValue;
                var valueSender = e.ValueSender;
                if (existTmp != null)
                {
                    notifyObj.SafetyActionAcceptInfoList((obj) =>
                    {
                        // A disabled object still raises events, but neither its bindings nor its
                        // subscribers receive anything.
                        if (obj.Disable)
                            return;

                        foreach (var acceptInfo in existTmp.Item3)
                        {
                            // Entries whose target type or property could not be found in BindTo
                            // stay in the table but are skipped here.
                            if (acceptInfo.AcceptType != null && acceptInfo.AcceptProperty != null)
                            {
                                ValuePassFunc(notifyObj, acceptInfo, valueSender, newValue);
                            }
                        }
                    });
                }

                // Subscriptions are looked up separately from bindings, so a property may have
                // only one kind, or both.
                var existSubscribeTmp = notifyObj.GetPropertyBindSubscribeInfo(e.PropertyName);
                if (existSubscribeTmp != null)
                {
                    notifyObj.SafetyActionSubscribeInfoList((obj) =>
                    {
                        if (obj.Disable)
                            return;

                        foreach (var subscribeInfo in existSubscribeTmp.Item3)
                        {
                            if(subscribeInfo.ActionWithArgs != null || subscribeInfo.ActionWithArgsWithValueSender != null)
                            {
                                // With ForceSyncSubscribe the callback runs on the thread that
                                // raised the change before the setter returns. Otherwise it is
                                // queued behind earlier callbacks of the same NotifyInfo and this
                                // thread goes on at once.
                                if (notifyObj.ForceSyncSubscribe)
                                {
                                    SubscribeFunc(subscribeInfo, valueSender, notifyObj, newValue);
                                }
                                else
                                {
                                    // The task is created unstarted; RunTask starts it only if it
                                    // is at the head of the queue, otherwise the continuation of
                                    // the task before it starts it.
                                    subscribeInfo.NotifyInfo.SubscribeInfoTaskBuffer.TaskListAdd(new Task(() =>
                                    {
                                        SubscribeFunc(subscribeInfo, valueSender, notifyObj, newValue);
                                    }));
                                    subscribeInfo.NotifyInfo.SubscribeInfoTaskBuffer.RunTask();
                                }
                            }
                            
                        }
                    });

                }

                
            });

            // Stored so that the clear and unsubscribe methods can detach this handler later.
            notifyInfo.Handler = handler;
            notifyInfo.Notify.AddHander(handler);

            NotifyInfoListAdd(notifyInfo);
            return notifyInfo;
        }
        /// <summary>
        /// Writes a changed value into one bound target. List targets get the value appended with
        /// its sender and are trimmed to MaxListCount; other targets get the property set. The
        /// conversion goes through the source object's ConvertTo, and a false result means nothing
        /// is written.
        /// </summary>
        public static void ValuePassFunc(Assist.NotifyChangedObject sender, Assist.AcceptInfo _acceptInfo, object valueSender, object value)
        {
            object val = null;

            if (_acceptInfo.IsList)
            {
                // For a list target, the element's second generic argument is the value type.
                // Example: a property of type List<KeyValuePair<K, V>> gives V, and the value is
                // converted to V before it is added.
                var genType = _acceptInfo.AcceptProperty.PropertyType.GenericTypeArguments.Length != 0 ? _acceptInfo.AcceptProperty.PropertyType.GenericTypeArguments[0] : null;
                genType = genType.GenericTypeArguments.Length != 0 ? genType.GenericTypeArguments[1] : null;
                if (genType != null && sender.ConvertTo(value, genType, ref val))
                {
                    _acceptInfo.ListAdd.Invoke(_acceptInfo.Accept, new object[] { valueSender, val });
                    // Keeps the list at MaxListCount by dropping the oldest entry. Example: with
                    // MaxListCount 256, the add that makes 257 entries is followed by removal of
                    // index 0, leaving 256. NotifyChangedTrigger is invoked after that.
                    int listCount = (int)_acceptInfo.GetListCount.Invoke(_acceptInfo.Accept, new object[] { });
                    if (listCount > _acceptInfo.MaxListCount)
                        _acceptInfo.ListRemoveAt.Invoke(_acceptInfo.Accept, new object[] { 0 });
                    _acceptInfo.NotifyChangedTrigger.Invoke(_acceptInfo.Accept, new object[] { });
                }
            }
            else
            {
                if (sender.ConvertTo(value, _acceptInfo.AcceptProperty.PropertyType, ref val))
                {
                    // The receiver records who sent the value before the property changes, so
                    // anything its setter raises can pass the origin on.
                    if (_acceptInfo.Accept is NotifyChangedObject acceptObj)
                        acceptObj.ValueSender = valueSender;

                    try
                    {
                        // The compiled setter from BindTo is tried first; it exists only when
                        // BindTo was called with TSender exactly OutputEndpoint or InputEndpoint.
                        if (_acceptInfo.SetValueFast != null)
                        {
                            _acceptInfo.SetValueFast.Invoke(_acceptInfo.Accept, val);
                        }
                        else
                            _acceptInfo.AcceptProperty.SetValue(_acceptInfo.Accept, val);

                    }
                    catch
                    {
                        // If the compiled setter throws, the write is repeated through reflection;
                        // an exception there propagates to the caller.
                        _acceptInfo.AcceptProperty.SetValue(_acceptInfo.Accept, val);
                    }

                }
            }
            
        }
        public static void SubscribeFunc(Assist.SubscribeInfo subscribeInfo, object valueSender, object param1, object param2)
        {
            // The AutoResetEvent starts signalled, so the first call passes straight through.
            // Later calls for the same subscription wait until the one in progress calls Set,
            // which keeps a subscriber from running twice at once, even when it is called both
            // inline and from the task buffer. A nested call on the same thread runs without
            // waiting.
            bool nested = System.Threading.Monitor.IsEntered(subscribeInfo);
            if (!nested) subscribeInfo.Sem.WaitOne();
            try
            {
                // Holding the SubscribeInfo's monitor while the action runs is what lets
                // Monitor.IsEntered recognise a re-entrant call from inside that action.
                lock (subscribeInfo)
                {
                    // A subscription normally sets only one of the two delegates; if both were
                    // set, the one taking a value sender wins.
                    if (subscribeInfo.ActionWithArgsWithValueSender != null)
                        subscribeInfo.ActionWithArgsWithValueSender(valueSender, param1, param2);
                    else if (subscribeInfo.ActionWithArgs != null)
                        subscribeInfo.ActionWithArgs(param1, param2);
                }
            }
            finally
            {
                if (!nested) subscribeInfo.Sem.Set();
            }
        }

        /// <summary>
        /// Base for objects whose property changes can be bound and subscribed to. It owns two
        /// tables keyed by property name, one of bound targets and one of subscribers, and one
        /// NotifyChanged event that the WhenAnyValue handler listens to.
        /// </summary>
        public class NotifyChangedObject
        {
            public readonly object lockSem = new object();
            /// <summary>
            /// One tuple per source property name: the name, its PropertyInfo and every AcceptInfo
            /// bound to it. The property is public, but the methods below use lockAcceptInfoList
            /// for all reads and changes.
            /// </summary>
            public List<Tuple<string, PropertyInfo, List<Assist.AcceptInfo>>> AcceptInfoList { get; set; } = new List<Tuple<string, PropertyInfo, List<AcceptInfo>>>();
            private readonly object lockAcceptInfoList = new object();
            /// <summary>
            /// Same layout as AcceptInfoList, holding SubscribeInfo entries and guarded by
            /// lockSubscribeInfoList.
            /// </summary>
            public List<Tuple<string, PropertyInfo, List<Assist.SubscribeInfo>>> SubscribeInfoList { get; set; } = new List<Tuple<string, PropertyInfo, List<SubscribeInfo>>>();
            private readonly object lockSubscribeInfoList = new object();
            public event NotifyChangedEventHandler NotifyChanged;

            /// <summary>
            /// Stores the new value into the backing field and then raises NotifyChanged. The event
            /// fires even when the value is unchanged. CallerMemberName fills in the name of the
            /// property setter that calls it.
            /// </summary>
            public void OnNotifyChanged<TReturn>(ref TReturn fieldvalue, object endpoint, TReturn newvalue, [System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
            {
                fieldvalue = newvalue;
                NotifyChanged?.Invoke(this, new NotifyChangedEventArgs(propertyName, (object)newvalue, endpoint));
            }
            /// <summary>
            /// Raises the change without storing anything, for properties that keep their value
            /// elsewhere.
            /// </summary>
            public void OnNotifyChanged<TReturn>(TReturn newvalue, object endpoint, [System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
            {
                NotifyChanged?.Invoke(this, new NotifyChangedEventArgs(propertyName, (object)newvalue, endpoint));
            }
            /// <summary>
            /// The handler is attached only while NotifyChanged has none, so this path never
            /// attaches more than one handler to an object. Because the handler looks up its
            /// tables by e.PropertyName, the first handler attached serves every property of the
            /// object.
            /// </summary>
            public void AddHander(NotifyChangedEventHandler handler)
            {
                if (NotifyChanged == null)
                    NotifyChanged += handler;
            }
            /// <summary>
            /// Conversion hook used by ValuePassFunc for every value leaving this object. The base
            /// version hands the value over unchanged and always succeeds.
            /// </summary>
            public virtual bool ConvertTo(object value, Type target, ref object _out)
            {
                _out = value;
                return true;
            }
            private bool disable = false;
            /// <summary>
            /// When true, the WhenAnyValue handler forwards nothing from this object to bindings or
            /// subscribers.
            /// </summary>
            public virtual bool Disable 
            { get => disable; 
                set => disable = value; }
            private object valueSender = null;
            /// <summary>
            /// Origin of the last value written into this object by ValuePassFunc.
            /// </summary>
            public object ValueSender
            {
                get => valueSender;
                set => valueSender = value;
            }
            /// <summary>
            /// Chooses inline subscriber calls over the queued task buffer; see the handler in
            /// WhenAnyValue.
            /// </summary>
            public bool ForceSyncSubscribe { get; set; } = false;
            /// <summary>
            /// Appends to the tuple for this property name, creating it on first use. The
            /// PropertyInfo of the first call is the one kept.
            /// </summary>
            public void CreatePropertyBindInfo(string name, PropertyInfo propertyInfo, Assist.AcceptInfo info)
            {
                lock (lockAcceptInfoList)
                {
                    var exist = AcceptInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    if (exist == null)
                    {
                        var obj = new Tuple<string, PropertyInfo, List<AcceptInfo>>(name, propertyInfo, new List<AcceptInfo>());
                        obj.Item3.Add(info);
                        AcceptInfoList.Add(obj);
                    }
                    else
                    {
                        exist.Item3.Add(info);
                    }
                }
            }
            /// <summary>
            /// Returns the property's tuple, or null when nothing is bound to it. The returned list
            /// is used after this lock is released, which is why the handler reads it inside
            /// SafetyActionAcceptInfoList.
            /// </summary>
            public Tuple<string, PropertyInfo, List<Assist.AcceptInfo>> GetPropertyBindInfo(string name)
            {
                lock (lockAcceptInfoList)
                {
                    return AcceptInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                }
            }
            /// <summary>
            /// Removes, from each property tuple, the first binding with this target object and
            /// target property name, and drops tuples left empty.
            /// </summary>
            public void AcceptInfoListRemove(object Accept, string AcceptPropertyName)
            {
                lock (lockAcceptInfoList)
                {
                    var removeList = new List<Tuple<string, PropertyInfo, List<AcceptInfo>>>();
                    foreach (var item in AcceptInfoList)
                    {
                        var acceptInfo = item.Item3.Where(x => x.Accept == Accept && x.AcceptDestPropertyName == AcceptPropertyName).FirstOrDefault();
                        if (acceptInfo != null)
                        {
                            item.Item3.Remove(acceptInfo);
                            if (item.Item3.Count == 0)
                                removeList.Add(item);
                        }
                    }
                    // Empty tuples are removed only after the loop, because a List cannot be
                    // changed while it is being enumerated.
                    foreach (var item in removeList)
                    {
                        AcceptInfoList.Remove(item);
                    }
                }
            }
            /// <summary>
            /// Runs the action while holding the binding table lock, so the handler's loop over a
            /// tuple's list cannot overlap an add or removal.
            /// </summary>
            public void SafetyActionAcceptInfoList(Action<NotifyChangedObject> action)
            {
                lock (lockAcceptInfoList)
                {
                    action(this);
                }
            }

            /// <summary>
            /// Subscription counterpart of CreatePropertyBindInfo: one tuple per property name,
            /// created on first use.
            /// </summary>
            public void CreatePropertyBindSubscribeInfo(string name, PropertyInfo propertyInfo, Assist.SubscribeInfo info)
            {
                lock (lockSubscribeInfoList)
                {
                    var exist = SubscribeInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                    if (exist == null)
                    {
                        var obj = new Tuple<string, PropertyInfo, List<SubscribeInfo>>(name, propertyInfo, new List<SubscribeInfo>());
                        obj.Item3.Add(info);
                        SubscribeInfoList.Add(obj);
                    }
                    else
                    {
                        exist.Item3.Add(info);
                    }
                }
            }
            public Tuple<string, PropertyInfo, List<Assist.SubscribeInfo>> GetPropertyBindSubscribeInfo(string name)
            {
                lock (lockSubscribeInfoList)
                {
                    return SubscribeInfoList.Where(x => x.Item1 == name).FirstOrDefault();
                }
            }
            /// <summary>
            /// Matches only two-argument actions, by delegate equality, across all properties, and
            /// drops tuples left empty after the loop.
            /// </summary>
            public void SubscribeInfoListRemove(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    var removeList = new List<Tuple<string, PropertyInfo, List<SubscribeInfo>>>();
                    foreach (var item in SubscribeInfoList)
                    {
                        var acceptInfo = item.Item3.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                        if (acceptInfo != null)
                        {
                            item.Item3.Remove(acceptInfo);
                            if (item.Item3.Count == 0)
                                removeList.Add(item);
                        }
                    }
                    foreach (var item in removeList)
                    {
                        SubscribeInfoList.Remove(item);
                    }
                }
            }
            /// <summary>
            /// Empties the whole subscription table for every property of this object in one step.
            /// </summary>
            public void SubscribeInfoListClear()
            {
                lock (lockSubscribeInfoList)
                {
                    SubscribeInfoList.Clear();
                }
            }
            /// <summary>
            /// Holds the subscription table lock for the action. Inline subscriber calls from the
            /// handler run inside it.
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
        /// NewValue is the value just set, and ValueSender is the endpoint argument passed to
        /// OnNotifyChanged.
        /// </summary>
        public class NotifyChangedEventArgs : EventArgs
        {
            public object NewValue { get; set; }
            public object ValueSender { get; set; }
            public string PropertyName { get; set; }
            public NotifyChangedEventArgs(string propertyName, object newValue = null, object valueSender = null)
            {
                PropertyName = propertyName;
                NewValue = newValue;
                ValueSender = valueSender;
            }
        }
        /// <summary>
        /// The sender is typed as the base class, so one handler can serve every
        /// NotifyChangedObject.
        /// </summary>
        public delegate void NotifyChangedEventHandler(Assist.NotifyChangedObject sender, NotifyChangedEventArgs e);
        /// <summary>
        /// Serial queue of unstarted tasks. Only the head of TaskList is ever started, and each
        /// task's continuation removes it and starts the next one. Tasks therefore run one at a
        /// time in insertion order, and a task that throws still hands over to its successor.
        /// </summary>
        public class TaskBufferType
        {
            public List<Task> TaskList { get; set; } = new List<Task>();
            private readonly object lockTaskList = new object();
            // 将task添加到任务池
            public void TaskListAdd(Task task)
            {
                lock (lockTaskList)
                {
                    //注册Task执行结束之后操作(执行结束之后从任务池中移除)
                    //注意:相关task执行结束后需要从任务池中移除(从任务池中弹出task)
                    task.ContinueWith(t =>
                    {
                        //将task从任务池中移除
                        Task nextTask = PopNext(t);
                        //开始下一个
                        if (nextTask != null)
                        {
                            // RunTask may try to start the same head at the same moment; locking
                            // the task and checking for Created means Start, which throws on a
                            // task already started, runs only once.
                            lock (nextTask)
                            {
                                if (nextTask.Status == TaskStatus.Created)
                                {
                                    nextTask.Start();
                                }
                            }
                        }
                    });
                    //将task加入任务池中
                    TaskList.Add(task);
                }
            }
            //将task从任务池中移除
            public Task PopNext(Task task)
            {
                // Removes the finished task and returns the new head, or null once the queue is
                // empty.
                lock (lockTaskList)
                {
                    //将task从任务池中移除
                    if (task != null)
                        TaskList.Remove(task);
                    if (TaskList.Count > 0)
                        return TaskList[0];
                }
                return null;
            }
            //开始当前任务
            public void RunTask()
            {
                // Starts the head only if it has not begun. When the head is already running, the
                // new task waits for that head's continuation.
                lock (lockTaskList)
                {
                    //相关NotifyObject给新的数据之后,由这里触发相关事件
                    if (TaskList.Count > 0)
                    {
                        var task = TaskList[0];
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
        /// Registry entry for one property of one NotifyChangedObject. It holds the handler, the
        /// bindings and subscriptions made through it, and the queue that runs its subscribers in
        /// order. Each list has its own lock.
        /// </summary>
        public class NotifyInfo
        {
            public List<Assist.SubscribeInfo> SubscribeInfoList { get; set; } = new List<SubscribeInfo>();
            private readonly object lockSubscribeInfoList = new object();
            public List<Assist.AcceptInfo> AcceptInfoList { get; set; } = new List<AcceptInfo>();
            private readonly object lockAcceptInfoList = new object();
            /// <summary>
            /// Shared by all subscribers of this property, so queued callbacks for it never run in
            /// parallel with each other.
            /// </summary>
            public Assist.TaskBufferType SubscribeInfoTaskBuffer { get; set; } = new Assist.TaskBufferType();
            public Type NotifyType { get; set; }
            public NotifyChangedObject Notify { get; set; }
            public string PropertyName { get; set; }
            public NotifyInfo(Assist.NotifyChangedObject notify, string propertyName)
            {
                Notify = notify;
                NotifyType = notify.GetType();
                PropertyName = propertyName;
                // Looked up including non-public instance properties. BindTo and Subscribe read
                // the current value through it, so the name passed to WhenAnyValue must be a
                // property of that object.
                NotifyProperty = NotifyType.GetProperty(PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            }
            public PropertyInfo NotifyProperty { get; set; }
            public NotifyChangedEventHandler Handler { get; set; } 
            /// <summary>
            /// Read without the lock; the clear methods use these to decide whether to drop the
            /// entry from NotifyInfoList.
            /// </summary>
            public bool AcceptInfoListEmpty { get => AcceptInfoList.Count == 0; }
            public bool SubscribeInfoListEmpty { get => SubscribeInfoList.Count == 0; }
            /// <summary>
            /// Finds an existing binding by target object reference and target property name;
            /// BindTo uses it to refuse duplicates.
            /// </summary>
            public Assist.AcceptInfo AcceptInfoListExist(object accept, string acceptPropertyName)
            {
                lock (lockAcceptInfoList)
                {
                    return AcceptInfoList.Where(x => x.Accept == accept && x.AcceptDestPropertyName == acceptPropertyName).FirstOrDefault();
                }

            }
            public void AcceptInfoListAdd(Assist.AcceptInfo acceptInfo)
            {
                lock (lockAcceptInfoList)
                {
                    if (AcceptInfoList.IndexOf(acceptInfo) == -1)
                        AcceptInfoList.Add(acceptInfo);
                }

            }
            public void AcceptInfoListRemove(Assist.AcceptInfo acceptInfo)
            {
                lock (lockAcceptInfoList)
                {
                    if (AcceptInfoList.Contains(acceptInfo))
                        AcceptInfoList.Remove(acceptInfo);
                }

            }
            /// <summary>
            /// Removes the matching binding and reports whether the list is now empty. The nested
            /// call takes the same lock again, which is allowed on the same thread.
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
                    if (AcceptInfoList.Count == 0)
                        return true;

                    return false;
                }


            }
            /// <summary>
            /// Duplicate checks compare delegates by equality, so the same method on the same
            /// instance counts as already subscribed.
            /// </summary>
            public Assist.SubscribeInfo SubscribeInfoListExist(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    return SubscribeInfoList.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                }

            }
            public Assist.SubscribeInfo SubscribeInfoListExist(Action<object, object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    return SubscribeInfoList.Where(x => x.ActionWithArgsWithValueSender == action).FirstOrDefault();
                }

            }
            /// <summary>
            /// Adds the subscription once and refreshes Global.Instance.SubscribeSum from all
            /// registered entries.
            /// </summary>
            public void SubscribeInfoListAdd(Assist.SubscribeInfo subscribeInfo)
            {
                lock (lockSubscribeInfoList)
                {
                    if (SubscribeInfoList.IndexOf(subscribeInfo) == -1)
                        SubscribeInfoList.Add(subscribeInfo);

                    // SubscribeSum is the total number of subscriptions across every NotifyInfo in
                    // the registry.
                    Global.Instance.SubscribeSum = Assist.NotifyInfoList.Sum(x => x.SubscribeInfoList.Count);
                }
            }
            public void SubscribeInfoListRemove(Assist.SubscribeInfo subscribeInfo)
            {
                lock (lockSubscribeInfoList)
                {
                    if (SubscribeInfoList.Contains(subscribeInfo))
                        SubscribeInfoList.Remove(subscribeInfo);

                    Global.Instance.SubscribeSum = Assist.NotifyInfoList.Sum(x => x.SubscribeInfoList.Count);
                }
            }
            public void SubscribeInfoListClear()
            {
                lock (lockSubscribeInfoList)
                {
                    SubscribeInfoList.Clear();

                    Global.Instance.SubscribeSum = Assist.NotifyInfoList.Sum(x => x.SubscribeInfoList.Count);
                }
            }
            /// <summary>
            /// Removes the first two-argument subscription equal to action and reports whether this
            /// entry has no subscriptions left.
            /// </summary>
            public bool SubscribeInfoListRemove(Action<object, object> action)
            {
                lock (lockSubscribeInfoList)
                {
                    var exist = SubscribeInfoList.Where(x => x.ActionWithArgs == action).FirstOrDefault();
                    if (exist != null)
                    {
                        SubscribeInfoListRemove(exist);
                    }

                    Global.Instance.SubscribeSum = Assist.NotifyInfoList.Sum(x => x.SubscribeInfoList.Count);
                    if (SubscribeInfoList.Count == 0)
                        return true;
                    
                    return false;
                }
            }
        }
        /// <summary>
        /// Describes one bound target: the object, the property to write and, for list targets, the
        /// reflected methods ValuePassFunc calls to add, count, trim and refresh.
        /// </summary>
        public class AcceptInfo
        {
            public bool IsList { get; set; } = false;
            public MethodInfo ListAdd { get; set; } = null;
            public MethodInfo ListRemove { get; set; } = null;
            public MethodInfo ListRemoveAt { get; set; } = null;
            public MethodInfo ListClear { get; set; } = null;
            public MethodInfo GetListCount { get; set; } = null;
            public MethodInfo NotifyChangedTrigger { get; set; } = null;
            /// <summary>
            /// Default cap on list targets, used when the target does not report its own
            /// MaxListCount.
            /// </summary>
            public int MaxListCount { get; set; } = 256;
            public Type AcceptType { get; set; }
            public PropertyInfo AcceptProperty { get; set; }
            /// <summary>
            /// Compiled setter called dynamically by ValuePassFunc; null makes it fall back to
            /// PropertyInfo.SetValue.
            /// </summary>
            public dynamic SetValueFast { get; set; }
            public object Accept { get; set; }
            public string AcceptDestPropertyName { get; set; }
            public NotifyInfo NotifyInfo { get; set; }
            public System.Action<Endpoint, object> SetValueFast2 { get; set; }
        }
        /// <summary>
        /// One subscriber callback. Its Sem, together with its monitor, keeps the callback from
        /// overlapping itself.
        /// </summary>
        public class SubscribeInfo
        {
            /// <summary>
            /// Created signalled so the first SubscribeFunc call does not wait.
            /// </summary>
            public AutoResetEvent Sem { get; set; } = new AutoResetEvent(true);
            /// <summary>
            /// 具有参数的操作(不具有对象发送者)
            /// </summary>
            public Action<object, object> ActionWithArgs { get; set; }
            /// <summary>
            /// 具有参数的操作(具有对象发送者)
            /// </summary>
            public Action<object, object, object> ActionWithArgsWithValueSender { get; set; }
            public NotifyInfo NotifyInfo { get; set; }
        }
        /// <summary>
        /// Binds this source property to property destName of accept. It does nothing if that pair
        /// is already bound. Otherwise it pushes the current value at once so the target starts in
        /// step, then registers the binding on both the source object and the NotifyInfo.
        /// </summary>
        public static void BindTo<TSender>
            (
                this Assist.NotifyInfo notifyInfo,
                TSender accept,
                string destName
            )
        {

            var result = notifyInfo.AcceptInfoListExist(accept, destName);
            if (result != null)
                return;

            var info = new Assist.AcceptInfo();
            info.NotifyInfo = notifyInfo;
            if (notifyInfo.NotifyType != null)
            {
                // Input endpoints whose runtime type name starts with ValueNodeInputList are
                // treated as lists. Their methods are found by name through reflection, and
                // ValuePassFunc later calls them.
                if (accept is InputEndpoint inputEndpoint)
                {
                    var inputEndpointTypeName = inputEndpoint.GetType().Name;
                    info.Accept = accept;
                    info.AcceptType = accept.GetType();
                    //如果是列表
                    if (inputEndpointTypeName.StartsWith("ValueNodeInputList"))
                    {
                        info.IsList = true;
                        var maxListCount = info.AcceptType.GetProperty("MaxListCount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        var maxListCountValue = maxListCount.GetValue(inputEndpoint);
                        // A null MaxListCount falls back to 256; a missing property of that name
                        // would stop the bind here with an exception.
                        info.MaxListCount = maxListCountValue == null ? 256 : Convert.ToInt32(maxListCountValue);
                        info.ListAdd = info.AcceptType.GetMethod("ValueAdd");
                        info.ListRemove = info.AcceptType.GetMethod("ValueRemove");
                        info.ListRemoveAt = info.AcceptType.GetMethod("ValueRemoveAt");
                        info.ListClear = info.AcceptType.GetMethod("ValueClear");
                        info.GetListCount = info.AcceptType.GetMethod("GetListCount");
                        info.NotifyChangedTrigger = info.AcceptType.GetMethod("NotifyChangedTrigger");
                    }
                }

                // Current value of the source property, pushed to the target below so it does not
                // wait for the next change.
                var val = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);
                info.Accept = accept;
                info.AcceptType = accept.GetType();
                if (info.AcceptType != null)
                {
                    info.AcceptProperty = info.AcceptType.GetProperty(destName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (info.AcceptProperty != null)
                    {
                        if (accept is Endpoint)
                            info.SetValueFast2 = ((accept as Endpoint).SetValueFast);
                        // The check is on the compile-time type argument, not on accept's runtime
                        // type. Passing a subclass or object as TSender leaves SetValueFast null,
                        // and reflection is used instead.
                        if (typeof(TSender) == typeof(OutputEndpoint))
                        {
                            info.SetValueFast = FastInvoke.BuildUntypedSetterT((dynamic)(accept as OutputEndpoint), info.AcceptProperty);
                        }
                        else if (typeof(TSender) == typeof(InputEndpoint))
                        {
                            info.SetValueFast = FastInvoke.BuildUntypedSetterT((dynamic)(accept as InputEndpoint), info.AcceptProperty);
                        }

                        // List targets receive the source object as value sender; plain targets
                        // receive null here.
                        if (info.IsList)
                            ValuePassFunc(notifyInfo.Notify, info, notifyInfo.Notify, val);
                        else
                            ValuePassFunc(notifyInfo.Notify, info, null, val);
                    }
                }
            }

            info.AcceptDestPropertyName = destName;
            // Registration also happens when the target property was not found; the handler skips
            // such entries because AcceptProperty is null.
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            notifyInfo.Notify.CreatePropertyBindInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, info);
            notifyInfo.AcceptInfoListAdd(info);
        }
        /// <summary>
        /// dest must be a plain member access such as x =&gt; x.Value, whose member name becomes
        /// destName; a body of another shape fails the cast below.
        /// </summary>
        public static void BindTo<TSender, TRet>
            (
                this Assist.NotifyInfo notifyInfo,
                TSender accept,
                Expression<Func<TSender, TRet>> dest
            )
        {
            if (dest == null || dest.Body == null)
                return;

            var expression = (MemberExpression)dest.Body;
            var destName = expression.Member.Name;

            BindTo<TSender>
            (
                notifyInfo,
                accept,
                destName
            );
        }
        /// <summary>
        /// Removes the binding from the object's table and from this NotifyInfo. It detaches the
        /// handler when the object has no bindings or subscriptions left, and drops the registry
        /// entry when this NotifyInfo has none.
        /// </summary>
        public static void ClearBindTo<TSender>
            (
                this Assist.NotifyInfo notifyInfo,
                TSender accept,
                string destName
            )
        {
            notifyInfo.Notify.AcceptInfoListRemove(accept, destName);
            notifyInfo.AcceptInfoListRemove(accept, destName);
            // Both of the object's tables must be empty, because the same handler also drives
            // subscriptions on other properties of the object.
            if (notifyInfo.Notify.AcceptInfoList.Count == 0 &&
                notifyInfo.Notify.SubscribeInfoList.Count == 0)
            {
                notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
            }
            // Once removed, a later WhenAnyValue creates a fresh NotifyInfo with a new handler and
            // queue.
            if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
            {
                Assist.NotifyInfoListRemove(notifyInfo);
            }
        }
        /// <summary>
        /// Expression form of ClearBindTo; the lambda body must be a member access, as in the
        /// BindTo overload.
        /// </summary>
        public static void ClearBindTo<TSender, TRet>
            (
                this Assist.NotifyInfo notifyInfo,
                TSender accept,
                Expression<Func<TSender, TRet>> dest
            )
        {
            if (dest == null || dest.Body == null)
                return;

            var expression = (MemberExpression)dest.Body;
            var destName = expression.Member.Name;

            ClearBindTo<TSender>
            (
                notifyInfo,
                accept,
                destName
            );
        }
        public static void UnSubscribe
            (
                this Assist.NotifyInfo notifyInfo,
                Action<object, object> action
            )
        {
            // Only two-argument subscriptions are matched, by delegate equality. Three-argument
            // subscriptions are not removed here. Only this property's entry on the object loses it.
            var subscribeTmp = notifyInfo.SubscribeInfoListExist(action);
            // The removal from the object's table runs under its subscription lock, and the tuple
            // is dropped only when this removal left it empty.
            notifyInfo.Notify.SafetyActionSubscribeInfoList((obj) =>
            {
                var entry = obj.GetPropertyBindSubscribeInfo(notifyInfo.PropertyName);
                if (entry != null && subscribeTmp != null && entry.Item3.Remove(subscribeTmp) && entry.Item3.Count == 0)
                    obj.SubscribeInfoList.Remove(entry);
            });
            notifyInfo.SubscribeInfoListRemove(action);
            // Handler detach and registry removal follow the same rules as in ClearBindTo.
            if (notifyInfo.Notify.AcceptInfoList.Count == 0 &&
                notifyInfo.Notify.SubscribeInfoList.Count == 0)
            {
                notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
            }
            if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
            {
                Assist.NotifyInfoListRemove(notifyInfo);
            }
            
        }
        /// <summary>
        /// Removes every subscription on every property of obj while keeping bindings. Each
        /// registry entry for obj is handled in turn: the handler is detached if no bindings
        /// remain, and the entry is dropped if it has no bindings.
        /// </summary>
        public static void ClearSubscribe
            (
                this Assist.NotifyChangedObject obj
            )
        {
            obj.NotifyInfoListSafetyFor(notifyInfo =>
            {
                // This clears the object's whole subscription table, not just this property's, so
                // repeating it for each entry changes nothing after the first.
                notifyInfo.Notify.SubscribeInfoListClear();
                notifyInfo.SubscribeInfoListClear();
                if (notifyInfo.Notify.AcceptInfoList.Count == 0 &&
                    notifyInfo.Notify.SubscribeInfoList.Count == 0)
                {
                    notifyInfo.Notify.NotifyChanged -= notifyInfo.Handler;
                }
                if (notifyInfo.AcceptInfoListEmpty && notifyInfo.SubscribeInfoListEmpty)
                {
                    Assist.NotifyInfoListRemove(notifyInfo);
                }
            });
            

        }
        /// <summary>
        /// Adds a two-argument callback receiving the source object and the new value. An equal
        /// delegate already subscribed makes this a no-op. By default the callback is run once at
        /// once with the current value, before it is registered.
        /// </summary>
        public static void Subscribe
        (
            this Assist.NotifyInfo notifyInfo,
            Action<object, object> action,
            bool actionWhenBinding = true
        )
        {

            // Checked first, so a duplicate call does not run the initial invocation again.
            var result = notifyInfo.SubscribeInfoListExist(action);
            if (result != null)
                return;

            var info = new Assist.SubscribeInfo();
            info.NotifyInfo = notifyInfo;
            // The initial call runs on the caller's thread, outside the task queue and the
            // subscription's Sem.
            if (actionWhenBinding)
            {
                if (notifyInfo.NotifyType != null)
                {
                    if (action != null)
                    {
                        var val = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);
                        action.Invoke(notifyInfo.Notify, val);
                    }
                }
            }
            info.ActionWithArgs = action;
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            notifyInfo.Notify.CreatePropertyBindSubscribeInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, info);
            notifyInfo.SubscribeInfoListAdd(info);
        }
        /// <summary>
        /// Three-argument form whose first argument is the value sender. Apart from the delegate
        /// type it follows the same steps as the two-argument Subscribe.
        /// </summary>
        public static void Subscribe
        (
            this Assist.NotifyInfo notifyInfo,
            Action<object, object, object> action,
            bool actionWhenBinding = true
        )
        {

            var result = notifyInfo.SubscribeInfoListExist(action);
            if (result != null)
                return;

            var info = new Assist.SubscribeInfo();
            info.NotifyInfo = notifyInfo;
            if (actionWhenBinding)
            {
                if (notifyInfo.NotifyType != null)
                {
                    if (action != null)
                    {
                        var val = notifyInfo.NotifyProperty.GetValue(notifyInfo.Notify);
                        // No sender exists for the initial value, so null is passed as the value
                        // sender.
                        action.Invoke(null, notifyInfo.Notify, val);
                    }
                }
            }
            info.ActionWithArgsWithValueSender = action;
            notifyInfo.Notify.AddHander(notifyInfo.Handler);
            notifyInfo.Notify.CreatePropertyBindSubscribeInfo(notifyInfo.PropertyName, notifyInfo.NotifyProperty, info);
            notifyInfo.SubscribeInfoListAdd(info);
        }
        /// <summary>
        /// Expression form of WhenAnyValue. The lambda body must be a member access, whose name
        /// selects the property; a null expression or a non-NotifyChangedObject sender returns
        /// null.
        /// </summary>
        public static NotifyInfo WhenAnyValue<TSender, TRet>(this TSender notifyInner, Expression<Func<TSender, TRet>> src)
        {
            var ret = notifyInner as Assist.NotifyChangedObject;
            if (ret == null)
                return null;

            if (src == null || src.Body == null)
                return null;

            var expression = (MemberExpression)src.Body;
            var srcName = expression.Member.Name;

            return notifyInner.WhenAnyValue<TSender>(srcName);
        }
    }
}
