/*
 * Draws and edits one polygon path on the SkiaSharp map canvas. The path is made of line, arc and
 * cubic clips held in Polygons, and the class also handles route overlays and mouse editing. Draw
 * shows the path only when its StationType matches the global station-type filter, and blocks hit
 * testing otherwise. CalcBound rebuilds the bound, the handler positions and the length from
 * Polygons, then runs Analysis at once or later, which sets the middle point and station
 * relations. DragHandler and the mouse handlers change the clips through point handlers and call
 * CalcBound again, so cached geometry follows every edit. While IsDrawing, three buttons next to
 * the start point choose the verb type for new segments.
 */
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System.Windows;
using System.Windows.Input;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using static BradeZo.Viewer.View.Controls.PolygonView;
using BradeZo.View.Widgets;
using static BradeZo.View.Widgets.RecordRouteLine;

namespace BradeZo.Viewer.View.Controls
{
    public partial class PolygonView : PathViewBase, IPath, IAgvOn
    {
        /// <summary>
        /// Previous start point, stored in the dwr field.
        /// </summary>
        public Point StartPointPrev
        {
            get => dwr;
            set => dwr = value;

        }

        /// <summary>
        /// Previous end point, stored in the dws field.
        /// </summary>
        public Point EndPointPrev
        {
            get => dws;
            set => dws = value;
        }

        /// <summary>
        /// Converted on each read, so it always reflects the current FillColor, including a colour
        /// set through SetFillColor.
        /// </summary>
        public SKColor SFillColor { get => FillColor.ToSKColor(); }

        /// <summary>
        /// Parses the colour string with CoreHelper.ToColor and keeps it as SpecialFillColor. It
        /// raises SpecialFillColorFlag and copies the colour into FillColor, then redraws through
        /// SafeInvalidate.
        /// </summary>
        public override void SetFillColor(string color)
        {
            SpecialFillColorFlag = true;
            SpecialFillColor = CoreHelper.ToColor(color);
            FillColor = SpecialFillColor;
            SafeInvalidate();
        }

        public List<double> ConveyorLimitRatios { get; set; } = null;
        public List<Point> ConveyorLimitPoints { get; set; } = null;
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // With no model or when hidden, nothing is drawn and the hit-test flags stay as they
            // were.
            if (Model == null || GetVisible() == false) return;
            var stn = Model as IPathModel;
            // When one station type is selected globally, only paths of exactly that type are
            // drawn. Paths with no type, or another type, get the NoHit flag and return, so they
            // are neither painted nor picked by the mouse.
            if (Global.Instance.SelecttedStationType != null)
            {
                if (stn.StationType != null)
                {
                    if (Global.Instance.SelecttedStationType != stn.StationType)
                    {
                        HitTestEnable |= (int)SCollectionHitTest.NoHit;
                        return;
                    }
                }
                else
                {
                    HitTestEnable |= (int)SCollectionHitTest.NoHit;
                    return;
                }
            }
            else if (Global.Instance.SelecttedSpecialStationType.Count > 0)
            {
                if (stn.StationType != null)
                {
                    var lst = Global.Instance.SelecttedSpecialStationType;
                    if (lst?.Count > 0 && lst.IndexOf(stn.StationType) == -1)
                    {
                        HitTestEnable |= (int)SCollectionHitTest.NoHit;
                        return;
                    }
                }
                else
                {
                    HitTestEnable |= (int)SCollectionHitTest.NoHit;
                    return;
                }
            }
            else
            {
                if (stn.StationType != null)
                {
                    HitTestEnable |= (int)SCollectionHitTest.NoHit;
                    return;
                }
            }
            // The path passed the filter, so NoHit is cleared to make it clickable again after an
            // earlier filtered frame.
            HitTestEnable &= ~(int)SCollectionHitTest.NoHit;

            // Cache the screen-space geometry that base.Draw and other drawing code read during
            // this frame.
            SCenter = DrawingAsset.ConvertPoint(Center, false);
            SSize = DrawingAsset.ConvertSize(Size, false);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            SPos = new SKPoint(SBound.Left, SBound.Top);
            SStartPoint = DrawingAsset.ConvertPoint(StartPoint, false);

