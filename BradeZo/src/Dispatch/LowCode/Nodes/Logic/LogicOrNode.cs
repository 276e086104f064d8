/*
 * ORs any number of inputs and writes the result to the output: as booleans when all inputs are
 * boolean, and bitwise when they are integers. Two fixed inputs can be joined by extra inputs that
 * the count input creates; these are tracked in IOEx. On every input change the handler rebuilds
 * the value list in the order A1, A2, then the extras, and passes it to Set. While the signal
 * input has connections, changes on the A inputs are ignored, and a result is computed only when
 * that signal arrives true. The signal itself is always copied to the signal output.
 */
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class LogicOrNode : LowCodeNode
    {
        public override string Name { get { return NameDefine; } }

        private ValueNodeInput<object> Input1 { get; set; } = new ValueNodeInput<object>()
        {
            Name = "A1",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo().Append("输入第一个bool").ToString(),
        };

        private ValueNodeInput<int?> Sum { get; set; } = new ValueNodeInput<int?>()
        {
            Name = "逻辑数量",
            Editor = new EditorTextBoxVM(),
            ExpertEndpoint = true,
        };

        private ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>()
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM(),
            ExpertEndpoint = true,
        };

        private ValueNodeInput<object> Input2 { get; set; } = new ValueNodeInput<object>()
        {
            Name = "A2",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo().Append("输入第二个bool").ToString(),
        };

        private ValueNodeOutput<object> Output { get; set; } = new ValueNodeOutput<object>()
        {
            Name = "Out",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("输出或之后的结果").ToString(),
        };

        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>()
        {
            Name = "信号输出",
            ExpertEndpoint = true,
        };

        /// <summary>
        /// Extra inputs created for counts above two, in creation order. Their values follow A1 and
        /// A2 in the list given to Set.
        /// </summary>
        public SafeList<Endpoint> IOEx { get; set; } = new SafeList<Endpoint>();

        /// <summary>
        /// The single handler shared by every endpoint. It is kept so that the extras can be
        /// unsubscribed from it when the count changes.
        /// </summary>
        Action<object, object> action = null;
        /// <summary>
        /// Last count the extras were built for. Its start value of -1 matches no count, so the
        /// first count always builds.
        /// </summary>
        int sumPrev = -1;

        public LogicOrNode() : base()
        {
            InputsAdd(Input1);
            InputsAdd(Input2);
            InputsAdd(Sum);
            InputsAdd(TI);

            OutputsAdd(Output);
            OutputsAdd(TO);
        }

        /// <summary>
        /// Rules are checked in order. Any null gives null, and all booleans give their OR. A mix
        /// of booleans and non-booleans gives null. Otherwise the integers are ORed bitwise in the
        /// type chosen through the helper's result. Any exception during conversion gives null.
        /// </summary>
        public void Set(params object[] vals) 
        {
            try
            {
                if (vals.Where(x => x == null).Any())
                {
                    Output.Value = null;
                    return;
                }
                // This branch runs when every value is boolean; for example, [false, true, false]
                // gives true.
                if (vals.Where(x => !CoreHelper.IsBoolean(x)).Any() == false)
                {
                    bool or = false;
                    foreach (var item in vals)
                    {
                        or = or || Assist.To<bool>(item);
                    }
                    Output.Value = or;
                    return;

                }
                // Execution reaches this check only if at least one value is not boolean, so any
                // boolean here means the list is mixed.
                if (vals.Where(x => CoreHelper.IsBoolean(x)).Any())
                {
                    Output.Value = null;
                    return;
                }

                // The type of the helper's valueB chooses the integer branch. A null valueB gives
                // a null output, and a valueB of a type not listed below leaves the output as it
                // was.
                var vals1 = LogicAndNode.IntegerTypeBigger(vals);
                if (vals1.valueB == null)
                {
                    Output.Value = null;
                    return;
                }
                if (vals1.valueB is ulong)
                {
                    // The fold starts from valueB and skips that same object by reference, so it
                    // is not ORed twice. Every other value is converted to the chosen type.
                    // Example: 5 and 3 give 0101 | 0011 = 0111, which is 7.
                    ulong temp = Assist.To<ulong>(vals1.valueB);
                    foreach (var item in vals)
                    {
                        if (item == vals1.valueB) continue;
                        temp = temp | Assist.To<ulong>(item);
                    }
                    Output.Value = temp;
                }
                else if (vals1.valueB is long)
                {
                    long temp = Assist.To<long>(vals1.valueB);
                    foreach (var item in vals)
                    {
                        if (item == vals1.valueB) continue;
                        temp = temp | Assist.To<long>(item);
                    }
                    Output.Value = temp;
                }
                else if (vals1.valueB is uint)
                {
                    uint temp = Assist.To<uint>(vals1.valueB);
                    foreach (var item in vals)
                    {
                        if (item == vals1.valueB) continue;
                        temp = temp | Assist.To<uint>(item);
                    }
                    Output.Value = temp;
                }
                else if (vals1.valueB is int)
                {
                    int temp = Assist.To<int>(vals1.valueB);
                    foreach (var item in vals)
                    {
                        if (item == vals1.valueB) continue;
                        temp = temp | Assist.To<int>(item);
                    }
                    Output.Value = temp;
                }
                else if (vals1.valueB is ushort)
                {
                    ushort temp = Assist.To<ushort>(vals1.valueB);
                    foreach (var item in vals)
                    {
                        if (item == vals1.valueB) continue;
                        // For types narrower than int, | produces an int, so the result is
                        // converted back to the narrow type before the next step.
                        temp = Assist.To<ushort>(temp | Assist.To<ushort>(item));
                    }
                    Output.Value = temp;
                }
                else if (vals1.valueB is short)
                {
                    short temp = Assist.To<short>(vals1.valueB);
                    foreach (var item in vals)
                    {
                        if (item == vals1.valueB) continue;
                        temp = Assist.To<short>(temp | Assist.To<short>(item));
                    }
                    Output.Value = temp;
                }
                else if (vals1.valueB is byte)
                {
                    byte temp = Assist.To<byte>(vals1.valueB);
                    foreach (var item in vals)
                    {
                        if (item == vals1.valueB) continue;
                        // Example: bytes 0x0F and 0xF0 combine to the int 255, which is converted
                        // back to byte 255.
                        temp = Assist.To<byte>(temp | Assist.To<byte>(item));
                    }
                    Output.Value = temp;
                }
                else if (vals1.valueB is sbyte)
                {
                    sbyte temp = Assist.To<sbyte>(vals1.valueB);
                    foreach (var item in vals)
                    {
                        if (item == vals1.valueB) continue;
                        temp = Assist.To<sbyte>(temp | Assist.To<sbyte>(item));
                    }
                    Output.Value = temp;
                }

            }
            catch
            {
                Output.Value = null;
            }
        }

        public override void Load()
        {
            // Every subscribed endpoint reports here. obj is the endpoint that changed and val is
            // its new value.
            action = (obj, val) =>
            {
                if (obj == Input1)
                {
                    // While the signal input is wired, it controls when the result is computed.
                    // Value changes recompute only when nothing is connected to it, and the new
                    // val stands in for A1's stored value.
                    if (TI.Connections.Count == 0) 
                    {
                        List<object> temp = new List<object>();
                        temp.Add(val);
                        temp.Add(Input2.Value);
                        foreach (var item in IOEx)
                        {
                            if (item is ValueNodeInput<object> p)
                            {
                                temp.Add(p.Value);
                            }
                        }
                        Set(temp.ToArray());
                    }
                }
                else if (obj == Input2)
                {
                    if (TI.Connections.Count == 0)
                    {
                        List<object> temp = new List<object>();
                        temp.Add(Input1.Value);
                        temp.Add(val);
                        foreach (var item in IOEx)
                        {
                            if (item is ValueNodeInput<object> p)
                            {
                                temp.Add(p.Value);
                            }
                        }
                        Set(temp.ToArray());
                    }
                }
                else if (obj == Sum)
                {
                    // A null count is ignored, and the extra inputs stay as they are.
                    if (((int?)val).HasValue)
                    {
                        int sum = (int)val;
                        // The same count again (Load re-subscribing after 组合 / 解组) keeps the
                        // extras and their links; they only take the current handler.
                        if (sum == sumPrev)
                        {
                            foreach (var item in IOEx)
                                if (item is ValueNodeInput<object> extra) extra.WhenAnyValue(x => x.Value).Subscribe(action, false);
                            return;
                        }
                        // The count is recorded before the UI-thread rebuild runs. If the same
                        // count arrives again while the rebuild is pending, it takes the
                        // re-subscribe path above.
                        sumPrev = sum;
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            // Old extras are removed from the node and unsubscribed before the
                            // list is cleared, so no removed input keeps calling the handler.
                            foreach (var item in IOEx)
                            {
                                if (item is ValueNodeInput<object> p)
                                {
                                    InputsRemove(p);
                                    p.WhenAnyValue(x => x.Value).UnSubscribe(action);
                                }
                                else if (item is OutputEndpoint p1) OutputsRemove(p1);
                            }
                            IOEx.Clear();
                            if (sum > 2)
                            {
                                // Creates sum minus two extras, named from A3 upward. Example: a
                                // count of 4 makes A3 and A4; a count of 2 or less leaves only A1
                                // and A2.
                                for (int i = sum - 2, j = 0; j < i; j++)
                                {
                                    var temp = Activator.CreateInstance(typeof(ValueNodeInput<>).MakeGenericType(typeof(object))) as ValueNodeInput<object>;
                                    temp.Name = "A" + (j + 3);
                                    temp.WhenAnyValue(x => x.Value).Subscribe(action, true);
                                    IOEx.Add(temp);
                                    InputsAdd(temp);
                                }
                            }
                        });
                    }
                }
                else if (obj == TI)
                {
                    // Only a true signal computes a result, using the stored values; false or null
                    // passes through without computing.
                    if (((bool?)val).GetValueOrDefault()) 
                    {
                        List<object> temp = new List<object>();
                        temp.Add(Input1.Value);
                        temp.Add(Input2.Value);
                        foreach (var item in IOEx)
                        {
                            if (item is ValueNodeInput<object> p) temp.Add(p.Value);
                        }
                        Set(temp.ToArray());
                    }
                    // The signal is forwarded as it is, whether true, false or null, after any
                    // result has been written.
                    TO.Value = (bool?)val;
                }
                else if (IOEx.Contains(obj)) 
                {
                    if (TI.Connections.Count == 0)
                    {
                        List<object> temp = new List<object>();
                        temp.Add(Input1.Value);
                        temp.Add(Input2.Value);
                        foreach (var item in IOEx)
                        {
                            if (obj == item) temp.Add(val);
                            else if (item is ValueNodeInput<object> p) temp.Add(p.Value);
                        }
                        Set(temp.ToArray());
                    }
                }
            };
            // Extras are not subscribed here; each one is subscribed when the count handler
            // creates it.
            Input1.WhenAnyValue(x => x.Value).Subscribe(action, true);
            Input2.WhenAnyValue(x => x.Value).Subscribe(action, true);
            Sum.WhenAnyValue(x => x.Value).Subscribe(action, true);
            TI.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }
        public override void Dispose()
        {
            base.Dispose();
        }

        public static NodeSort MainType { get; set; } = new LogicNodeType();
        public static string NameDefine { get; set; } = "逻辑或";
        public static string FIcon { get; set; } = "\ue7b9";
        public static int SortIndex { get; set; } = 1;
        /// <summary>
        /// Reflection over this class's endpoint properties, evaluated once when the type is
        /// initialized.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
