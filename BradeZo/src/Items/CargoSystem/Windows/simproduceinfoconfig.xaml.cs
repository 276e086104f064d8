/*
 * Window for editing a station's simulated produce and consume cargo settings. The top list
 * mirrors Station.Sim_ProduceCargoInfos.Infos, and choosing an entry or pressing Add makes it
 * CurrentInfo, whose ProduceInfos and ConsumeInfos rows fill the two lower lists. The lists follow
 * their collections through CollectionChanged handlers, so the add and delete buttons change the
 * collections rather than the ListView items. Row values live in each row's template controls,
 * found by Tag, and are copied into the pair objects only when SaveInfo_Click runs. Station must
 * be set before the window loads, and a new entry joins the station only when saved with at least
 * one named produce row.
 */
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static BradeZo.Items.Station;
using MessageBox = System.Windows.MessageBox;

namespace BradeZo.Items.CargoSystem.Windows
{
    /// <summary>
    /// SimProduceInfoConfig.xaml 的交互逻辑
    /// </summary>
    public partial class SimProduceInfoConfig : Window
    {
        /// <summary>
        /// Window bounds captured just before Max stretches the window over the work area; the next
        /// Max call restores them.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;
        public SimProduceInfoConfig()
        {
            InitializeComponent();
        }
        public ProduceCargoInfo CurrentInfo { get; set; } = null;
        /// <summary>
        /// Must be set before Loaded fires, since self_Loaded reads its Sim_ProduceCargoInfos
        /// directly.
        /// </summary>
        public BradeZo.Items.Station Station {  get; set; }
        /// <summary>
        /// Callback run from UserControl_Unloaded when the window unloads.
        /// </summary>
        public System.Action Exit { get; set; }
        /// <summary>
        /// Fills the top list from the station's entries, then subscribes so later adds and removes
        /// on that collection show up without a reload.
        /// </summary>
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            foreach(ProduceCargoInfo info in this.Station.Sim_ProduceCargoInfos.Infos)
            {
                LV_Infos.Items.Add(info);
            }
            this.Station.Sim_ProduceCargoInfos.Infos.CollectionChanged += Infos_CollectionChanged;
        }

