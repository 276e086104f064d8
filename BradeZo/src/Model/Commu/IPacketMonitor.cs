/*
 * Declares IPacketMonitor, one recorded packet. It holds the packet's type, time, time difference,
 * length and device, and its owning manager (Parent). It also holds parse state (Parsed,
 * ParsedUnits, MainParsed) beside TryParse, and text forms for display.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu.Protocol;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Model.Commu
{
    public interface IPacketMonitor : IDisposable, INotifyPropertyChanged
    {
        PacketTypeEnum PacketType { get; set; }
        DateTime RecordTime { get; set; }
        double DiffTime { get; set; }
        int Length { get; set; }
        DevWithIpInfo DevInfo { get; set; }
        IPacketMonitorManager Parent { get; set; }
        Global.SafeList<IParsedUnit> ParsedUnits { get; set; }
        bool Parsed { get; set; }
        bool TryParse();
        PacketParse MainParsed { get; set; }
        string StringShow { get; set; }
        string ParseStringShow { get; }
        string Name { get; set; }
        string CommuName { get; set; }
        /// <summary>
        /// Filter has no setter here; SetFilter is the write path through this interface.
        /// </summary>
        bool Filter { get; }
        void SetFilter(bool filter);
    }
}
