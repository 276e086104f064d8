/*
 * Extends the AGV's nested API object with navigation requests, action and callback plumbing, and
 * receivers for values pushed in from the vehicle. Every GoTo variant first returns early when the
 * AGV already stands on the requested mark, may replace the parent's must-cross station list, then
 * hands off to the parent's GoTo and turns exceptions into a failed TaskResult. Each receiver
 * bumps a per-name docking counter and trigger flag when an entry exists, logs into
 * APICallRecordCollections, updates parent state and, when global recording is on, a Record_
 * field. Callback registration keeps DoActionCallbackRecord in step with the parent's
 * DoActionCallback event so handlers can be removed by script name.
 */
using Newtonsoft.Json;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using static BradeZo.Items.Agv;
using static BradeZo.Model.API;
using TaskEntity = BradeZo.Model.TaskInfo.TaskEntity;
using BradeZo.Modules.Information;

namespace BradeZo.Items
{
    public partial class Agv //API
    {
        public partial class AgvAPI
        {
            /// <summary>
            /// Reports where the AGV is: a mark point's mirror value wins over a path name, and
            /// "Unknown" is returned only when neither is set.
            /// </summary>
            public string On
            {
                get
                {
                    if (Parent.Location.OnMarkPoint != null) return Parent.Location.OnMarkPoint?.MarkPointValueMirror;
                    else if (Parent.Location.OnPath != null) return Parent.Location.OnPath?.Name;
                    else return "Unknown";
                }
            }

