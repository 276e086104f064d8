
/*
 * Shows a window listing the communication packets recorded for one owner model, taken from the
 * monitor managers of that model's communication media. When any medium is checked, the view is in
 * merged mode: packets from every checked medium's manager are gathered into Packets, sorted
 * newest first, and new records arrive through NewPacketRecordEvent. When none is checked, the
 * packet list and count bind directly to the indexer of the selected medium's manager, keyed by
 * the model's ID. Run, pause, clear, filter and direction actions apply to every checked manager
 * and then rebuild through RefreshSelecttedCommuPackets, or apply to the selected medium and
 * rebind. The rest handles dragging, closing, minimising and a work-area maximise toggle.
 */
using BradeZo.Dispatch;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.UControl;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// CommuMonitorViewer.xaml 的交互逻辑
    /// </summary>
    public partial class CommuMonitorViewer : Window
    {
        /// <summary>
        /// The owner whose packets are shown. It is passed to every manager call and compared with
        /// each incoming packet's device, and its ID forms the single-mode binding path.
        /// </summary>
        public BradeZo.Model.Commu.ICommuOwner Model { get; set; }
        /// <summary>
        /// Holds the selection from before the latest SelectionChanged, so the packet view is
        /// rebuilt only when the selection really changes.
        /// </summary>
        ICommuMedia selecttedCommuPrev = null;
        ICommuMedia selecttedCommu = null;
        /// <summary>
        /// Media whose check box is ticked. A non-zero count switches every action into merged mode
        /// and decides which branch each handler takes.
        /// </summary>
        SafeList<ICommuMedia> selecttedCommus = new SafeList<ICommuMedia>();

        /// <summary>
        /// Merged, newest-first packet list used only in merged mode. It is cleared on each refresh
        /// and on unload.
        /// </summary>
        public SafeListObserverable<IPacketMonitor> Packets { get; set; } = new SafeListObserverable<IPacketMonitor>();
        /// <summary>
        /// Guards Packets across the refresh, the new-packet handler and unload, which can touch it
        /// from different threads.
        /// </summary>
        readonly object lockPackets = new object();

        /// <summary>
        /// Last filter picked in LV_Filters. Delete and Clear Filter reset it to null afterwards.
        /// </summary>
        PacketParse selecttedPacketParse = null;

        /// <summary>
        /// An Elevator is monitored through its ElevatorConfig. Any other item is used as the owner
        /// itself.
        /// </summary>
        public CommuMonitorViewer(BradeZo.Items.Item item)
        {
            InitializeComponent();
            if (item is Items.Elevator elevator)
                Model = elevator.ElevatorConfig;
            else
                Model = item;
        }

        private void LV_Commus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the tree,
            // before LV_Commus has been assigned.
            if (LV_Commus == null)
                return;

            // Reselecting the same medium, or clearing the selection twice, skips the rebuild.
            selecttedCommuPrev = selecttedCommu;
            selecttedCommu = LV_Commus.SelectedItem as ICommuMedia;
            if (selecttedCommuPrev != selecttedCommu)
                RefreshSelecttedCommuPackets();
        }
        /// <summary>
        /// Rebuilds the packet view for the current mode. In merged mode it pulls GetPackets(Model)
        /// from every checked manager. In single mode it binds the list, filter list and total
        /// count to the selected manager and syncs the Run and Pause buttons from its
        /// PacketControl.
        /// </summary>
        public void RefreshSelecttedCommuPackets()
        {
            lock (lockPackets)
            {
                // Cleared in both modes, so stale merged packets never remain once single mode
                // takes over.
                Packets.Clear();
                // The checked list takes priority: while it holds any medium, the selected medium
                // is ignored here.
                if (selecttedCommus.Count > 0)
                {
                    List<IPacketMonitor> packets = new List<IPacketMonitor>();
                    foreach (var commu in selecttedCommus)
                    {
                        // Null media, or media without a protocol or manager, are skipped, so one
                        // of them never stops the others from loading.
                        if (commu?.Protocol?.MonitorManager == null) continue;

                        IPacketMonitorManager monitorManager = commu.Protocol.MonitorManager;
                        var temps = monitorManager.GetPackets(Model);
                        if (temps != null)
                            packets.AddRange(temps);
                    }

                    // Sorts newest first across all media. For example, records at times 5, 9 and
                    // 7 from two managers end up ordered 9, 7, 5. New arrivals are inserted at
                    // index 0, which keeps this order.
                    IOrderedEnumerable<IPacketMonitor> packetByOrder = packets.OrderByDescending(x => x.RecordTime);
                    Packets.AddRange(packetByOrder);
                    // Removes whatever binding the other mode or a previous medium left on the
                    // control before the new one is attached. The same pattern is used for each
                    // control below.
                    BindingOperations.ClearAllBindings(LB_Packets);
                    LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Packets") { Source = this, Mode = BindingMode.OneWay });
                    BindingOperations.ClearAllBindings(TBK_TotalCount);
                    TBK_TotalCount.SetBinding(TextBlock.TextProperty, new Binding("Packets.Count") { Source = this, Mode = BindingMode.OneWay, StringFormat = "共计 {0} 条" });
                }
                else
                {
                    // With nothing checked and no medium selected, the controls keep their
                    // previous bindings.
                    if (selecttedCommu?.Protocol?.MonitorManager != null)
                    {
                        PacketControl packetControl = selecttedCommu?.Protocol?.MonitorManager.GetPacketControl(Model);
                        if (packetControl != null)
                        {
                            // Run is enabled only while showing is paused, and Pause only while it
                            // runs, so exactly one of the two buttons is enabled.
                            Btn_Run.IsEnabled = packetControl.Pause;
                            Btn_Pause.IsEnabled = !packetControl.Pause;
                        }
                        BindingOperations.ClearAllBindings(LB_Packets);
                        // The path indexes the manager by the model's ID as text. An ID of 12
                        // gives the path "[12]", and "[12].Count" feeds the total below.
                        LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding($"[{Model.ID.ToString()}]") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay });
                        BindingOperations.ClearAllBindings(LV_Filters);
                        // The filter list is bound only in single mode, to the selected manager's
                        // ParseManager.
                        LV_Filters.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("FilterParses") { Source = selecttedCommu.Protocol.MonitorManager.ParseManager, Mode = BindingMode.OneWay });
                        BindingOperations.ClearAllBindings(TBK_TotalCount);
                        TBK_TotalCount.SetBinding(TextBlock.TextProperty, new Binding($"[{Model.ID.ToString()}].Count") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay, StringFormat = "共计 {0} 条" });
                    }
                }
            }
        }
        /// <summary>
        /// Called by the managers of checked media. Only packets whose device is this window's
        /// Model are added; packets with a null DevInfo are dropped.
        /// </summary>
        private void MonitorManager_NewPacketRecordEvent(object sender, NewPacketRecordEventArgs e)
        {
            lock (lockPackets)
            {
                var packet = e.Packet;
                // Compares the packet's device with Model by plain equality on the owner.
                if (packet.DevInfo != null && packet.DevInfo.Dev == Model)
                {
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        Packets.Insert(0, packet);
                    });
                }
            }
        }

        /// <summary>
        /// Makes the custom title border drag the window. Marking the event handled stops it from
        /// reaching elements further up.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            // DragMove returns once the button is released. This synthetic MouseLeftButtonUp lets
            // release handlers on the window still run.
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The media list binds to the model's Commus. Check-box events are wired only after load,
        /// so an initial check state applied during InitializeComponent does not trigger
        /// SetDirection.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LV_Commus.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Commus") { Source = Model, Mode = BindingMode.OneWay });

            // Checked and Unchecked share one handler, because GetDirection reads both boxes each
            // time.
            CBK_Transmit.Checked += CBK_Transmit_Checked;
            CBK_Transmit.Unchecked += CBK_Transmit_Checked;
            CBK_Receive.Checked += CBK_Receive_Checked;
            CBK_Receive.Unchecked += CBK_Receive_Checked;
        }
        /// <summary>
        /// Detaches this window from every checked manager so no more packets are delivered to it,
        /// then empties the merged list.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            lock (lockPackets)
            {
                if (selecttedCommus.Count > 0)
                {
                    foreach (var commu in selecttedCommus)
                    {
                        if (commu?.Protocol?.MonitorManager == null) continue;

                        // Uses the same null checks as the subscription in Commu_Checked, so only
                        // media that were subscribed are unsubscribed.
                        commu.Protocol.MonitorManager.NewPacketRecordEvent -= MonitorManager_NewPacketRecordEvent;
                    }
                }

                Packets.Clear();
            }
        }

        private void LB_Packets_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void LB_Packets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Resumes showing for Model. In merged mode it resumes every checked manager and rebuilds.
        /// Otherwise it resumes the selected manager and rebinds the list to its indexer.
        /// </summary>
        private void Btn_Run_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedCommus.Count > 0)
            {
                foreach (var commu in selecttedCommus)
                {
                    if (commu?.Protocol?.MonitorManager == null) continue;

                    commu.Protocol.MonitorManager.PauseShow(Model, false);
                    PacketControl packetControl = commu?.Protocol?.MonitorManager.GetPacketControl(Model);
                    if (packetControl != null)
                    {
                        // Inside the loop, the buttons end up reflecting the last manager that
                        // returned a PacketControl.
                        Btn_Run.IsEnabled = packetControl.Pause;
                        Btn_Pause.IsEnabled = !packetControl.Pause;
                    }
                }
                RefreshSelecttedCommuPackets();
            }
            else
            {
                if (selecttedCommu != null)
                {
                    selecttedCommu.Protocol?.MonitorManager.PauseShow(Model, false);
                    BindingOperations.ClearAllBindings(LB_Packets);
                    // Rebinding makes the list pick up the manager's current collection for this
                    // model after resuming.
                    LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding($"[{Model.ID.ToString()}]") { Source = selecttedCommu.Protocol?.MonitorManager, Mode = BindingMode.OneWay });
                    PacketControl packetControl = selecttedCommu?.Protocol?.MonitorManager.GetPacketControl(Model);
                    if (packetControl != null)
                    {
                        Btn_Run.IsEnabled = packetControl.Pause;
                        Btn_Pause.IsEnabled = !packetControl.Pause;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Btn_Run_Click with PauseShow(Model, true). The button states are again taken
        /// from each manager's PacketControl.
        /// </summary>
        private void Btn_Pause_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedCommus.Count > 0)
            {
                foreach (var commu in selecttedCommus)
                {
                    if (commu?.Protocol?.MonitorManager == null) continue;

                    commu.Protocol.MonitorManager.PauseShow(Model, true);
                    PacketControl packetControl = commu?.Protocol?.MonitorManager.GetPacketControl(Model);
                    if (packetControl != null)
                    {
                        Btn_Run.IsEnabled = packetControl.Pause;
                        Btn_Pause.IsEnabled = !packetControl.Pause;
                    }
                }
                RefreshSelecttedCommuPackets();
            }
            else
            {
                if (selecttedCommu != null)
                {
                    selecttedCommu.Protocol?.MonitorManager.PauseShow(Model, true);
                    BindingOperations.ClearAllBindings(LB_Packets);
                    LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding($"[{Model.ID.ToString()}]") { Source = selecttedCommu.Protocol?.MonitorManager, Mode = BindingMode.OneWay });
                    PacketControl packetControl = selecttedCommu?.Protocol?.MonitorManager.GetPacketControl(Model);
                    if (packetControl != null)
                    {
                        Btn_Run.IsEnabled = packetControl.Pause;
                        Btn_Pause.IsEnabled = !packetControl.Pause;
                    }
                }
            }
        }

        /// <summary>
        /// Deselection is ignored, so the last chosen filter stays in selecttedPacketParse until
        /// Delete or Clear Filter resets it.
        /// </summary>
        private void LV_Filters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_Filters.SelectedItem == null)
                return;

            selecttedPacketParse = LV_Filters.SelectedItem as PacketParse;
        }

        /// <summary>
        /// Clears this model's records in the managers, but only after the user answers Yes in the
        /// warning box.
        /// </summary>
        private void Btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否清除所有报文记录注意该操作不可恢复".Map(), "严重警告".Map(), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (selecttedCommus.Count > 0)
                {
                    foreach (var commu in selecttedCommus)
                    {
                        if (commu?.Protocol?.MonitorManager == null) continue;

                        commu?.Protocol.MonitorManager.Clear(Model);
                    }
                    // Rebuilds the merged list from the now-cleared managers.
                    RefreshSelecttedCommuPackets();
                }
                else
                {
                    // In single mode, no rebind follows, because the list is already bound to the
                    // selected manager's indexer.
                    if (selecttedCommu != null)
                        selecttedCommu.Protocol.MonitorManager.Clear(Model);
                }
            }
        }

        /// <summary>
        /// Context-menu action on a packet row. The row's packet comes from the menu item's
        /// DataContext, and rows without a packet are ignored.
        /// </summary>
        private void MI_Filter_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)e.Source;
            IPacketMonitor packet = menuItem.DataContext as IPacketMonitor;
            if (packet == null)
                return;

            // Marks the packet's main parse as a filter. FilterChanged(Model) then tells each
            // affected manager that the filter set for this model changed.
            if (packet.MainParsed != null)
                packet.MainParsed.Filter = true;

            if (selecttedCommus.Count > 0)
            {
                foreach (var commu in selecttedCommus)
                {
                    if (commu?.Protocol?.MonitorManager == null) continue;

                    commu.Protocol.MonitorManager.FilterChanged(Model);
                }
                RefreshSelecttedCommuPackets();
            }
            else
            {
                if (selecttedCommu != null)
                {
                    selecttedCommu.Protocol.MonitorManager.FilterChanged(Model);
                    BindingOperations.ClearAllBindings(LB_Packets);
                    LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding($"[{Model.ID.ToString()}]") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay });
                    BindingOperations.ClearAllBindings(TBK_TotalCount);
                    TBK_TotalCount.SetBinding(TextBlock.TextProperty, new Binding($"[{Model.ID.ToString()}].Count") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay, StringFormat = "共计 {0} 条" });
                }
            }
        }
        /// <summary>
        /// Maps the two direction check boxes onto DirectionEnum. Both ticked gives Both, only
        /// Transmit gives Transmit, only Receive gives Receive, and neither gives None.
        /// </summary>
        public BradeZo.Model.Commu.DirectionEnum GetDirection()
        {
            BradeZo.Model.Commu.DirectionEnum direction = BradeZo.Model.Commu.DirectionEnum.None;
            // Returns None if either box is missing or in the indeterminate (null) state, so the
            // .Value reads below never see null.
            if (CBK_Transmit == null || CBK_Receive == null || CBK_Transmit.IsChecked == null || CBK_Receive.IsChecked == null)
                return direction;

            if ((CBK_Transmit.IsChecked.Value) && (CBK_Receive.IsChecked.Value))
                direction = BradeZo.Model.Commu.DirectionEnum.Both;
            else if ((CBK_Transmit.IsChecked.Value) && (!CBK_Receive.IsChecked.Value))
                direction = BradeZo.Model.Commu.DirectionEnum.Transmit;
            else if ((!CBK_Transmit.IsChecked.Value) && (CBK_Receive.IsChecked.Value))
                direction = BradeZo.Model.Commu.DirectionEnum.Receive;
            else if ((!CBK_Transmit.IsChecked.Value) && (!CBK_Receive.IsChecked.Value))
                direction = BradeZo.Model.Commu.DirectionEnum.None;

            return direction;
        }
        /// <summary>
        /// Pushes the combined direction to every checked manager and rebuilds, or to the selected
        /// manager and rebinds the list and count.
        /// </summary>
        private void CBK_Transmit_Checked(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.Commu.DirectionEnum direction = GetDirection();
            if (selecttedCommus.Count > 0)
            {
                foreach (var commu in selecttedCommus)
                {
                    if (commu?.Protocol?.MonitorManager == null) continue;

                    commu.Protocol.MonitorManager.SetDirection(Model, direction);
                }
                RefreshSelecttedCommuPackets();
            }
            else
            {
                if (selecttedCommu != null)
                {
                    selecttedCommu.Protocol.MonitorManager.SetDirection(Model, direction);
                    BindingOperations.ClearAllBindings(LB_Packets);
                    LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding($"[{Model.ID.ToString()}]") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay });
                    BindingOperations.ClearAllBindings(TBK_TotalCount);
                    TBK_TotalCount.SetBinding(TextBlock.TextProperty, new Binding($"[{Model.ID.ToString()}].Count") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay, StringFormat = "共计 {0} 条" });
                }
            }
        }
        /// <summary>
        /// Same steps as CBK_Transmit_Checked. Either box changing recomputes the direction from
        /// both.
        /// </summary>
        private void CBK_Receive_Checked(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.Commu.DirectionEnum direction = GetDirection();
            if (selecttedCommus.Count > 0)
            {
                foreach (var commu in selecttedCommus)
                {
                    if (commu?.Protocol?.MonitorManager == null) continue;

                    commu.Protocol.MonitorManager.SetDirection(Model, direction);
                }
                RefreshSelecttedCommuPackets();
            }
            else
            {
                if (selecttedCommu != null)
                {
                    selecttedCommu.Protocol.MonitorManager.SetDirection(Model, direction);
                    BindingOperations.ClearAllBindings(LB_Packets);
                    LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding($"[{Model.ID.ToString()}]") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay });
                    BindingOperations.ClearAllBindings(TBK_TotalCount);
                    TBK_TotalCount.SetBinding(TextBlock.TextProperty, new Binding($"[{Model.ID.ToString()}].Count") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay, StringFormat = "共计 {0} 条" });
                }
            }
        }

        /// <summary>
        /// Turns off the chosen filter, notifies the managers for Model, refreshes the view, and
        /// forgets the choice.
        /// </summary>
        private void Btn_DeleteFilter_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedPacketParse == null)
                return;

            selecttedPacketParse.Filter = false;
            if (selecttedCommus.Count > 0)
            {
                foreach (var commu in selecttedCommus)
                {
                    if (commu?.Protocol?.MonitorManager == null) continue;

                    commu.Protocol.MonitorManager.FilterChanged(Model);
                }
                RefreshSelecttedCommuPackets();
            }
            else
            {
                if (selecttedCommu != null)
                {
                    selecttedCommu.Protocol.MonitorManager.FilterChanged(Model);
                    BindingOperations.ClearAllBindings(LB_Packets);
                    LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding($"[{Model.ID.ToString()}]") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay });
                    BindingOperations.ClearAllBindings(TBK_TotalCount);
                    TBK_TotalCount.SetBinding(TextBlock.TextProperty, new Binding($"[{Model.ID.ToString()}].Count") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay, StringFormat = "共计 {0} 条" });
                }
            }
            // Reset so a second click without a new selection does nothing.
            selecttedPacketParse = null;
        }

        /// <summary>
        /// Turns off every filter of each relevant manager's ParseManager, notifies the managers,
        /// and refreshes the view.
        /// </summary>
        private void Btn_ClearFilter_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedCommus.Count > 0)
            {
                foreach (var commu in selecttedCommus)
                {
                    if (commu?.Protocol?.MonitorManager == null) continue;

                    // Iterates a copied list rather than FilterParses itself while each Filter
                    // flag is changed.
                    var packetParses = commu.Protocol.MonitorManager.ParseManager.FilterParses.ToList();
                    foreach (var packetParse in packetParses)
                    {
                        packetParse.Filter = false;
                    }
                    commu.Protocol.MonitorManager.FilterChanged(Model);
                }
                RefreshSelecttedCommuPackets();
            }
            else
            {
                if (selecttedCommu != null)
                {
                    var packetParses = selecttedCommu.Protocol.MonitorManager.ParseManager.FilterParses.ToList();
                    foreach (var packetParse in packetParses)
                    {
                        packetParse.Filter = false;
                    }
                    selecttedCommu.Protocol.MonitorManager.FilterChanged(Model);
                    BindingOperations.ClearAllBindings(LB_Packets);
                    LB_Packets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding($"[{Model.ID.ToString()}]") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay });
                    BindingOperations.ClearAllBindings(TBK_TotalCount);
                    TBK_TotalCount.SetBinding(TextBlock.TextProperty, new Binding($"[{Model.ID.ToString()}].Count") { Source = selecttedCommu.Protocol.MonitorManager, Mode = BindingMode.OneWay, StringFormat = "共计 {0} 条" });
                }
            }
            selecttedPacketParse = null;
        }

        /// <summary>
        /// Handles both ticking and unticking a medium's check box. The medium is taken from the
        /// box's DataContext.
        /// </summary>
        private void Commu_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)e.Source;
            ICommuMedia commu = checkBox.DataContext as ICommuMedia;
            // An indeterminate (null) state counts as unticked.
            if (checkBox.IsChecked.GetValueOrDefault())
            {
                // Adds first, so the refresh runs in merged mode and loads the stored packets. The
                // subscription after it then supplies later packets through the event handler. A
                // null medium is still added; the loops skip it through their null checks.
                selecttedCommus.Add(commu);
                RefreshSelecttedCommuPackets();
                if (commu?.Protocol?.MonitorManager != null)
                    commu.Protocol.MonitorManager.NewPacketRecordEvent += MonitorManager_NewPacketRecordEvent;
            }
            else
            {
                // When the last medium is removed, the refresh falls back to single mode on the
                // medium selected in LV_Commus.
                selecttedCommus.Remove(commu);
                RefreshSelecttedCommuPackets();
                if (commu?.Protocol?.MonitorManager != null)
                    commu.Protocol.MonitorManager.NewPacketRecordEvent -= MonitorManager_NewPacketRecordEvent;
            }
        }

        /// <summary>
        /// Copies the packet row's StringShow text to the clipboard.
        /// </summary>
        private void MI_Copy_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)e.Source;
            IPacketMonitor packet = menuItem.DataContext as IPacketMonitor;
            if (packet == null)
                return;

            WindowsClipboard.SetText(packet.StringShow);
        }

        private void Btn_Export_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Single shared converter instances, created once as statics and shared by every window of
        /// this type.
        /// </summary>
        public static PacketTypeToBackgroundConverter PacketTypeToBackgroundConverter { get; set; } = new PacketTypeToBackgroundConverter();
        public static StringToVisibilityConverter StringToVisibilityConverter { get; set; } = new StringToVisibilityConverter();


        /// <summary>
        /// True while the window fills the work area through Max. It decides whether the next click
        /// fills the work area or restores the saved bounds.
        /// </summary>
        public bool MaxFlag { get; set; }
        /// <summary>
        /// Bounds saved just before filling the work area. Width and height are taken from
        /// ActualWidth and ActualHeight.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between filling SystemParameters.WorkArea and the saved bounds, using explicit
        /// position and size rather than the Maximized state.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            // Forcing the Normal state first makes the Left, Top, Width and Height set below take
            // effect. It also undoes a Minimized state.
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                // Fills the work area, which excludes the taskbar, instead of the full screen.
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds fill the work area, restoring them would refill it. So it
                // falls back to 800×600, centred. On a 1920×1040 work area that gives Left = 960 −
                // 400 = 560 and Top = 520 − 300 = 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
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
    }

}
