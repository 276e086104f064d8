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
}
