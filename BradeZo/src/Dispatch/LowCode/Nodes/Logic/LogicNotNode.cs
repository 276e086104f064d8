/*
 * Implements a NOT node. Whenever input A changes, a boolean is written to !A negated and an
 * integer with its bits complemented; null and other types leave the output unchanged.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class LogicNotNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new LogicNodeType();
        public override string Name => NameDefine;
        public static string NameDefine { get; set; } = "取反";
        public static string FIcon { get; set; } = "\xE7AB";
        public static int SortIndex { get; set; } = 2;

        /// <summary>
        /// Typed as object so that one endpoint can take either booleans or integers.
        /// </summary>
        ValueNodeInput<object> Input { get; set; } = new ValueNodeInput<object>() { Name = "A", Editor = new EditorCheckBoxVM(), Helper = Assist.Append(new(), "输入bool值").ToString() };
        ValueNodeOutput<object> Output { get; set; } = new ValueNodeOutput<object>() { Name = "!A", Editor = null, Helper = Assist.Append(new(), "输出取反后的值").ToString() };

        public LogicNotNode()
        {
            InputsAdd(Input);
            OutputsAdd(Output);
        }

        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each call adds one subscription on A. If Input is null, nothing is subscribed.
        /// </summary>
        public override void Load()
        {
            var input = Input;
            if (input == null)
                return;
            Assist.Subscribe(Assist.WhenAnyValue(input, x => x.Value), (obj, val) =>
            {
                // Output is written only for a bool or an integer value; any other value keeps the
                // previous output.
                if (val != null)
                {
                    if (val is bool)
                        Output.Value = !(bool)val;
                    else if (val.IsInteger())
                    {
                        // The complement keeps the type for int, uint, long and ulong. C# promotes
                        // short, ushort, byte and sbyte to int first, so for example ~(byte)5
                        // yields int -6, not byte 250.
                        if(val is long)
                            Output.Value = ~(long)val;
                        else if (val is ulong)
                            Output.Value = ~(ulong)val;
                        else if (val is int)
                            Output.Value = ~(int)val;
                        else if (val is uint)
                            Output.Value =~(uint)val;
                        else if (val is short)
                            Output.Value = ~(short)val;
                        else if (val is ushort)
                            Output.Value =~(ushort)val;
                        else if (val is byte)
                            Output.Value = ~(byte)val;
                        else if (val is sbyte)
                            Output.Value =~(sbyte)val;
                    }
                }
            });
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
