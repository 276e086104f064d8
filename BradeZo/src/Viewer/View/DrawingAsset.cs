/*
 * Static SkiaSharp drawing helpers for the WPF map viewer: they draw circles, rounded rectangles,
 * lines, arcs, Bézier curves, text, images and edit handles, convert between model coordinates and
 * view pixels, and cache images by file path. The drawing methods reuse shared static SKPaint
 * objects and write color, width and other settings into them on each call, so those settings
 * carry over from one call to the next; only the text paint is guarded by a lock. The coordinate
 * helpers read the Global.Canvas zoom, drag offset and DPI scale on every call, so model-to-view
 * results follow the current pan and zoom. Images come from SKImageLib, which creates one
 * SKImageInfo per path. That object loads the file through the UI-thread invoker into both a WPF
 * ImageSource and an SKImage, rasterizing SVGs to PNG first.
 */
#pragma warning disable CS1591, IDE1006

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using BradeZo.Model;
using BradeZo.Dispatch;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Solar;
using BradeZo.Viewer.View.Controls;
using System.Collections.Concurrent;
using WpfGles;

namespace BradeZo.Viewer.View;
public static class DrawingAsset
{
    #region fixed size convert
    /// <summary>
    /// Fills the circle with CirclePaint and, only when stroke is non-zero, strokes the same circle
    /// over it with CircleStrokePaint, so the outline sits on top of the fill. Skia centers a
    /// stroke on the path, so half its width falls outside radius. Both paints are shared statics:
    /// the cap, join, color and width set here stay on them until the next call overwrites them.
    /// </summary>
    public static void DrawCircle(SKCanvas canvas, Point center, double radius, Color fillColor, double stroke, SKColor strokeColor, SKStrokeCap cap, SKStrokeJoin join)
    {
        CirclePaint.Color = fillColor.ToSKColor();
        // A stroke of exactly 0.0 skips both this setup and the second draw below, leaving a plain
        // filled circle.
        if (stroke != 0.0)
        {
            CircleStrokePaint.StrokeCap = cap;
            CircleStrokePaint.StrokeJoin = join;
            CircleStrokePaint.Color = strokeColor;
            CircleStrokePaint.StrokeWidth = (float)stroke;
        }
        canvas.DrawCircle(center.ToSKPoint(), (float)radius, CirclePaint);
        if (stroke != 0.0)
            canvas.DrawCircle(center.ToSKPoint(), (float)radius, CircleStrokePaint);
    }

    /// <summary>
    /// Same as the WPF Color overload, except the fill is already an SKColor and is used without
    /// conversion.
    /// </summary>
    public static void DrawCircle(SKCanvas canvas, Point center, double radius, SKColor fillColor, double stroke, SKColor strokeColor, SKStrokeCap cap, SKStrokeJoin join)
    {
        CirclePaint.Color = fillColor;
        if (stroke != 0.0)
        {
            CircleStrokePaint.StrokeCap = cap;
            CircleStrokePaint.StrokeJoin = join;
            CircleStrokePaint.Color = strokeColor;
            CircleStrokePaint.StrokeWidth = (float)stroke;
        }
        canvas.DrawCircle(center.ToSKPoint(), (float)radius, CirclePaint);
        if (stroke != 0.0)
            canvas.DrawCircle(center.ToSKPoint(), (float)radius, CircleStrokePaint);
    }

    /// <summary>
    /// Supplies round cap and join; they only show on the stroke pass, which needs a non-zero
    /// stroke.
    /// </summary>
    public static void DrawCircle(SKCanvas canvas, Point center, double radius, Color fillColor, double stroke, SKColor strokeColor)
    {
        DrawCircle(canvas, center, radius, fillColor, stroke, strokeColor, SKStrokeCap.Round, SKStrokeJoin.Round);
    }

    /// <summary>
    /// Fill-only circle: stroke 0.0 skips the outline, so the white stroke color passed along is
    /// never drawn.
    /// </summary>
    public static void DrawCircle(SKCanvas canvas, Point center, double radius, Color fillColor)
    {
        DrawCircle(canvas, center, radius, fillColor, 0.0, SKColors.White, SKStrokeCap.Round, SKStrokeJoin.Round);
    }

    #region Rect
    /// <summary>
    /// Draws a rounded rectangle with top-left corner pos and size width by height; roundRadius
    /// serves as both corner radii, and 0 gives square corners. RectFillPaint fills first, then for
    /// a non-zero stroke the shared strokePaint draws the outline on top.
    /// </summary>
    public static void DrawRoundRect(SKCanvas canvas, Point pos, double width, double height, SKColor fillColor, double stroke, SKColor strokeColor, SKStrokeCap cap, SKStrokeJoin join, double roundRadius)
    {
        RectFillPaint.Color = fillColor;
        if (stroke != 0.0)
        {
            strokePaint.StrokeCap = cap;
            strokePaint.StrokeJoin = join;
            strokePaint.Color = strokeColor;
            strokePaint.StrokeWidth = (float)stroke;
        }
        // SKRect takes right and bottom edges, so width and height are added to pos; for example
        // pos (10,20), width 30 and height 5 give edges 10, 20, 40, 25.
        canvas.DrawRoundRect(new SKRoundRect(new SKRect((float)pos.X, (float)pos.Y, (float)(pos.X + width), (float)(pos.Y + height)), (float)roundRadius), RectFillPaint);
        if (stroke != 0.0)
        {
            canvas.DrawRoundRect(new SKRoundRect(new SKRect((float)pos.X, (float)pos.Y, (float)(pos.X + width), (float)(pos.Y + height)), (float)roundRadius), strokePaint);
        }
    }

    /// <summary>
    /// Convenience form with round cap and join; roundRadius defaults to 0, which gives plain
    /// square corners.
    /// </summary>
    public static void DrawRoundRect(SKCanvas canvas, Point pos, double width, double height, SKColor fillColor, double stroke, SKColor strokeColor, double roundRadius = 0)
    {
        DrawRoundRect(canvas, pos, width, height, fillColor, stroke, strokeColor,
            SKStrokeCap.Round, SKStrokeJoin.Round, roundRadius);
    }
    #endregion
    

    /// <summary>
    /// Both DrawLine overloads reuse the shared linePaint and set its width and color on every
    /// call; the round cap set when the paint was created extends each end by half the stroke
    /// width.
    /// </summary>
    public static void DrawLine(SKCanvas canvas, Point p1, Point p2, double strokeWidth, SKColor color)
    {
        linePaint.StrokeWidth = (float)strokeWidth;
        linePaint.Color = color;
        canvas.DrawLine(p1.ToSKPoint(), p2.ToSKPoint(), linePaint);
    }

    public static void DrawLine(SKCanvas canvas, SKPoint p1, SKPoint p2, double strokeWidth, SKColor color)
    {
        linePaint.StrokeWidth = (float)strokeWidth;
        linePaint.Color = color;
        canvas.DrawLine(p1, p2, linePaint);
    }

    /// <summary>
    /// When true, DrawLineGlobal swaps each point's X and Y before drawing; being static, the
    /// setting applies to every caller at once.
    /// </summary>
    public static bool Rotate { get; set; }

    /// <summary>
    /// Swapping X and Y mirrors the line across the diagonal where x equals y; for example p0
    /// (10,20) and p1 (30,20) are drawn from (20,10) to (20,30), so a horizontal line becomes
    /// vertical.
    /// </summary>
    public static void DrawLineGlobal(this SKCanvas canvas, SKPoint p0, SKPoint p1, SKPaint paint)
    {
        if (!Rotate)
            canvas.DrawLine(p0, p1, paint);
        else
            canvas.DrawLine((float)p0.Y, (float)p0.X, (float)p1.Y, (float)p1.X, paint);
    }

    public static void GetArcPath(SKPoint center, double radius, double startAngle, double endAngle)
    {
        SKRect rect = new SKRect(
            (float)(center.X - radius),
            (float)(center.Y - radius),
            (float)(center.X + radius),
            (float)(center.Y + radius));
        if (endAngle < startAngle)
        {
            endAngle += 2 * Math.PI;
        }
        double angle = endAngle - startAngle;
        using (SKPath path = new SKPath())
        {
            path.AddArc(rect, (float)GeometryHelper.RadianToAngle(startAngle), (float)GeometryHelper.RadianToAngle(angle));
        }
    }

