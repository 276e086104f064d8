using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View.Controls;
using BradeZo.Model.Navigation;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml.Linq;
using static BradeZo.Items.Agv;
using BradeZo.Model.Interface;
using System.Collections.ObjectModel;

namespace BradeZo.Viewer.View;

/// <summary>
/// Interaction logic for SCanvas.xaml
/// </summary>
public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
{
    public async Task CalcStationPathInfo(bool all, List<IPath> normalPaths)
    {

        List<INetwork> list = [];
        list.Add(Global.Instance.CurrentNetwork);
        var additionNetwork = Global.Instance.CurrentAdditionNetwork;
        //添加的地图一并计算，转电梯站点不用提前计算
        if (all)
        {
            list.AddRange(Global.Instance.WareHouseNetworks);
        }
        else
        {
            if (Global.Instance.CurrentAdditionNetwork != null)
                list.Add(Global.Instance.CurrentAdditionNetwork);
        }
        // Pocket lines are disposed here and rebuilt by AnalysisPocketLines after the paths are
        // regrouped.
        PocketLinesDispose();
        foreach (var network in list)
        {
            #region commdient

            // The count is taken up front and is re-read after every delete, so the loop bound
            // follows the shortened list.
            var pc = network.IPathList.Count;
            // Only ordinary travel paths are collected here. They feed the average path length at
            // the end.
            normalPaths.AddRange(network.IPathList.Where(x => !x.IsConveyor && !x.AsWall && !x.ForceCalcAreaLocks && !x.AsWindow && !x.AsRail && !x.AsDoor && !x.AsGroundLine).ToList());
            if (all && network != Global.Instance.CurrentNetwork)
            {
                // When all is set, each extra network in turn becomes the addition network while
                // it is processed.
                Global.Instance.CurrentAdditionNetwork = network;
            }

            for (int i = 0; i < pc; i++)
            {
                var path = network.IPathList[i];
                // The conveyor limits are cleared so that CalcConveyor below starts from nothing.
                path.ConveyorLimitRatios = null;
                path.ConveyorLimitPoints = null;
                var pm = path.Model as IPathModel;
                // Paths shorter than the minimum pixel length are deleted instead of being linked.
                if (path.PathLength < Global.Instance.MinPathPixelLength)
                {
                    path.Delete(true);
                    if (network.IPathList.Count < pc) i--;
                    pc = network.IPathList.Count;
                    continue;
                }

                var area = path.InArea;

                var stationViews = Global.Instance.AreaList.GetMapChildrenMany(area).Distinct()
                        .Where(x => DrawingAsset.GetValidNetwork(x)).OfType<StationView>().ToList();

                var notable = false;//改动这里，让轮廓上的站点能进行连接
                foreach (var stationView in stationViews)
                {
                    var sm = stationView.Model as Model.Interface.IStation;
                    // Type filter: if either the path or the station has a StationType, both types
                    // must be equal. Only when both are null does any station qualify.
                    if (pm.StationType != null || sm.StationType != null)
                    {
                        if (pm.StationType != sm.StationType)
                        {
                            continue;
                        }
                    }

                    // The cheap bound test runs before the exact center comparison.
                    if (path.Bound.IntersectsWith(sm.View.Bound))
                    {
                        // The start point is tested before the end point. A path whose two ends
                        // both fall on the same station center is therefore recorded only as
                        // StartPoint.
                        if (GeometryHelper.PointEquals(path.GetStartPoint(), stationView.Center, Global.Instance.PointEqualDelta))
                        {
                            if (!sm.StaEnable)
                            {
                                notable = true;
                                //id出口相同 但是不能跑, 不存在pathInfo
                                continue;
                            }

                            // Each lookup comes before its Add, so repeated runs do not add
                            // duplicate links.
                            var stationInfo =
                                sm.PathInfos.WhereFirstOrDefault(x => x.Path == path && x.RelationType == RelationTypeEnum.StartPoint);
                            if (stationInfo == null)
                                sm.PathInfos.Add(new OnPathInfo(path, RelationTypeEnum.StartPoint));

                            var pathInfo =
                                path.StationInfos.WhereFirstOrDefault(x =>
                                    x.Station == stationView && x.RelationType == RelationTypeEnum.StartPoint);
                            if (pathInfo == null)
                                path.StationInfos.Add(new WithStationInfo(stationView, RelationTypeEnum.StartPoint));

                            path.StartStation = null;
                            path.EndStation = null;
                        }
                        else if (GeometryHelper.PointEquals(path.GetEndPoint(), stationView.Center, Global.Instance.PointEqualDelta))
                        {
                            if (!sm.StaEnable)
                            {
                                notable = true;
                                continue;
                            }
                            var stationInfo =
                                sm.PathInfos.WhereFirstOrDefault(x => x.Path == path && x.RelationType == RelationTypeEnum.EndPoint);
                            if (stationInfo == null)
                                sm.PathInfos.Add(new OnPathInfo(path, RelationTypeEnum.EndPoint));


                            var pathInfo =
                                path.StationInfos.WhereFirstOrDefault(x =>
                                    x.Station == stationView && x.RelationType == RelationTypeEnum.EndPoint);
                            if (pathInfo == null)
                                path.StationInfos.Add(new WithStationInfo(stationView, RelationTypeEnum.EndPoint));
                            path.StartStation = null;
                            path.EndStation = null;
                        }
                    }
                }

                #region 如果站点相同 id出口相同 尝试一下另一个站点

                // The flag is false when at least one end of the path landed on a disabled
                // station, and true otherwise. The grouping step below reads it.
                if (notable)
                {
                    path.RouteDisableByStaDisable = false;
                }
                else
                {
                    path.RouteDisableByStaDisable = true;
                }

                #endregion
            }

            #region 找到电梯站点

            var elevatorStas = API.Stations.Where(x => x.IsWareHouseElevator).Select(x => x.View).Cast<StationView>()
                .ToList();

            // Elevator stations are grouped by their key point rounded to whole units, away from
            // zero, so stacked stations on different floors share a group. For example, X values
            // of 100.5 and 101.4 both round to 101 and group together, while 100.4 rounds to 100
            // and does not.
            var list2 = elevatorStas.GroupBy(x => new { X = Math.Round(x.KeyPoint.X, MidpointRounding.AwayFromZero), Y = Math.Round(x.KeyPoint.Y, MidpointRounding.AwayFromZero) }).ToList();
            #endregion

            // The path cache is cleared because the virtual elevator paths are about to be
            // rebuilt.
            Global.Instance.PathGetterCacheGlobal.Records.Clear();

            // Every virtual path from the previous run is detached from each elevator station's
            // PathInfos and its view is deleted. This has to happen before the collection is
            // cleared below, or the old links would remain.
            Global.Instance.VirtualNetwork.Items.Foreach(item =>
            {
                foreach (StationView view in elevatorStas)
                {
                    var model = view.Model as Items.Station;

                    var removeStationInfo = model.PathInfos.FirstOrDefault(x => x.Path.Model == item);

                    if (removeStationInfo != null)
                        model.PathInfos.Remove(removeStationInfo);
                }

                item.View.Delete(true);
            });

            Global.Instance.VirtualNetwork.Items.Clear();

            // Each elevator station's list is reset to hold only itself before the group peers are
            // added.
            foreach (var stationView in elevatorStas)
            {
                (stationView.Model as Items.Station).ElevatorStas = new Model.Navigation.RouteHelper.SmartArray<BradeZo.Model.Interface.IStation> { stationView.Model as Items.Station };
            }

            foreach (var item in list2)
            {
                if (item.Count() > 1)
                {
                    #region 虚拟路径 经电梯连接 (Build模式适合多站点电梯，若还需兼容旧地图，可以注释之后把下面模式换下)

                    var count = item.Count();
                    var list3 = item.ToList();
                    // Every pair in a group is linked both ways. In a group of three, each station
                    // ends up with itself plus the two others.
                    for (int i = 0; i < count - 1; i++)
                    {
                        var station = list3[i].Model as Items.Station;

                        for (int j = i + 1; j < count; j++)
                        {
                            var station1 = list3[j].Model as Items.Station;

                            station.ElevatorStas.Add(station1);
                            station1.ElevatorStas.Add(station);
                        }
                    }

                    // A drawn virtual path is built only for groups of exactly two stations.
                    if (list3.Count == 2)
                    {
                        var station = list3[0].Model as Items.Station;
                        var station1 = list3[1].Model as Items.Station;

                        var keyPoint = station.View.KeyPoint;
                        var keyPoint1 = station1.View.KeyPoint;

                        // Both ends sit on nearly the same rounded point, so the control points
                        // are pushed 80 units out at -45° and +45°, that is about (56.6, -56.6)
                        // and (56.6, 56.6). This gives the curve a visible bulge instead of a
                        // zero-length line.
                        var p1 = keyPoint + new Vector(80 * Math.Cos(-45 * Math.PI / 180), 80 * Math.Sin(-45 * Math.PI / 180));//目的是让这个上的虚拟电梯路线更好看
                        var p2 = keyPoint1 + new Vector(80 * Math.Cos(45 * Math.PI / 180), 80 * Math.Sin(45 * Math.PI / 180));

                        var path = new Bezier();
                        var bezierView = path.View as BezierView;
                        // The path is not saved and is skipped by the automatic station
                        // calculation. Its links are added by hand below.
                        bezierView.DontSave = true;
                        bezierView.DontCalcStationInfo = true;
                        bezierView.P1 = keyPoint;
                        bezierView.P2 = keyPoint1;
                        bezierView.C1 = p1;
                        bezierView.C2 = p2;
                        bezierView.SpecialStrokeWidthFlag = true;
                        bezierView.SpecialStrokeWidth = 0.5f;
                        bezierView.SpecialFillColorFlag = true;
                        bezierView.SpecialFillColor = VirtualPathFillColor;
                        bezierView.IsLock = true;
                        path.View.CalcBound();
                        // The path is added to VirtualNetwork so the next run's cleanup finds and
                        // deletes it.
                        Global.Instance.AddItems(path, Global.Instance.CurrentLayer, Global.Instance.VirtualNetwork);
                        bezierView.StationInfos.Add(new WithStationInfo(station.View as StationView, RelationTypeEnum.StartPoint));
                        bezierView.StationInfos.Add(new WithStationInfo(station1.View as StationView, RelationTypeEnum.EndPoint));
                        station.PathInfos.Add(new OnPathInfo(bezierView, RelationTypeEnum.StartPoint));
                        station1.PathInfos.Add(new OnPathInfo(bezierView, RelationTypeEnum.EndPoint));
                        #region 将多余的键值对删除

                        // Keeps one entry per station model and relation type.
                        bezierView.StationInfos.Replace(bezierView.StationInfos.DistinctBy(x => new { P1 = x.StationModel, P2 = x.RelationType }).ToList());

                        bezierView.StartStation = null;
                        bezierView.EndStation = null;

                        #endregion
                    }

                    #endregion
                }
            }

            #region 计算路径轮廓

            Global.Instance.AnalysisText.SetText(CoreHelper.Map("路径轮廓计算"));
            // Reuses the count from this network's linking loop, so only this network's paths are
            // analysed here.
            for (int i = 0; i < pc; i++)
            {
                var path = network.IPathList[i];
                path.Analysis(true);
            }

            #endregion

            #region 计算路线分组
            foreach (var path in Global.Instance.Paths)
            {
                path.RelationPathInfos.Clear();

                // Paths that touched a disabled station are removed from the PathInfos of their
                // other stations. Other paths then no longer reach them through those stations.
                if (!path.RouteDisableByStaDisable)
                {
                    path.StationInfos.Foreach(stationInfo =>
                    {
                        var stationModel = stationInfo.StationModel;
                        var pathInfo = stationModel.PathInfos.FirstOrDefault(x => x.Path == path);
                        if (pathInfo != null)
                            stationModel.PathInfos.Remove(pathInfo);
                    });
                }
            }
            foreach (var path in Global.Instance.Paths)
            {
                if (path.StationInfos == null || path.StationInfos?.Count == 0)
                {
                    //没有对站点
                    var sPoint = path.GetStartPoint();
                    var ePoint = path.GetEndPoint();

                    // Paths without stations are related through shared endpoints, using a fixed
                    // tolerance of 1. A neighbour counts if either of its own ends matches.
                    var sPaths = Global.Instance.Paths.Where(x => x != path && (GeometryHelper.PointEquals(x.GetStartPoint(), sPoint, 1) || GeometryHelper.PointEquals(x.GetEndPoint(), sPoint, 1))).ToList();

                    foreach (var sPath in sPaths)
                        path.RelationPathInfos.Add(new RelationPathInfo(path, sPath, RelationTypeEnum.StartPoint));

                    var ePaths = Global.Instance.Paths.Where(x => x != path && (GeometryHelper.PointEquals(x.GetStartPoint(), ePoint, 1) || GeometryHelper.PointEquals(x.GetEndPoint(), ePoint, 1))).ToList();

                    foreach (var ePath in ePaths)
                        path.RelationPathInfos.Add(new RelationPathInfo(path, ePath, RelationTypeEnum.EndPoint));
                    continue;
                }
                // Paths attached to stations relate to every other path on the same station. The
                // relation type is taken from this path's side.
                foreach (var stationInfo in path.StationInfos)
                {
                    var stationModel = stationInfo.StationModel;
                    var pathInfos = stationModel.PathInfos.Where(x => x.Path != path).ToList();
                    foreach (var pathInfo in pathInfos)
                        path.RelationPathInfos.Add(new RelationPathInfo(path, pathInfo.Path, stationInfo.RelationType));
                }
            }
            #endregion

            AnalysisPocketLines();
            // CurrentIdx mirrors each station's position in Stations. Each station with elevator
            // peers then marks its main elevator station.
            for (int i = 0; i < Global.Instance.Stations.Count; i++)
            {
                if (Global.Instance.Stations[i] != null)
                    Global.Instance.Stations[i].CurrentIdx = i;
                Global.Instance.Stations[i].OrderElevatorStas = null;
                if (Global.Instance.Stations[i].ElevatorStas?.Count > 0)
                {
                    var villa = Global.Instance.Stations[i]?.GetElevatorMainSta();
                    if (villa != null)
                    {
                        villa.IsMainElevatorStation = true;
                    }
                }
            }

            DelaySameMarkCheck();
            // These area lock caches depend on the path layout that was just recomputed.
            NavigateCache.RouteItemAreaLockCache?.Dispose();
            NavigateCache.PathAreaLockCacheNoCargo?.Dispose();
            NavigateCache.LongTimeRotateAreaLockCache?.Dispose();
            Global.Instance.Stations.Foreach(station =>
            {
                station.BelongPocketLines = null;
                station.RelationStations.Clear();
                //1.解决站点关联不到另外站点导致Dijstra算法不能检索到最优路线的问题==> 一个站点连接站点的个数
                if (station.RelationStations.Count == 0)
                {
                    station.PathInfos.Foreach(info =>
                    {
                        var pair = MapAnalysisInfoHelper.GetPair(info, station);
                        if (pair != null)
                            station.RelationStations.Add(pair);
                    });
                    if (station.ElevatorStas?.Count > 0)
                    {
                        // Elevator peers count as related only if their warehouse network index
                        // differs by at most one. For example, networks 0 and 2 differ by 2 and
                        // are dropped. Any exception during the lookup also drops the peer.
                        var list = station.ElevatorStas.Where(x =>
                        {

                            try
                            {
                                var yNetwork = Global.Instance.WareHouseNetworks.FirstOrDefault(y => y.Items.Contains(station));
                                var zNetwork = Global.Instance.WareHouseNetworks.FirstOrDefault(y => y.Items.Contains(x));
                                var yIndex = Global.Instance.WareHouseNetworks.IndexOf(yNetwork);
                                var zIndex = Global.Instance.WareHouseNetworks.IndexOf(zNetwork);
                                if (Math.Abs(yIndex - zIndex) > 1) return false;
                                return true;
                            }
                            catch { return false; }

                        }).ToList();
                        station.RelationStations.AddRange(list);
                    }
                }
            });

            // Yields once so that queued dispatcher work, such as the status text, can run before
            // conveyor processing.
            await Task.Delay(1);

            var conveyorPaths = Global.Instance.Paths.Where(x => x.IsConveyor).ToList();

            // The three conveyor steps run as separate passes. Each step therefore sees every
            // conveyor already finished with the step before it.
            foreach (var path in conveyorPaths)
            {
                path.ManualMove = true;
                path.CalcBound();
                if (path is LineView line)
                    line.CalcConveyor();
                else if (path is BezierView bezier)
                    bezier.CalcConveyor();
            }

            foreach (var path in conveyorPaths)
            {
                path.Analysis(false);
            }

            foreach (var path in conveyorPaths)
            {
                if (path is LineView line)
                {
                    line.ConveyorCut();
                }
                else if (path is BezierView bezier)
                {
                    bezier.ConveyorCut();
                }
            }

            #endregion



            #region 路口分割出细分路口

            // A failure in Simplify is swallowed, so the average length below is still computed.
            try
            {
                MapAnalysisInfo.Instance.Simplify(true);
            }
            catch (Exception ex)
            {
            }

            #endregion

            // The average covers every path collected so far. For example, lengths 100, 200 and
            // 300 give 200.
            var len = normalPaths.Count;
            var sum = normalPaths.Sum(x => x.PathLength);
            PathAverageLength = sum / len;

        }

        // Runs once, after all networks have been processed. A full run sets back the addition
        // network in use before the loop; a partial run never changed it.
        if (all) Global.Instance.CurrentAdditionNetwork = additionNetwork;
        Global.Instance.AnalysisText.KeepText = false;
    }

    #region 引擎相关

    /// <summary>Fill of the virtual (helper) paths drawn from stations to their paths: faint grey.</summary>
    public static System.Windows.Media.Color VirtualPathFillColor { get; set; } = System.Windows.Media.Color.FromArgb(0x40, 0x80, 0x80, 0x80);

    /// <summary>Renders the whole map (grid and items) into the given canvas, sized to its clip.</summary>
    public void Display(SKCanvas canvas)
    {
        var bounds = canvas.DeviceClipBounds;
        DrawAllItems(canvas, bounds.Width, bounds.Height);
    }

    #endregion

    #region Mouse相关

    // not built: written against Global.NaviStations, an Or() sequence helper and Station.SimulationTask/StopSimulationTask that exist nowhere (README)
#if UNBUILT_MODEL
    /// <summary>
    /// Waits one second, then starts simulation on each station that has any simulation setting; an
    /// interval of -1 counts as unset. needRefresh starts every station regardless. A preStation is
    /// stopped after Undo if it has no settings at all.
    /// </summary>
    public async Task SimTestTask(bool needRefresh = false, Shape preStation = null)
    {
        await Task.Delay(1000);
        var r = Global.Instance.NaviStations.Or(Global.Instance.Stations.Where(x => DrawingAsset.GetValidNetwork(x)) as IEnumerable<Items.Station>);
        r.Foreach(iStation =>
        {
            var station = iStation;
            if ((!string.IsNullOrEmpty(station.Sim_CallAgvProperty) || !string.IsNullOrEmpty(station.Sim_CallAgvs) || !string.IsNullOrEmpty(station.Sim_NextWorkIndex) ||
                !string.IsNullOrEmpty(station.Sim_ProduceCargos) || !string.IsNullOrEmpty(station.Sim_WorkIndex) || station.Sim_ConsumeCargosInterval != -1) || needRefresh)
            {
                var stationView = station.View as StationView;
                // Redraws only when the station has no sim infos yet, or when a refresh is forced.
                if (stationView.simInfos?.Count == 0 || needRefresh)
                    stationView.SafeInvalidate();
                station.SimulationTask();
            }
        });
        if (preStation != null)
        {
            Undo();
            var iStation = preStation.Model as Items.Station;
            if (string.IsNullOrEmpty(iStation.Sim_CallAgvProperty) && string.IsNullOrEmpty(iStation.Sim_CallAgvs) && string.IsNullOrEmpty(iStation.Sim_NextWorkIndex) &&
                string.IsNullOrEmpty(iStation.Sim_ProduceCargos) && string.IsNullOrEmpty(iStation.Sim_WorkIndex) && iStation.Sim_ConsumeCargosInterval == -1)
            {
                var stationView = preStation as StationView;
                if (stationView.simInfos?.Count != 0)
                {
                    iStation.StopSimulationTask();
                    stationView.SafeInvalidate();
                }
                else
                    iStation.StopSimulationTask();
            }

        }
    }
#endif


    /// <summary>
    /// Returns true when the click was handled here and null after a newly created shape was
    /// clicked. It returns false otherwise.
    /// </summary>
    public bool? MouseDownShape(string type, System.Windows.Input.MouseButtonEventArgs E, bool mouseBtn, List<ViewModel> viewModels, double viewWidth, double viewHeight)
    {
        // With two or more view models and the last brush selected, only the selection is updated.
        if (viewModels != null && viewModels.Count >= 2)
        {
            if (BrushList.Last().IsSelected)
            {
                SelectionChanged();
                return true;
            }
        }
        // With no view model, c is null and the mouse-down location itself is the click point.
        var c = viewModels?.FirstOrDefault();
        var nLoca = MouseDownLocation;
        var ClickPoint = c?.View.SelectPoint(nLoca) ?? nLoca;//判断当前鼠标坐标点所击中图形坐标位置
        var CachePoint = c?.View.DefaultSelectPoint() ?? nLoca;//左上角坐标
        var point = c?.View.SelectPoint(new System.Windows.Point(LastMousePosition.X, LastMousePosition.Y)) ?? LastMousePosition;
        double x;
        double y;
        bool isBusy;
        // The shape type is passed only when it matches the clicked view model; otherwise an empty
        // string is passed.
        if (c?.DrawTypeName == type)
        {
            CalcHelper.GetViewLocationFromViewModel(type, ClickPoint, CachePoint, point, BrushList.Last(), out x, out y, out isBusy, Factory?.CanWH, Factory?.CanWY, viewWidth, viewHeight);
        }
        else
        {
            CalcHelper.GetViewLocationFromViewModel("", ClickPoint, CachePoint, point, BrushList.Last(), out x, out y, out isBusy, Factory?.CanWH, Factory?.CanWY, viewWidth, viewHeight);
        }

        if (mouseBtn)
        {

            if (type == ViewType.Station.ToString())
            {
                // An unselected station with sim infos only restarts simulations. A selected one
                // is also clicked and passed as preStation.
                if (c?.IsSelected != true)
                {
                    if (c is StationView view && view.simInfos?.Count != 0)
                    {
#if UNBUILT_MODEL
                        Task.Run(() => SimTestTask());
#else
                        view.SafeInvalidate();
#endif
                        return true;
                    }
                }
                else
                {
                    if (c is StationView view && view.simInfos?.Count != 0)
                    {
                        c.Model.MouseClick(null, new Location2(x, y), CurrentStationGroup);
#if UNBUILT_MODEL
                        Task.Run(() => SimTestTask(preStation: BrushList.Last()));
#else
                        view.SafeInvalidate();
#endif
                        return true;
                    }
                }
            }

            c?.Model.MouseClick(null, new Location2(x, y), CurrentStationGroup);
        }
        else
        {
            // A station that is not clicked with the mouse button returns false without being
            // clicked.
            if (type == ViewType.Station.ToString())
                return false;
            //刚创建的图形自动选中
            if (c != null)
            {
                if (c is StationView viewi)
                {
                    c.Model.MouseClick(null, new Location2(x, y), CurrentStationGroup);
                }
                else
                    c.Model.MouseClick(null, new Location2(x, y), null);

                return null;
            }
            else
            {
                // With no view model, only altimeter and scale views collect the click point.
                if (BrushList.Last() is HScaleView viewi)
                {
                    if (Enum.Parse<DrawTypeName>(viewi.DrawTypeName) == DrawTypeName.Altimeter || Enum.Parse<DrawTypeName>(viewi.DrawTypeName) == DrawTypeName.Scale)
                        viewi.PointList.Add(ClickPoint);
                }
            }
        }

        return false;
    }


    #endregion



}

