/*
 * Covers part of the vehicle: teardown, lock and state helpers, clearing routes, a rolling
 * movement history, starting and stopping the simulator, high-level commands, snapping the
 * position onto a path, and finding a parking point. GoTo and GetAndSend fill a parameter set for
 * TaskHelper.RunTask and then write a log entry. KillAllRoute either hands the work to an external
 * navigation client or clears the local route state itself. SearchParkingPoint collects candidate
 * stations with GetTestParkingPoint2 and passes them to ViVi.SearchParkingPoint, which picks one.
 * Shared state includes GoToRule, the MovementInfo history and the searching guard flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Point = System.Windows.Point;
using Newtonsoft.Json;
using BradeZo.Dispatch.LowCode.Nodes;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.CommandRunHelper;
using BradeZo.Model.Interface;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Model.Simulator;
using BradeZo.Model.TaskInfo;
using static BradeZo.Model.TaskInfo.Task;
using static BradeZo.Model.TaskInfo.TaskEntity;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Model.Navigation.RouteHelper;
using static BradeZo.Viewer.View.Layer;
using static BradeZo.Items.Storage;
using BradeZo.Model.Navigation;
using Newtonsoft.Json.Linq;
using System.Windows.Resources;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    /// <summary>
    /// 无人车
    /// </summary>
    public partial class Agv : Item, IAgv
    {
        /// <summary>
        /// Teardown runs in order: unhook cargo events, dispose docking info, signal stop to
        /// running work, clear task lists, drop this vehicle's area locks, unregister from
        /// communication event maps, dispose the virtual simulator, and call base.Delete last.
        /// </summary>
        public override void Delete()
        {
            CargoAreas.CollectionChanged -= CargoAreas_CollectionChanged;
            CargoTakeEvent -= Agv_CargoTakeEvent;
            CargoPlaceEvent -= Agv_CargoPlaceEvent;
            DockingInfoEntity.Dispose();

            // The cancel and break flags are set before the task lists are cleared, so running
            // loops see the stop request rather than simply losing their tasks.
            cancellationTokenSource.Cancel();
            processBreakFlag = true;
            (View as AgvView).TaskBreakFlag = true;
            SuspendTask.Clear();
            RunningTask.Clear();
            FinishedTask.Clear();
            // Locks are matched by reference to this vehicle and null entries are skipped. ToList
            // takes a copy first, so RemoveRange does not change the collection while it is being
            // enumerated.
            var taskCollection = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == this)
                .ToList();
            RouteHelper.AreaLockCollections.RemoveRange(taskCollection);
            // Same removal for the virtual lock collection.
            taskCollection = RouteHelper.VirtualAreaLockCollections.Where(x => x != null && x.Agv == this)
                .ToList();
            RouteHelper.VirtualAreaLockCollections.RemoveRange(taskCollection);
            if (AreaLocks.Count > 0)
            {
                AreaLocks.Clear();
            }

            foreach (var commuEntity in Commus)
            {
                // If unregistering fails for one medium, the error is traced and the loop goes on,
                // so the remaining media still unregister.
                if (commuEntity is ICommuMedia medial)
                {
                    try
                    {
                        var map = CommuHelper.GetEventMap<IAgv>(medial);
                        map?.Unregister(this);
                    }
                    catch (Exception ex)
                    {
                        Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
                    }
                }
            }

            AgvVirtual?.Dispose();

            base.Delete();
        }
        /// <summary>
        /// Usable means idle and online; IsLock is not checked here.
        /// </summary>
        public bool IsCanUse()
        {
            return Idle && !Offline;
        }
        [GetMethodNode.LowCodeMethod("锁定车辆", "空", new string[] { "空" })]
        public void Lock()
        {
            IsLock = true;
        }
        [GetMethodNode.LowCodeMethod("解锁车辆", "空", new string[] { "空" })]
        public void UnLock()
        {
            IsLock = false;
        }
        /// <summary>
        /// 设置当前小车执行的动作的结果
        /// </summary>
        public Action<string> DoActionCallback
        {
            get;
            set;
        }

        public bool Empty
        {
            get
            {
                // Worked out from CargoAreas on every read.
                return CargoAreas.IsEmpty();
            }
        }

        /// <summary>
        /// Caches Empty on the first read, and the cached value is kept until the setter runs.
        /// Setting null makes the next read take a fresh value from Empty.
        /// </summary>
        public bool? EmptyQuick
        {
            get
            {
                if (!emptyQuick.HasValue)
                    emptyQuick = Empty;
                return emptyQuick;
            }
            set => emptyQuick = value;
        }

        /// <summary>
        /// If the current route belongs to a task and the call is local, the user must confirm, and
        /// answering No cancels. remote=true skips the prompt.
        /// </summary>
        public void KillAllRoute(bool remote = false)
        {
            if (this.CurRoute?.Task != null)
            {
                if (!remote)
                {
                    if (MessageBox.Show("路径属于某一个任务，请确认清除所有路径？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                }
            }

            if (Global.Instance.UseExAlgorithm)
            {
                // When the external algorithm is in use and its file exists, or DLL mode is on,
                // the kill is sent by name through the RPC client, or a new ClientFunc if there is
                // none. The call blocks until done and returns without touching any local route
                // state.
                if (File.Exists(Global.Instance.ExNavigateAlgorithm) || Global.Instance.UseDllEx)
                {
                    if (ClientRPCObj != null) ClientRPCObj.KillAllRoute(Name).GetAwaiter().GetResult();
                    else new DalmeTo.Program.ClientFunc().KillAllRoute(Name).GetAwaiter().GetResult();
                    return;
                }
            }
            TemporaryForbiddenPath.Clear();
            // The end station of the last route segment is stored before the current route is
            // killed on the next line.
            CurRouteEndStation = CurRoute?.Routes?.LastOrDefault()?.OutStation;
            CurRoute?.Kill(false);
            CacheRoute?.Kill(true);
            // Cancels any pending renavigation and drops its token source, so a later renavigation
            // has to create a new one.
            renavigateCTS?.Cancel();
            renavigateCTS = null;
            Waiting = true;
            // Both route item fields are cleared under lockCurrentRoutes, so other threads holding
            // the same lock never see one cleared and the other still set.
            lock (lockCurrentRoutes)
            {
                CurRouteItem?.Parent?.Kill(false);
                CurRouteItem = null;
                LastRouteItem?.Parent?.Kill(false);
                LastRouteItem = null;
            }

            RefreshView(false);

            // The cast assumes View is an AgvView.
            var view = View as AgvView;
            view.CalcBound();
            TempletePathRatioCache?.Dispose();
            // Set last, after every route has been cleared.
            ImmediatelyRenavigation = 1;
        }

        public void MovementInfoAdd(AgvMovementInfo info)
        {
            // The newest entry goes to index 0, and the list is capped at 200 by dropping the
            // oldest. For example, the 201st insert removes the entry at the end.
            MovementInfo.Insert(0, info);
            if (MovementInfo.Count > 200)
                MovementInfo.RemoveAt(MovementInfo.Count - 1);
        }

        /// <summary>
        /// Returns null when there is no history. Otherwise it returns four comma-terminated
        /// strings: X, Y and angle rounded to one decimal, and time as mm:ss:fff. Entries are
        /// sorted oldest first and kept only if they lie within timeInterval milliseconds of now in
        /// either direction.
        /// </summary>
        public string[] MovementInfoOutput(int timeInterval)
        {
            if (MovementInfo.Count == 0)
                return null;

            // If no entry matches, all four slots stay null.
            string[] liststr = new string[4];
            var curTime = DateTime.Now;
            // Duration makes the gap absolute. With timeInterval 1000, an entry 0.4 s old is kept
            // and one 1.5 s old is left out.
            var list = MovementInfo.OrderBy(x => x.OccurTime).Where(x => { var time = x.OccurTime; var subTime = time.Subtract(curTime); subTime = subTime.Duration(); return subTime.TotalMilliseconds <= timeInterval; }).ToList();

            foreach (var info in list)
            {
                liststr[0] += Math.Round(info.X, 1) + ",";
                liststr[1] += Math.Round(info.Y, 1) + ",";
                liststr[2] += Math.Round(info.Angle, 1) + ",";
                liststr[3] += info.OccurTime.ToString("mm:ss:fff") + ",";
            }
            return liststr;
        }

        public override void StartSimulator()
        {
            // After StopSimulator clears AgvVirtual, the null check below creates a new instance,
            // so each start gets a fresh simulator.
            StopSimulator();
            if (AgvVirtual == null)
            {
                AgvVirtual = new AgvVirtual(this);
            }
            base.StartSimulator();
        }

        public override void StopSimulator()
        {
            AgvVirtual?.Dispose();
            AgvVirtual = null;
            base.StopSimulator();
        }

        public INetwork PrivateMapNetwork
        {
            get
            {
                // The cast assumes View is an AgvView.
                var view = View as AgvView;
                return view.MapNetWork;
            }
        }
        #region 高级接口
        public Point GetViewPosition()
        {
            return View.KeyPoint;
        }
        /// <summary>
        /// 让车执行某个动作
        /// </summary>
        /// <param name="actionName"></param>
        [GetMethodNode.LowCodeMethod("执行某个动作", "空", new string[] { "动作名称", "运行态数据" })]
        public void DoAction(string actionName, IRunTimeInfoCollection infos = null)
        {
            API.APICallRecordCollections.AddAPICallRecord("DoAction", "执行某个动作", actionName);
            // In virtual simulation, unless NotUseVirtualSim is set, the action is handled locally
            // by DoActionRecv and DoActionEvent is not raised.
            if (Global.Instance.SimulatorEnable && Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual && !NotUseVirtualSim)
            {
                DoActionRecv(actionName);
            }
            else
            {
                // Otherwise subscribers receive the action name and runtime info through SafeRun.
                SafeRun(() => {
                    DoActionEvent?.Invoke(this, new DoActionEventArgs(actionName, infos));
                }, true);
                if (DoActionEvent?.GetInvocationList().Length>0)
                {
                    // Counts handlers whose target text does not end in "AllData", then adds that
                    // count to the docking entry and marks it triggered. For example, three
                    // handlers with one "AllData" target add 2. Nothing is recorded if the entry
                    // is missing.
                    var count = DoActionEvent?.GetInvocationList().Select(x=>x.Target?.ToString()).ToList().Where(x=>!x.EndsWith("AllData")).Count()??0;
                    if (DockingInfoEntity["DoActionEvent"] != null)
                    {
                        DockingInfoEntity["DoActionEvent"].Count += count;
                        DockingInfoEntity["DoActionEvent"].Trigger = true;
                    }
                }
            }
        }

        /// <summary>
        /// 去往某个地图地标
        /// </summary>
        /// <param name="StationMark"></param>
        /// <param name="finishedCallback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="taskInfo"></param>
        /// <param name="addInfos"></param>
        /// <returns></returns>
        public TaskResult GoTo(string StationMark, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null,
            Action errorCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
        {
            // If the vehicle is already on the target mark, the callback fires with Success at
            // once and a TaskResult holding false is returned, with no task created.
            if (StationMark == Location?.OnMarkPoint?.MarkPointValueMirror)
            {
                finishedCallback?.Invoke(TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Success);
                return new TaskResult("AGV位于目标点上", false);
            }
            // This overload always resets the rule to HighestEfficiency, clearing any rule left by
            // the other overload.
            GoToRule = AgvAPI.GoToRule.HighestEfficiency;
            // The station name is passed both as the target point and as the mark information.
            var result = TaskHelper.RunTask("导航到目标点",
                (paras) => {
                    paras["AGV"] = Name;
                    paras["目标点"] = StationMark;
                    paras["地标信息"] = StationMark;
                }, finishedCallback, errorCallback, null, null, taskInfo, addInfos);
            // The log shows the current mark as the start point.
            var src = Location?.OnMarkPoint?.MarkPointValueMirror;
            SLogHelper.SLogCreate($"创建导航任务 Agv:{Name}, 起点:{src}, 终点:{StationMark}", SLogTypeEnum.Info, SLogSourceEnum.Task, null);
            return result;
        }

        /// <summary>
        /// 去往某个地图地标
        /// </summary>
        /// <param name="StationMark"></param>
        /// <param name="finishedCallback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="taskInfo"></param>
        /// <param name="addInfos"></param>
        /// <returns></returns>
        public TaskResult GoTo(string StationMark, AgvAPI.GoToRule rule, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null,
            Action errorCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
        {
            // Returns early as in the other overload. On this path the rule is not changed.
            if (StationMark == Location?.OnMarkPoint?.MarkPointValueMirror)
            {
                finishedCallback?.Invoke(TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Success);
                return new TaskResult("AGV位于目标点上", false);
            }
            // The chosen rule applies only to this navigation: the wrapped finish and error
            // callbacks reset it to HighestEfficiency before calling the caller's callbacks.
            GoToRule = rule;
            var result = TaskHelper.RunTask("导航到目标点",
                (paras) => {
                    paras["AGV"] = Name;
                    paras["目标点"] = StationMark;
                    paras["地标信息"] = StationMark;
                }, (reason) => {
                    GoToRule = AgvAPI.GoToRule.HighestEfficiency; finishedCallback?.Invoke(reason);
                }, () => {
                    GoToRule = AgvAPI.GoToRule.HighestEfficiency; errorCallback?.Invoke();
                }, null, null, taskInfo, addInfos);
            var src = Location?.OnMarkPoint?.MarkPointValueMirror;
            SLogHelper.SLogCreate($"创建导航任务 Agv:{Name}, 起点:{src}, 终点:{StationMark}", SLogTypeEnum.Info, SLogSourceEnum.Task, null);
            return result;
        }

        /// <summary>
        /// 到一个点取货并且送往另外一个点
        /// </summary>
        /// <param name="getCargostationName"></param>
        /// <param name="placeCargostationName"></param>
        /// <param name="finishedCallback"></param>
        /// /// <param name="errorCallback"></param>
        /// <param name="getCargoCallback"></param>
        /// <param name="sendCargoCallback"></param>
        /// <param name="taskInfo"></param>
        /// <param name="addInfos"></param>
        /// <returns></returns>
        public TaskResult GetAndSend(string getCargostationName, string placeCargostationName, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null,
             Action errorCallback = null, Action<TaskEntity> getCargoCallback = null, Action<TaskEntity> sendCargoCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
        {
            // There is no check for the vehicle already being at a station. The get and send
            // callbacks are passed to RunTask along with the finish and error callbacks.
            var result = TaskHelper.RunTask("取送货",
              (paras) => {
                  paras["AGV"] = Name;
                  // Paras.Add is used instead of the indexer because "目标点" and "地标信息" each appear
                  // twice. Within each pair the entries are told apart only by order: pickup
                  // first, then drop-off.
                  paras.Paras.Add(new ParaType()
                  {
                      Name = "目标点",
                      Type = getCargostationName.GetType(),
                      Value = getCargostationName
                  });
                  paras.Paras.Add(new ParaType()
                  {
                      Name = "目标点",
                      Type = placeCargostationName.GetType(),
                      Value = placeCargostationName
                  });
                  paras.Paras.Add(new ParaType()
                  {
                      Name = "地标信息",
                      Type = getCargostationName.GetType(),
                      Value = getCargostationName
                  });
                  paras.Paras.Add(new ParaType()
                  {
                      Name = "地标信息",
                      Type = placeCargostationName.GetType(),
                      Value = placeCargostationName
                  });

                  // The "AGV类型" parameter is filled with the vehicle's Name.
                  paras.Paras.Add(new ParaType()
                  {
                      Name = "AGV类型",
                      Type = typeof(string),
                      Value = Name
                  });
              }, finishedCallback, errorCallback, getCargoCallback, sendCargoCallback, taskInfo, addInfos);
            var src = Location?.OnMarkPoint?.MarkPointValueMirror;
            SLogHelper.SLogCreate($"创建取送货物任务 Agv:{Name}, 起点:{src}, 取货点:{getCargostationName}, 送货点:{placeCargostationName}", SLogTypeEnum.Info, SLogSourceEnum.Task, null);
            return result;
        }

        #endregion
        public void UpdataPositionFromCoordinate(Point coordinatePoint, double delta = 50)
        {
            // The coordinate is converted to a pixel point and then mapped through Dot, so it can
            // be compared with path geometry.
            var markPoint = DotInfoHelper.ConvertFromDotCoordinate(Dot,
                BradeZo.Model.API.ToPixelPoint(coordinatePoint));

            List<Tuple<SDrawing, Point, double>> points = new List<Tuple<SDrawing, Point, double>>();
            // Paths come from the map editor network when one is set, and otherwise from this
            // item's Network.
            var mapNetwork = Global.Instance.AgvMapEditorObjectNetWork == null ? Network : Global.Instance.AgvMapEditorObjectNetWork;
            mapNetwork.ForeachIPathInvert(pathItem => {
            if (pathItem is IPath path)
            {
                // Collects each path that passes within delta of the point, together with the
                // projected point on that path and its position rate.
                if (path.PathMouseNearly(markPoint, out var point, out var positionRate, delta))
                {
                    var drawing = path as SDrawing;
                    points.Add(new Tuple<SDrawing, Point, double>(drawing, point, positionRate));
                }
            }

            return false;});

            if (points.Count > 0)
            {
                Point allpoint = new Point();
                SDrawing path = null;
                double minYClose = double.MaxValue;
                // Keeps the projected point nearest to the mark point; on a tie, the first one
                // found wins.
                foreach (var tuple in points)
                {
                    var yClose = GeometryHelper.Dist(tuple.Item2, markPoint);
                    if (yClose < minYClose)
                    {
                        minYClose = yClose;
                        path = tuple.Item1;
                        allpoint = tuple.Item2;
                    }
                }

                // The view is moved only if some path was within delta; otherwise the position
                // stays as it is.
                View.Move(allpoint, false, 5);
            }
        }
        #region 排队

        /// <summary>
        /// 寻找一个停车点
        /// </summary>
        /// <param name="agv">自己的iagv</param>
        /// <param name="pushAgv">让路的iagv</param>
        /// <param name="_avoidStations">用来计算自己的路线避开的站点</param>
        /// <param name="avoidPockets">停车位</param>
        /// <param name="canUsePocket">是否使用停车位</param>
        /// <returns></returns>
        public IStation SearchParkingPoint(IAgv agv, IAgv pushAgv = null, IList<IStation> _avoidStations = null, IPocketLines avoidPockets = null, bool canUsePocket = true)
        {
            // Returns null if agv is null, if it is not on a mark point, or if a search on this
            // instance is already running. The searching flag guards against re-entry and is reset
            // in finally, even when an exception is thrown.
            if (agv == null || agv.Location?.OnMarkPoint == null || searching)
            {
                return null;
            }
            IStation parkingStation = null;
            searching = true;
            try
            {
            var src = agv.Location.OnMarkPoint.RelationSta;
            List<IStation> PosiblityPoint = new List<IStation>();
            List<IStation> avoidStations = new List<IStation>();
            List<IStation> stations = new List<IStation>();
            // Stations to avoid are built only when pushAgv is given: the caller's list plus
            // pushAgv's cached route stations, with duplicates removed. Without pushAgv,
            // _avoidStations is ignored and the list stays empty.
            if (pushAgv != null)
            {
                if (_avoidStations != null)
                    avoidStations = new List<IStation>(_avoidStations);
                if (pushAgv?.CacheRoute?.Stations?.Count > 0)
                    avoidStations = avoidStations.Concat(pushAgv.CacheRoute?.Stations).ToList();
                avoidStations = avoidStations.Distinct().ToList();
            }
            PosiblityPoint = GetTestParkingPoint2(agv, src, avoidStations, pushAgv, avoidPockets, canUsePocket);
            
            // The final choice is made by ViVi.SearchParkingPoint, and the call blocks until it
            // returns.
            if (PosiblityPoint.Count > 0)
                parkingStation = ViVi.SearchParkingPoint(agv, pushAgv, PosiblityPoint).GetAwaiter().GetResult();

            }
            finally
            {
                searching = false;
            }
            return parkingStation;
        }


        /// <summary>
        /// Expands outward from src one ring of RelationStations at a time, and the used list makes
        /// each station enter a ring only once. src is not marked as used at the start, so it can
        /// be reached again from a neighbour and tested like any other station.
        /// </summary>
        public static List<IStation> GetTestParkingPoint2(IAgv agv, IStation src,
            IList<IStation> avoidStations, IAgv pushAgv = null, IPocketLines avoidPockets = null, bool canUsePocket = true)
        {
            var current = src;
            var stations = new List<IStation> { src };
            var used = new List<IStation>();
            var results = new List<IStation>();
            while (true)
            {
                var eval = stations.ToList();
                stations.Clear();

                foreach (var _new in eval)
                {
                    var relatedStations = _new.RelationStations.Where(x => !used.Contains(x)).ToList();
                    if (relatedStations.Count == 0)
                        continue;

                    used.AddRange(relatedStations);
                    stations.AddRange(relatedStations);
                    // A neighbour qualifies only if no vehicle is on it, its resource point is
                    // unlocked, it is enabled, it is not a warehouse elevator, no route passes
                    // through it or targets it, and CheckParking accepts it given the station it
                    // was reached from.
                    var newResults = relatedStations.Where(x => x?.AgvOns?.Count == 0 && !x.ResPoint.IsLock && x.StaEnable && !(x as Station).IsWareHouseElevator && x.ResPoint.RouteItems?.Count == 0 && x.ResPoint.AsTargetRouteItems.Count == 0 && CheckParking(agv, canUsePocket, _new, x, avoidStations, pushAgv)).ToList();
                    results.AddRange(newResults);
                }

                // Stops when the last ring found no new stations.
                if (stations.Count == 0)
                {
                    break;
                }
                // The limit is checked only after a whole ring is done, so the result can go past
                // 33. For example, 30 results followed by a ring that adds 5 returns 35.
                if (results.Count > 32)
                {
                    break;
                }
            }
            return results;
        }

        #endregion
    }
}
