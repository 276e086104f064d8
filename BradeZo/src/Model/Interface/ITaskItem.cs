/*
 * Describes one step of a task. It has an ID and status, input and output parameter sets, the
 * ITaskItemFunc that carries its function, a view object with a position, run, finish and error
 * flags, its owning TaskEntity, and timeout and retry limits. Init prepares the item. RunningTime
 * and WaitSignal are read-only.
 */
using BradeZo.Model.TaskInfo;
using System;
using System.Windows;
using Point = System.Windows.Point;

namespace BradeZo.Model.Interface
{
    public interface ITaskItem : ITaskIOsOwner
    {
        int ID { get; set; }
        TaskStatusEnum Status { get; set; }
        ParaInputs Inputs { get; set; }
        ParaOutputs Outputs { get; set; }
        ITaskItemFunc Func { get; set; }
        object View { get; set; }
        bool IsSelectted { get; set; }
        Point Position { get; set; }
        bool Running { get; set; }
        bool Finished { get; set; }
        bool Error { get; set; }
        BradeZo.Model.TaskInfo.TaskEntity ParentTask { get; set; }
        bool BreakFlag { get; set; }
        int MaxTimeout { get; set; }
        int RetryTimes { get; set; }
        /// <summary>
        /// 运行的开始时间
        /// </summary>
        DateTime StartTime { get; set; }
        /// <summary>
        /// 已经运行的时间
        /// </summary>
        double RunningTime { get; }
        /// <summary>
        /// 是否支持被信号控制中断
        /// </summary>
        bool WaitSignal { get; }

        void Init();
    }
}
