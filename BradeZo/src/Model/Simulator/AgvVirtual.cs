/*
 * Simulates one AGV for a route planner. Motion, rotation, pallet turns and battery drain are
 * advanced by a background loop that ticks every 500 ms, divided by Global.Instance.SimulatorRate.
 * The constructor builds Motor and Battery, and in DigitalTwin mode a communication link, and then
 * calls Init. Init subscribes to the IAgv's route and task events. Those handlers decide what the
 * AGV does next by setting shared fields such as Status, Action, NeedMove, CurRouteItem,
 * LastRouteDist and the rotation targets. The loop reads those fields each tick. In Virtual mode
 * it reports readings straight to AgvObj, and in any other mode it raises
 * AgvVirtualUpdateStatusEvent; Dispose unsubscribes and stops the loop.
 */
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static BradeZo.Modules.Algorithm.GeometryHelper;

namespace BradeZo.Model.Simulator
{
    /// <summary>
    /// Both the route event handlers and the loop thread write to the same fields, so a handler's
    /// changes take effect on the loop's next tick.
    /// </summary>
    public class AgvVirtual : IAgvVirtual, ISimulator
    {
        public string ShowText => this.ID.ToString();
        public Guid ID { get; set; } = Guid.Empty;
        public IAgv? AgvObj { get; set; }
        public IBatteryVirtual? Battery { get; set; }
        public IMotorVirtual? Motor { get; set; }
        public Commu.IVirtualCommu? Commu { get; set; }

        public event AgvVirtualUpdateStatusEventHandler? AgvVirtualUpdateStatusEvent;
        public event AgvVirtualRunStatusChangedEventHandler? AgvVirtualRunStatusChangedEvent;
        public event AgvVirtualGetNewMarkEventHandler? AgvVirtualGetNewMarkEvent;
        public event AgvVirtualActionEventHandler? AgvVirtualActionEvent;


        /// <summary>
        /// The setter moves the old value into LastMarkPrev. For example, setting "A" and then "B"
        /// leaves LastMarkPrev "A". Setting "B" again makes LastMarkPrev "B" as well.
        /// </summary>
        public string LastMark
        {
            get => this.lastMark;
            set
            {
                this.LastMarkPrev = this.lastMark;
                this.lastMark = value;
            }
        }

        public Global.SafeListObserverable<ICommuMedia> Commus { get; set; } = new();
        public string LastMarkPrev { get; set; } = "";
        private string lastMark = "";
        /// <summary>
        /// Seconds that an Other action lasts. The loop compares ActionTimeUsed with this value and
        /// then ends the action.
        /// </summary>
        public double ActionTimeOver { get; set; } = 2;
        public double ActionTimeUsed { get; set; } = 0;
        /// <summary>
        /// Start time of the current Other action, set by ActionRecv. Each tick the loop measures
        /// the absolute elapsed time since this moment.
        /// </summary>
        public DateTime ActionTimeRecord { get; set; }
        public string ActionName { get; set; } = "";
        /// <summary>
        /// NaN until Init seeds it from AgvObj.Radian in degrees. It changes only when a rotation
        /// completes, and the loop reports it through AngleStd.
        /// </summary>
        public double CurrentAngle { get; set; } = double.NaN;
        /// <summary>
        /// Turn rate per second of simulated time. At SimulatorRate 1 each 500 ms tick turns 30 ×
        /// 0.5 = 15 degrees.
        /// </summary>
        public double TurnSpeed { get; set; } = 30;
        public int TurnWaitTime { get; set; } = 0;

        /// <summary>
        /// Both callbacks default to empty lambdas, so invoking them without assigning one does
        /// nothing.
        /// </summary>
        public Action<ICommuOwner, ICommuMedia> ConnecttedCallback { get; set; } = (owner, media) => { };
        public Action<ICommuOwner, ICommuMedia> DisconnecttedCallback { get; set; } = (owner, media) => { };

        /// <summary>
        /// World coordinates derived from CurLocationPixel through AgvObj.Dot. Outside Virtual mode
        /// the loop reports this value with a random offset added.
        /// </summary>
        public System.Windows.Point CurLocationWorld { get; set; }

        public bool Record { get; set; } = false;


        /// <summary>
        /// Chooses what the Action status does in the loop. Other ends after ActionTimeOver
        /// seconds, and PalletRotate steps the pallet toward TargetPalletAngle.
        /// </summary>
        public enum ActionEnum
        {
            None,
            Charging,
            Other,
            PalletRotate
        }
        public ActionEnum Action { get; set; } = ActionEnum.None;

        /// <summary>
        /// The loop branches on this value each tick: Moving consumes motor distance, Rotate steps
        /// the body angle, Stop only drains idle cost, and Action runs the current ActionEnum.
        /// </summary>
        public enum StatusEnum
        {
            Moving, Rotate, Stop, Action
        }

        /// <summary>
        /// Written only by the Status setter, which copies the old status here before storing the
        /// new one.
        /// </summary>
        public StatusEnum PrevStatus { get; set; } = StatusEnum.Stop;
        private StatusEnum status = StatusEnum.Stop;

        public delegate void AgvVirtualUpdateStatusEventHandler(object sender, AgvVirtualUpdateStatusEventArgs e);
        public delegate void AgvVirtualRunStatusChangedEventHandler(object sender, AgvVirtualRunStatusChangedEventArgs e);
        public delegate void AgvVirtualGetNewMarkEventHandler(object sender, AgvVirtualGetNewMarkEventArgs e);
        public delegate void AgvVirtualGetNewMarkInfoEventHandler(object sender, AgvVirtualGetNewMarkInfoEventArgs e);
        public delegate void AgvVirtualActionEventHandler(object sender, AgvVirtualActionEventArgs e);

        public double RouteItemRestLength { get; set; } = 0;
        /// <summary>
        /// Cost per call of ConvertCostToSecond while stopped or during an action. For example,
        /// 0.08 / 3600 × 2 ≈ 0.0000444 is drained per tick.
        /// </summary>
        public double IdleCost { get; set; } = 0.08;
        /// <summary>
        /// Cost applied at or above the motor's maximum speed. MotorCost scales it linearly below
        /// that speed.
        /// </summary>
        public double UsingCostRate { get; set; } = 0.5;

        /// <summary>
        /// Base tick period in milliseconds. Both the loop delay and each animation duration divide
        /// it by SimulatorRate.
        /// </summary>
        private static int interval = 500; // ms

