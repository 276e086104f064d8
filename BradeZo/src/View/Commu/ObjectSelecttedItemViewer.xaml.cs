/*
 * Shows one picked item as a removable entry inside a SelecttedItemContainer. The constructor
 * stores the item. On Loaded, the control fills a type label and a name according to which kind of
 * object the item is. The delete button hands the entry back to Parent, so Parent must be assigned
 * before the button can be clicked.
 */
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Modules.Authority;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.View.Commu
{
    /// <summary>
    /// ObjectSelecttedItemViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ObjectSelecttedItemViewer : UserControl
    {

        public object Model { get; set; }

        /// <summary>
        /// AddToPanel assigns this right after construction, and Delete_Click dereferences it.
        /// </summary>
        public SelecttedItemContainer Parent { get; set; }

        public ObjectSelecttedItemViewer(object model)
        {
            InitializeComponent();
            // Field initializers run before the constructor body, so the brush already exists
            // here.
            MainBorder.Background = ConnecttedBorderBackground;
            Model = model;
        }

        private Brush ConnecttedBorderBackground = CoreHelper.ToBrush("#4B64B6");
        private Brush UnconnecttedBorderBackground = CoreHelper.ToBrush("#383838");

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Without Delete rights on CommuConfig the click does nothing; RemoveFromPanel checks
            // the same right again.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Delete))
                return;
            Parent.RemoveFromPanel(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first matching branch wins, in this order: views wrapping a station or AGV, then
            // bare station or AGV models, then a DevWithIpInfo unwrapped to its Dev, then a path.
            // Anything else, including a DevWithIpInfo whose Dev is neither a station nor an AGV,
            // leaves both text blocks as the XAML declares them.
            if (Model is StationView stationView)
            {
                TBK_TypeName.Text = CoreHelper.Map("M站点");
                // A station is named by its MarkPoint value; if the view's Model is not an
                // IStation, the as-cast yields null and this line throws.
                TBK_Name.Text = (stationView.Model as IStation).MarkPoint.GetValue().ToString();
            }
            else if (Model is AgvView agvView)
            {
                TBK_TypeName.Text = "[AGV]";
                TBK_Name.Text = (agvView.Model as IAgv).Name;
            }
            else if (Model is IStation station)
            {
                TBK_TypeName.Text = CoreHelper.Map("M站点");
                TBK_Name.Text = station.MarkPoint.GetValue().ToString();
            }
            else if (Model is IAgv agv)
            {
                TBK_TypeName.Text = "[AGV]";
                TBK_Name.Text = agv.Name;
            }
            else if (Model is DevWithIpInfo devInfo)
            {
                if (devInfo.Dev is IStation devStation)
                {
                    TBK_TypeName.Text = CoreHelper.Map("M站点");
                    TBK_Name.Text = devStation.MarkPoint.GetValue().ToString();
                }
                else if (devInfo.Dev is IAgv devAgv)
                {
                    TBK_TypeName.Text = "[AGV]";
                    TBK_Name.Text = devAgv.Name;
                }
            }
            else if (Model is IPath path)
            {
                TBK_TypeName.Text = CoreHelper.Map("路径");
                TBK_Name.Text = path.DefaultName;
            }
        }
    }
}
