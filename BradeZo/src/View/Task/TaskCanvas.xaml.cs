/*
 * Hosts the editing surface for a task network. It keeps item and connection views in step with
 * the network's collections and turns mouse and keyboard gestures into network edits. Loading
 * builds views for existing items and connections and subscribes to collection changes; unloading
 * clears the views and unsubscribes. A left press picks a gesture by modifier (Alt drags a
 * selection rectangle, Shift draws a cut line), mouse moves update it, and release applies it by
 * selecting fully enclosed items or removing connections whose curves cross the line. Pending
 * connections start from an endpoint that callers set, are previewed as a bezier Geometry coloured
 * by ConnectionValidCheck, and are added on release when a valid second endpoint was reported
 * through FinishPendingConnection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BradeZo.View.Task
{
    /// <summary>
    /// TaskCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class TaskCanvas : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Segment used for the cut line; Center gives the midpoint, e.g. (0,0) and (10,4) give
        /// (5,2).
        /// </summary>
        public struct PointPair
        {
            public Point StartPoint { get; set; }
            public Point EndPoint { get; set; }
            public Point Center() 
            {
                return new Point((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
            }
            public PointPair(Point startPoint, Point endPoint) 
            {
                StartPoint = startPoint;
                EndPoint = endPoint;
            }
            public PointPair(double spx,double spy,double epx,double epy) 
            {
                StartPoint = new Point(spx, spy);
                EndPoint = new Point(epx, epy);
            }
        }

        /// <summary>
        /// Holds the preview curve of the pending connection; self_MouseUp sets it to null to hide
        /// the preview.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register(
              nameof(Geometry),
              typeof(Geometry),
              typeof(TaskCanvas));

        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        /// <summary>
        /// Rectangle shown while Alt-dragging; it raises PropertyChanged so bindings redraw it, and
        /// release resets it to an empty rect at (0,0).
        /// </summary>
        public Rect SelectionRectangleInfo
        {
            get { return _selectionRectangleInfo; }
            set
            {
                _selectionRectangleInfo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting the cut line also recomputes CutLineCenter, so both change notifications fire on
        /// each mouse move.
        /// </summary>
        public PointPair CutLineInfo
        {
            get { return _cutLineInfo; }
            set
            {
                _cutLineInfo = value;
                CutLineCenter = _cutLineInfo.Center();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Midpoint of the cut line with its own change notification; normally derived by the
        /// CutLineInfo setter.
        /// </summary>
        public Point CutLineCenter
        {
            get { return _curlineCenter; }
            set
            {
                _curlineCenter = value;
                OnPropertyChanged();
            }
        }

        

        private Rect _selectionRectangleInfo = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Idle value with the start far off-canvas; the field initializer bypasses the setter, so
        /// CutLineCenter is initialised separately below.
        /// </summary>
        private PointPair _cutLineInfo = new PointPair(double.MinValue, double.MinValue, 0, 0);

        private Point _curlineCenter = new Point(double.MinValue, double.MinValue);

        /// <summary>
        /// Visible part of the content in content-container coordinates, bound to the clipping
        /// geometry in self_Loaded.
        /// </summary>
        public Rect NetworkViewportRegion
        {
            get
            {
                double left = Canvas.GetLeft(contentContainer);
                // An unset Canvas.Left is NaN, which is treated as 0 so the rectangle stays
                // finite.
                if (double.IsNaN(left))
                {
                    left = 0;
                }

                double top = Canvas.GetTop(contentContainer);
                if (double.IsNaN(top))
                {
                    top = 0;
                }

                // With a scale transform the offsets alone would ignore zoom, so the grid's bounds
                // are mapped into the container's space. Otherwise an offset of (left, top) shows
                // the region starting at (-left, -top), e.g. left=-200, top=50 gives a rect at
                // (200,-50) of the grid's size.
                if (contentContainer.RenderTransform is ScaleTransform)
                {
                    GeneralTransform transform = mainGrid.TransformToDescendant(contentContainer);
                    return transform.TransformBounds(new Rect(0, 0, mainGrid.ActualWidth, mainGrid.ActualHeight));
                }
                else
                    return new Rect((-1) * left, (-1 * top), mainGrid.ActualWidth, mainGrid.ActualHeight); // drag左上角是(0,0)  
            }
        }

        
        /// <summary>
        /// When true, mouse gestures, pending connections and Delete are ignored; Ctrl+A and
        /// clearing the selection by clicking still work.
        /// </summary>
        public bool IsReadOnly { get; set; } = false;

       

        /// <summary>
        /// Kept so the zoom and layout handlers can force the clip rectangle to re-read
        /// NetworkViewportRegion, which raises no change notification of its own.
        /// </summary>
        private BindingExpressionBase _viewportBinding;

        // Represents the state of the custom drag and drop operation.
        private Point cutLineStartPoint = new Point();
        /// <summary>
        /// True from a Shift+left press until the mouse is released.
        /// </summary>
        private bool startDrawCutLine = false;


        // Drag Selection
        private bool dragSelectionRectangle = false;
        /// <summary>
        /// Content-space corner where the Alt-drag started; it stays fixed while the opposite
        /// corner follows the pointer.
        /// </summary>
        private Point rectStartPoint;

        #region Pending Connection Colors
        /// <summary>
        /// Starts neutral; PendingConnection and FinishPendingConnection switch it between the
        /// normal, valid and invalid brushes.
        /// </summary>
        Brush pendingConnectionColor = normalConnectionColor;
        public Brush PendingConnectionColor
        {
            get
            {
                return pendingConnectionColor;
            }
            set
            {
                pendingConnectionColor = value;
                OnPropertyChanged();
            }
        }
        #endregion

        // Pending Connections
        private Point pendingMousePosition = new Point();
        #region Pending Connection StartPoint and Endpoint Properties
        /// <summary>
        /// The port a connection drag started from; while it is non-null, mouse moves preview a
        /// connection from it.
        /// </summary>
        public Model.Interface.ITaskIO PendingConnectionStartEndpoint { get; set; }
        /// <summary>
        /// Port reported by FinishPendingConnection; while set, the preview stays between both
        /// ports instead of following the mouse.
        /// </summary>
        public Model.Interface.ITaskIO PendingConnectionSecondEndpoint { get; set; }
        /// <summary>
        /// Result of ConnectionValidCheck for the second endpoint; self_MouseUp reads it to decide
        /// whether a connection is added.
        /// </summary>
        private bool connectionCheckValid = false;

        public Model.TaskInfo.NetWork Network { get; set; }
        #endregion

        #region Brush Colors
        /// <summary>
        /// Shared brushes for the pending connection preview: normal while following the mouse,
        /// valid and invalid once a second endpoint is known.
        /// </summary>
        static Brush normalConnectionColor = Viewer.View.CoreHelper.ToBrush("#f0f0f0");
        static Brush validConnectionColor = Viewer.View.CoreHelper.ToBrush("#50ff00");
        static Brush invalidConnectionColor = Viewer.View.CoreHelper.ToBrush("#ff0000");
        #endregion

        public TaskCanvas()
        {
            InitializeComponent();
        }



        #region Event Handlers
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // OneWay binding of the clip rectangle to NetworkViewportRegion; as that property
            // never notifies, the stored expression is refreshed by hand from the zoom and layout
            // handlers.
            Binding binding = new Binding
            {
                Source = this,
                Path = new PropertyPath(nameof(NetworkViewportRegion)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            _viewportBinding = BindingOperations.SetBinding(
                clippingGeometry,
                RectangleGeometry.RectProperty,
                binding);

            dragCanvas.Focus();

            SelectionRectangleInfo = new Rect(0,0,0,0);

            // Views are built for the items and connections already in the network, since
            // self_Unloaded clears them; items first, as a connection view reads its ports' views.
            foreach (var i in Network.Items)
            {
                var itemView = new TaskItemView(i);
                itemView.Network = Network;
                itemsControl.Items.Add(itemView);
            }
            foreach (var i in Network.Connections)
                connectionsControl.Items.Add(new ConnectionView(i, Network));

            // Later additions and removals flow through these handlers; self_Unloaded detaches
            // them, so a reload does not subscribe twice.
            Network.Items.CollectionChanged += Items_CollectionChanged;
            Network.Connections.CollectionChanged += Connections_CollectionChanged;
        }
        /// <summary>
        /// Mirrors network item changes into itemsControl: Add creates a view per item, Remove and
        /// Reset take views out, dispose them and clear the model's View link. Replace and Move
        /// actions are not handled.
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var i in e.NewItems)
                {
                    var itemView = new TaskItemView(i as Model.TaskInfo.TaskItem);
                    itemView.Network = Network;// 镜像
                    itemsControl.Items.Add(itemView);
                }

            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var i in e.OldItems)
                {
                    var a = i as Model.TaskInfo.TaskItem;
                    // The removed item's view is found through the model's View reference, so that
                    // reference must point at the view shown in itemsControl.
                    var itemView = a.View;
                    itemsControl.Items.Remove(itemView);


                    (a?.View as TaskItemView)?.Dispose();
                    a.View = null;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {

                // Reset supplies no old items, so the views still in itemsControl are walked to
                // dispose each one and unlink its model before clearing.
                foreach (var i in itemsControl.Items)
                {
                    var a = i as TaskItemView;
                    (a.Model?.View as TaskItemView)?.Dispose();
                    a.Model.View = null;
                }

                itemsControl.Items.Clear();




            }

        }

        /// <summary>
        /// Same mirroring as Items_CollectionChanged, for connections and connectionsControl.
        /// </summary>
        private void Connections_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var i in e.NewItems)
                {
                    var connectionView = new ConnectionView(i as Model.TaskInfo.TaskIOConnection, Network);
                    connectionsControl.Items.Add(connectionView);
                }

            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var i in e.OldItems)
                {
                    var a = i as Model.TaskInfo.TaskIOConnection;
                    var connectionView = a.View as ConnectionView;
                    connectionsControl.Items.Remove(connectionView);

                    (a?.View as ConnectionView)?.Dispose();
                    a.View = null;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                
                // Reset supplies no old items, so the shown connection views are disposed and
                // unlinked before the list is cleared.
                foreach (var i in connectionsControl.Items)
                { 
                    var a = i as ConnectionView;
                    (a.Model?.View as ConnectionView)?.Dispose();
                    a.Model.View = null;
                }

                connectionsControl.Items.Clear();
            } 

        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            // The views unload and dispose themselves; self_Loaded builds them again.
            itemsControl.Items.Clear();
            connectionsControl.Items.Clear();
            // Detaching pairs with the subscription in self_Loaded, so each load starts with
            // exactly one handler per collection.
            Network.Connections.CollectionChanged -= Connections_CollectionChanged;
            Network.Items.CollectionChanged -= Items_CollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Background brush for the network area, null by default.
        /// </summary>
        public static readonly DependencyProperty NetworkBackgroundProperty = DependencyProperty.Register(
            nameof(NetworkBackground),
            typeof(Brush),
            typeof(TaskCanvas),
            new PropertyMetadata(null));

        public Brush NetworkBackground
        {
            get { return (Brush)GetValue(NetworkBackgroundProperty); }
            set { SetValue(NetworkBackgroundProperty, value); }
        }


        /// <summary>
        /// Zooming changes NetworkViewportRegion without a notification, so the clip binding is
        /// re-evaluated here.
        /// </summary>
        private void DragCanvas_OnZoom(object sender, BradeZo.Dispatch.LowCode.Controls.ZoomEventArgs e)
        {
            _viewportBinding?.UpdateTarget();
        }

        /// <summary>
        /// Any layout change of the container can move or resize the visible region, so the clip
        /// binding is re-evaluated each time.
        /// </summary>
        private void ContentContainer_OnLayoutUpdated(object sender, EventArgs e)
        {
            _viewportBinding?.UpdateTarget();
        }


        #endregion

        #region Canvas Events
        /// <summary>
        /// A click on the empty canvas clears the network's selection.
        /// </summary>
        private void OnClickCanvas(object sender, MouseButtonEventArgs e)
        {
            Network.ClearSelecttedItems(); 

        }
        #endregion

        #region Global Events
        /// <summary>
        /// Delete removes each selected item and then every connection on its inputs and outputs;
        /// Ctrl+A selects all. Both act only while the canvas itself holds keyboard focus, which
        /// self_MouseDown gives it.
        /// </summary>
        private void self_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && !IsReadOnly)
            {
                if (this.IsFocused)
                {
                    if (Network?.SelecttedItems.Count > 0)
                    {
                        foreach (var selectedItem in Network.SelecttedItems)
                        {
                            Network?.DeleteItem(selectedItem);
                            // Remove connections

                            foreach (var input in selectedItem.Inputs.IOs)
                            {
                                // A snapshot is taken so the removals below do not alter the
                                // collection being enumerated.
                                var connections = input.Connections.ToList();
                                foreach (var con in connections)
                                {
                                    Network.RemoveConnection(con as Model.TaskInfo.TaskIOConnection);
                                }
                            }

                            foreach (var output in selectedItem.Outputs.IOs)
                            {
                                var connections = output.Connections.ToList();
                                foreach (var con in connections)
                                {
                                    Network.RemoveConnection(con as Model.TaskInfo.TaskIOConnection);
                                }
                            }


                        }
                    }
                }

            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
            {
                if (this.IsFocused)
                {
                    Network.SelectAll();
                }

            }
        }


        #endregion

        #region TaskCanvas events

        /// <summary>
        /// Focusing on every press lets Delete and Ctrl+A, which test this.IsFocused, work after
        /// any click. Alt is checked first, so Alt wins over Shift when both are held.
        /// </summary>
        private void self_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();

            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1 && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt && !IsReadOnly)
            {
                dragSelectionRectangle = true;
                // Capture keeps move and up events arriving even if the pointer leaves the canvas;
                // self_MouseUp releases it.
                this.CaptureMouse();

                // Position of the rectangle
                rectStartPoint = e.GetPosition(contentContainer);
                // Starts as a zero-size rect at the press point.
                SelectionRectangleInfo = new Rect(rectStartPoint, rectStartPoint);
            }
            else if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1 && !IsReadOnly && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                
                startDrawCutLine = true;
                cutLineStartPoint = e.GetPosition(contentContainer);
                // Zero-length line at the press point until the first move.
                CutLineInfo = new PointPair(cutLineStartPoint, cutLineStartPoint);
            }
            // Marked handled for every press, so it does not bubble further.
            e.Handled = true;
        }

        public event Model.TaskInfo.Global.PendingConnectionEventHandler PendingConnectionTrigger;

        /// <summary>
        /// Only one gesture updates per move, checked in order: selection rectangle, cut line, then
        /// pending connection.
        /// </summary>
        private void self_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragSelectionRectangle && !IsReadOnly)
            {
                // Mouse is currently being dragged (so draw the drag-select rectangle)
                Point curPoint = e.GetPosition(contentContainer);

                // Rect orders its two corners, so dragging from (100,100) to (40,60) gives X=40,
                // Y=60, width 60, height 40.
                SelectionRectangleInfo = new Rect(rectStartPoint, curPoint);// 方向无关

                e.Handled = true;
            }
            else if(startDrawCutLine && !IsReadOnly)
            {
                Point curPoint = e.GetPosition(contentContainer);
                CutLineInfo = new PointPair(cutLineStartPoint, curPoint);
                // Marks the connections the current line crosses, on a background task.
                PendingCutLine();
                e.Handled = true;
            }
            else if (PendingConnectionStartEndpoint != null && !IsReadOnly)
            {
                // Create a pending connection
                if (PendingConnectionTrigger != null) PendingConnectionTrigger(this, new Model.TaskInfo.PendingConnectionEventArgs(PendingConnectionStartEndpoint));
                // Saved for PendingConnection, which draws the preview to this point while no
                // second endpoint is set.
                pendingMousePosition = e.GetPosition(contentContainer);
                // Once a second endpoint is set, the preview stays fixed between the two ports and
                // is not redrawn here.
                if (PendingConnectionSecondEndpoint == null) PendingConnection();
            }
        }

        /// <summary>
        /// Unlike self_MouseMove, each gesture block runs on its own test, finishing and resetting
        /// its state.
        /// </summary>
        private void self_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (dragSelectionRectangle && !IsReadOnly)
            {
                FinishSelectionRectangle();

                dragSelectionRectangle = false;
                // An empty rect hides the selection box.
                SelectionRectangleInfo = new Rect(0, 0, 0, 0);
            }



            if (startDrawCutLine && !IsReadOnly)
            {
                // Runs before CutLineInfo is reset below, since the crossing test reads the
                // current line.
                FinishCutLine();
                startDrawCutLine = false;

                CutLineInfo = new PointPair(double.MinValue, double.MinValue, 0, 0);
                // Overrides the center the CutLineInfo setter just derived, (MinValue/2,
                // MinValue/2), so the idle center matches the initial field value.
                CutLineCenter = new Point(double.MinValue, double.MinValue);
            }

            if (PendingConnectionStartEndpoint != null && !IsReadOnly)
            {
                // Check if finished pending connection along valid path
                Geometry = null;
                // A connection is added only when a second endpoint was reported and passed
                // ConnectionValidCheck; the connection constructor takes the input first, so the
                // two branches order the endpoints by type.
                if (PendingConnectionStartEndpoint != null && PendingConnectionSecondEndpoint != null && connectionCheckValid)
                {

                    if (PendingConnectionStartEndpoint is Model.TaskInfo.TaskIOInput && PendingConnectionSecondEndpoint is Model.TaskInfo.TaskIOOutput)
                        Network.AddConnection(new Model.TaskInfo.TaskIOConnection(PendingConnectionStartEndpoint as Model.TaskInfo.TaskIOInput, PendingConnectionSecondEndpoint as Model.TaskInfo.TaskIOOutput));
                    else if (PendingConnectionSecondEndpoint is Model.TaskInfo.TaskIOInput && PendingConnectionStartEndpoint is Model.TaskInfo.TaskIOOutput)
                        Network.AddConnection(new Model.TaskInfo.TaskIOConnection(PendingConnectionSecondEndpoint as Model.TaskInfo.TaskIOInput, PendingConnectionStartEndpoint as Model.TaskInfo.TaskIOOutput));
                }
                // After release the preview brush is left at the valid colour whatever the
                // outcome.
                PendingConnectionColor = validConnectionColor;
                PendingConnectionStartEndpoint = null;
                Network.GetConnectionEndpoint(null);
                if (PendingConnectionTrigger != null) PendingConnectionTrigger(this, new Model.TaskInfo.PendingConnectionEventArgs(null));
                PendingConnectionSecondEndpoint = null;

            }

            // Ends any capture taken in self_MouseDown.
            this.ReleaseMouseCapture();
            e.Handled = true;
        }
        #endregion

        #region TaskItem Functions
        // 将item涂黑并告诉item我被选中了
        public void TaskItemSelectted(TaskItemView itemView)
        {
            // Ctrl adds the item to the selection; otherwise the selection is replaced by this
            // item alone.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Network.SelecttedItemsAdd(itemView.Model);
            } 
            else
            {
                Network.SelecttedItemsClear();
                Network.SelecttedItemsAdd(itemView.Model);
            }

            // The model's own flag is set in both branches, after the network's selection list
            // changes.
            itemView.Model.IsSelectted = true;
        }

        public void MoveTaskItem(Vector vecotr)
        {
        }
        #endregion

        #region Connections Functions

        // 判断连接合法
        public static bool ConnectionValidCheck(Model.Interface.ITaskIO e1, Model.Interface.ITaskIO e2) 
        {
            // Endpoints must face opposite directions and belong to different parents; e.g. two
            // inputs, or an output wired to an input on the same item, are rejected.
            if (e1.Direction == e2.Direction) return false;
            else if (e1.Parent == e2.Parent) return false;
            return true;
        }
        
        /// <summary>
        /// Rebuilds the preview: between both ports, coloured by the stored validity, when a second
        /// endpoint is set; otherwise from the start port to the last mouse position in the normal
        /// colour.
        /// </summary>
        public void PendingConnection()
        {
            if (PendingConnectionStartEndpoint != null && !IsReadOnly)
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
                    }
                    // Positions come from the ports' views, so both endpoints must have a view
                    // implementing ITaskIOView at this point.
                    Geometry = ConnectionView.BuildSmoothBezier( (PendingConnectionStartEndpoint.View as Model.TaskInfo.ITaskIOView).Position, PendingConnectionStartEndpoint.Direction, 
                                                                 (PendingConnectionSecondEndpoint.View as Model.TaskInfo.ITaskIOView).Position,PendingConnectionSecondEndpoint.Direction);
                }
                else
                {
                    Geometry = ConnectionView.BuildSmoothBezier((PendingConnectionStartEndpoint.View as Model.TaskInfo.ITaskIOView).Position, PendingConnectionStartEndpoint.Direction, pendingMousePosition);
                    PendingConnectionColor = normalConnectionColor;
                }
            }
            else
            {
                PendingConnectionColor = normalConnectionColor;
            }
        }

        /// <summary>
        /// Called with a port as the second endpoint; it stores it, records its validity for
        /// self_MouseUp and redraws the preview between the two ports. Without a start endpoint, or
        /// when read-only, it only resets the colour.
        /// </summary>
        public void FinishPendingConnection(Model.Interface.ITaskIO secondEndpoint)
        {
            if (PendingConnectionStartEndpoint != null && !IsReadOnly)
            {
                // Assign the final result of the connection
                PendingConnectionSecondEndpoint = secondEndpoint;

                // Check if the pending connection is valid using the connection validator
                connectionCheckValid = ConnectionValidCheck(PendingConnectionStartEndpoint, secondEndpoint);

                Geometry = ConnectionView.BuildSmoothBezier((PendingConnectionStartEndpoint.View as Model.TaskInfo.ITaskIOView).Position, PendingConnectionStartEndpoint.Direction, (PendingConnectionSecondEndpoint.View as Model.TaskInfo.ITaskIOView).Position, PendingConnectionSecondEndpoint.Direction);

                if (connectionCheckValid) PendingConnectionColor = validConnectionColor;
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
        #endregion

        /// <summary>
        /// Sets each connection view's RemoveFlag to whether its curve crosses the current cut
        /// line; PendingCutLine runs this on a background task.
        /// </summary>
        private void FindIntersectingConnectionsProcess()
        {
            var connections = Network.Connections.ToList();

            foreach (var connection in connections)
            {
                // The curve is rebuilt from the port positions with the same builder used for the
                // preview, not read from the rendered path.
                var conGeom = ConnectionView.BuildSmoothBezier((connection.Input.View as TaskIOView).Position, connection.Input.Direction, (connection.Output.View as TaskIOView).Position, connection.Output.Direction);
                var cutLineGeom = new LineGeometry(CutLineInfo.StartPoint, CutLineInfo.EndPoint); //use cutline
                // Any overlap of the widened shapes counts as a crossing.
                bool hasIntersections = GetIntersectionPoints(conGeom, cutLineGeom).Any();
                (connection.View as ConnectionView).RemoveFlag = hasIntersections;
            }
        }

        /// <summary>
        /// The flag skips new runs while one is underway, so marks can lag the pointer;
        /// FinishCutLine tests again on release with the final line.
        /// </summary>
        public void PendingCutLine()
        {
            if(!FindIntersectingConnectionsProcessFlag && !IsReadOnly)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    FindIntersectingConnectionsProcessFlag = true;
                    FindIntersectingConnectionsProcess();
                    FindIntersectingConnectionsProcessFlag = false;
                });
            }
        }

        /// <summary>
        /// Replaces the selection with items whose whole bounds, from model position and rendered
        /// size, lie inside the rectangle; partly covered items are left out. E.g. rect
        /// (0,0,200,200) selects an item at (50,50) sized 100x80 but not one at (150,50) of the
        /// same size.
        /// </summary>
        public void FinishSelectionRectangle() 
        {

            Rect rect = SelectionRectangleInfo;

            Network?.ClearSelecttedItems();

            foreach (var item in itemsControl.Items) 
            {
                TaskItemView i = (item as TaskItemView);
                Rect targetRect = new Rect(i.Model.Position, new Size(i.ActualWidth, i.ActualHeight));

                if (rect.Contains(targetRect))
                {
                    Network?.AddSelecttedItem(i.Model);
                }
            }

        }

        /// <summary>
        /// Holds the lazy result sequence from the last FinishCutLine call.
        /// </summary>
        IEnumerable<(Model.TaskInfo.TaskIOConnection connection, bool hasIntersections)> pendingCutlines = null;
        /// <summary>
        /// Set while a background crossing test runs; PendingCutLine checks it before starting
        /// another.
        /// </summary>
        private bool FindIntersectingConnectionsProcessFlag = false;

        /// <summary>
        /// Same test as FindIntersectingConnectionsProcess, but lazy: each connection and its
        /// result are yielded as the sequence is enumerated.
        /// </summary>
        private IEnumerable<(Model.TaskInfo.TaskIOConnection connection, bool hasIntersections)> FindIntersectingConnections()
        {
            var connections = Network.Connections.ToList();

            foreach (var connection in connections)
            {
                var conGeom = ConnectionView.BuildSmoothBezier((connection.Input.View as TaskIOView).Position, connection.Input.Direction, (connection.Output.View as TaskIOView).Position, connection.Output.Direction);
                var cutLineGeom = new LineGeometry(CutLineInfo.StartPoint, CutLineInfo.EndPoint); //use cutline
                bool hasIntersections = GetIntersectionPoints(conGeom, cutLineGeom).Any();
                (connection.View as ConnectionView).RemoveFlag = hasIntersections;
                yield return (connection, hasIntersections);
            }
        }

        /// <summary>
        /// Runs the crossing test on the calling thread with the final cut line, then disposes and
        /// removes every crossing connection. ToList forces the whole scan before any removal, so
        /// the network changes only after all results are known.
        /// </summary>
        public void FinishCutLine() 
        {
            pendingCutlines = FindIntersectingConnections();
            var targetConnections = pendingCutlines.Where(x => x.hasIntersections == true).ToList();
            foreach (var i in targetConnections)
            {
                (i.connection?.View as ConnectionView).Dispose();
                Network.RemoveConnection(i.connection);
                i.connection.View = null;
            }
        }

        // 得到多图形的相交点
        public static IEnumerable<Point> GetIntersectionPoints(Geometry g1, Geometry g2)
        {
            // Both shapes are widened into outlines one unit wide, since a bare line and curve
            // have no area to intersect.
            Geometry og1 = g1.GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
            Geometry og2 = g2.GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
            // The overlap of the outlines is flattened into straight segments; each separate
            // overlap becomes its own figure.
            CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Intersect, og1, og2);
            PathGeometry pg = cg.GetFlattenedPathGeometry();
            foreach (System.Windows.Media.PathFigure figure in pg.Figures)
            {
                Rect fig = new PathGeometry(new PathFigure[] { figure }).Bounds;
                // Each overlap region is reported as the centre of its bounds, e.g. bounds at
                // (10,20) sized 2x4 give (11,22).
                yield return new Point(fig.Left + fig.Width / 2, fig.Top + fig.Height / 2);
            }
        }
    }
}
