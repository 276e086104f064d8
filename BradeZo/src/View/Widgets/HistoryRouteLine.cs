/*
 * Draws a recorded AGV route and its station markers onto a SkiaSharp canvas, and reports the area
 * the drawing covers. DrawRoute first lets each route's path draw itself. It then rings the first
 * entry station and, for each route, draws the exit-station ring, optional rotation and merge
 * wedges, two heading spokes and a text box beside the entry station. Each drawn piece adds a
 * rectangle to a list that is merged into the inherited Bound, which both DrawRoute and
 * GetRouteBound overwrite and return. Map positions pass through DrawingAsset.ConvertPoint and
 * sizes through ConvertWithScale before they are drawn.
 */
using SkiaSharp;
using SkiaSharp.Views.WPF;
using BradeZo.Model;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Algorithm;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BradeZo.Modules;

using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Vector = System.Windows.Vector;
using static BradeZo.Viewer.View.DrawingAsset;
using static BradeZo.Modules.Algorithm.GeometryHelper;
using static BradeZo.Viewer.View.CoreHelper;
using System;

namespace BradeZo.View.Widgets
{
    public class HistoryRouteLine : RouteLine
    {
        /// <summary>
        /// Passes a fixed display name and the agv to RouteLine; all styling below is static and
        /// shared by every instance.
        /// </summary>
        public HistoryRouteLine(IAgv agv) : base("历史导航线", agv)
        {
        }

        private static Color circle1 = ToColor("#303030"); //圆弧当前填充颜色
        private static SKColor circle2 = ToColor("#80303030").ToSKColor(); //圆弧当前填充颜色
        private static SKColor pathAgv = ToColor("#A8FF00").ToSKColor();    //小车图标路径颜色
        private static SKColor pathRoute = ToColor("#498BFF").ToSKColor();    //当前位置（到站）到下一站的路径颜色
        /// <summary>
        /// Ring radius in map units. Wedges use radius - 1 (11), and heading spokes end radius -
        /// stroke (9) units from the station centre.
        /// </summary>
        private static double radius = 12;
        private static double stroke = 3;
        private static SKColor rotateColor = ToColor("#90A8FF00").ToSKColor();   //旋转角度区域颜色
        private static SKColor mergeInfoColor = ToColor("#90FFA300").ToSKColor();   //融合角度
        /// <summary>
        /// Label box size in map units; the same unscaled size is added to the bounds list.
        /// </summary>
        private static double infoWidth = 40, infoHeight = 24;  //信息文本矩形区域
        private static SKColor infoColor = ToColor("#D0303030").ToSKColor();  //信息文本区域颜色
        private static SKColor infoStroke = ToColor("#80808080").ToSKColor(); //信息文本区域描边颜色

        private static Color textColor = ToColor("#FFFFFF"); //信息文本区域文本颜色
        private static Color textSelecttedColor = ToColor("#A8FF00"); //信息文本区域文本颜色


