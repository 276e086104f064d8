/*
 * Declares IRenderThing, what the canvas needs from a drawable: visibility and depth, and
 * dirty-area tracking through IsDirty, AddDirtyArea and the DirtyRects list with its clear and add
 * methods. It also covers drawing onto a SkiaSharp SKCanvas and mouse, key and hit-test hooks.
 * Geometry uses WPF Point and Rect types.
 */
using BradeZo.Items;
using BradeZo.Viewer.View;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Model
{
    public interface IRenderThing
    {
        Guid ModelID { get; }
        void AddDirtyArea(bool inGroup);
        bool IsDirty { get; set; }
        bool Visible { get; set; }
        bool DontDrawInMiddleCanvas();
        bool IsDrawing { get; set; }
        bool IsInGroup { get; set; }
        bool IsSelectted { get; set; }
        /// <summary>
        /// Depth is read-only, while DepthSimple is settable.
        /// </summary>
        int Depth { get; }
        int DepthSimple { get; set; }
        INetwork FloorNet { get; set; }
        void Draw(SKCanvas canvas, DrawingFromEnum from);
        /// <summary>
        /// A HashSet of int pairs, with lockInArea beside it. HashSet is not thread-safe, so
        /// concurrent readers and writers need a shared lock.
        /// </summary>
        HashSet<(int, int)> InArea { get; set; }
        object lockInArea { get; set; }
        List<Rect> DirtyRects { get; set; }
        double DirtyAreaSpace { get; set; }
        Rect GetAdditionDirtyRect();
        void DirtyRectsClear();
        void DirtyRectsAdd(Rect rect);
        bool Invalidate();
        void OnMouseUp(Point p, MouseEventArgs e);
        void OnMouseDown(Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e);
        void OnMouseRightDown(Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e);
        void OnMouseOver(Point p, MouseEventArgs e);
        void OnKeyDown(KeyEventArgs e);
        void CalcBound();
        /// <summary>
        /// The result tuple carries a bool, a Handler and a Point.
        /// </summary>
        Tuple<bool, Handler, Point> HitTest(Point p, SCanvas.HitTestMouseMode mode, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e);

    }
}
