/*
 * Extension methods that connect the strongly typed packet classes to the untyped delegates stored
 * on parse objects. DirectionMatch tests a packet type's flags against a display direction, and
 * the two ConvertTo overloads cast interfaces back to their generic classes. ParseUnitFactory,
 * SetMainParse and SetStringFormat each wrap a caller's typed delegate in a lambda over
 * interfaces, and that lambda converts its arguments with ConvertTo before calling the delegate.
 * AddPacketParseFactory chains these steps: it builds a PacketParse, fills it from a collection,
 * installs the main parse and a default formatter, and then registers it with the manager.
 */
using Newtonsoft.Json;
using BradeZo.Viewer.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Media;

namespace BradeZo.Model.Commu
{
    public static class PacketMonitorHelper
    {
        #region 包裹监控
        /// <summary>
        /// Both matches every packet type and None matches none. Transmit and Receive use a bitwise
        /// AND, so a packet type that combines several flags matches if any one of its bits
        /// overlaps the mask.
        /// </summary>
        public static bool DirectionMatch(this PacketTypeEnum packType, DirectionEnum direction)
        {
            if (direction == DirectionEnum.Both)
                return true;
            else if (direction == DirectionEnum.Transmit)
            {
                var matchT = packType & PacketTypeEnum.TransmitOrCallAPI;
                return matchT != 0;
            }
            else if (direction == DirectionEnum.Receive)
            {
                var matchR = packType & PacketTypeEnum.ReceiveOrVisit;
                return matchR != 0;
            }
            else if (direction == DirectionEnum.None)
                return false;
            // Any direction value other than the four handled above falls through to false.
            return false;
        }

        public static PacketMonitor<T>? ConvertTo<T>(this IPacketMonitor packet)
        {
            // The as cast yields null instead of throwing when the monitor holds a different type
            // argument, so the typed delegates that receive the result may get null.
            return packet as PacketMonitor<T>;
        }
        #endregion

        #region 包裹解析

        public static PacketParseUnit<T>? ConvertTo<T>(this IPacketParseUnit packet)
        {
            return packet as PacketParseUnit<T>;
        }

        public static IPacketParseUnit ParseUnitFactory<TPacket, TUnit>(string name, Func<PacketParseUnit<TUnit>, PacketMonitor<TPacket>, TUnit> func)
        {
            // The lambda uses the unit it is given when called, not the local being built here. It
            // returns a ParsedUnit only when func exists and produces a non-null value, and null
            // means that nothing was parsed.
            var unit = new PacketParseUnit<TUnit>(name, new Func<IPacketParseUnit, IPacketMonitor, IParsedUnit?>((_unit, _packet) =>
            {
                var packet = _packet.ConvertTo<TPacket>();
                var unit = _unit.ConvertTo<TUnit>();
                if (func != null)
                {
                    var result = func(unit, packet);
                    // When TUnit is a non-nullable value type, this check never rejects the
                    // result.
                    if (result != null)
                    {
                        var pUnit = new ParsedUnit<TUnit>(unit);
                        pUnit.Value = result;
                        return pUnit;
                    }
                    return null;
                }
                else
                    return null;
            }));

            return unit;
        }

        public static void SetMainParse<TPacket>(this PacketParse parse, Func<PacketParse, PacketMonitor<TPacket>, bool> func)
        {
            // This replaces any earlier MainParse. If func is null, the installed delegate always
            // returns false.
            parse.MainParse = new Func<PacketParse, IPacketMonitor, bool>((_parse, _packet) =>
            {
                var packet = _packet.ConvertTo<TPacket>();
                if (func != null)
                {
                    var result = func(_parse, packet);
                    return result;
                }
                else
                    return false;
            });
        }
        /// <summary>
        /// The order matters: FromParses runs before MainParse and StringFormat are set. Every
        /// parse registered this way therefore gets at least the fallback formatter.
        /// </summary>
        public static PacketParse AddPacketParseFactory<TPacket>(this PacketParseManager manager, string name, PacketTypeEnum packetType, PacketParseCollection collection, Func<PacketParse, PacketMonitor<TPacket>, bool> func)
        {
            var parse = new PacketParse(name, packetType);
            parse.FromParses(collection);
            parse.SetMainParse(func);
            parse.SetStringFormat<TPacket>(null);
            manager.Add(parse);
            return parse;
        }

        public static PacketParse? SetStringFormat<TPacket>(this PacketParse parse, Func<IPacketParse, PacketMonitor<TPacket>, string>? func)
        {
            if (parse == null)
                return null;
            // The caller's formatter runs first, and any exception it throws is passed to
            // ToExceptionString and swallowed. A null or empty result falls through to the
            // payload-based fallback below.
            parse.StringFormat = new Func<IPacketParse, IPacketMonitor, string>((a, _packet) =>
            {
                string result = "";
                var packet = _packet.ConvertTo<TPacket>();
                try
                {
                    if (func != null)
                        result = func(a, packet);
                }
                catch (Exception ex)
                {
                    ex.ToExceptionString();
                }
                if (!string.IsNullOrEmpty(result))
                    return result;

                try
                {

                    var test = packet.Packet;
                    // A string payload is shown as it is. A list is shown as space-separated
                    // two-digit hex, so bytes 1, 255 become "01 FF".
                    if (test is string str)
                        return str;
                    else if (test is IList list)
                    {
                        List<string> values = new List<string>();
                        foreach (var bt in list)
                        {
                            values.Add(string.Format("{0:X2}", bt));
                        }
                        return string.Join(' ', values);
                    }
                }
                catch
                {
                    // If the fallback throws, the payload's own ToString is used.
                    return packet.Packet.ToString();
                }

                // Payloads that are neither a string nor a list produce null.
                return null;
            });
            return parse;
        }

        public static PacketParse? SetColor(this PacketParse parse, Color color)
        {
            if (parse == null)
                return null;
            // Color and Brush are set together so the brush always matches the stored color, and
            // the parse is returned for chaining.
            parse.Color = color;
            parse.Brush = new SolidColorBrush(color);
            return parse;
        }

        public static PacketParse? SetColor(this PacketParse parse, string colorStr)
        {
            if (parse == null)
                return null;
            // An invalid color string leaves the existing Color and Brush unchanged, but the parse
            // is still returned.
            if (!colorStr.isColorString())
                return parse;
            parse.Color = colorStr.ToColor();
            parse.Brush = new SolidColorBrush(parse.Color);
            return parse;
        }
        #endregion
    }
}
