/*
 * Shows one action item of a frame editor as a row whose text gives its transform count. A mouse
 * press reports the row to the owning ActionFrameEditor through ItemSelected, and HighLighting
 * switches the row's look. The add button only writes two flags on the global model instance.
 */
using Newtonsoft.Json;
using BradeZo.UControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalmeTo;
using BradeZo.Model;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ActionItemViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ActionItemViewer : UserControl
    {
        public _3DActionItemType Item { get; set; }
        public ActionFrameEditor Parent { get; set; }
        /// <summary>
        /// Holds the background captured on Loaded so that HighLighting(false) can put it back; it
        /// stays null until Loaded runs.
        /// </summary>
        private Brush cacheBrush = null;

        public ActionItemViewer(ActionFrameEditor parent, _3DActionItemType item)
        {
            InitializeComponent();
            Item = item;
            Parent = parent;
        }

        public void RefreshInfoString()
        {
            TBK_Info.Text = $"Num:{Item.Transforms.Count}";
        }
        private static Brush highlighting = CoreHelper.ToBrush("#8080FF00");
        /// <summary>
        /// Passing true shows the add button and paints the shared static brush; passing false
        /// hides the button and restores the cached background.
        /// </summary>
        public void HighLighting(bool flag)
        {
            if (flag)
            {
                Btn_Add.Visibility = Visibility.Visible;
                MainBorder.Background = highlighting;
            }
            else
            {
                Btn_Add.Visibility = Visibility.Collapsed;
                MainBorder.Background = cacheBrush;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Parent.ItemSelected(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The add button is hidden first so it only appears while the row is highlighted, and
            // the XAML background is cached before any highlight replaces it.
            Btn_Add.Visibility = Visibility.Collapsed;
            cacheBrush = MainBorder.Background;
            RefreshInfoString();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.Global.Instance.ApplyCurrentFrameItem = true;
            BradeZo.Model.Global.Instance.CurrentModuleMeshName = "";
        }
    }
}
