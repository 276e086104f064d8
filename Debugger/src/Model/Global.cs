/*
 * Holds application-wide state for the debugger in one shared instance, Instance. Most settings
 * are plain properties, and the ones with backing fields raise PropertyChanged so views bound to
 * them refresh. A 250 ms timer started by the constructor turns the samples in ReDrawCountList
 * into ReDrawCount once a second and trims the samples every five seconds. Nested types cover the
 * simulated-vehicle counters, a collectible assembly load context that resolves dependencies
 * through PCLoaderGlobal, and two lock-guarded list wrappers that also write and read themselves
 * as JSON keyed by their element type name.
 */
using Debugger.Dispatch;
using Debugger.Library.Tools;
using Debugger.Logger;
using Debugger.Model.ViewObjectTree;
using Debugger.Modules.ScriptEditor;
using Debugger.PublicAPI;
using Debugger.PublicAPI.Event;
using Debugger.PublicAPI.Log;
using Debugger.PublicAPI.Model;
using Debugger.PublicAPI.Path;
using Debugger.PublicAPI.Tools;
using Debugger.PublicAPI.Tool.Configurations.Sections;
using Debugger.Viewer.View;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;

namespace Debugger.Model
{
    public partial class Global : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Neither log list has an initializer, so both stay null until something assigns them.
        /// </summary>
        public List<string> Log_ViewType { get; set; }
        public List<string> Log_ViewSource { get; set; }
        /// <summary>
        /// Backing fields for SimulatorRate and SimulatorRunTime. Their setters raise
        /// PropertyChanged on every assignment, even when the new value equals the old one.
        /// </summary>
        private double simulatorRate = 1;
        private string simulatorRunTime = "00:00:00";
        public double SimulatorRate
        {
            get => simulatorRate;
            set
            {
                simulatorRate = value;
                OnPropertyChanged("SimulatorRate");
            }
        }

        /// <summary>
        /// The run time is kept as display text rather than a TimeSpan. SimulatorEnable puts it
        /// back to the zero text whenever the enabled state flips.
        /// </summary>
        public string SimulatorRunTime
        {
            get => simulatorRunTime;
            set
            {
                simulatorRunTime = value;
                OnPropertyChanged("SimulatorRunTime");
            }
        }

        /// <summary>
        /// These two references start out null and are only stored here. Code that reads them must
        /// handle the unassigned case.
        /// </summary>
        public ScriptTreeView ScriptTreeView { get; set; }

        public ScriptEditor ScriptEditor { get; set; }

        /// <summary>
        /// Only the three lists are emptied. The timer started in the constructor keeps running.
        /// </summary>
        public void Dispose()
        {
            // Each of the three collections is emptied through its own Clear. For
            // SimpleSerializes, that call takes the list's lock.
            SimpleSerializes.Clear();
            MarkPoints.Clear();
            ReDrawCountList.Clear();
        }

        /// <summary>
        /// Records the local time at which SimulatorEnable last changed value. Setting the same
        /// value again leaves it untouched.
        /// </summary>
        public DateTime SimulatorOccurTime { get; set; }
        /// <summary>
        /// When the value flips, SimulatorRunTime raises its own notification first, and then this
        /// property raises its notification. Setting the same value still raises PropertyChanged
        /// but resets neither time.
        /// </summary>
        public bool SimulatorEnable
        {
            get => simulatorEnable;
            set
            {
                //if last value is not equals to new value, clear time
                if (simulatorEnable != value)
                {
                    SimulatorRunTime = "00:00:00";
                    SimulatorOccurTime = DateTime.Now;
                }
                simulatorEnable = value;
                OnPropertyChanged("SimulatorEnable");
            }
        }
        /// <summary>
        /// Starts as Virtual, because the backing field is initialized that way. Every set raises
        /// PropertyChanged.
        /// </summary>
        public SimulatorModeEnum SimulatorMode
        {
            get => simulatorMode;
            set
            {
                simulatorMode = value;
                OnPropertyChanged("SimulatorMode");
            }
        }
        public bool CargoFocusMode
        {
            get => cargoFocusMode;
            set
            {
                cargoFocusMode = value;
                OnPropertyChanged("CargoFocusMode");
            }
        }

