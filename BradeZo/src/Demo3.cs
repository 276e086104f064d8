/*
 * Runs a simulated production-and-storage flow on a map downloaded at startup. Main clears the
 * map, loads the downloaded one, starts the simulator and calls InitBase, then starts two
 * one-second timers. InitBase looks up stations 13 and 12 and four storage stations by mark,
 * registers the "状态" and "叉臂状态" properties, and pairs each AGV with a VirtualFork. It also
 * installs traffic-control callbacks. These hold an AGV at an entry or exit point until its fork
 * is lowered or raised, and at points 16 and 15 until the VirtualDoor is open. Fork and door
 * change state only after timeouts, so callers poll Status instead of waiting on a call.
 */
using BradeZo.Dispatch.PPT;
using static BradeZo.Dispatch.PPT.PropertyDetail;
using BradeZo.Items;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using static BradeZo.Model.TaskInfo.TaskEntity;
using BradeZo.Modules.Property;
using BradeZo.Modules.ScriptEditor;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using static BradeZo.Model.API;

namespace BradeZo
{
    public class Demo3 : IAppScript, IPCScript
    {
        /// <summary>
        /// Station with mark "13". SimProduce places five "原料1" on it when it is empty, and the
        /// dispatch timer sends an empty AGV to load from it. Null until InitBase runs.
        /// </summary>
        private IStation Sta_原料生产 = null;
        /// <summary>
        /// Station with mark "12". It receives "原料1" from AGVs and, after its timed step, holds one
        /// "成品1" for pickup.
        /// </summary>
        private IStation Sta_半成品生产 = null;


        /// <summary>
        /// Holds one VirtualFork per AGV and is filled in InitBase. The traffic callbacks and the
        /// sync timer in Main index it directly, so an AGV missing here throws
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<IAgv, VirtualFork> agvForkMapping = new Dictionary<IAgv, VirtualFork>();

        /// <summary>
        /// Shared by both door traffic callbacks and the frame-update timer. It is assigned near
        /// the end of InitBase.
        /// </summary>
        VirtualDoor door = null;

        /// <summary>
        /// Storage stations 19, 22, 23 and 24, in that order. The dispatch timer sends each AGV
        /// carrying finished cargo to the first free station in this order.
        /// </summary>
        List<IStation> StorageStas = new List<IStation>();

        public Demo3()
        {
            
        }

        /// <summary>
        /// Reads the current map's file data and uploads it under the name "test". The callback
        /// shows the returned url in a message box.
        /// </summary>
        public void UploadMap()
        {
            var mapData = API.GetCurrentMapFileData();
            API.UploadToCloud("test", mapData, url =>
            {
                API.MsgBox("", url, false, null);
            });
        }

        /// <summary>
        /// Called once per second from the dispatch timer. Each block starts a timed step only if
        /// the station's "状态" is not already the in-progress text, so repeated calls do not stack
        /// timeouts. The text is written before the timeout so that the next tick sees it.
        /// </summary>
        public void SimProduce()
        {
            //原料生产库1
            if (API.IsEmpty(Sta_原料生产) && !API.AgvOn(Sta_原料生产) && GlobalPropertyHelper.GetValue(Sta_原料生产, "状态") != "生产中...")
            {
                // Marks the station busy at once, but the cargo appears 5000 ms later. For those
                // five seconds the station is empty yet skipped by this check.
                GlobalPropertyHelper.SetValue(Sta_原料生产, "状态", "生产中...");
                API.SetTimeout(tc =>
                {
                    API.CargoPlace(Sta_原料生产, "测试用", "原料1", 5);
                    GlobalPropertyHelper.SetValue(Sta_原料生产, "状态", "生产完成");
                }, 5000);
            }
            //半成品生产库1
            if (!API.IsEmpty(Sta_半成品生产) && API.HaveCargo(Sta_半成品生产, "原料1") && GlobalPropertyHelper.GetValue(Sta_半成品生产, "状态") != "半成品生产中...")
            {
                // Entered when station 12 holds "原料1". After 15000 ms it takes five "原料1" and
                // places one "成品1", turning a full load into one finished unit.
                GlobalPropertyHelper.SetValue(Sta_半成品生产, "状态", "半成品生产中...");
                API.SetTimeout(tc =>
                {
                    API.CargoTake(Sta_半成品生产, "原料1", 5);
                    API.CargoPlace(Sta_半成品生产, "测试用", "成品1", 1);
                    GlobalPropertyHelper.SetValue(Sta_半成品生产, "状态", "半成品生产完成");
                }, 15000);
            }
            //仓储库
            foreach (var sta in StorageStas)
            {
                // A storage station holding "成品1" is emptied with TakeAll 120000 ms after this
                // check first passes. Its "状态" is then cleared so the station can be used again.
                if (!API.IsEmpty(sta) && API.HaveCargo(sta, "成品1"))
                {
                    if (GlobalPropertyHelper.GetValue(sta, "状态") != "使用中...")
                    {
                        GlobalPropertyHelper.SetValue(sta, "状态", "使用中...");
                        API.SetTimeout(tc =>
                        {
                            API.TakeAll(sta);
                            GlobalPropertyHelper.SetValue(sta, "状态", "");
                        }, 120000);
                    }
                }
            }
        }


