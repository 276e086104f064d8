/*
 * Draws a link between two node endpoints as a polyline through draggable handle points, which are
 * held by the ConnectionPolyline model. The model owns the Handlers and Lines collections, and
 * this view binds them to two ItemsControls. When an endpoint moves, the view moves only the
 * handle attached to that endpoint and leaves the intermediate handles in place. Mouse events on
 * the handle ellipses drag a handle, or delete one on Ctrl+click. The mouse handlers do nothing
 * while the parent node of either endpoint is locked. Colours come from the static brushes on
 * ConnectionView, so both link styles share one palette.
 */
using BradeZo.Converter;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static BradeZo.Dispatch.LowCode.LowCodeNode;
using Brush = System.Windows.Media.Brush;

namespace BradeZo.Dispatch.LowCode
{
    public partial class ConnectionViewPolyline : UserControl, INotifyPropertyChanged, IDisposable, IConnectionView
    {
        /// <summary>
        /// The caller's member name fills propertyName. Nothing is raised while there are no
        /// subscribers.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _removeFlag = false;
        /// <summary>
        /// 移除旗標，若啟始為移除則轉紅色
        /// </summary>
        public bool RemoveFlag
        {
            get => _removeFlag;
            // Clearing the flag restores NormalColor even if the link is still selected.
            set
            {
                _removeFlag = value;

                if (_removeFlag)
                    ConnectionColor = ConnectionView.removeConnectionColor;
                else
                    ConnectionColor = NormalColor;

                OnPropertyChanged();
            }
        }

        private bool _selectFlag = false;
        /// <summary>
        /// 選取旗標，選取時轉為選取顏色
        /// </summary>
        public bool SelectFlag
        {
            get => _selectFlag;
            set
            {
                _selectFlag = value;

                if (_selectFlag)
                    ConnectionColor = ConnectionView.selectConnectionColor;
                else
                    ConnectionColor = NormalColor;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 一般轉折點連線顏色
        /// </summary>
        public Brush NormalColor
        {
            // The same precedence as ConnectionView applies: no model, then a state-machine input,
            // then the output's icon colour with the global connection alpha, truncated when
            // scaled to 0–255.
            get
            {
                if (Model == null)
                    return ConnectionView.normalConnectionColor;
                else if (Model.Input is ValueNodeInput<StateMachineNode.StateType>)
                    return ConnectionView.normalConnectionColor_State;
                else if (Model.Output != null)
                    return Model.Output.FIconColor.AddAlphaBrush((byte)(Global.Instance.ConnectionAlpha * 255));
                return ConnectionView.normalConnectionColor;
            }
        }

        /// <summary>
        /// Starts 2 units thick, and solid because the dash array is null. Each setter notifies so
        /// the XAML bindings update.
        /// </summary>
        double connectionStrokeThickness = 2;
        public double ConnectionStrokeThickness
        {
            get => connectionStrokeThickness;
            set
            {
                connectionStrokeThickness = value;
                OnPropertyChanged();
            }
        }

        DoubleCollection connectionStrokeDashArray = null;
        public DoubleCollection ConnectionStrokeDashArray
        {
            get => connectionStrokeDashArray;
            set
            {
                connectionStrokeDashArray = value;
                OnPropertyChanged();
            }
        }

        Brush connectionColor = ConnectionView.normalConnectionColor;
        public Brush ConnectionColor
        {
            get => connectionColor;
            set
            {
                connectionColor = value;
                OnPropertyChanged();
            }
        }

        public IConnection Model { get; set; }
        /// <summary>
        /// The same object as Model, typed so the polyline-specific members can be used.
        /// </summary>
        public ConnectionPolyline ModelEntity { get; set; }
        public bool InPreview { get; set; }

        /// <summary>
        /// A single flag for every handle of this link. It is set on a plain left press and cleared
        /// on a left release. While it is set, whichever ellipse raises MouseMove is moved.
        /// </summary>
        bool mouseDown = false;

        public ConnectionViewPolyline(ConnectionPolyline connection, bool isPreview = false)
        {
            InitializeComponent();
            InPreview = isPreview;

            Model = connection;
            ModelEntity = this.Model as ConnectionPolyline;
            this.Init();
            Loaded += UserControl_Loaded;

            // Links into a state input are drawn solid and 3 units thick.
            if (Model.Input is ValueNodeInput<StateMachineNode.StateType>)
            {
                ConnectionStrokeDashArray = null;
                ConnectionStrokeThickness = 3;
            }
        }
        private bool _unloaded = false;
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _unloaded = true;
            Dispose();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded also fires on the first load, after Init has already subscribed. Returning
            // unless the control was unloaded first avoids attaching the handlers twice. Refresh
            // redraws the link in place of rebuilding a geometry.
            if (!_unloaded) return;
            _unloaded = false;
            ModelEntity.Input.View.PositionChanged += View_PositionChanged;
            ModelEntity.Output.View.PositionChanged += View_PositionChanged;
            ModelEntity.Refresh();
        }
        public void Init()
        {
            ModelEntity.ConnectionView = this;
            ModelEntity.Input.View.PositionChanged += View_PositionChanged;
            ModelEntity.Output.View.PositionChanged += View_PositionChanged;

            HandlersCollection.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Handlers") { Source = ModelEntity, Mode = BindingMode.OneWay });

            ModelEntity.Refresh();
            LinesCollection.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Lines") { Source = ModelEntity, Mode = BindingMode.OneWay });

            // Handlers are only created when the list is empty, so a model that already carries
            // turning points keeps them. The output handler is added before the input handler.
            if (ModelEntity.Handlers.Count == 0)
            {
                ModelEntity.HandlersCreate(ModelEntity?.Output, null, default(Point));
                ModelEntity.HandlersCreate(ModelEntity?.Input, null, default(Point));
            }
        }

        /// <summary>
        /// Returns null when there is no model entity; otherwise the model answers.
        /// </summary>
        public bool? HitTest(Point mousePoint)
        {
            return ModelEntity?.HitTest(mousePoint);
        }

        private void View_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // Only the first handler tied to each endpoint is moved. If no handler matches an
            // endpoint, that side stays where it is.
            ConnectionPolylineHandler inputHandler = ModelEntity.Handlers.Where(x => x.Endpoint == ModelEntity.Input).FirstOrDefault();
            ConnectionPolylineHandler outputHandler = ModelEntity.Handlers.Where(x => x.Endpoint == ModelEntity.Output).FirstOrDefault();
            if (inputHandler != null)
                inputHandler.Move(ModelEntity.Input.View.Position, false);
            if (outputHandler != null)
                outputHandler.Move(ModelEntity.Output.View.Position, false);
        }