    /// <summary>
    /// Draws the arc of a circle around center from startAngle to endAngle, both in radians, using
    /// the shared arcPaint. The radians pass through GeometryHelper.RadianToAngle because
    /// SKPath.AddArc reads its start and sweep angles in degrees.
    /// </summary>
    public static void DrawArc(SKCanvas canvas, SKPoint center, double radius, double startAngle, double endAngle, double stroke, SKColor color)
    {
        SKRect rect = new SKRect(
            (float)(center.X - radius),
            (float)(center.Y - radius),
            (float)(center.X + radius),
            (float)(center.Y + radius));
        // Keeps the sweep positive by moving endAngle one full turn forward when it is the smaller
        // angle; for example start 3π/2 and end π/2 become start 3π/2 and end 5π/2, a sweep of π.
        if (endAngle < startAngle)
        {
            endAngle += 2 * Math.PI;
        }
        double angle = endAngle - startAngle;
        arcPaint.Color = color;
        arcPaint.StrokeWidth = (float)stroke;
        using (SKPath path = new SKPath())
        {
            path.AddArc(rect, (float)GeometryHelper.RadianToAngle(startAngle), (float)GeometryHelper.RadianToAngle(angle));
            canvas.DrawPath(path, arcPaint);
        }
    }

    /// <summary>
    /// Takes the two angles from the directions of p1 and p2 as seen from center, through
    /// GeometryHelper.Radian. The points set only the angles: the arc is drawn at radius even when
    /// they lie off that circle.
    /// </summary>
    public static void DrawArc(SKCanvas canvas, SKPoint center, double radius, SKPoint p1, SKPoint p2, double stroke, SKColor color)
    {
        double startAngle = GeometryHelper.Radian(center.ToPoint(), p1.ToPoint());
        double endAngle = GeometryHelper.Radian(center.ToPoint(), p2.ToPoint());
        DrawArc(canvas, center, radius, startAngle, endAngle, stroke, color);
    }

    /// <summary>
    /// Returns a new cubic path from P1 to P2 with control points C1 and C2. The caller owns this
    /// SKPath and must dispose it, whereas DrawBezier builds and disposes its own path.
    /// </summary>
    public static SKPath GetBezierPath(SKPoint P1, SKPoint P2,SKPoint C1, SKPoint C2)
    {
        var path = new SKPath();
        path.MoveTo(P1);
        path.CubicTo(C1, C2, P2);
        return path;
    }

    /// <summary>
    /// Uses the same angle handling as DrawArc, but returns the path instead of drawing it; the
    /// caller disposes the returned SKPath.
    /// </summary>
    public static SKPath GetArcPath(SKPoint center, double radius, SKPoint p1, SKPoint p2)
    {
        double startAngle = GeometryHelper.Radian(center.ToPoint(), p1.ToPoint());
        double endAngle = GeometryHelper.Radian(center.ToPoint(), p2.ToPoint());

        SKRect rect = new SKRect(
            (float)(center.X - radius),
            (float)(center.Y - radius),
            (float)(center.X + radius),
            (float)(center.Y + radius));
        if (endAngle < startAngle)
        {
            endAngle += 2 * Math.PI;
        }
        double angle = endAngle - startAngle;
        var path = new SKPath();
        path.AddArc(rect, (float)GeometryHelper.RadianToAngle(startAngle), (float)GeometryHelper.RadianToAngle(angle));
        return path;
    }

    /// <summary>
    /// Draws one cubic segment from P1 to P2 with controls C1 and C2 using the shared bezierPaint;
    /// the path exists only for this call.
    /// </summary>
    public static void DrawBezier(SKCanvas canvas, SKPoint P1, SKPoint P2, SKPoint C1, SKPoint C2, double stroke, SKColor color)
    {
        bezierPaint.Color = color;
        bezierPaint.StrokeWidth = (float)stroke;
        using (SKPath path = new SKPath())
        {
            path.MoveTo(P1);
            path.CubicTo(C1, C2, P2);
            canvas.DrawPath(path, bezierPaint);
        }
    }

    /// <summary>
    /// Strokes a path the caller has already built, after setting bezierPaint's color and width;
    /// the path stays owned by the caller.
    /// </summary>
    public static void DrawPathTest(SKCanvas canvas, SKPath path, double stroke, SKColor color)
    {
        bezierPaint.Color = color;
        bezierPaint.StrokeWidth = (float)stroke;
        canvas.DrawPath(path, bezierPaint);
    }

    /// <summary>
    /// Returns the advance width of text with this paint's current settings; the glyph bounds
    /// filled in alongside are discarded.
    /// </summary>
    public static float MeasureText(this SKPaint paint,string text)
    {
        var bounds = new SKRect();
        float width = paint.MeasureText(text, ref bounds);
        return width;
    }

    /// <summary>
    /// Measures with the shared textPaint inside lockTextPaint, because DrawText changes the same
    /// paint. Only size and alignment are set here, so the typeface is whatever the last DrawText
    /// left on textPaint, or the initial one. Size and alignment also stay changed after return.
    /// </summary>
    public static float MeasureText(string text, double size, SKTextAlign align = SKTextAlign.Left)
    {
        var bounds = new SKRect();
        lock (lockTextPaint)
        {
            textPaint.TextSize = (float)size;
            textPaint.TextAlign = align;

            float width = textPaint.MeasureText(text, ref bounds);
            return width;
        }
    }

    /// <summary>
    /// Draws text with its baseline half the glyph-bounds height below pos.Y, which roughly centers
    /// the text vertically on pos; the horizontal anchor follows textAlign. Returns the measured
    /// advance width. Every setting is written to the shared textPaint inside lockTextPaint, and
    /// MeasureText takes the same lock, so one call cannot pick up another call's size, color or
    /// typeface.
    /// </summary>
    public static float DrawText(SKCanvas canvas, Point pos, string text, Color fillColor, double fontSize, SKTextAlign textAlign = SKTextAlign.Left, string fontFamily = "Microsoft YaHei",
        SKFontStyleWeight weight = SKFontStyleWeight.Normal)
    {
        var bounds = new SKRect();
        lock (lockTextPaint)
        {
            textPaint.Color = fillColor.ToSKColor();
            textPaint.TextSize = (float)(fontSize);
            textPaint.TextAlign = textAlign;
            var fontinfo = TextView.GetFontInfo(fontFamily);
            textPaint.Typeface = fontinfo.GetTypeface(weight);

            float width = textPaint.MeasureText(text, ref bounds);
            // Example: a bounds height of 20 and a pos.Y of 100 put the baseline at 110.
            var p = new SKPoint((float)pos.X, (float)(pos.Y + bounds.Height / 2.0));
            canvas.DrawText(text, p, textPaint);
            return width;
        }
    }

    /// <summary>
    /// SKPoint form; converts the point to a WPF Point and forwards every argument to the overload
    /// above.
    /// </summary>
    public static float DrawText(SKCanvas canvas, SKPoint pos, string text, Color fillColor, double fontSize, SKTextAlign textAlign = SKTextAlign.Left, string fontFamily = "Microsoft YaHei",
        SKFontStyleWeight weight = SKFontStyleWeight.Normal)
    {
        return DrawText(canvas, pos.ToPoint(), text, fillColor, fontSize, textAlign, fontFamily, weight);
    }

    /// <summary>
    /// The built-in cargo picture (PNG) used when a cargo has none: a carton drawn once with
    /// SkiaSharp.
    /// </summary>
    public static byte[] defaultdata => defaultdataCache ??= DrawDefaultCargoPng();
    /// <summary>
    /// Null until defaultdata is first read; the ??= in that getter then draws the PNG once and
    /// hands back the same array on every later read.
    /// </summary>
    private static byte[] defaultdataCache = null;

    /// <summary>
    /// Renders the 128 by 128 placeholder on a transparent surface and returns it as PNG bytes. The
    /// drawing order matters: the filled box goes first, then the 20-pixel vertical band from x 54
    /// to 74 over it, then the 6-pixel outline last so it sits on top of both.
    /// </summary>
    private static byte[] DrawDefaultCargoPng()
    {
        // Fully qualified because the nested DrawingAsset.SKImageInfo class would otherwise be
        // chosen for the simple name.
        using (var surface = SKSurface.Create(new SkiaSharp.SKImageInfo(128, 128)))
        using (var fill = new SKPaint { Color = new SKColor(0xD8, 0x9A, 0x50), IsAntialias = true, Style = SKPaintStyle.Fill })
        using (var stroke = new SKPaint { Color = new SKColor(0x5F, 0x4A, 0x31), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 6 })
        using (var tape = new SKPaint { Color = new SKColor(0xEA, 0xC6, 0x92), IsAntialias = true, Style = SKPaintStyle.Fill })
        {
            var canvas = surface.Canvas;
            canvas.Clear(SKColors.Transparent);
            var box = new SKRect(8, 8, 120, 120);
            canvas.DrawRect(box, fill);
            canvas.DrawRect(new SKRect(54, 8, 74, 120), tape);
            canvas.DrawRect(box, stroke);
            // The encoded bytes are copied into a managed array, so disposing the snapshot and the
            // encoded data afterwards leaves the returned bytes intact.
            using (var image = surface.Snapshot())
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                return data.ToArray();
        }
    }

