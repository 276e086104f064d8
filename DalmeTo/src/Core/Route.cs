using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DalmeTo.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalmeTo
{
    /// <summary>
    /// A vehicle's route: the items of a found search node (the cache route), or a part of
    /// another route cut off to be driven now (RouteHelper.Split; CloneFrom is the whole route and
    /// each item shares its ID with the item it was cut from).
    /// </summary>
    public class Route : IRoute
    {
        public IRoute CloneFrom { get; set; }
        public ISTask Task { get; set; }
        public IAgv Agv { get; set; }
        public IStation TargetStation { get; set; }
        public IViViItem ViVi { get; set; }
        public SmartArray<IRouteItem> Routes { get; set; } = new SmartArray<IRouteItem>();
        public double Distance { get; set; }
        /// <summary>Share of the route driven, 0 to 1.</summary>
        public double Radio { get; set; }
        public bool Finished { get; set; }
        public DateTime GeneratorTime { get; set; } = DateTime.Now;
        public int GenerateNumber { get; set; }
        public int CalcRatioDistCount { get; set; }
        public int RemoveViVisCount { get; set; }
        public List<(int, double)> EveryDepthViVisCount { get; set; } = new List<(int, double)>();
        public double CostTime { get; set; } = -1;
        public ISLock CurSLock { get; set; }
        public int VirtualAreaLockPriority { get; set; } = -1;

        public bool Empty => Routes.Count == 0;
        public int Count => Routes.Count;
        public IRouteItem this[int idx] => idx < 0 || idx >= Count ? null : Routes[idx];
        public IStation FromSta => Routes.FirstOrDefault()?.InStation;
        public IStation ToSta => Routes.LastOrDefault()?.OutStation;

        /// <summary>The first item's entry station, then every item's exit station.</summary>
        public List<IStation> Stations
        {
            get
            {
                var items = Routes.ToList();
                if (items.Count == 0) return new List<IStation>();
                var stations = new List<IStation> { items[0].InStation };
                stations.AddRange(items.Select(x => x.OutStation));
                return stations;
            }
        }

        /// <summary>The route of a found search node, for agv (or the search's own vehicle).</summary>
        public Route(IViViItem vivi, IAgv agv)
        {
            Agv = vivi?.Parent?.Agv ?? agv;
            ViVi = vivi;
            CloneFrom = this;
            CurSLock = new SLock { Agv = Agv, LockPriority = SLock.NextPriority() };
            if (vivi?.Parent != null)
            {
                GenerateNumber = vivi.Parent.GenerateNumber;
                CalcRatioDistCount = vivi.Parent.CalcRatioDistCount;
                RemoveViVisCount = vivi.Parent.RemoveViVisCount;
                CostTime = vivi.Parent.CostTime;
            }
            foreach (var info in vivi?.PathInfos ?? new CommonStruct.PathInfo())
            {
                var item = new RouteItem
                {
                    Parent = this,
                    CloneFromParent = this,
                    Path = info.dir?.Path,
                    StartIdx = info.idx.Item1,
                    EndIdx = info.idx.Item2,
                    PathDir = info.dir,
                    Decision = info.decision,
                };
                item.CloneFrom = item;
                Routes.Add(item);
            }
            TargetStation = ToSta;
            UpdateDistance();
        }

        /// <summary>
        /// The uncompleted part of origin from the item entering station1 up to (not including)
        /// the item entering station2, or up to splitItem when station2 is null.
        /// </summary>
        public Route(IRoute origin, IStation station1, IStation station2, IRouteItem splitItem = null)
        {
            Agv = origin.Agv;
            TargetStation = origin.TargetStation;
            Task = origin.Task;
            ViVi = origin.ViVi;
            CloneFrom = origin;
            CurSLock = origin.CurSLock;
            VirtualAreaLockPriority = origin.VirtualAreaLockPriority == -1 ? AreaLockHelper.GetAreaLockIndex() : origin.VirtualAreaLockPriority;
            GeneratorTime = origin.GeneratorTime;
            GenerateNumber = origin.GenerateNumber;
            CalcRatioDistCount = origin.CalcRatioDistCount;
            RemoveViVisCount = origin.RemoveViVisCount;
            CostTime = origin.CostTime;
            bool found = false;
            foreach (var source in origin.Routes.ToList())
            {
                if (source == null) continue;
                if (!source.Completed && source.InStation == station1 && !source.EqualsWithCloneFrom(splitItem))
                    found = true;
                if (station2 != null)
                {
                    if (!source.Completed && source.InStation == station2 && origin.FromSta != origin.ToSta) break;
                }
                else if (splitItem != null && !source.Completed && source.InStation == splitItem.InStation && source.OutStation == splitItem.OutStation)
                    break;
                if (!found) continue;
                var item = new RouteItem
                {
                    ID = source.ID,
                    Parent = this,
                    CloneFromParent = origin,
                    CloneFrom = source,
                    Path = source.Path,
                    StartIdx = source.StartIdx,
                    EndIdx = source.EndIdx,
                    PathDir = source.PathDir,
                    Decision = source.Decision,
                };
                item.InitFrom(source);
                Routes.Add(item);
            }
            UpdateDistance();
        }

        void UpdateDistance()
        {
            Distance = Routes.Sum(x => x.Length);
            double used = 0;
            foreach (var item in Routes)
            {
                used += item.Length;
                item.RouteRatio = Distance == 0 ? 1 : used / Distance;
            }
        }

        public bool EqualsWithCloneFrom(IRoute other)
        {
            if (other == null) return false;
            return this == other || CloneFrom == other || other.CloneFrom == this || (CloneFrom != null && CloneFrom == other.CloneFrom);
        }

        /// <summary>
        /// Replaces what is left of this route by route, which starts at the station where the
        /// vehicle leaves it: items already driven up to there stay, route's items follow and
        /// become route's clones of them.
        /// </summary>
        public void ReplaceFrom(IRoute route, IRouteItem curRouteItem)
        {
            var inStation = route?.Routes?.FirstOrDefault()?.InStation;
            var kept = new List<IRouteItem>();
            var lastPass = Routes.Where(x => x.OutStation == inStation && (x.Completed || x.UseRatio >= x.EndRatio)).LastOrDefault();
            if (lastPass != null)
                kept.AddRange(Routes.Take(Routes.IndexOf(lastPass) + 1));
            var keptInfos = ViVi?.PathInfos?.Take(kept.Count).ToList() ?? new List<((int, int) idx, IPathDir dir, IDecision decision)>();
            Routes.Clear();
            Routes.AddRange(kept);
            route.CloneFrom = this;
            route.CurSLock = CurSLock;
            route.VirtualAreaLockPriority = VirtualAreaLockPriority;
            foreach (var source in route.Routes.ToList())
            {
                var item = new RouteItem
                {
                    Parent = this,
                    CloneFromParent = this,
                    Path = source.Path,
                    StartIdx = source.StartIdx,
                    EndIdx = source.EndIdx,
                    PathDir = source.PathDir,
                    Decision = source.Decision,
                };
                item.CloneFrom = item;
                source.ID = item.ID;
                source.CloneFrom = item;
                source.CloneFromParent = this;
                Routes.Add(item);
            }
            if (ViVi != null && route.ViVi != null)
            {
                ViVi.PathInfos = new CommonStruct.PathInfo();
                ViVi.PathInfos.AddRange(keptInfos);
                ViVi.PathInfos.AddRange(route.ViVi.PathInfos);
                ViVi.Routes = route.ViVi.Routes.ToList();
            }
            TargetStation = ToSta;
            UpdateDistance();
        }

        /// <summary>Share of the route driven once routeItem is driven to its UseRatio.</summary>
        public double GetRatio(IRouteItem routeItem)
        {
            if (Finished) return 1;
            double ratio = 0;
            foreach (var item in Routes)
            {
                if (item.EqualsWithCloneFrom(routeItem))
                {
                    ratio += Distance == 0 ? 0 : item.UseRatio * item.Length / Distance;
                    break;
                }
                ratio = item.RouteRatio;
            }
            return Math.Min(ratio, 1);
        }

        /// <summary>
        /// Weighted length of what is left (RouteRatios over the undriven items); double.MaxValue
        /// when an item is refused.
        /// </summary>
        public double GetRatioDist()
        {
            double sum = 0;
            foreach (var item in Routes)
            {
                if (item.Completed || item.UseRatio == item.EndRatio || item.Decision == null) continue;
                var ratio = RouteAPICollection.Instance.GetRouteAPI<RouteRatios>()?.RatioFunc(null, item.PathDir, item.Decision, ViVi, true);
                if (ratio == null) return double.MaxValue;
                var (added, movement, direction, swings) = ViViItem.GetRatios(item.Decision, Agv);
                sum += (ratio.Value + 1) * item.Length * movement * direction * swings + added;
            }
            return sum;
        }

        public IRouteItem GetCurrentRouteItem(IPath path, bool skipFinished = true)
            => path == null ? null : Routes.WhereFirstOrDefault(x => x.Path == path && (!skipFinished || !x.Completed));

        /// <summary>Finishes every item up to and including lastPrev, releasing what they held.</summary>
        public void FinishLastRouteItems(IRouteItem lastPrev)
        {
            if (lastPrev == null || !Routes.WhereAny(x => x.EqualsWithCloneFrom(lastPrev))) return;
            foreach (var item in Routes.ToList())
            {
                if (!item.Completed) Finish(item);
                else item.UseRatio = item.EndRatio;
                if (item.EqualsWithCloneFrom(lastPrev)) break;
            }
        }

        /// <summary>
        /// Finishes the items up to the first one (not yet done) ending at mark, and returns it;
        /// null when no item ends there.
        /// </summary>
        public IRouteItem FinishLastRouteItems(string mark)
        {
            var item = Routes.WhereFirstOrDefault(x => x?.OutStation?.Mark == mark && (!x.Completed || x.UseRatio != x.EndRatio))
                ?? Routes.WhereFirstOrDefault(x => x?.OutStation?.Mark == mark);
            FinishLastRouteItems(item);
            return item;
        }

        /// <summary>Finishes the items before the first one ending at mark.</summary>
        public void FinishLastRouteItems2(string mark)
        {
            foreach (var item in Routes.ToList())
            {
                if (item.OutStation?.Mark == mark) break;
                if (!item.Completed) Finish(item);
            }
        }

        void Finish(IRouteItem item)
        {
            RemoveRouteWith(item);
            RemoveResPoints(item);
            item.UseRatio = item.EndRatio;
            item.Completed = true;
        }

        public bool ContainsStation(IStation station) => Routes.WhereAny(x => x.InStation == station || x.OutStation == station);
        public bool ContainsPath(IPath path) => Routes.WhereAny(x => x.Path == path);

        /// <summary>The item leaving station when it is the start, else the first item ending there.</summary>
        public IRouteItem IndexOfStation(IStation station)
            => Routes.FirstOrDefault()?.InStation == station ? Routes.FirstOrDefault() : Routes.WhereFirstOrDefault(x => x.OutStation == station);

        public IRouteItem IndexOfPath(IPath path) => path == null ? null : Routes.WhereFirstOrDefault(x => x.Path == path);

        /// <summary>
        /// Gives up every reservation of the route: its paths' route withs, the stations' locks
        /// and item lists (the station the vehicle stands on stays locked), its area locks, and,
        /// with allRelease, its virtual area locks too.
        /// </summary>
        public void Release(bool allRelease = false)
        {
            var agv = Agv;
            foreach (var item in Routes.ToList())
            {
                item.Path?.RouteWiths.RouteWithRemove(item);
                if (item.Path != null)
                    item.Path.VirtualRouteWiths.RemoveRange(item.Path.VirtualRouteWiths.Where(x => x?.RouteItem?.EqualsWithCloneFrom(item) == true).ToList());
                foreach (var station in new[] { item.InStation, item.OutStation })
                {
                    var res = station?.ResPoint;
                    if (res == null) continue;
                    res.SLock_UnLockAll(agv);
                    if (res.LockAgv == agv && agv?.Location?.OnStation != station)
                        res.UnLock();
                    Model.Instance.AreaLockCollections.RemoveRange(Model.Instance.AreaLockCollections.Where(x => x != null && x.Agv == agv && !x.IsAgvBound && x.ResPoint == res).ToList());
                    if (allRelease)
                        Model.Instance.VirtualAreaLockCollections.RemoveRange(Model.Instance.VirtualAreaLockCollections.Where(x => x != null && x.Agv == agv && x.ResPoint == res).ToList());
                    res.RouteItemsRemove(item);
                    res.InRouteItemsRemove(item);
                    res.OutRouteItemsRemove(item);
                    res.AsTargetRouteItemsRemove(item);
                    foreach (var area in station.ControlAreas ?? new SmartArray<IControlArea>())
                        area?.AsTargetAgvs.Remove(agv);
                }
                item.ALC.Clear();
                if (allRelease) item.VALC.Clear();
            }
            if (allRelease)
                TargetStation?.AsTarget?.Remove(this);
        }

        public void Kill(bool deleteAll)
        {
            Release(deleteAll);
            Routes.Clear();
        }

        /// <summary>
        /// Gives up what item held once it is driven: its entry station's lock (unless a later
        /// item still uses it or the vehicle stands there), its area locks, its virtual route
        /// with; the last item's exit station stays locked for the vehicle that arrives.
        /// </summary>
        public void RemoveResPoints(IRouteItem item)
        {
            if (item == null) return;
            var agv = Agv;
            var inRes = item.InStation?.ResPoint;
            var outRes = item.OutStation?.ResPoint;
            if (inRes != null)
            {
                bool stillUsed = Routes.WhereAny(x => !x.EqualsWithCloneFrom(item) && !x.Completed && (x.InStation == item.InStation || x.OutStation == item.InStation));
                if (inRes.LockAgv == agv && !stillUsed && agv?.Location?.OnStation != item.InStation)
                    inRes.UnLock();
                inRes.SLock_UnLock(CurSLock);
                inRes.RouteItemsRemove(item);
                inRes.InRouteItemsRemove(item);
                inRes.AsTargetRouteItemsRemove(item);
            }
            Model.Instance.AreaLockCollections.RemoveRange(Model.Instance.AreaLockCollections.Where(x => x != null && x.Agv == agv && x.RouteItem?.EqualsWithCloneFrom(item) == true).ToList());
            Model.Instance.VirtualAreaLockCollections.RemoveRange(Model.Instance.VirtualAreaLockCollections.Where(x => x != null && x.Agv == agv && x.RouteItem?.EqualsWithCloneFrom(item) == true).ToList());
            item.Path?.VirtualRouteWiths.RemoveRange(item.Path.VirtualRouteWiths.Where(x => x?.RouteItem?.EqualsWithCloneFrom(item) == true).ToList());
            if (outRes != null)
            {
                if (item.EqualsWithCloneFrom(Routes.LastOrDefault()) && (outRes.LockAgv == agv || outRes.LockAgv == null))
                    outRes.Lock(agv, null);
                outRes.SLock_UnLock(CurSLock);
                outRes.RouteItemsRemove(item);
                outRes.OutRouteItemsRemove(item);
                outRes.AsTargetRouteItemsRemove(item);
            }
            lock (RouteHelper._lockControlArea)
            {
                foreach (var area in Model.Instance.ControlAreas.Where(x => x.Cache.IndexOf(agv) != -1).ToList())
                {
                    if (!Routes.WhereAny(x => !x.Completed && !x.EqualsWithCloneFrom(item) && x.OutStation?.ControlAreas?.Contains(area) == true))
                        area.Cache.Remove(agv);
                }
            }
        }

        public void RemoveRouteWith(IRouteItem item) => item?.Path?.RouteWiths.RouteWithRemove(item);

        public IEnumerator<IRouteItem> GetEnumerator() => Routes.ToList().GetEnumerator();

        public string ToJson()
        {
            var json = new JObject
            {
                ["Agv"] = Agv?.Name,
                ["TaskID"] = Task?.ID.ToString(),
                ["Distance"] = GeometryHelper.ToWorldSize(Distance),
                ["Radio"] = Radio,
                ["Routes"] = new JArray(Routes.Select(x => x.ToJsonObject())),
            };
            return json.ToString();
        }

        public override string ToString() => string.Join(" - ", Stations.Select(x => x?.Mark));
    }

    /// <summary>
    /// One path of a route, driven from InStation to OutStation. Progress (UseRatio, Completed,
    /// NeedSplit) set on a clone is passed on to the item it was cloned from.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RouteItem : IRouteItem
    {
        double useRatio, endRatio = 1;
        bool completed, needSplit;

        public Guid ID { get; set; } = Guid.NewGuid();
        [JsonProperty]
        public string IDStr { get => ID.ToString(); set => ID = Guid.TryParse(value, out var id) ? id : ID; }
        [JsonProperty]
        public string PathID { get => Path?.IDStr ?? pathID; set => pathID = value; }
        string pathID;
        public IPath Path { get; set; }
        [JsonProperty]
        public bool Assigned { get; set; }
        public IRoute Parent { get; set; }
        public IRoute CloneFromParent { get; set; }
        public IRouteItem CloneFrom { get; set; }
        public IPathDir PathDir { get; set; }
        public IDecision Decision { get; set; }
        [JsonProperty]
        public int StartIdx { get; set; }
        [JsonProperty]
        public int EndIdx { get; set; }
        public IStation InStation => PathDir?.InStation;
        public IStation OutStation => PathDir?.OutStation;
        [JsonProperty]
        public string InMark => InStation?.Mark;
        [JsonProperty]
        public string OutMark => OutStation?.Mark;
        public double InAngle => PathDir?.InAngle ?? 0;
        public double OutAngle => PathDir?.OutAngle ?? 0;
        public double Length => Path?.PathLength ?? 0;
        public double Distance => Path?.PathLength ?? double.NaN;
        [JsonProperty]
        public double RouteRatio { get; set; }
        [JsonProperty]
        public double PrevRatio { get; set; }
        public double? CanRunRatio { get; set; }
        public List<IAreaLockCollection> ALC { get; set; } = new List<IAreaLockCollection>();
        public List<IAreaLockCollection> VALC { get; set; } = new List<IAreaLockCollection>();

        [JsonProperty]
        public double EndRatio { get => endRatio; set => endRatio = Math.Min(value, 1); }

        [JsonProperty]
        public double UseRatio
        {
            get => useRatio;
            set
            {
                useRatio = Math.Min(value, endRatio);
                if (CloneFrom != null && CloneFrom != this)
                {
                    CloneFrom.UseRatio = useRatio;
                    if (CloneFromParent != null && CloneFromParent != Parent)
                        CloneFromParent.Radio = CloneFromParent.GetRatio(CloneFrom);
                }
            }
        }

        [JsonProperty]
        public bool Completed
        {
            get => completed;
            set
            {
                completed = value;
                if (CloneFrom != null && CloneFrom != this) CloneFrom.Completed = value;
            }
        }

        [JsonProperty]
        public bool NeedSplit
        {
            get => needSplit;
            set
            {
                needSplit = value;
                if (CloneFrom != null && CloneFrom != this) CloneFrom.NeedSplit = value;
            }
        }

        public double UseLength => UseRatio * Length;
        public double RestRatio => Math.Abs(UseRatio - (CanRunRatio ?? EndRatio));
        public double RestLength => RestRatio * Length;

        /// <summary>Takes over source's progress (a split clone starts where source stands).</summary>
        internal void InitFrom(IRouteItem source)
        {
            endRatio = source.CanRunRatio ?? source.EndRatio;
            useRatio = source.UseRatio;
            completed = source.Completed;
            needSplit = source.NeedSplit;
            CanRunRatio = source.CanRunRatio;
        }

        /// <summary>Same item, or both cut from the same item (they share the ID).</summary>
        public bool EqualsWithCloneFrom(IRouteItem other) => other != null && (this == other || ID == other.ID);

        public bool SamePathDir(IRouteItem other) => EqualsWithCloneFrom(other);

        /// <summary>Where the vehicle stands on the item at UseRatio, and its heading in degrees.</summary>
        public (Point, double) GetPosition()
        {
            if (Path == null || InStation == null) return (new Point(), 0);
            Path.GetPosAndTangent(InStation.Position, (float)UseRatio, out var position, out var radian);
            return (position, GeometryHelper.RadianToAngle(radian));
        }

        public JObject ToJsonObject()
        {
            var json = new JObject
            {
                ["IDStr"] = IDStr,
                ["PathID"] = PathID,
                ["PathType"] = Path?.TypeStr,
                ["InMark"] = InMark,
                ["OutMark"] = OutMark,
                ["Length"] = GeometryHelper.ToWorldSize(Length),
                ["UseRatio"] = UseRatio,
                ["Completed"] = Completed,
            };
            if (Decision?.Info?.CurPath != null)
                json["Decision"] = Decision.ToJsonObject();
            return json;
        }

        public override string ToString() => $"{InMark}-{OutMark} ({StartIdx}-{EndIdx}), UseRatio: {UseRatio}, EndRatio: {EndRatio}";
    }

    /// <summary>A route item registered on its path (IPath.RouteWiths).</summary>
    public class RouteWith : IRouteWith
    {
        public IRouteItem RouteItem { get; set; }
    }

    /// <summary>A route item reserved on its path by a route planned ahead (IPath.VirtualRouteWiths).</summary>
    public class VirtualRouteWith : IVirtualRouteWith
    {
        public IRouteItem RouteItem { get; set; }
    }

    /// <summary>A vehicle's soft lock on a station; the route that takes it first outranks later ones.</summary>
    public class SLock : ISLock
    {
        static long counter;
        /// <summary>Each call ranks below the previous one, so earlier routes outrank later ones.</summary>
        public static long NextPriority() => -System.Threading.Interlocked.Increment(ref counter);

        public long LockPriority { get; set; }
        public IAgv Agv { get; set; }
    }

    public static class RouteWithHelper
    {
        public static void RouteWithAdd(this SmartArray<IRouteWith> routeWiths, IRouteItem routeItem)
        {
            if (routeWiths == null || routeItem == null) return;
            routeWiths.Add(new RouteWith { RouteItem = routeItem });
        }

        /// <summary>Removes every entry for routeItem or an item cut from the same one.</summary>
        public static void RouteWithRemove(this SmartArray<IRouteWith> routeWiths, IRouteItem routeItem)
        {
            if (routeWiths == null || routeItem == null) return;
            routeWiths.RemoveRange(routeWiths.WhereToList(x => x?.RouteItem?.EqualsWithCloneFrom(routeItem) == true));
        }
    }
}
