/*
 * Lets the user release the mouse on this panel to add an endpoint to a group node and connect it
 * to a dragged endpoint. The caller must set GroupNode and PendingEndpoint before the mouse-up, or
 * nothing happens. On release, the code picks the network from the group's role. It creates the
 * opposite-direction endpoint through IOBinding and joins the pair with a new Connection. It then
 * redraws the group's endpoint list.
 */
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// AddEndpointDropPanelView.xaml 的交互逻辑
    /// </summary>
    public partial class AddEndpointDropPanelView : System.Windows.Controls.UserControl
    {
        public AddEndpointDropPanelView()
        {
            InitializeComponent();

            DropHintText = "拖拽以添加端点";
        }

        public string DropHintText
        {
            get { return (string)GetValue(DropHintTextProperty); }
            set { SetValue(DropHintTextProperty, value); }
        }

        public static readonly DependencyProperty DropHintTextProperty =
            DependencyProperty.Register(nameof(DropHintText), typeof(string), typeof(AddEndpointDropPanelView), new PropertyMetadata(default));


        public IGroupInfo GroupNode { get; set; }

        public Endpoint PendingEndpoint { get; set; }

        private void Self_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PendingEndpoint != null)
            {
                // An exit or entrance node works on its subnet's side, so new endpoints are subnet
                // entrances or exits there. Any other group node adds endpoints to itself in the
                // enclosing network.
                bool isSub = GroupNode.IsExit || GroupNode.IsExtrance;
                Network network = isSub ? GroupNode.IOBinding.Subnet : GroupNode.IOBinding.SuperNetwork;
                InputEndpoint addition_input = null;
                OutputEndpoint addition_output = null;
                // A dragged input needs a new output to feed it, so the created endpoint is the
                // output side of the connection.
                if (PendingEndpoint is InputEndpoint input)
                {
                    addition_input = input;

                    if (isSub)
                        addition_output = GroupNode.IOBinding.AddNewSubnetEntrance(addition_input);
                    else
                        addition_output = GroupNode.IOBinding.AddNewGroupNodeOutput(addition_input);
                }
                else if (PendingEndpoint is OutputEndpoint output)
                {
                    // A dragged output needs a new input to receive it, so the roles are swapped
                    // compared with the branch above.
                    if (isSub)
                        addition_input = GroupNode.IOBinding.AddNewSubnetExit(output);
                    else
                        addition_input = GroupNode.IOBinding.AddNewGroupNodeInput(output);
                    addition_output = output;
                }
                // The connection always takes the input first and the output second, whichever
                // side was dragged.
                network.AddConnection(new Connection(addition_input, addition_output, false));
                // Only the concrete GroupNode and GroupIONode types expose a view here; for any
                // other type the connection is still added but no view is refreshed.
                if (GroupNode as GroupNode is not null)
                    (GroupNode as GroupNode)?.NodeView.RefreshIOView();
                else if(GroupNode as GroupIONode is not null)
                    (GroupNode as GroupIONode)?.NodeView.RefreshIOView();
            }
        }
    }
}
