/*
 * Implements an AND node for the low-code graph. It gathers the values of A1, A2 and any extra
 * inputs A3 and up, and passes them to Set. Set writes a logical AND when every input is a
 * boolean, and a bitwise AND in the widest integer type present when every input is an integer;
 * any other mix gives null. Load installs one shared handler, action, on Input1, Input2, Sum and
 * TI. While TI has no connection, each change to an A input recomputes at once; once TI is wired,
 * results are computed only when TI turns true, and TI is always copied to TO. Changing Sum
 * rebuilds the extra inputs on the UI thread.
 */
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class LogicAndNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new LogicNodeType();
        public override string Name => NameDefine;
        public static string NameDefine { get; set; } = "逻辑与";
        public static string FIcon { get; set; } = "\xE7BA";
        public static int SortIndex { get; set; } = 0;

        /// <summary>
        /// Ranks the eight integer types from sbyte (0) to ulong (7), so unsigned outranks signed
        /// of the same width. Looking up any other type throws KeyNotFoundException, which Set's
        /// catch turns into a null output.
        /// </summary>
        public static Dictionary<Type, int> IntegerTypeVal = new Dictionary<Type, int>()
        { { typeof(sbyte),0},{ typeof(byte),1},{ typeof(short),2},{ typeof(ushort),3},{ typeof(int),4},{ typeof(uint),5},{ typeof(long),6},{ typeof(ulong),7} };
        /// <summary>
        /// Returns true when val1's type ranks strictly above val2's, for example long against int.
        /// It returns false when the rank is equal or lower, for example int against int, and null
        /// unless both values are integers.
        /// </summary>
        public static bool? IntegerTypeBigger(object val1, object val2)
        {
            if(val1.IsInteger() && val2.IsInteger())
            {
                var off1 = IntegerTypeVal[val1.GetType()];
                var off2 = IntegerTypeVal[val2.GetType()];
                if (off1 > off2)
                    return true;
                else
                    return false;
            }
            else
                return null;
        }

        /// <summary>
        /// Finds the highest-ranked value and returns its rank together with the value itself. Ties
        /// keep the first value seen because the comparison is strict. Example: [int 3, long 5,
        /// byte 1] has ranks 4, 6 and 1, so it yields (6, long 5). Any non-integer yields (-1,
        /// null), and an empty array yields (int.MinValue, null).
        /// </summary>
        public static (int, object valueB) IntegerTypeBigger(object[] vals)
        {
            if (vals.Where(x => !x.IsInteger()).Any())
                return (-1, null);
            else
            {
                int max = int.MinValue;
                object o = null;
                foreach (object val in vals)
                {
                    int off = IntegerTypeVal[val.GetType()];
                    if (off > max)
                    {
                        max = off;
                        o = val;
                    }
                }
                return (max, o);
            }
        }


        /// <summary>
        /// Writes the AND of vals to Output. Every rejected mix of inputs ends in Output.Value =
        /// null, and so does any exception thrown by the conversions, which the catch turns into
        /// null.
        /// </summary>
        public void Set(object[] vals)
        {
            try
            {
                // A single null input makes the whole result null before any type check runs.
                if(vals.Where(x => x == null).Any())
                {
                    Output.Value = null;
                    return;
                }
                // When every input is a boolean, the result is their logical AND. An empty array
                // also takes this branch and gives true.
                if (!vals.Where(x => !x.IsBoolean()).Any())
                {
                    bool result = true;
                    foreach (var item in vals)
                    {
                        result = result && item.To<bool>();
                    }
                    Output.Value = result;
                    return;
                }

                else if (vals.Where(x => x.IsBoolean()).Any())
                {
                    // Reached when booleans are mixed with other values, for example true and 5.
                    // The node does not combine the two kinds.
                    Output.Value = null;
                    return;
                }
                (int max, object? val) = IntegerTypeBigger(vals);
                // val is null when any input is not an integer, so the result is null.
                if (val == null)
                {
                    Output.Value = null;
                    return;
                }
                else
                {
                    // The result takes the widest input's type, and every other input is converted
                    // to that type with To<T> and ANDed in. Example: int 12 (1100) and byte 10
                    // (1010) give int as the widest type and 12 & 10 = 8, so the output is int 8.
                    if (val is ulong)
                    {
                        ulong num = val.To<ulong>();
                        foreach (var item in vals)
                        {
                            // This is a reference comparison on the boxed object, so it skips only
                            // the chosen instance, which already seeded num. Another input holding
                            // the same value is still ANDed in, which leaves the result unchanged.
                            if (item == val)
                                continue;
                            num &= item.To<ulong>();
                        }
                        Output.Value = num;
                    }
                    else if (val is long)
                    {
                        long num = val.To<long>();
                        foreach (var item in vals)
                        {
                            if (item == val)
                                continue;
                            num &= item.To<long>();
                        }
                        Output.Value = num;
                    }
                    else if (val is uint)
                    {
                        uint num = val.To<uint>();
                        foreach (var item in vals)
                        {
                            if (item == val)
                                continue;
                            num &= item.To<uint>();
                        }
                        Output.Value = num;
                    }
                    else if (val is int)
                    {
                        int num = val.To<int>();
                        foreach (var item in vals)
                        {
                            if (item == val)
                                continue;
                            num &= item.To<int>();
                        }
                        Output.Value = num;
                    }
                    else if (val is ushort)
                    {
                        ushort num = val.To<ushort>();
                        foreach (var item in vals)
                        {
                            if (item == val)
                                continue;
                            num &= item.To<ushort>();
                        }
                        Output.Value = num;
                    }
                    else if (val is short)
                    {
                        short num = val.To<short>();
                        foreach (var item in vals)
                        {
                            if (item == val)
                                continue;
                            num &= item.To<short>();
                        }
                        Output.Value = num;
                    }
                    else if (val is byte)
                    {
                        byte num = val.To<byte>();
                        foreach (var item in vals)
                        {
                            if (item == val)
                                continue;
                            num &= item.To<byte>();
                        }
                        Output.Value = num;
                    }
                    else if (val is sbyte)
                    {
                        sbyte num = val.To<sbyte>();
                        foreach (var item in vals)
                        {
                            if (item == val)
                                continue;
                            num &= item.To<sbyte>();
                        }
                        Output.Value = num;
                    }
                }
            }
            catch
            {
                Output.Value = null;
            }
            
        }

        /// <summary>
        /// Typed as object so that wired sources can deliver either booleans or integers; Set
        /// decides at run time which AND applies.
        /// </summary>
        ValueNodeInput<object> Input1 { get; set; } = new ValueNodeInput<object>() { Name = "A1", Editor = new EditorCheckBoxVM(), Helper = Assist.Append(new(), "第一个输入bool").ToString() };


        /// <summary>
        /// Total number of logic inputs. Values above 2 add extra inputs from A3 upward, as built
        /// by the Sum branch in Load.
        /// </summary>
        ValueNodeInput<int?> Sum { get; set; } = new ValueNodeInput<int?>() { Name = "逻辑数量", Editor = new EditorTextBoxVM(), ExpertEndpoint = true };
        /// <summary>
        /// While this input has any connection, changes to the A inputs no longer recompute; only a
        /// true value arriving here runs Set.
        /// </summary>
        ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM(), ExpertEndpoint = true };

        ValueNodeInput<object> Input2 { get; set; } = new ValueNodeInput<object>() { Name = "A2", Editor = new EditorCheckBoxVM(), Helper = Assist.Append(new(), "第二个输入bool").ToString() };

        /// <summary>
        /// Holds a bool, an integer in the widest input type, or null.
        /// </summary>
        ValueNodeOutput<object> Output { get; set; } = new ValueNodeOutput<object>() { Name = "Out", Editor = null, Helper = Assist.Append(new(), "输出与后的结果").ToString() };

        ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出", ExpertEndpoint = true };


        /// <summary>
        /// Extra endpoints built from Sum. Load reads the ValueNodeInput&lt;object&gt; entries in
        /// list order, after A1 and A2.
        /// </summary>
        public SafeList<Endpoint> IOEx { get; set; } = new SafeList<Endpoint>();

        /// <summary>
        /// Registers the fixed endpoints only; the Sum handler adds the extras later, after these.
        /// </summary>
        public LogicAndNode()
        {
            InputsAdd(Input1);
            InputsAdd(Input2);
            InputsAdd(Sum);
            InputsAdd(TI);

            OutputsAdd(Output);
            OutputsAdd(TO);

        }

        /// <summary>
        /// Filled once by reflection over the type that declares this initializer, which is
        /// LogicAndNode.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 处理所有事件
        /// </summary>
        private Action<object, object> action = null;
        /// <summary>
        /// Last Sum value that was handled. Starting at -1 makes the first integer Sum always run
        /// the rebuild, even when it is 2 and produces no extras.
        /// </summary>
        private int sumPrev = -1;
        /// <summary>
        /// Each call builds a new handler and stores it in action, because the extras subscribe and
        /// unsubscribe with that same delegate instance.
        /// </summary>
        public override void Load()
        {
            action = (obj, val) =>
            {
                // Uses val, the incoming value, for the input that changed, and the current Value
                // of every other endpoint.
                if (obj == Input1)
                {
                    if (TI.Connections.Count == 0)
                    {
                        List<object> allInput = new List<object>();
                        allInput.Add(val);
                        allInput.Add(Input2.Value);
                        foreach (var item in IOEx)
                        {
                            if (item is ValueNodeInput<object> input)
                            {
                                allInput.Add(input.Value);
                            }
                        }
                        Set(allInput.ToArray());
                    }
                }
                else if (obj == Input2)
                {
                    if (TI.Connections.Count == 0)
                    {
                        List<object> allInput = new List<object>();
                        allInput.Add(Input1.Value);
                        allInput.Add(val);
                        foreach (var item in IOEx)
                        {
                            if (item is ValueNodeInput<object> input)
                            {
                                allInput.Add(input.Value);
                            }
                        }
                        Set(allInput.ToArray());
                    }
                }
                else if (obj == Sum)
                {
                    // A null or non-int Sum is ignored and leaves the extras as they are.
                    if (val is int sum)
                    {
                        // The same Sum again (Load re-subscribing after 组合 / 解组) keeps the
                        // extras and their links; they only take the current handler.
                        if (sum == sumPrev)
                        {
                            foreach (var item in IOEx)
                                if (item is ValueNodeInput<object> extra) Assist.Subscribe(Assist.WhenAnyValue(extra, x => x.Value), action, false);
                            return;
                        }
                        sumPrev = sum;
                        //ui添加
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            // The extras are rebuilt, not adjusted, so values held by earlier
                            // extras are dropped. Changing Sum to 4 produces a fresh A3 and A4.
                            foreach (var item in IOEx)
                            {
                                if (item is ValueNodeInput<object> input)
                                {
                                    // Each old extra is taken off the node and detached from
                                    // action, so it can no longer trigger Set.
                                    InputsRemove(input);
                                    Assist.UnSubscribe(Assist.WhenAnyValue(input, x => x.Value), action);
                                }
                                else if (item is OutputEndpoint output)
                                    OutputsRemove(output);
                            }
                            IOEx.Clear();
                            // A Sum of 2 or less, including 0 or a negative number, leaves only A1
                            // and A2.
                            if (sum > 2)
                            {
                                // Creates sum - 2 extras, numbered from A3. For example, Sum 5
                                // runs j = 0, 1, 2 and names them A3, A4 and A5.
                                for (int i = sum - 2, j = 0; j < i; j++)
                                {
                                    ValueNodeInput<object> value = Activator.CreateInstance(typeof(ValueNodeInput<>).MakeGenericType(typeof(object))) as ValueNodeInput<object>;
                                    value.Name = "A" + (j + 3).ToString();
                                    //订阅所有属性变化
                                    Assist.Subscribe(Assist.WhenAnyValue(value, x => x.Value), action);
                                    IOEx.Add(value);
                                    InputsAdd(value);
                                }
                            }
                        });
                    }
                }
                else if(obj == TI)
                {
                    // Only a true signal triggers the computation, and it reads every input's
                    // current Value, extras included.
                    if ((bool?)val == true)
                    {
                        List<object> allInput = new List<object>();
                        allInput.Add(Input1.Value);
                        allInput.Add(Input2.Value);
                        foreach (var item in IOEx)
                        {
                            if (item is ValueNodeInput<object> input)
                                allInput.Add(input.Value);
                        }

                        Set(allInput.ToArray());
                    }
                    // TO is copied for every TI value, including false and null, after any result
                    // has been written.
                    TO.Value = (bool?)val;
                }
                else if (IOEx.Contains(obj))
                {
                    // When an extra changes, its slot gets the incoming val, keeping the A1, A2,
                    // A3… order used by the other branches.
                    if (TI.Connections.Count == 0)
                    {
                        List<object> allInput = new List<object>();
                        allInput.Add(Input1.Value);
                        allInput.Add(Input2.Value);
                        foreach (var item in IOEx)
                        {
                            if (obj == item)
                            {
                                allInput.Add(val);
                            }
                            else
                            {

                                if (item is ValueNodeInput<object> input)
                                    allInput.Add(input.Value);
                            }
                        }
                        Set(allInput.ToArray());
                    }
                }
            };
            // Only the four fixed inputs are subscribed here. Extras are subscribed when the Sum
            // handler creates or resubscribes them.
            Assist.Subscribe(Assist.WhenAnyValue(Input1, x => x.Value), action);
            Assist.Subscribe(Assist.WhenAnyValue(Input2, x => x.Value), action);
            Assist.Subscribe(Assist.WhenAnyValue(Sum, x => x.Value), action);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), action);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
