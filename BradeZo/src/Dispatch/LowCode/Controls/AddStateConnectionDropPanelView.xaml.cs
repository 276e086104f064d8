/*
 * Lets the user release the mouse on this panel to add a state endpoint and connect it to a
 * dragged endpoint. It follows the same drop-then-connect path as the group endpoint panel, with
 * added checks. Only bool, bool? or StateMachineNode.StateType endpoints are accepted. A state
 * machine may hold at most one input. A rejected drop shows an error through Global.ShowMessage
 * and returns before any connection is made. State and PendingEndpoint must be set before the
 * mouse-up.
 */
using System.Windows;
using System.Windows.Input;
using BradeZo.Dispatch.LowCode.Nodes.Logic;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// AddStateConnectionDropPanelView.xaml 的交互逻辑
    /// </summary>
    public partial class AddStateConnectionDropPanelView : System.Windows.Controls.UserControl
    {
        public AddStateConnectionDropPanelView()
        {
            InitializeComponent();

            DropHintText = "添加状态";
        }


        public string DropHintText
        {
            get { return (string)GetValue(DropHintTextProperty); }
            set { SetValue(DropHintTextProperty, value); }
        }

        public static readonly DependencyProperty DropHintTextProperty =
            DependencyProperty.Register("DropHintText", typeof(string), typeof(AddStateConnectionDropPanelView), new PropertyMetadata(default));


        public IStateInfo State { get; set; }

        public Endpoint PendingEndpoint { get; set; }

        private void Self_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PendingEndpoint != null)
            {
                bool isSub = State.IsExit || State.IsExtrance;
                Network network = isSub ? State.IOBinding.Subnet : State.IOBinding.SuperNetwork;
                InputEndpoint new_input = null;
                OutputEndpoint new_output = null;
                if (PendingEndpoint is InputEndpoint input)
                {
                    new_input = input;
                    // The type check runs before anything is created, so a rejected drop leaves
                    // the binding unchanged.
                    if (new_input is ValueNodeInput<bool> || new_input is ValueNodeInput<bool?> || new_input is ValueNodeInput<StateMachineNode.StateType>)
                    {
                        // On the subnet side with a known state machine, a new entrance is allowed
                        // only while that machine has no inputs. If the machine is null, or this
                        // is not the subnet side, a state node is created from the input instead.
                        if (isSub && (State as IStateIONode).StateMachine != null)
                        {
                            if((State as IStateIONode).StateMachine.Inputs.Count == 0)
                                new_output = State.IOBinding.AddNewSubnetEntrance(new_input, false);
                            else
                            {
                                // The message says a state machine may have only one input pin.
                                // Returning here skips both the connection and the refresh.
                                Global.ShowMessage("状态机输入引脚只可以是1个", "#f00000");
                                return;
                            }
                        }
                        else
                            new_output = State.IOBinding.AddNewStateNodeFromInputConnection(new_input, false);
                    }
                    else
                    {
                        // The message says only boolean or state-transition types may be
                        // connected.
                        Global.ShowMessage("只可以连接布尔或状态跃迁类型", "#f00000");
                        return;
                    }
                }
                else if (PendingEndpoint is OutputEndpoint output)
                {
                    new_output = output;
                    if (new_output is ValueNodeOutput<bool> || new_output is ValueNodeOutput<bool?> || new_output is ValueNodeOutput<StateMachineNode.StateType>)
                    {
                        // On the subnet side an output always gets a new exit, with no input-count
                        // check.
                        if (isSub)
                            new_input = State.IOBinding.AddNewSubnetExit(output, false);
                        else
                        {
                            // Outside a subnet, State is used as a StateMachineNode. Its existing
                            // input count decides whether a new input may be added, so a second
                            // drop is refused.
                            if ((State as StateMachineNode).Inputs.Count == 0)
                                new_input = State.IOBinding.AddNewStateNodeFromOutputConnection(output, false);
                            else
                            {
                                Global.ShowMessage("状态机输入引脚只可以是1个", "#f00000");
                                return;
                            }
                                
                        }
                    }
                    else
                    {
                        Global.ShowMessage("只可以连接布尔或状态跃迁类型", "#f00000");
                        return;
                    }
                }

                // Only accepted drops reach this point, with both endpoints filled in, input
                // first.
                network.AddConnection(new Connection(new_input, new_output, false));

                // Only StateMachineNode and StateIONode views are refreshed; other state types get
                // the connection without a redraw.
                if (State as StateMachineNode is not null)
                    (State as StateMachineNode)?.NodeView.RefreshIOView();
                else if (State as StateIONode is not null)
                    (State as StateIONode)?.NodeView.RefreshIOView();
            }
        }
    }
}
