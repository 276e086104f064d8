/*
 * Holds the data model for one step of a route decision and the movement modules that act on it.
 * Decision gathers the angles, flags and movement modules chosen for a step, with a nested
 * BaseInfo for the device's angles and the paths it came from and enters. It renders itself as
 * JSON, as a one-line text and as a cached list of info strings, and Clone copies most of it.
 * RouteAPI and its two subclasses carry named, switchable delegates, MovementModule pairs a
 * predicate with an action plus priority and ratios, and the enum lists their special codes.
 */
using Microsoft.AspNetCore.Http.Features;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeZo.Modules.Algorithm;
using Microsoft.AspNetCore.Routing.Constraints;
using BradeZo.Viewer.View;
using static System.Net.Mime.MediaTypeNames;
using BradeZo.Items.RestrictionType;
using Newtonsoft.Json;

namespace BradeZo.Items
{
    /// <summary>
    /// Name plus an on/off flag shared by the delegate holders below; Active starts true.
    /// </summary>
    public class RouteAPI
    {
        public string Name { get; set; }
        public bool Active { get; set; } = true;
    }
    public class RouteRatios : RouteAPI
    {
        public Func<Model.Interface.IRunTimeInfoCollection, IPathDir, Decision, IViViItem, bool, double?> RatioFunc { get; set; }
    }
    public class RouteFoundOne : RouteAPI
    {
        public Func<IViViItem, IViViItem> FoundOneFunc { get; set; }
    }

    public class Decision : IDisposable
    {
        /// <summary>
        /// Display labels for each ActionMode, read by ToJsonObject; an Action value missing from
        /// this table makes that indexer throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<ActionMode, string> Mapping =
            new Dictionary<ActionMode, string>()
            {
                { ActionMode.Go, "移动" },
                { ActionMode.Rotate, "旋转" },
                { ActionMode.Waiting, "等待" },
                { ActionMode.Action, "执行动作" },
            };
        /// <summary>
        /// Device state at the start of a step: its angles, normalized with AngleStd in the
        /// constructor, and the path it enters (CurPath) and came from (PrevPath).
        /// </summary>
        public class BaseInfo 
        {
            public IMoveableDev Dev;
            public double CurAgvAngle;
            public double CurPalletAngle;
            public IPathDir CurPath;
            public IPathDir PrevPath;
            /// <summary>
            /// When set, replaces CurPath.InAngle as PathInAngle and is used as given, without
            /// AngleStd.
            /// </summary>
            public double? SpecialPathInAngle;
            /// <summary>
            /// Reads PathOutAngle, which always dereferences CurPath, so CurPath must be set before
            /// serializing.
            /// </summary>
            public Newtonsoft.Json.Linq.JObject ToJsonObject()
            {
                var obj = new Newtonsoft.Json.Linq.JObject();
                obj.Add(new Newtonsoft.Json.Linq.JProperty("CurAgvAngle", CurAgvAngle));
                obj.Add(new Newtonsoft.Json.Linq.JProperty("CurPalletAngle", CurPalletAngle));
                obj.Add(new Newtonsoft.Json.Linq.JProperty("PathInAngle", PathInAngle));
                obj.Add(new Newtonsoft.Json.Linq.JProperty("PathOutAngle", PathOutAngle));
                return obj;
            }
            public double PathInAngle
            {
                get => SpecialPathInAngle != null ? SpecialPathInAngle.Value : GeometryHelper.AngleStd(CurPath.InAngle);
            }
            public double PathOutAngle
            {
                get => GeometryHelper.AngleStd(CurPath.OutAngle);
            }
            public BaseInfo(IMoveableDev dev, double curAgvAngle, double curPalletAngle, IPathDir curPath, IPathDir prevPath)
            {
                Dev = dev;
                CurAgvAngle = GeometryHelper.AngleStd(curAgvAngle);
                CurPalletAngle = GeometryHelper.AngleStd(curPalletAngle);
                CurPath = curPath;
                PrevPath = prevPath;
            }
        }
        public WorkTrueAngleRestriction WorkTrueAngleRestriction;//要求生成的工作角
        public double RatioMovement = 1;///所有通过的modules
        public double SwingsRatio = 1;///所有的swings产生的加权
        public double PassMovementsRatioAdded;
        public IViViItem Parent;//综合参数
        public double? TargetWorkAngle;/// 目标AGV工作角
        public double TargetPalletAngle;
        public bool RotateWith;
        public double LastPalletRotateRadian;/// 前一次的托盘剩余旋角
        public double LastTargetPalletAngle;/// 前一次的托盘目标角

