using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using DalmeTo;

namespace BradeZo.Items;

public partial class Agv : Item, BradeZo.Model.Interface.IAgv, ICargoAreaOwner, BradeZo.Model.Interface.IDev, BradeZo.Model.ISimpleSerialize, IItem, BradeZo.Viewer.View.ISystemObj, BradeZo.Model.Commu.ICommuOwner, INotifyPropertyChanged, BradeZo.Modules.Property.IGlobalPropertyOwner, BradeZo.Modules.Property.ReparseObject, BradeZo.Modules.Recorder.IRecordChild, BradeZo.Model.IGPropertyShowInMapOwner, BradeZo.Model.TaskInfo.ITaskOwner, BradeZo.Model.Interface.IPlacement, IMoveableDev, IResourceUser, BradeZo.Model.Interface.ICanGetViewPosition, BradeZo.Model.Interface.IPlacementOwner
{
    public DalmeTo.IAgv agvStruct;
    /// <summary>
    /// Polls the kernel every 500 ms until it returns an IAgv for this ID. It then subscribes to
    /// the events once and stops polling. If the kernel never returns one for this ID, the loop
    /// never ends.
    /// </summary>
    private async Task WaitEstablishCommunicate()
    {
        await Task.Run(async delegate
        {
            while (true)
            {
                if (agvStruct == null)
                {
                    // The lookup runs only while agvStruct is null. The loop breaks right after
                    // subscribing, so each handler is attached exactly once.
                    agvStruct = DalmeTo.Program.GetItem(DalmeTo.Program.TransferItemPropertyTypeEnum.Agv, ID) as DalmeTo.IAgv;
                    if (agvStruct != null)
                    {
                        agvStruct.GenerateNewRouteEvent += AgvStruct_GenerateNewRouteEvent;
                        agvStruct.SetCacheRouteAsyncEvent += AgvStruct_SetCacheRouteAsyncEvent;
                        agvStruct.SetCurRouteAsyncEvent += AgvStruct_SetCurRouteAsyncEvent;
                        agvStruct.CallEnterNewRouteItemAsyncEvent += AgvStruct_CallEnterNewRouteItemAsyncEvent;
                        agvStruct.CallTaskFinishedAsyncEvent += AgvStruct_CallTaskFinishedAsyncEvent;
                        agvStruct.CallRouteFinishedAsyncEvent += AgvStruct_CallRouteFinishedAsyncEvent;
                        agvStruct.CallCreateTaskFromClientAsyncEvent += AgvStruct_CallCreateTaskFromClientAsyncEvent;
                        agvStruct.CallWaitingChangedAsyncEvent += AgvStruct_CallWaitingChangedAsyncEvent;
                        break;
                    }
                }
                await Task.Delay(500);
            }
        });
		
    }

    // not built: written against kernel events of another form and UnityTask, TaskManager/TaskCreateParm/IWorkInfo, RouteFinishedParm, ControlInfo, RouteCollection.GetRoute, Set/ResetCircuit that exist nowhere (README)
#if UNBUILT_MODEL
    private async void AgvStruct_CallWaitingChangedAsyncEvent()
    {
        await UnityTask.RunTask(delegate
        {
            this.ProcessWaitString = agvStruct.ProcessWaitString;
        });
       
    }

    /// <summary>
    /// Builds and starts a system-created task for work the kernel hands over, with priority 2 and
    /// a flow count of 1. The source point is empty when no begin mark is given.
    /// </summary>
    private async void AgvStruct_CallCreateTaskFromClientAsyncEvent(IWorkInfo wi, WorkInfoType type, string beginMark = null)
    {
        Project.Instance.Using("AgvStruct_CallCreateTaskFromClientAsyncEvent", delegate
        {
            TaskCreateParm taskCreateParm = new TaskCreateParm();
            taskCreateParm.TaskMode = null;
            taskCreateParm.TaskInfo = wi.TaskContent.ToString();
            taskCreateParm.EndPoint = wi.TargetMark;
            taskCreateParm.SourcePoint = (beginMark == null) ? "" : ((beginMark == null) ? "" : beginMark);
            taskCreateParm.BeginTime = null;
            taskCreateParm.FlowCount = 1;
            taskCreateParm.TaskType = "系统创建";
            taskCreateParm.TaskPriority = 2;
            taskCreateParm.BatchNumber = "";
            taskCreateParm.TaskFinishedEvent = wi.TaskFinishedEvent;
            taskCreateParm.DealWorkTransferEvent = wi.DealWorkTransferEvent;
            taskCreateParm.StationLockChangedEvent = wi.StationLockChangedEvent;
            taskCreateParm.Start = true;
            // Runs after the task exists. It registers the task with this vehicle and attaches the
            // kernel work info when the task is an AgvTaskWithId.
            taskCreateParm.AfterCreated = delegate (IOneTaskItem oti)
            {
                this.Tasks.Add(oti);
                oti.ExecAreaOwner = this;
                oti.Tray = "";
                // SrcItem is set only when a begin mark was supplied, which matches an empty
                // SourcePoint otherwise.
                oti.SrcItem = ((beginMark != null) ? wi.BeginItem : null);
                OneTaskItem.AgvTaskWithId agvTaskWithId = oti as OneTaskItem.AgvTaskWithId;
                if (agvTaskWithId != null)
                    agvTaskWithId.WorkInfo = wi;
                Task.Delay(500).Wait();
            };
            IOneTaskItem tsk = TaskManager.Instance.CreateTask(taskCreateParm);
            // CreateTask may return null, and then nothing is started.
            if (tsk != null)
            {
                TaskManager.Instance.StartTask(tsk);
            }
        });
    }

