using BradeZo.Items.BoxTaskNS;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Database;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static BradeZo.Items.Agv.AgvAPI;
using Newtonsoft.Json.Linq;

namespace BradeZo.Items
{
    public partial class Agv
    {
        public class BoxTaskPara
        {
            public string Name { get; set; }
            public Type Type { get; set; }
        }
        /// <summary>
        /// Values are keyed by the BoxTaskPara object but are looked up by its Name.
        /// </summary>
        public class WithValuePara
        {
            public object this[string name]
            {
                get
                {
                    // An unregistered name yields null, because the default pair carries a null
                    // Value.
                    return Mapping.Where(x => x.Key.Name == name).FirstOrDefault().Value;
                }
                set
                {
                    // Only registered names can be set. An unknown name gives a default pair with
                    // a null key, and the dictionary indexer throws ArgumentNullException on it.
                    var mapping = Mapping.Where(x => x.Key.Name == name).FirstOrDefault();
                    Mapping[mapping.Key] = value;
                }
            }
            public Dictionary<BoxTaskPara, object> Mapping { get; set; } = new Dictionary<BoxTaskPara, object>();
        }
        public class BoxTaskParas
        {
            /// <summary>
            /// Returns null when no parameter has that name.
            /// </summary>
            public BoxTaskPara this[string name] { get => Paras.Where(x => x.Name == name).FirstOrDefault(); }
            public SmartArray<BoxTaskPara> Paras { get; set; } = new SmartArray<BoxTaskPara>();
        }
        public class BoxTask
        {
            public string Name { get; set; }
            public string BelongTaskName { get; set; }
            public BoxTask Belong { get; set; }
            public Action<WithValuePara> Func { get; set; }
            public BoxTaskParas Paras { get; set; } = new BoxTaskParas();
            public SmartArray<BoxTask> Subs { get; set; } = new SmartArray<BoxTask>();
            /// <summary>
            /// Builds a map with null for every declared parameter and lets setPara fill it. Each
            /// sub then runs depth-first with the same setPara and its own map, and this task's
            /// Func runs last, so children always finish before their parent. Func is invoked
            /// without a null check and must be set.
            /// </summary>
            public void Run(Action<WithValuePara> setPara)
            {
                WithValuePara withValuePara = new WithValuePara();
                foreach (BoxTaskPara para in Paras.Paras)
                {
                    withValuePara.Mapping.Add(para, null);
                }
                setPara?.Invoke(withValuePara);
                foreach (var sub in Subs)
                {
                    sub.Run(setPara);
                }
                Func.Invoke(withValuePara);
            }
        }
        public partial class AgvAPI
        {
            public IAgv Parent { get; set; }
            public SmartArray<BoxTask> AllBoxTasks { get; set; } = new SmartArray<BoxTask>();
            /// <summary>
            /// Names are kept unique in AllBoxTasks by replacing any earlier task with the same
            /// name. Only AllBoxTasks changes; any Subs list holding the old instance keeps it.
            /// </summary>
            public BoxTask CreateSubTask(string name, string belongTask, Action<WithValuePara> func)
            {
                var exist = AllBoxTasks.Where(x => x.Name == name).FirstOrDefault();
                if (exist != null)
                    AllBoxTasks.Remove(exist);
                var task = new BoxTask() { Name = name, BelongTaskName = belongTask, Func = func };
                AllBoxTasks.Add(task);
                return task;
            }
            public void Task_DragAndDrop()
            {
                // 任务1.1
                var task_1_1 = CreateSubTask("找到最近的AGV", "", (para) =>
                {
                    string markpoint = para["站点"].ToObject<string>();
                });
                var task_1 = task_1_1.AddPara<string>("站点");
            }
            public APICallRecordCollection APICallRecordCollections { get; set; } = new APICallRecordCollection();
            public double LowerLimit { get; set; } = 10;
            public double CanWorkLimit { get; set; } = 50;
            bool needChargingBreak = false;
            /// <summary>
            /// Pairs a station mark with the callback to run for it.
            /// </summary>
            internal SafeList<(string mark, Action<string> action)> DoActionCallbackRecord { get; set; } = new SafeList<(string mark, Action<string> action)>();
            public AgvAPI(IAgv parent)
            {
                Parent = parent;
                // Registers the drag-and-drop task tree, so AllBoxTasks is never empty after
                // construction.
                Task_DragAndDrop();
            }
            public void HandLock()
            {
                APICallRecordCollections.AddAPICallRecord("HandLock", "手动锁定", "");
                Parent.HandLock = true;
            }
            public void HandUnlock()
            {
                APICallRecordCollections.AddAPICallRecord("HandUnlock", "手动解锁", "");
                Parent.HandLock = false;
            }

