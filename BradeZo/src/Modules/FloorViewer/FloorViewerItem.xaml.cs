/*
 * A button tile for one network, either a warehouse floor or the global network. It shows the
 * network's name and item counts, and keeps the counts current while the tile is loaded. A click
 * makes the network Global.Instance.CurrentAdditionNetwork, or clears that selection for the
 * global network, and then redraws. The CollectionChanged handler is attached on Loaded and
 * detached on Unloaded. Network must therefore be set before the control loads, and should not be
 * swapped while it is loaded. A double-click on a floor tile opens FloorCreator to change the
 * floor number.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.UControl;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.FloorViewer
{
    /// <summary>
    /// FloorViewerItem.xaml 的交互逻辑
    /// </summary>
    public partial class FloorViewerItem : UserControl
    {
        /// <summary>
        /// The text "?" is shown until a floor number is assigned.
        /// </summary>
        public static readonly DependencyProperty FloorNumberProperty = DependencyProperty.Register("FloorNumber", typeof(string), typeof(FloorViewerItem), new PropertyMetadata("?"));
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active", typeof(bool), typeof(FloorViewerItem), new PropertyMetadata(false));
        public INetwork Network
        {
            get; set;
        }
        public FloorViewerItem()
        {
            InitializeComponent();
        }
        public void Init() { }
        public string FloorNumber
        {
            get => (string)GetValue(FloorNumberProperty);
            set => SetValue(FloorNumberProperty, value);
        }
        public bool Active
        {
            get => (bool)GetValue(ActiveProperty);
            set => SetValue(ActiveProperty, value);
        }
        public void ActiveDo(bool flag)
        {
            // This swaps the button brushes from application resources. It is separate from the
            // Active dependency property, so callers must invoke it themselves.
            if (flag)
            {
                Btn.Background = Application.Current.FindResource("选择框选中背景") as SolidColorBrush;
                Btn.BorderBrush = Application.Current.FindResource("选择框获得焦点背景") as SolidColorBrush;
            }
            else
            {
                Btn.Background = Application.Current.FindResource("V8通用按钮颜色") as SolidColorBrush;
                Btn.BorderBrush = Application.Current.FindResource("控件边框颜色") as SolidColorBrush;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Network != null)
            {
                if (Network == Global.Instance.CurrentNetwork)
                    TBK_Name.Text = CoreHelper.Map("全局网表");
                else
                    TBK_Name.Text = CoreHelper.Map("楼层") + ": " + Network.WareHouseFloorNumber;
                // The count shows all items, then the items that are IAgv. For example, 12 items
                // including 3 AGVs gives "12/3" after the label.
                TBK_Count.Text = CoreHelper.Map("数量") + ":" + Network.Items.Count.ToString() + "/" + Network.Items.Where(x => x is IAgv).Count().ToString();
                Network.Items.CollectionChanged += Items_CollectionChanged;
            }
        }
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The text update runs through ThreadInvoker, so TBK_Count is only touched on the UI
            // thread.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                if (Network != null)
                    TBK_Count.Text = CoreHelper.Map("数量") + ":" + Network.Items.Count.ToString() + "/" + Network.Items.Where(x => x is IAgv).Count().ToString();
            });
        }
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // Choosing the global network sets the addition network to null rather than to itself.
            if (Network != Global.Instance.CurrentNetwork)
                Global.Instance.CurrentAdditionNetwork = Network;
            else
                Global.Instance.CurrentAdditionNetwork = null;
            Global.Instance.Invalidate();
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Network != null)
            {
                // Detaching here stops the network from holding this control and updating it after
                // it is unloaded.
                Network.Items.CollectionChanged -= Items_CollectionChanged;
            }
        }
        private void Btn_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The global network has no editable floor number, so a double-click on it does
            // nothing.
            if (Network != Global.Instance.CurrentNetwork)
            {
                FloorCreator window = new FloorCreator();
                window.SelectedFloorNumber = Network.WareHouseFloorNumber;
                window.ShowDialog();
                // The dialog's SelectedFloorNumber is written back however the dialog was closed.
                Network.WareHouseFloorNumber = window.SelectedFloorNumber;
                TBK_Name.Text = CoreHelper.Map("楼层") + ": " + Network.WareHouseFloorNumber;
            }
        }

        private void MI_Delete_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
