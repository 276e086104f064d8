/*
 * Event data for a zoom on the canvas: the mouse event behind it, the scale transforms before and
 * after, and the content offset, all fixed at construction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas
    {
        public class ZoomEventArgs : EventArgs
        {
            public MouseEventArgs MouseEvent { get; }
            /// <summary>
            /// Holds the oldScale constructor argument.
            /// </summary>
            public ScaleTransform OldScaleScale { get; }
            public ScaleTransform NewScale { get; }
            public Point ContentOffset { get; }

            public ZoomEventArgs(MouseEventArgs e, ScaleTransform oldScale, ScaleTransform newScale, Point contentOffset)
            {
                MouseEvent = e;
                OldScaleScale = oldScale;
                NewScale = newScale;
                ContentOffset = contentOffset;
            }

        }
    }
}
