/*
 * Pairs an IAgv with a start mark and an end mark, and stamps RecordTime when built through the
 * constructor.
 */
using BradeZo.Model.Interface;

namespace BradeZo.Items
{
    public class NavigationIgnore : INavigationIgnore
    {
        public IAgv Agv { get; set; }
        public DateTime RecordTime { get; set; }
        public object StartMark { get; set; }
        public object EndMark { get; set; }

        public NavigationIgnore(IAgv agv, object startMark, object endMark)
        {
            // RecordTime uses the local clock, not UTC.
            RecordTime = DateTime.Now;
            Agv = agv;
            StartMark = startMark;
            EndMark = endMark;
        }
    }
}
