/*
 * Computes a check value (CRC, sum, XOR or LRC) over a byte range of an incoming packet and writes
 * it into the packet at a chosen position. Load subscribes one shared handler to the data input
 * and the trigger input. Either path turns the input into a byte list with GetInputData.
 * ValidConvert then resolves the text index settings through CalcIndex, calls CalcValid for the
 * value and calls SetUInt64ToBytes to place it. Success publishes the patched bytes on OutputData,
 * while failures leave OutputData as it was. The static helpers hold no state and work on their
 * own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using static BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableBytesBox;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class VerificationNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new CommuNodeType();
        public static string NameDefine { get; set; } = CoreHelper.Map("校验生成器");
        public static string FIcon { get; set; } = "\uE704";
        public static int SortIndex { get; set; } = 16;
        /// <summary>
        /// This runs in the static constructor, so DeclaringType is VerificationNode itself and the
        /// endpoint list is gathered once for the type.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name { get => NameDefine;}
        #region 端点属性
        /// <summary>
        /// Accepts List&lt;byte&gt;, byte[] or BytesItems, as GetInputData handles them; any other
        /// type produces no run.
        /// </summary>
        private ValueNodeInput<object> InputData { get; set; }
        /// <summary>
        /// Position of the check field in CalcIndex syntax ("3", "L-2", "L+1"). Together with
        /// PacketCheck_Count it marks the span that CalcValid leaves out of the checked bytes.
        /// </summary>
        private ValueNodeInput<string> PacketCheck_StartIndex { get; set; }
        /// <summary>
        /// Check width in bytes: null is read as 1, and 0 or less is rejected in ValidConvert.
        /// </summary>
        private ValueNodeInput<int?> PacketCheck_Count { get; set; }
        /// <summary>
        /// Selected combo index, passed unchanged to CalcValid as the mode number.
        /// </summary>
        private ValueNodeInput<int?> PacketCheck_Mode { get; set; }
        /// <summary>
        /// Optional inclusive start of the checked range in CalcIndex syntax; empty means byte 0.
        /// </summary>
        private ValueNodeInput<string> PacketCheck_StartIdx { get; set; }
        /// <summary>
        /// Optional inclusive end of the checked range; empty means the last byte.
        /// </summary>
        private ValueNodeInput<string> PacketCheck_EndIdx { get; set; }
        /// <summary>
        /// Combo index where 0 writes the check value big-endian; any other value, including null,
        /// writes it little-endian.
        /// </summary>
        private ValueNodeInput<int?> PacketCheck_ByteMode { get; set; }
        /// <summary>
        /// A false-to-true change re-runs the check on the current InputData; see Load.
        /// </summary>
        private ValueNodeInput<bool?> TriggerParse { get; set; }
        /// <summary>
        /// Set only by the ValidConvert failure paths that carry a message; a later success does
        /// not clear it.
        /// </summary>
        private ValueNodeOutput<string> StatusString { get; set; }
        /// <summary>
        /// Holds the patched bytes as a List&lt;byte&gt;, whatever type the input had.
        /// </summary>
        private ValueNodeOutput<object> OutputData { get; set; }
        #endregion
        /// <summary>
        /// Normalises the accepted input shapes to a new byte list. List&lt;byte&gt; and byte[] are
        /// copied, and a BytesItems is converted item by item. Null or any other type yields null,
        /// which Load treats as nothing to do.
        /// </summary>
        public List<byte> GetInputData(object val)
        {
            if (val == null) return null;
            List<byte> inputData = null;
            // A List<byte> is copied, so ValidConvert never writes the check bytes into the
            // caller's list.
            if (val is List<byte> list)
            {
                inputData = new List<byte>(list);
            }
            else if (val is byte[] bytes)
            {
                inputData = bytes.ToList();
            }
            else if (val is BytesItems items)
            {
                inputData = new List<byte>();
                foreach (var d in items.Values)
                {
                    // Null items are skipped and items Convert.ToByte rejects (not convertible, or
                    // outside 0..255) are dropped silently, so the list can be shorter than
                    // items.Values.
                    if (d == null) continue;
                    try
                    {
                        byte b = (byte)Convert.ToByte(d);
                        inputData.Add(b);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return inputData;
        }
        /// <summary>
        /// Resolves a position string against a packet length. Plain digits give that number, "L-n"
        /// gives length minus n, and "L+1" gives length, one past the last byte; anything else
        /// gives -1. For length 10: "3" → 3, "l-2;" → 8 after trimming and upper-casing, "L+1" →
        /// 10. Callers here ignore success and test the sign instead.
        /// </summary>
        public static int CalcIndex(int length,string str,out bool success)
        {
            success = false;
            if (str == null) return -1;
            // The digit test runs on the raw string, so a number with spaces or a trailing ';'
            // falls through to the L forms and ends as -1.
            if(IsInteger(str))
            {
                success = true;
                return Convert.ToInt32(str);
            }
            string s = str.Trim(new char[] {' ',';' }).ToUpper();
            if(s.StartsWith("L"))
            {
                // "L-" needs at least one digit after it. An n larger than length gives a negative
                // index, which CalcValid and ValidConvert reject.
                if(s.Length >= 3 && s[1] == '-')
                {
                    string vstr = s.Substring(2);
                    if (IsInteger(vstr))
                    {
                        int index = length - Convert.ToInt32(vstr);
                        success = true;
                        return index;
                    }
                }
                else if(s == "L+1")
                {
                    success = true;
                    return length;
                }
            }
            return -1;
        }
        /// <summary>
        /// Collects data[si..ei] inclusive, skips the check field [validIdx, validIdx + validCnt),
        /// then runs the algorithm chosen by mode. Example: length 6, empty bounds, validIdx 4,
        /// validCnt 2 → bytes 0..3 are checked. Returns 0 with success false for a bound out of
        /// range, an empty selection, an unknown mode, or a validCnt other than 1, 2 or 4. A 0
        /// result is only meaningful with success.
        /// </summary>
        public static ulong CalcValid(int mode,List<byte> data,int length, string startIdx, string endIdx, int validIdx,int validCnt,out bool success)
        {
            success = false;
            int si = 0;
            // Only the empty string means the whole packet; a null bound goes to CalcIndex, gets
            // -1 and fails the range test.
            if (startIdx != "")
            {
                si = CalcIndex(length, startIdx, out _);
                if (si < 0 || si >= length) return 0;
            }
            int ei = length - 1;
            if (endIdx != "")
            {
                ei = CalcIndex(length, endIdx, out _);
                // ei < si rejects a reversed range.
                if (ei < 0 || ei >= length || ei < si) return 0;
            }
            List<byte> vdata = new List<byte>();
            // data is read up to index ei, so it must hold at least length bytes.
            for (int i = si; i <= ei; i++)
            {
                if (i >= validIdx && i < validIdx + validCnt) continue;
                vdata.Add(data[i]);
            }
            if (vdata.Count == 0) return 0;
            if (mode == 0)
            {
                // Reflected CRC-16 with polynomial 0xA001, initial 0 and no final XOR, matching
                // the "CRC-16/IBM" combo item at index 0.
                ushort crC = 0;
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (ushort)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        crC = (ushort)(((crC & 0x0001) > 0) ? ((crC >> 1) ^ 0xA001) : (crC >> 1));
                    }
                }
                // A 1-byte field still gets the 16-bit value here; SetUInt64ToBytes keeps only its
                // low byte when count is 1.
                if (validCnt == 1)
                {
                    success = true;
                    return (ushort)crC;
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return (ushort)crC;
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return (uint)crC;
                }
            }
            else if (mode == 1)
            {
                // Sum check: Enumerable.Sum adds the bytes as int, and the cast keeps the low 8,
                // 16 or 32 bits. For example, 0xFF and 0x02 sum to 0x101, giving 0x01 for one byte
                // and 0x0101 for two.
                if (validCnt == 1)
                {
                    byte crC = (byte)vdata.Sum(x => x);
                    success = true;
                    return (byte)crC;
                }
                else if (validCnt == 2)
                {
                    ushort crC = (ushort)vdata.Sum(x => x);
                    success = true;
                    return (ushort)crC;
                }
                else if (validCnt == 4)
                {
                    uint crC = (uint)vdata.Sum(x => x);
                    success = true;
                    return (uint)crC;
                }
            }
            else if (mode == 2)
            {
                // XOR of all checked bytes, one byte wide, so 0x01 and 0x03 give 0x02. The same
                // byte is returned for validCnt 1, 2 or 4.
                byte crC = 0;
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (byte)(crC ^ vdata.ToArray()[i]);
                }
                if (validCnt == 1)
                {
                    success = true;
                    return ((byte)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((byte)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((byte)crC);
                }
            }
            else if (mode == 3)
            {
                // LRC: the byte sum wraps at 256.
                byte crC = 0;
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC += vdata[i];
                }
                // Two's-complement negation: a sum of 0x03 gives (0x03 ^ 0xFF) + 1 = 0xFD, so the
                // sum plus the LRC is 0 mod 256.
                crC = (byte)((crC ^ 255) + 1);
                if (validCnt == 1)
                {
                    success = true;
                    return ((byte)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((byte)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((byte)crC);
                }
            }
            else if (mode == 4)
            {
                // Same reflected 0xA001 loop as mode 0 but starting from 0xFFFF, matching
                // "CRC-16/MODBUS".
                ushort crC = 65535;    //CRC寄存器 
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (ushort)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        crC = (ushort)(((crC & 0x0001) > 0) ? ((crC >> 1) ^ 0xA001) : (crC >> 1));
                    }
                }
                if (validCnt == 1)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((uint)crC);
                }
            }
            else if (mode == 5)
            {
                // Mode 0's loop from initial 0 ("CRC-16/MAXIM").
                ushort crC = 0;    //CRC寄存器 
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (ushort)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        crC = (ushort)(((crC & 0x0001) > 0) ? ((crC >> 1) ^ 0xA001) : (crC >> 1));
                    }
                }
                // Final step inverts all 16 bits.
                crC = (ushort)(crC ^ 65535);
                if (validCnt == 1)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((uint)crC);
                }
            }
            else if (mode == 6)
            {
                // Reflected loop with polynomial 0x8408, initial 0 and no final XOR
                // ("CRC-16/CCITT").
                ushort crC = 0;    //CRC寄存器 
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (ushort)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        crC = (ushort)(((crC & 0x0001) > 0) ? ((crC >> 1) ^ 0x8408) : (crC >> 1));
                    }
                }
                if (validCnt == 1)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((uint)crC);
                }
            }
            else if (mode == 7)
            {
                // MSB-first CRC-16 starting from 0xFFFF with no final XOR ("CRC-16/CCITT-FALSE").
                ushort crC = 65535;
                for (int i = 0; i < vdata.Count(); i++)
                {
                    // Each byte is XORed into the high half of the register.
                    crC = (ushort)(crC ^ (vdata[i] << 8));
                    for (uint j = 0; j < 8; j++)
                    {
                        // The top bit decides the XOR with 4129 (0x1021); the ushort cast drops
                        // the bit shifted out of position 15.
                        crC = (ushort)(((crC & 32768) > 0) ? ((crC << 1) ^ 4129u) : (crC << 1));
                    }
                }
                if (validCnt == 1)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((uint)crC);
                }
            }
            else if (mode == 8)
            {
                // Mode 7's loop from initial 0 ("CRC-16/XMODEM").
                ushort crC = 0;
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (ushort)(crC ^ (vdata[i] << 8));
                    for (uint j = 0; j < 8; j++)
                    {
                        crC = (ushort)(((crC & 32768) > 0) ? ((crC << 1) ^ 4129u) : (crC << 1));
                    }
                }
                if (validCnt == 1)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((uint)crC);
                }
            }
            else if (mode == 9)
            {
                // Reflected loop with polynomial 0xA6BC and initial 0, inverted at the end
                // ("CRC-16/DNP").
                ushort crC = 0;    //CRC寄存器 
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (ushort)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        crC = (ushort)(((crC & 0x0001) > 0) ? ((crC >> 1) ^ 0xA6BC) : (crC >> 1));
                    }
                }
                crC = (ushort)(crC ^ 65535);
                if (validCnt == 1)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((uint)crC);
                }
            }
            else if (mode == 10)
            {
                // Reflected 0x8408 loop from 0xFFFF with a final inversion ("CRC-16/X25").
                ushort crC = 65535;    //CRC寄存器 
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (ushort)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        crC = (ushort)(((crC & 0x0001) > 0) ? ((crC >> 1) ^ 0x8408) : (crC >> 1));
                    }
                }
                crC = (ushort)(crC ^ 65535);
                if (validCnt == 1)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((uint)crC);
                }
            }
            else if (mode == 11)
            {
                // MSB-first CRC-8 with polynomial 0x07 and initial 0 ("CRC-8").
                byte crC = 0;
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (byte)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        // The byte cast discards the bit shifted out of the top on each step.
                        crC = (byte)(((crC & 0x80) > 0) ? ((crC << 1) ^ 7) : (crC << 1));
                    }
                }
                if (validCnt == 1)
                {
                    success = true;
                    return ((byte)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((byte)crC);
                }
            }
            else if (mode == 12)
            {
                byte crC = 0;    //CRC寄存器 
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (byte)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        crC = (byte)(((crC & 0x80) > 0) ? ((crC << 1) ^ 7) : (crC << 1));
                    }
                }
                // Mode 11's CRC-8 XORed with 0x55 on output ("CRC-8/ITU").
                if (validCnt == 1)
                {
                    success = true;
                    return ((byte)(crC ^ 0x55));
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)(crC ^ 0x55));
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((uint)(crC ^ 0x55));
                }
            }
            else if (mode == 13)
            {
                // Reflected CRC-8 with polynomial 140 (0x8C) and initial 0 ("CRC-8/MAXIM").
                byte crC = 0;    //CRC寄存器 
                for (int i = 0; i < vdata.Count(); i++)
                {
                    crC = (byte)(crC ^ vdata[i]);
                    for (int j = 0; j < 8; j++)
                    {
                        crC = (byte)(((crC & 0x01) > 0) ? ((crC >> 1) ^ 140) : (crC >> 1));
                    }
                }
                if (validCnt == 1)
                {
                    success = true;
                    return ((byte)crC);
                }
                else if (validCnt == 2)
                {
                    success = true;
                    return ((ushort)crC);
                }
                else if (validCnt == 4)
                {
                    success = true;
                    return ((byte)crC);
                }
            }
            // Reached for an unknown mode or a validCnt other than 1, 2 or 4; success stays false.
            return 0;
        }
        /// <summary>
        /// Checks a received packet by recomputing its check over the same ranges and comparing it
        /// with valid. The ulong result is cast to int before comparing, and a failed computation
        /// returns false even when valid is 0.
        /// </summary>
        public static bool Valid(int mode, List<byte> data,int length, int valid, string startIdx, string endIdx, int validIdx, int validCnt)
        {
            int realValid = (int)CalcValid(mode, data, length, startIdx, endIdx, validIdx, validCnt,out bool success);
            if (!success) return false;
            if (realValid == valid) return true;
            else
                return false;
        }
        /// <summary>
        /// Runs one check from the node's inputs: it resolves field position, width and data range,
        /// computes the value and writes it into data. data is modified in place, and outputData
        /// gets a new copy. If the field position or the mode is unset, nothing is computed and
        /// true is returned with an empty outputData, which Load then publishes.
        /// </summary>
        public bool ValidConvert(List<byte> data, int length, out List<byte> outputData)
        {
            outputData = new List<byte>();
            if (PacketCheck_StartIndex.Value != null && PacketCheck_Mode.Value != null)
            {
                string modeStr = "";
                try
                {
                        // A selection outside the editor's item list throws here, and the catch
                        // reports it as no mode chosen.
                        modeStr = PacketCheck_Mode.Editor.Items[PacketCheck_Mode.Value.Value];
                }
                catch 
                {
                    StatusString.Value = CoreHelper.Map("M校验模式未选择");
                    return false;
                }
                int index = CalcIndex(length, PacketCheck_StartIndex.Value,out _);
                // A position equal to length, as "L+1" gives, is allowed and makes
                // SetUInt64ToBytes append the check bytes after the data.
                if (index < 0 || index-length>1)
                {
                    StatusString.Value = CoreHelper.Map("M无法推算校验位索引");
                    return false;
                }
                // A null width counts as one byte.
                int count = PacketCheck_Count.Value ?? 1;
                if (count <= 0)
                {
                    StatusString.Value = CoreHelper.Map("M校验位索引设置不正确");
                    return false;
                }
                // The bounds are validated here so each failure gets its own status text.
                int startIndex = 0;
                if (!string.IsNullOrEmpty(PacketCheck_StartIdx.Value))
                {
                    startIndex = CalcIndex(length, PacketCheck_StartIdx.Value,out _);
                    if (startIndex < 0 || startIndex >= length)
                    {
                        StatusString.Value = CoreHelper.Map("M校验数据起始位索引设置不正确");
                        return false;
                    }
                }
                int endIndex = length - 1;
                if (!string.IsNullOrEmpty(PacketCheck_EndIdx.Value))
                {
                    endIndex = CalcIndex(length, PacketCheck_EndIdx.Value, out _);
                    if (endIndex < 0 || endIndex >= length || endIndex< startIndex)
                    {
                        StatusString.Value = CoreHelper.Map("M校验数据结束位索引设置不正确");
                        return false;
                    }

                }
                // The resolved bounds are passed as digit strings, which CalcIndex parses back to
                // the same numbers. The field span from index and count is left out of the checked
                // bytes.
                ulong validValue = CalcValid(PacketCheck_Mode.Value.Value, data,length, startIndex.ToString(), endIndex.ToString(),index,count,out bool success);
                if (success)
                {
                    // A failure from CalcValid or from this write sets no status text.
                    if (SetUInt64ToBytes(data, validValue, index, count, out byte[] newData,PacketCheck_ByteMode==null||PacketCheck_ByteMode.Value==0))
                    {
                        outputData = newData.ToList();
                        return true;
                    }
                    else return false;

                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Accepts one or more hex digits with no prefix or sign; null and empty give false.
        /// </summary>
        public static bool IsIntegerAndX16(string value)
        {
            if (value == "") return false;
            if (value == null) return false;
            string pattern = @"^[0-9A-Fa-f]*$";
            return Regex.IsMatch(value, pattern);
        }
        /// <summary>
        /// Accepts one or more ASCII digits only, with no sign, spaces or separators; null and
        /// empty give false.
        /// </summary>
        public static bool IsInteger(string value)
        {
            if (value == "") return false;
            if (value == null) return false;
            string pattern = @"^[0-9]*$";
            return Regex.IsMatch(value, pattern);
        }
        /// <summary>
        /// Text with a "0x" prefix (case-insensitive) is parsed as hex; anything else is parsed as
        /// decimal. Parse failures are caught and return 0 with success false, so success is what
        /// tells an error from a real zero.
        /// </summary>
        public static ulong ConvertStringToUInt64(string str,out bool success)
        {
            success = false;
            ulong v;
            if (str.ToLower().StartsWith("0x"))
            {
                str = str.Substring(2);
                if (str == null) return 0;
                try
                {     
                    v = Convert.ToUInt64(str, 16);
                    success = true;
                    return v;
                }
                catch
                {

                }

            }
            else
            {
                try
                {
                    v = Convert.ToUInt64(str);
                    success = true;
                    return v;
                }
                catch
                {
                }

            }
            return 0;
        }
        /// <summary>
        /// Copies the list to an array and delegates to the array overload.
        /// </summary>
        public static ulong GetBytesToUInt64(List<byte> bytes, int index, int count, out bool success, bool bigEndian = true)
        {
            return GetBytesToUInt64(bytes.ToArray(), index, count, out success, bigEndian);
        }
        /// <summary>
        /// Reads count bytes from index as an unsigned number. Big-endian puts the first byte
        /// highest, so {0x12, 0x34} gives 0x1234; little-endian gives 0x3412. An index outside the
        /// array, or a span past its end, returns 0 with success false.
        /// </summary>
        public static ulong GetBytesToUInt64(byte[] bytes, int index, int count, out bool success, bool bigEndian = true)
        {
            success = false;
            if (index < 0)
                return 0;
            if (index >= bytes.Length)
                return 0;

            if (index + count > bytes.Length)
                return 0;
            ulong value = 0L;
            int i = 0;

            if (bigEndian)
                for (int pos = index; pos < index + count; pos++)
                {
                    // Byte i of the span is shifted left by (count - 1 - i) * 8 bits.
                    ulong shift = (ulong)bytes[pos] << (count - i - 1) * 8;
                    value |= shift;
                    i++;
                }
            else
                for (int pos = index; pos < index + count; pos++)
                {
                    // Byte i is shifted left by i * 8, so the first byte is lowest.
                    ulong shift = (ulong)bytes[pos] << i * 8;
                    value |= shift;
                    i++;
                }
            success = true;
            return value;
        }
        /// <summary>
        /// Writes value into listBytes from index on, overwriting existing bytes and appending once
        /// the end is reached, then returns the whole list as a new array. listBytes itself is
        /// changed. Example: 0xABCD with count 2 at index 4 of a 4-byte list appends 0xAB, 0xCD
        /// big-endian, or 0xCD, 0xAB little-endian.
        /// </summary>
        public static bool SetUInt64ToBytes(List<byte> listBytes, ulong value, int index, int count, out byte[] outdata, bool bigEndian = true)
        {

            outdata = null;
            if (index < 0)
                return false;
            if (count == 0)
                return false;
            // An index equal to Count appends the whole field; a larger index would leave a gap
            // and is rejected.
            if (index > listBytes.Count)
                return false;
            // value is truncated to the field width. A count other than 1, 2, 4 or 8 leaves
            // fieldValue at 0, so that many zero bytes are written.
            ulong fieldValue = 0;
            if (count == 1)
                fieldValue = (byte)value;
            else if (count == 2)
                fieldValue = (UInt16)value;
            else if (count == 4)
                fieldValue = (UInt32)value;
            else if (count == 8)
                fieldValue = value;
            if (bigEndian)
            {
                for (int pos = 0; pos < count; pos++)
                {
                    // Overwrite while inside the list; past the end, Add extends it one byte at a
                    // time.
                    if (index < listBytes.Count)
                        listBytes[index] = (byte)((fieldValue >> ((count - 1 - pos) * 8)) & 0xff);
                    else
                        listBytes.Add((byte)((fieldValue >> ((count - 1 - pos) * 8)) & 0xff));
                    index++;
                }
            }
            else
            {
                for (int pos = 0; pos < count; pos++)
                {
                    if (index < listBytes.Count)
                        listBytes[index] = (byte)((fieldValue >> (pos * 8)) & 0xff);
                    else
                        listBytes.Add((byte)((fieldValue >> (pos * 8)) & 0xff));
                    index++;
                }
            }
            outdata = listBytes.ToArray();
            return true;
        }
        #region 其他
        /// <summary>
        /// Last trigger value seen, so that only a false-to-true change starts a run.
        /// </summary>
        bool triggerPrev = false;//触发前一个状态
        /// <summary>
        /// Handler shared by both subscriptions in Load; it picks its branch by comparing obj with
        /// the endpoints.
        /// </summary>
        Action<object, object> action = null;//属性值变更执行任务
        public VerificationNode() : base()
        {
            Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M提供常见的数据检验算法工具")).ToString();

            InputData = new ValueNodeInput<object>() { Name = CoreHelper.Map("数据输入"),Editor = null,ShowValuePreview = false, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("输入需要校验的数据字节流")).ToString() };
            PacketCheck_StartIndex = new ValueNodeInput<string>() { Name = CoreHelper.Map("校验位起始字节"), Editor= new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M设置校验位在报文中的起始位置")).ToString() };
            PacketCheck_StartIdx = new ValueNodeInput<string>() { Name = CoreHelper.Map("M校验数据起始"), Editor = new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M设置校验字节数据的起始位置")).ToString() };
            PacketCheck_EndIdx = new ValueNodeInput<string>() { Name = CoreHelper.Map("M校验数据结束"), Editor = new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M设置校验采集的字节范围")).ToString() };
            PacketCheck_Count = new ValueNodeInput<int?>() { Name = CoreHelper.Map("校验位字节长度"), Editor= new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M设置校验位长度")).ToString() };
            // The order of the items added below defines the mode numbers CalcValid switches on:
            // item 0 is mode 0, and so on.
            PacketCheck_Mode = new ValueNodeInput<int?>() { Name =CoreHelper.Map("校验模式"), Editor = new EditorComboBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M选择相应的校验算法")).ToString() };
            PacketCheck_Mode.Editor.Items.Add("CRC-16/IBM");
            PacketCheck_Mode.Editor.Items.Add(CoreHelper.Map("和校验"));
            PacketCheck_Mode.Editor.Items.Add(CoreHelper.Map("MBCC异或校验"));
            PacketCheck_Mode.Editor.Items.Add(CoreHelper.Map("MLRC纵向冗余校验"));

            PacketCheck_Mode.Editor.Items.Add("CRC-16/MODBUS");
            PacketCheck_Mode.Editor.Items.Add("CRC-16/MAXIM");
            PacketCheck_Mode.Editor.Items.Add("CRC-16/CCITT");
            PacketCheck_Mode.Editor.Items.Add("CRC-16/CCITT-FALSE");
            PacketCheck_Mode.Editor.Items.Add("CRC-16/XMODEM");
            PacketCheck_Mode.Editor.Items.Add("CRC-16/DNP");
            PacketCheck_Mode.Editor.Items.Add("CRC-16/X25");

            PacketCheck_Mode.Editor.Items.Add("CRC-8");
            PacketCheck_Mode.Editor.Items.Add("CRC-8/ITU");
            PacketCheck_Mode.Editor.Items.Add("CRC-8/MAXIM");
            // Default selection 1 is the sum check, mode 1.
            PacketCheck_Mode.Editor.Value =1 ;


            PacketCheck_ByteMode = new ValueNodeInput<int?>() { Name = CoreHelper.Map("M大小端模式)"), Editor= new EditorComboBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M设置校验数据的大小端")).ToString() };
            PacketCheck_ByteMode.Editor.Items.Add(CoreHelper.Map("大端模式"));
            PacketCheck_ByteMode.Editor.Items.Add(CoreHelper.Map("小端模式"));
            // Default 0 selects big-endian output.
            PacketCheck_ByteMode.Editor.Value = 0;
            TriggerParse = new ValueNodeInput<bool?>() { Name = CoreHelper.Map("立即校验"),Editor = new EditorCheckBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("立即触发输入数据校验输出")).ToString() };
            StatusString = new ValueNodeOutput<string>() { Name = CoreHelper.Map("异常信息输出"),Editor = null, ExpertEndpoint = true,  Helper = new Assist.HelperInfo().Append(CoreHelper.Map("校验生成器执行异常时输出提示信息")).ToString() };
            OutputData = new ValueNodeOutput<object>() { Name = CoreHelper.Map("输出数据"),Editor = null,ShowValuePreview = false, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M校验生成器不但可以计算出校验位数据")).ToString() };

            InputsAdd(InputData);
            InputsAdd(PacketCheck_StartIndex, InputData);
            InputsAdd(PacketCheck_Count, PacketCheck_StartIndex);
            InputsAdd(PacketCheck_Mode, PacketCheck_Count);
            InputsAdd(PacketCheck_ByteMode, PacketCheck_Mode);
            InputsAdd(PacketCheck_StartIdx, PacketCheck_ByteMode);
            InputsAdd(PacketCheck_EndIdx, PacketCheck_StartIdx);
            InputsAdd(TriggerParse);
            OutputsAdd(OutputData);
            OutputsAdd(StatusString);
        }
        public override void Load()
        {
            // Each value change on either endpoint arrives here, and obj is compared with
            // TriggerParse and InputData to choose the branch.
            action = (obj, val) =>
            {
                if (obj == TriggerParse && val != null)
                {
                    bool trigger = (bool)val;
                    // Only the rising edge runs the check; holding the trigger at true does
                    // nothing until it goes false again.
                    if (trigger && !triggerPrev)
                    {
                        if(InputData.Value!= null)
                        {
                            List<byte> inputData = GetInputData(InputData.Value);
                            // This return also skips the triggerPrev update below, so the edge
                            // state keeps its previous value.
                            if (inputData == null || inputData.Count == 0) return;
                            bool success = ValidConvert(inputData, inputData.Count, out var outputData);
                            if (success)
                            {
                                OutputData.Value = outputData;
                            }
                        }

                    }
                    triggerPrev = trigger;
                }
                else if(obj == InputData)
                {
                    // Each new non-null input runs the check at once, without waiting for the
                    // trigger.
                    if (val != null)
                    {
                        List<byte> inputData = GetInputData(val);
                        if (inputData == null || inputData.Count == 0) return;
                        bool success = ValidConvert(inputData, inputData.Count, out var outputData);
                        if (success)
                        {
                            OutputData.Value = outputData;
                        }
                    }
                }
            };
            // Both endpoints feed the same action through their Value property streams.
            Assist.Subscribe(TriggerParse.WhenAnyValue(x => x.Value), action, true);
            Assist.Subscribe(InputData.WhenAnyValue(x => x.Value), action, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
