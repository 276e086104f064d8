using System.Net.WebSockets;
using System.Reflection.Emit;
using System.Text.Json;

using NetMQ;

namespace BradeZo.Model.Simulator
{
    /// <summary>
    /// What the simulated vehicle reports on each tick: its mark, the distance moved since the
    /// last tick, speed, heading, world position and battery.
    /// </summary>
    public class AgvVirtualUpdateStatusEventArgs : System.EventArgs
    {
        public string Mark { get; set; }
        public double MoveDistance { get; set; }
        public double Speed { get; set; }
        public double Angle { get; set; }
        public System.Windows.Point Location { get; set; }
        public double BatteryCapacity { get; set; }
        public double BatteryVoltage { get; set; }
    }

    /// <summary>
    /// The simulated vehicle reached a mark.
    /// </summary>
    public class AgvVirtualGetNewMarkEventArgs : System.EventArgs
    {
        public string Mark { get; set; }
        public AgvVirtualGetNewMarkEventArgs(string mark)
        {
            Mark = mark;
        }
    }

    /// <summary>
    /// The simulated vehicle performs an action.
    /// </summary>
    public class AgvVirtualActionEventArgs : System.EventArgs
    {
        public string ActionName { get; set; }
        public AgvVirtualActionEventArgs(string actionName)
        {
            ActionName = actionName;
        }
    }

    /// <summary>
    /// The raising of the event is the whole signal, as with the vehicle's empty event arguments.
    /// </summary>
    public class AgvVirtualRunStatusChangedEventArgs : System.EventArgs { }

    public class AgvVirtualGetNewMarkInfoEventArgs : System.EventArgs { }
}
