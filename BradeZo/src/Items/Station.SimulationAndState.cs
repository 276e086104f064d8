/*
 * Keeps a station's simulation settings and runtime state. It scores how far the cargo rules of a
 * station are from being met, moves a vehicle's cargo into the station areas those rules name, and
 * resolves delimited text settings into downstream stations and free candidate vehicles. It also
 * raises station events. The constructors build a view and call Init only when the object's exact
 * type is Station. Init registers the mark point, creates ResPoint and subscribes handlers that
 * refresh EmptyQuick after every cargo take, cargo place or change to the area list. Delete
 * removes those same handlers. The enter, leave and route triggers catch handler exceptions and
 * write them to the trace log.
 */
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BradeZo.Items.RestrictionType;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items
{
    public partial class Station : Item, INeedAckItem
    {
        public bool NeedAck { get; set; } = false;
        #region proprty
        private bool? emptyQuick = null;
        public int Sim_WorkPriority { get; set; } = -1;
        public double Sim_ConsumeCargosInterval { get; set; } = -1;
        public double Sim_ProduceCargosInterval { get; set; } = 5;
        public double Sim_WorkingTime { get; set; } = 5;
        public double Sim_CallInterval { get; set; } = 0;
        public bool Sim_EnableDataStatistic { get; set; } = true;
        internal bool CanCall { get; set; } = false;
        public bool EnableComplexProduceModel { get; set; } = false;
        internal List<(string, double)> Sim_Data_ProduceInfo { get; set; } = new List<(string, double)>();
        internal List<(string, double)> Sim_Data_ConsumeInfo { get; set; } = new List<(string, double)>();
        public ProduceCargoInfoCollection Sim_ProduceCargoInfos { get; set; } = new ProduceCargoInfoCollection();
        public ConsumeInfoCollection Sim_ConsumeInfos { get; set; } = new ConsumeInfoCollection();
        double callTimeCnt = 0;
        double workingTimeCnt = 0;
        double consumeTimeCnt = 0;
        double produceTimeCnt = 0;
        internal DateTime? CallTimeCnt = null;
        internal DateTime? WorkingTimeCnt = null;
        internal bool CallingAgv = false;
        internal DateTime? SimulationTaskRecord = DateTime.Now;
        private readonly object _lockSimulationTask = new object();
        private Task simulationTask = null;
        public SafeList<StationMatchInfo> StationMatchInfos { get; set; } = new SafeList<StationMatchInfo>();
        /// <summary>
        /// 计算当前工位匹配值
        /// </summary>
        public double EvaluateMatchRatio(Station station, List<ICargo> cargos)
        {
            // Adds up EvaluateMatchRatioInner over two rule sets of the given station. The first
            // set is the consume rules nested in produce entries that have any. The second is
            // every entry of Sim_ConsumeInfos. The result is 0 when neither set has rules or no
            // rule applies, and it is never negative, since each part adds only absolute gaps.
            double ret = 0;
            if(station.Sim_ProduceCargoInfos?.Infos?.Any(y => y.ConsumeInfos?.Count > 0) == true)
            {
                var tmp = station.Sim_ProduceCargoInfos?.Infos?.Where(y => y.ConsumeInfos?.Count > 0)?.ToList();
                foreach(var item in tmp)
                {
                    ret += EvaluateMatchRatioInner(station, item.ConsumeInfos, cargos);
                }
            }
            // Count > 0 on a null chain yields false, so the foreach below runs only when Infos is
            // non-null.
            if (station.Sim_ConsumeInfos?.Infos?.Count > 0)
            {
                foreach(var item in station.Sim_ConsumeInfos?.Infos)
                {
                    ret += EvaluateMatchRatioInner(station, item.ConsumeInfos, cargos);
                }
            }
            return ret;
        }

        /// <summary>
        /// 计算需求匹配值
        /// </summary>
        /// <param name="fromSta">需求产物</param>
        public double EvaluateMatchRatioInner(Station fromSta, SmartArray<CargoConsumePair> consumeInfos, List<ICargo> agvCargos)
        {
            // A rule counts only when the station has an area named by its GetArea and the vehicle
            // carries a cargo of that name. For such a rule, the gap between the required quantity
            // and the quantity of the first same-named cargo in that area is added. A cargo
            // missing from the area counts as 0.
            double matchRatio = 0;
            foreach(var item in consumeInfos)
            {
                var cargoName = item.CargoName;
                var q = item.Quanlity;
                var getArea = item.GetArea;
                double quanlity;
                var area = fromSta.CargoAreas.Where(x => x.Name == getArea).FirstOrDefault();
                if (area != null)
                {
                    if(agvCargos.Where(x => x.Info.Name == cargoName).Any())
                    {
                        quanlity = 0;
                        var cargo = area.GetAllCargos().Where(x => x.Info.Name == cargoName).FirstOrDefault();
                        if (cargo == null)
                            quanlity = 0;
                        else quanlity = cargo.Quanlity;

                        // Both branches add the absolute gap. Required 10 with 4 present adds 6.
                        // With 12 present, diff is -2 and subtracting it adds 2.
                        var diff = q - quanlity;
                        if (diff > 0)
                            matchRatio += diff;
                        else matchRatio -= diff;
                    }
                }
            }
            return matchRatio;
        }

        /// <summary>
        /// 放置需求
        /// </summary>
        /// <param name="fromSta">需求产物</param>
        public void PlaceNeedArea(Station fromSta, IAgv agv, SmartArray<CargoConsumePair> consumeInfos)
        {
            foreach (var item in consumeInfos)
            {
                // Rebuilt for each rule, so cargo moved by an earlier rule is no longer seen. A
                // second rule for the same name finds nothing left to move.
                var agvCargos = agv.CargoAreas.SelectMany(x => x.GetAllCargos()).ToList();
                var cargoName = item.CargoName;
                var q = item.Quanlity;
                var getArea = item.GetArea;
                var area = fromSta.CargoAreas.Where(x => x.Name == getArea).FirstOrDefault();
                if (area != null)
                {
                    if (agvCargos.Where(x => x.Info.Name == cargoName).Any())
                    {
                        // Each vehicle area holding the named cargo is emptied of it in turn, all
                        // into the one station area chosen by GetArea. The take passes -1 as the
                        // quantity, and the place uses the name and quantity that the take
                        // returns.
                        var returnAreas = agv.CargoAreas.Where(x => x.GetAllCargos().Where(y => y.Info.Name == cargoName).Any()).ToList();
                        foreach(var rarea in returnAreas)
                        {
                            var takeResult = rarea.CargoTake(cargoName, -1);
                            area.CargoPlace(takeResult.Info.Name, takeResult.Quanlity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取下一工位
        /// </summary>
        public List<Station> GetNextWorkStas()
        {
            // Resolves Sim_NextWorkIndex into the stations whose Sim_WorkIndex equals each listed
            // name. Names keep their order from the text, and stations for one name run by
            // ascending Sim_WorkPriority, so the default -1 sorts ahead of set priorities. Pieces
            // are not trimmed, so "A, B" looks for " B". Nothing removes duplicates: "A;A" returns
            // A's stations twice.
            var nexts = new List<string>();
            // The text is split when it contains ';', '；' or ','. Otherwise it is used whole, so
            // "A,B" gives A and B, and "A;B,C" gives A, B and C.
            if (Sim_NextWorkIndex.IndexOfAny(new char[] { ';', '；', ',' }) != -1)
            {
                var tmp = Sim_NextWorkIndex.Split(new char[] { ';', '；', ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in tmp)
                    nexts.Add(item);
            }
            else
            {
                nexts.Add(Sim_NextWorkIndex);
            }

            var retStas = new List<Station>();
            foreach (var spl in nexts)
            {
                // ToList never returns null, so the outer check always passes, and a name with no
                // match adds nothing.
                var stas = Model.API.Stations.Where(x => x.Sim_WorkIndex == spl).OrderBy(x => x.Sim_WorkPriority).ToList();
                if (stas != null)
                {
                    if(stas?.Count > 0)
                    retStas.AddRange(stas);
                }
            }
            return retStas;
        }
        public List<IAgv> GetSimAgvs()
        {
            // Builds the candidate list from type names and vehicle names, keeps only free
            // vehicles, then drops vehicles standing at a station that is part of a work chain.
            List<IAgv> simAgvs = new List<IAgv>();
            // Candidates come from vehicle type names and from vehicle names. Both use the same
            // split rule as GetNextWorkStas.
            if (!string.IsNullOrEmpty(Sim_CallAgvProperty))
            {
                var nexts = new List<string>();
                if (Sim_CallAgvProperty.IndexOfAny(new char[] { ';', '；', ',' }) != -1)
                {
                    var tmp = Sim_CallAgvProperty.Split(new char[] { ';', '；', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in tmp)
                        nexts.Add(item);
                }
                else
                {
                    nexts.Add(Sim_CallAgvProperty);
                }
                foreach(var agvProperty in nexts)
                {
                    // Null entries and vehicles without a type are skipped. Type names must match
                    // exactly.
                    var callAgvs = Model.API.Agvs.Where(x => x?.AgvType != null && x.AgvType.Name == agvProperty).ToList();
                    simAgvs.AddRange(callAgvs);
                }
            }
            if (!string.IsNullOrEmpty(Sim_CallAgvs))
            {
                if (Sim_CallAgvs.IndexOfAny(new char[] { ';', '；', ',' }) != -1)
                {
                    var tmp = Sim_CallAgvs.Split(new char[] { ';', '；', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in tmp)
                    {
                        // Names that GetAgv does not resolve are skipped.
                        var agv = Model.API.GetAgv(item);
                        if(agv != null)
                            simAgvs.Add(agv);
                    }
                }
                else
                {
                    var agv = Model.API.GetAgv(Sim_CallAgvs);
                    if (agv != null)
                        simAgvs.Add(agv);
                }
            }
            // A vehicle passes only if it is idle and outside a critical section. It also needs a
            // non-null, empty task list, and a non-null cargo area list in which no area holds
            // cargo. Its mark point mirror value must differ from this station's Mark. A null
            // Tasks or CargoAreas fails the == check and drops the vehicle. Distinct then removes
            // a vehicle that was listed both by type and by name.
            simAgvs = simAgvs.Where(x => {
                bool ret = false;
                if (x.Idle && x.CriticalSection == false)
                {
                    if(x.Tasks?.Count == 0)
                    {
                        if(x.CargoAreas?.Any(a => a.GetAllCargos()?.Count > 0) == false)
                        {
                            ret = this.Mark != x.Location.OnMarkPoint?.MarkPointValueMirror;
                        }
                    }
                }
                return ret;
            }).Distinct().ToList();
            if (simAgvs.Count > 0)
            {
                // Checks the station related to each vehicle's current mark point. A related item
                // that is not a Station drops the vehicle. A Station with a non-empty
                // Sim_NextWorkIndex drops it, unless that station has a produce entry with
                // ProduceInfos; then the vehicle is dropped only while it carries cargo. Vehicles
                // on a point with no related station, or at a station without a next work index,
                // are kept.
                List<IAgv> dropped = new List<IAgv>();
                foreach (var item in simAgvs)
                {
                    if (item.Location.OnMarkPoint?.RelationSta != null)
                    {
                        var targetSta = item.Location.OnMarkPoint?.RelationSta as Station;
                        if (targetSta == null)
                        {
                            dropped.Add(item);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(targetSta?.Sim_NextWorkIndex))
                            {
                                if (targetSta != null && targetSta.Sim_ProduceCargoInfos?.Infos?.Any(x => x.ProduceInfos?.Count > 0) == true)
                                {
                                    if (item.CargoAreas.SelectMany(x => x.GetAllCargos()).Count() > 0)
                                        dropped.Add(item);
                                }
                                else
                                    dropped.Add(item);
                            }
                        }
                    }
                }
                // Except also removes duplicates, which Distinct has already done.
                simAgvs = simAgvs.Except(dropped).ToList();
            }
            return simAgvs;
        }
        /// <summary>
        /// 触发库位取货事件
        /// </summary>
        public void CargoTakeEventTrigger(CargoTakeEventArgs args)
        {
            // Handlers run unguarded here, so an exception from one reaches the caller. The
            // handler that Init subscribes refreshes EmptyQuick on each take.
            CargoTakeEvent?.Invoke(this, args);
        }
        /// <summary>
        /// 触发库位放货事件
        /// </summary>
        public void CargoPlaceEventTrigger(CargoPlaceEventArgs args)
        {
            // Unguarded like CargoTakeEventTrigger. Init's handler refreshes EmptyQuick after each
            // place.
            CargoPlaceEvent?.Invoke(this, args);
        }
        public void EnterStationEventTrigger(IAgv agv = null, IItem item = null)
        {
            // Handler exceptions are caught and traced with their stack, so raising the event
            // never throws to the caller. Subscribers after the one that threw are not called for
            // that raise.
            try
            {
                EnterStationEvent?.Invoke(this, new EnterStationEventArgs
                {
                    Station = this,
                    MaybeAgv = agv,
                    MaybeItem = item
                });
            }
            catch (Exception ex)
            {
                Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        public void LeaveStationEventTrigger(IAgv agv = null, IItem item = null)
        {
            try
            {
                // Guarded like EnterStationEventTrigger. The vehicle and item are passed through
                // as given and may be null.
                LeaveStationEvent?.Invoke(this, new LeaveStationEventArgs
                {
                    Station = this,
                    MaybeAgv = agv,
                    MaybeItem = item
                });
            }
            catch (Exception ex)
            {
                Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        public void RouteOnEventTrigger(IAgv agv = null, IRoute route = null)
        {
            try
            {
                // Guarded like EnterStationEventTrigger. Both the vehicle and the route may be
                // null.
                RouteOnEvent?.Invoke(this, new RouteOnEventArgs
                {
                    Station = this,
                    Agv = agv,
                    Route = route
                });
            }
            catch (Exception ex)
            {
                Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        #region Sim

        string unionName = "";
        public string UnionName
        {
            get
            {
                // Built once and then cached: mirror "12" and ID 7 give "12_7". A later change to
                // the mirror value does not alter it while the cached text is non-empty.
                if (string.IsNullOrEmpty(unionName))
                    unionName = MarkPointValueMirror + "_" + ID;
                return unionName;
            }
        }
        public IResPoint ResPoint { get; set; }
        public List<IRoute> AsTarget
        {
            get
            {
                // Needs ResPoint, which Init creates. An item whose parent is not an IRoute
                // becomes a null entry.
                return ResPoint.AsTargetRouteItems.Select(x => x.Parent as IRoute).ToList();
            }
        }
        public string AgvOnsStr
        {
            get
            {
                // Joins the names with commas and no spaces. Gives empty text when no vehicle is
                // on the station.
                return string.Join(",", AgvOns.Select(x => x.Name).ToList());
            }
        }
        private List<IPocketLines> belongPocketLines = null;
        public List<IPocketLines> BelongPocketLines
        {
            get
            {
                // Computed once from PathInfos, with one entry per distinct pocket-line object.
                // Later changes to PathInfos are not seen until the setter assigns null, which
                // forces a rebuild on the next read.
                if (belongPocketLines == null)
                {
                    belongPocketLines = PathInfos
                        .Where(x => x.Path.BelongPocketLines != null)
                        .Select(x => x.Path.BelongPocketLines)
                        .Distinct()
                        .ToList();
                }
                return belongPocketLines;
            }
            set
            {
                belongPocketLines = value;
            }
        }
        public bool Replay_AsTarget { get; set; } = false;
        #endregion
        #endregion

        public IMarkPoint MarkPoint { get; set; } = new MarkPoint();
        private bool staEnable = true;
        private string markPointValueMirror = null;
        private StationType stationTypePrev = null;
        private StationType stationType = null;
        public SmartArray<ICargoArea> CargoAreas { get; set; } = new SmartArray<ICargoArea>();
        public SmartArray<IRestriction> Restrictions { get; set; } = new SmartArray<IRestriction>();
        [GetPropertySmartNode.LowCodeProperty("获取站点上的AGV", GetPropertySmartNode.PropertyRWEnum.RO)]
        public SmartArray<IAgv> AgvOns { get; set; } = new SmartArray<IAgv>();
        public double Width { get; set; } = 1;
        public double Height { get; set; } = 1;
        public int CurrentIdx { get; set; } = -1;
        [Copiable(true)]
        public bool AllowAreaLockExtend { get; set; } = true;
        public bool UseCargoAreaLock { get; set; } = true;
        public SmartArray<IAreaLock> AreaLocks { get; set; } = new SmartArray<IAreaLock>();
        public SafeList<IPlacement> Placements { get; set; } = new SafeList<IPlacement>();
        public SafeList<RuleRelation> RuleRelations { get; set; } = new SafeList<RuleRelation>();
        public SafeList<ControlArea> SelecttedParkings { get; set; } = new SafeList<ControlArea>();
        public SafeList<ControlArea> AvoidByPassControlAreas { get; set; } = new SafeList<ControlArea>();
        public List<string> SelecttedParkingsStrings { get; set; } = new List<string>();
        public List<string> AvoidByPassControlAreasStrings { get; set; } = new List<string>();

        public bool IsWareHouseElevator { get; set; } = false;
        public double WareHouseElevatorWidth { get; set; } = 0;
        public double WareHouseElevatorHeight { get; set; } = 0;
        public int CurrentOrderElevatorStasIndex { get; set; } = 0;
        public int TargetElevatorStasIndex { get; set; } = -1;
        public bool ElevatorRunning { get; set; } = false;

        public bool IsWareHouseRoad { get; set; } = false;

        [Copiable(true)]
        public int WareHouseRow { get; set; } = 0;
        [Copiable(true)]
        public int WareHouseColumn { get; set; } = 0;

        public SmartArray<IOnPathInfo> PathInfos { get; set; } = new SmartArray<IOnPathInfo>();

        public SmartArray<IStation> RelationStations { get; set; } = new SmartArray<IStation>();

        private List<CargoAreaLayerInfo> cargoAreasLayerInfos = new List<CargoAreaLayerInfo>();
        private List<CargoAreaCalcAreaLockInfo> cargoAreaCalcAreaLockInfos = new List<CargoAreaCalcAreaLockInfo>();
        private List<CargoAreaConstantAreaLockInfo> cargoAreaConstantAreaLockInfos = new List<CargoAreaConstantAreaLockInfo>();
        private List<CargoAreaOverlapShowInfo> cargoAreaOverlapShowInfos = new List<CargoAreaOverlapShowInfo>();
        private List<string> cargoAreasName = new List<string>();
        double cargoPalletAnglePrev = 0;
        double cargoPalletAngle = 0;

        object _lockElevatorLock = new object();

        [Copiable(true)]
        public BaseItem.RotateDirectionEnum RotateDirection { get; set; } = BaseItem.RotateDirectionEnum.Auto;
        Point realCoordinate = new Point();
        public Station()
        {
            // Replaces the initializer's array with one constructed with this station as its
            // argument. Only an object whose exact type is Station gets its view and Init here. A
            // subclass must create its view and call Init itself, or the mark point, ResPoint and
            // handlers are never set up.
            AgvOns = new SmartArray<IAgv>(this);
            if (GetType() == typeof(Station))
            {
                View = new StationView();
                View.Model = this;
                Init();
            }
        }

        public Station(Point pos)
        {
            // Same as the parameterless constructor, but the view is created at pos.
            AgvOns = new SmartArray<IAgv>(this);
            if (GetType() == typeof(Station))
            {
                View = new StationView(pos);
                View.Model = this;
                Init();
            }
        }

        public Station(double x, double y)
        {
            // Same as the parameterless constructor, but the view is created at (x, y).
            AgvOns = new SmartArray<IAgv>(this);
            if (GetType() == typeof(Station))
            {
                View = new StationView(new Point(x, y));
                View.Model = this;
                Init();
            }
        }
        public override void Delete()
        {
            // Removes the three subscriptions made in Init before disposing ResPoint, clearing the
            // lists and calling the base Delete.
            CargoAreas.CollectionChanged -= CargoAreas_CollectionChanged;
            CargoTakeEvent -= Station_CargoTakeEvent;
            CargoPlaceEvent -= Station_CargoPlaceEvent;
            ResPoint?.Dispose();
            Placements?.Clear();
            AgvOns?.Clear();
            RuleRelations?.Clear();
            base.Delete();
        }
        public override string ShowText
        {
            get
            {
                return MarkPoint.GetValue().ToString();
            }
        }

        public override string ToString()
        {
            // The trailing "W" appears only for warehouse elevators.
            return MarkPoint == null ? $"ID: {ID}, {GetType().Name}" : $"ID: {ID}, {GetType().Name}, {MarkPoint.GetValue().ToString()} {(IsWareHouseElevator ? "W" : "")}";
        }

        public virtual void Init()
        {
            // The canvas handler is attached only when the external algorithm is enabled and
            // either its file exists or UseDllEx is set.
            if (Global.Instance.UseExAlgorithm && (System.IO.File.Exists(Global.Instance.ExNavigateAlgorithm) || Global.Instance.UseDllEx))
                AgvOns.CollectionChanged += Global.Canvas.AgvOns_CollectionChanged1;
            MarkPoint.ValueType = MarkPointValueType;
            MarkPoint.Type = MarkPointType;
            MarkPoint.Position = Position;
            // While a project loads, the stored mirror value is kept. Otherwise a station without
            // one gets a new value from Global. In both cases the value is registered, written to
            // MarkPoint, and MarkPoint links back to this station.
            if (!Global.Instance.LoadingProject)
            {
                if (string.IsNullOrEmpty(MarkPointValueMirror)) MarkPointValueMirror = Global.Instance.GetMarkPoint();
            }
            Global.Instance.MarkPointsAdd(MarkPointValueMirror);
            MarkPoint.SetValue(MarkPointValueMirror);
            MarkPoint.RelationSta = this;
            ResPoint = new ResPoint(this);
            // Each call adds these handlers again, so Init must run only once per instance. Delete
            // removes them.
            CargoAreas.CollectionChanged += CargoAreas_CollectionChanged;
            CargoTakeEvent += Station_CargoTakeEvent;
            CargoPlaceEvent += Station_CargoPlaceEvent;
        }

        private void Station_CargoPlaceEvent(object sender, CargoPlaceEventArgs e)
        {
            // Recomputes the cached emptiness after cargo is placed. The take handler and the area
            // list handler below do the same.
            EmptyQuick = Empty;
        }

        private void Station_CargoTakeEvent(object sender, CargoTakeEventArgs e)
        {
            EmptyQuick = Empty;
        }

        private void CargoAreas_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            EmptyQuick = Empty;
        }

        public event IPlacementOwner.PlacementChangedEventHandler PlacementChangedEvent;
        public void AddPlacement(IPlacement placement)
        {
            Placements.Add(placement);
            // The event is raised after every call, even when Remove finds nothing to remove.
            PlacementChangedEvent?.Invoke(this, new PlacementChangedEventArgs());
        }
        public void RemovePlacement(IPlacement placement)
        {
            Placements.Remove(placement);
            PlacementChangedEvent?.Invoke(this, new PlacementChangedEventArgs());
        }
        public override Point Coordinate
        {
            get
            {
                // Without a view, the coordinate is the origin.
                return View == null ? new Point(0, 0) : View.KeyPoint;
            }
            set
            {
                if (View == null) return;

                // Subtracts half the view size, so the given point lies half the width and half
                // the height from Position. For example, a 20 by 10 view set to (100, 50) gets
                // Position (90, 45).
                View.Position = value + new Vector(-View.Size.Width / 2, -View.Size.Height / 2);
                View.SafeInvalidate();
            }
        }
    }
}
