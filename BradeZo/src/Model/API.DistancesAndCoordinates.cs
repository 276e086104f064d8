/*
 * Extension helpers on the static API class cover several jobs: finding the nearest vehicle or
 * station, measuring distances, running repeating timers, attaching event handlers by reflection,
 * grading a link by ping time, and converting coordinates, angles and sizes. Every GetShortest
 * overload that takes vehicles ends up in the list-by-list search. That search collects one
 * distance per vehicle-station pair through GetDistance's callback and keeps the smallest. A
 * shared set guarded by lockGetShortest reserves the chosen vehicle until the result callback
 * returns, so concurrent searches pick different vehicles. GetDistance either reads a precomputed
 * distance or, when accurate is requested, runs the route planner. Ping feeds
 * CommuQualityEvaluate, and the conversion helpers scale by Global.Instance.Scale and transform
 * through the item's Dot.
 */
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.PublicAPI;
using static BradeZo.Items.Agv;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// 搜寻距离指定站点最近的小车
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="stations"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<(IAgv, IStation)?> GetShortest(this IList<IAgv> agvs, IList<IStation> stations, Action<(IAgv, IStation)?> Result, bool accurate = false, CancellationToken? cancellationToken = null)
        {
            (IAgv, IStation)? res;
            // Null lists end the search at once with a null result and no call to Result, unlike
            // the empty-candidate paths below, which do call Result with null.
            if (agvs == null || stations == null) { return null; }

            DateTime recordTime = DateTime.Now;
            // With no token given, a token from a new source is used, and nothing here cancels it.
            // A supplied token that is canceled before the run starts makes the continuation below
            // be skipped, and the await then throws.
            if (cancellationToken == null) { cancellationToken = new CancellationTokenSource().Token; }

            // Kept outside the run so the continuation can still release the claimed vehicle from
            // GetShortestLockAgvs if the run stops partway.
            IAgv selectAgvCache = null;
            res = null;
            await Task.Run(async () =>
            {
                (IAgv, IStation)? selected = null;

                // Holds one entry per pair that reported a distance. A pair with a null argument
                // reports nothing and a throwing pair is skipped. Failed lookups still add
                // double.MaxValue, so if every pair failed, one of those is still picked.
                List<(IAgv, IStation, double)> infos = new();
                foreach (var agv in agvs)
                {
                    foreach (var station in stations)
                    {
                        try
                        {
                            // Awaited one pair at a time, so each Add finishes before the next
                            // pair starts and the list is never written concurrently.
                            await agv.GetDistance(station, (c) =>
                            {
                                infos.Add((agv, station, c));
                            }, accurate, cancellationToken);
                        }
                        catch
                        {

                        }
                    }
                }

                if (infos.Count > 0)
                {
                    (IAgv, IStation, double) min = (null, null, 0);
                    var without = false;
                    // GetShortestLockAgvs holds vehicles handed out by a search still inside its
                    // Result callback. They are filtered out, and the nearest remaining vehicle is
                    // claimed in the same lock. Example: A at 3, B at 5, while another search is
                    // in its callback with A, so this call gets B.
                    lock (lockGetShortest)
                    {
                        var listTmp = infos.Where(x => !GetShortestLockAgvs.Contains(x.Item1));
                        if (listTmp.Any())
                        {
                            // MinBy keeps the first of equal distances, so ties go to the earlier
                            // vehicle in agvs, then the earlier station.
                            min = listTmp.Where(x => !GetShortestLockAgvs.Contains(x.Item1)).MinBy(x => x.Item3);
                            selectAgvCache = min.Item1;
                            GetShortestLockAgvs.Add(selectAgvCache);
                        }
                        else
                        {
                            // Every candidate vehicle is claimed elsewhere, so the caller hears
                            // null, the same as when no distance came back.
                            Result?.Invoke(null);
                            without = true;
                        }
                    }

                    if (!without)
                    {
                        selected = (min.Item1, min.Item2);
                        // Result runs while the vehicle is still claimed, so no other search can
                        // pick this vehicle until the callback returns.
                        Result?.Invoke((min.Item1, min.Item2));
                    }

                    lock (lockGetShortest)
                    {
                        // Releases the claim once Result has returned.
                        GetShortestLockAgvs.Remove(selectAgvCache);
                    }
                }
                else
                {
                    Result?.Invoke(null);
                }

                return selected;
            }, cancellationToken.Value).ContinueWith(task =>
            {
                // Runs even when the run faulted, for example when Result threw before the release
                // above, so the claim is dropped in every non-canceled outcome; task.Result then
                // rethrows that fault to the caller.
                if (selectAgvCache != null)
                {
                    lock (lockGetShortest)
                    {
                        GetShortestLockAgvs.Remove(selectAgvCache);
                    }
                }
                res = task?.Result;
            }, TaskContinuationOptions.NotOnCanceled);

            return res;
        }

        /// <summary>
        /// 搜寻距离指定站点最近的小车
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="stations"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<(IAgv, IStation)?> GetShortest(this IList<BradeZo.Items.Agv> agvs, IList<IStation> stations, Action<(IAgv, IStation)?> Result, bool accurate = false, CancellationToken? cancellationToken = null)
        {
            // Casts each concrete vehicle to IAgv in a new list and defers to the list-by-list
            // search.
            return await agvs.Cast<IAgv>().ToList().GetShortest(stations, Result, accurate, cancellationToken);
        }

        /// <summary>
        /// 搜寻距离指定站点最近的站点
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="stations"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<IStation> GetShortest(this IAgv agv, IList<IStation> stations, Action<IStation> Result, bool accurate = false, CancellationToken? cancellationToken = null)
        {
            // One-vehicle search. The result is the nearest station, or null when no distance came
            // back or this vehicle is claimed by another search.
            var res = await new List<IAgv>() { agv }.GetShortest(stations, (a) =>
            {
                Result?.Invoke(a?.Item2);
            }, accurate, cancellationToken);

            return res?.Item2;
        }

        /// <summary>
        /// 搜寻距离指定站点最近的站点
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="stations"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<IStation> GetShortest(this BradeZo.Items.Agv agv, IList<IStation> stations, Action<IStation> Result, bool accurate = false, CancellationToken? cancellationToken = null)
        {
            return await ((IAgv)agv).GetShortest(stations, Result, accurate, cancellationToken);
        }

        /// <summary>
        /// 搜寻距离指定站点最近的小车
        /// </summary>
        /// <param name="agvs"></param>
        /// <param name="station"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<IAgv> GetShortest(this IList<IAgv> agvs, IStation station, Action<IAgv> Result, bool accurate = false, CancellationToken? cancellationToken = null)
        {
            // One-station search that keeps only the vehicle part; Result receives null whenever
            // the list search finds nothing.
            var res = await agvs.GetShortest(new List<IStation>() { station }, (a) =>
            {
                Result?.Invoke(a?.Item1);
            }, accurate, cancellationToken);

            return res?.Item1;
        }

        /// <summary>
        /// 搜寻距离指定站点最近的小车
        /// </summary>
        /// <param name="agvs"></param>
        /// <param name="station"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<IAgv> GetShortest(this IList<BradeZo.Items.Agv> agvs, IStation station, Action<IAgv> Result, bool accurate = false, CancellationToken? cancellationToken = null)
        {
            return await agvs.Cast<IAgv>().ToList().GetShortest(station, Result, accurate, cancellationToken);
        }

        /// <summary>
        /// 搜寻距离指定站点最近的站点
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="stations"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<IStation> GetShortest(this IList<IStation> stations, IStation targetSta,
            Action<IStation> Result, CancellationToken? cancellationToken = null)
        {
            // Null input returns null without calling Result. This search claims nothing and takes
            // no lock.
            if (stations == null || targetSta == null) { return null; }

            if (cancellationToken == null) { cancellationToken = new CancellationTokenSource().Token; }

            // The token is only handed on to each distance lookup, not to this Task.Run.
            return await Task.Run(async () =>
            {
                IStation selected = null;

                List<(IStation, double)> infos = new();
                foreach (var station in stations)
                {
                    try
                    {
                        // A failing lookup reports double.MaxValue, so that station still competes
                        // but cannot beat any station that reported a real distance.
                        await station.GetDistance(targetSta, (a) =>
                        {
                            infos.Add((station, a));
                        }, cancellationToken);
                    }
                    catch
                    {

                    }
                }

                if (infos.Count > 0)
                {
                    // Ties keep the first station in the list.
                    var min = infos.MinBy(x => x.Item2);
                    selected = min.Item1;
                    Result?.Invoke(min.Item1);
                }
                else
                {
                    Result?.Invoke(null);
                }

                return selected;
            });
        }

        /// <summary>
        /// 获得agv与站点之间的距离，返回长度既有可能是东西
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="station"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task GetDistance(this IStation station1, IStation station2, Action<double> Result, CancellationToken? cancellationToken = null)
        {
            // A null Result also returns at once, so a collecting caller sees no entry for this
            // pair.
            if (station1 == null || station2 == null || Result == null) { return; }

            if (cancellationToken == null) { cancellationToken = new CancellationTokenSource().Token; }

            // The empty NotOnCanceled continuation lets a faulted run complete normally, while a
            // run canceled before starting makes this await throw without Result being called.
            await Task.Run(async () =>
            {
                try
                {
                    // A missing mark point on the first station passes a null index to
                    // GetKnownDistance. A missing one on the second station throws, and the catch
                    // reports double.MaxValue.
                    double dist = BradeZo.Items.MapAnalysisInfo.Instance.GetKnownDistance(station1.MarkPoint?.GetCurrentIndex(), station2.MarkPoint.GetCurrentIndex());
                    Result?.Invoke(dist);
                }
                catch
                {
                    Result?.Invoke(double.MaxValue);
                }
            }, cancellationToken.Value).ContinueWith(task =>
            {

            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// 获得agv与站点之间的距离，返回长度既有可能是东西
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="station"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task GetDistance(this IAgv agv, IStation station, Action<double> Result, bool accurate = false, CancellationToken? cancellationToken = null)
        {
            // A null argument or a null Result returns at once without reporting anything.
            if (agv == null || station == null || Result == null) { return; }

            if (cancellationToken == null) { cancellationToken = new CancellationTokenSource().Token; }

            await Task.Run(async () =>
            {
                try
                {
                    // The index is taken only when the vehicle stands on a mark point; otherwise
                    // it is null and the fast path is used even when accurate was requested.
                    int? agvIdx = (agv.Location.GetAgvOn() as IMarkPoint)?.GetCurrentIndex();
                    if (!accurate || agvIdx == null)// 模糊计算 非常快
                    {
                        // Fast path: a table lookup between mark-point indices with no route
                        // planning.
                        double dist = BradeZo.Items.MapAnalysisInfo.Instance.GetKnownDistance((agv.Location.GetAgvOn() as IMarkPoint)?.GetCurrentIndex(), station.MarkPoint.GetCurrentIndex());
                        Result?.Invoke(dist);
                    }
                    else
                    {
                        // Accurate path: the planner gets a runtime context holding the vehicle
                        // plus start and target indices under the keys 起始点 and 目标点, with -1 as the
                        // target when the station has no mark point.
                        IRunTimeInfoCollection runtimes = new RunTimeInfoCollection();
                        runtimes.Add(agv);
                        runtimes.Add("起始点", agvIdx.Value);
                        runtimes.Add("目标点", station?.MarkPoint == null ? -1 : station.MarkPoint.GetCurrentIndex());

                        // With no target mark point no route is planned and Result is never
                        // called, so a list search drops this pair instead of ranking it.
                        if (station?.MarkPoint != null)
                        {
                            // Search depth is capped by the vehicle's NavigateMaxDepth.
                            var roads = await BradeZo.Items.ViVi.Route((RunTimeInfoCollection)runtimes, BradeZo.Items.MapAnalysisInfo.Instance, agvIdx.Value, station.MarkPoint.GetCurrentIndex(),
                                agv.NavigateMaxDepth);

                            // No route reports long.MaxValue, about 9.22e18 as a double, which
                            // still ranks below double.MaxValue from a failed lookup.
                            if (roads == null || roads.Routes.Count == 0) { Result?.Invoke(long.MaxValue); return; }

                            Result?.Invoke(roads == null ? long.MaxValue : roads.HopeDistance);
                        }
                    }
                }
                catch
                {
                    // Any exception, including one from the planner, reports double.MaxValue
                    // instead of failing the caller.
                    Result?.Invoke(double.MaxValue);
                }

            }, cancellationToken.Value).ContinueWith(task =>
            {

            }, TaskContinuationOptions.NotOnCanceled);
        }

        public static async Task ScreenWarning(string title, string detail, int delayTime = 5)
        {
            await PublicAPI.Tools.ScreenWarning(title, detail, delayTime);
        }

        public static void ajax(AJAX ajax)
        {
            BradeZo.PublicAPI.HttpTool.ajax(ajax);
        }

        public static TaskControl SetInterval(Action<TaskControl> action, int ms, bool _internal = false)
        {
            // A null action or an interval below 1 ms creates nothing and returns null.
            if (action == null || ms < 1) return null;
            var control = new TaskControl();
            // Non-internal timers are recorded in TaskControls, keyed by the string form of the
            // action's target object.
            if (!_internal) TaskControls.Add((action.Target.ToString(), control));
            var t = Task.Run(async () =>
            {
                while (true)
                {
                    // The delay comes before each call, so the first call happens ms after start
                    // and later calls come ms after the previous one ends. Example: ms 1000 with a
                    // 200 ms action gives calls about every 1200 ms.
                    await Task.Delay(ms);
                    // Break is checked only after the delay, so setting it stops the loop before
                    // the next call. The token given to Task.Run only affects a start that has not
                    // happened yet and is not checked inside the loop.
                    if (control.Break) { break; }

                    try
                    {
                        // Exceptions from the action are swallowed so one failing tick does not
                        // end the timer.
                        action?.Invoke(control);
                    }
                    catch
                    {

                    }
                }

            }, control.Cts.Token).ContinueWith(task =>
            {

            }, TaskContinuationOptions.NotOnCanceled);

            // The returned control is the caller's handle for stopping the loop through Break.
            return control;
        }

        internal static void EventAdd<T>(this object item, Action<object, T> callBack, object _target)
        {
            if (item == null || callBack == null) return;
            // Handlers are recorded under the string form of this target, which defaults to the
            // callback's target; the delegate itself is always bound to callBack.Target.
            var target = _target == null ? callBack.Target : _target;
            // The event name is T's type name with every "Args" removed, so a T named
            // ArrivedEventArgs looks for an event named ArrivedEvent.
            var eventName = typeof(T).Name.Replace("Args", "");

            var type = item.GetType();
            var eventInfo = type.GetEvent(eventName);
            if (eventInfo == null)
            {
                // Fallback: "Protocol" is inserted before the first "Event", so ArrivedEvent
                // becomes ArrivedProtocolEvent. If neither name exists, nothing is attached.
                var ie = eventName.IndexOf("Event");
                if (ie != -1)
                {
                    eventName = eventName.Insert(ie, "Protocol");
                    eventInfo = type.GetEvent(eventName);
                }
                if (eventInfo == null) return;
            }
            // Handlers added earlier through this method for the same item, event and target
            // string are detached first, so a repeat call replaces rather than stacks. Two targets
            // with equal ToString output share one slot.
            var staleHandlers = ScriptHandler.Where(x => x.Item1 == item && x.Item2 == eventInfo && x.Item3 == target.ToString()).ToList();
            foreach (var staleHandler in staleHandlers)
            {
                try
                {
                    // A removal that throws leaves its entry in ScriptHandler.
                    eventInfo?.RemoveEventHandler(item, staleHandler.Item4);
                    ScriptHandler.Remove(staleHandler);
                }
                catch
                {

                }
            }

            Delegate handle = null;
            // Reads the type of the second parameter of the handler delegate's Invoke; a handler
            // is attached only when it resolves.
            var eventParam = eventInfo.EventHandlerType?.GetMethod("Invoke")?.GetParameters()[1]?.ParameterType;
            if (eventParam != null)
            {
                // Builds a delegate of the event's own handler type from the callback's target and
                // method pointer, because an Action<object, T> cannot be added directly to an
                // event of another delegate type. The event's handler signature must therefore
                // match the callback's.
                handle = (Delegate)eventInfo.EventHandlerType.GetConstructors()[0].Invoke(new object[] { callBack.Target, callBack.Method.MethodHandle.GetFunctionPointer() });
                // Recorded before attaching so a later EventAdd with the same key can find and
                // detach it.
                ScriptHandler.Add((item, eventInfo, target.ToString(), handle));
                eventInfo?.AddEventHandler(item, handle);
            }
        }

        public static void EventAdd<T>(this object item, Action<object, T> callBack)
        {
            // Uses the callback's own target as the key.
            item.EventAdd(callBack, callBack?.Target);
        }

        /// <summary>
        /// Ping一下，成功会返回响应时间
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static async Task Ping(string ip, Action<bool, string, long, int?> callback)
        {
            // Without a callback no ping is sent. An ip that is not a valid address makes
            // IPAddress.Parse throw to the caller before any callback.
            if (callback == null) return;
            System.Net.NetworkInformation.Ping pingSender = new();
            // The fixed ASCII payload is sent with DontFragment set, and PingTimeout is the wait
            // limit in milliseconds.
            System.Net.NetworkInformation.PingOptions options = new()
            {
                DontFragment = true,
            };
            string data = "hello bradezo!";
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);

            var pingRes = pingSender.SendPingAsync(System.Net.IPAddress.Parse(ip), PingTimeout, buffer, options);

            await pingRes.ContinueWith(t =>
            {
                // A faulted send reports failure with long.MaxValue as the time and no TTL.
                if (t.Exception != null)
                {
                    callback?.Invoke(false, "出现异常", long.MaxValue, null);
                    return;
                }

                var res = t.Result;

                if (res == null)
                {
                    callback?.Invoke(false, "未收到回复", long.MaxValue, null);
                    return;
                }

                // Success reports the round-trip time and TTL. Any other status reports its enum
                // name as the message, along with the reply's round-trip time.
                if (res.Status == System.Net.NetworkInformation.IPStatus.Success)
                    callback?.Invoke(true, "", res.RoundtripTime, res.Options.Ttl);
                else
                    callback?.Invoke(false, res.Status.ToString(), res.RoundtripTime, res?.Options?.Ttl);
            });
        }

        /// <summary>
        /// 针对通讯媒介的评估上下文，长度应当在0.0~1.0之间
        /// </summary>
        /// <param name="media"></param>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static async Task CommuQualityEvaluate(this ICommuMedia media, ICommuOwner dev, Action<double> callback)
        {
            // No device info or no callback means the method returns without pinging or calling
            // back.
            var info = media.GetDevInfo(dev);
            if (info == null) return;
            if (callback == null) return;

            await Ping(info.IP, (bool success, string msg, long time, int? ttl) =>
            {
                if (!success) { callback?.Invoke(0); return; }

                // The grade falls linearly from 1 at zero round-trip time to 0 at PingTimeout. If
                // PingTimeout were 1000, a 250 ms reply would give (1000 - 250) / 1000 = 0.75.
                // Failures, timeouts included, give 0.
                double grade = (double)(PingTimeout - time) / PingTimeout;
                callback?.Invoke(grade);
            });
        }

        /// <summary>
        /// 获得距离指定站点最近距离的小车
        /// </summary>
        /// <param name="agvs"></param>
        /// <param name="station"></param>
        /// <returns></returns>
        public static async Task GetNearestAgv(this IEnumerable<IAgv> agvs, string mark, Action<IAgv> callback)
        {
            // An unknown mark or a station without a mark point returns without calling back.
            var station = GetStation(mark);
            if (station == null || station?.MarkPoint == null) return;
            await Task.Run(async () =>
            {
                RunTimeInfoCollection runtimes = new();
                RuleCollection rules = new();
                List<int> byPassIdx = new();
                List<(IAgv, double)?> dists = new();
                foreach (var agv in agvs)
                {
                    try
                    {
                        // Each vehicle gets a TempletePathRatioCache created here on first use.
                        if (agv.TempletePathRatioCache == null) agv.TempletePathRatioCache = new TempletePathRatioCache(agv);

                        var agvLocation = agv?.Location?.OnMarkPoint;
                        // Vehicles not standing on a mark point are skipped.
                        if (agvLocation == null)
                        {
                            continue;
                        }
                        int src = agvLocation.GetCurrentIndex();
                        int dest = station.MarkPoint.GetCurrentIndex();
                        // A vehicle already on the target point counts as distance 0 without route
                        // planning.
                        if (src == dest)
                        {
                            dists.Add((agv, 0d));
                            continue;
                        }
                        // The path comes back as mark-point indices; fewer than two means no
                        // usable path, and the vehicle is skipped.
                        var maybeRoutes = BradeZo.Modules.Algorithm.Dijkstra.DijkstraAlgorithmToRoutes(false, false, false, false, BradeZo.Items.MapAnalysisInfo.Instance, agv, byPassIdx, src, dest, null);
                        if (!(maybeRoutes?.Count >= 2)) continue;
                        double dist = 0d;
                        if (maybeRoutes?.Count >= 2)
                        {
                            for (int i = 0; i < maybeRoutes.Count - 1; i++)
                            {

                                int fromIndex = maybeRoutes[i];
                                int toIndex = maybeRoutes[i + 1];
                                // Distance is the sum of the map's segment lengths along the path,
                                // leaving out NaN segments. Example: indices 3, 7, 9 with lengths
                                // 2.5 and NaN give 2.5.
                                var length = BradeZo.Items.MapAnalysisInfo.Instance[fromIndex, toIndex];
                                if (!double.IsNaN(length)) dist += length;
                            }
                        }
                        dists.Add((agv, dist));
                    }
                    catch
                    {
                    }
                }

                // No candidate yields null, which still reaches the callback.
                if (dists.Count == 0) return null;

                // Ties keep the first vehicle in enumeration order.
                return dists.MinBy(x => x?.Item2)?.Item1;
            }).ContinueWith(t =>
            {
                // If the search faulted, for example when agvs is null, the callback is not
                // called.
                if (t.Exception != null)
                {
                    return;
                }
                callback?.Invoke(t.Result);
            });
        }

        /// <summary>
        /// 计算和具体图元的关系，转到通用轴系进行使用
        /// </summary>
        /// <param name="item"></param>
        /// <param name="coordinate"></param>
        /// <returns></returns>
        public static Point ToSystemCoordinate(this BradeZo.Items.IItem item, Point coordinate)
        {
            // Without an item or Dot the point is returned unchanged and unscaled; otherwise it is
            // scaled to pixels, then mapped out of the Dot's axes.
            if (item == null || item.Dot == null) return coordinate;
            var dot = item.Dot;
            if (dot == null) return coordinate.ToPixelPoint();
            return DotInfoHelper.ConvertFromDotCoordinate(dot, coordinate.ToPixelPoint());
        }

        /// <summary>
        /// 计算和具体图元的关系，从通用轴系转换到图元的轴系
        /// </summary>
        /// <param name="item"></param>
        /// <param name="coordinate"></param>
        /// <returns></returns>
        public static Point ToWorldCoordinate(this BradeZo.Items.IItem item, Point coordinate)
        {
            // Mirror of ToSystemCoordinate: maps into the Dot's axes first, then scales to world
            // units.
            if (item == null || item.Dot == null) return coordinate;
            var dot = item.Dot;
            if (dot == null) return coordinate.ToWorldPoint();
            return DotInfoHelper.ConvertToDotCoordinate(dot, coordinate).ToWorldPoint();
        }

        /// <summary>
        /// 当前轴系与转换层级下的轴系进行角度转换，将转换角度计算至目标角度上，比如Items.Agv.Location的角度是应用当前轴系的，我们需要应用层级Dot间的转换，那么，应当使用此方法转换
        /// </summary>
        /// <param name="item"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double ToSystemAngle(this BradeZo.Items.IItem item, double angle)
        {
            // No Dot or no parent Dot means the angle is returned untouched.
            if (item == null || item.Dot == null) return angle;
            var dot = item.Dot;
            if (dot == null || dot.BelongDot == null) return angle;
            // Each inverted axis of the parent Dot flips the sense of rotation, so one inversion
            // mirrors the angle and two cancel out. Example: ReferenceAngle 90, angle 30: no or
            // both inversions give -60, one gives -30 - 90 = -120.
            bool positive = true;
            if (dot.BelongDot?.YAxisInvert ?? false) positive = !positive;
            if (dot.BelongDot?.XAxisInvert ?? false) positive = !positive;
            return positive ? angle - dot.BelongDot.ReferenceAngle : -angle - dot.BelongDot.ReferenceAngle;
        }

        /// <summary>
        /// 与上述方法相反，上述方法是计算当前轴系转换后的足迹上的角度，此方法用于计算当前真实角度进行转换后得到的当前角度，通常来说，`Items.Agv.Speed`和`Items.Agv.Location.Angle`等由View轴系赋予的变量信息，通常进行计算时，需要转到真实角度上，此方法可以转到真实角度
        /// </summary>
        /// <param name="item"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double ToWorldAngle(this BradeZo.Items.IItem item, double angle)
        {
            if (item == null || item.Dot == null) return angle;
            var dot = item.Dot;
            if (dot == null || dot.BelongDot == null) return angle;
            bool positive = true;
            if (dot.BelongDot?.YAxisInvert ?? false) positive = !positive;
            if (dot.BelongDot?.XAxisInvert ?? false) positive = !positive;
            // Undoes ToSystemAngle. With ReferenceAngle 90, -60 maps back to 30 when the sense is
            // kept, and -120 maps to 120 - 90 = 30 with one axis inverted.
            return positive ? angle + dot.BelongDot.ReferenceAngle : -angle - dot.BelongDot.ReferenceAngle;
        }

        /// <summary>
        /// 数量级转换：从像素数量级上转为实际数量级
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static double ToWorldSize(this double size)
        {
            // Multiplies by Global.Instance.Scale; for example, Scale 0.5 turns 40 pixels into 20.
            return size * Global.Instance.Scale;
        }

        /// <summary>
        /// 数量级转换：从真实数量级上转为像素数量级
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static double ToPixelSize(this double size)
        {
            // Inverse of ToWorldSize. A Scale of 0 gives infinity or NaN here rather than an
            // exception.
            return size / Global.Instance.Scale;
        }

        /// <summary>
        /// 数量级转换：从像素数量级上转为实际数量级
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Point ToWorldPoint(this Point pos)
        {
            // Both axes are scaled alike with no offset, so the origin stays where it is.
            return new Point(pos.X * Global.Instance.Scale, pos.Y * Global.Instance.Scale);
        }

        /// <summary>
        /// 数量级转换：从真实数量级上转为像素数量级
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Point ToPixelPoint(this Point pos)
        {
            // Divides both axes by the same Scale, undoing ToWorldPoint.
            return new Point(pos.X / Global.Instance.Scale, pos.Y / Global.Instance.Scale);
        }

        /// <summary>
        /// 数量级转换：从真实数量级上转为像素数量级
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static BradeZo.Items.CargoSize ToPixelSize(this BradeZo.Items.CargoSize size)
        {
            // Width, length and height are each divided by the same Scale.
            return new BradeZo.Items.CargoSize(size.Width / Global.Instance.Scale, size.Length / Global.Instance.Scale, size.Height / Global.Instance.Scale);
        }
    }
}