            // Colour priority: disabled overrides unavailable, because it is assigned later. The
            // result is then faded by Alpha, which is scaled from 0–255.
            if (Unavailable)
                linePaint.Color = unavailablePath;
            if (!RouteEnable || !RouteDisableByStaDisable)
                linePaint.Color = disablePath;
            linePaint.Color = linePaint.Color.WithAlpha((byte)(linePaint.Color.Alpha * Alpha));
            // Selected or in-editing paths let each clip draw itself. Otherwise all clips are
            // merged into one SKPath so stroke, arrows and fill cover the whole outline.
            if (IsSelectted || IsDrawing)
            {
                Polygons.Foreach(polygon =>
                {
                    polygon.Path.Draw(canvas, from);
                });
            }
            else
            {
                bool start = true;
                using (var path = new SKPath())
                {
                    Polygons.Foreach(polygon =>
                    {
                        // Only the first clip sets the pen start. Later clips continue from where
                        // the previous one ended.
                        if (start)
                        {
                            start = false;
                            path.MoveTo(DrawingAsset.ConvertPoint(polygon.Path.StartPoint.Point, false));
                        }
                        if (polygon.Path is LineClip line)
                        {
                            path.LineTo(DrawingAsset.ConvertPoint(line.P2.Point, false));
                        }
                        else if (polygon.Path is ArcClip arc)
                        {
                            // The arc's bounding square is the screen center plus or minus the
                            // scaled radius. Its start and end angles are the directions from the
                            // center to P1 and P2.
                            var sCenter = DrawingAsset.ConvertPoint(arc.Center, false);
                            var rect = new SKRect((float)(sCenter.X - DrawingAsset.ConvertWithScale(arc.Radius)), (float)(sCenter.Y - DrawingAsset.ConvertWithScale(arc.Radius)), (float)(sCenter.X + DrawingAsset.ConvertWithScale(arc.Radius)), (float)(sCenter.Y + DrawingAsset.ConvertWithScale(arc.Radius)));
                            var sstart = sCenter.ToPoint();
                            var send = DrawingAsset.ConvertPoint(arc.P1.Point, false).ToPoint();
                            var sstart2 = sCenter.ToPoint();
                            var send2 = DrawingAsset.ConvertPoint(arc.P2.Point, false).ToPoint();
                            double radianStart = GeometryHelper.Radian(sstart, send);
                            double radianEnd = GeometryHelper.Radian(sstart2, send2);
                            // Keeps the sweep positive. For example, a start of 5.24 rad and an
                            // end of 0.52 rad give an end of 6.81, so the sweep is 1.57 rad, a
                            // quarter turn.
                            if (radianEnd < radianStart)
                                radianEnd += Math.PI * 2;
                            var sweepAngle = radianEnd - radianStart;
                            path.AddArc(rect, (float)radianStart.RadianToAngle(), (float)sweepAngle.RadianToAngle());

                            // For an arc drawn to the other side, the pen is moved back to P1, so
                            // the next clip starts from P1 and not from where AddArc ended.
                            if (arc.ArcOtherSide)
                            {
                                path.MoveTo(DrawingAsset.ConvertPoint(arc.P1.Point, false));
                            }
                        }
                        else if (polygon.Path is CubicClip cubic)
                        {
                            path.CubicTo(DrawingAsset.ConvertPoint(cubic.C1.Point, false), DrawingAsset.ConvertPoint(cubic.C2.Point, false), DrawingAsset.ConvertPoint(cubic.P2.Point, false));
                        }
                    });

                    // The paints are set up again here after the path is built, because the stroke
                    // colour now comes from GetStrokeColor and the width from the scaled stroke
                    // width. The same disable and unavailable overrides and Alpha fading apply as
                    // above.
                    fillPaint.Color = SFillColor;
                    linePaint.Color = GetStrokeColor();
                    if (Unavailable)
                        linePaint.Color = unavailablePath;
                    if (!RouteEnable || !RouteDisableByStaDisable)
                        linePaint.Color = disablePath;
                    linePaint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(GetStrokeWidth());
                    linePaint.Color = linePaint.Color.WithAlpha((byte)(linePaint.Color.Alpha * Alpha));
                    fillPaint.Color = fillPaint.Color.WithAlpha((byte)(fillPaint.Color.Alpha * Alpha));

                    // linePaint2 starts with the secondary-selection colour and the maximum width.
                    // The pocket-line branch below may change it, so it is reset afterwards.
                    linePaint2.Color = Global.Selectted2StrokeColor;
                    linePaint2.StrokeWidth = (float)DrawingAsset.MaxLineWidth(DrawingAsset.ConvertWithScale(GetStrokeWidth()));
                    // With pocket lines shown, an isolated path gets a 2-unit outline. It uses
                    // IsolateLineColor unless SingleEnterLine is set, which selects
                    // SingleEnterLineColor.
                    if (Global.Instance.ShowPocketLine)
                    {
                        if (IsIsolateLine)
                        {
                            if (!SingleEnterLine)// 未联通
                                linePaint2.Color = Global.IsolateLineColor;
                            else
                                linePaint2.Color = Global.SingleEnterLineColor;

                            linePaint2.StrokeWidth = (float)DrawingAsset.ConvertWithScale(2);
                            canvas.DrawPath(path, linePaint2);
                        }
                    }
                    linePaint2.Color = Global.Selectted2StrokeColor;
                    linePaint2.StrokeWidth = (float)DrawingAsset.MaxLineWidth(DrawingAsset.ConvertWithScale(GetStrokeWidth()));
                    // A path marked through SelecttedFlag1, for example by a related selection,
                    // gets the wide secondary-selection outline under its normal stroke.
                    if (SelecttedFlag1)
                        canvas.DrawPath(path, linePaint2);
                    // Two-way paths get a plain stroke. One-way paths get a coloured base stroke
                    // and then the arrow paint in the canvas background colour on top.
                    if (Direction == DirectionEnum.Both)
                    {
                        canvas.DrawPath(path, linePaint);
                    }
                    else if (Direction == DirectionEnum.StartToEnd)
                    {
                        PathHelper.ArrowPathPaint.Color = SCanvas.bgColor;
                        PathHelper.ArrowPathPaint.StrokeWidth = (float)DrawingAsset.MaxLineWidth(DrawingAsset.ConvertWithScale(GetStrokeWidth()));

                        // Base stroke colour priority, lowest to highest: normal line colour,
                        // secondary selection, primary selection, unavailable, disabled. The later
                        // assignments win.
                        SKColor bg = new SKColor();
                        if (IsSelectted)
                            bg = Global.SelecttedStrokeColor;
                        else if (SelecttedFlag1)
                            bg = Global.Selectted2StrokeColor;
                        else
                            bg = linePaint.Color;
                        if (Unavailable)
                            bg = unavailablePath;
                        if (!RouteEnable || !RouteDisableByStaDisable)
                            bg = disablePath;
                        oneDirectionLinePaint.Color = bg;
                        // Width is floored to whole pixels, so a scaled width of 3.7 is drawn at
                        // 3.
                        oneDirectionLinePaint.StrokeWidth = (float)Math.Floor((double)DrawingAsset.ConvertWithScale(GetStrokeWidth()));
                        canvas.DrawPath(path, oneDirectionLinePaint);

                        // Arrows are drawn only when the path is available and enabled. A disabled
                        // or unavailable one-way path shows just its base stroke.
                        if (!Unavailable && RouteEnable)
                            canvas.DrawPath(path, PathHelper.ArrowPathPaint);
                    }
                    else if (Direction == DirectionEnum.EndToStart)
                    {
                        PathHelper.ArrowPathPaintInvert.Color = SCanvas.bgColor;
                        PathHelper.ArrowPathPaintInvert.StrokeWidth = (float)DrawingAsset.MaxLineWidth(DrawingAsset.ConvertWithScale(GetStrokeWidth()));

                        SKColor bg = new SKColor();
                        if (IsSelectted)
                            bg = Global.SelecttedStrokeColor;
                        else if (SelecttedFlag1)
                            bg = Global.Selectted2StrokeColor;
                        else
                            bg = linePaint.Color;
                        if (Unavailable)
                            bg = unavailablePath;
                        if (!RouteEnable || !RouteDisableByStaDisable)
                            bg = disablePath;
                        oneDirectionLinePaint.Color = bg;
                        oneDirectionLinePaint.StrokeWidth = (float)Math.Floor((double)DrawingAsset.ConvertWithScale(GetStrokeWidth()));
                        canvas.DrawPath(path, oneDirectionLinePaint);

                        if (!Unavailable && RouteEnable)
                            canvas.DrawPath(path, PathHelper.ArrowPathPaintInvert);
                    }

                    // Fill is painted last, over the strokes, with the Alpha-faded fill colour.
                    canvas.DrawPath(path, fillPaint);
                }
            }

