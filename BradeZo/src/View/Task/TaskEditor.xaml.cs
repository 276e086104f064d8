/*
 * Edits task graphs on a canvas. The list shows every task loaded from the .task files under the
 * application's Task folder and its System subfolder. Selecting a task reloads its file and draws
 * it into the shared Network, which the canvas also points to. Dropping a TaskItemFunc adds a
 * node, Apply compiles the drawn Network under the typed name and rescans the folders, and Test
 * compiles, asks for input values and runs the result against the same Network. Nearly every
 * handler first checks the user's Task authority and returns silently if it is denied, and Loaded
 * must run first because it wires the canvas, the Network and the list binding together.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Authority;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.View.Task
{
    /// <summary>
    /// TaskEditor.xaml 的交互逻辑
    /// </summary>
    public partial class TaskEditor : UserControl
    {
        /// <summary>
        /// The search below uses AllDirectories on this root, so files in the System subfolder are
        /// found twice, once from each search, and the Union in RefreshTaskList removes the copies.
        /// </summary>
        static string TaskDirectory = Associate.GetApplicationDirectory() + "\\Task\\";
        /// <summary>
        /// RefreshTaskList creates this folder if it is missing, and because
        /// Directory.CreateDirectory also creates the parent folders, the later search of
        /// TaskDirectory does not hit a missing folder.
        /// </summary>
        static string SystemTaskDirectory = Associate.GetApplicationDirectory() + "\\Task\\System\\";
        /// <summary>
        /// Holds the full paths from the last refresh; on selection, a task's file is found by
        /// matching the file name without extension against the task's Name.
        /// </summary>
        List<string> AllFiles = new List<string>();
        Model.TaskInfo.Task SelecttedTask { get; set; } = null;
        public NetWork Network { get;set; } = new NetWork();
        /// <summary>
        /// Loaded binds this list one-way as LV_Tasks' ItemsSource; it is cleared on unload and
        /// refilled by RefreshTaskList.
        /// </summary>
        public SafeListObserverable<Model.TaskInfo.Task> TaskList { get; set; } = new SafeListObserverable<Model.TaskInfo.Task>();
        Model.TaskInfo.DelayTask delayTask = new Model.TaskInfo.DelayTask(100);
        /// <summary>
        /// Pairs each side panel with whether it is currently shown; Side_SelecttedTaskItem_Click
        /// flips this flag.
        /// </summary>
        List<(TaskEditorContainerChild, bool)> SideChildren { get; set; } = new List<(TaskEditorContainerChild, bool)>();
        public TaskEditor()

        {
            InitializeComponent();
        }


        #region 任务列表操作
        private void LV_Tasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Requires Modify rather than Read, so a user without modify rights cannot open a task
            // even to view it, and SelecttedTask keeps its previous value.
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Modify)) return;
            if (LV_Tasks.SelectedItem == null) return;
            SelecttedTask = LV_Tasks.SelectedItem as Model.TaskInfo.Task;
            //找到文件
            var file = AllFiles.Where(x => Path.GetFileNameWithoutExtension(x) == SelecttedTask.Name).FirstOrDefault();
            // Re-reads the task from disk instead of using the list entry, so the latest saved
            // contents are shown; for example, selecting a task named A loads the A.task file
            // found in AllFiles.
            var task = Model.TaskInfo.Global.Load(file);
            //TaskList刷新
            var taskindex = TaskList.IndexOf(SelecttedTask);
            // The index was taken from the old list instance before this swap, so the freshly
            // loaded copy takes the old entry's slot in TaskList.
            SelecttedTask = task;
            if (taskindex != -1) TaskList[taskindex] = SelecttedTask;
            TB_TaskName.Text = SelecttedTask.ShowName;
            //任务展示
            Model.TaskInfo.Global.Instance.CurrentTask = SelecttedTask;
            Model.TaskInfo.Global.LoadToNetwork(SelecttedTask, Network);
        }
        //添加
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Create)) return;
            // Empties the canvas and clears the name and selection, so the next Apply builds a new
            // task from whatever is then drawn.
            Network.Items.Clear();
            Network.Connections.Clear();
            TB_TaskName.Text = "";
            SelecttedTask = null;
            LV_Tasks.SelectedItem = null;
        }
        //删除
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Delete)) return;
            if (SelecttedTask == null) return;
            if (MessageBox.Show(CoreHelper.Map("确定要删除任务嘛"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // After the delete, the list is rebuilt from disk so the entry disappears, and the
                // selection is cleared.
                Model.TaskInfo.Global.DeleteTask(SelecttedTask);
                RefreshTaskList();
                LV_Tasks.SelectedItem = null;
            }
        }
        #endregion

        //任务列表操作工具栏
        private void LV_TaskItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Links the canvas and Network in both directions; the drop handler and the Network
            // rely on these references, so this must happen before any editing.
            taskCanvas.Network = Network;
            Network.CanvasView = taskCanvas;
            Network.ContentContainer = taskCanvas.contentContainer;
            LV_Tasks.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(TaskList)) { Source = this, Mode = BindingMode.OneWay });
            RefreshTaskList();
            // Called with null arguments; because this method toggles ConfigAreaFullScreen, the
            // editor opens full screen only if the area was not already in that state.
            ShowEditor_Click(null, null);
        }

        //刷新任务列表
        public void RefreshTaskList()
        {
            // Without Read rights the list is not cleared and keeps its current contents.
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Read)) return;
            TaskList.Clear();
            if (!Directory.Exists(SystemTaskDirectory)) Directory.CreateDirectory(SystemTaskDirectory);//创建系统任务文件夹
            var files = Directory.GetFiles(TaskDirectory, "*.task", SearchOption.AllDirectories).ToList();
            var systemToolFiles = Directory.GetFiles(SystemTaskDirectory, "*.task", SearchOption.AllDirectories).ToList();
            // The case-insensitive union drops duplicate paths; for example, a file in System is
            // returned by both searches but is listed once.
            files = files.Union(systemToolFiles, System.StringComparer.OrdinalIgnoreCase).ToList();
            AllFiles = files;
            foreach (var item in files)
            {
                var tastName = Path.GetFileNameWithoutExtension(item);
                var task = Model.TaskInfo.Global.Load(item);
                TaskList.Add(task);
            }
        }
        //拖动进来
        private void mainNetView_Drop(object sender, DragEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Modify)) return;
            TaskCanvas netView = (TaskCanvas)sender;
            TaskItemFunc item = e.Data.GetData(typeof(TaskItemFunc)) as TaskItemFunc;
            if (item != null)
            {
                // Takes the position relative to connectionsControl, so the new node appears where
                // it was dropped in the canvas's coordinate space.
                var dropPos = e.GetPosition(taskCanvas.connectionsControl);
                var taskitem = new TaskItem() { Func = item };
                taskitem.Position = dropPos;
                // Func and Position are set before Init runs.
                taskitem.Init();
                Network.Items.Add(taskitem);
            }
        }

        #region 应用
        /// <summary>
        /// 应用
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Modify)) return;
            // Only a null or empty name is rejected; a name made only of spaces passes through to
            // Compile.
            if (string.IsNullOrEmpty(TB_TaskName.Text))
            {
                MessageBox.Show(CoreHelper.Map("必须填写任务名字"));
                return;
            }
            // The returned task is not used here; the rescan makes the list show the task files as
            // they are on disk after compiling.
            var task = Global.Compile(TB_TaskName.Text, Network);
            RefreshTaskList();
        }
        #endregion

        #region 侧边栏集合

        /// <summary>
        /// Collapses the panel currently shown, then makes the given one visible and puts it in the
        /// container as its only child.
        /// </summary>
        public void ChangeSideToolsbar(TaskEditorContainerChild child)
        {
            //隐藏所有
            if (SideContainer.Child != null)
                SideContainer.Child.Visibility = Visibility.Collapsed;
            //显示特定的
            child.Visibility = Visibility.Visible;
            SideContainer.Child = child;
        }
        /// <summary>
        /// 侧边栏隐藏
        /// </summary>
        public void HideSideToolsbar()
        {
            //隐藏所有
            if (SideContainer.Child != null)
                SideContainer.Child.Visibility = Visibility.Collapsed;
        }

        //工具栏
        private void Side_SelecttedTaskItem_Click(object sender, MouseButtonEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Read)) return;
            // On a list of tuples, FirstOrDefault returns (null, false) when no TaskItemListView
            // is present, which is why the code below tests Item1 for null.
            var ite = SideChildren.Where(x => x.Item1.GetType() == typeof(TaskItemListView)).FirstOrDefault();
            if (ite.Item1 == null)
            {
                var view = new TaskItemListView();
                SideChildren.Add((view, true));
                ChangeSideToolsbar(view);
            }
            else
            {
                // Tuples are value types, so the changed tuple has to be written back by index;
                // IndexOf finds the entry through tuple value equality.
                if (ite.Item2)
                {
                    var indexOld = SideChildren.IndexOf(ite);
                    ite = (ite.Item1, false);
                    SideChildren[indexOld] = ite;
                    HideSideToolsbar();
                }
                else
                {
                    var indexOk = SideChildren.IndexOf(ite);
                    ite = (ite.Item1, true);
                    SideChildren[indexOk] = ite;
                    ChangeSideToolsbar(ite.Item1);
                }

            }
        }


        #endregion



        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closes the configuration area that hosts this editor.
            Model.Global.Canvas.ConfigAreaClose();
        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Read)) return;
            // Unlike Apply, this needs only Read rights and does not check for an empty name; a
            // null result from Compile ends the test.
            Model.TaskInfo.Task task = Model.TaskInfo.Global.Compile(TB_TaskName.Text, Network);
            if (task == null) return;
            TaskTestParaInputView win = new TaskTestParaInputView();
            win.InputsPara = task.InputParas.ToList();
            // Blocks until the dialog closes; the values entered are read back from InputsPara
            // afterwards.
            win.ShowDialog();
            Model.TaskInfo.TaskEntity entity = task.Create();
            entity.AttachToView(Network);
            // The callback assigns the dialog values to input parameters by position; for example,
            // with two inputs the first value goes to input 0 and the second to input 1.
            var result = entity.Run(t =>
            {
                var index = 0;
                foreach (var item in win.InputsPara)
                {
                    t[TaskEntity.ParaTypeEnum.Input, index].Set(item.Value);
                    index++;
                }
            });
            if (!result.Success)
                MessageBox.Show(result.Message);
        }

        private void ShowEditor_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Read)) return;
            //全屏
            var configArea = Model.Global.Canvas.ConfigArea;
            var containerGrid = Model.Global.Canvas.ContainerGrid;
            var canvasDrawInfo = Model.Global.Canvas.CanvasDrawInfo;
            var borderToolsbar = Model.Global.Canvas.BorderToolsbar;
            //检查是否已经打开
            if (!Model.Global.Canvas.ConfigAreaFullScreen)
            {
                // Full screen sizes the config area to the container's actual size and collapses
                // the info strip and toolbar to height 0.
                configArea.Width = containerGrid.ActualWidth;
                configArea.Height = containerGrid.ActualHeight;
                canvasDrawInfo.Height = 0;
                borderToolsbar.Height = 0;
                // A star width lets the editor column take all the remaining width.
                Grid_Editor.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                Border_Editor.Visibility = Visibility.Visible;
                Model.Global.Canvas.ConfigAreaFullScreen = true;
                Btn_Save.Visibility = Visibility.Visible;
                Btn_ShowEditor.Content = CoreHelper.Map("隐藏编辑器");
                Btn_CloseEx.Visibility = Visibility.Collapsed;
                Btn_Add.Visibility = Visibility.Visible;
                Btn_Delete.Visibility = Visibility.Visible;
            }
            else
            {
                // NaN returns the config area to automatic sizing, and the strip and toolbar get
                // their fixed heights back.
                configArea.Width = double.NaN;
                configArea.Height = double.NaN;
                canvasDrawInfo.Height = 22;
                borderToolsbar.Height = 26;
                Grid_Editor.ColumnDefinitions[1].Width = new GridLength(0);
                Border_Editor.Visibility = Visibility.Collapsed;
                Model.Global.Canvas.ConfigAreaFullScreen = false;
                Btn_Save.Visibility = Visibility.Collapsed;
                Btn_ShowEditor.Content = CoreHelper.Map("显示编辑器");
                Btn_CloseEx.Visibility = Visibility.Visible;
                Btn_Add.Visibility = Visibility.Collapsed;
                Btn_Delete.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Empties the bound list on unload; the next Loaded refills it through
            // RefreshTaskList.
            TaskList.Clear();
        }
    }
}
