using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    /// <summary>
    /// The vehicle's events and the members of IAgv and ICargoAreaOwner that raise, join or
    /// describe them.
    /// </summary>
    public partial class Agv
    {
        public event BradeZo.Model.Interface.ErrorEventHandler ErrorEvent;
        public event GetNewRoutesEventHandler GetNewRoutesEvent;
        public event EnterNewRouteEventHandler EnterNewRouteEvent;
        public event ChangeSpeedEventHandler ChangeSpeedEvent;
        public event DoActionEventHandler DoActionEvent;
        public event RouteFinishedEventHandler RouteFinishedEvent;
        public event GetNewMarkIdEventHandler GetNewMarkIdEvent;
        public event NeedStopEventHandler NeedStopEvent;
        public event PBSDetectEventHandler PBSDetectEvent;
        public event IsLockEventHandler IsLockEvent;
        public event OnlineEventHandler OnlineEvent;
        public event OfflineEventHandler OfflineEvent;
        public event BradeZo.Model.Interface.TaskFinishedEventHandler TaskFinishedEvent;
        public event TaskAddedEventHandler TaskAddedEvent;
        public event BradeZo.Model.Interface.TaskErrorEventHandler TaskErrorEvent;
        public event TaskRemovedEventHandler TaskRemovedEvent;
        public event RoutingEventHandler RoutingEvent;
        public event DecisionRestrictionEventHandler DecisionRestrictionEvent;
        public event CreateDecisionEventHandler CreateDecisionEvent;
        public event ReloadProtocolEventHandler ReloadProtocolEvent;
        public event DynamicDetectAreaLockEventHandler DynamicDetectAreaLockEvent;
        public event CargoTakeEventHandler CargoTakeEvent;
        public event CargoPlaceEventHandler CargoPlaceEvent;

        /// <summary>
        /// Adds the subscribers of an event (those of AllData not counted) to its docking counter.
        /// </summary>
        void CountDocking(string name, Delegate handlers)
        {
            var count = handlers?.GetInvocationList().Count(x => x.Target?.ToString()?.EndsWith("AllData") != true) ?? 0;
            if (count > 0 && DockingInfoEntity[name] != null)
            {
                DockingInfoEntity[name].Count += count;
                DockingInfoEntity[name].Trigger = true;
            }
        }

        /// <summary>
        /// Raised when a communication channel of the vehicle connects (ConnecttedCallback).
        /// </summary>
        public void InvokeOnlineEvent()
        {
            SafeRun(() => OnlineEvent?.Invoke(this, new OnlineEventArgs()));
            CountDocking("OnlineEvent", OnlineEvent);
        }

        /// <summary>
        /// Raised when a communication channel of the vehicle disconnects (DisconnecttedCallback).
        /// </summary>
        public void InvokeOfflineEvent()
        {
            SafeRun(() => OfflineEvent?.Invoke(this, new OfflineEventArgs()));
            CountDocking("OfflineEvent", OfflineEvent);
        }

        /// <summary>
        /// True when any of the vehicle's channels is connected.
        /// </summary>
        public bool Connectted => API.Connectted;

        /// <summary>
        /// Idle, online, without a route and without tasks.
        /// </summary>
        public bool IsFreeAgv => Idle && (CacheRoute == null || CacheRoute.Empty) && Tasks?.Count == 0;

        /// <summary>
        /// The vehicle's place in Global.Agvs; -1 while it is not in the list.
        /// </summary>
        public int Index => Global.Instance.Agvs.IndexOf(this);

        /// <summary>
        /// The mark the vehicle is on, else the path it is on, else "Unknown".
        /// </summary>
        public string AgvOn => API.On;

        /// <summary>
        /// A signal generator that travels with the vehicle, kept at RelationSignalGeneratorDist
        /// and RelationSignalGeneratorRadian from the vehicle's key point.
        /// </summary>
        public SignalGenerator RelationSignalGenerator
        {
            get => relationSignalGenerator;
            set
            {
                relationSignalGenerator = value;
                RelationSignalGeneratorReposition();
            }
        }
        public double RelationSignalGeneratorDist { get; set; }
        public double RelationSignalGeneratorRadian { get; set; }

        /// <summary>
        /// Takes the generator's present offset from the vehicle as the one to keep.
        /// </summary>
        public void RelationSignalGeneratorReposition()
        {
            if (relationSignalGenerator?.View == null || View == null) return;
            var v = relationSignalGenerator.View.KeyPoint - View.KeyPoint;
            RelationSignalGeneratorDist = v.Length;
            RelationSignalGeneratorRadian = Math.Atan2(v.Y, v.X);
        }

        /// <summary>
        /// Counts one route search (ViVi.RouteInner2).
        /// </summary>
        public void NavigateRecordAdd()
        {
            lock (lockNavigateRecord)
                NavigateRecord.Add(DateTime.Now);
        }

        /// <summary>
        /// Route searches within the last minute; older records are dropped.
        /// </summary>
        public int GetNavigateRecordCount()
        {
            lock (lockNavigateRecord)
            {
                NavigateRecord.RemoveAll(x => DateTime.Now.Subtract(x).TotalMinutes > 1);
                return NavigateRecord.Count;
            }
        }

        /// <summary>
        /// A route from startSta to endSta; with tryLock only the part that can be reserved now.
        /// </summary>
        public System.Threading.Tasks.Task? GetNavigateRoute(IStation startSta, IStation endSta, bool tryLock, Action<IRoute> getNavigateRouteCallback, Action<string> error)
            => StartNavigationAsync(startSta, endSta, error, tryLock, getNavigateRouteCallback);

        /// <summary>
        /// Asks the RoutingEvent handler for a decision; null when none is attached.
        /// </summary>
        public void RaiseRoutingEvent(string markPrev, string markCur, double inputAgvAngle, IPathDir pathCur, IPathDir pathPrev, out Decision paras)
        {
            paras = RoutingEvent?.Invoke(this, new RoutingEventArgs { MarkPrev = markPrev, MarkCur = markCur, InputAgvAngle = inputAgvAngle, CurPath = pathCur, PrevPath = pathPrev })?.Result;
        }

        public void ReloadProtocolEventFun()
        {
            SafeRun(() => ReloadProtocolEvent?.Invoke(this, new ReloadProtocolEventArgs()));
        }

        /// <summary>
        /// True when any DecisionRestrictionEvent handler restricts the named restriction for
        /// this decision.
        /// </summary>
        public bool DecisionRestriction(string restrictionName, Decision.BaseInfo info)
        {
            var handlers = DecisionRestrictionEvent?.GetInvocationList().Cast<DecisionRestrictionEventHandler>().ToList();
            if (handlers == null || handlers.Count == 0) return false;
            var args = new DecisionRestrictionEventArgs { RestrictionName = restrictionName, DecisionInfo = info };
            bool restricted = false;
            foreach (var handler in handlers)
                restricted |= handler(this, args);
            CountDocking("DecisionRestrictionEvent", DecisionRestrictionEvent);
            return restricted;
        }

        public void CreateDecisionEventFun(Decision decision)
        {
            CreateDecisionEvent?.Invoke(this, new CreateDecisionEventArgs { CurrentDecision = decision });
        }

        public void CargoTakeEventTrigger(CargoTakeEventArgs args) => CargoTakeEvent?.Invoke(this, args);

        public void CargoPlaceEventTrigger(CargoPlaceEventArgs args) => CargoPlaceEvent?.Invoke(this, args);

        /// <summary>
        /// The names of CargoAreas, rebuilt on every read; the value set by loading drives
        /// AllLoaded until then.
        /// </summary>
        public List<string> CargoAreasName
        {
            get
            {
                if (CargoAreas?.Count > 0)
                    cargoAreasName = CargoAreas.Select(x => x.Name).ToList();
                else cargoAreasName = new List<string>();
                return cargoAreasName;
            }
            set => cargoAreasName = value;
        }

        /// <summary>
        /// Gets a default entry (layer 0) for each cargo area name without one.
        /// </summary>
        public List<CargoAreaLayerInfo> CargoAreasLayerInfos
        {
            get
            {
                if (cargoAreasLayerInfos.Count != cargoAreasName.Count)
                {
                    foreach (var name in cargoAreasName.Except(cargoAreasLayerInfos.Select(x => x.Name)).ToList())
                        cargoAreasLayerInfos.Add(new CargoAreaLayerInfo() { Name = name, LayerInfo = 0 });
                    cargoAreasLayerInfos = cargoAreasLayerInfos.DistinctBy(x => x.Name).ToList();
                }
                return cargoAreasLayerInfos;
            }
            set => cargoAreasLayerInfos = value;
        }

        /// <summary>
        /// The key of the vehicle's cargo areas in the cargo tables: its name and ID.
        /// </summary>
        [NotAPI]
        public string UnionName => Name + "_" + ID;

        /// <summary>
        /// The route item a played-back record shows the vehicle on (RecordPlayer).
        /// </summary>
        public RecordPlayer.CurRouteRecordInfo CurRouteRecordInfo { get; set; }

        /// <summary>
        /// Focus and the preview are the vehicle view's.
        /// </summary>
        public bool Focus
        {
            get => (View as ICanGetViewPosition)?.Focus ?? false;
            set { if (View is ICanGetViewPosition view) view.Focus = value; }
        }

        public void DrawViewPreview(SkiaSharp.SKCanvas canvas) => (View as ICanGetViewPosition)?.DrawViewPreview(canvas);

        /// <summary>
        /// Whatever a resource owner attaches to this vehicle while it holds a resource point.
        /// </summary>
        public object AdditionTag { get; set; }

        /// <summary>
        /// The simulated vehicle that drives this one while the simulator runs (StartSimulator).
        /// </summary>
        public BradeZo.Model.Simulator.AgvVirtual AgvVirtual { get; set; }

        /// <summary>
        /// How many entries each of the vehicle's task lists keeps (Global.MaxAgvTaskRecord).
        /// </summary>
        int MaxTaskRecord => Global.Instance.MaxAgvTaskRecord;

        /// <summary>
        /// The last received values, kept while Global.Record is on.
        /// </summary>
        public string Record_Mark { get; set; }
        public Point Record_Location { get; set; }
        public double Record_Angle { get; set; }
        public double Record_Speed { get; set; }
        public double Record_BatteryCapacity { get; set; }
        public double Record_BatteryVoltage { get; set; }
        public double Record_CommuQuality { get; set; }
        public StatusViewEnum Record_AgvStatus { get; set; }

        public override JObject GetInfos()
        {
            JObject obj = new JObject();
            obj.Add(new JProperty("name", Name));
            obj.Add(new JProperty("keypoint", View.KeyPoint.toString()));
            obj.Add(new JProperty("angle", API.Angle));
            obj.Add(new JProperty("status", Status?.CurStatus?.Name));
            obj.Add(new JProperty("Record_Angle", Record_Angle));
            obj.Add(new JProperty("Record_BatteryCapacity", Record_BatteryCapacity));
            obj.Add(new JProperty("Record_BatteryVoltage", Record_BatteryVoltage));
            obj.Add(new JProperty("Record_Mark", Record_Mark));
            obj.Add(new JProperty("Record_Speed", Record_Speed));
            obj.Add(new JProperty("Record_Location", Record_Location.toString()));
            obj.Add(new JProperty("Record_CommuQuality", Record_CommuQuality));
            obj.Add(new JProperty("Record_AgvStatus", (int)Record_AgvStatus));
            // src, dest and routes go out when the cached route is not the last snapshot's,
            // curRoute whenever there is a current item, and adds / removes with the cells this
            // vehicle's area locks gained and lost since the last snapshot, as RecordPlayer reads them.
            var route = CacheRoute;
            if (route != record_RoutePrev)
            {
                var routes = new JArray(route?.Routes?.Select(x => new JObject(
                    new JProperty("In", x.InStation?.MarkPointValueMirror),
                    new JProperty("Out", x.OutStation?.MarkPointValueMirror),
                    new JProperty("Ratio", x.RouteRatio),
                    new JProperty("WA", x.Decision.WorkAngle ?? double.NaN),
                    new JProperty("RA", x.Decision.RotateAngle),
                    new JProperty("BA", x.Decision.BranchAngle),
                    new JProperty("Act", (int)x.Decision.Action),
                    new JProperty("NR", x.Decision.NeedRotate),
                    new JProperty("Name", x.Path?.DefaultName),
                    new JProperty("PIA", x.Decision.Info.PathInAngle),
                    new JProperty("POA", x.Decision.Info.PathOutAngle),
                    new JProperty("TA", x.Decision.TargetAgvAngle),
                    new JProperty("CA", x.Decision.Info.CurAgvAngle),
                    new JProperty("MIA", x.Decision.MergeIntoAngle ?? 0),
                    new JProperty("InfoString", x.Decision.GetInfoStringEx()))) ?? Enumerable.Empty<JObject>());
                obj.Add(new JProperty("src", route?.FromSta?.MarkPointValueMirror));
                obj.Add(new JProperty("dest", route?.ToSta?.MarkPointValueMirror));
                obj.Add(new JProperty("routes", routes));
                record_RoutePrev = route;
            }
            var cur = CurRouteItem;
            if (cur != null)
                obj.Add(new JProperty("curRoute", new JObject(
                    new JProperty("In", cur.InStation?.MarkPointValueMirror),
                    new JProperty("Out", cur.OutStation?.MarkPointValueMirror),
                    new JProperty("Ratio", cur.UseRatio))));
            var cells = BradeZo.Model.Navigation.RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == this).SelectMany(x => x.Areas).Distinct().ToList();
            Func<IEnumerable<(int, int)>, JArray> toCells = l => new JArray(l.Select(c => new JObject(new JProperty("x", c.Item1), new JProperty("y", c.Item2))));
            var adds = cells.Except(areaLocks).ToList();
            var removes = areaLocks.Except(cells).ToList();
            if (adds.Count > 0) obj.Add(new JProperty("adds", toCells(adds)));
            if (removes.Count > 0) obj.Add(new JProperty("removes", toCells(removes)));
            areaLocks = cells;
            return obj;
        }

        /// <summary>
        /// A new record starts with nothing written, so its first snapshot carries the whole route
        /// and every locked cell.
        /// </summary>
        public override void StartRecord()
        {
            record_RoutePrev = null;
            areaLocks.Clear();
            base.StartRecord();
        }
    }
}
