
/*
 * Shows one network of nodes and connections on a canvas and turns mouse and keyboard input into
 * edits of it. LoadModel rebuilds the node and connection views whenever the global CurrentNetwork
 * changes, and the CollectionChanged handlers keep those views in step with later additions,
 * removals and resets. Mouse handlers run several modes: Alt-drag rectangle selection, Shift-drag
 * cut line, a right-press popup menu, and drawing a pending Bezier or polyline connection that is
 * committed on release if ConnectionValidCheck accepted it. Hover detection and cut-line scans run
 * on thread-pool tasks, each guarded by a bool flag. PreviewKeyDown maps shortcuts to operations
 * on Global.Instance, and ShowMessage fades a title message in and out.
 */
using BradeZo.Viewer.View;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.Tracing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.X86;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// NetworkView.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkView : UserControl, INotifyPropertyChanged
    {
        #region 自定义属性

        /// <summary>
        /// Holds the expression returned when NetworkViewportRegion is bound to
        /// clippingGeometry.Rect. NetworkViewportRegion is computed and never raises
        /// PropertyChanged, so the zoom and layout handlers call UpdateTarget on this to refresh
        /// the clip.
        /// </summary>
        private BindingExpressionBase _viewportBinding;
        /// <summary>
        /// A zero-sized rect is the idle state. Mouse up resets it to this value once a rectangle
        /// selection finishes.
        /// </summary>
        private Rect _selectionRectangleInfo = new(0, 0, 0, 0);
        /// <summary>
        /// A start point at double.MinValue marks that no cut line is drawn. Mouse up restores this
        /// value after a cut. The field initializer bypasses the CutLineInfo setter, so
        /// _curlineCenter is not derived from it.
        /// </summary>
        private PointPair _cutLineInfo = new PointPair(double.MinValue, double.MinValue, 0, 0);
        /// <summary>
        /// Both coordinates at double.MinValue place the centre marker out of any visible area. It
        /// is reset to this value when the popup menu opens and after a cut line finishes.
        /// </summary>
        private Point _curlineCenter = new Point(double.MinValue, double.MinValue);
        #endregion

        #region 自定义事件
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters in this class pass the property name explicitly. When the name is omitted,
        /// CallerMemberName supplies the name of the calling member.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region 属性

        /// <summary>
        /// Dependency property with a null default brush. It is settable from XAML or bindings like
        /// any WPF dependency property.
        /// </summary>
        public static readonly DependencyProperty NetworkBackgroundProperty = DependencyProperty.Register("NetworkBackground", typeof(Brush), typeof(NetworkView), new PropertyMetadata(default(Brush)));
        public Brush NetworkBackground { get { return (Brush)GetValue(NetworkBackgroundProperty); } set { SetValue(NetworkBackgroundProperty, value); } }
        /// <summary>
        /// Holds the preview curve of a Bezier connection being drawn. PendingConnection and
        /// FinishPendingConnection set it, and mouse up sets it back to null when Bezier drawing
        /// ends.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(NetworkView));
        public Geometry Geometry { get { return (Geometry)GetValue(GeometryProperty); } set { SetValue(GeometryProperty, value); } }
        /// <summary>
        /// Value type pairing two points, so assigning CutLineInfo stores a copy and changes to a
        /// local PointPair do not reach the field.
        /// </summary>
        public struct PointPair
        {
            public Point StartPoint { get; set; }
            public Point EndPoint { get; set; }
            /// <summary>
            /// Midpoint of the two points. For example, (0,0) and (10,4) give (5,2).
            /// </summary>
            public Point Center()
            {
                return new Point((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
            }
            public PointPair(Point startPoint, Point endPoint)
            {
                StartPoint = startPoint;
                EndPoint = endPoint;
            }
            /// <summary>
            /// Builds both points from raw coordinates. The cut-line sentinel (double.MinValue,
            /// double.MinValue, 0, 0) is built through this constructor.
            /// </summary>
            public PointPair(double spx, double spy, double epx, double epy)
            {
                StartPoint = new Point(spx, spy);
                EndPoint = new Point(epx, epy);
            }
        }
        /// <summary>
        /// 绘制矩形区域坐标信息
        /// </summary>
        public Rect SelectionRectangleInfo
        {
            get { return _selectionRectangleInfo; }
            set
            {
                _selectionRectangleInfo = value;
                // Notifies the bound selection rectangle so it redraws on each mouse move while
                // dragging.
                OnPropertyChanged("SelectionRectangleInfo");
            }
        }
        /// <summary>
        /// 绘制割线区域坐标信息
        /// </summary>
        public PointPair CutLineInfo
        {
            get { return _cutLineInfo; }
            set
            {
                _cutLineInfo = value;
                // The centre is updated before CutLineInfo is announced. Because CutLineCenter
                // raises its own notification, listeners see the centre change first.
                CutLineCenter = _cutLineInfo.Center();
                OnPropertyChanged("CutLineInfo");
            }
        }
        /// <summary>
        /// 绘制割线中心坐标
        /// </summary>
        public Point CutLineCenter
        {
            get { return _curlineCenter; }
            set
            {
                _curlineCenter = value;
                OnPropertyChanged("CutLineCenter");
            }
        }
        //当前画布视口区域信息
        public Rect NetworkViewportRegion
        {
            get
            {
                // Canvas.GetLeft and GetTop return NaN when no position has been set, so NaN is
                // treated as 0.
                double posX = Canvas.GetLeft(this.contentContainer);
                if (double.IsNaN(posX)) { posX = 0.0; }
                double posY = Canvas.GetTop(this.contentContainer);
                if (double.IsNaN(posY)) { posY = 0.0; }
                // With a ScaleTransform, the visible area is mainGrid's bounds mapped into
                // contentContainer coordinates, which accounts for zoom. Otherwise the area is
                // mainGrid's size shifted by the negated container offset. For example, left 50,
                // top -20 and a grid of 800x600 give Rect(-50, 20, 800, 600).
                if (this.contentContainer.RenderTransform is ScaleTransform)
                {
                    GeneralTransform generalTransform = this.mainGrid.TransformToDescendant(this.contentContainer);
                    return generalTransform.TransformBounds(new Rect(0.0, 0.0, this.mainGrid.ActualWidth, this.mainGrid.ActualHeight));
                }
                return new Rect(-posX, -posY, this.mainGrid.ActualWidth, this.mainGrid.ActualHeight);
            }
        }
        /// <summary>
        /// Non-null while a connection is being drawn from this endpoint. Mouse down, move and up
        /// all branch on it, and this class sets it back to null when drawing ends or is cancelled.
        /// </summary>
        public Endpoint PendingConnectionStartEndpoint { get; set; }
        /// <summary>
        /// 连接类型
        /// </summary>
        public Connection.ConnectionTypeEnum PendingConnectionType { get; set; } = Connection.ConnectionTypeEnum.Bezier;
        //连接颜色
        private Brush pendingConnectionColor = normalConnectionColor;
        /// <summary>
        /// The three static brushes are the states of the pending connection: normal while it
        /// follows the mouse, and valid or invalid once a second endpoint has been checked by
        /// ConnectionValidCheck.
        /// </summary>
        public static Brush normalConnectionColor = "#f0f0f0".ToBrush();
        private static Brush validConnectionColor = "#50ff00".ToBrush();
        private static Brush invalidConnectionColor = "#ff0000".ToBrush();
        /// <summary>
        /// Notifies bindings so the preview line recolours as soon as validity changes.
        /// </summary>
        public Brush PendingConnectionColor
        {
            get { return pendingConnectionColor; }
            set
            {
                pendingConnectionColor = value;
                OnPropertyChanged("PendingConnectionColor");
            }
        }
        /// <summary>
        /// Set by FinishPendingConnection when the drag reaches a second endpoint. While it is
        /// null, mouse moves keep redrawing the preview toward the cursor.
        /// </summary>
        public Endpoint PendingConnectionSecondEndpoint { get; set; }
        #endregion

        #region 委托
        /// <summary>
        /// Routing all connecting mouse position events
        /// </summary>
        public event Network.PendingConnectionEventHandler PendingConnectionTrigger;
        #endregion

        #region views builder

        public NetworkView()
        {
            // Must run before anything else here, because the constructor uses named XAML elements
            // such as clippingGeometry, dragCanvas and HandlersCollection.
            InitializeComponent();

            // Registers this instance globally. Later code, such as the group-preview shortcuts,
            // reaches the view through Global.Instance.CurrentNetworkView.
            Global.Instance.CurrentNetworkView = this;

            //绑定画布坐标数据
            Binding viewportBinding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("NetworkViewportRegion"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // SetBinding returns the binding expression, which is kept so the visible region can
            // be pushed to the clip geometry on demand.
            this._viewportBinding = BindingOperations.SetBinding(this.clippingGeometry, RectangleGeometry.RectProperty, viewportBinding);

            // Removed again in self_Unloaded, and added back in self_Loaded.
            Global.Instance.PropertyChanged += Instance_PropertyChanged;
            // self_Loaded returns at once on the first Loaded, because unloaded starts false and
            // the subscription above already exists. It only reconnects after an unload.
            Loaded += self_Loaded;

            // Gives the canvas keyboard focus at construction time.
            this.dragCanvas.Focus();

            // Raises a change notification so the bound selection rectangle starts with the
            // zero-sized idle value.
            SelectionRectangleInfo = new Rect(0, 0, 0, 0);

            PendingPolyline = new ConnectionPolyline(null, null, false);//因为笔没有Handlers所以(IEnumerable<LowCodeControls>)HandlersCollection.DataContext会为空所以把笔初始化一次

            // The binding Source is the object in PendingPolyline at this moment, not a path
            // through it. If PendingPolyline were replaced later, these controls would keep
            // showing the old instance's Handlers and Lines.
            HandlersCollection.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Handlers")
            {
                Source = PendingPolyline,
                Mode = BindingMode.OneWay,
            });

            // Shows the preview segments of a polyline being drawn, alongside the handler points
            // bound above.
            LinesCollection.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Lines")
            {
                Source = PendingPolyline,
                Mode = BindingMode.OneWay,
            });
        }
        #endregion

        #region 公共类

        /// <summary>
        /// Created on the first right press and reused afterwards. Its Tick disables it, so each
        /// Start produces a single 50 ms delayed tick.
        /// </summary>
        private DispatcherTimer timer = null;//鼠标延时，实现鼠标右键长按，实现menu菜单
        private ControlsMenu menu = null;//连接辅助对象
        /// <summary>
        /// Captured at right press in connectionsControl coordinates. The timer's Tick reads it
        /// later, so the most recent press wins.
        /// </summary>
        private Point menuPosition;//记录菜单位置
        /// <summary>
        /// Captured at the same press in mainGrid coordinates and used as the popup's offset.
        /// </summary>
        private Point popupPosition;//记录菜单位置
        #endregion

        #region Functions
        /// <summary>
        /// FunctinoBlock被选中
        /// </summary>
        /// <param name="nodeView"></param>
        public void NodeSelectted(LowCodeControl nodeView)
        {
            // Does nothing when no network is current.
            if (Global.Instance.CurrentNetwork != null)
            {
                // With Ctrl held, the node is added to the existing selection. Otherwise the
                // selection is replaced by this node alone.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)//按住ctrl添加
                {
                    Global.Instance.CurrentNetwork.AddSelecttedNode(nodeView.Model);
                }
                else//没按 清空后添加
                {
                    Global.Instance.CurrentNetwork.ClearSelecttedNodes();
                    Global.Instance.CurrentNetwork.AddSelecttedNode(nodeView.Model);
                }
            }
        }
        /// <summary>
        /// 所有FunctinoBlock被取消选中
        /// </summary>
        public void NodeSelecttedClear()
        {
            // Clears the selection of the current network, and does nothing when there is none.
            if (Global.Instance.CurrentNetwork != null)
            {
                Global.Instance.CurrentNetwork.ClearSelecttedNodes();
            }
        }

        #endregion

        #region Events



        /// <summary>
        /// DragCanvas区域放大事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragCanvas_OnZoom(object sender, ZoomEventArgs e)
        {
            // Zooming changes the transform without any property notification, so the clip
            // rectangle is refreshed by hand.
            this._viewportBinding?.UpdateTarget();
        }

        /// <summary>
        /// contentContainer改变区域大小事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContentContainer_OnLayoutUpdated(object sender, EventArgs e)
        {
            // Runs after every layout pass of the content container, keeping the clip in step with
            // panning and resizing.
            this._viewportBinding?.UpdateTarget();
        }
        /// <summary>
        /// 点击画布取消选中并关闭菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickCanvas(object sender, MouseButtonEventArgs e)
        {
            // A click on empty canvas drops the selection and closes any open popup menu.
            NodeSelecttedClear();
            Popup.IsOpen = false;
        }
        /// <summary>
        /// 当前网络属性发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of CurrentNetwork matters. Other property names from Global.Instance
            // are ignored.
            if (e.PropertyName == "CurrentNetwork")
            {
                LoadModel(Global.Instance.CurrentNetwork);

                // The flag is reset after LoadModel has finished, so it is still set while the
                // reload runs.
                Global.Instance.ChangeNetworkFromBread = false;
            }
        }
        /// <summary>
        /// 添加预览方块
        /// </summary>
        /// <param name="group"></param>
        public void GroupPreviewAdd(GroupNode group)
        {
            //如果不存在该预览
            if (group.Subnet.ViewPrev == null)
            {
                // Created only when the subnet has no preview yet, and added to previewsControl at
                // once.
                GroupPreview groupPreview = new GroupPreview(group);
                previewsControl.Items.Add(groupPreview);
                //设置坐标值
                //如果分组已经显示在界面上（NodeView不为null）
                if (group.NodeView != null)
                {
                    // A group at the top level places its preview 4 units below its own node view.
                    // For example, a node at (100,200) that is 60 high puts the preview at
                    // (100,264).
                    if (group.Parent.ViewPrev == null)
                    {
                        Canvas.SetLeft(groupPreview, group.Position.X);
                        Canvas.SetTop(groupPreview, group.Position.Y + group.NodeView.ActualHeight + 4);
                    }
                    else if (group.Parent.ViewPrev != null)
                    {
                        // When the parent network already has a preview, the new preview is
                        // stacked 4 units under that one. If reading the parent preview throws,
                        // placement falls back to the position under the group's own node.
                        try
                        {
                            double parX = Canvas.GetLeft(group.Parent.ViewPrev.GroupPreview);
                            double parY = Canvas.GetTop(group.Parent.ViewPrev.GroupPreview);
                            Canvas.SetLeft(groupPreview, parX);
                            Canvas.SetTop(groupPreview, parY + group.Parent.ViewPrev.GroupPreview.ActualHeight + 4);
                        }
                        catch
                        {
                            Canvas.SetLeft(groupPreview, group.Position.X);
                            Canvas.SetTop(groupPreview, group.Position.Y + group.NodeView.ActualHeight + 4);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 清空预览方块
        /// </summary>
        public void GroupPreviewClear()
        {
            // Items are copied first because GroupPreviewRemove removes from
            // previewsControl.Items, and the collection cannot change while it is being
            // enumerated.
            List<GroupPreview> list = new List<GroupPreview>();
            foreach (var item in previewsControl.Items)
            {
                list.Add(item as GroupPreview);
            }
            foreach (var item in list)
            {
                // Items that are not GroupPreview become null in the copy and are skipped.
                if (item != null)
                {
                    GroupPreview gp = item as GroupPreview;
                    GroupPreviewRemove(gp);
                }
            }
            list.Clear();
        }
        /// <summary>
        /// 删除预览方块
        /// </summary>
        /// <param name="preview"></param>
        public void GroupPreviewRemove(GroupPreview preview)
        {
            // Clearing ViewPrev lets GroupPreviewAdd create a new preview for this subnet later.
            preview.GroupNode.Subnet.ViewPrev = null;
            previewsControl.Items.Remove(preview);
        }
        /// <summary>
        /// 加载Network
        /// </summary>
        /// <param name="network"></param>
        public void LoadModel(Network network)
        {
            // Detaches the previously shown network. Only a root network saves its drag offset, so
            // returning to it restores the same scroll position. Its View is cleared and the
            // collection handlers are removed.
            if (prevNet != null)
            {
                if (prevNet.IsRoot)
                {
                    prevNet.OffsetPrev = dragCanvas.DragOffset;
                }
                prevNet.View = null;
                prevNet.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                prevNet.Connections.CollectionChanged -= Connections_CollectionChanged;

            }

            curNet = network;
            // Each existing view is disposed and its model's back-reference cleared before the
            // items are emptied, so no model keeps a link to a view that is gone.
            foreach (LowCodeControl node in nodesControl.Items)
            {
                node.Model.NodeView.Dispose();
                node.Model.NodeView = null;
            }
            foreach (IConnectionView connection in connectionsControl.Items)
            {
                connection.Model.ConnectionView.Dispose();
                connection.Model.ConnectionView = null;
            }
            nodesControl.Items.Clear();
            connectionsControl.Items.Clear();
            // A null network leaves an empty canvas, and prevNet then becomes null.
            if (network != null)
            {
                network.View = this;
                foreach (LowCodeNode lowCodeNode in network.Nodes)
                {
                    LowCodeControl nodeView = new LowCodeControl(lowCodeNode);
                    nodesControl.Items.Add(nodeView);
                }
                // Only Bezier and Polyline connections get a view. A connection of any other type
                // is skipped.
                foreach (Connection connection in network.Connections)
                {
                    if (connection.Type == Connection.ConnectionTypeEnum.Bezier)
                    {
                        ConnectionView connectionView = new ConnectionView(connection);
                        connectionsControl.Items.Add(connectionView);
                    }
                    else if (connection.Type == Connection.ConnectionTypeEnum.Polyline)
                    {
                        ConnectionViewPolyline connectionView = new ConnectionViewPolyline(connection as ConnectionPolyline);
                        connectionsControl.Items.Add(connectionView);
                    }
                }
                // Subscribes only after the initial views exist, so the current items are not
                // added a second time by the Add handler.
                network.Nodes.CollectionChanged += Nodes_CollectionChanged;
                network.Connections.CollectionChanged += Connections_CollectionChanged;

                // A non-root network with nodes is scrolled so its top-left-most node sits 100
                // units in from the corner, scaled by zoom. For example, minX 300, minY 50 and
                // zoom 2 give DragOffset (-400, 100).
                if (!network.IsRoot && network.Nodes.Count > 0)
                {
                    #region  计算左上角节点位置
                    double minX = network.Nodes.Min(n => n.Position.X);
                    double minY = network.Nodes.Min(n => n.Position.Y);
                    double maxX = network.Nodes.Max(n => n.Position.X);
                    double maxY = network.Nodes.Max(n => n.Position.Y);
                    dragCanvas.DragOffset = new Point((-minX + 100) * dragCanvas.ZoomFactor, (-minY + 100) * dragCanvas.ZoomFactor);
                    #endregion
                }
                else
                {
                    // Root or empty networks get back the offset stored when they were last left.
                    dragCanvas.DragOffset = network.OffsetPrev;
                }

            }
            // Remembers this network, so the next LoadModel or an unload can detach its handlers.
            prevNet = curNet;
        }
        private void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add builds a view per new connection according to its type, as LoadModel does. Move
            // and Replace actions change no views.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if ((item as Connection).Type == Connection.ConnectionTypeEnum.Bezier)
                    {
                        ConnectionView connectionView = new ConnectionView(item as Connection);
                        connectionsControl.Items.Add(connectionView);
                    }
                    else if ((item as Connection).Type == Connection.ConnectionTypeEnum.Polyline)
                    {
                        ConnectionViewPolyline connectionView = new ConnectionViewPolyline(item as ConnectionPolyline);
                        connectionsControl.Items.Add(connectionView);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Remove takes the view through the model's ConnectionView, removes it from the
                // canvas, disposes it and clears the back-reference.
                foreach (var item in e.OldItems)
                {
                    if ((item as Connection).Type == Connection.ConnectionTypeEnum.Bezier)
                    {
                        Connection con = item as Connection;
                        IConnectionView connectionView = con.ConnectionView;
                        connectionsControl.Items.Remove(connectionView);
                        con?.ConnectionView?.Dispose();
                        con.ConnectionView = null;
                    }
                    else if ((item as Connection).Type == Connection.ConnectionTypeEnum.Polyline)
                    {
                        ConnectionPolyline con = item as ConnectionPolyline;
                        IConnectionView connectionView = con.ConnectionView;
                        connectionsControl.Items.Remove(connectionView);
                        con?.ConnectionView?.Dispose();
                        con.ConnectionView = null;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset carries no OldItems, so the views currently on the canvas are walked
                // instead.
                foreach (var item in connectionsControl.Items)
                {
                    IConnectionView connection = item as IConnectionView;
                    connection.Model?.ConnectionView?.Dispose();
                    connection.Model.ConnectionView = null;
                }
                connectionsControl.Items.Clear();
            }
            // Totals are recomputed over every network in Global.Networks after each change, not
            // just the one shown.
            Global.Instance.NodesSum = Global.Networks.Sum(x => x.Nodes.Count);
            Global.Instance.ConnectionsSum = Global.Networks.Sum(x => x.Connections.Count);
        }

        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each added node gets a new LowCodeControl in nodesControl. Move and Replace actions
            // are not handled here either.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    LowCodeControl nodeView = new LowCodeControl(item as LowCodeNode);
                    nodesControl.Items.Add(nodeView);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    // The view is found through the node's NodeView, then removed, disposed and
                    // unlinked.
                    LowCodeNode lowCodeNode = item as LowCodeNode;
                    LowCodeControl nodeView = lowCodeNode.NodeView;
                    nodesControl.Items.Remove(nodeView);
                    lowCodeNode?.NodeView?.Dispose();
                    lowCodeNode.NodeView = null;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // On Reset, every node view on the canvas is disposed and unlinked before the list
                // is cleared.
                foreach (var item in nodesControl.Items)
                {
                    LowCodeControl node = item as LowCodeControl;
                    node.Model?.NodeView?.Dispose();
                    node.Model.NodeView = null;
                }
                nodesControl.Items.Clear();
            }
            // Same global totals refresh as in Connections_CollectionChanged.
            Global.Instance.NodesSum = Global.Networks.Sum(x => x.Nodes.Count);
            Global.Instance.ConnectionsSum = Global.Networks.Sum(x => x.Connections.Count);
        }

        /// <summary>
        /// Set by self_Unloaded. It lets self_Loaded tell a re-load apart from the first load.
        /// </summary>
        private bool unloaded = false;
        /// <summary>
        /// After an unload, the handlers come back and the canvas is rebuilt for the current
        /// network, which may have changed or gained items while this view was away.
        /// </summary>
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // The first Loaded event returns here, because the constructor has already subscribed.
            if (!unloaded) return;
            unloaded = false;
            // Restores the subscription that self_Unloaded removed, then rebuilds the canvas for
            // whatever network is current now.
            Global.Instance.PropertyChanged += Instance_PropertyChanged;
            LoadModel(Global.Instance.CurrentNetwork);
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops listening to Global and to both networks. After a LoadModel, prevNet and
            // curNet are the same object, and removing a handler that is not attached has no
            // effect.
            unloaded = true;
            Global.Instance.PropertyChanged -= Instance_PropertyChanged;
            if (prevNet != null)
            {
                prevNet.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                prevNet.Connections.CollectionChanged -= Connections_CollectionChanged;
            }

            if (curNet != null)
            {
                curNet.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                curNet.Connections.CollectionChanged -= Connections_CollectionChanged;
            }
        }

        private bool dragSelectionRectangle = false;
        /// <summary>
        /// Branches are tried in order: Alt-left starts rectangle selection, Shift-left starts a
        /// cut line, right press arms the menu timer, a press while drawing a polyline adds a bend
        /// point, and otherwise Ctrl-click adds a point to a hovered polyline.
        /// </summary>
        private void self_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken here so the shortcut branches in PreviewKeyDown that check IsFocused
            // can fire.
            this.Focus();
            //按住Alt键按压鼠标左键拉取虚线矩形区域
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1 && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                Global.ShowMessage("区域选择".Map(), "#f0f0f0");
                dragSelectionRectangle = true;
                // Capturing keeps mouse move and up events coming while the drag leaves the
                // control. They are released on mouse up.
                CaptureMouse();
                // Recorded in contentContainer coordinates, the same space as node positions, so
                // FinishSelectionRectangle can compare them directly.
                rectStartPoint = e.GetPosition(this.contentContainer);
                SelectionRectangleInfo = new Rect(rectStartPoint, rectStartPoint);
            }
            //按住Shift键按压鼠标左键画割线
            else if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1 && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                // From here on, mouse moves stretch the cut line and mouse up deletes the
                // connections it crosses.
                startDrawCutLine = true;
                cutLineStartPoint = e.GetPosition(this.contentContainer);
                CutLineInfo = new PointPair(cutLineStartPoint, cutLineStartPoint);
            }
            //鼠标右键按压连接线菜单
            else if (e.ChangedButton == MouseButton.Right && e.ClickCount == 1)
            {
                // The menu is offered only when no connection is being drawn and polyline mode is
                // not active.
                if (PendingConnectionStartEndpoint == null && PendingConnectionType != Connection.ConnectionTypeEnum.Polyline)//无端口等待并且不是创建折线
                {
                    if (menu == null) menu = new ControlsMenu(Popup);
                    CaptureMouse();
                    menuPosition = e.GetPosition(connectionsControl);
                    popupPosition = e.GetPosition(mainGrid);
                    // The handler is attached once. Each tick disables the timer, then closes the
                    // popup if it is open, or else opens it with the menu at the recorded
                    // positions, hiding the cut-line centre marker.
                    if (timer == null)
                    {
                        timer = new DispatcherTimer();
                        timer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                        timer.Tick += ((_sender, _e) =>
                        {
                            timer.IsEnabled = false;
                            if (Popup.IsOpen)
                                Popup.IsOpen = false;
                            else
                            {
                                CutLineCenter = new Point(double.MinValue, double.MinValue);
                                Popup.IsOpen = true;
                                menu.Position = menuPosition;
                                Popup.Child = menu;
                                Point p = popupPosition;
                                Popup.HorizontalOffset = p.X;
                                Popup.VerticalOffset = p.Y;
                            }
                        });
                    }
                    timer.Start();
                    CaptureMouse();
                }
            }
            else if (PendingConnectionStartEndpoint != null && PendingConnectionType == Connection.ConnectionTypeEnum.Polyline)//等待拉捉中的线添加结点
            {
                SelecttedConnection = null;
                PendingPolyline.AppendHandler(e.GetPosition(contentContainer));
            }
            else
            {
                //选中未锁定的折线时处理结点添加
                if (SelecttedConnection is ConnectionPolyline && SelecttedConnection?.Input?.Parent?.LockFlag != true && SelecttedConnection?.Output?.Parent?.LockFlag != true)
                {
                    //ctrl+单击左键
                    ConnectionPolyline con = SelecttedConnection as ConnectionPolyline;
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        con.AddHandler(e.GetPosition(contentContainer));
                    }
                }
            }
        }
        /// <summary>
        /// Result of ConnectionValidCheck for the current second endpoint. Mouse up commits a
        /// connection only while this is true.
        /// </summary>
        private bool connectionCheckValid = false;//标志位判断是否匹配
        /// <summary>
        /// Lets PendingCutLine skip a new background scan while one is still running.
        /// </summary>
        private bool FindIntersectingConnectionsProcessFlag = false;//防止函数被函数内多线程同时使用的标志
        /// <summary>
        /// Receives the lazy iterator from FindIntersectingConnections. It is evaluated once,
        /// through ToList in FinishCutLine.
        /// </summary>
        private IEnumerable<(Connection connection, bool hasIntersections)> pendingCutlines = null;//割线相交结果
        /// <summary>
        /// Handled in priority order: rectangle drag, cut-line drag, pending connection, and
        /// otherwise hover detection over connections.
        /// </summary>
        private void self_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragSelectionRectangle)
            {
                //显示矩形
                var currentPoint = e.GetPosition(this.contentContainer);
                // Rect built from two points spans both corners in any order, so dragging up or
                // left also works.
                SelectionRectangleInfo = new Rect(rectStartPoint, currentPoint);
            }
            else if (startDrawCutLine)
            {
                // Stops a pending right-press timer so the menu cannot open while a cut line is
                // being drawn.
                timer?.Stop();

                //显示割线
                var currentPoint = e.GetPosition(this.contentContainer);
                CutLineInfo = new PointPair(cutLineStartPoint, currentPoint);

                //处理节点寻找
                PendingCutLine();
                e.Handled = true;

            }
            else if (PendingConnectionStartEndpoint != null)
            {
                // Subscribers are told of the ongoing drag from this start endpoint on every move.
                PendingConnectionTrigger?.Invoke(this, new PendingConnectionEventArgs(PendingConnectionStartEndpoint));

                pendingMousePosition = e.GetPosition(this.contentContainer);

                // Once a second endpoint is set, FinishPendingConnection has already drawn to it,
                // so the preview stops following the mouse.
                if (PendingConnectionSecondEndpoint == null) PendingConnection();
            }
            else
            {
                // Hover checks run only when no drag mode is active.
                DetectMouseOnLine();
            }
        }

        private void self_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                // A right release while drawing a polyline cancels it. Preview points and lines
                // are cleared, the mode returns to Bezier, both endpoints are cleared, and
                // listeners get null. The pending-connection block further down is then skipped
                // because the start endpoint is null.
                if (PendingConnectionStartEndpoint != null)
                {
                    if (PendingConnectionType == Connection.ConnectionTypeEnum.Polyline)  //右键终止折线连接
                    {
                        //放弃
                        PendingPolyline.HandlersClear();
                        PendingPolyline.LinesClear();
                        PendingConnectionColor = validConnectionColor;
                        PendingConnectionType = Connection.ConnectionTypeEnum.Bezier;

                        PendingConnectionStartEndpoint = null;
                        Global.Instance.GetConnectionEndpoint(Global.Instance.CurrentNetwork, null);
                        PendingConnectionTrigger?.Invoke(this, new PendingConnectionEventArgs(null));
                        PendingConnectionSecondEndpoint = null;
                    }
                }
            }

            if (dragSelectionRectangle)
            {
                // Selects first and then resets the rectangle, because FinishSelectionRectangle
                // reads SelectionRectangleInfo.
                FinishSelectionRectangle();
                dragSelectionRectangle = false;
                SelectionRectangleInfo = new Rect(0, 0, 0, 0);
            }

            if (startDrawCutLine)
            {
                // Deletes the crossed connections, then restores the sentinels that hide the cut
                // line and its centre marker.
                FinishCutLine();
                startDrawCutLine = false;
                CutLineInfo = new PointPair(double.MinValue, double.MinValue, 0, 0);
                CutLineCenter = new Point(double.MinValue, double.MinValue);

            }

            if (PendingConnectionStartEndpoint != null)
            {
                // A Bezier drag ends on any release. A connection is added only with a valid
                // second endpoint, with Input and Output passed in that order whichever end the
                // drag started from.
                if (PendingConnectionType == Connection.ConnectionTypeEnum.Bezier)
                {
                    Geometry = null;

                    if (PendingConnectionStartEndpoint != null && PendingConnectionSecondEndpoint != null && connectionCheckValid)
                    {
                        if (PendingConnectionStartEndpoint is InputEndpoint @in && PendingConnectionSecondEndpoint is OutputEndpoint @out)
                            Global.Instance.CurrentNetwork.AddConnection(new Connection(@in, @out, false));
                        else if (PendingConnectionSecondEndpoint is InputEndpoint in1 && PendingConnectionStartEndpoint is OutputEndpoint out1)
                            Global.Instance.CurrentNetwork.AddConnection(new Connection(in1, out1, false));
                    }


                    PendingConnectionColor = validConnectionColor;
                    PendingConnectionType = Connection.ConnectionTypeEnum.Bezier;

                    PendingConnectionStartEndpoint = null;
                    Global.Instance.GetConnectionEndpoint(Global.Instance.CurrentNetwork, null);
                    PendingConnectionTrigger?.Invoke(this, new PendingConnectionEventArgs(null));
                    PendingConnectionSecondEndpoint = null;
                }
                else if (PendingConnectionType == Connection.ConnectionTypeEnum.Polyline)
                {
                    if (PendingConnectionStartEndpoint != null && PendingConnectionSecondEndpoint != null && connectionCheckValid)
                    {
                        if (PendingConnectionStartEndpoint is InputEndpoint input && PendingConnectionSecondEndpoint is OutputEndpoint output)
                            Global.Instance.CurrentNetwork.AddConnection(new ConnectionPolyline(input, output, PendingPolyline.Handlers, false));
                        else if (PendingConnectionSecondEndpoint is InputEndpoint input1 && PendingConnectionStartEndpoint is OutputEndpoint output1)
                            Global.Instance.CurrentNetwork.AddConnection(new ConnectionPolyline(input1, output1, PendingPolyline.Handlers, false));
                        PendingPolyline.HandlersClear();
                        PendingPolyline.LinesClear();

                        PendingConnectionColor = validConnectionColor;
                        PendingConnectionType = Connection.ConnectionTypeEnum.Bezier;

                        PendingConnectionStartEndpoint = null;
                        Global.Instance.GetConnectionEndpoint(Global.Instance.CurrentNetwork, null);
                        PendingConnectionTrigger?.Invoke(this, new PendingConnectionEventArgs(null));
                        PendingConnectionSecondEndpoint = null;
                    }

                }
            }

            // Releases any capture taken for a rectangle drag or a menu press.
            ReleaseMouseCapture();
        }
        public void FinishSelectionRectangle()
        {
            // Replaces the selection. A node counts only if its whole box, from its Position and
            // actual size, lies inside the rectangle. For example, Rect(0,0,200,200) excludes a
            // node at (150,10) that is 80 wide, since its right edge is 230.
            Rect areaRectangle = SelectionRectangleInfo;
            Global.Instance.CurrentNetwork?.ClearSelecttedNodes();
            foreach (LowCodeControl nodeView in nodesControl.Items)
            {
                Rect rect = new(nodeView.Model.Position, new Size(nodeView.ActualWidth, nodeView.ActualHeight));
                if (areaRectangle.Contains(rect))
                {
                    Global.Instance.CurrentNetwork?.AddSelecttedNode(nodeView.Model);
                }
            }
        }
        //同线操作，统筹割线
        private void FindIntersectingConnectionsProcess()
        {
            // Iterates a copy of the connections, so the network's collection is not enumerated
            // directly from the background thread.
            var connections = Global.Instance.CurrentNetwork.Connections.ToList();
            foreach (Connection connection in connections)
            {
                if (connection.Type == Connection.ConnectionTypeEnum.Bezier)
                {
                    // Bezier curves are rebuilt from the current endpoint positions and
                    // intersected with the cut segment. Polylines use their own HitTest. Only
                    // RemoveFlag is set, which marks connections without deleting them.
                    PathGeometry conGeom = ConnectionView.BuildSmoothBezier(connection.Input.View.Position, connection.Input.Type, connection.Output.View.Position, connection.Output.Type);
                    LineGeometry cutLineGeom = new LineGeometry(CutLineInfo.StartPoint, CutLineInfo.EndPoint);
                    bool hasIntersections;
                    hasIntersections = Assist.GetIntersectionPoints(conGeom, cutLineGeom).Any();
                    connection.ConnectionView.RemoveFlag = hasIntersections;
                }
                else if (connection.Type == Connection.ConnectionTypeEnum.Polyline)
                {
                    bool hasIntersections;
                    hasIntersections = (connection as ConnectionPolyline).HitTest(CutLineInfo.StartPoint, CutLineInfo.EndPoint);
                    connection.ConnectionView.RemoveFlag = hasIntersections;
                }
            }
        }
        /// <summary>
        /// 查找与割线相交的连接线
        /// </summary>
        /// <returns></returns>
        private IEnumerable<(Connection connection, bool hasIntersections)> FindIntersectingConnections()
        {
            // Iterator version of the scan. It runs only when enumerated and yields a (connection,
            // hit) pair for each Bezier or Polyline connection, setting RemoveFlag on the way.
            var connections = Global.Instance.CurrentNetwork.Connections.ToList();
            foreach (var connection in connections)
            {
                if (connection.Type == Connection.ConnectionTypeEnum.Bezier)
                {
                    PathGeometry conGeom = ConnectionView.BuildSmoothBezier(connection.Input.View.Position, connection.Input.Type, connection.Output.View.Position, connection.Output.Type);
                    LineGeometry cutLineGeom = new LineGeometry(CutLineInfo.StartPoint, CutLineInfo.EndPoint);
                    var hasIntersections = Assist.GetIntersectionPoints(conGeom, cutLineGeom).Any();
                    connection.ConnectionView.RemoveFlag = hasIntersections;
                    yield return (connection, hasIntersections);
                }
                else if (connection.Type == Connection.ConnectionTypeEnum.Polyline)
                {
                    var hasIntersections = (connection as ConnectionPolyline).HitTest(CutLineInfo.StartPoint, CutLineInfo.EndPoint);
                    connection.ConnectionView.RemoveFlag = hasIntersections;
                    yield return (connection, hasIntersections);
                }
            }
        }
        /// <summary>
        /// Returns at once while a scan is running. Otherwise the scan starts on the thread pool,
        /// and the flag is set and cleared inside the task around
        /// FindIntersectingConnectionsProcess.
        /// </summary>
        public void PendingCutLine()
        {
            if (FindIntersectingConnectionsProcessFlag) return;
            Task.Run(() =>
            {
                FindIntersectingConnectionsProcessFlag = true;
                //异步处理结果
                FindIntersectingConnectionsProcess();
                FindIntersectingConnectionsProcessFlag = false;
            });
        }
        /// <summary>
        /// 鼠标所在的连接线
        /// </summary>
        public IConnection SelecttedConnection { get; set; }
        /// <summary>
        /// Clears the hovered connection first, so no hit leaves it null. A null network gives a
        /// null list and nothing is tested.
        /// </summary>
        private void DetectMouseOnLineProcess(Point mousePoint)
        {

            List<Connection> list = Global.Instance.CurrentNetwork?.Connections?.ToList();

            SelecttedConnection = null;
            if (list != null)
            {
                foreach (var item in list)
                {
                    if (item.Type == Connection.ConnectionTypeEnum.Bezier)
                    {
                        // Bezier connections are tested only when both endpoint views exist.
                        if (item.Output.View != null && item.Input.View != null)
                        {
                            PathGeometry conGeom = ConnectionView.BuildSmoothBezier(item.Input.View.Position, item.Input.Type, item.Output.View.Position, item.Output.Type);
                            // The mouse is tested as a short diagonal segment 6 units to each
                            // side. For example, a mouse at (100,50) gives (94,44) to (106,56),
                            // which is crossed against the rebuilt curve.
                            Point point1 = new Point(mousePoint.X - 6, mousePoint.Y - 6);
                            Point point2 = new Point(mousePoint.X + 6, mousePoint.Y + 6);
                            LineGeometry cutLineGeom = new LineGeometry(point1, point2);
                            bool hasIntersections = Assist.GetIntersectionPoints(conGeom, cutLineGeom).Any();
                            item.ConnectionView.SelectFlag = hasIntersections;
                            if (hasIntersections)
                            {
                                SelecttedConnection = item;
                                // Stops at the first hit. Connections after it keep whatever
                                // SelectFlag they had before.
                                break;
                            }
                        }
                    }
                    else if (item.Type == Connection.ConnectionTypeEnum.Polyline)
                    {
                        // Polylines test the mouse point directly with their own HitTest.
                        bool hasIntersections = (item as ConnectionPolyline).HitTest(mousePoint);
                        item.ConnectionView.SelectFlag = hasIntersections;
                        if (hasIntersections)
                        {
                            SelecttedConnection = item;
                            break;
                        }
                    }
                }
            }

        }
        private bool detectMouseOnLineFlag = false;//防止函数被函数内多线程同时使用的标志
        /// <summary>
        /// Skips a new check while one is running. The mouse position is read here before the task
        /// starts, and the flag is cleared in the continuation whether the task succeeds or faults.
        /// </summary>
        public void DetectMouseOnLine()
        {
            if (detectMouseOnLineFlag) return;
            detectMouseOnLineFlag = true;
            var mousePoint = Mouse.GetPosition(this.contentContainer);
            Task.Run(() =>
            {
                DetectMouseOnLineProcess(mousePoint);
            }).ContinueWith(t => { detectMouseOnLineFlag = false; });
        }
        /// <summary>
        /// Runs one synchronous scan and removes every crossed connection. A connection whose input
        /// and output parents are both locked is kept, its flag cleared and a message shown. One
        /// locked end alone does not prevent deletion.
        /// </summary>
        public void FinishCutLine()
        {
            pendingCutlines = FindIntersectingConnections();
            var cutlineResult = pendingCutlines.Where(x => x.hasIntersections == true).ToList();
            foreach (var conresult in cutlineResult)
            {
                if (conresult.connection != null && conresult.connection.Input != null && conresult.connection.Output != null && conresult.connection.Input.Parent != null && conresult.connection.Output.Parent != null)
                    if (conresult.connection.Input.Parent.LockFlag && conresult.connection.Output.Parent.LockFlag)
                    {
                        if (conresult.connection.ConnectionView != null) conresult.connection.ConnectionView.RemoveFlag = false;
                        Global.ShowMessage("有些连接线被锁定无法删除请先解锁".Map(), "#ffff00");
                        continue;
                    }
                // The view is disposed before the connection leaves the network, and the model's
                // view reference is cleared afterwards.
                conresult.connection?.ConnectionView.Dispose();
                Global.Instance.CurrentNetwork.RemoveConnection(conresult.connection);
                conresult.connection.ConnectionView = null;
            }
        }
        /// <summary>
        /// 连接线起点提示
        /// </summary>
        public void PolylinePendingConnectionStart()
        {
            // Acts only in polyline mode.
            if (PendingConnectionType == Connection.ConnectionTypeEnum.Polyline)//设置模式
            {
                // With a second endpoint already set, only the colour is refreshed from the stored
                // validity.
                if (PendingConnectionSecondEndpoint != null)
                {
                    if (connectionCheckValid)
                    {
                        PendingConnectionColor = validConnectionColor;
                    }
                    else
                    {
                        PendingConnectionColor = invalidConnectionColor;
                        Global.ShowMessage("连接不匹配".Map(), "#ff4000");
                    }
                }
                else
                {
                    // Starting a new polyline clears the old preview and attaches the start
                    // endpoint as Input or Output according to its type. Two handlers are then
                    // created: one for the endpoint and one at the endpoint's position.
                    PendingPolyline.HandlersClear();
                    PendingPolyline.LinesClear();
                    if (PendingConnectionStartEndpoint.Type == EndpointType.Input)
                    {
                        PendingPolyline.Input = PendingConnectionStartEndpoint as InputEndpoint;
                        PendingPolyline.HandlersCreate(PendingPolyline?.Input);
                        PendingPolyline.HandlersCreate(null, null, (Point)PendingPolyline?.Input?.View.Position);
                    }
                    else if (PendingConnectionStartEndpoint.Type == EndpointType.Output)
                    {
                        PendingPolyline.Output = PendingConnectionStartEndpoint as OutputEndpoint;
                        PendingPolyline.HandlersCreate(PendingPolyline?.Output);
                        PendingPolyline.HandlersCreate(null, null, (Point)PendingPolyline?.Output?.View.Position);
                    }

                    // The preview starts in the normal colour until a second endpoint is checked.
                    PendingConnectionColor = normalConnectionColor;
                }
            }
        }
        /// <summary>
        /// 连接线起点提示
        /// </summary>
        public void PendingConnection()
        {
            if (PendingConnectionStartEndpoint != null)
            {
                // Bezier preview: a curve to the second endpoint coloured by validity, or a curve
                // to the last mouse position in the normal colour.
                if (PendingConnectionType == Connection.ConnectionTypeEnum.Bezier)
                {
                    if (PendingConnectionSecondEndpoint != null)
                    {
                        if (connectionCheckValid)
                        {
                            PendingConnectionColor = validConnectionColor;
                        }
                        else
                        {
                            PendingConnectionColor = invalidConnectionColor;
                            Global.ShowMessage("连接不匹配".Map(), "#ff4000");
                        }
                        Geometry = ConnectionView.BuildSmoothBezier(PendingConnectionStartEndpoint.View.Position, PendingConnectionStartEndpoint.Type, PendingConnectionSecondEndpoint.View.Position, PendingConnectionSecondEndpoint.Type);
                    }
                    else
                    {
                        Geometry = ConnectionView.BuildSmoothBezier(PendingConnectionStartEndpoint.View.Position, PendingConnectionStartEndpoint.Type, pendingMousePosition);
                        PendingConnectionColor = normalConnectionColor;
                    }
                }
                else if (PendingConnectionType == Connection.ConnectionTypeEnum.Polyline)
                {
                    // Polyline preview: the first handler follows the start endpoint's position
                    // and the last one follows the mouse.
                    PendingPolyline.FirstHandlerMove(PendingConnectionStartEndpoint.View.Position);
                    PendingPolyline.LastHandlerMove(pendingMousePosition);
                }
            }
            else
            {
                PendingConnectionColor = normalConnectionColor;
            }
        }
        /// <summary>
        /// 连接线终点提示
        /// </summary>
        /// <param name="secondEndpoint"></param>
        public void FinishPendingConnection(Endpoint secondEndpoint)
        {
            if (PendingConnectionStartEndpoint != null)
            {
                // Records the second endpoint and validates the pair. connectionCheckValid then
                // decides whether mouse up commits the connection.
                PendingConnectionSecondEndpoint = secondEndpoint;

                connectionCheckValid = ConnectionValidCheck(PendingConnectionStartEndpoint, secondEndpoint);

                if (PendingConnectionType == Connection.ConnectionTypeEnum.Bezier)
                {
                    Geometry = ConnectionView.BuildSmoothBezier(PendingConnectionStartEndpoint.View.Position, PendingConnectionStartEndpoint.Type, PendingConnectionSecondEndpoint.View.Position, PendingConnectionSecondEndpoint.Type);
                    if (connectionCheckValid)
                        PendingConnectionColor = validConnectionColor;
                    else
                    {
                        PendingConnectionColor = invalidConnectionColor;
                        Global.ShowMessage("连接不匹配".Map(), "#ff4000");
                    }
                }
                else if (PendingConnectionType == Connection.ConnectionTypeEnum.Polyline)
                {
                    // In polyline mode, a handler for the second endpoint is added only when the
                    // pair is valid. An invalid pair just turns the preview red and shows a
                    // message.
                    if (connectionCheckValid)
                    {
                        PendingPolyline.HandlersCreate(PendingConnectionSecondEndpoint);
                        PendingConnectionColor = validConnectionColor;
                    }
                    else
                    {
                        PendingConnectionColor = invalidConnectionColor;
                        Global.ShowMessage("连接不匹配".Map(), "#ff4000");
                    }
                }
            }
            else
            {
                // With no drag in progress, only the colour is reset.
                PendingConnectionColor = normalConnectionColor;
            }

        }
        /// <summary>
        /// 匹配机制
        /// </summary>
        /// <param name="e1"></param>
        /// <param name="e2"></param>
        /// <returns></returns>
        public static bool ConnectionValidCheck(Endpoint e1, Endpoint e2)
        {
            //两个端口相同不可匹配
            if (e1.Type == e2.Type) return false;
            //两个端口在同一个块里不可匹配
            if (e1.Parent == e2.Parent) return false;
            //验证是否符合流程只进不出
            var outputPort = e1.Type == EndpointType.Output ? e1 : e2;
            // After the equal-type check above, one endpoint is taken as the output port and the
            // other as the input port.
            var inputPort = (e1.Type == EndpointType.Input) ? e1 : e2;
            var _input = inputPort as InputEndpoint;
            // The runtime type name of the input endpoint, used for the list-input exception
            // further down.
            var _in = _input.GetType().Name;
            //如果块里的端口是某个类的实现跳过验证是否是唯一一个
            if (outputPort.Parent != null && outputPort.Parent as StateIONode != null)
            { }
            else if (inputPort.Parent != null && inputPort.Parent as StateIONode != null)
            {
                // When the output side belongs to a StateIONode, no count is checked. When only
                // the input side does, that input must have no connections yet.
                if (!(inputPort.Connections.Count < 1)) return false;
            }
            else
            {
                // Otherwise each endpoint must be below its own ConnectionLimit. For example, a
                // limit of 1 with one existing connection rejects the pair.
                if (!(e1.Connections.Count < e1.ConnectionLimit)) return false;
                if (!(e2.Connections.Count < e2.ConnectionLimit)) return false;
            }

            //如果块里的端口是某个类的实现跳过验证是否是唯一一个
            if (!_in.StartsWith("ValueNodeInputList"))
            {
                // Unless the input type name starts with "ValueNodeInputList", an input whose
                // limit is int.MaxValue still accepts only one connection.
                if (inputPort.ConnectionLimit == int.MaxValue)
                {
                    //如果端口已经有连接则不可匹配
                    if (inputPort.Connections.Count > 0)
                        return false;
                }
            }
            // The final check is whether the input accepts the output's data type.
            bool res = inputPort.TypeValidCheck(outputPort);
            if (res == false) return false;

            return true;
        }
        /// <summary>
        /// 弹出消息框
        /// </summary>
        /// <param name="message"></param>
        /// <param name="color"></param>
        public void ShowMessage(string message, string color = "#f0f0f0")
        {
            // Shows the message bar. The default colour string uses the cached normalColor brush,
            // and any other string is converted with ToBrush and marks the message as coloured.
            TitleMessage.Visibility = Visibility.Visible;
            var keyColor = false;
            if (color == "#f0f0f0")
            {

                TitleMessageText.Foreground = normalColor;
            }
            else
            {
                TitleMessageText.Foreground = color.ToBrush();
                keyColor = true;
            }
            TitleMessageText.Text = message;
            // When the storyboard exists, coloured messages run at a quarter of the speed, so the
            // 1.5 s cycle lasts 6 s. A different message arriving while one is still animating
            // stops the running storyboard first.
            if (fadeInSB != null)
            {
                if (keyColor)
                    fadeInSB.SpeedRatio = 0.25;
                else
                    fadeInSB.SpeedRatio = 1.0;
                if (fadeInSBStart && messagePrev != message)
                {
                    fadeInSB.Stop();
                }
            }
            messagePrev = message;
            if (fadeInSB == null)
            {
                // Built once: fade in from 0 to 0.5 s, hold from 0.5 s to 1.0 s, and fade out from
                // 1.0 s to 1.5 s, all on TitleMessage.Opacity.
                var da1 = new DoubleAnimation { From = 0, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(500)), BeginTime = TimeSpan.FromSeconds(0) };
                var da2 = new DoubleAnimation { From = 1, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(500)), BeginTime = TimeSpan.FromSeconds(0.5) };
                var da3 = new DoubleAnimation { From = 1, To = 0, Duration = new Duration(TimeSpan.FromMilliseconds(500)), BeginTime = TimeSpan.FromSeconds(1.0) };
                fadeInSB = new Storyboard();
                fadeInSB.Children.Add(da1);
                fadeInSB.Children.Add(da2);
                fadeInSB.Children.Add(da3);
                Storyboard.SetTarget(fadeInSB, TitleMessage);
                Storyboard.SetTargetProperty(fadeInSB, new PropertyPath(UIElement.OpacityProperty));
                fadeInSB.Completed += FadeInSB_Completed;
            }
            // Marked as running until Completed. Calling Begin again restarts the animation from
            // the start.
            fadeInSBStart = true;
            fadeInSB.Begin();
        }
        /// <summary>
        /// Leaves the bar transparent and hidden after the fade-out, and marks the storyboard idle.
        /// </summary>
        private void FadeInSB_Completed(object sender, EventArgs e)
        {
            fadeInSBStart = false;
            TitleMessage.Opacity = 0;
            TitleMessage.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// The last message shown, compared with the next one to decide whether the running
        /// animation is stopped.
        /// </summary>
        private string messagePrev = "";
        private Storyboard fadeInSB = null;//标志位为空创建实例，赋值状态
        private bool fadeInSBStart = false;//标志位防止动画运行过程中重调
        Brush normalColor = "#f0f0f0".ToBrush();
        #endregion
        #region 辅助菜单操作
        /// <summary>
        /// Fixed corner of the selection rectangle, set on Alt-left press in contentContainer
        /// coordinates.
        /// </summary>
        Point rectStartPoint;
        /// <summary>
        /// Fixed start of the cut line, set on Shift-left press.
        /// </summary>
        Point cutLineStartPoint;
        /// <summary>
        /// True between a Shift-left press and the next mouse up.
        /// </summary>
        bool startDrawCutLine = false;
        /// <summary>
        /// Last cursor position in contentContainer coordinates during a connection drag, read by
        /// PendingConnection.
        /// </summary>
        Point pendingMousePosition;
        private ConnectionPolyline pendingPolyline = null;
        /// <summary>
        /// Preview polyline used while drawing polyline connections. The constructor creates it and
        /// binds the handler and line controls to that instance.
        /// </summary>
        public ConnectionPolyline PendingPolyline
        {
            get { return pendingPolyline; }
            set
            {
                pendingPolyline = value;
                OnPropertyChanged("PendingPolyline");
            }
        }
        /// <summary>
        /// After LoadModel, curNet and prevNet refer to the same network. prevNet is the one the
        /// next LoadModel detaches.
        /// </summary>
        private Network curNet = null;
        private Network prevNet = null;
        /// <summary>
        /// 键盘快捷键处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void self_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Branches are tested in order, so the Ctrl+Alt combinations for G, L and E come
            // before the plain Ctrl ones, which would otherwise catch them. Ctrl+arrow likewise
            // comes before plain arrows.
            if (e.Key == Key.Delete)
            {
                // Deletes only when the view itself has focus. Group IO nodes, state IO nodes and
                // locked nodes are left in place.
                if (this.IsFocused)
                {
                    if (Global.Instance?.CurrentNetwork?.SelecttedNodes.Count > 0)
                    {
                        foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                        {
                            if (item is GroupIONode) continue;
                            if (item is StateIONode) continue;
                            if (item.LockFlag == true) continue;
                            Global.Instance?.CurrentNetwork?.DeleteNode(item);
                        }
                    }
                    else
                    {
                        Global.ShowMessage("请至少选中一个功能块".Map(), "#f0f0f0");
                    }
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.C)
            {
                //复制
                Global.Instance.CopyNodesClear();
                // Copy replaces the copy buffer with the current selection. Nodes are duplicated
                // only on paste.
                Global.Instance.CopyNodesAdd(Global.Instance.CurrentNetwork.SelecttedNodes);
            }
            else if (e.Key == Key.Space && SelecttedConnection != null && SelecttedConnection.ConnectionView != null && SelecttedConnection.Input?.Parent?.LockFlag != true && SelecttedConnection.Output?.Parent?.LockFlag != true)
            {
                //切换连接线类型
                connectionsControl.Items.Remove(SelecttedConnection.ConnectionView);
                // The old view is removed from the canvas and disposed before Convert switches the
                // connection to the other type.
                SelecttedConnection.ConnectionView?.Dispose();
                if (SelecttedConnection.Type == Connection.ConnectionTypeEnum.Bezier)
                {
                    (SelecttedConnection as Connection).Convert(SelecttedConnection as Connection);
                }
                else if (SelecttedConnection.Type == Connection.ConnectionTypeEnum.Polyline)
                {
                    (SelecttedConnection as ConnectionPolyline).Convert(SelecttedConnection as ConnectionPolyline);
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.X)
            {
                // Cut empties both paste lists and the copy buffer, then PasteNodes fills new
                // lists from the selection minus IO nodes. The originals are deleted afterwards,
                // except locked nodes, which end up both in the buffer and still in the network.
                Global.Instance.PasteNodesListClear();
                Global.Instance.PasteConnectionsListClear();
                Global.Instance.CopyNodesClear();
                //ToList将容器转为列表,用于临时的只读集合会创建一个拷贝集合
                var nodes = Global.Instance.CurrentNetwork.SelecttedNodes.Where(x => !(x is GroupIONode) && !(x is StateIONode)).ToList();
                var _newNodes = new List<LowCodeNode>();
                var _newConnections = new List<Connection>();
                Global.Instance.PasteNodes(Global.Instance.CurrentNetwork, nodes, false, ref _newNodes, ref _newConnections);
                Global.Instance.PasteNodesListAdd(_newNodes);
                Global.Instance.PasteConnectionsListAdd(_newConnections);
                //删除原功能块
                foreach (var item in nodes)
                {
                    if (item is GroupIONode) continue;
                    if (item is StateIONode) continue;
                    if (item.LockFlag == true) continue;
                    Global.Instance?.CurrentNetwork?.DeleteNode(item);
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
            {
                if (this.IsFocused)
                {
                    Global.Instance.SelectAll();
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.V)
            {
                if (this.IsFocused)
                {
                    if (Global.Instance.CopyNodes.Count > 0)
                    {
                        // Pasting from the copy buffer creates new nodes through PasteNodes and
                        // makes them the selection.
                        var nodes = Global.Instance.CopyNodes.Where(x => !(x is GroupIONode) && !(x is StateIONode)).ToList();
                        var _newNodes = Global.Instance.PasteNodes(Global.Instance.CurrentNetwork, nodes);
                        Global.Instance.CurrentNetwork.ClearSelecttedNodes();
                        if (_newNodes != null)
                            foreach (var item in _newNodes)
                            {
                                item.IsSelectted = true;
                                Global.Instance.CurrentNetwork.AddSelecttedNode(item);
                            }
                    }
                    // Pasting after a cut re-parents the stored nodes and connections into the
                    // current network and then clears the lists, so a cut pastes only once.
                    if (Global.Instance.PasteNodesList.Count > 0)
                    {
                        var _newNodes = Global.Instance.PasteNodesList.ToList();
                        foreach (var _item in _newNodes)
                        {
                            _item.Parent = Global.Instance.CurrentNetwork;
                            Global.Instance.CurrentNetwork.AddNode(_item);
                        }
                        var _newConnections = Global.Instance.PasteConnectionsList.ToList();
                        foreach (var _item in Global.Instance.PasteConnectionsList)
                        {
                            _item.Parent = Global.Instance.CurrentNetwork;
                            Global.Instance.CurrentNetwork.AddConnection(_item);
                        }
                        Global.Instance.PasteNodesListClear();
                        Global.Instance.PasteConnectionsListClear();
                        Global.Instance.CurrentNetwork.ClearSelecttedNodes();
                        if (_newNodes != null)
                            foreach (var item in _newNodes)
                            {
                                item.IsSelectted = true;
                                Global.Instance.CurrentNetwork.AddSelecttedNode(item);
                            }
                    }
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt && e.Key == Key.G)//去组合
            {
                // Ungrouping needs exactly one selected GroupNode. Its preview, if any, is removed
                // before UnGroupFunction runs.
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 1 && Global.Instance.CurrentNetwork.SelecttedNodes[0] as GroupNode != null)
                {
                    if (Global.Instance.CurrentNetwork.SelecttedNodes[0] as GroupNode is GroupNode node)
                    {
                        if (node.Subnet.ViewPrev != null)
                        {
                            Global.Instance.CurrentNetworkView.GroupPreviewRemove(node.Subnet.ViewPrev.GroupPreview);
                            node.Subnet.ViewPrev = null;
                        }
                    }
                    Global.Instance.MainWin.UnGroupFunction();
                }
                else
                {
                    Global.ShowMessage("只能打散单一分组".Map(), "#f0f0f0");
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.G)//ctrl+G组合
            {
                // Grouping needs at least two selected nodes.
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 1)
                {
                    Global.Instance.MainWin.GroupFunction();
                }
                else
                {
                    Global.ShowMessage("请至少选中两个功能块才能组合".Map(), "#f0f0f0");
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt && e.Key == Key.L)//解锁功能块
            {
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
                {
                    foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                    {
                        // Unlocking also passes collection nodes through SetINodesCollectionLock
                        // with false, then clears each node's own flag.
                        if (item is INodesCollection collection) LowCodeControl.SetINodesCollectionLock(collection, false);
                        item.LockFlag = false;
                    }
                }
                else
                {
                    Global.ShowMessage("请至少选中一个功能块".Map(), "#f0f0f0");
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.L)//ctrl+L锁定功能块
            {
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
                {
                    foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                    {
                        // Locking mirrors unlocking with true. Locked nodes are skipped by delete
                        // and cut, and block cut-line deletion when both ends are locked.
                        if (item is INodesCollection collection) LowCodeControl.SetINodesCollectionLock(collection, true);
                        item.LockFlag = true;
                    }
                }
                else
                {
                    Global.ShowMessage("请至少选中一个功能块".Map(), "#f0f0f0");
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt && e.Key == Key.E)//禁用功能块
            {
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
                {
                    foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                    {
                        // Disabling passes collection nodes through SetINodesCollectionDisable and
                        // sets Disable on each selected node.
                        if (item is INodesCollection collection) LowCodeControl.SetINodesCollectionDisable(collection, true);
                        item.Disable = true;
                    }
                }
                else
                {
                    Global.ShowMessage("请至少选中一个功能块".Map(), "#f0f0f0");
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.E)//启用功能块
            {
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
                {
                    foreach (var item in Global.Instance.CurrentNetwork.SelecttedNodes)
                    {
                        // Enabling reverses the disable shortcut with the same collection
                        // handling.
                        if (item is INodesCollection collection) LowCodeControl.SetINodesCollectionDisable(collection, false);
                        item.Disable = false;
                    }
                }
                else
                {
                    Global.ShowMessage("请至少选中一个功能块".Map(), "#f0f0f0");
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Q)//打开分组
            {
                // Opening works for exactly one selected GroupNode or StateMachineNode, whose
                // preview is removed before OpenINodesCollectionFunction runs.
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 1 && Global.Instance.CurrentNetwork.SelecttedNodes[0] as GroupNode != null)
                {
                    if (Global.Instance.CurrentNetwork.SelecttedNodes[0] as GroupNode is GroupNode node)
                    {
                        if (node.Subnet.ViewPrev != null)
                        {
                            Global.Instance.CurrentNetworkView.GroupPreviewRemove(node.Subnet.ViewPrev.GroupPreview);
                            node.Subnet.ViewPrev = null;
                        }
                    }
                    Global.Instance.MainWin.OpenINodesCollectionFunction();
                }
                else if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 1 && Global.Instance.CurrentNetwork.SelecttedNodes[0] as Nodes.Logic.StateMachineNode != null)
                {
                    if (Global.Instance.CurrentNetwork.SelecttedNodes[0] as Nodes.Logic.StateMachineNode is Nodes.Logic.StateMachineNode node)
                    {
                        if (node.Subnet.ViewPrev != null)
                        {
                            Global.Instance.CurrentNetworkView.GroupPreviewRemove(node.Subnet.ViewPrev.GroupPreview);
                            node.Subnet.ViewPrev = null;
                        }
                    }
                    Global.Instance.MainWin.OpenINodesCollectionFunction();
                }
                else
                {
                    Global.ShowMessage("请选择一个分组或状态机进行打开及编辑".Map(), "#f0f0f0");
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.P)// 预览 分组 在上一层级中创建
            {
                // Previewing needs one selected GroupNode. Any existing preview is removed first
                // so PreviewGroupFunction can build a new one.
                if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 1 && Global.Instance.CurrentNetwork.SelecttedNodes[0] as GroupNode != null)
                {
                    if (Global.Instance.CurrentNetwork.SelecttedNodes[0] as GroupNode is GroupNode node)
                    {
                        if (node.Subnet.ViewPrev != null)
                        {
                            Global.Instance.CurrentNetworkView.GroupPreviewRemove(node.Subnet.ViewPrev.GroupPreview);
                            node.Subnet.ViewPrev = null;
                        }
                    }
                    Global.Instance.MainWin.PreviewGroupFunction(Global.Instance.CurrentNetwork.SelecttedNodes[0] as GroupNode);
                }
                else
                {
                    Global.ShowMessage("请选择一个分组进行预览".Map(), "#f0f0f0");
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Left)
            {
                // Ctrl+arrow aligns the selection when the view has focus, and marks the key
                // handled so it is not routed further.
                if (this.IsFocused)
                {
                    Global.Instance.AlignLeft();
                    e.Handled = true;
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Right)
            {
                if (this.IsFocused)
                {
                    Global.Instance.AlignRight();
                    e.Handled = true;
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Up)
            {
                if (this.IsFocused)
                {
                    Global.Instance.AlignTop();
                    e.Handled = true;
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Down)
            {
                if (this.IsFocused)
                {
                    Global.Instance.AlignBottom();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Left)
            {
                // Plain arrows move the selection through Global's grid moves, under the same
                // focus rule.
                if (this.IsFocused)
                {
                    Global.Instance.MoveLeftInGrid();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Right)
            {
                if (this.IsFocused)
                {
                    Global.Instance.MoveRightInGrid();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Up)
            {
                if (this.IsFocused)
                {
                    Global.Instance.MoveTopInGrid();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Down)
            {
                if (this.IsFocused)
                {
                    Global.Instance.MoveBottomInGrid();
                    e.Handled = true;
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.S)
            {
                if (this.IsFocused)
                {
                    // Uses the Windows Forms save dialog filtered to .uiprog files. The text from
                    // Global.Instance.Save is written to the chosen path.
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog.Title = "文件保存路径".Map();
                    saveFileDialog.Filter = "(*.uiprog)|*.uiprog";
                    saveFileDialog.AddExtension = true;
                    string os = "";
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // A failed write is reported, and CurrentProject keeps its old value
                        // because it is set only after the write succeeds.
                        try
                        {
                            string jsonStr = Global.Instance.Save();
                            string path = saveFileDialog.FileName;
                            File.WriteAllText(saveFileDialog.FileName, jsonStr);
                            os = saveFileDialog.FileName;
                            Global.Instance.CurrentProject = path;
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message, "警告".Map());
                        }
                    }
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.O)
            {
                // Asks for confirmation before checking focus. Loading happens only after the user
                // agrees and picks a file.
                if (System.Windows.MessageBox.Show("是否打开新的项目未保存的项目将会丢失".Map(), "警告".Map(), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (this.IsFocused)
                    {
                        System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                        openFileDialog.Title = "文件打开路径".Map();
                        openFileDialog.Filter = "(*.uiprog)|*.uiprog";
                        openFileDialog.AddExtension = true;
                        if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            try
                            {
                                string path = openFileDialog.FileName;
                                string file = File.ReadAllText(path);
                                Global.Instance.Load(file);
                                // CurrentProject changes only after Load returns. A read or load
                                // failure is shown in a message box instead.
                                Global.Instance.CurrentProject = path;
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show(ex.Message, "警告".Map());
                            }
                        }
                    }
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.N)
            {
                // Creating a new project asks for confirmation and, unlike save and open, does not
                // check focus.
                if (System.Windows.MessageBox.Show("是否创建新的项目未保存的项目将会丢失".Map(), "警告".Map(), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Global.Instance.CreateNew();
                }
            }
        }
        #endregion
    }
}
