/*
 * Output slot base: the named constructor sets Direction to Output and passes required=false to
 * TaskIO.
 */
using BradeZo.Model.Interface;

namespace BradeZo.Model.TaskInfo
{
    /// <summary>
    /// 输出
    /// </summary>
    public class TaskIOOutput : TaskIO
    {
        public TaskIOOutput()
        {
        }
        public TaskIOOutput(string name, string description) : base(name, description, false)
        {
            Direction = TaskIODirection.Output;
        }
    }
}
