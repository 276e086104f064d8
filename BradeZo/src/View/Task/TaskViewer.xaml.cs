/*
 * Shows the tasks of one task owner (the global instance or an owner picked on the canvas) in a
 * list with three tabs: running, finished and suspended. The shown owner changes through
 * ChangeTarget, which canvas selection changes trigger. Each tab switch goes through
 * SelecttedTab_Click, which restyles the tabs, subscribes to exactly one of the owner's
 * collections and rebuilds the list with RefreshAll. The collection-changed handlers then keep the
 * list current on the UI thread. Right-click menus and hyperlinks act on single tasks, and
 * unloading detaches every subscription and clears the canvas focus view.
 */
using BradeZo.Core;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using BradeZo.UControl;
using BradeZo.View.Task;
using BradeZo.Viewer.View;
using BradeZo.Windows;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CoreHelper = BradeZo.Viewer.View.CoreHelper;
using DockUserControl = BradeZo.Windows.DockUserControl;
using ListBox = System.Windows.Controls.ListBox;
using Mode = BradeZo.Windows.ModeEnum;
using Global = BradeZo.Model.Global;

namespace BradeZo.View.Task
{
    public partial class TaskViewer
    {
        #region 变量

        /// <summary>
        /// The owner whose RunningTask, FinishedTask and SuspendTask collections are shown;
        /// SelecttedTab_Click and Unloaded dereference it, so it must be non-null once the control
        /// is loaded.
        /// </summary>
        public ITaskOwner TaskOwner { get; set; }
        public enum TaskCollectionEnum { Running, Finished,Suspend }
        /// <summary>
        /// Holds the tab that was current before the last assignment to CurrentTaskCollection; only
        /// the setter writes it.
        /// </summary>
        private TaskCollectionEnum prevTaskCollection = TaskCollectionEnum.Running;
        private TaskCollectionEnum currentTaskCollection = TaskCollectionEnum.Running;

        /// <summary>
        /// Background of Border_Target1: brush2 marks the global owner and brush1 marks any other
        /// owner.
        /// </summary>
        private static Brush brush1 = CoreHelper.ToBrush(@"#8E62FF");
        private static Brush brush2 = CoreHelper.ToBrush(@"#97FF62");

        /// <summary>
        /// Static, so the values read from application resources in SelecttedTab_Click are shared
        /// by every TaskViewer instance; TabSelecttedBrush is never reloaded and keeps this initial
        /// value.
        /// </summary>
        private static Brush TabNormalBrush = CoreHelper.ToBrush(@"#282828");
        private static Brush TabSelecttedBrush = CoreHelper.ToBrush("#8E62FF");
        private static Brush TabSelecttedForeColor = CoreHelper.ToBrush("#FFFFFF");
        private static Brush TabUnSelecttedForeColor = CoreHelper.ToBrush("#FFFFFF");


