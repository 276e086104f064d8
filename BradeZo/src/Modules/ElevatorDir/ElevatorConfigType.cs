/*
 * Models one configured elevator: its floors, the vehicles it carries, and the travel and door
 * commands sent to it, plus a singleton collection that loads and saves all elevators. GoToFloor,
 * OpenDoor and CloseDoor send their command either through the protocol events, for communication
 * media registered via Commus, or to ElevatorVirtual under simulation. Device feedback returns
 * through the Recv methods, which update Status, CurrentFloor and each floor's door state; the
 * commands and resource callbacks read these values. Init attaches a ResourcePoint whose four
 * callbacks move the car and open or close its door for vehicles, and it starts a loop that keeps
 * reopening the door while KeepOpenDoor is set.
 */
using Modbus.Device;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.Simulator;
using BradeZo.Modules.Recorder;
using BradeZo.PublicAPI;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static BradeZo.Modules.ElevatorDir.ElevatorConfigType;

namespace BradeZo.Modules.ElevatorDir
{
    #region 事件参数类
    /// <summary>
    /// Payload of CallElevatorGoToFloorProtocolEvent, raised by GoToFloor when the command goes to
    /// the device rather than the virtual elevator.
    /// </summary>
    public class CallElevatorGoToFloorEventArgs : EventArgs
    {
        public double GoToFloor { get; set; }
        public string ElevatorName { get; set; }
    }

    /// <summary>
    /// Payload of CallElevatorOpenDoorProtocolEvent. CurrentFloor carries the floor passed to
    /// OpenDoor, which need not equal the car's current floor.
    /// </summary>
    public class CallElevatorOpenDoorEventArgs : EventArgs
    {
        public double CurrentFloor { get; set; }
        public string ElevatorName { get; set; }
    }

    public class CallElevatorCloseDoorEventArgs : EventArgs
    {
        public double CurrentFloor { get; set; }
        public string ElevatorName { get; set; }
    }


    /// <summary>
    /// CurFloor defaults to -1. CurrentFloorRecv sets it to the received floor number, and
    /// ElevatorConfigType_FloorChangedEvent looks that number up in Floors.
    /// </summary>
    public class FloorChangedEventArgs : EventArgs
    {
        public double CurFloor { get; set; } = -1;
    }

    public class UserChangedEventArgs : EventArgs
    {
        public object User { get; set; }
    }
    public class ElevatorStatusChangedEventArgs : EventArgs
    {
       public IElevatorType.ElevatorTypeStatusEnum Status { get; set; }
    }
    #endregion


    /// <summary>
    /// Status, CurrentFloor and each floor's door status hold whatever the Recv methods last
    /// reported. The commands check these values before acting, so feedback that is not current can
    /// suppress a command.
    /// </summary>
    public class ElevatorConfigType: IElevatorType
    {
        #region 定义回调
        /// <summary>
        /// Raised by CurrentFloorRecv. The constructor subscribes
        /// ElevatorConfigType_FloorChangedEvent here so that carried vehicles follow the car.
        /// </summary>
        public event IElevatorType.FloorChangedEventHandler FloorChangedEvent;
        public event IPlacementOwner.PlacementChangedEventHandler PlacementChangedEvent;

        /// <summary>
        /// The three protocol events carry commands out when simulation is off or in DigitalTwin
        /// mode. They are invoked with ?.Invoke, so a command with no subscriber goes nowhere.
        /// </summary>
        public event IElevatorType.CallElevatorGoToFloorEventHandler CallElevatorGoToFloorProtocolEvent;
        public event IElevatorType.CallElevatorOpenDoorEventHandler CallElevatorOpenDoorProtocolEvent;
        public event IElevatorType.CallElevatorCloseDoorEventHandler CallElevatorCloseDoorProtocolEvent;
        public event IElevatorType.UserChangedEventHandler UserChangedEvent;
        public event IElevatorType.ElevatorStatusChangedEventHandler ElevatorStatusChangedEvent;

