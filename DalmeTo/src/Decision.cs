/*
 * Holds the state of one movement decision for a device: a BaseInfo with the current angles and
 * paths, the requested targets and prohibitions, and the outcome, such as CanRoute, RotateAngle,
 * TargetAgvAngle, the branch mode and the attached movement modules. The class only stores, copies
 * and reports these values; every property is publicly settable. Clone builds a fresh BaseInfo and
 * copies most fields. ToString and GetInfoString render readable summaries, and ToJsonObject nests
 * Info's JSON with a few result fields.
 */
using Newtonsoft.Json.Linq;
using DalmeTo;
using System.Collections.Generic;
using static DalmeTo.GeometryHelper;
using System.Linq;
using System;

namespace DalmeTo
{
    /// <summary>
    /// 决策
    /// </summary>
    public class Decision : IDecision, IDisposable
    {
        /// <summary>
        /// 上一级
        /// </summary>
        public IViViItem Parent { get; set; }

        /// <summary>
        /// 目标工角
        /// </summary>
        public double? TargetWorkAngle { get => targetWorkAngle; set => targetWorkAngle = value; }
        private double? targetWorkAngle = default;

        /// <summary>
        /// 动作模式
        /// </summary>
        public static Dictionary<ActionMode, string> Mapping = new Dictionary<ActionMode, string>()
        {
            { ActionMode.Move, "移动" },
            { ActionMode.Rotate, "旋转" },
            { ActionMode.Wait, "等待" },
            { ActionMode.DoSomething, "执行动作" }
        };

        /// <summary>
        /// 块比率
        /// </summary>
        public double RatioMovement { get; set; } = 1;

        /// <summary>
        /// 摆动比率
        /// </summary>
        public double SwingsRatio { get; set; } = 1;

        public double PassMovementsRatioAdded { get; set; } = 0;

        /// <summary>
        /// 一起旋转
        /// </summary>
        public bool RotateWith { get; set; } = false;

        /// <summary>
        /// 目标托盘角度
        /// </summary>
        public double TargetPalletAngle { get; set; } = default;

        /// <summary>
        /// 最终约束角度
        /// 用于强行提供一个距离目标工角最近的角度
        /// </summary>
        public double? FinalRestrictionAngle { get; set; } = null;

        /// <summary>
        /// 路线方向角度
        /// </summary>
        public double? RouteDirection { get => routeDirection; set => routeDirection = value; }
        private double? routeDirection = null;

        /// <summary>
        /// 路线方向角度-碰撞
        /// </summary>
        public bool RouteDirectionCollision { get; set; } = false;

        /// <summary>
        /// 路线方向角度比
        /// </summary>
        public double? RouteDirectionRatio { get => routeDirectionRatio; set => routeDirectionRatio = value; }
        private double? routeDirectionRatio = null;

        /// <summary>
        /// 工作角度
        /// </summary>
        public double? WorkAngle { get; set; }

        /// <summary>
        /// 简化的路径
        /// 当导向上限为1时，将不能走的一条路径视为非法路径，并将可走的路径[作用在此]
        /// </summary>
        public bool SimplePaths { get; set; }

        /// <summary>
        /// 禁止所有旋转的可能
        /// </summary>
        public List<double> ForbiddenAngle { get; set; } = null;

        /// <summary>
        /// // 禁止一切可能的旋转
        /// </summary>
        public bool ForbiddenRotate { get; set; } = false;

        /// <summary>
        /// // 禁止一切可能的偏移
        /// </summary>
        public bool ForbiddenOffset { get; set; } = false;

        /// <summary>
        /// // 禁止一切去路
        /// </summary>
        public bool ForbiddenGo { get; set; } = false;

        /// <summary>
        /// 基础信息
        /// </summary>
        public IBaseInfo Info { get; set; }

        /// <summary>
        /// 动作模式
        /// </summary>
        public ActionMode Action { get; set; }

        /// <summary>
        /// 执行动作名称
        /// </summary>
        public string DoActionName { get; set; }

        /// <summary>
        /// 目标Agv角度
        /// </summary>
        public double TargetAgvAngle { get; set; }

        /// <summary>
        /// 关系
        /// </summary>
        public AngleRelation Relation { get; set; }