        /// <summary>
        /// Handlers are invoked only through TriggerSystemEvent.
        /// </summary>
        public event Debugger.PublicAPI.Event.DevEvent.SystemEvent SystemEventTrigger;
        /// <summary>
        /// Handlers always receive Instance as sender. An exception from one handler is swallowed
        /// and also stops the handlers after it in the invocation list.
        /// </summary>
        public void TriggerSystemEvent(SystemEventArgs args)
        {
            if (SystemEventTrigger != null)
            {
                try
                {
                    // Passing Instance rather than this means that a second Global object, if one
                    // is created, still reports the shared instance as the sender.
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
                OnPropertyChanged("SupportUpdateStr");
            }
        }

        public bool ForceExit { get; set; } = false;

        /// <summary>
        /// DistinctSS replaces this list with a new one and Dispose empties it. Code that keeps a
        /// reference to the old SafeList can miss later changes.
        /// </summary>
        public SafeList<ISimpleSerialize> SimpleSerializes { get; set; } = new SafeList<ISimpleSerialize>();

        private string supportUpdateStr = "";

        /// <summary>
        /// DistinctSS passes its deduplication to this DelayTask instead of running it at once.
        /// When the work actually runs is decided by DelayTask, which is built here with 500 and
        /// true.
        /// </summary>
        private DelayTask delayTask2 = new DelayTask(500, true);
        /// <summary>
        /// Each call only queues the replacement described inside it. Nothing is deduplicated
        /// before this method returns.
        /// </summary>
        public void DistinctSS()
        {
            delayTask2.Action(() =>
             {
                 // Distinct compares items with Equals and keeps the first occurrence of each. The
                 // property gets a new SafeList, so references to the old one do not see the
                 // result.
                 SimpleSerializes = SafeListHelper.ToSafeList(SimpleSerializes.Distinct());
             });
        }

        private string windowsTitle = "Debugger";
        public string WindowsTitle
        {
            get => windowsTitle;
            set
            {
                windowsTitle = value;
                OnPropertyChanged("WindowsTitle");
            }
        }

        /// <summary>
        /// Holds the value from the previous set of ShowFloorSelector. It starts false, like the
        /// current value, so a first set to false raises nothing, while a first set to true raises
        /// one notification.
        /// </summary>
        private bool showFloorSelectorPrev = false;
        private bool showFloorSelector = false;
        public bool NeedRefreshScripts { get; set; } = false;
        public bool ShowFloorSelector
        {
            get => showFloorSelector;
            set
            {
                showFloorSelector = value;
                // Notification is raised only when the value differs from the previous set.
                if (showFloorSelector != showFloorSelectorPrev)
                    OnPropertyChanged("ShowFloorSelector");
                showFloorSelectorPrev = showFloorSelector;
            }
        }

        /// <summary>
        /// These flags are plain auto-properties. Changing them raises no PropertyChanged, so bound
        /// views do not refresh on their own.
        /// </summary>
        public bool ShowControlArea { get; set; } = true;

        public bool EnableLRedis { get; set; } = true;

        public bool EnableSameDirectionRatio { get; set; } = true;

        public bool ShowControlAreaInfo { get; set; } = true;
        
        public bool EnableLabFunc_QuickGetRatio { get; set; } = true;

        private string sn = "";
        public string SN
        {
            get => sn;
            set
            {
                sn = value;
                OnPropertyChanged("SN");
            }
        }
        /// <summary>
        /// SystemAssemblyLoader.Load reads this collection through Instance to resolve dependency
        /// assemblies by simple name.
        /// </summary>
        public PCLoaderCollection PCLoaderGlobal { get; set; } = new PCLoaderCollection();
        /// <summary>
        /// Each entry pairs a script object with a second value. The two GetScript methods read
        /// only Item1.
        /// </summary>
        public SafeList<(IPCScript, object)> PCScripts { get; set; } = new SafeList<(IPCScript, object)>();
        public static object GetScript(string scriptName)
        {
            // This matches on the simple type name and takes the first hit. When nothing matches,
            // the default tuple gives null.
            var tmp = Instance.PCScripts.Where(x => x.Item1?.GetType()?.Name == scriptName).FirstOrDefault();
            // SafeList.Where builds the query under the lock, but FirstOrDefault runs it after the
            // lock is released. The search therefore sees whatever the list holds at that moment.
            return tmp.Item1;
        }

        /// <summary>
        /// Unlike GetScript(string), this lookup calls GetType on Item1 without a null check, so a
        /// null script in the list makes it throw a NullReferenceException.
        /// </summary>
        public object GetScript<T>()
        {
            // This matches the exact type only, not derived types, and looks in Instance
            // regardless of which object it is called on.
            var tmp = Instance.PCScripts.Where(x => x.Item1.GetType() == typeof(T)).FirstOrDefault();
            // When no entry matches, FirstOrDefault yields the default tuple and this returns
            // null.
            return tmp.Item1;
        }
        /// <summary>
        /// FPS, CPU and RAM are numbers for display. Each setter raises PropertyChanged on every
        /// assignment, even with an equal value.
        /// </summary>
        private double fps = 0;
        public double FPS
        {
            get => fps;
            set
            {
                fps = value;
                OnPropertyChanged("FPS");
            }
        }
        private double cpu = 0;
        public double CPU
        {
            get => cpu;
            set
            {
                cpu = value;
                OnPropertyChanged("CPU");
            }
        }
        private double ram = 0;
        public double RAM
        {
            get => ram;
            set
            {
                ram = value;
                OnPropertyChanged("RAM");
            }
        }
        /// <summary>
        /// Point is a struct, so a caller that changes X or Y on a value it read changes only its
        /// own copy. Assigning a whole new Point is the only way to store a change and raise the
        /// notification.
        /// </summary>
        private Point coordinateInfo = new Point(0, 0);
        public Point CoordinateInfo
        {
            get => coordinateInfo;
            set
            {
                coordinateInfo = value;
                OnPropertyChanged("CoordinateInfo");
            }
        }

        private string currentProjectPath = "";

        public string CurrentProjectPath
        {
            get => currentProjectPath;
            set
            {
                currentProjectPath = value;
                OnPropertyChanged("CurrentProjectPath");
            }
        }

        /// <summary>
        /// The active tab starts as "Tab_Map". Listeners receive the name through
        /// ActiveTabNameChangedEvent rather than through PropertyChanged.
        /// </summary>
        private string activeTabName = "Tab_Map";
        public event ActiveTabNameChangedEventHandler ActiveTabNameChangedEvent;
        public string ActiveTabName
        {
            get => activeTabName;
            set
            {
                activeTabName = value;
                // Only this event is raised, not PropertyChanged, so bindings to ActiveTabName are
                // not updated. It is raised on every set.
                ActiveTabNameChangedEvent?.Invoke(this, new ActiveTabNameChangedEventArgs() { ActiveTabName = activeTabName });
            }
        }
        /// <summary>
        /// Holds point ids as strings. GetMarkPoint checks this array with IndexOf to find an id
        /// that is not taken.
        /// </summary>
        public SmartArray<string> MarkPoints { get; set; } = new SmartArray<string>();

        /// <summary>
        /// use for mark some point ids.
        /// </summary>
        /// <param name="str"></param>
        public void MarkPointsAdd(string str)
        {
            MarkPoints.Add(str);
        }

        /// <summary>
        /// Starts at 1 and only grows inside GetMarkPoint. Ids below the current value are never
        /// offered again, even after they are removed from MarkPoints.
        /// </summary>
        private int markPointTempId = 1;
        /// <summary>
        /// for auto-defined id.
        /// </summary>
        /// <returns></returns>
        public string GetMarkPoint()
        {
            string id = "";
            // This returns the lowest free number at or above the counter. The counter is not
            // advanced for the returned id, so two calls with no add in between return the same
            // id. If "1" and "2" are marked, "3" is returned. The counter never moves back down.
            while (true)
            {
                id = markPointTempId.ToString();
                // IndexOf returns -1 when the id is not in MarkPoints, so the candidate is free.
                if (MarkPoints.IndexOf(id) == -1)
                {
                    return id;
                }
                else
                {
                    markPointTempId++;
                }
            }
        }
        /// <summary>
        /// Serves as the divisor when ATimer_Elapsed turns the averaged redraw samples into a
        /// per-view figure. The average is computed only when this is above zero.
        /// </summary>
        private int viewsCount = 0;
        public int ViewsCount
        {
            get => viewsCount;
            set
            {
                viewsCount = value;
                // No notification is raised while a project is loading. The flag is read from
                // Instance, not from this object.
                if (!Instance.LoadingProject)
                    OnPropertyChanged("ViewsCount");
            }
        }
        /// <summary>
        /// Written only by the timer in this class, on a thread-pool thread, so handlers of its
        /// PropertyChanged must not assume they run on the UI thread.
        /// </summary>
        private double reDrawCount = 0;
        public double ReDrawCount
        {
            get => reDrawCount;
            set
            {
                reDrawCount = value;
                OnPropertyChanged("ReDrawCount");

            }
        }

        public bool MoveHandler { get; set; } = false;
        //analysis
        private string analysisText = "";

        public AnalysisTextType AnalysisText { get; set; } = new AnalysisTextType();
        /// <summary>
        /// Holds raw redraw samples. The timer averages them each second and cuts them back to the
        /// latest 100 every five seconds, replacing the SafeList object when it cuts.
        /// </summary>
        internal SafeList<long> ReDrawCountList { get; set; } = new SafeList<long>();
        internal bool StopMapAnalysis { get; set; } = false;
        internal bool StopDrawing { get; set; } = false;
        /// <summary>
        /// While this is true, setting ViewsCount on Instance stores the new value but raises no
        /// notification.
        /// </summary>
        internal bool LoadingProject { get; set; } = false;

        internal bool IgnoreAnalysis { get; set; } = false;
        /// <summary>
        /// A new Key is the enum's zero value, Key.None.
        /// </summary>
        public Key KeyPressed { get; set; } = new Key();
        internal bool MultiMove { get; set; } = false;
        internal long ReDrawCountTmp { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed. The setters
        /// in this class all pass their property name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The search covers the given type and returns the matching properties in the order
        /// reflection reports them. A type with no marked properties gives an empty list, not null.
        /// </summary>
        internal static List<PropertyInfo> GetCopiableProperties(Type type)
        {
            List<PropertyInfo> copiableProperties = new List<PropertyInfo>();
            // Static and non-public properties are included as well. Only readable properties
            // marked with CopiableAttribute are kept.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (PropertyInfo property in properties)
            {
                if (property.CanRead)
                {
                    // Attribute.GetCustomAttribute throws AmbiguousMatchException when more than
                    // one CopiableAttribute is found on the property.
                    CopiableAttribute attribute = (CopiableAttribute)Attribute.GetCustomAttribute(property, typeof(CopiableAttribute));
                    if (attribute != null)
                    {
                        copiableProperties.Add(property);
                    }
                }
            }
            return copiableProperties;
        }

        public List<Point> Intersections { get; set; } = new List<Point>();
        public Point CirclePosition { get; set; } = new Point(0, 0);
        /// <summary>
        /// Both brushes are created once from hex color strings by CoreHelper.ToBrush, when this
        /// object is constructed.
        /// </summary>
        internal Brush PropertyMonitor_PPT_Border1 { get; set; } = CoreHelper.ToBrush("#ffffa500");
        internal Brush PropertyMonitor_PPT_Border2 { get; set; } = CoreHelper.ToBrush("#60282828");


        public event EditModeChangedEventHandler EditModeChangedEvent;
        /// <summary>
        /// Edit mode starts on. The Editing setter raises its notifications whether or not the
        /// value changes.
        /// </summary>
        private bool editing = true;
        public bool Editing
        {
            get => editing;
            set
            {
                // PropertyChanged is raised before EditModeChangedEvent, and both are raised even
                // when the value does not change.
                editing = value;
                OnPropertyChanged("Editing");
                EditModeChangedEvent?.Invoke(this, new EditModeChangedEventArgs(value));
            }
        }

        public double PointEqualDelta { get; set; } = 3;
        /// <summary>
        /// Starts true. Invalidate only ever sets it to true again.
        /// </summary>
        public bool AllDirty { get; set; } = true;
        public bool ImportV8Map { get; set; } = false;

        internal bool IsMultiSelect { get; set; } = false;
        public long RefreshCnt { get; set; }
        private bool breakFlag = false;
        private Task task = null;
        private CancellationTokenSource cancellationTokenSource = null;

        internal static MainWindow MainWin { get; set; }

        /// <summary>
        /// Timestamps of the last one-second and five-second work in ATimer_Elapsed. Both start
        /// when the object is built, so the first average is attempted about one second after
        /// construction.
        /// </summary>
        private DateTime record = DateTime.Now;
        private DateTime record2 = DateTime.Now;
        public bool NeedRecordAddDeleteItems { get; set; } = false;
        public bool NeedRecordAddDeleteItemsPrev { get; set; } = false;
        public bool OpenLog { get; set; } = true;
        public bool LogWithConsole { get; set; } = true;
        public double Scale { get; set; } = 0.01;
        /// <summary>
        /// This is the single shared instance, created when the type is first used. Its constructor
        /// starts the sampling timer.
        /// </summary>
        public static Global Instance { get => instance; }
        /// <summary>
        /// The static field initializer builds the shared object and, through the constructor,
        /// starts its timer. This happens when the type is initialized, before Instance can return
        /// it.
        /// </summary>
        private static Global instance = new Global();
        internal static float SelecttedSpace { get; set; } = 10;
        internal static float HandlerSize { get; set; } = 5;
        private bool showDirtyArea = false;
        /// <summary>
        /// A color parsed from a hex string that includes an alpha component. The
        /// CollisionAreaColor property reads and writes it without any notification.
        /// </summary>
        private Color collisionAreaColor = CoreHelper.ToColor("#50538C19");
        public bool ShowAgvSizeBorder { get; set; } = false;
        public bool ShowSimData { get; set; } = true;
        public bool UseSimpleCargoDraw { get; set; }
        public bool RelationDrag { get; set; } = false;
        public bool ShowRoadLength { get; set; } = false;
        public bool ShowStationCoordinate { get; set; } = false;
        public bool ShowAgvName { get; set; } = true;

        public bool ShowStationMarkText { get; set; } = true;

        public bool EnableResPoint { get; set; } = true;
        public bool EnableAutoAttach { get; set; } = false;
        public bool ShowRouteWithTag { get; set; } = false;
        public bool ShowAgvLocationRecv { get; set; } = false;
        public static byte FocusViewAlpha { get; set; } = 33;
        public bool ShowCargoAreas { get; set; } = true;
        public bool EnableCollisionArea { get; set; } = true;
        public bool CollisionOnlyByPlan { get; set; } = false;
        public bool UseHighAccuracyCollisionArea { get; set; } = false;
        public bool UseSimpleDrawCollisionArea { get; set; } = true;
        public bool UseHardwareAcc { get; set; } = false;
        public bool ShowCollisionArea { get; set; } = false;
        public bool ShowVirtualCollisionArea { get; set; } = false;
        public bool EnableFlowControl { get; set; } = false;

        public Global()
        {
            // A System.Timers.Timer raises Elapsed on a thread-pool thread. ReDrawCount
            // notifications therefore come from that thread, not the UI thread.
            System.Timers.Timer aTimer = new System.Timers.Timer(250);
            aTimer.Elapsed += ATimer_Elapsed;
            // AutoReset makes Elapsed repeat every 250 ms instead of firing once. Setting Enabled
            // to true starts the timer.
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }

        /// <summary>
        /// Each tick checks two elapsed-time windows, one second for averaging and five seconds for
        /// trimming, so the one-second work runs about every fourth tick. If a tick takes longer
        /// than 250 ms, System.Timers.Timer can start the next one on another thread while this one
        /// is still running.
        /// </summary>
        private void ATimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Duration makes the difference positive, so a clock change backwards still lets the
            // interval elapse.
            double diffTime = record.Subtract(DateTime.Now).Duration().TotalSeconds;
            double diffTime2 = record2.Subtract(DateTime.Now).Duration().TotalSeconds;
            try
            {
                if (diffTime2 >= 1)
                {
                    // The timestamp is reset before the average is computed, so an exception while
                    // averaging still delays the next attempt by a full second.
                    record2 = DateTime.Now;
                    // The counts guard against Average throwing on an empty list and against
                    // dividing by zero views. A double divided by 0 gives Infinity rather than an
                    // exception.
                    if (ReDrawCountList.Count > 0 && ViewsCount > 0)
                    {
                        // The average is taken inside Lock, so no locked writer can change the
                        // samples while Average runs over the inner list.
                        ReDrawCountList.Lock(list =>
                        {
                            // Average redraws per view, rounded to 2 places. Samples 120 and 80
                            // average 100, and with 4 views that gives 25.
                            ReDrawCount = Math.Round(list.Average() / ViewsCount, 2);
                        });
                    }
                }
                if (diffTime >= 5)
                {
                    // As with record2, the timestamp moves first, so the trim is attempted at most
                    // once per five-second window.
                    record = DateTime.Now;
                    // Every 5 s, the samples are cut to the latest 100 once there are more than
                    // 101. From 150 samples, the first 50 are skipped. A new SafeList replaces the
                    // property, so a reference held elsewhere keeps the old list.
                    if (ReDrawCountList.Count > 101)
                        ReDrawCountList = SafeListHelper.ToSafeList(ReDrawCountList.Skip(ReDrawCountList.Count - 100));
                }
            }
            catch { }
        }

        /// <summary>
        /// Only marks everything dirty. No redraw is started here.
        /// </summary>
        public void Invalidate()
        {
            AllDirty = true;
        }

        /// <summary>
        /// Changing this raises no PropertyChanged, unlike most properties that have a backing
        /// field.
        /// </summary>
        public bool ShowDirtyArea
        {
            get => showDirtyArea;
            set
            {
                showDirtyArea = value;
            }
        }
        public Color CollisionAreaColor
        {
            get => collisionAreaColor;
            set => collisionAreaColor = value;
        }        
        public Debugger.PublicAPI.Tools.TextBoxOutputter Outputter { get; set; }
        /// <summary>
        /// The initial value 10 does not pass through the setter. The setter's floor of 3 applies
        /// only to later assignments.
        /// </summary>
        private double collisionAreaSize = 10;
        public double CollisionAreaSize
        {
            get
            {
                return collisionAreaSize;
            }
            set
            {
                // Values below 3 are raised to 3, so 1 becomes 3.
                collisionAreaSize = value < 3 ? 3 : value;
            }
        }

        public int MaxTaskRecord { get; set; } = 512;
        public int MaxAgvTaskRecord { get; set; } = 64;

        public bool EnablePush { get; set; } = true;

        /// <summary>
        /// check obstruct in safe.
        /// </summary>
        public double SmartGivesWayDistance { get; set; } = 10;
        public bool EnableSmartGivesWay { get; set; } = false;
        public bool EnablePBS { get; set; } = false;
        public bool CombineResources { get; set; }
        public bool MapIsAntialias { get; set; } = true;


        public string Name { get; set; } = "Global";
        public static string Version { get; set; } = "V8.Lo.09.27.04";
        private string safetyExitPassword = "8888";
        public string SafetyExitPassword
        {
            get => safetyExitPassword;
            set
            {
                safetyExitPassword = value;
                OnPropertyChanged("SafetyExitPassword");
            }
        }

        /// <summary>
        /// One RunInfo object lives as long as this Global. Its Clear method resets all counters in
        /// place, so bindings to RunInfoEntity keep working.
        /// </summary>
        public RunInfo RunInfoEntity { get; set; } = new RunInfo();

        public bool Record { get; set; } = false;
        public bool Replay { get; set; } = false;
        public bool Log_TaskFocus { get; set; } = false;
        public bool Log_ConsoleFocus { get; set; } = false;
        public bool Show_PocketProtectAreaLocks { get; set; } = false;

        public bool DontRoutingTest { get; set; } = false;



        public int MergeTaskAbsoluteValue { get; set; } = 10;

        public int MergeTaskMostValue { get; set; } = 30;

        public int MaxLogHour { get; set; } = 720;

        public bool PocketLineReady { get; set; } = false;

        public bool ShowPocketLine { get; set; } = false;

        public bool EnablePocketLine { get; set; } = false;

        public bool AccuratePositioning { get; set; } = false;

        /// <summary>
        /// RenderCount and RenderTimeCount are plain long counters that start at zero. Writing them
        /// raises no notification.
        /// </summary>
        public long RenderCount { get; set; } = 0;

        public long RenderTimeCount { get; set; } = 0;
        public bool HideGPropertyInMap { get; set; } = false;

        public bool FocusViewMode { get; set; } = false;

        public bool EnableBezierG2Continuous { get; set; } = false;
        public double MaxBeizerRadius { get; set; } = 2.5;
        public double MinPathPixelLength { get; set; } = 5;
        /// <summary>
        /// These backing fields are declared after the properties that use them, which C# allows.
        /// Their initial values apply before any constructor code runs.
        /// </summary>
        private bool simulatorEnable = false;
        private SimulatorModeEnum simulatorMode = SimulatorModeEnum.Virtual;
        private bool cargoFocusMode = false;

        /// <summary>
        /// Each call returns a new Guid.NewGuid value. The value is created while holding
        /// lockIDList, so concurrent callers take turns.
        /// </summary>
        public static Guid GetID()
        {
            lock (lockIDList)
            {
                Guid guid = Guid.NewGuid();
                return guid;
            }
        }
        /// <summary>
        /// GetID is the only member here that locks on this object.
        /// </summary>
        private static readonly object lockIDList = new object();
        public static void RecordID(int id)
        {
        }
        /// <summary>
        /// Virtual is the first member, so it is also the default value of an uninitialized
        /// SimulatorModeEnum.
        /// </summary>
        public enum SimulatorModeEnum
        {
            Virtual,
            DigitalTwin
        }
        /// <summary>
        /// These are counters of the simulated vehicles. Clear zeroes all seven, and each one
        /// raises its own notification.
        /// </summary>
        public class RunInfo : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            /// <summary>
            /// The four vehicle counts are ints and the three times are doubles. All of them start
            /// at zero.
            /// </summary>
            private int runAgvs = 0;
            private int haveTaskAgvs = 0;
            private int waittingAgvs = 0;
            private int idleAgvs = 0;
            private double agvsRunTime = 0;
            private double agvsWaittingTime = 0;
            private double agvsIdleTime = 0;

            private CancellationTokenSource cancellationTokenSource = null;
            private bool breakFlag = false;

            /// <summary>
            /// Each counter setter raises PropertyChanged with its own name on every set, including
            /// when the value does not change.
            /// </summary>
            public int RunAgvs
            {
                get => runAgvs;
                set
                {
                    runAgvs = value;
                    OnPropertyChanged("RunAgvs");
                }
            }
            public int HaveTaskAgvs
            {
                get => haveTaskAgvs;
                set
                {
                    haveTaskAgvs = value;
                    OnPropertyChanged("HaveTaskAgvs");
                }
            }

            public int WaittingAgvs
            {
                get => waittingAgvs;
                set
                {
                    waittingAgvs = value;
                    OnPropertyChanged("WaittingAgvs");
                }
            }

            public int IdleAgvs
            {
                get => idleAgvs;
                set
                {
                    idleAgvs = value;
                    OnPropertyChanged("IdleAgvs");
                }
            }

            public double AgvsRunTime
            {
                get => agvsRunTime;
                set
                {
                    agvsRunTime = value;
                    OnPropertyChanged("AgvsRunTime");
                }
            }

            public double AgvsWaittingTime
            {
                get => agvsWaittingTime;
                set
                {
                    agvsWaittingTime = value;
                    OnPropertyChanged("AgvsWaittingTime");
                }
            }

            public double AgvsIdleTime
            {
                get => agvsIdleTime;
                set
                {
                    agvsIdleTime = value;
                    OnPropertyChanged("AgvsIdleTime");
                }
            }
            public RunInfo()
            {
            }
            public void Init()
            {
            }

            public void Clear()
            {
                // Listeners see the notifications in this order. Each handler sees the counters
                // already cleared above it while the ones below still hold their old values.
                RunAgvs = 0;
                WaittingAgvs = 0;
                IdleAgvs = 0;
                HaveTaskAgvs = 0;
                AgvsRunTime = 0;
                AgvsWaittingTime = 0;
                AgvsIdleTime = 0;
            }
        }

