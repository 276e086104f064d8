/*
 * Handles mailbox letters sent to an AGV and picks the branch by the letter title. Most branches
 * make the vehicle give way to other AGVs, and one records a resource-point request. The push,
 * yield-position and leave-pocket letters carry a JSON body that names the requesting AGV and, for
 * some titles, stations to avoid. For these, SearchParkingPoint picks a retreat station, and the
 * AGV then either starts a GoTo task held in CurrentTaskResult or sets BypassStation and kills its
 * current route. The handlers write shared state such as PushAgv, BypassStation, KillPushTask and
 * UsedParkingStas, and the push and yield branches do so while holding _lockPush. The file also
 * declares an interface that groups several navigation caches.
 */
using Modbus.Device;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using static BradeZo.Model.TaskInfo.TaskEntity;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using QRCoder;
using QRCoder.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Task = System.Threading.Tasks.Task;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using System.Collections.Concurrent;
using static BradeZo.Model.Navigation.RouteHelper;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    /// <summary>
    /// Class Agv.
    /// Implements the <see cref="BradeZo.Items.Item" />
    /// Implements the <see cref="BradeZo.Model.Interface.IAgv" />
    /// </summary>
    /// <seealso cref="BradeZo.Items.Item" />
    /// <seealso cref="BradeZo.Model.Interface.IAgv" />
    public partial class Agv : Item, IAgv, IRecordChild, IGPropertyShowInMapOwner, ITaskOwner, IPlacement
    {
        /// <summary>
        /// 取巧，不创建实例
        /// </summary>
        public interface INavigateCache : IDisposable
        {
            /// <summary>
            /// Exposes the route-helper caches (ratios, DJ ratios, area lock, cargo-area lock,
            /// rotate-area lock and path getter) through one disposable interface, together with a
            /// settable count.
            /// </summary>
            int CalcCount { get; set; }

            BradeZo.Model.Navigation.RouteHelper.RatiosCache RatiosCache { get; set; }
            BradeZo.Model.Navigation.RouteHelper.DJRatiosCache DJRatiosCache { get; set; }

            BradeZo.Model.Navigation.RouteHelper.AreaLockCache AreaLockCache { get; set; }

            BradeZo.Model.Navigation.RouteHelper.CargoAreaLockCache CargoAreaLockCache { get; set; }

            BradeZo.Model.Navigation.RouteHelper.RotateAreaLockCache RotateAreaLockCache { get; set; }

            RouteAPICollection.PathGetterCache PathGetterCache { get; set; }
        }
        #region 导航
        /// <summary>
        /// 尝试路由<br/>
        /// startSta到endSta的路线执行器<br/>
        /// </summary>
        /// <param name="startSta"></param>
        /// <param name="endSta"></param>
        /// <param name="tryLock"></param>
        /// <param name="getNavigateRouteCallback"></param>
        /// <param name="error"></param>
        public async Task TryNavigate(BradeZo.Model.Interface.IStation startSta, BradeZo.Model.Interface.IStation endSta, bool tryLock, System.Action<BradeZo.Model.Interface.IRoute> getNavigateRouteCallback, System.Action<string> error)
        {
            await Task.Run(() =>
            {
            });
        }

        #endregion

        #region 实现信箱接收处理
        /// <summary>
        /// Called when [letter arrive].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="BradeZo.Viewer.View.NewLetterEventArgs"/> instance containing the event data.</param>
        public async Task OnLetterArrive(object sender, BradeZo.Viewer.View.NewLetterEventArgs e)
        {
            if (e.Letter.Title == "推挤")//推某一个AGV
            {
                // Refuses right away when pushing is off globally, when this AGV cannot be pushed,
                // or when it is hand-locked. Each case sends the same "cannot be pushed" reply.
                if (Global.Instance.EnablePush == false || CanBePush == false || HandLock)
                {
                    LetterHelper.Reply(e.Letter, "无法被推挤");
                    return;
                }
                
                // 推挤
                if (WorkingOn != null || Task2Infos.Instance.GetTaskFromDev(this)?.Count > 0)
                {
                    LetterHelper.Reply(e.Letter, "无法被推挤");
                }
                else
                {
                    // Serialises push handling, so two letters arriving together cannot both pick
                    // a parking point and start a push task.
                    lock (_lockPush)
                    {
                        //回复 主动离开错峰口袋时回复
                        if (Tasks.Count > 0)
                        {
                            // If a push task is already queued, no new one is started. When the
                            // AGV has waited in a jam with TrafficJamTimeReal at 10 or more and is
                            // not navigating, KillPushTask is flagged with the current time. In
                            // every case the method returns without a reply.
                            List<ITaskEntity> tasks = Tasks.Where(x => x.TaskInfo?.ToString() == "推挤任务").ToList();
                            if (tasks?.Count > 0)
                            {
                                if (Waiting && TrafficJamTimeReal >= 10)
                                {
                                    if (Navigating == false)
                                        KillPushTask = (true, DateTime.Now);
                                    return;
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                        // Only a fully idle AGV really moves away: no cached route, no tasks and
                        // no pending task result. Once GoTo fills CurrentTaskResult, a second push
                        // letter fails this test and falls into one of the branches below.
                        if (Idle && (CacheRoute == null || CacheRoute.Empty) && Tasks?.Count == 0 && CurrentTaskResult == null)//空闲不走路才可以真正推挤，否则只是被情敌推挤
                        {
                            // The letter body is JSON, and its "SrcAgv" field names the AGV that
                            // is pushing. That AGV is kept in PushAgv and is handed to the parking
                            // search.
                            JObject jobj = JObject.Parse(e.Letter.Content);
                            IAgv pushAgv = Global.Instance.GetAgv(jobj["SrcAgv"]?.ToString());
                            PushAgv = pushAgv;
                            var r = SearchParkingPoint(this, pushAgv, null, null, true);
                            // 已经被使用了的停靠点
                            if (r != null)
                            {
                                // Records the chosen station in UsedParkingStas before moving
                                // there. The GoTo task is labelled "推挤任务", which is the label the
                                // queued-push checks above look for.
                                UsedParkingStas.Add(r);

                                CurrentTaskResult = GoTo(r.MarkPointValueMirror, null, null, "推挤任务", null);
                                LetterHelper.Reply(e.Letter, "我将尝试走开");
                            }
                            else LetterHelper.Reply(e.Letter, "无法被推挤");
                        }
                        else if (Waiting)
                        {
                            // A waiting AGV cannot retreat, so the pusher is refused.
                            LetterHelper.Reply(e.Letter, "无法被推挤");
                        }
                        else if(CacheRoute!=null && !CacheRoute.Empty)
                        {
                            // The AGV is already on a route, so the pusher is told to just wait.
                            // If none of these three cases matches, no reply is sent.
                            LetterHelper.Reply(e.Letter, "我也在移动，等待即可");
                        }
                    }
                }
            }
            else if (e.Letter.Title == "请让出位置")//推一次空位，我们遵循先到先得的原则
            {
                if (BradeZo.Model.Global.Instance.EnablePush == false || CanBePush == false || HandLock)
                {
                    LetterHelper.Reply(e.Letter, "无法被推挤");
                    return;
                }

                // 推挤
                if (WorkingOn != null)
                {
                    // Unlike a plain push, this check looks only at WorkingOn, so an AGV that has
                    // queued tasks can still be asked to make room.
                    LetterHelper.Reply(e.Letter, "无法被推挤");
                }
                else
                {
                    lock (_lockPush)
                    {
                        // Caps the retreat delay at 30. For example, a CancelRouteOverTime of 45
                        // gives 30 and one of 20 gives 20. While the jam time is still below this
                        // value and a task result is pending, the letter is ignored without a
                        // reply.
                        int tryRetreatTime = CancelRouteOverTime < 30 ? CancelRouteOverTime : 30;
                        if (TrafficJamTimeReal < tryRetreatTime && CurrentTaskResult != null)
                            return;
                        // When the AGV is stuck waiting, it does not start a new GoTo. It sets a
                        // bypass station and drops its current route instead.
                        if (Waiting && TrafficJamTimeReal >= 10)
                        {
                            if (Tasks.Count > 0)
                            {
                                List<ITaskEntity> taskshere = Tasks.Where(x => x.TaskInfo?.ToString() == "推挤任务").ToList();
                                if (taskshere?.Count > 0)
                                {
                                    if (Waiting && TrafficJamTimeReal >= 10)
                                    {
                                        KillPushTask = (true, DateTime.Now);
                                        return;
                                    }
                                    else
                                        return;
                                }
                            }
                            // BypassStation being set means a detour is already pending, so only
                            // one avoidance is handled at a time.
                            if (BypassStation != null) return;//每一时刻只能避让一次

                            JObject jobj = JObject.Parse(e.Letter.Content);
                            {//由于行走的结果不被关心，无需在意
                                string str_roomSta = jobj["AvoidStations"]?.ToString();
                                // "AvoidStations" is a comma-separated list of station names, and
                                // empty entries are dropped. For example, "A,,B" becomes A and B,
                                // and each name is then resolved through
                                // Global.Instance.GetStation.
                                string[] roomSta = str_roomSta?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                List<IStation> avoidStations = roomSta?.Select(x => Global.Instance.GetStation(x)).ToList();

                                IAgv pushAgv = Global.Instance.GetAgv(jobj["SrcAgv"]?.ToString());
                                PushAgv = pushAgv;//锁区消除自己时需要

                                var r = SearchParkingPoint(this, pushAgv, avoidStations, null, true);
                                if (r != null)
                                {
                                    // The retreat target is stored as BypassStation instead of
                                    // starting a task. Routes are killed only when the AGV is
                                    // waiting and not in the middle of planning.
                                    BypassStation = new BypassStationType(r);
                                    if (Waiting && Planning == false)
                                        KillAllRoute();
                                }
                            }
                        }
                        else
                        {//由于行走的结果不被关心，无需在意
                            // When the AGV is not jammed but has tasks, it keeps them and ignores
                            // the request.
                            if (Tasks.Count > 0)
                            {
                                return;
                            }
                            JObject jobj = JObject.Parse(e.Letter.Content);
                            {//由于行走的结果不被关心，无需在意
                                string str_roomSta = jobj["AvoidStations"]?.ToString();
                                string[] roomSta = str_roomSta?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                List<IStation> avoidStations = roomSta?.Select(x => Global.Instance.GetStation(x)).ToList();

                                IAgv pushAgv = Global.Instance.GetAgv(jobj["SrcAgv"]?.ToString());
                                PushAgv = pushAgv;//锁区消除自己时需要

                                // The search is also given the pocket line of the station under
                                // the AGV's current mark point, or null when the location chain is
                                // incomplete.
                                var r = SearchParkingPoint(this, pushAgv, avoidStations, Location?.OnMarkPoint?.RelationSta?.BelongPocketLines?.FirstOrDefault(), true);
                                if (r != null)
                                {
                                    //已经被使用了的停靠点
                                    UsedParkingStas.Add(r);
                                    CurrentTaskResult = GoTo(r.MarkPointValueMirror, null, null, "推挤任务");
                                }
                            }
                        }
                    }
                }
            }
            else if (e.Letter.Title == "主动离开口袋")//由于是写死的口袋，所以不用管范围，主动离开口袋时对方要求离开的话进来的时候直接处理，只有推挤请求会出现线程安全问题
            {//不关心自己的走开是否成功
                if (BradeZo.Model.Global.Instance.EnablePush == false || CanBePush == false || HandLock)
                {
                    return;
                }

                // Only an AGV whose cached route carries a task responds. This branch never sends
                // a reply.
                if (CacheRoute?.Task != null)
                {
                    bool isProsh = false;
                    if (Tasks.Count > 0)
                    {
                        List<ITaskEntity> taskshere = Tasks.Where(x => x.TaskInfo?.ToString() == "推挤任务").ToList();
                        if (taskshere?.Count > 0)
                        {
                            if (Waiting && TrafficJamTimeReal >= 10)
                            {
                                KillPushTask = (true, DateTime.Now);
                                isProsh = true;
                                return;
                            }
                        }
                    }
                    JObject jobj = JObject.Parse(e.Letter.Content);
                    string pushAgvEqually = jobj["PushAgv"]?.ToString();
                    // "PushAgv" can list several pushing AGVs, separated by commas. The first one
                    // becomes PushAgv and is also passed to the parking search.
                    List<IAgv> pushAgvs = pushAgvEqually.Split(",", StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => Global.Instance.GetAgv(x)).ToList();
                    List<IStation> listArea = new List<IStation>();
                    // Gathers every station on the pushers' cached routes into the avoid list, so
                    // the retreat point is not chosen on their paths.
                    foreach (var item in pushAgvs)
                    {
                        if (item?.CacheRoute?.Stations?.Count > 0)
                            listArea.AddRange(item?.CacheRoute?.Stations);
                    }
                    PushAgv = pushAgvs.FirstOrDefault();
                    // Also adds the stations of this AGV's own pocket, taken from the first pocket
                    // line that is not a passageway, and passes that pocket to the search as well.
                    var oldMy = Location?.OnMarkPoint?.RelationSta?
                        .BelongPocketLines?.Where(x => x is not IPassageWays)?.FirstOrDefault();
                    if (oldMy != null)
                        listArea.AddRange(oldMy?.OrderStations);
                    var r = SearchParkingPoint(this, pushAgvs.FirstOrDefault(), listArea, oldMy, true);
                    if (r != null)
                    {
                        //把自己的终点锁定，到时候给推挤方看看
                        UsedParkingStas.Add(r);

                        // As in the jammed yield case, the detour is stored as BypassStation, and
                        // routes are killed only while the AGV is waiting and not planning.
                        BypassStation = new BypassStationType(r);//这样其他人在与我撞车时根据这个我会安排撤离
                        if (isProsh == false)
                        {
                            //容易撤离失败 304，我走开给 离开冲突区得到综合处理
                            if (Waiting && Planning == false)
                                KillAllRoute();
                        }
                    }

                    //避让点范围使用推挤方的局部局部导航路线
                }
            }
            else if (e.Letter.Title == "请离开冲突区")
            {
                //详见停靠区属性注释部分的  停靠车辆在外部任务目的地 解决方案
                if (Idle && (CacheRoute == null || CacheRoute.Empty) && Tasks?.Count == 0 && CurrentTaskResult == null)
                {
                    // The letter's Tag carries the control area that raised the conflict. The AGV
                    // acts only when that area allows collision vehicles to be sent to parking,
                    // lists this AGV among its hits, and has selected parkings.
                    ControlArea thisAreaLock = e.Letter.Tag as ControlArea;
                    if (thisAreaLock.AutoLetCollisionAgvGoToParking
                        && thisAreaLock.HitAgvs.Contains(this)
                        //这里写的比较仓促,对于那种有用编号的停靠区单独设置的不会受到影响
                        && thisAreaLock.SelecttedParkings?.Count > 0)
                    {
                        //这个系统推过来的停靠区，
                        IStation parking = null;
                        foreach (var tmpParking in thisAreaLock.SelecttedParkings)
                        {
                            // Skips parkings that are already full. For example, with
                            // CollisionMaxCapacity 2 and RealCount 2, the test fails and the
                            // parking is skipped. A null HitAgvs also makes the comparison false,
                            // so that parking is skipped too.
                            if (!(tmpParking.HitAgvs?.RealCount < tmpParking.CollisionMaxCapacity))
                                continue;

                            // Keeps only the stations that are the gate of their first
                            // non-passageway pocket line, which gives one entry point per pocket
                            // in this parking.
                            var rows = ControlAreaHelper.GetStations(tmpParking)?
                                .Where(x => x.BelongPocketLines?.Where(x => x is not IPassageWays).FirstOrDefault()?
                                                                  .Gate == x
                                ).ToList();
                            if (rows.Count > 0)
                            {
                                foreach (var tmpSta in rows)
                                {
                                    var area = tmpSta.BelongPocketLines.Where(x => x is not IPassageWays).FirstOrDefault();
                                    if (area != null)
                                    {
                                        // Prefers the deepest station of a gate's pocket and takes
                                        // the first pocket that yields one. If no pocket yields a
                                        // deepest station, it falls back to the first gate.
                                        var deepAreaSta = ControlAreaHelper.GetDeepestStation(area);

                                        if (deepAreaSta != null)
                                        {
                                            parking = deepAreaSta;
                                            break;
                                        }
                                    }
                                }
                                if (parking == null)
                                    parking = rows.FirstOrDefault();
                            }
                            // Stops at the first parking that produced a target, so the order of
                            // SelecttedParkings decides the choice.
                            if (parking != null)
                                break;
                        }
                        if (parking != null)
                        {
                            CurrentTaskResult = GoTo(parking.MarkPointValueMirror, null, null, "离开冲突区");
                        }
                    }
                }
                // This reply is sent for every such letter, whether or not a move was started.
                LetterHelper.Reply(e.Letter, "尝试离开中");
            }
            else if (e.Letter.Title == "资源点申请要求")
            {
                JObject jobj = JObject.Parse(e.Letter.Content);
                // Finds the resource owner whose ID matches the Guid in "ID". The "Prepare",
                // "Request" and "Release" fields are station names resolved through GetStation.
                var owner = Global.Instance.ResourceOwners.WhereFirstOrDefault(x => x.ID == jobj["ID"].ToObject<Guid>());
                var prepareStation = Global.Instance.GetStation(jobj["Prepare"]?.ToString());
                var requestStation = Global.Instance.GetStation(jobj["Request"]?.ToString());
                var releaseStation = Global.Instance.GetStation(jobj["Release"]?.ToString());
                // "Index" is read as an int and passed on with the owner and the three stations to
                // ResourceManagersAdd.
                var index = jobj["Index"].ToObject<int>();
                ResourceManagersAdd(owner, prepareStation, requestStation, releaseStation, index);
            }
        }

        #endregion
    }
}
