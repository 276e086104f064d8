/*
 * Tracks the reservation state of one map point tied to a station: four lists of route items that
 * touch it, a set of soft locks, and a hard lock that holds one AGV and, optionally, a route. Each
 * add and remove on the route-item lists, and each hard-lock change, ends by asking the station's
 * view to repaint when the route-tag display is on. Removals match with EqualsWithCloneFrom rather
 * than by reference, so passing a clone of a stored item still removes that item.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Viewer.View
{
    public class ResPoint : IResPoint , IDisposable
    {
        public SmartArray<IRouteItem> RouteItems { get; set; } = new SmartArray<IRouteItem>();
        public SmartArray<IRouteItem> InRouteItems { get; set; } = new SmartArray<IRouteItem>();
        public SmartArray<IRouteItem> OutRouteItems { get; set; } = new SmartArray<IRouteItem>();
        public SmartArray<IRouteItem> AsTargetRouteItems { get; set; } = new SmartArray<IRouteItem>();
        public IStation Station { get; set; }
        /// <summary>
        /// Soft locks held on this point; unlike the single hard lock in LockAgv, this list can
        /// hold entries from several AGVs at once.
        /// </summary>
        public SmartArray<ISLock> SLocks { get; set; } = new SmartArray<ISLock>(200);
        /// <summary>
        /// Guards only Lock, so this point's hard-lock fields and the AGV's LockResPoint back
        /// reference change together; the list and soft-lock methods do not take it.
        /// </summary>
        private readonly Object _lock = new object();
          

        /// <summary>
        /// The point counts as hard-locked whenever an AGV is recorded, even while LockRoute is
        /// null.
        /// </summary>
        public bool IsLock { get => LockAgv != null; }
        public IRoute LockRoute { get; set; }
        public IAgv LockAgv { get; set; }
        public bool IsSLock { get => SLocks.RealCount > 0; }

        public void Dispose()
        {
            RouteItems.Clear();
            InRouteItems.Clear();
            OutRouteItems.Clear();
            AsTargetRouteItems.Clear();
            SLocks.Clear();
             
        }

        /// <summary>
        /// True if any soft lock on this point belongs to the given AGV; null entries are skipped.
        /// </summary>
        public bool SLocksContains(IAgv agv)
        {
            return SLocks.Where(x => x != null && x.Agv == agv).Any();
        }
        public ResPoint(IStation station)
        {
            Station = station;
        }
        public void RefreshStationView()
        {
            if (Station != null && Global.Instance.ShowRouteWithTag)
                Station.View.SafeInvalidate();
        }


        /// <summary>
        /// Adds a soft lock only once: adding the same instance again does nothing, and so does a
        /// null argument.
        /// </summary>
        public void SLock_Lock(ISLock slock)
        {
            if (slock == null) return;
            if (SLocks.IndexOf(slock) == -1)
                SLocks.Add(slock);
        }
        public void SLock_UnLock(ISLock slock)
        {
            if (slock == null) return;
            if (SLocks.IndexOf(slock) != -1)
                SLocks.Remove(slock);
        }
        /// <summary>
        /// Removes every soft lock owned by the AGV; the matches are copied to a list first so the
        /// collection is not changed while it is being enumerated.
        /// </summary>
        public void SLock_UnLockAll(IAgv agv)
        {
            if (agv == null) return;
            var all = SLocks.Where(x => x != null && x.Agv == agv).ToList();
            foreach (var item in all)
                SLocks.Remove(item);
        }

        /// <summary>
        /// Sets the hard lock. With a null route and a non-null AGV this is a route-less hold: the
        /// AGV's LockResPoint moves to this point, and if the AGV's previous point was a different
        /// point also held without a route that still records this AGV, that point's LockAgv is
        /// cleared. With a route, only this point's fields change and the AGV's LockResPoint is
        /// left as it was.
        /// </summary>
        public void Lock(IAgv agv, IRoute route)
        {
            lock (_lock)
            {
                IResPoint oldLockResPoint = null;
                if (route == null && agv != null)
                {
                    if (agv.LockResPoint != null && agv.LockResPoint != this && agv.LockResPoint.LockRoute == null)
                    {
                        oldLockResPoint = agv.LockResPoint;
                    }

                    agv.LockResPoint = this;
                }
                LockAgv = agv;
                if (oldLockResPoint != null && oldLockResPoint != this && oldLockResPoint?.LockAgv == agv)
                {
                    oldLockResPoint.LockAgv = null;
                }


                LockRoute = route;
                RefreshStationView();
            }
        }
        /// <summary>
        /// Clears both LockAgv and LockRoute; because the AGV argument is null the back-reference
        /// branch is skipped, so the former AGV's LockResPoint is not touched.
        /// </summary>
        public void UnLock()
        {
            Lock(null, null);
        } 



        public void RouteItemsAdd(IRouteItem routeItem)
        {
            RouteItems.Add(routeItem);
            RefreshStationView();
        }
        public void InRouteItemsAdd(IRouteItem routeItem)
        {
            InRouteItems.Add(routeItem);
            RefreshStationView();
        }
        public void OutRouteItemsAdd(IRouteItem routeItem)
        {
            OutRouteItems.Add(routeItem);
            RefreshStationView();
        }


        /// <summary>
        /// Before storing the item, registers its AGV as a target in each control area of the
        /// station, skipping areas that already list it; a station with no control areas skips this
        /// step.
        /// </summary>
        public void AsTargetRouteItemsAdd(IRouteItem routeItem)
        {
            if (((Station?.ControlAreas?.Count) ?? 0) > 0)
                foreach (var area in (this)?.Station?.ControlAreas)
                {
                    if (area.AsTargetAgvs.IndexOf(routeItem.Parent?.Agv) == -1)
                        area.AsTargetAgvs.Add(routeItem.Parent?.Agv);
                }
             AsTargetRouteItems.Add(routeItem);
            RefreshStationView();
        }

        /// <summary>
        /// Removes only the first stored item that EqualsWithCloneFrom the argument; the repaint
        /// request still runs when nothing matched.
        /// </summary>
        public void AsTargetRouteItemsRemove(IRouteItem routeItem)
        {
            var x = AsTargetRouteItems.Where(x => x?.EqualsWithCloneFrom(routeItem) == true).FirstOrDefault();
            if (x != null)
            {
                AsTargetRouteItems.Remove(x);
            } 
            RefreshStationView();
        }
        public void InRouteItemsRemove(IRouteItem routeItem)
        {
            var x = InRouteItems.Where(x => x?.EqualsWithCloneFrom(routeItem) == true).FirstOrDefault();
            if (x != null)
                InRouteItems.Remove(x);
              RefreshStationView();
        }
        public void RouteItemsRemove(IRouteItem routeItem)
        {
            var x = RouteItems.Where(x => x?.EqualsWithCloneFrom(routeItem) == true).FirstOrDefault();
            if (x != null)
                RouteItems.Remove(x);
            RefreshStationView();
        }
        public void OutRouteItemsRemove(IRouteItem routeItem)
        {
            var x = OutRouteItems.Where(x => x?.EqualsWithCloneFrom(routeItem) == true).FirstOrDefault();
            if (x != null)
                OutRouteItems.Remove(x);
            RefreshStationView();
        }
    }
}
