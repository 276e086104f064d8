/*
 * Runs the canvas's Tools menu, reports the direction at path ends, formats durations, and keeps
 * the monitoring figures and charts in Model.Global.Instance up to date. Two background loops
 * write shared values: SimulationTask fills in random environment readings, and CPUAndRam samples
 * process CPU and memory. Both stop once breakFlag becomes true. FPSCalc counts its own calls. It
 * refreshes the dashboard strings and chart view models on separate elapsed-time timers, and its
 * CPU and RAM charts show whatever the CPUAndRam loop last stored. The remaining members draw the
 * selection bounding box and hold canvas state whose setters raise change notifications or mark
 * the canvas for redraw.
 */
using AvalonDock.Layout;
using Microsoft.Win32;
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Database;
using BradeZo.Modules.FrpClient.Windows;
using BradeZo.Modules.LikeRedis;
using BradeZo.Modules.UndoRedo;
using BradeZo.Modules.UndoRedo.History;
using BradeZo.Model;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View.Controls;
using BradeZo.Viewer.View.Controls.Info;
using QRCoder;
using ScintillaNET;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Buffers;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Linq;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Control = System.Windows.Controls.Control;
using CursorsTool = System.Windows.Forms.Cursor;
using DataGrid = System.Windows.Controls.DataGrid;
using MenuItem = System.Windows.Controls.MenuItem;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Timers.Timer;
using UserControl = System.Windows.Controls.UserControl;
using System.ComponentModel;
using PointN = SkiaSharp.SKPoint;
using Debug = System.Diagnostics.Debug;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {
        #region 主菜单选项选择
        /// <summary>
        /// Picks the action by comparing the clicked item's header text with localized labels from
        /// CoreHelper.Map, so a header must equal its mapped string exactly. A header that matches
        /// nothing does nothing. Most branches check the user's authority first. The show-all and
        /// map-analysis branches run without any check.
        /// </summary>
        private void Menu_Tools_Click(object sender, RoutedEventArgs e)
        {
            // Any sender that is not a MenuItem is ignored here, so the cast on the next line
            // can't give null.
            if (!(sender is MenuItem)) return;
            var menu = sender as MenuItem;
            if (menu.Header.ToString() == CoreHelper.Map("隐藏选中"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    HideSelections();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("站点添加Agv"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Create))
                {
                    this.ItemSelecttion.Foreach((selection) =>
                    {
                        if (selection is StationView)
                        {
                            var station = (selection as StationView).Model as Station;
                            // If the model is not a Station, the null-conditional gives null, and
                            // null == 0 is false, so that selection is skipped. Only stations with
                            // no AGV on them get a new one.
                            if (station?.AgvOns.Count == 0)
                            {
                                Agv agv = new Agv();
                                AgvView view = (agv.View as AgvView);
                                // Moves Position back from the station's KeyPoint by half the view
                                // size. For a 40×20 view the offset is (-20,-10), so the view's
                                // centre lands on the KeyPoint.
                                Vector offset = new Vector(-view.Size.Width / 2, -view.Size.Height / 2);
                                (agv.View as AgvView).Position = (selection as StationView).KeyPoint + offset;
                                // The bound is recalculated after moving and before the AGV is
                                // added, so the added item carries a bound that matches its new
                                // position.
                                view.CalcBound();
                                // The new AGV goes into whichever layer and network are current at
                                // the time of the click.
                                Model.Global.Instance.AddItems(agv, Model.Global.Instance.CurrentLayer, Model.Global.Instance.CurrentNetwork);
                            }
                        }
                        return false;
                    });
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("全部显示"))
            {
                ShowSelections();
            }
            else if (menu.Header.ToString() == CoreHelper.Map("所有AGV"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    // Each of these hide branches passes a drawing type to HideSpecialDrawing.
                    // Each needs MapOperate Modify authority.
                    HideSpecialDrawing<AgvView>();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("所有路径"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    HideSpecialDrawing<IPath>();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("所有图元"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    HideSpecialDrawing<PictureView>();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("所有文本"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    HideSpecialDrawing<TextView>();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("所有站点"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    HideSpecialDrawing<StationView>();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("自动分割所有交叉路径"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    // Splitting every crossing path changes the map, so it needs the same Modify
                    // authority as the hide actions.
                    SplitAllPaths();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("路径端点添加站点"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    // PathAddStation is the path-endpoint station action, and it also needs Modify
                    // authority, not Create.
                    PathAddStation();
                }

            }
            else if (menu.Header.ToString() == CoreHelper.Map("分析地图"))
            {
                // Runs with no authority check. It calls the analysis through the global canvas
                // reference, not through this instance directly.
                Model.Global.Canvas.DelayAnalysisMap();
            }
            else if (menu.Header.ToString() == CoreHelper.Map("溯源工具"))
            {
                // The record window and the cloud config need OperateConfig Create. The history
                // view below needs only Read.
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.OperateConfig, AuthorityOperateEnum.Create))
                {
                    RecordWin win = new RecordWin();
                    // Show is non-modal, so the menu returns right away. The FrpConfig dialog
                    // below uses ShowDialog and blocks until it is closed.
                    win.Show();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("上云"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.OperateConfig, AuthorityOperateEnum.Create))
                {
                    var frpCfg = new FrpConfig();
                    frpCfg.ShowDialog();
                }
            }
            else if (menu.Header.ToString() == CoreHelper.Map("操作历史记录"))
            {
                if (Model.Global.Instance.AuthorityAccess(MainOperateEnum.OperateConfig, AuthorityOperateEnum.Read))
                {
                    var frpCfg = new HistoryWin();
                    // The history view opens through ConfigAreaShow rather than in a window of its
                    // own.
                    ConfigAreaShow(frpCfg, false);
                }
            }
        }
        #endregion

        #region 获取末端斜率

        /// <summary>
        /// Gives the direction at one end of a path by passing GeometryHelper.Radian the endpoint
        /// first and its neighbour second. For a line the neighbour is the other endpoint. For a
        /// Bezier it is the control point next to that end, which sets the curve's tangent there.
        /// Any other path type returns null, so callers must handle a missing value.
        /// </summary>
        public double? GetPathRadian(IPath path, RelationTypeEnum type)
        {
            if (path is LineView)
            {
                var line = (path as LineView);
                if (type == RelationTypeEnum.StartPoint)
                    return GeometryHelper.Radian(line.P1, line.P2);
                else
                    return GeometryHelper.Radian(line.P2, line.P1);
            }
            else if (path is BezierView)
            {
                var line = (path as BezierView);
                if (type == RelationTypeEnum.StartPoint)
                    return GeometryHelper.Radian(line.P1, line.C1);
                else
                    return GeometryHelper.Radian(line.P2, line.C2);
            }
            return null;
        }
        #endregion

        #region 时间的转换
        /// <summary>
        /// Breaks a second count into days, hours, minutes and seconds, each padded to at least two
        /// digits. Example: 90061.7 is truncated to 90061. That gives 1 day (86400 s), which leaves
        /// 3661, which gives 1 hour, then 1 minute and 1 second, so the result is "01天 01:01:01".
        /// From 100 days up, the day field shows three digits.
        /// </summary>
        public static string GetDateFromSeconds(double _input)
        {
            int v_sec;
            int v_day;
            int v_hour;
            int v_minute;
            int v_second;
            // The cast drops any fraction of a second before the split.
            v_sec = (int)_input;

            v_day = (int)Math.Floor((double)(v_sec) / (double)(24 * 60 * 60));
            // The bracketed division is already integer division, so Math.Floor only converts its
            // whole-number result.
            v_hour = (int)Math.Floor((double)((v_sec - v_day * 24 * 60 * 60) / (60 * 60)));
            v_minute = (int)Math.Floor((double)((v_sec - v_day * 24 * 60 * 60 - v_hour * 60 * 60) / (60)));
            v_second = v_sec - v_day * 24 * 60 * 60 - v_hour * 60 * 60 - v_minute * 60;
            return v_day.ToString("D2") + "天 " + v_hour.ToString("D2") + ":" + v_minute.ToString("D2") + ":" + v_second.ToString("D2");
        }
        #endregion

        #region 环境监控模拟

        /// <summary>
        /// Starts a loop that is never awaited and is not stored. Every second it writes random
        /// readings. Random.Next excludes its upper bound, so Temperature falls in 20–39, Humidity
        /// in 60–89, RoomTemperature in 20–29 and RoomHumidity in 40–49.
        /// </summary>
        public void SimulationTask()
        {
            Task.Run(async () =>
            {
                Random rd = new Random();

                while (true)
                {
                    Model.Global.Instance.Temperature = rd.Next(20, 40);
                    Model.Global.Instance.Humidity = rd.Next(60, 90);
                    Model.Global.Instance.RoomTemperature = rd.Next(20, 30);
                    Model.Global.Instance.RoomHumidity = rd.Next(40, 50);
                    await Task.Delay(1000);
                    // breakFlag is read only after the delay, so once it is set the loop still
                    // sleeps out the current second before leaving.
                    if (breakFlag)
                    {
                        break;
                    }
                }
            });
        }

        #endregion

        #region CPU、内存性能监控
        /// <summary>
        /// Each call makes a new CancellationTokenSource. Its token is handed only to Task.Run, and
        /// inside the loop only breakFlag ends sampling. The process is found by name. If none
        /// matches, indexing [0] throws, the empty catch swallows it, and monitoring quietly stops
        /// with CPU and RAM left at their last values.
        /// </summary>
        public void CPUAndRam()
        {
            cpuRamCts = new CancellationTokenSource();
            task = Task.Run(async () =>
            {
                string pn = "BradeZo";
                try
                {
                    using (Process pro = Process.GetProcessesByName(pn)[0])
                    {
                        int interval = 1000;
                        // prevCpuTime starts at zero, so the first sample divides all CPU time the
                        // process has used so far by one interval.
                        TimeSpan prevCpuTime = TimeSpan.Zero; //保存cpu时间
                        while (true)
                        {
                            TimeSpan curTime = pro.TotalProcessorTime; //当前总处理器时间
                            TimeSpan duration = curTime - prevCpuTime;
                            // Turns CPU time used over the interval into a percentage of all
                            // cores. Example: 250 ms over a 1000 ms interval on 4 cores is
                            // 250/1000/4*100 = 6.25, stored as 6. The interval is taken as exactly
                            // 1000 ms, even though loop work adds to the real gap.
                            double val = duration.TotalMilliseconds / interval / (double)Environment.ProcessorCount * 100; //计算下cpu占用时间比    
                            prevCpuTime = curTime; //把当前值赋值给preCpuTime，方便下次统计
                            Model.Global.Instance.CPU = (int)val;
                            // Duration makes the elapsed time positive whichever way the
                            // subtraction runs, so RAM is sampled at most about every 5 seconds.
                            TimeSpan disRate = ramRecordTime.Subtract(DateTime.Now);
                            disRate = disRate.Duration();
                            if (disRate.TotalMilliseconds >= 5000)
                            {
                                ramRecordTime = DateTime.Now;
                                // WorkingSet64 is in bytes. Two integer divisions by 1024 turn it
                                // into whole megabytes before the value is stored and passed to
                                // LHelper.Write under "RAM".
                                Model.Global.Instance.RAM = (int)(Process.GetProcessesByName("BradeZo")[0].WorkingSet64 / 1024 / 1024);
                                LHelper.Write<double>("RAM", Model.Global.Instance.RAM);
                            }
                            await Task.Delay(interval);
                            if (breakFlag)
                            {
                                break;
                            }
                        }
                    }
                }
                catch
                { }
            }, cpuRamCts.Token).ContinueWith(task =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }

        #endregion

        #region FPS数据分析
        /// <summary>
        /// Call this once per frame. Each call adds to fpsCnt and refreshes the pointer coordinate.
        /// The heavier statistics run at most every 0.5 s. Inside that block, hourly throughput
        /// updates at most every 10 s, the battery and carry line charts every 30 s, and the RAM
        /// and traffic ring charts every 5 s. Each timer is a DateTime field compared by absolute
        /// difference with now. The FPS counting window resets every 2.5 s.
        /// </summary>
        public void FPSCalc()
        {
            TimeSpan disRate = fpsCountStartTime.Subtract(DateTime.Now);
            disRate = disRate.Duration();
            double rate = disRate.TotalSeconds;
            disRate = statsRefreshTime.Subtract(DateTime.Now);
            disRate = disRate.Duration();
            double statsElapsed = disRate.TotalSeconds;
            Model.Global.Instance.CoordinateInfo = DotInfoCollection.Instance.CurrentConvertPoint;
            fpsCnt++;
            // Everything up to the closing brace of this block runs only when at least half a
            // second has passed since the last statistics refresh.
            if (statsElapsed >= 0.5)
            {
                statsRefreshTime = DateTime.Now;
                double rate_trafficCtrl, rate_carryIn, rate_heartbeat;
                if (Model.Global.Instance.Agvs.Count > 0)
                {
                    // These percentages use integer division before formatting, so fractions are
                    // lost. For example, 1 waiting AGV out of 3 gives 100/3 = 33, shown as
                    // "33.0%".
                    Model.Global.Instance.TrafficRatio = string.Format("{0:0.0}%", 100 * Model.Global.Instance.Agvs.Where<Agv>((x) => x.Waiting).Count() / Model.Global.Instance.Agvs.Count<Agv>());
                    Model.Global.Instance.DevUseage = string.Format("{0:0.0}%", 100 * Model.Global.Instance.Agvs.Where<Agv>((x) => x.Tasks.Count > 0).Count() / Model.Global.Instance.Agvs.Count<Agv>());
                    int movingCount = Model.Global.Instance.Agvs.Where<Agv>((x) => x.Tasks.Count > 0 && x.Waiting == false).Count();
                    // Adds up Speed over every AGV and divides by the number of AGVs that have
                    // tasks and are not waiting. If none are moving it shows 0.
                    Model.Global.Instance.AverageSpeed = string.Format("{0:0.0}m/s", movingCount > 0 ? Model.Global.Instance.Agvs.Sum<Agv>((x) => x.API.Speed) / movingCount : 0);
                    Model.Global.Instance.AverageBattery = string.Format("{0:0.0}%", Model.Global.Instance.Agvs.Sum<Agv>((x) => x.Battery) / Model.Global.Instance.Agvs.Count<Agv>());
                    Model.Global.Instance.AverageCarryCount = string.Format("{0}", Model.Global.Instance.GetCarryCountRate());
                    // Hourly throughput is tracked only after at least one carry has been counted.
                    if (Model.Global.Instance.CarryCount > 0)
                    {
                        disRate = carryInHourRefreshTime.Subtract(DateTime.Now);
                        disRate = disRate.Duration();
                        rate_carryIn = disRate.TotalSeconds;

                        if (rate_carryIn >= 10)
                        {
                            carryInHourRefreshTime = DateTime.Now;
                            int curHour = DateTime.Now.Hour;

                            // On an hour change, if the list has an entry for the previous hour,
                            // that entry gets its final count. Otherwise an entry for the current
                            // hour is added and the list is capped at 8. Either way the snapshot
                            // in prevHour and prevHourCarryCount moves to now, and the chart is
                            // rewritten.
                            if (prevHour != curHour)
                            {
                                // 如果小时数不相等且有前小时数的记录，修改上小时的过货量
                                if (carryInHours.Where(x => x.hour == prevHour).Any())
                                {
                                    (int hour, double count) temp = carryInHours.Where(x => x.hour == prevHour).FirstOrDefault();
                                    // IndexOf compares tuples by value, so it finds the first
                                    // entry equal to the one just found.
                                    int index = carryInHours.IndexOf(temp);
                                    // 将总过货量减去上小时次数即为本小时的过货量
                                    carryInHours[index] = (prevHour, Model.Global.Instance.CarryCount - prevHourCarryCount);
                                }
                                // 否则就是新的小时，增加此小时的数据
                                else
                                {
                                    // The new entry's count is the number of carries since the
                                    // last snapshot in prevHourCarryCount.
                                    carryInHours.Add((curHour, Model.Global.Instance.CarryCount - prevHourCarryCount));
                                    // 最大8小时，不足8小时用空数据代替
                                    if (carryInHours.Count > 8)
                                        carryInHours.RemoveAt(0);

                                    // Pads the list up to 8 entries with zero-count placeholder
                                    // hours following curHour, so the chart always has eight bars.
                                    // A placeholder hour that comes round later is then found by
                                    // the same-hour lookup below.
                                    if (carryInHours.Count < 8)
                                    {
                                        int length = 8 - carryInHours.Count;
                                        for (int i = 0; i < length; i++)
                                        {
                                            // Example: curHour 22 with one real entry adds hours
                                            // 23, then 24 wraps to 0, and so on through 5, giving
                                            // seven padding entries.
                                            int h = curHour + i + 1;
                                            // Any hour past 23 wraps to the next day.
                                            if (h >= 24)
                                                h -= 24;
                                            carryInHours.Add((h, 0));
                                        }
                                    }
                                }
                                // This snapshot sets the base for the current hour. Later
                                // same-hour updates subtract prevHourCarryCount from the running
                                // CarryCount.
                                prevHour = curHour;
                                prevHourCarryCount = Model.Global.Instance.CarryCount;
                                // The chart gets hour labels as strings and counts as doubles in
                                // matching order, taken from the same list.
                                Model.Global.Canvas.ViewModelCarryInHour.WriteData(carryInHours.Select(x => x.hour.ToString()).ToList(), carryInHours.Select(x => x.count).ToList());

                            }
                            else
                            {
                                // Within the same hour, the count is refreshed only if the list
                                // already has an entry for the current hour. With no entry,
                                // nothing changes until the hour turns over.
                                if (carryInHours.Where(x => x.hour == curHour).Any())
                                {
                                    (int hour, double count) temp = carryInHours.Where(x => x.hour == curHour).FirstOrDefault();
                                    int index = carryInHours.IndexOf(temp);
                                    carryInHours[index] = (curHour, Model.Global.Instance.CarryCount - prevHourCarryCount);

                                    Model.Global.Canvas.ViewModelCarryInHour.WriteData(carryInHours.Select(x => x.hour.ToString()).ToList(), carryInHours.Select(x => x.count).ToList());

                                }
                            }

                        }


                    }
                    // TcTime is shown scaled by 100 as a percentage.
                    Model.Global.Instance.TrafficControlRate = string.Format("{0:0.0}%", Model.Global.Instance.TcTime() * 100);
                    // Enumerable.Average throws on an empty sequence, so the check makes sure some
                    // AGV passes CheckAERR first. When none does, IdleAgvRate keeps its old text.
                    if (Model.Global.Instance.Agvs.Where<Agv>((x) => x.CheckAERR()).Any())
                        Model.Global.Instance.IdleAgvRate = string.Format("{0:0.0}%", 100 * Model.Global.Instance.Agvs.Where<Agv>((x) => x.CheckAERR()).Average<Agv>((x) => x.GetAERR()));
                    // These averages run over all AGVs. That works because this block is entered
                    // only when Agvs has at least one item.
                    Model.Global.Instance.RoadComplex = string.Format("{0:0.0}%", 100 * Model.Global.Instance.Agvs.Average<Agv>((x) => x.GetNavigateEfficiency()));
                    Model.Global.Instance.TcCount = string.Format("{0:0.0}", Model.Global.Instance.Agvs.Average<Agv>((x) => x.GetTCCount()));
                    Model.Global.Instance.RenavigateRate = string.Format("{0:0.0}", Model.Global.Instance.Agvs.Average<Agv>((x) => x.GetRenavigateCount()));
                    // The cast to double keeps the fraction here, unlike the integer percentages
                    // above. For example, 1 loaded AGV out of 3 shows "33.3%".
                    Model.Global.Instance.HaveCargoRate = string.Format("{0:0.0}%", 100 * (double)Model.Global.Instance.Agvs.Where<Agv>((x) => !x.IsEmpty()).Count() / Model.Global.Instance.Agvs.Count);
                    // The total is converted to world units and shown in metres below 1000,
                    // otherwise in kilometres. For example, 1520 shows as "1.5km".
                    double distance = Model.API.ToWorldSize(Model.Global.Instance.DistanceTotalValue);
                    if (distance < 1000)
                        Model.Global.Instance.DistanceTotal = string.Format("{0:0.0}m", distance);
                    else
                        Model.Global.Instance.DistanceTotal = string.Format("{0:0.0}km", distance / 1000);

                }
                // These navigation and waiting-time figures refresh every 0.5 s even when there
                // are no AGVs.
                Model.Global.Instance.MaxNavigateTime = string.Format("{0:0.0}s", Model.Global.Instance.GetMaxNavigateTime());
                Model.Global.Instance.AverageNavigateTime = string.Format("{0:0.0}s", Model.Global.Instance.GetAverageNavigateTime());
                Model.Global.Instance.MaxWaittingTime = string.Format("{0:0.0}s", Model.Global.Instance.GetMaxWaittingTimes());
                Model.Global.Instance.AverageWaittingTime = string.Format("{0:0.0}s", Model.Global.Instance.GetAverageWaittingTimes());

                // FPS is the number of calls counted in the current window divided by the window's
                // length. For example, 90 calls over 1.5 s gives 60. The window resets at 2.5 s,
                // so the figure covers at most the last 2.5 s.
                Model.Global.Instance.FPS = Math.Round(fpsCnt / rate, 2);
                LHelper.Write<double>("FPS", Model.Global.Instance.FPS);

                #region 折线图
                // The FPS and CPU line charts take a point on every 0.5 s refresh. The CPU value
                // is whatever the background sampler last stored.
                Model.Global.Canvas.ViewModelFPS.WriteData(Model.Global.Instance.FPS);
                Model.Global.Canvas.ViewModelCPU.WriteData(Model.Global.Instance.CPU);

                disRate = lineChartRefreshTime.Subtract(DateTime.Now);
                disRate = disRate.Duration();
                rate_heartbeat = disRate.TotalSeconds;

                // Battery and carry points are added at most every 30 s. Battery is skipped when
                // there are no AGVs or every battery reads zero, and carry is skipped while no
                // carries have been counted.
                if (rate_heartbeat >= 30)
                {
                    lineChartRefreshTime = DateTime.Now;
                    if (Model.Global.Instance.Agvs.Count > 0 && Model.Global.Instance.Agvs.Sum(x => x.Battery) > 0)
                        Model.Global.Canvas.ViewModelBattery.WriteData(Model.Global.Instance.Agvs.Sum(x => x.Battery) / Model.Global.Instance.Agvs.Count());
                    if (Model.Global.Instance.CarryCount > 0)
                        Model.Global.Canvas.ViewModelCarry.WriteData(Model.Global.Instance.CarryCount);
                }

                #endregion

                #region 环线图
                disRate = ringChartRefreshTime.Subtract(DateTime.Now);
                disRate = disRate.Duration();
                rate_trafficCtrl = disRate.TotalSeconds;
                // The RAM ring chart uses the value CPUAndRam refreshes about every 5 s. Traffic
                // falls back to 0,0 when there are no AGVs, which also avoids dividing by zero.
                if (rate_trafficCtrl >= 5)
                {
                    ringChartRefreshTime = DateTime.Now;
                    Model.Global.Canvas.ViewModelRAM.WriteData(Model.Global.Instance.RAM);
                    if (Model.Global.Instance.Agvs.Count > 0)
                    {
                        // The two values are whole-number percentages of AGVs that have tasks and
                        // of AGVs that are waiting.
                        Model.Global.Canvas.ViewModelTraffic.WriteData(100 * Model.Global.Instance.Agvs.Where<Agv>((x) => x.Tasks.Count > 0).Count() / Model.Global.Instance.Agvs.Count, 100 * Model.Global.Instance.Agvs.Where<Agv>((x) => x.Waiting).Count() / Model.Global.Instance.Agvs.Count());
                    }
                    else
                        Model.Global.Canvas.ViewModelTraffic.WriteData(0, 0);

                }
                #endregion
                // The FPS and CPU readings are recorded here so that GetFPSAverage and
                // GetCPUAverage on the next lines include them.
                Model.Global.Instance.RecordFPS(Model.Global.Instance.FPS);
                Model.Global.Instance.RecordCPU(Model.Global.Instance.CPU);
                Model.Global.Instance.ValidTaskCount = string.Format("{0}", Model.Global.Instance.ValidTaskCountValue);
                Model.Global.Instance.AverageFPS = string.Format("{0:0.0}", Model.Global.Instance.GetFPSAverage());
                Model.Global.Instance.AverageCPU = string.Format("{0:0.0}", Model.Global.Instance.GetCPUAverage());
                #region 2.5秒判断一次
            }
            // This reset sits outside the 0.5 s block, so the frame-count window restarts every
            // 2.5 s no matter when statistics last refreshed.
            if (rate >= 2.5)
            {
                fpsCountStartTime = DateTime.Now;
                fpsCnt = 0;
            }
            #endregion
        }

        #endregion

        #region 绘制鼠标框选矩形
        /// <summary>
        /// With one or no items selected, the border is hidden and the rectangle is set to a
        /// float.MinValue sentinel. Otherwise the rectangle is the union of all selected bounds.
        /// Example: bounds (0,0,10,10) and (20,5,10,10) give min (0,0) and max (30,15), so the
        /// border is centred at (15,7.5) with size 30×15.
        /// </summary>
        public void DrawSelecttionRectangle()
        {
            if (this.ItemSelecttion.Count <= 1)
            {
                SelecttedRectangle = new SKRect(float.MinValue, float.MinValue, float.MinValue, float.MinValue);
                SelectionBorder.Size = new System.Windows.Size(0, 0);
                SelectionBorder.Visible = false;
                // Invalidate makes the hidden, zero-sized border redraw, so the previous frame
                // does not stay on screen.
                SelectionBorder.Invalidate();
            }
            else
            {
                double minx = double.MaxValue;
                double miny = double.MaxValue;
                double maxx = double.MinValue;
                double maxy = double.MinValue;

                this.ItemSelecttion.Foreach((drawing) =>
                {
                    // Every selected item must be an SDrawing. The direct cast throws otherwise.
                    SDrawing d = (SDrawing)drawing;
                    Rect bound = d.Bound;
                    minx = bound.X < minx ? bound.X : minx;
                    miny = bound.Y < miny ? bound.Y : miny;
                    maxx = bound.X + bound.Width > maxx ? bound.X + bound.Width : maxx;
                    maxy = bound.Y + bound.Height > maxy ? bound.Y + bound.Height : maxy;
                    return false;
                });
                float x = (float)minx;
                float y = (float)miny;
                float width = (float)(maxx - minx);
                float height = (float)(maxy - miny);

                SelecttedRectangle = new SKRect((float)x, (float)y, (float)x + width, (float)y + height);
                SelectionBorder.Visible = true;
                SelectionBorder.Center = DrawingAsset.GetCenter(SelecttedRectangle).ToPoint();
                SelectionBorder.Size = SelecttedRectangle.Size.ToSize();
                SelectionBorder.Invalidate();
            }
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// CallerMemberName fills in the caller's name when none is passed. The setters in this
        /// class pass their property names explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region 定位矩形
        /// <summary>
        /// Holds the float.MinValue sentinel whenever one or no items are selected.
        /// </summary>
        public SKRect SelecttedRectangle { get => selecttedRectangle; set => selecttedRectangle = value; }
        #endregion
        #region 鼠标事件处理
        public HandlerCollection Handlers { get; set; }//鼠标处理函数集合
        #endregion
        #region 扣车事件点
        /// <summary>
        /// Setting this invalidates AttachPointView on the global canvas, so the marker is redrawn
        /// at the new point.
        /// </summary>
        public Point AttachPointPosition
        {
            get => attachPointPosition;
            set
            {
                attachPointPosition = value;
                Model.Global.Canvas.AttachPointView.Invalidate();
            }
        }
        #endregion
        #region 高光拾取 
        public AttachPointCollection AttachPoints { get; set; }
        #endregion
        #region 激活
        public bool Active { get; set; }
        #endregion
        #region 画布绘制信息
        public string CanvasDrawInfoText { get => canvasDrawInfoText; set { canvasDrawInfoText = value; OnPropertyChanged("CanvasDrawInfoText"); } }
        #endregion
        /// <summary>
        /// Assigning a non-null info turns IsDrawing on, and null turns it off. Either way the
        /// IsDrawing change notification fires.
        /// </summary>
        public SDrawingInfo DrawingItemInfo { get => drawingItemInfo; set { drawingItemInfo = value; IsDrawing = drawingItemInfo != null; } }

        public Items.Item DrawingItem { get; set; }
        public bool IsDrawing { get => isDrawing; set { isDrawing = value; OnPropertyChanged("IsDrawing"); } }
        public Rect ViewAreaConvert { get; set; }//视图中的可见区域
        /// <summary>
        /// Each assignment recomputes ViewAreaConvert through DrawingAsset.ConvertRectToView and
        /// sets AllDirty. That happens even when the value is the same, and any value written
        /// straight to ViewAreaConvert is overwritten by the next assignment here.
        /// </summary>
        public Rect ViewArea
        {
            get => viewArea;//应用坐标系中的可见区域
            set
            {
                viewArea = value;
                ViewAreaConvert = DrawingAsset.ConvertRectToView((Rect)viewArea);
                Model.Global.Instance.AllDirty = true;
            }
        }
    }
}
