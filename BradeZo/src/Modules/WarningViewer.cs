/*
 * Dockable WPF panel that lists warnings from the shared DWarningCollection, newest first, and
 * lets the user change which ones appear. Refresh rebuilds the whole list from the collection,
 * keeping only warnings whose Source equals FilterObject (when that is set) and, while
 * EnableFilter is on, dropping those the global filter set matches. Between refreshes, new
 * warnings arrive through NewWarningOccurEvent and are inserted at the top on the UI thread unless
 * the panel is paused. Subscriptions to the collection and its filters are added on Loaded and
 * removed on Unloaded. Right-clicking a row builds a context menu that adds filters or
 * screen-alert configs for that warning's fields, and each filter change is followed by a Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BradeZo.Dispatch;
using static BradeZo.Model.Global;
using BradeZo.Modules.Warning;
using BradeZo.Viewer.View;
using BradeZo.Windows;

namespace BradeZo.Modules
{
    /// <summary>
    /// WarningViewer.xaml 的交互逻辑
    /// </summary>
    public partial class WarningViewer : DockUserControl
    {
        /// <summary>
        /// 参照的实例
        /// </summary>
        public object FilterObject { get; set; }

        /// <summary>
        /// 刷新列表
        /// </summary>
        public void Refresh()
        {
            // Shares this lock with the live-insert handler, so a rebuild is not interleaved with
            // scheduling a new insert.
            lock (lockFilters)
            {
                Warnings.Clear();

                // Matches are collected first so that they can be sorted before any of them reach
                // the bound list.
                List<DWarning> warningsTotal = new List<DWarning>();
                // The callback returns false on every path, so whether a warning is kept depends
                // only on whether it is added to warningsTotal.
                DWarningCollection.Instance.Foreach((warning) =>
                {
                    //过滤
                    if (FilterObject != null && !object.Equals(warning.Source, FilterObject))
                        return false;

                    // A FilterMatch result of true means the warning is hidden; turning
                    // EnableFilter off shows these warnings again.
                    if (EnableFilter && DWarningHelper.FilterMatch(DWarningCollection.Instance.Filters, warning))
                        return false;

                    warningsTotal.Add(warning);
                    return false;
                });

                // Newest first: for example, warnings at 10:00, 10:05 and 09:58 end up in the
                // order 10:05, 10:00, 09:58. Live inserts at index 0 keep the same order.
                var d = from x in warningsTotal orderby x.OccurTime descending select x;

                this.Warnings.AddRange(d);
            }
        }

        /// <summary>
        /// 内容的列表
        /// </summary>
        public SafeListObserverable<DWarning> Warnings { get; set; } = new SafeListObserverable<DWarning>();

        /// <summary>
        /// 启用过滤器
        /// </summary>
        public bool EnableFilter { get; set; } = true;

        /// <summary>
        /// 锁
        /// </summary>
        readonly object lockFilters = new object();

        /// <summary>
        /// 暂停
        /// </summary>
        public bool Pause { get; set; } = false;

        /// <summary>
        /// 警告的列表
        /// </summary>
        public WarningViewer()
        {
            InitializeComponent();
            // Sets up the dock window in control mode with a default size of 800 by 400 and a
            // localized title; MainGrid and controlBar are handed to the base class.
            Init(ModeEnum.Control, false, 800, 400, CoreHelper.Map("系统告警"), "&#xe708;", MainGrid, controlBar);
            TopMost = false;
            Transparent = true;
            EmbeddedMode = EmbeddedModeEnum.RightDock;
            // The list is filled before the bindings are created, so the first binding already
            // sees the current warnings.
            Refresh();

            // Binds to the Warnings property and not to a copy, so each later Clear, AddRange and
            // Insert shows up in the ListBox.
            LB_Main.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Warnings") { Source = this, Mode = BindingMode.OneWay });

            // The count label follows Warnings.Count and reads as the localized prefix followed
            // by, for example, ":12".
            TBK_Sum.SetBinding(TextBlock.TextProperty, new Binding("Warnings.Count") { Source = this, Mode = BindingMode.OneWay, StringFormat = CoreHelper.Map("显示数量") + ":{0}" });

            // 在本列表上注册 MouseRightButtonDown 事件处理程序
            LB_Main.AddHandler(UIElement.MouseRightButtonDownEvent, new RoutedEventHandler(LB_Main_MouseRightButtonDown), true);
        }

        private void LB_Main_MouseRightButtonDown(object sender, RoutedEventArgs e)
        {
            var element = e.OriginalSource as DependencyObject;
            if (element == null)
                return;
            // ContainerFromElement climbs from the clicked visual up to its ListBoxItem; a click
            // on empty space yields null, and the menu builder then returns at once.
            OnMouseRightButtonDown(ItemsControl.ContainerFromElement(LB_Main, element), e);
        }

        /// <summary>
        /// Static instance so that item templates can reference a single shared converter.
        /// </summary>
        public static WarningTypeToColorConverter WarningTypeToColorConverter { get; set; } = new WarningTypeToColorConverter();

        private void DockUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on Loaded and unsubscribed on Unloaded, so a panel that has been removed
            // no longer receives collection events.
            DWarningCollection.Instance.NewWarningOccurEvent += Instance_NewWarningOccurEvent;
            DWarningCollection.Instance.Filters.FilterChangedEvent += Filters_FilterChangedEvent;

            CB_Enable.Checked += CB_Enable_Checked;
            // Checked and Unchecked share one handler, which reads the box state instead of
            // assuming which event fired.
            CB_Enable.Unchecked += CB_Enable_Checked;
        }

        private void CB_Enable_Checked(object sender, RoutedEventArgs e)
        {
            EnableFilter = CB_Enable.IsChecked.Value;
            Refresh();
        }

        private void DockUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DWarningCollection.Instance.NewWarningOccurEvent -= Instance_NewWarningOccurEvent;
            DWarningCollection.Instance.Filters.FilterChangedEvent -= Filters_FilterChangedEvent;
        }

        /// <summary>
        /// Can be called from any thread; only the list change itself is marshalled to the UI
        /// thread.
        /// </summary>
        private void Instance_NewWarningOccurEvent(object sender, NewWarningOccurEventArgs e)
        {
            //在有启用过滤器的情况下，被过滤器匹配的告警不显示
            if ((EnableFilter && DWarningHelper.FilterMatch(DWarningCollection.Instance.Filters, e.Warning)) || this.Pause)
                return;

            // Applies the same FilterObject rule as Refresh, so live inserts and rebuilds agree on
            // what belongs in the list.
            if (FilterObject != null && !object.Equals(e.Warning.Source, FilterObject))
                return;
            lock (lockFilters)
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    // Skips a warning that is already present, for example one a Refresh added
                    // before this delegate ran.
                    if (Warnings.IndexOf(e.Warning) == -1)
                        Warnings.Insert(0, e.Warning);
                });
            }
        }

        private void Filters_FilterChangedEvent(object sender, FilterChangedEventArgs e)
        {
            // A change to the global filter set can hide or reveal any warning, so the whole list
            // is rebuilt.
            Refresh();
        }

        private void ClearFilter_Click(object sender, RoutedEventArgs e)
        {
            // With no filters, clearing changes nothing, so the rebuild is skipped as well.
            if (DWarningCollection.Instance.Filters.Count == 0)
                return;

            DWarningCollection.Instance.Filters.Clear();

            Refresh();
        }

        private void SaveWarningToFileSystem(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Title = CoreHelper.Map("文件保存路径");
            saveFileDialog.Filter = "(*.json)|*.json";
            saveFileDialog.AddExtension = true;

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Saves the entire shared collection, including warnings hidden by filters or by
                // FilterObject, not only the rows shown here.
                var content = DWarningCollection.Instance.Serialize().ToString();
                System.IO.File.WriteAllText(saveFileDialog.FileName, content, Encoding.UTF8);
            }
        }

        private void ClearAllWarning(object sender, RoutedEventArgs e)
        {
            // Empties the shared collection itself; the Refresh that follows then leaves this list
            // empty.
            DWarningCollection.Instance.Clear();
            this.Refresh();
        }

        private void Click_Pause(object sender, RoutedEventArgs e)
        {
            this.Pause = true;
        }

        private void Click_Resume(object sender, RoutedEventArgs e)
        {
            this.Pause = false;
            // Rebuilds from the collection so that warnings dropped while paused appear.
            this.Refresh();
        }

        private void LB_Main_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LB_Main.SelectedItem == null)
                return;
            var model = LB_Main.SelectedItem as DWarning;
        }

        private void LB_Main_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (LB_Main.SelectedItem == null)
                return;
            var model = LB_Main.SelectedItem as DWarning;
        }

        /// <summary>
        /// Builds a fresh context menu for the clicked row each time, so every entry reflects that
        /// row's own field values.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, RoutedEventArgs e)
        {
            // The sender is the item container under the mouse, so this guard passes only when
            // the sender is a ListBoxItem.
            if (sender == null || !(sender is ListBoxItem))
                return;

            try
            {
                ListBoxItem element = sender as ListBoxItem;
                DWarning tmp = element.DataContext as DWarning;
                // Cleared before building, so a failure part way through leaves no menu from the
                // previous row attached.
                LB_Main.ContextMenu = null;
                ContextMenu menu = new ContextMenu();
                menu.Style = Application.Current.FindResource("DefaultContextMenu") as System.Windows.Style;
                MenuItem menuTmp = new MenuItem();
                menuTmp.Header = string.Format(CoreHelper.Map("添加") + "[{0}]" + CoreHelper.Map("名称至屏幕告警"), tmp.Name);
                // The screen-alert entry carries the bare name string in Tag, while every filter
                // entry carries a DWarningFilter; the two click handlers rely on these types.
                menuTmp.Tag = tmp.Name;
                menuTmp.Click += MenuTmp_Click1;
                menu.Items.Add(menuTmp);

                menuTmp = new MenuItem();
                menuTmp.Header = string.Format(CoreHelper.Map("添加") + "[{0}]" + CoreHelper.Map("名称至过滤器"), tmp.Name);
                menuTmp.Tag = new DWarningFilter(FilterReasonEnum.Name, tmp.Name);
                menuTmp.Click += MenuTmp_Click;
                menu.Items.Add(menuTmp);


                // Type, source and source-type entries are offered only when that field has text,
                // whereas name and warning-type entries are always added.
                if (!string.IsNullOrEmpty(tmp.TypeString))
                {
                    menuTmp = new MenuItem();
                    menuTmp.Header = string.Format(CoreHelper.Map("添加") + "[{0}]" + CoreHelper.Map("类型至过滤器"), tmp.TypeString);
                    menuTmp.Tag = new DWarningFilter(FilterReasonEnum.TypeString, tmp.TypeString);
                    menuTmp.Click += MenuTmp_Click;
                    menu.Items.Add(menuTmp);
                }

                if (!string.IsNullOrEmpty(tmp.Source))
                {
                    menuTmp = new MenuItem();
                    menuTmp.Header = string.Format(CoreHelper.Map("添加") + "[{0}]" + CoreHelper.Map("源至过滤器"), tmp.Source);
                    menuTmp.Tag = new DWarningFilter(FilterReasonEnum.Source, tmp.Source);
                    menuTmp.Click += MenuTmp_Click;
                    menu.Items.Add(menuTmp);
                }

                if (!string.IsNullOrEmpty(tmp.SourceType))
                {
                    menuTmp = new MenuItem();
                    menuTmp.Header = string.Format(CoreHelper.Map("添加") + "[{0}]" + CoreHelper.Map("源类型至过滤器"), tmp.SourceType);
                    menuTmp.Tag = new DWarningFilter(FilterReasonEnum.SourceType, tmp.SourceType);
                    menuTmp.Click += MenuTmp_Click;
                    menu.Items.Add(menuTmp);
                }

                menuTmp = new MenuItem();
                menuTmp.Header = string.Format(CoreHelper.Map("添加") + "[{0}]" + CoreHelper.Map("告警类型至过滤器"), tmp.WarningTypeString());
                menuTmp.Tag = new DWarningFilter(FilterReasonEnum.WarningType, tmp.WarningTypeString());
                menuTmp.Click += MenuTmp_Click;
                menu.Items.Add(menuTmp);

                //只显示
                menuTmp = new MenuItem();
                menuTmp.Header = string.Format(CoreHelper.Map("只显示") + "[{0}]" + CoreHelper.Map("名称"), tmp.Name);
                // The trailing true builds an "only show" filter, which MenuTmp_Click passes on as
                // OnlyMatch.
                menuTmp.Tag = new DWarningFilter(FilterReasonEnum.Name, tmp.Name, true);
                menuTmp.Click += MenuTmp_Click;
                menu.Items.Add(menuTmp);

                if (!string.IsNullOrEmpty(tmp.TypeString))
                {
                    menuTmp = new MenuItem();
                    menuTmp.Header = string.Format(CoreHelper.Map("只显示") + "[{0}]" + CoreHelper.Map("类型"), tmp.TypeString);
                    menuTmp.Tag = new DWarningFilter(FilterReasonEnum.TypeString, tmp.TypeString, true);
                    menuTmp.Click += MenuTmp_Click;
                    menu.Items.Add(menuTmp);
                }

                if (!string.IsNullOrEmpty(tmp.Source))
                {
                    menuTmp = new MenuItem();
                    menuTmp.Header = string.Format(CoreHelper.Map("只显示") + "[{0}]" + CoreHelper.Map("源"), tmp.Source);
                    menuTmp.Tag = new DWarningFilter(FilterReasonEnum.Source, tmp.Source, true);
                    menuTmp.Click += MenuTmp_Click;
                    menu.Items.Add(menuTmp);
                }

                if (!string.IsNullOrEmpty(tmp.SourceType))
                {
                    menuTmp = new MenuItem();
                    menuTmp.Header = string.Format(CoreHelper.Map("只显示") + "[{0}]" + CoreHelper.Map("源类型"), tmp.SourceType);
                    menuTmp.Tag = new DWarningFilter(FilterReasonEnum.SourceType, tmp.SourceType, true);
                    menuTmp.Click += MenuTmp_Click;
                    menu.Items.Add(menuTmp);
                }


                menuTmp = new MenuItem();
                menuTmp.Header = string.Format(CoreHelper.Map("只显示") + "[{0}]" + CoreHelper.Map("告警类型"), tmp.WarningTypeString());
                menuTmp.Tag = new DWarningFilter(FilterReasonEnum.WarningType, tmp.WarningTypeString(), true);
                menuTmp.Click += MenuTmp_Click;
                menu.Items.Add(menuTmp);

                LB_Main.ContextMenu = menu;
            }
            catch (Exception)
            {
                // Any exception while building, such as a row whose DataContext is not a DWarning,
                // results in no context menu instead of a partial one.
                LB_Main.ContextMenu = null;
            }
        }

        private void MenuTmp_Click1(object sender, RoutedEventArgs e)
        {
            var menuItem = e.OriginalSource as MenuItem;
            if (menuItem == null)
                return;

            if (menuItem.Tag == null)
                return;
            // Tag holds the warning name that was stored when the menu was built.
            ScreenWarningHelper.SetScreenWarningConfigFactory(menuItem.Tag as string, true, 10, null);
        }

        private void MenuTmp_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = e.OriginalSource as MenuItem;
            if (menuItem == null)
                return;

            if (menuItem.Tag == null)
                return;
            // A direct cast: this handler is attached only to entries whose Tag is a
            // DWarningFilter.
            DWarningFilter tmpfilter = (DWarningFilter)menuItem.Tag;

            DWarningHelper.WarningFilterFactory(DWarningCollection.Instance.Filters, tmpfilter.FilterReason, tmpfilter.Filter, tmpfilter.OnlyMatch);

            // Rebuilds at once so the new filter takes effect in this panel.
            Refresh();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseLeftButtonDownProcess(sender, e);
        }

        private void FilterConfig_Click(object sender, RoutedEventArgs e)
        {
            WarningFilterViewer filterViewer = new WarningFilterViewer();
            // Opened modally, so this panel waits until the filter editor closes.
            filterViewer.ShowDialog();
        }

        private void ScreenWarningConfig_Click(object sender, RoutedEventArgs e)
        {
            ScreenWarningConfig filterViewer = new ScreenWarningConfig();
            filterViewer.ShowDialog();
        }
    }
}