            public void NeedCharging(double lowerLimit = 10, double canWorkLimit = 50, Action<IAgv> NeedChargingCallback = null)
            {
                Task.Run(async () =>
                {
                    while (!needChargingBreak)
                    {
                        await Task.Delay(500);
                    }
                });
                needChargingBreak = false;
            }
            public void ChangeCargoAreaAngle(double angle, string? cargoAreaName = null)
            {
                // The call is recorded before the lookup, so a request for a missing area is still
                // logged. The angle is in degrees: 90 becomes about 1.5708 rad. A null name
                // selects the first cargo area. Lock areas are recalculated even when no area
                // matched.
                APICallRecordCollections.AddAPICallRecord("ChangeCargoAreaAngle", "旋转货物区域", angle.ToString(), cargoAreaName);
                ICargoArea? cargoArea = null;
                if (cargoAreaName != null)
                    cargoArea = Parent.CargoAreas.Where(x => x.Name == cargoAreaName).FirstOrDefault();
                else cargoArea = Parent.CargoAreas.FirstOrDefault();
                if (cargoArea != null)
                {
                    cargoArea.ChangeRadian = angle.AngleToRadian();
                }
                Parent.SafeCalcLockAreas();
            }

            public async Task GetAndSend(string pickMark, string dropMark, Action<string> callback, string pickAction = "取货",
               string dropAction = "放货")
            {
                await PickAndDrop(pickMark, dropMark, callback, pickAction, dropAction);
            }

            public async Task PickAndDrop(string pickMark, string dropMark, Action<string> callback, string pickAction = "取货",
                string dropAction = "放货")
            {
                // Checks run in a fixed order: Free, then both stations exist, then both are
                // routable. The first failure is reported once and the method returns before
                // anything moves. Pick is checked before drop, so when both fail only the pick
                // message is sent.
                var pickStation = Model.API.GetStation(pickMark);
                var dropStation = Model.API.GetStation(dropMark);
                if (!Free)
                {
                    callback?.Invoke("Agv不空闲");
                    return;
                }
                else
                {
                    if (pickStation == null || dropStation == null)
                    {
                        if (pickStation == null)
                        {
                            callback?.Invoke("取货站点不存在");
                        }
                        else if (dropStation == null)
                        {
                            callback?.Invoke("送货站点不存在");
                        }
                        return;
                    }
                    if (!CanRoute(pickMark) || !CanRoute(dropMark))
                    {
                        if (!CanRoute(pickMark))
                        {
                            callback?.Invoke("取货站点不可达");
                        }
                        else if (!CanRoute(dropMark))
                        {
                            callback?.Invoke("送货站点不可达");
                        }
                        return;
                    }
                }
                string status = "";
                // not built: written against IAgv.Protocol.DoAction/setAvoid and CurrMap.GetStationByOriMark that exist nowhere (README)
#if UNBUILT_MODEL
                // Runs on a pool thread because getNewStatus blocks with Wait while it polls.
                await Task.Run(() =>
                {
                    //执行取送货动作
                    string doStatus = "";
                    Action<string> getNewStatus = (mark) =>
                    {
                        doStatus = "";
                        Parent.Protocol.DoAction((oriMark) =>
                        {
                            // The protocol reports the vehicle's original mark, which is
                            // translated through the current map before it is compared with the
                            // requested mark.
                            var station = Parent.CurrMap.GetStationByOriMark(oriMark);
                            if (station != null)
                            {
                                if (mark == station.Mark)
                                {
                                    doStatus = "动作执行完成";
                                }
                                else
                                {
                                    doStatus = $"执行{mark}时，车子在{station}";
                                }
                            }
                            else
                            {
                                doStatus = $"执行{mark}时，车子不在站点上";
                            }
                        }, 10000000);
                        // doStatus is polled every 2 s, so completion is noticed up to 2 s late.
                        // The only way out is the DoAction callback setting doStatus.
                        while (doStatus == "")
                        {
                            Task.Delay(2000).Wait();
                        }
                    };
                    //允许avoid
                    Parent.Protocol.setAvoid(true);
                    getNewStatus?.Invoke(pickMark);
                    // Only the exact completion string counts as success. Arriving at another
                    // station or off any station both count as failure.
                    if(doStatus != "动作执行完成")
                    {
                        callback?.Invoke("取货失败");
                        //不允许avoid
                        Parent.Protocol.setAvoid(false);
                        return;
                    }
                    getNewStatus(dropMark);
                    //不允许avoid
                    Parent.Protocol.setAvoid(false);
                    if (doStatus != "动作执行完成")
                    {
                        callback?.Invoke("送货失败");
                        return;
                    }
                    callback?.Invoke("执行完成");
                });
#endif
            }
            /// <summary>
            /// Only the first communication medium is evaluated. With none, only the call record is
            /// made.
            /// </summary>
            public async Task CommuQualityEvaluate()
            {
                APICallRecordCollections.AddAPICallRecord("CommuQualityEvaluate", "通讯质量评估");
                var commu = Parent.Commus.FirstOrDefault();
                if (commu != null)
                {
                    await Model.API.CommuQualityEvaluate(commu, Parent, (quality) =>
                    {
                        CommuQualityRecv(quality);
                    });
                }
            }
            public void SetVar<T>(string name, T value)
            {
                TempVariableHelper.Set(Parent.TempVars, name, value);
            }
            public T GetVar<T>(string name)
            {
                return TempVariableHelper.Get<T>(Parent.TempVars, name);
            }
            public Point Position { get => Parent.View.KeyPoint; set => Parent.View.Move(value); }
            public void LocationRecv(Point point)
            {
                Parent.LocationRecv(point);
            }
            public void AngleRecv(double angle)
            {
                // The incoming angle is in world terms and is converted to system terms before it
                // is stored. The record keeps the raw world value and needs Parent to be an Agv.
                double sysAngle = Model.API.ToSystemAngle(Parent, angle);
                Parent.AngleRecv(sysAngle);
                if (Global.Instance.Record)
                    (Parent as Agv).Record_Angle = angle;
            }