public partial class SCanvas
{
    #region Fields

    private List<ModelItem> renderQueue = [];

    #endregion


    #region CustomType

    public struct AType
    {


        public Layer Layer;


    }

    public struct AType2
    {

        public StationView.SimpleIconEnum SimpleIcon;

        public string StationViewStyle;

        public Size Size;

        public SKColor FillColor;
    }

    #endregion

    public AType GetNewType()
    {
        return new AType
        {


            Layer = null,


        };
    }

    public AType2 GetNewType2()
    {
        return new AType2 { FillColor = default, Size = default, StationViewStyle = default, SimpleIcon = default };
    }
}

public partial class SCanvas
{
    #region EventCenter & CommandManager

    private void CheckCommand()
    {
        // AfterExecutive runs only when the most recent command is a WcsCommandBase.
        if (CommandHelper.Instance.GetRecentCommand() as CommandBase is WcsCommandBase command)
        {
            command.AfterExecutive();
        }
    }

    private void CheckCommand(CommandBaseMouse cmd)
    {
        if (CommandHelper.Instance.GetRecentCommand() as CommandBase is WcsCommandBase command)
        {
            command.AfterExecutive();
        }
    }

    #endregion
}


public partial class SCanvas
{
    #region Fields

    private int mouseDownModeIdx;