        #endregion
        /// <summary>
        /// The owner must be non-null: any owner other than Global.Instance has its Name read. No
        /// collection is subscribed here; that happens when Loaded selects the Running tab.
        /// </summary>
        public TaskViewer(ITaskOwner owner)
        {
            InitializeComponent();
            Init(Mode.Control, false, 800, 350, CoreHelper.Map("任务监视"), "&#xe7bf;", MainGrid, controlBar);
            TopMost = false;
            Transparent = true;
            EmbeddedMode = EmbeddedModeEnum.LeftDock;
            TaskOwner = owner;
            // The global owner hides the target row by giving it zero height, while any other
            // owner gets a 22-pixel row labelled with its name.
            if (owner == Global.Instance)
            {
                Border_Target1.Background = brush2;
                TBK_Target.Text =  "";
                SecondGrid.RowDefinitions[0].Height = new GridLength(0);
            }
            else if (owner != Global.Instance)
            {
                Border_Target1.Background = brush1;
                TBK_Target.Text = "对象:  " + owner.Name;
                SecondGrid.RowDefinitions[0].Height = new GridLength(22);
            }
        }
        /// <summary>
        /// Switches the viewer to another owner and always returns to the Running tab, whichever
        /// tab was open before.
        /// </summary>
        public void ChangeTarget(ITaskOwner owner)
        {
            // Handlers must come off the old owner's collections before TaskOwner is replaced, or
            // that owner's changes would keep inserting into this list.
            if (TaskOwner != null)
            {
                TaskOwner.RunningTask.CollectionChanged -= TaskRunning_CollectionChanged;
                TaskOwner.FinishedTask.CollectionChanged -= TaskFinished_CollectionChanged;
                TaskOwner.SuspendTask.CollectionChanged -= TaskSuspend_CollectionChanged;
            }
            TaskOwner = owner;
            if (owner == Global.Instance)
            {
                Border_Target1.Background = brush2;
                TBK_Target.Text =  "";
                SecondGrid.RowDefinitions[0].Height = new GridLength(0);
            }
            else if (owner != Global.Instance)
            {
                Border_Target1.Background = brush1;
                TBK_Target.Text = "对象:  " + owner.Name;
                SecondGrid.RowDefinitions[0].Height = new GridLength(22);
            }
            // Passing Border_Running as sender selects the Running tab, which subscribes to the
            // new owner's RunningTask and rebuilds the list.
            SelecttedTab_Click(Border_Running, null);
        }
        private void ItemSelecttion_SelectionChanged(object sender, ItemSelecttion.SelectionChangedEventArgs e)
        {
            // A single selected drawing whose Model is an ITaskOwner becomes the target; a single
            // selection of anything else leaves the target unchanged.
            if (e.ItemSelecttion.Single != null)
            {
                if (e.ItemSelecttion.Single is ISDrawing obj)
                {
                    if (obj.Model is ITaskOwner owner)
                        ChangeTarget(owner);
                }
            }
            else
            {
                // With no single selection the viewer falls back to the global owner and clears
                // any focus view, including an AGV's FocusHistory set by
                // MI_ShowHistoryRoute_Click, then redraws.
                ChangeTarget(Global.Instance);
                Global.Instance.FocusViewMode = false;
                if (Global.Instance.FocusObject != null)
                {
                    Global.Instance.FocusObject.FocusView = false;
                    if (Global.Instance.FocusObject.Model is IAgv obj)
                        obj.FocusHistory = null;
                }
                Global.Instance.Invalidate();
            }
        }

        private void DockUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the Running tab first attaches the collection handler and fills the list
            // before canvas selection changes can call ChangeTarget.
            SelecttedTab_Click(Border_Running, null);
            Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;
        }

