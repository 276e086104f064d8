/*
 * Holds the registered parsers and picks the one that accepts a packet. PacketMonitor<T>.TryParse
 * calls TryParse here, which also fills the packet's ParsedUnits. FilterParses is a separate
 * observable list that this matching does not consult.
 */
namespace BradeZo.Model.Commu;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static Global;

using System.Text.Json;

//解析管理器，可以存放多个解析器，找到匹配的解析器执行解析
public class PacketParseManager
{
    public SafeList<PacketParse> Parses { get; set; } = new SafeList<PacketParse>();
    public SafeListObserverable<PacketParse> FilterParses { get; set; } = new SafeListObserverable<PacketParse>() ;

    public int Count => Parses.Count;

    public bool Empty()
    {
        return Count == 0;
    }

    public void FilterParsesAdd(PacketParse parse)
    {
        FilterParses.Add(parse);
    }
    public void FilterParsesRemove(PacketParse parse)
    {
        FilterParses.Remove(parse);
    }

    public void FilterParsesClear()
    {
        FilterParses.Clear();
    }

    public void Add(PacketParse parse)
    {
        Parses.Add(parse);
        // Gives each parser a back-reference to this manager.
        parse.Parent = this;
    }

    public PacketParse TryParse<T>(PacketMonitor<T> packet)
    {
        PacketParse found = null;
        Parses.Foreach(parse =>
        {
            if (parse.MainParse != null)
            {
                try
                {
                    // A parser accepts through its MainParse delegate; a parser that throws is
                    // passed to ToExceptionString and counts as no match.
                    if (parse.MainParse(parse, packet))
                    {
                        parse.UnitsParse(packet);
                        found = parse;
                        return true;
                    }
                }catch(Exception ex)
                {
                    ex.ToExceptionString();
                }
            }
            return false;
        });

        // When nothing matched, units are still filled by the first parser, but null is returned,
        // so the packet is marked as failed.
        if (found == null && Parses.Count > 0)
        {
            //默认以第一个进行解析
            var parse = Parses.FirstOrDefault();
            parse.UnitsParse(packet);
        }

        return found;
    }
}
