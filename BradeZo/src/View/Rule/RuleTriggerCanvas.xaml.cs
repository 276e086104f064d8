/*
 * A WPF user control for editing a rule trigger network. It mirrors the network model's Items and
 * Connections collections as views in two item controls, and it turns mouse gestures into edits.
 * Shift+left-drag selects blocks with a rectangle. Alt+left-drag draws a cut line: connections it
 * crosses are flagged while dragging and removed on release. While PendingConnectionStartEndpoint
 * is set, moving the mouse draws a Bezier preview, and a valid pair of endpoints is added as a
 * connection on mouse up. The gesture flags, the pending endpoints and the Network instance are
 * shared by the mouse, keyboard and collection handlers, and Network must be assigned before the
 * control loads.
 */
using BradeZo.Model.Interface;
using BradeZo.Model.Rule;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Xps.Serialization;
using System.Threading.Tasks;
using System.Security.Policy;
using System.Windows.Data;
using BradeZo.Viewer.View;
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis;
using static BradeZo.Model.Rule.NetWork;
using System.Linq.Expressions;
using SkiaSharp;
using System.Runtime;
using System.Windows.Threading;
using ZoomEventArgs = BradeZo.Dispatch.LowCode.Controls.ZoomEventArgs;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// RuleTriggerCanvas.xaml 
    /// 联络线逻辑编辑器控件
    /// </summary>
    public partial class RuleTriggerCanvas : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// When true, the selection rectangle, cut line, pending connection and Delete key do
        /// nothing; Ctrl+A and clicking the canvas to clear the selection still work.
        /// </summary>
        public bool IsReadOnly {  get; set; } = false;

        /// <summary>
        /// 刷新视口区域绑定
        /// </summary>
        private BindingExpressionBase _viewportBinding;

        /// <summary>
        /// Geometry holds the preview path of the connection being dragged; PendingConnection and
        /// FinishPendingConnection fill it, and mouse up sets it to null.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(
         "Geometry", typeof(Geometry), typeof(RuleTriggerCanvas));
        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        // 选择矩形框信息
        private Rect _selectionRectangleInfo = new System.Windows.Rect(0, 0, 0, 0);

        /// <summary>
        /// Rectangle in contentContainer coordinates from the Shift+drag start point to the current
        /// mouse point; Rect(Point, Point) normalizes, so start (100,80) and mouse (40,20) give
        /// Rect(40,20,60,60). The zero rect means no selection is in progress.
        /// </summary>
        public Rect SelectionRectangleInfo
        {
            get { return _selectionRectangleInfo; }
            set
            {
                _selectionRectangleInfo = value; OnPropertyChanged();
            }
        }

        /// <summary>
        /// Captured in contentContainer coordinates on Alt+left press and kept fixed for the whole
        /// cut-line drag.
        /// </summary>
        private Point cutLineStartPoint = new Point(); // 切割起始点
        private bool startDrawCutLine = false; // 标记是否开始绘制剪切线
 
        // 切割线信息 
        private PointPair _cutLineInfo = new PointPair(double.MinValue, double.MinValue, 0, 0);

        // 提供一个结构体用来保存一对点的坐标
        public struct PointPair
        {
            public Point StartPoint { get; set; }
            public Point EndPoint { get; set; }

            /// <summary>
            /// Midpoint of the two points, e.g. (0,0) and (10,4) give (5,2).
            /// </summary>
            public Point Center()
            {
                return new Point((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
            }
            public PointPair(System.Windows.Point startPoint, System.Windows.Point endPoint)
            {
                this.StartPoint = startPoint;
                this.EndPoint = endPoint;
            }

            public PointPair(double spx, double spy, double epx, double epy)
            {
                this.StartPoint = new Point(spx, spy);
                this.EndPoint = new Point(epx, epy);
            }
        }

        /// <summary>
        /// Every set recomputes CutLineCenter, so both properties raise change notifications; the
        /// idle value puts the start point at double.MinValue, far off the canvas.
        /// </summary>
        public PointPair CutLineInfo
        {
            get { return _cutLineInfo; }
            set
            {
                _cutLineInfo = value;   //end handle --绘制剪切线
                CutLineCenter = _cutLineInfo.Center();
                OnPropertyChanged();
            }
        }
        //剪切线中点
        private System.Windows.Point _curlineCenter = new System.Windows.Point(double.MinValue, double.MinValue);

        public Point CutLineCenter
        {
            get { return _curlineCenter; }
            set
            {
                _curlineCenter = value;
                OnPropertyChanged();
            }
        }


        private bool dragSelectionRectangle = false; // 标记是否拖拽选择矩形
        /// <summary>
        /// Start corner of the selection rectangle, in contentContainer coordinates.
        /// </summary>
        private Point rectStartPoint = new Point(); // 拖拽起始点
        /// <summary>
        /// 联络线逻辑编辑区域。
        /// </summary>
        public Rect NetworkViewportRegion
        {
            // Gets the part of contentContainer visible inside mainGrid, in content coordinates,
            // which the clipping geometry uses. Without a scale, the content offset is negated:
            // Canvas.Left -200, Top 50 with an 800x600 grid gives Rect(200,-50,800,600).
            get
            {
                // 读取 contentRegion 编辑区域的坐标和模式

                var contentLeft =
                    Canvas.GetLeft(this.contentContainer);
                // Canvas.GetLeft returns NaN when no Left was set, so an unset offset counts as 0.
                if (double.IsNaN(contentLeft))
                {
                    contentLeft = 0;
                }
                var contentTop =
                    Canvas.GetTop(this.contentContainer);
                if (double.IsNaN(contentTop))
                {
                    contentTop = 0;
                }

                // With a ScaleTransform, the grid bounds are mapped into content space through
                // TransformToDescendant, which accounts for both scale and offset; any other
                // transform type falls through to the offset-only formula.
                if (contentContainer.RenderTransform is ScaleTransform)
                {
                    // 计算 mainCornas 和 contentRegion 之间的变换关系
                    GeneralTransform ct = this.mainGrid.TransformToDescendant(this.contentContainer);
                    // 通过变换获得当前编辑区域
                    return ct.TransformBounds(new Rect(0, 0, mainGrid.ActualWidth, mainGrid.ActualHeight));
                }
                return new Rect(
                    -contentLeft, -contentTop,
                     mainGrid.ActualWidth, mainGrid.ActualHeight);
            }
        }

        /// <summary>
        /// 挂起的连接点坐标
        /// </summary>
        private Point pendingMousePosition = new Point();

        /// <summary>
        /// 连接有效性
        /// </summary>
        private bool connectionCheckValid = false;

        /// <summary>
        /// Set while a background intersection pass runs, so PendingCutLine skips starting another
        /// pass while it is set.
        /// </summary>
        private bool FindIntersectingConnectionsProcessFlag = false;

        //挂起的切割线
        private IEnumerable<(RuleTriggerIOConnection, bool)> pendingCutlines = null;

        /// <summary>
        /// Preview brushes: normal while no second endpoint is chosen, valid or invalid once
        /// FinishPendingConnection has judged the pair. Static, so shared by every instance.
        /// </summary>
        private static Brush normalConnectionColor = CoreHelper.ToBrush("#f0f0f0");
        private static Brush validConnectionColor = CoreHelper.ToBrush("#50ff00");
        private static Brush invalidConnectionColor = CoreHelper.ToBrush("#ff0000");

        /// <summary>
        /// Brush of the pending connection preview; raises PropertyChanged on each set.
        /// </summary>
        public Brush PendingConnectionColor
        {
            get { return pendingConnectionColor; }
            set
            {
                pendingConnectionColor = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Starts at the normal brush until a drag picks an endpoint pair.
        /// </summary>
        private Brush pendingConnectionColor = RuleTriggerCanvas.normalConnectionColor;

        /// <summary>
        /// 联络线逻辑
        /// </summary>
        public BradeZo.Model.Rule.NetWork Network { get; set; }

        public RuleTriggerCanvas()
        {
            InitializeComponent();
        }

        #region Canvas 控制区域
        /// <summary>
        /// Binds the clipping geometry to the viewport, creates one RuleTriggerItemView per network
        /// item and one ConnectionView per connection, then subscribes to both collections so later
        /// edits are mirrored. Network is enumerated directly here, so it has to be set before
        /// loading.
        /// </summary>
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            //绑定网络可视区域
            Binding b = new Binding
            {
                Source = this,
                Path = new PropertyPath("NetworkViewportRegion"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // The binding expression is kept because NetworkViewportRegion raises no change
            // notification; the zoom and layout handlers call UpdateTarget on it to recompute the
            // clip.
            _viewportBinding =
                BindingOperations.SetBinding(
                    this.clippingGeometry, RectangleGeometry.RectProperty, b);

            this.dragCanvas.Focus();
            // Starts with an empty selection rectangle so none is shown before a drag.
            this.SelectionRectangleInfo = new Rect(0, 0, 0, 0);
            //初始化联络线逻辑的小围棋对象和逻辑联络线

            foreach (var rt in this.Network.Items)
            {
                 RuleTriggerItemView c = new RuleTriggerItemView(rt as IRuleTriggerN);
                // Each item view gets the network reference alongside its model.
                c.Network = this.Network;
                this.itemsControl.Items.Add(c);
            }

            foreach (RuleTriggerIOConnection conn in this.Network.Connections)
            {
                ConnectionView connView = new ConnectionView(conn);
                this.connectionsControl.Items.Add(connView); ;
            }
            // self_Unloaded removes these handlers and clears the views, so a later reload
            // rebuilds the views and subscribes again, keeping one subscription per load.
            if (this.Network != null)
            {
                this.Network.Items.CollectionChanged += Items_CollectionChanged;
                this.Network.Connections.CollectionChanged += Connections_CollectionChanged;
            }
        }

        /// <summary>
        /// 联络线逻辑网络实例内的逻辑方块集合发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Items_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset are handled; Move and Replace leave the item views
            // unchanged.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var rt in e.NewItems)
                {
                    RuleTriggerItemView c = new RuleTriggerItemView (rt as IRuleTriggerN);
                    c.Network = this.Network;
                    this.itemsControl.Items.Add(c);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
             
                foreach (var rt in e.OldItems)
                {
                    // The view is found through the model's View back-reference, removed from
                    // itemsControl and disposed, and the reference is cleared so the model no
                    // longer points to a discarded view.
                    IRuleTriggerN c = rt as IRuleTriggerN;
                    object rtView = c.View;
                    this.itemsControl.Items.Remove(rtView);
                    (c?.View as RuleTriggerItemView)?.Dispose();
                    c.View = null;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // On Reset no OldItems are supplied, so the views are walked from itemsControl
                // itself, each is disposed and unlinked from its model, and then the control is
                // cleared.
                foreach (var rt in this.itemsControl.Items)
                {
                    RuleTriggerItemView conn = rt as RuleTriggerItemView;
                    (conn.Model?.View as RuleTriggerItemView)?.Dispose();
                    conn.Model.View = null;
                }
                this.itemsControl.Items.Clear();
            }
        }

        /// <summary>
        /// 联络线集合发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Connections_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Mirrors connection changes in connectionsControl, using the same Add, Remove and
            // Reset handling as the item collection.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (RuleTriggerIOConnection conn in e.NewItems)
                {
                    ConnectionView connView = new ConnectionView(conn);
                    this.connectionsControl.Items.Add(connView); ;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (RuleTriggerIOConnection conn in e.OldItems)
                {
                    // The view to remove is found through the connection's View back-reference,
                    // then disposed and unlinked.
                    var ctrl = (conn as RuleTriggerIOConnection).View as ConnectionView;
                    this.connectionsControl.Items.Remove(ctrl);
                    (conn?.View as ConnectionView)?.Dispose();
                    conn.View = null;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // Reset walks the ConnectionView list, because the event carries no removed items.
                foreach (ConnectionView conn in this.connectionsControl.Items)
                {
                    (conn.Model?.View as ConnectionView)?.Dispose();
                    conn.Model.View = null;
                }
                this.connectionsControl.Items.Clear();
            }
        }
        /// <summary>
        /// Clears both item controls and detaches the collection handlers, so the network's
        /// collections stop calling into this control after it leaves the tree.
        /// </summary>
        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            this.itemsControl.Items.Clear();
            this.connectionsControl.Items.Clear();

            this.Network.Connections.CollectionChanged -= Connections_CollectionChanged;
            this.Network.Items.CollectionChanged -= Items_CollectionChanged;
        }
        #endregion

        #region MVVM
        /// <summary>
        /// 成员变量发生改变
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName fills in the calling property's name, so setters call
            // OnPropertyChanged() with no argument.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        #endregion

        public Brush NetworkBackground
        {
            get { return (Brush)GetValue(NetworkBackgroundProperty); }
            set { SetValue(NetworkBackgroundProperty, value); }
        }

        /// <summary>
        /// Dependency property for the network background brush, defaulting to null.
        /// </summary>
        public static readonly DependencyProperty NetworkBackgroundProperty =
            DependencyProperty.Register("NetworkBackground", typeof(Brush), typeof(RuleTriggerCanvas), new PropertyMetadata(null));

        #region Cavnas 事件处理
        /// <summary>
        /// 缩放画布控件事件
        /// </summary>
        /// <param name="sender">事件接收者</param>
        /// <param name="e">e 携带缩放的相关参数</param>
        private void DragCanvas_OnZoom(object sender, ZoomEventArgs e)
        {
            // A zoom changes the content transform, so the viewport rectangle feeding the clipping
            // geometry is recomputed.
            _viewportBinding?.UpdateTarget();
        }

        /// <summary>
        /// 编辑画布内容改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContentContainer_OnLayoutUpdated(object sender, EventArgs e)
        {
            // Layout passes also cover offset changes of contentContainer, which raise no
            // notification of their own.
            _viewportBinding?.UpdateTarget();
        }

        /// <summary>
        ///  画布处理鼠标点击事件，清除选择的逻辑方块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickCanvas(object sender, MouseButtonEventArgs e)
        {
            this.Network.ClearSelecttedItems();
        }

        /// <summary>
        /// 删除或全选
        /// </summary>
        private void self_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete works only while this control itself has focus and it is not read-only; each
            // selected item is deleted from the network together with every connection on its
            // inputs and outputs.
            if (e.Key == Key.Delete && !IsReadOnly)
            {

                if (this.IsFocused)
                {
                    if (this.Network?.SelecttedItems.Count > 0)
                    {
                        foreach (var item in this.Network.SelecttedItems)
                        {
                            // An item whose Name equals CoreHelper.Map("输出") is skipped, so that
                            // block is never deleted this way.
                            if (item .Name== CoreHelper.Map("输出"))
                            {
                                continue;
                            }
                            this.Network?.DeleteItem(item);
                            foreach (IRuleTriggerIO input in item.Inputs.IOs)
                            {
                                //输入端连接列表
                                var conns = input.Connections.ToList();
                                // Iterates a ToList copy, because RemoveConnection can change the
                                // endpoint's connection list while it is walked.
                                foreach (var con in conns)
                                {
                                    this.Network.RemoveConnection(con as RuleTriggerIOConnection);
                                }
                            }
                            foreach (IRuleTriggerIO output in item.Outputs.IOs)
                            {
                                //输出端连接列表
                                var conns = output.Connections.ToList();
                                foreach (var con in conns)
                                {
                                    // Output-side connections are removed the same way, from a
                                    // copied list.
                                    this.Network.RemoveConnection(con as RuleTriggerIOConnection);
                                }
                            }
                        }
                    }
                }
            }

            else if (((Keyboard.Modifiers & ModifierKeys.Control)) == ModifierKeys.Control && e.Key == Key.A)
            {
                // Ctrl+A selects all items only while the control has focus; read-only mode does
                // not block it.
                if (this.IsFocused)
                {
                    Network.SelectAll();
                }
            }
        }

        /// <summary>
        /// 联络线逻辑窗口控件框架的鼠标按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void self_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Taking focus first lets the IsFocused checks in self_PreviewKeyDown pass after a
            // click on the canvas.
            Focus();
            // Only a single left click starts a gesture, and Shift is tested before Alt, so
            // holding both starts a rectangle selection.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1 && !IsReadOnly && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                this.dragSelectionRectangle = true;
                // Mouse capture keeps move and up events coming while the rectangle is dragged
                // past the control's edge.
                this.CaptureMouse();
                // Stored in contentContainer coordinates, the same space FinishSelectionRectangle
                // compares item positions against.
                this.rectStartPoint = e.GetPosition(contentContainer);
                SelectionRectangleInfo = new System.Windows.Rect(this.rectStartPoint, this.rectStartPoint);
            }
            else if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1 && !IsReadOnly && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                this.startDrawCutLine = true;
                // Start and end begin at the same point, giving a zero-length cut line until the
                // mouse moves.
                this.cutLineStartPoint = e.GetPosition(contentContainer);
                CutLineInfo = new PointPair(cutLineStartPoint, cutLineStartPoint);
            }
            // The press is always marked handled, even when no gesture starts.
            e.Handled = true;
        }

        /// <summary>
        /// 触发连接类型
        /// </summary>
        public event PendingConnectionEventHandler PendingConnectionTrigger;

        /// <summary>
        /// 鼠标拖动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void self_MouseMove(object sender, MouseEventArgs e)
        {
            // Only one gesture is updated per move, in the order rectangle, cut line, pending
            // connection.
            if (dragSelectionRectangle && !IsReadOnly)
            {
                Point curContentPos = e.GetPosition(this.contentContainer);
                this.SelectionRectangleInfo = new System.Windows.Rect(rectStartPoint, curContentPos);
                e.Handled = true;
            }
            else if (startDrawCutLine && !IsReadOnly)
            {
                Point curContentPos = e.GetPosition(this.contentContainer);
                CutLineInfo = new PointPair(cutLineStartPoint, curContentPos);
                // Each move launches an intersection pass, unless one is already running, that
                // sets RemoveFlag on crossed connections as a preview before anything is deleted.
                this.PendingCutLine();
                e.Handled = true;
            }
            else if (PendingConnectionStartEndpoint != null && !IsReadOnly)
            {
                // Raised on every move of a connection drag with the start endpoint; mouse up
                // raises it again with null.
                if (PendingConnectionTrigger != null)
                    PendingConnectionTrigger(this, new PendingConnectionEventArgs(PendingConnectionStartEndpoint));
                pendingMousePosition = e.GetPosition(this.contentContainer);
                // Once FinishPendingConnection has set a second endpoint, the preview stays
                // snapped to it and moving the mouse only updates pendingMousePosition.
                if (PendingConnectionSecondEndpoint == null)
                    PendingConnection();
            }
        }

        //挂起的连接的开始端点 RuleTriggerIOInput 或是 RuleTriggerIOOutput
        public IRuleTriggerIO PendingConnectionStartEndpoint { get; set; }
        //挂起的连接的结束端点 RuleTriggerIOInput 或是 RuleTriggerIOOutput
        public IRuleTriggerIO PendingConnectionSecondEndpoint { get; set; }

        /// <summary>
        /// Finishes each active gesture and resets its state, then releases capture.
        /// </summary>
        private void self_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (dragSelectionRectangle && !IsReadOnly) // in rectangle dragging mode, complete the rectangle drag selection
            {
                // Runs before the reset below, because it reads SelectionRectangleInfo.
                this.FinishSelectionRectangle();
                dragSelectionRectangle = false;
                this.SelectionRectangleInfo = new Rect(0, 0, 0, 0);
            }
            if (startDrawCutLine && !IsReadOnly)
            {
                // Runs before CutLineInfo is reset, because the intersection test reads the
                // current line.
                this.FinishCutLine();
                startDrawCutLine = false;
                CutLineInfo = new PointPair(double.MinValue, double.MinValue, 0, 0);
                // The CutLineInfo setter just set the center to the midpoint of (MinValue,
                // MinValue) and (0,0), i.e. half of MinValue, so it is put back to the initial
                // MinValue point.
                CutLineCenter = new Point(double.MinValue, double.MinValue);
            }

            if (PendingConnectionStartEndpoint != null && !IsReadOnly)
            {
                // The preview path is cleared whether or not a connection gets added.
                this.Geometry = null;
                // A connection is added only when a second endpoint was chosen and
                // ConnectionValidCheck accepted the pair.
                if (PendingConnectionStartEndpoint != null && PendingConnectionSecondEndpoint != null && connectionCheckValid)
                {
                    // The RuleTriggerIOConnection constructor takes the input first and the output
                    // second, so the endpoints are ordered the same way whichever side the drag
                    // started from.
                    if (PendingConnectionStartEndpoint is RuleTriggerIOInput input && PendingConnectionSecondEndpoint is RuleTriggerIOOutput output)

                        Network.AddConnection(new RuleTriggerIOConnection(input, output));
                    else if (PendingConnectionSecondEndpoint is RuleTriggerIOInput input1 && PendingConnectionStartEndpoint is RuleTriggerIOOutput output1)

                        Network.AddConnection(new RuleTriggerIOConnection(input1, output1));
                }
                // The preview brush is left at the valid brush; with Geometry null, nothing is
                // drawn with it.
                PendingConnectionColor = validConnectionColor;
                PendingConnectionStartEndpoint = null; // finish pending connection dragging
                Network.GetConnectionEndpoint(null);
                if (PendingConnectionTrigger != null)
                    PendingConnectionTrigger(this, new PendingConnectionEventArgs(null));
                // Both endpoints end up null, so the next move no longer draws a preview.
                PendingConnectionSecondEndpoint = null;
            }
            // Releasing capture after every mouse up matches the CaptureMouse call of the
            // rectangle gesture.
            ReleaseMouseCapture();
            e.Handled = true;
        }
        #endregion

        #region RuleTrigger
        /// <summary>
        /// 逻辑方块激活
        /// </summary>
        public void RuleTriggerItemSelectted(RuleTriggerItemView itemView)
        {
            //添加新的选择项目
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // With Ctrl held, the clicked block is added to the current selection; otherwise
                // the selection is replaced by it alone.
                this.Network.SelecttedItemsAdd(itemView.Model);
            }
            //重置选择项目
            else
            {
                this.Network.SelecttedItemsClear();
                this.Network.SelecttedItemsAdd(itemView.Model);
            }
            // The model is flagged as selected in both branches.
            itemView.Model.IsSelectted = true;
        }

        /// <summary>
        /// 移动逻辑方块坐标
        /// </summary>
        /// <param name="vecotr"></param>
        public void MoveRuleTriggerItem(Vector vecotr)
        {
        }
        #endregion
        /// <summary>
        /// 联络线逻辑有效性检测
        /// </summary>
        /// <param name="e1"></param>
        /// <param name="e2"></param>
        /// <returns></returns>
        public static bool ConnectionValidCheck(IRuleTriggerIO e1, IRuleTriggerIO e2)
        {
            //双端类型关系检测
            if (e1.Direction == e2.Direction)
                return false;

            //归属相同
            if (e1.Parent == e2.Parent)
                return false;

            //联络线的输出端
            IRuleTriggerIO outEndpoint = e1.Direction == RuleTriggerIODirection.Output ? e1 : e2;
            //联络线的输入端
            IRuleTriggerIO inEndpoint = e1.Direction == RuleTriggerIODirection.Input ? e1 : e2;
            // The pair is valid only if the endpoints differ in direction and belong to different
            // parents: an output of block A to an input of block B passes, while two inputs, or an
            // input and output of the same block, fail.
            return true;
        }

        #region 联络线 drag 处理
        /// <summary>
        /// 联络线开始连接状态
        /// </summary>
        public void PendingConnection()
        {
            // With a second endpoint, the curve is drawn between the two endpoint views, colored
            // by the last validity check; without one, it runs from the start endpoint to the last
            // mouse position in the normal brush. Endpoint views are cast to RuleTriggerIOView for
            // their Position.
            if (PendingConnectionStartEndpoint != null && !IsReadOnly)
            {
                //二次端点不为空时
                if (PendingConnectionSecondEndpoint != null)
                {
                    if (connectionCheckValid)
                    {
                        PendingConnectionColor = validConnectionColor;
                    }
                    else
                    {
                        PendingConnectionColor = invalidConnectionColor;
                    }
                    this.Geometry = ConnectionView.BuildSmoothBezier((PendingConnectionStartEndpoint.View as RuleTriggerIOView).Position, PendingConnectionStartEndpoint.Direction,
                        (PendingConnectionSecondEndpoint.View as RuleTriggerIOView).Position, PendingConnectionSecondEndpoint.Direction);
                }
                else
                {
                    this.Geometry = ConnectionView.BuildSmoothBezier((PendingConnectionStartEndpoint.View as RuleTriggerIOView).Position, PendingConnectionStartEndpoint.Direction,
                        pendingMousePosition);
                    PendingConnectionColor = normalConnectionColor;
                }
            }
            else
            {
                PendingConnectionColor = normalConnectionColor;
            }
        }

        /// <summary>
        /// 重置挂起的联络线的一端为指定的接口IO
        /// </summary>
        /// <param name="secondEndpoint">新的的端点</param>
        public void FinishPendingConnection(IRuleTriggerIO secondEndpoint)
        {
            // Snaps the preview to secondEndpoint, stores the validity that mouse up relies on,
            // and recolors the preview; nothing is connected until mouse up.
            if (PendingConnectionStartEndpoint != null && !IsReadOnly)
            {
                PendingConnectionSecondEndpoint = secondEndpoint;
                connectionCheckValid = ConnectionValidCheck(PendingConnectionStartEndpoint, secondEndpoint);
                Geometry = ConnectionView.BuildSmoothBezier((PendingConnectionStartEndpoint.View as RuleTriggerIOView).Position, PendingConnectionStartEndpoint.Direction,
                    (PendingConnectionSecondEndpoint.View as RuleTriggerIOView).Position, PendingConnectionSecondEndpoint.Direction);
                if (connectionCheckValid)
                    PendingConnectionColor = validConnectionColor;
                else
                {
                    PendingConnectionColor = invalidConnectionColor;
                }
            }
            else
            {
                PendingConnectionColor = normalConnectionColor;
            }
        }

        /// <summary>
        /// 寻找剪切线和联络线是否交截
        /// </summary>
        private void FindIntersectingConnectionsProcess()
        {
            // Works on a ToList snapshot of the connections.
            var connections = this.Network.Connections.ToList();
            foreach (var connection in connections)
            {
                // Each connection's curve is rebuilt from its endpoint positions with the same
                // BuildSmoothBezier used for drawing, so the test matches what is shown.
                PathGeometry conGeom = ConnectionView.BuildSmoothBezier((connection.Input.View as RuleTriggerIOView).Position, connection.Input.Direction,
                        (connection.Output.View as RuleTriggerIOView).Position, connection.Output.Direction);
                LineGeometry cutLineGeom = new LineGeometry(CutLineInfo.StartPoint, CutLineInfo.EndPoint);
                // Any intersection point at all marks the connection; Any stops after the first
                // region found.
                bool hasIntersections = RuleTriggerCanvas.GetIntersectionPoints(conGeom, cutLineGeom).Any();
                (connection.View as ConnectionView).RemoveFlag = hasIntersections;

            }
        }

        /// <summary>
        /// Runs the intersection pass on a thread-pool task whose result is discarded; while the
        /// flag is set, further mouse moves start no new pass, so fast dragging does not queue
        /// work.
        /// </summary>
        public void PendingCutLine()
        {
            if (FindIntersectingConnectionsProcessFlag == false &&!IsReadOnly)
            { 
                _ = System.Threading.Tasks.Task.Run(() =>
                   {
                       // The flag is set inside the task and cleared when the pass returns.
                       FindIntersectingConnectionsProcessFlag = true;
                       FindIntersectingConnectionsProcess();
                       FindIntersectingConnectionsProcessFlag = false;
                   });
            }
        }
        /// <summary>
        /// 完成选择矩形
        /// </summary>
        public void FinishSelectionRectangle()
        {
           // Every item is tested against one copy of the rectangle.
           var rect = SelectionRectangleInfo;
            // The previous selection is cleared first, so only items inside the rectangle end up
            // selected.
            this.Network?.ClearSelecttedItems();
            foreach (var obj in this.itemsControl.Items)
            {
               RuleTriggerItemView ctrl = (RuleTriggerItemView)obj;

               // An item's bounds are its model position plus the view's rendered size, and it is
               // selected only when fully contained: rect (0,0,200,200) holds an item at (150,150)
               // sized 40x40, but not one sized 60x60.
               Rect f = new Rect(ctrl.Model.Position, new Size(ctrl.ActualWidth, ctrl.ActualHeight));

                if (rect.Contains(f))
                {
                    this.Network?.AddSelecttedItem(ctrl.Model);
                }
            }
        }

        /// <summary>
        /// Lazy iterator: nothing is computed until it is enumerated, and each enumeration redoes
        /// the tests and resets RemoveFlag on every connection.
        /// </summary>
        private IEnumerable<(RuleTriggerIOConnection, bool)> FindIntersectingConnections()
        {
            var connections = this.Network.Connections.ToList();
            foreach (var connection in connections)
            {
                PathGeometry conGeom = ConnectionView.BuildSmoothBezier((connection.Input.View as RuleTriggerIOView).Position, connection.Input.Direction,
                        (connection.Output.View as RuleTriggerIOView).Position, connection.Output.Direction);
                LineGeometry cutLineGeom = new LineGeometry(CutLineInfo.StartPoint, CutLineInfo.EndPoint);
                bool hasIntersections = RuleTriggerCanvas.GetIntersectionPoints(conGeom, cutLineGeom).Any();
                (connection.View as ConnectionView).RemoveFlag = hasIntersections;
                yield return (connection, hasIntersections);
            }
        }

        public void FinishCutLine()
        {
            this.pendingCutlines = FindIntersectingConnections();
            // ToList enumerates the lazy sequence once and fixes the list to drop, so removing
            // connections inside the loop does not disturb it; pendingCutlines keeps the lazy
            // sequence itself.
            var drop = pendingCutlines.Where(x => x.Item2 == true).ToList();
            // For each crossed connection, its view is disposed, the connection is removed from
            // the network and its View reference is cleared.
            foreach (var cl in drop)
            {
                (cl.Item1?.View as ConnectionView).Dispose();
                this.Network.RemoveConnection(cl.Item1);
                cl.Item1.View = null;
            }
        }

        #endregion
        /// <summary>
        /// 获得一个几何体图形与另一个图形相交的点
        /// </summary>
        /// <param name="g1"></param>
        /// <param name="g2"></param>
        /// <returns></returns>
        public static IEnumerable<Point> GetIntersectionPoints(Geometry g1, Geometry g2)
        {
            // Both shapes are widened with a 1-pixel pen into filled outlines, because a bare line
            // or curve has no area for an Intersect combine to act on.
            var og1 = g1.GetWidenedPathGeometry(new Pen(Brushes.Black, 1.0));
            var og2 = g2.GetWidenedPathGeometry(new Pen(Brushes.Black, 1.0));

            // The combined geometry is the area where the two widened outlines overlap.
            var cg = new CombinedGeometry(GeometryCombineMode.Intersect, og1, og2);
            //提取几何图形中的每一个图形元素
            var pg = cg.GetFlattenedPathGeometry();

            // Each flattened figure is one overlap region, and the center of its bounding box is
            // returned as its point, e.g. bounds (10,20,4,2) give (12,21). The method is an
            // iterator, so callers using Any stop after the first region.
            foreach (var figure in pg.Figures)
            {
                var fig = new PathGeometry(new PathFigure[] { figure }).Bounds;
                yield return new Point(fig.Left + fig.Width / 2, fig.Top + fig.Height / 2);
            }
        } 

    }
}
