/*
 * Provides route-planning extension helpers. They check whether another AGV in a set is idle or
 * has no route, and build a new Route by splitting an existing one between two stations. They also
 * gather the AGVs that occupy a path, using their reported locations in Global.Instance.Agvs.
 * Combime merges area-lock collections that belong to one AGV and route item, registering the
 * result once on that item's ALC or VALC list. The last helper lists a station's neighbour
 * stations.
 */
using System.Collections.Generic;
using System.Linq;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        /// <summary>
        /// 检查是否有其他空闲或者无线路的 AGV
        /// </summary>
        /// <returns>true 有其他空闲或者无线路的 AGV</returns>
        public static bool HaveOtherAgvNotMoving(this SmartArray<IAgv> _agvOns, IAgv agv)
        {
            // A null or empty set, or a null agv, yields false rather than throwing.
            if (_agvOns == null || _agvOns.Count == 0)
                return false;

            if (agv == null)
                return false;

            // 获取空闲或者无线路的 AGV
            var agvs = _agvOns.Where(x => x != agv && x != null && (x.Idle || x.CurRoute == null));
            // One matching AGV other than agv itself is enough for true.
            if (agvs.Count() < 1)
                return false;

            return true;
        }

        #region 线路分段分段细化

        /// <summary>
        /// 根据起始站分割线路
        /// </summary>
        /// <param name="route"></param>
        /// <param name="startStation"></param>
        /// <param name="splitStation"></param>
        /// <returns></returns>
        public static IRoute Split(this IRoute route, IStation startStation, IStation splitStation)
        {
            // Both overloads only construct a Route from their arguments; this one passes null for
            // the split route item.
            var routeRi = new Navigation.Route(route, startStation, splitStation, null);
            return routeRi;
        }

        /// <summary>
        /// 根据起始站分割线路
        /// </summary>
        /// <param name="route"></param>
        /// <param name="startStation"></param>
        /// <param name="splitStation"></param>
        /// <param name="splitRouteItem"></param>
        /// <returns></returns>
        public static IRoute Split(this IRoute route, IStation startStation, IStation splitStation, IRouteItem splitRouteItem)
        {
            var routeRi = new Navigation.Route(route, startStation, splitStation, splitRouteItem);
            return routeRi;
        }


        #endregion

        #region 获取占用路段的 AGV

        /// <summary>
        /// 获取路段占用的agv
        /// </summary>
        /// <param name="path"></param>
        /// <param name="skipAgv"></param>
        /// <returns></returns>
        public static List<IAgv> GetAgvOn(this IPath path, IAgv skipAgv = null)
        {
            if (path == null)
                return new List<IAgv>();

            List<IAgv> agvs = new List<IAgv>();
            // Every branch of the callback returns false; matches are gathered into agvs through
            // the closure, not through the return value.
            Global.Instance.Agvs.Foreach((agv) =>
            {
                // 跳过 agv
                if (skipAgv != null && skipAgv == agv)
                    return false;

                // Unknown or derailed locations cannot be tied to any path, so such AGVs are never
                // counted.
                if (agv.Location.LocationType == LocationInfo.LocationTypeEnum.Unknown || agv.Location.LocationType == LocationInfo.LocationTypeEnum.Derail)
                {
                    return false;
                }
                else if (agv.Location.LocationType == LocationInfo.LocationTypeEnum.OnPath)
                {
                    // 在路段上
                    if (agv.Location.OnPath == path)
                        agvs.Add(agv);
                }
                else if (agv.Location.LocationType == LocationInfo.LocationTypeEnum.OnMarkPoint)
                {
                    // 目前仍存在一种情况， agv未上报位置，但在目标点停
                    var sta = agv?.Location?.OnMarkPoint?.RelationSta;
                    // An AGV on a mark point counts when the point's related station lists this
                    // path in its PathInfos; a point without a related station is skipped.
                    if (sta == null)
                        return false;
                    if (sta.PathInfos.Where(x => x.Path == path).Any())
                        agvs.Add(agv);
                }

                return false;
            }
            );

            return agvs;
        }

        #endregion

        #region 合并区域

        public static IAreaLockCollection Combime(this IList<IAreaLockCollection> collections, bool isALC = true)
        {
            if (collections == null || collections?.Count == 0)
                return null;

            var first = collections.FirstOrDefault();
            // Every collection must share the first one's Agv and RouteItem. A single mismatch
            // returns null instead of a partial merge.
            if (collections.Where(x => x.Agv != first.Agv || x.RouteItem != first.RouteItem).Any())
                return null;

            // Areas are unioned into a HashSet, so an area present in several collections appears
            // once, and Bound is computed from that union.
            var areaLocks = collections.SelectMany(x => x.Areas).ToHashSet();
            AreaLockCollection alc = new AreaLockCollection(areaLocks, first.Agv)
            {
                Agv = first.Agv,
                RouteItem = first.RouteItem,
                Areas = areaLocks,
                Bound = AreaList.GetBound2(areaLocks),
                ResPoint = first.ResPoint,
                Network = first.RouteItem?.Path?.Model.Network
            };

            // With no route item there is no list to register into, so the merged collection is
            // returned unstored.
            if (first.RouteItem == null)
                return alc;

            if (isALC)
            {
                // The merge is added to ALC only if no entry already has the same agv, a route
                // item equal by EqualsWithCloneFrom, the same ResPoint and network. Otherwise the
                // new object is still returned but not stored.
                var t = first.RouteItem.ALC.Where(x => x.Agv == first.Agv && x.RouteItem.EqualsWithCloneFrom(first.RouteItem) && x.ResPoint == first.ResPoint && x.Network == first.RouteItem?.Path?.Model.Network).FirstOrDefault();
                if (t == null)
                    first.RouteItem.ALC.Add(alc);
            }
            else
            {
                // Same duplicate check, applied to VALC when isALC is false.
                var t = first.RouteItem.VALC.Where(x => x.Agv == first.Agv && x.RouteItem.EqualsWithCloneFrom(first.RouteItem) && x.ResPoint == first.ResPoint && x.Network == first.RouteItem?.Path?.Model.Network).FirstOrDefault();
                if (t == null)
                    first.RouteItem.VALC.Add(alc);
            }

            return alc;
        }

        #endregion

        public static List<IStation> GetRelationWithoutMe(this IStation me)
        {
            // Takes both the in and out station of every path info, so a station reached by two
            // paths appears twice.
            List<IStation> stations = me.PathInfos.SelectMany((x) => new List<IStation> { x.InStation, x.OutStation }).ToList();
            // Removes every occurrence of me, leaving only the other ends.
            var tt = stations.Where(x => x != me).ToList();
            return tt;
        }
    }
}
