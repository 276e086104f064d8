/*
 * Keeps a sequence of elements split into ordered packets, each a Buffer<T> with its own time
 * stamp and tag, and lets callers treat them as one flat IList<T> whose indexes run across packet
 * boundaries. Producers append whole packets through BuffersAdd, which drops the oldest elements
 * from the front whenever the total exceeds MaxCapical. Consumers can read with GetData, the
 * indexer or ToList, or drain from the front with SkipAndTake and SkipAndTakeBuffer, which raise
 * BufferEventTrigger after removing. Most BufferList members take one shared lock object, and
 * because C# locks are reentrant, methods such as BuffersAdd can call Length and RemoveRange while
 * already holding it. Each Buffer<T> guards its own inner list with a separate lock.
 */
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Commu;

public class BufferList<T> : IList<T>
{
    /// <summary>
    /// Event payload for BufferEventTrigger subscribers; it carries the whole list rather than the
    /// removed data, so a handler sees only what remains.
    /// </summary>
    public class BufferEventArgs<T1>
    {
        public BufferList<T1> Buffers { get; set; }

        public BufferEventArgs(BufferList<T1> buffers)
        {
            if (buffers == null)
            {
                throw new ArgumentNullException();
            }

            Buffers = buffers;
        }
    }

    public delegate void BufferEvent(object sender, BufferEventArgs<T> e);

    /// <summary>
    /// Raised only by SkipAndTake and SkipAndTakeBuffer, after their removal and while the lock is
    /// still held; a handler on the same thread can call back into the list, but other threads
    /// block until it returns.
    /// </summary>
    public event BufferEvent BufferEventTrigger;

    /// <summary>
    /// Packets in arrival order, oldest at index 0; the flat index space is their concatenation.
    /// Example: packets of 3 and 4 elements give flat indexes 0–2 and 3–6.
    /// </summary>
    public List<Buffer<T>> Buffers { get; set; } = new List<Buffer<T>>();
    private readonly object lockBuffers = new object();
    public int MergeTimespanMilliseconds { get; set; } = 5;

    /// <summary>
    /// 最大容量
    /// </summary>
    public int MaxCapical { get; set; } = 1024 * 100;

    /// <summary>
    /// 添加Buffer
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="time"></param>
    public void BuffersAdd(T[] bytes, DateTime time)
    {
        // Null or empty input adds nothing, so no empty packet enters through this overload.
        if (bytes == null || bytes.Length == 0)
            return;
        // The packet is built before taking the lock, so only the list update and trimming are
        // serialized.
        var buffer = new Buffer<T>();
        buffer.AddRange(bytes);
        buffer.Time = time;
        lock (lockBuffers)
        {
            if (!Buffers.Contains(buffer))
                Buffers.Add(buffer);

            // Example: with MaxCapical 102400 and Length 102410, RemoveRange(0, 10) removes the 10
            // oldest elements, possibly spanning several packets, and drops any packet it empties.
            if (Length > MaxCapical)
            {
                RemoveRange(0, Length - MaxCapical);
            }
        }
    }

    /// <summary>
    /// 添加Buffer
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="time"></param>
    public void BuffersAdd(List<T> bytes, DateTime time)
    {
        if (bytes == null || bytes.Count == 0)
            return;
        lock (lockBuffers)
        {
            // Unlike the array overload, this one builds the packet inside the lock.
            var buffer = new Buffer<T>();
            buffer.AddRange(bytes);
            buffer.Time = time;
            if (!Buffers.Contains(buffer))
                Buffers.Add(buffer);

            if (Length > MaxCapical)
            {
                RemoveRange(0, Length - MaxCapical);
            }
        }
    }

    /// <summary>
    /// 添加不要时间的Buffer
    /// </summary>
    /// <param name="buffer"></param>
    public void BuffersAdd(Buffer<T> buffer)
    {
        lock (lockBuffers)
        {
            // Contains compares by reference, since Buffer<T> does not override Equals, so adding
            // the same packet object twice keeps one entry while a packet with equal contents is
            // still added.
            if (!Buffers.Contains(buffer))
                Buffers.Add(buffer);
            if (Length > MaxCapical)
            {
                RemoveRange(0, Length - MaxCapical);
            }
        }
    }

    public void Insert(int index, T item)
    {
        lock (lockBuffers)
        {
            int startPosition = 0;
            int endPosition = 0;
            foreach (var data in Buffers)
            {
                startPosition = endPosition;
                endPosition += data.Count;
                // Only an index inside an existing element's range matches, so an index equal to
                // Length or out of range inserts nothing; otherwise the item goes into the packet
                // holding the current element at that index, ahead of it.
                if (index < endPosition && index >= startPosition)
                {
                    var removeIndex = index - startPosition;
                    data.Insert(removeIndex, item);
                }
            }

            // An insert can push the total one over MaxCapical, in which case the oldest element
            // is dropped.
            if (Length > MaxCapical)
            {
                RemoveRange(0, Length - MaxCapical);
            }
        }
    }

