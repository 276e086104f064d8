/*
 * An ObservableCollection that can batch changes. While a bulk operation runs, CollectionChanged
 * is held back; afterwards a single Reset is raised, so listeners rebuild once instead of once per
 * item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using System.Windows.Media.TextFormatting;
using Brushes = System.Windows.Media.Brushes;
using System.Collections.Concurrent;
using Point = System.Windows.Point;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Global;
using System.Windows.Threading;
using BradeZo.Model.Interface;
using BradeZo.Items;
using System.Timers;
using System.Windows.Media.Media3D;
using Newtonsoft.Json.Bson;

namespace BradeZo.Model
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification = false;

        public RangeObservableCollection(IEnumerable<T> collection) : base(collection)
        {

        }
        public RangeObservableCollection(List<T> list) : base(list)
        {

        }

        public RangeObservableCollection() : base()
        {

        }

        /// <summary>
        /// Only CollectionChanged is held back; the base class still raises its PropertyChanged
        /// notifications for each single change.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Runs the action with notifications suppressed, then raises one Reset, even if the action
        /// changed nothing.
        /// </summary>
        public void DelayNotify(Action action)
        {
            _suppressNotification = true;
            action.Invoke();
            _suppressNotification = false;
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(args);
        }
        /// <summary>
        /// Clamps the length to the items present. For example, with Count 10, idx 7 and length 5,
        /// realLength is 3. An out-of-range idx returns without any event.
        /// </summary>
        public void RemoveRange(int idx, int length)
        {
            if (idx < 0) return;
            if (idx >= this.Count) return;
            int realLength = idx + length <= this.Count ? length : this.Count - idx;
            _suppressNotification = true;
            for (int i = 0; i < realLength; i++)
            {
                if (idx < this.Count) this.RemoveAt(idx);
                else
                {
                    break;
                }
            }
            _suppressNotification = false;
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(args);
        }
        /// <summary>
        /// Inserts items consecutively from idx, keeping their order, then raises one Reset. An
        /// empty list still raises it.
        /// </summary>
        public void InsertRange(int idx, IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            _suppressNotification = true;
            foreach(T item in list)
            {
                this.Insert(idx++, item);
            }
            _suppressNotification = false;
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(args);
        }

    }
}
