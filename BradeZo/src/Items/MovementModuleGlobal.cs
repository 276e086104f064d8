/*
 * Builds a process-wide singleton that registers the movement and pallet modules used to resolve a
 * Decision, and holds the pallet-angle arithmetic those modules share. Init creates seventeen
 * modules through DecisionHelper.MovementModuleFactory and passes each one, together with an
 * action lambda, to DecisionHelper.AddCalc. Each module pairs a predicate, which reads the
 * Decision's path angles, forbidden angles, device capabilities, restrictions and cargo, with an
 * action that writes heading, rotation or pallet fields back onto that same Decision. Modules 1 to
 * 5 use ActionMode.Go, 6 to 12 use ActionMode.Rotate and 13 to 17 use ActionMode.PalletRotate. The
 * pallet actions cast WorkAngle to double, so a travel or rotation action must already have set
 * it. PalletInAngle2 and PalletAngleCalc2 work out the current and target pallet angles from the
 * AGV, path and working angles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Items.RestrictionType;
using static BradeZo.Items.BaseItem;

namespace BradeZo.Items
{
    /// <summary>
    /// Apart from Movements, the methods keep no state of their own; every result is written onto
    /// the Decision argument.
    /// </summary>
    public class MovementModuleGlobal : IDisposable
    {
        #region 实例 ==============
        /// <summary>
        /// Created by the static initializer before the first read of Instance. Init is not called
        /// here, so the modules are registered only once a caller invokes Init on this instance.
        /// </summary>
        private static MovementModuleGlobal instance = new MovementModuleGlobal();
        public static MovementModuleGlobal Instance
        {
            get { return instance; }
        }
        #endregion

        /// <summary>
        /// Public and settable, so callers can replace the whole list. The name indexer and Dispose
        /// both act on whichever list is current.
        /// </summary>
        public SafeList<IMovementModule> Movements { get; set; } = new SafeList<IMovementModule>();

        /// <summary>
        /// Returns the first module whose Name equals the key under ordinal, case-sensitive string
        /// equality, or null when none matches. When names are duplicated, the one earlier in list
        /// order wins.
        /// </summary>
        public IMovementModule this[string name]
        {
            get { return Movements.Where(x => x.Name == name).FirstOrDefault(); }
        }
        /// <summary>
        /// Only empties Movements. The static instance stays usable, and nothing registered through
        /// DecisionHelper.AddCalc in Init is touched.
        /// </summary>
        public void Dispose()
        {
            Movements.Clear();
        }

        /// <summary>
        ///  托盘方向计算
        /// </summary>
        public void PalletInAngle(Decision decision)
        {
            // Delegates unchanged to PalletInAngle2, so callers of either name get the same
            // result.
            PalletInAngle2(decision);
        }

        /// <summary>
        /// Recomputes Info.CurPalletAngle from the path entry direction plus the current offset
        /// between AGV and pallet, snapped to a quarter turn. WorkAngle must be non-null because of
        /// the double cast. The old CurPalletAngle is used only to measure the offset and is then
        /// overwritten.
        /// </summary>
        public void PalletInAngle2(Decision decision)
        {
            // Item1 is the AngleRelation between the two headings and Item2 is the size of the
            // gap. Only Item2 is snapped below; Item1 later supplies the sign.
            var offsetAngle = GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, decision.Info.CurPalletAngle);

            // Snaps the gap to 0, 90 or 180. A gap from 0 up to but not including 45 gives 0, from
            // 45 up to but not including 135 gives 90, and from 135 to 180 gives 180. For example,
            // 100 becomes 90 and 44.9 becomes 0. A gap outside 0 to 180 matches no branch and is
            // kept as it is.
            if (offsetAngle.Item2 >= 135 && offsetAngle.Item2 <= 180)
                offsetAngle.Item2 = 180;
            else if (offsetAngle.Item2 >= 45 && offsetAngle.Item2 < 135)
                offsetAngle.Item2 = 90;
            else if (offsetAngle.Item2 >= 0 && offsetAngle.Item2 < 45)
                offsetAngle.Item2 = 0;

            // The pallet entry heading is the path's entry angle minus the working angle,
            // normalized by AngleStd. With InAngle 30 and WorkAngle 90, this is AngleStd(-60).
            var palletInAngle = GeometryHelper.AngleStd(decision.Info.CurPath.InAngle - (double)decision.WorkAngle);

            // The snapped gap is subtracted when the relation is Anticlockwise_Left and added
            // otherwise. For example, an entry heading of 30, a snapped gap of 90 and relation
            // Anticlockwise_Left give -60. This sum is stored without passing through AngleStd.
            decision.Info.CurPalletAngle = palletInAngle + (offsetAngle.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left ? -offsetAngle.Item2 : offsetAngle.Item2);
        }


        /// <summary>
        /// Delegates unchanged to PalletAngleCalc2; the actions of modules 14 and 15 call this
        /// name.
        /// </summary>
        public void PalletAngleCalc(Decision decision)
        {
            PalletAngleCalc2(decision);
        }
        /// <summary>
        /// Sets both Info.CurPalletAngle and TargetPalletAngle, but only while some cargo area has
        /// at least one child. Otherwise both fields are left untouched.
        /// </summary>
        public void PalletAngleCalc2(Decision decision)
        {
            // The as cast yields null when Info.Dev is not an IAgv, and reading CargoAreas on null
            // then throws, so this method expects an AGV device.
            var cargoAreas = (decision.Info.Dev as IAgv).CargoAreas;
            // The null-conditional chain turns a null CargoAreas or a null Children into a null
            // result rather than an exception, and `is true` treats that null as no cargo.
            if (cargoAreas?.Any(x=>x.Children?.Count > 0) is true)
            {

                // This call must come first, because the target below is built on the
                // CurPalletAngle it writes.
                PalletInAngle2(decision);

                // This is the direction the pallet should face on leaving: the path exit angle
                // minus the working angle, normalized.
                var palletTargetDirAngle = GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - (double)decision.WorkAngle);
                var diffAngle = GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, palletTargetDirAngle);
                // This is the signed turn from the AGV heading to that direction: Item2, negated
                // when the relation is Anticlockwise_Left. The same three-line pattern recurs in
                // every pallet module below.
                var diffRotateAngle = diffAngle.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left ? -diffAngle.Item2 : diffAngle.Item2;
                // The target is the freshly snapped pallet angle plus the signed turn. For
                // example, a pallet at 90 with a turn of -90 gets a target of 0. The sum is stored
                // without AngleStd.
                decision.TargetPalletAngle = decision.Info.CurPalletAngle + diffRotateAngle;
            }


        }

        /// <summary>
        /// 初始化平台控制模块集合
        /// </summary>
        public void Init()
        {
            // Module 1 uses ActionMode.Go and travels straight at working angle 0. The first
            // lambda is the predicate and returns whether the module fits the Decision. The second
            // lambda, passed to AddCalc, writes the chosen heading. Unlike the other
            // registrations, this factory call passes no trailing integers.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("正向行驶", 1, ActionMode.Go, (decision) =>
            {
                #region 正向行驶执行规则

                // This is the misalignment left between AGV and path once the planned RotateAngle
                // is taken into account. For example, AgvPathDiffAngle 12 and RotateAngle 10 give
                // 2.
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle - decision.RotateAngle);
                // This is the tolerance for matching TargetWorkAngle to 0. The value 30 survives
                // only when Info or Dev is null; otherwise the device's MaxTurnAngle replaces it.
                var resolutionDegree = 30d;
                if (decision.Info != null && decision.Info.Dev != null)
                {
                    resolutionDegree = decision.Info.Dev.MaxTurnAngle;
                }
                // A null TargetWorkAngle lets this heading compete. A set target must lie within
                // the tolerance of 0, so a target of 90 with MaxTurnAngle 10 skips this module.
                if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, resolutionDegree))
                {
                    // Rejects the module when leaving along the path would point the AGV in a
                    // forbidden direction, that is, the exit angle minus working angle 0.
                    if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - 0)))
                    {
                        return false;
                    }
                    // Accepts the module when the misalignment is strictly below MaxTurnAngle.
                    // With MaxTurnAngle 10, a misalignment of 9.9 passes and 10 does not.
                    if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle)
                        return true;
                    // This second chance applies only when SwingAngle holds a value. The
                    // misalignment is then recomputed from AgvPathDiffAngleWithSwing, whose Value
                    // is read without a null test, so that property must be set whenever
                    // SwingAngle is.
                    if (decision.SwingAngle is double)
                    {
                        var diffAngle2 = DecisionHelper.AngleStd2(decision.AgvPathDiffAngleWithSwing.Value + 0);
                        if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle)
                            return true;
                    }

                }
                return false;
                #endregion

            }), (decision) =>
            {
                // WorkAngle is assigned first because GetMegerIntoAngle receives it, as a double,
                // to produce MergeIntoAngle.
                decision.WorkAngle = 0;
                decision.MergeIntoAngle = DecisionHelper.GetMegerIntoAngle(decision, (double)decision.WorkAngle);
                decision.Action = ActionMode.Go;
            });


            // Module 2 uses ActionMode.Go and drives backwards at working angle 180. The extra 180
            // in the misalignment lets a body facing against the path count as aligned. For
            // example, AgvPathDiffAngle -178 with RotateAngle 0 gives 2.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("反向行驶", 2, ActionMode.Go, (decision) =>
            {
                #region 反向行驶执行规则

                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle - decision.RotateAngle + 180);
                var resolutionDegree = 30d;

                // ForbiddenBackward vetoes the module before any geometry is checked.
                if (decision.ForbiddenBackward) return false;

                // This is an extra gate for AGVs that have TryFrontRun and can rotate or offset.
                // For them, reversing needs canReverse to be set below; otherwise the module is
                // rejected here.
                if(decision.Info.Dev is IAgv agv)
                {
                    if(agv.TryFrontRun && (agv.SupportRotate || agv.SupportOffset))
                    {
                        var canReverse = false;
                        if (decision.AllowBackward)
                        {
                            // When AllowBackward is set, the right-hand part of this condition is
                            // always true. Only the misalignment being under MaxTurnAngle then
                            // decides canReverse.
                            if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle && (!decision.Info.Dev.OneDirectionDev || decision.Info.Dev.OneDirectionDev && decision.AllowBackward))
                                canReverse = true;
                        }
                        else
                        {
                            // Without AllowBackward, reversing is allowed only when a
                            // WorkTrueAngleRestriction is present and the entry angle minus its
                            // WorkTrueAngle counts as 180.
                            if(decision.WorkTrueAngleRestriction != null)
                            {
                                // resolutionDegree is still 30 here, because the MaxTurnAngle
                                // assignment comes later, so this match uses the 30-degree
                                // tolerance. For example, an entry angle of 180 and a
                                // WorkTrueAngle of 10 give 170, which lies within 30 of 180.
                                if (DecisionHelper.AngleIsEqual(GeometryHelper.AngleStd(decision.Info.PathInAngle - decision.WorkTrueAngleRestriction.WorkTrueAngle), 180, resolutionDegree))
                                    canReverse = true;
                            }
                        }

                        if (!canReverse)
                            return false;
                    }
                }

                // From this point the tolerance is the device's MaxTurnAngle, as in module 1.
                if (decision.Info != null && decision.Info.Dev != null)
                {
                    resolutionDegree = decision.Info.Dev.MaxTurnAngle;
                }
                if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 180, resolutionDegree))
                {
                    if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - 180)))
                    {
                        return false;
                    }
                    // This is the same test as in module 1, except that a OneDirectionDev also
                    // needs AllowBackward. Such a device with AllowBackward false is rejected even
                    // when perfectly aligned.
                    if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle && (!decision.Info.Dev.OneDirectionDev || decision.Info.Dev.OneDirectionDev && decision.AllowBackward))
                        return true;
                    if (decision.SwingAngle is double)
                    {
                        var diffAngle2 = DecisionHelper.AngleStd2(decision.AgvPathDiffAngleWithSwing.Value + 180);
                        // The swing retry is stricter: it ignores AllowBackward and rejects every
                        // OneDirectionDev.
                        if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle && (!decision.Info.Dev.OneDirectionDev))
                            return true;
                    }
                }
                return false;
                #endregion

            }, 2, 1, 0), (decision) =>
            {
                // Working angle 180 makes the later pallet arithmetic, exit angle minus WorkAngle,
                // face the opposite way from module 1.
                decision.WorkAngle = 180;
                decision.MergeIntoAngle = DecisionHelper.GetMegerIntoAngle(decision, (double)decision.WorkAngle);
                decision.Action = ActionMode.Go;
            });




            // Module 3 uses ActionMode.Go and travels sideways at the angle TargetWorkAngle gives,
            // for devices that support offset in any direction.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("自由漂移", 3, ActionMode.Go, (decision) =>
            {
                #region 自由漂移执行规则

                // A virtual path rejects the module. If CurPath is null, the chain yields null and
                // this check does not reject.
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                if (decision.ForbiddenOffset) return false;
                if (decision.Info.Dev.SupportOffset && decision.Info.Dev.AnyDirectionOffset)
                {
                    var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle);
                    // The predicate itself writes to the Decision here. When no target is set, it
                    // adopts the path entry angle as TargetWorkAngle, and that value remains even
                    // if the predicate then returns false.
                    if (decision.TargetWorkAngle == null)
                        decision.TargetWorkAngle = decision.Info.PathInAngle;

                    // Rejects the module when the resulting heading, exit angle minus target, is
                    // forbidden. For example, exit 90 and target 30 check direction 60.
                    if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - (double)decision.TargetWorkAngle)))
                    {
                        return false;
                    }
                    // Accepts the module whenever a target is present after the assignment above.
                    if (decision.TargetWorkAngle.HasValue)
                        return true;
                }
                return false;
                #endregion


            }, 2, 1, 10), (decision) =>
            {
                // Falls back to 0 if TargetWorkAngle is null when the action runs.
                decision.WorkAngle = decision.TargetWorkAngle is null? 0 : (double)decision.TargetWorkAngle;
                decision.MergeIntoAngle = DecisionHelper.GetMegerIntoAngle(decision, (double)decision.WorkAngle);
                decision.Action = ActionMode.Go;
            });

            // Module 4 uses ActionMode.Go and travels sideways to the left at working angle -90,
            // only for devices with SupportOffset. Module 5 mirrors it at +90.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("左漂移", 4, ActionMode.Go, (decision) =>
            {
                #region 左漂移执行规则
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                if (decision.ForbiddenOffset) return false;
                // The +90 shifts the misalignment so that an AGV turned a quarter against the path
                // counts as aligned. For example, AgvPathDiffAngle -88 with RotateAngle 0 gives 2.
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle - decision.RotateAngle + 90);
                if (decision.Info.Dev.SupportOffset)
                {
                    // Target matching is tighter than in modules 1 and 2: half of MaxTurnAngle.
                    // With MaxTurnAngle 20, a target of -85 matches and -75 does not.
                    if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, -90, decision.Info.Dev.MaxTurnAngle / 2))
                    {
                        // Subtracting -90 means the direction checked is the exit angle plus 90.
                        if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - -90)))
                        {
                            return false;
                        }
                        if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle && decision.Info.Dev.SupportOffset)
                            return true;
                        if (decision.SwingAngle is double)
                        {
                            var diffAngle2 = DecisionHelper.AngleStd2(decision.AgvPathDiffAngleWithSwing.Value + 90);
                            if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle && decision.Info.Dev.SupportOffset)
                                return true;
                        }
                    }
                }
                return false;
                #endregion

            }, 2, 1, 10), (decision) =>
            {
                // This negative working angle is what the later pallet calculations subtract from
                // the exit angle.
                decision.WorkAngle = -90;
                decision.MergeIntoAngle = DecisionHelper.GetMegerIntoAngle(decision, (double)decision.WorkAngle);
                decision.Action = ActionMode.Go;
            });

            // Module 5 is the right-hand counterpart of module 4: the misalignment is shifted by
            // -90, the target is matched to 90, and the working angle is 90.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("右漂移", 5, ActionMode.Go, (decision) =>
            {
                #region 右漂移执行规则
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                if (decision.ForbiddenOffset) return false;
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle - decision.RotateAngle - 90);
                if (decision.Info.Dev.SupportOffset)
                {
                    if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 90, decision.Info.Dev.MaxTurnAngle / 2))
                    {
                        if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - 90)))
                        {
                            return false;
                        }
                        if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle && decision.Info.Dev.SupportOffset)
                            return true;
                        if (decision.SwingAngle is double)
                        {
                            var diffAngle2 = DecisionHelper.AngleStd2(decision.AgvPathDiffAngleWithSwing.Value - 90);
                            if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle && decision.Info.Dev.SupportOffset)
                                return true;
                        }
                    }

                }
                return false;
                #endregion

            }, 2, 1, 10), (decision) =>
            {
                decision.WorkAngle = 90;
                decision.MergeIntoAngle = DecisionHelper.GetMegerIntoAngle(decision, (double)decision.WorkAngle);
                decision.Action = ActionMode.Go;
            });

            // Module 6 uses ActionMode.Rotate for a quarter turn to the right. The predicate runs
            // a chain of vetoes, then three alternative ways to accept. The action repeats the
            // same branching to pick a working angle and calls GetRotate with Auto.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("右转", 6, ActionMode.Rotate, (decision) =>
            {
                #region 右转执行规则
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                // A path model or in-station rule that demands anticlockwise rotation excludes
                // this module. A null model or null station imposes nothing.
                var pathModel = decision?.Info?.CurPath?.Path?.Model as IPathModel;

                if (pathModel != null)
                {
                    if (pathModel.RotateDirection == RotateDirectionEnum.Anticlockwise)
                        return false;
                }

                if (decision?.Info?.CurPath?.InStation?.RotateDirection == RotateDirectionEnum.Anticlockwise)
                    return false;

                // This is the misalignment after a 90-degree turn; a value near 0 means the turn
                // would line the AGV up with the path.
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle - 90);
                if (decision.Info.Dev.SupportRotate && !decision.AllowBackward)
                {

                    // Applies to a one-direction AGV, found through the Decision's grandparent
                    // rather than Info.Dev, when rotation is supported and backward travel is not
                    // allowed. The module is rejected when the diff lies strictly between 135 and
                    // 225 or between -225 and -135. So 180 is rejected and 100 is not.
                    if (decision?.Parent?.Parent?.Agv?.OneDirectionDev is true)
                    {
                        if ((diffAngle > 135 && diffAngle < 225) || (diffAngle > -225 && diffAngle < -135))
                        {
                            return false;
                        }
                    }
                }


                // ForbiddenRotate vetoes first. Then the heading after turning right, the current
                // AGV angle plus 90, must not be forbidden.
                if (decision.ForbiddenRotate) return false;
                if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 90)))
                {
                    return false;
                }

                // A non-empty forbidden list opens a special route. agvEqInAngle is the entry
                // angle measured from the turned body. When the misalignment lies within a third
                // of MaxTurnAngle of it, the sign from GetRotateAngle decides alone.
                if (decision.ForbiddenAngle != null && decision.ForbiddenAngle.Count > 0)
                {
                    if (!DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 90)))
                    {
                        var agvEqInAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - (decision.Info.CurAgvAngle + 90));
                        var agvOutDiffAngle = DecisionHelper.AngleStd2(diffAngle - agvEqInAngle);
                        if (Math.Abs(agvOutDiffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                        {
                            // Only a positive rotation suits a right turn, so zero or negative
                            // rejects. A null result makes the lifted comparison false, so null is
                            // accepted.
                            var rem = DecisionHelper.GetRotateAngle(decision, agvEqInAngle);
                            if (rem <= 0) return false;
                            return true;
                        }
                    }
                }

                // This is the default route when there is no target, or a target within 1 degree
                // of 0.
                if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, 1))
                {
                    // Any AGV with SupportOffset is accepted at once, before the rotation checks.
                    if (decision.Info?.Dev is IAgv a)
                        if (a.SupportOffset)
                            return true;
                    // Otherwise the module accepts when rotating to heading 0, or failing that to
                    // 180, is close to a right quarter turn. For example, a rotation of 85 with
                    // MaxTurnAngle 10 passes and 70 fails. A null rotation fails the `is double`
                    // pattern.
                    if (DecisionHelper.GetRotateAngle(decision, 0) is double rotateTo0
                        && Math.Abs(rotateTo0 - 90) < decision.Info.Dev.MaxTurnAngle)
                        return true;
                    else if (DecisionHelper.GetRotateAngle(decision, 180) is double rotateTo180
                        && Math.Abs(rotateTo180 - 90) < decision.Info.Dev.MaxTurnAngle)
                        return true;
                    return false;
                }
                else
                {
                    // For an explicit non-zero target, the misalignment minus the target must lie
                    // within a third of MaxTurnAngle, and then the same sign rule as above
                    // applies.
                    if (decision.TargetWorkAngle != null)
                    {
                        var diffAngle2 = DecisionHelper.AngleStd2(diffAngle - (double)decision.TargetWorkAngle);
                        if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                        {
                            var doo = DecisionHelper.GetRotateAngle(decision, (double)decision.TargetWorkAngle);
                            if (doo <= 0) return false;
                            return true;
                        }
                    }



                    return false;
                }
                #endregion

            }, 10, 1, 50), (decision) =>
            {
                // The action mirrors the predicate's branches to choose WorkAngle and call
                // GetRotate. If the forbidden list is non-empty and the turned heading is allowed,
                // the later branches are never tried. WorkAngle is then left unset here whenever
                // the inner angle test fails.
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle - 90);
                if (decision.ForbiddenAngle != null && decision.ForbiddenAngle.Count > 0
                    && !DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 90)))
                {
                    var agvEqInAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - (decision.Info.CurAgvAngle + 90));
                    var agvOutDiffAngle = DecisionHelper.AngleStd2(diffAngle - agvEqInAngle);
                    if (Math.Abs(agvOutDiffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = agvEqInAngle;
                        DecisionHelper.GetRotate(decision, agvEqInAngle, BaseItem.RotateDirectionEnum.Auto);
                    }
                }
                else if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, 1))
                {
                    // Heading 0 is tried first and 180 only when 0 does not fit, in the same order
                    // as the predicate.
                    if (DecisionHelper.GetRotateAngle(decision, 0) is double rotateTo0
                        && Math.Abs(rotateTo0 - 90) < decision.Info.Dev.MaxTurnAngle)
                    {
                        decision.WorkAngle = 0;
                        DecisionHelper.GetRotate(decision, 0, BaseItem.RotateDirectionEnum.Auto);
                    }
                    else if (DecisionHelper.GetRotateAngle(decision, 180) is double rotateTo180
                        && Math.Abs(rotateTo180 - 90) < decision.Info.Dev.MaxTurnAngle)
                    {
                        decision.WorkAngle = 180;
                        DecisionHelper.GetRotate(decision, 180, BaseItem.RotateDirectionEnum.Auto);
                    }
                }
                else if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle - (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = decision.TargetWorkAngle;
                        DecisionHelper.GetRotate(decision, (double)decision.TargetWorkAngle, BaseItem.RotateDirectionEnum.Auto);
                    }
                }

                // These two fields are set whichever branch ran, including when no branch assigned
                // WorkAngle.
                decision.Action = ActionMode.Rotate;
                decision.NeedRotate = true;
            });

            // Module 7 is the left quarter turn. It excludes clockwise rules, shifts the
            // misalignment by +90 and checks the heading CurAgvAngle minus 90. It requires a
            // negative rotation where module 6 requires a positive one.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("左转", 7, ActionMode.Rotate, (decision) =>
            {
                #region 左转执行规则
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                var pathModel = decision?.Info?.CurPath?.Path?.Model as IPathModel;

                if (pathModel != null)
                {
                    if (pathModel.RotateDirection == RotateDirectionEnum.Clockwise)
                        return false;
                }

                if (decision?.Info?.CurPath?.InStation?.RotateDirection == RotateDirectionEnum.Clockwise)
                    return false;

                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle + 90);
                if (decision.Info.Dev.SupportRotate && !decision.AllowBackward)
                {

                    if (decision?.Parent?.Parent?.Agv?.OneDirectionDev is true)
                    {
                        if ((diffAngle > 135 && diffAngle < 225) || (diffAngle > -225 && diffAngle < -135))
                        {
                            return false;
                        }
                    }
                }

                if (decision.ForbiddenRotate) return false;
                if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle - 90)))
                {
                    return false;
                }


                if (decision.ForbiddenAngle != null && decision.ForbiddenAngle.Count > 0)
                {
                    if (!DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle - 90)))
                    {
                        var agvEqInAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - (decision.Info.CurAgvAngle - 90));
                        var agvOutDiffAngle = DecisionHelper.AngleStd2(diffAngle - agvEqInAngle);
                        if (Math.Abs(agvOutDiffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                        {
                            var rem = DecisionHelper.GetRotateAngle(decision, agvEqInAngle);
                            // Zero or a positive rotation rejects a left turn. A null rotation
                            // passes, because a comparison with null is false.
                            if (rem >= 0) return false;
                            return true;
                        }
                    }
                }


                if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, 1))
                {
                    if (decision.Info?.Dev is IAgv a)
                        if (a.SupportOffset)
                            return true;
                    // The rotation is compared with -90 through AngleStd2(rotation + 90). A
                    // rotation of -85 gives 5 and passes with MaxTurnAngle 10.
                    if (DecisionHelper.GetRotateAngle(decision, 0) is double rotateTo0 
                        && Math.Abs(DecisionHelper.AngleStd2(rotateTo0 + 90)) < decision.Info.Dev.MaxTurnAngle)
                        return true;
                    else if (DecisionHelper.GetRotateAngle(decision, 180) is double rotateTo180 
                        && Math.Abs(DecisionHelper.AngleStd2(rotateTo180 + 90)) < decision.Info.Dev.MaxTurnAngle)
                        return true;
                    return false;
                }
                else
                {
                    if (decision.TargetWorkAngle != null)
                    {
                        var diffAngle2 = DecisionHelper.AngleStd2(diffAngle - (double)decision.TargetWorkAngle);
                        if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                        {
                            var doo = DecisionHelper.GetRotateAngle(decision, (double)decision.TargetWorkAngle);
                            if (doo >= 0) return false;
                            return true;
                        }
                    }



                    return false;
                }
                #endregion

            }, 10, 1, 50), (decision) =>
            {
                // Same branch structure as the module 6 action, with the left-turn offsets.
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle + 90);
                if (decision.ForbiddenAngle != null && decision.ForbiddenAngle.Count > 0
                    && !DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle - 90)))
                {
                    var agvEqInAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - (decision.Info.CurAgvAngle - 90));
                    var agvOutDiffAngle = DecisionHelper.AngleStd2(diffAngle - agvEqInAngle);
                    if (Math.Abs(agvOutDiffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = agvEqInAngle;
                        DecisionHelper.GetRotate(decision, agvEqInAngle, BaseItem.RotateDirectionEnum.Auto);
                    }
                }
                else if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, 1))
                {
                    if (DecisionHelper.GetRotateAngle(decision, 0) is double rotateTo0 
                        && Math.Abs(DecisionHelper.AngleStd2(rotateTo0 + 90)) < decision.Info.Dev.MaxTurnAngle)
                    {
                        decision.WorkAngle = 0;
                        DecisionHelper.GetRotate(decision, 0, BaseItem.RotateDirectionEnum.Auto);
                    }
                    else if (DecisionHelper.GetRotateAngle(decision, 180) is double rotateTo180 
                        && Math.Abs(DecisionHelper.AngleStd2(rotateTo180 + 90)) < decision.Info.Dev.MaxTurnAngle)
                    {
                        decision.WorkAngle = 180;
                        DecisionHelper.GetRotate(decision, 180, BaseItem.RotateDirectionEnum.Auto);
                    }

                }
                else if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle - (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = decision.TargetWorkAngle;
                        DecisionHelper.GetRotate(decision, (double)decision.TargetWorkAngle, BaseItem.RotateDirectionEnum.Auto);
                    }

                }

                decision.Action = ActionMode.Rotate;
                decision.NeedRotate = true;
            });


            // Module 8 uses ActionMode.Rotate for a half turn done clockwise. Module 9 has the
            // same predicate and differs only in the direction passed to GetRotate.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("180度转向", 8, ActionMode.Rotate, (decision) =>
            {
                #region 180度转向执行规则
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;

                var pathModel = decision?.Info?.CurPath?.Path?.Model as IPathModel;
                // Both the in-station and the path-model rotate direction must be Auto. A null
                // station or null model makes the != test true, so the module rejects.
                if (decision?.Info?.CurPath?.InStation?.RotateDirection != RotateDirectionEnum.Auto)
                    return false;
                if (pathModel?.RotateDirection != RotateDirectionEnum.Auto)
                    return false;

                // This is the misalignment after a half turn. For example, AgvPathDiffAngle -178
                // gives 2, meaning a 180-degree turn would align the AGV.
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle + 180);
                if (decision.ForbiddenRotate) return false;
                if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 180)))
                {
                    return false;
                }

                if (decision.ForbiddenAngle != null && decision.ForbiddenAngle.Count > 0)
                {
                    if (!DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 180)))
                    {
                        var agvEqInAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - (decision.Info.CurAgvAngle + 180));
                        var agvOutDiffAngle = DecisionHelper.AngleStd2(diffAngle - agvEqInAngle);
                        if (Math.Abs(agvOutDiffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                        {
                            var rem = DecisionHelper.GetRotateAngle(decision, agvEqInAngle);

                            // A known rotation of 90 degrees or less is not a half turn and
                            // rejects, while a null rotation accepts. For example, -60 rejects and
                            // 170 accepts.
                            if (rem is double && Math.Abs((double)rem) <= 90) return false;
                            return true;
                        }
                    }
                }


                // With no target, or a target of 0, the module accepts when the half-turn
                // misalignment is within a third of MaxTurnAngle.
                if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, 1))
                {
                    if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                        return true;

                    // The second test subtracts 180 from the absolute misalignment. Any value
                    // below 180 plus a third of MaxTurnAngle therefore passes when rotation is
                    // supported and AllowBackward is set. For example, a misalignment of 170 gives
                    // -10.
                    if (Math.Abs(diffAngle) - 180 < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate && decision.AllowBackward)
                        return true;
                }
                else if (decision.TargetWorkAngle != null && DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 180, 1))
                {
                    // A target of 180 within 1 degree and any other target run the same test: the
                    // misalignment plus the target within a third of MaxTurnAngle, then the rem
                    // rule above.
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        var rem = DecisionHelper.GetRotateAngle(decision, (double)decision.TargetWorkAngle);

                        if (rem is double && Math.Abs((double)rem) <= 90)
                            return false;
                        return true;
                    }
                }
                else if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        var rem = DecisionHelper.GetRotateAngle(decision, (double)decision.TargetWorkAngle);

                        if (rem is double && Math.Abs((double)rem) <= 90) return false;
                        return true;
                    }
                }

                return false;
                #endregion

            }, 10, 1, 100), (decision) =>
            {
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle + 180);
                if (decision.ForbiddenAngle != null && decision.ForbiddenAngle.Count > 0
                    && !DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 180)))
                {
                    var agvEqInAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - (decision.Info.CurAgvAngle + 180));
                    var agvOutDiffAngle = DecisionHelper.AngleStd2(diffAngle - agvEqInAngle);
                    if (Math.Abs(agvOutDiffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = agvEqInAngle;
                        // Every branch of this action passes Clockwise, fixing the turn direction
                        // rather than leaving it to Auto.
                        DecisionHelper.GetRotate(decision, agvEqInAngle, BaseItem.RotateDirectionEnum.Clockwise);
                    }
                }
                else if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, 1))
                {
                    if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = 0;
                        DecisionHelper.GetRotate(decision, 0, BaseItem.RotateDirectionEnum.Clockwise);
                    }
                    else if (Math.Abs(diffAngle) - 180 < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate && decision.AllowBackward)
                    {
                        decision.WorkAngle = 180;
                        DecisionHelper.GetRotate(decision, 180, BaseItem.RotateDirectionEnum.Clockwise);
                    }
                }
                else if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = decision.TargetWorkAngle;

                        DecisionHelper.GetRotate(decision, (double)decision.TargetWorkAngle + 0, BaseItem.RotateDirectionEnum.Clockwise);
                    }

                }

                // These are set regardless of whether any branch assigned WorkAngle.
                decision.Action = ActionMode.Rotate;
                decision.NeedRotate = true;
            });


            // Module 9 runs the same checks as module 8, with Anticlockwise passed to GetRotate in
            // every branch of its action.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("180度转向_逆时针", 9, ActionMode.Rotate, (decision) =>
            {
                #region 180度转向执行规则 逆时针
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                var pathModel = decision?.Info?.CurPath?.Path?.Model as IPathModel;
                if (decision?.Info?.CurPath?.InStation?.RotateDirection != RotateDirectionEnum.Auto)
                    return false;
                if (pathModel?.RotateDirection != RotateDirectionEnum.Auto)
                    return false;

                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle + 180);
                if (decision.ForbiddenRotate) return false;
                if (DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 180)))
                {
                    return false;
                }

                if (decision.ForbiddenAngle != null && decision.ForbiddenAngle.Count > 0)
                {
                    if (!DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 180)))
                    {
                        var agvEqInAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - (decision.Info.CurAgvAngle + 180));
                        var agvOutDiffAngle = DecisionHelper.AngleStd2(diffAngle - agvEqInAngle);
                        if (Math.Abs(agvOutDiffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                        {
                            var rem = DecisionHelper.GetRotateAngle(decision, agvEqInAngle);

                            if (rem is double && Math.Abs((double)rem) <= 90) return false;
                            return true;
                        }
                    }
                }


                if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, 1))
                {
                    if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                        return true;

                    if (Math.Abs(diffAngle) - 180 < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate && decision.AllowBackward)
                        return true;
                }
                else if (decision.TargetWorkAngle != null && DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 180, 1))
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        var rem = DecisionHelper.GetRotateAngle(decision, (double)decision.TargetWorkAngle);

                        if (rem is double && Math.Abs((double)rem) <= 90)
                            return false;
                        return true;
                    }
                }
                else if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        var rem = DecisionHelper.GetRotateAngle(decision, (double)decision.TargetWorkAngle);

                        if (rem is double && Math.Abs((double)rem) <= 90) return false;
                        return true;
                    }
                }

                return false;
                #endregion

            }, 10, 1, 100), (decision) =>
            {
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle + 180);
                if (decision.ForbiddenAngle != null && decision.ForbiddenAngle.Count > 0
                    && !DecisionHelper.IsInForbiddenAngle(decision.ForbiddenAngle, GeometryHelper.AngleStd(decision.Info.CurAgvAngle + 180)))
                {
                    var agvEqInAngle = GeometryHelper.AngleStd(decision.Info.PathInAngle - (decision.Info.CurAgvAngle + 180));
                    var agvOutDiffAngle = DecisionHelper.AngleStd2(diffAngle - agvEqInAngle);
                    if (Math.Abs(agvOutDiffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = agvEqInAngle;
                        DecisionHelper.GetRotate(decision, agvEqInAngle, BaseItem.RotateDirectionEnum.Anticlockwise);
                    }
                }
                else if (decision.TargetWorkAngle == null || DecisionHelper.AngleIsEqual(decision.TargetWorkAngle, 0, 1))
                {
                    if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = 0;
                        DecisionHelper.GetRotate(decision, 0, BaseItem.RotateDirectionEnum.Anticlockwise);
                    }
                    else if (Math.Abs(diffAngle) - 180 < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate && decision.AllowBackward)
                    {
                        decision.WorkAngle = 180;
                        DecisionHelper.GetRotate(decision, 180, BaseItem.RotateDirectionEnum.Anticlockwise);
                    }
                }
                else if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        decision.WorkAngle = decision.TargetWorkAngle;

                        DecisionHelper.GetRotate(decision, (double)decision.TargetWorkAngle + 0, BaseItem.RotateDirectionEnum.Anticlockwise);
                    }

                }

                decision.Action = ActionMode.Rotate;
                decision.NeedRotate = true;
            });

            // Module 10 uses ActionMode.Rotate to turn to an explicit TargetWorkAngle; without a
            // target it never applies.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("限定转角", 10, ActionMode.Rotate, (decision) =>
            {
                #region 限定转角执行规则
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle);
                if (decision.ForbiddenRotate) return false;

                if (decision.TargetWorkAngle != null)
                {
                    // The misalignment plus the target must lie within a third of MaxTurnAngle.
                    // For example, a misalignment of -88 and a target of 90 give 2.
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        var rm = DecisionHelper.GetRotateAngle(decision, (double)decision.TargetWorkAngle);
                        // A remaining rotation within 1 degree of 0 rejects, since there is
                        // nothing to turn.
                        if (DecisionHelper.AngleIsEqual(rm, 0, 1)) return false;
                        return true;
                    }

                }

                return false;
                #endregion

            }, 10, 1, 50), (decision) =>
            {
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle);
                if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle / 3 && decision.Info.Dev.SupportRotate)
                    {
                        // WorkAngle and the GetRotate call depend on the predicate's window still
                        // holding. Action and NeedRotate are set in any case.
                        decision.WorkAngle = decision.TargetWorkAngle;
                        DecisionHelper.GetRotate(decision, (double)decision.TargetWorkAngle, BaseItem.RotateDirectionEnum.Auto);
                    }

                }
                decision.Action = ActionMode.Rotate;
                decision.NeedRotate = true;


            });


            // Module 11 uses ActionMode.Rotate for free clockwise rotation toward heading 0 or the
            // target, only for devices that support rotation.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("自由旋转", 11, ActionMode.Rotate, (decision) =>
            {
                #region 自由旋转执行规则
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                if (decision.ForbiddenRotate) return false;
                var pathModel = decision?.Info?.CurPath?.Path?.Model as IPathModel;
                if (decision.Info.Dev.SupportRotate)
                {
                    // Applies when the device can rotate to any angle, or when the in-station or
                    // path-model rotate direction is not Auto. A null station or model counts as
                    // not Auto here.
                    if (decision.Info.Dev.AnyAngleRotate || decision.Info.CurPath?.InStation?.RotateDirection != RotateDirectionEnum.Auto || pathModel?.RotateDirection != BaseItem.RotateDirectionEnum.Auto)
                    {
                       
                       
                        var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle);
                        // When both rules are Auto, an AGV already aligned with the path within
                        // MaxTurnAngle rejects.
                        if (decision?.Info?.CurPath?.InStation?.RotateDirection == RotateDirectionEnum.Auto && pathModel?.RotateDirection == BaseItem.RotateDirectionEnum.Auto)
                        {
                            if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle)
                                return false;
                        }

                        var diffAngle2 = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle + 180);
                        // When backward travel is possible, an AGV aligned in reverse within
                        // MaxTurnAngle also rejects.
                        if (!decision.Info.Dev.OneDirectionDev || decision.Info.Dev.OneDirectionDev && decision.AllowBackward)
                        {
                            if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle)
                                return false;
                        }

                        

                        if (decision.TargetWorkAngle == null) {

                            // GetRotate runs here only to measure the remaining turn. Relation and
                            // RotateAngle are saved before it and written back after it, so the
                            // predicate leaves both as they were.
                            var (relation, rotateAngle) = (decision.Relation, decision.RotateAngle);
                            var surAngle = DecisionHelper.GetRotate(decision, 0, BaseItem.RotateDirectionEnum.Clockwise);
                            (decision.Relation, decision.RotateAngle) = (relation, rotateAngle);
                            // A remaining turn under a third of MaxTurnAngle rejects. With
                            // MaxTurnAngle 30, a turn of 9 rejects and 12 accepts.
                            if (surAngle != null && Math.Abs((double)surAngle) < decision.Info.Dev.MaxTurnAngle /3)
                                return false;
                            return true;
                        }

                        if (decision.TargetWorkAngle != null)
                        {
                            // With a target, the turn is measured by GetRotateAngle, and no fields
                            // are saved around that call.
                            var surAngle = DecisionHelper.GetRotateAngle(decision,(double)decision.TargetWorkAngle);
                            if (surAngle != null && Math.Abs((double)surAngle) < decision.Info.Dev.MaxTurnAngle / 3)
                                return false;
                            return true;
                        }
                    }
                }

                return false;
                #endregion

            }, 10, 1, 50), (decision) =>
            {
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle);

                if (decision.TargetWorkAngle == null)
                {
                    // Without a target, the action turns clockwise to heading 0.
                    decision.WorkAngle = 0;

                    DecisionHelper.GetRotate(decision, 0, BaseItem.RotateDirectionEnum.Clockwise);
                }
                else if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    decision.WorkAngle = (double)decision.TargetWorkAngle;
                    DecisionHelper.GetRotate(decision, (double)decision.TargetWorkAngle, BaseItem.RotateDirectionEnum.Clockwise);


                }

                // Only a rotation larger than MaxTurnAngle, as read after GetRotate, marks the
                // Decision as rotating. A smaller rotation leaves Action and NeedRotate as they
                // were.
                if (Math.Abs(decision.RotateAngle) > decision.Info.Dev.MaxTurnAngle)
                {
                    decision.Action = ActionMode.Rotate;
                    decision.NeedRotate = true;
                }
            });



            // Module 12 is module 11 with Anticlockwise passed to GetRotate in both the predicate
            // and the action.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("自由旋转_逆时针", 12, ActionMode.Rotate, (decision) =>
            {
                #region 自由旋转逆时针执行规则
                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                if (decision.ForbiddenRotate) return false;
                var pathModel = decision?.Info?.CurPath?.Path?.Model as IPathModel;
                if (decision.Info.Dev.SupportRotate)
                {
                    if (decision.Info.Dev.AnyAngleRotate || decision.Info.CurPath?.InStation?.RotateDirection != RotateDirectionEnum.Auto || pathModel?.RotateDirection != BaseItem.RotateDirectionEnum.Auto)
                    {


                        var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle);
                        if (decision?.Info?.CurPath?.InStation?.RotateDirection == RotateDirectionEnum.Auto && pathModel?.RotateDirection == BaseItem.RotateDirectionEnum.Auto)
                        {
                            if (Math.Abs(diffAngle) < decision.Info.Dev.MaxTurnAngle)
                                return false;
                        }

                        var diffAngle2 = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle + 180);
                        if (!decision.Info.Dev.OneDirectionDev || decision.Info.Dev.OneDirectionDev && decision.AllowBackward)
                        {
                            if (Math.Abs(diffAngle2) < decision.Info.Dev.MaxTurnAngle)
                                return false;
                        }



                        if (decision.TargetWorkAngle == null)
                        {

                            var (relation, rotateAngle) = (decision.Relation, decision.RotateAngle);
                            var surAngle = DecisionHelper.GetRotate(decision, 0, BaseItem.RotateDirectionEnum.Anticlockwise);
                            (decision.Relation, decision.RotateAngle) = (relation, rotateAngle);
                            if (surAngle != null && Math.Abs((double)surAngle) < decision.Info.Dev.MaxTurnAngle / 3)
                                return false;
                            return true;
                        }

                        if (decision.TargetWorkAngle != null)
                        {
                            var surAngle = DecisionHelper.GetRotateAngle(decision, (double)decision.TargetWorkAngle);
                            if (surAngle != null && Math.Abs((double)surAngle) < decision.Info.Dev.MaxTurnAngle / 3)
                                return false;
                            return true;
                        }
                    }
                }

                return false;
                #endregion

            }, 10, 1, 50), (decision) =>
            {
                var diffAngle = DecisionHelper.AngleStd2(decision.AgvPathDiffAngle);

                if (decision.TargetWorkAngle == null)
                {
                    decision.WorkAngle = 0;

                    DecisionHelper.GetRotate(decision, 0, BaseItem.RotateDirectionEnum.Anticlockwise);
                }
                else if (decision.TargetWorkAngle != null)
                {
                    var diffAngle2 = DecisionHelper.AngleStd2(diffAngle + (double)decision.TargetWorkAngle);
                    decision.WorkAngle = (double)decision.TargetWorkAngle;
                    DecisionHelper.GetRotate(decision, (double)decision.TargetWorkAngle, BaseItem.RotateDirectionEnum.Anticlockwise);


                }

                if (Math.Abs(decision.RotateAngle) > decision.Info.Dev.MaxTurnAngle)
                {
                    decision.Action = ActionMode.Rotate;
                    decision.NeedRotate = true;
                }
            });

            // Module 13 uses ActionMode.PalletRotate and makes the pallet turn together with the
            // body. Restrictions are checked first, then cargo and the planned rotation.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("随动", 13, ActionMode.PalletRotate, (decision) =>
            {
                #region 随动执行规则

                if (decision.Info.Dev is IAgv agv)
                {
                    // GetRestriction yields tuples whose Item2 is the restriction. Only those that
                    // CheckRestriction accepts for this Decision are kept.
                    var restrictList = DecisionHelper.GetRestriction(decision).Where(x => DecisionHelper.CheckRestriction(decision, x)).ToList();
                    var mustDontWithRotateRestrictions = restrictList.Where(x => x.Item2 is MustDontWithRotateRestriction).Select(x => x.Item2).Cast<MustDontWithRotateRestriction>().ToList();
                    // A MustDontWithRotateRestriction is checked before any MustWithRotate one, so
                    // when both are present the module rejects. Ordering by `Owner is IStation`
                    // puts owners that are not stations first, and the module rejects when that
                    // first entry is non-null.
                    if (mustDontWithRotateRestrictions.Count > 0)
                    {
                        var mustDontWithRotateRestrictionV = mustDontWithRotateRestrictions.OrderBy(x => x.Owner is IStation).FirstOrDefault();
                        if (mustDontWithRotateRestrictionV != null)
                        {
                            return false;
                        }
                    }
                    // A MustWithRotateRestriction accepts the module whether or not the AGV
                    // carries cargo.
                    var mustWithRotateRestrictions = restrictList.Where(x => x.Item2 is MustWithRotateRestriction).Select(x => x.Item2).Cast<MustWithRotateRestriction>().ToList();
                    if (mustWithRotateRestrictions.Count > 0)
                    {
                        var mustWithRotateRestrictionsV = mustWithRotateRestrictions.OrderBy(x => x.Owner is IStation).FirstOrDefault();
                        if (mustWithRotateRestrictionsV != null)
                        {
                            return true;
                        }
                    }

                    // Without a veto or a demand, the AGV must carry cargo, meaning some cargo
                    // area has at least one child.
                    if (agv.CargoAreas?.Count > 0 && agv.CargoAreas.Where(x => x.Children?.Count > 0).Any())
                    {
                        // This is the normal follow case: a planned, non-zero rotation that is not
                        // a half turn. A RotateAngle of 90 lies 90 away from 180 and passes, while
                        // 178 lies 2 away and fails.
                        if (decision.NeedRotate && decision.RotateAngle != 0 && Math.Abs(Math.Abs(DecisionHelper.AngleStd2(decision.RotateAngle)) - 180) > 5) //旋转角度减去180度为正常为且不等于180度，说明需要托盘随动
                            return true;//无限制需求的正常随动条件，要有需求托盘旋转，有托盘，托盘旋转角度不等0的情况

                        if (decision.Info.Dev is IAgv devAgv)
                        {
                            // When EnablePalletRotateWithDetect is false, any planned non-zero
                            // rotation also accepts, including a half turn.
                            if (devAgv.EnablePalletRotateWithDetect == false)
                            {
                                if (decision.NeedRotate && decision.RotateAngle != 0)
                                    return true;//无检测相关的情况下的开启随动情况
                            }
                        }
                    }
                }
                return false;
                #endregion

            }, 3, 10, 5), (decision) =>
            {
                // paseVal is set when in-station restrictions demand follow even without body
                // rotation. The action reads GetRestrictionFromInStation, whereas the predicate
                // read GetRestriction.
                bool paseVal = false;//通行片无托盘随动
                var restrictList = DecisionHelper.GetRestrictionFromInStation(decision).Where(x => DecisionHelper.CheckRestriction(decision, x)).ToList();
                var mustWithRotateRestrictions = restrictList.Where(x => x.Item2 is MustWithRotateRestriction).Select(x => x.Item2).Cast<MustWithRotateRestriction>().ToList();
                if (mustWithRotateRestrictions.Count > 0)
                {
                    var mustWithRotateRestrictionsV = mustWithRotateRestrictions.OrderBy(x => x.Owner is IStation).FirstOrDefault();
                    if (mustWithRotateRestrictionsV != null)
                        paseVal = true;
                }
                // The follow branch is taken for a planned non-zero rotation, or when an
                // in-station rule demands it.
                if ((decision.NeedRotate && decision.RotateAngle != 0) || paseVal)
                {
                    decision.RotateWith = true;
                    // The pallet turn equals the body turn, stored in radians and converted back
                    // to degrees for the target. So a RotateAngle of 90 is stored as π/2 and adds
                    // 90.
                    decision.PalletRotateRadian = GeometryHelper.AngleToRadian(decision.RotateAngle);
                    decision.NeedPalletRotate = true;

                    // diffRotateAngle is worked out as in PalletAngleCalc2, so WorkAngle must
                    // already be set by a travel or rotation action.
                    var palletTargetDirAngle = GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - (double)decision.WorkAngle);
                    var diffAngle = GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, palletTargetDirAngle);
                    var diffRotateAngle = diffAngle.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left ? -diffAngle.Item2 : diffAngle.Item2;
                    // For example, CurPalletAngle 0, RotateAngle 90 and diffRotateAngle 0 give
                    // AngleStd(90). RotateWith, PalletRotateRadian and NeedPalletRotate are
                    // written only in this branch.
                    decision.TargetPalletAngle = GeometryHelper.AngleStd(decision.Info.CurPalletAngle + GeometryHelper.RadianToAngle(decision.PalletRotateRadian) + diffRotateAngle);
                }
                else
                {
                    // With no rotation and no demand, the target only follows the body's heading
                    // change, and the pallet-turn fields are left as they were.
                    var palletTargetDirAngle = GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - (double)decision.WorkAngle);
                    var diffAngle = GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, palletTargetDirAngle);
                    var diffRotateAngle = diffAngle.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left ? -diffAngle.Item2 : diffAngle.Item2;
                    decision.TargetPalletAngle = GeometryHelper.AngleStd(decision.Info.CurPalletAngle + diffRotateAngle);
                }


            });




            // Module 14 uses ActionMode.PalletRotate for the case where the body turns but the
            // pallet is not turned with it.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("不随动", 14, ActionMode.PalletRotate, (decision) =>
            {
                #region 不随动执行规则
                if (decision.Info.Dev is IAgv agv)
                {
                    // An in-station MustWithRotateRestriction excludes this module.
                    var restrictList = DecisionHelper.GetRestrictionFromInStation(decision).Where(x => DecisionHelper.CheckRestriction(decision, x)).ToList();
                    var mustWithRotateRestrictions = restrictList.Where(x => x.Item2 is MustWithRotateRestriction).Select(x => x.Item2).Cast<MustWithRotateRestriction>().ToList();
                    if (mustWithRotateRestrictions.Count > 0)
                    {
                        var mustWithRotateRestrictionsV = mustWithRotateRestrictions.OrderBy(x => x.Owner is IStation).FirstOrDefault();
                        if (mustWithRotateRestrictionsV != null)
                        {
                            return false;
                        }
                    }


                    // Requires cargo and a planned non-zero rotation.
                    if (agv.CargoAreas?.Count > 0 && agv.CargoAreas.Where(x => x.Children?.Count > 0).Any()
                        && decision.NeedRotate && decision.RotateAngle != 0)
                    {
                        return true;
                    }
                }
                return false;
                #endregion

            }, 3, 0, 0), (decision) =>
            {
                // Clears the pallet turn and sets a target that adds only the signed heading
                // change.
                if (decision.NeedRotate && decision.RotateAngle != 0)
                {
                    decision.RotateWith = false;
                    decision.PalletRotateRadian = 0;
                    decision.NeedPalletRotate = false;

                    var palletTargetDirAngle = GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - (double)decision.WorkAngle);
                    var diffAngle = GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, palletTargetDirAngle);
                    var diffRotateAngle = diffAngle.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left ? -diffAngle.Item2 : diffAngle.Item2;
                    decision.TargetPalletAngle = GeometryHelper.AngleStd(decision.Info.CurPalletAngle + diffRotateAngle);
                }
                // Runs after the branch above. Whenever a cargo area has children, it overwrites
                // CurPalletAngle and TargetPalletAngle through PalletAngleCalc2.
                PalletAngleCalc(decision);




            });




            // Module 15 uses ActionMode.PalletRotate for the case where the AGV carries cargo and
            // no body rotation is planned.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("托盘不旋转", 15, ActionMode.PalletRotate, (decision) =>
            {
                #region 不旋转托盘
                // This is the same in-station MustWithRotate veto as in modules 14, 16 and 17.
                // Here it runs before the device type test, so it applies to devices that are not
                // AGVs too.
                var restrictList = DecisionHelper.GetRestrictionFromInStation(decision).Where(x => DecisionHelper.CheckRestriction(decision, x)).ToList();
                var mustWithRotateRestrictions = restrictList.Where(x => x.Item2 is MustWithRotateRestriction).Select(x => x.Item2).Cast<MustWithRotateRestriction>().ToList();
                if (mustWithRotateRestrictions.Count > 0)
                {
                    var mustWithRotateRestrictionsV = mustWithRotateRestrictions.OrderBy(x => x.Owner is IStation).FirstOrDefault();
                    if (mustWithRotateRestrictionsV != null)
                    {
                        return false;
                    }
                }


                if (decision.Info.Dev is IAgv agv)
                {
                    // Unlike module 14, this requires NeedRotate to be false, and RotateAngle is
                    // not read.
                    if (agv.CargoAreas?.Count > 0 && agv.CargoAreas.Where(x => x.Children?.Count > 0).Any()
                        && !decision.NeedRotate)
                    {
                        return true;
                    }
                } return false;
                #endregion

            }, 3, 0, 0), (decision) =>
            {
                // Only recomputes the current and target pallet angles; the pallet-turn fields are
                // not written.
                PalletAngleCalc(decision);

            });




            // Module 16 uses ActionMode.PalletRotate to add a positive quarter turn of the pallet
            // on top of the body's heading change. It applies to any AGV carrying cargo unless an
            // in-station rule demands follow.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("托盘正方向90度", 16, ActionMode.PalletRotate, (decision) =>
            {
                #region 正方向旋转90度执行规则
                var restrictList = DecisionHelper.GetRestrictionFromInStation(decision).Where(x => DecisionHelper.CheckRestriction(decision, x)).ToList();
                var mustWithRotateRestrictions = restrictList.Where(x => x.Item2 is MustWithRotateRestriction).Select(x => x.Item2).Cast<MustWithRotateRestriction>().ToList();
                if (mustWithRotateRestrictions.Count > 0)
                {
                    var mustWithRotateRestrictionsV = mustWithRotateRestrictions.OrderBy(x => x.Owner is IStation).FirstOrDefault();
                    if (mustWithRotateRestrictionsV != null)
                    {
                        return false;
                    }
                }

                if (decision.Info.Dev is IAgv agv)
                {
                    if (agv.CargoAreas?.Count > 0)
                    {
                        if (agv.CargoAreas.Where(x => x.Children?.Count > 0).Any())
                            return true;
                    }
                }
                return false;
                #endregion

            }, 4, 50, 10), (decision) =>
            {
                #region 正方向旋转90度执行规则
                // π/2 radians becomes +90 degrees after RadianToAngle.
                decision.PalletRotateRadian = Math.PI / 2;
                var palletTargetDirAngle = GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - (double)decision.WorkAngle);
                var diffAngle = GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, palletTargetDirAngle);
                var diffRotateAngle = diffAngle.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left ? -diffAngle.Item2 : diffAngle.Item2;
                decision.NeedPalletRotate = true;
                // For example, CurPalletAngle 10 and diffRotateAngle 0 give AngleStd(100).
                // RotateWith is not written by this action.
                decision.TargetPalletAngle = GeometryHelper.AngleStd(decision.Info.CurPalletAngle + GeometryHelper.RadianToAngle(decision.PalletRotateRadian) + diffRotateAngle);
                #endregion

            });


            // Module 17 is module 16 with a pallet turn of -90 degrees.
            DecisionHelper.AddCalc(DecisionHelper.MovementModuleFactory("托盘反方向90度", 17, ActionMode.PalletRotate, (decision) =>
            {
                #region 反方向旋转90度执行规则
                var restrictList = DecisionHelper.GetRestrictionFromInStation(decision).Where(x => DecisionHelper.CheckRestriction(decision, x)).ToList();
                var mustWithRotateRestrictions = restrictList.Where(x => x.Item2 is MustWithRotateRestriction).Select(x => x.Item2).Cast<MustWithRotateRestriction>().ToList();
                if (mustWithRotateRestrictions.Count > 0)
                {
                    var mustWithRotateRestrictionsV = mustWithRotateRestrictions.OrderBy(x => x.Owner is IStation).FirstOrDefault();
                    if (mustWithRotateRestrictionsV != null)
                    {
                        return false;
                    }
                }

                if (decision.Info.Dev is IAgv agv)
                {
                    if (agv.CargoAreas?.Count > 0 && agv.CargoAreas.Where(x => x.Children?.Count > 0).Any())
                            return true;
                    
                }
                return false;
                #endregion

            }, 4, 50, 10), (decision) =>
            {
                #region 反方向旋转90度执行规则
                decision.PalletRotateRadian = -Math.PI / 2;
                var palletTargetDirAngle = GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - (double)decision.WorkAngle);
                var diffAngle = GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, palletTargetDirAngle);
                var diffRotateAngle = diffAngle.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left ? -diffAngle.Item2 : diffAngle.Item2;
                decision.NeedPalletRotate = true;
                // For example, CurPalletAngle 10 and diffRotateAngle 0 give AngleStd(-80).
                decision.TargetPalletAngle = GeometryHelper.AngleStd(decision.Info.CurPalletAngle + GeometryHelper.RadianToAngle(decision.PalletRotateRadian) + diffRotateAngle);

                #endregion

            });



            // Module 18 uses ActionMode.Waiting. Its predicate returns false on every path, and
            // its only effect is refreshing Swings.
            DecisionHelper.MovementModuleFactory("导向检测", 18, ActionMode.Waiting, (decision) =>
            {
                // Only an explicit false rejects. A null Info or Dev makes this comparison null ==
                // false, which is false, so the checks continue.
                if (decision?.Info?.Dev?.SupportSwing == false)
                    return false;

                if (decision?.Info?.CurPath?.Path.IsVirtual is true) return false;
                // When NeedSwing reports a swing and Swing succeeds, Swings is replaced by a new
                // list holding currentPath. If Swing fails, the previous Swings stays.
                if (DecisionHelper.NeedSwing(decision))
                {
                    var swg = DecisionHelper.Swing(decision);
                    if (swg.isSuccess)
                    {
                        decision.Swings = new List<IPathDir>();
                        decision.Swings.AddRange(swg.currentPath);
                    }
                }
                return false;

            }, 0, 1, 0);

        }
    }
}
