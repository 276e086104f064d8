/*
 * Reads one byte, or a run of bytes, from the input data and reports a single bit, a packed group
 * of bits or a combined integer on its outputs each time the trigger input rises from false to
 * true. Load subscribes to the trigger. On a rising edge GetInputData rebuilds the shared
 * inputData buffer from InputData. The handler then either picks one byte by ByteStartIndex or
 * combines ByteStartIndex..ByteEndIndex, and OutputBitValue derives the bit outputs from the
 * chosen byte. A second subscription shows or hides the range-mode and end-index inputs as the two
 * range checkboxes change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BradeZo.Viewer.View;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using BradeZo.Dispatch.LowCode.Editor;
using System.ComponentModel;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 字节位值获取节点
    /// </summary>
    public class GetBytesValueNode : LowCodeNode
    {
        #region 静态内容
        /// <summary>
        /// 类型
        /// </summary>
        public static new NodeSort MainType { get; set; } = new CommuNodeType();
        /// <summary>
        /// 显示名称
        /// </summary>
        public static new string NameDefine { get; set; } = CoreHelper.Map("位字节索引器");
        /// <summary>
        /// 图标对象可为unicode 或 url
        /// </summary>
        public static new string FIcon { get; set; } = "\ue66f";
        /// <summary>
        /// 类型排序
        /// </summary>
        public static new int SortIndex { get; set; } = 13;
        /// <summary>
        /// 端点属性
        /// </summary>
        [Browsable(false)]
        public static new List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region 实例化
        /// <summary>
        /// The display name is the static NameDefine, so it is the same for every instance of the
        /// node.
        /// </summary>
        public override string Name => NameDefine;
        #endregion
        #region 参数
        /// <summary>
        /// GetInputData accepts a byte array, a List&lt;byte&gt;, or a byte, int or string that
        /// parses as one byte. It ignores any other type.
        /// </summary>
        ValueNodeInput<object> InputData { get; set; }
        /// <summary>
        /// Zero-based index into the byte buffer. It is read only when the buffer holds more than
        /// one byte, because a single byte is used as it is.
        /// </summary>
        ValueNodeInput<int?> ByteStartIndex { get; set; }
        /// <summary>
        /// When true and the buffer holds several bytes, ByteStartIndex..ByteEndIndex are combined
        /// into one value instead of one byte being picked.
        /// </summary>
        ValueNodeInput<bool?> GetByteRange { get; set; }
        /// <summary>
        /// 0 puts the byte at ByteStartIndex in the most significant position and 1 puts it in the
        /// least. Any other value, including the -1 used when unset, clears all three value
        /// outputs.
        /// </summary>
        ValueNodeInput<int?> ByteRangeMode { get; set; }
        /// <summary>
        /// Inclusive end of the byte range. It must lie above ByteStartIndex, inside the buffer and
        /// less than 8 past the start.
        /// </summary>
        ValueNodeInput<int?> ByteEndIndex { get; set; }
        /// <summary>
        /// Bit position 0..7, counted from the least significant bit of the chosen byte. A value
        /// outside that range clears both bit outputs.
        /// </summary>
        ValueNodeInput<int?> BitStartIndex { get; set; }
        /// <summary>
        /// When true, bits BitStartIndex..BitEndIndex are packed into BitValueOutput and
        /// BitStatusOutput is set to null.
        /// </summary>
        ValueNodeInput<bool?> GetBitRange { get; set; }
        /// <summary>
        /// 0 puts bit BitStartIndex in the lowest position of the packed result and 1 puts it in
        /// the highest.
        /// </summary>
        ValueNodeInput<int?> BitRangeMode { get; set; }
        /// <summary>
        /// Inclusive end bit for the bit range. It must be greater than BitStartIndex and at most
        /// 7.
        /// </summary>
        ValueNodeInput<int?> BitEndIndex { get; set; }
        /// <summary>
        /// Only a change of this input from false to true runs the conversion.
        /// </summary>
        ValueNodeInput<bool?> TriggerInput { get; set; }
        /// <summary>
        /// Echoes the trigger level after each handled trigger change.
        /// </summary>
        ValueNodeOutput<bool> TriggerOutput { get; set; }
        /// <summary>
        /// A long holds up to 8 combined bytes, which is why the byte range is limited to 8 bytes.
        /// </summary>
        ValueNodeOutput<long?> ByteValueOutput { get; set; }
        ValueNodeOutput<int?> BitValueOutput { get; set; }
        ValueNodeOutput<bool?> BitStatusOutput { get; set; }
        #endregion
        /// <summary>
        /// Last trigger level seen, used to detect the rising edge. It is updated only when
        /// InputData and the trigger value are both non-null.
        /// </summary>
        bool triggerPrev = false;
        /// <summary>
        /// Buffer that GetInputData refills and the trigger handler reads on each rising edge.
        /// </summary>
        List<byte> inputData = new List<byte>();
        /// <summary>
        /// Builds every endpoint, including the range-only ones, and registers them. The view
        /// handler in Load later removes or re-adds the range inputs as their checkboxes change.
        /// </summary>
        public GetBytesValueNode()
        {
            Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M提供字节值的位状态获取")).ToString();
            InputData = new ValueNodeInput<object>() { Name = CoreHelper.Map("输入数据"), Editor = null, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M输入待获取的数据")).ToString() };
            ByteStartIndex = new ValueNodeInput<int?>() { Name = CoreHelper.Map("字节索引"), Editor = new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M输入数据为字节数组或数组列表时")).ToString() };
            GetByteRange = new ValueNodeInput<bool?>() { Name = CoreHelper.Map("获取字节范围"), Editor = new EditorCheckBoxVM(), ExpertEndpoint = true, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M是否启用获取字节范围")).ToString() };
            ByteRangeMode = new ValueNodeInput<int?>() { Name = CoreHelper.Map("字节组合方式"), Editor = new EditorComboBoxVM() { Items = { CoreHelper.Map("大端模式"), CoreHelper.Map("小端模式") } }, ExpertEndpoint = true, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M设置连续字节值的组合方式")).ToString() };
            ByteEndIndex = new ValueNodeInput<int?>() { Name = CoreHelper.Map("字节范围结束索引"), Editor = new EditorTextBoxVM(), ExpertEndpoint = true, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M获取字节范围时")).ToString() };
            BitStartIndex = new ValueNodeInput<int?>() { Name = CoreHelper.Map("位索引"), Editor = new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("设置待获取获取字节的位索引值")).ToString() };
            GetBitRange = new ValueNodeInput<bool?>() { Name = CoreHelper.Map("获取位范围"), Editor = new EditorCheckBoxVM(), ExpertEndpoint = true, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M是否启用获取位范围")).ToString() };
            BitRangeMode = new ValueNodeInput<int?>() { Name = CoreHelper.Map("位组合方式"), Editor = new EditorComboBoxVM() { Items = { CoreHelper.Map("大端模式"), CoreHelper.Map("小端模式") } }, ExpertEndpoint = true, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M设置字节连续位的组合方式")).ToString() };
            BitEndIndex = new ValueNodeInput<int?>() { Name = CoreHelper.Map("位范围结束索引"), Editor = new EditorTextBoxVM(), ExpertEndpoint = true, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M获取字节范围时")).ToString() };
            TriggerInput = new ValueNodeInput<bool?>() { Name = CoreHelper.Map("触发信号"), Editor = new EditorCheckBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M脉冲信号")).ToString() };
            TriggerOutput = new ValueNodeOutput<bool>() { Name = CoreHelper.Map("输出信号"), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M功能块操作完成后输出完成信号")).ToString() };
            BitStatusOutput = new ValueNodeOutput<bool?>() { Name = CoreHelper.Map("位状态输出"), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M输出待获取的字节位状态")).ToString() };
            BitValueOutput = new ValueNodeOutput<int?>() { Name = CoreHelper.Map("位组合值输出"), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("输出字节连续位的组合值")).ToString() };
            ByteValueOutput = new ValueNodeOutput<long?>() { Name = CoreHelper.Map("字节值输出"), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("输出连续字节的组合值")).ToString() };
            InputsAdd(InputData);
            InputsAdd(ByteStartIndex);
            InputsAdd(GetByteRange);
            InputsAdd(ByteRangeMode);
            InputsAdd(ByteEndIndex);
            InputsAdd(BitStartIndex);
            InputsAdd(GetBitRange);
            InputsAdd(BitRangeMode);
            InputsAdd(BitEndIndex);
            InputsAdd(TriggerInput);
            OutputsAdd(TriggerOutput);
            OutputsAdd(BitStatusOutput);
            OutputsAdd(BitValueOutput);
            OutputsAdd(ByteValueOutput);
        }
        /// <summary>
        /// 获取输入数据转换为字节数组
        /// </summary>
        public void GetInputData()
        {
            // When InputData is null the buffer is left as it was. The trigger handler checks for
            // null before calling, so on that path the buffer is always cleared first.
            if (InputData.Value != null)
            {
                inputData.Clear();
                // Arrays and lists are copied byte by byte, so later changes to the source do not
                // reach the buffer.
                if (InputData.Value is byte[] list)
                {
                    for (int i = 0; i < list.Length; i++)
                        inputData.Add(list[i]);
                }
                else if (InputData.Value is List<byte> list1)
                {
                    for (int i = 0; i < list1.Count; i++)
                        inputData.Add(list1[i]);
                }
                else
                {
                    // The type comparison is exact, so a short, a long or any type other than
                    // these three leaves the buffer empty.
                    Type type = InputData.Value.GetType();
                    if (type == typeof(byte) || type == typeof(int) || type == typeof(string))
                    {
                        // byte.TryParse accepts only text for 0..255. An int of 300 or a
                        // non-numeric string therefore leaves the buffer empty, and the trigger
                        // handler writes nothing.
                        if (byte.TryParse(InputData.Value.ToString(), out byte resdata))
                            inputData.Add(resdata);
                    }
                }
            }
        }
        /// <summary>
        /// 输出字节位值
        /// </summary>
        /// <param name="data">字节值</param>
        /// <param name="startIndex">起始位索引</param>
        /// <param name="rangeBit">位范围</param>
        /// <param name="endIndex">结束位索引</param>
        /// <param name="type">组合类别</param>
        public void OutputBitValue(byte data, int startIndex, bool rangeBit = false, int endIndex = -1, int type = -1)
        {
            //布尔输出
            if (startIndex >= 0 && startIndex < 8)
            {
                // Single-bit mode shifts the wanted bit down to position 0. For example, data 0x0C
                // with startIndex 2 gives (0x0C >> 2) & 1 = 1, so the outputs are true and 1.
                if (!rangeBit)
                {
                    if (((data >> startIndex) & 1) == 1)
                    {
                        BitStatusOutput.Value = true;
                        BitValueOutput.Value = 1;
                    }
                    else
                    {
                        BitStatusOutput.Value = false;
                        BitValueOutput.Value = 0;
                    }
                }
                else if (rangeBit && endIndex > startIndex && endIndex < 8)
                {
                    // Range mode needs startIndex < endIndex <= 7. If rangeBit is set but that
                    // check fails, neither bit output is written and both keep their previous
                    // values.
                    BitStatusOutput.Value = null;
                    int value = 0;
                    int count = endIndex - startIndex;
                    // num holds count + 1 bits, at most 8, so the packed value always fits in an
                    // int.
                    int[] num = new int[count + 1];
                    for (int i = 0; i <= count; i++)
                    {
                        // This parses as (data >> (startIndex + i)) & 1, because + binds tighter
                        // than >> and >> binds tighter than &.
                        num[i] = data >> startIndex + i & 1;
                    }
                    // Mode 0 keeps the bits in their byte order. For data 0x0C with start 2 and
                    // end 4, num is [1,1,0], and the result is 1 + 2 = 3.
                    if (type == 0) //大端模式
                    {
                        for (int i = 0; i < num.Length; i++)
                        {
                            value |= num[i] << i;
                        }
                    }
                    else if (type == 1)
                    {
                        // Mode 1 reverses the order, so the same num [1,1,0] gives 4 + 2 + 0 = 6.
                        for (int i = 0; i < num.Length; i++)
                        {
                            value |= num[i] << count - i;
                        }
                    }
                    // With no mode chosen (-1), BitValueOutput keeps its previous value.
                    if (type != -1)
                        BitValueOutput.Value = value;
                }
            }
            else
            {
                // A start bit outside 0..7 clears both bit outputs, whatever the range settings
                // are.
                BitStatusOutput.Value = null;
                BitValueOutput.Value = null;
            }
        }
        /// <summary>
        /// Installs actionLocal, which runs the conversion on the trigger, and actionView, which
        /// keeps the range inputs in step with the two checkboxes.
        /// </summary>
        public override void Load()
        {
            var actionLocal = new Action<dynamic, dynamic>((obj, val) =>
            {
                // If InputData or the trigger value is null, the change is ignored entirely,
                // including the triggerPrev and TriggerOutput updates below.
                if ((InputData.Value != null) && (val != null))
                {
                    // The non-null bool? arrives as a dynamic and converts to bool here.
                    bool trig = val;
                    if (trig && !triggerPrev)
                    {
                        GetInputData();
                        // A one-byte buffer is used directly and ByteStartIndex is ignored. An
                        // empty buffer, from unparsable input, writes no outputs.
                        if (inputData.Count == 1)
                        {
                            byte data = inputData[0];
                            ByteValueOutput.Value = data;
                            // Unset inputs default to -1 or false, which OutputBitValue treats as
                            // an out-of-range index or as single-bit mode.
                            int sIndex = BitStartIndex.Value ?? -1;
                            bool range = GetBitRange.Value ?? false;
                            int eIndex = BitEndIndex.Value ?? -1;
                            int sType = BitRangeMode.Value ?? -1;
                            OutputBitValue(data, sIndex, range, eIndex, sType);
                        }
                        else if (inputData.Count > 1)
                        {
                            bool getRange = false;
                            if (GetByteRange.Value ?? false)
                                getRange = true;
                            if (!getRange)
                            {
                                int sIndex = ByteStartIndex.Value ?? -1;
                                // A missing or out-of-range byte index clears all three value
                                // outputs.
                                if (sIndex >= 0 && sIndex < inputData.Count)
                                {
                                    byte data = inputData[sIndex];
                                    ByteValueOutput.Value = data;
                                    int bitStartIndex = BitStartIndex.Value ?? -1;
                                    bool range = GetBitRange.Value ?? false;
                                    int eIndex = BitEndIndex.Value ?? -1;
                                    int sType = BitRangeMode.Value ?? -1;
                                    OutputBitValue(data, bitStartIndex, range, eIndex, sType);
                                }
                                else
                                {
                                    ByteValueOutput.Value = null;
                                    BitStatusOutput.Value = null;
                                    BitValueOutput.Value = null;
                                }
                            }
                            else
                            {
                                // Byte range mode. Unset indexes become -1, which fails the range
                                // check below.
                                int sIndex = ByteStartIndex.Value ?? -1;
                                int eIndex = ByteEndIndex.Value ?? -1;
                                int sType = ByteRangeMode.Value ?? -1;
                                // An eIndex - sIndex below 8 caps the range at 8 bytes, the width
                                // of a long. sIndex < eIndex requires at least two bytes. If the
                                // check fails nothing is written and the outputs keep their
                                // previous values.
                                if (sIndex >= 0 && sIndex < eIndex && eIndex - sIndex < 8 && eIndex < inputData.Count)
                                {
                                    // The bit outputs are cleared because they do not apply to a
                                    // multi-byte value.
                                    BitStatusOutput.Value = null;
                                    BitValueOutput.Value = null;
                                    long value = 0;
                                    if (sType == 0)//大端模式
                                    {
                                        // Big endian example: bytes 0x12, 0x34 at indexes 0..1
                                        // give (0x12 << 8) | 0x34 = 0x1234. An 8-byte range whose
                                        // first byte is 0x80 or more yields a negative long.
                                        for (int i = sIndex; i <= eIndex; i++)
                                        {
                                            value |= (long)inputData[i] << (8 * (eIndex - i));
                                        }
                                        ByteValueOutput.Value = value;
                                    }
                                    else if (sType == 1)//小端模式
                                    {
                                        // Little endian example: the same bytes give 0x12 | (0x34
                                        // << 8) = 0x3412.
                                        for (int i = sIndex; i <= eIndex; i++)
                                        {
                                            value |= (long)inputData[i] << (8 * (i - sIndex));
                                        }
                                        ByteValueOutput.Value = value;
                                    }
                                    else
                                    {
                                        ByteValueOutput.Value = null;
                                        BitStatusOutput.Value = null;
                                        BitValueOutput.Value = null;
                                    }
                                }
                            }
                        }
                    }
                    // The trigger level is recorded on every handled change, even when no
                    // conversion ran, so the next true after a false counts as a new edge.
                    triggerPrev = trig;
                    TriggerOutput.Value = trig;
                }
            });
            var actionView = new Action<dynamic, dynamic>((obj, val) =>
            {
                // The handler compares obj with the two checkbox endpoints to tell which one
                // changed.
                if (obj == GetByteRange)
                {
                    if (val != null)
                    {
                        if ((bool)val)
                        {
                            // Changes to the endpoint list run on the UI thread through
                            // ThreadInvoker.Instance.RunByUiThread.
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                InputsAdd(ByteRangeMode, GetByteRange);
                                InputsAdd(ByteEndIndex, ByteRangeMode);
                            });
                        }
                        else
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                InputsRemove(ByteRangeMode);
                                InputsRemove(ByteEndIndex);
                            });
                        }
                    }
                    else
                    {
                        // A null checkbox value is treated like unchecked, and the range inputs
                        // are removed.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            InputsRemove(ByteRangeMode);
                            InputsRemove(ByteEndIndex);
                        });
                    }
                }
                else if (obj == GetBitRange)
                {
                    if (val != null)
                    {
                        if ((bool)val)
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                InputsAdd(BitRangeMode, GetBitRange);
                                InputsAdd(BitEndIndex, BitRangeMode);
                            });
                        }
                        else
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                InputsRemove(BitRangeMode);
                                InputsRemove(BitEndIndex);
                            });
                        }
                    }
                    else
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            InputsRemove(BitRangeMode);
                            InputsRemove(BitEndIndex);
                        });
                    }
                }
            });
            // Both checkboxes share actionView. Only the trigger runs the conversion, so changing
            // any other input has no effect until the next rising edge.
            Assist.Subscribe(GetByteRange.WhenAnyValue(x => x.Value), actionView, true);
            Assist.Subscribe(GetBitRange.WhenAnyValue(x => x.Value), actionView, true);
            Assist.Subscribe(TriggerInput.WhenAnyValue(x => x.Value), actionLocal, true);
        }
        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
