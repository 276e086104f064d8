/*
 * Edits a station's simulated consumption entries in a borderless WPF window. The left list
 * mirrors Station.Sim_ConsumeInfos.Infos. Selecting or adding an entry makes it CurrentInfo, whose
 * ConsumeInfos cargo pairs fill LV_ConsumeInfos. Both lists are filled by hand and then kept in
 * step by CollectionChanged handlers, not by binding. Values typed into the row controls reach the
 * pairs only when SaveInfo_Click walks the row containers and finds their controls by Tag. Station
 * must be set before the window loads.
 */
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Items.CargoSystem.Windows
{
    /// <summary>
    /// SimConsumeInfoConfig.xaml 的交互逻辑
    /// </summary>
    public partial class SimConsumeInfoConfig : Window
    {
        /// <summary>
        /// The entry being edited. It may be a new one that is not in
        /// Station.Sim_ConsumeInfos.Infos until it is saved. The ConsumeInfos handler is moved each
        /// time this changes.
        /// </summary>
        public Station.ConsumeInfo CurrentInfo { get; set; } = null;
        public SimConsumeInfoConfig()
        {
            InitializeComponent();
        }
        public Station Station { get; set; }
        public System.Action Exit { get; set; }
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // Items are added one by one rather than through ItemsSource, so
            // Infos_CollectionChanged can add and remove them directly. Only Add and Remove
            // actions are mirrored; other actions leave the list as it was.
            foreach (var i in Station.Sim_ConsumeInfos.Infos)
            {
                this.LV_Infos.Items.Add(i);
            }
            this.Station.Sim_ConsumeInfos.Infos.CollectionChanged += Infos_CollectionChanged;
        }
        private void Infos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object i in e.NewItems)
                {
                    LV_Infos.Items.Add(i);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object i in e.OldItems)
                {
                    LV_Infos.Items.Remove(i);
                }
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Lets the owner react when the window's content unloads.
            Exit?.Invoke();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns once the button is released. A left-button-up event is then raised
            // on the window, so handlers listening for MouseLeftButtonUp still see the release.
            e.Handled = true;
            DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        /// <summary>
        /// True while Max has stretched the window over the work area. WindowState stays Normal in
        /// that case, so this flag is the only record of it.
        /// </summary>
        public bool MaxFlag
        {
            get;
            set;
        }
        /// <summary>
        /// Bounds saved by Max just before it stretches the window, and used to restore it.
        /// </summary>
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Max(object sender, RoutedEventArgs e)
        {
            // The window is put back to Normal first, so the Left/Top/Width/Height written below
            // take effect.
            this.WindowState = WindowState.Normal;
            if (MaxFlag == false)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                // ActualWidth and ActualHeight are the rendered size, so restoring them reproduces
                // what was on screen.
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;
                // WorkArea is the screen area outside the taskbar, so this fills the screen
                // without covering it.
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;

            }
            else
            {
                // If the saved bounds exactly fill the work area, it falls back to 800x600
                // centred. On a 1920x1040 work area that gives Left 560 and Top 220. Otherwise the
                // bounds saved before maximising are restored.
                if (leftPrev == SystemParameters.WorkArea.Left &&
                    topPrev == SystemParameters.WorkArea.Top &&
                    heightPrev == SystemParameters.WorkArea.Height &&
                    widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - Height / 2;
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

        private void LV_Infos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, so CurrentInfo keeps the previous entry.
            if (this.LV_Infos.SelectedItem != null)
            {
                if (CurrentInfo != null)
                {
                    // The old entry's handler is detached so its later changes no longer reach the
                    // right-hand list.
                    CurrentInfo.ConsumeInfos.CollectionChanged -= ConsumeInfos_CollectionChanged;
                }
                CurrentInfo = this.LV_Infos.SelectedItem as Station.ConsumeInfo;
                this.main_Border.IsEnabled = true;
                // The list is filled before subscribing, so items already present are not added
                // twice.
                RefreshView();
                CurrentInfo.ConsumeInfos.CollectionChanged += ConsumeInfos_CollectionChanged;
                // The interval box is only filled here. Add_Click leaves whatever text was there
                // before.
                this.TB_Interval.Text = CurrentInfo.ConsumeInterval.ToString();

            }
        }
        ///tagName 用作匹配算法
        public static T FindElementByTag<T>(object ele, string tagName) where T : FrameworkElement
        {
            // Depth-first search of the visual tree below ele for the first element of type T
            // whose Tag equals tagName. It returns null when nothing matches. ele itself is not
            // tested, only its descendants.
            if (ele is not FrameworkElement)
            {
                return default;
            }
            var temp = ele as FrameworkElement;
            T retval = default;
            var cnum = VisualTreeHelper.GetChildrenCount(temp);

            for (int i = 0; i < cnum; i++)
            {
                ///这个父控件是T类型的，并且tag是我们需要的，就返回
                if (VisualTreeHelper.GetChild(temp, i) is not FrameworkElement el)
                {
                    continue;
                }

                if (el is T)
                {
                    // Equals needs a Tag holding the same string. A T child that does not match is
                    // still searched below.
                    if (el.Tag?.Equals(tagName) ?? false)
                    {
                        retval = (T)el;
                        break;
                    }
                }
                // The first non-null result from a child's subtree ends the loop, so later
                // siblings are not visited.
                retval = FindElementByTag<T>(el, tagName);
                if (retval != null)
                {
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Last pair selected in the right-hand list, used by Delete_Click_ConsumeInfo. It is not
        /// cleared when the selection goes away.
        /// </summary>
        private Station.CargoConsumePair Selected_ConsumeInfo = null;

        private void LV_ConsumeInfos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.LV_ConsumeInfos.SelectedItem != null)
            {
                Selected_ConsumeInfo = LV_ConsumeInfos.SelectedItem as Station.CargoConsumePair;
            }
        }
        private void SaveInfo_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentInfo != null)
            {
                // Pairs are collected here and removed after the loop. Removing one fires
                // ConsumeInfos_CollectionChanged, which edits LV_ConsumeInfos.Items while it is
                // being enumerated.
                List<Station.CargoConsumePair> needDeleteInfols = new List<Station.CargoConsumePair>();
                foreach (var i in this.LV_ConsumeInfos.Items)
                {
                    var ele = i as Station.CargoConsumePair;
                    // ContainerFromItem gives null for a row with no generated container. Such a
                    // pair keeps its stored values.
                    var r = this.LV_ConsumeInfos.ItemContainerGenerator.ContainerFromItem(i) as ListViewItem;
                    if (r != null)
                    {
                        var r_combobox = FindElementByTag<ComboBox>(r, "CB_CargoName");
                        if (r_combobox != null) ele.CargoName = r_combobox.Text;
                        // A pair with no cargo name is dropped on save.
                        if (string.IsNullOrEmpty(ele.CargoName))
                        {
                            needDeleteInfols.Add(ele);
                        }
                        else
                        {
                            var r_input = FindElementByTag<TextBox>(r, "TB_Quanlity");
                            if (r_input != null)
                            {
                                // Text that is not numeric keeps the stored quantity. A result of
                                // zero or less becomes 1, so "-3" gives 1 and so does "abc" when
                                // the stored value is 0.
                                if (CoreHelper.isNumber(r_input.Text))
                                    ele.Quanlity = Convert.ToDouble(r_input.Text);
                            }
                            if (ele.Quanlity <= 0)
                                ele.Quanlity = 1;


                            var r_combobox2 = FindElementByTag<ComboBox>(r, "CB_GetArea");
                            if (r_combobox2 != null) ele.GetArea = r_combobox2.Text;
                            // A null area is normalised to an empty string.
                            if (ele.GetArea == null)
                                ele.GetArea = "";
                        }
                    }
                }
                foreach (var i in needDeleteInfols)
                {
                    CurrentInfo.ConsumeInfos.Remove(i);
                }

                // The interval follows the same rule: "0.5" becomes 1, and "abc" keeps the old
                // value before the clamp.
                if (CoreHelper.isNumber(this.TB_Interval.Text)) CurrentInfo.ConsumeInterval = Convert.ToDouble(this.TB_Interval.Text);
                if (CurrentInfo.ConsumeInterval <= 1) CurrentInfo.ConsumeInterval = 1;

                // Deletions above are already applied when this check returns. A new entry left
                // with no pairs is not added to Infos.
                if (CurrentInfo.ConsumeInfos?.Count == 0)
                {
                    MessageBox.Show(CoreHelper.Map("没有配置消耗货物配置无效"));
                    return;
                }

                // The Contains check stops the same entry from being added twice. Adding fires
                // Infos_CollectionChanged, which shows the entry in LV_Infos.
                if (!Station.Sim_ConsumeInfos.Infos.Contains(CurrentInfo))
                    Station.Sim_ConsumeInfos.Infos.Add(CurrentInfo);
                CurrentInfo.Name = "";
            }
        }

        private void Add_Click_ConsumeInfo(object sender, RoutedEventArgs e)
        {
            // The blank pair reaches the list through ConsumeInfos_CollectionChanged. It is
            // dropped on save unless a cargo name is chosen.
            CurrentInfo.ConsumeInfos.Add(new Station.CargoConsumePair());
        }

        private void Delete_Click_ConsumeInfo(object sender, RoutedEventArgs e)
        {
            if (Selected_ConsumeInfo != null)
            {
                if (CurrentInfo != null)
                {
                    if (MessageBox.Show(CoreHelper.Map("请问是否删除该项目不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // The row leaves LV_ConsumeInfos through ConsumeInfos_CollectionChanged.
                        this.CurrentInfo.ConsumeInfos.Remove(Selected_ConsumeInfo);
                    }
                }
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentInfo != null)
            {
                // The previous entry is detached. The new one below stays unsaved until
                // SaveInfo_Click adds it to Infos.
                CurrentInfo.ConsumeInfos.CollectionChanged -= ConsumeInfos_CollectionChanged;
                CurrentInfo = null;

            }
            CurrentInfo = new Station.ConsumeInfo();
            this.main_Border.IsEnabled = true;
            RefreshView();
            CurrentInfo.ConsumeInfos.CollectionChanged += ConsumeInfos_CollectionChanged;
        }
        public void RefreshView()
        {
            // The list is rebuilt from CurrentInfo. When CurrentInfo is null, the list is left
            // empty.
            this.LV_ConsumeInfos.Items?.Clear();
            if (CurrentInfo != null)
            {
                foreach (var i in CurrentInfo.ConsumeInfos)
                {
                    this.LV_ConsumeInfos.Items.Add(i);
                }
            }
        }
        private void ConsumeInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems?.Count > 0)
                {
                    foreach (object i in e.NewItems)
                    {
                        this.LV_ConsumeInfos.Items.Add(i);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object i in e.OldItems)
                {
                    this.LV_ConsumeInfos.Items.Remove(i);
                }
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentInfo != null)
            {
                if (MessageBox.Show(CoreHelper.Map("请问是否删除该项目不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The entry leaves LV_Infos through Infos_CollectionChanged. CurrentInfo and
                    // its pairs stay on screen, and a later save finds it missing from Infos and
                    // adds it again.
                    this.Station.Sim_ConsumeInfos.Infos.Remove(CurrentInfo);
                }
            }
        }

        private void GotFocus(object sender, RoutedEventArgs e)
        {
            // Walks up from the focused control to the row that holds it and selects that row.
            // This way the row being edited becomes the selection that the delete handlers act on.
            var h = sender as Control;

            var ele = VisualTreeHelper.GetParent(h);
            while (ele is not ListBoxItem)
            {
                ele = VisualTreeHelper.GetParent(ele);
            }
            var l = ele as ListBoxItem;
            l.IsSelected = true;
        }
        private void ComboBox_Loaded_Name(object sender, RoutedEventArgs e)
        {
            var combobox = sender as ComboBox;
            // Name choices are the cargo names joined with the container names. Union drops
            // duplicates.
            combobox.ItemsSource = CargoInfoCollection.Instance.CargoInfos.Select(x=>x.Name).Union(CargoInfoCollection.Instance.ContainerInfos.Select(x=>x.Name)).ToList();
            var he = combobox.DataContext as Station.CargoProducePair;
            combobox.SelectedItem = he.CargoName;

        }
        private void ComboBox_Loaded_Area(object sender, RoutedEventArgs e)
        {
            var combobox = sender as ComboBox;
            // Area choices are the names of Station's cargo areas.
            combobox.ItemsSource = Station?.CargoAreas.Select(x => x.Name).ToList();
            var he = combobox.DataContext as Station.CargoProducePair;
            combobox.SelectedItem = he.PlaceArea;
            
        }
        private void ComboBox_Loaded_Name2(object sender, RoutedEventArgs e)
        {
            var combobox = sender as ComboBox;
            // The consume-pair version: the combo box starts on the row's CargoName.
            combobox.ItemsSource = CargoInfoCollection.Instance.CargoInfos.Select(x => x.Name).Union(CargoInfoCollection.Instance.ContainerInfos.Select(x => x.Name)).ToList();
            var he = combobox.DataContext as Station.CargoConsumePair;
            combobox.SelectedItem = he.CargoName;

        }
        private void ComboBox_Loaded_Area2(object sender, RoutedEventArgs e)
        {
            var combobox = sender as ComboBox;
            // The area choices match ComboBox_Loaded_Area, and the combo box starts on the row's
            // GetArea.
            combobox.ItemsSource = Station?.CargoAreas.Select(x => x.Name).ToList();
            var he = combobox.DataContext as Station.CargoConsumePair;
            combobox.SelectedItem = he.GetArea;
        }
    }
}
