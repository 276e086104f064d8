/*
 * Base drawing type for map items. It applies per-item overrides for border, fill and alpha. It
 * scales and rotates its geometry through MultiResize, MultiMove and MultiRotate around KeyPoint,
 * and fades paints while focus view is active. Static helpers find other network paths whose start
 * or end lies within 3 of a point, using the map areas the drawing is in and bound intersection as
 * a prefilter. BezierLineRelationDrag builds on them to keep control points of joined curves in
 * line during a drag, and area locks are rebuilt from the drawing's rotated rectangle and
 * registered in the shared RouteHelper.AreaLockCollections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;

namespace BradeZo.Viewer.View;

/// <summary>Base class of everything that is drawn on the map.</summary>
public partial class SDrawing : ISDrawing, System.ComponentModel.INotifyPropertyChanged, ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing, ICanGetViewPosition, ReparseObject, IGPropertyShowInMapOwner, ISimpleSerialize
{
    protected Vector animateKeyPointOffset;
    protected Vector animateOffset;
    protected Vector animateUnitOffset;
    protected double animateUnitRadian;

    public virtual Guid ID
    {
        get => id;
        set => id = value;
    }

    public string TempleteName { get; set; }

    public virtual void SetBorderWidth(double width)
    {
        // Each Set* override raises its flag together with the value and then calls
        // SafeInvalidate, so one call both stores and schedules the change.
        SpecialStrokeWidthFlag = true;
        SpecialStrokeWidth = (float)width;
        SafeInvalidate();
    }

    public virtual void SetBorderColor(string color)
    {
        SpecialColorFlag = true;
        SpecialColor = CoreHelper.ToColor(color);
        SafeInvalidate();
    }

    public virtual void SetFillColor(string color)
    {
        SpecialFillColorFlag = true;
        SpecialFillColor = CoreHelper.ToColor(color);
        SafeInvalidate();
    }

    public virtual void SetForeground(string color)
    {
        // Writes the same fill override as SetFillColor, so whichever of the two is called last
        // wins.
        SpecialFillColorFlag = true;
        SpecialFillColor = CoreHelper.ToColor(color);
        SafeInvalidate();
    }

    /// <summary>
    /// Stays null until the first SetXScale, which stores the width at that moment; later scales
    /// are then relative to that first width and do not compound.
    /// </summary>
    public double? OriginWidth
    {
        get => duf;
        set => duf = value;
    }

    public double? OriginHeight
    {
        get => dug;
        set => dug = value;
    }

    public virtual void SetXScale(double _xscale, ScaleXAnchorEnum anchor = ScaleXAnchorEnum.Center)
    {
        // Worked case: OriginWidth 10, current width 20, _xscale 0.5 gives newWidth 5 and factor
        // 0.25 for MultiResize.
        double oldWidth = Size.Width;
        if (!OriginWidth.HasValue)
        {
            OriginWidth = oldWidth;
        }

        double newWidth = _xscale * OriginWidth.Value;
        double factor = newWidth / oldWidth;
        // DontAnalysis stays raised over the whole resize-and-move pair and is lowered afterwards,
        // also when no anchor branch matches.
        DontAnalysis = true;
        if (anchor == ScaleXAnchorEnum.Center)
        {
            MultiResize(KeyPoint, factor, 1d);
            SafeInvalidate();
        }
        else if (anchor == ScaleXAnchorEnum.Left)
        {
            MultiResize(KeyPoint, factor, 1d);
            // Shifts along x by half the width change read after the resize; shrinking 20 to 5
            // moves by -7.5, and the Right branch uses the opposite sign, +7.5.
            MultiMove(KeyPoint, new Vector((Size.Width - oldWidth) / 2d, 0d));
            SafeInvalidate();
        }
        else if (anchor == ScaleXAnchorEnum.Right)
        {
            MultiResize(KeyPoint, factor, 1d);
            MultiMove(KeyPoint, new Vector((oldWidth - Size.Width) / 2d, 0d));
            SafeInvalidate();
        }

        DontAnalysis = false;
    }

    public virtual void SetYScale(double _yscale, ScaleYAnchorEnum anchor = ScaleYAnchorEnum.Center)
    {
        // Mirrors SetXScale on the y axis: OriginHeight is stored on first use, and Top and Bottom
        // shift by half the height change with opposite signs.
        double oldHeight = Size.Height;
        if (!OriginHeight.HasValue)
        {
            OriginHeight = oldHeight;
        }

        double newHeight = _yscale * OriginHeight.Value;
        double factor = newHeight / oldHeight;
        DontAnalysis = true;
        if (anchor == ScaleYAnchorEnum.Center)
        {
            MultiResize(KeyPoint, 1d, factor);
            SafeInvalidate();
        }
        else if (anchor == ScaleYAnchorEnum.Top)
        {
            MultiResize(KeyPoint, 1d, factor);
            MultiMove(KeyPoint, new Vector(0d, (Size.Height - oldHeight) / 2d));
            SafeInvalidate();
        }
        else if (anchor == ScaleYAnchorEnum.Bottom)
        {
            MultiResize(KeyPoint, 1d, factor);
            MultiMove(KeyPoint, new Vector(0d, (oldHeight - Size.Height) / 2d));
            SafeInvalidate();
        }

        DontAnalysis = false;
    }

    public virtual void SetAngle(double angle, Point? _anchor = default)
    {
        Point anchor = _anchor ?? KeyPoint;
        // Compares the current angle, taken from Radian in degrees, with the target; StdDiff2Angle
        // gives the direction and the size of the turn.
        var (relation, difference) = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle(Radian), angle);
        // NoRotate and Dont leave the geometry and DontAnalysis untouched.
        if (relation == GeometryHelper.AngleRelation.NoRotate || relation == GeometryHelper.AngleRelation.Dont)
        {
            return;
        }

        DontAnalysis = true;
        double radian = GeometryHelper.AngleToRadian(difference);
        // Clockwise_Right rotates by the positive radian and every other relation by the negative
        // one.
        MultiRotate(anchor, relation == GeometryHelper.AngleRelation.Clockwise_Right ? radian : -radian);
        SafeInvalidate();
        DontAnalysis = false;
    }

    public virtual void SetAlpha(double _alpha)
    {
        double alpha = _alpha;
        // Clamps into 0..1, so -0.2 stores 0 and 1.5 stores 1.
        alpha = alpha < 0d ? 0d : alpha;
        alpha = alpha > 1d ? 1d : alpha;
        Alpha = alpha;
        SafeInvalidate();
    }

    public int InnerDepth
    {
        get => innerDepth;
        set
        {
            innerDepth = value;
            // DepthSimple is recomputed from Depth on each write, so it reflects the new inner
            // depth.
            DepthSimple = Depth;
        }
    }

    public string FloorNetName { get; set; }

    public virtual bool KeyInfoChanged(object keyInfo)
    {
        return false;
    }

    public virtual object KeyInfo { get; }

    public virtual void SetKeyInfo(object keyInfoPrev)
    {
    }

    /// <summary>Fades the paint while focus view is active and restores its original alpha afterwards.</summary>
    public void ChangeAlpha(SKPaint paint)
    {
        if (Global.Instance.FocusViewMode && !FocusView)
        {
            // The alpha is recorded only the first time a paint is faded, so repeated calls keep
            // the value from before fading rather than the faded one.
            if (!paintMapping.ContainsKey(paint))
            {
                paintMapping.Add(paint, paint.Color.Alpha);
            }

            paint.Color = paint.Color.WithAlpha(Global.FocusViewAlpha);
        }
        else if (paintMapping.ContainsKey(paint))
        {
            // Restores the recorded alpha but keeps the entry, so the same value is restored again
            // the next time focus view is left.
            byte originalAlpha = paintMapping[paint];
            paint.Color = paint.Color.WithAlpha(originalAlpha);
        }
    }

    public object Tag { get; set; }

    public virtual JObject SimpleSerialize()
    {
        var result = new JObject();
        result.Add(new JProperty("ID", ID));
        result.Add(new JProperty("ModelID", ModelID));
        return result;
    }

    /// <summary>
    /// Guid.Empty stands for a drawing with no model, both here and in SimpleSerialize.
    /// </summary>
    public Guid ModelID => this.Model == null ? Guid.Empty : this.Model.ID;

    public override string ToString()
    {
        // Paths also append their own string form after the type name.
        if (this is IPath path)
        {
            return string.Format("ID: {0}, {1}, {2}", ModelID, GetType().Name, path.ToString());
        }

        return string.Format("ID: {0}, {1}", ModelID, GetType().Name);
    }

    /// <summary>Finds the paths that start or end at the given point near the drawing.</summary>
    public static List<Tuple<IPath, RadianTypeEnum>> GetRelationPath(ISDrawing drawing, Point movePoint)
    {
        // Only paths have ends to match, so any other drawing gets null rather than an empty list.
        if (drawing is not IPath)
        {
            return null;
        }

        // Gathers the map children of every area the drawing lies in; Distinct drops items found
        // through more than one area, and only valid network paths remain.
        var candidates = drawing.InArea
            .SelectMany(x => Global.Instance.AreaList.GetMapChildren(x))
            .Distinct()
            .Where(x => DrawingAsset.GetValidNetwork(x, null))
            .OfType<IPath>();

        var intersecting = new List<IPath>();
        foreach (IPath candidate in candidates)
        {
            // Bound intersection is a cheap prefilter before the endpoint checks.
            if (drawing.Bound.IntersectsWith(candidate.Bound))
            {
                intersecting.Add(candidate);
            }
        }

        var result = new List<Tuple<IPath, RadianTypeEnum>>();
        foreach (IPath other in intersecting)
        {
            if (ReferenceEquals(drawing, other))
            {
                continue;
            }

            // The start point is tested first with a tolerance of 3, so a path with both ends at
            // movePoint is listed once, as Start.
            if (GeometryHelper.PointEquals(other.GetStartPoint(), movePoint, 3d))
            {
                result.Add(new Tuple<IPath, RadianTypeEnum>(other, RadianTypeEnum.Start));
            }
            else if (GeometryHelper.PointEquals(other.GetEndPoint(), movePoint, 3d))
            {
                result.Add(new Tuple<IPath, RadianTypeEnum>(other, RadianTypeEnum.End));
            }
        }

        return result;
    }

    /// <summary>Finds the paths joined to one end of the given path, together with their radian at that end.</summary>
    public static List<(IPath, double?, RadianTypeEnum)> GetRelationPathRadians(IPath path, RelationTypeEnum type)
    {
        var result = new List<(IPath, double?, RadianTypeEnum)>();
        var candidates = path.InArea
            .SelectMany(x => Global.Instance.AreaList.GetMapChildren(x))
            .Distinct()
            .Where(x => DrawingAsset.GetValidNetwork(x, null))
            .OfType<IPath>();
        // StartPoint matches other paths against this path's end point, and EndPoint against its
        // start point.
        Point joint = type == RelationTypeEnum.StartPoint ? path.GetEndPoint() : path.GetStartPoint();

        foreach (IPath other in candidates)
        {
            if (ReferenceEquals(path, other) || !path.Bound.IntersectsWith(other.Bound))
            {
                continue;
            }

            if (GeometryHelper.PointEquals(other.GetStartPoint(), joint, 3d))
            {
                // Carries the other path's radian at the touching end, which may be null.
                result.Add((other, other.StartPointRadian, RadianTypeEnum.Start));
            }
            else if (GeometryHelper.PointEquals(other.GetEndPoint(), joint, 3d))
            {
                result.Add((other, other.EndPointRadian, RadianTypeEnum.End));
            }
        }

        return result;
    }

    public Rect NormalAreaLocksBound { get; set; }

    /// <summary>Recalculates the map cells locked by this drawing.</summary>
    public virtual void CalcAreaLocks()
    {
        // The old locks are copied before the new ones are added, so only the copied ones are
        // removed afterwards.
        var previousLocks = NormalAreaLocks.ToList();
        double width = Size.Width;
        double height = Size.Height;
        var areas = new HashSet<(int, int)>();
        // Collects every grid cell covered by the drawing's rectangle of Size at KeyPoint, rotated
        // by Radian.
        GeometryHelper.RectGetAreas(areas, KeyPoint, width, height, Radian, 0d, 0d, 0d, true);
        foreach (var area in areas)
        {
            var areaLock = new AreaLock(area, this.Model, null) { IsAgvBound = true };
            NormalAreaLocks.Add(areaLock);
        }

        CalcAreaLocksBase(areas);
        if (previousLocks.Count > 0)
        {
            foreach (IAreaLock previous in previousLocks)
            {
                NormalAreaLocks.Remove(previous);
            }
        }

        // The bound is taken after the removal, so it covers only the new locks.
        NormalAreaLocksBound = AreaList.GetBound2(NormalAreaLocks);
    }

    public void CalcAreaLocksBase(HashSet<(int, int)> total)
    {
        // The existing collection for this model is looked up before the new one is added, so the
        // removal at the end drops only the old entry.
        IAreaLockCollection existing = RouteHelper.AreaLockCollections
            .Where(x => x != null && ReferenceEquals(x.Item, this.Model))
            .FirstOrDefault();
        // A new collection is registered only when global area locks are enabled for the model and
        // at least one cell was found; otherwise the old one is removed and none replaces it.
        if (this.Model.EnableAreaLocksInGlobal && total?.Count > 0)
        {
            RouteHelper.AreaLockCollections.Add(new AreaLockCollection(total, this.Model)
            {
                OnlyWithRotate = this.Model.OnlyCollisionWithRotate,
                Network = this.Model.Network,
            });
        }

        RouteHelper.AreaLockCollections.Remove(existing);
    }

    /// <summary>Keeps the control points of joined curves aligned while a curve is dragged.</summary>
    public static void BezierLineRelationDrag(BezierView bezier, Point pIn, Point pPrev, RelationSide side = RelationSide.Both)
    {
        // This first pass handles paths that meet the curve's P2, where C2 is aligned.
        var relations = GetRelationPathRadians(bezier, RelationTypeEnum.StartPoint);
        // The drag offset moves both control points before any alignment is applied.
        Vector offset = pIn - pPrev;
        Point control1 = bezier.C1 + offset;
        Point control2 = bezier.C2 + offset;
        double radian = 0d;
        bool alignedToLine = false;

        if (relations.Count > 0)
        {
            // FirstOrDefault gives a default tuple when no line is joined, so the check treats any
            // non-default field as a found line.
            var lineRelation = relations.FirstOrDefault(x => x.Item1 is LineView);
            if (lineRelation.Item1 != null || lineRelation.Item2.HasValue || lineRelation.Item3 != default)
            {
                alignedToLine = true;
                var line = lineRelation.Item1 as LineView;
                radian = 0d;
                // Which line point comes first depends on which end of the line meets the curve;
                // if neither matches, radian stays 0.
                if (lineRelation.Item3 == RadianTypeEnum.Start)
                {
                    radian = GeometryHelper.Radian(line.P2, line.P1, 0d);
                }
                else if (lineRelation.Item3 == RadianTypeEnum.End)
                {
                    radian = GeometryHelper.Radian(line.P1, line.P2, 0d);
                }

                // C2 keeps its distance from P2 but is turned to the line's direction.
                control2 = GeometryHelper.PointOnCircle(bezier.P2, GeometryHelper.Dist(control2, bezier.P2), radian);
                bezier.C2 = control2;
            }

            foreach (var relation in relations.Where(x => x.Item1 is not LineView).ToList())
            {
                if (relation.Item1 is not BezierView other)
                {
                    continue;
                }

                if (!alignedToLine)
                {
                    // Without a line, the curve's own P2-to-C2 direction is used.
                    radian = GeometryHelper.Radian(bezier.P2, control2, 0d);
                }

                if (relation.Item3 == RadianTypeEnum.Start)
                {
                    // Turning by π puts the joined curve's control point on the opposite side of
                    // the joint, keeping the two tangents in line while the point keeps its own
                    // distance.
                    other.C1 = GeometryHelper.PointOnCircle(other.P1, GeometryHelper.Dist(other.C1, other.P1), radian + Math.PI);
                }
                else if (relation.Item3 == RadianTypeEnum.End)
                {
                    other.C2 = GeometryHelper.PointOnCircle(other.P2, GeometryHelper.Dist(other.C2, other.P2), radian + Math.PI);
                }

                if (!alignedToLine)
                {
                    bezier.C2 = control2;
                }

                // Each changed neighbour refreshes its stations and bound here; the dragged curve
                // does the same after both passes.
                other.RefreshStationsMove();
                other.CalcBound();
            }
        }

        // The second pass repeats the alignment for paths meeting the curve's P1, adjusting C1.
        relations = GetRelationPathRadians(bezier, RelationTypeEnum.EndPoint);
        alignedToLine = false;
        if (relations.Count > 0)
        {
            var lineRelation = relations.FirstOrDefault(x => x.Item1 is LineView);
            if (lineRelation.Item1 != null || lineRelation.Item2.HasValue || lineRelation.Item3 != default)
            {
                alignedToLine = true;
                var line = lineRelation.Item1 as LineView;
                radian = 0d;
                if (lineRelation.Item3 == RadianTypeEnum.Start)
                {
                    radian = GeometryHelper.Radian(line.P2, line.P1, 0d);
                }
                else if (lineRelation.Item3 == RadianTypeEnum.End)
                {
                    radian = GeometryHelper.Radian(line.P1, line.P2, 0d);
                }

                control1 = GeometryHelper.PointOnCircle(bezier.P1, GeometryHelper.Dist(control1, bezier.P1), radian);
                bezier.C1 = control1;
            }

            foreach (var relation in relations.Where(x => x.Item1 is not LineView).ToList())
            {
                if (relation.Item1 is not BezierView other)
                {
                    continue;
                }

                double direction;
                if (alignedToLine)
                {
                    // The line direction is turned by π, the same as a direction taken from C1.
                    direction = radian + Math.PI;
                }
                else
                {
                    // Without a line, the direction comes from P1 toward the already-shifted C1.
                    radian = GeometryHelper.Radian(bezier.P1, control1, 0d);
                    direction = radian + Math.PI;
                }

                if (relation.Item3 == RadianTypeEnum.Start)
                {
                    other.C1 = GeometryHelper.PointOnCircle(other.P1, GeometryHelper.Dist(other.C1, other.P1), direction);
                }
                else if (relation.Item3 == RadianTypeEnum.End)
                {
                    other.C2 = GeometryHelper.PointOnCircle(other.P2, GeometryHelper.Dist(other.C2, other.P2), direction);
                }

                if (!alignedToLine)
                {
                    bezier.C1 = control1;
                }

                other.RefreshStationsMove();
                other.CalcBound();
            }
        }

        // Done last, after both control points have their final positions.
        bezier.RefreshStationsMove();
        bezier.CalcBound();
    }
}