            // While the polygon is being drawn, the three verb buttons (line, bezier, arc) are
            // painted. The pressed verb takes precedence over the hovered one, then the plain
            // fill. A border and an icon follow for each button.
            if (IsDrawing)
            {
                // The button rectangles are kept in model coordinates by CalcBound and converted
                // to world space only for painting.
                var rect_btn1_s = DrawingAsset.ConvertRectToWorld(rect_btn1);
                var rect_btn2_s = DrawingAsset.ConvertRectToWorld(rect_btn2);
                var rect_btn3_s = DrawingAsset.ConvertRectToWorld(rect_btn3);
                if (CurrentVerbType == PolygonInfo.VerbTypeEnum.Line)
                    canvas.DrawRect(rect_btn1_s, paintBtnFillDown);
                else if (CurrentHoverVerbType == PolygonInfo.VerbTypeEnum.Line)
                    canvas.DrawRect(rect_btn1_s, paintBtnFillHover);
                else
                    canvas.DrawRect(rect_btn1_s, paintBtnFill);

                canvas.DrawRect(rect_btn1_s, paintBtn);
                DrawingAsset.DrawImage(canvas, LineImg, rect_btn1_s.Location, rect_btn1_s.Size, 1, Global.Instance.MapIsAntialias, SKFilterQuality.High);
                
                if (CurrentVerbType == PolygonInfo.VerbTypeEnum.Cubic)
                    canvas.DrawRect(rect_btn2_s, paintBtnFillDown);
                else if (CurrentHoverVerbType == PolygonInfo.VerbTypeEnum.Cubic)
                    canvas.DrawRect(rect_btn2_s, paintBtnFillHover);
                else
                    canvas.DrawRect(rect_btn2_s, paintBtnFill);
                
                canvas.DrawRect(rect_btn2_s, paintBtn);
                DrawingAsset.DrawImage(canvas, BezierImg, rect_btn2_s.Location, rect_btn2_s.Size, 1, Global.Instance.MapIsAntialias, SKFilterQuality.High);
                
                if (CurrentVerbType == PolygonInfo.VerbTypeEnum.Arc)
                    canvas.DrawRect(rect_btn3_s, paintBtnFillDown);
                else if (CurrentHoverVerbType == PolygonInfo.VerbTypeEnum.Arc)
                    canvas.DrawRect(rect_btn3_s, paintBtnFillHover);
                else
                    canvas.DrawRect(rect_btn3_s, paintBtnFill);

                canvas.DrawRect(rect_btn3_s, paintBtn);
                DrawingAsset.DrawImage(canvas, ArcImg, rect_btn3_s.Location, rect_btn3_s.Size, 1, Global.Instance.MapIsAntialias, SKFilterQuality.High);
            }
            // The route overlay is drawn after the shape itself, so it appears on top.
            IPath.DrawRouteWith(canvas, this);

