/*
 * An object whose handles can be dragged. It has a size, bounds, attach points and an active flag,
 * and DragHandler receives a handler and the point it was dragged to.
 */
using BradeZo.Modules.Property;
using BradeZo.Viewer.View.Controls;
using System.Windows;

namespace BradeZo.Viewer.View
{
    public interface IHandlerOwner
    {
        Size Size { get; set; }
        AttachPointCollection AttachPoints { get; set; }
        void DragHandler(Handler handler, Point p);
        bool Active { get; set; }
        Rect Bound { get; set; }
    }
}
