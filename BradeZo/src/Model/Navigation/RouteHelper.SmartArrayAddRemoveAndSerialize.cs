/*
 * Keeps the items of a SmartArray in a fixed-capacity slot array, where a default (null) slot
 * means empty. Additions fill the first empty slots and grow the array through ChangeCapacity when
 * Rest runs low; removals blank slots and then call DelayArrangement. Enumeration, both Foreach
 * helpers and Serialize see only occupied slots, in slot order. Each mutating method changes
 * origin and _realCount under _lock and then raises CollectionChanged. Serialize and Deserialize
 * map the items to and from a JSON object whose single property is named after the element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        public partial class SmartArray<T> : IEnumerable<T>, IEnumerable, DalmeTo.ISerialize
        {
            /// <summary>
            /// 删除范围
            /// </summary>
            public void RemoveRange(IEnumerable<T> list)
            {
                // A null or empty list returns before locking, so no compaction is scheduled and
                // no event is raised.
                if (list == null || list?.Count() == 0) return;
                lock (_lock)
                {
                    foreach (T t in list)
                    {
                        if (t == null) continue;
                        // Array.IndexOf finds only the first matching slot, so each entry of list
                        // clears at most one occurrence; a value listed twice clears two.
                        int index = Array.IndexOf(origin, t);
                        if (index != -1)
                        {
                            origin[index] = default;
                            // This inner lock re-enters _lock, which this thread already holds,
                            // and C# lock is reentrant for the same thread.
                            lock (_lock) _realCount--;
                        }
                    }
                }
                // Compaction is requested once for the whole batch, after the lock is released.
                DelayArrangement();
                // The event carries the whole input list, including entries that were null or not
                // found.
                CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, list));
            }

            /// <summary>
            /// 添加范围
            /// </summary>
            public void AddRange(IList<T> list)
            {
                if (list == null || list?.Count == 0) return;
                lock (_lock)
                {
                    // Growth is sized for the batch: with capacity 8 and 5 incoming items, the new
                    // capacity is 8*2+5*2 = 26.
                    if (list.Count >= Rest)
                        ChangeCapacity(capacity * 2 + list.Count * 2);
                    int index = 0;
                    // Items go into the first empty slots from slot 0 upward, in list order, so
                    // gaps left by removals are reused before later slots.
                    for (int i = 0; i < capacity; i++)
                    {
                        if (origin[i] == null)
                        {
                            origin[i] = list[index];
                            _realCount++;
                            index++;
                            // Stops once every item in list is placed; otherwise the scan runs to
                            // capacity.
                            if (index >= list.Count) break;
                        }
                        
                    }
                }
                CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, list));
            }

            /// <summary>
            /// 裸执行器 循环条件
            /// </summary>
            public void Foreach(Action<T> action)
            {
                // Walks through GetEnumerator, so empty slots are never passed to action.
                foreach (T t in this) action(t);
            }

            /// <summary>
            /// 可中断执行器 循环条件
            /// </summary>
            public void Foreach(Func<T, bool> action)
            {
                foreach (T t in this)
                {
                    bool breakx = action(t);
                    // Returning true from action stops the walk; false moves on to the next
                    // occupied slot.
                    if (breakx) break;
                }
            }


            /// <summary>
            /// 添加
            /// </summary>
            public void Add(T item)
            {
                lock (_lock)
                {
                    // Doubles capacity before scanning when Rest reports at most one slot left.
                    if (Rest <= 1) ChangeCapacity(capacity * 2);
                    for (int i = 0; i < capacity; i++)
                    {
                        if (origin[i] == null)
                        {
                            origin[i] = item;
                            _realCount++;
                            break;
                        }
                    }
                    // Unlike the range and remove methods, this event is raised while _lock is
                    // still held, so handlers run inside the lock.
                    CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, item));
                }
            }

            /// <summary>
            /// 清除项
            /// </summary>
            public void SafeClear()
            {
                lock (_lock)
                {
                    // Clear takes _lock again; the nested acquire succeeds because the lock is
                    // reentrant for the calling thread.
                    Clear();
                }
            }

            /// <summary>
            /// 清除项
            /// </summary>
            public void Clear()
            {
                // The wipe and the count update hold the lock, so a deferred compaction cannot
                // bring cleared items back.
                lock (_lock)
                {
                    // Every slot up to capacity is reset, and the array keeps its size.
                    for (int i = 0; i < capacity; i++)
                        origin[i] = default;
                    _realCount = 0;
                }
                CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            /// <summary>
            /// 删除项
            /// </summary>
            public void Remove(T item)
            {
                if (item == null) return;
                lock (_lock)
                {
                    // Repeats IndexOf until it returns -1, so every occurrence of item is cleared,
                    // not just the first.
                    for (; ; )
                    {
                        if (item == null)
                            break;
                        int index = Array.IndexOf(origin, item);
                        if (index != -1)
                        {
                            origin[index] = default;
                            lock (_lock) _realCount--;
                        }
                        else break;
                    }
                }
                // Compaction is requested and the event raised even when item was not present.
                DelayArrangement();
                CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, item));
            }

            /// <summary>
            /// 迭代器
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                // Reads capacity and origin on each step and yields occupied slots in slot order;
                // gaps from removals are skipped rather than returned as default.
                for (int i = 0; i < capacity; i++)
                    if (origin[i] != null)
                        yield return origin[i];
            }

            /// <summary>
            /// 额外的迭代器实现
            /// </summary>
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                // The non-generic enumerator yields the same occupied slots as the generic one.
                return GetEnumerator();
            }

            public Newtonsoft.Json.Linq.JObject Serialize()
            {
                var t = GetType();
                // For SmartArray<T> the single generic argument is T, so the element type's name
                // becomes the JSON key; a T named Node gives {"Node": [...]}.
                var args = t.GenericTypeArguments[0];
                // Only element types implementing DalmeTo.ISerialize are written; otherwise null is
                // returned.
                if (args.GetInterfaces().Contains(typeof(DalmeTo.ISerialize)))
                {
                    var r = new Newtonsoft.Json.Linq.JObject();
                    var itemsArray = new Newtonsoft.Json.Linq.JArray();
                    // The cast succeeds for each item because T implements DalmeTo.ISerialize, as
                    // checked above.
                    var elements = this.Cast<DalmeTo.ISerialize>();
                    foreach (var element in elements)
                    {
                        itemsArray.Add(element.Serialize());
                    }
                    r.Add(new Newtonsoft.Json.Linq.JProperty(args.Name, itemsArray));
                    return r;
                }
                return null;
            }

            public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
            {
                if (jobj == null) return;
                // The collection is emptied before reading, so a missing key or a T without
                // DalmeTo.ISerialize leaves it empty, while a null jobj leaves it untouched.
                Clear();
                var t = GetType();
                var args = t.GenericTypeArguments[0];
                var elementType = args;
                bool hasinterface = false;
                // Only an interface element type reads a per-entry "Type" name, since an interface
                // cannot be instantiated directly.
                if (args.IsInterface) hasinterface = true;
                if (args.GetInterfaces().Contains(typeof(DalmeTo.ISerialize)))
                {
                    if (jobj[args.Name] != null)
                    {
                        var entries = jobj[args.Name] as Newtonsoft.Json.Linq.JArray;
                        foreach (var entry in entries)
                        {
                            if (hasinterface)
                            {
                                if (entry["Type"] != null)
                                {
                                    var resolved = Type.GetType(entry["Type"].ToString());
                                    // An entry naming a type that is not assignable to both T and
                                    // DalmeTo.ISerialize is skipped; a name that does not resolve
                                    // leaves args as it was.
                                    if (resolved != null && !(elementType.IsAssignableFrom(resolved) && typeof(DalmeTo.ISerialize).IsAssignableFrom(resolved)))
                                        continue;
                                    // args is not reset between entries, so an entry without a
                                    // usable Type reuses the type chosen for the previous entry.
                                    args = resolved;
                                }
                            }
                            // Activator.CreateInstance needs a public parameterless constructor on
                            // args; the new element is then given this array as its obj argument.
                            var element = Activator.CreateInstance(args);
                            (element as DalmeTo.ISerialize).Deserialize(this, entry as Newtonsoft.Json.Linq.JObject);
                            // Items the array already contains are not added again, and a failed
                            // cast or add is swallowed so the remaining entries still load.
                            try
                            {
                                if (!Contains((T)element))
                                    Add((T)element);
                            }
                            catch { }
                        }
                    }
                }
            }
        }
    }
}
