/*
 * Lowers the rate of a periodic input by counting its changes and toggling the output once every
 * Divider changes. Each non-null notification on Input1 is counted, whether it carries true or
 * false. cnt and the output state persist between notifications, so the count carries over when
 * Divider changes. A Divider below 1 sets Output to null, and the next valid toggle moves it from
 * null to false.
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
    public class FrequencyDividerNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }
        private ValueNodeInput<bool?> Input1 { get; set; }
        private ValueNodeInput<int?> Divider { get; set; }
        private ValueNodeOutput<bool?> Output { get; set; }

        private int cnt = 0;
        private bool triggerPrev = false;
        public FrequencyDividerNode() : base()
        {
            Helper = Assist.Append(new(), "可设定分频系数，将当前周期频率按设定值倍数减缓，注意分频器只可降低频率").ToString();
            this.Input1 = new ValueNodeInput<bool?>()
            {
                Name = "输入",
                Editor = new EditorCheckBoxVM(),
                Helper = Assist.Append(new(), "输入一个定时器来进行周期触发").ToString()
            };
            this.Divider = new ValueNodeInput<int?>()
            {
                Name = "分频系数",
                Editor = new EditorTextBoxVM(),
                Helper = Assist.Append(new(), "触发的时间 = 触发时间*分频系数").ToString()
            };
            // Sets both the editor's shown value and the endpoint value to 1, the smallest divider
            // that toggles the output.
            this.Divider.Editor.Value = 1;
            this.Divider.Value = 1;
            this.Output = new ValueNodeOutput<bool?>()
            {
                Name = "输出",
                Editor = null,
                Helper = Assist.Append(new(), "输出当前的bool状态值").ToString()
            };
            Output.Value = false;
            InputsAdd(Input1);
            InputsAdd(Divider);
            OutputsAdd(Output);
        }
        public override void Load()
        {
            Assist.Subscribe(Assist.WhenAnyValue(Input1, x => x.Value), (obj, val) =>
            {
                // A null input value or a null Divider leaves cnt and Output untouched.
                if (val != null && Divider.Value.HasValue)
                {
                    var boolVal = (bool)val;
                    var divider = Divider.Value.Value;
                    if (divider < 1)
                    {
                        Output.Value = null;
                    }
                    else
                    {
                        // The toggle check comes before the increment. With Divider 2 the output
                        // flips on the 3rd change and then on every 2nd change after that. With
                        // Divider 1 it flips on every change from the 2nd on. Using >= also
                        // catches a cnt that is left above a Divider that was just lowered.
                        if (cnt >= divider)
                        {
                            cnt = 0;
                            if (!Output.Value.HasValue)
                                Output.Value = false;
                            else
                                Output.Value = !Output.Value.Value;
                        }
                        cnt++;
                    }
                    triggerPrev = boolVal;
                }
            },true);
        }
        public override void Dispose()
        {
            
            base.Dispose();
        }

        public static new NodeSort MainType { get; set; } = new TimeNodeType();
        public static new string NameDefine { get; set; } = "分频器";
        public static new string FIcon { get; set; } = "\ue7af";
        public static new int SortIndex { get; set; } = 16;
        public static new List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
