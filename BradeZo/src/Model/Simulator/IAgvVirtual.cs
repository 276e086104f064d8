/*
 * Simulates an AGV. It links to an IAgv and owns a virtual battery, motor and communication
 * channel. It tracks the last mark, its world position, its current angle and an optional pending
 * rotation angle. Run, ChangeSpeed, SetMaxSpeed, Stop, CrashStop, TurnAngle and Charging drive it,
 * and ActionRecv takes a named action. Four events report status updates, run status changes, new
 * marks and actions.
 */
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Simulator.Commu;
using System;
using System.Windows;

namespace BradeZo.Model.Simulator
{
    public interface IAgvVirtual : ISimulator, IDisposable, ICommuOwner
    {
        event AgvVirtual.AgvVirtualUpdateStatusEventHandler AgvVirtualUpdateStatusEvent;
        event AgvVirtual.AgvVirtualRunStatusChangedEventHandler AgvVirtualRunStatusChangedEvent;
        event AgvVirtual.AgvVirtualGetNewMarkEventHandler AgvVirtualGetNewMarkEvent;
        event AgvVirtual.AgvVirtualActionEventHandler AgvVirtualActionEvent;
        IAgv AgvObj { get; set; }
        IBatteryVirtual Battery { get; set; }
        IMotorVirtual Motor { get; set; }
        IVirtualCommu Commu { get; set; }
        String LastMark { get; set; }
        Point CurLocationWorld { get; set; }
        double CurrentAngle { get; set; }
        double? NeedRotateAngle { get; set; }

        /// <summary>
        /// When branch is omitted it is BranchMode.MaybeMiddle. The default is fixed into each
        /// calling site when that site compiles.
        /// </summary>
        void Run(double speed, BranchMode branch = BranchMode.MaybeMiddle);
        void ChangeSpeed(double speed);
        void Stop();
        void CrashStop();
        void TurnAngle(double angle);
        void Charging(bool enable);
        void SetMaxSpeed(double speed);

        void ActionRecv(string actionName);
    }
}
