/*
 * A WPF control that draws one input endpoint of a low-code node: its marker glyph, name, value
 * preview, helper text and an optional value editor, all bound one-way to the endpoint model and
 * its parent node. Init builds the editor and the bindings and subscribes to the endpoint's
 * connection collection, which shows or hides the editor. GetPosition maps the glyph centre into
 * the network or preview canvas, and the Position setter publishes it through PositionChanged.
 * Mouse handlers start or finish a pending connection on the global current network view.
 * Unloading disposes bindings and subscriptions, and the next Loaded rebuilds them by running Init
 * again.
 */
using BradeZo.Converter;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// 输入端点视图
    /// </summary>
    public partial class InputEndpointView : UserControl, INotifyPropertyChanged, IEndpointView, IDisposable
    {

        #region --属性通知事件--
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so the Position
        /// setter raises a change for "Position" without passing it.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region --关联数据--
        /// <summary>
        /// 端点位置改变事件
        /// </summary>
        public event LowCodeNode.PositionChangedEventHandler? PositionChanged;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// 端点数据
        /// </summary>
        public Endpoint Model { get; set; }
        /// <summary>
        /// 编辑器视图
        /// </summary>
        private UserControl? EditorView { get; set; }

        /// <summary>
        /// Last computed glyph centre in canvas coordinates; it stays (0,0) until GetPosition
        /// succeeds once.
        /// </summary>
        private Point _position = new Point();
        /// <summary>
        /// Set by the Unloaded handler and cleared by Loaded, so only a load that follows an unload
        /// rebuilds the view; the first Loaded after construction does nothing because the
        /// constructor already ran Init.
        /// </summary>
        private bool _unloaded = false;

        /// <summary>
        /// InitializeComponent must run before Init, because Init uses the named XAML elements
        /// (MainGrid, FIcon, mainBorder, TB_Name and others), and Model must be set before Init
        /// reads it.
        /// </summary>
        public InputEndpointView(InputEndpoint input)
        {
            InitializeComponent();
            Model = input;
            Model.View = this;
            Init();
            Loaded += InputEndpointView_Loaded;
        }

        /// <summary>
        /// 端点位置
        /// </summary>
        public Point Position
        {
            get => _position;
            // The setter raises PositionChanged and PropertyChanged on every assignment, even when
            // the point is unchanged.
            set
            {
                _position = value;
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(_position));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 将节点端点在网络中央控件相对位置实时更新到端点位置属性
        /// </summary>
        public void GetPosition()
        {
            // Centre of the glyph in its own coordinates; for example, a glyph 16 wide and 20 high
            // gives (8,10), which the transform below maps into canvas coordinates.
            Point point = new Point(FIcon.ActualWidth / 2, FIcon.ActualHeight / 2);
            // A hidden endpoint keeps its previous Position; the visibility bindings in Init use
            // Hidden, so that is the state tested here.
            if (Visibility == Visibility.Hidden) return;
            if (mainBorder.Visibility == Visibility.Hidden) return;
            // The network that owns the parent node has separate preview and main views, and the
            // position must be measured in whichever contentContainer currently shows this node.
            if (Model.Parent.NodeView.InPreview)
            {
                var viewprev = Model?.Parent?.Parent?.ViewPrev;
                if (viewprev == null) return;
                // TransformToAncestor throws InvalidOperationException when the container is not a
                // visual ancestor of the glyph.
                GeneralTransform generalTransform = FIcon.TransformToAncestor(viewprev.contentContainer);
                // 执行转换
                Position = generalTransform.Transform(point);
            }
            else
            {
                var view = Model?.Parent?.Parent?.View;
                if (view == null) return;
                GeneralTransform generalTransform = FIcon.TransformToAncestor(view.contentContainer);
                // 执行转换
                Position = generalTransform.Transform(point);
            }

        }
        #endregion

        #region --释放管理--
        /// <summary>
        /// Called from the Unloaded handler; it detaches the connection subscription and clears the
        /// bindings on this control and mainBorder, and Init restores both when the control loads
        /// again.
        /// </summary>
        public void Dispose()
        {
            //WPF-UI库的TreeView需要释放垃圾有绑定回调引用使GC无法回收节点视图
            Model.Connections.CollectionChanged -= Connections_CollectionChanged;
            // Clearing bindings on this control removes the Visibility multi-binding that reads
            // the parent node.
            BindingOperations.ClearAllBindings(this);
            BindingOperations.ClearAllBindings(mainBorder);
        }
        #endregion


        #region --事件回调函数--

        /// <summary>
        /// 连接集合更改事件回调
        /// </summary>
        private void Connections_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset are handled, since Replace and Move do not change the
            // connection count that decides editor visibility.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add
                || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove
                || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                //如果无连接或连接时无需隐藏
                if (Model.Connections.Count == 0 || Model.HiddenWhenConnect == false)
                {
                    //显示编辑器
                    ShowEditor();
                }
                else
                {
                    // Endpoints of group nodes and group IO nodes keep their editor visible even
                    // when connected and marked HiddenWhenConnect.
                    if (Model.Parent is not GroupNode && Model.Parent is not GroupIONode) HideEditor();
                }
            }
        }
        #endregion

        #region --初始化--
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            //创建编辑器视图
            if (Model.Editor != null && EditorView == null)
            {
                // The EditorView null check keeps repeated Init calls from adding a second editor;
                // the Loaded handler sets it to null to force a rebuild.
                var type = Model.Editor.ViewType;
                // The editor type needs a public constructor that takes the endpoint model as its
                // only argument, and it must be a UserControl for the following lines to work.
                EditorView = Activator.CreateInstance(type, new object[] { Model }) as UserControl;
                EditorView.HorizontalAlignment = HorizontalAlignment.Left;
                EditorView.Margin = new Thickness(20, 0, 18, 0);
                MainGrid.Children.Add(EditorView);
                // The editor sits in row 1 of MainGrid, column 1, spanning three columns; the
                // margin indents it from the glyph column.
                Grid.SetRow(EditorView, 1);
                Grid.SetColumn(EditorView, 1);
                Grid.SetColumnSpan(EditorView, 3);



            }
            //绑定连接端点可视性
            mainBorder.SetBinding(VisibilityProperty, new Binding($"{nameof(Model.HideConnectionEndpoint)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanToVisibilityInvertConverter,
            });

            //绑定端点名称
            TB_Name.SetBinding(TextBlock.TextProperty, new Binding($"{nameof(Model.Name)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });

            //绑定端点预览数据
            TB_ValuePreview.SetBinding(TextBlock.TextProperty, new Binding($"{nameof(Model.ValuePreview)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });

           

            var node = Model?.Parent;
            //共同属性
            Model?.CommonFIconAndColor();

            // State-machine state inputs get a fixed glyph, a small left offset and a fully
            // rounded border, applied after the shared glyph setup so the FIcon binding below
            // picks up this glyph.
            if (Model is ValueNodeInput<Nodes.Logic.StateMachineNode.StateType> input)
            {
                Model.FIcon = "\uE75C";

                FIcon.Margin = new Thickness(1.5, 0, 0, 0);
                mainBorder.CornerRadius = new CornerRadius(8);
            }
            //绑定端点标记符号
            FIcon.SetBinding(TextBlock.TextProperty, new Binding($"{nameof(Model.FIcon)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });
            // Glyph size follows the model, so a model change to FIconSize resizes the marker
            // without rebuilding the view.
            FIcon.SetBinding(TextBlock.FontSizeProperty, new Binding($"{nameof(Model.FIconSize)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay
            });
            //绑定端点标记符号颜色
            FIcon.SetBinding(TextBlock.ForegroundProperty, new Binding($"{nameof(Model.FIconColor)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay
            });

            //绑定端点挂起失效时，改变图标的透明度
            mainBorder.SetBinding(UserControl.OpacityProperty, new Binding($"{nameof(Model.PendingValid)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanToAlphaConverter2,
                ConverterParameter = 0.1,
            });

            //绑定有无连接决定编辑器可视性
            if (Model.Connections.Count == 0 || Model.HiddenWhenConnect == false)
            {
                //显示编辑器
                ShowEditor();
            }
            else
            {
                // Sets the editor's starting state with the same rule the collection-changed
                // handler applies later.
                if (Model.Parent is not GroupNode && Model.Parent is not GroupIONode) HideEditor();
            }

            //摆放节点端点时将回调监视连接集合是否变化添加到连接集合变化集中
            // 控制编辑框是否显示的回调添加到视图集合变化通知中
            Model.Connections.CollectionChanged += Connections_CollectionChanged;



            //绑定控件可视性
            var mutilCollapseToVisibilityBinding = new MultiBinding
            {
                Converter = XConverter.FuncToObjectActionMultiConverter,
                Mode = BindingMode.OneWay,
            };
            // The lambda given as ConverterParameter does not use its argument; it reads Model and
            // Model.Parent directly, so these three bindings serve to re-evaluate it when Freeze,
            // ShowExpert or Collapsed change.
            mutilCollapseToVisibilityBinding.Bindings.Add(new Binding($"{nameof(Model.Parent.Freeze)}")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay
            });
            mutilCollapseToVisibilityBinding.Bindings.Add(new Binding($"{nameof(Model.Parent.ShowExpert)}")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay
            });
            mutilCollapseToVisibilityBinding.Bindings.Add(new Binding($"{nameof(Model.Parent.Collapsed)}")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
            });
            // Rules are checked in order: a collapsed parent hides unconnected endpoints, a frozen
            // parent hides endpoints marked HiddenWhenFreeze, and expert endpoints follow
            // ShowExpert; everything else is visible. For example, a collapsed parent, two
            // connections, an expert endpoint and ShowExpert false passes the first two checks and
            // is hidden by the last.
            mutilCollapseToVisibilityBinding.ConverterParameter = new Func<object, object>((a) =>
            {
                // Without a parent node no rule applies and the endpoint is visible.
                if (Model.Parent != null)
                {
                    //如果需要隐藏无连接
                    if (Model.Parent.Collapsed)
                    {
                        //如果无连接
                        if (Model.Connections.Count == 0)
                            return Visibility.Hidden;
                    }
                    //如果节点是冻结状态，且端点需要冻结时隐藏
                    if (Model.Parent.Freeze && Model.HiddenWhenFreeze) return Visibility.Hidden;
                    //端点是专家端点，且节点折叠显示专家端点时显示
                    if (Model.Parent.ShowExpert && Model.ExpertEndpoint) return Visibility.Visible;
                    if (Model.Parent.ShowExpert == false && Model.ExpertEndpoint) return Visibility.Hidden;
                }
                return Visibility.Visible;
            });
            // Bound on the control itself, so a hidden endpoint hides its label and editor too,
            // and GetPosition then stops updating.
            this.SetBinding(VisibilityProperty, mutilCollapseToVisibilityBinding);


            // The helper icon shows only when the parent shows helpers and the endpoint has
            // non-empty helper text; with no parent it stays hidden.
            var mutilHelperBinding = new MultiBinding
            {
                Converter = XConverter.FuncToObjectActionMultiConverter,
                Mode = BindingMode.OneWay,
            };
            mutilHelperBinding.Bindings.Add(new Binding($"{nameof(Model.Helper)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay
            });
            mutilHelperBinding.Bindings.Add(new Binding($"{nameof(Model.Parent.ShowHelper)}")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay
            });

            mutilHelperBinding.ConverterParameter = new Func<object, object>((a) =>
            {
                if (Model.Parent != null)
                {

                    //节点显示帮助且帮助文本不为空时显示
                    if (Model.Parent.ShowHelper && string.IsNullOrEmpty(Model.Helper) == false)
                        return Visibility.Visible;
                }
                return Visibility.Hidden;
            });
            Helper.SetBinding(VisibilityProperty, mutilHelperBinding);

            //绑定帮助文本
            HelperText.SetBinding(TextBlock.TextProperty, new Binding($"{nameof(Model.Helper)}")
            {
                Source = Model,
                Mode = BindingMode.OneWay
            });

            // The list marker is set once from IsList and is not bound, so a later change to
            // IsList is not shown until Init runs again.
            if (this.Model.IsList)
                this.IsListFlag.Visibility = Visibility.Visible;
            else
                this.IsListFlag.Visibility = Visibility.Hidden;
        }
        #endregion

        #region --编辑器可视性--
        /// <summary>
        /// 隐藏编辑器
        /// </summary>
        public void HideEditor()
        {
            //如果编辑视图存在
            if (EditorView != null) EditorView.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 显示编辑器
        /// </summary>
        public void ShowEditor()
        {
            //如果编辑视图存在
            if (EditorView != null) EditorView.Visibility = Visibility.Visible;
        }
        #endregion



        /// <summary>
        /// 按住并移动鼠标事件
        /// 鼠标按下连线，快速连线
        /// </summary>
        private void FIcon_MouseMove(object sender, MouseEventArgs e)
        {
            //如果是预览模式
            if (Model?.Parent?.NodeView?.InPreview ?? false) return;
            //如果节点锁定
            if (Model?.Parent?.LockFlag ?? false) return;
            //如果左键按下并移动
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //如果没有起始端点，拖动连接
                if (Global.Instance.CurrentNetworkView?.PendingConnectionStartEndpoint == null)
                {
                    // With no pending start, dragging with the left button pressed starts a Bezier
                    // connection from this endpoint and lets the network view draw it as it
                    // follows the mouse.
                    Global.Instance.CurrentNetworkView.PendingConnectionType = Connection.ConnectionTypeEnum.Bezier;
                    Global.Instance.CurrentNetworkView.PendingConnectionStartEndpoint = Model;
                    Global.Instance.GetConnectionEndpoint(Global.Instance.CurrentNetwork, Model);
                    Global.Instance.CurrentNetworkView?.PendingConnection();
                }
                else
                {
                    //如果PendingConnectionStartEndpoint就是该点直接跳过
                    if (Global.Instance.CurrentNetworkView.PendingConnectionStartEndpoint == Model)
                    {
                        // Moving over the endpoint that started the pending connection must not
                        // finish it onto itself.
                        return;
                    }
                    else
                    {
                        //已经拖动连了，接起来
                        Global.Instance.CurrentNetworkView?.FinishPendingConnection(Model);
                    }
                }
            }
        }

        /// <summary>
        /// 鼠标按下端点
        /// </summary>
        private void FIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //如果是预览模式
            if (Model?.Parent?.NodeView?.InPreview ?? false) return;
            //阻止事件继续冒泡
            e.Handled = true;
        }

        /// <summary>
        /// 鼠标离开端点事件
        /// </summary>
        private void FIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            //如果是预览模式
            if (Model?.Parent?.NodeView?.InPreview ?? false) return;
            //鼠标离开时，如果当前端点为PendingConnectionSecondEndpoint，设置为空
            if (Global.Instance.CurrentNetworkView.PendingConnectionSecondEndpoint == Model)
                Global.Instance.CurrentNetworkView.PendingConnectionSecondEndpoint = null;
        }

        /// <summary>
        /// 卸载释放资源
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before Dispose so the next Loaded knows the bindings and
            // subscription are gone and must be rebuilt.
            _unloaded = true;
            Dispose();
        }

        private void InputEndpointView_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips the first load, when the constructor has already run Init.
            if (!_unloaded) return;
            _unloaded = false;
            // The editor let go of its model when it was unloaded, so a new one takes its place.
            if (EditorView != null) MainGrid.Children.Remove(EditorView);
            EditorView = null;
            // Runs the whole setup again: a new editor, all bindings, the connection subscription
            // and the shared glyph setup.
            Init();
        }

        /// <summary>
        /// 鼠标松开端点
        /// </summary>
        private void FIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //如果是预览模式
            if (Model?.Parent?.NodeView?.InPreview ?? false) return;
            //如果节点锁定
            if (Model?.Parent?.LockFlag ?? false) return;
            //如果没有起始端点，拖动连接
            if (Global.Instance.CurrentNetworkView?.PendingConnectionStartEndpoint == null)
            {
                // A click release with no pending start begins a polyline connection, which the
                // network view builds point by point instead of by dragging.
                Global.Instance.CurrentNetworkView.PendingConnectionType = Connection.ConnectionTypeEnum.Polyline;
                Global.Instance.CurrentNetworkView.PendingConnectionStartEndpoint = Model;
                Global.Instance.GetConnectionEndpoint(Global.Instance.CurrentNetwork, Model);
                Global.Instance.CurrentNetworkView?.PolylinePendingConnectionStart();
            }
            else
            {
                //如果PendingConnectionStartEndpoint就是该点直接跳过
                if (Global.Instance.CurrentNetworkView.PendingConnectionStartEndpoint == Model)
                {
                    // Releasing on the endpoint that started the polyline leaves it pending, so
                    // the user can finish it on another endpoint.
                    return;
                }
                else
                {
                    //已经拖动连了，接起来
                    Global.Instance.CurrentNetworkView?.FinishPendingConnection(Model);
                }
            }
        }
    }
}
