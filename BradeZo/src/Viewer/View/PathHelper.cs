/*
 * Static helpers for path elements on the map: lines, arcs, Bézier curves and polygons seen
 * through IPath. They register the editor property rows and the saved fields for a path, build the
 * arrow outlines and paints used to draw it, link a path's endpoints to stations, and do the path
 * geometry. The geometry side turns a path into System.Geometry shapes with GetPaths and feeds
 * them to Intersect, and it samples positions along a path. It also builds conveyor side offsets:
 * GetPolygonOffset converts views into _SLine/_SBezier segments, GetPathConv offsets each one
 * (splitting curves in OffsetBezier), and CalcConnection intersects the end tangent lines of those
 * offsets with a connected path's offsets to find joint corners. FindIntersection is the line
 * solver used by both the Bézier offset and the corner search. Shared state lives in
 * Global.Instance and in the static arrow and paint fields, which are built once when the class is
 * first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Numerics;
using System.Windows.Controls;
using System.Windows.Media;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Model.Global;
using BradeZo.Dispatch;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Media3D;
using BradeZo.Model.Interface;
using BradeZo.Items.RestrictionType;
using PropertyDetail = BradeZo.Dispatch.PPT.PropertyDetail;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 路径元素工具类
    /// </summary>
    public static class PathHelper
    {
        #region PPT配置

        /// <summary>
        /// 增加路径属性查看
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            // Each PropertyAdd call returns the row it just created; pd holds that row only long
            // enough to set its control type and options before the next call replaces it.
            PropertyDetail pd = null;

            #region 路径二维

            // This overload takes only a label and binds no IPath member; set to Title, it serves
            // as the header row for the 2D group that follows.
            pd = collection.PropertyAdd(CoreHelper.Map("路径"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Title);

            //名称
            pd = collection.PropertyAdd<IPath, string>(c => c.Name, CoreHelper.Map("名称"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //默认名称
            pd = collection.PropertyAdd<IPath, string>(c => c.DefaultName, CoreHelper.Map("默认名称"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);
            // DefaultName is shown in the grid but marked read-only, so it cannot be edited there.
            pd.IsReadonly = true;

            //路径长度
            pd = collection.PropertyAdd<IPath, double>(c => c.PathLength, CoreHelper.Map("路径长度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // PathLength is read-only here, while RealPathLength below is left writable.
            pd.IsReadonly = true;
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //导航使能
            pd = collection.PropertyAdd<IPath, bool>(c => c.RouteEnable, CoreHelper.Map("导航使能"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // RouteEnable is a plain bool edited through a checkbox.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);

            // 实际长度米
            pd = collection.PropertyAdd<IPath, double>(c => c.RealPathLength, CoreHelper.Map("M实际长度米"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // Unlike PathLength, RealPathLength is not marked read-only, so the grid can write it.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //Agv禁止列表
            {
                // The grid edits ForbiddenAgvs as a list of AGV names. The binding action fills
                // the choices, ValueConverter turns picked names into IAgv objects,
                // ValueInvertConverter turns stored objects back into names, and ValueChanged
                // mirrors the result into ForbiddenAgvsString, the name list that the save
                // registration writes out.
                pd = collection.PropertyAdd<IPath, SafeList<IAgv>>(c => c.ForbiddenAgvs, CoreHelper.Map("禁止列表中的Agv规划路径"), PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(PropertyDetail.PropertyCtrlEnum.MultiComboBox);
                pd.ComboBoxValueType = PropertyDetail.ComboBoxValueTypeEnum.String;
                // The choice list is rebuilt from the current Global.Instance.Agvs whenever this
                // action runs, so the names offered follow the AGVs present at that moment.
                pd.ComboListBindingAction = (controlArea, pd) =>
                {
                    if (pd == null)
                        return;
                    List<string> list = Global.Instance.Agvs.Select(x => x.Name).ToList();
                    pd.ComboList = list;
                };

                // A null selection becomes an empty list, not null. For each name the first AGV
                // with that name is taken, and names with no matching AGV are dropped: picking [A,
                // X] when only A exists stores just A.
                pd.ValueConverter += (obj, val) =>
                {
                    if (val == null)
                        return new SafeList<IAgv>();
                    IPath pathModel = obj as IPath;
                    SafeList<IAgv> list = new SafeList<IAgv>();
                    List<string> agvNames = val as List<string>;
                    foreach (var name in agvNames)
                    {
                        var agv = Global.Instance.Agvs.Where(x => x.Name == name).FirstOrDefault();
                        if (agv != null)
                        {
                            list.Add(agv);
                        }
                    }
                    return list;
                };

                // Reverse mapping for display: stored IAgv objects become their names in list
                // order, and a null value stays null.
                pd.ValueInvertConverter += (controlArea, val) =>
                {
                    if (val == null)
                        return null;
                    List<string> agvNames = new List<string>();
                    SafeList<IAgv> list = val as SafeList<IAgv>;
                    foreach (var item in list)
                    {
                        agvNames.Add(item.Name);
                    }
                    return agvNames;
                };

                // ForbiddenAgvsString is cleared and refilled from ForbiddenAgvs after every
                // change so the two lists stay in step; SafeInvalidate then redraws the path.
                pd.ValueChanged += (d, obj, oldval, val) =>
                {
                    if (obj == null)
                        return;
                    IPath spath = obj as IPath;
                    spath.ForbiddenAgvsString.Clear();
                    foreach (var agv in spath.ForbiddenAgvs)
                    {
                        spath.ForbiddenAgvsString.Add(agv.Name);
                    }
                    spath.SafeInvalidate();
                };
            }
            #endregion

            #region 路径三维
            // Header row for the 3D appearance group; like the 2D title, it binds no member.
            pd = collection.PropertyAdd(CoreHelper.Map("三维M"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Title);

            // MainColor is a WPF Color edited through a colour picker.
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.MainColor, CoreHelper.Map("主配色"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ColorPicker);


            //是否为墙
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsWall, CoreHelper.Map("作为墙体"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);
            // RelationAdd with the value true ties each listed wall property (height, thickness,
            // type, alpha, the protective-net settings and the bar and skirting colours) to this
            // AsWall checkbox.
            pd.RelationAdd<IPath, double>(true, c => c.WallHeight);
            pd.RelationAdd<IPath, double>(true, c => c.WallThickness);
            pd.RelationAdd<IPath, IPath.AsWallTypeEnum>(true, c => c.AsWallType);
            pd.RelationAdd<IPath, double>(true, c => c.WallAlpha);
            pd.RelationAdd<IPath, double>(true, c => c.NetUnitWidth);
            pd.RelationAdd<IPath, double>(true, c => c.NetUnitHeight);
            pd.RelationAdd<IPath, int>(true, c => c.NetBarInterval);
            pd.RelationAdd<IPath, double>(true, c => c.NetDistGround);
            pd.RelationAdd<IPath, System.Windows.Media.Color>(true, c => c.BarColor);
            pd.RelationAdd<IPath, System.Windows.Media.Color>(true, c => c.WallBottomColor);

            //墙体高度
            pd = collection.PropertyAdd<IPath, double>(c => c.WallHeight, CoreHelper.Map("墙体高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //墙体厚度
            pd = collection.PropertyAdd<IPath, double>(c => c.WallThickness, CoreHelper.Map("墙体厚度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //墙体类型
            pd = collection.PropertyAdd<IPath, IPath.AsWallTypeEnum>(c => c.AsWallType, CoreHelper.Map("墙体类型"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ComboBox);
            // With Index as the value type, the position of each label is what gets bound, so keep
            // these two labels in the same order as the AsWallTypeEnum members they stand for.
            pd.ComboBoxValueType = PropertyDetail.ComboBoxValueTypeEnum.Index;
            pd.ComboList.Add(CoreHelper.Map("墙体"));
            pd.ComboList.Add(CoreHelper.Map("防护网"));

            //墙体透明度
            pd = collection.PropertyAdd<IPath, double>(c => c.WallAlpha, CoreHelper.Map("墙体透明度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //是否作为参考线
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsGroundLine, CoreHelper.Map("作为地面参考线"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // The ground-line thickness and colour rows are tied to this AsGroundLine checkbox in
            // the same way as the wall rows.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd.RelationAdd<IPath, double>(true, c => c.GroundLineThickness);
            pd.RelationAdd<IPath, System.Windows.Media.Color>(true, c => c.GroundLineColor);

            //参考线宽度
            pd = collection.PropertyAdd<IPath, double>(c => c.GroundLineThickness, CoreHelper.Map("参考线宽度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);


            //参考线颜色
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.GroundLineColor, CoreHelper.Map("参考线颜色"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ColorPicker);


            //是否作为门
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsDoor, CoreHelper.Map("作为门"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // Door height, type and status are tied to the AsDoor checkbox.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd.RelationAdd<IPath, double>(true, c => c.DoorHeight);
            pd.RelationAdd<IPath, IPath.DoorTypeEnum>(true, c => c.DoorType);
            pd.RelationAdd<IPath, double>(true, c => c.DoorStatus);


            //门状态
            pd = collection.PropertyAdd<IPath, double>(c => c.DoorStatus, CoreHelper.Map("门状态"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // DoorStatus is a double entered as free text; no range is enforced here.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //门高             
            pd = collection.PropertyAdd<IPath, double>(c => c.DoorHeight, CoreHelper.Map("门高"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //门类型
            pd = collection.PropertyAdd<IPath, IPath.DoorTypeEnum>(c => c.DoorType, CoreHelper.Map("门类型"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // Four door types are offered by index, so their order has to match
            // IPath.DoorTypeEnum.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = PropertyDetail.ComboBoxValueTypeEnum.Index;
            pd.ComboList.Add(CoreHelper.Map("卷帘门"));
            pd.ComboList.Add(CoreHelper.Map("双开门"));
            pd.ComboList.Add(CoreHelper.Map("单开门"));
            pd.ComboList.Add(CoreHelper.Map("没有门"));


            //是否作为窗户
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsWindow, CoreHelper.Map("作为窗户"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // Window height, distance to ground, type and frame colour are tied to the AsWindow
            // checkbox.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd.RelationAdd<IPath, double>(true, c => c.WindowHeight);
            pd.RelationAdd<IPath, double>(true, c => c.WindowDistGround);
            pd.RelationAdd<IPath, IPath.WindowTypeEnum>(true, c => c.WindowType);
            pd.RelationAdd<IPath, System.Windows.Media.Color>(true, c => c.WindowFrameColor);



            //窗户高度

            pd = collection.PropertyAdd<IPath, double>(c => c.WindowHeight, CoreHelper.Map("窗户高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);
            //窗户距离地面高度
            pd = collection.PropertyAdd<IPath, double>(c => c.WindowDistGround, CoreHelper.Map("窗户距离地面高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);
            //窗框颜色
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.WindowFrameColor, CoreHelper.Map("窗框颜色"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ColorPicker);


            //窗户类型
            pd = collection.PropertyAdd<IPath, IPath.WindowTypeEnum>(c => c.WindowType, CoreHelper.Map("窗户类型"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // Four window types are offered by index; keep the order aligned with
            // IPath.WindowTypeEnum.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = PropertyDetail.ComboBoxValueTypeEnum.Index;
            pd.ComboList.Add(CoreHelper.Map("没有窗"));
            pd.ComboList.Add(CoreHelper.Map("品字窗"));
            pd.ComboList.Add(CoreHelper.Map("双开窗"));
            pd.ComboList.Add(CoreHelper.Map("单开窗"));





            //墙体踢脚线配色 
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.WallBottomColor, CoreHelper.Map("墙体踢脚线配色"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ColorPicker);



            //防护网柱子颜色
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.BarColor, CoreHelper.Map("防护网柱子颜色"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ColorPicker);  //防护网柱子颜色


            //防护网单元宽度
            pd = collection.PropertyAdd<IPath, double>(c => c.NetUnitWidth, CoreHelper.Map("防护网单元宽度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);  //防护网宽度

            //防护网单元高度
            pd = collection.PropertyAdd<IPath, double>(c => c.NetUnitHeight, CoreHelper.Map("防护网单元高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);  //防护网高度

            //防护网柱子间隔
            pd = collection.PropertyAdd<IPath, int>(c => c.NetBarInterval, CoreHelper.Map("防护网柱子间隔"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // NetBarInterval is an int edited through a text box, unlike the double-valued net
            // sizes around it.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);  //格子数量

            //防护网距离地面高度
            pd = collection.PropertyAdd<IPath, double>(c => c.NetDistGround, CoreHelper.Map("防护网距离地面高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);  //高度

            #endregion

            #region 建模元素

            //是否是输送机
            pd = collection.PropertyAdd<IPath, bool>(c => c.IsConveyor, CoreHelper.Map("属于输送机"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // IsConveyor ties the conveyor size, type, height, roller and colour rows to its
            // checkbox, and the label-only relations below tie the conveyor buttons to it as well.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd.RelationAdd<IPath, double>(true, c => c.ConveyorWidth);
            pd.RelationAdd<IPath, ConveyorTypeEnum>(true, c => c.ConveyorType);
            pd.RelationAdd<IPath, double>(true, c => c.SideBoardHeight);
            pd.RelationAdd<IPath, double>(true, c => c.DistWithGround);
            pd.RelationAdd<IPath, double>(true, c => c.GunTongSpace);
            pd.RelationAdd<IPath, double>(true, c => c.GunTongRadius);
            pd.RelationAdd<IPath, bool>(true, c => c.CutOtherConveyor);
            pd.RelationAdd<IPath, System.Windows.Media.Color>(true, c => c.DeskLegColor);
            pd.RelationAdd<IPath, System.Windows.Media.Color>(true, c => c.SideColor);
            pd.RelationAdd<IPath, System.Windows.Media.Color>(true, c => c.BottomBoardColor);

            // These RelationAdd calls take only a label, the same CoreHelper.Map text used for the
            // button rows added below, which is how each button is tied to IsConveyor.
            pd.RelationAdd(true, CoreHelper.Map("更改起始点和结束点"));
            pd.RelationAdd(true, CoreHelper.Map("随意放置一个货物"));
            pd.RelationAdd(true, CoreHelper.Map("向前滚筒一下"));
            pd.RelationAdd(true, CoreHelper.Map("向后滚筒一下"));
            pd.RelationAdd(true, CoreHelper.Map("拿走所有货物"));
            pd.RelationAdd(true, CoreHelper.Map("向前连续滚动"));
            pd.RelationAdd(true, CoreHelper.Map("向后连续滚动"));

            //更换起点和终点
            pd = collection.PropertyAdd(CoreHelper.Map("更改起始点和结束点"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Button);
            // Reverses a path by swapping its endpoints. For a Bézier the control points are
            // swapped as well (C1 goes with P1, C2 with P2), so the curve keeps its shape and only
            // its run is reversed. Any other path kind, such as an arc, is left unchanged but
            // still gets the bound recalculation, redraw and global analysis.
            pd.ButtonFunc = (obj, pd) =>
            {
                IPath path = obj as IPath;
                if (path is LineView line)
                {
                    var t = line.P2;
                    line.P2 = line.P1;
                    line.P1 = t;
                }
                else if (path is BezierView bezier)
                {
                    var t = bezier.P2;
                    var c = bezier.C2;
                    bezier.P2 = bezier.P1;
                    bezier.P1 = t;
                    bezier.C2 = bezier.C1;
                    bezier.C1 = c;
                }
                // The bound is recomputed right after the swap, so the redraw and
                // GlobalAnalysis(true) that follow work on the updated geometry.
                path.CalcBound();
                path.SafeInvalidate();
                Global.Canvas.GlobalAnalysis(true);
            };

            //输送机类型
            pd = collection.PropertyAdd<IPath, ConveyorTypeEnum>(c => c.ConveyorType, CoreHelper.Map("输送机类型"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // Three conveyor kinds are offered by index; their order has to match
            // ConveyorTypeEnum.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = PropertyDetail.ComboBoxValueTypeEnum.Index;
            pd.ComboList.Add(CoreHelper.Map("滚筒"));
            pd.ComboList.Add(CoreHelper.Map("皮带"));
            pd.ComboList.Add(CoreHelper.Map("链条"));

            //随意放置一个货物
            pd = collection.PropertyAdd(CoreHelper.Map("随意放置一个货物"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Button);
            pd.ButtonFunc = (obj, pd) =>
            {
                IPath pm = obj as IPath;
                // With no cargo definitions, five random ones are generated first so the pick
                // below has something to choose from. Random.Next(n) then returns an index in
                // 0..n-1.
                if (CargoInfoCollection.Instance.CargoInfos.Count == 0)
                    API.RandomGenerateCargoInfo(5);

                Random random = new Random();
                int randomIndex = random.Next(CargoInfoCollection.Instance.CargoInfos.Count);
                CargoInfo randomElement = CargoInfoCollection.Instance.CargoInfos[randomIndex];
                // Each click places one unit (quantity 1) of the chosen cargo definition on the
                // conveyor.
                Cargo cargo = new Cargo() { Info = randomElement, Quanlity = 1 };

                pm.PlaceOnConveyor(cargo);
                pm.SafeInvalidate();
            };

            //向前滚筒一下
            pd = collection.PropertyAdd(CoreHelper.Map("向前滚筒一下"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Button);
            pd.ButtonFunc = (obj, pd) =>
            {
                IPath pm = obj as IPath;
                // Each click moves the conveyor's cargo by a fixed step of 0.5 from start toward
                // end; the next button uses the same step in the other direction.
                pm.ConveyorMove(DirectionEnum.StartToEnd, 0.5);
                pm.SafeInvalidate();
            };

            //向后滚筒一下
            pd = collection.PropertyAdd(CoreHelper.Map("向后滚筒一下"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Button);
            pd.ButtonFunc = (obj, pd) =>
            {
                IPath pm = obj as IPath;
                pm.ConveyorMove(DirectionEnum.EndToStart, 0.5);
                pm.SafeInvalidate();
            };
            //拿走所有货物
            pd = collection.PropertyAdd(CoreHelper.Map("拿走所有货物"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Button);
            pd.ButtonFunc = (obj, pd) =>
            {
                IPath pm = obj as IPath;
                if (pm.MovementCargos?.Count > 0)
                {
                    // MovementCargos is copied with ToList first, so the loop is unaffected if
                    // TakeFromConveyor changes the collection while it runs.
                    List<MovementCargoInfo> tt = pm.MovementCargos.ToList();
                    foreach (var item in tt)
                    {
                        pm.TakeFromConveyor(item.Cargo);
                    }
                }
                pm.SafeInvalidate();
            };


            //间隔
            pd = collection.PropertyAdd<IPath, double>(c => c.GunTongSpace, CoreHelper.Map("滚筒间隔"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //半径
            pd = collection.PropertyAdd<IPath, double>(c => c.GunTongRadius, CoreHelper.Map("滚筒半径"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //侧板高度
            pd = collection.PropertyAdd<IPath, double>(c => c.SideBoardHeight, CoreHelper.Map("侧板高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //离地高度
            pd = collection.PropertyAdd<IPath, double>(c => c.DistWithGround, CoreHelper.Map("离地高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //输送机宽度
            pd = collection.PropertyAdd<IPath, double>(c => c.ConveyorWidth, CoreHelper.Map("输送机宽度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //作为CutOtherConveyor
            pd = collection.PropertyAdd<IPath, bool>(c => c.CutOtherConveyor, CoreHelper.Map("主动切割其他输送线"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // CutOtherConveyor is a bool stored with the conveyor settings and tied to IsConveyor
            // above.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);

            //支撑腿颜色
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.DeskLegColor, CoreHelper.Map("支撑腿颜色"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ColorPicker);

            //侧板颜色
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.SideColor, CoreHelper.Map("侧板颜色"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ColorPicker);

            //底板颜色
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.BottomBoardColor, CoreHelper.Map("底板颜色"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ColorPicker);

            //作为轨道
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsRail, CoreHelper.Map("作为轨道"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // Rail settings (ground distance, profile source, width, height and compensation
            // angle) are tied to the AsRail checkbox.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd.RelationAdd<IPath, double>(true, c => c.RailDistGround);
            pd.RelationAdd<IPath, string>(true, c => c.RailFromModule);
            pd.RelationAdd<IPath, double>(true, c => c.RailWidth);
            pd.RelationAdd<IPath, double>(true, c => c.RailHeight);
            pd.RelationAdd<IPath, double>(true, c => c.RotationAngle);

            //轨道补偿角度
            pd = collection.PropertyAdd<IPath, double>(c => c.RotationAngle, CoreHelper.Map("轨道补偿角度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            // RotationAngle is edited as a free double with no range check here.
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //离地高度
            pd = collection.PropertyAdd<IPath, double>(c => c.RailDistGround, CoreHelper.Map("轨道距离地面高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //轨道端面来源
            pd = collection.PropertyAdd<IPath, string>(c => c.RailFromModule, CoreHelper.Map("轨道端面来源"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = PropertyDetail.ComboBoxValueTypeEnum.String;
            // Template names are read fresh on each binding, with an empty string inserted at
            // position 0 so the combo offers a blank choice ahead of the templates.
            pd.ComboListBindingAction = (pathModel, pd) =>
            {
                if (pd == null)
                    return;
                List<string> list = TempleteCollection.Instance.Tempeletes.Select(x => x.Name).ToList();
                list.Insert(0, "");
                pd.ComboList = list;
            };

            //宽度
            pd = collection.PropertyAdd<IPath, double>(c => c.RailWidth, CoreHelper.Map("轨道宽度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            //高度
            pd = collection.PropertyAdd<IPath, double>(c => c.RailHeight, CoreHelper.Map("轨道高度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);
            #endregion

            return collection.Map;
        }


        /// <summary>
        /// 增加路径属性查看
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            // Registers the IPath members written to file in FileSystem mode. The string argument
            // is the key for each member; the first three keys are the Chinese labels and the rest
            // repeat the member names.
            SavePropertyDetail pd = null;

            #region 路径二维
            pd = collection.PropertyAdd<IPath, string>(c => c.Name, "名称", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Route restrictions are saved as the SmartArray of IRestriction held on the path.
            pd = collection.PropertyAdd<IPath, RouteHelper.SmartArray<IRestriction>>(c => c.Restrictions, "限制", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, bool>(c => c.RouteEnable, "导航使能", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // AGV restrictions are saved by name through ForbiddenAgvsString, not as IAgv objects.
            pd = collection.PropertyAdd<IPath, List<string>>(c => c.ForbiddenAgvsString, "ForbiddenAgvsString", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Before the value is written, ForbiddenAgvsString is rebuilt from ForbiddenAgvs, so
            // the saved names match the current objects even if the grid's ValueChanged never ran.
            // A null value returns null without touching either list.
            pd.ValueInvertConverter += (obj, val) =>
            {
                if (val == null)
                    return null;
                IPath spath = obj as IPath;

                spath.ForbiddenAgvsString.Clear();
                foreach (var agv in spath.ForbiddenAgvs)
                {
                    spath.ForbiddenAgvsString.Add(agv.Name);
                }
                return spath.ForbiddenAgvsString;
            };

            #endregion

            #region 路径三维
            // The conveyor fields follow, saved under keys equal to their member names.
            pd = collection.PropertyAdd<IPath, bool>(c => c.IsConveyor, "IsConveyor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, ConveyorTypeEnum>(c => c.ConveyorType, "ConveyorType", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.GunTongSpace, "GunTongSpace", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.GunTongRadius, "GunTongRadius", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.SideBoardHeight, "SideBoardHeight", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.DistWithGround, "DistWithGround", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.ConveyorWidth, "ConveyorWidth", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, bool>(c => c.CutOtherConveyor, "CutOtherConveyor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.DeskLegColor, "DeskLegColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.SideColor, "SideColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.MainColor, "MainColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.BottomBoardColor, "BottomBoardColor", SavePropertyDetail.SerializeModeEnum.FileSystem);

            //墙体
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsWall, "AsWall", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.WallHeight, "WallHeight", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, double>(c => c.NetUnitWidth, "NetUnitWidth", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.NetUnitHeight, "NetUnitHeight", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, int>(c => c.NetBarInterval, "NetBarInterval", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.NetDistGround, "NetDistGround", SavePropertyDetail.SerializeModeEnum.FileSystem);


            pd = collection.PropertyAdd<IPath, double>(c => c.WallAlpha, "WallAlpha", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, IPath.AsWallTypeEnum>(c => c.AsWallType, "AsWallType", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.WallBottomColor, "WallBottomColor", SavePropertyDetail.SerializeModeEnum.FileSystem);

            //防护网

            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.BarColor, "BarColor", SavePropertyDetail.SerializeModeEnum.FileSystem);

            //门
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsDoor, "AsDoor", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, double>(c => c.DoorHeight, "DoorHeight", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, IPath.DoorTypeEnum>(c => c.DoorType, "DoorType", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, double>(c => c.WallThickness, "WallThickness", SavePropertyDetail.SerializeModeEnum.FileSystem);


            pd = collection.PropertyAdd<IPath, bool>(c => c.AsWindow, "AsWindow", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, double>(c => c.WindowHeight, "WindowHeight", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, double>(c => c.WindowDistGround, "WindowDistGround", SavePropertyDetail.SerializeModeEnum.FileSystem);


            pd = collection.PropertyAdd<IPath, IPath.WindowTypeEnum>(c => c.WindowType, "WindowType", SavePropertyDetail.SerializeModeEnum.FileSystem);
            //参考线
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsGroundLine, "AsGroundLine", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, double>(c => c.GroundLineThickness, "GroundLineThickness", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.GroundLineColor, "GroundLineColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, System.Windows.Media.Color>(c => c.WindowFrameColor, "WindowFrameColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.DoorStatus, "DoorStatus", SavePropertyDetail.SerializeModeEnum.FileSystem);



            #region 轨道道岔
            // Rail fields are saved with the same keys as their member names.
            pd = collection.PropertyAdd<IPath, bool>(c => c.AsRail, "AsRail", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.RailDistGround, "RailDistGround", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, string>(c => c.RailFromModule, "RailFromModule", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.RailWidth, "RailWidth", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.RailHeight, "RailHeight", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd<IPath, double>(c => c.RotationAngle, "RotationAngle", SavePropertyDetail.SerializeModeEnum.FileSystem);
            #endregion
            #endregion

            return collection.Map;
        }
        #endregion

        /// <summary>
        /// 建立箭头图层
        /// </summary>
        /// <param name="_size"></param>
        internal static SKPath CreateArrowPath(float _size = 5)
        {
            // size is 1.5 times the argument, so the default 5 gives 7.5. The open chevron runs
            // from (0, 7.5) to a tip at about (12.99, 0) and back to (0, -7.5). Since 1.732 is
            // about √3, each leg is 2·size = 15 long and makes 30° with the x axis, giving a 60°
            // point aimed along +x.
            float size = _size * 1.5f;

            SKPath _path = new SKPath();

            _path.MoveTo(new SKPoint(0, size));
            _path.LineTo(new SKPoint(1.732f * size, 0));
            _path.LineTo(new SKPoint(0, -size));

            // The chevron is an open polyline. Stroking it with this paint through GetFillPath
            // turns the stroke into a closed outline whose thickness is ConvertWithScale(3), which
            // can then be drawn as a filled shape.
            SKPaint p = new SKPaint()
            {
                StrokeWidth = (float)DrawingAsset.ConvertWithScale(3),
                IsAntialias = false,
                Style = SKPaintStyle.Stroke
            };
            SKPath final = p.GetFillPath(_path);

            return final;
        }

        /// <summary>
        /// 建立箭头图层
        /// </summary>
        /// <param name="_size"></param>
        internal static SKPath CreateArrowPathInvert(float _size = 5)
        {
            // Mirror of CreateArrowPath: the tip lies at about (-12.99, 0) for the default size,
            // so the arrow points along -x.
            float size = _size * 1.5f;

            SKPath _path = new SKPath();

            _path.MoveTo(new SKPoint(0, size));
            _path.LineTo(new SKPoint(- 1.732f * size, 0));
            _path.LineTo(new SKPoint(0, -size));

            SKPaint p = new SKPaint()
            {
                StrokeWidth = (float)DrawingAsset.ConvertWithScale(3),
                IsAntialias = false,
                Style = SKPaintStyle.Stroke
            };
            SKPath final = p.GetFillPath(_path);

            return final;
        }

        /// <summary>
        /// Built once, with size 5, when the class is first used; the stroke width that
        /// ConvertWithScale(3) returns at that moment is baked into the outline.
        /// </summary>
        internal static SKPath ArrowPath = CreateArrowPath(5);


        /// <summary>
        /// Inverted arrow, built at the same time and with the same baked-in width as ArrowPath.
        /// </summary>
        internal static SKPath ArrowPathInvert = CreateArrowPathInvert(5);

        /// <summary>
        /// The static paints read Global.Instance.MapIsAntialias only during class initialisation;
        /// a later change to that setting does not reach a paint unless its IsAntialias is set
        /// again.
        /// </summary>
        public static SKPaint DirtyAreaPathPaint = new SKPaint()
        {
            Color = SKColors.White,
            StrokeWidth = 1,
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };

        public static SKPaint ArrowPathPaint = new SKPaint()
        {
            Color = SKColors.White,
            StrokeWidth = 1,
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };

        public static SKPaint ArrowPathPaintInvert = new SKPaint()
        {
            Color = SKColors.White,
            StrokeWidth = 1,
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };

        /// <summary>
        /// Conveyor outline paint with the colour parsed from "#6AFF83" by CoreHelper.ToColor.
        /// </summary>
        public static SKPaint ConveyorPaint = new SKPaint()
        {
            Color = CoreHelper.ToColor("#6AFF83").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke
        };

        /// <summary>
        /// Uses the same RGB digits as ConveyorPaint with an extra leading pair, which in the usual
        /// #AARRGGBB reading is an alpha byte, so roller strokes are a translucent version of the
        /// conveyor colour.
        /// </summary>
        public static SKPaint GunTongrPaint = new SKPaint()
        {
            Color = CoreHelper.ToColor("#806AFF83").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke
        };


        /// <summary>
        /// Re-runs Analysis(false) on each given station and then on every station at the far end
        /// of a path touching it. For each path info of a station, whichever of InStation and
        /// OutStation is not that station is collected. A neighbour reached from several stations
        /// is collected, and analysed, once per occurrence.
        /// </summary>
        public static void AnalysisStation(this IPath path, List<StationView> stations)
        {
            List<IStation> others = new List<IStation>();
            foreach (var item in stations)
            {
                // Each StationView's Model is cast to IStation to reach its PathInfos.
                IStation stationModel = item.Model as IStation;
                stationModel.PathInfos.Foreach(info =>
                {
                    if (info.InStation == stationModel)
                        others.Add(info.OutStation);
                    if (info.OutStation == stationModel)
                        others.Add(info.InStation);
                });
                item?.Analysis(false); //执行分析
            }
            foreach (var item in others)
            {
                (item?.View as StationView)?.Analysis(false); //执行分析
            }
        }


        /// <summary>
        /// 查找自身包含的站点
        /// </summary>
        /// <param name="path"></param>
        internal static void DetectRelationStation(this IPath path, INetwork privateNet = null)
        {
            // Nothing is done while map analysis is stopped, during multi-move, for a path outside
            // any network, or for one flagged DontCalcStationInfo; in those cases the existing
            // station links stay as they are.
            if (Global.Instance.StopMapAnalysis || Global.Instance.MultiMove)
                return;
            var network = path.Model.Network;
            if (network == null)
                return;
            if (path.DontCalcStationInfo)
                return;

            Point start = path.GetStartPoint();
            Point end = path.GetEndPoint();

            // The endpoints used for this run are stored as StartPointPrev and EndPointPrev.
            path.StartPointPrev = start;
            path.EndPointPrev = end;

            IPathModel pathmodel = path.Model as IPathModel;

            // The analysis status text is set before the work begins.
            Global.Instance.AnalysisText.SetText("分析节点中...");

            // The station side is detached first: every station already linked to this path drops
            // all of its entries pointing at the path, so those links are rebuilt below. The
            // path's own StationInfos are kept for now and pruned at the end against a snapshot of
            // them.
            path.StationInfos.Foreach(info =>
            {
                //切断此路径与其他节点的连接
                List<IOnPathInfo> tmp = info.StationModel.PathInfos.WhereToList(x => x?.Path == path);
                info.StationModel.PathInfos.RemoveRange(tmp);

            });

            //临时变量保存以前的
            List<IWithStationInfo> oldStaInfos = path.StationInfos.ToList(); //列表深拷贝

            //重新分析此路径关联的节点
            bool isoutprivateNet = privateNet != null;

            // Matching runs outside project loading, or whenever a private network is given. With
            // a private network, the candidates are its Station items and each station's own
            // Analysis call is skipped. Otherwise the candidates come from the area cells in
            // path.InArea, limited to stations valid for the path's network. During a load without
            // a private network no station is re-linked here, and the path's StationInfos stay
            // unchanged.
            if (!Global.Instance.LoadingProject || isoutprivateNet)
            {
                List<(int left, int right)> arealist = path.InArea.ToList();
                List<StationView> alllist = null;

                if (privateNet == null)
                    alllist = Global.Instance.AreaList.GetMapChildrenMany(arealist).Distinct().Where(x => x.GetValidNetwork(path.Model.Network)).OfType<StationView>().ToList();
                else
                    alllist = privateNet.Items.Where(x => x is Station).Select(x => x.View).Cast<StationView>().ToList();

                bool noneInfo = false;
                foreach (var item in alllist)
                {
                    // When the editor has a focused object network, only stations in that network,
                    // or the focused object itself, are considered.
                    if (Global.Instance.AgvMapEditorObjectNetWork != null)
                    {
                        if (item.Model.Network != Global.Instance.AgvMapEditorObjectNetWork && item.Model != Global.Instance.AgvMapEditorObject)
                            continue;
                    }

                    IStation stationModel = item.Model as IStation;

                    // Station types gate matching. If both are null the pair passes; if either is
                    // set, both must be equal, so a typed path links only to stations of the same
                    // type and an untyped path only to untyped stations.
                    if (pathmodel.StationType != null || stationModel.StationType != null)
                    {
                        if (pathmodel.StationType != stationModel.StationType)
                            continue;
                    }


                    if (stationModel.View != null)
                    {
                        // The bound test runs first, and only then are the endpoints compared with
                        // the station centre within Global.Instance.PointEqualDelta. Start is
                        // tested before end, so a path whose two ends sit on the same station is
                        // linked only as StartPoint.
                        if (path.Bound.IntersectsWith(item.Bound))
                        {
                            if (path.GetStartPoint().PointEquals(item.Center, Global.Instance.PointEqualDelta))
                            {
                                // A disabled station gets no link and sets noneInfo. After the
                                // loop, RouteDisableByStaDisable is set to false if any disabled
                                // station matched an endpoint, and to true otherwise.
                                if (stationModel.StaEnable == false)
                                {
                                    noneInfo = true;
                                    continue;
                                }

                                // Links are added on both sides, each only if the same path and
                                // relation (or station and relation) pair is not there yet, so
                                // repeated runs do not duplicate entries.
                                IOnPathInfo pathInfo = stationModel.PathInfos.WhereFirstOrDefault(x => x.Path == path && x.RelationType == RelationTypeEnum.StartPoint);
                                if (pathInfo == null)
                                    stationModel.PathInfos.Add(new OnPathInfo(path, RelationTypeEnum.StartPoint));

                                IWithStationInfo staInfo = path.StationInfos.WhereFirstOrDefault(x => x.Station == item && x.RelationType == RelationTypeEnum.StartPoint);
                                if (staInfo == null)
                                    path.StationInfos.Add(new WithStationInfo(item, RelationTypeEnum.StartPoint));

                                // StartStation and EndStation are reset to null each time an
                                // endpoint is matched to a station.
                                path.StartStation = null;
                                path.EndStation = null;
                                // The station's Analysis is skipped when a private network is in
                                // use.
                                if (!isoutprivateNet)
                                    item?.Analysis(false); //执行分析
                            }
                            else if (path.GetEndPoint().PointEquals(item.Center, Global.Instance.PointEqualDelta))
                            {
                                // End-point matching mirrors the start case, using
                                // RelationTypeEnum.EndPoint on both sides.
                                if (stationModel.StaEnable == false)
                                {
                                    noneInfo = true;
                                    continue;
                                }

                                IOnPathInfo pathInfo = stationModel.PathInfos.WhereFirstOrDefault(x => x.Path == path && x.RelationType == RelationTypeEnum.EndPoint);
                                if (pathInfo == null)
                                    stationModel.PathInfos.Add(new OnPathInfo(path, RelationTypeEnum.EndPoint));

                                IWithStationInfo staInfo = path.StationInfos.WhereFirstOrDefault(x => x.Station == item && x.RelationType == RelationTypeEnum.EndPoint);
                                if (staInfo == null)
                                    path.StationInfos.Add(new WithStationInfo(item, RelationTypeEnum.EndPoint));

                                path.StartStation = null;
                                path.EndStation = null;
                                if (!isoutprivateNet)
                                    item?.Analysis(false); //执行分析
                            }
                        }
                    }
                }

                //大循环结束

                path.RouteDisableByStaDisable = noneInfo ? false : true;
            }


            // Path-side entries whose station no longer appears anywhere in the current
            // StationInfos are removed. The match is by station only, not by relation type, and
            // entries added in this run are never among them.
            List<IWithStationInfo> forRemove = oldStaInfos.Where(x => !path.StationInfos.Where(y => y.Station == x.Station).Any()).ToList();

            foreach (var item in forRemove)
            {
                path.StationInfos.Remove(item);
            }

        }

        /// <summary>
        /// Maps a line, arc or Bézier view to one System.Geometry shape; any other kind, including
        /// PolygonView, gives null. GetPaths is the variant that handles polygons.
        /// </summary>
        public static System.Geometry.IPathShape GetPathS(this IPath path)
        {
            if (path is LineView line)
            {
                return new System.Geometry.Line(CoreHelper.ToVector(line.P1), CoreHelper.ToVector(line.P2));
            }
            else if (path is ArcView arc)
            { //计算角度
                // Angles are taken from the centre to each endpoint. If the end angle is the
                // smaller one, 2π is added so the arc sweeps upward from the start: start 5.5 rad
                // and end 0.5 rad become 5.5 to about 6.783 rad, a sweep of about 1.28 rad instead
                // of a negative one.
                double start = arc.Center.Radian(arc.P1);
                double end = arc.Center.Radian(arc.P2);
                if (end < start)
                    end += 2 * Math.PI;
                float startAngle = (float)start.RadianToAngle();
                float endAngle = (float)end.RadianToAngle();

                return new System.Geometry.Arc(CoreHelper.ToVector(arc.Center), (float)arc.Radius, startAngle, endAngle);
            }
            else if (path is BezierView bezier)
            {
                return new System.Geometry.Bezier(CoreHelper.ToVector(bezier.P1),
                    CoreHelper.ToVector(bezier.C1),
                    CoreHelper.ToVector(bezier.C2),
                    CoreHelper.ToVector(bezier.P2));
            }
            return null;
        }


        /// <summary>
        /// Like GetPathS, but it returns a list. A PolygonView contributes one entry per outline
        /// clip, with Clip set to that clip. A line, arc or Bézier gives one entry with no Clip,
        /// and any other kind gives an empty list. Every entry's Path is the original view, which
        /// Intersect relies on to know which path a hit belongs to.
        /// </summary>
        public static List<PathShapeType> GetPaths(this IPath path)
        {
            var res = new List<PathShapeType>();

            if (path is LineView line)
            { //计算角度
                System.Geometry.Line geoLine = new System.Geometry.Line(CoreHelper.ToVector(line.P1), CoreHelper.ToVector(line.P2));
                res.Add(new PathShapeType()
                {
                    PathS = geoLine,
                    Path = path,
                });
            }
            else if (path is ArcView arc)
            { //计算角度
                // Same start/end angle wrap as in GetPathS, so arc shapes from both methods agree.
                double start = arc.Center.Radian(arc.P1);
                double end = arc.Center.Radian(arc.P2);
                if (end < start)
                    end += 2 * Math.PI;
                float startAngle = (float)start.RadianToAngle();
                float endAngle = (float)end.RadianToAngle();
                System.Geometry.Arc geoArc = new System.Geometry.Arc(CoreHelper.ToVector(arc.Center), (float)arc.Radius, startAngle, endAngle);
                res.Add(new PathShapeType()
                {
                    PathS = geoArc,
                    Path = path,
                });
            }
            else if (path is BezierView bezier)
            {
                System.Geometry.Bezier geoBezier = new System.Geometry.Bezier(CoreHelper.ToVector(bezier.P1),
                    CoreHelper.ToVector(bezier.C1),
                    CoreHelper.ToVector(bezier.C2),
                    CoreHelper.ToVector(bezier.P2));
                res.Add(new PathShapeType()
                {
                    PathS = geoBezier,
                    Path = path,
                });

            }
            else if (path is PolygonView polygonView)
            {
                //图像轮廓
                polygonView.Polygons.Foreach(polygon =>
                {
                    // Clip endpoints are read through their Point property; apart from that, each
                    // clip is converted the same way as the matching single-shape view above.
                    if (polygon.Path is PolygonView.LineClip lineclip)
                    {
                        //计算角度
                        System.Geometry.Line geoLine = new System.Geometry.Line(CoreHelper.ToVector(lineclip.P1.Point), CoreHelper.ToVector(lineclip.P2.Point));
                        res.Add(new PathShapeType()
                        {
                            PathS = geoLine,
                            Path = path,
                            Clip = lineclip,
                        });
                    }
                    else if (polygon.Path is PolygonView.ArcClip arcclip)
                    { //计算角度
                        double start = arcclip.Center.Radian(arcclip.P1.Point);
                        double end = arcclip.Center.Radian(arcclip.P2.Point);
                        if (end < start)
                            end += 2 * Math.PI;
                        float startAngle = (float)start.RadianToAngle();
                        float endAngle = (float)end.RadianToAngle();
                        System.Geometry.Arc geoArc = new System.Geometry.Arc(CoreHelper.ToVector(arcclip.Center), (float)arcclip.Radius, startAngle, endAngle);
                        res.Add(new PathShapeType()
                        {
                            PathS = geoArc,
                            Path = path,
                            Clip = arcclip,
                        });
                    }
                    else if (polygon.Path is PolygonView.CubicClip curve)
                    {
                        //线段顶点
                        System.Geometry.Bezier geoBezier = new System.Geometry.Bezier(CoreHelper.ToVector(curve.P1.Point),
                            CoreHelper.ToVector(curve.C1.Point),
                            CoreHelper.ToVector(curve.C2.Point),
                            CoreHelper.ToVector(curve.P2.Point));
                        res.Add(new PathShapeType()
                        {
                            PathS = geoBezier,
                            Path = path,
                            Clip = curve,
                        });
                    }
                });
            }
            return res;
        }




        /// <summary>
        /// 用此方法计算两条路径的交点
        /// </summary>
        /// <param name="paths1">可以是compoundpath</param>
        /// <param name="paths2">可以是compoundpath</param>
        public static List<ViewPair<float>> Intersect(this List<PathShapeType> paths1, List<PathShapeType> paths2, bool includeContains = true)
        {
            // Null or empty input on either side returns an empty list, never null.
            if (paths1 == null || paths1.Count == 0)
                return new List<ViewPair<float>>();

            if (paths2 == null || paths2.Count == 0)
                return new List<ViewPair<float>>();

            var res = new List<ViewPair<float>>();
            List<ViewPair<float>> tmp = new List<ViewPair<float>>();

            foreach (var pathShape1 in paths1)
            {
                // Position(0) and Position(1) give the endpoints of shape 1, which the containment
                // tests below use.
                var start1 = pathShape1.PathS.Position(0).ToPoint();
                var end1 = pathShape1.PathS.Position(1).ToPoint();

                //判断是否相交以及切割路径
                foreach (var pathShape2 in paths2)
                {
                    if (pathShape1 == null || pathShape2 == null)
                        continue;
                    //判断 包含关系

                    if (includeContains)
                    {

                        var start2 = pathShape2.PathS.Position(0).ToPoint();
                        var end2 = pathShape2.PathS.Position(1).ToPoint();
                        if (pathShape1.Path != null && pathShape2.Path != null)
                        {


                            // With includeContains, each endpoint of one shape is tested against
                            // the other through PointIsInside with tolerance 0.5, and
                            // GetPointInside turns a hit into pairs tagged with 0 or 1 for that
                            // endpoint. The last two calls test shape 1's endpoints against shape
                            // 2, so the roles are swapped and Invert is applied, as in the swapped
                            // Bézier branches below.
                            tmp = pathShape1.Path.PointIsInside(start2, start1, end1, 0.5).GetPointInside(0, pathShape1, pathShape2);
                            res.AddRange(tmp);
                            tmp = pathShape1.Path.PointIsInside(end2, start1, end1, 0.5).GetPointInside(1, pathShape1, pathShape2);
                            res.AddRange(tmp);
                            tmp = pathShape2.Path.PointIsInside(start1, start2, end2, 0.5).GetPointInside(0, pathShape2, pathShape1).Invert();
                            res.AddRange(tmp);
                            tmp = pathShape2.Path.PointIsInside(end1, start2, end2, 0.5).GetPointInside(1, pathShape2, pathShape1).Invert();
                            res.AddRange(tmp);
                        }
                    }


                    // Curve intersection depends on shape kind. A Bézier against a line or arc
                    // calls the Bézier's own Intersects. When only shape 2 is a Bézier, the call
                    // is made from that Bézier with the pair swapped and the result inverted. Two
                    // Béziers use Bézier–Bézier intersection, and any other pair goes to
                    // System.Geometry.ExtensionMethods.Intersects. The null-conditional operators
                    // leave tmp null when an Intersects call returns null.
                    if (pathShape1.PathS is System.Geometry.Bezier bezier1 && pathShape2.PathS is not System.Geometry.Bezier)
                    {
                        if (pathShape2.PathS is System.Geometry.Line line2)
                        {
                            tmp = bezier1.Intersects(line2)?.Get(pathShape1, pathShape2);
                        }
                        else if (pathShape2.PathS is System.Geometry.Arc arc2)
                        {
                            tmp = bezier1.Intersects(arc2, 1)?.Get(pathShape1, pathShape2);
                        }
                    }
                    else if (pathShape1.PathS is not System.Geometry.Bezier && pathShape2.PathS is System.Geometry.Bezier bezier2)
                    {
                        if (pathShape1.PathS is System.Geometry.Line line1)
                        {
                            tmp = bezier2.Intersects(line1)?.Get(pathShape2, pathShape1)?.Invert();
                        }
                        else if (pathShape1.PathS is System.Geometry.Arc arc1)
                        {
                            tmp = bezier2.Intersects(arc1, 1)?.Get(pathShape2, pathShape1)?.Invert();
                        }
                    }

                    else if (pathShape1.PathS is System.Geometry.Bezier bezier3 && pathShape2.PathS is System.Geometry.Bezier bezier4)
                    {
                        tmp = bezier3.Intersects(bezier4, 1)?.Get(pathShape1, pathShape2);
                    }
                    else
                    {
                        tmp = System.Geometry.ExtensionMethods.Intersects(pathShape1.PathS, pathShape2.PathS)?.ToList().Get(pathShape1, pathShape2);
                    }
                    if (tmp != null)
                        res.AddRange(tmp);
                }

            }

            //过滤掉重复的
            res = res.DistinctBy(m => new { m.Left, m.Right, m.LeftPath, m.RightPath }).ToList();

            // The containment tests and the curve intersection can report the same hit, so
            // duplicates on (Left, Right, LeftPath, RightPath) are dropped first, keeping the
            // first one; the survivors are then ordered by ascending Left.
            res = res.OrderBy(x => x.Left).ToList();

            return res;
        }




        /// <summary>
        /// 用此方法计算两条路径的交点
        /// </summary>
        /// <param name="path1">可以是compoundpath</param>
        /// <param name="path2">可以是compoundpath</param>
        public static List<ViewPair<float>> Intersect(this IPath path1, IPath path2, bool includeContains = true)
        {
            // Unlike the list overload, a null path here returns null, not an empty list.
            // Otherwise both paths are expanded with GetPaths, so polygons are compared clip by
            // clip.
            if (path1 == null || path2 == null)
                return null;

            List<PathShapeType> path1Shapes = path1.GetPaths();
            List<PathShapeType> path2Shapes = path2.GetPaths();


            return path1Shapes.Intersect(path2Shapes, includeContains);
        }



        /// <summary>
        /// Sets the travel direction and redraws the path so the change shows.
        /// </summary>
        public static void SetDirection(this IPath path, DirectionEnum direction)
        {
            path.Direction = direction;
            path?.SafeInvalidate();
        }



        public static List<Point> SampleFixed(this IPath path, Point startPoint, double fixedDistance)
        {

            List<Point> result = new List<Point>();

            // When the step is at least RealPathLength, only two samples are returned: the
            // positions for 0 and for PathLength.
            if (fixedDistance >= path.RealPathLength)
            {
                path.GetPosAndTangent(startPoint, 0, out Point pos, out double tangent);
                path.GetPosAndTangent(startPoint, path.PathLength, out Point pos1, out double tangent1);
                result.Add(pos);
                result.Add(pos1);
                return result;
            }

            // cnt advances by fixedDistance from 0, is clamped to RealPathLength once it passes
            // it, and the loop stops after the sample whose cnt reaches PathLength. With both
            // lengths equal to 10 and a step of 3, samples are taken at 0, 3, 6, 9 and 10.
            double cnt = 0;
            while (true)
            {
                if (cnt > path.RealPathLength)
                    cnt = path.RealPathLength;

                path.GetPosAndTangent(startPoint, cnt, out Point pos, out double tangent);
                result.Add(pos);
                if (cnt >= path.PathLength)
                {
                    break;
                }
                cnt += fixedDistance;
            }


            return result;

        }

        /// <summary>
        /// Same stepping as SampleFixed, but each sample keeps the tangent that GetPosAndTangent
        /// returns along with the position.
        /// </summary>
        public static List<(Point pos, double tangent)> SampleFixedExtend(this IPath path, Point startPoint, double fixedDistance)
        {

            List<(Point pos, double tangent)> result = new();

            if (fixedDistance >= path.RealPathLength)
            {
                path.GetPosAndTangent(startPoint, 0, out Point pos, out double tangent);
                path.GetPosAndTangent(startPoint, path.PathLength, out Point pos1, out double tangent1);
                result.Add((pos, tangent));
                result.Add((pos1, tangent1));
                return result;
            }

            double cnt = 0;
            while (true)
            {
                if (cnt > path.RealPathLength)
                    cnt = path.RealPathLength;

                path.GetPosAndTangent(startPoint, cnt, out Point pos, out double tangent);
                result.Add((pos, tangent));
                if (cnt >= path.PathLength)
                {
                    break;
                }
                cnt += fixedDistance;
            }


            return result;
        }



        /// <summary>
        /// Takes samples at parameter values 0, 1/count, 2/count and so on, cast to float for
        /// GetPosAndTangent. These values stay in [0, 1) rather than being the accumulated
        /// distances used by SampleFixed. With count 4 the values are 0, 0.25, 0.5 and 0.75; then i
        /// reaches 1 and the loop condition ends it. A count of zero or less returns an empty list.
        /// </summary>
        public static List<Point> Sample(this IPath path, Point startPoint, int count)
        {
            List<Point> final = new();

            if (count <= 0) return final;

            double delta = 1d / count;

            for (double i = 0; i < 1; i += delta)
            {
                if (i >= 1)
                    i = 1;

                path.GetPosAndTangent(startPoint, (float)i, out Point pos, out double tangent);
                final.Add(pos);
                if (i == 1)
                {
                    break;
                }
            }

            return final;
        }

        /// <summary>
        /// Same parameter stepping as Sample, keeping the tangent with each position.
        /// </summary>
        public static List<(Point pos, double tangent)> SampleExtend(this IPath path, Point startPoint, int count)
        {
            List<(Point pos, double tangent)> final = new();

            if (count <= 0) return final;

            double delta = 1d / count;

            for (double i = 0; i < 1; i += delta)
            {
                if (i >= 1)
                    i = 1;

                path.GetPosAndTangent(startPoint, (float)i, out Point pos, out double tangent);
                final.Add((pos, tangent));
                if (i == 1)
                {
                    break;
                }
            }

            return final;
        }


        /// <summary>
        /// Finds joint corner points for the two offset sides of a conveyor. pathsConv1 and
        /// pathsConv2 are this path's two offset outlines. For each related path whose own
        /// RelationPathInfos point back at this one, that path's offset at half its ConveyorWidth
        /// is built, and one of its end tangent lines is intersected with the tangent line at this
        /// path's start (first segment) or end (last segment). Corners at the start collect in the
        /// first list and corners at the end in the second.
        /// </summary>
        public static void CalcConnection(this IPath path, List<SimplePath> pathsConv1, List<SimplePath> pathsConv2, Action<List<Point>, List<Point>> conv1Got, Action<List<Point>, List<Point>> conv2Got)
        {
            if (path.RelationPathInfos?.Count > 0)
            {

                List<Point> conv1 = new();
                List<Point> conv2 = new();

                foreach (var item in path.RelationPathInfos)
                {
                    // The reciprocal entry on the other path tells which of its ends meets this
                    // path; when it is missing, that relation is skipped.
                    var otherInfo = item.Other.RelationPathInfos.Where(x => x != null && x.Other == path).FirstOrDefault();
                    List<SimplePath> simplePaths = default;

                    // When both paths meet by the same end type (start to start, or end to end),
                    // they run in opposite directions at the joint, so the other path is offset
                    // with invert false in this pass and true in the second pass; mixed end types
                    // use the reverse.
                    if (item.ConnectType == otherInfo?.ConnectType)  //例如起对起
                        simplePaths = item.Other.GetPolygonOffset(false, (item.Other.ConveyorWidth / 2d).ToPixelSize());
                    else
                        simplePaths = item.Other.GetPolygonOffset(true, (item.Other.ConveyorWidth / 2d).ToPixelSize());

                    // At this path's start, the tangent line at the first segment's P1 is used.
                    // The other path contributes its first offset segment's P1 tangent if it joins
                    // by its start, or its last segment's P2 tangent if it joins by its end.
                    if (item.ConnectType == RelationTypeEnum.StartPoint)
                    {
                        SimplePath tangentLine = null;
                        SimplePath spp = pathsConv1.FirstOrDefault();
                        if (otherInfo != null)
                        {
                            if (otherInfo.ConnectType == RelationTypeEnum.StartPoint)
                            {
                                tangentLine = simplePaths.FirstOrDefault();
                                spp.TangentLineP1.IntersectionWith(tangentLine.TangentLineP1, out var point);
                                // IntersectionWith always assigns a Point, so HasValue is true;
                                // nearly parallel tangent lines come back with NaN coordinates,
                                // and those are skipped instead of being added as corners.
                                if (point.HasValue)
                                {
                                    if (!double.IsNaN(point.Value.X))
                                        conv1.Add(point.Value);
                                }
                            }
                            else //other.ConnectType == RelationTypeEnum.EndPoint
                            {
                                tangentLine = simplePaths.LastOrDefault();
                                spp.TangentLineP1.IntersectionWith(tangentLine.TangentLineP2, out var point);
                                if (point.HasValue)
                                {
                                    if (!double.IsNaN(point.Value.X))
                                        conv1.Add(point.Value);
                                }
                            }
                        }
                        else
                            continue;
                    }
                    else if (item.ConnectType == RelationTypeEnum.EndPoint)
                    {
                        // At this path's end, the last segment's P2 tangent is used, and corners
                        // go to conv2.
                        SimplePath tangentLine = null;
                        SimplePath spp = pathsConv1.LastOrDefault();
                        if (otherInfo != null)
                        {
                            if (otherInfo.ConnectType == RelationTypeEnum.StartPoint)
                            {
                                tangentLine = simplePaths.FirstOrDefault();
                                spp.TangentLineP2.IntersectionWith(tangentLine.TangentLineP1, out var point);
                                if (point.HasValue)
                                {
                                    if (!double.IsNaN(point.Value.X))
                                        conv2.Add(point.Value);
                                }
                            }
                            else //other.ConnectType == RelationTypeEnum.EndPoint
                            {
                                tangentLine = simplePaths.LastOrDefault();
                                spp.TangentLineP2.IntersectionWith(tangentLine.TangentLineP2, out var point);
                                if (point.HasValue)
                                {
                                    if (!double.IsNaN(point.Value.X))
                                        conv2.Add(point.Value);
                                }
                            }
                        }
                        else
                            continue;
                    }

                }
                // Corners for the pathsConv1 side are handed over first; both lists are then
                // replaced so the second pass starts empty.
                conv1Got?.Invoke(conv1, conv2);

                conv1 = new();
                conv2 = new();

                // The second pass repeats the same steps for pathsConv2, with the other path's
                // offset side flipped relative to the first pass.
                foreach (var item in path.RelationPathInfos)
                {
                    var otherInfo = item.Other.RelationPathInfos.Where(x => x != null && x.Other == path).FirstOrDefault();
                    List<SimplePath> paths = default;

                    if (item.ConnectType == otherInfo?.ConnectType)  //例如起对起
                        paths = item.Other.GetPolygonOffset(true, (item.Other.ConveyorWidth / 2d).ToPixelSize());
                    else
                        paths = item.Other.GetPolygonOffset(false, (item.Other.ConveyorWidth / 2d).ToPixelSize());

                    if (item.ConnectType == RelationTypeEnum.StartPoint)
                    {
                        SimplePath tangentLine = null;
                        SimplePath spp = pathsConv2.FirstOrDefault();
                        if (otherInfo != null)
                        {
                            if (otherInfo.ConnectType == RelationTypeEnum.StartPoint)
                            {
                                tangentLine = paths.FirstOrDefault();
                                spp.TangentLineP1.IntersectionWith(tangentLine.TangentLineP1, out var point);
                                if (point.HasValue)
                                {
                                    if (!double.IsNaN(point.Value.X))
                                        conv1.Add(point.Value);
                                }
                            }
                            else //other.ConnectType == RelationTypeEnum.EndPoint
                            {
                                tangentLine = paths.LastOrDefault();
                                spp.TangentLineP1.IntersectionWith(tangentLine.TangentLineP2, out var point);
                                if (point.HasValue)
                                {
                                    if (!double.IsNaN(point.Value.X))
                                        conv1.Add(point.Value);
                                }
                            }
                        }
                        else
                            continue;
                    }
                    else if (item.ConnectType == RelationTypeEnum.EndPoint)
                    {
                        SimplePath tangentLine = null;
                        SimplePath spp = pathsConv2.LastOrDefault();
                        if (otherInfo != null)
                        {
                            if (otherInfo.ConnectType == RelationTypeEnum.StartPoint)
                            {
                                tangentLine = paths.FirstOrDefault();
                                spp.TangentLineP2.IntersectionWith(tangentLine.TangentLineP1, out var point);
                                if (point.HasValue)
                                {
                                    if (!double.IsNaN(point.Value.X))
                                        conv2.Add(point.Value);
                                }
                            }
                            else //other.ConnectType == RelationTypeEnum.EndPoint
                            {
                                tangentLine = paths.LastOrDefault();
                                spp.TangentLineP2.IntersectionWith(tangentLine.TangentLineP2, out var point);
                                if (point.HasValue)
                                {
                                    if (!double.IsNaN(point.Value.X))
                                        conv2.Add(point.Value);
                                }
                            }
                        }
                        else
                            continue;
                    }

                }
                // conv2Got receives the corners found for the pathsConv2 side, start corners first
                // and end corners second.
                conv2Got?.Invoke(conv1, conv2);
            }
        }

        /// <summary>
        /// A line or Bézier segment used for offset outlines. It exposes its endpoints, the
        /// direction angle at each end, a tangent line at each end for corner intersection, a bound
        /// and a JSON form.
        /// </summary>
        public interface SimplePath
        {
            Point P1 { get; set; }
            Point P2 { get; set; }

            /// <summary>
            /// The tangent angles are fed to cos and sin to build the tangent lines, so they are in
            /// radians as returned by Radian.
            /// </summary>
            double P1Tangent { get; }
            double P2Tangent { get; }

            (Point, Point) TangentLineP1 { get; }
            (Point, Point) TangentLineP2 { get; }

            Rect CalcBound();

            JObject Serialize();
        }

        /// <summary>
        /// Straight segment whose tangent angles and tangent lines are computed on first read and
        /// then cached.
        /// </summary>
        public class _SLine : SimplePath
        {
            public Point P1 { get; set; }
            public Point P2 { get; set; }
            /// <summary>
            /// A cached tangent line counts as not yet computed while both of its points equal the
            /// default Point.
            /// </summary>
            private (Point, Point) tangentLineP1;
            private (Point, Point) tangentLineP2;

            public (Point, Point) TangentLineP1
            {
                get
                {
                    // Built lazily as the line from P1 to the point 50 units away along P1Tangent,
                    // e.g. P1 (10, 0) with P1Tangent 0 gives ((10, 0), (60, 0)). Once built it is
                    // kept, so later changes to P1 or P2 do not update it.
                    if (tangentLineP1.Item1 == new Point() && tangentLineP1.Item2 == new Point())
                        tangentLineP1 = (P1, new Point(P1.X + 50 * Math.Cos(P1Tangent), P1.Y + 50 * Math.Sin(P1Tangent)));
                    return tangentLineP1;
                }
            }
            public (Point, Point) TangentLineP2
            {
                get
                {
                    if (tangentLineP2.Item1 == new Point() && tangentLineP2.Item2 == new Point())
                        tangentLineP2 = (P2, new Point(P2.X + 50 * Math.Cos(P2Tangent), P2.Y + 50 * Math.Sin(P2Tangent)));
                    return tangentLineP2;
                }
            }

            /// <summary>
            /// p1Tangent and p2Tangent are computed on first read and then kept, with the same
            /// staleness rule as the tangent lines.
            /// </summary>
            private double? p1Tangent = null;
            private double? p2Tangent = null;

            public double P1Tangent
            {
                get
                {
                    // For a line, P1Tangent is P2.Radian(P1) and P2Tangent is P1.Radian(P2); the
                    // points are taken in opposite orders, so the two tangent lines head in
                    // opposite directions along the segment.
                    if (p1Tangent == null)
                        p1Tangent = P2.Radian(P1);
                    return p1Tangent.Value;
                }
            }

            public double P2Tangent
            {
                get
                {
                    if (p2Tangent == null)
                        p2Tangent = P1.Radian(P2);
                    return p2Tangent.Value;
                }
            }


            /// <summary>
            /// The bound is the rectangle enclosing the two endpoints, built with
            /// GeometryHelper.CombinePoints.
            /// </summary>
            public Rect CalcBound()
            {
                return GeometryHelper.CombinePoints(new List<Point> { P1, P2 });
            }

            /// <summary>
            /// Writes each endpoint under the keys P1 and P2 as text from
            /// CoreHelper.convertToString.
            /// </summary>
            public JObject Serialize()
            {

                JObject outputline = new JObject();

                outputline.Add("P1", CoreHelper.convertToString(this.P1));
                outputline.Add("P2", CoreHelper.convertToString(this.P2));
                return outputline;
            }
        }

        /// <summary>
        /// Cubic segment with endpoints P1 and P2 and controls C1 (next to P1) and C2 (next to P2),
        /// the order in which they are passed to the System.Geometry.Bezier constructor.
        /// </summary>
        public class _SBezier : SimplePath
        {
            public Point P1 { get; set; }
            public Point P2 { get; set; }
            public Point C1 { get; set; }
            public Point C2 { get; set; }
            private (Point, Point) tangentLineP1;
            private (Point, Point) tangentLineP2;
            public (Point, Point) TangentLineP1
            {
                get
                {
                    // Same lazy 50-unit tangent line as _SLine, based on the control-point angles
                    // below.
                    if (tangentLineP1.Item1 == new Point() && tangentLineP1.Item2 == new Point())
                        tangentLineP1 = (P1, new Point(P1.X + 50 * Math.Cos(P1Tangent), P1.Y + 50 * Math.Sin(P1Tangent)));
                    return tangentLineP1;
                }
            }
            public (Point, Point) TangentLineP2
            {
                get
                {
                    if (tangentLineP2.Item1 == new Point() && tangentLineP2.Item2 == new Point())
                        tangentLineP2 = (P2, new Point(P2.X + 50 * Math.Cos(P2Tangent), P2.Y + 50 * Math.Sin(P2Tangent)));
                    return tangentLineP2;
                }
            }

            private double? p1Tangent = null;
            private double? p2Tangent = null;

            public double P1Tangent
            {
                get
                {
                    // End angles come from each control point toward its endpoint: C1.Radian(P1)
                    // at the start and C2.Radian(P2) at the end.
                    if (p1Tangent == null)
                        p1Tangent = C1.Radian(P1);
                    return p1Tangent.Value;
                }
            }

            public double P2Tangent
            {
                get
                {
                    if (p2Tangent == null)
                        p2Tangent = C2.Radian(P2);
                    return p2Tangent.Value;
                }
            }

            /// <summary>
            /// The bound is taken from the min and max corners of the System.Geometry Bézier's
            /// BoundingBox.
            /// </summary>
            public Rect CalcBound()
            {
                System.Geometry.Bezier gm = new(CoreHelper.ToVector(P1), CoreHelper.ToVector(C1), CoreHelper.ToVector(C2), CoreHelper.ToVector(P2));
                return new Rect(gm.BoundingBox.Min.ToPoint(), gm.BoundingBox.Max.ToPoint());
            }

            /// <summary>
            /// Writes the four points under the keys P1, P2, C1 and C2.
            /// </summary>
            public JObject Serialize()
            {

                JObject outputline = new JObject();

                outputline.Add("P1", CoreHelper.convertToString(this.P1));
                outputline.Add("P2", CoreHelper.convertToString(this.P2));
                outputline.Add("C1", CoreHelper.convertToString(this.C1));
                outputline.Add("C2", CoreHelper.convertToString(this.C2));


                return outputline;
            }
        }

        /// <summary>
        /// Single-path convenience that wraps the path in a one-item list.
        /// </summary>
        public static List<SimplePath> GetPolygonOffset(this IPath path, bool invert, double _dist)
        {
            return new List<IPath> { path }.GetPolygonOffset(invert, _dist);
        }
        /// <summary>
        /// Only LineView and BezierView paths are converted; other kinds, such as arcs and
        /// polygons, are skipped and add nothing to the outline.
        /// </summary>
        public static List<SimplePath> GetPolygonOffset(this List<IPath> paths, bool invert, double _dist)
        {
            List<SimplePath> spaths = new();
            foreach (var item in paths)
            {
                if (item is LineView line)
                {
                    spaths.Add(new _SLine() { P1 = line.P1, P2 = line.P2 });
                }
                else if (item is BezierView bezier)
                {
                    spaths.Add(new _SBezier() { P1 = bezier.P1, P2 = bezier.P2, C1 = bezier.C1, C2 = bezier.C2 });

                }
            }
            return spaths.GetPolygonOffset(invert, _dist);
        }

        /// <summary>
        /// A null or empty list returns an empty list. Each segment is offset through GetPathConv
        /// with its neighbours passed in, and the results are appended in input order, so a Bézier
        /// can add several segments in place of one.
        /// </summary>
        public static List<SimplePath> GetPolygonOffset(this List<SimplePath> paths, bool invert, double _dist)
        {
            if (paths == null || paths.Count == 0)
                return new List<SimplePath>();

            List<SimplePath> simplePaths = new List<SimplePath>();

            if (paths.Count == 1)
            {
                var tmp = GetPathConv(null, paths[0], null, invert, _dist);
                simplePaths.AddRange(tmp);
            }
            else
            {
                for (int i = 0; i < paths.Count; i++)
                {
                    // The first segment has no previous one and the last has no next one, so null
                    // is passed at those ends.
                    var prevPath = i >= 1 ? paths[i - 1] : null;
                    var path = paths[i];
                    var nextPath = i + 1 < paths.Count ? paths[i + 1] : null;

                    var tmp = GetPathConv(prevPath, path, nextPath, invert, _dist);

                    simplePaths.AddRange(tmp);
                }
            }
            return simplePaths;
        }



        public static List<SimplePath> GetPathConv(this SimplePath prevPath, SimplePath spath, SimplePath nextPath, bool invert, double dist)
        {
            List<SimplePath> ret = new List<SimplePath>();

            if (spath is _SLine line)
            {
                double direction = 0, direction1 = 0;
                // Both ends of a line move along the segment direction turned by +π/2 with invert
                // and by -π/2 without, giving a parallel copy at distance dist. If the direction
                // angle is 0 and dist is 5, invert false moves (0,0)-(10,0) to (0,-5)-(10,-5).
                direction = line.P1.Radian(line.P2);
                direction1 = line.P1.Radian(line.P2);
                if (invert)
                {
                    direction += Math.PI / 2;
                    direction1 += Math.PI / 2;
                }
                else
                {
                    direction -= Math.PI / 2;
                    direction1 -= Math.PI / 2;
                }
                var p1 = MovePoint(line.P1, direction, dist);
                var p2 = MovePoint(line.P2, direction1, dist);
                ret.Add(new _SLine() { P1 = p1, P2 = p2 });
            }
            else if (spath is _SBezier bezier)
            {
                //分析拆分
                int cnt = 0;
                List<System.Geometry.Bezier> beziers = new List<System.Geometry.Bezier>();
                // OffsetBezier fills beziers with offset pieces, splitting the curve where one
                // piece fits badly; cnt counts splits across the whole recursion.
                OffsetBezier(beziers, new System.Geometry.Bezier(CoreHelper.ToVector(bezier.P1), CoreHelper.ToVector(bezier.C1), CoreHelper.ToVector(bezier.C2), CoreHelper.ToVector(bezier.P2)), invert, dist, ref cnt);

                List<SimplePath> bezierss = new List<SimplePath>();
                foreach (var item in beziers)
                {
                    // Each offset piece's four control points are copied into an _SBezier in P1,
                    // C1, C2, P2 order.
                    bezierss.Add(new _SBezier() { P1 = item.Points[0].ToPoint(), C1 = item.Points[1].ToPoint(), C2 = item.Points[2].ToPoint(), P2 = item.Points[3].ToPoint() });
                }


                //find nearest prev
                var prev = bezierss.OrderBy(x => Math.Abs(x.P1.Dist(bezier.P1) - dist)).FirstOrDefault();
                // The pieces arrive in recursion order, so they are chained again here. The chain
                // starts with the piece whose start lies closest to dist away from the original
                // P1, where the offset start is expected.
                ret.Add(prev);
                Point nextPoint = prev.P2;

                while (true)
                {
                    // Each step takes the unused piece whose start is nearest the current end
                    // point and moves its P1 onto that end point, closing small gaps between
                    // pieces. The loop ends once every piece is used. Because no tangent of the
                    // new pieces has been read yet, their cached tangents later use the moved P1.
                    SimplePath next = bezierss.Where(x => !ret.Contains(x)).OrderBy(x => x.P1.Dist(nextPoint)).FirstOrDefault();

                    if (next != null)
                    {
                        ret.Add(next);
                        next.P1 = nextPoint;
                        nextPoint = next.P2;
                    }
                    else
                        break;
                }
            }

            return ret;
        }



        /// <summary>
        /// Approximates the offset of a cubic Bézier at distance dist by offsetting its control
        /// polygon, and recurses on the halves when the result strays too far from the true offset.
        /// </summary>
        public static void OffsetBezier(List<System.Geometry.Bezier> beziers, System.Geometry.Bezier bezier, bool invert, double dist, ref int cnt)
        {


            double direction = 0, direction1 = 0;
            // Points[0] to Points[3] are the four control points in order and are held here as P1,
            // P2, C1 and C2. So P1–P2 is the first leg of the control polygon, P2–C1 the middle
            // leg and C1–C2 the last, with C2 the curve's end point.
            var P1 = bezier.Points[0].ToPoint();
            var P2 = bezier.Points[1].ToPoint();
            var C1 = bezier.Points[2].ToPoint();
            var C2 = bezier.Points[3].ToPoint();
            direction = P1.Radian(P2);
            direction1 = C1.Radian(C2);
            // The normal turn is +π/2 with invert and -π/2 without, the same convention as the
            // line case in GetPathConv.
            double vectNor = invert ? Math.PI / 2 : -Math.PI / 2;

            double _ctrl1NormalCrossPoint1Direction = P1.Radian(P2) + vectNor;
            double _ctrl2NormalCrossPoint1Direction = P2.Radian(C1) + vectNor;

            double _ctrl1NormalCrossPoint2Direction = C1.Radian(C2) + vectNor;
            double _ctrl2NormalCrossPoint2Direction = P2.Radian(C1) + vectNor;

            //左侧
            (Point left, Point right) _crtlPoint1 = new(MovePoint(P1, _ctrl1NormalCrossPoint1Direction, dist), MovePoint(P2, _ctrl1NormalCrossPoint1Direction, dist));
            (Point left, Point right) _crtlPoint2 = new(MovePoint(P2, _ctrl2NormalCrossPoint1Direction, dist), MovePoint(C1, _ctrl2NormalCrossPoint2Direction, dist));
            (Point left, Point right) _crtlPoint3 = new(MovePoint(C1, _ctrl1NormalCrossPoint2Direction, dist), MovePoint(C2, _ctrl1NormalCrossPoint2Direction, dist));
            // Each control-polygon leg is shifted by dist along its normal. The shifted first and
            // middle legs are intersected, then the middle and last legs, and the two intersection
            // points become the inner control points of the offset curve.
            FindIntersection(_crtlPoint1.left, _crtlPoint1.right
                                       , _crtlPoint2.left, _crtlPoint2.right
                                       , out bool lines_intersect_left_1, out bool segments_intersect_rleft_1,
                                       out Point intersection_left_1, out Point close_p1_left_1, out Point close_p2_left_1);
            FindIntersection(_crtlPoint2.left, _crtlPoint2.right
                                        , _crtlPoint3.left, _crtlPoint3.right
                                        , out bool lines_intersect_left_2, out bool segments_intersect_rleft_2,
                                        out Point intersection_left_2, out Point close_p1_left_2, out Point close_p2_left_2);

            //右侧
            if (invert)
            {
                // direction and direction1 (the first and last leg angles) are turned the same
                // way, so the new end points key1 and key2 are moved straight off the curve's
                // start and end.
                direction += Math.PI / 2;
                direction1 += Math.PI / 2;
            }
            else
            {
                direction -= Math.PI / 2;
                direction1 -= Math.PI / 2;
            }
            //直接求出端点
            Point key1 = MovePoint(P1, direction, dist);
            Point key2 = MovePoint(C2, direction1, dist);


            //计算 
            System.Geometry.Bezier final1 = new System.Geometry.Bezier(CoreHelper.ToVector(key1), CoreHelper.ToVector(intersection_left_1), CoreHelper.ToVector(intersection_left_2), CoreHelper.ToVector(key2));

            // half stays 0 while the offset fits; otherwise it takes the first parameter at which
            // the fit fails.
            var half = 0f;

            //检查镜像端距离
            for (float i = 0.25f; i <= 0.75f; i += 0.25f)
            {
                // At t = 0.25, 0.5 and 0.75, the distance between the original and the offset
                // curve at the same t is divided by dist, and a ratio off by more than 10%
                // triggers a split. With dist 10, a gap of 11.5 gives 1.15, so the curve is split
                // at that t.
                Point realPoint = bezier.Position(i).ToPoint();
                Point offsetPoint = final1.Position(i).ToPoint();

                var realDist = realPoint.Dist(offsetPoint);
                var realDistCoeff = realDist / dist;

                if (Math.Abs(realDistCoeff - 1) > 0.1)
                {
                    //too nearly
                    half = i;
                    break;
                }
            }



            // A non-zero half means a check failed, and the original curve is broken at that
            // parameter.
            if (half != 0f)
            {
                //continue split
                System.Geometry.Pair<System.Geometry.Bezier> tmp = bezier.Break(half);
                // cnt is shared by reference across every recursive call for this curve, so at
                // most 32 splits happen in total; once the count passes 32, the current unsplit
                // offset is accepted as it is.
                cnt++;
                if (cnt <= 32)
                {
                    // A half whose Length is below 1 is not offset and adds no piece to beziers.
                    if (tmp.Left.Length >= 1)
                        OffsetBezier(beziers, tmp.Left, invert, dist, ref cnt);

                    if (tmp.Right.Length >= 1)
                        OffsetBezier(beziers, tmp.Right, invert, dist, ref cnt);
                }
                else
                {
                    beziers.Add(final1);
                }
            }
            else
            {
                // The offset passed all three checks and is kept as one piece.
                beziers.Add(final1);
            }
        }

        /// <summary>
        /// Intersects the two infinite lines through each pair of points; segment bounds are
        /// ignored. inter is always assigned, with NaN coordinates when the lines are near
        /// parallel.
        /// </summary>
        public static void IntersectionWith(this (Point, Point) line1, (Point, Point) line2, out Point? inter)
        {
            inter = null;
            FindIntersection(line1.Item1, line1.Item2, line2.Item1, line2.Item2, out bool lines_intersect_left_1, out bool segments_intersect_rleft_1,
                                        out Point intersection_left_1, out Point close_p1_left_1, out Point close_p2_left_1);
            inter = intersection_left_1;
        }

        /// <summary>
        /// Moves src by radius along the angle radian: src (10, 0), radian π/2 and radius 5 give
        /// about (10, 5).
        /// </summary>
        public static Point MovePoint(Point src, double radian, double radius)
        {
            return new Point(src.X + radius * Math.Cos(radian), src.Y + radius * Math.Sin(radian));
        }

        /// <summary>
        /// Z component of the 2D cross product: (1,0)×(0,1) = 1, and swapping the arguments gives
        /// -1.
        /// </summary>
        public static double Cross(this System.Windows.Vector v1, System.Windows.Vector v2)
        {
            return v1.X * v2.Y - v1.Y * v2.X;
        }

        /// <summary>
        /// Find the points where the two lines intersect.</summary>
        /// <param name="p1">线1的起始点</param>
        /// <param name="p2">线1的结束点</param>
        /// <param name="p3">线2的起始点</param>
        /// <param name="p4">线2的结束点</param>
        /// <param name="lines_intersect">两条线是否相交</param>
        /// <param name="segments_intersect">判断碰撞段：线段相交测试， 点t在线段上测试</param>
        /// <param name="intersection">线段测试点</param>
        /// <param name="close_p1">用于获取最接近线段碰撞交点的点t1</param>
        /// <param name="close_p2">用于获取最接近线段碰撞交点的点t2</param>
        private static void FindIntersection(Point p1, Point p2, Point p3, Point p4, out bool lines_intersect, out bool segments_intersect, out Point intersection, out Point close_p1, out Point close_p2)
        {
            // Get the segments' parameters.
            double dx12 = p2.X - p1.X;
            // dx12/dy12 and dx34/dy34 are the direction vectors of the two lines, so their points
            // are p1 + t1·(dx12, dy12) and p3 + t2·(dx34, dy34).
            double dy12 = p2.Y - p1.Y;
            double dx34 = p4.X - p3.X;
            double dy34 = p4.Y - p3.Y;

            // Solve for t1 and t2
            double denominator = (dy12 * dx34 - dx12 * dy34);



            // denominator is the cross product of the two direction vectors, and the 0.05
            // threshold is applied to that product, so it scales with the line lengths: for two
            // 50-unit tangent lines, angles below roughly 0.001 degrees count as parallel, and
            // every output becomes NaN.
            double t1 = ((p1.X - p3.X) * dy34 + (p3.Y - p1.Y) * dx34) / denominator;

            if (double.IsInfinity(t1) || Math.Abs(denominator) < 0.05)
            {
                // The lines are parallel (or close enough to it).
                lines_intersect = false;
                segments_intersect = false;
                intersection = new Point(double.NaN, double.NaN);
                close_p1 = new Point(double.NaN, double.NaN);
                close_p2 = new Point(double.NaN, double.NaN);
                return;
            }
            lines_intersect = true;

            // Example: p1 (0,0), p2 (2,0), p3 (1,-1), p4 (1,1) give denominator -4, t1 = -2 / -4 =
            // 0.5 and t2 = 2 / 4 = 0.5, so the intersection is (1, 0) and the segments intersect.
            double t2 = ((p3.X - p1.X) * dy12 + (p1.Y - p3.Y) * dx12) / -denominator;

            // Find the point of intersection.
            intersection = new Point(p1.X + dx12 * t1, p1.Y + dy12 * t1);

            // The segments intersect if t1 and t2 are between 0 and 1.
            segments_intersect = ((t1 >= 0) && (t1 <= 1) && (t2 >= 0) && (t2 <= 1));

            // Find the closest points on the segments.
            if (t1 < 0)
            {
                // close_p1 and close_p2 use the parameters clamped to [0, 1]: the intersection
                // point itself when it lies on a segment, otherwise that segment's endpoint on the
                // side where the parameter ran out of range.
                t1 = 0;
            }
            else if (t1 > 1)
            {
                t1 = 1;
            }

            if (t2 < 0)
            {
                t2 = 0;
            }
            else if (t2 > 1)
            {
                t2 = 1;
            }
            close_p1 = new Point(p1.X + dx12 * t1, p1.Y + dy12 * t1);
            close_p2 = new Point(p3.X + dx34 * t2, p3.Y + dy34 * t2);
        }
    }
}
