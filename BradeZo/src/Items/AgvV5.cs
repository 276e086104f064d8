/*
 * Chooses a navigation result for this vehicle toward a target mark point. GetViVi first resolves
 * the target. It may then precompute a route onward to NextTargetPrepare. Finally it routes either
 * from the mark point the vehicle stands on or, when the vehicle is on a path, from both end
 * stations of that path. Each call to ViVi.Route gets a RunTimeInfoCollection that carries the
 * vehicle, the start and target indices and the stations the route must pass. The method reads and
 * updates shared vehicle state such as PrepareRoute, BypassStation, MustCrossStations,
 * TargetMarkPrev and LastRouteTime.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items;

public partial class Agv : Item
{
    /// <summary>
    /// Returns null when no target resolves, when no acceptable route is found, or when any
    /// exception is thrown.
    /// </summary>
    async Task<IViViItem> GetViVi(ITaskEntity taskFrom, IMarkPoint target)
    {
        try
        {
            RefreshView(true);
            IViViItem route = null;
            IMarkPoint? dst = null;
            // An explicit target wins. Otherwise the task's target mark is looked up, and the
            // cached route's target station is the fallback when that lookup gives nothing.
            if (target == null)
            {
                if (taskFrom != null && taskFrom.TargetMark != "")
                    dst = Model.API.GetStation(taskFrom.TargetMark)?.MarkPoint;
                if (dst == null)
                {
                    if (CacheRoute?.TargetStation != null)
                        dst = CacheRoute?.TargetStation?.MarkPoint;
                }
            }
            else
                dst = target;
            if (dst == null)
                return null;
            // ForceUseShortest is true only for the first routing toward a new target. For
            // example, targets A, A, B give true, false, true.
            if (FirstNavigationUseShortest)
            {
                if (dst?.MarkPointValueMirror != TargetMarkPrev)
                    ForceUseShortest = true;
                else
                    ForceUseShortest = false;
                TargetMarkPrev = dst?.MarkPointValueMirror;
            }
            else
                ForceUseShortest = false;
            // Routes from the target onward to NextTargetPrepare. A non-empty result replaces
            // NextTargetRoutePrepare, after the old route's virtual entries are removed from each
            // of its paths so they don't pile up.
            if (NextTargetPrepare != null)
            {
                RunTimeInfoCollection rt = new();
                rt.Add<BradeZo.Model.Interface.IAgv>(this);
                rt.Add("起始点", dst.GetCurrentIndex());
                rt.Add("目标点", NextTargetPrepare.MarkPoint.GetCurrentIndex());
                var viVi = await ViVi.Route(rt, MapAnalysisInfo.Instance, dst.GetCurrentIndex(), NextTargetPrepare.MarkPoint.GetCurrentIndex(), NavigateMaxDepth);
                // LastRouteTime is stamped whenever ViVi.Route returns a result, even one with no
                // path steps.
                if (viVi != null)
                    LastRouteTime = DateTime.Now;
                if (viVi != null && viVi.PathInfos != null &&
                    viVi.PathInfos.Count > 0)
                {
                    if (NextTargetRoutePrepare != null)
                        NextTargetRoutePrepare.Routes.Foreach(routeItem =>
                        {
                            var v = routeItem.Path.VirtualRouteWiths
                                .Where(x => x?.RouteItem?.EqualsWithCloneFrom(routeItem) == true).FirstOrDefault();
                            routeItem.Path.VirtualRouteWiths.Remove(v);
                            if (Global.Instance.ShowRouteWithTag)
                                routeItem?.Path?.SafeInvalidate();
                        });
                    NextTargetRoutePrepare = new Route(viVi, this);
                }
            }

            // src can be null when only the cached route is non-empty. In that case only the
            // PrepareRoute reuse check runs, and the method falls through to null.
            if (Location.LocationType == LocationInfo.LocationTypeEnum.OnMarkPoint || (CacheRoute?.Empty == false))
            {
                var src = Location.OnMarkPoint;
                bool couldUsePreRouteResult = false;
                if (PrepareRoute != null)
                {
                    // The prepared route is reused when its first and last stations are the
                    // stations of src and dst.
                    if (PrepareRoute?.Stations.FirstOrDefault() == src?.RelationSta && PrepareRoute?.Stations.LastOrDefault() == dst?.RelationSta)
                        couldUsePreRouteResult = true;
                }
                if (couldUsePreRouteResult)
                {
                    return PrepareRoute?.ViVi;
                }
                if (src != null && dst != null)
                {
                    SrcMarkId = src.MarkPointValueMirror;
                    DstMarkId = dst.MarkPointValueMirror;
                    RunTimeInfoCollection rt = new();
                    rt.Add<BradeZo.Model.Interface.IAgv>(this);
                    rt.Add("起始点", src.GetCurrentIndex());
                    rt.Add("目标点", dst.GetCurrentIndex());
                    var bypassStr = new List<string>();
                    // The bypass station is used for one routing only, because Used is set here
                    // and later calls skip it.
                    if (BypassStation != null &&
                        BypassStation.Used == false)
                    {
                        bypassStr.Add(BypassStation.Mark);
                        BypassStation.Used = true;
                        BypassStation.CreateTime = DateTime.Now;
                    }

                    if (MustCrossStations?.Count > 0)
                        bypassStr.AddRange(MustCrossStations);
                    // Duplicates are removed from the list handed to routing and from
                    // MustCrossStations itself.
                    bypassStr = bypassStr.Distinct().ToList();
                    rt.Add("必须经过某些站点RT", bypassStr);
                    MustCrossStations = MustCrossStations?.Distinct().ToList();
                    route = await ViVi.Route(rt, MapAnalysisInfo.Instance, src.GetCurrentIndex(), dst.GetCurrentIndex(), NavigateMaxDepth);
                    if (route != null)
                        LastRouteTime = DateTime.Now;
                    if (route == null)
                        BypassStation = null;
                    // The bypass station is dropped when routing failed or the route never enters
                    // it. If PathInfos is null, the comparison gives null rather than false, so
                    // the station is kept.
                    if (BypassStation != null)
                    {
                        if (route?.PathInfos?.Where(x => x.Item2?.InStation is IStation station && station == BypassStation.Station).Any() == false)
                            BypassStation = null;
                    }

                    // This is the out station of the last path step. An empty PathInfos gives a
                    // default tuple and so null.
                    var branth = route?.PathInfos?.LastOrDefault().Item2?.OutStation?.MarkPointValueMirror;
                    // A route that ends at a station other than the first task's first end point
                    // is discarded, unless that task's info is the literal excluded here.
                    if (branth != null &&
                        branth != Tasks?.FirstOrDefault()?.FirstEndPoint &&
                        Tasks?.FirstOrDefault()?.FirstEndPoint != null &&
                        Tasks?.FirstOrDefault()?.TaskInfo?.ToString() != "推挤任务")
                        route = null;
                    if (route != null &&
                        route?.PathInfos != null &&
                        route?.PathInfos.Count > 0)
                        return route;
                }
            }
            else if (Location.LocationType == LocationInfo.LocationTypeEnum.OnPath)
            {
                var stations = Location.OnPath?.StationInfos.Select(x => x.StationModel).ToList();
                var routes = new List<(Station, IViViItem)>();
                // Only a path with exactly two stations is handled. A null station list throws and
                // ends in the catch.
                if (stations.Count == 2)
                {
                    foreach (var x in stations)
                    {
                        var src = x.MarkPoint;
                        RunTimeInfoCollection rt = new();
                        rt.Add<BradeZo.Model.Interface.IAgv>(this);
                        rt.Add("起始点", src.GetCurrentIndex());
                        rt.Add("目标点", dst.GetCurrentIndex());
                        var other = stations.Where(s => s != x).FirstOrDefault();
                        // Routing from one end must pass the other end, so each candidate runs
                        // through the current path.
                        var bypassStr = new List<string>() { other.MarkPointValueMirror };
                        // Used is set during the first end's routing, so only one of the two
                        // routings carries the bypass station.
                        if (BypassStation != null &&
                        BypassStation.Used == false)
                        {
                            bypassStr.Add(BypassStation.Mark);
                            BypassStation.Used = true;
                            BypassStation.CreateTime = DateTime.Now;
                        }

                        if (MustCrossStations?.Count > 0)
                            bypassStr.AddRange(MustCrossStations);
                        bypassStr = bypassStr.Distinct().ToList();
                        rt.Add("必须经过某些站点RT", bypassStr);
                        SrcMarkId = src.MarkPointValueMirror;
                        DstMarkId = dst.MarkPointValueMirror;
                        route = await ViVi.Route(rt, MapAnalysisInfo.Instance, src.GetCurrentIndex(), dst.GetCurrentIndex(), NavigateMaxDepth);
                        if (route != null)
                            LastRouteTime = DateTime.Now;
                        if (route != null && route.PathInfos != null &&
                        route.PathInfos.Count > 0)
                            routes.Add((x, route));
                    }
                    // Among the candidates whose steps include the current path, the one with the
                    // shortest Distance wins.
                    var result = (from x in routes where x.Item2.PathInfos.Any(x => x.Item2.Path == Location.OnPath) select x).ToList();
                    if (result?.Count > 0)
                    {
                        var newviVi = (from x in result
                                     orderby x.Item2.Distance
                                     select x).FirstOrDefault();
                        return newviVi.Item2;
                    }
                }
            }
            return null;
        }
        catch (Exception)
        {
            // Any exception, including one from routing, gives null.
            return null;
        }
    }
}
