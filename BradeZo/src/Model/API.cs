/*
 * Gives user scripts one static entry point to the application's shared state. Read-only
 * properties fetch the AGV, group, station, path, door, elevator, data-center and other
 * collections from the global singletons each time they are read, and string extension methods
 * look up single entries by name. EventClearScript takes apart what a script registered: event
 * handlers, task controls, MQTT and OPC UA endpoints, watchers, signals, delays and semaphores,
 * each matched by script name. Recovery fills the static counters and the per-AGV and
 * per-connection statistics from the LHelper cache, and sets RecoveryFinished only after every
 * read has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;

using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Commu.Stream;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Database;
using BradeZo.Modules.ElevatorDir;
using BradeZo.Modules.LikeRedis;
using BradeZo.Viewer.View;

using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.IO;
using System.Reflection.Emit;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Model
{
    /// <summary>
    /// 外部UserCode使用的API封装
    /// </summary>
    /// 
    public static partial class API
    {


        public static void ShowDataViewer(string dataCenterName, string tableName)
        {
            // The data center is matched by its exact, case-sensitive name, unlike GetDataCenter,
            // which ignores case. If nothing matches, the method returns quietly and no window is
            // opened.
            var dataCenter = DataCenters.Where(x => x.Name == dataCenterName).FirstOrDefault();
            if (dataCenter == null) return;
            // The viewer is created, loaded and shown inside the delegate, so the window object is
            // built on the UI thread rather than on the caller's thread.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                var viewer = new DataViewer();
                viewer.LoadDataBase(dataCenter, tableName);
                viewer.Show();
            });
        }
        /// <summary>
        /// 任务工厂
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="keyPara">键</param>
        /// <param name="dbType">数据库保存类型</param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static AppTask AppTaskFactory(string name, string keyPara, AppTask.DBTypeEnum dbType = AppTask.DBTypeEnum.None, params object[] param)
        {
            // Passes every argument through unchanged to AppTaskHelper, so dbType and the params
            // array arrive there as the caller gave them.
            return AppTaskHelper.AppTaskFactory(name, keyPara, dbType, param);
        }

        /// <summary>
        /// 清除UserCode脚本全部注册的事件，关闭全部线程
        /// </summary>
        /// <param name="scriptName"></param>
        public static void EventClearScript(string scriptName)
        {
            // Each AGV first releases the handlers that the script registered on that AGV's own
            // API. The global registries below are cleared after that.
            Agvs.Foreach(agv => {
                agv.API.EventClearScript(scriptName);
            });
            // An entry matches when its name equals scriptName, starts with it or ends with it.
            // For example, "Foo" matches "Foo", "FooTask" and "BradeZo.Foo". ToList takes a
            // snapshot, so entries can be removed from ScriptHandler inside the loop without
            // changing the sequence being enumerated.
            var releaseList = ScriptHandler.Where(x => x.Item3 == scriptName || x.Item3.EndsWith(scriptName) || x.Item3.StartsWith(scriptName)).ToList();
            foreach (var data in releaseList)
            {
                // When Item2 is set, it detaches the handler Item4 from the target Item1. The
                // entry is removed from the list whether or not Item2 was null.
                data.Item2?.RemoveEventHandler(data.Item1, data.Item4);
                ScriptHandler.Remove(data);
            }
            // Task controls use the same equals, starts-with and ends-with test on Item1. Each
            // match gets a cancel request and then leaves the list.
            var taskControlsToRelease = TaskControls.Where(x => x.Item1 == scriptName || x.Item1.EndsWith(scriptName) || x.Item1.StartsWith(scriptName)).ToList();
            foreach (var data in taskControlsToRelease)
            {
                // Cancel only sends a request. The loop does not wait for the controlled work to
                // stop before it removes the entry.
                data.Item2?.Cancel();
                TaskControls.Remove(data);
            }

            // MQTT clients, MQTT servers and OPC UA clients below all use the same name test on
            // Item1. Each one is shut down before its entry is removed.
            var mqttClientsToRelease = MQTTClientsInfos.Where(x => x.Item1 == scriptName || x.Item1.EndsWith(scriptName) || x.Item1.StartsWith(scriptName)).ToList();
            foreach (var data in mqttClientsToRelease)
            {
                data.Item2?.Shutdown();
                MQTTClientsInfos.Remove(data);
            }

            var mqttServersToRelease = MQTTServersInfos.Where(x => x.Item1 == scriptName || x.Item1.EndsWith(scriptName) || x.Item1.StartsWith(scriptName)).ToList();
            foreach (var data in mqttServersToRelease)
            {
                data.Item2?.Shutdown();
                MQTTServersInfos.Remove(data);
            }


            var opcUaClientsToRelease = OPC_UA_ClientInfos.Where(x => x.Item1 == scriptName || x.Item1.EndsWith(scriptName) || x.Item1.StartsWith(scriptName)).ToList();
            foreach (var data in opcUaClientsToRelease)
            {
                data.Item2?.Shutdown();
                OPC_UA_ClientInfos.Remove(data);
            }

            // Here the test runs the other way: scriptName must start or end with the entry's
            // ScriptName. An entry with ScriptName "Foo" is removed for "BradeZo.Foo" and for
            // "Foo", since equal strings pass StartsWith.
            var deleteSeevar = SeeVarInfos.Where(x => scriptName.EndsWith(x.ScriptName) || scriptName.StartsWith(x.ScriptName)).ToList();
            foreach (var data in deleteSeevar)
            {
                data.Dispose();
                SeeVarInfos.Remove(data);
            }
            // Signals follow the same reversed rule as the watchers above. Each is disposed and
            // then removed.
            var deleteSIGNAL = SIGNALs.Where(x => scriptName.EndsWith(x.ScriptName) || scriptName.StartsWith(x.ScriptName)).ToList();
            foreach (var data in deleteSIGNAL)
            {
                data.Dispose();
                SIGNALs.Remove(data);
            }

            // Delay entries are matched through their source file name without its extension. A
            // path ending in "Foo.cs" gives "Foo", which matches a scriptName such as
            // "BradeZo.Foo" that ends with it.
            var deleteDelay = DelayInfos.Where(x => scriptName.EndsWith(Path.GetFileNameWithoutExtension(x.SrcFilePath))).ToList();
            foreach (var data in deleteDelay)
            {
                data.Dispose();
                DelayInfos.Remove(data);
            }



            // Every "BradeZo." is removed from the script name. Semaphores whose source path
            // contains the rest are disposed. For example, "BradeZo.Foo" becomes "Foo", which
            // matches any path containing "Foo".
            var scriptNameTmp = scriptName.Replace("BradeZo.", "");
            // Contains is an ordinal, case-sensitive comparison, so the case of the stripped name
            // has to agree with the source path.
            var deleteSemaphore = SemaphoreInfos.Where(x => x.SrcFilePath.Contains(scriptNameTmp)).ToList();
            foreach (var data in deleteSemaphore)
            {
                data.Dispose();
                SemaphoreInfos.Remove(data);
            }
        }

        /// <summary>
        /// 全局Group组集合
        /// </summary>
        public static SmartArray<SGroup> Groups
        {
            get
            {
                // Each property below reads its collection from the singleton when it is called,
                // so the result reflects whatever the singleton holds at that moment.
                return Global.Instance.SGroups;
            }
        }
        /// <summary>
        /// 全局AGV集合
        /// </summary>
        public static SmartArray<Agv> Agvs
        {
            get
            {
                return Global.Instance.Agvs;
            }
        }
        /// <summary>
        /// 全局状态机集合
        /// </summary>
        public static Global.SafeList<StateMachine> StateMachines
        {
            get
            {
                return StateMachineGlobal.Instance.StateMachines;
            }
        }
        /// <summary>
        /// 全局Item集合
        /// </summary>
        public static SmartArray<Item> Items
        {
            get
            {
                return Global.Instance.Items;
            }
        }

        /// <summary>
        /// 全局空闲AGV集合
        /// </summary>
        public static IEnumerable<Agv> FreeAgvs
        {
            get
            {
                // ToList evaluates the filter at once, so callers get the AGVs that were free at
                // the time of the call.
                return Global.Instance.Agvs.Where(x => x.API.Free).ToList();
            }
        }

        /// <summary>
        /// 全局在线空闲AGV集合
        /// </summary>
        public static IEnumerable<Agv> FreeOnlineAgvs
        {
            get
            {
                // An AGV counts only when all of these hold: it is idle, its cached route is null
                // or empty, its task list is non-null with zero entries, and it is either
                // connected or the simulator is enabled. A null Tasks fails the test, because null
                // compared with 0 is false.
                return Global.Instance.Agvs.Where(x => x.Idle == true && ((x.CacheRoute == null || x.CacheRoute.Empty) && x.Tasks?.Count == 0 && (x.API.Connectted || Global.Instance.SimulatorEnable == true))).ToList();
            }
        }

        /// <summary>
        /// 全局空闲Station集合
        /// </summary>
        public static IEnumerable<Station> FreeStations
        {
            get
            {
                // A station is free when its AsTarget list exists and is empty, and its ResPoint
                // is neither locked nor holding a lock AGV. A null AsTarget makes the count
                // comparison false, so that station is left out.
                return Global.Instance.Stations.Where(x=>x.AsTarget?.Count==0 && !x.ResPoint.IsLock && x.ResPoint.LockAgv==null).ToList();
            }
        }
        /// <summary>
        /// 全局Station集合
        /// </summary>
        public static SmartArray<Station> Stations
        {
            get
            {
                return Global.Instance.Stations;
            }
        }
        /// <summary>
        /// 全局Storage集合
        /// </summary>
        public static SmartArray<Storage> Storages
        {
            get
            {
                return Global.Instance.Storages;
            }
        }
        /// <summary>
        /// 全局Paths集合
        /// </summary>
        public static SmartArray<IPath> Paths
        {
            get
            {
                return Global.Instance.Paths;
            }
        }
        /// <summary>
        /// 全局Pictures集合
        /// </summary>
        public static Global.SafeListObserverable<Picture> Pictures
        {
            get
            {
                return Global.Instance.Pictures;
            }
        }

        /// <summary>
        /// 全局Texts集合
        /// </summary>
        public static Global.SafeListObserverable<Text> Texts
        {
            get
            {
                return Global.Instance.Texts;
            }
        }
        /// <summary>
        /// 全局SignalGenerators集合
        /// </summary>
        public static Global.SafeListObserverable<SignalGenerator> SignalGenerators
        {
            get
            {
                return Global.Instance.SignalGenerators;
            }
        }

        /// <summary>
        /// 全局Doors集合
        /// </summary>
        public static Global.SafeListObserverable<Door> Doors
        {
            get
            {
                return Global.Instance.Doors;
            }
        }
        /// <summary>
        /// 全局Elevators集合
        /// </summary>
        public static Global.SafeListObserverable<ElevatorConfigType> Elevators
        {
            get
            {
                return Global.Instance.Elevators;
            }
        }
        /// <summary>
        /// 全局中央数据库集合
        /// </summary>
        public static Global.SafeList<DataCenter> DataCenters
        {
            get
            {
                return DataCenterGlobal.Instance.DataCenters;
            }
        }

        /// <summary>
        /// 获取对应AppTask对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static AppTask GetAppTask(this string name)
        {
            return AppTaskGlobal.Instance.GetAppTask(name);
        }

        /// <summary>
        /// 获取对应FrameMaker对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static FrameMaker GetFrameMaker(this string name)
        {
            return FrameMakerGlobal.Instance.GetFrameMaker(name);
        }

        /// <summary>
        /// 获取对应SignalGenerator对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static SignalGenerator GetSignalGenerator(this string name)
        {
            // Uses an exact, case-sensitive name match and returns null when no generator has that
            // name.
            return SignalGenerators.Where(x => x.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// 获取对应SGroup.ISGroupView对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ISGroupView? GetGroup(this string name)
        {
            // Each group's View is cast explicitly to ISGroupView. A View of any other type would
            // throw InvalidCastException during the search. The result is cast the same way, or
            // null is returned when nothing matched.
            var result = Groups.Where(x => ((ISGroupView)x.View).Name == name).FirstOrDefault();
            return result==null ? null : (ISGroupView)result.View;
        }

        /// <summary>
        /// 获取对应IAgv对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IAgv? GetAgv(this string name)
        {
            // The comparison ignores case by lowering both sides. ToLower is called on name
            // directly, so name must not be null.
            return Agvs.Where(x => x.Name.ToLower() == name.ToLower()).FirstOrDefault();
        }

        /// <summary>
        /// 获取任务
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public static ITaskEntity? GetTask(string uuid)
        {
            // Both overloads delegate the search to Global.Instance: one by uuid, the other by a
            // key and value pair.
            return Global.Instance.GetTask(uuid);
        }

        public static ITaskEntity? GetTask(string key, string value)
        {
            return Global.Instance.GetTask(key, value);
        }


        /// <summary>
        /// 查找空闲的AGV
        /// </summary>
        /// <param name="agvs"></param>
        /// <returns></returns>
        public static IEnumerable<IAgv> GetFreeAgv(this IEnumerable<IAgv> agvs)
        {
            // Works on any sequence the caller supplies, not just the global AGV list. The result
            // is materialised at the time of the call.
            return agvs.Where(x => x.API.Free==true).ToList();
        }
        /// <summary>
        /// 查找空闲在线的AGV
        /// </summary>
        /// <param name="agvs"></param>
        /// <returns></returns>
        public static IEnumerable<IAgv> GetFreeOnlineAgv(this IEnumerable<IAgv> agvs)
        {
            // Applies the same idle, route, task and connection test as FreeOnlineAgvs. Here
            // CacheRoute is read without a null check, so each AGV passed in needs a non-null
            // CacheRoute.
            return agvs.Where(x => x.Idle == true && x.CacheRoute.Empty && x.Tasks?.Count == 0 &&(x.API.Connectted || Global.Instance.SimulatorEnable)).ToList();
        }


        /// <summary>
        /// 获取对应StateMachine对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static StateMachine? GetStateMachine(this string name)
        {
            // The search ignores case. With a null name, name?.ToLower() yields null, no lowered
            // entry name equals null, and the method returns null instead of throwing. GetPath,
            // GetText, GetPicture, GetDoor, GetElevator and GetDataCenter work the same way.
            return StateMachines.Where(x => x.Name.ToLower() == name?.ToLower()).FirstOrDefault();
        }

        /// <summary>
        /// 获取对应IPath对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IPath? GetPath(this string name)
        {
            return Paths.Where(x => x.Name.ToLower() == name?.ToLower()).FirstOrDefault();
        }

        /// <summary>
        /// 获取对应Station对象
        /// </summary>
        /// <param name="mark"></param>
        /// <returns></returns>
        public static IStation? GetStation(this string mark)
        {
            // Stations are matched by MarkPointValueMirror rather than by a name, also ignoring
            // case.
            return Stations.Where(x => x.MarkPointValueMirror.ToLower() == mark?.ToLower()).FirstOrDefault();
        }

        /// <summary>
        /// 获取对应Text对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Text? GetText(this string name)
        {
            return Texts.Where(x => x.Name.ToLower() == name?.ToLower()).FirstOrDefault();
        }

        /// <summary>
        /// 获取对应Picture对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Picture? GetPicture(this string name)
        {
            return Pictures.Where(x => x.Name.ToLower() == name?.ToLower()).FirstOrDefault();
        }
        /// <summary>
        /// 获取对应Door对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Door? GetDoor(this string name)
        {
            return Doors.Where(x => x.Name.ToLower() == name?.ToLower()).FirstOrDefault();
        }

        public static ElevatorConfigType? GetElevator(this string name)
        {
            return Elevators.Where(x => x.Name.ToLower() == name?.ToLower()).FirstOrDefault();
        }

        /// <summary>
        /// 获取对应DataCenter对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static DataCenter? GetDataCenter(this string name)
        {
            return DataCenters.Where(x => x.Name.ToLower() == name?.ToLower()).FirstOrDefault();
        }


        /// <summary>
        /// 项目启动时间
        /// </summary>
        public static string ProjectStartTime { get; set; }
        /// <summary>
        /// 上次运行时间
        /// </summary>
        public static string LastRunningTime { get; set; }
        /// <summary>
        /// 系统总运行时间
        /// </summary>
        public static string TotalRunningTime { get; set; }
        /// <summary>
        /// 系统总运行距离
        /// </summary>
        public static double TotalRunDistance { get; set; }
        /// <summary>
        /// 总数据上传总数
        /// </summary>
        public static long CommuTotalUpCount { get; set; }
        /// <summary>
        /// 总数据下行总数
        /// </summary>
        public static long CommuTotalDownCount { get; set; }
        /// <summary>
        /// 寻路总次数
        /// </summary>
        public static int NavigateCount { get; set; }
        /// <summary>
        /// 任务完成总数
        /// </summary>
        public static int FinishedTaskCount { get; set; }
        /// <summary>
        /// AGV充电总数
        /// </summary>
        public static int ChargingCount { get; set; }
        /// <summary>
        /// 代码版本上传总数
        /// </summary>
        public static int GitUploadCount { get; set; }
        /// <summary>
        /// 每小时行驶总距离
        /// </summary>
        public static double DistancePerHour { get; set; }
        /// <summary>
        /// 每小时完成任务总数
        /// </summary>
        public static int FinishedTaskPerHour { get; set; }
        /// <summary>
        /// 每日完成任务总数
        /// </summary>
        public static int FinishedTaskPerDay { get; set; }
        /// <summary>
        /// 每月完成任务总数
        /// </summary>
        public static int FinishedTaskPerMonth { get; set; }
        /// <summary>
        /// 出错任务总数
        /// </summary>
        public static int ErrorTaskCount { get; set; }
        /// <summary>
        /// 每小时出错任务总数
        /// </summary>
        public static int ErrorTaskPerHour { get; set; }
        /// <summary>
        /// 每日出错任务总数
        /// </summary>
        public static int ErrorTaskPerDay { get; set; }
        /// <summary>
        /// 每月出错任务总数
        /// </summary>
        public static int ErrorTaskPerMonth { get; set; }


        /// <summary>
        /// 紧急联系人
        /// </summary>
        public static string ContactPerson { get; set; }
        /// <summary>
        /// 技术支持
        /// </summary>
        public static string TechSupport { get; set; }

        /// <summary>
        /// 当前项目名称
        /// </summary>
        public static string ProjRealName { get; set; }

        /// <summary>
        /// 从缓存恢复一些参数
        /// </summary>
        public static void Recovery()
        {
            // With the cache disabled the method returns at once. Every statistic keeps its
            // current value and RecoveryFinished is not set.
            if (Global.Instance.EnableLRedis == false) return;

            // ProjectStartTime is reset before the read, so a missing cache key leaves it at the
            // reset value rather than at a value from an earlier call.
            ProjectStartTime = "";
            // Each TryRead below assigns only on a hit. On a miss the property keeps whatever
            // value it already had.
            if (LHelper.TryRead<string>("ProjectStartTime", out var projectStartTime))
                ProjectStartTime = projectStartTime;

            if (LHelper.TryRead<string>("LastRunningTime", out var lastRunningTime))
                LastRunningTime = lastRunningTime;
            if (LHelper.TryRead<double>("TotalRunDistance", out var totalRunDistance))
                TotalRunDistance = totalRunDistance;
            if (LHelper.TryRead<int>("NavigateCount", out var navigateCount))
                NavigateCount = navigateCount;
            if(LHelper.TryRead<int>("FinishedTaskCount", out var finishedTaskCount))
                FinishedTaskCount = finishedTaskCount;
            // Both communication totals are read as int and widened when stored in their long
            // properties.
            if (LHelper.TryRead<int>("CommuTotalUpCount", out var commuTotalUpCount))
                CommuTotalUpCount = commuTotalUpCount;
            if (LHelper.TryRead<int>("CommuTotalDownCount", out var commuTotalDownCount))
                CommuTotalDownCount = commuTotalDownCount;
            // These two values are read with Read and then written back under the same keys with a
            // description text. The stored entries therefore carry that label after each recovery.
            ContactPerson = LHelper.Read<string>("ContactPerson");
            TechSupport = LHelper.Read<string>("TechSupport");
            LHelper.Write<string>("ContactPerson", ContactPerson, "紧急联系人");
            LHelper.Write<string>("TechSupport", TechSupport, "技术支持");
            // Servers restore byte counters for each connected client under "<client
            // name>_CUpBytes" and "_CDownBytes". Any other link restores four counters under its
            // own name, such as "Line1_UpBytes" for a link named "Line1". This happens only when
            // CommuInfo is not null.
            Global.Instance.CommuEntitys.Foreach(commu =>
            {
                string commuName = commu.Name;
                if (commu is IServer server)
                {
                    // The client list is copied first, so the loop walks a fixed snapshot.
                    var list = server.ClientDevs.ToList();
                    foreach (var ip in list)
                    {
                        string name = ip.Name;
                        ip.UpStreamBytes = LHelper.Read<int>(name + "_CUpBytes");
                        ip.DownStreamBytes = LHelper.Read<int>(name + "_CDownBytes");
                    }
                }
                else
                {
                    if (commu.CommuInfo != null)
                    {
                        commu.CommuInfo.CommuSendDataCount = LHelper.Read<int>(commuName + "_UpBytes");
                        commu.CommuInfo.CommuRecvDataCount = LHelper.Read<int>(commuName + "_DownBytes");
                        commu.CommuInfo.ConnectCount = LHelper.Read<int>(commuName + "_ConnectCount");
                        commu.CommuInfo.DisconnectCount = LHelper.Read<int>(commuName + "_DisconnectCount");
                    }
                }
            });

            // Period statistics are read with a time key at the period's granularity. "yyyy-MM-dd
            // HH" selects the current hour in 24-hour form, "yyyy-MM-dd" the day and "yyyy-MM" the
            // month, so hourly, daily and monthly values are looked up for the current period.
            DistancePerHour = LHelper.GetLastestDateValue<double>("DistancePerHour", DateTime.Now.ToString("yyyy-MM-dd HH"));
            FinishedTaskPerHour = LHelper.GetLastestDateValue<int>("FinishedTaskPerHour", DateTime.Now.ToString("yyyy-MM-dd HH"));
            FinishedTaskPerDay = LHelper.GetLastestDateValue<int>("FinishedTaskPerDay", DateTime.Now.ToString("yyyy-MM-dd"));
            FinishedTaskPerMonth = LHelper.GetLastestDateValue<int>("FinishedTaskPerMonth", DateTime.Now.ToString("yyyy-MM"));

            ErrorTaskPerHour = LHelper.GetLastestDateValue<int>("ErrorTaskPerHour", DateTime.Now.ToString("yyyy-MM-dd HH"));
            ErrorTaskPerDay = LHelper.GetLastestDateValue<int>("ErrorTaskPerDay", DateTime.Now.ToString("yyyy-MM-dd"));
            ErrorTaskPerMonth = LHelper.GetLastestDateValue<int>("ErrorTaskPerMonth", DateTime.Now.ToString("yyyy-MM"));

            // Each AGV's period values are keyed by "<agv name>_<metric>". The AGV name is also
            // passed separately, and the current hour string is used.
            Global.Instance.Agvs.Foreach(agv =>
            {
                agv.AgvInfo.DistancePerHour = LHelper.GetLastestStringDateValue<double>(agv.Name + "_AgvDistancePerHour", agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"));

                agv.AgvInfo.OfflineTime = LHelper.GetLastestStringDateValue<double>(agv.Name + "_Offline", agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"));

                agv.AgvInfo.OnlineTime = LHelper.GetLastestStringDateValue<double>(agv.Name + "_Online", agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"));

                agv.AgvInfo.WorkingTime = LHelper.GetLastestStringDateValue<double>(agv.Name + "_WorkingTime", agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"));

                agv.AgvInfo.IdleTime = LHelper.GetLastestStringDateValue<double>(agv.Name + "_IdleTime", agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"));

                agv.AgvInfo.TaskFinishedCount = LHelper.GetLastestStringDateValue<int>(agv.Name + "_FinishedTask", agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"));

                agv.AgvInfo.TaskErrorCount = LHelper.GetLastestStringDateValue<int>(agv.Name + "_ErrorTask", agv.Name, DateTime.Now.ToString("yyyy-MM-dd HH"));

                // Lifetime totals are read with plain Read, with no time key, so they do not
                // depend on the current period.
                agv.AgvInfo.Distance = LHelper.Read<double>(agv.Name + "_TotalDistance");

                agv.AgvInfo.TaskFinishedTotalCount = LHelper.Read<int>(agv.Name + "_TaskFinishedTotalCount");

                agv.AgvInfo.TaskErrorTotalCount = LHelper.Read<int>(agv.Name + "_TaskErrorTotalCount");

                agv.AgvInfo.WorkingTimeTotal = LHelper.Read<double>(agv.Name + "_WorkingTimeTotal");

                agv.AgvInfo.IdleTimeTotal = LHelper.Read<double>(agv.Name + "_IdleTimeTotal");

                agv.AgvInfo.OnlineTimeTotal = LHelper.Read<double>(agv.Name + "_OnlineTimeTotal");

                agv.AgvInfo.OfflineTimeTotal = LHelper.Read<double>(agv.Name + "_OfflineTimeTotal");

            });

            // This is the last step, so the flag is raised only after every cache read above has
            // run.
            RecoveryFinished = true;
        }
    }
}