    /// <summary>
    /// The factor that shrinks the built-in cargo picture so its width becomes about size
    /// pixels; never below 1.
    /// </summary>
    public static double GetImageCompressionLevel(double size)
    {
        // Only the PNG header is decoded to get the width, which is 128 here. Example: size 32
        // gives 128 / 32 = 4; size 256 gives 0.5, which is raised to 1. A size of 0 or below is
        // first raised to 1, which gives 128.
        using (var codec = SKCodec.Create(new MemoryStream(defaultdata)))
            return Math.Max(1d, codec.Info.Width / Math.Max(1d, size));
    }

    /// <summary>
    /// Reads the whole file and decodes it. A missing file throws from File.ReadAllBytes, and data
    /// Skia cannot decode gives a null image.
    /// </summary>
    public static SKImage GetImage(string path)
    {
        SKImage image = SKImage.FromEncodedData(File.ReadAllBytes(path));
        return image;
    }

    /// <summary>
    /// Returns null when the collection or its current frame is null; otherwise returns the current
    /// frame's SKImageSource.
    /// </summary>
    public static SKImage GetImage(this FrameCollection frames)
    {
        return frames?.CurrentFrame?.SKImageSource;
    }

    /// <summary>
    /// Stretches the whole image into the rectangle at pos with the given size; a null image is
    /// skipped. Opacity becomes the paint's alpha: 0.5 gives 255 × 0.5 = 127.5, truncated to 127.
    /// The byte cast does not clamp, so opacity is expected to lie between 0 and 1.
    /// </summary>
    public static void DrawImage(SKCanvas canvas, SKImage img, SKPoint pos, SKSize size, double opacity = 1)
    {
        if (img == null) return;
        imgPaint.Color = new SKColor((byte)255, (byte)255, (byte)255, (byte)(255 * opacity));
        canvas.DrawImage(img, new SKRect(0, 0, img.Width, img.Height), new SKRect(pos.X, pos.Y, pos.X + size.Width, pos.Y + size.Height), imgPaint);
    }

    /// <summary>
    /// Sets antialiasing and filter quality on the shared imgPaint before drawing. Unlike opacity,
    /// these are not reset per call, so later calls to the shorter overload draw with them as well.
    /// </summary>
    public static void DrawImage(SKCanvas canvas, SKImage img, SKPoint pos, SKSize size, double opacity, bool isAntialias,
        SKFilterQuality quality)
    {
        imgPaint.IsAntialias = isAntialias;
        imgPaint.FilterQuality = quality;
        DrawImage(canvas, img, pos, size, opacity);
    }

    /// <summary>
    /// Draws a cached text image, as returned by GetTextImage, centered on pos. Item2 holds the
    /// text size in device-independent units, and the current zoom scales it; for example a width
    /// of 40 at zoom 2 spans 80 pixels, from pos.X - 40 to pos.X + 40.
    /// </summary>
    public static void DrawTextCache(SKCanvas canvas, SKPoint pos, System.Tuple<SKImage, SKRect> cache)
    {
        canvas.DrawImage(cache.Item1, new SKRect(pos.X - cache.Item2.Width * (float)Global.Canvas.ZoomFactor_Fast / 2.0f,
            pos.Y - cache.Item2.Height * (float)Global.Canvas.ZoomFactor_Fast / 2.0f,
            pos.X + cache.Item2.Width * (float)Global.Canvas.ZoomFactor_Fast / 2.0f,
            pos.Y + cache.Item2.Height * (float)Global.Canvas.ZoomFactor_Fast / 2.0f));
    }

    #region convertshape
    /// <summary>
    /// WPF's Rect constructor rejects negative sizes, so an SKRect with zero or negative width or
    /// height is returned as an empty rect at the origin instead of being passed through.
    /// </summary>
    public static Rect ToNormalRect(this SKRect skrect)
    {
        if (skrect.Width <= 0 || skrect.Height <= 0) return new Rect(0, 0, 0, 0);
        return new Rect(skrect.Left, skrect.Top, skrect.Width, skrect.Height);
    }

