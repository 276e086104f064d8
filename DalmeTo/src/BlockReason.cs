/*
 * Records why something is blocked: a Suppose kind plus whichever resources explain it, such as a
 * blocking AGV, area or rotate-area locks, sequence locks, a control area, a station, a path or a
 * route item. Callers fill an instance through the chained Set methods, each of which returns the
 * same object. The kind then decides which resources GetBlockAgvs reads to list the AGVs in the
 * way, and which ones GetSupposeParameters turns into text for ToString. Same compares two reasons
 * only by kind and last routable station. Serialize writes a small JSON summary, and
 * SupposeStringMapping supplies the display label for each kind.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
    public class BlockReason : IBlockReason
    {
        /// <summary>
        /// Builds a copy member by member. Only AreaLocks and SLocks get new list instances; every
        /// other member, OtherSupposes included, keeps the same reference as this instance.
        /// </summary>
        public IBlockReason Clone()
        {
            var r = new BlockReason();
            r.Agv = Agv;
            // ToList gives the clone its own list, so adding or removing locks on one instance
            // does not change the other. The lock objects themselves are still shared.
            r.AreaLocks = AreaLocks == null?null: AreaLocks.ToList();
            r.Suppose = Suppose;
            r.Pocket = Pocket;
            r.RouteItem = RouteItem;
            r.Path = Path;
            r.ControlArea = ControlArea;
            r.Station = Station;
            r.SLocks = SLocks == null?null: SLocks.ToList();
            r.LastCanRouteStation = LastCanRouteStation;
            // Both instances share this list, so calling AddOtherSuppose on either one is visible
            // through both.
            r.OtherSupposes = OtherSupposes;
            return r;
        }

        /// <summary>
        /// 阻塞项点的詹是Agv
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public List<IAgv> GetBlockAgvs(IAgv self)
        {
            // Only the resource that matches the current Suppose is read, and the other members
            // are ignored even when they are set. The split-path, IgnoreWayBreak,
            // RouteTemporaryUnavailable, SystemStationOccupied, VirtualRoute and ManualControl
            // kinds name no AGV, so they return an empty list.
            List<IAgv> list = new List<IAgv>();

            if (Suppose == Suppose.NoBlock)
                return list;
            else if (Suppose == Suppose.KeepDistanceWithTailAgv)
            {
                list.Add(Agv);
            }
            else if (
                Suppose == Suppose.DesiredStationSplitPath ||
                Suppose == Suppose.ActiveStationSplitPathByMaxLength ||
                Suppose == Suppose.IgnoreWayBreak ||
                Suppose == Suppose.ActiveStationSplitPathByMaxCount
            )
            {
            }
            else if (Suppose == Suppose.AreaLocked)
            {
                // The ?. test skips the loop when AreaLocks is null or empty. A null entry, or an
                // entry without an Agv, adds null here, and the final filter removes it.
                if (AreaLocks?.Count > 0)
                {
                    foreach (var item in AreaLocks)
                    {
                        list.Add(item?.Agv);
                    }
                }
            }
            else if (Suppose == Suppose.RouteBlocked)
            {
                list.Add(Agv);
            }
            else if (Suppose == Suppose.StationOccupied)
            {
                list.Add(Agv);
            }
            else if (Suppose == Suppose.SLockBlocked)
            {
                if (SLocks?.Count > 0)
                {
                    foreach (var item in SLocks)
                    {
                        list.Add(item?.Agv);
                    }
                }
            }
            else if (Suppose == Suppose.PocketProtect)
            {
                list.Add(Agv);
            }
            else if (Suppose == Suppose.VirtualAreaLocked)
            {
                if (AreaLocks?.Count > 0)
                {
                    foreach (var item in AreaLocks)
                    {
                        list.Add(item?.Agv);
                    }
                }
            }
            else if (Suppose == Suppose.RouteTemporaryUnavailable)
            {

            }
            else if (Suppose == Suppose.SystemStationOccupied)
            {

            }
            else if (Suppose == Suppose.VirtualRoute)
            {

            }
            else if (Suppose == Suppose.ManualControl)
            {

            }
            else if (Suppose == Suppose.AreaHitLock)
            {
                // The area's HitAgvs and AsTargetAgvs are appended together. An AGV that appears
                // in both collections is reduced to one entry by the Distinct at the end.
                list.AddRange(ControlArea.HitAgvs.ToList());
                list.AddRange(ControlArea.AsTargetAgvs.ToList());
            }
            else if (Suppose == Suppose.TrafficControl)
            {
                // TrafficControl returns an empty list when no control area was set.
                if(ControlArea!=null)
                {
                    list.AddRange(ControlArea.HitAgvs.ToList());
                    list.AddRange(ControlArea.AsTargetAgvs.ToList());
                }
            }
            else if (Suppose == Suppose.RotateAreaLocked)
            {
                if (RotateAreaLocks?.Count > 0)
                {
                    foreach (var item in RotateAreaLocks)
                    {
                        list.Add(item?.Agv);
                    }
                }
            }

            // Drops nulls, the asking AGV itself and repeats. For example, locks held by A, B, A
            // and self, plus one null entry, give [A, B].
            return list.Where(x => x != null && x != self).Distinct().ToList();
        }
        public string ToShortString()
        {
            // Returns the label from SupposeStringMapping. A kind that has no entry in the
            // dictionary makes the indexer throw KeyNotFoundException.
            if (Suppose == Suppose.NoBlock)
                return "none";

            return string.Format("{0}", SupposeStringMapping[Suppose]);
        }
        public override string ToString()
        {
            if (Suppose == Suppose.NoBlock)
                return "";
            // NoBlock gives an empty string. Any other kind gives its label plus the comma-joined
            // parameters from GetSupposeParameters.
            return string.Format("阻塞 - 原因:{0}, 参数: [{1}]", SupposeStringMapping[Suppose], GetSupposeParameters());
        }
        public string GetSupposeParameters()
        {
            // Collects "Name:value" strings for the resources that belong to the current kind,
            // appends the route item, and then joins them. A null resource still produces its
            // prefix with an empty value, for example "Agv:".
            List<string> parameters = new();
            if (Suppose == Suppose.NoBlock)
                return "";
            else if (Suppose == Suppose.KeepDistanceWithTailAgv)
            {
                parameters.Add(string.Format("Agv:{0}", Agv?.Name?.ToSafeString()));
            }
            else if (Suppose == Suppose.DesiredStationSplitPath)
            {
                parameters.Add(string.Format("Station:{0}", Station?.Mark?.ToSafeString()));
            }
            else if (Suppose == Suppose.ActiveStationSplitPathByMaxLength)
            {
                parameters.Add(string.Format("Station:{0}", Station?.Mark?.ToSafeString()));
            }
            else if (Suppose == Suppose.ActiveStationSplitPathByMaxCount)
            {
                parameters.Add(string.Format("Station:{0}", Station?.Mark?.ToSafeString()));
            }
            else if (Suppose == Suppose.AreaLocked)
            {
                if (AreaLocks?.Count > 0)
                {
                    foreach (var item in AreaLocks)
                    {
                        parameters.Add(string.Format("Agv:{0}", item?.Agv?.Name?.ToSafeString()));
                    }
                    // Several locks held by the same AGV would give identical strings, so each one
                    // is kept once. For example, locks held by A1, A1 and B2 give "Agv:A1" and
                    // "Agv:B2".
                    parameters = parameters.Distinct().ToList();
                }

            }
            else if (Suppose == Suppose.RouteBlocked)
            {
                parameters.Add(string.Format("Agv:{0}", Agv?.Name?.ToSafeString()));
            }
            else if (Suppose == Suppose.StationOccupied)
            {
                parameters.Add(string.Format("Agv:{0}", Agv?.Name?.ToSafeString()));
                parameters.Add(string.Format("Station:{0}", Station?.Mark?.ToSafeString()));
            }
            else if (Suppose == Suppose.SLockBlocked)
            {
                if (SLocks?.Count > 0)
                {
                    foreach (var item in SLocks)
                    {
                        parameters.Add(string.Format("Agv:{0}", item?.Agv?.Name?.ToSafeString()));
                    }
                    parameters = parameters.Distinct().ToList();
                }
            }
            else if (Suppose == Suppose.PocketProtect)
            {
                parameters.Add(string.Format("Agv:{0}", Agv?.Name?.ToSafeString()));
            }
            else if (Suppose == Suppose.VirtualAreaLocked)
            {
                if (AreaLocks?.Count > 0)
                {
                    foreach (var item in AreaLocks)
                    {
                        parameters.Add(string.Format("Agv:{0}", item?.Agv?.Name?.ToSafeString()));
                    }
                    parameters = parameters.Distinct().ToList();
                }
            }
            else if (Suppose == Suppose.RouteTemporaryUnavailable)
            {
                parameters.Add(string.Format("Path:{0}", Path?.DefaultName?.ToSafeString()));
            }
            else if (Suppose == Suppose.SystemStationOccupied) { }
            else if (Suppose == Suppose.VirtualRoute)
            {
                parameters.Add(string.Format("Object:{0}", RouteItem?.Path?.DefaultName?.ToSafeString()));
            }
            else if (Suppose == Suppose.AreaHitLock)
            {
                parameters.Add(string.Format("ControlArea:{0}", ControlArea?.Name));
            }
            else if (Suppose == Suppose.RotateAreaLocked)
            {
                if (RotateAreaLocks?.Count > 0)
                {
                    foreach (var item in RotateAreaLocks)
                    {
                        parameters.Add(string.Format("Agv:{0}", item?.Agv?.Name?.ToSafeString()));
                    }
                    parameters = parameters.Distinct().ToList();
                }
            }
            else if (Suppose == Suppose.TrafficControl)
            {
                parameters.Add(string.Format("ControlArea:{0}", ControlArea?.Name));
            }
            else if (Suppose == Suppose.ManualControl)
            {
                parameters.Add(string.Format("FromSta:{0}", Station == null ? "" : Station.Mark));
            }
            else if (Suppose == Suppose.IgnoreWayBreak) { }
            // This is appended for every kind except NoBlock, which has already returned. When
            // there is no route item, an empty string is added and then removed by the next step.
            parameters.Add(RouteItem != null ? string.Format("RouteItem:{0}", RouteItem?.ToString()) : "");
            var nonEmptyParameters = parameters.Where(x => x != "").ToList();
            // For example, StationOccupied with AGV A1, station S3 and no route item gives
            // "Agv:A1,Station:S3".
            return string.Join(',', nonEmptyParameters);
        }

        /// <summary>
        /// A new instance means "not blocked" until SetSuppose changes it. GetBlockAgvs and the
        /// text methods return empty results for this value.
        /// </summary>
        public Suppose Suppose { get; set; } = Suppose.NoBlock;

        /// <summary>
        /// Extra kinds are appended by AddOtherSuppose. GetBlockAgvs and the text methods read only
        /// the main Suppose.
        /// </summary>
        public List<Suppose> OtherSupposes { get; set; } = new List<Suppose>();


        public bool Ignore { get; set; } = false;


        /// <summary>
        /// Same compares this reference together with the kind, so two reasons of the same kind
        /// with different stations are not the same.
        /// </summary>
        public IStation LastCanRouteStation { get; set; } = null;


        #region 阻塞资源
        /// <summary>
        /// Agv资源
        /// </summary>
        public IAgv Agv { get; set; } = null;

        /// <summary>
        /// AreaLocked情况下管制区域
        /// </summary>
        public List<IAreaLockCollection> AreaLocks { get; set; } = null;

        /// <summary>
        /// AreaLocked情况下管制区域
        /// </summary>
        public List<IAreaLockCollection> RotateAreaLocks { get; set; } = null;


        /// <summary>
        /// 绕路
        /// </summary>
        public IRouteItem RouteItem { get; set; } = null;

        /// <summary>
        /// 路径段
        /// </summary>
        public IPath Path { get; set; } = null;

        public List<ISLock> SLocks { get; set; } = null;
        public IControlArea ControlArea { get; set; } = null;

        public IPocketLines Pocket { get; set; } = null;

        public Newtonsoft.Json.Linq.JObject Serialize()
        {
            var j = new Newtonsoft.Json.Linq.JObject();
            // The kind is written as its integer value. Each resource is written only by name,
            // mark or ID, and an unset resource becomes a JSON null.
            j.Add(new JProperty("Suppose", (int)Suppose));
            j.Add(new JProperty("Ignore", Ignore));
            j.Add(new JProperty("LastCanRouteStation", LastCanRouteStation?.Mark));

            j.Add(new JProperty("Agv", Agv?.Name));
            // This stores the name of the AGV that owns the route item's parent, read through the
            // null-conditional chain.
            j.Add(new JProperty("RouteItemParent", RouteItem?.Parent?.Agv?.Name));
            j.Add(new JProperty("RouteItem", RouteItem?.ID));
            j.Add(new JProperty("Station", Station?.Mark));



            return j;
        }
        public IStation Station { get; set; } = null;
        #endregion

        public bool Result()
        {
            // Returns true whatever the state.
            return true;
        }
        /// <summary>
        /// This and the Set methods below each assign one member and return this, so calls can be
        /// chained, as in new
        /// BlockReason().SetSuppose(Suppose.StationOccupied).SetAgv(a).SetStation(s).
        /// </summary>
        public IBlockReason AddOtherSuppose(Suppose otherSuppose)
        {
            OtherSupposes.Add(otherSuppose);
            return this;
        }
        public IBlockReason SetControlArea(IControlArea controlArea)
        {
            ControlArea = controlArea;
            return this;
        }
        public IBlockReason SetPocket(IPocketLines pocket)
        {
            Pocket = pocket;
            return this;
        }
        public IBlockReason SetIgnore(bool ignore)
        {
            Ignore = ignore;
            return this;
        }
        public IBlockReason SetLastCanRouteStation(IStation station)
        {
            LastCanRouteStation = station;
            return this;
        }
        public IBlockReason SetSuppose(Suppose suppose)
        {
            Suppose = suppose;
            return this;
        }
        public IBlockReason SetSLocks(List<ISLock> slocks)
        {
            SLocks = slocks;
            return this;
        }
        public IBlockReason SetAgv(IAgv agv)
        {
            Agv = agv;
            return this;
        }
        public IBlockReason SetRouteItem(IRouteItem routeItem)
        {
            RouteItem = routeItem;
            return this;
        }
        public IBlockReason SetPath(IPath path)
        {
            Path = path;
            return this;
        }
        public IBlockReason SetStation(IStation station)
        {
            Station = station;
            return this;
        }
        public IBlockReason SetAreaLocks(List<IAreaLockCollection> areaLocks)
        {
            AreaLocks = areaLocks;
            return this;
        }
        public IBlockReason SetRotateAreaLocks(List<IAreaLockCollection> areaLocks)
        {
            RotateAreaLocks = areaLocks;
            return this;
        }
        public bool Same(IBlockReason other)
        {
            if (this == null || this.Suppose == null)
                return false;
            else if (other == null || other.Suppose == null)
                return false;
            else
            {
                // Two reasons are equal when the kinds match and LastCanRouteStation is the same
                // reference. The blocking AGV, locks and other resources do not take part, and a
                // null other gives false.
                if (Suppose == other?.Suppose && LastCanRouteStation == other?.LastCanRouteStation)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// This is a static, shared dictionary that ToShortString and ToString look up by kind. A
        /// new Suppose value needs an entry here before those methods can display it.
        /// </summary>
        public static Dictionary<Suppose, string> SupposeStringMapping = new Dictionary<Suppose, string>()
        {
            { Suppose.NoBlock, "" },
            { Suppose.KeepDistanceWithTailAgv, "空闲的Agv" },
            { Suppose.AreaLocked, "区域干涉" },
            { Suppose.RouteBlocked, "阻塞的Agv" },
            { Suppose.StationOccupied, "资源点占用" },
            { Suppose.SLockBlocked, "顺序锁" },
            { Suppose.PocketProtect, "口袋保护" },
            { Suppose.VirtualAreaLocked, "虚拟区域干涉" },
            { Suppose.RouteTemporaryUnavailable, "路径暂时不可用" },
            { Suppose.SystemStationOccupied, "系统资源点占用" },
            { Suppose.VirtualRoute, "虚拟路径" },
            { Suppose.AreaHitLock, "交管区域" },
            { Suppose.DesiredStationSplitPath, "检查点分割路径" },
            { Suppose.ActiveStationSplitPathByMaxLength, "由于最大长度主动分段" },
            { Suppose.ActiveStationSplitPathByMaxCount, "由于最大路径数量主动分段" },
            { Suppose.RotateAreaLocked, "旋转区域保护算法" },
            { Suppose.TrafficControl, "流量管制" },
            { Suppose.ManualControl, "手动交管" },
            { Suppose.IgnoreWayBreak , "由于绕路必经点" },
            { Suppose.None, "" },
            { Suppose.CaseBypassStation, "避让站点" },
            { Suppose.CrossTrackLimit, "交叉轨道限制" },
            { Suppose.FinalResPointLock, "终点资源点占用" },
            { Suppose.FinalResPointNotRoute, "终点资源点无路径" },
        };

    }
}
