/*
 * Models one transport job for an AGV between two stations and moves it forward step by step. A
 * Task2Relation loop calls Polling about once a second. Each call holds a shared station-occupancy
 * lock and does one of three things: it completes the task when the AGV is at ToMark after pickup,
 * it sends the AGV to FromMark, or, once pickup is reached and flow control allows, it sends the
 * AGV on to ToMark. Tasks for one AGV are chained through Prev and Next, and PrevRatioSum totals
 * SelfRatio backwards along that chain. The remaining properties turn timestamps, type, priority
 * and state into durations, labels and brushes for display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;

namespace BradeZo.Model
{
    public class Task2 : INotifyPropertyChanged
    {
        /// <summary>
        /// Records which leg the task last dispatched: GoToFrom while heading to pickup, GoToTo
        /// while heading to drop-off, and None before any dispatch. StorageCanInCheck reads this
        /// value on other AGVs' running tasks.
        /// </summary>
        public enum ActionType
        {
            GoToFrom,
            GoToTo,
            None,
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return $"From: {FromMark},To: {ToMark},ID:{ID}";
        }

        #region Construct func
        /// <summary>
        /// Stamps a new Guid and the creation Time, then finds FromSta and ToSta by matching
        /// MarkPointValueMirror in API.Stations. If no station matches a mark, that station stays
        /// null, and later steps read members of these stations.
        /// </summary>
        public Task2(string type,string fromMark, string toMark, API.Task2PriorityEnum priority = API.Task2PriorityEnum.Normal, API.Task2ActionEnum action = API.Task2ActionEnum.PickAndDrop)
        {
            ID = Guid.NewGuid();
            Time = DateTime.Now;
            Type = type;
            FromMark = fromMark;
            ToMark = toMark;
            Priority = priority;
            Action = action;
            FromSta = API.Stations.Where(x => x.MarkPointValueMirror == FromMark).FirstOrDefault();
            ToSta = API.Stations.Where(x => x.MarkPointValueMirror == ToMark).FirstOrDefault();
        }
        #endregion
        #region Property

        // 从该任务到前面所有任务的选择优化结果总和
        public double PrevRatioSum
        {
            get => PrevRatioSumFunc();
        }
        /// <summary>
        /// Walks back from this task through Prev, adding each task's SelfRatio. It stops at the
        /// start of the chain or at the first task seen twice, so a cyclic Prev chain cannot loop
        /// forever. Example: ratios of 1.5 on this task and 2 on its Prev give 3.5. SelfRatio
        /// starts at double.MaxValue, so one unscored task in the walk makes the sum huge, and two
        /// of them make it positive infinity.
        /// </summary>
        public double PrevRatioSumFunc()
        {
            double prevRatioSum = 0;
            Task2 current = this;
            List<Task2> seenTasks = new List<Task2>();
            seenTasks.Add(current);
            while (current != null)
            {
                prevRatioSum += current.SelfRatio;
                current = current.Prev;
                if (seenTasks.Contains(current))
                {
                    break;
                }
                else
                {
                    seenTasks.Add(current);
                }
            }
            return prevRatioSum;
        }
        public Guid ID { get; set; }
        public DateTime Time { get; set; }
        public DateTime AllocationTime { get; set; }
        public DateTime ActionTime { get; set; }
        public DateTime ArrivalFromTime { get; set; }
        public DateTime FinishedTime { get; set; }
        /// <summary>
        /// Returns the absolute number of seconds between two stamps; Duration() keeps the result
        /// non-negative even if the stamps are in reverse order. While Running, it is ActionTime
        /// minus creation Time, which is the wait before Run. Otherwise it is the current time
        /// minus AllocationTime.
        /// </summary>
        public double WaittingSeconds
        {
            get
            {
                DateTime nextime;
                if (Running)
                {
                    nextime = ActionTime;
                    TimeSpan timeSpan = nextime.Subtract(Time);
                    timeSpan = timeSpan.Duration();
                    return timeSpan.TotalSeconds;
                }
                else
                {
                    nextime = DateTime.Now;
                    TimeSpan timeSpan = nextime.Subtract(AllocationTime);
                    timeSpan = timeSpan.Duration();
                    return timeSpan.TotalSeconds;
                }

            }
        }
        /// <summary>
        /// While Running, this is FinishedTime minus creation Time; otherwise it is the current
        /// time minus AllocationTime. FinishedTask sets Finished and FinishedTime but leaves
        /// Running unchanged, so a task that ran reports the full span from creation to finish.
        /// </summary>
        public double CostSeconds
        {
            get
            {
                DateTime nextime;
                if (Running)
                {
                    nextime = FinishedTime;
                    TimeSpan timeSpan = nextime.Subtract(Time);
                    timeSpan = timeSpan.Duration();
                    return timeSpan.TotalSeconds;
                }
                else
                {
                    nextime = DateTime.Now;
                    TimeSpan timeSpan = nextime.Subtract(AllocationTime);
                    timeSpan = timeSpan.Duration();
                    return timeSpan.TotalSeconds;
                }
            }
        }
        /// <summary>
        /// Uses the same pattern, but measures from ActionTime (the moment Run was called) to
        /// FinishedTime. Before Run, it falls back to the current time minus AllocationTime.
        /// </summary>
        public double ActionCostSeconds
        {
            get
            {
                DateTime nextime;
                if (Running)
                {
                    nextime = FinishedTime;
                    TimeSpan timeSpan = nextime.Subtract(ActionTime);
                    timeSpan = timeSpan.Duration();
                    return timeSpan.TotalSeconds;
                }
                else
                {
                    nextime = DateTime.Now;
                    TimeSpan timeSpan = nextime.Subtract(AllocationTime);
                    timeSpan = timeSpan.Duration();
                    return timeSpan.TotalSeconds;
                }
            }
        }
        /// <summary>
        /// Returns the placeholder "未知" until Finished is set, then formats CostSeconds through
        /// SCanvas.GetDateFromSeconds.
        /// </summary>
        public string CostTimeStr
        {
            get
            {
                if (!Finished)
                {
                    return "未知";
                }
                return Viewer.View.SCanvas.GetDateFromSeconds(CostSeconds);
            }
        }
        public string ActionCostTimeStr
        {
            get
            {
                if (!Finished)
                {
                    return "未知";
                }
                return Viewer.View.SCanvas.GetDateFromSeconds(ActionCostSeconds);
            }
        }



        public string Type { get; set; }
        public IAgv Agv { get; set; }   
        public string FromMark { get; set; }
        public string ToMark { get; set; }
        /// <summary>
        /// These brushes are static, so every task returns the same shared instances instead of
        /// building one per read.
        /// </summary>
        static Brush DeliveryBrush = Viewer.View.CoreHelper.ToBrush("#529AE4");
        static Brush StorageBrush = Viewer.View.CoreHelper.ToBrush("#BDDE42");
        static Brush TransferBrush = Viewer.View.CoreHelper.ToBrush("#42DE84");
        static Brush UrgentDeliveryBrush = Viewer.View.CoreHelper.ToBrush("#E9452D");
        static Brush UnknownBrush = Viewer.View.CoreHelper.ToBrush("#808080");
        /// <summary>
        /// Maps the four recognised Type strings to brushes by exact string comparison. Any other
        /// Type, including "紧急回流", gets UnknownBrush.
        /// </summary>
        public Brush TypeColor
        {
            get
            {
                if (Type == "出库")
                {
                    return DeliveryBrush;
                }
                else if (Type == "入库")
                {
                    return StorageBrush;
                }
                else if (Type == "移库")
                {
                    return TransferBrush;
                }
                else if (Type == "紧急出库")
                {
                    return UrgentDeliveryBrush;
                }
                return UnknownBrush;
            }
        }

        private API.Task2PriorityEnum priority = API.Task2PriorityEnum.Normal;
        /// <summary>
        /// The setter notifies only the derived PriorityStr and PriorityColor, not Priority itself,
        /// so bindings to those two refresh when the priority changes.
        /// </summary>
        public API.Task2PriorityEnum Priority
        {
            get => priority;
            set
            {
                priority = value;
                OnPropertyChanged("PriorityStr");
                OnPropertyChanged("PriorityColor");
            }
        }
        public string PriorityStr
        {
            get
            {
                if (Priority == API.Task2PriorityEnum.Normal)
                {
                    return "普通";
                }
                else if (Priority == API.Task2PriorityEnum.High)
                {
                    return "高";
                }
                else if (Priority == API.Task2PriorityEnum.Highest)
                {
                    return "立刻执行";
                }
                return "未知";
            }
        }
        static Brush PriorityNormalBrush = Viewer.View.CoreHelper.ToBrush("#F7EBE2");
        static Brush PriorityHighBrush = Viewer.View.CoreHelper.ToBrush("#D1AA66");
        static Brush PriorityHighestBrush = Viewer.View.CoreHelper.ToBrush("#E91414");
        /// <summary>
        /// An unrecognised priority falls back to the normal brush, while PriorityStr returns "未知"
        /// for the same value.
        /// </summary>
        public Brush PriorityColor
        {
            get
            {
                if (Priority == API.Task2PriorityEnum.Normal)
                {
                    return PriorityNormalBrush;
                }
                else if (Priority == API.Task2PriorityEnum.High)
                {
                    return PriorityHighBrush;
                }
                else if (Priority == API.Task2PriorityEnum.Highest)
                {
                    return PriorityHighestBrush;
                }
                return PriorityNormalBrush;
            }
        }

        private bool running = false;
        /// <summary>
        /// The setter notifies RunningStr and RunningColor, which both depend on this flag.
        /// </summary>
        public bool Running
        {
            get => running;
            set
            {
                running = value;
                OnPropertyChanged("RunningStr");
                OnPropertyChanged("RunningColor");
            }
        }
        /// <summary>
        /// Finished is an auto-property and raises no notification. A change to it shows in
        /// RunningStr and RunningColor only when Running next changes or the view reads them again.
        /// </summary>
        public bool Finished { get; set; } = false;
        /// <summary>
        /// Finished is checked before Running, so a finished task reads "已完成" even though Running
        /// stays true.
        /// </summary>
        public string RunningStr
        {
            get => Finished ? "已完成" : Running ? "执行中" : "未执行";
        }
        static Brush FinishedBrush = Viewer.View.CoreHelper.ToBrush("#3DC2EF");
        static Brush RunningBrush = Viewer.View.CoreHelper.ToBrush("#79EF3D");
        static Brush NotRunningBrush = Viewer.View.CoreHelper.ToBrush("#D16666");
        public Brush RunningColor
        {
            get => Finished ? FinishedBrush : Running ? RunningBrush : NotRunningBrush;
        }

        #endregion
        #region Runtime property
        /// <summary>
        /// The Task2Relation that owns this task. Run and Polling write to it, so it must be set
        /// before Run is called.
        /// </summary>
        public Task2Relation Parent { get; set; }
        /// <summary>
        /// Marks the start of the job: stamps ActionTime, sets Running, and makes this task the
        /// Parent's RunningTask, which is the task the relation's loop polls.
        /// </summary>
        public void Run()
        {
            ActionTime = DateTime.Now;
            Running = true;
            Parent.RunningTask = this;
        }
        /// <summary>
        /// Decides whether a leg may be dispatched now. For "出库" and "紧急出库" it limits only the
        /// drop-off leg, and only when ToSta is in DeliveryStas or auto-match is on. For "入库" it
        /// limits only the pickup leg, using FromSta and StorageMaxCache. Every other combination
        /// of type and leg returns true.
        /// </summary>
        public bool FlowControl(ActionType type)
        {
            if(Type == "出库" || Type == "紧急出库")
            {
                if(type == ActionType.GoToTo)
                {
                    if (Task2Infos.Instance.DeliveryStas.Contains(ToSta) || Task2Infos.Instance.DeliveryStasAutoMatch)
                    {
                        // Counts the distinct AGVs that either target the station or hold it in
                        // the occupancy table. Example: with DeliveryMaxCache 2, targets {A} and
                        // occupants {A, B} give 2 distinct AGVs, so the method returns false and
                        // the leg waits.
                        var recordTargets = ToSta.AsTarget.Select(x => x.Agv).ToList();
                        recordTargets.AddRange(Task2Infos.Instance.GetOccupy(ToSta));
                        recordTargets = recordTargets.Distinct().ToList();
                        if (recordTargets.Count < Task2Infos.Instance.DeliveryMaxCache) return true;
                        return false;
                    }
                }
            }
            else if(Type == "入库")
            {
                if (type == ActionType.GoToFrom)
                {
                    // A storage pickup also requires the AGV's own cargo areas to be empty before
                    // the station limit is checked.
                    if (!API.IsEmpty(Agv.CargoAreas)) return false;
                    if (Task2Infos.Instance.StorageStas.Contains(FromSta) || Task2Infos.Instance.StorageStasAutoMatch)
                    {
                        var recordTargets = FromSta.AsTarget.Select(x => x.Agv).ToList();
                        recordTargets.AddRange(Task2Infos.Instance.GetOccupy(FromSta));
                        recordTargets = recordTargets.Distinct().ToList();
                        if (recordTargets.Count < Task2Infos.Instance.StorageMaxCache) return true;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Set once the AGV reaches FromMark with no pending tasks other than push moves. It gates
        /// completion in Polling, and it lets the drop-off leg continue after the AGV has left
        /// FromMark.
        /// </summary>
        public bool ArrivalFrom { get;set; }

        public void Polling()
        {
            // Holds the station-occupancy lock for the whole pass, so the occupancy checks and
            // StationOccupyFunc calls below see and change the table consistently across the
            // relations' loops.
            lock (Task2Infos.Instance._lockStationOccupys)
            {
                // Looks up the relation by Agv instead of taking it from Parent. It is used only
                // after completion, to start the next task.
                Task2Relation relation = Task2Infos.Instance.TaskRelation.Where(x => x.Agv == Agv).FirstOrDefault();
                // Completion requires all three conditions: the AGV is on ToMark, it has no queued
                // tasks, and pickup was already reached. Without ArrivalFrom, a task whose AGV
                // happened to start on ToMark would finish at once.
                if (Agv.Location?.OnMarkPoint?.MarkPointValueMirror == ToMark && Agv.Tasks.Count == 0
                    && ArrivalFrom)
                {
                    // Releases the virtual route reservations made for the prepared next route.
                    // For each route item, the matching VirtualRouteWiths entry (compared with
                    // EqualsWithCloneFrom) is removed from its path, and the path is redrawn if
                    // route tags are shown.
                    if(Agv.NextTargetRoutePrepare != null)
                    {
                        Agv.NextTargetRoutePrepare.Routes.Foreach((routeItem) =>
                        {
                            var vr = routeItem.Path.VirtualRouteWiths.Where(x => x.RouteItem.EqualsWithCloneFrom(routeItem)).FirstOrDefault();
                            routeItem.Path.VirtualRouteWiths.Remove(vr);
                            if (Global.Instance.ShowRouteWithTag)
                            {
                                routeItem?.Path?.SafeInvalidate();
                            }
                        });
                    }

                    // For storage types, removes ToSta from AsStorageSta, which StorageCanInCheck
                    // treats as a station reserved by another storage job.
                    if (Type == "入库" || Type == "紧急回流")
                    {
                        if (Task2Infos.Instance.AsStorageSta.Contains(ToSta))
                            Task2Infos.Instance.AsStorageSta.Remove(ToSta);
                    }
                    // Clears the prepared targets, then calls FinishedTask. FinishedTask unlinks
                    // this task from its successor, so GetHead below lands on the successor.
                    Agv.NextTargetPrepare = null;
                    Agv.NextTargetRoutePrepare = null;
                    Parent.FinishedTask(this);
                    Agv.WorkingOn = null;
                    if (relation != null)
                    {
                        // Takes the relation's first remaining task and walks to the head of its
                        // chain. If that head is not yet running, it is bound to this relation and
                        // started. When no tasks are left, the Parent's RunningTask is cleared,
                        // which lets the relation's idle timer start counting.
                        var task2 = relation.Task2s.FirstOrDefault()?.GetHead();
                        if (task2 != null)
                        {
                            if (task2.Running == false)
                            {
                                task2.Parent = relation;
                                task2.Run();
                            }
                        }
                        else
                            Parent.RunningTask = null;
                    }
                    // Returning here stops a finished task from dispatching another leg in the
                    // same pass.
                    return;
                }
                // Pickup leg: whenever flow control allows and the AGV has no queued tasks,
                // FromSta is recorded as occupied by this AGV, ToSta is set as the next target,
                // and the AGV is sent to FromMark.
                if (FlowControl(ActionType.GoToFrom))
                {
                    if (Agv.Tasks.Count == 0)
                    {
                        Task2Infos.Instance.StationOccupyFunc(FromSta, Agv);
                        Agv.NextTargetPrepare = ToSta;
                        Agv.WorkingOn = null;
                        CurrentAction = ActionType.GoToFrom;
                        // The first callback given to GoTo sets WorkingOn to FromSta only when the
                        // AGV's current mark belongs to that station. The second callback is
                        // empty.
                        Agv.GoTo(FromMark, (reason) =>
                        {
                            if (Agv.Location?.OnMarkPoint?.RelationSta == FromSta)
                                Agv.WorkingOn = FromSta;
                            // 模拟上货
                            if (Global.Instance.SimulatorEnable)
                            {
                                if (Type == "出库" || Type == "紧急出库")
                                {
                                    foreach (var fromArea in FromSta.CargoAreas)
                                    {
                                        API.MoveToOtherArea(fromArea, Agv.CargoAreas.FirstOrDefault());
                                    }
                                }
                                else if (Type == "入库" || Type == "紧急回流")
                                {
                                    if (API.IsEmpty(FromSta.CargoAreas))
                                    {
                                        Random random = new Random();
                                        Random countRandom = new Random();
                                        Global.SafeListObserverable<CargoInfo> source = CargoInfoCollection.Instance.CargoInfos;
                                        var cargoArea = FromSta.CargoAreas.FirstOrDefault();
                                        var tray = API.ContainerPlace(cargoArea, "电动车托盘");
                                        if (Type != "紧急回流")
                                        {
                                            int rdInt = random.Next(source.Count);
                                            int cargoCount = countRandom.Next(0, 6);
                                            var cargo = source[rdInt];
                                            API.CargoPlace(tray, cargo.Name, cargoCount);
                                        }
                                    }
                                    foreach (var fromArea in FromSta.CargoAreas)
                                    {
                                        API.MoveToOtherArea(fromArea, Agv.CargoAreas.FirstOrDefault());
                                    }
                                }
                            }
                        }, () =>
                        {

                        });
                    }
                }
                // Drop-off leg: runs when flow control allows, the AGV is at FromMark or has
                // already arrived there once, and it has no tasks other than push moves ("推挤任务").
                // This way a queued push move does not hold up the job.
                if (FlowControl(ActionType.GoToTo))
                {
                    if ((Agv.Location?.OnMarkPoint?.MarkPointValueMirror == FromMark || ArrivalFrom) && Agv.Tasks.Count(x => x.TaskInfo != "推挤任务")==0)
                    {
                        // Runs on the first arrival only: stamps ArrivalFromTime, sets ArrivalFrom
                        // and, if there is a successor, makes the successor's FromSta the AGV's
                        // next target.
                        if (!ArrivalFrom)
                        {
                            ArrivalFromTime = DateTime.Now;
                            ArrivalFrom = true;

                            var thisNext = Next;
                            if (thisNext != null)
                                Agv.NextTargetPrepare = thisNext.FromSta;
                        }
                        //模拟取货
                        if (Agv.Location?.OnMarkPoint?.MarkPointValueMirror == FromMark)
                        {
                            if (Global.Instance.SimulatorEnable)
                            {
                                if (Type == "出库" || Type == "紧急出库")
                                {
                                    foreach (var toArea in ToSta.CargoAreas)
                                        API.TakeAll(toArea);
                                }
                            }
                        }
                        // For storage types whose ToSta belongs to a pocket line,
                        // StorageCanInCheck decides whether to hold; only the first pocket line
                        // the station belongs to is checked. The passageway test comes before the
                        // plain pocket-line test because a passageway is also passed as a pocket
                        // line. A passageway checks both station orders and holds if either one
                        // reports a block.
                        bool flowCached = false;
                        if (Type == "入库" || Type == "紧急回流")
                        {
                            if (ToSta.BelongPocketLines.Count > 0)
                            {
                                var _pocketLines = ToSta.BelongPocketLines.FirstOrDefault();

                                if (_pocketLines is IPassageWays passageWays)
                                {
                                    var stas1 = passageWays.OrderStations1;
                                    var stas2 = passageWays.OrderStations2;
                                    var ret1 = StorageCanInCheck(_pocketLines, stas1);
                                    var ret2 = StorageCanInCheck(_pocketLines, stas2);
                                    if (ret1 || ret2) flowCached = true;
                                }
                                else if (_pocketLines is IPocketLines pocketLines)
                                {
                                    var stas1 = pocketLines.OrderStations;
                                    var ret1 = StorageCanInCheck(_pocketLines, stas1);
                                    if (ret1) flowCached = true;
                                }
                            }
                        }
                        // When the task is not held, ToSta is marked occupied by this AGV and the
                        // AGV is sent to ToMark. A held task tries again on the next poll.
                        if (!flowCached)
                        {
                            Task2Infos.Instance.StationOccupyFunc(ToSta, Agv);
                            Agv.WorkingOn = null;
                            CurrentAction = ActionType.GoToTo;
                            // As with pickup, WorkingOn becomes ToSta only if the AGV stopped on
                            // its mark. In simulation, a delivery empties the AGV's areas, and
                            // "入库" moves their cargo into ToSta's first area.
                            Agv.GoTo(ToMark, (reason) =>
                            {
                                if (Agv.Location?.OnMarkPoint?.RelationSta == ToSta)
                                    Agv.WorkingOn = ToSta;
                                // 模拟下货
                                if (Global.Instance.SimulatorEnable)
                                {
                                    if (Type == "出库" || Type == "紧急出库")
                                    {
                                        foreach (var fromArea in Agv.CargoAreas)
                                        {
                                            API.TakeAll(fromArea);
                                        }
                                    }
                                    else if (Type == "入库")
                                    {
                                        foreach (var fromArea in Agv.CargoAreas)
                                        {
                                            API.MoveToOtherArea(fromArea, ToSta.CargoAreas.FirstOrDefault());
                                        }
                                    }
                                }
                            }, () =>
                            {

                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when storage into ToSta must wait. It scans stas from the last station down
        /// to ToSta's index. For example, with the order S0, S1, S2, S3 and ToSta S1, it checks S3,
        /// S2, then S1. It holds on the first station that has cargo, that is not ToSta but is
        /// reserved in AsStorageSta, or that is targeted by another AGV whose running task uses
        /// this pocket line in the conflicting direction.
        /// </summary>
        public bool StorageCanInCheck(IPocketLines _pocketLines, RouteHelper.SmartArray<IStation> stas)
        {
            bool flowCached = false;
            bool jumpOutLoop = false;

            var currentIdx = stas.IndexOf(ToSta);
            for (int i = stas.Count - 1; i >= currentIdx; i--)
            {
                if (jumpOutLoop) break;
                var allowSta = stas[i];
                if (API.IsEmpty(allowSta.CargoAreas) == false)// 该货道中有货物不允许入驻
                {
                    flowCached = true;
                    break;
                }
                if (allowSta != ToSta)
                {
                    if (Task2Infos.Instance.AsStorageSta.Contains(allowSta))
                    {
                        flowCached = true;
                        break;
                    }
                }
                // A conflict is another AGV targeting this station whose running task is either a
                // delivery into this pocket line that is still on its pickup leg, or a storage job
                // out of this pocket line that is on its drop-off leg. The AGV running this task
                // is skipped. The break leaves only the foreach, so jumpOutLoop stops the outer
                // scan at its next iteration.
                if (allowSta.AsTarget?.Count > 0)
                {
                    var allowOps = allowSta.AsTarget.Select(x => x.Agv).ToList();
                    foreach (var allowOp in allowOps)
                    {
                        if (allowOp == Agv) continue;
                        Task2Relation allowRelation =
                            Task2Infos.Instance.TaskRelation.Where(x => x.Agv == allowOp).FirstOrDefault();
                        if (allowRelation != null && allowRelation.RunningTask != null)
                        {
                            
                            if (allowRelation.RunningTask != null)
                            {
                                if (allowRelation.RunningTask.Type == "出库" || allowRelation.RunningTask.Type == "紧急出库")
                                {
                                    if (allowRelation.RunningTask.ToSta.BelongPocketLines.Contains(_pocketLines))
                                    {
                                        if (allowRelation.RunningTask.CurrentAction == ActionType.GoToFrom)
                                        {
                                            flowCached = true;
                                            jumpOutLoop = true;
                                            break;
                                        }
                                    }
                                }
                                else if (allowRelation.RunningTask.Type == "入库" || allowRelation.RunningTask.Type == "紧急回流")
                                {
                                    if (allowRelation.RunningTask.FromSta.BelongPocketLines.Contains(_pocketLines))
                                    {
                                        if (allowRelation.RunningTask.CurrentAction == ActionType.GoToTo)
                                        {
                                            flowCached = true;
                                            jumpOutLoop = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return flowCached;
        }

        #endregion
        #region Runtime data
        public string Status { get; set; } = "";

        /// <summary>
        /// Set just before each GoTo, and read by StorageCanInCheck on other AGVs' tasks.
        /// </summary>
        public ActionType CurrentAction { get; set; } = ActionType.None;
        #region CPU
        /// <summary>
        /// Starts at double.MaxValue until it is assigned; PrevRatioSumFunc adds it up along the
        /// Prev chain.
        /// </summary>
        public double SelfRatio { get; set; } = double.MaxValue;
        public List<(API.Task2PickFromEnum pickFrom, IAgv agv, Task2 task2, (int agvIdx, double? roundTime)? cache)> CacheRatios { get; set; } = new List<(API.Task2PickFromEnum pickFrom, IAgv agv, Task2 task2, (int agvIdx, double? roundTime)? cache)>();
        #endregion
        #endregion
        #region Linked List
        /// <summary>
        /// The chain of tasks for one AGV. The only link change here is FinishedTask clearing the
        /// successor's Prev, so any code that links tasks must keep Next and Prev consistent.
        /// </summary>
        public Task2 Next { get; set; }
        public Task2 Prev { get; set; }


        /// <summary>
        /// NextContains and PrevContains each walk one direction, starting with this task, so a
        /// task always contains itself. Unlike PrevRatioSumFunc, they have no cycle guard and rely
        /// on the links ending in null.
        /// </summary>
        public bool NextContains(Task2 task)
        {
            Task2 current = this;
            while (current != null)
            {
                if (current == task) return true;
                current = current.Next;
            }
            return false;
        }
        public bool PrevContains(Task2 task)
        {
            Task2 current = this;
            while (current != null)
            {
                if (current == task) return true;
                current = current.Prev;
            }
            return false;
        }
        
        /// <summary>
        /// Follows Prev to the first task of the chain; a task with no Prev is its own head.
        /// </summary>
        public Task2 GetHead()
        {
            Task2 head = null;
            Task2 current = this;
            while (current != null)
            {
                head = current;
                current = current.Prev;
            }
            if(head == null)
            {
                if (Parent.Task2s.Contains(this))
                    return Parent.Task2s.FirstOrDefault();
                else if(Parent.FinishedTask2s.Contains(this))
                    return Parent.FinishedTask2s.FirstOrDefault();
            }
            return head;
        }
        /// <summary>
        /// Returns the zero-based position counted from the head along Next. For example, in the
        /// chain A, B, C, task C returns 2. If the Next links never reach this task, the result is
        /// the number of tasks walked from the head.
        /// </summary>
        public int GetIdx()
        {
            Task2 head = GetHead();

            int idx = 0;
            Task2 current = head;
            while (current != null)
            {
                if(current == this)
                {
                    break;
                }
                idx++;
                current = current.Next;
            }
            return idx;
        }
        /// <summary>
        /// Follows Next to the last task; a task with no Next is its own tail.
        /// </summary>
        public Task2 GetTail()
        {
            Task2 tail = null;
            Task2 current = this;
            while (current != null)
            {
                tail = current;
                current = current.Next;
            }
            if (tail == null)
            {
                if (Parent.Task2s.Contains(this))
                    return Parent.Task2s.FirstOrDefault();
                else if (Parent.FinishedTask2s.Contains(this))
                    return Parent.FinishedTask2s.FirstOrDefault();
            }
            return tail;
        }
        /// <summary>
        /// Restarts from the head, so it searches the whole chain and not just the successors.
        /// </summary>
        public bool ChainContains(Task2 task)
        {
            Task2 head = GetHead();

            Task2 current = head;
            while (current != null)
            {
                if (current == task) return true;
                current = current.Next;
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string when there is no successor.
        /// </summary>
        public string NextID
        {
            get => Next == null ? "" : Next.ID.ToString();
        }

        #endregion

        #region Passing property
        /// <summary>
        /// These are found from the marks at construction; setting FromMark or ToMark later does
        /// not update them.
        /// </summary>
        public IStation FromSta { get; set; }
        public IStation ToSta { get; set; }
        public API.Task2ActionEnum Action { get; set; } = API.Task2ActionEnum.PickAndDrop;

        #endregion
    }
}
