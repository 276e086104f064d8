/*
 * Keeps the vehicle's progress along its current route in step with two feeds: distance travelled
 * per tick (DriveDistanceRecv) and reported coordinates (LocationRecv). Coordinates are matched by
 * RefreshLocationFromPoint, first against the current route's stations and unfinished paths, then
 * against every map station and path. The result is passed to RefreshByLocationRecv or
 * NewMarkPointRecv. Both feeds advance CurRouteItem.UseRatio under lockCurrentRoutes, move the
 * view and, when cargo is loaded, turn the pallet through ChangePalletAngle. The GetMapping
 * helpers swap system map items for their counterparts in PrivateMapNetwork, matched by
 * MarkPointValueMirror, so geometry comes from the vehicle's own map.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetMethodNode;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.Simulator;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    public partial class Agv
    {
        /// <summary>
        /// Turns the carried pallet by the vehicle's heading change. diffRadian is the new vehicle
        /// heading, compared against the current path's entry angle relative to the work angle.
        /// </summary>
        public void ChangePalletAngle(double diffRadian)
        {
            // Only acts when at least one cargo area holds children, meaning cargo is on board.
            if (CargoAreas?.Where(x => x.Children?.Count > 0).Any() == true)
            {
                Decision? decision = this?.CurRouteItem?.Decision;
                if (decision != null)
                {
                    if (decision.Info.CurPath != null)
                    {
                        // Entry angle of the path in the vehicle frame, normalised by AngleStd, in
                        // degrees.
                        double inAngle = GeometryHelper.AngleStd(decision.Info.CurPath.InAngle - decision.WorkAngle!.Value);
                        // Yields the size of the difference between heading and entry angle, plus
                        // whether it turns anticlockwise (left) or clockwise.
                        var diffAngle = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle(diffRadian), inAngle);
                        var curPalletAngle = decision.TargetPalletAngle;
                        // With no planned pallet rotation, the pallet's current angle is the base.
                        // Otherwise the planned target angle is the base.
                        if (decision.PalletRotateRadian == 0)
                            curPalletAngle = decision.Info.CurPalletAngle;
                        // With no planned rotation, a heading within 0.5 degrees of the entry
                        // direction or its reverse needs no pallet turn. For example, a difference
                        // of 179.7 degrees returns here.
                        if (decision.PalletRotateRadian == 0 && (Math.Abs(diffAngle.angle - 0d) < 0.5 || Math.Abs(diffAngle.angle - 180d) < 0.5))
                        {
                            return;
                        }

                        // Left turns add the difference and right turns subtract it. For example,
                        // a base of 90 with a 30 degree anticlockwise difference gives 120;
                        // clockwise gives 60.
                        double targetPalletAngle = curPalletAngle + (diffAngle.angleRelation == GeometryHelper.AngleRelation.Anticlockwise_Left ? diffAngle.angle : -diffAngle.angle);
                        // The animation target is built in radians from the pallet angle in
                        // degrees.
                        PalletAnimateMove((View.KeyPoint, GeometryHelper.AngleToRadian(targetPalletAngle), AnimateFrameRate));
                    }
                }
            }
        }

        /*积算距离值函数*/
        public void DriveDistanceRecv(double distance)
        {
            // Counts calls and flags a trigger in the docking statistics when an entry for this
            // method exists.
            if (DockingInfoEntity["DriveDistanceRecv"] != null)
            {
                DockingInfoEntity["DriveDistanceRecv"].Count++;//统计次数+1
                DockingInfoEntity["DriveDistanceRecv"].Trigger = true;//触发状态改变

            }




            // Every received distance is logged, even one that is later ignored.
            API.APICallRecordCollections.AddAPICallRecord(nameof(DriveDistanceRecv), "接收到单位时间移动距离", distance.ToString());

            // In the virtual simulator, movement is held back while the vehicle or its pallet
            // still has to rotate at the start of a route item.
            if (Global.Instance.SimulatorEnable &&
                Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
            {
                // Set when the pallet differs from its planned target angle by more than 3
                // degrees.
                bool needWaitFitTicket = false;

                // A missing Decision compares as not equal to 0 and enters this branch, where
                // Decision is then dereferenced.
                if (CurRouteItem != null && CurRouteItem?.Decision?.PalletRotateRadian != 0)
                {
                    var diff =
                        GeometryHelper.StdDiff2Angle(CurRouteItem.Decision!.TargetPalletAngle, CargoPalletAngle)
                            .angle;
                    if (Math.Abs(diff) > 3)
                        needWaitFitTicket = true;
                }

                // The hold applies only within the first 5 percent of the route item. For example,
                // UseRatio 0.03 with NeedRotate set returns while the simulator still has a
                // rotation pending.
                if (((CurRouteItem?.Decision?.NeedRotate == true) || needWaitFitTicket) && CurRouteItem.UseRatio <= 0.05)
                {
                    if (AgvVirtual.NeedRotateAngle != null || needWaitFitTicket)
                        return;
                }
            }

            // Without an active route there is nothing to advance.
            if (CurRoute != null)
            {
                // Virtual path segments are not advanced by driven distance.
                if (CurRouteItem?.Path.IsVirtual == true)
                {
                    return;
                }

                // Driven distance is in physical units. Ratios are kept in pixels, so it is
                // converted first.
                double value = BradeZo.Model.API.ToPixelSize(distance);
                // The same lock guards the route scan in RefreshLocationFromPoint, so ratio
                // updates and matching don't interleave.
                lock (lockCurrentRoutes)
                {
                    // Zero or negative distances are ignored, so the ratio never moves backwards
                    // here.
                    if (CurRouteItem != null && value > 0)
                    {
                        // The distance is added as a fraction of the item's pixel length. For
                        // example, 20 px on a 200 px item moves UseRatio from 0.4 to 0.5. No clamp
                        // to EndRatio is applied on this path.
                        CurRouteItem.UseRatio += value / CurRouteItem.Length;//同步AGV驱动的使用距离
                        // With the manual move handler active, only the ratio changes and the view
                        // is left as it is.
                        if (!Global.Instance.MoveHandler)
                        {
                            // GetPosition returns the point at the current ratio (Item1) and the
                            // path tangent angle (Item2).
                            var info = CurRouteItem.GetPosition();
                            // 定义当前小车的角度
                            double angle = 0;
                            // While a pass movement whose name contains 漂移 is in effect, the
                            // vehicle holds the decision's target heading. Otherwise it follows
                            // the path tangent plus the work angle.
                            if (CurRouteItem.Decision.PassMovements.Count > 0 &&
                                CurRouteItem.Decision.PassMovements.Where(x => x.Name.Contains("漂移")).Any())
                                angle = GeometryHelper.AngleToRadian(CurRouteItem.Decision.TargetAgvAngle);
                            else
                                angle = GeometryHelper.AngleToRadian(CurRouteItem.Decision.WorkAngle!.Value + info.Item2);

                            // Lock areas are recalculated before the view moves.
                            SafeCalcLockAreas();
                            var calc = false;
                            // Paths marked DontCalcStationInfo keep the current heading and skip
                            // the view animation and pallet turn below.
                            if (CurRouteItem?.Path?.DontCalcStationInfo == true)
                            {
                                angle = View.Radian;
                                calc = true;
                            }

                            if (!calc)
                            {
                                // Animates to the new point. When pallet rotation follows
                                // detection, the pallet is turned against the new heading.
                                View.AnimateMove((View.KeyPoint, info.Item1, angle, AnimateFrameRate));
                                // 如果存在货物
                                if (EnablePalletRotateWithDetect)
                                    ChangePalletAngle(angle);
                            }
                        }



                        // The location becomes a mark point only when UseRatio exactly equals
                        // EndRatio. Any other value, including an overshoot, stays OnPath.
                        if (CurRouteItem != null)
                        {
                            if (CurRouteItem?.UseRatio != CurRouteItem.EndRatio)
                                Location.SetLocation(LocationInfo.LocationTypeEnum.OnPath, null, CurRouteItem?.Path);
                            else
                            {
                                Location.SetLocation(LocationInfo.LocationTypeEnum.OnMarkPoint,

                                    CurRouteItem?.OutStation?.MarkPoint, null);
                            }
                        }

                        // Recomputes the route-level progress from the current item, then runs the
                        // forward check.
                        if (CurRoute != null)
                            CurRoute.Radio = CurRoute.GetRatio(CurRouteItem);
                        FrontPBSCheck();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the fitting tolerance in physical units; callers convert it to pixels. A path's
        /// SpecialFittingThreshold wins only when it is above 0.02. Otherwise the default
        /// FittingThreshold is used.
        /// </summary>
        public double GetCurrentFittingThreshold()
        {
            try
            {
                // On a path, that path's special threshold is used. At a mark point, the first
                // related path whose special threshold exceeds 0.02 is used.
                if (Location?.OnPath != null)
                {
                    if ((Location?.OnPath?.Model as IPathModel)?.SpecialFittingThreshold > 0.02)
                    {
                        return (Location?.OnPath?.Model as IPathModel).SpecialFittingThreshold;
                    }
                }
                else if (Location?.OnMarkPoint != null && Location?.OnMarkPoint?.RelationSta?.PathInfos?.Where(x => (x.PathModel as IPathModel).SpecialFittingThreshold > 0.02)?.FirstOrDefault() is IOnPathInfo info)
                {

                    return (info.PathModel as IPathModel).SpecialFittingThreshold;
                }
            }
            catch
            {

            }

            // Also reached when a lookup above throws, since the catch swallows the exception.
            return FittingThreshold;
        }

        /*积算点查找*/
        [LowCodeMethod("接收到的位置信息", "空", new string[] { "XY坐标POINT" })]
        public void LocationRecv(Point point)
        {
            // Counts calls and flags a trigger in the docking statistics when an entry for this
            // method exists.
            if (DockingInfoEntity["LocationRecv"] != null)
            {
                DockingInfoEntity["LocationRecv"].Count++;//统计次数+1
                DockingInfoEntity["LocationRecv"].Trigger = true;//触发状态改变

            }



            // Logs the coordinate rounded to three decimals.
            API.APICallRecordCollections.AddAPICallRecord(nameof(LocationRecv), "接收坐标", $"X:{Math.Round(point.X, 3)}, Y:{Math.Round(point.Y, 3)}");

            // The raw point is stored for recording and in AgvInfo before any matching.
            if (Global.Instance.Record) Record_Location = point;

            AgvInfo.Location = point;
            // With the manual move handler active, the point is stored but route progress is not
            // updated.
            if (Global.Instance.MoveHandler) return;

            // On the last item of the cached route, arrival is judged directly against the item's
            // out station. This finishes the route without path matching.
            if (CurRouteItem?.EqualsWithCloneFrom(CacheRoute?.Routes?.LastOrDefault()) == true)
            {
                var info = BradeZo.Model.API.ToSystemCoordinate(this, point);


                if (CurRouteItem.OutStation is var outMarkPoint && outMarkPoint != null)
                {
                    // Arrival tolerance is twice the fitting threshold in pixels. For example, a
                    // 10 px threshold accepts points within 20 px of the out station.
                    if (GeometryHelper.Dist(outMarkPoint.View.KeyPoint, info) <= BradeZo.Model.API.ToPixelSize(GetCurrentFittingThreshold()) * 2)
                    {
                        NewMarkPointRecv(outMarkPoint.MarkPointValueMirror);
                        return;
                    }
                }
            }

            // Classifies the point as on a mark point, on a path, or derailed.
            var pResult = RefreshLocationFromPoint(point);
            if (pResult.Type == LocationInfo.LocationTypeEnum.OnPath)
            {
                ((AgvView)View).MaybeDerail = false;
                // A path hit only advances progress when a route and current item exist.
                if (CurRoute != null && CurRouteItem != null)
                {
                    // Same path as the current item: progress is refreshed from the position.
                    if (CurRouteItem.Path == pResult.Path)
                        RefreshByLocationRecv(pResult);
                    else
                    {
                        // The point lies on a later item of the route. Arrival at that item's in
                        // station is reported first, so the current item moves on before progress
                        // is refreshed.
                        if (CurRoute.GetCurrentRouteItem(pResult!.Path!, true) is var find && find != null)
                        {
                            NewMarkPointRecv(find.InStation.MarkPoint.GetValue().ToString());

                            RefreshByLocationRecv(pResult);

                        }
                        else
                        {
                            // The path is not part of the route. The view follows the point,
                            // keeping the current heading, only when AlwaysUpdateAgvPosition is
                            // set.
                            if (AlwaysUpdateAgvPosition)
                            {
                                if (!Global.Instance.MoveHandler)
                                {
                                    SafeCalcLockAreas();
                                    if (CurRouteItem?.Path?.DontCalcStationInfo != true)
                                        View.AnimateMove((View.KeyPoint, pResult.Position, View.Radian, AnimateFrameRate));
                                }
                            }
                        }
                    }
                }
            }
            else if (pResult.Type == LocationInfo.LocationTypeEnum.OnMarkPoint)
            {
                ((AgvView)View).MaybeDerail = false;
                // A station with a mark point value is treated as reaching that mark point.
                // Otherwise the refresh runs, and it does nothing because a station result carries
                // no RouteItem.
                if (pResult?.Station?.MarkPoint?.GetValue() is var find && find != null)
                    NewMarkPointRecv(pResult.Station.MarkPoint.GetValue().ToString());
                else
                    RefreshByLocationRecv(pResult);
            }
            else
            {
                ((AgvView)View).MaybeDerail = true;
            }

        }

        /// <summary>
        /// Advances the current item's ratio from a matched position. It only acts for results
        /// carrying a RouteItem, which only the route path pass of RefreshLocationFromPoint
        /// supplies.
        /// </summary>
        [LowCodeMethod("刷新接收到的位置信息", "空", new string[] { "位置临时信息" })]
        public void RefreshByLocationRecv(LocationTempInfo locationTempInfo)
        {
            if (locationTempInfo.RouteItem != null)
            {
                double threshold = BradeZo.Model.API.ToPixelSize(GetCurrentFittingThreshold());

                // Projects the position between the item's in and out stations. Item1 is the
                // resulting ratio, or -1 when the point is farther than the threshold.
                var calcValue = locationTempInfo.Path!.PointIsInside(locationTempInfo.Position,
                                locationTempInfo.RouteItem.InStation.Position,
                                locationTempInfo.RouteItem.OutStation.Position,
                                threshold);

                if (CurRoute != null && CurRouteItem != null && calcValue.Item1 != -1)
                {

                    // Progress only moves forward. A ratio below the current UseRatio, such as
                    // from a jittery reading, is ignored.
                    if (calcValue.Item1 >= CurRouteItem.UseRatio)
                    {
                        CurRouteItem.UseRatio = calcValue.Item1;//同步AGV驱动的使用距离
                        if (!Global.Instance.MoveHandler)
                        {
                            var info = CurRouteItem.GetPosition();
                            // 定义当前小车的角度
                            double angle = 0;
                            // Heading rule matches DriveDistanceRecv: a 漂移 pass movement holds the
                            // target heading; otherwise tangent plus work angle.
                            if (CurRouteItem.Decision.PassMovements.Count > 0 &&
                                CurRouteItem.Decision.PassMovements.Where(x => x.Name.Contains("漂移")).Any())
                                angle = GeometryHelper.AngleToRadian(CurRouteItem.Decision.TargetAgvAngle);
                            else
                                angle = GeometryHelper.AngleToRadian(CurRouteItem.Decision.WorkAngle!.Value + info.Item2);
                            SafeCalcLockAreas();
                            bool dontCalcStationInfo = false;
                            if (CurRouteItem?.Path?.DontCalcStationInfo == true)
                            {
                                dontCalcStationInfo = true;
                            }

                            if (!dontCalcStationInfo)
                            {
                                View.AnimateMove((View.KeyPoint, info.Item1, angle, AnimateFrameRate));

                                // 如果存在货物
                                if (EnablePalletRotateWithDetect)
                                    ChangePalletAngle(angle);
                            }
                        }


                        // Clamps overshoot so the equality test below can detect arrival at the
                        // out station.
                        if (CurRouteItem.UseRatio > CurRouteItem.EndRatio)
                            CurRouteItem.UseRatio = CurRouteItem.EndRatio;

                        CurRoute.Radio = CurRoute.GetRatio(CurRouteItem);

                        if (CurRouteItem.UseRatio != CurRouteItem.EndRatio)
                            Location.SetLocation(LocationInfo.LocationTypeEnum.OnPath, null, CurRouteItem.Path);
                        else
                            Location.SetLocation(LocationInfo.LocationTypeEnum.OnMarkPoint, CurRouteItem?.OutStation?.MarkPoint, null);
                        FrontPBSCheck();

                    }
                }
            }
        }

        /// <summary>
        /// Maps a route item to the vehicle's private map. Stations are matched by
        /// MarkPointValueMirror. The path is the first private path whose station infos contain
        /// both stations.
        /// </summary>
        public (IPath?, IStation?, IStation?) GetMappingPrivateMap(IRouteItem item)
        {
            if (PrivateMapNetwork != null)
            {
                var privateInStation = PrivateMapNetwork.Items.Where(x => (x as IStation)?.MarkPointValueMirror == item.InStation.MarkPointValueMirror).FirstOrDefault() as IStation;
                var privateOutStation = PrivateMapNetwork.Items.Where(x => (x as IStation)?.MarkPointValueMirror == item.OutStation.MarkPointValueMirror).FirstOrDefault() as IStation;

                var privatePathModel = PrivateMapNetwork.Items.Where(x =>
                {
                    if (x is IPathModel p)
                    {
                        var path = (p as IItem).View as IPath;

                        Station pathInStation = path.StationInfos?.Select(b => b?.StationModel).Where(f => f?.MarkPointValueMirror == item.InStation.MarkPointValueMirror).FirstOrDefault();
                        Station pathOutStation = path.StationInfos?.Select(b => b?.StationModel).Where(f => f?.MarkPointValueMirror == item.OutStation.MarkPointValueMirror).FirstOrDefault();

                        // Both endpoints must appear somewhere in the path's station list; their
                        // order is not checked.
                        if (pathInStation != null)
                            if (pathOutStation != null)
                                return true;
                    }

                    return false;
                }).FirstOrDefault() as IPathModel;


                // The private triple is returned only when both stations and a path are found.
                // Otherwise the system map items come back unchanged.
                if (privateInStation != null && privateOutStation != null)
                {
                    var privatePath = privatePathModel == null ? null : (privatePathModel as IItem).View as IPath;
                    if (privatePath != null)
                        return (privatePath, privateInStation, privateOutStation);
                }

            }
            return (item.Path, item.InStation, item.OutStation);
        }

        /// <summary>
        /// Returns the first private station with the same mark point value, or the input station
        /// when there is none or no private map exists.
        /// </summary>
        public Station GetMappingStaPrivateMap(IStation item)
        {
            if (PrivateMapNetwork != null)
            {
                var privateStation = PrivateMapNetwork.Items.Where(x => (x as IStation)?.MarkPointValueMirror == item.MarkPointValueMirror).FirstOrDefault() as IStation;
                if (privateStation != null)
                    return privateStation as Station;
            }
            return item as Station;
        }

        /// <summary>
        /// Finds a private path sharing the first and last stations of the given path. The input is
        /// returned when the path lacks station infos or nothing matches.
        /// </summary>
        public IPath GetMappingPathPrivateMap(IPath item)
        {
            if (PrivateMapNetwork != null)
            {
                var firstStation = item.StationInfos?.FirstOrDefault()?.StationModel;
                var lastStation = item.StationInfos?.LastOrDefault()?.StationModel;

                if (firstStation == null || lastStation == null)
                    return item;

                var privatePathModel = PrivateMapNetwork.Items.Where(x =>
                {
                    if (x is IPathModel p)
                    {
                        var path = (p as IItem).View as IPath;

                        Station pathFirstStation = path.StationInfos?.Select(a => a.StationModel)?.Where(c => c.MarkPointValueMirror == firstStation.MarkPointValueMirror)?.FirstOrDefault();
                        Station pathLastStation = path.StationInfos?.Select(d => d.StationModel)?.Where(h => h.MarkPointValueMirror == lastStation.MarkPointValueMirror).FirstOrDefault();

                        if (pathFirstStation != null)
                            if (pathLastStation != null)
                                return true;
                    }

                    return false;
                }).FirstOrDefault() as IPathModel;

                var privatePath = privatePathModel == null ? null : (privatePathModel as IItem).View as IPath;
                if (privatePath != null)
                    return (privatePath);
            }
            return item;
        }

        /// <summary>
        /// Matching order: current route stations, then unfinished current route paths, then all
        /// map stations, then all map paths. A station hit takes precedence over a path hit. With
        /// no Dot, or nothing matched, the result is Derail.
        /// </summary>
        [LowCodeMethod("根据当前坐标获取AGV的当前位置信息", "空", new string[] { "角度" })]
        public LocationTempInfo RefreshLocationFromPoint(Point point)
        {
            Point foundPoint = new Point();
            IStation? foundStation = null;
            IRouteItem? foundRouteItem = null;
            IPath? foundPath = null;

            if (Dot != null)
            {
                // The reported point is converted to pixels, then from the Dot frame into system
                // coordinates.
                Point sysPos = DotInfoHelper.ConvertFromDotCoordinate(Dot, BradeZo.Model.API.ToPixelPoint(point));
                if (Global.Instance.ShowAgvLocationRecv)
                {
                    // Stores the converted point for display and asks the view to redraw.
                    AgvRecvPoint = sysPos;

                    View.SafeInvalidate();
                }

                double threshold = BradeZo.Model.API.ToPixelSize(GetCurrentFittingThreshold());

                lock (lockCurrentRoutes)
                {
                    if (CurRoute != null)
                    {
                        bool first = true;
                        // Tests the first item's in station and every item's out station against
                        // the private map positions. It reports the system map station and its key
                        // point, so the result is in system coordinates.
                        CurRoute.Routes.Foreach(routeItem =>
                        {
                            (var itemPath, var itemStation1, var itemStation2) = GetMappingPrivateMap(routeItem);


                            // 如果route item path and inPoint等于point
                            // 起点
                            if (first)
                            {
                                first = false;
                                if (GeometryHelper.PointEquals(itemStation1.View.KeyPoint, sysPos, threshold))
                                {
                                    foundPoint = routeItem.InStation.View.KeyPoint;
                                    foundStation = routeItem.InStation;
                                    return true;
                                }
                            }

                            if (GeometryHelper.PointEquals(itemStation2.View.KeyPoint, sysPos, threshold))
                            {
                                foundPoint = routeItem.OutStation.View.KeyPoint;
                                foundStation = routeItem.OutStation;
                                return true;
                            }
                            return false;
                        });

                        // 如果在route Item上找不到信息，则匹配route系统中存在的path
                        if (foundStation == null)
                        {
                            CurRoute.Routes.Foreach(routeItem =>
                            {
                                (var itemPath, var itemStation1, var itemStation2) = GetMappingPrivateMap(routeItem);

                                // Items already at their end ratio or completed are skipped, so an
                                // earlier pass over the same path can't match.
                                if (routeItem.UseRatio == routeItem.EndRatio || routeItem.Completed)
                                    return false;

                                // The bounding box, widened by the threshold, is a cheap filter
                                // before the nearest-point search.
                                if (itemPath?.Bound.ExpandNormalRect((float)threshold).Contains(sysPos) == true)
                                {
                                    if (itemPath?.PathMouseNearly(sysPos, out var pointMin, out double tanAngle, threshold) == true)
                                    {
                                        if (PrivateMapNetwork != null)
                                        {
                                            // The nearest point lies on private geometry. Its
                                            // ratio between the mapped stations, with a tolerance
                                            // of 5, is replayed on the system path from the in
                                            // station, so the position lands on the system path.
                                            var mtest = itemPath.PointIsInside(pointMin,
                                                itemStation1.View.KeyPoint,
                                                itemStation2.View.KeyPoint, 5);

                                            if (mtest.Item1 != -1)
                                                routeItem.Path.GetPosAndTangent(routeItem.InStation.View.KeyPoint, mtest.Item1, out pointMin, out tanAngle);
                                        }

                                        // Keeps the route item so RefreshByLocationRecv can
                                        // advance it.
                                        foundPoint = pointMin;
                                        foundRouteItem = routeItem;
                                        foundPath = routeItem.Path;
                                        return true;
                                    }
                                }

                                return false;
                            });
                        }
                    }
                }

                // Off-route fallback: a match here carries no RouteItem, so it does not advance
                // progress.
                if (foundStation == null && foundPath == null)
                {
                    // 在系统规划地图上找不到，则重新定位
                    foreach (var station in Global.Instance.Stations)
                    {
                        Station? stationMap = GetMappingStaPrivateMap(station);

                        // Compares the private map station's coordinate but reports the system
                        // station.
                        if (stationMap != null ? GeometryHelper.PointEquals(stationMap.Coordinate, sysPos, threshold) : false)
                        {
                            foundPoint = station.View.KeyPoint;
                            foundStation = station;
                            break;
                        }
                    }

                    if (foundStation == null)
                    {
                        foreach (var path in Global.Instance.Paths)
                        {
                            IPath? itemPath = GetMappingPathPrivateMap(path);

                            if (itemPath?.Bound.ExpandNormalRect((float)threshold).Contains(sysPos) == true)
                            {
                                // 通过计算出最近的点返回计算值
                                if (itemPath?.PathMouseNearly(sysPos, out var pointMin, out double tanAngle, threshold) == true)
                                {
                                    if (PrivateMapNetwork != null)
                                    {
                                        // Uses the ratio along the private path and replays it
                                        // from the system path's start point.
                                        var mtest = itemPath.PointIsInside(pointMin, 5);

                                        if (mtest.Item1 != -1)
                                            path.GetPosAndTangent(path.GetStartPoint(), mtest.Item1, out pointMin, out tanAngle);
                                    }

                                    foundPoint = pointMin;
                                    foundPath = path;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Station results win over path results.
                if (foundStation != null)
                    return new LocationTempInfo()
                    {
                        Type = LocationInfo.LocationTypeEnum.OnMarkPoint,
                        Station = foundStation,
                        Position = foundPoint
                    };

                if (foundPath != null)
                    return new LocationTempInfo()
                    {
                        Type = LocationInfo.LocationTypeEnum.OnPath,
                        Path = foundPath,
                        RouteItem = foundRouteItem,
                        Position = foundPoint
                    };
            }

            // Reached when no Dot is set or nothing lies within the threshold; LocationRecv then
            // flags a possible derailment.
            return new LocationTempInfo
            {
                Type = LocationInfo.LocationTypeEnum.Derail
            };
        }
    }
}