    /// <summary>
    /// 移除Buffer
    /// </summary>
    /// <param name="buffer"></param>
    public void BuffersRemove(Buffer<T> buffer)
    {
        lock (lockBuffers)
        {
            // Reference comparison again; the packet object is removed whole.
            if (Buffers.Contains(buffer))
                Buffers.Remove(buffer);
        }
    }

    /// <summary>
    /// Buffer包数量
    /// </summary>
    public int PacketCount
    {
        get
        {
            // Packet count, not element count; Count and Length give elements.
            lock (lockBuffers)
                return Buffers.Count;
        }
    }

    /// <summary>
    /// Buffer长度
    /// </summary>
    public int Length
    {
        get
        {
            lock (lockBuffers)
            {
                // Sums packet sizes on every call, so the cost grows with the number of packets.
                return Buffers.Sum(x => x.Count);
            }
        }
    }

    /// <summary>
    /// Buffer长度
    /// </summary>
    public int Count => Length;

    public bool IsReadOnly => false;

    /// <summary>
    /// 转数组
    /// </summary>
    /// <returns></returns>
    public T[] ToArray()
    {
        return ToList().ToArray();
    }

    /// <summary>
    /// 转List
    /// </summary>
    /// <returns></returns>
    public List<T> ToList()
    {
        lock (lockBuffers)
        {
            var list = new List<T>();
            // Concatenates packets in list order, giving the flat sequence that indexes refer to;
            // the new list stays usable after the lock is released.
            foreach (var item in Buffers)
            {
                list.AddRange(item);
            }

            return list;
        }
    }

    /// <summary>
    /// 提取并移除一包数据
    /// </summary>
    /// <returns></returns>
    public T[] SkipAndTakeOneBuffer()
    {
        // Removes the oldest packet whole regardless of its size; on an empty list it returns an
        // empty array and still raises the event.
        return SkipAndTakeBuffer(1);
    }

    /// <summary>
    /// 提取并移除多包数据
    /// </summary>
    /// <returns></returns>
    public T[] SkipAndTakeBuffer(int count)
    {
        lock (lockBuffers)
        {
            // The count is clamped to the number of packets. Example: with 3 packets and count 5,
            // all 3 are taken and removed.
            var buffers = Buffers.Take(count > Buffers.Count ? Buffers.Count : count).ToList();
            Buffers.RemoveRange(0, count > Buffers.Count ? Buffers.Count : count);
            BufferEventTrigger?.Invoke(this, new BufferEventArgs<T>(this));
            // Time and Tag of the taken packets are not returned; only their elements, oldest
            // first.
            return buffers.SelectMany(x => x.List).ToArray();
        }
    }

    /// <summary>
    /// 提取并移除一定数量的数据
    /// </summary>
    /// <param name="count">移除的字节数</param>
    /// <returns></returns>
    public T[] SkipAndTake(int count)
    {
        // Checked before locking; an empty list returns an empty array without raising the event.
        if (Buffers == null || Buffers.Count == 0)
            return new List<T>().ToArray();
        lock (lockBuffers)
        {
            var list = new List<T>();
            int takeCount = count;
            // Iterates a snapshot because BuffersRemove below changes Buffers during the loop,
            // which would break a foreach over the live list.
            var bufferList = Buffers.ToList();
            foreach (var buffer in bufferList)
            {
                if (takeCount == 0)
                {
                    break;
                }
                else
                {
                    // Example: packets of 3 and 4 elements with count 5; the first is taken whole
                    // and removed, leaving takeCount 2, then the second packet's first two
                    // elements are taken and it keeps 2 elements and its Time.
                    if (takeCount >= buffer.Count)
                    {
                        list.AddRange(buffer);
                        takeCount -= buffer.Count;
                        BuffersRemove(buffer);
                    }
                    else
                    {
                        // tempList is a copy, so removals on the live packet do not shift what is
                        // read here; each Remove drops the first equal element, which by then is
                        // the packet's front element since earlier ones are gone.
                        var tempList = buffer.List.ToList();
                        for (int i = 0; i < takeCount; i++)
                        {
                            buffer.Remove(tempList[i]);
                            list.Add(tempList[i]);
                        }

                        takeCount = 0;
                        break;
                    }
                }
            }

            // A count larger than Length returns every element and empties the list.
            BufferEventTrigger?.Invoke(this, new BufferEventArgs<T>(this));
            return list.ToArray();
        }
    }

    public int IndexOf(T item)
    {
        lock (lockBuffers)
        {
            int startPosition = 0;
            foreach (var buffer in Buffers)
            {
                // The flat index is the packet's offset plus the index inside it; the first match
                // in flat order wins.
                var index = buffer.IndexOf(item);
                if (index != -1)
                {
                    return startPosition + index;
                }

                startPosition += buffer.Count;
            }
        }

        return -1;
    }