        /// <summary>
        /// Every assignment, including one to the same value, shifts the old status into
        /// PrevStatus.
        /// </summary>
        public StatusEnum Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.PrevStatus = this.status;
                this.status = value;
            }
        }

        /// <summary>
        /// Starts as NaN and is filled the first time the loop computes a position along a route
        /// item.
        /// </summary>
        public Point CurLocationPixel { get; set; } = new Point(double.NaN, double.NaN);



        public Viewer.View.IPath? CurOnPath { get; set; } = null;
        /// <summary>
        /// Route item the AGV is travelling. It is set by the enter-route handler and by Init, and
        /// cleared when a route finishes.
        /// </summary>
        public IRouteItem? CurRouteItem { get; set; } = null;
        /// <summary>
        /// Pixel distance left on CurRouteItem. Null means no item is being tracked, and 0 means
        /// the end has been reached. The loop subtracts moved distance from it, and pallet rotation
        /// resets it to the item's full length.
        /// </summary>
        private double? LastRouteDist = 0;
        internal double PrevMotorDistance { get; set; }

        /// <summary>
        /// The background loop started by Init. Dispose stops it by setting breakFlag and
        /// cancelling the token.
        /// </summary>
        private System.Threading.Tasks.Task? keepTask = null;
        private System.Threading.CancellationTokenSource? cancellationTokenSource = null;
        private bool breakFlag = false;


        /// <summary>
        /// Motor and Battery must exist before Init runs, because Init subscribes to Motor events
        /// and the loop charges Battery on every tick.
        /// </summary>
        public AgvVirtual(IAgv agv)
        {
            this.AgvObj = agv;

            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                #region 获取IP
                // In DigitalTwin mode the communication endpoint comes from VirtualHelper. The
                // link is built only in that mode, and Dispose disposes it only in that mode.
                var (media, dev) = VirtualHelper.ConfigVirtualCommu(this.AgvObj);
                if (this.Commu == null) this.Commu = new Commu.VirtualCommu(this, agv, media, dev);
                #endregion
            }

            if (this.Motor == null) this.Motor = new MotorVirtual(this, agv);

            if (this.Battery == null) this.Battery = new BatteryVirtual(this, agv);

            this.Init();
        }

        /// <summary>
        /// Set to true whenever a pallet rotation is started, by the enter-route handler,
        /// TaskFinished or Init.
        /// </summary>
        public bool NeedPalletRotate { get; set; } = false;


        #region Methods
        /// <summary>
        /// Setting Moving makes the loop start taking motor interval distance and subtracting it
        /// from LastRouteDist on the next tick.
        /// </summary>
        public void Run(double speed, BranchMode branch = BranchMode.MaybeMiddle)
        {
            this.Motor.Run(speed);
            this.Status = StatusEnum.Moving;
        }

        /// <summary>
        /// Outside Moving the call is ignored, so the speed only changes on the next Run.
        /// </summary>
        public void ChangeSpeed(double speed)
        {
            if (this.Status == StatusEnum.Moving) this.Motor?.ChangeSpeed(speed);
        }

        /// <summary>
        /// Both Stop and CrashStop leave Status as Stop. The only difference between them is the
        /// Motor call.
        /// </summary>
        public void Stop()
        {
            this.Motor.Stop();
            this.Status = StatusEnum.Stop;
        }

        public void CrashStop()
        {
            this.Motor.CrashStop();
            this.Status = StatusEnum.Stop;
        }

        /// <summary>
        /// Starts a timed action. The loop's Action branch counts elapsed seconds from
        /// ActionTimeRecord. After ActionTimeOver it sets Status back to Stop and raises
        /// AgvVirtualActionEvent with ActionName.
        /// </summary>
        public void ActionRecv(string actionName)
        {
            this.Motor.CrashStop();
            this.ActionTimeUsed = 0;
            this.ActionName = actionName;
            this.ActionTimeRecord = DateTime.Now;
            this.Action = ActionEnum.Other;
            this.Status = StatusEnum.Action;
        }


        /// <summary>
        /// The loop's Rotate branch turns the body only while NeedRotateAngle is non-null, so this
        /// method on its own leaves the AGV in Rotate while it is still charged rotation cost.
        /// </summary>
        public void TurnAngle(double angle)
        {
            this.Motor.CrashStop();
            this.Status = StatusEnum.Rotate;
        }

        public void SetMaxSpeed(double speed)
        {
            this.Motor.SetMaxSpeed(speed);
        }

        public void Charging(bool enable)
        {
        }

        /// <summary>
        /// rate is the requested speed divided by the motor's top speed. For example, with a top
        /// speed of 2, a speed of 1 gives rate 0.5 and a cost of 0.25. Any speed of 2 or more gives
        /// the full 0.5.
        /// </summary>
        public double MotorCost(double speed)
        {
            var rate = speed / this.Motor.RotationToSpeed(this.Motor.MaxRotationRate);
            if (rate > 1) return this.UsingCostRate;
            else return this.UsingCostRate * rate;
        }

        /// <summary>
        /// Divides by 3600 and doubles. For example, a cost of 0.5 gives about 0.000278, which the
        /// loop charges once per tick.
        /// </summary>
        public double ConvertCostToSecond(double cost)
        {
            var perSecond = cost / 60 / 60 * 2;
            return perSecond;
        }
        #endregion
        /// <summary>
        /// Set from the sign of NeedRotateAngle: positive means Anticlockwise_Left. The loop draws
        /// a rotation step only while the angle still differs from TargetAgvAngle in this
        /// direction.
        /// </summary>
        private GeometryHelper.AngleRelation NeedRotateDirection = GeometryHelper.AngleRelation.NoRotate;
        /// <summary>
        /// Angle of rotation still left to turn, as a signed value. The loop moves it toward zero
        /// by one step per tick and sets it to null when the turn is done.
        /// </summary>
        public double? NeedRotateAngle { get; set; }
        /// <summary>
        /// Holds the decision's PalletRotateRadian after RadianToAngle. The loop reduces its
        /// magnitude by up to 30 per tick until it is within 6.
        /// </summary>
        public double? PalletRotateRadian { get; set; }

        /// <summary>
        /// The next four fields cache the decision's last pallet rotation so that TaskFinished can
        /// replay it after the route ends.
        /// </summary>
        private double LastTargetPalletAngle = 0;
        public double? LastPalletRotateRadian { get; set; }
        private double LastPalletRotateAgvInitAngle = 0;
        /// <summary>
        /// Body angle currently drawn during a rotation. It starts at the view's angle and moves
        /// one step per tick.
        /// </summary>
        private double RotateAgvInitAngle = 0;
        /// <summary>
        /// Pallet angle currently drawn. It starts at CargoPalletAngle and is stepped either by the
        /// pallet loop or together with the body when RotateWith is true.
        /// </summary>
        private double PalletRotateAgvInitAngle = 0;
        /// <summary>
        /// Body angle at which a rotation ends: AngleStd of the path's InAngle minus WorkAngle. For
        /// example, InAngle 90 and WorkAngle 0 give 90.
        /// </summary>
        private double TargetAgvAngle = 0;
        /// <summary>
        /// Final pallet angle. When the pallet rotation finishes it is written directly to
        /// CargoPalletAngle.
        /// </summary>
        private double TargetPalletAngle = 0;

        /// <summary>
        /// When true, the pallet turns in the Rotate branch together with the body, and the
        /// separate pallet stepping in the Action branch is skipped.
        /// </summary>
        public bool RotateWith { get; set; }
        public AgvVirtual.ActionEnum? CacheAction { get; set; }
        public AgvVirtual.StatusEnum? CacheStatus { get; set; }
        /// <summary>
        /// Decision kept while a separate pallet rotation is running. When that rotation completes,
        /// the loop uses CurRouteItem's decision to drive or rotate, then clears this field.
        /// </summary>
        public Items.Decision? CacheDecision { get; set; }
        /// <summary>
        /// Whenever this is true and Status is not Moving, the loop calls Run again at the current
        /// item's speed.
        /// </summary>
        public bool NeedMove { get; set; }

        /// <summary>
        /// Handles arrival on a new route item; a repeat event for the same item is ignored. It
        /// resets LastRouteDist to the item's full length. In Virtual mode it may start a pallet
        /// rotation, defer the body's turn, drive, or start a body rotation. In other modes it only
        /// adjusts speed while already moving or starts a rotation.
        /// </summary>
        private void AgvObj_EnterNewRouteEvent(object? sender, EnterNewRouteEventArgs e)
        {
            if (this.CurRouteItem == e.Current) return;
            this.LastRouteDist = e.Current.Distance;
            this.CurRouteItem = e.Current;
            var item = e.Current;
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
            {
                if (item != null)
                {
                    // The replay starts from this decision's TargetPalletAngle, which is the
                    // pallet angle the current rotation ends at.
                    if (item.Decision.LastPalletRotateMovement != null)
                    {
                        this.LastPalletRotateRadian = item.Decision.LastPalletRotateRadian.RadianToAngle();
                        this.LastTargetPalletAngle = item.Decision.LastTargetPalletAngle;
                        this.LastPalletRotateAgvInitAngle = item.Decision.TargetPalletAngle;
                    }
                    if (item.Decision.PalletRotateMovement != null)
                    {
                        var agv = this.AgvObj as Items.Agv;
                        // The threshold is compared with the decision's value in radians, before
                        // conversion. Anything within 0.1 rad is treated as no pallet turn.
                        if (Math.Abs(item.Decision.PalletRotateRadian) > 0.1)
                        {
                            this.NeedMove = false;
                            this.Status = StatusEnum.Action;
                            this.PalletRotateRadian = item.Decision.PalletRotateRadian.RadianToAngle();
                            this.TargetPalletAngle = item.Decision.TargetPalletAngle;
                            this.PalletRotateAgvInitAngle = (this.AgvObj as Items.Agv).CargoPalletAngle;
                            this.RotateWith = item.Decision.RotateWith;
                            this.NeedPalletRotate = true;
                            this.Action = ActionEnum.PalletRotate;
                            // The result is dropped here, as in the loop's non-moving paths, so
                            // distance read at this point never reaches LastRouteDist.
                            this.Motor.GetIntervalDistance();
                        }
                    }
                    // Action may still be PalletRotate from an earlier item. A separate pallet
                    // turn postpones the body's drive or turn until the loop finishes it.
                    if (this.Action == ActionEnum.PalletRotate && (!this.RotateWith) && Math.Abs(item.Decision.PalletRotateRadian) > 0.1)
                    {
                        //如果托盘在运动中，AGV需要转向，则缓存Decision等,待托盘来一段时间后再来转向
                        this.CacheDecision = item.Decision;
                    }
                    else
                    {
                        if (item.Decision.NeedRotate == false)
                        {
                            this.NeedMove = true;
                            if (this.Status == StatusEnum.Moving)
                            {
                                var speed = RouteHelper.GetSpeed(item, this.AgvObj);
                                // Speed drops to 30% before a required stop. For example, 1.0
                                // becomes 0.3.
                                speed = RouteHelper.NextNeedStop(item) ? speed * 0.3 : speed;
                                this.ChangeSpeed(speed);
                            }
                            else if (this.Status == StatusEnum.Stop)
                            {
                                var speed = RouteHelper.GetSpeed(item, this.AgvObj);
                                speed = RouteHelper.NextNeedStop(item) ? speed * 0.3 : speed;
                                this.Run(speed);
                            }
                        }
                        else
                        {
                            // NeedMove is cleared so that the loop does not restart the motor; the
                            // Rotate branch sets it again when the turn completes.
                            this.NeedMove = false;
                            this.Status = StatusEnum.Rotate;
                            this.RotateAgvInitAngle = this.AgvObj.View.Radian.RadianToAngle();
                            this.NeedRotateAngle = item.Decision.RotateAngle;
                            //向下告诉AGV模型的位置 方向
                            this.TargetAgvAngle = GeometryHelper.AngleStd(item.Decision.Info.CurPath.InAngle - (double)item.Decision.WorkAngle!);
                            // A NeedRotateAngle of 0 falls to Clockwise_Right, but the loop then
                            // completes on its first tick because 0 minus a step is not above 0.
                            this.NeedRotateDirection = (this.NeedRotateAngle > 0) ? GeometryHelper.AngleRelation.Anticlockwise_Left : GeometryHelper.AngleRelation.Clockwise_Right;
                            this.Motor.GetIntervalDistance();
                        }
                    }
                }
            }
            else
            {
                // Outside Virtual mode there is no pallet handling and no NeedMove. From Stop the
                // AGV is not started here, so driving waits for an external Run.
                if (item != null)
                {
                    if (item.Decision.NeedRotate == false)
                    {
                        if (this.Status == StatusEnum.Moving)
                        {
                            var speed = RouteHelper.GetSpeed(item, this.AgvObj);
                            speed = RouteHelper.NextNeedStop(item) ? speed * 0.3 : speed;
                            this.ChangeSpeed(speed);
                        }
                    }
                    else
                    {
                        this.Status = StatusEnum.Rotate;
                        this.RotateAgvInitAngle = this.AgvObj.View.Radian.RadianToAngle();
                        this.NeedRotateAngle = item.Decision.RotateAngle;
                        //向下告诉AGV模型的位置 方向
                        this.TargetAgvAngle = GeometryHelper.AngleStd(item.Decision.Info.CurPath.InAngle - (double)item.Decision.WorkAngle!);
                        this.NeedRotateDirection = (this.NeedRotateAngle > 0) ? GeometryHelper.AngleRelation.Anticlockwise_Left : GeometryHelper.AngleRelation.Clockwise_Right;
                        this.Motor.GetIntervalDistance();
                    }
                }
            }
        }

        /// <summary>
        /// Only in Virtual mode: it starts the motor for the first route item. CurRouteItem and
        /// LastRouteDist stay as they are until the enter-route event sets them.
        /// </summary>
        private void AgvObj_GetNewRoutesEvent(object? sender, GetNewRoutesEventArgs e)
        {
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
            {
                var item = e.Route?.Routes?.FirstOrDefault();
                if (item != null)
                {
                    this.NeedMove = true;
                    var speed = RouteHelper.GetSpeed(item, this.AgvObj);
                    speed = RouteHelper.NextNeedStop(item) ? speed * 0.3 : speed;
                    this.Run(speed);
                }
            }
        }

        /// <summary>
        /// Clears tracking so that the loop stops subtracting distance. In Virtual mode the AGV
        /// halts unless a last pallet rotation is pending for TaskFinished.
        /// </summary>
        private void AgvObj_RouteFinishedEvent(object? sender, RouteFinishedEventArgs e)
        {
            this.CurRouteItem = null;
            this.LastRouteDist = null;
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
            {
                if(this.LastPalletRotateRadian==null)
                {
                    this.NeedMove = false;
                    this.CrashStop();
                }
            }
        }
        /// <summary>
        /// If a last pallet rotation larger than 0.1 in its converted units is pending, it is
        /// replayed with RotateWith false. A smaller one is dropped. Otherwise a finished pallet
        /// action is closed, the view redrawn and lock areas recalculated. Because a dropped value
        /// makes LastPalletRotateRadian null, the crash stop that follows then applies in Virtual
        /// mode.
        /// </summary>
        private void AgvObj_TaskFinishedEvent(object? sender, TaskFinishedEventArgs e)
        {
            this.NeedMove = false;
            if(this.LastPalletRotateRadian!=null)
            {
                if (Math.Abs(this.LastPalletRotateRadian!.Value) > 0.1)
                {
                    this.Status = StatusEnum.Action;
                    this.PalletRotateRadian = this.LastPalletRotateRadian;
                    this.TargetPalletAngle = this.LastTargetPalletAngle;
                    this.PalletRotateAgvInitAngle = this.LastPalletRotateAgvInitAngle;
                    this.RotateWith = false;
                    this.NeedPalletRotate = true;
                    this.Action = ActionEnum.PalletRotate;
                    this.Motor.GetIntervalDistance();
                }
                else this.LastPalletRotateRadian = null;
            }
            else
            {
                if(this.PalletRotateRadian!=null)
                {
                    var agv = this.AgvObj as Items.Agv;
                    this.Action = ActionEnum.None;
                    this.Status = StatusEnum.Stop;
                    agv.View.SafeInvalidate();
                    agv.SafeCalcLockAreas();
                    this.PalletRotateRadian = null;
                }
            }
           
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
            {
                if(this.LastPalletRotateRadian==null)
                {
                    this.NeedMove = false;
                    this.CrashStop();
                }
            }
        }
        /// <summary>
        /// lastRouteDist must be non-null. The travelled distance is the item length minus what is
        /// left. For example, length 200 with 50 left places the AGV 150 px from InStation's
        /// KeyPoint along the path.
        /// </summary>
        public (System.Windows.Point, double) CalcAgvRealTimePosition(IRouteItem routeItem, double? lastRouteDist)
        {
            var dist = routeItem.Distance - lastRouteDist!.Value;
            routeItem.Path.GetPosAndTangent(routeItem.InStation.View.KeyPoint, dist, out var pos, out var tangent);
            return (pos, tangent);
        }

        /// <summary>
        /// The interval parameter hides the static field. Samples run backward from the item's end
        /// toward the current position in equal steps. For example, length 200, 50 left and 100
        /// samples give steps of 0.5 and distances 200, 199.5 … 150.5. With 0 left only one point
        /// is returned.
        /// </summary>
        public List<(System.Windows.Point, double)> CalcAgvRealTimePositionInterval(IRouteItem routeItem, double? lastRouteDist, int interval = 100)
        {
            List<(System.Windows.Point, double)> ret = new();
            var calcStep = 0.0;
            var calcSlipStep = lastRouteDist!.Value / (interval);
            for (int i = 0; i < interval; i++)
            {
                var dist = routeItem.Distance - calcStep;
                routeItem.Path.GetPosAndTangent(routeItem.InStation.View.KeyPoint, dist, out var pos, out var tangent);
                ret.Add((pos, tangent));
                if (calcStep >= lastRouteDist!) break;
                calcStep += calcSlipStep;
            }
            return ret;
        }

        /// <summary>
        /// Any exception from func is swallowed, so a failing event subscriber cannot end the
        /// loop's tick.
        /// </summary>
        public void SafeRun(Action func)
        {
            try
            {
                func.Invoke();
            }
            catch { }
        }

        /// <summary>
        /// Each call adds another subscription to every event, so Dispose is needed before a second
        /// Init to avoid duplicate handling.
        /// </summary>
        public void Init()
        {
            this.Motor.MotorStatusChangedEvent += this.Motor_MotorStatusChangedEvent;
            this.AgvObj.GetNewRoutesEvent += this.AgvObj_GetNewRoutesEvent;
            this.AgvObj.EnterNewRouteEvent += this.AgvObj_EnterNewRouteEvent;
            this.AgvObj.RouteFinishedEvent += this.AgvObj_RouteFinishedEvent;
            this.AgvObj.TaskFinishedEvent += this.AgvObj_TaskFinishedEvent;

            // Only the previous loop's token is signalled. The new loop gets a fresh token source
            // below.
            if (this.keepTask != null) this.cancellationTokenSource!.Cancel();

            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                this.Commu?.Commu?.GetEventMap<IAgvVirtual>()?.InnerRegister(this);
                // Seeds the world location from the view's KeyPoint so that the first DigitalTwin
                // report has a position before any movement.
                this.CurLocationWorld = this.AgvObj.Dot.ConvertToDotCoordinate(this.AgvObj.View.KeyPoint).ToWorldPoint();
            }
            this.SetMaxSpeed(1.5);

            
            // The heading is refreshed from AgvObj when it is unset or the AGV has no current
            // route or item, so an AGV in mid-route keeps its tracked angle.
            if (double.IsNaN(this.CurrentAngle) || ((this.AgvObj.CurRoute == null) && (this.AgvObj.CurRouteItem == null))) this.CurrentAngle = GeometryHelper.AngleStd(this.AgvObj.Radian.RadianToAngle());
            this.cancellationTokenSource = new System.Threading.CancellationTokenSource();


            // Resumes a route already in progress in Virtual mode, using the same rules as the
            // enter-route handler. This is skipped while AgvObj is Waiting.
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
            {
                if (this.AgvObj?.CacheRoute != null)
                {
                    if (AgvObj.CacheRoute != null)
                    {
                        // The check is on CacheRoute, but the item resumed is the first one of
                        // CurRoute.
                        var item = this.AgvObj?.CurRoute?.Routes?.FirstOrDefault();
                        if (item != null)
                        {
                            this.LastRouteDist = item.Distance;
                            this.CurRouteItem = item;
                            if (!this.AgvObj.Waiting)
                            {
                                if (item.Decision.PalletRotateMovement != null)
                                {
                                    var agv = this.AgvObj as Items.Agv;
                                    if (Math.Abs(item.Decision.PalletRotateRadian) > 0.1)
                                    {
                                        this.NeedMove = false;
                                        this.Status = StatusEnum.Action;
                                        this.PalletRotateRadian = item.Decision.PalletRotateRadian.RadianToAngle();
                                        this.TargetPalletAngle = item.Decision.TargetPalletAngle;
                                        this.PalletRotateAgvInitAngle = (this.AgvObj as Items.Agv).CargoPalletAngle;
                                        this.RotateWith = item.Decision.RotateWith;
                                        this.NeedPalletRotate = true;
                                        this.Action = ActionEnum.PalletRotate;
                                        this.Motor.GetIntervalDistance();
                                    }
                                }
                                if (this.Action == ActionEnum.PalletRotate && (!this.RotateWith) && Math.Abs(item.Decision.PalletRotateRadian) > 0.1)
                                {
                                    //如果托盘在运动中，AGV需要转向，则缓存Decision等,待托盘来一段时间后再来转向
                                    this.NeedMove = false;
                                    this.CacheDecision = item.Decision;
                                }
                                else
                                {
                                    if (item.Decision.NeedRotate == false)
                                    {
                                        this.NeedMove = true;
                                        if (this.Status == StatusEnum.Moving)
                                        {
                                            var speed = RouteHelper.GetSpeed(item, this.AgvObj);
                                            speed = RouteHelper.NextNeedStop(item) ? speed * 0.3 : speed;
                                            this.ChangeSpeed(speed);
                                        }
                                        else if (this.Status == StatusEnum.Stop)
                                        {
                                            var speed = RouteHelper.GetSpeed(item, this.AgvObj);
                                            speed = RouteHelper.NextNeedStop(item) ? speed * 0.3 : speed;
                                            this.Run(speed);
                                        }
                                    }
                                    else
                                    {
                                        this.NeedMove = false;
                                        this.Status = StatusEnum.Rotate;
                                        this.RotateAgvInitAngle = this.AgvObj.View.Radian.RadianToAngle();
                                        this.NeedRotateAngle = item.Decision.RotateAngle;
                                        //向下告诉AGV模型的位置 方向
                                        this.TargetAgvAngle = GeometryHelper.AngleStd(item.Decision.Info.CurPath.InAngle - (double)item.Decision.WorkAngle!);
                                        this.NeedRotateDirection = (this.NeedRotateAngle > 0) ? GeometryHelper.AngleRelation.Anticlockwise_Left : GeometryHelper.AngleRelation.Clockwise_Right;
                                        this.Motor.GetIntervalDistance();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // One iteration per tick: restart if needed, advance by the current Status, then
            // report readings. The whole body is inside a try, so an exception skips the rest of
            // that tick only.
            this.keepTask = System.Threading.Tasks.Task.Run(async () =>
            {
                // The first read is discarded so that motor distance counted before the loop
                // started is not applied to the route.
                this.Motor.GetIntervalDistance();
                var moveDistance = 0.0;

            

                //CalcMove
                double? overRouteItemDist = null;
                var animateInfos = new List<(Point, double)>();


                // Number of ticks left during which movement is suppressed after a turn sharper
                // than MaxTurnAngle; it is set to 3 below.
                var cnt = 0;
                while (true)
                {
                    try
                    {
                        if (this.NeedMove && this.Status != StatusEnum.Moving)
                        {
                            var speed = RouteHelper.GetSpeed(CurRouteItem, AgvObj);
                            speed = RouteHelper.NextNeedStop(this.CurRouteItem) ? speed * 0.3 : speed;
                            this.Run(speed);
                        }

                        if (this.Status == StatusEnum.Moving)
                        {
                            moveDistance = this.Motor.GetIntervalDistance();
                            // While cnt is positive, each tick decrements it, drains the motor
                            // again and moves nothing.
                            if (cnt > 0)
                            {
                                cnt--;
                                this.Motor.GetIntervalDistance();
                                moveDistance = 0;
                            }
                            if (moveDistance > 0)
                            {
                                // Drive cost uses SpeedPrev rather than the speed just set.
                                this.Battery.Cost(ConvertCostToSecond(MotorCost(this.Motor.SpeedPrev)));
                                if (this.LastRouteDist != null && this.LastRouteDist != 0)
                                {
                                    // The motor distance is converted to pixels. For example, 10
                                    // px left and 25 px moved gives -15, so 15 px is overshoot and
                                    // LastRouteDist becomes 0.
                                    this.LastRouteDist -= moveDistance.ToPixelSize();
                                    if (this.LastRouteDist < 0)
                                    {
                                        overRouteItemDist = -1 * this.LastRouteDist;
                                        this.LastRouteDist = 0;
                                    }
                                    var posInfo = this.CalcAgvRealTimePosition(this.CurRouteItem!, this.LastRouteDist);
                                    this.CurLocationPixel = posInfo.Item1;
                                    this.CurLocationWorld = this.AgvObj.Dot.ConvertToDotCoordinate(this.CurLocationPixel).ToWorldPoint();
                                }
                                // Reaching exactly 0 marks the end of the item. LastRouteDist
                                // becomes null, so the end is reported once, with OutMark as the
                                // new mark.
                                if (this.LastRouteDist != null && this.LastRouteDist == 0)
                                {
                                    this.LastRouteDist = null;
                                    this.LastMark = this.CurRouteItem!.OutMark;
                                    if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
                                    {
                                        this.AgvObj.NewMarkPointRecv(this.LastMark.ToString());
                                    }
                                    else this.SafeRun(() => { this.AgvVirtualGetNewMarkEvent?.Invoke(this, new AgvVirtualGetNewMarkEventArgs(this.LastMark)); });
                                }
                                // In Virtual mode, overshoot is carried forward only when the
                                // current item needs neither a body turn nor a pallet turn. In
                                // every case it is discarded at the end of this block.
                                if (overRouteItemDist != null)
                                {
                                    if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
                                    {
                                        if (this.CurRouteItem != null)
                                        {
                                            if (!this.CurRouteItem.Decision.NeedRotate && this.CurRouteItem.Decision.PalletRotateRadian == 0)
                                            {
                                                while (true)
                                                {
                                                    if (this.CurRouteItem == null)
                                                    {
                                                        break;
                                                    }
                                                    if (this.CurRouteItem?.Prev(null) != null
                                                        && this.CurRouteItem?.Decision?.WorkAngle != null
                                                        && this.CurRouteItem?.Prev(null)?.Decision?.WorkAngle != null)
                                                    {
                                                        try
                                                        {
                                                            var curStdAngle = (double)this.CurRouteItem.Decision.WorkAngle!;
                                                            var preWorkAngle = (double)(this.CurRouteItem?.Prev(null)?.Decision?.WorkAngle!);
                                                            var diffTmp = GeometryHelper.StdDiff2Angle(curStdAngle, preWorkAngle);
                                                            // A WorkAngle change between this item and the
                                                            // previous one larger than MaxTurnAngle pauses
                                                            // movement for 3 ticks and drops the overshoot.
                                                            if (Math.Abs(diffTmp.Item2) > this.AgvObj.MaxTurnAngle)
                                                            {
                                                                cnt = 3;
                                                                this.Motor.GetIntervalDistance();
                                                                moveDistance = 0;
                                                                break;
                                                            }
                                                        }
                                                        catch { }
                                                    }
                                                    // For an item shorter than the overshoot, its mark
                                                    // is reported and its length subtracted. For
                                                    // example, 15 px over a 10 px item reports the mark
                                                    // and leaves 5 px. The walk stops at any item that
                                                    // needs a turn.
                                                    if (this.CurRouteItem.Distance < overRouteItemDist)
                                                    {
                                                        this.LastMark = this.CurRouteItem!.OutMark;
                                                        this.AgvObj.NewMarkPointRecv(this.LastMark.ToString());
                                                        overRouteItemDist -= this.CurRouteItem?.Distance ?? 0;
                                                        if ((this.CurRouteItem?.Decision?.NeedRotate ?? false)
                                                        || this.CurRouteItem?.Decision?.PalletRotateRadian != 0)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The remaining overshoot is placed inside this
                                                        // item. For example, length 200 with 5 px over
                                                        // leaves LastRouteDist at 195.
                                                        this.LastRouteDist = this.CurRouteItem.Distance - overRouteItemDist;
                                                        var posInfo = this.CalcAgvRealTimePosition(this.CurRouteItem!, this.LastRouteDist);
                                                        this.CurLocationPixel = posInfo.Item1;
                                                        this.CurLocationWorld = this.AgvObj.Dot.ConvertToDotCoordinate(this.CurLocationPixel).ToWorldPoint();

                                                        //补帧
                                                        var skip = false;
                                                        // Items whose path is flagged DontCalcStationInfo
                                                        // keep the new position but get no animation.
                                                        if (this.CurRouteItem?.Path?.DontCalcStationInfo == true) skip = true;
                                                        if (skip) break;


                                                        if (!Global.Instance.UseExAlgorithm)
                                                        {
                                                            // The animation runs from the drawn KeyPoint to the
                                                            // new pixel over one tick's duration, keeping the
                                                            // current heading.
                                                            this.AgvObj.View.AnimateMove((this.AgvObj.View.KeyPoint, this.CurLocationPixel, this.AgvObj.View.Radian, interval / Global.Instance.SimulatorRate));
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    overRouteItemDist = null;
                                }
                            }
                        }
                        else if (this.Status == StatusEnum.Rotate)
                        {
                            if (this.NeedRotateAngle != null)
                            {
                                var rotating = true;
                                // Step per tick: TurnSpeed × SimulatorRate × 0.5 s. For example,
                                // 30 at rate 2 turns 30 degrees per tick.
                                var smallAngle = this.TurnSpeed * Global.Instance.SimulatorRate * (interval / 1000.0);
                                // The turn completes on the tick when the remainder reaches or
                                // crosses zero. That tick snaps to the target instead of drawing a
                                // partial step.
                                if (this.NeedRotateAngle > 0)
                                {
                                    this.NeedRotateAngle = this.NeedRotateAngle - smallAngle;
                                    if (this.NeedRotateAngle <= 0) rotating = false;
                                    else
                                    {
                                        this.RotateAgvInitAngle += smallAngle;
                                        if (this.RotateWith) this.PalletRotateAgvInitAngle += smallAngle;
                                    }
                                }
                                else if (this.NeedRotateAngle < 0)
                                {
                                    this.NeedRotateAngle = this.NeedRotateAngle + smallAngle;
                                    if (this.NeedRotateAngle >= 0) rotating = false;
                                    else
                                    {
                                        this.RotateAgvInitAngle -= smallAngle;
                                        if(this.RotateWith)this.PalletRotateAgvInitAngle -= smallAngle;
                                    }
                                }
                                if (rotating)
                                {
                                    moveDistance = 0;
                                    this.Motor.GetIntervalDistance();
                                    var diffWithTarget = GeometryHelper.StdDiff2Angle(this.RotateAgvInitAngle, this.TargetAgvAngle);
                                    // A step is drawn only while the drawn angle is still short of
                                    // the target in the chosen direction, so a step that
                                    // overshoots is not shown before the final snap.
                                    if (diffWithTarget.Item1 == this.NeedRotateDirection)
                                    {
                                        this.AgvObj.View.AnimateMove((this.AgvObj.View.KeyPoint, this.AgvObj.View.KeyPoint, this.RotateAgvInitAngle.AngleToRadian(), interval / Global.Instance.SimulatorRate));
                                        if (this.RotateWith) (this.AgvObj as Items.Agv).PalletAnimateMove((this.AgvObj.View.KeyPoint, this.PalletRotateAgvInitAngle.AngleToRadian(), interval / Global.Instance.SimulatorRate));
                                    }
                                }
                                else
                                {
                                    // Completion snaps the body, and the pallet if it turns along,
                                    // to the target over half a tick. The AGV then drives again at
                                    // the item's speed, 30% before a stop.
                                    this.Motor.GetIntervalDistance();
                                    this.NeedRotateAngle = null;
                                    this.CurrentAngle = this.TargetAgvAngle;
                                    this.AgvObj.View.AnimateMove((this.AgvObj.View.KeyPoint, this.AgvObj.View.KeyPoint, this.TargetAgvAngle.AngleToRadian(), (interval / 2) / Global.Instance.SimulatorRate));
                                    if (this.RotateWith)
                                    {
                                        (this.AgvObj as Items.Agv).PalletAnimateMove((this.AgvObj.View.KeyPoint, this.TargetPalletAngle.AngleToRadian(), (interval / 2) / Global.Instance.SimulatorRate));
                                        this.RotateWith = false;
                                    }
                                    var speed = RouteHelper.GetSpeed(CurRouteItem, AgvObj);
                                    speed = RouteHelper.NextNeedStop(this.CurRouteItem) ? speed * 0.3 : speed;
                                    this.Run(speed);
                                    NeedMove = true;
                                }
                            }
                            // Rotation is charged as driving at 20% of top speed, whether or not a
                            // turn is pending.
                            this.Battery.Cost(ConvertCostToSecond(MotorCost(this.Motor.RotationToSpeed(this.Motor.MaxRotationRate) * 0.2)));
                        }
                        else if (this.Status == StatusEnum.Stop)
                        {
                            this.Battery.Cost(ConvertCostToSecond(this.IdleCost));
                        }
                        else if (this.Status == StatusEnum.Action)
                        {
                            this.Battery.Cost(ConvertCostToSecond(this.IdleCost));
                            if (this.Action == ActionEnum.Other)
                            {
                                // Duration makes the elapsed time positive even though the
                                // subtraction is reversed.
                                var totalms = this.ActionTimeRecord.Subtract(DateTime.Now).Duration();
                                this.ActionTimeUsed = totalms.TotalSeconds;
                                if (this.ActionTimeUsed >= this.ActionTimeOver)
                                {
                                    this.Action = ActionEnum.None;
                                    this.Status = StatusEnum.Stop;
                                    this.SafeRun(() =>
                                    {
                                        this.AgvVirtualActionEvent?.Invoke(this, new AgvVirtualActionEventArgs(this.ActionName));
                                    });
                                }
                            }
                            else if (this.Action == ActionEnum.PalletRotate)
                            {
                                var agvTmp = this.AgvObj as Items.Agv;
                                // While the pallet turns, the remaining distance is held at the
                                // item's full length.
                                if (this.CurRouteItem != null) this.LastRouteDist = this.CurRouteItem.Distance;
                                // A pallet turning along with the body is handled by the Rotate
                                // branch, so nothing is done here in that case.
                                if (this.PalletRotateRadian != null && (!this.RotateWith))
                                {
                                    moveDistance = 0;
                                    this.Motor.GetIntervalDistance();
                                    // Each tick moves the pallet up to 30 degrees, so the rotation
                                    // counts as done once the remainder is within 6 degrees. The
                                    // pallet angle is then set exactly to the target.
                                    if (Math.Abs(this.PalletRotateRadian.Value) <= 6)
                                    {
                                        //到1度效果差，还不到6度
                                        this.Action = ActionEnum.None;
                                        this.Status = StatusEnum.Stop;
                                        this.SafeRun(() => { this.AgvVirtualActionEvent?.Invoke(this, new AgvVirtualActionEventArgs(this.ActionName)); });

                                        agvTmp.CargoPalletAngle = this.TargetPalletAngle;
                                        agvTmp.View.SafeInvalidate();
                                        agvTmp.SafeCalcLockAreas();
                                        this.PalletRotateRadian = null;
                                        // Without a cached decision the last-rotation record is
                                        // cleared and the AGV crash-stops. With one, the current
                                        // item's decision decides between driving and turning.
                                        if (this.CacheDecision == null) this.LastPalletRotateRadian = null;
                                        if (this.CacheDecision != null)
                                        {
                                            if (this.CurRouteItem!.Decision.NeedRotate == false)
                                            {
                                                NeedMove = true;
                                                // Status was set to Stop just above, so this path
                                                // always calls Run.
                                                if (this.Status == StatusEnum.Moving)
                                                {
                                                    var speed = RouteHelper.GetSpeed(CurRouteItem, AgvObj);
                                                    speed = RouteHelper.NextNeedStop(this.CurRouteItem) ? speed * 0.3 : speed;
                                                    this.ChangeSpeed(speed);
                                                }
                                                else
                                                {
                                                    var speed = RouteHelper.GetSpeed(CurRouteItem, AgvObj);
                                                    speed = RouteHelper.NextNeedStop(this.CurRouteItem) ? speed * 0.3 : speed;
                                                    this.Run(speed);
                                                }
                                            }
                                            else
                                            {
                                                //需要转弯 角度错误
                                                this.NeedMove = false;
                                                this.Status = StatusEnum.Rotate;
                                                this.RotateAgvInitAngle = this.AgvObj.View.Radian.RadianToAngle();
                                                this.NeedRotateAngle = this.CurRouteItem.Decision.RotateAngle;
                                                //向下告诉AGV模型的位置 方向
                                                this.TargetAgvAngle = GeometryHelper.AngleStd(this.CurRouteItem.Decision.Info.CurPath.InAngle - (double)this.CurRouteItem.Decision.WorkAngle!);
                                                this.NeedRotateDirection = (this.NeedRotateAngle > 0) ? GeometryHelper.AngleRelation.Anticlockwise_Left : GeometryHelper.AngleRelation.Clockwise_Right;
                                                this.Motor.GetIntervalDistance();
                                            }
                                            this.CacheDecision = null;
                                        }
                                        else
                                        {
                                            this.NeedMove = false;
                                            this.CrashStop();
                                        }
                                    }
                                    // Steps the pallet animation up to 30 degrees toward the target
                                    // while the pallet angle is more than 1 degree away.
                                    // Completion above sets the angle to the target, so no extra
                                    // step follows on that tick.
                                    if (!DecisionHelper.AngleIsEqual(agvTmp.CargoPalletAngle, TargetPalletAngle, 1))
                                    {
                                        moveDistance = 0;
                                        this.Motor.GetIntervalDistance();
                                        // The motor's rotation rate is zeroed while the pallet
                                        // steps, so the reported speed is 0.
                                        this.Motor.RotationRate = 0;
                                        if (this.PalletRotateRadian > 0)
                                        {
                                            // For example, a remainder of 75 steps by 30, 30 and
                                            // 15 to reach 0. On the fourth tick the remainder is
                                            // within 6, so the action finishes.
                                            var step = Math.Min(30, this.PalletRotateRadian.Value);
                                            PalletRotateAgvInitAngle += step;
                                            this.PalletRotateRadian -= step;
                                            (AgvObj as Items.Agv).PalletAnimateMove((this.AgvObj.View.KeyPoint, this.PalletRotateAgvInitAngle.AngleToRadian(), interval / Global.Instance.SimulatorRate));
                                        }
                                        else if (this.PalletRotateRadian < 0)
                                        {
                                            var step = Math.Min(30, -this.PalletRotateRadian.Value);
                                            PalletRotateAgvInitAngle -= step;
                                            this.PalletRotateRadian += step;
                                            (AgvObj as Items.Agv).PalletAnimateMove((this.AgvObj.View.KeyPoint, this.PalletRotateAgvInitAngle.AngleToRadian(), interval / Global.Instance.SimulatorRate));
                                        }
                                    }
                                }
                            }
                        }
                        // In Virtual mode the readings go straight to AgvObj. Battery capacity is
                        // sent only while the AGV's BatteryFromRecvFlag is false.
                        if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
                        {
                            this.AgvObj.DriveDistanceRecv(moveDistance);
                            this.AgvObj.SpeedRecv((double)this.Motor.RotationToSpeed(this.Motor.RotationRate));
                            this.AgvObj.AngleRecv((double)GeometryHelper.AngleStd(this.CurrentAngle));
                            if (!(this.AgvObj as Items.Agv).BatteryFromRecvFlag) this.AgvObj.BatteryRecv((double)this.Battery.Capacity);
                            this.AgvObj.VoltageRecv((double)this.Battery.Voltage);

                        }
                        else
                        {
                            // The jitter is uniform within ±FittingThreshold/2 on each axis. For
                            // example, a threshold of 10 gives offsets from -5 to 5.
                            var randomOffset = new Vector(GetRandomNumber(-this.AgvObj.FittingThreshold / 2, this.AgvObj.FittingThreshold / 2), GetRandomNumber(-this.AgvObj.FittingThreshold / 2, this.AgvObj.FittingThreshold / 2));
                            this.AgvVirtualUpdateStatusEvent?.Invoke(this, new AgvVirtualUpdateStatusEventArgs()
                            {
                                Mark = this.LastMark,
                                MoveDistance = moveDistance,
                                Speed = this.Motor.RotationToSpeed(this.Motor.RotationRate),
                                Angle = GeometryHelper.AngleStd(this.CurrentAngle),
                                Location = this.CurLocationWorld + randomOffset,
                                BatteryCapacity = this.Battery.Capacity,
                                BatteryVoltage = this.Battery.Voltage
                            });
                        }
                        // Cleared so that a tick's distance is reported only once.
                        moveDistance = 0;
                    }
                    catch { }
                    // breakFlag is set by Dispose and checked once per tick, after that tick's
                    // work and before the delay.
                    if (this.breakFlag)
                    {
                        break;
                    }
                    // The delay shortens as the rate rises. For example, rate 2 gives 250 ms
                    // ticks.
                    await System.Threading.Tasks.Task.Delay((int)(interval / Global.Instance.SimulatorRate));
                }
            }, this.cancellationTokenSource.Token);
        }

        #region IDisposable
        /// <summary>
        /// Returns a value in [minimum, maximum) by scaling NextDouble.
        /// </summary>
        public static double GetRandomNumber(double minimum, double maximum)
        {
            Random random = new Random();
            return random.NextDouble() * (maximum - minimum) + minimum;
        }
        /// <summary>
        /// Undoes Init in reverse: it unregisters the communication map, removes the event
        /// subscriptions, disposes the communication link and motor, and sets breakFlag so that the
        /// loop ends at its next check.
        /// </summary>
        public void Dispose()
        {
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                this.Commu?.Commu?.GetEventMap<IAgvVirtual>()?.Unregister?.Invoke(this);
            }
            this.Motor.MotorStatusChangedEvent -= this.Motor_MotorStatusChangedEvent;
            this.AgvObj.GetNewRoutesEvent -= this.AgvObj_GetNewRoutesEvent;
            this.AgvObj.EnterNewRouteEvent -= this.AgvObj_EnterNewRouteEvent;
            this.AgvObj.RouteFinishedEvent -= this.AgvObj_RouteFinishedEvent;
            this.AgvObj.TaskFinishedEvent -= this.AgvObj_TaskFinishedEvent;
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin) this.Commu?.Dispose();

            this.Motor?.Dispose();
            this.breakFlag = true;
            this.cancellationTokenSource?.Cancel();
        }

        #endregion





        private void Motor_MotorStatusChangedEvent(object sender, MotorStatusChangedEventArgs e)
        {

        }
    }
}
