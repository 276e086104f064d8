/*
 * Reports whether the value on the 对象 input appears in a list edited directly on the node's 列表
 * output. When 信号输入 turns true, the list items are searched with Equals, the result goes to 包含,
 * and the signal is forwarded to 信号输出. Init copies the editor's initial content into the output
 * value. Load registers one handler on the list and signal values.
 */
using Newtonsoft.Json;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Model;
using static BradeZo.Model.Global;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using static BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class IncludeListNode : LowCodeNode
    {
        /// <summary>
        /// 内容节点枚举类型
        /// </summary>
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        /// <summary>
        /// 节点名称
        /// </summary>
        public static string NameDefine { get; set; } = "在列表中";
        /// <summary>
        /// 节点图标,系统内置图标SVG内容,100伊始须自行增加SVG图标到XamlUserSVG.xaml文件内,前缀x
        /// </summary>
        public static string FIcon { get; set; } = "\ue6b5";
        /// <summary>
        /// 排序索引,索引小的优先显示
        /// </summary>
        public static int SortIndex { get; set; } = 2;
        /// <summary>
        /// 端点列表属性
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name => NameDefine;
        /// <summary>
        /// 当节点添加完成后将被执行一次,可以用来初始化节点值/控件值
        /// </summary>
        public override void Init()
        {
            // Seeds Output.Value from its list box editor when the node is added. Any exception is
            // swallowed and leaves the output as it was.
            try
            {
                Output.EditorValueInput(Output.Editor.Value, null);
            }
            catch
            {

            }
        }

        ValueNodeInput<object> Object = new ValueNodeInput<object>() { Name = "对象", Editor = new EditorTextBoxVM() };
        ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM() };
        ValueNodeOutput<bool?> Have = new ValueNodeOutput<bool?>() { Name = "包含" };
        ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>() { Name = "信号输出" };


        /// <summary>
        /// Holds the list in this output's editable list box, which stays shown even when the
        /// output is connected.
        /// </summary>
        ValueNodeOutput<object> Output { get; set; } = new ValueNodeOutput<object>() { Name = "列表", Editor = new EditorEditableListBoxVM(), HiddenWhenConnect = false };

        public IncludeListNode()
        {
            InputsAdd(Object);
            InputsAdd(TI);
            OutputsAdd(Output);
            OutputsAdd(Have);
            OutputsAdd(TO);
        }
        Action<object, object> actionSelf = null;
        /// <summary>
        /// Kept as a field so Dispose can unsubscribe the same delegate instance.
        /// </summary>
        Action<object, object> action = null;

        /// <summary>
        /// 节点加载完成后被执行一次,可以用来加载节点默认运行状态,参考节点:修改器.主要期初不能使用模型属性
        /// </summary>
        public override void Load()
        {
            action = new Action<object, object>(
           (obj, val) =>
           {
               if (obj == TI)
               {
                   if (TI.Value != null && TI.Value.Value)
                   {
                       object a = Output.Value;
                       // Searches only the editor's LBItems form; any other value leaves 包含 at its
                       // previous value.
                       if (a != null && a is EditorEditableListBox.LBItems)
                       {
                           // Uses each item's Value.Equals, which is type-sensitive: a boxed int 5
                           // does not equal the string "5" typed into a text box.
                           Have.Value = ((LBItems)a).Items.Where(x => x.Value.Equals(Object.Value)).Any();
                       }
                   }
                   // Forwards the signal as received, true or false.
                   TO.Value = (bool?)val;
               }
           });
            // Changes to the list also reach the handler but do nothing, since it only reacts when
            // obj is TI.
            Output.WhenAnyValue(x => x.Value).Subscribe(action, true);
            TI.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }

        /// <summary>
        /// 节点被删除时执行,可以清理使用的资源
        /// </summary>
        public override void Dispose()
        {
            Output.WhenAnyValue(x => x.Value)?.UnSubscribe(action);
            base.Dispose();
        }
    }
}
