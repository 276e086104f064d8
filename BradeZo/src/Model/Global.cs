/*
 * Global is the shared application state, reached through the static Instance. It holds the
 * simulator switch, status-bar figures, map editing helpers and rolling statistics. Most
 * properties are bindable wrappers that raise PropertyChanged for the WPF views. Statistics use a
 * pattern of Record* methods that fill bounded sample lists under a per-list lock, Get* methods
 * that reduce those lists, and Clear* methods that empty them. A periodic caller is expected to
 * copy the results into the string properties that the UI shows. AttachPointCalc snaps an edited
 * point to nearby attach points on the static Canvas; StartVirtualSim and StopVirtualSim drive
 * StartSimulator and StopSimulator on every item of the current and warehouse networks.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Model.Simulator;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Database;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Modules.ScriptEditor;
using BradeZo.PublicAPI.Event;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using QRCoder;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using BradeZo.Viewer;
using WpfGles;
using WpfGles.RenderFunc;
using ScintillaNET_FindReplaceDialog;
using System.Xml.Linq;
using AvalonDock;
using System.Net.Http;
using Microsoft.AspNetCore.Mvc;
using GeometryHelper = BradeZo.Modules.Algorithm.GeometryHelper;

namespace BradeZo.Model
{
    public partial class Global : INotifyPropertyChanged, IDisposable, ITaskOwner, IGPropertyShowInMapOwner, ReparseObject, IRecordChild
    {
        public List<string> Log_ViewType { get; set; }
        public List<string> Log_ViewSource { get; set; }

        /// <summary>
        /// Like most bindable properties in this class, the setter stores the value and raises
        /// PropertyChanged on every assignment, even when the value has not changed.
        /// </summary>
        public double SimulatorRate
        {
            get => simulatorRate;
            set
            {
                simulatorRate = value;
                OnPropertyChanged(nameof(SimulatorRate));
            }
        }

        public string SimulatorRunTime
        {
            get => simulatorRunTime;
            set
            {
                simulatorRunTime = value;
                OnPropertyChanged(nameof(SimulatorRunTime));
            }
        }

        /// <summary>
        /// Stores nothing on Global and reads and writes the static Canvas directly, so Canvas must
        /// be assigned before this property is bound or used.
        /// </summary>
        public Point DragOffset_FastCopy
        {
            get => Canvas.DragOffset_Fast;
            set
            {
                Canvas.DragOffset_Fast = value;
            }
        }

        public double ZoomFactor_FastCopy
        {
            get => Canvas.ZoomFactor_Fast;
            set
            {
                Canvas.ZoomFactor_Fast = value;
            }
        }


        /// <summary>
        /// The getter returns Canvas.ViewArea. The setter does not store anything; it commits the
        /// canvas's fast drag offset and fast zoom into DragOffset and ZoomFactor, refreshing the
        /// draw offset around that step.
        /// </summary>
        public Rect ViewAreaCopy
        {
            get => Canvas.ViewArea;
            set
            {
                // Captured before the first RefreshDrawOffset call, so that the second refresh
                // receives the fast offset as it was before the first one ran.
                var preCanvasDOffsetFast = Canvas.DragOffset_Fast;
                Canvas.RefreshDrawOffset(Canvas.DragOffset_Fast);
                Canvas.DragOffset = Canvas.DragOffset_Fast;
                Canvas.ZoomFactor = Canvas.ZoomFactor_Fast;
                Canvas.RefreshDrawOffset(preCanvasDOffsetFast);
                // Sets AllDirty on the shared instance after DragOffset and ZoomFactor have been
                // committed.
                Instance.AllDirty = true;
            }
        }

        public ScriptTreeView ScriptTreeView { get; set; }
        public ScriptEditor ScriptEditor { get; set; }


        /// <summary>
        /// Builds a new list on each call from the AGVs whose IsFreeAgv is true, typed as
        /// Interface.IAgv; later changes to Agvs do not affect the returned list.
        /// </summary>
        public List<Interface.IAgv> GetFreeAgvs()
        {
            return Agvs.Where(x => x.IsFreeAgv).Cast<Interface.IAgv>().ToList();
        }
        /// <summary>
        /// Only empties the collections: the lists stay allocated, and the objects they held are
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            Agvs.Clear();
            Stations.Clear();
            Paths.Clear();
            Views.Clear();
            Items.Clear();
            SignalGenerators.Clear();
            Doors.Clear();
            Elevators.Clear();
            Pictures.Clear();
            Texts.Clear();
            RuleEntitys.Clear();
            CommuEntitys.Clear();
            AllCommus.Clear();
            AgvTypes.Clear();
            SimpleSerializes.Clear();
            MarkPoints.Clear();
            ReDrawCountList.Clear();
            LowCodes.Clear();


        }

        /// <summary>
        /// Reset to DateTime.Now by the SimulatorEnable setter whenever the enabled state changes.
        /// </summary>
        public DateTime SimulatorOccurTime { get; set; }




        public bool SimulatorEnable
        {
            get => simulatorEnable;
            set
            {

                // The reset runs on any change of state, turning on as well as turning off.
                // Assigning the value it already has keeps both the displayed run time and the
                // start time.
                if (simulatorEnable != value)//判斷是不是從開到關
                {
                    SimulatorRunTime = "00:00:00";
                    SimulatorOccurTime = DateTime.Now;
                }
                simulatorEnable = value;
                OnPropertyChanged(nameof(SimulatorEnable));
            }
        }

        public SimulatorModeEnum SimulatorMode
        {
            get => simulatorMode;
            set
            {
                simulatorMode = value;
                OnPropertyChanged(nameof(SimulatorMode));
            }
        }

        public bool CargoFocusMode
        {
            get => cargoFocusMode;
            set
            {
                cargoFocusMode = value;
                OnPropertyChanged(nameof(CargoFocusMode));
            }
        }


        public Agv MouseSimPositionAgv { get; set; }

        public event DevEvent.SystemEvent SystemEventTrigger;

        /// <summary>
        /// Invokes the multicast event with Instance as the sender. An exception from a handler is
        /// discarded, and any handlers after it in the invocation list are not called for that
        /// event.
        /// </summary>
        public void TriggerSystemEvent(SystemEventArgs args)
        {
            if (SystemEventTrigger != null)
            {
                try
                {
                    SystemEventTrigger(Instance, args);
                }
                catch { }
            }
        }

        public string SupportUpdateStr
        {
            get => supportUpdateStr;
            set
            {
                supportUpdateStr = value;
                OnPropertyChanged(nameof(SupportUpdateStr));
            }
        }



        public void DistinctSS()
        {
            // This runs through delayTask, not inline. SimpleSerializes is then replaced by a new
            // list, so references held to the old list do not see the result.
            delayTask.Action(() =>
            {
                // Distinct keeps the first occurrence of each element, using the element type's
                // default equality.
                SimpleSerializes = SimpleSerializes.Distinct().ToSafeList();
            });
        }

        public string WindowsTitle
        {
            get => windowsTitle;
            set
            {
                windowsTitle = value;
                OnPropertyChanged(nameof(WindowsTitle));
            }
        }

        /// <summary>
        /// PropertyChanged is raised only when the new value differs from the one stored by the
        /// previous assignment, which is tracked in showFloorSelectorPrev.
        /// </summary>
        public bool ShowFloorSelector
        {
            get => showFloorSelector;
            set
            {
                showFloorSelector = value;
                if (showFloorSelector != showFloorSelectorPrev)
                    OnPropertyChanged(nameof(ShowFloorSelector));
                showFloorSelectorPrev = showFloorSelector;
            }
        }

        public LeafHelperWin LeafHelperWin { get; set; }//撿漏用
        public Interface.IAgv AgvMapEditorObject { get; set; }
        public Items.INetwork AgvMapEditorObjectNetWork { get; set; }

        //流程設定:
        //1.使用者開啟此功能
        //2.開啟時判斷模擬開關如果打開則不作動
        //3.呼叫所有的地圖生成模擬
        //4.最後打開模擬開關
        public bool StartVirtualSim()
        {
            // The permission check comes first; when it fails the method returns false before the
            // mode or any item is touched.
            if (!Instance.AuthorityAccess(MainOperateEnum.OperateConfig, AuthorityOperateEnum.Create, true))
                return false;

            if (!Instance.SimulatorEnable)
            {
                // The mode is set before any item starts, so it already reads Virtual while each
                // StartSimulator call runs.
                Instance.SimulatorMode = SimulatorModeEnum.Virtual;

                // Covers the current network plus every warehouse network, and starts the
                // simulator on each item of each one.
                List<INetwork> networkList = new List<INetwork>();
                networkList.Add(Instance.CurrentNetwork);
                networkList.AddRange(Instance.WareHouseNetworks);
                foreach (var _n in networkList)
                {
                    _n.Items.Foreach(item =>
                    {
                        item.StartSimulator();
                    });

                }

                // The switch is enabled only after all items have started; because this is a
                // change of state, the setter also resets the run time to 00:00:00.
                Instance.SimulatorEnable = true;
                return true;
            }
            else
            {
                //已經開啟了就不作動
                return false;
            }
        }



        /// <summary>
        /// Unlike StartVirtualSim, this path has no permission check and no test of the current
        /// state: it stops every item in the current and warehouse networks, then turns the switch
        /// off.
        /// </summary>
        public void StopVirtualSim()
        {
            List<INetwork> networkList = new List<INetwork>();
            networkList.Add(Instance.CurrentNetwork);
            networkList.AddRange(Instance.WareHouseNetworks);
            foreach (var _n in networkList)
            {
                _n.Items.Foreach(item =>
                {
                    item.StopSimulator();
                });
            }
            Instance.SimulatorEnable = false;
            // The VirtualHelper singleton is disposed only after SimulatorEnable has gone false
            // and every item's StopSimulator has run.
            VirtualHelper.Instance.Dispose();
        }

        public string SN
        {
            get => sn;
            set
            {
                sn = value;
                OnPropertyChanged(nameof(SN));
            }
        }


        





        /// <summary>
        /// Loads an assembly into a new SystemAssemblyLoader, constructs BradeZo.Demo3 from it if
        /// that type exists, and then calls Unload. NoInlining keeps the loader and assembly
        /// references local to this frame, so they are out of scope once the method returns. Only
        /// the out weak reference remains, and a caller can use it to see whether the loader has
        /// been collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExecuteAndUnload(string assemblyPath, out WeakReference alcWeakRef)
        {
            var alc = new SystemAssemblyLoader();

            var assembly = alc.LoadFromAssemblyPath(assemblyPath);

            // GetType returns null when the assembly has no such type; the null-conditional then
            // leaves method null and nothing is constructed.
            var demo = assembly.GetType("BradeZo." + "Demo3");

            var method = demo?.GetConstructor(Type.EmptyTypes);
            if (method != null)
            {
                object obj = null;
                try
                {
                    // Invoking a ConstructorInfo with null arguments runs the parameterless
                    // constructor. The new object is not kept, and any exception is discarded.
                    obj = method.Invoke(null);
                }
                catch (System.Exception)
                {
                    obj = null;
                }
            }


            // trackResurrection keeps the weak reference valid through finalization, so IsAlive
            // turns false only after the loader is fully collected.
            alcWeakRef = new WeakReference(alc, trackResurrection: true);

            alc.Unload();
        }


        /// <summary>
        /// Matches scripts by the simple runtime type name held in Item1 and returns the first
        /// match's Item1; the null-conditionals skip entries whose Item1 is null.
        /// </summary>
        public static object GetScript(string scriptName)
        {
            return Instance.PCScripts.Where(x => x.Item1?.GetType()?.Name == scriptName).FirstOrDefault().Item1;
        }

        /// <summary>
        /// Compares runtime types exactly, so a script whose type derives from T does not match.
        /// </summary>
        public object GetScript<T>()
        {
            return Instance.PCScripts.Where(x => x.Item1.GetType() == typeof(T)).FirstOrDefault().Item1;
        }

        public double FPS
        {
            get => fps;
            set
            {
                fps = value;
                OnPropertyChanged(nameof(FPS));
            }
        }

        public double CPU
        {
            get => cpu;
            set
            {
                cpu = value;
                OnPropertyChanged(nameof(CPU));
            }
        }

        public double RAM
        {
            get => ram;
            set
            {
                ram = value;
                OnPropertyChanged(nameof(RAM));
            }
        }

        /// <summary>
        /// 环境监控：设备与室内的温度、湿度（SCanvas 的环境监控模拟写入）
        /// </summary>
        public double Temperature { get; set; }
        public double Humidity { get; set; }
        public double RoomTemperature { get; set; }
        public double RoomHumidity { get; set; }

        /// <summary>
        /// 无效坐标 (NaN, NaN)，表示“尚无坐标”
        /// </summary>
        public static Point NAN { get; } = new Point(double.NaN, double.NaN);

        public Point CoordinateInfo
        {
            get => coordinateInfo;
            set
            {
                coordinateInfo = value;
                OnPropertyChanged(nameof(CoordinateInfo));
            }
        }

        public string CurrentProjectPath
        {
            get => currentProjectPath;
            set
            {
                currentProjectPath = value;
                OnPropertyChanged(nameof(CurrentProjectPath));
            }
        }

        public delegate void ActiveTabNameChangedEventHandler(object sender, ActiveTabNameChangedEventArgs e);
        public event ActiveTabNameChangedEventHandler ActiveTabNameChangedEvent;

        /// <summary>
        /// The tab-changed event is raised on every assignment, before the renderer is updated.
        /// Only the tab named Tab_Map keeps GLES rendering running; any other name sets StopRender
        /// to true. Nothing happens to the renderer while RenderImage or its GlesRenderer is null.
        /// </summary>
        public string ActiveTabName
        {
            get => activeTabName;
            set
            {
                activeTabName = value;
                ActiveTabNameChangedEvent?.Invoke(this, new ActiveTabNameChangedEventArgs() { ActiveTabName = activeTabName });
                if (RenderImage != null && RenderImage?.GlesRenderer != null)
                {
                    if (activeTabName != "Tab_Map")
                    {
                        RenderImage.GlesRenderer.StopRender = true;
                    }
                    else
                    {
                        RenderImage.GlesRenderer.StopRender = false;
                    }
                }
            }
        }

        public GlesImage RenderImage { get; set; }

        /// <summary>
        /// Duplicates are not checked; the same string can be added more than once.
        /// </summary>
        public void MarkPointsAdd(string str)
        {
            MarkPoints.Add(str);
        }
        /// <summary>
        /// Starts from markPointTempId and counts up until the number's string is not in
        /// MarkPoints. Example: with temp id 3 and MarkPoints holding 3 and 4, it returns 5 and
        /// leaves the temp id at 5. The id is neither added nor reserved, so two calls with no
        /// MarkPointsAdd in between return the same id.
        /// </summary>
        public string GetMarkPoint()
        {
            string id = "";
            while (true)
            {
                id = markPointTempId.ToString();
                if (MarkPoints.IndexOf(id) == -1)
                {
                    break;
                }
                else
                {
                    markPointTempId++;
                }
            }
            return id;
        }

        #region 041 調度率計算
        public string TrafficRatio
        {
            get => trafficRatio;
            set
            {
                trafficRatio = value;
                OnPropertyChanged(nameof(TrafficRatio));
            }
        }
        #endregion


        #region 041 設備使用率
        public string DevUseage
        {
            get => devUseage;
            set
            {
                devUseage = value;
                OnPropertyChanged(nameof(DevUseage));
            }
        }
        #endregion

        #region 041 搬送時間
        /// <summary>
        /// Each call records how many AGVs are currently waiting. The list keeps the newest 3600
        /// samples by dropping the oldest.
        /// </summary>
        public void RecordTCTime()
        {
            lock (_lockRecordTCTime)
            {
                tcCounts.Add(Instance.Agvs.Where(x => x.Waiting).Count());
                if (tcCounts.Count > 3600)
                    tcCounts.RemoveAt(0);
            }
        }
        /// <summary>
        /// Average number of waiting AGVs per sample, divided by the current AGV count. Example:
        /// samples 2 and 4 with 10 AGVs give 6 / (2 × 10) = 0.3. The divisor uses the AGV count at
        /// the time of this call, not the count when each sample was taken.
        /// </summary>
        public double TcTime()
        {
            lock (_lockRecordTCTime)
            {
                return (double)tcCounts.Sum() / (tcCounts.Count * Instance.Agvs.Count);
            }
        }
        public void ClearTcTime()
        {
            lock (_lockRecordTCTime)
            {
                tcCounts.Clear();
            }
        }
        #endregion

        #region 041 搬送數量
        /// <summary>
        /// Stores how much CarryCount has grown since the previous call, then remembers the current
        /// total. Example: a total of 15 after 10 stores 5. The newest 120 deltas are kept.
        /// </summary>
        public void RecordCarryCount()
        {
            lock (_lockCarryCount)
            {
                _carryCount.Add(carryCount - precCarryCount);
                precCarryCount = carryCount;
                if (_carryCount.Count > 120)
                    _carryCount.RemoveAt(0);
            }
        }
        /// <summary>
        /// 計算最近兩分鐘內的平均數量(單位分鐘)
        /// </summary>
        /// <returns></returns>
        public double GetCarryCountRate()
        {
            // The sum of the stored deltas is scaled by 120 divided by the sample count, using
            // integer division. Example: 60 samples summing to 30 give 30 × 2 = 60.
            if (_carryCount.Count == 0)
                return 0;
            lock (_lockCarryCount)
            {
                return (double)_carryCount.Sum() * (120 / _carryCount.Count);
            }
        }
        /// <summary>
        /// The remembered total is set to zero, so the first RecordCarryCount after clearing stores
        /// the whole current CarryCount as its delta.
        /// </summary>
        public void ClearCarryCount()
        {
            lock (_lockCarryCount)
            {
                precCarryCount = 0;
                _carryCount.Clear();
            }
        }
        #endregion

        #region 041 效能估計
        /// <summary>
        /// FPS and CPU samples are kept in separate lists, each with its own lock and a limit of
        /// the newest 1024 values.
        /// </summary>
        public void RecordFPS(double fps)
        {
            lock (_lockFPSs)
            {
                FPSs.Add(fps);
                if (FPSs.Count > 1024)
                    FPSs.RemoveAt(0);
            }
        }
        public void RecordCPU(double cpu)
        {
            lock (_lockCPUs)
            {
                CPUs.Add(cpu);
                if (CPUs.Count > 1024)
                    CPUs.RemoveAt(0);
            }
        }
        /// <summary>
        /// Returns 0 when the list is empty. Otherwise it returns the mean, computed under the same
        /// lock that RecordFPS uses.
        /// </summary>
        public double GetFPSAverage()
        {
            lock (_lockFPSs)
            {
                if (FPSs.Count == 0)
                    return 0;
                return FPSs.Sum() / FPSs.Count;
            }
        }
        public double GetCPUAverage()
        {
            lock (_lockCPUs)
            {
                if (CPUs.Count == 0)
                    return 0;
                return CPUs.Sum() / CPUs.Count;
            }
        }
        #endregion

        #region 041 最大/平均 導航時間
        /// <summary>
        /// Keeps the newest 256 navigation times. The max and average readers return 0 when no
        /// sample is stored.
        /// </summary>
        public void RecordNavigateTimes(double navigateTime)
        {
            lock (_lockNavigateTimes)
            {
                NavigateTimes.Add(navigateTime);
                if (NavigateTimes.Count > 256)
                    NavigateTimes.RemoveAt(0);
            }
        }
        public double GetMaxNavigateTime()
        {
            lock (_lockNavigateTimes)
            {
                if (NavigateTimes.Count == 0)
                    return 0;
                return NavigateTimes.Max();
            }
        }
        public double GetAverageNavigateTime()
        {
            lock (_lockNavigateTimes)
            {
                if (NavigateTimes.Count == 0)
                    return 0;
                return NavigateTimes.Average();
            }
        }
        public void ClearAverageNavigateTime()
        {
            lock (_lockNavigateTimes)
            {
                NavigateTimes.Clear();
            }
        }
        #endregion

        #region 041 最大/平均 等待管制時間
        /// <summary>
        /// The waiting-time buffer is kept the same way as the navigation-time buffer, with its own
        /// lock and a 256-sample limit.
        /// </summary>
        public void RecordWaittingTimes(double navigateTime)
        {
            lock (_lockWaittingTimes)
            {
                WaittingTimes.Add(navigateTime);
                if (WaittingTimes.Count > 256)
                    WaittingTimes.RemoveAt(0);
            }
        }
        public double GetMaxWaittingTimes()
        {
            lock (_lockWaittingTimes)
            {
                if (WaittingTimes.Count == 0)
                    return 0;
                return WaittingTimes.Max();
            }
        }
        public double GetAverageWaittingTimes()
        {
            lock (_lockWaittingTimes)
            {
                if (WaittingTimes.Count == 0)
                    return 0;
                return WaittingTimes.Average();
            }
        }
        public void ClearWattingTimes()
        {
            lock (_lockWaittingTimes)
            {
                WaittingTimes.Clear();
            }
        }


        public string MaxNavigateTime
        {
            get => maxNavigateTime;
            set
            {
                maxNavigateTime = value;
                OnPropertyChanged(nameof(MaxNavigateTime));
            }
        }

        public string AverageNavigateTime
        {
            get => averageNavigateTime;
            set
            {
                averageNavigateTime = value;
                OnPropertyChanged(nameof(AverageNavigateTime));
            }
        }

        public string MaxWaittingTime
        {
            get => maxWaittingTime;
            set
            {
                maxWaittingTime = value;
                OnPropertyChanged(nameof(MaxWaittingTime));
            }
        }

        public string AverageWaittingTime
        {
            get => averageWaittingTime;
            set
            {
                averageWaittingTime = value;
                OnPropertyChanged(nameof(AverageWaittingTime));
            }
        }
        #endregion

        #region 041導航失敗次數及ID
        public int NavigateFailedCount
        {
            get => navigateFailedCount;
            set
            {
                navigateFailedCount = value;
                OnPropertyChanged(nameof(NavigateFailedCount));
            }
        }


        public string NavigatefFailedAgv
        {
            get => navigateFailedAgv;
            set
            {
                navigateFailedAgv = value;
                OnPropertyChanged(nameof(NavigatefFailedAgv));
            }
        }
        #endregion

        #region 041 交管計算([當前Agv數量]/[當前LDS路徑總數])
        public string TrafficControlRate
        {
            get => trafficControlRate;
            set
            {
                trafficControlRate = value;
                OnPropertyChanged(nameof(TrafficControlRate));
            }
        }

        public int NavigateCount
        {
            get => navigateCount;
            set
            {
                navigateCount = value;
                OnPropertyChanged(nameof(NavigateCount));
            }
        }
        #endregion

        #region 041 GW空閒率計算（[怠速無任何導航任務的Agv數量]/[場域內Agv總數])
        public string IdleAgvRate
        {
            get => idleAgvRate;
            set
            {
                idleAgvRate = value;
                OnPropertyChanged(nameof(IdleAgvRate));
            }
        }
        #endregion

        #region 041 (GW)平均速度
        public string AverageSpeed
        {
            get => averageSpeed;
            set
            {
                averageSpeed = value;
                OnPropertyChanged(nameof(AverageSpeed));
            }
        }
        #endregion

        #region 041 Agv平均電量
        public string AverageBattery
        {
            get => averageBattery;
            set
            {
                averageBattery = value;
                OnPropertyChanged(nameof(AverageBattery));
            }
        }
        #endregion

        #region 041 Agv搬運數量
        public int CarryCount
        {
            get => carryCount;
            set
            {
                carryCount = value;
                OnPropertyChanged(nameof(CarryCount));
            }
        }

        public string AverageCarryCount
        {
            get => averageCarryCount;
            set
            {
                averageCarryCount = value;
                OnPropertyChanged(nameof(AverageCarryCount));
            }
        }

        #endregion

        #region 041 複雜度
        public string RoadComplex
        {
            get => roadComplex;
            set
            {
                roadComplex = value;
                OnPropertyChanged(nameof(RoadComplex));
            }
        }
        #endregion


        #region 041 2分鐘內的平均搬送時間
        public string TcCount
        {
            get => tcCount;
            set
            {
                tcCount = value;
                OnPropertyChanged(nameof(TcCount));
            }
        }
        #endregion

        #region 041 2分鐘內的重複導航次數/重複導航次數有重複導航的Agv總數/跑任務的Agv數量
        public string RenavigateCount
        {
            get => renavigateCount;
            set
            {
                renavigateCount = value;
                OnPropertyChanged(nameof(RenavigateCount));
            }
        }
        #endregion

        #region 041 2分鐘內的重複導航次數/重複導航次數有重複導航的Agv總數/跑任務的Agv數量
        public string RenavigateRate
        {
            get => renavigateRate;
            set
            {
                renavigateRate = value;
                OnPropertyChanged(nameof(RenavigateRate));
            }
        }
        #endregion

        #region 041 有貨作業率（任務中Agv數量/跑任務的Agv數量）
        public string HaveCargoRate
        {
            get => haveCargoRate;
            set
            {
                haveCargoRate = value;
                OnPropertyChanged(nameof(HaveCargoRate));
            }
        }
        #endregion

        #region GW行走長度
        public double DistanceTotalValue { get; set; }
        public string DistanceTotal
        {
            get => distanceTotal;
            set
            {
                distanceTotal = value;
                OnPropertyChanged(nameof(DistanceTotal));
            }
        }
        #endregion

        #region 有效任務數量
        public int ValidTaskCountValue { get; set; }
        public string ValidTaskCount
        {
            get => validTaskCount;
            set
            {
                validTaskCount = value;
                OnPropertyChanged(nameof(ValidTaskCount));
            }
        }

        #endregion

        #region 平均FPS
        public string AverageFPS
        {
            get => averageFPS;
            set
            {
                averageFPS = value;
                OnPropertyChanged(nameof(AverageFPS));
            }
        }
        #endregion
        #region 平均CPU
        public string AverageCPU
        {
            get => averageCPU;
            set
            {
                averageCPU = value;
                OnPropertyChanged(nameof(AverageCPU));
            }
        }
        #endregion

        /// <summary>
        /// PropertyChanged is not raised while Instance.LoadingProject is true, but the value is
        /// still stored.
        /// </summary>
        public int ViewsCount
        {
            get => viewsCount;
            set
            {
                viewsCount = value;
                if (!Instance.LoadingProject)
                    OnPropertyChanged(nameof(ViewsCount));
            }
        }

        public double ReDrawCount
        {
            get => reDrawCount;
            set
            {
                reDrawCount = value;
                OnPropertyChanged(nameof(ReDrawCount));
            }
        }

        internal long ReDrawCountTmp { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is passed; the
        /// setters in this class pass nameof explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Collects readable instance and static properties, public or not, that carry
        /// CopiableAttribute. When notApplyFormat is true, properties whose attribute sets
        /// NotApplyWithFormat are left out.
        /// </summary>
        internal static List<PropertyInfo> GetCopiableProperties(Type type, bool notApplyFormat = false)
        {
            List<PropertyInfo> copiables = new List<PropertyInfo>();
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var p in props)
            {
                if (p.CanRead)
                {
                    var copiableAttr = (CopiableAttribute)Attribute.GetCustomAttribute(p, typeof(CopiableAttribute));
                    if (copiableAttr != null)
                    {
                        if (notApplyFormat)
                        {
                            if (copiableAttr.NotApplyWithFormat)
                                continue;
                        }
                        copiables.Add(p);
                    }
                }
            }
            return copiables;
        }

        public delegate void EditModeChangedEventHandler(object sender, EditModeChangedEventArgs e);
        public event EditModeChangedEventHandler EditModeChangedEvent;
        /// <summary>
        /// Every assignment raises PropertyChanged and then EditModeChangedEvent carrying the new
        /// value, even when the value has not changed.
        /// </summary>
        public bool Editing
        {
            get => editing;
            set
            {
                editing = value;
                OnPropertyChanged(nameof(Editing));
                EditModeChangedEvent?.Invoke(this, new EditModeChangedEventArgs(value));
            }
        }

        public long RefreshCnt { get; set; }

        internal static MainWindow MainWin { get; set; }

        /// <summary>
        /// The static accessor that code throughout this class uses in place of this.
        /// </summary>
        public static Global Instance => instance;

        internal static PropertyMonitor PropertyMonitor { get; set; }

        /// <summary>
        /// Shared by the copy properties above and by AttachPointCalc; it must be set before any of
        /// them run.
        /// </summary>
        internal static SCanvas Canvas { get; set; }

        internal static ISDrawing ClonePropertyFrom { get; set; }

        public bool UseSimpleCargoDraw { get; set; }

        public DataCenter SystemDataCenter { get; set; }
        public DataCenter DataCenter { get; set; }

        public DataCenter LowCodeDataCenter { get; set; }


        /// <summary>
        /// Snaps the input point for the dragged handler. The return value is the snapped point,
        /// converted back with TransPointToWolrd, or pointInput when nothing snaps. attach reports
        /// whether a snap happened, and attachPos gives the snapped position in the converted view
        /// coordinates. Accurate positioning, used when a single station is selected, aligns to a
        /// neighbouring station's axis. Otherwise the method searches attach points of drawings in
        /// nearby map areas.
        /// </summary>
        public static Point AttachPointCalc(Handler handler, Point pointInput, out bool attach, out Point attachPos)
        {
            var attach_out = false;
            Point attachPos_out = default;
            Point attachPos_world_out = default;
            attach = false;
            attachPos = default;


            // With no handler parent, the item currently being drawn stands in as the dragged
            // drawing.
            var drawingSelf = handler?.Parent;
            if (drawingSelf == null)
                if (Canvas.DrawingItem?.View != null)
                    drawingSelf = Canvas.DrawingItem?.View;

            // All distance tests below use this converted point against attachMinDis.
            var point = Canvas.TransPointToView(pointInput);

            if (Global.Instance.AccuratePositioning)
            {
                // Axis snapping applies only when exactly one item is selected and that item is a
                // StationView.
                if (Canvas.ItemSelecttion.Count == 1)
                {
                    if (Canvas.ItemSelecttion.ContainsType(typeof(StationView)))
                    {
                        var station = (Canvas.ItemSelecttion[0] as StationView).Model as BradeZo.Items.Station;
                        List<Interface.IStation> stations = new List<Interface.IStation>();
                        // Gathers the station at the far end of each path connected to the
                        // selected station.
                        station.PathInfos.Foreach(path =>
                        {
                            var other = path.Path.StationInfos.Where(x => x.StationModel != station).FirstOrDefault();
                            if (other != null)
                                stations.Add((Interface.IStation)other.StationModel);
                        });
                        // The neighbour is chosen by distance from the selected station's key
                        // point, not from the cursor. The X test runs first, so when both axes are
                        // within range the point takes the neighbour's X and keeps the cursor's Y.
                        var closedStation = stations.MinBy(x => GeometryHelper.Dist(station.View.KeyPoint, x.View.KeyPoint));
                        if (closedStation != null && Math.Abs(closedStation.View.KeyPoint.X - point.X) <= attachMinDis)
                        {
                            attach_out = true;
                            attachPos_out = new Point(closedStation.View.KeyPoint.X, point.Y);
                            attachPos_world_out = Canvas.TransPointToWolrd(attachPos_out);
                            attachPos = attachPos_out;
                            attach = true;
                            return attachPos_world_out;

                        }
                        else if (closedStation != null && Math.Abs(closedStation.View.KeyPoint.Y - point.Y) <= attachMinDis)
                        {
                            attach_out = true;
                            attachPos_out = new Point(point.X, closedStation.View.KeyPoint.Y);
                            attachPos_world_out = Canvas.TransPointToWolrd(attachPos_out);
                            attachPos = attachPos_out;
                            attach = true;
                            return attachPos_world_out;
                        }

                    }
                }

                // In accurate mode with no axis snap, attachPos becomes pointInput. In the search
                // branch below, a miss leaves it at default instead.
                attachPos = pointInput;
                attach = false;
                return pointInput;


            }
            else
            {
                // Candidate cells come from the dragged drawing's own areas when it is an
                // IRenderThing, or from the 1×1 rectangle under the point when there is no
                // drawing. Any other drawing leaves the set empty, so nothing can snap and
                // pointInput is returned.
                var areas = new HashSet<(int, int)>();
                if (drawingSelf is IRenderThing render)
                    areas = render.InArea;
                else if (drawingSelf == null)
                    areas = Navigation.AreaList.GetAreas(Global.Instance.AreaList, new Rect(point, new Size(1, 1)));
                // Children of all the cells are merged, filtered with GetValidNetwork, and
                // de-duplicated, because a drawing that spans several cells appears once per cell.
                var actives = areas.SelectMany(x => Global.Instance.AreaList.GetMapChildren(x)).Where(x => DrawingAsset.GetValidNetwork(x)).Distinct();

                foreach (var active in actives)
                {
                    if (!(active is ISDrawing drawing))
                        continue;

                    var drawingOhter = drawing;
                    // With more than one item selected, drawings inside the selection are skipped
                    // so the moving group does not snap to itself.
                    if (Canvas.ItemSelecttion.Count > 1)
                    {
                        if (Canvas.ItemSelecttion.Contains(active as ISDrawing))
                        {
                            continue;
                        }

                    }

                    if (!drawingOhter.ShowDetect(Canvas.ViewAreaConvert))
                        continue;

                    // A drawing is normally skipped as its own target; a PolygonView may snap to
                    // its own points.
                    if (!(drawingSelf is PolygonView))
                        if (drawingOhter == drawingSelf)
                            continue;

                    if (Global.Instance.IsMultiSelect)
                        if (Canvas.ItemSelecttion.Contains(drawingOhter))
                            continue;

                    if (drawingOhter.IsDrawing)
                        continue;

                    // While an AGV map editor network is set, only drawings in that network, or
                    // the editor object itself, are candidates.
                    if (Global.Instance.AgvMapEditorObjectNetWork != null)
                    {
                        if (drawing.Model.Network != Global.Instance.AgvMapEditorObjectNetWork
                            && drawing.Model != Global.Instance.AgvMapEditorObject)
                        {
                            continue;
                        }
                    }

                    var attachPoints = drawingOhter.AttachPoints;

                    // For polygons, the polygon's own attach points are added. Any point at the
                    // handler's position with the same handler type is removed, so the dragged
                    // vertex cannot snap to itself.
                    if (drawingOhter is PolygonView polyDrawing)
                    {
                        attachPoints = AttachPointCollection.Combine(attachPoints, polyDrawing.Polygons.AttachPoints);
                        if (handler != null)
                        {
                            List<AttachPoint> removes = new List<AttachPoint>();
                            attachPoints.Foreach(attachOther =>
                            {

                                if (attachOther.Position == handler.Position &&
                                    attachOther.Type.ToString() == handler.Type.ToString())
                                    removes.Add(attachOther);
                                return false;

                            });
                            attachPoints.RemoveRange(removes);
                        }
                    }

                    // Each candidate point is tried in two ways. First, a direct snap when the
                    // cursor lies inside the drawing's bounds and close to the point. Second, an
                    // offset snap that moves the handler so one of the dragged drawing's own
                    // attach points lands on the candidate point.
                    attachPoints.Foreach(attachOther =>
                    {
                        // Points that belong to the handler being dragged are ignored.
                        if (attachOther.PointHandler != null && attachOther.PointHandler.Handler == handler)
                            return false;

                        if (drawingOhter.Bound.Contains(point))
                            if (GeometryHelper.Dist(point, attachOther.Position) < attachMinDis)
                            {
                                attach_out = true;
                                attachPos_out = attachOther.Position;
                                attachPos_world_out = Canvas.TransPointToWolrd(attachOther.Position);
                                return true;
                            }

                        // The offset snap is skipped for rotation handlers; resize-type handlers
                        // and arc centres can use it.
                        if (drawingSelf != null && handler != null)
                            if ((handler.Type != HandlerTypeEnum.RotationAndRect && handler.Type != HandlerTypeEnum.Rotate) ||
                                handler.Type == HandlerTypeEnum.ArcCenter)
                            {
                                // Double.MinValue marks that no offset snap was found; the check
                                // after the loop tests X against it.
                                Point pos = new Point(double.MinValue, double.MinValue);
                                var posOrigin = new Point();
                                drawingSelf?.AttachPoints?.Foreach(attachSelf =>
                                {
                                    // Only when the handler lies within attachMinDis of the cursor
                                    // is a self point compared; it must lie inside the other
                                    // drawing's bounds, close to the candidate point, and not on
                                    // it.
                                    if (GeometryHelper.Dist(handler.Position, point) < attachMinDis)
                                    {
                                        if (drawingOhter.Bound.Contains(attachSelf.Position))
                                            if (attachSelf.Position != attachOther.Position &&
                                                GeometryHelper.Dist(attachSelf.Position, attachOther.Position) < attachMinDis)
                                            {
                                                // Example: handler at (10,10), self point at (8,10)
                                                // and candidate at (9,10) give offset (2,0), so the
                                                // handler moves to (11,10); this is also the world
                                                // result. posOrigin keeps the candidate point as
                                                // attachPos.
                                                Vector offset = handler.Position - attachSelf.Position;
                                                posOrigin = attachOther.Position;
                                                pos = Canvas.TransPointToWolrd(attachOther.Position + offset);
                                                return true;
                                            }
                                            else
                                                return false;
                                        else
                                            return false;
                                    }
                                    else
                                        return false;

                                });
                                if (pos.X != double.MinValue)
                                {
                                    attach_out = true;
                                    attachPos_out = posOrigin;
                                    attachPos_world_out = pos;
                                    return true;
                                }
                            }


                        return false;
                    });

                    // Stops at the first drawing that produced a snap, so candidate order decides
                    // between equally close targets.
                    if (attach_out)
                    {
                        break;
                    }

                }

                // The out values are copied only on a snap. On a miss, attach stays false and
                // attachPos stays default, as set at the top of the method.
                if (attach_out)
                {
                    attach = attach_out;
                    attachPos = attachPos_out;
                    return attachPos_world_out;
                }
                else
                {
                    return pointInput;
                }

            }
        }

        /// <summary>
        /// Returns the first layer with an exactly matching name, or null when none matches.
        /// </summary>
        public Layer GetLayerFromName(string name)
        {
            return Layers.Where(x => x.Name == name).FirstOrDefault();
        }
    }
}
