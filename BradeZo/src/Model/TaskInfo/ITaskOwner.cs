/*
 * A named holder of tasks with a task array and attach, remove and clear calls. Separate
 * observable lists hold suspended, running and finished tasks, typed as TaskEntity rather than
 * ITaskEntity.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.Navigation;

namespace BradeZo.Model.TaskInfo
{
    public interface ITaskOwner
    {
        string Name { get; set; }
        RouteHelper.SmartArray<ITaskEntity> Tasks { get; set; }
        void TaskAttach(ITaskEntity task);
        void TaskRemove(ITaskEntity task);
        void TaskClear();
        SafeListObserverable<TaskEntity> SuspendTask { get; set; }
        SafeListObserverable<TaskEntity> RunningTask { get; set; }
        SafeListObserverable<TaskEntity> FinishedTask { get; set; }
    }
}
