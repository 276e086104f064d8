using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// Canvas that pans and zooms its content: every child is placed at DragOffset and scaled by
    /// ZoomFactor around its own origin, so a content point p shows at DragOffset + p * ZoomFactor.
    /// A left press without Alt or Shift (those start area selection and cut lines in the views) or
    /// a middle press on the background drags the content; the wheel zooms around the pointer.
    /// Used by the low-code network views and the task and rule canvases.
    /// </summary>
    public class DragCanvas : Canvas
    {
        public static readonly DependencyProperty DragOffsetProperty =
            DependencyProperty.Register(nameof(DragOffset), typeof(Point), typeof(DragCanvas),
                new FrameworkPropertyMetadata(new Point(0, 0), (d, e) => ((DragCanvas)d).ApplyTransform()));

        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register(nameof(ZoomFactor), typeof(double), typeof(DragCanvas),
                new FrameworkPropertyMetadata(1.0, (d, e) => ((DragCanvas)d).ApplyTransform()));

        public Point DragOffset
        {
            get => (Point)GetValue(DragOffsetProperty);
            set => SetValue(DragOffsetProperty, value);
        }

        public double ZoomFactor
        {
            get => (double)GetValue(ZoomFactorProperty);
            set => SetValue(ZoomFactorProperty, value);
        }

        public double MinZoom { get; set; } = 0.1;
        public double MaxZoom { get; set; } = 5;

        public event EventHandler<ZoomEventArgs> Zoom;

        private bool dragging = false;
        private Point dragStart;
        private Point offsetStart;

        public DragCanvas()
        {
            // A background makes the empty area hit-testable, so presses there start a drag.
            Background = Brushes.Transparent;
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            ApplyTransform();
        }

        private void ApplyTransform()
        {
            foreach (UIElement child in InternalChildren)
            {
                SetLeft(child, DragOffset.X);
                SetTop(child, DragOffset.Y);
                child.RenderTransform = new ScaleTransform(ZoomFactor, ZoomFactor);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            bool left = e.ChangedButton == MouseButton.Left
                && (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Shift)) == ModifierKeys.None;
            if ((left || e.ChangedButton == MouseButton.Middle) && IsBackground(e.OriginalSource))
            {
                dragging = true;
                dragStart = e.GetPosition(this);
                offsetStart = DragOffset;
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!dragging) return;
            var p = e.GetPosition(this);
            DragOffset = new Point(offsetStart.X + p.X - dragStart.X, offsetStart.Y + p.Y - dragStart.Y);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (!dragging) return;
            dragging = false;
            ReleaseMouseCapture();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            dragging = false;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            double oldZoom = ZoomFactor;
            double newZoom = Math.Max(MinZoom, Math.Min(MaxZoom, oldZoom * (e.Delta > 0 ? 1.1 : 1 / 1.1)));
            if (newZoom == oldZoom) return;
            // The content point under the pointer stays under it.
            var p = e.GetPosition(this);
            var offset = DragOffset;
            var newOffset = new Point(p.X - (p.X - offset.X) / oldZoom * newZoom, p.Y - (p.Y - offset.Y) / oldZoom * newZoom);
            SetCurrentValue(ZoomFactorProperty, newZoom);
            SetCurrentValue(DragOffsetProperty, newOffset);
            Zoom?.Invoke(this, new ZoomEventArgs(e, new ScaleTransform(oldZoom, oldZoom), new ScaleTransform(newZoom, newZoom), newOffset));
            e.Handled = true;
        }

        /// <summary>
        /// The canvas itself, or a Canvas of the content (the content container or an items host),
        /// counts as background; nodes, endpoints and connections do not.
        /// </summary>
        private bool IsBackground(object source)
        {
            return source == this || source is Canvas;
        }
    }
}
