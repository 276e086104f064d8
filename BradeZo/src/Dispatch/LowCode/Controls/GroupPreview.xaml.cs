/*
 * Shows a GroupNode's subnet in an embedded preview control, which gets a reference back to this
 * control before loading the network. Closing clears the subnet's ViewPrev and removes this
 * preview from the current network view.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// GroupPreview.xaml
    /// </summary>
    public partial class GroupPreview : UserControl
    {
        public GroupNode GroupNode { get; set; }

        public GroupPreview(GroupNode group)
        {
            InitializeComponent();
            GroupNode = group;
            ShowNetwork(GroupNode.Subnet);
        }

        public void ShowNetwork(Network network)
        {
            preview.GroupPreview = this;
            preview.LoadModel(network);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Close()
        {
            GroupNode.Subnet.ViewPrev = null;
            Global.Instance.CurrentNetworkView.GroupPreviewRemove(this);
        }
    }
}