        /// <summary>
        /// Must run after the map is loaded and analysed, because it looks stations up by mark. The
        /// fork property is registered and its stored value restored before the VirtualFork objects
        /// are built from that value. The traffic callbacks read door when they run, and door is
        /// assigned only at the end of this method.
        /// </summary>
        public void InitBase()
        {
            Sta_原料生产 = API.GetStation("13");
            Sta_半成品生产 = API.GetStation("12");
            // Registers "状态" as a read-write string property on stations for viewer and simulation
            // modes. SimProduce reads and writes it, and ShowInMap displays it.
            API.QuickGProperty<IStation, string>("状态", PropertyCtrlEnum.ReadAndWrite, false, WorkSystemModeEnum.ViewerAndSimulation);
            API.ShowInMap(Sta_原料生产, "状态", true);
            API.ShowInMap(Sta_半成品生产, "状态", true);

            StorageStas.Add(API.GetStation("19"));
            StorageStas.Add(API.GetStation("22"));
            StorageStas.Add(API.GetStation("23"));
            StorageStas.Add(API.GetStation("24"));

            foreach (var sta in StorageStas)
                API.ShowInMap(sta, "状态", true);

            API.Agvs.Foreach(agv =>
            {
                // Called inside the per-AGV loop, so the same registration runs once per AGV. The
                // change handler stores the new value through LockerSet and then drives the
                // matching VirtualFork, so writing "抬高" or "放下" to the property moves the fork.
                API.QuickGProperty<Agv, string>("叉臂状态", PropertyCtrlEnum.ReadAndWrite, false, WorkSystemModeEnum.Viewer, (obj, oldval, val) =>
                {
                    var agvTmep = obj as IAgv;
                    API.LockerSet(agvTmep, "叉臂状态", val as string);
                    // agvForkMapping is only filled by the loop below, so before that loop has run
                    // only the stored value is written.
                    if (!agvForkMapping.TryGetValue(agvTmep, out var vFork))
                        return;
                    // Any value other than "抬高" or "放下" is stored but leaves the fork unchanged.
                    if (val.ToString() == "抬高")
                        vFork.Status = VirtualFork.StatusEnum.Upper;
                    else if (val.ToString() == "放下")
                        vFork.Status = VirtualFork.StatusEnum.OnFloor;
                });
                API.ShowInMap(agv, "叉臂状态", true);
                // Configures the locker entry for this AGV, reads its stored value back and copies
                // it into the property, restoring the last stored fork state.
                API.LockerConfig<string>(agv, "叉臂状态");
                var forkState = API.LockerGet<string>(agv, "叉臂状态");
                GlobalPropertyHelper.SetValue(agv, "叉臂状态", forkState);
            });

            API.Agvs.Foreach(agv =>
            {
                VirtualFork vFork = new VirtualFork();
                // Only the exact value "放下" starts the fork lowered. Any other value, including
                // none, starts it raised, which matches the VirtualFork default.
                if (GlobalPropertyHelper.GetValue<string>(agv, "叉臂状态") == "放下")
                    vFork.Status = VirtualFork.StatusEnum.OnFloor;
                else
                    vFork.Status = VirtualFork.StatusEnum.Upper;
                // Add throws ArgumentException for a key already present, so a second InitBase
                // call on the same instance would fail here.
                agvForkMapping.Add(agv, vFork);
            });
            // Entry points 12, 13, 19, 22, 23 and 24, the same stations used for production and
            // storage. An empty AGV has its fork lowered before entering them.
            List<IStation> entryStas = new List<IStation>();
            entryStas.Add(API.GetStation("12"));//进
            entryStas.Add(API.GetStation("13"));//进
            entryStas.Add(API.GetStation("19"));//进
            entryStas.Add(API.GetStation("22"));//进
            entryStas.Add(API.GetStation("23"));//进
            entryStas.Add(API.GetStation("24"));//进

            //自定义交通控制 仿真器只有
            API.ManualTrafficControl(entryStas, (route, sta) =>
            {
                // As the branches show, returning (false, null) lets the AGV go on, and returning
                // (true, controlSta) holds it at controlSta. A loaded AGV is never held here, so
                // only empty AGVs lower the fork on entry.
                var agv = route.Agv;
                var vFork = agvForkMapping[agv];
                if (!API.IsEmpty(agv))
                    return (false, null);
                var state = GlobalPropertyHelper.GetValue<string>(agv, "叉臂状态");
                // routeItem is the route step entering sta. When that step leads to the paired
                // exit point (12 to 11, 13 to 5, and so on), the AGV is driving out, so the
                // lowering check is skipped.
                var routeItem = API.GetRouteItemFromIn(route, sta);
                // controlSta is used below without a null check, so the route must contain a point
                // before sta.
                var controlSta = API.GetControlPointToTargetSta(route, sta, 1);//前一个要进入的点
                if (routeItem != null)
                {
                    if (sta.Mark == "12" && routeItem.InMark == "12" && routeItem.OutMark == "11") return (false, null); //跳过12点的放下指令
                    if (sta.Mark == "13" && routeItem.InMark == "13" && routeItem.OutMark == "5") return (false, null);//跳过13点的放下指令
                    if (sta.Mark == "19" && routeItem.InMark == "19" && routeItem.OutMark == "18") return (false, null);//跳过19点的放下指令
                    if (sta.Mark == "22" && routeItem.InMark == "22" && routeItem.OutMark == "21") return (false, null);//跳过22点的放下指令
                    if (sta.Mark == "23" && routeItem.InMark == "23" && routeItem.OutMark == "26") return (false, null);//跳过23点的放下指令
                    if (sta.Mark == "24" && routeItem.InMark == "24" && routeItem.OutMark == "25") return (false, null);//跳过24点的放下指令
                }
                if (state == "放下")
                    return (false, null);
                else
                {
                    // Down() only schedules the change after 2500 ms. The AGV therefore stays held
                    // until the property reads "放下", and that value is written by the one-second
                    // sync timer in Main from the fork status.
                    if (controlSta.AgvOns.FirstOrDefault() == agv)
                        vFork.Down();
                    return (true, controlSta);
                }
            });

            //自定义交通控制 仿真器只有
            List<IStation> exitStas = new List<IStation>();
            // Exit points 11, 5, 18, 21, 26 and 25, paired in the same order with entry points 12,
            // 13, 19, 22, 23 and 24.
            exitStas.Add(API.GetStation("11"));//出
            exitStas.Add(API.GetStation("5"));//出
            exitStas.Add(API.GetStation("18"));//出
            exitStas.Add(API.GetStation("21"));//出
            exitStas.Add(API.GetStation("26"));//出
            exitStas.Add(API.GetStation("25"));//出

            //自定义交通控制 仿真器只有
            API.ManualTrafficControl(exitStas, (route, sta) =>
            {
                // Unlike the entry rule there is no cargo check, so every AGV, loaded or not, has
                // its fork raised at an exit point.
                var agv = route.Agv;
                var vFork = agvForkMapping[agv];
                var state = GlobalPropertyHelper.GetValue<string>(agv, "叉臂状态");
                var routeItem = API.GetRouteItemFromIn(route, sta);
                var controlSta = API.GetControlPointToTargetSta(route, sta, 1);//前一个要进入的点
                if (routeItem != null)
                {
                    // Skips raising when the step goes from the exit point back to its paired
                    // entry point, which means the AGV is heading in.
                    if (sta.Mark == "11" && routeItem.InMark == "11" && routeItem.OutMark == "12") return (false, null); //跳过11点的抬高指令
                    if (sta.Mark == "5" && routeItem.InMark == "5" && routeItem.OutMark == "13") return (false, null);//跳过5点的抬高指令
                    if (sta.Mark == "18" && routeItem.InMark == "18" && routeItem.OutMark == "19") return (false, null);//跳过18点的抬高指令
                    if (sta.Mark == "21" && routeItem.InMark == "21" && routeItem.OutMark == "22") return (false, null);//跳过21点的抬高指令
                    if (sta.Mark == "26" && routeItem.InMark == "26" && routeItem.OutMark == "23") return (false, null);//跳过26点的抬高指令
                    if (sta.Mark == "25" && routeItem.InMark == "25" && routeItem.OutMark == "24") return (false, null);//跳过25点的抬高指令
                }
                // Mirror of the entry rule: the AGV is held at controlSta until the fork reads "抬高", and
                // Up() is started only once this AGV is the first one on controlSta.
                if (state == "抬高")
                    return (false, null);
                else
                {
                    if (controlSta.AgvOns.FirstOrDefault() == agv)
                        vFork.Up();
                    return (true, controlSta);
                }
            });

            //自定义交通控制 仿真器只有
            List<IStation> door16Stas = new List<IStation>();
            // Station 16 opens the door. Its control point is two steps back, so the AGV is held
            // two points before 16 while the door moves.
            door16Stas.Add(API.GetStation("16"));//开门点

            //自定义交通控制 仿真器只有
            API.ManualTrafficControl(door16Stas, (route, sta) =>
            {
                var agv = route.Agv;
                var routeItem = API.GetRouteItemFromIn(route, sta);
                var controlSta = API.GetControlPointToTargetSta(route, sta, 2);//前二个要进入的点
                if (routeItem != null)
                {
                    //跳过16点的开门指令
                    if (sta.Mark == "16" && routeItem.InMark == "16" && routeItem.OutMark == "15") return (false, null);
                    //跳过16点开始的路径的16点的开门指令
                    if (sta.Mark == "16" && route?.Stations?.FirstOrDefault()?.Mark == "16") return (false, null);
                }
                // An open door lets the AGV through. Any other status, including Opening and
                // Closing, holds it at controlSta.
                if (door.Status == VirtualDoor.StatusEnum.Opened)
                    return (false, null);
                else
                {
                    if (controlSta.AgvOns.FirstOrDefault() == agv)
                    {
                        // Open() does nothing unless the door is Closed. A door that is Closing is
                        // therefore not reopened, and the AGV waits until the close finishes and a
                        // later callback opens it again.
                        door.Open();
                    }
                    return (true, controlSta);
                }
            });

            //自定义交通控制 仿真器只有
            List<IStation> door15Stas = new List<IStation>();
            // Station 15 is guarded like 16 with the pair reversed: a step from 15 to 16, or a
            // route starting at 15, passes without opening the door.
            door15Stas.Add(API.GetStation("15"));//结束点

            //自定义交通控制 仿真器只有
            API.ManualTrafficControl(door15Stas, (route, sta) =>
            {
                var agv = route.Agv;
                var routeItem = API.GetRouteItemFromIn(route, sta);
                var controlSta = API.GetControlPointToTargetSta(route, sta, 2);//前二个要进入的点
                if (routeItem != null)
                {
                    //跳过15点的进入指令
                    if (sta.Mark == "15" && routeItem.InMark == "15" && routeItem.OutMark == "16") return (false, null);
                    //跳过15点开始的路径的15点的进入指令
                    if (sta.Mark == "15" && route?.Stations?.FirstOrDefault()?.Mark == "15") return (false, null);
                }
                if (door.Status == VirtualDoor.StatusEnum.Opened)
                    return (false, null);
                else
                {
                    if (controlSta.AgvOns.FirstOrDefault() == agv)
                        door.Open();
                    return (true, controlSta);
                }
            });

            // Created after the traffic callbacks are registered. Its constructor starts the
            // auto-close timer.
            door = new VirtualDoor();



            // Every 500 ms, shows frame 1 of the picture "电动门" when the door is Opened and frame 0
            // when it is Closed. During Opening and Closing the last frame stays.
            API.SetInterval(tcTmp =>
            {
                if (door.Status == VirtualDoor.StatusEnum.Opened)
                    API.GetPicture("电动门").SetCurrentFrameIndex(1);
                else if (door.Status == VirtualDoor.StatusEnum.Closed)
                    API.GetPicture("电动门").SetCurrentFrameIndex(0);
            }, 500);
        }