    public void RemoveAt(int index)
    {
        lock (lockBuffers)
        {
            int startPosition = 0;
            int endPosition = 0;
            foreach (var data in Buffers)
            {
                startPosition = endPosition;
                endPosition += data.Count;
                // Removes one element from the owning packet; a packet emptied this way stays in
                // Buffers, unlike in RemoveRange, and an out-of-range index removes nothing.
                if (index < endPosition && index >= startPosition)
                {
                    var removeIndex = index - startPosition;
                    data.RemoveAt(removeIndex);
                }
            }
        }
    }

    public void RemoveRange(int index, int count)
    {
        lock (lockBuffers)
        {
            int startPosition = 0;
            int endPosition = 0;
            bool isIndex = false;
            int wait = count;
            // Snapshot, because BuffersRemove below changes Buffers while this loop runs.
            var list = Buffers.ToList();
            foreach (var data in list)
            {
                startPosition = endPosition;
                // Offsets are taken before removing, so they describe the list as it stood on
                // entry.
                endPosition += data.Count;
                if (wait == 0)
                    break;

                // The packet holding index loses elements from there up to the lesser of wait and
                // its remaining count, then isIndex makes later packets lose from their front.
                // Example: packets 4,4,4 with RemoveRange(2,5) become 2,1,4.
                if (!isIndex && index < endPosition && index >= startPosition)
                {
                    int removeIndex = index - startPosition;
                    int temp = wait <= (data.Count - removeIndex) ? wait : (data.Count - removeIndex);
                    data.RemoveRange(removeIndex, temp);
                    wait -= temp;
                    isIndex = true;
                }
                else if (isIndex)
                {
                    int temp = wait <= data.Count ? wait : data.Count;
                    data.RemoveRange(0, temp);
                    wait -= temp;
                }

                // Emptied packets leave Buffers, as do packets that were already empty and visited
                // before wait reached zero.
                if (data.Count == 0)
                    BuffersRemove(data);
            }
        }
    }

    /// <summary>
    /// 增加一个元素
    /// </summary>
    /// <param name="item"></param>
    public void Add(T item)
    {
        // With no packets the item is dropped; otherwise it joins the newest packet, and this path
        // does not trim to MaxCapical.
        if (Buffers == null || Buffers.Count == 0) return;
        lock (lockBuffers)
        {
            Buffers[Buffers.Count - 1].Add(item);
        }
    }

    public void Clear()
    {
        lock (lockBuffers)
        {
            Buffers.Clear();
        }
    }

    public bool Contains(T item)
    {
        lock (lockBuffers)
        {
            foreach (var buffer in Buffers)
            {
                if (buffer.Contains(item))
                    return true;
            }
        }

        return false;
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        lock (lockBuffers)
        {
            int startPosition = 0;
            int endPosition = 0;
            var list = new List<T>();
            bool isIndex = false;
            foreach (var buffer in Buffers)
            {
                startPosition = endPosition;
                endPosition += buffer.Count;
                // This branch runs before the match test, so the packet where the start is found
                // is added only once, by the loop below, and each later packet is added whole.
                if (isIndex)
                {
                    list.AddRange(buffer);
                }

                // arrayIndex is a start position in the flat sequence, not in array; elements from
                // there to the end are gathered and written to array from its index 0.
                if (arrayIndex >= startPosition && arrayIndex < endPosition && !isIndex)
                {
                    isIndex = true;
                    int startIndex = arrayIndex - startPosition;
                    for (int i = startIndex; i < buffer.Count; i++)
                    {
                        list.Add(buffer[i]);
                    }
                }
            }


            // If array is null or too short, the exception is caught and the method returns
            // without throwing; an arrayIndex outside the flat range leaves list empty.
            try
            {
                list.CopyTo(array);
            }
            catch (Exception)
            {
            }
        }
    }

    public bool Remove(T item)
    {
        lock (lockBuffers)
        {
            foreach (var buffer in Buffers)
            {
                // Removes the first equal element in flat order; its packet stays even if emptied.
                if (buffer.Remove(item))
                    return true;
            }
        }

        return false;
    }

