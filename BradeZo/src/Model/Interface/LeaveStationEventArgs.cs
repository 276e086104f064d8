/*
 * Event data for a station-leave event, carrying the station plus MaybeAgv and MaybeItem.
 */
using BradeZo.Items;
using System;

namespace BradeZo.Model.Interface
{
    public class LeaveStationEventArgs : EventArgs
    {
        public IStation Station { get; set; }
        public IAgv MaybeAgv { get; set; }
        public IItem MaybeItem { get; set; }
    }
}