        public Rect DrawRoute(SKCanvas canvas, IAgv agv, RouteLineInfo info, SimpleRoutes routes)
        {
            // Collects the area of every drawn piece so the final bound covers paths, rings and
            // label boxes alike.
            List<Rect> rects = new List<Rect>();

            foreach (var route in routes.Routes)
            {
                // Paths are drawn before any marker, so the rings, wedges and labels painted later
                // lie on top of them.
                Rect rect1 = route.Path.DrawRoute(canvas, info, route.PathDir);
                // A path that drew nothing reports an empty rect and is left out. A straight
                // horizontal or vertical path has zero height or width, so it is widened to 1 (a
                // 50×0 rect becomes 50×1) and still has area when merged.
                if (rect1.Width == 0 && rect1.Height == 0){ continue; }
                if (rect1.Width == 0) rect1 = new Rect(rect1.Left, rect1.Top, 1, rect1.Height);
                if (rect1.Height == 0) rect1 = new Rect(rect1.Left, rect1.Top, rect1.Width, 1);
                rects.Add(rect1);
            }

            //绘制判断的站点(需要在起点画，防止被覆盖)
            if (routes.Routes.Count > 0)
            {
                // Only the first route's entry station is ringed here; the loop below rings each
                // route's exit station instead.
                var firstSim = routes.Routes.FirstOrDefault();
                // pos is null when the first route has no InStation, and then no ring is drawn.
                var pos = firstSim.InStation?.Position;
                if (pos != null)
                    DrawingAsset.DrawCircle(
                        canvas,
                        DrawingAsset.ConvertPoint(pos.Value).ToPoint(),
                        DrawingAsset.ConvertWithScale(radius),
                        circle1,
                        DrawingAsset.ConvertWithScale(stroke),
                        circle2);
            }

            //绘制的顺序要按照记录的顺序（起点站，方向检查站...）
            foreach (var route in routes.Routes)
            {
                // Both angles are degrees converted to radians for Cos/Sin. temp1 lies along the
                // AGV heading and temp2 along the path exit direction, each 9 map units from the
                // exit station; heading 0 at (100,100) gives temp1 (109,100).
                var currRadian = GeometryHelper.AngleToRadian(route.TargetAgvAngle);
                var outRadian = GeometryHelper.AngleToRadian(route.PathOutAngle);
                var tempPoint = route.OutStation.Position;
                var temp1 = new Point(tempPoint.X + (radius - stroke) * Math.Cos(currRadian),
                                        tempPoint.Y + (radius - stroke) * Math.Sin(currRadian));
                var temp2 = new Point(tempPoint.X + (radius - stroke) * Math.Cos(outRadian),
                                        tempPoint.Y + (radius - stroke) * Math.Sin(outRadian));
                DrawingAsset.DrawCircle(
                     canvas,
                     DrawingAsset.ConvertPoint(tempPoint).ToPoint(),
                     DrawingAsset.ConvertWithScale(radius),
                     circle1,
                     DrawingAsset.ConvertWithScale(stroke),
                     circle2);
                //旋转角度
                if (route.RotateAngle != 0)
                {
                    // The wedge is centred on the entry station, not on the exit station ringed
                    // above, and is one unit smaller than the ring.
                    var point = route.InStation.Position;
                    var centerPoint = DrawingAsset.ConvertPoint(point);
                    float r = (float)DrawingAsset.ConvertWithScale(radius - 1);
                    SKRect rect = new SKRect(centerPoint.X - r, centerPoint.Y - r, centerPoint.X + r, centerPoint.Y + r);
                    using (var path = new SKPath())
                    {
                        using (var paint = new SKPaint())
                        {
                            var sweepAngle = route.RotateAngle;
                            path.MoveTo(centerPoint);
                            // The arc starts at CurAgvAngle - RotateAngle and sweeps RotateAngle,
                            // so it always ends at the current heading; CurAgvAngle 90 with
                            // RotateAngle 30 fills 60° to 90°. MoveTo the centre plus Close turn
                            // the arc into a pie slice.
                            path.ArcTo(rect, (float)(route.CurAgvAngle - route.RotateAngle), (float)sweepAngle, false);
                            path.Close();
                            paint.Style = SKPaintStyle.Fill;
                            paint.Color = rotateColor;
                            paint.IsAntialias = BradeZo.Model.Global.Instance.MapIsAntialias;
                            canvas.DrawPath(path, paint);
                        }
                    }
                }
                //融合角度信息
                if (route.MergeIntoAngle != null && route.MergeIntoAngle != 0)
                {
                    var point = route.InStation.Position;
                    var centerPoint = DrawingAsset.ConvertPoint(point);
                    float r = (float)DrawingAsset.ConvertWithScale(radius - 1);
                    SKRect rect = new SKRect(centerPoint.X - r, centerPoint.Y - r, centerPoint.X + r, centerPoint.Y + r);
                    using (var path = new SKPath())
                    {
                        using (var paint = new SKPaint())
                        {
                            var sweepAngle = (double)(route.MergeIntoAngle == null ? 0 : route.MergeIntoAngle.Value);
                            path.MoveTo(centerPoint);
                            // Unlike the rotation wedge, this one starts at the current heading
                            // and sweeps away from it; CurAgvAngle 90 with MergeIntoAngle 20 fills
                            // 90° to 110°.
                            path.ArcTo(rect, (float)route.CurAgvAngle, (float)sweepAngle, false);
                            path.Close();
                            paint.Style = SKPaintStyle.Fill;
                            paint.Color = mergeInfoColor;
                            paint.IsAntialias = BradeZo.Model.Global.Instance.MapIsAntialias;
                            canvas.DrawPath(path, paint);
                        }
                    }
                }
                // The exit-direction spoke is drawn before the heading spoke, so where the two
                // overlap the heading spoke stays visible on top.
                DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(tempPoint).ToPoint(), DrawingAsset.ConvertPoint(temp2).ToPoint(),
                                                DrawingAsset.ConvertWithScale(stroke / 2), pathRoute);
                DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(tempPoint).ToPoint(), DrawingAsset.ConvertPoint(temp1).ToPoint(),
                                                DrawingAsset.ConvertWithScale(stroke / 2), pathAgv);

