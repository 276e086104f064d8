/*
 * A simulated door with four states: Closed, Closing, Opened and Opening. OpenDoor and CloseDoor
 * command it, and UpdateStatusEvent, whose delegate type is nested here, reports status.
 */
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Simulator.Commu;
using System;

namespace BradeZo.Model.Simulator
{
    public enum DoorStatusEnum{
        Closed,Closing,Opened,Opening
    }
    public interface IDoorVirtual : IDisposable, ICommuOwner
    {
        event UpdateStatusEventHandler UpdateStatusEvent;
        DoorStatusEnum Status { get; set; }

        void OpenDoor();
        void CloseDoor();
        public delegate void UpdateStatusEventHandler(object sender, UpdateStatusEventArgs e);
    }
}