    #endregion

    #region References

    public MouseMode mouse;

    public IMouseMode curMouseMode;

    public MouseMode Mouse => mouse;

    public IMouseMode CurMouseMode
    {
        get => curMouseMode;
        set => curMouseMode = value;
    }

    #endregion
}

public partial class SCanvas
{
    #region Fields

    private static DependencyProperty isPresentationOnlyProperty =
        DependencyProperty.Register(nameof(IsPresentationOnly), typeof(bool), typeof(SCanvas),
        new PropertyMetadata(new PropertyChangedCallback((sender, args) =>
        {
            // The change is forwarded through ISCanvas, so any control implementing it reacts.
            if (sender is ISCanvas control)
                control.OnIsPresentationOnlyChanged();
        })));

    private Dictionary<string, string> tags;

    private bool logicRemote = true;

    private bool logicMode = true;

    #endregion


    #region Properties

    public Layer CurrentLayer => Global.Instance.CurrentLayer;

    public string TempK => $"{TemperateK:F1}" + "℃";

    public string TempC => $"{TemperateC:F1}" + "℃";

    public string FactoryId => $"站点ID：{Factory?.GetIdOrCodePrefix().ToString()}";

    #region 是否是演示模式，演示模式下禁用任何操作，没有右键菜单、涂鸦等。

