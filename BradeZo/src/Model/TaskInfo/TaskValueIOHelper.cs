/*
 * Extension helpers: Add<T> forwards to AddI or AddO so input and output lists share one method
 * name, and ToObject<T> views a slot as its typed value slot.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;

namespace BradeZo.Model.TaskInfo
{
    public static class TaskValueIOHelper
    {
        public static ParaInputs Add<T>(this ParaInputs inputs,string name, string description,bool required = true)
        {
            return inputs.AddI<T>(name, description, required);
        }
        public static ParaOutputs Add<T>(this ParaOutputs outputs, string name, string description)
        {
            return outputs.AddO<T>(name, description);
        }

        /// <summary>
        /// The cast is picked by Direction. The result is null for a null slot, an unknown
        /// direction, or a runtime type that is not TaskValueInput&lt;T&gt; or
        /// TaskValueOutput&lt;T&gt; (or a subclass); for example, a TaskValueOutput&lt;int&gt; read
        /// with ToObject&lt;long&gt; gives null.
        /// </summary>
        public static ITaskValueIO<T> ToObject<T>(this ITaskIO io)
        {
            
            if (io == null) return null;
            if (io.Direction == TaskIODirection.Input)
              return  io as TaskValueInput<T>;
            else if (io.Direction == TaskIODirection.Output)
              return  io as TaskValueOutput<T>;

            return null;
        }

        /// <summary>
        /// Same cast as the ITaskIO overload, but typed to return TaskValueOutput&lt;T&gt;
        /// directly.
        /// </summary>
        public static TaskValueOutput<T> ToObject<T>(this TaskIOOutput io)
        {

            if (io == null) return null;
            return io as TaskValueOutput<T>;
        }
    }
}
