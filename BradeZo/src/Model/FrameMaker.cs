/*
 * Builds binary frames from a tree of byte units and repeatable loops, then turns them into bytes
 * and reads them back. A FrameMaker is the root. Add and ExitLoop grow its tree, and Generate
 * writes each unit's bytes in order and then overwrites the feature positions (head, end and
 * length fields). TryParse clones the layout and runs CalcBytes so every byte unit and loop knows
 * its width. It then checks the head and end features against the buffer and, if they pass,
 * consumes the bytes unit by unit into the clone. Child units reach the root through GetRoot to
 * read its endian mode, its shared OffsetTmp counter and its DefaultIdx naming counter, and
 * FrameMakerGlobal keeps a registry of root makers by name.
 */
using BradeZo.Model.Commu;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Model
{
    /// <summary>
    /// A fixed-width field of BytesCount bytes that either holds one integer Value or, when bit
    /// units are attached, is split into the bit fields listed in Units.
    /// </summary>
    public class ByteUnit : FrameUnit, IUnitContainer
    {
        public bool KeyUnit { get; set; }
        public bool InvertBits { get; set; } = false;

        public Global.SafeList<FrameUnit> Units { get; set; } = new Global.SafeList<FrameUnit>();

        /// <summary>
        /// Looks up an attached unit by name; gives null when none matches or when the match is not
        /// a BitUnit.
        /// </summary>
        public BitUnit this[string name]
        {
            get => Units.Where(x => x.Name == name).FirstOrDefault() as BitUnit;
        }

        public int BytesCount { get; set; }
        /// <summary>
        /// An empty or null name is replaced by "ByteUnit" plus the next index from the parent
        /// chain, which ByteUnit and Loop parents pass up to the root maker's counter, so generated
        /// names within one frame differ.
        /// </summary>
        public ByteUnit(string name, IUnitContainer parent, int bytesCount, object defaultValue= null):base(name)
        {
            Type = UnitType.Byte;
            Parent = parent;
            Name = string.IsNullOrEmpty(name) ? "ByteUnit" + Parent.GetDefaultIdx() : name;

            BytesCount = bytesCount;
            DefaultValue = defaultValue;
        }

        public ByteUnit(string name, IUnitContainer parent) : base(name)
        {
            Type = UnitType.Byte;
            Parent = parent;
            Name = string.IsNullOrEmpty(name) ? "ByteUnit" + Parent.GetDefaultIdx() : name;
        }

        /// <summary>
        /// Passes the request up so nested containers share the root's single naming counter.
        /// </summary>
        public int GetDefaultIdx()
        {
           return Parent.GetDefaultIdx();
        }

        /// <summary>
        /// Copies the settings and clones every attached bit unit with the new ByteUnit as its
        /// parent; Value is not copied, only DefaultValue, so a clone starts without a set value.
        /// </summary>
        public override FrameUnit Clone(IUnitContainer parent)
        {
            ByteUnit clone = new ByteUnit(Name, parent);
            clone.BytesCount = BytesCount;
            clone.KeyUnit = KeyUnit;
            clone.InvertBits = InvertBits;
            clone.DefaultValue = DefaultValue;
            Units.Foreach(bitUnit =>
            {
                clone.Units.Add(bitUnit.Clone(clone));
            });
            return clone;
        }

        /// <summary>
        /// Values that CoreHelper.IsInteger rejects are dropped without error, leaving the previous
        /// Value in place.
        /// </summary>
        public override void Set<T>(T value)
        {
            if (!CoreHelper.IsInteger(value)) return;
            Value = value;
        }

        /// <summary>
        /// Converts the stored value with Convert.ChangeType; a null Value or a failed conversion,
        /// such as a parsed ulong too large for int, gives default(T).
        /// </summary>
        public override T Get<T>()
        {
            if (Value == null) return default(T);
            try
            {
                return (T)Convert.ChangeType(Value, typeof(T));
            }
            catch { return default(T); }
        }

        /// <summary>
        /// Appends BytesCount bytes and fills them starting at idx, so idx must equal the list's
        /// count before the call; on return idx has moved past this field. A BytesCount of zero
        /// adds nothing and leaves idx alone.
        /// </summary>
        public override void Generate(List<byte> bytes, ref int idx)
        {
            if (BytesCount == 0) return;
            int bytesTake = BytesCount;
            // Zero bytes are reserved first, so a field with no value, or one whose value cannot
            // be converted, stays zero-filled.
            bytes.AddRange(new byte[bytesTake]);
            if(Units?.Count > 0)
            {
                // Each bit unit writes into the reserved bytes at a running bit offset, and the
                // number each returns is added to the offset handed to the next one; Cast requires
                // every entry to be a BitUnit.
                List<BitUnit> realBits = Units.Cast<BitUnit>().ToList();
                int offset = 0;
                foreach (BitUnit bit in realBits)
                {
                    offset += bit.Generate(bytes, ref idx, offset, InvertBits);
                }
                // After all bit units are written, idx moves past the full field width.
                idx += bytesTake;
            }
            else
            {
                bool is_set_value = false;
                // DefaultValue is copied into Value, so after the first Generate the default also
                // shows up through Get.
                if(Value == null && DefaultValue != null) Value = DefaultValue;

                if (Value != null)
                {
                    // Big endian writes the most significant byte first: with BytesCount 2 and
                    // Value 0x1234 the bytes are 0x12, 0x34. Bytes above the field width are
                    // dropped, so Value 0x1FF in a one-byte field gives 0xFF.
                    if (FrameMakerHelper.GetRoot(this).EndianMode == EndianModeEnum.BigEndian)
                    {
                        try
                        {
                            long value = Convert.ToInt64(Value);
                            for (int i = bytesTake - 1; i >= 0; i--)
                            {
                                bytes[idx] = (byte)((value >> (8 * i)) & 0xFF);
                                idx++;
                            }
                            is_set_value = true;
                        }
                        catch
                        {}
                    }
                    else
                    {
                        // Little endian writes the least significant byte first using the counter
                        // j: with BytesCount 2 and Value 0x1234 the bytes are 0x34, 0x12.
                        try
                        {
                            long value = Convert.ToInt64(Value);
                            int j = 0;
                            for (int i = bytesTake - 1; i >= 0; i--)
                            {
                                bytes[idx] = (byte)((value >> (8 * j)) & 0xFF);
                                idx++;
                                j++;
                            }
                            is_set_value = true;
                        }
                        catch
                        { }
                    }
                }

                // When no value was written, idx still skips the zero-filled field so later units
                // land at the right position.
                if(!is_set_value) idx += bytesTake;
            }
        }

        /// <summary>
        /// Takes this field's start (IndexOffset) from the root's running OffsetTmp and moves that
        /// counter on by the field width, so fields must be visited in frame order after the root
        /// resets the counter.
        /// </summary>
        public override void CalcBytes()
        {
            FrameMaker frameMaker = FrameMakerHelper.GetRoot(this);
            BytesTake = BytesCount;
            IndexOffset = frameMaker.OffsetTmp;
            frameMaker.OffsetTmp += BytesCount;
        }

        /// <summary>
        /// Consumes this field's bytes from the front of the shared list, so the next unit finds
        /// its own bytes at index zero. An empty list or a zero width consumes nothing; a list
        /// shorter than BytesCount makes RemoveRange throw.
        /// </summary>
        public override void Parse(List<byte> bytes)
        {
            if (bytes.Count == 0) return;
            if (BytesCount == 0) return;

            int bytesTake = BytesCount;
            List<byte> parseBytes = bytes.Take(bytesTake).ToList();
            bytes.RemoveRange(0, bytesTake);
            if (Units?.Count > 0)
            {
                List<BitUnit> realBits = Units.Cast<BitUnit>().ToList();
                int offset = 0;
                foreach (BitUnit bit in realBits)
                {
                    offset += bit.Parse(parseBytes, offset);
                }
            }
            else
            {
                // Without bit units the whole slice becomes one unsigned integer in the root's
                // byte order, stored as the new Value.
                Value = FrameMakerHelper.GetRoot(this).EndianMode == EndianModeEnum.BigEndian ?
                    parseBytes.ToULong(CommuHelper.EndianMode.BigEndian) :
                    parseBytes.ToULong(CommuHelper.EndianMode.SmallEndian);
            }
        }
    }

    public class StringUnit
    {
        public StringUnit()
        {
        }
    }

    /// <summary>
    /// A repeatable group: Units is the template of one iteration and Loops holds the concrete
    /// iterations, each a clone of the template whose own Units carry the values.
    /// </summary>
    public class Loop : FrameUnit, IUnitContainer
    {
        public string Name { get; set; }

        public int GetDefaultIdx()
        {
            return Parent.GetDefaultIdx();
        }

        public Global.SafeList<FrameUnit> Units { get; set; } = new Global.SafeList<FrameUnit>();
        public Global.SafeList<Loop> Loops { get; set; } = new Global.SafeList<Loop>();

        public Loop(string name, IUnitContainer parent): base(name)
        {
            Type = UnitType.Loop;
            Parent = parent;
            Name = string.IsNullOrEmpty(name) ? "Loop" + Parent.GetDefaultIdx() : name;
        }

        public FrameUnit this[string name]
        {
            get => Units.Where(x => x.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Copies only the template Units, never the iterations in Loops, so every clone starts
        /// with zero iterations.
        /// </summary>
        public override FrameUnit Clone(IUnitContainer parent)
        {
            Loop bit = new Loop(Name, parent);
            foreach (FrameUnit unit in Units)
            {
                FrameUnit clone = unit.Clone(bit);
                clone.Parent = bit;
                bit.Units.Add(clone);
            }
            return bit;
        }

        /// <summary>
        /// A loop carries no value of its own; values live in the units of its iterations, reached
        /// through Index.
        /// </summary>
        public override void Set<T>(T value)
        {
        }

        public override T Get<T>()
        {
            return default(T);
        }


        /// <summary>
        /// Lays out one template iteration: its children take offsets from the root's OffsetTmp,
        /// and BytesTake becomes the number of bytes one iteration spans.
        /// </summary>
        public override void CalcBytes()
        {
            FrameMaker frameMaker = FrameMakerHelper.GetRoot(this);
            IndexOffset = frameMaker.OffsetTmp;
            int OffsetTmp = frameMaker.OffsetTmp;
            Units.Foreach(unit =>
            {
                if(unit.Type == UnitType.Byte)
                {
                    ByteUnit byteUnit = unit as ByteUnit;
                    byteUnit.CalcBytes();
                }
                else if(unit.Type == UnitType.Loop)
                {
                    Loop loopUnit = unit as Loop;
                    loopUnit.CalcBytes();
                }
            });
            // For the template startMark 4, endMark 4, pathType 1, speed 1 in
            // FrameMakerGlobal.Test, the counter moves by 10, so BytesTake is 10.
            BytesTake = frameMaker.OffsetTmp - OffsetTmp;
        }

        /// <summary>
        /// Writes every iteration in Loops in order; the template Units themselves emit nothing, so
        /// a loop with no iterations adds no bytes.
        /// </summary>
        public override void Generate(List<byte> bytes, ref int idx)
        {
            // A ref parameter cannot be used inside a lambda, so the position is tracked in a
            // local and copied back to idx at the end.
            int _idx = idx;
            foreach (Loop loop in Loops)
            {
                loop.Units.Foreach(unit =>
                {
                    if (unit.Type == UnitType.Byte)
                    {
                        ByteUnit byteUnit = unit as ByteUnit;
                        byteUnit.Generate(bytes, ref _idx);
                    }
                    else if (unit.Type == UnitType.Loop)
                    {
                        Loop loopUnit = unit as Loop;
                        loopUnit.Generate(bytes, ref _idx);
                    }
                    return false;
                });
            }
            idx = _idx;
        }

        /// <summary>
        /// Works out how many iterations the buffer holds when this loop sits at the top level of
        /// the root and is not its last unit: the bytes left, minus the widths of all units after
        /// the loop, must be a whole number of iterations.
        /// </summary>
        public override void Parse(List<byte> bytes)
        {
            FrameMaker frameMaker = FrameMakerHelper.GetRoot(this);
            int idx = frameMaker.Units.IndexOf(this);
            if (idx != -1 && idx + 1 < frameMaker.Units.Count)
            {
                // Example from Test: once the 14 bytes before the loop are consumed, a 67-byte
                // frame leaves 53; the trailing end and crc take 3, so 50 remain, 50 % 10 is 0,
                // and five iterations are parsed.
                int lastUnitModelBytes = frameMaker.Units.Skip(idx + 1).Sum(x => x.BytesTake);
                int remainBytesCount = bytes.Count - lastUnitModelBytes;
                // BytesTake comes from CalcBytes, so that must run first; a zero width makes the
                // modulus throw DivideByZeroException.
                if (remainBytesCount % BytesTake == 0)
                {
                    int loopCount = remainBytesCount / BytesTake;
                    for (int i = 0; i < loopCount; i++)
                    {
                        // New iterations are cloned from this loop and appended to Loops, then
                        // each consumes its bytes in order from the shared list.
                        Loops.Add(Clone(this) as Loop);
                    }
                    foreach (Loop loop in Loops)
                    {
                        loop.Units.Foreach(unit =>
                        {
                            if (unit.Type == UnitType.Byte)
                            {
                                ByteUnit byteUnit = unit as ByteUnit;
                                byteUnit.Parse(bytes);
                            }
                            else if (unit.Type == UnitType.Loop)
                            {
                                Loop loopUnit = unit as Loop;
                                loopUnit.Parse(bytes);
                            }
                            return false;
                        });
                    }
                    return;
                }
            }
            // When the count cannot be worked out (loop not at the top level, loop is the last
            // unit, or the remainder does not divide), the template units are parsed once instead
            // and no iterations are created.
            Units.Foreach(unit =>
            {
                if (unit.Type == UnitType.Byte)
                {
                    ByteUnit byteUnit = unit as ByteUnit;
                    byteUnit.Parse(bytes);
                }
                else if (unit.Type == UnitType.Loop)
                {
                    Loop loopUnit = unit as Loop;
                    loopUnit.Parse(bytes);
                }
                return false;
            });
        }
    }

    /// <summary>
    /// Describes one fixed field that is written into or checked on the whole frame: a head marker,
    /// an end marker or a length field.
    /// </summary>
    public class FrameFeature
    {
        public FeatureEnum Feature { get; set; } = FeatureEnum.Head;
        /// <summary>
        /// Zero or positive counts from the frame start; a negative value counts back from the end,
        /// so -3 means three bytes before the end.
        /// </summary>
        public int Position { get; set; }
        public int Length { get; set; }
        /// <summary>
        /// For head and end this is the marker value to write and expect; for length it is an
        /// offset added to the frame size when generating and subtracted when parsing.
        /// </summary>
        public int MatchValue { get; set; } = 0;

        public FrameFeature()
        {
        }

        public FrameFeature(FeatureEnum feature, int position, int length, int matchValue = 0)
        {
            Feature = feature;
            Position = position;
            Length = length;
            MatchValue = matchValue;
        }

        public FrameFeature Clone()
        {
            FrameFeature feature = new FrameFeature();
            feature.Feature = Feature;
            feature.Position = Position;
            feature.Length = Length;
            feature.MatchValue = MatchValue;
            return feature;
        }
    }

    /// <summary>
    /// Root of a frame layout: owns the top-level units and features, the byte order used by every
    /// child, and the counters that children update during CalcBytes and naming.
    /// </summary>
    public class FrameMaker : IUnitContainer, IDisposable
    {
        public EndianModeEnum EndianMode { get; set; } = EndianModeEnum.BigEndian;

        public Global.SafeList<FrameUnit> Units { get; set; } = new Global.SafeList<FrameUnit>();
        public Global.SafeList<FrameFeature> Features { get; set; } = new Global.SafeList<FrameFeature>();
        /// <summary>
        /// Running byte offset shared with the children's CalcBytes calls; reset to zero at the
        /// start of CalcBytes.
        /// </summary>
        public int OffsetTmp { get; set; } = 0;
        /// <summary>
        /// Next number handed out by GetDefaultIdx for units added without a name.
        /// </summary>
        internal int DefaultIdx { get; set; } = 0;

        /// <summary>
        /// Starts true; TryParse sets it false on the returned copy when a head or end check fails,
        /// so callers must read it before trusting the unit values.
        /// </summary>
        public bool Parsed { get; set; } = true;

        /// <summary>
        /// With origin true the maker registers itself in FrameMakerGlobal so GetFrameMaker can
        /// find it by name; Clone passes false so copies stay out of the registry.
        /// </summary>
        public FrameMaker(string name, bool origin = true, EndianModeEnum mode = EndianModeEnum.BigEndian)
        {
            EndianMode = mode;
            Name = name;
            if (origin)
                FrameMakerGlobal.Instance.FrameMakers.Add(this);
        }

        /// <summary>
        /// Returns the current counter, then increments it: the first call gives 0, the second 1.
        /// </summary>
        public int GetDefaultIdx()
        {
            int idx = DefaultIdx;
            DefaultIdx++;
            return idx;
        }

        public string Name { get; set; }


        /// <summary>
        /// Searches top-level units by name first, then the bit units attached to top-level byte
        /// units; units inside loops are not found here and are reached through Index on the loop.
        /// </summary>
        public FrameUnit this[string name]
        {
            get
            {
                FrameUnit targetUnits = Units.Where(x => x.Name == name).FirstOrDefault();
                if (targetUnits == null)
                {
                    ByteUnit byteUnit = Units.Where(x => (x as ByteUnit) != null && (x as ByteUnit).Units.Where(b=>b.Name == name).Any()).FirstOrDefault() as ByteUnit;
                    if (byteUnit == null) return null;
                    else return byteUnit[name];
                }
                else return targetUnits;
            }
        }

        public void AddFeature(FeatureEnum feature, int position, int length, int matchValue = 0)
        {
            FrameFeature frameFeature = new FrameFeature(feature, position, length, matchValue);
            Features.Add(frameFeature);
        }

        /// <summary>
        /// Resets the shared offset, then lets every top-level unit, and through loops their
        /// children, take its offset and width in frame order.
        /// </summary>
        public void CalcBytes()
        {
            OffsetTmp = 0;
            Units.Foreach(unit =>
            {
                if (unit.Type == UnitType.Byte)
                {
                    ByteUnit byteUnit = unit as ByteUnit;
                    byteUnit.CalcBytes();
                }
                else if (unit.Type == UnitType.Loop)
                {
                    Loop loopUnit = unit as Loop;
                    loopUnit.CalcBytes();
                }
                return false;
            });
        }

        /// <summary>
        /// Serializes the units first and writes the features only afterwards, so feature bytes
        /// overwrite whatever the units put at those positions.
        /// </summary>
        public byte[] Generate()
        {
            List<byte> bytes = new List<byte>();
            int idx = 0;
            Units.Foreach(unit =>
            {
                if(unit.Type == UnitType.Byte)
                {
                    ByteUnit byteUnit = unit as ByteUnit;
                    byteUnit.Generate(bytes, ref idx);
                }
                else if(unit.Type == UnitType.Loop)
                {
                    Loop loopUnit = unit as Loop;
                    loopUnit.Generate(bytes, ref idx);
                }
                return false;
            });

            // Each feature runs in its own try block, so one that throws is skipped while the rest
            // are still applied.
            Features.Foreach(feature =>
            {
                try
                {
                    if(feature.Feature == FeatureEnum.Head)
                    {
                        // A feature is skipped when it would not fit: on a 67-byte frame, Position
                        // -3 with Length 1 passes (3 < 67 and 4 <= 67), while Position 66 with
                        // Length 2 fails because 68 > 67.
                        if (Math.Abs(feature.Position) >= bytes.Count ||
                            (Math.Abs(feature.Position) + feature.Length > bytes.Count))
                            return;
                        UInt32 matchValue = (UInt32)feature.MatchValue;
                        // The value is turned into big-endian bytes and the last Length of them,
                        // the low-order bytes, are used: MatchValue 0x55 with Length 1 gives 0x55.
                        byte[] matchBytes = matchValue.ToBytes(CommuHelper.EndianMode.BigEndian);
                        if (feature.Position >= 0)
                        {
                            if (EndianMode == EndianModeEnum.BigEndian)
                            {
                                for (int i = 0; i < feature.Length; i++) bytes[feature.Position + i] = matchBytes[matchBytes.Length - feature.Length + i];
                            }
                            else
                            {
                                // Little endian writes those same low-order bytes in reverse
                                // order, least significant first.
                                int j = 0;
                                for (int i = feature.Length - 1; i >= 0; i--)
                                {
                                    bytes[feature.Position + j] = matchBytes[matchBytes.Length - feature.Length + i];
                                    j++;
                                }
                            }
                        }
                        else
                        {
                            // A negative position is measured from the end: Position -3 on a
                            // 67-byte frame writes at index 64.
                            if (EndianMode == EndianModeEnum.BigEndian)
                            {
                                for (int i = 0; i < feature.Length; i++) bytes[bytes.Count + feature.Position + i] = matchBytes[matchBytes.Length - feature.Length + i];
                            }
                            else
                            {
                                int j = 0;
                                for (int i = feature.Length - 1; i >= 0; i--)
                                {
                                    bytes[bytes.Count + feature.Position + j] = matchBytes[matchBytes.Length - feature.Length + i];
                                    j++;
                                }
                            }
                        }
                    }
                    else if(feature.Feature == FeatureEnum.End)
                    {
                        // End markers follow the same range check, byte selection and placement as
                        // head markers.
                        if (Math.Abs(feature.Position) >= bytes.Count ||
                            (Math.Abs(feature.Position) + feature.Length > bytes.Count))
                            return;
                        UInt32 matchValue = (UInt32)feature.MatchValue;
                        byte[] matchBytes = matchValue.ToBytes(CommuHelper.EndianMode.BigEndian);
                        if (feature.Position >= 0)
                        {
                            if (EndianMode == EndianModeEnum.BigEndian)
                            {
                                for (int i = 0; i < feature.Length; i++) bytes[feature.Position + i] = matchBytes[matchBytes.Length - feature.Length + i];
                            }
                            else
                            {
                                int j = 0;
                                for (int i = feature.Length - 1; i >= 0; i--)
                                {
                                    bytes[feature.Position + j] = matchBytes[matchBytes.Length - feature.Length + i];
                                    j++;
                                }
                            }
                        }
                        else
                        {
                            if (EndianMode == EndianModeEnum.BigEndian)
                            {
                                for (int i = 0; i < feature.Length; i++) bytes[bytes.Count + feature.Position + i] = matchBytes[matchBytes.Length - feature.Length + i];
                            }
                            else
                            {
                                int j = 0;
                                for (int i = feature.Length - 1; i >= 0; i--)
                                {
                                    bytes[bytes.Count + feature.Position + j] = matchBytes[matchBytes.Length - feature.Length + i];
                                    j++;
                                }
                            }
                        }
                    }

                    // The length field stores the final frame size plus MatchValue, laid out the
                    // same way as the markers; in Test the frame is 67 bytes and MatchValue is 0,
                    // so in big endian bytes 1 and 2 get 0x00 and 0x43.
                    if (feature.Feature == FeatureEnum.Length)
                    {
                        int muchValue = bytes.Count + feature.MatchValue;
                        if (Math.Abs(feature.Position) >= bytes.Count ||
                            (Math.Abs(feature.Position) + feature.Length > bytes.Count))
                            return;
                        byte[] matchBytes = muchValue.ToBytes(CommuHelper.EndianMode.BigEndian);
                        if (feature.Position >= 0)
                        {
                            if (EndianMode == EndianModeEnum.BigEndian)
                            {
                                for (int i = 0; i < feature.Length; i++) bytes[feature.Position + i] = matchBytes[matchBytes.Length - feature.Length + i];
                            }
                            else
                            {
                                int j = 0;
                                for (int i = feature.Length - 1; i >= 0; i--)
                                {
                                    bytes[feature.Position + j] = matchBytes[matchBytes.Length - feature.Length + i];
                                    j++;
                                }
                            }
                        }
                        else
                        {
                            if (EndianMode == EndianModeEnum.BigEndian)
                            {
                                for (int i = 0; i < feature.Length; i++) bytes[bytes.Count + feature.Position + i] = matchBytes[matchBytes.Length - feature.Length + i];
                            }
                            else
                            {
                                int j = 0;
                                for (int i = feature.Length - 1; i >= 0; i--)
                                {
                                    bytes[bytes.Count + feature.Position + j] = matchBytes[matchBytes.Length - feature.Length + i];
                                    j++;
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            });
            return bytes.ToArray();
        }

        /// <summary>
        /// Parses a buffer into a copy of this layout and leaves this maker unchanged; the copy is
        /// returned even when the checks fail, with Parsed set to false.
        /// </summary>
        public FrameMaker TryParse(byte[] bytes)
        {
            FrameMaker frameMakerTmp = Clone();
            // Loop.Parse divides by the iteration width, so sizes must be computed on the copy
            // before any unit parses.
            frameMakerTmp.CalcBytes();
            bool pass = true;
            uint? length = null;
            // Only the first Length feature is read. Its stored number minus MatchValue becomes
            // the declared frame length, which moves where negative End positions are read; if the
            // field does not fit in the buffer, the declared length stays null and the buffer size
            // is used.
            FrameFeature lengthFeature = frameMakerTmp.Features.Where(x => x.Feature == FeatureEnum.Length).FirstOrDefault();
            if (lengthFeature != null)
            {
                if (Math.Abs(lengthFeature.Position) < bytes.Length &&
                    !(Math.Abs(lengthFeature.Position) + lengthFeature.Length > bytes.Length))
                {
                    List<byte> lengthBytes = new List<byte>();
                    //positive postion
                    if (lengthFeature.Position >= 0)
                    {
                        for (int i = 0; i < lengthFeature.Length; i++) lengthBytes.Add(bytes[lengthFeature.Position + i]);
                    }
                    //negative postion
                    else
                    {
                        for (int i = 0; i < lengthFeature.Length; i++) lengthBytes.Add(bytes[bytes.Length + lengthFeature.Position + i]);
                    }
                    // The field value minus MatchValue is taken as the frame length.
                    length = (uint)((EndianMode == EndianModeEnum.BigEndian ?
                        lengthBytes.ToUInt(CommuHelper.EndianMode.BigEndian).Value :
                        lengthBytes.ToUInt(CommuHelper.EndianMode.SmallEndian).Value) - lengthFeature.MatchValue);
                }
            }
            // Head and End features are compared with the buffer; a feature that does not fit is
            // skipped rather than counted as a mismatch, and other feature types are not checked
            // here.
            frameMakerTmp.Features.Foreach(feature =>
            {
                try
                {
                    if (feature.Feature == FeatureEnum.Head)
                    {
                        if (Math.Abs(feature.Position) >= bytes.Length ||
                            (Math.Abs(feature.Position) + feature.Length > bytes.Length))
                            return false;
                        uint matchValue = (uint)feature.MatchValue;
                        List<byte> tryCopyBytes = new List<byte>();
                        //positive postion
                        if (feature.Position >= 0)
                        {
                            for (int i = 0; i < feature.Length; i++) tryCopyBytes.Add(bytes[feature.Position + i]);
                        }
                        //negative postion
                        else
                        {
                            for (int i = 0; i < feature.Length; i++) tryCopyBytes.Add(bytes[bytes.Length + feature.Position + i]);
                        }
                        // The field bytes are read as an unsigned number in the maker's byte order
                        // and compared with MatchValue.
                        uint feactValue = EndianMode == EndianModeEnum.BigEndian ?
                            tryCopyBytes.ToUInt(CommuHelper.EndianMode.BigEndian).Value :
                            tryCopyBytes.ToUInt(CommuHelper.EndianMode.SmallEndian).Value;
                        if (feactValue != matchValue)
                            pass = false;
                    }
                    else if (feature.Feature == FeatureEnum.End)
                    {
                        // With a declared length, a negative End position is measured from that
                        // length rather than from the buffer end: declared length 67 in a 70-byte
                        // buffer puts End -3 at index 64.
                        uint byteLength = length == null ? (uint)bytes.Length : length.Value;
                        if (Math.Abs(feature.Position) >= byteLength ||
                            (Math.Abs(feature.Position) + feature.Length > byteLength))
                            return false;
                        uint matchValue = (uint)feature.MatchValue;
                        List<byte> tryCopyBytes = new List<byte>();
                        //positive postion
                        if (feature.Position >= 0)
                        {
                            for (int i = 0; i < feature.Length; i++) tryCopyBytes.Add(bytes[feature.Position + i]);
                        }
                        //negative postion
                        else
                        {
                            for (int i = 0; i < feature.Length; i++) tryCopyBytes.Add(bytes[byteLength + feature.Position + i]);
                        }
                        uint feactValue = EndianMode == EndianModeEnum.BigEndian ?
                            tryCopyBytes.ToUInt(CommuHelper.EndianMode.BigEndian).Value :
                            tryCopyBytes.ToUInt(CommuHelper.EndianMode.SmallEndian).Value;
                        if (feactValue != matchValue)
                            pass = false;
                    }
                }
                catch
                {
                    // An exception fails the frame only for End features; a Head feature that
                    // throws is passed over.
                    if (feature.Feature == FeatureEnum.End) pass = false;
                }
                // The lambda returns true once any check has failed and false otherwise.
                if (!pass) return true;
                return false;
            });
            // On failure the units are left unparsed, so they still hold the state they had after
            // cloning.
            if (!pass)
            {
                frameMakerTmp.Parsed = false;
                return frameMakerTmp;
            }
            // Parsing works on a list copy because units remove the bytes they consume, and the
            // caller's array is left intact.
            List<byte> parseBytes = bytes.ToList();
            frameMakerTmp.Units.Foreach(unit =>
            {
                if (unit.Type == UnitType.Byte)
                {
                    ByteUnit byteUnit = unit as ByteUnit;
                    byteUnit.Parse(parseBytes);
                }
                else if (unit.Type == UnitType.Loop)
                {
                    Loop loopUnit = unit as Loop;
                    loopUnit.Parse(parseBytes);
                }
                return false;
            });
            return frameMakerTmp;
        }

        /// <summary>
        /// Deep-copies features and units with the new maker as their parent; loop iterations and
        /// byte unit values are not carried over, and the copy is not registered globally.
        /// </summary>
        public FrameMaker Clone()
        {
            FrameMaker clone = new FrameMaker(Name, false, EndianMode);
            Features.Foreach(feature =>
            {
                clone.Features.Add(feature.Clone());
            });
            foreach (FrameUnit unit in Units)
            {
                FrameUnit clone_unit = unit.Clone(clone);
                clone_unit.Parent = clone;
                clone.Units.Add(clone_unit);
            }
            return clone;
        }

        /// <summary>
        /// Removes this maker from the global registry; nothing else is released.
        /// </summary>
        public void Dispose()
        {
            FrameMakerGlobal.Instance.FrameMakers.Remove(this);
        }
    }

    /// <summary>
    /// Process-wide registry of frame makers, created once by the static field initializer.
    /// </summary>
    public class FrameMakerGlobal
    {
        private static FrameMakerGlobal instance = new FrameMakerGlobal();
        public static FrameMakerGlobal Instance => instance;

        public Global.SafeList<FrameMaker> FrameMakers { get; set; } = new Global.SafeList<FrameMaker>();

        /// <summary>
        /// Returns the first registered maker with that name, or null if none matches.
        /// </summary>
        public FrameMaker GetFrameMaker(string name)
        {
            return FrameMakers.Where(x => x.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Runs a full round trip: 14 bytes of fixed fields, five 10-byte loop iterations and 3
        /// trailing bytes make a 67-byte frame, which is generated, parsed back, read and generated
        /// again.
        /// </summary>
        public void Test()
        {
            FrameMaker test = new FrameMaker("test");
            // Add<Loop> returns the loop, so the Add calls after it build the loop's template
            // until ExitLoop returns to the root.
            test.Add<ByteUnit>("head", 1)
                .Add<ByteUnit>("length", 2)
                .Add<ByteUnit>("cmd", 1)
                .Add<ByteUnit>("data", 2)
                .Add<ByteUnit>("agvStatus", 2)
                .Add<ByteUnit>("agvWarningIdx", 4)
                .Add<ByteUnit>("withCargo", 2)
                .Add<Loop>("loop")
                .Add<ByteUnit>("startMark", 4)
                .Add<ByteUnit>("endMark", 4)
                .Add<ByteUnit>("pathType", 1)
                .Add<ByteUnit>("speed", 1)
                .ExitLoop()
                .Add<ByteUnit>("end", 1)
                .Add<ByteUnit>("crc", 2);

            test["cmd"].Set(5);
            test["agvStatus"].Set(2);
            test["agvWarningIdx"].Set(127);
            for (int i = 0; i < 5; i++)
            {
                // Index grows the iteration list on demand, so the first call for each i clones
                // the template into a new iteration.
                test["loop"].Index(i)["startMark"].Set(123);
                test["loop"].Index(i)["endMark"].Set(456);
                test["loop"].Index(i)["pathType"].Set(0);
                test["loop"].Index(i)["speed"].Set(15);
            }
            // Head 0x55 at byte 0, end marker 0xAA three bytes before the end, and a two-byte
            // length at bytes 1 and 2 holding the frame size.
            test.AddFeature(FeatureEnum.Head, 0, 1, 0x55);
            test.AddFeature(FeatureEnum.End, -3, 1, 0xAA);
            test.AddFeature(FeatureEnum.Length, 1, 2, 0);

            byte[] bytes = test.Generate();
            FrameMaker parsed = test.TryParse(bytes);
            // After parsing, startMark of the first iteration holds 123 as an unsigned value,
            // converted here to int.
            int startMark = parsed["loop"].Index(0)["startMark"].Get<int>();
            byte[] regenerated = parsed.Generate();
        }
    }

    public static class FrameMakerHelper
    {
        /// <summary>
        /// Steps out of a loop to its parent container; any other container is returned unchanged,
        /// so calling it at the root has no effect.
        /// </summary>
        public static IUnitContainer ExitLoop(this IUnitContainer container)
        {
            if(container is Loop)
            {
                return (container as Loop).Parent;
            }
            return container;
        }

        /// <summary>
        /// Follows Parent links through bit, byte and loop units until it reaches a FrameMaker; a
        /// chain that ends in null gives null.
        /// </summary>
        public static FrameMaker GetRoot(this IUnitContainer container)
        {
            IUnitContainer parent = container;
            while(true)
            {
                if (parent == null) break;
                if (parent is FrameMaker) break;
                if (parent is BitUnit) parent = (parent as BitUnit).Parent;
                else if (parent is ByteUnit) parent = (parent as ByteUnit).Parent;
                else if (parent is Loop) parent = (parent as Loop).Parent;
            }
            return parent as FrameMaker;
        }

        /// <summary>
        /// Returns iteration idx of a loop, cloning the template as many times as needed to reach
        /// it: with two iterations, Index(4) adds three. Units that are not loops give null.
        /// </summary>
        public static Loop Index(this FrameUnit unit, int idx)
        {
            if(unit is Loop)
            {
                Loop loop = unit as Loop;
                if (idx >= loop.Loops.Count)
                {
                    int diff = idx + 1 - loop.Loops.Count;
                    for (int i = 0; i < diff; i++)
                    {
                        loop.Loops.Add(loop.Clone(loop) as Loop);
                    }
                }
                return loop.Loops[idx];
            }
            return null;
        }

        /// <summary>
        /// Adds a unit of type T to the container and returns the container so calls can be
        /// chained, or the new loop when T is Loop. Inputs it cannot use (a missing or non-integer
        /// first parameter, or an unsupported type) add nothing and raise no error.
        /// </summary>
        public static IUnitContainer Add<T>(this IUnitContainer container, string name, params object[] param)
        {
            // A bit unit is attached to the last unit in the container, and only when that unit is
            // a ByteUnit; otherwise the call does nothing.
            if(typeof(T) == typeof(BitUnit))
            {
                if (container.Units.LastOrDefault() != null && (
                   container.Units.LastOrDefault() as ByteUnit) != null)
                {
                    ByteUnit byteUnit = container.Units.LastOrDefault() as ByteUnit;
                    if (param.Length >= 1 && param[0].IsInteger())
                    {
                        BitUnit bit = new BitUnit(name, container, (int)param[0], param.Length > 1 ? param[1] : null);
                        byteUnit.Units.Add(bit);
                    }
                }
            }
            else if(typeof(T) == typeof(ByteUnit))
            {
                if(param.Length >= 1 && param[0].IsInteger())
                {
                    // The first parameter is the byte count and an optional second one is the
                    // default value.
                    ByteUnit byteUnit = new ByteUnit(name, container, (int)param[0], param.Length > 1 ? param[1] : null);
                    container.Units.Add(byteUnit);
                }
            }
            else if(typeof(T) == typeof(Loop))
            {
                Loop loop = new Loop(name, container);
                container.Units.Add(loop);
                return loop;
            }
            return container;
        }
    }
}
