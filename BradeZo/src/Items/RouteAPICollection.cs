/*
 * Registers the route-cost function used by navigation and supplies helpers that turn a vehicle's
 * body or cargo footprint into integer grid cells, caching those cells. Init passes
 * RouteAPIHelper.RouteRatiosFactory a lambda that prices one path direction for one decision. The
 * lambda returns null when the move must not be taken, and otherwise a sum of penalties. It sweeps
 * the body, rotation and cargo footprints along the path, tests them against the lock collections
 * in RouteHelper.AreaLockCollections, then adds weighted terms for blocking vehicles, locked
 * stations and route direction, and finally applies the path model's multiplier. Results go into
 * the collection's RatiosCache and into per-vehicle-type caches shared through Agv.NavigateCache.
 * GetRouteAPI reads RouteAPIs, and Dispose clears it.
 */
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static BradeZo.Model.Navigation.RouteHelper;
using API = BradeZo.Model.API;
using IStation = BradeZo.Model.Interface.IStation;

namespace BradeZo.Items
{
    /// <summary>
    /// Held as one shared instance in a static field. Dispose on that instance clears its RouteAPIs
    /// list.
    /// </summary>
    public class RouteAPICollection : IDisposable
    {
        /// <summary>
        /// Returns the static instance built when the type is first used; nothing replaces it
        /// later.
        /// </summary>
        public static RouteAPICollection Instance
        {
            get => instance;
        }
        private static RouteAPICollection instance = new RouteAPICollection();

        /// <summary>
        /// Maps a pair of station ids to a path. Once a key is stored, later Add calls for it are
        /// ignored, and Dispose empties the map.
        /// </summary>
        public class PathGetterCache : IDisposable
        {
            /// <summary>
            /// The key is the ordered tuple, so (1, 2) and (2, 1) are separate records. The
            /// property has a public setter, so code outside this class can swap the whole
            /// dictionary.
            /// </summary>
            public ConcurrentDictionary<(int instation, int outstation), IPath> Records { get; set; } = new ConcurrentDictionary<(int instation, int outstation), IPath>();
            private int wptr = 0;
            private readonly object _lock = new object();