                //绘制方向信息
                var infoStart = route.InStation.Position;
                // The box's left edge is radius + stroke + 2 = 17 units right of the entry station
                // and its top edge is 12 units above it. Text starts 2 units in and 4 units down
                // from that corner.
                var infoRect = infoStart + new Vector(radius + stroke + 2, -radius);
                var infoString = infoRect + new Vector(2, 4);
                DrawingAsset.DrawRoundRect(
                    canvas,
                    DrawingAsset.ConvertPoint(infoRect).ToPoint(),
                    DrawingAsset.ConvertWithScale(infoWidth),
                    DrawingAsset.ConvertWithScale(infoHeight),
                    infoColor,
                    DrawingAsset.ConvertWithScale(1),
                    infoStroke);
                // Adding the box keeps the label inside the reported bound, not just the paths.
                rects.Add(new Rect(infoRect, new Size(infoWidth, infoHeight)));

                //绘制信息文本
                List<(bool, string)> infos = route.StringInfo;
                // Each entry is a (flag, text) pair drawn 7.5 units below the previous one. Row 0
                // and flagged rows show bare text, other rows are bracketed, and flagged rows use
                // the selected colour; [(false,"A"),(true,"B"),(false,"C")] gives A, a highlighted
                // B, then [C].
                for (int i = 0; i < infos.Count; i++)
                {
                    DrawingAsset.DrawText(
                        canvas,
                        DrawingAsset.ConvertPoint(infoString + new Vector(0, i * 7.5)).ToPoint(),
                        infos[i].Item1||i==0 ? infos[i].Item2 : string.Format("[{0}]", infos[i].Item2),
                        infos[i].Item1? textSelecttedColor : textColor,
                        DrawingAsset.ConvertWithScale(6));
                }
            }

            // Bound is replaced rather than extended, so it reflects only this call's drawing.
            Bound = GeometryHelper.CombineRect(rects);
            return Bound;
        }


        /// <summary>
        /// 获取绘制Rect
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="route"></param>
        /// <returns></returns>
        public Rect GetRouteBound(IAgv agv, SimpleRoutes route)
        {
            // A null agv or route returns an empty rect at the origin and leaves Bound unchanged.
            if (agv == null)
                return new Rect(0, 0, 0, 0);

            if (route == null)
                return new Rect(0, 0, 0, 0);

            List<Rect> rects = new List<Rect>();
            // Only path bounds are merged here. Unlike DrawRoute, rings and label boxes are not
            // included, and zero-width or zero-height rects are kept as they are.
            foreach (var item in route.Routes)
            {
                var next = item.Path.GetRouteBound(dir:null);
                var rect1 = next.bound;
                rects.Add(rect1);
            }
            Bound = GeometryHelper.CombineRect(rects);
            return Bound;
        }
    }
}
