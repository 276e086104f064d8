/*
 * Holds a task graph of task items and the connections between their input and output IOs, which
 * can be saved to and loaded from JSON. Serialize numbers items by list position and drops
 * half-attached connections; Deserialize rebuilds items first and then connections, passing this
 * task as their owner. Create clones the whole graph into a TaskEntity, rewires each cloned
 * connection to the cloned IOs through CloneFrom back-links, and then compiles the entity. Compile
 * collects the task's external inputs and outputs from its task-input and task-output items, and
 * AttachToView binds a matching network's view objects to model items by ID and IO name.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

using BradeZo.Model.Interface;
using BradeZo.View.Task;
using BradeZo.Viewer.View;
using static BradeZo.Model.Global;

namespace BradeZo.Model.TaskInfo
{
    public class Task : ITask, DalmeTo.ISerialize
    {
        public string Name { get; set; }
        /// <summary>
        /// The first read while the backing field is empty maps Name through CoreHelper.Map and
        /// caches the result, so later changes to Name are not reflected unless ShowName is set
        /// back to "".
        /// </summary>
        public string ShowName
        {
            get
            {
                if (showName == "")
                    showName = CoreHelper.Map(Name);
                return showName;
            }
            set { showName = value; }
        }
        /// <summary>
        /// Inputs, outputs and the two parameter lists below are filled by Compile, not by
        /// Deserialize.
        /// </summary>
        public SafeList<TaskItem> TaskItems { get; set; } = new SafeList<TaskItem>();
        public SafeList<ITaskIO> InputTaskIOs { get; set; } = new SafeList<ITaskIO>();
        public SafeList<ITaskIO> OutputTaskIOs { get; set; } = new SafeList<ITaskIO>();
        public SafeList<ParaType> InputParas { get; set; } = new SafeList<ParaType>();
        public SafeList<ParaType> OutputParas { get; set; } = new SafeList<ParaType>();
        public SafeList<TaskIOConnection> Connections { get; set; } = new SafeList<TaskIOConnection>();

        public object TaskInfo { get; set; }

        internal bool IsSystemTask { get; set; } = false;
        internal string Path { get; set; } = "";

        string showName = "";

        public JObject Serialize()
        {
            JObject ret = new JObject();
            ret.Add(new JProperty("Name", Name));

            // IDs are rewritten on every save to each item's position, so three items get 0, 1 and
            // 2; AttachToView later matches view items to model items by these IDs.
            int id = 0;
            JArray taskItems = new JArray();
            TaskItems.Foreach(taskItem =>
            {
                taskItem.ID = id;
                JObject taskItemObj = taskItem.Serialize();
                taskItems.Add(taskItemObj);
                id ++;
            });
            ret.Add(new JProperty("TaskItems", taskItems));

            JArray connections = new JArray();
            Connections.Foreach(connection =>
            {
                // A connection missing either end is left out of the saved JSON.
                if (connection.Input != null && connection.Output != null)
                {
                    JObject connectionObj = connection.Serialize();
                    connections.Add(connectionObj);
                }
            });
            ret.Add(new JProperty("Connections", connections));
            return ret;
        }
        public void Deserialize(object obj, JObject jobj)
        {
            // Loaded items and connections are appended to the existing lists, and any exception
            // ends loading quietly, keeping whatever was added before it.
            try
            {
                // Without a Name property nothing at all is loaded.
                if (jobj["Name"] != null)
                {
                    Name = jobj["Name"].ToObject<string>();
                    ShowName = CoreHelper.Map(Name);
                    if (jobj["TaskItems"] != null)
                    {
                        var taskItems = jobj["TaskItems"] as JArray;
                        foreach (var itemToken in taskItems)
                        {
                            var taskItem = new TaskItem();
                            taskItem.Deserialize(this, itemToken as JObject);
                            TaskItems.Add(taskItem);
                        }
                    }
                    // Connections are read after every item is in TaskItems, so each connection's
                    // Deserialize, given this task, can see the full item list.
                    if (jobj["Connections"] != null)
                    {
                        var connections = jobj["Connections"] as JArray;
                        foreach (var connectionToken in connections)
                        {
                            var connection = new TaskIOConnection();
                            connection.Deserialize(this, connectionToken as JObject);
                            Connections.Add(connection);
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Each call appends to the input and output lists without clearing them.
        /// </summary>
        public void Compile()
        {
            TaskItems.Foreach(taskItem =>
            {
                // For a 任务输入 item, only its first output IO is inspected; the first connection's
                // Input becomes the task's input, and the parameter lists every connected input as
                // a relation. An item wired to two inputs yields one InputTaskIOs entry and one
                // ParaType with two relations.
                if (taskItem.Func.Name == "任务输入")
                {
                    var inputItem = taskItem.Outputs.IOs[0];
                    if (inputItem.Connections.Count > 0)
                    {
                        InputTaskIOs.Add(inputItem.Connections[0].Input);

                        var io = inputItem.Connections[0].Input;
                        List<ITaskIO> inputs = new List<ITaskIO>();
                        inputItem.Connections.Foreach(connection =>
                        {
                            inputs.Add(connection.Input);
                        });
                        InputParas.Add(new ParaType { Name = io.Name, Type = io.Type, Relations = inputs });
                    }
                }
                else if (taskItem.Func.Name == "任务输出")
                {
                    // A 任务输出 item is handled in the same way through its first input IO, using the
                    // Output end of each connection.
                    var outputItem = taskItem.Inputs.IOs[0];
                    if (outputItem.Connections.Count > 0)
                    {
                        OutputTaskIOs.Add(outputItem.Connections[0].Output);
                    }

                    if (outputItem.Connections.Count > 0)
                    {
                        var io = outputItem.Connections[0].Output;
                        List<ITaskIO> outputs = new List<ITaskIO>();
                        outputItem.Connections.Foreach(connection =>
                        {
                            outputs.Add(connection.Output);
                        });
                        OutputParas.Add(new ParaType { Name = io.Name, Type = io.Type, Relations = outputs });
                    }
                }
            });
        }
        /// <summary>
        /// Finds an item whose function waits for a signal, that is not finished, and whose
        /// required inputs all have a ValueMirror; the lambda returns true at such an item, and
        /// null is returned when none qualifies.
        /// </summary>
        public TaskItem GetPrepareTaskItem()
        {
            TaskItem ret = null;
            TaskItems.Foreach(taskItem =>
            {
                if (taskItem.Func.WaitSignal && !taskItem.Finished)
                {
                    // Inputs that are not required never block an item, even without a value.
                    int missing = taskItem.Inputs.IOs.Where(x => x.Required && x.ValueMirror == null).Count();
                    if (missing == 0)
                    {
                        ret = taskItem;
                        return true;
                    }
                }
                return false;
            });
            return ret;
        }
        /// <summary>
        /// Builds a runnable TaskEntity with a fresh ID from clones of this task's items and
        /// connections, leaving the originals untouched.
        /// </summary>
        public TaskEntity Create()
        {
            TaskEntity taskEntity = new TaskEntity();
            taskEntity.ID = TaskEntity.GetID();
            taskEntity.Name = Name;
            taskEntity.ShowName = CoreHelper.Map(taskEntity.Name);
            TaskItems.Foreach(taskItem =>
            {
                // CloneFrom links each clone to its source item; the connection pass below depends
                // on these links to find clones.
                TaskItem newItem = taskItem.Clone();
                newItem.CloneFrom = taskItem;
                taskEntity.TaskItems.Add(newItem);
                newItem.ParentTask = taskEntity;
                foreach (var io in newItem.Inputs.IOs)
                {
                    // Every cloned input's Value change is routed to the entity's Subscribe.
                    Assist.Subscribe(Assist.WhenAnyValue(io, "Value"), taskEntity.Subscribe, false);
                }
            });
            Connections.Foreach(connection =>
            {
                TaskIOConnection newIOConn = connection.Clone();
                newIOConn.CloneFrom = connection;
                // An IO's Parent.Parent is its owning item. The original item found here leads to
                // its clone through CloneFrom, and then to the cloned IO through the IO's own
                // CloneFrom.
                var exist = TaskItems.Where(x => x == connection.Input.Parent.Parent).FirstOrDefault();
                if (exist != null)
                {
                    var target = taskEntity.TaskItems.Where(x => x.CloneFrom == exist).FirstOrDefault();
                    // The cloned IO group is pointed at its new item, so that Parent.Parent
                    // lookups on the cloned IOs reach the clone.
                    target.Inputs.Parent = target;
                    var result = target.Inputs.IOs.Where(x => x.CloneFrom == connection.Input).FirstOrDefault();
                    newIOConn.Input = result;
                }
                exist = TaskItems.Where(x => x == connection.Output.Parent.Parent).FirstOrDefault();
                if (exist != null)
                {
                    var target = taskEntity.TaskItems.Where(x => x.CloneFrom == exist).FirstOrDefault();
                    target.Outputs.Parent = target;
                    var result = target.Outputs.IOs.Where(x => x.CloneFrom == connection.Output).FirstOrDefault();
                    newIOConn.Output = result;
                }
                // Each end that was resolved registers the connection; an end that stays null is
                // skipped, but the connection is still added to the entity.
                if (newIOConn.Input != null) newIOConn.Input.ConnectionsAdd(newIOConn);
                if (newIOConn.Output != null) newIOConn.Output.ConnectionsAdd(newIOConn);
                taskEntity.Connections.Add(newIOConn);
            });
            // Compiling runs only after every connection is wired, because compiling reads each
            // IO's connections.
            taskEntity.Compile();
            return taskEntity;
        }
        public void AttachToView(NetWork network)
        {
            // A null network or a different task name leaves all views unchanged.
            if (Name == network?.TaskName)
            {
                network.Items.Foreach(taskItem =>
                {
                    if (taskItem.View != null)
                    {
                        // A view item with no matching ID gets a null model attached.
                        var model = TaskItems.Where(x => x.ID == taskItem.ID).FirstOrDefault();
                        (taskItem.View as TaskItemView).ModelAttach = model;
                    }
                    taskItem.Inputs.IOs.Foreach(io =>
                    {
                        // Each view IO is matched to the model IO of the same name on the model
                        // item that has its owner's ID; IOs whose owner is not a TaskItem are
                        // skipped.
                        var taskItemTemp = io.Parent.Parent as TaskItem;
                        if (taskItemTemp != null)
                        {
                            var model = TaskItems.Where(x => x.ID == taskItemTemp.ID).FirstOrDefault();
                            if (model != null)
                            {
                                var value = model.Inputs.IOs.Where(x => x.Name == io.Name).FirstOrDefault();
                                (io.View as TaskIOView).ModelAttach = value as TaskIO;
                            }
                        }
                    });
                    taskItem.Outputs.IOs.Foreach(io =>
                    {
                        var taskItemTemp = io.Parent.Parent as TaskItem;
                        if (taskItemTemp != null)
                        {
                            var model = TaskItems.Where(x => x.ID == taskItemTemp.ID).FirstOrDefault();
                            if (model != null)
                            {
                                var value = model.Outputs.IOs.Where(x => x.Name == io.Name).FirstOrDefault();
                                (io.View as TaskIOView).ModelAttach = value as TaskIO;
                            }
                        }
                    });
                });
            }
        }

        #region 任务参数
        public interface IParaType 
        {
            string Name { get; set; }
            Type Type { get; set; }
            object Value { get; set; }
            bool Modify { get; set; }
            List<ITaskIO> Relations { get; set; }

            /// <summary>
            /// Set returns the same instance so that calls can be chained.
            /// </summary>
            ParaType Set(object value);
            ParaType CallBack(Action<IParaType> callback);
        }
        public class ParaType : IParaType
        {
            public string Name { get; set; }
            public Type Type { get; set; }
            public object Value { get; set; }
            public bool Modify { get; set; }
            public List<ITaskIO> Relations { get; set; }

            public ParaType Set(object value)
            {
                Value = value;
                return this;
            }
            public ParaType CallBack(Action<IParaType> callback)
            {
                return this;
            }
        }
        public class ParaTypeCollection
        {
            public SafeList<ParaType> Paras { get; set; } = new SafeList<ParaType>();
            /// <summary>
            /// Parameters are looked up by name; reading a name that is absent returns null.
            /// </summary>
            public object this[string name]
            {
                get
                {
                    return Paras.Where(x => x.Name == name)?.FirstOrDefault()?.Value;
                }
                set
                {
                    // A new name needs a non-null value because its Type is taken from
                    // value.GetType(); for an existing name only Value changes and Type stays the
                    // same.
                    var para = Paras.Where(x => x.Name == name).FirstOrDefault();
                    if (para == null) Paras.Add(new ParaType { Name = name, Type = value.GetType(), Value = value });
                    else para.Value = value;
                }
            }
        }
        #endregion
    }
}