    public bool IsPresentationOnly
    {
        get => (bool)GetValue(isPresentationOnlyProperty);

        set => SetValue(isPresentationOnlyProperty, value);
    }


    PointToMapInfoState pointToMapInfoState = PointToMapInfoState.Correct;

    public PointToMapInfoState PointToMapInfoState
    {
        get => pointToMapInfoState;
        set
        {
            pointToMapInfoState = value;
            OnPropertyChanged(nameof(PointToMapInfoState));
        }
    }

    bool isHorizon;

    public bool IsHorizon
    {
        get => isHorizon;
        set
        {
            isHorizon = value;
            OnPropertyChanged(nameof(IsHorizon));
        }
    }

    public bool LogicRemote
    {
        get => logicRemote;
        set
        {
            logicRemote = value;
            OnPropertyChanged("LogicRemote");
            // Sends the negated value under the RMT_REMOTE code.
            Message.RemoteMessage(!LogicRemote, PushRodStatusEnum.RMT_REMOTE);
        }
    }

    public bool LogicMode
    {
        get => logicMode;
        set
        {
            logicMode = value;
            OnPropertyChanged("LogicMode");
            // Sends the negated mode value.
            Message.LocalAutoMessage(!LogicMode);
        }
    }

    #endregion

    #endregion


