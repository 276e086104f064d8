/*
 * Counts how many times the value on input In changes and publishes the running total on output
 * Cnt. A Reset input sets the total back to zero. The constructor builds the three endpoints and
 * registers them, and Load attaches one handler to each input. Both handlers write Output, and the
 * In handler compares each new value with prevValue, which the node keeps between calls. The
 * static members declared with new hide LowCodeNode's statics of the same name, so lookups through
 * this type see its own name, icon, sort order and category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer;
using BradeZo.Viewer.View;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class CountNode:LowCodeNode
    {

        public override string Name { get => NameDefine; }
        private ValueNodeInput<object> Input { get; set; }
        private ValueNodeInput<bool?> Reset { get; set; }
        private ValueNodeOutput<int?> Output { get; set; }
        /// <summary>
        /// Last value seen on In. It starts false to match Input.Value, so a first notification
        /// carrying false is not counted as a change.
        /// </summary>
        private object prevValue = false;
        public CountNode() : base()
        {
            Helper = Assist.Append(new(), "计数器用于检测输入值是否发生变化，触发传入值变化次数统计，每触发一次会进行一次计数").ToString();
            this.Input = new ValueNodeInput<object>()
            {
                Name = "In",
                Editor = new EditorCheckBoxVM(),
                FIcon = "\ue788",
                FIconColor = CoreHelper.ToBrush("#80f000"),
                Helper = Assist.Append(new(), "计数器输入值，不是必须是数值，可以是对象，只要侦测到改变，计数位加1").ToString()
            };
            Input.Value = false;
            this.Reset = new ValueNodeInput<bool?>()
            {
                Name = "复位",
                Editor = new EditorCheckBoxVM(),
                Helper = Assist.Append(new(), "复位计数器，回到0").ToString()
            };
            this.Output = new ValueNodeOutput<int?>()
            {
                Name = "Cnt",
                Editor = null,
                Helper = Assist.Append(new(), "输出计数值").ToString()
            };
            Output.Value = 0;
            InputsAdd(Input);
            InputsAdd(Reset);
            OutputsAdd(Output);
        }
        public override void Load()
        {
            // A true on Reset sets the count to 0, while false and null leave it alone. prevValue
            // is not cleared, so after a reset the next change counts as 1.
            Assist.Subscribe(Assist.WhenAnyValue(Reset, x => x.Value), (obj, val) =>
            {
                if (obj == Reset && Reset.Value.HasValue)
                {
                    if (Reset.Value.Value)
                    {
                        Output.Value = 0;
                    }
                }
            }, true);
            // Null values are ignored and do not replace prevValue. The comparison uses Equals, so
            // any object type works: for In going false, true, true, false the count goes 0, 1, 1,
            // 2.
            Assist.Subscribe(Assist.WhenAnyValue(Input, x => x.Value), (obj, val) =>
            {
                if (obj == Input && val != null)
                {
                    if (!val.Equals(prevValue))
                    {
                        Output.Value = Output.Value + 1;
                    }
                    prevValue = val;
                }
            }, true);
        }
        public override void Dispose()
        {
            
            base.Dispose();
        }

        public static new NodeSort MainType { get; set; } = new TimeNodeType();
        public static new string NameDefine { get; set; } = "计数器";
        public static new string FIcon { get; set; } = "\ue994";
        public static new int SortIndex { get; set; } = 4;
        /// <summary>
        /// GetCurrentMethod runs inside this class's static initializer, so DeclaringType is
        /// CountNode and the endpoint list is built for this node type.
        /// </summary>
        public static new List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
