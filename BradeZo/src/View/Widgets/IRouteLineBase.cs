/*
 * One segment of a route line. It records the original path and route item it comes from, its
 * shapes, its start and end lengths, and its share of the whole line as ratios.
 */
using BradeZo.Model.Navigation;
using BradeZo.Viewer.View;
using System.Collections.Generic;

namespace BradeZo.View.Widgets
{
    public interface IRouteLineBase
    {
        IPath Origin { get; set; }
        IRouteItem RouteItem { get; set; }

        List<PathShapeType> Shapes { get; set; }
        double StartLength { get; set; }
        double EndLength { get; set; }
        RouteLine Parent { get; set; }
        double RatioInWhole { get; set; }
        double StartRatio { get; set; }
        double EndRatio { get; set; }
    }
}
