/*
 * The view of a task IO exposes only a Point position.
 */
using System.Windows;

namespace BradeZo.Model.TaskInfo
{
    /// <summary>
    /// 任务IO视野
    /// </summary>
    public interface ITaskIOView
    {
        Point Position { get; set; }
    }
}
