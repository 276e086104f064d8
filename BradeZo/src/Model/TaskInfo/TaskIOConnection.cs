/*
 * TaskIOConnection links one task input to one task output. Building it with both endpoints, or
 * deserializing it, registers it with both endpoints through ConnectionsAdd, which binds the
 * output's Value to the input's Value. Serialization records each endpoint as the owning item's
 * ID, the slot's index and the slot's name. Deserialization resolves the endpoints inside a Task
 * by item ID and slot name.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Linq;

namespace BradeZo.Model.TaskInfo
{
    /// <summary>
    /// 任务输出对象之间的连接器
    /// </summary>
    public class TaskIOConnection : ITaskIOConnection, DalmeTo.ISerialize
    {
        public TaskIOConnection()
        {
        }
        /// <summary>
        /// A null endpoint is stored but not registered, because of the null-conditional calls.
        /// </summary>
        public TaskIOConnection(ITaskIO input, ITaskIO output)
        {
            Input = input;
            Output = output;
            input?.ConnectionsAdd(this);
            output?.ConnectionsAdd(this);
        }

        public ITaskIO Input { get; set; }
        public ITaskIO Output { get; set; }
        public object View { get; set; }

       


        /// <summary>
        /// 新的引用，一般用来赋值（深拷贝）Task时，将旧式的引用保存下来
        /// </summary>
        public TaskIOConnection CloneFrom { get; set; }



        /// <summary>
        /// Copies only the endpoint references. The copy is not registered with the endpoints, so
        /// no binding is made, and CloneFrom stays unset.
        /// </summary>
        public TaskIOConnection Clone()
        {
            TaskIOConnection connection = new TaskIOConnection();
            connection.Input = Input;
            connection.Output = Output;
            return connection;
        }
        #region 序列化与反序列化
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            // Parent.Parent goes from the slot to its TaskIOs and then to that list's owner. If
            // the owner is not an ITaskItem, the ID is written as null.
            jobj.Add(new JProperty("InputParentID", (Input.Parent.Parent as ITaskItem)?.ID));
            jobj.Add(new JProperty("InputIdx", Input.Idx));
            jobj.Add(new JProperty("InputName", Input.Name));

            jobj.Add(new JProperty("OutputParentID", (Output.Parent.Parent as ITaskItem)?.ID));
            jobj.Add(new JProperty("OutputIdx", Output.Idx));
            jobj.Add(new JProperty("OutputName", Output.Name));
            return jobj;
        }
        public void Deserialize(object obj,JObject jobj)
        {
            if (jobj == null ) return;
            int inputParentID = jobj["InputParentID"].ToObject<int>();
            int inputIdx = jobj["InputIdx"].ToObject<int>();
            string inputName = jobj["InputName"].ToObject<string>();

            int outputParentID = jobj["OutputParentID"].ToObject<int>();
            int outputIdx = jobj["OutputIdx"].ToObject<int>();
            string outputName = jobj["OutputName"].ToObject<string>();
            // The saved Idx values are read but not used; endpoints are matched by item ID and
            // slot name only. obj is treated as a Task.
            if (obj != null)
            {
                Task t = obj as Task;
                var inputItem =  t.TaskItems.Where(x => x.ID == inputParentID).FirstOrDefault();
                var input = inputItem.Inputs.IOs.Where(x => x.Name == inputName).FirstOrDefault();

                var outputItem = t.TaskItems.Where(x => x.ID == outputParentID).FirstOrDefault();
                var output = outputItem.Outputs.IOs.Where(x => x.Name == outputName).FirstOrDefault();

                this.Input = input;
                this.Output = output;
                // Registering here also creates the value binding, as the constructor does.
                Input.ConnectionsAdd(this);
                Output.ConnectionsAdd(this);
            }
        }


        #endregion
    }
}
