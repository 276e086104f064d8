/*
 * Describes travel along an IPath in one direction: InFrom selects the entry end, and Init caches
 * the entry and exit stations and their headings from the path's end stations and end-point
 * radians. The getters only return those cached fields, so Init must run after Path and InFrom are
 * set. The two-argument constructor does this, and Invert and Clone set the fields before calling
 * it. Ratio is copied along but takes no part in Init.
 */
using System;
using System.Linq;

namespace DalmeTo
{
    public class PathDir : IPathDir
    {
        public InFromEnum InFrom { get; set; }
        /// <summary>
        /// Builds a new direction on the same path and ratio that is entered from the other end, so
        /// its stations and headings come out swapped.
        /// </summary>
        public IPathDir Invert()
        {
            var c = new PathDir();
            c.Path = this.Path;
            c.InFrom = this.InFrom==InFromEnum.Start? InFromEnum.End: InFromEnum.Start;
            c.Ratio = this.Ratio;
            c.Init();
            return c;
        }
        public IPath Path { get; set; }
        private IStation? inStation = null;
        private IStation? outStation = null;
        private double inAngle = 0;
        private double outAngle = 0;
        private double ratio = 1;
        public PathDir()
        {
        }
        public void Init()
        {
            // Fills absent end stations on the shared path from the first Start or End relation;
            // when there is no such relation, the station stays null.
            if (Path.StartStation == null) Path.StartStation = Path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.Start).FirstOrDefault()?.Station;
            if (Path.EndStation == null) Path.EndStation = Path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.End).FirstOrDefault()?.Station;
            if (InFrom == InFromEnum.Start)
            {
                // An empty station list forces a null entry station, even when StartStation is
                // set.
                inStation = Path?.StationInfos?.Count == 0 ? null : Path?.StartStation;
            }
            else
            {
                inStation = Path?.StationInfos?.Count == 0 ? null : Path?.EndStation;
            }

            // Entering from End reverses the end tangent by adding π, so an EndPointRadian of 0
            // yields π, a heading that points back along the path.
            inAngle = InFrom == InFromEnum.Start ? Path!.StartPointRadian!.Value.RadianToAngle().AngleStd() : (Path!.EndPointRadian!.Value + Math.PI).RadianToAngle().AngleStd();
            if (InFrom == InFromEnum.Start)
            {
                outStation = Path?.StationInfos?.Count == 0 ? null : Path?.EndStation;
            }
            else
            {
                outStation = Path?.StationInfos?.Count == 0 ? null : Path?.StartStation;
            }
            outAngle = InFrom == InFromEnum.Start ? Path!.EndPointRadian!.Value.RadianToAngle().AngleStd() : (Path!.StartPointRadian!.Value + Math.PI).RadianToAngle().AngleStd();
        }
        public PathDir(InFromEnum startFrom, IPath path)
        {
            InFrom = startFrom;
            Path = path;
            Init();
        }
        /// <summary>
        /// Null-forgiving: these return null if the path had no stations or if Init never ran.
        /// </summary>
        public IStation InStation { get => inStation!; }
        public IStation OutStation { get => outStation!; }
        public double InAngle { get => inAngle; }
        public double OutAngle { get => outAngle; }
        public override string ToString()
        {
            return $"{InStation.Mark}-{OutStation.Mark}";
        }
        public double Ratio { get => ratio; set { ratio = value; } }

        /// <summary>
        /// The clone shares the same IPath instance, so its Init can also fill that path's missing
        /// end stations.
        /// </summary>
        public IPathDir Clone()
        {
            var c = new PathDir();
            c.InFrom = this.InFrom;
            c.Path = this.Path;
            c.Ratio = this.Ratio;
            c.Init();
            return c;
        }
    }
}
