/*
 * Simulates an elevator. It links to an IElevatorType and holds a list of virtual floors, the
 * current floor, the floor height, the up and down speed, and its own virtual communication
 * channel. Init sets it up. GoToFloor moves it, and OpenDoor and CloseDoor come in two forms: one
 * takes a floor and one takes no argument. Floors are passed as double. Events report status
 * updates and moving up, moving down and stopping, with delegate types nested in this interface.
 */
using static BradeZo.Model.Global;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Simulator.Commu;
using BradeZo.Modules.ElevatorDir;
using System;

namespace BradeZo.Model.Simulator
{
    public interface IElevatorVirtual : ISimulator, IDisposable, ICommuOwner
    {
        event ElevatorVirtualUpdateStatusEventHandler ElevatorVirtualUpdateStatusEvent;
        event ElevatorVirtualUpEventHandler ElevatorVirtualUpEvent;
        event ElevatorVirtualDownEventHandler ElevatorVirtualDownEvent;
        event ElevatorVirtualStoppedEventHandler ElevatorVirtualStoppedEvent;

        IElevatorType ElevatorObj { get; set; }
        FloorVirtual CurrentFloor { get; set; }
        double FloorHeight { get; set; }
        double UpDownSpeed { get; set; }
        SafeList<FloorVirtual> Floors { get; set; }
        public delegate void ElevatorVirtualUpdateStatusEventHandler(object sender, ElevatorVirtualUpdateStatusEventArgs e);
        public delegate void ElevatorVirtualUpEventHandler(object sender, EventArgs e);
        public delegate void ElevatorVirtualDownEventHandler(object sender, EventArgs e);
        public delegate void ElevatorVirtualStoppedEventHandler(object sender, EventArgs e);
        IVirtualCommu Commu { get; set; }

        void Init();
        void GoToFloor(double floor);
        void OpenDoor(double floor);
        void CloseDoor(double floor);
        void OpenDoor();
        void CloseDoor();
    }
}
