using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Items
{
    /// <summary>
    /// BradeZo map Vehicle Search，基于地图搜索的小车导航算法
    /// </summary>
    public partial class ViVi
    {
    }
}
