/*
 * Defines a buffer base class whose append, consume and clear operations do nothing by default,
 * plus a string variant that inherits that behaviour unchanged. It also defines a fixed-size
 * circular buffer that implements those operations. The circular buffer writes at Wptr, reads from
 * Rptr and keeps the stored count in Length, wrapping both pointers at Size; Append adds at the
 * write end and Move discards from the read end. Every access locks lockDatas, and indexing and
 * enumeration count from the oldest unread element.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BradeZo.Model.Commu.Stream
{
    /// <summary>
    /// 缓存
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SBuffer<T>
    {   
        /// <summary>
        /// Returns the number of elements stored; the base class stores none.
        /// </summary>
        public virtual int Append(T[] data, int length)
        {
            return 0;
        }

        public virtual int Move(int cnt)
        {
            return 0;
        }

        public virtual void Clear()
        {
        }



    }

    public class StringBuffer<T> : SBuffer<T>
    {
    }

    public class ArrayBuffer<T> : SBuffer<T>, IEnumerable<T>
    {
        public int Size { set; get; } = 1024 * 1024;

        private readonly object lockDatas = new object();

        internal int Wptr { set; get; } = 0;

        internal int Rptr { set; get; } = 0;

        internal int Length { set; get; } = 0;

        /// <summary>
        /// Set when an append fills or is cut short by the remaining space. Move clears it once any
        /// space is free.
        /// </summary>
        public bool Full { set; get; } = false;
        public ArrayBuffer(int size = 1024 * 1024)
        {
            Size = size;
            Datas = new T[Size];
        }

        /// <summary>
        /// The lock is held across yields until enumeration ends. Append, Move or Clear on other
        /// threads wait for the whole loop to finish.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            lock(lockDatas)
            {
                for (int i = 0; i < Length; i++)
                {
                    if (i + Rptr < Size)
                        yield return Datas[i + Rptr];
                    else
                        yield return Datas[i + Rptr - Size];
                }
            }


        }

        public T this[int idx]
        {
            get
            {
                lock (lockDatas)
                {
                    if (idx < 0 || idx >= Length)
                        return default(T);

                    // Maps the logical index to a slot past the read pointer, wrapping at Size:
                    // with Size 8 and Rptr 6, index 3 reads slot 1. An out-of-range index gives
                    // default(T) rather than throwing.
                    if (idx + Rptr < Size)
                        return Datas[idx + Rptr];
                    else
                        return Datas[idx + Rptr - Size];
                }
            }
        }

        public int Count => Length;

        /// <summary>
        /// Fill fraction; for example, Length 256 of Size 1024 gives 0.25.
        /// </summary>
        public double Ratio => Length / (double)Size;

        public bool Empty => Length == 0;

        private T[] Datas { set; get; }

        /// <summary>
        /// 首先检测是否出现溢出，如果溢出就直接返回0;
        /// 1、接着可以保存的数据 = Rptr - Wptr，所以可以直接计算可保存的量；
        /// 2、然后看加上Wptr是否超出BufferSize，如果没超出就直接拷贝以后修改保存增量，如果超出就先在前面拷贝，然后计算新的起点，计算剩余的量，
        /// 接着在后部分拷贝，修改状态，最后修改保存增量；
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        public override int Append(T[] data, int length)
        {
            return Add(data, length);
        }

        internal int Add(T[] data, int length)
        {
            lock (lockDatas)
            {
                // Input beyond the free space is dropped, and the number actually stored is
                // returned. For example, with Size 8 and Length 5, appending 5 stores 3, returns 3
                // and sets Full.
                int cap = Size - Length;
                if (length >= cap)
                    Full = true;
                length = length <= cap ? length : cap;

                if (length == 0)
                {
                    Full = true;
                    return 0;
                }

                // Wrapping write: with Size 8, Wptr 6 and length 3, two elements go to slots 6–7
                // and one to slot 0, leaving Wptr at 1. A write that exactly reaches the end also
                // takes this branch; it copies nothing in the second step and leaves Wptr at 0.
                if (Wptr + length >= Size)
                {
                    var remain = Size - Wptr;
                    System.Array.Copy(data, 0, Datas, Wptr, remain);
                    Wptr = 0;
                    System.Array.Copy(data, remain, Datas, 0, length - remain);
                    Wptr += (length - remain);
                    Length += length;
                }
                else
                {
                    System.Array.Copy(data, 0, Datas, Wptr, length);
                    Wptr += (length);
                    Length += length;
                }
                return length;
            }
        }

        /// <summary>
        /// 移动读出指针并判断是否溢出
        /// </summary>
        /// <param name="cnt"></param>
        /// <returns></returns>
        public override int Move(int cnt)
        {
            lock (lockDatas)
            {
                // A request larger than the stored count is cut down to Length. The return value
                // is the number of elements actually consumed.
                cnt = cnt <= Length ? cnt : Length;
                if (cnt == 0)
                    return 0;

                // Wrapping consume: with Size 8, Rptr 7 and cnt 3, remain is 1 and Rptr becomes 2.
                // Consumed elements are skipped, not cleared.
                if (Rptr + cnt >= Size)
                {
                    var remain = Size - Rptr;
                    Rptr = 0;
                    Rptr += (cnt - remain);
                    Length -= cnt;
                }
                else
                {
                    Rptr += (cnt);
                    Length -= cnt;
                }

                var cap = Size - Length;

                if (cap != 0)
                    Full = false;
                return cnt;
            }
        }

        public override void Clear()
        {
            lock (lockDatas)
            {
                // Zeroes the storage and resets both pointers, so the next write starts at slot 0.
                System.Array.Clear(Datas);
                Wptr = 0;
                Rptr = 0;
                Length = 0;
                Full = false;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
