/*
 * Declares the metadata, creation-parameter and category types that describe kinds of SDrawing. It
 * also holds the SDrawing partial class's nested event-argument types, delegates, point and stick
 * helpers and enums, plus the colors and SkiaSharp paints shared by all drawings. SDrawingInfo
 * ties a control type to an item type, an SDrawingType category and a ParaCreationCollection of
 * per-step parameters. SDrawingTypeCollection fills its category list once during static
 * initialization, and GetSDrawingType registers a control type into one of those categories by
 * name. The paints are static single objects, so a change made to one while drawing is seen by
 * every drawing that uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Property;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
namespace BradeZo.Viewer.View
{
    /// <summary>
    /// Describes one kind of drawing: which control and item types it uses, its category, the icon
    /// and number shown at the window's top right, and its creation parameters. The default Type is
    /// a fresh SDrawingType that is not in SDrawingTypeCollection.TypeList, so it belongs to no
    /// registered category until it is replaced, for example by the result of GetSDrawingType.
    /// </summary>
    public class SDrawingInfo
    {
        /// <summary>
        /// 控件类型，请继承自SDrawing
        /// </summary>
        public Type ControlType { get; set; }
        /// <summary>
        /// 属性类型，请继承自Item
        /// </summary>
        public Type ItemType { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = "未定义";
        /// <summary>
        /// 类型
        /// </summary>
        public SDrawingType Type { get; set; } = new();
        /// <summary>
        /// 显示到窗口右上角的数字
        /// </summary>
        public int ShowNumber { get; set; } = 0;
        /// <summary>
        /// 显示到窗口右上角的图标
        /// </summary>
        public string Icon { get; set; } = "\uEB75";
        /// <summary>
        /// 显示到窗口右上角的备用图标（点击切换显示）
        /// </summary>
        public string Icon2 { get; set; } = "";
        /// <summary>
        /// 字体大小
        /// </summary>
        public double IconSize { get; set; } = 13;
        /// <summary>
        /// 是否允许显示
        /// </summary>
        public bool AllowShow { get; set; } = true;
        /// <summary>
        /// 参数信息
        /// </summary>
        public ParaCreationCollection ParaCreations { get; set; } = new();
        /// <summary>
        /// 交互事件
        /// </summary>
        public Action<object, RoutedEventArgs> ClickEvent { get; set; } = null;
    }
    /// <summary>
    /// Holds the entries of a right-click menu. The list starts empty, not null.
    /// </summary>
    public class RightMenuInfoCollection
    {
        public List<RightMenuInfo> RightMenuInfoList { get; set; } = new();
    }
    /// <summary>
    /// One right-click menu entry. Click receives the drawing the menu was opened on, and
    /// VisibleDetect decides from that drawing whether the entry is shown. Both start null.
    /// </summary>
    public class RightMenuInfo
    {
        public string Icon { get; set; }
        public string Text { get; set; }
        public Action<SDrawing> Click { get; set; }
        public Func<SDrawing, bool> VisibleDetect { get; set; }
    }
    /// <summary>
    /// 参数创建类
    /// </summary>
    public class ParaCreation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// 步数
        /// </summary>
        public int RelativeStep { get; set; }
        /// <summary>
        /// 参数Step
        /// </summary>
        public int ParaStep { get; set; }
        /// <summary>
        /// Called with this parameter itself, the target drawing and a string, so one handler can
        /// serve several parameters by reading Name or the step numbers.
        /// </summary>
        public Action<ParaCreation, SDrawing, string> Action { get; set; }
        /// <summary>
        /// Starts null. Nothing in this class sets it.
        /// </summary>
        public string OldString { get; set; } = null;
        //构造函数
        public ParaCreation(string name, string description, int relativeStep, int paraStep)
        {
            Name = name;
            Description = description;
            RelativeStep = relativeStep;
            ParaStep = paraStep;
        }

        /// <summary>A parameter of the first step (placing the shape).</summary>
        public ParaCreation(string name, string description) : this(name, description, 0, 0)
        {
        }
    }
    /// <summary>
    /// Holds the creation parameters of a drawing kind, addressed by the pair (RelativeStep,
    /// ParaStep).
    /// </summary>
    public class ParaCreationCollection
    {
        public List<ParaCreation> Paras { get; set; } = new();
        /// <summary>
        /// Returns the first parameter whose RelativeStep and ParaStep both match, or null if none
        /// does. If two entries share a pair, only the one added first is reachable here.
        /// </summary>
        public ParaCreation this[int step, int paraStep]
        {
            get
            {
                return Paras.Where(x => x.RelativeStep == step && x.ParaStep == paraStep).FirstOrDefault();
            }
        }
        /// <summary>
        /// Returns the parameter that comes first when sorted by RelativeStep and then by ParaStep,
        /// or null when the list is null or empty. For example, with entries (1,0), (0,2) and (0,1)
        /// it returns (0,1), whatever the order they were added in.
        /// </summary>
        public ParaCreation FirstOrDefault
        {
            get
            {
                if (Paras == null || Paras.Count == 0)
                    return null;
                else
                    return Paras.OrderBy(x => x.RelativeStep).ThenBy(x => x.ParaStep).FirstOrDefault();
            }
        }
    }
    /// <summary>
    /// 元素类型
    /// </summary>
    public class SDrawingType
    {
        /// <summary>
        /// Category name. GetSDrawingType matches on this text exactly.
        /// </summary>
        public string Name { get; set; } = "默认分类";
        /// <summary>
        /// Control types registered into this category by GetSDrawingType, in call order,
        /// duplicates included.
        /// </summary>
        public List<Type> ControlTypeList { get; set; } = new();
    }
    /// <summary>
    /// Holds the global list of drawing categories.
    /// </summary>
    public static class SDrawingTypeCollection
    {
        /// <summary>
        /// 类型的列表
        /// </summary>
        public static List<SDrawingType> TypeList { get; set; } = new();
        /// <summary>
        /// 定义基础类型
        /// </summary>
        /// <returns></returns>
        static readonly bool GetDefinedType = DefinedType();
        /// <summary>
        /// Adds the three built-in categories and returns true so it can initialize GetDefinedType.
        /// Each further call appends another three entries with the same names. GetSDrawingType
        /// would still resolve the first of each, but the list would show duplicates.
        /// </summary>
        public static bool DefinedType()
        {
            // Static field initializers run in textual order. TypeList is declared above
            // GetDefinedType, so it already exists when this runs during type initialization.
            // Moving GetDefinedType above TypeList would make TypeList null here.
            TypeList.Add(new SDrawingType() { Name = "一般元件" });
            TypeList.Add(new SDrawingType() { Name = "设备元件" });
            TypeList.Add(new SDrawingType() { Name = "辅助元素" });
            return true;
        }
        /// <summary>
        /// 获取类型
        /// </summary>
        /// <param name="drawingType"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static SDrawingType GetSDrawingType(this Type drawingType, string name)
        {
            var type = TypeList.Where(x => x.Name == name).FirstOrDefault();
            type?.ControlTypeList.Add(drawingType);
            return type;
        }
    }
    public partial class SDrawing : INotifyPropertyChanged, ISDrawing, ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing, ICanGetViewPosition, ReparseObject, IGPropertyShowInMapOwner, ISimpleSerialize
    {
        //该信息必须要显示的指明
        public static SDrawingInfo Info { get; set; } = new();
        //正确的默认颜色
        private static Color DefaultSpecialColor = "#FFFFFF".ToColor();
        /// <summary>
        /// The fill default is kept both as a WPF Color and, in the fields below, as the SKColor
        /// converted from the same string, so the WPF and Skia versions stay in step.
        /// </summary>
        private static Color DefaultSpecialFillColor = "#00FFFFFF".ToColor();
        private static SKColor DefaultSSpecialColor = "#FFFFFF".ToColor().ToSKColor();
        private static SKColor DefaultSSpecialFillColor = "#00FFFFFF".ToColor().ToSKColor();
        //判定是否规范的点
        public static Point NaNPoint = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Carries the new position of a drawing in location-changed events.
        /// </summary>
        public class LocationEventArgs
        {
            public Point Location { get; set; }
        }
        /// <summary>
        /// Carries the new visibility in visible-changed events.
        /// </summary>
        public class VisibleEventArgs
        {
            public bool Visible { get; set; }
        }
        public delegate void LocationEventHandler(object sender, LocationEventArgs e);
        public delegate void VisibleChangedEventHandler(object sender, VisibleEventArgs e);

        /// <summary>
        /// Mouse event data. Count and Mode reuse SCanvas's hit-test enums, so handlers read the
        /// click count and mouse mode that the canvas hit test reported.
        /// </summary>
        public class MouseEventArgs
        {
            public SCanvas.HitTestMouseClickCount Count { get; set; }
            public SCanvas.HitTestMouseMode Mode { get; set; }
        }
        public delegate void MouseEventHandler(object sender, MouseEventArgs e);

        public delegate void KeyEventHandler(object sender, System.Windows.Input.KeyEventArgs e);

        /// <summary>
        /// Carries the new selection state in select-changed events.
        /// </summary>
        public class SelectChangedEventArgs
        {
            public bool IsSelectted { get; set; }
        }
        public delegate void SelectChangedEventHandler(object sender, SelectChangedEventArgs e);

        #region 渲染控件
        /// <summary>
        /// IsAntialias is read from Global.Instance.MapIsAntialias once, when SDrawing's static
        /// fields initialize. A later change to that setting does not reach this paint or the
        /// others built the same way.
        /// </summary>
        private static SKPaint selectBorderPaint = new SKPaint
        {
            Color = "#a0a0a0".ToColor().ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1
        };//选中方框的画笔
        /// <summary>
        /// Same stroke style and width as selectBorderPaint, differing only in color.
        /// </summary>
        private static SKPaint focusPaint = new SKPaint
        {
            Color = "#FF0010".ToColor().ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1
        };//选中方框的画笔
        private static SKColor infoCargoColor = "#D0303030".ToColor().ToSKColor();
        private static SKColor infoCargoStroke = "#F0F0F0".ToColor().ToSKColor();

        private static Color textCargoColor = "#F0F0F0".ToColor();
        /// <summary>
        /// Two fields declared in one statement, both converted from hex strings like the fields
        /// around them.
        /// </summary>
        private static SKColor
            QSButtonTriggerFill = "#E92416".ToColor().ToSKColor(),
            QSButtonTriggerStroke = "#5C1E1E".ToColor().ToSKColor();
        public static SKColor QSButtonFill = "#30D0D0D0".ToColor().ToSKColor();
        private static SKColor QSButtonStroke = "#D0D0D0".ToColor().ToSKColor();
        #endregion
        #region 属性复用
        public static Color TextColor = "#FFFFFF".ToColor();
        public static Color ValueTextColor = "#FFF403".ToColor();
        /// <summary>
        /// TextAlign Center makes the x passed to a Skia text draw the horizontal middle of the
        /// text. TextSize 30 is a starting value on a shared paint, so a caller that changes it
        /// changes it for every later user.
        /// </summary>
        internal static SKPaint TestFontPaint { get; set; } = new SKPaint
        {
            Color = "#ffffff".ToColor().ToSKColor(),
            IsAntialias = false,
            Style = SKPaintStyle.Fill,
            TextAlign = SKTextAlign.Center,
            TextSize = 30,
            Typeface = DrawingAsset.chinese
        };
        /// <summary>
        /// No TextSize or Typeface is set, so measurements with this paint use Skia's defaults
        /// unless a caller sets them first.
        /// </summary>
        public static SKPaint MeasureTextColorPaint = new SKPaint
        {
            Color = "#FFFFFF".ToColor().ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill
        };

        private static SKColor RoundRectFill = "#C0383838".ToColor().ToSKColor();
        private static SKColor RoundRectStroke = "#808080".ToColor().ToSKColor();

        /// <summary>
        /// The only paint in this file with a fractional stroke width. Skia scales it by the canvas
        /// transform, so it can be thinner than one pixel.
        /// </summary>
        private static SKPaint floorNetPaint = new SKPaint
        {
            Color = "#7CFF6F".ToColor().ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 0.5f
        };
        /// <summary>
        /// WPF Color versions of the area colors. CargoAreaFill and CargoAreaStroke below are
        /// converted from these.
        /// </summary>
        public static Color AreaStroke = "#3000ff00".ToColor();
        public static Color AreaFill = "#1000ff00".ToColor();

        /// <summary>
        /// Paints left without a StrokeWidth, like this one and most of those below, keep Skia's
        /// default of 0. On stroke paints that draws a hairline, one device pixel wide at any zoom.
        /// </summary>
        public static SKPaint SimplePalletPaint = new SKPaint
        {
            Color = "#90ffffff".ToColor().ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        public static SKPaint SimplePalletLinePaint = new SKPaint
        {
            Color = "#606060".ToColor().ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        public static SKPaint SimpleCargoCarPaint = new SKPaint
        {
            Color = "#9058c452".ToColor().ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        public static SKPaint SimpleCargoBoxPaint = new SKPaint
        {
            Color = "#90b88440".ToColor().ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        public static SKPaint SimpleCargoPaint = new SKPaint
        {
            Color = "#b0c91883".ToColor().ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint SimpleCargoPaint2 = new SKPaint
        {
            Color = "#821557".ToColor().ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };

        private static Color CargoStroke = "#5F4A31".ToColor();
        private static Color CargoFill = "#D89A50".ToColor();
        private static Color CargoFill2 = "#EAC692".ToColor();
        private static Color CargoFill4 = "#F1E0C6".ToColor();
        private static Color CargoFill3 = "#443D35".ToColor();
        private static Color CargoFill5 = "#383838".ToColor();
        /// <summary>
        /// Skia copies of CargoStroke and CargoFill, converted once at initialization. Reassigning
        /// the WPF fields later does not update them.
        /// </summary>
        private static SKColor SCargoStroke = CargoStroke.ToSKColor();
        private static SKColor SCargoFill = CargoFill.ToSKColor();
        private static SKPaint CargoFill2Paint = new SKPaint
        {
            Color = CargoFill2.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoFill3Paint = new SKPaint
        {
            Color = CargoFill3.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoFill4Paint = new SKPaint
        {
            Color = CargoFill4.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoFill5Paint = new SKPaint
        {
            Color = CargoFill5.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoStrokePaint = new SKPaint
        {
            Color = CargoStroke.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        /// <summary>
        /// TextAlign Right makes the x passed to a text draw the right edge of the text. No
        /// TextSize is set here, so Skia's default applies unless a caller sets one.
        /// </summary>
        private static SKPaint CargoQuanlityTextPaint = new SKPaint
        {
            Color = "#00ff00".ToColor().ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
            TextAlign = SKTextAlign.Right,
        };
        private static Color CargoBoxFill = "#006C6C6C".ToColor();
        private static Color CargoBoxStroke = "#8F8F8F".ToColor();
        private static Color CargoBoxFill2 = "#30679237".ToColor();
        private static Color CargoBoxStroke2 = "#5E5E5E".ToColor();

        private static Color CargoBoxWheelFill = "#679237".ToColor();
        private static Color CargoBoxWheelStroke = "#9DCB6A".ToColor();
        private static SKPaint CargoBoxFillPaint = new SKPaint
        {
            Color = CargoBoxFill.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoBoxFill2Paint = new SKPaint
        {
            Color = CargoBoxFill2.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoBoxWheelFillPaint = new SKPaint
        {
            Color = CargoBoxWheelFill.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoBoxStrokePaint = new SKPaint
        {
            Color = CargoBoxStroke.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        private static SKPaint CargoBoxStroke2Paint = new SKPaint
        {
            Color = CargoBoxStroke2.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        private static SKPaint CargoBoxWheelStrokePaint = new SKPaint
        {
            Color = CargoBoxWheelStroke.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };


        /// <summary>
        /// These car colors are created directly as SKColor and have no WPF Color counterparts in
        /// this file.
        /// </summary>
        private static SKColor CargoCarFill = "#62686F".ToColor().ToSKColor();
        private static SKColor CargoCarStroke = "#80858D".ToColor().ToSKColor();
        private static SKColor CargoCarFill2 = "#2B2E31".ToColor().ToSKColor();
        private static SKColor CargoCarStroke2 = "#4E5054".ToColor().ToSKColor();
        private static SKColor CargoCarWheelFill = "#376492".ToColor().ToSKColor();
        private static SKColor CargoCarWheelStroke = "#497DB0".ToColor().ToSKColor();

        private static SKPaint CargoCarFillPaint = new SKPaint
        {
            Color = CargoCarFill,
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoCarFill2Paint = new SKPaint
        {
            Color = CargoCarFill2,
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoCarWheelFillPaint = new SKPaint
        {
            Color = CargoCarWheelFill,
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoCarStrokePaint = new SKPaint
        {
            Color = CargoCarStroke,
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        private static SKPaint CargoCarStroke2Paint = new SKPaint
        {
            Color = CargoCarStroke2,
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        private static SKPaint CargoCarWheelStrokePaint = new SKPaint
        {
            Color = CargoCarWheelStroke,
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        private static SKColor CargoFill6 = "#95784E".ToColor().ToSKColor();
        private static SKColor CargoFill7 = "#D79E67".ToColor().ToSKColor();
        private static SKColor CargoStroke2 = "#5F4E35".ToColor().ToSKColor();

        private static SKPaint CargoFill6Paint = new SKPaint
        {
            Color = CargoFill6,
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoFill7Paint = new SKPaint
        {
            Color = CargoFill7,
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint CargoStroke2Paint = new SKPaint
        {
            Color = CargoStroke2,
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        /// <summary>
        /// Public, unlike the matching stroke paint below, so code outside SDrawing can share this
        /// fill.
        /// </summary>
        public static SKPaint CargoAreaFill = new SKPaint
        {
            Color = AreaFill.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill
        };
        private static SKPaint CargoAreaStroke = new SKPaint
        {
            Color = AreaStroke.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        /// <summary>
        /// Round caps and joins soften line ends and corners. No StrokeWidth is set, so the line is
        /// a hairline unless a caller sets a width.
        /// </summary>
        private static SKPaint whiteBoundPaint = new SKPaint
        {
            Color = "#ffffff".ToColor().ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };
        #endregion

        #region 静态方法
        /// <summary>
        /// A mutable point holding a current position (X, Y), a previous position (OldX, OldY) and
        /// a Pinned flag.
        /// </summary>
        public class PointV
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double OldX { get; set; }
            public double OldY { get; set; }
            public bool Pinned { get; set; } = false;
            public Point ToPoint()
            {
                return new Point(X, Y);
            }
            /// <summary>
            /// Leaves every coordinate at 0 and Pinned false.
            /// </summary>
            public PointV()
            {

            }
            /// <summary>
            /// Sets the previous position equal to the current one, so a new point starts with zero
            /// offset between the two.
            /// </summary>
            public PointV(Point p)
            {
                X = p.X;
                Y = p.Y;
                OldX = X; OldY = Y;
            }
            /// <summary>
            /// Moves only the current position. OldX and OldY keep their values, so the gap between
            /// current and previous grows by the move.
            /// </summary>
            public void Set(Point p)
            {
                X = p.X;
                Y = p.Y;
            }
            /// <summary>
            /// Returns an independent PointV with all five values copied, so later changes to
            /// either point do not affect the other.
            /// </summary>
            public PointV Clone()
            {
                PointV pc = new PointV();
                pc.X = X;
                pc.Y = Y;
                pc.OldX = OldX;
                pc.OldY = OldY;
                pc.Pinned = Pinned;
                return pc;
            }

            public void Print()
            {
                System.Diagnostics.Debug.WriteLine($"{X} {Y} {Pinned}");
            }
        }
        /// <summary>
        /// Shared mutable values (0.5 and 0.9). Changing them affects every user at once.
        /// </summary>
        public static class StickHelper
        {
            public static double Friction = 0.5;
            public static double Bounce = 0.9;
        }
        /// <summary>
        /// A distance constraint between two points; Length is the rest length that UpdateSticks
        /// restores. Length is not computed from the two points by either constructor. It stays 0
        /// unless assigned.
        /// </summary>
        public class Stick
        {
            public PointV P0 { get; set; }
            public PointV P1 { get; set; }
            public double Length { get; set; }
            public ICargoArea Owner { get; set; }
            public Stick()
            {

            }
            public Stick(PointV p0, PointV p1)
            {
                P0 = p0;
                P1 = p1;
            }
            /// <summary>
            /// Clones P0 and P1 into new PointV objects and keeps the same Owner reference. Sticks
            /// that shared a point before cloning each get their own copy, so cloning a connected
            /// set stick by stick breaks the links between them.
            /// </summary>
            public Stick Clone()
            {
                Stick sc = new Stick();
                sc.P0 = P0.Clone();
                sc.P1 = P1.Clone();
                sc.Length = Length;
                sc.Owner = Owner;
                return sc;
            }
        }
        #endregion

        /// <summary>
        /// One animation sample: position, angle and an integer ID, all set by the constructor.
        /// </summary>
        public class AnimateFrame
        {
            public Point Position { get; set; }
            public double Angle { get; set; }
            public int ID { get; set; }
            public AnimateFrame(Point position, double angle, int id)
            {
                Position = position;
                Angle = angle;
                ID = id;
            }
        }

        /// <summary>
        /// Explicit values, so default(RadianTypeEnum) is Start.
        /// </summary>
        public enum RadianTypeEnum
        {
            Start = 0,
            End = 1,
        }
        /// <summary>
        /// Both is 0, so an unset RelationSide field means both sides.
        /// </summary>
        public enum RelationSide
        {
            Both = 0,
            Start = 1,
            End = 2,
        }
        /// <summary>
        /// Center is 0, so an unset horizontal anchor is Center.
        /// </summary>
        public enum ScaleXAnchorEnum
        {
            Center = 0,
            Left = 1,
            Right = 2,
        }
        /// <summary>
        /// Center is 0, so an unset vertical anchor is Center.
        /// </summary>
        public enum ScaleYAnchorEnum
        {
            Center = 0,
            Top = 1,
            Bottom = 2,
        }
    }
}
