using BradeZo.Items;
using BradeZo.Model;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Viewer.View
{
    /// <summary>A straight line between two screen points (the alignment guides).</summary>
    public class SLine
    {
        public SKPoint P1 { get; set; }
        public SKPoint P2 { get; set; }

        public SLine(Point p1, Point p2)
        {
            P1 = p1.ToSKPoint();
            P2 = p2.ToSKPoint();
        }
    }

    /// <summary>One hit of the canvas search: its shown name and the station, path, area, text,
    /// picture or cargo it stands for.</summary>
    public class SearchItem
    {
        public string Name { get; set; }
        public object Object { get; set; }
        public override string ToString() => Name;
    }

    /// <summary>The field every item CADLoader writes carries: its kind ("Line", "Arc", "Circle", ...).</summary>
    public class ItemTemplate
    {
        public string Type { get; set; }
    }

    /// <summary>
    /// A line chart of the newest samples (FPS, CPU, RAM, battery, carried goods), in the manner
    /// of ViewModelBar: one series and hidden axes.
    /// </summary>
    public class ViewModelNormal
    {
        protected readonly ObservableCollection<double> _values = new ObservableCollection<double>();
        public int RecordMaxCount { get; set; } = 128;

        public ObservableCollection<ISeries> Series { get; set; }
        public Axis[] XAxes { get; set; } = new[] { new Axis { IsVisible = false } };
        public Axis[] YAxes { get; set; } = new[] { new Axis { IsVisible = false, MinLimit = 0 } };

        public ViewModelNormal(SKColor color1, SKColor color2, int recordMaxCount = 128)
        {
            RecordMaxCount = recordMaxCount;
            Series = new ObservableCollection<ISeries> { LineOf(_values, color1, color2) };
        }

        protected static LineSeries<double> LineOf(ObservableCollection<double> values, SKColor stroke, SKColor fill) => new LineSeries<double>
        {
            Values = values,
            Stroke = new SolidColorPaint(stroke) { StrokeThickness = 1 },
            Fill = new SolidColorPaint(fill),
            GeometrySize = 0,
            LineSmoothness = 0,
        };

        protected void Add(ObservableCollection<double> values, double value)
        {
            values.Add(value);
            while (values.Count > RecordMaxCount)
                values.RemoveAt(0);
        }

        public void WriteData(double value) => Add(_values, value);
    }

    public class ViewModelFPS : ViewModelNormal
    {
        public ViewModelFPS() : base(new SKColor(0x52, 0xFF, 0xAE), new SKColor(0x52, 0xFF, 0xAE, 0x30)) { }
    }

    public class ViewModelCPU : ViewModelNormal
    {
        public ViewModelCPU() : base(new SKColor(0x00, 0xBE, 0xFF), new SKColor(0x00, 0xBE, 0xFF, 0x30)) { }
    }

    /// <summary>Two lines: the share of vehicles with tasks and the share waiting (percent).</summary>
    public class ViewModelTraffic : ViewModelNormal
    {
        readonly ObservableCollection<double> _waiting = new ObservableCollection<double>();

        public ViewModelTraffic(SKColor busyStroke, SKColor busyFill, SKColor waitStroke, SKColor waitFill, int recordMaxCount = 128)
            : base(busyStroke, busyFill, recordMaxCount)
        {
            Series.Add(LineOf(_waiting, waitStroke, waitFill));
        }

        public void WriteData(double busy, double waiting)
        {
            Add(_values, busy);
            Add(_waiting, waiting);
        }
    }

    /// <summary>How a clicked point maps onto the map (SCanvas.PointToMapInfoState).</summary>
    public enum PointToMapInfoState
    {
        Correct,
        OutOfMap,
    }

    /// <summary>The colour table of SCanvas.ColorTable: named colours.</summary>
    public class ColorTable : Dictionary<string, SKColor>
    {
    }

    /// <summary>A prefix tree over names (SCanvas.Trie): which words start with a prefix.</summary>
    public class Trie
    {
        readonly SortedSet<string> words = new SortedSet<string>(StringComparer.Ordinal);

        public void Add(string word) => words.Add(word);

        public IEnumerable<string> StartsWith(string prefix) => words.Where(x => x.StartsWith(prefix, StringComparison.Ordinal));
    }

    public partial class SCanvas
    {
        // The nested types and members below serve members of SCanvas.StationPathInfoAndDeclarations.cs that no part of
        // the program calls (MouseDownShape, SimTestTask, CheckCommand, the mouse modes, the
        // remote and 3D switches): they hold what those members read.

        /// <summary>A shape placed with the brush list.</summary>
        public interface Shape
        {
            Item Model { get; }
            bool IsSelected { get; }
        }

        /// <summary>What a shape view answers about a click.</summary>
        public interface IShapeView
        {
            Point SelectPoint(Point p);
            Point DefaultSelectPoint();
        }

        public interface IShapeModel
        {
            void MouseClick(object sender, Location2 location, object group);
        }

        public interface ViewModel
        {
            string DrawTypeName { get; }
            bool IsSelected { get; }
            IShapeView View { get; }
            IShapeModel Model { get; }
        }

        public enum ViewType
        {
            Station,
        }

        public enum DrawTypeName
        {
            Altimeter,
            Scale,
        }

        /// <summary>A measuring shape: the clicked points it collects.</summary>
        public class HScaleView : Shape
        {
            public Item Model { get; set; }
            public bool IsSelected { get; set; }
            public string DrawTypeName { get; set; } = SCanvas.DrawTypeName.Scale.ToString();
            public List<Point> PointList { get; } = new List<Point>();
        }

        public struct Location2
        {
            public double X { get; }
            public double Y { get; }

            public Location2(double x, double y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>The site the canvas shows: its canvas size and id prefix.</summary>
        public class FactoryInfo
        {
            public double? CanWH { get; set; }
            public double? CanWY { get; set; }
            public string IdOrCodePrefix { get; set; } = "";
            public string GetIdOrCodePrefix() => IdOrCodePrefix;
        }

        public static class CalcHelper
        {
            /// <summary>
            /// Where a dragged shape lands: its default point moved by the pointer's offset from the
            /// clicked point, scaled from the view to the site canvas when its size is known. Busy
            /// when the result lies outside the site.
            /// </summary>
            public static void GetViewLocationFromViewModel(string type, Point clickPoint, Point cachePoint, Point point, Shape brush,
                out double x, out double y, out bool isBusy, double? canWH, double? canWY, double viewWidth, double viewHeight)
            {
                x = cachePoint.X + point.X - clickPoint.X;
                y = cachePoint.Y + point.Y - clickPoint.Y;
                if (canWH.HasValue && viewWidth > 0)
                    x = x * canWH.Value / viewWidth;
                if (canWY.HasValue && viewHeight > 0)
                    y = y * canWY.Value / viewHeight;
                isBusy = x < 0 || y < 0 || (canWH.HasValue && x > canWH.Value) || (canWY.HasValue && y > canWY.Value);
            }
        }

        public class ModelItem
        {
            public Item Item { get; set; }
        }

        public abstract class CommandBase
        {
        }

        public abstract class WcsCommandBase : CommandBase
        {
            public abstract void AfterExecutive();
        }

        public abstract class CommandBaseMouse : CommandBase
        {
        }

        /// <summary>The commands run on the canvas, newest last.</summary>
        public class CommandHelper
        {
            public static CommandHelper Instance { get; } = new CommandHelper();
            public List<CommandBase> Commands { get; } = new List<CommandBase>();
            public CommandBase GetRecentCommand() => Commands.LastOrDefault();
        }

        public class MouseMode
        {
            public IMouseMode Current { get; set; }
        }

        public interface IMouseMode
        {
        }

        public class ColorPanel
        {
            public string Name { get; set; }
            public SKColor Color { get; set; }
        }

        /// <summary>Remote and local-auto switches, written to the log.</summary>
        public static class Message
        {
            public static void RemoteMessage(bool remote, PushRodStatusEnum code)
                => SLogHelper.SLogCreate($"{code}: {(remote ? "remote" : "local")}", SLogTypeEnum.Info, SLogSourceEnum.UI);

            public static void LocalAutoMessage(bool auto)
                => SLogHelper.SLogCreate($"{PushRodStatusEnum.RMT_LOCAL}: {(auto ? "auto" : "manual")}", SLogTypeEnum.Info, SLogSourceEnum.UI);
        }

        /// <summary>The 3D switch button of the work window.</summary>
        public class WorkWindowInfo
        {
            public Button b3D { get; } = new Button();
        }

        public List<Shape> BrushList { get; } = new List<Shape>();
        public FactoryInfo Factory { get; set; }
        public object CurrentStationGroup { get; set; }
        public Point MouseDownLocation { get; set; }
        public Point LastMousePosition { get; set; }
        public double TemperateK { get; set; }
        public double TemperateC { get; set; }
        public WorkWindowInfo Workwindow { get; } = new WorkWindowInfo();
        /// <summary>3D view transparency in percent; 0 means opaque.</summary>
        public int transparency { get; set; } = 0;
        public double transparencyIndex => transparency == 0 ? 1 : transparency / 100d;

        /// <summary>Redraws the selection border after the brush selection changed.</summary>
        public void SelectionChanged() => DrawSelecttionRectangle();
    }
}

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// Reading the v6 project file (.rwpj, SCanvas.OpenV6_Click). An item's values there are
    /// child elements such as &lt;property name="P1" value="10,20"/&gt;.
    /// </summary>
    public static class XElementValueExtensions
    {
        /// <summary>
        /// The value called <paramref name="name"/> of this element, converted to T: the
        /// <paramref name="attributeName"/> attribute of the child <paramref name="elementName"/>
        /// whose name attribute is <paramref name="name"/>; failing that, of the child element
        /// called <paramref name="name"/> (or its own child <paramref name="elementName"/>), or an
        /// attribute called <paramref name="name"/>. default(T) when none is there or it does not
        /// convert.
        /// </summary>
        public static T GetAttributeValue<T>(this System.Xml.Linq.XElement element, string name, string elementName, string attributeName)
        {
            if (element == null)
                return default;
            string raw = null;
            foreach (var child in element.Elements(elementName))
            {
                var key = child.Attribute("name") ?? child.Attribute("Name") ?? child.Attribute("key");
                if (key != null && key.Value == name)
                {
                    raw = child.Attribute(attributeName)?.Value ?? child.Value;
                    break;
                }
            }
            if (raw == null)
            {
                var named = element.Element(name);
                if (named != null)
                    raw = named.Element(elementName)?.Attribute(attributeName)?.Value
                        ?? named.Attribute(attributeName)?.Value
                        ?? named.Value;
            }
            if (raw == null)
                raw = element.Attribute(name)?.Value;
            if (raw == null)
                return default;
            return ConvertValue<T>(raw);
        }

        static T ConvertValue<T>(string raw)
        {
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                var type = typeof(T);
                object value;
                if (type == typeof(string))
                    value = raw;
                else if (type == typeof(Point))
                    value = Point.Parse(raw.Trim().Replace(";", ","));
                else if (type == typeof(System.Windows.Media.Color))
                    value = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(raw.Trim());
                else if (type == typeof(bool))
                    value = raw.Trim() == "1" || bool.Parse(raw.Trim());
                else if (type.IsEnum)
                    value = Enum.Parse(type, raw.Trim(), true);
                else
                    value = Convert.ChangeType(raw.Trim(), type, culture);
                return (T)value;
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}

namespace BradeZo.Model
{
    /// <summary>A name and its second form (the Chinese and English names of an undo action).</summary>
    public class KeyValueSC<TName, TValue>
    {
        public TName name { get; set; }
        public TValue value { get; set; }

        public KeyValueSC(TName name, TValue value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
