/*
 * Partial code of a WPF user control that draws a map through SkiaSharp on stacked canvases and
 * handles two buttons. A bottom canvas gets the background, a zoom-scaled grid, a marker, the
 * point cloud, area locks and, unless the middle layer is in use, simple paths. A middle canvas is
 * used only when DrawInLowLevelCanvas is set and holds path and station drawings, while
 * DrawAllItems draws the other items. The paint handlers redraw only when flags such as
 * NeedRedrawGrid, NeedRedrawPaths or Global.Instance.AllDirty ask for it, and they clear those
 * flags as they go, so code elsewhere sets a flag to request a repaint. Items are fetched either
 * through the AreaList spatial index or by walking whole networks, and unselected items are drawn
 * before selected ones so selections end up on top.
 */
using System;
using SkiaSharp.Views.WPF;
using System.Collections.Generic;
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.RegisterDir;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static BradeZo.Modules.RegisterDir.Vector2Helper;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : UserControl
    { 
        /// <summary>
        /// Replaces the cargo on the selected stations and storages with a random set. Nothing
        /// happens unless at least one container type and one cargo type exist and a pallet-type
        /// container is defined. Any exception is caught and discarded, so a failure part-way
        /// through keeps the changes already made.
        /// </summary>
        private void RandomSetCargos_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                if(CargoInfoCollection.Instance.ContainerInfos.Count > 0 && CargoInfoCollection.Instance.CargoInfos.Count > 0)
                {
                    // Only the first pallet-type container is used, and every station placement
                    // below puts this container down before adding cargo.
                    var pallet = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.Pallet)
                        .FirstOrDefault();
                    var cargoList = CargoInfoCollection.Instance.CargoInfos;
                    var random = new Random();
                    if(pallet != null)
                    {
                        // random2 decides how many stations on each pocket line get cargo, and
                        // random picks which cargo type goes on each pallet.
                        var random2 = new Random();
                        // Only station and storage views in the current selection are considered,
                        // and other selected items are ignored.
                        var selections = ItemSelecttion.Selections.Where(x => x is StationView || x is StorageView).ToList();
                        if (selections.Count > 0)
                        {
                            // Stations without cargo areas are dropped here, so
                            // CargoAreas.FirstOrDefault() below always finds an area.
                            var stations = selections.Where(x => x is StationView && ((x as ISDrawing).Model as Station).CargoAreas.Count > 0).Cast<StationView>().ToList();

                            var baseStations = stations.Select(x => x.Model).Cast<IStation>();
                            var storages = selections.Where(x => x is StorageView).Select(x => (x as ISDrawing).Model).Cast<Storage>().ToList();
                            // Pocket lines are gathered from every selected station. A line that
                            // holds two selected stations therefore appears twice and is processed
                            // twice, and each pass clears and refills its stations.
                            List<IPocketLines> piList = stations.SelectMany(x => (x.Model as Station).BelongPocketLines).ToList();

                            foreach (var pocket in piList)
                            {
                                // Keeps the selected stations that sit on this pocket line, then
                                // sorts them by their position in OrderStations so the random
                                // count below fills them from the start of the line.
                                var tStation = pocket.OrderStations.ToList().Intersect(baseStations).ToList();
                                if(tStation.Count > 0)
                                {
                                    tStation = tStation.OrderBy(x => pocket.OrderStations.IndexOf(x)).ToList();
                                    foreach (var i in tStation)
                                    {
                                        // All cargo on these stations is taken away first, so
                                        // every run starts from empty areas.
                                        foreach (var item in i.CargoAreas)
                                        {
                                            API.TakeAll(item);
                                        }
                                    }
                                    // Next(Count + 1) returns a value from 0 to Count inclusive,
                                    // so a line may get no cargo or have every station filled. For
                                    // example, with 3 stations and cnt 2, the first two stations
                                    // in line order each get one pallet with one random cargo, and
                                    // the third stays empty.
                                    var cnt = random2.Next(tStation.Count + 1);
                                    for (int i = 0; i < cnt; i++)
                                    {
                                        var cargo = cargoList[random.Next(cargoList.Count)];
                                        // The pallet goes on the station's first cargo area, and
                                        // the object returned for it is what the cargo is placed
                                        // onto, with a quantity of 1.
                                        var pal = API.ContainerPlace(tStation[i].CargoAreas.FirstOrDefault(), pallet.Name);
                                        API.CargoPlace(pal, cargo.Name, 1);
                                    }
                                }
                            }

                            foreach(var sto in storages)
                            {
                                // Storages are handled as a whole: all their cargo areas are
                                // cleared and then refilled by RandomGenerateCargo with 0.5 and
                                // the three flags as given.
                                var areas = API.GetStorageAllCargoAreas(sto);
                                API.ClearCargos(areas);
                                API.RandomGenerateCargo(areas, 0.5, true, false, false);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a fixed web page through the shell. UseShellExecute = true is what allows a URL to
        /// be passed as FileName, since on .NET Core and later its default is false.
        /// </summary>
        private void Btn_Teach_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            { FileName = "http://oa.vendor.example/teaching_V8-7926f783c6.html", UseShellExecute = true });
        }

        /// <summary>
        /// Draws the horizontal and vertical guide lines that run from an item's view point toward
        /// the mouse, and marks their regions dirty so that part of the map is repainted. The
        /// horizontal guide keeps the view point's Y and ends at the mouse X, and the vertical
        /// guide keeps the view point's X and ends at the mouse Y. This method stores the current
        /// guides as the previous ones, so it is meant to run once per frame.
        /// </summary>
        public void DrawAttachLinePaint(SKCanvas canvas)
        {
            //横向
            if (HorAttachViewInfo != null)
            {
                var line = new SLine(HorAttachViewInfo.ViewPoint, new Point(HorAttachViewInfo.MousePoint.X,
                    HorAttachViewInfo.ViewPoint.Y));
                // The bound of both endpoints, computed by CalcBoundEx with 5 as its extra
                // argument, is queued in DirtyList so the strip under the line gets repainted.
                var rect = GeometryHelper.CalcBoundEx(new List<Point>() { line.P1.ToPoint(), line.P2.ToPoint() }, 5);
                Global.Instance.DirtyList.Add(rect, null);

                // Endpoints are converted with DrawingAsset.ConvertPoint only for drawing, while
                // the dirty rectangle is built from the unconverted points.
                canvas.DrawLine(DrawingAsset.ConvertPoint(line.P1.ToPoint(), false),
                    DrawingAsset.ConvertPoint(line.P2.ToPoint(), false), attachLinePaint);
            }
            //纵向
            if (VerAttachViewInfo != null)
            {
                var line = new SLine(VerAttachViewInfo.ViewPoint, new Point(VerAttachViewInfo.ViewPoint.X,
                    VerAttachViewInfo.MousePoint.Y));
                var rect = GeometryHelper.CalcBoundEx(new List<Point>() { line.P1.ToPoint(), line.P2.ToPoint() }, 5);
                Global.Instance.DirtyList.Add(rect, null);

                canvas.DrawLine(DrawingAsset.ConvertPoint(line.P1.ToPoint(), false),
                    DrawingAsset.ConvertPoint(line.P2.ToPoint(), false), attachLinePaint);
            }

            // When a guide existed last frame but not now, its old area is still marked dirty even
            // though nothing is drawn, so the stale line is painted over. Without this step, the
            // last guide would stay on screen after it is cleared.
            if (prevHorAttachViewInfo != null && HorAttachViewInfo == null)
            {
                var line = new SLine(prevHorAttachViewInfo.ViewPoint, new Point(prevHorAttachViewInfo.MousePoint.X,
                    prevHorAttachViewInfo.ViewPoint.Y));
                var rect = GeometryHelper.CalcBoundEx(new List<Point>() { line.P1.ToPoint(), line.P2.ToPoint() }, 5);
                Global.Instance.DirtyList.Add(rect, null);
            }
            if (prevVerAttachViewInfo != null && VerAttachViewInfo == null)
            {
                var line = new SLine(prevVerAttachViewInfo.ViewPoint, new Point(prevVerAttachViewInfo.ViewPoint.X,
                    prevVerAttachViewInfo.MousePoint.Y));
                var rect = GeometryHelper.CalcBoundEx(new List<Point>() { line.P1.ToPoint(), line.P2.ToPoint() }, 5);
                Global.Instance.DirtyList.Add(rect, null);
            }

            // Keeping this frame's guides is what lets the next call detect a guide that has just
            // disappeared.
            prevHorAttachViewInfo = HorAttachViewInfo;
            prevVerAttachViewInfo = VerAttachViewInfo;
        }

        /// <summary>
        /// Draws a marker at pos: two concentric circles with radii 8 and 15 and a cross whose arms
        /// reach 20 from the centre. All three sizes pass through ConvertWithScale, so the marker
        /// scales with the view. The stroke width follows ZoomFactor_Fast, for example 1.0 at zoom
        /// 1 and 2.0 at zoom 2.
        /// </summary>
        public void DrawCircleDot(SKCanvas canvas, SKPoint pos)
        {
            paintCircle.StrokeWidth = (float)ZoomFactor_Fast * 1.0f;
            float radius = (float)DrawingAsset.ConvertWithScale(8f);
            float radius2 = (float)DrawingAsset.ConvertWithScale(15f);
            float h = (float)DrawingAsset.ConvertWithScale(20f);
            canvas.DrawCircle(pos.X, pos.Y, radius, paintCircle);
            canvas.DrawCircle(pos.X, pos.Y, radius2, paintCircle);
            canvas.DrawLine(pos.X, pos.Y - h, pos.X, pos.Y + h, paintCircle);
            canvas.DrawLine(pos.X - h, pos.Y, pos.X + h, pos.Y, paintCircle);
        }

        //计算两个区域是否有交集
        public static bool AreIntersected(Rect r1, Rect r2)
        {
            // Edges are exclusive, so rectangles that only touch do not count as intersecting. For
            // r1 = (0,0,10,10) and r2 = (10,0,5,5), the check r2.X >= r1.X + r1.Width is 10 >= 10,
            // so the result is false.
            return !(r2.X >= r1.X + r1.Width // checking right hand side
               || r1.X >= r2.X + r2.Width // checking left hand side
               || r2.Y >= r1.Y + r1.Height // checking bottom side
               || r1.Y >= r2.Y + r2.Height); // checking top side
        }

        /// <summary>
        /// Returns first concatenated with second as SKMatrix.Concat defines it. Concat writes into
        /// result, and identity only initialises that fresh matrix, so neither input is changed.
        /// </summary>
        private static SKMatrix Multiply(SKMatrix first, SKMatrix second)
        {
            SKMatrix result = SKMatrix.CreateIdentity();
            SKMatrix.Concat(ref result, first, second);
            return result;
        }

        /// <summary>
        /// Draws the background grid over a canvas of width by height, using the main paint for
        /// every mainGridSpace-th line and the minor paint for the rest. Both paints are created
        /// lazily and their colour and antialias settings are refreshed on every call, so changes
        /// take effect at once. The main paint is created without antialiasing but is switched to
        /// the global setting right after.
        /// </summary>
        public void DrawGrid(SKCanvas canvas, int width, int height)
        {
            if (paintGrid == null)
            {
                paintGrid = new SKPaint
                {
                    Color = gridColor,
                    IsAntialias = Global.Instance.MapIsAntialias,//抗锯齿
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = gridStrokeOrigin
                };
            }
            paintGrid.Color = gridColor;
            paintGrid.IsAntialias = Global.Instance.MapIsAntialias;//抗锯齿
            if (paintGridMain == null)
            {
                paintGridMain = new SKPaint
                {
                    Color = gridColor,
                    IsAntialias = false,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = mainGridStrokeOrigin
                };
            }
            paintGridMain.Color = gridColor;
            paintGridMain.IsAntialias = Global.Instance.MapIsAntialias;//抗锯齿

            // Stroke widths scale with zoom, so lines keep a constant thickness relative to the
            // map.
            paintGrid.StrokeWidth = (float)ZoomFactor_Fast * gridStrokeOrigin;
            paintGridMain.StrokeWidth = (float)ZoomFactor_Fast * mainGridStrokeOrigin;

            // 物理距离
            double mili = gridIntervalOrigin * ZoomFactor_Fast;
            if (ZoomFactor_Fast < 0.5)
            {
                mili *= 20;
                paintGrid.StrokeWidth = (float)gridStrokeOrigin;
                paintGridMain.StrokeWidth = (float)mainGridStrokeOrigin;
            }
            double optWidth = width / mili + 1;
            double optHeight = height / mili + 1;

            // The pan offset, after the DPI scale, is split into a remainder that shifts every
            // line and a whole count of cells (x2, y2) that keeps main lines fixed to the map. For
            // example, offset 35 and mili 10 give offX 5 and x2 3, so lines sit at 5, 15, 25 and
            // so on, and ix 3 gives ixx 0 and becomes a main line.
            float offX = (float)(DragOffset_Fast.X * dpiScaleX % mili);
            float offY = (float)(DragOffset_Fast.Y * dpiScaleY % mili);
            float xx = (float)(DragOffset_Fast.X * dpiScaleX / mili);
            float yy = (float)(DragOffset_Fast.Y * dpiScaleY / mili);
            int x2 = (int)xx;
            int y2 = (int)yy;
            List<SKPoint> p = new List<SKPoint>();
            List<SKPoint> p2 = new List<SKPoint>();
            for (int ix = 0; ix < optWidth; ix++)
            {
                int ixx = ix - x2;
                // C# % keeps the sign of the dividend, so negative ixx values still give 0 at
                // exact multiples, and main lines stay periodic on both sides of the origin.
                if (ixx % mainGridSpace != 0)
                {
                    p.Add(new SKPoint((float)((float)(ix * mili) + offX), 0));
                    p.Add(new SKPoint((float)((float)(ix * mili) + offX), height));
                }
                else
                {
                    p2.Add(new SKPoint((float)((float)(ix * mili) + offX), 0));
                    p2.Add(new SKPoint((float)((float)(ix * mili) + offX), height));
                }
            }
            List<SKPoint> p3 = new List<SKPoint>();
            List<SKPoint> p4 = new List<SKPoint>();
            for (int iy = 0; iy < optHeight; iy++)
            {
                int iyy = iy - y2;
                if (iyy % mainGridSpace != 0)
                {
                    p3.Add(new SKPoint(0, (float)((float)(iy * mili) + offY)));
                    p3.Add(new SKPoint(width, (float)((float)(iy * mili) + offY)));
                }
                else
                {
                    p4.Add(new SKPoint(0, (float)((float)(iy * mili) + offY)));
                    p4.Add(new SKPoint(width, (float)((float)(iy * mili) + offY)));
                }
            }
            // In SKPointMode.Lines each pair of points forms one segment, which is why every line
            // added two points. The four batches draw minor and main vertical lines, then minor
            // and main horizontal lines.
            canvas.DrawPoints(SKPointMode.Lines, p.ToArray(), paintGrid);
            canvas.DrawPoints(SKPointMode.Lines, p2.ToArray(), paintGridMain);
            canvas.DrawPoints(SKPointMode.Lines, p3.ToArray(), paintGrid);
            canvas.DrawPoints(SKPointMode.Lines, p4.ToArray(), paintGridMain);
        }

        /// <summary>
        /// Draws all map items for the current network and the optional addition network, but only
        /// while Global.Instance.AllDirty is set. There are three routes: the AreaList index for
        /// small views, the AGV map editor object's own network when one is open, and a full walk
        /// over network items as the fallback.
        /// </summary>
        public void DrawAllItems(SKCanvas canvas, int width, int height)
        {
            List<INetwork> networks = new List<INetwork>();
            networks.Add(Global.Instance.CurrentNetwork);
            if (Global.Instance.CurrentAdditionNetwork != null)
                networks.Add(Global.Instance.CurrentAdditionNetwork);

                if (Global.Instance.AllDirty)
            {
                bool drawWithoutAreaIndex = true;
                // The index is used only when it exists, no AGV map is being edited and the view
                // area is under 40,000,000 square units. For example, a 5000 by 5000 view
                // (25,000,000) uses the index, while an 8000 by 6000 view (48,000,000) walks every
                // item.
                if (Global.Instance.AreaList != null && Global.Instance.AgvMapEditorObject == null)
                {
                    //当前区域比较小时，根据区域取值，否则全部循环
                    if (ViewAreaConvert.Width * ViewAreaConvert.Height < 40000000)
                    {
                        drawWithoutAreaIndex = false;
                        //求当前区域跨越的区块
                        var overlapAreas = AreaList.GetAreas(Global.Instance.AreaList, ViewAreaConvert);
                        //查找对应的元素
                        //Func...过滤不合适的元素

                        IOrderedEnumerable<IRenderThing> ss;
                        // When the middle canvas is active, paths are drawn there instead, so only
                        // paths flagged DontDrawInMiddleCanvas stay on this canvas.
                        if (!DrawInLowLevelCanvas)
                        {
                            // Distinct removes items listed under several overlapping blocks, and
                            // ordering by Depth sets the paint order within each pass.
                            ss = overlapAreas
                                .SelectMany(x => Global.Instance.AreaList.GetMapChildren(x))
                                .Distinct()
                                .Where(x => DrawingAsset.GetValidNetwork2(x))
                                .OrderBy(x => x.Depth);
                        }
                        else
                        {
                            ss = overlapAreas
                                .SelectMany(x => Global.Instance.AreaList.GetMapChildren(x))
                                .Distinct()
                                .Where(x => DrawingAsset.GetValidNetwork2(x))
                                .Where(x => !(x is IPath) || x.DontDrawInMiddleCanvas())
                                .OrderBy(x => x.Depth);
                        }

                        if (ss != null && ss.Any())
                        {
                            foreach (var renderThing in ss)
                            {
                                if (renderThing is ISDrawing nSDrawing)
                                {
                                    //网络
                                    if (nSDrawing is not AgvView && nSDrawing.FloorNet != null
                                        && nSDrawing.FloorNet != Global.Instance.CurrentAdditionNetwork)
                                        continue;
                                    //优先绘制不被选中的
                                    if (!nSDrawing.IsSelectted)
                                    {
                                        // Grouped items are not drawn on their own here, and
                                        // selected items wait for the second pass.
                                        if (!nSDrawing.IsInGroup)
                                            nSDrawing.Draw(canvas, DrawingFromEnum.Normal);
                                    }

                                    if(nSDrawing.IsDirty)
                                        nSDrawing.IsDirty = false;    //只有重绘过了才直接设置状态,否则可能会导致列表重绘时遍历不到需要遍历的 
                                }
                            }
                            //再绘制被选中的
                            foreach (var renderThing in ss)
                            {
                                if (renderThing is ISDrawing nSDrawing)
                                {
                                    if (nSDrawing.IsSelectted)
                                        nSDrawing.Draw(canvas, DrawingFromEnum.Normal);
                                }
                            }
                        }
                    }
                }

                //绘制 AGV简易地图
                if (Global.Instance.AgvMapEditorObject != null)
                {
                    // While an AGV map is being edited, the AGV's own view is drawn first, then
                    // its map network items. Those items are filtered by ShowDetect against the
                    // view area, since no index is used here.
                    if (Global.Instance.AgvMapEditorObject.View is AgvView agvView)
                    {
                        Global.Instance.AgvMapEditorObject.View.Draw(canvas, DrawingFromEnum.Normal);

                        //地图
                        if (agvView.MapNetWork != null)
                        {
                            agvView.MapNetWork.Items.Foreach(item =>
                            {
                                var nSDrawing = item.View;

                                if (!nSDrawing.IsSelectted)
                                {
                                    if ((nSDrawing.IsDirty || Global.Instance.AllDirty) && !nSDrawing.IsInGroup && nSDrawing.ShowDetect(ViewAreaConvert))
                                        nSDrawing.Draw(canvas, DrawingFromEnum.Normal);
                                }
                                if (nSDrawing.IsDirty)
                                    nSDrawing.IsDirty = false;    //只有重绘过了才直接设置状态,否则可能会导致列表重绘时遍历不到需要遍历的 
                            });
                            agvView.MapNetWork.Items.Foreach(item =>
                            {
                                var nSDrawing = item.View;
                                if (nSDrawing.IsSelectted)
                                {
                                    if ((nSDrawing.IsDirty || Global.Instance.AllDirty) && nSDrawing.ShowDetect(ViewAreaConvert))
                                    {
                                        nSDrawing.Draw(canvas, DrawingFromEnum.Normal);
                                    }
                                }
                            });
                        }
                    }
                }

                //使用传统的方法对元素进行绘制
                if (drawWithoutAreaIndex)
                {
                    //原来逻辑，图纸编辑界面中正常创建的地图元素
                    if (Global.Instance.AgvMapEditorObject == null)
                    {
                        // views is a lazy query, so each of the two passes below enumerates the
                        // networks and API.Agvs again.
                        IEnumerable<IItem> views;

                        // AGVs whose network is not one of the drawn networks are appended so they
                        // still appear. In middle-canvas mode, path models are left to the middle
                        // canvas unless they are flagged DontDrawInMiddleCanvas.
                        if (!DrawInLowLevelCanvas)
                        {
                            //网络+虚拟
                            views = networks
                                .SelectMany(x => x.Items)
                                .Concat(API.Agvs.Where(x => !networks.Contains(x.Network)));
                        }
                        else
                        {
                            //网络+虚拟
                            views = networks
                                .SelectMany(x => x.Items)
                                .Concat(API.Agvs.Where(x => !networks.Contains(x.Network)))
                                .Where(x => !(x is IPathModel) || x.View.DontDrawInMiddleCanvas());
                        }


                        //绘制
                        foreach (var item in views)
                        {
                            var nSDrawing = item.View;
                            //优先绘制不被选中的
                            if (!nSDrawing.IsSelectted)
                            {
                                // ShowDetect against ViewAreaConvert skips items outside the
                                // visible area, a filter the index route gets from its block
                                // lookup instead.
                                if ((nSDrawing.IsDirty || Global.Instance.AllDirty) && !nSDrawing.IsInGroup && nSDrawing.ShowDetect(ViewAreaConvert))
                                    nSDrawing.Draw(canvas, DrawingFromEnum.Normal);
                            }
                            if (nSDrawing.IsDirty)
                                nSDrawing.IsDirty = false;    //只有重绘过了才直接设置状态,否则可能会导致列表重绘时遍历不到需要遍历的 
                        }
                        //再绘制被选中的
                        foreach (var item in views)
                        {
                            var nSDrawing = item.View;
                            if (nSDrawing.IsSelectted)
                            {
                                if ((nSDrawing.IsDirty || Global.Instance.AllDirty) && nSDrawing.ShowDetect(ViewAreaConvert))
                                {
                                    nSDrawing.Draw(canvas, DrawingFromEnum.Normal);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paints the bottom layer: background, grid, marker at CirclePosition, point cloud, area
        /// locks and, when the middle canvas is not in use, simple paths. It repaints only when
        /// NeedRedrawGrid is set and clears that flag before drawing. While drawing is stopped or
        /// another tab is active, it returns true without drawing.
        /// </summary>
        public bool OnPaintSurface_Grid(SKCanvas canvas, int width, int height)
        {
            if(Global.Instance.StopDrawing)
                return true;

            if (Global.Instance.ActiveTabName != "Tab_Map")
                return true;

            // While collision areas are shown, a counter forces a grid repaint. At FPS 60 the
            // threshold is 12, and because the counter restarts at 0 and is incremented right
            // after, a repaint happens on every 12th call.
            if (Global.Instance.ShowCollisionArea && Global.Instance.EnableCollisionArea)
            {
                if (ShowCollisionAreaCnt >= (Global.Instance.FPS / 5.0))
                {
                    NeedRedrawGrid = true;
                    ShowCollisionAreaCnt = 0;
                }
                ShowCollisionAreaCnt++;
            }

            if (NeedRedrawGrid)
            {
                // Both networks are passed to DrawAreaLocks.
                var networks = new List<INetwork>();

                networks.Add(Global.Instance.CurrentNetwork);
                if (Global.Instance.CurrentAdditionNetwork != null)
                    networks.Add(Global.Instance.CurrentAdditionNetwork);

                NeedRedrawGrid = false;
                canvas.Clear(bgColor);

                DrawGrid(canvas, width, height);
                DrawCircleDot(canvas, DrawingAsset.ConvertPoint(Global.Instance.CirclePosition, false));


                DrawPointCloud(canvas);
                DrawAreaLocks(canvas, networks);
                if (!DrawInLowLevelCanvas)
                    DrawSimplePaths(canvas);

                RecordTimeCount = Global.Instance.RenderTimeCount;

                canvas.Flush();
            }

            //绘制之后设置回来
            if (Global.Instance.RenderImage != null && showGridPrev != Global.Instance.ShowGrid)
            {
                // When the grid is switched off, this layer is cleared to the background colour.
                // In either case the renderer's bottom layer is enabled to match ShowGrid.
                if(Global.Instance.ShowGrid == false)
                {
                    canvas.Clear(bgColor);
                    canvas.Flush();
                }
                Global.Instance.RenderImage.GlesRenderer.EnableBottomLayer = Global.Instance.ShowGrid;
            }

            showGridPrev = Global.Instance.ShowGrid;
            // Returns the negation of NeedRedrawGrid as it stands after the repaint above.
            return !NeedRedrawGrid;
        }

        /// <summary>
        /// Paints the middle layer with paths and station views while DrawInLowLevelCanvas is on. A
        /// pending NeedClearLowLevelCanvasOnce request is checked first: the canvas is made
        /// transparent once and the call returns, so the layer can be emptied even when
        /// DrawInLowLevelCanvas is off.
        /// </summary>
        public bool OnPaintSurface_Middle(SKCanvas canvas, int width, int height)
        {
            if (Global.Instance.StopDrawing)
                return true;

            if (Global.Instance.ActiveTabName != "Tab_Map")
                return true;

            if (NeedClearLowLevelCanvasOnce)
            {
                canvas.Clear(SKColors.Transparent);
                NeedClearLowLevelCanvasOnce = false;
                canvas.Flush();
                return true;
            }

            if (!DrawInLowLevelCanvas)
                return true;

            // Repaints only when NeedRedrawPaths is set. The flag is cleared before drawing, and
            // the canvas is cleared to transparent so lower layers show through.
            if (NeedRedrawPaths)
            {
                NeedRedrawPaths = false;
                canvas.Clear(SKColors.Transparent);

                var networks = new List<INetwork>();
                networks.Add(Global.Instance.CurrentNetwork);
                if (Global.Instance.CurrentAdditionNetwork != null)
                    networks.Add(Global.Instance.CurrentAdditionNetwork);

                // Unlike DrawAllItems, this route always uses the AreaList index with no view size
                // limit, and it draws nothing from the index while an AGV map is being edited.
                if (Global.Instance.AgvMapEditorObject == null)
                {
                    //求当前区域跨越的区块
                    var overlapAreas = AreaList.GetAreas(Global.Instance.AreaList, ViewAreaConvert);
                    //查找对应的元素
                    //Func...过滤不合适的元素
                    var ss = overlapAreas
                        .SelectMany(x => Global.Instance.AreaList.GetMapChildren(x))
                        .Distinct()
                        .Where(x => DrawingAsset.GetValidNetwork2(x))
                        .Where(x => ((x is IPath) || x is StationView) && !x.DontDrawInMiddleCanvas())
                        .OrderBy(x => x.Depth);

                    if (ss != null && ss.Any())
                    {
                        foreach (var renderThing in ss)
                        {
                            if (renderThing is ISDrawing nSDrawing)
                            {
                                //网络
                                if (nSDrawing is not AgvView && nSDrawing.FloorNet != null
                                    && nSDrawing.FloorNet != Global.Instance.CurrentAdditionNetwork)
                                    continue;
                                //优先绘制不被选中的
                                if (!nSDrawing.IsSelectted)
                                {
                                    if (!nSDrawing.IsInGroup)
                                        nSDrawing.Draw(canvas, DrawingFromEnum.Middle);
                                }

                                if(nSDrawing.IsDirty)
                                    nSDrawing.IsDirty = false;    //只有重绘过了才直接设置状态,否则可能会导致列表重绘时遍历不到需要遍历的 
                            }
                        }
                        //再绘制被选中的
                        foreach (var renderThing in ss)
                        {
                            if (renderThing is ISDrawing nSDrawing)
                            {
                                if (nSDrawing.IsSelectted)
                                    nSDrawing.Draw(canvas, DrawingFromEnum.Middle);
                            }
                        }
                    }
                }

                // Simple paths are drawn here in middle-canvas mode, and the grid handler draws
                // them only when this mode is off.
                DrawSimplePaths(canvas);
                canvas.Flush();
            }

            // Every exit of this method returns true.
            return true;
        }
    }
}
