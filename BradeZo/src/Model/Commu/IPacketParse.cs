/*
 * Declares IPacketParse, a named parse definition. It holds a list of IPacketParseUnit, a
 * PacketTypeEnum, a display color and icon, a filter flag and its PacketParseManager. StringFormat
 * turns the definition plus an IPacketMonitor into text.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace BradeZo.Model.Commu
{
    public interface IPacketParse
    {
        string Name { get; set; }
        SafeList<IPacketParseUnit> Units { get; set; }
        PacketTypeEnum PacketType { get; set; }
        Color Color { get; set; }
        ImageSource Icon { get; set; }
        bool Filter { get; set; }
        PacketParseManager Parent { get; set; }
        Func<IPacketParse, IPacketMonitor, string> StringFormat { get; set; }
}
}
