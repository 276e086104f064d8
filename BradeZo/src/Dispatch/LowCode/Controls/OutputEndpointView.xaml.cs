/*
 * Shows one output endpoint of a low-code node. It draws an icon that works as the connection
 * handle, along with the endpoint's name, a value preview, optional helper text and an optional
 * inline editor built from the endpoint's editor type. The constructor links model and view both
 * ways and calls Init. Init binds the visuals to the endpoint and its parent node and subscribes
 * to the connection list, so the editor hides or shows as links change. GetPosition publishes the
 * icon centre through Position. The icon's mouse handlers start or finish a pending connection on
 * the current network view. Unloaded disposes, and the next Loaded rebuilds through Init.
 */
using BradeZo.Converter;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using System;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode.Controls
{
    public partial class OutputEndpointView : UserControl, System.ComponentModel.INotifyPropertyChanged, IEndpointView, IDisposable
    {
        /// <summary>
        /// CallerMemberName fills in the caller's name, so a bare call from the Position setter
        /// raises "Position".
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event LowCodeNode.PositionChangedEventHandler PositionChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Init and most handlers dereference Model without a null check, so it must be set before
        /// Init runs, as the constructor does.
        /// </summary>
        public Endpoint Model { get; set; }
        /// <summary>
        /// Stays null until Init builds an editor, and Init builds one only while this is null, so
        /// calling Init again never adds a second editor.
        /// </summary>
        UserControl EditorView { get; set; } = null;
        public EndpointType Type { get; set; } = EndpointType.Output;
        Point _position = new();
        /// <summary>
        /// Set by the Unloaded handler and cleared by Loaded, so only a Loaded that follows an
        /// unload rebuilds the view; the first Loaded after construction is skipped.
        /// </summary>
        bool _unloaded = false;
        public OutputEndpointView(OutputEndpoint output)
        {
            InitializeComponent();
            Model = output;
            // Back-reference from the endpoint to the view that draws it.
            Model.View = this;
            Init();
            Loaded += OutputEndpointView_Loaded;
        }        
        public Point Position
        {
            get => _position;
            // Every assignment notifies, even when the point is unchanged: PositionChanged fires
            // first with the new point, then PropertyChanged.
            set
            {
                _position = value; 
                if (PositionChanged != null) 
                    PositionChanged(this, new PositionChangedEventArgs(_position));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Takes the icon centre in its own coordinates, so a 16x16 icon gives (8,8), then maps it
        /// into the network's content container. A collapsed view or border returns early and
        /// leaves Position unchanged. Any exception from the transform is swallowed, so Position
        /// keeps its last value.
        /// </summary>
        public void GetPosition()
        {
            var PositionNew = new Point(FIcon.ActualWidth / 2, FIcon.ActualHeight / 2);
            if (Visibility == Visibility.Collapsed)
                return;
            if(mainBorder.Visibility == Visibility.Collapsed)
                return;
            try
            {
                // A node in preview is measured against the preview container (ViewPrev), and any
                // other node against the normal network view.
                if (Model.Parent.NodeView.InPreview)
                {
                    var contentBox = Model?.Parent?.Parent?.ViewPrev;
                    if (contentBox == null) return;
                    var transform = FIcon.TransformToAncestor(contentBox.contentContainer);
                    Position = transform.Transform(PositionNew);
                }
                else
                {
                    var contentBox = Model?.Parent?.Parent?.View;
                    if (contentBox == null) return;
                    var transform = FIcon.TransformToAncestor(contentBox.contentContainer);
                    Position = transform.Transform(PositionNew);
                }
            }
            catch { }

        }
        /// <summary>
        /// Unloaded calls this. The Loaded path then calls Init, which restores the subscription
        /// and bindings, so Dispose and Init must stay in step.
        /// </summary>
        public void Dispose()
        {
            Model.Connections.CollectionChanged -= Connections_CollectionChanged;
            BindingOperations.ClearAllBindings(this);
            BindingOperations.ClearAllBindings(mainBorder);
        }
        private void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset are handled, so Replace and Move leave the editor as it
            // is. For example, with HiddenWhenConnect true, adding a first connection makes Count
            // 1 and hides the editor. Removing it makes Count 0 and shows the editor again. Under
            // a GroupNode or GroupIONode parent the editor is never hidden here.
            if (e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Remove or NotifyCollectionChangedAction.Reset)
            {
                if (Model.Connections.Count == 0 || !Model.HiddenWhenConnect)
                {
                    ShowEditor();
                }
                else
                {
                    if (Model.Parent is not GroupNode && Model.Parent is not GroupIONode) HideEditor();
                }
            }
        }
        /// <summary>
        /// Builds the editor before applying the show/hide rule below, because ShowEditor and
        /// HideEditor do nothing while EditorView is null.
        /// </summary>
        public void Init()
        {
            if (Model.Editor != null && EditorView == null)
            {
                var type = Model.Editor.ViewType;

                // The editor type needs a public constructor that takes the endpoint as its only
                // argument, and it must derive from UserControl.
                EditorView = Activator.CreateInstance(type, Model) as UserControl;
                EditorView.HorizontalAlignment = HorizontalAlignment.Right;
                EditorView.Margin = new Thickness(18, 0, 20, 0);
                MainGrid.Children.Add(EditorView);

                // Placed in grid row 1, spanning columns 0 to 2.
                Grid.SetRow(EditorView, 1);
                Grid.SetColumn(EditorView, 0);
                Grid.SetColumnSpan(EditorView, 3);

            }
            // The inverting converter collapses the border while HideConnectionEndpoint is true.
            mainBorder.SetBinding(Border.VisibilityProperty, new Binding("HideConnectionEndpoint")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanToVisibilityInvertConverter
            });
            TB_Name.SetBinding(TextBlock.TextProperty, new Binding("Name")
            {
                Source = Model,
                Mode = BindingMode.OneWay
            });
            TB_ValuePreview.SetBinding(TextBlock.TextProperty, new Binding("ValuePreview")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });
            //FIconAndColor
            var tp = Model?.Parent;
            // Called before the state-type check, so the icon assigned there is written last.
            Model?.CommonFIconAndColor();
            // Outputs that carry a state value get their own glyph, an icon margin and a rounder
            // border.
            if (Model is ValueNodeOutput<StateMachineNode.StateType>)
            {
                Model.FIcon = "\uE75C";
                FIcon.Margin = new Thickness(0, 0, 1.5, 0);
                mainBorder.CornerRadius = new CornerRadius(8);
            }
            //Endpoint        
            FIcon.SetBinding(TextBlock.TextProperty, new Binding("FIcon")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });
            FIcon.SetBinding(TextBlock.FontSizeProperty, new Binding("FIconSize")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });
            FIcon.SetBinding(TextBlock.ForegroundProperty, new Binding("FIconColor")
            {
                Source = Model,
                Mode = BindingMode.OneWay
            });
            mainBorder.SetBinding(Border.OpacityProperty, new Binding("PendingValid")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanToAlphaConverter2,
                ConverterParameter = 0.1
            });
            // Applies the same rule as Connections_CollectionChanged once, for the initial state,
            // before the subscription below takes over.
            if (Model.Connections.Count == 0 || !Model.HiddenWhenConnect)
            {
                ShowEditor();
            }
            else
            {
                if (Model.Parent is not GroupNode && Model.Parent is not GroupIONode) HideEditor();
            }
            // Added on every Init. On the unload/load path Dispose removes it before Init runs
            // again, so one subscription remains.
            Model.Connections.CollectionChanged += Connections_CollectionChanged;

            // The function passed as ConverterParameter ignores its argument and reads the parent
            // and endpoint directly. The three bindings supply the parent properties whose changes
            // refresh the result.
            var x = new MultiBinding
            {
                Converter = XConverter.FuncToObjectActionMultiConverter,
                Mode = BindingMode.OneWay
            };
            x.Bindings.Add(new Binding("Freeze")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay
            });

            x.Bindings.Add(new Binding("ShowExpert")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay
            });

            x.Bindings.Add(new Binding("Collapsed")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay
            });
            // The checks run in order. A collapsed parent hides unconnected endpoints, a frozen
            // parent hides endpoints marked HiddenWhenFreeze, and expert endpoints follow
            // ShowExpert. For example, a parent that is collapsed but not frozen, with one
            // connection and a non-expert endpoint, gives Visible. Non-expert endpoints ignore
            // ShowExpert.
            x.ConverterParameter = new Func<object, object>(a => {
                if (Model.Parent != null)
                {
                    if (Model.Parent.Collapsed)
                    {
                        if (Model.Connections.Count == 0)
                            return Visibility.Collapsed;
                    }
                    if (Model.Parent.Freeze && Model.HiddenWhenFreeze)
                        return Visibility.Collapsed;
                    if (Model.Parent.ShowExpert && Model.ExpertEndpoint)
                        return Visibility.Visible;
                    if (!Model.Parent.ShowExpert && Model.ExpertEndpoint)
                        return Visibility.Collapsed;
                }
                return Visibility.Visible;
            });
            SetBinding(VisibilityProperty, x);

            var y = new MultiBinding
            {
                Converter = XConverter.FuncToObjectActionMultiConverter,
                Mode = BindingMode.OneWay
            };
            y.Bindings.Add(new Binding("Helper")
            {
                Source = Model,
                Mode = BindingMode.OneWay
            });

            y.Bindings.Add(new Binding("ShowHelper")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay
            });
            // The helper is shown only when the parent's ShowHelper is on and the Helper text is
            // not empty; a missing parent also hides it.
            y.ConverterParameter = new Func<object, object>(a => {
                if (Model.Parent != null)
                {
                    if (Model.Parent.ShowHelper &&
                        !string.IsNullOrEmpty(Model.Helper))
                        return Visibility.Visible;
                }
                return Visibility.Collapsed;
            });
            Helper.SetBinding(VisibilityProperty, y);
            HelperText.SetBinding(TextBlock.TextProperty, new Binding("Helper")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });
            // Set once, not bound, so a later change to IsList shows only after Init runs again.
            if (Model.IsList)
                IsListFlag.Visibility = Visibility.Visible;
            else
                IsListFlag.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Null-guarded because an endpoint without an Editor never gets an EditorView.
        /// </summary>
        public void HideEditor()
        {
            if (EditorView != null) EditorView.Visibility = Visibility.Collapsed;
        }
        public void ShowEditor()
        {
            if (EditorView != null) EditorView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Dragging with the left button starts a Bezier pending connection from this endpoint when
        /// none is pending. When one is pending from another endpoint, the drag finishes it here.
        /// Preview nodes and locked parents ignore the mouse.
        /// </summary>
        private void FIcon_MouseMove(object sender, MouseEventArgs e)
        {
            if (Model?.Parent?.NodeView?.InPreview == true) return;
            if (Model?.Parent?.LockFlag == true) return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Global.Instance.CurrentNetworkView?.PendingConnectionStartEndpoint ==
                     null)
                {
                    Global.Instance.CurrentNetworkView.
                        PendingConnectionType = Connection.ConnectionTypeEnum.Bezier;
                    Global.Instance.CurrentNetworkView.
                        PendingConnectionStartEndpoint = Model;
                    Global.Instance.GetConnectionEndpoint(Global.Instance.CurrentNetwork, Model);
                    Global.Instance.CurrentNetworkView?.PendingConnection();
                }
                else
                {
                    // Moving over the endpoint that started the pending connection does nothing,
                    // so an endpoint is never joined to itself.
                    if (!(Global.Instance.CurrentNetworkView.
                        PendingConnectionStartEndpoint == Model))
                    {
                        Global.Instance.CurrentNetworkView?.
                            FinishPendingConnection(Model);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the press as handled so it stops bubbling past the icon, except in preview where
        /// it passes on.
        /// </summary>
        private void FIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Model?.Parent?.NodeView?.InPreview == true) return;
            e.Handled = true;
        }

        private void FIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Model?.Parent?.NodeView?.InPreview == true) return;
            // Clears the hovered second endpoint only if it is this one, so leaving does not undo
            // another endpoint's hover.
            if (Global.Instance.CurrentNetworkView.PendingConnectionSecondEndpoint == Model)
                Global.Instance.CurrentNetworkView.PendingConnectionSecondEndpoint = null;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _unloaded = true;
            Dispose();
        }

        private void OutputEndpointView_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips the Loaded that follows construction, since the constructor already ran Init.
            if (!_unloaded) return;
            _unloaded = false;
            // The editor let go of its model when it was unloaded, so a new one takes its place.
            if (EditorView != null) MainGrid.Children.Remove(EditorView);
            EditorView = null;
            Init();
        }

        /// <summary>
        /// A release without a drag starts a Polyline pending connection through
        /// PolylinePendingConnectionStart. When a connection from another endpoint is pending, the
        /// release finishes it here instead.
        /// </summary>
        private void FIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Model?.Parent?.NodeView?.InPreview == true) return;
            if (Model?.Parent?.LockFlag == true) return;
            if (Global.Instance.CurrentNetworkView?.PendingConnectionStartEndpoint ==
                     null)
            {
                Global.Instance.CurrentNetworkView.
                    PendingConnectionType = Connection.ConnectionTypeEnum.Polyline;
                Global.Instance.CurrentNetworkView.
                    PendingConnectionStartEndpoint = Model;
                Global.Instance.GetConnectionEndpoint(Global.Instance.CurrentNetwork, Model);
                Global.Instance.CurrentNetworkView?.PolylinePendingConnectionStart();
            }
            else
            {
                if (!(Global.Instance.CurrentNetworkView.
                    PendingConnectionStartEndpoint == Model))
                {
                    Global.Instance.CurrentNetworkView?.
                        FinishPendingConnection(Model);
                }
            }
        }
    }
}
