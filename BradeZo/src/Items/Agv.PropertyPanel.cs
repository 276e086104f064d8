/*
 * Builds the Agv property-panel definition by first registering the base Item entries and then
 * adding one PropertyDetail per Agv setting to the shared PropertyDetailCollection, with title
 * entries between groups. Each entry gets a control type, and some also get combo-list builders,
 * converters for both directions, button actions, or relations to other fields. The single local
 * pd is reassigned after every PropertyAdd call, so each SetControlType, converter or RelationAdd
 * call applies to the entry most recently added. Several converters on lock-area settings also act
 * on shared state: they prune this AGV's entries from RouteHelper.AreaLockCollections and call
 * SafeCalcLockAreas before passing the value through. The method returns collection.Map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Linq.Expressions;
using System.Text.Json.Nodes;
using System.Text.Json;

using BradeZo.Dispatch.PPT;

using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Commu;
using BradeZo.Model.Navigation;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using BradeZo.Model.TaskInfo;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    public partial class Agv : Item, IResourceUser, IAgv, ITaskOwner, ICommuOwner, IGPropertyShowInMapOwner, ICargoAreaOwner
    {
        #region 属性面板集合(PropertyDetailCollection collection)
        /// <summary>
        /// 属性面板集合(PropertyDetailCollection collection)
        /// </summary>
        public static new Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            // The base Item entries are registered before any of the Agv ones below.
            Item.addPropertyDetail(collection);

            // Name is the first Agv entry. The variable pd is reused from here on, so the
            // configuration call after each PropertyAdd targets only the entry that call returned.
            PropertyDetail pd = PPTHelper.PropertyAdd<Agv, string>(collection, (item) => item.Name, CoreHelper.Map("名称"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            // This header is registered for AllMode. Every later section header uses EditMode.
            pd = PPTHelper.PropertyAdd(collection, "特征", Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.AllMode);
            // This header's label is passed as a literal string. Every other label in this method
            // goes through CoreHelper.Map.
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            // AgvType holds an object, but the combo box works with strings. The converter pair
            // below translates between a displayed name and the AgvType instance in
            // Global.Instance.AgvTypes.
            pd = PPTHelper.PropertyAdd<Agv, AgvType>(collection, x => x.AgvType, CoreHelper.Map("分类"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            // Each time this action is invoked, the list is rebuilt from Global.Instance.AgvTypes,
            // so it reflects the types present at that moment.
            pd.ComboListBindingAction = (agv, pd) =>
            {
                if (pd == null)
                    return;

                List<string> sts = Global.Instance.AgvTypes.Select(x => x.Name).ToList();
                // The leading blank entry is how the type gets cleared. Unless some AgvType has an
                // empty name, the converter finds no match for it and returns null.
                sts.Insert(0, "");
                pd.ComboList = sts;
            };
            // Panel value to property value. For example, choosing a name that matches an AgvType
            // returns that instance, while choosing the blank entry usually returns null, as
            // described above.
            pd.ValueConverter += (agv, val) =>
            {
                // Lookup is by name. With duplicate names the first match wins, and an unknown
                // name yields null.
                return Global.Instance.AgvTypes.Where(x => x.Name == val as string).FirstOrDefault();
            };
            // Property value to panel value. The AgvType is turned back into its name so that it
            // can be matched against ComboList.
            pd.ValueInvertConverter += (agv, val) =>
            {
                // A null type maps back to the blank entry inserted at index 0 of the combo list.
                if (val == null)
                    return "";
                return (val as AgvType).Name;
            };

            // Boolean settings in this method use CheckBox, and numeric ones (double or int) use
            // TextBox. These entries need no converters, because the value is bound directly
            // through the property expression.
            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.OnLine, CoreHelper.Map("上线"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.SupportRotate, CoreHelper.Map("支持旋转"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.SupportOffset, CoreHelper.Map("支持横移"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.OneDirectionDev, CoreHelper.Map("单向行驶"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            pd = PPTHelper.PropertyAdd<Agv, double>(collection, x => x.MaxTurnAngle, CoreHelper.Map("允许的最大并入角度"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            // Width and Height are registered under the label keys MAgv宽度米 and MAgv长度米, so Height
            // is shown under the second key.
            pd = PPTHelper.PropertyAdd<Agv, double>(collection, x => x.Width, CoreHelper.Map("MAgv宽度米"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            pd = PPTHelper.PropertyAdd<Agv, double>(collection, x => x.Height, CoreHelper.Map("MAgv长度米"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            pd = PPTHelper.PropertyAdd<Agv, double>(collection, x => x.CargoPalletAngle, CoreHelper.Map("托盘角度"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            // EnablePalletRotateWithDetect sits next to CargoPalletAngle but is registered
            // independently, with no RelationAdd linking the two.
            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.EnablePalletRotateWithDetect, CoreHelper.Map("开启托盘随动检测功能"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.EnableShuttleCarMode, CoreHelper.Map("穿梭车模式"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            // ImgPath is edited through a Button rather than a text box. The button opens a
            // picture selector, and the chosen path is written through IAgv.ImgPath.
            pd = PPTHelper.PropertyAdd<Agv, string>(collection, (item) => item.ImgPath, CoreHelper.Map("图标"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            pd.ButtonFunc = (obj, pd) =>
            {
                Agv agv = obj as Agv;

                // A new selector is built on each button press, so its image list reflects the
                // directory contents at that moment.
                Viewer.Asset.PictureSelecttor ps = new Viewer.Asset.PictureSelecttor();

                // Scans every subdirectory and takes files of any extension. Directory.GetFiles
                // throws if the AgvImages folder does not exist under the application directory.
                foreach (var path in Directory.GetFiles(Associate.GetApplicationDirectory() + @"\Resources\SysImgs\AgvImages", "*.*", SearchOption.AllDirectories))
                {
                    // Each path found is added as returned, with no filtering by extension.
                    ps.ImagePaths.Add(path);
                }
                // The picker's result is applied to every AgvView in the current canvas selection,
                // not only to the item whose button was pressed. An empty result list leaves all
                // icons unchanged.
                ps.Exit = list =>
                {
                    // The selected paths arrive as a list, and only a non-empty list leads to any
                    // change.
                    if (list.Count > 0)
                    {
                        // The targets are taken from Global.Canvas.ItemSelecttion at the moment
                        // the picker reports back, not from the obj passed to ButtonFunc.
                        List<AgvView> agvViews = Global.Canvas.ItemSelecttion.Selections.OfType<AgvView>().ToList();
                        foreach (var agvView in agvViews)
                        {
                            var selectedAgv = agvView.Model as IAgv;
                            // Only the first picked path is used, even when several images are
                            // returned.
                            selectedAgv.ImgPath = list[0];
                        }
                    }
                };
                // The image list and the Exit callback are both set up before the selector is
                // shown.
                ps.ShowDialog();
            };
            // SupportStationTypes holds StationType objects but is edited as a set of names in a
            // MultiComboBox. The two converters below map between the name list and the SafeList.
            pd = PPTHelper.PropertyAdd<Agv, BradeZo.Model.Global.SafeList<BradeZo.Model.Interface.StationType>>(collection, x => x.SupportStationTypes, CoreHelper.Map("运行站点分类"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.MultiComboBox);
            pd.ComboBoxValueType = Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            // Each time this action is invoked, the choices are rebuilt from the names in
            // Global.Instance.StationTypes.
            pd.ComboListBindingAction = (agv, pd) =>
            {
                if (pd == null)
                    return;

                // Unlike the type selector, no blank entry is added. Clearing every box gives an
                // empty list rather than null.
                var sts = Global.Instance.StationTypes.Select(x => x.Name).ToList();
                pd.ComboList = sts;
            };
            // Worked example: with station types A and B, the names ["A", "X", "A"] produce a
            // SafeList of [A, A], because X is dropped and A is added twice.
            pd.ValueConverter += (agv, val) =>
            {
                // A null selection becomes an empty SafeList, so this converter never returns
                // null.
                if (val == null)
                    return new BradeZo.Model.Global.SafeList<BradeZo.Model.Interface.StationType>();

                // A fresh SafeList is built on every conversion, and its order follows the order
                // of the incoming names.
                BradeZo.Model.Global.SafeList<BradeZo.Model.Interface.StationType> list = new BradeZo.Model.Global.SafeList<BradeZo.Model.Interface.StationType>();
                // Only a List<string> is read, and any other value type produces an empty list. A
                // name with no matching StationType is dropped without notice. A name that appears
                // twice adds its StationType twice.
                List<string> names = val as List<string>;
                if (names != null)
                {
                    foreach (var name in names)
                    {
                        var item = Global.Instance.StationTypes.Where(x => x.Name == name).FirstOrDefault();
                        if (item != null)
                            list.Add(item);
                    }
                }
                return list;
            };
            pd.ValueInvertConverter += (agv, val) =>
            {
                // Null is handed back as null, not as an empty name list.
                if (val == null)
                    return null;
                else
                {
                    // The names are collected in the same order as the SafeList entries.
                    List<string> buf = new List<string>();
                    // Expects a SafeList<StationType>. With any other type the cast gives null and
                    // the foreach throws.
                    var list = val as BradeZo.Model.Global.SafeList<BradeZo.Model.Interface.StationType>;
                    foreach (var item in list)
                    {
                        buf.Add(item.Name);
                    }

                    return buf;
                }
            };
            // Entries that need only a control type are configured in one chained call on the
            // returned PropertyDetail, without touching pd.
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.FittingThreshold, CoreHelper.Map("M拟合容差米")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.ForceFinishedTaskWhenLast, CoreHelper.Map("路径末端强制结束")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            // HandLock is a plain checkbox, and changing it here runs no extra logic.
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.HandLock, CoreHelper.Map("手工锁")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            // The path-planning title is registered for EditMode, and the navigation settings
            // registered after it follow.
            pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("路径规划"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            // MaxSegmentLength is a double and MaxSegmentRouteCount is an int. Both are shown as
            // text boxes.
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.MaxSegmentLength, CoreHelper.Map("主动分段_按照最大距离")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, int>(collection, x => x.MaxSegmentRouteCount, CoreHelper.Map("主动分段_按照最大路径数量")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.DontReNavigate, CoreHelper.Map("强制不进行重导航")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.UseViViRoute, CoreHelper.Map("使用vivi算法")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            PPTHelper.PropertyAdd<Agv, int>(collection, x => x.NavigateMaxDepth, CoreHelper.Map("导航最大深度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.AdditionQuickNavigate, CoreHelper.Map("使用简单算法加速")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.FirstNavigationUseShortest, CoreHelper.Map("首次导航采用最短路径")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            // TryFrontRun and ParkingWithoutAreaLock are ordinary checkboxes, with no converters
            // or relations.
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.TryFrontRun, CoreHelper.Map("尽量以车头行驶")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.ParkingWithoutAreaLock, CoreHelper.Map("找寻停车点时不考虑干涉")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            // Traffic-control title. The entries that follow include the two lock-area switches,
            // whose converters modify shared lock state.
            pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("交通管制"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.CanBePush, CoreHelper.Map("可以被推挤")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // AreaLockCalcDist is a plain double text box. Changing it does not trigger
            // SafeCalcLockAreas here, unlike the ratio fields below.
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.AreaLockCalcDist, CoreHelper.Map("麻将推算间隔")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.ForbiddenKillRoutes, CoreHelper.Map("禁止算法自动取消路径")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            #region 附加干涉区
            // This switch is the only one in this group whose converter clears extended-bound
            // collections. The two ratio fields only trigger a recalculation.
            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.EnableMoveAdditionAreaLock, CoreHelper.Map("启用移动状态附加干涉区"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // Both ratio fields are registered further down and are related to this checkbox with
            // true.
            pd.RelationAdd<Agv, double>(true, x => x.MoveAdditionAreaLockLengthRatio);
            pd.RelationAdd<Agv, double>(true, x => x.MoveAdditionAreaLockWidthRatio);
            // This converter runs for its side effects and passes the value through unchanged.
            // When the option is switched off, the extended-bound lock collections that already
            // exist for this AGV are removed first. The lock areas are then recalculated for
            // either value, so no extended bound is left over after disabling.
            pd.ValueConverter += (_agv, val) =>
            {
                // The cast to IAgv gives the reference that is compared against x.Agv in the
                // filter, and it is also the object recalculated below.
                IAgv agv = _agv as IAgv;

                // A value that is not bool skips the removal and goes straight to the
                // recalculation.
                if (val is bool)
                {
                    var bval_ = (bool)val;

                    if (!bval_)
                    {
                        // ToList takes a snapshot before RemoveRange, so AreaLockCollections is
                        // not changed while the Where is still enumerating it. Null entries are
                        // skipped by the filter.
                        var colls = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == agv && x.IsAgvExtendBound).ToList();
                        // Only the collections flagged IsAgvExtendBound and owned by this AGV are
                        // removed. Any other AGV's collections are left in place.
                        RouteHelper.AreaLockCollections.RemoveRange(colls);
                    }
                }

                // The recalculation runs whether the switch was turned on or off, after any
                // removal has finished.
                agv.SafeCalcLockAreas();
                return val;
            };

            pd = PPTHelper.PropertyAdd<Agv, double>(collection, x => x.MoveAdditionAreaLockLengthRatio, CoreHelper.Map("移动状态附加干涉区_长度放大"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // Changing the length ratio recalculates the lock areas at once. The value itself is
            // returned as entered.
            pd.ValueConverter += (agv, val) =>
            {
                (agv as IAgv).SafeCalcLockAreas();
                return val;
            };

            pd = PPTHelper.PropertyAdd<Agv, double>(collection, x => x.MoveAdditionAreaLockWidthRatio, CoreHelper.Map("移动状态附加干涉区_宽度放大"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // Same as the length ratio: the width ratio also triggers a recalculation and is
            // returned unchanged.
            pd.ValueConverter += (agv, val) =>
            {
                (agv as IAgv).SafeCalcLockAreas();
                return val;
            };
            #endregion
            #region 巷道干涉占用
            // The pocket-protect switch has no RelationAdd entries, unlike the extended-bound
            // switch.
            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.EnablePocketEnterRotateProtect, CoreHelper.Map("启用巷道旋转干涉占用算法"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // Same pattern as the extended-bound switch: turning it off removes this AGV's
            // pocket-protect bounds before recalculating. Turning it on only recalculates.
            pd.ValueConverter += (agv, val) =>
            {

                if (val is bool)
                {
                    var bval_ = (bool)val;

                    if (!bval_)
                    {
                        // x.Agv == (agv as IAgv) is a reference comparison between interface
                        // values, so only collections that belong to this exact AGV object match.
                        var colls = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == (agv as IAgv) && x.IsAgvPocketProtectBound).ToList();
                        RouteHelper.AreaLockCollections.RemoveRange(colls);
                    }
                }

                (agv as IAgv).SafeCalcLockAreas();
                return val;
            };
            #endregion
            // AdvanceCalcRouteCount (int) and AdvanceCalcRouteDistance (double) are registered
            // side by side as text boxes, with no relation between them.
            PPTHelper.PropertyAdd<Agv, int>(collection, x => x.AdvanceCalcRouteCount, CoreHelper.Map("提前一定路径数量计算导航路径")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.AdvanceCalcRouteDistance, CoreHelper.Map("提前一定距离计算导航路径")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.DetectCheckAreaLockDistance, CoreHelper.Map("动态干涉检测距离")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // StepNavigation is a plain checkbox and is not related to the advance-calculation
            // fields above.
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.StepNavigation, CoreHelper.Map("智能分段导航")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            // Re-navigation title. It is followed by a timeout, a switch and the fields that
            // switch is related to.
            pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("重导航"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            // CancelRouteOverTime is registered before the switch and is not one of its related
            // fields.
            PPTHelper.PropertyAdd<Agv, int>(collection, x => x.CancelRouteOverTime, CoreHelper.Map("取消路径重新规划阻塞超时时间")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // Relates this switch to the four re-navigation fields registered below it.
            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.EnableRenavigateCondition, CoreHelper.Map("启用重导航条件"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // The relations are added before the four target fields are registered. RelationAdd
            // receives only the property expression and the value true.
            pd.RelationAdd<Agv, double>(true, x => x.RenavigateTimeout);
            pd.RelationAdd<Agv, double>(true, x => x.RenavigateOtherAgvMinBlockDis);
            pd.RelationAdd<Agv, double>(true, x => x.RenavigateOtherAgvMinBlockTime);
            pd.RelationAdd<Agv, double>(true, x => x.RenavigateCostTimeAcceptMinScale);

            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.RenavigateTimeout, CoreHelper.Map("阻塞情况下重导航时间间隔")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // BlockAutoBypass and AutoBypassAvoidPocket are registered between the related fields
            // but are not part of the relation set.
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.BlockAutoBypass, CoreHelper.Map("阻塞自动绕路算法")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.AutoBypassAvoidPocket, CoreHelper.Map("绕路避免绕进巷道")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.RenavigateOtherAgvMinBlockDis, CoreHelper.Map("其他Agv导致阻塞最小重导航距离")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.RenavigateOtherAgvMinBlockTime, CoreHelper.Map("其他阻塞的Agv导致阻塞最小重导航时间")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.RenavigateCostTimeAcceptMinScale, CoreHelper.Map("可接受的重导航新路线时间与原路线时间最小比例")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // RenavigationIncreaseRatio is a bool shown as a checkbox, and it is outside the
            // switch's relation set.
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.RenavigationIncreaseRatio, CoreHelper.Map("重新导航尽量避免原先路线")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);


            // The cost-configuration group holds nine double weights, each edited as a plain text
            // box with no converter.
            pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("路径规划代价配置"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.RotateRatio, CoreHelper.Map("旋转时代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.OffsetRatio, CoreHelper.Map("漂移代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.WorkAngleChangedRatio, CoreHelper.Map("工作角换向代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.CollisionRunAgvRatio, CoreHelper.Map("碰撞到运动AGV的交管代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.CollisionBlockAgvRatio, CoreHelper.Map("碰撞到阻塞AGV的交管代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.SameDirectionRouteRatio, CoreHelper.Map("相同方向路径的交管代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.DiffDirectionRouteRatio, CoreHelper.Map("相反方向路径的交管代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.OnlyWithRotateRatio, CoreHelper.Map("禁止旋转线交管代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.CollisionRatio, CoreHelper.Map("结构干涉或资源点暂用代价")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            // Soft-radar title. It is followed by one switch and the eight per-direction fields
            // related to it.
            pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("软雷达"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.ExtensionPBSAreaLockOnMoving, CoreHelper.Map("运动状态PBS安全雷达干涉区拓展"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // The eight width and length fields for the front, back, left and right radar zones
            // are related to this switch with true.
            pd.RelationAdd<Agv, double>(true, x => x.ExtensionPBSWidth_Front);
            pd.RelationAdd<Agv, double>(true, x => x.ExtensionPBSLength_Front);
            pd.RelationAdd<Agv, double>(true, x => x.ExtensionPBSWidth_Back);
            pd.RelationAdd<Agv, double>(true, x => x.ExtensionPBSLength_Back);

            pd.RelationAdd<Agv, double>(true, x => x.ExtensionPBSWidth_Left);
            pd.RelationAdd<Agv, double>(true, x => x.ExtensionPBSLength_Left);
            pd.RelationAdd<Agv, double>(true, x => x.ExtensionPBSWidth_Right);
            pd.RelationAdd<Agv, double>(true, x => x.ExtensionPBSLength_Right);
            // The eight radar fields are registered after the relations that refer to them, in
            // width-then-length pairs for front, back, left and right.
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.ExtensionPBSWidth_Front, CoreHelper.Map("正方向雷达干涉宽度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.ExtensionPBSLength_Front, CoreHelper.Map("正方向雷达干涉长度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.ExtensionPBSWidth_Back, CoreHelper.Map("反方向雷达干涉宽度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.ExtensionPBSLength_Back, CoreHelper.Map("反方向雷达干涉长度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.ExtensionPBSWidth_Left, CoreHelper.Map("左方向雷达干涉宽度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.ExtensionPBSLength_Left, CoreHelper.Map("左方向雷达干涉长度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.ExtensionPBSWidth_Right, CoreHelper.Map("右方向雷达干涉宽度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.ExtensionPBSLength_Right, CoreHelper.Map("右方向雷达干涉长度")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            // Miscellaneous title. It covers the charging flags, the timing values, the
            // mouse-simulation button and AlwaysUpdateAgvPosition.
            pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("杂项"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            // NeedCharge and Charging are both editable as checkboxes, and no converter runs when
            // either one changes.
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.NeedCharge, CoreHelper.Map("需要充电标志")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.Charging, CoreHelper.Map("充电中")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // RealRotateTimeIn90Degree and RealStopAndStartupTime are double text boxes.
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.RealRotateTimeIn90Degree, CoreHelper.Map("真实Agv90度转向耗费时间")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            PPTHelper.PropertyAdd<Agv, double>(collection, x => x.RealStopAndStartupTime, CoreHelper.Map("真实Agv停车再启动耗费时间")).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            // This is the only typed entry here that passes a WorkSystemModeEnum to PropertyAdd.
            // It is registered for EditMode even though the property is a bool.
            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.EnterMousePositionMode, CoreHelper.Map("进入鼠标模拟坐标模式"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            // ButtonName sets the caption shown on the button in place of a value editor.
            pd.ButtonName = "设置";
            // Stores this AGV as the single global mouse-simulation target. Pressing the button on
            // another AGV replaces it. The EnterMousePositionMode value is not touched here.
            pd.ButtonFunc = (obj, pd) =>
            {
                Agv agv = obj as Agv;
                Global.Instance.MouseSimPositionAgv = agv;
            };

            // AlwaysUpdateAgvPosition is a plain checkbox, and it is the last entry under the
            // miscellaneous title.
            pd = PPTHelper.PropertyAdd<Agv, bool>(collection, x => x.AlwaysUpdateAgvPosition, CoreHelper.Map("总是更新AGV位置"));
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            // A header with no entries registered after it in this method.
            pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("附加属性"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            // The last entry in the collection is this EditMode title.
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            // The returned map includes the base Item entries added at the start.
            return collection.Map;
        }
        #endregion
    }
}