        public void Dispose()
        {
            // Clears the model's line segments as well as unsubscribing.
            ModelEntity.LinesClear();
            if (ModelEntity != null && ModelEntity.Input != null && ModelEntity.Input.View != null)
                ModelEntity.Input.View.PositionChanged -= View_PositionChanged;
            if (ModelEntity != null && ModelEntity.Output != null && ModelEntity.Output.View != null)
                ModelEntity.Output.View.PositionChanged -= View_PositionChanged;
        }

        private void Ellipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Model?.Input?.Parent?.LockFlag == true || this.Model?.Output?.Parent?.LockFlag == true)
                return;
            if (e.ChangedButton == MouseButton.Left)
            {
                // Ctrl+left-click deletes an intermediate handle. Handles bound to an endpoint
                // return early, so they cannot be removed.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    Ellipse el = sender as Ellipse;
                    ConnectionPolylineHandler handler = el.DataContext as ConnectionPolylineHandler;
                    if (handler.Endpoint != null)
                        return;
                    ModelEntity.RemoveHandler(handler);

                    e.Handled = true;
                }
                else
                {
                    (sender as UIElement).CaptureMouse();
                    mouseDown = true;
                    e.Handled = true;
                }
            }
        }
        private void Ellipse_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Model?.Input?.Parent?.LockFlag == true || this.Model?.Output?.Parent?.LockFlag == true)
                return;
            if (mouseDown)
            {
                Ellipse el = sender as Ellipse;
                ConnectionPolylineHandler handler = el.DataContext as ConnectionPolylineHandler;
                // The new position is measured against the current network view's content
                // container, not against this control.
                handler.Move(e.GetPosition(Global.Instance.CurrentNetworkView.contentContainer), false);
            }
        }

        private void Ellipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Model?.Input?.Parent?.LockFlag == true || this.Model?.Output?.Parent?.LockFlag == true)
                return;
            // Only a left release ends the drag and releases the capture taken in
            // Ellipse_MouseDown.
            if (e.ChangedButton == MouseButton.Left)
            {
                mouseDown = false;
                (sender as UIElement).ReleaseMouseCapture();
            }
        }
    }
}
