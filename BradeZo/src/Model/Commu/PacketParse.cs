/*
 * Groups named parse units for one packet type. It decodes a monitored packet by running every
 * unit and collecting the results, and can look up one unit's result by name and type. Setting
 * Filter adds the parse to, or removes it from, its parent manager's filter set.
 */
using BradeZo.Model.Commu;
using System;
using System.Linq;
using System.Windows.Media;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Model.Commu
{
    public class PacketParse : IPacketParse
    {
        public string Name { get; set; }
        public PacketParseManager Parent { get; set; }
        public Func<PacketParse, IPacketMonitor, bool> MainParse { get; set; }
        private bool filter = false;
        public bool Filter
        {
            get { return filter; }
            // With no Parent only the flag changes; assigning Parent later does not tell the
            // manager.
            set
            {
                filter = value;
                if (filter)
                    Parent?.FilterParsesAdd(this);
                else
                    Parent?.FilterParsesRemove(this);
            }
        }
        public ImageSource Icon { get; set; }

        public Func<IPacketParse, IPacketMonitor, string> StringFormat { get; set; }

        public Global.SafeList<IPacketParseUnit> Units { get; set; } = new Global.SafeList<IPacketParseUnit>();
        public PacketTypeEnum PacketType { get; set; } = PacketTypeEnum.Anyone;

        public Color Color { get; set; } = ToColor("#FFFFFF");
        public System.Windows.Media.Brush Brush { get; set; } = "#FFFFFF".ToBrush();
        public PacketParse(string name, PacketTypeEnum packetType)
        {
            this.Name = name;
            PacketType = packetType;
        }
        /// <summary>
        /// Units without a Parse delegate are skipped and null results aren't added. An exception
        /// from one unit is logged through ToExceptionString, and the remaining units still run.
        /// </summary>
        public void UnitsParse(IPacketMonitor packet)
        {
            Units.Foreach(unit =>
            {
                if (unit.Parse != null)
                {
                    try
                    {
                        var result = unit.Parse(unit, packet);
                        if (result != null)
                            packet.ParsedUnits.Add(result);
                    }
                    catch (Exception ex)
                    {
                        ex.ToExceptionString();
                    }
                }
            });
        }
        /// <summary>
        /// Only the first unit with exactly this name is used. Returns null when there is no such
        /// unit, when Parse returns null or throws, or when the result isn't a ParsedUnit&lt;T&gt;.
        /// </summary>
        public ParsedUnit<T> ParseUnit<T>(string name, IPacketMonitor packet)
        {
            var result = Units.Where(x => x.Name == name).FirstOrDefault();
            if (result == null)
                return null;
            try
            {
                var pu = result.Parse(result, packet);
                if (pu != null)
                    return pu as ParsedUnit<T>;
            }
            catch (Exception ex)
            {
                ex.ToExceptionString();
            }
            return null;
        }

        /// <summary>
        /// Appends every unit of the collection without checking for duplicates.
        /// </summary>
        public void FromParses(PacketParseCollection parses)
        {
            parses.ParseUnits.Foreach(parse =>
            {
                this.Units.Add(parse);
            });
        }
    }
}
