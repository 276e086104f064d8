// Left out of the build (BradeZo.csproj): Agv.StartNavigation.cs's uncalled methods, written against a location
// and resource model (LocationStation, LocationState, ResourceAllocation, MapRelease …) that exists nowhere.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Point = System.Windows.Point;
using Global = BradeZo.Model.Global;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Items
{
    public partial class Agv : Item,
        IAgv,
        ICargoAreaOwner

    {
        /// <summary>
        /// 获取到达某个站的路径
        /// </summary>
        /// <param name="taskFrom"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public async Task<IViViItem> GetRouteTo(Model.TaskInfo.ITaskEntity taskFrom, IMarkPoint target)
        {
            IViViItem viviResult = null;
            var runtime = new Model.Interface.RunTimeInfoCollection();

            runtime.Add<IAgv>(this);
            runtime.Add("起始点", Location.LocationStation.MarkPoint.GetCurrentIndex());
            runtime.Add("目标点", target.GetCurrentIndex());


            // If a bypass station is set and differs from the current station, the route goes
            // through it first and falls back to a direct route if that fails.
            if (BypassStation != null && BypassStation.Station != Location.LocationStation)
            {
                var tmp = Location.LocationStation.MarkPoint.GetCurrentIndex();
                var tmp2 = target.GetCurrentIndex();

                // Reference comparison, so an overloaded equality on the station type is not used.
                if ((object)BypassStation.Station != (object)Location.LocationStation)
                {
                    viviResult = await ViVi.Route(runtime, MapAnalysisInfo.Instance,
                        tmp.x,
                        tmp.y,
                        BypassStation.Station.MarkPoint.GetCurrentIndex().x,
                        BypassStation.Station.MarkPoint.GetCurrentIndex().y,
                        tmp2.x, tmp2.y
                     , NavigateMaxDepth);
                    if (viviResult == null
                       || viviResult.PathInfos == null
                       || viviResult.PathInfos.Count == 0)
                    {
                        viviResult = null;
                        // ExcuteTask must be a TaskEntity or null; the cast throws for any other
                        // type. Resources requested for the bypass are released before the direct
                        // route is tried.
                        var currentTask = (TaskEntity)ExcuteTask;
                        if (currentTask != null)
                        {
                            currentTask.ReleaseRequestResource(this);//释放一些请求的资源
                        }
                    }

                }

            }

            if (viviResult == null)
            {
                viviResult = await ViVi.Route(runtime, MapAnalysisInfo.Instance, Location.LocationStation.MarkPoint.GetCurrentIndex(), target.GetCurrentIndex(), NavigateMaxDepth);

            }


            // The route is dropped if the vehicle is in one of the indexInStation stations and the
            // path it is on is part of the route. Callers then get null, the same as when no route
            // exists.
            if (viviResult != null
                    && viviResult.PathInfos != null
                    && viviResult.PathInfos.Count > 0
                    &&
                    indexInStation.Any(x =>
                                   x.Station.HaveAgv(this)
                                && (this.Location.LocationState is PathLocationState p)
                                && p.Path != null
                                && viviResult.PathInfos.Any(y => (object)y.Item2.Path == (object)p.Path)
                            )
                  )
            {
                viviResult = null;
            }


            return viviResult;
        }



        #region AGV需要分配的资源


        public void UpdateResourcePoint()
        {
            // Only a vehicle outside the map changes its allowance here; every other location
            // state is left alone.
            if (Location.LocationState is OutOfMapLocationState o)
            {
                ResourceAllocation.AgvOutputAllowance();
            }
        }
        public string DumpResourcePoints()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{this}分配的资源");
            ResourceManager manager = ResourceInstance;
            if (manager != null)
            {
                // The assigned point is listed only when all four stations are set and the index
                // is not -1. The same point can appear again in the user scan below.
                if (manager.ResourceOwner != null && manager.PrepareStation != null && manager.RequestStation != null && manager.ReleaseStation != null && manager.ResourcePointIndex != -1)
                {
                    ResourcePoint point = manager.ResourceOwner.ResourcePoints[manager.ResourcePointIndex];
                    sb.AppendLine($"\t{point}:\tRequestSta:{manager.RequestStation},PrepareSta:{manager.PrepareStation},ReleaseSta:{manager.ReleaseStation}");
                }
            }

            if (manager?.ResourceOwner?.ResourcePoints?.Count > 0)
            {

                foreach (ResourcePoint point in manager?.ResourceOwner?.ResourcePoints)
                {
                    if (point.Users.IndexOf(this) != -1)
                    {
                        sb.AppendLine($"\t{point}:{string.Join(",", point.Users.Select(x => x.ToSummaryString()))}");
                    }
                }
            }
            return sb.ToString();
        }

        private void ClearResourcePoint(TaskEntity.TaskFinishedEventArgs e, ITaskEntity task)
        {
            // The event is raised before any release, so its handlers run while the vehicle still
            // holds its resource points.
            TaskFinishedEvent?.Invoke(this, new TaskFinishedEventArgs(task, e.FinishedReason));


            ResourceManager manager = ResourceInstance;
            if (manager != null)
            {
                if (manager.ResourceOwner != null && manager.PrepareStation != null && manager.RequestStation != null && manager.ReleaseStation != null && manager.ResourcePointIndex != -1)
                {
                    ResourcePoint point = manager.ResourceOwner.ResourcePoints[manager.ResourcePointIndex];
                    // The normal release of the assigned point comes first. The loop after it
                    // force-releases every other point that still lists this vehicle as a user.
                    point?.Release(this, manager.ResourceOwner);
                }
            }

            if (manager?.ResourceOwner?.ResourcePoints?.Count > 0)
            {
                foreach (ResourcePoint point in manager?.ResourceOwner?.ResourcePoints)
                {
                    if (point.Users.IndexOf(this) != -1)
                    {
                        point?.ForceRelease(this);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 从控制区中移除
        /// </summary>
        public void RemoveFromControlArea()
        {
            // At most one control area is cleared. The first match wins, in this order: current
            // path, last station, current station, cargo area.
            void remove(ControlArea controlArea)
            {
                if (controlArea.Cache.IndexOf(this) != -1)
                    controlArea.Cache.Remove(this);
            }
            ControlArea controlArea = (Location.OnPath as MovementModule)?.ControlArea;
            if (controlArea != null)
            {
                remove(controlArea);
                return;
            }

            Station lastLocationStation = LastLocation.LocationStation;
            if (lastLocationStation != null)
            {
                controlArea = (lastLocationStation.MovementModule as MovementModule)?.ControlArea;
                if (controlArea != null)
                {
                    remove(controlArea);
                    return;
                }
            }

            Station locationStation = Location.LocationStation;
            if (locationStation != null)
            {
                controlArea = (locationStation.MovementModule as MovementModule)?.ControlArea;
                if (controlArea != null)
                {
                    remove(controlArea);
                    return;
                }
            }

            var cargoArea = Location.OnCargoArea?.Area;
            if (cargoArea != null)
            {
                // Only the first movement module among the cargo area's children is considered.
                var movementModule = cargoArea.Children.FirstOrDefault(x => x is MovementModule) as MovementModule;
                controlArea = movementModule?.ControlArea;
                if (controlArea != null)
                {
                    remove(controlArea);
                    return;
                }
            }
        }

        /// <summary>
        /// 如果有占有的区域Lock，则进行释放
        /// </summary>
        public void ClearPlaceAreaLockIfExist()
        {

            // Area locks are cleared only while the vehicle is not at a station.
            if (Location.LocationStation != null) return;

            // Only the first lock for this vehicle that is not bound to it is removed. Bound locks
            // stay.
            IAreaLockCollection first = Global.Instance.MapRelease.AreaLockCollections.FirstOrDefault(x => x != null && (object)x.Agv == (object)this && !x.IsAgvBound);
            if (first != null)
            {
                Global.Instance.MapRelease.AreaLockCollections.Remove(first);
            }
        }
        /// <summary>
        /// 是否存在占有的区域Lock
        /// </summary>
        public bool ExistPlaceAreaLockCollectionLock()
        {
            // Unlike the clearing method, this also counts locks bound to the vehicle.
            return Global.Instance.MapRelease.AreaLockCollections.Any(x => x != null && (object)x.Agv == (object)this);
        }

    }
}
