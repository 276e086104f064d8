using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Navigation;
using BradeZo.View.Widgets;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Color = System.Windows.Media.Color;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// The polygon path's core state: its segment collection, paints, the segment-type buttons
    /// shown while drawing, its ends, the moves applied to all segments, and how a route maps onto
    /// its segments.
    /// </summary>
    public partial class PolygonView
    {
        public PolygonView()
        {
            Polygons = new PolygonCollection(this);
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Center });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Size });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Rotate });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Center });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "StartPoint" });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "EndPoint" });
        }

        /// <summary>The segments, in route order.</summary>
        public PolygonCollection Polygons { get; set; }

        Point dwr, dws;

        /// <summary>Own fill; set through SetFillColor.</summary>
        public Color FillColor { get; set; } = Color.FromArgb(0, 0xFF, 0xFF, 0xFF);

        SKPaint linePaint = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
        SKPaint linePaint2 = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
        SKPaint fillPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
        SKPaint oneDirectionLinePaint = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeCap = SKStrokeCap.Butt, StrokeJoin = SKStrokeJoin.Round };

        #region Segment-type buttons while drawing
        Rect rect_btn1, rect_btn2, rect_btn3;
        const double btn_size = 16;
        const double btn_space = 4;
        bool showBtn => IsDrawing;
        public PolygonInfo.VerbTypeEnum CurrentVerbType { get; set; } = PolygonInfo.VerbTypeEnum.Line;
        public PolygonInfo.VerbTypeEnum CurrentHoverVerbType { get; set; } = PolygonInfo.VerbTypeEnum.None;
        /// <summary>The last press hit a segment-type button.</summary>
        public bool MouseDownFlag { get; set; } = false;
        #endregion

        /// <summary>Analysis after a change waits until changes settle.</summary>
        DelayTask delayTask = new DelayTask(200, true);

        #region Ends
        PathClip FirstClip => Polygons?.Polygons.FirstOrDefault(x => x.Path != null)?.Path as PathClip;
        PathClip LastClip => Polygons?.Polygons.LastOrDefault(x => x.Path != null)?.Path as PathClip;

        public Point StartPoint { get => GetStartPoint(); set => FirstClip?.StartPoint?.SetPoint(value); }
        public Point EndPoint { get => GetEndPoint(); set => LastClip?.EndPoint?.SetPoint(value); }
        public SKPoint SStartPoint { get; set; }

        /// <summary>Appends a path of a chain as a segment (see SCanvas.PathRelation).</summary>
        public void Add(SCanvas.PathRelation.PathRelationItem item) => Polygons.Add(item);

        public override Point GetStartPoint() => FirstClip?.StartPoint?.Point ?? Position;
        public override Point GetEndPoint() => LastClip?.EndPoint?.Point ?? Position;

        public override void SetStartPoint(Point point)
        {
            FirstClip?.StartPoint?.SetPoint(point);
            CalcBound();
        }

        public override void SetEndPoint(Point point)
        {
            LastClip?.EndPoint?.SetPoint(point);
            CalcBound();
        }

        public override double? StartPointRadian => FirstClip?.StartPointRadian;
        public override double? EndPointRadian => LastClip?.EndPointRadian;
        #endregion

        #region Moves of all segments
        /// <summary>Moves the polygon so that its centre lands on pos.</summary>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            Polygons.Move(pos - Center);
            ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>Turns the segments by radian about the centre (the rotate handle passes the step).</summary>
        public override void Rotate(double radian, bool manualMove = false)
        {
            Polygons.Rotate(Center, radian);
            ManualMove = manualMove;
            CalcBound();
        }

        public void RadianChanged(Point center, double radian)
        {
            Polygons.Rotate(center, radian);
            Radian += radian;
            CalcBound();
        }

        public void SizeChanged(Point center, double xscale, double yscale)
        {
            Polygons.Resize(center, xscale, yscale);
            CalcBound();
        }

        /// <summary>
        /// Ends drawing: the segment still following the pointer is dropped, the type buttons go
        /// away and the polygon is measured again; unless silent, its stations are analysed, and an
        /// empty polygon is deleted.
        /// </summary>
        public void Finished(bool silent = false)
        {
            IsDrawing = false;
            var current = Polygons.CurrentPolygon;
            if (current != null && current.Path != null && current.Path.IsDrawing && Polygons.Polygons.Count > 1)
            {
                current.Delete();
                Polygons.Remove(current);
            }
            Polygons.CurrentPolygon = null;
            Polygons.Finished();
            CalcBound();
            if (silent)
                return;
            if (Polygons.Polygons.Count == 0)
                Delete(true);
            else
                Analysis();
        }
        #endregion

        #region Routes on the segments
        /// <summary>
        /// Maps the part of the path a route covers onto the segments: func gets each segment the
        /// part touches, the direction of travel and the part of that segment (its own 0..1); the
        /// result is the union of what func returns.
        /// </summary>
        public Rect RouteLineBaseFunc(object route, double restLength, bool invert, Func<IPathClip, InFromEnum, double, double, Rect> func)
        {
            var range = RouteRange(route, restLength, invert);
            if (range == null || Polygons == null)
                return new Rect();
            var (t1, t2) = range.Value;
            var inFrom = t1 <= t2 ? InFromEnum.Start : InFromEnum.End;
            double lo = Math.Min(t1, t2), hi = Math.Max(t1, t2);
            Rect result = Rect.Empty;
            var clips = Polygons.Polygons.Where(x => x.Path != null).Select(x => x.Path).ToList();
            if (inFrom == InFromEnum.End)
                clips.Reverse();
            foreach (var clip in clips)
            {
                double gs = Polygons.GetRatio(clip, 0), ge = Polygons.GetRatio(clip, 1);
                double a = Math.Max(lo, gs), b = Math.Min(hi, ge);
                if (b <= a || ge <= gs)
                    continue;
                var rect = func(clip, inFrom, (a - gs) / (ge - gs), (b - gs) / (ge - gs));
                result = result.IsEmpty ? rect : Rect.Union(result, rect);
            }
            return result.IsEmpty ? new Rect() : result;
        }

        public Rect RouteLineBaseFunc(RecordRouteLine.PathDirEx2 route, double restLength, Func<IPathClip, InFromEnum, double, double, Rect> func)
            => RouteLineBaseFunc(route, restLength, false, func);

        public SKPath GetRoutePath(RouteLineInfo info, object route, double restLength, bool invert)
        {
            var result = new SKPath();
            RouteLineBaseFunc(route, restLength, invert, (clip, inFrom, ratio1, ratio2) =>
            {
                using (var part = clip.GetRoutePath(info, inFrom, ratio1, ratio2))
                {
                    if (part != null)
                        result.AddPath(part);
                }
                return new Rect();
            });
            return result;
        }

        public (List<PathShapeType> shapes, Rect bound) GetRouteBound(object route, double restLength = -1, bool invert = false)
        {
            var shapes = new List<PathShapeType>();
            var bound = RouteLineBaseFunc(route, restLength, invert, (clip, inFrom, ratio1, ratio2) =>
            {
                shapes.Add(new PathShapeType { Path = this, PathS = clip.PathShape, Clip = clip });
                return clip.GetRouteBound(inFrom, ratio1, ratio2, _ => { });
            });
            return (shapes, bound);
        }
        #endregion
    }

    /// <summary>Comparisons of ratios with a tolerance.</summary>
    internal static class FloatExtensions
    {
        public static bool Nearly(this float value, float target, float tolerance) => Math.Abs(value - target) <= tolerance;
    }
}
