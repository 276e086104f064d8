/*
 * Describes how a path is traversed from one of its ends: RelationType says whether it is entered
 * at its start point or its end point, and the in and out stations and angles follow from that.
 * Each derived value is computed on first read and cached in a private field. The station caches
 * keep only a non-null result, so while no station is found each read repeats the lookup and any
 * warning. Paths with fewer than two station infos raise a map-drawing warning before the lookup
 * is still attempted. IsOuterPathInfo and IsElevatorPathInfo classify the path relative to an
 * elevator from these values.
 */
using System;
using System.Linq;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Warning;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Viewer.View
{
    public class OnPathInfo : IOnPathInfo
    {
        public IPath Path { get; set; }

        /// <summary>
        /// Null-safe, unlike the station and angle getters, which dereference Path directly.
        /// </summary>
        public BradeZo.Items.IItem PathModel => Path == null ? null : Path.Model;

        public RelationTypeEnum RelationType { get; set; }

        public IStation InStation
        {
            get
            {
                if (inStation == null)
                {
                    if (Path.StationInfos == null || Path.StationInfos.Count < 2)
                    {
                        // Stays empty for paths that are neither LineView nor BezierView, yet the
                        // warning below is still raised.
                        string content = "";
                        if (Path is BradeZo.Viewer.View.Controls.LineView line)
                        {
                            // The endpoints go through the model's Dot into dot coordinates and
                            // then world points, so the message gives map positions.
                            var p1 = line.Model.Dot.ConvertToDotCoordinate(line.P1).ToWorldPoint();
                            var p2 = line.Model.Dot.ConvertToDotCoordinate(line.P2).ToWorldPoint();

                            content = $"地图路线绘制有误，错误路线的定位坐标为[{p1.X}, {p1.Y}]，[{p2.X}, {p2.Y}]）";
                        }
                        else
                        {
                            if (Path is BradeZo.Viewer.View.Controls.BezierView bezier)
                            {
                                var p1 = bezier.Model.Dot.ConvertToDotCoordinate(bezier.P1).ToWorldPoint();
                                var p2 = bezier.Model.Dot.ConvertToDotCoordinate(bezier.P2).ToWorldPoint();

                                content = $"地图路线绘制有误，错误路线的定位坐标为[{p1.X}, {p1.Y}]，[{p2.X}, {p2.Y}]）";
                            }
                        }

                        DWarningHelper.WarningFactory(WarningTypeEnum.Warning, "地图绘制错误", "系统", content);
                    }


                    // Entering at the start takes the station tagged StartPoint, otherwise the
                    // EndPoint one; null StationInfos or no match gives null, which is not cached.
                    inStation = RelationType == RelationTypeEnum.StartPoint ? Path.StationInfos?.Where(x => x.RelationType == RelationTypeEnum.StartPoint).FirstOrDefault()?.StationModel : Path.StationInfos?.Where(x => x.RelationType == RelationTypeEnum.EndPoint).FirstOrDefault()?.StationModel;
                }
                return inStation;
            }
        }

        public IStation OutStation
        {
            get
            {
                if (outStation == null)
                {
                    if (Path.StationInfos == null || Path.StationInfos.Count < 2)
                    {
                        string content = "";
                        if (Path is BradeZo.Viewer.View.Controls.LineView line)
                        {
                            var p1 = line.Model.Dot.ConvertToDotCoordinate(line.P1).ToWorldPoint();
                            var p2 = line.Model.Dot.ConvertToDotCoordinate(line.P2).ToWorldPoint();

                            content = $"地图路线绘制有误，错误路线的定位坐标为[{p1.X}, {p1.Y}]，[{p2.X}, {p2.Y}]）";
                        }
                        else
                        {
                            if (Path is BezierView bezier)
                            {
                                var p1 = bezier.Model.Dot.ConvertToDotCoordinate(bezier.P1).ToWorldPoint();
                                var p2 = bezier.Model.Dot.ConvertToDotCoordinate(bezier.P2).ToWorldPoint();

                                content = $"地图路线绘制有误，错误路线的定位坐标为[{p1.X}, {p1.Y}]，[{p2.X}, {p2.Y}]）";
                            }
                        }

                        DWarningHelper.WarningFactory(WarningTypeEnum.Warning, "地图绘制错误", "系统", content);
                    }

                    // Mirror of InStation: the opposite end, so a StartPoint relation picks the
                    // EndPoint station and vice versa.
                    outStation = RelationType == RelationTypeEnum.StartPoint ? Path.StationInfos?.Where(x => x.RelationType == RelationTypeEnum.EndPoint).FirstOrDefault()?.StationModel : Path.StationInfos?.Where(x => x.RelationType == RelationTypeEnum.StartPoint).FirstOrDefault()?.StationModel;
                }
                return outStation;

            }
        }

        /// <summary>
        /// Caches for InStation and OutStation; they are never reset, so later changes to Path or
        /// RelationType do not refresh a found station.
        /// </summary>
        private IStation inStation = null;

        private IStation outStation = null;


        public double InAngle
        {
            get
            {
                // Path.StartPointRadian or EndPointRadian must have a value here, since .Value
                // throws on null; entering from the end reverses the end tangent, e.g. π/2 becomes
                // 3π/2 before RadianToAngle.
                if (!inAngle.HasValue)
                {

                    // 正方向进入
                    inAngle = RelationType == RelationTypeEnum.StartPoint ? Path.StartPointRadian.Value.RadianToAngle() : (Path.EndPointRadian.Value + Math.PI).RadianToAngle();
                }
                return inAngle.Value;
            }
        }

        /// <summary>
        /// Set on first read of InAngle and never cleared.
        /// </summary>
        private double? inAngle = null;

        public double OutAngle
        {
            get
            {
                // E.g. an EndPoint relation with a start radian of 0 gives π before conversion.
                if (!outAngle.HasValue)
                {
                    // The end radian is used as-is only when RelationType is StartPoint. Otherwise
                    // the start radian is turned by π.
                    outAngle = RelationType == RelationTypeEnum.StartPoint ? Path.EndPointRadian.Value.RadianToAngle() : (Path.StartPointRadian.Value + Math.PI).RadianToAngle();
                }
                return outAngle.Value;
            }
        }

        private double? outAngle = null;

        /// <summary>
        /// The path leaves the elevator: its far station is not one of the elevator's floor
        /// stations (the in-station's ElevatorStas).
        /// </summary>
        public bool IsOuterPathInfo
        {
            get
            {
                var other = OutStation;
                // No far station means nothing leads out, so false; a null elevatorStas, from a
                // null or non-Station in-station, counts as outer.
                if (other == null) return false;
                var elevatorStas = (InStation as BradeZo.Items.Station)?.ElevatorStas;
                return elevatorStas == null || !elevatorStas.Contains(other);
            }
        }

        /// <summary>
        /// The path is an elevator's own path.
        /// </summary>
        public bool IsElevatorPathInfo => PathModel is BradeZo.Items.ElevatorPath;

        /// <summary>
        /// Only stores the arguments; a null path surfaces as a NullReferenceException when a
        /// station or angle property is first read.
        /// </summary>
        public OnPathInfo(IPath path, RelationTypeEnum relationType)
        {
            this.Path = path;
            this.RelationType = relationType;
        }

    }

}
