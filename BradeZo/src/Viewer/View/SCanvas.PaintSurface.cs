/*
 * Draws one frame of the map view onto a SkiaSharp canvas and adds two extra drawing passes, one
 * for point clouds and one for collision-area locks. OnPaintSurface reads and clears frame state
 * held in Model.Global.Instance, such as AllDirty, DirtyList, the redraw counters and the focus
 * settings. It also keeps its own timers and animation phases across calls. Off the map tab it
 * only advances animations and pending invalidations. On the map tab it clears or patches dirty
 * areas, draws items, attach lines and global views, then rebuilds the animated dash effects for
 * the next frame. Point clouds and area locks are drawn by their own methods, which read shared
 * paints and point lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SkiaSharp;
using BradeZo.Items;
using BradeZo.Viewer.View.Controls;
using BradeZo.Viewer.View.Controls.Info;
using static BradeZo.Model.Global;
using BradeZo.Modules.RegisterDir;
using BradeZo.Viewer;
using BradeZo.Model.Navigation;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas : UserControl
    {
        #region OnPaintSurface
        /// <summary>
        /// OnPaintSurface
        /// </summary>
        public bool OnPaintSurface(SKCanvas canvas, int width, int height)
        {
            // When drawing is stopped, the whole frame is skipped and true is returned, so the FPS
            // count, animation phases and dirty flags do not advance.
            if (Model.Global.Instance.StopDrawing)
                return true;

            // While refreshEngine is false, the theme's FPS settings are copied into the renderer
            // and the renderer is restarted. That call draws nothing and returns true, so real
            // drawing starts on the next call.
            if (refreshEngine == false)
            {
                DrawInLowLevelCanvas = Modules.RegisterDir.ThemeConfig.Instance.ImproveFPS;
                Model.Global.Instance.RenderImage.GlesRenderer.UseFixedFreq = Modules.RegisterDir.ThemeConfig.Instance.FixedFPS;
                Model.Global.Instance.RenderImage.GlesRenderer.Freq = Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue;
                Model.Global.Instance.RenderImage.GlesRenderer.RefreshEngine();
                refreshEngine = true;
                return true;
            }
            FPSCalc();

            // The control-area hatch is rebuilt only when the fast zoom factor changes, because
            // its line width and spacing go through ConvertWithScale and would otherwise keep the
            // old zoom. The old native effect is disposed before it is replaced.
            if (zoomPrev != ZoomFactor_Fast)
            {
                if (ControlAreaView.ControlFillPaint.PathEffect != null)
                {
                    ControlAreaView.ControlFillPaint.PathEffect.Dispose();
                    ControlAreaView.ControlFillPaint.PathEffect = null;
                }
                // The lattice uses 1-unit lines rotated 135 degrees with a 30 by 50 unit spacing,
                // all scaled to the current zoom.
                ControlAreaView.ControlFillPaint.PathEffect = SKPathEffect.Create2DLine(DrawingAsset.ConvertWithScale(1), Multiply(SKMatrix.CreateRotationDegrees(135), SKMatrix.CreateScale(DrawingAsset.ConvertWithScale(30), DrawingAsset.ConvertWithScale(50))));
                zoomPrev = ZoomFactor_Fast;
            }

            // On any other tab nothing is drawn. Animations still run, and pending invalidations
            // become dirty flags with fresh bounds, so the items are current when the map tab
            // returns. The method returns false here.
            if (Model.Global.Instance.ActiveTabName != "Tab_Map")
            {


                // The visible networks are the current network plus the additional one when
                // present. AGVs outside these networks are appended so that they still animate and
                // invalidate.
                List<INetwork> networks = new List<INetwork>();
                networks.Add(Model.Global.Instance.CurrentNetwork);
                if (Model.Global.Instance.CurrentAdditionNetwork != null)
                    networks.Add(Model.Global.Instance.CurrentAdditionNetwork);

                //Stations Circles
                foreach (var item in networks.SelectMany(x => x.Items).Concat(Model.API.Agvs.Where(x => !networks.Contains(x.Network))))
                {
                    // An animating view draws itself directly. Otherwise a pending invalidation
                    // recomputes the bounds, marks the view dirty and clears NeedInvalidate, so
                    // each request is handled once.
                    if (item.View.Animating)
                    {
                        item.View.AnimateDraw(canvas);
                    }
                    else if (item.View.NeedInvalidate)
                    {
                        item.View.CalcBound();
                        item.View.IsDirty = true;
                        item.View.NeedInvalidate = false;
                    }
                }
                return false;
            }
            // ReDrawCountTmp is reset for this frame and appended to ReDrawCountList at the end,
            // which gives one redraw count per map frame.
            Model.Global.Instance.ReDrawCountTmp = 0;
            Model.Global.Instance.RenderCount++;
            // Duration makes the difference absolute, so RenderTimeCount goes up at most once per
            // second of wall time; for example, with frames at 0, 400 and 1000 ms, only the 1000
            // ms frame increments it.
            TimeSpan value = renderTimeCountRecord.Subtract(DateTime.Now);
            value = value.Duration();
            if (value.TotalMilliseconds >= 1000)
            {
                renderTimeCountRecord = DateTime.Now;
                Model.Global.Instance.RenderTimeCount++;
            }

            // allDirty records whether the canvas was already cleared before the dirty-area pass,
            // so the later check does not clear and reset a second time.
            bool allDirty = false;
            if (Model.Global.Instance.AllDirty)
            {
                allDirty = true;
                NeedRedrawGrid = true;
                NeedRedrawPaths = true;
                canvas.Clear();
                Model.Global.Instance.DirtyList.Clear();
            }
            // While an editor object is open, every frame becomes a full redraw. Because the flag
            // is set after the first check, the clear for it happens in the second block, after
            // DrawByDirtyArea.
            if (Model.Global.Instance.AgvMapEditorObject != null)
                Model.Global.Instance.AllDirty = true;
            // dirty holds the result of the dirty-area pass and later decides both the flush and
            // the return value.
            bool dirty = Model.Global.Instance.DirtyList.DrawByDirtyArea(canvas);

            // If AllDirty became true only after the first check, for example through an open
            // editor object, the canvas is cleared after the dirty-area pass. That discards what
            // the pass drew, and the grid and paths are flagged for redraw.
            if (Model.Global.Instance.AllDirty)
            {
                if (!allDirty)
                {
                    NeedRedrawGrid = true;
                    NeedRedrawPaths = true;
                    canvas.Clear();
                    Model.Global.Instance.DirtyList.Clear();
                }
            }

            // The arrow effects are created once and then reused, with a 24-unit spacing scaled at
            // the zoom in force when they were first created.
            if (PathHelper.ArrowPathPaint.PathEffect == null)
                PathHelper.ArrowPathPaint.PathEffect = SKPathEffect.Create1DPath(PathHelper.ArrowPath, DrawingAsset.ConvertWithScale(24), 0, SKPath1DPathEffectStyle.Rotate);

            if (PathHelper.ArrowPathPaintInvert.PathEffect == null)
                PathHelper.ArrowPathPaintInvert.PathEffect = SKPathEffect.Create1DPath(PathHelper.ArrowPathInvert, DrawingAsset.ConvertWithScale(24), 0, SKPath1DPathEffectStyle.Rotate);

            // In focus view mode the history-direction arrows are rebuilt every frame with a
            // falling phase, so they appear to move along the path. The phase drops by 0.5 per
            // frame and resets to one full spacing at 0; for example, with a spacing of 20 it runs
            // 19.5, 19, down to 0.5, then 0 becomes 20 again.
            if (Model.Global.Instance.FocusViewMode)
            {
                LineView.HistoryDirectionPathPaint?.PathEffect?.Dispose();
                LineView.HistoryDirectionPathPaintInvert?.PathEffect?.Dispose();

                LineView.HistoryDirectionPathPaint.PathEffect = null;
                LineView.HistoryDirectionPathPaintInvert.PathEffect = null;
                LineView.HistoryDirectionPathPaint.PathEffect = SKPathEffect.Create1DPath(LineView.HistoryDirectionPath, DrawingAsset.ConvertWithScale(20), historyArrowPhase, SKPath1DPathEffectStyle.Rotate);
                LineView.HistoryDirectionPathPaintInvert.PathEffect = SKPathEffect.Create1DPath(LineView.HistoryDirectionPathInvert, DrawingAsset.ConvertWithScale(20), historyArrowPhase, SKPath1DPathEffectStyle.Rotate);
                historyArrowPhase -= 0.5f;
                if (historyArrowPhase <= 0)
                    historyArrowPhase = DrawingAsset.ConvertWithScale(20);
                // Invalidating the focus object every frame makes it redraw with the new arrow
                // phase.
                if (Model.Global.Instance.FocusObject != null)
                    Model.Global.Instance.FocusObject?.SafeInvalidate();
            }

            // Items are drawn first and attach lines over them; global views are drawn later, so
            // they end up on top.
            DrawAllItems(canvas, width, height);
            DrawAttachLinePaint(canvas);


            //貨物Icon刷新 每半秒更新一次
            value = cargoTimeRecord.Subtract(DateTime.Now);
            value = value.Duration();
            // The station icon refresh covers only stations in the visible networks. The floor
            // selector is shown when at least one warehouse network exists, and a null list counts
            // as none.
            if (value.TotalSeconds > 0.5)
            {
                cargoTimeRecord = DateTime.Now;
                List<INetwork> networksShow = new List<INetwork>();
                networksShow.Add(Model.Global.Instance.CurrentNetwork);
                if (Model.Global.Instance.CurrentAdditionNetwork != null)
                    networksShow.Add(Model.Global.Instance.CurrentAdditionNetwork);

                foreach (var item in Model.API.Stations)
                {
                    if (networksShow.IndexOf(item.Network) == -1)
                        continue;
                    (item.View as BradeZo.Viewer.View.Controls.StationView).RefreshSimpleIcon();
                }
                //是否顯示切樓層下拉選單
                if ((Model.Global.Instance.WareHouseNetworks?.Count ?? 0) > 0)
                    Model.Global.Instance.ShowFloorSelector = true;
                else
                    Model.Global.Instance.ShowFloorSelector = false;
            }

            //刷新Agv跳動
            value = toysAnimation.Subtract(DateTime.Now);
            value = value.Duration();
            // Every 0.25 seconds AttachToyAnimation is called on the view of each item in the
            // visible networks.
            if (value.TotalSeconds >= 0.25)
            {
                toysAnimation = DateTime.Now;
                List<INetwork> networksShow = new List<INetwork>();
                networksShow.Add(Model.Global.Instance.CurrentNetwork);
                if (Model.Global.Instance.CurrentAdditionNetwork != null)
                    networksShow.Add(Model.Global.Instance.CurrentAdditionNetwork);

                foreach (var item in networksShow)
                {
                    item.Items.Foreach(item =>
                    {
                        item.View.AttachToyAnimation();
                        return false;
                    });
                }
            }
            #region LinkView
            // AttachPointView instances are drawn through DrawGlobal on every frame. Other global
            // views are drawn only when they are dirty or a full redraw is under way. Any
            // exception in this pass is caught and dropped, so the rest of the frame still runs.
            try
            {
                Model.Global.Instance.GlobalViewsForeach(view =>
                {
                    if (view is AttachPointView)
                    {
                        ((AttachPointView)view).DrawGlobal(canvas, DrawingFromEnum.Normal);
                        return false;
                    }
                    if (view.IsDirty || Model.Global.Instance.AllDirty)
                        view.Draw(canvas, DrawingFromEnum.Normal);
                    return false;
                });
            }
            catch
            {
            }
            #endregion
            // AllDirty is cleared only after every pass has read it, so a full redraw covers the
            // whole frame.
            Model.Global.Instance.AllDirty = false;
            Model.Global.Instance.ReDrawCountList.Add(Model.Global.Instance.ReDrawCountTmp);
            if (dirty)
                canvas.Flush();


            // The dashed outline for target stations is rebuilt every frame with its offset
            // reduced by 0.5 scaled units, which makes the 10-on, 10-off dashes appear to march.
            // StationAsTargetCount keeps falling and is not reset here.
            StationView.AsTargetStrokePaint.PathEffect?.Dispose();
            StationView.AsTargetStrokePaint.PathEffect = null;
            StationAsTargetCount -= DrawingAsset.ConvertWithScale(0.5);
            StationView.AsTargetStrokePaint.PathEffect = SKPathEffect.CreateDash(new float[] { DrawingAsset.ConvertWithScale(10), DrawingAsset.ConvertWithScale(10) }, StationAsTargetCount);

            // The AGV dash effects are recreated every frame with phase 0, which keeps their 5/15
            // and 5/5 intervals in step with the current zoom.
            AgvView.NotNetPathEffect?.Dispose();
            AgvView.NotNetPathEffect = null;
            AgvView.NotNetPathEffect = SKPathEffect.CreateDash(new float[] { DrawingAsset.ConvertWithScale(5), DrawingAsset.ConvertWithScale(15) }, 0);
            AgvView.NotNetAgvBorderPathEffect?.Dispose();
            AgvView.NotNetAgvBorderPathEffect = null;
            AgvView.NotNetAgvBorderPathEffect = SKPathEffect.CreateDash(new float[] { DrawingAsset.ConvertWithScale(5), DrawingAsset.ConvertWithScale(5) }, 0);


            // The list of target stations is queried again at most every 0.5 seconds. Between
            // queries the cached list is still invalidated every frame, so the marching dashes
            // keep moving.
            value = stationAsTargetTimeRecord.Subtract(DateTime.Now);
            value = value.Duration();
            if (value.TotalSeconds > 0.5)
            {
                // A station qualifies when its ResPoint has at least one AsTargetRouteItems entry;
                // a null anywhere in that chain counts as zero.
                StationAsTarget = Model.Global.Instance.Stations.Where(x => (x?.ResPoint?.AsTargetRouteItems?.Count ?? 0) > 0).ToList();
                stationAsTargetTimeRecord = DateTime.Now;
            }
            if ((StationAsTarget?.Count ?? 0) > 0)
            {
                foreach (var item in StationAsTarget)
                    item.View.SafeInvalidate();
            }

            // This repeats the off-tab pass after drawing, so views invalidated during this frame
            // get new bounds and a dirty flag for a later frame.
            List<INetwork> networks2 = new List<INetwork>();
            networks2.Add(Model.Global.Instance.CurrentNetwork);
            if (Model.Global.Instance.CurrentAdditionNetwork != null)
                networks2.Add(Model.Global.Instance.CurrentAdditionNetwork);

            //Stations Circles
            foreach (var item in networks2.SelectMany(x => x.Items).Concat(Model.API.Agvs.Where(x => !networks2.Contains(x.Network))))
            {
                if (item.View.Animating)
                {
                    item.View.AnimateDraw(canvas);
                }
                else if (item.View.NeedInvalidate)
                {
                    item.View.CalcBound();
                    item.View.IsDirty = true;
                    item.View.NeedInvalidate = false;
                }

            }
            // The result is true when the dirty-area pass reported nothing drawn, the same value
            // that skipped the flush above.
            return !dirty;
        }
        #endregion //OnPaintSurface

        #region DrawPointCloud
        /// <summary>
        /// The canvas's own cloud is drawn with whatever color PointCloudPaint currently holds.
        /// Each global point cloud then sets that color from its own view, so the paint keeps the
        /// color of the last cloud drawn. Points are converted to canvas coordinates before
        /// drawing.
        /// </summary>
        public void DrawPointCloud(SKCanvas canvas)
        {
            if ((PointsCloud?.Length ?? 0) > 0)
                canvas.DrawPoints(SKPointMode.Points, PointsCloud.Select(x => DrawingAsset.ConvertPoint(x, false)).ToArray(), PointCloudPaint);

            Model.Global.Instance.PointClouds.Foreach(pd =>
            {
                PointCloudView view = (pd.View as PointCloudView);
                if ((view.PointsCloud?.Length ?? 0) > 0)
                {
                    PointCloudPaint.Color = view.PointCloudSKColor;
                    canvas.DrawPoints(SKPointMode.Points, view.PointsCloud.Select(x => DrawingAsset.ConvertPoint(x, false)).ToArray(), PointCloudPaint);

                }
            });

        }

        #endregion
        #region DrawAreaLocks
        /// <summary>
        /// Area locks are drawn only when collision areas are both shown and enabled and no editor
        /// object is open. Replay draws each AGV's replayed areas as rectangles. Live mode outside
        /// focus view collects each cell as a point in one of several lists and draws each list in
        /// a single call.
        /// </summary>
        public void DrawAreaLocks(SKCanvas canvas, List<INetwork> networks2)
        {
            if (Model.Global.Instance.ShowCollisionArea && Model.Global.Instance.EnableCollisionArea && Model.Global.Instance.AgvMapEditorObject == null)
            {
                if (!Model.Global.Instance.Replay)
                {
                    if (!Model.Global.Instance.FocusViewMode)
                    {
                        //虛擬區域
                        VALPoints.Clear();
                        // A virtual lock contributes when it has no network or a visible network,
                        // and its bounding rectangle meets the visible area (ViewAreaConvert);
                        // VALPoints is cleared every call, so nothing carries over between frames.
                        if (Model.Global.Instance.ShowVirtualCollisionArea)
                        {
                            foreach (var al in RouteHelper.VirtualAreaLockCollections)
                            {
                                if (al.Network == null || networks2.Contains(al.Network))
                                {
                                    var rect = AreaList.GetRectFromAreas(al.Bound, Model.Global.Instance.CollisionAreaSize);
                                    if (rect.IntersectsWith(ViewAreaConvert))
                                    {
                                        foreach (var area in al.Areas)
                                            VALPoints.Add(AreaList.GetSKPointFromAreaConv(area, Model.Global.Instance.CollisionAreaSize));
                                    }
                                }
                            }
                        }

                        // Antialiasing is turned off for both paints when the fast zoom is below
                        // 0.2.
                        if (Model.Global.Canvas.ZoomFactor_Fast < 0.2)
                            VirtualAreaLockPointsPaint.IsAntialias = false;
                        else
                            VirtualAreaLockPointsPaint.IsAntialias = true;

                        if (Model.Global.Canvas.ZoomFactor_Fast < 0.2)
                            AreaLockPointsPaint.IsAntialias = false;
                        else
                            AreaLockPointsPaint.IsAntialias = true;

                        // A point's width is the collision cell size minus 2 units, scaled and
                        // rounded, with a floor of 1, which leaves a gap between neighbouring
                        // cells. For example, if ConvertWithScale(8) gives 3.6 the width is 4, and
                        // if it gives 0.3 the width rounds to 0 and is raised to 1.
                        VirtualAreaLockPointsPaint.StrokeWidth = (float)Math.Round(DrawingAsset.ConvertWithScale(Model.Global.Instance.CollisionAreaSize - 2));
                        VirtualAreaLockPointsPaint.StrokeWidth = VirtualAreaLockPointsPaint.StrokeWidth < 1 ? 1 : VirtualAreaLockPointsPaint.StrokeWidth;
                        canvas.DrawPoints(SKPointMode.Points, VALPoints.ToArray(), VirtualAreaLockPointsPaint);

                        AgvBoundALPoints.Clear();
                        ALPoints.Clear();
                        OnlyRotatePoints.Clear();
                        FrontPBSPoints.Clear();
                        AgvBoundExtendALPoints.Clear();
                        AgvBoundPocketProtectExtendALPoints.Clear();
                        // Each collection goes into exactly one list. AGV-body locks are checked
                        // first, then rotate-only, then extension PBS, then AGV-extend or any
                        // collection that has an Item, then pocket-protect, and anything left is a
                        // plain lock. Since the extend branch already takes every collection with
                        // an Item, only collections without one reach the pocket-protect check.
                        foreach (IAreaLockCollection al in RouteHelper.AreaLockCollections)
                        {
                            if (al == null)
                                continue;
                            if (al.Network == null || networks2.Contains(al.Network))
                            {
                                if (al.Item != null)
                                {
                                    // A collection whose owning item's view sets NotShowAreaLock
                                    // is skipped entirely.
                                    if (al.Item?.View?.NotShowAreaLock ?? false)
                                    {
                                        continue;
                                    }
                                }
                                var rect = AreaList.GetRectFromAreas(al.Bound, Model.Global.Instance.CollisionAreaSize);
                                if (rect.IntersectsWith(ViewAreaConvert))
                                {
                                    if (!al.IsAgvBound)
                                    {
                                        //車身區域be蓋時的區域
                                        if (al.OnlyWithRotate)
                                        {
                                            foreach (var area in al.Areas)
                                                OnlyRotatePoints.Add(AreaList.GetSKPointFromAreaConv(area, Model.Global.Instance.CollisionAreaSize));
                                        }
                                        //不同車型擴大的PBS AreaLock 檢查用 (For 前向PBS 其他類型車子)
                                        else if (al.IsExtensionPBSBound)
                                        {
                                            foreach (var area in al.Areas)
                                                FrontPBSPoints.Add(AreaList.GetSKPointFromAreaConv(area, Model.Global.Instance.CollisionAreaSize));
                                        }
                                        //Agv擴大安全區-AreaLock
                                        else if (al.IsAgvExtendBound || al.Item != null)
                                        {
                                            foreach (var area in al.Areas)
                                                AgvBoundExtendALPoints.Add(AreaList.GetSKPointFromAreaConv(area, Model.Global.Instance.CollisionAreaSize));
                                        }
                                        //Agv裝貨後框架-AreaLock
                                        else if (al.IsAgvPocketProtectBound || al.Item != null)
                                        {
                                            // Pocket-protect cells are collected only while
                                            // Show_PocketProtectAreaLocks is on, which matches the
                                            // guarded draw below.
                                            if (Model.Global.Instance.Show_PocketProtectAreaLocks)
                                            {
                                                foreach (var area in al.Areas)
                                                    AgvBoundPocketProtectExtendALPoints.Add(AreaList.GetSKPointFromAreaConv(area, Model.Global.Instance.CollisionAreaSize));
                                            }
                                        }
                                        else
                                        {
                                            foreach (var area in al.Areas)
                                                ALPoints.Add(AreaList.GetSKPointFromAreaConv(area, Model.Global.Instance.CollisionAreaSize));
                                        }
                                    }
                                    else
                                    {
                                        //車身區域
                                        foreach (var area in al.Areas)
                                            AgvBoundALPoints.Add(AreaList.GetSKPointFromAreaConv(area, Model.Global.Instance.CollisionAreaSize));
                                    }
                                }
                            }
                        }
                        // The lists are drawn in a fixed order: plain, AGV body, AGV extend,
                        // pocket-protect, rotate-only and front PBS. Where cells overlap, a later
                        // list covers an earlier one.
                        AreaLockPointsPaint.StrokeWidth = (float)Math.Round(DrawingAsset.ConvertWithScale(Model.Global.Instance.CollisionAreaSize - 2));
                        AreaLockPointsPaint.StrokeWidth = AreaLockPointsPaint.StrokeWidth < 1 ? 1 : AreaLockPointsPaint.StrokeWidth;
                        canvas.DrawPoints(SKPointMode.Points, ALPoints.ToArray(), AreaLockPointsPaint);

                        AgvBoundAreaLockPointsPaint.StrokeWidth = (float)Math.Round(DrawingAsset.ConvertWithScale(Model.Global.Instance.CollisionAreaSize - 2));
                        AgvBoundAreaLockPointsPaint.StrokeWidth = AgvBoundAreaLockPointsPaint.StrokeWidth < 1 ? 1 : AgvBoundAreaLockPointsPaint.StrokeWidth;
                        canvas.DrawPoints(SKPointMode.Points, AgvBoundALPoints.ToArray(), AgvBoundAreaLockPointsPaint);

                        AgvBoundExtendAreaLockPointsPaint.StrokeWidth = (float)Math.Round(DrawingAsset.ConvertWithScale(Model.Global.Instance.CollisionAreaSize - 2));
                        AgvBoundExtendAreaLockPointsPaint.StrokeWidth = AgvBoundExtendAreaLockPointsPaint.StrokeWidth < 1 ? 1 : AgvBoundExtendAreaLockPointsPaint.StrokeWidth;
                        canvas.DrawPoints(SKPointMode.Points, AgvBoundExtendALPoints.ToArray(), AgvBoundExtendAreaLockPointsPaint);

                        if (Model.Global.Instance.Show_PocketProtectAreaLocks)
                        {
                            AgvBoundPocketProtextExtendAreaLockPointsPaint.StrokeWidth = (float)Math.Round(DrawingAsset.ConvertWithScale(Model.Global.Instance.CollisionAreaSize - 2));
                            AgvBoundPocketProtextExtendAreaLockPointsPaint.StrokeWidth = AgvBoundPocketProtextExtendAreaLockPointsPaint.StrokeWidth < 1 ? 1 : AgvBoundPocketProtextExtendAreaLockPointsPaint.StrokeWidth;
                            canvas.DrawPoints(SKPointMode.Points, AgvBoundPocketProtectExtendALPoints.ToArray(), AgvBoundPocketProtextExtendAreaLockPointsPaint);
                        }

                        OnlyRotateAreaLockPointsPaint.StrokeWidth = (float)Math.Round(DrawingAsset.ConvertWithScale(Model.Global.Instance.CollisionAreaSize - 2));
                        OnlyRotateAreaLockPointsPaint.StrokeWidth = OnlyRotateAreaLockPointsPaint.StrokeWidth < 1 ? 1 : OnlyRotateAreaLockPointsPaint.StrokeWidth;
                        canvas.DrawPoints(SKPointMode.Points, OnlyRotatePoints.ToArray(), OnlyRotateAreaLockPointsPaint);

                        FrontPBSPointsPaint.StrokeWidth = (float)Math.Round(DrawingAsset.ConvertWithScale(Model.Global.Instance.CollisionAreaSize - 2));
                        FrontPBSPointsPaint.StrokeWidth = FrontPBSPointsPaint.StrokeWidth < 1 ? 1 : OnlyRotateAreaLockPointsPaint.StrokeWidth;
                        canvas.DrawPoints(SKPointMode.Points, FrontPBSPoints.ToArray(), FrontPBSPointsPaint);
                    }
                }
                else
                {
                    // Replay draws every AGV's AreaLocksReply without filtering by network or by
                    // the visible area.
                    foreach (var agv in Model.Global.Instance.Agvs)
                    {
                        agv.AreaLocksReply.Foreach(area =>
                        {
                            canvas.DrawRect(AreaList.GetRectFromAreaConv(area, Model.Global.Instance.CollisionAreaSize), PaintArea);
                        });
                    }
                }
            }

        }
        #endregion


    }
}
