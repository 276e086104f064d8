/*
 * Defines named packet parse units as holders for two delegates, and a collection that gathers
 * them. Parse receives the unit itself along with a monitor and returns a parsed result.
 */
using System;

namespace BradeZo.Model.Commu
{
    public class PacketParseUnitBase : IPacketParseUnit
    {
        /// <summary>
        /// Starts as an empty string, so Name is not null unless it is explicitly set to null.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// The unit is passed in as the first argument, so a single delegate can read that unit's
        /// Name.
        /// </summary>
        public Func<IPacketParseUnit, IPacketMonitor, IParsedUnit> Parse { get; set; }
        public Func<IParsedUnit, object, string> StringFormat { get; set; }
    }
    public class PacketParseUnit<T> : PacketParseUnitBase
    {
        /// <summary>
        /// StringFormat is left null.
        /// </summary>
        public PacketParseUnit(string name, Func<IPacketParseUnit, IPacketMonitor, IParsedUnit> parse)
        {
            Name = name;
            Parse = parse;
        }
    }
    public class PacketParseCollection
    {
        public Global.SafeList<IPacketParseUnit> ParseUnits { get; set; } = new Global.SafeList<IPacketParseUnit>();

        /// <summary>
        /// Returns this for chaining, e.g. new PacketParseCollection().Add(a).Add(b).
        /// </summary>
        public PacketParseCollection Add(IPacketParseUnit parse)
        {
            ParseUnits.Add(parse);
            return this;
        }
    }
}
