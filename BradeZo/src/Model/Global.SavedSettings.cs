/*
 * Keeps part of the shared Global state: display switches, routing and collision options, log
 * filters, view snapshots and colours that are written to and read back from saved settings. The
 * static addSavePropertyDetail lists these properties one by one on a
 * SavePropertyDetailCollection, each with a label and the FileSystem serialize mode, and returns
 * that collection's Map. Most properties are plain stores. ShowGrid asks for a grid redraw when
 * switched on, CollisionAreaSize enforces a lower bound of 3, and SafetyExitPassword raises
 * PropertyChanged. StartRecord gives the finished-task record a fresh, empty container.
 */
using Newtonsoft.Json;
using static BradeZo.Model.Navigation.RouteHelper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using BradeZo.Dispatch.PPT;

namespace BradeZo.Model
{
    public partial class Global : INotifyPropertyChanged, IDisposable, TaskInfo.ITaskOwner, IGPropertyShowInMapOwner, Modules.Property.ReparseObject, Modules.Recorder.IRecordChild
    {

        /// <summary>
        /// Plain auto-property with no side effects; it is persisted through the registration at
        /// the OpenWithSystem entry in addSavePropertyDetail.
        /// </summary>
        public bool OpenWithSystem {  get; set; }
        
        /// <summary>
        /// Plain auto-property, persisted under the label "CombineResources"; setting it triggers
        /// no redraw or notification.
        /// </summary>
        public bool CombineResources { get; set; }

        #region 全局显示配置

        /// <summary>
        /// Only turning the grid on has side effects: it marks Canvas for a grid redraw and, if
        /// both Instance.RenderImage and its GlesRenderer exist, enables the renderer's bottom
        /// layer. Turning it off only stores false and leaves NeedRedrawGrid and EnableBottomLayer
        /// as they were. A null RenderImage or GlesRenderer skips that step without an exception.
        /// No PropertyChanged is raised.
        /// </summary>
        public bool ShowGrid { get => showGrid; set { showGrid = value; if (value) { Canvas.NeedRedrawGrid = true; if(Instance.RenderImage?.GlesRenderer != null)Instance.RenderImage.GlesRenderer.EnableBottomLayer = true; }} }

        /// <summary>
        /// Stores the flag only, with no redraw request and no change notification. It is also not
        /// among the properties registered in addSavePropertyDetail, so it is not part of the saved
        /// settings set up there.
        /// </summary>
        public bool ShowDirtyArea { get => showDirtyArea; set { showDirtyArea = value; } }

        /// <summary>
        /// Plain pass-through to the backing field; saved under the CollisionAreaColor entry in
        /// addSavePropertyDetail.
        /// </summary>
        public System.Windows.Media.Color CollisionAreaColor { get => collisionAreaColor; set => collisionAreaColor = value; }

        public double CollisionAreaSize
        {
            get
            {
                return collisionAreaSize;
            }
            set
            {
                // Values below 3 are raised to 3, so the stored size never drops under that floor.
                // For example, 1.5 is stored as 3, while 3 and 7.2 are kept as given. NaN compares
                // false against 3 and is stored unchanged.
                collisionAreaSize = value < 3 ? 3 : value;
            }
        }

        /// <summary>
        /// The one property in this file that raises PropertyChanged, so UI bound to it refreshes
        /// when it changes. It is also registered for saving with the FileSystem mode.
        /// </summary>
        public string SafetyExitPassword
        {
            get => safetyExitPassword;
            set
            {
                safetyExitPassword = value;
                // The literal must match the property name exactly. Otherwise bindings listening
                // for "SafetyExitPassword" would not update.
                OnPropertyChanged("SafetyExitPassword");
            }
        }

        #endregion 全局显示设置
        #region 全局数据

