/*
 * Registers which Agv properties are persisted and how, and adds two runtime members: a receiver
 * for finished actions and an animation frame rate. addSavePropertyDetail first lets Item register
 * its shared entries. It then adds each Agv property with a display label and the FileSystem
 * serialize mode, and finally the ICargoAreaOwner entries, returning the collection's map. Three
 * entries carry converters: the image path, the AgvType and the supported station types. The
 * AgvType and station-type converters turn a stored name or name list back into objects from the
 * Global registries, and their invert converters turn the objects back into names. DoActionRecv
 * counts the call in the docking info, logs it through API, then hands the action name to
 * DoActionCallback.
 */
using AvalonDock.Themes;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Dispatch.PPT;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;

// ReSharper disable InconsistentNaming
namespace BradeZo.Items
{
    public partial class Agv:Item, IAgv,ICargoAreaOwner
    {
        /// <summary>
        /// Static and fed a collection, so registration is per type, not per instance. Item's
        /// entries go in first and ICargoAreaOwner's last, so the returned map holds base, Agv and
        /// cargo-area entries together.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            // Base Item entries are registered before any Agv-specific entry is added to the same
            // collection.
            Item.addSavePropertyDetail(collection);
            // Each PropertyAdd call binds a property selector to a display label and the
            // FileSystem serialize mode. The returned detail is kept only where a converter must
            // be attached.
            collection.PropertyAdd<Agv, string>(c => c.Name, "名称",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.OnLine, "上线",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.SupportRotate, "支持旋转",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.SupportOffset, "支持横移",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.OneDirectionDev, "单向行驶",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.MaxTurnAngle, "最大并入角",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.TryFrontRun, "尽量以车头行驶",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.FrontPBSLength, "前向避障保护距离",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.BackPBSLength, "反向避障保护距离",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.UseViViRoute, "UseViViRoute",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.Width, "Agv宽度", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.Height, "Agv高度", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.DontReNavigate, "DontReNavigate",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.EnablePalletRotateWithDetect, "EnablePalletRotateWithDetect",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.CanBePush, "可以被推挤",SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.CargoPalletAngle, "托盘角度",SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Only this string entry gets a converter. A path naming an existing file is returned
            // as is; any other value is replaced by whatever TryCorrectPath makes of it.
            collection.PropertyAdd<Agv, string>(c => c.ImgPath, "图标",SavePropertyDetail.SerializeModeEnum.FileSystem).ValueConverter +=
                (agv, val) =>
                {
                    var imgPath = val as string;
                    // File.Exists returns false for null, empty or unreachable paths, so all of
                    // those take the correction branch.
                    if (!File.Exists(imgPath))
                    {
                        return imgPath.TryCorrectPath();
                    }

                    return imgPath;
                };
            // Only this label is passed through Map() before registration; every other label is
            // registered as a literal.
            collection.PropertyAdd<Agv, bool>(c => c.StepNavigation, "智能分段导航".Map(), SavePropertyDetail.SerializeModeEnum.FileSystem);
            // The AgvType object is not written directly. ValueConverterType declares that the
            // stored form is a string, the type's name.
            var agvTypeDetail = collection.PropertyAdd<Agv, AgvType>(c => c.AgvType, "分类", SavePropertyDetail.SerializeModeEnum.FileSystem);
            agvTypeDetail.ValueConverterType = typeof(string);
            // Loading a name looks it up in Global.Instance.AgvTypes with FirstOrDefault. An
            // unknown name yields null, and if two types share a name the first in the registry
            // wins.
            agvTypeDetail.ValueConverter +=
                (agv, val) => Global.Instance.AgvTypes.Where(x => x.Name == val as string).FirstOrDefault();
            // A null AgvType is stored as an empty string; otherwise only its Name is kept, so the
            // link survives only while a type with that name exists.
            agvTypeDetail.ValueInvertConverter +=
                (agv, val) => val == null ? "" : (val as AgvType).Name;
            
            // Supported station types are stored as a plain list of names, declared through
            // ValueConverterType as List<string>.
            var stationTypesDetail = collection.PropertyAdd<Agv, SafeList<StationType>>(c => c.SupportStationTypes, "运行站点分类", SavePropertyDetail.SerializeModeEnum.FileSystem);
            stationTypesDetail.ValueConverterType = typeof(List<string>);
            stationTypesDetail.ValueConverter +=
                (agv, val) =>
                {
                    // A missing stored list stays null rather than becoming an empty SafeList.
                    if (val is null) return null;
                    var stationTypes = new SafeList<StationType>();

                    var nameList = val as List<string>;
                    // Names are resolved in list order against Global.Instance.StationTypes.
                    // Example: stored ["A","X","A"] with only "A" registered gives [A, A]; "X" is
                    // dropped silently and the repeat is kept.
                    foreach (var name in nameList)
                    {
                        var st = Global.Instance.StationTypes.Where(x => x.Name == name).FirstOrDefault();
                        
                        // Unmatched names are skipped, so loading never fails on a station type
                        // that has since been removed.
                        if (st != null)
                        {
                            stationTypes.Add(st);
                        }
                    }

                    return stationTypes;
                };
            stationTypesDetail.ValueInvertConverter +=
                (agv, val) =>
                {
                    // Null maps back to null, mirroring the loading side, so an absent value stays
                    // absent through a round trip.
                    if (val is null) return null;
                    var nameList = new List<string>();

                    var stationTypes = val as SafeList<StationType>;
                    // Names are written in the SafeList's own order, which is the order loading
                    // will rebuild them in.
                    foreach (var st in stationTypes)
                    {
                        nameList.Add(st.Name);
                    }

                    return nameList;
                };
            collection.PropertyAdd<Agv, double>(c => c.FittingThreshold, "拟合容差(米)", SavePropertyDetail.SerializeModeEnum.FileSystem);

            collection.PropertyAdd<Agv, double>(c => c.RotateRatio, "RotateRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.OffsetRatio, "OffsetRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.FirstNavigationUseShortest, "FirstNavigationUseShortest", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.AdditionQuickNavigate, "AdditionQuickNavigate", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.CollisionRunAgvRatio, "CollisionRunAgvRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.CollisionBlockAgvRatio, "CollisionBlockAgvRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.RenavigationIncreaseRatio, "RenavigationIncreaseRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.EnableMoveAdditionAreaLock, "RenavigationIncreaseRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.MoveAdditionAreaLockLengthRatio, "RenavigationIncreaseRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.MoveAdditionAreaLockWidthRatio, "RenavigationIncreaseRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.AreaLockCalcDist, "AreaLockCalcDist", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.AlwaysUpdateAgvPosition, "AlwaysUpdateAgvPosition", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.MaxSegmentLength, "MaxSegmentLength", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, int>(c => c.MaxSegmentRouteCount, "MaxSegmentRouteCount", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.DetectCheckAreaLockDistance, "DetectCheckAreaLockDistance", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.RenavigateTimeout, "RenavigateTimeout", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.RenavigateOtherAgvMinBlockDis, "RenavigateOtherAgvMinBlockDis", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.RenavigateOtherAgvMinBlockTime, "RenavigateOtherAgvMinBlockTime", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.RealRotateTimeIn90Degree, "RealRotateTimeIn90Degree", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.RealStopAndStartupTime, "RealStopAndStartupTime", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.RenavigateCostTimeAcceptMinScale, "RenavigateCostTimeAcceptMinScale", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.EnablePocketEnterRotateProtect, "EnablePocketEnterRotateProtect", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, int>(c => c.CancelRouteOverTime, "CancelRouteOverTime", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.EnableRenavigateCondition, "EnableRenavigateCondition", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.BlockAutoBypass, "BlockAutoBypass", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.WorkAngleChangedRatio, "WorkAngleChangedRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.EnableShuttleCarMode, "EnableShuttleCarMode", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.ForbiddenKillRoutes, "ForbiddenKillRoutes", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.ForceFinishedTaskWhenLast, "ForceFinishedTaskWhenLast", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.ExtensionPBSAreaLockOnMoving, "ExtensionPBSAreaLockOnMoving", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.ExtensionPBSWidth_Front, "ExtensionPBSWidth_Front", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.ExtensionPBSLength_Front, "ExtensionPBSLength_Front", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.ExtensionPBSWidth_Back, "ExtensionPBSWidth_Back", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.ExtensionPBSLength_Back, "ExtensionPBSLength_Back", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.ExtensionPBSWidth_Left, "ExtensionPBSWidth_Left", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.ExtensionPBSLength_Left, "ExtensionPBSLength_Left", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.ExtensionPBSWidth_Right, "ExtensionPBSWidth_Right", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.ExtensionPBSLength_Right, "ExtensionPBSLength_Right", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.SameDirectionRouteRatio, "SameDirectionRouteRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.DiffDirectionRouteRatio, "DiffDirectionRouteRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.CollisionRatio, "CollisionRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.ParkingWithoutAreaLock, "ParkingWithoutAreaLock", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, bool>(c => c.AutoBypassAvoidPocket, "AutoBypassAvoidPocket", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.OnlyWithRotateRatio, "OnlyWithRotateRatio", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, int>(c => c.NavigateMaxDepth, "NavigateMaxDepth", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, int>(c => c.AdvanceCalcRouteCount, "AdvanceCalcRouteCount", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<Agv, double>(c => c.AdvanceCalcRouteDistance, "AdvanceCalcRouteDistance", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Cargo-area entries are added last through the interface's static registration, on
            // the same collection.
            ICargoAreaOwner.addSavePropertyDetail(collection);
            // Map is read only after every registration above, so it reflects the full set of Agv
            // entries.
            return collection.Map;
        }

        /// <summary>
        /// Get-only; DoActionRecv uses it to record each received action in the API call log.
        /// </summary>
        public AgvAPI API { get; }

        #region 进销公共方法

        /// <summary>
        /// The attribute exposes this method as a low-code node, passing a node name, a return
        /// description and the display names of its parameters.
        /// </summary>
        [GetMethodNode.LowCodeMethod("动作执行完成接收函数", "空", new[] { "动作名称" })]
        public void DoActionRecv(string action)
        {
            // The property pattern runs the block only when a docking entry keyed by this method's
            // name exists; without one, the count and trigger are left alone.
            if (this.DockingInfoEntity[nameof(this.DoActionRecv)] is { } dockT)
            {
                // The count grows on every receipt, and Trigger is set to true on each call;
                // nothing here resets it.
                dockT.Count++;
                dockT.Trigger = true;
            }
            // The call is logged before the callback runs, so the record exists even if a
            // subscriber throws.
            API.APICallRecordCollections.AddAPICallRecord(nameof(DoActionRecv), "接收到动作执行完成", new object[] { action.ToString() });
            // Subscribers get the raw action name last. With no subscriber the null-conditional
            // call does nothing.
            DoActionCallback?.Invoke(action);
        }
        
        #endregion
        #region 仿真3D动画求帧率

        /// <summary>
        /// Frame rate for the 3D animation: 500 normally, scaled inversely by the simulator rate
        /// only when simulation is enabled and in Virtual mode.
        /// </summary>
        public double AnimateFrameRate
        {
            get
            {
                // Both conditions must hold. An enabled simulator in any other mode, or Virtual
                // mode with simulation off, falls through to the fixed 500.
                if (Global.Instance.SimulatorEnable && Global.Instance.SimulatorMode == SimulatorModeEnum.Virtual)
                {
                    // Example: SimulatorRate 2 gives 250 and 0.5 gives 1000. Because 500d makes
                    // this floating-point division, a rate of 0 yields positive infinity rather
                    // than an exception.
                    return 500d / Global.Instance.SimulatorRate;
                }
                else
                {
                    return 500d;
                }
            }
        }

        #endregion
    }
}
