/*
 * Preview of a Network. LoadModel builds a LowCodeControl for each node and a Bezier or polyline
 * view for each connection, creating each with a true second argument, and sizes the control to
 * the bounding box of the node positions. CollectionChanged handlers on the network's Nodes and
 * Connections keep those view lists in step afterwards. The visible region of the content is
 * exposed as NetworkViewportRegion and copied into a clipping geometry whenever zoom or layout
 * changes. Unloading drops the collection subscriptions, and the next Loaded rebuilds everything
 * from the current network.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// NetworkViewPrev.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkViewPrev : UserControl, INotifyPropertyChanged
    {
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty NetworkBackgroundProperty =  DependencyProperty.Register("NetworkBackground", typeof(System.Windows.Media.Brush), typeof(NetworkViewPrev));
        public Brush NetworkBackground
        {
            get => (Brush)GetValue(NetworkBackgroundProperty);
            set => SetValue(NetworkBackgroundProperty, value);
        }

        /// <summary>
        /// Kept so the clip can be refreshed by hand: NetworkViewportRegion is computed on read and
        /// raises no change notification, so the binding re-reads it only on UpdateTarget.
        /// </summary>
        private BindingExpressionBase _viewportBinding;

        public Rect NetworkViewportRegion
        {
            get
            {
                // Canvas.GetLeft and Canvas.GetTop return NaN when no position is set, so NaN is
                // treated as 0.
                double contentLeft = Canvas.GetLeft(contentContainer);
                if (double.IsNaN(contentLeft)) contentLeft= 0.0;
                double contentTop=Canvas.GetTop(contentContainer);
                if (double.IsNaN(contentTop))contentTop=0.0;
                if(contentContainer.RenderTransform is ScaleTransform)
                {
                    // Under a ScaleTransform, the grid's rectangle is mapped into contentContainer
                    // coordinates, so the region reflects both offset and zoom.
                    var inverseCanvasTransform = mainGrid.TransformToDescendant(contentContainer);
                    var viewportRect = inverseCanvasTransform.TransformBounds(
                                       new Rect(0, 0,
                                       mainGrid.ActualWidth, mainGrid.ActualHeight));
                    return viewportRect;
                }
                else
                {
                    // Without scaling, the region is the grid size shifted by the negative canvas
                    // offset: left 30, top -20 and a 200x100 grid give Rect(-30, 20, 200, 100).
                    return new Rect(-contentLeft, -contentTop, mainGrid.ActualWidth, mainGrid.ActualHeight);
                }
            }
        }
        private void DragCanvas_OnZoom(object sender, ZoomEventArgs e)
        {
            // Both zoom and layout updates re-read NetworkViewportRegion into the clipping
            // geometry.
            _viewportBinding?.UpdateTarget();
        }
        private void ContentContainer_OnLayoutUpdated(object sender, EventArgs e)
        {
            _viewportBinding?.UpdateTarget();
        }
        private void OnClickCanvas(object sender, MouseButtonEventArgs e)
        {
            // Taking focus and marking the event handled keeps the click from reaching enclosing
            // controls.
            base.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Layout constants for LoadModel: each node is counted as 100 units wide and high, and a
        /// 50-unit margin surrounds the bounding box of node positions.
        /// </summary>
        double padding = 50;
        double nodeWidthHeight = 100;
        double minX = 0, minY = 0, maxX = 0, maxY = 0;
        /// <summary>
        /// curNet is the network shown now; prevNet is the one whose subscriptions LoadModel must
        /// undo on its next call.
        /// </summary>
        private Network curNet = null;
        private Network prevNet = null;
        public NetworkViewPrev()
        {
            InitializeComponent();

            Binding binding = new Binding
            {
                Source = this,
                Path = new PropertyPath(nameof(NetworkViewportRegion)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            _viewportBinding = BindingOperations.SetBinding(clippingGeometry, RectangleGeometry.RectProperty, binding);
            dragCanvas.Focus();
            // Only Loaded is subscribed here, and self_Loaded ignores the first load, so the owner
            // has to call LoadModel.
            Loaded += self_Loaded;
        }

        public GroupPreview GroupPreview { get; set; } // 组预览

        public void LoadModel(Network network)
        {
            // Detaching first matters when self_Loaded reloads the same network: prevNet equals
            // network, so the handlers are removed before being added again and never fire twice.
            if (prevNet!=null)
            {
                prevNet.ViewPrev = null;
                prevNet.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                prevNet.Connections.CollectionChanged -= Connections_CollectionChanged;
            }
            if (network != null) network.ViewPrev = this;
            curNet = network;
            // Old views are disposed and unlinked from their models before the lists are cleared,
            // so models keep no references to discarded controls.
            foreach (var item in nodesControl.Items)
            {
                var lcc = item as LowCodeControl;
                lcc.Model.NodeView.Dispose();
                lcc.Model.NodeView = null;
            }
            foreach (var item in connectionsControl.Items)
            {
                var lcc = item as IConnectionView;
                lcc.Model.ConnectionView.Dispose();
                lcc.Model.ConnectionView = null;
            }
            nodesControl.Items.Clear();
            connectionsControl.Items.Clear();
            // A null network only clears the views; the size and offset stay as they were.
            if (network != null)
            {
                foreach (var node in network.Nodes)
                {
                    var view = new LowCodeControl(node, true);
                    nodesControl.Items.Add(view);
                }
                foreach (var conn in network.Connections)
                {
                    // Only Bezier and Polyline connections get a view; connections of any other
                    // type are left out of the preview.
                    if (conn.Type == Connection.ConnectionTypeEnum.Bezier)
                    {
                        var connView = new ConnectionView(conn, true);
                        connectionsControl.Items.Add(connView);
                    }
                    else if (conn.Type == Connection.ConnectionTypeEnum.Polyline)
                    {
                        var connView = new ConnectionViewPolyline(conn as ConnectionPolyline, true);
                        connectionsControl.Items.Add(connView);
                    }
                }
                network.Nodes.CollectionChanged += Nodes_CollectionChanged;
                network.Connections.CollectionChanged += Connections_CollectionChanged;
                // Bounds use node positions only. For example, nodes at (10,20) and (210,120) give
                // width 210-10+100+100 = 400 and height 120-20+100+100 = 300, and DragOffset (40,
                // 30) puts the top-left node 50 units in from the edge.
                if (network.Nodes.Any())
                {
                    minX = network.Nodes.Min(n => n.Position.X);
                    minY = network.Nodes.Min(n => n.Position.Y);
                    maxX = network.Nodes.Max(n => n.Position.X);
                    maxY = network.Nodes.Max(n => n.Position.Y);
                }
                else
                {
                    // With no nodes, the preview is 200 by 200 with an offset of (50, 50).
                    minX = minY = maxX = maxY = 0;
                }
                double width = maxX - minX + nodeWidthHeight + 2 * padding;
                double height = maxY - minY + nodeWidthHeight + 2 * padding;
                dragCanvas.DragOffset = new Point(-minX + padding, -minY + padding);
                this.Width = width;
                this.Height = height;
            }
            prevNet = network;
        }

        public Point GetOffset()
        {
            // Returns the current drag offset, which LoadModel sets from the node bounds.
            return dragCanvas.DragOffset;
        }

        private void dragCanvas_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Connections_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset are handled; other actions leave the views unchanged.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if ((item as Connection).Type == Connection.ConnectionTypeEnum.Bezier)
                    {
                        var connView = new ConnectionView(item as Connection, true);
                        connectionsControl.Items.Add(connView);
                    }
                    else if ((item as Connection).Type == Connection.ConnectionTypeEnum.Polyline)
                    {
                        var connView = new ConnectionViewPolyline(item as ConnectionPolyline, true);
                        connectionsControl.Items.Add(connView);
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    Connection conn = item as Connection;
                    // The view to remove is found through the reference stored on the model, then
                    // disposed and unlinked.
                    var connView = conn.ConnectionView;
                    connectionsControl.Items.Remove(connView);
                    conn?.ConnectionView?.Dispose();
                    conn.ConnectionView = null;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // On Reset the event does not carry the old items, so every view in the list is
                // disposed and the list is cleared.
                foreach (var item in connectionsControl.Items)
                {
                    var lcc = item as IConnectionView;
                    lcc.Model?.ConnectionView?.Dispose();
                    lcc.Model.ConnectionView = null;
                }
                connectionsControl.Items.Clear();
            }
        }

        private void Nodes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) //集合元素新增事件
            {
                // Each added node gets a new preview control, created the same way as in
                // LoadModel.
                foreach (var item in e.NewItems)
                {
                    var view = new LowCodeControl(item as LowCodeNode, true);
                    nodesControl.Items.Add(view);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)//集合元素删除事件
            {
                foreach (var item in e.OldItems)     //老的元素集合
                {
                    LowCodeNode node = item as LowCodeNode;
                    var view = node.NodeView;
                    nodesControl.Items.Remove(view);
                    node?.NodeView?.Dispose();
                    node.NodeView = null;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // Reset disposes every node view currently shown and clears the list, as the
                // connection handler does.
                foreach (var item in nodesControl.Items)
                {
                    var lcc = item as LowCodeControl;
                    lcc.Model?.NodeView?.Dispose();
                    lcc.Model.NodeView = null;
                }
                nodesControl.Items.Clear();
            }
        }

        private bool unloaded = false;
        /// <summary>
        /// After an unload, LoadModel rebuilds the views and subscribes to the network again.
        /// </summary>
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuilding only after an unload skips the first Loaded.
            if (!unloaded) return;
            unloaded = false;
            LoadModel(curNet);
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are removed so an unloaded preview stops reacting to the network; the
            // existing views stay until the rebuild.
            unloaded = true;
            if (curNet == null) return;
            curNet.Nodes.CollectionChanged -= Nodes_CollectionChanged;
            curNet.Connections.CollectionChanged -= Connections_CollectionChanged;
        }

        private void self_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse down, move and up are all marked handled, so clicks and drags inside the
            // preview do not reach parent controls.
            e.Handled = true;
            base.Focus();
        }

        private void self_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        private void self_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        public bool ConnectionValidCheck(Endpoint e1, Endpoint e2)
        {
            // Two endpoints may connect only when their Type values differ; equal types are
            // rejected.
            if (e1.Type == e2.Type)
                return false;
            else
                return true;
        }

        private void self_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
