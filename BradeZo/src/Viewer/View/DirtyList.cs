/*
 * Tracks dirty rectangles in two alternating buffers and repaints only those regions onto a Skia
 * canvas. Add merges incoming rectangles into the buffer that Buffer points at. DrawByDirtyArea
 * reads the other buffer, clips to each rectangle in turn and redraws the drawings found there
 * through the global AreaList. It then clears that buffer and makes it the new write buffer, so
 * rectangles added during a draw are painted on the next call. When an area is too large or too
 * crowded, it drops the rectangles and calls Invalidate for a full repaint instead.
 */
using BradeZo.Model;
using BradeZo.Model.Navigation;
using SkiaSharp;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System;

namespace BradeZo.Viewer.View
{
    public class DirtyList
    {
        public enum WorkBuffer
        {
            Buffer1 = 0,
            Buffer2 = 1
        }

        /// <summary>
        /// Merges into the first rectangle that intersects the new one, or appends it. For example,
        /// [(0,0,10,10)] plus (5,5,10,10) becomes [(0,0,15,15)]. The grown union is not checked
        /// against the other entries, so the list can still hold overlapping rectangles.
        /// </summary>
        public void BoundTryMerge(List<Rect> rects, Rect rect)
        {
            bool tryMerged = false;
            for (int i = 0; i < rects.Count; ++i)
            {
                Rect rc = rects[i];
                if (rc.IntersectsWith(rect))
                {
                    rects[i] = Rect.Union(rect, rc);
                    tryMerged = true;
                    break;
                }
            }
            if (!tryMerged)
                rects.Add(rect);
        }

        public void Add(Rect rect, IRenderThing drawing, bool convertToWorld = true)
        {
            // While drawing is stopped, nothing is recorded, so those changes are never repainted
            // through this list.
            if (Global.Instance.StopDrawing)
                return;

            // Rectangles outside the current view area are dropped and never reach a buffer.
            if (!rect.IntersectsWith(Global.Canvas.ViewAreaConvert))
                return;
            

            if (Buffer == WorkBuffer.Buffer1)
                BoundTryMerge(RectBoundsBuffer1, rect);
            else if (Buffer == WorkBuffer.Buffer2)
                BoundTryMerge(RectBoundsBuffer2, rect);
            
        }

        /// <summary>
        /// Selects the buffer that Add writes to; DrawByDirtyArea reads the opposite one.
        /// </summary>
        public WorkBuffer Buffer { get; set; } = WorkBuffer.Buffer1;

        
        public List<Rect> RectBoundsBuffer1 { get; set; } = new List<Rect>();

        public List<Rect> RectBoundsBuffer2 { get; set; } = new List<Rect>();

        public void Clear()
        {
            RectBoundsBuffer1.Clear();
            RectBoundsBuffer2.Clear();
        }

        /// <summary>
        /// Holds the buffer being read during the current DrawByDirtyArea call.
        /// </summary>
        List<Rect> rectBoundsBuffer = null;