        /// <summary>
        /// Each call to PropertyAdd pairs a Global property, picked by a lambda, with a label and a
        /// serialize mode. The type arguments are Global and that property's declared type, for
        /// example double for Scale, bool for ShowGrid and List&lt;string&gt; for Log_ViewType.
        /// Every entry below uses SerializeModeEnum.FileSystem. The result is the collection's Map
        /// after all entries are added. A new persisted setting needs its own PropertyAdd line here
        /// with a matching type argument.
        /// </summary>
        public static Dictionary<string, BradeZo.Dispatch.PPT.SavePropertyDetail> addSavePropertyDetail(BradeZo.Dispatch.PPT.SavePropertyDetailCollection collection)
        {
            // Holds each PropertyAdd result in turn, with each call overwriting the previous one;
            // the method's result comes from collection.Map, not from this variable.
            BradeZo.Dispatch.PPT.SavePropertyDetail spd = null;

            // The first group of registrations uses Chinese display labels as the descriptive
            // text.
            spd = collection.PropertyAdd<Global, double>(c => c.Scale, "尺寸比例", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowGrid, "显示背景栅格", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowAgvSizeBorder, "显示Agv尺寸线", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.RelationDrag, "关联拖拽", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowRoadLength, "显示路径长度", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowStationCoordinate, "显示坐标", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowAgvName, "显示AGV名称", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowStationMarkText, "显示站点地标值", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowRouteWithTag, "显示路径占用资源", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowAgvLocationRecv, "显示AGV接收坐标", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, string>(c => c.SafetyExitPassword, "退出安全密码", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.MapIsAntialias, "地图抗锯齿(增加GPU及CPU消耗)", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowPocketLine, "显示孤路径", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowCargoAreas, "显示货物区域", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowCollisionArea, "显示占用区域", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowVirtualCollisionArea, "显示虚拟占用区域", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            // The size is stored through CollisionAreaSize, whose setter raises any value below 3
            // to 3.
            spd = collection.PropertyAdd<Global, double>(c => c.CollisionAreaSize, "占用区域尺寸", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.EnableCollisionArea, "启用占用区域算法", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.EnablePocketLine, "启用孤路径算法", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.EnableSmartGivesWay, "启用智慧让路算法", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, double>(c => c.SmartGivesWayDistance, "Chick起效距离", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.EnablePush, "启用Push算法", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.EnablePBS, "启用系统避障线", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, System.Windows.Media.Color>(c => c.CollisionAreaColor, "Mahjong颜色", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.EnableResPoint, "启用站点资源锁定", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.EnableAutoAttach, "启用自动吸附", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, double>(c => c.MaxBeizerRadius, "M曲线最大曲率半径米", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, double>(c => c.MinPathPixelLength, "M最小路径长度限制", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Registers a whole collection rather than a scalar, using Global.SafeListObserverable
            // of AuthorityEntity as the declared type.
            spd = collection.PropertyAdd<Global, Global.SafeListObserverable<Modules.Authority.AuthorityEntity>>(c => c.AuthorityEntityList, "AuthorityEntityList", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            // From here the labels repeat the property names, covering the view offset, zoom and
            // view rectangle that are saved alongside the display switches.
            spd = collection.PropertyAdd<Global, System.Windows.Point>(c => c.DragOffset_FastCopy, "DragOffset_FastCopy", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, double>(c => c.ZoomFactor_FastCopy, "ZoomFactor_FastCopy", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, System.Windows.Rect>(c => c.ViewAreaCopy, "ViewAreaCopy", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.CombineResources, "CombineResources", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.UseHighAccuracyCollisionArea, "UseHighAccuracyCollisionArea", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.UseHardwareAcc, "UseHardwareAcc", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowControlArea, "ShowControlArea", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowControlAreaInfo, "ShowControlAreaInfo", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.EnableLabFunc_QuickGetRatio, "EnableLabFunc_QuickGetRatio", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Registers a composite GPropertyInMapInfo object next to the HideGPropertyInMap flag
            // on the following line.
            spd = collection.PropertyAdd<Global, GPropertyInMapInfo>(c => c.GPropertyInMapInfo, "GPropertyInMapInfo", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.HideGPropertyInMap, "HideGPropertyInMap", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Log settings follow: on/off, console output, retention hours as an int, and two
            // string lists used as view filters.
            spd = collection.PropertyAdd<Global, bool>(c => c.OpenLog, "OpenLog", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.LogWithConsole, "LogWithConsole", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, int>(c => c.MaxLogHour, "MaxLogHour", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, List<string>>(c => c.Log_ViewType, "Log_ViewType", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, List<string>>(c => c.Log_ViewSource, "Log_ViewSource", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.Log_TaskFocus, "Log_TaskFocus", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.Log_ConsoleFocus, "Log_ConsoleFocus", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.Show_PocketProtectAreaLocks, "Show_PocketProtectAreaLocks", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, bool>(c => c.DontRoutingTest, "DontRoutingTest", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            // Record limits are registered as int, like MaxLogHour and the merge values further
            // down.
            spd = collection.PropertyAdd<Global, int>(c => c.MaxTaskRecord, "MaxTaskRecord", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, int>(c => c.MaxAgvTaskRecord, "MaxAgvTaskRecord", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, bool>(c => c.UseSimpleCargoDraw, "UseSimpleCargoDraw", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, bool>(c => c.CollisionOnlyByPlan, "CollisionOnlyByPlan", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, bool>(c => c.EnableFlowControl, "EnableFlowControl", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, int>(c => c.MergeTaskAbsoluteValue, "MergeTaskAbsoluteValue", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, int>(c => c.MergeTaskMostValue, "MergeTaskMostValue", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, bool>(c => c.EnableLRedis, "EnableLRedis", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, bool>(c => c.EnableSameDirectionRatio, "EnableSameDirectionRatio", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.UseExAlgorithm, "UseExAlgorithm", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            // The two algorithm names are strings saved next to the UseExAlgorithm switch above
            // them.
            spd = collection.PropertyAdd<Global, string>(c => c.ExTrafficControlAlgorithm, "ExTrafficControlAlgorithm", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, string>(c => c.ExNavigateAlgorithm, "ExNavigateAlgorithm", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, bool>(c => c.OpenWithSystem, "OpenWithSystem", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            spd = collection.PropertyAdd<Global, bool>(c => c.UseDllEx, "UseDllEx", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem );
            // Scene colours and the light weight are registered with the Color and double types.
            spd = collection.PropertyAdd<Global, System.Windows.Media.Color>(c => c.SkyColor, "SkyColor", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, System.Windows.Media.Color>(c => c.GroundColor, "GroundColor", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, System.Windows.Media.Color>(c => c.LightColor, "LightColor", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, double>(c => c.LightWeight, "LightWeight", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.HasGridLine, "HasGridLine", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowStaMark, "ShowStaMark", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, System.Windows.Media.Color>(c => c.RoutePathColor, "RoutePathColor", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, bool>(c => c.ShowRoutePath, "ShowRoutePath", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, double>(c => c.RoutePathThickness, "RoutePathThickness", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            // GridLineSpace is a double and GridLineColor a Color, matching their declared
            // property types.
            spd = collection.PropertyAdd<Global, double>(c => c.GridLineSpace, "GridLineSpace", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
            spd = collection.PropertyAdd<Global, System.Windows.Media.Color>(c => c.GridLineColor, "GridLineColor", Dispatch.PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);

            // Returns the dictionary the collection builds up, holding the entries registered by
            // the calls above.
            return collection.Map;
        }
        #endregion

        #region Record

        /// <summary>
        /// 当前已完成的任务列表，通过调用该方法以开始创建全新的任务列表记录。
        /// </summary>
        public void StartRecord()
        {
            // Replaces the finished-task container with a new, empty SmartArray, so records start
            // from zero. The old instance is only dropped from this field. Any code still holding
            // a reference to it keeps the old records.
            taskFinished = new SmartArray<TaskInfo.TaskEntity>();
        }

        #endregion

    }
}
