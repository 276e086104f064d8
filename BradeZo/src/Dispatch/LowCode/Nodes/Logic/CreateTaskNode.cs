/*
 * Runs a compiled task, chosen by name, from a low-code graph and reports its outcome and
 * completion. Selecting a task loads and compiles it into Network, then replaces the node's extra
 * input endpoints, tracked in IOEx, with one per task input parameter. A true on TI starts the
 * task with those endpoints' current values as parameters and subscribes to its finished event,
 * which sets TaskFinished and clears the task output. Only the most recently started task stays
 * subscribed; the previous one is detached on each new run and on Dispose.
 */
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Model.Global;
using BradeZo.Model.TaskInfo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class CreateTaskNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "创建任务";
        public static string FIcon { get; set; } = "\uE6B5";
        public static int SortIndex { get; set; } = 4;

        public override string Name
        {
            get
            {
                return NameDefine;
            }
        }

        /// <summary>
        /// Options are filled once in the constructor from the compiled tasks' names; the value is
        /// an index into that list.
        /// </summary>
        ValueNodeInput<int?> TaskName { get; set; } = new() { Name = "任务名称", Editor = new EditorComboBoxVM() };
        ValueNodeInput<bool?> TI { get; set; } = new() { Name = "创建任务", Editor = new EditorCheckBoxVM() };

        ValueNodeOutput<bool?> Success { get; set; } = new() { Name = "成功信号" };
        ValueNodeOutput<string> Error { get; set; } = new() { Name = "失败原因" };
        ValueNodeOutput<object> Task { get; set; } = new() { Name = "任务对象" };
        ValueNodeOutput<bool?> TaskFinished { get; set; } = new() { Name = "任务完成" };
        ValueNodeOutput<bool?> TO { get; set; } = new() { Name = "信号输出" };

        public NetWork Network { get; set; } = new();

        /// <summary>
        /// The dynamically created parameter inputs, kept apart from the fixed endpoints so only
        /// they are removed on the next selection.
        /// </summary>
        public SafeList<Endpoint> IOEx { get; set; } = new();

        /// <summary>
        /// Holds the compiled task; it is null when lookup or compilation failed, and then a TI
        /// trigger starts nothing.
        /// </summary>
        BradeZo.Model.TaskInfo.Task taskOrigin = null;
        TaskEntity prevTask = null;

        /// <summary>
        /// Parameter types in this list are kept for the new inputs; any other type, such as double
        /// or a custom class, gets a ValueNodeInput&lt;object&gt;.
        /// </summary>
        static Type[] KnownTypes = new[] { typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(bool), typeof(string), typeof(object), typeof(byte?), typeof(short?), typeof(ushort?), typeof(int?), typeof(uint?), typeof(long?), typeof(bool?) };

        public CreateTaskNode()
        {
            Model.TaskInfo.Global.Instance.CompiledTask.Foreach(task =>
            {
                TaskName.Editor.Items.Add(task.Name);
            });
            InputsAdd(TaskName);
            InputsAdd(TI);
            OutputsAdd(Success);
            OutputsAdd(Error);
            OutputsAdd(Task);
            OutputsAdd(TaskFinished);
            OutputsAdd(TO);
        }

        public bool IsKnownType(Type type)
        {
            if (KnownTypes.Contains(type)) return true;
            else return false;
        }

        public override void Load()
        {
            Action<object, object> act = (obj, val) =>
            {
                if (obj == TaskName)
                {
                    if (val != null)
                    {
                        string taskName = TaskName.Editor.Items[(int)val];
                        taskOrigin = TaskHelper.TaskExist(taskName);
                        if (taskOrigin != null)
                        {
                            // The looked-up task is loaded into Network and recompiled from it,
                            // and the compiled result replaces taskOrigin.
                            Model.TaskInfo.Global.LoadToNetwork(taskOrigin, Network);
                            taskOrigin = Model.TaskInfo.Global.Compile(taskName, Network);
                            if (taskOrigin != null)
                            {
                                var inputParas = taskOrigin.InputParas.ToList();
                                // Removal is issued before the additions so old parameter
                                // endpoints are gone before the new set arrives; if the lookup
                                // fails, earlier parameter inputs remain.
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    foreach (var c in IOEx)
                                    {
                                        if (c is InputEndpoint ie)
                                            InputsRemove(ie);
                                        else if (c is OutputEndpoint oe)
                                            OutputsRemove(oe);
                                    }
                                    IOEx.Clear();
                                });
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    int i = 0;
                                    foreach (var c in inputParas)
                                    {
                                        // An int parameter, for example, yields
                                        // ValueNodeInput<int>; the endpoint takes the parameter's
                                        // name, which RunTask's map is later keyed by.
                                        InputEndpoint ie = Activator.CreateInstance(typeof(ValueNodeInput<>).MakeGenericType(IsKnownType(c.Type) ? c.Type : typeof(object))) as InputEndpoint;
                                        ie.Name = c.Name;
                                        IOEx.Add(ie);
                                        InputsAdd(ie);
                                        i++;
                                    }
                                });
                            }
                        }
                    }
                }
                else if (obj == TI)
                {
                    if ((bool?)val == true)
                    {
                        if (taskOrigin != null)
                        {
                            // Detaching the previous entity keeps an older task's completion from
                            // setting TaskFinished during the new run.
                            if (prevTask != null)
                                prevTask.TaskFinishedEvent -= Entity_TaskFinishedEvent;
                            var res = TaskHelper.RunTask(taskOrigin.Name, paras =>
                            {
                                IOEx.Foreach(io =>
                                {
                                    // Each dynamic input's current value is stored under its name
                                    // in the parameter map.
                                    paras[io.Name] = io.CurValue;
                                });
                            });
                            if (res.Success)
                            {
                                Success.Value = true;
                                Error.Value = "";
                                // Reset so that a true appears only when this run finishes.
                                TaskFinished.Value = false;
                                Task.Value = res.Entity;
                                res.Entity.TaskFinishedEvent += Entity_TaskFinishedEvent;
                                prevTask = res.Entity;
                            }
                            else
                            {
                                // A failed start leaves TaskFinished as it was.
                                Success.Value = false;
                                Error.Value = res.Message;
                                Task.Value = null;
                            }
                        }
                    }
                    // Mirrors the trigger value whether or not a task was started.
                    TO.Value = (bool?)val;
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(TaskName, x => x.Value), act, true);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), act, true);
        }

        private void Entity_TaskFinishedEvent(object sender, TaskEntity.TaskFinishedEventArgs e)
        {
            // Clearing Task tells downstream nodes the entity no longer represents a running task.
            TaskFinished.Value = true;
            Task.Value = null;
        }

        public override void Dispose()
        {
            // Detaches the last started entity so its later completion no longer reaches this
            // node's outputs.
            if (prevTask != null)
                prevTask.TaskFinishedEvent -= Entity_TaskFinishedEvent;
            base.Dispose();
        }

        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
