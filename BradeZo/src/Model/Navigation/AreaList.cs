/*
 * Keeps a spatial index that sorts drawings into square grid cells so that only the drawings near
 * a region need to be looked up. GoIn works out the cells a drawing's padded bounds cover, moves
 * the drawing between cell sets in Map, and stores the result in the drawing's InArea. GoOut uses
 * that stored InArea to take the drawing back out. The static helpers convert between world
 * rectangles, cell coordinates, cell-unit bounding rectangles and screen coordinates. Screen
 * coordinates use the zoom, drag offset and DPI scale held on Global.Canvas.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Model.Navigation
{
    /// <summary>
    /// Holds a path, a dirty rectangle and the drawing they belong to; ConvertToWorld starts as
    /// true unless the constructor is given false.
    /// </summary>
    public class DirtyType
    {
        public SKPath Path { get; set; }
        public Rect Dirty { get; set; }
        public IRenderThing Drawing { get; set; }
        public bool IsMerge { get; set; } = false;
        public bool ConvertToWorld { get; set; } = true;

        public DirtyType(bool convertToWorld = true)
        {
            this.ConvertToWorld = convertToWorld;
        }
    }

    /// <summary>
    /// Grid index whose cells are AreaSize world units wide; a cell key (i, j) covers x from
    /// i*AreaSize up to (i+1)*AreaSize, and likewise for y.
    /// </summary>
    public class AreaList
    {
        /// <summary>
        /// Shared by every instance: GoIn skips drawings whose bounds reach this area, except for
        /// the two control types it exempts.
        /// </summary>
        public static double MaxArea = 500000000;
        public double AreaSize { get; set; } = 200;
        /// <summary>
        /// Maps a cell to the drawings whose padded bounds touch it; GoIn and GoOut remove a cell's
        /// entry once its set becomes empty.
        /// </summary>
        public Dictionary<(int, int), HashSet<IRenderThing>> Map { get; set; } = new Dictionary<(int, int), HashSet<IRenderThing>>();
        private readonly object lockMap = new object();

        public AreaList(double areaSize)
        {
            AreaSize = areaSize;
        } 

        /// <summary>
        /// Truncates toward zero, then subtracts one for negatives: 1.7 gives 1 and -0.5 gives -1,
        /// while an exact negative such as -2.0 gives -3.
        /// </summary>
        public static int GetExpandNumber(double num)
        {
            if (num >= 0)
                return (int)num;
            else
                return (int)num - 1;
        }

        /// <summary>
        /// Collects every cell from the cell of the top-left corner to the cell of the bottom-right
        /// corner, both inclusive; with AreaSize 200, X=150 and Width=100 it gives columns 0 and 1,
        /// because 250/200 falls in column 1.
        /// </summary>
        public static HashSet<(int, int)> GetAreas(AreaList areaList, Rect bounds)
        {
            var ret = new HashSet<(int, int)>();

            var startX = GetExpandNumber(bounds.X / areaList.AreaSize);
            var endX = GetExpandNumber((bounds.X + bounds.Width) / areaList.AreaSize);

            var startY = GetExpandNumber(bounds.Y / areaList.AreaSize);
            var endY = GetExpandNumber((bounds.Y + bounds.Height) / areaList.AreaSize);

            for (var i = startX; i <= endX; i++)
            {
                for (var j = startY; j <= endY; j++)
                    ret.Add((i, j));
            }

            return ret;
        }

        /// <summary>
        /// Returns the smallest cell-unit rectangle that holds all listed cells, with width and
        /// height counted in cells; null or empty input gives an all-zero rectangle.
        /// </summary>
        public static Rect GetBound2(List<(int, int)> ret)
        {
            if (ret?.Count == 0) return new Rect(0, 0, 0, 0);
            else if (ret?.Count > 0)
            {
                var MinX = int.MaxValue;
                var MinY = int.MaxValue;

                var MaxX = int.MinValue;
                var MaxY = int.MinValue;

                for (int i = 0; i < ret.Count; i++)
                {
                    MinX = Math.Min(MinX, ret[i].Item1);
                    MaxX = Math.Max(MaxX, ret[i].Item1);

                    MinY = Math.Min(MinY, ret[i].Item2);
                    MaxY = Math.Max(MaxY, ret[i].Item2);
                }

                // The +1 counts the cells themselves, so cells (2,3) and (4,5) give Rect(2,3,3,3).
                return new Rect(MinX, MinY, MaxX - MinX + 1, MaxY - MinY + 1);
            }
            else return new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Same as the list overload, but for a set of cells.
        /// </summary>
        public static Rect GetBound2(HashSet<(int, int)> ret)
        {
            if (ret?.Count == 0) return new Rect(0, 0, 0, 0);
            else if (ret?.Count > 0)
            {
                var MinX = int.MaxValue;
                var MinY = int.MaxValue;

                var MaxX = int.MinValue;
                var MaxY = int.MinValue;

                foreach (var item in ret)
                {
                    MinX = Math.Min(MinX, item.Item1);
                    MaxX = Math.Max(MaxX, item.Item1);

                    MinY = Math.Min(MinY, item.Item2);
                    MaxY = Math.Max(MaxY, item.Item2);
                }

                return new Rect(MinX, MinY, MaxX - MinX + 1, MaxY - MinY + 1);
            }
            else return new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Unlike the other overloads, this one pads the bounds by one cell on every side; cells
        /// (2,3) and (4,3) give MinX 1, MaxX 5, MinY 2, MaxY 4, so the result is Rect(1,2,5,3).
        /// Null input reaches the else branch and returns the all-zero rectangle.
        /// </summary>
        public static Rect GetBound2(SmartArray<IAreaLock> areas)
        {
            if (areas?.Count == 0) return new Rect(0, 0, 0, 0);
            else
            {
                Rect ret = new Rect(0, 0, 0, 0);
                var list = areas as SmartArray<IAreaLock>;
                if (list?.Count > 0)
                {
                    var MinX = list.Min(x => x.Area.Item1) - 1;
                    var MaxX = list.Max(x => x.Area.Item1) + 1;
                    var MinY = list.Min(x => x.Area.Item2) - 1;
                    var MaxY = list.Max(x => x.Area.Item2) + 1;

                    ret = new Rect(MinX, MinY, MaxX - MinX + 1, MaxY- MinY + 1);
                }

                return ret;
            }
        }

        /// <summary>
        /// Gives the same cell range as GetAreas, returned as a cell-unit rectangle and not as a
        /// list.
        /// </summary>
        public static Rect GetAreasBound(Rect bounds, double areaSize)
        {
            var startX = GetExpandNumber(bounds.X / areaSize);
            var endX = GetExpandNumber((bounds.X + bounds.Width) / areaSize);

            var startY = GetExpandNumber(bounds.Y / areaSize);
            var endY = GetExpandNumber((bounds.Y + bounds.Height) / areaSize);

            return new Rect(startX, startY, endX - startX + 1, endY - startY + 1);
        }

        /// <summary>
        /// With useBoundMode the strictly interior cells are skipped, so only the outer ring of the
        /// range is returned; a 4x4 range gives 12 cells and not 16. The range limits are returned
        /// as well.
        /// </summary>
        public static (List<(int, int)>, int, int, int, int) GetAreas(Rect bounds, double areaSize, bool useBoundMode = false)
        {
            var ret = new List<(int, int)>();

            var startX = GetExpandNumber(bounds.X / areaSize);
            var endX = GetExpandNumber((bounds.X + bounds.Width) / areaSize);

            var startY = GetExpandNumber(bounds.Y / areaSize);
            var endY = GetExpandNumber((bounds.Y + bounds.Height) / areaSize);

            for (var i = startX; i <= endX; i++)
            {
                for (var j = startY; j <= endY; j++)
                {
                    if (useBoundMode && i > startX && i < endX && j > startY && j < endY)
                        continue;

                    ret.Add((i, j));
                }
            }

            return (ret, startX, endX, startY, endY);
        }

        /// <summary>
        /// World rectangle of a cell, shrunk by one unit on each side, so neighbouring cell
        /// rectangles do not touch.
        /// </summary>
        public static System.Windows.Rect GetRectFromArea((int, int) area, double areaSize)
        {
            return new Rect(area.Item1 * areaSize + 1, area.Item2 * areaSize + 1
                , areaSize - 2, areaSize - 2);
        }

        /// <summary>
        /// Centre of the cell in screen space: the world coordinate is scaled by the zoom factor,
        /// then the drag offset, scaled by DPI, is added.
        /// </summary>
        public static SKPoint GetSKPointFromAreaConv((int, int) area, double areaSize)
        {
            return new SKPoint(
                (float)((area.Item1 * areaSize + (areaSize / 2)) * Global.Canvas.ZoomFactor_Fast + Global.Canvas.DragOffset_Fast.X * Global.Canvas.dpiScaleX)
                , (float)((area.Item2 * areaSize + (areaSize / 2)) * Global.Canvas.ZoomFactor_Fast + Global.Canvas.DragOffset_Fast.Y * Global.Canvas.dpiScaleY));
        }

        /// <summary>
        /// Screen-space version of GetRectFromArea, built with the same zoom, offset and DPI terms;
        /// the right and bottom edges add the inset size times the zoom.
        /// </summary>
        public static SKRect GetRectFromAreaConv((int, int) area, double areaSize)
        {
            return new SKRect(
                (float)((area.Item1 * areaSize + 1) * Global.Canvas.ZoomFactor_Fast + Global.Canvas.DragOffset_Fast.X * Global.Canvas.dpiScaleX)
                , (float)((area.Item2 * areaSize + 1) * Global.Canvas.ZoomFactor_Fast + Global.Canvas.DragOffset_Fast.Y * Global.Canvas.dpiScaleY)
                , (float)((area.Item1 * areaSize + 1) * Global.Canvas.ZoomFactor_Fast + Global.Canvas.DragOffset_Fast.X * Global.Canvas.dpiScaleX + (areaSize - 2) * Global.Canvas.ZoomFactor_Fast)
                , (float)((area.Item2 * areaSize + 1) * Global.Canvas.ZoomFactor_Fast + Global.Canvas.DragOffset_Fast.Y * Global.Canvas.dpiScaleY + (areaSize - 2) * Global.Canvas.ZoomFactor_Fast));
        }

        /// <summary>
        /// Turns a cell-unit rectangle back into world units with a one-unit margin; Rect(1,2,5,3)
        /// at size 200 gives X=199, Y=399, W=1002, H=602.
        /// </summary>
        public static Rect GetRectFromAreas(Rect bound, double areaSize)
        {
            return new Rect(bound.Left * areaSize - 1, bound.Top * areaSize - 1
                , (bound.Right - bound.Left) * areaSize + 2, (bound.Bottom - bound.Top) * areaSize + 2);
        }

        /// <summary>
        /// Returns the set stored in Map itself when the cell exists; an empty cell gives a new set
        /// that is not stored in Map.
        /// </summary>
        public HashSet<IRenderThing> GetMapChildren((int, int) idx)
        {
            if (Map.TryGetValue(idx, out var tmp))
            {
                return tmp;
            }

            return new HashSet<IRenderThing>();
        }

        /// <summary>
        /// Joins the drawings of the listed cells, so a drawing that lies in several of them
        /// appears once for each such cell.
        /// </summary>
        public List<IRenderThing> GetMapChildrenMany(List<(int, int)> idxs)
        {
            var ret = new List<IRenderThing>();
            foreach (var item in idxs)
            {
                if (Map.TryGetValue(item, out var tmp))
                    ret.AddRange(tmp);
            }

            return ret;
        }

        public List<IRenderThing> GetMapChildrenMany(HashSet<(int, int)> idxs)
        {
            var ret = new List<IRenderThing>();
            foreach (var item in idxs)
            {
                if (Map.TryGetValue(item, out var tmp))
                    ret.AddRange(tmp);
            }

            return ret;
        }

        /// <summary>
        /// Updates the drawing's cell membership after its bounds change; the rectangle is first
        /// padded by 20 through ExpandNormalRect, so drawings near a cell edge are also filed under
        /// the next cell.
        /// </summary>
        public void GoIn(IRenderThing drawing, Rect rectTmp)
        {
            if (drawing == null) return;

            if (!(drawing is BradeZo.Viewer.View.Controls.PointCloudView) && !(drawing is BradeZo.Viewer.View.Controls.ControlAreaView))
            {
                if (rectTmp.Width * rectTmp.Height >= MaxArea) return;
            }

            Rect rect = BradeZo.Viewer.View.DrawingAsset.ExpandNormalRect(rectTmp, 20);
            var neoInArea = GetAreas(this, rect);

            // The names are reversed from their use here: deleteGroup holds the newly covered
            // cells, which the drawing gets added to, and addGroup holds the cells it has left.
            var deleteGroup = neoInArea.Except(drawing.InArea);
            // Both Except queries run only when they are enumerated and they read drawing.InArea,
            // so InArea must keep its old value until both loops below have finished.
            var addGroup = drawing.InArea.Except(neoInArea);

            if (deleteGroup.Any() || addGroup.Any())
            {
                foreach (var item in addGroup)
                {
                    lock (lockMap)
                    {
                        if (Map.ContainsKey(item))
                        {
                            var tmpSet = Map[item];
                            if (tmpSet != null)
                            {
                                tmpSet.Remove(drawing);

                                if (tmpSet.Count == 0)
                                {
                                    Map.Remove(item);
                                }
                            }
                        }
                    }
                }

                foreach (var item in deleteGroup)
                {
                    lock (lockMap)
                    {
                        if (!Map.ContainsKey(item))
                        {
                            Map.Add(item, new HashSet<IRenderThing>());
                        }

                        Map[item].Add(drawing);
                    }
                }
            }

            // The new cell set is stored even when nothing changed, and it is written under the
            // drawing's own lock.
            lock (drawing.lockInArea)
            {
                drawing.InArea = neoInArea;
            }
        }

        /// <summary>
        /// Removes the drawing from every cell recorded in its InArea; InArea is reset only if it
        /// had entries.
        /// </summary>
        public void GoOut(IRenderThing drawing)
        {
            if (drawing.InArea.Count > 0)
            {
                foreach (var item in drawing.InArea)
                {
                    lock (lockMap)
                    {
                        if (Map.ContainsKey(item))
                        {
                            var tmpSet = Map[item];
                            if (tmpSet != null && tmpSet.Count > 0)
                            {
                                tmpSet.Remove(drawing);

                                if (tmpSet.Count == 0)
                                {
                                    Map.Remove(item);
                                }
                            }
                        }
                    }
                }

                lock (drawing.lockInArea)
                {
                    drawing.InArea = new HashSet<(int, int)>();
                }
            }
        }
    }
}