            /// <summary>
            /// The getter converts view radians to degrees and then to world terms. The setter does
            /// the reverse, so a value that is set reads back as the same world angle.
            /// </summary>
            public double Angle
            {
                get
                {
                    var angle = Parent.View.Radian.RadianToAngle();
                    return Model.API.ToWorldAngle(Parent, angle);
                }
                set
                {
                    APICallRecordCollections.AddAPICallRecord("Angle", "设置AGV角度", value.ToString());
                    var sysAngle = Model.API.ToSystemAngle(Parent, value);
                    Parent.View.Radian = sysAngle.AngleToRadian();
                    Parent.View.SafeInvalidate();
                }
            }

            public double Battery => Parent.AgvInfo.BatteryCapacity;
            public double Speed => Parent.AgvInfo.Speed;

            /// <summary>
            /// Returns false when no medium is working, and true only when every working medium
            /// reports connected. Media that are not working are ignored.
            /// </summary>
            public bool Connectted { get {
                    var agv = Parent;
                    List<ICommuMedia> comms = agv.Commus.Where((ICommuMedia x) => x.Working).ToList();
                    if (comms.Count == 0)
                    {
                        return false;
                    }
                    bool conn = true;
                    foreach (ICommuMedia commu in comms)
                    {
                        if (!CommuHelper.GetDevInfo(commu, agv).Connectted)
                        {
                            conn = false;
                        }
                    }
                    return conn;
                } }

