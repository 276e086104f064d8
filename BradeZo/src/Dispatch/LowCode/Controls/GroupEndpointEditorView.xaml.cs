/*
 * Edits one endpoint of a node in place: the name box is bound two-way to the endpoint's Name, and
 * the edit, up, down and delete buttons take IsEnabled from the parent's LockFlag through
 * XConverter.BooleanInvertConverter. Up and down reorder the endpoint among its siblings by
 * swapping SortIndex values. Delete also removes the paired endpoint across the group boundary, so
 * a GroupNode and its entrance, exit or IO node stay matched.
 */
using BradeZo.Converter;
using BradeZo.UControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using BradeZo.Dispatch.LowCode.Controls;
using System.Runtime.CompilerServices;
using System;
using System.Linq;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// GroupEndpointEditorView.xaml 的交互逻辑 
    /// </summary>
    public partial class GroupEndpointEditorView : UserControl, INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public Endpoint Model { get; set; }
        private bool _editMode = false;

        /// <summary>
        /// The endpoint must not be null; bindings are made once here, so assigning Model later
        /// does not rebind the controls.
        /// </summary>
        public GroupEndpointEditorView(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }

        public void Init()
        {
            nameTextBox.Text = Model.Name;
            nameTextBox.SetBinding(TextBox.TextProperty, new Binding("Name")
            {
                Source = Model,
                Mode = BindingMode.TwoWay
            });
            // Each button gets its own one-way binding to the parent's LockFlag, so lock changes
            // are followed live rather than read once.
            editNameButton.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
            upButton.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
            downButton.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
            deleteButton.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
        }

        public bool EditMode
        {
            get => _editMode;
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                _editMode = value;
                OnPropertyChanged("EditMode");
            }
        }

        private void editNameButton_Click(object sender, RoutedEventArgs e)
        {
            EditMode = !EditMode;
        }

        private void upButton_Click(object sender, RoutedEventArgs args)
        {
            // Siblings are the parent's Inputs for an input endpoint, otherwise its Outputs; the
            // nearest lower SortIndex is picked, e.g. indices 0, 2, 5 with Model at 5 pick 2, and
            // after the swap Model holds 2 and the other holds 5.
            var siblings = Model is InputEndpoint ? (IEnumerable<Endpoint>)Model.Parent.Inputs : Model.Parent.Outputs;
            var endpoint = siblings
                .Where(e => e.SortIndex < Model.SortIndex)
                .MaxBy(e => e.SortIndex);
            // When Model already has the lowest index the filtered set is empty, MaxBy yields null
            // and nothing changes.
            if (endpoint != null)
            {
                var t = endpoint.SortIndex;
                endpoint.SortIndex = Model.SortIndex;
                Model.SortIndex = t;
                // Only SortIndex values changed, so the node view is redrawn to show the new
                // order; a missing parent or view skips this.
                Model.Parent?.NodeView?.RefreshIOView();
            }
        }

        private void downButton_Click(object sender, RoutedEventArgs args)
        {
            // Mirror of upButton_Click: MinBy picks the nearest higher SortIndex, and the last
            // endpoint stays where it is.
            var siblings = Model is InputEndpoint ? (IEnumerable<Endpoint>)Model.Parent.Inputs : Model.Parent.Outputs;
            var endpoint = siblings
                .Where(e => e.SortIndex > Model.SortIndex)
                .MinBy(e => e.SortIndex);
            if (endpoint != null)
            {
                var t = endpoint.SortIndex;
                endpoint.SortIndex = Model.SortIndex;
                Model.SortIndex = t;
                Model.Parent?.NodeView?.RefreshIOView();
            }
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // A parent that is not a GroupNode is treated as a GroupIONode; each branch looks up
            // the paired endpoint through IOBinding before removing either one.
            var isGroup = Model.Parent is GroupNode;
            if (Model is InputEndpoint inputEndpoint)
            {
                if (isGroup)
                {
                    var groupNode = Model.Parent as GroupNode;
                    // An input of the group pairs with an output of its EntranceNode, so both are
                    // removed.
                    var subnetInlet = groupNode.IOBinding.GetSubnetInlet(inputEndpoint);
                    groupNode.EntranceNode.OutputsRemove(subnetInlet);
                    Model.Parent.InputsRemove(inputEndpoint);
                }
                else
                {
                    var groupIONode = Model.Parent as GroupIONode;
                    // Here it is reversed: an input of the GroupIONode pairs with an output of
                    // IOBinding.GroupNode.
                    var groupNodeOutput = groupIONode.IOBinding.GetGroupNodeOutput(inputEndpoint);
                    groupIONode.InputsRemove(inputEndpoint);
                    groupIONode.IOBinding.GroupNode.OutputsRemove(groupNodeOutput);
                }
            }
            else if (Model is OutputEndpoint outputEndpoint)
            {
                if (isGroup)
                {
                    var groupNode = Model.Parent as GroupNode;
                    // Outputs of the group pair with inputs of its ExitNode.
                    var subnetOutlet = groupNode.IOBinding.GetSubnetOutlet(outputEndpoint);
                    groupNode.ExitNode.InputsRemove(subnetOutlet);
                    Model.Parent.OutputsRemove(outputEndpoint);
                }
                else
                {
                    var groupIONode = Model.Parent as GroupIONode;
                    var groupNodeInput = groupIONode.IOBinding.GetGroupNodeInput(outputEndpoint);
                    groupIONode.OutputsRemove(outputEndpoint);
                    groupIONode.IOBinding.GroupNode.InputsRemove(groupNodeInput);
                }

            }
        }
    }
}
