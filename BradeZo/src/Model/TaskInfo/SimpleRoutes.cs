/*
 * Plain data holders: SimpleRoute groups the stations, path, direction and angle values of one
 * route, and SimpleRoutes keeps them in a list.
 */
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Windows;

namespace BradeZo.Model.TaskInfo
{
    public class SimpleRoute
    {
        public IStation InStation { get; set; }
        public IStation OutStation { get; set; }
        public IPath Path { get; set; }
        public IPathDir PathDir { get; set; }
        public double CurAgvAngle { get; set; }
        public double TargetAgvAngle { get; set; }
        public double PathOutAngle { get; set; }
        public double RotateAngle { get; set; }
        public double? MergeIntoAngle { get; set; }

        /// <summary>
        /// Pairs a validity flag with a message; the list starts empty for each route.
        /// </summary>
        public List<(bool valid,string msg)> StringInfo { get; set; } = new List<(bool valid,string msg)>();
    }

    public class SimpleRoutes
    {
        public List<SimpleRoute> Routes = new List<SimpleRoute>();
    }
}