        /// <summary>
        /// 需要旋转
        /// </summary>
        public bool NeedRotate { get; set; }
        /// <summary>
        /// 需要旋转托盘
        /// </summary>
        public bool NeedPalletRotate { get; set; }

        /// <summary>
        /// 旋转角度
        /// </summary>
        public double RotateAngle { get; set; }

        /// <summary>
        /// 岔路角度
        /// 仅供显示
        /// </summary>
        public double BranchAngle { get; set; }

        /// <summary>
        /// 并入角
        /// </summary>
        public double? MergeIntoAngle { get; set; }

        /// <summary>
        /// 摆动列表
        /// </summary>
        public List<IPathDir> Swings { get; set; } = new List<IPathDir>();

        /// <summary>
        /// 摆动角度
        /// </summary>
        public double? SwingAngle { get => swingAngle; set => swingAngle = value; }
        private double? swingAngle = null;

        public double AgvAngleWithSwing { get; set; } = 0;

        /// <summary>
        /// 相对于路径的角度偏差
        /// </summary>
        public double AgvPathDiffAngle { get; set; }

        /// <summary>
        /// 相对于路径的角度偏差
        /// </summary>
        public double? AgvPathDiffAngleWithSwing { get => agvPathDiffAngleWithSwing; set => agvPathDiffAngleWithSwing = value; }
        private double? agvPathDiffAngleWithSwing = null;

        /// <summary>
        /// 可能的岔路模式
        /// </summary>
        public BranchMode MaybeBranchMode { get; set; } = BranchMode.None;

        /// <summary>
        /// 能否通行
        /// </summary>
        public bool CanRoute { get; set; } = false;

        /// <summary>
        /// 允许倒车
        /// </summary>
        public bool AllowBackward { get; set; } = false;

        /// <summary>
        /// 禁止后退
        /// </summary>
        public bool ForbiddenBackward { get; set; } = false;

        /// <summary>
        /// 同级锁定 [开始-结束]
        /// </summary>
        public bool? PBSStatus { get => pbsStatus; set => pbsStatus = value; }
        private bool? pbsStatus = null;

        public string PBSInfo { get; set; }

        /// <summary>
        /// 动作列表
        /// </summary>
        public List<IMovementModule> PassMovements { get; set; } = new List<IMovementModule>();

        /// <summary>
        /// 旋转动作
        /// </summary>
        public IMovementModule RotateMovement { get; set; } = null;

        /// <summary>
        /// 上一个托盘旋转动作
        /// </summary>
        public IMovementModule LastPalletRotateMovement { get; set; } = null;

        /// <summary>
        /// 上一个托盘旋转弧度
        /// </summary>
        public double LastPalletRotateRadian { get; set; } = 0;

        /// <summary>
        /// 上一个锁孔目标托盘角度
        /// </summary>
        public double LastTargetPalletAngle { get; set; } = 0;

        /// <summary>
        /// 锁孔托盘移动模组
        /// </summary>
        public IMovementModule PalletRotateMovement { get; set; } = null;

        /// <summary>
        /// 锁孔托盘偏移角度
        /// </summary>
        public double PalletRotateRadian { get; set; } = 0;

