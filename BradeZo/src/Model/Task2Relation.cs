/*
 * Ties one AGV to its queued and finished Task2 lists and drives them from a background loop,
 * started in the constructor, that ticks about once a second. Each tick polls the running task.
 * When no task is running, an idle counter sends the AGV back to the pickup station of the last
 * finished delivery as a push move. FinishedTask moves a task from the queue to the finished lists
 * and unlinks it so its successor becomes the new chain head; Dispose stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;

namespace BradeZo.Model
{
    public class Task2Relation : IDisposable
    {
        #region Task2 device link
        public IAgv Agv { get; set; }
        public Task2 RunningTask { get; set; }
        public RouteHelper.SmartArray<Task2> Task2s { get; set; } = new RouteHelper.SmartArray<Task2>();
        public RouteHelper.SmartArray<Task2> FinishedTask2s { get; set; } = new RouteHelper.SmartArray<Task2>();

        #endregion
        #region Runtime method

        internal bool Break { get; set; } = false;
        internal CancellationTokenSource Cts { get; set; }
        /// <summary>
        /// timeCnt counts idle ticks and is tested before it is incremented, so the first push move
        /// fires on the sixth idle second and then every fifth second after that. A tick with both
        /// a running task and queued tasks resets the count. Agv must be set before the idle branch
        /// runs. An exception in a tick is traced, and the loop continues.
        /// </summary>
        public Task2Relation()
        {
            // 监控任务状态
            int timeCnt = 0;
            Cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                    if (Task2s?.Count > 0 && RunningTask != null)
                    {
                        timeCnt = 0;
                        if (RunningTask.Agv != null)
                            RunningTask.Polling();
                    }
                    if (RunningTask == null)
                    {
                        if (timeCnt >= 5)
                        {
                            var taskLast = FinishedTask2s?.Where(x => x.Type == "出库" || x.Type == "紧急出库")?.LastOrDefault();
                            if(taskLast != null)
                            {
                                var freeSta = taskLast.FromSta;
                                // The push move is issued only when the AGV has no tasks. It is
                                // labelled "推挤任务", which Task2.Polling ignores when deciding
                                // whether the AGV is free for the drop-off leg.
                                if (Agv.Tasks.Count == 0)
                                    Agv.GoTo(freeSta.MarkPointValueMirror, null, null, "推挤任务");
                            }
                            timeCnt = 0;
                        }
                        timeCnt++;
                    }
                    }
                    catch (Exception ex)
                    {
                        PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                    }
                    // Break is checked after each tick, so Dispose takes effect within about a
                    // second; the delay is not tied to Cts.
                    if (Break)
                    {
                        break;
                    }
                    await Task.Delay(1000);
                }
            }, Cts.Token).ContinueWith((task) =>
            {

            }, TaskContinuationOptions.NotOnCanceled);
        }

        public void Dispose()
        {
            Break = true;
            Cts?.Cancel();
        }

        public void Measure()
        {
        }
        #endregion
        #region Unallocation
        public static void UnallocationAll()
        {
        }
        #endregion
        /// <summary>
        /// Clears the successor's Prev so GetHead on the successor returns the successor itself;
        /// task.Next is left in place. The list additions are guarded, so finishing a task twice
        /// adds no duplicates. The station view reset (FromSta for deliveries, ToSta for storage
        /// types) happens only the first time. Finished and FinishedTime are written on every call.
        /// </summary>
        public void FinishedTask(Task2 task)
        {
            Task2 next = task.Next;
            if (next != null)
                next.Prev = null;
            Task2s.Remove(task);
            if (!FinishedTask2s.Contains(task))
                FinishedTask2s.Add(task);
            Task2Infos.Instance.AllTasks.Remove(task);
            if (!Task2Infos.Instance.AllFinishedTasks.Contains(task))
            {
                if(task.Type == "出库" || task.Type == "紧急出库")
                {
                    ((task.FromSta.View as Viewer.View.Controls.StationView)).Task2Type = Viewer.View.Controls.StationView.Task2TypeEnum.None;
                }
                else if(task.Type == "入库" || task.Type == "紧急回流")
                {
                    ((task.ToSta.View as Viewer.View.Controls.StationView)).Task2Type = Viewer.View.Controls.StationView.Task2TypeEnum.None;
                }
                Task2Infos.Instance.AllFinishedTasks.Add(task);
            }
            task.Finished = true;
            task.FinishedTime = DateTime.Now;
        }
        public void RemoveTask(Task2 task)
        {
        }

        #region Queue pocked
        public static int MaxTaskLimit { get; set; } = 16;
        #endregion
    }
}
