/*
 * Edits and deletes one endpoint of a state machine node or a state IO node. The name is shown one
 * way and written back when the text box loses focus. Delete removes the endpoint together with
 * its paired endpoint on the linked node, and the delete button is enabled only while the parent's
 * LockFlag is false.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BradeZo.Converter;
using BradeZo.Dispatch.LowCode.Nodes.Logic;

namespace BradeZo.Dispatch.LowCode.Controls
{
    public partial class StateEndpointEditorView : UserControl, INotifyPropertyChanged
    {
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public Endpoint Model { get; set; }
        public StateEndpointEditorView(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }
        public void Init()
        {
            nameTextBox.Text = Model.Name;
            // A one-way binding, so typed text reaches Name only through nameTextBox_LostFocus.
            nameTextBox.SetBinding(TextBox.TextProperty, new Binding("Name")
            {
                Source = Model,
                Mode = BindingMode.OneWay
            });
            deleteButton.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
        }

        /// <summary>
        /// Each endpoint has a twin of the opposite kind. An input on a StateMachineNode pairs with
        /// an output on its EntranceNode, and an output pairs with an input on its ExitNode. On a
        /// state IO node, the twins sit on the bound state machine. The twin is looked up first,
        /// then both endpoints are removed.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            bool isStateMachine = Model.Parent is StateMachineNode;
            if (Model is InputEndpoint Input)
            {
                if (isStateMachine)
                {
                    StateMachineNode Parent = Model.Parent as StateMachineNode;
                    OutputEndpoint subnetOutinlet = Parent.IOBinding.GetSubnetInlet(Input);
                    Parent.EntranceNode.OutputsRemove(subnetOutinlet);
                    Model.Parent.InputsRemove(Input);

                }
                else
                {
                    // This branch handles a parent that is not a StateMachineNode, read as a
                    // StateIONode.
                    StateIONode Parent = Model.Parent as StateIONode;
                    OutputEndpoint stateOutput = Parent.IOBinding.GetStateNodeOutput(Input);
                    Parent.InputsRemove(Input);
                    Parent.IOBinding.StateMachine.OutputsRemove(stateOutput);
                }
            }
            else
            {
                // An endpoint that is neither an InputEndpoint nor an OutputEndpoint removes
                // nothing.
                if (Model is OutputEndpoint Output)
                {
                    if (isStateMachine)
                    {
                        StateMachineNode Parent = Model.Parent as StateMachineNode;
                        InputEndpoint subnetInlet = Parent.IOBinding.GetSubnetOutlet(Output);
                        Parent.ExitNode.InputsRemove(subnetInlet);
                        Model.Parent.OutputsRemove(Output);

                    }
                    else
                    {
                        StateIONode Parent = Model.Parent as StateIONode;
                        InputEndpoint stateInlet = Parent.IOBinding.GetStateNodeInput(Output);
                        Parent.OutputsRemove(Output);
                        Parent.IOBinding.StateMachine.InputsRemove(stateInlet);
                    }
                }
            }
        }

        /// <summary>
        /// The edited name is committed only when focus leaves the box, not on each keystroke.
        /// </summary>
        private void nameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Model.Name = nameTextBox.Text;
        }
    }
}
