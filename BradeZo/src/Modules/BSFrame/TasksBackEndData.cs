/*
 * A single shared instance runs a background loop that, every two seconds, copies all running
 * tasks and up to 128 finished ones from Global.Instance and orders them by start time. It turns
 * them into one JSON string with a "sum" count and a "tasks" array. TakeAll returns the latest
 * string under the same lock the loop writes with. Dispose sets BreakFlag and cancels the token,
 * so the loop ends at its next check and TakeAll returns an empty string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static BradeZo.Model.TaskInfo.TaskEntity;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Modules.BSFrame
{
	public class TasksBackEndData : IDisposable
	{
		private static TasksBackEndData instance = new TasksBackEndData();
		public static TasksBackEndData Instance
		{
			get
			{
				return instance;
			}
		}
		public CancellationTokenSource TokenSource { get; set; }

		public void Dispose()
		{
			BreakFlag = true;
			TokenSource?.Cancel();
		}

		public string TakeAll()
		{
			if (BreakFlag)
				return "";
			lock (_lock)
			{
				return CacheData;
			}
		}

		public bool BreakFlag { get; set; } = false;
		private readonly object _lock = new object();
		public int GlobalIdx { get; set; } = 0;
		public string CacheData { get; set; } = "";
		/// <summary>
		/// Gives each task a numeric id that stays the same across snapshots. Entries are never
		/// removed, so the map grows with every distinct task seen.
		/// </summary>
		Dictionary<TaskEntity, int> TaskIDMapping = new Dictionary<TaskEntity, int>();
		public TasksBackEndData()
		{
			TokenSource = new CancellationTokenSource();
			Task.Run(async () =>
			{
				while (true)
				{
					if (BreakFlag)
					{
						break;
					}
					JObject resultObj = new JObject();
					JArray jarr = new JArray();
					List<TaskEntity> tasks = new List<TaskEntity>(BradeZo.Model.Global.Instance.RunningTask.ToList());
					tasks.AddRange(BradeZo.Model.Global.Instance.FinishedTask.Take(128));
					tasks = tasks.OrderBy(x => x.StartTime).ToList();
					foreach (TaskEntity task in tasks)
					{
						JObject jobj = new JObject();
						int id = -1;
						// A task seen for the first time takes GlobalIdx, and the counter then
						// moves on. For example, with GlobalIdx at 5, a new task gets id 5 and the
						// next new one gets 6.
						if (TaskIDMapping.TryGetValue(task, out int idTest))
							id = idTest;
						else
						{
							id = GlobalIdx;
							GlobalIdx++;
							TaskIDMapping[task] = id;
						}
						jobj.Add(new JProperty("id", id));
						jobj.Add(new JProperty("name", task.Name));
						jobj.Add(new JProperty("agv", task.AgvName));
						jobj.Add(new JProperty("fin", task.Finished));
						jobj.Add(new JProperty("taskId", task.ID));
						jobj.Add(new JProperty("percent", Math.Round(task.Percent, 2)));
						// A null tag is written as an empty string rather than JSON null.
						jobj.Add(new JProperty("tag", task.Tag == null ? "" : task.Tag?.ToString()));
						jobj.Add(new JProperty("ctis", task.CurrentTaskItemStatus));
						jobj.Add(new JProperty("ctin", task.CurrentTaskItemName));
						jobj.Add(new JProperty("spi", task.StartPointInfo));
						jobj.Add(new JProperty("epi", task.EndPointInfo));
						jobj.Add(new JProperty("starttime", task.StartTime.ToString("yyyy-MM-dd HH:mm:ss")));
						jobj.Add(new JProperty("finishedtime", task.FinishedTime.ToString("yyyy-MM-dd HH:mm:ss")));
						jobj.Add(new JProperty("status", task.Status));
						jarr.Add(jobj);
					}
					resultObj.Add(new JProperty("sum", tasks.Count));
					resultObj.Add(new JProperty("tasks", jarr));
					lock (_lock)
						CacheData = resultObj.ToString();
					// Sets the refresh period, so readers may get data up to about two seconds
					// old.
					await Task.Delay(2000);
				}
			}, TokenSource.Token).ContinueWith(task =>
			{
			}, TaskContinuationOptions.NotOnCanceled);
		}
	}
}
