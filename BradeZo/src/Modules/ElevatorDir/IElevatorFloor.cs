/*
 * A floor served by an elevator. It has a number and name, an entry flag, a door status, a map dot
 * and a bound elevator, and it can be serialized. OnPropertyChanged lets callers raise
 * notifications and defaults to the caller's member name.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace BradeZo.Modules.ElevatorDir
{
    public interface IElevatorFloor : ISerialize, IDisposable, INotifyPropertyChanged
    {
        void OnPropertyChanged([CallerMemberName] string propertyName = "");
        double FloorNumber { get; set; }
        string Name { get; set; }
        IElevatorType Parent { get; set; }
        bool CanEnter { get; set; }
        IElevatorType.DoorTypeStatusEnum Status { get; set; }
        DotInfo Dot { get; set; }
        Elevator BindingElevator { get; set; }
    }
}