        public List<double> ForbiddenAngle;
        public double? FinalRestrictionAngle;/// 最终AGV限制角
        public double? RouteDirection;/// 理论行径方向 [0，360]
        public bool RouteDirectionCollision;//理论行径方向存在碰撞
        public double? RouteDirectionRatio;/// 理论行径方向的比
        public double? WorkAngle;/// 工作角，AGV在此角度下可直接作业 [0，360]
        public double PalletRotateRadian;
        public bool SimplePaths;/// 简单的 Path 匹配
        public bool ForbiddenRotate;/// 是否允许旋转
        public bool ForbiddenOffset;/// 禁止平移
        public bool ForbiddenGo;/// 禁止走
        public BaseInfo Info;/// 基础信息
        public ActionMode Action;/// 决策的动作模式
        public string DoActionName;/// 当动作模式为执行动作时的，动作信息
        public double TargetAgvAngle;/// 目标AGV角度，AGV已旋转角度 [0，360]
        public GeometryHelper.AngleRelation Relation;/// 角度关系
        public bool NeedRotate;/// 需要旋转
        public bool NeedPalletRotate;
        public double RotateAngle;
        public double BranchAngle;/// 支路角度（入路角-90，入路角+90）[-90,90]
        public double? MergeIntoAngle;/// 替代角度
        public List<IPathDir> Swings;/// 摇摆的路径
        public double? SwingAngle;/// 摇摆的路径的旋角的加权平均
        public double AgvAngleWithSwing;/// 摇摆后的AGV角
        public double AgvPathDiffAngle;
        public double? AgvPathDiffAngleWithSwing;
        public BranchMode MaybeBranchMode;/// 可能成为支路的模式
        public bool CanRoute;/// 初步可以选择
        public bool AllowBackward;
        public bool ForbiddenBackward;
        public bool? PBSStatus;
        public string PBSInfo;
        public IMovementModule RotateMovement;
        public IMovementModule LastPalletRotateMovement;
        public IMovementModule PalletRotateMovement;
        /// <summary>
        /// Starts as an empty list so callers can Add and read Count without a null check.
        /// </summary>
        public List<IMovementModule> PassMovements = new List<IMovementModule>();
        public bool InnerBirth;


        /// <summary>
        /// Cache filled on the first GetInfoString call; set it back to null to rebuild it after
        /// changing fields.
        /// </summary>
        public List<(bool, string)> InfoString;