    /// <summary>
    /// 将浮点类型的SKRect转换为整数类型
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static SKRectI ToRectI(this Rect rect)
    {
        // The int casts truncate toward zero, so 2.7 becomes 2 and -1.5 becomes -1; edges are not
        // rounded outward.
        return new SKRectI((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
    }

    /// <summary>
    /// 将浮点类型的SKRect转换为整数类型
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static SKRectI ExpandRectI(this SKRect rect, float val)
    {
        // Grows each side by val, then rounds every edge up with Math.Ceiling, left and top
        // included; for example left 10.2 with val 2 becomes 8.2 and then 9, and right 20.2
        // becomes 22.2 and then 23.
        return new SKRectI((int)Math.Ceiling(rect.Left - val), (int)Math.Ceiling(rect.Top - val), (int)Math.Ceiling(rect.Right + val), (int)Math.Ceiling(rect.Bottom + val));
    }

    /// <summary>
    /// Grows the rect by val on every side, so width and height each gain 2 × val; the values pass
    /// through float, which drops double precision.
    /// </summary>
    public static Rect ExpandNormalRect(this Rect rect, float val)
    {
        return new Rect((float)(rect.Left - val), (float)(rect.Top - val), (float)(rect.Width + val * 2), (float)(rect.Height + val * 2));
    }

    /// <summary>
    /// Applies the same growth by val on each side, returned as an SKRect built from its edges.
    /// </summary>
    public static SKRect ExpandRect(this Rect rect, float val)
    {
        return new SKRect((float)(rect.Left - val), (float)(rect.Top - val), (float)(rect.Right + val), (float)(rect.Bottom + val));
    }

    /// <summary>
    /// Gives the same rect as ExpandNormalRect, with width computed as Right minus Left.
    /// </summary>
    public static Rect ExpandRectI(this Rect rect, float val)
    {
        return new Rect((float)(rect.Left - val), (float)(rect.Top - val), (float)(rect.Right - rect.Left + val + val), (float)(rect.Bottom - rect.Top + val + val));
    }

    /// <summary>
    /// Uses separate margins, valX on left and right and valY on top and bottom; a 10 by 10 rect at
    /// (0,0) with valX 2 and valY 1 becomes 14 by 12 at (-2,-1).
    /// </summary>
    public static Rect ExpandRectI(this Rect rect, float valX, float valY)
    {
        return new Rect((float)(rect.Left - valX), (float)(rect.Top - valY), (float)(rect.Right - rect.Left + valX + valX), (float)(rect.Bottom - rect.Top + valY + valY));
    }
    /// <summary>
    /// Rect位置偏移
    /// </summary>
    /// <param name="rect"></param>
    /// <param name="vector"></param>
    /// <returns></returns>
    public static Rect RectMove(this Rect rect, Vector vector)
    {
        return new Rect(rect.X + vector.X, rect.Y + vector.Y, rect.Width, rect.Height);
    }

    /// <summary>
    /// Rotates p1 about center by radian: it takes p1's angle and distance from center, adds radian
    /// to the angle, and converts back with cos and sin.
    /// </summary>
    public static Point GetRotatePoint(this Point center, Point p1, double radian)
    {
        double pRadian = GeometryHelper.Radian(center, p1) + radian;
        double dist = GeometryHelper.Dist(center, p1);
        var p = new Point(
            center.X + dist * Math.Cos(pRadian),
            center.Y + dist * Math.Sin(pRadian));
        return p;
    }

    /// <summary>
    /// Performs the same rotation, with the vector read as a point.
    /// </summary>
    public static Point GetRotatePoint(this Point center, Vector p1, double radian)
    {
        double pRadian = GeometryHelper.Radian(center, p1.ToPoint()) + radian;
        double dist = GeometryHelper.Dist(center, p1.ToPoint());
        var p = new Point(
            center.X + dist * Math.Cos(pRadian),
            center.Y + dist * Math.Sin(pRadian));
        return p;
    }

    /// <summary>
    /// Rotates all four corners about the given center by radian in the same polar way, then hands
    /// the rotated corners to GeometryHelper.CombinePoints and returns the Rect it builds.
    /// </summary>
    public static Rect GetRectRotateCenter(this Rect rect, Point center, double radian)
    {
        var topLeft = rect.TopLeft;
        var topRight = rect.TopRight;
        var bottomLeft = rect.BottomLeft;
        var bottomRight = rect.BottomRight;

        double angle1 = GeometryHelper.Radian(center, topLeft);
        double angle2 = GeometryHelper.Radian(center, topRight);
        double angle3 = GeometryHelper.Radian(center, bottomLeft);
        double angle4 = GeometryHelper.Radian(center, bottomRight);
        double dist1 = GeometryHelper.Dist(center, topLeft);
        double dist2 = GeometryHelper.Dist(center, topRight);
        double dist3 = GeometryHelper.Dist(center, bottomLeft);
        double dist4 = GeometryHelper.Dist(center, bottomRight);
        angle1 += radian;
        angle2 += radian;
        angle3 += radian;
        angle4 += radian;

        topLeft = new Point(center.X + dist1 * Math.Cos(angle1), center.Y + dist1 * Math.Sin(angle1));
        topRight = new Point(center.X + dist2 * Math.Cos(angle2), center.Y + dist2 * Math.Sin(angle2));
        bottomLeft = new Point(center.X + dist3 * Math.Cos(angle3), center.Y + dist3 * Math.Sin(angle3));
        bottomRight = new Point(center.X + dist4 * Math.Cos(angle4), center.Y + dist4 * Math.Sin(angle4));

        var rrect = GeometryHelper.CombinePoints(new List<Point>() { topLeft, topRight, bottomLeft, bottomRight });
        return rrect;
    }

    /// <summary>
    /// Turns the AgvView's SensorOffsetH and SensorOffsetV into a vector of the same length. Its
    /// angle is the Radian from the offset point to the origin, plus radian, minus a quarter turn.
    /// agv.View is cast with as, so a view that is not an AgvView gives null and the next line
    /// throws NullReferenceException.
    /// </summary>
    public static Vector GetOffsetOffset(this IAgv agv, double radian)
    {
        var newPoint = agv.View as AgvView;
        double distance = Math.Sqrt(newPoint.SensorOffsetH * newPoint.SensorOffsetH + newPoint.SensorOffsetV * newPoint.SensorOffsetV);
        double angle2 = GeometryHelper.Radian(new Point(newPoint.SensorOffsetH, newPoint.SensorOffsetV), new Point(0, 0)) + radian - Math.PI * 0.5;
        var p = new Vector(distance * Math.Cos(angle2), distance * Math.Sin(angle2));
        return p;
    }

    /// <summary>
    /// Rotates the rect's corners about its own center by radian, then shifts every corner by d1
    /// and by d2 along the direction radian2, a total of d1 + d2. For example d1 3, d2 2 and
    /// radian2 0 move the rotated corners 5 along +X. The moved corners then go to
    /// GeometryHelper.CombinePoints.
    /// </summary>
    public static Rect GetRectRotateBound(this Rect rect, double radius, double d1, double d2, double radian2, double radian)
    {
        var center1 = GeometryHelper.GetCenter(rect);
        var topLeft = rect.TopLeft;
        var topRight = rect.TopRight;
        var bottomLeft = rect.BottomLeft;
        var bottomRight = rect.BottomRight;

        double angle1 = GeometryHelper.Radian(center1, topLeft);
        double angle2 = GeometryHelper.Radian(center1, topRight);
        double angle3 = GeometryHelper.Radian(center1, bottomLeft);
        double angle4 = GeometryHelper.Radian(center1, bottomRight);
        double dist1 = GeometryHelper.Dist(center1, topLeft);
        double dist2 = GeometryHelper.Dist(center1, topRight);
        double dist3 = GeometryHelper.Dist(center1, bottomLeft);
        double dist4 = GeometryHelper.Dist(center1, bottomRight);
        angle1 += radian;
        angle2 += radian;
        angle3 += radian;
        angle4 += radian;
        double distanceX = d1 * Math.Cos(radian2);
        double distanceY = d1 * Math.Sin(radian2);
        var distance1 = new Vector(distanceX, distanceY);

        double distanceX2 = d2 * Math.Cos(radian2);
        double distanceY2 = d2 * Math.Sin(radian2);
        var distance2 = new Vector(distanceX2, distanceY2);
        topLeft = new Point(center1.X + dist1 * Math.Cos(angle1), center1.Y + dist1 * Math.Sin(angle1)) + distance1 + distance2;
        topRight = new Point(center1.X + dist2 * Math.Cos(angle2), center1.Y + dist2 * Math.Sin(angle2)) + distance1 + distance2;
        bottomLeft = new Point(center1.X + dist3 * Math.Cos(angle3), center1.Y + dist3 * Math.Sin(angle3)) + distance1 + distance2;
        bottomRight = new Point(center1.X + dist4 * Math.Cos(angle4), center1.Y + dist4 * Math.Sin(angle4)) + distance1 + distance2;

        var rrect = GeometryHelper.CombinePoints(new List<Point>() { topLeft, topRight, bottomLeft, bottomRight });
        return rrect;
    }

    /// <summary>
    /// Rotates about the rect's own center with no shift; otherwise the steps match the overload
    /// above.
    /// </summary>
    public static Rect GetRectRotateBound(this Rect rect, double radian)
    {
        var center1 = GeometryHelper.GetCenter(rect);
        var topLeft = rect.TopLeft;
        var topRight = rect.TopRight;
        var bottomLeft = rect.BottomLeft;
        var bottomRight = rect.BottomRight;

        double angle1 = GeometryHelper.Radian(center1, topLeft);
        double angle2 = GeometryHelper.Radian(center1, topRight);
        double angle3 = GeometryHelper.Radian(center1, bottomLeft);
        double angle4 = GeometryHelper.Radian(center1, bottomRight);

        double dist1 = GeometryHelper.Dist(center1, topLeft);
        double dist2 = GeometryHelper.Dist(center1, topRight);
        double dist3 = GeometryHelper.Dist(center1, bottomLeft);
        double dist4 = GeometryHelper.Dist(center1, bottomRight);
        angle1 += radian;
        angle2 += radian;
        angle3 += radian;
        angle4 += radian;
        topLeft = new Point(center1.X + dist1 * Math.Cos(angle1), center1.Y + dist1 * Math.Sin(angle1));
        topRight = new Point(center1.X + dist2 * Math.Cos(angle2), center1.Y + dist2 * Math.Sin(angle2));
        bottomLeft = new Point(center1.X + dist3 * Math.Cos(angle3), center1.Y + dist3 * Math.Sin(angle3));
        bottomRight = new Point(center1.X + dist4 * Math.Cos(angle4), center1.Y + dist4 * Math.Sin(angle4));

        var rrect = GeometryHelper.CombinePoints(new List<Point>() { topLeft, topRight, bottomLeft, bottomRight });
        return rrect;
    }

    /// <summary>
    /// Grows an SKRect by val on every side; a negative val shrinks it.
    /// </summary>
    public static SKRect ExpandRect(this SKRect rect, float val)
    {
        return new SKRect((float)(rect.Left - val), (float)(rect.Top - val), (float)(rect.Right + val), (float)(rect.Bottom + val));
    }


    /// <summary>
    /// 将浮点类型的SKRect转换为整数类型
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static SKRectI ToRectI(this SKRect rect)
    {
        // Uses truncating casts, as in the Rect overload of ToRectI.
        return new SKRectI((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
    }

    public static Point PointAdd(this Point point, Size size)
    {
        return new Point(point.X + size.Width, point.Y + size.Height);
    }

    public static Point PointAdd(this Point point, SKSize size)
    {
        return new Point(point.X + size.Width, point.Y + size.Height);
    }

    public static Point PointAddX(this Point point, double x)
    {
        return new Point(point.X + x, point.Y);
    }

    public static Point PointAddY(this Point point, double y)
    {
        return new Point(point.X, point.Y + y);
    }

    public static SKPoint GetCenter(this SKRect rect)
    {
        return new SKPoint(rect.MidX, rect.MidY);
    }

    /// <summary>
    /// Rect位置偏移
    /// </summary>
    /// <param name="rect"></param>
    /// <param name="vector"></param>
    /// <returns></returns>
    public static SKRect RectMove(this SKRect rect, Vector vector)
    {
        return new SKRect((float)(rect.Left + vector.X), (float)(rect.Top + vector.Y), (float)(rect.Right + vector.X), (float)(rect.Bottom + vector.Y));
    }

    /// <summary>
    /// Keeps the center and replaces the size; for example a rect from 0 to 10 resized to width 4
    /// spans 3 to 7.
    /// </summary>
    public static SKRect RectResize(this SKRect rect, Size size)
    {
        return new SKRect((float)(rect.MidX - size.Width / 2), (float)(rect.MidY - size.Height / 2), (float)(rect.MidX + size.Width / 2), ((float)rect.MidY + (float)size.Height / 2));
    }
    #endregion

    /// <summary>
    /// Scales a model-space length by the current zoom and clamps the result to min..max, so
    /// strokes and handles stay visible when zoomed out and stop growing when zoomed in. Example
    /// with val 1, min 1 and max 8: zoom 3 gives 3, zoom 0.5 gives 1, and zoom 20 gives 8.
    /// </summary>
    public static float NormalizeValue(double val, double min = 4.0, double max = 20.0)
    {
        double temp = val * Global.Canvas.ZoomFactor_Fast;
        if (temp < min) return (float)min;
        else if (temp > max) return (float)max;
        else return (float)temp;
    }

    /// <summary>
    /// Both endpoints go through ConvertPoint into view pixels. The drawn width is
    /// NormalizeValue(1, 1, 8), which is the zoom itself clamped to 1..8.
    /// </summary>
    public static void DrawGuideLine(this GuideLine guideLine, SKCanvas canvas)
    {
        SKPoint p1 = guideLine.P1.ConvertPoint();
        SKPoint p2 = guideLine.P2.ConvertPoint();
        float strokeWidth = guideLine.StrokeWidth.ConvertWithScale();
        float val = NormalizeValue(1, 1.0, 8);
        DrawLine(canvas, p1, p2, val, guideLine.Color);
    }

    /// <summary>
    /// Draws an edit handle as a square or circle around its position. With convertToWorld, the
    /// position goes through ConvertPoint and the size and border width are zoom-clamped, size to
    /// 8..30 and border to 1..8. Without it, the position and Global.HandlerSize are used as given
    /// and the border is 1. HandlerSize is a half-extent: squares span 2 × HandlerSize and circles
    /// use it as their radius.
    /// </summary>
    public static void DrawHandler(this Handler handler, SKCanvas canvas, bool convertToWorld = true)
    {
        SKPoint p = convertToWorld ? handler.Position.ConvertPoint() : handler.Position.ToSKPoint();
        float HandlerSize = convertToWorld ? NormalizeValue(Model.Global.HandlerSize, 8.0, 30.0) : Model.Global.HandlerSize;
        float val = convertToWorld ? NormalizeValue(1, 1.0, 8) : 1;
        Global.HandlerBorderPaint.StrokeWidth = val;
        // Size, P1, P2 and Point share the square style; Center and Rotate are full-size circles
        // in their own colors; C1 and C2 are circles at 0.8 of the size. Any other type draws
        // nothing. Each branch fills first and draws the border on top, and both shared Global
        // paints keep the last colors set.
        if (handler.Type == HandlerTypeEnum.Size)
        {
            Global.HandlerPaint.Color = Global.HandlerSizeColor;
            Global.HandlerBorderPaint.Color = Global.HandlerSizeBorderColor;
            canvas.DrawRect(new SKRect(p.X - HandlerSize, p.Y - HandlerSize, p.X + HandlerSize, p.Y + HandlerSize), Global.HandlerPaint);
            canvas.DrawRect(new SKRect(p.X - HandlerSize, p.Y - HandlerSize, p.X + HandlerSize, p.Y + HandlerSize), Global.HandlerBorderPaint);
        }
        else if (handler.Type == HandlerTypeEnum.Center)
        {
            Global.HandlerPaint.Color = Global.HandlerCenterColor;
            Global.HandlerBorderPaint.Color = Global.HandlerCenterBorderColor;
            canvas.DrawCircle(p.X, p.Y, HandlerSize, Global.HandlerPaint);
            canvas.DrawCircle(p.X, p.Y, HandlerSize, Global.HandlerBorderPaint);
        }
        else if (handler.Type == HandlerTypeEnum.Rotate)
        {
            Global.HandlerPaint.Color = Global.HandlerRotateColor;
            Global.HandlerBorderPaint.Color = Global.HandlerRotateBorderColor;
            canvas.DrawCircle(p.X, p.Y, HandlerSize, Global.HandlerPaint);
            canvas.DrawCircle(p.X, p.Y, HandlerSize, Global.HandlerBorderPaint);
        }
        else if (handler.Type == HandlerTypeEnum.P1)
        {
            Global.HandlerPaint.Color = Global.HandlerSizeColor;
            Global.HandlerBorderPaint.Color = Global.HandlerSizeBorderColor;
            canvas.DrawRect(new SKRect(p.X - HandlerSize, p.Y - HandlerSize, p.X + HandlerSize, p.Y + HandlerSize), Global.HandlerPaint);
            canvas.DrawRect(new SKRect(p.X - HandlerSize, p.Y - HandlerSize, p.X + HandlerSize, p.Y + HandlerSize), Global.HandlerBorderPaint);
        }
        else if (handler.Type == HandlerTypeEnum.P2)
        {
            Global.HandlerPaint.Color = Global.HandlerSizeColor;
            Global.HandlerBorderPaint.Color = Global.HandlerSizeBorderColor;
            canvas.DrawRect(new SKRect(p.X - HandlerSize, p.Y - HandlerSize, p.X + HandlerSize, p.Y + HandlerSize), Global.HandlerPaint);
            canvas.DrawRect(new SKRect(p.X - HandlerSize, p.Y - HandlerSize, p.X + HandlerSize, p.Y + HandlerSize), Global.HandlerBorderPaint);
        }
        else if (handler.Type == HandlerTypeEnum.C1)
        {
            Global.HandlerPaint.Color = Global.HandlerControlColor;
            Global.HandlerBorderPaint.Color = Global.HandlerControlBorderColor;
            canvas.DrawCircle((float)p.X, (float)p.Y, (float)(HandlerSize * 0.8), Global.HandlerPaint);
            canvas.DrawCircle((float)p.X, (float)p.Y, (float)(HandlerSize * 0.8), Global.HandlerBorderPaint);
        }
        else if (handler.Type == HandlerTypeEnum.C2)
        {
            Global.HandlerPaint.Color = Global.HandlerControlColor;
            Global.HandlerBorderPaint.Color = Global.HandlerControlBorderColor;
            canvas.DrawCircle((float)p.X, (float)p.Y, (float)(HandlerSize * 0.8), Global.HandlerPaint);
            canvas.DrawCircle((float)p.X, (float)p.Y, (float)(HandlerSize * 0.8), Global.HandlerBorderPaint);
        }
        else if (handler.Type == HandlerTypeEnum.Point)
        {
            Global.HandlerPaint.Color = Global.HandlerSizeColor;
            Global.HandlerBorderPaint.Color = Global.HandlerSizeBorderColor;
            canvas.DrawRect(new SKRect(p.X - HandlerSize, p.Y - HandlerSize, p.X + HandlerSize, p.Y + HandlerSize), Global.HandlerPaint);
            canvas.DrawRect(new SKRect(p.X - HandlerSize, p.Y - HandlerSize, p.X + HandlerSize, p.Y + HandlerSize), Global.HandlerBorderPaint);
        }
    }

    /// <summary>
    /// Returns five points, TL, BL, BR, TR and TL again, so the path closes on itself.
    /// </summary>
    public static List<Point> GetRectFourCornerToPathPoint(this Rect rect)
    {
        return new List<Point> { rect.TopLeft, rect.BottomLeft, rect.BottomRight, rect.TopRight, rect.TopLeft };
    }



    /// <summary>
    /// Renders text into a bitmap that DrawTextCache can reuse. The font size is multiplied by
    /// dpiScaleX so the pixels match the screen, and the returned SKRect's size is divided back by
    /// dpiScaleX. Example: size 48 at dpiScaleX 1.5 renders at 72, and a measured height of 60 is
    /// stored as 40. The caller owns the returned SKImage.
    /// </summary>
    public static Tuple<SKImage, SKRect> GetTextImage(string text, float size = 48)
    {
        Tuple<SKImage, SKRect> result = null;
        //get text size first
        SKBitmap bitmap = null;
        var rect = new SKRect();
        float fontSize = size * (float)Model.Global.Canvas.dpiScaleX;

        float xText = 0;
        SKImage image;
        using (var paint = new SKPaint
        {
            Color = SKColors.White,
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
            TextAlign = SKTextAlign.Left,
            TextSize = fontSize,
            Typeface = chinese,
        })
        {
            float width = paint.MeasureText(text, ref rect);
            // Width is rect.Right rather than rect.Width because the text is drawn from x 0 and
            // its glyphs end at Right; height is rect.Height. Both are truncated to int.
            bitmap = new SKBitmap((int)rect.Right, (int)rect.Height, false);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear();
                // rect.Top is negative, the glyph extent above the baseline, so drawing at y =
                // -rect.Top puts the top of the tallest glyph on row 0.
                canvas.DrawText(text, xText, -rect.Top, paint);
            }
        }
        image = SKImage.FromBitmap(bitmap);
        bitmap?.Dispose();
        // Only Size is divided, while Left and Top stay in scaled pixels; DrawTextCache reads only
        // Width and Height.
        rect.Size = new SKSize(rect.Size.Width / (float)Model.Global.Canvas.dpiScaleX, rect.Size.Height / (float)Model.Global.Canvas.dpiScaleX);
        result = new Tuple<SKImage, SKRect>(image, rect);

        return result;
    }

    /// <summary>
    /// Scales the rect by the DPI factors and applies no zoom or drag offset.
    /// </summary>
    public static Rect ConvertRectToView(Rect rect)
    {
        return new Rect(rect.X * Model.Global.Canvas.dpiScaleX, rect.Y * Model.Global.Canvas.dpiScaleX, rect.Width * Model.Global.Canvas.dpiScaleX, rect.Height * Model.Global.Canvas.dpiScaleY);
    }

    /// <summary>
    /// 模型坐标转view坐标
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static SKPoint ConvertPoint(this Vector pos, bool _fixed = false)
    {
        // Maps model to view: multiplies by ZoomFactor_Fast and adds DragOffset_Fast scaled by
        // DPI, so the drag offset is kept in device-independent units while the result is in
        // pixels. Example: pos (10,5), zoom 2, offset (100,50) and DPI 1.5 give (20 + 150, 10 +
        // 75) = (170, 85). With _fixed set, the coordinates pass through unchanged.
        if (!_fixed)
        {
            return new SKPoint((float)(pos.X * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX),
                               (float)(pos.Y * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY));
        }
        else
        {
            return new SKPoint((float)(pos.X), (float)(pos.Y));
        }
    }

    /// <summary>
    /// 模型坐标转view坐标
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static SKPoint ConvertPoint(this Point pos, bool _fixed = false)
    {
        // Same mapping for a WPF Point. The Global.Canvas values are read on every call, so
        // results follow the current zoom and pan.
        if (!_fixed)
        {
            return new SKPoint((float)(pos.X * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX),
                               (float)(pos.Y * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY));
        }
        else
        {
            return new SKPoint((float)(pos.X), (float)(pos.Y));
        }
    }



    public static Point ConvertPointReturnPoint(this Point pos)

    {
        // Scales by zoom divided by DPI and adds no drag offset; for example (10,0) at zoom 3 and
        // dpiScaleX 1.5 gives (20,0).
        return new Point((float)(pos.X * Model.Global.Canvas.ZoomFactor_Fast / Model.Global.Canvas.dpiScaleX), (float)(pos.Y * Model.Global.Canvas.ZoomFactor_Fast / Model.Global.Canvas.dpiScaleY));
    }

    public static SKPoint ConvertPoint(this PolygonView.PointHandler pos)
    {
        // Applies the same model-to-view mapping to the handler's Point.
        return new SKPoint((float)(pos.Point.X * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX),
                           (float)(pos.Point.Y * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY));
    }

    /// <summary>
    /// Maps the top-left corner like ConvertPoint and scales the size by zoom alone, so the right
    /// and bottom edges are the mapped corner plus width or height times zoom.
    /// </summary>
    public static SKRect ConvertRectToWorld(this Rect rect)
    {
        return new SKRect((float)(rect.X * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX),
                          (float)(rect.Y * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY),
                          (float)(rect.X * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX + rect.Width * Model.Global.Canvas.ZoomFactor_Fast),
                          (float)(rect.Y * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY + rect.Height * Model.Global.Canvas.ZoomFactor_Fast));
    }

    /// <summary>
    /// Integer form of ConvertRectToWorld; each edge is truncated toward zero after mapping.
    /// </summary>
    public static SKRectI ConvertRectIToWorld(this Rect rect)
    {
        return new SKRectI((int)(rect.X * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX),
                           (int)(rect.Y * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY),
                           (int)(rect.X * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX + rect.Width * Model.Global.Canvas.ZoomFactor_Fast),
                           (int)(rect.Y * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY + rect.Height * Model.Global.Canvas.ZoomFactor_Fast));
    }

    /// <summary>
    /// SKRect form of ConvertRectToWorld, with Left and Top as the corner.
    /// </summary>
    public static SKRect ConvertRectToWorld(this SKRect rect)
    {
        return new SKRect((float)(rect.Left * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX),
                          (float)(rect.Top * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY),
                          (float)(rect.Left * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX + rect.Width * Model.Global.Canvas.ZoomFactor_Fast),
                          (float)(rect.Top * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY + rect.Height * Model.Global.Canvas.ZoomFactor_Fast));
    }

    /// <summary>
    /// 视图坐标转模型坐标
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static SKRect ConvertRectToView(this SKRect rect)
    {
        // Maps view to model as the inverse of ConvertRectToWorld. It first sorts the edges, so a
        // rectangle dragged up or left still ends up with Left ≤ Right and Top ≤ Bottom. It then
        // subtracts the drag offset times DPI and divides by zoom; on X with zoom 2, offset 100
        // and dpiScaleX 1.5, 170 gives (170 - 150) / 2 = 10.
        var modelRect = new SKRect();
        if (rect.Left > rect.Right)
        {
            modelRect.Left = rect.Right;
            modelRect.Right = rect.Left;
        }
        else
        {
            modelRect.Left = rect.Left;
            modelRect.Right = rect.Right;
        }

        if (rect.Top > rect.Bottom)
        {
            modelRect.Top = rect.Bottom;
            modelRect.Bottom = rect.Top;
        }
        else
        {
            modelRect.Top = rect.Top;
            modelRect.Bottom = rect.Bottom;
        }
        return new SKRect((float)((modelRect.Left - Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX) / Model.Global.Canvas.ZoomFactor_Fast),
                          (float)((modelRect.Top - Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleX) / Model.Global.Canvas.ZoomFactor_Fast),
                          (float)((modelRect.Right - Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX) / Model.Global.Canvas.ZoomFactor_Fast),
                          (float)((modelRect.Bottom - Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleX) / Model.Global.Canvas.ZoomFactor_Fast));
    }

    public static Rect RectAddOffset(this Rect rect, Vector p1)
    {
        return new Rect(rect.X + p1.X, rect.Y + p1.Y, rect.Width, rect.Height);
    }

    public static Rect RectAddOffset(this Rect rect, Point p1)
    {
        return new Rect(rect.X + p1.X, rect.Y + p1.Y, rect.Width, rect.Height);
    }

    public static Point Invert(this Point p1)
    {
        return new Point(-p1.X, -p1.Y);
    }

    public static SKPoint AddOffset(this SKPoint point, Point p1)
    {
        return new SKPoint(point.X + (float)p1.X, point.Y + (float)p1.Y);
    }


    public static SKPoint AddOffset(this SKPoint point, Vector p1)
    {
        return new SKPoint(point.X + (float)p1.X, point.Y + (float)p1.Y);
    }

    public static SKPoint AddOffset(this SKPoint point, SKPoint p1)
    {
        return new SKPoint(point.X + p1.X, point.Y + p1.Y);
    }

    public static Point AddOffsetPoint(this SKPoint point, Point p1)
    {
        return new Point(point.X + p1.X, point.Y + p1.Y);
    }

    /// <summary>A point scaled by a factor about the origin (imported drawings to map units).</summary>
    public static Point ConvertWithScale(this Point pos, double scale)
    {
        return new Point(pos.X * scale, pos.Y * scale);
    }

    public static float ConvertWithScale(this double val)
    {
        // Converts a model length to pixels by zoom alone; DPI and drag offset do not apply
        // because a length has no position.
        return (float)(val * Model.Global.Canvas.ZoomFactor_Fast);
    }

    public static float ConvertWithScale(this float val)
    {
        return (float)(val * Model.Global.Canvas.ZoomFactor_Fast);
    }

    /// <summary>
    /// Widens a line width by a factor picked by its size: 1.5 from 16 up, 1.8 from 12 up, and 2
    /// below 12. Examples: 20 gives 30, 12 gives 21.6, and 4 gives 8.
    /// </summary>
    public static double MaxLineWidth(this float val)
    {
        if (val >= 16)
            return val * 1.5;
        else if (val >= 12)
            return val * 1.8;
        else if (val >= 8)
            return val * 2;
        else
            return val * 2;
    }

    public static Point ConvertPointNormal(this Point pos)
    {
        // ConvertPoint's mapping returned as a WPF Point; the float casts round the values to
        // single precision.
        return new Point((float)(pos.X * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.X * Model.Global.Canvas.dpiScaleX),
                         (float)(pos.Y * Model.Global.Canvas.ZoomFactor_Fast + Model.Global.Canvas.DragOffset_Fast.Y * Model.Global.Canvas.dpiScaleY));
    }

    public static SKPoint ConvertPointScale(this Point pos)
    {
        // Applies DPI scaling only, with no zoom or drag offset.
        return new SKPoint((float)(pos.X * Model.Global.Canvas.dpiScaleX),
                           (float)(pos.Y * Model.Global.Canvas.dpiScaleY));
    }

    public static SKSize ConvertSizeScale(this Size size)
    {
        return new SKSize((float)(size.Width * Model.Global.Canvas.dpiScaleX),
           (float)(size.Height * Model.Global.Canvas.dpiScaleY));
    }

    public static SKSize ConvertSize(this Size size, bool _fixed = false)
    {
        // Scales by zoom only; with _fixed set, the size passes through unchanged.
        if (!_fixed)
        {
            return new SKSize((float)(size.Width * Model.Global.Canvas.ZoomFactor_Fast),
               (float)(size.Height * Model.Global.Canvas.ZoomFactor_Fast));
        }
        else
        {
            return new SKSize((float)(size.Width), (float)(size.Height));
        }
    }

    public static SKRect ConvertRect(Point pos, Size size)
    {
        return new SKRect((float)pos.X, (float)pos.Y, (float)(pos.X + size.Width), (float)(pos.Y + size.Height));
    }

    public static SKRect ConvertRect(SKPoint pos, SKSize size)
    {
        return new SKRect((float)pos.X, (float)pos.Y, (float)(pos.X + size.Width), (float)(pos.Y + size.Height));
    }

    public static SKRect ConvertRect(SKPoint p1, SKPoint p2)
    {
        var rect = GeometryHelper.CalcBoundEx(new List<Point>() { p1.ToPoint(), p2.ToPoint() }, 5);
        return rect.ToSKRect();
    }

    public static SKPoint Center(SKPoint pos, SKSize size)
    {
        return new SKPoint(pos.X + size.Width / 2, pos.Y + size.Height / 2);
    }

    /// <summary>
    /// While Shift is held, the direction from point to p goes through GeometryHelper.RadianStd and
    /// AttachRadian with π/4 steps. The method then returns the point at the original distance in
    /// that direction, so the line keeps its length. The key state is read live on each call;
    /// without Shift, p comes back unchanged.
    /// </summary>
    public static Point NormalizeRadian(this Point point, Point p)
    {
        double distance = GeometryHelper.Dist(point, p);
        if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
        {
            double radian = GeometryHelper.RadianStd(GeometryHelper.Radian(point, p));
            radian = GeometryHelper.AttachRadian(radian, Math.PI / 4.0, Math.PI / 4.0);
            return GeometryHelper.GetPointOnCircle(point, distance, radian);
        }
        else
            return p;
    }

    /// <summary>
    /// While Shift is held, checks the two other corners of the axis-aligned rectangle spanned by
    /// point1 and point2, which are (point1.X, point2.Y) and (point2.X, point1.Y). It returns the
    /// first one closer to p than minDis and sets found. The first corner wins when both are close,
    /// and a distance equal to minDis does not count. Example: point1 (0,0), point2 (10,5), p
    /// (0.5,5) and minDis 1 return (0,5).
    /// </summary>
    public static Point NormalizePoint(Point point1, Point point2, Point p, double minDis, out bool found)
    {
        found = false;
        if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
        {
            var pp1 = new Point(point1.X, point2.Y);
            var pp2 = new Point(point2.X, point1.Y);
            var length1 = GeometryHelper.Dist(pp1, p);
            var length2 = GeometryHelper.Dist(pp2, p);
            if (length1 < minDis)
            {
                found = true;
                return pp1;
            }
            if (length2 < minDis)
            {
                found = true;
                return pp2;
            }
        }
        return p;
    }

    /// <summary>
    /// An ISDrawing passes when its Model.Network is the given network, compared by reference. With
    /// no network given, it passes when it has no FloorNet or its FloorNet is the current addition
    /// network. Anything failing those checks falls through to the last line, so any IGlobalView
    /// passes, including an ISDrawing that is also one.
    /// </summary>
    public static bool GetValidNetwork(this Model.IRenderThing render, Items.INetwork network = null)
    {
        if (render is ISDrawing drawing)
        {
            if (network != null)
            {
                if (ReferenceEquals(drawing.Model.Network, network)) return true;
            }
            else
            {
                if (drawing.FloorNet == null) return true;
                if (Model.Global.Instance.CurrentAdditionNetwork != null && ReferenceEquals(drawing.FloorNet, Model.Global.Instance.CurrentAdditionNetwork)) return true;
            }
        }
        return render is Model.IGlobalView;
    }

    /// <summary>
    /// An AgvView always passes, and so does anything without a FloorNet; otherwise only a FloorNet
    /// that is the current addition network, by reference, qualifies.
    /// </summary>
    public static bool GetValidNetwork2(this Model.IRenderThing drawing)
    {
        if (drawing.FloorNet == null || drawing is AgvView)
            return true;
        if (Model.Global.Instance.CurrentAdditionNetwork != null && ReferenceEquals(drawing.FloorNet, Model.Global.Instance.CurrentAdditionNetwork))
            return true;
        return false;
    }

    /// <summary>
    /// Works like the IRenderThing overload for an ISDrawing, but has no IGlobalView fallback. With
    /// no network given and a null CurrentAdditionNetwork, only a drawing without a FloorNet
    /// passes.
    /// </summary>
    public static bool GetValidNetwork(this ISDrawing drawing, Items.INetwork network = null)
    {
        if (network != null)
        {
            if (ReferenceEquals(drawing.Model.Network, network)) return true;
        }
        else
        {
            if (drawing.FloorNet == null) return true;
            if (ReferenceEquals(drawing.FloorNet, Model.Global.Instance.CurrentAdditionNetwork)) return true;
        }
        return false;
    }
    #endregion

    #region MyRegion
    /// <summary>
    /// Static initializers run in textual order, so lineColor, declared below, still holds its
    /// default when these four paints are created. This does not reach the screen, because each
    /// method sets the Color it draws with before drawing. Antialiasing is read from
    /// Global.Instance once, at class initialization, for every paint here.
    /// </summary>
    private static SKPaint CirclePaint = new SKPaint
    {
        Color = lineColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill
    };

    private static SKPaint CircleStrokePaint = new SKPaint
    {
        Color = lineColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 3f,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round
    };

    private static SKPaint RectFillPaint = new SKPaint
    {
        Color = lineColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill
    };

    private static SKPaint strokePaint = new SKPaint
    {
        Color = lineColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 3f,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round,
    };

    /// <summary>
    /// Public and mutable; reassigning it changes no paint, because each paint copied the SKColor
    /// value when it was created.
    /// </summary>
    public static SKColor lineColor = CoreHelper.ToColor("#ffffff").ToSKColor();

    private static SKPaint linePaint = new SKPaint
    {
        Color = lineColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 5f,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round
    };
    private static SKColor arcColor = CoreHelper.ToColor("#ffffff").ToSKColor();
    private static SKPaint arcPaint = new SKPaint
    {
        Color = arcColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 5f,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round
    };
    private static SKColor bezierColor = CoreHelper.ToColor("#ffffff").ToSKColor();
    private static SKPaint bezierPaint = new SKPaint
    {
        Color = bezierColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 5f,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round
    };

    /// <summary>
    /// SKFontManager.MatchCharacter picks a typeface, starting from the named family, that can
    /// render the given character; textPaint starts with it and GetTextImage always uses it.
    /// </summary>
    public static SKTypeface chinese = SKFontManager.Default.MatchCharacter("Courier New", '年');
    private static SKPaint textPaint = new SKPaint
    {
        Color = lineColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill,
        TextAlign = SKTextAlign.Center,
        TextSize = 30,
        Typeface = chinese
    };

    /// <summary>
    /// Guards textPaint for MeasureText and DrawText.
    /// </summary>
    private static readonly object lockTextPaint = new object();

    /// <summary>
    /// The initial alpha is overwritten by every DrawImage call, which sets Color from opacity.
    /// </summary>
    private static SKPaint imgPaint = new SKPaint
    {
        Color = new SKColor((byte)255, (byte)255, (byte)255, (byte)(127))
    };
    #endregion

    /// <summary>
    /// Holds one image in two forms, a WPF ImageSource and an SKImage, plus a base64 data URI, and
    /// SKImageLibrary keys it by its source path. It shares its name with SkiaSharp's SKImageInfo
    /// struct, so code inside DrawingAsset has to qualify the struct.
    /// </summary>
    public class SKImageInfo
    {
        public SKImageInfo(string imgSrc)
        {
            // Assigns through the ImgSrc setter, which starts loading the file.
            ImgSrc = imgSrc;
        }

        /// <summary>
        /// Creates an empty instance, filled in later through SetImgInfo, as GetSKImage does.
        /// </summary>
        public SKImageInfo()
        {

        }

        private string imgSrc = "";
        private ImageSource imageSource = null;
        private SKImage skImageSource = null;
        /// <summary>
        /// Static, so one lock covers every GetSKImage call whatever the url.
        /// </summary>
        private static readonly object lockGetSKImage = new object();
        public string Base64ImgData { get; set; }

        /// <summary>
        /// 操作其实信息
        /// </summary>
        /// <param name="src"></param>
        /// <param name="image"></param>
        public void SetImgInfo(string src, SKImage image)
        {
            // Sets the path and image directly, without touching the file, the UI thread or
            // ImageSource; GetSKImage uses it for images made in code.
            imgSrc = src;
            SKImageSource = image;
        }

        public string ImgSrc
        {
            get => imgSrc;
            // All of the work, storing the new path included, runs in the delegate handed to
            // ThreadInvoker.Instance.RunByUiThread, so the getter shows the new value only after
            // that delegate has run. A path to a missing file updates only the path and leaves
            // both images as they were.
            set
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    imgSrc = value;
                    if (File.Exists(imgSrc))
                    {
                        // A null result from PictureView.PathToImageSrc falls back to the shared
                        // NoPicImage, so ImageSource is set whenever the file exists.
                        var imgSource = PictureView.PathToImageSrc(imgSrc);
                        if (imgSource != null)
                        {
                            ImageSource = imgSource;
                        }
                        else
                        {
                            ImageSource = DrawingAsset.NoPicImage;
                        }

                        byte[] imgByte = File.ReadAllBytes(imgSrc);
                        string extension = Path.GetExtension(ImgSrc);
                        // A case-sensitive substring check on the extension decides the SVG
                        // branch.
                        if (extension.Contains("svg"))
                        {
                            Base64ImgData = "data:image/svg+xml;base64," + Convert.ToBase64String(imgByte);

                            var svg = new Svg.Skia.SKSvg();
                            var picture = svg.Load(ImgSrc);
                            // Rasterizes the SVG to a PNG in svgConvertTo, named after the file
                            // plus the current date and hour, so loading the same file again
                            // within that hour writes to the same PNG path.
                            string imgPath = (DrawingAsset.svgConvertTo + Path.GetFileNameWithoutExtension(ImgSrc) + "_" + System.DateTime.Now.ToString("yyyyMMddHH") + ".png");
                            Directory.CreateDirectory(Path.GetDirectoryName(imgPath));
                            // Saves at 2× scale on both axes over a transparent background, then
                            // reads the PNG back to make the SKImage.
                            svg.Save(imgPath, SKColors.Transparent, SKEncodedImageFormat.Png, 100, 2f, 2f);
                            SKImageSource = SKImage.FromEncodedData(File.ReadAllBytes(imgPath));
                        }
                        else
                        {
                            // Any other file gets the image/png data-URI prefix and is decoded
                            // straight from the file.
                            Base64ImgData = "data:image/png;base64," + Convert.ToBase64String(imgByte);
                            SKImageSource = SKImage.FromEncodedData(File.ReadAllBytes(ImgSrc));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Returns the library's image for url, or builds one with func and caches it. The indexer
        /// loads url as a file when one exists, so a file path is served from disk first, and func
        /// runs only when that yields no image. If url already has an entry, SKImagesAdd keeps the
        /// old one, so an image from func is returned without being stored. Returns null when
        /// neither source produces an image.
        /// </summary>
        public static SKImage GetSKImage(string url, Func<SKImage> func)
        {
            // The library takes its own lock while this one is held, so here the library lock is
            // always acquired second.
            lock (lockGetSKImage)
            {
                var image = DrawingAsset.SKImageLib[url]?.SKImageSource;
                if (image != null)
                    return image;
                else if (func != null)
                {
                    image = func?.Invoke();
                    if (image != null)
                    {
                        SKImageInfo info = new();
                        info.SetImgInfo(url, image);
                        DrawingAsset.SKImageLib.SKImagesAdd(info);
                        return image;

                    }
                }

            }
            return null;
        }

        public Size ImageOriginSize
        {
            get
            {
                // Returns the WPF ImageSource's Width and Height, or 0 by 0 when no ImageSource is
                // set.
                if (ImageSource == null) return new Size(0, 0);
                return new Size(ImageSource.Width, ImageSource.Height);
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return imageSource;
            }
            set
            {
                imageSource = value;
            }
        }

        public SKImage SKImageSource
        {
            get
            {
                return skImageSource;
            }
            set
            {
                skImageSource = value;
            }
        }
    }

    /// <summary>
    /// Path-keyed cache of SKImageInfo. The dictionary is concurrent, but the lock also spans each
    /// check-then-add, so two callers cannot create two entries for one path.
    /// </summary>
    public class SKImageLibrary
    {
        public ConcurrentDictionary<string, SKImageInfo> SKImages { get; set; } = new();

        private readonly object lockSKImages = new object();

        /// <summary>
        /// Loads the placeholder image at construction; SKImagePush adds nothing if that file does
        /// not exist.
        /// </summary>
        public SKImageLibrary()
        {
            //初始化默认图标
            SKImagePush(NoPicImageSrc);
        }

        /// <summary>
        /// Works as get-or-load: an unknown path that exists on disk is added and returned;
        /// otherwise the result is null.
        /// </summary>
        public SKImageInfo this[string imgSrc] => SKImagePush(imgSrc);

        /// <summary>
        /// 检测是否存在Img
        /// </summary>
        /// <param name="imgSrc"></param>
        /// <returns></returns>
        public bool HaveImg(string imgSrc)
        {
            lock (lockSKImages)
            {
                SKImages.TryGetValue(imgSrc, out SKImageInfo info);
                return info != null;
            }
        }

        /// <summary>
        /// 填充占位图片
        /// </summary>
        /// <param name="imgSrc"></param>
        /// <returns></returns>
        public SKImageInfo NoPic => SKImagePush(NoPicImageSrc);

        /// <summary>
        /// 通过地址获取
        /// </summary>
        /// <param name="imgSrc"></param>
        /// <returns></returns>
        public SKImageInfo SKImagePush(string imgSrc)
        {
            lock (lockSKImages)
            {
                // The new SKImageInfo starts loading in its constructor, and SKImagesAdd then
                // takes the same lock again, which Monitor allows on one thread. SKImagesAdd keys
                // by info.ImgSrc, which the setter assigns inside its RunByUiThread delegate, so
                // the entry is stored under the path only if that delegate has run by then.
                SKImages.TryGetValue(imgSrc, out SKImageInfo info);
                if (info != null) return info;
                if (File.Exists(imgSrc))
                {
                    SKImageInfo imageInfo = new SKImageInfo(imgSrc);
                    SKImagesAdd(imageInfo);
                    return imageInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// 添加Img
        /// </summary>
        /// <param name="imgSrc"></param>
        /// <returns></returns>
        public void SKImagesAdd(SKImageInfo info)
        {
            lock (lockSKImages)
            {
                // Keeps the first entry for a path and drops a second info with the same ImgSrc.
                if (!SKImages.ContainsKey(info.ImgSrc))
                    SKImages.TryAdd(info.ImgSrc, info);
            }
        }

        /// <summary>
        /// 移除Img
        /// </summary>
        /// <param name="imgSrc"></param>
        /// <returns></returns>
        public void SKImagesRemove(SKImageInfo info)
        {
            lock (lockSKImages)
            {
                // Removes the entry by ImgSrc; the SKImage inside is not disposed here.
                if (SKImages.ContainsKey(info.ImgSrc))
                    SKImages.Remove(info.ImgSrc, out _);
            }
        }
    }

    /// <summary>
    /// Folder for the PNGs rasterized from SVGs, under the application directory.
    /// </summary>
    public static string svgConvertTo = Associate.GetApplicationDirectory() + "\\Resources\\UserImgs\\";


    /// <summary>
    /// Placeholder path, loaded by SKImageLibrary's constructor and by NoPic.
    /// </summary>
    public static string NoPicImageSrc = Associate.GetApplicationDirectory() + "\\Resources\\Imgs\\default.png";
    /// <summary>
    /// WPF image used as ImageSource when PictureView.PathToImageSrc returns null.
    /// </summary>
    public static System.Windows.Media.DrawingImage NoPicImage = PictureView.ConvertSvg2Img(Associate.GetApplicationDirectory() + "\\Resources\\Imgs\\default.png");

    /// <summary>
    /// Shared library. Its initializer must stay after NoPicImageSrc, because static initializers
    /// run in textual order and the constructor reads that path.
    /// </summary>
    public static SKImageLibrary SKImageLib { get; set; } = new SKImageLibrary();
}
