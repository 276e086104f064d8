using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Windows;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using SkiaSharp;
using Point = System.Windows.Point;

namespace BradeZo.Modules.RegisterDir;

/// <summary>
/// 平面向量工具：线段，和包住一组点的最小面积矩形
/// </summary>
public static class Vector2Helper
{
    /// <summary>
    /// The Point overload narrows the coordinates from double to float.
    /// </summary>
    public class SLine
    {
        public SLine(Vector2 p1, Vector2 p2)
        {
            P1 = p1;
            P2 = p2;
        }

        public SLine(Point p1, Point p2) : this(new Vector2((float)p1.X, (float)p1.Y), new Vector2((float)p2.X, (float)p2.Y))
        {
        }

        public Vector2 P1 { get; set; }
        public Vector2 P2 { get; set; }
        public double Dist => GeometryHelper.Dist(P1, P2);
        public double Radian => GeometryHelper.Radian(P1, P2);
    }

    /// <summary>
    /// 矩形：两条边共用起点SLine1.P1
    /// </summary>
    public class SRectangle
    {
        public SLine SLine1 { get; set; }
        public SLine SLine2 { get; set; }
        public double SLine1Length => SLine1.Dist;
        public double SLine2Length => SLine2.Dist;

        static readonly SKColor GridColor = SKColor.Parse("#80FFA200");

        /// <summary>
        /// 画出阵列的矩形和行列分隔线（第一方向D1Sum格，第二方向D2Sum格）
        /// </summary>
        public void Draw(SKCanvas canvas, ArrayBindingWin.ArrayInfo info)
        {
            var origin = SLine1.P1;
            var u = SLine1.P2 - origin;
            var v = SLine2.P2 - origin;
            // Each direction is drawn as n+1 lines, one per cell row or column. For example,
            // D1Sum=4 gives n1=3 and lines at 0, 1/3, 2/3 and 1 of u. The minimum of 1 keeps a
            // single cell drawable and avoids dividing by zero.
            int n1 = Math.Max(1, info.D1Sum - 1), n2 = Math.Max(1, info.D2Sum - 1);
            for (int i = 0; i <= n1; i++)
            {
                var a = origin + u * i / n1;
                DrawingAsset.DrawLine(canvas, ToPoint(a).ConvertPoint(false), ToPoint(a + v).ConvertPoint(false), 1, GridColor);
            }
            for (int j = 0; j <= n2; j++)
            {
                var a = origin + v * j / n2;
                DrawingAsset.DrawLine(canvas, ToPoint(a).ConvertPoint(false), ToPoint(a + u).ConvertPoint(false), 1, GridColor);
            }
        }

        static Point ToPoint(Vector2 v) => new Point(v.X, v.Y);

        public Rect CalcBound()
        {
            // The fourth corner is P1 + u + v, the corner opposite SLine1.P1.
            var corners = new[] { SLine1.P1, SLine1.P2, SLine2.P2, SLine1.P2 + SLine2.P2 - SLine1.P1 };
            return new Rect(new Point(corners.Min(x => x.X), corners.Min(x => x.Y)), new Point(corners.Max(x => x.X), corners.Max(x => x.Y)));
        }
    }

    /// <summary>
    /// 包住全部点、面积最小的矩形（边沿凸包的某条边）。
    /// 给出阵列时，矩形的起点取最靠近它第一行定义点的角，SLine1指向最靠近第二行定义点的邻角，
    /// 这样刷新阵列时行列方向保持不变；不给出时起点取左上角
    /// </summary>
    public static SRectangle GetMinAreaFittingRectangle(List<Vector2> points, ArrayBindingWin.ArrayInfo info = null)
    {
        var hull = ConvexHull(points);
        Vector2[] best = null;
        double bestArea = double.MaxValue;
        for (int i = 0; i < hull.Count; i++)
        {
            // The minimum-area rectangle has one side along a hull edge, so each edge is tried in
            // turn. The modulo closes the polygon, and zero-length edges would make Normalize
            // divide by zero.
            var edge = hull[(i + 1) % hull.Count] - hull[i];
            if (edge.LengthSquared() == 0) continue;
            var u = Vector2.Normalize(edge);
            var v = new Vector2(-u.Y, u.X);
            float minU = hull.Min(p => Vector2.Dot(p, u)), maxU = hull.Max(p => Vector2.Dot(p, u));
            float minV = hull.Min(p => Vector2.Dot(p, v)), maxV = hull.Max(p => Vector2.Dot(p, v));
            double area = (double)(maxU - minU) * (maxV - minV);
            if (area < bestArea)
            {
                bestArea = area;
                // The corners are listed in order around the rectangle, so start±1 are the
                // neighbours of a corner and start+2 is the opposite one.
                best = new[] { u * minU + v * minV, u * maxU + v * minV, u * maxU + v * maxV, u * minU + v * maxV };
            }
        }
        // With fewer than two distinct points no edge is usable. All four corners then collapse to
        // the first point, or to the zero vector when the list is empty.
        best ??= Enumerable.Repeat(points.FirstOrDefault(), 4).ToArray();

        int start;
        var row1 = info?.RowDefine1?.Object?.KeyPoint;
        var row2 = info?.RowDefine2?.Object?.KeyPoint;
        if (row1 != null)
            start = Enumerable.Range(0, 4).OrderBy(k => Vector2.Distance(best[k], ToVector2(row1.Value))).First();
        else
            start = Enumerable.Range(0, 4).OrderBy(k => best[k].X + best[k].Y).First();
        var next = best[(start + 1) % 4];
        var prev = best[(start + 3) % 4];
        // The swap makes SLine1 point toward the corner nearest the second row's key point.
        if (row2 != null && Vector2.Distance(prev, ToVector2(row2.Value)) < Vector2.Distance(next, ToVector2(row2.Value)))
            (next, prev) = (prev, next);
        return new SRectangle { SLine1 = new SLine(best[start], next), SLine2 = new SLine(best[start], prev) };
    }

    static Vector2 ToVector2(Point p) => new Vector2((float)p.X, (float)p.Y);

    /// <summary>
    /// 凸包（单调链），按逆时针顺序
    /// </summary>
    static List<Vector2> ConvexHull(List<Vector2> points)
    {
        var sorted = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
        if (sorted.Count < 3) return sorted;
        static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        var hull = new List<Vector2>();
        // Lower chain, then upper chain. Count stops the second pass from popping points that
        // belong to the first.
        foreach (var pass in new[] { sorted, Enumerable.Reverse(sorted).ToList() })
        {
            int count = hull.Count;
            foreach (var p in pass)
            {
                // Using <= also drops collinear points, so only true corners remain.
                while (hull.Count >= count + 2 && Cross(hull[^2], hull[^1], p) <= 0)
                    hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            // The last point of each pass is the first point of the next, so it is removed to
            // avoid duplicates.
            hull.RemoveAt(hull.Count - 1);
        }
        return hull;
    }
}
