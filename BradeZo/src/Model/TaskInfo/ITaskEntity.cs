/*
 * Describes one task. It has an ID, UUID, name and display name, a status and finish reason,
 * run-time info, and the current task item. It also holds the route it belongs to, the AGV
 * carrying it, and start, end, first-end and current-end point texts. Run takes an action on the
 * entity and returns a TaskResult. Pause, Resume and Kill sit beside PauseFlag and KillFlag, and
 * Fallback and Recovery are further controls. Percent, StartTime and FinishedTime track progress.
 * Five events report next step, error, finish, pause and resume.
 */
using BradeZo.Items;
using BradeZo.Model.Interface;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace BradeZo.Model.TaskInfo
{
    public interface ITaskEntity : INotifyPropertyChanged
    {
        int ID { get; set; }
        bool FirstRun { get; set; }
        string Name { get; set; }
        /// <summary>
        /// 用于显示的头像文本，用于代替{code}，
        /// 例如一个名称为[{code}]的任务，如果自己如果没有设置此字段，
        /// [{code}]将由  车辆编号  进行替换
        /// 如果格式中不含[{code}]的文本，则会忽略
        /// </summary>
        string ShowName { get; set; }
        bool Finished { get; set; }
        TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum Reason { get; set; }
        Guid UUID { get; set; }
        RTInfos RTInfos { get; set; }
        TaskStatusEnum Status { get; set; }
        object TaskInfo { get; set; }
        bool KillFlag { get; set; }
        bool PauseFlag { get; set; }
        TaskItem CurrentTaskItem { get; set; }
        IViViItem BelongRoute { get; set; }
        /// <summary>
        /// 深拷贝
        /// </summary>
        SimpleRoutes BelongSimpleRoute { get; set; }

        /// <summary>
        /// Parameters can be looked up by name, or by parameter type plus an index within that
        /// type.
        /// </summary>
        Task.IParaType this[string name] { get; }
        Task.IParaType this[TaskEntity.ParaTypeEnum type, int idx] { get; }

        object Tag { get; set; }

        IAgv WithAgv { get; set; }
        string AgvName { get; }
        string StartPointInfo { get; set; }
        string EndPointInfo { get; set; }
        /// <summary>
        /// 间歇点标签特殊：第一个到达点，以此来建立前序导航，后面的到达点（CurrentEndPointInfo）
        /// </summary>
        string FirstEndPoint { get; set; }

        string TargetMark { get; set; }
        /// <summary>
        /// 因为是间歇点标签可能是个集合，因此当前应该为点为该EndPointInfo
        /// </summary>
        string CurrentEndPointInfo { get; set; }
        /// <summary>
        /// 附加信息
        /// </summary>
        string AdditionInfo { get; set; }

        TaskResult Run(Action<ITaskEntity> action);
        void FinishedTaskIn();
        void RefreshTaskItem();
        void Pause();
        void Resume();
        void Kill();
        double Percent { get; set; }
        DateTime StartTime { get; set; }
        DateTime FinishedTime { get; set; }

        void Fallback();
        void Recovery();

        event TaskEntity.TaskNextStepEventHandler TaskNextStepEvent;
        event TaskEntity.TaskErrorEventHandler TaskErrorEvent;
        event TaskEntity.TaskFinishedEventHandler TaskFinishedEvent;
        event TaskEntity.TaskPauseEventHandler TaskPauseEvent;
        event TaskEntity.TaskResumeEventHandler TaskResumeEvent;
    }
}
