/*
 * Counts in real numbers on the rising edges of a boolean trigger: each false-to-true change adds
 * the step input to a running total kept as a double and writes the total to the output. A true
 * reset input puts the total back to the initial value. The constructor registers the endpoints,
 * and Load wires the reset and trigger handlers, which share the running total and the last
 * trigger level.
 */
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Linq;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class AccumulatorNode : LowCodeNode
    {
        public override string Name { get { return NameDefine; } }

        private ValueNodeInput<object> InitValue { get; set; } = new ValueNodeInput<object>()
        {
            Name = "初始值",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("累加器初始值").ToString(),
        };

        private ValueNodeInput<object> Step { get; set; } = new ValueNodeInput<object>()
        {
            Name = "步进值",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("累加器步进值，也就是累加值，每次有触发信号，累加器当前值加上累加值").ToString(),
        };

        private ValueNodeInput<bool?> Trigger { get; set; } = new ValueNodeInput<bool?>()
        {
            Name = "触发",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo().Append("累加器触发信号").ToString(),
        };

        private ValueNodeInput<bool?> Reset { get; set; } = new ValueNodeInput<bool?>()
        {
            Name = "复位",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo().Append("复位累加器当前值").ToString(),
        };

        private ValueNodeOutput<object> Output { get; set; } = new ValueNodeOutput<object>()
        {
            Name = "Out",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("累加器输出当前值").ToString(),
        };

        /// <summary>
        /// Last trigger level seen. A step is added only when the trigger turns true while this is
        /// false, so holding the trigger true adds just once.
        /// </summary>
        bool triggerPrev = false;
        /// <summary>
        /// Running total. double.MinValue marks it as not yet seeded, so the next rising edge first
        /// copies the initial value in.
        /// </summary>
        double initValue = double.MinValue;

        public AccumulatorNode() : base()
        {
            Helper = new Assist.HelperInfo().Append("累加器提供可设置的累加步进值，每次触发即执行当前值于步进值的加法运算，且步进值支持任意实数（可递增累加亦可递减累加），故而运算输出值也可支持任意实数").ToString();
            InputsAdd(InitValue);
            InputsAdd(Step);
            InputsAdd(Trigger);
            InputsAdd(Reset);
            OutputsAdd(Output);
        }

        public override void Load()
        {
            // A true reset always re-arms the seed, and it shows the initial value at once when
            // both initial value and step are set. A false reset does nothing. Example: initial 10
            // and step 2.5 give 12.5 and then 15 on two rising edges; after a reset the output
            // shows 10, and the next edge gives 12.5 again.
            Reset.WhenAnyValue(x => x.Value).Subscribe((obj, val) =>
            {
                if (val != null && Assist.To<bool>(val))
                {
                    initValue = double.MinValue;
                    if (InitValue.Value != null && Step.Value != null)
                        Output.Value = Assist.To<double>(InitValue.Value);
                }
            }, true);
            Trigger.WhenAnyValue(x => x.Value).Subscribe((obj, val) =>
            {
                // Until initial value, step and trigger all hold a value, nothing happens and the
                // edge state is not updated.
                if (InitValue.Value != null && val != null && Step.Value != null)
                {
                    var trigger = Assist.To<bool>(val);
                    try
                    {
                        if (trigger && triggerPrev == false)
                        {
                            if (initValue == double.MinValue) initValue = Assist.To<double>(InitValue.Value);
                            initValue += Assist.To<double>(Step.Value);
                            Output.Value = initValue;
                        }
                    }
                    catch
                    {
                        // If a value cannot be converted to a number, the output is cleared; the
                        // trigger level below is still recorded.
                        Output.Value = null;
                    }
                    triggerPrev = trigger;
                }
            }, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public static NodeSort MainType { get; set; } = new MathNodeType();
        public static string NameDefine { get; set; } = "累加器";
        public static string FIcon { get; set; } = "\uec72";
        public static int SortIndex { get; set; } = 6;
        /// <summary>
        /// Built once by reflection. The running static initializer's DeclaringType is this class,
        /// so the list describes this node's own endpoints.
        /// </summary>
        public static System.Collections.Generic.List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
