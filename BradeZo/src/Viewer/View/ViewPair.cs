/*
 * Pairs up values measured on two path shapes and projects them onto one side. A ViewPair carries
 * the left and right values from Pair along with the shape, path and clip each value came from.
 * The Get overloads build these from plain pairs, GetPointInside builds one from a single found
 * value, and Invert swaps the sides in place. GetSide then picks, for each pair, the side
 * belonging to a chosen path, and SimpleSide sorts those values and thins out near-duplicates on
 * the same clip.
 */
using BradeZo.Model.Interface;
using static BradeZo.Viewer.View.Controls.PolygonView;
using System;
using System.Collections.Generic;
using System.Geometry;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BradeZo.Viewer.View
{ 
    public static class ViewPairHelper
    {
        public enum SideEnum
        {
            Left,Right
        }
        /// <summary>
        /// Swaps every left field with its right counterpart in place and returns the same list, so
        /// other holders of the list also see the swap; null or empty input is returned unchanged.
        /// </summary>
        public static List<ViewPair<float>> Invert(this List<ViewPair<float>> pairs)
        {
            if ( pairs == null || pairs.Count == 0) return pairs;
            foreach(  var item in pairs)
            {
                var L = item.Left;
                var L1 = item.LeftClip;
                var L2 = item.LeftPath;
                var L3 = item.LeftPathS;
                item.Left = item.Right;
                item.LeftClip = item.RightClip;
                item.LeftPath = item.RightPath;
                item.LeftPathS = item.RightPathS;
                item.Right = L;
                item.RightClip = L1;
                item.RightPath = L2;
                item.RightPathS = L3;
            }
            return pairs;
        }
        /// <summary>
        /// This overload sets only the shapes and values, leaving both paths and both clips null,
        /// so GetSide cannot match such a pair by path and keeps the side chosen for the previous
        /// pair.
        /// </summary>
        public static ViewPair<T> Get<T>(this Pair<T> pair, IPathShape left, IPathShape right)
        {
            if (pair == null) return null;
            var result = new ViewPair<T>();
            result.Get(left, right, pair);
            return result;
        }
        public static ViewPair<T> Get<T>(this Pair<T> pair, IPathShape left, IPathShape right, IPath leftP, IPath rightP, IPathClip leftC = null, IPathClip rightC = null)
        {
            if (pair == null) return null;
            var result = new ViewPair<T>();
            result.Get(left, right, pair, leftP, rightP, leftC, rightC);
            return result;
        }
        /// <summary>
        /// A null list gives an empty list, and null pairs inside it are skipped because the
        /// single-pair Get returns null for them.
        /// </summary>
        public static List<ViewPair<T>> Get<T>(this List<Pair<T>> pairs, IPathShape left, IPathShape right)
        {
            if (pairs == null) return new List<ViewPair<T>>();
            var results = new List<ViewPair<T>>();
            foreach (var x in pairs)
            {
                var V = Get(x, left, right);
                if (V != null) results.Add(V);
            }
            return results;
        }
        public static List<ViewPair<T>> Get<T>(this List<Pair<T>> pairs, IPathShape left, IPathShape right, IPath leftP, IPath rightP, IPathClip leftC = null, IPathClip rightC = null)
        {
            if (pairs == null) return new List<ViewPair<T>>();
            var results = new List<ViewPair<T>>();
            foreach (var x in pairs)
            {
                var V = Get(x, left, right, leftP, rightP, leftC, rightC);
                if (V != null) results.Add(V);
            }
            return results;
        }
        /// <summary>
        /// Unpacks each PathShapeType into its shape, path and clip, so every resulting pair has
        /// all six references set.
        /// </summary>
        public static List<ViewPair<T>> Get<T>(this List<Pair<T>> pairs, PathShapeType left, PathShapeType right)
        {
            if (pairs == null) return new List<ViewPair<T>>();
            var results = new List<ViewPair<T>>();
            foreach (var x in pairs)
            {
                var V = Get(x, left.PathS, right.PathS, left.Path, right.Path, left.Clip, right.Clip);
                if (V != null) results.Add(V);
            }
            return results;
        }


        /// <summary>
        /// Builds at most one pair: a first item that converts to -1, or a clip other than
        /// left.Clip, yields an empty list; otherwise the found value becomes the left side and
        /// rightValue becomes the right side.
        /// </summary>
        public static List<ViewPair<T>> GetPointInside<T>(this Tuple<T, IPathClip> t, T rightValue, PathShapeType left, PathShapeType right)
        {
            if (Convert.ToSingle(t.Item1) == -1 || t.Item2 != left.Clip) return new List<ViewPair<T>>();
            var results = new List<ViewPair<T>>();
              var ii = new ViewPair<T>
              {
                Left = t.Item1,
                  LeftPath = left.Path,
                  LeftPathS = left.PathS,
                  LeftClip = left.Clip,
                  Right = rightValue,
                  RightPath = right.Path,
                  RightPathS = right.PathS,
                  RightClip = right.Clip
              };
              results.Add(ii);
 
            return results;
        }


        /// <summary>
        /// For each pair, takes the side whose path equals the argument, checking the left side
        /// first. When neither side matches, the side chosen for the previous pair is kept,
        /// starting from Left; for example, pairs matching Right, then neither side, then Left
        /// yield Right, Right, Left.
        /// </summary>
        public static List<ViewSide<T>> GetSide<T>(this List<ViewPair<T>> list, IPath path)
        {
            var x = new List<ViewSide<T>>();
            SideEnum se = SideEnum.Left;
            foreach (var item in list)
            {
                if (item.LeftPath == path) se = SideEnum.Left;
                else if (item.RightPath == path) se = SideEnum.Right;
                var xx = new ViewSide<T>();
                xx.Path    = se == SideEnum.Left ? item.LeftPath  : item.RightPath;
                xx.PathS   = se == SideEnum.Left ? item.LeftPathS : item.RightPathS;
                xx.Clip    = se == SideEnum.Left ? item.LeftClip  : item.RightClip;
                xx.Value   = se == SideEnum.Left ? item.Left      : item.Right;
                x.Add(xx);
            }
            return x;
        }

        /// <summary>
        /// Sorts by value, then keeps an item only if it lies on a different clip from the previous
        /// item or differs from it by at least delta. The previous item advances even when an item
        /// is dropped, so a run chains: with delta 0.01, values 0.000, 0.008 and 0.016 on one clip
        /// keep only 0.000, although the outer two are 0.016 apart.
        /// </summary>
        public static List<ViewSide<float>> SimpleSide(this List<ViewSide<float>> list, double delta = 0.01)
        {
            var x = list.OrderBy(x => x.Value).ToList();
            var ll = new List<ViewSide<float>>();
            ViewSide<float> LL = null;
            foreach (var item in x)
            {
                if (LL != null && LL.Clip == item.Clip && Math.Abs(LL.Value - item.Value) < delta)
                {
                    LL = item;
                }
                else
                {
                    ll.Add(item);
                    LL = item;
                }

            }
            return ll;
        }
    }
    public class ViewSide<T>
    {
        public IPathShape PathS { get; set; }
        public IPath Path { get; set; }
        public IPathClip Clip { get; set; }
        public T Value { get; set; }
    }

    /// <summary>
    /// Extends Pair with the shape, path and clip behind each side; the Left and Right values
    /// themselves come from the base class.
    /// </summary>
    public class ViewPair<T> : Pair<T>
    {
        public IPathShape LeftPathS { get; set; }
        public IPathShape RightPathS { get; set; }
        public IPath LeftPath { get; set; }
        public IPath RightPath { get; set; }

        public IPathClip LeftClip { get; set; }
        public IPathClip RightClip { get; set; }
        public void Get(IPathShape left, IPathShape right, Pair<T> pair)
        {
            LeftPathS = left;
            RightPathS = right;
            Left = pair.Left;
            Right = pair.Right;
        }

        public void Get(IPathShape left, IPathShape right, Pair<T> pair  ,IPath leftP,IPath rightP,IPathClip leftC = null, IPathClip rightC = null)
        {
            LeftPathS = left;
            RightPathS = right;
            Left = pair.Left;
            Right = pair.Right;
            LeftPath = leftP;
            RightPath = rightP;
            LeftClip = leftC;
            RightClip = rightC;
        }
        /// <summary>
        /// Fills all six references from the two PathShapeType objects, then copies both values
        /// from the pair.
        /// </summary>
        public void Get(PathShapeType left, PathShapeType right, Pair<T> pair)
        {
            LeftPathS  = left.PathS;
            RightPathS = right.PathS; 
            LeftPath   = left.Path ;
            RightPath  = right.Path; 
            LeftClip   = left.Clip;
            RightClip  = right.Clip;
            Left = pair.Left;
            Right = pair.Right;
        }
    }
    /// <summary>
    /// Bundles the path, shape and clip of one side so that callers pass one object per side.
    /// </summary>
    public class PathShapeType
    {
        public IPath Path { get; set; }
        public IPathShape PathS { get; set; }
        public IPathClip Clip { get; set; }
    }
}
