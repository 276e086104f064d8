/*
 * Gives WPF points a string form that joins X and Y with a single comma and no spaces.
 */
using System.Windows;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Line = Teigha.DatabaseServices.Line;
using Polyline = Teigha.DatabaseServices.Polyline;
using Circle = Teigha.DatabaseServices.Circle;
using Ellipse = Teigha.DatabaseServices.Ellipse;


namespace CADLoader
{
    public static class Helper
    {
        public static string ToString(this System.Windows.Point point) { return $"{point.X},{point.Y}"; }
    }
}
