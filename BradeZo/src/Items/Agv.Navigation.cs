using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Model.TaskInfo;
using BradeZo.Model.Commu;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;

using BradeZo.Viewer.View.Controls;
using Newtonsoft.Json;
using BradeZo.Modules.Algorithm;
using static BradeZo.View.Widgets.RouteLine;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Diagnostics;
using System.Xml.Linq;
using System.Media;
using System.Threading.Tasks;
using Agv = BradeZo.Items.Agv;
using Task = System.Threading.Tasks.Task;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    using HashIndex = Int32;
    using static DalmeTo.AccessHelper;
    using System.Net.Http;

    public partial class Agv : Item, IAgv, ICargoAreaOwner
    {
        #region 前方PBS警戒

        /// <summary>
        /// 前方PBS警戒计算
        /// </summary>
        public void FrontPBSCheck()
        {
            // When PBS is disabled the status and intersections from the last pass are left as
            // they were.
            if (!Global.Instance.EnablePBS)
                return;
            var view = View as AgvView;

            view.RouteLineCalc();

            // Cleared on every pass so the count below reflects only this pass.
            view.FrontPBSLine.Intersections.Clear();
            Global.Instance.Agvs.Foreach(agvOther =>
            {
                if (agvOther == this)
                    return false;

                var otherView = agvOther.View as AgvView;

                var intersect = view.FrontPBSLine.DetectIntersect(otherView.BoundLine);
                var intersect1 = view.FrontPBSLine.DetectIntersect(otherView.BackPBSLine);
                var intersect2 = view.FrontPBSLine.DetectIntersect(otherView.FrontPBSLine);
                // The three checks run in this order and each overwrites CurPBSStatus, so
                // CrashFrontLine wins over CrashBackLine, which wins over CrashBody. Across
                // vehicles, the last vehicle visited that has any hit sets the final status, while
                // the intersections from all vehicles are collected together.
                if (intersect?.Count > 0)
                {
                    CurPBSStatus = PBSStatusEnum.CrashBody;
                    view.FrontPBSLine.Intersections.AddRange(intersect);
                }
                if (intersect1?.Count > 0) 
                {
                    CurPBSStatus = PBSStatusEnum.CrashBackLine;
                    view.FrontPBSLine.Intersections.AddRange(intersect1);
                }
                if (intersect2?.Count > 0)
                {
                    CurPBSStatus = PBSStatusEnum.CrashFrontLine;
                    view.FrontPBSLine.Intersections.AddRange(intersect2);
                }
                return false;
            });
           
            if (view.FrontPBSLine.Intersections.Count>0)
            {
                try
                {
                    // Handler exceptions are traced and never propagated to the caller.
                    PBSDetectEvent?.Invoke(this, new PBSDetectEventArgs(CurPBSStatus));
                }
                catch (Exception e)
                {
                    Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                }
            }
            else
            {
                try
                {
                    // Recover is raised only when the status compares above None, and the status
                    // then becomes Recover. Whether a later clear pass raises it again depends on
                    // where Recover sits in the enum.
                    if (CurPBSStatus > PBSStatusEnum.None)
                    {
                        PBSDetectEvent?.Invoke(this, new PBSDetectEventArgs(PBSStatusEnum.Recover));
                        CurPBSStatus = PBSStatusEnum.Recover;
                    }
                    else
                        CurPBSStatus = PBSStatusEnum.None;
                }
                catch (Exception e)
                {
                    Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                }
            }
        }
        #endregion

        #region 算法

        /// <summary>
        /// 重规划接口
        /// </summary>
        /// <param name="target"></param>
        public async Task Renavigate(ITaskEntity taskFrom=null, IMarkPoint target = null)
        {
            if (Global.Instance.UseExAlgorithm)
            {
                try
                {
                    // The request is sent when the algorithm file is absent or an RPC client
                    // exists. Any exception in this branch is swallowed by the empty catch.
                    if (!File.Exists(Global.Instance.ExNavigateAlgorithm) || CommandRunHelper.ClientRPCObj != null)
                    {
                        IMarkPoint targetMarkPoint = null;
                        // Target order: the explicit target, then the task's TargetMark station,
                        // then the cached route's target. With none of these, nothing is sent.
                        if (target == null)
                        {
                            if (taskFrom!=null && taskFrom.TargetMark!="")
                            {
                                targetMarkPoint = BradeZo.Model.API.GetStation(taskFrom.TargetMark)?.MarkPoint;
                            }
                            if (targetMarkPoint == null)
                            {
                                if (CacheRoute?.TargetStation != null)
                                    targetMarkPoint = CacheRoute?.TargetStation?.MarkPoint;
                            }
                        }
                        else
                            targetMarkPoint = target;
                        if (targetMarkPoint == null)
                            return;
                        var mustTmp = new List<string>();
                        if (MustCrossStations?.Count > 0)
                            mustTmp.AddRange(MustCrossStations);
                        mustTmp = mustTmp.Distinct().ToList();
                        JObject cmd = new JObject();
                        cmd.Add(new JProperty("cmd", "route"));
                        // Without a task the request carries Guid.Empty as its id and no task info.
                        cmd.Add(new JProperty("id", taskFrom?.UUID ?? Guid.Empty));
                        cmd.Add(new JProperty("agv", Name));
                        cmd.Add(new JProperty("datetime", DateTime.Now));
                        cmd.Add(new JProperty("dest", targetMarkPoint.MarkPointValueMirror));
                        cmd.Add(new JProperty("throughStas", string.Join(",", mustTmp)));
                        cmd.Add(new JProperty("bypassStas", string.Join(",", new List<string>())));
                        cmd.Add(new JProperty("TaskInfo", taskFrom?.TaskInfo));
                        // The RPC client takes priority and gets a typed payload without the "cmd"
                        // and "datetime" fields. Otherwise the static client receives the JSON
                        // command.
                        if(CommandRunHelper.ClientRPCObj != null)
                        {
                            var iinfo = new CreateTaskInfo
                            {
                                agv = Name,
                                id = (taskFrom?.UUID ?? Guid.Empty).ToString(),
                                dest = targetMarkPoint.MarkPointValueMirror,
                                throughStas = string.Join(",", mustTmp),
                                bypassStas = string.Join(",", new List<string>()),
                                TaskInfo = taskFrom?.TaskInfo?.ToString(),
                            };
                            await CommandRunHelper.ClientRPCObj?.CreateTask(JsonConvert.SerializeObject(iinfo));
                        }
                        else await DalmeTo.Program.ClientFunc.CreateTaskStatic(cmd.ToString());
                    }
                }
                catch { }
            }
            else
            {
                // A finished task is only re-planned if it ended by Kill.
                if (taskFrom?.Status == TaskStatusEnum.Finished && taskFrom.Reason != TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Kill)
                    return;

                // renavigateCTS is a single-run guard: while one re-planning is running, any
                // further call returns at once without queuing. It is only cleared by the
                // continuation or the catch below.
                if (renavigateCTS == null)
                {
                    renavigateCTS = new CancellationTokenSource();
                }
                else
                {
                    return;
                }
                try
                {
                    await Task.Run(async () =>
                    {
                        await CreateTask(taskFrom, target);
                        return (IViViItem)null;
                    }, renavigateCTS.Token).ContinueWith(task =>
                    {
                        renavigateCTS.Dispose();
                        renavigateCTS = null;

                    }, TaskContinuationOptions.NotOnCanceled);
                }
                catch { renavigateCTS?.Cancel(); renavigateCTS = null; }
            }
        }
        #region 检测最前方是否有旁路点撤离，若有则直接停止
        /// <summary>
        /// 检测最前方是否有旁路点撤离，若有则直接停止
        /// </summary>
        public void WithByPassCheck()
        {
            try
            {
                var stations=new List<string>();
                if (BypassStation != null)
                    stations.Add(BypassStation.Mark);
                if (MustCrossStations?.Count > 0)
                    stations.AddRange(MustCrossStations);
                stations=stations.Distinct().ToList();
                if(stations?.Count>0)
                {
                    bool chk = false;
                    foreach(var mark in stations)
                    {
                        var stationTmp = BradeZo.Model.Global.Instance.GetStation(mark);
                        if (stationTmp == null)
                            continue;
                        // Throws when CacheRoute is null, which the catch turns into WithBypass =
                        // false.
                        var ritem = CacheRoute.Routes.Where(x => x.InStation == stationTmp && x.Completed == false).FirstOrDefault();
                        if(ritem!= null)
                        {
                            // The first uncompleted item entering the station is marked for
                            // splitting, and the split count is reset so it is recomputed.
                            ritem.NeedSplit = true;
                            NeedSplitCount = null;
                            chk = true;
                        }
                    }
                    // WithBypass is true only if at least one bypass or must-cross station still
                    // lies ahead on the cached route.
                    if (chk)
                        WithBypass = true;
                    else
                        WithBypass = false;
                }
                else
                    WithBypass = false;
            }
            catch { WithBypass = false; }
        }
        #endregion

        /// <summary>
        /// 路径规划
        /// 弃用旧的路径规划算法，采用新的算法
        /// </summary>
        public void Process()
        {
            // not built: written against a planner that exists nowhere (Global.StationFindPath, PathFinder, PBSBlockControl, ForceStationMatch, ChkSplitPath …; README)
#if UNBUILT_MODEL
            // The token passed to Task.Run only stops a task that has not started yet. The body
            // never checks it, so a planning pass already running is not interrupted by this
            // Cancel.
            if (routeTask != null)
                cancellationTokenSource.Cancel();
            var recordTime = DateTime.Now;

            cancellationTokenSource = new CancellationTokenSource();
            // The external request is started without being awaited, and internal planning below
            // still runs.
            if (Global.Instance.UseExAlgorithm)
            {
                var ts=Task.Run(async() =>
                {
                    await ExCreateTask(false);
                });
            }
            routeTask = Task.Run(async () =>
                {
                    // The stage markers record how far the background pass got, so a stuck pass
                    // can be located.
                    ProcessStageCurrent = "0";
                    // Full planning runs only when the counter is a multiple of 5; other calls
                    // only advance it. For example, a call at 0 plans and moves the counter to 1,
                    // calls at 1 to 4 only increment, and 5 plans again. At 0, 20, 40 and so on
                    // PathFinderTime is also reset.
                    if (API.iTryProc%5==0)
                    {
                        if (API.iTryProc%20==0)
                        { PathFinderTime = 0; }
                        API.iTryProc++;
                        WithBypass = false;

                        ProcessStageCurrent = "0.1";
                        /*
                         * 寻路之前再检测一次前方是否有旁路点清除状态
                         */
                        WithByPassCheck();
                        await PBSBlockControl.IgnoreAreaPurge();

                        ProcessStageCurrent = "0.2";
                        var bkReasonTmp = CurrentBlockReason;

                        ProcessStageCurrent = "0.3";
                        Global.Instance.StationFindPath(this,
                                out var route,
                                out var usedParkingStation,
                                bkReason:CurrentBlockReason,
                                bkReasonNext:null,
                                bkAgv:null,
                                needRetFullLine:false,
                                frontStationTmp:StationShouldBeAt);

                        ProcessStageCurrent = "0.4";

                        BradeZo.Model.API.LogPath(Global.Instance.PathFinder.RouteCache.ViVi);
                        // If planning is still in progress the found route is dropped. The resets
                        // of WithBypass, NowPlanning and the route stations at the end of this
                        // branch are skipped.
                        if (Planning)
                        {
                            ProcessStageCurrent = "0.5";
                            PathFinderTime = 0;
                            return;
                        }
                        else
                        {
                            ProcessStageCurrent = "0.6";
                            if (PathFinderTime>0)
                                BradeZo.Model.API.statisticsPathFinderCount("t1", PathFinderTime);

                            if (route != null)
                                route.BuildDirectionDecorations = true;

                            if (CacheRoute?.ViVi?.Parent != null)
                            {
                                ProcessStageCurrent = "0.7";
                                NowPlanning = false;
                                StationShouldBeAt = null;
                                CurRouteStartStation = null;
                                CurRouteEndStation = null;
                                NeedPlan = true;

                                CacheRoute?.ViVi?.Parent.Children.Remove(CacheRoute?.ViVi);
                            }
                            ProcessStageCurrent = "0.8";
                            if (route?.ViVi?.Parent != null)
                            {
                                ProcessStageCurrent = "0.9";
                                route.ViVi.Parent.Children.Remove(route.ViVi);
                            }
                            ProcessStageCurrent = "1.0";
                            CacheRoute = route;
                            // A null route leaves CacheRoute null and also skips the trailing
                            // state resets.
                            if (CacheRoute == null)
                                return;
                            else
                                CacheRoute.DoingWithRoute();
                            CacheRoute.Start(Global.Instance.PathFinder.RouteCache);
                            CacheRoute.View.Visibility = Visibility.Visible;

                            ProcessStageCurrent = "1.1";

                            BypassStation = null;

                            // usedParkingStation is dereferenced without a check. PBSDontConnect
                            // is only ever set to true here.
                            if (usedParkingStation.ResourcePoint?.Count > 1)
                                PBSDontConnect = true;

                            CacheRoute.Task = EffectiveTaskEntity;
                            // Without a task target, the last station of the new route becomes the
                            // target.
                            CacheRoute.TargetStation = EffectiveTaskTargetStation ?? CacheRoute.Stations?.LastOrDefault();
                            if (BypassStation != null)
                            {
                                if (BypassStation.Station == CacheRoute.TargetStation)
                                    CacheRoute.TargetStation = EffectiveTaskTargetStation;
                            }
                            /*
                             * 需要暂时避让到旁路点的时候, 会设置当前任务的终点为该暂时旁路点, 设置好了之后后续导航任务会自动使用这个前往这个点, 需要务必注意设置好目的地并且"不要忘记设置回去",否则该任务会被该暂时旁路点覆盖
                             * 设置暂时旁路点的时候可以通过"获取旁路点工具"
                             * 对于需要避让到旁路点的判断一般包括当agv长时间等待在同一个站点且前方站点已经存在车辆等待的情况下避让到旁路点!
                             */

                            if (MustCrossStations?.Count > 0)
                            {
                                // Unknown marks are skipped. The list is cleared after use, so
                                // must-cross stations apply to one planning pass only.
                                List<IStation> mustC = new List<IStation>();
                                foreach(var mark in MustCrossStations.Distinct())
                                {
                                    var stl = Global.Instance.GetStation(mark);
                                    if (stl == null)
                                        continue;
                                    mustC.Add(stl);
                                }
                                CacheRoute?.ForceStationMatch(
                                            () => CurRouteItem,
                                            mustC,
                                            BypassStation?.Station
                                            );
                                MustCrossStations.Clear();
                            }

                            // Splitting runs after the forced stations are matched, so it sees the
                            // final station sequence.
                            CacheRoute.ChkSplitPath(true);//细分算法, 将路径分段, 以便管理
                            Global.Instance.BindNewCacheRouteEvent?.Invoke(
                                new IAgvRouteEventArgs(this, CacheRoute)
                                );

                            ProcessStageCurrent = "2.0";

                            if (BradeZo.Model.API.BypassMeetEvent != null)
                                await API.BypassMeetEvent();
                        }

                        WithBypass = false;
                        NowPlanning = false;
                        StationShouldBeAt = null;
                        CurRouteStartStation = null;
                        CurRouteEndStation = null;
                    }
                    else
                    {
                        /*
                         * 寻路之前再检测一次前方是否有旁路点清除状态
                         */
                        WithByPassCheck();
                        API.iTryProc++;
                    }
                }, cancellationTokenSource.Token)
                .ContinueWith(task =>
                {
                });
#else
            // The vehicle's control loop, one pass every 500 ms until processBreakFlag is set. It
            // starts a re-navigation when the cached route is missing or blocked for too long, and
            // plans (reserves and sends) the next segment whenever NeedPlan is set.
            if (routeTask != null)
                cancellationTokenSource.Cancel();
            DateTime recordTime = DateTime.Now;
            cancellationTokenSource = new CancellationTokenSource();
            routeTask = Task.Run(async () =>
            {
                while (!processBreakFlag)
                {
                    try
                    {
                        // With the kernel navigating, its own loop plans and re-navigates.
                        if (Global.Instance.UseExAlgorithm && (File.Exists(Global.Instance.ExNavigateAlgorithm) || Global.Instance.UseDllEx))
                        {
                            await Task.Delay(500);
                            continue;
                        }
                        bool noRoute = Tasks.Count > 0 && (CacheRoute == null || CacheRoute.Count == 0);
                        if (CacheRoute?.Task == null && Tasks.Count == 0 && Waiting)
                            Waiting = false;
                        // Both clocks restart while the vehicle has something runnable, so they
                        // count the seconds it has been stuck.
                        if (!Waiting && !noRoute)
                        {
                            LastControlTime = DateTime.Now;
                            RenavigateRecordTime = DateTime.Now;
                        }
                        TrafficJamTimeReal = RenavigateRecordTime.Subtract(DateTime.Now).Duration().TotalSeconds;
                        TrafficJamTime = LastControlTime.Subtract(DateTime.Now).Duration().TotalSeconds;

                        // A push task ends 10 s after the vehicle that pushed has nothing to do.
                        if (TrafficJamTimeReal > 10 && PushAgv != null && Tasks.Where(x => x.TaskInfo?.ToString() == "推挤任务").Any())
                        {
                            if (PushAgv.CacheRoute?.Empty != false && PushAgv.Tasks?.Count == 0)
                            {
                                PushAgv = null;
                                KillPushTask = (true, DateTime.Now);
                            }
                        }
                        if (KillPushTask.Item1 && Waiting)
                        {
                            foreach (var t in Tasks.Where(x => x.TaskInfo?.ToString() == "推挤任务").ToList())
                                TaskKill(t);
                            KillAllRoute(true);
                            KillPushTask = (false, DateTime.Now);
                        }
                        // A bypass station expires 10 s after its last use while the vehicle waits
                        // or is idle.
                        if (BypassStation != null)
                        {
                            if (Waiting || Tasks.Count == 0)
                            {
                                if (BypassStation.CreateTime.Subtract(DateTime.Now).Duration().TotalSeconds > 10)
                                    BypassStation = null;
                            }
                            else BypassStation.CreateTime = DateTime.Now;
                        }

                        // A blocker that left the station it blocked from may have freed the way.
                        bool cause = BlockAgvs.Any(x => x.Key?.AgvOn != x.Value);

                        if ((SplitRouteFinished || TrafficJamTime > TrafficJamTimeTimeout || ImmediatelyRenavigation > 0) && !Navigating)
                        {
                            bool renavigate = false;
                            if (ImmediatelyRenavigation > 0)
                                ImmediatelyRenavigation--;
                            if ((CacheRoute == null || CacheRoute.Count == 0) && TrafficJamTime >= 5)
                                renavigate = true;
                            IBlockReason blockReason = CacheRoute == null ? null : RouteHelper.LockResPoint(CacheRoute, true, this);
                            if (Waiting && blockReason != null && blockReason.Suppose != RouteHelper.Suppose.None && TrafficJamTimeReal > 10
                                && recordTime.Subtract(DateTime.Now).Duration().TotalSeconds >= TrafficJamTimeTimeout)
                            {
                                recordTime = DateTime.Now;
                                var blockAgvs = blockReason.GetBlockAgvs(this) ?? new List<IAgv>();
                                var usedAgvs = new List<IAgv>() { this };
                                double totalTrafficTime = GetTotalTrafficTime(this, ref usedAgvs, blockAgvs);
                                // Blockers that are all moving on tasks of their own are waited for.
                                if (blockAgvs.Count == 0 || blockAgvs.Any(x => x.Waiting || x.Tasks.Count == 0))
                                {
                                    // After CancelRouteOverTime the path leaving the current station is
                                    // forbidden for a new search; otherwise a bypass is sought once the
                                    // jam along the blocking chain reaches half of it.
                                    var curStation = Location?.OnMarkPoint?.RelationSta;
                                    var linkToOut = CacheRoute?.Routes?.Where(x => x.InStation == curStation)?.FirstOrDefault()?.Path;
                                    if (TrafficJamTimeReal >= CancelRouteOverTime && linkToOut != null && TemporaryForbiddenPath.IndexOf(linkToOut) == -1)
                                    {
                                        TemporaryForbiddenPath.Add(linkToOut);
                                        if (curStation.PathInfos.Select(x => x.Path).All(x => TemporaryForbiddenPath.Contains(x)))
                                            TemporaryForbiddenPath.Clear();
                                        renavigate = true;
                                    }
                                    else if (totalTrafficTime >= CancelRouteOverTime / 2 && BypassStation == null && !Tasks.Where(x => x.TaskInfo?.ToString() == "推挤任务").Any()
                                        && SearchBypassWay(!AutoBypassAvoidPocket, blockAgvs.FirstOrDefault()))
                                    {
                                        blockAgvsTmp = blockAgvs;
                                        renavigate = true;
                                    }
                                }
                            }
                            if (renavigate || NeedRenavigate(blockReason))
                            {
                                if (Waiting || CurRoute == null || CurRoute.Empty)
                                    _ = Renavigate(CacheRoute?.Task ?? Tasks.FirstOrDefault());
                            }
                            else
                            {
                                retryPlanCount++;
                                NeedPlan = true;
                            }
                            SplitRouteFinished = false;
                            LastControlTime = DateTime.Now;
                        }
                        else if (Navigating)
                            LastControlTime = DateTime.Now;

                        if (!noRoute && Waiting && (TrafficJamTimeReal > 5 || cause))
                            NeedPlan = true;
                        if (NeedPlan && !Navigating)
                            PlanRouteResPoint();
                    }
                    catch (Exception e)
                    {
                        Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                    }
                    await Task.Delay(500);
                }
            }, cancellationTokenSource.Token);
#endif
        }

        /// <summary>
        /// These handlers pass AgvStruct events to the server side unchanged.
        /// </summary>
        private void AgvStruct_GenerateNewRouteEvent(object sender, DalmeTo.GenerateNewRouteEventArgs e)
        {
            CommandRunHelper.ServerFunc.GenerateNewRouteInner(e.CacheRoute, e.CurRoute);
        }

        private void AgvStruct_CallWaitingChangedAsyncEvent(object sender, DalmeTo.CallWaitingChangedAsyncEventArgs e)
        {
            CommandRunHelper.ServerFunc.CallWaitingChangedAsyncInner(e.Message);
        }

        private void AgvStruct_CallCreateTaskFromClientAsyncEvent(object sender, DalmeTo.CallCreateTaskFromClientAsyncEventArgs e)
        {
            CommandRunHelper.ServerFunc.CallCreateTaskFromClientAsyncInner(e.Message);
        }

        private void AgvStruct_CallRouteFinishedAsyncEvent(object sender, DalmeTo.CallRouteFinishedAsyncEventArgs e)
        {
            CommandRunHelper.ServerFunc.CallRouteFinishedAsyncInner(e.Message);
        }

        private void AgvStruct_CallTaskFinishedAsyncEvent(object sender, DalmeTo.CallTaskFinishedAsyncEventArgs e)
        {
            CommandRunHelper.ServerFunc.CallTaskFinishedAsyncInner(e.Message);
        }

        private void AgvStruct_CallEnterNewRouteItemAsyncEvent(object sender, DalmeTo.CallEnterNewRouteItemAsyncEventArgs e)
        {
            CommandRunHelper.ServerFunc.CallEnterNewRouteItemAsyncInner(e.Message);
        }

        private void AgvStruct_SetCurRouteAsyncEvent(DalmeTo.IRoute route)
        {
            CommandRunHelper.ServerFunc.SetCurRouteInner(((DalmeTo.AgvStruct)agvStruct).GetRouteStruct(route));
        }

        private void AgvStruct_SetCacheRouteAsyncEvent(DalmeTo.IRoute route)
        {
            CommandRunHelper.ServerFunc.SetCacheRouteInner(((DalmeTo.AgvStruct)agvStruct).GetRouteStruct(route));
        }

        /// <summary>
        /// 计算累计等待时间
        /// </summary>
        /// <returns></returns>
        public double GetTotalTrafficTime(IAgv selfAgv, ref List<IAgv> usedAgvs, List<IAgv> blockAgvs)
        {
            // Sums jam time along the chain of blocking vehicles. Only blockers that are
            // themselves waiting add time. usedAgvs stops cycles and double counting, but selfAgv
            // is not added here, so callers must add it to keep it out of the chain. Example: self
            // 10 s, waiting blocker with 5 s and no blockers of its own, gives 15 s.
            double time = 0;
            time += selfAgv.TrafficJamTimeReal;

            if (blockAgvs?.Count>0)
            {
                foreach (var block in blockAgvs)
                {
                    if (block == null || usedAgvs.Contains(block))
                        continue;

                    usedAgvs.Add(block);

                    if (block.Waiting)
                    {
                        var blockAgvsOfBlock = block?.CurrentBlockReason?.GetBlockAgvs(block);

                        if (blockAgvsOfBlock != null)
                        {
                            // The recursion adds the blocker's own jam time as its selfAgv term,
                            // so it is not added again here.
                            time += GetTotalTrafficTime(block, ref usedAgvs, blockAgvsOfBlock);
                        }
                        else
                            time += block.TrafficJamTimeReal;
                    }
                }
            }

            return time;
        }

        /// <summary>
        /// 获取小车在指定AGV车身中心大小的图形中有多少量小车，传入世界坐标
        /// </summary>
        /// <param name="center"></param>
        /// <returns></returns>
        public int GetAgvCount(Point? center, double radiusReal = 15)
        {
            // A missing centre returns int.MaxValue, so any "fewer than N vehicles" test fails.
            if (center == null)
                return int.MaxValue;
            // The radius is given in world units (15 by default) and converted to pixels to
            // compare with view positions. The vehicle itself is excluded, and the boundary counts
            // as inside.
            var radius = radiusReal.ToPixelSize(); //计算距离判断，15米，判断

            int cnt = Global.Instance.Agvs
                                     .Where(agv => agv != this &&
                                            center.Value.Dist(agv.View.KeyPoint) <= radius) 
                                     .Count();
            return cnt;
        }
        #region 绕行点的Station


        public BypassStationType BypassStation { get; set; } = null;

        /// <summary>
        /// 前方的车有故障，寻找新的route替代现有的route时，需要寻找新的绕障先知点
        /// </summary>
        /// <param name="canUsePocket"></param>
        /// <param name="firstBlockAgv"></param>
        public bool SearchBypassWay(bool canUsePocket, IAgv firstBlockAgv)
        {
            // No search is made inside the warehouse elevator or while a bypass station is already
            // assigned.
            if (API.InWareHouseElevator)
                return false;
            if (BypassStation != null)
                return false;
            // A search needs the vehicle to be on a mark point that has a relation station.
            if (Location?.OnMarkPoint?.RelationSta != null)
            {
                var relation = Location.OnMarkPoint?.RelationSta;
                searchBypassWayRecord = DateTime.Now;

                //重算路径
                TemporaryForbiddenPath.Clear();


                var s = SearchParkingPoint(this,
                                                         firstBlockAgv, //别人挡它
                                                        null,
                                                        null, //根据车的角度计算与起点的距离，寻找在角点间距最近的绕障站点,
                                                        canUsePocket: canUsePocket);

                if (s != null)
                {
                    BypassStation = new BypassStationType(s);
                    UsedParkingStas.Add(BypassStation.Station);
                    // The cap clears the whole list, including the station just added, so every
                    // parking station becomes selectable again after 8 uses.
                    if (UsedParkingStas.Count >= 8)
                    {
                        UsedParkingStas.Clear();
                    }
                }
                // Returns true whenever a search was made, even if no parking station was found.
                // Only the early exits return false.
                return true;
            }
            return false;
        }
        #endregion

        internal DateTime RenavigateRecordTime2 { get; set; } = DateTime.Now;
        internal DateTime RenavigateRecordTime { get; set; } = DateTime.Now;
        public bool NeedRenavigate(IBlockReason blockReason)
        {
            if (DontReNavigate)
                return false;

            var blockagv =blockReason?.GetBlockAgvs(this);


            #region (旧)这部分载车和不载车的代码应该没啥用了吧？
            // After 6 failed retries, re-planning is forced at most once every 3 seconds.
            // Duration() makes the gap positive regardless of the order of subtraction.
            if (retryPlanCount >= 6)
            {
                var dt1 = RenavigateRecordTime2.Subtract(DateTime.Now).Duration().TotalSeconds;
                if (dt1 >= 3d)
                {
                    RenavigateRecordTime2 = DateTime.Now;
                    return true;
                }
            }

            // An assigned bypass station always asks for re-planning, without any time throttle.
            if (BypassStation != null)
                return true;
            // With no usable cached route, re-planning is allowed at most once every 5 seconds,
            // sharing the RenavigateRecordTime2 stamp with the retry check above.
            if (CacheRoute?.Count == 0 || CacheRoute == null || CacheRoute?.Empty == true)
            {
                var dt1 = RenavigateRecordTime2.Subtract(DateTime.Now).Duration().TotalSeconds;
                if (dt1 >= 5d)
                {
                    if(BypassStation==null || BypassStation?.Used == false)
                    {
                        RenavigateRecordTime2 = DateTime.Now;
                        return true;
                    }
                }
            }
            #endregion

            //CreateTask没有寻路记录
            if (blockReason?.Suppose == RouteHelper.Suppose.Ok && CacheRoute?.Count != 0)
                    return false;
            if (blockReason == null && CacheRoute?.Count != 0)
                return false;

            // The timeout is in seconds and shrinks with the simulator speed. For example, 30 s at
            // rate 3 becomes 10 s.
            var timeout = RenavigateTimeout;
            if (Global.Instance.SimulatorEnable)
                timeout /= Global.Instance.SimulatorRate;
            // RenavigateRecordTime is not reset in this method, so the elapsed time counts from
            // whatever last set it.
            var dt = RenavigateRecordTime.Subtract(DateTime.Now).Duration().TotalSeconds;

            if (dt >= timeout ||
                CacheRoute?.Count == 0 ||
                SplitRouteFinished ||
                !EnableRenavigateCondition)
            {
                // Only a block reason that persists (or an empty route) is evaluated further. A
                // different reason is stored as the new CurrentBlockReason and yields false,
                // unless the vehicle has waited at least 15 s with the condition disabled.
                if (CurrentBlockReason?.Same(blockReason) == true || CacheRoute?.Count == 0)
                {
                    if (!EnableRenavigateCondition)
                    {
                        var dt1 = RenavigateRecordTime2.Subtract(DateTime.Now).Duration().TotalSeconds;
                        bool notAllBlockersMoving = true;
                        // If every blocking vehicle is moving and has a route, no re-planning is
                        // requested, because the way ahead is expected to clear.
                        if (blockagv != null && blockagv.Count > 0)
                        {
                            var movingBlockAgvs= blockagv.Where(x => x != null && x.Waiting == false && x.CacheRoute != null).ToList();
                            if (movingBlockAgvs.Count == blockagv.Count)
                                notAllBlockersMoving = false;
                        }
                        if (notAllBlockersMoving && (dt1 >= 5d || SplitRouteFinished))
                        {
                            RenavigateRecordTime2 = DateTime.Now;
                            return true;
                        }
                    }
                    else
                    {
                        // With no blocking vehicles, blocks caused by the segment length, segment
                        // route count or checkpoint limits do not trigger re-planning. Any other
                        // reason does.
                        if (blockagv?.Count == 0)
                        {
                            //重规划增加最大站距离与最大可驶入路径长度的判断
                            if (blockReason.Suppose == RouteHelper.Suppose.ByMaxSegmentLength ||
                                blockReason.Suppose == RouteHelper.Suppose.ByMaxSegmentRouteCount ||
                                blockReason.Suppose == RouteHelper.Suppose.ByCheckPoint)
                                return false;
                            else
                                return true;
                        }

                        var item = blockReason.RouteItem;
                        if (item != null)
                        {
                            foreach (var agv in blockagv)
                            {
                                // The distance is in world units, from each blocker to the blocked
                                // item's entry station. A blocker far enough away triggers
                                // re-planning, and a waiting blocker also triggers it once its jam
                                // time reaches the limit.
                                var dis = agv.View.KeyPoint.Dist(item.InStation.View.KeyPoint).ToWorldSize();
                                if (!agv.Waiting)
                                {
                                    if (dis >= RenavigateOtherAgvMinBlockDis)
                                        return true;
                                }
                                else if (agv.Waiting)
                                {
                                    if (dis >= RenavigateOtherAgvMinBlockDis)
                                        return true;
                                    if (agv.TrafficJamTimeReal >= RenavigateOtherAgvMinBlockTime)
                                        return true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (TrafficJamTimeReal >= 15 && EnableRenavigateCondition == false)
                        return true;
                    CurrentBlockReason = blockReason;
                    return false;
                }
            }
            return false;
        }

        #region (旧)

        public void ClearAERR()
        {
            lock (_lockRecordAERR)
            {
                RecordAERRInterval_WithoutCargo.Clear();
                RecordAERRInterval_WithCargo.Clear();
            }
        }

        public bool CheckAERR()
        {
            lock (_lockRecordAERR)
            {
                // True only when the no-cargo record has entries with a non-zero sum.
                if (RecordAERRInterval_WithoutCargo.Count == 0)
                    return false;
                if (RecordAERRInterval_WithoutCargo.Sum() == 0)
                    return false;
            }
            return true;
        }

        public double GetAERR()
        {
            lock (_lockRecordAERR)
            {
                var t_l = RecordAERRInterval_WithCargo.Sum();
                var x = RecordAERRInterval_WithoutCargo.Sum();
                if (t_l + x == 0)
                    return 1;
                // Share of no-cargo time, or 1 when both sums are zero. Example: 30 without and 90
                // with cargo gives 0.25.
                return x / (t_l + x);
            }
        }
        #endregion

        #region 重规划
        public bool ChangeRoute(IViViItem roads)
        {
            // A missing or empty route set returns false. A null CacheRoute also ends as false,
            // since building newRoute throws into the outer catch.
            if (roads == null || roads.Routes == null || roads.Routes.Count == 0)
                return false;
            try
            {
                //------------后续小车奔向准备点的新规划直接参考
                var newRoute = new Route(roads, this)
                {
                    Task = CacheRoute.Task,
                    TargetStation = CacheRoute.TargetStation,
                };
                newRoute.CloneFrom = newRoute;
                try
                {
                    //如果不是在桥区，也不是即将进入桥区，另一种说法：如果是桥区外，且下游资源被抢占的情况下(包括进入桥区外的停车处的情况，这样桥上的路口不会被后面接近的小车占用)，暂时不产生新的路径
                    //桥上则反着来，只有桥上的路口被别的小车占用，而自己没有，才会产生新的路径
                    if (BypassStation == null) //载车时，新规划如果新规划距离过远或者新规划出现拐弯等情况，默认不规划
                    {
                        var lockResRef = RouteHelper.LockResPoint(newRoute, true, this);//从blockreason的供锁最远点往前一个站点建立新路径，如果没有阻挡，则供锁最远点为retcomplete的站点
                        var lockResRefBlock = CurrentBlockReason;//原来路径的阻挡点，相当于循环挡车的最近障碍点

                        bool respGo = false;
                        //可以走的站点为空
                        if (lockResRef.LastCanRouteStation != null && lockResRefBlock.LastCanRouteStation == null)
                            respGo = true;
                        else
                        if (lockResRef.LastCanRouteStation != null)
                        {
                            var newReachDist = (int)BradeZo.Model.API.ManhattanDist(lockResRef.LastCanRouteStation.View.KeyPoint, View.KeyPoint);
                            var oldReachDist = (int)BradeZo.Model.API.ManhattanDist(lockResRefBlock.LastCanRouteStation.View.KeyPoint, View.KeyPoint);

                            int curRatioDist = Int32.MaxValue; double newRatioDist = 0;
                            if (CacheRoute?.ViVi?.Parent != null)
                            {
                                if (CacheRoute != null && CacheRoute.Empty == false)
                                    curRatioDist = (int)CacheRoute.GetRatioDist(); //比较繁琐，可以取route对应路径缓存的RatioDist
                                newRatioDist = roads.RatioDistanceTemp;
                            }

                            if (oldReachDist == 0 && newReachDist > 0)
                                respGo = true;
                            else if (newReachDist > oldReachDist)
                                respGo = true;
                            else
                            {
                                // Otherwise the new route is accepted only if its ratio distance
                                // is at most 1.5 times the current one. For example, a current
                                // value of 100 accepts up to 150. Without a displayed cached route
                                // newRatioDist stays 0, so this test never accepts.
                                if (newRatioDist != 0 && newRatioDist <= curRatioDist * 1.5)
                                    respGo = true;
                            }
                        }
                        // A rejected route leaves the current one in place and asks for fresh
                        // planning instead.
                        if (!respGo)
                        {
                            SplitRouteFinished = false;
                            NeedPlan = true;
                            //这种情况直接重规划路径
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ;
                }

                //-------------

                if (CacheRoute != null)
                {
                    // A successful replacement resets the retry counter used by NeedRenavigate.
                    retryPlanCount = 0;
                    var lastStation = CacheRoute?.Stations?.LastOrDefault();

                    // ChangeRouteFlag blocks a nested replacement, and no replacement happens
                    // while planning is in progress.
                    if (ChangeRouteFlag || Planning)
                        return false;

                    ChangeRouteFlag = true;


                    try
                    {
                        //以下两行不要使用Stop方法，不然会导致路线叠加后不显示
                        CacheRoute?.Release(false);
                        CacheRoute?.ReplaceFrom(newRoute, CurRouteItem);//直接替换循环段
                    }
                    catch
                    {
                    }
                    // The flag is cleared even if the release or the replacement threw, because
                    // those exceptions are swallowed above.
                    ChangeRouteFlag = false;


                    SplitRouteFinished = false;
                    CurRouteStartStation = null;
                    CurRouteEndStation = null;

                    // The current segment is removed so the next planning pass starts from the
                    // replaced route.
                    DeleteCurRoute();
                    NeedPlan = true;

                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        #endregion

        #region iAgv的接口封装
        /// <summary>
        /// 记录杀死小车推力时的时间
        /// </summary>
        public (bool, DateTime) KillPushTask { get; set; } = (false, DateTime.Now); 

        /// <summary>
        /// 推力推着的小车
        /// </summary>
        public IAgv PushAgv { get; set; } = null; 

        public TaskResult CurrentTaskResult { get; set; }
        #endregion
        /// <summary>
        /// 载具状态改变的时候的事件部分
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async override Task LetterBox_NewLetterEvent(object sender, NewLetterEventArgs e)
        {
            // not built: written against StatusManager, ExLoadRecovery, Global.Window/LoadRecoveryVehiclePosition and string letters that exist nowhere (README)
#if UNBUILT_MODEL
            //Agv登顶 最外层
            if (e.Letter == "SET[127]")
            {
                // "0" is the only letter that does not refresh the activity time.
                StatusManager.UpdateStatusActiveTime("AGV", Name, "停靠等待任务[Agv登顶]");
            }else if (e.Letter != "0")
            {
                StatusManager.UpdateStatusActiveTime("AGV", Name);
            }
            // Only when load recovery is enabled: the buffer stock is cleared before HasLoaded is
            // set. Awaiting the task keeps the handler from finishing before that is done.
            if (e.Letter == "LDS[4]" || e.Letter == "SET0[4]")
            {
                if (Global.Instance.LoadRecoveryVehiclePosition)
                {
                    //夹取成功地址位确认
                    Global.Instance.Window.AddRemark(Name, "夹取成功地址位确认"+ e.Letter, 0);
                    await Task.Run(async () => {
                        Global.Instance.Window.AddRemark(Name, "夹取成功清除地址信息[清除成功]地址为：[WADR]" , 0);
                        await ExLoadRecovery.ClearBufferStock(CurrentTask, CurrentRouteItem);
                        HasLoaded = true;
                        ExLoadRecovery.SetIsNew(false);
                    });
                }
            }
            else if (e.Letter == "SET0[5]")
            {
                if (Global.Instance.LoadRecoveryVehiclePosition)
                {
                    //放车成功地址位确认
                    Global.Instance.Window.AddRemark(Name, "放车成功地址位确认" + e.Letter, 0);
                    await Task.Run(() =>
                    {
                        // The stored address is logged before UpdateBufferStock runs, so the
                        // remark shows the value from before the update.
                        Global.Instance.Window.AddRemark(Name, $"放车成功清除地址信息[存储地址]你上次放车地址为：[{ ExLoadRecovery.GetBufferStock()?["currentAddr"] }]", 0);
                        ExLoadRecovery.UpdateBufferStock();
                        HasLoaded = false;
                    });
                }
            }
#endif
            await OnLetterArrive(sender, e);
        }
        #region 可控制AGV装载从站台取回的Pallet【现暂时只考虑只有一个工作区域的情况】
        public void ResourceManagersAdd(IResourceOwner owner, IStation prepare, IStation request, IStation release, int idx)
        {
            ResourceManager resourceM = new ResourceManager()
            {
                ResourceOwner = owner,
                User = this,
                PrepareStation = prepare,
                RequestStation = request,
                ReleaseStation = release,
                ResourcePointIndex = idx
            };
            // The old entries for this owner are collected before the new one is added, so the new
            // entry is kept and each owner ends up with one manager.
            var Remove = ResourceManagers.Where(x => x.ResourceOwner == owner).ToList();
            ResourceManagers.Add(resourceM);
            ResourceManagers.RemoveRange(Remove);
        }
        #endregion

        /// <summary>
        /// 记录临时的障碍点的供锁以及vx信息
        /// 用来给后面有人正好规划过来的情况使用
        /// </summary>
        public RouteHelper.TempletePathRatioCache TempletePathRatioCache { get; set; }

        #region 删除当前路段
        public void DeleteCurRoute()
        {
            lock (lockCurrentRoutes)
            {
                // The segment is killed and CurRouteItem cleared under the same lock used for the
                // cached route.
                CurRoute?.Kill(false);
                CurRouteItem = null;
            }
        }

        #endregion

        #region 删除路段

        /// <param name="deleteAll"></param>
        public void DeleteCacheRoute(bool deleteAll)
        {
            //使用kill函数销毁，不检车的情况下，部分段会一直在锁中...##
            lock (lockCurrentRoutes)
            {
                CacheRoute?.Kill(deleteAll);
            }
        }
        #endregion
        protected override void Commus_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null && e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is ICommuMedia media)
                    {
                        try
                        {
                            // Media with this name are skipped on add, but they are still
                            // unregistered when removed.
                            if (media.Name.Contains("虚拟服务器"))
                                continue;
                            var eventMap = CommuHelper.GetEventMap<IAgv>(media);
                            // Unregistering first keeps a re-added medium from registering this
                            // vehicle twice.
                            eventMap?.InnerUnRegister(this);
                            eventMap?.InnerRegister(this);
                        }
                        catch (Exception e1)
                        {
                            Tools.trace(e1.Message + "\r\n" + e1.StackTrace, 0);
                        }
                    }
                }
            }


            if (e != null && e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is ICommuMedia media)
                    {
                        try
                        {
                            var eventMap = CommuHelper.GetEventMap<IAgv>(media);
                            eventMap?.InnerUnRegister(this);
                        }
                        catch (Exception e1)
                        {
                            Tools.trace(e1.Message + "\r\n" + e1.StackTrace, 0);
                        }
                    }
                }
            }

            // The base handler runs after this vehicle's own event maps are updated.
            base.Commus_CollectionChanged(sender, e);
        }
        #endregion
    }
}
