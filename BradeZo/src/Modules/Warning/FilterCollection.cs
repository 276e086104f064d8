/*
 * Holds the list of warning filters that FilterMatch reads, and raises FilterChangedEvent, whose
 * args name the filter involved.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using static BradeZo.Modules.Warning.DWarningCollection;

namespace BradeZo.Modules.Warning
{
    public class FilterChangedEventArgs : EventArgs
    {
        public DWarningFilter Filter { get; set; }
        public FilterChangedEventArgs(DWarningFilter filter)
        {
            Filter = filter;
        }
    }

    public class FilterCollection : IDisposable
    {
        public SafeListObserverable<DWarningFilter> Filters { get; set; } = new SafeListObserverable<DWarningFilter>();

        public delegate void FilterChangedEventHandler(object sender, FilterChangedEventArgs e);
        public event FilterChangedEventHandler? FilterChangedEvent;

        /// <summary>
        /// Unlike Clear and Remove, this raises no FilterChangedEvent, so listeners to that event
        /// are not told about additions.
        /// </summary>
        public void AddFilter(DWarningFilter filter)
        {
            Filters.Add(filter);
        }

        public void Clear()
        {
            Filters.Clear();

            // A null filter in the event args signals that every filter was removed.
            FilterChangedEvent?.Invoke(this, new FilterChangedEventArgs(null));
        }

        public void Remove(DWarningFilter filter)
        {
            Filters.Remove(filter);

            FilterChangedEvent?.Invoke(this, new FilterChangedEventArgs(filter));
        }

        public int Count => Filters.Count;

        public void RemoveFilter(FilterReasonEnum reason, object para)
        {
            // Static object.Equals tolerates null and compares boxed numbers by value; only the
            // first match is removed, and no event is raised.
            var exist = Filters.Where(x => x.FilterReason == reason && Equals(x.Filter, para)).FirstOrDefault();
            if (exist != null) Filters.Remove(exist);
        }

        public void Dispose()
        {
            Filters.Clear();
        }
    }
}
