/*
 * Pairs a station view with its position on a path, and adds extension methods on SmartArray that
 * find the first entry with a given relation type and return its station model or that model's
 * mark point.
 */
using System.Linq;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Viewer.View
{

    public static class WithStationInfoHelper
    {
        public static IStation GetEndPoint(this BradeZo.Model.Navigation.RouteHelper.SmartArray<IWithStationInfo> infos, RelationTypeEnum relationType)
        {
            // Null or empty arrays return null before the query runs; no matching entry also
            // yields null through FirstOrDefault.
            if (infos == null || infos.Count == 0)
                return null;

            return infos.Where(x => x.RelationType == relationType).FirstOrDefault()?.StationModel;
        }

        public static IMarkPoint GetEndPointMarkPoint(this BradeZo.Model.Navigation.RouteHelper.SmartArray<IWithStationInfo> infos, RelationTypeEnum relationType)
        {
            if (infos == null || infos.Count == 0)
                return null;

            var endPoint = infos.Where(x => x.RelationType == relationType).FirstOrDefault()?.StationModel;

            // Null when no entry matches or the matched entry has no station model.
            return endPoint != null ? endPoint.MarkPoint : null;
        }
    }

    /// <summary>
    /// 路径端点上的站点：站点视图、它的站点模型和它在路径上的位置（起点或终点）
    /// </summary>
    public interface IWithStationInfo
    {
        StationView Station { get; set; }
        BradeZo.Items.Station StationModel { get; }
        RelationTypeEnum RelationType { get; set; }
    }

    public class WithStationInfo : IWithStationInfo
    {
        public StationView Station { get; set; }

        /// <summary>
        /// Null when there is no view or when the view's Model is not a BradeZo.Items.Station,
        /// since the as cast then gives null.
        /// </summary>
        public BradeZo.Items.Station StationModel => Station == null ? null : Station.Model as BradeZo.Items.Station;

        public RelationTypeEnum RelationType { get; set; }

        public WithStationInfo(StationView station, RelationTypeEnum relationType)
        {
            this.Station = station;
            this.RelationType = relationType;
        }
    }
}
