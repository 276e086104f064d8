/*
 * Works out which combinations of movement modules can carry an AGV along its current path during
 * route search, and supplies the angle helpers that work needs. Modules are registered through
 * MovementModuleFactory, and InitMovements sorts them once into static lists: one swing module,
 * pallet-rotate, rotate and work-angle modules. Result is the entry point. A virtual path passes
 * at once; otherwise CheckMovements gathers the active restrictions of the path and its two
 * stations and writes their effects onto the Decision. It then runs the swing module and tries
 * each pallet × rotate × work-angle combination on a fresh clone. Each clone accepted by the child
 * item's Calc is weighted and added, as a deeper item, to the parent's collection.
 */
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Items
{
    /// <summary>
    /// 决策计算
    /// </summary>
    public static class DecisionHelper
    {

        /// <summary>
        /// Set by InitMovements to the first registered module whose SpecialCode is SwingModule.
        /// CheckMovements calls its Match without a null check, so InitMovements must have run,
        /// with such a module registered, before any decision is checked.
        /// </summary>
        private static IMovementModule swingMovementModule = null;


        /// <summary>
        /// Every registered module except the swing module, sorted by ascending Priority. The three
        /// lists below are filtered from it by Mode, so each keeps that priority order.
        /// </summary>
        private static List<IMovementModule> movements = new List<IMovementModule>();

        //托盘旋转的移动方式
        private static List<IMovementModule> palletMovements = new List<IMovementModule>();
        //旋转移动方式
        private static List<IMovementModule> rotateMovements = new List<IMovementModule>();
        // work角移动方式
        private static List<IMovementModule> workAngleMovements = new List<IMovementModule>();
        /// <summary>
        /// Makes InitMovements build the lists only on its first call. Nothing here resets it, so
        /// modules registered after that first call never reach CheckMovements.
        /// </summary>
        private static bool initFlag = false;
        /// <summary>
        /// Default tolerance RadianIsEqual uses when the caller passes no delta.
        /// </summary>
        private static double oneRadian = 0.017453292519943295;
        /// <summary>
        /// 移动方式的工厂
        /// </summary>
        /// <param name="name">移动方式的名字</param>
        /// <param name="specialCode">特殊编码</param>
        /// <param name="mode">AGV旋转模式</param>
        /// <param name="match">匹配条件</param>
        /// <param name="priority">优先级</param>
        /// <param name="ratio">旋转时的比重系数</param>
        /// <param name="ratioAdded">首尾的比重系数</param>
        /// <returns></returns>
        public static IMovementModule MovementModuleFactory(string name, int specialCode, ActionMode mode, Func<Decision, bool> match, int priority = 0, double ratio = 1, double ratioAdded = 0)
        {
            // An empty name or a null match returns null without registering anything. Calc is not
            // set here; AddCalc attaches it afterwards and passes a null module straight through,
            // so Factory(...).AddCalc(...) chains safely even when the factory rejects its input.
            if (string.IsNullOrEmpty(name)) return null;
            if (match == null) return null;
            var movement = new MovementModule
            {
                Name = name,
                SpecialCode = specialCode,
                Mode = mode,
                Match = match,
                Priority = priority,
                Ratio = ratio,
                RatioAdded = ratioAdded
            };
            // The module joins the global registry that InitMovements partitions. It must
            // therefore be created before InitMovements first runs.
            MovementModuleGlobal.Instance.Movements.Add(movement);
            return movement;
        }

        /// <summary>
        /// 绑定计算
        /// </summary>
        /// <param name="movement">移动方式</param>
        /// <param name="calc">计算</param>
        /// <returns></returns>
        public static IMovementModule AddCalc(this IMovementModule movement, Action<Decision> calc)
        {
            // Replaces any calc already attached. A null module returns null, so a failed factory
            // call can be chained without a check.
            if (movement == null) return null;
            movement.Calc = calc;
            return movement;
        }

        /// <summary>
        /// 检查 允许的区间是否具有一定的角度关联
        /// 
        /// </summary>
        /// <param name="angles"></param>
        /// <param name="targetAngle"></param>
        /// <returns></returns>
        public static bool IsInForbiddenAngle(this List<double> angles, double targetAngle)
        {
            // A null or empty list means no forbidden angle. Otherwise each entry is compared with
            // the default 1-degree tolerance of AngleIsEqual, whose difference is folded by
            // AngleStd2, so a raw difference of 359.3 counts as -0.7 and matches.
            if (angles == null || angles.Count == 0) return false;
            return angles.Where(x => AngleIsEqual(x, targetAngle)).Any();
        }

        /// <summary>
        /// 检查是否存在限制 （false表示不限制 true表示限制）
        /// </summary>
        /// <param name="restriction"></param>
        /// <returns></returns>
        public static bool CheckRestriction(this IRestriction restriction)
        {
            // Only a global restriction can be active through this overload, and then only when
            // Enable is set. A non-global restriction always yields false here, whatever its
            // Enable value.
            if (restriction.Global) return restriction.Enable;
            return false;
        }

        /// <summary>
        /// 检查是否存在限制 （false表示不限制 true表示限制）
        /// </summary>
        /// <param name="restriction"></param>
        /// <returns></returns>
        public static bool CheckRestriction(this Decision decision, (Restriction.ModeType, IRestriction) x)
        {
            // Nullable so it can hold the result of OnTestRouting. A null result is treated as not
            // restricted at the return below.
            bool? retVal = false;

            // A global restriction is decided by its Enable flag alone, before the per-AGV and
            // routing-event checks run.
            if (x.Item2.Global) return x.Item2.Enable;
            if (decision != null && decision.Info != null)
            {
                // The AGV's own DecisionRestriction, asked by restriction name, can force the
                // restriction on. A false answer does not end the check; control falls through to
                // the routing-event test.
                var agv = decision?.Info.Dev as Agv;
                if (agv.DecisionRestriction(x.Item2.Name, decision?.Info)) return true;
            }

            // A non-global restriction that neither the AGV nor a connected routing-event handler
            // reports stays inactive. The handler receives the AGV's source and destination mark
            // ids, and the mirror mark values of the previous and current paths' entry stations.
            // It also gets each path's Name, or DefaultName when Name is empty, plus the device
            // and the current AGV angle.
            var isConnectted = x.Item2.TestRoutingEventConnectted();
            if (isConnectted)
            {
                retVal = x.Item2.OnTestRouting(decision?.Parent?.Parent?.Agv?.SrcMarkId, decision?.Parent?.Parent?.Agv?.DstMarkId,
                 decision?.Info?.PrevPath?.InStation?.MarkPointValueMirror, decision?.Info?.CurPath?.InStation?.MarkPointValueMirror,
                 !string.IsNullOrEmpty(decision?.Info?.PrevPath?.Path.Name) ? decision?.Info?.PrevPath?.Path.Name : decision?.Info?.PrevPath?.Path?.DefaultName,
                 !string.IsNullOrEmpty(decision?.Info?.CurPath?.Path.Name) ? decision?.Info?.CurPath?.Path.Name : decision?.Info?.CurPath?.Path?.DefaultName, decision?.Info?.Dev as IAgv, (decision?.Info?.CurAgvAngle).Value);
                // Only an explicit true from the handler activates the restriction; both false and
                // null leave it off.
                return retVal.HasValue && retVal.Value;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 决策初始化
        /// </summary>
        public static void InitMovements()
        {
            // On first use, the swing module is held apart and every other module is ordered by
            // Priority. Each of those lands in exactly one list: PalletRotate, Rotate, or the
            // work-angle list, which takes every other mode.
            if (!initFlag)
            {
                initFlag = true;
                swingMovementModule = MovementModuleGlobal.Instance.Movements.Where(x => x.SpecialCode == (int)DeviceDecisionCodeEnum.SwingModule).FirstOrDefault();
                movements = MovementModuleGlobal.Instance.Movements.OrderBy(x => x.Priority).Where(x => x.SpecialCode != (int)DeviceDecisionCodeEnum.SwingModule).ToList();
                palletMovements = movements.Where(x => x.Mode == ActionMode.PalletRotate).ToList();
                rotateMovements = movements.Where(x => x.Mode == ActionMode.Rotate).ToList();
                workAngleMovements = movements.Where(x => x.Mode != ActionMode.Rotate && x.Mode != ActionMode.PalletRotate).ToList();
            }
        }

        /// <summary>
        /// AGV选出当前最优的移动方式,给附近的点用
        /// </summary>
        /// <param name="decision">决策系统</param>
        /// <returns>决策系统是否能通行</returns>
        public static bool CheckMovements(this Decision decision)
        {
            // This is the gap between the path's entry direction and the AGV heading, folded into
            // ±180. For example, PathInAngle 10 and CurAgvAngle 350 give -340, which becomes 20.
            double diff = decision.Info.PathInAngle - decision.Info.CurAgvAngle;
            decision.AgvPathDiffAngle = AngleStd2(diff);
            // CreateDecisionEventFun runs on the AGV before restrictions are gathered and tested
            // below.
            Agv _agv = null;
            if (decision != null && decision?.Info != null)
            {
                _agv = decision?.Info.Dev as Agv;
                _agv.CreateDecisionEventFun(decision);
            }
            // Restrictions come from the path, then the in-station, then the out-station, and only
            // those CheckRestriction reports active are kept. Every FirstOrDefault pick further
            // down relies on this order.
            var restrictions = GetRestriction(decision).Where(x => decision.CheckRestriction(x)).ToList();
            // OrderBy(Owner is IStation) puts false before true, so a work-true-angle restriction
            // not owned by a station wins over one owned by a station. The stable sort keeps
            // gathering order within each group.
            decision.WorkTrueAngleRestriction = restrictions.Select(x => x.Item2).Where(x => x is WorkTrueAngleRestriction).OrderBy(x => x.Owner is IStation).FirstOrDefault() as WorkTrueAngleRestriction;
            if (decision.WorkTrueAngleRestriction != null)
            {
                // A fixed work angle takes precedence; in that case forbidden angles are not
                // collected. Example: PathInAngle 90 and WorkTrueAngle 30 give a TargetWorkAngle
                // of 60, passed through GeometryHelper.AngleStd.
                decision.TargetWorkAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - decision.WorkTrueAngleRestriction.WorkTrueAngle);
            }
            else
            {
                // Every active forbidden-angle restriction, from any source, contributes its
                // angle. The list is only assigned when at least one exists.
                var forbiddenAngles = restrictions.Where(x => x.Item2 is ForbiddenAngleRestriction).Select(x => x.Item2).Cast<ForbiddenAngleRestriction>().ToList();
                if (forbiddenAngles.Count > 0)
                {
                    decision.ForbiddenAngle = forbiddenAngles.Select(x => x.ForbiddenAngle).ToList();
                }
            }
            //forbidden rotate
            if (restrictions.Where(x => x.Item1 == Restriction.ModeType.InStation && x.Item2 is ForbiddenRotateRestriction).Any())
            {
                // Each flag is only raised here, never cleared. Each also counts only from one
                // source: a forbidden rotation from the in-station, and forbidden offset and
                // forbidden go from the path itself.
                decision.ForbiddenRotate = true;
            }
            //forbidden offset
            if (restrictions.Where(x => x.Item1 == Restriction.ModeType.Path && x.Item2 is ForbiddenOffsetRestriction).Any())
            {
                decision.ForbiddenOffset = true;
            }
            //forbidden go
            if (restrictions.Where(x => x.Item1 == Restriction.ModeType.Path && x.Item2 is ForbiddenGoRestriction).Any())
            {
                decision.ForbiddenGo = true;
            }
            // A forbidden go ends the check before the swing module or any movement runs. No child
            // items are generated and CanRoute is false.
            if (decision.ForbiddenGo)
            {
                // AGV 的决策不能通行
                decision.CanRoute = false;
                return false;
            }
            // Only addition angles on the out-station are considered. When several exist, the
            // first in gathering order sets FinalRestrictionAngle.
            var additionAngles = restrictions.Where(x => x.Item1 == Restriction.ModeType.OutStation && x.Item2 is AdditionAngleRestriction).Select(x => x.Item2).Cast<AdditionAngleRestriction>().ToList();
            if (additionAngles.Count > 0)
            {
                var item = additionAngles.FirstOrDefault();
                decision.FinalRestrictionAngle = item.AdditionAngle;

            }
            //路径方向限制
            var routeDirectionRestrictions = restrictions.Where(x => x.Item2 is RouteDirectionRestriction).Select(x => x.Item2).Cast<RouteDirectionRestriction>().ToList();
            if (routeDirectionRestrictions.Count > 0)
            {
                var routeDirectionRestriction = routeDirectionRestrictions.FirstOrDefault();
                // The desired direction is compared with the current path's entry angle after
                // folding into ±180. Desire 200 with InAngle 0 gives -160, which is a collision.
                // Desire 270 gives -90, which is not over 90, so nothing is set.
                double curAngle = decision.Info.CurPath.InAngle;
                double desireAngle = routeDirectionRestriction.RouteDirection;
                double needRotate = desireAngle - curAngle;
                needRotate = AngleStd2(needRotate);
                if (Math.Abs(needRotate) > 90)
                {
                    decision.RouteDirection = routeDirectionRestriction.RouteDirection;
                    // Ratios above 1 are capped to 1; smaller values, including zero or negative
                    // ones, pass unchanged.
                    decision.RouteDirectionRatio = routeDirectionRestriction.RouteDirectionRatio > 1 ? 1 : routeDirectionRestriction.RouteDirectionRatio;
                    decision.RouteDirectionCollision = true;
                }
            }
            //添加方向移动指令
            var swingRestrictions = restrictions.Where(x => x.Item1 == Restriction.ModeType.Path && x.Item2 is AllowBackwardRestriction).Select(x => x.Item2).Cast<AllowBackwardRestriction>().ToList();
            // Backward movement is allowed only by a restriction on the path. A forbidden-backward
            // restriction counts from any of the three sources.
            if (swingRestrictions.Count > 0)
            {
                decision.AllowBackward = true;
            }
            //禁止后退的移动方式
            var forbiddenBackwardRestrictions = restrictions.Where(x => x.Item2 is ForbiddenBackwardRestriction).Select(x => x.Item2).Cast<ForbiddenBackwardRestriction>().ToList();
            if (forbiddenBackwardRestrictions.Count > 0)
            {
                decision.ForbiddenBackward = true;
            }

            var pbsInfoRestrictions = restrictions.Where(x => x.Item1 == Restriction.ModeType.Path && x.Item2 is OnOffPBSRestriction).Select(x => x.Item2).Cast<OnOffPBSRestriction>().ToList();
            // The first path-level PBS restriction supplies both the area and the on/off status.
            if (pbsInfoRestrictions.Count > 0)
            {
                decision.PBSInfo = pbsInfoRestrictions.FirstOrDefault().PBSArea;
                decision.PBSStatus = pbsInfoRestrictions.FirstOrDefault().OnOff; ;
            }

            // The swing module's Match is always invoked and its return value is ignored. Only the
            // Swings it leaves on the decision matter here.
            swingMovementModule.Match.Invoke(decision);
            // With swings present, a second heading gap is kept, measured from the swing-adjusted
            // AGV angle instead of the real one.
            if (decision.Swings?.Count > 0)
            {
                var diffSwing = decision.Info.PathInAngle - decision.AgvAngleWithSwing;
                decision.AgvPathDiffAngleWithSwing = AngleStd2(diffSwing);
            }
            // The real heading is captured before any clone changes CurAgvAngle. Each rotation is
            // then applied from the original heading, not from a previous combination's result.
            double realAgvAngle = decision.Info.CurAgvAngle;
            decision.TargetPalletAngle = decision.Info.CurPalletAngle;
            List<IMovementModule> _palletMovements = new List<IMovementModule>();
            // Pallet modules take part only when the AGV has EnablePalletRotateWithDetect.
            // Otherwise the list stays empty and pItem stays null throughout.
            if (!API.IsEmpty(_agv) && _agv.EnablePalletRotateWithDetect)
            {
                _palletMovements = palletMovements;
            }
            List<IMovementModule> _rotateMovements = new List<IMovementModule>();
            // Rotate modules are screened once against the unmodified decision. Only those whose
            // Match accepts it are paired with the work-angle modules.
            foreach (var rotateMovement in rotateMovements)
            {
                if (rotateMovement.Match.Invoke(decision))
                {
                    _rotateMovements.Add(rotateMovement);
                }
            }
            // 当前决策系统的衍生部分
            List<Decision> decisions = new List<Decision>(4);
            // _r and _c index the pallet and rotate lists. Each loop body runs at least once even
            // for an empty list, leaving its item null, so the work-angle modules are tried
            // max(1,P) × max(1,R) times. For example, 2 pallet modules, no rotate modules and 3
            // work-angle modules give 6 attempts.
            int _r = 0;
            int _c = 0;
            var agv = decision?.Info.Dev as IAgv;
            // Declared outside the loops so an empty list leaves the item null for the whole
            // search instead of being reassigned.
            IMovementModule pItem = null, mItem = null;
            while (true)
            {
                if (_palletMovements.Count > 0) pItem = _palletMovements[_r];
                _c = 0;
                while (true)
                {
                    if (_rotateMovements.Count > 0) mItem = _rotateMovements[_c];
                    Decision decisionClone = null;
                    foreach (var item in workAngleMovements)
                    {
                        // The forward and both starfish modules are skipped when the AGV reports
                        // no SupportOffset. When the device is not an IAgv they are kept.
                        if (item.SpecialCode == (int)DeviceDecisionCodeEnum.ForwardModule
                            || item.SpecialCode == (int)DeviceDecisionCodeEnum.Right_StarfishModule || item.SpecialCode == (int)DeviceDecisionCodeEnum.Left_StarfishModule)
                        {
                            if (agv != null ? !agv.SupportOffset : false)
                            {
                                continue;
                            }
                        }
                        // A clone from the previous attempt that was not accepted is disposed
                        // before a fresh one is cloned from the untouched original decision, so no
                        // attempt sees another's changes.
                        if (decisionClone != null && !decisions.Contains(decisionClone)) decisionClone?.Dispose();
                        decisionClone = decision.Clone();
                        // 仓库的电梯间不支持侧移   只允许正逆移动
                        bool enableWork = false;
                        // When both ends of the current path are warehouse elevators, only the
                        // module named "正向行驶" proceeds, and it takes the simplified branch below.
                        // Every other module is disposed and skipped. An elevator at only one end
                        // changes nothing.
                        if (((Station)decision.Info.CurPath.InStation).IsWareHouseElevator)
                        {
                            if (((Station)decision.Info.CurPath.OutStation).IsWareHouseElevator)
                            {
                                if (item.Name == "正向行驶")
                                {
                                    enableWork = true;
                                }
                                else
                                {
                                    if (decisionClone != null) decisionClone?.Dispose();
                                    continue;
                                }

                            }
                        }
                        // True only when the rotate module matched this clone and its Calc has
                        // been applied to it.
                        bool isRotateFit = false;
                        if (!enableWork)
                        {
                            // 此时如果不在工位中 ， 即不是终点，此时设置一个目的地, 
                            IViViItem nextItem;
                            IViViCollection nextCollection;
                            IViViItem currentItem;
                            if (mItem != null)
                            {
                                bool flag = false;
                                // With no restriction-imposed target, a temporary TargetWorkAngle
                                // is chosen from the module's name: "左漂移" -90, "右漂移" 90, "正向行驶" 0,
                                // "反向行驶" 180. Any other name leaves it null. flag makes sure it is
                                // cleared again after matching.
                                if (!decisionClone.TargetWorkAngle.HasValue)
                                {
                                    flag = true;
                                    if (item.Name == "左漂移")
                                        decisionClone.TargetWorkAngle = -90;
                                    else if (item.Name == "右漂移")
                                        decisionClone.TargetWorkAngle = 90;
                                    else if (item.Name == "正向行驶")
                                        decisionClone.TargetWorkAngle = 0;
                                    else if (item.Name == "反向行驶")
                                        decisionClone.TargetWorkAngle = 180;
                                }

                                // The rotation is matched and applied before the work-angle
                                // module's Match. That way the module judges the already-rotated
                                // state.
                                if (mItem.Match.Invoke(decisionClone))
                                {
                                    mItem.Calc.Invoke(decisionClone);
                                    isRotateFit = true;
                                }
                                //需要旋转的时候匹配不上
                                if (!item.Match.Invoke(decisionClone))
                                {
                                    // A rejected clone is not disposed here; it is left for the
                                    // disposal check at the top of the loop.
                                    continue;
                                }
                                // For rotate modules with SpecialCode 11 or 12, a clone whose
                                // RotateAngle and Relation equal those of an accepted decision is
                                // skipped. This stops the same rotation from being produced twice.
                                if (isRotateFit && (mItem.SpecialCode == 11 || mItem.SpecialCode == 12))
                                {
                                    if (decisions.Where(x => x.RotateAngle == decisionClone.RotateAngle && x.Relation == decisionClone.Relation).Any())
                                    {
                                        continue;
                                    }
                                }
                                // Removes the temporary target set above, so it does not leak into
                                // the calculations that follow.
                                if (flag)
                                    decisionClone.TargetWorkAngle = null;

                            }
                            else
                            {
                                //不需要旋转的时候匹配不上
                                if (!item.Match.Invoke(decisionClone))
                                {
                                    continue;
                                }
                            }

                            // A rotation counts only when it is larger than 5 degrees. Example: a
                            // real heading of 0 and a RotateAngle of 30 set CurAgvAngle to 30;
                            // with PathInAngle 90 the gap becomes 60. Smaller rotations mark
                            // NeedRotate false.
                            if (isRotateFit && Math.Abs(decisionClone.RotateAngle) > 5)
                            {
                                decisionClone.RotateMovement = mItem;
                                decisionClone.Info.CurAgvAngle = realAgvAngle + decisionClone.RotateAngle;
                                decisionClone.AgvPathDiffAngle = AngleStd2(decisionClone.Info.PathInAngle - decisionClone.Info.CurAgvAngle);
                            }
                            else decisionClone.NeedRotate = false;

                            // The child search item is a clone of the parent item, one level
                            // deeper, and the decision clone is re-parented to it. The collection
                            // only receives it once its Calc succeeds.
                            currentItem = decisionClone.Parent;
                            nextCollection = currentItem.Parent;
                            nextItem = currentItem.Clone();
                            decisionClone.Parent = nextItem;
                            nextItem.Depth = currentItem.Depth + 1;
                            // The work-angle module calculates on the possibly rotated clone. The
                            // pallet module is matched only after that, so it sees the module's
                            // results.
                            if (item.Calc != null) item.Calc.Invoke(decisionClone);
                            if (pItem != null ? pItem.Match.Invoke(decisionClone) : false)
                            {
                                pItem.Calc.Invoke(decisionClone);
                                decisionClone.PalletRotateMovement = pItem;
                            }
                            // A clone with no WorkAngle after these calculations, or with no
                            // cached path, is neither added nor disposed here.
                            if (decisionClone.WorkAngle.HasValue)
                            {
                                //当前项对应的路径
                                IPath curPath = _agv != null ? _agv.GetCachePath(nextCollection, nextItem) : null;
                                if (curPath != null)
                                {
                                    if (pItem != null) MovementModuleGlobal.Instance.PalletInAngle(decisionClone);
                                    // Example: an OutAngle of 90 with a WorkAngle of 90 gives a
                                    // TargetAgvAngle of 0, through GeometryHelper.AngleStd.
                                    decisionClone.TargetAgvAngle = GeometryHelper.AngleStd(decisionClone.Info.CurPath.OutAngle - decisionClone.WorkAngle.Value);
                                    decisionClone.CanRoute = true;
                                    // Without a pallet module, both the current and the target
                                    // pallet angle are held 90 degrees ahead of the AGV heading.
                                    if (pItem == null)
                                    {
                                        decisionClone.Info.CurPalletAngle = decisionClone.Info.CurAgvAngle + 90;
                                        decisionClone.TargetPalletAngle = decisionClone.TargetAgvAngle + 90;
                                    }
                                    // If the child's LastIndex matches neither end of the path,
                                    // there is no direction and LastHopeDistance keeps its earlier
                                    // value.
                                    IPathDir curPathDir = GetPathDir(curPath, nextItem);
                                    if (curPathDir == null) { }
                                    else HopeDistanceCalc(curPathDir, nextItem);
                                    // The work-angle module is always first in PassMovements,
                                    // which the ratio step relies on. The rotation is added only
                                    // when larger than 5 degrees, and the pallet module only when
                                    // it is present.
                                    decisionClone.PassMovements.Add(item);
                                    if (mItem != null && isRotateFit && Math.Abs(decisionClone.RotateAngle) > 5) decisionClone.PassMovements.Add(mItem);
                                    if (pItem != null) decisionClone.PassMovements.Add(pItem);
                                    // The child item's own Calc decides acceptance. A false result
                                    // disposes the clone and adds nothing.
                                    bool calced = nextItem.Calc(nextCollection, null, curPathDir, decisionClone, nextItem.LastIndex, nextItem.Index);
                                    if (calced)
                                    {
                                        if (decisionClone.Info.Dev != null)
                                        {
                                            // If the AGV's OffsetRatio differs from 1, that ratio
                                            // is added once when any forward or starfish module
                                            // passed. Otherwise, including when the device is not
                                            // an IAgv, the RatioAdded of each passed module with a
                                            // listed code is summed. For example, forward at 2
                                            // plus route-rotate at 3 gives 5.
                                            if (agv != null && agv?.OffsetRatio != 1)
                                            {
                                                if (decisionClone.PassMovements.Where(x => x.SpecialCode == (int)DeviceDecisionCodeEnum.Left_StarfishModule
                                                || x.SpecialCode == (int)DeviceDecisionCodeEnum.Right_StarfishModule || x.SpecialCode == (int)DeviceDecisionCodeEnum.ForwardModule).Any())
                                                    decisionClone.PassMovementsRatioAdded += agv.OffsetRatio;
                                            }
                                            else
                                                decisionClone.PassMovementsRatioAdded += decisionClone.PassMovements.Where(x => x.SpecialCode == (int)DeviceDecisionCodeEnum.Left_StarfishModule
                                                || x.SpecialCode == (int)DeviceDecisionCodeEnum.Right_StarfishModule || x.SpecialCode == (int)DeviceDecisionCodeEnum.ForwardModule
                                                 || x.SpecialCode == (int)DeviceDecisionCodeEnum.BackwardModule || x.SpecialCode == (int)DeviceDecisionCodeEnum.PalletBackward
                                                 || x.SpecialCode == (int)DeviceDecisionCodeEnum.RouteRotateModule).Sum(x => x.RatioAdded);


                                            // A work-angle change penalty applies only for a
                                            // positive WorkAngleChangedRatio. It compares this
                                            // clone's work angle with the one in the last
                                            // PathInfos entry of the item's CloneParent.
                                            if (agv?.WorkAngleChangedRatio > 0)
                                            {
                                                var lastDecisionInfo = nextItem.CloneParent?.PathInfos?.LastOrDefault();
                                                if (agv != null && lastDecisionInfo != null && curPath != null ? (lastDecisionInfo.Value.Item3?.WorkAngle.HasValue ?? false) && decisionClone.WorkAngle.HasValue : false)
                                                {
                                                    var target1 = lastDecisionInfo.Value.Item3.WorkAngle.Value;
                                                    var target2 = decisionClone.WorkAngle.Value;
                                                    var value = GeometryHelper.StdDiff2Angle(target1, target2);
                                                    // The penalty is added when the angle returned by
                                                    // StdDiff2Angle reaches MaxTurnAngle. Example: last
                                                    // 0, now 90 and MaxTurnAngle 60 add the ratio.
                                                    if (Math.Abs(value.Item2) >= agv?.MaxTurnAngle)
                                                    {
                                                        decisionClone.RatioMovement += agv.WorkAngleChangedRatio;
                                                    }

                                                }
                                            }
                                        }
                                        // The first passed module, which is the work-angle module,
                                        // adds its Ratio only when positive. The pallet module's
                                        // Ratio is added whatever its sign, and any swing adds a
                                        // flat 10 to SwingsRatio.
                                        if (decisionClone.PassMovements != null && decisionClone.PassMovements.Count > 0)
                                        {
                                            if (decisionClone.PassMovements[0].Ratio > 0)
                                                decisionClone.RatioMovement += decisionClone.PassMovements[0].Ratio;
                                            if (decisionClone.PalletRotateMovement != null) decisionClone.RatioMovement += decisionClone.PalletRotateMovement.Ratio;
                                            if (decisionClone.Swings?.Count > 0) decisionClone.SwingsRatio += 10;
                                        }
                                        // On a virtual path this can overwrite the target angles
                                        // and work angle with those from the last path info, just
                                        // before the clone is stored.
                                        VirtualPathProcess(decisionClone, nextItem.PathInfos);
                                        decisions.Add(decisionClone);

                                        // GenerateNumber counts every child added to the
                                        // collection.
                                        nextCollection.Add(nextItem);
                                        nextCollection.GenerateNumber++;
                                    }
                                    else
                                    {
                                        decisionClone?.Dispose();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Elevator-to-elevator branch: no rotate or pallet module is applied,
                            // and WorkAngle is forced to 0 with the targets kept at the current
                            // angles. Ratios and LastHopeDistance are not computed.
                            IViViItem currentItem = decisionClone.Parent;
                            IViViCollection nextCollection = currentItem.Parent;
                            IViViItem nextItem = currentItem.Clone();
                            decisionClone.Parent = nextItem;
                            nextItem.Depth = currentItem.Depth + 1;
                            if (item.Calc != null) item.Calc.Invoke(decisionClone);
                            IPath curPath = _agv?.GetCachePath(nextCollection, nextItem);
                            if (curPath != null)
                            {
                                IPathDir curPathDir = curPath.GetPathDir(nextItem);
                                decisionClone.WorkAngle = 0;
                                decisionClone.TargetAgvAngle = decisionClone.Info.CurAgvAngle;
                                decisionClone.TargetPalletAngle = decisionClone.Info.CurPalletAngle;
                                bool calced = nextItem.Calc(nextCollection, null, curPathDir, decisionClone, nextItem.LastIndex, nextItem.Index);
                                if (calced)
                                {
                                    decisionClone.PassMovements.Add(item);
                                    decisionClone.CanRoute = true;
                                    VirtualPathProcess(decisionClone, nextItem.PathInfos);
                                    decisions.Add(decisionClone);
                                    nextCollection.Add(nextItem);
                                    nextCollection.GenerateNumber++;
                                }
                                else
                                {
                                    decisionClone?.Dispose();
                                    // Cleared so the disposal check at the top of the loop does
                                    // not dispose it a second time.
                                    decisionClone = null;
                                }
                            }
                        }
                    }
                    // Advances to the next rotate module. The loop ends after the last one, or
                    // after a single pass when none matched.
                    _c = _c + 1;
                    if (_c >= _rotateMovements.Count) break;
                    if (_rotateMovements.Count == 0) break;
                }
                // Advances to the next pallet module. A single pass is made when pallet rotation
                // is disabled.
                _r = _r + 1;
                if (_r >= _palletMovements.Count) break;
                if (_palletMovements.Count == 0) break;
            }
            // Only success is reported. The accepted children were already added to their
            // collections above.
            return decisions.Count > 0;
        }

        /// <summary>
        /// 获取路径的缓存
        /// </summary>
        /// <param name="agvTemp"></param>
        /// <param name="collection"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static IPath GetCachePath(this IAgv agvTemp, IViViCollection collection, IViViItem child)
        {
            // With an AGV, the path between the child's LastIndex and Index is looked up in the
            // collection's cache. On a miss it is fetched from MapAnalysisInfo and stored, even
            // when the fetch returns null.
            IPath curPath = null;//初始化
            IPath recordValue;

            if (agvTemp != null)
            {
                // A null PathGetterCache makes this test false and the Add below a no-op. In that
                // case every call goes to MapAnalysisInfo.
                if (collection.Cache.PathGetterCache?.TryGetRecord(child.LastIndex, child.Index, out recordValue) ?? false)//试验从缓存中查询
                {

                    curPath = recordValue;
                }
                else
                {
                    curPath = MapAnalysisInfo.GetPath(child.LastIndex, child.Index);
                    collection.Cache.PathGetterCache?.Add(child.LastIndex, child.Index, curPath);
                }
            }
            else curPath = MapAnalysisInfo.GetPath(child.LastIndex, child.Index);
            return curPath;
        }

        /// <summary>
        /// 虚拟路径处理 处理work角的问题
        /// </summary>
        /// <param name="decision"></param>
        /// <param name="Paths"></param>
        public static void VirtualPathProcess(this Decision decision, ViViItem.PathInfo Paths)
        {
            // Only a virtual current path is changed. Other decisions keep the angles
            // CheckMovements set.
            if (decision?.Info?.CurPath?.Path.IsVirtual == true)
            {
                if (Paths.Count > 0)
                {
                    // The last recorded path info supplies the targets and the work angle. Without
                    // one, the AGV keeps its current heading and pallet angle with work angle 0.
                    var item = Paths.LastOrDefault();
                    if (item.Item3 != null)
                    {
                        decision.TargetAgvAngle = item.Item3.TargetAgvAngle;
                        decision.TargetPalletAngle = item.Item3.TargetPalletAngle;
                        decision.WorkAngle = item.Item3?.WorkAngle;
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
        /// 获取路径的方向 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static IPathDir GetPathDir(this IPath path, IViViItem child)
        {
            // Missing end stations are filled in from StationInfos and stored on the path, so
            // later calls reuse them.
            if (path.StartStation == null) path.StartStation = path.StationInfos.Where(x => x.RelationType == DalmeTo.RelationTypeEnum.StartPoint)?.FirstOrDefault()?.StationModel;
            if (path.EndStation == null) path.EndStation = path.StationInfos.Where(x => x.RelationType == DalmeTo.RelationTypeEnum.EndPoint)?.FirstOrDefault()?.StationModel;

            IPathDir curPathDir = null;
            // The start end is tested before the end end. A child whose LastIndex matches neither
            // end gets null.
            if (child.LastIndex == path.StartStation?.CurrentIdx)
            {
                curPathDir = new PathDir(InFromEnum.Start, path);
            }
            else if (child.LastIndex == path.EndStation?.CurrentIdx)
            {
                curPathDir = new PathDir(InFromEnum.End, path);
            }

            return curPathDir;
        }

        /// <summary>
        /// 估算出站点到目标站点的距离
        /// </summary>
        /// <param name="pathDir"></param>
        /// <param name="child"></param>
        public static void HopeDistanceCalc(this IPathDir pathDir, IViViItem child)
        {
            // The estimate is the Manhattan distance from the path's out-station to the
            // destination, truncated to long. For example, (0,0) and (3,-4) give 7.
            if (pathDir?.OutStation != null && child.Parent?.DestSta?.View != null)
            {
                double dx = Math.Abs(child.Parent.DestSta.View.Position.X - pathDir.OutStation.Position.X);
                double dy = Math.Abs(child.Parent.DestSta.View.Position.Y - pathDir.OutStation.Position.Y);
                // Without an out-station or a destination view, long.MaxValue marks the distance
                // as unknown.
                child.LastHopeDistance = (long)(dx + dy);
            }
            else child.LastHopeDistance = long.MaxValue;
        }

        /// <summary>
        /// 路径的结果
        /// </summary>
        /// <param name="decision"></param>
        /// <returns></returns>
        public static bool Result(this Decision decision)
        {
            // A path count of 2 or fewer sets SimplePaths, which stops NeedSwing from reporting a
            // swing. A null in-station makes the lifted comparison false.
            decision.SimplePaths = decision.Info?.CurPath?.InStation?.PathInfos.Count <= 2;

            // A virtual path is always routable, and no restriction or movement check is made.
            if (decision?.Info?.CurPath?.Path?.IsVirtual == true)
            {
                decision.CanRoute = true;
                return true;
            }
            var result = CheckMovements(decision);
            return result;
        }



        /// <summary>
        /// 决策的工厂方法
        /// </summary>
        /// <param name="parent">决策处理包</param>
        /// <param name="dev">AGV设置</param>
        /// <param name="curAgvAngle">AGV角度</param>
        /// <param name="curPalletAngle">AGV托盘角度</param>
        /// <param name="curPath">当前路径</param>
        /// <param name="prevPath">前一个路径</param>
        /// <returns></returns>
        public static Decision CreateDecision(IViViItem parent, IMoveableDev dev, double curAgvAngle, double curPalletAngle, IPathDir curPath, IPathDir prevPath)
        {
            // Only Parent and Info are set. Every other decision field keeps its default until
            // Result and CheckMovements fill it.
            Decision decisionClone = new Decision()
            {
                Parent = parent,
                Info = new Decision.BaseInfo(dev, curAgvAngle, curPalletAngle, curPath, prevPath)
            };

            return decisionClone;
        }

        /// <summary>
        /// 角度的区间变量 普通类型的转换
        /// </summary>
        /// <param name="_angle"></param>
        /// <returns></returns>
        public static double AngleStd2(this double _angle)
        {
            // Folds an angle into [-180, 180]. Values beyond ±360 go through
            // GeometryHelper.AngleStd first. Examples: 270 gives -90, -200 gives 160, and 360
            // gives 0, while ±180 stay as they are.
            double angle = _angle;
            if (Math.Abs(angle) > 360) angle = GeometryHelper.AngleStd(angle);
            if (Math.Abs(angle) > 180)
            {
                if (angle < 0) angle += 360;
                else if (angle > 0) angle -= 360;
            }
            return angle;
        }

        /// <summary>
        /// 角度的区间变量 普通类型的转换
        /// </summary>
        /// <param name="_radian"></param>
        /// <returns></returns>
        public static double RadianStd2(this double _radian)
        {
            // Radian version of AngleStd2: values beyond ±2π are first normalised, then anything
            // beyond ±π is shifted by 2π toward zero.
            double radian = _radian;
            if (Math.Abs(radian) > 2 * Math.PI) radian = GeometryHelper.RadianStd(radian);
            if (Math.Abs(radian) > 1 * Math.PI)
            {
                if (radian < 0) radian += 2 * Math.PI;
                else if (radian > 0) radian -= 2 * Math.PI;
            }
            return radian;
        }

        /// <summary>
        /// 角度的区间性比较
        /// </summary>
        /// <param name="angle1"></param>
        /// <param name="angle2"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static bool AngleIsEqual(this double? angle1, double angle2, double delta = 1)
        {
            // A missing angle never equals anything. Otherwise it behaves like the non-nullable
            // overload, with a default tolerance of 1 degree.
            if (!angle1.HasValue) return false;
            double a1 = GeometryHelper.AngleStd(angle1.Value);
            double a2 = GeometryHelper.AngleStd(angle2);
            double value = AngleStd2(a1 - a2);
            if (Math.Abs(value) <= delta) return true;
            return false;
        }

        /// <summary>
        /// 角度的区间性比较
        /// </summary>
        /// <param name="angle1"></param>
        /// <param name="angle2"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static bool AngleIsEqual(this double angle1, double angle2, double delta = 1)
        {
            // Both angles are normalised and the difference is folded into ±180, so angles on
            // either side of the wrap compare correctly. For example, 359.5 and 0.2 are 0.7 apart.
            double a1 = GeometryHelper.AngleStd(angle1);
            double a2 = GeometryHelper.AngleStd(angle2);
            double value = AngleStd2(a1 - a2);
            if (Math.Abs(value) <= delta) return true;
            return false;
        }

        /// <summary>
        /// 角度的区间性比较
        /// </summary>
        /// <param name="radian1"></param>
        /// <param name="radian2"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static bool RadianIsEqual(this double radian1, double radian2, double? delta = null)
        {
            // The radian comparison mirrors AngleIsEqual, but its tolerance defaults to oneRadian.
            if (delta == null) delta = oneRadian;
            double r1 = GeometryHelper.RadianStd(radian1);
            double r2 = GeometryHelper.RadianStd(radian2);
            double value = RadianStd2(r1 - r2);
            if (Math.Abs(value) <= delta) return true;
            return false;
        }

        /// <summary>
        /// 检查决策系统是否存在摇摆情况
        /// </summary>
        /// <param name="decision"></param>
        /// <returns></returns>
        public static bool NeedSwing(this Decision decision)
        {
            // A swing can only be needed when there is a previous path and the in-station is not a
            // simple one.
            if (decision.Info.PrevPath != null)
            {
                if (!decision.SimplePaths)
                {
                    // Both directions are straight lines from each path's in-station position to
                    // its out-station position, converted to degrees.
                    double prev = GeometryHelper.RadianToAngle(GeometryHelper.Radian(decision.Info.PrevPath.InStation.Position, decision.Info.PrevPath.OutStation.Position, 0));
                    double currentAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(decision.Info.CurPath.InStation.Position, decision.Info.CurPath.OutStation.Position, 0));
                    double diff = currentAngle - prev;

                    diff = AngleStd2(diff);
                    // The turn must be between two different paths and must not be near 0 or 180
                    // degrees, within 1. It must also be under 180 - MaxTurnAngle/2. With
                    // MaxTurnAngle 60 the limit is 150, so a 90-degree turn swings and a
                    // 170-degree turn does not.
                    if (decision.Info.PrevPath != decision.Info.CurPath
                         && !AngleIsEqual(Math.Abs(diff), 180)
                         && !AngleIsEqual(Math.Abs(diff), 0)

                       )
                        if (Math.Abs(diff) < (180 - decision.Info.Dev.MaxTurnAngle / 2))

                        {
                            return true;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// 摇摆的计算流程
        /// </summary>
        /// <param name="decision"></param>
        /// <returns></returns>
        public static (bool isSuccess, List<IPathDir> currentPath) Swing(this Decision decision)
        {
            // Expects a non-null PrevPath, as NeedSwing checks. The candidates are the
            // in-station's other paths, excluding both the previous and the current one.
            var inStation = decision.Info.CurPath.InStation;

            var path = inStation.PathInfos.WhereToList(x => x.Path != decision.Info.PrevPath.Path && x.Path != decision.Info.CurPath.Path);
            // PathInfoProcess only keeps paths with both tangent angles, so the .Value in the
            // ordering cannot fail. The candidate whose entry angle is closest to the AGV heading
            // wins.
            var onPathInfo = path
                .Where(x => PathInfoProcess(x, decision, inStation))
                .OrderBy(x => GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, PathAngleWithEnter(x.Path, inStation).Value).angle)
                .FirstOrDefault();
            if (onPathInfo != null)
            {
                // p enters the candidate from the end the in-station sits on, and p2 runs the same
                // path the other way. Both are returned for the swing manoeuvre.
                PathDir p = new PathDir(onPathInfo.RelationType == DalmeTo.RelationTypeEnum.StartPoint ? InFromEnum.Start : InFromEnum.End, onPathInfo.Path);
                var p2 = new PathDir(onPathInfo.RelationType == DalmeTo.RelationTypeEnum.StartPoint ? InFromEnum.End : InFromEnum.Start, onPathInfo.Path);
                // The swing angle is the turn from the previous path's exit into the candidate,
                // folded into ±180. AgvAngleWithSwing is the heading after that turn.
                double swingAngle = p.InAngle - decision.Info.PrevPath.OutAngle;
                swingAngle = AngleStd2(swingAngle);
                decision.SwingAngle = swingAngle;
                decision.AgvAngleWithSwing = decision.Info.CurAgvAngle + decision.SwingAngle.Value;
                return (true, new List<IPathDir>() { p, p2 });

            }
            return (false, null);

        }

        /// <summary>
        /// 摇摆的路径的处理方式
        /// </summary>
        /// <param name="x"></param>
        /// <param name="decision"></param>
        /// <param name="inStation"></param>
        /// <returns></returns>
        public static bool PathInfoProcess(this IOnPathInfo x, Decision decision, IStation inStation)
        {
            // Both turns must be strictly under MaxTurnAngle: the one from the previous path's
            // exit into the candidate, and the one from the candidate back into the current path.
            // A missing tangent rejects the candidate.
            var pathA = PathAngleWithEnter(x.Path, inStation);
            var pathB = PathAngleWithExit(x.Path, inStation);
            if (!pathA.HasValue || !pathB.HasValue) return false;
            var diffAngleA = GeometryHelper.StdDiff2Angle(decision.Info.PrevPath.OutAngle, pathA.Value).Item2;
            var diffAngleB = GeometryHelper.StdDiff2Angle(pathB.Value, decision.Info.CurPath.InAngle).Item2;
            //上一段路径的出角度与新路径的入角度 要符合角度的阈值范围
            return diffAngleA < decision.Info.Dev.MaxTurnAngle && diffAngleB < decision.Info.Dev.MaxTurnAngle;
        }

        /// <summary>
        /// 计算Agv自转角度
        /// </summary>
        /// <param name="decision"></param>
        /// <param name="workAngle"></param>
        /// <returns></returns>
        public static double? GetRotateAngle(this Decision decision, double workAngle)
        {
            // Returns null for a device without rotation support. Unlike GetRotate, it records
            // nothing on the decision.
            if (!decision.Info.Dev.SupportRotate) return null;
            // Example: PathInAngle 90, CurAgvAngle 0 and workAngle 90 need no rotation, giving 0.
            // A workAngle of 0 would give 90.
            double rotateAngle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
            return AngleStd2(rotateAngle);
        }

        /// <summary>
        /// 枝杈角度
        /// </summary>
        /// <param name="decision"></param>
        /// <returns></returns>
        public static BranchMode GetBranchAngle(this Decision decision)
        {
            // Only a station with more than two paths is treated as a branch. Anything else, or a
            // case not covered below, yields Unknown.
            if (decision.Info.CurPath.InStation.PathInfos.Count > 2)
            {
                List<(double, IOnPathInfo)> infos = new List<(double, IOnPathInfo)>();
                var thisAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(decision.Info.CurPath.InStation.View.KeyPoint, decision.Info.CurPath.OutStation.View.KeyPoint, 0));
                // A heading within 15 degrees of the current path's straight line is taken as the
                // middle branch without looking at the other paths.
                if (GeometryHelper.StdDiff2Angle(thisAngle, decision.Info.CurAgvAngle).angle < 15) return BranchMode.MaybeMiddle;
                // Every path at the station whose straight direction lies within 90 degrees of the
                // current path is kept. Its angle is negated when StdDiff2Angle reports
                // Anticlockwise_Left, so sorting orders the branches by side.
                decision.Info.CurPath.InStation.PathInfos.Foreach(path =>
                {
                    if (path.OutStation == null || path.InStation == null) return false;
                    var startAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(path.InStation.View.KeyPoint, path.OutStation.View.KeyPoint, 0));
                    var stdAngle = GeometryHelper.StdDiff2Angle(startAngle, thisAngle);
                    if (Math.Abs(stdAngle.angle) <= 90)
                        infos.Add((stdAngle.angleRelation == GeometryHelper.AngleRelation.Anticlockwise_Left ? -stdAngle.angle : stdAngle.angle, path));
                    return false;
                });
                infos = infos.OrderBy(x => x.Item1).ToList();
                // The current path's position in the sorted list gives the answer. Two branches
                // map to right, left; three to right, middle, left; four to right, right, left,
                // left. Five or more fall through to Unknown.
                if (infos.Count > 1)
                {
                    var curPath = infos.Where(x => x.Item2.Path == decision.Info.CurPath.Path).FirstOrDefault();
                    var curIndex = infos.IndexOf(curPath);
                    if (curIndex != -1)
                    {
                        if (infos.Count == 1)
                        {
                            return BranchMode.MaybeMiddle;
                        }
                        else if (infos.Count == 2)
                        {
                            if (curIndex == 0) return BranchMode.MaybeRight;
                            if (curIndex == 1) return BranchMode.MaybeLeft;
                        }
                        else if (infos.Count == 3)
                        {
                            if (curIndex == 0) return BranchMode.MaybeRight;
                            if (curIndex == 1) return BranchMode.MaybeMiddle;
                            if (curIndex == 2) return BranchMode.MaybeLeft;
                        }
                        else if (infos.Count == 4)
                        {
                            if (curIndex == 0) return BranchMode.MaybeRight;
                            if (curIndex == 1) return BranchMode.MaybeRight;
                            if (curIndex == 2) return BranchMode.MaybeLeft;
                            if (curIndex == 3) return BranchMode.MaybeLeft;
                        }
                    }
                    else
                        return BranchMode.Unknown;
                }
                else return BranchMode.Unknown;
            }
            return BranchMode.Unknown;
        }

        /// <summary>
        /// 获取角度
        /// </summary>
        /// <param name="decision"></param>
        /// <param name="workAngle"></param>
        /// <returns></returns>
        public static double? GetMegerIntoAngle(this Decision decision, double workAngle)
        {
            // Same result as GetRotateAngle, but without the SupportRotate check and without
            // touching the decision.
            double needRotate = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
            return AngleStd2(needRotate);
        }

        /// <summary>
        /// 计算Agv自转角度
        /// </summary>
        /// <param name="decision"></param>
        /// <param name="workAngle"></param>
        /// <param name="clockwise"></param>
        /// <returns></returns>
        public static double? GetRotate(this Decision decision, double workAngle, BaseItem.RotateDirectionEnum clockwise = BaseItem.RotateDirectionEnum.Auto)
        {
            // Returns null for a device without rotation support. Otherwise it sets both
            // RotateAngle and Relation on the decision, which the duplicate check in
            // CheckMovements compares.
            if (!decision.Info.Dev.SupportRotate) return null;
            double rotateAngle = 0;
            var curPath = decision?.Info?.CurPath?.Path?.Model as IPathModel;
            // A Clockwise setting on the in-station or on the path model is tested first, so it
            // wins over an Anticlockwise setting on the other. Clockwise moves the result into [0,
            // 360): a needed -90 becomes 270.
            if (decision?.Info?.CurPath?.InStation?.RotateDirection == BaseItem.RotateDirectionEnum.Clockwise
                || (curPath != null ? curPath.RotateDirection == BaseItem.RotateDirectionEnum.Clockwise : false)
            )
            {
                rotateAngle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
                rotateAngle = AngleStd2(rotateAngle);
                if (rotateAngle < 0) rotateAngle += 360;
            }

            else if (decision?.Info?.CurPath?.InStation?.RotateDirection == BaseItem.RotateDirectionEnum.Anticlockwise
                || (curPath != null ? curPath.RotateDirection == BaseItem.RotateDirectionEnum.Anticlockwise : false))
            {
                rotateAngle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
                rotateAngle = AngleStd2(rotateAngle);
                if (rotateAngle > 0) rotateAngle -= 360;
            }
            else
            {
                // With no direction set on the station or path, the argument decides. Auto keeps
                // the shortest turn in ±180.
                if (clockwise == BaseItem.RotateDirectionEnum.Auto)
                {
                    rotateAngle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
                    rotateAngle = AngleStd2(rotateAngle);
                }
                else if (clockwise == BaseItem.RotateDirectionEnum.Clockwise)
                {
                    rotateAngle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
                    rotateAngle = AngleStd2(rotateAngle);
                    if (rotateAngle < 0) rotateAngle += 360;
                }
                else if (clockwise == BaseItem.RotateDirectionEnum.Anticlockwise)
                {
                    rotateAngle = decision.Info.PathInAngle - decision.Info.CurAgvAngle - workAngle;
                    rotateAngle = AngleStd2(rotateAngle);
                    if (rotateAngle > 0) rotateAngle -= 360;
                }
            }
            // Relation mirrors the sign of the result. Exactly 0 is recorded as NoRotate.
            if (rotateAngle > 0) decision.Relation = GeometryHelper.AngleRelation.Clockwise_Right;
            else if (rotateAngle < 0) decision.Relation = GeometryHelper.AngleRelation.Anticlockwise_Left;
            else if (rotateAngle == 0) decision.Relation = GeometryHelper.AngleRelation.NoRotate;
            decision.RotateAngle = rotateAngle;
            return rotateAngle;
        }

        /// <summary>
        /// 路径的切线和从那个站点切入
        /// </summary>
        /// <param name="path"></param>
        /// <param name="from"></param>
        /// <returns></returns>
        public static double? PathAngleWithEnter(this IPath path, IStation from)
        {
            // Gives the tangent pointing into the path from the given station, in degrees. At the
            // end point, 180 is added to the end tangent, so the result is not normalised.
            var station = path.StationInfos.Where(x => x.StationModel == from).FirstOrDefault();
            if (station == null) return null;
            if (station.RelationType == DalmeTo.RelationTypeEnum.StartPoint && path.StartPointRadian != null) return GeometryHelper.RadianToAngle(path.StartPointRadian.Value);
            else if (station.RelationType == DalmeTo.RelationTypeEnum.EndPoint && path.EndPointRadian != null) return GeometryHelper.RadianToAngle(path.EndPointRadian.Value) + 180;
            // Returns null when the station is not on this path or the tangent at that end is
            // missing.
            return null;
        }

        /// <summary>
        /// 路径的切线和从那个站点切出去
        /// </summary>
        /// <param name="path"></param>
        /// <param name="from"></param>
        /// <returns></returns>
        public static double? PathAngleWithExit(this IPath path, IStation from)
        {
            // The opposite of PathAngleWithEnter: the direction leaving the path toward the
            // station. Here 180 is added at the start point instead of the end point.
            var station = path.StationInfos.Where(x => x.StationModel == from).FirstOrDefault();
            if (station == null) return null;
            if (station.RelationType == DalmeTo.RelationTypeEnum.StartPoint && path.StartPointRadian != null) return GeometryHelper.RadianToAngle(path.StartPointRadian.Value) + 180;
            else if (station.RelationType == DalmeTo.RelationTypeEnum.EndPoint && path.EndPointRadian != null) return GeometryHelper.RadianToAngle(path.EndPointRadian.Value);
            return null;
        }

        /// <summary>
        /// 取出这段路径的限制条件
        /// </summary>
        /// <param name="decision"></param>
        /// <returns></returns>
        public static List<(Restriction.ModeType, IRestriction)> GetRestriction(this Decision decision)
        {
            // Restrictions are collected in the fixed order path, in-station, out-station, and
            // each is tagged with its source. A restriction appearing in more than one place is
            // listed once per place.
            var result = new List<(Restriction.ModeType, IRestriction)>();
            if (decision.Info.CurPath.Path.Restrictions.Count > 0)
            {
                decision.Info.CurPath.Path.Restrictions.Foreach(restriction =>
                {
                    result.Add((Restriction.ModeType.Path, restriction));
                });
            }

            // Missing stations are skipped, but the path's own restriction list must exist.
            if (decision.Info.CurPath.InStation?.Restrictions.Count > 0)
            {
                decision.Info.CurPath.InStation?.Restrictions.Foreach(restriction =>
                {
                    result.Add((Restriction.ModeType.InStation, restriction));
                });
            }

            if (decision.Info.CurPath.OutStation?.Restrictions.Count > 0)
            {
                decision.Info.CurPath.OutStation?.Restrictions.Foreach(restriction =>
                {
                    result.Add((Restriction.ModeType.OutStation, restriction));
                });
            }

            return result;
        }
        /// <summary>
        /// 取出这段路径的限制条件
        /// </summary>
        /// <param name="decision"></param>
        /// <returns></returns>
        public static List<(Restriction.ModeType, IRestriction)> GetRestrictionFromInStation(this Decision decision)
        {
            // Only the in-station's restrictions are returned, tagged InStation. The list is empty
            // when there is no in-station or it has none.
            var result = new List<(Restriction.ModeType, IRestriction)>();
            if (decision.Info.CurPath.InStation?.Restrictions.Count > 0)
            {
                decision.Info.CurPath.InStation?.Restrictions.Foreach(restriction =>
                {
                    result.Add((Restriction.ModeType.InStation, restriction));
                });
            }
            return result;
        }
    }

}
