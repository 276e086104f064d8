/*
 * Event arguments that hand one newly recorded packet monitor to subscribers.
 */
using System;
using System.Windows.Interop;

namespace BradeZo.Model.Commu;


public class NewPacketRecordEventArgs : EventArgs
{
    public IPacketMonitor Packet { get; set; }
    public NewPacketRecordEventArgs(IPacketMonitor packet)
    {
        Packet = packet;
    }
}