            public bool Free
            {
                get
                {
                    // Free requires idle, no pending cached route, and a known, empty task list. A
                    // null Tasks makes the comparison false, so the vehicle is then not free.
                    return Parent.Idle && (Parent.CacheRoute == null || Parent.CacheRoute.Empty) && Parent.Tasks?.Count == 0;
                }
            }
            /// <summary>
            /// One single-property object per medium, working or not, for example
            /// [{"A":true},{"B":false}].
            /// </summary>
            public string ConnectionStatus { get { 
                    
                    JArray jarr = new JArray();
                    var agv = Parent;
                    agv.Commus.Foreach((commu) =>
                    {
                        var DevInfo = CommuHelper.GetDevInfo(commu, agv);
                        jarr.Add(new JObject(new JProperty(commu.Name, DevInfo.Connectted)));
                    
                    });
                    return jarr.ToString();
                } }
            /// <summary>
            /// The floor is 1-based, so stop index 0 gives floor 1. A return of 0 means not at an
            /// elevator or not resolvable; exceptions inside are swallowed and also give 0.
            /// </summary>
            public int WareHouseElevatorCurrentFloor { 
                get {
                    // When the mark point has a station, the path branch is never consulted, even
                    // if that station is not an elevator.
                    if (Parent.Location.OnMarkPoint?.RelationSta != null)
                    {
                        try
                        {
                            var sta = (Parent.Location.OnMarkPoint?.RelationSta);
                            if ((sta as Station)?.IsWareHouseElevator == true)
                            {
                                var main = (sta as Station).GetElevatorMainSta();
                                if (main != null)
                                {
                                    return main.CurrentOrderElevatorStasIndex + 1;
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    else if (Parent.Location.OnPath != null)
                    {
                        var path = Parent.Location.OnPath;
                        if (path != null)
                        {
                            try
                            {
                               // On a path, the first elevator station among the path's stations
                               // decides the floor.
                               var info = path.StationInfos.Where(x => x.StationModel?.IsWareHouseElevator == true).FirstOrDefault();
                                if (info?.StationModel != null)
                                {
                                    var main = info.StationModel.GetElevatorMainSta();
                                    if (main != null)
                                    {
                                        return main.CurrentOrderElevatorStasIndex + 1;
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    return 0;
                } }
            /// <summary>
            /// Returns the mark of the main elevator station, or an empty string when none applies
            /// or an error is swallowed.
            /// </summary>
            public string InMainElevatorStation
            {
                get
                {
                    try
                    {
                        if (Parent.Location.OnMarkPoint?.RelationSta != null)
                        {
                            try
                            {
                                var sta = (Parent.Location.OnMarkPoint?.RelationSta);
                                if ((sta as Station)?.IsWareHouseElevator == true)
                                {
                                    var main = (sta as Station).GetElevatorMainSta();
                                    return (main?.Mark ?? "");
                                }
                            }
                            catch
                            {

                            }
                        }
                        else if (Parent.Location.OnPath != null)
                        {
                            var path = Parent.Location.OnPath;
                            if (path != null)
                            {
                                try
                                {
                                    var contain = path.StationInfos.Where(x => x.StationModel?.IsWareHouseElevator == true).Count();
                                    // On a path, every station must be an elevator station. An
                                    // empty StationInfos passes this count check, but
                                    // FirstOrDefault then gives null and the result is an empty
                                    // string.
                                    if (contain == path.StationInfos.Count)
                                    {
                                        var info = path.StationInfos.Where(x => x.StationModel?.IsWareHouseElevator == true).FirstOrDefault();
                                        if (info?.StationModel != null)
                                        {
                                            var main = info.StationModel.GetElevatorMainSta();
                                            return (main?.Mark ?? "");
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                    return "";
                }
            }
            public bool InWareHouseElevator
            {
                get
                {
                    if (Parent.Location.OnMarkPoint?.RelationSta != null)
                    {
                        try
                        {
                            var sta = (Parent.Location.OnMarkPoint?.RelationSta);
                            if ((sta as Station)?.IsWareHouseElevator == true)
                            {
                                return true;
                            }
                        }
                        catch
                        {

                        }
                    }
                    else if (Parent.Location.OnPath != null)
                    {
                        var path = Parent.Location.OnPath;
                        if (path != null)
                        {
                            try
                            {
                                var contain = path.StationInfos.Where(x => x.StationModel?.IsWareHouseElevator == true).Count();
                                // An empty StationInfos also satisfies this check and yields true.
                                if (contain == path.StationInfos.Count)
                                {
                                   return true;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    return false;
                }
            }
            public bool InWareHouse
            {
                get
                {
                    if (Parent.Location.OnMarkPoint?.RelationSta != null)
                    {
                        try
                        {
                            var sta = (Parent.Location.OnMarkPoint?.RelationSta);
                            if ((sta as Station)?.IsWareHouseRoad == true)
                            {
                                return true;
                            }
                            if ((sta as Station)?.IsWareHouseElevator == true)
                            {
                                return true;
                            }
                            // On a station, any non-zero column or row counts as inside the
                            // warehouse.
                            if (sta != null && (sta.WareHouseColumn != 0 || sta.WareHouseRow != 0))
                            {
                                return true;
                            }
                        }
                        catch
                        {

                        }
                    }
                    else if (Parent.Location.OnPath != null)
                    {
                        var path = Parent.Location.OnPath;
                        if (path != null)
                        {
                            try
                            {
                                // On a path, every station needs both column and row non-zero,
                                // which is a stricter test than the station branch uses.
                                var contain = path.StationInfos.Where(x => x.StationModel != null && x.StationModel.WareHouseColumn != 0 && x.StationModel.WareHouseRow != 0).Count();
                                if(contain == path.StationInfos.Count)
                                {
                                    return true;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    return false;
                } }
        }
    }
}
