/*
 * Declares the door and signal-generator contracts. Each exposes events for listeners, plus
 * receive methods (DoorStatusRecv, SignalRecv) through which status or trigger values are handed
 * in.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using BradeZo.Items.RestrictionType;
using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BradeZo.Items
{
    public interface IDoor
    {
        event Door.OpenDoorEventHandler OpenDoorProtocolEvent;
        event Door.CloseDoorEventHandler CloseDoorProtocolEvent;
        event Door.DoorStatusEventHandler DoorStatusEvent;
        string Name { get; set; }
        void DoorStatusRecv(Door.DoorStatusEnum status);
        /// <summary>
        /// autoKeep defaults to false. C# takes the default from the declaration seen at the call
        /// site, so OpenDoor() called through IDoor passes false even if the implementing class
        /// declares another default.
        /// </summary>
        void OpenDoor(bool autoKeep = false);
        void CloseDoor();
        bool KeepOpenDoor { get; set; }
        int OpenDoorInterval { get; set; }
       
    }

    public interface ISignalGenerator
    {
        event NewSignalEventHandler NewSignalEvent;
        string Name { get; set; }
        SafeListObserverable<SignalGenerator.SignalType> Signals { get; set; }
        int SignalCount { get; set; }
        /// <summary>
        /// The read-only indexer gives one signal's bool by position. SignalRecv accepts either a
        /// single index and value, or a Dictionary of values keyed by index.
        /// </summary>
        bool this[int idx] { get; }
        void SignalRecv(Dictionary<int, bool> trigger);
        void SignalRecv(int index, bool trigger);

        /// <summary>
        /// Because it is nested, this delegate is named ISignalGenerator.NewSignalEventHandler from
        /// outside; NewSignalEvent above uses it.
        /// </summary>
        public delegate void NewSignalEventHandler(object sender, NewSignalEventArgs e);
    }

   
}