        /// <summary>
        /// Load reads the shared Instance, so every SystemAssemblyLoader resolves against the same
        /// PCLoaderGlobal collection.
        /// </summary>
        public class SystemAssemblyLoader : AssemblyLoadContext
        {
            /// <summary>
            /// A collectible context is what allows Unload to release its assemblies.
            /// </summary>
            public SystemAssemblyLoader() : base(isCollectible: true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                // Dependencies are resolved by simple name to BaseDirectory\Temp\<name>.dll, if
                // any PCLoader has loaded it. A null result falls back to the default context.
                Assembly tmp = Instance.PCLoaderGlobal.SearchAssemblyFromCodeName(name.Name);
                return tmp;
            }
        }

        public delegate void EditModeChangedEventHandler(object sender, EditModeChangedEventArgs e);
        public delegate void ActiveTabNameChangedEventHandler(object sender, ActiveTabNameChangedEventArgs e);

        /// <summary>
        /// This is an observable list whose public members take one private lock. The members are
        /// declared with new. Calls made through an ObservableCollection, IList or ICollection
        /// reference reach the base members and skip the lock.
        /// </summary>
        public class SafeListObserverable<T> : ObservableRangeCollection<T>, ISerialize
        {
            /// <summary>
            /// Each list has its own lock object, so locking one SafeListObserverable never blocks
            /// another.
            /// </summary>
            private readonly object lockOn = new object();
            /// <summary>
            /// Only creating the sequence happens under the lock. Enumeration runs later, outside
            /// it. WhereToList and ToList return a copy made while locked.
            /// </summary>
            public IEnumerable<T> Where(Func<T, bool> predicate)
            {
                lock (lockOn)
                {
                    return Enumerable.Where(this, predicate);
                }
            }
            /// <summary>
            /// The call to Where inside the lock binds to this class's own Where and takes the same
            /// lock again, which works because C# locks are reentrant on one thread. ToList then
            /// copies the matches before the lock is released.
            /// </summary>
            public IEnumerable<T> WhereToList(Func<T, bool> predicate)
            {
                lock (lockOn)
                {
                    return this.Where(predicate).ToList();
                }
            }
            /// <summary>
            /// Like Where, this returns a lazy sequence. The projection runs when the caller
            /// enumerates it, after the lock is released.
            /// </summary>
            public IEnumerable<TResult> Select<TResult>(Func<T, TResult> predicate)
            {
                lock (lockOn)
                {
                    return Enumerable.Select(this, predicate);
                }
            }
            /// <summary>
            /// Count is hidden, so code that holds the collection typed as
            /// ObservableCollection&lt;T&gt; reads the base Count without the lock.
            /// </summary>
            public new int Count
            {
                get
                {
                    lock (lockOn)
                    {
                        return base.Count;
                    }
                }
            }

