// Stand-in for WpfGles.GlesImage (the WpfGles library is not served here): the WPF element that
// shows the frames its GlesRenderer composes. The real one presents an OpenGL ES surface; this
// one shows a WriteableBitmap.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfGles.Utils;

namespace WpfGles
{
    public class GlesImage : FrameworkElement
    {
        private SkiaRenderer glesRenderer;
        private WriteableBitmap frame;

        /// <summary>The renderer that draws the layers; it starts when assigned and the previous one stops.</summary>
        public SkiaRenderer GlesRenderer
        {
            get => glesRenderer;
            set
            {
                glesRenderer?.Detach();
                glesRenderer = value;
                glesRenderer?.Attach(this);
            }
        }

        /// <summary>Shows a new frame bitmap; later writes to the same bitmap show by themselves.</summary>
        internal void Show(WriteableBitmap bitmap)
        {
            frame = bitmap;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (frame != null)
                drawingContext.DrawImage(frame, new Rect(0, 0, ActualWidth, ActualHeight));
        }
    }
}
