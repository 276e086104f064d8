using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using static BradeZo.Dispatch.PPT.PropertyDetail;
using static BradeZo.Dispatch.PPT.SavePropertyDetail;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// The view of Items.Circle: a circle given by its center and radius (map units). Drawn with
    /// two clicks: the center, then a point on the rim. The Center handle moves it, the
    /// RadiusPoint handle (on the rim, to the right of the center) changes the radius.
    /// </summary>
    public class CircleView : SDrawing
    {
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType);

        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "圆",
            ControlType = typeof(CircleView),
            ItemType = typeof(Circle),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(CircleView), "一般元件"),
            Icon2 = "\xEA3A",
            IconSize = 15,
            ClickEvent = (sender, e) => { },
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>
                {
                    new ParaCreation("圆心", "请确认圆心", 0, 0) { Action = (para, sdrawing, input) => { } },
                    new ParaCreation("半径", "请确认半径", 1, 0)
                    {
                        // A typed radius (map units) finishes the circle.
                        Action = (para, sdrawing, input) =>
                        {
                            // Only a positive number is taken, parsed with the current culture.
                            // Any other input leaves the radius as drawn.
                            if (sdrawing is CircleView circle && double.TryParse(input, out var r) && r > 0)
                            {
                                circle.Radius = r;
                                circle.CalcBound();
                            }
                        }
                    },
                }
            }
        };

        private Point center = new Point();
        private double radius = 20;

        [Copiable(true, false)]
        public override Point Center
        {
            get => center;
            set { center = value; OnPropertyChanged(nameof(Center)); }
        }

        /// <summary>Radius in map units; never below 0.</summary>
        [Copiable(true, false)]
        public double Radius
        {
            get => radius;
            // Negative values become 0, so the size and bound derived from the radius are never
            // negative.
            set { radius = Math.Max(0, value); OnPropertyChanged(nameof(Radius)); }
        }

        public override Point KeyPoint => Center;

        /// <summary>
        /// Alpha 0, so by default only the outline shows.
        /// </summary>
        public SKColor FillColor { get; set; } = new SKColor(0, 0, 0, 0);

        public CircleView()
        {
            baseInit();
            CalcBound();
        }

        public CircleView(Point center, double radius)
        {
            baseInit();
            // The fields are set directly, so no change notice is raised. The radius is still
            // clamped like the setter does.
            this.center = center;
            this.radius = Math.Max(0, radius);
            CalcBound();
        }

        public override void baseInit()
        {
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Center });
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.RadiusPoint });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Center });
            base.baseInit();
        }

        #region Creation
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p, isDrawing);
            Center = p;
            // Radius starts at 0 so the circle grows from the center as the pointer moves.
            Radius = 0;
            CalcBound();
            return this;
        }

        /// <summary>While drawing, step 1 sets the radius to the pointer's distance from the center.</summary>
        public override ISDrawing Drawing(Point p)
        {
            if (IsDrawing == true && DrawingStep == 1)
            {
                Radius = GeometryHelper.Dist(Center, p);
                CalcBound();
            }
            return this;
        }

        public override bool NextStep(Point p)
        {
            // The click sets the radius while DrawingStep is still 1, before base.NextStep runs.
            if (DrawingStep == 1)
                Radius = GeometryHelper.Dist(Center, p);
            base.NextStep(p);
            if (DrawingStep >= 2)
            {
                IsDrawing = false;
                CalcBound();
                return true;
            }
            return false;
        }
        #endregion

        #region Geometry
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            if (GetIsLock())
                return;
            Center = pos;
            ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>A circle stays a circle: the new radius is half the larger side.</summary>
        public override void Resize(Size size, bool manualMove = false)
        {
            // Example: a 60×40 size gives radius 30.
            Radius = Math.Max(size.Width, size.Height) / 2;
            ManualMove = manualMove;
            CalcBound();
        }

        public override void MultiMove(Point center, Vector vector)
        {
            if (GetIsLock())
                return;
            Center += vector;
            CalcBound();
        }

        public override void MultiResize(Point center, double xscale, double yscale)
        {
            if (GetIsLock())
                return;
            // The center scales away from the group center on each axis. The radius takes the
            // larger absolute scale, so a mirrored scale still grows it. Example: xscale 2 and
            // yscale -0.5 double the radius.
            Center = new Point(center.X + (Center.X - center.X) * xscale, center.Y + (Center.Y - center.Y) * yscale);
            Radius *= Math.Max(Math.Abs(xscale), Math.Abs(yscale));
            CalcBound();
        }

        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock())
                return;
            Center = center.GetRotatePoint(Center, radian);
            // Radian is kept for the group even though the circle looks the same at any angle.
            Radian += radian;
            CalcBound();
        }

        public override void DragHandler(Handler handler, Point p)
        {
            var mapped = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.Center)
                Center = mapped;
            else if (handler.Type == HandlerTypeEnum.RadiusPoint)
                Radius = GeometryHelper.Dist(Center, mapped);
            CalcBound();
            base.DragHandler(handler, p);
        }

        public override void CalcBound()
        {
            // Example: Center (50,50) and radius 10 give Position (40,40), Size 20×20, and the rim
            // handle at (60,50).
            Position = new Point(Center.X - Radius, Center.Y - Radius);
            Size = new Size(Radius * 2, Radius * 2);
            var corners = new List<Point>
            {
                Position, Position + new Vector(Size.Width, 0),
                Position + new Vector(0, Size.Height), Position + new Vector(Size.Width, Size.Height),
            };
            Bound = GeometryHelper.CalcBoundEx(corners, 5);
            // The count check lets CalcBound run before baseInit has added the handlers.
            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Center;
                Handlers[HandlerTypeEnum.RadiusPoint].Position = Center + new Vector(Radius, 0);
                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
            }
            base.CalcBound();
        }
        #endregion

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (Model == null || GetVisible() == false)
                return;
            SCenter = DrawingAsset.ConvertPoint(Center, false);
            SPos = DrawingAsset.ConvertPoint(Position, false);
            SSize = DrawingAsset.ConvertSize(Size, false);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            // The radius is scaled to the screen the same way as the stroke width.
            float r = DrawingAsset.ConvertWithScale(Radius);
            DrawingAsset.DrawCircle(canvas, SCenter.ToPoint(), r, FillColor, DrawingAsset.ConvertWithScale(GetStrokeWidth()), GetStrokeColor(),
                SKStrokeCap.Round, SKStrokeJoin.Round);
            base.Draw(canvas, from);
        }

        #region PPT属性设置
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            var ele = PPTHelper.PropertyAdd<CircleView, Point>(collection, c => c.Center, CoreHelper.Map("中心"), WorkSystemModeEnum.EditMode);
            ele.SetControlType(PropertyCtrlEnum.TextBox);
            ele = PPTHelper.PropertyAdd<CircleView, double>(collection, c => c.Radius, CoreHelper.Map("半径"), WorkSystemModeEnum.EditMode);
            ele.SetControlType(PropertyCtrlEnum.TextBox);
            // The radius box accepts numbers only.
            ele.ValueCheckType = ValueCheckTypeEnum.Number;
            return collection.Map;
        }

        /// <summary>
        /// Static initializers run in text order, so each collection must stay above the dictionary
        /// built from it.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            SavePropertyDetailHelper.PropertyAdd<CircleView, Point>(collection, c => c.Center, "Center", SerializeModeEnum.FileSystem);
            SavePropertyDetailHelper.PropertyAdd<CircleView, double>(collection, c => c.Radius, "Radius", SerializeModeEnum.FileSystem);
            return collection.Map;
        }

        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        #endregion
    }
}