        /// <summary>
        /// 是内存地图生成的节点
        /// </summary>
        public bool InnerBirth { get; set; } = false;

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public IDecision Clone()
        {
            // The copy starts from constructor defaults, so members not assigned below keep them:
            // MaybeBranchMode is None, PassMovements is a new empty list, PalletRotateMovement,
            // LastPalletRotateMovement and InfoString are null, and ForbiddenGo, InnerBirth,
            // RatioMovement, SwingsRatio and PassMovementsRatioAdded hold their initial values.
            Decision decision = new Decision();
            // A new BaseInfo is built, so setting properties on the copy's Info leaves the
            // original alone; the constructor runs both angles through AngleStd again, and
            // SpecialPathInAngle is not passed on, so the copy's PathInAngle comes from
            // CurPath.InAngle.
            decision.Info = new BaseInfo(this.Info.Dev, this.Info.CurAgvAngle, this.Info.CurPalletAngle, this.Info.CurPath, this.Info.PrevPath);
            // Parent, ForbiddenAngle and RotateMovement are copied as references, so both
            // decisions share those objects.
            decision.Parent = this.Parent;
            decision.TargetWorkAngle = this.TargetWorkAngle;
            decision.FinalRestrictionAngle = this.FinalRestrictionAngle;
            decision.RouteDirection = this.RouteDirection;
            decision.RouteDirectionCollision = this.RouteDirectionCollision;
            decision.ForbiddenAngle = this.ForbiddenAngle;
            decision.RouteDirectionRatio = this.RouteDirectionRatio;
            decision.WorkAngle = this.WorkAngle;
            decision.SimplePaths = this.SimplePaths;
            decision.ForbiddenRotate = this.ForbiddenRotate;
            decision.ForbiddenOffset = this.ForbiddenOffset;
            decision.Action = this.Action;
            decision.DoActionName = this.DoActionName;
            decision.TargetAgvAngle = this.TargetAgvAngle;
            decision.TargetPalletAngle = this.TargetPalletAngle;
            decision.Relation = this.Relation;
            decision.NeedRotate = this.NeedRotate;
            decision.RotateAngle = this.RotateAngle;
            decision.BranchAngle = this.BranchAngle;
            decision.MergeIntoAngle = this.MergeIntoAngle;
            // ToList gives the copy its own list, so adding or removing swings on one decision
            // does not change the other, while the IPathDir items themselves are shared.
            decision.Swings = this.Swings.ToList();
            decision.SwingAngle = this.SwingAngle;
            decision.AgvAngleWithSwing = this.AgvAngleWithSwing;
            decision.AgvPathDiffAngle = this.AgvPathDiffAngle;
            decision.AgvPathDiffAngleWithSwing = this.AgvPathDiffAngleWithSwing;
            decision.RotateMovement = this.RotateMovement;
            decision.CanRoute = this.CanRoute;
            decision.AllowBackward = this.AllowBackward;
            decision.ForbiddenBackward = this.ForbiddenBackward;
            decision.PBSStatus = this.PBSStatus;
            decision.PBSInfo = this.PBSInfo;
            decision.PalletRotateRadian = this.PalletRotateRadian;
            decision.RotateWith = this.RotateWith;
            decision.NeedPalletRotate = this.NeedPalletRotate;
            decision.LastPalletRotateRadian = this.LastPalletRotateRadian;
            decision.LastTargetPalletAngle = this.LastTargetPalletAngle;
            return decision;
        }

        /// <summary>
        /// 转为字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Without a current path the summary is empty; a null PrevPath is tolerated and shown
            // as "?".
            if (this.Info.CurPath == null)
                return "";

            // For example, a previous path entering at mark A and a current path from mark B to
            // mark C give "A-[B]-C, ".
            var pathName = string.Format("{0}-[{1}]-{2}, ",
                this.Info.PrevPath == null ? "?" : this.Info.PrevPath.InStation.Mark,
                this.Info.CurPath.InStation.Mark,
                this.Info.CurPath.OutStation.Mark);

            // Argument 6, the path name, is printed first. Relation C adds no marker, CCW adds [逆]
            // and any other value [顺]. TargetAgvAngle appears only when CanRoute is true,
            // otherwise 未知, and a Center branch prints 岔路:中. Angles are rounded to two decimals,
            // but the pallet rotation is PalletRotateRadian converted by RadianToAngle and
            // TargetPalletAngle is printed unrounded.
            var res = string.Format("{6}{0}{1} 旋角: {2}{3}, 工角:{4}, 目标Agv角:{5}, {7}, 托盘旋角:{8},托盘角度:{9}",
                this.CanRoute ? "成功, " : "失败, ",
                this.TargetWorkAngle != null ? "目标工角" + Math.Round(this.TargetWorkAngle.Value, 2) + ", " : "",
                Math.Round(this.RotateAngle, 2),
                this.Relation == AngleRelation.C ? "" : this.Relation == AngleRelation.CCW ? "[逆]" : "[顺]",
                this.WorkAngle != null ? (object)Math.Round(this.WorkAngle.Value, 2) : "NaN",
                this.CanRoute ? (object)Math.Round(this.TargetAgvAngle, 2) : "未知",
                pathName,
                this.MaybeBranchMode == BranchMode.None ? "" : this.MaybeBranchMode == BranchMode.Center ? "岔路:中, " : this.MaybeBranchMode == BranchMode.Left ? "岔路:左, " : "岔路:右, ",
                GeometryHelper.RadianToAngle(this.PalletRotateRadian),
                this.TargetPalletAngle);
            return res;
        }

