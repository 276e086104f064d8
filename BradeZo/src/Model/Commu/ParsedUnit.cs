/*
 * Stores one parsed field value with the parser unit that produced it, which supplies the field's
 * name and optional formatter.
 */
namespace BradeZo.Model.Commu;

using System;
using System.Linq;
using System.Text.Json;

using System.Windows;
using BradeZo.Viewer.View;

//串口解析的单元，串口解析后会有多个解析单元，它存储解析后的结果
public class ParsedUnit<T> : IParsedUnit
{
    public T Value { get; set; }

    //它的信息存储在哪里
    public PacketParseUnit<T> From { get; set; }
    public string FromName => From?.Name;

    public Func<IParsedUnit, object, string> StringFormat => From?.StringFormat;
    public string StringFormatProcess()
    {
        // The source unit's formatter receives this unit and the value; without one, the value's
        // ToString text is used.
        if (StringFormat != null)
            return StringFormat(this, Value);

        if (Value.IsNumber())
            return Value.ToString();

        return Value.ToString();
    }

    public ParsedUnit(PacketParseUnit<T> from)
    {
        From = from;
    }
}