        /// <summary>
        /// Clears the map, stops the simulator and downloads a map file. Once that file is set as
        /// current, it analyses the map, starts the simulator, runs InitBase and then starts the
        /// timers.
        /// </summary>
        public void Main()
        {
            
            ClearAllMap();
            API.StopVirtualSim();
            // Everything after the download runs inside the nested callbacks, so InitBase and the
            // timers start only after the map data has been applied.
            DownloadFromCloud(BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.vendor.example") + "/webcommu/clouddata.php?fn=DownloadCloudData&dir=cld_2024_09_20_12_59_42.cld", o => { API.SetCurrentMapFromFileData(o, () =>
            {
                API.MapAnalysis();
                API.StartVirtualSim();

                InitBase();


                // Sync timer. Each second it copies every VirtualFork status into the AGV's "叉臂状态"
                // property, which the entry and exit callbacks read, so the property can lag the
                // fork by up to one second.
                API.SetInterval(tc =>
                {

                    API.Agvs.Foreach(agv =>
                    {
                        var vFork = agvForkMapping[agv];

                        if (vFork.Status == VirtualFork.StatusEnum.OnFloor)
                            GlobalPropertyHelper.SetValue(agv, "叉臂状态", "放下");
                        else if (vFork.Status == VirtualFork.StatusEnum.Upper)
                            GlobalPropertyHelper.SetValue(agv, "叉臂状态", "抬高");
                    });

                    
                }, 1000);

                // Dispatch timer, whose handle is kept in TaskTC for Kill. Each tick runs
                // SimProduce, routes loaded AGVs, unloads at storage, and sends empty AGVs to
                // stations 13 and 12.
                TaskTC = API.SetInterval(tc =>
                {
                    SimProduce();
                    API.Agvs.Foreach(agv =>
                    {
                        // A free AGV carrying "原料1" is sent to station 12 only when that station
                        // is empty, with no AGV on it or heading to it. On arrival, the callback
                        // moves the cargo if it is still aboard.
                        if (API.HaveCargo(agv, "原料1") && API.IsFree(agv))
                        {
                            if (API.IsEmpty(Sta_半成品生产) && !API.AgvComing(Sta_半成品生产)
                            && !API.AgvOn(Sta_半成品生产))
                            {

                                agv.GoTo(Sta_半成品生产.Mark, FinishedReason =>
                                {
                                    if (API.HaveCargo(agv, "原料1"))
                                        API.MoveToOtherOwner(agv, Sta_半成品生产, "测试用", "测试用");
                                });

                            }
                        }

                        // A free AGV carrying "成品1" goes to the first empty storage station with
                        // no AGV on it or coming. The break limits this to one GoTo per AGV per
                        // tick.
                        if (API.HaveCargo(agv, "成品1") && API.IsFree(agv))
                        {
                            //仓储库
                            foreach (var sta in StorageStas)
                            {
                                if (API.IsEmpty(sta) && !API.AgvComing(sta) && !API.AgvOn(sta))
                                {
                                    agv.GoTo(sta.Mark);
                                    break;
                                }
                            }
                        }
                    });

                    // Unloading at storage is done by polling. An empty storage station with an
                    // AGV carrying "成品1" on it receives that AGV's cargo, and SimProduce then
                    // starts its 120000 ms clearing.
                    foreach (var sta in StorageStas)
                    {
                        if (API.IsEmpty(sta))
                        {
                            var agv = sta.AgvOns.FirstOrDefault();
                            if (agv != null && API.HaveCargo(agv, "成品1"))
                            {
                                API.MoveToOtherOwner(agv, sta, "测试用", "测试用");
                            }
                        }
                    }

                    //原料生产库
                    if (!API.IsEmpty(Sta_原料生产) && !API.AgvComing(Sta_原料生产) && !API.AgvOn(Sta_原料生产))
                    {
                        // Candidates are free AGVs without cargo. The callback returns without
                        // action when GetShortest hands it null.
                        var agv_s = API.Agvs.Where(x => API.IsFree(x) && API.IsEmpty(x)).ToList();
                        API.GetShortest(agv_s, Sta_原料生产, agv =>
                        {
                            if (agv == null)
                                return;
                            agv.GoTo(Sta_原料生产.Mark);
                        }, false);
                    }
                    else if (API.AgvOn(Sta_原料生产))
                    {
                        // The first AGV on station 13 loads the station's cargo only if the AGV is
                        // empty.
                        var agv = Sta_原料生产.AgvOns.FirstOrDefault();
                        if (!API.IsEmpty(Sta_原料生产) && API.IsEmpty(agv))
                        {
                            API.MoveToOtherOwner(Sta_原料生产, agv, "测试用", "测试用");
                        }

                    }
                    //半成品生产库
                    if (!API.IsEmpty(Sta_半成品生产) && API.HaveCargo(Sta_半成品生产, "成品1"))
                    {
                        if (!API.AgvComing(Sta_半成品生产) && !API.AgvOn(Sta_半成品生产)
                            && !API.AgvOn(Sta_半成品生产))
                        {
                            var agv_s = API.Agvs.Where(x => API.IsFree(x) && API.IsEmpty(x)).ToList();
                            API.GetShortest(agv_s, Sta_半成品生产, agv =>
                            {
                                if (agv == null)
                                    return;
                                agv.GoTo(Sta_半成品生产.Mark);
                            }, false);
                        }

                        if (API.AgvOn(Sta_半成品生产))
                        {
                            // The first AGV on station 12 loads the station's cargo only when it
                            // is empty and free.
                            var agv = Sta_半成品生产.AgvOns.FirstOrDefault();

                            if (API.IsEmpty(agv) && API.IsFree(agv))
                            {
                                API.MoveToOtherOwner(Sta_半成品生产, agv, "测试用", "测试用");

                            }
                        }

                    }

                }, 1000);



            }); });

