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
using BradeZo.Modules.Report;
using BradeZo.Modules.Script.Adopter.NavPointAdopter;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.ColorRectangle;
using BradeZo.Viewer.View.Controls;
using BradeZo.Viewer.View.RenderTree;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using BradeZo.Modules.Communication;
using System.Windows.Media.TextFormatting;
using Brushes = System.Windows.Media.Brushes;
using System.Collections.Concurrent;
using Point = System.Windows.Point;
using BradeZo.Modules.Language;
using BradeZo.Model.Navigation;
using BradeZo.Modules.ContentLayer.Contents.ConnectLineDrawers;
using static BradeZo.Model.Global;
using System.Windows.Threading;
using BradeZo.UI.Windows;
using BradeZo.Model.Interface;
using PropertyGrid = BradeZo.Modules.Property.PropertyGrid;
using BradeZo.Items;
using System.Timers;
using BradeZo.Json.Res;
using System.Windows.Media.Media3D;
using BradeZo.Model.Src;
using BradeZo.Model.NavPoint;
using BradeZo.UI.Windows.AlertDialog;
using static BradeZo.Model.Stock;
using Newtonsoft.Json.Bson;
using static BradeZo.Model.AOP.Controller.CodeGenerator;
using BradeZo.Model.AOP.Attributes;

namespace BradeZo.Model
{
    /// <summary>
    /// Batch edits raise one Reset instead of one event per item.
    /// </summary>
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
        /// While suppressed, all collection events are dropped. The base class still raises Count
        /// and indexer property changes for each item.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        /// <summary>
        /// A Reset is raised even when the action changed nothing.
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
        /// An idx below 0 or at or past Count does nothing and raises nothing. The length is
        /// clipped to the end: idx 3, length 10 and Count 5 removes 2 items.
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
        /// Items keep their order from idx onward: inserting a and b at 2 puts them at 2 and 3. idx
        /// must be between 0 and Count. An empty list still raises Reset.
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