            // When any AGVs are forbidden on this path, a label is drawn at KeyPoint with a scaled
            // text size.
            if (ForbiddenAgvsString?.Count > 0)
            {
                Point to_Poiint = KeyPoint;
                Point mid_point = to_Poiint;

                LineView.pathForbiddenAgvs.TextSize = DrawingAsset.ConvertWithScale(10);//可以改字体大小
                canvas.DrawText("Forbidden Agvs", DrawingAsset.ConvertPoint(mid_point, false), LineView.pathForbiddenAgvs);
            }

            // The base class draws last, over everything this method painted.
            base.Draw(canvas, from);
        }

        /// <summary>
        /// Draws a route over this path and returns the area it covers. An IRouteItem or a
        /// PathDirEx2 is split into the clips' partial ranges by RouteLineBaseFunc. A PathDirEx or
        /// another IPathDir covers every clip fully, in the direction given by InFrom. Any other
        /// route draws nothing and returns an empty Rect.
        /// </summary>
        public Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, object route, double restLength, bool invert)
        {
            if (route is IRouteItem irt)
            {
                // RouteLineBaseFunc decides, from the remaining length and invert, which clips are
                // touched and at which ratios. The callback then lets each clip draw that slice.
                return RouteLineBaseFunc(irt, restLength, invert, (path, infrom, ratio1, ratio2) =>
                {
                    return path.DrawRoute(canvas, info, infrom, ratio1, ratio2);
                });
            }
            else if (route is PathDirEx re)
            {
                var rects = new List<Rect>();
                // Entering at the start walks the clips in order. Entering at the end walks them
                // backwards. Each clip is drawn from ratio 0 to 1, and the returned value is the
                // whole Bound.
                if (re.InFrom == InFromEnum.Start)
                {
                    Polygons.Foreach(polygon =>
                    {
                        var rect = polygon.Path.DrawRoute(canvas, info, re.InFrom, 0, 1);
                        rects.Add(rect);
                        return false;
                    });
                }
                else if (re.InFrom == InFromEnum.End)
                {
                    Polygons.ForeachInvert(polygon =>
                    {
                        var rect = polygon.Path.DrawRoute(canvas, info, re.InFrom, 0, 1);
                        rects.Add(rect);
                        return false;
                    });
                }
                return Bound;
            }
            else if (route is PathDirEx2 re2)
            {
                // Only the part after the route's position remains. For example, a path length of
                // 100 with a Ratio of 0.3 leaves 70 to draw.
                var rest_length = re2.Path.PathLength * (1 - re2.Ratio);
                return RouteLineBaseFunc(re2, rest_length, (path, infrom, ratio1, ratio2) =>
                {
                    return path.DrawRoute(canvas, info, infrom, ratio1, ratio2);
                });
            }
            else if (route is IPathDir re3)
            {
                var rects = new List<Rect>();
                if (re3.InFrom == InFromEnum.Start)
                {
                    Polygons.Foreach(polygon =>
                    {
                        var rect = polygon.Path.DrawRoute(canvas, info, re3.InFrom, 0, 1);
                        rects.Add(rect);
                        return false;
                    });
                }
                else if (re3.InFrom == InFromEnum.End)
                {
                    Polygons.ForeachInvert(polygon =>
                    {
                        var rect = polygon.Path.DrawRoute(canvas, info, re3.InFrom, 0, 1);
                        rects.Add(rect);
                        return false;
                    });
                }
                return Bound;
            }
            return new Rect();
        }

        /// <summary>
        /// Marks every related station with the secondary selection flag to match this path's
        /// selection state, and redraws each one before the base handling runs.
        /// </summary>
        public override void SelecttedChanged()
        {
            StationInfos.Foreach(info =>
            {
                info.Station.SelecttedFlag1 = IsSelectted;
                info.Station.Invalidate();
            });
            base.SelecttedChanged();
        }

        public System.Geometry.IPathShape PathShape { get; set; }

        public Point MiddlePoint { get; set; }
        public double MiddlePointAngle { get; set; }
        /// <summary>
        /// Rebuilds the cached geometry from Polygons. It is skipped while a project is loading.
        /// The old route area goes into the dirty rects before Bound changes, so the previous
        /// overlay is repainted.
        /// </summary>
        public override void CalcBound()
        {
            if (Global.Instance.LoadingProject) return;
            DirtyRectsAdd(IPath.CalcDrawRouteWith(this));
            var polyrect = Polygons.GetBound();
            // Bound is the clip bounds grown by the stroke width, so thick strokes stay inside the
            // redraw area.
            Bound = DrawingAsset.ExpandNormalRect(polyrect, GetStrokeWidth());
            BoundCache = Polygons.GetBoundCache();

            List<Rect> rects = new List<Rect> { Bound };
            // While the buttons are shown, three square buttons sit in a row 20 units right of
            // StartPoint, and Bound grows to include them. With btn_size 20 and btn_space 5, the
            // second and third buttons sit 25 and 50 units right of the first.
            if(showBtn)
            {
                var startPoint = StartPoint;
                double x = startPoint.X + 20;
                double y = startPoint.Y;
                rect_btn1 = new Rect(x, y,btn_size, btn_size);
                rect_btn2 = DrawingAsset.RectMove(rect_btn1, new Vector((float)(btn_size + btn_space), 0));
                rect_btn3 = DrawingAsset.RectMove(rect_btn1, new Vector((float)((btn_size + btn_space) * 2), 0));
                rects.Add(rect_btn1);
                rects.Add(rect_btn2);
                rects.Add(rect_btn3);
            }
            Bound = GeometryHelper.CombineRect(rects);
            Center = Bound.GetCenter();
            Position = Bound.TopLeft;
            // Size uses the clip bounds without stroke or buttons. A zero dimension is raised to
            // 1. When both are zero, only the width is raised, because of the else-if.
            Size = new Size(polyrect.Width, polyrect.Height);
            if (Size.Width == 0)
                Size = new Size(1, Size.Height);
            else if (Size.Height == 0)
                Size = new Size(Size.Width, 1);


            var path = Polygons.GetPath();
            // Handler and attach-point positions are updated only after handlers have been
            // created, so the center, size, rotate and endpoint grips follow the new geometry.
            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Center;
                Handlers[HandlerTypeEnum.Size].Position = new Point(Bound.Right, Bound.Bottom);
                Handlers[HandlerTypeEnum.Rotate].Position = new Point(Bound.X + Bound.Width / 2, Bound.Top);

                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
                AttachPoints[AttachPointTypeEnum.Normal, "StartPoint"].Position = StartPoint;
                AttachPoints[AttachPointTypeEnum.Normal, "EndPoint"].Position = EndPoint;
            }

            PathLength = Polygons == null ? 0 : Polygons.PathLength;

            // Analysis runs only when not globally suppressed and not waiting for an invalidate.
            // While drawing it runs at once. Otherwise it is queued on delayTask, unless
            // DontAnalysis is set.
            if (Global.Instance.IgnoreAnalysis == false)
            {
                if (NeedInvalidate == false)
                {
                    if (IsDrawing)
                    {
                        Analysis();
                    }
                    else
                    {
                        if(DontAnalysis == false)
                        {
                            delayTask.Action(() =>
                            {
                                Analysis();
                            });
                        }
                    }
                }
            }
            // The base class runs last, after this class has updated Bound, Center, Position, Size
            // and PathLength.
            base.CalcBound();
        }
        /// <summary>
        /// Finds the point and tangent halfway along the path from the start. It stores the tangent
        /// in degrees, and both values keep their last values if the lookup fails. It then detects
        /// related stations unless skipRelation is set.
        /// </summary>
        public override void Analysis(bool skipRelation = false)
        {
            if (GetPosAndTangent(GetStartPoint(), 0.5f, out Point interpolatedPoint, out double interpolatedAngle) == true)
            {
                MiddlePoint = interpolatedPoint;
                MiddlePointAngle = interpolatedAngle.RadianToAngle();
            }

            if (skipRelation == false)
            {
                PathHelper.DetectRelationStation(this);
            }
        }

        #region Mouse Event
        
        #region Move Resize Rotate
        /// <summary>
        /// 拖拽操作
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="p"></param>
        public override void DragHandler(Handler handler, Point p)
        {
            // p arrives in canvas coordinates and is turned into view coordinates. All later
            // snapping and moving work on pTmp.
            Point pTmp = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.Point)
            {
                bool SameHorizon = false;
                // A point drag first tries to line the point up with the pairs of the first two
                // handlers, using a tolerance of 15. Only if that fails does it snap the direction
                // toward the first handler's pair.
                if (handler.PointHandlersCount > 0)
                {
                    if (handler.PointHandlersCount > 1) // 先校对直线
                    {
                        PointHandler ph1 = handler.GetPointHander(0).NormalizePair;
                        PointHandler ph2 = handler.GetPointHander(1).NormalizePair;
                        if (ph1 != null && ph2 != null)
                        {
                            Point pn = DrawingAsset.NormalizePoint(ph1.Point, ph2.Point, pTmp, 15, out bool sameHorizon);
                            if (sameHorizon)
                            {
                                SameHorizon = sameHorizon;
                                pTmp = pn;
                            }
                        }
                    }

                    if (SameHorizon == false) // 没有进行直线校对，则进行角度校对
                    {
                        PointHandler ph1 = handler.GetPointHander(0);
                        if (ph1 != null)
                        {
                            PointHandler ph2 = ph1.NormalizePair;
                            if (ph2 != null)
                                pTmp = DrawingAsset.NormalizeRadian(ph2.Point, pTmp);
                        }
                    }

                    // For each shared point: a cubic neighbour's control point at that end moves
                    // by the same offset as the point, so the handle follows the vertex. For other
                    // clips, a direction within π/18 (10°) of the previous clip's end tangent
                    // snaps to that tangent. Holding Alt turns the snap off.
                    if (handler.PointHandlersCount > 0)
                    {
                        handler.Foreach(ph =>
                        {
                            if (ph.Paths.Count > 0)
                            {
                                double distThreshold = 1;
                                Point point = ph.Point;
                                // The offset is measured from the point's current position before
                                // it moves. pTmp may still change through snapping for later paths
                                // in this loop.
                                Vector vector = pTmp - point;
                                ph.Paths.ForEach(path =>
                                {
                                    if (path is CubicClip mix)
                                    {
                                        if (GeometryHelper.PointEquals(ph.Point, mix.P2.Point, distThreshold))
                                            mix.C2.SetPoint(mix.C2.Point + vector);
                                        else if (GeometryHelper.PointEquals(ph.Point, mix.P1.Point, distThreshold))
                                            mix.C1.SetPoint(mix.C1.Point + vector);
                                    }
                                    else
                                    {
                                        var prev = PolygonCollectionHelper.Prev(path.Info, path.Parent.Polygons);
                                        if (prev != null && prev.Path != null)
                                        {
                                            double radian = GeometryHelper.Radian(path.StartPoint.Point, pTmp);
                                            double radian2 = prev.Path.EndPointRadian;
                                            if (GeometryHelper.StdDiff(radian, radian2) < Math.PI / 18 && (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                                            {
                                                pTmp = GeometryHelper.PointOnCircle(path.StartPoint.Point, GeometryHelper.Dist(path.StartPoint.Point, pTmp), radian2);
                                            }
                                        }
                                    }
                                });
                            }
                        });
                    }
                    // Every linked point handler takes the final position, so adjacent clips stay
                    // joined. Arc clips then adjust to the moved handler before the bounds are
                    // recalculated.
                    handler.Foreach(ph =>
                    {
                        ph.SetPoint(pTmp);
                        ph.Foreach(path =>
                        {
                            if (path is ArcClip ac)
                                ac.MoveHandler(handler);
                        });
                    }); // 修改一对相邻的点
                    CalcBound();
                }
            }
            else if (handler.Type == HandlerTypeEnum.C1) // 随曲线移动
            {
                // Dragging a first control point keeps the joint smooth. If the previous clip is
                // cubic, its C2 is mirrored to the opposite direction at its own length, unless
                // Alt is held. Otherwise the handle snaps to the previous end tangent within 10°.
                handler.Foreach(ph =>
                {
                    ph.Paths.ForEach(path =>
                    {
                        var prev = PolygonCollectionHelper.Prev(path.Info, path.Parent.Polygons);
                        if (prev != null && prev.Path != null)
                        {
                            {
                                double radian = GeometryHelper.Radian(path.StartPoint.Point, pTmp);
                                if (prev.Path is CubicClip cu)
                                {
                                    if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                                    {
                                        double dist = GeometryHelper.Dist(cu.EndPoint.Point, cu.C2.Point);
                                        // Adding π points C2 away from the new handle direction,
                                        // so both handles lie on one straight line through the
                                        // shared endpoint.
                                        cu.C2.SetPoint(GeometryHelper.PointOnCircle(cu.EndPoint.Point, dist, radian + Math.PI));
                                    }
                                }
                                else
                                {
                                    double radian2 = prev.Path.EndPointRadian;
                                    if (GeometryHelper.StdDiff(radian, radian2) < Math.PI / 18 && (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                                    {
                                        pTmp = GeometryHelper.PointOnCircle(path.StartPoint.Point, GeometryHelper.Dist(path.StartPoint.Point, pTmp), radian2);
                                    }
                                }
                            }
                        }
                    });
                    ph.SetPoint(pTmp);
                });
                CalcBound();
            }
            else if (handler.Type == HandlerTypeEnum.C2) // 随曲线移动
            {
                // Mirror case for the second control point, checked against the next clip. A cubic
                // next clip has its C1 turned to the same direction. Otherwise the handle snaps to
                // the reversed start tangent of the next clip within 10°.
                handler.Foreach(ph =>
                {
                    ph.Paths.ForEach(path =>
                    {
                        var next = PolygonCollectionHelper.Next(path.Info, path.Parent.Polygons);
                        if (next != null && next.Path != null)
                        {
                            {
                                double radian = GeometryHelper.Radian(pTmp, path.EndPoint.Point);
                                if (next.Path is CubicClip cu)
                                {
                                    if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                                    {
                                        double dist = GeometryHelper.Dist(cu.StartPoint.Point, cu.C1.Point);
                                        cu.C1.SetPoint(GeometryHelper.PointOnCircle(cu.StartPoint.Point, dist, radian));
                                    }
                                }
                                else
                                {
                                    double radian2 = next.Path.StartPointRadian;
                                    if (GeometryHelper.StdDiff(radian, radian2) < Math.PI / 18 && (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                                    {
                                        pTmp = GeometryHelper.PointOnCircle(path.EndPoint.Point, GeometryHelper.Dist(path.EndPoint.Point, pTmp), radian2 + Math.PI);
                                    }
                                }
                            }
                        }
                    });
                    ph.SetPoint(pTmp);
                });
                CalcBound();
            }
            else if(handler.Type == HandlerTypeEnum.Center)
            {
                Move(pTmp, false, -1);
            }
            else if(handler.Type == HandlerTypeEnum.Size)
            {
                double width = pTmp.X - Position.X;
                double height = pTmp.Y - Position.Y;
                if (width < 0)
                    width = 10;
                if (height < 0)
                    height = 10;
                Resize(new Size(width, height));
            }
            else if(handler.Type == HandlerTypeEnum.Rotate)
            {
                if (RecordCenter.X == double.MaxValue)
                    RecordCenter = Center;
                double radian = GeometryHelper.RadianStd(GeometryHelper.Radian(RecordCenter, pTmp) + Math.PI / 2);
                // Shift passes 45° to AttachRadian as both the step and the tolerance. Without
                // Alt, the angle is attached to 90° steps with a π/18 (10°) tolerance. Alt alone
                // leaves the angle free.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    double angleInterval = GeometryHelper.AngleToRadian(45);
                    radian = GeometryHelper.AttachRadian(radian, angleInterval, angleInterval);
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                {
                    double angleInterval = GeometryHelper.AngleToRadian(90);
                    radian = GeometryHelper.AttachRadian(radian, angleInterval, Math.PI / 18);
                }
                // The change from the stored Radian is shifted by π, reduced with CoreHelper.Mod
                // by 2π and shifted back. When Mod returns a value in [0, 2π), a change of 2π−0.2
                // becomes −0.2, so the shape turns the short way.
                double radian1 = radian - GeometryHelper.RadianStd(Radian);
                radian1 = CoreHelper.Mod(radian1 + Math.PI, 2 * Math.PI) - Math.PI;
                Radian = radian;
                Rotate(radian1);
                // Rotating can move the center, so the shape is moved back onto the recorded
                // center and the record is cleared to the double.MaxValue marker.
                if (RecordCenter.X != double.MaxValue)
                {
                    Move(RecordCenter, false, -1);
                    RecordCenter = new Point(double.MaxValue, double.MaxValue);
                }
            }
            base.DragHandler(handler, p);
        }

        public override void MultiMove(Point center, Vector vector)
        {
            // Locked paths ignore group moves, and the base class is not told either.
            if (GetIsLock()) return;
            Move(Center + vector, false, -1);
            base.MultiMove(center, vector);
        }
        public override void MultiResize(Point center, double xscale, double yscale)
        {
            // Locked paths ignore group resizing around the shared center.
            if (GetIsLock()) return;
            SizeChanged(center, xscale, yscale);
            base.MultiResize(center, xscale, yscale);
        }
        public override void MultiRotate(Point center, double radian)
        {
            // Locked paths ignore group rotation around the shared center.
            if (GetIsLock()) return;
            RadianChanged(center, radian);
            base.MultiRotate(center, radian);
        }

        public override void OnMouseUp(Point p, System.Windows.Input.MouseEventArgs e)
        {
            // Polygons gets the mouse-up first. Then any center still recorded from a rotation is
            // restored and cleared.
            Polygons.MouseUp(p);
            if (RecordCenter.X != double.MaxValue)
            {
                Move(RecordCenter, false, -1);
                RecordCenter = new Point(double.MaxValue, double.MaxValue);
            }
            base.OnMouseUp(p, e);
        }
        public override void OnMouseOver(Point p, System.Windows.Input.MouseEventArgs e)
        {
            // While drawing, hovering over a button records which verb it stands for, or None away
            // from the buttons, and redraws so the hover fill changes.
            if (IsDrawing)
            {
                if (rect_btn1.Contains(p))
                    CurrentHoverVerbType = PolygonInfo.VerbTypeEnum.Line;
                else if (rect_btn2.Contains(p))
                    CurrentHoverVerbType = PolygonInfo.VerbTypeEnum.Cubic;
                else if (rect_btn3.Contains(p))
                    CurrentHoverVerbType = PolygonInfo.VerbTypeEnum.Arc;
                else
                    CurrentHoverVerbType = PolygonInfo.VerbTypeEnum.None;
                Invalidate();
            }
            base.OnMouseOver(p, e);
        }
        public override void OnMouseDown(Point p, SCanvas.HitTestMouseClickCount cnt, System.Windows.Input.MouseEventArgs e)
        {
            // A click on a button sets CurrentVerbType and clears the hover state. It passes the
            // verb to Polygons for the segments that follow. Polygons.MouseDown still receives the
            // click afterwards, whether or not a button was hit.
            if (IsDrawing)
            {
                if (rect_btn1.Contains(p))
                    CurrentVerbType = PolygonInfo.VerbTypeEnum.Line;
                else if (rect_btn2.Contains(p))
                    CurrentVerbType = PolygonInfo.VerbTypeEnum.Cubic;
                else if (rect_btn3.Contains(p))
                    CurrentVerbType = PolygonInfo.VerbTypeEnum.Arc;

                if (rect_btn1.Contains(p) || rect_btn2.Contains(p) || rect_btn3.Contains(p))
                {
                    CurrentHoverVerbType = PolygonInfo.VerbTypeEnum.None;
                    MouseDownFlag = true;
                    Polygons.ChangeVerbType(CurrentVerbType);
                }
                Invalidate();
            }
            Polygons.MouseDown(p);
            base.OnMouseDown(p, cnt, e);
        }
        #endregion
        #endregion
    }
}
