/*
 * Computes the grid cells an AGV reserves while it follows a route item, and compares those cell
 * sets between AGVs. GetLockAreas sweeps the AGV body and its cargo along a route item's path and
 * rotations into a set of (row, column) cells and returns their bounding box. AreaCollision and
 * VirtualAreaCollisionLock reduce that set with SimpleAreas, then either test it against the
 * shared RouteHelper.AreaLockCollections or register it as a new virtual lock. GetCacheValue packs
 * cells into longs so the Intersect overloads can test for overlap by binary search over a sorted
 * list. The other helpers hand out increasing lock indexes, hash cells, and detect route items
 * that run against another AGV's cached route.
 */
using BradeZo.Items;
using static BradeZo.Items.Agv.NavigateCache;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Model.Interface;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Viewer.View.SDrawing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BradeZo.Model.Navigation {
    public static class AreaLockHelper {
        /// <summary>
        /// Returns true on the first element of h1 found in h2, and false for an empty h1. h2 must
        /// be sorted ascending, because List.BinarySearch gives no reliable answer on an unsorted
        /// list.
        /// </summary>
        public static bool Intersect(this List<long> h1, List<long> h2) {
            var walk = h1.Count;
            for (int i = 0; i < walk; i++) {
                if (h2.BinarySearch(h1[i]) >= 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Packs a cell into one long, with the row in the high 32 bits and the column in the low
        /// 32 bits. Example: row 2, column 5 gives (2 &lt;&lt; 32) | 5 = 8589934597.
        /// </summary>
        public static long GetCacheValue(this (int row, int column) area) {
            // The uint cast keeps a negative column from sign-extending into the row bits. Column
            // -1 becomes 0xFFFFFFFF in the low half, so within a row it sorts after every
            // non-negative column.
            long l = (uint)area.column;
            l |= (long)area.row << 32;
            return l;
        }

        public static bool Intersect(this List<(int row, int column)> h1, List<long> h2) {
            var walk = h1.Count;
            foreach (var item in h1) {
                // Each cell is packed the same way as in GetCacheValue, so h2 must hold values
                // built by that packing and be sorted ascending.
                if (h2.BinarySearch(item.GetCacheValue()) >= 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test for a set of cells. The order in which the HashSet is enumerated does not
        /// change the result, only which match is found first.
        /// </summary>
        public static bool Intersect(this HashSet<(int row, int column)> h1, List<long> h2) {
            foreach (var item in h1) {
                if (h2.BinarySearch(item.GetCacheValue()) >= 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the packed-key list that the Intersect overloads binary-search, so the list it
        /// produces must be in ascending order.
        /// </summary>
        public static List<long> GetCacheValue(this List<(int row, int column)> areas) {
            var l = new List<long>();
            foreach (var item in areas) {
                long key = (uint)item.column;
                key |= (long)item.row << 32;
                l.AddSortedAsHash(key);
            }
            return l;
        }

        /// <summary>
        /// Keeps only the extreme cells: the leftmost and rightmost cell of each row, and the top
        /// and bottom cell of each column. Example: a full 3x3 block of rows 0-2 and columns 0-2
        /// comes back as its 8 border cells, with (1,1) dropped. An empty input gives an empty set.
        /// </summary>
        public static HashSet<(int row, int column)> SimpleAreas(HashSet<(int row, int column)> areas) {
            var temp = new HashSet<(int row, int column)>();
            // OrderBy has no effect on the result, because the cells are added to a HashSet.
            // Duplicate corner cells from the row pass and the column pass collapse into one.
            var rowGroup = areas.GroupBy(x => x.row).OrderBy(x => x.Key);
            foreach (var item in rowGroup) {
                temp.Add((item.Key, item.Min(x => x.column)));
                temp.Add((item.Key, item.Max(x => x.column)));
            }
            var columnGroup = areas.GroupBy(x => x.column).OrderBy(x => x.Key);
            foreach (var item in columnGroup) {
                temp.Add((item.Min(x => x.row), item.Key));
                temp.Add((item.Max(x => x.row), item.Key));
            }
            return temp;
        }

        /// <summary>
        /// List wrapper: duplicates in the input are removed by the HashSet before the reduction is
        /// applied.
        /// </summary>
        public static List<(int row, int column)> SimpleAreas(List<(int row, int column)> areas) {
            var temp = new HashSet<(int row, int column)>(areas);
            return SimpleAreas(temp).ToList();
        }

        public static HashSet<(int row, int column)> SimpleAreasHash(List<(int row, int column)> areas) {
            var temp = new HashSet<(int row, int column)>(areas);
            return SimpleAreas(temp);
        }

        /// <summary>
        /// The cheap rectangle overlap is tested first. Because &amp;&amp; short-circuits, the
        /// cell-by-cell set intersection runs only when the bounds overlap.
        /// </summary>
        public static bool AreaCollision(this IAreaLockCollection other, Rect bound, HashSet<(int row, int column)> areas) {
            return other.Bound.IntersectsWith(bound) && other.Areas.Intersect(areas).Any();
        }

        /// <summary>
        /// Holds a row index with a column range. Min starts at int.MaxValue and Max at
        /// int.MinValue, so Min &gt; Max means no column has been recorded yet.
        /// </summary>
        public class LimitRow {
            public int Row { get; set; }
            public int Min { get; set; } = int.MaxValue;
            public int Max { get; set; } = int.MinValue;

            public LimitRow(int row) {
                Row = row;
            }
        }


        /// <summary>
        /// Column counterpart of LimitRow. Its Min and Max start at the same opposite extremes, so
        /// Min &gt; Max means no row has been recorded yet.
        /// </summary>
        public class LimitColumn {
            public int Column { get; set; }
            public int Min { get; set; } = int.MaxValue;
            public int Max { get; set; } = int.MinValue;

            public LimitColumn(int column) {
                Column = column;
            }
        }

        static int AreaLockIndex { get; set; } = 0;

        public static readonly object lockAreaLockFactory = new object();
        /// <summary>
        /// The increment and the read happen inside one lock, so callers on different threads each
        /// get a distinct value. The first call returns 1.
        /// </summary>
        public static int GetAreaLockIndex() {
            lock (lockAreaLockFactory) {
                AreaLockIndex++;
                return AreaLockIndex;
            }
        }

        /// <summary>
        /// Turns each cell into a combined hash of row and column. System.HashCode is seeded per
        /// process, so these values are not stable across runs. Two different cells can share a
        /// value, so the result may hold fewer entries than the input.
        /// </summary>
        public static HashSet<int> AreaHashCode(HashSet<(int row, int column)> areas) {
            return areas.Select(x => {
                var hashcode = new HashCode();
                hashcode.Add(x.row);
                hashcode.Add(x.column);
                return hashcode.ToHashCode();
            }).ToHashSet();
        }
        /// <summary>
        /// Returns true when the other lock's AGV has, in its cached route, the same path as this
        /// item or the next item but entered from a different end (InFrom differs). A lock without
        /// an AGV never conflicts.
        /// </summary>
        public static bool CollisionRouteItem(IRouteItem _routeItem, IAreaLockCollection areaLock) {
            if (areaLock.Agv == null)
                return false;
            var route = areaLock.Agv.CacheRoute;
            // Only the first cached route entry on the same path is compared.
            var flip = route.Routes.Where(x => x.Path == _routeItem.Path).FirstOrDefault();
            if (flip != null) {
                if (flip.PathDir.InFrom == _routeItem.PathDir.InFrom) { } else {
                    return true;
                }
            }
            var _routeItemNext = RouteHelper.Next(_routeItem);
            if (_routeItemNext != null) {
                var flipNext = route.Routes.Where(x => x.Path == _routeItemNext.Path).FirstOrDefault();
                if (flipNext != null) {
                    if (flipNext.PathDir.InFrom == _routeItemNext.PathDir.InFrom) { } else {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds to areas every cell the AGV and its cargo cover on this route item, then returns
        /// the bounding box of the whole set as (minX, maxX, minY, maxY), truncated to int. A null
        /// routeItem returns all zeros and leaves areas untouched.
        /// </summary>
        public static (int rectMinX, int rectMaxX, int rectMinY, int rectMaxY) GetLockAreas(HashSet<(int row, int column)> areas, IRouteItem routeItem, IStation station, List<Stick> sticks = null, bool isVirtual = false) {
            if (routeItem == null)
                return (0, 0, 0, 0);
            var path = routeItem.Path;
            var agv = routeItem?.Parent.Agv;
            var AgvView = agv.View as AgvView;
            var agvWidthPixel = API.ToPixelSize(agv.Width);
            var agvHeightPixel = API.ToPixelSize(agv.Height);
            // The default sampling step is the AGV's smaller side in pixels, so consecutive
            // footprints along the path overlap.
            var lockAreaCalcStep = agvWidthPixel < agvHeightPixel ? agvWidthPixel : agvHeightPixel;

            if (path is BezierView or ArcView or PolygonView) {
                // Curved paths may use a configured step instead. -1 or 0 means keep the default,
                // and a negative value is taken as its magnitude.
                if (agv.AreaLockCalcDist != -1 && API.ToPixelSize(Math.Abs(agv.AreaLockCalcDist)) > 0) {
                    lockAreaCalcStep = API.ToPixelSize(Math.Abs(agv.AreaLockCalcDist));
                }
            }

            // The sweep from the start of the item runs only when asked for its in-station. The
            // end footprint runs only for its out-station. If one station is both, both run.
            if (station == routeItem.InStation) {
                var rotateWith = false;
                // A rotation at the start of the item adds the cells swept by the rotating AGV
                // around the in-station key point.
                if (routeItem.Decision != null && routeItem.Decision.NeedRotate) {
                    GeometryHelper.RectRotateGetAreas(areas, agv, GeometryHelper.AngleToRadian(routeItem.Decision.Info.CurPalletAngle), routeItem.Decision.RotateWith, station.View.KeyPoint,
                    agvWidthPixel, agvHeightPixel, GeometryHelper.AngleToRadian(routeItem.Decision.Info.CurAgvAngle - routeItem.Decision.RotateAngle), routeItem.Decision.Relation, GeometryHelper.AngleToRadian(routeItem.Decision.RotateAngle), 0, AgvView.SensorOffsetH, AgvView.SensorOffsetV, true);
                    rotateWith = routeItem.Decision.RotateWith;
                }
                // Non-virtual calls also reserve the rotation that the next route item will
                // perform at its own in-station.
                if (!isVirtual) {
                    var next = RouteHelper.Next(routeItem);
                    if (next != null) {
                        if (next.Decision != null && next.Decision.NeedRotate) {
                            GeometryHelper.RectRotateGetAreas(areas, agv, GeometryHelper.AngleToRadian(next.Decision.Info.CurPalletAngle), next.Decision.RotateWith, next.InStation.View.KeyPoint,
                            agvWidthPixel, agvHeightPixel, GeometryHelper.AngleToRadian(next.Decision.Info.CurAgvAngle - next.Decision.RotateAngle), next.Decision.Relation, GeometryHelper.AngleToRadian(next.Decision.RotateAngle), 0, AgvView.SensorOffsetH, AgvView.SensorOffsetV, true);
                        }
                    }
                }
                // The pallet and path sweep is skipped for virtual or missing paths.
                if (path != null && !path.IsVirtual) {
                    // The start pallet rotation is skipped when the start-of-item rotation was
                    // flagged RotateWith. It is stamped only when the normalized rotation exceeds
                    // 30 degrees.
                    if (routeItem?.Decision?.PalletRotateMovement != null && !rotateWith) {
                        if (Math.Abs(GeometryHelper.RadianToAngle(DecisionHelper.RadianStd2(routeItem.Decision.PalletRotateRadian))) > 30) {
                            // The cargo is stamped in 30-degree increments. Example: +100 degrees
                            // stamps offsets 0, 30 and 60 from the current pallet angle, then
                            // stops once only 10 degrees remain.
                            var perAngleRadian = routeItem.Decision.PalletRotateRadian > 0 ? GeometryHelper.AngleToRadian(30) : -GeometryHelper.AngleToRadian(30);
                            var leftRadian = Math.Abs(routeItem.Decision.PalletRotateRadian);
                            double r = GeometryHelper.AngleToRadian(routeItem.Decision.Info.CurPalletAngle);
                            while (leftRadian > 0) {
                                if ((leftRadian - perAngleRadian) < 0) break;
                                BradeZo.Items.Agv.CargoAreasLockArea(areas, agv, r, routeItem.InStation.View.KeyPoint, true);
                                leftRadian -= Math.Abs(perAngleRadian);
                                r += perAngleRadian;
                            }
                        }
                    }
                    // The same stepped stamping for the pallet rotation at the end, anchored at
                    // the out-station and starting from the target pallet angle.
                    if (routeItem.Decision?.LastPalletRotateMovement != null) {
                        if (Math.Abs(GeometryHelper.RadianToAngle(DecisionHelper.RadianStd2(routeItem.Decision.LastPalletRotateRadian))) > 30) {
                            var perAngleRadian = routeItem.Decision.LastPalletRotateRadian > 0 ? GeometryHelper.AngleToRadian(30) : -GeometryHelper.AngleToRadian(30);
                            var leftRadian = Math.Abs(routeItem.Decision.LastPalletRotateRadian);
                            double r = GeometryHelper.AngleToRadian(routeItem.Decision.TargetPalletAngle);
                            while (leftRadian > 0) {
                                if ((leftRadian - perAngleRadian) < 0) break;
                                BradeZo.Items.Agv.CargoAreasLockArea(areas, agv, r, routeItem.OutStation.View.KeyPoint, true);
                                leftRadian -= Math.Abs(perAngleRadian);
                                r += perAngleRadian;
                            }
                            // The loop stops short of the final angle, so the end pose (target
                            // angle plus the whole rotation) is stamped explicitly.
                            BradeZo.Items.Agv.CargoAreasLockArea(areas, agv, GeometryHelper.AngleToRadian(routeItem.Decision.TargetPalletAngle) + routeItem.Decision.LastPalletRotateRadian, routeItem.OutStation.View.KeyPoint, true);
                        }
                    }
                    // The pallet angle in degrees once the start rotation is done. Each path
                    // sample turns it further by the change in heading.
                    var palletA = routeItem.Decision.Info.CurPalletAngle + GeometryHelper.RadianToAngle(routeItem.Decision.PalletRotateRadian);
                    double? startRadian = null;
                    int loopCount = 0;
                    // Samples the path every lockAreaCalcStep pixels from its start. At each
                    // sample it stamps the AGV rectangle, offset by WorkAngle and the sensor
                    // offsets, and the cargo at the matching angle.
                    for (double i = 0; i < path.PathLength; i += lockAreaCalcStep) {
                        path.GetPosAndTangent(routeItem.InStation.View.KeyPoint, i, out var keyPoint, out var agvA);
                        GeometryHelper.RectGetAreas(areas, keyPoint, agvWidthPixel, agvHeightPixel, agvA, GeometryHelper.AngleToRadian((double)routeItem.Decision.WorkAngle), AgvView.SensorOffsetH, AgvView.SensorOffsetV, true);
                        if (startRadian == null)
                            startRadian = agvA;
                        // The signed heading change since the first sample is negated when it runs
                        // anticlockwise, so the cargo turns the same way as the AGV.
                        var gETDiffA = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle((double)startRadian), GeometryHelper.RadianToAngle(agvA));
                        var _gETDiffA = gETDiffA.angleRelation == GeometryHelper.AngleRelation.Anticlockwise_Left ? -gETDiffA.angle : gETDiffA.angle;
                        BradeZo.Items.Agv.CargoAreasLockArea(areas, agv, GeometryHelper.AngleToRadian(palletA) + GeometryHelper.AngleToRadian(_gETDiffA), keyPoint, true);
                        loopCount++;
                    }
                    // The loop stops before PathLength whenever the length is not a multiple of
                    // the step, so the exact end is stamped here. Example: length 250 with step
                    // 100 samples 0, 100, 200 and then 250.
                    path.GetPosAndTangent(routeItem.InStation.View.KeyPoint, path.PathLength, out var keyPoint1, out var angle1);
                    GeometryHelper.RectGetAreas(areas, keyPoint1, agvWidthPixel, agvHeightPixel, angle1, GeometryHelper.AngleToRadian((double)routeItem.Decision.WorkAngle), AgvView.SensorOffsetH, AgvView.SensorOffsetV, true);
                    var gETDiffA1 = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle((double)startRadian), GeometryHelper.RadianToAngle(angle1));
                    var _gETDiffA1 = gETDiffA1.angleRelation == GeometryHelper.AngleRelation.Anticlockwise_Left ? -gETDiffA1.angle : gETDiffA1.angle;
                    BradeZo.Items.Agv.CargoAreasLockArea(areas, agv, GeometryHelper.AngleToRadian(palletA) + GeometryHelper.AngleToRadian(_gETDiffA1), keyPoint1, true);
                }
            }
            // At the out-station, the AGV rectangle is stamped at the station key point with the
            // target AGV angle and no work-angle offset.
            if (station == routeItem.OutStation) {
                GeometryHelper.RectGetAreas(areas, station.View.KeyPoint, agvWidthPixel, agvHeightPixel, GeometryHelper.AngleToRadian(routeItem.Decision.TargetAgvAngle), 0, AgvView.SensorOffsetH, AgvView.SensorOffsetV, true);
            }
            // The box covers all cells in areas, including any that were already there when the
            // method was called.
            var bound2 = AreaList.GetBound2(areas);
            return ((int)bound2.X, (int)(bound2.X + bound2.Width), (int)bound2.Y, (int)(bound2.Y + bound2.Height));
        }

        /// <summary>
        /// Adds to extensionAL one rectangle at the in-station and one at the out-station, each on
        /// the side chosen by type. Type 0 is front, 1 back, 2 right and 3 left. Any other type, or
        /// a zero width or length, adds nothing.
        /// </summary>
        public static void CalcExtensionPBSAL(IAgv agv, IRouteItem routeItem, HashSet<(int row, int column)> extensionAL, int type) {
            double extensionPBSWidth = 0;
            double extensionPBSLength = 0;
            if (type == 0) {
                extensionPBSWidth = API.ToPixelSize(agv.ExtensionPBSWidth_Front);
                extensionPBSLength = API.ToPixelSize(agv.ExtensionPBSLength_Front);
            } else if (type == 1) {
                extensionPBSWidth = API.ToPixelSize(agv.ExtensionPBSWidth_Back);
                extensionPBSLength = API.ToPixelSize(agv.ExtensionPBSLength_Back);
            } else if (type == 2) {
                extensionPBSWidth = API.ToPixelSize(agv.ExtensionPBSWidth_Right);
                extensionPBSLength = API.ToPixelSize(agv.ExtensionPBSLength_Right);
            } else if (type == 3) {
                extensionPBSWidth = API.ToPixelSize(agv.ExtensionPBSWidth_Left);
                extensionPBSLength = API.ToPixelSize(agv.ExtensionPBSLength_Left);
            }
            if (extensionPBSWidth != 0 && extensionPBSLength != 0) {
                double sensorOffsetH = (agv.View as AgvView).SensorOffsetH;
                double sensorOffsetV = (agv.View as AgvView).SensorOffsetV;
                double aA = GeometryHelper.AngleToRadian(routeItem.Decision.Info.CurAgvAngle);
                double rTA = GeometryHelper.AngleToRadian(routeItem.Decision.WorkAngle.Value);
                var dist0 = Math.Sqrt(sensorOffsetH * sensorOffsetH + sensorOffsetV * sensorOffsetV);
                // Shifts the station key point by the sensor offset (H, V), rotated by the AGV
                // angle minus 90 degrees, to get the AGV centre.
                var angle0 = GeometryHelper.Radian(new Point(sensorOffsetH, sensorOffsetV), new Point(0, 0), 0) + aA - Math.PI / 2;
                var vector0 = new Vector(dist0 * Math.Cos(angle0), dist0 * Math.Sin(angle0));
                var center0 = routeItem.InStation.View.KeyPoint + vector0;

                // The extension sits against the AGV edge: its centre is half the AGV height plus
                // half its own length away, along AGV angle plus work angle. Example: height 100
                // px and length 40 px give 70 px.
                var childDist0 = API.ToPixelSize(agv.Height) / 2 + extensionPBSLength / 2;
                var childAngle0 = aA + rTA;
                var childCenter0 = center0 + new Vector(childDist0 * Math.Cos(childAngle0), childDist0 * Math.Sin(childAngle0));
                GeometryHelper.RectGetAreasSimple(extensionAL, childCenter0, extensionPBSWidth, extensionPBSLength, childAngle0, true);

                // The second rectangle uses the target AGV angle at the out-station but keeps the
                // same work angle.
                aA = GeometryHelper.AngleToRadian(routeItem.Decision.TargetAgvAngle);

                dist0 = Math.Sqrt(sensorOffsetH * sensorOffsetH + sensorOffsetV * sensorOffsetV);
                angle0 = GeometryHelper.Radian(new Point(sensorOffsetH, sensorOffsetV), new Point(0, 0), 0) + aA - Math.PI / 2;
                vector0 = new Vector(dist0 * Math.Cos(angle0), dist0 * Math.Sin(angle0));
                center0 = routeItem.OutStation.View.KeyPoint + vector0;

                childDist0 = API.ToPixelSize(agv.Height) / 2 + extensionPBSLength / 2;
                childAngle0 = aA + rTA;
                childCenter0 = center0 + new Vector(childDist0 * Math.Cos(childAngle0), childDist0 * Math.Sin(childAngle0));
                GeometryHelper.RectGetAreasSimple(extensionAL, childCenter0, extensionPBSWidth, extensionPBSLength, childAngle0, true);
            }
        }

        /// <summary>
        /// Computes this item's simplified cells and bounds, then collects the locks from other
        /// AGVs on the same network that overlap them. The bounds and cells are returned even when
        /// nothing collides. A null route or AGV returns all nulls and false.
        /// </summary>
        public static (bool has, List<IAreaLockCollection> belocks, Rect? bound, HashSet<(int row, int column)> areas) AreaCollision(IRoute route, IRouteItem routeItem, IStation station, List<Stick> sticks = null, bool notLock = false, HashSet<(int row, int column)> extensionAL = null) {
            if (route == null || route.Agv == null)
                return (false, null, null, null);
            var agv = route.Agv;
            var areas = new HashSet<(int row, int column)>();
            // The bounding box is taken before SimpleAreas, so it still spans the full swept set.
            var bound = AreaLockHelper.GetLockAreas(areas, routeItem, station, sticks);
            areas = AreaLockHelper.SimpleAreas(areas);
            Rect bound2 = default;
            if (routeItem?.Decision != null && agv.ExtensionPBSAreaLockOnMoving && routeItem.Decision.WorkAngle != null) {
                // The work angle picks the extension side within 30 degrees, checked in the order
                // 0, 180, 90, -90. The first match wins. Cells are accumulated into the caller's
                // extensionAL.
                if (DecisionHelper.AngleIsEqual(routeItem.Decision.WorkAngle, 0, 30)) AreaLockHelper.CalcExtensionPBSAL(agv, routeItem, extensionAL, 0);
                else if (DecisionHelper.AngleIsEqual(routeItem.Decision.WorkAngle, 180, 30)) AreaLockHelper.CalcExtensionPBSAL(agv, routeItem, extensionAL, 1);
                else if (DecisionHelper.AngleIsEqual(routeItem.Decision.WorkAngle, 90, 30)) AreaLockHelper.CalcExtensionPBSAL(agv, routeItem, extensionAL, 2);
                else if (DecisionHelper.AngleIsEqual(routeItem.Decision.WorkAngle, -90, 30)) AreaLockHelper.CalcExtensionPBSAL(agv, routeItem, extensionAL, 3);

                var bound2_ = AreaList.GetBound2(extensionAL);
                var ext = ((int)bound2_.X, (int)(bound2_.X + bound2_.Width), (int)bound2_.Y, (int)(bound2_.Y + bound2_.Height));
                bound2 = new Rect(ext.Item1, ext.Item3, ext.Item2 - ext.Item1, ext.Item4 - ext.Item3);
            }
            // Converts the (minX, maxX, minY, maxY) tuple into a Rect of origin plus width and
            // height.
            var bound1 = new Rect(bound.rectMinX, bound.rectMinY, bound.rectMaxX - bound.rectMinX, bound.rectMaxY - bound.rectMinY);
            bool needCargoDetect = false;
            // Cargo-area locks of other AGVs are only considered when this AGV has cargo areas.
            if (!API.IsEmpty(agv.CargoAreas))
                needCargoDetect = true;
            // Locks that are extension bounds, pocket-protect bounds or rotate-only are always
            // ignored, as are this AGV's own locks and those on another network.
            var belocks = RouteHelper.AreaLockCollections.Where(x => {
                if (x == null) return false;
                if (x.Network != routeItem?.Path?.Model?.Network) return false;
                // The extension cells are tested only against non-cargo locks that have an AGV. A
                // hit there is enough, without checking the main cells.
                if (agv.ExtensionPBSAreaLockOnMoving && extensionAL?.Count > 0) {
                    bool abs0 = x != null && x.Agv != agv && !x.IsExtensionPBSBound && !x.IsAgvPocketProtectBound && !x.OnlyWithRotate && !x.IsCargoAreaLock && x.Agv != null && x.AreaCollision(bound2, extensionAL);
                    if (abs0) return true;
                }
                if (!needCargoDetect) {
                    return x != null && x.Agv != agv && !x.IsExtensionPBSBound && !x.IsAgvPocketProtectBound && !x.OnlyWithRotate && !x.IsCargoAreaLock && x.AreaCollision(bound1, areas);
                } else {
                    return x != null && x.Agv != agv && !x.IsExtensionPBSBound && !x.IsAgvPocketProtectBound && !x.OnlyWithRotate && x.AreaCollision(bound1, areas);
                }
            }).ToList();

            // belocks comes back as null rather than an empty list when nothing collides.
            if (belocks?.Count > 0)
                return (true, belocks, bound1, areas);
            else
                return (false, null, bound1, areas);
        }

        /// <summary>
        /// Builds this item's cells with isVirtual set, so the next item's rotation is left out. It
        /// registers them as a new lock in both the global virtual list and the item's VALC.
        /// </summary>
        public static void VirtualAreaCollisionLock(IRoute route, IRouteItem routeItem, IStation station, List<Stick> sticks) {
            if (route == null || route.Agv == null)
                return;
            var agv = route.Agv;
            var areas = new HashSet<(int row, int column)>();
            // The cache is used only when there are no sticks and agv.IsEmpty() holds. Otherwise
            // the cells are computed every time.
            if (sticks?.Count > 0 ||
                !agv.IsEmpty()) {
                AreaLockHelper.GetLockAreas(areas, routeItem, station, sticks, true);
                areas = AreaLockHelper.SimpleAreas(areas);
            } else {
                if (agv?.AgvType != null && routeItem?.Decision != null) {
                    // The cache key truncates angles to int, so 89.2 and 89.6 degrees share key
                    // 89. It also includes the path, both stations and the AGV type name.
                    var cache__ = RouteItemAreaLockCache.GetRecord(routeItem.Path, routeItem.InStation, station, (int)routeItem.Decision.Info.CurAgvAngle, (int)routeItem.Decision.WorkAngle, routeItem.Decision.NeedRotate ? (int)routeItem.Decision.RotateAngle : 0, (int)routeItem.Decision.TargetAgvAngle, agv.AgvType.Name);
                    if (cache__ != null) {
                        areas = cache__;
                    } else {
                        var areas_ = new HashSet<(int row, int column)>();
                        AreaLockHelper.GetLockAreas(areas_, routeItem, station, sticks, true);
                        areas_ = AreaLockHelper.SimpleAreas(areas_);
                        RouteItemAreaLockCache.Add(routeItem.Path, routeItem.InStation, station, (int)routeItem.Decision.Info.CurAgvAngle, (int)routeItem.Decision.WorkAngle, routeItem.Decision.NeedRotate ? (int)routeItem.Decision.RotateAngle : 0, (int)routeItem.Decision.TargetAgvAngle, agv.AgvType.Name, areas_);
                        areas = areas_;
                    }
                }
            }
            // When the cache branch is skipped for a missing AgvType or Decision, areas stays
            // empty and an empty lock is still registered.
            var alc = new AreaLockCollection(areas, agv, station.ResPoint) { RouteItem = routeItem, Network = routeItem?.Path?.Model?.Network };
            RouteHelper.VirtualAreaLockCollections.Add(alc);
            routeItem.VALC.Add(alc);
        }
    }
}
