/*
 * Draws and edits an auxiliary origin marker on a SkiaSharp canvas: two concentric circles, a
 * crosshair, an optional name label, and X and Y axis arrows taken from the attached CircleDot
 * model. Interactive placement runs Create, then Drawing while DrawingStep is 1, and ends when
 * NextStep reaches step 2. Each position change goes through Center followed by CalcBound, which
 * refreshes the cached geometry, hit area, handler, attach point and label dirty rectangle that
 * Draw and hit testing read. Static tables built at type load list the properties shown in the
 * editor and those saved with the project file.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using static BradeZo.Dispatch.PPT.PropertyDetail;
using static BradeZo.Dispatch.PPT.SavePropertyDetail;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// Implements INamed through Name, whose setter raises NameChanged.
    /// </summary>
    public class CircleDotView : SDrawing,INamed
    {
        /// <summary>
        /// 名称
        /// </summary>
        private string name = "辅助原点";
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                // Raised on every assignment, even when the value is unchanged; listeners receive
                // the new value in the event args.
                if (NameChanged != null) NameChanged(this, new NameChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Places the marker at p and caches its bounds; returns itself so callers can chain
        /// further drawing calls.
        /// </summary>
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p);
            Center = p;
            CalcBound();
            return this;
        }

        /// <summary>
        /// The pointer moves the marker only while drawing and at step 1; any other state leaves it
        /// where it is.
        /// </summary>
        public override ISDrawing Drawing(Point p)
        {
            if (IsDrawing == true)
            {
                if (DrawingStep == 1)
                {
                    Move(p);
                }
            }
            return this;
        }



        /// <summary>
        /// Reaching step 2 after base.NextStep ends drawing and freezes the bounds, and returning
        /// true reports placement complete; any other step returns false.
        /// </summary>
        public override bool NextStep(Point p)
        {
            base.NextStep(p);
            if (DrawingStep == 2)
            {
                IsDrawing = false;
                CalcBound();
                return true;
            }
            return false;
        }


        /// <summary>
        /// CalcBound indexes Handlers and AttachPoints by their Center type, so this method must
        /// run before that update.
        /// </summary>
        public override void baseInit()
        {
            Handlers.Add(new Handler()
            {
                Type = HandlerTypeEnum.Center
            });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Center });
            base.baseInit();
        }
        #region Property

        /// <summary>
        /// 中心
        /// </summary>
        private Point center = new Point();

        /// <summary>
        /// The setter only stores the value and notifies; callers such as Move, DragHandler and the
        /// constructors call CalcBound afterwards to keep the cached geometry in step.
        /// </summary>
        [Copiable(true,false)]
        public override Point Center
        {
            get { return center; }
            set
            {
                center = value;
                OnPropertyChanged("Center");
            }
        }
        #endregion
        /// <summary>
        /// A single marker is selected on its own and never joins a multi-selection.
        /// </summary>
        public override bool MultiSelectable { get; set; } = false;

        #region Para
        /// <summary>
        /// Reflected once, at static initialization, from the declaring type CircleDotView.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType);
        public override double SelecttedSpace { get; set; } = 0;

        /// <summary>
        /// Inner circle fill: white with ARGB alpha 0x50, that is 80 of 255, so it is
        /// semi-transparent.
        /// </summary>
        public  SKColor FillColor1 { get; set; } = CoreHelper.ToColor("#50FFFFFF").ToSKColor();
        /// <summary>
        /// Outer circle fill: alpha 0, so only its outline shows.
        /// </summary>
        public  SKColor FillColor { get; set; } = CoreHelper.ToColor("#00000000").ToSKColor();
        public  SKColor TextColor { get; set; } = CoreHelper.ToColor("#80f000").ToSKColor();


        /// <summary>
        /// Base radius in world units; the derived sizes are inner circle 8-2=6, outer circle
        /// 8+7=15, and crosshair arm 8+12=20.
        /// </summary>
        private double CircleDotRadius = 8.0;
        //CircleDotView的基线和XAxis是垂直的，需要偏移90度
        public override double RadianOffset { get; set; } = GeometryHelper.AngleToRadian(90);
        /// <summary>
        /// Registers the tool with its model type CircleDot; the click handler and the single
        /// parameter action have empty bodies.
        /// </summary>
        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "辅助原点",
            ControlType = typeof(CircleDotView),
            ItemType = typeof(CircleDot),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(CircleDotView), "一般元件"),
            Icon2="\xE786",
            IconSize = 15,
            ClickEvent = (sender,e) =>
            { 
            }
            ,
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>
                {
                    new ParaCreation("圆心", "请确认圆心", 0, 0){
                        Action = (para, sdrawing, input) =>{
                        }
                }
            }
            }
        };

        public CircleDotView()
        {
            // baseInit comes before CalcBound so that the Center handler and attach point exist
            // when CalcBound updates them.
            baseInit();
            Center = new Point(0, 0);
            CalcBound();
        }
        public CircleDotView(Point center)
        {
            baseInit();
            Center = center;
            CalcBound();
        }
        public override Point KeyPoint
        {
            get
            {
                return Center;
            }
        }
        /// <summary>
        /// ignoreValue is not read; manualMove is stored in ManualMove before the bounds are
        /// recomputed.
        /// </summary>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            Center = pos;
            ManualMove = manualMove;
            CalcBound();
            CenterChanged();
        }
        public void CenterChanged()
        {
        }

        private static SKColor xAxisColor { get; set; } = CoreHelper.ToColor("#80f000").ToSKColor();
        private static SKColor yAxisColor { get; set; } = CoreHelper.ToColor("#f04000").ToSKColor();
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // Returning here also skips base.Draw, so an invisible or unbound marker draws nothing
            // at all.
            if (Model == null || GetVisible() == false) return;

            float CircleDotRadiusS = DrawingAsset.ConvertWithScale(CircleDotRadius - 2);
            float CircleDotRadiusS2 = DrawingAsset.ConvertWithScale(CircleDotRadius + 7);
            float CrossLengthS = DrawingAsset.ConvertWithScale(CircleDotRadius + 12);
            // Screen-space copies are refreshed on every draw, because the view scale can change
            // between frames.
            SPos = DrawingAsset.ConvertPoint(Position, false);
            SCenter = DrawingAsset.ConvertPoint(Center, false);
            SSize = DrawingAsset.ConvertSize(Size, false);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            float TextOffsetS = DrawingAsset.ConvertWithScale(20);
            DrawingAsset.DrawCircle(canvas, SCenter.ToPoint(), CircleDotRadiusS,FillColor1.ToColor(),DrawingAsset.ConvertWithScale(0.5), GetStrokeColor());
            DrawingAsset.DrawCircle(canvas, SCenter.ToPoint(), CircleDotRadiusS2,FillColor.ToColor(),DrawingAsset.ConvertWithScale(0.5), GetStrokeColor());
            // Vertical and horizontal crosshair arms, each reaching CrossLengthS from the center
            // in both directions.
            DrawingAsset.DrawLine(canvas,
            new Point(SCenter.ToPoint().X, SCenter.ToPoint().Y - CrossLengthS),
            new Point(SCenter.ToPoint().X, SCenter.ToPoint().Y + CrossLengthS), DrawingAsset.ConvertWithScale(0.5), GetStrokeColor());
            DrawingAsset.DrawLine(canvas,
            new Point(SCenter.ToPoint().X - CrossLengthS, SCenter.ToPoint().Y),
            new Point(SCenter.ToPoint().X + CrossLengthS, SCenter.ToPoint().Y), DrawingAsset.ConvertWithScale(0.5), GetStrokeColor());
            if (string.IsNullOrEmpty(Name) == false)
            {
                // The label sits Size.Height/2 + 10 = 15 + 10 = 25 world units from the center
                // along +Y, which is outside the outer circle.
                var pname = Center + new Vector(0, Size.Height / 2 + 10);
                float FontSizeS = DrawingAsset.ConvertWithScale(9);
                DrawingAsset.DrawText(canvas,
                DrawingAsset.ConvertPoint(
                new Point(pname.X, pname.Y),
                false).ToPoint(),
                Name, TextColor.ToColor(), 
                FontSizeS, SKTextAlign.Center);
            }
            //画模型参数
            if (Model != null)
            {
                var m = Model as CircleDot;
                // ReferenceAngle is in degrees, so it is converted here; for example, 30 becomes
                // about 0.524 rad.
                double refAngleRadian = GeometryHelper.AngleToRadian(m.ReferenceAngle);
                canvas.Save();
                // Inversion adds a half turn; with ReferenceAngle 30 and XAxisInvert set, the
                // arrow points at 210 degrees.
                double xAngle = m.XAxisInvert ? refAngleRadian + Math.PI : refAngleRadian;
                // The arrow is always drawn along +X from SCenter; this rotation about SCenter
                // turns it to the axis angle, and Restore undoes it.
                canvas.RotateRadians((float)xAngle, SCenter.X, SCenter.Y);
                DrawingAsset.DrawLine(canvas,
                    new Point(SCenter.ToPoint().X, SCenter.ToPoint().Y),
                    new Point(SCenter.ToPoint().X + CrossLengthS, SCenter.ToPoint().Y), DrawingAsset.ConvertWithScale(1), xAxisColor);
                // These two strokes each go 3 scaled units back and sideways from the tip, forming
                // the arrowhead.
                DrawingAsset.DrawLine(canvas,
                    new Point(SCenter.ToPoint().X + CrossLengthS, SCenter.ToPoint().Y),
                    new Point(SCenter.ToPoint().X + CrossLengthS - DrawingAsset.ConvertWithScale(3), SCenter.ToPoint().Y - DrawingAsset.ConvertWithScale(3)), DrawingAsset.ConvertWithScale(1), xAxisColor);
                DrawingAsset.DrawLine(canvas,
                    new Point(SCenter.ToPoint().X + CrossLengthS, SCenter.ToPoint().Y),
                    new Point(SCenter.ToPoint().X + CrossLengthS - DrawingAsset.ConvertWithScale(3), SCenter.ToPoint().Y + DrawingAsset.ConvertWithScale(3)), DrawingAsset.ConvertWithScale(1), xAxisColor);
                canvas.Restore();

                canvas.Save();
                double yAngle = m.YAxisInvert ? refAngleRadian + Math.PI : refAngleRadian ;
                // The extra quarter turn keeps the Y arrow perpendicular to the X axis before its
                // own inversion is applied.
                canvas.RotateRadians((float)yAngle + (float)Math.PI / 2, SCenter.X, SCenter.Y);
                DrawingAsset.DrawLine(canvas,
                    new Point(SCenter.ToPoint().X, SCenter.ToPoint().Y),
                    new Point(SCenter.ToPoint().X + CrossLengthS, SCenter.ToPoint().Y), DrawingAsset.ConvertWithScale(1), yAxisColor);
                DrawingAsset.DrawLine(canvas,
                    new Point(SCenter.ToPoint().X + CrossLengthS, SCenter.ToPoint().Y),
                    new Point(SCenter.ToPoint().X + CrossLengthS - DrawingAsset.ConvertWithScale(3), SCenter.ToPoint().Y - DrawingAsset.ConvertWithScale(3)), DrawingAsset.ConvertWithScale(1), yAxisColor);
                DrawingAsset.DrawLine(canvas,
                    new Point(SCenter.ToPoint().X + CrossLengthS, SCenter.ToPoint().Y),
                    new Point(SCenter.ToPoint().X + CrossLengthS - DrawingAsset.ConvertWithScale(3), SCenter.ToPoint().Y + DrawingAsset.ConvertWithScale(3)), DrawingAsset.ConvertWithScale(1), yAxisColor);
                canvas.Restore();
            }
            // Runs last so that the base drawing lies on top of the marker.
            base.Draw(canvas, from);
        }

        /// <summary>
        /// The 20-wide pen widens the corner path so that hit testing accepts clicks near the
        /// outline.
        /// </summary>
        private static Pen WidenedPen { get; set; } = new Pen(CoreHelper.ToBrush("#ff000000"), 20);

        public override void CalcBound()
        {
            Position = new Point(Center.X - CircleDotRadius, Center.Y - CircleDotRadius);
            // Both sides are (8+7)*2 = 30, matching the outer circle diameter.
            Size = new Size((CircleDotRadius + 7) * 2, (CircleDotRadius + 7) * 2);
            List<Point> points = new List<Point>() { Center + new Vector(-Size.Width / 2, -Size.Height / 2),
                                                    Center + new Vector(-Size.Width / 2, Size.Height / 2),
                                                    Center + new Vector( Size.Width / 2, -Size.Height / 2),
                                                    Center + new Vector(Size.Width / 2, Size.Height / 2),};

            // Builds the bound from the four corners of the 30x30 square, with 5 passed as the
            // extra margin.
            Bound = GeometryHelper.CalcBoundEx(points, 5);
            PathHit = GeometryHelper.GetHitTestArea(points, WidenedPen);
            // Guards against running before baseInit has added the handler and attach point.
            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Center;
                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
            }
            // Stale rectangles are cleared first, so only the current label area is marked for
            // redraw.
            DirtyRectsClear();
            if (string.IsNullOrEmpty(Name) == false)
            {
                var pname = Center + new Vector(0, Size.Height / 2 + 10);
                float FontSizeS = DrawingAsset.ConvertWithScale(9);
                float textSizeHalf = DrawingAsset.MeasureText(Name, FontSizeS, SKTextAlign.Center);
                DirtyRectsAdd(new Rect(pname.X - textSizeHalf / 2, pname.Y - (FontSizeS + DrawingAsset.ConvertWithScale(5) / 2), textSizeHalf / 2, FontSizeS + DrawingAsset.ConvertWithScale(5)));
            }
            // Own fields are set before the base runs, so base.CalcBound sees the updated
            // geometry.
            base.CalcBound();
        }
        #endregion
        /// <summary>
        /// 移动图形
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="p"></param>
        public override void DragHandler(Handler handler, Point p)
        {
            // Only the handler position is mapped to view coordinates; base.DragHandler still
            // receives the raw p.
            var mappedPoint = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.Center)
            {
                Center = mappedPoint;
                CalcBound();
            }
            base.DragHandler(handler, p);
        }
        #region 刷新事件
        public class NameChangedEventArgs : EventArgs
        {
            public string Name { get; set; }
            public NameChangedEventArgs(string name) => Name = name;
        }
        public delegate void NameChangedEventHandler(object sender, NameChangedEventArgs e);
        public event NameChangedEventHandler? NameChanged;

        #endregion

        #region PPT属性设置
        /// <summary>
        /// Adds the base SDrawing entries first, then Center and Name as edit-mode text boxes, and
        /// returns the collection's map.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            var ele = PPTHelper.PropertyAdd<CircleDotView, Point>(collection, c => c.Center, CoreHelper.Map("中心"), WorkSystemModeEnum.EditMode);
            ele.SetControlType(PropertyCtrlEnum.TextBox);
            ele = PPTHelper.PropertyAdd<CircleDotView, string>(collection, c => c.Name, CoreHelper.Map("名称"), WorkSystemModeEnum.EditMode);
            ele.SetControlType(PropertyCtrlEnum.TextBox);
            return collection.Map;
        }

        /// <summary>
        /// Must stay above PropertyDetail, because static initializers run in text order and
        /// addPropertyDetail reads this collection.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static System.Collections.Generic.Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        //保存工程文件需要
        public static System.Collections.Generic.Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            // Apart from the base entries, only Name is saved here; Center is not listed.
            var ele = SavePropertyDetailHelper.PropertyAdd<CircleDotView, string>(collection, c => c.Name, "名称", SerializeModeEnum.FileSystem);
            return collection.Map;
        }
        /// <summary>
        /// Must stay above PropertySaveDetail for the same static initialization order reason.
        /// </summary>
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static System.Collections.Generic.Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        #endregion
    }
}
