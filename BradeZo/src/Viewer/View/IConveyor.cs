/*
 * Conveyor geometry held in SmartArrays: roller point pairs with nullable entries, two side paths
 * and their point strings, the points removed from each side, and the main path points.
 */
using Microsoft.CodeAnalysis;
using BradeZo.Model.Navigation;
using System.Windows;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 传送带对象
    /// </summary>
    public interface IConveyor
    {
        //传送带立体图数据
        SmartArray<(Point, Point)?> GunTongPoints { get; set; }

        //传送带立体图数据
        SmartArray<PathHelper.SimplePath> ConveyorPath1 { get; set; }

        //传送带立体图数据
        SmartArray<PathHelper.SimplePath> ConveyorPath2 { get; set; }

        //传送带数据
        SmartArray<string> ConveyorPath1Points { get; set; }

        //传送带数据
        SmartArray<string> ConveyorPath2Points { get; set; }

        /// <summary>
        /// Points removed from the first side path; the next property holds those of the second.
        /// </summary>
        SmartArray<string> ConveyorPath1RemovesPoints { get; set; }

        SmartArray<string> ConveyorPath2RemovesPoints { get; set; }

        SmartArray<string> MainPathPoints { get; set; }
    }
}
