/*
 * Holds one shared list of route records, each naming an AGV, its type, start and end marks and
 * the route as strings.
 */
using System.Collections.Generic;

namespace BradeZo.Model
{
    public class RoutesRecordInfo
    {
        public static RoutesRecordInfo Instance => instance;
        static RoutesRecordInfo instance = new RoutesRecordInfo();

        public Global.SafeList<RouteRecord> RouteRecords { get; set; } = new Global.SafeList<RouteRecord>();

        /// <summary>
        /// Every property starts null, including Route.
        /// </summary>
        public class RouteRecord
        {
            public string AgvName { get; set; } = null;
            public string AgvType { get; set; } = null;
            public string FromMark { get; set; } = null;
            public string ToMark { get; set; } = null;
            public List<string> Route { get; set; } = null;
        }
    }
}