            public new int IndexOf(T item)
            {
                lock (lockOn)
                {
                    return base.IndexOf(item);
                }
            }
            public new void Insert(int index, T item)
            {
                lock (lockOn)
                {
                    // Insert ignores an item already in the list, while Add does not check for
                    // duplicates.
                    if (base.IndexOf(item) == -1)
                        base.Insert(index, item);
                }
            }
            /// <summary>
            /// An index outside the list makes the base RemoveAt throw ArgumentOutOfRangeException,
            /// unlike the indexer, which ignores it.
            /// </summary>
            public new void RemoveAt(int index)
            {
                lock (lockOn)
                {
                    base.RemoveAt(index);
                }
            }
            public new void RemoveRange(int index, int count)
            {
                // A start index past the end, or a count of zero or less, is ignored. The base
                // overload also ignores a range that runs past the end.
                if (index < 0 || count <= 0 || index >= base.Count)
                    return;
                lock (lockOn)
                {
                    base.RemoveRange(index, count);
                }
            }

            public new bool Contains(T item)
            {
                lock (lockOn)
                {
                    return base.Contains(item);
                }
            }

            public new void CopyTo(T[] array, int arrayIndex)
            {
                lock (lockOn)
                {
                    base.CopyTo(array, arrayIndex);
                }
            }