        /// <summary>
        /// Cache filled by GetInfoString; while it is null the list has not been built.
        /// </summary>
        public List<(bool, string)> InfoString { get; set; }

        /// <summary>
        /// Builds the list once and stores it in InfoString, so later calls return that same list
        /// even after the decision changes, until InfoString is set back to null. In each tuple,
        /// true marks a movement name and false marks the summary line.
        /// </summary>
        public List<(bool, string)> GetInfoString()
        {
            if (this.InfoString == null)
            {
                InfoString = new List<(bool, string)>();

                // The summary joins only the parts that apply: 可导向 when any swing exists, the
                // rotate angle rounded to one decimal when NeedRotate is set, a left or right
                // branch label (Center shows nothing here, unlike ToString), and the merge angle
                // when DecisionHelper.AngleIsEqual with argument 1 reports it is not equal to 0.
                // If every part is empty, an empty string is still added.
                InfoString.Add(
                    (false, string.Format("{0}{1}{2}{3}",
                    (this.Swings.Count > 0 ? "可导向," : ""),
                    (this.NeedRotate ? "旋角:" + Math.Round(this.RotateAngle, 1) + "," : ""),
                    (this.MaybeBranchMode == BranchMode.None ? "" : this.MaybeBranchMode == BranchMode.Center ? "" : this.MaybeBranchMode == BranchMode.Left ? "岔:左, " : "岔:右, "),
                    (this.MergeIntoAngle != null && DecisionHelper.AngleIsEqual(this.MergeIntoAngle, 0, 1) == false ? "并入角:" + Math.Round(this.MergeIntoAngle.Value, 2) : ""))));

                // Movement names follow in a fixed order: the rotate movement, then the pallet
                // rotate movement, then the pass movements.
                if (this.RotateMovement != null)
                    InfoString.Add((true, this.RotateMovement.Name));

                if (this.PalletRotateMovement != null)
                    InfoString.Add((true, this.PalletRotateMovement.Name));

                if (this.PassMovements.Count > 0)
                {
                    var index = 0;
                    foreach (var movement in this.PassMovements)
                    {
                        // Only the entry at index 0 is added, so at most one pass movement name
                        // appears, however many PassMovements holds.
                        if (index == 0)
                            InfoString.Add((true, movement.Name));
                        index++;
                    }
                }
            }
            return InfoString;
        }

        /// <summary>
        /// Serializes GetInfoString as a JSON array of objects with i1 for the flag and i2 for the
        /// text. For example, a summary plus a rotate movement gives two objects: the first with i1
        /// false, the second with i1 true.
        /// </summary>
        public string GetInfoStringEx()
        {
            var list = GetInfoString();
            JArray jsonArray = new JArray();
            foreach (var item in list)
            {
                jsonArray.Add(new JObject(new JProperty("i1", item.Item1), new JProperty("i2", item.Item2)));
            }
            return jsonArray.ToString();
        }

        /// <summary>
        /// ctor
        /// </summary>
        public Decision()
        {
        }

        /// <summary>
        /// Nests Info's own JSON under "Info" and adds a subset of the result fields; a null
        /// WorkAngle is written as a JSON null.
        /// </summary>
        public JObject ToJsonObject()
        {
            JObject jsonObj = new JObject();
            JObject jsonObjInfo = this.Info.ToJsonObject();
            jsonObj.Add(new JProperty("Info", jsonObjInfo));
            jsonObj.Add(new JProperty("WorkAngle", this.WorkAngle));
            jsonObj.Add(new JProperty("TargetAgvAngle", this.TargetAgvAngle));
            // Action is written as its label from Mapping, so an ActionMode value without a
            // Mapping entry makes the dictionary indexer throw KeyNotFoundException.
            jsonObj.Add(new JProperty("Action", Mapping[this.Action]));
            jsonObj.Add(new JProperty("NeedRotate", this.NeedRotate));
            jsonObj.Add(new JProperty("RotateAngle", this.RotateAngle));
            // PalletRotateRadian is written as stored, whereas ToString first converts it with
            // RadianToAngle.
            jsonObj.Add(new JProperty("PalletRotateRadian", this.PalletRotateRadian));
            jsonObj.Add(new JProperty("TargetPalletAngle", this.TargetPalletAngle));
            return jsonObj;
        }
    }
}
