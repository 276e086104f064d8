/*
 * Shows task lists in a window with two panels, each filtered by task type: the upper panel lists
 * unassigned tasks (empty Status), assigned tasks, or one device's chained tasks, and the lower
 * panel lists finished tasks. The ViewMode, TopViewMode and BottomViewMode setters store the
 * choice and call RefreshMode, which recolours the selector buttons, rebuilds both lists from the
 * shared Task2Infos.Instance singleton and updates the totals. On load the window fills the device
 * list, binds the statistics text blocks one way to that singleton, and starts a background loop.
 * Once a second the loop repeats the same queries on the UI thread and swaps a list's ItemsSource
 * only when its contents changed. Selecting a device in LV_Infos sets selectAgv, which the device
 * view reads; the other handlers drag, resize, close and pin the window and move the canvas to a
 * clicked station.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BradeZo.Model
{
    /// <summary>
    /// 任务信息的可视化窗口
    /// </summary>
    public partial class Task2ViewWin : Window
    {
        /// <summary>
        /// Task-type filter for one panel. RefreshMode and the refresh loop map Delivery, Storage,
        /// ImmDelivery and Transfer to the Chinese type strings compared with Task2.Type. All maps
        /// to an empty string, which skips the Type filter. Each member name must also match the
        /// suffix of a button name ("Btn_Top_" or "Btn_Bottom_" plus the name) for highlighting to
        /// work.
        /// </summary>
        public enum FocusModeEnum
        {
            /// <summary>
            /// 全部
            /// </summary>
            All,
            /// <summary>
            /// 出库
            /// </summary>
            Delivery,
            /// <summary>
            /// 入库
            /// </summary>
            Storage,
            /// <summary>
            /// 紧急出库
            /// </summary>
            ImmDelivery,
            /// <summary>
            /// 移库
            /// </summary>
            Transfer,
        }

        /// <summary>
        /// Chooses what the upper panel lists. Unallocation means tasks with an empty Status,
        /// Allocation means tasks with a non-empty Status, and DeviceView means the linked chain of
        /// tasks for the device selected in LV_Infos. In DeviceView the lower panel shows that
        /// device's finished tasks instead of all finished tasks.
        /// </summary>
        public enum ViewModeEnum
        {
            /// <summary>
            /// 未分配的任务
            /// </summary>
            Unallocation,
            /// <summary>
            /// 已分配的任务
            /// </summary>
            Allocation,
            /// <summary>
            /// 设备维度查看任务
            /// </summary>
            DeviceView,
        }

        /// <summary>
        /// Created anew in self_Loaded and passed to Task.Run for the refresh loop.
        /// </summary>
        internal System.Threading.CancellationTokenSource Cts { get; set; }

        /// <summary>
        /// Read by the refresh loop after each tick; once it is true the loop exits before its next
        /// delay.
        /// </summary>
        internal bool Break { get; set; } = false;

        /// <summary>
        /// Backing fields for the three mode properties. The refresh loop reads them directly, so
        /// assigning a field skips RefreshMode, and the change only shows on the next tick.
        /// </summary>
        FocusModeEnum top_focusMode = FocusModeEnum.All;
        FocusModeEnum bottom_focusMode = FocusModeEnum.All;
        ViewModeEnum viewMode = ViewModeEnum.Unallocation;

        /// <summary>
        /// 当前未分配的任务信息
        /// </summary>
        public List<Task2> UnallocationPrev { get; set; } = new List<Task2>();
        /// <summary>
        /// 当前已分配的任务信息
        /// </summary>
        public List<Task2> AllocationPrev { get; set; } = new List<Task2>();
        /// <summary>
        /// 当前完成的任务信息
        /// </summary>
        public List<Task2> FinishedPrev { get; set; } = new List<Task2>();

        /// <summary>
        /// 当前设备执行的任务信息
        /// </summary>
        public List<Task2> AgvAllocationPrev { get; set; } = new List<Task2>();
        /// <summary>
        /// 当前设备完成的任务信息
        /// </summary>
        public List<Task2> AgvFinishedPrev { get; set; } = new List<Task2>();

        /// <summary>
        /// Brushes for the selected and unselected state of every selector button, converted once
        /// from hex strings when the window is constructed and shared by all buttons.
        /// </summary>
        System.Windows.Media.Brush btnSelectedFill = "#D6A244".ToBrush();
        System.Windows.Media.Brush btnUnSelectedFill = "#606060".ToBrush();

        System.Windows.Media.Brush btnSelectedBorderColor = "#80D6A244".ToBrush();

        System.Windows.Media.Brush btnUnSelectedBorderColor = "#383838".ToBrush();


        /// <summary>
        /// InitializeComponent builds the XAML tree, so the named controls used below exist only
        /// after it runs.
        /// </summary>
        public Task2ViewWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting any of the three mode properties redraws at once through RefreshMode, even when
        /// the value does not change.
        /// </summary>
        public FocusModeEnum TopViewMode
        {
            get => top_focusMode;
            set
            {
                top_focusMode = value;
                RefreshMode();
            }
        }

        public FocusModeEnum BottomViewMode
        {
            get => bottom_focusMode;
            set
            {
                bottom_focusMode = value;
                RefreshMode();
            }
        }

        public ViewModeEnum ViewMode
        {
            get => viewMode;
            set
            {
                viewMode = value;
                RefreshMode();
            }
        }

        /// <summary>
        /// Rebuilds the whole view from the current modes and assigns the results to both ListBoxes
        /// unconditionally. The refresh loop instead compares with the *Prev lists before
        /// rebinding. Both query paths must be edited together, or the first draw and later ticks
        /// will disagree.
        /// </summary>
        public void RefreshMode()
        {
            // Highlights the one child FButton whose Name equals "Btn_Top_" plus the enum name.
            // For TopViewMode ImmDelivery only "Btn_Top_ImmDelivery" gets the selected brushes,
            // and every other FButton in Grid_Top gets the unselected ones.
            foreach (var item in Grid_Top.Children)
            {
                if (item is FButton button)
                {
                    if (button.Name == "Btn_Top_" + top_focusMode.ToString())
                    {
                        button.Background = btnSelectedFill;
                        button.BorderBrush = btnSelectedBorderColor;
                    }
                    else
                    {
                        button.Background = btnUnSelectedFill;
                        button.BorderBrush = btnUnSelectedBorderColor;
                    }
                }
            }
            foreach (var item in Grid_Bottom.Children)
            {
                if (item is FButton button)
                {
                    if (button.Name == "Btn_Bottom_" + bottom_focusMode.ToString())
                    {
                        button.Background = btnSelectedFill;
                        button.BorderBrush = btnSelectedBorderColor;
                    }
                    else
                    {
                        button.Background = btnUnSelectedFill;
                        button.BorderBrush = btnUnSelectedBorderColor;
                    }
                }
            }

            // An empty type string means no Type filter; FocusModeEnum.All falls through every
            // branch and leaves it empty.
            var top_Type = "";

            if (top_focusMode == FocusModeEnum.Delivery) top_Type = "出库";
            else if (top_focusMode == FocusModeEnum.Storage) top_Type = "入库";
            else if (top_focusMode == FocusModeEnum.ImmDelivery) top_Type = "紧急出库";
            else if (top_focusMode == FocusModeEnum.Transfer) top_Type = "移库";


            var bottom_Type = "";
            if (bottom_focusMode == FocusModeEnum.Delivery) bottom_Type = "出库";
            else if (bottom_focusMode == FocusModeEnum.Storage) bottom_Type = "入库";
            else if (bottom_focusMode == FocusModeEnum.ImmDelivery) bottom_Type = "紧急出库";
            else if (bottom_focusMode == FocusModeEnum.Transfer) bottom_Type = "移库";


            // The three mode buttons are coloured by hand here, not by name matching, so exactly
            // one of them gets the selected brushes.
            if (ViewMode == ViewModeEnum.Unallocation)
            {
                Btn_Unallocation.Background = btnSelectedFill;
                Btn_Unallocation.BorderBrush = btnSelectedBorderColor;
                Btn_Allocation.Background = btnUnSelectedFill;
                Btn_Allocation.BorderBrush = btnUnSelectedBorderColor;
                Btn_DeviceView.Background = btnUnSelectedFill;
                Btn_DeviceView.BorderBrush = btnUnSelectedBorderColor;


                // An empty Status counts as unallocated, and any other value, including
                // whitespace, counts as allocated. Only the Type filter depends on the top mode.
                if (top_Type == "") UnallocationPrev = Task2Infos.Instance.AllTasks.Where(x => x.Status == "").ToList();
                else UnallocationPrev = Task2Infos.Instance.AllTasks.Where(x => x.Status == "" && x.Type == top_Type).ToList();

                // In both Unallocation and Allocation the lower panel takes AllFinishedTasks,
                // filtered only by the bottom type.
                if (bottom_Type == "") FinishedPrev = Task2Infos.Instance.AllFinishedTasks.ToList();
                else FinishedPrev = Task2Infos.Instance.AllFinishedTasks.Where(x => x.Type == bottom_Type).ToList();

                // The *Prev fields keep what is on screen so the refresh loop can tell whether
                // anything changed.
                TaskViewerListBox.ItemsSource = UnallocationPrev;
                TaskViewerFinishedListBox.ItemsSource = FinishedPrev;

                TBK_Top_Sum.Text = $"- 总数:{UnallocationPrev.Count}";
                TBK_Bottom_Sum.Text = $"- 总数:{FinishedPrev.Count}";

            }
            else if (ViewMode == ViewModeEnum.Allocation)
            {
                Btn_Allocation.Background = btnSelectedFill;
                Btn_Allocation.BorderBrush = btnSelectedBorderColor;
                Btn_Unallocation.Background = btnUnSelectedFill;
                Btn_Unallocation.BorderBrush = btnUnSelectedBorderColor;
                Btn_DeviceView.Background = btnUnSelectedFill;
                Btn_DeviceView.BorderBrush = btnUnSelectedBorderColor;


                if (top_Type == "") AllocationPrev = Task2Infos.Instance.AllTasks.Where(x => x.Status != "").ToList();
                else AllocationPrev = Task2Infos.Instance.AllTasks.Where(x => x.Status != "" && x.Type == top_Type).ToList();

                if (bottom_Type == "") FinishedPrev = Task2Infos.Instance.AllFinishedTasks.ToList();
                else FinishedPrev = Task2Infos.Instance.AllFinishedTasks.Where(x => x.Type == bottom_Type).ToList();

                TaskViewerListBox.ItemsSource = AllocationPrev;
                TaskViewerFinishedListBox.ItemsSource = FinishedPrev;

                TBK_Top_Sum.Text = $"- 总数:{AllocationPrev.Count}";
                TBK_Bottom_Sum.Text = $"- 总数:{FinishedPrev.Count}";

            }
            else if (ViewMode == ViewModeEnum.DeviceView)
            {


                Btn_DeviceView.Background = btnSelectedFill;
                Btn_DeviceView.BorderBrush = btnSelectedBorderColor;
                Btn_Unallocation.Background = btnUnSelectedFill;
                Btn_Unallocation.BorderBrush = btnUnSelectedBorderColor;
                Btn_Allocation.Background = btnUnSelectedFill;
                Btn_Allocation.BorderBrush = btnUnSelectedBorderColor;

                // Finds tasks assigned to the selected device. With no selection, selectAgv?.Agv
                // is null, and the x.Agv != null test makes tas empty, so head is null and the
                // upper list is empty.
                var tas = Task2Infos.Instance.AllTasks.Where(x => x.Agv != null && x.Agv == selectAgv?.Agv).ToList();
                // GetHead on the first matching task gives the start of its chain, and the loop
                // below follows Next links from there. The listed tasks therefore come from the
                // chain, not from tas. tas only supplies the starting point and the step limit.
                var head = tas.FirstOrDefault()?.GetHead();
                List<Task2> tasks = new List<Task2>();
                var tasked = head;
                // The walk stops after twice as many steps as there are matching tasks. A chain
                // whose Next links form a loop is cut off there instead of looping forever on the
                // UI thread. With 3 matching tasks, at most 6 chain entries are listed.
                var length = tas.Count * 2;
                var index = 0;
                while (tasked != null)
                {
                    if (index >= length) break;
                    tasks.Add(tasked);
                    tasked = tasked.Next;
                    index++;
                }


                if (top_Type == "") AgvAllocationPrev = tasks;
                else AgvAllocationPrev = tasks.Where(x => x.Type == top_Type).ToList();
                TaskViewerListBox.ItemsSource = AgvAllocationPrev;


                // The device's finished tasks come from its TaskRelation entry. If the device has
                // no entry, the lower list is set to an empty list rather than keeping the
                // previous device's results.
                var rr = Task2Infos.Instance.TaskRelation.FirstOrDefault(x => x.Agv == selectAgv?.Agv);
                if (rr != null)
                {
                    if (bottom_Type == "") AgvFinishedPrev = rr.FinishedTask2s.ToList();
                    else AgvFinishedPrev = rr.FinishedTask2s.Where(x => x.Type == bottom_Type).ToList();
                }
                else
                {
                    AgvFinishedPrev = new List<Task2>();
                }

                TaskViewerFinishedListBox.ItemsSource = AgvFinishedPrev;


                TBK_Top_Sum.Text = $"- 总数:{AgvAllocationPrev.Count}";
                TBK_Bottom_Sum.Text = $"- 总数:{AgvFinishedPrev.Count}";
            }
        }
        /// <summary>
        /// Window bounds saved by Max before it fills the work area, used to restore the window on
        /// the next Max click.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;

        /// <summary>
        /// Runs once when the window loads. It copies the current device infos into LV_Infos and
        /// subscribes to later changes, so the ListView mirrors Task2Infos.Instance.DevInfos.Infos
        /// without binding to it.
        /// </summary>
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            //调度信息列表初始化
            foreach (var dev in Task2Infos.Instance.DevInfos.Infos)
            {
                LV_Infos.Items.Add(dev);
            }
            Task2Infos.Instance.DevInfos.Infos.CollectionChanged += Infos_CollectionChanged;


            //TBK_AveragePeriod
            TBK_AveragePeriod.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.AveragePeriodStr)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay });
            // Each statistic is a one-way binding to a property of the Task2Infos singleton, so
            // the text updates whenever that object raises a property change. StringFormat adds
            // the unit: "{0} 条" for counts, "{0:F2} 条/h" for rates, and "{0:F2} %" for
            // percentages, so 12.345 shows as "12.35 %".
            TBK_MinPeriod.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.MinPeriodStr)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay });
            TBK_MaxPeriod.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.MaxPeriodStr)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay });

            TBK_AverageWorkingPeriod.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.AverageWorkingPeriodStr)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay });
            TBK_MinWorkingPeriod.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.MinWorkingPeriodStr)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay });
            TBK_MaxWorkingPeriod.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.MaxWorkingPeriodStr)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay });

            TBK_TotalTaskSum.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.TotalTaskSum)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0} 条" });
            TBK_DeliverySum.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.DeliverySum)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0} 条" });
            TBK_StorageSum.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.StorageSum)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0} 条" });
            TBK_ImmDeliverySum.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.ImmDeliverySum)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0} 条" });
            TBK_TransferSum.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.TransferSum)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0} 条" });

            TBK_DeliveryEfficiency.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.DeliveryEfficiency)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0:F2} 条/h" });
            TBK_StorageEfficiency.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.StorageEfficiency)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0:F2} 条/h" });

            TBK_AERR.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.AERR)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0:F2} %" });
            TBK_Efficiency.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.Efficiency)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0:F2} %" });
            TBK_WorkingRate.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.WorkingRate)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0:F2} %" });
            TBK_TrafficControlRate.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.TrafficControlRate)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0:F2} %" });
            TBK_MergeTaskRate.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Task2Infos.Instance.MergeTaskRate)) { Source = Task2Infos.Instance, Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "{0:F2} %" });



            // Background refresh loop. It sleeps on a thread-pool thread and sends all reads of
            // the task lists and all control updates through ThreadInvoker to the UI thread,
            // because WPF controls may only be touched there.
            Cts = new System.Threading.CancellationTokenSource();
            Task.Run(async () =>
            {

                while (true)
                {
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        // Same type mapping as RefreshMode, repeated inside the UI-thread
                        // callback, so each tick reads the modes current at that moment.
                        var top_Type = "";

                        if (top_focusMode == FocusModeEnum.Delivery) top_Type = "出库";
                        else if (top_focusMode == FocusModeEnum.Storage) top_Type = "入库";
                        else if (top_focusMode == FocusModeEnum.ImmDelivery) top_Type = "紧急出库";
                        else if (top_focusMode == FocusModeEnum.Transfer) top_Type = "移库";


                        var bottom_Type = "";
                        if (bottom_focusMode == FocusModeEnum.Delivery) bottom_Type = "出库";
                        else if (bottom_focusMode == FocusModeEnum.Storage) bottom_Type = "入库";
                        else if (bottom_focusMode == FocusModeEnum.ImmDelivery) bottom_Type = "紧急出库";
                        else if (bottom_focusMode == FocusModeEnum.Transfer) bottom_Type = "移库";


                        if (ViewMode == ViewModeEnum.Unallocation)
                        {


                            List<Task2> tmpup = new List<Task2>();
                            List<Task2> tmpdow = new List<Task2>();

                            if (top_Type == "") tmpup = Task2Infos.Instance.AllTasks.Where(x => x.Status == "").ToList();
                            else tmpup = Task2Infos.Instance.AllTasks.Where(x => x.Status == "" && x.Type == top_Type).ToList();

                            if (bottom_Type == "") tmpdow = Task2Infos.Instance.AllFinishedTasks.ToList();
                            else tmpdow = Task2Infos.Instance.AllFinishedTasks.Where(x => x.Type == bottom_Type).ToList();


                            // The ItemsSource is replaced only if some new task is missing from
                            // the previous list or the counts differ, so an unchanged list keeps
                            // its existing items on screen. Membership uses Task2's Equals. A
                            // reorder alone, such as previous [A, B] and new [B, A], passes both
                            // checks and leaves the list as it was.
                            if (!tmpup.All(UnallocationPrev.Contains) || tmpup.Count != UnallocationPrev.Count)
                                TaskViewerListBox.ItemsSource = tmpup;
                            if (!tmpdow.All(FinishedPrev.Contains) || tmpdow.Count != FinishedPrev.Count)
                                TaskViewerFinishedListBox.ItemsSource = tmpdow;

                            // The *Prev lists are updated even when nothing was rebound, so the
                            // next tick compares against the latest query.
                            UnallocationPrev = tmpup;
                            FinishedPrev = tmpdow;

                            // The totals are rewritten every tick, whether or not the lists were
                            // rebound.
                            TBK_Top_Sum.Text = $"- 总数:{tmpup.Count}";
                            TBK_Bottom_Sum.Text = $"- 总数:{tmpdow.Count}";
                        }
                        else if (ViewMode == ViewModeEnum.Allocation)
                        {


                            List<Task2> tmpup = new List<Task2>();
                            List<Task2> tmpdow = new List<Task2>();

                            if (top_Type == "") tmpup = Task2Infos.Instance.AllTasks.Where(x => x.Status != "").ToList();
                            else tmpup = Task2Infos.Instance.AllTasks.Where(x => x.Status != "" && x.Type == top_Type).ToList();

                            if (bottom_Type == "") tmpdow = Task2Infos.Instance.AllFinishedTasks.ToList();
                            else tmpdow = Task2Infos.Instance.AllFinishedTasks.Where(x => x.Type == bottom_Type).ToList();


                            if (!tmpup.All(AllocationPrev.Contains) || tmpup.Count != AllocationPrev.Count)
                                TaskViewerListBox.ItemsSource = tmpup;
                            if (!tmpdow.All(FinishedPrev.Contains) || tmpdow.Count != FinishedPrev.Count)
                                TaskViewerFinishedListBox.ItemsSource = tmpdow;

                            AllocationPrev = tmpup;
                            FinishedPrev = tmpdow;

                            TBK_Top_Sum.Text = $"- 总数:{tmpup.Count}";
                            TBK_Bottom_Sum.Text = $"- 总数:{tmpdow.Count}";
                        }
                        else if (ViewMode == ViewModeEnum.DeviceView)
                        {


                            List<Task2> tmpup = new List<Task2>();
                            List<Task2> tmpdow = new List<Task2>();


                            // Same chain walk and step limit as in RefreshMode, using the device
                            // selected at the time of this tick.
                            var tas = Task2Infos.Instance.AllTasks.Where(x => x.Agv != null && x.Agv == selectAgv?.Agv).ToList();
                            var head = tas.FirstOrDefault()?.GetHead();
                            List<Task2> tasks = new List<Task2>();
                            var tasked = head;
                            var length = tas.Count * 2;
                            var index = 0;
                            while (tasked != null)
                            {
                                if (index >= length) break;
                                tasks.Add(tasked);
                                tasked = tasked.Next;
                                index++;
                            }


                            if (top_Type == "") tmpup = tasks;
                            else tmpup = tasks.Where(x => x.Type == top_Type).ToList();


                            if (!tmpup.All(AgvAllocationPrev.Contains) || tmpup.Count != AgvAllocationPrev.Count)
                                TaskViewerListBox.ItemsSource = tmpup;

                            // If the selected device has no TaskRelation entry, the previous
                            // device's finished list is replaced with an empty one.
                            var rr = Task2Infos.Instance.TaskRelation.FirstOrDefault(x => x.Agv == selectAgv?.Agv);

                            if (rr != null)
                            {
                                if (bottom_Type == "") tmpdow = rr.FinishedTask2s.ToList();
                                else tmpdow = rr.FinishedTask2s.Where(x => x.Type == bottom_Type).ToList();
                            }
                            else
                            {
                                tmpdow = new List<Task2>();
                            }


                            if (!tmpdow.All(AgvFinishedPrev.Contains) || tmpdow.Count != AgvFinishedPrev.Count)
                                TaskViewerFinishedListBox.ItemsSource = tmpdow;

                            AgvAllocationPrev = tmpup;
                            AgvFinishedPrev = tmpdow;


                            TBK_Top_Sum.Text = $"- 总数:{tmpup.Count}";
                            TBK_Bottom_Sum.Text = $"- 总数:{tmpdow.Count}";
                        }
                    });
                    // Break is tested after the refresh has been dispatched, so setting it still
                    // allows the current tick's refresh before the loop ends.
                    if (Break)
                    {
                        break;
                    }
                    // One-second pause between refreshes; this sets how stale the lists can be.
                    await Task.Delay(1000);
                }
            }, Cts.Token).ContinueWith((task) =>
            {

            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// May be raised on any thread, so each change is applied to LV_Infos through the UI
        /// thread. Only Add and Remove are mirrored, so other actions such as Reset, Replace or
        /// Move leave the ListView unchanged.
        /// </summary>
        private void Infos_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    foreach (DevInfo item in e.NewItems)
                    {
                        LV_Infos.Items.Add(item);
                    }
                });
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    foreach (DevInfo item in e.OldItems)
                    {
                        LV_Infos.Items.Remove(item);
                    }
                });
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Marks the press handled and lets the user drag the window by this border. DragMove
        /// returns once the button is released, and a left-button-up event is then raised on the
        /// window.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            this.RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(e.MouseDevice, e.Timestamp, System.Windows.Input.MouseButton.Left)
            {
                RoutedEvent = Button.MouseLeftButtonUpEvent
            });
        }

        /// <summary>
        /// True while Max has made the window fill the work area; the next Max click uses it to
        /// decide whether to restore.
        /// </summary>
        public bool MaxFlag { get; set; }
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles a custom maximise that fills SystemParameters.WorkArea rather than using
        /// WindowState.Maximized. WindowState is first set to Normal so that the Left, Top, Width
        /// and Height set below take effect.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                // ActualWidth and ActualHeight are saved because Width and Height may be unset
                // (NaN) when the size comes from layout.
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;


                MaxFlag = true;

            }
            else
            {

                // If the saved bounds exactly fill the work area, it falls back to 800×600
                // centred in it. For a 1920×1040 work area this gives Left 560 and Top 220.
                // Otherwise the saved bounds are restored.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
                    this.Top = (SystemParameters.WorkArea.Height - this.Height) / 2;

                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                MaxFlag = false;

            }

        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        DevInfo selectAgv = null;
        Task2Relation prevRelation = null;
        /// <summary>
        /// The selection is always stored. RefreshMode runs at once only in DeviceView; in other
        /// modes the new device is shown when DeviceView is next chosen. The loop also picks it up
        /// on its next tick.
        /// </summary>
        private void LV_Infos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectAgv = LV_Infos.SelectedItem as DevInfo;

            if (ViewMode == ViewModeEnum.DeviceView)
                RefreshMode();

        }

        private void TaskViewerListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void TaskViewerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Border_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The three mode buttons go through the ViewMode setter, which redraws at once.
        /// </summary>
        private void ChangeToUnallocationMode_Click(object sender, RoutedEventArgs e)
        {
            ViewMode = ViewModeEnum.Unallocation;
        }

        private void ChangeToAllocationMode_Click(object sender, RoutedEventArgs e)
        {
            ViewMode = ViewModeEnum.Allocation;
        }
        private void ChangeToDeviceViewMode_Click(object sender, RoutedEventArgs e)
        {
            ViewMode = ViewModeEnum.DeviceView;
        }

        /// <summary>
        /// Moves the canvas to the station named in the clicked hyperlink. The hyperlink's first
        /// inline must be an InlineUIContainer holding a TextBlock. The station key is the text
        /// after the first space: for "A B1" it is "B1". If the text has no space, IndexOf returns
        /// -1, so Substring(0) keeps the whole text.
        /// </summary>
        private void FocusClick(object sender, RoutedEventArgs e)
        {
            var hyper = sender as Hyperlink;



            var text = ((hyper.Inlines.FirstInline as InlineUIContainer).Child as TextBlock).Text;
            if (!string.IsNullOrEmpty(text))
            {
                var station = Global.Instance.GetStation(text.Substring(text.IndexOf(" ") + 1));
                if (station != null)
                {
                    // When the station is an IItem with a view implementing ICanGetViewPosition,
                    // the second SetDrawOffset runs after the first, and its offset is the one
                    // that remains.
                    if (station.View != null)
                        Global.Canvas.SetDrawOffset(station.View.GetViewPosition());

                    if (station is IItem && station.View is ICanGetViewPosition itemView)
                        Global.Canvas.SetDrawOffset(itemView.GetViewPosition());

                    // The previous canvas selection is cleared, so only this station's view ends
                    // up selected.
                    Global.Canvas.ItemSelecttion.Clear();
                    Global.Canvas.ItemSelecttion.Add(station.View);

                }
            }





        }
        private void TaskViewerFinishedListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void TaskViewerFinishedListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void BorderFinished_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Maps the clicked button's Name back to a top filter mode. A name that matches none of
        /// the five leaves the mode unchanged and skips the redraw.
        /// </summary>
        private void Btn_Top_Click(object sender, RoutedEventArgs e)
        {
            var fbutton = sender as FButton;
            if (fbutton.Name == "Btn_Top_All") TopViewMode = FocusModeEnum.All;
            else if (fbutton.Name == "Btn_Top_Delivery") TopViewMode = FocusModeEnum.Delivery;
            else if (fbutton.Name == "Btn_Top_Storage") TopViewMode = FocusModeEnum.Storage;
            else if (fbutton.Name == "Btn_Top_ImmDelivery") TopViewMode = FocusModeEnum.ImmDelivery;
            else if (fbutton.Name == "Btn_Top_Transfer") TopViewMode = FocusModeEnum.Transfer;
        }
        /// <summary>
        /// Bottom-panel version of Btn_Top_Click; the button names must use the "Btn_Bottom_"
        /// prefix.
        /// </summary>
        private void Btn_Bottom_Click(object sender, RoutedEventArgs e)
        {
            var fbutton = sender as FButton;
            if (fbutton.Name == "Btn_Bottom_All") BottomViewMode = FocusModeEnum.All;
            else if (fbutton.Name == "Btn_Bottom_Delivery") BottomViewMode = FocusModeEnum.Delivery;
            else if (fbutton.Name == "Btn_Bottom_Storage") BottomViewMode = FocusModeEnum.Storage;
            else if (fbutton.Name == "Btn_Bottom_ImmDelivery") BottomViewMode = FocusModeEnum.ImmDelivery;
            else if (fbutton.Name == "Btn_Bottom_Transfer") BottomViewMode = FocusModeEnum.Transfer;
        }

        /// <summary>
        /// Toggles always-on-top. A pinned window is drawn at 85% opacity and restored to full
        /// opacity when unpinned; the button icon is swapped between two glyphs to show the state.
        /// </summary>
        private void TopMostChanged(object sender, RoutedEventArgs e)
        {
            this.Topmost = !Topmost;

            if (this.Topmost)
            {
                this.Opacity = 0.85;
                Btn_TopMostChanged.FIcon3 = "\ue966";
            }
            else
            {
                this.Opacity = 1;
                Btn_TopMostChanged.FIcon3 = "\ue70b";
            }
        }
    }
}
