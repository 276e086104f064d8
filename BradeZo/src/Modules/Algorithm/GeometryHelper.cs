/*
 * Turns rotated rectangles and line segments into sets of integer grid cells, and holds many
 * plane-geometry helpers: angle normalisation and differences, point and rectangle comparison and
 * bounds, cubic Bezier sampling and curvature, curve length measured with SkiaSharp paths, and
 * spline-to-Bezier conversion. For collision cells, RectRotateGetAreas calls RectGetAreas once per
 * rotation step, and RectGetAreas calls GetLineSegmentAreas3 once per rectangle edge. Each of
 * these both adds cells to a HashSet the caller passes in and returns them as a list, so one set
 * can gather cells over many calls. Cell size is read from Global.Instance.CollisionAreaSize on
 * every call. BezierG2Continuous builds eight transition points, and GenerateG2Bezier turns those
 * points into two Bezier items and adds them to Global.Instance.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Solar;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics.Metrics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using Size = System.Windows.Size;
using Pen = System.Windows.Media.Pen;

namespace BradeZo.Modules.Algorithm;

/// <summary>
/// Static extension and helper methods. Almost all of them are pure calculations on their
/// arguments. The exceptions are the cell methods, which read the global cell size,
/// BezierG2Continuous, which reads the global radius setting, and GenerateG2Bezier, which adds
/// items to the global map.
/// </summary>
public static class GeometryHelper
{
    #region QueryMapHelper
    /// <summary>
    /// Collects the cells swept by a rectangle that turns in place about center. Only the relations
    /// Anticlockwise_Left and Clockwise_Right turn; any other relation gives only the current
    /// rectangle. Clockwise adds the step to the angle and anticlockwise subtracts it. For example,
    /// rotateRadian of 75° adds the start pose, intermediate poses at 30° and 60°, and then the
    /// exact final pose at 75°. The list can hold duplicate cells; deduplication happens only in
    /// the HashSet when addHash is true.
    /// </summary>
    public static List<(int, int)> RectRotateGetAreas(HashSet<(int, int)> ret, BradeZo.Model.Interface.IAgv agv, double palletRadian, bool rotateWith, Point center, double width, double height, double radian, AngleRelation relation, double rotateRadian, double radianWork = 0.0, double offsetH = 0, double offsetV = 0, bool addHash = true)
    {
        var results = new List<(int, int)>();
        // The sweep advances in fixed 30° steps, converted to radians.
        var rotateStep = AngleToRadian(30.0);
        //转弯需要根据角度关系和旋转角度划区域,重构矩形
        if (relation == AngleRelation.Anticlockwise_Left || relation == AngleRelation.Clockwise_Right)
        {
            var rotateRadianAbs = Math.Abs(rotateRadian);
            var radianTmp = radian;
            var palletRadianTmp = palletRadian;
            //先叠加原始角度的
            results.AddRange(RectGetAreas(ret, center, width, height, radian, radianWork, offsetH, offsetV, addHash));
            while (rotateRadianAbs > 0) 
            {
                // Stops when a full step would overshoot the requested rotation. The remainder is
                // covered by the exact final pose added after the loop.
                if(rotateRadianAbs - rotateStep < 0) break;

                if (relation == AngleRelation.Clockwise_Right)
                {
                    radianTmp += rotateStep;
                    // The pallet angle follows the body only when rotateWith is set; otherwise the
                    // cargo cells keep the starting pallet angle.
                    if (rotateWith) palletRadianTmp += rotateStep;
                }
                else if (relation == AngleRelation.Anticlockwise_Left)
                {
                    radianTmp -= rotateStep;
                    if (rotateWith) palletRadianTmp -= rotateStep;
                }

                results.AddRange(RectGetAreas(ret, center, width, height, radianTmp, radianWork, offsetH, offsetV, addHash));
                // Cargo cells come from Agv.CargoAreasLockArea and are added only for the
                // intermediate poses, not for the start pose or the final pose.
                results.AddRange(BradeZo.Items.Agv.CargoAreasLockArea(ret, agv, palletRadianTmp, center, addHash));
                rotateRadianAbs -= rotateStep;
            }
            // The final pose uses the exact total, radian ± |rotateRadian|, so a rotation that is
            // not a multiple of 30° still ends on its target angle.
            if (relation == AngleRelation.Clockwise_Right) results.AddRange(RectGetAreas(ret, center, width, height, radian + Math.Abs(rotateRadian), radianWork, offsetH, offsetV, addHash));
            else if (relation == AngleRelation.Anticlockwise_Left) results.AddRange(RectGetAreas(ret, center, width, height, radian - Math.Abs(rotateRadian), radianWork, offsetH, offsetV, addHash));
        
        }
        else results.AddRange(RectGetAreas(ret, center, width, height, radian, radianWork, offsetH, offsetV, addHash));
        
        return results;
    }
    /// <summary>
    /// Collects the cells along the outline of a rotated rectangle; interior cells are not
    /// included. Each corner is found as a point on the circumscribed circle, at the corner's own
    /// angle plus radian + radianWork + π/2. The centre is first moved by the rotated offset
    /// (offsetH, offsetV). The corners are then joined in perimeter order, and each edge is sampled
    /// by GetLineSegmentAreas3.
    /// </summary>
    public static List<(int, int)> RectGetAreas(HashSet<(int, int)> total, Point center, double width, double height, double radian, double radianWork = 0.0, double offsetH = 0, double offsetV = 0, bool addHash = true)
    {
        var results = new List<(int, int)>();
        //外接圆半径
        var outerRadius = Math.Sqrt(width * width + height * height) / 2;
        // The corner angle comes from Radian on the unrotated corner, which lies in [0, 2π).
        // Example: width 4 and height 2 give the corner (2, -1) at atan(-0.5) + 2π ≈ 5.82 rad, on
        // a circle of radius √20/2 ≈ 2.24.
        var p1Radian = Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p2Radian = Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p3Radian = Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p4Radian = Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
        var offsetDist = Math.Sqrt(offsetH * offsetH + offsetV * offsetV);
        // This is the direction from the offset point back to the origin, i.e. the direction of
        // (-offsetH, -offsetV). Here it is rotated by radian − radianWork − π/2, whereas the
        // corners use + radianWork.
        var offsetAngle = Radian(new Point(offsetH, offsetV), new Point(0, 0), 0);
        var offsetAngle2 = offsetAngle + (radian - radianWork) - Math.PI / 2;
        Vector offsetVector = new Vector(offsetDist * Math.Cos(offsetAngle2), offsetDist * Math.Sin(offsetAngle2));
        var centerNew = center + offsetVector;
        // The assignment is crossed on purpose. The corner (-w/2,-h/2) becomes p1, (w/2,-h/2)
        // becomes p2, (w/2,h/2) becomes p3 and (-w/2,h/2) becomes p4. The consecutive pairs p1–p2,
        // p2–p3, p3–p4 and p4–p1 therefore trace the sides and never a diagonal.
        var p1 = PointOnCircle(centerNew, outerRadius, p3Radian);
        var p2 = PointOnCircle(centerNew, outerRadius, p1Radian);
        var p3 = PointOnCircle(centerNew, outerRadius, p2Radian);
        var p4 = PointOnCircle(centerNew, outerRadius, p4Radian);
        results.AddRange(GetLineSegmentAreas3(total, p1, p2, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p2, p3, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p3, p4, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p4, p1, addHash));

        return results;
    }
    /// <summary>
    /// Uses the same corner and offset calculation as RectGetAreas but marks only the cells under
    /// the four corners.
    /// </summary>
    public static List<(int, int)> RectGetAreasFourPoint(HashSet<(int, int)> total, Point center, double width, double height, double radian,double radianWork = 0.0, double offsetH = 0, double offsetV = 0, bool addHash = true)
    {
        var results = new List<(int, int)>();
        //外接圆半径
        var outerRadius = Math.Sqrt(width * width + height * height) / 2;
        var p1Radian = Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p2Radian = Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p3Radian = Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p4Radian = Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
        var offsetDist = Math.Sqrt(offsetH * offsetH + offsetV * offsetV);
        var offsetAngle = Radian(new Point(offsetH, offsetV), new Point(0, 0), 0);
        var offsetAngle2 = offsetAngle + (radian - radianWork) - Math.PI / 2;
        Vector offsetVector = new Vector(offsetDist * Math.Cos(offsetAngle2), offsetDist * Math.Sin(offsetAngle2));
        var centerNew = center + offsetVector;
        var p1 = PointOnCircle(centerNew, outerRadius, p3Radian);
        var p2 = PointOnCircle(centerNew, outerRadius, p1Radian);
        var p3 = PointOnCircle(centerNew, outerRadius, p2Radian);
        var p4 = PointOnCircle(centerNew, outerRadius, p4Radian);
        // A zero-length segment still gives n = 1 and two identical samples, so each corner cell
        // appears twice in the returned list.
        results.AddRange(GetLineSegmentAreas3(total, p1, p1, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p2, p2, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p3, p3, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p4, p4, addHash));

        return results;
    }
    /// <summary>
    /// Same corners as RectGetAreas, but only the edges p1–p2 and p3–p4, which are the two sides
    /// that run along the width before rotation.
    /// </summary>
    public static List<(int, int)> RectGetAreasTwoSide1(HashSet<(int, int)> total, Point center, double width, double height, double radian, double radianWork = 0.0, double offsetH = 0, double offsetV = 0, bool addHash = true)
    {
        var results = new List<(int, int)>();
        //外接圆半径
        var outerRadius = Math.Sqrt(width * width + height * height) / 2;
        var p1Radian = Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p2Radian = Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p3Radian = Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p4Radian = Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
        var offsetDist = Math.Sqrt(offsetH * offsetH + offsetV * offsetV);
        var offsetAngle = Radian(new Point(offsetH, offsetV), new Point(0, 0), 0);
        var offsetAngle2 = offsetAngle + (radian - radianWork) - Math.PI / 2;
        Vector offsetVector = new Vector(offsetDist * Math.Cos(offsetAngle2), offsetDist * Math.Sin(offsetAngle2));
        var centerNew = center + offsetVector;
        var p1 = PointOnCircle(centerNew, outerRadius, p3Radian);
        var p2 = PointOnCircle(centerNew, outerRadius, p1Radian);
        var p3 = PointOnCircle(centerNew, outerRadius, p2Radian);
        var p4 = PointOnCircle(centerNew, outerRadius, p4Radian);
        results.AddRange(GetLineSegmentAreas3(total, p1, p2, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p3, p4, addHash));

        return results;
    }

    /// <summary>
    /// Same corners as RectGetAreas, but only the edges p2–p3 and p4–p1, which are the two sides
    /// that run along the height before rotation.
    /// </summary>
    public static List<(int, int)> RectGetAreasTwoSide2(HashSet<(int, int)> total, Point center, double width, double height, double radian, double radianWork = 0.0, double offsetH = 0, double offsetV = 0, bool addHash = true)
    {
        var results = new List<(int, int)>();
        //外接圆半径
        var outerRadius = Math.Sqrt(width * width + height * height) / 2;
        var p1Radian = Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p2Radian = Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p3Radian = Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
        var p4Radian = Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
        var offsetDist = Math.Sqrt(offsetH * offsetH + offsetV * offsetV);
        var offsetAngle = Radian(new Point(offsetH, offsetV), new Point(0, 0), 0);
        var offsetAngle2 = offsetAngle + (radian - radianWork) - Math.PI / 2;
        Vector offsetVector = new Vector(offsetDist * Math.Cos(offsetAngle2), offsetDist * Math.Sin(offsetAngle2));
        var centerNew = center + offsetVector;
        var p1 = PointOnCircle(centerNew, outerRadius, p3Radian);
        var p2 = PointOnCircle(centerNew, outerRadius, p1Radian);
        var p3 = PointOnCircle(centerNew, outerRadius, p2Radian);
        var p4 = PointOnCircle(centerNew, outerRadius, p4Radian);
        results.AddRange(GetLineSegmentAreas3(total, p2, p3, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p4, p1, addHash));

        return results;
    }

    /// <summary>
    /// Outline cells for a rectangle rotated by radian alone, with no radianWork and no centre
    /// offset.
    /// </summary>
    public static List<(int, int)> RectGetAreasSimple(HashSet<(int, int)> total, Point center, double width, double height, double radian, bool addHash = true)
    {
        List<(int, int)> results = new List<(int, int)>();
        //外接圆半径
        var outerRadius = Math.Sqrt(width * width + height * height) / 2;
        var p1Radian = Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + Math.PI / 2;
        var p2Radian = Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + Math.PI / 2;
        var p3Radian = Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + Math.PI / 2;
        var p4Radian = Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + Math.PI / 2;
        var centerNew = center;
        var p1 = PointOnCircle(centerNew, outerRadius, p3Radian);
        var p2 = PointOnCircle(centerNew, outerRadius, p1Radian);
        var p3 = PointOnCircle(centerNew, outerRadius, p2Radian);
        var p4 = PointOnCircle(centerNew, outerRadius, p4Radian);
        results.AddRange(GetLineSegmentAreas3(total, p1, p2, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p2, p3, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p3, p4, addHash));
        results.AddRange(GetLineSegmentAreas3(total, p4, p1, addHash));

        return results;
    }
    /// <summary>
    /// Marks cells along the segment P1–P2 in ret, converting the scaled coordinates with
    /// AreaList.GetExpandNumber. It returns nothing itself.
    /// </summary>
    public static void GetLineSegmentAreas(HashSet<(int, int)> ret, Point P1, Point P2)
    {
        var unit = Global.Instance.CollisionAreaSize;
        // A zero cell size would divide by zero below, so nothing is added.
        if(unit == 0) return;
        var P4X = P2.X - P1.X;
        var P4Y = P2.Y - P1.Y;
        var dist = Dist(P1, P2);
        // n is the number of steps. The step is the segment length divided by n, so for segments
        // of at least 0.75 cell it lies between 0.75 and 1.5 cells. Example: unit 100 and length
        // 500 give n = 6, a step of 83.3, and seven samples, with both endpoints included.
        var n = (int)(dist / (unit * 0.75));
        n = n == 0 ? 1 : n;
        var incrX = P4X / n / unit;
        var incrY = P4Y / n / unit;
        var line1PosXInc = P1.X / unit;
        var line1PosYInc = P1.Y / unit;
        for (int i = 0; i <= n; i++)
        {
            var x = BradeZo.Model.Navigation.AreaList.GetExpandNumber(line1PosXInc + incrX * i);
            var y = BradeZo.Model.Navigation.AreaList.GetExpandNumber(line1PosYInc + incrY * i);
            ret.Add((x, y));
        }
        return;
    }

    /// <summary>
    /// Same sampling as GetLineSegmentAreas, but it maps each sample to a cell index itself and
    /// always returns the cells as a list. The cells are written into ret only when addHash is
    /// true, and a null ret is allowed.
    /// </summary>
    public static List<(int, int)> GetLineSegmentAreas3(HashSet<(int, int)> ret, Point P1, Point P2,bool addHash = true)
    {
        List<(int, int)> results = new List<(int, int)>();
        var unit = Global.Instance.CollisionAreaSize;
        // A zero cell size gives an empty list, and nothing is added to ret.
        if (unit == 0) return results;
        var P4X = P2.X - P1.X;
        var P4Y = P2.Y - P1.Y;
        var dist = Dist(P1, P2);
        var n = (int)(dist / (unit * 0.75));
        n = n == 0 ? 1 : n;
        var incrX = P4X / n / unit;
        var incrY = P4Y / n / unit;
        var line1PosXInc = P1.X / unit;
        var line1PosYInc = P1.Y / unit;
        for (int i = 0; i <= n; i++)
        {
            var xt = line1PosXInc + incrX * i;
            var yt = line1PosYInc + incrY * i;
            // Maps a scaled coordinate to a cell index: truncation for values ≥ 0, truncation
            // minus one below zero. For example 2.7 → 2, -0.3 → -1, and an exact -2.0 → -3.
            var x = xt >= 0 ? (int)xt : (int)xt - 1;
            var y = yt >= 0 ? (int)yt : (int)yt - 1;
            if(addHash) ret?.Add((x, y));
            results.Add((x, y));
        }
        return results;
    }

    /// <summary>
    /// Compares the hash codes of the tuples, not the tuples themselves. It checks every pair and
    /// returns true at the first equal code. The cost is |l1|·|l2|, and the lazy lh2 projection is
    /// enumerated again for each element of l1.
    /// </summary>
    public static bool IsIntersect(this HashSet<(int, int)> l1, HashSet<(int, int)> l2)
    {
        
        var lh1 = l1.Select(x => x.GetHashCode());
        var lh2 = l2.Select(x => x.GetHashCode());
        foreach (var a in lh1)
        {
            foreach (var b in lh2)
            {
                if (a == b) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false when either collection is null. Otherwise it keeps only the cells of first
    /// that lie inside bound, with all four edges inclusive. Item1 is tested against Left/Right and
    /// Item2 against Top/Bottom. Each kept cell is then compared exactly against every cell in
    /// self.
    /// </summary>
    public static bool IntersectAny(this ICollection<(int, int)> first, ICollection<(int, int)> self, Rect bound)
    {
        if (first == null || self == null) return false;
        var candidates = new List<(int, int)>();
        foreach (var f in first)
        {
            if (f.Item1 >= bound.Left && f.Item1 <= bound.Right &&
                f.Item2 >= bound.Top && f.Item2 <= bound.Bottom)
                candidates.Add(f);
        }
        // When no cell of first is inside bound, the method returns without scanning self.
        if (candidates.Count() == 0) return false;
        foreach (var f in candidates)
        {
            foreach (var s in self)
            {
                if (f.Item1 == s.Item1 && f.Item2 == s.Item2)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same hash-code pairwise test as the HashSet overload, with a List as the second operand.
    /// </summary>
    public static bool IsIntersect(this HashSet<(int, int)> l1, List<(int, int)> l2)
    {
        var lh1 = l1.Select(x => x.GetHashCode());
        var lh2 = l2.Select(x => x.GetHashCode());
        foreach (var a in lh1)
        {
            foreach (var b in lh2)
            {
                if (a == b) return true;
            }
        }
        return false;
    }
    #endregion
    /// <summary>
    /// Sum of the absolute axis differences. For example (0,0) and (3,4) give 7.
    /// </summary>
    public static double Manhatten(this System.Windows.Point p1, System.Windows.Point p2)
    {
        return Math.Abs(p1.X - p2.X) + Math.Abs(p1.Y - p2.Y);
    }
    /// <summary>
    /// Smallest axis-aligned rectangle covering both inputs, built from the minimum left/top and
    /// the maximum right/bottom edges. Unlike CombineRect, it does not skip zero-size rectangles.
    /// </summary>
    public static Rect Combine(this Rect rect, Rect rect2)
    {
        double x = (rect.X < rect2.X) ? rect.X : rect2.X;
        double maxX = ((rect.X + rect.Width) > (rect2.X + rect2.Width)) ? (rect.X + rect.Width) : (rect2.X + rect2.Width);
        double y = (rect.Y < rect2.Y) ? rect.Y : rect2.Y;
        double maxY = ((rect.Y + rect.Height) > (rect2.Y + rect2.Height)) ? (rect.Y + rect.Height) : (rect2.Y + rect2.Height);
        return new Rect(x, y, maxX - x, maxY - y);
    }
    /// <summary>
    /// Bounding rectangle of every rectangle whose width or height is non-zero. A null list, an
    /// empty list, or a list of only 0×0 rectangles gives Rect(0,0,0,0).
    /// </summary>
    public static Rect CombineRect(this List<Rect> rects)
    {
        if (rects == null || rects.Count == 0) return new Rect(0, 0, 0, 0);
        double x = double.MaxValue;
        double maxX = double.MinValue;
        double y = double.MaxValue;
        double maxY = double.MinValue;
        bool flagValue = false;
        foreach (var rect in rects)
        {
            // A rectangle is skipped only when both width and height are zero. A zero-width
            // rectangle with some height still widens the result.
            if (rect.Width == 0 && rect.Height == 0) continue;
            x = (rect.X < x) ? rect.X : x;
            maxX = ((rect.X + rect.Width) > maxX) ? (rect.X + rect.Width) : maxX;
            y = (rect.Y < y) ? rect.Y : y;
            maxY = ((rect.Y + rect.Height) > maxY) ? (rect.Y + rect.Height) : maxY;
            flagValue = true;
        }
        if (!flagValue || x == double.MaxValue|| maxX == double.MinValue||y == double.MaxValue || maxY == double.MinValue) return new Rect(0, 0, 0, 0);
        return new Rect(x, y, maxX - x, maxY - y);
    }
    /// <summary>
    /// Bounding rectangle of the points. An empty list gives Rect(0,0,0,0), and a single point
    /// gives a zero-size rectangle at that point.
    /// </summary>
    public static Rect CombinePoints(this List<Point> points)
    {
        double x = double.MaxValue;
        double maxX = double.MinValue;
        double y = double.MaxValue;
        double maxY = double.MinValue;
        bool flagValue = false;
        foreach (var point in points)
        {
            x = (point.X < x) ? point.X : x;
            maxX = (point.X > maxX) ? point.X : maxX;
            y = (point.Y < y) ? point.Y : y;
            maxY = (point.Y > maxY) ? point.Y : maxY;
            flagValue = true;
        }
        if (!flagValue || x == double.MaxValue || maxX == double.MinValue || y == double.MaxValue || maxY == double.MinValue) return new Rect(0, 0, 0, 0);
        return new Rect(x, y, maxX - x, maxY - y);
    }
    /// <summary>
    /// 圆心
    /// </summary>
    /// <param name="center"></param>
    /// <param name="radius"></param>
    /// <param name="radian"></param>
    /// <returns></returns>
    public static Point GetPointOnCircle(this Point center, double radius, double radian)
    {
        // The angle is measured from +X toward +Y.
        return new Point(center.X + radius * Math.Cos(radian), center.Y + radius * Math.Sin(radian));
    }
    public static Point GetPointOnCircle(this SKPoint center, double radius, double radian)
    {
        // The float SKPoint coordinates are widened to double, and the result is a WPF Point.
        return new Point(center.X + radius * Math.Cos(radian), center.Y + radius * Math.Sin(radian));
    }
    /// <summary>
    /// 获得矩形中心点
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static Point GetCenter(this Rect rect)
    {
        return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
    }

    /// <summary>
    /// 弧度自动吸附
    /// </summary>
    /// <param name="srcRadian"></param>
    /// <param name="radian"></param>
    /// <param name="allowance">容差</param>
    /// <returns></returns>
    public static double AttachRadian(double srcRadian, double radian,double allowance)
    {
        // Snaps srcRadian to the nearest multiple of radian when it lies within allowance of
        // either neighbouring multiple; otherwise it is returned unchanged. Example: src 1.55,
        // radian π/2 and allowance 0.05 give left = 1.55 and right ≈ 0.021 < 0.05, so the result
        // is round(0.987)·π/2 ≈ 1.571.
        double radianRe = 0;
        // Math.Floor keeps left in [0, radian) for negative inputs as well.
        var left = srcRadian - Math.Floor(srcRadian / radian) * radian;
        var right = radian - left;
        var num = Math.Round(srcRadian / radian);
        if(left < allowance || right < allowance ) radianRe = num * radian;
        else radianRe = srcRadian;
        return radianRe;
    }

    public static double CalcTriangleArea(Point A, Point B, Point C)
    {
        // Heron's formula from the three side lengths. For nearly collinear points, rounding can
        // push the product slightly below zero, and Math.Sqrt then gives NaN; CalcTriangleArea2
        // needs no square root.
        var a = Dist(A, B);
        var b = Dist(B, C);
        var c = Dist(A, C);
        var p = (a + b + c)/2;
        return Math.Sqrt(p * (p - a) * (p - b) * (p - c));
    }
    public static double CalcTriangleArea2(Point A, Point B, Point C)
    {
        // Half the absolute cross product (shoelace form). Example: A(0,0), B(4,0), C(0,3) give |0
        // + (0 − 12) + 0| / 2 = 6.
        return Math.Abs(B.X * A.Y - A.X * B.Y + (C.X * B.Y - B.X * C.Y) + (A.X * C.Y - C.X * A.Y)) / 2;
    }

    public static double Dist(this Point pt0, Point pt1)
    {
        return Math.Sqrt((pt1.X - pt0.X) * (pt1.X - pt0.X) + (pt1.Y - pt0.Y) * (pt1.Y - pt0.Y));
    }
    public static double Dist(System.Numerics.Vector2 pt0, System.Numerics.Vector2 pt1)
    {
        // The float differences and squares are computed in float precision; only the square root
        // is taken in double.
        return Math.Sqrt((pt1.X - pt0.X) * (pt1.X - pt0.X) + (pt1.Y - pt0.Y) * (pt1.Y - pt0.Y));
    }
    public static double Dist2(Point pt0, Point pt1)
    {
        // Squared distance; it avoids the square root when only distances are compared.
        return (pt1.X - pt0.X) * (pt1.X - pt0.X) + (pt1.Y - pt0.Y) * (pt1.Y - pt0.Y);
    }

    /// <summary>
    /// 获取线段的弧度
    /// </summary>
    /// <param name="p1">线段起点</param>
    /// <param name="p2">线段终点</param>
    /// <param name="angle">为0，则不吸附角度，其他则以该参为基准进行角度吸附</param>
    /// <returns></returns>
    public static double Radian(System.Numerics.Vector2 p1, System.Numerics.Vector2 p2, double angle = 0)
    {
        // Converts the float vectors to Points and uses the Point overload, including its snapping
        // rule.
        return Radian(new Point(p1.X, p1.Y), new Point(p2.X, p2.Y), angle);
    }

    /// <summary>
    /// Direction of p1→p2 in [0, 2π) when angle is 0. Vertical pairs return early, as 3π/2 when p2
    /// has the smaller Y and π/2 when it has the larger one. Coincident points return 0. The early
    /// return skips snapping.
    /// </summary>
    public static double Radian(this Point p1, Point p2, double angle = 0)
    {
        if (p1.X == p2.X)
        {
            if (p1.Y > p2.Y) return Math.PI * 3 / 2;
            else if (p1.Y < p2.Y) return Math.PI * 1 / 2;
            else return 0;//两点重合
        }
        var t1 = p2.X - p1.X;
        var t2 = p2.Y - p1.Y;
        var radian = Math.Atan(t2 / t1);
        // Math.Atan only covers (-π/2, π/2). Leftward vectors are moved by π and down-right
        // vectors by 2π. Example: (0,0)→(-1,-1) gives atan(1) + π = 5π/4.
        if (t1 < 0) radian += Math.PI;
        if (t1 > 0 && t2 < 0) radian += Math.PI * 2;
        if (angle != 0)
        {
            // Snapping rounds to the nearest multiple of angle, so the result can equal 2π. For
            // example 6.2 snapped to π/2 gives round(3.95)·π/2 = 2π.
            var num = Math.Round(radian / angle);
            radian = angle * num;
        }
        return radian;
    }

    /// <summary>
    /// 求以某点（圆心）为圆心，半径为R的圆上的点(angle为弧度)
    /// </summary>
    public static Point PointOnCircle(this Point center, double radius, double angle)
    {
        // Point at distance radius from center, in direction angle measured from +X toward +Y.
        return new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle));
    }
    /// <summary>
    /// 求过两点值固定半径的圆心
    /// </summary>
    /// <returns></returns>
    public static Point GetCircleCenterPoint(Point start, Point end, double radius)
    {
        // Finds a centre at distance radius from both start and end. Only one of the two
        // mirror-image solutions is returned.
        double d = Dist(start, end);
        if (start.X == end.X && start.Y == end.Y) return new Point(double.NaN, double.NaN); //两个点是同一个无法确定圆心
        // The midpoint is chosen only when radius equals half the chord exactly. A smaller radius
        // leaves a negative value under the square roots below, which gives NaN.
        if (radius == d / 2) return new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
        else if (start.X == end.X)
        {
            // Vertical chord: the centre lies on the horizontal line through the chord midpoint,
            // on the side of larger X.
            var x = start.X + Math.Sqrt(radius * radius - ((start.Y - end.Y) / 2) * ((start.Y - end.Y) / 2));
            return new Point(x, (start.Y + end.Y) / 2);
        }
        else
        {
            // Points equidistant from start and end satisfy x = c − k·y. Putting this into the
            // circle about start gives the quadratic A·y² + B·y + C = 0, and only the + root is
            // taken.
            double c = (end.Y * end.Y - start.Y * start.Y + end.X * end.X - start.X * start.X) / ((end.X - start.X) * 2);
            double k = (end.Y - start.Y) / (end.X - start.X);
            double A = k * k + 1;
            double B = 2 * k * start.X - 2 * k * c - 2 * start.Y;
            double C = start.X * start.X - 2 * start.X * c + c * c + start.Y * start.Y - radius * radius;
            double y = (-1 * B + Math.Sqrt(B * B - 4 * A * C)) / (2 * A);
            double x = c - k * y;
            return new Point(x, y);
        }
    }
    /// <summary>
    /// 计算弧度差
    /// </summary>
    public static double StdDiff(this double radian1, double radian2)
    {
        // Smallest absolute angular gap in [0, π]. Example: 0.1 and 6.2 give 6.1, which exceeds π,
        // so the result is 2π − 6.1 ≈ 0.18.
        var ret = Math.Abs(radian1 - radian2) % (Math.PI * 2);
        if (ret > Math.PI) ret = Math.PI * 2 - ret;
        return ret;
    }

    public static double StdDiffAngle(this double angle1, double angle2)
    {
        // Degree version, giving [0, 180]. For example 350 and 10 give 340, reported as 20.
        var ret = Math.Abs(angle1 - angle2) % 360;
        if (ret > 180) ret = 360 - ret;
        return ret;
    }

    /// <summary>
    /// Returns the short-way gap in degrees together with a turn direction. Turning from angle1 to
    /// angle2 by increasing the angle gives Clockwise_Right, and by decreasing it gives
    /// Anticlockwise_Left. Example: 350 → 10 has a raw gap of 340, so it wraps to 20 with
    /// Clockwise_Right; 10 → 350 gives 20 with Anticlockwise_Left.
    /// </summary>
    public static (AngleRelation angleRelation, double angle) StdDiff2Angle(this double angle1, double angle2)
    {
        while(angle1 < 0) 
        {
            angle1 += 360;
        }
        while(angle2 < 0) 
        {
            angle2 += 360;
        }
        // Only values above 360 are reduced, after the loops above have lifted negatives into
        // range.
        angle1 = angle1 > 360? angle1 % 360 : angle1;
        angle2 = angle2 > 360? angle2 % 360: angle2;
        var ret = Math.Abs(angle1 - angle2) % 360;
        if (ret > 180)
        {
            ret = 360 - ret;
            // When the gap wraps past 180, the short way runs opposite to the raw comparison, so
            // the directions are swapped compared with the else branch.
            if (angle1 < angle2) return (AngleRelation.Anticlockwise_Left, ret);
            else if (angle1 == angle2) return (AngleRelation.NoRotate, ret);
            else if (angle1 > angle2) return (AngleRelation.Clockwise_Right, ret);
        }
        else
        {
            if (angle1 < angle2) return (AngleRelation.Clockwise_Right, ret);
            else if (angle1 == angle2) return (AngleRelation.NoRotate, ret);
            else if (angle1 > angle2) return (AngleRelation.Anticlockwise_Left, ret);
        }
        // Reached only when none of the comparisons hold, as with a NaN input, which gives
        // NoRotate with a NaN gap.
        return (AngleRelation.NoRotate, ret);
    }

    public static double StdDiff(this double? radian1, double? radian2)
    {
        // A missing angle gives NaN instead of throwing.
        if (radian1 == null || radian2 == null) return double.NaN;
        else return StdDiff(radian1.Value, radian2.Value);
    }
    public static double StdDiff(this double radian1, double? radian2)
    {
        // Casts radian1 to nullable so the nullable overload can run the null check and the
        // comparison.
        if (radian2 == null) return double.NaN;
        else return StdDiff((double?)radian1, radian2);
    }
    /// <summary>
    /// 弧度标准化 0 - PI * 2
    /// </summary>
    public static double RadianStd(double radian)
    {
        // Adds or subtracts 2π one turn at a time until the value lies in [0, 2π). The number of
        // iterations grows with the size of the input, and NaN leaves the loop at once and is
        // returned unchanged.
        var ret = radian;
        while (true)
        {
            if (ret >= Math.PI * 2)
            {
                ret -= Math.PI * 2;
            }
            else if (ret < 0)
            {
                ret += Math.PI * 2;
            }
            else
                break;
        }
        return ret;
    }


    /// <summary>
    /// Turn direction used by StdDiff2Angle and RectRotateGetAreas. No method here returns Dont,
    /// and RectRotateGetAreas treats both Dont and NoRotate as no rotation.
    /// </summary>
    public enum AngleRelation
    {
        Dont,
        Anticlockwise_Left,
        NoRotate,
        Clockwise_Right,
    }
    /// <summary>
    /// 角度标准化 0 - 360
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double AngleStd(double angle)
    {
        // Scales to hundredths and truncates, so at most two decimals survive. The modulo then
        // wraps into [0, 360). Example: -90.456 → -9045 → 26955 → 269.55.
        var ret = (int)(angle * 100) % 36000;
        if (ret < 0) ret += 36000;
        return ret / 100.0;
    }

    /// <summary>
    /// 将AGV视图的计算角度精度保持和AGV传回一致
    /// </summary>
    private static readonly double angle2RadianScale = 57.29577951308232;

    public static double AngleToRadian(this double angle)
    {
        return angle / angle2RadianScale;
    }
    public static double RadianToAngle(this double radian)
    {
        return radian * angle2RadianScale;
    }

    public static bool rectIsEqual(Rect r1, Rect r2, double epsilon)
    {
        // Each of X, Y, Width and Height must differ by at most epsilon, inclusive.
        return Math.Abs(r1.X - r2.X) <= epsilon && Math.Abs(r1.Y - r2.Y) <= epsilon && Math.Abs(r1.Width - r2.Width) <= epsilon && Math.Abs(r1.Height - r2.Height) <= epsilon;
    }
    public static bool PointIsAway(Point p1, Point p2, double distance = 2)
    {
        // Exact negation of pointIsEqual with the same threshold: true when either axis differs by
        // more than distance.
        return Math.Abs(p1.X - p2.X) > distance || Math.Abs(p1.Y - p2.Y) > distance;
    }
    public static bool pointIsEqual(Point p1, Point p2, double epsilon = 2)//判断两点是否相等（2个像素包涵）
    {
        // Square tolerance: both axes within epsilon, inclusive. The default epsilon is 2.
        return Math.Abs(p1.X - p2.X) <= epsilon && Math.Abs(p1.Y - p2.Y) <= epsilon;
    }

    public static bool PointEquals(this Point? p1, Point? p2, double epsilon = 1)
    {
        // Both values must be present; reading .Value on a null Point? throws
        // InvalidOperationException. The default tolerance here is 1, not 2.
        return pointIsEqual(p1.Value, p2.Value, epsilon);
    }

    public static bool PointEquals(this Point p1, Point p2, double epsilon = 1)
    {
        return pointIsEqual(p1, p2, epsilon);
    }
    /// <summary>
    /// 圆的方式判断，两点之间小于一定距离就认为相等
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <param name="epsilon"></param>
    /// <returns></returns>
    public static bool PointEqualsCircle(this Point p1, Point p2, double epsilon = 1)
    {
        // Circular tolerance: the Euclidean distance must be strictly below epsilon, unlike the
        // square test in pointIsEqual.
        var distancX = p1.X - p2.X;
        var distancY = p1.Y - p2.Y;
        return Math.Sqrt(distancX * distancX + distancY * distancY) < epsilon;
    }
    public static bool RectEquals(this Rect r1, Rect r2)
    {
        // Rectangle comparison with a fixed tolerance of 1 on every component.
        return rectIsEqual(r1, r2, 1);
    }
    /// <summary>
    /// Tests whether pf lies on the segment p1–p2. A degenerate segment gives false. A point within
    /// epsilon of either end counts as on the segment. Otherwise pf must project inside the
    /// segment, and its perpendicular distance must be under a fixed 1, whatever epsilon is.
    /// </summary>
    public static bool getPointIsInLine(Point p1, Point p2, Point pf, double epsilon = .5)
    {
        if (p1.X == p2.X && p1.Y == p2.Y) return false;
        if (pointIsEqual(p1, pf, epsilon) || pointIsEqual(p2, pf, epsilon)) return true;


        var m = pf.X - p1.X;
        var n = pf.Y - p1.Y;
        var n1 = p2.X - p1.X;//p1p2向量
        var n2 = p2.Y - p1.Y;
        var det = m * n1 + n * n2;//计算p1p2,与p1pf向量的点乘结果
        // det is the dot product of p1→pf and p1→p2. A negative value means pf projects before p1.
        if (det < 0) return false; //|p1f| * |p1p2 *cos(180度)|，cos(180度)= -1
        else
        {
            var square = n1 * n1 + n2 * n2;
            // det above |p1p2|² means the projection lies beyond p2.
            if (det > square) return false;//|p1f| * |p1p2 *cos(0度)|

            // rate is the projection parameter in [0, 1]. Example: p1(0,0), p2(10,0) and pf(5,0.5)
            // give rate 0.5 and a foot point at (5,0), which is 0.5 away and so counts as on the
            // line.
            var rate = det / square;
            var pcx = p1.X + (p2.X - p1.X) * rate;
            var pcy = p1.Y + (p2.Y - p1.Y) * rate;

            var lenght = Math.Sqrt((pf.X - pcx) * (pf.X - pcx) + (pcy - pf.Y) * (pcy - pf.Y));
            return lenght < 1;// 因为有小生差，该值定为小于1个像素基本就认为是在线上了点击
        }
    }
    /// <summary>
    /// 求半径调整后的圆弧中点
    /// </summary>
    /// <param name="ArcCenter">圆心</param>
    /// <param name="P1">第一个点</param>
    /// <param name="P2">第二点</param>
    /// <param name="Radius">半径</param>
    /// <returns></returns>
    public static Point getMiddlePointInArc(Point ArcCenter, Point P1, Point P2, double Radius)
    {
        //求圆心和P1，P2线段中点连线的单位方向向量
        var pt = new Point((P1.X + P2.X) / 2, (P1.Y + P2.Y) / 2);
        // The direction runs from ArcCenter toward the chord midpoint. If the two coincide,
        // tempLen is 0 and the division gives NaN.
        var ptDirection = new Point(pt.X - ArcCenter.X, pt.Y - ArcCenter.Y);
        var tempLen = Math.Sqrt(ptDirection.X * ptDirection.X + ptDirection.Y * ptDirection.Y);
        var lenBasePoint = new Point(ptDirection.X / tempLen, ptDirection.Y / tempLen);
        // The result is the scaled direction itself, an offset from ArcCenter; ArcCenter is not
        // added back.
        return new Point(Radius * lenBasePoint.X, Radius * lenBasePoint.Y);
    }
    public static Point[] Interpolate(Point pt0, Point pt1)
    {
        // One point per whole unit of length, at least one. The samples use t = (i+1)/n, so pt0 is
        // excluded and pt1 is always the last point. Example: length 3.7 gives t = 1/3, 2/3 and 1.
        var nPoints = (int)Math.Max(1, Dist(pt0, pt1));
        var points = new Point[nPoints];
        for (var i = 0; i < nPoints; i++)
        {
            var t = (i + 1f) / nPoints;
            var x = (1 - t) * pt0.X + t * pt1.X;
            var y = (1 - t) * pt0.Y + t * pt1.Y;
            points[i] = new Point(x, y);
        }
        return points;
    }
    public static List<Tuple<Point, double, double, double>> FlattenCubic(Point pt0, Point pt1, Point pt2, Point pt3)
    {
        // The sample count is the truncated length of the control polygon, at least 1. The polygon
        // is never shorter than the curve, so this gives roughly one sample per unit of curve
        // length or more.
        return FlattenCubic(pt0, pt1, pt2, pt3, (int)Math.Max(1, Dist(pt0, pt1) + Dist(pt1, pt2) + Dist(pt2, pt3)));
    }
    public static Point GetCenterFromBoundingBox(this System.Geometry.BoundingBox box)
    {
        return new Point((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2);
    }
    public static bool InsideBoundingBox(this System.Geometry.BoundingBox box, Point p ,double thred = 5)
    {//根据提供的数据.判断一个点是否在范围之内
        // The box is widened by thred on every side, and the bounds are inclusive.
        return p.X >= box.Min.X - thred && p.X <= box.Max.X + thred && p.Y >= box.Min.Y - thred && p.Y <= box.Max.Y + thred;
    }
    //采用 Tuple<> 包4部分数据，贝兹曲线点，方向弧度、已经走过的长度占总长的比例、已经走过的长度合计，方便计算路径预估时长。
    public static List<Tuple<Point, double, double, double>> FlattenCubic(Point pt0, Point pt1, Point pt2, Point pt3, double length, int interval = 1)
    {
        // A length below 1 truncates to zero samples and gives an empty result.
        var nPoints = (int)length;
        List<Tuple<Point, double, double, double>> results = new List<Tuple<Point, double, double, double>>();
        List<Tuple<Point, double, double>> p3r = new List<Tuple<Point, double, double>>();
        var p0 = pt0;
        var distSum = 0.0;
        for (var i = 0; i < nPoints; i++)
        {
            // Keeps the samples whose index is a multiple of interval, and always keeps the last
            // one. Example: nPoints 5 and interval 2 keep i = 0, 2 and 4, i.e. t = 0.2, 0.6 and
            // 1.0.
            if (!(i % interval == 0 || i == nPoints - 1)) continue;
            // t starts at 1/nPoints, not 0, so the start point itself is never emitted. Because p0
            // starts at pt0, the first chord length is still measured from the start.
            var t = (i + 1f) / nPoints;
            var x = (1 - t) * (1 - t) * (1 - t) * pt0.X + 3 * t * (1 - t) * (1 - t) * pt1.X + 3 * t * t * (1 - t) * pt2.X + t * t * t * pt3.X;
            var y = (1 - t) * (1 - t) * (1 - t) * pt0.Y + 3 * t * (1 - t) * (1 - t) * pt1.Y + 3 * t * t * (1 - t) * pt2.Y + t * t * t * pt3.Y;

            // First derivative of the cubic Bernstein form. Its Atan2 is the tangent direction in
            // (-π, π].
            var xdnn = -3 * pt0.X * (1 - t) * (1 - t) + 3 * pt1.X * ((1 - t) * (1 - t) - 2 * t * (1 - t)) + 3 * pt2.X * (-1 * t * t + (1 - t) * 2 * t) + 3 * pt3.X * t * t;
            var ydnn = -3 * pt0.Y * (1 - t) * (1 - t) + 3 * pt1.Y * ((1 - t) * (1 - t) - 2 * t * (1 - t)) + 3 * pt2.Y * (-1 * t * t + (1 - t) * 2 * t) + 3 * pt3.Y * t * t;

            Point nn = new Point(x, y);
            var distTmp = Dist(nn, p0);
            distSum += distTmp;
            var dir = Math.Atan2(ydnn, xdnn);
            p3r.Add(new Tuple<Point, double, double>(nn, dir, distSum));
            p0 = nn;
        }
        foreach (var item in p3r)
        {
            // The fraction of the accumulated chord length, so the last entry is always 1. If
            // every sample coincides with the start, distSum is 0 and the percentage is NaN.
            var percent = item.Item3 / distSum;
            results.Add(new Tuple<Point, double, double, double>(item.Item1, item.Item2, percent, item.Item3));
        }
        return results;
    }
    /// <summary>
    /// Samples t = 0, 0.05, 0.10 and so on. It returns null when the smallest sampled radius is at
    /// or above limitR. Otherwise it returns the t of the tightest sample and every sample with a
    /// radius below the limit, together with its point.
    /// </summary>
    public static OverLimitPos BezierRLimitCheck(Point pt0, Point pt1, Point pt2, Point pt3, double limitR = 100)
    {
        var limitList = new List<(double, Point)>();
        double rePost = double.MaxValue;
        var minR = double.MaxValue;
        for (var t = 0.0; t <= 1.0; t += 0.05)
        {
            double k = BezierK(pt0, pt1, pt2, pt3, t);
            // A curvature of 0 (straight) or NaN (zero derivative) has no finite radius, so the
            // sample is skipped.
            if (k == 0 || double.IsNaN(k)) continue;//不可能为0
            var r = Math.Abs(1/k);
            if(r < minR)
            {
                minR = r;
                rePost = t;
            }
            if (r < limitR)
            {
                var x = (1 - t) * (1 - t) * (1 - t) * pt0.X + 3 * t * (1 - t) * (1 - t) * pt1.X + 3 * t * t * (1 - t) * pt2.X + t * t * t * pt3.X;
                var y = (1 - t) * (1 - t) * (1 - t) * pt0.Y + 3 * t * (1 - t) * (1 - t) * pt1.Y + 3 * t * t * (1 - t) * pt2.Y + t * t * t * pt3.Y;
                limitList.Add((t, new Point(x, y)));
            }
        }
        if (minR < limitR)
        {
            OverLimitPos overLimited = new OverLimitPos()
            {
                OverLimited = limitList,
                TAtMinR = rePost,
            };
            return overLimited;
        }
         return null;
    }
    /// <summary>
    /// Treats each segment as a line y = k·x + b and returns its crossing point, or null. With
    /// inside set, the point must also lie within both segments' bounding boxes. Near-vertical and
    /// near-horizontal pairs are detected with tolerance before any slope is divided.
    /// </summary>
    static public System.Windows.Point? FindIntersection(this System.Geometry.Line lineA,System.Geometry.Line lineB,double tolerance = 0.001, bool inside = true)
    {
        // 计算两条线段的坐标
        var x1 = lineA.P1.X;
        var y1 = lineA.P1.Y;
        var x2 = lineA.P2.X;
        var y2 = lineA.P2.Y;
        var x3 = lineB.P1.X;
        var y3 = lineB.P1.Y;
        var x4 = lineB.P2.X;
        var y4 = lineB.P2.Y;
        // 检查线段是否平行
        if (Math.Abs(x1 - x2) < tolerance && Math.Abs(x3 - x4) < tolerance && Math.Abs(x1 - x3) < tolerance)
        {
            // Both lines are near-vertical (this branch, and the parallel check below) or both are
            // near-horizontal; in either case no single crossing exists.
            return null; // 两条线段重叠
        }
        else if (Math.Abs(y1 - y2) < tolerance && Math.Abs(y3 - y4) < tolerance && Math.Abs(y1 - y3) < tolerance)
        {
            return null; // 两条线段重叠
        }
        else if (Math.Abs(x1 - x2) < tolerance && Math.Abs(x3 - x4) < tolerance)
        {
            return null; // 两条线段平行
        }
        else if (Math.Abs(y1 - y2) < tolerance && Math.Abs(y3 - y4) < tolerance)
        {
            return null; // 两条线段平行
        }
        // 计算交点
        double x, y;
        if (Math.Abs(x1 - x2) < tolerance)
        {
            //lineA.P1  lineA.P2 在Y方向上重叠
            var k2 = (y4 - y3) / (x4 - x3);
            // Only line A is vertical, so x is fixed at x1 and y comes from line B's equation.
            var b2 = -k2 * x3 + y3;
            x = x1;
            y = b2 + k2 * x;
        }
        else if (Math.Abs(x3 - x4) < tolerance)
        {
            //lineB.P1  lineB.P2 在Y方向上重叠
            var k1 = (y2 - y1) / (x2 - x1);
            // Only line B is vertical, so x is fixed at x3 and y comes from line A's equation.
            var b1 = -k1 * x1 + y1;
            x = x3;
            y = b1 + k1 * x3;
        }
        else
        {
            var k1 = (y2 - y1) / (x2 - x1);
            var b1 = -k1 * x1 + y1;
            var k2 = (y4 - y3) / (x4 - x3);
            var b2 = -k2 * x3 + y3;
            // For parallel slanted lines k2 − k1 is 0, so x becomes infinite or NaN. The residual
            // check below then fails and null is returned.
            x = (b1 - b2) / (k2 - k1);
            y = b2 + k2 * x;
            // The crossing point must satisfy both line equations within tolerance.
            if (!(Math.Abs(-k1 * x + y - b1) < tolerance && Math.Abs(-k2 * x + y - b2) < tolerance)) return null;
        }

        // 判断交点是否在两条线段内
        if (inside)
        {
            if (IsInsideLine(lineA, x, y) && IsInsideLine(lineB, x, y))
                return new Point(x, y);
            else
                return null;
        }
        else return new Point(x, y);
    }

    // 判断给定的线段是否包含给定的点
    private static bool IsInsideLine(this System.Geometry.Line line, double x, double y)
    {
        // An inclusive bounding-box test with no tolerance. Each coordinate must lie between the
        // segment's endpoint values in either order.
        return ((x >= line.P1.X && x <= line.P2.X) || (x >= line.P2.X && x <= line.P1.X)) &&
               ((y >= line.P1.Y && y <= line.P2.Y) || (y >= line.P2.Y && y <= line.P1.Y));
    }

    /// <summary>
    /// Needs exactly eight points, laid out as BezierG2Continuous returns them; any other count, or
    /// null, gives an empty list. Points 0–3 and 4–7 become P1, C1, C2 and P2 of two new Bezier
    /// items. Each item takes its speed from the model of propertyFrom and its drawing flags, Tag
    /// and RouteEnable from propertyFrom itself. Both items are added to Global.Instance before
    /// they are returned.
    /// </summary>
    public static List<BezierView> GenerateG2Bezier(List<Point> g2Continuous, IPath propertyFrom = null)
    {
        List<BezierView> results = new List<BezierView>();
        if (g2Continuous?.Count == 8)
        {
            Bezier item = new Bezier();
            var view = item.View as BezierView;
            IPathModel model = null;
            ISDrawing originDraw = null;
            if (propertyFrom != null)
            {
                model = propertyFrom.Model as IPathModel;
                originDraw = propertyFrom as ISDrawing;
            }

            if (model != null) item.AgvSpeed = model.AgvSpeed;
            view.P1 = g2Continuous[0];
            view.P2 = g2Continuous[3];
            view.C1 = g2Continuous[1];
            view.C2 = g2Continuous[2];
            view.IsG2Continuous = true;
            if (originDraw != null)
            {
                view.IsLock = originDraw.IsLock;
                view.DontSave = originDraw.DontSave;
                view.SpecialColorFlag = originDraw.SpecialColorFlag;
                view.SpecialStrokeWidthFlag = originDraw.SpecialStrokeWidthFlag;
                view.SpecialStrokeWidth = originDraw.SpecialStrokeWidth;
                view.SpecialColor = originDraw.SpecialColor;
                view.IsDash = originDraw.IsDash;
            }
            if (propertyFrom != null)
            {
                view.Tag = propertyFrom.Tag;
                view.RouteEnable = propertyFrom.RouteEnable;
            }
            view.CalcBound();
            // Prefers the layer found by this name and falls back to the current layer.
            var layer = Global.Instance.GetLayerFromName("线路层");
            if (layer == null) layer = Global.Instance.CurrentLayer;
            // The editor's object network is used when it is set; otherwise the current network is
            // used.
            var curNetWork = Global.Instance.AgvMapEditorObjectNetWork == null ? Global.Instance.CurrentNetwork : Global.Instance.AgvMapEditorObjectNetWork;
            Global.Instance.AddItems(item, layer,curNetWork);

            Bezier item2 = new Bezier();
            var view2 = item2.View as BezierView;
            if (model != null) item2.AgvSpeed = model.AgvSpeed;
            view2.P1 = g2Continuous[4];
            view2.P2 = g2Continuous[7];
            view2.C1 = g2Continuous[5];
            view2.C2 = g2Continuous[6];
            view2.IsG2Continuous = true;
            if (originDraw != null)
            {
                view2.IsLock = originDraw.IsLock;
                view2.DontSave = originDraw.DontSave;
                view2.SpecialColorFlag = originDraw.SpecialColorFlag;
                view2.SpecialStrokeWidthFlag = originDraw.SpecialStrokeWidthFlag;
                view2.SpecialStrokeWidth = originDraw.SpecialStrokeWidth;
                view2.SpecialColor = originDraw.SpecialColor;
                view2.IsDash = originDraw.IsDash;
            }
            if (propertyFrom != null)
            {
                view2.Tag = propertyFrom.Tag;
                view2.RouteEnable = propertyFrom.RouteEnable;
            }
            view2.CalcBound();
            layer = Global.Instance.GetLayerFromName("线路层");
            if (layer == null) layer = Global.Instance.CurrentLayer;
            Global.Instance.AddItems(item2, layer, curNetWork);

            // The bounds are computed again after both items have been added, and the views are
            // returned in curve order.
            view.CalcBound();
            view2.CalcBound();
            results.Add(view);
            results.Add(view2);
        }
        return results;
    }

    /// <summary>
    /// 求当前点与下一个点的G2过渡线,曲率连续的贝兹曲线
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="c1"></param>
    /// <param name="c2"></param>
    /// <param name="p2"></param>
    /// <returns></returns>
    public static List<Point> BezierG2Continuous(Point p1, Point c1, Point c2, Point p2)
    {
        // Builds the eight points of two curvature-continuous cubics that round the corner where
        // the handle lines p1→c1 and p2→c2 meet. It returns an empty list when the handles turn
        // the same way relative to the chord, when they differ by under 5°, or when the handle
        // lines do not cross. GenerateG2Bezier reads indices 0–3 as the first curve and 4–7 as the
        // second.
        var point1 = p1;
        var point2 = c1;
        var point3 = c2;
        var point4 = p2;
        var startRadian = RadianToAngle(Radian(p1, c1, 0));
        var endRadian = RadianToAngle(Radian(p2, c2, 0));
        var startEndRadian = RadianToAngle(Radian(p1, p2, 0));
        var endStartRadian = RadianToAngle(Radian(p2, p1, 0));
        var startEndDiff = startRadian.StdDiff2Angle(startEndRadian);
        var endStartDiff = endRadian.StdDiff2Angle(endStartRadian);
        // Both handles turning the same way relative to the chord (for example both clockwise)
        // means there is no single corner to round.
        if (startEndDiff.Item1 == endStartDiff.Item1) return new List<Point>();
        var diff = StdDiff2Angle(startRadian, endRadian);
        if (Math.Abs(diff.Item2) < 5) return new List<Point>();//小于5°的情况
        List<Point> ret = new List<Point>();
        Point middle = new Point();
        var linePoint = TrackHelper.ToVector2(point1);
        var baseVector = TrackHelper.ToVector2(point2);
        var CP1 = TrackHelper.ToVector2(point3);
        var CP21 = TrackHelper.ToVector2(point4);
        // The handle lines are intersected as infinite lines (inside: false). The corner point is
        // called middle.
        var ret2 = FindIntersection(
            new System.Geometry.Line(linePoint, baseVector), new System.Geometry.Line(CP1, CP21), tolerance: 0.001, inside: false);
        if (ret2.HasValue)
        {
            middle = ret2.Value;
        }
        else
            return new List<Point>();

        var startAngle = RadianToAngle(Radian(middle, point1, 0));
        var endAngle = RadianToAngle(Radian(middle, point4, 0));
        var diffAngle = startAngle.StdDiff2Angle(endAngle);
        var pvStart = point1 - middle;
        var pvEnd = point4 - middle;
        var distLeft = Dist(middle, p1);
        var distRight = Dist(middle, p2);
        pvStart /= distLeft;
        pvEnd /= distRight;
        // The radius setting goes through API.ToPixelSize, and its reciprocal is the curvature
        // used to size the legs.
        var minRadius = API.ToPixelSize(Global.Instance.MaxBeizerRadius);//毫米转化为像素
        var Kvalue = 1 / (minRadius);//曲率
        // diffAngle is the opening between the rays middle→p1 and middle→p2, in [0°, 180°]. sama
        // is π minus that opening.
        var sama = Math.PI - Math.Abs(diffAngle.Item2.AngleToRadian());
        var sama2 = sama / 2;
        var new_d = (1.1228 * Math.Sin(sama2)) / (Kvalue * Math.Cos(sama2) * Math.Cos(sama2));
        var ratio = Math.Min(distLeft / 2, distRight / 2);
        // ratio is half the shorter leg, raised to new_d when that is larger, so da and dg1 can
        // lie beyond p1 or p2 when the legs are short.
        if (ratio < new_d) ratio = new_d;
        // Every point offset below is a fixed multiple of c = 0.346·ratio. Example: ratio 100
        // gives c = 34.6, ea = du ≈ 20.1, and points at 100, about 79.9 and about 45.3 from middle
        // along each ray.
        var c = 0.346 * ratio;
        var he1 = c;
        var ea = 0.58 * c;
        var du = 0.58 * c;
        var dh = 1.31 * c * Math.Cos(sama2);
        var hy = 1.31 * c * Math.Cos(sama2);
        var da = middle + ratio * pvStart;
        var eb = da - ea * pvStart;
        var dd = eb - c * pvStart;
        var dg1 = middle + ratio * pvEnd;
        var df1 = dg1 - du * pvEnd;
        var de = df1 - he1 * pvEnd;
        // Unit direction from dd to de. dd2 and de2 are moved toward each other along this line by
        // the same amount.
        var dir = de - dd;
        dir /= Dist(dd, de);
        var dd2 = dd + dh * dir;
        var de2 = de - hy * dir;
        ret = new List<Point>
        {
            da,     //p1
            eb,     //c1
            dd,     //cp01
            dd2,    //cp02
            dg1,    //p2
            df1,    //c2
            de,     //cp21
            de2     //cp22
        };
        return ret;
    }
    public static double BezierK(Point pt0, Point pt1, Point pt2, Point pt3, double t)
    {
        // xd and yd are the first derivative and xdd and ydd the second derivative of the cubic at
        // t.
        var xd = -3 * pt0.X * (1 - t) * (1 - t) + 3 * pt1.X * ((1 - t) * (1 - t) - 2 * t * (1 - t)) + 3 * pt2.X * (-1 * t * t + (1 - t) * 2 * t) + 3 * pt3.X * t * t;
        var yd = -3 * pt0.Y * (1 - t) * (1 - t) + 3 * pt1.Y * ((1 - t) * (1 - t) - 2 * t * (1 - t)) + 3 * pt2.Y * (-1 * t * t + (1 - t) * 2 * t) + 3 * pt3.Y * t * t;
        var xdd = 6 * (1 - t) * (pt2.X - 2 * pt1.X + pt0.X) + 6 * t * (pt3.X - 2 * pt2.X + pt1.X);
        var ydd = 6 * (1 - t) * (pt2.Y - 2 * pt1.Y + pt0.Y) + 6 * t * (pt3.Y - 2 * pt2.Y + pt1.Y);

        var k = double.NaN;
        var point1 = new Point(xd, yd);
        var point2 = new Point(xdd, ydd);
        // Signed curvature (x′y″ − y′x″)/|B′|³; the sign gives the turn direction. It stays NaN
        // when the derivative is zero.
        var core = point1.X * point2.Y - point2.X * point1.Y;
        var m = Math.Pow(point1.X * point1.X + point1.Y * point1.Y, 3.0 / 2);
        if (m != 0) k = core / m;
        return k;
    }

    /// <summary>
    /// Samples the arc from p1 to p2 around center, always going in increasing angle, at each whole
    /// unit of arc length from 0 up to but not including the measured length. Each sample carries
    /// its tangent direction. When p1 and p2 have the same angle, the sweep is 0 and no points are
    /// produced.
    /// </summary>
    public static List<Tuple<Point, double>> LerpArc(Point center, double radius, Point p1, Point p2)
    {
        var rect = new SKRect((float)(center.X - radius), (float)(center.Y - radius), (float)(center.X + radius), (float)(center.Y + radius));
        List<Tuple<Point, double>> points = new List<Tuple<Point, double>>();
        var radian1 = Radian(center, p1);
        var radian2 = Radian(center, p2);
        // Adding 2π keeps the sweep positive, so the arc always runs forward from p1 to p2.
        if (radian2 < radian1)
        {
            radian2 += 2 * Math.PI;
        }
        var sweepAngle = radian2 - radian1;
        using (var path = new SKPath())
        {
            // The SkiaSharp arc angles are given in degrees.
            path.AddArc(rect, (float)RadianToAngle(radian1), (float)RadianToAngle(sweepAngle));
            var pathMeasure = new SKPathMeasure(path,false,1f);
            var len = pathMeasure.Length;
            for(int i = 0; i < len; i += 1)
            {
                SKPoint position;
                SKPoint tangent;
                if (pathMeasure.GetPositionAndTangent(i, out position, out tangent))
                {
                    double dirX = tangent.X;
                    double dirY = tangent.Y;
                    double dir = Math.Atan2(dirY, dirX);
                    points.Add(new Tuple<Point, double>(new Point(position.X, position.Y), dir));
                }
            }
        }
        return points;
    }

    public static SKPoint ToSKPoint2(this Point point)
    {
        // The coordinates are narrowed from double to float.
        return new SKPoint((float)(point.X), (float)(point.Y));
    }

    public static Point ToPoint2(this SKPoint point)
    {
        return new Point(point.X, point.Y);
    }

    public static Point GetPointMirror(this Point p, Point center)
    {
        // Reflects p through center at the same distance in the opposite direction, which equals
        // 2·center − p. Example: center (0,0) and p (3,4) give (-3,-4).
        var radian = Radian(center, p, 0);
        var dist = Dist(center, p);
        radian += Math.PI;
        return PointOnCircle(center, dist, radian);
    }

    public static Point Center(this Point p1, Point p2)
    {
        return new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
    }

    public static Size Size(this Point p1, Point p2)
    {
        return new Size(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
    }

    public static Rect Rect(this Point p1, Point p2, double delta = 5)
    {
        // Bounding box of the two points padded by delta on every side. Example: (0,0) and (10,4)
        // with delta 5 give (-5, -5, 20, 14).
        return CalcBoundEx(new List<Point>() { p1, p2 }, delta);
    }

    public static Rect CalcBoundEx(IList<Point> points, double space = 5)
    {
        Rect bound = new Rect();
        double mincoordx = double.MaxValue;
        double mincoordy = double.MaxValue;
        double maxcoordx = double.MinValue;
        double maxcoordy = double.MinValue;
        foreach (var point in points)
        {
            if (point.X < mincoordx) mincoordx = point.X;
            if (point.X > maxcoordx) maxcoordx = point.X;
            if (point.Y < mincoordy) mincoordy = point.Y;
            if (point.Y > maxcoordy) maxcoordy = point.Y;
        }
        // An empty list leaves the minimum above the maximum, and an empty Rect is returned.
        if (maxcoordx < mincoordx || maxcoordy < mincoordy) return new Rect();
        bound.X = mincoordx - space;
        bound.Y = mincoordy - space;
        bound.Width = maxcoordx - mincoordx + space * 2;
        bound.Height = maxcoordy - mincoordy + space * 2;
        return bound;
    }


    /// <summary>
    /// Builds an open polyline through the input points and widens it by the pen's thickness. It
    /// returns the outline as a fill geometry that can be used for hit testing. Any exception from
    /// widening gives null.
    /// </summary>
    public static PathGeometry GetHitTestArea(IList<Point> input, Pen pen)
    {
        StreamGeometry data = new StreamGeometry();
        using (StreamGeometryContext context = data.Open())
        {
            bool first = false;
            for (int i = 0; i < input.Count; i++)
            {
                var it = input[i];
                if (!first)
                {
                    first = true;
                    // The first point starts the figure (filled, not closed), and every later
                    // point adds a stroked line.
                    context.BeginFigure(it, true, false);
                }
                else
                {
                    context.LineTo(it, true, true);
                }
            }
        }

        // The geometry is frozen before it is widened.
        data.Freeze();
        try
        {
            // The widening uses a flattening tolerance of 10, measured as an absolute distance.
            var ret = data.GetWidenedPathGeometry(pen, 10, ToleranceType.Absolute).GetOutlinedPathGeometry();
            data = null;
            return ret;
        }
        catch
        {
            return null;
        }
    }
    public static double CalcArcLength(Point center, double radius, Point p1, Point p2)
    {
        // Uses the same forward sweep rule as LerpArc, and the length is measured by SkiaSharp.
        var rect = new SKRect((float)(center.X - radius), (float)(center.Y - radius), (float)(center.X + radius), (float)(center.Y + radius));
        var radian1 = Radian(center, p1);
        var radian2 = Radian(center, p2);
        if (radian2 < radian1)
        {
            radian2 += 2 * Math.PI;
        }
        var sweepAngle = radian2 - radian1;
        using (var path = new SKPath())
        {
            path.AddArc(rect, (float)RadianToAngle(radian1), (float)RadianToAngle(sweepAngle));
            var measure = new SKPathMeasure(path,false,1f);
            return measure.Length;
        }
    } 
    public static double CalcLineLength(Point p1, Point p2)
    {
        // Points within 1 on both axes are treated as equal and give a length of 0.
        if (p1.PointEquals(p2)) return 0;
        using (var path = new SKPath())
        {
            path.MoveTo(p1.ToSKPoint2());
            path.LineTo(p2.ToSKPoint2());
            var measure = new SKPathMeasure(path,false,1f);
            return measure.Length;
        }
    }

    /// <summary>
    /// Note the parameter order: the path runs from p1 through c1 and c2 to p2.
    /// </summary>
    public static double CalcBezierLength(Point p1, Point p2, Point c1, Point c2)
    {
        using (var path = new SKPath())
        {
            path.MoveTo(p1.ToSKPoint2());
            path.CubicTo(c1.ToSKPoint2(), c2.ToSKPoint2(), p2.ToSKPoint2());
            var measure = new SKPathMeasure(path,false,1f);
            return measure.Length;
        }
    }

    public static SKPath GetSplinePath(List<Point> points)
    {
        // A null or empty list gives null.
        if (points == null || points.Count == 0) return null;
        List<double> pointsSpline = new List<double>();
        foreach (var point in points)
        {
            pointsSpline.Add(point.X);
            pointsSpline.Add(point.Y);
        }
        // The coordinates are passed as a flat x, y, x, y sequence with dimension 2. A natural
        // cubic spline is interpolated through them and then split into Bezier pieces.
        var spline = TinySpline.BSpline.InterpolateCubicNatural(pointsSpline, 2);
        var resampledSpline = spline.ToBeziers();
        var controlPoints = resampledSpline.ControlPoints;
        // num is the number of values in one Bezier piece. The offsets 0, 2, 4 and 6 read four 2D
        // points out of each block of num values.
        var num = (int)(resampledSpline.Order * resampledSpline.Dimension);
        SKPath resample = new SKPath();
        for (int i = 0; i < controlPoints.Count / num; i += 1)
        {
            try
            {
                var p0 = (new Point(controlPoints[i * num + 0], controlPoints[i * num + 0 + 1])).ToSKPoint2();
                var cp0 = (new Point(controlPoints[i * num + 2], controlPoints[i * num + 2 + 1])).ToSKPoint2();
                var cp1 = (new Point(controlPoints[i * num + 4], controlPoints[i * num + 4 + 1])).ToSKPoint2();
                var p1 = (new Point(controlPoints[i * num + 6], controlPoints[i * num + 6 + 1])).ToSKPoint2();
                // Every piece begins with its own MoveTo, so the path is a chain of separate
                // contours. A piece that throws while being read is skipped.
                resample.MoveTo(p0);
                resample.CubicTo(cp0, cp1, p1);
            }
            catch
            {

            }
        }
        return resample;
    }
    /// <summary>
    /// Result of BezierRLimitCheck. TAtMinR is the t of the sample with the smallest radius.
    /// OverLimited lists each below-limit sample as t with its point, and it starts as an empty
    /// list.
    /// </summary>
    public class OverLimitPos
    {
        public double TAtMinR
        {
            get; set;
        }
        public List<(double, Point)> OverLimited
        {
            get; set;
        } = new List<(double, Point)>();
    }
    public class NearlyInfo
    {
        public bool On
        {
            get; set;
        }
        public Point Point
        {
            get; set;
        }
        public double Percent
        {
            get; set;
        }
    }
}
