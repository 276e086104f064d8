/*
 * Declares one parse step and its result. Parse maps a unit and an IPacketMonitor to an
 * IParsedUnit, the element type of IPacketMonitor.ParsedUnits. The result exposes a read-only
 * StringFormat delegate of the same type as the unit's, and StringFormatProcess, which takes no
 * arguments.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;

namespace BradeZo.Model.Commu
{
    public interface IPacketParseUnit
    {
        string Name { get; set; }
        Func<IPacketParseUnit, IPacketMonitor, IParsedUnit> Parse { get; set; }
        Func<IParsedUnit, object, string> StringFormat { get; set; }
    }

    public interface IParsedUnit
    {
        string FromName { get; }
        Func<IParsedUnit, object, string> StringFormat { get; }
        string StringFormatProcess();
    }
}
