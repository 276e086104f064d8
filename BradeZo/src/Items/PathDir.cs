/*
 * Wraps a path with a travel direction and a ratio, and works out which station the vehicle enters
 * and leaves by and its heading at each end. These derived values are filled only by Init, which
 * needs Path and InFrom already set. The two-argument constructor calls Init itself, and Invert
 * and Clone each build a new wrapper and then call it. Init can also write missing start and end
 * stations back onto the path object, which every wrapper of that path shares.
 */
using System;
using System.Linq;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using BradeZo.Model.Interface;

namespace BradeZo.Items
{
    /// <summary>
    /// 路径包装类
    /// 对一个路径进行额外属性的包装
    /// 例：正反方向，路径比例
    /// </summary>
    public class PathDir : IPathDir
    {
        /// <summary>
        /// Carried over unchanged by Invert and Clone.
        /// </summary>
        public IAgv? CollisionByWaittingAgv { get; set; } = null;
        /// <summary>
        /// 路径方向当前有两个方向 向前：Forward,向后：Backward
        /// 看路径源还是看路径宿的方向
        /// </summary>
        public InFromEnum InFrom { get; set; }
        public IPathDir Invert()
        {
            // Only the direction flips, so the inverted wrapper keeps the same path object, ratio
            // and waiting vehicle.
            var pathDir = new PathDir()
            {
                Path = this.Path,
                InFrom = this.InFrom == InFromEnum.Start ? InFromEnum.End : InFromEnum.Start,
                Ratio = Ratio,
                CollisionByWaittingAgv = CollisionByWaittingAgv,
            };
            pathDir.Init();
            return pathDir;
        }
        /// <summary>
        /// 需要的路径
        /// </summary>
        public IPath Path { get; set; }
        IStation? inStation = null;
        IStation? outStation = null;
        double inAngle = 0, outAngle = 0;
        double ratio = 1;
        /// <summary>
        /// Leaves Path unset, so callers must set Path and InFrom and then call Init; until then
        /// the stations stay null and the angles stay 0.
        /// </summary>
        public PathDir()
        {
        }
        public void Init()
        {
            // Writes onto the shared path, taking the first start-point or end-point station info,
            // or null if there is none.
            if (Path.StartStation == null)
                Path.StartStation = Path.StationInfos.Where(x => x.RelationType == DalmeTo.RelationTypeEnum.StartPoint).FirstOrDefault()?.StationModel;
            if (Path.EndStation == null)
                Path.EndStation = Path.StationInfos.Where(x => x.RelationType == DalmeTo.RelationTypeEnum.EndPoint).FirstOrDefault()?.StationModel;
            inStation = InFrom == InFromEnum.Start ? Path.StartStation : Path.EndStation;
            // With no station infos, both stations are cleared even if the path already had them.
            if (Path?.StationInfos?.Count == 0)
                inStation = null;
            // Going backward reverses the end heading by adding π; an end radian of 0 becomes π,
            // the opposite heading. Both radians must be set, because the casts throw on null.
            inAngle = InFrom == InFromEnum.Start ? GeometryHelper.AngleStd(GeometryHelper.RadianToAngle((double)Path.StartPointRadian!)) : GeometryHelper.AngleStd(GeometryHelper.RadianToAngle((double)Path.EndPointRadian! + Math.PI));
            outStation = InFrom == InFromEnum.Start ? Path.EndStation : Path.StartStation;
            if (Path?.StationInfos?.Count == 0)
                outStation = null;
            // Going backward reverses the start heading the same way.
            outAngle = InFrom == InFromEnum.Start ? GeometryHelper.AngleStd(GeometryHelper.RadianToAngle((double)Path.EndPointRadian!)) : GeometryHelper.AngleStd(GeometryHelper.RadianToAngle((double)Path.StartPointRadian! + Math.PI));
        }
        public PathDir(InFromEnum startFrom, IPath path)
        {
            InFrom = startFrom;
            Path = path;
            Init();
        }
        /// <summary>
        /// 进入该路径的站点
        /// 如果是正向是起点，反向就是终点
        /// </summary>
        public IStation? InStation => inStation;
        /// <summary>
        /// 离开该路径的站点
        /// 如果是正向，离开是终点，所以是路径的EndStation
        /// 如果是反向，离开则是反向路径的终点，是路径的起点
        /// </summary>
        public IStation? OutStation => outStation;
        /// <summary>
        /// 进入该方向后AGV的角度
        /// </summary>
        public double InAngle => inAngle;
        /// <summary>
        /// 出离该方向后的AGV角度
        /// </summary>
        public double OutAngle => outAngle;
        /// <summary>
        /// 用于调试输出
        /// </summary>
        public override string ToString()
        {
            // Prints the ratio first, then the entry and exit mark-point values.
            return string.Format("Ratio:{2} {0}-{1}", InStation.MarkPoint.GetValue().ToString(), OutStation.MarkPoint.GetValue().ToString(), Ratio);
        }

        /// <summary>
        /// Defaults to 1 through the field; any value is stored as given.
        /// </summary>
        public double Ratio
        {
            get
            {
                return ratio;
            }

            set
            {
                ratio = value;
            }
        }

        /// <summary>
        /// Keeps the direction and rebuilds the derived stations and angles through Init instead of
        /// copying them.
        /// </summary>
        public IPathDir Clone()
        {
            var pathDir = new PathDir()
            {
                InFrom = this.InFrom,
                Path = this.Path,
                Ratio = Ratio,
                CollisionByWaittingAgv = this.CollisionByWaittingAgv,
            };
            pathDir.Init();
            return pathDir;
        }
    }
}
