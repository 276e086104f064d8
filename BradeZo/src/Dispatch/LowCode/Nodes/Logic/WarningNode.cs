/*
 * Builds a text message from the value on its content input for display as a warning. The
 * constructor creates three inputs: the content, a type chosen from a combo box with three
 * entries, and an optional target object. Load subscribes a handler to the content input. The
 * handler joins the value's ToString with the result of GetValueName, which adds a hex listing
 * when the value is a byte, short or int collection. The node registers no outputs, and its
 * MainType is SystemNodeType rather than TimeNodeType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer;
namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class WarningNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }
        private ValueNodeInput<object> Input { get; set; }          //告警信息/信号
        private ValueNodeInput<int?> Type { get; set; }                  //信息类型
        private ValueNodeInput<object> Target {get;set; }                //目标对象
        private Action<object, object> action = null;
        public WarningNode() : base()
        {
            Helper = Assist.Append(new(), "添加显示自定义信息至系统告警窗口内，提供信息、告警、错误等类别的分类信息显示").ToString();
            Input = new ValueNodeInput<object>() {
                Name = "信息内容",
                Editor = new EditorTextBoxVM(),
                Helper = Assist.Append(new(), "输入想要显示的信息内容").ToString()
            };
            Type = new ValueNodeInput<int?>()
            {
                Name = "信息类型",
                Editor = new EditorComboBoxVM(),
                Helper = Assist.Append(new(), "选择输出信息的显示类别，支持信息、告警及错误类别信息分类展示").ToString()
            };
            this.Type.Editor.Items.Add("信息");
            this.Type.Editor.Items.Add("告警");
            this.Type.Editor.Items.Add("错误");
            // Type is an int? and starts at 0, the index of the first of the three items added
            // above.
            this.Type.Value = 0;
            Target = new ValueNodeInput<object>()
            {
                Name = "触发对象(可不填)",
                Editor = null,
                Helper = Assist.Append(new(), "可输入与输出信息相关联的触发对象，支持AGV对象及站点对象，默认为系统触发").ToString()
            };
            InputsAdd(Input);
            InputsAdd(Type);
            InputsAdd(Target);
        }
        /// <summary>
        /// Returns two spaces followed by ---[...], holding each element in uppercase hex, or an
        /// empty string for null and any other type. For example, byte[] {0x0A, 0xFF} gives "
        /// ---[0A,FF]". X2 only sets a minimum width, so a short of -1 prints FFFF and an int of
        /// 255 prints FF.
        /// </summary>
        public string GetValueName(object value)
        {
            string hexStr = "";
            if (value is byte[] bs)
            {
                if (bs != null)
                {
                    List<string> strs = new List<string>();
                    for (int i = 0; i < bs.Length; i++)
                    {
                        strs.Add(bs[i].ToString("X2"));
                    }
                    hexStr += "---[" + string.Join(",", strs) + "]";
                }
            }
            else if (value is List<byte> lbs)
            {
                if (lbs != null)
                {
                    List<string> strs = new List<string>();
                    for (int i = 0; i < lbs.Count; i++)
                    {
                        strs.Add(lbs[i].ToString("X2"));
                    }
                    hexStr += "---[" + string.Join(",", strs) + "]";
                }
            }
            else if (value is IList<byte> libs)
            {
                if (libs != null)
                {
                    List<string> strs = new List<string>();
                    for (int i = 0; i < libs.Count; i++)
                    {
                        strs.Add(libs[i].ToString("X2"));
                    }
                    hexStr += "---[" + string.Join(",", strs) + "]";
                }
            }
            else if (value is short[] shortVal)
            {
                if (shortVal != null)
                {
                    List<string> strs = new List<string>();
                    for (int i = 0; i < shortVal.Length; i++)
                    {
                        strs.Add(shortVal[i].ToString("X2"));
                    }
                    hexStr += "---[" + string.Join(",", strs) + "]";
                }
            }
            else if (value is int[] intVal)
            {
                if (intVal != null)
                {
                    List<string> strs = new List<string>();
                    for (int i = 0; i < intVal.Length; i++)
                    {
                        strs.Add(intVal[i].ToString("X2"));
                    }
                    hexStr += "---[" + string.Join(",", strs) + "]";
                }
            }
            if (hexStr != "")
                return "  " + hexStr;
            else return "";

        }
        public override void Load()
        {
            action = (obj, val) =>
            {
                // A null Input.Value concatenates as an empty string, and GetValueName also
                // returns an empty string for null, so a null input gives an empty warnStr.
                string warnStr = Input.Value?.ToString() + GetValueName(Input.Value);
                if (warnStr != "")
                {

                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(Input, x => x.Value), action, true);
        }
        public override void Dispose()
        {
            
            base.Dispose();
        }
        public static new NodeSort MainType {
            get; set;
        } = new SystemNodeType();
        public static new string NameDefine { get; set; } = "告警记录";
        public static new string FIcon { get; set; } = "\ue69b";
        public static new int SortIndex { get; set; } = 10;
       
        /// <summary>
        /// This list is built from this class through its static initializer, so it holds this
        /// node's endpoints rather than the base class's.
        /// </summary>
        public static new List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
