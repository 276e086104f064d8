using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
    public class MovementModule : IMovementModule
    {
        public string Name { get; set; }
        public int SpecialCode { get; set; }
        public Func<IDecision, bool> Match { get; set; }
        public Action<IDecision> Calc { get; set; }
        public int Priority { get; set; }
        public ActionMode Mode { get; set; }
        public double Ratio { get; set; }
        public double RatioAdded { get; set; }
        public override string ToString() => Name;
    }

    /// <summary>
    /// The movement modules a route search tries on every segment (DecisionHelper.CheckMovements):
    /// driving forward, backward, drifting left or right, and turning on the spot.
    /// </summary>
    public class MovementModuleGlobal
    {
        public static MovementModuleGlobal Instance { get; private set; } = new MovementModuleGlobal();

        /// <summary>Replaces Instance with a new one without modules (after a map is dropped).</summary>
        public static void Rebuild() => Instance = new MovementModuleGlobal();

        public List<IMovementModule> Movements { get; set; } = new List<IMovementModule>();

        /// <summary>
        /// Estimates the pallet angle on entering the path: the pallet-to-body offset, snapped to
        /// 0, 90 or 180, laid onto the body's entry heading (in-angle minus WorkAngle).
        /// </summary>
        public void PalletInAngle(IDecision decision)
        {
            var offset = GeometryHelper.StdDiff2Angle(decision.Info.CurAgvAngle, decision.Info.CurPalletAngle);
            double snapped = offset.angle >= 135 ? 180 : offset.angle >= 45 ? 90 : 0;
            var palletInAngle = GeometryHelper.AngleStd(decision.Info.CurPath.InAngle - (decision.WorkAngle ?? 0));
            decision.Info.CurPalletAngle = palletInAngle + (offset.Relation == GeometryHelper.AngleRelation.Anticlockwise_Left ? -snapped : snapped);
        }

        /// <summary>
        /// Registers the modules (again: earlier ones are dropped first).
        /// </summary>
        public void Init()
        {
            Movements.Clear();
            Drive(0, DecisionHelper.MovementModuleFactory("正向行驶", 1, ActionMode.Go, d => DriveMatch(d, 0, d.Info.Dev.MaxTurnAngle)));
            Drive(180, DecisionHelper.MovementModuleFactory("反向行驶", 2, ActionMode.Go, d =>
            {
                if (d.ForbiddenBackward) return false;
                // A vehicle that prefers forward running and can turn or drift reverses only when allowed.
                if (d.Info.Dev is IAgv agv && agv.TryFrontRun && (agv.SupportRotate || agv.SupportOffset) && !d.AllowBackward) return false;
                if (d.Info.Dev.OneDirectionDev && !d.AllowBackward) return false;
                return DriveMatch(d, 180, d.Info.Dev.MaxTurnAngle);
            }, 2, 1, 0));
            Drive(-90, DecisionHelper.MovementModuleFactory("左漂移", 4, ActionMode.Go, d => OffsetMatch(d, -90), 2, 1, 10));
            Drive(90, DecisionHelper.MovementModuleFactory("右漂移", 5, ActionMode.Go, d => OffsetMatch(d, 90), 2, 1, 10));
            DecisionHelper.MovementModuleFactory("自由旋转", 11, ActionMode.Rotate, RotateMatch, 10, 1, 50).AddCalc(d =>
            {
                var work = d.TargetWorkAngle ?? 0;
                d.WorkAngle = work;
                d.GetRotate(work, RotateDirectionEnum.Auto);
                d.Action = ActionMode.Rotate;
                d.NeedRotate = true;
            });
        }

        static void Drive(double workAngle, IMovementModule module)
            => module.AddCalc(d =>
            {
                d.WorkAngle = workAngle;
                d.MergeIntoAngle = d.GetMegerIntoAngle(workAngle);
                d.Action = ActionMode.Go;
            });

        /// <summary>
        /// Driving at workAngle (0 forward, 180 backward, -90/90 drifting) fits when the target
        /// work angle allows it, the resulting heading is not forbidden, and the heading error left
        /// after the planned rotation (or with the swing) is below MaxTurnAngle.
        /// </summary>
        static bool DriveMatch(IDecision d, double workAngle, double tolerance)
        {
            if (d.TargetWorkAngle != null && !DecisionHelper.AngleIsEqual(d.TargetWorkAngle, workAngle, tolerance)) return false;
            if (DecisionHelper.IsInForbiddenAngle(d.ForbiddenAngle, GeometryHelper.AngleStd(d.Info.CurPath.OutAngle - workAngle))) return false;
            var diff = DecisionHelper.AngleStd2(d.AgvPathDiffAngle - d.RotateAngle - workAngle);
            if (Math.Abs(diff) < d.Info.Dev.MaxTurnAngle) return true;
            return d.SwingAngle is double && d.AgvPathDiffAngleWithSwing.HasValue
                && Math.Abs(DecisionHelper.AngleStd2(d.AgvPathDiffAngleWithSwing.Value - workAngle)) < d.Info.Dev.MaxTurnAngle;
        }

        static bool OffsetMatch(IDecision d, double workAngle)
        {
            if (d.Info?.CurPath?.Path?.IsVirtual == true || d.ForbiddenOffset || !d.Info.Dev.SupportOffset) return false;
            return DriveMatch(d, workAngle, d.Info.Dev.MaxTurnAngle / 2);
        }

        /// <summary>
        /// Turning on the spot fits a vehicle that can rotate, on a real path whose entry station
        /// allows it, when reaching the wanted work angle (0 unless one is set) needs a turn of at
        /// least MaxTurnAngle and the heading after it is not forbidden.
        /// </summary>
        static bool RotateMatch(IDecision d)
        {
            if (d.Info?.CurPath?.Path?.IsVirtual == true || d.ForbiddenRotate || !d.Info.Dev.SupportRotate) return false;
            var work = d.TargetWorkAngle ?? 0;
            var rotate = d.GetRotateAngle(work);
            if (rotate == null || Math.Abs(rotate.Value) < d.Info.Dev.MaxTurnAngle) return false;
            return !DecisionHelper.IsInForbiddenAngle(d.ForbiddenAngle, GeometryHelper.AngleStd(d.Info.CurAgvAngle + rotate.Value));
        }
    }
}
