using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using BradeZo.Dispatch;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BradeZo.Model
{
    /// <summary>
    /// The range-capable observable collection the shell's SafeListObserverable derives from
    /// (moved here from Debugger's Global.cs).
    /// </summary>
    public partial class Global
    {
        /// <summary>  
        /// 支持添加、移除多个值的ObservableCollection
        /// </summary>  
        /// <typeparam name="T"></typeparam>  
        public class ObservableRangeCollection<T> : ObservableCollection<T>
        {
            public ObservableRangeCollection() { }

            public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }

            public ObservableRangeCollection(List<T> list) : base(list) { }


            public void AddRange(IEnumerable<T> collection)
            {
                InsertRange(Count, collection);
            }

            public void InsertRange(int index, IEnumerable<T> collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");

                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");

                if (index > Count)
                    throw new ArgumentOutOfRangeException("index");

                // A counted collection is checked for emptiness without enumerating it. Any other
                // sequence is enumerated once by ContainsAny and again by the insert, so it must
                // be repeatable.
                if (collection is ICollection<T> countable)
                {
                    if (countable.Count == 0)
                        return;
                }
                else if (!ContainsAny(collection))
                {
                    return;
                }

                // A WPF collection view takes only single-item changes, so the items go in one at
                // a time, each raising its own Add at its index.
                foreach (var item in collection)
                    InsertItem(index++, item);
            }

            public void RemoveRange(IEnumerable<T> collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");

                if (Count == 0)
                    return;
                else if (collection is ICollection<T> countable)
                {
                    if (countable.Count == 0)
                        return;
                    else if (countable.Count == 1)
                    {
                        // A single item goes through Remove, which raises the standard single-item
                        // events.
                        using (IEnumerator<T> enumerator = countable.GetEnumerator())
                        {
                            enumerator.MoveNext();
                            Remove(enumerator.Current);
                        }

                        return;
                    }
                }
                else if (!ContainsAny(collection))
                {
                    return;
                }

                // Each item is removed at its current position with its own Remove event, since a
                // WPF collection view takes only single-item changes.
                foreach (var item in collection)
                {
                    var index = IndexOf(item);
                    if (index < 0)
                        continue;

                    RemoveItem(index);
                }
            }

            public int RemoveAll(Predicate<T> match)
            {
                return RemoveAll(0, Count, match);
            }

            public int RemoveAll(int index, int count, Predicate<T> match)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");

                if (count < 0)
                    throw new ArgumentOutOfRangeException("count");

                if (index + count > Count)
                    throw new ArgumentOutOfRangeException("index");

                if (match == null)
                    throw new ArgumentNullException("match");

                if (Count == 0)
                    return 0;

                List<T> cluster = null;
                var lastIndex = -1;
                var removedCount = 0;

                // Events raised inside this block are only queued. The inner DeferEvents scope is
                // disposed first, so the queued events replay while reentrancy is still blocked. A
                // handler can therefore not change the list during the replay.
                using (BlockReentrancy())
                using (DeferEvents())
                {
                    for (int i = 0; i < count; i++, index++)
                    {
                        var item = Items[index];
                        if (match(item))
                        {
                            Items.RemoveAt(index);
                            removedCount++;

                            // An equal index means this removal directly follows the last one. It
                            // joins the open cluster, so one Remove event covers the whole run of
                            // adjacent matches.
                            if (lastIndex == index)
                            {
                                cluster.Add(item);
                            }
                            else
                            {
                                cluster = new List<T> { item };
                                lastIndex = index;
                            }
                            // Removing shifts every later item down by one, so the index is
                            // stepped back to look at the same slot again. With [a, b, c, d] and b
                            // and c matching, both are found at index 1.
                            index--;
                        }
                        else if (lastIndex > -1)
                        {
                            // A run of matches has just ended. Its event is queued now, at the
                            // run's start index, before a later run can open a new cluster.
                            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, cluster, lastIndex));
                            lastIndex = -1;
                            cluster = null;
                        }
                    }
                    if (lastIndex > -1)
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, cluster, lastIndex));
                }

                // Count and indexer notifications come once, after all Remove events, and only if
                // something was removed.
                if (removedCount > 0)
                    OnEssentialPropertiesChanged();

                return removedCount;
            }

            public void RemoveRange(int index, int count)
            {
                // Unlike the other range methods, this overload ignores invalid ranges instead of
                // throwing.
                if (index < 0) return;
                if (count < 0) return;
                if (index + count > Count) return;
                if (count == 0)
                    return;
                // A single item goes through RemoveItem for the standard single-item events.
                if (count == 1)
                {
                    RemoveItem(index);
                    return;
                }

                var items = (List<T>)Items;
                // The removed items are copied before removal because the Remove event needs them.
                var removedItems = items.GetRange(index, count);

                CheckReentrancy();

                items.RemoveRange(index, count);

                OnEssentialPropertiesChanged();

                if (Count == 0)
                    OnCollectionReset();
                else
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, index));
            }

            public void ReplaceRange(IEnumerable<T> collection)
            {
                ReplaceRange(0, Count, collection, EqualityComparer<T>.Default);
            }

            public void ReplaceRange(IEnumerable<T> collection, IEqualityComparer<T> comparer)
            {
                ReplaceRange(0, Count, collection, comparer);
            }

            public void ReplaceRange(int index, int count, IEnumerable<T> collection)
            {
                ReplaceRange(index, count, collection, EqualityComparer<T>.Default);
            }

            public void ReplaceRange(int index, int count, IEnumerable<T> collection, IEqualityComparer<T> comparer)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");

                if (count < 0)
                    throw new ArgumentOutOfRangeException("count");

                if (index + count > Count)
                    throw new ArgumentOutOfRangeException("index");

                if (collection == null)
                    throw new ArgumentNullException("collection");

                if (comparer == null)
                    throw new ArgumentNullException("comparer");

                if (collection is ICollection<T> countable)
                {
                    if (countable.Count == 0)
                    {
                        RemoveRange(index, count);
                        return;
                    }
                }
                else if (!ContainsAny(collection))
                {
                    RemoveRange(index, count);
                    return;
                }

                // Replacing an empty range at the start is just an insert, so the Add path handles
                // it.
                if (index + count == 0)
                {
                    InsertRange(0, collection);
                    return;
                }

                if (!(collection is IList<T> list))
                    list = new List<T>(collection);

                using (BlockReentrancy())
                using (DeferEvents())
                {
                    var rangeCount = index + count;
                    var addedCount = list.Count;

                    var changesMade = false;
                    List<T> newCluster = null;
                    List<T> oldCluster = null;

                    var i = index;
                    // The loop walks only the overlap, meaning positions present in both the old
                    // range and the new items.
                    for (; i < rangeCount && i - index < addedCount; i++)
                    {
                        var old = this[i];
                        var @new = list[i - index];
                        // An unchanged item closes the current run of replaced items, so each
                        // contiguous run gets its own Replace event.
                        if (comparer.Equals(old, @new))
                        {
                            OnRangeReplaced(i, newCluster, oldCluster);
                        }
                        else
                        {
                            // Items is written directly, so no per-item event is raised. The run
                            // is reported as one Replace event later.
                            Items[i] = @new;

                            if (newCluster == null)
                            {
                                Debug.Assert(oldCluster == null);
                                newCluster = new List<T> { @new };
                                oldCluster = new List<T> { old };
                            }
                            else
                            {
                                newCluster.Add(@new);
                                oldCluster.Add(old);
                            }

                            changesMade = true;
                        }
                    }

                    // This flushes a run of replaced items that reaches the end of the overlap.
                    OnRangeReplaced(i, newCluster, oldCluster);

                    if (count != addedCount)
                    {
                        var items = (List<T>)Items;

                        if (count > addedCount)
                        {
                            var removedCount = rangeCount - addedCount;
                            var removed = new T[removedCount];
                            items.CopyTo(i, removed, 0, removed.Length);
                            items.RemoveRange(i, removedCount);
                            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, i));
                        }
                        else
                        {
                            // k is the number of new items already written in place, and the rest
                            // are inserted after them. Replacing 2 items at index 0 with 5 gives k
                            // = 2, and 3 are inserted at 2.
                            var k = i - index;
                            var added = new T[addedCount - k];
                            for (var j = k; j < addedCount; j++)
                            {
                                var @new = list[j];
                                added[j - k] = @new;
                            }
                            items.InsertRange(i, added);
                            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, i));
                        }

                        OnEssentialPropertiesChanged();
                    }
                    else if (changesMade)
                    {
                        // The count is unchanged, so only the indexer changed. The Replace events
                        // were already raised.
                        OnIndexerPropertyChanged();
                    }
                }
            }

            protected override void ClearItems()
            {
                // Clearing an empty list raises no events.
                if (Count == 0)
                    return;

                CheckReentrancy();
                base.ClearItems();
                OnEssentialPropertiesChanged();
                OnCollectionReset();
            }

            protected override void SetItem(int index, T item)
            {
                // Setting an item to an equal value changes nothing and raises no events.
                if (Equals(this[index], item)) return;
                CheckReentrancy();

                var originalItem = this[index];
                base.SetItem(index, item);

                OnIndexerPropertyChanged();
                OnCollectionChanged(NotifyCollectionChangedAction.Replace, originalItem, item, index);
            }

            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                try
                {

                    // While a DeferEvents scope is open, events are stored and raised when it is
                    // disposed.
                    if (_deferredEvents != null)
                    {
                        _deferredEvents.Add(e);
                        return;
                    }
                    try
                    {
                        base.OnCollectionChanged(e);
                    }
                    catch (Exception err)
                    {
                        // If a listener throws, the change is handed again as a Reset to
                        // ThreadInvoker.Instance.RunByUiThread. Listeners then rebuild from the
                        // whole list instead of from the rejected change. A WPF collection view
                        // given a multi-item change is one such listener.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            try
                            {
                                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                            }
                            catch { }
                        });

                    }
                }
                catch (Exception err)
                {
                    // This is the last fallback. A Reset is raised directly on the current thread,
                    // and any failure of that is dropped.
                    try
                    {
                        base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                    catch { }
                }
            }
            protected virtual IDisposable DeferEvents() => new DeferredEventsCollection(this);

            /// <summary>
            /// This consumes the first element, so the caller enumerates the sequence again from
            /// the start.
            /// </summary>
            private static bool ContainsAny(IEnumerable<T> collection)
            {
                using (var enumerator = collection.GetEnumerator())
                    return enumerator.MoveNext();
            }

            private void OnEssentialPropertiesChanged()
            {
                OnPropertyChanged(EventArgsCache.CountPropertyChanged);
                OnIndexerPropertyChanged();
            }

            private void OnIndexerPropertyChanged() =>
                OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);

            private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index) =>
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));

            private void OnCollectionReset() =>
                OnCollectionChanged(EventArgsCache.ResetCollectionChanged);

            /// <summary>
            /// This raises one Replace event for the run of changed items that ends just before
            /// followingItemIndex. The clusters are then emptied so the next run can reuse them.
            /// </summary>
            private void OnRangeReplaced(int followingItemIndex, ICollection<T> newCluster, ICollection<T> oldCluster)
            {
                if (oldCluster == null || oldCluster.Count == 0)
                {
                    Debug.Assert(newCluster == null || newCluster.Count == 0);
                    return;
                }

                // The start index is the following index minus the run length. If items 2 and 3
                // changed and index 4 is equal, the start is 4 - 2 = 2. The clusters are copied
                // because they are cleared right after.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new List<T>(newCluster), new List<T>(oldCluster), followingItemIndex - oldCluster.Count));

                oldCluster.Clear();
                newCluster.Clear();
            }

            private sealed class DeferredEventsCollection : List<NotifyCollectionChangedEventArgs>, IDisposable
            {
                private readonly ObservableRangeCollection<T> _collection;

                public DeferredEventsCollection(ObservableRangeCollection<T> collection)
                {
                    Debug.Assert(collection != null);
                    // Deferrals do not nest. Only one DeferEvents scope may be open on a
                    // collection at a time.
                    Debug.Assert(collection._deferredEvents == null);
                    _collection = collection;
                    _collection._deferredEvents = this;
                }

                public void Dispose()
                {
                    // The deferral is cleared before replaying. Otherwise OnCollectionChanged
                    // would queue each replayed event into this same list again.
                    _collection._deferredEvents = null;

                    foreach (var args in this)
                        _collection.OnCollectionChanged(args);
                }
            }
            [NonSerialized]
            DeferredEventsCollection _deferredEvents;
        }

        internal static class EventArgsCache
        {
            internal static readonly PropertyChangedEventArgs CountPropertyChanged = new PropertyChangedEventArgs("Count");
            /// <summary>
            /// "Item[]" is the property name WPF bindings listen to for indexer changes. These
            /// event args are shared instances that are never modified.
            /// </summary>
            internal static readonly PropertyChangedEventArgs IndexerPropertyChanged = new PropertyChangedEventArgs("Item[]");
            internal static readonly NotifyCollectionChangedEventArgs ResetCollectionChanged = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// SafeListObserverable's whole-list replace and locked lookup (moved here from Debugger's
        /// Global.cs; the rest of the class is in Global.SafeLists.cs).
        /// </summary>
        public partial class SafeListObserverable<T>
        {
            public void Replace(IList<T> newItems)
            {
                // Clear and AddRange take the same lock again. Monitor is reentrant, so this does
                // not deadlock, and other locked callers never see the empty state in between.
                // Listeners still get a Reset followed by one Add per item.
                lock (lockOn)
                {
                    try
                    {
                        var newlist = newItems.ToList();
                        Clear();
                        AddRange(newlist);
                    }
                    catch { }
                }
            }
            public void Replace(IEnumerable<T> newItems)
            {
                lock (lockOn)
                {
                    var newlist = newItems.ToList();
                    Clear();
                    AddRange(newlist);
                }
            }
            public T WhereFirstOrDefault(Func<T, bool> predicate)
            {
                lock (lockOn)
                {
                    return this.Where(predicate).FirstOrDefault();
                }
            }
        }
    }
}