            /// <summary>
            /// Only the first item equal to the argument is removed. The result is false when
            /// nothing matched.
            /// </summary>
            public new bool Remove(T item)
            {
                lock (lockOn)
                {
                    return base.Remove(item);
                }
            }

            public new void RemoveRange(IEnumerable<T> items)
            {
                if (items == null)
                    return;
                lock (lockOn)
                {
                    base.RemoveRange(items);
                }
            }
            /// <summary>
            /// This overload is not marked new. A List&lt;T&gt; or array argument picks it over the
            /// IEnumerable&lt;T&gt; one, and it takes the same lock.
            /// </summary>
            public void RemoveRange(IList<T> items)
            {
                if (items == null)
                    return;
                lock (lockOn)
                {
                    base.RemoveRange(items);
                }
            }

            public new bool IsReadOnly => false;

            /// <summary>
            /// 获取或设置指定索引处的元素。
            /// </summary>
            /// <param name="index">要获取或设置的元素的从零开始的索引。</param>
            /// <returns>指定索引处的元素。</returns>
            public new T this[int index]
            {
                get
                {
                    lock (lockOn)
                    {
                        // Reads outside the list return default(T) instead of throwing, and writes
                        // outside it are ignored.
                        if (index < 0 || index >= base.Count)
                            return default;
                        return base[index];
                    }
                }
                set
                {
                    lock (lockOn)
                    {
                        if (index < 0 || index >= base.Count)
                            return;
                        base[index] = value;
                    }
                }
            }
            /// <summary>
            /// The copy is made under the lock, so later changes to the collection do not affect
            /// the returned list.
            /// </summary>
            public IList<T> ToList()
            {
                lock (lockOn)
                {
                    var s = Enumerable.ToList(this);
                    return s;
                }
            }
            /// <summary>
            /// Take is lazy, so the first count items are read only when the caller enumerates the
            /// result, outside the lock.
            /// </summary>
            public IEnumerable<T> Take(int count)
            {
                lock (lockOn)
                {
                    var ss = Enumerable.Take(this, count);
                    return ss;
                }
            }
            public new void Clear()
            {
                lock (lockOn)
                {
                    base.Clear();
                }
            }
            /// <summary>
            /// No duplicate check is made here, unlike Insert. The same item can appear several
            /// times after repeated Adds.
            /// </summary>
            public new void Add(T obj)
            {
                lock (lockOn)
                {
                    base.Add(obj);
                }
            }
            public new void AddRange(IList<T> objs)
            {
                lock (lockOn)
                {
                    base.AddRange(objs);
                }
            }
            public new void AddRange(IEnumerable<T> objs)
            {
                lock (lockOn)
                {
                    base.AddRange(objs);
                }
            }
            /// <summary>
            /// The foreach binds to this class's own GetEnumerator, which walks a copy. The action
            /// can therefore add or remove items without breaking the loop, but items added during
            /// the loop are not visited.
            /// </summary>
            public void Foreach(Action<T> action)
            {
                lock (lockOn)
                {
                    foreach (var item in this)
                    {
                        action(item);
                    }
                }
            }
            /// <summary>
            /// The action returns true to stop early. It runs under the lock, so it must not wait
            /// on another thread that needs this list.
            /// </summary>
            public void Foreach(Func<T, bool> action)
            {
                lock (lockOn)
                {
                    foreach (var item in this)
                    {
                        var isBreak = action(item);
                        if (isBreak)
                        {
                            break;
                        }
                    }
                }
            }
            /// <summary>
            /// ToList takes the lock again on the same thread and returns a copy. Callers iterate a
            /// snapshot that later changes do not reach.
            /// </summary>
            public new IEnumerator<T> GetEnumerator()
            {
                lock (lockOn)
                {
                    return ToList().GetEnumerator();
                }
            }
            /// <summary>
            /// The output is only produced when the element type implements ISerialize, and
            /// otherwise the result is null. For an interface element type, that interface must
            /// itself extend ISerialize. The shape is { "&lt;element type name&gt;": [ item, ... ]
            /// }.
            /// </summary>
            public JObject Serialize()
            {
                // The element type is read from the runtime type's first generic argument, which
                // for this class is T.
                var typeTmp = this.GetType();
                Type type = typeTmp.GenericTypeArguments[0];
                if (type.GetInterfaces().Contains(typeof(ISerialize)))
                {
                    JObject obj = new JObject();
                    JArray arr = new JArray();
                    lock (lockOn)
                    {
                        // Cast yields a null element as null, so the Serialize call below would
                        // throw NullReferenceException for a null entry in the list.
                        var tmps = this.Cast<ISerialize>();
                        foreach (ISerialize item in tmps)
                        {
                            arr.Add(item.Serialize());
                        }
                    }
                    // type.Name is the simple name, without namespace or generic arguments.
                    // Deserialize looks up exactly the same key, so both sides must share an
                    // element type with the same simple name.
                    obj.Add(new JProperty(type.Name, arr));
                    return obj;
                }
                return null;
            }
            public void Deserialize(object obj, JObject jobj)
            {
                if (jobj == null)
                    return;
                // The list is cleared first, so input without the expected key leaves it empty.
                Clear();
                var typeTmp = this.GetType();
                Type type = typeTmp.GenericTypeArguments[0];
                bool isInterface = false;
                if ((type as Type).IsInterface)
                    isInterface = true;
                if (type.GetInterfaces().Contains(typeof(ISerialize)))
                {
                    if (jobj[type.Name] != null)
                    {
                        // A value under the key that is not a JSON array leaves arr null, and the
                        // foreach then throws. An array entry that is not an object fails the
                        // JObject cast in the loop.
                        JArray arr = jobj[type.Name] as JArray;
                        foreach (JObject item in arr)
                        {
                            if (isInterface)
                            {
                                // Type.GetType resolves a name without an assembly part only in
                                // the calling assembly and the core library. For any other name it
                                // returns null, and the entry is skipped by the check below.
                                if (item["Type"] != null)
                                {
                                    // For an interface element type, each entry's "Type" value
                                    // names its concrete type. The variable is reused, so a later
                                    // entry without "Type" is built as the last named type.
                                    type = Type.GetType(item["Type"].ToString());
                                }
                            }
                            // Entries whose type cannot be stored as T are skipped.
                            if (type == null || !typeof(T).IsAssignableFrom(type))
                                continue;
                            // Activator.CreateInstance needs a public parameterless constructor,
                            // and a failure here is not caught. Each item's own Deserialize
                            // receives this list as its first argument.
                            var itm = Activator.CreateInstance(type);
                            (itm as ISerialize).Deserialize(this, item);
                            // The try covers only the duplicate check and the Add. Exceptions from
                            // creating or filling the item propagate to the caller with the list
                            // partly rebuilt.
                            try
                            {
                                // An item equal to one already present is not added again.
                                if (!Contains((T)itm))
                                    Add((T)itm);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This wraps a List&lt;T&gt; guarded by one private lock. The lock is reentrant on the
        /// same thread. Members ending in UL take no lock, so callers must hold it already, as
        /// inside Lock or Foreach callbacks, or accept unsynchronized access.
        /// </summary>
        public class SafeList<T> : IList<T>, ISerialize
        {
            /// <summary>
            /// Objects is public and settable. Code that reads or changes it directly bypasses the
            /// lock, and AddRange swaps in a new list, so outside references to the old Objects go
            /// stale.
            /// </summary>
            public List<T> Objects { get; set; } = new List<T>();
            /// <summary>
            /// One lock object per SafeList guards every locked member. Lock and the Foreach
            /// variants hold it while user code runs.
            /// </summary>
            private readonly object lockOn = new object();
            /// <summary>
            /// The input is copied before Objects is cleared, so passing Objects itself or a lazy
            /// query over it keeps the content instead of emptying the list.
            /// </summary>
            public void Replace(IList<T> newItems)
            {
                lock (lockOn)
                {
                    var newlist = newItems.ToList();
                    Objects.Clear();
                    Objects.AddRange(newlist);
                }
            }
            /// <summary>
            /// A List&lt;T&gt; argument binds to the IList&lt;T&gt; overload above, and other
            /// sequences bind here. Both overloads behave the same.
            /// </summary>
            public void Replace(IEnumerable<T> newItems)
            {
                lock (lockOn)
                {
                    var newlist = newItems.ToList();
                    Objects.Clear();
                    Objects.AddRange(newlist);
                }
            }
            /// <summary>
            /// The action receives the inner list itself and runs while the lock is held. It must
            /// not keep the list past the call, because AddRange can replace Objects.
            /// </summary>
            public void Lock(Action<List<T>> action)
            {
                lock (lockOn)
                {
                    action(Objects);
                }
            }
            /// <summary>
            /// 获取或设置指定索引处的元素。
            /// </summary>
            /// <param name="index">要获取或设置的元素的从零开始的索引。</param>
            /// <returns>指定索引处的元素。</returns>
            public T this[int index]
            {
                get
                {
                    lock (lockOn)
                    {
                        // An empty list or an index out of range returns default(T). A write to
                        // such an index is ignored.
                        if (Objects.Count == 0) return default;
                        if (index < 0 || index >= Objects.Count)
                            return default;
                        return Objects[index];
                    }
                }
                set
                {
                    lock (lockOn)
                    {
                        if (Objects.Count == 0) return;
                        if (index < 0 || index >= Objects.Count)
                            return;
                        Objects[index] = value;
                    }
                }
            }

            /// <summary>
            /// Count forces the query while the lock is held, so the result reflects one consistent
            /// state of the list.
            /// </summary>
            public int WhereCount(Func<T, bool> predicate)
            {
                lock (lockOn)
                {
                    return Objects.Where(predicate).Count();
                }
            }
            /// <summary>
            /// No lock is taken, and the sequence is evaluated lazily whenever the caller
            /// enumerates it.
            /// </summary>
            public IEnumerable<T> WhereUL(Func<T, bool> predicate)
            {
                return Objects.Where(predicate);
            }
            public IEnumerable<T> Where(Func<T, bool> predicate)
            {
                lock (lockOn)
                {
                    // The lock covers only creating the query. Enumeration runs after it is
                    // released, so the To-List variants are needed for a consistent copy.
                    return Objects.Where(predicate);
                }
            }
            /// <summary>
            /// Like Where, this returns a lazy sequence. Items are skipped only when the caller
            /// enumerates, outside the lock.
            /// </summary>
            public IEnumerable<T> Skip(int count)
            {
                lock (lockOn)
                {
                    return Objects.Skip(count);
                }
            }
            public IEnumerable<T> SkipUL(int count)
            {
                return Objects.Skip(count);
            }
            /// <summary>
            /// Runs the search fully under the lock. When nothing matches, it returns default(T),
            /// which is null for reference types.
            /// </summary>
            public T WhereFirstOrDefault(Func<T, bool> predicate)
            {
                lock (lockOn)
                {
                    return Objects.Where(predicate).FirstOrDefault();
                }
            }
            public T WhereFirstOrDefaultUL(Func<T, bool> predicate)
            {
                return Objects.Where(predicate).FirstOrDefault();
            }
            /// <summary>
            /// Distinct uses the element type's default equality, keeping the first occurrence of
            /// each value in a new list. Objects itself is not changed.
            /// </summary>
            public List<T> DistinctToList()
            {
                lock (lockOn)
                {
                    return Objects.Distinct().ToList();
                }
            }
            public bool WhereAny(Func<T, bool> predicate)
            {
                lock (lockOn)
                {
                    return Objects.Where(predicate).Any();
                }
            }
            public bool WhereAnyUL(Func<T, bool> predicate)
            {
                return Objects.Where(predicate).Any();
            }
            /// <summary>
            /// The copy is made under the lock, so the caller can enumerate it after the lock is
            /// released without seeing later changes.
            /// </summary>
            public List<T> WhereToList(Func<T, bool> predicate)
            {
                lock (lockOn)
                {
                    return Objects.Where(predicate).ToList();
                }
            }
            public List<T> WhereToListUL(Func<T, bool> predicate)
            {
                return Objects.Where(predicate).ToList();
            }
            /// <summary>
            /// IntersectBy keeps items whose key appears in second, at most one per key. Items
            /// keyed 1, 2, 2 and 3 with second holding 2 and 3 give the first item keyed 2 and the
            /// item keyed 3. The query is lazy.
            /// </summary>
            public IEnumerable<T> IntersectBy<TKey>(IEnumerable<TKey> second,
                Func<T, TKey> keySelector)
            {
                lock (lockOn)
                {
                    return Objects.IntersectBy(second, keySelector);
                }
            }
            public IEnumerable<T> IntersectByUL<TKey>(IEnumerable<TKey> second,
                Func<T, TKey> keySelector)
            {
                return Objects.IntersectBy(second, keySelector);
            }
            public IEnumerable<TResult> Select<TResult>(Func<T, TResult> predicate)
            {
                lock (lockOn)
                {
                    return Objects.Select(predicate);
                }
            }
            public IEnumerable<TResult> SelectUL<TResult>(Func<T, TResult> predicate)
            {
                return Objects.Select(predicate);
            }
            /// <summary>
            /// Only the first element is projected, and an empty list gives default(TResult).
            /// </summary>
            public TResult SelectFirstOrDefault<TResult>(Func<T, TResult> predicate)
            {
                lock (lockOn)
                {
                    return Objects.Select(predicate).FirstOrDefault();
                }
            }
            public TResult SelectFirstOrDefaultUL<TResult>(Func<T, TResult> predicate)
            {
                return Objects.Select(predicate).FirstOrDefault();
            }
            /// <summary>
            /// The result is true exactly when the list has at least one item. The selector runs on
            /// the first element only.
            /// </summary>
            public bool SelectAny<TResult>(Func<T, TResult> predicate)
            {
                lock (lockOn)
                {
                    return Objects.Select(predicate).Any();
                }
            }
            public bool SelectAnyUL<TResult>(Func<T, TResult> predicate)
            {
                return Objects.Select(predicate).Any();
            }
            public List<TResult> SelectToList<TResult>(Func<T, TResult> predicate)
            {
                lock (lockOn)
                {
                    return Objects.Select(predicate).ToList();
                }
            }
            public List<TResult> SelectToListUL<TResult>(Func<T, TResult> predicate)
            {
                return Objects.Select(predicate).ToList();
            }
            public int Count
            {
                get
                {
                    // Count is read without the lock.
                    return Objects.Count;
                }
            }

            /// <summary>
            /// Uses default equality and returns -1 when the item is absent.
            /// </summary>
            public int IndexOf(T item)
            {
                lock (lockOn)
                {
                    return Objects.IndexOf(item);
                }
            }
            public int IndexOfUL(T item)
            {
                return Objects.IndexOf(item);
            }
            /// <summary>
            /// Unlike SafeListObserverable.Insert, duplicates are inserted. An index outside 0 to
            /// Count throws ArgumentOutOfRangeException.
            /// </summary>
            public void Insert(int index, T item)
            {
                lock (lockOn)
                {
                    Objects.Insert(index, item);
                }
            }
            public void InsertUL(int index, T item)
            {
                Objects.Insert(index, item);
            }
            public void InsertRange(int index, IList<T> item)
            {
                lock (lockOn)
                {
                    Objects.InsertRange(index, item);
                }
            }
            public void RemoveAtUL(int index)
            {
                Objects.RemoveAt(index);
            }
            /// <summary>
            /// An out-of-range index throws ArgumentOutOfRangeException here, while the indexer
            /// silently ignores one.
            /// </summary>
            public void RemoveAt(int index)
            {
                lock (lockOn)
                {
                    Objects.RemoveAt(index);

                }
            }
            public void RemoveRange(int index, int count)
            {
                if (index < 0 || count <= 0 || index >= Objects.Count)
                    return;
                lock (lockOn)
                {
                    // The count is clipped to the items that exist past index. With 5 items, index
                    // 3 and count 10, 2 are removed.
                    var removeCount = (Objects.Count - index) >= count ? count : Objects.Count - index;
                    Objects.RemoveRange(index, removeCount);
                }
            }
            /// <summary>
            /// Keeps the first item for each key. Items keyed a, b and a give the first a and the
            /// b.
            /// </summary>
            public IList<T> DistinctByToList<TKey>(Func<T, TKey> selector)
            {
                lock (lockOn)
                {
                    return Objects.DistinctBy(selector).ToList();
                }
            }
            /// <summary>
            /// The same clipping as RemoveRange, but without the lock.
            /// </summary>
            public void RemoveRangeUL(int index, int count)
            {
                if (index < 0 || count <= 0 || index >= Objects.Count)
                    return;
                var removeCount = (Objects.Count - index) >= count ? count : Objects.Count - index;
                Objects.RemoveRange(index, removeCount);
            }

            public bool Contains(T item)
            {
                lock (lockOn)
                {
                    return Objects.Contains(item);
                }
            }
            public bool ContainsUL(T item)
            {
                return Objects.Contains(item);
            }

            /// <summary>
            /// Throws when the array is too small to hold all items starting at arrayIndex.
            /// </summary>
            public void CopyTo(T[] array, int arrayIndex)
            {
                lock (lockOn)
                {
                    Objects.CopyTo(array, arrayIndex);
                }
            }

            /// <summary>
            /// Removes only the first equal item. Removing a from a, b, a leaves b, a.
            /// </summary>
            public bool Remove(T item)
            {
                lock (lockOn)
                {
                    return Objects.Remove(item);
                }
            }
            public bool RemoveUL(T item)
            {
                return Objects.Remove(item);
            }
            /// <summary>
            /// Each listed item removes one matching occurrence, so naming an item twice removes
            /// two copies. Passing a lazy query over Objects, such as the result of Where, makes
            /// List&lt;T&gt; throw InvalidOperationException when it is changed mid-enumeration, so
            /// a copy must be passed.
            /// </summary>
            public void RemoveRange(IEnumerable<T> items)
            {
                if (items == null)
                    return;
                lock (lockOn)
                {
                    foreach (var item in items)
                    {
                        Objects.Remove(item);
                    }
                }
            }
            public void RemoveRangeUL(IEnumerable<T> items)
            {
                if (items == null)
                    return;
                foreach (var item in items)
                {
                    Objects.Remove(item);
                }
            }
            public void RemoveRange(IList<T> items)
            {
                if (items == null)
                    return;
                lock (lockOn)
                {
                    foreach (var item in items)
                    {
                        Objects.Remove(item);
                    }
                }
            }
            /// <summary>
            /// Always false, matching the mutating members being usable.
            /// </summary>
            public bool IsReadOnly => false;
            /// <summary>
            /// The copy is taken under the lock and is independent of later changes.
            /// </summary>
            public IList<T> ToList()
            {
                lock (lockOn)
                {
                    var s = Objects.ToList();
                    return s;
                }
            }
            public IList<T> ToListUL()
            {
                var s = Objects.ToList();
                return s;
            }

            public void Clear()
            {
                lock (lockOn)
                {
                    Objects.Clear();
                }
            }
            public void ClearUL()
            {
                Objects.Clear();
            }

            /// <summary>
            /// Add keeps duplicates, while AddRange deduplicates the whole list afterwards.
            /// </summary>
            public void Add(T obj)
            {
                lock (lockOn)
                {
                    Objects.Add(obj);
                }
            }
            public void AddRange(IList<T> objs)
            {
                if (objs == null)
                    return;
                lock (lockOn)
                {
                    Objects.AddRange(objs);
                    // The whole list is deduplicated, including duplicates that were there before,
                    // and Objects becomes a new list. Adding [b, c] to [a, a, b] gives [a, b, c].
                    // Add alone keeps duplicates.
                    Objects = Objects.Distinct().ToList();
                }
            }
            /// <summary>
            /// The loop walks the live list by index and rereads Count each step. If the action
            /// removes the current item, the next item slides into its slot and is skipped.
            /// ForeachI avoids that by walking backwards.
            /// </summary>
            public void Foreach(Action<T> action)
            {
                lock (lockOn)
                {
                    // Any exception from the action ends the loop quietly. Items after the failing
                    // one are not visited.
                    try
                    {
                        for (int i = 0; i < Objects.Count; i++)
                        {
                            action(Objects[i]);
                        }
                    }
                    catch { }
                }
            }
            /// <summary>
            /// The same walk as Foreach, without the lock. Exceptions from the action also end the
            /// loop silently.
            /// </summary>
            public void ForeachUL(Action<T> action)
            {
                try
                {
                    for (int i = 0; i < Objects.Count; i++)
                    {
                        action(Objects[i]);
                    }
                }
                catch { }

            }
            public void ForeachI(Action<T> action)
            {
                lock (lockOn)
                {
                    try
                    {
                        // Walking backwards lets the action remove the current item without
                        // skipping the next one.
                        for (int i = Objects.Count - 1; i >= 0; i--)
                        {
                            action(Objects[i]);
                        }
                    }
                    catch { }
                }
            }
            /// <summary>
            /// The action returns true to stop the loop early.
            /// </summary>
            public void Foreach(Func<T, bool> action)
            {
                // The callback returns true to stop. As in the other locked variants, an exception
                // ends the loop quietly.
                lock (lockOn)
                {
                    try
                    {
                        for (int i = 0; i < Objects.Count; i++)
                        {
                            var isBreak = action(Objects[i]);
                            if (isBreak)
                            {
                                break;
                            }
                        }
                    }
                    catch { }
                }
            }
            /// <summary>
            /// Walks from the last item to the first, so the callback may remove the item it is
            /// given. Returning true stops the loop.
            /// </summary>
            public void ForeachI(Func<T, bool> action)
            {
                lock (lockOn)
                {
                    try
                    {
                        for (int i = Objects.Count - 1; i >= 0; i--)
                        {
                            var isBreak = action(Objects[i]);
                            if (isBreak)
                            {
                                break;
                            }
                        }
                    }
                    catch { }
                }
            }

            public IEnumerator<T> GetEnumerator()
            {
                lock (lockOn)
                {
                    // A copy is enumerated, so a change made while the caller iterates does not
                    // reach it.
                    var result = Objects.ToList().GetEnumerator();
                    return result;
                }
            }
            /// <summary>
            /// The non-generic enumerator forwards to the generic one, so it also walks a copy.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            public JObject Serialize()
            {
                var typeTmp = this.GetType();
                Type type = typeTmp.GenericTypeArguments[0];
                if (type.GetInterfaces().Contains(typeof(ISerialize)))
                {
                    JObject obj = new JObject();
                    JArray arr = new JArray();
                    lock (lockOn)
                    {
                        // Cast enumerates through GetEnumerator, which takes the same reentrant
                        // lock and walks a copy of Objects.
                        var tmps = this.Cast<ISerialize>();
                        foreach (ISerialize item in tmps)
                        {
                            arr.Add(item.Serialize());
                        }
                    }
                    obj.Add(new JProperty(type.Name, arr));
                    return obj;
                }
                return null;
            }
            public void Deserialize(object obj, JObject jobj)
            {
                if (jobj == null)
                    return;
                // Clear runs before any parsing, so invalid input or a missing key leaves the list
                // empty.
                Clear();
                var typeTmp = this.GetType();
                Type type = typeTmp.GenericTypeArguments[0];
                bool isInterface = false;
                if ((type as Type).IsInterface)
                    isInterface = true;
                if (type.GetInterfaces().Contains(typeof(ISerialize)))
                {
                    if (jobj[type.Name] != null)
                    {
                        JArray arr = jobj[type.Name] as JArray;
                        foreach (JObject item in arr)
                        {
                            if (isInterface)
                            {
                                if (item["Type"] != null)
                                {
                                    // As in SafeListObserverable.Deserialize, the type variable
                                    // carries over between entries, so an entry without "Type" is
                                    // built as the last type named.
                                    type = Type.GetType(item["Type"].ToString());
                                }
                            }
                            if (type == null || !typeof(T).IsAssignableFrom(type))
                                continue;
                            // Needs a public parameterless constructor. An exception here or in
                            // the item's Deserialize is not caught and leaves the list partly
                            // filled.
                            var itm = Activator.CreateInstance(type);
                            (itm as ISerialize).Deserialize(this, item);
                            try
                            {
                                // Contains uses default equality. An item whose Equals is not
                                // overridden matches only the same reference, so freshly built
                                // duplicates are still added.
                                if (!Contains((T)itm))
                                    Add((T)itm);
                            }
                            catch { }
                        }
                    }
                }
            }
        }
    }

}
