/*
 * Partial Station members for recording, a JSON status snapshot, low-code event declarations,
 * simulation settings and counters, and a simulation helper. SimSelectSta picks a target station
 * for an AGV. It filters candidate stations by availability, scores them by how well the AGV's
 * cargo matches, boosts the station that has produced least, and falls back to the station with
 * the fewest successful AGV arrivals.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetEventNode;
using static BradeZo.Model.API;

namespace BradeZo.Items
{
    public partial class Station : Item, IStation, ReparseObject, IRecordChild, IGPropertyShowInMapOwner, ICanRestrictionDevive, ISimulationOwner, INeedAckItem
    {
        public override void StartRecord()
        {
            // Clears the replay target flag before base recording starts, so a new recording
            // begins with it false.
            Replay_AsTarget = false;
            base.StartRecord();
        }

        public override JObject GetInfos()
        {
            JObject obj = new JObject();
            obj.Add(new JProperty("id", MarkPointValueMirror));
            // The null-conditional chain makes the comparison false when ResPoint or its route
            // list is null. "asT" is true only when at least one route item targets this point.
            obj.Add(new JProperty("asT", (this?.ResPoint?.AsTargetRouteItems?.Count > 0)));
            return obj;
        }
        #region 低代码事件列表
        [LowCodeEvent("驶入地标", new string[] { "事件发起者", "" })]
        public event IStation.EnterStationEventHandler? EnterStationEvent;

        [LowCodeEvent("驶离地标", new string[] { "事件发起者", "" })]
        public event IStation.LeaveStationEventHandler? LeaveStationEvent;

        [LowCodeEvent("导航规划至", new string[] { "事件发起者", "" })]
        public event IStation.RouteOnEventHandler? RouteOnEvent;

        [LowCodeEvent("货物取走", new string[] { "事件发起者", "" })]
        public event CargoTakeEventHandler? CargoTakeEvent;

        [LowCodeEvent("货物放置", new string[] { "事件发起者", "" })]
        public event CargoPlaceEventHandler? CargoPlaceEvent;
        #endregion
        //仿真
        #region
        public bool Empty => API.IsEmpty(this.CargoAreas);

        /// <summary>
        /// Computes Empty once and then returns the cached value, even if the cargo areas change.
        /// Setting null makes the next read recompute it.
        /// </summary>
        public bool? EmptyQuick
        {
            get
            {
                if (emptyQuick == null)
                    emptyQuick = Empty;
                return emptyQuick;
            }
            set => emptyQuick = value;
        }

        /// <summary> 是否工位 </summary>
        [Copiable(true)]
        public bool IsWorkStation { get; set; }

        /// <summary> 工位当前工序号 </summary>
        public string? Sim_WorkIndex { get; set; }

        /// <summary> 需要生成的货物名称 </summary>
        public string? Sim_ProduceCargos { get; set; }

        public string? Sim_NextWorkIndex { get; set; }
        /// <summary> 呼叫工序名称 </summary>
        public string? Sim_CallAgvProperty { get; set; }
        /// <summary> 仿真呼叫载具 </summary>
        public string? Sim_CallAgvs { get; set; }
        public bool GetAllCargos { get; set; }
        public bool SendAllCargos { get; set; }
        /// <summary> 支持相互呼叫载具 </summary>
        [Copiable(true)]
        public bool SupportContinousCall { get; set; }
        #endregion
        //涉及调度算法改进
        internal int Sim_Data_AgvSuccessReachCnt { get; set; }
        internal int Sim_Data_ProduceCnt { get; set; }
        internal int Sim_Data_ConsumeCnt { get; set; }

        /// <summary>
        /// 简单多目标工厂法
        /// </summary>
        public Station? SimSelectSta(IAgv agvOn, List<Station> _stas)
        {
            //1、要有自由工作区
            var rs = _stas.Where(x => !x.CriticalSection && (!(x.SupportContinousCall || x.AgvOns.Count != 0 || x.AsTarget.Count != 0) || x.SupportContinousCall)).ToList();
            // rs, above, keeps stations outside the critical section that either support
            // continuous calls or have no AGVs on them and none heading to them. ars flattens
            // every cargo carried in the AGV's cargo areas.
            var ars = agvOn.CargoAreas.SelectMany(x => API.GetAllCargos(x)).ToList();
            // Only stations with a positive match ratio compete. If none do, the else branch
            // returns the least-reached station from rs, or null when rs is empty.
            var rsc = rs.Where(p => EvaluateMatchRatio(p, ars) is var x && x > 0).ToList();
            if (rsc?.Count > 0)
            {
                var ers = new List<(double, Station)>();
                var z = rsc.Where(x => x.Sim_ProduceCargoInfos?.Infos?.Count > 0);

                // When no station has produce info, both are null and compare equal, so no boost
                // is applied.
                var maxsta = z.MaxBy(x => x.Sim_Data_ProduceCnt);
                var minsta = z.MinBy(x => x.Sim_Data_ProduceCnt);

                // Example: ratios 0.5 and 0.3 where the 0.3 station is minsta gives 3.0, so it
                // wins. If all scores are equal, the least-reached station in rs is returned.
                // Otherwise the top score wins, and ties go to the station with fewer successful
                // arrivals.
                foreach (var o in rsc)
                {
                    var m = EvaluateMatchRatio(o, ars);
                    if (maxsta != minsta && m != 0 && o == minsta) m *= 10;
                    ers.Add((m, o));
                }
                //如果评估概率值没有差异，就走搬去次数最少
                return Enumerable.Max(ers, x => x.Item1) is var max && max == Enumerable.Min(ers, x => x.Item1) ?
                    rs.OrderBy(x => x.Sim_Data_AgvSuccessReachCnt).FirstOrDefault() : ers.OrderBy(x => x.Item1).ThenByDescending(x => x.Item2.Sim_Data_AgvSuccessReachCnt).Last().Item2;
            }
            else
                return rs.OrderBy(x => x.Sim_Data_AgvSuccessReachCnt).FirstOrDefault();
        }
    }
}
