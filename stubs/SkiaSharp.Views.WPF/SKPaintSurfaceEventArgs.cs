// Stand-in for SkiaSharp.Views.Desktop's paint event arguments (the SkiaSharp.Views packages are not served here).
namespace SkiaSharp.Views.Desktop
{
    /// <summary>Raised by <see cref="SkiaSharp.Views.WPF.SKElement"/> with the surface to draw on.</summary>
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    /// <summary>The same for a GL-backed surface.</summary>
    public class SKPaintGLSurfaceEventArgs : EventArgs
    {
        public SKPaintGLSurfaceEventArgs(SKSurface surface)
        {
            Surface = surface;
        }

        public SKSurface Surface { get; }
    }
}
