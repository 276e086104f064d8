/*
 * Models captured packets for display and parsing. PacketMonitor<T> holds the raw packet and asks
 * its Parent manager's ParseManager for a PacketParse. A successful parse then drives the Name,
 * Brush, Filter and formatted text, and the decoded fields are collected in ParsedUnits. Until a
 * parse succeeds, the text falls back to hex of a list packet and the Name to a placeholder. A
 * failed parse switches Brush to the error brush. PacketControl carries per-source pause, filter
 * and direction flags.
 */
namespace BradeZo.Model.Commu;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using static Global;

using BradeZo.Viewer.View;

//报文控制，暂停、删除等
public class PacketControl
{
    //报文来自哪里
    public DevWithIpInfo DevInfo { get; set; }

    //暂停报文
    public bool Pause { get; set; } = false;

    //删除特点报文
    public bool NeedFilter { get; set; } = false; //如果此字段为真，则此报文将被处理

    public DirectionEnum Direction { get; set; }
}

//发生改变的基类
public class PacketMonitorBase : IPacketMonitor
{
    #region 实现INotifyPropertyChanged接口
    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    public object Tag { get; set; }
    public DateTime RecordTime { get; set; }//报文接收时间
    public double DiffTime { get; set; }//与上一个报文的时间差

    public virtual int Length { get; set; } = 0; //报文长度

    public  DevWithIpInfo DevInfo { get; set; }//报文来源

    //显示报文
    public virtual string StringShow { get => ""; set { } }//报文显示

    //显示报文解析结果
    public virtual string ParseStringShow => "";//解析的字符串

    public string CommuName { get; set; }

    public IPacketMonitorManager Parent { get; set; }

    public PacketTypeEnum PacketType { get; set; } = PacketTypeEnum.Anyone;
    
    public SafeList<IParsedUnit> ParsedUnits { get; set; } = new SafeList<IParsedUnit>();

    public virtual void SetFilter(bool filter) { }

    private string name = "";
    public string Name
    {
        // An explicitly set name wins; otherwise the main parser's name is shown, or a fixed
        // placeholder while no parser is assigned.
        get => name == "" ? MainParsed == null ? "未解析报文" : MainParsed?.Name : name;
        set => name = value;
    }

    public bool Parsed { get; set; } = false;

    public PacketParse MainParsed { get; set; }

    
    static Brush DefaultBrush = CoreHelper.ToBrush("#FFFFFF");
    static Brush ErrorParsedBrush = CoreHelper.ToBrush("#D96D6D");


    internal bool ErrorParsed { get; set; } = false;
    /// <summary>
    /// Colour precedence: a failed parse first, then the main parser's brush, then the default
    /// brush for unparsed packets.
    /// </summary>
    public Brush Brush => ErrorParsed?ErrorParsedBrush: MainParsed == null ? DefaultBrush : MainParsed?.Brush;
    public bool Filter => MainParsed != null && MainParsed.Filter;

    public virtual bool TryParse() => false;

    public virtual void Dispose()
    {
        ParsedUnits.Clear();
    }
}

//报文记录
public class PacketMonitor<T> : PacketMonitorBase
{
    public T Packet { get; set; }

    public override string ToString()
    {
        return base.ToString();
    }

    string stringShow = "";
    public override string StringShow
    {
        get
        {
            // A value assigned through the setter is returned as is; otherwise the text is rebuilt
            // on every read and never stored back.
            if (!string.IsNullOrEmpty(stringShow))
                return stringShow;

            var str = "";

            if (MainParsed != null)
            {
                try
                {
                    // A formatter exception is passed to ToExceptionString and leaves the text
                    // empty.
                    str = MainParsed.StringFormat(MainParsed, this);
                }
                catch (Exception ex)
                {
                    ex.ToExceptionString();
                }
            }
            else
            {
                try
                {
                    // Without a parser, list-like packets become space-separated two-digit hex,
                    // e.g. bytes 0x01 and 0xAB give "01 AB"; any other packet type gives an empty
                    // string.
                    if (Packet is IList array)
                    {
                        var list = new List<string>();
                        foreach (var b in array)
                        {
                            list.Add($"{b:X2}");
                        }
                        str = string.Join(' ', list);
                    }
                }
                catch
                {
                }
            }
            return str;
        }
        set
        {
            stringShow = value;
        }
    }

    //显示报文解析结果
    public override string ParseStringShow
    {
        get
        {
            return ParsedUnitsStringFormat();
        }
    }

    /// <summary>
    /// Expects MainParsed to be set, so call it only after a successful TryParse; with none this
    /// throws NullReferenceException.
    /// </summary>
    public override void SetFilter(bool filter)
    {
        MainParsed.Filter = filter;
    }

    public override bool TryParse()
    {
        // Without a parent or parse manager this returns false and leaves ErrorParsed unchanged.
        var m = this?.Parent?.ParseManager;
        if (m == null)
            return false;

        var mainParse = m.TryParse(this);
        if (mainParse != null)
        {
            MainParsed = mainParse;
            // Name is derived from MainParsed, so bound views are told it changed.
            OnPropertyChanged("Name");//同步名字
            Parsed = true;
            this.Tag = null;
            return true;
        }
        else
        {
            // Makes Brush show the error colour; the manager may still have filled ParsedUnits
            // from its first parser.
            ErrorParsed = true;
        }

        return false;
    }


    /// <summary>
    /// Joins each unit as "name: text" with a space and tab between them, e.g. units A=1 and B=2
    /// give "A: 1 \tB: 2"; gives empty when there are no units.
    /// </summary>
    public string ParsedUnitsStringFormat()
    {
        if (ParsedUnits == null || ParsedUnits.Count == 0)
            return "";

        var strList = new List<string>();

        ParsedUnits.Foreach(parsed =>
        {
            var str = $"{parsed.FromName}: {parsed.StringFormatProcess()}";
            strList.Add(str);
        });
        return string.Join(" \t", strList);
    }

    public ParsedUnit<T0> GetParsedUnit<T0>(string name)
    {
        // Takes the first unit with a matching source name; a unit whose type is not
        // ParsedUnit<T0> yields null, the same as a missing name.
        var parsed = ParsedUnits.Where(x => x.FromName == name).FirstOrDefault();
        if (parsed != null)
        {
            return parsed as ParsedUnit<T0>;
        }
        return null;
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
