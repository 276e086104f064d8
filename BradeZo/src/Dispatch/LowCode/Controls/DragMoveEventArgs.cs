/*
 * Event data for a drag move: the mouse event that drove it and the horizontal and vertical
 * offsets DeltaX and DeltaY, all fixed at construction.
 */
using System;

namespace BradeZo.Dispatch.LowCode.Controls
{
    public class DragMoveEventArgs : EventArgs
    {
        public System.Windows.Input.MouseEventArgs MouseEvent { get; }
        public double DeltaX { get; }
        public double DeltaY { get; }

        public DragMoveEventArgs(System.Windows.Input.MouseEventArgs mouseEvent, double deltaX, double deltaY)
        {
            MouseEvent = mouseEvent;
            DeltaX = deltaX;
            DeltaY = deltaY;
        }
    }
}