        public Newtonsoft.Json.Linq.JObject ToJsonObject()
        {
            var obj = new Newtonsoft.Json.Linq.JObject();
            var infoObj = Info.ToJsonObject();
            obj.Add(new Newtonsoft.Json.Linq.JProperty("Info", infoObj));
            obj.Add(new Newtonsoft.Json.Linq.JProperty("WorkAngle", WorkAngle));
            obj.Add(new Newtonsoft.Json.Linq.JProperty("TargetAgvAngle", TargetAgvAngle));
            obj.Add(new Newtonsoft.Json.Linq.JProperty("Action", Mapping[Action]));
            obj.Add(new Newtonsoft.Json.Linq.JProperty("NeedRotate", NeedRotate));
            obj.Add(new Newtonsoft.Json.Linq.JProperty("RotateAngle", RotateAngle));
            obj.Add(new Newtonsoft.Json.Linq.JProperty("PalletRotateRadian", PalletRotateRadian));
            obj.Add(new Newtonsoft.Json.Linq.JProperty("TargetPalletAngle", TargetPalletAngle));
            return obj;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds a new BaseInfo from the same values, so SpecialPathInAngle is not carried and the
        /// copy's PathInAngle comes from CurPath. ForbiddenAngle, Parent and RotateMovement are
        /// shared by reference. RatioMovement, SwingsRatio, PassMovementsRatioAdded, ForbiddenGo,
        /// MaybeBranchMode, InnerBirth, PalletRotateMovement, LastPalletRotateMovement and
        /// PassMovements are not copied, so the copy keeps their defaults, including an empty
        /// PassMovements and a null InfoString.
        /// </summary>
        public Decision Clone()
        {
            Decision res = new Decision();
            res.Info = new BaseInfo(Info.Dev, Info.CurAgvAngle, Info.CurPalletAngle, Info.CurPath, Info.PrevPath);
            res.TargetAgvAngle = TargetAgvAngle;
            res.Parent = Parent;
            res.WorkTrueAngleRestriction = WorkTrueAngleRestriction;
            res.TargetWorkAngle = TargetWorkAngle;
            res.FinalRestrictionAngle = FinalRestrictionAngle;
            res.RouteDirection = RouteDirection;
            res.RouteDirectionCollision = RouteDirectionCollision;
            res.ForbiddenAngle = ForbiddenAngle;
            res.RouteDirectionRatio = RouteDirectionRatio;
            res.WorkAngle = WorkAngle;
            res.SimplePaths = SimplePaths;
            res.ForbiddenRotate = ForbiddenRotate;
            res.ForbiddenOffset = ForbiddenOffset;
            res.Action = Action;
            res.DoActionName = DoActionName;
            res.TargetAgvAngle = TargetAgvAngle;
            res.TargetPalletAngle = TargetPalletAngle;
            res.Relation = Relation;
            res.NeedRotate = NeedRotate;
            res.RotateAngle = RotateAngle;
            res.BranchAngle = BranchAngle;
            res.MergeIntoAngle = MergeIntoAngle;
            // Swings gets its own list, but only when non-empty, so an empty list in the source
            // becomes null in the copy.
            if (Swings?.Count > 0)
                res.Swings = Swings.ToList();
            res.SwingAngle = SwingAngle;
            res.AgvAngleWithSwing = AgvAngleWithSwing;
            res.AgvPathDiffAngle = AgvPathDiffAngle;
            res.AgvPathDiffAngleWithSwing = AgvPathDiffAngleWithSwing;
            res.RotateMovement = RotateMovement;
            res.CanRoute = CanRoute;
            res.AllowBackward = AllowBackward;
            res.ForbiddenBackward = ForbiddenBackward;
            res.PBSStatus = PBSStatus;
            res.PBSInfo = PBSInfo;
            res.PalletRotateRadian = PalletRotateRadian;
            res.RotateWith = RotateWith;
            res.NeedPalletRotate = NeedPalletRotate;
            res.LastPalletRotateRadian = LastPalletRotateRadian;
            res.LastTargetPalletAngle = LastTargetPalletAngle;
            return res;
        }

        /// <summary>
        /// Returns an empty string when there is no current path; otherwise the step as
        /// previous-in, [current-in], current-out mark values, with ? for a missing previous path,
        /// followed by outcome, angles, branch mode and pallet values.
        /// </summary>
        public override string ToString()
        {
            if (Info.CurPath == null)
                return "";
            var path = $"{(Info.PrevPath == null ? "?" : Info.PrevPath.InStation.MarkPoint.GetValue().ToString())}-[{Info.CurPath.InStation.MarkPoint.GetValue().ToString()}]-{Info.CurPath.OutStation.MarkPoint.GetValue().ToString()}, ";
            // NoRotate adds no direction tag, Anticlockwise_Left adds one tag and every other
            // relation the other; the target AGV angle is shown only when CanRoute is true.
            return $"{path}"+
                $"{(CanRoute ? "成功, " : "失败, " )}" +
                $"{(TargetWorkAngle == null ? "" : "目标工角" + Math.Round(TargetWorkAngle.Value, 2).ToString() + ", ")}" +
                $" 旋角: {Math.Round(RotateAngle, 2)}{(Relation == GeometryHelper.AngleRelation.NoRotate ? "" : Relation == GeometryHelper.AngleRelation.Anticlockwise_Left ? "[逆]" : "[顺]")}, " +
                $"工角:{(WorkAngle == null ? "NaN" : (object)Math.Round(WorkAngle.Value, 2) )}, " +
                $"目标Agv角:{(CanRoute ? Math.Round(TargetAgvAngle, 2).ToString() : "未知" )}, " +
                $"{(MaybeBranchMode == BranchMode.Unknown ? "" : MaybeBranchMode == BranchMode.MaybeMiddle ? "岔路:中, " : MaybeBranchMode == BranchMode.MaybeLeft ? "岔路:左, " : "岔路:右, ")}, " +
                $"托盘旋角:{GeometryHelper.RadianToAngle(PalletRotateRadian)}," +
                $"托盘角度:{TargetPalletAngle}";
                
        }

        /// <summary>
        /// Builds the list once and caches it in InfoString, so later changes to the decision do
        /// not show until InfoString is reset. The first entry, flagged false, is a summary text;
        /// entries flagged true hold movement module names.
        /// </summary>
        public List<(bool, string)> GetInfoString()
        {
            if (InfoString == null)
            {
                var res = new List<(bool, string)>();
                InfoString = res;
                // The summary joins only the parts that apply: a guide tag when Swings is
                // non-empty, the rotate angle when NeedRotate, a left or right branch tag
                // (MaybeMiddle adds nothing here, unlike ToString), and MergeIntoAngle when set
                // and not equal to 0 per AngleIsEqual.
                res.Add((false, $"{((Swings?.Count > 0) ? "可导向," : "")}" +
                $"{(NeedRotate ? "旋角:" + Math.Round(RotateAngle, 1) + "," : "")}" +
                $"{(MaybeBranchMode == BranchMode.Unknown ? "" : MaybeBranchMode == BranchMode.MaybeMiddle ? "" : MaybeBranchMode == BranchMode.MaybeLeft ? "岔:左, " : "岔:右, ")}" +
                $"{(MergeIntoAngle != null && !DecisionHelper.AngleIsEqual(MergeIntoAngle, 0) ? "并入角:" + Math.Round(MergeIntoAngle.Value, 2) : "")}" +
                $""
                ));
                if (RotateMovement != null)
                {
                    res.Add((true, RotateMovement.Name));
                }
                if (PalletRotateMovement != null)
                {
                    res.Add((true, PalletRotateMovement.Name));
                }
                if (PassMovements.Count > 0)
                {
                    // Only the first pass movement's name is added; the counter skips the rest.
                    int i = 0;
                    foreach (var item in PassMovements)
                    {
                        if (i == 0)
                            res.Add((true, item.Name));
                        i++;
                    }
                }

            }
            return InfoString;
        }

        /// <summary>
        /// Serializes GetInfoString as a JSON array of objects with keys i1 (the flag) and i2 (the
        /// text), e.g. [{"i1":false,"i2":"..."},{"i1":true,"i2":"&lt;module name&gt;"}].
        /// </summary>
        public string GetInfoStringEx()
        {
            var infos = this.GetInfoString();
            var obj = new Newtonsoft.Json.Linq.JArray();
            foreach (var item in infos)
            {
                obj.Add(new Newtonsoft.Json.Linq.JObject()
                {
                    new Newtonsoft.Json.Linq.JProperty("i1", item.Item1),
                    new Newtonsoft.Json.Linq.JProperty("i2", item.Item2)
                });
            }
            return obj.ToString();
        }
    }