            // Never exits on its own. It keeps Main blocked in 100 ms sleeps while the timers do
            // the work.
            while (true)
            {
                Thread.Sleep(100);

            }

        }

        /// <summary>
        /// Cancels the dispatch timer held in TaskTC. The ?. turns this into a no-op if Main never
        /// got as far as setting TaskTC.
        /// </summary>
        public void Kill()
        {
            Tools.trace("Kill");

            TaskTC?.Cancel();
        }

        /// <summary>
        /// Simulated fork. Up and Down only schedule a status change 2500 ms later, and Status
        /// keeps its old value until then, with no in-between state.
        /// </summary>
        public class VirtualFork
        {
            public enum StatusEnum
            {
                /// <summary>
                /// 抬高
                /// </summary>
                Upper,

                /// <summary>
                /// 放下
                /// </summary>
                OnFloor
            }

            public void Up()
            {
                // Raises only from OnFloor; the call does nothing when the fork is already Upper.
                if (Status == StatusEnum.OnFloor)
                {
                    API.SetTimeout(tcTmp =>
                    {
                        Status = StatusEnum.Upper;
                    }, 2500);
                }
            }

            public void Down()
            {
                if (Status == StatusEnum.Upper)
                {
                    API.SetTimeout(tcTmp =>
                    {
                        Status = StatusEnum.OnFloor;
                    }, 2500);
                }
            }

            public StatusEnum Status { get; set; } = StatusEnum.Upper;

        }

        /// <summary>
        /// Simulated door. Open and Close set the transitional state at once and the final state
        /// after 3000 ms.
        /// </summary>
        public class VirtualDoor
        {
            public enum StatusEnum
            {
                Opened,
                Closed,
                Opening,
                Closing
            }

            public StatusEnum Status { get; set; } = StatusEnum.Closed;

            /// <summary>
            /// Starts a 500 ms poll that counts consecutive ticks with the door Opened. On the
            /// tenth tick (10 × 500 ms = 5000 ms) it calls Close, and any tick in another state
            /// resets the count to 0. The lambda captures cnt, so the counter lasts as long as the
            /// interval.
            /// </summary>
            public VirtualDoor()
            {
                int cnt = 0;
                API.SetInterval(tcTmp =>
                {
                    if (Status == StatusEnum.Opened)
                    {
                        cnt++;
                        if (cnt >= 10)
                            Close();
                    }
                    else
                        cnt = 0;
                }, 500);
            }


            public void Open()
            {
                if (Status == StatusEnum.Closed)
                {
                    Status = StatusEnum.Opening;
                    API.SetTimeout(tcTmp =>
                    {
                        Status = StatusEnum.Opened;
                    }, 3000);
                }
            }

            public void Close()
            {
                if (Status == StatusEnum.Opened)
                {
                    Status = StatusEnum.Closing;
                    API.SetTimeout(tcTmp =>
                    {
                        Status = StatusEnum.Closed;
                    }, 3000);
                }
            }
        }

        /// <summary>
        /// Handle of the dispatch interval started in Main. It stays null until the map callback
        /// has run.
        /// </summary>
        API.TaskControl TaskTC = null;
    }
}
