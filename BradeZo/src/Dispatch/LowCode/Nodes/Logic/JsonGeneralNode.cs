/*
 * Turns the Data input into a JSON string, a JSON token or a URL-encoded form string, chosen by
 * the JsonType index, and writes the result to the Value output. Nothing happens until Load
 * subscribes the handler to Trigger, and after that conversion runs only when Trigger changes from
 * false to true. triggerPrev is the only state shared between calls. EditableItemsControl data is
 * converted by its own ToJson or ToFormData methods, while other data goes through Newtonsoft.Json
 * or through dictionary key/value encoding. When a conversion fails in the guarded branches, the
 * previous output stays in place.
 */
using static BradeZo.Dispatch.LowCode.Assist;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls;
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Dispatch.LowCode.Global;
using System.Collections;
using System.Reflection;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// Json表单转换器
    /// </summary>
    public class JsonGeneralNode : LowCodeNode
    {
        /// <summary>
        /// 名称
        /// </summary>
        public override string Name { get => NameDefine; }
        #region[Property]       
        /// <summary>
        /// The index matches the order in which the combo box items are added: 0 gives a string, 1
        /// a JSON token, 2 form data, and any other value produces no output.
        /// </summary>
        private ValueNodeInput<int?> JsonType { get; set; }
        /// <summary>
        /// Only a false-to-true change of this checkbox starts a conversion. A null value is
        /// ignored and leaves the edge state as it was.
        /// </summary>
        private ValueNodeInput<bool?> Trigger { get; set; }
        private ValueNodeInput<object> Data { get; set; }  
        private ValueNodeOutput<object> Value { get; set; }
        #endregion

        #region[Variable]
        /// <summary>
        /// Holds the last non-null Trigger value. While it is true, repeated true values do not
        /// convert again, so the box must be unchecked and checked once more.
        /// </summary>
        private bool triggerPrev = false;  //防止多次触发
        /// <summary>
        /// Built in Load and subscribed to Trigger. It is the only code that writes Value.
        /// </summary>
        private System.Action<object, object> action = null;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>        
        public JsonGeneralNode() : base()
        {
            Helper = new HelperInfo().Append(Map("M提供Json格式的数据转化工具")).ToString();
            JsonType = new ValueNodeInput<int?>() { Name = Map("转换模式"), Editor = new EditorComboBoxVM(), Helper = new HelperInfo().Append(Map("M将输入数据源转换为Json字符串")).Append(Map("M将输入数据源转换为Json对象")).Append(Map("M将输入数据源转换为")).ToString() };
            // The order of these Add calls sets the indices tested in the switch below.
            JsonType.Editor.Items.Add(Map("Json字符串"));
            JsonType.Editor.Items.Add(Map("Json对象"));
            JsonType.Editor.Items.Add(Map("表单"));
            // Defaults to string mode, so a new node emits JSON text.
            JsonType.Value = 0;

            Trigger = new ValueNodeInput<bool?>() { Name = Map("立刻转换"), Editor = new EditorCheckBoxVM(), Helper = new HelperInfo().Append(Map("M只要侦测到该引脚数据改变")).ToString() };
            Data = new ValueNodeInput<object>() { Name = Map("数据"), Editor = new EditorTextBoxVM(), Helper = new HelperInfo().Append(Map("输入的字典或高级列表等数据源")).ToString() };

            Value = new ValueNodeOutput<object>() { Name = Map("输出"), Editor = null, ShowValuePreview = false, Helper = new HelperInfo().Append(Map("M根据转换模式的不同")).ToString() };

            InputsAdd(Trigger);
            InputsAdd(JsonType);
            InputsAdd(Data);
            OutputsAdd(Value);
        }

        /// <summary>
        /// 加载时
        /// </summary>
        public override void Load()
        {
            // Trace: Trigger false→true with both inputs set converts once; true→true does
            // nothing; true→false only resets triggerPrev.
            action = (obj, val) =>
            {
                if (obj == Trigger && val != null)
                {
                    bool thistimes = (bool)val;
                    if (thistimes && !triggerPrev)
                    {
                        // If the mode or the data is null, the rising edge is still used up
                        // because triggerPrev is updated below, and the trigger has to be toggled
                        // again after the inputs are filled.
                        if (JsonType.Value != null && Data.Value != null)
                        {
                            var parseType = JsonType.Value;
                            var data = Data.Value;
                            switch (parseType)
                            {
                                case 0:
                                    // This branch has no try, so an exception from ToJson leaves
                                    // the handler. The same holds for ToJson and ToFormData in the
                                    // other two modes.
                                    if (Data.Value is EditableItemsControl)
                                    {
                                        JToken jToken = (Data.Value as EditableItemsControl).ToJson();
                                        Value.Value = jToken.ToString();
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // If serialization throws, the catch leaves Value
                                            // holding its earlier result.
                                            var str = JsonConvert.SerializeObject(data, Formatting.Indented);
                                            Value.Value = str;
                                        }
                                        catch { }
                                    }
                                    break;
                                case 1:
                                    if (Data.Value is EditableItemsControl)
                                    {
                                        JToken jToken = (Data.Value as EditableItemsControl).ToJson();
                                        Value.Value = jToken;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // JObject.FromObject throws when the data serializes
                                            // to an array or a primitive, for example a list or a
                                            // number, and Value is then left unchanged. The
                                            // EditableItemsControl branch can still emit a
                                            // non-object JToken.
                                            JObject jObject = JObject.FromObject(data);
                                            Value.Value = jObject;
                                        }
                                        catch { }
                                    }
                                    break;
                                case 2:
                                    if (Data.Value is EditableItemsControl)
                                    {
                                        string str = (Data.Value as EditableItemsControl).ToFormData();
                                        Value.Value = str;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            List<string> list = new List<string>();

                                            // Only dictionaries produce pairs, and any other data
                                            // yields an empty string. Keys and values are URL-encoded,
                                            // so {a: 1, b: "x&y"} becomes "a=1&b=x%26y".
                                            if (data is IDictionary dictionary)
                                            {
                                                foreach (var item in dictionary.Keys)
                                                {
                                                    // Null keys are skipped. A null value makes ToString
                                                    // throw, and the catch then drops the whole form
                                                    // string, so Value keeps its previous output.
                                                    if (item == null) continue;
                                                    list.Add(string.Format("{0}={1}", System.Web.HttpUtility.UrlEncode(item.ToString()), System.Web.HttpUtility.UrlEncode(dictionary[item].ToString())));
                                                }
                                            }
                                            Value.Value = string.Join("&", list);
                                        }
                                        catch { }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }                        
                    }
                    // Recorded on every non-null value, whether or not a conversion ran, so edge
                    // detection stays in step with the checkbox.
                    triggerPrev = thistimes;
                }
            };

            // Subscribing here rather than in the constructor means a node that has only been
            // constructed does not react to Trigger.
            Trigger.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        public static NodeSort MainType { get; set; } = new CommuNodeType();
        public static string NameDefine { get; set; } = Map("Json表单转换器");
        public static string FIcon { get; set; } = "\uE77A";
        public static int SortIndex { get; set; } = 15;
        /// <summary>
        /// Inside a static initializer the current method belongs to this class, so the reflection
        /// reads this node's own endpoint properties.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
