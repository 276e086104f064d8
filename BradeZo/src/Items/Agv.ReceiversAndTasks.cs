/*
 * Takes in the vehicle's telemetry and handles the bookkeeping when its tasks are attached,
 * finished or killed. Each receiver bumps a matching DockingInfoEntity counter when one exists,
 * logs the call and writes the value into AgvInfo. NewMarkPointRecv also moves the view, updates
 * Location, station resource locks and the current route. TaskAttach subscribes to a task's
 * finished and error events, and Task_TaskFinishedEvent then raises the vehicle's own
 * TaskFinishedEvent, adds the run to rolling statistics capped at 128 samples, resets per-task
 * state, releases routes, control areas and area locks, removes the task and, unless it was
 * killed, resumes one cached task. Each statistics list has its own lock object, so the averaging
 * getters can run while a finish adds samples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.DockingViewer;
using BradeZo.Modules.LikeRedis;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetMethodNode;
using static BradeZo.Model.Interface.LocationInfo;
using IAgv = BradeZo.Model.Interface.IAgv;
using IStation = BradeZo.Model.Interface.IStation;
using TaskFinishedEventArgs = BradeZo.Model.TaskInfo.TaskEntity.TaskFinishedEventArgs;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items {
    /// <summary>
    /// AGV系统车辆
    /// </summary>
    public partial class Agv : Item, IAgv, ICargoAreaOwner {
        /// <summary>
        /// Full landmark handler: unlike MarkPointRecv it moves the view, sets Location, releases
        /// and takes station resource locks, and advances the current route.
        /// </summary>
        [LowCodeMethod("接收到的新坐标", "空", "地标值")]
        public void NewMarkPointRecv(string mark) {
            // The counter is updated only when a docking entry of this name is configured; a
            // missing entry skips only this step.
            if (DockingInfoEntity["NewMarkPointRecv"] != null) {
                DockingInfoEntity["NewMarkPointRecv"].Count++;
                DockingInfoEntity["NewMarkPointRecv"].Trigger = true;
            }
            API.APICallRecordCollections.AddAPICallRecord("NewMarkPointRecv", "接收到新地标", mark);

            //确定如果是已经注销掉的虚拟站点，又或者是正在进行的任务中的入站点或者出站点，并且当前正在执行的路径是虚拟路径，则不更新新地标
            if (CurRouteItem != null) {
                // Ignores a mark equal to the current route item's in or out station while that
                // path is virtual. The early return leaves AgvInfo.Mark and newMarkPrev unchanged,
                // so the next call still compares against the older mark.
                if (CurRouteItem.InStation.MarkPointValueMirror == mark
                   || CurRouteItem.OutStation.MarkPointValueMirror == mark
                ) {
                    if (CurRouteItem?.Path.IsVirtual ?? false) {
                        return;
                    }
                }
            }

            // The mark history gets an entry only when the mark differs from the stored one, so
            // repeated reports of one landmark log once.
            if (AgvInfo.Mark != mark) {
                LHelper.AddStringDateValue<string>($"{Name}_MarkRecrod", mark, Name, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "", "地标记录");
            }

            // Work in this block runs only for a mark that differs from the last received one and
            // that resolves to a known station. Unknown marks still update the stored values
            // below.
            if (newMarkPrev != mark) {
                IStation station = Global.Instance.GetStation(mark);
                if (station != null)
                {
                    // In digital twin simulation the view is not snapped here. In every other mode
                    // any running animation is stopped and the vehicle jumps to the station's key
                    // point.
                    if (!Global.Instance.SimulatorEnable || Global.Instance.SimulatorMode != Global.SimulatorModeEnum.DigitalTwin)
                    {
                        View.StopAnimate();
                        View.Move(station.View.KeyPoint, false);
                    }

                    // An idle vehicle leaving a station releases that station's resource point,
                    // but only if the lock is held by a vehicle with this vehicle's Name.
                    if (Idle)
                    {
                        IStation prevStation = Global.Instance.GetStation(newMarkPrev);
                        if (prevStation != null && prevStation.ResPoint?.LockAgv?.Name == Name)
                        {
                            prevStation.ResPoint.UnLock();
                        }
                    }

                    Location.SetLocation(LocationTypeEnum.OnMarkPoint, station.MarkPoint);

                    // Lock areas are recalculated after the location is set, so they reflect the
                    // new landmark.
                    SafeCalcLockAreas();
                }
            }
            // Both stored values are updated for every mark that was not rejected above, including
            // marks with no station.
            newMarkPrev = mark;
            AgvInfo.Mark = mark;

            // With a non-empty route, progress happens only when the mark differs from the current
            // item's in-station mark. The ratio is taken from the item that is current before
            // EnterNewRouteItem runs.
            if (CurRoute != null && !CurRoute.Empty)
            {
                if (CurRouteItem != null && CurRouteItem?.InStation?.MarkPoint?.GetValue()?.ToString() != mark)
                {
                    CurRoute.Radio = CurRoute.GetRatio(CurRouteItem);

                    EnterNewRouteItem(mark);
                    // Subscribers learn of the new mark only after EnterNewRouteItem has run.
                    // SafeRun keeps a failing handler from ending this method.
                    SafeRun(() =>
                    {
                        GetNewMarkIdEvent?.Invoke(this, new GetNewMarkIdEventArgs(mark));
                    },true);
                }
            }
            else {
                // Without an active route the comparison is against AgvInfo.Mark, which already
                // holds the new mark. The vehicle animates from its current key point to the
                // station instead of jumping, unless MoveHandler is set.
                if (NewMarkPrev != AgvInfo.Mark) {
                    #region 19.11.2020 (解决当小车直接从A点瞬移到B点会显示出从A瞬移到B，中间没有其它渲染，现在不让它保持上一步)
                    NewMarkPrev = AgvInfo.Mark;
                    IStation station = Global.Instance.GetStation(mark);
                    if (station != null) {
                        if (!Global.Instance.MoveHandler) {
                            SafeCalcLockAreas();

                            View.AnimateMove((View.KeyPoint, station.View.KeyPoint, View.Radian, AnimateFrameRate));
                        }
                        Location.SetLocation(LocationTypeEnum.OnMarkPoint, station.MarkPoint);
                    }
                    #endregion
                }
            }

            // Whatever mark point Location now reports, its related station's resource point is
            // locked for this vehicle.
            if (Location.OnMarkPoint != null) Location.OnMarkPoint?.RelationSta?.ResPoint?.Lock(this, null);
        }


        /// <summary>
        /// 角度接收
        /// </summary>
        [LowCodeMethod("接受的角度", "空", "角度")]
        public void AngleRecv(double angle) {
            // Records the call and stores the angle in AgvInfo; nothing else reacts here.
            if (DockingInfoEntity["AngleRecv"] != null) {
                DockingInfoEntity["AngleRecv"].Count++;
                DockingInfoEntity["AngleRecv"].Trigger = true;
            }
            API.APICallRecordCollections.AddAPICallRecord("AngleRecv", "接收到角度", angle.ToString());
            AgvInfo.Angle = angle;
        }

        /// <summary>
        /// Only stores the flag; no counter or call record is kept for it.
        /// </summary>
        public void BatteryFromRecv(bool flag) {
            BatteryFromRecvFlag = flag;
        }
        /// <summary>
        /// 电池电量接收
        /// </summary>
        [LowCodeMethod("电池电量接收", "空", "电量")]
        public void BatteryRecv(double battery) {
            if (DockingInfoEntity["BatteryRecv"] != null) {
                DockingInfoEntity["BatteryRecv"].Count++;
                DockingInfoEntity["BatteryRecv"].Trigger = true;
            }
            API.APICallRecordCollections.AddAPICallRecord("BatteryRecv", "接收到电量", battery.ToString());
            // The value is written both to the Battery property and to AgvInfo.BatteryCapacity.
            Battery = battery;
            AgvInfo.BatteryCapacity = battery;
        }

        /// <summary>
        /// 电池电压接收
        /// </summary>
        [LowCodeMethod("电池电压接收", "空", "电量")]
        public void VoltageRecv(double voltage) {
            if (DockingInfoEntity["VoltageRecv"] != null) {
                DockingInfoEntity["VoltageRecv"].Count++;
                DockingInfoEntity["VoltageRecv"].Trigger = true;
            }
            API.APICallRecordCollections.AddAPICallRecord("VoltageRecv", "接收到电压", voltage.ToString());
            AgvInfo.BatteryVoltage = voltage;
        }

        /// <summary>
        /// 地标接收
        /// </summary>
        [LowCodeMethod("接收到的坐标", "空", "地标值")]
        public void MarkPointRecv(string mark) {
            // Only counts, logs and writes AgvInfo.Mark. None of the view, location, lock or route
            // handling of NewMarkPointRecv happens.
            if (DockingInfoEntity["MarkPointRecv"] != null) {
                DockingInfoEntity["MarkPointRecv"].Count++;
                DockingInfoEntity["MarkPointRecv"].Trigger = true;
            }
            API.APICallRecordCollections.AddAPICallRecord("MarkPointRecv", "接收到地标[信息]", mark);
            AgvInfo.Mark = mark;
        }

        /// <summary>
        /// 速度接收
        /// </summary>
        [LowCodeMethod("接收到的速度", "空", "速度值")]
        public void SpeedRecv(double speed) {
            if (DockingInfoEntity["SpeedRecv"] != null) {
                DockingInfoEntity["SpeedRecv"].Count++;
                DockingInfoEntity["SpeedRecv"].Trigger = true;
            }
            API.APICallRecordCollections.AddAPICallRecord("SpeedRecv", "接收到速度", speed.ToString());
            AgvInfo.Speed = speed;
        }
        /// <summary>
        /// 执行恢复任务
        /// </summary>
        /// <returns></returns>
        public bool DoRecoveryTask() {
            // Resumes at most one cached task per call, the first in CacheTask, under
            // lockCacheTask. It clears the pause flag before Recovery and returns false when the
            // cache is empty.
            lock (lockCacheTask) {
                if (CacheTask.Count == 0) return false;
                ITaskEntity task = CacheTask.FirstOrDefault();
                task.PauseFlag = false;
                task.Recovery();
                CacheTask.Remove(task);
                task.RefreshTaskItem();
                return true;
            }
        }

        #region 统计相关

        /// <summary>
        /// Null and already-attached tasks are ignored, so the two handlers are subscribed only
        /// once per task. A stale CurrentTaskResult for this task is cleared, and AgvInfo.TaskCount
        /// counts each attach.
        /// </summary>
        public void TaskAttach(ITaskEntity task) {
            if (task == null) return;
            if (!Tasks.Contains(task)) {
                if (CurrentTaskResult?.Entity == task) {
                    CurrentTaskResult = null;
                }

                AgvInfo.TaskCount++;


                Tasks.Add(task);
                SafeRun(() => {
                    TaskAddedEvent?.Invoke(this, new TaskAddedEventArgs(task));
                }, true);
                task.TaskFinishedEvent += Task_TaskFinishedEvent;
                task.TaskErrorEvent += Task_TaskErrorEvent;
            }
        }
        /// <summary>
        /// TaskRemovedEvent is raised and the handlers are detached even if the task is not in
        /// Tasks. Removing a handler that was never added has no effect.
        /// </summary>
        public void TaskRemove(ITaskEntity task) {
            if (task == null) return;
            if (CurrentTaskResult?.Entity == task) {
                CurrentTaskResult = null;
            }
            SafeRun(() => {
                TaskRemovedEvent?.Invoke(this, new TaskRemovedEventArgs(task));
            }, true);
            task.TaskFinishedEvent -= Task_TaskFinishedEvent;
            task.TaskErrorEvent -= Task_TaskErrorEvent;
            if (Tasks.Contains(task)) {
                Tasks.Remove(task);
            }
        }
        /// <summary>
        /// Raises TaskRemovedEvent and detaches handlers for every task before emptying the list,
        /// so subscribers see each removal.
        /// </summary>
        public void TaskClear() {
            CurrentTaskResult = null;
            Tasks.Foreach(task => {
                SafeRun(() => {
                    TaskRemovedEvent?.Invoke(this, new TaskRemovedEventArgs(task));
                }, true);

                task.TaskFinishedEvent -= Task_TaskFinishedEvent;
                task.TaskErrorEvent -= Task_TaskErrorEvent;
            });
            Tasks.Clear();
        }
        /// <summary>
        /// Re-raises a task error as the vehicle's own event, carrying the parent task of the
        /// failed item. That task may be null when the item or its parent is missing.
        /// </summary>
        private void Task_TaskErrorEvent(object? sender, TaskEntity.TaskErrorEventArgs e) {
            SafeRun(() => {
                TaskErrorEvent?.Invoke(this, new TaskErrorEventArgs(e?.ErrorTaskItem?.ParentTask));
            }, true);
        }
        /// <summary>
        /// 获取导航效率
        /// </summary>
        /// <returns></returns>
        public double GetNavigateEfficiency() {
            // Mean of the stored samples, and 0 when none exist. Samples 0.25 and 0.5 give 0.375.
            lock (_lockNavigateEfficiency) {
                if (NavigateEfficiencyList.Count == 0) return 0;
                return NavigateEfficiencyList.Sum() / NavigateEfficiencyList.Count;
            }
        }
        /// <summary>
        /// 清除导航效率
        /// </summary>
        public void ClearNavigateEfficiency() {
            lock (_lockNavigateEfficiency) {
                NavigateEfficiencyList.Clear();
            }
        }

        /// <summary>
        /// 获取TCCount
        /// </summary>
        /// <returns></returns>
        public double GetTCCount() {
            // Mean tcCount per finished task over up to 128 samples, and 0 when empty. The double
            // cast keeps the fraction, so samples 1 and 2 give 1.5.
            lock (_lockTCCount) {
                if (TCCountList.Count == 0) return 0;
                return TCCountList.Sum() / (double)TCCountList.Count;
            }

        }

        /// <summary>
        /// 清除TCCOUNT
        /// </summary>
        public void ClearTCCount() {
            lock (_lockTCCount) {
                TCCountList.Clear();
            }
        }

        /// <summary>
        /// 获取路径多次规划数
        /// </summary>
        /// <returns></returns>
        public double GetRenavigateCount() {
            // Mean number of re-plans per finished task over up to 128 samples, and 0 when empty.
            lock (_lockRenavigateCount) {
                if (RenavigateCount.Count == 0) return 0;
                return RenavigateCount.Sum() / (double)RenavigateCount.Count;
            }

        }

        /// <summary>
        /// 清除路径循环规划
        /// </summary>
        public void ClearRenavigateCount() {
            lock (_lockRenavigateCount) {
                RenavigateCount.Clear();
            }
        }

        /// <summary>
        /// 在任务完成后执行相关代码
        /// </summary>
        /// <param name="task"></param>
        public void TaskFinishedIn(ITaskEntity task) {
            #region 19.10.2020
            // Runs the same release steps as the tail of Task_TaskFinishedEvent. It records no
            // statistics, raises no TaskFinishedEvent and resumes no cached task.
            DeleteCurRoute();
            DeleteCacheRoute(true);
            #endregion

            // Cancels any pending re-navigation, and nulling the field keeps a later cancel from
            // touching the old token source.
            renavigateCTS?.Cancel();
            renavigateCTS = null;

            Location.Refresh();
            StatusCollectionHelper.Active(Status[MasterStatusEnum.Idle]);
            Idle = true;
            MustCrossStations = new();
            Planning = false;

            RefreshView(false);

            // 移除任务
            TaskRemove(task);

            #region 20.10.2020 恢复：回充电后释放：资源、区域锁
            // Area locks flagged IsAgvBound stay with the vehicle. Every virtual area lock it owns
            // is removed.
            var arealocks = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == this && x.IsAgvBound == false).ToList();
            RouteHelper.AreaLockCollections.RemoveRange(arealocks);

            arealocks = RouteHelper.VirtualAreaLockCollections.Where(x => x != null && x.Agv == this).ToList();
            RouteHelper.VirtualAreaLockCollections.RemoveRange(arealocks);
            #endregion

            // The cast expects View to be an AgvView. The lock point is redrawn for the station at
            // the vehicle's current mark point.
            AgvView av = View as AgvView;
            av.RefreshLockPoint(this, Location.OnMarkPoint?.RelationSta);
            av.CalcBound();
        }

        private void Task_TaskFinishedEvent(object? sender, TaskFinishedEventArgs e) {
            // The task that finished is the event's sender.
            ITaskEntity task = sender as ITaskEntity;
            // With the external algorithm, the kill goes to the kernel (over RPC, or in this
            // process when no kernel program runs) and the method returns here. None of the
            // statistics, counters, resets or lock releases below run for this task. The call
            // blocks the event thread until it completes.
            if (Global.Instance.UseExAlgorithm) {
                // The early return applies only when the algorithm file exists or UseDllEx is set.
                // Otherwise a vehicle with UseExAlgorithm still runs the full handling below.
                if (File.Exists(Global.Instance.ExNavigateAlgorithm) || Global.Instance.UseDllEx) {
                    if (CommandRunHelper.ClientRPCObj != null) CommandRunHelper.ClientRPCObj?.KillAgvTaskByID(Name, task.UUID).GetAwaiter().GetResult();
                    else new DalmeTo.Program.ClientFunc().KillAgvTaskByID(Name, task.UUID).GetAwaiter().GetResult();
                    return;
                }
            }
            SafeRun(() => {
                #region 20.12.2020 应用层代码修改II(对于减少取消次数的合理处理)
                // Resets the retry state that planning keeps between attempts, so the next task
                // starts with no prior failure.
                retryPlanCount = 0;
                prevReason = null;
                #endregion
            }, true);

            // Adds the number of subscribers whose Target text does not end in "AllData". With
            // three handlers, one of them an AllData target, the counter grows by 2.
            if (DockingInfoEntity["TaskFinishedEvent"] != null) {
                var count = TaskFinishedEvent?.GetInvocationList()?.Length;
                if (count > 0) {
                    var list = TaskFinishedEvent?.GetInvocationList()?.Select(x => x.Target?.ToString())?.ToList();
                    var newV = list?.Where(x => !x.EndsWith("AllData"))?.Count() ?? 0;
                    DockingInfoEntity["TaskFinishedEvent"].Count += newV;
                    DockingInfoEntity["TaskFinishedEvent"].Trigger = true;
                }
            }
            SafeRun(() => {
                // Raised before anything below releases the routes, locks and resources the
                // vehicle holds, so its handlers still see them.
                TaskFinishedEvent?.Invoke(this, new BradeZo.Model.Interface.TaskFinishedEventArgs(task, e.FinishedReason));
            }, true);

            // Push tasks are left out of the global valid task count.
            if (task.TaskInfo != "推挤任务") {
                Global.Instance.ValidTaskCountValue++;
            }

            // Stores the elapsed seconds in the list matching the cargo state and a 0 in the
            // other, so both lists stay the same length with matching indexes. Both are trimmed
            // together at 128. Clearing the start time keeps the interval from being counted
            // twice, and any exception is swallowed.
            lock (_lockRecordAERR) {
                try {
                    if (RecordAERR_StartTime != null) {
                        if (RecordAERR_WithCargo) {
                            RecordAERRInterval_WithCargo.Add(DateTime.Now.Subtract(RecordAERR_StartTime.Value).Duration().TotalSeconds);
                            RecordAERRInterval_WithoutCargo.Add(0);
                        } else {
                            RecordAERRInterval_WithoutCargo.Add(DateTime.Now.Subtract(RecordAERR_StartTime.Value).Duration().TotalSeconds);
                            RecordAERRInterval_WithCargo.Add(0);
                        }
                        if (RecordAERRInterval_WithCargo.Count >= 128) {
                            RecordAERRInterval_WithCargo.RemoveAt(0);
                            RecordAERRInterval_WithoutCargo.RemoveAt(0);
                        }

                        RecordAERR_StartTime = null;
                    }
                } catch { }
            }


            // Share of the cached route's segments that need a rotation. 3 of 12 segments gives
            // 0.25.
            if (CacheRoute?.ViVi != null) {
                int count = CacheRoute.ViVi.PathInfos.Where(x => x.Item3?.NeedRotate ?? false).Count();

                var result = (double)count / CacheRoute.ViVi.PathInfos.Count;

                lock (_lockNavigateEfficiency) {
                    NavigateEfficiencyList.Add(result);
                    //控制链表数量不大于128
                    if (NavigateEfficiencyList.Count > 128) {
                        NavigateEfficiencyList.RemoveAt(0);
                    }
                }
            }

            // The per-task tcCount is taken and reset inside the lock, so GetTCCount never sees a
            // half-updated list.
            lock (_lockTCCount) {
                TCCountList.Add(tcCount);
                tcCount = 0;

                //控制链表数量不大于128
                if (TCCountList.Count > 128) {
                    TCCountList.RemoveAt(0);
                }
            }

            lock (_lockRenavigateCount) {
                RenavigateCount.Add(renavigateCount);
                renavigateCount = 0;
                //控制链表数量不大于128
                if (RenavigateCount.Count > 128) {
                    RenavigateCount.RemoveAt(0);
                }
            }

            // Distance is converted with ToWorldSize before it is added to the global and
            // per-vehicle totals.
            if (CacheRoute != null) {
                Model.API.TotalRunDistance += CacheRoute.Distance.ToWorldSize();
                AgvInfo.Distance += CacheRoute.Distance.ToWorldSize();
            }
            // Success counts as finished, Error and Kill count as errors, and any other reason
            // updates neither set of counters.
            if (e.FinishedReason == TaskFinishedEventArgs.FinishedReasonEnum.Success) {
                Model.API.FinishedTaskCount++;
                Model.API.FinishedTaskPerHour++;
                Model.API.FinishedTaskPerDay++;
                Model.API.FinishedTaskPerMonth++;

                AgvInfo.TaskFinishedCount++;
                AgvInfo.TaskFinishedTotalCount++;
            } else if (e.FinishedReason == TaskFinishedEventArgs.FinishedReasonEnum.Error || e.FinishedReason == TaskFinishedEventArgs.FinishedReasonEnum.Kill) {
                Model.API.ErrorTaskCount++;
                Model.API.ErrorTaskPerHour++;
                Model.API.ErrorTaskPerDay++;
                Model.API.ErrorTaskPerMonth++;

                AgvInfo.TaskErrorCount++;
                AgvInfo.TaskErrorTotalCount++;
            }

            // Frees the mouse-simulated position if this vehicle held it.
            if (Global.Instance.MouseSimPositionAgv == this) {
                Global.Instance.MouseSimPositionAgv = null;
            }

            if (CacheRoute != null) {
                Model.API.DistancePerHour += CacheRoute.Distance.ToWorldSize();
                AgvInfo.DistancePerHour += CacheRoute.Distance.ToWorldSize();
            }

            if (CurrentTaskResult?.Entity == task) {
                CurrentTaskResult = null;
            }

            #region 任务私有复位
            // Per-task state goes back to its starting values. MaxValue means any distance
            // measured for the next route is smaller.
            ShortestRouteDis = double.MaxValue;
            KillPushTask = (false, default);
            NeedSplitCount = null;
            WithBypass = false;
            MustCrossStations.Clear();
            GenerateNewRouteFlag = false;
            TemporaryForbiddenPath.Clear();

            BypassStation = null;
            UsedParkingStas.Clear();
            BlockAgvs.Clear();

            retryPlanCount = 0;
            prevReason = null;

            if (blockAgvsTmp != null)
                blockAgvsTmp = null;

            Waiting = false;
            SplitRouteFinished = false;

            CurRouteStartStation = null;
            CurRouteEndStation = null;
            TempletePathRatioCache?.Dispose();

            TargetMarkPrev = "";
            ForceUseShortest = false;
            #endregion
            // Recently locked resources must be released while the managers are still listed,
            // because ResourceManagers is cleared right after. Exceptions are ignored so the rest
            // of the cleanup still runs.
            try {
                ResourceManagers.Foreach(x => x.UnLockRecentlyRes());
            } catch { }
            // 清理临时用的控制区(根据Agv释放该Agv所有的控制区，在某个情况下会有遗漏）
            lock (RouteHelper._lockControlArea) {
                // Removes this vehicle from every control area's cache under the shared
                // control-area lock.
                Global.Instance.ControlAreas.Foreach(x => {
                    if (x.Cache.IndexOf(this) != -1) x.Cache.Remove(this);
                });
            }

            ResourceManagers.Clear();

            DeleteCurRoute();
            DeleteCacheRoute(true);

            #region 21.01.2021
            // Copies each segment of BelongRoute into plain SimpleRoute records. This must happen
            // before BelongRoute is disposed and nulled a few steps later.
            if (task?.BelongRoute != null) {
                task.BelongSimpleRoute = new();
                if (task?.BelongRoute != null && task?.BelongRoute?.PathInfos.Count > 0) {
                    foreach ((ValueTuple<int, int> index, IPathDir pathdir, Decision segment) in task?.BelongRoute.PathInfos) {
                        task.BelongSimpleRoute.Routes.Add(new SimpleRoute() {
                            InStation = pathdir.InStation,
                            OutStation = pathdir.OutStation,
                            CurAgvAngle = segment.Info.CurAgvAngle,
                            Path = pathdir.Path,
                            PathDir = pathdir,
                            StringInfo = segment.GetInfoString(),
                            RotateAngle = segment.RotateAngle,
                            PathOutAngle = segment.Info.PathOutAngle,
                            TargetAgvAngle = segment.TargetAgvAngle,
                            MergeIntoAngle = segment.MergeIntoAngle
                        });
                    }
                }
            }

            #endregion

            task.BelongRoute?.Dispose();
            task.BelongRoute = null;

            renavigateCTS?.Cancel();
            renavigateCTS = null;

            // Marks the vehicle idle and not planning, and clears MustCrossStations by replacing
            // it with a new instance.
            Location.Refresh();
            StatusCollectionHelper.Active(Status[MasterStatusEnum.Idle]);
            Idle = true;
            MustCrossStations = new();
            Planning = false;

            RefreshView(false);

            // 移除任务
            TaskRemove(task);

            #region 20.10.2020 恢复：回充电后释放：资源、区域锁
            var arealocks = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == this && x.IsAgvBound == false).ToList();
            RouteHelper.AreaLockCollections.RemoveRange(arealocks);

            arealocks = RouteHelper.VirtualAreaLockCollections.Where(x => x != null && x.Agv == this).ToList();
            RouteHelper.VirtualAreaLockCollections.RemoveRange(arealocks);

            #endregion
            // Only a finish that was not a kill resumes a cached task, so a killed vehicle stays
            // idle.
            if (e.FinishedReason != TaskFinishedEventArgs.FinishedReasonEnum.Kill) {
                DoRecoveryTask();
            }

            // Redraws the lock point for the current station and recalculates the view's bound, as
            // in TaskFinishedIn.
            AgvView av = View as AgvView;
            av.RefreshLockPoint(this, Location.OnMarkPoint?.RelationSta);
            av.CalcBound();
        }

        /// <summary>
        /// 车辆的取消任务，用来控制发送取消任务的极限条件的时候的处理逻辑
        /// </summary>
        /// <param name="task"></param>
        public void TaskKill(ITaskEntity task) {
            // Clears PickAndDrop and kills the task. The handlers are detached only after Kill
            // returns, so they are still attached while Kill runs. The "取消任务" action is then sent
            // to the vehicle.
            PickAndDrop = null;
            task.Kill();
            task.TaskFinishedEvent -= Task_TaskFinishedEvent;
            task.TaskErrorEvent -= Task_TaskErrorEvent;

            DoAction("取消任务", null);
        }

        /// <summary>
        /// Kills only tasks not already in Error or Finished. Unlike TaskKill(task), it leaves
        /// PickAndDrop alone and sends no cancel action.
        /// </summary>
        public void TaskKill() {
            Tasks.Foreach(task => {
                if (task.Status != TaskStatusEnum.Error && task.Status != TaskStatusEnum.Finished) {
                    task.Kill();
                    task.TaskFinishedEvent -= Task_TaskFinishedEvent;
                    task.TaskErrorEvent -= Task_TaskErrorEvent;
                    return true;
                }
                return false;
            });
        }
        /// <summary>
        /// Calls TaskKill on every task whatever its status, so the cancel action is sent once per
        /// task.
        /// </summary>
        public void TaskKillAll() {
            Tasks.Foreach(task => {
                TaskKill(task);
            });
        }
        #endregion

        #region 任务相关
        #region SuspendTask
        /// <summary>
        /// Suspended tasks are kept newest first without duplicates. Once the count passes
        /// MaxTaskRecord the oldest entries at the end are cut; with a limit of 100 and 101
        /// entries, one entry at index 100 is removed.
        /// </summary>
        internal void SuspendTaskAdd(TaskEntity task) {
            if (SuspendTask.IndexOf(task) == -1) {
                SuspendTask.Insert(0, task);
                if (SuspendTask.Count > MaxTaskRecord) {
                    int overflow = SuspendTask.Count - MaxTaskRecord;
                    SuspendTask.RemoveRange(MaxTaskRecord, overflow);
                }
            }
        }
        internal void SuspendTaskRemove(TaskEntity task) {
            if (SuspendTask.IndexOf(task) != -1) {
                SuspendTask.Remove(task);
            }
        }
        #endregion

        #region RunningTask
        /// <summary>
        /// Same newest-first, duplicate-free list capped at MaxTaskRecord, for running tasks.
        /// </summary>
        internal void RunningTaskAdd(TaskEntity task) {
            if (RunningTask.IndexOf(task) == -1) {
                RunningTask.Insert(0, task);
                if (RunningTask.Count > MaxTaskRecord) {
                    int overflow = RunningTask.Count - MaxTaskRecord;
                    RunningTask.RemoveRange(MaxTaskRecord, overflow);
                }
            }
        }
        internal void RunningTaskRemove(TaskEntity task) {
            if (RunningTask.IndexOf(task) != -1) {
                RunningTask.Remove(task);
            }
        }
        #endregion

        #region FinishedTask
        /// <summary>
        /// Push tasks are never inserted, but the length check still runs for them.
        /// </summary>
        internal void FinishedTaskAdd(TaskEntity task) {
            if (FinishedTask.IndexOf(task) == -1) {

                if (task.TaskInfo != "推挤任务") {
                    FinishedTask.Insert(0, task);
                }
                if (FinishedTask.Count > MaxTaskRecord) {
                    int overflow = FinishedTask.Count - MaxTaskRecord;
                    FinishedTask.RemoveRange(MaxTaskRecord, overflow);
                }
            }
        }
        internal void FinishedTaskRemove(TaskEntity task) {
            if (FinishedTask.IndexOf(task) != -1) {
                FinishedTask.Remove(task);
            }
        }
        #endregion
        #endregion

        #region property

        /// <summary>
        /// 给属性给别的AGV导入使用
        /// </summary>
        [NotAPI]
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// In a static initializer GetCurrentMethod is the type's static constructor, so
        /// DeclaringType is Agv. The collections are keyed by its name.
        /// </summary>
        [NotAPI]
        public static PropertyDetailCollection PropertyShow { get; set; } = new(MethodInfo.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// Built from PropertyShow, which is declared earlier in this file. Static initializers run
        /// in textual order, so PropertyShow already exists at this point.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        [NotAPI]
        public static SavePropertyDetailCollection PropertySave { get; set; } = new(MethodInfo.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        #endregion

        /// <summary>
        /// 对接调用计数
        /// </summary>
        public class DockingCount : INotifyPropertyChanged {
            /// <summary>
            /// Counter and trigger flag for one docking call, shown in the docking view through
            /// property change notifications.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([CallerMemberName] string propertyName = "") {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public string Name { get; set; }

            public DockingShowItem.ModeEnum Mode { get; set; }

            /// <summary>
            /// Raises a change notification on every set, even when the value is the same.
            /// </summary>
            public int Count {
                get => count;
                set {
                    count = value;
                    OnPropertyChanged("Count");
                }
            }

            public DateTime TriggerTrueTime { get; set; }

            /// <summary>
            /// Setting true stamps TriggerTrueTime with the current time. Setting false keeps the
            /// last stamp.
            /// </summary>
            public bool Trigger {
                get => trigger;
                set {
                    trigger = value;
                    if (trigger) TriggerTrueTime = DateTime.Now;
                    OnPropertyChanged("Trigger");
                }
            }

            private int count = 0;
            private bool trigger = false;
        }
    }
}
