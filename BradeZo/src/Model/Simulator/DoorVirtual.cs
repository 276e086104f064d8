/*
 * Simulates a door that takes OpenCloseDoorTime seconds of simulated time to open or close. A
 * background loop ticks every 50 ms and does the work: OpenDoor and CloseDoor only start a
 * transition and arm the countdown, and the loop counts it down, settles the door into Opened or
 * Closed, and reports the status every tenth pass. In DigitalTwin mode the constructor builds a
 * VirtualCommu, Init registers the door with its event map, and reports go out through
 * UpdateStatusEvent; otherwise they go straight to the simulated Items.Door.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;

using EnumsNET;

using Modbus.IO;

using NetMQ;

using NLog;

using BradeZo.Model.Commu;
using BradeZo.Model.Simulator.Commu;

namespace BradeZo.Model.Simulator
{
    public class UpdateStatusEventArgs : EventArgs
    {
        public DoorStatusEnum Status { get; set; }
    }

    public class DoorVirtual : ISimulator, IDoorVirtual, ICommuOwner
    {
        public event IDoorVirtual.UpdateStatusEventHandler UpdateStatusEvent;
        public string ShowText => ID.ToString(); 

        public bool Record { get; set; } = false;
        public Guid ID { get; set; } = Guid.Empty;
        public Global.SafeListObserverable<ICommuMedia> Commus { get; set; } = new Global.SafeListObserverable<ICommuMedia>();
        public Items.Door DoorObj { get; set; }

        public IVirtualCommu Commu { get; set; }

        public DoorStatusEnum Status { get; set; } = DoorStatusEnum.Closed;

        public double OpenCloseDoorTime { get; set; } = 5.0d; // second

        public Action<ICommuOwner, ICommuMedia> ConnecttedCallback { get; set; } = (ICommuOwner owner, ICommuMedia media) =>
        {
        };
        public Action<ICommuOwner, ICommuMedia> DisconnecttedCallback { get; set; } = (ICommuOwner owner, ICommuMedia media) =>
        {
        };
        Task keepTask = null;
        System.Threading.CancellationTokenSource cancellationTokenSource = null;
        bool breakFlag = false;
        /// <summary>
        /// Simulated seconds left in the current opening or closing.
        /// </summary>
        double openCloseDoorTimeCurrent = 0;

        public DoorVirtual(Items.Door simTarget)
        {
            DoorObj = simTarget;

            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                var (media, devInfo) = VirtualHelper.ConfigVirtualCommu(DoorObj);

                if (Commu == null)
                    Commu = new VirtualCommu(this, simTarget, media, devInfo);
            }

            Init();
        }

        public void Init()
        {
            breakFlag = false;
            // Cancels the previous loop, which exits at its next check, so a repeated Init does
            // not keep two loops driving Status.
            if (keepTask != null)
                cancellationTokenSource.Cancel();

            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                // Needs Commu, which the constructor creates in this mode before it calls Init.
                CommuHelper.GetEventMap<IDoorVirtual>(Commu.Commu)?.InnerRegister(this);
            }

            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            keepTask = Task.Run(async () =>
            {
                int cnt = 0;
                while (true)
                {
                    if (Status == DoorStatusEnum.Opening)
                    {
                        // Each pass counts down 50 ms scaled by SimulatorRate: at rate 1 the
                        // default 5 s takes about 100 passes, and at rate 2 about 50.
                        openCloseDoorTimeCurrent -= 50 * Global.Instance.SimulatorRate / 1000d;
                        if (openCloseDoorTimeCurrent <= 0)
                        {
                            openCloseDoorTimeCurrent = OpenCloseDoorTime;
                            Status = DoorStatusEnum.Opened;
                        }
                    }
                    else if (Status == DoorStatusEnum.Closing)
                    {
                        openCloseDoorTimeCurrent -= 50 * Global.Instance.SimulatorRate / 1000d;
                        if (openCloseDoorTimeCurrent <= 0)
                        {
                            openCloseDoorTimeCurrent = OpenCloseDoorTime;
                            Status = DoorStatusEnum.Closed;
                        }
                    }

                    // cnt starts at 0, so the first report comes on the eleventh pass and then
                    // every tenth pass, about every 500 ms at the 50 ms delay.
                    if(cnt >= 10) 
                    {
                        cnt = 0;
                        if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
                            UpdateStatusEvent?.Invoke(this, new UpdateStatusEventArgs { Status = Status });
                        else
                            DoorObj?.DoorStatusRecv((Items.Door.DoorStatusEnum)Status);
                    }
                    cnt++;

                    // Checked after the tick's work, so a stop request lets the current pass
                    // finish; the Task.Run token only keeps a loop that has not started from
                    // running.
                    if (breakFlag || token.IsCancellationRequested)
                    {
                        break;
                    }

                    await Task.Delay(50);
                }
            }, cancellationTokenSource.Token);
        }

        public void OpenDoor()
        {
            // OpenDoor has an effect only when the door is not closing, opening or already open,
            // so a closing door cannot be reversed.
            if (Status == DoorStatusEnum.Closing)
                return;
            if (Status == DoorStatusEnum.Opened || Status == DoorStatusEnum.Opening)
                return;
            openCloseDoorTimeCurrent = OpenCloseDoorTime;
            Status = DoorStatusEnum.Opening;
        }

        public void CloseDoor()
        {
            if (Status == DoorStatusEnum.Opening)
                return;
            if (Status == DoorStatusEnum.Closed || Status == DoorStatusEnum.Closing)
                return;
            openCloseDoorTimeCurrent = OpenCloseDoorTime;
            Status = DoorStatusEnum.Closing;
        }

        /// <summary>
        /// The loop checks both breakFlag and its token each tick, so either one ends it.
        /// </summary>
        public void Dispose()
        {
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                // The unregister reads Commu.Commu, so it has to run before Commu is disposed.
                CommuHelper.GetEventMap<IDoorVirtual>(Commu.Commu)?.Unregister?.Invoke(this);
                Commu?.Dispose();
            }

            breakFlag = true;
            cancellationTokenSource?.Cancel();
        }
    }
}
