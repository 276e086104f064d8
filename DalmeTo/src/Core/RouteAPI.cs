using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
    /// <summary>A named hook of the route search; Active ones are used.</summary>
    public class RouteAPI
    {
        public string Name { get; set; }
        public bool Active { get; set; } = true;
    }

    /// <summary>
    /// The weight of driving a path under a decision (ViViItem.Calc, Route.GetRatioDist): null
    /// refuses the segment, a number is added to its cost. notCache skips the search's caches.
    /// </summary>
    public class RouteRatios : RouteAPI
    {
        public Func<IRunTimeInfoCollection, IPathDir, IDecision, IViViItem, bool, double?> RatioFunc { get; set; }
    }

    public class RouteAPICollection
    {
        public static RouteAPICollection Instance { get; private set; } = new RouteAPICollection();

        /// <summary>Replaces Instance with a new one without hooks (after a map is dropped).</summary>
        public static void Rebuild() => Instance = new RouteAPICollection();

        public List<RouteAPI> RouteAPIs { get; set; } = new List<RouteAPI>();

        /// <summary>The first active hook of type T, or null.</summary>
        public T GetRouteAPI<T>() where T : RouteAPI => RouteAPIs.OfType<T>().FirstOrDefault(x => x.Active);

        /// <summary>
        /// Registers the default weight (again: earlier hooks are dropped first). With
        /// HighestEfficiency (and not ForceUseShortest) it adds the vehicle's learnt weight of the
        /// path, the path's own PathAdditionRatio, a weight for each other vehicle driving the path
        /// the other way (DiffDirectionRouteRatio, or 1) or the same way (SameDirectionRouteRatio,
        /// when EnableSameDirectionRatio), and, with collision areas on, the vehicle's
        /// CollisionRatio (or 1) when its footprint at the exit station meets another vehicle's.
        /// A path forbidden to the vehicle is refused.
        /// </summary>
        public void Init()
        {
            RouteAPIs.Clear();
            RouteAPIs.Add(new RouteRatios { Name = "默认", RatioFunc = DefaultRatio });
        }

        static double? DefaultRatio(IRunTimeInfoCollection runtimes, IPathDir pathDir, IDecision decision, IViViItem vivi, bool notCache)
        {
            var agv = vivi?.Parent?.Agv ?? decision?.Info?.Dev as IAgv ?? runtimes?.Take<IAgv>();
            if (pathDir?.Path == null || agv == null) return null;
            var path = pathDir.Path;
            if (path.ForbiddenAgvs.IndexOf(agv) != -1) return null;
            var cache = notCache ? null : vivi?.Parent?.Cache?.RatiosCache;
            var cached = cache?.GetRecord(agv, pathDir, decision?.Info?.CurAgvAngle, decision?.WorkAngle, decision?.RotateAngle, decision?.NeedRotate ?? false, decision?.Info?.CurPalletAngle, decision?.PalletRotateRadian ?? 0);
            if (cached != null) return cached;
            double result = path.PathAdditionRatio;
            if (agv.GoToRule == GoToRule.HighestEfficiency && !agv.ForceUseShortest)
            {
                result += agv.TempletePathRatioCache?.GetRatio(pathDir)?.CurRatio ?? 0;
                foreach (var with in path.RouteWiths.Where(x => x?.RouteItem?.Parent?.Agv != null && x.RouteItem.Parent.Agv != agv && !x.RouteItem.Completed))
                {
                    if (with.RouteItem.InStation == pathDir.OutStation)
                        result += agv.DiffDirectionRouteRatio > 0 ? agv.DiffDirectionRouteRatio : 1;
                    else if (Model.Instance.EnableSameDirectionRatio)
                        result += agv.SameDirectionRouteRatio;
                }
                if (Model.Instance.EnableCollisionArea && !Model.Instance.CollisionOnlyByPlan && decision != null)
                {
                    var areas = new HashSet<(int, int)>();
                    GeometryHelper.RectGetAreas(areas, pathDir.OutStation.Position, GeometryHelper.ToPixelSize(agv.Width), GeometryHelper.ToPixelSize(agv.Length),
                        GeometryHelper.AngleToRadian(decision.TargetAgvAngle), 0, agv.SensorOffsetH, agv.SensorOffsetV);
                    var bound = AreaList.GetBound2(areas);
                    if (Model.Instance.AreaLockCollections.WhereAny(x => x != null && x.IsAgvBound && x.Agv != agv && x.Bound.IntersectsWith(bound) && x.Areas.Overlaps(areas)))
                        result += agv.CollisionRatio > 0 ? agv.CollisionRatio : 1;
                }
            }
            cache?.Add(agv, pathDir, decision?.Info?.CurAgvAngle, decision?.WorkAngle, decision?.RotateAngle, decision?.NeedRotate ?? false, decision?.Info?.CurPalletAngle, decision?.PalletRotateRadian ?? 0, result);
            return result;
        }
    }

    public static class RouteAPIHelper
    {
        /// <summary>
        /// True when a cell of areas is in areasCache, the sorted packed cells of an area lock
        /// (cell x in the high 32 bits, y unsigned in the low 32, as AreaLockCollection packs them).
        /// </summary>
        public static bool Intersect(HashSet<(int, int)> areas, List<long> areasCache)
        {
            if (areas == null || areasCache == null || areasCache.Count == 0) return false;
            foreach (var (x, y) in areas)
                if (areasCache.BinarySearch(((long)x << 32) | (uint)y) >= 0) return true;
            return false;
        }
    }
}
