/*
 * Turns a route result into the viewer's ViViItem and offers two small station helpers.
 * ConvertToViViItem copies the result's statistics onto a fresh ViViCollection. It then walks the
 * routes in order, resolving each step's stations, path and movement modules by mark, ID and name.
 * For each step it builds one Decision whose PrevPath is the step before it, and the per-step
 * entries finally yield the station index sequence in Routes.
 */
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using System.Linq;

namespace BradeZo.Items
{
    public static class MapAnalysisInfoHelper
    {
        /// <summary>
        /// Extension wrapper so callers can write a.GetPath(b); the lookup itself is done by
        /// MapAnalysisInfo.
        /// </summary>
        public static IPath GetPath(this Station station1, Station station2)
        {
            return MapAnalysisInfo.GetPath(station1, station2);
        }

        public static Model.Interface.IStation GetPair(this IOnPathInfo info, Model.Interface.IStation me)
        {
            // Returns the first station on the info's path that is not me, compared by reference;
            // null when the path holds only me or no stations.
            var res = info.Path.StationInfos.Select(x => x.StationModel).Where(x => x != me);
            return res.FirstOrDefault();
        }

        public static IViViItem ConvertToViViItem(this DalmeTo.RouteOutputStruct output)
        {
            var res = new ViViItem();
            res.Parent = new ViViCollection();
            res.Parent.Agv = Model.API.GetAgv(output.AgvName);
            res.Parent.CalcAreaLockCount = output.CalcAreaLockCount;
            res.Parent.CalcCargoAreaLockCount = output.CalcCargoAreaLockCount;
            res.Parent.CalcRatioDistCount = output.CalcRatioDistCount;
            res.Parent.SrcMark = output.SrcMark;
            res.Parent.DestMark = output.DestMark;
            res.Parent.CostTime = output.CostTime;
            res.Parent.RecordTime = output.RecordTime;
            res.Parent.GenerateNumber = output.GenerateNumber;
            res.Parent.CurrentDepth = output.CurrentDepth;
            res.Parent.RemoveViVisCount = output.RemoveViVisCount;

            res.PathInfos = new ViViItem.PathInfo();
            // Carries each step's PathDir into the next step's BaseInfo, so the first Decision has
            // a null PrevPath.
            IPathDir prevPath = null;
            foreach (var route in output.Routes)
            {
                var fromStation = Model.API.GetStation(route.FromMark);
                var toStation = Model.API.GetStation(route.ToMark);
                // Path IDs are matched as strings; an unknown ID leaves path null inside the
                // PathDir.
                var path = Model.Global.Instance.Paths.Where(x => x.ID.ToString() == route.PathID).FirstOrDefault();
                
                // Indices come from the stations' CurrentIdx at conversion time, not from the
                // route data.
                var fromIdx = fromStation.CurrentIdx;
                var toIdx = toStation.CurrentIdx;

                var curInPathDir = new PathDir((InFromEnum)route.InFrom, path);
                var decision = new Decision();

                decision.Info = new Decision.BaseInfo(res.Parent.Agv, route.CurAgvAngle, route.CurPalletAngle, curInPathDir, prevPath);
                decision.RotateAngle = route.RotateAngle;
                // The route gives the pallet turn in degrees while Decision keeps radians;
                // NeedPalletRotate and NeedRotate are set only for nonzero turns, so a zero leaves
                // them false.
                decision.PalletRotateRadian = GeometryHelper.AngleToRadian(route.PalletRotateAngle);
                if (decision.PalletRotateRadian != 0)
                    decision.NeedPalletRotate = true;
                decision.TargetAgvAngle = route.TargetAgvAngle;
                if (decision.RotateAngle != 0)
                    decision.NeedRotate = true;
                decision.WorkAngle = route.WorkAngle;
                decision.TargetPalletAngle = route.TargetPalletAngle;
                prevPath = curInPathDir;

                if (!string.IsNullOrEmpty(route.RotateMovementStr))
                {
                    decision.RotateMovement = MovementModuleGlobal.Instance.Movements
                        .Where(x => x.Name == route.RotateMovementStr).FirstOrDefault();
                }
                if (!string.IsNullOrEmpty(route.PalletRotateMovementStr))
                {
                    decision.PalletRotateMovement = MovementModuleGlobal.Instance.Movements
                        .Where(x => x.Name == route.PalletRotateMovementStr).FirstOrDefault();
                }
                // Pass movement names that match no registered module are skipped rather than
                // added as null.
                if (route.PassMovementsStr?.Count > 0)
                {
                    foreach (var str in route.PassMovementsStr)
                    {
                        var passModule = MovementModuleGlobal.Instance.Movements
                            .Where(x => x.Name == str).FirstOrDefault();
                        if (passModule != null)
                            decision.PassMovements.Add(passModule);
                    }
                }

                decision.CanRoute = true;
                res.PathInfos.Add(((fromIdx, toIdx), curInPathDir, decision));
            }
            if (res.PathInfos.Count >= 1)
            {
                res.Routes = res.PathInfos.Select(x => x.Item1.Item1).ToList();
                // Routes lists every step's from index plus the last step's to index, e.g. steps
                // (3,7) and (7,9) give [3, 7, 9]; with no steps Routes is left as ViViItem sets
                // it.
                res.Routes.Add(res.PathInfos.LastOrDefault().Item1.Item2);
            }

            return res;
        }
    }
}
