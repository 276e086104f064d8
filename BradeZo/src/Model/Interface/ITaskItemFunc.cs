/*
 * Holds the callable behind a task item. Function receives the task entity, the inputs and the
 * outputs, and returns an untyped object. Parent links back to the owning ITaskItem.
 */
using BradeZo.Model.TaskInfo;
using System;

namespace BradeZo.Model.Interface
{
    public interface ITaskItemFunc : ITaskIOsOwner
    {
        string IconImg { get; set; }
        string Name { get; set; }
        ITaskItem Parent { get; set; }
        TaskType TaskType { get; set; }
        ParaInputs Inputs { get; set; }
        ParaOutputs Outputs { get; set; }
        bool WaitSignal { get; set; }

        Func<TaskEntity, ParaInputs, ParaOutputs, object> Function { get; set; }
    }
}
