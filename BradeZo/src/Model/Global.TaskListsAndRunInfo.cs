/*
 * Keeps the task lists and shared drawing settings of the singleton Global, and tracks how AGV
 * time splits across states. GetInfos turns the suspended, running and finished task collections
 * into one JSON object, and Delete kills and empties all three. The nested RunInfo exposes
 * bindable counters; its Init starts a background loop that waits about a second between passes.
 * On each pass the loop samples AGV states on the UI thread, adds elapsed time per state, triggers
 * periodic recording and logging, and counts down the 3D refresh flag. SystemAssemblyLoader
 * resolves assemblies through PCLoaderGlobal, and PCLoaderFactory registers every loader it
 * creates in that same collection.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Scripting.Utils;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xaml;
using static System.Resources.ResXFileRef;
using static BradeZo.Model.Global;
using SkiaSharp;
using NPOI.SS.Formula.Functions;
using BradeZo.Model.Interface;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using static System.Windows.Forms.AxHost;
using System.Windows.Media.Media3D;
using Microsoft.AspNetCore.Http;
using NPOI.SS.Formula.Functions;
using System.Windows.Media.TextFormatting;
using static System.Net.WebRequestMethods;
using System.Windows.Interop;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using System.Security.Cryptography.X509Certificates;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using System.Dynamic;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel.Design;
using System.Collections.Immutable;
using System.Net.Sockets;
using ScintillaNET;
using ScintillaNET_FindReplaceDialog;
using static BradeZo.Viewer.View.SCanvas;
using Microsoft.Win32.SafeHandles;
using BradeZo.Model.TaskInfo;
using System.Runtime.ExceptionServices;
using ZXing.Common;
using Tomlyn.Model;
using Tomlyn;
using Microsoft.AspNetCore.Hosting;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using static BradeZo.Model.Navigation.RouteHelper;
using System.Text.Json;
using System.Xml.Serialization;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using System.Windows.Documents;
using System.ComponentModel.DataAnnotations;
using System.Web;
using AvalonDock;
using System.Net.Http.Json;
using QRCoder;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Security.Policy;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Model
{
    /*
     *
     * 单例类 全局对象
     */
    public partial class Global : INotifyPropertyChanged, IDisposable
        , TaskInfo.ITaskOwner
        , IGPropertyShowInMapOwner
        , ReparseObject
        , IRecordChild
    {
        /// <summary>
        /// 功能：获取所有任务信息
        /// </summary>
        public JObject GetInfos()
        {
            // The result has three arrays, SuspendTask, RunningTask and FinishedTask, with one
            // object per task. Each object uses the same short keys, so a client can read all
            // three lists with one parser.
            JObject jobj = new JObject();

            // The same jarr variable is reused: it gets a new JArray before each collection, so no
            // array is shared between the three properties.
            JArray jarr = new JArray();
            // Fields are read from each task while the JSON is built, so the result is a snapshot.
            // Later changes to a task do not show in the returned object.
            SuspendTask.Foreach(task =>
            {
                // The keys are abbreviations of the task members read in the same line. Renaming a
                // key breaks any reader that looks it up by the short name.
                jarr.Add(new JObject() {
                    new JProperty("an", task.AgvName),
                    new JProperty("st", task.StartTime),
                    new JProperty("ft", task.FinishedTime),
                    new JProperty("fin", task.Finished),
                    new JProperty("id", task.ID),
                    new JProperty("name", task.Name),
                    new JProperty("kf", task.KillFlag),
                    new JProperty("sn", task.ShowName),
                    new JProperty("status", task.Status),
                    new JProperty("percent", task.Percent),
                    new JProperty("tag", task.Tag == null ? "" : task.Tag?.ToString()),
                    new JProperty("ctis", task.CurrentTaskItemStatus),
                    new JProperty("ctin", task.CurrentTaskItemName),
                    new JProperty("spi", task.StartPointInfo),
                    new JProperty("epi", task.EndPointInfo),
                    new JProperty("cepi", task.CurrentEndPointInfo),
                });
            });

            // The property name in the JSON is the literal string, not the collection's name, so
            // renaming SuspendTask leaves the output unchanged.
            jobj.Add(new JProperty("SuspendTask", jarr));

            jarr = new JArray();
            RunningTask.Foreach(task =>
            {
                jarr.Add(new JObject() {
                    new JProperty("an", task.AgvName),
                    new JProperty("st", task.StartTime),
                    new JProperty("ft", task.FinishedTime),
                    new JProperty("fin", task.Finished),
                    new JProperty("id", task.ID),
                    new JProperty("name", task.Name),
                    new JProperty("kf", task.KillFlag),
                    new JProperty("sn", task.ShowName),
                    new JProperty("status", task.Status),
                    new JProperty("percent", task.Percent),
                    new JProperty("tag", task.Tag == null ? "" : task.Tag?.ToString()),
                    new JProperty("ctis", task.CurrentTaskItemStatus),
                    new JProperty("ctin", task.CurrentTaskItemName),
                    new JProperty("spi", task.StartPointInfo),
                    new JProperty("epi", task.EndPointInfo),
                    new JProperty("cepi", task.CurrentEndPointInfo),
                });
            });

            // Running tasks are added after suspended ones, so the order of keys in the output
            // object follows the order of these Add calls.
            jobj.Add(new JProperty("RunningTask", jarr));

            jarr = new JArray();
            // Only finished tasks that are not in taskFinished are reported. A finished task that
            // is already in that list is left out of the JSON, though it stays in FinishedTask.
            FinishedTask.Foreach(task =>
            {
                // IndexOf returns -1 when the task is absent. For example, with FinishedTask
                // holding A and B and taskFinished holding B, only A is serialized.
                if(taskFinished.IndexOf(task) == -1)//未被处理过
                    jarr.Add(new JObject() {
                        new JProperty("an", task.AgvName),
                        new JProperty("st", task.StartTime),
                        new JProperty("ft", task.FinishedTime),
                        new JProperty("fin", task.Finished),
                        new JProperty("id", task.ID),
                        new JProperty("name", task.Name),
                        new JProperty("kf", task.KillFlag),
                        new JProperty("sn", task.ShowName),
                        new JProperty("status", task.Status),
                        new JProperty("percent", task.Percent),
                        new JProperty("tag", task.Tag == null ? "" : task.Tag?.ToString()),
                        new JProperty("ctis", task.CurrentTaskItemStatus),
                        new JProperty("ctin", task.CurrentTaskItemName),
                        new JProperty("spi", task.StartPointInfo),
                        new JProperty("epi", task.EndPointInfo),
                        new JProperty("cepi", task.CurrentEndPointInfo),
                    });
            });

            jobj.Add(new JProperty("FinishedTask", jarr));

            // Every collection is emitted even when it is empty, so a caller always finds all
            // three keys, each holding a possibly empty array.
            return jobj;
        }

        public void PlayInfos()
        {
        }

        /// <summary>
        /// TaskAttach, TaskRemove and TaskClear have no body here. Calling them through the owner
        /// interface changes none of the three task collections.
        /// </summary>
        public void TaskAttach(TaskInfo.ITaskEntity task)
        {
        }

        public void TaskRemove(TaskInfo.ITaskEntity task)
        {
        }

        public void TaskClear()
        {
        }

        /// <summary>
        /// 释放【挂起】、【运行中】、【已完成】的任务
        /// </summary>
        public void Delete()
        {

            //挂起
            IList<TaskEntity> list = SuspendTask.ToList();
            // The list comes from ToList, so this loop walks a separate copy rather than the live
            // SuspendTask collection while each Kill runs.
            foreach (TaskEntity task in list)
            {
                task.Kill();
            }
            // Clear runs after every task has been killed, so whatever Kill left in the collection
            // is dropped as well.
            SuspendTask.Clear();

            //运行中
            list = RunningTask.ToList();
            // Running tasks get the same treatment: kill each task from a copied list, then clear
            // the collection.
            foreach (TaskEntity task in list)
            {
                task.Kill();
            }
            RunningTask.Clear();

            //已完成
            list = FinishedTask.ToList();
            // Finished tasks are also killed before the clear, so Delete calls Kill on every task
            // in all three collections, whatever its state.
            foreach (TaskEntity task in list)
            {
                task.Kill();
            }
            FinishedTask.Clear();
        }


        #region 性能优化

        public static byte FocusViewAlpha { get; set; } = 0x21;

        /// <summary>
        /// 版本号
        /// </summary>
        public static string Version { get; set; } = "V8.Snake.05.19.19";

        /// <summary>
        /// Colors are parsed once, when the type is initialized, and converted to SkiaSharp colors.
        /// Changing the hex text later has no effect unless the property is assigned again.
        /// </summary>
        internal static SKColor IsolateLineColor { get; set; } = CoreHelper.ToColor("#80FFF400").ToSKColor();

        internal static SKColor SingleEnterLineColor { get; set; } = CoreHelper.ToColor("#FF0000").ToSKColor();

        private static Global instance = new Global();

        internal static float SelecttedSpace { get; set; } = 10;

        /// <summary>
        /// handler size
        /// </summary>
        internal static float HandlerSize { get; set; } = 5;

        internal static SKColor SelecttedStrokeColor { get; set; } = CoreHelper.ToColor("#4997FF").ToSKColor();

        internal static SKColor Selectted2StrokeColor { get; set; } = CoreHelper.ToColor("#A4C91C").ToSKColor();

        internal static SKColor HandlerColor { get; set; } = CoreHelper.ToColor("#f0f0f0").ToSKColor();

        internal static SKColor HandlerBorderColor { get; set; } = CoreHelper.ToColor("#3D6177").ToSKColor();

        internal static SKColor HandlerCenterBorderColor { get; set; } = CoreHelper.ToColor("#106A00").ToSKColor();

        internal static SKColor HandlerSizeBorderColor { get; set; } = CoreHelper.ToColor("#646464").ToSKColor();

        internal static SKColor HandlerRotateBorderColor { get; set; } = CoreHelper.ToColor("#6A6500").ToSKColor();

        internal static SKColor HandlerControlBorderColor { get; set; } = CoreHelper.ToColor("#806200").ToSKColor();

        internal static SKColor HandlerCenterColor { get; set; } = CoreHelper.ToColor("#26FF00").ToSKColor();

        internal static SKColor HandlerSizeColor { get; set; } = CoreHelper.ToColor("#ffffff").ToSKColor();

        internal static SKColor HandlerRotateColor { get; set; } = CoreHelper.ToColor("#FFF400").ToSKColor();

        internal static SKColor HandlerControlColor { get; set; } = CoreHelper.ToColor("#FFC300").ToSKColor();



        /// <summary>
        /// IsAntialias is copied from the singleton when this paint is created. A later change to
        /// MapIsAntialias does not reach this paint unless the property is replaced.
        /// </summary>
        internal static SKPaint HandlerPaint { get; set; } = new SKPaint()
        {
            Color = HandlerColor,
            IsAntialias = Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill
        };

        /// <summary>
        /// Unlike HandlerPaint, this paint strokes 1-unit outlines, so handlers are drawn as a fill
        /// pass plus a border pass.
        /// </summary>
        internal static SKPaint HandlerBorderPaint { get; set; } = new SKPaint()
        {
            Color = HandlerBorderColor,
            IsAntialias = Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1,
        };

        #endregion

        #region 配置变量
        /// <summary>
        /// 停靠点 距离中心点容忍距离
        /// </summary>
        public static double minDisWithCenter = 50;

        /// <summary>
        /// 充电桩 小车距离充电桩吸附容忍距离
        /// </summary>
        public static double attachMinDis = 5;

        private static readonly Object lockIDList = new object();

        public static Dictionary<MainOperateEnum, List<AuthorityLevelInfo>> AuthorityDefaultSwitchList = new();

        #endregion


        /// <summary>
        /// This initializer runs inside the static constructor, so GetCurrentMethod().DeclaringType
        /// is Global and the collection is keyed by the name "Global".
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; }
            = new(MethodBase.GetCurrentMethod().DeclaringType.Name);


        /// <summary>
        /// Static initializers in one file run in text order, so PropertyShow is already built when
        /// addPropertyDetail receives it. Moving this line above PropertyShow would pass null.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; }
            = addPropertyDetail(PropertyShow);

        public static SavePropertyDetailCollection PropertySave { get; set; }
            = new(MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// PropertySave must stay declared above this line, for the same text-order reason that
        /// applies to PropertyDetail.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; }
            = addSavePropertyDetail(PropertySave);

        /// <summary>
        /// 记录运行信息,运行时间，运行AGV数量，阻塞AGV数量,空闲AGV数量
        /// </summary>
        public class RunInfo : INotifyPropertyChanged
        {
            /// <summary>
            /// 参与运动AGV数量
            /// </summary>
            private int runAgvs = 0;

            /// <summary>
            /// 有任务AGV数量，如果新增或丰富RunInfo ，按状态总和不等于总AGV数量则需要核查
            /// </summary>
            private int haveTaskAgvs = 0;

            /// <summary>
            /// 阻塞AGV数量
            /// </summary>
            private int waittingAgvs = 0;

            /// <summary>
            /// 空闲AGV数量
            /// </summary>
            private int idleAgvs = 0;

            /// <summary>
            /// //运行时长
            /// </summary>
            private double agvsRunTime = 0;

            /// <summary>
            /// //阻塞时长
            /// </summary>
            private double agvsWaittingTime = 0;

            /// <summary>
            /// //空闲时长
            /// </summary>
            private double agvsIdleTime = 0;

            /// <summary>
            /// Every setter below raises this event with its own property name, including setters
            /// that store an unchanged value, so bound views refresh on every sample.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// //取消操作
            /// </summary>
            private CancellationTokenSource cancellationTokenSource = null ;

            /// <summary>
            /// 终止操作
            /// </summary>
            private bool breakFlag = false;

            /// <summary>
            /// 参与运动AGV数量
            /// </summary>
            public int RunAgvs
            {
                // The counts are recomputed by the Init loop on every pass and simply overwritten.
                // Nothing here keeps them consistent with each other.
                get => runAgvs;
                set 
                {
                    runAgvs = value;
                    OnPropertyChanged("RunAgvs");
                }
            }

            /// <summary>
            /// 有任务AGV数量，如果新增或丰富RunInfo ，按状态总和不等于总AGV数量则需要核查
            /// </summary>
            public  int HaveTaskAgvs
            {
                get => haveTaskAgvs;
                set
                {
                    haveTaskAgvs = value;
                    OnPropertyChanged("HaveTaskAgvs");
                }
            }

            /// <summary>
            /// 阻塞AGV数量
            /// </summary>
            public int WaittingAgvs
            {
                get => waittingAgvs;
                set
                {
                    waittingAgvs = value;
                    OnPropertyChanged("WaittingAgvs");
                }
            }

            /// <summary>
            /// 空闲AGV数量
            /// </summary>
            public int IdleAgvs
            {
                get => idleAgvs;
                set
                {
                    idleAgvs = value;
                    OnPropertyChanged("IdleAgvs");
                }
            }

            /// <summary>
            /// 运行时长 秒为单位
            /// </summary>
            public double AgvsRunTime
            {
                get => agvsRunTime;
                set
                {
                    agvsRunTime = value;
                    OnPropertyChanged("AgvsRunTime");
                }
            }

            /// <summary>
            /// 阻塞时长 秒为单位
            /// </summary>
            public double AgvsWaittingTime
            {
                get => agvsWaittingTime;
                set
                {
                    agvsWaittingTime = value;
                    OnPropertyChanged("AgvsWaittingTime");
                }
            }

            /// <summary>
            /// 空闲时长 秒为单位
            /// </summary>
            public double AgvsIdleTime
            {
                get => agvsIdleTime;
                set
                {
                    agvsIdleTime = value;
                    OnPropertyChanged("AgvsIdleTime");
                }
            }

            /// <summary>
            /// 清理重置
            /// </summary>
            public void Clear()
            {
                // The properties are reset through their setters, so each one raises
                // PropertyChanged and bound views show zero at once.
                this.RunAgvs = 0;
                this.WaittingAgvs = 0;
                this.IdleAgvs = 0;
                this.HaveTaskAgvs = 0;
                this.AgvsRunTime = 0.00;
                this.AgvsWaittingTime = 0.00;
                this.AgvsIdleTime = 0.00;
            }

            /// <summary>
            /// 初始任务，用来计算时间段内的情况
            /// </summary>
            public void Init()
            {
                // recordTime marks the previous sample. Each pass measures the gap since it and
                // then moves it forward, so elapsed time is counted once.
                DateTime recordTime = DateTime.Now;
                DateTime carryCountRecordTime = DateTime.Now;

                // The token goes to Task.Run, which only keeps the task from starting if it is
                // cancelled first. The running loop does not read the token and stops only through
                // breakFlag.
                cancellationTokenSource = new CancellationTokenSource();

                // 运行时长信息
                Task.Run(async () =>
                {
                    // The UI-thread delegate is created on the first pass by ??= and reused
                    // afterwards, so every pass runs the same closure over recordTime and this
                    // instance.
                    Action? action = null;

                    int showLogInfo = 0;

                    do
                    {
                        #region 上面动作

                        // Sampling and accumulation both run inside the delegate handed to
                        // RunByUiThread, so they read Global.Instance.Agvs there rather than on
                        // the loop thread.
                        ThreadInvoker.Instance.RunByUiThread(action ??= new Action(() =>
                        {
                            // Duration() makes the gap positive whichever order the subtraction
                            // takes. For example, a sample 1.02 s after the previous one gives
                            // totalSeconds = 1.02.
                            var subtractTime = recordTime.Subtract(DateTime.Now).Duration();

                            double totalSeconds = subtractTime.TotalSeconds;

                            // The previous sample time is reset before counting, so the next pass
                            // measures from this moment.
                            recordTime = DateTime.Now;

                            //参与运动的AGV数量
                            this.RunAgvs = Global.Instance.Agvs.Where(x => x.CacheRoute?.Empty == false && x.Waiting == false).Count();

                            //有任务
                            this.HaveTaskAgvs = Global.Instance.Agvs.Where(x => (x.CacheRoute?.Empty == false || x.Tasks?.Count > 0) && x.Waiting == false).Count();

                            //阻塞的AGV数量
                            this.WaittingAgvs = Global.Instance.Agvs.Where(x => x.Waiting == true).Count();

                            //空 闲 状 态
                            this.IdleAgvs = Global.Instance.Agvs.Where(x => x.CacheRoute == null || x.CacheRoute?.Empty == true).Count();

                            // Time is weighted by AGV count. For example, 3 moving AGVs over 1.02
                            // s adds 3.06 seconds to AgvsRunTime. An AGV can fall into more than
                            // one bucket: a waiting AGV with a null or empty route counts in both
                            // WaittingAgvs and IdleAgvs.
                            this.AgvsRunTime += this.RunAgvs * totalSeconds;

                            this.AgvsWaittingTime += this.WaittingAgvs * totalSeconds;

                            this.AgvsIdleTime += this.IdleAgvs * totalSeconds;
                        }));

                        Global.Instance.RecordTCTime();// 记录Agv 积算

                        // 30 ｓ 统计一次
                        double secondsSinceCarryCount = carryCountRecordTime.Subtract(DateTime.Now).Duration().TotalSeconds;
                        // carryCountRecordTime is reset only after a record is taken, so each
                        // RecordCarryCount call is at least 30 s after the previous one.
                        if (secondsSinceCarryCount >= 30)
                        {
                            Global.Instance.RecordCarryCount();//记录各个货物流转次数信息
                            carryCountRecordTime = DateTime.Now;
                        }

                        // showLogInfo is tested before it is incremented. The first log therefore
                        // comes on the seventh pass, when the counter reaches 6. After that the
                        // counter is reset to 0 and incremented to 1, so each later log comes six
                        // passes apart.
                        if (showLogInfo > 5)//灰度发布的临时代码,打印状态信息至SericeLog
                        {
                            showLogInfo = 0;

                            // Both ratios guard against a zero denominator and print 0 in that
                            // case. For example, run 300 s with waiting 100 s gives 300*100/400 =
                            // 75.00%. Adding 100 s idle gives the second ratio as 400*100/500 =
                            // 80.00%.
                            SLogHelper.SLogCreate($"[运行效率信息]\n" +
                                $"运动Agv:{this.RunAgvs}\n" +

                                $"阻塞Agv:{this.WaittingAgvs}\n" +

                                $"有任务Agv:{this.HaveTaskAgvs}\n" +

                                $"空闲Agv:{this.IdleAgvs}\n" +

                                $"运动Agv总时长(秒):{SCanvas.GetDateFromSeconds(this.AgvsRunTime)} \t\n" +

                                $"运行Agv总时长(秒):{SCanvas.GetDateFromSeconds(this.AgvsRunTime + this.AgvsWaittingTime)} \t\n" +

                                $"阻塞Agv总时长(秒):{SCanvas.GetDateFromSeconds(this.AgvsWaittingTime)} \t" +

                                $"运动时间比(与阻塞):{(this.AgvsRunTime +this.AgvsWaittingTime == 0? 0 : (this.AgvsRunTime * 100) /(this.AgvsRunTime + this.AgvsWaittingTime)):0.00}%\n" +

                                $"空闲Agv总时长(秒):{SCanvas.GetDateFromSeconds(this.AgvsIdleTime)} \t" +

                                $"运行时间比(与空闲):{(this.AgvsRunTime + this.AgvsWaittingTime + this.AgvsIdleTime == 0? 0:((this.AgvsRunTime + this.AgvsWaittingTime) * 100)/ (this.AgvsRunTime + this.AgvsWaittingTime + this.AgvsIdleTime )) :0.00}%\n"
                                , SLogTypeEnum.Info, SLogSourceEnum.System);
                        }
                        // The counter advances on every pass, including passes where nothing is
                        // logged.
                        showLogInfo++;

                        // 值为ture代表3d刷新，方块已加载完成
                        if (Global.Instance._3DNeedRefresh)
                        {
                            // The flag stays set while the counter is positive, so it lasts Cnt+1
                            // passes. For example, with Cnt = 2, the counter drops to 1, then to
                            // 0, and the flag is cleared on the third pass.
                            if (Global.Instance._3DNeedRefreshCnt > 0)
                            {
                                Global.Instance._3DNeedRefreshCnt--;
                            }
                            else
                            {
                                Global.Instance._3DNeedRefresh = false;
                            }
                        }
                        #endregion

                        // 停止操作
                        if (breakFlag)
                            break;

                        // 时间
                        await Task.Delay(1000);
                    } while (true);// 死循环
                }, cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Passing true to the base constructor makes this load context collectible, so assemblies
        /// loaded through it can be released when the context is unloaded.
        /// </summary>
        public class SystemAssemblyLoader : AssemblyLoadContext
        {
            public SystemAssemblyLoader() : base(true)
            {
            }
            /// <summary>
            /// Dependencies are resolved by simple name through PCLoaderGlobal. If that search
            /// returns null, AssemblyLoadContext falls back to the default context to resolve the
            /// name.
            /// </summary>
            protected override Assembly Load(AssemblyName name)
            {
                Assembly assembly = Global.Instance.PCLoaderGlobal.SearchAssemblyFromCodeName(name.Name);

                return assembly;
            }
        }

        public static partial class PCLoaderCollectionHelper
        {
            /// <summary>
            /// Each loader is added to PCLoaderGlobal before it is returned, so any assembly it
            /// holds can be found by SystemAssemblyLoader's name search.
            /// </summary>
            public static PCLoader PCLoaderFactory()
            {
                PCLoader pCLoader = new PCLoader();
                Global.Instance.PCLoaderGlobal.Add(pCLoader);
                return pCLoader;
            }
        }
    }
}
