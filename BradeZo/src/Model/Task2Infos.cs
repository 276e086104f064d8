/*
 * Gathers task and vehicle statistics for display. A shared Task2Infos, created by its static
 * field initializer, runs a background loop every two seconds over task lists that other code
 * fills. Each pass keeps one DevInfo per AGV in step with API.Agvs, expires station occupancy
 * records older than five seconds, and tags station views as delivery or storage. It then
 * recomputes period, efficiency and rate figures from the tasks finished within an hour of now and
 * counts merged storage/delivery pairs per vehicle. Setters raise PropertyChanged so bindings
 * refresh, and Dispose stops the loop.
 */
using BradeZo.Items;
using BradeZo.Model.Interface;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace BradeZo.Model
{
    /// <summary>
    /// Per-AGV entries that the background loop adds and removes to match API.Agvs.
    /// </summary>
    public class Task2DevInfos
    {
        public SmartArray<DevInfo> Infos { get; set; } = new SmartArray<DevInfo>();
    }

    public class Task2Infos : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// 工位占用质点信息类
        /// </summary>
        public class StationOccupy
        {
            /// <summary>
            /// 占用时间
            /// </summary>
            public DateTime OccupyTime { get; set; }
            /// <summary>
            /// 占用工位的车
            /// </summary>
            public IAgv OccupyAgv { get; set; }
            /// <summary>
            /// 被占用站点
            /// </summary>
            public IStation Station { get; set; }

            /// <summary>
            /// Set by the sweep once the record is more than five seconds old; the same pass then
            /// removes it.
            /// </summary>
            public bool NeedRemove { get; set; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        
        /// <summary>
        /// Text forms of the period figures. These getters have no field of their own, so each
        /// numeric setter below also raises the change for its matching Str property.
        /// </summary>
        public string AveragePeriodStr => Viewer.View.SCanvas.GetDateFromSeconds(AveragePeriod);
        public string MinPeriodStr => Viewer.View.SCanvas.GetDateFromSeconds(MinPeriod);
        public string MaxPeriodStr => Viewer.View.SCanvas.GetDateFromSeconds(MaxPeriod);

        public string AverageWorkingPeriodStr => Viewer.View.SCanvas.GetDateFromSeconds(AverageWorkingPeriod);
        public string MinWorkingPeriodStr => Viewer.View.SCanvas.GetDateFromSeconds(MinWorkingPeriod);
        public string MaxWorkingPeriodStr => Viewer.View.SCanvas.GetDateFromSeconds(MaxWorkingPeriod);

        private double averagePeriod = 0;
        /// <summary>
        /// Mean, minimum and maximum CostSeconds of the recently finished tasks. They are written
        /// only when at least one such task exists and otherwise keep their last values.
        /// </summary>
        public double AveragePeriod
        {
            get => averagePeriod;
            set
            {
                averagePeriod = value;
                OnPropertyChanged();
                OnPropertyChanged("AveragePeriodStr");
            }
        }
        private double minPeriod = 0;
        public double MinPeriod
        {
            get => minPeriod;
            set
            {
                minPeriod = value;
                OnPropertyChanged();
                OnPropertyChanged("MinPeriodStr");
            }
        }
        private double maxPeriod = 0;
        public double MaxPeriod
        {
            get => maxPeriod;
            set
            {
                maxPeriod = value;
                OnPropertyChanged();
                OnPropertyChanged("MaxPeriodStr");
            }
        }


        private double averageWorkingPeriod = 0;
        /// <summary>
        /// The same three figures computed over ActionCostSeconds.
        /// </summary>
        public double AverageWorkingPeriod
        {
            get => averageWorkingPeriod;
            set
            {
                averageWorkingPeriod = value;
                OnPropertyChanged();
                OnPropertyChanged("AverageWorkingPeriodStr");
            }
        }
        private double minWorkingPeriod = 0;
        public double MinWorkingPeriod
        {
            get => minWorkingPeriod;
            set
            {
                minWorkingPeriod = value;
                OnPropertyChanged();
                OnPropertyChanged("MinWorkingPeriodStr");
            }
        }
        private double maxWorkingPeriod = 0;
        public double MaxWorkingPeriod
        {
            get => maxWorkingPeriod;
            set
            {
                maxWorkingPeriod = value;
                OnPropertyChanged();
                OnPropertyChanged("MaxWorkingPeriodStr");
            }
        }



        private double totalTaskSum = 0;
        public double TotalTaskSum
        {
            get => totalTaskSum;
            set
            {
                totalTaskSum = value;
                OnPropertyChanged();
            }
        }
        private double deliverySum = 0;
        public double DeliverySum
        {
            get => deliverySum;
            set
            {
                deliverySum = value;
                OnPropertyChanged();
            }
        }
        private double storageSum = 0;
        public double StorageSum
        {
            get => storageSum;
            set
            {
                storageSum = value;
                OnPropertyChanged();
            }
        }
        private double immDeliverySum = 0;
        public double ImmDeliverySum
        {
            get => immDeliverySum;
            set
            {
                immDeliverySum = value;
                OnPropertyChanged();
            }
        }
        private double transferSum = 0;
        public double TransferSum
        {
            get => transferSum;
            set
            {
                transferSum = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Finished delivery tasks per hour, covering types "出库" and "紧急出库".
        /// </summary>
        private double deliveryEfficiency = 0;
        public double DeliveryEfficiency
        {
            get => deliveryEfficiency;
            set
            {
                deliveryEfficiency = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Finished storage tasks per hour, counting only "入库" and not "紧急回流".
        /// </summary>
        private double storageEfficiency = 0;
        public double StorageEfficiency
        {
            get => storageEfficiency;
            set
            {
                storageEfficiency = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Average percentage of each task's action-to-finish span spent before it reached its
        /// source station.
        /// </summary>
        private double aERR = 0;
        public double AERR
        {
            get => aERR;
            set
            {
                aERR = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The matching share from reaching the source station to finishing, as a percentage.
        /// </summary>
        private double efficiency = 0;
        public double Efficiency
        {
            get => efficiency;
            set
            {
                efficiency = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Share of total CostSeconds spent in action; TrafficControlRate below is the share spent
        /// waiting.
        /// </summary>
        private double workingRate = 0;
        public double WorkingRate
        {
            get => workingRate;
            set
            {
                workingRate = value;
                OnPropertyChanged();
            }
        }

        private double trafficControlRate = 0;
        public double TrafficControlRate
        {
            get => trafficControlRate;
            set
            {
                trafficControlRate = value;
                OnPropertyChanged();
            }
        }

        private double mergeTaskRate = 0;
        public double MergeTaskRate
        {
            get => mergeTaskRate;
            set
            {
                mergeTaskRate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Records appended by StationOccupyFunc and purged by the loop after about five seconds.
        /// </summary>
        public SmartArray<StationOccupy> StationOccupys { get; set; } = new SmartArray<StationOccupy>();
        public SmartArray<IStation> AsStorageSta { get; set; } = new SmartArray<IStation>();

        public readonly object _lockStationOccupys = new object();

        public Task2DevInfos DevInfos { get; set; } = new Task2DevInfos();

        /// <summary>
        /// Both lists are filled elsewhere. The loop reads AllTasks for station tagging and
        /// MergeTaskRate, and AllFinishedTasks for the hourly figures.
        /// </summary>
        public SmartArray<Task2> AllTasks { get; set; } = new SmartArray<Task2>();
        public SmartArray<Task2> AllFinishedTasks { get; set; } = new SmartArray<Task2>();
        public SmartArray<Task2Relation> TaskRelation { get; set; } = new SmartArray<Task2Relation>();
        public SmartArray<IStation> DeliveryStas { get; set; } = new SmartArray<IStation>();
        public SmartArray<IStation> StorageStas { get; set; } = new SmartArray<IStation>();
        public bool DeliveryStasAutoMatch { get; set; } = true;
        public bool StorageStasAutoMatch { get; set; } = true;
        public int DeliveryMaxCache { get; set; } = 6;
        public int StorageMaxCache { get; set; } = 6;

        /// <summary>
        /// 获取站点工位占用情况
        /// </summary>
        /// <param name="sta"></param>
        /// <returns></returns>
        public List<IAgv> GetOccupy(IStation sta)
        {
            // Returns the AGV of each live record for the station in insertion order, with repeats
            // possible because records are not deduplicated; the list is empty when there are
            // none.
            var ret = StationOccupys.Where(x => x?.Station == sta)?.Select(x => x?.OccupyAgv).ToList();
            return ret;
        }
        /// <summary>
        /// 站点工位被占用通知
        /// </summary>
        /// <param name="sta"></param>
        /// <param name="agv"></param>
        public void StationOccupyFunc(IStation sta, IAgv agv)
        {
            // Every call appends a new record stamped now. The loop expires it about five seconds
            // later, so a station shows as occupied only while notices keep arriving.
            var info = new StationOccupy()
            {
                Station = sta,
                OccupyAgv = agv,
                OccupyTime = DateTime.Now
            };
            StationOccupys.Add(info);
        }

        /// <summary>
        /// Most metrics from DeliveryEfficiency onward are written through this shared instance
        /// rather than through this.
        /// </summary>
        public static Task2Infos Instance => instance;

        internal bool Break { get; set; } = false;
        internal CancellationTokenSource Cts { get; set; }

        /// <summary>
        /// The static instance field creates one object, so polling starts when the type is first
        /// used.
        /// </summary>
        public Task2Infos()
        {
            Cts = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                // Marks when polling began; it is the reference for the elapsed-hours switch
                // below.
                StartTime = DateTime.Now;
                while (true)
                {
                    // Any exception ends the current pass silently, and the loop tries again after
                    // the delay.
                    try
                    {
                        // Except compares as sets, so each AGV new to API.Agvs gets one DevInfo,
                        // and each DevInfo whose AGV has left is removed.
                        var agvAdd = API.Agvs.Except(DevInfos.Infos.Select(x => x.Agv))?.ToList();
                        var agvRemove = DevInfos.Infos.Select(x => x.Agv).Except(API.Agvs)?.ToList();
                        foreach (var item in agvAdd)
                        {
                            DevInfos.Infos.Add(new DevInfo() { Agv = item });
                        }
                        foreach (var item in agvRemove)
                        {
                            var exist = DevInfos.Infos.Where(x => x.Agv == item).FirstOrDefault();
                            DevInfos.Infos.Remove(exist);
                        }
                        // 工位占用超过5秒,释放资源
                        StationOccupys.Foreach(occupy => { if (occupy.OccupyTime.Subtract(DateTime.Now).Duration().TotalSeconds > 5) occupy.NeedRemove = true; });
                        // Removal runs over a copied list after flagging, so StationOccupys is not
                        // changed inside its own Foreach.
                        var removes = StationOccupys.Where(x => x.NeedRemove)?.ToList();
                        foreach (var remove in removes)
                        {
                            StationOccupys.Remove(remove);
                        }
                        var unFinishedTasksInHour = AllTasks.Where(x => x.Time.Subtract(DateTime.Now).Duration().TotalHours <= 1)?.ToList();
                        var tasksInHour = AllFinishedTasks.Where(x => x.Time.Subtract(DateTime.Now).Duration().TotalHours <= 1)?.ToList();
                        // Delivery types mark the source station's view, while storage and
                        // emergency-return types mark the destination's view.
                        AllTasks.Foreach(WorkingTask =>
                        {
                            if (WorkingTask.Type == "出库" || WorkingTask.Type == "紧急出库")
                            {
                                (WorkingTask.FromSta.View as Viewer.View.Controls.StationView).Task2Type = Viewer.View.Controls.StationView.Task2TypeEnum.Delivery;
                            }
                            else if (WorkingTask.Type == "入库" || WorkingTask.Type == "紧急回流")
                            {
                                (WorkingTask.ToSta.View as Viewer.View.Controls.StationView).Task2Type = Viewer.View.Controls.StationView.Task2TypeEnum.Storage;
                            }
                        });
                        // "Within an hour" is an absolute time difference, so times up to an hour
                        // ahead of now also count.
                        if (tasksInHour?.Count > 0)
                        {
                            AveragePeriod = tasksInHour.Average(x => x.CostSeconds);
                            MinPeriod = tasksInHour.Min(x => x.CostSeconds);
                            MaxPeriod = tasksInHour.Max(x => x.CostSeconds);

                            AverageWorkingPeriod = tasksInHour.Average(x => x.ActionCostSeconds);
                            MinWorkingPeriod = tasksInHour.Min(x => x.ActionCostSeconds);
                            MaxWorkingPeriod = tasksInHour.Max(x => x.ActionCostSeconds);

                            #region 指标统计
                            // During the first hour after StartTime the rate is the count from the
                            // last hour. After that it is the total since start divided by elapsed
                            // hours, so 90 deliveries over 3 hours gives 30.
                            var hours = StartTime.Subtract(DateTime.Now).Duration().TotalHours;
                            if (hours < 1)
                            {
                                Instance.DeliveryEfficiency = tasksInHour.Where(x => x.Type == "出库" || x.Type == "紧急出库").Count();
                                Instance.StorageEfficiency = tasksInHour.Where(x => x.Type == "入库").Count();
                            }
                            else
                            {
                                Instance.DeliveryEfficiency = AllFinishedTasks.Where(x => x.Type == "出库" || x.Type == "紧急出库").Count() / hours;
                                Instance.StorageEfficiency = AllFinishedTasks.Where(x => x.Type == "入库").Count() / hours;
                            }
                            // Per task: (ArrivalFromTime − ActionTime) / (FinishedTime −
                            // ActionTime), averaged and scaled to percent. A task acting at 0 s,
                            // arriving at 30 s and finishing at 120 s adds 25 here and 75 to
                            // Efficiency. When FinishedTime equals ActionTime the division by zero
                            // seconds gives NaN or infinity, which carries into the mean.
                            Instance.AERR = tasksInHour.Sum(x => x.ArrivalFromTime.Subtract(x.ActionTime).Duration().TotalSeconds / x.FinishedTime.Subtract(x.ActionTime).Duration().TotalSeconds) / tasksInHour.Count * 100;

                            Instance.Efficiency = tasksInHour.Sum(x => x.FinishedTime.Subtract(x.ArrivalFromTime).Duration().TotalSeconds / x.FinishedTime.Subtract(x.ActionTime).Duration().TotalSeconds) / tasksInHour.Count * 100;

                            // These are ratios of sums, so longer tasks weigh more. Tasks with
                            // 60/100 and 20/100 action/cost seconds give 80*100/200 = 40.
                            Instance.WorkingRate = tasksInHour.Sum(x => x.ActionCostSeconds) * 100 / tasksInHour.Sum(x => x.CostSeconds);
                            Instance.TrafficControlRate = tasksInHour.Sum(x => x.WaittingSeconds) * 100 / tasksInHour.Sum(x => x.CostSeconds);
                            #endregion
                        }

                        // Uses the same first-hour switch as the delivery rate and rounds to two
                        // decimals after the first hour. Sum is the task count of the AGV's first
                        // relation and is left unchanged when it has none.
                        Instance.DevInfos.Infos.Foreach(info =>
                        {
                            var hours = StartTime.Subtract(DateTime.Now).Duration().TotalHours;
                            if (hours < 1)
                                info.TasksPerHour = tasksInHour.Where(x => x.Agv == info.Agv).Count();
                            else info.TasksPerHour = Math.Round(AllFinishedTasks.Where(x => x.Agv == info.Agv).Count() / hours, 2);

                            var relation = Instance.TaskRelation.Where(x => x.Agv == info.Agv).FirstOrDefault();
                            if (relation != null) info.Sum = relation.Task2s.Count;
                        });
                        // Reset because each pass rebuilds the count from every relation.
                        Instance.MergeTaskCnt = 0;
                        Instance.TaskRelation.Foreach((relation) =>
                        {
                            // Counts adjacent pairs where "入库" is followed by any type containing
                            // "出库", or the reverse. The sequence 入库, 紧急出库, 入库 gives 2, and pairs
                            // with a null entry are skipped.
                            for (int i = 0; i < relation.Task2s.Count - 1; i++)
                            {
                                var next = relation.Task2s[i];
                                var nextNext = relation.Task2s[i + 1];
                                if (next == null || nextNext == null)
                                    continue;
                                if (next.Type == "入库" && nextNext.Type.Contains("出库"))
                                    Instance.MergeTaskCnt++;
                                else if (next.Type.Contains("出库") && nextNext.Type == "入库")
                                    Instance.MergeTaskCnt++;
                            }
                        });
                        // MergeTaskCnt is a double, so this is floating division; an empty
                        // AllTasks gives NaN or infinity rather than an exception.
                        Instance.MergeTaskRate = Instance.MergeTaskCnt * 100 / Instance.AllTasks.Count;
                    }
                    catch (Exception) { }
                    // Checked before the delay, so after Dispose the loop ends at the close of the
                    // current pass or the next one.
                    if (Break)
                    {
                        break;
                    }
                    await Task.Delay(2000);
                }
            }, Cts.Token).ContinueWith((task) =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// The loop never reads the token and the delay is not tied to it, so a running loop stops
        /// through Break.
        /// </summary>
        public void Dispose()
        {
            Break = true;
            Cts?.Cancel();
        }
        public DateTime StartTime { get; set; }

        private static Task2Infos instance = new Task2Infos();

        public double MergeTaskCnt { get; set; }

        /// <summary>
        /// 获取小车的所有任务
        /// </summary>
        /// <param name="agv"></param>
        /// <returns></returns>
        public SmartArray<Task2> GetTaskFromDev(IAgv agv)
        {
            // Returns the tasks of the first relation for the AGV, or null when it has none.
            var relation = TaskRelation.Where(x => x.Agv == agv)?.FirstOrDefault();
            var ret = relation?.Task2s;
            return ret;
        }
    }
}
