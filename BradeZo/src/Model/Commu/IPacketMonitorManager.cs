/*
 * Declares IPacketMonitorManager, which records packets through AddRecord and raises
 * NewPacketRecordEvent. Its display and query calls each take an ICommuOwner: pause, direction,
 * filter change, clear, packet list and control.
 */
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace BradeZo.Model.Commu
{
    public delegate void NewPacketRecordEventHandler(object sender, NewPacketRecordEventArgs e);
    public interface IPacketMonitorManager : INotifyPropertyChanged
    {
        event NewPacketRecordEventHandler NewPacketRecordEvent;
        PacketParseManager ParseManager { get; set; }
        int MaxRecordCount { get; set; }
        void PauseShow(ICommuOwner owner, bool pause);
        void SetDirection(ICommuOwner owner, DirectionEnum direction);
        void FilterChanged(ICommuOwner owner);
        PacketControl GetPacketControl(ICommuOwner owner);
        /// <summary>
        /// AddRecord is generic in the data type. devInfo, title and content default to null, so a
        /// call may pass only the data and the packet type.
        /// </summary>
        void AddRecord<T>(T data, PacketTypeEnum packetType, DevWithIpInfo devInfo = null, string title = null, string content = null);
        void Clear(ICommuOwner owner);
        IEnumerable<IPacketMonitor> GetPackets(ICommuOwner owner);
    }
 }
