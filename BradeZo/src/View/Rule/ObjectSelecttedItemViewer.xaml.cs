/*
 * Shows one picked object inside a SelecttedItemContainer as a type label and a name. It handles
 * station views, AGV views and paths. The delete button asks the container to remove this row, and
 * the container also removes the object from its list.
 */
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.View.Rule
{
    public partial class ObjectSelecttedItemViewer : UserControl
    {
        public object Model { get; set; }

        /// <summary>
        /// Hides FrameworkElement.Parent. The container sets it after construction, and
        /// Delete_Click needs it.
        /// </summary>
        public SelecttedItemContainer Parent { get; set; }
        public ObjectSelecttedItemViewer(object model)
        {
            InitializeComponent();
            Model = model;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Parent.RemoveFromPanel(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Types are checked in order: station, then AGV, then path. Any other type leaves both
            // texts unchanged.
            var findStation = Model as StationView;
            if (findStation != null)
            {
                TBK_TypeName.Text = CoreHelper.Map("M站点");
                // A station is named by the value of its MarkPoint.
                TBK_Name.Text = (findStation.Model as IStation).MarkPoint.GetValue().ToString();
            }
            else
            {
                var findAgv = Model as AgvView;
                if (findAgv != null)
                {
                    TBK_TypeName.Text = "[AGV]";
                    TBK_Name.Text = (findAgv.Model as IAgv).Name;
                }
                else
                {
                    var findIPath = Model as IPath;
                    if (findIPath != null)
                    {
                        TBK_TypeName.Text = CoreHelper.Map("M路径");
                        TBK_Name.Text = findIPath.DefaultName;
                    }
                }
            }
        }
    }
}
