/*
 * Event data for a zoom step: the mouse event behind it, the ScaleTransform before and after
 * (OldScaleScale and NewScale) and the content offset, all set once in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode.Controls
{
    public class ZoomEventArgs : EventArgs
    {
        public MouseEventArgs MouseEvent { get; }
        public ScaleTransform OldScaleScale { get; }
        public ScaleTransform NewScale { get; }
        public Point ContentOffset { get; }

        public ZoomEventArgs(MouseEventArgs e, ScaleTransform oldScale, ScaleTransform newScale, Point contentOffset)
        {
            this.MouseEvent = e; 
            this.OldScaleScale = oldScale; 
            this.NewScale = newScale; 
            this.ContentOffset = contentOffset;
        }
    }
}
