/*
 * Describes one field of a received frame by its start index and byte width. It reads that field
 * from an ArrayBuffer as a big-endian number, or tests the field's first byte against an expected
 * value. Int32.MinValue (Nomeaning) marks an unset Idx or Compare; when Idx is unset, the caller's
 * curIdx gives the start. Indexes count from the buffer's current read position.
 */
using BradeZo.Model.Commu.Stream;
using BradeZo.Modules;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace BradeZo.Model.Commu.Protocol
{
    public class Feature
    {
        public static int Nomeaning = Int32.MinValue;
        public int Idx { set; get; }
        public int Width { set; get; }
        public int Compare { set; get; } = Nomeaning;

        public Feature(int idx, int width)
        {
            Idx = idx;
            Width = width;
        }

        /// <summary>
        /// The conversion is chosen from T. Only nullable byte, short, ushort, int and uint are
        /// matched, and the signed forms reinterpret the unsigned bits (0xFFFE read as short? gives
        /// -2). Any other T, including non-nullable int, yields default(T).
        /// </summary>
        public T GetValue<T>(ArrayBuffer<byte> buffer, int curIdx = Int32.MinValue)
        {
            if (Idx == Nomeaning && curIdx == Nomeaning)
                return default(T);

            // An explicit Idx takes precedence over curIdx; for example, Idx 3 reads from index 3
            // whatever curIdx is.
            int startIdx = Idx == Nomeaning ? curIdx : Idx;
            if (startIdx < 0 || startIdx >= buffer.Count)
                return default(T);

            // Near the end of the buffer, Take returns fewer than Width bytes.
            var bytes = buffer.Skip(startIdx).Take(Width).ToArray();
            if (typeof(T) == typeof(byte?) || typeof(T) == typeof(byte?))
                return (T)(object)CommuHelper.ToByte(bytes, CommuHelper.EndianMode.BigEndian);
            else if (typeof(T) == typeof(short?) || typeof(T) == typeof(ushort?))
                return typeof(T) == typeof(short?) ? (T)(object)unchecked((short)CommuHelper.ToUShort(bytes, CommuHelper.EndianMode.BigEndian)) : (T)(object)CommuHelper.ToUShort(bytes, CommuHelper.EndianMode.BigEndian);
            else if (typeof(T) == typeof(int?) || typeof(T) == typeof(uint?))
                return typeof(T) == typeof(int?) ? (T)(object)unchecked((int)CommuHelper.ToUInt(bytes, CommuHelper.EndianMode.BigEndian)) : (T)(object)CommuHelper.ToUInt(bytes, CommuHelper.EndianMode.BigEndian);
            else
                return default(T);

        }

        public object GetValue(ArrayBuffer<byte> buffer, int curIdx = Int32.MinValue)
        {
            if (Idx == Nomeaning && curIdx == Nomeaning)
                return null;

            int startIdx = Idx == Nomeaning ? curIdx : Idx;
            if (startIdx < 0 || startIdx >= buffer.Count)
                return null;

            var bytes = buffer.Skip(startIdx).Take(Width).ToArray();


            // The boxed type depends on Width alone: 1 gives byte, 2 gives ushort and 4 gives
            // uint. Any other width gives null.
            if (Width == 1)
                return CommuHelper.ToByte(bytes, CommuHelper.EndianMode.BigEndian);
            else if (Width == 2)
                return CommuHelper.ToUShort(bytes, CommuHelper.EndianMode.BigEndian);
            else if (Width == 4)
                return CommuHelper.ToUInt(bytes, CommuHelper.EndianMode.BigEndian);
            else
                return null;
            
        }

        public Feature(int idx, int width, int compare)
        {
            Idx = idx;
            Width = width;
            Compare = compare;
        }

        /// <summary>
        /// Only the single byte at the start index is compared, whatever Width is, so a Compare
        /// outside 0–255 never matches. For example, Compare 0x7E is true when that byte is 0x7E.
        /// </summary>
        public bool IsEqual(ArrayBuffer<byte> buffer, int curIdx = Int32.MinValue)
        {
            if (Idx == Nomeaning && curIdx == Nomeaning)
                return false;

            if(Compare == Nomeaning)
                return false;

            int startIdx = Idx == Nomeaning ? curIdx : Idx;
            if (startIdx < 0 || startIdx >= buffer.Count)
                return false;

            var bytes = buffer[startIdx];
            if (Compare != Nomeaning)
                return Compare == bytes;
            else
                return false;
        }
    }
}
