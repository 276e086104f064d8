/*
 * Records the running scene to a timestamped JSON file. Building an instance creates the file,
 * writes a header object with its closing brace cut off, and starts a background loop. Each pass
 * of that loop appends one snapshot object to an "infos" array. Snapshots carry data only while
 * StartFlag is set, which Start and Pause toggle; otherwise empty objects are written. Stop ends
 * the loop, and once the loop task finishes it appends the brackets that close the array and the
 * header.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.ElevatorDir;
using BradeZo.Modules.Warning;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Modules.Recorder
{
    public class RecordInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = "未命名";

        /// <summary>
        /// 保存路径
        /// </summary>
        public string SavePath { get; set; }

        /// <summary>
        /// 录制时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 录制间隔（毫秒）
        /// </summary>
        public double Interval { get; set; } = 16.666666666666668;

        /// <summary>
        /// 录制条数
        /// </summary>
        /// <remarks>
        /// 文件结构
        /// </remarks>
        public List<IRecordItem> TotalItems { get; set; } =  new List<IRecordItem>();

        /// <summary>
        /// 中断标志
        /// </summary>
        private bool breakFlag = false;

        /// <summary>
        /// 启动标志
        /// </summary>
        public bool StartFlag { get; set; }

        /// <summary>
        /// 异步任务
        /// </summary>
        private Task task = null;

        /// <summary>
        /// 停止录制
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;


        /// <summary>
        /// Recording begins as soon as an instance is built. The header is written synchronously
        /// because RecordPolling reaches no await, and the loop then runs on the thread pool
        /// without being awaited.
        /// </summary>
        public RecordInfo()
        {
            // 记录位置
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\Records")) Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\Records");
            // The file name has one-second resolution. If a file with that name already exists, it
            // is kept and appended to rather than replaced.
            SavePath = Associate.GetApplicationDirectory() + "\\Records\\" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".record";

            // 新录制记录
            if (!File.Exists(SavePath)) File.Create(SavePath).Close();

            // 开始录制
            RecordPolling();
        }

        public JObject Serialize()
        {
            return new JObject();
        }

        internal async Task RecordPolling()
        {
            // 停止录制
            cancellationTokenSource = new CancellationTokenSource();

            // 获取全局信息
            var agvs = Global.Instance.Agvs.ToList();
            // The lists are copied once here, so later additions to or removals from the global
            // collections are not reflected in this recording.
            var doors = Global.Instance.Doors.ToList();
            var stations = Global.Instance.Stations.ToList();
            var elevators = Global.Instance.Elevators.ToList();
            // Each vehicle and station starts this record from nothing written.
            agvs.ForEach(x => x.StartRecord());
            stations.ForEach(x => x.StartRecord());

            // 首行信息
            JObject jobjMain = new JObject();
            JObject jobjInfo = new JObject();
            jobjInfo.Add(new JProperty("projName", DataModel.model.ProjectName));
            jobjInfo.Add(new JProperty("path", Global.Instance.CurrentProjectPath));
            // The header stores the exact double, while the loop delays by its truncated integer
            // value.
            jobjInfo.Add(new JProperty("interval", Interval));
            var jobj = Global.Canvas.SaveProcess();
            jobjInfo.Add(new JProperty("proj", jobj));

            // 保存首行信息
            var strTmp = jobjInfo.ToString();
            // Indented output ends with a line break and the top-level closing brace; nested
            // braces are indented, so only that final one matches. This relies on "\r\n" line
            // breaks. Example: "{\r\n  \"interval\": 16.6\r\n}" becomes "{\r\n  \"interval\":
            // 16.6," and then gains the "infos" key, leaving the object open.
            strTmp = strTmp.Replace("\r\n}", "") + ",";
            strTmp += "\r\n  \"infos\":";
            File.AppendAllText(SavePath, strTmp);

            // 开始录制
            task = Task.Run(async () =>
            {
                File.AppendAllText(SavePath, "[");
                // Each pass writes one object and a comma, waits, then checks breakFlag, so one
                // more object can be written after Stop. With the default interval the wait is
                // (int)16.67 = 16 ms, plus the time spent collecting data.
                while (true)
                {
                    // A fresh object is made for each pass. While StartFlag is false nothing is
                    // added and "{}," is written, so there is still one entry per pass when
                    // paused.
                    jobjMain = new JObject();

                    // 是否开始
                    if (StartFlag)
                    {
                        // The time uses the current culture's default date format, so its text
                        // differs between regional settings.
                        jobjMain.Add(new JProperty("time", DateTime.Now.ToString()));
                        JObject jobjTmp;
                        // AGV
                        jobjTmp = new JObject();
                        JArray jarrTmp = new JArray();
                        foreach (var agv in agvs)
                        {
                            JObject infos = agv.GetInfos();
                            // An entity that returns null is left out of this pass, so each List
                            // holds only entities that supplied data.
                            if (infos != null) jarrTmp.Add(infos);
                        }
                        jobjTmp.Add(new JProperty("List", jarrTmp));
                        jobjMain.Add(new JProperty("Agvs", jobjTmp));

                        // Station
                        jobjTmp = new JObject();
                        jarrTmp = new JArray();
                        foreach (var station in stations)
                        {
                            JObject infos = station.GetInfos();
                            if (infos != null) jarrTmp.Add(infos);
                        }
                        jobjTmp.Add(new JProperty("List", jarrTmp));
                        jobjMain.Add(new JProperty("Stations", jobjTmp));

                        // Doors
                        jobjTmp = new JObject();
                        jarrTmp = new JArray();
                        foreach (var door in doors)
                        {
                            JObject infos = door.GetInfos();
                            if (infos != null) jarrTmp.Add(infos);
                        }
                        jobjTmp.Add(new JProperty("List", jarrTmp));
                        jobjMain.Add(new JProperty("Doors", jobjTmp));

                        // Elevators
                        jobjTmp = new JObject();
                        jarrTmp = new JArray();
                        foreach (var elevator in elevators)
                        {
                            JObject infos = elevator.GetInfos();
                            if (infos != null) jarrTmp.Add(infos);
                        }
                        jobjTmp.Add(new JProperty("List", jarrTmp));
                        jobjMain.Add(new JProperty("Elevators", jobjTmp));

                        // Consoles
                        if(Global.Instance.Outputter?.Record_NewLines?.Count > 0)
                        {
                            jobjTmp = new JObject();
                            // The console and warning sections appear only in passes where their
                            // Record_NewLines has entries. If Outputter or that list is null, the
                            // comparison is false and the section is skipped.
                            JObject infos = Global.Instance.Outputter.GetInfos();
                            jobjMain.Add(new JProperty("Consoles", infos));
                        }

                        // Warnings
                        if (DWarningCollection.Instance.Record_NewLines?.Count > 0)
                        {
                            jobjTmp = new JObject();
                            JObject infos = DWarningCollection.Instance.GetInfos();
                            jobjMain.Add(new JProperty("Warnings", infos));
                        }

                        // Globals
                        jobjTmp = new JObject();
                        JObject infosTmp = Global.Instance.GetInfos();
                        jobjMain.Add(new JProperty("Globals", infosTmp));

                    }

                    // 写入
                    File.AppendAllText(SavePath, jobjMain.ToString() + ",");
                    // 等待
                    await Task.Delay((int)Interval);

                    // 停止循环
                    if (breakFlag) { break; }
                }
            }, cancellationTokenSource.Token)
           .ContinueWith(task =>
           {
               /*
                * 录制循环结束
                */
           }, TaskContinuationOptions.NotOnCanceled);
        }

        public void Deserialize()
        {

        }

        public void Start()
        {
            // The loop reads this flag at the start of each pass, so capture begins on the next
            // pass.
            StartFlag = true;
            StartTime = DateTime.Now;
        }

        public void Pause()
        {
            // While paused, the loop keeps running and writing empty entries; only Stop ends it.
            StartFlag = false;
        }

        public void Recording()
        {

        }

        public void Stop()
        {
            EndTime = DateTime.Now;
            // Only the first call schedules the closing brackets, so they are written once however
            // often Stop is called.
            if (!breakFlag)
            {
                breakFlag = true;
                // Closes the "infos" array opened in the loop and the header object left open
                // after trimming its closing brace, once the loop has made its last write.
                task?.ContinueWith(t =>
                {
                    // By now the loop has ended. The token only governed whether Task.Run would
                    // start the loop, so cancelling it interrupts no write.
                    cancellationTokenSource?.Cancel();
                    File.AppendAllText(SavePath, "]\r\n}\r\n");
                });
            }
        }
    }
}
