/*
 * Displays one TaskEntity, which the constructor stores in Model after InitializeComponent has
 * built the control.
 */
using BradeZo.Model.TaskInfo;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.View.Task
{
    /// <summary>
    /// TaskViewerItem.xaml 的交互逻辑
    /// </summary>
    public partial class TaskViewerItem : UserControl
    {
        public TaskEntity Model { get; set; }
        public TaskViewerItem(TaskEntity model)
        {
            InitializeComponent();
            Model = model;
        }
    }
}
