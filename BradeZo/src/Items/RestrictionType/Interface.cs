/*
 * Declares the restriction contracts. A device implementing ICanRestrictionDevive keeps its
 * IRestriction list in a SmartArray, and each IRestriction points back through Owner. A
 * restriction answers routing checks through OnTestRouting, which raises TestRoutingEvent, whose
 * handler type returns bool. Clone and CopyTo copy its settings.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Interface;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using BradeZo.Model.Navigation;

namespace BradeZo.Items.RestrictionType
{
    public interface ICanRestrictionDevive
    {
        RouteHelper.SmartArray<IRestriction> Restrictions { get; set; }
    }

    public interface IRestriction : INotifyPropertyChanged, DalmeTo.ISerialize
    {
        event TestRoutingEventHandler TestRoutingEvent;
        bool TestRoutingEventConnectted();
        /// <summary>
        /// The bool? result allows true, false or no answer; Restriction returns the event's result
        /// directly.
        /// </summary>
        bool? OnTestRouting(string sourceMark, string destMark, string prevMark, string curMark, string prevPath, string curPath, IAgv agv, double angle);
        Type Type { get; }
        ICanRestrictionDevive Owner { get; set; }
        string Name { get; set; }
        bool Enable { get; set; }
        bool Global { get; set; }
        /// <summary>
        /// In Restriction, Clone creates a new instance of Type with Activator and then calls
        /// CopyTo. CopyTo serializes this object and deserializes that JObject into the target.
        /// </summary>
        IRestriction Clone();
        void CopyTo(IRestriction restriction);
    }
}
