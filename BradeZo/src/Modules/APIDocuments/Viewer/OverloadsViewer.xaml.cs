/*
 * User control with no behavior beyond loading its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// OverloadsViewer.xaml 的交互逻辑
    /// </summary>
    public partial class OverloadsViewer : UserControl
    {
        public OverloadsViewer()
        {
            InitializeComponent();
        }
    }
}
