/*
 * Computes XNOR of two inputs and writes it to the output. Two booleans give their equality, and
 * two integers give the bitwise complement of their XOR. Load sends each change of either input to
 * Set, together with the other input's stored value.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class LogicXnorNode : LowCodeNode
    {
        public override string Name { get { return NameDefine; } }

        private ValueNodeInput<object> Input1 { get; set; } = new ValueNodeInput<object>()
        {
            Name = "A1",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("第一个输入值").ToString(),
        };

        private ValueNodeInput<object> Input2 { get; set; } = new ValueNodeInput<object>()
        {
            Name = "A2",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("第二个输入值").ToString(),
        };

        private ValueNodeOutput<object> Output { get; set; } = new ValueNodeOutput<object>()
        {
            Name = "Out",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("输出异或后的结果").ToString(),
        };

        public LogicXnorNode() : base()
        {
            InputsAdd(Input1);
            InputsAdd(Input2);
            OutputsAdd(Output);
        }

        /// <summary>
        /// A null on either side gives null, as does a boolean paired with a non-boolean. For two
        /// booleans, true with true or false with false gives true.
        /// </summary>
        public void Set(object val1, object val2)
        {
            try
            {
                if (val1 == null || val2 == null)
                {
                    Output.Value = null;
                    return;
                }
                if ((val1 is bool) &&
                    (val2 is bool))
                {
                    Output.Value = Assist.To<bool>(val1) == Assist.To<bool>(val2);
                    return;
                }
                if ((val1 is bool) ||
                    (val2 is bool))
                {
                    Output.Value = null;
                    return;
                }
                // A false result swaps the two values, so val1 holds the value whose type picks
                // the branch below. A null result means the pair is not handled, and the output
                // becomes null.
                if (LogicAndNode.IntegerTypeBigger(val1, val2) == false)
                {
                    var temp = val1;
                    val1 = val2;
                    val2 = temp;
                }
                else if (LogicAndNode.IntegerTypeBigger(val1, val2) == null)
                {
                    Output.Value = null;
                    return;
                }
                // The operation runs in val1's type, with val2 converted to that type. Example:
                // ints 5 and 3 give ~(5 ^ 3) = ~6 = -7.
                if (val1 is ulong) Output.Value = ~(Assist.To<ulong>(val1) ^ Assist.To<ulong>(val2));
                else if (val1 is long) Output.Value = ~(Assist.To<long>(val1) ^ Assist.To<long>(val2));
                else if (val1 is uint) Output.Value = ~(Assist.To<uint>(val1) ^ Assist.To<uint>(val2));
                else if (val1 is int) Output.Value = ~(Assist.To<int>(val1) ^ Assist.To<int>(val2));
                else if (val1 is ushort) Output.Value = (ushort)~(Assist.To<ushort>(val1) ^ Assist.To<ushort>(val2));
                else if (val1 is short) Output.Value = (short)~(Assist.To<short>(val1) ^ Assist.To<short>(val2));
                else if (val1 is byte) Output.Value = (byte)~(Assist.To<byte>(val1) ^ Assist.To<byte>(val2));
                else if (val1 is sbyte) Output.Value = (sbyte)~(Assist.To<sbyte>(val1) ^ Assist.To<sbyte>(val2));
            }
            catch
            {
                // Any exception while converting gives null instead of leaving the previous result
                // in place.
                Output.Value = null;
            }
        }

        public override void Load()
        {
            // Uses the new val for the input that changed and the stored value for the other
            // input.
            Action<object, object> action = (obj, val) =>
            {
                if (obj == Input1)
                {
                    Set(val, Input2.Value);
                }
                else if (obj == Input2)
                {
                    Set(Input1.Value, val);
                }
            };
            Input1.WhenAnyValue(x => x.Value).Subscribe(action, true);
            Input2.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }
        public override void Dispose()
        {
            base.Dispose();
        }

        public static NodeSort MainType { get; set; } = new LogicNodeType();
        public static string NameDefine { get; set; } = "逻辑同或";
        public static string FIcon { get; set; } = "\ue7b9";
        public static int SortIndex { get; set; } = 4;
        /// <summary>
        /// Collected once by reflection on this class when the type is initialized.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