        /// <summary>
        /// Undoes everything Loaded and the tab handlers attached, so neither the canvas nor the
        /// owner's collections keep this control referenced, and resets the focus view state.
        /// </summary>
        private void DockUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ItemSelecttion.SelectionChanged -= ItemSelecttion_SelectionChanged;
            TaskOwner.RunningTask.CollectionChanged -= TaskRunning_CollectionChanged;
            TaskOwner.FinishedTask.CollectionChanged -= TaskFinished_CollectionChanged;
            TaskOwner.SuspendTask.CollectionChanged -= TaskSuspend_CollectionChanged;
            Global.Instance.FocusViewMode = false;
            if (Global.Instance.FocusObject != null)
            {
                Global.Instance.FocusObject.FocusView = false;
                if (Global.Instance.FocusObject.Model is IAgv obj)
                    obj.FocusHistory = null;
            }
            Global.Instance.Invalidate();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            MouseLeftButtonDownProcess(sender, e);
        }

        /// <summary>
        /// Assigning a different tab rebuilds the list at once; assigning the same tab does nothing
        /// here.
        /// </summary>
        private TaskCollectionEnum CurrentTaskCollection
        {
            get { return currentTaskCollection; }
            set
            {
                prevTaskCollection = currentTaskCollection;
                currentTaskCollection = value;

                if (prevTaskCollection != currentTaskCollection)
                {
                    RefreshAll();
                }
            }
        }

        /// <summary>
        /// Clears the list and refills it from the collection of the current tab, in that
        /// collection's enumeration order. The foreach casts each element to TaskEntity, so any
        /// element of another type throws InvalidCastException.
        /// </summary>
        public void RefreshAll()
        {

            TaskViewerItemContainer.Items.Clear();

            if (CurrentTaskCollection == TaskCollectionEnum.Running)
            {
                foreach (TaskEntity task in TaskOwner.RunningTask)
                {
                    TaskViewerItemContainer.Items.Add(task);
                }
            }
            else if (CurrentTaskCollection == TaskCollectionEnum.Finished)
            {
                foreach (TaskEntity task in TaskOwner.FinishedTask)
                {
                    TaskViewerItemContainer.Items.Add(task);
                }
            }
            else if (CurrentTaskCollection == TaskCollectionEnum.Suspend)
            {
                foreach (TaskEntity task in TaskOwner.SuspendTask)
                {
                    TaskViewerItemContainer.Items.Add(task);
                }
            }
        }

        /// <summary>
        /// Called both by tab clicks and directly with a null e, which is never read; the tab is
        /// chosen by comparing the sender Border's Name with the three tab borders.
        /// </summary>
        private void SelecttedTab_Click(object sender, MouseButtonEventArgs e)
        {

            // Brushes are re-read from application resources on every switch so a changed resource
            // is picked up; FindResource throws if a key is missing, and a resource that is not a
            // SolidColorBrush yields null.
            TabNormalBrush = Application.Current.FindResource("一级容器颜色") as SolidColorBrush;
            TabSelecttedForeColor = Application.Current.FindResource("控件通用前景颜色") as SolidColorBrush;
            TabUnSelecttedForeColor = Application.Current.FindResource("文本前景") as SolidColorBrush;

            // All three handlers are removed before one is added, so at most one collection feeds
            // the list and repeated clicks on the same tab never stack duplicate handlers.
            TaskOwner.RunningTask.CollectionChanged -= TaskRunning_CollectionChanged;
            TaskOwner.FinishedTask.CollectionChanged -= TaskFinished_CollectionChanged;
            TaskOwner.SuspendTask.CollectionChanged -= TaskSuspend_CollectionChanged;

            Border border = sender as Border;

            if (Border_Running.Name == border.Name)
            {
                // The setter refreshes only when the tab actually changes; the RefreshAll at the
                // end covers reselecting the same tab, for example after ChangeTarget when Running
                // was already shown.
                CurrentTaskCollection = TaskCollectionEnum.Running;

                Border_Running.Background = TabSelecttedBrush;
                Border_Finished.Background = TabNormalBrush;
                Border_Suspend.Background = TabNormalBrush;

                Border_Running_FIcon.Foreground = TabSelecttedForeColor;
                Border_Running_Text.Foreground = TabSelecttedForeColor;
                Border_Finished_FIcon.Foreground = TabUnSelecttedForeColor;
                Border_Finished_Text.Foreground = TabUnSelecttedForeColor;
                Border_Suspend_FIcon.Foreground = TabUnSelecttedForeColor;
                Border_Suspend_Text.Foreground = TabUnSelecttedForeColor;

                TaskOwner.RunningTask.CollectionChanged += TaskRunning_CollectionChanged;
            }
            else if (Border_Finished.Name == border.Name)
            {
                CurrentTaskCollection = TaskCollectionEnum.Finished;

                Border_Running.Background = TabNormalBrush;
                Border_Finished.Background = TabSelecttedBrush;
                Border_Suspend.Background = TabNormalBrush;

                Border_Running_FIcon.Foreground = TabUnSelecttedForeColor;
                Border_Running_Text.Foreground = TabUnSelecttedForeColor;
                Border_Finished_FIcon.Foreground = TabSelecttedForeColor;
                Border_Finished_Text.Foreground = TabSelecttedForeColor;
                Border_Suspend_FIcon.Foreground = TabUnSelecttedForeColor;
                Border_Suspend_Text.Foreground = TabUnSelecttedForeColor;

                TaskOwner.FinishedTask.CollectionChanged += TaskFinished_CollectionChanged;
            }
            else if (Border_Suspend.Name == border.Name)
            {
                CurrentTaskCollection = TaskCollectionEnum.Suspend;

                Border_Running.Background = TabNormalBrush;
                Border_Finished.Background = TabNormalBrush;
                Border_Suspend.Background = TabSelecttedBrush;

                Border_Running_FIcon.Foreground = TabUnSelecttedForeColor;
                Border_Running_Text.Foreground = TabUnSelecttedForeColor;
                Border_Finished_FIcon.Foreground = TabUnSelecttedForeColor;
                Border_Finished_Text.Foreground = TabUnSelecttedForeColor;
                Border_Suspend_FIcon.Foreground = TabSelecttedForeColor;
                Border_Suspend_Text.Foreground = TabSelecttedForeColor;

                TaskOwner.SuspendTask.CollectionChanged += TaskSuspend_CollectionChanged;
            }

            // Rebuilds from the owner now shown, which ChangeTarget may just have replaced.
            RefreshAll();
        }

        /// <summary>
        /// Change events may arrive on another thread, so the list is updated through
        /// RunByUiThread; the same pattern is used for the finished and suspended collections.
        /// </summary>
        private void TaskRunning_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                // New tasks go to the top: for NewItems [A, B], A is inserted at 0, then B at 0,
                // leaving B above A. Actions other than Add, Remove and Reset leave the list
                // untouched.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var showTask in e.NewItems)
                    {
                        TaskViewerItemContainer.Items.Insert(0, showTask as TaskEntity);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var showTask in e.OldItems)
                    {
                        // Removal is by object reference, so the same TaskEntity instance must be
                        // in the list.
                        TaskViewerItemContainer.Items.Remove(showTask as TaskEntity);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // A Reset carries no item lists, so the list is rebuilt from the collection.
                    RefreshAll();
                }
            });
        }

        /// <summary>
        /// Subscribed only while the Finished tab is selected; same handling as the running
        /// collection.
        /// </summary>
        private void TaskFinished_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var showTask in e.NewItems)
                    {
                        TaskViewerItemContainer.Items.Insert(0, showTask as TaskEntity);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var showTask in e.OldItems)
                    {
                        TaskViewerItemContainer.Items.Remove(showTask as TaskEntity);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    RefreshAll();
                }
            });
        }

        /// <summary>
        /// Subscribed only while the Suspend tab is selected; same handling as the running
        /// collection.
        /// </summary>
        private void TaskSuspend_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var showTask in e.NewItems)
                    {
                        TaskViewerItemContainer.Items.Insert(0, showTask as TaskEntity);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var showTask in e.OldItems)
                    {
                        TaskViewerItemContainer.Items.Remove(showTask as TaskEntity);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    RefreshAll();
                }
            });
        }

        private void TaskViewerItemContainer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reads the selected task but takes no action for any tab.
        /// </summary>
        private void TaskViewerItemContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TaskEntity task = TaskViewerItemContainer.SelectedItem as TaskEntity;
            if (CurrentTaskCollection == TaskCollectionEnum.Finished)
            {

            }
        }

        /// <summary>
        /// Opens a new non-modal TaskStructViewer for the task bound to the clicked button's
        /// DataContext; each click opens another window.
        /// </summary>
        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            FButton fButton = sender as FButton;
            TaskEntity task = fButton.DataContext as TaskEntity;
            TaskStructViewer taskStructViewer = new TaskStructViewer();
            taskStructViewer.SelecttedTask = task;
            taskStructViewer.Show();
        }

        /// <summary>
        /// e.Source must be a MenuItem, and its DataContext is the task set when
        /// Border_MouseRightButtonDown built the menu.
        /// </summary>
        private void MI_Pause_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)e.Source;
            TaskEntity task = mi.DataContext as TaskEntity;
            task.Pause();
        }

        private void MI_Resume_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)e.Source;
            TaskEntity task = mi.DataContext as TaskEntity;
            task.Resume();
        }

        private void MI_Kill_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)e.Source;
            TaskEntity task = mi.DataContext as TaskEntity;
            task.Kill();
        }

        /// <summary>
        /// Only tasks with a BelongSimpleRoute change the view. The previous focus object is
        /// unfocused first so that a single object carries FocusView; then the task's AGV view
        /// becomes the focus object, the task is stored as its FocusHistory, and the canvas is
        /// redrawn.
        /// </summary>
        private void MI_ShowHistoryRoute_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)e.Source;
            TaskEntity task = mi.DataContext as TaskEntity;
            if (task.BelongSimpleRoute != null)
            {
                if (Global.Instance.FocusObject != null)
                    Global.Instance.FocusObject.FocusView = false;
                Global.Instance.FocusViewMode = true;
                Global.Instance.FocusObject = task.WithAgv.View;
                task.WithAgv.View.FocusView = true;
                task.WithAgv.FocusHistory = task;
                Global.Instance.Invalidate();
            }
        }

        /// <summary>
        /// Builds a new context menu on every right-click from the task's status and the current
        /// tab, and attaches it to the border. For example, a paused task on the Running tab gets
        /// Resume and Cancel, while a finished task of an AGV owner gets only the history route
        /// entry, plus Resume if its status is Pause.
        /// </summary>
        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            TaskEntity task = border.DataContext as TaskEntity;
            if (task != null)
            {
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Style = Application.Current.FindResource("DefaultContextMenu") as Style;
                MenuItem menuItem = null;
                // Pause is offered for any non-paused task outside the Finished tab; Resume,
                // below, is offered for a paused task on any tab.
                if (task.Status != TaskStatusEnum.Pause && CurrentTaskCollection != TaskCollectionEnum.Finished)
                {
                    menuItem = new MenuItem();
                    // Header and Tag both receive the mapped text.
                    menuItem.Header = menuItem.Tag = CoreHelper.Map("暂停");
                    ControlAttachProperty.SetFIcon(menuItem, "\ue85f");
                    menuItem.DataContext = task;
                    menuItem.Click += new RoutedEventHandler(MI_Pause_Click);
                    contextMenu.Items.Add(menuItem);
                }
                if (task.Status == TaskStatusEnum.Pause)
                {
                    menuItem = new MenuItem();
                    menuItem.Header = menuItem.Tag = CoreHelper.Map("恢复");
                    ControlAttachProperty.SetFIcon(menuItem, "\ue748");
                    menuItem.DataContext = task;
                    menuItem.Click += new RoutedEventHandler(MI_Resume_Click);
                    contextMenu.Items.Add(menuItem);
                }

                // The history route entry needs an AGV owner and the Finished tab.
                if (TaskOwner is IAgv)
                {
                    if (CurrentTaskCollection == TaskCollectionEnum.Finished)
                    {
                        menuItem = new MenuItem();
                        menuItem.Header = menuItem.Tag = CoreHelper.Map("查看历史路径");
                        ControlAttachProperty.SetFIcon(menuItem, "\uec5a");
                        menuItem.DataContext = task;
                        menuItem.Click += new RoutedEventHandler(MI_ShowHistoryRoute_Click);
                        contextMenu.Items.Add(menuItem);
                    }
                }
                // Cancel is available on the Running and Suspend tabs, never on Finished.
                if (CurrentTaskCollection != TaskCollectionEnum.Finished)
                {
                    menuItem = new MenuItem();
                    menuItem.Header = menuItem.Tag = CoreHelper.Map("取消任务");
                    ControlAttachProperty.SetFIcon(menuItem, "\ue6e5");
                    menuItem.DataContext = task;
                    menuItem.Click += new RoutedEventHandler(MI_Kill_Click);
                    contextMenu.Items.Add(menuItem);
                }
                border.ContextMenu = contextMenu;
            }
        }

        /// <summary>
        /// The AGV name is read from the hyperlink's first inline, which must be an
        /// InlineUIContainer wrapping a TextBlock; any other layout makes the cast chain yield null
        /// and throw.
        /// </summary>
        private void AgvNameClick(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            string name = ((((hyperlink.Inlines.FirstInline as InlineUIContainer).Child) as TextBlock).Text);
            if (!string.IsNullOrEmpty(name))
            {
                // A known AGV pans the canvas to its view and replaces the canvas selection with
                // that view; if that raises SelectionChanged, ItemSelecttion_SelectionChanged can
                // switch this viewer to the AGV.
                IAgv agv = Global.Instance.GetAgv(name);
                if (agv != null)
                {
                    if (agv.View != null)
                        Global.Canvas.SetDrawOffset(agv.View.GetViewPosition());
                    if (agv is IItem item && agv.View is ICanGetViewPosition obj)
                        Global.Canvas.SetDrawOffset(obj.GetViewPosition());
                    Global.Canvas.ItemSelecttion.Clear();
                    Global.Canvas.ItemSelecttion.Add(agv.View);
                }
            }
        }
		
		/// <summary>
		/// The hyperlink text holds a prefix, a space and the station name; text after the first
		/// space is looked up. For "From A3", IndexOf returns 4 and Substring(5) gives "A3"; with
		/// no space IndexOf returns -1, so the whole text is used.
		/// </summary>
		private void StartPointInfoClick(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            string startPointInfo = ((((hyperlink.Inlines.FirstInline as InlineUIContainer).Child) as TextBlock).Text);
            if (!string.IsNullOrEmpty(startPointInfo))
            {
                IStation station = Global.Instance.GetStation(startPointInfo.Substring(startPointInfo.IndexOf(" ") + 1));
                if (station != null)
                {
                    // The canvas is panned to the station's view and the selection is replaced by
                    // it, the same way AGV links behave.
                    if (station.View != null)
                        Global.Canvas.SetDrawOffset(station.View.GetViewPosition());
                    if (station is IItem item && station.View is ICanGetViewPosition obj)
                        Global.Canvas.SetDrawOffset(obj.GetViewPosition());
                    Global.Canvas.ItemSelecttion.Clear();
                    Global.Canvas.ItemSelecttion.Add(station.View);
                }
            }
        }
		
		/// <summary>
		/// Same lookup as StartPointInfoClick, applied to the end point text: the station name
		/// follows the first space.
		/// </summary>
		private void EndPointInfoClick(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            string endPointInfo = ((((hyperlink.Inlines.FirstInline as InlineUIContainer).Child) as TextBlock).Text);
            if (!string.IsNullOrEmpty(endPointInfo))
            {
                // An unknown station name leaves the canvas and selection unchanged.
                IStation station = Global.Instance.GetStation(endPointInfo.Substring(endPointInfo.IndexOf(" ") + 1));
                if (station != null)
                {
                    if (station.View != null)
                        Global.Canvas.SetDrawOffset(station.View.GetViewPosition());
                    if (station is IItem item && station.View is ICanGetViewPosition obj)
                        Global.Canvas.SetDrawOffset(obj.GetViewPosition());
                    Global.Canvas.ItemSelecttion.Clear();
                    Global.Canvas.ItemSelecttion.Add(station.View);
                }
            }
        }
		
		/// <summary>
		/// Same lookup for the task's current end point text; the name after the first space
		/// selects and centres that station.
		/// </summary>
		private void CurrentEndPointInfoClick(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            string endPointInfo = ((((hyperlink.Inlines.FirstInline as InlineUIContainer).Child) as TextBlock).Text);
            if (!string.IsNullOrEmpty(endPointInfo))
            {
                // The station lookup and canvas update match the other point links, so a change to
                // the text format must be made in all three handlers.
                IStation station = Global.Instance.GetStation(endPointInfo.Substring(endPointInfo.IndexOf(" ") + 1));
                if (station != null)
                {
                    if (station.View != null)
                        Global.Canvas.SetDrawOffset(station.View.GetViewPosition());
                    if (station is IItem item && station.View is ICanGetViewPosition obj)
                        Global.Canvas.SetDrawOffset(obj.GetViewPosition());
                    Global.Canvas.ItemSelecttion.Clear();
                    Global.Canvas.ItemSelecttion.Add(station.View);
                }
            }
        }
    }
}
