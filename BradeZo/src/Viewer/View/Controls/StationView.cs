/*
 * Draws a station on the SkiaSharp map canvas and keeps the station linked to the paths whose
 * start or end point lies on its center. Move shifts the attached path ends, recenters the box and
 * calls CalcBound. CalcBound refreshes handles, attach points and dirty rectangles, and after a
 * manual move or creation hands Analysis to delayTask. Analysis then runs DetectAttachPathPoint,
 * which rebuilds the station–path links and flags duplicate stations. Draw caches screen geometry,
 * picks the body shape from StationViewStyle and builds the label's text blob; DrawEnd must run
 * after it, because it draws that blob with the textSize and prevSize that Draw leaves behind.
 * Static tables register the editable and saved properties.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Navigation;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using QRCoder;
using QRCoder.Xaml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using static BradeZo.Dispatch.PPT.PropertyDetail;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows.Media;
using System.Xml.Linq;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// Position is the top-left corner of a Size box whose center is KeyPoint. Most members cast
    /// Model to Station and use the result without a null check, so the view expects a Station
    /// model.
    /// </summary>
    public class StationView : SDrawing, IMapUnit
    {
        /// <summary>
        /// Adds the station's mark point value to the base JSON as "Name". A null MarkPoint yields
        /// a null Name, while a Model that is not a Station throws.
        /// </summary>
        public override JObject SimpleSerialize()
        {
            JObject json = base.SimpleSerialize();
            json.Add(new JProperty("Name", (Model as Station).MarkPoint?.GetValue().ToString()));
            return json;
        }

        /// <summary>
        /// Places a new station centered on p. When a station type is selected in Global, the new
        /// station takes that type, so it passes the type filter in Draw and can attach to paths of
        /// the same type in DetectAttachPathPoint.
        /// </summary>
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p);
            Move(p);
            if (Global.Instance.SelecttedStationType != null)
            {
                var _station = Model as BradeZo.Model.Interface.IStation;
                _station.StationType = Global.Instance.SelecttedStationType;
            }
            return this;
        }
        /// <summary>
        /// While the user places the station, step 1 follows the pointer. Created is set before
        /// Move because Move calls CalcBound, which reads Created to schedule Analysis and then
        /// clears it.
        /// </summary>
        public override ISDrawing Drawing(Point p)
        {
            if (IsDrawing == true)
            {
                if (DrawingStep == 1)
                {
                    Created = true;
                    Move(p);
                }
            }
            return this;
        }
        /// <summary>
        /// Set by Drawing and consumed by CalcBound, which clears it together with ManualMove when
        /// it schedules Analysis.
        /// </summary>
        bool Created
        {
            get;
            set;
        } = false;
        /// <summary>
        /// Placement finishes once base.NextStep has advanced DrawingStep to 2; returning true
        /// reports that no further point is needed.
        /// </summary>
        public override bool NextStep(Point p)
        {
            base.NextStep(p);
            if (DrawingStep == 2)
            {
                IsDrawing = false;
                return true;
            }
            return false;
        }
        Tuple<SKImage, SKRect> textSImg = null;
        /// <summary>
        /// Sets the default 30×30 box, one center handle and one size handle, and a center attach
        /// point plus P1–P4, which CalcBound later puts on the four corners of Bound. The fill and
        /// stroke colors are pushed into the per-instance paints here, because those paint fields
        /// are created without a color.
        /// </summary>
        public override void baseInit()
        {
            Size = new Size(30, 30);
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Center });
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Size });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Center });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Normal, Name = "P1" });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Normal, Name = "P2" });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Normal, Name = "P3" });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Normal, Name = "P4" });

            StationFillSKColor = stationFillColor.ToSKColor();
            StationStrokeSKColor = stationStrokeColor.ToSKColor();
            stationFillPaint.Color = StationFillSKColor;
            stationStrokePaint.Color = StationStrokeSKColor;

            base.baseInit();
        }
        /// <summary>
        /// When true, StrokeColor returns Global.Selectted2StrokeColor instead of the station's own
        /// stroke color.
        /// </summary>
        public bool SelecttedFlag1
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Tool registration: binds this view type to the Station item type, an icon glyph and one
        /// creation parameter. The ClickEvent and the parameter's Action are empty lambdas.
        /// </summary>
        public static SDrawingInfo Info
        {
            get;
            set;
        } = new SDrawingInfo()
        {
            Name = "站点",
            ControlType = typeof(StationView),
            ItemType = typeof(Station),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(StationView), "一般元件"),
            Icon = "\uE7BC",
            IconSize = 15,
            ClickEvent = (sender, e) =>
            {
            },
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>()
                {
                    new ParaCreation("起始点", "请确认放置位置", 0, 0)
                    {
                       Action=(para, sdrawing, input)=>
                        {
                        }
                    }
                }
            }
        };
        /// <summary>
        /// Backing store for StationFillSKColor; assign through the public property so that
        /// stationFillPaint stays in step.
        /// </summary>
        SKColor stationFillSKColor
        {
            get;
            set;
        }
        SKColor stationStrokeSKColor
        {
            get;
            set;
        }

        /// <summary>
        /// Setting either SK color also writes it into the matching paint, so the next Draw picks
        /// it up without further work.
        /// </summary>
        public SKColor StationFillSKColor
        {
            get => stationFillSKColor;
            set { stationFillSKColor = value; stationFillPaint.Color = stationFillSKColor; }
        }
        public SKColor StationStrokeSKColor
        {
            get => stationStrokeSKColor;
            set { stationStrokeSKColor = value; stationStrokePaint.Color = stationStrokeSKColor; }
        }

        /// <summary>
        /// In a static initializer, GetCurrentMethod().DeclaringType resolves to StationView, so
        /// the copiable property list is gathered for this class.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> PropertiesInfo
        {
            get;
            set;
        } = Global.GetCopiableProperties(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Selects the body drawn in Draw and the label placement in DrawEnd. Both compare it to
        /// the literals "", "一般", "圆形", "不显示" and "二维码"; any other value draws neither body nor
        /// label.
        /// </summary>
        string stationViewStyle = "";
        [Save(SaveModeEnum.AllMode)]
        [Copiable(true)]
        public string StationViewStyle { get => stationViewStyle; set { stationViewStyle = value; OnPropertyChanged("StationViewStyle"); } }
        /// <summary>
        /// The Media colors are the editable values. Their setters convert them to SKColor, and
        /// that conversion in turn updates the paints.
        /// </summary>
        System.Windows.Media.Color stationFillColor = CoreHelper.ToColor("#007DFF");
        System.Windows.Media.Color stationStrokeColor = CoreHelper.ToColor("#80007DFF");
        [Copiable(true)]
        public System.Windows.Media.Color StationFillColor
        {
            get { return stationFillColor; }
            set { stationFillColor = value; StationFillSKColor = stationFillColor.ToSKColor(); }
        }

        [Copiable(true)]
        public System.Windows.Media.Color StationStrokeColor
        {
            get { return stationStrokeColor; }
            set { stationStrokeColor = value; StationStrokeSKColor = stationStrokeColor.ToSKColor(); }
        }
        /// <summary>
        /// FillColor is the plain fill color; StrokeColor swaps in the selection color while
        /// SelecttedFlag1 is set.
        /// </summary>
        public SKColor FillColor { get => StationFillSKColor; }
        public SKColor StrokeColor { get { if (SelecttedFlag1) return Global.Selectted2StrokeColor; return StationStrokeSKColor; } }

        /// <summary>
        /// Per-instance paints whose antialiasing setting is read from Global once, when the view
        /// is constructed.
        /// </summary>
        SKPaint stationFillPaint = new SKPaint() { IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill };
        SKPaint stationStrokePaint = new SKPaint() { IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Stroke, StrokeWidth = 3, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };

        /// <summary>
        /// Set to true by another station's DetectAttachPathPoint when both stations share a
        /// network, pass the type rule, and have the same mark value (IsMarkDuplicate) or the same
        /// key point (IsPointDuplicate). Draw then adds a ring.
        /// </summary>
        public bool IsMarkDuplicate { get; set; } = false;
        public bool IsPointDuplicate { get; set; } = false;

        /// <summary>
        /// Controls how a numeric mark value appears in the label. Origin and UserDefine leave the
        /// text as it is, Hex prefixes "#" to hex digits, and Bin prefixes "0b" to 64 binary
        /// digits; only values that CoreHelper.isNumber accepts are converted.
        /// </summary>
        public enum ShowModeEnum
        {
            Origin,
            Hex,
            Bin,
            UserDefine
        }

        [Copiable(true)]
        public ShowModeEnum ShowMode { get; set; } = ShowModeEnum.Origin;

        /// <summary>
        /// Key of the cached textBlob: Draw rebuilds the blob only when the label text or the text
        /// size differs from these values.
        /// </summary>
        string prevName = "";
        double prevSize = 0;
        SKTypeface typeface = null;
        SKTextBlob textBlob = null;
        /// <summary>
        /// Last zoom factor, drag offset and Position used to compute SPos, SSize and SBound; Draw
        /// recomputes those only when one of these has changed.
        /// </summary>
        double prevZoomFactor = 0;
        double prevDrawOffsetX = 0;
        double prevDrawOffsetY = 0;
        Point prevPosition;
        Point centerPrev;

        public override double RadianOffset { get; set; } = Math.PI / 2;

        /// <summary>
        /// Shared by every station and created lazily, so its color is set again on each use.
        /// </summary>
        static SKPaint paint2 = null;

        double radianOrigin = 0;

        /// <summary>
        /// textPaint takes textColor when a mark value exists and idTextColor when the label falls
        /// back to the model ID.
        /// </summary>
        static SKColor textColor = CoreHelper.ToColor("#D0DEC7").ToSKColor();
        static SKColor idTextColor = CoreHelper.ToColor("#A57868").ToSKColor();
        static SKImage img = null;

        /// <summary>
        /// Computed in Draw as one third of the shorter side and then, scaled, stored as textSize.
        /// DrawEnd reads textSize and skips labels of 4 screen units or less.
        /// </summary>
        double minSize = 0;
        string curText = "";
        float textSize = 0;
        TextView.FontFamilyInfo fontInfo = null;
        /// <summary>
        /// Colors of the "二维码" style: the card background, its border, and the finder squares drawn
        /// by qrCodeStrokePaint and qrCodeSqurePaint.
        /// </summary>
        public static SKColor qrCodeColor = CoreHelper.ToColor("#FFFFFF").ToSKColor();
        static SKColor qrCodeStrokeColor = CoreHelper.ToColor("#A0A0A0").ToSKColor();
        static SKColor qrCodeForeColor = CoreHelper.ToColor("#181818").ToSKColor();
        static SKColor qrCodeForeColor2 = CoreHelper.ToColor("#181818").ToSKColor();
        public static System.Windows.Media.Color stationFillColorDisable = CoreHelper.ToColor("#505050");
        public static System.Windows.Media.Color stationStrokeColorDisable = CoreHelper.ToColor("#80505050");


        static SKPaint qrCodeBackPaint = new SKPaint() { Color = qrCodeColor, IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill };
        static SKPaint qrCodeStrokePaint = new SKPaint() { Color = qrCodeForeColor, IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Stroke, StrokeWidth = 3, StrokeCap = SKStrokeCap.Square, StrokeJoin = SKStrokeJoin.Miter };
        static SKPaint qrCodeSqurePaint = new SKPaint() { Color = qrCodeForeColor, IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill };

        /// <summary>
        /// MatchCharacter returns a typeface able to draw the given CJK character, preferring the
        /// named family, or null when no installed font has that character. The static text paints
        /// below share it.
        /// </summary>
        static SKTypeface? chinese = SKFontManager.Default.MatchCharacter("Courier New", '年');
        /// <summary>
        /// These text paints are static and shared by all stations, so each drawing path sets
        /// TextSize (and, where it varies, Color) right before use instead of relying on earlier
        /// values.
        /// </summary>
        static SKPaint textPaint = new SKPaint() { Color = CoreHelper.ToColor("#FFFFFF").ToSKColor(), IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, TextAlign = SKTextAlign.Center, TextSize = 30, Typeface = chinese };
        static SKPaint textPaint3 = new SKPaint() { Color = CoreHelper.ToColor("#FFFFFF").ToSKColor(), IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, TextAlign = SKTextAlign.Center, TextSize = 30, Typeface = chinese };
        static SKPaint textPaint4 = new SKPaint() { Color = CoreHelper.ToColor("#FFFFFF").ToSKColor(), IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, TextAlign = SKTextAlign.Center, TextSize = 30, Typeface = chinese };
        static SKPaint textPaint2 = new SKPaint() { Color = CoreHelper.ToColor("#FFFFFF").ToSKColor(), IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, TextAlign = SKTextAlign.Center, TextSize = 30, Typeface = chinese };

        /// <summary>
        /// Draws the small "P", "V" or "P+V" marker beside the station; its TextSize is rescaled on
        /// each use.
        /// </summary>
        static SKPaint parkPaint = new SKPaint() { Color = CoreHelper.ToColor("#B0FF6A").ToSKColor(), IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, TextAlign = SKTextAlign.Center, TextSize = 10, Typeface = chinese };

        /// <summary>
        /// Translucent filled discs drawn when Task2Type is Delivery or Storage.
        /// </summary>
        static SKPaint task2DeliveryStrokePaint = new SKPaint() { IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, StrokeWidth=1, Color = CoreHelper.ToColor("#8000FF00").ToSKColor(),StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
        static SKPaint task2StorageStrokePaint = new SKPaint() { IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, StrokeWidth = 1, Color = CoreHelper.ToColor("#80FF0000").ToSKColor(), StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
        /// <summary>
        /// Colors of the target ring. The pair ending in 1 is the default; the pair ending in 2 is
        /// used when one of the routes targeting the station belongs to an AGV whose task TaskInfo
        /// text is "推挤任务". The wide ring uses the translucent variant beneath the narrow opaque
        /// one.
        /// </summary>
        static SKColor asTargetStrokePaint2Color1 = CoreHelper.ToColor("#68FAFF00").ToSKColor();
        static SKColor asTargetStrokePaint2Color2 = CoreHelper.ToColor("#68006DFF").ToSKColor();
        static SKPaint asTargetStrokePaint2 = new SKPaint() { IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Stroke, StrokeWidth = 3, StrokeCap = SKStrokeCap.Butt, StrokeJoin = SKStrokeJoin.Miter, Color = asTargetStrokePaint2Color1 };
        static SKColor AsTargetStrokePaintColor1 = CoreHelper.ToColor("#FAFF00").ToSKColor();
        static SKColor AsTargetStrokePaintColor2 = CoreHelper.ToColor("#006DFF").ToSKColor();
        public static SKPaint AsTargetStrokePaint = new SKPaint() { IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Stroke, StrokeWidth = 3, StrokeCap = SKStrokeCap.Butt, StrokeJoin = SKStrokeJoin.Miter, Color = AsTargetStrokePaintColor1 };
        /// <summary>
        /// Rings marking a duplicate mark value and a duplicate key point.
        /// </summary>
        static SKPaint IsMarkDuplicateStrokePaint = new SKPaint() { IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Stroke, StrokeWidth = 3, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, Color = CoreHelper.ToColor("#DC4848").ToSKColor() };
        static SKPaint IsPointDuplicateStrokePaint = new SKPaint() { IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Stroke, StrokeWidth = 3, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, Color = CoreHelper.ToColor("#F77C2F").ToSKColor() };

        /// <summary>
        /// The paint that actually draws the label text blob. Its TextSize is set from prevSize
        /// both when Draw measures the text and when DrawEnd draws it.
        /// </summary>
        static SKPaint namePaint = new SKPaint() { Color = CoreHelper.ToColor("#ffffff").ToSKColor(), IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, TextAlign = SKTextAlign.Center };

        /// <summary>
        /// CalcBound hands Analysis to this task rather than calling it inline.
        /// </summary>
        DelayTask delayTask = new DelayTask(500, false);

        /// <summary>
        /// Red cross drawn over Bound when the station is disabled.
        /// </summary>
        static SKPaint StaDisablePaint = new SKPaint() { Color = CoreHelper.ToColor("#FF0000").ToSKColor(), IsAntialias = false, Style = SKPaintStyle.Stroke };

        /// <summary>
        /// Warehouse elevator icon: a stroked outer frame, a translucent inner fill, and the center
        /// line and arrows in solid gray.
        /// </summary>
        public static SKPaint WareHouseElevatorPaint4 = new SKPaint() { Color = CoreHelper.ToColor("#505050").ToSKColor(), IsAntialias = true, StrokeWidth = 2, Style = SKPaintStyle.Stroke };
        public static SKPaint WareHouseElevatorPaint = new SKPaint() { Color = CoreHelper.ToColor("#80606060").ToSKColor(), IsAntialias = true, StrokeWidth = 2, Style = SKPaintStyle.Stroke };
        public static SKPaint WareHouseElevatorPaint2 = new SKPaint() { Color = CoreHelper.ToColor("#50ffffff").ToSKColor(), IsAntialias = true, Style = SKPaintStyle.Fill };
        public static SKPaint WareHouseElevatorPaint3 = new SKPaint() { Color = CoreHelper.ToColor("#505050").ToSKColor(), IsAntialias = true, Style = SKPaintStyle.Fill };

        /// <summary>
        /// Colors for the simulation info panels drawn to the right of the station.
        /// </summary>
        private static SKColor infoTextColor = CoreHelper.ToColor("#B0ffffff").ToSKColor();
        private static SKColor infoAgvOnsTextColor = CoreHelper.ToColor("#A040ff00").ToSKColor();
        private static SKColor infoColor = CoreHelper.ToColor("#20B0D2FF").ToSKColor();
        private static SKColor infoColor2 = CoreHelper.ToColor("#00000000").ToSKColor();
        private static SKColor infoColor3 = CoreHelper.ToColor("#10B0D2FF").ToSKColor();
        private static SKColor infoDataColor = CoreHelper.ToColor("#20C1F771").ToSKColor();
        private static SKColor infoDataColor2 = CoreHelper.ToColor("#10C1F771").ToSKColor();
        private static SKColor infoStroke = CoreHelper.ToColor("#80FFFFFF").ToSKColor();
        private static SKColor infoStroke2 = CoreHelper.ToColor("#28000000").ToSKColor();
        /// <summary>
        /// When false, DetectAttachPathPoint returns at once, so moving the station neither relinks
        /// paths nor flags duplicates.
        /// </summary>
        public bool DetectSwitch { get; set; } = true;
        /// <summary>
        /// Lines of the two simulation panels. CalcBound rebuilds them in virtual simulator mode,
        /// and Draw shows the panels only while simInfos has entries.
        /// </summary>
        public List<string> simInfos = new List<string>();
        public List<string> simDataInfos = new List<string>();
        /// <summary>
        /// baseInit must run before Move or Resize, because Move centers the box using the Size
        /// that baseInit sets.
        /// </summary>
        public StationView()
        {
            baseInit();
        }

        public StationView(Point pos)
        {
            baseInit();
            Move(pos);
            Resize(new(30, 30));
        }

        public StationView(Point pos, Size size)
        {
            baseInit();
            Move(pos);
            Resize(size);
        }

        /// <summary>
        /// The box center is the anchor for path matching, duplicate checks and most overlays.
        /// </summary>
        public override Point KeyPoint { get => Center; }

        /// <summary>
        /// pos is the new center. Paths attached by their start or end point are moved first so
        /// they stay joined to the station. Position then becomes pos minus half the size: pos
        /// (100, 100) with a 30×30 box gives Position (85, 85). ManualMove is stored before
        /// CalcBound, which uses it to schedule Analysis.
        /// </summary>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            Station _station = Model as Station;
            if (_station != null)
            {
                _station.PathInfos.Foreach(path =>
                {
                    if (path.RelationType == RelationTypeEnum.StartPoint)
                        path.Path.SetStartPoint(pos);
                    else if (path.RelationType == RelationTypeEnum.EndPoint)
                        path.Path.SetEndPoint(pos);
                });
            }
            Position = new Point(pos.X - Size.Width / 2, pos.Y - Size.Height / 2);
            ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>
        /// Summary of what the station's cargo areas hold, set by RefreshSimpleIcon.
        /// </summary>
        public enum SimpleIconEnum
        {
            WithoutArea,
            WithArea,
            WithContainer,
            WithCargo
        }
        /// <summary>
        /// Selects one of the two disc paints in Draw; None draws no disc.
        /// </summary>
        public enum Task2TypeEnum
        {
            None,
            Delivery,
            Storage
        }

        public Task2TypeEnum Task2Type { get; set; }= Task2TypeEnum.None;
        /// <summary>
        /// Renders the station body and its overlays; the label itself follows in DrawEnd. Early
        /// returns for far zoom or a failed station-type filter end the method before base.Draw and
        /// all later overlays.
        /// </summary>
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // Past this check, _station is used without a null test, so Model must be a Station.
            if (Model == null || GetVisible() == false) return;
            Station _station = Model as Station;
            // Screen geometry is recomputed only when the zoom, the drag offset or Position has
            // changed since the last draw; otherwise the cached SPos, SSize and SBound are reused.
            if(prevZoomFactor != Global.Canvas.ZoomFactor_Fast
                || prevDrawOffsetX != Global.Canvas.DragOffset_Fast.X
                || prevDrawOffsetY != Global.Canvas.DragOffset_Fast.Y
                || prevPosition != Position)
            {
                SPos = DrawingAsset.ConvertPoint(Position);
                SSize = DrawingAsset.ConvertSize(Size);
                SBound = DrawingAsset.ConvertRectToWorld(Bound);
                prevZoomFactor = Global.Canvas.ZoomFactor_Fast;
                prevDrawOffsetX = Global.Canvas.DragOffset_Fast.X;
                prevDrawOffsetY = Global.Canvas.DragOffset_Fast.Y;
                prevPosition = Position;
            }
            #region 绘图
            // The body is drawn unless the low-level canvas is active and this call does not come
            // from Middle. NeedDrawGPropertyShowInMaps forces drawing in either case. The same
            // test guards the disabled cross further down and the label in DrawEnd.
            if (!(SCanvas.DrawInLowLevelCanvas == true && from != DrawingFromEnum.Middle) || (NeedDrawGPropertyShowInMaps == true))
            {
                // Below zoom 0.2 only the elevator icon and the disabled cross are drawn before
                // the method returns, skipping the body, the label data, the overlays and
                // base.Draw.
                if (Global.Canvas.ZoomFactor_Fast < 0.2)
                {
                    #region wareHouse
                    {
                        if (_station.IsWareHouseElevator)
                        {
                            var Center = KeyPoint;
                            // Half-extents of the elevator frame: the configured width and height
                            // converted to pixels, or 1.8 times the station size when zero. A
                            // 30-unit station gives 54, so the frame spans 108 units around the
                            // center.
                            double width = _station.WareHouseElevatorWidth == 0 ? Size.Width * 1.8 : _station.WareHouseElevatorWidth.ToPixelSize();
                            double height = _station.WareHouseElevatorHeight == 0 ? Size.Height * 1.8 : _station.WareHouseElevatorHeight.ToPixelSize();
                            var pos = Center + new Vector(-width, -height);
                            var sPos = DrawingAsset.ConvertPoint(pos);
                            var size = new Size((float)(width * 2), (float)(height * 2));
                            var sSize = DrawingAsset.ConvertSize(size);

                            // The inner fill is inset by 10% of each half-extent, so it covers 1.8
                            // half-extents per side instead of 2.
                            var pos2 = pos + new Vector(width * 0.1, height * 0.1);
                            var size2 = new Size((float)(width * 1.8), (float)(height * 1.8));
                            var sPos2 = DrawingAsset.ConvertPoint(pos2);
                            var sSize2 = DrawingAsset.ConvertSize(size2);
                            canvas.DrawRoundRect(new SKRoundRect(SKRect.Create(sPos2.X, sPos2.Y, sSize2.Width, sSize2.Height), (float)(sSize2.Width * 0.1)), WareHouseElevatorPaint2);


                            var w = width * 1;
                            var h = height * 1;
                            // Builds two seven-point arrows. The first adds offsets from near the
                            // top-left corner: its tip is at 0.1h, above wings at 0.4h, with a
                            // shaft down to 0.9h, so it points up. The second subtracts the same
                            // offsets from near the bottom-right corner, giving the mirrored
                            // downward arrow. The open paths are filled, which closes them.
                            pos += new Vector(8, 13);
                            pos2 = pos + new Vector(size.Width, size.Height) - new Vector(15, 22);
                            SKPath path = new SKPath();
                            var p1 = pos + new Vector(w * 0.25, h * 0.1);
                            var p2 = pos + new Vector(w * 0.03, h * 0.4);
                            var p3 = pos + new Vector(w * 0.2, h * 0.4);
                            var p4 = pos + new Vector(w * 0.2, h * 0.9);
                            var p5 = pos + new Vector(w * 0.3, h * 0.9);
                            var p6 = pos + new Vector(w * 0.3, h * 0.4);
                            var p7 = pos + new Vector(w * 0.47, h * 0.4);
                            path.MoveTo(DrawingAsset.ConvertPoint(p1));
                            path.LineTo(DrawingAsset.ConvertPoint(p2));
                            path.LineTo(DrawingAsset.ConvertPoint(p3));
                            path.LineTo(DrawingAsset.ConvertPoint(p4));
                            path.LineTo(DrawingAsset.ConvertPoint(p5));
                            path.LineTo(DrawingAsset.ConvertPoint(p6));
                            path.LineTo(DrawingAsset.ConvertPoint(p7));
                            canvas.DrawPath(path, WareHouseElevatorPaint3);
                            path.Dispose();

                            SKPath path2 = new SKPath();
                            p1 = pos2 - new Vector(w * 0.25, h * 0.1);
                            p2 = pos2 - new Vector(w * 0.03, h * 0.4);
                            p3 = pos2 - new Vector(w * 0.2, h * 0.4);
                            p4 = pos2 - new Vector(w * 0.2, h * 0.9);
                            p5 = pos2 - new Vector(w * 0.3, h * 0.9);
                            p6 = pos2 - new Vector(w * 0.3, h * 0.4);
                            p7 = pos2 - new Vector(w * 0.47, h * 0.4);
                            path2.MoveTo(DrawingAsset.ConvertPoint(p1));
                            path2.LineTo(DrawingAsset.ConvertPoint(p2));
                            path2.LineTo(DrawingAsset.ConvertPoint(p3));
                            path2.LineTo(DrawingAsset.ConvertPoint(p4));
                            path2.LineTo(DrawingAsset.ConvertPoint(p5));
                            path2.LineTo(DrawingAsset.ConvertPoint(p6));
                            path2.LineTo(DrawingAsset.ConvertPoint(p7));
                            canvas.DrawPath(path2, WareHouseElevatorPaint3);
                            path2.Dispose();
                        }
                    }
                    #endregion

                    #region staEnable
                    // A disabled station gets a cross along both diagonals of Bound.
                    if (!_station.StaEnable)
                    {
                        var p1 = new Point(Bound.Left, Bound.Top);
                        var p2 = new Point(Bound.Right, Bound.Bottom);
                        var p3 = new Point(Bound.Right, Bound.Top);
                        var p4 = new Point(Bound.Left, Bound.Bottom);
                        canvas.DrawLine(DrawingAsset.ConvertPoint(p1), DrawingAsset.ConvertPoint(p2), StaDisablePaint);
                        canvas.DrawLine(DrawingAsset.ConvertPoint(p3), DrawingAsset.ConvertPoint(p4), StaDisablePaint);
                    }
                    #endregion

                    return;
                }
                //如果仅允许某一类型的站点点亮
                if(Global.Instance.SelecttedStationType != null)
                {
                    // Station-type filter. With a single type selected in Global, only stations of
                    // exactly that type are drawn; with a non-empty special type list, only
                    // stations whose type is in that list; with neither, only untyped stations. A
                    // filtered-out station sets bit 0 of HitTestEnable and returns before anything
                    // else is drawn.
                    if (_station.StationType != null)
                    {
                        if (Global.Instance.SelecttedStationType != _station.StationType)
                        {
                            HitTestEnable |= 0b_0001;
                            return;
                        }
                    }
                    else
                    {
                        HitTestEnable |= 0b_0001;
                        return;
                    }
                }
                else
                {
                    if(Global.Instance.SelecttedSpecialStationType.Count > 0)
                    {
                        if (_station.StationType != null)
                        {
                            var types = Global.Instance.SelecttedSpecialStationType;
                            if (types?.Count > 0 && types.IndexOf(_station.StationType) == -1)
                            {
                                HitTestEnable |= 0b_0001;
                                return;
                            }
                        }
                        else
                        {
                            HitTestEnable |= 0b_0001;
                            return;
                        }
                    }
                    else
                    {
                        if (_station.StationType != null)
                        {
                            HitTestEnable |= 0b_0001;
                            return;
                        }
                    }
                }

                // A station that passes the filter clears bit 0 again, undoing the mark left by an
                // earlier filtered-out draw.
                HitTestEnable &= ~0b_0001;
                if (Global.Canvas.ZoomFactor_Fast < 0.2)
                {
                    if(paint2 == null)
                        paint2 = new SKPaint() { Color = FillColor, IsAntialias = Global.Instance.MapIsAntialias, Style = SKPaintStyle.Fill, TextAlign = SKTextAlign.Center, TextSize = 24 };
                    if (StationViewStyle == "二维码")
                        paint2.Color = qrCodeColor;
                    else
                        paint2.Color = FillColor;

                    ChangeAlpha(paint2);
                    canvas.DrawRect(SKRect.Create(SPos.X, SPos.Y, SSize.Width, SSize.Height), paint2);
                    return;
                }

                //绘制文字
                var markPointValue = _station.MarkPointValueMirror;
                // The label starts from MarkPointValueMirror, the same value that
                // DetectAttachPathPoint compares when looking for duplicate marks.
                if (ShowMode == ShowModeEnum.Origin)
                {

                }
                else if(ShowMode == ShowModeEnum.Hex)
                {
                    if (CoreHelper.isNumber(markPointValue))
                    {
                        var p = Convert.ToInt64(markPointValue);
                        // X2 pads to at least two digits, so 10 gives "#0A" and 4096 gives
                        // "#1000". A negative value prints as 16 two's-complement digits, so -1
                        // gives "#FFFFFFFFFFFFFFFF".
                        markPointValue = "#" + p.ToString("X2");
                    }
                }
                else if(ShowMode == ShowModeEnum.Bin)
                {
                    if (CoreHelper.isNumber(markPointValue))
                    {
                        var p = Convert.ToInt64(markPointValue);
                        // Convert.ToString in base 2 drops leading zeros, so PadLeft restores all
                        // 64 bits: 6 becomes "0b" plus 61 zeros and "110". Negative values already
                        // come out as 64 two's-complement digits.
                        markPointValue = "0b" + Convert.ToString(p, 2).PadLeft(64, '0');
                    }
                }
                else if(ShowMode == ShowModeEnum.UserDefine)
                {

                }
                var text = "";
                // An empty mark value falls back to the model ID, drawn with idTextColor instead
                // of textColor.
                if (!string.IsNullOrEmpty(markPointValue))
                {
                    textPaint.Color = textColor;
                    text = string.Format("{0}", markPointValue);
                }
                else
                {
                    textPaint.Color = idTextColor;
                    text = string.Format("{0}", Model.ID);
                }

                // Takes the selection-aware stroke color; the default style overrides it below.
                stationStrokePaint.Color = StrokeColor;


                // The label size is one third of the shorter side (a 30×45 box gives 10), scaled
                // into screen units by ConvertWithScale.
                minSize = Size.Width <= Size.Height ? Size.Width / 3 : Size.Height / 3;
                textSize = DrawingAsset.ConvertWithScale(minSize);
                // The label blob is built only while mark text is shown. When the text is hidden,
                // textBlob keeps its last value and DrawEnd draws nothing.
                if (Global.Instance.ShowStationMarkText)
                {
                    // Rebuilding is keyed on text and size, so a pan without zoom reuses the blob,
                    // while a zoom changes textSize and forces a rebuild.
                    if (prevName != text || prevSize != textSize || textBlob == null)
                    {
                        prevName = text;
                        prevSize = textSize;
                        TextView.FontFamilyInfo fontInfo = TextView.GetFontInfo("Microsoft YaHei");
                        // The typeface is resolved once per station and kept. The local fontInfo
                        // here shadows the field of the same name.
                        if (typeface == null) typeface = fontInfo.GetTypeface(SKFontStyleWeight.Normal);
                        var font = new SKFont(typeface, (float)prevSize, 1, 0);

                        SKRect rect2 = new();
                        // Width is measured with the shared namePaint at the current text
                        // size.
                        namePaint.TextSize = (float)prevSize;
                        var tt = namePaint.MeasureText(prevName, ref rect2);
                        // Glyphs are laid along a horizontal path from -width/2 to +width/2 with
                        // center alignment, so the blob is centered on x = 0 and DrawEnd only has
                        // to pass the label's anchor point.
                        using (var path = new SKPath())
                        {
                            path.MoveTo(new(-rect2.Width / 2, 0));
                            path.LineTo(new(rect2.Width / 2, 0));
                            textBlob = SKTextBlob.CreatePathPositioned(prevName, font, path, SKTextAlign.Center);
                        }
                    }
                }
                // Default style: a filled circle with a radius of one third of the screen width,
                // then a stroke half the width wide on the same circle, in the fill color at alpha
                // 80. The stroke straddles the edge: for a 30-unit screen width the radius is 10,
                // the stroke 15, and the halo reaches from 2.5 to 17.5.
                if (StationViewStyle == "")
                {
                    SKPoint center = new(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2 + textSize / 2 - DrawingAsset.ConvertWithScale(1));
                    stationStrokePaint.StrokeWidth = SSize.Width / 2;
                    ChangeAlpha(stationFillPaint);
                    ChangeAlpha(stationStrokePaint);
                    stationStrokePaint.Color = stationFillPaint.Color.WithAlpha(80);
                    canvas.DrawCircle(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2, SSize.Width / 3, stationFillPaint);
                    canvas.DrawCircle(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2, SSize.Width / 3, stationStrokePaint);
                }
                else if (StationViewStyle == "一般")
                {
                    SKPoint center = new(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2 + textSize / 2 - DrawingAsset.ConvertWithScale(1));
                    stationStrokePaint.StrokeWidth = DrawingAsset.ConvertWithScale(3);
                    var radius = DrawingAsset.ConvertWithScale(8);
                    ChangeAlpha(stationFillPaint);
                    ChangeAlpha(stationStrokePaint);
                    canvas.DrawRoundRect(new SKRoundRect(new SKRect(SPos.X, SPos.Y, SPos.X + SSize.Width, SPos.Y + SSize.Height), radius), stationFillPaint);
                    canvas.DrawRoundRect(new SKRoundRect(new SKRect(SPos.X, SPos.Y, SPos.X + SSize.Width, SPos.Y + SSize.Height), radius), stationStrokePaint);
                }
                else if (StationViewStyle == "圆形")
                {
                    // Circle centered on KeyPoint with a radius of half the screen width, so it
                    // fills the box edge to edge.
                    var center = DrawingAsset.ConvertPoint(KeyPoint);
                    var center2 = new SKPoint(center.X, center.Y + textSize / 2 - DrawingAsset.ConvertWithScale(1));
                    var radius = SSize.Width / 2;
                    stationStrokePaint.StrokeWidth = DrawingAsset.ConvertWithScale(3);
                    ChangeAlpha(stationFillPaint);
                    ChangeAlpha(stationStrokePaint);
                    canvas.DrawCircle(center, radius, stationFillPaint);
                    canvas.DrawCircle(center, radius, stationStrokePaint);
                }
                else if (StationViewStyle == "不显示")
                {
                    // No body is drawn; DrawEnd still places the label at the matching center.
                    SKPoint center = new(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2 + textSize / 2 - DrawingAsset.ConvertWithScale(1));
                }
                else if (StationViewStyle == "二维码")
                {
                    // Draws a rounded card and three finder-like squares in the top-left,
                    // top-right and bottom-left quadrants. Each outer square is 0.3 of the size,
                    // stroked, centered size/4.5 from the middle, with a filled square 0.4 as
                    // large inside it. For a 30-unit station the offset is about 6.67, the outer
                    // squares 9 and the inner 3.6; the bottom-right quadrant is left for the
                    // label.
                    var pos = Position;
                    var mWidth = Size.Width;
                    var mHeight = Size.Height;
                    double dens = 4.5;
                    var center = pos + new Vector(mWidth / 2, mHeight / 2);
                    DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pos).ToPoint(), DrawingAsset.ConvertWithScale(mWidth), DrawingAsset.ConvertWithScale(mHeight), qrCodeColor, DrawingAsset.ConvertWithScale(1), qrCodeStrokeColor, DrawingAsset.ConvertWithScale(mWidth / 8));



                    var mWidth2 = mWidth * 0.3;
                    var mHeight2 = mHeight * 0.3;

                    var mWidth3 = mWidth2 * 0.4;
                    var mHeight3 = mHeight2 * 0.4;

                    var p1 = DrawingAsset.ConvertPoint(center + new Vector(-mWidth / dens, -mHeight / dens) + new Vector(-mWidth2 / 2, -mHeight2 / 2));
                    var p2 = DrawingAsset.ConvertPoint(center + new Vector(+mWidth / dens, -mHeight / dens) + new Vector(-mWidth2 / 2, -mHeight2 / 2));
                    var p3 = DrawingAsset.ConvertPoint(center + new Vector(-mWidth / dens, +mHeight / dens) + new Vector(-mWidth2 / 2, -mHeight2 / 2));

                    var p11 = DrawingAsset.ConvertPoint(center + new Vector(-mWidth / dens, -mHeight / dens) + new Vector(-mWidth3 / 2, -mHeight3 / 2));
                    var p22 = DrawingAsset.ConvertPoint(center + new Vector(mWidth / dens, -mHeight / dens) + new Vector(-mWidth3 / 2, -mHeight3 / 2));
                    var p33 = DrawingAsset.ConvertPoint(center + new Vector(-mWidth / dens, mHeight / dens) + new Vector(-mWidth3 / 2, -mHeight3 / 2));


                    // The stroke width is one fifteenth of the width, which is 2 units for a
                    // 30-unit station.
                    qrCodeStrokePaint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(mWidth / 15);
                    canvas.DrawRect(p1.X, p1.Y, (float)DrawingAsset.ConvertWithScale(mWidth2), (float)DrawingAsset.ConvertWithScale(mHeight2), qrCodeStrokePaint);
                    canvas.DrawRect(p2.X, p2.Y, (float)DrawingAsset.ConvertWithScale(mWidth2), (float)DrawingAsset.ConvertWithScale(mHeight2), qrCodeStrokePaint);
                    canvas.DrawRect(p3.X, p3.Y, (float)DrawingAsset.ConvertWithScale(mWidth2), (float)DrawingAsset.ConvertWithScale(mHeight2), qrCodeStrokePaint);
                    canvas.DrawRect(p11.X, p11.Y, (float)DrawingAsset.ConvertWithScale(mWidth3), (float)DrawingAsset.ConvertWithScale(mHeight3), qrCodeSqurePaint);
                    canvas.DrawRect(p22.X, p22.Y, (float)DrawingAsset.ConvertWithScale(mWidth3), (float)DrawingAsset.ConvertWithScale(mHeight3), qrCodeSqurePaint);
                    canvas.DrawRect(p33.X, p33.Y, (float)DrawingAsset.ConvertWithScale(mWidth3), (float)DrawingAsset.ConvertWithScale(mHeight3), qrCodeSqurePaint);
                }
                //绘制坐标
                if (Global.Instance.ShowStationCoordinate)
                {
                    // Coordinates are skipped while the scaled text size is below 2.5.
                    textPaint2.TextSize = DrawingAsset.ConvertWithScale(10);
                    ChangeAlpha(textPaint2);
                    if (textPaint2.TextSize >= 2.5)
                    {
                        // Placed under the station, (half height + 10) × 1.1 below the center,
                        // which is 27.5 units for a 30-unit box.
                        var pos = KeyPoint + new Vector(0, (Size.Height / 2 + 10) * 1.1);
                        // RealCoordinate is multiplied by 1000 and floored, so (1.2345, -0.5)
                        // gives "1234,-500". Flooring rounds negatives down, so -0.0005 gives -1.
                        var coordinateText = string.Format("{0},{1}", Math.Floor(_station.RealCoordinate.X * 1000), Math.Floor(_station.RealCoordinate.Y * 1000));
                        var bSPos = DrawingAsset.ConvertPoint(pos);
                        canvas.DrawText(coordinateText, bSPos, textPaint2);
                    }
                }

                BradeZo.Model.Interface.IStation.DrawRestriction(canvas, _station);
            }
            #endregion

            // The overlays below are drawn only for Normal draws at zoom 0.2 or more.
            if (from == DrawingFromEnum.Normal)
            {
                if (Global.Canvas.ZoomFactor_Fast < 0.2)
                    return;

                BradeZo.Model.Interface.IStation.DrawResPoint(canvas, Model as BradeZo.Model.Interface.IStation);


                // CargoPalletAngle is converted with AngleToRadian before it reaches the cargo
                // drawing.
                if (_station != null && _station.CargoAreas.Count > 0)
                    SDrawing.DrawCargoAreas(canvas, _station, _station.CargoAreas, KeyPoint, Size, GeometryHelper.AngleToRadian(_station.CargoPalletAngle));

                // Both rings use the larger screen side plus a scaled gap (4 for a duplicate mark,
                // 8 for a duplicate point), so they stay apart when both flags are set.
                if (IsMarkDuplicate)
                {
                    var r = DrawingAsset.ConvertWithScale(4);
                    IsMarkDuplicateStrokePaint.StrokeWidth = DrawingAsset.ConvertWithScale(5);
                    canvas.DrawCircle(DrawingAsset.ConvertPoint(KeyPoint), SSize.Width > SSize.Height ? SSize.Width + r : SSize.Height + r, IsMarkDuplicateStrokePaint);
                }
                if (IsPointDuplicate)
                {
                    var r = DrawingAsset.ConvertWithScale(8);
                    IsPointDuplicateStrokePaint.StrokeWidth = DrawingAsset.ConvertWithScale(5);
                    canvas.DrawCircle(DrawingAsset.ConvertPoint(KeyPoint), SSize.Width > SSize.Height ? SSize.Width + r : SSize.Height + r, IsPointDuplicateStrokePaint);
                }

                // Marker text sits right of the box: "P" with parkings only, "V" with bypass areas
                // only, "P+V" with both. Under ?. a null list compares false with 0, so a null
                // list on one side also suppresses the single "P" or "V".
                if (_station.SelecttedParkingsStrings?.Count > 0 && _station.AvoidByPassControlAreasStrings?.Count == 0)
                {
                    var keyPoind = KeyPoint;
                    var pos = keyPoind + new Vector(Size.Width / 2 + 6, 5);
                    parkPaint.TextSize = DrawingAsset.ConvertWithScale(10);
                    canvas.DrawText("P", DrawingAsset.ConvertPoint(pos), parkPaint);
                }
                else if (_station.AvoidByPassControlAreasStrings?.Count > 0 && _station.SelecttedParkingsStrings?.Count == 0)
                {
                    var keyPoind = KeyPoint;
                    var pos = keyPoind + new Vector(Size.Width / 2 + 6, 5);
                    parkPaint.TextSize = DrawingAsset.ConvertWithScale(10);
                    canvas.DrawText("V", DrawingAsset.ConvertPoint(pos), parkPaint);
                }
                else if (_station.AvoidByPassControlAreasStrings?.Count > 0 && _station.SelecttedParkingsStrings?.Count > 0)
                {
                    var keyPoind = KeyPoint;
                    var pos = keyPoind + new Vector(Size.Width / 2 + 6, 5);
                    parkPaint.TextSize = DrawingAsset.ConvertWithScale(10);
                    canvas.DrawText("P+V", DrawingAsset.ConvertPoint(pos), parkPaint);
                }

                //绘制台车的日志信息

                if (simInfos?.Count > 0)
                {
                    // Two stacked panels to the right of the station. The first holds the simInfos
                    // configuration lines under a header listing the AGVs on the station; the
                    // second holds the simDataInfos runtime lines. Each box is drawn three times:
                    // a wide translucent frame, the body, and a 4-unit strip along the top.
                    var pos = new Point(Bound.Right + 10, Bound.GetCenter().Y);
                    var pos2 = pos + new Vector(4, 14);

                    // The height is 36 units for one line plus 14 per extra line, so 3 lines give
                    // 64. The width is GetMaxWidth × 5.5, so a line of six CJK characters (width
                    // 12) gives 66 units.
                    var height = simInfos.Count == 0 ? 1 : 36 + (simInfos.Count - 1) * 14;
                    DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pos).ToPoint(), DrawingAsset.ConvertWithScale(GetMaxWidth(simInfos) * 5.5), DrawingAsset.ConvertWithScale(height),
                        infoColor2, DrawingAsset.ConvertWithScale(7), infoStroke2, DrawingAsset.ConvertWithScale(4));
                    DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pos).ToPoint(), DrawingAsset.ConvertWithScale(GetMaxWidth(simInfos) * 5.5), DrawingAsset.ConvertWithScale(height),
                        infoColor, DrawingAsset.ConvertWithScale(0.5), infoStroke, DrawingAsset.ConvertWithScale(4));
                    DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pos + new Vector(3, 3)).ToPoint(), DrawingAsset.ConvertWithScale(GetMaxWidth(simInfos) * 5.5 - 6), DrawingAsset.ConvertWithScale(4),
                        infoColor3, DrawingAsset.ConvertWithScale(0.5), infoColor2, DrawingAsset.ConvertWithScale(2));

                    textPaint3.Color = infoAgvOnsTextColor;
                    textPaint3.TextSize = DrawingAsset.ConvertWithScale(12);
                    // fontInfo is filled on this instance's first panel draw. While it is null,
                    // the shared static textPaint3 and textPaint4 get their typeface, alignment
                    // and filtering set, so each new station configures them once more.
                    if(fontInfo == null)
                    {
                        fontInfo = TextView.GetFontInfo("Microsoft YaHei");
                        textPaint3.Typeface = fontInfo.GetTypeface(SKFontStyleWeight.Black);
                        textPaint3.TextAlign = SKTextAlign.Left;
                        textPaint3.FilterQuality = SKFilterQuality.Low;
                        textPaint4.Typeface = fontInfo.GetTypeface(SKFontStyleWeight.Normal);
                        textPaint4.TextAlign = SKTextAlign.Left;
                        textPaint4.IsAntialias = false;
                        textPaint4.FilterQuality = SKFilterQuality.Low;
                    }
                    canvas.DrawText(string.Format("当前Agv:  {0}", string.Join(",", _station.AgvOns.SelectToList(x => x.Name))), DrawingAsset.ConvertPoint(pos2 + new Vector(0, 0)), textPaint3);
                    textPaint4.Color = infoTextColor;
                    textPaint4.TextSize = DrawingAsset.ConvertWithScale(10);
                    for (int i = 0; i < simInfos.Count; i++)
                    {
                        // Line i sits (i + 1) × 13.5 + 5 units below pos2, leaving the first row
                        // to the header.
                        canvas.DrawText(simInfos[i], DrawingAsset.ConvertPoint(pos2 + new Vector(0, (i + 1) * 13.5 + 5)), textPaint4);
                    }


                    // The data panel starts 6 units below the configuration panel, and its header
                    // and lines are offset by the first panel's height.
                    var pos3 = pos + new Vector(0, height + 6);
                    var height2 = simDataInfos.Count == 0 ? 1 : 36 + (simDataInfos.Count - 1) * 14;

                    DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pos3).ToPoint(), DrawingAsset.ConvertWithScale(GetMaxWidth(simDataInfos) * 5.5), DrawingAsset.ConvertWithScale(height2),
                        infoColor2, DrawingAsset.ConvertWithScale(7), infoStroke2, DrawingAsset.ConvertWithScale(4));
                    DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pos3).ToPoint(), DrawingAsset.ConvertWithScale(GetMaxWidth(simDataInfos) * 5.5), DrawingAsset.ConvertWithScale(height2),
                        infoDataColor, DrawingAsset.ConvertWithScale(0.5), infoStroke, DrawingAsset.ConvertWithScale(4));
                    DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pos3 + new Vector(3, 3)).ToPoint(), DrawingAsset.ConvertWithScale(GetMaxWidth(simDataInfos) * 5.5 - 6), DrawingAsset.ConvertWithScale(4),
                        infoDataColor2, DrawingAsset.ConvertWithScale(0.5), infoColor2, DrawingAsset.ConvertWithScale(2));

                    textPaint3.Color = infoAgvOnsTextColor;
                    textPaint3.TextSize = DrawingAsset.ConvertWithScale(12);
                    canvas.DrawText("运行数据:", DrawingAsset.ConvertPoint(pos2 + new Vector(0, 6 + height)), textPaint3);

                    textPaint4.Color = infoTextColor;
                    textPaint4.TextSize = DrawingAsset.ConvertWithScale(10);
                    for (int i = 0; i < simDataInfos.Count; i++)
                    {
                        canvas.DrawText(simDataInfos[i], DrawingAsset.ConvertPoint(pos2 + new Vector(0, (i + 1) * 13.5 + 10 + height)), textPaint4);
                    }
                }

				#region wareHouse
				{
                    // At normal zoom the elevator shows a stroked outer frame, an inner fill inset
                    // by 5%, a vertical line through the center, and two arrows: one pointing up
                    // to the right of that line and one pointing down to the left of it.
                    if (_station.IsWareHouseElevator)
					{
						var Center = KeyPoint;
						double width = _station.WareHouseElevatorWidth == 0 ? Size.Width * 1.8 : _station.WareHouseElevatorWidth.ToPixelSize();
						double height = _station.WareHouseElevatorHeight == 0 ? Size.Height * 1.8 : _station.WareHouseElevatorHeight.ToPixelSize();
						var pos = Center + new Vector(- width ,- height);
                        var sPos = DrawingAsset.ConvertPoint(pos);
						var size = new Size((float)(width * 2), (float)(height * 2));
						var sSize = DrawingAsset.ConvertSize(size);
                        WareHouseElevatorPaint.StrokeWidth = DrawingAsset.ConvertWithScale(12);
                        canvas.DrawRoundRect(new SKRoundRect(SKRect.Create(sPos.X, sPos.Y, sSize.Width, sSize.Height), (float)(sSize.Width * 0.1)), WareHouseElevatorPaint);

						var pos2 = pos + new Vector(width * 0.05, height * 0.05);
						var size2 = new Size((float)(width * 1.9), (float)(height * 1.9));
						var sPos2 = DrawingAsset.ConvertPoint(pos2);
						var sSize2 = DrawingAsset.ConvertSize(size2);
						canvas.DrawRoundRect(new SKRoundRect(SKRect.Create(sPos2.X, sPos2.Y, sSize2.Width, sSize2.Height), (float)(sSize2.Width * 0.06)), WareHouseElevatorPaint2);

                        WareHouseElevatorPaint4.StrokeWidth = DrawingAsset.ConvertWithScale(5);
                        canvas.DrawLine(DrawingAsset.ConvertPoint(Center + new Vector(0, height)), DrawingAsset.ConvertPoint(Center + new Vector(0, -height)), WareHouseElevatorPaint4);

						var w = width * 1;
						var h = height * 1;
						pos = Center + new Vector(w * 0.25, -h * 0.5);
						pos2 = Center + new Vector(-w * 0.25, h * 0.5);
                        SKPath path = new SKPath();
						var p1 = pos + new Vector(w * 0.25, h * 0.1);
						var p2 = pos + new Vector(w * 0.03, h * 0.4);
						var p3 = pos + new Vector(w * 0.2, h * 0.4);
						var p4 = pos + new Vector(w * 0.2, h * 0.9);
						var p5 = pos + new Vector(w * 0.3, h * 0.9);
						var p6 = pos + new Vector(w * 0.3, h * 0.4);
						var p7 = pos + new Vector(w * 0.47, h * 0.4);
						path.MoveTo(DrawingAsset.ConvertPoint(p1));
                        path.LineTo(DrawingAsset.ConvertPoint(p2));
                        path.LineTo(DrawingAsset.ConvertPoint(p3));
                        path.LineTo(DrawingAsset.ConvertPoint(p4));
                        path.LineTo(DrawingAsset.ConvertPoint(p5));
                        path.LineTo(DrawingAsset.ConvertPoint(p6));
                        path.LineTo(DrawingAsset.ConvertPoint(p7));
                        canvas.DrawPath(path, WareHouseElevatorPaint3);
                        path.Dispose();

                        SKPath path2 = new SKPath();
                        p1 = pos2 - new Vector(w * 0.25, h * 0.1);
						p2 = pos2 - new Vector(w * 0.03, h * 0.4);
						p3 = pos2 - new Vector(w * 0.2, h * 0.4);
						p4 = pos2 - new Vector(w * 0.2, h * 0.9);
						p5 = pos2 - new Vector(w * 0.3, h * 0.9);
						p6 = pos2 - new Vector(w * 0.3, h * 0.4);
						p7 = pos2 - new Vector(w * 0.47, h * 0.4);
						path2.MoveTo(DrawingAsset.ConvertPoint(p1));
						path2.LineTo(DrawingAsset.ConvertPoint(p2));
						path2.LineTo(DrawingAsset.ConvertPoint(p3));
						path2.LineTo(DrawingAsset.ConvertPoint(p4));
						path2.LineTo(DrawingAsset.ConvertPoint(p5));
                        path2.LineTo(DrawingAsset.ConvertPoint(p6));
                        path2.LineTo(DrawingAsset.ConvertPoint(p7));
                        canvas.DrawPath(path2, WareHouseElevatorPaint3);
						path2.Dispose();
					}
				}
				#endregion

				// Outside replay, a target ring appears while route items target the station's
				// resource point; in replay, Replay_AsTarget decides instead. The ring radius is
				// 5/6 of the screen width, drawn as a wide translucent stroke (width/2.5) under a
				// narrower opaque one (width/4); for width 30 that gives radius 25 and strokes 12
				// and 7.5.
				if (!Global.Instance.Replay)
                {
                    if (_station?.ResPoint?.AsTargetRouteItems?.Count > 0)
                    {
                        AsTargetStrokePaint.StrokeWidth = SSize.Width / 4;
                        asTargetStrokePaint2.StrokeWidth = SSize.Width / 2.5f;
                        // Switches to the second color pair when any targeting route's AGV has a
                        // task whose TaskInfo text equals "推挤任务". Because the paints are static,
                        // this choice is set anew on every such draw.
                        if(_station?.ResPoint?.AsTargetRouteItems?.Where(x => x.Parent?.Agv?.Tasks?.Where(y=>y.TaskInfo?.ToString() =="推挤任务")?.Any() == true)?.Any() == true)
                        {
                            AsTargetStrokePaint.Color = AsTargetStrokePaintColor2;
                            asTargetStrokePaint2.Color = asTargetStrokePaint2Color2;
                        }
                        else
						{
							AsTargetStrokePaint.Color = AsTargetStrokePaintColor1;
							asTargetStrokePaint2.Color = asTargetStrokePaint2Color1;
						}
						canvas.DrawCircle(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2, SSize.Width / 2 + SSize.Width / 3, asTargetStrokePaint2);
                        canvas.DrawCircle(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2, SSize.Width / 2 + SSize.Width / 3, AsTargetStrokePaint);
                    }
                }
                else
                {
                    if (_station.Replay_AsTarget)
                    {
                        AsTargetStrokePaint.StrokeWidth = SSize.Width / 4;
                        asTargetStrokePaint2.StrokeWidth = SSize.Width / 2.5f;
                        canvas.DrawCircle(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2, SSize.Width / 2 + SSize.Width / 3, asTargetStrokePaint2);
                        canvas.DrawCircle(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2, SSize.Width / 2 + SSize.Width / 3, AsTargetStrokePaint);
                    }
                }
            }

            #region staEnable
            // Drawn here at zoom 0.2 and above; the far-zoom branch has already drawn the cross
            // and returned.
            if (!(SCanvas.DrawInLowLevelCanvas == true && from != DrawingFromEnum.Middle) || (NeedDrawGPropertyShowInMaps == true))
			{
                if (!_station.StaEnable)
                {
                    var p1 = new Point(Bound.Left, Bound.Top);
                    var p2 = new Point(Bound.Right, Bound.Bottom);
                    var p3 = new Point(Bound.Right, Bound.Top);
                    var p4 = new Point(Bound.Left, Bound.Bottom);
                    canvas.DrawLine(DrawingAsset.ConvertPoint(p1), DrawingAsset.ConvertPoint(p2), StaDisablePaint);
                    canvas.DrawLine(DrawingAsset.ConvertPoint(p3), DrawingAsset.ConvertPoint(p4), StaDisablePaint);
                }
            }
			#endregion

			#region 任务2类型
			// The Task2 disc is centered on the box with a radius of 1.5 times the screen width.
			if (Task2Type != Task2TypeEnum.None)
			{
				if (Task2Type == Task2TypeEnum.Delivery)
				{
					canvas.DrawCircle(new SKPoint(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2), SSize.Width * 1.5f, task2DeliveryStrokePaint);
				}
				else if(Task2Type == Task2TypeEnum.Storage)
				{
					canvas.DrawCircle(new SKPoint(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2), SSize.Width * 1.5f, task2StorageStrokePaint);
				}
			}
			#endregion

			// base.Draw runs after all station drawing; the early returns above skip it.
			base.Draw(canvas, from);
        }

        /// <summary>
        /// Draws the label after Draw, reusing the textBlob, textSize and prevSize it left. For the
        /// shape styles the baseline sits half the text size, less one scaled unit, below the box
        /// center; "圆形" uses the center itself.
        /// </summary>
        public override void DrawEnd(SKCanvas canvas, DrawingFromEnum from)
        {
            #region 绘制文字
            if (!(SCanvas.DrawInLowLevelCanvas == true && from != DrawingFromEnum.Middle) || (NeedDrawGPropertyShowInMaps == true))
            {
                if (StationViewStyle == "")
                {
                    SKPoint pos = new(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2 + textSize / 2 - DrawingAsset.ConvertWithScale(1));
                    // Labels of 4 screen units or smaller are skipped.
                    if (textSize > 4)
                    {
                        textPaint.TextSize = textSize;
                        ChangeAlpha(textPaint);
                        if (Global.Instance.ShowStationMarkText)
                        {
                            namePaint.TextSize = (float)prevSize;
                            if (textBlob != null)
                                canvas.DrawText(textBlob, pos.X, pos.Y, namePaint);
                        }
                    }
                }
                else if (StationViewStyle == "一般")
                {
                    SKPoint pos = new(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2 + textSize / 2 - DrawingAsset.ConvertWithScale(1));
                    if (textSize > 4)
                    {
                        textPaint.TextSize = textSize;
                        ChangeAlpha(textPaint);
                        if (Global.Instance.ShowStationMarkText)
                        {
                            namePaint.TextSize = (float)prevSize;
                            canvas.DrawText(textBlob, pos.X, pos.Y, namePaint);
                        }
                    }
                }
                else if (StationViewStyle == "圆形")
                {
                    var center = DrawingAsset.ConvertPoint(KeyPoint);
                    if (textSize > 4)
                    {
                        textPaint.TextSize = textSize;
                        ChangeAlpha(textPaint);
                        if (Global.Instance.ShowStationMarkText)
                        {
                            namePaint.TextSize = (float)prevSize;
                            canvas.DrawText(textBlob, center.X, center.Y, namePaint);
                        }
                    }
                }
                else if (StationViewStyle == "不显示")
                {
                    SKPoint pos = new(SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2 + textSize / 2 - DrawingAsset.ConvertWithScale(1));
                    if (textSize > 4)
                    {
                        textPaint.TextSize = textSize;
                        ChangeAlpha(textPaint);
                        if (Global.Instance.ShowStationMarkText)
                        {
                            namePaint.TextSize = (float)prevSize;
                            canvas.DrawText(textBlob, pos.X, pos.Y, namePaint);
                        }
                    }
                }
                else if (StationViewStyle == "二维码")
                {
                    var pos = Position;
                    var mWidth = Size.Width;
                    var mHeight = Size.Height;
                    double dens = 4.5;
                    var center = pos + new Vector(mWidth / 2, mHeight / 2);
                    var mWidth2 = mWidth * 0.3;
                    // textSize is recomputed here from the finder square as floor(0.3 × width ×
                    // 0.7), scaled (6 for a 30-unit box), but only for the > 4 test; the blob
                    // keeps the size Draw gave it. The label sits size/4.5 right of and below the
                    // center, in the free quadrant.
                    textSize = DrawingAsset.ConvertWithScale(Math.Floor(mWidth2 * 0.7));
                    var p1 = center + new Vector(mWidth / dens, mHeight / dens + (Math.Floor(mWidth2 * 0.7) / 2 - 1));
                    if (textSize > 4)
                    {
                        textPaint.TextSize = textSize;
                        ChangeAlpha(textPaint);
                        if (Global.Instance.ShowStationMarkText)
                        {
                            namePaint.TextSize = (float)prevSize;
                            var pp = DrawingAsset.ConvertPoint(p1);
                            canvas.DrawText(textBlob, pp.X, pp.Y, namePaint);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Estimates display width in half-width units: characters of category OtherLetter, such as
        /// CJK ideographs, count 2 and all others count 1, so "AB工序" gives 6. The string that is
        /// widest by that measure is chosen, and its width is returned.
        /// </summary>
        public int GetMaxWidth(IList<string> data)
        {
            var temp1 = data.MaxBy(str =>
            {
                var zh_num = str.Where(x => char.GetUnicodeCategory(x) == System.Globalization.UnicodeCategory.OtherLetter).Count();
                var en_num = (str.Length - zh_num);
                var s = zh_num * 2 + en_num;
                return s;
            });
            if (temp1 != null)
            {
                var zh_num = temp1.Where(x => char.GetUnicodeCategory(x) == System.Globalization.UnicodeCategory.OtherLetter).Count();
                var en_num = (temp1.Length - zh_num);
                var s = zh_num * 2 + en_num;
                return s;
            }
            else
            {
                return data.MaxBy(x => x.Length).Length;
            }
        }

        /// <summary>
        /// Draws only the base visuals, bypassing the station rendering in Draw.
        /// </summary>
        public void BaseDraw(SKCanvas canvas, DrawingFromEnum from)
        {
            base.Draw(canvas, from);
        }

        /// <summary>
        /// Mirrors the station's selection onto every attached path through SelecttedFlag1 and
        /// invalidates each path so it redraws.
        /// </summary>
        public override void SelecttedChanged()
        {
            var _station = Model as Station;
            _station.PathInfos.Foreach(info =>
            {
                info.Path.SelecttedFlag1 = IsSelectted;
                info.Path.SafeInvalidate();
            });
            base.SelecttedChanged();
        }
        /// <summary>
        /// Skipped entirely while a project loads. Otherwise it marks the resource point area
        /// dirty, rebuilds Bound as the bounding rectangle of the rotated box, repositions handles
        /// and attach points, may schedule Analysis, refreshes cargo lock areas and simulation
        /// text, and ends with base.CalcBound.
        /// </summary>
        public override void CalcBound()
        {
            if (Global.Instance.LoadingProject) return;
            DirtyRectsAdd(BradeZo.Model.Interface.IStation.CalcDrawResPoint(Model as BradeZo.Model.Interface.IStation));

            var rect = new Rect(Position, Size);
            Bound = DrawingAsset.GetRectRotateBound(rect, Radian);
            // The size handle sits SelecttedSpace beyond the bottom-right corner on both axes.
            // P1–P4 follow the corners of the rotated Bound, not those of the unrotated box.
            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Position + new Vector(Size.Width / 2, Size.Height / 2);
                Handlers[HandlerTypeEnum.Size].Position = Bound.BottomRight + new Vector(Global.SelecttedSpace, Global.SelecttedSpace);
                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
                AttachPoints[AttachPointTypeEnum.Normal, "P1"].Position = Bound.TopLeft;
                AttachPoints[AttachPointTypeEnum.Normal, "P2"].Position = Bound.TopRight;
                AttachPoints[AttachPointTypeEnum.Normal, "P3"].Position = Bound.BottomLeft;
                AttachPoints[AttachPointTypeEnum.Normal, "P4"].Position = Bound.BottomRight;
            }
            if (Global.Instance.IgnoreAnalysis == false)
            {
                // Only calls that follow a manual move or a creation schedule Analysis, since
                // programmatic moves leave both flags false. Both flags are cleared first, so
                // later CalcBound calls do not queue Analysis again until they are set anew.
                if (ManualMove || Created)
                {
                    Created = false;
                    ManualMove = false;
                    delayTask.Action(() =>
                    {
                        Analysis();
                    });
                }
            }

            var _station = Model as Station;
            // With cargo areas, the dirty area is the locked-area bound when CalcLockAreas
            // produced a non-empty one; otherwise it is the geometry from CargoAreasLockAreaBound.
            if (_station!=null && _station.CargoAreas.Count > 0)
            {
                _station?.CalcLockAreas();
                if (_station.AreaLocksBound.Width != 0 || _station.AreaLocksBound.Height != 0)
                    DirtyRectsAdd(AreaList.GetRectFromAreas(_station.AreaLocksBound, Global.Instance.CollisionAreaSize));
                else
                    DirtyRectsAdd(CargoAreasLockAreaBound(_station, KeyPoint, GeometryHelper.AngleToRadian(_station.CargoPalletAngle)));
            }

            // Simulation text is rebuilt only in virtual simulator mode. Both lists are cleared
            // first and stay empty unless ShowSimData is on and the station has at least one
            // simulation setting.
            if (_station != null && Global.Instance.SimulatorEnable && Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
            {
                simInfos.Clear();
                simDataInfos.Clear();
                if (Global.Instance.ShowSimData)
                {
                    if (!string.IsNullOrEmpty(_station.Sim_CallAgvProperty) ||
                            !string.IsNullOrEmpty(_station.Sim_CallAgvs) ||
                            !string.IsNullOrEmpty(_station.Sim_WorkIndex) ||
                            !string.IsNullOrEmpty(_station.Sim_NextWorkIndex) ||
                            !string.IsNullOrEmpty(_station.Sim_ProduceCargos) ||
                            _station.Sim_ConsumeCargosInterval != -1)
                    {
                        if (!string.IsNullOrEmpty(_station.Sim_WorkIndex)) simInfos.Add(string.Format("{1}:  {0}", _station.Sim_WorkIndex, CoreHelper.Map("M工序号")));
                        if (!string.IsNullOrEmpty(_station.Sim_NextWorkIndex)) simInfos.Add(string.Format("{1}:  {0}", _station.Sim_NextWorkIndex, CoreHelper.Map("M下一工序号")));
                        if (!string.IsNullOrEmpty(_station.Sim_CallAgvProperty)) simInfos.Add(string.Format("{1}:  {0}", _station.Sim_CallAgvProperty, CoreHelper.Map("M召唤Agv类型")));
                        if (!string.IsNullOrEmpty(_station.Sim_CallAgvs)) simInfos.Add(string.Format("{1}:  {0}", _station.Sim_CallAgvs, CoreHelper.Map("M召唤Agv名称")));
                        // Numeric settings use -1 as unset. The call interval and the working time
                        // also skip 0, while the consume interval and the priority still show 0.
                        if (_station.Sim_CallInterval != -1 && _station.Sim_CallInterval != 0) simInfos.Add(string.Format("{1}:  {0}s", _station.Sim_CallInterval,CoreHelper.Map("M召唤时间间隔")));
                        if (_station.Sim_WorkingTime != -1&& _station.Sim_WorkingTime != 0) simInfos.Add(string.Format("{1}:  {0}s", _station.Sim_WorkingTime, CoreHelper.Map("M工作时间")));
                        if (!string.IsNullOrEmpty(_station.Sim_ProduceCargos)) simInfos.Add(string.Format("{1}:  {0}", _station.Sim_ProduceCargos, CoreHelper.Map("M生产货物")));
                        if (_station.Sim_ConsumeCargosInterval != -1) simInfos.Add(string.Format("{1}:  {0}s", _station.Sim_ConsumeCargosInterval, CoreHelper.Map("M消耗货物间隔")));
                        if (_station.Sim_WorkPriority != -1) simInfos.Add(string.Format("{1}:  {0}", _station.Sim_WorkPriority,CoreHelper.Map("M工作优先级")));
                        // Boolean settings are listed only when true, so their text reads the
                        // mapped "是".
                        if (_station.GetAllCargos) simInfos.Add(string.Format("{1}:  {0}", _station.GetAllCargos ? CoreHelper.Map("是") : CoreHelper.Map("否"), CoreHelper.Map("M是否取下所有货物"))) ;
                        if (_station.SendAllCargos) simInfos.Add(string.Format("{1}:  {0}", _station.SendAllCargos ? CoreHelper.Map("是") : CoreHelper.Map("否"), CoreHelper.Map("M是否提供所有货物")));
                        if (_station.SupportContinousCall) simInfos.Add(string.Format("{1}:  {0}", _station.SupportContinousCall ? CoreHelper.Map("是") : CoreHelper.Map("否"), CoreHelper.Map("M支持连续召唤")));

                        if (simInfos?.Count > 0)
                        {
                            var pos = new Point(Bound.Right + 10, Bound.GetCenter().Y);
                            var pos2 = pos + new Vector(4, 8);

                            var height = simInfos.Count == 0 ? 1 : 36 + (simInfos.Count - 1) * 14;
                            // The dirty rectangle is as wide as the longest line's length times
                            // 10.
                            DirtyRectsAdd(new Rect(pos.X, pos.Y, simInfos.MaxBy(x => x.Length).Length * 10, height));

                            // The runtime counters are listed whenever any configuration line
                            // exists. Produce and consume details are joined as KeyValuePair
                            // strings such as "[A, 2]".
                            simDataInfos.Add(string.Format("{1}:  {0}", _station.Sim_Data_AgvSuccessReachCnt, CoreHelper.Map("MAgv到达次数"))) ;
                            simDataInfos.Add(string.Format("{1}:  {0}", _station.Sim_Data_ProduceCnt, CoreHelper.Map("M生产货物次数"))) ;
                            simDataInfos.Add(string.Format("{1}:  {0}", _station.Sim_Data_ConsumeCnt, CoreHelper.Map("M消耗货物次数")));
                            if (_station.Sim_Data_ProduceInfo?.Count > 0) simDataInfos.Add(string.Format("{1}:  {0}", string.Join(",", _station.Sim_Data_ProduceInfo.Select(x => new KeyValuePair<string, double>(x.Item1, x.Item2).ToString())), CoreHelper.Map("M生产货物信息")));
                            if (_station.Sim_Data_ConsumeInfo?.Count > 0) simDataInfos.Add(string.Format("{1}:  {0}", string.Join(",", _station.Sim_Data_ConsumeInfo.Select(x => new KeyValuePair<string, double>(x.Item1, x.Item2).ToString())), CoreHelper.Map("M消耗货物信息")));

                            var pos3 = pos + new Vector(0, height + 8);
                            var height2 = simInfos.Count == 0 ? 1 : 36 + (simDataInfos.Count - 1) * 14;
                            DirtyRectsAdd(new Rect(pos3.X, pos3.Y, simDataInfos.MaxBy(x => x.Length).Length * 10, height2));
                        }
                    }
                }
            }

            // Control-area membership is recomputed before base.CalcBound runs.
            ControlAreaView.ItemDetectControlAreas(Model);
            base.CalcBound();
        }

        /// <summary>
        /// Relinks paths unless skipRelation is true, in which case the method does nothing.
        /// </summary>
        public override void Analysis(bool skipRelation = false)
        {
            if (skipRelation == false)
                DetectAttachPathPoint();
        }

        /// <summary>
        /// Returns the union of the rotated bounding boxes of the owner's cargo areas. Areas
        /// without UseRealSize are scaled by the owner's width in pixels over scaleWidth: an owner
        /// 900 pixels wide gives scale 5, so a 20×30 area becomes 100×150. Real-size areas use
        /// RealSize converted to pixels.
        /// </summary>
        public static Rect CargoAreasLockAreaBound(ICargoAreaOwner owner, Point position, double _radian, double scaleWidth = 180)
        {
            var r = owner.Width.ToPixelSize();
            var rects = new List<Rect>();
            var view = (owner as IItem).View;
            if (owner.CargoAreas.Count > 0)
            {
                int index = 0;
                // Called before the loop, which reads each area's Position.
                SDrawing.GetCargoAreaPosition(owner, owner.CargoAreas, position, view.Size, _radian);
                foreach (var area in owner.CargoAreas)
                {
                    double scale = r / scaleWidth;
                    double wp = 0;
                    double hp = 0;
                    if (!area.Info.UseRealSize)
                    {
                        scale = r / scaleWidth;
                        wp = area.Info.Size.Width * scale;
                        hp = area.Info.Size.Length * scale;
                    }
                    else
                    {
                        scale = owner.Width / area.Info.RealSize.Width;
                        wp = area.Info.RealSize.Width.ToPixelSize();
                        hp = area.Info.RealSize.Length.ToPixelSize();
                    }

                    var size = new Size(wp, hp);
                    //获取正方形最左下角的坐标
                    var v1 = area.Position + new Vector(-size.Width / 2, -size.Height / 2);
                    var rect = new Rect(position, size);
                    var center = GeometryHelper.GetCenter(rect);

                    // Each corner lies on a circle of half the diagonal around the area position,
                    // at the corner's direction plus the area rotation (Radian + ChangeRadian +
                    // π/2) plus another π/2. For a 100×150 area the radius is about 90.1.
                    var radian2 = area.Radian + area.ChangeRadian + Math.PI / 2;
                    var radius = Math.Sqrt(wp * wp + hp * hp) / 2;
                    var _360_rad = GeometryHelper.Radian(new Point(0, 0), new Point(wp / 2, -hp / 2), 0) + radian2 + Math.PI / 2;
                    var _90_rad = GeometryHelper.Radian(new Point(0, 0), new Point(wp / 2, hp / 2), 0) + radian2 + Math.PI / 2;
                    var _270_rad = GeometryHelper.Radian(new Point(0, 0), new Point(-wp / 2, -hp / 2), 0) + radian2 + Math.PI / 2;
                    var _180_rad = GeometryHelper.Radian(new Point(0, 0), new Point(-wp / 2, hp / 2), 0) + radian2 + Math.PI / 2;

                    // radius2 is zero, so offsetVector is zero and rectPoisiton equals
                    // area.Position.
                    var radius2 = Math.Sqrt(0);
                    var radian3 = GeometryHelper.Radian(new Point(0, 0), new Point(0, 0), 0) + (radian2 + 0) - Math.PI / 2;
                    var offsetVector = new Vector(radius2 * Math.Cos(radian3), radius2 * Math.Sin(radian3));
                    var rectPoisiton = area.Position + offsetVector;

                    var p1 = GeometryHelper.PointOnCircle(rectPoisiton, radius, _270_rad);
                    var p2 = GeometryHelper.PointOnCircle(rectPoisiton, radius, _360_rad);
                    var p3 = GeometryHelper.PointOnCircle(rectPoisiton, radius, _90_rad);
                    var p4 = GeometryHelper.PointOnCircle(rectPoisiton, radius, _180_rad);

                    // The first corner is repeated to close the polygon before it goes to
                    // CalcBoundEx, which also receives 5.
                    var rect2 = GeometryHelper.CalcBoundEx(new Point[] { p1, p2, p3, p4, p1 }, 5);

                    rects.Add(rect2);
                    index++;
                }
            }
            return GeometryHelper.CombineRect(rects);
        }

        /// <summary>
        /// Removes this view from the StationInfos of every attached path before base.Delete, so
        /// those paths drop their reference to it.
        /// </summary>
        public override void Delete(bool force = false)
        {
            Station _station = Model as Station;
            _station.PathInfos.Foreach(info =>
            {
                var item = info.Path.StationInfos.Where(x => x.Station == this).ToList();
                info.Path.StationInfos.RemoveRange(item);
            });
            base.Delete(force);
        }

        /// <summary>
        /// 探测Path与Station是否可以关联（点位的坐标一样）
        /// </summary>
        public void DetectAttachPathPoint()
        {
            // Skipped when DetectSwitch is off, map analysis is stopped, or several items are
            // moving together; a Model without a Network also ends it.
            if (DetectSwitch == false || Global.Instance.StopMapAnalysis == true || Global.Instance.MultiMove == true) return;
            if (Model == null) return;
            INetwork net = Model.Network;
            if (net == null) return;
            centerPrev = Center;
            Global.Instance.AnalysisText.SetText("分析节点中...");
            Station _station = Model as Station;
            bool ingoreMatch = false;

            // Duplicate checks are skipped when this station belongs to the network currently open
            // in the object editor.
            if (Global.Instance.AgvMapEditorObjectNetWork != null)
            {
                if (_station.Network == Global.Instance.AgvMapEditorObjectNetWork) ingoreMatch = true;
            }
            if (ingoreMatch == false)
            {
                foreach (Station item in Global.Instance.Stations)
                {
                    // Type rule: two untyped items match, but if either has a type, both types
                    // must be equal. The path matching below uses the same rule.
                    if (_station.StationType != null || item.StationType!=null)
                    {
                        if (_station.StationType != item.StationType)
                        {
                            continue;
                        }
                    }
                    if (item == _station)
                    {
                        continue;
                    }
                    if (_station.Network != item.Network)
                    {
                        continue;
                    }
                    // Only the other station is flagged here; this station can get its own flag
                    // when that station runs its analysis.
                    if (_station.MarkPointValueMirror == item.MarkPointValueMirror)
                        (item.View as StationView).IsMarkDuplicate = true;
                    if (GeometryHelper.PointEquals(_station.View.KeyPoint, item.View.KeyPoint))
                        (item.View as StationView).IsPointDuplicate = true;
                }
            }

            // Old links are dropped on both sides before re-matching: this station is removed from
            // each attached path's StationInfos, and then those paths leave PathInfos. Paths with
            // DontCalcStationInfo keep their links.
            _station.PathInfos.Foreach(info =>
            {
                if (info.Path.DontCalcStationInfo)
                {
                    return false;
                }

                var item = info.Path.StationInfos.Where(x => x?.Station == this).ToList();
                info.Path.StationInfos.RemoveRange(item);
                return false;
            });

            List<IOnPathInfo> news = new List<IOnPathInfo>();
            foreach (var item in _station.PathInfos)
            {
                if (item.Path.DontCalcStationInfo)
                {

                }
                else 
                    news.Add(item);
            }
            _station.PathInfos.RemoveRange(news);

            var areas = InArea;
            List<IPath> paths = new List<IPath>();
            // Candidate paths are the map children of the areas this station lies in, read under
            // lockInArea, deduplicated and limited to the station's network.
            lock (lockInArea)
            {
                paths = Global.Instance.AreaList.GetMapChildrenMany(areas).Distinct().Where(x => DrawingAsset.GetValidNetwork(x, Model.Network)).OfType<IPath>().ToList();
            }
            foreach (var item in paths)
            {
                #region 判断距离是否移动过近
                var path = item;

                IPathModel pathModel = path.Model as IPathModel;
                if (path.DontCalcStationInfo)
                {
                    continue;
                }

                // While a network is open in the object editor, paths outside it are ignored
                // unless the path itself is the edited object.
                if (Global.Instance.AgvMapEditorObjectNetWork != null)
                {
                    if (path.Model.Network != Global.Instance.AgvMapEditorObjectNetWork)
                    {
                        if (path.Model != Global.Instance.AgvMapEditorObject)
                            continue;
                    }
                }
                // A disabled station links to no path, so after the clearing above it stays
                // detached.
                if (!_station.StaEnable)
                    continue;

                if (_station.StationType != null || pathModel.StationType != null)
                {
                    if (_station.StationType != pathModel.StationType)
                    {
                        continue;
                    }
                }

                // A path links when its bounds touch the station and its start or end point lies
                // within PointEqualDelta of Center. The start is tested first, so a path with both
                // ends here links only as StartPoint. Existing entries are checked, so repeated
                // analysis adds no duplicates on either side.
                if (path.Bound.IntersectsWith(Bound))
                {
                    if (GeometryHelper.PointEquals(path.GetStartPoint(), Center, Global.Instance.PointEqualDelta))
                    {
                        var isExist = _station.PathInfos.Where(x => x.Path == path && x.RelationType == RelationTypeEnum.StartPoint).FirstOrDefault();
                        if (isExist == null)
                            _station.PathInfos.Add(new OnPathInfo(path, RelationTypeEnum.StartPoint));

                        var isExist2 = path.StationInfos.Where(x => x.Station == this && x.RelationType == RelationTypeEnum.StartPoint).FirstOrDefault();
                        if (isExist2 == null)
                            path.StationInfos.Add(new WithStationInfo(this, RelationTypeEnum.StartPoint));
                        // StartStation and EndStation are reset to null on each newly matched
                        // path.
                        path.StartStation = null;
                        path.EndStation = null;
                    }
                    else if (GeometryHelper.PointEquals(path.GetEndPoint(), Center, Global.Instance.PointEqualDelta))
                    {
                        var isExist = _station.PathInfos.Where(x => x.Path == path && x.RelationType == RelationTypeEnum.EndPoint).FirstOrDefault();

                        if (isExist == null)
                            _station.PathInfos.Add(new OnPathInfo(path, RelationTypeEnum.EndPoint));

                        var isExist2 = path.StationInfos.Where(x => x.Station == this && x.RelationType == RelationTypeEnum.EndPoint).FirstOrDefault();
                        if (isExist2 == null)
                            path.StationInfos.Add(new WithStationInfo(this, RelationTypeEnum.EndPoint));
                        path.StartStation = null;
                        path.EndStation = null;
                    }
                }
                #endregion
            }

            // Once the links are rebuilt, pocket-line analysis is requested from the canvas.
            Global.Canvas.DelayAnalysisPocketLines();
        }
        /// <summary>
        /// The pointer p is converted with TransPointToView first. Dragging the center handle moves
        /// the station with manualMove true, which makes CalcBound schedule Analysis.
        /// </summary>
        public override void DragHandler(Handler handler, Point p)
        {
            var realp = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.Center)
            {
                Move(realp, true);
            }
            else if (handler.Type == HandlerTypeEnum.Size)
            {
                // RecordSize holds the size from the start of the resize while its width is
                // non-zero, and Shift keeps that ratio: 30×20 with the pointer 40 below the top
                // gives 60×40. A negative offset becomes 10.
                if (RecordSize.Width == 0)
                    RecordSize = Size;
                var x = realp.X - Position.X;
                var y = realp.Y - Position.Y;
                if (x < 0) x = 10;
                if (y < 0) y = 10;
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    var ratio = RecordSize.Width / RecordSize.Height;
                    x = ratio * y;
                }
                Resize(new(x, y));
            }

            base.DragHandler(handler, p);
        }
        /// <summary>
        /// Locked stations ignore group moves; others shift Position by the vector before the base
        /// handles the rest.
        /// </summary>
        public override void MultiMove(Point center, Vector vector)
        {
            if (GetIsLock()) return;
            Position += vector;
            base.MultiMove(center, vector);
        }
        /// <summary>
        /// Scales the top-left corner's offset from the group center: with Position.X 110, center.X
        /// 100 and xscale 2, the offset 10 becomes 20, so Position.X moves to 120. Size is scaled
        /// by the same factors.
        /// </summary>
        public override void MultiResize(Point center, double xscale, double yscale)
        {
            if (GetIsLock()) return;
            var p = Position.X - center.X;
            var p2 = Position.Y - center.Y;
            var p3 = p * xscale;
            var p4 = p2 * yscale;
            var left = p3 - p;
            var top = p4 - p2;
            Vector v = new Vector(left, top);
            Size = new Size(Size.Width * xscale, Size.Height * yscale);
            Position += v;
            base.MultiResize(center, xscale, yscale);
            base.MultiResize(center, xscale, yscale);
        }
        /// <summary>
        /// Rotates the box center around the group center. Its distance stays the same while its
        /// angle, taken from GeometryHelper.Radian, grows by radian; the box turns by the same
        /// amount and is recentered there.
        /// </summary>
        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock()) return;

            double previtialRadian = GeometryHelper.Radian(center, Center, 0);
            radianOrigin = previtialRadian;
            var dist = GeometryHelper.Dist(Center, center);
            Radian += radian;
            var p = GeometryHelper.GetPointOnCircle(center, dist, radianOrigin + radian);
            Position = new Point(p.X - Size.Width / 2, p.Y - Size.Height / 2);
            base.MultiRotate(center, radian);
        }

        public SimpleIconEnum SimpleIcon
        {
            get;set;
        }

        /// <summary>
        /// WithoutArea when there are no cargo areas; otherwise WithCargo if any area holds a
        /// cargo, then WithContainer if any holds a container, else WithArea. Cargo takes
        /// precedence when both are present.
        /// </summary>
        public void RefreshSimpleIcon()
        {
            var station = Model as BradeZo.Model.Interface.IStation;
            if (station.CargoAreas?.Count == 0)
                SimpleIcon = SimpleIconEnum.WithoutArea;
            else
            {
                var f = station.CargoAreas.Where(x => x.Contains<BradeZo.Items.ICargo>()).Any();
                if (f)
                {
                    SimpleIcon = SimpleIconEnum.WithCargo;
                }
                else
                {
                    var hasContainer = station.CargoAreas.Where(x => x.Contains<BradeZo.Items.IContainer>()).Any();
                    if (hasContainer)
                        SimpleIcon = SimpleIconEnum.WithContainer;
                    else
                        SimpleIcon = SimpleIconEnum.WithArea;
                }
            }
        }

		/// <summary>
		/// Static initializers run in textual order, so PropertyShow must stay above
		/// PropertyDetail, which fills it. DeclaringType.Name yields "StationView" as the
		/// collection name.
		/// </summary>
		public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
		public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);

            var wor = PPTHelper.PropertyAdd<StationView, Point>(collection, c => c.Position, CoreHelper.Map("位置"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            wor.SetControlType(PropertyCtrlEnum.TextBox);

            wor = PPTHelper.PropertyAdd<StationView, Size>(collection, c => c.Size, CoreHelper.Map("尺寸"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            wor.SetControlType(PropertyCtrlEnum.TextBox);
            // Keeps the center fixed when the size is edited: Position shifts by half the change
            // relative to head.PrevSize, so going from 30×30 to 40×50 moves it by (-5, -10). Any
            // exception, such as a value that is not a Size, is ignored.
            wor.ValueChanged += (d, obj, oldval, val) =>
            {
                if (obj == null) return;
                var head = obj as StationView;
                try
                {
                    Size size = (Size)val;
                    var dw = size.Width - head.PrevSize.Width;
                    var dh = size.Height - head.PrevSize.Height;
                    head.Position += new Vector(-dw / 2, -dh / 2);
                }
                catch
                {
                }
            };
            // Style choices are added through CoreHelper.Map as string values, while Draw compares
            // StationViewStyle to the raw literals. The default "" style is not among the four
            // entries.
            wor = PPTHelper.PropertyAdd<StationView, string>(collection, c => c.StationViewStyle, CoreHelper.Map("样式"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            wor.SetControlType(PropertyCtrlEnum.ComboBox);
            wor.ComboBoxValueType = ComboBoxValueTypeEnum.String;
            wor.ComboList.Add(CoreHelper.Map("一般"));
            wor.ComboList.Add(CoreHelper.Map("二维码"));
            wor.ComboList.Add(CoreHelper.Map("圆形"));
            wor.ComboList.Add(CoreHelper.Map("不显示"));
            wor = PPTHelper.PropertyAdd<StationView, System.Windows.Media.Color>(collection, c => c.StationFillColor, CoreHelper.Map("填充颜色"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            wor.SetControlType(PropertyCtrlEnum.ColorPicker);
            // Routed through the StationFillColor setter so the SK color and the paint update
            // along with the stored color.
            wor.ValueChanged = (PropertyDetail d, object obj, object oldval, object val) =>
            {
                StationView view = obj as StationView;
                System.Windows.Media.Color c = (System.Windows.Media.Color)val;
                view.StationFillColor = c;
            };
            wor = PPTHelper.PropertyAdd<StationView, System.Windows.Media.Color>(collection, c => c.StationStrokeColor, CoreHelper.Map("边框颜色"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            wor.SetControlType(PropertyCtrlEnum.ColorPicker);
            // Routed through the StationStrokeColor setter so the stroke paint follows the stored
            // color.
            wor.ValueChanged = (d, obj, oldval, val) =>
            {
                StationView view = obj as StationView;
                System.Windows.Media.Color c = (System.Windows.Media.Color)val;
                view.StationStrokeColor = c;
            };
            wor = PPTHelper.PropertyAdd<StationView, ShowModeEnum>(collection, c => c.ShowMode, CoreHelper.Map("显示模式"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            wor.SetControlType(PropertyCtrlEnum.ComboBox);
            // Index mode means the position in ComboList is cast to the enum value, so the four
            // entries must stay in the order Origin, Hex, Bin, UserDefine.
            wor.ComboBoxValueType = ComboBoxValueTypeEnum.Index;
            wor.ComboList.Add(CoreHelper.Map("原始"));
            wor.ComboList.Add(CoreHelper.Map("十六进制"));
            wor.ComboList.Add(CoreHelper.Map("二进制"));
            wor.ComboList.Add(CoreHelper.Map("用户自定义"));
            wor.ValueChanged = (d, obj, oldval, val) =>
            {
                StationView view = obj as StationView;
                ShowModeEnum mode = (ShowModeEnum)val;
                // SafeInvalidate makes the new number format appear without waiting for another
                // change.
                view.ShowMode = mode;
                view.SafeInvalidate();
            };
            return collection.Map;
        }

        /// <summary>
        /// The same textual-order rule as PropertyShow applies here. These four values are saved to
        /// the file system under the given keys, so renaming a key changes what saved files
        /// contain.
        /// </summary>
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);

            var wor = SavePropertyDetailHelper.PropertyAdd<StationView, string>(collection, c => c.StationViewStyle, "样式", SavePropertyDetail.SerializeModeEnum.FileSystem);
            wor = SavePropertyDetailHelper.PropertyAdd<StationView, System.Windows.Media.Color>(collection, c => c.StationFillColor, "填充颜色", SavePropertyDetail.SerializeModeEnum.FileSystem);
            wor = SavePropertyDetailHelper.PropertyAdd<StationView, System.Windows.Media.Color>(collection, c => c.StationStrokeColor, "边框颜色", SavePropertyDetail.SerializeModeEnum.FileSystem);
            wor = SavePropertyDetailHelper.PropertyAdd<StationView, ShowModeEnum>(collection, c => c.ShowMode, "显示模式", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }
    }
}
