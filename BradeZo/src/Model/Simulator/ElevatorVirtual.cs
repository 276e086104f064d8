/*
 * Simulates an elevator car that travels between floors and cycles its door, with one FloorVirtual
 * per floor holding that floor's door status. GoToFloor, OpenDoor and CloseDoor only change Status
 * and arm timers. A background loop started by Init ticks every 50 ms, moves the car height toward
 * the target floor, runs the door through Opening, Open, Closing and Close, and reports every
 * tenth pass. The Status setter saves the old value in PrevStatus, which the loop reads to tell an
 * arrival from the end of a door cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Text.Json;
using System.Threading.Tasks;

using EnumsNET;

using BradeZo.Model.Commu;
using BradeZo.Model.Simulator.Commu;
using BradeZo.Modules.ElevatorDir;

namespace BradeZo.Model.Simulator
{
    public class FloorVirtual : ISimulator, IFloorVirtual
    {
        public IElevatorFloor SimTarget { get; set; }
        public double FloorNumber => SimTarget == null ? -1 : SimTarget.FloorNumber;
        public double DoorOpenCloseTimeCost { get; set; } = 1.5; // Second
        public DoorStatusEnum DoorStatus { get; set; } = DoorStatusEnum.Closed;

        public void Init()
        {
        }

        public void Dispose()
        {
        }
    }

    public class ElevatorVirtualUpdateStatusEventArgs : EventArgs
    {
        public double CurrentFloor { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// One entry per floor: its floor number and its door status as an integer.
        /// </summary>
        public List<(double, int)> Floors { get; set; }
    }

    public class ElevatorVirtual : IElevatorVirtual, ICommuOwner
    {
        /// <summary>
        /// Values reach ElevatorObj by a numeric cast to IElevatorType.ElevatorTypeStatusEnum and
        /// go out as an int in DigitalTwin reports, so the member order is part of the contract.
        /// </summary>
        public enum ElevatorStatusEnum
        {
            Up,
            Down,
            Stopped,
            Open,
            Close,
            Opening,
            Closing,
            OpenWaiting
        }

        public event IElevatorVirtual.ElevatorVirtualUpdateStatusEventHandler ElevatorVirtualUpdateStatusEvent;
        public event IElevatorVirtual.ElevatorVirtualUpEventHandler ElevatorVirtualUpEvent;
        public event IElevatorVirtual.ElevatorVirtualDownEventHandler ElevatorVirtualDownEvent;
        public event IElevatorVirtual.ElevatorVirtualStoppedEventHandler ElevatorVirtualStoppedEvent;

        public string ShowText => ID.ToString(); 
        public bool Record { get; set; } = false;
        public Guid ID { get; set; } = Guid.Empty;
        public Global.SafeListObserverable<ICommuMedia> Commus { get; set; } = new Global.SafeListObserverable<ICommuMedia>();
        public IElevatorType ElevatorObj { get; set; }
        public Global.SafeList<FloorVirtual> Floors { get; set; } = new Global.SafeList<FloorVirtual>();
        public FloorVirtual CurrentFloor { get; set; }
        public double FloorHeight { get; set; } = 3.5d; // meter
        private ElevatorStatusEnum status = ElevatorStatusEnum.Stopped;
        public ElevatorStatusEnum Status
        {
            get { return status; }
            set
            {
                // PrevStatus is overwritten on every assignment, even when the value does not
                // change, so setting Stopped twice leaves PrevStatus as Stopped.
                PrevStatus = status;
                status = value;
            }
        }
        public ElevatorStatusEnum PrevStatus { get; set; } = ElevatorStatusEnum.Stopped;
        public double UpDownSpeed { get; set; } = 1.2d; // m/s
        public double OpenCloseDoorTime { get; set; } = 2.0d; // second
        public double OpenWaitingTime { get; set; } = 5.0d; // second
        public IVirtualCommu Commu { get; set; }
        public Action<ICommuOwner, ICommuMedia> ConnecttedCallback { get; set; } = (ICommuOwner owner, ICommuMedia media) =>
        {
        };
        public Action<ICommuOwner, ICommuMedia> DisconnecttedCallback { get; set; } = (ICommuOwner owner, ICommuMedia media) =>
        {
        };
        Task keepTask = null;
        System.Threading.CancellationTokenSource cancellationTokenSource = null;
        bool breakFlag = false;
        double openWaitingTimeCurrent = 0;
        double openCloseDoorTimeCurrent = 0;

        /// <summary>
        /// Car position in meters, kept as floor number times FloorHeight: floor 3 sits at 10.5 m
        /// with the default 3.5 m.
        /// </summary>
        double curFloorHeight = 0;
        double targetFloor = 0;

        public ElevatorVirtual(IElevatorType simTarget)
        {
            ElevatorObj = simTarget;

            // Floors follow the order of ElevatorObj.Floors, and Init starts the car at the first
            // one, so the elevator needs at least one floor.
            ElevatorObj.Floors.Foreach((floor) =>
            {
                Floors.Add(new FloorVirtual
                {
                    SimTarget = floor
                });
            });

            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                var (media, devInfo) = VirtualHelper.ConfigVirtualCommu(ElevatorObj);

                if (Commu == null)
                    Commu = new VirtualCommu(this, simTarget, media, devInfo);
            }

            Init();
        }

        public void Init()
        {
            // CurrentFloor must not be null here, because its floor number sets both the target
            // and the starting height.
            CurrentFloor = Floors.FirstOrDefault();
            targetFloor = CurrentFloor.FloorNumber;
            curFloorHeight = CurrentFloor.FloorNumber * FloorHeight;
            breakFlag = false;
            // Cancels the previous loop so a repeated Init does not keep two loops driving the
            // car.
            if (keepTask != null)
                cancellationTokenSource.Cancel();

            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                CommuHelper.GetEventMap<IElevatorVirtual>(Commu.Commu)?.InnerRegister(this);
            }

            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            keepTask = Task.Run(async () =>
            {
                int cnt = 0;
                while (true)
                {
                    if (Status == ElevatorStatusEnum.Stopped)
                    {
                        // Only a stop straight after Up or Down opens the door. Arrival sets
                        // Stopped with PrevStatus Up or Down, while a finished door cycle ends in
                        // Stopped with PrevStatus Close, so after that the car stays idle.
                        if (PrevStatus == ElevatorStatusEnum.Up || PrevStatus == ElevatorStatusEnum.Down)
                            OpenDoor();
                    }
                    else if (Status == ElevatorStatusEnum.Up)
                    {
                        // Each pass moves UpDownSpeed × SimulatorRate × 0.05 m: 1.2 m/s at rate 1
                        // gives 0.06 m, so one 3.5 m floor takes 59 passes, about 3 s.
                        curFloorHeight += UpDownSpeed * Global.Instance.SimulatorRate * 0.050;
                        if (curFloorHeight >= targetFloor*FloorHeight)
                        {
                            // The lookup compares floor numbers by exact equality; if none matches
                            // targetFloor, CurrentFloor becomes null.
                            CurrentFloor = Floors.Where(x => x.FloorNumber == targetFloor).FirstOrDefault();
                            Status = ElevatorStatusEnum.Stopped;
                        }
                    }
                    else if (Status == ElevatorStatusEnum.Down)
                    {
                        curFloorHeight -= UpDownSpeed * Global.Instance.SimulatorRate * 0.050;
                        if (curFloorHeight <= targetFloor*FloorHeight)
                        {
                            CurrentFloor = Floors.Where(x => x.FloorNumber == targetFloor).FirstOrDefault();
                            Status = ElevatorStatusEnum.Stopped;
                        }
                    }
                    else if (Status == ElevatorStatusEnum.Opening)
                    {
                        // The door timer counts down 50 ms × SimulatorRate per pass, as the travel
                        // does, so the default 2 s takes about 40 passes at rate 1.
                        openCloseDoorTimeCurrent -= 50 * Global.Instance.SimulatorRate / 1000d;
                        if (openCloseDoorTimeCurrent <= 0)
                        {
                            CurrentFloor.DoorStatus = DoorStatusEnum.Opened;
                            Status = ElevatorStatusEnum.Open;
                            // Arms the hold-open time, which OpenDoor(floor) rearms while the door
                            // is open.
                            openWaitingTimeCurrent = OpenWaitingTime;
                        }
                    }
                    else if (Status == ElevatorStatusEnum.Closing)
                    {
                        openCloseDoorTimeCurrent -= 50 * Global.Instance.SimulatorRate / 1000d;
                        if (openCloseDoorTimeCurrent <= 0)
                        {
                            CurrentFloor.DoorStatus = DoorStatusEnum.Closed;
                            Status = ElevatorStatusEnum.Close;
                        }
                    }
                    else if (Status == ElevatorStatusEnum.Open)
                    {
                        openWaitingTimeCurrent -= 50 * Global.Instance.SimulatorRate / 1000d;
                        // When the hold-open time runs out, the car closes itself through
                        // CloseDoor, which accepts the Open state.
                        if (openWaitingTimeCurrent <= 0)
                            CloseDoor();
                    }
                    else if(Status == ElevatorStatusEnum.Close)
                        Status = ElevatorStatusEnum.Stopped;

                    // The first report comes on the eleventh pass and then every tenth pass, about
                    // every 500 ms.
                    if(cnt >= 10) 
                    {
                        cnt = 0; 
                        var floors = new List<(double, int)>();
                        Floors.Foreach((floor) =>
                        {
                            floors.Add((floor.SimTarget.FloorNumber, (int)floor.DoorStatus));
                        });

                        if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
                        {
                            ElevatorVirtualUpdateStatusEvent?.Invoke(this, new ElevatorVirtualUpdateStatusEventArgs
                            {
                                Status = (int)Status,
                                CurrentFloor = CurrentFloor.FloorNumber,
                                Floors = floors
                            });
                        }
                        else
                        {
                            // Both casts map by numeric value, so these enums must share member
                            // order with the simulator's.
                            ElevatorObj?.StatusRecv((IElevatorType.ElevatorTypeStatusEnum)Status);
                            ElevatorObj?.CurrentFloorRecv(CurrentFloor.FloorNumber);
                            // Outside DigitalTwin mode only the current floor's door status is
                            // sent, not the whole floor list.
                            ElevatorObj?.FloorStatusRecv(CurrentFloor.FloorNumber, (IElevatorType.DoorTypeStatusEnum)CurrentFloor?.DoorStatus);
                        }
                    }
                    cnt++;

                    if (breakFlag || token.IsCancellationRequested)
                    {
                        break;
                    }

                    await Task.Delay(50);
                }
            }, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Travel starts only from Stopped, and a target equal to the current floor leaves the car
        /// Stopped. In any other state the target is replaced, and a moving car reverses when the
        /// target lies behind it.
        /// </summary>
        public void GoToFloor(double floor)
        {
            if (Status == ElevatorStatusEnum.Stopped)
            {
                targetFloor = floor;
                if(floor > CurrentFloor.FloorNumber)
                    Status = ElevatorStatusEnum.Up;
                if(floor < CurrentFloor.FloorNumber)
                    Status = ElevatorStatusEnum.Down;
            }
            else
            {
                targetFloor = floor;
                // Reversal compares heights in meters: moving up at 5.0 m with a 3.5 m floor
                // height, a new target of floor 1 (3.5 m) turns the car Down. During a door cycle
                // only the target is stored, and nothing starts travel until GoToFloor is called
                // again from Stopped.
                if (Status == ElevatorStatusEnum.Up && floor * FloorHeight < curFloorHeight)
                    Status = ElevatorStatusEnum.Down;
                else if (Status == ElevatorStatusEnum.Down && floor * FloorHeight > curFloorHeight)
                    Status = ElevatorStatusEnum.Up;
            }
        }

        public void OpenDoor()
        {
            // Starts opening only from Stopped; while Opening it restarts the opening countdown,
            // and in any other state it does nothing.
            if (Status == ElevatorStatusEnum.Stopped)
            {
                CurrentFloor.DoorStatus = DoorStatusEnum.Opening;
                Status = ElevatorStatusEnum.Opening;
                openCloseDoorTimeCurrent = OpenCloseDoorTime;
            }
            else if (Status == ElevatorStatusEnum.Opening)
            {
                openCloseDoorTimeCurrent = OpenCloseDoorTime;
            }
        }

        public void CloseDoor()
        {
            // OpenWaiting and Open both start closing; in every other state, including Opening,
            // the call does nothing.
            if (Status == ElevatorStatusEnum.OpenWaiting)
            {
                CurrentFloor.DoorStatus = DoorStatusEnum.Closing;
                Status = ElevatorStatusEnum.Closing;
                openCloseDoorTimeCurrent = OpenCloseDoorTime;
            }
            else if (Status == ElevatorStatusEnum.Open)
            {
                CurrentFloor.DoorStatus = DoorStatusEnum.Closing;
                Status = ElevatorStatusEnum.Closing;
                openCloseDoorTimeCurrent = OpenCloseDoorTime;
            }
        }

        public void OpenDoor(double floor)
        {
            // Acts only when the car is at the given floor, compared by exact equality.
            if (CurrentFloor.FloorNumber != floor)
                return;

            if (Status == ElevatorStatusEnum.Stopped)
            {
                CurrentFloor.DoorStatus = DoorStatusEnum.Opening;
                Status = ElevatorStatusEnum.Opening;
                openCloseDoorTimeCurrent = OpenCloseDoorTime;
            }
            else if (Status == ElevatorStatusEnum.Open)
            {
                // Unlike OpenDoor(), this variant holds an open door by rearming the hold-open
                // time, and it does nothing while the door is still opening.
                openWaitingTimeCurrent = OpenWaitingTime;
            }
        }

        public void CloseDoor(double floor)
        {
            if (CurrentFloor.FloorNumber != floor)
                return;

            if (Status == ElevatorStatusEnum.OpenWaiting)
            {
                CurrentFloor.DoorStatus = DoorStatusEnum.Closing;
                Status = ElevatorStatusEnum.Closing;
                openCloseDoorTimeCurrent = OpenCloseDoorTime;
            }
            else if (Status == ElevatorStatusEnum.Open)
            {
                CurrentFloor.DoorStatus = DoorStatusEnum.Closing;
                Status = ElevatorStatusEnum.Closing;
                openCloseDoorTimeCurrent = OpenCloseDoorTime;
            }
        }

        public void Dispose()
        {
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                // The unregister reads Commu.Commu, so it runs before Commu is disposed.
                CommuHelper.GetEventMap<IElevatorVirtual>(Commu.Commu)?.Unregister?.Invoke(this);
                Commu?.Dispose();
            }

            breakFlag = true;

            if (keepTask != null)
                cancellationTokenSource.Cancel();

            // Floors is emptied and the references cleared, so after Dispose, Init would find no
            // floor to start on.
            Floors.Clear();
            ElevatorObj = null;
            CurrentFloor = null;
            Status = ElevatorStatusEnum.Stopped;
        }
    }
}