            /// <summary>
            /// Reads without taking _lock, which ConcurrentDictionary permits. On a miss it returns
            /// false and sets path to null.
            /// </summary>
            public bool TryGetRecord(int instation, int outstation, out IPath path)
            {
                path = null;
                if (Records.TryGetValue((instation, outstation), out var p))
                {
                    path = p;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// TryAdd does not overwrite, so adding an existing (instation, outstation) pair keeps
            /// the path stored first, and the caller is not told.
            /// </summary>
            public void Add(int instation, int outstation, IPath path)
            {
                lock (_lock)
                    Records.TryAdd((instation, outstation), path);
            }

            /// <summary>
            /// Clearing under the same lock as Add means a Clear cannot run during an Add. Readers
            /// can still see the map while it is emptied.
            /// </summary>
            public void Dispose()
            {
                lock (_lock)
                    Records.Clear();
            }
        }
        /// <summary>
        /// Same pattern as PathGetterCache, keyed by a source string plus a path. The IPath half of
        /// the key matches by the path's own Equals and GetHashCode, which is reference identity
        /// unless the implementing type overrides them.
        /// </summary>
        public class PathDirCache : IDisposable
        {
            public ConcurrentDictionary<(string src, IPath path), IPathDir> Records { get; set; } = new ConcurrentDictionary<(string src, IPath path), IPathDir>();
            private int wptr = 0;
            private readonly object _lock = new object();


            /// <summary>
            /// Lock-free read. A miss returns false with pathdir null.
            /// </summary>
            public bool TryGetRecord(string src, IPath path, out IPathDir pathdir)
            {
                pathdir = null;
                if (Records.TryGetValue((src, path), out var p))
                {
                    pathdir = p;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// A duplicate (src, path) key keeps the first path direction; the new one is dropped
            /// without notice.
            /// </summary>
            public void Add(string src, IPath path, IPathDir pathdir)
            {
                lock (_lock)
                    Records.TryAdd((src, path), pathdir);
            }

            public void Dispose()
            {
                lock (_lock)
                    Records.Clear();
            }
        }

        /// <summary>
        /// Appends the cells of a possibly rotated, offset rectangle to total instead of returning
        /// them. The cache key is coarser than the input: the centre is truncated to whole units
        /// and both angles are rounded to two decimals. So a call at (10.7, 4.2) with radian 1.234
        /// finds a record stored for (10.3, 4.9) and 1.23, and receives that call's cells. On a
        /// miss, the cells are computed from the unrounded arguments.
        /// </summary>
        public void RectGetAreas(IViViCollection collection, BradeZo.Model.Interface.IAgv agv, List<(int x, int y)> total,
            Point center, double width, double height, double radian,
            double radianWork = 0, double offsetH = 0, double offsetV = 0)
        {
            // The int casts truncate toward zero, so 10.7 becomes 10 and -0.4 becomes 0. This
            // point is only a key; it is never passed to the geometry call.
            Point center2 = new Point((int)center.X, (int)center.Y);
            // AwayFromZero rounds a tie such as 0.125 up to 0.13 instead of to the even 0.12.
            double radian2 = Math.Round(radian, 2, MidpointRounding.AwayFromZero);
            double radianWork2 = Math.Round(radianWork, 2, MidpointRounding.AwayFromZero);
            // Creates the navigation cache on first use. AreaLockCache itself is not created here,
            // so when it is null both the lookup and the Add are skipped and every call
            // recomputes.
            if (collection.Cache is null)
                collection.Cache = new Agv.NavigateCache(agv);
            // A null result means no matching record.
            var linecache = collection.Cache.AreaLockCache?.GetRecord(center2, width, height, radian2, radianWork2, offsetH, offsetV);
            if (linecache == null)
            {
                // Computes with the unrounded centre and angles. The rounded copies only key the
                // store on the following line.
                var areas = GeometryHelper.RectGetAreas(null, center, width, height, radian, radianWork, offsetH, offsetV, false);
                total.AddRange(areas);
                collection.Cache.AreaLockCache?.Add(center2, width, height, radian2, radianWork2, offsetH, offsetV, areas);
            }
            else
                total.AddRange(linecache);
        }
        /// <summary>
        /// Appends the cargo footprint for one heading at one point. Unlike RectGetAreas, it
        /// computes from the rounded heading and the truncated point, so a cached hit and a fresh
        /// computation both use the same values. The heading key is bucketed in steps of 3: if
        /// RadianToAngle gives 45.26, then 45.26 / 3 = 15.09 rounds to bucket 15. Headings that
        /// land in the same bucket at the same point share one record.
        /// </summary>
        public void CargoAreasLockArea(IViViCollection collection, List<(int x, int y)> total, BradeZo.Model.Interface.IAgv agv, double tangent, Point posPath)
        {
            Point posPath2 = new Point((int)posPath.X, (int)posPath.Y);
            var tangent2 = Math.Round(tangent, 2, MidpointRounding.AwayFromZero);
            int newang = (int)Math.Round(GeometryHelper.RadianToAngle(tangent2) / 3.0, MidpointRounding.AwayFromZero);
            // Both cache levels are created when missing, so the null-conditional calls below
            // always reach a cache.
            if (collection.Cache is null)
                collection.Cache = new Agv.NavigateCache(agv);
            if (collection.Cache.CargoAreaLockCache is null)
                collection.Cache.CargoAreaLockCache = new CargoAreaLockCache();
            var cargocache = collection.Cache.CargoAreaLockCache?.GetRecord(agv, newang, posPath2);
            if (cargocache == null)
            {
                // Stores the cells under the vehicle, the angle bucket and the truncated point. A
                // record is therefore reused for any vehicle key GetRecord treats as equal.
                var areas = Agv.CargoAreasLockArea(null, agv, tangent2, posPath2, false);
                total.AddRange(areas);
                collection.Cache.CargoAreaLockCache?.Add(agv, newang, posPath2, areas);
            }
            else
                total.AddRange(cargocache);
        }
        /// <summary>
        /// Appends the cells swept while the body turns in place and also returns them, so the
        /// caller can test the rotation alone later. Centre, pallet angle, start angle, turn angle
        /// and work angle are quantized exactly as in RectGetAreas. The rotation cache is created
        /// when missing.
        /// </summary>
        public List<(int x, int y)> RectRotateGetAreas(IViViCollection collection, List<(int x, int y)> total, BradeZo.Model.Interface.IAgv agv, double palletRadian, bool rotateWith, Point center, double width, double height, double radian, GeometryHelper.AngleRelation relation, double rotateRadian, double radianWork = 0, double offsetH = 0, double offsetV = 0)
        {
            Point center2 = new Point((int)center.X, (int)center.Y);
            double palletRadian2 = Math.Round(palletRadian, 2, MidpointRounding.AwayFromZero);
            double radian2 = Math.Round(radian, 2, MidpointRounding.AwayFromZero);
            double rotateRadian2 = Math.Round(rotateRadian, 2, MidpointRounding.AwayFromZero);
            double radianWork2 = Math.Round(radianWork, 2, MidpointRounding.AwayFromZero);
            if (collection.Cache is null)
                collection.Cache = new Agv.NavigateCache(agv);
            if (collection.Cache.RotateAreaLockCache is null)
                collection.Cache.RotateAreaLockCache = new RotateAreaLockCache();
            var rotatecache = collection.Cache.RotateAreaLockCache?.GetRecord(palletRadian2, rotateWith, center2, width, height, radian2, relation, rotateRadian2, radianWork2, offsetH, offsetV);
            if (rotatecache == null)
            {
                // Uses the unrounded inputs. The quantized copies only key the store on the
                // following line.
                var areas = GeometryHelper.RectRotateGetAreas(null, agv, palletRadian, rotateWith, center, width, height, radian, relation, rotateRadian, radianWork, offsetH, offsetV, false);
                total.AddRange(areas);
                collection.Cache.RotateAreaLockCache?.Add(palletRadian2, rotateWith, center2, width, height, radian2, relation, rotateRadian2, radianWork2, offsetH, offsetV, areas);
                return areas;
            }
            else
            {
                total.AddRange(rotatecache);
                return rotatecache;
            }
        }
        /// <summary>
        /// Builds the default cost lambda and activates it by name. Inside the lambda, null means
        /// the path direction is unusable. Because null + x stays null for double?, a null can only
        /// be replaced by an explicit assignment, so every blocking case returns at once. The
        /// blocking returns at the rotation-only lock, the inside test and the long-lived cache
        /// checks do not write RatiosCache. The other blocking returns do.
        /// </summary>
        public void Init()
        {
            var Comparer = new MatchingDataComparer();
            RouteRatios apiinstance = RouteAPIHelper.RouteRatiosFactory("默认", (runtimes, pathDir, decision, vivi, notCache) =>
            {
                // Uses the collection owner's vehicle when there is one, and otherwise takes it
                // from the decision's device. Every later step reads agv without a null check.
                var agv = vivi?.Parent?.Agv;
                if (agv is null)
                    agv = decision.Info.Dev as BradeZo.Model.Interface.IAgv;
                // The as-cast gives null when the view is not an AgvView. This reference supplies
                // the sensor offsets for the body footprints.
                var agvview = agv.View as AgvView;

                double? result = 0;

                // Under the highest-efficiency rule, and only when caching is allowed, a stored
                // ratio for the same vehicle, path direction, angles and pallet rotation is
                // returned unchanged. Otherwise the vehicle's template ratio for this path
                // direction becomes the base cost.
                if (agv.GoToRule == Agv.AgvAPI.GoToRule.HighestEfficiency)
                {
                    if (!notCache)
                    {
                        var cache = vivi.Parent.Cache.RatiosCache?.GetRecord(agv, pathDir, decision.Info.CurAgvAngle, decision.WorkAngle, decision.RotateAngle, decision.NeedRotate, decision.Info.CurPalletAngle, decision.PalletRotateRadian);
                        if (cache != null)
                            return cache;

                        var templateratio = agv.TempletePathRatioCache.GetRatio(pathDir);
                        if (templateratio != null)
                        {
                            result += templateratio.CurRatio;
                        }
                    }
                }

                var collisionAreaSize = BradeZo.Model.Global.Instance.CollisionAreaSize;
                // True only when some cargo area has at least one child, meaning the vehicle
                // carries a load. A null or empty CargoAreas gives false.
                var withcargo = agv.CargoAreas?.Count() > 0 ? agv.CargoAreas.Where(x => x.Children?.Count() > 0).Any() : false;

                if (agv.GoToRule == Agv.AgvAPI.GoToRule.HighestEfficiency)
                {
                    // The footprint sweep runs only when collision areas are enabled globally, the
                    // vehicle is not forced onto shortest paths, and collisions are not limited to
                    // planning. Otherwise only the station and direction terms below affect the
                    // cost.
                    if (BradeZo.Model.Global.Instance.EnableCollisionArea && !agv.ForceUseShortest && !BradeZo.Model.Global.Instance.CollisionOnlyByPlan)
                    {
                        // areastest collects every cell this move would cover: the pallet turns,
                        // the body rotation and the path sweep. Only its union is tested against
                        // other vehicles' locks.
                        List<(int x, int y)> areastest = new List<(int x, int y)>();
                        HashSet<long> pas = new HashSet<long>();
                        Rect boundtest = new Rect();
                        // Converts the vehicle's size to pixels so it matches the station key
                        // points and the path lengths used in the sweep.
                        double width = API.ToPixelSize(agv.Width);
                        double height = API.ToPixelSize(agv.Height);

                        // The heading used for the cargo footprint at the destination. It stays at
                        // the target pallet angle unless the near-90 case below moves the pallet
                        // turn to before arrival.
                        double rotateangle = decision.TargetPalletAngle;
                        if (agv.EnablePalletRotateWithDetect)
                        {
                            //最终站点的时候，取目标托盘角度计算区域
                            if (decision.Info.CurPath.OutStation == decision?.Parent?.Parent?.DestSta)
                            {
                                //判断托盘旋转方向是否正确
                                if (decision.Info.CurPath.OutStation.CargoAreas?.Count > 0 & withcargo)
                                {
                                    // The pallet turn is examined only when the station's pallet
                                    // angle and the target differ by more than 3 and are not
                                    // within 3 of opposite. Station 90 with target 0 gives diff 90
                                    // and continues. Station 178 with target 0 gives diff 178, and
                                    // |178 - 180| = 2, so the turn is skipped.
                                    var diff = Math.Abs(GeometryHelper.StdDiff2Angle(decision.Info.CurPath.OutStation.CargoPalletAngle, decision.TargetPalletAngle).angle);
                                    if (Math.Abs(diff) > 3 && Math.Abs(diff - 180) > 3)
                                    {
                                        List<(int x, int y)> areasTest = new List<(int x, int y)>();
                                        // Samples the pallet turn at the destination in 30-unit
                                        // steps, starting from the target angle and moving in the
                                        // sign of the turn. The break fires only for a positive
                                        // step, when less than one step remains. A turn of 100
                                        // samples target, +30 and +60, then stops with 10 left. A
                                        // turn of -100 keeps going until total drops to zero or
                                        // below, so it takes four samples: target, -30, -60 and
                                        // -90.
                                        var palletPrevRotate = GeometryHelper.StdDiff2Angle(decision.Info.CurPath.OutStation.CargoPalletAngle, decision.TargetPalletAngle).angle;
                                        var step = palletPrevRotate > 0 ? GeometryHelper.AngleToRadian(30) : -GeometryHelper.AngleToRadian(30);
                                        var total = Math.Abs(GeometryHelper.AngleToRadian(palletPrevRotate));
                                        var temp = GeometryHelper.AngleToRadian(decision.TargetPalletAngle);
                                        while (total > 0)
                                        {
                                            if (total - step < 0)
                                            {
                                                break;
                                            }

                                            CargoAreasLockArea(vivi.Parent, areasTest, agv, temp, pathDir.OutStation.View.KeyPoint);

                                            total -= Math.Abs(step);
                                            temp += step;
                                        }

                                        // Pre-filter by bounding box. The cell-by-cell Intersect
                                        // below runs only for lock collections whose bound touches
                                        // this box.
                                        var boundTest = AreaList.GetBound2(areasTest);

                                        // Counts only locks held by other vehicles on this path's
                                        // network, excluding extension, pocket-protection and
                                        // extend bounds. Where is lazy, so the test runs when Any
                                        // is called.
                                        var paslocks = RouteHelper.AreaLockCollections.Where(x =>
                                        {
                                            if (x is not null && x.Agv != agv)
                                                if (x.Network == pathDir?.Path?.Model?.Network)
                                                    if (!x.IsExtensionPBSBound && !x.IsAgvPocketProtectBound && !x.IsAgvExtendBound)
                                                    {
                                                        if (x.Bound.IntersectsWith(boundTest))
                                                            return x.Areas.Intersect(areasTest).Any();
                                                        else
                                                            return false;
                                                    }

                                            return false;
                                        });

                                        // If any other vehicle's lock overlaps the pallet sweep,
                                        // the move is blocked, and the null is stored for this
                                        // decision.
                                        if (paslocks.Any())
                                        {
                                            result = null;
                                            vivi.Parent.Cache.RatiosCache?.Add(agv, pathDir, decision.Info.CurAgvAngle, decision.WorkAngle, decision.RotateAngle, decision.NeedRotate, decision.Info.CurPalletAngle, decision.PalletRotateRadian, result);
                                            return result;
                                        }

                                        //只有少许角度的时候允许兼容
                                        if (Math.Abs(GeometryHelper.StdDiff2Angle(palletPrevRotate, 90).angle) < 30)
                                        {
                                            // A turn within 30 of +90 (for example 100) is
                                            // accepted by turning the pallet with the movement
                                            // whose SpecialCode is 16. A turn near -90 uses
                                            // SpecialCode 17. The decision records the movement,
                                            // the station's pallet angle and the turn in radians.
                                            // rotateangle switches to the station's angle, so the
                                            // footprint below uses that heading. FirstOrDefault
                                            // leaves the movement null if no such code exists.
                                            decision.LastPalletRotateMovement = MovementModuleGlobal.Instance.Movements.Where(x => x.SpecialCode == 16).FirstOrDefault();
                                            decision.LastTargetPalletAngle = decision.Info.CurPath.OutStation.CargoPalletAngle;
                                            decision.NeedPalletRotate = true;
                                            decision.LastPalletRotateRadian = GeometryHelper.AngleToRadian(palletPrevRotate);
                                            rotateangle = decision.LastTargetPalletAngle;
                                        }
                                        else if (Math.Abs(GeometryHelper.StdDiff2Angle(palletPrevRotate, -90).angle) < 30)
                                        {
                                            decision.LastPalletRotateMovement = MovementModuleGlobal.Instance.Movements.Where(x => x.SpecialCode == 17).FirstOrDefault();
                                            decision.LastTargetPalletAngle = decision.Info.CurPath.OutStation.CargoPalletAngle;
                                            decision.NeedPalletRotate = true;
                                            decision.LastPalletRotateRadian = GeometryHelper.AngleToRadian(palletPrevRotate);
                                            rotateangle = decision.LastTargetPalletAngle;
                                        }
                                        else
                                        {
                                            //无法兼容则更新缓存返回null
                                            result = null;
                                            // A turn not near ±90 (for example 150) cannot be
                                            // handled this way, so the move is blocked and the
                                            // null is cached.
                                            vivi.Parent.Cache.RatiosCache?.Add(agv, pathDir, decision.Info.CurAgvAngle, decision.WorkAngle, decision.RotateAngle, decision.NeedRotate, decision.Info.CurPalletAngle, decision.PalletRotateRadian, result);
                                            return result;
                                        }
                                    }
                                }

                                //从满载工作位出发到卸货位不需要考虑自身载体需要旋转时
                                if (withcargo)
                                {
                                    // Adds the loaded footprint at the destination key point, at
                                    // the heading chosen above. The two counters only tally
                                    // footprint computations.
                                    CargoAreasLockArea(vivi.Parent, areastest, agv, GeometryHelper.AngleToRadian(rotateangle), pathDir.OutStation.View.KeyPoint);
                                    vivi.Parent.CalcCargoAreaLockCount++;
                                    vivi.Parent.CalcAreaLockCount++;
                                }
                            }
                        }
                        else
                        {
                            //从满载工作位出发到卸货位不需要考虑自身载体需要旋转时
                            if (decision.Info.CurPath.OutStation == decision?.Parent?.Parent?.DestSta)
                            {
                                // Without pallet rotation detection, a mismatched pallet at the
                                // destination is not blocked. It adds a flat 1000 instead, using
                                // the same 3-unit tolerance and opposite-angle tolerance as above.
                                if (decision.Info.CurPath.OutStation.CargoAreas?.Count > 0 & withcargo)
                                {
                                    var diff = Math.Abs(GeometryHelper.StdDiff2Angle(decision.Info.CurPath.OutStation.CargoPalletAngle, decision.TargetPalletAngle).angle);
                                    if (Math.Abs(diff) > 3 && Math.Abs(diff - 180) > 3)
                                    {
                                        result += 1000;
                                    }
                                }
                            }
                        }
                        if (withcargo)
                        {
                            // A pallet turn at the start station of up to 1 radian is represented
                            // by one footprint at the current pallet angle. Larger turns are
                            // sampled below.
                            if (Math.Abs(decision.PalletRotateRadian) <= 1)
                            {
                                //这里是关键
                                CargoAreasLockArea(vivi.Parent, areastest, agv, GeometryHelper.AngleToRadian(decision.Info.CurPalletAngle), pathDir.InStation.View.KeyPoint);
                                vivi.Parent.CalcCargoAreaLockCount++;
                                vivi.Parent.CalcAreaLockCount++;
                            }
                            else
                            {
                                // Same stepping as the destination sweep, starting at the current
                                // pallet angle. A turn of 2.0 radians with a step of about 0.524
                                // leaves 2.0, 1.476, 0.953 and then 0.429. The last is below one
                                // step, so samples are taken at the current angle, +30 and +60.
                                var step = decision.PalletRotateRadian > 0 ? GeometryHelper.AngleToRadian(30) : -GeometryHelper.AngleToRadian(30);
                                var total = Math.Abs(decision.PalletRotateRadian);
                                var temp = GeometryHelper.AngleToRadian(decision.Info.CurPalletAngle);
                                while (total > 0)
                                {
                                    if (total - step < 0)
                                    {
                                        break;
                                    }

                                    //这里是关键
                                    CargoAreasLockArea(vivi.Parent, areastest, agv, temp, pathDir.InStation.View.KeyPoint);


                                    vivi.Parent.CalcCargoAreaLockCount++;
                                    vivi.Parent.CalcAreaLockCount++;
                                    total -= Math.Abs(step);
                                    temp += step;
                                }
                            }
                        }
                        List<(int x, int y)> areasRotate = new List<(int x, int y)>();
                        // The body turns in place at the start station. Its cells are looked up in
                        // the long-lived cache first (the first method) and computed only when
                        // nothing is found (the second method).
                        if (decision.NeedRotate)
                        {
                            //第一个方法
                            if (agv.AgvType?.Name.IsNotNullOrEmpty() == true)
                            {
                                // A static cache shared across all collections, keyed by the start
                                // station, the start heading truncated to an int, the turn
                                // truncated to an int, the vehicle type name and whether the
                                // vehicle is loaded. Each record holds whether a conflicting lock
                                // existed when it was stored, the swept cells, and the list of
                                // those conflicting locks.
                                var cachedataslt = Agv.NavigateCache.LongTimeRotateAreaLockCache.GetRecord(pathDir.InStation, (int)(decision.Info.CurAgvAngle - decision.RotateAngle), (int)decision.RotateAngle, agv.AgvType?.Name, withcargo);
                                if (cachedataslt is not null)
                                {
                                    //载箱车和空载车使用两份缓存有不冲突的情况
                                    if (cachedataslt?.Item1 == true)
                                    {
                                        // Uses the conflicts saved with the record; it does not
                                        // test again. If every saved conflict is a cargo-area
                                        // lock, a loaded vehicle is blocked, and an unloaded
                                        // vehicle outside shuttle mode adds CollisionRatio. Any
                                        // other saved conflict blocks the move.
                                        if (cachedataslt?.Item3?.Where(x => x.IsCargoAreaLock)?.Count() == cachedataslt?.Item3.Count)
                                        {
                                            if (withcargo)
                                            {
                                                result = null;
                                                return result;
                                            }
                                            else if (!agv.EnableShuttleCarMode)
                                            {
                                                result += agv.CollisionRatio;
                                            }
                                        }
                                        else
                                        {
                                            result = null;
                                            return result;
                                        }
                                    }

                                    // Reuses the cached cells. An empty list falls through to the
                                    // computation below.
                                    areasRotate = cachedataslt?.Item2?.ToList();
                                }
                            }

                            //第二个方法
                            if (areasRotate == null || areasRotate.Count == 0)
                            {
                                // The start heading is the current heading minus the turn, so the
                                // sweep ends at the vehicle's current heading. Through its total
                                // argument this call also appends the cells to areastest.
                                areasRotate = RectRotateGetAreas(vivi.Parent, areastest, agv, GeometryHelper.AngleToRadian(decision.Info.CurPalletAngle), decision.RotateWith, pathDir.InStation.View.KeyPoint, width, height, GeometryHelper.AngleToRadian((decision.Info.CurAgvAngle - decision.RotateAngle)), decision.Relation, GeometryHelper.AngleToRadian(decision.RotateAngle), offsetH: agvview.SensorOffsetH, offsetV: agvview.SensorOffsetV);

                                if (agv.AgvType?.Name.IsNotNullOrEmpty() == true)
                                {
                                    // Before storing, finds lock collections that have an Item,
                                    // are not rotation-only, share the network and overlap the
                                    // swept cells. The result is saved with the cells, so later
                                    // lookups at the same key reuse this conflict list.
                                    var hitTestBound = AreaList.GetBound2(areasRotate);
                                    var cmd = RouteHelper.AreaLockCollections.Where(x =>
                                    {
                                        if (x != null && x.Item != null && !x.OnlyWithRotate)
                                            if (x.Network == pathDir?.Path?.Model.Network)
                                                if (x.Bound.IntersectsWith(hitTestBound))
                                                    return x.Areas.Intersect(areasRotate).Any();

                                        return false;
                                    });

                                    bool haveCmd = false;
                                    if (cmd.Any())
                                        haveCmd = true;

                                    Agv.NavigateCache.LongTimeRotateAreaLockCache.Add(pathDir.InStation, (int)(decision.Info.CurAgvAngle - decision.RotateAngle), (int)decision.RotateAngle, agv.AgvType?.Name, withcargo, (haveCmd, areasRotate, cmd.ToList()));
                                }
                            }

                            // Cells from the cache branch enter areastest only at this point. The
                            // computed branch has already added them once through
                            // RectRotateGetAreas.
                            areastest.AddRange(areasRotate);

                            vivi.Parent.CalcAreaLockCount++;
                        }

                        IPath path = pathDir.Path;

                        // The sampling step along the path; GetMinDisStep explains how it is
                        // chosen.
                        double dist = GetMinDisStep(agv, path, withcargo, width, height);

                        List<(int x, int y)> areasPath = new List<(int x, int y)>();


                        // An unloaded vehicle sweeps its body rectangle. Its cells are cached by
                        // path, start station, current heading, work angle and vehicle type, and
                        // the saved conflicts are handled exactly as in the rotation cache.
                        if (withcargo == false)
                        {
                            if (agv.AgvType?.Name.IsNotNullOrEmpty() == true)
                            {
                                var cachedata = Agv.NavigateCache.PathAreaLockCacheNoCargo.GetRecord(path, pathDir.InStation, (int)decision.Info.CurAgvAngle, (int)(decision.WorkAngle.Value), agv.AgvType?.Name);
                                if (cachedata is not null)
                                {
                                    if (cachedata?.Item1 == true)
                                    {
                                        if (cachedata?.Item3?.Where(x => x.IsCargoAreaLock)?.Count() == cachedata?.Item3.Count)
                                        {
                                            if (withcargo)
                                            {
                                                result = null;
                                                return result;
                                            }
                                            else if (!agv.EnableShuttleCarMode)
                                            {
                                                result += agv.CollisionRatio;
                                            }
                                        }
                                        else
                                        {
                                            result = null;
                                            return result;
                                        }
                                    }

                                    areasPath = cachedata?.Item2?.ToList();
                                }
                            }

                            if (areasPath == null || areasPath.Count == 0)
                            {
                                // Samples the body every dist pixels from the start station, then
                                // once more at the exact end. A path of length 250 with dist 100
                                // gives samples at 0, 100, 200 and 250, so the end is always
                                // covered.
                                for (var i = 0.0; i < path.PathLength; i += dist)
                                {
                                    path.GetPosAndTangent(pathDir.InStation.View.KeyPoint, i, out var pos, out var tangent);
                                    RectGetAreas(vivi.Parent, agv, areasPath, pos, width, height, tangent, GeometryHelper.AngleToRadian((decision.WorkAngle.Value)), offsetH: agvview.SensorOffsetH, offsetV: agvview.SensorOffsetV);
                                    vivi.Parent.CalcAreaLockCount++;
                                }

                                path.GetPosAndTangent(pathDir.InStation.View.KeyPoint, path.PathLength, out var endpos, out var endtangent);
                                RectGetAreas(vivi.Parent, agv, areasPath, endpos, width, height, endtangent, GeometryHelper.AngleToRadian((decision.WorkAngle.Value)), offsetH: agvview.SensorOffsetH, offsetV: agvview.SensorOffsetV);
                                vivi.Parent.CalcAreaLockCount++;

                                // Stores the swept cells with the conflicting locks that are
                                // current now, under the same rules as the rotation cache.
                                if (agv.AgvType?.Name.IsNotNullOrEmpty() == true)
                                {
                                    var hitTestBound = AreaList.GetBound2(areasPath);
                                    var cmd = RouteHelper.AreaLockCollections.Where(x =>
                                    {
                                        if (x != null && x.Item != null && !x.OnlyWithRotate)
                                            if (x.Network == pathDir?.Path?.Model.Network)
                                                if (x.Bound.IntersectsWith(hitTestBound))
                                                    return x.Areas.Intersect(areasPath).Any();

                                        return false;
                                    });

                                    bool haveCmd = false;
                                    if (cmd.Any())
                                        haveCmd = true;

                                    Agv.NavigateCache.PathAreaLockCacheNoCargo.Add(path, pathDir.InStation, (int)decision.Info.CurAgvAngle, (int)(decision.WorkAngle.Value), agv.AgvType?.Name, (haveCmd, areasPath, cmd.ToList()));
                                }
                            }
                        }
                        else
                        {
                            //在站点点位生成区域
                            double angle2 = 0;
                            // A loaded vehicle sweeps only its cargo. The heading is the pallet
                            // angle after the planned pallet turn, plus the path's turn relative
                            // to its first tangent. A left (anticlockwise) turn counts as
                            // negative: pallet 10 on a path that bends 20 to the left gives a
                            // footprint at -10. So the cargo follows the path's curve.
                            angle2 = decision.Info.CurPalletAngle + GeometryHelper.RadianToAngle(decision.PalletRotateRadian);
                            double? startpathangle = null;

                            for (var i = 0.0; i < path.PathLength; i += dist)
                            {
                                path.GetPosAndTangent(pathDir.InStation.View.KeyPoint, i, out var pos, out var tangent);
                                if (startpathangle == null)
                                    startpathangle = tangent;
                                var turn = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle(startpathangle.Value), GeometryHelper.RadianToAngle(tangent));
                                var relativeangle = turn.angleRelation == GeometryHelper.AngleRelation.Anticlockwise_Left ? -turn.angle : turn.angle;

                                CargoAreasLockArea(vivi.Parent, areasPath, agv, GeometryHelper.AngleToRadian(angle2) + GeometryHelper.AngleToRadian(relativeangle), pos);
                                vivi.Parent.CalcCargoAreaLockCount++;
                                vivi.Parent.CalcAreaLockCount++;

                            }

                            //强制判断路径终点锁定方案
                            path.GetPosAndTangent(pathDir.InStation.View.KeyPoint, path.PathLength, out var endPos, out var endTangent);
                            // The end sample applies the same relative-turn rule to the tangent at
                            // the path's full length.
                            var endTurn = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle(startpathangle.Value), GeometryHelper.RadianToAngle(endTangent));
                            var endRelativeAngle = endTurn.angleRelation == GeometryHelper.AngleRelation.Anticlockwise_Left ? -endTurn.angle : endTurn.angle;

                            CargoAreasLockArea(vivi.Parent, areasPath, agv, GeometryHelper.AngleToRadian(angle2) + GeometryHelper.AngleToRadian(endRelativeAngle), endPos);
                            vivi.Parent.CalcCargoAreaLockCount++;
                            vivi.Parent.CalcAreaLockCount++;
                        }
                        // Builds the full set of claimed cells and one bounding box, which
                        // prefilters every lock collection below.
                        areastest.AddRange(areasPath);
                        boundtest = AreaList.GetBound2(areastest);
                        var network = pathDir?.Path?.Model.Network;

                        // Skips null collections, collections owned by this vehicle, collections
                        // with BoolCache1 set, and collections on another network.
                        foreach (var lockareacol in RouteHelper.AreaLockCollections)
                        {
                            if (lockareacol is null || lockareacol.Agv == agv) continue;
                            if (lockareacol.BoolCache1 || lockareacol.Network != network) continue;

                            // Row-span containment: a locked cell counts as inside when its x lies
                            // between the lowest and highest x of this move's cells in the same
                            // row. For example, if this move's cells in row 5 are x = 3 and x = 9,
                            // a locked cell at (6, 5) is inside even though no claimed cell
                            // matches it exactly. Being inside blocks the move without caching.
                            if (lockareacol.NeedInsideTest && lockareacol.Bound.IntersectsWith(boundtest))
                            {
                                bool inside = false;
                                using var enm = lockareacol.Areas.GetEnumerator();
                                while (enm.MoveNext())
                                {
                                    var area = enm.Current;

                                    var tempseg = areastest.Where(x => x.Item2 == area.Item2).ToList();
                                    if (tempseg.Count > 0)
                                    {
                                        var min = tempseg.MinBy(x => x.Item1).x;
                                        var max = tempseg.MaxBy(x => x.Item1).x;
                                        if (area.Item1 >= min && area.Item1 <= max)
                                        {
                                            inside = true;
                                            break;
                                        }
                                    }
                                }
                                if (inside)
                                {
                                    result = null;
                                    return result;
                                }
                            }

                            // Exact overlap between the claimed cells and the collection's cached
                            // cells. Which branch handles it depends on the kind of lock.
                            if (lockareacol.Bound.IntersectsWith(boundtest) && AreaLockHelper.Intersect(areastest, lockareacol.AreasCache))
                            {
                                // A route lock that is neither rotation-only nor a cargo lock
                                // blocks outright, and the null is cached.
                                if (lockareacol.Item != null && !lockareacol.OnlyWithRotate && !lockareacol.IsCargoAreaLock)
                                {
                                    result = null;
                                    vivi.Parent.Cache.RatiosCache?.Add(agv, pathDir, decision.Info.CurAgvAngle, decision.WorkAngle, decision.RotateAngle, decision.NeedRotate, decision.Info.CurPalletAngle, decision.PalletRotateRadian, result);
                                    return result;
                                }
                                else if (lockareacol.Item != null && lockareacol.OnlyWithRotate && decision.NeedRotate)
                                {
                                    // A rotation-only lock matters only if the turn-in-place cells
                                    // overlap it. The cost is then replaced outright with 100000,
                                    // or with the vehicle's OnlyWithRotateRatio when set, where -1
                                    // becomes null. This return is not cached.
                                    var kvp = AreaList.GetBound2(areasRotate);
                                    if (lockareacol.Bound.IntersectsWith(kvp) && AreaLockHelper.Intersect(areasRotate, lockareacol.AreasCache))
                                    {
                                        double? ratiotem = 100 * 1000;
                                        if (agv?.OnlyWithRotateRatio is not null)
                                            ratiotem = agv.OnlyWithRotateRatio == -1 ? null : agv.OnlyWithRotateRatio;


                                        result = ratiotem;
                                        return result;
                                    }
                                }
                                else
                                {
                                    // An unowned cargo-area lock blocks a loaded vehicle. An
                                    // unloaded vehicle adds CollisionRatio unless it runs in
                                    // shuttle mode.
                                    if (lockareacol.Agv is null && lockareacol.IsCargoAreaLock)
                                    {
                                        if (withcargo)
                                        {
                                            result = null;
                                            return result;
                                        }
                                        else if (!agv.EnableShuttleCarMode)
                                        {
                                            result += agv.CollisionRatio;
                                        }
                                    }

                                    // Other vehicles are split three ways: waiting with a cached
                                    // route, moving with tasks, or neither. A penalty applies only
                                    // when this is not the first navigation or caching is off.
                                    if (lockareacol.Agv != null)
                                    {
                                        //对于气泡等待中的小车计算冲突率
                                        if (lockareacol?.Agv?.CacheRoute != null && lockareacol.Agv.Waiting)
                                        {
                                            // Keeps the first waiting vehicle met on this path
                                            // direction; later waiting blockers do not overwrite
                                            // it.
                                            if (pathDir.CollisionByWaittingAgv == null)
                                                pathDir.CollisionByWaittingAgv = lockareacol.Agv;

                                            if (!vivi.Parent.FirstNavigate || notCache)
                                            {
                                                if (lockareacol.IsAgvBound)
                                                {
                                                    // Scaled by GetTrafficRatio, so a vehicle stuck for
                                                    // 7 units weighs seven times CollisionBlockAgvRatio.
                                                    // Only collections marked IsAgvBound add this term.
                                                    result += agv.CollisionBlockAgvRatio * (GetTrafficRatio(lockareacol.Agv));
                                                }
                                            }
                                        }
                                        //对于正在执行移动中的小车计算冲突率
                                        else if (lockareacol?.Agv?.Tasks?.Count > 0 && lockareacol?.Agv?.CacheRoute is not null && !lockareacol.Agv.Waiting)
                                        {
                                            if (!vivi.Parent.FirstNavigate || notCache)
                                            {
                                                if (lockareacol.RouteItem != null)
                                                {
                                                    // PassRatioAdd returning true means the moving
                                                    // vehicle is not counted as in the way, so no
                                                    // penalty is added.
                                                    if (!PassRatioAdd(pathDir, agv, new List<BradeZo.Model.Interface.IAgv>() { lockareacol.Agv }))
                                                    {
                                                        result += agv.CollisionRunAgvRatio;
                                                    }
                                                }
                                            }
                                        }
                                        //冲突小车登陆点保护区域，忽略冲突区域
                                        else
                                        {
                                            if (!vivi.Parent.FirstNavigate || notCache)
                                            {
                                                // With push enabled, a blocking vehicle that is
                                                // neither waiting nor moving costs a tenth of
                                                // CollisionRatio.
                                                if (BradeZo.Model.Global.Instance.EnablePush)
                                                {
                                                    result += agv.CollisionRatio / 10;
                                                }
                                                else
                                                {
                                                    result += agv.CollisionRatio;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Station-level checks run only when collision areas are disabled globally, as a
                // coarser replacement for the cell sweep. Both the start and end stations are
                // checked.
                if (agv.GoToRule == Agv.AgvAPI.GoToRule.HighestEfficiency)
                {
                    List<IStation> statest = new List<IStation>();
                    statest.Add(pathDir.InStation);
                    statest.Add(pathDir.OutStation);
                    bool fined = false;
                    foreach (var item in statest)
                    {
                        if (!BradeZo.Model.Global.Instance.EnableCollisionArea)
                        {
                            if (!vivi.Parent.FirstNavigate || notCache)
                            {
                                // The station counts when another vehicle holds its point and is
                                // either waiting or has no current route. A vehicle that
                                // PassRatioAdd accepts adds nothing.
                                if (item.ResPoint.IsLock && item.ResPoint.LockAgv != agv && (item?.ResPoint?.LockAgv?.Waiting == true || item?.ResPoint?.LockAgv?.CurRoute == null))
                                {
                                    if (item?.ResPoint?.LockAgv?.Waiting == true && pathDir.CollisionByWaittingAgv == null)
                                        pathDir.CollisionByWaittingAgv = item?.ResPoint?.LockAgv;

                                    fined = PassRatioAdd(pathDir, agv, new List<BradeZo.Model.Interface.IAgv>() { item.ResPoint.LockAgv });

                                    if (!fined)
                                    {
                                        if (item?.ResPoint?.LockAgv?.Waiting == true)
                                            result += agv.CollisionBlockAgvRatio * GetTrafficRatio(item.ResPoint?.LockAgv); //目标点被其他小车阻挡，等待小车
                                        else
                                            result += agv.CollisionRunAgvRatio; //目标点有其他小车正在工作中，可以等待一段时间后重试
                                    }
                                }

                                // Each stopped vehicle on either station adds 1 when push is
                                // enabled, and the full block ratio when it is not.
                                if (RouteHelper.HaveOtherAgvNotMoving(item.AgvOns, agv))
                                {
                                    if (BradeZo.Model.Global.Instance.EnablePush)
                                        result += 1;
                                    else
                                        result += agv.CollisionBlockAgvRatio;
                                }
                            }
                        }
                    }
                }
                if (agv.GoToRule == Agv.AgvAPI.GoToRule.HighestEfficiency)
                {
                    if (!vivi.Parent.FirstNavigate || notCache)
                    {
                        //最终在其它小车锁定的点停下等待
                        if (!BradeZo.Model.Global.Instance.EnableCollisionArea)
                        {
                            // Each route item of another vehicle that targets the end station adds
                            // one CollisionRatio, so two such items add twice the ratio.
                            if (pathDir.OutStation.ResPoint.AsTargetRouteItems.Count > 0 && pathDir.OutStation.ResPoint.AsTargetRouteItems.WhereAny(x => x?.Parent?.Agv != agv))
                            {
                                result += agv.CollisionRatio * pathDir.OutStation.ResPoint.AsTargetRouteItems.Where(x => x?.Parent?.Agv != agv).Count();
                            }

                            //注意车头避免对冲
                            var sameRouteCount = RouteWithHelper.RouteWithHaveSameDirection(pathDir.Path.RouteWiths, agv, pathDir?.Path, pathDir.InStation);

                            // When any same-direction route is found, the penalty is scaled by the
                            // path's total RouteWiths count, not by the number found.
                            if (sameRouteCount.Count > 0)
                            {
                                result += (pathDir.Path.RouteWiths.Count * agv.SameDirectionRouteRatio);
                            }
                        }
                    }
                }
                //注意车头避免对冲
                var diffDirectionCount = RouteWithHelper.RouteWithHaveCollision(pathDir.Path.RouteWiths, agv, pathDir?.Path, pathDir.InStation);
                // Applies under every GoToRule and cache mode. Each opposing route on the path
                // adds DiffDirectionRouteRatio.
                if (diffDirectionCount.Count > 0)
                {
                    int count = diffDirectionCount.Count;
                    result += (agv.DiffDirectionRouteRatio * count);
                }
                if (!vivi.Parent.FirstNavigate || notCache)
                {
                    if (pathDir.Path.Model is IPathModel pathmodel)
                    {
                        // The path model's multiplier applies only when it is positive and not 1.
                        // A zero cost is first raised to 1, so a free path still gets ratio 1.5 →
                        // 1.5, and a cost of 4 becomes 6. A null cost stays null.
                        if (pathmodel?.PathAdditionRatio > 0 && pathmodel?.PathAdditionRatio != 1)
                        {
                            result = result == 0 ? 1 : result;
                            result *= pathmodel.PathAdditionRatio;
                        }
                    }
                }

                // Counts how many times the full calculation ran, as opposed to being served from
                // the cache.
                if (vivi.Parent.Cache != null)
                    vivi.Parent.Cache.CalcCount++;

                if (agv.GoToRule == Agv.AgvAPI.GoToRule.HighestEfficiency)
                {
                    // Stores the result only outside the first navigation, matching the phase in
                    // which the conditional penalties above are applied.
                    if (vivi.Parent.FirstNavigate == false)
                    {
                        vivi.Parent.Cache?.RatiosCache?.Add(agv, pathDir, decision.Info.CurAgvAngle, decision.WorkAngle, decision.RotateAngle, decision.NeedRotate, decision.Info.CurPalletAngle, decision.PalletRotateRadian, result);
                    }
                }

                return result;
            });
            // Activates the API registered under the same name string used in the factory call
            // above.
            RouteAPIHelper.RouteAPIActive<RouteRatios>("默认");
        }
        /// <summary>
        /// Turns how long a vehicle has been jammed into a multiplier of at least 1. A null or
        /// non-waiting vehicle gives 1. A waiting one gives its jam time truncated to an int, so
        /// 7.9 gives 7 and 0.4 is raised to 1.
        /// </summary>
        public int GetTrafficRatio(BradeZo.Model.Interface.IAgv agv)
        {
            if (agv is null)
                return 1;

            if (!agv.Waiting)
                return 1;

            var smalltime = (int)agv.TrafficJamTimeReal;
            if (smalltime < 1)
                smalltime = 1;

            return smalltime;
        }
        /// <summary>
        /// Curved paths use the vehicle's AreaLockCalcDist unless it is -1 or 0. Straight paths use
        /// the shorter vehicle side, raised to the shorter cargo side when loaded.
        /// </summary>
        public double GetMinDisStep(BradeZo.Model.Interface.IAgv agv, IPath path, bool haveCargo, double width, double height)
        {
            // Starts from the shorter of the pixel width and height, for example 40 for a 40 by 60
            // body.
            double dist = width < height ? width : height;
            if (path is BezierView || path is ArcView || path is PolygonView)
            {
                // Uses the absolute value, so any negative setting other than -1 still takes
                // effect. A setting of -1, or one that converts to 0 pixels, keeps the body size.
                if (agv.AreaLockCalcDist != -1 && API.ToPixelSize(Math.Abs(agv.AreaLockCalcDist)) > 0)
                    dist = API.ToPixelSize(Math.Abs(agv.AreaLockCalcDist));
            }
            else
            {
                if (haveCargo)
                {
                    double kx = 1;
                    double widthforself = 1, lengthforself = 1;
                    // The widest and the tallest cargo entries may be different entries. Each is
                    // measured separately.
                    var maxwidth = agv.CargoAreas.MaxBy(x => x.Info.Size.Width).Info;
                    var maxheight = agv.CargoAreas.MaxBy(x => x.Info.Size.Height).Info;
                    if (!maxwidth.UseRealSize)
                    {
                        // Sizes not given in real units are scaled by the view's size divided by
                        // 50. A view width of 100 doubles a cargo width of 30 to 60.
                        kx = (agv.View as AgvView).Size.Width / 50.0;
                        widthforself = maxwidth.Size.Width * kx;
                    }
                    else
                        widthforself = API.ToPixelSize(maxwidth.RealSize.Width);

                    if (!maxheight.UseRealSize)
                    {
                        kx = (agv.View as AgvView).Size.Height / 50.0;
                        lengthforself = maxheight.Size.Length * kx;
                    }
                    else
                        lengthforself = API.ToPixelSize(maxheight.RealSize.Length);


                    // Takes the shorter cargo side and uses it only if it is larger than the body
                    // step. A 60 by 80 cargo on a 40-pixel body raises the step to 60.
                    var distforself = widthforself < lengthforself ? widthforself : lengthforself;

                    dist = distforself > dist ? distforself : dist;
                }
            }
            return dist;
        }

        /// <summary>
        /// Returns true when none of the listed vehicles is treated as in the way, in which case
        /// callers skip the collision penalty. Any exception returns false.
        /// </summary>
        public bool PassRatioAdd(IPathDir pathDir, BradeZo.Model.Interface.IAgv agv, IEnumerable<BradeZo.Model.Interface.IAgv> agvs)
        {
            var boolvalue = true;
            List<IStation> stas = new List<IStation>() { pathDir.InStation, pathDir.OutStation };
            try
            {
                foreach (var item in agvs)
                {
                    //等待足够长时间不管
                    if (item is not null && item.Waiting && item.TrafficJamTimeReal >= 10)
                        return false;

                    if (item is null)
                        continue;


                    // A moving vehicle within 5 world units (Manhattan) of the start station is
                    // ignored.
                    if (!item.Waiting && stas.FirstOrDefault() != null && API.ToWorldSize(GeometryHelper.Manhatten(stas.FirstOrDefault().View.KeyPoint, item.View.KeyPoint)) < 5)
                        continue;

                    if (item == agv)
                        continue;

                    if (item?.CurRoute?.Routes is null)
                        continue;

                    var targetrouteitem = item.CurRoute.Routes;

                    if (item.Waiting && item.TrafficJamTimeReal >= 30)
                        return false;

                    // Uses the first route item of the other vehicle that starts or ends at either
                    // station of this path direction. A vehicle with no such item is ignored.
                    var config = targetrouteitem.Where(x => stas.Contains(x.InStation) ||
                    stas.Contains(x.OutStation)).FirstOrDefault();
                    if (config != null)
                    {
                        var dist = GeometryHelper.Manhatten(config.InStation.View.KeyPoint, item.View.KeyPoint);
                        var dist2 = GeometryHelper.Manhatten(config.InStation.View.KeyPoint, agv.View.KeyPoint);

                        // Compares distances to that item's start station. With the other vehicle
                        // at 10 and this one at 25, the grade is 2.5, so the other vehicle is
                        // ignored as being well ahead. With this one at 15 the grade is 1.5, and
                        // the result becomes false.
                        var grade = dist2 / dist;

                        if (API.ToWorldSize(dist) < 5)
                            continue;

                        if (grade >= 2)
                            continue;

                        boolvalue = false;
                        break;
                    }
                }
            }
            catch
            {
                return false;
            }

            return boolvalue;
        }
        /// <summary>
        /// Clears the registered APIs, so GetRouteAPI returns default until APIs are registered
        /// again.
        /// </summary>
        public void Dispose()
        {
            RouteAPIs.Clear();
        }
        /// <summary>
        /// Reads the shared instance's list, not this object's, and returns the first active entry
        /// that is a T. When none matches, it returns default(T), which is null for reference
        /// types.
        /// </summary>
        public T GetRouteAPI<T>()
        {
            var routeAPI = Instance.RouteAPIs.Where(x => x is T && x.Active).FirstOrDefault();
            if (routeAPI is null)
                return default(T);
            return (T)(object)routeAPI;
        }

        public SmartArray<RouteAPI> RouteAPIs { get; set; } = new SmartArray<RouteAPI>();

        /// <summary>
        /// Equality compares both coordinates. The XOR hash puts (1, 2) and (2, 1) in the same
        /// bucket and sends every (n, n) to 0, which makes only the lookup slower, not wrong.
        /// </summary>
        public class IntPointComparer : IEqualityComparer<(int x, int y)>
        {
            public bool Equals((int x, int y) x, (int x, int y) y)
            {
                return x.x == y.x && x.y == y.y;
            }
            public int GetHashCode((int x, int y) obj)
            {
                return (obj.y ^ obj.x);
            }
        }

        /// <summary>
        /// Same equality as IntPointComparer, but with the tuple's own hash, which separates
        /// swapped coordinates.
        /// </summary>
        internal class MatchingDataComparer : IEqualityComparer<(int x, int y)>
        {
            public bool Equals((int x, int y) x, (int x, int y) y)
            {
                return x.x == y.x && x.y == y.y;
            }

            public int GetHashCode((int x, int y) obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
