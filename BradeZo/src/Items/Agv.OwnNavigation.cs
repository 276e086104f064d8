using System;
using System.Linq;
using System.ComponentModel;
using BradeZo.Modules.Property;
using BradeZo.Model.Interface;
using System.Collections.Concurrent;
using BradeZo.Viewer;
using BradeZo.Model;
using System.Windows.Shapes;
using BradeZo.Model.TaskInfo;
using BradeZo.Model.Navigation;
using BradeZo.Model.Commu;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System.Windows;
using static BradeZo.Viewer.View.Controls.PolygonView;
using System.Threading.Tasks;
using System.Threading;
using static BradeZo.Model.Interface.LocationInfo;

namespace BradeZo.Items
{
    /// <summary>
    /// Agv 实现
    /// </summary>
    public partial class Agv : Item, IAgv, ICargoAreaOwner, IDev, ISimpleSerialize, IItem, ISystemObj, ICommuOwner, INotifyPropertyChanged, IGlobalPropertyOwner, ReparseObject, IRecordChild, IGPropertyShowInMapOwner, ITaskOwner, IPlacement, IMoveableDev, IResourceUser, ICanGetViewPosition, IPlacementOwner
    {
        /// <summary>
        /// The vehicle's own navigation (Renavigate without the kernel): plans a route to the
        /// target and adopts it as the cached route.
        /// </summary>
        private async System.Threading.Tasks.Task CreateTask(ITaskEntity taskFrom, IMarkPoint target)
        {
            await renavigate2(taskFrom, target);
        }

        // not built: written against NavigationHelper.Navigate, API.ArriveDis and Agv.FrontDir/BackDir/CurDecisionPath/BackNavigation/NeedCollapseAngle that exist nowhere (README)
#if UNBUILT_MODEL
        private async Task<IViViItem> renavigate2(CancellationToken cancellationToken, ITask taskPrior, ITaskEntity taskFrom)
#else
        private async Task<IViViItem> renavigate2(ITaskEntity taskFrom, IMarkPoint target)
#endif
        {
            try
            {
#if UNBUILT_MODEL
                double arriveDis = API.ArriveDis;
                // Heading comes from the current route when one exists, otherwise the front
                // direction; a prepared route takes precedence over the cached one as the planning
                // basis.
                var route = await NavigationHelper.Navigate(this.View.KeyPoint, this.CacheRoute?.InDir ?? this.FrontDir, this.BackDir, taskPrior, taskFrom, this.CurDecisionPath, this, arriveDis, this.BackNavigation, cancellationToken, this.PrepareRoute ?? this.CacheRoute, this.NeedCollapseAngle);
#else
                // A prepared route that fits is reused; otherwise a new one is searched.
                var route = await GetViVi(taskFrom, target);
#endif
                this.RenavigateRecordTime2 = DateTime.Now;
                // No route found: request a fresh plan and drop bypass mode.
                if (route == null)
                {
                    NeedPlan = true;
                    renavigateCTS = null;
                    this.WithBypass = false;
                    return null;
                }
                // Counted for every non-null result, even if it is discarded below.
                renavigateCount++;
                if (this.CacheRoute == null || this.CacheRoute.Empty)
                {
                    // A null Tasks list does not satisfy this check, so the route is still
                    // adopted.
                    if (this.Tasks?.Count == 0)
                    {
                        this.Waiting = false;
                        renavigateCTS = null;
                        return null;
                    }
                    CacheRoute = new Route(route, this);
                    this.RecordAERR_StartTime = DateTime.Now;
                    this.RecordAERR_WithCargo = !this.CargoAreas.IsEmpty();
                    // Cleared once adopted, so the next navigation plans from the cached route.
                    if (PrepareRoute != null)
                        PrepareRoute = null;
                    WithByPassCheck();
                    try
                    {
                        // Logging failures are swallowed so they cannot abort route adoption.
                        SLogHelper.SLogCreate($"Agv:{Name} 生成导航路径:{string.Join(",", CacheRoute?.Stations?.Select(x => x.MarkPointValueMirror))}", SLogTypeEnum.Info, SLogSourceEnum.Task);
                    }
                    catch
                    {
                    }
                    if (taskFrom != null)
                    {
                        taskFrom.WithAgv = this;
                        CacheRoute.Task = taskFrom;
                        // Registers the route as targeting the final segment's out station.
                        CacheRoute?.Routes?.LastOrDefault()?.OutStation?.AsTarget?.Add(CacheRoute);
                        taskFrom.BelongRoute = CacheRoute.ViVi.Clone();
                    }
                    // UseRatio is set only when the vehicle already sits on the first segment's
                    // path, recording how far along it is.
                    if (this.Location.LocationType == LocationTypeEnum.OnPath && this.Location.OnPath == CacheRoute?.Routes?.FirstOrDefault()?.Path)
                    {
                        var item = CacheRoute?.Routes?.FirstOrDefault();
                        if (item?.Path != null)
                        {
                            var loc = item.Path.PointIsInside(this.View.KeyPoint, item.InStation.View.KeyPoint, item.OutStation.View.KeyPoint);
                            item.UseRatio = loc.Item1;
                        }
                    }
                }
                else
                {
                    // Switch only when the new route starts at the in-station of the current end
                    // item.
                    if ((route != null && route.Routes.Count > 0
                        && this.CurEndRouteItem != null && route.PathInfos.FirstOrDefault().Item2?.InStation == this.CurEndRouteItem?.InStation)
                        || this.CacheRoute.Empty)
                    {
                        bool result = this.ChangeRoute(route);
                        // On a failed switch the old route stays and NeedPlan is left unchanged.
                        if (!result)
                        {
                            renavigateCTS = null;
                            return null;
                        }
                        WithByPassCheck();
                        try
                        {
                            SLogHelper.SLogCreate($"Agv:{Name} 重导航, 生成导航路径:{string.Join(",", CacheRoute?.Stations?.Select(x => x.MarkPointValueMirror))}", SLogTypeEnum.Info, SLogSourceEnum.Task);
                        }
                        catch
                        {
                        }
                        if (taskFrom != null)
                            taskFrom.BelongRoute = CacheRoute.ViVi.Clone();
                    }
                }
                // Counts only when a usable route exists; the new route is returned even if it was
                // not switched to.
                if (!CacheRoute.Empty)
                    Model.API.NavigateCount++;
                NeedPlan = true;
                renavigateCTS = null;
                return route;
            }
            catch
            {
                // On any error the pending renavigation is cancelled and the result is null.
                renavigateCTS?.Cancel();
                renavigateCTS = null;
            }
            return null;
        }
    }
}
