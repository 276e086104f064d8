/*
 * Models a task's editable graph and the store of compiled tasks. NetWork holds the items,
 * connections and selection shown on a canvas, and GetConnectionEndpoint marks which endpoints may
 * finish a connection begun at a given one. Global, created once through the static Instance,
 * loads every .task file under the application's Task folder into CompiledTask and finds tasks by
 * name. Compile turns a NetWork into a Task, writes its JSON and compiles it, while Load and
 * LoadToNetwork go the other way. TaskHelper looks a compiled task up by name, creates an entity,
 * applies callbacks and parameters, and runs it.
 */
#define DEBUG
using static BradeZo.Model.Global;
using BradeZo.View.Task;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static BradeZo.Model.TaskInfo.NetWork;
using Newtonsoft.Json.Linq;
using BradeZo.Model.Interface;
using System.Reflection.Metadata;
using System.Runtime;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Model.TaskInfo
{
    public class PositionChangedEventArgs : EventArgs
    {
        public System.Windows.Point Position { get; set; }

        public PositionChangedEventArgs(System.Windows.Point position)
        {
            Position = position;
        }
    }
    public class PendingConnectionEventArgs : EventArgs
    {
        public ITaskIO StartEndpoint { get; set; }


        public PendingConnectionEventArgs(ITaskIO startEndpoint)
        {
            StartEndpoint = startEndpoint;
        }
    }
    public class NetWork : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 事件通知
        /// </summary>
        /// <param name="propertyName">名字</param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
        public delegate void PendingConnectionEventHandler(object sender, PendingConnectionEventArgs e);

        public string TaskName { get; set; }
        public Canvas ContentContainer { get; set; }
        public TaskCanvas CanvasView { get; set; }
        public SafeListObserverable<TaskItem> Items { get; set; } = new SafeListObserverable<TaskItem>();
        public SafeListObserverable<TaskIOConnection> Connections { get; set; } = new SafeListObserverable<TaskIOConnection>();
        public SafeList<TaskItem> SelecttedItems { get; set; } = new SafeList<TaskItem>();

        /// <summary>
        /// Appends without checking for duplicates and leaves IsSelectted unchanged;
        /// AddSelecttedItem below does both.
        /// </summary>
        public void SelecttedItemsAdd(TaskItem taskItem)
        {
            SelecttedItems.Add(taskItem);
        }
        public void AddSelecttedItem(TaskItem item)
        {
            if (!SelecttedItems.Contains(item))
                SelecttedItems.Add(item);
            item.IsSelectted = true;
        }
        /// <summary>
        /// Has the same effect as SelecttedItemsClear below: flags are reset before the list is
        /// emptied, so no item stays marked after it leaves the selection.
        /// </summary>
        public void ClearSelecttedItems()
        {
            foreach (var t in SelecttedItems)
            {
                t.IsSelectted = false;
            }
            SelecttedItems.Clear();
        }
        public void SelecttedItemsClear()
        {
            SelecttedItems.Foreach((taskItem) =>
            {
                taskItem.IsSelectted = false;
            });
            SelecttedItems.Clear();
        }

        /// <summary>
        /// Unlike AddSelecttedItem, AddRange here does not skip items that are already selected.
        /// </summary>
        public void SelectAll()
        {
            SelecttedItems.AddRange(Items);
            foreach (var item in Items)
            {
                item.IsSelectted = true;
            }
        }
        private bool pendingFlag = false;
        /// <summary>
        /// The work runs on a thread-pool thread and, being async void, cannot be awaited, so
        /// PendingFlag's PropertyChanged is raised off the caller's thread. A null endpoint ends
        /// pending mode and marks every IO valid again. Otherwise every IO of the same kind as
        /// first is set invalid, and every IO of the opposite kind gets the result of
        /// TaskCanvas.ConnectionValidCheck(first, tio).
        /// </summary>
        public async void GetConnectionEndpoint(ITaskIO first)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                if(first == null)
                {
                    PendingFlag = false;
                    foreach(var item in Items)
                    {
                        foreach(var input in item.Inputs.IOs)
                        {
                            input.PendingValid = true;

                        }
                        foreach(var output in item.Outputs.IOs)
                        {
                            output.PendingValid = true;
                        }
                    }
                }
                else
                {
                    PendingFlag = true;

                    foreach (var item in Items)
                    {
                        foreach (var tio in first is TaskIOInput ? item.Inputs.IOs : item.Outputs.IOs)
                        {

                            if (tio == first) tio.PendingValid = true;
                            tio.PendingValid = false;


                        }
                        foreach (var tio in first is TaskIOInput ? item.Outputs.IOs : item.Inputs.IOs)
                        {

                            if (tio == first) tio.PendingValid = true;

                            var flag = TaskCanvas.ConnectionValidCheck(first, tio);

                            tio.PendingValid = flag;
                        }
                    }
                    // The same-kind loop above left first set to false; this restores it so the
                    // starting endpoint stays valid.
                    first.PendingValid = true;
                }
                });
        }

        /// <summary>
        /// Adds nothing if this instance is already listed, or if another connection with the same
        /// Input and Output objects and indexes is. connection.Input and connection.Output must be
        /// non-null, because their Idx is read directly.
        /// </summary>
        public void AddConnection(TaskIOConnection connection)
        {
            if (!Connections.Contains(connection))
            {
                TaskIOConnection temp = Connections.Where(x =>
                x?.Input?.Idx == connection.Input.Idx &&
                x?.Output?.Idx == connection.Output.Idx &&
                x?.Input == connection.Input &&
                x?.Output == connection.Output).FirstOrDefault();
                if(temp == null)
                {
                    Connections.Add(connection);

                }
            }
        }
        /// <summary>
        /// A null connection gets through the endpoint and dispose steps because of the ?.
        /// operators. A connection that is not in Connections is still detached from its endpoints,
        /// and its view is still disposed.
        /// </summary>
        public void RemoveConnection(TaskIOConnection connection)
        {
            connection?.Input.ConnectionsRemove(connection);//连线对象在连接对象中移除,以保证输入输出点总数的正确性
            connection?.Output.ConnectionsRemove(connection);

            if (Connections.Contains(connection)) Connections.Remove(connection);


            (connection?.View as TaskIOView)?.Dispose();
        }
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool PendingFlag
        {
            get
            {
                return pendingFlag;
            }
            set
            {
                pendingFlag = value;
                OnPropertyChanged();
            }
        }

        public void ClearItems()
        {
            Items.Clear();
        }

        /// <summary>
        /// Removes the item from Items only; connections that reference it remain in Connections.
        /// </summary>
        public void DeleteItem(TaskItem item)
        {
            if (Items.Contains(item)) Items.Remove(item);
        }
    }

    public class Global : INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event PositionChangedEventHandler PositionChanged;

        public delegate void PendingConnectionEventHandler(object sender, PendingConnectionEventArgs e);
        public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

        /// <summary>
        /// Static initializers run in textual order, so this Global is constructed before the
        /// TaskDirectory fields below are initialized, and the constructor assigns them itself for
        /// that reason. The first use of Global therefore scans the disk.
        /// </summary>
        private static Global instance= new Global();
        public static Global Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Searches both task folders recursively and deletes the first file whose name without
        /// extension equals task.Name; when nothing matches, nothing is deleted. CompiledTask is
        /// left unchanged.
        /// </summary>
        public static void DeleteTask(Task task)
        {
            var list = Directory.GetFiles(TaskDirectory, "*.task", SearchOption.AllDirectories).ToList();
            var systemTaskFiles = Directory.GetFiles(SystemTaskDirectory, "*.task", SearchOption.AllDirectories).ToList();

            list.AddRange(systemTaskFiles);
            var taskNames = list.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

            if (taskNames.Contains(task.Name))
            {
                var path = list.Where(x => Path.GetFileNameWithoutExtension(x) == task.Name).FirstOrDefault();
                File.Delete(path);
            }
        }

        /// <summary>
        /// Returns null for a missing path. Otherwise it parses the file as JSON, which throws on
        /// malformed text, and lets Task.Deserialize fill a new Task before recording its path.
        /// </summary>
        public static Task Load(string path)
        {

            if (!File.Exists(path)) return null;
            var text = File.ReadAllText(path);
            Task task = new Task();

            JObject inputObj = JObject.Parse(text);
            task.Deserialize(null, inputObj);
            task.Path = path;
            return task;
        }

        public Task CurrentTask { get; set; }

        /// <summary>
        /// Replaces the network's name, items and connections with the task's, discarding what the
        /// network held; the selection is not touched.
        /// </summary>
        public static void LoadToNetwork(Task task, NetWork network)
        {
            network.TaskName = task.Name;
            network.Items.Clear();
            network.Connections.Clear();
            network.Items.AddRange(task.TaskItems);
            network.Connections.AddRange(task.Connections);

        }

        public static JObject Save(Task task)
        {
            return task.Serialize();
        }

        /// <summary>
        /// An empty network yields null and writes nothing. Otherwise the file is written to the
        /// top of the Task folder, overwriting any file of the same name, before task.Compile runs,
        /// so a failure there leaves the file on disk. The returned task is not added to
        /// CompiledTask.
        /// </summary>
        public static Task Compile(string name,NetWork network)
        {
            if (network.Items.Count == 0) return null;
            Task task = new Task();
            task.Name = name;
            task.TaskItems.AddRange(network.Items);
            task.Connections.AddRange(network.Connections);
            var outputObj = Save(task);
            string text = outputObj.ToString();
            // Both folders are created first because Directory.GetFiles below throws on a missing
            // directory.
            if (!Directory.Exists(TaskDirectory)) Directory.CreateDirectory(TaskDirectory);
            if (!Directory.Exists(SystemTaskDirectory)) Directory.CreateDirectory(SystemTaskDirectory);

            var list = Directory.GetFiles(TaskDirectory, "*.task", SearchOption.AllDirectories).ToList();
            var systemTaskFiles = Directory.GetFiles(SystemTaskDirectory, "*.task", SearchOption.AllDirectories).ToList();

            list.AddRange(systemTaskFiles);
            var taskNames = list.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

            File.WriteAllText(TaskDirectory + Path.DirectorySeparatorChar + name + ".task", text);
            task.Compile();
            return task;
        }
        private static string TaskDirectory = Associate.GetApplicationDirectory() + "\\Task\\";
        private static string SystemTaskDirectory = Associate.GetApplicationDirectory() + "\\Task\\System\\";
        public Global()
        {
            TaskDirectory = Associate.GetApplicationDirectory() + "\\Task\\";
            SystemTaskDirectory = Associate.GetApplicationDirectory() + "\\Task\\System\\";
            // Directory.CreateDirectory also creates missing parents, so this makes the Task
            // folder as well, and the GetFiles calls below find both folders present.
            if (!Directory.Exists(SystemTaskDirectory)) Directory.CreateDirectory(SystemTaskDirectory);

            var list = Directory.GetFiles(TaskDirectory, "*.task", SearchOption.AllDirectories).ToList();
            var systemTaskFiles = Directory.GetFiles(SystemTaskDirectory, "*.task", SearchOption.AllDirectories).ToList();

            list.AddRange(systemTaskFiles);

            foreach (var path in list)
            {
                var filename = Path.GetFileNameWithoutExtension(path);
                var task = Load(path);
                CompiledTask.Add(task);
            }
        }
        /// <summary>
        /// Instance field initializers run before the constructor body, so this is already a
        /// SmartArray when the constructor adds loaded tasks.
        /// </summary>
        public SmartArray<Task> CompiledTask { get; set; }=new SmartArray<Task>();


        /// <summary>
        /// Finds the first compiled task whose Name, or the result of Viewer.View.CoreHelper.Map on
        /// that name, equals name; returns null when none does.
        /// </summary>
        public Task this[string name]
        {
            get
            {
                return CompiledTask.Where(x => x.Name == name||(Viewer.View.CoreHelper.Map(x.Name)) == name).FirstOrDefault();
            }
        }

    }

    public static class TaskHelper
    {
        /// <summary>
        /// Returns null for an unknown name; otherwise asks the compiled task to create a new
        /// TaskEntity.
        /// </summary>
        internal static TaskEntity CreateTask(string name)
        {
            var task = Global.Instance[name];
            if (task == null) return null;
            return task.Create();
        }

        public static Task TaskExist(string name)
        {
            var task = Global.Instance[name];
            if(task == null) return null;
            return task;
        }


        /// <summary>
        /// Returns null when no compiled task has this name. Callbacks and taskInfo are set on the
        /// entity, and addInfos receives its RTInfos before Run. parasAction fills a parameter
        /// collection now, but the values are applied only inside the delegate passed to Run.
        /// </summary>
        public static TaskResult RunTask(string name, Action<Task.ParaTypeCollection> parasAction,Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback=null, Action errorCallback = null, Action<TaskEntity> getCargoCallback = null, Action<TaskEntity> sendCargoCallback = null, object taskInfo = null, Action<RTInfos> addInfos = null)
        {
            var entity = CreateTask(name);

            if (entity == null) return null;
            entity.FinishedCallback = finishedCallback;
            entity.ErrorCallBack = errorCallback;
            entity.GetCargoCallback = getCargoCallback;
            entity.SendCargoCallback = sendCargoCallback;

            entity.TaskInfo = taskInfo;
            (addInfos ?? (x => { }))(entity.RTInfos);
            var tp = new Task.ParaTypeCollection();
            (parasAction ?? (x => { }))(tp);
            return entity.Run((entity) =>
            {
                foreach (var p in tp.Paras)
                {
                    // A name for which entity[p.Name] gives null is skipped by ?., so it is not an
                    // error.
                    entity[p.Name]?.Set(p.Value);
                }
                // When the caller supplied no "地标信息" parameter, its value is reset to an empty
                // string. That slot is read without a null check, so the entity must have it.
                if (tp.Paras.Where(x => x.Name == "地标信息").Count() == 0)
                {
                    entity["地标信息"].Value = "";
                }
            });
        }
    }
}
