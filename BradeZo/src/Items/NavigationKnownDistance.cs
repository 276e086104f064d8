/*
 * A settable holder that pairs an IAgv, a start mark and an end mark with a Distance.
 */
using BradeZo.Model.Interface;

namespace BradeZo.Items
{
    public class NavigationKnownDistance : INavigationKnownDistance
    {
        public IAgv Agv { get; set; }
        public double Distance { get; set; }
        public object StartMark { get; set; }
        public object EndMark { get; set; }
    }
}
