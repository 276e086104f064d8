/*
 * Takes the value on the object input and reads one element or a nested element from it, using the
 * index input, then publishes the result on the element-value output. Load subscribes a single
 * handler to the object, index and signal inputs. When the index changes or the signal is true,
 * index text without a dot goes through RefreshOutput as one key, and text with a dot goes through
 * GetValue as a path. Both lookups branch on the runtime shape of the value and end with dynamic
 * indexing. Several branches do not write the output, so a lookup can leave the previous result in
 * place.
 */
using BradeZo.Viewer.View;
using BradeZo.Dispatch.LowCode.Editor;
using Newtonsoft.Json.Linq;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// Node that reads one element from a list, dictionary, tuple, JSON token or JSON text. A
    /// single key goes through RefreshOutput, and a dotted path goes through GetValue.
    /// </summary>
    public class GetItemNode : LowCodeNode
    {
        public override string Name => NameDefine;

        /// <summary>
        /// Holds the value being indexed. GetValue starts its walk from this value, and the handler
        /// in Load passes it to RefreshOutput.
        /// </summary>
        private ValueNodeInput<object> Object = new()
        {
            Name = "对象",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("输入对象").ToString(),
        };

        /// <summary>
        /// The index text is kept as a string, so a list position like "3" reaches the lookups as
        /// text and is turned into 3 by Convert.ToInt32 or int.TryParse.
        /// </summary>
        private ValueNodeInput<string> IndexName = new()
        {
            Name = "访问索引",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("输入访问索引").ToString(),
        };

        /// <summary>
        /// When this changes to true, the lookup runs again from the stored index text. Its value
        /// is then copied to TO.
        /// </summary>
        private ValueNodeInput<bool?> TI = new()
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo().Append("信号输入").ToString(),
        };
        /// <summary>
        /// Null here means either the element was null or the index was outside the collection, so
        /// the two cases look the same downstream.
        /// </summary>
        private ValueNodeOutput<object> ObjectValue = new()
        {
            Name = "元素值",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("输出元素值").ToString(),
        };

        private ValueNodeOutput<bool?> TO = new()
        {
            Name = "信号输出",
            Helper = new Assist.HelperInfo().Append("信号输出").ToString(),
        };

        /// <summary>
        /// Static and settable, so these values are shared by every instance rather than set per
        /// node.
        /// </summary>
        public static NodeSort MainType { get; set; } = new OperateNodeType();

        public static string NameDefine { get; set; } = "获取元素值";

        public static string FIcon { get; set; } = "\ue6b5";

        public static int SortIndex { get; set; } = 5;

        public GetItemNode()
        {
            InputsAdd(Object);
            InputsAdd(IndexName);
            InputsAdd(TI);

            OutputsAdd(ObjectValue);
            OutputsAdd(TO);
        }

        /// <summary>
        /// Returns null for null or empty text and for text that is not a JSON object. The caller
        /// then tries the next shape.
        /// </summary>
        public JObject TryParseJObject(string str)
        {
            try
            {
                return string.IsNullOrEmpty(str) ? null : JObject.Parse(str);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any parse failure, including null input, is swallowed and reported as null.
        /// </summary>
        public JArray TryParseJArray(string str)
        {
            try
            {
                return JArray.Parse(str);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This is the last fallback for JSON text. Unlike the object and array parsers, it also
        /// accepts scalars such as "5", which gives a JValue, and it returns null only for text
        /// that is not valid JSON.
        /// </summary>
        public JToken TryParseJToken(string str)
        {
            try
            {
                return JToken.Parse(str);
            }
            catch
            {
                return null;
            }
        }

        // 用于处理一层解析的事情
        public void RefreshOutput(object val, object index)
        {
            // An exception from any branch ends here and sets the output to null. Examples are
            // Convert.ToInt32 on a key like "name", or indexing a scalar JValue.
            try
            {
                if (val == null)
                {
                    ObjectValue.Value = null;
                    return;
                }
                // 处理ValueTuple
                if (val.GetType().IsValueTuple())
                {
                    object[] items = null;
                    // The getter is found by the tuple's generic definition, for example
                    // ValueTuple<,> for a pair, and it returns the tuple's items as an object
                    // array that is then indexed by position.
                    if (val.GetType().IsGenericType && CoreHelper.GetItems.TryGetValue(val.GetType().GetGenericTypeDefinition(), out Func<object, object[]> getter))
                        items = getter(val);
                    // If no getter is registered or the tuple has no items, the output is left
                    // unchanged.
                    if (items != null && items.Length > 0)
                    {
                        // An index of "1" selects the second item. A non-numeric index throws here
                        // and is caught by the outer catch.
                        int idx = Convert.ToInt32(index);
                        if (idx >= 0 && idx < items.Length)
                            ObjectValue.Value = items[idx];
                        else
                            ObjectValue.Value = null;
                    }
                    return;
                }
                else if (val is IList list)
                {
                    // Out-of-range positions give null instead of throwing. For example, index "5"
                    // on a three-element list gives null.
                    int idx = Convert.ToInt32(index);
                    if (idx >= 0 && idx < list.Count)
                        ObjectValue.Value = list[idx];
                    else
                        ObjectValue.Value = null;
                }
                else if (val is IDictionary dict)
                {
                    // The index is passed unconverted, so it matches only keys equal to the index
                    // object itself. A string "1" is not converted to match an integer key 1.
                    ObjectValue.Value = dict[index];
                }
                else if (val is JObject jObject)
                {
                    // A missing key writes nothing, so the previous output stays. This differs
                    // from the list branches, which write null when the index is out of range.
                    if (jObject[index] != null)
                        ObjectValue.Value = jObject[index];
                }
                // 处理JsonArray (JArray)
                else if (val is JArray jArray)
                {
                    int idx = Convert.ToInt32(index);
                    if (idx >= 0 && idx < jArray.Count)
                        ObjectValue.Value = jArray[idx];
                    else
                        ObjectValue.Value = null;
                }
                // 处理JsonElement
                else if (val is JToken jToken)
                {
                    // Any other token type ends up here. A scalar JValue throws when indexed, and
                    // the outer catch turns that into null.
                    if (jToken[index] != null)
                        ObjectValue.Value = jToken[index];
                }
                // 处理JSON字符串
                else if (val is string str)
                {
                    // 尝试解析为JObject
                    JObject jObjectFromStr = TryParseJObject(str);
                    // The text is parsed again on every call. For example, "{\"a\":1}" with index
                    // "a" gives the JValue 1.
                    if (jObjectFromStr != null)
                    {
                        if (jObjectFromStr[index] != null)
                            ObjectValue.Value = jObjectFromStr[index];
                    }
                    else
                    {
                        // 尝试解析为JArray
                        JArray jArrayFromStr = TryParseJArray(str);
                        // Reached only when the text is not a JSON object. For example, "[10,20]"
                        // with index "1" gives 20.
                        if (jArrayFromStr != null)
                        {
                            int idx = Convert.ToInt32(index);
                            if (idx >= 0 && idx < jArrayFromStr.Count)
                                ObjectValue.Value = jArrayFromStr[idx];
                            else
                                ObjectValue.Value = null;
                        }
                        else
                        {
                            // 尝试解析为JsonElement
                            JToken jElementFromStr = TryParseJToken(str);
                            // Scalar JSON text such as "5" parses to a JValue. Indexing it throws,
                            // and the outer catch then sets null.
                            if (jElementFromStr != null)
                            {
                                if (jElementFromStr[index] != null)
                                    ObjectValue.Value = jElementFromStr[index];
                            }
                            else
                            {
                                // Reached only when the text is not JSON at all, for example
                                // "abc".
                                ObjectValue.Value = null;
                            }
                        }
                    }
                }
                // 处理常规数据类型
                else if (val.GetType().IsGenericType)
                {
                    // Only the listed generic definitions are indexed here. Any other generic
                    // value that no earlier branch took, such as a HashSet<int>, leaves the output
                    // unchanged.
                    var genericType = val.GetType().GetGenericTypeDefinition();
                    if (genericType == typeof(IList<>) || genericType == typeof(Model.Global.SafeList<>) || genericType == typeof(Model.Global.SafeListObserverable<>))
                    {
                        dynamic dynamicObj = val;
                        int idx = Convert.ToInt32(index);
                        // Count and the indexer are bound at run time through dynamic, so these
                        // types need only expose members with those names.
                        ObjectValue.Value = (idx >= 0 &&
                        idx < dynamicObj.Count) ? dynamicObj[idx] : null;
                    }
                }
                else
                {
                    // Integer indexing is tried first. A key like "name" makes Convert.ToInt32
                    // throw, so control moves to the second attempt, which uses the original key.
                    try
                    {
                        dynamic dynamicObj = val;
                        int idx = Convert.ToInt32(index);
                        ObjectValue.Value = dynamicObj[idx];
                    }
                    catch
                    {
                        try
                        {
                            dynamic dynamicObj = val;
                            if (index is string strI)
                                ObjectValue.Value = dynamicObj[strI];
                            else
                                ObjectValue.Value = dynamicObj[index];
                        }
                        catch
                        {
                            // Both dynamic attempts failed, for example because the object has no
                            // indexer, so the result is null.
                            ObjectValue.Value = null;
                        }
                    }
                }
            }
            catch
            {
                ObjectValue.Value = null;
            }
        }

        // 用于处理多层解析的事情
        public void GetValue(List<string> list)
        {
            // An empty or null path returns before the output is touched, so the old value stays.
            if (list == null || list.Count == 0) return;
            // Each segment replaces obj with the child it selects. For "items.0.name", obj becomes
            // the items value, then its first element, then that element's name.
            object obj = Object.Value;
            foreach (var item in list)
            {
                if(obj == null)
                {
                    // Leaving the loop with a null obj makes the final write set the output to
                    // null.
                    break;
                }
                // If no getter is registered, obj stays the tuple, so the next segment indexes the
                // same tuple again.
                if (obj.GetType().IsValueTuple())
                {
                    object[] items = null;
                    if (obj.GetType().IsGenericType && CoreHelper.GetItems.TryGetValue(obj.GetType().GetGenericTypeDefinition(), out Func<object, object[]> getter))
                        items = getter(obj);
                    if (items != null && items.Length > 0)
                    {
                        int idx = Convert.ToInt32(item);
                        if (idx >= 0 && idx < items.Length)
                            obj = items[idx];
                        else
                            obj = null;
                    }
                }
                // 处理JsonObject (JObject)
                else if (obj is JObject jObject)
                {
                    // A missing key sets obj to null, which ends the walk with a null output.
                    obj = jObject[item];
                }
                // 处理JsonArray (JArray)
                else if (obj is JArray jArray)
                {
                    // int.TryParse turns a non-numeric segment into null rather than an exception.
                    // For example, segment "x" on an array ends the walk.
                    if (int.TryParse(item, out int idx) && idx >= 0 && idx < jArray.Count)
                        obj = jArray[idx];
                    else
                        obj = null;
                }
                // 处理JsonElement
                else if (obj is JToken jToken)
                {
                    try
                    {
                        // A missing key leaves obj unchanged, so the next segment applies to the
                        // same token. A scalar JValue throws and becomes null.
                        if (jToken[(string)item] != null)
                            obj = jToken[(string)item];
                    }
                    catch
                    {
                        obj = null;
                    }
                }
                // 处理IList
                else if (obj is IList list2)
                {
                    // Segment "2" selects the third element. An index outside 0 to Count-1 gives
                    // null, and the next pass then ends the walk.
                    int idx = Convert.ToInt32(item);
                    if (idx >= 0 && idx < list2.Count)
                        obj = list2[idx];
                    else
                        obj = null;
                }
                // 处理IDictionary
                else if (obj is IDictionary dict)
                {
                    // The segment is used as a string key, so the lookup is made with the segment
                    // text, for example "1" and not the number 1.
                    obj = dict[(string)item];
                }
                // 处理JSON字符串
                else if (obj is string str)
                {
                    // 尝试解析为JObject
                    JObject jObjectFromStr = TryParseJObject(str);
                    if (jObjectFromStr != null)
                    {
                        // A missing key gives null here, which ends the walk on the next pass.
                        obj = jObjectFromStr[item];
                        // The parsed value replaces obj, so the next segment indexes into the
                        // parsed token rather than the text.
                        continue;
                    }
                    // 尝试解析为JArray
                    JArray jArrayFromStr = TryParseJArray(str);
                    if (jArrayFromStr != null)
                    {
                        // For example, text "[10,20]" with segment "0" gives 10 and keeps walking.
                        if (int.TryParse(item, out int idx) && idx >= 0 && idx < jArrayFromStr.Count)
                            obj = jArrayFromStr[idx];
                        else
                            obj = null;
                        continue;
                    }
                    // 尝试解析为JsonElement
                    JToken jElementFromStr = TryParseJToken(str);
                    if (jElementFromStr != null)
                    {
                        // A missing key leaves obj as the original text, so the next segment
                        // parses and indexes that same text again.
                        if (jElementFromStr[(string)item] != null)
                            obj = jElementFromStr[(string)item];
                        continue;
                    }

                    // Text that is not JSON, such as "abc", ends the walk with null.
                    obj = null;
                }
                // 处理普通 dynamic 或 object 兼容
                else
                {
                    // String-key indexing is tried first, then integer indexing. This is the
                    // reverse of the fallback order in RefreshOutput.
                    try
                    {
                        dynamic dynamicObj = obj;
                        if (item is string strI)
                            obj = dynamicObj[strI];
                        else
                            obj = dynamicObj[item];
                    }
                    catch
                    {
                        try
                        {
                            dynamic dynamicObj = obj;
                            int idx = Convert.ToInt32(item);
                            obj = dynamicObj[idx];
                        }
                        catch
                        {
                            obj = null;
                        }

                    }

                }
            }
            // The output is written once after the walk, so intermediate values never appear on
            // it.
            ObjectValue.Value = obj;
        }

        /// <summary>
        /// A single handler serves all three inputs. It tells them apart by comparing its first
        /// argument with the input objects.
        /// </summary>
        public override void Load()
        {
            Action<object, object> action = (obj, val) =>
            {
                
                // Only an index change or a true signal recomputes the output. A change of Object
                // alone falls through both branches and changes nothing.
                if (obj == IndexName)
                {
                    // Nothing happens while the object or the new index is null, so clearing the
                    // index leaves the last result on the output.
                    if ((Object.Value != null ) && val != null)
                    {
                        if (IndexName.Value != null)
                        {
                            List<string> listIndex = null;
                            // 理解成.JObject["a"]["b"]["c"]
                            string index = val.ToString();
                            // Any dot switches to path mode, and empty segments are dropped. For
                            // example, "items.0.name" becomes ["items","0","name"] and "a..b"
                            // becomes ["a","b"]. A lone "." gives an empty list, so GetValue
                            // returns early and the output keeps its old value.
                            if (index.IndexOf(".") != -1)
                            {
                                listIndex = index.Split('.', StringSplitOptions.RemoveEmptyEntries).ToList();
                                GetValue(listIndex);
                            }
                            else
                            {
                                // The new value passed to the handler is used as the key, not a
                                // value read back from the input.
                                RefreshOutput(Object.Value, (val));
                            }
                        }
                        else
                        {
                            // This copies the index value itself to the output instead of looking
                            // anything up.
                            ObjectValue.Value = val;
                        }
                            
                    }
                }
                else if (obj == TI)
                {
                    // A null signal counts as false. The lookup runs before TO is set, so
                    // ObjectValue is already updated when the signal is passed on.
                    if(((bool?)val).GetValueOrDefault())
                    {
                        if (IndexName.Value != null)
                        {
                            List<string> listIndex = null;
                            // 理解成.JObject["a"]["b"]["c"]
                            string index = IndexName.Value;
                            if (index.IndexOf(".") != -1)
                            {
                                // The split works the same way as in the index branch above, but
                                // it uses the stored index text, not a value passed to the
                                // handler.
                                listIndex = index.Split('.', StringSplitOptions.RemoveEmptyEntries).ToList();
                                GetValue(listIndex);
                            }
                            else
                            {
                                RefreshOutput(Object.Value, (IndexName.Value));
                            }
                        }
                        else
                        {
                            // With no index set, the signal value is copied to the output. For
                            // example, a true signal and a null index give an output of true.
                            ObjectValue.Value = val;
                        }
                    }
                    // The signal is forwarded on every change, including false and null.
                    TO.Value = (bool?)val;
                }
            };
            // Each input gets its own subscription to the same handler, so a change to any of the
            // three runs it once with that input as the first argument.
            Assist.Subscribe(Assist.WhenAnyValue(Object, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(IndexName, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), action, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Inside a static initializer the current method is the static constructor, so
        /// DeclaringType is GetItemNode.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } =
            GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
