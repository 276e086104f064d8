/*
 * Counts how many times a checkbox-edited input changes value and puts the count on the Cnt
 * output. The Load handler compares each new input value with the last one it saw and increments
 * the output when they differ.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Intrinsics;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class ReferencesNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "程序集引用";
        public override string Name { get => NameDefine; }
        public static string FIcon { get; set; } = "\xE67A";
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        private ValueNodeInput<object> Input { get; set; }
        private ValueNodeOutput<int?> Output { get; set; }

        System.Action<object, object> action = null;
        /// <summary>
        /// Starts as false to match the input's initial value, so the initial state isn't counted
        /// as a change.
        /// </summary>
        private object prevValue = false;
        public ReferencesNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "引用程序集到低代码编程功能块中").ToString();

            Input = new ValueNodeInput<object>()
            {
                Name = "In",
                Editor = new EditorCheckBoxVM(),
                FIcon = "\xE788",
                FIconColor = "#80f000".ToBrush()
            };
            this.Input.Value = false;

            Output = new ValueNodeOutput<int?>()
            {
                Name = "Cnt",
                Editor = null
            };
            Output.Value = 0;

            InputsAdd(Input);
            OutputsAdd(Output);
        }
        public override void Load()
        {
            action = (obj, val) =>
            {
                var inputValue = this.Input.Value;
                // object.Equals compares boxed values by content, so setting true twice counts
                // only once. For example, false, true, true, false leaves Cnt at 2.
                if (!object.Equals(inputValue, prevValue))
                {
                    this.Output.Value = this.Output.Value + 1;
                }
                prevValue = inputValue;
            };
            this.Input.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