        public void StartRecord() { }

        public JObject GetInfos() { return null; }

        public void PlayInfos() { }
        #endregion


        public string ShowText { get { return this.Name; } }
        public IElevatorVirtual ElevatorVirtual { get; set; }


        public Guid ID { get; set; }
        public string Name { get; set; }

        

        #region 放置车辆
        /// <summary>
        /// Raises PlacementChangedEvent with empty arguments after each change, so listeners must
        /// re-read Placements themselves.
        /// </summary>
        public void AddPlacement(IPlacement placement)
        {
            Placements.Add(placement);
            PlacementChangedEvent?.Invoke(this, new PlacementChangedEventArgs() { });
        }
        public void RemovePlacement(IPlacement placement)
        {
            Placements.Remove(placement);
            PlacementChangedEvent?.Invoke(this, new PlacementChangedEventArgs() { });
        }
        /// <summary>
        /// Returns true when any floor's bound elevator item has its view selected. A floor,
        /// binding or view that is null counts as not selected.
        /// </summary>
        public bool HaveOneSelectted()
        {
            bool ret = false;
            Floors.Foreach((floor) =>
            {
                if (floor?.BindingElevator?.View?.IsSelectted == true)
                {
                    ret = true;
                    return true;
                }                    
                return false;
            });
            return ret;
        }

        #endregion

        #region 连接回调
        /// <summary>
        /// 这个属性用于在通信连接成功后，由通信模块进行回调
        /// </summary>
        public Action<ICommuOwner, BradeZo.Model.Commu.ICommuMedia> ConnecttedCallback { get; set; } = (ICommuOwner owner, BradeZo.Model.Commu.ICommuMedia media) =>
        {
        };


        /// <summary>
        /// 这个属性用户在通信端口关闭之前，由通信模块进行回调
        /// </summary>
        public Action<ICommuOwner, BradeZo.Model.Commu.ICommuMedia> DisconnecttedCallback { get; set; } = (ICommuOwner owner, BradeZo.Model.Commu.ICommuMedia media) =>
        {

        };
        #endregion

        #region 资源申请回调方法
        /// <summary>
        /// Each call to Init adds one ResourcePoint here, and its callbacks drive this elevator.
        /// </summary>
        public SafeList<ResourcePoint> ResourcePoints { get; set; } = new SafeList<ResourcePoint>();

        #endregion
        public bool Record { get; set; } = true;


        #region 提前预申请数量
        public int AdvancePrepareCount { get; set; } = 1;
        #endregion

        #region 提前请求数量
        public int AdvanceRequestCount { get; set; } = 0;
        #endregion

        #region 延迟释放数量
        public int DelayReleaseCount { get; set; } = 1;
        #endregion

        public IElevatorType.ElevatorTypeStatusEnum Status { get; set; } = IElevatorType.ElevatorTypeStatusEnum.Stopped;
        public SafeList<IPlacement> Placements { get; set; } = new SafeList<IPlacement>();
        public SafeListObserverable<ICommuMedia> Commus { get; set; } = new SafeListObserverable<ICommuMedia>();
        public SafeListObserverable<IElevatorFloor> Floors { get; set; } = new SafeListObserverable<IElevatorFloor>();


        /// <summary>
        /// Backing field of KeepOpenDoorFloor, hidden from the debugger's variable views.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double? diy = null;

        /// <summary>
        /// OpenDoor sets KeepOpenDoor and KeepOpenDoorFloor when autoKeep is false, and CloseDoor
        /// clears them. The loop started in Init reads both.
        /// </summary>
        public bool KeepOpenDoor { get; set; } = false;
        /// <summary>
        /// Measured in seconds, because the loop in Init adds one to its counter per 1000 ms delay.
        /// </summary>
        public int OpenDoorInterval { get; set; } = 3;
        public double? KeepOpenDoorFloor { get { return diy; } set { diy = value; } }

