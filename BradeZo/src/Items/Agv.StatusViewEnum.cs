/*
 * Defines flag values, nested in the Agv partial class, that state under which route conditions an
 * AGV status view is available.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Database;
using BradeZo.Modules.Property;
using BradeZo.Dispatch.PPT;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Items
{
    using BradeZo.Modules.Solar;
    using System.Linq.Expressions;
    using System.Net.Sockets;
    using Path = System.Windows.Shapes.Path;
    using Point = System.Windows.Point;

    public partial class Agv : Item, IAgv
    {
        /// <summary>
        /// Each non-zero member is a separate bit, so conditions combine with bitwise OR
        /// (WithoutRoute | Renavigate = 9) and are tested with AND.
        /// </summary>
        public enum StatusViewEnum
        {
            None = 0,                        //不显示
            WithoutRoute = (1 << 0),         //没有路线时可用
            RouteAndRunning = (1 << 1),      //有路线并且运行中可用
            RouteAndWaitting = (1 << 2),     //有路线并且等待中可用
            Renavigate = (1 << 3),           //有路线并且是重导航模式可用
        }
    }
}
