/*
 * Renders one LowCodeNode as a WPF control on the editor canvas and keeps the two in step. The
 * constructor calls Init, which binds title, colours, icons, position and helper text to the node
 * and builds one endpoint view per input and output; the collection-changed handlers then add,
 * remove or clear those views as the node's endpoint lists change. Position changes, size changes
 * and the delayed refresh all end in RefreshEndpointPosition, which asks every endpoint view to
 * recompute where it sits. The left-button handlers drag either this node alone, snapped by
 * AttachPoint, or the whole selection through the current network, and the right-button handler
 * builds a context menu whose clicks MenuItem_Click dispatches by header prefix. Unloaded calls
 * Dispose, which detaches events and saves, then clears, the main border bindings; a later Loaded
 * sees the disposed flag and restores them, so a control can be unloaded and loaded again.
 */
using BradeZo.Converter;
using BradeZo.Core;
using BradeZo.Dispatch.LowCode.Nodes;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// LowCodeControl.xaml 的交互逻辑
    /// </summary>
    public partial class LowCodeControl : UserControl, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raises PropertyChanged with the calling member's name, which CallerMemberName fills in
        /// when the argument is omitted; the null-conditional call makes raising it with no
        /// listeners a no-op.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CLR wrapper over the dependency property below; get and set go straight to GetValue and
        /// SetValue, so styles and bindings on the property behave as for any other dependency
        /// property.
        /// </summary>
        public Style TrailingControlPresenterStyle
        {
            get { return (Style)GetValue(TrailingControlPresenterStyleProperty); }
            set { SetValue(TrailingControlPresenterStyleProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default value is null and a change runs no callback.
        /// </summary>
        public static readonly DependencyProperty TrailingControlPresenterStyleProperty =
                DependencyProperty.Register("TrailingControlPresenterStyle", typeof(Style), typeof(LowCodeControl));


        /// <summary>
        /// Shared border brushes: the orange one marks a selected node, the translucent grey one an
        /// unselected node, and the red one an enabled state machine node. They are static and not
        /// readonly, so a reassignment reaches every control the next time its border brush Func is
        /// evaluated.
        /// </summary>
        public static System.Windows.Media.Brush NodeSelecttedColor = CoreHelper.ToBrush("#FFA500");
        public static System.Windows.Media.Brush NodeUnSelecttedColor = CoreHelper.ToBrush("#60202020");
        public static System.Windows.Media.Brush StateNodeRunning = CoreHelper.ToBrush("#EB4949");


        /// <summary>
        /// Node Model
        /// </summary>
        public LowCodeNode Model { get; set; }

        /// <summary>
        /// Runs on every load. The disposed branch undoes an earlier Dispose, and the bindings
        /// after it are set every time, the first load included.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // disposed is true only after Dispose ran on an earlier Unloaded; this branch
            // re-applies the saved border bindings and re-subscribes the endpoint, position and
            // pending-connection handlers that Dispose removed.
            if (disposed)
            {
                disposed = false;
                // Entries whose saved binding is null are skipped, for example Background on a
                // label node, where Init replaced the binding with a local brush.
                foreach (var (dp, b) in mainBorderBindings)
                    if (b != null)
                        mainBorder.SetBinding(dp, b);
                Model.Inputs.CollectionChanged += Inputs_CollectionChanged;
                Model.Outputs.CollectionChanged += Outputs_CollectionChanged;
                Model.PositionChanged += Model_PositionChanged;
                // Same type tests as in Init, so the pending-connection subscription that Dispose
                // removed comes back exactly once.
                if (Model is GroupNode || Model is GroupIONode)
                    GroupAndIOInit();
                else if (Model is StateIONode || Model is StateMachineNode)
                    StateAndIOInit();
                // Position changes raised while the control was unloaded reached no handler, so
                // endpoint positions are recomputed once through the delayed refresh.
                RefreshEndpointPositionDelay();
            }
            // Dispose clears the toggle buttons' bindings and Init never sets them, so they are
            // built here on each load; SetBinding replaces any earlier binding on the same
            // property, so repeating these calls does not stack bindings.
            TBK_MarkId.SetBinding(TextBlock.VisibilityProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("ShowExpert"),
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanToVisibilityConverter
            });

            // TwoWay: clicking the toggle writes ShowExpert back to the node, and the ID text
            // bound just above shows or hides with it.
            ExpertBtn.SetBinding(FIconToggleButton.IsCheckedProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("ShowExpert"),
                Mode = BindingMode.TwoWay
            });

            // The binding to Freeze is set for every node, although Init makes FreezeBtn visible
            // only for code nodes.
            FreezeBtn.SetBinding(FIconToggleButton.IsCheckedProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("Freeze"),
                Mode = BindingMode.TwoWay
            });

            HelperBtn.SetBinding(FIconToggleButton.IsCheckedProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("ShowHelper"),
                Mode = BindingMode.TwoWay
            });

            // Collapsed here is an element of this control, not a Visibility value; the toggle
            // writes back the node's Collapsed flag.
            Collapsed.SetBinding(FIconToggleButton.IsCheckedProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("Collapsed"),
                Mode = BindingMode.TwoWay
            });
        }
        /// <summary>
        /// Unloading always disposes, but the control can still be reused, because the Loaded
        /// handler restores what Dispose removed.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            Dispose();
        }

        /// <summary>
        /// Set by the constructor after Init. When true, the drag handlers return at once and the
        /// right-click menu takes its preview branches.
        /// </summary>
        public bool InPreview { get; set; }

        /// <summary>
        /// Set while a delayed endpoint refresh is pending; cleared on the UI thread once that
        /// refresh has run.
        /// </summary>
        private bool refreshIOFlag = false;
        /// <summary>
        /// True between Dispose and the next Loaded; it also keeps a second Dispose from
        /// overwriting the saved bindings.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Bindings of mainBorder saved by Dispose as (property, binding) pairs; a pair may hold a
        /// null binding when the property had none.
        /// </summary>
        private List<(DependencyProperty, BindingBase)> mainBorderBindings = new List<(DependencyProperty, BindingBase)>();
        /// <summary>
        /// True while this node alone is being dragged.
        /// </summary>
        private bool mousedown = false;
        /// <summary>
        /// Grab point in mainBorder coordinates; double.MinValue in X marks that no grab point has
        /// been recorded yet.
        /// </summary>
        Point prevPosition = new Point(double.MinValue, double.MinValue);
        /// <summary>
        /// True while the whole selection is being dragged through the current network.
        /// </summary>
        bool moveEveryone = false;
        /// <summary>
        /// Context menu entries, all created together on the first right click and reused
        /// afterwards.
        /// </summary>
        MenuItem LockMenuItem = null;
        MenuItem UnlockMenuItem = null;
        Separator Separator1 = null;
        MenuItem EnableMenuItem = null;
        MenuItem DisableMenuItem = null;
        Separator Separator2 = null;
        MenuItem GroupMenuItem = null;
        MenuItem UnGroupMenuItem = null;
        MenuItem PreviewGroupMenuItem = null;
        MenuItem OpenGroupMenuItem = null;
        /// <summary>
        /// 初始化
        /// </summary>
        public LowCodeControl(LowCodeNode node, bool inPreview = false)
        {
            // Must come before Init, which binds to the named elements that InitializeComponent
            // creates.
            InitializeComponent();

            Init(node);
            // Assigned after Init, so nothing inside Init sees the preview flag set.
            InPreview = inPreview;
        }

        /// <summary>
        /// Wraps a position handler so it runs at most once per window: the first event opens a
        /// window of length throttle, events inside it are dropped, and the handler runs when the
        /// window closes. Example with 100 ms: events at 0, 30 and 80 ms give one call near 100 ms
        /// carrying the 0 ms arguments; an event at 120 ms opens the next window.
        /// </summary>
        private LowCodeNode.PositionChangedEventHandler CreateThrottledEventHandler(LowCodeNode.PositionChangedEventHandler handler, TimeSpan throttle)
        {
            // Captured by the returned lambda, so each wrapper keeps its own window.
            bool throttling = false;

            return (s, e) =>
            {
                // Events inside an open window are dropped, not queued.
                if (throttling)
                    return;

                throttling = true;

                // The continuation runs after the delay, and nothing here marshals it to the UI
                // thread.
                System.Threading.Tasks.Task.Delay(throttle)
                    .ContinueWith(a =>
                    {
                        throttling = false;
                        // The handler receives the sender and arguments of the call that opened
                        // the window; the window is reopened first, so an event raised by the
                        // handler itself starts a new one.
                        handler(s, e);

                        a.Dispose();
                    });
            };
        }

        /// <summary>
        /// Binds this control to a node and builds its endpoint views. It dereferences Inputs,
        /// Outputs and PositionChanged on the model, so the model and its endpoint collections must
        /// be non-null.
        /// </summary>
        public void Init(LowCodeNode model)
        {
            Model = model;
            Model.NodeView = this;
            // Removes endpoint views left from an earlier model before the new ones are built.
            Endpoints.Children.Clear();

            this.SetBinding(Panel.ZIndexProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("IsSelectted"),
                Mode = BindingMode.OneWay,
                Converter = XConverter.BoolToZIndexConverter
            });
            Title.SetBinding(TextBlock.TextProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("NameDefine"),
                Mode = BindingMode.OneWay
            });

            TBK_Mark.SetBinding(TextBlock.TextProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("FIcon"),
                Mode = BindingMode.OneWay
            });

            TBK_MarkId.SetBinding(TextBlock.TextProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("IDStr"),
                Mode = BindingMode.OneWay
            });

            // Background follows the node type's colour; the label-node branch below replaces this
            // binding with a fixed brush.
            mainBorder.SetBinding(Border.BackgroundProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("MainType.Color"),
                Mode = BindingMode.OneWay
            });

            // The converter calls the Func in ConverterParameter; the two bindings to IsSelectted
            // and Disable exist so that WPF re-evaluates the brush whenever either property
            // changes.
            var multiBindingBorderForeground = new MultiBinding()
            {
                Converter = XConverter.FuncToObjectActionMultiConverter,
                Mode = BindingMode.OneWay,
                Bindings =
                {
                    new Binding()
                    {
                        Source = Model,
                        Path = new PropertyPath("IsSelectted"),
                        Mode = BindingMode.OneWay,
                    },
                    new Binding()
                    {
                        Source = Model,
                        Path = new PropertyPath("Disable"),
                        Mode = BindingMode.OneWay,
                    }
                },
                ConverterParameter = new Func<object, object>((a) =>
                {
                    // The Func ignores its argument and reads Model directly. Selection wins over
                    // everything; only an unselected state machine node that is enabled gets the
                    // red running brush, and every other unselected node gets the grey one.
                    if (Model.IsSelectted)
                    {
                        return NodeSelecttedColor;
                    }
                    else
                    {
                        if (Model is StateMachineNode)
                        {
                            if (!Model.Disable)
                                return StateNodeRunning;
                            else
                                return NodeUnSelecttedColor;
                        }
                        else
                            return NodeUnSelecttedColor;
                    }
                })
            };
            mainBorder.SetBinding(Border.BorderBrushProperty, multiBindingBorderForeground);

            // Canvas.Left and Canvas.Top only take effect when the parent panel is a Canvas. They
            // are one-way, so moving the node means writing Model.Position, as the drag handlers
            // do.
            this.SetBinding(Canvas.LeftProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("Position.X"),
                Mode = BindingMode.OneWay
            });

            this.SetBinding(Canvas.TopProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("Position.Y"),
                Mode = BindingMode.OneWay
            });

            LockIcon.SetBinding(TextBlock.VisibilityProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("LockFlag"),
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanToVisibilityConverter
            });

            // Opacity follows the global PendingFlag rather than anything on this node, so every
            // node view changes together; 0.68 goes to the converter as its parameter.
            mainBorder.SetBinding(Border.OpacityProperty, new Binding()
            {
                Source = Global.Instance,
                Path = new PropertyPath("PendingFlag"),
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanToAlphaConverter3,
                ConverterParameter = 0.68
            });

            var multiBindingVisibility = new MultiBinding()
            {
                Converter = XConverter.FuncToObjectActionMultiConverter,
                Mode = BindingMode.OneWay,
                Bindings =
                {
                    new Binding()
                    {
                        Source = Model,
                        Path = new PropertyPath("Helper"),
                        Mode = BindingMode.OneWay,
                    },
                    new Binding()
                    {
                        Source = Model,
                        Path = new PropertyPath("ShowHelper"),
                        Mode = BindingMode.OneWay,
                    }
                },
                ConverterParameter = new Func<object, object>((a) =>
                {
                    // The helper box shows only when ShowHelper is on and Helper is non-empty; as
                    // with the border brush, the Func reads Model and the two bindings only
                    // trigger re-evaluation.
                    if (!Model.ShowHelper)
                        return Visibility.Collapsed;

                    if (string.IsNullOrEmpty(Model.Helper))
                        return Visibility.Collapsed;

                    return Visibility.Visible;
                }),
            };
            Border_Helper.SetBinding(Border.VisibilityProperty, multiBindingVisibility);

            TBK_Helper.SetBinding(TextBlock.TextProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("Helper"),
                Mode = BindingMode.OneWay,
            });

            // Refreshes endpoint positions synchronously on every position change; Loaded adds
            // this subscription again after Dispose removed it.
            Model.PositionChanged += Model_PositionChanged;

            // Inputs go into the panel first, then outputs, each in ascending SortIndex, and
            // RefreshIOView restores the same order. OrderBy is stable, so equal SortIndex values
            // keep their list order.
            var input = Model.Inputs.OrderBy(x => x.SortIndex).ToList();
            var output = Model.Outputs.OrderBy(x => x.SortIndex).ToList();
            foreach (InputEndpoint item in input)
            {
                InputEndpointView inputEndpointView = new InputEndpointView(item);
                // Parent is set here and in the Add handlers, so every endpoint shown in the panel
                // points at this node.
                item.Parent = Model;
                Endpoints.Children.Add(inputEndpointView);
            }
            foreach (OutputEndpoint item in output)
            {
                OutputEndpointView outputEndpointView = new OutputEndpointView(item);
                item.Parent = Model;
                Endpoints.Children.Add(outputEndpointView);
            }
            // Subscribed only after the initial views exist, so the endpoints already present are
            // not added a second time through the Add handlers.
            Model.Inputs.CollectionChanged += Inputs_CollectionChanged;
            Model.Outputs.CollectionChanged += Outputs_CollectionChanged;
            DisableIcon.SetBinding(TextBlock.VisibilityProperty, new Binding()
            {
                Source = Model,
                Path = new PropertyPath("Disable"),
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanToVisibilityConverter
            });

            // At most one branch of this chain runs; the CodeNode test after it is separate and
            // can apply whichever branch ran.
            if(Model is GroupNode group)
            {
                StateRunIcon.Visibility = Visibility.Collapsed;

                // DragPanel is given its group, and GroupAndIOInit subscribes the handler that
                // shows the panel while a connection is pending.
                DragPanel.GroupNode = group;
                GroupName.Background = System.Windows.Media.Brushes.Transparent;
                GroupName.BorderThickness = new Thickness(0, 0, 0, 1);
                GroupName.BorderBrush = CoreHelper.ToBrush("#808080");
                GroupAndIOInit();
                HelperBtn.Visibility = Visibility.Collapsed;
                ExpertBtn.Visibility = Visibility.Collapsed;
                GroupName.Visibility = Visibility.Visible;
                // Group names and comments are edited in place: both text boxes write back TwoWay
                // to the node.
                GroupName.SetBinding(TextBox.TextProperty, new Binding()
                {
                    Source = Model,
                    Path = new PropertyPath("RelativeName"),
                    Mode = BindingMode.TwoWay
                });
                GroupComment.Visibility = Visibility.Visible;
                GroupComment.SetBinding(TextBox.TextProperty, new Binding()
                {
                    Source = Model,
                    Path = new PropertyPath("GroupComment"),
                    Mode = BindingMode.TwoWay
                });
            }
            else if(Model is GroupIONode groupio)
            {
                StateRunIcon.Visibility = Visibility.Collapsed;

                HelperBtn.Visibility = Visibility.Collapsed;
                ExpertBtn.Visibility = Visibility.Collapsed;

                DragPanel.GroupNode = groupio;
                GroupAndIOInit();
            }
            else if(Model is StateIONode stateio)
            {
                StateRunIcon.Visibility = Visibility.Collapsed;

                // State IO nodes get rounded corners and a transparent title area, and use
                // StateDragPanel rather than DragPanel.
                mainBorder.CornerRadius = new CornerRadius(12); 
                BorderTitleArea.Background = System.Windows.Media.Brushes.Transparent;
                HelperBtn.Visibility = Visibility.Collapsed;
                ExpertBtn.Visibility = Visibility.Collapsed;
                StateDragPanel.State = stateio;
                StateAndIOInit();
            }
            else if(Model is StateMachineNode state)
            {
                // The run icon shows while the state machine is enabled, so it already reflects
                // Disable; the generic disable icon is unbound and hidden right after, leaving one
                // indicator.
                StateRunIcon.SetBinding(TextBlock.VisibilityProperty, new Binding()
                {
                    Source = Model,
                    Path = new PropertyPath("Disable"),
                    Mode = BindingMode.OneWay,
                    Converter = XConverter.BooleanToVisibilityInvertConverter
                });
                BindingOperations.ClearBinding(DisableIcon, TextBlock.VisibilityProperty);
                DisableIcon.Visibility = Visibility.Collapsed;

                mainBorder.CornerRadius = new CornerRadius(4);
                GroupName.Background = System.Windows.Media.Brushes.Transparent;
                GroupName.BorderThickness = new Thickness(0, 0, 0, 1);
                GroupName.BorderBrush = CoreHelper.ToBrush("#808080");
                StateDragPanel.State = state;
                StateAndIOInit();
                HelperBtn.Visibility = Visibility.Collapsed;
                ExpertBtn.Visibility = Visibility.Collapsed;
                Title.Visibility = Visibility.Collapsed;
                GroupName.Visibility = Visibility.Visible;
                GroupName.SetBinding(TextBox.TextProperty, new Binding()
                {
                    Source = Model,
                    Path = new PropertyPath("RelativeName"),
                    Mode = BindingMode.TwoWay
                });

                // Truth table for StateBorder: HaveMain and not IsMain hides it, HaveMain and
                // IsMain shows it, and no main at all shows it. So once a main state exists, only
                // that state keeps its border.
                var multiBindingVVV = new MultiBinding()
                {
                    Converter = XConverter.FuncToObjectActionMultiConverter,
                    Mode = BindingMode.OneWay,
                    Bindings =
                    {
                        new Binding()
                        {
                            Source = Model,
                            Path = new PropertyPath("HaveMain"),
                            Mode = BindingMode.OneWay,
                        },
                        new Binding()
                        {
                            Source = Model,
                            Path = new PropertyPath("IsMain"),
                            Mode = BindingMode.OneWay,
                        }
                    },
                    ConverterParameter = new Func<object, object>((a) =>
                    {
                        StateMachineNode node = Model as StateMachineNode;
                        if (node.HaveMain && !node.IsMain)
                            return Visibility.Collapsed;
                        else if (node.HaveMain && node.IsMain)
                            return Visibility.Visible;
                        else if (!node.HaveMain)
                            return Visibility.Visible;
                        else
                            return Visibility.Collapsed;
                    }),
                };
                StateBorder.SetBinding(Border.VisibilityProperty, multiBindingVVV);

                // MainState_StateName shows only when a main exists and this node is it; every
                // other combination collapses it.
                var multiBindingVVV2 = new MultiBinding()
                {
                    Converter = XConverter.FuncToObjectActionMultiConverter,
                    Mode = BindingMode.OneWay,
                    Bindings =
                    {
                        new Binding()
                        {
                            Source = Model,
                            Path = new PropertyPath("HaveMain"),
                            Mode = BindingMode.OneWay,
                        },
                        new Binding()
                        {
                            Source = Model,
                            Path = new PropertyPath("IsMain"),
                            Mode = BindingMode.OneWay,
                        }
                    },
                    ConverterParameter = new Func<object, object>((a) =>
                    {
                        StateMachineNode node = Model as StateMachineNode;
                        if(node.HaveMain)
                        {
                            if (node.IsMain)
                                return Visibility.Visible;
                        }
                        else
                        {
                            return Visibility.Collapsed;
                        }
                        return Visibility.Collapsed;
                    }),
                };
                MainState_StateName.SetBinding(Border.VisibilityProperty, multiBindingVVV2);

                

                // The initial check state is set before the Checked and Unchecked handlers are
                // attached, so restoring IsChecked here does not call SetMain.
                StateMachineNode node2 = Model as StateMachineNode;
                if (node2.HaveMain)
                {
                    if (node2.IsMain)
                    {
                        StateMainCheck.IsChecked = true;
                        StateNameTextbox.Text = node2.MainStateName;
                    }
                }
                // Both events share one handler, which tells them apart by reading IsChecked.
                StateMainCheck.Checked += StateMainCheck_Checked;
                StateMainCheck.Unchecked += StateMainCheck_Checked;
            }
            else if (Model is LabelNode label)
            {
                // Label nodes have no title row: row zero shrinks to zero height and the title
                // area is hidden.
                MainGrid.RowDefinitions[0].Height = new GridLength(0);
                BorderTitleArea.Visibility = System.Windows.Visibility.Collapsed;
                // Assigning a local value replaces the MainType.Color binding set earlier, so a
                // later Dispose finds no Background binding to save for labels.
                mainBorder.Background = CoreHelper.ToBrush("#60506060");
            }
            else
            {
                StateRunIcon.Visibility = Visibility.Collapsed;
            }

            // Separate from the chain above, so the freeze toggle appears for any CodeNode
            // whichever branch ran.
            if(Model is CodeNode code)
            {
                FreezeBtn.Visibility = Visibility.Visible;
            }
        }

        private void StateMainCheck_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool: true makes this node the collection's main, false
            // clears the main, and null (indeterminate) does nothing.
            if(StateMainCheck.IsChecked == true)
            {
                StateMachineNode node = Model as StateMachineNode;
                if(node is not null)
                    node.Collection.SetMain(node);
            }
            else if(StateMainCheck.IsChecked == false)
            {
                StateMachineNode node = Model as StateMachineNode;
                if (node is not null)
                    node.Collection.SetMain(null);
            }
        }

        /// <summary>
        /// Requires Model to be a StateMachineNode. The typed name is stored only while this node
        /// is the main one; on any other node the text is not written anywhere when focus leaves.
        /// </summary>
        private void StateNameTextboxLostFocus(object sender, RoutedEventArgs e)
        {
            string mainStateName = StateNameTextbox.Text;
            var stateNode = this.Model as StateMachineNode;
            if (stateNode.IsMain)
                stateNode.MainStateName = mainStateName;
        }


        public void RefreshIOView()
        {
            // Existing views are reused, not rebuilt; they are matched to endpoints by reference
            // through IEndpointView.Model.
            List<IEndpointView> buf = new List<IEndpointView>();
            foreach (var item in Endpoints.Children) buf.Add(item as IEndpointView);
            Endpoints.Children.Clear();

            // Example: inputs with SortIndex 2, 0, 1 and one output come back as input 0, input 1,
            // input 2, then the output.
            List<InputEndpoint> input = Model.Inputs.OrderBy(x => x.SortIndex).ToList();
            List<OutputEndpoint> output = Model.Outputs.OrderBy(x => x.SortIndex).ToList();
            foreach (InputEndpoint item in input)
            {
                // A view whose endpoint is no longer in Inputs or Outputs is not added back and so
                // drops out of the panel.
                IEndpointView view = buf.Where(x => x.Model == item).FirstOrDefault();
                Endpoints.Children.Add(view as UIElement);
            }

            foreach (OutputEndpoint item in output)
            {
                IEndpointView view = buf.Where(x => x.Model == item).FirstOrDefault();
                Endpoints.Children.Add(view as UIElement);
            }

            // Reordering moves the views on screen, so endpoint positions are recomputed
            // afterwards.
            RefreshEndpointPositionDelay();
        }

        /// <summary>
        /// Schedules RefreshEndpointPosition about 100 ms after the call instead of running it at
        /// once; used after a reorder and when Loaded restores a disposed control.
        /// </summary>
        public void RefreshEndpointPositionDelay()
        {
            // Set here and read again on a pool thread; the UI-thread step clears it once the
            // refresh has run.
            refreshIOFlag = true;
            System.Threading.Tasks.Task.Run(() =>
            {
                if (refreshIOFlag)
                {
                    // After the delay the work is posted through ThreadInvoker to the UI thread,
                    // because the endpoint views are WPF elements that may only be touched on the
                    // thread that owns them.
                    System.Threading.Tasks.Task.Delay(100).ContinueWith(_ =>
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            RefreshEndpointPosition();
                            refreshIOFlag = false;
                        });
                    });
                }
            });
        }

        private void Outputs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset change the panel; Replace and Move events leave it as it
            // is.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var newModel = item as OutputEndpoint;
                    var newView = new OutputEndpointView(newModel);
                    newModel.Parent = this.Model;
                    // A new endpoint goes right after the view of its PreviousEndpoint, or at the
                    // end when it has none or that view is not in this panel. Example: with [in0,
                    // out0, out1] and PreviousEndpoint out0, IndexOf gives 1 and the view is
                    // inserted at 2, giving [in0, out0, new, out1].
                    if (newModel.PreviousEndpoint == null)
                        Endpoints.Children.Add(newView);
                    else
                    {
                        int index = Endpoints.Children.IndexOf(newModel.PreviousEndpoint.View as UIElement);
                        if (index == -1)
                            Endpoints.Children.Add(newView);
                        else
                            Endpoints.Children.Insert(index + 1, newView);
                    }
                }
 
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // The view is found through the endpoint's View reference; clearing View
                // afterwards leaves the endpoint with no reference to a detached view.
                foreach (var item in e.OldItems)
                {
                    var OldModel = item as OutputEndpoint;
                    var OldView = OldModel.View as UIElement;
                    Endpoints.Children.Remove(OldView);
                    OldModel.View = null;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // Reset carries no OldItems, so the panel itself is scanned for output views. They
                // are gathered first because Children must not change while it is being
                // enumerated; input views stay.
                List<OutputEndpointView> buf = new List<OutputEndpointView>();
                foreach (var item in Endpoints.Children)
                {
                    var IView = item as IEndpointView;
                    var ItemInputView = IView as OutputEndpointView;
                    if(ItemInputView != null)
                    {
                        IView.Model.View = null;
                        buf.Add(ItemInputView);
                    }
                }
                foreach (var item in buf)
                {
                    Endpoints.Children.Remove(item);
                }
            }
        }

        /// <summary>
        /// Mirror of Outputs_CollectionChanged for input endpoints: the same rule for inserting
        /// after PreviousEndpoint's view, the same Remove handling, and a Reset that clears only
        /// input views.
        /// </summary>
        private void Inputs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var newModel = item as InputEndpoint;
                    var newView = new InputEndpointView(newModel);
                    newModel.Parent = this.Model;
                    if (newModel.PreviousEndpoint == null)
                        Endpoints.Children.Add(newView);
                    else
                    {
                        int index = Endpoints.Children.IndexOf(newModel.PreviousEndpoint.View as UIElement);
                        if (index == -1)
                            Endpoints.Children.Add(newView);
                        else
                            Endpoints.Children.Insert(index + 1, newView);
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    var OldModel = item as InputEndpoint;
                    var OldView = OldModel.View as UIElement;
                    Endpoints.Children.Remove(OldView);
                    OldModel.View = null;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                List<InputEndpointView> buf = new List<InputEndpointView>();
                foreach (var item in Endpoints.Children)
                {
                    var IView = item as IEndpointView;
                    var ItemInputView = IView as InputEndpointView;
                    if(ItemInputView != null)
                    {
                        IView.Model.View = null;
                        buf.Add(ItemInputView);
                    }
                }
                foreach(var item in buf)
                {
                    Endpoints.Children.Remove(item);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on every position change, unlike the delayed refresh.
        /// </summary>
        private void Model_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            RefreshEndpointPosition();
        }

        /// <summary>
        /// Asks each endpoint view to recompute its position; children that are not IEndpointView
        /// are skipped.
        /// </summary>
        public void RefreshEndpointPosition()
        {
            foreach (var item in Endpoints.Children)
            {
                var view = item as IEndpointView;
                if (view != null)
                {
                    view.GetPosition();
                }
            }
        }

        /// <summary>
        /// Recomputes endpoint positions at once whenever the grid's size changes.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshEndpointPosition();
        }

        private void mainBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview copies cannot be dragged.
            if (InPreview) return;
            // Only single clicks start a drag; a double click is left unhandled.
            if (e.ClickCount == 1)
            {
                prevPosition = e.GetPosition(mainBorder);
                // Capturing the mouse keeps MouseMove and MouseUp arriving at mainBorder even when
                // the pointer leaves the node during a fast drag.
                mainBorder.CaptureMouse();
                // Already selected: as the only selected node it is dragged alone and
                // NodeSelectted is called again; with others selected, the whole selection is
                // dragged and the selection is left as it is.
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Contains(Model))
                {
                    if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 1)
                    {
                        mousedown = true;
                        Global.Instance.CurrentNetworkView?.NodeSelectted(this);
                    }
                    else
                    {
                        moveEveryone = true;
                    }
                }
                else
                {
                    // Not yet selected: with Ctrl held, NodeSelectted is called and the drag moves
                    // the whole selection; without Ctrl, NodeSelectted is called and the node is
                    // dragged alone.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        Global.Instance.CurrentNetworkView?.NodeSelectted(this);
                        moveEveryone = true;
                    }
                    else
                    {
                        mousedown = true;
                        Global.Instance.CurrentNetworkView?.NodeSelectted(this);
                    }
                }
                // Marked handled so the press does not bubble further up the element tree.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Snaps a point to a grid of 19.2 units. Example for X = 50: 50 / 19.2 truncates to 2, the
        /// remainder 11.6 truncates to 11, which is at least 10, so the cell becomes 3 and X
        /// becomes 3 × 19.2 + 3 = 60.6. For Y = 45: cell 2, remainder 6 below 10, so Y becomes 2 ×
        /// 19.2 − 9.5 = 28.9.
        /// </summary>
        public Point AttachPoint(Point p)
        {
            int ax = (int)(p.X % 19.2);    //求余数
            int ay = (int)(p.Y % 19.2);
            int remainClip_x = (int)(p.X / 19.2);//求直接结果
            int remainClip_y = (int)(p.Y / 19.2);
            // The remainder is truncated before the test against 10, so a remainder of 9.9 still
            // stays in its cell. Negative input moves the cell by −1: X = −15 gives cell 0 and
            // remainder −15, so the cell becomes −1 and X becomes −16.2.
            int x2 = remainClip_x + (Math.Abs(ax) < 10 ? 0 : (ax > 0 ? 1 : -1));//对坐标上每个网格取正负1进行吸附
            int y2 = remainClip_y + (Math.Abs(ay) < 10 ? 0 : (ay > 0 ? 1 : -1));
            // The +3 and −9.5 offsets are added after snapping, so results sit at fixed offsets
            // from the grid lines rather than on them.
            return new Point(x2 * 19.2 + 3, y2 * 19.2 - 9.5);
        }

        private void mainBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (InPreview) return;
            if (mousedown || moveEveryone)
            {
                var position = e.GetPosition(mainBorder);
                // No grab point recorded: the current position is taken, so the first delta is
                // zero and the node does not jump.
                if (prevPosition.X == double.MinValue)
                    prevPosition = position;
                // prevPosition is not updated while dragging: the position is measured against
                // mainBorder, which moves with the node, so the offset from the grab point is the
                // distance still to travel. Example: grabbed at (20,10) and now at (35,10)
                // relative to the border gives a delta of (15,0).
                if (!position.Equals(prevPosition))
                {
                    double x = position.X - prevPosition.X;//当前控件移动的X轴
                    double y = position.Y - prevPosition.Y;//当前控件移动的Y轴

                    if (!moveEveryone)
                    {
                        // This lock check covers the single-node drag only; the selection move
                        // passes the raw, unsnapped delta to MoveNodes.
                        if(!Model.LockFlag)
                            Model.Position = AttachPoint(new Point(Model.Position.X + x, Model.Position.Y + y));
                    }
                    else
                        Global.Instance.CurrentNetwork?.MoveNodes(new Vector(x, y));
                }
            }
        }

        private void mainBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (InPreview) return;
            // Applies the last delta the same way as MouseMove, so movement between the final
            // MouseMove and the release still reaches the node.
            if (mousedown || moveEveryone)
            {
                var position = e.GetPosition(mainBorder);
                if (prevPosition.X == double.MinValue)
                    prevPosition = position;
                if (!position.Equals(prevPosition))
                {
                    double x = position.X - prevPosition.X;//当前控件移动的X轴
                    double y = position.Y - prevPosition.Y;//当前控件移动的Y轴

                    if (!moveEveryone)
                    {
                        if (!Model.LockFlag)
                            Model.Position = AttachPoint(new Point(Model.Position.X + x, Model.Position.Y + y));
                    }
                    else
                        Global.Instance.CurrentNetwork?.MoveNodes(new Vector(x, y));
                }
            }
            // Drag flags and mouse capture are reset on every release, whether or not a drag was
            // in progress.
            mousedown = false;
            moveEveryone = false;
            mainBorder.ReleaseMouseCapture();
        }
        private void mainBorder_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // GroupMenuItem serves as the sign that the entries exist; all of them are created
            // together the first time.
            if (GroupMenuItem == null)
            {
                // MenuItem_Click dispatches on the leading text of each header, so a changed
                // header must keep its prefix; the shortcut text in brackets is only displayed,
                // and nothing here binds those keys.
                LockMenuItem = new MenuItem() { Header = "锁定(Ctrl+L)", Icon = "\ue615" };
                LockMenuItem.Click += MenuItem_Click;
                UnlockMenuItem = new MenuItem() { Header = "解锁(Ctrl+SHIFT+L)", Icon = "\ue614" };
                UnlockMenuItem.Click += MenuItem_Click;
                Separator1 = new Separator() { Style = FindResource("HorizontalSeparatorStyle") as Style };
                EnableMenuItem = new MenuItem() { Header = "启用(Ctrl+E)" };
                EnableMenuItem.Click += MenuItem_Click;
                ControlAttachProperty.SetFIcon(EnableMenuItem, "\ue6f5");
                DisableMenuItem = new MenuItem() { Header = "禁用(Ctrl+SHIFT+E)" };
                DisableMenuItem.Click += MenuItem_Click;
                ControlAttachProperty.SetFIcon(DisableMenuItem, "\ue69c");
                Separator2 = new Separator() { Style = FindResource("HorizontalSeparatorStyle") as Style };
                GroupMenuItem = new MenuItem() { Header = "组合(Ctrl+G)" };
                GroupMenuItem.Click += MenuItem_Click;
                ControlAttachProperty.SetFIcon(GroupMenuItem, "\ue6a9");
                UnGroupMenuItem = new MenuItem() { Header = "打散(Ctrl+SHIFT+G)" };
                UnGroupMenuItem.Click += MenuItem_Click;
                ControlAttachProperty.SetFIcon(UnGroupMenuItem, "\ue6a3");
                PreviewGroupMenuItem = new MenuItem() { Header = "预览(Ctrl+P)" };
                PreviewGroupMenuItem.Click += MenuItem_Click;
                ControlAttachProperty.SetFIcon(PreviewGroupMenuItem, "\ue6e8");
                OpenGroupMenuItem = new MenuItem() { Header = "打开并编辑(Ctrl+Q)" };
                OpenGroupMenuItem.Click += MenuItem_Click;
                ControlAttachProperty.SetFIcon(OpenGroupMenuItem, "\ue75d");
            }

            // Clearing first detaches the reused entries, since a WPF element can have only one
            // logical parent and each entry is added again below.
            ContextMenuMain.Items.Clear();
            // Multi-selection containing this node: only the lock, enable and group entries. In
            // preview the handler returns with the menu emptied.
            if (Model.IsSelectted && Model.Parent.SelecttedNodes.Count > 1 && Model.Parent.SelecttedNodes.Contains(Model))
            {
                if (InPreview)
                    return;
                ContextMenuMain.Items.Add(LockMenuItem);
                ContextMenuMain.Items.Add(UnlockMenuItem);
                ContextMenuMain.Items.Add(Separator1);
                ContextMenuMain.Items.Add(EnableMenuItem);
                ContextMenuMain.Items.Add(DisableMenuItem);
                ContextMenuMain.Items.Add(Separator2);
                ContextMenuMain.Items.Add(GroupMenuItem);
                ContextMenuMain.IsEnabled = true;
                ContextMenuMain.IsOpen = true;
            }
            else if (Model.IsSelectted && Model.Parent.SelecttedNodes.Count == 1 && Model.Parent.SelecttedNodes[0] == Model)
            {
                // A selected group in preview offers preview only; in the editor it also offers
                // ungroup and open.
                if (Model.Parent.SelecttedNodes[0] is GroupNode group)
                {
                    if (InPreview)//原始组合
                    {
                        ContextMenuMain.Items.Add(LockMenuItem);
                        ContextMenuMain.Items.Add(UnlockMenuItem);
                        ContextMenuMain.Items.Add(Separator1);
                        ContextMenuMain.Items.Add(EnableMenuItem);
                        ContextMenuMain.Items.Add(DisableMenuItem);
                        ContextMenuMain.Items.Add(Separator2);
                        ContextMenuMain.Items.Add(PreviewGroupMenuItem);
                        ContextMenuMain.IsEnabled = true;
                        ContextMenuMain.IsOpen = true;
                    }
                    else
                    {
                        ContextMenuMain.Items.Add(LockMenuItem);
                        ContextMenuMain.Items.Add(UnlockMenuItem);
                        ContextMenuMain.Items.Add(Separator1);
                        ContextMenuMain.Items.Add(EnableMenuItem);
                        ContextMenuMain.Items.Add(DisableMenuItem);
                        ContextMenuMain.Items.Add(Separator2);
                        ContextMenuMain.Items.Add(UnGroupMenuItem);
                        ContextMenuMain.Items.Add(PreviewGroupMenuItem);
                        ContextMenuMain.Items.Add(OpenGroupMenuItem);
                        ContextMenuMain.IsEnabled = true;
                        ContextMenuMain.IsOpen = true;
                    }
                }
                else if (Model.Parent.SelecttedNodes[0] is StateMachineNode state)
                {
                    // A single selected state machine gets the open entry but no group entries.
                    ContextMenuMain.Items.Add(LockMenuItem);
                    ContextMenuMain.Items.Add(UnlockMenuItem);
                    ContextMenuMain.Items.Add(Separator1);
                    ContextMenuMain.Items.Add(EnableMenuItem);
                    ContextMenuMain.Items.Add(DisableMenuItem);
                    ContextMenuMain.Items.Add(Separator2);
                    ContextMenuMain.Items.Add(OpenGroupMenuItem);
                    ContextMenuMain.IsEnabled = true;
                    ContextMenuMain.IsOpen = true;
                }
                else
                {
                    // Any other single selected node gets only the lock and enable entries.
                    ContextMenuMain.Items.Add(LockMenuItem);
                    ContextMenuMain.Items.Add(UnlockMenuItem);
                    ContextMenuMain.Items.Add(Separator1);
                    ContextMenuMain.Items.Add(EnableMenuItem);
                    ContextMenuMain.Items.Add(DisableMenuItem);
                    ContextMenuMain.IsEnabled = true;
                    ContextMenuMain.IsOpen = true;
                }
            }
            else if ((Model.IsSelectted && Model is GroupNode) || ((Model is GroupNode) && (Model as GroupNode).Parent.ViewPrev != null))//组合预览
            {
                ContextMenuMain.Items.Add(LockMenuItem);
                ContextMenuMain.Items.Add(UnlockMenuItem);
                ContextMenuMain.Items.Add(Separator1);
                ContextMenuMain.Items.Add(EnableMenuItem);
                ContextMenuMain.Items.Add(DisableMenuItem);
                ContextMenuMain.Items.Add(Separator2);
                ContextMenuMain.Items.Add(PreviewGroupMenuItem);
                ContextMenuMain.IsEnabled = true;
                ContextMenuMain.IsOpen = true;
            }
            else if ((Model.IsSelectted && Model is StateMachineNode) || ((Model is StateMachineNode) && (Model as StateMachineNode).Parent.ViewPrev != null))
            {
                // Same rule as the group branch, for state machines, without the preview entry.
                ContextMenuMain.Items.Add(LockMenuItem);
               ContextMenuMain.Items.Add(UnlockMenuItem);
               ContextMenuMain.Items.Add(Separator1);
                ContextMenuMain.Items.Add(EnableMenuItem);
                ContextMenuMain.Items.Add(DisableMenuItem);
                ContextMenuMain.IsEnabled = true;
                ContextMenuMain.IsOpen = true;
            }
            else
            {
                // Anything else: the menu is disabled and closed.
                ContextMenuMain.IsEnabled = false;
                ContextMenuMain.IsOpen = false;
            }
            // Marked handled so the right click goes no further up the element tree.
            e.Handled = true;
        }

        /// <summary>
        /// Sets LockFlag on every node inside a collection, descending into nested collections.
        /// Example: group A holds group B, which holds node C; the call on A sets C, then B, and
        /// the caller sets A itself.
        /// </summary>
        public static void SetINodesCollectionLock(INodesCollection nodesCollection, bool flag)
        {
            // A null or empty Subnet ends the recursion at that level.
            if (nodesCollection.Subnet == null || nodesCollection.Subnet.Nodes.Count == 0)
                return;

            foreach (var item in nodesCollection.Subnet.Nodes)
            {
                INodesCollection childNodesCollection = item as INodesCollection;
                if (childNodesCollection != null)
                {
                    // Depth first: a nested collection's contents are set before the nested node
                    // itself.
                    SetINodesCollectionLock(childNodesCollection, flag);
                }
                item.LockFlag = flag;
            }
        }
        /// <summary>
        /// Same walk as SetINodesCollectionLock, writing Disable instead of LockFlag.
        /// </summary>
        public static void SetINodesCollectionDisable(INodesCollection nodesCollection, bool flag)
        {
            if (nodesCollection.Subnet == null || nodesCollection.Subnet.Nodes.Count == 0)
                return;

            foreach (var item in nodesCollection.Subnet.Nodes)
            {
                INodesCollection childNodesCollection = item as INodesCollection;
                if (childNodesCollection != null)
                {
                    SetINodesCollectionDisable(childNodesCollection, flag);
                }
                item.Disable = flag;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            var header = menuItem.Header.ToString();
            // The header prefixes are distinct, so at most one branch runs per click.
            if (header.StartsWith("组合"))
            {
                Global.Instance.MainWin.GroupFunction();
            }
            else if (header.StartsWith("启用"))
            {
                // Enable, disable, lock and unlock act on every selected node of the current
                // network, not just this one; selected groups also cascade into all nested nodes,
                // and each group's own flag is set after its contents.
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
                {
                    foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                    {
                        var group = item as GroupNode;
                        if(group != null)
                        {
                            SetINodesCollectionDisable(group, false);
                        }
                        item.Disable = false;
                    }
                }
            }
            else if (header.StartsWith("禁用"))
            {
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
                {
                    foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                    {
                        var group = item as GroupNode;
                        if (group != null)
                        {
                            SetINodesCollectionDisable(group, true);
                        }
                        item.Disable = true;
                    }
                }
            }
            else if(header.StartsWith("锁定"))
            {
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
                {
                    foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                    {
                        var group = item as GroupNode;
                        if (group != null)
                        {
                            SetINodesCollectionLock(group, true);
                        }
                        item.LockFlag = true;
                    }
                }
            }
            else if (header.StartsWith("解锁"))
            {
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
                {
                    foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                    {
                        var group = item as GroupNode;
                        if (group != null)
                        {
                            SetINodesCollectionLock(group, false);
                        }
                        item.LockFlag = false;
                    }
                }
            }
            else if (header.StartsWith("打散"))
            {
                // Ungroup, preview and open act on this node; each first removes any group preview
                // shown for it and clears ViewPrev, then calls the main window.
                var group = Model as GroupNode;
                if (group != null)
                {
                    if(group.Subnet.ViewPrev is not null)
                    {
                        Global.Instance.CurrentNetworkView.GroupPreviewRemove(group.Subnet.ViewPrev.GroupPreview);
                        group.Subnet.ViewPrev = null;
                    }
                    Global.Instance.MainWin.UnGroupFunction();
                }
            }
            else if (header.StartsWith("预览"))
            {
                var group = Model as GroupNode;
                if (group != null)
                {
                    if (group.Subnet.ViewPrev is not null)
                    {
                        Global.Instance.CurrentNetworkView.GroupPreviewRemove(group.Subnet.ViewPrev.GroupPreview);
                        group.Subnet.ViewPrev = null;
                    }
                    Global.Instance.MainWin.PreviewGroupFunction(Model as GroupNode);
                }
            }
            else if(header.StartsWith("打开并编辑"))
            {
                // Open accepts any INodesCollection, not only groups.
                var nodegroup = Model as INodesCollection;
                if (nodegroup != null)
                {
                    if (nodegroup.Subnet.ViewPrev is not null)
                    {
                        Global.Instance.CurrentNetworkView.GroupPreviewRemove(nodegroup.Subnet.ViewPrev.GroupPreview);
                        nodegroup.Subnet.ViewPrev = null;
                    }
                    Global.Instance.MainWin.OpenINodesCollectionFunction();
                }
            }
        }

        public void Dispose()
        {
            // The toggle bindings cleared here are rebuilt by the Loaded handler.
            BindingOperations.ClearAllBindings(ExpertBtn);
            BindingOperations.ClearAllBindings(FreezeBtn);
            BindingOperations.ClearAllBindings(HelperBtn);
            BindingOperations.ClearAllBindings(Collapsed);
            Model.Inputs.CollectionChanged -= Inputs_CollectionChanged;
            Model.Outputs.CollectionChanged -= Outputs_CollectionChanged;

            Model.PositionChanged -= Model_PositionChanged;
            // Both pending-connection handlers are removed whatever the node type; removing a
            // handler that was never added has no effect.
            Global.Instance.CurrentNetworkView.PendingConnectionTrigger -= CurrentNetworkView_PendingConnectionTrigger;
            Global.Instance.CurrentNetworkView.PendingConnectionTrigger -= CurrentNetworkView_PendingConnectionTrigger1;

            // Only the first Dispose since the last Loaded saves the bindings: after
            // ClearAllBindings a second snapshot would record nulls, and Loaded would then restore
            // nothing.
            if (!disposed)
                mainBorderBindings = new[] { Border.BackgroundProperty, Border.BorderBrushProperty, Border.OpacityProperty }
                    .Select(p => (p, BindingOperations.GetBindingBase(mainBorder, p))).ToList();
            disposed = true;
            BindingOperations.ClearAllBindings(mainBorder);
        }

        /// <summary>
        /// Each call adds one subscription and Dispose removes one, so every call must be matched
        /// by a Dispose or the handler runs more than once per event.
        /// </summary>
        public void GroupAndIOInit()
        {
            Global.Instance.CurrentNetworkView.PendingConnectionTrigger += CurrentNetworkView_PendingConnectionTrigger;
        }
        /// <summary>
        /// Hands the pending start endpoint to DragPanel and shows the panel while that endpoint is
        /// non-null, hiding it when the network view reports null.
        /// </summary>
        private void CurrentNetworkView_PendingConnectionTrigger(object sender, PendingConnectionEventArgs e)
        {
            DragPanel.PendingEndpoint = e.StartEndpoint;
            if (e.StartEndpoint != null)
                DragPanel.Visibility = Visibility.Visible;
            else
                DragPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Counterpart of GroupAndIOInit for state IO and state machine nodes; its handler drives
        /// StateDragPanel.
        /// </summary>
        public void StateAndIOInit()
        {
            Global.Instance.CurrentNetworkView.PendingConnectionTrigger += CurrentNetworkView_PendingConnectionTrigger1;
        }

        /// <summary>
        /// Same show and hide rule as the group handler, applied to StateDragPanel.
        /// </summary>
        private void CurrentNetworkView_PendingConnectionTrigger1(object sender, PendingConnectionEventArgs e)
        {
            StateDragPanel.PendingEndpoint = e.StartEndpoint;
            if (e.StartEndpoint != null)
                StateDragPanel.Visibility = Visibility.Visible;
            else
                StateDragPanel.Visibility = Visibility.Collapsed;
        }
    }
}