    #region Types

    public enum PushRodStatusEnum
    {
        RMT_LOCAL = 18001,
        RMT_REMOTE = 18002,
    }

    public delegate void DragEndEventHandler(object sender, DragMoveEventArgs args);

    public delegate void DragMoveEventHandler(object sender, DragMoveEventArgs args);

    public delegate void DragStartEventHandler(object sender, MouseEventArgs args);

    public enum HitTestMouseClickCount
    {
        One,

        Double
    }

    public enum HitTestMouseMode
    {
        MouseDown,

        MouseRightDown,

        MouseMove,

        MouseUp,

        MouseLeave
    }

    public Dictionary<string, string> Tags
    {
        get => tags;
        set
        {
            tags = value;
            OnPropertyChanged("Tags");
            // Also raises PiPingIconTip so bindings on it refresh together with Tags.
            OnPropertyChanged("PiPingIconTip");
        }
    }

    public static DependencyProperty DependencyPropertySeg = DependencyProperty.Register("Seg", typeof(int), typeof(SCanvas));

    public enum PathFilterEnum
    {
        Hor, Ver
    }

    #endregion

    #region 3D

    public static DependencyProperty DependencyProperty3D = DependencyProperty.Register(nameof(Is3DOpen), typeof(bool), typeof(SCanvas));
    public bool Is3DOpen
    {
        get => (bool)GetValue(DependencyProperty3D);
        set
        {
            SetValue(DependencyProperty3D, value); OnPropertyChanged(nameof(Is3DOpen));
            // Also raises transparencyIndex so bindings on it refresh.
            OnPropertyChanged(nameof(transparencyIndex));
            Workwindow.b3D.Content = value ? "三维隐藏" : "三维显示";
     
            // not built: written against Global.httpUtility3D (a 3D web server window) that exists nowhere (README)
#if UNBUILT_MODEL
            if (Global.Instance.httpUtility3D != null)
            {
                if (value)
                    Global.Instance.httpUtility3D.httpServerWin.transparentIndex = (transparency == 0) ? 1 : ((double)transparency) / 100;
                Global.Instance.httpUtility3D.httpServerWin.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
#else
            // The 3D view is the web view over the map (Show3D/Hide3D); its opacity follows transparency.
            if (value)
            {
                _3DBorder.Opacity = transparencyIndex;
                Show3D();
            }
            else
                Hide3D();
#endif

        }
    }

    public static DependencyProperty Map3DProperty = DependencyProperty.Register(nameof(Current3DMap), typeof(string), typeof(SCanvas));
    public string Current3DMap
    {
        get => (string)GetValue(Map3DProperty);
        set { SetValue(Map3DProperty, value); OnPropertyChanged(nameof(Current3DMap)); }
    }
    #endregion
}

public partial class SCanvas
{
    #region Statics

    public static ColorTable ColorTable { get; set; }
    public static List<ColorPanel> ColorPanels { get; set; }
    public static Trie Trie { get; set; }


    #endregion

    public static ObservableCollection<ModelItem> Items { get; set; } = [];
}
