/*
 * Draws a simplified, batched picture of the network when zoomed far out, and shows and fades a
 * quick-operation hint panel. DrawSimplePaths caches line groups by layer and station groups by
 * look in two fields, rebuilding them when RenderTimeCount moves, and issues one point-batch draw
 * call per group instead of drawing items one by one. SetQuickOperate shows the hint through
 * LongTimeQuickoOperate and schedules HideQuickOperate, which fades it from a background task via
 * the dispatcher. The size handler keeps ViewArea in unzoomed units.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using BradeZo.Items;
using Microsoft.Win32;
using System.Windows.Threading;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Windows.Media.Animation;
using SkiaSharp.Views.WPF;
using SkiaSharp;
using BradeZo.Model;
using static BradeZo.Viewer.View.Controls.StationView;
using ScintillaNET;
using DrawingAsset = BradeZo.Viewer.View.DrawingAsset;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {
        public void DrawSimplePaths(SKCanvas canvas)
        {
            // The simplified drawing happens only below a fast zoom factor of 0.2; at 0.2 or above
            // this method draws nothing.
            if (Global.Canvas.ZoomFactor_Fast < 0.2)
            {
                // The cached groups are rebuilt when either is null or the recorded render count
                // no longer matches the global one.
                if (lineGroups == null || RecordTimeCount != Global.Instance.RenderTimeCount)
                {
                    // Keeps only visible LineView paths in a valid network and groups them by
                    // their layer.
                    lineGroups = API.Paths
                        .Where(v => v is LineView line && DrawingAsset.GetValidNetwork(line, null) && line.GetVisible())
                        .Cast<LineView>()
                        .GroupBy(v=>new AType() { Layer = v.Layer }).ToList();
                }

                foreach (var item in lineGroups)
                {
                    if (item?.Count() == 0)
                        continue;
                    Layer layer = item.Key.Layer;
                    // This is a deferred query, so Any, Count and each foreach below re-run the
                    // filter; lines with a special colour or width, a disabled route or
                    // unavailable state are left out of the batch.
                    var group = item.Where(x => !x.SpecialColorFlag && !x.SpecialStrokeWidthFlag && x.RouteEnable && !x.Unavailable);
                    if (!group.Any())
                        continue;
                    // The whole batch uses the first line's stroke width, scaled and floored, and
                    // its colour, so every line in a layer is drawn alike.
                    float sw = (float)Math.Floor(DrawingAsset.ConvertWithScale(group.FirstOrDefault().GetStrokeWidth()));
                    SKColor c = group.FirstOrDefault().GetStrokeColor();
                    using (var _paint = new SKPaint()
                           {
                               Color = c,
                               Style = SKPaintStyle.Stroke,
                               StrokeWidth = (float)sw,
                               IsAntialias = false
                           })
                    {
                        // Two points per line: with SKPointMode.Lines each consecutive pair
                        // becomes one segment, e.g. 3 lines fill 6 slots drawn as (0,1), (2,3),
                        // (4,5).
                        SKPoint[] points = new SKPoint[group.Count() * 2];
                        int index = 0;
                        foreach (var lineView in group)
                        {
                            points[index] = DrawingAsset.ConvertPoint(lineView.P1);
                            points[index + 1] = DrawingAsset.ConvertPoint(lineView.P2);
                            index += 2;
                        }
                        canvas.DrawPoints(SKPointMode.Lines, points, _paint);
                    }
                    // Directional lines are drawn a second time over the base stroke using the
                    // arrow paint that matches their direction.
                    var startToEnd = group.Where(x => x.Direction == DirectionEnum.StartToEnd);
                    var startToEndCount = startToEnd.Count();
                    if (startToEndCount > 0)
                    {
                        SKPoint[] points = new SKPoint[startToEndCount * 2];
                        var index = 0;
                        foreach (var lineView in startToEnd)
                        {
                            points[index] = DrawingAsset.ConvertPoint(lineView.P1);
                            points[index + 1] = DrawingAsset.ConvertPoint(lineView.P2);
                            index += 2;
                        }
                        canvas.DrawPoints(SKPointMode.Lines, points, PathHelper.ArrowPathPaint);
                    }
                    // Same as above for the opposite direction, using the inverted arrow paint.
                    var endToStart = group.Where(x => x.Direction == DirectionEnum.EndToStart);
                    var endToStartCount = endToStart.Count();
                    if (endToStartCount > 0)
                    {
                        SKPoint[] points = new SKPoint[endToStartCount * 2];
                        var index = 0;
                        foreach (var lineView in endToStart)
                        {
                            points[index] = DrawingAsset.ConvertPoint(lineView.P1);
                            points[index + 1] = DrawingAsset.ConvertPoint(lineView.P2);
                            index += 2;
                        }
                        canvas.DrawPoints(SKPointMode.Lines, points, PathHelper.ArrowPathPaintInvert);
                    }
                }
                // Stations are grouped by simple icon, style, size and fill colour so each
                // distinct look needs one paint and one draw call.
                if(stationGroups == null || RecordTimeCount != Global.Instance.RenderTimeCount)
                    stationGroups = API.Stations.Where(x =>  DrawingAsset.GetValidNetwork(x.View, null)).Select(x=>x.View as StationView)
                        .GroupBy(v => new AType2() { SimpleIcon=v.SimpleIcon,StationViewStyle=v.StationViewStyle,Size=v.Size,FillColor=v.FillColor  }).ToList();
                foreach (var item in stationGroups)
                {
                    if (item?.Count() == 0)
                        continue;
                    var styles = item.Key.StationViewStyle;
                    var simpleIcon = item.FirstOrDefault()?.SimpleIcon;
                    var fillColor = item.Key.FillColor;
                    // When the colour's text starts with '#', its alpha is replaced with 30, e.g.
                    // "#FF112233" (9 chars) and "#112233" (7 chars) both become "#30112233".
                    string fills = item.Key.FillColor.ToString();
                    if (fills.StartsWith("#"))
                    {
                        if (fills.Length == 9)
                            fills = "#30" + fills.Substring(3);
                        else if(fills.Length == 7)
                            fills = "#30" + fills.Substring(1);
                        fillColor= CoreHelper.ToColor(fills).ToSKColor();
                    }
                    // The mark size comes from the group's width only; height is not used.
                    float size = DrawingAsset.ConvertWithScale(item.Key.Size.Width);

                    bool hasSecColor = false;
                    // Stations with an area, container or cargo icon switch to the matching shared
                    // paint colour, overriding the translucent fill above.
                    if (simpleIcon == SimpleIconEnum.WithArea)
                    {
                        fillColor = SDrawing.CargoAreaFill.Color;
                        hasSecColor = true;
                    }
                    else if (simpleIcon == SimpleIconEnum.WithContainer)
                    {
                        fillColor = SDrawing.SimplePalletPaint.Color;
                        hasSecColor = true;
                    }
                    else if (simpleIcon == SimpleIconEnum.WithCargo)
                    {
                        fillColor = SDrawing.SimpleCargoPaint.Color;
                        hasSecColor = true;
                    }
                    if (hasSecColor)
                    {
                        // For those icons, if the first station's first cargo area uses a real
                        // size, its real width converted to pixels and scaled replaces the mark
                        // size.
                        ICargoArea cargoArea = (item.FirstOrDefault()?.Model as Station).CargoAreas.FirstOrDefault();
                        if (cargoArea != null)
                        {
                            if (cargoArea.Info.UseRealSize)
                                size = (float)DrawingAsset.ConvertWithScale(API.ToPixelSize(cargoArea.Info.RealSize.Width));
                        }
                    }

                    // Stations with this style use qrCodeColor, which takes precedence over every
                    // colour chosen above.
                    if (styles == "二维码")
                    {
                        fillColor = qrCodeColor;
                    }


                    using (var _paint = new SKPaint()
                           {
                               Color = fillColor,
                               Style = SKPaintStyle.Stroke,
                               StrokeWidth = size,
                               FilterQuality = SKFilterQuality.Low,
                               IsAntialias = false
                           })
                    {
                        // One point per station at its key point; with SKPointMode.Points and
                        // stroke width set to size, each point renders as a mark of that width.
                        SKPoint[] points = new SKPoint[item.Count()];
                        int index = 0;
                        foreach (var lineView in item)
                        {
                            points[index] = DrawingAsset.ConvertPoint(lineView.KeyPoint);
                            index++;
                        }

                        canvas.DrawPoints(SKPointMode.Points, points, _paint);
                    }
                }
            }
        }
        #region 快捷操作提示
        /// <summary>
        /// 快捷操作提示 闪现 delayTime延迟渐隐时间
        /// </summary>
        /// <param name="keyStrings"></param>
        /// <param name="info"></param>
        /// <param name="delayTime"></param>
        public void SetQuickOperate(List<string> keyStrings, string info, int delayTime = 3000)
        {
            // Re-requesting the same text while the hint is already visible does nothing, so no
            // extra hide is scheduled.
            if (QuickOperate.Info == info && QuickOperate.Visibility == Visibility.Visible)
                return;
            // Calls passing only keyStrings and info resolve to the two-parameter overload, so
            // this one runs only when delayTime is given.
            LongTimeQuickoOperate(keyStrings, info);
            //创建一个延迟任务
            DelayTask d = new DelayTask(delayTime, true);
            d.Action(() => { HideQuickOperate(); });

        }

        /// <summary>
        /// 快捷操作提示 直到显示
        /// </summary>
        /// <param name="keyStrings"></param>
        /// <param name="info"></param>
        public void SetQuickOperate(List<string> keyStrings, string info)
        {
            LongTimeQuickoOperate(keyStrings, info);
            // Uses the shared delayLoadingTask field rather than a new task to schedule the hide.
            delayLoadingTask.Action(() => { HideQuickOperate(); });
        }

        public void LongTimeQuickoOperate(List<string> keyStrings, string info)
        {
            // Opacity is reset to 1 as well as making the panel visible, so a hint left partly
            // faded reappears fully opaque.
            QuickOperate.Init(keyStrings, info);
            QuickOperate.Opacity = 1;
            QuickOperate.Visibility = Visibility.Visible;
        }
        public void HideQuickOperate(bool quick = false)
        {
            if (quick)
            {
                // The immediate path collapses the panel, so it gives up its layout space, and
                // clears its content.
                QuickOperate.Visibility = Visibility.Collapsed;
                QuickOperate.Init(new List<string>(), "");
            }
            else
            {
                double opacity = 1;
                // The fade runs on a thread-pool task, so each opacity change is marshalled back
                // to the UI thread through Dispatcher.Invoke.
                Task.Run(async () =>
                {
                    while (opacity > 0)
                    {
                        // Steps of 0.1 about every 16 ms take roughly ten steps, around 160 ms,
                        // from fully opaque to transparent.
                        opacity -= 0.1;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            QuickOperate.Opacity = opacity;
                        }));

                        await Task.Delay(16);
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // After fading, the panel is set to Hidden, which keeps its layout space
                        // unlike the quick path, and its keys and text are cleared.
                        QuickOperate.Visibility = Visibility.Hidden;
                        QuickOperate.Init(new List<string>(), "");
                    }));
                });
            }
        }

        #endregion

        public void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // An explicit width is reset to NaN so the control sizes itself from its layout.
            if (!double.IsNaN(this.Width))
                this.Width = double.NaN;
            // Actual size is divided by ZoomFactor to give the visible area in unzoomed units,
            // e.g. 800 px wide at zoom 2 gives 400.
            prevSize = new Size(this.ActualWidth / ZoomFactor, ActualHeight / ZoomFactor);
            ViewArea = new Rect(prevPoint, prevSize);
            // Focus returns to mainBorder after every resize.
            this.mainBorder.Focus();
        }
    }

}
