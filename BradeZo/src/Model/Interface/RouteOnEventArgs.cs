/*
 * Event data that pairs a station and an AGV with the route involved.
 */
using System;

namespace BradeZo.Model.Interface
{
    public class RouteOnEventArgs:EventArgs
    {
        public IStation Station { get; set; }
        public IAgv Agv { get; set; }
        public IRoute Route { get; set; } 
    }
}
