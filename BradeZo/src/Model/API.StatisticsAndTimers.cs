/*
 * Runs a background statistics collector that waits until recovery has finished, then writes
 * project, device, communication and per-AGV figures through LHelper on a cycle of BaseInterval
 * seconds; the file also holds a few small helpers. InitStatistic first polls breakFlag2 and
 * RecoveryFinished. It then starts one collector task whose loop writes per-AGV data and
 * CPU/FPS/RAM samples on every pass, and a heavier project-wide block on every third pass after
 * the first three. DisposeStatistic and the collector's completion continuation share breakFlag2,
 * RecoveryFinished, task2 and cancellationTokenSource2, so stopping and restarting both go through
 * those fields. The helpers are dialog and log pass-throughs, a config lookup by name, a
 * dotted-path JObject insert, and SetTimeout/SetInterval timers that return a TaskControl.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Model.Commu.Stream;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.LikeRedis;
using BradeZo.Modules.Update;
using BradeZo.PublicAPI;
using static BradeZo.PublicAPI.Tools;
using BradeZo.PublicAPI.WebHttp;
using BradeZo.Viewer.View;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static BradeZo.Items.Picture;

namespace BradeZo.Model
{
    public static partial class API
    {
        #region 统计
        /// <summary>
        /// 初始化统计
        /// </summary>
        public static void InitStatistic()
        {
            // Statistics are collected only when the LRedis store is enabled; otherwise nothing
            // starts, not even the wait loop.
            if (!Global.Instance.EnableLRedis)
                return;
            // Pass counter captured by the collector loop. Starting at 0, the heavy block first
            // runs on the fourth pass, after increments 0→1→2→3. After that it runs every third
            // pass, because the counter is reset to 0 and then immediately incremented to 1.
            var timeCnt3s = 0;
            var task = Task.Run(async () =>
           {
               // Polls every 10 ms with no timeout until a previous stop has been cleared
               // (breakFlag2 false) and RecoveryFinished is true. Until both hold, the collector
               // is never started.
               while (true)
               {
                   //等待捆绑执行完成
                   if (!breakFlag2 && RecoveryFinished)
                   {
                       break;
                   }
                   await Task.Delay(10);
               }
           }).ContinueWith((task) =>
           {
               // Cancels the token of any previous collector before replacing it. The loop leaves
               // through breakFlag2, or ends cancelled when its own token is cancelled.
               if (task2 != null) cancellationTokenSource2.Cancel();
               // Each collector gets a fresh source. The loop reads the local token, not the
               // field, so a later InitStatistic cancels this collector through its own source
               // before replacing the field.
               cancellationTokenSource2 = new CancellationTokenSource();
               var token = cancellationTokenSource2.Token;
               task2 = Task.Run(async () =>
               {
                   // The AGV and station name lists are written once, when the collector starts,
                   // not on every pass.
                   LHelper.Write<string>("AgvList", string.Join(",", Global.Instance.Agvs.Select(x => x.Name).ToList()), "Agv列表");
                   LHelper.Write<string>("StationList", string.Join(",", Global.Instance.Stations.Select(x => x.MarkPointValueMirror).ToList()), "站点列表");
                   while (true)
                   {
                       // Cancellation is checked only here, outside the try, so the
                       // OperationCanceledException escapes the catch below. The task then ends as
                       // cancelled, which skips the flag-reset continuation. Task.Delay below
                       // takes no token, so a cancel is seen only after the current delay.
                       token.ThrowIfCancellationRequested();
                       try
                       {
                           // Heavy block with project, version, resource and count figures. If
                           // anything in it throws, timeCnt3s is neither reset nor incremented, so
                           // the block is retried on the next pass.
                           if (timeCnt3s >= 3)
                           {
                               LHelper.Write<string>("ProjectPath", Global.Instance.CurrentProjectPath, "项目路径");
                               LHelper.Write<string>("SystemVersion", Global.Version, "系统版本");
                               LHelper.Write<string>("CurrentCPU", Global.Instance.CPU.ToString("0.0") + "%", "当前CPU");
                               LHelper.Write<string>("CurrentRAM", Global.Instance.RAM.ToString("0.0") + "Mb", "当前内存");
                               LHelper.Write<string>("CurrentFPS", Global.Instance.FPS.ToString("0.0") + "Hz", "当前FPS");
                               LHelper.Write<string>("ProjectName", Path.GetFileNameWithoutExtension(Global.Instance.CurrentProjectPath), "项目名");
                               LHelper.Write<string>("UpdateString", UpdateProcess.Instance.NewUpdateString, "更新提示");
                               LHelper.Write<string>("ProjRealName", ProjRealName, "真实项目名称");
                               LHelper.Write<string>("ContactPerson", ContactPerson, "紧急联系人");
                               LHelper.Write<string>("TechSupport", TechSupport, "技术支持");
                               LHelper.Write<int>("DevCount", Global.Instance.Agvs.Count, "载具总数信息");
                               LHelper.Write<int>("StationsCount", Global.Instance.Stations.Count, "站点总数信息");
                               LHelper.Write<int>("WorkStationsCount", Global.Instance.Stations.Where(x => x.IsWorkStation).Count(), "站点总数信息");
                               LHelper.Write<int>("PathsCount", Global.Instance.Paths.Count, "路径总数信息");
                               LHelper.Write<int>("DoorsCount", Global.Instance.Doors.Count, "电动门总数");
                               LHelper.Write<int>("ElevatorsCount", Global.Instance.Elevators.Count, "电梯总数");
                               LHelper.Write<int>("SignalGeneratorsCount", Global.Instance.SignalGenerators.Count, "对接机构总数");
                               // Up to the last 128 OnLinePerHour entries are averaged to get the
                               // online count.
                               var onlines = LHelper.GetList("OnLinePerHour")?.TakeLast(128)?.ToList();
                               if (onlines != null)
                               {
                                   double sum = onlines?.Sum(x => x.ToJsonValue<int>(1)) ?? 0;
                                   double onlineAverage = sum / onlines.Count;
                                   if (Global.Instance.Agvs?.Count > 0)
                                   {
                                       // The average online count as a percentage of the current
                                       // AGV count, capped at 100. For example, an average of 4
                                       // online out of 5 AGVs gives 80, while 6 out of 5 would
                                       // give 120 and is written as 100.
                                       var rate = onlineAverage * 100 / Global.Instance.Agvs.Count;
                                       LHelper.Write<double>("AverageOnlineRate", rate > 100 ? 100 : rate, "平均上线率");
                                   }
                               }
                               // LastRunningTime is refreshed on every heavy pass, while
                               // ProjectStartTime is set only while it is empty, so the difference
                               // between them grows as the system runs.
                               LastRunningTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                               LHelper.Write<string>("LastRunningTime", LastRunningTime);
                               if (string.IsNullOrEmpty(ProjectStartTime))
                               {
                                   ProjectStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                   LHelper.Write<string>("ProjectStartTime", ProjectStartTime);
                               }
                               var last = LastRunningTime.ToDate();
                               var start = ProjectStartTime.ToDate();
                               // Duration keeps the span non-negative even if the start is later
                               // than the last time. For example, a start 5 min 30 s before the
                               // last time gives TotalRunningTime "330".
                               var running = (last - start).Duration();
                               TotalRunningTime = running.TotalSeconds.ToString();
                               LHelper.Write<string>("TotalRunningTime", TotalRunningTime, "运行总时长");
                               LHelper.Write<double>("TotalRunDistance", TotalRunDistance, "运行总里程");
                               LHelper.Write<int>("FinishedTaskCount", FinishedTaskCount, "总完成任务数");
                               LHelper.Write<int>("NavigateCount", NavigateCount, "导航总次数");
                               LHelper.Write<long>("CommuTotalUpCount", CommuTotalUpCount, "上行数据总数");
                               LHelper.Write<long>("CommuTotalDownCount", CommuTotalDownCount, "下行数据总数");
                               LHelper.Write<int>("AgvsCount", Global.Instance.Agvs.Count, "Agv总数");
                               LHelper.Write<int>("StationsCount", Global.Instance.Stations.RealCount, "站点总数");
                               LHelper.Write<int>("DoorsCount", Global.Instance.Doors.Count, "门类设备总数");
                               LHelper.Write<int>("ElevatorsCount", Global.Instance.Elevators.Count, "电梯设备总数");
                               LHelper.Write<int>("PicturesCount", Global.Instance.Pictures.Count, "图元总数");
                               // Each AddDateValue call files a running counter under a bucket key
                               // built from the current hour, day or month. When the call returns
                               // true, the in-memory counter is zeroed so counting starts again
                               // from 0.
                               if (LHelper.AddDateValue<double>("DistancePerHour", DistancePerHour, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "每小时运行公里数", 720))
                                   DistancePerHour = 0;
                               if (LHelper.AddDateValue<int>("FinishedTaskPerHour", FinishedTaskPerHour, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "每小时完成任务数", 720))
                                   FinishedTaskPerHour = 0;
                               if (LHelper.AddDateValue<int>("FinishedTaskPerDay", FinishedTaskPerDay, DateTime.Now.ToString("yyyy-MM-dd"), 0, "每天完成任务数", 720))
                                   FinishedTaskPerDay = 0;
                               if (LHelper.AddDateValue<int>("FinishedTaskPerMonth", FinishedTaskPerMonth, DateTime.Now.ToString("yyyy-MM"), 0, "每月完成任务数", 120))
                                   FinishedTaskPerMonth = 0;
                               if (LHelper.AddDateValue<int>("ErrorTaskPerHour", ErrorTaskPerHour, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "每小时出错任务数", 720))
                                   ErrorTaskPerHour = 0;
                               if (LHelper.AddDateValue<int>("ErrorTaskPerDay", ErrorTaskPerDay, DateTime.Now.ToString("yyyy-MM-dd"), 0, "每天出错任务数", 720))
                                   ErrorTaskPerDay = 0;
                               if (LHelper.AddDateValue<int>("ErrorTaskPerMonth", ErrorTaskPerMonth, DateTime.Now.ToString("yyyy-MM"), 0, "每月出错任务数", 120))
                                   ErrorTaskPerMonth = 0;
                               // Online, offline, connected and disconnected AGV counts are
                               // sampled as current snapshots. Nothing is reset here, unlike the
                               // accumulated counters above.
                               LHelper.AddDateValue<int>("OnLinePerHour", Global.Instance.Agvs.Where(x => x.OnLine).Count(), DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "每小时上线数量", 720);
                               LHelper.AddDateValue<int>("OffLinePerHour", Global.Instance.Agvs.Where(x => !x.OnLine).Count(), DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "每小时下线数量", 720);
                               LHelper.AddDateValue<int>("AgvConnecttedPerHour", Global.Instance.Agvs.Where(x => x.Connectted).Count(), DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "每小时通讯连接数量", 720);
                               LHelper.AddDateValue<int>("AgvDisconnecttedPerHour", Global.Instance.Agvs.Where(x => !x.Connectted).Count(), DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "每小时通讯断开数量", 720);
                               // For each communication unit, a server also reports sent and
                               // received bytes for each client under the client's name. Every
                               // unit writes its own byte and connection counters, which are
                               // written as null when CommuInfo is null.
                               Global.Instance.CommuEntitys.Foreach(commu =>
                               {
                                   var name = commu.Name;
                                   if ((commu as IServer)is IServer server)
                                   {
                                       // ToList copies the client sequence before the writes, so
                                       // the loop walks a fixed list.
                                       var clientDevs = server.ClientDevs.ToList();
                                       foreach (var dev in clientDevs) 
                                       {
                                           var remoteName = dev.Name;
                                           LHelper.Write<int>(remoteName + "_CUpBytes", dev.UpStreamBytes, "客户端通讯单元发送数据量");
                                           LHelper.Write<int>(remoteName + "_CDownBytes", dev.DownStreamBytes, "客户端通讯单元接收数据量");
                                       }
                                   }
                                   LHelper.Write<int?>(name + "_UpBytes", commu?.CommuInfo?.CommuSendDataCount, "通讯单元发送数据量");
                                   LHelper.Write<int?>(name + "_DownBytes", commu?.CommuInfo?.CommuRecvDataCount, "通讯单元接收数据量");
                                   LHelper.Write<int?>(name + "_ConnectCount", commu?.CommuInfo?.ConnectCount, "通讯单元连接次数");
                                   LHelper.Write<int?>(name + "_DisconnectCount", commu?.CommuInfo?.DisconnectCount, "通讯单元断开次数");
                               });
                               timeCnt3s = 0;
                           }
                           timeCnt3s++;
                           Global.Instance.Agvs.Foreach(agv =>
                           {
                               // Location is the mark point value when the AGV is on a mark point,
                               // otherwise the path name when it is on a path, otherwise the empty
                               // string.
                               var location = "";
                               if (agv.Location?.OnMarkPoint != null)
                                   location = agv.Location?.OnMarkPoint?.MarkPointValueMirror;
                               else if (agv.Location?.OnPath != null)
                                   location = agv.Location?.OnPath?.DefaultName;
                               // All per-AGV keys are prefixed with the AGV name, so two AGVs with
                               // the same name would write to the same keys.
                               LHelper.Write<string>(agv.Name + "_Name", agv.Name, "名称");
                               LHelper.Write<double>(agv.Name + "_CurrentBatteryValue", agv.AgvInfo.BatteryCapacity, "当前电量");
                               LHelper.Write<double>(agv.Name + "_CurrentVoltageValue", agv.AgvInfo.BatteryVoltage, "当前电压");
                               LHelper.Write<string>(agv.Name + "_CurrentPosition", agv.View.KeyPoint.convertToString(), "当前坐标");
                               LHelper.Write<double>(agv.Name + "_CurrentAngle", agv.Radian.RadianToAngle(), "当前角度");
                               LHelper.Write<string>(agv.Name + "_CurrentLocation", location, "当前位置");
                               LHelper.Write<double>(agv.Name + "_TotalDistance", agv.AgvInfo.Distance, "行驶总里程");
                               LHelper.Write<int>(agv.Name + "_TaskFinishedTotalCount", agv.AgvInfo.TaskFinishedTotalCount, "任务完成总数");
                               LHelper.Write<int>(agv.Name + "_TaskErrorTotalCount", agv.AgvInfo.TaskErrorTotalCount, "任务错误总数");
                               LHelper.Write<double>(agv.Name + "_WorkingTimeTotal", agv.AgvInfo.WorkingTimeTotal, "总工作时间");
                               LHelper.Write<double>(agv.Name + "_IdleTimeTotal", agv.AgvInfo.IdleTimeTotal, "总空闲时间");
                               LHelper.Write<double>(agv.Name + "_OnlineTimeTotal", agv.AgvInfo.OnlineTimeTotal, "总上线时间");
                               LHelper.Write<double>(agv.Name + "_OfflineTimeTotal", agv.AgvInfo.OfflineTimeTotal, "总下线时间");
                               LHelper.Write<string>(agv.Name + "_Status", agv.Status.CurStatus.Name, "当前状态");
                               // Source and destination come from the first and last station of
                               // the cached route; with no route they are written as null.
                               LHelper.Write<string>(agv.Name + "_SrcMark", agv.CacheRoute?.Stations?.FirstOrDefault()?.MarkPointValueMirror, "源点");
                               LHelper.Write<string>(agv.Name + "_DestMark", agv.CacheRoute?.Stations?.LastOrDefault()?.MarkPointValueMirror, "目标点");
                               LHelper.Write<double>(agv.Name + "_Speed", agv.AgvInfo.Speed, "速度");
                               LHelper.Write<JArray>(agv.Name + "_Warning", new JArray(agv.AgvInfo.InfoWarningCarousel?.InfoWarnings.Select(x => new JObject(new JProperty("msg", x.Message), new JProperty("level", x.Level)))), "目标点");
                               // Per-AGV hourly series follow the same rule as the global ones:
                               // when AddStringDateValue returns true, that AGV's accumulator is
                               // zeroed. Battery and voltage use per-minute keys and coordinate
                               // and angle use per-second keys, and none of these four are reset.
                               if (LHelper.AddStringDateValue<double>(agv.Name + "_AgvDistancePerHour", agv.AgvInfo.DistancePerHour, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "每小时运行公里数", 720))
                                   agv.AgvInfo.DistancePerHour = 0;
                               LHelper.AddStringDateValue<double>(agv.Name + "_BatteryValue", agv.AgvInfo.BatteryCapacity, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH:mm"), 0, "电量", 720);
                               LHelper.AddStringDateValue<double>(agv.Name + "_VoltageValue", agv.AgvInfo.BatteryVoltage, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH:mm"), 0, "电压", 720);
                               LHelper.AddStringDateValue<string>(agv.Name + "_Coordinate", agv.Position.convertToString(), agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "", "坐标", 512);
                               LHelper.AddStringDateValue<double>(agv.Name + "_Angle", agv.Radian.RadianToAngle(), agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, "角度", 512);
                               if (LHelper.AddStringDateValue<int>(agv.Name + "_FinishedTask", agv.AgvInfo.TaskFinishedCount, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "Agv每小时完成任务量", 720))
                                   agv.AgvInfo.TaskFinishedCount = 0;
                               if (LHelper.AddStringDateValue<int>(agv.Name + "_ErrorTask", agv.AgvInfo.TaskErrorCount, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "Agv每小时失败任务量", 720))
                                   agv.AgvInfo.TaskErrorCount = 0;
                               if (LHelper.AddStringDateValue<double>(agv.Name + "_Offline", agv.AgvInfo.OfflineTime, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "Agv下线时间", 720))
                                   agv.AgvInfo.OfflineTime = 0;
                               if (LHelper.AddStringDateValue<double>(agv.Name + "_Online", agv.AgvInfo.OnlineTime, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "Agv上线时间", 720))
                                   agv.AgvInfo.OnlineTime = 0;
                               if (LHelper.AddStringDateValue<double>(agv.Name + "_WorkingTime", agv.AgvInfo.WorkingTime, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "Agv工作时间", 720))
                                   agv.AgvInfo.WorkingTime = 0;
                               if (LHelper.AddStringDateValue<double>(agv.Name + "_IdleTime", agv.AgvInfo.IdleTime, agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"), 0, "Agv空闲时间", 720))
                                   agv.AgvInfo.IdleTime = 0;
                               // Time accounting runs after the writes above, so the figures
                               // written in a pass trail the accumulators by one interval. Each
                               // pass adds BaseInterval to either offline or online time. An
                               // online pass also adds the same amount to either idle or working
                               // time.
                               if (agv.Offline)
                               {
                                   agv.AgvInfo.OfflineTime += BaseInterval;
                                   agv.AgvInfo.OfflineTimeTotal += BaseInterval;
                               }
                               else
                               {
                                   agv.AgvInfo.OnlineTime += BaseInterval;
                                   agv.AgvInfo.OnlineTimeTotal += BaseInterval;
                                   if (agv.Idle)
                                   {
                                       agv.AgvInfo.IdleTime += BaseInterval;
                                       agv.AgvInfo.IdleTimeTotal += BaseInterval;
                                   }
                                   else
                                   {
                                       agv.AgvInfo.WorkingTime += BaseInterval;
                                       agv.AgvInfo.WorkingTimeTotal += BaseInterval;
                                   }
                               }
                           });
                           // CPU, FPS and RAM samples are appended on every pass, not only on
                           // heavy passes, each paired with a timestamp string.
                           LHelper.Add<(double, string)>("CPURecord", (Global.Instance.CPU, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), "CPU记录", 1024);
                           LHelper.Add<(double, string)>("FPSRecord", (Global.Instance.FPS, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), "FPS记录", 1024);
                           LHelper.Add<(double, string)>("RAMRecord", (Global.Instance.RAM, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), "RAM记录", 1024);
                           // One cycle takes the work time plus BaseInterval seconds. The int cast
                           // truncates the milliseconds, so a BaseInterval of 0.5 gives a 500 ms
                           // delay.
                           await Task.Delay((int)(BaseInterval * 1000));
                           // breakFlag2 is checked right after the delay, so DisposeStatistic
                           // normally ends the loop here as a normal completion, not a
                           // cancellation, which lets the continuation below run.
                           if (breakFlag2)
                           {
                               break;
                           }
                       }
                       catch
                       {
                           // Any exception in a pass is swallowed. Waiting the same delay keeps a
                           // failing pass from spinning, and the stop flag is still honoured.
                           await Task.Delay((int)(BaseInterval * 1000));
                           if (breakFlag2)
                           {
                               break;
                           }
                       }
                   }
               }, cancellationTokenSource2.Token).ContinueWith(y =>
               {
                   // Runs when the loop breaks or faults but not when it is cancelled. It clears
                   // both flags, so the next InitStatistic waits again until RecoveryFinished is
                   // set true.
                   breakFlag2 = false;
                   RecoveryFinished = false;
               }, TaskContinuationOptions.NotOnCanceled);
           });
        }

        /// <summary>
        /// 停止统计
        /// </summary>
        public static void DisposeStatistic()
        {
            // RecoveryFinished is cleared and breakFlag2 set, so a pending InitStatistic wait
            // cannot proceed and the running loop stops after its current delay. The cancel takes
            // effect only at the loop's token check, or if the task has not started yet.
            RecoveryFinished = false;
            breakFlag2 = true;
            cancellationTokenSource2?.Cancel();
        }
        #endregion

        #region 其他

        /// <summary>
        /// 弹窗
        /// </summary>
        public static void Warning(string msg, WarnningType type = WarnningType.Info, string title = "", string group = "")
        {
            // Pass-through to Tools.Warnning with the same defaults.
            Tools.Warnning(msg, type, title, group);
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        public static void Log(string text, LogType type = LogType.Info)
        {
            // Pass-through to Tools.Log.
            Tools.Log(text, type);
        }

        /// <summary>
        /// 通过通讯对象名称获取通讯对象属性
        /// </summary>
        public static BradeZo.Modules.ConfigCenter.ConfigType GetConfig(string name)
        {
            // Returns the first config object whose Name matches exactly, using case-sensitive
            // ordinal string equality, or the default value when none matches.
            return Global.Instance.ConfigObjs.Where(x => x.Name == name).FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// 对象链式插入
        /// </summary>
        /// <param name="obj">被插入的对象</param>
        /// <param name="path">链式名称，不同名称用点分隔</param>
        /// <param name="value">插入的值</param>
        public static void DeepInsert(this JObject obj, string path, JToken value)
        {
            // Walks the dot-separated path from obj, creating an empty JObject for each missing
            // intermediate key, then assigns value to the last key and replaces any existing value
            // there. For example, {} with path "a.b" and value 1 becomes {"a":{"b":1}}. A path
            // with no dot sets a top-level key.
            var current = obj;
            var keys = path.Split('.');

            for(int i = 0; i < keys.Length; i++)
            {
                var key = keys[i];
                if(i == keys.Length - 1)
                {
                    current[key] = value;
                }
                else
                {
                    var next = current[key];

                    if(next == null)
                    {
                        next = new JObject();
                        current[key] = next;
                        current = (JObject)next;
                    }
                    else
                    {
                        // An existing intermediate value must be a JObject; a JArray or plain
                        // value at that key makes this cast throw InvalidCastException.
                        current = (JObject)next;
                    }
                }
            }
        }

        public static TaskControl SetTimeout(Action<TaskControl> action, int ms)
        {
            // A null action or a delay under 1 ms returns null without scheduling anything, so
            // callers must handle a null TaskControl.
            if (action == null || ms < 1) return null;
            var taskControl = new TaskControl();
            // The new TaskControl is registered in TaskControls, paired with the text of the
            // action's Target.
            TaskControls.Add((action.Target.ToString(), taskControl));
            var task = Task.Run(async () =>
            {
                // Waits the full delay; after that, only the Break flag on the returned
                // TaskControl can skip the action. The token passed to Task.Run only keeps the
                // task from starting if it is cancelled beforehand, because the delay does not
                // take it.
                await Task.Delay(ms);
                if (taskControl.Break)
                    return;
                // The action receives the same TaskControl the caller gets back, and any exception
                // it throws is swallowed.
                try
                {
                    action?.Invoke(taskControl);
                }
                catch
                {

                }
            }, taskControl.Cts.Token).ContinueWith(task =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
            return taskControl;
        }

        public static TaskControl SetInterval(Func<TaskControl, Task> action, int ms, bool _internal = false)
        {
            if (action == null || ms < 1) return null;
            var taskControl = new TaskControl();
            // When _internal is true, the timer is not added to TaskControls.
            if (!_internal) TaskControls.Add((action.Target.ToString(), taskControl));
            var task = Task.Run(async () =>
            {
                // Runs until Break is seen. The delay comes before each call, and the next delay
                // starts only after the awaited action finishes. For example, ms 1000 with a 200
                // ms action gives about 1.2 s per cycle, with the first call after about 1 s.
                while (true)
                {
                    await Task.Delay(ms);
                    if (taskControl.Break)
                        return;
                    // A throwing action is swallowed and the loop continues, so a failing callback
                    // is tried again every cycle.
                    try
                    {
                        await action?.Invoke(taskControl);
                    }
                    catch
                    {

                    }
                }
            }, taskControl.Cts.Token).ContinueWith(task =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
            return taskControl;
        }
    }
}
