/*
 * Turns one route step of an AGV into the set of grid cells it may cover, then checks those cells
 * against existing area locks or registers them. GetLockAreas stamps the rotation footprints,
 * pallet turns in 30-degree slices, and the body and cargo sampled along the path. It also adds
 * the parking rectangle and returns the cells' bounds. AreaCollision can add ExtensionPBS
 * rectangles from CalcExtensionPBSAL. It then filters every collection in
 * Model.Instance.AreaLockCollections by network, lock kind and overlap. VirtualAreaCollisionLock
 * stores a step's cells as a virtual lock, reusing NavigateCache where allowed, and Combime merges
 * collections that share one AGV and route item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalmeTo
{
    public static class AreaLockHelper
    {
        /// <summary>
        /// Shared counter, read and advanced only under lockAreaLockFactory in GetAreaLockIndex.
        /// </summary>
        static int AreaLockIndex { get; set; }

        /// <summary>
        /// The rectangle test is a cheap reject before the set intersection, and both must hit; a
        /// lock whose bound misses is never compared cell by cell.
        /// </summary>
        public static bool AreaCollision(this IAreaLockCollection other, Rect bound, HashSet<(int, int)> areas) {
            return (other.Bound.IntersectsWith(bound) && other.Areas.Intersect(areas).Any());
        }
        public static readonly object lockAreaLockFactory = new object();
        public static int GetAreaLockIndex()
        {
            // The lock keeps the increment and the read together, so concurrent callers get
            // distinct values; the first call returns 1.
            lock (lockAreaLockFactory)
            {
                AreaLockIndex++;
                return AreaLockIndex;
            }
        }
        /// <summary>
        /// AreaHashCode
        /// </summary>
        public static HashSet<int> AreaHashCode(HashSet<(int, int)> areas)
        {
            // Each cell is folded into a HashCode of its two coordinates. Distinct cells can share
            // a code, so the result may hold fewer entries than the input.
            return areas.Select(x =>
            {
                var hashcode = new HashCode();
                hashcode.Add(x.Item1);
                hashcode.Add(x.Item2);
                return hashcode.ToHashCode();
            }).ToHashSet();
        }
        /// <summary>
        /// 合并ALC
        /// </summary>
        public static AreaLockCollection Combime(this IList<IAreaLockCollection> collections, bool isALC = true)
        {
            // Returns null for a null or empty list. It also returns null below when members
            // disagree on AGV or route item, since the merged lock carries only the first member's
            // owner.
            if (collections == null || collections?.Count == 0)
                return null;
            var first = collections.FirstOrDefault();
            if (collections.Where(x => x.Agv != first.Agv || x.RouteItem != first.RouteItem).Any())
                return null;
            // Cells are unioned, so a cell present in several members appears once.
            var areas = collections.SelectMany(x => x.Areas).ToHashSet();
            var res = new AreaLockCollection(areas, first.Agv) { Agv = first.Agv, RouteItem = first.RouteItem, Areas = areas, Bound = AreaList.GetBound2(areas), ResPoint = first.ResPoint, Network = first.RouteItem?.Path?.Network };

            // isALC chooses between the route item's ALC and VALC lists. The merged lock is added
            // only if no entry with the same AGV, an equivalent route item, the same resource
            // point and the same network is already there, but it is returned either way.
            if (isALC)
            {
                var exist = first.RouteItem.ALC.Where(x => x.Agv == first.Agv && x.RouteItem.EqualsWithCloneFrom(first.RouteItem) && x.ResPoint == first.ResPoint && x.Network == first.RouteItem?.Path?.Network).FirstOrDefault();
                if (exist == null)
                    first.RouteItem.ALC.Add(res);
            }
            else
            {
                var exist = first.RouteItem.VALC.Where(x => x.Agv == first.Agv && x.RouteItem.EqualsWithCloneFrom(first.RouteItem) && x.ResPoint == first.ResPoint && x.Network == first.RouteItem?.Path?.Network).FirstOrDefault();
                if (exist == null)
                    first.RouteItem.VALC.Add(res);
            }

            return res;
        }
        /// <summary>
        /// Adds to areas, in place, every cell the AGV may occupy on routeItem at the given
        /// station. It returns the cell bounds of the whole set as (left, right, top, bottom); a
        /// null routeItem adds nothing and gives all zeros.
        /// </summary>
        public static (int, int, int, int) GetLockAreas(HashSet<(int, int)> areas, IRoute route, IRouteItem routeItem, IStation station)
        {
            if (routeItem == null)
                return (0, 0, 0, 0);
            var routePath = routeItem.Path;
            var agv = route.Agv;
            var w = agv.Width.ToPixelSize();
            var l = agv.Length.ToPixelSize();
            // The sampling step along the path defaults to the shorter AGV side in pixels; for
            // example, width 40 and length 60 give a step of 40.
            var min = w < l ? w : l;
            // For Bezier, arc and line paths, a non-zero |AreaLockCalcDist| replaces the step,
            // unless the setting is exactly -1 or converts to zero pixels.
            if ((routePath is IBezierPath) || (routePath is IArcPath) || (routePath is ILinePath))
            {
                //贝塞尔Path、圆弧Path和线性Path
                //只有AreaLockCalcDist为-1才不使用，其他的情况都按正确的走
                if (agv.AreaLockCalcDist != -1 && Math.Abs(agv.AreaLockCalcDist).ToPixelSize() > 0)
                    min = Math.Abs(agv.AreaLockCalcDist).ToPixelSize();
            }
            // The in-station pass covers the rotations and the drive along the path, and the
            // out-station pass below adds only the parking footprint. If station equals both ends,
            // both passes run.
            if (station == routeItem.InStation)
            {
                //InStation时先计算旋转的区域
                bool isRotateWith = false;
                if (routeItem.Decision != null && routeItem.Decision.NeedRotate)
                {
                    GeometryHelper.RectRotateGetAreas(areas, agv, routeItem.Decision.Info.CurPalletAngle.AngleToRadian(), routeItem.Decision.RotateWith, station.Position, w, l, (routeItem.Decision.Info.CurAgvAngle - routeItem.Decision.RotateAngle).AngleToRadian(), routeItem.Decision.Relation, routeItem.Decision.RotateAngle.AngleToRadian(), 0, agv.SensorOffsetH, agv.SensorOffsetV);
                    isRotateWith = routeItem.Decision.RotateWith;
                }
                // The next step's rotation at its own in-station is stamped too, so the returned
                // set also covers that planned turn.
                var nextRouteItem = RouteHelper.Next(routeItem, false, null);
                if (nextRouteItem != null)
                {
                    //再计算下一个节点的旋转区域
                    if (nextRouteItem.Decision != null && nextRouteItem.Decision.NeedRotate)
                    {
                        GeometryHelper.RectRotateGetAreas(areas, agv, nextRouteItem.Decision.Info.CurPalletAngle.AngleToRadian(), nextRouteItem.Decision.RotateWith, nextRouteItem.InStation.Position, w, l, (nextRouteItem.Decision.Info.CurAgvAngle - nextRouteItem.Decision.RotateAngle).AngleToRadian(), nextRouteItem.Decision.Relation, nextRouteItem.Decision.RotateAngle.AngleToRadian(), 0, agv.SensorOffsetH, agv.SensorOffsetV);
                    }
                }
                if (routePath != null)
                {
                    if (routePath.IsVirtual == false)
                    {
                        // Skipped when the in-station rotation was stamped with RotateWith set.
                        if (routeItem?.Decision?.PalletRotateMovement != null && !isRotateWith)
                        {
                            // Pallet turns of 30 degrees or less after normalization get no cargo
                            // stamps here. Example for +100 degrees: the step is 30, and stamps
                            // fall at the start angle, +30 and +60. Then 10 degrees remain, 10 -
                            // 30 < 0, and the loop stops.
                            if (Math.Abs(DecisionHelper.RadianStd2(routeItem.Decision.PalletRotateRadian).RadianToAngle()) > 30)
                            {
                                //30度生成一次货物区域锁
                                var step = routeItem.Decision.PalletRotateRadian > 0 ? GeometryHelper.AngleToRadian(30) : -GeometryHelper.AngleToRadian(30);
                                var pos = Math.Abs(routeItem.Decision.PalletRotateRadian);
                                var angle = routeItem.Decision.Info.CurPalletAngle.AngleToRadian();
                                while (pos > 0)
                                {
                                    if (pos - step < 0)
                                        break;
                                    GeometryHelper.CargoAreasLockArea(areas, agv, angle, routeItem.InStation.Position);
                                    pos -= Math.Abs(step);
                                    angle += step;
                                }
                            }
                        }
                        if (routeItem.Decision?.LastPalletRotateMovement != null)
                        {
                            if (Math.Abs(DecisionHelper.RadianStd2(routeItem.Decision.LastPalletRotateRadian).RadianToAngle()) > 30)
                            {
                                var step = routeItem.Decision.LastPalletRotateRadian > 0 ? GeometryHelper.AngleToRadian(30) : -GeometryHelper.AngleToRadian(30);
                                var pos = Math.Abs(routeItem.Decision.LastPalletRotateRadian);
                                // The turn done at the out-station is stepped from
                                // TargetPalletAngle. The extra stamp after the loop covers the
                                // final pallet angle, which the 30-degree slices can miss.
                                var angle = routeItem.Decision.TargetPalletAngle.AngleToRadian();
                                while (pos > 0)
                                {
                                    if (pos - step < 0)
                                        break;
                                    GeometryHelper.CargoAreasLockArea(areas, agv, angle, routeItem.OutStation.Position);
                                    pos -= Math.Abs(step);
                                    angle += step;
                                }
                                GeometryHelper.CargoAreasLockArea(areas, agv, routeItem.Decision.TargetPalletAngle.AngleToRadian() + routeItem.Decision.LastPalletRotateRadian, routeItem.OutStation.Position);
                            }
                        }
                        // angle1 is the pallet angle in degrees after the in-station turn, and it
                        // is the base for every cargo stamp along the path.
                        var angle1 = routeItem.Decision.Info.CurPalletAngle + routeItem.Decision.PalletRotateRadian.RadianToAngle();
                        double? angle2 = null;
                        int index = 0;
                        // Samples at 0, min, 2·min and so on while below PathLength. For example,
                        // length 100 with min 40 samples 0, 40 and 80, and the end at 100 is
                        // stamped after the loop.
                        for (double pos = 0; pos < routePath.PathLength; pos += min)
                        {
                            routePath.GetPosAndTangent(routeItem.InStation.Position, pos, out var pos2, out var radian2);
                            // The body rectangle is stamped at the sample's tangent plus WorkAngle
                            // and shifted by the sensor offsets.
                            GeometryHelper.RectGetAreas(areas, pos2, w, l, radian2, GeometryHelper.AngleToRadian(routeItem.Decision.WorkAngle.Value), agv.SensorOffsetH, agv.SensorOffsetV);
                            // angle2 keeps the first sample's tangent, so each cargo stamp is
                            // turned by how far the path has turned since the start. A Left
                            // relation makes that turn negative.
                            if (angle2 == null)
                                angle2 = radian2;
                            var (relation, turnAngle) = GeometryHelper.StdDiff2Angle(angle2.Value.RadianToAngle(), radian2.RadianToAngle());
                            double signedTurnAngle = (relation == GeometryHelper.AngleRelation.Left) ? -turnAngle : turnAngle;
                            GeometryHelper.CargoAreasLockArea(areas, agv, angle1.AngleToRadian() + signedTurnAngle.AngleToRadian(), pos2);
                            index++;
                        }
                        // The end point is stamped separately because the loop stops before
                        // PathLength. It uses angle2, which the loop's first sample set.
                        routePath.GetPosAndTangent(routeItem.InStation.Position, routePath.PathLength, out var pos3, out var radian3);
                        GeometryHelper.RectGetAreas(areas, pos3, w, l, radian3, GeometryHelper.AngleToRadian(routeItem.Decision.WorkAngle.Value), agv.SensorOffsetH, agv.SensorOffsetV);
                        var (endRelation, endTurnAngle) = GeometryHelper.StdDiff2Angle(angle2.Value.RadianToAngle(), radian3.RadianToAngle());
                        double endSignedTurnAngle = (endRelation == GeometryHelper.AngleRelation.Left) ? -endTurnAngle : endTurnAngle;
                        GeometryHelper.CargoAreasLockArea(areas, agv, angle1.AngleToRadian() + endSignedTurnAngle.AngleToRadian(), pos3);
                    }
                }
            }
            // The parking footprint is stamped at the target heading with a zero work angle.
            if (station == routeItem.OutStation)
            {
                //OutStation计算停车区
                GeometryHelper.RectGetAreas(areas, station.Position, w, l, GeometryHelper.AngleToRadian(routeItem.Decision.TargetAgvAngle), 0, agv.SensorOffsetH, agv.SensorOffsetV);
                
            }
            var bound = AreaList.GetBound2(areas);
            // Bounds are truncated to int.
            return ((int)bound.X, (int)(bound.X + bound.Width), (int)bound.Y, (int)(bound.Y + bound.Height));
        }

        /// <summary>
        /// Appends to extensionAL two rectangles of the ExtensionPBS size chosen by type (0 front,
        /// 1 back, 2 right, 3 left). One is placed ahead of the AGV at the in-station using
        /// CurAgvAngle, and one at the out-station using TargetAgvAngle. Any other type, or a zero
        /// width or length, adds nothing.
        /// </summary>
        public static void CalcExtensionPBSAL(IAgv agv, IRouteItem routeItem, HashSet<(int, int)> extensionAL, int type) 
        {
            double width = 0;
            double length = 0;
            if(type == 0)
            {
                width = agv.ExtensionPBSWidth_Front.ToPixelSize();
                length = agv.ExtensionPBSLength_Front.ToPixelSize();
            }
            else if (type == 1)
            {
                width = agv.ExtensionPBSWidth_Back.ToPixelSize();
                length = agv.ExtensionPBSLength_Back.ToPixelSize();
            }
            else if (type == 2)
            {
                width = agv.ExtensionPBSWidth_Right.ToPixelSize();
                length = agv.ExtensionPBSLength_Right.ToPixelSize();
            }
            else if (type == 3)
            {
                width = agv.ExtensionPBSWidth_Left.ToPixelSize();
                length = agv.ExtensionPBSLength_Left.ToPixelSize();
            }
            if(width != 0 && length != 0)
            {
                double sensorOffsetH = agv.SensorOffsetH;
                double sensorOffsetV = agv.SensorOffsetV;
                double realRadian = routeItem.Decision.Info.CurAgvAngle.AngleToRadian();
                double radian = routeItem.Decision.WorkAngle.Value.AngleToRadian();
                double len = Math.Sqrt(sensorOffsetH * sensorOffsetH + sensorOffsetV * sensorOffsetV);
                // The sensor offset is rotated into the AGV's heading and added to the station
                // position, which gives the point the rectangle is measured from.
                var angle = GeometryHelper.Radian(new Point(sensorOffsetH, sensorOffsetV), new Point(0, 0), 0) + realRadian - Math.PI / 2;
                var v = new Vector(len * Math.Cos(angle), len * Math.Sin(angle));
                var pt1 = routeItem.InStation.Position + v;
                // The rectangle sits just beyond the AGV body. For example, a 60-pixel AGV and a
                // 20-pixel extension put its center 30 + 10 = 40 pixels out, along the heading
                // plus the work angle.
                var dist = agv.Length.ToPixelSize() / 2 + length / 2;
                var radian1 = realRadian + radian;
                var pt2 = pt1 + new Vector(dist * Math.Cos(radian1), dist * Math.Sin(radian1));
                GeometryHelper.RectGetAreasSimple(extensionAL, pt2, width, length, radian1);


                // Same construction at the out-station, using the final heading.
                realRadian = routeItem.Decision.TargetAgvAngle.AngleToRadian();
                radian = routeItem.Decision.WorkAngle.Value.AngleToRadian();
                len = Math.Sqrt(sensorOffsetH * sensorOffsetH + sensorOffsetV * sensorOffsetV);
                angle = GeometryHelper.Radian(new Point(sensorOffsetH, sensorOffsetV), new Point(0, 0), 0) + realRadian - Math.PI / 2;
                v = new Vector(len * Math.Cos(angle), len * Math.Sin(angle));
                pt1 = routeItem.OutStation.Position + v;
                dist = agv.Length.ToPixelSize() / 2 + length / 2;
                radian1 = realRadian + radian;
                pt2 = pt1 + new Vector(dist * Math.Cos(radian1), dist * Math.Sin(radian1));
                GeometryHelper.RectGetAreasSimple(extensionAL, pt2, width, length, radian1);
            }
            
        }


        /// <summary>
        /// Returns (hit, colliding collections, cell bound, cells) for the AGV's footprint on
        /// routeItem; a null route or AGV gives (false, null, null, null). The footprint is
        /// computed fresh on each call and reduced with SimpleAreas. ExtensionPBS cells are written
        /// into the caller's extensionAL set.
        /// </summary>
        public static (bool, List<IAreaLockCollection>, Rect?, HashSet<(int, int)>) AreaCollision(IRoute route, IRouteItem routeItem, IStation station, bool notLock = false, HashSet<(int, int)> extensionAL = null)
        {
            if (route == null || route.Agv == null)
                return (false, null, null, null);

            var agv = route.Agv;
            var areas = new HashSet<(int, int)>();
            var (left, right, top, buttom) = GetLockAreas(areas, route, routeItem, station);
            areas = areas.SimpleAreas();
            var extensionBound = new Rect();
            //直行需要计算ExtensionPBS的区域锁
            if (routeItem?.Decision != null && agv.ExtensionPBSAreaLockOnMoving && routeItem.Decision.WorkAngle != null)
            {
                // The work angle picks the side: within 30 degrees of 0 is front, 180 back, 90
                // right and -90 left. Any other work angle adds no extension cells, but the
                // extension bound is still computed from extensionAL.
                if (DecisionHelper.AngleIsEqual(routeItem.Decision.WorkAngle, 0, 30d))
                {
                    AreaLockHelper.CalcExtensionPBSAL(agv, routeItem, extensionAL, 0);
                }
                else if (DecisionHelper.AngleIsEqual(routeItem.Decision.WorkAngle, 180d, 30d))
                {
                    AreaLockHelper.CalcExtensionPBSAL(agv, routeItem, extensionAL, 1);
                }
                else if (DecisionHelper.AngleIsEqual(routeItem.Decision.WorkAngle, 90d, 30d))
                {
                    AreaLockHelper.CalcExtensionPBSAL(agv, routeItem, extensionAL, 2);
                }
                else if (DecisionHelper.AngleIsEqual(routeItem.Decision.WorkAngle, -90d, 30d))
                {
                    AreaLockHelper.CalcExtensionPBSAL(agv, routeItem, extensionAL, 3);
                }
                var extensionCellBound = AreaList.GetBound2(extensionAL);
                var (left2, right2, top2, bottom2) = ((int)extensionCellBound.X, (int)(extensionCellBound.X + extensionCellBound.Width), (int)extensionCellBound.Y, (int)(extensionCellBound.Y + extensionCellBound.Height));
                extensionBound = new Rect(left2, top2, right2 - left2, bottom2 - top2);
            }
            // bound is built from the values GetLockAreas returned before SimpleAreas ran.
            var bound = new Rect(left, top, right - left, buttom - top);
            //检查带有货物的AGV和没有带货物的AGV，不去检测非AGV的货物区域锁
            var needCargoDetect = false;
            //带有货物
            if (!agv.CargoAreas.IsEmpty())
                needCargoDetect = true;

            // A collection matches when either the extension test or the body test hits it.
            var res = Model.Instance.AreaLockCollections.Where(x =>
            {
                if (x == null)
                    return false;

                // Locks on a different network never match, including when this route item has no
                // path.
                if (x.Network != routeItem?.Path?.Network)
                    return false;


                // Extension cells collide only with ordinary locks of other AGVs. ExtensionPBS,
                // pocket-protect, rotate-only and cargo locks are skipped, as are locks with no
                // AGV.
                if (agv.ExtensionPBSAreaLockOnMoving && extensionAL?.Count > 0)
                {
                    //带有ExtensionPBS的AGV和其他AGV的碰撞，只和他agv以外的AreaLock产生碰撞。货物区域锁不产生碰撞
                    if (x != null && x.Agv != agv && !x.IsExtensionPBSBound && x.IsAgvPocketProtectBound == false && x.OnlyWithRotate == false && !x.IsCargoAreaLock && x.Agv != null && AreaLockHelper.AreaCollision(x, extensionBound, extensionAL))
                        return true;
                }
                // Locks owned by this same AGV never count. An AGV with cargo areas also collides
                // with cargo area locks, while an empty one ignores them.
                if (needCargoDetect == false)
                {
                    //非带有货物的AGV，和他agv以外的AreaLock产生碰撞，不检测货物区域锁
                    if (x != null && x.Agv != agv && !x.IsExtensionPBSBound && x.IsAgvPocketProtectBound == false && x.OnlyWithRotate == false && !x.IsCargoAreaLock && AreaLockHelper.AreaCollision(x, bound, areas))
                        return true;
                }
                else
                {
                    //带有货物的Agv，和他agv以外的AreaLock产生碰撞包涵货物区域锁
                    if (x != null && x.Agv != agv && !x.IsExtensionPBSBound && x.IsAgvPocketProtectBound == false && x.OnlyWithRotate == false && AreaLockHelper.AreaCollision(x, bound, areas))
                        return true;
                }
                return false;
            })?.ToList();

            //正常一个原因返回
            if (res?.Count > 0)
                return (true, res, bound, areas);
            // Any match returns true with every match; otherwise false. The bound and cells come
            // back in both cases.
            return (false, null, bound, areas);
        }
        /// <summary>
        /// Builds the AGV's cells for this step and registers them as a virtual lock, without any
        /// collision check, in both Model.Instance.VirtualAreaLockCollections and routeItem.VALC.
        /// </summary>
        public static void VirtualAreaCollisionLock(IRoute route, IRouteItem routeItem, IStation station)
        {
            if (route == null || route.Agv == null)
                return;
            var agv = route.Agv;
            var areas = new HashSet<(int, int)>();
            // A loaded vehicle, or a step followed by an in-place rotation, always recomputes its
            // cells; otherwise the cache is used.
            if (!CargoHelper.IsEmpty(agv) || (routeItem?.Decision != null && RouteHelper.Next(routeItem, false, null)?.Decision?.NeedRotate == true))
            {
                // The result of GetLockAreas is not used here; only the filled set matters.
                var notCache = GetLockAreas(areas, route, routeItem, station);
                areas = areas.SimpleAreas();
            }
            else
            {
                // Without an AGV type or a decision, areas stays empty and an empty virtual lock
                // is still registered.
                if (agv?.AgvType != null && routeItem?.Decision != null)
                {
                    // The cache key is the path, the in-station, the target station, four angles
                    // truncated to int and the AGV type name; 89.9 and 89.2 degrees both give 89.
                    // Cargo and the next step's rotation are not in the key, so those cases are
                    // handled by the branch above.
                    var cache = NavigateCache.RouteItemAreaLockCache.GetRecord(routeItem.Path, routeItem.InStation, station, (int)routeItem.Decision.Info.CurAgvAngle, (int)routeItem.Decision.WorkAngle.Value, routeItem.Decision.NeedRotate ? (int)routeItem.Decision.RotateAngle : 0, (int)routeItem.Decision.TargetAgvAngle, agv.AgvType.Name);
                    if (cache != null)
                        areas = cache;
                    else
                    {
                        // On a miss the cells are computed into a fresh set, which is stored in
                        // the cache and then used.
                        var computedAreas = new HashSet<(int, int)>();
                        var notCache = GetLockAreas(computedAreas, route, routeItem, station);
                        computedAreas = computedAreas.SimpleAreas();

                        NavigateCache.RouteItemAreaLockCache.Add(routeItem.Path, routeItem.InStation, station, (int)routeItem.Decision.Info.CurAgvAngle, (int)routeItem.Decision.WorkAngle.Value, routeItem.Decision.NeedRotate ? (int)routeItem.Decision.RotateAngle : 0, (int)routeItem.Decision.TargetAgvAngle, agv.AgvType.Name, computedAreas);
                        areas = computedAreas;
                    }
                }
            }
            // The lock records the station's resource point and the route item's network.
            var item = new AreaLockCollection(areas, agv, station.ResPoint) { RouteItem = routeItem, Network = routeItem?.Path?.Network };
            Model.Instance.VirtualAreaLockCollections.Add(item);
            routeItem.VALC.Add(item);
        }
    }
}
