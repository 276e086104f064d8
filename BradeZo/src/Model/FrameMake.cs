/*
 * FrameUnit is the base for one field of a byte frame: name, offset, byte count, unit type, value
 * and default. Its virtual members do nothing or return null or default. BitUnit holds an unsigned
 * field of BitsWidth bits. Its Generate overload ORs the field's bits, most significant first,
 * into an existing byte list starting at a bit offset. Its Parse overload reads them back into
 * Value.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Model
{
    /// <summary>
    /// 报文类型分类
    /// 基础类型单元，可被容器所包裹
    /// 成功generate or parse后获得值保存在Value中
    /// </summary>
    public class FrameUnit
    {
        public IUnitContainer Parent { get; set; }
        public string Name { get; set; }
        public int IndexOffset { get; set; }
        public int BytesTake { get; set; }//占用几个字节
        public UnitType Type { get; set; } = UnitType.Byte;
        public object Value { get; set; }
        public object DefaultValue { get; set; } = null;
        public FrameUnit(string name)
        {
            Name = name;
        }
        /// <summary>
        /// In the base these are no-ops: Set ignores the value, Get returns default(T) and Clone
        /// returns null.
        /// </summary>
        public virtual void Set<T>(T value) 
        { 
        }
        public virtual T Get<T>()
        {
            return default(T);
        }
        public virtual FrameUnit Clone(IUnitContainer parent) { return null; }
        /// <summary>
        /// BitUnit does not override these two; its Generate and Parse are separate overloads that
        /// take a bit offset and return the number of bits used.
        /// </summary>
        public virtual void Generate(List<byte> bytes, ref int idx) { }
        public virtual void Parse(List<byte> bytes) { }
        /// <summary>
        /// 计算该基础单元，主要是计算几个字节
        /// </summary>
        public virtual void CalcBytes() { }
    }
    public class BitUnit : FrameUnit
    {
        /// <summary>
        /// An empty name becomes "BitUnit" plus Parent.GetDefaultIdx(), so parent must be non-null
        /// in that case.
        /// </summary>
        public BitUnit(string name, IUnitContainer parent,int bitsWidth, object defaultValue = null) : base(name)
        {
            Type = UnitType.Bit;
            Parent = parent;
            Name = string.IsNullOrEmpty(name) ? "BitUnit" + Parent.GetDefaultIdx() : name;
            BitsWidth = bitsWidth;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Leaves BitsWidth at 0, which makes Generate and Parse return 0 without doing anything
        /// until the width is set, as Clone does.
        /// </summary>
        public BitUnit(string name, IUnitContainer parent) : base(name)
        {
            Type = UnitType.Bit;
            Parent = parent;
            Name = string.IsNullOrEmpty(name) ? "BitUnit" + Parent.GetDefaultIdx() : name;
        }
        public override FrameUnit Clone(IUnitContainer parent)
        {
            var fu = new BitUnit(Name, parent);
            fu.BitsWidth = this.BitsWidth;
            fu.DefaultValue = this.DefaultValue;
            return fu;
        }

        public int BitsWidth { get; set; }
        public override void Set<T>(T value)
        {
            // A value that is not an integer is silently ignored and Value keeps its old content.
            if (!value.IsInteger()) return;
            Value = value;
        }
        public override T Get<T>()
        {
            try
            {
                return (T)Convert.ChangeType(Value, typeof(T));
            }
            catch
            {
                return default(T);
            }
        }
        /// <summary>
        /// Builds a mask of the low BitsWidth bits and applies it to Value, falling back to
        /// DefaultValue and writing it into Value when Value is null. For example, width 3 gives
        /// mask 0b111, and value 13 (0b1101) yields 5.
        /// </summary>
        public ulong GetMaskValue()
        {
            ulong Mask = 0;
            for (int i = 0; i < BitsWidth; i++) Mask |= (((ulong)1) << i);
            if (Value == null && DefaultValue != null) Value = DefaultValue;
            ulong V = 0x0;
            if (Value != null)
                V = Convert.ToUInt64(Value);
            ulong MaskValue = (V) & Mask;
            return MaskValue;
        }
        /// <summary>
        /// Bits are written most significant first. Field bit j goes to byte idx + (curBitOffset +
        /// j) / 8 at position 7 - (curBitOffset + j) % 8. For example, width 3, value 5 (101) and
        /// offset 6 set bit 1 of byte idx, leave bit 0, and set bit 7 of byte idx+1. Bits are ORed,
        /// so the bytes must start at zero. idx is not advanced, writing stops at the end of the
        /// list, and BitsWidth is still returned.
        /// </summary>
        public int Generate(List<byte> bytes, ref int idx, int curBitOffset, bool invert = false)
        {
            if (BitsWidth == 0) return 0;
            ulong MaskValue = GetMaskValue();
            if (!invert)
            {
                int jj = 0;
                for (int i = BitsWidth - 1; i >= 0; i--)
                {
                    ulong bit = ((MaskValue >> i) & ((ulong)1));
                    int bytesOffset = ((curBitOffset + jj) / 8);
                    int bitsOffset = 7 - ((curBitOffset + jj) % 8);
                    if (idx + bytesOffset < bytes.Count)
                    {
                        bytes[idx + bytesOffset] |= (byte)(bit << bitsOffset);
                        jj++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return BitsWidth;
        }
        /// <summary>
        /// This is the reverse of Generate, but offsets count from index 0 of bytes rather than
        /// from an idx. Reading stops at the end of the list, and the result is masked to BitsWidth
        /// and stored in Value as a ulong.
        /// </summary>
        public int Parse(List<byte> bytes, int curBitOffset)
        {
            if (BitsWidth == 0) return 0;
            int jj = 0;
            int sum = 0;
            for (int i = BitsWidth - 1; i >= 0; i--)
            {
                int bytesOffset = ((curBitOffset + jj) / 8);
                int bitsOffset = 7 - ((curBitOffset + jj) % 8);
                if (bytesOffset >= bytes.Count) break;
                int t = (bytes[bytesOffset] >> bitsOffset) << i;
                sum |= t;
                jj++;
            }
            ulong Mask = 0;
            for (int i = 0; i < BitsWidth; i++) Mask |= (((ulong)1) << i);
            Value = ((ulong)sum) & Mask;
            return BitsWidth;
        }
    }
}
