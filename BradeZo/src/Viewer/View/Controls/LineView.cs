using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using SkiaSharp;
using SkiaSharp.Views.WPF;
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
    /// A straight navigation path from P1 to P2, drawn with two clicks: the first sets P1, the
    /// pointer drags P2 (Shift keeps 45° steps) and the second click ends it. Its ends join the
    /// stations they lie on.
    /// </summary>
    public class LineView : ShapePathView, IPath, IAgvOn, INotifyPropertyChanged, ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing,
        ICanGetViewPosition, ReparseObject, IGPropertyShowInMapOwner, ISimpleSerialize, IMapUnit, ICanRestrictionDevive, IGlobalPropertyOwner
    {
        /// <summary>
        /// The default runs 100 units along +x from the origin; Create and the two-point
        /// constructor both replace it.
        /// </summary>
        Point p1 = new Point(0, 0);
        Point p2 = new Point(100, 0);

        [Copiable(true, true)]
        public Point P1
        {
            get => p1;
            set
            {
                p1 = value;
                OnPropertyChanged(nameof(P1));
            }
        }

        [Copiable(true, true)]
        public Point P2
        {
            get => p2;
            set
            {
                p2 = value;
                OnPropertyChanged(nameof(P2));
            }
        }

        public LineView()
        {
            baseInit();
        }

        public LineView(Point p1, Point p2)
        {
            baseInit();
            P1 = p1;
            P2 = p2;
        }

        public override void baseInit()
        {
            Handlers.Add(new Handler { Type = HandlerTypeEnum.P1 });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.P2 });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Center });
            // PlaceHandlers looks these up by the names "StartPoint" and "EndPoint"; the two
            // Normal points are told apart only by name.
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "StartPoint" });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "EndPoint" });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Center });
        }

        #region Shape
        public override Point GetStartPoint() => P1;
        public override Point GetEndPoint() => P2;
        public override void SetStartPoint(Point point) => P1 = point;
        public override void SetEndPoint(Point point) => P2 = point;

        protected override IPathShape CreateShape() => new System.Geometry.Line(P1.ToVector(), P2.ToVector());

        protected override void PlaceHandlers()
        {
            Handlers[HandlerTypeEnum.P1].Position = P1;
            Handlers[HandlerTypeEnum.P2].Position = P2;
            Handlers[HandlerTypeEnum.Center].Position = Center;
            AttachPoints[AttachPointTypeEnum.Normal, "StartPoint"].Position = P1;
            AttachPoints[AttachPointTypeEnum.Normal, "EndPoint"].Position = P2;
            AttachPoints[AttachPointTypeEnum.Center].Position = Center;
        }

        protected override void TransformPoints(Func<Point, Point> transform)
        {
            P1 = transform(P1);
            P2 = transform(P2);
        }

        protected override Point[] GetPoints() => new[] { P1, P2 };

        protected override void SetPoints(Point[] points)
        {
            // The order is P1 then P2, as GetPoints returns them; with fewer than two entries this
            // throws IndexOutOfRangeException.
            P1 = points[0];
            P2 = points[1];
        }

        protected override Item CreatePiece(float t1, float t2)
        {
            var a = PathShape.Position(t1).ToPoint();
            var b = PathShape.Position(t2).ToPoint();
            // Pieces shorter than 1 unit are dropped and returned as null, so callers must allow
            // for null.
            if (GeometryHelper.Dist(a, b) < 1)
                return null;
            return new Items.Line(a, b);
        }

        protected override SKPath BuildScreenPath()
        {
            var path = new SKPath();
            path.MoveTo(DrawingAsset.ConvertPoint(P1, false));
            path.LineTo(DrawingAsset.ConvertPoint(P2, false));
            return path;
        }
        #endregion

        /// <summary>
        /// The parameter t (0..1) of the point of segment p1p2 nearest p, or -1 when that point is
        /// farther than delta from p.
        /// </summary>
        public static float SearchPoint(Point p, Point p1, Point p2, double delta)
        {
            // Projects p onto the segment. For p1 (0,0), p2 (10,0) and p (4,3), t is 0.4 and the
            // nearest point is (4,0), 3 away; a delta of 2 gives -1.
            var d = p2 - p1;
            double lengthSquared = d.LengthSquared;
            // A zero-length segment gives t = 0, so the test below measures from p1 alone and
            // never divides by zero.
            double t = lengthSquared == 0 ? 0 : Math.Clamp(((p - p1) * d) / lengthSquared, 0, 1);
            var nearest = p1 + d * t;
            return GeometryHelper.Dist(nearest, p) <= delta ? (float)t : -1;
        }

        #region Focus history arrows and the forbidden-vehicle note
        /// <summary>Filled arrowhead of the given size pointing along +x.</summary>
        public static SKPath CreateArrowPath(float size)
        {
            var path = new SKPath();
            path.MoveTo(0, size);
            // 1.732 is about √3, so all three sides are about 2·size long and the head is
            // equilateral; size 4 gives sides of 8.
            path.LineTo(1.732f * size, 0);
            path.LineTo(0, -size);
            path.Close();
            return path;
        }

        /// <summary>Filled arrowhead of the given size pointing along -x.</summary>
        public static SKPath CreateArrowPathInvert(float size)
        {
            var path = new SKPath();
            path.MoveTo(0, size);
            // This mirrors CreateArrowPath, with the tip at -√3·size.
            path.LineTo(-1.732f * size, 0);
            path.LineTo(0, -size);
            path.Close();
            return path;
        }

        /// <summary>
        /// Keep these above the paints: static fields initialise in text order, and the paints read
        /// these in their initialisers.
        /// </summary>
        public static SKPath HistoryDirectionPath = CreateArrowPath(4);
        public static SKPath HistoryDirectionPathInvert = CreateArrowPathInvert(4);

        /// <summary>Arrows stamped along a path in focus view, travelling with the direction.</summary>
        public static SKPaint HistoryDirectionPathPaint = new SKPaint
        {
            Color = new SKColor(0xA8, 0xFF, 0x00),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
            PathEffect = SKPathEffect.Create1DPath(HistoryDirectionPath, 22, 0, SKPath1DPathEffectStyle.Rotate),
        };

        /// <summary>
        /// Create1DPath stamps a head every 22 units from phase 0, turned with the path; Draw uses
        /// this paint for EndToStart so the heads point from P2 back to P1.
        /// </summary>
        public static SKPaint HistoryDirectionPathPaintInvert = new SKPaint
        {
            Color = new SKColor(0xA8, 0xFF, 0x00),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
            PathEffect = SKPathEffect.Create1DPath(HistoryDirectionPathInvert, 22, 0, SKPath1DPathEffectStyle.Rotate),
        };

        /// <summary>The "Forbidden Agvs" note on paths that refuse some vehicles.</summary>
        public static SKPaint pathForbiddenAgvs = new SKPaint
        {
            Color = new SKColor(0xFF, 0x49, 0x6C),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
            TextAlign = SKTextAlign.Center,
            TextSize = 10,
        };

        /// <summary>In focus view the focused path also shows arrows moving in its direction of travel.</summary>
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            base.Draw(canvas, from);
            // Arrows are drawn over the base drawing only when the global focus mode and this
            // path's own FocusView are both on.
            if (Global.Instance.FocusViewMode && FocusView && PathShape != null && GetVisible())
            {
                // The screen path is built again on each call and disposed here.
                using (var path = BuildScreenPath())
                    canvas.DrawPath(path, Direction == DirectionEnum.EndToStart ? HistoryDirectionPathPaintInvert : HistoryDirectionPathPaint);
            }
        }
        #endregion

        #region Drawing with the mouse
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p, isDrawing);
            // Both ends start at the first click, so the line has zero length until the pointer
            // moves.
            P1 = p;
            P2 = p;
            CalcBound();
            return this;
        }

        public override ISDrawing Drawing(Point p)
        {
            // Step 1 follows the first click; at any other step P2 stays as it is.
            if (IsDrawing && DrawingStep == 1)
            {
                P2 = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift ? DrawingAsset.NormalizeRadian(P1, p) : p;
                CalcBound();
            }
            return this;
        }

        /// <summary>
        /// Two clicks finish the line, matching the two ParaCreation steps in Info.
        /// </summary>
        public override bool NextStep(Point p) => NextPathStep(p, 2);

        /// <summary>Drags an end (with 45° steps against the other end while Shift is held) or the whole line.</summary>
        public override void DragHandler(Handler handler, Point p)
        {
            // The handlers use the point converted by TransPointToView, while base.DragHandler
            // still gets the raw p.
            var pTmp = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.P1)
            {
                // Each end is normalised against the other end, which does not move.
                P1 = DrawingAsset.NormalizeRadian(P2, pTmp);
                CalcBound();
            }
            else if (handler.Type == HandlerTypeEnum.P2)
            {
                P2 = DrawingAsset.NormalizeRadian(P1, pTmp);
                CalcBound();
            }
            else if (handler.Type == HandlerTypeEnum.Center)
                Move(pTmp, false, -1);
            base.DragHandler(handler, p);
        }
        #endregion

        #region Relations
        /// <summary>Stations on the path's ends are moved along when the ends moved.</summary>
        public void RefreshStationsMove()
        {
            // ToList copies the infos, so the loop does not depend on StationInfos staying
            // unchanged while stations move.
            foreach (var info in StationInfos.ToList())
            {
                var end = info.RelationType == RelationTypeEnum.StartPoint ? GetStartPoint() : GetEndPoint();
                var station = info.Station;
                // A 0.01 tolerance skips stations already on the end, which spares a move and a
                // redraw.
                if (station != null && !GeometryHelper.PointEquals(station.KeyPoint, end, 0.01))
                {
                    station.Move(end, true);
                    station.SafeInvalidate();
                }
            }
        }
        #endregion

        #region Property panel, saving and the toolbar
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            PathHelper.addPropertyDetail(collection);
            var pd = collection.PropertyAdd<LineView, Point>(c => c.P1, CoreHelper.Map("起点"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<LineView, Point>(c => c.P2, CoreHelper.Map("终点"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            return collection.Map;
        }

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            PathHelper.addSavePropertyDetail(collection);
            // "P1", "P2" and "Direction" are the keys in saved files; files saved under other
            // names would no longer match these.
            collection.PropertyAdd<LineView, Point>(c => c.P1, "P1", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<LineView, Point>(c => c.P2, "P2", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<LineView, DirectionEnum>(c => c.Direction, "Direction", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }

        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);

        public static SDrawingInfo Info { get; set; } = new SDrawingInfo
        {
            Name = "直线",
            ControlType = typeof(LineView),
            ItemType = typeof(Items.Line),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(LineView), "一般元件"),
            ShowNumber = 3,
            Icon = "／",
            IconSize = 15,
            ClickEvent = (sender, e) => { },
            ParaCreations = new ParaCreationCollection
            {
                Paras = new List<ParaCreation>
                {
                    new ParaCreation("起点", "请点击直线起点", 0, 0),
                    new ParaCreation("终点", "请点击直线终点或输入长度", 1, 0)
                    {
                        // A typed length puts the end that far from the start, in the pointer's direction.
                        Action = (para, sdrawing, input) =>
                        {
                            // Empty or non-numeric input leaves the line as drawn.
                            if (string.IsNullOrEmpty(input) || !input.isNumber())
                                return;
                            var line = sdrawing as LineView;
                            // A zero-length line has no direction, so the length is laid along
                            // angle 0. An input of 50 puts P2 50 units from P1.
                            var radian = GeometryHelper.Dist(line.P1, line.P2) > 0 ? GeometryHelper.Radian(line.P1, line.P2) : 0;
                            line.P2 = GeometryHelper.GetPointOnCircle(line.P1, Convert.ToDouble(input), radian);
                            line.CalcBound();
                        }
                    },
                }
            },
        };

        /// <summary>
        /// Keep this above PropertyDetail: static initialisers run in text order, and
        /// addPropertyDetail fills PropertyShow.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        /// <summary>
        /// This must also precede PropertySaveDetail, which fills it.
        /// </summary>
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        #endregion
    }
}