        /// <summary>
        /// breakFlag ends the loop started in Init. Dispose sets it, and the loop sees it only
        /// after its current delay.
        /// </summary>
        private bool breakFlag = false;
        private Task task = null;

        System.Threading.CancellationTokenSource cancellationTokenSource = null;


        /// <summary>
        /// Each new instance gets a fresh ID, which Deserialize later overwrites if the JSON holds
        /// one. It joins Global.Instance.SimpleSerializes once, hooks its own collection and floor
        /// events, then lets Init build the resource point and start the door loop.
        /// </summary>
        public ElevatorConfigType()
        {
            ID = Global.GetID();
            if (!Global.Instance.SimpleSerializes.Contains(this))
                Global.Instance.SimpleSerializes.Add(this); 
            Commus.CollectionChanged += Commus_CollectionChanged;
            FloorChangedEvent += ElevatorConfigType_FloorChangedEvent;

            Init();
           
        }


        public void Init()
        {
            // First callback: it refuses when res.Capacity is at most 0, when para is not an
            // Elevator station, or when the car's floor is unknown. Otherwise it clears all
            // placements and either sends the car to the station's floor or, if already there,
            // opens the door. It returns true without waiting for either action to finish.
            ResourcePoints.Add(new ResourcePoint(this, 1,
                (res, user, para) =>
                {
                    if (res.Capacity <= 0)
                        return false;
                    if (para is Elevator elevator)
                    {
                        if (CurrentFloor == null)
                            return false;
                        Placements.Clear();
                        if (CurrentFloor.FloorNumber != elevator.ElevatorFloorDouble)                        
                            GoToFloor(elevator.ElevatorFloorDouble);                      
                        else
                        {                            
                            if (CurrentFloor.Status != IElevatorType.DoorTypeStatusEnum.Opened)                            
                                OpenDoor(elevator.ElevatorFloorDouble, false);                                                    
                        }
                        return true;
                    }
                    else
                        return false;
                },
                (res, user, para) =>
                {
                    // Second callback: it returns true only when the car is already at the
                    // station's floor with the door reported Opened, and then reissues OpenDoor,
                    // which arms keep-open. In every other case it moves or opens toward that
                    // state and returns false. For example, with the car on floor 2 and the
                    // station on floor 5, it calls GoToFloor(5) and returns false.
                    if (res.Capacity <= 0)
                        return false;
                    if (para is Elevator elevator)
                    {
                        if (CurrentFloor == null)
                            return false;
                        if (CurrentFloor.FloorNumber == elevator.ElevatorFloorDouble &&
                            CurrentFloor.Status == IElevatorType.DoorTypeStatusEnum.Opened)
                        {
                            OpenDoor(elevator.ElevatorFloorDouble, false);
                            return true;
                        }
                        else
                        {
                            if (CurrentFloor.FloorNumber != elevator.ElevatorFloorDouble)
                                GoToFloor(elevator.ElevatorFloorDouble);
                            else
                            {
                                if (CurrentFloor.Status != IElevatorType.DoorTypeStatusEnum.Opened)
                                    OpenDoor(elevator.ElevatorFloorDouble, false);
                            }
                            return false;
                        }                       
                    }
                    else
                        return false;
                },
                (res, user, para) =>
                {
                    // Third callback: it closes the door at whatever floor the car is on, which
                    // also disarms keep-open, and returns true even when the floor is unknown.
                    if (CurrentFloor != null)
                        CloseDoor(CurrentFloor.FloorNumber);
                    return true;
                },
                (res, user, para) =>
                {
                    // Fourth callback: it acts only for an IAgv whose current mark point belongs
                    // to an Elevator station, and it returns false in every case.
                    if (para is Elevator elevatorNext &&
                        user is IAgv agv)
                    {

                        #region 让出电梯                       
                        if (CurrentFloor != null && agv.Location?.OnMarkPoint?.RelationSta is Elevator elevatorNow)
                        {
                            // The vehicle's position in its cached route. A value of -1 means the
                            // station is not on the route, and nothing is done.
                            int idx = agv.CacheRoute.Stations.IndexOf(elevatorNow);
                            if (idx != -1)
                            {
                                Elevator goEle = null;
                                // goEle is the next Elevator station after the current one. For
                                // route stations [E1, A, E2, B, E3] with the vehicle at E1, goEle
                                // is E2.
                                for (int i = idx + 1; i < agv.CacheRoute.Stations.Count; i++)
                                {
                                    IStation sta = agv.CacheRoute.Stations[i];
                                    if (sta is Elevator ele2)
                                    {
                                        goEle = ele2;
                                        break;
                                    }
                                }
                                // An elevator station further along the route means the vehicle
                                // stays on board. While the door at the boarding floor is not
                                // reported Closed it is closed; once it is Closed, the car is sent
                                // to goEle's floor.
                                if (goEle != null)
                                {
                                    if (CurrentFloor.FloorNumber == elevatorNow.ElevatorFloorDouble &&
                                       CurrentFloor.Status != IElevatorType.DoorTypeStatusEnum.Closed)
                                    {                                       
                                        CloseDoor(elevatorNow.ElevatorFloorDouble);                                        
                                        // Removing before AddPlacement keeps a single entry for
                                        // the vehicle while still raising PlacementChangedEvent.
                                        Placements.Remove(agv);
                                        AddPlacement(agv);
                                    }
                                    else
                                    {
                                        if (CurrentFloor.FloorNumber != goEle.ElevatorFloorDouble)
                                            GoToFloor(goEle.ElevatorFloorDouble);

                                    }
                                }
                                else
                                {
                                    // No elevator station ahead means the vehicle gets off here.
                                    // It is removed from Placements, and the door is opened if
                                    // needed.
                                    RemovePlacement(agv);
                                    if (CurrentFloor.FloorNumber == elevatorNow.ElevatorFloorDouble &&
                                        CurrentFloor.Status != IElevatorType.DoorTypeStatusEnum.Opened)
                                    {                                      
                                            OpenDoor(elevatorNow.ElevatorFloorDouble, false);

                                    }
                                    // Door state only changes through FloorStatusRecv or
                                    // FloorDoorOpenedRecv. Right after the OpenDoor above, this
                                    // check can still be false, and a later call then finishes
                                    // this step.
                                    if (CurrentFloor.FloorNumber == elevatorNow.ElevatorFloorDouble &&
                                            CurrentFloor.Status == IElevatorType.DoorTypeStatusEnum.Opened)
                                    {
                                        // Follows Prev() from the route item whose InStation is
                                        // elevatorNow, marking each item reached as completed with
                                        // UseRatio set to EndRatio. It stops when Prev() gives
                                        // null or an item already completed. The starting item
                                        // itself is not marked.
                                        IRouteItem route = agv.CacheRoute.Routes.WhereFirstOrDefault(x => x.InStation == elevatorNow);
                                        while (true)
                                        {
                                            route = route.Prev();
                                            if (route == null || route?.Completed == true)
                                                break;

                                            route.UseRatio = route.EndRatio;
                                           
                                            route.Completed = true;
                                        }


                                    }

                                }
                                
                            }
                        }
                        #endregion
                        
                    }
                    return false;
                }));

            // breakFlag is reset so the new loop runs. If a loop was already started, its token
            // source is cancelled, and a new token source and loop replace it.
            breakFlag = false;
            if (task != null)
                cancellationTokenSource.Cancel();
            // The loop captures timeCnt, which counts seconds since the last automatic reopen. It
            // keeps counting while KeepOpenDoor is false. With the count already at 10, the first
            // pass after keep-open is armed reopens at once, and later reopens come every
            // OpenDoorInterval seconds (3 by default).
            double timeCnt = 0;
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            task = Task.Run(async () =>
            {
                while (true)
                {
                    if (KeepOpenDoor)
                    {
                        if (timeCnt >= OpenDoorInterval)
                        {
                            timeCnt = 0;
                            // Passes autoKeep as true so that this reopen leaves KeepOpenDoorFloor
                            // and KeepOpenDoor unchanged.
                            if (KeepOpenDoorFloor != null)
                                OpenDoor((double)KeepOpenDoorFloor, true);

                        }
                    }
                    // breakFlag is checked only after this delay, so stopping can take up to one
                    // second.
                    await Task.Delay(1000);
                    timeCnt++;
                    if (breakFlag)
                        break;
                }
            }, cancellationTokenSource.Token).ContinueWith(task =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }


        


        /// <summary>
        /// The elevator's position is that of the current floor's bound elevator item. When the
        /// floor or the binding is missing, it is new Point(), i.e. (0,0). Assigning to the
        /// property has no effect.
        /// </summary>
        public Point Coordinate 
        {
            get
            {
                return CurrentFloor?.BindingElevator?.Coordinate ?? new Point();
            }
            set
            {
            }
        }

        /// <summary>
        /// The floor is found by exact number, so an unknown number does nothing. Otherwise each
        /// carried placement is moved to that floor's elevator item position, its bounds are
        /// recalculated, its location is reset to Unknown and refreshed, and its view is redrawn.
        /// </summary>
        private void ElevatorConfigType_FloorChangedEvent(object sender, FloorChangedEventArgs e)
        {
            IElevatorFloor curFloor = Floors.Where(x => x.FloorNumber == e.CurFloor).FirstOrDefault();


            if (curFloor != null)
            {
                if (Placements.Count > 0)
                {
                    Placements.Foreach((placement) => {
                        if (curFloor.BindingElevator != null)
                            placement.Coordinate = curFloor.BindingElevator.Coordinate;
                        if (placement is IItem placementItem)
                            placementItem.View.CalcBound();
                        placement.Location.SetLocation(LocationInfo.LocationTypeEnum.Unknown, null, null);
                        placement.Location.Refresh();
                        if (placement is IItem placementItem2)
                            placementItem2.View.SafeInvalidate();
                    });   
                }

                
            }
        }

        /// <summary>
        /// Writes only ID, unlike Serialize, which writes the full configuration.
        /// </summary>
        public virtual JObject SimpleSerialize()
        {
            JObject obj = new JObject();
            obj.Add(new JProperty("ID", ID));
            return obj;
        }


        /// <summary>
        /// Each added ICommuMedia that has an IElevatorType event map gets this elevator
        /// registered, and each removed one is unregistered. A failure on one media is traced with
        /// its stack trace (or ignored on removal) and does not stop the others.
        /// </summary>
        protected void Commus_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e != null && e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    if (item is ICommuMedia commu)
                    {
                        try
                        {
                            var eventMap = CommuHelper.GetEventMap<IElevatorType>(commu);
                            if (eventMap == null)
                                continue;
                            eventMap.InnerRegister(this);
                        }
                        catch (Exception ex)
                        {
                            Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                        }
                    }
                }
            }
            if (e != null && e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    if (item is ICommuMedia commu)
                    {
                        try
                        {
                            var eventMap = CommuHelper.GetEventMap<IElevatorType>(commu);
                            if (eventMap == null)
                                continue;
                            eventMap.InnerUnRegister(this);
                        }
                        catch { }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the existing floor when one has exactly this number; otherwise it creates a new
        /// floor whose Parent is this elevator. Floors is then rebuilt in ascending FloorNumber
        /// order: with floors 1 and 3, adding 2 leaves 1, 2, 3.
        /// </summary>
        public IElevatorFloor AddFloor(double floorNum, string name = "", BradeZo.Model.DotInfo dot = null)
        {
            IElevatorFloor floor = this[floorNum];
            if (floor != null)
                return floor;

            ElevatorFloor newOne = new ElevatorFloor() { Name = name, FloorNumber = floorNum, Dot=dot, Parent = this };
            Floors.Add(newOne);
            var sorted = Floors.OrderBy(x =>x.FloorNumber).ToList();
            Floors.Clear();
            foreach (var item in sorted)
            {
                Floors.Add(item);
            }


            return newOne;
        }
        /// <summary>
        /// Unlike AddFloor, this does no duplicate check, so two floors can share a number, and
        /// this[double] then returns the first of them.
        /// </summary>
        public void Add(IElevatorFloor floor)
        {
            floor.Parent = this;
            Floors.Add(floor);
            var sorted = Floors.OrderBy(x => x.FloorNumber).ToList();
            Floors.Clear();
            foreach (var item in sorted)
            {
                Floors.Add(item);
            }
        }

        /// <summary>
        /// Both indexers return null when no floor matches. The numeric one uses exact double
        /// equality.
        /// </summary>
        public IElevatorFloor this[string name] => Floors.Where(x => x.Name == name).FirstOrDefault();
        
        public IElevatorFloor this[double floorNum] => Floors.Where(x => x.FloorNumber == floorNum).FirstOrDefault();

        public IElevatorFloor CurrentFloor { get; set; }


        /// <summary>
        /// Floors are read and sorted ascending, and CurrentFloor starts at the lowest one until
        /// CurrentFloorRecv reports otherwise. Commus are stored as names and resolved against
        /// Global.Instance.CommuEntitys, and names that are not found are skipped.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            // Name must be present. ID is optional; without it, the ID generated by the
            // constructor stays.
            Name = jobj["Name"].ToString();
            if (jobj["ID"] != null)
                ID = BradeZo.Viewer.View.CoreHelper.JTokenToGuid(jobj["ID"]);

            if (jobj["Floors"]!=null)
            {
                var jarr = jobj["Floors"] as JArray;
                foreach (var item in jarr)
                {
                    var newFloor = new ElevatorFloor() ;
                    newFloor.Deserialize(this, item as JObject);
                    Floors.Add(newFloor);
                }
            }

            var sorted = Floors.OrderBy(x => x.FloorNumber).ToList();
            Floors.Clear();
            foreach (var item in sorted)
            {
                Floors.Add(item);
            }
            CurrentFloor = Floors.FirstOrDefault();

            if (jobj["Commus"] != null)
            {
                var jarr = jobj["Commus"] as JArray;
                foreach (var item in jarr)
                {
                    string commuName = item.ToString();
                    var one = Global.Instance.CommuEntitys.Where(x=>x.Name == commuName).FirstOrDefault();
                    if (one != null)
                        Commus.Add(one);
                }
            }
        }

        /// <summary>
        /// Stops the keep-open loop through breakFlag, detaches the handlers the constructor
        /// attached, disposes and clears every floor, and leaves Global.Instance.SimpleSerializes.
        /// </summary>
        public void Dispose()
        {
            breakFlag = true;
            Commus.CollectionChanged -= Commus_CollectionChanged;
            FloorChangedEvent -= ElevatorConfigType_FloorChangedEvent;

            Floors.Foreach((floor) =>
            {
                floor.Dispose();
            });
            Floors.Clear();
            if (Global.Instance.SimpleSerializes.Contains(this))
                Global.Instance.SimpleSerializes.Remove(this);
        }

        /// <summary>
        /// The output mirrors Deserialize: floors in their current sorted order, and communication
        /// media by Name only. Those media must therefore exist in Global.Instance.CommuEntitys to
        /// be restored.
        /// </summary>
        public JObject Serialize()
        {
            JObject obj = new JObject();
            CommuHelper.JsonAdd(obj, "Name", Name);
            CommuHelper.JsonAdd(obj, "ID", ID);

            JArray jarr = new JArray();
            Floors.Foreach((floor) =>
            {
                jarr.Add(floor.Serialize());
            });
            CommuHelper.JsonAdd(obj, "Floors", jarr);

            jarr = new JArray();
            Commus.Foreach((commu) =>
            {
                jarr.Add(commu.Name);
            });
            CommuHelper.JsonAdd(obj, "Commus", jarr);
            return obj;
        }


        #region 动作方法

        /// <summary>
        /// Does nothing when the current floor is unknown, when the car is already at the target,
        /// or when Status is not Stopped. In DigitalTwin mode or with the simulator disabled the
        /// command goes to CallElevatorGoToFloorProtocolEvent; otherwise it goes to
        /// ElevatorVirtual.
        /// </summary>
        public void GoToFloor(double floor)
        {
            if(CurrentFloor == null) return;
            if (floor == CurrentFloor.FloorNumber)
                return;
            if(Status == IElevatorType.ElevatorTypeStatusEnum.Stopped)
            {
                if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin || !Global.Instance.SimulatorEnable)
                    CallElevatorGoToFloorProtocolEvent?.Invoke(this, new CallElevatorGoToFloorEventArgs { ElevatorName=this.Name,  GoToFloor= floor});
                else
                    ElevatorVirtual?.GoToFloor(floor);

            }
        }
        /// <summary>
        /// A direct call, with autoKeep false, arms the keep-open loop for this floor, while the
        /// loop's own calls pass true and leave that state alone. The arming happens even when the
        /// car is moving Up or Down and the door command itself is skipped.
        /// </summary>
        public void OpenDoor(double floor, bool autoKeep = false)
        {
            if (!autoKeep)
            {
                KeepOpenDoorFloor = floor;
                KeepOpenDoor = true;
            }
           
            // Door commands are skipped while the car is moving (Up or Down).
            if (this.Status != IElevatorType.ElevatorTypeStatusEnum.Up && this.Status != IElevatorType.ElevatorTypeStatusEnum.Down)
            {
                if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin || !Global.Instance.SimulatorEnable)
                    CallElevatorOpenDoorProtocolEvent?.Invoke(this, new CallElevatorOpenDoorEventArgs { ElevatorName = this.Name, CurrentFloor = floor });
                else
                    ElevatorVirtual?.OpenDoor(floor);
            }
        }

        /// <summary>
        /// Disarms keep-open in every case, even when the close command is skipped because the car
        /// is moving.
        /// </summary>
        public void CloseDoor(double floor)
        {
            KeepOpenDoorFloor = null;
            KeepOpenDoor = false;
            if (this.Status != IElevatorType.ElevatorTypeStatusEnum.Up && this.Status != IElevatorType.ElevatorTypeStatusEnum.Down)
            {
                if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin || !Global.Instance.SimulatorEnable)
                    CallElevatorCloseDoorProtocolEvent?.Invoke(this, new CallElevatorCloseDoorEventArgs { ElevatorName = this.Name, CurrentFloor = floor });
                else
                    ElevatorVirtual?.CloseDoor(floor);
            }
        }

        #endregion

        #region 事件
        /// <summary>
        /// Stores the reported status, which gates GoToFloor and both door commands, raises
        /// ElevatorStatusChangedEvent, then redraws every floor's bound elevator view.
        /// </summary>
        public void StatusRecv(IElevatorType.ElevatorTypeStatusEnum status)
        {
            this.Status = status;
            ElevatorStatusChangedEvent?.Invoke(this, new ElevatorStatusChangedEventArgs() { Status=status});
            Floors.Foreach((floor) =>
            {
                if (floor== null)
                    return;
                floor.BindingElevator?.View.SafeInvalidate();
            });
        }
        /// <summary>
        /// Unknown floor numbers are ignored. Otherwise the floor's door status, which the resource
        /// callbacks read, is updated and its view is redrawn.
        /// </summary>
        public void FloorStatusRecv(double floor, IElevatorType.DoorTypeStatusEnum status)
        {
            var floorItem = this[floor];
            if (floorItem == null)
                return;
            floorItem.Status = status;
            if (floorItem == null)
                return;
            floorItem.BindingElevator?.View.SafeInvalidate();
        }
        public IElevatorFloor PrevFloor { get; set; }

        /// <summary>
        /// An unknown number sets CurrentFloor to null, which makes GoToFloor and the resource
        /// callbacks back off. FloorChangedEvent fires only when the floor object changes: moving
        /// from floor 1 to an unknown 7 fires with CurFloor 7, but the handler finds no floor and
        /// moves nothing.
        /// </summary>
        public void CurrentFloorRecv(double floor)
        {
            PrevFloor = CurrentFloor;
            this.CurrentFloor = this[floor];
            if (PrevFloor != CurrentFloor)
            {
                FloorChangedEvent?.Invoke(this, new FloorChangedEventArgs { CurFloor = floor });               

            }
            Floors.Foreach((a) =>
            {
                if (a == null)
                    return;
                a.BindingElevator?.View.SafeInvalidate();
            });
        }
        /// <summary>
        /// Like FloorStatusRecv with the status fixed to Opened.
        /// </summary>
        public void FloorDoorOpenedRecv(double floor)
        {
            var floorItem = this[floor];
            if (floorItem == null)
                return;
            floorItem.Status = IElevatorType.DoorTypeStatusEnum.Opened;
            if (floorItem == null)
                return;
            floorItem.BindingElevator?.View.SafeInvalidate();
        }
        /// <summary>
        /// Like FloorStatusRecv with the status fixed to Closed.
        /// </summary>
        public void FloorDoorClosedRecv(double floor)
        {
            var floorItem = this[floor];
            if (floorItem == null)
                return;
            floorItem.Status = IElevatorType.DoorTypeStatusEnum.Closed;
            if (floorItem == null)
                return;
            floorItem.BindingElevator?.View.SafeInvalidate();
   
        }

        #endregion
    }


    /// <summary>
    /// Process-wide singleton, reached through Instance, that owns the ElevatorConfigType entries
    /// in Configs and loads or saves them as one Configs array.
    /// </summary>
    public class ElevatorConfigCollection : IDisposable,ISerialize
    {
        public static ElevatorConfigCollection Instance
        {
            get { return instance; }
        }
        private static ElevatorConfigCollection instance = new ElevatorConfigCollection();


        public SafeListObserverable<ElevatorConfigType> Configs { get; set; } = new SafeListObserverable<ElevatorConfigType>();

        /// <summary>
        /// Clears Configs first, so missing input leaves it empty. Each elevator is then built from
        /// JSON, and all of them are appended to Global.Instance.Elevators.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            Configs.Clear();
            if (jobj == null || jobj["Configs"] == null)
                return;
            var jarr = jobj["Configs"] as JArray;
            foreach (var item in jarr)
            {
                var newOne = new ElevatorConfigType();
                newOne.Deserialize(this, item as JObject);
                Configs.Add(newOne);
            }

            Global.Instance.Elevators.AddRange(Configs);
        }

        public void Init()
        {
            
        }

        /// <summary>
        /// Disposes each elevator, which also stops its keep-open loop, before clearing the list.
        /// </summary>
        public void Dispose()
        {
            Configs.Foreach((config) =>
            {
                config.Dispose();
            });
            Configs.Clear();
        }

        public JObject Serialize()
        {
            JObject obj = new JObject();

            JArray jarr = new JArray();
            Configs.Foreach((config) =>
            {
                jarr.Add(config.Serialize());
            });
            CommuHelper.JsonAdd(obj, "Configs", jarr);
            return obj;
        }
    }
}