    /// <summary>
    /// A movement option: Match is a predicate over a Decision and Calc an action run on it; Mode
    /// defaults to Go, Ratio to 1.0 and RatioAdded to 0.
    /// </summary>
    public class MovementModule : IMovementModule
    {
        public string Name { get; set; }
        /// <summary>
        /// The default of -1 matches no value of DeviceDecisionCodeEnum.
        /// </summary>
        public int SpecialCode { get; set; } = -1;
        public int Priority { get; set; } = 0;
        public Func<Decision, bool> Match { get; set; }
        public Action<Decision> Calc { get; set; }
        public ActionMode Mode { get; set; } = ActionMode.Go;
        public double Ratio { get; set; } = 1.0;
        public double RatioAdded { get; set; } = 0;
    }
    /// <summary>
    /// SpecialCode of the movement modules MovementModuleGlobal registers (the number passed to
    /// MovementModuleFactory): 反向行驶 2, the drift modules 自由漂移 3, 左漂移 4 and 右漂移 5,
    /// 限定转角 10, 托盘反方向90度 17 and 导向检测 18.
    /// </summary>
    public enum DeviceDecisionCodeEnum
    {
        BackwardModule = 2,
        ForwardModule = 3,
        Left_StarfishModule = 4,
        Right_StarfishModule = 5,
        RouteRotateModule = 10,
        PalletBackward = 17,
        SwingModule = 18
    }
}