        /// <summary>
        /// Mirrors only Add and Remove; Reset, Replace or Move on the station collection leave
        /// LV_Infos unchanged.
        /// </summary>
        private void Infos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    LV_Infos.Items.Add(item);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    LV_Infos.Items.Remove(item);
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Exit?.Invoke();
        }

        /// <summary>
        /// DragMove holds until the button is released, so a MouseLeftButtonUp is raised by hand
        /// afterwards for handlers that wait for the release.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = Window.MouseLeftButtonUpEvent });
        }

        /// <summary>
        /// True while the window is stretched over the work area by Max.
        /// </summary>
        public bool MaxFlag { get; set; }

        private void Min(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between filling the work area and the bounds saved beforehand; WindowState is
        /// set to Normal first so the explicit bounds below are what the window shows.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            if (MaxFlag == false)
            {
                leftPrev = Left;
                topPrev = Top;
                // The rendered size is saved, which has a value even when Width and Height were
                // never set.
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {

                // If the saved bounds fill the work area, fall back to 800x600 centred; e.g. a
                // 1920x1040 work area gives Left 560 and Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    Width = 800;
                    Height = 600;
                    Left = SystemParameters.WorkArea.Width / 2 - Width / 2;
                    Top = SystemParameters.WorkArea.Height / 2 - Height / 2;
                }
                else
                {
                    // Puts back the bounds saved on the previous stretch.
                    Left = leftPrev;
                    Top = topPrev;
                    Height = heightPrev;
                    Width = widthPrev;
                }
                MaxFlag = false;
            }

        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Switches the edited entry: handlers come off the old entry's row collections first, so
        /// its later changes no longer touch the lists and reselecting it does not attach them
        /// twice; RefreshView rebuilds the lists before the new handlers attach.
        /// </summary>
        private void LV_Infos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as after the selected entry is removed from LV_Infos, keeps
            // the current entry.
            if (LV_Infos.SelectedItem == null) return;

            if (CurrentInfo != null)
            {
                CurrentInfo.ProduceInfos.CollectionChanged -= ProduceInfos_CollectionChanged;
                CurrentInfo.ConsumeInfos.CollectionChanged -= ConsumeInfos_CollectionChanged;
            }

            CurrentInfo = LV_Infos.SelectedItem as ProduceCargoInfo;
            // The editing area becomes usable once an entry is chosen.
            main_Border.IsEnabled = true;
            RefreshView();
            CurrentInfo.ProduceInfos.CollectionChanged += ProduceInfos_CollectionChanged;
            CurrentInfo.ConsumeInfos.CollectionChanged += ConsumeInfos_CollectionChanged;

            TB_Interval.Text = CurrentInfo.ProduceInterval.ToString();
        }

        /// <summary>
        /// Last non-null row selection in each lower list, used by the row delete buttons; clearing
        /// a selection does not reset them.
        /// </summary>
        CargoProducePair Selected_ProduceInfo = null;
        CargoConsumePair Selected_ConsumeInfo = null;

        private void LV_ProduceInfos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_ProduceInfos.SelectedItem == null) return;
            Selected_ProduceInfo = LV_ProduceInfos.SelectedItem as CargoProducePair;
        }

        private void LV_ConsumeInfos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_ConsumeInfos.SelectedItem == null) return;
            Selected_ConsumeInfo = LV_ConsumeInfos.SelectedItem as CargoConsumePair;
        }

        /// <summary>
        /// Depth-first search of the visual tree under ele for the first element of type T whose
        /// Tag equals tagName; each child is tested before its own descendants, and the result is
        /// null when nothing matches or ele is not a FrameworkElement.
        /// </summary>
        public static T FindElementByTag<T>(object ele, string tagName) where T : FrameworkElement
        {
            if (ele is not FrameworkElement) return default(T);
            FrameworkElement fe = ele as FrameworkElement;

            T child = default(T);
            // 获取子级数
            int count = VisualTreeHelper.GetChildrenCount(fe);
            for (int i = 0; i < count; i++)
            {
                // 获取指定的第I个子级
                DependencyObject element = VisualTreeHelper.GetChild(fe, i);
                FrameworkElement uiElement = element as FrameworkElement;
                // 如果是目标类型则返回
                if (uiElement is T && uiElement.Tag?.Equals(tagName) == true)
                {
                    child = (T)uiElement;
                    break;
                }
                // 在子级中查找 返回结果
                child = FindElementByTag<T>(uiElement, tagName);
                // 是否找到
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Copies each realized row's template controls into its pair, drops rows without a cargo
        /// name, clamps numbers, then validates and registers CurrentInfo with the station; with no
        /// entry being edited nothing happens.
        /// </summary>
        private void SaveInfo_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentInfo != null)
            {
                List<CargoProducePair> toBeDelete = new List<CargoProducePair>();
                foreach (var item in LV_ProduceInfos.Items)
                {
                    CargoProducePair info = item as CargoProducePair;

                    // Rows whose container has not been generated, for example virtualized out of
                    // view, give null and are skipped, keeping their earlier values.
                    ListViewItem ele = LV_ProduceInfos.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    if (ele == null) continue;

                    var cb_cargoName = FindElementByTag<ComboBox>(ele, "CB_CargoName");
                    if (cb_cargoName != null) info.CargoName = cb_cargoName.Text;

                    // A row with an empty name is only marked here; removing it inside the loop
                    // would change LV_ProduceInfos.Items while it is enumerated, because
                    // ProduceInfos_CollectionChanged removes the row from the list.
                    if (string.IsNullOrEmpty(info.CargoName))
                    {
                        toBeDelete.Add(info);
                        continue;
                    }

                    var tb_cargoQuanlity = FindElementByTag<TextBox>(ele, "TB_CargoQuanlity");
                    if (tb_cargoQuanlity != null)
                    {
                        // Text that is not a number keeps the old Quanlity, and the clamp below
                        // still applies: -3 is raised to 1.
                        if (CoreHelper.isNumber(tb_cargoQuanlity.Text))
                            info.Quanlity = Convert.ToDouble(tb_cargoQuanlity.Text);
                    }
                    if (info.Quanlity <= 0)
                        info.Quanlity = 1;

                    var tb_cargoLimit = FindElementByTag<TextBox>(ele, "TB_CargoLimit");
                    if (tb_cargoLimit != null)
                    {
                        if (CoreHelper.isNumber(tb_cargoLimit.Text))
                            info.Limit = Convert.ToDouble(tb_cargoLimit.Text);
                    }
                    // Limit may be 0 but not negative: -5 becomes 0.
                    if (info.Limit < 0)
                        info.Limit = 0;

                    var cb_placeArea = FindElementByTag<ComboBox>(ele, "CB_PlaceArea");
                    if (cb_placeArea != null) info.PlaceArea = cb_placeArea.Text;
                    // A null area becomes an empty string, so a realized named row never keeps a
                    // null PlaceArea.
                    if (info.PlaceArea == null) info.PlaceArea = "";
                }

                foreach (var item in toBeDelete)
                {
                    CurrentInfo.ProduceInfos.Remove(item);
                }

                // Same pass for consume rows: name, quantity raised to at least 1, and GetArea,
                // with no limit field.
                List<CargoConsumePair> toBeDeleteConsume = new List<CargoConsumePair>();
                foreach (var item in LV_ConsumeInfos.Items)
                {
                    CargoConsumePair info = item as CargoConsumePair;

                    ListViewItem ele = LV_ConsumeInfos.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    if (ele == null) continue;

                    var cb_cargoName = FindElementByTag<ComboBox>(ele, "CB_CargoName");
                    if (cb_cargoName != null) info.CargoName = cb_cargoName.Text;

                    if (string.IsNullOrEmpty(info.CargoName))
                    {
                        toBeDeleteConsume.Add(info);
                        continue;
                    }

                    var tb_quanlity = FindElementByTag<TextBox>(ele, "TB_Quanlity");
                    if (tb_quanlity != null)
                    {
                        if (CoreHelper.isNumber(tb_quanlity.Text))
                            info.Quanlity = Convert.ToDouble(tb_quanlity.Text);
                    }
                    if (info.Quanlity <= 0)
                        info.Quanlity = 1;

                    var cb_getArea = FindElementByTag<ComboBox>(ele, "CB_GetArea");
                    if (cb_getArea != null) info.GetArea = cb_getArea.Text;
                    if (info.GetArea == null) info.GetArea = "";
                }

                foreach (var item in toBeDeleteConsume)
                {
                    CurrentInfo.ConsumeInfos.Remove(item);
                }

                // Intervals of 1 or less are saved as 1, so "0.5" and "-2" both become 1; text
                // that is not a number keeps the previous interval before the same clamp.
                if (CoreHelper.isNumber(TB_Interval.Text))
                    CurrentInfo.ProduceInterval = Convert.ToDouble(TB_Interval.Text);
                if (CurrentInfo.ProduceInterval <= 1)
                    CurrentInfo.ProduceInterval = 1;

                // Checked after empty-name rows are removed, so an entry whose produce rows all
                // lack names is refused and not added to the station.
                if (CurrentInfo.ProduceInfos?.Count == 0)
                {
                    MessageBox.Show(CoreHelper.Map("没有配置生产货物配置无效"));
                    return;
                }

                // Contains keeps a second copy out when an entry already in the station is saved
                // again; a new entry from Add_Click joins here and Infos_CollectionChanged then
                // lists it.
                if(!this.Station.Sim_ProduceCargoInfos.Infos.Contains(CurrentInfo))
                    this.Station.Sim_ProduceCargoInfos.Infos.Add(CurrentInfo);

                CurrentInfo.Name = "";
            }
        }

        /// <summary>
        /// The new row reaches LV_ProduceInfos through ProduceInfos_CollectionChanged, not by
        /// adding to the list directly.
        /// </summary>
        private void Add_Click_ProduceInfo(object sender, RoutedEventArgs e)
        {
            CurrentInfo.ProduceInfos.Add(new CargoProducePair());
        }

        /// <summary>
        /// Removes the last selected produce row after confirmation; the list updates through
        /// ProduceInfos_CollectionChanged.
        /// </summary>
        private void Delete_Click_ProduceInfo(object sender, RoutedEventArgs e)
        {
            if (Selected_ProduceInfo != null && CurrentInfo != null)
            {
                if (MessageBox.Show(CoreHelper.Map("请问是否删除该项目不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    CurrentInfo.ProduceInfos.Remove(Selected_ProduceInfo);
                }
            }
        }

        private void Add_Click_ConsumeInfo(object sender, RoutedEventArgs e)
        {
            CurrentInfo.ConsumeInfos.Add(new CargoConsumePair());
        }

        private void Delete_Click_ConsumeInfo(object sender, RoutedEventArgs e)
        {
            if (Selected_ConsumeInfo != null && CurrentInfo != null)
            {
                if (MessageBox.Show(CoreHelper.Map("请问是否删除该项目不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    CurrentInfo.ConsumeInfos.Remove(Selected_ConsumeInfo);
                }
            }
        }


        /// <summary>
        /// Starts a blank entry that exists only in this window until SaveInfo_Click adds it to the
        /// station; handlers on the old entry are detached first, as in LV_Infos_SelectionChanged.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentInfo != null)
            {
                CurrentInfo.ProduceInfos.CollectionChanged -= ProduceInfos_CollectionChanged;
                CurrentInfo.ConsumeInfos.CollectionChanged -= ConsumeInfos_CollectionChanged;
                CurrentInfo = null;
            }

            CurrentInfo = new ProduceCargoInfo();
            main_Border.IsEnabled = true;
            RefreshView();
            CurrentInfo.ProduceInfos.CollectionChanged += ProduceInfos_CollectionChanged;
            CurrentInfo.ConsumeInfos.CollectionChanged += ConsumeInfos_CollectionChanged;
        }
        /// <summary>
        /// Rebuilds both lower lists from CurrentInfo's collections, leaving them empty when there
        /// is no entry; callers run it before attaching handlers so no row is added twice.
        /// </summary>
        public void RefreshView()
        {
            LV_ProduceInfos.Items.Clear();
            LV_ConsumeInfos.Items.Clear();
            if (CurrentInfo != null)
            {
                foreach (var info in CurrentInfo.ProduceInfos)
                {
                    LV_ProduceInfos.Items.Add(info);
                }
                foreach (var info in CurrentInfo.ConsumeInfos)
                {
                    LV_ConsumeInfos.Items.Add(info);
                }
            }
        }

        /// <summary>
        /// Keeps LV_ConsumeInfos in step with CurrentInfo.ConsumeInfos for Add and Remove only;
        /// other actions need RefreshView.
        /// </summary>
        private void ConsumeInfos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems?.Count > 0)
                    foreach (var item in e.NewItems)
                    {
                        LV_ConsumeInfos.Items.Add(item);
                    }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    LV_ConsumeInfos.Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Produce-side counterpart of ConsumeInfos_CollectionChanged.
        /// </summary>
        private void ProduceInfos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems?.Count > 0)
                    foreach (var item in e.NewItems)
                    {
                        LV_ProduceInfos.Items.Add(item);
                    }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    LV_ProduceInfos.Items.Remove(item);
                }
            }
        }
        /// <summary>
        /// Removing from the station list drops the entry from LV_Infos through
        /// Infos_CollectionChanged, while CurrentInfo and the lower lists still hold it.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentInfo != null)
            {
                if (MessageBox.Show(CoreHelper.Map("请问是否删除该项目不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    this.Station.Sim_ProduceCargoInfos.Infos.Remove(CurrentInfo);
                }
            }
        }

        /// <summary>
        /// When a control inside a row gets focus, walks up the visual tree to its ListBoxItem,
        /// which ListViewItem derives from, and selects it, so the row-selection handlers follow
        /// the row being edited.
        /// </summary>
        private void GotFocus(object sender, RoutedEventArgs e)
        {
            var item = sender as Control;

            DependencyObject parent = VisualTreeHelper.GetParent(item);
            while (parent is not ListBoxItem)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            ListBoxItem listBoxItem = parent as ListBoxItem;
            listBoxItem.IsSelected = true;
        }

        /// <summary>
        /// Offers cargo and container names together; Union drops duplicates, so a name found in
        /// both appears once, and the row's current CargoName is preselected.
        /// </summary>
        private void ComboBox_Loaded_Name(object sender, RoutedEventArgs e)
        {
            ComboBox box = sender as ComboBox;
            box.ItemsSource = CargoInfoCollection.Instance.CargoInfos.Select(x => x.Name).Union(CargoInfoCollection.Instance.ContainerInfos.Select(x => x.Name)).ToList();

            CargoProducePair cargoInfo = box.DataContext as CargoProducePair;
            box.SelectedItem = cargoInfo.CargoName;
        }
        /// <summary>
        /// Offers the station's cargo area names, with a null source when Station is null, and
        /// preselects the row's PlaceArea.
        /// </summary>
        private void ComboBox_Loaded_Area(object sender, RoutedEventArgs e)
        {
            ComboBox box = sender as ComboBox;
            box.ItemsSource = this.Station?.CargoAreas.Select(x => x.Name).ToList();

            CargoProducePair cargoInfo = box.DataContext as CargoProducePair;
            box.SelectedItem = cargoInfo.PlaceArea;
        }


        /// <summary>
        /// Consume-row counterparts of the two loaders above, reading CargoConsumePair and its
        /// GetArea instead.
        /// </summary>
        private void ComboBox_Loaded_Name2(object sender, RoutedEventArgs e)
        {
            ComboBox box = sender as ComboBox;
            box.ItemsSource = CargoInfoCollection.Instance.CargoInfos.Select(x => x.Name).Union(CargoInfoCollection.Instance.ContainerInfos.Select(x => x.Name)).ToList();

            CargoConsumePair cargoInfo = box.DataContext as CargoConsumePair;
            box.SelectedItem = cargoInfo.CargoName;
        }
        private void ComboBox_Loaded_Area2(object sender, RoutedEventArgs e)
        {
            ComboBox box = sender as ComboBox;
            box.ItemsSource = this.Station?.CargoAreas.Select(x => x.Name).ToList();

            CargoConsumePair cargoInfo = box.DataContext as CargoConsumePair;
            box.SelectedItem = cargoInfo.GetArea;
        }
    }
}
