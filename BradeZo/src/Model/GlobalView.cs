/*
 * Base for items drawn on the Skia canvas that keep their own bounds, selection state and drag
 * handlers. Changing Bound or selection leads to AddDirtyArea. It pads the old and new rectangles,
 * queues them on Global.Instance.DirtyList for repainting and registers the item's area in
 * AreaList. HitTest checks handlers first and then the bound, updates the selection and sends the
 * mouse event to virtual hooks that derived items override. WithZoomAndScale chooses whether sizes
 * are model units or screen sizes scaled by Global.Canvas.ZoomFactor_Fast.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using BradeZo.Modules.Algorithm;
using System.ComponentModel;
using System.Windows.Input;
using BradeZo.Viewer.View;
using BradeZo.Items;

namespace BradeZo.Model
{
    public class GlobalView : IGlobalView, Viewer.View.IHandlerOwner, IRenderThing
    {
        #region Property
        public Guid ModelID { get; }
        public virtual bool WithZoomAndScale { get; set; } = false;
        public int DepthSimple { get; set; } = 0;

        public bool IsDirty { get; set; } = true;
        public int Depth { get; set; } = Int32.MaxValue;


        public HashSet<(int, int)> InArea { get; set; } = new HashSet<(int, int)>();
        public object lockInArea { get; set; } = new object();

        #region 상태
        /// <summary>
        /// 활성화 및 비활성화 상태를 나타냅니다.
        /// </summary>
        public bool Active { get; set; } = false;

        #endregion

        #region Draw
        [Browsable(false)]
        public bool DontDrawInMiddleCanvas() => true;

        [Browsable(false)]
        public virtual double DirtyAreaSpace { get; set; } = 20;

        [Browsable(false)]
        public virtual double SelecttedSpace { get; set; } = 10;

        [Browsable(false)]
        public List<Rect> DirtyRects { get; set; } = new List<Rect>();
        private readonly object lockDirtyRects = new object();

        /// <summary>
        /// Shared by every instance. IsAntialias is read from Global.Instance.MapIsAntialias once,
        /// when this static field is initialized, so later changes to that setting do not reach
        /// this paint.
        /// </summary>
        private static SKPaint selectBorderPaint = new SKPaint()
        {
            Color = CoreHelper.ToColor("#a0a0a0").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f
        };

        /// <summary>
        /// HitTest returns this as the point when something is hit; NaN coordinates cannot be
        /// mistaken for a real position.
        /// </summary>
        public static Point NaNPoint = new Point(double.NaN, double.NaN);
        #endregion Draw

        private Rect bound = default(Rect);

        [Browsable(false)]
        public System.Windows.Rect Bound 
        { 
            get { return bound; } 
            // The old value is kept in PrevBound so that AddDirtyArea and Delete repaint both
            // where the item was and where it is now.
            set {  PrevBound = bound; bound = value; }
        }
        [Browsable(false)]
        public SKPoint SPos { get; set; }
        [Browsable(false)]
        public SKPoint SCenter { get; set; }
        [Browsable(false)]
        public SKSize SSize { get; set; }
        [Browsable(false)]
        public SKRect SBound { get; set; }

        [Browsable(false)]
        public INetwork FloorNet { get; set; } = null;

        [Browsable(false)]
        public virtual bool Visible { get; set; } = true;


        [Browsable(false)]
        public Size Size { get; set; } = new Size(68, 68);

        #region Status
        [Browsable(false)]
        public virtual bool CanSelect { get; set; } = true;
        [Browsable(false)]
        public virtual bool CanHitTest { get; set; } = true;
        [Browsable(false)]
        public bool DeleteFlag { get; set; } = false;

        #endregion

        private bool PrevIsSelectted { get; set; } = false;
        private bool isSelectted = false;

        [Browsable(false)]
        public bool IsSelectted
        {
            get { return isSelectted; }
            set
            {
                PrevIsSelectted = isSelectted;
                isSelectted = value;
                // A dirty area is queued only on a real change, so setting the same selection
                // again on each hit test causes no repaint.
                if (PrevIsSelectted != isSelectted)
                {
                    AddDirtyArea();
                    IsDirty = true;
                }
            }
        }
        [Browsable(false)]
        public Rect PrevBound { get; set; } = new Rect(0, 0, 0, 0);
        [Browsable(false)]
        public bool IsDrawing { get; set; } = false;
        [Browsable(false)]
        public bool IsInGroup { get; set; }

        [Browsable(false)]
        public AttachPointCollection AttachPoints { get; set; } = null;

        [Browsable(false)]
        public HandlerCollection Handlers { get; set; }


 
        #endregion Property

        public GlobalView()
        {
            Handlers = new HandlerCollection(this);
        }

        #region Drawing
        public void DrawHandler(SKCanvas canvas)
        {
            // Handlers are drawn while the item is selected, and always for items that cannot be
            // selected. The callback returns false for every handler.
            if (IsSelectted || !CanSelect)
            {
                Handlers.Foreach(new Func<Handler, bool>(handler =>
                {
                    DrawingAsset.DrawHandler(handler, canvas, WithZoomAndScale);
                    return false;
                }));
            }
        }

        public virtual void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // In model mode the border sits SelecttedSpace outside Bound. In zoom mode it is drawn
            // around the screen-space SBound with scaled padding, so SelecttedSpace 10 at zoom 2
            // gives 20 pixels.
            if (!WithZoomAndScale)
            {
                float space = (float)SelecttedSpace;
                if (IsSelectted)
                    canvas.DrawRect(new SKRect((float)Bound.Left - space, (float)Bound.Top - space, (float)Bound.Right + space, (float)Bound.Bottom + space), selectBorderPaint);
            }
            else
            {
                float space = (float)SelecttedSpace * (float)Global.Canvas.ZoomFactor_Fast;
                if (IsSelectted)
                    canvas.DrawRect(new SKRect(SBound.Left - space, SBound.Top - space, SBound.Right + space, SBound.Bottom + space), selectBorderPaint);
            }
            // Handlers are painted over the border, and IsDirty is cleared only after both are
            // drawn.
            DrawHandler(canvas);
            IsDirty = false;
        }
        #endregion Drawing

        #region Dirty Area
        public void AddDirtyArea(bool inGroup = false)
        {
            // Once Delete has set DeleteFlag, later changes queue no dirty region and do not put
            // the item back into AreaList.
            if (DeleteFlag) return;

            // The union of the current bound, the previous bound and any extra rectangles covers
            // everything the last change could have touched on screen.
            Rect area = GeometryHelper.CombineRect(new List<Rect>() { Bound, PrevBound, GetAdditionDirtyRect() });
            if (area.Width > 0 && area.Height > 0)
            {
                // Padding must cover handlers drawn at the edges. In model mode HandlerSize is
                // used as is. In zoom mode the size from NormalizeValue(HandlerSize, 8, 30) is a
                // screen size, so it is divided by the zoom to get model units. For example, 10 at
                // zoom 2 gives 5, and adding DirtyAreaSpace 20 makes 25. The last argument to
                // DirtyList.Add passes the mode.
                if (!WithZoomAndScale)
                {
                    float handlerSize = Global.HandlerSize;
                    Rect dirty = DrawingAsset.ExpandRectI(area, handlerSize + (float)DirtyAreaSpace);
                    Global.Instance.DirtyList.Add(dirty, null, false);
                }
                else
                {
                    double handlerSize = DrawingAsset.NormalizeValue(Global.HandlerSize, 8, 30) / Global.Canvas.ZoomFactor_Fast;
                    Rect dirty = DrawingAsset.ExpandRectI(area, (float)handlerSize + (float)DirtyAreaSpace);
                    Global.Instance.DirtyList.Add(dirty, null, true);
                }
            }
            // Runs even when the area is empty, so the item stays registered under its latest
            // area.
            Global.Instance.AreaList.GoIn(this, area);
        }

        public Rect GetAdditionDirtyRect()
        {
            // Uses the same lock as DirtyRectsAdd and DirtyRectsClear, so the list cannot change
            // while it is being combined.
            lock (lockDirtyRects)
            {
                // With no extra rectangles queued, a zero-size rect at the origin is returned
                // instead of calling CombineRect on an empty list.
                if (DirtyRects.Count == 0) return new Rect(0, 0, 0, 0);
                return GeometryHelper.CombineRect(DirtyRects);
            }
        }

        public void DirtyRectsClear()
        {
            lock (lockDirtyRects)
            {
                DirtyRects.Clear();
            }
        }

        public void DirtyRectsAdd(Rect rect)
        {
            lock (lockDirtyRects)
            {
                DirtyRects.Add(rect);
            }
        }
        #endregion Dirty Area

        /// <summary>
        /// The base version does not recompute Bound; it only queues the dirty area and marks the
        /// item for redraw.
        /// </summary>
        public virtual void CalcBound()
        {
            AddDirtyArea();
            IsDirty = true;
        }

        public virtual void Delete()
        {
            // The flag is set first so that any later AddDirtyArea call on this item returns at
            // once. The padding below matches AddDirtyArea, so the last drawn area, including
            // handlers, is repainted.
            DeleteFlag = true;

            Rect area = GeometryHelper.CombineRect(new List<Rect>() { Bound, PrevBound, GetAdditionDirtyRect() });
            if (area.Width > 0 && area.Height > 0)
            {
                if (!WithZoomAndScale)
                {
                    float handlerSize = Global.HandlerSize;
                    Rect dirty = DrawingAsset.ExpandRectI(area, handlerSize + (float)DirtyAreaSpace);
                    Global.Instance.DirtyList.Add(dirty, null, false);
                }
                else
                {
                    double handlerSize = DrawingAsset.NormalizeValue(Global.HandlerSize, 8, 30) / Global.Canvas.ZoomFactor_Fast;
                    Rect dirty = DrawingAsset.ExpandRectI(area, (float)handlerSize + (float)DirtyAreaSpace);
                    Global.Instance.DirtyList.Add(dirty, null, true);
                }
            }
            // Unlike AddDirtyArea, this takes the item out of AreaList and out of the global view
            // list rather than registering it again.
            Global.Instance.AreaList.GoOut(this);
            Global.Instance.GlobalViewsRemove(this);
        }

        #region Input
        /// <summary>
        /// Empty hooks; HitTest calls them through RaiseMouseEvent.
        /// </summary>
        public virtual void OnMouseUp(Point p, MouseEventArgs e)
        {
        }

        public virtual void OnMouseDown(Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e)
        {
        }

        public virtual void OnMouseRightDown(Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e)
        {
        }

        public virtual void OnMouseOver(Point p, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The base version reports the wheel event as not handled.
        /// </summary>
        public virtual bool OnMouseWheel(int delta)
        {
            return false;
        }

        public virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        public virtual void DragHandler(Handler handler, Point p)
        {
        }
        #endregion Input

        #region HitTest
        public Handler HandlerHitTest(Point p)
        {
            if (Handlers.Count == 0) return null;

            Handler hit = null;
            Handlers.Foreach(new Func<Handler, bool>(handler =>
            {
                // In model mode a handler is hit when the distance from p to its position is below
                // HandlerSize. In zoom mode the distance is first scaled to screen pixels and then
                // compared with NormalizeValue(HandlerSize, 8, 30). For example, 6 model units at
                // zoom 2 is 12 pixels. The callback returns true on a hit and false otherwise.
                double dist = GeometryHelper.Dist(p, handler.Position);
                if (!WithZoomAndScale)
                {
                    if (dist < Global.HandlerSize)
                    {
                        hit = handler;
                        return true;
                    }
                }
                else
                {
                    if (dist * Global.Canvas.ZoomFactor_Fast < DrawingAsset.NormalizeValue(Global.HandlerSize, 8, 30))
                    {
                        hit = handler;
                        return true;
                    }
                }
                return false;
            }));
            return hit;
        }

        public virtual Tuple<bool, Handler, Point> HitTest(Point p, SCanvas.HitTestMouseMode mode, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e)
        {
            void RaiseMouseEvent()
            {
                // Only these three modes map to hooks; any other mode calls nothing.
                switch (mode)
                {
                    case SCanvas.HitTestMouseMode.MouseDown:
                        OnMouseDown(p, cnt, e);
                        break;
                    case SCanvas.HitTestMouseMode.MouseRightDown:
                        OnMouseRightDown(p, cnt, e);
                        break;
                    case SCanvas.HitTestMouseMode.MouseMove:
                        OnMouseOver(p, e);
                        break;
                }
            }

            // Handlers are tested before the bound, so a handler lying outside or on the edge of
            // Bound still takes the click.
            if (IsSelectted || !CanSelect)
            {
                Handler handler = HandlerHitTest(p);
                if (handler != null)
                {
                    RaiseMouseEvent();
                    return new Tuple<bool, Handler, Point>(true, handler, NaNPoint);
                }
            }

            if (Bound.Contains(p) && CanHitTest)
            {
                // Items that cannot be selected still get the event but keep IsSelectted false.
                if (CanSelect) IsSelectted = true;
                RaiseMouseEvent();
                return new Tuple<bool, Handler, Point>(true, null, NaNPoint);
            }

            // A miss clears the selection, which queues a repaint if the item was selected. An
            // item with CanHitTest false never passes the bound test, so it gets the event here on
            // every miss.
            IsSelectted = false;
            if (!CanHitTest)
                RaiseMouseEvent();
            // A miss returns the default point (0, 0), not NaNPoint.
            return new Tuple<bool, Handler, Point>(false, null, default(Point));
        }
        #endregion HitTest

        /// <summary>
        /// Always returns true after CalcBound has queued the repaint.
        /// </summary>
        public bool Invalidate()
        {
            IsDirty = true;
            CalcBound();
            return true;
        }
    }
}