    public IEnumerator<T> GetEnumerator()
    {
        // Enumerates a snapshot taken under the lock, so the list can change during enumeration
        // without affecting it.
        var list = ToList();
        return list.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// 获取一定数量的数据
    /// </summary>
    /// <param name="count">字节数</param>
    /// <returns></returns>
    public T[] GetData(int count)
    {
        // Reads without removing, unlike SkipAndTake; non-positive counts give an empty array.
        if (!(count > 0))
            return new T[0];

        var list = new List<T>();
        lock (lockBuffers)
        {
            // Example: packets of 3 and 4, count 5; the first is taken whole, leaving tempWait 2,
            // then two elements come from the second; count 10 is clamped to 7 and returns all.
            var tempCount = count > Length ? Length : count;

            int tempWait = tempCount;
            foreach (var buffer in Buffers)
            {
                if (tempWait == 0)
                {
                    break;
                }
                else
                {
                    if (buffer.Count > tempWait)
                    {
                        list.AddRange(buffer.Take(tempWait));
                        tempWait = 0;
                    }
                    else
                    {
                        list.AddRange(buffer);
                        tempWait -= buffer.Count;
                    }
                }
            }
        }

        return list.ToArray();
    }

    public T this[int index]
    {
        get
        {
            lock (lockBuffers)
            {
                int startPosition = 0;
                int endPosition = 0;
                foreach (var data in Buffers)
                {
                    startPosition = endPosition;
                    endPosition += data.Count;
                    if (index < endPosition && index >= startPosition)
                    {
                        var removeIndex = index - startPosition;
                        return data[removeIndex];
                    }
                }
            }

            // Out-of-range indexes return default(T) rather than throwing.
            return default;
        }
        set
        {
            lock (lockBuffers)
            {
                int startPosition = 0;
                int endPosition = 0;
                foreach (var data in Buffers)
                {
                    startPosition = endPosition;
                    endPosition += data.Count;
                    // Out-of-range writes are ignored.
                    if (index < endPosition && index >= startPosition)
                    {
                        var removeIndex = index - startPosition;
                        data[removeIndex] = value;
                    }
                }
            }
        }
    }
}

/// <summary>
/// 字节集合
/// </summary>
public class Buffer<T> : IList<T>
{
    private readonly object lockList = new object();
    /// <summary>
    /// Backing storage, exposed as a public field; BufferList reads it directly when flattening
    /// taken packets and when copying a partly taken one.
    /// </summary>
    public List<T> List = new List<T>();

    /// <summary>
    /// 索引
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public int IndexOf(T item)
    {
        lock (lockList)
        {
            return List.IndexOf(item);
        }
    }

    /// <summary>
    /// 插入
    /// </summary>
    /// <param name="index"></param>
    /// <param name="item"></param>
    public void Insert(int index, T item)
    {
        lock (lockList)
        {
            List.Insert(index, item);
        }
    }

    /// <summary>
    /// 移除
    /// </summary>
    /// <param name="index"></param>
    public void RemoveAt(int index)
    {
        lock (lockList)
        {
            List.RemoveAt(index);
        }
    }

    /// <summary>
    /// 移除一定数量的数据
    /// </summary>
    /// <param name="index"></param>
    /// <param name="count"></param>
    public void RemoveRange(int index, int count)
    {
        // Checked before locking; a negative index, non-positive count or index at or past the end
        // does nothing, and count is clamped. Example: 5 elements with RemoveRange(3, 10) removes
        // 2.
        if (!(index >= 0 && count > 0) || !(index < List.Count))
            return;
        lock (lockList)
        {
            var number = List.Count - index >= count ? count : (List.Count - index);
            List.RemoveRange(index, number);
        }
    }

    /// <summary>
    /// 增加一字节
    /// </summary>
    /// <param name="item"></param>
    public void Add(T item)
    {
        lock (lockList)
        {
            List.Add(item);
        }
    }

    /// <summary>
    /// 清空
    /// </summary>
    public void Clear()
    {
        lock (lockList)
        {
            List.Clear();
        }
    }

    public bool Contains(T item)
    {
        lock (lockList)
        {
            return List.Contains(item);
        }
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        lock (lockList)
        {
            List.CopyTo(array, arrayIndex);
        }
    }

    public bool Remove(T item)
    {
        lock (lockList)
        {
            return List.Remove(item);
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        lock (lockList)
        {
            // The lock covers only creating the enumerator; iteration runs on the live list, so
            // changing it meanwhile makes the List enumerator throw InvalidOperationException.
            return (IEnumerator<T>)List.GetEnumerator();
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// 行数量
    /// </summary>
    public int Count => List.Count;

    public bool IsReadOnly => false;

    public T this[int index]
    {
        get
        {
            lock (lockList)
            {
                // Out-of-range reads return default(T), matching BufferList's indexer.
                if (index < 0 || index >= List.Count)
                {
                    return default;
                }

                return List[index];
            }
        }
        set
        {
            lock (lockList)
            {
                // Out-of-range writes are ignored.
                if (index < 0 || index >= List.Count)
                    return;
                List[index] = value;
            }
        }
    }

    /// <summary>
    /// 时间
    /// </summary>
    public DateTime Time { get; set; } = new DateTime(0);

    /// <summary>
    /// Tag
    /// </summary>
    public object Tag { get; set; } = null;
}
