/*
 * Supports the search that chooses how an AGV moves onto its next path. It keeps a global list of
 * movement modules, offers angle and radian folding helpers, and predicts branches and swings at a
 * station. It also collects a path's restrictions, evaluates them and expands a decision into
 * child search nodes. A caller builds a decision with CreateDecision and then calls Result, which
 * hands non-virtual paths to CheckMovements. CheckMovements applies the active restrictions as
 * flags and runs the swing module with special code 18. It then tries every combination of pallet,
 * rotate and normal modules on clones of the decision, scores each clone that is accepted and adds
 * its child node to the parent collection. Modules must be registered through
 * MovementModuleFactory before CheckMovements runs, since every module is read from the shared
 * MovementModuleGlobal list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonStruct;

namespace DalmeTo;

/// <summary>
/// Stateless extension helpers; the only shared state they touch is
/// MovementModuleGlobal.Instance.Movements and the per-collection path cache.
/// </summary>
public static class DecisionHelper
{
    /// <summary>
    /// Returns null, and registers nothing, when the name is empty or the match delegate is null.
    /// Names are not checked for duplicates, so two calls with the same name register two modules.
    /// CheckMovements sorts modules by Priority in ascending order. Ratio is added to the cost of a
    /// clone whose first passed module is this one, and RatioAdded is summed for special codes 3, 4
    /// and 5.
    /// </summary>
    public static IMovementModule? MovementModuleFactory(string name, int specialCode, ActionMode mode, Func<IDecision, bool> match, int priority = 0, double ratio = 1, double ratioAdded = 0)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (match == null) return null;

        var item = new MovementModule
        {
            Name = name,
            SpecialCode = specialCode,
            Mode = mode,
            Match = match,
            Priority = priority,
            Ratio = ratio,
            RatioAdded = ratioAdded
        };
        // Registration is global, so the module takes part in every later CheckMovements call.
        MovementModuleGlobal.Instance.Movements.Add(item);

        // Returning the module lets a caller chain AddCalc onto this call.
        return item;
    }

    #region 角度处理帮助方法
    /// <summary>
    /// 从新规范角度
    /// </summary>
    /// <param name="_angle"></param>
    /// <returns></returns>
    public static double AngleStd2(this double _angle)
    {
        double angle = _angle;
        // Values above 360 in magnitude are first reduced by GeometryHelper.AngleStd. Smaller
        // values skip that call.
        if (Math.Abs(angle) > 360) angle = GeometryHelper.AngleStd(angle);

        // Folds into about ±180 by one step of 360. For example 270 becomes -90 and -200 becomes
        // 160. Exactly 180 or -180 is not greater than 180, so it is returned unchanged and both
        // signs can come out.
        if (Math.Abs(angle) > 180)
        {
            if (angle < 0) angle += 360; 
            else if (angle > 0) angle -= 360;
        }

        return angle;
    }

    /// <summary>
    /// 角度是否相等
    /// </summary>
    /// <param name="angle1"></param>
    /// <param name="angle2"></param>
    /// <param name="delta"></param>
    /// <returns></returns>
    public static bool AngleIsEqual(this double? angle1, double angle2, double delta = 1)
    {
        // A missing angle never counts as equal.
        if (angle1 == null) return false;

        var a1 = GeometryHelper.AngleStd(angle1.Value);
        var a2 = GeometryHelper.AngleStd(angle2);

        // The difference is folded, so a raw difference of 359.5 becomes -0.5 and passes the
        // default delta of 1.
        var diff = AngleStd2(a1 - a2);

        // The bound is inclusive: a difference of exactly delta still counts as equal.
        if (Math.Abs(diff) <= delta) return true;
        else return false;
    }

    /// <summary>
    /// 约束精确进入的角度
    /// </summary>
    /// <param name="decision"></param>
    /// <param name="workAngle">载物器实际角度与AGV朝向差</param>
    /// <returns></returns>
    public static double? GetMegerIntoAngle(this IDecision decision, double workAngle)
    {
        // Worked example: PathInAngle 90, CurAgvAngle 0 and workAngle 0 give 90, while a raw 270
        // folds to -90. The result is the same formula as GetRotateAngle, with no SupportRotate
        // check.
        var angle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;

        return angle.AngleStd2();
    }

    /// <summary>
    /// 完成选路条件的旋转角度
    /// </summary>
    /// <param name="decision"></param>
    /// <param name="workAngle">载物器实际角度与AGV朝向差</param>
    /// <returns></returns>
    public static double? GetRotateAngle(this IDecision decision, double workAngle)
    {
        // A device that cannot rotate gets null instead of an angle.
        if (!decision.Info.Dev.SupportRotate) return null;

        var angle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;

        return angle.AngleStd2();
    }

    /// <summary>
    /// 让小车以选路条件的精确角度进入目标路径，传入载物器实际角度与AGV方向的夹角，传入目标顺时针还是逆时针旋转
    /// </summary>
    /// <param name="decision"></param>
    /// <param name="workAngle">载物器实际角度与AGV方向的夹角</param>
    /// <param name="clockwise">默认自动，1顺时针(+)，2逆时针(-)</param>
    /// <returns></returns>
    public static double? GetRotate(this IDecision decision, double workAngle, RotateDirectionEnum clockwise = RotateDirectionEnum.Auto)
    {
        // Returns null before writing anything to the decision when the device cannot rotate.
        // Otherwise RotateAngle and Relation are always overwritten.
        if (!decision.Info.Dev.SupportRotate) return null;

        double angle = 0;
        var curPath = decision?.Info?.CurPath?.Path;

        // A clockwise setting on either the in-station or the current path forces the clockwise
        // branch. This holds even if the other one says counter-clockwise, because this test comes
        // first.
        if (decision?.Info?.CurPath?.InStation?.RotateDirection == RotateDirectionEnum.顺时针
            || (curPath != null && curPath.RotateDirection == RotateDirectionEnum.顺时针))
        {
            angle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
            angle = angle.AngleStd2();
            // Forces a non-negative turn. For example a folded -90 becomes 270, which is the long
            // way round clockwise.
            if (angle < 0) angle += 360;
        }
        else if (decision?.Info?.CurPath?.InStation?.RotateDirection == RotateDirectionEnum.逆时针
            || (curPath != null && curPath.RotateDirection == RotateDirectionEnum.逆时针))
        {
            angle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
            angle = angle.AngleStd2();
            // Forces a non-positive turn. For example a folded 90 becomes -270.
            if (angle > 0) angle -= 360;
        }
        else
        {
            // The clockwise argument is consulted only when neither the station nor the path fixes
            // a direction. Auto keeps the shortest folded turn.
            if (clockwise == RotateDirectionEnum.Auto)
            {
                angle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
                angle = angle.AngleStd2();
            }
            else if (clockwise == RotateDirectionEnum.顺时针)
            {
                angle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
                angle = angle.AngleStd2();
                if (angle < 0) angle += 360;
            }
            else if (clockwise == RotateDirectionEnum.逆时针)
            {
                angle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
                angle = angle.AngleStd2();
                if (angle > 0) angle -= 360;
            }
        }

        // Records the sign of the turn as Big, Small or Equal, and stores the angle itself, on the
        // decision for later matchers and for the duplicate check in CheckMovements.
        if (angle > 0) decision.Relation = GeometryHelper.AngleRelation.Big;
        else if (angle < 0) decision.Relation = GeometryHelper.AngleRelation.Small;
        else if (angle == 0) decision.Relation = GeometryHelper.AngleRelation.Equal;
        decision.RotateAngle = angle;

        return angle;
    }
    #endregion

    #region 交点分析

    /// <summary>
    /// 预测是分叉，还是通过
    /// </summary>
    /// <param name="decision"></param>
    /// <returns></returns>
    public static BranchMode GetMaybeBranch(this IDecision? decision)
    {
        // Null decisions and stations with at most two path entries (SimplePaths, set in Result)
        // are never treated as branch points.
        if (decision == null) return BranchMode.None;
        if (decision.SimplePaths) return BranchMode.None; // 单行进交出（直达）

        // 计算相同方向程度
        if (decision.Info.PrevPath != null)
        {
            // Each heading is the direction from a path's in-station position to its out-station
            // position, converted to degrees.
            var angle1 = GeometryHelper.RadianToAngle(GeometryHelper.Radian(decision.Info.PrevPath.InStation.Position, decision.Info.PrevPath.OutStation.Position, 0));
            var angle2 = GeometryHelper.RadianToAngle(GeometryHelper.Radian(decision.Info.CurPath.InStation.Position, decision.Info.CurPath.OutStation.Position, 0));

            var diff = (angle1 - angle2).AngleStd2();
            // A turn under 10 degrees from the previous path counts as going straight through. For
            // example headings 85 and 92 give a difference of -7.
            if (Math.Abs(diff) < 10) return BranchMode.Through;
        }

        // Collects the in-station's paths whose heading lies within 90 degrees (inclusive) of the
        // current path's heading. Entries lacking either station are skipped.
        var pathWithThisDirection = new List<(double Angle, IOnPathInfo Path)>();
        decision.Info.CurPath.InStation.PathInfos.Foreach(path =>
        {
            if (path.OutStation == null || path.InStation == null) return false;

            var entryAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(path.InStation.Position!, path.OutStation.Position!, 0));
            var entryAngleStd = entryAngle.AngleStd();

            // The current path's heading is the same for every entry; it is the reference each
            // candidate is compared with.
            var agvAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(decision.Info.CurPath.InStation.Position, decision.Info.CurPath.OutStation.Position, 0));

            var diff = (agvAngle - entryAngleStd).AngleStd2();

            // The stored angle is folded to about ±180 so that ascending order runs from one side
            // of the current heading to the other.
            if (Math.Abs(diff) <= 90) pathWithThisDirection.Add((entryAngleStd.AngleStd2(), path));

            return false;
        });

        // 按角度排序
        pathWithThisDirection = pathWithThisDirection.OrderBy(x => x.Angle).ToList();

        // 检查数量，1条就忽略（可以认为没有分支）
        if (pathWithThisDirection.Count > 1)
        {
            // 只做记录，分叉是可以完成转向的点，通过是两路径几乎在一条线上的点
            var item = pathWithThisDirection.Where(x => x.Path.Path == decision.Info.CurPath.Path).FirstOrDefault();
            // The position of the current path in the sorted candidates decides the result. For
            // example, with candidates at -30, 0 and 40 and the current path at -30, the index is
            // 0 and BranchLeft is returned. The last index gives BranchRight, a middle one gives
            // Through, and a current path missing from the list gives None.
            var lastIdx = pathWithThisDirection.IndexOf(item);

            if (lastIdx == -1) return BranchMode.None;
            else if (lastIdx == 0) return BranchMode.BranchLeft;
            else if (lastIdx == pathWithThisDirection.Count - 1) return BranchMode.BranchRight;

            // A single candidate, or a middle position, is reported as Through.
            return BranchMode.Through;
        }
        else return BranchMode.Through;
    }

    /// <summary>
    /// 角度是否相等
    /// </summary>
    /// <param name="angle1"></param>
    /// <param name="angle2"></param>
    /// <param name="delta"></param>
    /// <returns></returns>
    public static bool AngleIsEqual(this double angle1, double angle2, double delta = 1)
    {
        // Same comparison as the nullable overload without the null check; IsInForbiddenAngle and
        // NeedSwing use this one.
        var a1 = GeometryHelper.AngleStd(angle1);
        var a2 = GeometryHelper.AngleStd(angle2);

        var diff = AngleStd2(a1 - a2);

        if (Math.Abs(diff) <= delta) return true;
        else return false;
    }
    #endregion

    #region 弧度处理帮助方法
    /// <summary>
    /// 从新范围角度
    /// </summary>
    /// <param name="_radian"></param>
    /// <returns></returns>
    public static double RadianStd2(this double _radian)
    {
        double radian = _radian;
        // Radian counterpart of AngleStd2: values beyond 2π are reduced by
        // GeometryHelper.RadianStd first.
        if (Math.Abs(radian) > 2 * Math.PI) radian = GeometryHelper.RadianStd(radian);

        // Folds by one step of 2π. For example 3π/2 becomes -π/2, and exactly ±π is left
        // unchanged.
        if (Math.Abs(radian) > Math.PI)
        {
            if (radian < 0) radian += 2 * Math.PI;
            else if (radian > 0) radian -= 2 * Math.PI;
        }

        return radian;
    }
    #endregion

    #region 角度约束处理相关方法

    public static bool IsInForbiddenAngle(this List<double> angles, double targetAngle)
    {
        // A null or empty list forbids nothing.
        if (angles == null || angles.Count == 0) return false;
        // True when any listed angle is within the default 1 degree of the target, measured after
        // folding.
        return angles.Where(x => x.AngleIsEqual(targetAngle)).Any();
    }

    /// <summary>
    /// 追加计算逻辑（整个项目逻辑合并成一个的解决方案）
    /// </summary>
    /// <param name="movement"></param>
    /// <param name="calc"></param>
    public static IMovementModule? AddCalc(this IMovementModule? movement, Action<IDecision> calc)
    {
        // A null module passes straight through, so chaining onto a failed MovementModuleFactory
        // call is harmless.
        if (movement == null) return null;
        // Replaces any earlier Calc rather than adding to it.
        movement.Calc = calc;
        return movement;
    }
    #endregion

    #region 约束检查
    /// <summary>
    /// Global restrictions answer with their Enable flag alone. Local ones are first offered to the
    /// device and then to any connected test-routing handler.
    /// </summary>
    public static bool CheckRestriction(this IDecision decision, (ModeType ModePath, IRestriction Restriction) x)
    {
        // Starts as false, so a local restriction with no device veto and no handler evaluates to
        // false.
        bool? debug = false;
        // 全局判定输出真，本地进入公共方法判断
        if (x.Restriction.Global) return x.Restriction.Enable;
        else
        {
            // 如果自身设备已经拦住了，就后面所有小逻辑构成都为STOP了
            if (decision != null && decision.Info != null)
            {
                var agv = decision.Info.Dev as IAgv;
                // If the AGV's own DecisionRestriction reports the named restriction for this
                // info, the restriction applies and the handler is not consulted.
                if (agv.DecisionRestriction(x.Restriction.Name, decision.Info)) return true;
            }

            // 触发事件调用
            var handlerConnected = x.Restriction.TestRoutingEventConnectted();
            // The handler's answer is returned; a null answer counts as false.
            if (handlerConnected)
            {
                debug = x.Restriction.OnTestRouting(
                    decision?.Parent?.Parent?.Agv?.SrcMarkId,
                    decision?.Parent?.Parent?.Agv?.DstMarkId,
                    decision?.Info?.PrevPath?.InStation?.Mark,
                    decision?.Info?.CurPath?.InStation?.Mark,
                    decision?.Info?.PrevPath?.Path?.DefaultName,
                    decision?.Info?.CurPath?.Path?.DefaultName,
                    decision?.Info?.Dev as IAgv, (decision?.Info?.CurAgvAngle).Value);
                return debug.HasValue && debug.Value;
            }
            else return debug.HasValue && debug.Value;
        }
    }

    /// <summary>
    /// Restriction-only variant: a global restriction returns its Enable flag, and every local one
    /// returns false because no decision is available to test it against.
    /// </summary>
    public static bool CheckRestriction(this IRestriction restriction)
    {
        // 全局判定输出真，本地进入公共方法判断
        if (restriction.Global) return restriction.Enable;

        return false;
    }
    #endregion

    #region 摇摆判定
    /// <summary>
    /// 判定是否需要摇摆
    /// </summary>
    /// <param name="decision"></param>
    /// <returns></returns>
    public static bool NeedSwing(this IDecision decision)
    {
        // Swinging is considered only when a previous path exists and the in-station has more than
        // two path entries.
        if (decision.Info.PrevPath != null && !decision.SimplePaths)   // 是否不是单路径（载物点单向通过）
        {
            var pAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(decision.Info.PrevPath.InStation.Position, decision.Info.PrevPath.OutStation.Position, 0));
            var cAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(decision.Info.CurPath.InStation.Position, decision.Info.CurPath.OutStation.Position, 0));

            // Signed turn from the previous heading to the current one, folded. For example
            // previous 0 and current 90 give 90.
            var subAngle = cAngle - pAngle;
            subAngle = subAngle.AngleStd2();

            // A swing is needed when the two paths differ and the turn is neither about 0 nor
            // about 180 (within 1 degree). The turn must also be below 180 minus half the device's
            // MaxTurnAngle. For example, a MaxTurnAngle of 60 gives a limit of 150, so a 90-degree
            // turn needs a swing and a 160-degree turn does not.
            if (decision.Info.PrevPath != decision.Info.CurPath               // 上个路径和当前路径不是同一个
                 && !Math.Abs(subAngle).AngleIsEqual(180)                     // 上个路径不是当前路径延长线（并非180度方向）
                 && !Math.Abs(subAngle).AngleIsEqual(0)                       // 上个路径不是当前路径延长线（并非相同路径）
            // 小车的最大拐弯角度大于两个相邻路径的差值
                 && Math.Abs(subAngle) < 180 - decision.Info.Dev.MaxTurnAngle / 2
                )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gathers restrictions in a fixed order, path first, then in-station, then out-station, each
    /// tagged with its ModeType. CheckMovements uses the tag to decide which restriction kinds
    /// count.
    /// </summary>
    public static List<(ModeType Mode, IRestriction Restriction)> GetRestriction(this IDecision decision)
    {
        var result = new List<(ModeType Mode, IRestriction Restriction)>();

        if (((ICanRestrictionDevive)decision.Info.CurPath.Path).Restrictions.Count > 0)
        {
            ((ICanRestrictionDevive)decision.Info.CurPath.Path).Restrictions.Foreach(restriction =>
            {
                result.Add((ModeType.Path, restriction));
            });
        }

        // With the null-conditional, a missing in-station gives a null count, the test is false,
        // and that station adds nothing.
        if (((ICanRestrictionDevive)decision.Info.CurPath.InStation)?.Restrictions.Count > 0)
        {
            ((ICanRestrictionDevive)decision.Info.CurPath.InStation)?.Restrictions.Foreach(restriction =>
            {
                result.Add((ModeType.InStation, restriction));
            });
        }

        // Out-station restrictions are tagged OutStation; only AdditionAngleRestriction in
        // CheckMovements is limited to this tag.
        if (((ICanRestrictionDevive)decision.Info.CurPath.OutStation)?.Restrictions.Count > 0)
        {
            ((ICanRestrictionDevive)decision.Info.CurPath.OutStation)?.Restrictions.Foreach(restriction =>
            {
                result.Add((ModeType.OutStation, restriction));
            });
        }

        return result;
    }

    /// <summary>
    /// Same as GetRestriction but limited to the current in-station's restrictions.
    /// </summary>
    public static List<(ModeType Mode, IRestriction Restriction)> GetRestrictionFromInStation(this IDecision decision)
    {
        var result = new List<(ModeType Mode, IRestriction Restriction)>();

        if (((ICanRestrictionDevive)decision.Info.CurPath.InStation)?.Restrictions.Count > 0)
        {
            ((ICanRestrictionDevive)decision.Info.CurPath.InStation)?.Restrictions.Foreach(restriction =>
            {
                result.Add((ModeType.InStation, restriction));
            });
        }

        return result;
    }
    #endregion

    #region 摇摆计算
    /// <summary>
    /// 是否所有通过
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    public static bool PathInfoProcess(this IOnPathInfo x, IDecision decision, IStation inStation)
    {
        // 进站角度和下一个路径进入角度的差
        double? pathEnterAngle = PathAngleWithEnter(x.Path, inStation);
        // Both headings of the candidate path are taken at the in-station: the heading when
        // entering it and the heading when coming back out of it.
        double? pathExitAngle = PathAngleWithExit(x.Path, inStation);

        // Fails when the station is not on the candidate path or the path lacks the needed point
        // radian.
        if (pathEnterAngle == null || pathExitAngle == null) return false;

        // Uses the second element of StdDiff2Angle as the turn size. Both the turn from the
        // previous path into the candidate and the turn from the candidate back onto the current
        // path are measured.
        var turnInAngle = GeometryHelper.StdDiff2Angle(decision.Info.PrevPath.OutAngle, pathEnterAngle.Value).Item2;
        var turnBackAngle = GeometryHelper.StdDiff2Angle(pathExitAngle.Value, decision.Info.CurPath.InAngle).Item2;

        // Both turns must be strictly smaller than the device's MaxTurnAngle.
        return turnInAngle < decision.Info.Dev.MaxTurnAngle && turnBackAngle < decision.Info.Dev.MaxTurnAngle;
    }

    /// <summary>
    /// 获取从某个站点进入当前路径的终点的方向角
    /// </summary>
    /// <param name="path"></param>
    /// <param name="from"></param>
    /// <returns></returns>
    public static double? PathAngleWithEnter(this IPath path, IStation from)
    {
        // Station entries are matched by reference. Only the first entry for the station is used.
        var PathStationWithMark = path.StationInfos.Where(x => x.Station == from).FirstOrDefault();
        if (PathStationWithMark == null) return null;

        // At the path's start the start-point heading is returned as is. At its end the end-point
        // heading plus 180 is returned, unfolded, so the result can exceed 360.
        if (PathStationWithMark.RelationType == RelationTypeEnum.Start && path.StartPointRadian != null) return GeometryHelper.RadianToAngle(path.StartPointRadian.Value);
        else if (PathStationWithMark.RelationType == RelationTypeEnum.End && path.EndPointRadian != null) return GeometryHelper.RadianToAngle(path.EndPointRadian.Value) + 180;

        return null;
    }

    /// <summary>
    /// 获取从某个站点离开当前路径的起点的方向角
    /// </summary>
    /// <param name="path"></param>
    /// <param name="from"></param>
    /// <returns></returns>
    public static double? PathAngleWithExit(this IPath path, IStation from)
    {
        // Mirror of PathAngleWithEnter: the start side gets the extra 180 and the end side does
        // not.
        var PathStationWithMark = path.StationInfos.Where(x => x.Station == from).FirstOrDefault();
        if (PathStationWithMark == null) return null;

        // Leaving through the start runs opposite to the start-point heading, hence the added 180.
        if (PathStationWithMark.RelationType == RelationTypeEnum.Start && path.StartPointRadian != null) return GeometryHelper.RadianToAngle(path.StartPointRadian.Value) + 180;
        else if (PathStationWithMark.RelationType == RelationTypeEnum.End && path.EndPointRadian != null) return GeometryHelper.RadianToAngle(path.EndPointRadian.Value);

        return null;
    }

    /// <summary>
    /// 摇摆判定
    /// </summary>
    /// <param name="decision"></param>
    /// <returns></returns>
    public static (bool suc, List<IPathDir> swings) Swing(this IDecision decision)
    {
        // Candidates are the in-station's other paths, excluding both the previous and the current
        // path. PrevPath is dereferenced, so it must be set, as NeedSwing ensures.
        var noTurnPath = decision.Info.CurPath.InStation.PathInfos.WhereToList(x => x.Path != decision.Info.PrevPath.Path && x.Path != decision.Info.CurPath.Path);

        // Keeps candidates where both turns fit the device's MaxTurnAngle, then picks the one
        // whose entry heading is closest to the AGV's current angle. The non-null assertion holds
        // because PathInfoProcess already rejected candidates without an entry angle.
        var swingInPath = noTurnPath.Where(x => x.PathInfoProcess(decision, decision.Info.CurPath.InStation))
        .OrderBy(x => GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, PathAngleWithEnter(x.Path, decision.Info.CurPath.InStation)!.Value).Item2)
        .FirstOrDefault();

        if (swingInPath != null)
        {
            // To drives onto the swing path from the end that touches the station, and Back
            // returns from the opposite end.
            PathDir To = new PathDir(
                    swingInPath.RelationType == RelationTypeEnum.Start ? InFromEnum.Start : InFromEnum.End,
                    swingInPath.Path);
            PathDir Back = new PathDir(
                    swingInPath.RelationType == RelationTypeEnum.Start ? InFromEnum.End : InFromEnum.Start,
                    swingInPath.Path);

            // Swing angle is the folded turn from the previous path's exit to the swing path's
            // entry. For example 120 minus 30 gives 90.
            var swingAngle = To.InAngle - decision.Info.PrevPath.OutAngle;
            swingAngle = swingAngle.AngleStd2();

            decision.SwingAngle = swingAngle;
            // This heading is the AGV angle after the swing; CheckMovements uses it for
            // AgvPathDiffAngleWithSwing.
            decision.AgvAngleWithSwing = decision.Info.CurAgvAngle + decision.SwingAngle.Value;

            return (true, new List<IPathDir> { To, Back });
        }
        // On failure the list is null, not empty.
        return (false, null);
    }
    #endregion

    #region decision相关
    /// <summary>
    /// Only builds the decision and its BaseInfo; no module is evaluated until Result is called.
    /// </summary>
    public static IDecision CreateDecision(ViViItem parent, IMoveableDev dev, double curAgvAngle, double curPalletAngle, IPathDir curPath, IPathDir prevPath)
    {
        var decision = new Decision();
        decision.Parent = parent;
        decision.Info = new BaseInfo(dev, curAgvAngle, curPalletAngle, curPath, prevPath);

        return decision;
    }

    public static bool Result(this IDecision decision)
    {
        // SimplePaths must be set before modules run, since GetMaybeBranch and NeedSwing read it.
        // A missing in-station gives a null comparison and therefore false.
        decision.SimplePaths = decision.Info?.CurPath?.InStation?.PathInfos.Count <= 2;
        // Virtual paths skip every restriction and module and are always routable.
        if (decision?.Info?.CurPath?.Path?.IsVirtual == true)
        {
            decision.CanRoute = true;
            return true;
        }
        else return CheckMovements(decision);
    }

    /// <summary>
    /// 执行搜索
    /// </summary>
    /// <param name="decision"></param>
    /// <returns></returns>
    public static bool CheckMovements(this IDecision decision)
    {
        // Folded difference between path entry and AGV heading. For example PathInAngle 90 and
        // CurAgvAngle 350 give -260, which folds to 100.
        var agvPath = decision.Info.PathInAngle - decision.Info.CurAgvAngle;
        decision.AgvPathDiffAngle = agvPath.AngleStd2();

        IAgv? agv = null;
        if (decision != null && decision?.Info != null)
        {
            agv = decision?.Info.Dev as IAgv;
            // The AGV is told about the decision before restrictions are evaluated.
            agv.CreateDecisionEventFun(decision);
        }

        // 解构所有约束条件
        var restrictions = decision.GetRestriction().Where(x => decision.CheckRestriction(x)).ToList();

        // 如果有任务角度 约束生效会把角度获取出来，之后直接通过计算的形式，直接给出目标旋转角度，后续只查找运动模块组合
        var targetWorkAngleRestrictions = restrictions.Where(x => x.Restriction is WorkTrueAngleRestriction).Select(x => x.Restriction).Cast<WorkTrueAngleRestriction>().ToList();
        if (targetWorkAngleRestrictions.Count > 0)
        {
            // Ordering by a boolean puts false first, so a restriction whose owner is not a
            // station wins over a station-owned one.
            var item = targetWorkAngleRestrictions.OrderBy(x => x.Owner is IStation).FirstOrDefault();

            // 约束期望角度=路径进入角度-真实期望角度
            decision.TargetWorkAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - item.WorkTrueAngle);
        }

        // 拿到很多禁止角度约束，解构约束条件
        var forbiddenAngle = restrictions.Where(x => x.Restriction is ForbiddenAngleRestriction)
                                            .Select(x => x.Restriction).Cast<ForbiddenAngleRestriction>().ToList();
        // 使用禁止角度的条件
        if (targetWorkAngleRestrictions.Count == 0 && forbiddenAngle.Count > 0)
        {
            decision.ForbiddenAngle = forbiddenAngle.Select(x => x.ForbiddenAngle).ToList();
        }

        // Rotation is forbidden only by in-station restrictions, while offset and go are forbidden
        // only by path restrictions.
        if (restrictions.Any(x => x.Mode == ModeType.InStation && x.Restriction is ForbiddenRotateRestriction)) decision.ForbiddenRotate = true;
        if (restrictions.Any(x => x.Mode == ModeType.Path && x.Restriction is ForbiddenOffsetRestriction)) decision.ForbiddenOffset = true;
        if (restrictions.Any(x => x.Mode == ModeType.Path && x.Restriction is ForbiddenGoRestriction)) decision.ForbiddenGo = true;

        // 如果禁止前进，立即停，不用执行搜索了。
        if (decision.ForbiddenGo)
        {
            // A forbidden path ends the search before any module is tried.
            decision.CanRoute = false;
            return false;
        }

        // 是否有角度添加的约束
        var additionAngleRestrictions = restrictions.Where(x => x.Mode == ModeType.OutStation && x.Restriction is AdditionAngleRestriction).Select(x => x.Restriction).Cast<AdditionAngleRestriction>().ToList();
        if (additionAngleRestrictions.Count > 0)
        {
            var item = additionAngleRestrictions.FirstOrDefault();
            decision.FinalRestrictionAngle = item.AdditionAngle;
        }

        #region 可以自由选择路径的约束，包含路径方向角约束

        // 预期角调整 RouteDirectionRestriction
        var routeDirectionRestrictions = restrictions.Where(x => x.Restriction is RouteDirectionRestriction).Select(x => x.Restriction).Cast<RouteDirectionRestriction>().ToList();
        if (routeDirectionRestrictions.Count > 0)
        {
            var item = routeDirectionRestrictions.FirstOrDefault();

            // Worked example: in-angle 0 with a required direction of 180 gives 180, which is
            // above 90. That sets RouteDirectionCollision, while a required 45 is ignored.
            var intoAngle = decision.Info.CurPath.InAngle; //remove 路径进入角度
            var expectAngle = item.RouteDirection; //remove 规定进入角度
            var moveAngle = expectAngle - intoAngle; //remove 期望旋转角度
            var moveAngleStd = moveAngle.AngleStd2(); //remove 负小于180，正大于180
            // The required direction is recorded only when it differs from the path entry by more
            // than 90 degrees.
            if (Math.Abs(moveAngleStd) > 90)
            {
                decision.RouteDirection = item.RouteDirection;
                decision.RouteDirectionRatio = item.RouteDirectionRatio;
                decision.RouteDirectionCollision = true;
            }
        }

        // 强制允许后退
        var allowBackwardRestrictions = restrictions.Where(x => x.Mode == ModeType.Path && x.Restriction is AllowBackwardRestriction).Select(x => x.Restriction).Cast<AllowBackwardRestriction>().ToList();
        // Allowing backward comes only from path restrictions, whereas forbidding backward accepts
        // any mode.
        if (allowBackwardRestrictions.Count > 0) decision.AllowBackward = true;

        // 强制禁止后退
        var forbiddenBackwardRestrictions = restrictions.Where(x => x.Restriction is ForbiddenBackwardRestriction).Select(x => x.Restriction).Cast<ForbiddenBackwardRestriction>().ToList();
        if (forbiddenBackwardRestrictions.Count > 0) decision.ForbiddenBackward = true;
        #endregion

        #region 约束规则，PBS区预约
        var pbs = restrictions.Where(x => x.Mode == ModeType.Path && x.Restriction is OnOffPBSRestriction).Select(x => x.Restriction).Cast<OnOffPBSRestriction>().ToList();
        if (pbs.Count > 0)
        {
            // Only the first PBS restriction's area and on/off state are used.
            decision.PBSInfo = pbs.FirstOrDefault().PBSArea;
            decision.PBSStatus = pbs.FirstOrDefault().OnOff;
        }
        #endregion

        // The module with special code 18 is not a candidate movement. Its Match is run once for
        // its effect on decision.Swings, and it is excluded from the main loop.
        var swingMovement = MovementModuleGlobal.Instance.Movements.Where(x => x.SpecialCode == 18).FirstOrDefault();
        if (swingMovement != null)
        {
            swingMovement.Match.Invoke(decision);
            // 如果存在摇摆列表，那么进行下一个角度的计算
            if (decision.Swings.Count > 0)
            {
                // With swings present, a second path difference is computed from the post-swing
                // AGV heading.
                var pathDiffAngle = decision.Info.PathInAngle - decision.AgvAngleWithSwing;
                decision.AgvPathDiffAngleWithSwing = pathDiffAngle.AngleStd2();
            }
        }

        //remove 按运动规则优先级进行排序
        var movements = MovementModuleGlobal.Instance.Movements.OrderBy(x => x.Priority).Where(x => x.SpecialCode != 18).ToList();

        #region 对自旋装置进行处理
        // The untouched AGV angle is kept as the base for every clone's rotated heading.
        var CurAgvAngle = decision.Info.CurAgvAngle;
        // 默认状况下，目标角为自转角
        decision.TargetPalletAngle = decision.Info.CurPalletAngle;

        List<IMovementModule> palletMovements = new List<IMovementModule>();

        // 自转只能，把小车此时现有的角度自动转化到对应角度
        if (!CargoHelper.IsEmpty(agv) && agv.EnablePalletRotateWithDetect)
            palletMovements = movements.Where(x => x.Mode == ActionMode.Pallet).ToList();
        #endregion

        List<IMovementModule> rotateMovements = new();

        // Rotate modules are pre-filtered against the original decision and matched again on each
        // clone.
        var rotateMovementsTemp = movements.Where(x => x.Mode == ActionMode.Rotate).ToList();
        foreach (var item in rotateMovementsTemp)
        {
            if (item.Match.Invoke(decision))
                rotateMovements.Add(item);
        }

        var normalMovement = movements.Where(x => x.Mode != ActionMode.Rotate && x.Mode != ActionMode.Pallet).ToList();


        var list = new List<IDecision>();
        var palletIdx = 0;
        var rotateI = 0;
        IMovementModule? palletMovement = null;
        IMovementModule? rotateMovement = null;
        // The do-while loops run at least once even with no pallet or rotate modules, and those
        // variables then stay null. Evaluations number max(1,P) × max(1,R) × N. For example 2
        // pallet, 0 rotate and 5 normal modules give 10.
        do
        {
            if (palletMovements.Count > 0) palletMovement = palletMovements[palletIdx];
            rotateI = 0;
            do
            {
                if (rotateMovements.Count > 0) rotateMovement = rotateMovements[rotateI];
                IDecision? decisionClone = null;
                foreach (var movement in normalMovement)
                {
                    (decisionClone as IDisposable)?.Dispose();
                    // Each normal module works on a fresh clone, so one module's matching never
                    // sees another's changes.
                    decisionClone = decision.Clone();

                    // 对转角或载货角进行约束
                    bool rotated = false;
                    if (rotateMovement != null)
                    {
                        var orginalTargetWorkAngle = decisionClone.TargetWorkAngle;
                        if (orginalTargetWorkAngle == null)
                        {
                            // Without a work-angle target, a temporary one is derived from the
                            // literal module name so the rotate module can compute against it. It
                            // is cleared again after the movement matches.
                            if (movement.Name == "左漂移") decisionClone.TargetWorkAngle = -90;
                            if (movement.Name == "右漂移") decisionClone.TargetWorkAngle = 90;
                            if (movement.Name == "正向行驶") decisionClone.TargetWorkAngle = 0;
                            if (movement.Name == "反向行驶") decisionClone.TargetWorkAngle = 180;
                        }

                        // 需要垫上即将要进行的动作
                        if (rotateMovement.Match.Invoke(decisionClone))
                        {
                            // The rotate Calc runs only if the rotate module also matches this
                            // clone.
                            rotateMovement.Calc.Invoke(decisionClone);

                            rotated = true;
                        }

                        bool result = movement.Match.Invoke(decisionClone);
                        if (!result)
                        {
                            // A movement that does not match this clone is skipped.
                            continue;
                        }

                        if (orginalTargetWorkAngle == null)
                            decisionClone.TargetWorkAngle = null;

                    }
                    else
                    {
                        bool result = movement.Match.Invoke(decisionClone);
                        if (!result)
                            continue;
                    }

                    // Rotations of 5 degrees or less are not applied. For example a RotateAngle of
                    // 3 leaves the heading alone and sets NeedRotate to false.
                    if (rotated && Math.Abs(decisionClone.RotateAngle) > 5)
                    {
                        decisionClone.RotateMovement = rotateMovement;
                        // Worked example: base 0 with a rotation of 90 and PathInAngle 90 gives a
                        // new AgvPathDiffAngle of 0.
                        decisionClone.Info.CurAgvAngle = CurAgvAngle + decisionClone.RotateAngle;
                        decisionClone.AgvPathDiffAngle = (decisionClone.Info.PathInAngle - decisionClone.Info.CurAgvAngle).AngleStd2();
                    }
                    else decisionClone.NeedRotate = false;

                    var child = decisionClone.Parent;
                    var parent = child.Parent;

                    // The search node is cloned one level deeper and attached to the clone,
                    // leaving the original node unchanged for the next module.
                    var childClone = child.Clone();
                    decisionClone.Parent = childClone;
                    childClone.Depth = child.Depth + 1;

                    // 执行运动模块中的Calc，或者是原有decision的Calc方法
                    if (movement.Calc != null) movement.Calc.Invoke(decisionClone);
                    if (palletMovement != null && palletMovement.Match(decisionClone))
                    {
                        palletMovement.Calc.Invoke(decisionClone);
                        decisionClone.PalletRotateMovement = palletMovement;
                    }

                    //正是使用了一套不处理角度的运动模块，我们需要添加一个计算角度的逻辑

                    /* 优化目的：计算从当前指针到路径，进入其他站点方向与目标方向的夹角，--这个夹角，预期实现是为了在当前路径，但是前一个路径方向角不确认的情况下 */
                    if (decisionClone.WorkAngle != null)
                    {
                        // 获取Path（固有对象） 本次更改为参数传入
                        IPath? path = null;
                        if (agv != null)
                            path = agv.GetCachePath(parent, childClone);

                        if (path != null)
                        {
                            // 如果自转垫动运动模块对象存在，将原来目标的自转设置成存在的状态，前面的底盘角度计算也会继续按照一个正常的作业角度进行返回
                            // 在执行路径选择时，实际目标角的计算将会按照期望角来计算，那样会保证在之前的路线上目标角一直有效，方便下级AGV的获取
                            if (palletMovement != null) MovementModuleGlobal.Instance.PalletInAngle(decisionClone);

                            // Example: OutAngle 90 and WorkAngle 90 pass 0 to AngleStd.
                            decisionClone.TargetAgvAngle = GeometryHelper.AngleStd(decisionClone.Info.CurPath.OutAngle - decisionClone.WorkAngle.Value);
                            decisionClone.CanRoute = true;

                            if (palletMovement == null)
                            {
                                // Without a pallet module, the pallet is assumed to sit 90 degrees
                                // from the AGV, both now and at the target.
                                decisionClone.Info.CurPalletAngle = decisionClone.Info.CurAgvAngle + 90;
                                decisionClone.TargetPalletAngle = decisionClone.TargetAgvAngle + 90;
                            }

                            var pathDir = path.GetPathDir(childClone);
                            if (pathDir != null) pathDir.HopeDistanceCalc(childClone);

                            // Order matters: the normal module comes first, because only the first
                            // entry's Ratio is charged below.
                            decisionClone.PassMovements.Add(movement);
                            if (rotateMovement != null && rotated && Math.Abs(decisionClone.RotateAngle) > 5)
                                decisionClone.PassMovements.Add(rotateMovement);
                            if (palletMovement != null)
                                decisionClone.PassMovements.Add(palletMovement);

                            // Skips a clone whose angles, relation, pallet and branch results
                            // match an already accepted candidate, so equivalent module
                            // combinations add one child only.
                            if (list.Any(x => x.RotateAngle == decisionClone.RotateAngle && x.Relation == decisionClone.Relation && x.RotateWith == decisionClone.RotateWith && x.PalletRotateRadian == decisionClone.PalletRotateRadian &&
                            x.TargetPalletAngle == decisionClone.TargetPalletAngle && x.TargetWorkAngle == decisionClone.TargetWorkAngle && x.MaybeBranchMode == decisionClone.MaybeBranchMode && x.WorkAngle == decisionClone.WorkAngle))
                                continue;

                            // The child node's own Calc decides acceptance; rejected clones are
                            // disposed.
                            if (childClone.Calc(parent, null, pathDir, decisionClone, childClone.LastIndex, childClone.Index))
                            {
                                /// 计算代价= 拐弯 + 自旋转 + 单纯动作

                                /// 评估原则：动作的代价
                                /// 动作越少越好；

                                if (decisionClone.Info.Dev != null)
                                {
                                    var v = decisionClone.Info.Dev as IAgv;

                                    // With an OffsetRatio other than 1, any passed module with
                                    // code 3, 4 or 5 adds OffsetRatio once. Otherwise the
                                    // RatioAdded values of those modules are summed.
                                    if (v != null && v.OffsetRatio != 1)
                                    {
                                        // 只作简单动作
                                        if (decisionClone.PassMovements.Any(x => x.SpecialCode == 3 || x.SpecialCode == 4 || x.SpecialCode == 5))
                                            decisionClone.PassMovementsRatioAdded += v.OffsetRatio;
                                    }
                                    else
                                        decisionClone.PassMovementsRatioAdded += decisionClone.PassMovements.Where(x => x.SpecialCode == 3 || x.SpecialCode == 4 || x.SpecialCode == 5).Sum(x => x.RatioAdded);


                                    // A change in WorkAngle of at least MaxTurnAngle relative to
                                    // the previous node's last entry adds WorkAngleChangedRatio to
                                    // the cost.
                                    if (v.WorkAngleChangedRatio > 0)
                                    {
                                        var lastDecisions = childClone.CloneParent?.PathInfos?.LastOrDefault();
                                        if (v != null && lastDecisions != null && path != null)
                                        {
                                            if (lastDecisions != null && lastDecisions.Value.Item3.WorkAngle != null &&
                                                                       decisionClone?.WorkAngle != null)
                                            {
                                                var prevTargetAngle = lastDecisions.Value.Item3.WorkAngle.Value;
                                                var curTargetAngle = decisionClone.WorkAngle.Value;
                                                if (Math.Abs(GeometryHelper.StdDiff2Angle(prevTargetAngle, curTargetAngle).Item2) >= v.MaxTurnAngle)
                                                    decisionClone.RatioMovement += v.WorkAngleChangedRatio;
                                            }
                                        }
                                    }
                                }

                                if (decisionClone.PassMovements != null && decisionClone.PassMovements.Count > 0)
                                {
                                    // Only the first passed module's Ratio counts, and only when
                                    // positive. The pallet module's Ratio is added without that
                                    // check.
                                    if (decisionClone.PassMovements[0].Ratio > 0)
                                        decisionClone.RatioMovement += (double)decisionClone.PassMovements[0].Ratio;

                                    if (decisionClone.PalletRotateMovement != null)
                                        decisionClone.RatioMovement += decisionClone.PalletRotateMovement.Ratio;

                                    // A flat 10 is added to SwingsRatio when a swing is part of
                                    // the route.
                                    if (decisionClone.Swings.Count > 0)
                                        decisionClone.SwingsRatio += 10;
                                }

                                // Virtual paths inherit targets from the previous node before the
                                // clone is stored.
                                decisionClone.VirtualPathProcess(childClone.PathInfos);

                                list.Add(decisionClone);

                                // The accepted child joins the parent collection and the
                                // generation counter grows by one.
                                parent.Add(childClone);
                                parent.GenerateNumber++;
                            }
                            else
                            {
                                (decisionClone as IDisposable)?.Dispose();
                                continue;
                            }

                        }
                    }
                }
                // Advances to the next rotate module; with none, the inner loop ends after one
                // pass.
                rotateI++;
            } while (rotateI < rotateMovements.Count && rotateMovements.Count != 0);
            palletIdx++;
        } while (palletIdx < palletMovements.Count && palletMovements.Count != 0);

        // True when at least one clone was accepted.
        return list.Count > 0;
    }

    /// <summary>
    /// 查询缓存的路径对象
    /// </summary>
    /// <param name="agvTemp"></param>
    /// <param name="child"></param>
    /// <returns></returns>
    public static IPath? GetCachePath(this IAgv? agvTemp, IViViCollection collection, IViViItem child)
    {
        // With an AGV, the path between LastIndex and Index is looked up in the collection cache
        // keyed by that pair. On a miss it is fetched from MapAnalysisInfo and stored, even when
        // the fetch returns null.
        IPath? path = null;
        // 如果支持虚拟Path，那么进行搜索
        IPath? cachedPath = default;
        if (agvTemp != null)
        {
            if (collection.Cache.PathGetterCache?.TryGetRecord(child.LastIndex, child.Index, out cachedPath) == true)
                path = cachedPath;
            else
            {
                path = MapAnalysisInfo.GetPath(child.LastIndex, child.Index, MapAnalysisInfo.GetPathOrderEnum.Increase);
                collection.Cache.PathGetterCache?.Add(child.LastIndex, child.Index, path);
            }
        }
        else // 传统Path用来获取
            path = MapAnalysisInfo.GetPath(child.LastIndex, child.Index, MapAnalysisInfo.GetPathOrderEnum.Increase);

        return path;
    }

    /// <summary>
    /// 处理虚拟Path
    /// </summary>
    /// <param name="decision"></param>
    /// <param name="Paths"></param>
    public static void VirtualPathProcess(this IDecision decision, PathInfo Paths)
    {
        // Only virtual paths are changed: they copy the targets of the last recorded entry, or
        // keep the current angles with WorkAngle 0 when there is none.
        if (decision?.Info?.CurPath?.Path.IsVirtual == true)
        {
            if (Paths.Count > 0)
            {
                //PathInfo类型
                var parentInfoWayCalc = Paths.LastOrDefault();
                if (parentInfoWayCalc.Item3 != null)
                {
                    decision.TargetAgvAngle = parentInfoWayCalc.Item3.TargetAgvAngle;
                    decision.TargetPalletAngle = parentInfoWayCalc.Item3.TargetPalletAngle;
                    decision.WorkAngle = parentInfoWayCalc.Item3.WorkAngle;
                }
                else
                {
                    decision.TargetAgvAngle = decision.Info.CurAgvAngle;
                    decision.TargetPalletAngle = decision.Info.CurPalletAngle;
                    decision.WorkAngle = 0;
                }
            }
            else
            {
                decision.TargetAgvAngle = decision.Info.CurAgvAngle;
                decision.TargetPalletAngle = decision.Info.CurPalletAngle;
                decision.WorkAngle = 0;
            }
        }
    }

    /// <summary>
    /// 计算方向和距离
    /// </summary>
    /// <param name="path"></param>
    /// <param name="child"></param>
    /// <returns></returns>
    public static IPathDir? GetPathDir(this IPath path, IViViItem child)
    {
        ///如果物流路径包中没有路径的起始点和结束点信息，好需要从另外的地方进行赋值，那么需要通过配置查询
        if (path.StartStation == null) path.StartStation = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.Start)?.FirstOrDefault()?.Station;
        // Missing start or end stations are filled from StationInfos, and the path object keeps
        // these values for later calls.
        if (path.EndStation == null) path.EndStation = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.End)?.FirstOrDefault()?.Station;

        //保存将要去的方向，这个是非常重要的信息，关系到上级规划小车时如何进行计算
        PathDir? pathDir = null;
        // The entry side is the station whose CurrentIdx equals the node's LastIndex, with the
        // start side tested first. Null is returned when neither matches.
        if (child.LastIndex == path.StartStation?.CurrentIdx)
            pathDir = new PathDir(InFromEnum.Start, path); //执行从开始进入
        else if (child.LastIndex == path.EndStation?.CurrentIdx)
            pathDir = new PathDir(InFromEnum.End, path); //执行从结束尾进入
        return pathDir;
    }

    /// <summary>
    /// 计算曼哈顿距离
    /// </summary>
    /// <param name="pathDir"></param>
    /// <param name="child"></param>
    public static void HopeDistanceCalc(this IPathDir? pathDir, IViViItem child)
    {
        // Manhattan distance from the out-station to the destination. For example destination
        // (10,5) and out-station (2,8) give 8 + 3 = 11, truncated to a long.
        if (pathDir?.OutStation != null && child.Parent?.DestSta != null)
        {
            var subX = Math.Abs(child.Parent.DestSta.Position.X - pathDir.OutStation.Position.X);
            var subY = Math.Abs(child.Parent.DestSta.Position.Y - pathDir.OutStation.Position.Y);
            child.LastHopeDistance = (long)(subX + subY);
        }
        else child.LastHopeDistance = long.MaxValue;
    }
    #endregion

}
