/*
 * Base WPF control for one connection pin of a rule trigger node. It colours the pin icon by the
 * pin model's value type, reports the icon centre in canvas coordinates as Position, and turns
 * mouse gestures on the icon into the canvas's pending-connection steps. Subclasses assign the
 * four element properties and Model, then call Init. Init wires the icon mouse handlers,
 * back-links Model.View, and listens to Model.Connections so the colour is recomputed when
 * connections change. Dispose removes exactly what Init added, so it assumes Init has run.
 */
using BradeZo.Model.Rule;
using static BradeZo.Model.Rule.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.View.Rule
{
    public class RuleTriggerIOView:UserControl,INotifyPropertyChanged,IDisposable
    {
        public event PositionChangedEventHandler? PositionChanged;
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Model.Interface.IRuleTriggerN Parent
        {
            get;
            set;
        }
        public RuleTriggerIO Model
        {
            get; set;
        }
        public NetWork Network
        {
            get; set;
        }
        public TextBlock FIconElement { get; set; }
        public TextBlock TB_ValuePreviewElement { get; set; }
        public Border MainBorderElement{ get; set; }
        public Grid MainGridElement { get; set; }

        private Point _position=new Point();
        /// <summary>
        /// Every assignment raises PositionChanged and then PropertyChanged, with no equality
        /// check, so setting the same point still notifies listeners.
        /// </summary>
        public Point Position 
        {
            get { return _position; }
            set
            {
                _position = value;
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(_position));
                OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// The icon Foreground is bound one way to this property in Init, and CommonFIconAndColor
        /// replaces this default from the pin's type.
        /// </summary>
        public Brush FIconColor { get; set; } = CoreHelper.ToBrush("#f0f0f0");

        private static Brush NormalColor = CoreHelper.ToBrush("#80FF00");
        private static Brush WarningColor = CoreHelper.ToBrush("#FF0000");

        /// <summary>
        /// Must run only after FIconElement and Model are assigned, because it subscribes to
        /// FIconElement events and Model.Connections straight away.
        /// </summary>
        public virtual void Init()
        {
            FIconElement.MouseDown += FIcon_MouseDown;
            FIconElement.MouseMove += FIcon_MouseMove;
            FIconElement.MouseUp += FIcon_MouseUp;
            FIconElement.MouseLeave += FIcon_MouseLeave;

            Model.View = this;

            Model.Connections.CollectionChanged += Connections_CollectionChanged;

            CommonFIconAndColor();

            FIconElement.SetBinding(TextBlock.ForegroundProperty, new Binding("FIconColor")
            {
                Source = this,
                Mode = BindingMode.OneWay,
            });

            // Raises a synthetic Reset with a null sender, so the handler computes the colour the
            // same way it does for later collection changes.
            Connections_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        }

        private void Connections_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Move and Replace are ignored; only Add, Remove and Reset lead to a recolour.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset)
            {
                CommonFIconAndColor();
            }
        }
        public void Dispose()
        {
            FIconElement.MouseDown -= FIcon_MouseDown;
            FIconElement.MouseMove -= FIcon_MouseMove;
            FIconElement.MouseUp -= FIcon_MouseUp;
            FIconElement.MouseLeave -= FIcon_MouseLeave;

            Model.Connections.CollectionChanged -= Connections_CollectionChanged;
        }
        private void FIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the canvas's second-endpoint slot only while it still refers to this pin's
            // model, so leaving this pin never clears another pin's claim.
            if (Network.CanvasView.PendingConnectionSecondEndpoint == this.Model) Network.CanvasView.PendingConnectionSecondEndpoint = null;
        }
        private void FIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // With nothing pending, releasing here makes this pin the start endpoint and asks the
            // network for its endpoint. Otherwise, releasing over a different pin completes the
            // connection. Releasing over the start pin itself is ignored, so a pin cannot connect
            // to itself.
            if (Network.CanvasView?.PendingConnectionStartEndpoint == null)
            {
                Network.CanvasView.PendingConnectionStartEndpoint = Model;
                Network.GetConnectionEndpoint(Model);
            }
            else
            {
                if (Network.CanvasView.PendingConnectionStartEndpoint == Model) return;
                Network.CanvasView?.FinishPendingConnection(Model);
            }
        }
        private void FIcon_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging with the left button held starts a pending connection from this pin, and
            // unlike MouseUp it also calls PendingConnection. Moving onto another pin while a
            // connection is pending finishes it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Network.CanvasView?.PendingConnectionStartEndpoint == null)
                {
                    Network.CanvasView.PendingConnectionStartEndpoint = Model;
                    Network.GetConnectionEndpoint(Model);
                    Network.CanvasView?.PendingConnection();
                }else
                {
                    if (Network.CanvasView.PendingConnectionStartEndpoint == Model) return;
                    Network.CanvasView?.FinishPendingConnection(Model);
                }
            }
        }

        private void FIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling to mouse handlers on ancestor
            // elements.
            e.Handled = true;
        }

        public void GetPosition()
        {
            // The anchor is the icon centre: a 12x12 icon gives PinPoint (6,6), which is then
            // transformed into ContentContainer coordinates.
            Point PinPoint = new Point(FIconElement.ActualWidth / 2, FIconElement.ActualHeight / 2);

            // Collapsed pins keep their previous Position and raise no events.
            if (Visibility == Visibility.Collapsed || MainBorderElement.Visibility == Visibility.Collapsed) return;//跳过未显示的节点

            // Any exception from the transform is swallowed and Position keeps its old value, for
            // example when ContentContainer is not a visual ancestor of the icon.
            try
            {
                if (Network != null)
                {
                    GeneralTransform gt = FIconElement.TransformToAncestor(Network.ContentContainer);//获取连接锚点相对于画布ContentContainer的坐标
                    Position = gt.Transform(PinPoint);
                }
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// The checks run in order, so bool and bool? are matched before the numeric test. object
        /// gets its own colour only when the type is exactly object, and every other type falls
        /// through to the final brush.
        /// </summary>
        public void CommonFIconAndColor()
        {
            if (Model.Type == typeof(bool) || Model.Type == typeof(bool?))
            {
                FIconColor = CoreHelper.ToBrush("#c0f090");
            }
            else if (CoreHelper.IsNumber(Model.Type))
            {
                FIconColor = CoreHelper.ToBrush("#99D4F7");
            }
            else if (Model.Type == typeof(string))
            {
                FIconColor = CoreHelper.ToBrush("#F3D2FE");
            }
            else if (Model.Type == typeof(object))
            {
                FIconColor = CoreHelper.ToBrush("#FFFFB3");
            }
            else
            {
                FIconColor = CoreHelper.ToBrush("#DBDFFF");
            }
        }
    }
}
