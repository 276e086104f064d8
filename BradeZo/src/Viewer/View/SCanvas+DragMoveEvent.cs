/*
 * Event data for a drag on the canvas: the mouse event that drove it plus the horizontal and
 * vertical movement, DeltaX and DeltaY, all fixed at construction.
 */
using System;
using System.Windows.Input;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas
    {
        public class DragMoveEventArgs : EventArgs
        {
            public MouseEventArgs MouseEvent { get; }
            public double DeltaX { get; }
            public double DeltaY { get; }

            public DragMoveEventArgs(MouseEventArgs mouseEvent, double deltaX, double deltaY)
            {
                MouseEvent = mouseEvent;
                DeltaX = deltaX;
                DeltaY = deltaY;
            }

        }
    }
}
