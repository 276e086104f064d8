/*
 * Stores items in a growable array where null slots are holes, so items must be non-null
 * references. Add and AddRange fill the lowest holes. Remove, RemoveAt, RemoveRange and
 * RemoveRangeBy null out slots and leave compaction to Arrangement, which runs through a
 * DelayTask. Insert compacts right away so that its index is a position among live items. Writers
 * take one lock, which can be re-entered on the same thread, and update _realCount as they go.
 * Enumeration and most queries read the array with no lock. Each mutation raises
 * CollectionChanged; Add and Insert raise it while still holding the lock, the others after
 * releasing it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace DalmeTo
{

    /// <summary>
    /// 智能数组，线程安全、
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SmartArray<T> : IEnumerable<T>, ISerialize


    {
        /// <summary>
        /// Set only by the parent constructor or by outside code; nothing else in this class reads
        /// it.
        /// </summary>
        public object Parent { get; set; } = null;
        /// <summary>
        /// 集合变更
        /// </summary>
        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// The backing array may be longer than capacity after Capacity is lowered, and every slot
        /// loop stops at capacity, so slots past it are ignored.
        /// </summary>
        T[] origin = null;
        /// <summary>
        /// Removals schedule Arrangement through this task instead of compacting in place, so holes
        /// remain for a while after a removal.
        /// </summary>
        DelayTask delayTask = new DelayTask(50, false);//映射延时任务
        private readonly object _lock = new object();
        /// <summary>
        /// A newly built array starts with 32 slots, and Add and Insert double that number when
        /// they need more room.
        /// </summary>
        int capacity = 32;
        /// <summary>
        /// 当前数量
        /// </summary>
        int _realCount = 0;//实际数量
        public SmartArray(object parent)
        {
            Parent = parent;
            origin = new T[capacity];
        }

        public SmartArray()
        {
            origin = new T[capacity];
        }

        public SmartArray(int _capacity)
        {
            // Add and Insert grow the array by doubling, so the starting capacity must be positive
            // for growth to add room.
            capacity = _capacity;
            origin = new T[capacity];
        }

        /// <summary>
        /// 手动触发变化
        /// </summary>
        public void Notify()
        {
            // A Reset carries no items, so handlers must re-read the whole collection.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset, null));
        }

        /// <summary>
        /// 指定位置插入
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="item"></param>
        public void Insert(int idx, T item)
        {
            lock (_lock)
            {
                // Room is needed for one slot beyond the last item, because the shift writes to
                // Count+1; for example, capacity 32 with 31 items leaves Rest 1 and doubles to 64,
                // while 30 items leave Rest 2, so index 31 is still inside the array.
                if (Rest <= 1)
                {
                    ChangeCapacity(capacity * 2);//容量扩充
                }

                // Compacting first packs the items into slots 0 to Count-1, so idx counts live
                // items and slot Count is the free one the shift moves right.
                Arrangement();
                //右移一位为置空
                for (int i = Count; i >= idx; i--)
                {
                    origin[i + 1] = origin[i];
                }
                origin[idx] = item;
                _realCount++;
                // This event fires inside the lock, so a handler that waits on another thread
                // touching this array can stall that thread.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
        }
        public void RemoveAt(int _idx)
        {
            // The getter reads a raw slot, not the n-th live item; an empty slot ends the call
            // without an event.
            var item = this[_idx]; //根据主键索引获取
            if (item is null) return;
            lock (_lock)
            {
                // Every slot holding an equal item is cleared, not only the one at _idx, so
                // duplicates go together and _realCount drops once per copy.
                while (true)
                {
                    if (item is null)
                    {
                        break;
                    }

                    int idx = Array.IndexOf(origin, item);
                    if (idx != -1)
                    {
                        origin[idx] = default(T);
                        // The inner lock is the same one already held; Monitor lets the same
                        // thread re-enter it.
                        lock (_lock)
                        {
                            _realCount--;
                        }
                    }
                    else
                        break;
                }
            }
            // Compaction is deferred, and the event then fires outside the lock.
            DelayArrangement();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
        }
        /// <summary>
        /// 判断是否存在
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Contains(T obj)
        {
            // Scans the whole backing array without the lock, slots past capacity included, using
            // the default equality of T.
            return origin.Contains(obj);
        }

        /// <summary>
        /// 整理数组 清空空格占位
        /// </summary>
        public void Arrangement()
        {
            //原子操作
            lock (_lock)
            {
                // The new array has capacity slots, so it shrinks back to capacity any backing
                // array that a lowered Capacity left longer.
                T[] temp = new T[capacity];
                // Dropping null slots keeps the live items in their current order; for example,
                // slots [A, null, B] become [A, B] with a count of 2.
                var arr = origin.Where(x => x != null).ToArray();
                Array.Copy(arr, temp, arr.Length);
                origin = temp;
                _realCount = arr.Length;
            }

        }
        /// <summary>
        /// 执行延时整理任务
        /// </summary>
        internal void DelayArrangement()
        {
            // The delayed action compacts later, outside the caller's lock, so an Add before it
            // runs may fill a hole instead of the end.
            delayTask.Action(() =>
            {
                Arrangement();
            });
        }
        /// <summary>
        /// 
        /// 可容纳数量
        /// </summary>
        public int Capacity
        {
            get { return capacity; }
            // Raising Capacity above the array length reallocates; any other value only changes
            // how many slots the loops visit, and the array keeps its length.
            set { if (value > origin.Length) ChangeCapacity(value); else capacity = value; }
        }
        /// <summary>
        /// 实际数量
        /// </summary>
        public int Count
        {
            get { return _realCount; }
        }
        /// <summary>
        /// 实际数量
        /// </summary>
        public int RealCount
        {
            get { return _realCount; }
        }
        /// <summary>
        /// 当前可用
        /// </summary>
        public int Rest
        {
            // Rest counts the free slots inside capacity, holes included.
            get { return capacity - RealCount; }
        }
        /// <summary>
        /// 修改数组容量
        /// </summary>
        /// <param name="newCapacity"></param>
        public void ChangeCapacity(int newCapacity)
        {
            lock (_lock)
            {
                T[] array = new T[newCapacity];
                // The whole old array is copied, so newCapacity must be at least the current array
                // length.
                Array.Copy(origin, array, origin.Length);
                origin = array;
                capacity = newCapacity;
            }
        }
        /// <summary>
        /// 根据索引取值
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public T this[int idx]
        {
            get
            {
                // The get side takes a raw slot index, the same numbering IndexOf returns, and
                // returns null for a hole.
                return origin[idx];

            }
            set
            {
                // The set side counts only live items, so with slots [A, null, B], setting this[1]
                // replaces B; an index past the last item changes nothing, and no lock or event is
                // involved.
                int _idx = 0;
                for (int i = 0; i < capacity; i++)
                {
                    if (origin[i] != null)
                    {
                        if (_idx == idx)
                        {
                            origin[i] = value;
                            return;
                        }
                        _idx++;
                    }
                }

            }
        }
        /// <summary>
        /// 替换数据源
        /// </summary>
        /// <param name="list"></param>
        public void Replace(IEnumerable<T> list)
        {
            // The input is copied first, so a source that enumerates this same array is read
            // before Clear empties it.
            var items = list.ToList();
            lock (_lock)
            {
                // Clear and the Adds below run as separate steps, so another thread can see a
                // partly refilled array; handlers get a Reset and then one Add event per item.
                Clear();
            }
            foreach (var item in items)
            {
                Add(item);
            }
        }
        public int IndexOf(T item)
        {
            // Returns the raw slot position, or -1 when the item is missing, to match the indexer
            // getter.
            return Array.IndexOf(origin, item);
        }

        /// <summary>
        /// 判断是否存在符合条件的数据
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public bool WhereAny(Func<T, bool> predicate)
        {
            // The enumeration runs without a lock and sees each live item in slot order.
            return this.Where(predicate).Any();
        }
        public bool WhereAnyUL(Func<T, bool> predicate)
        {

            // This runs the same code as WhereAny.
            return this.Where(predicate).Any();

        }
        /// <summary>
        /// 查询复合条件的数据集合
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public List<T> WhereToList(Func<T, bool> predicate)
        {
            return this.Where(predicate).ToList();
        }
        /// <summary>
        /// 查询复合条件的数据
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public T WhereFirstOrDefault(Func<T, bool> predicate)
        {
            return this.Where(predicate).FirstOrDefault();
        }
        /// <summary>
        /// 查询复合条件的数据集合
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public List<TResult> SelectToList<TResult>(Func<T, TResult> predicate)
        {
            return this.Select(predicate).ToList();
        }
        /// <summary>
        /// 查询复合条件的数据集合(无线程锁)
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public List<TResult> SelectToListUL<TResult>(Func<T, TResult> predicate)
        {
            // This runs the same code as SelectToList; neither takes the lock.
            return this.Select(predicate).ToList();
        }

        /// <summary>
        /// 转List<T>(无线程锁)  
        ///
        /// </summary>
        /// <returns></returns>
        public IList<T> ToListUL()
        {
            return this.ToList();
        }

        /// <summary>
        /// 除开时间耗时
        /// 移除掉某些元素
        /// </summary>
        /// <param name="predicate">符合判断条件则移除</param>
        public void RemoveRangeBy(Func<T, bool> predicate)
        {
            // A null predicate returns at once and raises no event.
            if (predicate == null) return;
            var items = new List<T>();
            // Runs while holding _lock.
            lock (_lock)
            {
                for (int i = 0; i < capacity; i++)
                {
                    if (origin[i] != null)
                    {
                        // The predicate runs for each live item while the lock is held, so it must
                        // not wait on anything that needs this array.
                        if (predicate(origin[i]))
                        {
                            items.Add(origin[i]);
                            origin[i] = default(T);
                            _realCount--;
                        }
                    }
                }
            }
            DelayArrangement();
            // The event carries the list of removed items and fires even when that list is empty.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
        }
        /// <summary>
        /// 除开时间耗时
        /// 移除掉某些元素
        /// </summary>
        /// <param name="list"></param>
        public void RemoveRange(IEnumerable<T> list)
        {
            // The input is enumerated here by Count() and again by the loop below, so a lazy
            // sequence runs twice.
            if (list == null || (list != null && list.Count() == 0)) return;

            lock (_lock)
            {
                foreach (var item in list)
                {
                    if (item == null) continue;
                    // Only the first equal slot is cleared for each entry, unlike Remove; if A is
                    // stored twice, RemoveRange([A]) leaves one A while Remove(A) leaves none.
                    int idx = Array.IndexOf(origin, item);
                    if (idx != -1)
                    {
                        origin[idx] = default(T);
                        lock (_lock)
                        {
                            _realCount--;
                        }
                    }
                }
            }
            DelayArrangement();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list));
        }
        public void AddRange(IList<T> list)
        {
            if (list == null || (list != null && list.Count == 0)) return;
            lock (_lock)
            {
                // Growth adds twice the incoming count; for example, capacity 32 holding 30 items
                // with 5 incoming gives Rest 2, so the capacity becomes 42.
                if (list.Count >= Rest)
                {
                    ChangeCapacity(capacity + list.Count * 2);//容量扩充
                }
                int n = 0;
                // New items fill the lowest holes in order, so they can land between existing
                // items rather than after them.
                for (int i = 0; i < capacity; i++)
                {
                    if (origin[i] == null)
                    {
                        origin[i] = list[n];
                        _realCount++;
                        n++;
                        if (n >= list.Count)
                        {
                            break;
                        }
                    }
                }
            }
            // One Add event carries the whole list, raised after the lock is released.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list));
        }
        /// <summary>
        /// 执行单一参数规定操作
        /// </summary>
        /// <param name="action"></param>
        public void Foreach(Action<T> action)
        {
            // The action runs for each live item while enumeration reads the array without a lock.
            foreach (var item in this)
            {
                action(item);
            }
        }
        /// <summary>
        /// 执行单一参数规定操作
        /// bool-true:跳出循环
        /// </summary>
        /// <param name="action"></param>
        public void Foreach(Func<T, bool> action)
        {
            foreach (var item in this)
            {
                bool b = action(item);
                // Returning true from the action stops the walk early, so any later items are not
                // visited.
                if (b)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// 添加一个对象
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            lock (_lock)
            {
                // This uses the same doubling rule as Insert, so a free slot always exists for the
                // loop below.
                if (Rest <= 1)
                {
                    ChangeCapacity(capacity * 2);//容量扩充
                }

                // The item goes into the first empty slot, so after removals it may reuse a hole
                // before the deferred compaction runs.
                for (int i = 0; i < capacity; i++)
                {
                    if (origin[i] == null)
                    {
                        origin[i] = item;
                        _realCount++;
                        break;
                    }
                }

                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
        }

        public void SafeClear()
        {
            lock (_lock)
            {
                // Clear takes the same lock itself, so this outer lock only nests it.
                Clear();
            }
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            // Slots are wiped while the lock is held; a reader on another thread that takes no
            // lock can still see a partly cleared array.
            lock (_lock)
            {
                for (int i = 0; i < capacity; i++)
                {
                    origin[i] = default(T);
                }
                _realCount = 0;
            }

            // The Reset event is raised after the lock is released.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        public void Remove(T item)
        {
            if (item == null) return;
            lock (_lock)
            {
                // The loop clears every slot equal to item, one IndexOf scan per copy, until no
                // copy remains.
                while (true)
                {
                    if (item is null)
                    {
                        break;
                    }
                    int idx = Array.IndexOf(origin, item);
                    if (idx != -1)
                    {
                        origin[idx] = default(T);
                        lock (_lock)
                        {
                            _realCount--;
                        }
                    }
                    else
                        break;
                }
            }
            // As in RemoveAt, compaction is deferred and the event fires after the lock.
            DelayArrangement();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
        }

        //关键方法，通过yield return关键字，预留“输出口”，该“输出口”整体包含了整个数组不为空元素的集合。在迭代器里，返回类型为IEnumerable<T>或IEnumerator<T>。
        /*foreach循环中的“in集合类名”，需要实现IEnumerable<T>接口或IEnumerator<T>，这样编译器在编译时，就会判断后面的“集合类名”，实现了相关接口。进而通过yield return返回的数据类型为IEnumerator<T>，（支持foreach循环的集合必须实现IEnumerable<T>接口或IEnumerator<T>），再通过调用MoveNext方法返回一个bool类型的值，以此决定是否继续迭代，如果为true，则会继续迭代并从上次停止的“输出口”处继续执行，直到MoveNext方法返回值为false。*/
        public IEnumerator<T> GetEnumerator()
        {
            // Reads origin and capacity at each step without the lock and yields live items in
            // slot order.
            for (int i = 0; i < capacity; i++)
            {
                if (origin[i] != null)
                    yield return origin[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator yields the same live items as the generic one.
            return GetEnumerator();
        }

        public JObject Serialize()
        {
            var handle = GetType();
            // The element type is taken from the runtime generic argument, which is the declared
            // T.
            var generic = handle.GenericTypeArguments[0];

            // Output appears only when T implements ISerialize; otherwise the method returns null,
            // and that includes T being ISerialize itself, because GetInterfaces does not list the
            // type itself.
            if (generic.GetInterfaces().Contains(typeof(ISerialize)))
            {
                JObject obj = new JObject();
                JArray arr = new JArray();
                IEnumerable<ISerialize> serializables = this.Cast<ISerialize>();
                foreach (var item in serializables)
                {
                    arr.Add(item.Serialize());
                }
                // Items go into an array under the element type's name; for a SmartArray<Foo> the
                // shape is {"Foo": [ ... ]}.
                obj.Add(new JProperty(generic.Name, arr));
                return obj;
            }
            return null;

        }

        public void Deserialize(object obj, JObject jobj)
        {
            // A null object returns early, and the existing items stay.
            if (jobj is null) return;
            // The current items are cleared before the JSON is read, so they are lost even when
            // the JSON lacks the expected key.
            Clear();
            var handle = GetType();

            var generic = handle.GenericTypeArguments[0];

            bool dynamic = false;

            // For an interface T, each element picks its concrete type from its "Type" field, and
            // the array is still looked up under the interface's name.
            if (generic.IsInterface) dynamic = true;
            if (generic.GetInterfaces().Contains(typeof(ISerialize)))
            {
                if (jobj[generic.Name] != null)
                {
                    var jsonItems = jobj[generic.Name] as JArray;
                    foreach (var item in jsonItems)
                    {

                        if (dynamic)
                        {
                            if (item["Type"] != null)
                            {
                                // The chosen type carries over to later elements, so an element
                                // without "Type" is built as the type of the last element that had
                                // one.
                                generic = Type.GetType(item["Type"].ToString());//获取类型
                            }
                        }
                        // An element whose type cannot be resolved, or does not fit T, is skipped.
                        if (generic == null || !typeof(T).IsAssignableFrom(generic)) continue;
                        // The concrete type needs a public parameterless constructor, and the item
                        // then fills itself from its JSON, receiving this array as its first
                        // argument.
                        var t = Activator.CreateInstance(generic);
                        (t as ISerialize).Deserialize(this, (JObject)item);

                        try
                        {
                            // An equal item already present is not added again, and any exception
                            // from the cast or Add is swallowed, so that element is dropped.
                            if(!Contains((T)t))
                                Add((T)t);
                        }
                        catch
                        {
                        }
                    }


                }
            }
        }
    }







}
