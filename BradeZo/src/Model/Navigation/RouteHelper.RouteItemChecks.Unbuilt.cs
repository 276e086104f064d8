/*
 * Decides whether an AGV may enter or proceed along a route item, and releases route items it has
 * already driven past. The checks read shared state: other AGVs' current route items and area
 * locks, station resource-point locks, the collision-area lists in RouteHelper.AreaLockCollections
 * and flags on Global.Instance. IsRouteItemAsFront compares one route item against every other
 * AGV's current item and returns at the first rule that decides. The Talvilio-only checks gate
 * progress by distance, transport lines and area collisions. RecycleOutdatedRoute undoes locks,
 * area locks and resource-point bookkeeping for uncompleted items up to the point the AGV has
 * reached.
 */
using System.Linq;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

using QRCoder;
using BradeZo.Items;

namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        /// <summary>
        /// True only when the AGV's route holds an item whose Predecessor is routeItem and that
        /// item is Completed. For example, if B.Predecessor is A, passing A returns B.Completed.
        /// </summary>
        public static bool IsRouteItemAsBefore(IRouteItem routeItem, Agv agv)
        {
            // FirstOrDefault gives null when no item follows routeItem, so the method then returns
            // false.
            var beforeRouteItem = agv.NaviControl.Route.Routes.FirstOrDefault(_ => _.Predecessor == routeItem);
            return beforeRouteItem != null && beforeRouteItem.Completed;
        }

        /// <summary>
        /// Returns true when routeItem lies ahead of every other AGV's current route item, judged
        /// by area locks, path direction and station order. The first rule that decides returns at
        /// once. If no other AGV triggers any rule, control reaches the end of the method.
        /// </summary>
        public static bool IsRouteItemAsFront(IRouteItem routeItem, Agv agv)
        {
            // Segments that touch a transport line are never treated as front.
            if (routeItem.InStation.LineType == LineType.Transport || routeItem.OutStation.LineType == LineType.Transport)
            {
                return false;
            }

            string agvName = agv.ID;

            IAreaLockCollection beforeAreaLock = null;
            string beforeAgvName = "";
            if (beforeAreaLock != null && beforeAreaLock.IsAgvBound && beforeAreaLock.RouteItem != null)
            {
                beforeAgvName = beforeAreaLock.Agv.Name;
            }
            bool res = false;
            // Each other AGV is checked in list order, so the first one that meets a deciding rule
            // fixes the result for all.
            foreach (var otherAgv in agv.AgvManager.AgvList)
            {
                // An AGV standing on the same mark point as this one is left out of the
                // comparison.
                if (otherAgv == agv || agv.Location.IsInSameMarkPoint(otherAgv.Location))
                    continue;
                if (!res)
                {
                    // 1. Const Distance Mode
                    if (routeItem?.NearestStation != null && otherAgv?.NaviControl?.CurrentRouteItem?.RouteAreaLocks != null)
                    {
                        // Constant-distance rule: another AGV holding a plain, not
                        // extension-bound, lock on this item's nearest station blocks it.
                        foreach (var areaLock in otherAgv?.NaviControl?.CurrentRouteItem?.RouteAreaLocks)
                        {
                            if (areaLock.ResPoint == routeItem.NearestStation.ResPoint && !areaLock.IsExtensionPBSBound)
                            {
                                return false;
                            }
                        }
                        // The second pass walks the locks in order. An extension-bound lock on the
                        // nearest station returns false, and one on the in-station returns true.
                        // Whichever of the two appears first in the list decides.
                        foreach (var areaLock in otherAgv?.NaviControl?.CurrentRouteItem?.RouteAreaLocks)
                        {
                            if (areaLock.ResPoint == routeItem.NearestStation.ResPoint && areaLock.IsExtensionPBSBound)
                            {
                                return false;
                            }
                            if (areaLock.ResPoint == routeItem.InStation.ResPoint && areaLock.IsExtensionPBSBound)
                            {
                                return true;
                            }
                        }
                    }

                    // 2. Toward, Away Mode
                    if (otherAgv?.NaviControl?.CurrentRouteItem?.PathDir?.InFrom == routeItem?.PathDir?.InFrom)
                    {
                        // This block runs when both items share InFrom, which includes both being
                        // null through the ?. chains. The same two-pass lock test is then applied,
                        // with the in-station and out-station in place of the nearest station and
                        // the in-station.
                        foreach (var areaLock in otherAgv?.NaviControl?.CurrentRouteItem?.RouteAreaLocks)
                        {
                            if (areaLock.ResPoint == routeItem.InStation.ResPoint && !areaLock.IsExtensionPBSBound)
                            {
                                return false;
                            }
                        }
                        foreach (var areaLock in otherAgv?.NaviControl?.CurrentRouteItem?.RouteAreaLocks)
                        {
                            if (areaLock.ResPoint == routeItem.InStation.ResPoint && areaLock.IsExtensionPBSBound)
                            {
                                return false;
                            }
                            if (areaLock.ResPoint == routeItem.OutStation.ResPoint && areaLock.IsExtensionPBSBound)
                            {
                                return true;
                            }
                        }
                    }

                    // 3. Nest Mode
                    if ((otherAgv?.NaviControl?.CurrentRouteItem?.PathDir?.InFrom == routeItem?.PathDir?.InFrom) &&
                        otherAgv?.NaviControl?.CurrentRouteItem?.InStation == routeItem.InStation &&
                        otherAgv?.NaviControl?.CurrentRouteItem?.OutStation != routeItem.OutStation)
                    {
                        // Nest rule: same direction and in-station, different out-station. It
                        // repeats the two-pass test, but the true case is an extension-bound lock
                        // on the other AGV's own out-station.
                        foreach (var areaLock in otherAgv?.NaviControl?.CurrentRouteItem?.RouteAreaLocks)
                        {
                            if (areaLock.ResPoint == routeItem.InStation.ResPoint && !areaLock.IsExtensionPBSBound)
                            {
                                return false;
                            }
                        }
                        foreach (var areaLock in otherAgv?.NaviControl?.CurrentRouteItem?.RouteAreaLocks)
                        {
                            if (areaLock.ResPoint == routeItem.InStation.ResPoint && areaLock.IsExtensionPBSBound)
                            {
                                return false;
                            }
                            if (areaLock.ResPoint == otherAgv?.NaviControl?.CurrentRouteItem?.OutStation.ResPoint && areaLock.IsExtensionPBSBound)
                            {
                                return true;
                            }
                        }
                    }
                    if ((otherAgv?.NaviControl?.CurrentRouteItem?.PathDir?.InFrom == routeItem?.PathDir?.InFrom) &&
                        otherAgv?.NaviControl?.CurrentRouteItem?.InStation == routeItem.InStation &&
                        otherAgv?.NaviControl?.CurrentRouteItem?.OutStation != routeItem.OutStation)
                    {
                        if (beforeAreaLock != null && beforeAreaLock.IsExtensionPBSBound && beforeAgvName == agv.Name)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (routeItem.PathDir.InFrom == otherAgv?.NaviControl?.CurrentRouteItem?.PathDir?.InFrom &&
                        routeItem.InStation == otherAgv?.NaviControl?.CurrentRouteItem?.InStation &&
                        routeItem.OutStation != otherAgv?.NaviControl?.CurrentRouteItem?.OutStation)
                    {
                        return true;
                    }

                    // 4. CCW Surround Mode
                    if (routeItem.OutStation.IsAgvAfterStation(otherAgv?.NaviControl?.CurrentRouteItem,
                        agv.Company == Company.Talvilio ? routeItem.PathDir : null) &&
                        !routeItem.EqualsWithCloneFrom(otherAgv?.NaviControl?.CurrentRouteItem))
                    {
                        // Counter-clockwise rule: the other AGV's current item is after this
                        // item's out-station, and the two items are not clones of each other. A
                        // path direction is passed only for Talvilio vehicles.
                        return true;
                    }

                    // 5. CW Surround Mode
                    if (otherAgv?.NaviControl?.CurrentRouteItem?.InStation.IsAgvAfterStation(routeItem,
                        agv.Company == Company.Talvilio ? routeItem.PathDir : null) == true &&
                        !(routeItem.InStation == otherAgv?.NaviControl?.CurrentRouteItem?.OutStation && routeItem.OutStation == otherAgv?.NaviControl?.CurrentRouteItem?.InStation))
                    {
                        // Clockwise rule: this item is after the other AGV's in-station, so this
                        // one is behind. The `== true` turns the nullable result into a plain
                        // bool. An exactly reversed pair, with in and out swapped, is not blocked
                        // here.
                        return false;
                    }

                    // 6. Mixed Mode
                    if ((otherAgv?.NaviControl?.CurrentRouteItem?.PathDir?.InFrom == routeItem?.PathDir?.InFrom) &&
                        otherAgv?.NaviControl?.CurrentRouteItem?.InStation != routeItem.InStation &&
                        otherAgv?.NaviControl?.CurrentRouteItem?.OutStation != routeItem.OutStation)
                    {
                        if (beforeAreaLock != null && beforeAreaLock.IsExtensionPBSBound && beforeAgvName == agv.Name)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            if (beforeAreaLock != null && beforeAreaLock.IsExtensionPBSBound && beforeAgvName == agv.Name)
            {
                return false;
            }

            // No other AGV decided the case, so the item counts as front.
            return true;
        }

        /// <summary>
        /// Holds a Talvilio AGV short of a transport-line in-station. It returns false only when
        /// the AGV is within AgvSafeDistance of that station, is between mark points, and no other
        /// vehicle is found lined up with it behind a foreign lock.
        /// </summary>
        public static bool IsAgvReachFinalPosition(IRouteItem routeItem, Agv agv)
        {
            // Only Talvilio vehicles on transport-line segments with collision areas disabled can
            // be held here; every other case returns true.
            if (agv.Company == Company.Talvilio)
            {
                if (routeItem.InStation.LineType == LineType.Transport ||
                    routeItem.OutStation.LineType == LineType.Transport)
                {
                    if (!Global.Instance.EnableCollisionArea)
                    {
                        // Cleared to false when another AGV points the same way while the
                        // in-station is locked by a different vehicle.
                        bool inPathFlag = true;
                        foreach (var otherAgv in agv.AgvManager.AgvList)
                        {
                            if (otherAgv == agv)
                                continue;
                            // The lock test does not depend on otherAgv, but the direction tests
                            // do. Only non East/West headings take part, and an axis of None on
                            // this AGV matches any axis.
                            if (routeItem.InStation.ResPoint.LockAgv != null &&
                                routeItem.InStation.ResPoint.LockAgv != agv &&
                                otherAgv.Location.Dir == agv.Location.Dir &&
                                (otherAgv.Location.DirAxis == agv.Location.DirAxis || agv.Location.DirAxis == BradeZo.Model.Unit.Agv.DirectionAxis.None) &&
                                (agv.Location.Dir != Agv.DirectionEnum.East && agv.Location.Dir != Agv.DirectionEnum.West)
                                )
                            {
                                inPathFlag = false;
                                break;
                            }
                        }
                        // Distance is measured between serial numbers through Method.GetDistance.
                        // Standing on a mark point always lets the AGV continue.
                        if (Method.GetDistance(agv.Location.SN, routeItem.InStation.ResPoint.SN) < Global.Instance.AgvSafeDistance &&
                            agv.Location.OnMarkPoint == null && inPathFlag)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// With collision areas on, a Talvilio AGV may proceed only if the area at its in-station
        /// collides with no other AGV's area lock on the same network. It returns true when there
        /// is nothing to check.
        /// </summary>
        public static bool IsCompleteFrontRouteArea(IRouteItem routeItem, Agv agv)
        {
            if (agv.Company == Company.Talvilio)
            {
                if (Global.Instance.EnableCollisionArea)
                {
                    // Only this AGV's non-extension lock at the route item's in-station is used.
                    // Without one there is no area to test.
                    IAreaLockCollection frontAreaLock = RouteHelper.AreaLockCollections.FirstOrDefault(_ => _ != null && _.Agv == agv && _.ResPoint == routeItem.InStation.ResPoint && !_.IsExtensionPBSBound);
                    if (frontAreaLock == null)
                    {
                        return true;
                    }
                    // The rectangle spans the lock's LeftTop and RightBottom corners, and is
                    // passed with the cells to each collision test.
                    Rect frontBound = new Rect(frontAreaLock.LeftTop, frontAreaLock.RightBottom);
                    HashSet<(int row, int col)> newAreas = new HashSet<(int row, int col)>();
                    string ignoreArea = "";
                    // The footprint model depends on load. The cargo footprint is used when the
                    // AGV carries cargo, and otherwise the bare-vehicle footprint.
                    AreaLock areaLock = agv.AgvElmoAreaLock;
                    if (agv.CargoExist)
                    {
                        areaLock = agv.CargoAreaLock;
                    }
                    // CalAreasByStop returns keyed groups of (row, col) cells for a stop inside
                    // the rectangle. The HashSet merges them so shared cells count once.
                    foreach (var area in areaLock.CalAreasByStop(frontBound))
                    {
                        if (ignoreArea != area.Key)
                        {
                            newAreas.UnionWith(area.Value);
                        }
                    }
                    // Locks on another network never conflict. With cargo, only other AGVs'
                    // occupy-bound locks that are not pocket-protect-bound count. Without cargo,
                    // any other AGV's lock that collides counts.
                    var conflictAreaLocks = RouteHelper.AreaLockCollections.Where(_ => {
                        if (_ == null || _.Network != frontAreaLock.Network)
                        {
                            return false;
                        }
                        if (agv.CargoExist)
                        {
                            return (_ != null && _.Agv != agv && !_.IsAgvPocketProtectBound && _.IsOccupyBound && AreaLockHelper.AreaCollision(_, frontBound, newAreas));
                        }
                        return (_ != null && _.Agv != agv && AreaLockHelper.AreaCollision(_, frontBound, newAreas));
                    });
                    // Where is lazy, so the collision tests run only when Count() enumerates here.
                    // An empty result means the front area is free.
                    return conflictAreaLocks == null || conflictAreaLocks.Count() == 0;
                }
            }
            return true;
        }
        /// <summary>
        /// Checks the pocket-protected zone of the previous route item. It is clear when no other
        /// AGV's pocket-protect-bound lock on the same network collides with it. It applies only to
        /// Talvilio AGVs with collision areas on.
        /// </summary>
        public static bool IsCompletePocketProtectedZone(IRouteItem routeItem, Agv agv)
        {
            if (agv.Company == Company.Talvilio)
            {
                if (Global.Instance.EnableCollisionArea)
                {
                    // The lock is this AGV's, not agv-bound, and tied to a clone of
                    // routeItem.Prev(). Without one the zone counts as complete.
                    IAreaLockCollection frontAreaLock = RouteHelper.AreaLockCollections.FirstOrDefault(_ => _ != null && _.Agv == agv && !_.IsAgvBound && _.RouteItem != null && _.RouteItem.EqualsWithCloneFrom(routeItem?.Prev()));
                    if (frontAreaLock == null)
                    {
                        return true;
                    }
                    Rect bound = new Rect(frontAreaLock.LeftTop, frontAreaLock.RightBottom);
                    // Cargo detection is needed only when the lock sits on a Station that reports
                    // it for the put/pick info at the AGV's current serial number.
                    bool needCargoDetect = frontAreaLock.ResPoint is Station && ((Station)frontAreaLock.ResPoint).NeedLDCargoDetect(((Station)frontAreaLock.ResPoint).GetPutPickInfo(agv.Location.SN));
                    var conflictAreaLocks = RouteHelper.AreaLockCollections.Where(_ => {
                        if (_ == null ||
                            _.Network != frontAreaLock.Network)
                        {
                            return false;
                        }
                        // Without cargo detection the fixed PocketProtectArea is tested. Otherwise
                        // the protect area is worked out from the AGV's serial number, port number
                        // and heading.
                        if (!needCargoDetect)
                        {
                            return (_ != null && _.Agv != agv && _.IsAgvPocketProtectBound && AreaLockHelper.AreaCollision(_, bound, AreaLock.PocketProtectArea));
                        }
                        return (_ != null && _.Agv != agv && _.IsAgvPocketProtectBound && AreaLockHelper.AreaCollision(_, bound, SafetyArea.CalProtectArea(agv.Location.SN, agv.Location.PortNo, agv.Location.Dir)));
                    });
                    // True when no colliding lock is found by the lazy query.
                    return conflictAreaLocks == null || conflictAreaLocks.Count() == 0;
                }
            }
            return true;
        }
        /// <summary>
        /// Releases uncompleted route items the AGV has moved past. For each one in range, it
        /// clears RouteWith links, station locks, area locks and resource-point lists.
        /// </summary>
        public static void RecycleOutdatedRoute(RT_RTDElement currPoint, Agv agv, int reasonIdx)
        {
            //1. Find outdated route items, i.e., front route items such that Agv already pass though.
            //2. routeItem unlock, <inStation, outStation> remove routeItem, or delete route.
            var route = agv.NaviControl.Route;
            // The virtual route list for this route comes from the navigation service's Dijkstra
            // data. It is indexed by the route object itself.
            var routeItems = Global.Instance.NaviService.Dijkstra.VirtualRouteRoutes[route];
            // Last uncompleted item ending at currPoint. For example, if items 2 and 4 end there
            // and item 4 is completed, this gives 2. With reasonIdx 0 the items at positions 0 to
            // 2 are released, but with reasonIdx 2 the method returns here.
            int flowControlIdx = routeItems.FindLastIndex(_ => _.OutStation.ResPoint == currPoint && !_.Completed);
            if (flowControlIdx < 0 || flowControlIdx <= reasonIdx) //Can not remove when flow finally removed or agv stopped at the routeitem
            {
                return;
            }

            // The predicate returns false for every item, so no entry leaves routeItems. It is
            // used only to run the release steps on each item.
            routeItems.RemoveAll(routeItem =>
            {
                // Completed items are left as they are.
                if (routeItem.Completed)
                {
                    return false;
                }
                // The position is taken in route.Routes, while flowControlIdx was found in the
                // virtual list. IndexOf gives -1 for an item not in route.Routes.
                int idx = route.Routes.IndexOf(routeItem);
                // Only items whose position in route.Routes lies from reasonIdx through
                // flowControlIdx, both ends included, are released.
                if (idx < reasonIdx || idx > flowControlIdx)
                {
                    return false;
                }
                var inStation = routeItem.InStation;
                var outStation = routeItem.OutStation;

                // Detaches this item from the RouteWith links on its path before its locks are
                // released.
                RouteWithHelper.RouteWithRemove(routeItem.Path.RouteWiths, routeItem);

                // A station is unlocked only if the item's own AGV holds it.
                if (inStation.ResPoint.LockAgv != null &&
                    inStation.ResPoint.LockAgv == routeItem?.Parent?.Agv)
                {
                    // The station the AGV is standing on keeps its lock. If Location is null the
                    // comparison is with null, and the station is unlocked.
                    if (inStation != agv.Location?.OnMarkPoint?.RelationSta)
                        inStation.ResPoint.UnLock();
                }

                if (outStation.ResPoint.LockAgv != null &&
                    outStation.ResPoint.LockAgv == routeItem?.Parent?.Agv)
                {
                    if (outStation != agv.Location?.OnMarkPoint?.RelationSta)
                        outStation.ResPoint.UnLock();
                }

                // Area locks exist only when collision areas are enabled. Both the in-station and
                // out-station locks of the owning AGV are dropped.
                if (Global.Instance.EnableCollisionArea)
                {
                    // ToList fills the list before RemoveRange changes the collection being
                    // queried.
                    List<IAreaLockCollection> existingItem = RouteHelper.AreaLockCollections.Where(_ => _ != null && _.Agv == routeItem?.Parent?.Agv && _.ResPoint == inStation.ResPoint).ToList();
                    RouteHelper.AreaLockCollections.RemoveRange(existingItem);

                    existingItem = RouteHelper.AreaLockCollections.Where(_ => _ != null && _.Agv == routeItem?.Parent?.Agv && _.ResPoint == outStation.ResPoint).ToList();
                    RouteHelper.AreaLockCollections.RemoveRange(existingItem);
                }

                // Removes the item from each resource-point list that refers to it: the shared and
                // in lists on the in-station, and the shared and out lists on the out-station.
                inStation.ResPoint.RouteItemsRemove(routeItem);
                inStation.ResPoint.InRouteItemsRemove(routeItem);
                outStation.ResPoint.RouteItemsRemove(routeItem);
                outStation.ResPoint.OutRouteItemsRemove(routeItem);

                inStation.ResPoint.AsTargetRouteItemsRemove(routeItem);
                outStation.ResPoint.AsTargetRouteItemsRemove(routeItem);

                // The item stays in the virtual list.
                return false;
            });
        }
    }
}
