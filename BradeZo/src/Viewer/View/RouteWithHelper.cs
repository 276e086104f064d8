/*
 * Extension helpers over a list of route-with entries: they record and drop route items on a path,
 * and they find other AGVs' entries on the same path, split by whether those entries leave at or
 * enter from a given station. Add and remove ask the path to repaint when the route-tag display is
 * on.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using static BradeZo.Viewer.View.Controls.PolygonView;
using System.Collections.Generic;
using System.Geometry;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BradeZo.Viewer.View
{
    public static class RouteWithHelper
    {
 
        /// <summary>
        /// Returns other AGVs' entries on this path whose OutStation is the caller's InStation,
        /// meaning they travel the path the other way; null entries fall out because their path
        /// compares unequal to the non-null path.
        /// </summary>
        public static List<IRouteWith> RouteWithHaveCollision(   this  SmartArray<IRouteWith> routeWiths, IAgv agv, IPath path, IStation InStation)
        {
            if (routeWiths == null || routeWiths.Count == 0 || path == null || InStation == null) return new List<IRouteWith>();
              return routeWiths.Where(x => x?.RouteItem?.Parent?.Agv != agv && x?.RouteItem?.Path == path).Where(x=> x?.RouteItem?.OutStation == InStation).ToList();
        }
        /// <summary>
        /// Same filter as RouteWithHaveCollision, except the entry's InStation must equal the
        /// caller's, so the result holds other AGVs that enter the path from the same station.
        /// </summary>
        public static List<IRouteWith> RouteWithHaveSameDirection(   this  SmartArray<IRouteWith> routeWiths, IAgv agv, IPath path, IStation InStation)
        {
            if (routeWiths == null || routeWiths.Count == 0 || path == null || InStation == null) return new List<IRouteWith>();
            return routeWiths.Where(x => x?.RouteItem?.Parent?.Agv != agv && x?.RouteItem?.Path == path).Where(x => x?.RouteItem?.InStation == InStation).ToList();
        }

        public static void RouteWithAdd(   this  SmartArray<IRouteWith> routeWiths, IRouteItem routeItem)
        {
            if (routeWiths == null || routeItem == null) return;
            var rw = new RouteWith() { RouteItem = routeItem };
            routeWiths.Add(rw);
            if (Global.Instance.ShowRouteWithTag)
                routeItem.Path.SafeInvalidate();
        }

        /// <summary>
        /// Removes every matching entry, not just the first, and requests a repaint only if at
        /// least one entry was removed.
        /// </summary>
        public static void RouteWithRemove(   this  SmartArray<IRouteWith> routeWiths, IRouteItem routeItem)
        {
            if (routeWiths == null || routeItem == null) return;

            var items = routeWiths.WhereToList(x => x?.RouteItem?.EqualsWithCloneFrom(routeItem) == true);
            if (items != null && items.Count > 0)
            {
                foreach (var xx in items)
                {
                    routeWiths.Remove(xx);
                }
                if (Global.Instance.ShowRouteWithTag)
                    routeItem.Path.SafeInvalidate();
            }
        }


    }
}