        public bool DrawByDirtyArea(SKCanvas canvas)
        {
            // Returns true without swapping or clearing, so rectangles keep piling up until
            // AllDirty is off.
            if (Global.Instance.AllDirty)
                return true;

            bool result = false;


            try
            {
                if (Buffer == WorkBuffer.Buffer1)
                    rectBoundsBuffer = RectBoundsBuffer2;
                else if (Buffer == WorkBuffer.Buffer2)
                    rectBoundsBuffer = RectBoundsBuffer1;


                // Largest area first; the query is lazy, so it reflects the buffer as it is when
                // enumerated.
                var rects = rectBoundsBuffer.OrderByDescending(x => x.Width * x.Height);
                if (rectBoundsBuffer.Count > 0)
                {
                    var maxRect = rects.FirstOrDefault();
                    // A single area at or above MaxArea triggers a full repaint: the read buffer
                    // is discarded, the buffers swap and Invalidate is requested.
                    if (maxRect.Width * maxRect.Height >= AreaList.MaxArea)
                    {
                        if (Buffer == WorkBuffer.Buffer1)
                        {
                            RectBoundsBuffer2.Clear();
                            Buffer = WorkBuffer.Buffer2;
                        }
                        else if (Buffer == WorkBuffer.Buffer2)
                        {
                            RectBoundsBuffer1.Clear();
                            Buffer = WorkBuffer.Buffer1;
                        }

                        Global.Instance.Invalidate();
                        return true;
                    }
                }
                


                if (Global.Instance.ShowDirtyArea)
                {
                    foreach (var rc in rectBoundsBuffer)
                        canvas.DrawRect(DrawingAsset.ConvertRectToWorld(rc), PathHelper.DirtyAreaPathPaint);
                }
                
                // Every area's drawings are gathered before any painting, so the 2048 check below
                // can still abort without leaving a half-drawn canvas.
                List<(Rect, HashSet<IRenderThing>)> args = new List<(Rect, HashSet<IRenderThing>)>();
                foreach(var p in rects)
                {
                    var areaGroup = AreaList.GetAreas(Global.Instance.AreaList, p);
                    HashSet<IRenderThing> children;
                    // The HashSet removes drawings that several overlapping areas return more than
                    // once.
                    if(!SCanvas.DrawInLowLevelCanvas)
                    {
                        children = new HashSet<IRenderThing>(
                        areaGroup
                        .SelectMany(x => Global.Instance.AreaList.GetMapChildren(x))
                        .Where(x => DrawingAsset.GetValidNetwork2(x))
                        .OrderBy(x => x.DepthSimple));

                    }
                    else
                    {
                        // In low-level canvas mode, IPath drawings are skipped unless
                        // DontDrawInMiddleCanvas returns true.
                        children = new HashSet<IRenderThing>(
                            areaGroup
                            .SelectMany(x => Global.Instance.AreaList.GetMapChildren(x))
                            .Where(x => DrawingAsset.GetValidNetwork2(x))
                            .Where(x => (!(x is IPath) || x.DontDrawInMiddleCanvas()))
                            .OrderBy(x => x.DepthSimple)
                            );
                    }

                    // If one area would redraw 2048 or more drawings, it falls back to a full
                    // repaint exactly as in the large-area case.
                    if(children.Count >= 2048)
                    {
                        if (Buffer == WorkBuffer.Buffer1)
                        {
                            RectBoundsBuffer2.Clear();
                            Buffer = WorkBuffer.Buffer2;
                        }
                        else if (Buffer == WorkBuffer.Buffer2)
                        {
                            RectBoundsBuffer1.Clear();
                            Buffer = WorkBuffer.Buffer1;
                        }

                        Global.Instance.Invalidate();
                        return true;
                    }

                    args.Add((p, children));

                }

                foreach (var (area,actors) in args)
                {
                    result = true;
                    canvas.Save();
                    // The clip limits both Clear and the redraw to this dirty area, leaving the
                    // rest of the canvas untouched.
                    canvas.ClipRect(DrawingAsset.ConvertRectToWorld(area), SKClipOperation.Intersect, false);
                    canvas.Clear();

                    // Unselected drawings are painted in the first pass and selected ones in the
                    // second, so selections land on top.
                    if (actors.Count > 0)
                    {
                        foreach(var drawing in actors)
                        {
                            if(drawing is ISDrawing sd)
                            {
                               if(!sd.IsSelectted)
                                    sd?.Draw(canvas, DrawingFromEnum.Normal);
                            }
                            else if(drawing is IRenderThing thing)
                            {
                                thing?.Draw(canvas, DrawingFromEnum.Normal);
                            }
                        }
                        foreach (var drawing in actors)
                        {
                            if (drawing is ISDrawing sd)
                            {
                                if (sd.IsSelectted)
                                    sd?.Draw(canvas, DrawingFromEnum.Normal);
                            }
                        }

                    }

                    canvas.Restore();

                }


                // The buffer just read is cleared and becomes the write buffer, while the one Add
                // was filling is read on the next call.
                if (Buffer == WorkBuffer.Buffer1)
                {
                    RectBoundsBuffer2.Clear();
                    Buffer = WorkBuffer.Buffer2;
                }
                else if (Buffer == WorkBuffer.Buffer2)
                {
                    RectBoundsBuffer1.Clear();
                    Buffer = WorkBuffer.Buffer1;
                }

            }
            catch
            {
                // Any exception reports true without swapping, so the next call reads the same
                // rectangles again.
                result= true;
            }

            // False only when the read buffer held no rectangles.
            return result;
        }


    }
}
