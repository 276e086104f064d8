/*
 * Handles several SCanvas jobs: logging tables for new communication channels, toolbar button
 * actions, filtering or hiding the selection, and splitting map paths where they cross. The three
 * split methods work the same way. They gather paths from the target networks, test each candidate
 * pair first by bounding box and then with PathHelper.Intersect, collect per-path cut sides, and
 * call Split on each path. Splitting and station creation set Global.Instance.StopDrawing to true
 * while they run and back to false at the end. SplitSelecttedPaths and PathAddStation then call
 * DelayAnalysis.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Database;
using BradeZo.UControl;
using BradeZo.Viewer.View.Controls;
using BradeZo.Viewer.View.Controls.Info;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {
        /// <summary>
        /// Runs when the channel collection changes, and only Add actions are handled. Each added
        /// channel that is not a stream server gets a packet-record table named after the channel
        /// in the global data center.
        /// </summary>
        private void CommuEntitys_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Casts NewItems to ICommuMedia, so an added element of any other type throws
                // here.
                List<ICommuMedia> addChannels = e.NewItems.Cast<ICommuMedia>().ToList();
                foreach (var item in addChannels)
                {
                    // Stream server channels get no packet-record table.
                    if (item is Model.Commu.Stream.IServer)
                        continue;
                    // With no data center configured, channels are skipped one by one rather than
                    // the loop ending, so the check repeats for each item.
                    var unit = Global.Instance.DataCenter;
                    if (unit == null)
                        continue;
                    // The table name embeds item.Name, so a channel named A maps to
                    // PacketRecord_A, and two channels with the same name share one table name.
                    DTableHelper.DTableFactory(unit, $"PacketRecord_{item.Name}", item.Name + CoreHelper.Map("通讯记录"), (table) =>
                   {
                       // The schema is an auto-increment integer primary key id followed by six
                       // record columns: name, packet, length, direction, command and occurTime.
                       table.AddField<int>("id", "", f =>
                       {
                           f.PRIMARY_KEY = true;
                           f.NOT_NULL = true;
                           f.AUTO_INCREMENT = true;
                       }, System.Data.SqlDbType.Int)
                          .AddField<string>("name", CoreHelper.Map("Agv名称"), null, System.Data.SqlDbType.Text)
                          .AddField<string>("packet", CoreHelper.Map("报文"), null, System.Data.SqlDbType.Text)
                          .AddField<int>("length", CoreHelper.Map("长度"), null, System.Data.SqlDbType.Int)
                          .AddField<string>("direction", CoreHelper.Map("通讯方向"), null, System.Data.SqlDbType.Text)
                          .AddField<string>("command", CoreHelper.Map("命令字"), null, System.Data.SqlDbType.Text)
                          .AddField<DateTime>("occurTime", CoreHelper.Map("发生时间"), null, System.Data.SqlDbType.DateTime);
                   });
                }
            }
        }

        /// <summary>
        /// 工具栏点击时候触发的事件
        /// </summary>
        /// <param name="sender">触发的按钮对象</param>
        /// <param name="e">触发的按钮事件</param>
        private void ToolsBar_Click(object sender, RoutedEventArgs e)
        {
            // Only FButton senders are handled. The action is picked by comparing the button's
            // tooltip text with CoreHelper.Map of fixed strings, so a tooltip that matches none of
            // them does nothing.
            if (!(sender is UControl.FButton))
                return;
            UControl.FButton fButton = sender as UControl.FButton;
            // Showing all items needs no authority check, while hiding, one-way path drawing and
            // cutting all require MapOperate modify access.
            if (fButton.ToolTip.ToString() == CoreHelper.Map("全部显示"))
            {
                ShowSelections();
            }
            else if (fButton.ToolTip.ToString() == CoreHelper.Map("隐藏选中"))
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify, true))
                {
                    HideSelections();
                }

            }
            else if (fButton.ToolTip.ToString() == CoreHelper.Map("锁定编辑"))
            {
                // Flips the global editing lock on each click, with no authority check.
                Global.Instance.Editing = !Global.Instance.Editing;
            }
            else if (fButton.ToolTip.ToString() == CoreHelper.Map("单向路径"))
            {
                // Starts the one-way path tool; without modify rights the method returns before
                // touching any drawing state.
                if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify, true))
                    return;
                {
                    // An item still being drawn is deleted and its info text cleared, and focus
                    // goes back to mainBorder, so the new tool never leaves a half-drawn item on
                    // the map.
                    if (DrawingItemInfo != null && DrawingItem != null)
                    {
                        DrawingItem?.View?.Delete(false);
                        DrawingItem = null;
                        mainBorder.Focus();
                        DrawingItemInfo = null;
                        CanvasDrawInfoText = "";
                    }
                    // Only one global creation view exists at a time; any earlier one is deleted
                    // before the new one replaces it.
                    if (CurrentCreateGlobalView != null)
                        CurrentCreateGlobalView.Delete();
                    CurrentCreateGlobalView = new PathDirection();
                    Global.Instance.GlobalViewsAdd(CurrentCreateGlobalView);
                    // The cursor is hidden while the direction tool is active, whereas the cut
                    // tool below uses a cross cursor.
                    base.Cursor = System.Windows.Input.Cursors.None;
                }

            }
            else if (fButton.ToolTip.ToString() == CoreHelper.Map("切割刀"))
            {
                // Same setup as the one-way path branch, but it creates a CutLine view.
                if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify, true))
                    return;
                {
                    if (DrawingItemInfo != null && DrawingItem != null)
                    {
                        DrawingItem?.View?.Delete(false);
                        DrawingItem = null;
                        mainBorder.Focus();
                        DrawingItemInfo = null;
                        CanvasDrawInfoText = "";
                    }
                    if (CurrentCreateGlobalView != null)
                        CurrentCreateGlobalView.Delete();
                    CurrentCreateGlobalView = new CutLine();
                    Global.Instance.GlobalViewsAdd(CurrentCreateGlobalView);
                    base.Cursor = System.Windows.Input.Cursors.Cross;
                }

            }

        }
        /// <summary>
        /// <br>选中的项目</br>
        /// <br>根据指定的过滤器过滤</br>
        /// </summary>
        /// <param name="filter"></param>
        public void SelecttedFilter<T>(PathFilterEnum? filter = null)
        {
            // Filtering applies only when more than one item is selected; a single selection is
            // left as it is and the selection rectangle is not redrawn.
            if (ItemSelecttion.Count > 1)
            {
                // Iterates over a copy because items are removed from ItemSelecttion inside the
                // loop.
                var checkedList = ItemSelecttion.ToDrawingList.ToList();
                foreach (var item in checkedList)
                {
                    // Items not of type T are always dropped. The direction filter then applies
                    // only to items that are also IPath, so non-path T items are kept whatever the
                    // filter is.
                    if (!(item is T))
                        ItemSelecttion.Remove(item);
                    else
                    {
                        if (filter != null)
                        {
                            if (item is IPath)
                            {
                                IPath path = item as IPath;
                                // Ver keeps a path when the horizontal span is under 5 and the
                                // vertical span is more than five times it. Example: from (100,0)
                                // to (102,50) gives |w|=2 and |h|=50 > 10, so the path is kept.
                                if (filter == PathFilterEnum.Ver)
                                {
                                    double w = path.GetStartPoint().X - path.GetEndPoint().X;
                                    double h = path.GetStartPoint().Y - path.GetEndPoint().Y;
                                    if (!(Math.Abs(w) < 5 && Math.Abs(h) > 5 * Math.Abs(w)))
                                        ItemSelecttion.Remove(item);
                                }
                                else if (filter == PathFilterEnum.Hor)
                                {
                                    // Hor is the transpose: the vertical span must be under 5 and
                                    // the horizontal span more than five times it. From (0,0) to
                                    // (40,10), |h|=10 fails the first test, so the path is
                                    // removed.
                                    double w = path.GetStartPoint().X - path.GetEndPoint().X;
                                    double h = path.GetStartPoint().Y - path.GetEndPoint().Y;
                                    if (!(Math.Abs(w) > 5 * Math.Abs(h) && Math.Abs(h) < 5))
                                        ItemSelecttion.Remove(item);
                                }

                            }
                        }
                    }
                }
                // Redraws the selection rectangle to match the reduced selection.
                DrawSelecttionRectangle();
            }
        }

        /// <summary>
        /// 隐藏特定项目
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void HideSpecialDrawing<T>()
        {
            // Works only on the current network, not the addition or editor networks. Grouped
            // drawings are skipped, and every other drawing of type T is made invisible and
            // invalidated.
            INetwork network = Global.Instance.CurrentNetwork;
            network.Items.Foreach(item =>
            {
                var drawing = item.View;
                if (drawing.IsInGroup)
                    return false;
                if (drawing is T)
                {
                    drawing.Visible = false;
                    drawing.Invalidate();
                }
                return false;
            });
            DrawSelecttionRectangle();
        }


        /// <summary>
        /// 对地图中所有的路段进行分割
        /// </summary>
        public void SplitAllPaths()
        {
            // newPaths is declared outside the network loop, so pieces from earlier networks are
            // still in it when later networks are processed.
            List<IPath> newPaths = new List<IPath>();
            Global.Instance.StopDrawing = true;

            // When the map-editor network is set, only that network is processed; otherwise the
            // current network is processed, plus the addition network if there is one.
            List<INetwork> networks = new List<INetwork>();
            if (Global.Instance.AgvMapEditorObjectNetWork != null)
            {
                networks.Add(Global.Instance.AgvMapEditorObjectNetWork);
            }
            else
            {
                networks.Add(Global.Instance.CurrentNetwork);
                if (Global.Instance.CurrentAdditionNetwork != null)
                    networks.Add(Global.Instance.CurrentAdditionNetwork);
            }
            foreach (var network in networks)
            {
                // Takes a snapshot of the path views before any splitting, so pieces made by Split
                // are not tested again in this pass.
                var allpaths = network.Items.ToList().Select(x => x.View).OfType<IPath>().ToList();

                // Global intersections are cleared again for every network.
                Global.Instance.Intersections.Clear();
                // 对于每一对路段，需要进行判断是否相交叠
                List<Tuple<IPath, List<ViewSide<float>>>> temp = new List<Tuple<IPath, List<ViewSide<float>>>>();
                for (int i = 0; i < allpaths.Count; i++)
                {
                    for (int j = i + 1; j < allpaths.Count; j++)
                    {
                        IPath leftPath = allpaths[i];
                        IPath rightPath = allpaths[j];
                        // The cheap bounding-box test runs before the exact intersection, and each
                        // unordered pair is tested once because j starts at i+1.
                        if (leftPath.Bound.IntersectsWith(rightPath.Bound))
                        {
                            // One intersection result gives cut positions for both paths, and
                            // GetSide extracts the part that belongs to each path.
                            List<ViewPair<float>> crossPoints = PathHelper.Intersect(leftPath, rightPath, true);
                            if (crossPoints.Count > 0)
                            {
                                // temp holds one entry per path and is searched linearly, so a
                                // path crossed by several others gathers all its cut sides in one
                                // list.
                                Tuple<IPath, List<ViewSide<float>>> pairIp = temp.Where(x => x.Item1 == leftPath).FirstOrDefault();
                                if (pairIp == null)
                                {
                                    pairIp = new Tuple<IPath, List<ViewSide<float>>>(leftPath, new List<ViewSide<float>>());
                                    temp.Add(pairIp);
                                }
                                var side = crossPoints.GetSide(leftPath);
                                pairIp.Item2.AddRange(side);

                                Tuple<IPath, List<ViewSide<float>>> pairIp2 = temp.Where(x => x.Item1 == rightPath).FirstOrDefault();
                                if (pairIp2 == null)
                                {
                                    pairIp2 = new Tuple<IPath, List<ViewSide<float>>>(rightPath, new List<ViewSide<float>>());
                                    temp.Add(pairIp2);
                                }
                                side = crossPoints.GetSide(rightPath);
                                pairIp2.Item2.AddRange(side);
                            }

                        }
                    }
                }


                // Each crossed path is split once, using all of its collected sides after they
                // pass through SimpleSide with 0.01.
                foreach (var pair in temp)
                {
                    var path = pair.Item1;
                    var crossPoints = pair.Item2;
                    newPaths.AddRange(path.Split(crossPoints.SimpleSide(0.01)));
                }
                // Bounds are recalculated only when the map-editor network is active, and any
                // exception from CalcBound is swallowed.
                try
                {
                    if (Global.Instance.AgvMapEditorObjectNetWork != null)
                    {
                        foreach (var ip in newPaths)
                        {
                            ip.CalcBound();
                        }
                    }
                }
                catch
                {

                }
            }
            Global.Instance.StopDrawing = false;
        }

        /// <summary>
        /// 选中的路藏
        /// 对选中的路段进行分割
        /// </summary>
        /// <returns></returns>
        public List<IPath> SplitSelecttedPaths(List<IPath> paths)
        {
            // Same pairwise split as SplitAllPaths, but limited to the given list and with no
            // network lookup. It returns the pieces created.
            List<IPath> newPaths = new List<IPath>();
            Global.Instance.StopDrawing = true;

            Global.Instance.Intersections.Clear();
            // 对于每一对路段，需要进行判断是否相交叠
            List<Tuple<IPath, List<ViewSide<float>>>> temp = new List<Tuple<IPath, List<ViewSide<float>>>>();
            int i = 0;
            while (i < paths.Count)
            {
                int j = i + 1;
                while (j < paths.Count)
                {
                    IPath leftPath = paths[i];
                    IPath rightPath = paths[j];
                    // Null entries in the list are skipped, and only pairs whose bounds overlap go
                    // on to the exact intersection test.
                    if (leftPath != null && rightPath != null && leftPath.Bound.IntersectsWith(rightPath.Bound))
                    {
                        List<ViewPair<float>> crossPoints = PathHelper.Intersect(leftPath, rightPath, true);
                        if (crossPoints.Count > 0)
                        {
                            Tuple<IPath, List<ViewSide<float>>> pairIp = temp.Where(x => x.Item1 == leftPath).FirstOrDefault();
                            if (pairIp == null)
                            {
                                pairIp = new Tuple<IPath, List<ViewSide<float>>>(leftPath, new List<ViewSide<float>>());
                                temp.Add(pairIp);
                            }
                            var side = crossPoints.GetSide(leftPath);
                            pairIp.Item2.AddRange(side);

                            Tuple<IPath, List<ViewSide<float>>> pairIp2 = temp.Where(x => x.Item1 == rightPath).FirstOrDefault();
                            if (pairIp2 == null)
                            {
                                pairIp2 = new Tuple<IPath, List<ViewSide<float>>>(rightPath, new List<ViewSide<float>>());
                                temp.Add(pairIp2);
                            }
                            side = crossPoints.GetSide(rightPath);
                            pairIp2.Item2.AddRange(side);
                        }

                    }
                    ++j;
                }
                ++i;
            }

            foreach (var pair in temp)
            {

                var path = pair.Item1;
                var crossPoints = pair.Item2;
                // The value passed to SimpleSide is 0.01 by default and 0.005 when a path has 100
                // or more collected sides; for example, 120 sides use 0.005.
                double min = 0.01;
                if (crossPoints?.Count >= 100)
                    min = 0.005;

                newPaths.AddRange(path.Split(crossPoints.SimpleSide(min)));
            }
            try
            {
                // Unlike the other split methods, bounds are recalculated for every new piece
                // whatever the active network is, and exceptions are swallowed.
                foreach (var ip in newPaths)
                {
                    ip.CalcBound();
                }
            }
            catch
            {

            }

            Global.Instance.StopDrawing = false;
            // Analysis is deferred so that callers can keep working with the returned pieces
            // first.
            DelayAnalysis();  // 需要延时 后续步骤还要操作
            return newPaths;
        }


        /// <summary>
        /// 图层中路段与该线段是否存在交集，若有则进行分割，并移除临时生成的线段
        /// </summary>
        public void SplitCrossPaths(Point p1, Point p2)
        {
            List<IPath> newPaths = new List<IPath>();
            Global.Instance.StopDrawing = true;

            Global.Instance.Intersections.Clear();
            // 对于每一对路段，需要进行判断是否相交叠
            List<Tuple<IPath, List<ViewSide<float>>>> temp = new List<Tuple<IPath, List<ViewSide<float>>>>();

            List<INetwork> networks = new List<INetwork>();
            if (Global.Instance.AgvMapEditorObjectNetWork != null)
            {
                networks.Add(Global.Instance.AgvMapEditorObjectNetWork);
            }
            else
            {
                networks.Add(Global.Instance.CurrentNetwork);
                if (Global.Instance.CurrentAdditionNetwork != null)
                    networks.Add(Global.Instance.CurrentAdditionNetwork);
            }
            foreach (var network in networks)
            {
                // The path snapshot is taken before the temporary cutting line is added, so the
                // line is never tested against itself.
                var paths = network.Items.ToList().Select(x => x.View).OfType<IPath>().ToList();
                // temp is reset for each network, but newPaths keeps growing across networks.
                temp.Clear();

                // Builds a temporary straight line from p1 to p2 and computes its bounds before it
                // is compared with the existing paths.
                Line line = new Line();
                LineView leftPath = line.View as LineView;
                leftPath.P1 = p1;
                leftPath.P2 = p2;
                leftPath.CalcBound();

                // 在线路层中生成切割线
                Layer layerTemp = Global.Instance.GetLayerFromName(CoreHelper.Map("线路层"));
                // Falls back to the current layer when no layer has the mapped line-layer name.
                if (layerTemp == null)
                    layerTemp = Global.Instance.CurrentLayer;
                // The cutting line is added to the network being processed, so each network gets
                // and later deletes its own temporary line.
                Global.Instance.AddItems(line, layerTemp, network);
                IPath prightLine = line.View as IPath;
                // Only existing paths are split; the cutting line's own cut sides are not
                // collected.
                for (int i = 0; i < paths.Count; i++)
                {
                    IPath rightPath = paths[i];
                    if (prightLine.Bound.IntersectsWith(rightPath.Bound))
                    {
                        List<ViewPair<float>> crossPoints = PathHelper.Intersect(prightLine, rightPath, true);
                        if (crossPoints.Count > 0)
                        {
                            Tuple<IPath, List<ViewSide<float>>> pairIp2 = temp.Where(x => x.Item1 == rightPath).FirstOrDefault();
                            if (pairIp2 == null)
                            {
                                pairIp2 = new Tuple<IPath, List<ViewSide<float>>>(rightPath, new List<ViewSide<float>>());
                                temp.Add(pairIp2);
                            }
                            var side = crossPoints.GetSide(rightPath);
                            pairIp2.Item2.AddRange(side);
                        }
                    }
                }


                foreach (var pair in temp)
                {
                    var path = pair.Item1;
                    var crossPoints = pair.Item2;
                    newPaths.AddRange(path.Split(crossPoints.SimpleSide(0.01)));
                }
                try
                {
                    if (Global.Instance.AgvMapEditorObjectNetWork != null)
                    {
                        foreach (var ip in newPaths)
                        {
                            ip.CalcBound();
                        }
                    }
                }
                catch
                {

                }
                // Removes the temporary cutting line once the network's paths have been split.
                leftPath.Delete(false);
            }
            Global.Instance.StopDrawing = false;
        }


        /// <summary>
        /// 每个线段的端点，如果不是单独的站点，则添加站点信息
        /// 若已经存在站点，则排除
        /// </summary>
        public void PathAddStation()
        {
            // Adds a Station at each path endpoint that has no station relation yet, within the
            // same network choice as the split methods.
            Global.Instance.StopDrawing = true;
            List<INetwork> networks = new List<INetwork>();
            if (Global.Instance.AgvMapEditorObjectNetWork != null)
            {
                networks.Add(Global.Instance.AgvMapEditorObjectNetWork);
            }
            else
            {
                networks.Add(Global.Instance.CurrentNetwork);
                if (Global.Instance.CurrentAdditionNetwork != null)
                    networks.Add(Global.Instance.CurrentAdditionNetwork);
            }
            foreach (var network in networks)
            {
                // Stations go to the layer with the mapped station-layer name, or to the current
                // layer if there is none.
                Layer layer = Global.Instance.GetLayerFromName(CoreHelper.Map("站点层"));
                if (layer == null)
                    layer = Global.Instance.CurrentLayer;// 先随当前图层生成

                // Door, wall, conveyor, rail, window and ground-line paths never receive stations.
                var paths = network.Items.ToList().Select(x => x.View).OfType<ISDrawing>().OfType<IPath>().Where(x => !x.AsDoor && !x.AsWall && !x.IsConveyor && !x.AsRail && !x.AsWindow && !x.AsGroundLine).ToList();

                Global.Instance.Intersections.Clear();
                List<Tuple<IPath, RelationTypeEnum>> temp = new List<Tuple<IPath, RelationTypeEnum>>();
                for (int i = 0; i < paths.Count; i++)
                {
                    IPath path = paths[i];
                    var p = path as ISDrawing;
                    // Paths whose model has EnableAreaLocksInGlobal set are left out of global
                    // station creation.
                    if (p != null && p.Model.EnableAreaLocksInGlobal)// 禁止全局编辑则跳过
                        continue;
                    // An endpoint counts as covered when StationInfos already holds a relation of
                    // that type, so a path with neither relation adds two entries.
                    if (path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.StartPoint).FirstOrDefault() == null)
                        temp.Add(new Tuple<IPath, RelationTypeEnum>(path, RelationTypeEnum.StartPoint));
                    if (path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.EndPoint).FirstOrDefault() == null)
                        temp.Add(new Tuple<IPath, RelationTypeEnum>(path, RelationTypeEnum.EndPoint));
                }

                // 存储排除已经生成的站点坐标
                HashSet<Point> usedPoints = new HashSet<Point>();
                // Enumerable.Contains with this comparer scans usedPoints linearly instead of
                // using the set's hashing. usedPoints is created anew for each network, so
                // endpoints are merged only within one network.
                var pointComparer = new PointComparer();

                // 依次遍历线段集合进行站点集合创建
                foreach (var pair in temp)
                {
                    // Shared endpoints get a single station. If two uncovered paths meet at
                    // (10,20), the first creates the station and the second is skipped.
                    Point p = pair.Item2 == RelationTypeEnum.StartPoint ? pair.Item1.GetStartPoint() : pair.Item1.GetEndPoint();
                    // 坐标已经存在, 跳过
                    if (usedPoints.Contains(p, pointComparer))
                        continue;
                    // 将坐标加入到站点记录中
                    usedPoints.Add(p);
                    // 创建location 站点
                    Station station = new Station(p);
                    // Each new station is added to the chosen layer in the network currently being
                    // processed.
                    Global.Instance.AddItems(station, layer, network);
                    // 更新站点的包围盒
                    station.View.ManualMove = true;
                    station.View.CalcBound(); // 主要是更新根据缩放大小进行更新
                }
            }
            // Drawing resumes, and analysis is deferred, only after stations have been created in
            // every network.
            Global.Instance.StopDrawing = false;
            DelayAnalysis();
        }
    }
}
