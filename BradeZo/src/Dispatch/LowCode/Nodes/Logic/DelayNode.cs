/*
 * Repeats the boolean on its input after a delay given in milliseconds. The constructor creates
 * one delegate, ActionSelf, and Load subscribes it to both inputs. Dispose unsubscribes that same
 * instance, so it must stay in the field for the removal to match. The delegate acts only when the
 * change comes from Input, so a change of DelayTime alone does nothing, and a new delay takes
 * effect at the next input change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer;
using BradeZo.Viewer.View;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class DelayNode:LowCodeNode
    {
        public override string Name { get => NameDefine; }
        private ValueNodeInput<int?> DelayTime { get; set; }
        private ValueNodeInput<bool?> Input { get; set; }
        private ValueNodeOutput<bool?> Output { get; set; }

        private Action<object, object> ActionSelf = null;
        private bool running = false;
        private bool inputPrev = false;

        public DelayNode() : base()
        {
            Helper = Assist.Append(new(), "延时器工具，可自定义设置延时时间，使输入数据延时设定时间后再行输出").ToString();
            this.Input = new ValueNodeInput<bool?>()
            {
                Name = "输入信号",
                Editor = new EditorCheckBoxVM(),
            };
            this.DelayTime = new ValueNodeInput<int?>()
            {
                Name = "延迟时间(毫秒)",
                Editor = new EditorTextBoxVM(),
            };
            this.Output = new ValueNodeOutput<bool?>()
            {
                Name = "输出信号",
                Editor = null,
            };
            // Output starts false before any input has passed through.
            Output.Value = false;
            ActionSelf = (obj, val) =>
            {
                // Nothing happens while DelayTime is null. val is read with as, so a value that is
                // not a bool reaches Output as null.
                if (obj == Input && val != null && DelayTime.Value.HasValue)
                {
                    var activated = val as bool?;
                    var delay = Math.Max(0, DelayTime.Value.Value);
                    // Wait blocks the thread that raised the change for the whole delay, so 500
                    // holds it 500 ms. A negative delay is treated as zero, since Task.Delay
                    // waits forever on -1 and throws on other negative values.
                    Task.Delay(delay).Wait();
                    // Output gets the value captured when the change arrived, not whatever Input
                    // holds after the wait.
                    Output.Value = activated;
                }
            };
            InputsAdd(Input);
            InputsAdd(DelayTime);
            OutputsAdd(Output);
        }
        public override void Load()
        {
            Assist.Subscribe(Assist.WhenAnyValue(DelayTime, x => x.Value), ActionSelf, true);
            Assist.Subscribe(Assist.WhenAnyValue(Input, x => x.Value), ActionSelf, true);
        }
        public override void Dispose()
        {
            // The delegate passed here is ActionSelf, the same instance given to Subscribe in
            // Load.
            Assist.UnSubscribe(Assist.WhenAnyValue(DelayTime, x => x.Value), ActionSelf);
            Assist.UnSubscribe(Assist.WhenAnyValue(Input, x => x.Value), ActionSelf);
            base.Dispose();
        }

        public static new NodeSort MainType { get; set; } = new TimeNodeType();
        public static new string NameDefine { get; set; } = "延时器";
        public static new string FIcon { get; set; } = "\ue682";
        public static new int SortIndex { get; set; } = 3;
        public static new List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