    private async void AgvStruct_CallRouteFinishedAsyncEvent(Route route, bool success)
    {
        await UnityTask.RunTask(delegate
        {
            RouteFinishedResult = new RouteFinishedParm(route, success, "Plugin");
        });
    }

    private async void AgvStruct_CallTaskFinishedAsyncEvent(ITaskInfo task)
    {
        // Only path-check tasks update LastCheckPathCmdResult. Content that is missing, or is not
        // a FreeCheckTaskContent, counts as false.
        if (task.TaskContent?.ToString() == TaskInfoEnum.系统检测路径)
            await UnityTask.RunTask(delegate
            {
                LastCheckPathCmdResult = (task.TaskContent as FreeCheckTaskContent)?.InvokeResult == true;
            });
    }

    private async void AgvStruct_CallEnterNewRouteItemAsyncEvent(IRouteItem routeItem)
    {
        await UnityTask.RunTask(delegate
        {
            // Entering the first item of a cached route with at least two items sets PassStation
            // to that route's second station.
            if (CacheRoute != null && CacheRoute.RouteItems.Count > 1 && CacheRoute.RouteItems[0] == routeItem)
                PassStation = CacheRoute.StationItems[1].Station;
            // Claims the path for this vehicle only when ControlInfo knows the path and no one
            // holds it.
            if (ControlInfo.ContainsKeyPath(routeItem.Path.SemanticPathName) &&
                ControlInfo.IsNoneControlOfPath(routeItem.Path.SemanticPathName))
                ControlInfo.ReplaceControlOfPath(routeItem.Path.SemanticPathName, ID.ToString(), routeItem.SrcDir, false);
        });
    }

    private async void AgvStruct_SetCurRouteAsyncEvent(DalmeTo.IRoute route)
    {
        await UnityTask.RunTask(delegate
        {
            if (route != null)
                CurRoute = RouteCollection.GetRoute(route);
            else
                CurRoute = null;
        });
	}

    private async void AgvStruct_SetCacheRouteAsyncEvent(DalmeTo.IRoute route)
    {
        await UnityTask.RunTask(delegate
        {
            CacheRoute = route != null ? RouteCollection.GetRoute(route) : null;
        });
    }

    /// <summary>
    /// Path control and freeing run on the calling thread before the wrapped Route is published.
    /// Routes that are not a ViViItem skip both steps.
    /// </summary>
    private async void AgvStruct_GenerateNewRouteEvent(DalmeTo.IRoute route)
    {
        ViViItem? viViItem = route as ViViItem;
        viViItem?.UpdatePathControl(ID.ToString());
        viViItem?.AsyncFreePath(ID.ToString());
        await UnityTask.RunTask(delegate
        {
            IRoute route2 = new Route(route, this);
            PrepareRoute = route2;
        });
    }

    /// <summary>
    /// The kernel circuit is set or reset first. PrepareRoute and the change notification follow.
    /// </summary>
    private async void AgvStruct_UpdatePrepareRouteEvent(Route route)
    {
        if (route == null)
            agvStruct.ResetCircuit();
        else
            agvStruct.SetCircuit(route.ViVi, route);
        await UnityTask.RunTask((Action)delegate
        {
            PrepareRoute = route;
            // Copying the delegate to a local before the null check keeps an unsubscribe in
            // between from causing a null call.
            RouteChangedEventHandler onPrepareRouteChanged = OnPrepareRouteChanged;
            onPrepareRouteChanged?.Invoke();
        });
    }
#endif
}
