/*
 * Draws a played-back route record for an AGV onto a SkiaSharp canvas, and returns the area it
 * covers. DrawRoute draws every record's path with one style, then redraws from the AGV's current
 * record onward with a second style that carries progress. It then rings the first entry station
 * and draws, per record, the exit ring, wedges, heading spokes and a text box. The two nested
 * PathDir types hand the drawing direction to IPath.DrawRoute, the second one with a progress
 * ratio. All drawn areas replace the inherited Bound, while GetRouteBound computes a bound from
 * name-matched paths without drawing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SkiaSharp;
using SkiaSharp.Views.WPF;

using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using static BradeZo.Viewer.View.DrawingAsset;
using static BradeZo.Modules.Algorithm.GeometryHelper;
using static BradeZo.Viewer.View.CoreHelper;
using System;
using BradeZo.Modules.Recorder;
using BradeZo.Modules;
namespace BradeZo.View.Widgets
{
    /// <summary>
    /// 绘制记录线
    /// </summary>
    public class RecordRouteLine : RouteLine
    {
        /// <summary>
        /// Passes a fixed display name and the agv to RouteLine; colours and sizes are static and
        /// shared across instances.
        /// </summary>
        public RecordRouteLine(IAgv agv) : base("记录导航线", agv)
        {
        }

        /// <summary>
        /// 绘制方向
        /// </summary>
        public class PathDirEx : PathDir
        {
            /// <summary>
            /// Adds nothing to PathDir; DrawRoute uses this type for the first pass over all
            /// records.
            /// </summary>
            public PathDirEx(InFromEnum startFrom, IPath path) : base(startFrom, path)
            {
            }
        }

        /// <summary>
        /// 绘制方向
        /// </summary>
        public class PathDirEx2 : PathDir
        {
            /// <summary>
            /// Progress handed to the path drawing in the second pass: the record matching the
            /// AGV's current entry station gets CurRouteRecordInfo.Ratio, and the records after it
            /// get 0.
            /// </summary>
            public double Ratio { get; set; }
            public PathDirEx2(InFromEnum startFrom, IPath path, double ratio) : base(startFrom, path)
            {
                this.Ratio = ratio;
            }
        }
        private static Color circle1 = ToColor("#303030"); //圆弧当前填充颜色
        private static SKColor circle2 = ToColor("#80303030").ToSKColor(); //圆弧当前填充颜色
        private static SKColor pathAgv = ToColor("#A8FF00").ToSKColor();    //小车图标路径颜色
        private static SKColor pathRoute = ToColor("#498BFF").ToSKColor();    //当前位置（到站）到下一站的路径颜色
        /// <summary>
        /// Ring radius in map units; wedges use 11 and the spokes reach 9 units out from the exit
        /// station.
        /// </summary>
        private static double radius = 12;
        private static double stroke = 3;
        private static SKColor rotateColor = ToColor("#90A8FF00").ToSKColor();   //旋转角度区域颜色
        private static SKColor mergeInfoColor = ToColor("#90FFA300").ToSKColor();   //融合角度
        /// <summary>
        /// Label box size in map units, also added unscaled to the bounds list.
        /// </summary>
        private static double infoWidth = 40, infoHeight = 24;  //信息文本矩形区域
        private static SKColor infoColor = ToColor("#D0303030").ToSKColor();  //信息文本区域颜色
        private static SKColor infoStroke = ToColor("#80808080").ToSKColor(); //信息文本区域描边颜色

        private static Color textColor = ToColor("#FFFFFF"); //信息文本区域文本颜色
        private static Color textSelecttedColor = ToColor("#A8FF00"); //信息文本区域文本颜色
        /// <summary>
        /// 绘制导航线
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="agv"></param>
        /// <param name="info"></param>
        /// <param name="info2"></param>
        /// <param name="recordInfos"></param>
        /// <returns></returns>
        public Rect DrawRoute(SKCanvas canvas, Items.Agv agv, RouteLineInfo info, RouteLineInfo info2, List<RecordPlayer.RouteRecordInfo> recordInfos)
        {
            // info styles the pass over all records and info2 the pass from the current record
            // onward; the second pass is painted later, so it lies over the first.
            List<Rect> rects = new List<Rect>();
            foreach (var item in recordInfos)
            {
                var path = item.Path;
                if (path == null) continue;
                // Direction is Start when the path's start point equals the entry station's key
                // point and End otherwise, so paths stored in either orientation draw the right
                // way; any result other than true picks End.
                Rect rect1 = path.DrawRoute(canvas, info, new PathDirEx(path.GetStartPoint().PointEquals(item.InStation.View.KeyPoint) == true ? InFromEnum.Start : InFromEnum.End, path));
                // Empty rects are dropped. A zero width or height becomes 1, so a vertical 0×80
                // path becomes 1×80 and still has area when merged.
                if (rect1.Width == 0 && rect1.Height == 0){ continue; }
                if (rect1.Width == 0) rect1 = new Rect(rect1.Left, rect1.Top, 1, rect1.Height);
                if (rect1.Height == 0) rect1 = new Rect(rect1.Left, rect1.Top, rect1.Width, 1);
                rects.Add(rect1);
            }
            // With no current record, only the first pass shows. begin turns on at the first
            // record whose InStation equals the current one and then stays on, so that record and
            // every later one are redrawn. Earlier records are skipped, and if none matches
            // nothing is redrawn.
            if (agv.CurRouteRecordInfo!=null)
            {
                var begin =false;
                foreach (var item in recordInfos)
                {
                    if (item.InStation == agv.CurRouteRecordInfo.InStation)
                    {
                        begin = true;
                    }
                    if (begin)
                    {
                        double v = 0;
                        // For records A, B, C with the AGV on B at ratio 0.4, B draws with 0.4 and
                        // C with 0. A later record sharing B's InStation would also get 0.4.
                        if (item.InStation == agv.CurRouteRecordInfo.InStation)
                        {
                            v = agv.CurRouteRecordInfo.Ratio;
                        }
                        else
                        {
                            v = 0;
                        }
                        var path = item.Path;
                        // Skipping a null path leaves begin set, so the records after it are still
                        // redrawn.
                        if (path == null) continue;
                        Rect rect1 = path.DrawRoute(canvas, info2, new PathDirEx2(path.GetStartPoint().PointEquals(item.InStation.View.KeyPoint) == true ? InFromEnum.Start : InFromEnum.End, path, v));
                        if (rect1.Width == 0 && rect1.Height == 0) { continue; }
                        if (rect1.Width == 0) rect1 = new Rect(rect1.Left, rect1.Top, 1, rect1.Height);
                        if (rect1.Height == 0) rect1 = new Rect(rect1.Left, rect1.Top, rect1.Width, 1);
                        rects.Add(rect1);
                    }
                   
                }
               
            }
           

            //绘制判断的站点(需要在起点画，防止被覆盖)
            if (recordInfos.Count > 0)
            {
                // The first station comes from looking up the record's In value in Global rather
                // than from its InStation object; when the lookup yields null, no ring is drawn.
                var firstInStation = Global.Instance.GetStation(recordInfos.FirstOrDefault()?.In);
                var pos = firstInStation?.Position;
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
            foreach (var item in recordInfos)
            {
                // Angles are degrees converted to radians. temp1 follows the AGV heading and temp2
                // the path exit direction, 9 units from the exit station; heading 90 at (0,0)
                // gives temp1 (0,9) in map units.
                var currRadian = GeometryHelper.AngleToRadian(item.TargetAgvAngle);
                var outRadian = GeometryHelper.AngleToRadian(item.PathOutAngle);
                var tempPoint = item.OutStation.Position;
                var temp1 = new Point(tempPoint.X + (radius - stroke) * Math.Cos(currRadian),
                                        tempPoint.Y + (radius - stroke) * Math.Sin(currRadian));
                var temp2 = new Point(tempPoint.X + (radius - stroke) * Math.Cos(outRadian),
                                        tempPoint.Y + (radius - stroke) * Math.Sin(outRadian));
                // Each exit station gets a ring here; the first entry station was ringed before
                // this loop.
                DrawingAsset.DrawCircle(
                     canvas,
                     DrawingAsset.ConvertPoint(tempPoint).ToPoint(),
                     DrawingAsset.ConvertWithScale(radius),
                     circle1,
                     DrawingAsset.ConvertWithScale(stroke),
                     circle2);
                //旋转角度
                if (item.RotateAngle != 0)
                {
                    // Centred on the entry station, one unit inside the ring radius.
                    var point = item.InStation.Position;
                    var centerPoint = DrawingAsset.ConvertPoint(point);
                    float r = (float)DrawingAsset.ConvertWithScale(radius - 1);
                    SKRect rect = new SKRect(centerPoint.X - r, centerPoint.Y - r, centerPoint.X + r, centerPoint.Y + r);
                    using (var path = new SKPath())
                    {
                        using (var paint = new SKPaint())
                        {
                            var sweepAngle = item.RotateAngle;
                            path.MoveTo(centerPoint);
                            // The arc starts at CurAgvAngle - RotateAngle and sweeps RotateAngle,
                            // so it ends at the current heading. CurAgvAngle 0 with RotateAngle
                            // -45 starts at 45 and sweeps back to 0. MoveTo the centre plus Close
                            // make it a pie slice.
                            path.ArcTo(rect, (float)(item.CurAgvAngle - item.RotateAngle), (float)sweepAngle, false);
                            path.Close();
                            paint.Style = SKPaintStyle.Fill;
                            paint.Color = rotateColor;
                            paint.IsAntialias = Global.Instance.MapIsAntialias;
                            canvas.DrawPath(path, paint);
                        }
                    }
                }
                //融合角度信息
                if (item.MergeIntoAngle != 0)
                {
                    var point = item.InStation.Position;
                    var centerPoint = DrawingAsset.ConvertPoint(point);
                    float r = (float)DrawingAsset.ConvertWithScale(radius - 1);
                    SKRect rect = new SKRect(centerPoint.X - r, centerPoint.Y - r, centerPoint.X + r, centerPoint.Y + r);
                    using (var path = new SKPath())
                    {
                        using (var paint = new SKPaint())
                        {
                            var sweepAngle = (double)item.MergeIntoAngle;
                            path.MoveTo(centerPoint);
                            // This slice starts at the current heading and sweeps by the merge
                            // angle; CurAgvAngle 90 with MergeIntoAngle 20 covers 90° to 110°.
                            path.ArcTo(rect, (float)item.CurAgvAngle, (float)sweepAngle, false);
                            path.Close();
                            paint.Style = SKPaintStyle.Fill;
                            paint.Color = mergeInfoColor;
                            paint.IsAntialias = Global.Instance.MapIsAntialias;
                            canvas.DrawPath(path, paint);
                        }
                    }
                }
                // The heading spoke is drawn second, so it stays on top where the two spokes
                // overlap.
                DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(tempPoint).ToPoint(), DrawingAsset.ConvertPoint(temp2).ToPoint(),
                                                DrawingAsset.ConvertWithScale(stroke / 2), pathRoute);
                DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(tempPoint).ToPoint(), DrawingAsset.ConvertPoint(temp1).ToPoint(),
                                                DrawingAsset.ConvertWithScale(stroke / 2), pathAgv);

                //绘制方向信息
                var infoStart = item.InStation.Position;
                // The box's left edge is 17 units right of the entry station and its top edge 12
                // units above; text starts at a (2,4) offset inside it.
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
                // Including the box keeps the label inside the reported bound.
                rects.Add(new Rect(infoRect, new Size(infoWidth, infoHeight)));

                //绘制信息文本
                for (int i = 0; i < item.InfoStringConv.Count; i++)
                {
                    // Rows are spaced 7.5 units apart. Row 0 and flagged rows show bare text,
                    // other rows are bracketed, and flagged rows use the selected colour.
                    DrawingAsset.DrawText(
                        canvas,
                        DrawingAsset.ConvertPoint(infoString + new Vector(0, i * 7.5)).ToPoint(),
                        item.InfoStringConv[i].Item1 || i == 0 ? item.InfoStringConv[i].Item2 : string.Format("[{0}]", item.InfoStringConv[i].Item2),
                        item.InfoStringConv[i].Item1 ? textSelecttedColor : textColor,
                        DrawingAsset.ConvertWithScale(6));
                }
            }

            // Bound is overwritten with this call's merged area only.
            Bound = GeometryHelper.CombineRect(rects);
            return Bound;
        }


        /// <summary>
        /// 获取绘制Rect
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="recordInfos"></param>
        /// <returns></returns>
        public Rect GetRouteBound(IAgv agv, List<RecordPlayer.RouteRecordInfo> recordInfos)
        {
            // A null agv returns an empty rect at the origin and leaves Bound unchanged.
            if (agv == null)
                return new Rect(0, 0, 0, 0);

            // A null or empty record list also returns the empty rect without touching Bound.
            if (recordInfos == null || recordInfos.Count == 0)
                return new Rect(0, 0, 0, 0);

            List<Rect> rects = new List<Rect>();
            // Paths are found by name rather than through each record's Path: PathName is matched
            // against DefaultName in Global.Instance.Paths, and the first match is taken. This
            // scans all paths once per record, and a name with no match gives null.
            var list =recordInfos.Select((x => Global.Instance.Paths.Where(y => y.DefaultName == x.PathName)?.FirstOrDefault())).ToList();
            foreach (var path in list)
            {
                // Unmatched names are skipped. Only path bounds are merged, so rings and label
                // boxes from DrawRoute are not included and zero-size rects are not widened.
                if (path == null) continue;
                var next = path.GetRouteBound(null);
                var rect1 = next.bound;
                rects.Add(rect1);
            }
            Bound = GeometryHelper.CombineRect(rects);
            return Bound;
        }
    }
}
