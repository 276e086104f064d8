/*
 * Binds a task entity given on its input and reflects its progress on status, percentage and error
 * outputs, while three boolean inputs pause, resume or kill it. prevTask holds the single task
 * currently bound: when a new task arrives, the handlers come off the old one and go onto the new
 * one, and a null or non-task input just unbinds. The event handlers write the outputs from
 * prevTask, and Dispose detaches them so a disposed node stops receiving task events. Load
 * subscribes one shared handler to the task input and the three control inputs, telling them apart
 * by which endpoint changed.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 任务管理
    /// </summary>
    public class TaskManageNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "任务管理";//节点类型名称,全局唯一!
        public static string FIcon { get; set; } = "\ue6b5";
        public static int SortIndex { get; set; } = 4;
        //程序集中的所有引脚
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name => NameDefine;

        //输入端点

        private ValueNodeInput<object> Task { get; set; } = new ValueNodeInput<object>() { Name = "任务对象", Editor = new EditorTextBoxVM() };
        private ValueNodeInput<bool?> Pause { get; set; } = new ValueNodeInput<bool?>() { Name = "暂停", Editor = new EditorCheckBoxVM() };
        private ValueNodeInput<bool?> Resume { get; set; } = new ValueNodeInput<bool?>() { Name = "恢复", Editor = new EditorCheckBoxVM() };
        private ValueNodeInput<bool?> Abort { get; set; } = new ValueNodeInput<bool?>() { Name = "终止", Editor = new EditorCheckBoxVM() };

        //输出端点

        private ValueNodeOutput<string> Status { get; set; } = new ValueNodeOutput<string>() { Name = "任务状态" };
        private ValueNodeOutput<double?> Ratio { get; set; } = new ValueNodeOutput<double?>() { Name = "任务完成百分比" };
        private ValueNodeOutput<bool?> Error { get; set; } = new ValueNodeOutput<bool?>() { Name = "错误" };

        //输出信号端点

        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };


        public TaskManageNode()
        {

            InputsAdd(Task);
            InputsAdd(Pause);
            InputsAdd(Resume);
            InputsAdd(Abort);
            
            OutputsAdd(Status);
            OutputsAdd(Ratio);
            OutputsAdd(Error);
            OutputsAdd(TO);

        }


        /// <summary>
        /// Only writes the success status; ratio and error are not touched. The prevTask check
        /// ignores events that arrive when no task is bound.
        /// </summary>
        private void TaskEntity_TaskFinishedEvent(object sender, TaskEntity.TaskFinishedEventArgs e)
        {
            if (prevTask != null)
            {
                Status.Value = "任务成功";
            }
        }

        /// <summary>
        /// The percentage is read from prevTask, not from the event arguments, so it is the bound
        /// task's value at the moment the step event fires.
        /// </summary>
        private void TaskEntity_TaskNextStepEvent(object sender, TaskEntity.TaskNextStepEventArgs e)
        {
            if (prevTask != null)
            {
                Ratio.Value = prevTask.Percent;
            }
        }

        /// <summary>
        /// Sets the error flag and the error status text together.
        /// </summary>
        private void TaskEntity_TaskErrorEvent(object sender, TaskEntity.TaskErrorEventArgs e)
        {
            if (prevTask != null)
            {
                Error.Value = true;
                Status.Value = "任务错误";
            }
        }

        /// <summary>
        /// The task whose three events are currently subscribed, or null when none is bound; it is
        /// attached in Load's handler and detached on rebind, unbind and Dispose.
        /// </summary>
        TaskEntity prevTask = null;
        public override void Load()
        {

            var action = new Action<object, object>((obj, val) =>
            {

                if (obj == Task)
                {

                    // The is test alone already excludes null; any other object type falls to the
                    // unbind branch.
                    if (val != null && val is TaskEntity)
                    {
                        // Detaching first stops the old task's events from writing into this
                        // node's outputs. Binding the same task again detaches and reattaches,
                        // leaving one subscription of each handler.
                        if (prevTask != null)
                        {
                            prevTask.TaskErrorEvent -= TaskEntity_TaskErrorEvent;
                            prevTask.TaskNextStepEvent -= TaskEntity_TaskNextStepEvent;
                            prevTask.TaskFinishedEvent -= TaskEntity_TaskFinishedEvent;
                        }

                        var task = val as TaskEntity;
                        task.TaskErrorEvent += TaskEntity_TaskErrorEvent;
                        task.TaskNextStepEvent += TaskEntity_TaskNextStepEvent;
                        task.TaskFinishedEvent += TaskEntity_TaskFinishedEvent;
                        // Stored after subscribing, so the handlers' prevTask checks pass for this
                        // task's events.
                        prevTask = task;

                    }
                    else
                    {
                        // Clearing prevTask also makes the handlers ignore any event that still
                        // arrives.
                        if (prevTask != null)
                        {
                            prevTask.TaskErrorEvent -= TaskEntity_TaskErrorEvent;
                            prevTask.TaskNextStepEvent -= TaskEntity_TaskNextStepEvent;
                            prevTask.TaskFinishedEvent -= TaskEntity_TaskFinishedEvent;
                            prevTask = null;
                        }
                    }

                }
                else if (obj == Pause)
                {
                    // Pause is called only when the input changes to true. The same holds for
                    // Resume and Abort.
                    if (prevTask != null && true.Equals(val)) prevTask.Pause();
                }
                else if (obj == Resume)
                {
                    // Resume also needs a bound task; a true value with no task bound is ignored.
                    if (prevTask != null && true.Equals(val)) prevTask.Resume();
                }
                else if (obj == Abort)
                {
                    // The abort input maps to Kill on the task.
                    if (prevTask != null && true.Equals(val)) prevTask.Kill();
                }

            });

            // All four inputs are watched separately but share the one handler, which dispatches
            // on the endpoint that changed.
            Assist.Subscribe(Assist.WhenAnyValue(Task, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(Pause, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(Resume, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(Abort, x => x.Value), action, true);

        }

        public override void Dispose()
        {
            // Removes the handlers so the task no longer holds delegates pointing at this node
            // after disposal.
            if (prevTask != null)
            {
                prevTask.TaskErrorEvent -= TaskEntity_TaskErrorEvent;
                prevTask.TaskNextStepEvent -= TaskEntity_TaskNextStepEvent;
                prevTask.TaskFinishedEvent -= TaskEntity_TaskFinishedEvent;
            }

            base.Dispose();
        }

    }
}
