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
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using IPathShape = System.Geometry.IPathShape;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// A cubic Bezier navigation path from P1 to P2 with control points C1 and C2. It is drawn
    /// with two clicks like a line (the controls start on the chord, a third of the way from each
    /// end) and then shaped by dragging the control handles.
    /// </summary>
    public class BezierView : ShapePathView, IPath, IAgvOn, INotifyPropertyChanged, ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing,
        ICanGetViewPosition, ReparseObject, IGPropertyShowInMapOwner, ISimpleSerialize, IMapUnit, ICanRestrictionDevive, IGlobalPropertyOwner
    {
        /// <summary>
        /// The defaults put C1 and C2 on the chord near its thirds, so a new curve is a straight
        /// segment from (0,0) to (100,0).
        /// </summary>
        Point p1 = new Point(0, 0), p2 = new Point(100, 0), c1 = new Point(33, 0), c2 = new Point(66, 0);

        [Copiable(true, true)]
        public Point P1 { get => p1; set { p1 = value; OnPropertyChanged(nameof(P1)); } }
        [Copiable(true, true)]
        public Point P2 { get => p2; set { p2 = value; OnPropertyChanged(nameof(P2)); } }
        [Copiable(true, true)]
        public Point C1 { get => c1; set { c1 = value; OnPropertyChanged(nameof(C1)); } }
        [Copiable(true, true)]
        public Point C2 { get => c2; set { c2 = value; OnPropertyChanged(nameof(C2)); } }

        /// <summary>Made by curve smoothing: its curvature runs on into the next curve.</summary>
        [Copiable(true, true)]
        public bool IsG2Continuous { get; set; } = false;

        public BezierView()
        {
            baseInit();
        }

        public BezierView(Point p1, Point p2, Point c1, Point c2)
        {
            // Arguments come ends first, then controls (p1, p2, c1, c2), while the curve itself
            // runs P1, C1, C2, P2.
            baseInit();
            P1 = p1;
            P2 = p2;
            C1 = c1;
            C2 = c2;
        }

        public override void baseInit()
        {
            // PlaceHandlers looks each handler up by type and the attach points by these names, so
            // every type and name used there must be added here.
            Handlers.Add(new Handler { Type = HandlerTypeEnum.P1 });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.P2 });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.C1 });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.C2 });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Center });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "StartPoint" });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "EndPoint" });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Center });
        }

        #region Shape
        public override Point GetStartPoint() => P1;
        public override Point GetEndPoint() => P2;
        public override void SetStartPoint(Point point) => P1 = point;
        public override void SetEndPoint(Point point) => P2 = point;

        /// <summary>
        /// The geometry takes the points in curve order: start, C1, C2, end.
        /// </summary>
        protected override IPathShape CreateShape() => new System.Geometry.Bezier(P1.ToVector(), C1.ToVector(), C2.ToVector(), P2.ToVector());

        protected override void PlaceHandlers()
        {
            Handlers[HandlerTypeEnum.P1].Position = P1;
            Handlers[HandlerTypeEnum.P2].Position = P2;
            Handlers[HandlerTypeEnum.C1].Position = C1;
            Handlers[HandlerTypeEnum.C2].Position = C2;
            Handlers[HandlerTypeEnum.Center].Position = Center;
            AttachPoints[AttachPointTypeEnum.Normal, "StartPoint"].Position = P1;
            AttachPoints[AttachPointTypeEnum.Normal, "EndPoint"].Position = P2;
            AttachPoints[AttachPointTypeEnum.Center].Position = Center;
        }

        protected override void TransformPoints(Func<Point, Point> transform)
        {
            P1 = transform(P1);
            P2 = transform(P2);
            C1 = transform(C1);
            C2 = transform(C2);
        }

        /// <summary>
        /// GetPoints and SetPoints share the order P1, C1, C2, P2. Changing one without the other
        /// swaps ends and controls.
        /// </summary>
        protected override Point[] GetPoints() => new[] { P1, C1, C2, P2 };

        protected override void SetPoints(Point[] points)
        {
            P1 = points[0];
            C1 = points[1];
            C2 = points[2];
            P2 = points[3];
        }

        protected override Item CreatePiece(float t1, float t2)
        {
            var piece = (PathShape as System.Geometry.Bezier).Split(t1, t2);
            // A piece whose Length is below 1 yields no item (null).
            if (piece.Length < 1)
                return null;
            // Items.Bezier takes both ends before the controls, so Points[3], the end, is the
            // second argument.
            return new Items.Bezier(piece.Points[0].ToPoint(), piece.Points[3].ToPoint(), piece.Points[1].ToPoint(), piece.Points[2].ToPoint());
        }

        protected override SKPath BuildScreenPath()
        {
            var path = new SKPath();
            path.MoveTo(DrawingAsset.ConvertPoint(P1, false));
            path.CubicTo(DrawingAsset.ConvertPoint(C1, false), DrawingAsset.ConvertPoint(C2, false), DrawingAsset.ConvertPoint(P2, false));
            return path;
        }

        /// <summary>
        /// The curve parameter s between t0 and t1 whose distance from P1 along the curve is the
        /// fraction per of the whole length; the point there, or null when per is outside 0..1.
        /// </summary>
        public Point? PositionHighAccuracy(float per, float t0, float t1, out float s)
        {
            // s is set first so it holds per even when null is returned. The curve from t0 to t1
            // is walked in 512 chords, summing their lengths until the sum reaches per ×
            // PathLength. The parameter is then interpolated linearly inside that chord. Example:
            // PathLength 200 and per 0.25 give a target of 50. With per 0, the first chord already
            // reaches the target and s comes out as t0.
            s = per;
            if (PathShape == null || per < 0 || per > 1)
                return null;
            double target = per * PathLength;
            const int n = 512;
            double length = 0;
            var prev = PathShape.Position(t0);
            for (int i = 1; i <= n; i++)
            {
                float t = t0 + (t1 - t0) * i / n;
                var p = PathShape.Position(t);
                double step = System.Numerics.Vector2.Distance(prev, p);
                if (length + step >= target)
                {
                    float tPrev = t0 + (t1 - t0) * (i - 1) / n;
                    // A zero-length chord takes t directly instead of dividing by zero.
                    s = step <= 0 ? t : (float)(tPrev + (t - tPrev) * (target - length) / step);
                    return PathShape.Position(s).ToPoint();
                }
                length += step;
                prev = p;
            }
            // If the chords never add up to the target, the end t1 is returned.
            s = t1;
            return PathShape.Position(t1).ToPoint();
        }
        #endregion

        /// <summary>
        /// Replaces the curve by two curves with continuous curvature round the corner its control
        /// lines make; false when they make none.
        /// </summary>
        public bool ReCreateWithG2()
        {
            var g2 = GeometryHelper.BezierG2Continuous(P1, C1, C2, P2);
            // Anything but eight points, null included, leaves the curve unchanged.
            if (g2?.Count != 8)
                return false;
            // The new curves are built from this one before it is deleted.
            GeometryHelper.GenerateG2Bezier(g2, this);
            Delete(true);
            return true;
        }

        #region Drawing with the mouse
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p, isDrawing);
            // All four points start at the click, so the curve has zero length until Drawing moves
            // P2.
            P1 = P2 = C1 = C2 = p;
            CalcBound();
            return this;
        }

        public override ISDrawing Drawing(Point p)
        {
            if (IsDrawing && DrawingStep == 1)
            {
                P2 = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift ? DrawingAsset.NormalizeRadian(P1, p) : p;
                // The controls are recomputed on every move at a third and two thirds of the
                // chord, so the curve stays straight while drawing. Example: P1 (0,0) and P2
                // (90,30) give C1 (30,10) and C2 (60,20).
                var chord = P2 - P1;
                C1 = P1 + chord / 3;
                C2 = P1 + chord * 2 / 3;
                CalcBound();
            }
            return this;
        }

        /// <summary>
        /// Finishes after two steps, the start and end clicks listed in Info.
        /// </summary>
        public override bool NextStep(Point p) => NextPathStep(p, 2);

        /// <summary>An end moves with its control point, a control point alone reshapes the curve.</summary>
        public override void DragHandler(Handler handler, Point p)
        {
            // The geometry uses p converted with TransPointToView, but base.DragHandler still
            // receives p unconverted.
            var pTmp = Global.Canvas.TransPointToView(p);
            switch (handler.Type)
            {
                case HandlerTypeEnum.P1:
                    // The control shifts by the end's offset before P1 is overwritten, since pTmp
                    // - P1 needs the old end. This keeps the handle's direction and length at that
                    // end.
                    C1 += pTmp - P1;
                    P1 = pTmp;
                    CalcBound();
                    break;
                case HandlerTypeEnum.P2:
                    C2 += pTmp - P2;
                    P2 = pTmp;
                    CalcBound();
                    break;
                case HandlerTypeEnum.C1:
                    // Each control is normalized relative to its own end: C1 to P1, C2 to P2.
                    C1 = DrawingAsset.NormalizeRadian(P1, pTmp);
                    CalcBound();
                    break;
                case HandlerTypeEnum.C2:
                    C2 = DrawingAsset.NormalizeRadian(P2, pTmp);
                    CalcBound();
                    break;
                case HandlerTypeEnum.Center:
                    Move(pTmp, false, -1);
                    break;
            }
            base.DragHandler(handler, p);
        }
        #endregion

        /// <summary>Stations on the path's ends are moved along when the ends moved.</summary>
        public void RefreshStationsMove()
        {
            // Iterates a snapshot, so StationInfos changing during a station's Move does not break
            // the loop. Any relation other than StartPoint follows P2.
            foreach (var info in StationInfos.ToList())
            {
                var end = info.RelationType == DalmeTo.RelationTypeEnum.StartPoint ? P1 : P2;
                // The 0.01 tolerance skips stations already on their end, sparing a move and a
                // redraw.
                if (info.Station != null && !GeometryHelper.PointEquals(info.Station.KeyPoint, end, 0.01))
                {
                    info.Station.Move(end, true);
                    info.Station.SafeInvalidate();
                }
            }
        }

        #region Property panel, saving and the toolbar
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            PathHelper.addPropertyDetail(collection);
            var pd = collection.PropertyAdd<BezierView, Point>(c => c.P1, CoreHelper.Map("起点"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<BezierView, Point>(c => c.P2, CoreHelper.Map("终点"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<BezierView, Point>(c => c.C1, CoreHelper.Map("控制点1"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<BezierView, Point>(c => c.C2, CoreHelper.Map("控制点2"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            return collection.Map;
        }

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            PathHelper.addSavePropertyDetail(collection);
            // These names are the keys the values are saved under, so renaming one changes the
            // stored key.
            collection.PropertyAdd<BezierView, Point>(c => c.P1, "P1", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<BezierView, Point>(c => c.P2, "P2", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<BezierView, Point>(c => c.C1, "C1", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<BezierView, Point>(c => c.C2, "C2", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<BezierView, bool>(c => c.IsG2Continuous, "IsG2Continuous", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<BezierView, DirectionEnum>(c => c.Direction, "Direction", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }

        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);

        public static SDrawingInfo Info { get; set; } = new SDrawingInfo
        {
            Name = "曲线",
            ControlType = typeof(BezierView),
            ItemType = typeof(Items.Bezier),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(BezierView), "一般元件"),
            ShowNumber = 4,
            Icon = "∿",
            IconSize = 15,
            ClickEvent = (sender, e) => { },
            ParaCreations = new ParaCreationCollection
            {
                Paras = new List<ParaCreation>
                {
                    new ParaCreation("起点", "请点击曲线起点", 0, 0),
                    new ParaCreation("终点", "请点击曲线终点", 1, 0),
                }
            },
        };

        /// <summary>
        /// Static initializers run in text order. PropertyShow must stay above PropertyDetail, and
        /// PropertySave above PropertySaveDetail, or the add methods would receive null.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        #endregion
    }
}
