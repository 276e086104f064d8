/*
 * Looks up a value inside JSON data by a single key, an array index, or a dot-separated path, and
 * places the found token on the Value output. Load installs two handlers: one runs the lookup on a
 * false-to-true edge of Trigger, and the other on every non-null change of Data. A name without a
 * dot is resolved directly in the handler. A dotted name is split and passed to GetValue, which
 * walks Data.Value one segment at a time. Value is written only when a lookup succeeds, so a
 * failed lookup leaves the previous result in place, and the handlers swallow exceptions from
 * parsing or indexing.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// json访问节点
    /// </summary>
    public class JsonAccessorNode : LowCodeNode
    {
        #region 静态内容
        /// <summary>
        /// 类型
        /// </summary>
        public static new NodeSort MainType { get; set; } = new CommuNodeType();
        /// <summary>
        /// 显示名称
        /// </summary>
        public static new string NameDefine { get; set; } = CoreHelper.Map("Json访问器");
        /// <summary>
        /// 图标对象可为unicode 或 url
        /// </summary>
        public static new string FIcon { get; set; } = "\ue747";
        /// <summary>
        /// 类型排序
        /// </summary>
        public static new int SortIndex { get; set; } = 14;
        /// <summary>
        /// 端点属性
        /// </summary>
        [Browsable(false)]
        public static new List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region 实例化
        /// <summary>
        /// The display name is the static NameDefine, so it is the same for every instance of the
        /// node.
        /// </summary>
        public override string Name => NameDefine;
        #endregion
        #region 参数
        /// <summary>
        /// Only a false-to-true change of Trigger runs the lookup.
        /// </summary>
        ValueNodeInput<bool?> Trigger { get; set; }
        /// <summary>
        /// A key, an array index as text, or a dotted path such as a.b.1. A name with no dot is
        /// never split.
        /// </summary>
        ValueNodeInput<string> AccessName { get; set; }
        /// <summary>
        /// A JObject, a JArray, another JToken, or any object whose ToString text is a JSON object.
        /// </summary>
        ValueNodeInput<object> Data { get; set; }
        /// <summary>
        /// Keeps the last token found until a later lookup succeeds.
        /// </summary>
        ValueNodeOutput<object> Value { get; set; }
        #endregion
        /// <summary>
        /// 递归查找json对象
        /// </summary>
        /// <param name="accessList">访问节点</param>
        public void GetValue(List<string> accessList)
        {
            // An empty list, as from an AccessName made only of dots, returns before anything is
            // written.
            if (accessList == null || accessList.Count == 0)
                return;
            // Walks one segment at a time from the root. A segment that finds nothing ends the
            // walk and Value is not written.
            object tmpData = Data.Value;
            // Worked path: Data {"a":{"b":[10,20]}} with "a.b.1" goes to JObject a, then JObject
            // b, then JArray index 1, and writes the token 20.
            foreach (string access in accessList)
            {
                // JObject and JArray are tested before JToken because both derive from it.
                if (tmpData is Newtonsoft.Json.Linq.JObject data)
                {
                    if (data[access] != null)
                    {
                        tmpData = data[access];
                    }
                    else return;
                }
                else if (tmpData is Newtonsoft.Json.Linq.JArray dataArray)
                {
                    try
                    {
                        // A non-numeric segment or an index outside the array throws and is
                        // swallowed, so the walk ends as above.
                        int index = Convert.ToInt32(access);
                        if (dataArray[index] != null)
                        {
                            tmpData = dataArray[index];
                        }
                        else return;
                    }
                    catch { return; }
                }
                else if (tmpData is Newtonsoft.Json.Linq.JToken dataToken)
                {
                    // Any other token goes through the general JToken indexer. An exception from
                    // it leaves GetValue and is caught by the calling handler.
                    if (dataToken[access] != null)
                    {
                        tmpData = dataToken[access];
                    }
                    else return;
                }
                else
                {
                    // Only the first segment can reach this branch, because every later tmpData is
                    // a token taken from the step before. A string or other root object is parsed
                    // here as JSON object text.
                    if (tmpData != null)
                    {
                        string data3 = tmpData.ToString();
                        if (!String.IsNullOrEmpty(data3))
                        {
                            // JObject.Parse throws on text that is not a JSON object. The
                            // exception leaves GetValue and the calling handler swallows it.
                            Newtonsoft.Json.Linq.JObject data4 = Newtonsoft.Json.Linq.JObject.Parse(data3);
                            if (data4[access] != null)
                            {
                                tmpData = data4[access];
                            }
                            else return;
                        }
                        else return;
                    }
                }
            }
            // Value is written once after the walk, and only when every segment matched.
            Value.Value = tmpData;
        }
        /// <summary>
        /// Last Trigger level seen, used for edge detection. It is updated only for non-null
        /// Trigger values.
        /// </summary>
        bool triggerPrev = false;
        /// <summary>
        /// The two handlers are built in Load and kept in these fields.
        /// </summary>
        Action<dynamic, dynamic> action = null;
        Action<dynamic, dynamic> actionData = null;
        /// <summary>
        /// Creates the four endpoints and registers the three inputs and one output.
        /// </summary>
        public JsonAccessorNode()
        {
            Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M提供Json数据内容的查找工具")).ToString();
            Trigger = new ValueNodeInput<bool?>() { Name = CoreHelper.Map("立刻转换"), Editor = new EditorCheckBoxVM(), ExpertEndpoint = true, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("立刻从json数据中查找对应的json对象")).ToString() };
            AccessName = new ValueNodeInput<string>() { Name = CoreHelper.Map("名称"), Editor = new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("需要查找的json对象名称")).ToString() };
            Data = new ValueNodeInput<object>() { Name = CoreHelper.Map("Json数据"), Editor = new EditorTextBoxVM(), ShowValuePreview = false, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("需要检索的json源数据")).ToString() };
            Value = new ValueNodeOutput<object>() { Name = CoreHelper.Map("输出"), Editor = null, ShowValuePreview = false, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("查找得到的json对象输出值")).ToString() };
            InputsAdd(Trigger);
            InputsAdd(AccessName);
            InputsAdd(Data);
            OutputsAdd(Value);
        }
        public override void Load()
        {
            action = new Action<dynamic, dynamic>((obj, val) =>
            {
                // Only non-null changes of Trigger are handled here.
                if ((obj == Trigger) && (val != null))
                {
                    bool trig = val;
                    if (trig && !triggerPrev)
                    {
                        // If either input is null, the edge is still recorded below but no lookup
                        // runs.
                        if ((AccessName.Value != null) && (Data.Value != null))
                        {
                            string access = AccessName.Value;
                            List<string> list = null;
                            // The dot test decides the route: "name" is looked up here and "a.b"
                            // goes to GetValue.
                            if (access.IndexOf(".") != -1)
                            {
                                list = access.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            }
                            try
                            {
                                // A missing single name leaves Value unchanged. The path walk
                                // does the same for a missing segment.
                                if (list == null)
                                {
                                    if (Data.Value is Newtonsoft.Json.Linq.JObject data)
                                    {
                                        if (data[AccessName.Value] != null)
                                        {
                                            Value.Value = data[AccessName.Value];
                                        }
                                    }
                                    else if (Data.Value is Newtonsoft.Json.Linq.JArray dataArray)
                                    {
                                        try
                                        {
                                            // On an array root the whole name must be an integer
                                            // index. For example, "1" picks the second element,
                                            // and a bad or out-of-range index is swallowed.
                                            int index = Convert.ToInt32(access);
                                            if (dataArray[index] != null)
                                            {
                                                Value.Value = dataArray[index];
                                            }
                                        }
                                        catch { }
                                    }
                                    else if (Data.Value is Newtonsoft.Json.Linq.JToken dataToken)
                                    {
                                        if (dataToken[AccessName.Value] != null)
                                        {
                                            Value.Value = dataToken[AccessName.Value];
                                        }
                                    }
                                    else
                                    {
                                        // Plain text or another object is parsed as a JSON object
                                        // before the single key is read.
                                        Newtonsoft.Json.Linq.JObject parsed = Newtonsoft.Json.Linq.JObject.Parse(Data.Value.ToString());
                                        if (parsed[AccessName.Value] != null)
                                        {
                                            Value.Value = parsed[AccessName.Value];
                                        }
                                    }
                                }
                                else
                                {
                                    GetValue(list);
                                }
                            }
                            catch { }
                        }
                    }
                    // The trigger level is stored whether or not a lookup ran, so the next true
                    // after a false counts as a new edge.
                    triggerPrev = trig;
                }
            });
            // Runs the same lookup whenever Data changes to a non-null value, without the trigger,
            // so Value follows new data as long as AccessName is set.
            actionData = new Action<dynamic, dynamic>((obj, val) =>
            {
                if (val != null)
                {
                    if ((AccessName.Value != null) && (val != null))
                    {
                        string access = AccessName.Value;
                        List<string> list = null;
                        if (access.IndexOf(".") != -1)
                        {
                            list = access.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        }
                        try
                        {
                            // The single-name route reads the new value val, while the dotted
                            // route calls GetValue, which reads Data.Value.
                            if (list == null)
                            {
                                if (val is Newtonsoft.Json.Linq.JObject data)
                                {
                                    if (data[AccessName.Value] != null)
                                    {
                                        Value.Value = data[AccessName.Value];
                                    }
                                }
                                else if (val is Newtonsoft.Json.Linq.JArray dataArray)
                                {
                                    try
                                    {
                                        int index = Convert.ToInt32(access);
                                        if (dataArray[index] != null)
                                        {
                                            Value.Value = dataArray[index];
                                        }
                                    }
                                    catch { }
                                }
                                else if (val is Newtonsoft.Json.Linq.JToken dataToken)
                                {
                                    if (dataToken[AccessName.Value] != null)
                                    {
                                        Value.Value = dataToken[AccessName.Value];
                                    }
                                }
                                else
                                {
                                    Newtonsoft.Json.Linq.JObject parsed = Newtonsoft.Json.Linq.JObject.Parse(val.ToString());
                                    if (parsed[AccessName.Value] != null)
                                    {
                                        Value.Value = parsed[AccessName.Value];
                                    }
                                }
                            }
                            else
                            {
                                GetValue(list);
                            }
                        }
                        catch { }
                    }
                }
            });
            // Each handler is tied to one input: Trigger drives the edge lookup, and Data drives
            // the lookup on every data change.
            Assist.Subscribe(Trigger.WhenAnyValue(x => x.Value), action, true);
            Assist.Subscribe(Data.WhenAnyValue(x => x.Value), actionData, true);
        }
        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
