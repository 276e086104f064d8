/*
 * Models one task as a sequence of task items that an AGV carries out, and tracks where that task
 * sits in the global suspended, running and finished lists. Run calls the caller's setup action,
 * copies each input parameter's value into its related IOs, creates the cancellation source, files
 * the task as suspended and then calls RefreshTaskItem. RefreshTaskItem works on a background
 * task: it picks the next item, updates Percent, moves the task into the running lists and calls
 * Do on the item. AllFinished or FinishedProcess close the task by raising the finished event and
 * callback, moving it to the finished lists, setting the final status and calling Delete to drop
 * the IO subscriptions. Run must come before RefreshTaskItem, because RefreshTaskItem reads
 * _cts.Token, which Run creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using BradeZo.Items;
using System.Threading;

namespace BradeZo.Model.TaskInfo
{
    /// <summary>
    /// 任务实体(供用户使用)
    /// </summary>
	public class TaskEntity : Task, ITaskEntity, INotifyPropertyChanged
    {
        /// <summary>
        /// 是否第一次运行任务
        /// </summary>
        public bool FirstRun { get; set; } = true;

        /// <summary>
        /// 标识ID(全局唯一)
        /// </summary>
        public System.Guid UUID { get; set; } = System.Guid.NewGuid();

        /// <summary>
        /// 此任务是否在Web中被中止标志
        /// </summary>
        public bool KillFlag { get; set; } = false;

        /// <summary>
        /// 此任务是否在Web中被暂停标志
        /// </summary>
        public bool PauseFlag { get; set; } = false;

        /// <summary>
        /// 任务是否已经完成
        /// </summary>
        public bool Finished { get; set; } = false;

        /// <summary>
        /// 包含的路线(用于WEB调用判断)
        /// </summary>
        public SafeList<IRoute> ContainsRoutes { get; set; } = new SafeList<IRoute>();

        /// <summary>
        /// 运行时状态信息集合
        /// </summary>
        public IRunTimeInfoCollection RunTimeInfo { get; set; } = new RunTimeInfoCollection();


        /// <summary>
        /// 任务状态枚举
        /// </summary>
        TaskStatusEnum status = TaskStatusEnum.Suspend;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TaskEntity()
        {
            // Each task gets its own RTInfos, built with this task as its owner, so the runtime
            // information that Run returns in TaskResult.Infos belongs to this instance alone.
            RTInfos = new RTInfos(this);
        }

        /// <summary>
        /// 任务编号
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 附加信息
        /// </summary>
        public RTInfos RTInfos { get; set; }

        /// <summary>
        /// 所属的路线
        /// </summary>
        public IViViItem BelongRoute { get; set; }

        /// <summary>
        /// 所属的简单路线
        /// </summary>
        public SimpleRoutes BelongSimpleRoute { get; set; }


        //事件参数
        #region Event Arguments

        /// <summary>
        /// 任务完成事件参数
        /// </summary>
        public class TaskFinishedEventArgs : EventArgs
        {
            /// <summary>
            /// 执行完毕的任务对象
            /// </summary>
            public ITaskEntity Task { get; set; }

            /// <summary>
            /// 完成原因枚举
            /// </summary>
            public enum FinishedReasonEnum
            {
                /// <summary>
                /// 未知
                /// </summary>
                Unknown = 0,

                /// <summary>
                /// 成功
                /// </summary>
                Success = 1,

                /// <summary>
                /// 错误
                /// </summary>
                Error = 2,

                /// <summary>
                /// 强行结束
                /// </summary>
                Kill = 3
            }

            /// <summary>
            /// 任务结束原因
            /// </summary>
            public FinishedReasonEnum FinishedReason { get; set; }


            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="reason">完成原因</param>
            public TaskFinishedEventArgs(FinishedReasonEnum reason)
            {
                // Only the reason is set here; the code that raises the event sets Task = this in
                // an object initializer.
                FinishedReason = reason;
            }
        }


        /// <summary>
        /// 任务下一步事件参数
        /// </summary>
        public class TaskNextStepEventArgs : EventArgs
        {
            /// <summary>
            /// 上一个任务子项
            /// </summary>
            public TaskItem Prev { get; set; }

            /// <summary>
            /// 当前的任务子项
            /// </summary>
            public TaskItem Current { get; set; }
        }


        /// <summary>
        /// 任务错误事件参数
        /// </summary>
        public class TaskErrorEventArgs : EventArgs
        {
            /// <summary>
            /// 发生错误的任务子项
            /// </summary>
            public TaskItem ErrorTaskItem { get; set; }
        }


        /// <summary>
        /// 任务暂停事件参数
        /// </summary>
        public class TaskPauseEventArgs : EventArgs
        {

        }


        /// <summary>
        /// 任务继续的事件参数
        /// </summary>
        public class TaskResumeEventArgs : EventArgs
        {

        }


        #endregion Event Arguments

        #region Event Handler
        //事件处理器
        //
        /// <summary>
        /// 任务完成事件处理器
        /// </summary>
        /// <param name="sender">发送者传递对象</param>
        /// <param name="e">任务完成事件参数</param>
        public delegate void TaskFinishedEventHandler(object sender, TaskEntity.TaskFinishedEventArgs e);

        /// <summary>
        /// 任务下一步事件处理器
        /// </summary>
        /// <param name="sender">发送者传递对象</param>
        /// <param name="e">任务下一步事件参数</param>
        public delegate void TaskNextStepEventHandler(object sender, TaskEntity.TaskNextStepEventArgs e);

        /// <summary>
        /// 任务错误事件处理器
        /// </summary>
        /// <param name="sender">发送者传递对象</param>
        /// <param name="e">任务错误事件参数</param>
        public delegate void TaskErrorEventHandler(object sender, TaskEntity.TaskErrorEventArgs e);


        /// <summary>
        /// 任务暂停事件处理器
        /// </summary>
        /// <param name="sender">发送者传递对象</param>
        /// <param name="e">任务暂停事件参数</param>
        public delegate void TaskPauseEventHandler(object sender, TaskEntity.TaskPauseEventArgs e);


        /// <summary>
        /// 任务继续事件处理器
        /// </summary>
        /// <param name="sender">发送者传递对象</param>
        /// <param name="e">任务继续事件参数</param>
        public delegate void TaskResumeEventHandler(object sender, TaskEntity.TaskResumeEventArgs e);

        #endregion Event Handler

        #region Events
        //事件
        //
        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 进入下一步事件
        /// </summary>
        public event TaskNextStepEventHandler TaskNextStepEvent;


        /// <summary>
        /// 任务错误事件
        /// </summary>
        public event TaskErrorEventHandler TaskErrorEvent;


        /// <summary>
        /// 任务完成事件
        /// </summary>
        public event TaskFinishedEventHandler TaskFinishedEvent;


        /// <summary>
        /// 任务暂停事件
        /// </summary>
        public event TaskPauseEventHandler TaskPauseEvent;


        /// <summary>
        /// 任务继续事件
        /// </summary>
        public event TaskResumeEventHandler TaskResumeEvent;


        /// <summary>
        /// 任务完成后回调函数
        /// </summary>
        public System.Action<TaskFinishedEventArgs.FinishedReasonEnum> FinishedCallback { get; set; }

        /// <summary>
        /// 任务错误后的回调函数
        /// </summary>
        public System.Action ErrorCallBack { get; set; }

        /// <summary>
        /// 到达指定地点后的回调函数
        /// </summary>
        public System.Action<TaskEntity> GetCargoCallback { get; set; }

        /// <summary>
        /// 到达指定地点后的回调函数
        /// </summary>
        public System.Action<TaskEntity> SendCargoCallback { get; set; }

        /// <summary>
        /// 通知属性变更
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the null-conditional call does nothing; CallerMemberName fills
            // in the calling property, so the Status setter raises "Status".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Events

        #region Properties
        //属性
        //
        /// <summary>
        /// 任务状态
        /// </summary>
        public TaskStatusEnum Status
        {
            get
            {
                return status;
            }
            set
            {
                // The change is raised on every set, even when the new status equals the old one.
                status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 附带的标签
        /// </summary>
		public object Tag { get; set; }


        /// <summary>
        /// 任务结束的方式
        /// </summary>
        public TaskFinishedEventArgs.FinishedReasonEnum Reason { get; set; }


        /// <summary>
        /// 跳转到指定任务子项
        /// </summary>
        /// <param name="name">指定任务子项的名称</param>
		public void JumpTo(string name)
        {
            // The item is matched by Func.Name and the first match wins if names repeat; an
            // unknown name changes nothing.
            var findItem = TaskItems.Where(x => x.Func.Name == name).FirstOrDefault();
            if (findItem != null)
            {
                // Clearing Finished makes the item count as undone again in AllFinished and
                // FinishedTaskItemCount; JumpTo only repoints CurrentTaskItem and does not call
                // Do.
                findItem.Finished = false;
                CurrentTaskItem = findItem;
            }
        }

        /// <summary>
        /// 回退
        /// </summary>
		public void Fallback()
        {
            // Puts every item back to its unstarted state; BreakFlag stays true until Recovery
            // clears it.
            TaskItems.Foreach(taskItem =>
            {
                taskItem.Error = false;
                taskItem.RetryTimes = 0;
                taskItem.Finished = false;
                taskItem.Status = TaskStatusEnum.Suspend;
                taskItem.Running = false;
                taskItem.BreakFlag = true;
                // The task-input and task-output items keep their IO values, so the task's own
                // parameters survive; every other item's inputs and outputs are set to null.
                if (taskItem.Func.Name != "任务输入" && taskItem.Func.Name != "任务输出")
                {
                    taskItem.Inputs.IOs.Foreach(input =>
                    {
                        input.SetValue(null);
                    });
                    taskItem.Outputs.IOs.Foreach(output =>
                    {
                        output.SetValue(null);
                    });
                }
            });
            // With no current item, CurrentTaskItemName shows "" unless CurrentTaskItemNameIn
            // overrides it.
            CurrentTaskItem = null;
        }


        /// <summary>
        /// 任务恢复工作
        /// </summary>
		public void Recovery()
        {
            // Only clears BreakFlag on every item; it does not restart any item or call
            // RefreshTaskItem.
            TaskItems.Foreach(taskItem =>
            {
                taskItem.BreakFlag = false;
            });
        }


        /// <summary>
        /// 任务暂停
        /// </summary>
		public void Pause()
        {
            // The flag and the event are applied even when the task has already ended; the status
            // change is guarded only against Error and Finished.
            PauseFlag = true;
            TaskPauseEvent?.Invoke(this, new TaskPauseEventArgs());
            if (Status != TaskStatusEnum.Error && Status != TaskStatusEnum.Finished)
            {
                Status = TaskStatusEnum.Pause;
                if (CurrentTaskItem != null) CurrentTaskItem.Status = TaskStatusEnum.Pause;
            }
        }


        /// <summary>
        /// 任务继续
        /// </summary>
		public void Resume()
        {
            // Mirrors Pause: the flag is cleared and the event raised in every case, and the
            // status goes back to Running unless the task is in Error or Finished.
            PauseFlag = false;
            TaskResumeEvent?.Invoke(this, new TaskResumeEventArgs());
            if (Status != TaskStatusEnum.Error && Status != TaskStatusEnum.Finished)
            {
                Status = TaskStatusEnum.Running;
                if (CurrentTaskItem != null) CurrentTaskItem.Status = TaskStatusEnum.Running;
            }
        }


        /// <summary>
        /// 任务被强制中止
        /// </summary>
		public void Kill()
        {
            // KillFlag is set first so that any code checking it sees the kill before the finish
            // handlers run.
            KillFlag = true;
            // Cancelling stops a RefreshTaskItem body that has not started yet; a body already
            // running is not interrupted by the token. If Run was never called, _cts is null and
            // this step is skipped.
            _cts?.Cancel();


            // WithAgv?.Name puts an empty value into the log when no AGV is assigned.
            SLogHelper.SLogCreate($"任务删除 Agv:{WithAgv?.Name} 起点:{StartPointInfo} 终点:{EndPointInfo} 百分比:{Percent}", SLogTypeEnum.Warning, SLogSourceEnum.Task);

            // Raises the finished event and callback with the Kill reason, moves the task to the
            // finished lists, sets Status to Finished and calls Delete.
            FinishedProcess(TaskFinishedEventArgs.FinishedReasonEnum.Kill);
            if (Status != TaskStatusEnum.Error && Status != TaskStatusEnum.Finished)
            {
                Status = TaskStatusEnum.Finished;
                Delete();
                if (CurrentTaskItem != null) CurrentTaskItem.Status = TaskStatusEnum.Finished;
            }
        }


        /// <summary>
        /// 当前正在执行的选项
        /// </summary>
        public TaskItem CurrentTaskItem
        {
            // Returns the item last chosen by RefreshTaskItem, JumpTo or Fallback.
            get
            {
                return currentTaskItem;
            }
            set
            {
                // The notification names CurrentTaskItemName instead of this property, so bindings
                // to the display name refresh; bindings to CurrentTaskItem itself and to
                // CurrentTaskItemStatus get no notice.
                currentTaskItem = value;
                OnPropertyChanged("CurrentTaskItemName");
            }
        }
        TaskItem currentTaskItem = null;

        /// <summary>
        /// 进度
        /// </summary>
        public double Percent
        {
            get
            {
                return percent;
            }
            set
            {
                // Written by RefreshTaskItem after each step and set to 100 by AllFinished.
                percent = value;
                OnPropertyChanged();
            }
        }
		double percent = 0;

        /// <summary>
        /// 开始时间
        /// </summary>
        public System.DateTime StartTime { get; set; }

        /// <summary>
        /// 完成时间
        /// </summary>
        public System.DateTime FinishedTime { get; set; }

        /// <summary>
        /// 执行的小车
        /// </summary>
        public IAgv WithAgv
        {
            get
            {
                return withAgv;
            }
            set
            {
                // AgvName depends on this value, but only "WithAgv" is raised here.
                withAgv = value;
                OnPropertyChanged();
            }
        }
		IAgv withAgv = null;

        /// <summary>
        /// 执行的小车名称
        /// </summary>
        public string AgvName
        {
            get
            {
                // Returns "" when no AGV is assigned, so display code needs no null check.
                return WithAgv == null ? "" : WithAgv.Name;
            }
        }

        /// <summary>
        /// 起始点信息
        /// </summary>
        public string StartPointInfo
        {
            get
            {
                return startPointInfo;
            }
            set
            {
                // This setter and the point-info setters below follow one pattern: store the
                // value, then raise a change named after the property.
                startPointInfo = value;
                OnPropertyChanged();
            }
        }
        string startPointInfo = "";

        /// <summary>
        /// 第一个终点
        /// </summary>
        public string FirstEndPoint { get; set; }

        /// <summary>
        /// 结束点信息
        /// </summary>
        public string EndPointInfo
        {
            get
            {
                return endPointInfo;
            }
            set
            {
                endPointInfo = value;
                OnPropertyChanged();
            }
        }
        string endPointInfo = "";

        /// <summary>
        /// 目标点标记(任务执行完毕后发送此标记)
        /// </summary>
        public string TargetMark { get; set; } = "";

        /// <summary>
        /// 当前的终点信息
        /// </summary>
        public string CurrentEndPointInfo
        {
            get
            {
                return currentEndPointInfo;
            }
            set
            {
                currentEndPointInfo = value;
                OnPropertyChanged();
            }
        }
        string currentEndPointInfo = "";

        /// <summary>
        /// 附带信息
        /// </summary>
        public string AdditionInfo
        {
            get
            {
                return additionInfo;
            }
            set
            {
                additionInfo = value;
                OnPropertyChanged();
            }
        }
        string additionInfo = "";

        /// <summary>
        /// 可以识别的任务子项个数(Signal==true)
        /// </summary>
        public int WaitableTaskCount
        {
            get
            {
                // Counts the items whose own WaitSignal is set; this count is the denominator of
                // Percent.
                return TaskItems.Where(x => x.WaitSignal).Count();
            }
        }

        /// <summary>
        /// 已经完成的个数
        /// </summary>
        public int FinishedTaskItemCount
        {
            get
            {
                // Counts the waiting items already finished; for example, 2 finished out of 5
                // waiting items gives Percent 40.
                return TaskItems.Where(x => x.WaitSignal && x.Finished).Count();
            }
        }
        #endregion Properties

        #region Internal Properties
        /// <summary>
        /// 手动指定当前任务项名称
        /// </summary>
		public string CurrentTaskItemNameIn
        {
            get
            {
                return currentTaskItemNameIn;
            }
            set
            {
                // Setting a non-null name overrides the name that CurrentTaskItemName derives;
                // setting it back to null restores the derived name.
                currentTaskItemNameIn = value;
                OnPropertyChanged("CurrentTaskItemName");
            }
        }
		string currentTaskItemNameIn = null;

        /// <summary>
        /// 手动指定当前任务项状态
        /// </summary>
		public TaskStatusEnum? CurrentTaskItemStatusIn
        {
            get
            {
                return currentTaskItemStatusIn;
            }
            set
            {
                // Works like CurrentTaskItemNameIn: while this value is non-null,
                // CurrentTaskItemStatus reports it instead of the item's own status.
                currentTaskItemStatusIn = value;
                OnPropertyChanged("CurrentTaskItemStatus");
            }
        }
		TaskStatusEnum? currentTaskItemStatusIn = null;

        /// <summary>
        /// 当前任务子项名称
        /// </summary>
        public string CurrentTaskItemName
        {
            get
            {
                // The order is: the manual override, then the current item's Func.Name passed
                // through CoreHelper.Map, then "" when there is no item.
                return CurrentTaskItemNameIn != null ? CurrentTaskItemNameIn : (CurrentTaskItem == null ? "" : CoreHelper.Map(CurrentTaskItem.Func.Name));
            }
        }

        /// <summary>
        /// 当前任务子项的状态
        /// </summary>
        public TaskStatusEnum CurrentTaskItemStatus
        {
            get
            {
                // With neither an override nor a current item, the status reads as Suspend.
                return CurrentTaskItemStatusIn != null ? CurrentTaskItemStatusIn.Value : (CurrentTaskItem == null ? TaskStatusEnum.Suspend : CurrentTaskItem.Status);
            }
        }
        #endregion Internal Properties

        #region Inner Methods
        /// <summary>
        /// 内部方法：开始执行方法
        /// </summary>
        /// <param name="taskItem">任务项</param>
        public void RunFunc(TaskItem taskItem)
        {
            // A waiting item starts only when no required input has a null ValueMirror; otherwise
            // RunFunc returns and the item is left as it was, to be tried again on a later call.
            if (taskItem.Func.WaitSignal) //需要等待信号
            {
                var count = taskItem.Inputs.IOs.Where(x => x.Required && x.ValueMirror == null).Count();
                if (count > 0)
                    return;
                // Only waiting items move themselves and the task to Running here; non-waiting
                // items just get Running set and execute.
                taskItem.Status = TaskStatusEnum.Running;
                Status = TaskStatusEnum.Running;
            }
            taskItem.Running = true;
            // The function runs synchronously on the caller's thread and its return value is
            // discarded.
            taskItem.Func.Function(this, taskItem.Inputs, taskItem.Outputs);
        }

        /// <summary>
        /// This is called with the changed IO as source, and its Parent.Parent must be a TaskItem.
        /// From here only non-waiting items start; waiting items are started through RunFunc
        /// elsewhere.
        /// </summary>
        internal System.Action<object, object> Subscribe { get; set; } = (source, value) =>
        {
            // Expects a TaskIO whose Parent.Parent is a TaskItem; another source type gives null
            // here, and the next line then throws.
            TaskIO signal = (source as TaskIO);
            TaskItem item = (signal.Parent.Parent as TaskItem);
            TaskEntity task = item.ParentTask;
            // A non-waiting item runs again on every value change of any of its inputs; Delete
            // unsubscribes this delegate from those inputs.
            if (!item.Func.WaitSignal)
                task.RunFunc(item);
        };

        #endregion Inner Methods

        #region Outer Methods
        //用户可用方法
        //

        /// <summary>
        /// 获取输入参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <returns>返回参数类型，如果没有找到则返回null</returns>
        public IParaType this[string name]
        {
            get
            {
                // Only a parameter with this name whose Value is still null is returned; for
                // example, after Value is set to "A1", this indexer returns null for that name.
                var input = InputParas.Where(x => x.Name == name && x.Value == null).FirstOrDefault();
                return input;
            }
        }

        /// <summary>
        /// The value of the named input parameter as text; null when it has none.
        /// </summary>
        public string GetValue(string key) => InputParas.Where(x => x.Name == key).FirstOrDefault()?.Value?.ToString();


        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="type">参数类型</param>
        /// <param name="idx">参数索引</param>
        /// <returns>返回参数类型，如果没有找到则返回null</returns>
        public IParaType this[ParaTypeEnum type, int idx]
        {
            get
            {
                // An index outside 0..Count-1 returns null instead of throwing.
                if (type == ParaTypeEnum.Input)//输入参数
                {
                    if (idx < 0 || idx >= InputParas.Count)
                        return null;
                    else
                        return InputParas[idx];
                }
                else if (type == ParaTypeEnum.Output)//输出参数
                {
                    if (idx < 0 || idx >= OutputParas.Count)
                        return null;
                    else
                        return OutputParas[idx];
                }
                else//错误参数
                {
                    // Any other ParaTypeEnum value, for example one made by a cast, gives null.
                    return null;
                }
            }
        }


        /// <summary>
        /// Created in Run and cancelled by Kill; RefreshTaskItem passes its token to every
        /// background start.
        /// </summary>
        CancellationTokenSource _cts = null;
		/// <summary>
		/// 执行任务
		/// </summary>
		/// <returns>返回任务是否启动成功，需要后续步骤，则直接返回成功，不阻塞调用</returns>
		public TaskResult Run(Action<ITaskEntity> action)
        {
            try
            {
                // The caller's setup hook, which is skipped when null; any exception it throws
                // becomes a failed TaskResult and the task is not queued.
                action?.Invoke(this);
            }
            catch
            {
                return new TaskResult(CoreHelper.Map("任务参数出错任务无法开始"), false) { Entity = this };
            }

            //设置输入的参数
            foreach (var para in InputParas)
            {
                // Each input parameter pushes its value into every related IO, and null relations
                // are skipped. The first SetValue that returns false aborts Run, and the IOs set
                // before it keep their new values.
                foreach (var io in para.Relations)
                {
                    if (io != null)
                    {
                        if (!io.SetValue(para.Value))
                        {
                            return new TaskResult(CoreHelper.Map("任务参数出错任务无法开始"), false) { Entity = this };
                        }
                    }
                }
            }

            // Must exist before RefreshTaskItem below, which reads _cts.Token.
            _cts = new CancellationTokenSource();
            // Index 0 keeps the newest task first; the AGV is cast to Agv, so an assigned WithAgv
            // is expected to be an Agv.
            Model.Global.Instance.SuspendTask.Insert(0, this);
            if (WithAgv != null) (WithAgv as Agv).SuspendTaskAdd(this);

            // Returns at once because the step selection runs on a background task; Run does not
            // wait for the first item.
            RefreshTaskItem();
            StartTime = DateTime.Now;

            // A successful result carries both the entity and its RTInfos, so callers can read the
            // runtime information.
            return new TaskResult(CoreHelper.Map("创建成功"), true) { Entity = this, Infos = this.RTInfos };
        }

        /// <summary>
        /// 调用用户绑定的错误事件
        /// </summary>
        /// <param name="item"></param>
		public void CallTaskErrorEvent(TaskItem item)
        {
            // The event fires first, then the parameterless callback; neither one changes the
            // task's status.
            TaskErrorEvent?.Invoke(this, new TaskEntity.TaskErrorEventArgs() { ErrorTaskItem = item });
            ErrorCallBack?.Invoke();
        }

        /// <summary>
        /// 开始取得下一个任务项
        /// </summary>
		public void RefreshTaskItem()
        {
            // Each call queues one step on a long-running task under the scheduler current at the
            // time of the call; a step still waiting to start when Kill cancels the token never
            // runs.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // AllFinished closes the task itself when nothing is left, so there is nothing
                // more to pick.
                if (AllFinished()) return;

                var prev = CurrentTaskItem;
                CurrentTaskItem = GetPrepareTaskItem();
                // Uses double division, so a zero waiting count gives NaN or Infinity rather than
                // an exception; 3 of 4 finished gives 75.
                Percent = (double)FinishedTaskItemCount / (double)WaitableTaskCount * 100;

                // When no item is ready, the task stays in whichever lists it is already in.
                if (CurrentTaskItem != null)
                {
                    TaskNextStepEvent?.Invoke(this, new TaskNextStepEventArgs() { Prev = prev, Current = CurrentTaskItem });
                    Model.Global.Instance.SuspendTask.Remove(this);
                    // This runs on every step, so the IndexOf check keeps the task in RunningTask
                    // only once.
                    if (Model.Global.Instance.RunningTask.IndexOf(this) == -1) Model.Global.Instance.RunningTask.Insert(0, this);
                    if (WithAgv != null) (WithAgv as Agv).SuspendTaskRemove(this);
                    if (WithAgv != null) (WithAgv as Agv).RunningTaskAdd(this);
                    // StartTime is stamped on the item just before Do starts it.
                    CurrentTaskItem.StartTime = DateTime.Now;
                    CurrentTaskItem.Do();
                }
            }, _cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        /// 完成任务
        /// </summary>
        /// <param name="reason">完成原因</param>
        public void FinishedProcess(TaskFinishedEventArgs.FinishedReasonEnum reason = TaskFinishedEventArgs.FinishedReasonEnum.Unknown)
        {
            // Handlers and the callback run before the lists, Status and Finished are updated, so
            // they still see the task in its earlier state.
            TaskFinishedEvent?.Invoke(this, new TaskFinishedEventArgs(reason) { Task = this });
            FinishedCallback?.Invoke(reason);

            Model.Global.Instance.RunningTask.Remove(this);

            // Tasks whose TaskInfo equals this label are left out of FinishedTask; unlike
            // AllFinished, this path does not trim FinishedTask to MaxTaskRecord.
            if (TaskInfo != "推挤任务")
            {
                Model.Global.Instance.FinishedTask.Insert(0, this);
            }

            if (WithAgv != null) (WithAgv as Agv).RunningTaskRemove(this);
            if (WithAgv != null) (WithAgv as Agv).FinishedTaskAdd(this);

            FinishedTime = DateTime.Now;
            // Status becomes Finished even for Kill or Error reasons; Reason holds the cause.
            Status = TaskStatusEnum.Finished;
            if (CurrentTaskItem != null) CurrentTaskItem.Status = TaskStatusEnum.Finished;
            Finished = true;
            Reason = reason;

            // Stops further IO changes from restarting items and releases the IO sets.
            Delete();
        }


        /// <summary>
        /// 全部完成
        /// </summary>
        /// <returns>返回任务是否全部完成</returns>
        public bool AllFinished()
        {
            // ret turns false as soon as a waiting item is unfinished; the lambda returns true at
            // that point, and that value is handed back to Foreach.
            bool ret = true;
            TaskItems.Foreach(taskItem =>
            {
                if (taskItem.Func.WaitSignal && !taskItem.Finished)
                {
                    ret = false;
                    return true;
                }
                return false;
            });

            // AllFinished is more than a check: when it returns true, it has also completed the
            // task.
            if (ret)
            {
                Model.Global.Instance.RunningTask.Remove(this);
                if (TaskInfo != "推挤任务")
                    Model.Global.Instance.FinishedTask.Insert(0, this);

                //只记录前若干个已经完成的任务
                if (Model.Global.Instance.FinishedTask.Count > Model.Global.Instance.MaxTaskRecord)
                {
                    try
                    {
                        // Newest entries sit at index 0, so the oldest are cut from the end; for
                        // example, with MaxTaskRecord 100 and Count 103, cnt is 3 and indices 100
                        // to 102 are removed. Any exception from the removal is swallowed.
                        int cnt = Model.Global.Instance.FinishedTask.Count - Model.Global.Instance.MaxTaskRecord;
                        Model.Global.Instance.FinishedTask.RemoveRange(Model.Global.Instance.MaxTaskRecord, cnt);
                    }
                    catch { }
                }

                if (WithAgv != null) (WithAgv as Agv).RunningTaskRemove(this);
                if (WithAgv != null) (WithAgv as Agv).FinishedTaskAdd(this);

                FinishedTime = DateTime.Now;
                // Forced to 100 so the final value does not depend on the count ratio.
                Percent = 100;
                Status = TaskStatusEnum.Finished;
                Finished = true;

                string info = "";
                List<string> list = new List<string>();
                // Each runtime info becomes one indented "Name: Value" line; with none, info stays
                // "".
                foreach (var item in this.RTInfos.Infos)
                {
                    list.Add($"    {item.Name}: {item.Value}");
                }
                if (list.Count > 0) info = $"{CoreHelper.Map("附加信息")}: \n" + String.Join("\n", list);
                // Duration() makes the elapsed time non-negative even if the clock moved
                // backwards.
                SLogHelper.SLogCreate($"任务完成:\n    ID: {ID}\n    UUID: {UUID.ToString()}\n    进度: {Percent.ToString("0.0")}%\n    Agv: {WithAgv?.Name}\n    起始点: {StartPointInfo}\n    终点: {EndPointInfo}\n    起始时间: {StartTime.ToString("yyyy-MM-dd HH:mm:ss")}\n    结束时间: {FinishedTime.ToString("yyyy-MM-dd HH:mm:ss")}\n    共计: {SCanvas.GetDateFromSeconds(FinishedTime.Subtract(StartTime).Duration().TotalSeconds)}\n    {info}", SLogTypeEnum.Info, SLogSourceEnum.Task);

                // Unlike FinishedProcess, the Success event and callback fire after Status and
                // Finished are set.
                TaskFinishedEvent?.Invoke(this, new TaskFinishedEventArgs(TaskFinishedEventArgs.FinishedReasonEnum.Success) { Task = this });
                FinishedCallback?.Invoke(TaskFinishedEventArgs.FinishedReasonEnum.Success);

                Delete();
            }
            return ret;
        }

        /// <summary>
        /// 强行造成任务完成事件(用于放货进入队列时)
        /// </summary>
        public void FinishedTaskIn()
        {
            // Raises only the Success event: no callback, no list moves and no status change.
            TaskFinishedEvent?.Invoke(this, new TaskFinishedEventArgs(TaskFinishedEventArgs.FinishedReasonEnum.Success) { Task = this });
        }


        /// <summary>
        /// 删除生成的任务
        /// </summary>
        public void Delete()
        {
            // Removes Subscribe from each input IO's Value changes before deleting the IO sets, so
            // deleted IOs can no longer trigger RunFunc.
            TaskItems.Foreach(taskItem =>
            {
                foreach (var io in taskItem.Inputs.IOs)
                {
                    Assist.UnSubscribe(io.WhenAnyValue("Value"), Subscribe);
                }
                taskItem?.Inputs?.Delete();
                taskItem?.Outputs?.Delete();
            });

            InputTaskIOs?.Foreach(io =>
            {
                io.Delete();
            });
            OutputTaskIOs?.Foreach(io =>
            {
                io.Delete();
            });

            // RunTimeInfo is disposed last, after all IOs are gone.
            RunTimeInfo?.Dispose();
        }

        /// <summary>
        /// 获取新的任务编号
        /// </summary>
        /// <returns>新的任务编号</returns>
        public static int GetID()
        {
            // The lock keeps concurrent callers from getting the same number; the first call
            // returns 1.
            lock (_lock)
            {
                GlobalID++;
                return GlobalID;
            }
        }

        static readonly object _lock = new object();
        /// <summary>
        /// Static, so all tasks in the process share one counter that starts at 0.
        /// </summary>
        static int GlobalID = 0;

        #endregion Outer Methods

        #region Internal Classes
        /// <summary>
        /// 参数类型
        /// </summary>
        public enum ParaTypeEnum
        {
            /// <summary>
            /// Selects InputParas or OutputParas in the two-key indexer.
            /// </summary>
            Input,
            Output
        }

        #endregion Internal Classes
    }


    /// <summary>
    /// 任务结果
    /// </summary>
    public class TaskResult
    {
        /// <summary>
        /// 返回消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 附加信息
        /// </summary>
        public RTInfos Infos { get; set; }

        /// <summary>
        /// 全局标识
        /// </summary>
        public Guid UUID { get { return Entity == null ? Guid.Empty : Entity.UUID; } }

        /// <summary>
        /// 任务对象
        /// </summary>
        public TaskEntity Entity { get; set; } = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">返回消息</param>
        /// <param name="success">是否成功</param>
        public TaskResult(string message, bool success)
        {
            // Entity is left null here; TaskResult.UUID then reads Guid.Empty until Entity is set.
            Message = message;
            Success = success;
        }
    }


    /// <summary>
    /// 任务子项的容器
    /// </summary>
    public class TaskItemsContainer
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 图标的名称
        /// </summary>
        public string IconImg
        {
			// Returns the raw name as set, not the loaded image.
			get
			{
                return iconImg;
			}
            set
            {
                iconImg = value;
                // Only a non-empty name that does not parse as a long is loaded as an SVG from
                // BaseSysImgPath; for example, "123" is skipped, while "truck.svg" would be loaded
                // from that path.
                if (!String.IsNullOrEmpty(iconImg) && !long.TryParse(iconImg, out _))
                {
                    try
                    {
                        // A failed conversion is ignored and Image keeps its previous value.
                        Image = Items.Common.ConvertSvg2Img(BaseSysImgPath + iconImg);
                    }
                    catch
                    {

                    }
                }
            }
        }
        string iconImg = null;

        /// <summary>
        /// SVG对象
        /// </summary>
        public System.Windows.Media.ImageSource Image { get; set; } = null;

        /// <summary>
        /// 系统内存放图片的基础路径
        /// </summary>
        public static string BaseSysImgPath { get; set; } = Associate.GetApplicationDirectory() + @"\Resources\SysImgs\";

        /// <summary>
        /// 成员
        /// </summary>
        public SafeListObserverable<TaskItemsContainer> Members { get; set; } = new SafeListObserverable<TaskItemsContainer>();
    }


    /// <summary>
    /// 任务类型
    /// </summary>
    public class TaskType : TaskItemsContainer
    {
        /// <summary>
        /// 需要等待信号
        /// </summary>
        public bool WaitSignal { get; } = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">任务的名称</param>
        /// <param name="iconImg">任务的图标</param>
        public TaskType(string name, string iconImg)
        {
            // Setting IconImg through the property, not the field, is what triggers the image
            // load.
            Name = name;
            IconImg = iconImg;
        }
    }


    /// <summary>
    /// 任务功能
    /// </summary>
    public class TaskItemFunc : TaskItemsContainer, ITaskItemFunc, ITaskIOsOwner
    {
        /// <summary>
        /// 需要等待信号
        /// </summary>
        public bool WaitSignal { get; set; } = false;

        /// <summary>
        /// 任务类型
        /// </summary>
        public TaskType TaskType { get; set; } = null;

        /// <summary>
        /// 输入参数组件
        /// </summary>
        public ParaInputs Inputs { get; set; } = new ParaInputs();

        /// <summary>
        /// 输出参数组件
        /// </summary>
        public ParaOutputs Outputs { get; set; } = new ParaOutputs();

        /// <summary>
        /// 任务函数
        /// </summary>
        System.Func<TaskEntity, ParaInputs, ParaOutputs, object> function = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="waitSignal">需要等待信号</param>
        public TaskItemFunc(string name, bool waitSignal)
        {
            // Inputs and Outputs get their Parent before anything is added, so added entries can
            // reach this function through it.
            Name = name;
            WaitSignal = waitSignal;
            Inputs.Parent = this;
            Outputs.Parent = this;
            // Only waiting functions get the allow input and the done and error outputs;
            // non-waiting functions start with empty parameter sets.
            if (WaitSignal)
            {
                Inputs.Add(new TaskValueInput<bool?>("允许", "允许执行", true));
                Outputs.Add(new TaskValueOutput<bool?>("完成", "完成信号"))
                .Add(new TaskValueOutput<bool?>("错误", "错误信号"));
            }
        }


        /// <summary>
        /// 父项
        /// </summary>
        public ITaskItem Parent { get; set; }

        /// <summary>
        /// 任务函数
        /// </summary>
        public Func<TaskEntity, ParaInputs, ParaOutputs, object> Function
        {
            get
            {
                return function;
            }
            set
            {
                // RunFunc invokes this delegate without a null check, so it must be set before any
                // item that uses this function runs.
                function = value;
            }
        }
    }
}
