/*
 * Declares the event-handler delegates and shared enums of the model interface layer. Every
 * delegate takes a sender and a typed argument object. The events cover tasks being added,
 * removed, failing or finishing, plus lock, stop, offline and online, PBS detection, protocol
 * reload, route finished and routing. RoutingEventHandler differs by returning Task<Decision>, so
 * the raiser can await a handler and read its decision. The enums give system error kinds, PBS
 * status, task status, station matching mode and task IO direction.
 */
using BradeZo.Items;
using BradeZo.Model.TaskInfo;
using System.Threading.Tasks;

namespace BradeZo.Model.Interface
{
    //添加任务
    #region TaskAddedEvent
    /// <summary>
    /// 任务添加事件处理程序
    /// </summary>
    public delegate void TaskAddedEventHandler(
        /// <summary>
        /// 事件发送者
        /// </summary>
         object sender,
        /// <summary>
        /// 事件参数
        /// </summary>
         TaskAddedEventArgs e);
    #endregion

    //移除任务
    #region TaskRemovedEvent
    /// <summary>
    /// 任务移除事件处理程序
    /// </summary>
    public delegate void TaskRemovedEventHandler(
        /// <summary>
        /// 事件发送者
        /// </summary>
         object sender,
        /// <summary>
        /// 事件参数
        /// </summary>
         TaskRemovedEventArgs e);
    #endregion

    /// <summary>
    /// 任务错误事件处理程序
    /// </summary>
    public delegate void TaskErrorEventHandler(
        /// <summary>
        /// 事件发送者
        /// </summary>
         object sender,
        /// <summary>
        /// 事件参数
        /// </summary>
         TaskErrorEventArgs e);


    /// <summary>
    /// 任务完成事件处理程序
    /// </summary>
    public delegate void TaskFinishedEventHandler(
        /// <summary>
        /// 事件发送者
        /// </summary>
         object sender,
        /// <summary>
        /// 事件参数
        /// </summary>
         TaskFinishedEventArgs e);

    public delegate void IsLockEventHandler(object sender, IsLockEventArgs e);

    public delegate void NeedStopEventHandler(object sender, NeedStopEventArgs e);

    public delegate void OfflineEventHandler(object sender, OfflineEventArgs e);

    public delegate void OnlineEventHandler(object sender, OnlineEventArgs e);

    public delegate void PBSDetectEventHandler(object sender, PBSDetectEventArgs e);

    public delegate void ReloadProtocolEventHandler(object sender, ReloadProtocolEventArgs e);

    public delegate void RouteFinishedEventHandler(object sender, RouteFinishedEventArgs e);

    /// <summary>
    /// Because this delegate returns a value, invoking it with several subscribers yields only the
    /// last handler's task and Decision; the others still run, but their results are dropped.
    /// </summary>
    public delegate System.Threading.Tasks.Task<Decision> RoutingEventHandler(object sender, RoutingEventArgs e);

    public enum SystemErrorEnum
    {
        AgvIsBusying,
        AgvErrorOccur,
    }

    public enum PBSStatusEnum
    {
        None, Recover, CrashFrontLine, CrashBackLine, CrashBody
    }

    public enum TaskStatusEnum
    {
        /// <summary>
        /// Members take implicit values 0 to 4 in declaration order. Inserting or reordering
        /// members changes the number behind each status for any integer cast.
        /// </summary>
        Suspend, Running, Pause, Error, Finished
    }

    public enum StationMatchInfoModeEnum
    {
        /// <summary>
        /// 使用其附可视点标签信息
        /// </summary>
        MarkInfo,
        /// <summary>
        /// 使用站点标签
        /// </summary>
        StationMark,
    }

    public enum TaskIODirection
    {
        Input, Output
    }
}
