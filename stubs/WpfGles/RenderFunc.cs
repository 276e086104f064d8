// Stand-in for WpfGles.RenderFunc (the WpfGles library is not served here): the shape of a layer's
// draw function.
using SkiaSharp;

namespace WpfGles.RenderFunc
{
    /// <summary>
    /// Draws one layer on its retained canvas of width × height device pixels. The answer is true
    /// when the layer flushed nothing new.
    /// </summary>
    public delegate bool SkiaRenderFunc(SKCanvas canvas, float width, float height);
}
