/*
 * Replays a recorded session. The first press of the play button opens the recorded project on the
 * canvas, reads the snapshot array and its first and last times, and starts a background loop.
 * That loop applies one snapshot per fixed interval to the AGVs, stations, console, warnings and
 * the three global task lists, then posts a progress update to the UI thread. The button, the
 * progress-bar drag and the loop share PlayFlag as a pause switch, and breakFlag stops the loop.
 * Releasing the dragged thumb reapplies earlier snapshots in order, then leaves the loop to resume
 * from the chosen index.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Warning;
using BradeZo.PublicAPI;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Global = BradeZo.Model.Global;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Modules.Recorder
{
    /// <summary>
    /// RecordPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class RecordPlayer : Window
    {
        /// <summary>
        /// Nothing in this window assigns FilePath. It is read once, when the window loads, to fill
        /// the path label, and it has no effect on what is played.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Written on the UI thread and polled by the playback loop.
        /// </summary>
        public bool PlayFlag { get; set; } = false;
        /// <summary>
        /// The parsed recording. Apply_Click reads path, interval, proj, projName and infos from it
        /// on the first press that finds it non-null. While it is null, pressing the button only
        /// flips the label and PlayFlag, and no playback starts.
        /// </summary>
        public JObject Record { get; set; }
        /// <summary>
        /// Set when the window closes or unloads. The loop checks it once per snapshot, after the
        /// progress update, and while it waits in the pause loop.
        /// </summary>
        bool breakFlag = false;
        /// <summary>
        /// Assigned once, on the first press with a Record, to the playback task chained with the
        /// continuation that clears Replay and closes the window.
        /// </summary>
        private Task task = null;
        /// <summary>
        /// Also marks that playback has been set up. It stays null until the first press with a
        /// Record, after which Apply_Click skips setup. Close_Click and UserControl_Unloaded cancel
        /// it through a null-conditional call, so both also work before playback has ever started.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// Recorded times of the first and last snapshots. They set the total shown in the time
        /// label and bound both the progress bar and the seek target.
        /// </summary>
        public DateTime FirstTime { get; set; }
        public DateTime LastTime { get; set; }
        /// <summary>
        /// Index into Infos of the snapshot being applied. The playback loop writes it on a pool
        /// thread, and Bar_MouseUp writes it on the UI thread while the loop is parked. It runs
        /// from 0 up to Infos.Count, and it equals Infos.Count once the loop has run through every
        /// snapshot.
        /// </summary>
        public int CurIdx { get; set; }
        /// <summary>
        /// The snapshot array taken from Record["infos"], shared by the playback loop and seeking.
        /// </summary>
        public JArray Infos { get; set; }
        public RecordPlayer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The button label and PlayFlag move together: a pause label means playing, a play label
        /// means paused. A label matching neither text changes nothing. The toggle happens before
        /// the Record check, so the first press both sets PlayFlag true and launches the loop,
        /// which begins applying snapshots after its initial wait without a second press.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // The label is compared with the mapped text, so it must have been set from the same
            // Map output for either branch to match. Bar_MouseUp writes the play label through
            // CoreHelper.Map, which keeps the two in agreement after a seek.
            if ((string)Btn_Play.Content == "播放".Map())
            {
                Btn_Play.Content = "暂停".Map();
                // The parked loop sees this on its next poll, at most one interval later (33 ms
                // with the default interval), and then reapplies the snapshot at CurIdx.
                this.PlayFlag = true;
            }
            else if ((string)Btn_Play.Content == "暂停".Map())
            {
                Btn_Play.Content = "播放".Map();
                // The loop checks PlayFlag only at the start of each snapshot, so the snapshot
                // being applied finishes, its delay runs and its progress update is posted before
                // playback actually stops.
                this.PlayFlag = false;
            }
            // Without a Record the button still toggles its label and PlayFlag, but no loop exists
            // to read the flag, so the press has no visible effect beyond the label.
            if (Record is not null)
            {
                // Setup runs only on the first press, while no token source exists yet. Later
                // presses only toggle PlayFlag, which the running loop polls.
                if (cancellationTokenSource is null)
                {
                    // path and interval may be absent from Record. proj is read unconditionally
                    // and must be present, projName is read whenever proj is non-null, and infos
                    // holds the snapshots.
                    string path = Record["path"]?.ToObject<string>();
                    // The interval is in milliseconds, because it goes straight into Task.Delay
                    // below. A recorded value with a fraction is cut down by the int casts, so
                    // 40.9 becomes a 40 ms wait.
                    double? interval = Record["interval"]?.ToObject<double>();
                    string proj = Record["proj"].ToString();
                    if (proj is not null)
                    {

                        DataModel.model.ProjectName = Record["projName"].ToString();
                        // CurrentProjectPath takes path exactly as read, so a recording without a
                        // path key sets it to null.
                        Global.Instance.CurrentProjectPath = path;
                        // The project is opened from the recorded proj text. Every AGV, station
                        // and path lookup in the loop, in the seek and in the Init methods
                        // resolves against what this loads, so names and ids in the snapshots only
                        // take effect where they match this project.
                        Global.Canvas.OpenProcess(null, proj, false);
                    }
                    // The default step is 1000 / 30, about 33.3 ms; the int casts at the delays
                    // turn it into 33 ms. Playback waits this fixed interval between snapshots
                    // whatever their recorded time gap. Only the time labels and the progress bar
                    // use the recorded timestamps.
                    interval = interval ?? 1000d / 30;
                    // The as cast yields null when infos is absent or is not an array.
                    // FirstOrDefault then throws ArgumentNullException, and setup stops before the
                    // task starts.
                    Infos = Record["infos"] as JArray;
                    // infos must hold at least one object. f and l are dereferenced here, before
                    // the Count check inside recordRun is reached.
                    var f = Infos.FirstOrDefault() as JObject;
                    var l = Infos.LastOrDefault() as JObject;
                    // Each snapshot's time key must convert to DateTime. The same key is read
                    // again for every snapshot the loop applies and for every snapshot the seek
                    // search scans.
                    FirstTime = f["time"].ToObject<DateTime>();
                    LastTime = l["time"].ToObject<DateTime>();
                    // Duration keeps the total length positive whichever of the two times is
                    // later.
                    TimeSpan k = FirstTime.Subtract(LastTime).Duration();
                    // The custom hh specifier shows only the hours component of the TimeSpan, so
                    // days are dropped: a 25-hour record displays as 01:00:00.
                    TBK_TimeAll.Text = $"{k:hh\\:mm\\:ss}";
                    // Its initial local-clock value is never shown. The loop overwrites it from
                    // the first snapshot it applies, before the progress callback first reads it.
                    DateTime currentTime = DateTime.Now;
                    // Captured by recordRun, so it keeps its value across iterations. It is
                    // separate from the flag used when seeking.
                    bool firstFlag = true;
                    // A local async function, so it captures interval, firstFlag and currentTime
                    // from this press. Each pass reads Infos[CurIdx] and applies the AGV, station,
                    // console, warning and task sections in that order. It then waits one
                    // interval, posts the progress update and checks breakFlag. An exception in
                    // any section ends the function and so reaches the continuation.
                    async Task recordRun()
                    {
                        // This half-second wait sits between opening the project on the canvas and
                        // applying the first snapshot.
                        await Task.Delay(500);
                        if (Infos.Count > 0)
                        {
                            // Playback always starts at the first snapshot, whatever CurIdx held
                            // before this press.
                            CurIdx = 0;
                            // CurIdx is a property rather than a loop local so that Bar_MouseUp
                            // can move the playback position. The loop reads it back at every
                            // step.
                            for (; CurIdx < this.Infos.Count; CurIdx++)
                            {
                                JToken info = this.Infos[CurIdx];
                                if (!this.PlayFlag)
                                {
                                    // The playback task parks here while paused or while the
                                    // progress thumb is dragged. Seeking works by writing CurIdx
                                    // from the UI thread while the loop waits here. Once PlayFlag
                                    // turns true, the snapshot at CurIdx is read again and applied.
                                    while (!this.PlayFlag && !this.breakFlag)
                                    {
                                        // Polling at the playback interval means that resuming,
                                        // closing and unloading all take effect up to one interval
                                        // after their flag changes.
                                        await Task.Delay((int)interval.Value);
                                    }
                                    if (this.breakFlag)
                                    {
                                        // Leaving the for loop lets recordRun finish normally. The
                                        // continuation then clears Replay and calls Close on the
                                        // UI thread, even when Close_Click has already started
                                        // closing.
                                        break;
                                    }
                                    // Bar_MouseUp may have moved CurIdx during the pause, so the
                                    // snapshot is read again. That seek has already reapplied
                                    // every snapshot before CurIdx, so this one continues from the
                                    // rebuilt state, not from where playback stopped.
                                    info = this.Infos[CurIdx];
                                }
                                // currentTime is shared with the UI callback below. It holds the
                                // recorded time of the snapshot just applied.
                                currentTime = info["time"].ToObject<DateTime>();
                                #region agvs refresh
                                // Every snapshot must carry Agvs and Stations objects, because
                                // ["List"] is read from them without a check on the outer key.
                                // Consoles, Warnings and Globals may be absent.
                                if (info["Agvs"]["List"] is not null)
                                {
                                    // Each AGV entry must carry name, keypoint, angle and status.
                                    // These four are read before the project lookup, so even an
                                    // entry for an AGV the project lacks needs them.
                                    var Agvs = info["Agvs"]["List"] as JArray;
                                    foreach (var agv in Agvs)
                                    {
                                        string name = agv["name"].ToString();
                                        // keypoint is passed to fromString as a token.
                                        // Record_Location, further down, is converted to a string
                                        // first and then goes through the same helper.
                                        Point keypoint = Viewer.View.CoreHelper.fromString<Point>(agv["keypoint"]);
                                        // This angle is applied at the end through ra.API.Angle,
                                        // together with the move. Record_Angle, when present, goes
                                        // separately through AngleRecv.
                                        double angle = agv["angle"].ToObject<double>();
                                        string status = agv["status"].ToString();
                                        // AGVs the opened project does not know are skipped, along
                                        // with all their recorded fields.
                                        var ra = API.GetAgv(name) as Agv;
                                        if (ra is not null)
                                        {
                                            ra.View.SafeInvalidate();
                                            // Each Record_ field is optional and reaches its
                                            // receive method only when present. An absent field
                                            // leaves the AGV with the last value it received, from
                                            // an earlier snapshot or from before playback.
                                            if (agv["Record_Angle"] is not null)
                                            {
                                                var Record_Angle = agv["Record_Angle"].ToObject<double>();
                                                ra.AngleRecv(Record_Angle);
                                            }
                                            if (agv["Record_BatteryCapacity"] is not null)
                                            {
                                                var Record_BatteryCapacity = agv["Record_BatteryCapacity"].ToObject<double>();
                                                ra.BatteryRecv(Record_BatteryCapacity);
                                            }
                                            if (agv["Record_BatteryVoltage"] is not null)
                                            {
                                                var Record_BatteryVoltage = agv["Record_BatteryVoltage"].ToObject<double>();
                                                ra.VoltageRecv(Record_BatteryVoltage);
                                            }
                                            if (agv["Record_Mark"] is not null)
                                            {
                                                var Record_Mark = agv["Record_Mark"].ToObject<string>();
                                                ra.MarkPointRecv(Record_Mark);
                                            }
                                            if (agv["Record_Speed"] is not null)
                                            {
                                                var Record_Speed = agv["Record_Speed"].ToObject<double>();
                                                ra.SpeedRecv(Record_Speed);
                                            }
                                            if (agv["Record_Location"] is not null)
                                            {
                                                Point Record_Location = Viewer.View.CoreHelper.fromString<Point>(agv["Record_Location"].ToObject<string>());
                                                ra.LocationRecv(Record_Location);
                                            }
                                            if (agv["Record_CommuQuality"] is not null)
                                            {
                                                var Record_CommuQuality= agv["Record_CommuQuality"].ToObject<double>();
                                                // Communication quality is the one recorded field
                                                // passed through ra.API rather than to the Agv
                                                // itself.
                                                ra.API.CommuQualityRecv(Record_CommuQuality);
                                            }
                                            if (agv["Record_AgvStatus"] is not null)
                                            {
                                                // The stored integer is cast straight to the enum
                                                // with no range check, so an unknown number becomes
                                                // an unnamed StatusViewEnum value. The AGV's view
                                                // must be an AgvView here, because the as cast gives
                                                // null otherwise and the call throws.
                                                var Record_AgvStatus = (Agv.StatusViewEnum)agv["Record_AgvStatus"].ToObject<int>();
                                                (ra.View as AgvView).SetRefreshView(Record_AgvStatus);
                                            }
                                            // firstFlag stays true for the whole first AGV list
                                            // and is cleared only after that list. Every AGV
                                            // listed in the first snapshot therefore gets new,
                                            // empty area-lock, route and current-route state. AGVs
                                            // that first appear in a later snapshot keep whatever
                                            // they already held.
                                            if (firstFlag)
                                            {
                                                ra.AreaLocksReply = new Global.SafeList<(int, int)>();
                                                ra.RouteRecordInfos = new List<RouteRecordInfo>();
                                                ra.CurRouteRecordInfo = null;
                                            }
                                            // When routes is present, the whole route list is
                                            // cleared and rebuilt. When it is absent, the previous
                                            // list is kept unchanged.
                                            if (agv["routes"] is not null)
                                            {
                                                // src and dest must be present whenever routes is,
                                                // because both are read with ToString as soon as
                                                // routes is found.
                                                var Record_Routes = agv["routes"] as JArray;
                                                var Target = agv["src"].ToString();
                                                var LastTarget = agv["dest"].ToString();
                                                // The list on the AGV is cleared, not replaced, so
                                                // anything holding a reference to
                                                // ra.RouteRecordInfos sees the rebuilt contents.
                                                // After the first-snapshot reset this is the list
                                                // created there.
                                                ra.RouteRecordInfos.Clear();
                                                foreach (var ri in Record_Routes)
                                                {
                                                    // Each route entry must carry every key read below.
                                                    // The short keys map onto the RouteRecordInfo
                                                    // properties named in the initializer, for example
                                                    // WA to WorkAngle, PIA to PathInAngle and MIA to
                                                    // MergeIntoAngle.
                                                    string In = ri["In"].ToString();
                                                    string Out = ri["Out"].ToString();
                                                    double Ratio = ri["Ratio"].ToObject<double>();
                                                    double WorkAngle = ri["WA"].ToObject<double>();
                                                    double RotateAngle = ri["RA"].ToObject<double>();
                                                    double BranchAngle = ri["BA"].ToObject<double>();
                                                    // Act is cast straight to ActionMode with no range
                                                    // check.
                                                    ActionMode Action = (ActionMode)ri["Act"].ToObject<int>();
                                                    bool NeedRotate = ri["NR"].ToObject<bool>();
                                                    string PathName = ri["Name"].ToObject<string>();
                                                    double PathInAngle = ri["PIA"].ToObject<double>();
                                                    double PathOutAngle = ri["POA"].ToObject<double>();
                                                    double TargetAgvAngle = ri["TA"].ToObject<double>();
                                                    double CurAgvAngle = ri["CA"].ToObject<double>();
                                                    double MergeIntoAngle = ri["MIA"].ToObject<double>();
                                                    // InfoString is kept here as raw text. Init parses
                                                    // it into InfoStringConv.
                                                    string InfoString = ri["InfoString"].ToString();
                                                    RouteRecordInfo rri = new()
                                                    {
                                                        In = In,
                                                        Out = Out,
                                                        Ratio = Ratio,
                                                        WorkAngle = WorkAngle,
                                                        RotateAngle = RotateAngle,
                                                        BranchAngle = BranchAngle,
                                                        Action = Action,
                                                        NeedRotate = NeedRotate,
                                                        PathName = PathName,
                                                        PathInAngle = PathInAngle,
                                                        PathOutAngle = PathOutAngle,
                                                        TargetAgvAngle = TargetAgvAngle,
                                                        CurAgvAngle = CurAgvAngle,
                                                        MergeIntoAngle = MergeIntoAngle,
                                                        InfoString = InfoString,
                                                    };
                                                    // Init has to follow the initializer, because it
                                                    // resolves PathName, In and Out and parses
                                                    // InfoString from the values just set. An InfoString
                                                    // that is not a JSON array throws here, which ends
                                                    // recordRun and lets the continuation close the
                                                    // window.
                                                    rri.Init();
                                                    ra.RouteRecordInfos.Add(rri);
                                                }
                                            }
                                            // curRoute replaces the current route only when
                                            // present. Otherwise the previous value stays, and it
                                            // goes back to null only through the first-snapshot
                                            // reset above.
                                            if (agv["curRoute"] is not null)
                                            {
                                                var curRoute = agv["curRoute"];
                                                // curRoute must carry In, Out and Ratio. It holds no
                                                // path name or info string, so it is resolved to
                                                // stations only.
                                                string In = curRoute["In"].ToString();
                                                string Out = curRoute["Out"].ToString();
                                                double Ratio = curRoute["Ratio"].ToObject<double>();
                                                CurRouteRecordInfo rri = new()
                                                {
                                                    In = In,
                                                    Out = Out,
                                                    Ratio = Ratio
                                                };
                                                // In and Out are resolved against the stations of
                                                // the loaded project; an unmatched name leaves that
                                                // station null.
                                                rri.Init();
                                                ra.CurRouteRecordInfo = rri;
                                            }
                                            // AreaLocksReply persists across snapshots and changes
                                            // only through these adds and removes. Adds are
                                            // applied before removes, so a cell listed in both
                                            // within one snapshot ends up absent from the list.
                                            if (agv["adds"] is not null)
                                            {
                                                var adds = agv["adds"] as JArray;
                                                foreach (var add in adds)
                                                {
                                                    // Each cell is an integer (x, y) pair. Both keys
                                                    // must be present and numeric.
                                                    int X = add["x"].ToObject<int>();
                                                    int Y = add["y"].ToObject<int>();
                                                    ra.AreaLocksReply.Add((X, Y));
                                                }
                                            }
                                            if (agv["removes"] is not null)
                                            {
                                                var removes = agv["removes"] as JArray;
                                                foreach (var remove in removes)
                                                {
                                                    int X = remove["x"].ToObject<int>();
                                                    int Y = remove["y"].ToObject<int>();
                                                    // A remove for a cell that is not in the list is
                                                    // passed to SafeList.Remove like any other; this
                                                    // loop does not check for it.
                                                    ra.AreaLocksReply.Remove((X, Y));
                                                }
                                            }
                                            if (ra is not null)
                                            {
                                                // Position and heading are applied last, after every
                                                // optional field, route and area-lock change for
                                                // this AGV in the snapshot.
                                                ra.View.Move(keypoint, false, -1);
                                                ra.API.Angle = angle;
                                            }
                                        }
                                    }
                                    firstFlag = false;
                                }
                                #endregion

                                #region station refresh
                                if (info["Stations"]["List"] is not null)
                                {
                                    var Stations = info["Stations"]["List"] as JArray;
                                    foreach (var station in Stations)
                                    {
                                        // Stations are matched by id through GetStation, and ids
                                        // the project lacks are skipped. Each listed entry needs
                                        // both id and asT.
                                        string id = station["id"].ToString();
                                        var s = Global.Instance.GetStation(id) as Station;
                                        if (s is not null)
                                        {
                                            // Replay_AsTarget is written for every listed station
                                            // found in the project. The view is invalidated only
                                            // when the flag is true.
                                            var asT = station["asT"].ToObject<bool>();
                                            if (asT)
                                                s.View.SafeInvalidate();
                                            s.Replay_AsTarget = asT;
                                        }
                                    }
                                }
                                #endregion

                                #region console output
                                if (info["Consoles"] is not null)
                                {
                                    // Console lines are written only when an Outputter exists,
                                    // each prefixed with Tools.splitFlag.
                                    if (Global.Instance.Outputter is not null)
                                    {
                                        // When Consoles is present and an Outputter exists,
                                        // Consoles must hold a newLines array. Each item is
                                        // written as its JSON token text after the split prefix.
                                        JArray consoleStrs = info["Consoles"]["newLines"] as JArray;
                                        foreach (var cs in consoleStrs)
                                        {
                                            System.Console.WriteLine($"{Tools.splitFlag}{cs}");
                                        }
                                    }
                                }
                                #endregion

                                #region warning output
                                if (info["Warnings"] is not null)
                                {
                                    // newLines must be an array of warning objects. Each object
                                    // needs all eight keys read below, with type and taskId
                                    // numeric and time convertible to DateTime.
                                    JArray warningStrs = info["Warnings"]["newLines"] as JArray;
                                    foreach (var ws in warningStrs)
                                    {
                                        string Name = ws["name"].ToString();
                                        string Level = ws["level"].ToString();
                                        string Source= ws["source"].ToString();
                                        int Type = ws["type"].ToObject<int>();
                                        string Detail = ws["detail"].ToString();
                                        string TS= ws["ts"].ToString();
                                        int Task= ws["taskId"].ToObject<int>();
                                        DateTime Time = ws["time"].ToObject<DateTime>();
                                        // Only type, name, detail, ts and time are copied into the
                                        // DWarning. The type number is cast to WarningTypeEnum
                                        // with no range check.
                                        DWarning wi = new()
                                        {
                                            WarningType = (WarningTypeEnum)Type,
                                            Name = Name,
                                            Detail = Detail,
                                            TypeString = TS,
                                            OccurTime = Time,
                                        };
                                        // Each warning is added as a new entry and nothing here
                                        // merges or removes them. Applying the same snapshot twice
                                        // therefore duplicates its warnings, which is why seeking
                                        // clears the collection first.
                                        DWarningCollection.Instance.Add(wi);
                                    }
                                }
                                #endregion

                                #region tasks output
                                // Each of the three task lists is touched only when its key is
                                // present. A missing key leaves that list exactly as it was.
                                if (info["Globals"] is not null)
                                {
                                    if (info["Globals"]["SuspendTask"] is not null)
                                    {
                                        JArray gv = info["Globals"]["SuspendTask"] as JArray;
                                        // ids holds the snapshot's task IDs and oIds the IDs held
                                        // now. Both, and except, are made into lists, so the
                                        // removal loop below is not enumerating SuspendTask while
                                        // it removes from it.
                                        var ids = gv.Select(x => (int)x["id"].ToObject<int>()).ToList();
                                        var oIds = Global.Instance.SuspendTask.Select(x => x.ID).ToList();
                                        // Suspended tasks are reconciled against the snapshot in
                                        // two steps. First, held entries whose ID is missing from
                                        // the snapshot are removed. Then each snapshot entry is
                                        // updated in place if one with the same Name and ID
                                        // exists, or added if not. Example: held IDs 1, 2, 3 and
                                        // snapshot IDs 2, 4 end with 2 updated, 4 added, and 1 and
                                        // 3 removed.
                                        var except = oIds.Except(ids).ToList();
                                        if (except?.Count > 0)
                                        {
                                            foreach (var exceptId in except)
                                            {
                                                // Except yields each missing ID once, so only the
                                                // first entry with that ID is removed. If two held
                                                // entries share a missing ID, one of them survives
                                                // this pass.
                                                var te = Global.Instance.SuspendTask.Where(x => x.ID == exceptId).FirstOrDefault();
                                                if (te != null)
                                                    Global.Instance.SuspendTask.Remove(te);
                                            }
                                        }
                                        foreach (var kvp in gv)
                                        {
                                            // Every suspended-task entry needs all sixteen keys
                                            // read below. An absent key makes ToString or ToObject
                                            // throw, which ends the playback loop and closes the
                                            // window through the continuation.
                                            string WithAgv = kvp["an"].ToString();
                                            DateTime StartTime = kvp["st"].ToObject<DateTime>();
                                            DateTime FinishedTime = kvp["ft"].ToObject<DateTime>();
                                            bool Finished = kvp["fin"].ToObject<bool>();
                                            int ID = kvp["id"].ToObject<int>();
                                            string Name = kvp["name"].ToObject<string>();
                                            bool KillFlag = kvp["kf"].ToObject<bool>();
                                            string ShowName = kvp["sn"].ToObject<string>();
                                            // status and ctis are cast straight to TaskStatusEnum
                                            // with no range check.
                                            TaskStatusEnum Status = (TaskStatusEnum)kvp["status"].ToObject<int>();
                                            double Percent = kvp["percent"].ToObject<double>();
                                            string Tag = kvp["tag"].ToObject<string>();
                                            TaskStatusEnum CurrentTaskItemStatusIn = (TaskStatusEnum)kvp["ctis"].ToObject<int>();
                                            string CurrentTaskItemNameIn = kvp["ctin"].ToObject<string>();
                                            string StartPointInfo = kvp["spi"].ToObject<string>();
                                            string EndPointInfo = kvp["epi"].ToObject<string>();
                                            string CurrentEndPointInfo = kvp["cepi"].ToObject<string>();
                                            // The match needs both Name and ID, while the removal
                                            // step above matched on ID alone. A held entry with
                                            // the same ID but a different Name therefore survives
                                            // removal and gets a second entry added beside it.
                                            var oldSuspend = Global.Instance.SuspendTask.Where(x => x.Name == Name && x.ID == ID).FirstOrDefault();
                                            if (oldSuspend == null)
                                            {
                                                // WithAgv is resolved by name through API.GetAgv on
                                                // every snapshot, so the task holds the project's
                                                // AGV object rather than recorded AGV data.
                                                var tr = new TaskEntity()
                                                {
                                                    StartTime = StartTime,
                                                    FinishedTime = FinishedTime,
                                                    Finished = Finished,
                                                    ID = ID,
                                                    Name = Name,
                                                    KillFlag = KillFlag,
                                                    ShowName = ShowName,
                                                    Status = Status,
                                                    WithAgv = API.GetAgv(WithAgv),
                                                    Percent = Percent,
                                                    CurrentTaskItemStatusIn = CurrentTaskItemStatusIn,
                                                    CurrentTaskItemNameIn = CurrentTaskItemNameIn,
                                                    StartPointInfo = StartPointInfo,
                                                    EndPointInfo = EndPointInfo,
                                                    CurrentEndPointInfo = CurrentEndPointInfo,
                                                };
                                                // New entries are appended, so their order in
                                                // SuspendTask follows the order in which they first
                                                // appear across the recording.
                                                Global.Instance.SuspendTask.Add(tr);
                                            }
                                            else {
                                                var tr = oldSuspend;
                                                // The existing entity instance is kept and its
                                                // fields are overwritten from the snapshot, rather
                                                // than being replaced by a new object.
                                                tr.StartTime = StartTime;
                                                tr.FinishedTime = FinishedTime;
                                                tr.Finished = Finished;
                                                // ID and Name are written back with the values they
                                                // were matched on, so in practice they stay the
                                                // same.
                                                tr.ID = ID;
                                                tr.Name = Name;
                                                tr.KillFlag = KillFlag;
                                                tr.ShowName = ShowName;
                                                tr.Status = Status;
                                                tr.WithAgv = API.GetAgv(WithAgv);
                                                tr.Percent = Percent;
                                                tr.CurrentTaskItemStatusIn = CurrentTaskItemStatusIn;
                                                tr.CurrentTaskItemNameIn = CurrentTaskItemNameIn;
                                                tr.StartPointInfo = StartPointInfo;
                                                tr.EndPointInfo = EndPointInfo;
                                                tr.CurrentEndPointInfo = CurrentEndPointInfo;
                                            }
                                        }
                                    }
                                    if (info["Globals"]["RunningTask"] is not null)
                                    {
                                        JArray gv = info["Globals"]["RunningTask"] as JArray;
                                        // Running tasks are reconciled in the same two steps as
                                        // suspended tasks. A task that moves from one list to
                                        // another between snapshots is dropped from the old list
                                        // and added to the new one as a separate entity.
                                        var ids = gv.Select(x => (int)x["id"].ToObject<int>()).ToList();
                                        var oIds = Global.Instance.RunningTask.Select(x => x.ID).ToList();
                                        // Same reconciliation as the suspended list: drop IDs
                                        // missing from the snapshot, then update by Name and ID or
                                        // add.
                                        var except = oIds.Except(ids).ToList();
                                        if (except?.Count > 0)
                                        {
                                            foreach (var exceptId in except)
                                            {
                                                var te = Global.Instance.RunningTask.Where(x => x.ID == exceptId).FirstOrDefault();
                                                if (te != null)
                                                    Global.Instance.RunningTask.Remove(te);
                                            }
                                        }
                                        foreach (var kvp in gv)
                                        {
                                            string WithAgv = kvp["an"].ToString();
                                            DateTime StartTime = kvp["st"].ToObject<DateTime>();
                                            DateTime FinishedTime = kvp["ft"].ToObject<DateTime>();
                                            bool Finished = kvp["fin"].ToObject<bool>();
                                            int ID = kvp["id"].ToObject<int>();
                                            string Name = kvp["name"].ToObject<string>();
                                            bool KillFlag = kvp["kf"].ToObject<bool>();
                                            string ShowName = kvp["sn"].ToObject<string>();
                                            TaskStatusEnum Status = (TaskStatusEnum)kvp["status"].ToObject<int>();
                                            double Percent = kvp["percent"].ToObject<double>();
                                            string Tag = kvp["tag"].ToObject<string>();
                                            TaskStatusEnum CurrentTaskItemStatusIn = (TaskStatusEnum)kvp["ctis"].ToObject<int>();
                                            string CurrentTaskItemNameIn = kvp["ctin"].ToObject<string>();
                                            string StartPointInfo = kvp["spi"].ToObject<string>();
                                            string EndPointInfo = kvp["epi"].ToObject<string>();
                                            string CurrentEndPointInfo = kvp["cepi"].ToObject<string>();
                                            // Despite its name, oldSuspend here is the matching
                                            // entry in RunningTask, matched on both Name and ID.
                                            var oldSuspend = Global.Instance.RunningTask.Where(x => x.Name == Name && x.ID == ID).FirstOrDefault();
                                            if (oldSuspend == null)
                                            {
                                                var tr = new TaskEntity()
                                                {
                                                    StartTime = StartTime,
                                                    FinishedTime = FinishedTime,
                                                    Finished = Finished,
                                                    ID = ID,
                                                    Name = Name,
                                                    KillFlag = KillFlag,
                                                    ShowName = ShowName,
                                                    Status = Status,
                                                    WithAgv = API.GetAgv(WithAgv),
                                                    Percent = Percent,
                                                    CurrentTaskItemStatusIn = CurrentTaskItemStatusIn,
                                                    CurrentTaskItemNameIn = CurrentTaskItemNameIn,
                                                    StartPointInfo = StartPointInfo,
                                                    EndPointInfo = EndPointInfo,
                                                    CurrentEndPointInfo = CurrentEndPointInfo,
                                                };
                                                // Appended in first-appearance order, as in
                                                // SuspendTask.
                                                Global.Instance.RunningTask.Add(tr);
                                            }
                                            else
                                            {
                                                var tr = oldSuspend;
                                                tr.StartTime = StartTime;
                                                tr.FinishedTime = FinishedTime;
                                                tr.Finished = Finished;
                                                tr.ID = ID;
                                                tr.Name = Name;
                                                tr.KillFlag = KillFlag;
                                                tr.ShowName = ShowName;
                                                tr.Status = Status;
                                                tr.WithAgv = API.GetAgv(WithAgv);
                                                tr.Percent = Percent;
                                                tr.CurrentTaskItemStatusIn = CurrentTaskItemStatusIn;
                                                tr.CurrentTaskItemNameIn = CurrentTaskItemNameIn;
                                                tr.StartPointInfo = StartPointInfo;
                                                tr.EndPointInfo = EndPointInfo;
                                                tr.CurrentEndPointInfo = CurrentEndPointInfo;
                                            }
                                        }
                                    }
                                    if (info["Globals"]["FinishedTask"] is not null)
                                    {
                                        // This block never removes finished tasks. Entries absent
                                        // from the snapshot stay, and listed ones are updated by
                                        // Name and ID or added.
                                        JArray gv = info["Globals"]["FinishedTask"] as JArray;
                                        
                                        foreach (var kvp in gv)
                                        {
                                            string WithAgv = kvp["an"].ToString();
                                            DateTime StartTime = kvp["st"].ToObject<DateTime>();
                                            DateTime FinishedTime = kvp["ft"].ToObject<DateTime>();
                                            bool Finished = kvp["fin"].ToObject<bool>();
                                            int ID = kvp["id"].ToObject<int>();
                                            string Name = kvp["name"].ToObject<string>();
                                            bool KillFlag = kvp["kf"].ToObject<bool>();
                                            string ShowName = kvp["sn"].ToObject<string>();
                                            TaskStatusEnum Status = (TaskStatusEnum)kvp["status"].ToObject<int>();
                                            double Percent = kvp["percent"].ToObject<double>();
                                            string Tag = kvp["tag"].ToObject<string>();
                                            TaskStatusEnum CurrentTaskItemStatusIn = (TaskStatusEnum)kvp["ctis"].ToObject<int>();
                                            string CurrentTaskItemNameIn = kvp["ctin"].ToObject<string>();
                                            string StartPointInfo = kvp["spi"].ToObject<string>();
                                            string EndPointInfo = kvp["epi"].ToObject<string>();
                                            string CurrentEndPointInfo = kvp["cepi"].ToObject<string>();
                                            // oldSuspend holds the matching FinishedTask entry
                                            // here. Since nothing in this block removes entries, a
                                            // finished task seen once stays in the list for the
                                            // rest of playback.
                                            var oldSuspend = Global.Instance.FinishedTask.Where(x => x.Name == Name && x.ID == ID).FirstOrDefault();
                                            if (oldSuspend == null)
                                            {
                                                var tr = new TaskEntity()
                                                {
                                                    StartTime = StartTime,
                                                    FinishedTime = FinishedTime,
                                                    Finished = Finished,
                                                    ID = ID,
                                                    Name = Name,
                                                    KillFlag = KillFlag,
                                                    ShowName = ShowName,
                                                    Status = Status,
                                                    WithAgv = API.GetAgv(WithAgv),
                                                    Percent = Percent,
                                                    CurrentTaskItemStatusIn = CurrentTaskItemStatusIn,
                                                    CurrentTaskItemNameIn = CurrentTaskItemNameIn,
                                                    StartPointInfo = StartPointInfo,
                                                    EndPointInfo = EndPointInfo,
                                                    CurrentEndPointInfo = CurrentEndPointInfo,
                                                };
                                                // A finished task that reappears with the same ID
                                                // but a different Name is added as a second entry
                                                // beside the first.
                                                Global.Instance.FinishedTask.Add(tr);
                                            }
                                            else
                                            {
                                                var tr = oldSuspend;
                                                tr.StartTime = StartTime;
                                                tr.FinishedTime = FinishedTime;
                                                tr.Finished = Finished;
                                                tr.ID = ID;
                                                tr.Name = Name;
                                                tr.KillFlag = KillFlag;
                                                tr.ShowName = ShowName;
                                                tr.Status = Status;
                                                tr.WithAgv = API.GetAgv(WithAgv);
                                                tr.Percent = Percent;
                                                tr.CurrentTaskItemStatusIn = CurrentTaskItemStatusIn;
                                                tr.CurrentTaskItemNameIn = CurrentTaskItemNameIn;
                                                tr.StartPointInfo = StartPointInfo;
                                                tr.EndPointInfo = EndPointInfo;
                                                tr.CurrentEndPointInfo = CurrentEndPointInfo;
                                            }
                                        }
                                    }
                                }
                                #endregion
                                // The delay comes after a snapshot is applied and before the
                                // progress update. The bar and time label therefore catch up with
                                // a snapshot's state one interval after it appears.
                                await Task.Delay((int)interval.Value);
                                // BarTrans and the TextBlocks are WPF elements and must be changed
                                // on the UI thread. The loop itself runs on a thread-pool thread
                                // started by Task.Run.
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    double h = FirstTime.Subtract(currentTime).TotalSeconds;
                                    double k = FirstTime.Subtract(LastTime).TotalSeconds;
                                    // ActualWidth is read inside the UI callback, so a resized
                                    // window is reflected from the next snapshot on.
                                    var w = ProgressBar.ActualWidth;
                                    // Both h and k are negative while currentTime lies between
                                    // FirstTime and LastTime, so their ratio is the played
                                    // fraction. Example: FirstTime 10:00:00, LastTime 10:10:00 and
                                    // currentTime 10:05:00 give h = -300 and k = -600, a ratio of
                                    // 0.5, and on a 400-pixel track BarTrans.X = 200. When the
                                    // first and last recorded times are equal, k is zero and the
                                    // ratio is not a finite number.
                                    BarTrans.X = w * (h / k);
                                    // Shows the recorded time elapsed since the first snapshot,
                                    // not the wall-clock time spent playing.
                                    TBK_TimeCurrent.Text = $"{FirstTime.Subtract(currentTime).Duration():hh\\:mm\\:ss}";
                                });
                                // The check comes after the progress update, so a close or unload
                                // during the delay still posts one more update before the loop
                                // ends.
                                if (this.breakFlag)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Replay is raised before the task starts. It is lowered by the continuation
                    // or by Close_Click.
                    Global.Instance.Replay = true;
                    // Created just before Task.Run. From here on Apply_Click treats playback as
                    // set up and only toggles PlayFlag.
                    cancellationTokenSource = new CancellationTokenSource();
                    // The token only keeps the delegate from starting if cancellation comes first;
                    // once running, the loop stops through breakFlag. Task.Run unwraps the async
                    // delegate, so the continuation runs whether the loop ends or throws. It turns
                    // Replay off and closes the window. NotOnCanceled skips it when the task was
                    // cancelled before it started.
                    task = Task.Run(() => recordRun(), cancellationTokenSource.Token).ContinueWith((Task task) =>
                    {
                        // This runs on a pool thread, so Replay is cleared there, and only the
                        // Close call is sent to the UI thread.
                        Global.Instance.Replay = false;
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            // Running past the last snapshot closes the window one interval after
                            // that snapshot appears, once its delay and progress update are done.
                            this.Close();
                        });
                    }, TaskContinuationOptions.NotOnCanceled);
                }
            }
        }

        /// <summary>
        /// Close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Replay is cleared here directly. The loop itself ends at its next breakFlag check.
            Global.Instance.Replay = false;
            // The flag is set before Cancel and Close, so a loop that has already started sees it
            // at its next check. Cancel only matters for a task that has not started.
            breakFlag = true;
            cancellationTokenSource?.Cancel();
            Close();
        }

        /// <summary>
        /// Init Ctrl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // FilePath is used only for this label; the data that plays comes from Record.
            TBK_FilePath.Text = CoreHelper.Map("播放文件:") + " " + this.FilePath;
        }
        /// <summary>
        /// Stops the loop at its next breakFlag check. Cancelling the token only matters if the
        /// task has not started yet.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            breakFlag = true;
            cancellationTokenSource?.Cancel();
        }
        /// <summary>
        /// True only from a left press on the thumb until the next mouse-up, so MouseMove and
        /// MouseUp ignore pointer activity outside a drag.
        /// </summary>
        bool mouseDown = false;
        /// <summary>
        /// Starts a drag of the progress thumb. The seek itself happens only on release, in
        /// Bar_MouseUp.
        /// </summary>
        private void Bar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mouseDown = true;
            e.Handled = true;
            // Capturing the mouse makes MouseMove and MouseUp reach the thumb even when the
            // pointer leaves it during a drag. Handled keeps the press from routing on to the
            // track.
            Bar.CaptureMouse();
            // Dropping PlayFlag parks the playback loop in its pause wait for the whole drag, so
            // it does not advance while CurIdx is being changed.
            this.PlayFlag= false;
        }
        /// <summary>
        /// A route step restored from a snapshot. Init turns the recorded names into project
        /// objects and InfoString into InfoStringConv.
        /// </summary>
        public class RouteRecordInfo
        {
            public string In { get; set; }
            public string Out { get; set; }
            public double Ratio { get; set; }
            public double WorkAngle { get; set; }
            public double RotateAngle { get; set; }
            public double BranchAngle { get; set; }
            public ActionMode Action { get; set; }
            public bool NeedRotate { get; set; }
            public string PathName { get; set; }
            public double PathInAngle { get; set; }
            public double PathOutAngle { get; set; }
            public double TargetAgvAngle { get; set; }
            public double CurAgvAngle { get; set; }
            public double MergeIntoAngle { get; set; }
            public string InfoString { get; set; }
            /// <summary>
            /// Empty until Init fills it, with one (i1, i2) pair per item of InfoString, in array
            /// order.
            /// </summary>
            public List<(bool i1, string i2)> InfoStringConv { get; set; } = new List<(bool i1, string i2)>();
            /// <summary>
            /// Path, InStation and OutStation stay null until Init runs, and after it wherever a
            /// name has no match.
            /// </summary>
            public IPath Path { get; set; }
            public IStation InStation { get; set; }
            public IStation OutStation { get; set; }
            /// <summary>
            /// Resolves the recorded names against the project currently loaded in Global.Instance,
            /// so this must run after the project has been opened. A name with no match leaves
            /// Path, InStation or OutStation null, and on duplicate names the first match wins.
            /// </summary>
            public void Init()
            {
                Path = Global.Instance.Paths.Where(x => x.DefaultName == this.PathName).FirstOrDefault();
                // Stations are matched here on MarkPointValueMirror, not on the id the station
                // refresh uses, so In and Out must hold those values.
                InStation = Global.Instance.Stations.Where(x => x.MarkPointValueMirror == this.In).FirstOrDefault();
                OutStation = Global.Instance.Stations.Where(x => x.MarkPointValueMirror == this.Out).FirstOrDefault();
                // Cleared first so that a second Init call does not append the entries twice.
                this.InfoStringConv.Clear();
                // InfoString must be JSON array text whose items carry i1 as a bool and i2 as a
                // string. JArray.Parse throws for any other JSON shape.
                JArray jr = JArray.Parse(this.InfoString);
                foreach ( var i in jr)
                {
                    // Each item needs both i1 and i2; a missing key throws and stops the Init call
                    // that reached it.
                    var i1 = i["i1"].ToObject<bool>();
                    var i2 = i["i2"].ToObject<string>();
                    this.InfoStringConv.Add((i1,i2));
                }
            }
        }
        /// <summary>
        /// The current route restored from a snapshot: entry and exit names plus Ratio, resolved by
        /// Init the same way as RouteRecordInfo.
        /// </summary>
        public class CurRouteRecordInfo
        {
            public string In { get; set; }
            public string Out { get; set; }
            public double Ratio { get; set; }
            public IStation InStation { get; set; }
            public IStation OutStation { get; set; }
            /// <summary>
            /// Only the two station lookups run here. No path is resolved and no text is parsed,
            /// and an unmatched name leaves its station null.
            /// </summary>
            public void Init()
            {
                InStation = Global.Instance.Stations.Where(x => x.MarkPointValueMirror == this.In).FirstOrDefault();
                OutStation = Global.Instance.Stations.Where(x => x.MarkPointValueMirror == this.Out).FirstOrDefault();
            }
        }
        /// <summary>
        /// Moves the thumb with the pointer during a drag and leaves CurIdx alone. The playback
        /// position changes only on release.
        /// </summary>
        private void Bar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (mouseDown)
            {
                // The mouse is captured during a drag, so positions keep arriving when the pointer
                // is off the thumb, including negative X values left of the track.
                var p = e.GetPosition(ProgressBar);
                // The position is measured against the track, not the thumb. The thumb follows
                // only while 0 < per ≤ 1; at or left of the track start, or past its end, it stays
                // where it was.
                double per = p.X / ProgressBar.ActualWidth;
                if (per > 0 && per <= 1)
                {
                    // BarTrans.X holds a raw pixel offset along the track, the same unit the
                    // playback loop writes as w * (h / k).
                    BarTrans.X = p.X;
                }
            }
        }
        /// <summary>
        /// Ends a drag. A release inside the track seeks: it rebuilds state up to the snapshot
        /// nearest the released time and points CurIdx there. A release outside the track only ends
        /// the drag. In both cases playback is left paused.
        /// </summary>
        private void Bar_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (mouseDown)
            {
                var p = e.GetPosition(ProgressBar);
                // A zero-width track makes per infinite or not a number. Either value fails the
                // range check below, so no seek happens.
                double per = p.X / ProgressBar.ActualWidth;
                // Clearing comes before the replay below so the warning list starts empty. Without
                // it, every warning up to the seek point would be added a second time, because
                // warnings are only ever appended.
                if (per > 0 && per <= 1)
                {
                    Global.Instance.Delete();
                    DWarningCollection.Instance.Clear();
                    BarTrans.X = p.X;
                    // seekTime is the recorded time at the released fraction. Example: FirstTime
                    // 10:00:00 and LastTime 10:10:00 (600 s) with per 0.25 give seekSeconds = 150 and seekTime =
                    // 10:02:30.
                    double totalSeconds = (FirstTime - this.LastTime).Duration().TotalSeconds;
                    var seekSeconds = totalSeconds * per;
                    var seekTime = FirstTime.AddSeconds(seekSeconds);
                    // Starting at MaxValue lets the first snapshot become the initial candidate,
                    // since any real time difference is smaller.
                    double nearestDiff = double.MaxValue;
                    int j = -1;
                    // Picks the snapshot closest to seekTime by absolute time difference; the strict <
                    // keeps the earliest index on a tie. j stays -1 only when Infos is empty, and
                    // CurIdx is then left unchanged.
                    for (int i = 0; i < this.Infos.Count; i++)
                    {
                        var info = Infos[i];
                        DateTime listTime = info["time"].ToObject<DateTime>();
                        var diff = (seekTime - listTime).Duration().TotalSeconds;
                        if (diff < nearestDiff)
                        {
                            diff = (seekTime - listTime).Duration().TotalSeconds;
                            nearestDiff = diff;
                            j = i;
                        }
                    }
                    // The search compares times only, so it finds the nearest snapshot even if the
                    // recorded times are out of order. The replay below, though, walks the
                    // snapshots in index order.
                    if (j != -1)
                        this.CurIdx = j;
                    // A fresh firstFlag makes the first replayed snapshot with an AGV list reset
                    // each listed AGV's area locks, route list and current route. This drops
                    // whatever the playback loop had built up.
                    bool firstFlag = true;
                    // Seeking rebuilds state by replaying every snapshot from index 0 up to, but
                    // not including, CurIdx, with no delays. It cannot jump straight to the target
                    // because area locks, warnings and console lines are stored as per-snapshot
                    // changes (adds, removes, newLines). Those only add up to the right state when
                    // applied in order. With CurIdx at 0 nothing is replayed.
                    for (int i = 0; i < this.Infos.Count; i++)
                    {
                        var info = Infos[i];
                        // The break is at the top of the pass, so the target snapshot is not
                        // applied here. The parked loop applies it when playback resumes.
                        if(i == this.CurIdx)
                        {
                            break;
                        }
                        #region agvs refresh
                        // This is the same per-AGV handling as in the playback loop. Keep the two
                        // copies in step, or a seek will rebuild a different state than playing
                        // through would.
                        if (info["Agvs"]["List"] is not null)
                        {
                            var Agvs = info["Agvs"]["List"] as JArray;
                            foreach (var agv in Agvs)
                            {
                                string name = agv["name"].ToString();
                                Point keypoint = Viewer.View.CoreHelper.fromString<Point>(agv["keypoint"]);
                                double angle = agv["angle"].ToObject<double>();
                                string status = agv["status"].ToString();
                                var ra = API.GetAgv(name) as Agv;
                                if (ra is not null)
                                {
                                    // Each replayed snapshot requests a redraw, even though the
                                    // seek applies them back to back on the UI thread with no
                                    // delay between them.
                                    ra.View.SafeInvalidate();
                                    if (agv["Record_Angle"] is not null)
                                    {
                                        var Record_Angle = agv["Record_Angle"].ToObject<double>();
                                        ra.AngleRecv(Record_Angle);
                                    }
                                    if (agv["Record_BatteryCapacity"] is not null)
                                    {
                                        var Record_BatteryCapacity = agv["Record_BatteryCapacity"].ToObject<double>();
                                        ra.BatteryRecv(Record_BatteryCapacity);
                                    }
                                    if (agv["Record_BatteryVoltage"] is not null)
                                    {
                                        var Record_BatteryVoltage = agv["Record_BatteryVoltage"].ToObject<double>();
                                        ra.VoltageRecv(Record_BatteryVoltage);
                                    }
                                    if (agv["Record_Mark"] is not null)
                                    {
                                        var Record_Mark = agv["Record_Mark"].ToObject<string>();
                                        ra.MarkPointRecv(Record_Mark);
                                    }
                                    if (agv["Record_Speed"] is not null)
                                    {
                                        var Record_Speed = agv["Record_Speed"].ToObject<double>();
                                        ra.SpeedRecv(Record_Speed);
                                    }
                                    if (agv["Record_Location"] is not null)
                                    {
                                        Point Record_Location = Viewer.View.CoreHelper.fromString<Point>(agv["Record_Location"].ToObject<string>());
                                        ra.LocationRecv(Record_Location);
                                    }
                                    if (agv["Record_CommuQuality"] is not null)
                                    {
                                        var Record_CommuQuality = agv["Record_CommuQuality"].ToObject<double>();
                                        ra.API.CommuQualityRecv(Record_CommuQuality);
                                    }
                                    if (agv["Record_AgvStatus"] is not null)
                                    {
                                        var Record_AgvStatus = (Agv.StatusViewEnum)agv["Record_AgvStatus"].ToObject<int>();
                                        (ra.View as AgvView).SetRefreshView(Record_AgvStatus);
                                    }
                                    if (firstFlag)
                                    {
                                        ra.AreaLocksReply = new Global.SafeList<(int, int)>();
                                        ra.RouteRecordInfos = new List<RouteRecordInfo>();
                                        ra.CurRouteRecordInfo = null;
                                    }
                                    if (agv["routes"] is not null)
                                    {
                                        var Record_Routes = agv["routes"] as JArray;
                                        var Target = agv["src"].ToString();
                                        var LastTarget = agv["dest"].ToString();
                                        ra.RouteRecordInfos.Clear();
                                        foreach (var ri in Record_Routes)
                                        {
                                            string In = ri["In"].ToString();
                                            string Out = ri["Out"].ToString();
                                            double Ratio = ri["Ratio"].ToObject<double>();
                                            double WorkAngle = ri["WA"].ToObject<double>();
                                            double RotateAngle = ri["RA"].ToObject<double>();
                                            double BranchAngle = ri["BA"].ToObject<double>();
                                            ActionMode Action = (ActionMode)ri["Act"].ToObject<int>();
                                            bool NeedRotate = ri["NR"].ToObject<bool>();
                                            string PathName = ri["Name"].ToObject<string>();
                                            double PathInAngle = ri["PIA"].ToObject<double>();
                                            double PathOutAngle = ri["POA"].ToObject<double>();
                                            double TargetAgvAngle = ri["TA"].ToObject<double>();
                                            double CurAgvAngle = ri["CA"].ToObject<double>();
                                            double MergeIntoAngle = ri["MIA"].ToObject<double>();
                                            string InfoString = ri["InfoString"].ToString();
                                            RouteRecordInfo rri = new()
                                            {
                                                In = In,
                                                Out = Out,
                                                Ratio = Ratio,
                                                WorkAngle = WorkAngle,
                                                RotateAngle = RotateAngle,
                                                BranchAngle = BranchAngle,
                                                Action = Action,
                                                NeedRotate = NeedRotate,
                                                PathName = PathName,
                                                PathInAngle = PathInAngle,
                                                PathOutAngle = PathOutAngle,
                                                TargetAgvAngle = TargetAgvAngle,
                                                CurAgvAngle = CurAgvAngle,
                                                MergeIntoAngle = MergeIntoAngle,
                                                InfoString = InfoString,
                                            };
                                            rri.Init();
                                            ra.RouteRecordInfos.Add(rri);
                                        }
                                    }
                                    if (agv["curRoute"] is not null)
                                    {
                                        var curRoute = agv["curRoute"];
                                        string In = curRoute["In"].ToString();
                                        string Out = curRoute["Out"].ToString();
                                        double Ratio = curRoute["Ratio"].ToObject<double>();
                                        CurRouteRecordInfo rri = new()
                                        {
                                            In = In,
                                            Out = Out,
                                            Ratio = Ratio
                                        };
                                        rri.Init();
                                        ra.CurRouteRecordInfo = rri;
                                    }
                                    if (agv["adds"] is not null)
                                    {
                                        var adds = agv["adds"] as JArray;
                                        foreach (var add in adds)
                                        {
                                            int X = add["x"].ToObject<int>();
                                            int Y = add["y"].ToObject<int>();
                                            ra.AreaLocksReply.Add((X, Y));
                                        }
                                    }
                                    if (agv["removes"] is not null)
                                    {
                                        var removes = agv["removes"] as JArray;
                                        foreach (var remove in removes)
                                        {
                                            int X = remove["x"].ToObject<int>();
                                            int Y = remove["y"].ToObject<int>();
                                            ra.AreaLocksReply.Remove((X, Y));
                                        }
                                    }
                                    if (ra is not null)
                                    {
                                        ra.View.Move(keypoint, false, -1);
                                        ra.API.Angle = angle;
                                    }
                                }
                            }
                            // Cleared after the first replayed AGV list, so later replayed
                            // snapshots build on that reset state instead of resetting it again.
                            firstFlag = false;
                        }
                        #endregion

                        #region station refresh
                        if (info["Stations"]["List"] is not null)
                        {
                            var Stations = info["Stations"]["List"] as JArray;
                            foreach (var station in Stations)
                            {
                                string id = station["id"].ToString();
                                var sta = Global.Instance.GetStation(id) as Station;
                                if (sta is not null)
                                {
                                    var asT = station["asT"].ToObject<bool>();
                                    if (asT)
                                        sta.View.SafeInvalidate();
                                    sta.Replay_AsTarget = asT;
                                }
                            }
                        }
                        #endregion

                        #region console output
                        // Console lines from every replayed snapshot are written again on each
                        // seek. Of the per-snapshot outputs, only the warning collection is
                        // cleared before this replay.
                        if (info["Consoles"] is not null)
                        {
                            if (Global.Instance.Outputter is not null)
                            {
                                JArray consoleStrs = info["Consoles"]["newLines"] as JArray;
                                foreach (var cs in consoleStrs)
                                {
                                    System.Console.WriteLine($"{Tools.splitFlag}{cs}");
                                }
                            }
                        }
                        #endregion

                        #region warning output
                        if (info["Warnings"] is not null)
                        {
                            JArray warningStrs = info["Warnings"]["newLines"] as JArray;
                            foreach (var ws in warningStrs)
                            {
                                string Name = ws["name"].ToString();
                                string Level = ws["level"].ToString();
                                string Source = ws["source"].ToString();
                                int Type = ws["type"].ToObject<int>();
                                string Detail = ws["detail"].ToString();
                                string TS = ws["ts"].ToString();
                                int Task = ws["taskId"].ToObject<int>();
                                DateTime Time = ws["time"].ToObject<DateTime>();
                                DWarning wi = new()
                                {
                                    WarningType = (WarningTypeEnum)Type,
                                    Name = Name,
                                    Detail = Detail,
                                    TypeString = TS,
                                    OccurTime = Time,
                                };
                                // These adds land in the collection emptied at the start of the
                                // seek, so after the replay it holds exactly the warnings recorded
                                // before CurIdx.
                                DWarningCollection.Instance.Add(wi);
                            }
                        }
                        #endregion

                        #region tasks output
                        // This is the same task-list reconciliation as in the playback loop; keep
                        // both copies in step.
                        if (info["Globals"] is not null)
                        {
                            if (info["Globals"]["SuspendTask"] is not null)
                            {
                                JArray gv = info["Globals"]["SuspendTask"] as JArray;
                                var ids = gv.Select(x => (int)x["id"].ToObject<int>()).ToList();
                                var oIds = Global.Instance.SuspendTask.Select(x => x.ID).ToList();
                                // A backward seek removes tasks added by later snapshots, because
                                // each SuspendTask and RunningTask section drops IDs missing from
                                // that snapshot. Example: seeking back to before task 7 first
                                // appears drops 7 from these lists at the first replayed snapshot
                                // that lists them.
                                var except = oIds.Except(ids).ToList();
                                if (except?.Count > 0)
                                {
                                    foreach (var exceptId in except)
                                    {
                                        var te = Global.Instance.SuspendTask.Where(x => x.ID == exceptId).FirstOrDefault();
                                        if (te != null)
                                            Global.Instance.SuspendTask.Remove(te);
                                    }
                                }
                                foreach (var kvp in gv)
                                {
                                    string WithAgv = kvp["an"].ToString();
                                    DateTime StartTime = kvp["st"].ToObject<DateTime>();
                                    DateTime FinishedTime = kvp["ft"].ToObject<DateTime>();
                                    bool Finished = kvp["fin"].ToObject<bool>();
                                    int ID = kvp["id"].ToObject<int>();
                                    string Name = kvp["name"].ToObject<string>();
                                    bool KillFlag = kvp["kf"].ToObject<bool>();
                                    string ShowName = kvp["sn"].ToObject<string>();
                                    TaskStatusEnum Status = (TaskStatusEnum)kvp["status"].ToObject<int>();
                                    double Percent = kvp["percent"].ToObject<double>();
                                    string Tag = kvp["tag"].ToObject<string>();
                                    TaskStatusEnum CurrentTaskItemStatusIn = (TaskStatusEnum)kvp["ctis"].ToObject<int>();
                                    string CurrentTaskItemNameIn = kvp["ctin"].ToObject<string>();
                                    string StartPointInfo = kvp["spi"].ToObject<string>();
                                    string EndPointInfo = kvp["epi"].ToObject<string>();
                                    string CurrentEndPointInfo = kvp["cepi"].ToObject<string>();
                                    var oldSuspend = Global.Instance.SuspendTask.Where(x => x.Name == Name && x.ID == ID).FirstOrDefault();
                                    if (oldSuspend == null)
                                    {
                                        var tr = new TaskEntity()
                                        {
                                            StartTime = StartTime,
                                            FinishedTime = FinishedTime,
                                            Finished = Finished,
                                            ID = ID,
                                            Name = Name,
                                            KillFlag = KillFlag,
                                            ShowName = ShowName,
                                            Status = Status,
                                            WithAgv = API.GetAgv(WithAgv),
                                            Percent = Percent,
                                            CurrentTaskItemStatusIn = CurrentTaskItemStatusIn,
                                            CurrentTaskItemNameIn = CurrentTaskItemNameIn,
                                            StartPointInfo = StartPointInfo,
                                            EndPointInfo = EndPointInfo,
                                            CurrentEndPointInfo = CurrentEndPointInfo,
                                        };
                                        Global.Instance.SuspendTask.Add(tr);
                                    }
                                    else
                                    {
                                        var tr = oldSuspend;
                                        tr.StartTime = StartTime;
                                        tr.FinishedTime = FinishedTime;
                                        tr.Finished = Finished;
                                        tr.ID = ID;
                                        tr.Name = Name;
                                        tr.KillFlag = KillFlag;
                                        tr.ShowName = ShowName;
                                        tr.Status = Status;
                                        tr.WithAgv = API.GetAgv(WithAgv);
                                        tr.Percent = Percent;
                                        tr.CurrentTaskItemStatusIn = CurrentTaskItemStatusIn;
                                        tr.CurrentTaskItemNameIn = CurrentTaskItemNameIn;
                                        tr.StartPointInfo = StartPointInfo;
                                        tr.EndPointInfo = EndPointInfo;
                                        tr.CurrentEndPointInfo = CurrentEndPointInfo;
                                    }
                                }
                            }
                            if (info["Globals"]["RunningTask"] is not null)
                            {
                                JArray gv = info["Globals"]["RunningTask"] as JArray;
                                var ids = gv.Select(x => (int)x["id"].ToObject<int>()).ToList();
                                var oIds = Global.Instance.RunningTask.Select(x => x.ID).ToList();
                                var except = oIds.Except(ids).ToList();
                                if (except?.Count > 0)
                                {
                                    foreach (var exceptId in except)
                                    {
                                        var te = Global.Instance.RunningTask.Where(x => x.ID == exceptId).FirstOrDefault();
                                        if (te != null)
                                            Global.Instance.RunningTask.Remove(te);
                                    }
                                }
                                foreach (var kvp in gv)
                                {
                                    string WithAgv = kvp["an"].ToString();
                                    DateTime StartTime = kvp["st"].ToObject<DateTime>();
                                    DateTime FinishedTime = kvp["ft"].ToObject<DateTime>();
                                    bool Finished = kvp["fin"].ToObject<bool>();
                                    int ID = kvp["id"].ToObject<int>();
                                    string Name = kvp["name"].ToObject<string>();
                                    bool KillFlag = kvp["kf"].ToObject<bool>();
                                    string ShowName = kvp["sn"].ToObject<string>();
                                    TaskStatusEnum Status = (TaskStatusEnum)kvp["status"].ToObject<int>();
                                    double Percent = kvp["percent"].ToObject<double>();
                                    string Tag = kvp["tag"].ToObject<string>();
                                    TaskStatusEnum CurrentTaskItemStatusIn = (TaskStatusEnum)kvp["ctis"].ToObject<int>();
                                    string CurrentTaskItemNameIn = kvp["ctin"].ToObject<string>();
                                    string StartPointInfo = kvp["spi"].ToObject<string>();
                                    string EndPointInfo = kvp["epi"].ToObject<string>();
                                    string CurrentEndPointInfo = kvp["cepi"].ToObject<string>();
                                    // oldSuspend again refers to a RunningTask entry, matched on
                                    // Name and ID.
                                    var oldSuspend = Global.Instance.RunningTask.Where(x => x.Name == Name && x.ID == ID).FirstOrDefault();
                                    if (oldSuspend == null)
                                    {
                                        var tr = new TaskEntity()
                                        {
                                            StartTime = StartTime,
                                            FinishedTime = FinishedTime,
                                            Finished = Finished,
                                            ID = ID,
                                            Name = Name,
                                            KillFlag = KillFlag,
                                            ShowName = ShowName,
                                            Status = Status,
                                            WithAgv = API.GetAgv(WithAgv),
                                            Percent = Percent,
                                            CurrentTaskItemStatusIn = CurrentTaskItemStatusIn,
                                            CurrentTaskItemNameIn = CurrentTaskItemNameIn,
                                            StartPointInfo = StartPointInfo,
                                            EndPointInfo = EndPointInfo,
                                            CurrentEndPointInfo = CurrentEndPointInfo,
                                        };
                                        Global.Instance.RunningTask.Add(tr);
                                    }
                                    else
                                    {
                                        var tr = oldSuspend;
                                        tr.StartTime = StartTime;
                                        tr.FinishedTime = FinishedTime;
                                        tr.Finished = Finished;
                                        tr.ID = ID;
                                        tr.Name = Name;
                                        tr.KillFlag = KillFlag;
                                        tr.ShowName = ShowName;
                                        tr.Status = Status;
                                        tr.WithAgv = API.GetAgv(WithAgv);
                                        tr.Percent = Percent;
                                        tr.CurrentTaskItemStatusIn = CurrentTaskItemStatusIn;
                                        tr.CurrentTaskItemNameIn = CurrentTaskItemNameIn;
                                        tr.StartPointInfo = StartPointInfo;
                                        tr.EndPointInfo = EndPointInfo;
                                        tr.CurrentEndPointInfo = CurrentEndPointInfo;
                                    }
                                }
                            }
                            if (info["Globals"]["FinishedTask"] is not null)
                            {
                                // This replay never removes finished tasks, so after a backward
                                // seek it does not take out entries added by later snapshots.
                                JArray gv = info["Globals"]["FinishedTask"] as JArray;

                                foreach (var kvp in gv)
                                {
                                    string WithAgv = kvp["an"].ToString();
                                    DateTime StartTime = kvp["st"].ToObject<DateTime>();
                                    DateTime FinishedTime = kvp["ft"].ToObject<DateTime>();
                                    bool Finished = kvp["fin"].ToObject<bool>();
                                    int ID = kvp["id"].ToObject<int>();
                                    string Name = kvp["name"].ToObject<string>();
                                    bool KillFlag = kvp["kf"].ToObject<bool>();
                                    string ShowName = kvp["sn"].ToObject<string>();
                                    TaskStatusEnum Status = (TaskStatusEnum)kvp["status"].ToObject<int>();
                                    double Percent = kvp["percent"].ToObject<double>();
                                    string Tag = kvp["tag"].ToObject<string>();
                                    TaskStatusEnum CurrentTaskItemStatusIn = (TaskStatusEnum)kvp["ctis"].ToObject<int>();
                                    string CurrentTaskItemNameIn = kvp["ctin"].ToObject<string>();
                                    string StartPointInfo = kvp["spi"].ToObject<string>();
                                    string EndPointInfo = kvp["epi"].ToObject<string>();
                                    string CurrentEndPointInfo = kvp["cepi"].ToObject<string>();
                                    var oldSuspend = Global.Instance.FinishedTask.Where(x => x.Name == Name && x.ID == ID).FirstOrDefault();
                                    if (oldSuspend == null)
                                    {
                                        var tr = new TaskEntity()
                                        {
                                            StartTime = StartTime,
                                            FinishedTime = FinishedTime,
                                            Finished = Finished,
                                            ID = ID,
                                            Name = Name,
                                            KillFlag = KillFlag,
                                            ShowName = ShowName,
                                            Status = Status,
                                            WithAgv = API.GetAgv(WithAgv),
                                            Percent = Percent,
                                            CurrentTaskItemStatusIn = CurrentTaskItemStatusIn,
                                            CurrentTaskItemNameIn = CurrentTaskItemNameIn,
                                            StartPointInfo = StartPointInfo,
                                            EndPointInfo = EndPointInfo,
                                            CurrentEndPointInfo = CurrentEndPointInfo,
                                        };
                                        Global.Instance.FinishedTask.Add(tr);
                                    }
                                    else
                                    {
                                        var tr = oldSuspend;
                                        tr.StartTime = StartTime;
                                        tr.FinishedTime = FinishedTime;
                                        tr.Finished = Finished;
                                        tr.ID = ID;
                                        tr.Name = Name;
                                        tr.KillFlag = KillFlag;
                                        tr.ShowName = ShowName;
                                        tr.Status = Status;
                                        tr.WithAgv = API.GetAgv(WithAgv);
                                        tr.Percent = Percent;
                                        tr.CurrentTaskItemStatusIn = CurrentTaskItemStatusIn;
                                        tr.CurrentTaskItemNameIn = CurrentTaskItemNameIn;
                                        tr.StartPointInfo = StartPointInfo;
                                        tr.EndPointInfo = EndPointInfo;
                                        tr.CurrentEndPointInfo = CurrentEndPointInfo;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
            // This runs on every mouse-up, inside or outside the track and even with no drag in
            // progress, so the capture taken at the press is always released.
            mouseDown = false;
            Bar.ReleaseMouseCapture();
            // After a seek, playback stays paused with the button showing the play label. The next
            // press resumes the parked loop from the chosen snapshot.
            Btn_Play.Content = CoreHelper.Map("播放");
            this.PlayFlag = false;
        }
    }
}
