/*
 * TaskIOs is an ordered list of task slots with lookup by name, owned by an ITaskIOsOwner. Add
 * links each slot back to the list and records its index. ParaInputs and ParaOutputs force the
 * slot's Direction before adding. Their typed helpers build a TaskValueInput<T> or
 * TaskValueOutput<T> and return the list so calls can be chained. Delete forwards to each slot so
 * their connection bindings are cleared.
 */
using System;
using System.Linq;
using static BradeZo.Model.Global;
using Newtonsoft.Json.Linq;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Model.TaskInfo
{
    public class TaskIOs : ITaskIOs, DalmeTo.ISerialize
    {
        /// <summary>
        /// Returns the first slot with that name, or null when none matches.
        /// </summary>
        public virtual ITaskIO this[string name]
        {
            get => IOs.Where(x => x.Name == name).FirstOrDefault();
        }
        #region 序列化与反序列化
        public JObject Serialize()
        {
            JObject jobj= new JObject();
            // Returns null. TaskItem serializes the slots itself one by one.
            return null;
        }
        public void Deserialize(object obj,JObject jobj)
        {
        }
        #endregion
        public ITaskIOsOwner Parent { get; set; }

        public TaskIOs Add(ITaskIO io)
        {
            IOs.Add(io);
            io.Parent = this;
            // IndexOf finds the first equal element, so a third distinct slot gets Idx 2.
            io.Idx = IOs.IndexOf(io);
            return this;
        }

        public void Delete()
        {
            IOs.Foreach(io =>
            {
                io.Delete();
            });
        }

        public SafeList<ITaskIO> IOs { get; set; } = new SafeList<ITaskIO>();
    }

    public class ParaInputs : TaskIOs
    {
        public new ParaInputs Add(ITaskIO io)
        {
            io.Direction = TaskIODirection.Input;
            // base.Add returns this, so the cast succeeds whenever the list is a ParaInputs.
            return base.Add(io) as ParaInputs;
        }
        public ParaInputs AddI<T>        (string name,string description, bool required = true)
        {
            return Add(new TaskValueInput<T>(name, description, required)); 
        }
    }

    public class ParaOutputs : TaskIOs
    {
        public new ParaOutputs Add(ITaskIO io)
        {
            io.Direction = TaskIODirection.Output;
            return base.Add(io) as ParaOutputs;
        }
        public ParaOutputs AddO<T>(string name, string description)
        {
            return Add(new TaskValueOutput<T>(name, description));
        }
    }

    
}
