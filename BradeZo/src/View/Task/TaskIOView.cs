/*
 * Renders one TaskIO port as a WPF control: an icon tinted by the port's data type, a required
 * marker, a value preview and, when the model names an editor type, an embedded editor. Model,
 * Network and the named child elements must be assigned before Init runs. Init hooks the icon's
 * mouse events, registers this control as the model's view and follows the model's connection
 * collection to show or hide the editor. Icon clicks and drags start or finish a pending
 * connection on the network canvas. GetPosition reports the icon centre through PositionChanged,
 * and Dispose detaches what Init attached.
 */
using BradeZo.Model.TaskInfo;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.View.Task
{
    public class TaskIOView : UserControl, ITaskIOView, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Static brushes shared by every instance, used only as the required marker's foreground:
        /// NormalColor when the input is satisfied and WarningColor when it is not.
        /// </summary>
        static Brush NormalColor = Viewer.View.CoreHelper.ToBrush("#80FF00");
        static Brush WarningColor = Viewer.View.CoreHelper.ToBrush("#FF0000");
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public NetWork? Network { get; set; }
        public TextBlock? FIconElement { get; set; }
        public TextBlock? RequiredElement { get; set; }
        public TextBlock? TB_ValuePreviewElement { get; set; }
        public Border? MainBorderElement { get; set; }
        public System.Windows.Media.Brush FIconColor { get; set; } = Viewer.View.CoreHelper.ToBrush("#f0f0f0");
        public Grid? MainGridElement { get; set; }
        public TaskIOEditorView? EditorView { get; set; }

        private TaskIO? modelAttach = null;
        public TaskIOView()
        {
        }
        /// <summary>
        /// Needs Model, MainGridElement, FIconElement, TB_ValuePreviewElement and RequiredElement
        /// already set, or it throws. The editor is built by passing Model as the only constructor
        /// argument, then placed in grid row 1 across three columns, below the icon row.
        /// </summary>
        public virtual void Init()
        {
            var t = Model.EditorType;
            if (t != null)
            {
                EditorView = Activator.CreateInstance(t, this.Model) as TaskIOEditorView;
                EditorView.HorizontalAlignment = HorizontalAlignment.Stretch;
                EditorView.Margin = new Thickness(18, 0, 20, 0);
                this.MainGridElement.Children.Add(EditorView);
                Grid.SetRow(EditorView, 1);
                Grid.SetColumn(EditorView, 0);
                Grid.SetColumnSpan(EditorView, 3);
            }
            this.FIconElement.MouseDown += FIcon_MouseDown;
            this.FIconElement.MouseMove += FIcon_MouseMove;
            this.FIconElement.MouseUp += FIcon_MouseUp;
            this.FIconElement.MouseLeave += FIcon_MouseLeave;
            this.Model.View = this;
            this.Model.Connections.CollectionChanged += Connections_CollectionChanged;
            // Runs before the FIconColor binding below is created, so the binding's first read
            // already sees the colour for the model's type.
            CommonFIconAndColor();
            this.FIconElement.SetBinding(TextBlock.ForegroundProperty, new Binding("FIconColor") { Source = this, Mode = BindingMode.OneWay });
            this.TB_ValuePreviewElement.SetBinding(TextBlock.TextProperty, new Binding("ValuePreview") { Source = this.Model, Mode = BindingMode.OneWay });
            // Replays a Reset so the editor visibility and marker colour match connections the
            // model already had before the subscription above.
            Connections_CollectionChanged(null, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            if (this.Model.Required) this.RequiredElement.Visibility = Visibility.Visible;
            else this.RequiredElement.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reacts only to Add, Remove and Reset; Replace and Move leave the view unchanged. With no
        /// connections the editor is shown, and a visible marker turns to the warning brush when
        /// InitValueMirror is null and to the normal brush otherwise. Any connection hides the
        /// editor and marks the input as satisfied.
        /// </summary>
        private void Connections_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                CommonFIconAndColor();
                if (this.Model.Connections.Count == 0)
                {
                    if (this.Model.InitValueMirror == null)
                    {
                        if (this.RequiredElement.Visibility == Visibility.Visible) this.RequiredElement.Foreground = WarningColor;
                    }
                    else
                    {
                        if (this.RequiredElement.Visibility == Visibility.Visible) this.RequiredElement.Foreground = NormalColor;
                    }
                    ShowEditor();
                }
                else
                {
                    if (this.RequiredElement.Visibility == Visibility.Visible) this.RequiredElement.Foreground = NormalColor;
                    HideEditor();
                }
            }
        }
        public void HideEditor() { if (EditorView != null) EditorView.Visibility = Visibility.Collapsed; }
        public void ShowEditor() { if (EditorView != null) EditorView.Visibility = Visibility.Visible; }
        /// <summary>
        /// Undoes the event subscriptions made in Init, so it assumes Init has run and FIconElement
        /// and Model are still set.
        /// </summary>
        public void Dispose()
        {
            this.FIconElement.MouseDown -= FIcon_MouseDown;
            this.FIconElement.MouseMove -= FIcon_MouseMove;
            this.FIconElement.MouseUp -= FIcon_MouseUp;
            this.FIconElement.MouseLeave -= FIcon_MouseLeave;
            this.Model.Connections.CollectionChanged -= Connections_CollectionChanged;
        }
        /// <summary>
        /// Clears the canvas's pending second endpoint only when it points at this port, so leaving
        /// one port does not clear another port's hover state.
        /// </summary>
        private void FIcon_MouseLeave(object? sender, MouseEventArgs e)
        {
            if (Network.CanvasView.PendingConnectionSecondEndpoint == this.Model)
                Network.CanvasView.PendingConnectionSecondEndpoint = null;
        }

        /// <summary>
        /// Click-to-connect: with no pending start, this port becomes the start and the network is
        /// asked for its endpoint. A release on a different port completes the connection, and a
        /// release on the same port does nothing.
        /// </summary>
        private void FIcon_MouseUp(object? sender, MouseButtonEventArgs e)
        {
            if (Network.CanvasView?.PendingConnectionStartEndpoint == null)
            {
                Network.CanvasView.PendingConnectionStartEndpoint = this.Model;
                Network.GetConnectionEndpoint(this.Model);
            }
            else
            {
                if (Network.CanvasView.PendingConnectionStartEndpoint != this.Model)
                    Network.CanvasView?.FinishPendingConnection(this.Model);
            }
        }

        /// <summary>
        /// Drag-to-connect: same logic as a release, except that starting also calls
        /// PendingConnection on the canvas. Moving over a different port with the button held
        /// completes the connection.
        /// </summary>
        private void FIcon_MouseMove(object? sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Network.CanvasView?.PendingConnectionStartEndpoint == null)
                {
                    Network.CanvasView.PendingConnectionStartEndpoint = this.Model;
                    Network.GetConnectionEndpoint(this.Model);
                    Network.CanvasView?.PendingConnection();
                }
                else
                {
                    if (Network.CanvasView.PendingConnectionStartEndpoint != this.Model)
                        Network.CanvasView?.FinishPendingConnection(this.Model);
                }
            }
        }

        /// <summary>
        /// Marks the press as handled so it does not bubble up to ancestor elements.
        /// </summary>
        private void FIcon_MouseDown(object? sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        public event Global.PositionChangedEventHandler? PositionChanged;
        public event PropertyChangedEventHandler? PropertyChanged;

        public TaskItemFunc? Parent { get; set; }

        public TaskIO? Model { get; set; }
        /// <summary>
        /// Points the value preview at another TaskIO, and assigning null points it back at Model.
        /// Existing bindings on the preview text block are cleared first so only one source stays
        /// active.
        /// </summary>
        public TaskIO? ModelAttach
        {
            get { return modelAttach; }
            set
            {
                modelAttach = value;
                if (modelAttach != null)
                {
                    BindingOperations.ClearAllBindings(TB_ValuePreviewElement);
                    this.TB_ValuePreviewElement.SetBinding(TextBlock.TextProperty, new Binding("ValuePreview") { Source = modelAttach, Mode = BindingMode.OneWay });
                }
                else
                {
                    BindingOperations.ClearAllBindings(TB_ValuePreviewElement);
                    this.TB_ValuePreviewElement.SetBinding(TextBlock.TextProperty, new Binding("ValuePreview") { Source = this.Model, Mode = BindingMode.OneWay });
                }
            }
        }
        private Point _position = new();
        /// <summary>
        /// Every assignment raises PositionChanged and then PropertyChanged, even when the point is
        /// unchanged.
        /// </summary>
        public Point Position
        {
            get => _position;
            set
            {
                _position = value;
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(_position));
                OnPropertyChanged(nameof(Position));
            }
        }
        /// <summary>
        /// Takes the icon's centre in its own coordinates, for example (8, 8) for a 16 by 16 icon,
        /// and maps it into Network.ContentContainer. Position keeps its old value when this
        /// control or MainBorderElement is collapsed, when Network is null, or when the transform
        /// throws, for example because the container is not an ancestor.
        /// </summary>
        public void GetPosition()
        {
            var point = new Point(FIconElement.ActualWidth / 2, FIconElement.ActualHeight / 2);
            if (Visibility == Visibility.Collapsed || MainBorderElement.Visibility == Visibility.Collapsed) return;
            try
            {
                if (Network is not null)
                {
                    GeneralTransform gt = FIconElement.TransformToAncestor(Network.ContentContainer);
                    Position = gt.Transform(point);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Picks the icon tint from the model's data type: bool or bool?, numeric types as decided
        /// by CoreHelper.IsNumber, string and object each get their own brush, and every other type
        /// falls back to a default.
        /// </summary>
        public void CommonFIconAndColor()
        {
            if (Model.Type == typeof(bool) || Model.Type == typeof(bool?)) { FIconColor = Viewer.View.CoreHelper.ToBrush("#c0f090"); }
            else if (Viewer.View.CoreHelper.IsNumber(Model.Type)) FIconColor = Viewer.View.CoreHelper.ToBrush("#99D4F7");
            else if (Model.Type == typeof(string)) FIconColor = Viewer.View.CoreHelper.ToBrush("#F3D2FE");
            else if (Model.Type == typeof(object)) FIconColor = Viewer.View.CoreHelper.ToBrush("#FFFFB3");
            else FIconColor = Viewer.View.CoreHelper.ToBrush("#DBDFFF");
        }

    }
}