            /// <summary>
            /// True only when the station for the mark exists, both the AGV's current mark point
            /// and the station's mark point are known, and map analysis knows a distance between
            /// their indices.
            /// </summary>
            public bool CanRoute(string mark)
            {
                IStation station = BradeZo.Model.API.GetStation(mark);
                if (station == null) return false;
                if (Parent?.Location?.OnMarkPoint == null || station?.MarkPoint == null) return false;
                var dis = MapAnalysisInfo.Instance.GetKnownDistance(Parent.Location.OnMarkPoint.GetCurrentIndex(), station.MarkPoint?.GetCurrentIndex());//堆垛机的通讯点下标
                // double.MaxValue is the distance lookup's value for "no known route", so it is
                // reported as unroutable.
                if (dis == double.MaxValue)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Plain overload: when already on the target it returns a failed result with the "AGV
            /// is at the target point" message and, unlike the overloads below, invokes no
            /// callback. Named arguments route the call to the five-parameter overload at the end
            /// of the GoTo group, and any exception becomes a "task execution failed" result.
            /// </summary>
            public TaskResult GoTo(string StationMark, Action<RTInfos> addInfos = null)
            {
                TaskResult reValue;
                // When both StationMark and the current mark are null (AGV on no mark point), the
                // string comparison is true and the early return is taken.
                if (StationMark == Parent?.Location?.OnMarkPoint?.MarkPointValueMirror)
                {
                    reValue = new TaskResult("AGV位于目标点上", false);
                    return reValue;
                }
                try
                {
                    reValue = GoTo(StationMark, finishedCallback: null, errorCallback: null, taskInfo: null, addInfos: addInfos);
                    return reValue;
                }
                catch
                {
                    reValue = new TaskResult("任务执行失败", false);
                    return reValue;
                }
            }

            /// <summary>
            /// When already on the target, finishedCallback receives Success even though the
            /// returned result is false. A null or empty list leaves the existing MustCrossStations
            /// untouched, and errorCallback runs only when an exception is caught.
            /// </summary>
            public TaskResult GoTo(string StationMark, List<string> mostGo, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null, Action errorCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
            {
                TaskResult reValue;
                if (StationMark == Parent?.Location?.OnMarkPoint?.MarkPointValueMirror)
                {
                    finishedCallback?.Invoke(TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Success);
                    reValue = new TaskResult("AGV位于目标点上", false);
                    return reValue;
                }
                try
                {
                    if (mostGo != null && mostGo?.Count > 0)
                    {
                        // Clearing before AddRange replaces the previous must-cross list rather
                        // than appending to it.
                        Parent.MustCrossStations.Clear();
                        Parent.MustCrossStations.AddRange(mostGo);
                    }
                    reValue = GoTo(StationMark, finishedCallback, errorCallback, taskInfo, addInfos);

                }
                catch
                {
                    errorCallback?.Invoke();
                    reValue = new TaskResult("任务执行失败", false);
                }
                return reValue;
            }

            /// <summary>
            /// Rule-based variant spelled Goto; same steps as the GoTo rule overload that follows,
            /// passing the rule on to the parent.
            /// </summary>
            public TaskResult Goto(string StationMark, GoToRule rule, List<string> mostGo = null, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null, Action errorCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
            {
                TaskResult reValue;
                if (StationMark == Parent?.Location?.OnMarkPoint?.MarkPointValueMirror)
                {
                    finishedCallback?.Invoke(TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Success);
                    reValue = new TaskResult("AGV位于目标点上", false);
                    return reValue;
                }
                try
                {
                    if (mostGo != null && mostGo?.Count > 0)
                    {
                        Parent.MustCrossStations.Clear();
                        Parent.MustCrossStations.AddRange(mostGo);
                    }
                    // The rule picks between HighestEfficiency and ShortestDistance in the
                    // parent's route choice.
                    reValue = Parent.GoTo(StationMark, rule, finishedCallback, errorCallback, taskInfo, addInfos);

                }
                catch
                {
                    errorCallback?.Invoke();
                    reValue = new TaskResult("任务执行失败", false);
                }
                return reValue;
            }

            /// <summary>
            /// Rule-based entry point: already-on-target gives Success to finishedCallback and a
            /// false result, a non-empty list replaces must-cross stations, and exceptions call
            /// errorCallback.
            /// </summary>
            public TaskResult GoTo(string StationMark, GoToRule rule, List<string> mostGo = null, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null, Action errorCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
            {
                TaskResult reValue;
                if (StationMark == Parent?.Location?.OnMarkPoint?.MarkPointValueMirror)
                {
                    finishedCallback?.Invoke(TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Success);
                    reValue = new TaskResult("AGV位于目标点上", false);
                    return reValue;
                }
                try
                {
                    if (mostGo != null && mostGo?.Count > 0)
                    {
                        Parent.MustCrossStations.Clear();
                        Parent.MustCrossStations.AddRange(mostGo);
                    }
                    reValue = Parent.GoTo(StationMark, rule, finishedCallback, errorCallback, taskInfo, addInfos);

                }
                catch
                {
                    errorCallback?.Invoke();
                    reValue = new TaskResult("任务执行失败", false);
                }
                return reValue;
            }

            /// <summary>
            /// Array form of the must-cross overload; behaves like the List version and then
            /// delegates to the five-parameter GoTo.
            /// </summary>
            public TaskResult GoTo(string StationMark, string[] mostGo, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null, Action errorCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
            {
                TaskResult reValue;
                if (StationMark == Parent?.Location?.OnMarkPoint?.MarkPointValueMirror)
                {
                    finishedCallback?.Invoke(TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Success);
                    reValue = new TaskResult("AGV位于目标点上", false);
                    return reValue;
                }
                try
                {
                    if (mostGo != null && mostGo != null && mostGo.Length > 0)
                    {
                        Parent.MustCrossStations.Clear();
                        Parent.MustCrossStations.AddRange(mostGo);
                    }
                    reValue = GoTo(StationMark, finishedCallback, errorCallback, taskInfo, addInfos);

                }
                catch
                {
                    errorCallback?.Invoke();
                    reValue = new TaskResult("任务执行失败", false);
                }
                return reValue;
            }

            /// <summary>
            /// Has no try/catch, so parent exceptions reach the caller unless one of the wrapping
            /// overloads catches them; returns null when Parent is null.
            /// </summary>
            public TaskResult GoTo(string StationMark, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null, Action errorCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
                => Parent?.GoTo(StationMark, finishedCallback, errorCallback, taskInfo, addInfos);

            public void DoAction(string action, IRunTimeInfoCollection runtimes = null)
            {
                Parent.DoAction(action, runtimes);
            }

            public void DoActionRecv(string action) => Parent.DoActionRecv(action);


            /// <summary>
            /// Removes every recorded callback whose key equals, starts with or ends with
            /// scriptName, e.g. key "Main.Load" matches "Load" by suffix. ToList snapshots the
            /// matches so removing from the record inside the loop is allowed.
            /// </summary>
            internal void EventClearScript(string scriptName)
            {
                var be_del = DoActionCallbackRecord.Where(x => x.Item1 == scriptName || x.Item1.EndsWith(scriptName) || x.Item1.StartsWith(scriptName)).ToList();
                foreach (var x in be_del)
                {
                    Parent.DoActionCallback -= x.Item2;
                    DoActionCallbackRecord.Remove(x);
                }
            }

            /// <summary>
            /// Unsubscribes each recorded handler from the parent event before clearing the record,
            /// so no subscription is left without a record entry.
            /// </summary>
            internal void EventClearScriptAll()
            {
                foreach (var x in DoActionCallbackRecord)
                {
                    Parent.DoActionCallback -= x.Item2;
                }
                DoActionCallbackRecord.Clear();
            }

            /// <summary>
            /// Keys the handler by callback.Target.ToString(), so the callback needs a non-null
            /// Target. Any earlier entry whose key matches by equality, prefix or suffix is
            /// unsubscribed first, so re-registering from the same target replaces the handler
            /// instead of stacking a second one.
            /// </summary>
            public void DoActionCallback(Action<string> callback)
            {
                var be_del = DoActionCallbackRecord.Where(x => x.Item1 == callback.Target.ToString() || x.Item1.EndsWith(callback.Target.ToString()) || x.Item1.StartsWith(callback.Target.ToString())).ToList();
                foreach (var x in be_del)
                {
                    Parent.DoActionCallback -= x.Item2;
                    DoActionCallbackRecord.Remove(x);
                }
                DoActionCallbackRecord.Add((callback.Target.ToString(), callback));
                Parent.DoActionCallback += callback;
            }

            /// <summary>
            /// Logs the warning, adds it to the AGV's carousel for autoDisposeTime, and, if
            /// requested, raises a system warning titled with the device name plus "device alarm".
            /// </summary>
            public void WarningRecv(string msg, InfoWarningLevel level = InfoWarningLevel.Info, bool autoDisplayInSystemWarning = true, int autoDisposeTime = 2)
            {
                // A null indexer result means no docking entry is tracked for this receiver;
                // logging and the rest still run.
                if (Parent.DockingInfoEntity[nameof(WarningRecv)] != null)
                {
                    Parent.DockingInfoEntity[nameof(WarningRecv)].Count++;
                    Parent.DockingInfoEntity[nameof(WarningRecv)].Trigger = true;
                }

                APICallRecordCollections.AddAPICallRecord(nameof(WarningRecv), "接收到告警信息", $"Msg:{msg}, Level:{level.ToString()}");
                Parent.AgvInfo.InfoWarningCarousel.Add(msg, level, autoDisposeTime, true);
                if (autoDisplayInSystemWarning)
                {
                    // Each of Info, Warning and Error maps to the matching WarnningType; any other
                    // level shows nothing in the system warnings.
                    if (level == InfoWarningLevel.Info)
                        BradeZo.PublicAPI.Tools.Warnning(msg, BradeZo.PublicAPI.Tools.WarnningType.Info, Parent.Name + "设备告警", "");
                    if (level == InfoWarningLevel.Warning)
                        BradeZo.PublicAPI.Tools.Warnning(msg, BradeZo.PublicAPI.Tools.WarnningType.Warnning, Parent.Name + "设备告警", "");
                    if (level == InfoWarningLevel.Error)
                        BradeZo.PublicAPI.Tools.Warnning(msg, BradeZo.PublicAPI.Tools.WarnningType.Error, Parent.Name + "设备告警", "");
                }
            }

            /// <summary>
            /// Stores the received angle on the parent AGV unchanged, with no range check.
            /// </summary>
            public void PalletRotateRecv(double angle)
            {
                if (Parent.DockingInfoEntity[nameof(PalletRotateRecv)] != null)
                {
                    Parent.DockingInfoEntity[nameof(PalletRotateRecv)].Count++;
                    Parent.DockingInfoEntity[nameof(PalletRotateRecv)].Trigger = true;
                }

                APICallRecordCollections.AddAPICallRecord(nameof(PalletRotateRecv), "接收到托盘旋转", angle.ToString());
                (Parent as BradeZo.Items.Agv).CargoPalletAngle = angle;
            }

            /// <summary>
            /// The logged value is the raw quality because logging happens before clamping.
            /// </summary>
            public void CommuQualityRecv(double quality)
            {
                if (Parent.DockingInfoEntity[nameof(CommuQualityRecv)] != null)
                {
                    Parent.DockingInfoEntity[nameof(CommuQualityRecv)].Count++;
                    Parent.DockingInfoEntity[nameof(CommuQualityRecv)].Trigger = true;
                }

                APICallRecordCollections.AddAPICallRecord(nameof(CommuQualityRecv), "接收到通讯质量", quality.ToString());
                // Clamps into 0..1, e.g. 1.3 becomes 1 and -0.2 becomes 0, before the value
                // reaches AgvInfo and the record field.
                if (quality < 0) quality = 0;
                if (quality > 1) quality = 1;
                Parent.AgvInfo.CommuQuality = quality;
                if (Model.Global.Instance.Record) (Parent as Agv).Record_CommuQuality = quality;
            }

            /// <summary>
            /// Forwarded as is; no record field is written for distance.
            /// </summary>
            public void DriveDistanceRecv(double distance) => Parent.DriveDistanceRecv(distance);

            /// <summary>
            /// Shares Record_Mark with MarkPointRecv, so whichever receiver ran last sets the
            /// recorded mark.
            /// </summary>
            public void NewMarkPointRecv(string mark) {
                Parent.NewMarkPointRecv(mark);
                if (Model.Global.Instance.Record) (Parent as Agv).Record_Mark = mark;
            }

            /// <summary>
            /// Parent handles the battery value first; the recorded capacity is the raw input.
            /// </summary>
            public void BatteryRecv(double battery) {
                Parent.BatteryRecv(battery);
                if (Model.Global.Instance.Record) (Parent as Agv).Record_BatteryCapacity = battery;
            }

            /// <summary>
            /// Recorded voltage is the input value, not anything the parent derives from it.
            /// </summary>
            public void VoltageRecv(double voltage) {
                Parent.VoltageRecv(voltage);
                if (Model.Global.Instance.Record) (Parent as Agv).Record_BatteryVoltage = voltage;
            }

            /// <summary>
            /// Same record field as NewMarkPointRecv, but the parent is informed through
            /// MarkPointRecv.
            /// </summary>
            public void MarkPointRecv(string mark) {
                Parent.MarkPointRecv(mark); 
                if (Model.Global.Instance.Record) (Parent as Agv).Record_Mark = mark;
            }

            /// <summary>
            /// Recorded speed is written only while global recording is on.
            /// </summary>
            public void SpeedRecv(double speed) { 
                Parent.SpeedRecv(speed); 
                if (Model.Global.Instance.Record) (Parent as Agv).Record_Speed = speed;
            }

            public enum GoToRule
            {
                HighestEfficiency,
                ShortestDistance
            }

            public enum PalletDirectionEnum
            {
                HorizontalAlignment,
                VerticalAlignment
            }

            /// <summary>
            /// OccurTimeString and ParasString are filled in by AddAPICallRecord, not derived from
            /// OccurTime and Paras on their own.
            /// </summary>
            public class APICallRecord
            {
                public string APIName { get; set; }
                public string FunctionName { get; set; }
                public string OccurTimeString { get; set; }
                public List<string> Paras { get; set; } = new List<string>();
                public string ParasString { get; set; }
                public DateTime OccurTime { get; set; }
            }

            /// <summary>
            /// Newest-first log guarded by _lock: each add inserts at index 0 and, when the count
            /// exceeds MaxRecordCount, drops the last (oldest) entry. With 512 stored, an insert
            /// makes 513 and one removal brings it back to 512; only one entry is dropped per add.
            /// </summary>
            public class APICallRecordCollection
            {
                object _lock = new object();
                public List<APICallRecord> APICallRecords { get; set; } = new List<APICallRecord>();
                public void AddAPICallRecord(string functionName, string apiName, params object[] paras)
                {
                    lock (_lock)
                    {
                        // Parameter order is function name first, description second; receivers
                        // pass nameof(...) and a text label. Each param is stringified, so a null
                        // element throws here.
                        APICallRecord record = new APICallRecord() { FunctionName = functionName, APIName = apiName, Paras = paras.Select(x => x.ToString()).ToList(), OccurTime = DateTime.Now };
                        // Millisecond timestamp, with the milliseconds after a hyphen.
                        record.OccurTimeString = record.OccurTime.ToString("yyyy-MM-dd HH:mm:ss-fff");
                        record.ParasString = string.Join(",", record.Paras);
                        APICallRecords.Insert(0, record);
                        if (APICallRecords?.Count > MaxRecordCount)
                        {
                            APICallRecords.RemoveAt(APICallRecords.Count - 1);
                        }
                    }
                }

                public int MaxRecordCount { get; set; } = 512;
            }
        }

        /// <summary>
        /// Data holder pairing a start station, end station and path, plus a parallel
        /// Private-suffixed set of the same three members.
        /// </summary>
        public class ConvPath
        {
            public ConvPath() 
            {
               
            }

            public IStation InStation { get; set; }//出发站基
            public IStation OutStation { get; set; }//终点站基
            public Viewer.View.IPath Path { get; set; }


            public IStation InStationPrivate { get; set; }//出发站基
            public IStation OutStationPrivate { get; set; }//终点站基
            public Viewer.View.IPath PathPrivate { get; set; }
        }
    }
}
