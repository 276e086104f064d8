/*
 * Advances an AGV along its route each time it reaches a mark point, and turns its route state
 * into a status for its view. EnterNewRouteItem either hands the step to an external kernel (over
 * RPC or in process) and applies the JSON reply, or walks the route locally. The local walk moves
 * the AGV between networks, starts a route, fires station and path triggers for the items passed,
 * picks the next item, or ends a split segment or the whole cached route. EnterNewRouteEvent and
 * RouteFinishedEvent are raised through SafeRun, and their subscriber counts are added to
 * DockingInfoEntity. CurRoute, CacheRoute, CurRouteItem, LastRouteItem, Waiting and
 * SplitRouteFinished are the state shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Text.Json.Serialization;
using System.Text.Json;

using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.Commu;
using BradeZo.Viewer.View;
using BradeZo.Modules.Property;

using BradeZo.Model.Simulator;
using BradeZo.Modules.Recorder;
using BradeZo.Modules.Commu;
using BradeZo.Modules.Algorithm;
using System.Net.Sockets;
using BradeZo.Model;
using BradeZo.Viewer.View.Controls;
using BradeZo.Model.TaskInfo;
using static BradeZo.Model.CommandRunHelper;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using System.IO;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    /// <summary>
    /// AGV
    /// </summary>
    public partial class Agv : Item, IAgv
    {
        /// <summary>
        /// mark is the mark point just reached; a null or empty mark, or no current item yet, means
        /// the route is starting. Without a current route the call does nothing.
        /// </summary>
        public void EnterNewRouteItem(string mark = null)
        {
            if (CurRoute == null)
                return;

            // External path: taken only when UseExAlgorithm is set and either the
            // ExNavigateAlgorithm file exists or UseDllEx is on. It always returns, so none of the
            // local logic below runs. Otherwise control falls through to the local walk.
            if (Global.Instance.UseExAlgorithm)
            {
                if(File.Exists(Global.Instance.ExNavigateAlgorithm) || Global.Instance.UseDllEx)
                {
                    //運行中直接修正到新的對準點
                    if (mark != null)
                    {
                        // Snaps the view to the reached station's key point at once instead of
                        // finishing the animation. When the current item exits at this mark, the
                        // heading is also set from Decision.TargetAgvAngle through
                        // GeometryHelper.AngleToRadian.
                        View.StopAnimate();
                        var station = Model.API.GetStation(mark);
                        if (station != null)
                        {
                            View.Move(station.View.KeyPoint);
                            if(CurRouteItem != null && CurRouteItem?.OutMark == mark)
                            {
                                double angle = GeometryHelper.AngleToRadian(CurRouteItem.Decision.TargetAgvAngle);
                                View.Radian = angle;
                            }
                        }
                    }
                    
                    // Blocks until the kernel replies: over RPC, or in this process when no
                    // kernel program runs.
                    var res = CommandRunHelper.ClientRPCObj != null ? CommandRunHelper.ClientRPCObj.EnterNewRouteItem(Name, mark).GetAwaiter().GetResult()
                        : new DalmeTo.Program.ClientFunc().EnterNewRouteItem(Name, mark).GetAwaiter().GetResult();

                    // An empty reply leaves all route state unchanged. Otherwise the reply carries
                    // the current item ID, route percent, task ID and AGV name under the keys read
                    // below.
                    if (!string.IsNullOrEmpty(res))
                    {
                        var json = JObject.Parse(res);
                        var curRouteItem = json["CurRouteItem"].ToObject<string>();
                        var routePercent = json["RoutePercent"].ToObject<double>();
                        var useRatio = json["UseRatio"].ToObject<double>();
                        var taskID = json["TaskID"].ToObject<string>();
                        var agvName = json["Agv"].ToString();
                        // The AGV to update is looked up by the name in the reply, not assumed to
                        // be this one. Its current item is matched by ID string, and no match
                        // gives null.
                        var agv = Global.Instance.GetAgv(agvName);
                        agv.CurRouteItem = agv.CurRoute.Routes.Where(x => x.ID.ToString() == curRouteItem).FirstOrDefault();
                        var task = agv.Tasks.Where(x => x.UUID.ToString() == taskID).FirstOrDefault() as TaskEntity;
                        if(task != null)
                        {
                            // Task progress is finished items plus the share of the running item.
                            // For example, 2 finished of 4 with routePercent 0.5 gives (2/4 + 1/4
                            // × 0.5) × 100 = 62.5. Because the math is in doubles, a zero
                            // WaitableTaskCount gives a non-finite value, not an exception.
                            task.Percent = (((double)task.FinishedTaskItemCount / (double)task.WaitableTaskCount) + ((double)(1.0f/ (double)task.WaitableTaskCount) * routePercent)) * 100;
                        }


                        // Only a change of item against CurRouteItemRecord does work here. Every
                        // item before the new one, by EqualsWithCloneFrom, is set fully used and
                        // completed, and then the AGV's trigger runs. The record is updated after
                        // each non-empty reply, so repeating the same item does nothing.
                        if (agv.CurRouteItem != null && CurRouteItemRecord != agv.CurRouteItem)
                        {
                            foreach (var item in agv.CurRoute.Routes)
                            {
                                if (item.EqualsWithCloneFrom(agv.CurRouteItem))
                                    break;

                                item.UseRatio = item.EndRatio;
                                item.Completed = true;
                            }

                            (agv as Agv).EnterNewRouteItemTrigger(agv.CurRouteItem);
                            
                        }
                        CurRouteItemRecord = agv.CurRouteItem;

                    }
                    return;
                }
               
            }


            // Local path: count the crossed mark, then handle resource points for it before any
            // route logic.
            AgvInfo.CrossMarkIdCount++;

            ResourcePointProcess(mark);

            // When the reached station lies in another network, the AGV is moved out of the old
            // network's Items and ItemsInner into the new one, and View.FloorNet is updated to
            // match.
            var markStation = Global.Instance.GetStation(mark);
            if (markStation != null)
            {
                if(markStation.Network != Network)
                {
                    Network.Items.Remove(this);
                    Network.ItemsInner.Remove(this);
                    Network = markStation.Network;
                    View.FloorNet = markStation.Network;
                    markStation.Network.Items.Add(this);
                    markStation.Network.ItemsInner.Add(this);
                }
            }

            //剛開始
            if (CurRouteItem == null || string.IsNullOrEmpty(mark))
            {
                // Start of route: an unfinished current item is kept, else the first route item is
                // taken. LastRouteItem is set to the same item, and its in-station enter and leave
                // and path enter triggers fire once with no progress to compute.
                CurRouteItem = CurRouteItem != null && !(CurRouteItem?.Completed ?? false) ? CurRouteItem : CurRoute.Routes.FirstOrDefault();
                LastRouteItem = CurRouteItem;
                
                //這些是第一次，不需要計算
                CurRouteItem.InStation.EnterStationEventTrigger(this);
                CurRouteItem.InStation.LeaveStationEventTrigger(this);
                CurRouteItem.Path.EnterPathEventTrigger(this);

                SafeRun(() =>
                {
                    EnterNewRouteEvent?.Invoke(this, new EnterNewRouteEventArgs(null, CurRouteItem));
                });

                // Counts EnterNewRouteEvent subscribers, leaving out those whose target string
                // ends with "AllData". For example, three handlers with one "AllData" target add 2
                // to the docking entry's Count. Trigger is set only if that entry exists.
                if (EnterNewRouteEvent?.GetInvocationList().Length > 0)
                {              
                    var list = EnterNewRouteEvent?.GetInvocationList().Select(x => x.Target?.ToString()).ToList();
                    int eventCount = (list == null ? 0 : list.Where(x => !x.EndsWith("AllData")).Count());
                    if (DockingInfoEntity["EnterNewRouteEvent"] != null)
                    {
                        DockingInfoEntity["EnterNewRouteEvent"].Count += eventCount;
                        DockingInfoEntity["EnterNewRouteEvent"].Trigger = true;
                    }
                }
            }
            else
            {
                try
                {
                    // A mark that is not a station of the cached route is ignored. With no
                    // CacheRoute the comparison is false, so the step goes on. Any exception here
                    // is swallowed and the step also goes on.
                    if (CacheRoute?.Stations.Where(x => x.MarkPointValueMirror == mark).Any() == false)
                        return;

                }
                catch (Exception ex)
                {
                }


                IRouteItem nextRouteItem = null;
                // Lets the cloned-from route and CurRoute mark their items finished up to this
                // mark. LastRouteItem becomes the item this mark finishes, or null if none.
                CurRoute.CloneFrom?.FinishLastRouteItems2(mark);
                LastRouteItem = CurRoute?.FinishLastRouteItems(mark);
                if (LastRouteItem != null)
                {
                    bool startFlag = false;
                    // Walks the cached route from the current item, excluding it, and the lambda
                    // returns true on reaching LastRouteItem. Items never entered (UseRatio 0) get
                    // the full enter and leave station and enter path triggers. Items already
                    // entered get only leave station. Both kinds then get leave path, so each
                    // skipped item ends with matched event pairs.
                    CacheRoute?.Routes.Foreach(routeItem =>
                    {
                        if (routeItem.EqualsWithCloneFrom(CurRouteItem))
                            startFlag = true;

                        if (startFlag && !routeItem.EqualsWithCloneFrom(CurRouteItem))
                        {
                            if (routeItem.UseRatio == 0)
                            {

                                routeItem.InStation.EnterStationEventTrigger(this);
                                routeItem.InStation.LeaveStationEventTrigger(this);
                                routeItem.Path.EnterPathEventTrigger(this);
                            }
                            else
                                routeItem.InStation.LeaveStationEventTrigger(this);

                            routeItem.Path.LeavePathEventTrigger(this);
                        }

                        if (routeItem.EqualsWithCloneFrom(LastRouteItem))
                            return true;
                        else
                            return false;
                    });

                    // The next item is the one after the item this mark finished.
                    nextRouteItem = RouteHelper.Next(LastRouteItem, true);
                }
                else
                {
                    
                    // No item finished by this mark: when the current item is in CacheRoute but
                    // not in CurRoute, and the mark is CurRoute's first station, this segment is
                    // started like a new route. The method returns in every case here.
                    if (
                        CurRoute?.Routes.Where(x => x != null ? x.EqualsWithCloneFrom(CurRouteItem) : false).Any() == false &&
                        CacheRoute?.Routes.Where(x => x != null ? x.EqualsWithCloneFrom(CurRouteItem) : false).Any() == true
                       )
                    {
                        var headMark = CurRoute?.Stations?.FirstOrDefault()?.MarkPointValueMirror;
                        if (headMark == mark)//後台是從進入後才開始計算運算，起點才需要單獨適時啟動
                        {
                            // Stricter than the first start: the current item is kept only if it
                            // is unfinished and UseRatio is still below EndRatio.
                            CurRouteItem = CurRouteItem != null && !(CurRouteItem?.Completed ?? false) && CurRouteItem?.UseRatio < CurRouteItem?.EndRatio ? CurRouteItem : CurRoute.Routes.FirstOrDefault();
                            LastRouteItem = CurRouteItem;

                            //這些是第一次，不需要計算
                            CurRouteItem.InStation.EnterStationEventTrigger(this);
                            CurRouteItem.InStation.LeaveStationEventTrigger(this);
                            CurRouteItem.Path.EnterPathEventTrigger(this);

                            SafeRun(() =>
                            {
                                EnterNewRouteEvent?.Invoke(this, new EnterNewRouteEventArgs(null, CurRouteItem));
                            });

                            if (EnterNewRouteEvent?.GetInvocationList().Length > 0)
                            {
                                var list = EnterNewRouteEvent?.GetInvocationList().Select(x => x.Target?.ToString()).ToList();
                                int eventCount = (list == null ? 0 : list.Where(x => !x.EndsWith("AllData")).Count());
                                if (DockingInfoEntity["EnterNewRouteEvent"] != null)
                                {
                                    DockingInfoEntity["EnterNewRouteEvent"].Count += eventCount;
                                    DockingInfoEntity["EnterNewRouteEvent"].Trigger = true;
                                }
                            }
                        }
                    }

                    return;
                }

                //找下一個位置
                if (nextRouteItem != null)
                {
                    //計算下一個
                    nextRouteItem.UseRatio = 0;
                    // The distance of the item being left is added to the global total before
                    // CurRouteItem is replaced. The next item's UseRatio was reset to 0 so it
                    // starts from its beginning.
                    if (CurRouteItem != null)
                        Global.Instance.DistanceTotalValue += CurRouteItem.Distance;

                    CurRouteItem = nextRouteItem;
                    //不能有結束的牽涉
                    CurRouteItem.InStation.EnterStationEventTrigger(this);
                    CurRouteItem.InStation.LeaveStationEventTrigger(this);
                    CurRouteItem.Path.EnterPathEventTrigger(this);

                    SafeRun(() =>
                    {
                        // Unlike the start case, the event carries both the item left
                        // (LastRouteItem) and the new item.
                        EnterNewRouteEvent?.Invoke(this, new EnterNewRouteEventArgs(LastRouteItem, CurRouteItem));
                    });
                    if (EnterNewRouteEvent?.GetInvocationList().Length > 0)
                    {
                        var list = EnterNewRouteEvent?.GetInvocationList().Select(x => x.Target?.ToString()).ToList();
                        int eventCount = (list == null ? 0 : list.Where(x => !x.EndsWith("AllData")).Count());
                        if (DockingInfoEntity["EnterNewRouteEvent"] != null)
                        {
                            DockingInfoEntity["EnterNewRouteEvent"].Count += eventCount;
                            DockingInfoEntity["EnterNewRouteEvent"].Trigger = true;
                        }
                    }
                }
                else
                {
                    //路线已經完成
                    var last = CurRoute?.Routes?.LastOrDefault();

                    //找與實際有終點符合，但是走的精度上，不吻合，則依據目前位置強制結束路線
                    if (last?.OutStation?.MarkPointValueMirror == mark)
                    {
                        // The mark equals the final out station but the current item is not the
                        // last, so the AGV ended short in precision. Only
                        // ForceFinishedTaskWhenLast jumps it to the last item.
                        if (CurRouteItem != last)
                        {
                            if(ForceFinishedTaskWhenLast)
                            CurRouteItem = last;
                        }
                    }

                    // Arrival at the current item's out station is signalled whether or not the
                    // route ends here.
                    CurRouteItem.OutStation.EnterStationEventTrigger(this);

                    // LastRouteItem is not the cached route's last item, so CurRoute is a segment
                    // of a longer cached route.
                    if (CacheRoute != null && LastRouteItem != null && !LastRouteItem.EqualsWithCloneFrom(CacheRoute.Routes.LastOrDefault()))
                    {
                        // Segment end reached: mark the split finished, stop the virtual AGV if
                        // the item needs a split, wait, and complete the item and route. Then snap
                        // the view, set the heading first if the item exits here, and report the
                        // next cached item with RouteFinishedEvent.
                        if (CurRouteItem?.OutStation == CurRouteEndStation)
                        {
                            SplitRouteFinished = true;

                            if (CurRouteItem.NeedSplit)
                            {
                                if (AgvVirtual != null)
                                    (AgvVirtual as AgvVirtual).Status = Model.Simulator.AgvVirtual.StatusEnum.Stop;
                            }

                            Waiting = true;
                            CurRouteItem.UseRatio = CurRouteItem.EndRatio;
                            CurRouteItem.Completed = true;
                            CurRoute.Finished = true;
                            View.StopAnimate();
                            var st = Model.API.GetStation(mark);
                            if (st != null)
                            {
                                if (CurRouteItem.OutMark == mark)
                                {
                                    double angle = GeometryHelper.AngleToRadian((double)CurRouteItem.Decision.TargetAgvAngle);
                                    View.Radian = angle;
                                }
                                View.Move(st.View.KeyPoint);
                            }

                            SafeRun(() =>
                            {
                                RouteFinishedEvent?.Invoke(this, new RouteFinishedEventArgs(true, CurRoute, RouteHelper.Next(CacheRoute, CurRouteItem)));
                            });

                            CalcLockAreas();

                            if (RouteFinishedEvent?.GetInvocationList().Length > 0)
                            {
                                var list = RouteFinishedEvent?.GetInvocationList().Select(x => x.Target?.ToString()).ToList();
                                // Same subscriber count as the enter event, here added to the
                                // RouteFinishedEvent docking entry.
                                int eventCount = (list == null ? 0 : list.Where(x => !x.EndsWith("AllData")).Count());
                                if (DockingInfoEntity["RouteFinishedEvent"] != null)
                                {
                                    DockingInfoEntity["RouteFinishedEvent"].Count += eventCount;
                                    DockingInfoEntity["RouteFinishedEvent"].Trigger = true;
                                }
                            }
                        }
                        else
                        {
                            // Not at the segment end: the AGV only waits and snaps to the station,
                            // and no event is raised.
                            Waiting = true;
                            View.StopAnimate();
                            var st = Model.API.GetStation(mark);
                            if (st != null)
                                View.Move(st.View.KeyPoint);
                        }
                    }
                    else
                    {
                        // The whole cached route ends at the current out station. Run distance in
                        // world units is added to the totals, the AGV is placed and turned at the
                        // station, and it is added to AgvOns if absent. The cached route is marked
                        // finished and killed. When the out station differs, nothing in this
                        // branch runs.
                        if (CurRouteItem.OutStation == CacheRoute?.Routes?.LastOrDefault()?.OutStation)
                        {
                            View.StopAnimate();
                            CurRouteItem.UseRatio = CurRouteItem.EndRatio;
                            CurRoute.Radio = 1;
                            SplitRouteFinished = false;

                            if (CacheRoute != null)
                            {
                                Model.API.TotalRunDistance += Model.API.ToWorldSize(CacheRoute.Distance);                                   //實際總距離
                                AgvInfo.Distance += Model.API.ToWorldSize(CacheRoute.Distance);                                             //Agv資訊
                                double angle = GeometryHelper.AngleToRadian((double)CurRouteItem.Decision.TargetAgvAngle);
                                View.Move(CurRouteItem.OutStation.View.KeyPoint);
                                this.View.Radian = angle;
                                if (CurRouteItem.OutStation?.AgvOns?.IndexOf(this) == -1)
                                    CurRouteItem.OutStation?.AgvOns?.Add(this);

                                //End ------------------------------------------
                                CacheRoute.Finished = true;
                                CacheRoute?.Kill(false);
                            }

                            CalcLockAreas();
                            // Clearing LastRouteItem skips the location update below, since the
                            // route is over.
                            LastRouteItem = null;
                            CurRoute.Finished = true;

                            SafeRun(() =>
                            {
                                RouteFinishedEvent?.Invoke(this, new RouteFinishedEventArgs(true, CurRoute, RouteHelper.Next(CacheRoute, CurRouteItem)));
                            });

                            if (RouteFinishedEvent?.GetInvocationList().Length > 0)
                            {
                                var list = RouteFinishedEvent?.GetInvocationList().Select(x => x.Target?.ToString()).ToList();
                                int eventCount = (list == null ? 0 : list.Where(x => !x.EndsWith("AllData")).Count());
                                if (DockingInfoEntity["RouteFinishedEvent"] != null)
                                {
                                    DockingInfoEntity["RouteFinishedEvent"].Count += eventCount;
                                    DockingInfoEntity["RouteFinishedEvent"].Trigger = true;
                                }
                            }


                        }
                    }
                }

                // After an ordinary step, the location is set to the finished item's out mark
                // point. With a Decision, lock areas are recomputed and the view animates from its
                // key point to the item's position at the target heading. This method resets
                // SplitRouteFinished only at cached route end, so after a segment end this update
                // is skipped until then.
                if (LastRouteItem != null && !SplitRouteFinished)
                {
                    this.Location.SetLocation(LocationInfo.LocationTypeEnum.OnMarkPoint, (LastRouteItem as IRouteItem).OutStation.MarkPoint);
                    if ((LastRouteItem as IRouteItem).Decision != null)
                    {
                        var curLocation = LastRouteItem.GetPosition();
                        double angle = GeometryHelper.AngleToRadian((double)(LastRouteItem as IRouteItem).Decision.TargetAgvAngle);
                        SafeCalcLockAreas();
                        //如果為交通控制的區段，就走Route的點，不強制依照站點設置
                        bool passedFlag = false; 
                        // Traffic-control paths keep the current heading and skip the animation,
                        // so the station setting does not override the route's own points.
                        if (LastRouteItem?.Path?.DontCalcStationInfo == true)
                        {
                            angle = View.Radian;
                            passedFlag = true;                            
                        }

                        if(!passedFlag)
                            View.AnimateMove((
                                View.KeyPoint,
                                curLocation.Item1,
                                angle,
                                AnimateFrameRate));
                    }
                }
            }
            //處理預計算
            if ((AdvanceCalcRouteCount != 0 || AdvanceCalcRouteDistance != 0))
            {
                // Pre-planning applies only while CurRoute's last item is not the current one and
                // does not end where the cached route ends, that is, while more cached route lies
                // beyond this segment.
                if (CurRoute.Count > 0 && CurRouteItem != null)
                {
                    if (CurRoute?.Routes.LastOrDefault()?.EqualsWithCloneFrom(CurRouteItem) == false
                        && CurRoute?.Routes.LastOrDefault()?.OutStation != CacheRoute?.Routes.LastOrDefault()?.OutStation)
                    {
                        var cmd = false;
                        var cnt = 0;
                        var dis = 0.0;
                        var location = new List<IStation>();
                        // Counts items and sums world distance from the current item to the end of
                        // CurRoute, collecting their stations.
                        foreach (var item in CurRoute)
                        {
                            if (item.EqualsWithCloneFrom(CurRouteItem) || cmd)
                            {
                                cmd = true;
                                cnt++;
                                dis += Model.API.ToWorldSize(item.Distance);

                                location.Add(item.InStation);
                                location.Add(item.OutStation);
                            }
                        }

                        // && binds tighter than ||, so either limit may trigger planning, and a
                        // zero limit is off. For example, with a count limit of 3 and 2 items
                        // left, resource points are planned from the current item's in station.
                        if (AdvanceCalcRouteCount != 0 && cnt != 0 && cnt <= AdvanceCalcRouteCount ||
                            AdvanceCalcRouteDistance != 0 && dis != 0 && dis <= AdvanceCalcRouteDistance)
                        {
                            location = location.Distinct().ToList();
                            PlanRouteResPoint(CurRouteItem.InStation);
                        }
                    }
                }
            }
        }

        #region 3-1.畫面更新
        /// <summary>
        /// Chooses the status flags: WithoutRoute when there is no cached route or it is empty.
        /// Otherwise the flags are RouteAndWaitting or RouteAndRunning according to Waiting, plus
        /// Renavigate when asked. The flags reach the view only if it is an AgvView, and the view
        /// is then invalidated.
        /// </summary>
        public void RefreshView(bool renavigate = false)
        {
            StatusViewEnum viewEnum = StatusViewEnum.None;
            if (CacheRoute == null || CacheRoute.Empty)
                viewEnum |= StatusViewEnum.WithoutRoute;
            else
            {
                if (renavigate)
                {
                    viewEnum |= StatusViewEnum.Renavigate;
                }

                //  (當前非作業模式)
                if (Waiting)
                {
                    viewEnum |= StatusViewEnum.RouteAndWaitting;
                }
                else
                {
                    viewEnum |= StatusViewEnum.RouteAndRunning;
                }
            }

            (View as AgvView)?.SetRefreshView(viewEnum);

            this.View?.SafeInvalidate();    // (刷新Agv畫面)
        }
        #endregion

        #region 動作
        /// <summary>
        /// Station the AGV is working on; null when none.
        /// </summary>
        public IStation WorkingOn { get; set; } = null;
        /// <summary>
        /// True exactly while a renavigation cancellation source exists.
        /// </summary>
        public bool Navigating { get => renavigateCTS != null; }
        #endregion
    }
}
