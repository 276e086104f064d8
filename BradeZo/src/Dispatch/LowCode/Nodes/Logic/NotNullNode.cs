/*
 * Checks the Input port whenever TI turns true: null and the empty string count as empty, and any
 * other value counts as not empty. The result sets the Null and NotNull flags to opposite values.
 * It also routes the incoming signal to exactly one of TONotNull or TONull and puts null on the
 * other. TO copies every TI value, including false and null, so the signal always passes on. For
 * example, with Input set to "" a true TI gives Null true, NotNull false, TONull true and
 * TONotNull null.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System.ComponentModel;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class NotNullNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }

        private ValueNodeInput<object> Input { get; set; } = new ValueNodeInput<object>() { Name = "比较项" };
        private ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM() };
        private ValueNodeOutput<bool?> Null { get; set; } = new ValueNodeOutput<bool?>() { Name = "为空" };
        private ValueNodeOutput<bool?> NotNull { get; set; } = new ValueNodeOutput<bool?>() { Name = "不为空" };
        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };
        private ValueNodeOutput<bool?> TONotNull { get; set; } = new ValueNodeOutput<bool?>() { Name = "不为空信号" };
        private ValueNodeOutput<bool?> TONull { get; set; } = new ValueNodeOutput<bool?>() { Name = "为空信号" };

        //节点分类
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        //节点名称
        public static string NameDefine { get; set; } = "不为空";
        //4.1矢量库中unicode字符
        public static string FIcon { get; set; } = "\ue6b5";
        //排序指标
        public static int SortIndex { get; set; } = 4;

        //缓存类型对应端口
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } =
            GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public NotNullNode()
        {
            InputsAdd(Input);
            InputsAdd(TI);
            OutputsAdd(Null);
            OutputsAdd(NotNull);
            OutputsAdd(TO);
            OutputsAdd(TONotNull);
            OutputsAdd(TONull);
        }

        public override void Load()
        {
            Action<object, object> assistAct = (obj, val) =>
            {
                if (obj == TI)
                {
                    if (TI.Value == true)
                    {
                        // Only null and a zero-length string fail: " ", 0 and false all count as
                        // not null, because only IsNullOrEmpty is applied and only to strings.
                        if (Input.Value != null && !(Input.Value is string text && string.IsNullOrEmpty(text)))
                        {
                            NotNull.Value = true;
                            Null.Value = false;
                            // val is the TI value, which is true here, and the inactive branch
                            // output is reset to null rather than false so only one branch carries
                            // a signal.
                            TONotNull.Value = val as bool?;
                            TONull.Value = null;
                        }
                        else
                        {
                            NotNull.Value = false;
                            Null.Value = true;
                            TONotNull.Value = null;
                            TONull.Value = val as bool?;
                        }
                    }
                    // After TI turns false the result outputs keep what the last true evaluation
                    // set; only TO follows the new value.
                    TO.Value = val as bool?;
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), assistAct);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
