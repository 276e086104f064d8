using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using IPathShape = System.Geometry.IPathShape;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// A circular-arc navigation path around Center with the given Radius, running from P1 to P2
    /// with growing angle (as PathHelper.GetPathS reads it). Drawn with three clicks: P1, P2, then
    /// a point the arc passes through.
    /// </summary>
    public class ArcView : ShapePathView, IPath, IAgvOn, INotifyPropertyChanged, ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing,
        ICanGetViewPosition, ReparseObject, IGPropertyShowInMapOwner, ISimpleSerialize, IMapUnit, ICanRestrictionDevive, IGlobalPropertyOwner
    {
        /// <summary>
        /// Default: a quarter circle of radius 100 about the origin, from (100,0) to (0,100).
        /// </summary>
        Point p1 = new Point(100, 0), p2 = new Point(0, 100), arcCenter = new Point(0, 0);
        double radius = 100;

        [Copiable(true, true)]
        public Point P1 { get => p1; set { p1 = value; OnPropertyChanged(nameof(P1)); } }
        [Copiable(true, true)]
        public Point P2 { get => p2; set { p2 = value; OnPropertyChanged(nameof(P2)); } }
        /// <summary>The circle's centre (Center is the centre of the bound, as for every drawing).</summary>
        [Copiable(true, true)]
        public new Point Center { get => arcCenter; set { arcCenter = value; OnPropertyChanged(nameof(Center)); } }
        [Copiable(true, true)]
        public double Radius { get => radius; set { radius = value; OnPropertyChanged(nameof(Radius)); } }

        /// <summary>The angle of P1 (radian) about the centre.</summary>
        public double RadianOriginP1 => GeometryHelper.Radian(Center, P1);
        public double RadianOriginP2 => GeometryHelper.Radian(Center, P2);
        /// <summary>The angle of P1 (degrees) about the centre.</summary>
        public double P1Angle => RadianOriginP1.RadianToAngle();
        public double P2Angle => RadianOriginP2.RadianToAngle();

        public ArcView()
        {
            baseInit();
        }

        public ArcView(Point p1, Point p2, Point center, double radius)
        {
            baseInit();
            P1 = p1;
            P2 = p2;
            Center = center;
            Radius = radius;
        }

        public ArcView(double startRadian, double endRadian, Point center, double radius)
        {
            baseInit();
            Center = center;
            Radius = radius;
            P1 = GeometryHelper.GetPointOnCircle(center, radius, startRadian);
            P2 = GeometryHelper.GetPointOnCircle(center, radius, endRadian);
        }

        public override void baseInit()
        {
            Handlers.Add(new Handler { Type = HandlerTypeEnum.P1 });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.P2 });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.RadiusPoint });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Center });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "StartPoint" });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "EndPoint" });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Center });
        }

        #region Shape
        public override Point GetStartPoint() => P1;
        public override Point GetEndPoint() => P2;
        public override void SetStartPoint(Point point) => SetEnds(point, P2);
        public override void SetEndPoint(Point point) => SetEnds(P1, point);

        /// <summary>New ends keep the arc through the current middle point.</summary>
        void SetEnds(Point start, Point end)
        {
            // The middle is taken before the ends move, since it depends on them.
            var middle = MiddleOfArc();
            P1 = start;
            P2 = end;
            ThroughPoint(middle);
        }

        /// <summary>The sweep from P1 to P2 in degrees, growing (a turn is added when P2's angle is below P1's).</summary>
        (float start, float end) Angles()
        {
            double start = RadianOriginP1, end = RadianOriginP2;
            // For example, P1 at 300° and P2 at 30° give 300..390, a 90° sweep; equal angles give
            // no sweep.
            if (end < start)
                end += 2 * Math.PI;
            return ((float)start.RadianToAngle(), (float)end.RadianToAngle());
        }

        protected override IPathShape CreateShape()
        {
            var (start, end) = Angles();
            return new System.Geometry.Arc(Center.ToVector(), (float)Radius, start, end);
        }

        Point MiddleOfArc()
        {
            var (start, end) = Angles();
            return GeometryHelper.GetPointOnCircle(Center, Radius, GeometryHelper.AngleToRadian((start + end) / 2));
        }

        /// <summary>Makes the arc from P1 to P2 pass through p (the circle through the three points); the ends swap when p lies on the other side.</summary>
        public void ThroughPoint(Point p)
        {
            double ax = P1.X, ay = P1.Y, bx = p.X, by = p.Y, cx = P2.X, cy = P2.Y;
            // d is zero when the three points are collinear or two coincide; then there is no
            // circle and the arc is left unchanged.
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            if (Math.Abs(d) < 1e-9)
                return;
            // Circumcentre of P1, p and P2.
            double ux = ((ax * ax + ay * ay) * (by - cy) + (bx * bx + by * by) * (cy - ay) + (cx * cx + cy * cy) * (ay - by)) / d;
            double uy = ((ax * ax + ay * ay) * (cx - bx) + (bx * bx + by * by) * (ax - cx) + (cx * cx + cy * cy) * (bx - ax)) / d;
            Center = new Point(ux, uy);
            // All three points lie on this circle, so the radius from P1 holds for P2 and p as
            // well.
            Radius = GeometryHelper.Dist(Center, P1);
            // Angles are unwrapped from P1's. If p falls past P2, it lies on the other arc, so the
            // ends swap: P1 at 0°, P2 at 90° and p at 180° give the arc from 90° round to 360°.
            double start = RadianOriginP1, end = RadianOriginP2, mid = GeometryHelper.Radian(Center, p);
            if (end < start)
                end += 2 * Math.PI;
            if (mid < start)
                mid += 2 * Math.PI;
            if (mid > end)
                (P1, P2) = (P2, P1);
        }

        protected override void PlaceHandlers()
        {
            Handlers[HandlerTypeEnum.P1].Position = P1;
            Handlers[HandlerTypeEnum.P2].Position = P2;
            // Dragging this handler bends the arc through the pointer.
            Handlers[HandlerTypeEnum.RadiusPoint].Position = MiddleOfArc();
            // Placed at the bound's centre, not the circle's; dragging it moves the whole shape.
            Handlers[HandlerTypeEnum.Center].Position = base.Center;
            AttachPoints[AttachPointTypeEnum.Normal, "StartPoint"].Position = P1;
            AttachPoints[AttachPointTypeEnum.Normal, "EndPoint"].Position = P2;
            AttachPoints[AttachPointTypeEnum.Center].Position = base.Center;
        }

        protected override void TransformPoints(Func<Point, Point> transform)
        {
            // The middle is transformed first, while P1 and P2 still describe the old arc; the arc
            // is then refitted through the three transformed points.
            var middle = transform(MiddleOfArc());
            P1 = transform(P1);
            P2 = transform(P2);
            ThroughPoint(middle);
        }

        /// <summary>
        /// Radius travels as the X of a fourth point; SetPoints expects this order and length.
        /// </summary>
        protected override Point[] GetPoints() => new[] { P1, P2, Center, new Point(Radius, 0) };

        protected override void SetPoints(Point[] points)
        {
            P1 = points[0];
            P2 = points[1];
            Center = points[2];
            Radius = points[3].X;
        }

        protected override Item CreatePiece(float t1, float t2)
        {
            var a = PathShape.Position(t1).ToPoint();
            var b = PathShape.Position(t2).ToPoint();
            // Pieces shorter than 1 unit give null.
            if (GeometryHelper.Dist(a, b) < 1)
                return null;
            return new Items.Arc(a, b, Center, Radius);
        }

        protected override SKPath BuildScreenPath()
        {
            var (start, end) = Angles();
            var c = DrawingAsset.ConvertPoint(Center, false);
            float r = DrawingAsset.ConvertWithScale(Radius);
            var path = new SKPath();
            // SKPath takes the start and the sweep in degrees; the sweep is never negative here.
            path.AddArc(new SKRect(c.X - r, c.Y - r, c.X + r, c.Y + r), start, end - start);
            return path;
        }

        /// <summary>
        /// The parameter t (0..1) of the point of the arc (centre, radius, from p1 to p2 with
        /// growing angle) nearest p, or -1 when p is farther than delta from the arc.
        /// </summary>
        public static float SearchPoint(Point p, Point center, double radius, Point p1, Point p2, double delta)
        {
            // Only points within delta of the circle count; for example, radius 100 and delta 5
            // accept distances 95..105.
            if (Math.Abs(GeometryHelper.Dist(center, p) - radius) > delta)
                return -1;
            double start = GeometryHelper.Radian(center, p1), end = GeometryHelper.Radian(center, p2), a = GeometryHelper.Radian(center, p);
            if (end < start)
                end += 2 * Math.PI;
            if (a < start)
                a += 2 * Math.PI;
            // For example, start 0, end π/2 and a at π/4 give 0.5; a zero-length arc gives 0
            // instead of dividing by zero.
            if (a <= end)
                return end == start ? 0 : (float)((a - start) / (end - start));
            // Beyond the ends: the nearer end counts when it lies within delta.
            if (GeometryHelper.Dist(p, p1) <= delta)
                return 0;
            if (GeometryHelper.Dist(p, p2) <= delta)
                return 1;
            return -1;
        }
        #endregion

        #region Drawing with the mouse
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p, isDrawing);
            // All points start at the click with radius 0, until the next steps move them.
            P1 = P2 = Center = p;
            Radius = 0;
            CalcBound();
            return this;
        }

        /// <summary>Step 1 drags P2 (a half circle over P1P2), step 2 bends the arc through the pointer.</summary>
        public override ISDrawing Drawing(Point p)
        {
            if (!IsDrawing)
                return this;
            if (DrawingStep == 1)
            {
                // Step 1: P1P2 is the diameter.
                P2 = p;
                Center = new Point((P1.X + P2.X) / 2, (P1.Y + P2.Y) / 2);
                Radius = GeometryHelper.Dist(P1, P2) / 2;
                CalcBound();
            }
            else if (DrawingStep == 2)
            {
                ThroughPoint(p);
                CalcBound();
            }
            return this;
        }

        /// <summary>Clicks: P1, P2, then the point the arc runs through.</summary>
        public override bool NextStep(Point p) => NextPathStep(p, 3);

        public override void DragHandler(Handler handler, Point p)
        {
            // Pointer positions are converted to view coordinates before they move the arc.
            var pTmp = Global.Canvas.TransPointToView(p);
            switch (handler.Type)
            {
                case HandlerTypeEnum.P1:
                    SetStartPoint(pTmp);
                    CalcBound();
                    break;
                case HandlerTypeEnum.P2:
                    SetEndPoint(pTmp);
                    CalcBound();
                    break;
                case HandlerTypeEnum.RadiusPoint:
                    ThroughPoint(pTmp);
                    CalcBound();
                    break;
                case HandlerTypeEnum.Center:
                    Move(pTmp, false, -1);
                    break;
            }
            base.DragHandler(handler, p);
        }
        #endregion

        #region Property panel, saving and the toolbar
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            PathHelper.addPropertyDetail(collection);
            var pd = collection.PropertyAdd<ArcView, Point>(c => c.Center, CoreHelper.Map("圆心"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<ArcView, double>(c => c.Radius, CoreHelper.Map("半径"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            return collection.Map;
        }

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            PathHelper.addSavePropertyDetail(collection);
            collection.PropertyAdd<ArcView, Point>(c => c.P1, "P1", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<ArcView, Point>(c => c.P2, "P2", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Stored under "ArcCenter"; changing the key stops existing files from loading the
            // centre.
            collection.PropertyAdd<ArcView, Point>(c => c.Center, "ArcCenter", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<ArcView, double>(c => c.Radius, "Radius", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<ArcView, DirectionEnum>(c => c.Direction, "Direction", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }

        /// <summary>
        /// In a static initialiser, GetCurrentMethod().DeclaringType is ArcView, as in the
        /// collections below.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);

        public static SDrawingInfo Info { get; set; } = new SDrawingInfo
        {
            Name = "圆弧",
            ControlType = typeof(ArcView),
            ItemType = typeof(Items.Arc),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(ArcView), "一般元件"),
            ShowNumber = 5,
            Icon = "⌒",
            IconSize = 15,
            ClickEvent = (sender, e) => { },
            ParaCreations = new ParaCreationCollection
            {
                Paras = new List<ParaCreation>
                {
                    new ParaCreation("起点", "请点击圆弧起点", 0, 0),
                    new ParaCreation("终点", "请点击圆弧终点", 1, 0),
                    new ParaCreation("弧度", "请点击圆弧经过的点", 2, 0),
                }
            },
        };

        /// <summary>
        /// Static initialisers run in text order, so PropertyShow and PropertySave must stay above
        /// the dictionaries that fill them.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        #endregion
    }
}
