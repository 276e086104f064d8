/*
 * Builds the list of editable settings that Global shows in a property panel, and returns it keyed
 * by string. addPropertyDetail adds entries in the order they are written, with heading entries
 * starting each group. Most entries bind a Global member through a lambda and pick a control type:
 * check box, text box or color picker. Some entries also attach ValueChanged callbacks that write
 * startup settings to ThemeConfig, redraw the map or its items, or clear and recompute the area
 * locks on every AGV. The nested PPTHelper narrows the shared Dispatch.PPT helper to Global-typed
 * lambdas and fills in AllMode as the default work mode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using BradeZo.Viewer;
using QRCoder;
using SkiaSharp.Views.WPF;
using SkiaSharp;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using BradeZo.Modules.RegisterDir;
using System.Windows.Forms;
using Application = System.Windows.Application;
using BradeZo.Modules.Recorder;
using System.Diagnostics.Eventing.Reader;

namespace BradeZo.Model
{
    /// <summary>
    /// 系统配置项
    /// </summary>
    public partial class Global : INotifyPropertyChanged,
                           IDisposable,
                           TaskInfo.ITaskOwner,
                           IGPropertyShowInMapOwner,
                           ReparseObject,
                           IRecordChild
    {
        /// <summary>
        /// Fills the given collection by calling PropertyAdd once per entry, then returns the
        /// collection's Map. Each entry is built in its own brace block, so every block can declare
        /// its own local pd. Labels go through CoreHelper.Map before they are stored. Headings use
        /// the overload that takes only a label, so they are bound to no member. The method is
        /// static, so any callback that needs live state reaches it through Global.Instance when
        /// the callback runs, not when the entry is built.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            #region 通用

            {
                // A Title entry has no member lambda; it only heads the entries that follow it.
                var pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("一般"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.CombineResources, CoreHelper.Map("合并资源到项目文件"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.OpenWithSystem, CoreHelper.Map("随系统打开"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                // The callback receives the new value as val; oldval is not used here. It keeps
                // ThemeConfig's startup project in step with this check box.
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    // A null value leaves ThemeConfig untouched, so the bool cast below never runs
                    // on null.
                    if (val == null) return;
                    var open = (bool)val;
                    if (open == true)
                    {
                        // Checking the box stores the current project path as the project to open,
                        // and Save writes ThemeConfig so the choice persists.
                        ThemeConfig.Instance.OpenSystemWithProject = Instance.CurrentProjectPath;
                        ThemeConfig.Instance.Save();
                    }
                    else
                    {
                        // Unchecking clears the stored path only when it names the current
                        // project. For example, if ThemeConfig holds project A and project B is
                        // open, unchecking in B leaves A's entry in place.
                        if (ThemeConfig.Instance.OpenSystemWithProject == Instance.CurrentProjectPath)
                        {
                            // An empty string is stored here and written with Save.
                            ThemeConfig.Instance.OpenSystemWithProject = "";
                            ThemeConfig.Instance.Save();
                        }
                    }
                };
            }
            {
                // Scale is a plain text box; no ValueCheckType is set for it, unlike the curve
                // radius and path length entries further down.
                var pd = PPTHelper.PropertyAdd(collection, _ => _.Scale, CoreHelper.Map("尺寸比例"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.OpenLog, CoreHelper.Map("Log日志打开"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.UseExAlgorithm, CoreHelper.Map("使用外部算法"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.UseDllEx, CoreHelper.Map("使用Dll挂载"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ExTrafficControlAlgorithm, CoreHelper.Map("外部交通管制算法"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ExNavigateAlgorithm, CoreHelper.Map("外部导航算法"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.LogWithConsole, CoreHelper.Map("Log日志记录控制台"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.MaxLogHour, CoreHelper.Map("Log日志最大记录小时数量"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.MapIsAntialias, CoreHelper.Map("地图抗锯齿"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            #endregion

            #region 显示

            {
                var pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("显示"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowGrid, CoreHelper.Map("显示背景栅格"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowDirtyArea, CoreHelper.Map("显示渲染脏区域"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowAgvSizeBorder, CoreHelper.Map("显示Agv尺寸线"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowStationMarkText, CoreHelper.Map("显示站点地标值"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                // Station marker text is drawn per station, so each station's view is redrawn
                // rather than the whole map.
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    // The typed foreach casts each item in Instance.Stations to Items.Station as
                    // it goes.
                    foreach (Items.Station sta in Instance.Stations)
                    {
                        // The null-conditional calls skip null entries and stations that have no
                        // view yet.
                        sta?.View?.SafeInvalidate();
                    }
                };
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.HideGPropertyInMap, CoreHelper.Map("隐藏附加属性地图显示"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowRouteWithTag, CoreHelper.Map("显示路径占用资源"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowCargoAreas, CoreHelper.Map("显示货物区域"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowAgvLocationRecv, CoreHelper.Map("显示AGV接收坐标"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowPocketLine, CoreHelper.Map("显示Pocket"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                // Instance.Invalidate redraws the whole map so the setting takes effect at once.
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    Instance.Invalidate();
                };
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowCollisionArea, CoreHelper.Map("显示Mahjong"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                // The display toggle also reruns CalcLockAreas(true) on every AGV, so the lock
                // areas are recomputed along with the redraw.
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    Instance.Invalidate();
                    Instance.Agvs.Foreach(agv => agv.CalcLockAreas(true));
                };
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowVirtualCollisionArea, CoreHelper.Map("显示虚拟Mahjong"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    Instance.Invalidate();
                };
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.Show_PocketProtectAreaLocks, CoreHelper.Map("显示旋转干涉保护Mahjong"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    Instance.Invalidate();
                };
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.CollisionAreaColor, CoreHelper.Map("Mahjong颜色"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
                // The picked color is also copied into the static SCanvas.PaintArea paint. Map
                // drawing takes its color from that SkiaSharp paint, and the bound property keeps
                // the WPF color.
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    var Color = (System.Windows.Media.Color)val;
                    // ToSKColor converts the WPF color into the SkiaSharp color that the paint
                    // uses.
                    SCanvas.PaintArea.Color = Color.ToSKColor();
                };
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.UseSimpleCargoDraw, CoreHelper.Map("使用简化货物图标"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    Instance.Invalidate();
                };
            }
                  {
        var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowControlArea, CoreHelper.Map("显示管制区域"));
        pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
        // Control area display only changes what is drawn, so a full redraw is enough and no locks
        // are recomputed.
        pd.ValueChanged = (d, obj, oldval, val) =>
        {
            Instance.Invalidate();
        };
    }
    {
        var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowControlAreaInfo, CoreHelper.Map("显示管制区域信息"));
        pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
        // Same redraw as the control area toggle above, for the info shown with each area.
        pd.ValueChanged = (d, obj, oldval, val) =>
        {
            Instance.Invalidate();
        };
    }
            #endregion

            #region 算法和调度
            {
                // This heading starts the algorithm entries; the hardware acceleration and LRedis
                // switches below are grouped under it as well.
                var pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("算法"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.UseHardwareAcc, CoreHelper.Map("启用硬件加速"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.EnableLRedis, CoreHelper.Map("启用数据持久缓存LRedis"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.EnableSameDirectionRatio, CoreHelper.Map("计算同向代价"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.EnablePocketLine, CoreHelper.Map("启用Pocket算法"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.EnableCollisionArea, CoreHelper.Map("启用Mahjong算法"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                // Switching the Mahjong algorithm on or off discards every lock computed under the
                // old setting before recomputing. The shared RouteHelper collections, real and
                // virtual, are cleared first.
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    RouteHelper.AreaLockCollections.Clear();
                    RouteHelper.VirtualAreaLockCollections.Clear();
                    // Every AGV's AreaLocks is cleared in a full pass before any AGV recomputes.
                    // This way no recalculation can see another AGV's stale locks.
                    Instance.Agvs.Foreach(agv =>
                    {
                        agv.AreaLocks.Clear();
                    });
                    // CalcLockAreas(true) then rebuilds each AGV's locks under the new setting.
                    Instance.Agvs.Foreach(agv => agv.CalcLockAreas(true));
                };
                // The entry carries a help page address for the panel to offer.
                pd.HelperURL = "http://help.example/teaching_V8-130a165ed6.html";
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.CollisionOnlyByPlan, CoreHelper.Map("仅在路权计算时使用Mahjong算法"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.CollisionAreaSize, CoreHelper.Map("Mahjong尺寸"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
                // A new size changes the lock geometry, so this callback does the same full reset
                // as the algorithm switch. It clears both RouteHelper collections and every AGV's
                // AreaLocks, then recomputes each AGV.
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    RouteHelper.AreaLockCollections.Clear();
                    RouteHelper.VirtualAreaLockCollections.Clear();
                    Instance.Agvs.Foreach(agv =>
                    {
                        // Every vehicle's locks are cleared in a full pass before any
                        // recalculation starts.
                        agv.AreaLocks.Clear();
                    });
                    // Recomputation starts only after the clearing loop above has finished for all
                    // AGVs.
                    Instance.Agvs.Foreach(agv => agv.CalcLockAreas(true));
                };
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.DontRoutingTest, CoreHelper.Map("不进行导航可达性检测"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }

            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.EnablePush, CoreHelper.Map("启用Push算法"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.EnableResPoint, CoreHelper.Map("启用站点资源锁定"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.EnableAutoAttach, CoreHelper.Map("启用自动吸附"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                // A second heading inside the same region; the task-merge, record limit and curve
                // entries that follow sit under it.
                var pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("工具"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            }
            {
                // The two Task2 merge values are free text boxes with no ValueCheckType.
                var pd = PPTHelper.PropertyAdd(collection, _ => _.MergeTaskAbsoluteValue, CoreHelper.Map("Task2任务合并绝对节点"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.MergeTaskMostValue, CoreHelper.Map("Task2任务合并高优势节点"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                // Record limits are plain text boxes; nothing here checks their range.
                var pd = PPTHelper.PropertyAdd(collection, _ => _.MaxTaskRecord, CoreHelper.Map("最大任务记录数量"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.MaxAgvTaskRecord, CoreHelper.Map("Agv最大任务记录数量"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.EnableBezierG2Continuous, CoreHelper.Map("启用曲线平滑监视"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                // Curve smoothing monitoring affects how paths are drawn, so each path is redrawn
                // on change.
                pd.ValueChanged = (d, obj, oldval, val) =>
                {
                    // Each item in Global.Instance.Paths is cast to Viewer.View.IPath by the typed
                    // foreach before SafeInvalidate is called on it.
                    foreach (Viewer.View.IPath path in Global.Instance.Paths)
                    {
                        path.SafeInvalidate();
                    }
                };
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.MaxBeizerRadius, CoreHelper.Map("M曲线最大曲率半径米"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
                // Number makes the property detail check this entry as a numeric value, unlike
                // most text boxes here.
                pd.ValueCheckType = Dispatch.PPT.PropertyDetail.ValueCheckTypeEnum.Number;
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.MinPathPixelLength, CoreHelper.Map("M最小路径长度限制"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
                // The minimum path length gets the same numeric check as the curve radius above
                // it.
                pd.ValueCheckType = Dispatch.PPT.PropertyDetail.ValueCheckTypeEnum.Number;
            }
            #endregion

            #region 3D设置
            {
                // This heading starts the 3D scene settings. None of these entries attach a
                // callback, so changes only go to the bound Global members.
                var pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("三维M"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.SkyColor, CoreHelper.Map("天空颜色"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.GroundColor, CoreHelper.Map("地面颜色"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.LightColor, CoreHelper.Map("灯光颜色"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.LightWeight, CoreHelper.Map("光强"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.HasGridLine, CoreHelper.Map("地面网格线"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                // The grid spacing is a text box without a numeric ValueCheckType.
                var pd = PPTHelper.PropertyAdd(collection, _ => _.GridLineSpace, CoreHelper.Map("地面网格线间距"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.GridLineColor, CoreHelper.Map("地面网格线颜色"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowStaMark, CoreHelper.Map("显示地标"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.ShowRoutePath, CoreHelper.Map("显示地面路径线"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd(collection, _ => _.RoutePathColor, CoreHelper.Map("地面路径线颜色"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
            }
            {
                // The route line thickness is also a text box without a numeric ValueCheckType.
                var pd = PPTHelper.PropertyAdd(collection, _ => _.RoutePathThickness, CoreHelper.Map("地面路径线宽度"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            #endregion


            #region 调试接口
            {
                // A heading-style overload with only a label, turned into a Button below, so the
                // entry runs an action instead of binding a member.
                var pd = PPTHelper.PropertyAdd(collection, CoreHelper.Map("随机生成货物信息"));
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
                // ButtonFunc runs when the button is pressed and receives the bound object and the
                // entry. This handler ignores both and calls API directly.
                pd.ButtonFunc = (obj, pd) =>
                {
                    // Generates three random cargo records.
                    API.RandomGenerateCargoInfo(3);

                    // Three containers are generated, one per call, each with a different one of
                    // the three flags set to true.
                    API.RandomGenerateContainerInfo(1, true, false, false);
                    API.RandomGenerateContainerInfo(1, false, true, false);
                    API.RandomGenerateContainerInfo(1, false, false, true);

                    // Creates a cargo area info under the given label, then switches it to real
                    // size with 1.0 on each of the three CargoSize dimensions.
                    var info = API.CargoAreaInfoFactory("自动生成");
                    info.UseRealSize = true;
                    info.RealSize = new CargoSize(1.0, 1.0, 1.0);
                };
            }
            #endregion

            // The result is the collection's Map, so the caller gets the same entries as a
            // string-keyed dictionary.
            return collection.Map;
        }

        /// <summary>
        /// The forms addPropertyDetail calls: the lambda is typed on Global and a heading takes
        /// only its label; both hand on to Dispatch.PPT.PPTHelper with AllMode by default.
        /// </summary>
        private static class PPTHelper
        {
            /// <summary>
            /// The lambda is typed on Global, so each entry must name a Global member, and TValue
            /// is inferred from that member's type. The call is passed to Dispatch.PPT.PPTHelper
            /// unchanged.
            /// </summary>
            public static Dispatch.PPT.PropertyDetail PropertyAdd<TValue>(PropertyDetailCollection show, Expression<Func<Global, TValue>> memberAccess, string keyname,
                Dispatch.PPT.PropertyDetail.WorkSystemModeEnum workMode = Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.AllMode)
                => Dispatch.PPT.PPTHelper.PropertyAdd(show, memberAccess, keyname, workMode);

            /// <summary>
            /// This overload takes no member. addPropertyDetail uses it for headings and for the
            /// debug button.
            /// </summary>
            public static Dispatch.PPT.PropertyDetail PropertyAdd(PropertyDetailCollection show, string keyname,
                Dispatch.PPT.PropertyDetail.WorkSystemModeEnum workMode = Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.AllMode)
                => Dispatch.PPT.PPTHelper.PropertyAdd(show, keyname, workMode);
        }
    }
}
