/*
 * Plans a route for this AGV between two stations on a background task and reports the outcome
 * only through the two callbacks, since the returned Task carries no value. It gathers runtime
 * info (this AGV, the start and end mark indexes, and the deduplicated must-cross stations), hands
 * it to ViVi.Route with the map analysis data, and wraps any found path in a Route. With tryLock
 * set, the route's resource points are locked and the route is cut down to the part that could be
 * locked.
 */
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
        /// 移动到某个站
        /// </summary>
        /// <param name="endSta"></param>
        /// <param name="error"></param>
        /// <param name="tryLock">是否尝试锁定路径，如果为true，将返回一个尝试锁定的路径，否则返回一个普通路径</param>
        /// <param name="getNavigateRouteCallback"></param>
        /// <returns></returns>
        private Task StartNavigationAsync(Model.Interface.IStation startSta, Model.Interface.IStation endSta, Action<string> error, bool tryLock, Action<IRoute> getNavigateRouteCallback)
        {

            // Task.Run moves the planning off the caller's thread; awaiting the returned task
            // waits until a callback has fired or an early return was taken.
            return Task.Run(async () =>
            {
                var startMark = startSta.MarkPoint;
                var endMark = endSta.MarkPoint;
                var runtime = new Model.Interface.RunTimeInfoCollection();

                runtime.Add<IAgv>(this);
                runtime.Add("起始点", startMark.GetCurrentIndex());
                runtime.Add("目标点", endMark.GetCurrentIndex());
                var mustCrossStations = new List<string>();
                // When MustCrossStations is null, the lifted comparison null > 0 is false, so the
                // list stays empty.
                if (MustCrossStations?.Count > 0)
                    mustCrossStations.AddRange(MustCrossStations);

                // Duplicates are removed so the router sees each must-cross station once, e.g.
                // ["A","B","A"] becomes ["A","B"].
                mustCrossStations = mustCrossStations.Distinct().ToList();
                runtime.Add("必须经过某些站点RT", mustCrossStations);
                //去重其中的站点
                MustCrossStations = MustCrossStations?.Distinct().ToList();


                var viviResult = await ViVi.Route(runtime, MapAnalysisInfo.Instance, startMark.GetCurrentIndex(), endMark.GetCurrentIndex(), NavigateMaxDepth);
                //生成路径
                if (viviResult != null)
                    LastRouteTime = DateTime.Now;//将规划路径时间设置为最新时间
                // LastRouteTime has already been refreshed for any non-null result, even one with
                // no path infos that falls through to the error branch below.
                if (viviResult != null && viviResult.PathInfos != null && viviResult.PathInfos.Count > 0)
                {

                    var route = new Model.Navigation.Route(viviResult, this);
                    if (route == null)
                    {
                        error?.Invoke("无法生成导航路径");
                        return;
                    }
                    IRoute result = null;
                    if (tryLock)
                    {
                        // Ignore signals that no part of the route could be locked, so no partial
                        // route is produced.
                        var lockReason = route.LockResPoint(true);
                        if (lockReason.Ignore)
                        {
                            error?.Invoke("导航路径无法找到任何可分配路径");
                            return;
                        }
                        var splitBtnSta = route?.Stations?.FirstOrDefault();
                        // The split always starts at the route's first station; it ends at the
                        // locked RouteItem when one is returned, otherwise at the last station
                        // that could still be routed.
                        if (lockReason.RouteItem != null)
                        {
                            result = route.Split(splitBtnSta, null, lockReason.RouteItem);
                        }
                        else
                        {
                            result = route.Split(splitBtnSta, lockReason.LastCanRouteStation, null);
                        }
                        lockReason = null;
                        splitBtnSta = null;
                    }
                    else
                    {
                        // Without tryLock the whole route is handed out with no locking.
                        result = route;
                    }
                    getNavigateRouteCallback?.Invoke(result);
                    route = null;
                    result = null;
                }
                else
                {
                    // Reached when ViVi returned null or a result with a null or empty PathInfos
                    // list.
                    error?.Invoke("无法找到导航路径");
                }

            });
        }





    }
}
