/*
 * Locates points on a composite path made of line, arc and cubic clips, converts between
 * whole-path ratios and per-clip ratios, and splits the path into standalone items at given cut
 * positions. SearchPoint underlies the hit tests: it finds the nearest clip within a tolerance
 * and, by default, turns its local ratio into a whole-path ratio through Polygons.GetRatio, while
 * GetPosAndTangent goes the other way through Polygons.GetClipRatio. Split drives SplitChild
 * through a shared list of PrepareSplitInfo entries, one per clip, which holds a whole copy of
 * that clip and then the cut pieces. CalcAreaLocks samples positions along the path to mark grid
 * cells, and the static members register display and saved properties, toolbox metadata and
 * drawing resources.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Geometry;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Numerics;
using System.Reflection;
using System.Security.AccessControl;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Viewer;
using BradeZo.View.Widgets;

using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;

namespace BradeZo.Viewer.View.Controls
{
    public partial class PolygonView : PathViewBase, IPath
    {
        public Tuple<float, IPathClip> SearchPoint(System.Windows.Point p, double delta = 20d, bool convertToMain = true)
        {
            float t = -1;
            // distMin starts at MaxValue so the first clip that hits always becomes the best
            // match; tCur and clip then track the nearest hit so far.
            double distMin = double.MaxValue;
            float tCur = -1;
            IPathClip clip = null;
            Polygons.Foreach(info =>
            {
                float m = -1;
                // Each clip type has its own search returning a clip-local ratio, or -1 when p is
                // farther than delta from that clip; a clip of any other type leaves m at -1 and
                // is skipped.
                if (info.Path is LineClip line)
                    m = LineView.SearchPoint(p, line.P1.Point, line.P2.Point, delta);
                else if (info.Path is ArcClip arc)
                    m = ArcView.SearchPoint(p, arc.Center, arc.Radius, arc.P1.Point, arc.P2.Point, delta);
                else if (info.Path is CubicClip c)
                    m = c.BeizerFlatten.LUT_FlattenSearchPoint(p, delta);
                if (m == -1) return;
                // The hit is turned back into a position so clips can be compared by true distance
                // to p; the strict less-than keeps the clip visited first on a tie.
                if (info.Path.GetPosAndTangent(info.Path.StartPoint.Point, m, out var p1, out _))
                {
                    var v = GeometryHelper.Dist(p1, p);
                    if (v < distMin)
                    {
                        distMin = v;
                        tCur = m;
                        clip = info.Path;
                    }
                }
            });
            if (clip == null)
                return new Tuple<float, IPathClip>(-1, null);
            // With convertToMain the clip-local ratio becomes a ratio over the whole polygon,
            // which is what GetPosAndTangent and the other callers in this class expect; otherwise
            // the clip-local ratio is returned with its clip.
            if (convertToMain)
                t = (float)Polygons.GetRatio(clip, tCur);
            else t = tCur;
            return new Tuple<float, IPathClip>(t, clip);
        }
        public bool PathMouseNearly(Point p, out Point pathPoint, out double pathTangent, double delta = 20d)
        {
            // The outputs are NaN when nothing is within delta, so callers must check the return
            // value before using them.
            pathPoint = new Point(double.NaN, double.NaN);
            pathTangent = double.NaN;
            var ct = SearchPoint(p, delta);
            if (ct.Item1 == -1) return false;
            // ct.Item1 is a float, so this binds to the ratio overload rather than the distance
            // overload, and it is a whole-path ratio because SearchPoint converts by default.
            GetPosAndTangent(GetStartPoint(), ct.Item1, out var pos, out var tangent);
            pathPoint = pos;
            pathTangent = tangent;
            return true;
        }

        /// <summary>
        /// Same as SearchPoint but with a tight default tolerance of 0.5, so only points lying
        /// practically on the path match.
        /// </summary>
        public Tuple<float, IPathClip> PointIsInside(Point p, double delta = 0.5)
        {
            return SearchPoint(p, delta);
        }

        /// <summary>
        /// Returns where p lies between startPoint and endPoint as a fraction measured from
        /// startPoint, or -1 with no clip when any of the three points misses the path, p falls
        /// outside the span, or both ends map to the same ratio, which would make range zero.
        /// </summary>
        public Tuple<float, IPathClip> PointIsInside(Point p, Point startPoint, Point endPoint,
            double delta = 0.5)
        {
            var t1 = SearchPoint(startPoint, delta);
            var t2 = SearchPoint(endPoint, delta);
            
            var isExchange = false;
            // isExchange records that startPoint comes after endPoint along the path, so the
            // fraction must be measured backwards from the higher ratio.
            if (t1.Item1 > t2.Item1) isExchange = true;
            float t1Value = t1.Item1 < t2.Item1 ? t1.Item1 : t2.Item1;
            float t2Value = t1.Item1 < t2.Item1 ? t2.Item1 : t1.Item1;
            var t = SearchPoint(p, delta);
            if (t1Value  == -1 || t2Value  == -1 || t.Item1  == -1)
                return new Tuple<float, IPathClip>(-1, null);
            if (t.Item1 < t1Value || t.Item1 > t2Value)
                return new Tuple<float, IPathClip>(-1, null);
            if (t1Value  == t2Value )
                return new Tuple<float, IPathClip>(-1, null);
            var value = t.Item1 - t1Value;
            var range = t2Value - t1Value;
            // Example: start at 0.6, end at 0.2 and p at 0.3 give value 0.1 and range 0.4;
            // flipped, value becomes 0.3 and the result is 0.75, three quarters of the way from
            // start toward end.
            if (isExchange) value = range - value;
            return new Tuple<float, IPathClip>(value / range, t.Item2);
        }

        public bool GetPosAndTangent(Point startPoint, double distance, out Point pos,
            out double tangent)
        {
            pos = default;
            tangent = 0;
            // Converts a length along the path into a ratio, e.g. distance 50 on a path of length
            // 200 gives 0.25; a distance beyond PathLength gives t above 1 and the ratio overload
            // returns false.
            float t = (float)(distance/PathLength);
            return GetPosAndTangent(startPoint, t, out pos, out tangent);
        }

        public bool GetPosAndTangent(Point startPoint, float t, out Point pos,
            out double tangent)
        {
            pos = default;
            tangent = 0;
            // Only ratios above 1 are rejected here; everything else is handed on to
            // Polygons.GetClipRatio.
            if (t > 1) return false;
            bool isAnti = false;
            // When the caller measures from the end point (within 5 units of it) rather than from
            // the start, the ratio is mirrored and the angle turned by π so position and direction
            // follow the reversed travel. A closed path whose ends coincide fails the second test
            // and is never reversed.
            if (GeometryHelper.PointEquals(startPoint,
                    GetEndPoint(), 5d) &&
                !GeometryHelper.PointEquals(startPoint,
                    GetStartPoint(), 5d))
            {
                t = 1 - t;
                isAnti = true;
            }
            // Maps the whole-path ratio to the clip containing it and the ratio inside that clip;
            // a null clip or a NaN ratio means the position could not be resolved.
            var v = Polygons.GetClipRatio(t);
            if (v.Item1 == null ||double.IsNaN(v.Item2)) return false;

            pos = v.Item1.PathShape.Position((float)v.Item2)
                .ToPoint();
            var tg = v.Item1.PathShape.Tangent((float)v.Item2);
            // Math.Atan2 gives the tangent direction in radians.
            tangent = !isAnti ? Math.Atan2(tg.Y, tg.X) : Math.Atan2(tg.Y, tg.X) + Math.PI;
            return true;
        }

        /// <summary>
        /// Builds one standalone item covering the range prevClipRatio to curClipRatio of item's
        /// clip, both clip-local ratios, and queues it in that clip's PrepareSplitInfo under group.
        /// </summary>
        public void SplitChild(ViewSide<float> item,List<PrepareSplitInfo> prepares , float prevClipRatio, float curClipRatio,int group)
        {
            if (prevClipRatio == curClipRatio) return;
            Item cutItem = null;
            if (item.Clip is LineClip line)
            {
                Vector2 p1 = item.PathS.Position(prevClipRatio); 
                Vector2 p2 = item.PathS.Position(curClipRatio);
                // A range spanning nearly the whole clip (0 to 1 within 0.005), or collapsed at
                // either end, yields no piece; the return comes before Group is set, so the clip's
                // queued items and group stay as they were.
                if (prevClipRatio.Nearly(0, 0.005f) && curClipRatio.Nearly(1, 0.005f) ||
                    prevClipRatio.Nearly(0, 0.005f) && curClipRatio.Nearly(0, 0.005f) ||
                    prevClipRatio.Nearly(1, 0.005f) && curClipRatio.Nearly(1, 0.005f)) return;
                // Pieces whose endpoints are under 5 units apart are dropped, so cuts lying close
                // together do not create tiny slivers.
                if (GeometryHelper.Dist(p1.ToPoint(), p2.ToPoint()) < 5) return;
                cutItem = new BradeZo.Items.Line();
                var v = cutItem.View as LineView;
                v.P1 = p1.ToPoint();
                v.P2 = p2.ToPoint();
                v.CalcBound();
            }
            else if(item.Clip is ArcClip arc)
            {
                Vector2 p1 = item.PathS.Position(prevClipRatio); 
                Vector2 p2 = item.PathS.Position(curClipRatio);
                if (prevClipRatio.Nearly(0, 0.005f) && curClipRatio.Nearly(1, 0.005f) ||
                    prevClipRatio.Nearly(0, 0.005f) && curClipRatio.Nearly(0, 0.005f) ||
                    prevClipRatio.Nearly(1, 0.005f) && curClipRatio.Nearly(1, 0.005f)) return;
                if (GeometryHelper.Dist(p1.ToPoint(), p2.ToPoint()) < 5) return;
                cutItem = new BradeZo.Items.Arc();
                var v = cutItem.View as ArcView;
                v.P1 = p1.ToPoint();
                v.P2 = p2.ToPoint();
                // The arc piece reuses the source arc's center and radius; only its endpoints
                // change.
                v.Radius = arc.Radius;
                v.Center = arc.Center;
                v.CalcBound();
            }
            else if (item.Clip is CubicClip c)
            {
                var s = (item.PathS as System.Geometry.Bezier);
                if (prevClipRatio.Nearly(0, 0.005f) && curClipRatio.Nearly(1, 0.005f) ||
                    prevClipRatio.Nearly(0, 0.005f) && curClipRatio.Nearly(0, 0.005f) ||
                    prevClipRatio.Nearly(1, 0.005f) && curClipRatio.Nearly(1, 0.005f)) return;
                // Splitting the Bezier between the two ratios yields a sub-curve whose points 0 to
                // 3 become P1, C1, C2 and P2; it is dropped when its Length is under 5.
                var v = s.Split(prevClipRatio, curClipRatio);
                if (v.Length < 5) return;
                cutItem = new BradeZo.Items.Bezier();
                var t = cutItem.View as BezierView;
                t.P1 = v.Points[0].ToPoint();
                t.P2 = v.Points[3].ToPoint();
                t.C1 = v.Points[1].ToPoint();
                t.C2 = v.Points[2].ToPoint();
                t.CalcBound();
            }
            // Split queues an entry for each line, arc and cubic clip before any SplitChild call,
            // so the lookup is by clip identity.
            var info = prepares.Where(x => x.Clip == item.Clip).FirstOrDefault();
            info.Group = group;
            // When AddIn is set, whatever is queued for this clip is deleted and cleared once
            // before this piece is added, and AddIn is reset so later pieces for the clip
            // accumulate.
            if (info.AddIn)
            {
                info.AddIn = false;
                info.Items.ForEach(e => e.Item.View.Delete(false));
                info.Items.Clear();
            }
            info.Items.Add(new ItemWithGroup(cutItem,group));
        }
        
        /// <summary>
        /// Cuts the polygon at the positions in sides, creates a line, arc or Bezier item for each
        /// piece, adds them to the model, regroups connected pieces into path collections and
        /// deletes this polygon; returns the new views that are IPath.
        /// </summary>
        public List<IPath> Split(List<ViewSide<float>> sides)
        {
            if (sides == null || sides.Count == 0) return new List<IPath>();
            List<IPath> ret = new List<IPath>();
            // Each side arrives as a clip-local ratio and is rewritten in place to a whole-path
            // ratio so cuts on different clips can be sorted together; sides of other paths keep
            // their value.
            foreach (var side in sides)
            {
                if (side.Path != this) continue;
                int index = Polygons.IndexOf(side.Clip);
                if (index == -1) continue;
                double clipRatio = Polygons.GetRatio(side.Clip, side.Value);
                side.Value = (float)clipRatio;
            }
            int groupDefault = 0;
            List<PrepareSplitInfo> prepares = new List<PrepareSplitInfo>();
            // Every line, arc and cubic clip first gets a whole copy in group -1.
            Polygons.Foreach(polygon =>
            {
                var src = polygon.Path;
                if (src is LineClip line)
                {
                    BradeZo.Items.Line ol = new BradeZo.Items.Line();
                    var olv = ol.View as LineView;
                    olv.P1 = line.P1.Point;
                    olv.P2 = line.P2.Point;
                    olv.CalcBound();
                    prepares.Add(new PrepareSplitInfo(){Clip = src,Items = new List<ItemWithGroup>(){new ItemWithGroup(ol, -1)}});
                }
                else if (src is ArcClip arc)
                {
                    BradeZo.Items.Arc oa = new BradeZo.Items.Arc();
                    var oav = oa.View as ArcView;
                    oav.P1 = arc.P1.Point;
                    oav.P2 = arc.P2.Point;
                    oav.Radius = arc.Radius;
                    oav.Center = arc.Center;
                    oav.CalcBound();
                    prepares.Add(new PrepareSplitInfo(){Clip = src,Items = new List<ItemWithGroup>(){new ItemWithGroup(oa, -1)}});
                }
                else if (src is CubicClip cubic)
                {
                    BradeZo.Items.Bezier obe = new BradeZo.Items.Bezier();
                    var obev = obe.View as BezierView;
                    obev.P1 = cubic.P1.Point;
                    obev.P2 = cubic.P2.Point;
                    obev.C1 = cubic.C1.Point;
                    obev.C2 = cubic.C2.Point;
                    obev.CalcBound();
                    prepares.Add(new PrepareSplitInfo(){Clip = src,Items = new List<ItemWithGroup>(){new ItemWithGroup(obe, -1)}});
                }
            });
            // Sorting by whole-path ratio makes the loop walk the cuts in path order, so
            // consecutive cuts on one clip bound adjacent pieces.
            sides = sides.OrderBy(x => x.Value)
                .ToList();
            ViewSide<float> preItemSide = null;
            float preT = 0;
            float value2 = 0;
            float startT = 0;
            float endT = 0;
            ViewSide<float> endItemSide = null;
            // The loop runs one step past the last side; that extra step repeats the last side, so
            // it adds no piece but still advances the group counter, and the tail after the last
            // cut is made after the loop. sides is non-empty here, so sides[i - 1] is valid.
            for (int i = 0; i <= sides.Count; i++)
            {
                if (i != sides.Count)
                {
                    endItemSide = sides[i];
                    value2 = endItemSide.Value;
                }
                else
                {
                    endItemSide = sides[i - 1];
                    value2 = 1;
                }
                //index == -1表示这个位置不在a上
                if (endItemSide.Path != this) continue;
                int index = Polygons.IndexOf(endItemSide.Clip);
                if (index == -1) continue;
                (var itemSide, double clipRatio) = Polygons.GetClipRatio(endItemSide.Value);
                if (itemSide != endItemSide.Clip) //在圆弧和线段的连接点处会发生这种情况
                    continue;
                // Moving to a new clip first closes the previous clip from its last cut to its
                // end, and the new clip starts at 0. Example: cuts on clip A at 0.3 and clip B at
                // 0.5 give A 0 to 0.3 in group 0, then A 0.3 to 1 and B 0 to 0.5 both in group 1,
                // so the span across the joint stays together.
                if (preItemSide != null && preItemSide.Clip != endItemSide.Clip)
                    SplitChild(preItemSide,prepares,startT,1,groupDefault);
                if (preItemSide == null || preItemSide.Clip != endItemSide.Clip)
                    startT = 0;
                endT = (float)clipRatio;
                if (endItemSide.Path is PolygonView a)
                {
                    if (endItemSide.Clip.Parent != a) //这个线属于其他的A了
                        continue;
                    SplitChild(endItemSide, prepares,startT,endT,groupDefault);
                }

                startT = endT;
                preItemSide = endItemSide;
                preT = value2;
                // Each processed cut starts a new group; the piece after the last cut takes the
                // final value.
                groupDefault++;
            }
            if (preItemSide != null)
                SplitChild(preItemSide, prepares, startT, 1, groupDefault);

            // Items are flattened in clip order, the order the group -1 fill-in below relies on.
            List<ItemWithGroup> splitItems = new List<ItemWithGroup>();
            foreach(var prepare in prepares)
            {
                foreach (var item in prepare.Items)
                {
                    splitItems.Add(item);
                }
            }
            // Whole-piece copies still in group -1 join the group of the next grouped item after
            // them in splitItems. If none follows, they join the last grouped item. So a piece with no cut
            // is merged with a neighbouring cut segment.
            foreach (var c in splitItems)
            {
                try
                {
                    if (c.Group == -1)
                    {
                        int index = splitItems.IndexOf(c);
                        if (index + 1 < splitItems.Count)
                        {
                            var laterItems = splitItems.Skip(index + 1);
                            var e = laterItems.FirstOrDefault(x => x.Group != -1);
                            if (e != null)
                            {
                                c.Group = e.Group;
                            }
                            else
                            {
                                var lastGrouped = splitItems.LastOrDefault(x => x.Group != -1);
                                if (lastGrouped != null) c.Group = lastGrouped.Group;
                            }
                        }
                        else
                        {
                            var lastGrouped = splitItems.LastOrDefault(x => x.Group != -1);
                            if (lastGrouped != null) c.Group = lastGrouped.Group;
                        }
                    }
                }
                catch
                {
                    
                }

                // Items go to the editor network when one is set, otherwise to this view's model
                // network, on the current layer.
                INetwork ns = Global.Instance.AgvMapEditorObjectNetWork == null
                    ? Model.Network
                    : Global.Instance.AgvMapEditorObjectNetWork;
                Global.Instance.AddItems(c.Item , Global.Instance.CurrentLayer, ns);
                if (c.Item.View is IPath v ) ret.Add(v);
            }
            // Groups with more than one item, such as pieces on both sides of a clip joint, are
            // combined into one path collection; when no cut lands on this polygon, all copies
            // stay in group -1 and are combined back together.
            var groupfill = splitItems.GroupBy(x => x.Group)
                .ToList();
            foreach (var f in groupfill)
            {
                if (f.Count() > 1)
                    SCanvas.PathCollectionCreateFactory(f.Select(x => x.Item.View).ToList());
            }
            // The source polygon is removed only after its pieces have been added.
            this.Delete(false);
            return ret;
        }
        
        /// <summary>
        /// Rebuilds the grid cells this path covers: new locks are added first, the old ones are
        /// removed afterwards, and the bound is recomputed from the result.
        /// </summary>
        public override void CalcAreaLocks()
        {
            List<IAreaLock> areaLocksOld = NormalAreaLocks.ToList();
            double width = Size.Width;
            double height = Size.Height;
            HashSet<(int, int)> areaPoints = new HashSet<(int, int)>();
            // Samples roughly every 20 units with at least one interval: a path of length 105
            // gives 5 intervals and 6 samples at ratios 0, 0.2, and so on up to 1.
            int lengthP = (int)(PathLength / 20);
            lengthP = lengthP == 0 ? 1 : lengthP;
            Point? prev = null;
            for (int i = 0; i <= lengthP; i++)
            {
                float ratio = (float)i / lengthP;
                this.GetPosAndTangent(StartPoint, ratio, out var pos, out double ca);
                if (prev != null)
                {
                    // Cells crossed by the straight chord between consecutive samples go into a
                    // set, so a cell touched by several chords gets one lock.
                    GeometryHelper.GetLineSegmentAreas(areaPoints, prev.Value, pos);
                }

                prev = pos;
            }

            foreach (var item in areaPoints)
            {
                var areaLock = new AreaLock(item, Model, null) { IsAgvBound = true };
                NormalAreaLocks.Add(areaLock);
            }

            CalcAreaLocksBase(areaPoints);
            if (areaLocksOld.Count > 0)
            {
                // Old locks are removed by reference, so the new locks added above are untouched.
                foreach (IAreaLock item in areaLocksOld)
                    NormalAreaLocks.Remove(item);
            }

            NormalAreaLocksBound = AreaList.GetBound2(NormalAreaLocks);
        }
        /// <summary>
        /// Registers the base and path display properties, then FillColor as an edit-mode property
        /// shown with a color picker.
        /// </summary>
        static new public Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            PathHelper.addPropertyDetail(collection);
            var fillColorProperty = PPTHelper.PropertyAdd<PolygonView,Color>(collection, c => c.FillColor, CoreHelper.Map("填充颜色"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            fillColorProperty.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
            return collection.Map;
        }
        /// <summary>
        /// Lists what is persisted to the file system: Polygons, Direction and FillColor, plus the
        /// base and path properties.
        /// </summary>
        static new public Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            SavePropertyDetailHelper.PropertyAdd<PolygonView, PolygonCollection>(collection, c => c.Polygons, "Polygons", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetailHelper.PropertyAdd<PolygonView, DirectionEnum>(collection, c => c.Direction, "Direction", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetailHelper.PropertyAdd<PolygonView, Color>(collection, c => c.FillColor, "FillColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            PathHelper.addSavePropertyDetail(collection);
            return collection.Map;
        }
        /// <summary>
        /// Read once by reflection on the declaring type when the class is initialized.
        /// </summary>
        static new public List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType, false);
        /// <summary>
        /// Toolbox metadata tying this view to the Polygon item type and its drawing category.
        /// </summary>
        new static public SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "组合路径",
            ControlType = typeof(PolygonView),
            ItemType = typeof(BradeZo.Items.Polygon),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(PolygonView), "一般元件"),
            Icon2 = "\uEDDC",
            IconSize = 15d,
            ClickEvent = (object sender, RoutedEventArgs e) =>
            {
            },
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>() {
                new ParaCreation("起点", "请确认起点", 0, 0){
                    Action = (ParaCreation para, SDrawing sdrawing, string input) =>
                    {
                    }
                }
            }}
        };
        
        /// <summary>
        /// Static paints read Global.Instance.MapIsAntialias once at type initialization, so later
        /// changes to that setting do not reach them.
        /// </summary>
        private static SKPaint paintBtn = new SKPaint()
        {
            Color = CoreHelper.ToColor("#ffffff").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1
        };
        private static SKPaint paintBtnFill = new SKPaint()
        {
            Color = CoreHelper.ToColor("#7648BB").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint paintBtnFillHover = new SKPaint()
        {
            Color = CoreHelper.ToColor("#9C87BB").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
        };
        private static SKPaint paintBtnFillDown = new SKPaint()
        {
            Color = CoreHelper.ToColor("#45296F").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
        };

        /// <summary>
        /// These images are loaded from the application's Resources\Imgs folder when the type is
        /// initialized.
        /// </summary>
        private static string BezierPath = Associate.GetApplicationDirectory() + @"\Resources\Imgs\Bezier.png";
        private static string ArcPath = Associate.GetApplicationDirectory() + @"\Resources\Imgs\Arc.png";
        private static string LinePath = Associate.GetApplicationDirectory() + @"\Resources\Imgs\Line.png";
        private static SKImage BezierImg =DrawingAsset.GetImage(BezierPath);
        private static SKImage ArcImg =DrawingAsset.GetImage(ArcPath);
        private static SKImage LineImg =DrawingAsset.GetImage(LinePath);
        private static SKColor disablePath = CoreHelper.ToColor("#00FF0000").ToSKColor();
        private static SKColor unavailablePath = CoreHelper.ToColor("#00CBCBCB").ToSKColor();

        private static SKPaint lineGroundLine = new SKPaint()
        {
            Color = CoreHelper.ToColor("#BB4ED9").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };
        /// <summary>
        /// Pen 20 units wide.
        /// </summary>
        static System.Windows.Media.Pen WidenedPen { get; set; } = new System.Windows.Media.Pen(CoreHelper.ToBrush("#ff000000"), 20);
        /// <summary>
        /// Static initializers run in text order, so PropertyShow and PropertySave must stay above
        /// the dictionaries built from them, or those builders would receive null.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        public partial class PathClip : IPathClip
        {
            /// <summary>
            /// Setting Bound keeps the replaced value in PrevBound, so the area covered before the
            /// change stays available.
            /// </summary>
            public Rect Bound
            {
                get => bound;
                set
                {
                    PrevBound = bound;
                    bound = value;
                }
            }
            public Point PathCenter_Record
            {
                get => pwr;
                set => pwr = value;
            }

            /// <summary>
            /// Base clips provide no key; subclasses may override it.
            /// </summary>
            public virtual object KeyInfo =>  null;

            public Point PathCenter
            {
                get => pws;
                set => pws = value;
            }
            
            public IPathShape PathShape { get; set; }
            public PolygonView.PolygonInfo Info { get; set; }
            public double RadianOrigin { get; set; }
            public double Radian { get; set; }
            public Point ClipCenter { get; set; }
            public PolygonView Parent { get; set; }

            public PolygonView.PointHandler StartPoint { get; set; }
            public PolygonView.PointHandler EndPoint { get; set; }

            public virtual double StartPointRadian { get; }
            public virtual double EndPointRadian { get; }

            /// <summary>
            /// The base version only recomputes ClipCenter from the current Bound; it does not
            /// compute Bound itself.
            /// </summary>
            public virtual void CalcBound()
            {
                ClipCenter = GeometryHelper.GetCenter(Bound);
            }
            /// <summary>
            /// This and the drawing, routing and creation members below are defaults that do
            /// nothing or return an empty path, a zero rect, an empty list or false, for subclasses
            /// to override.
            /// </summary>
            public virtual void Draw(SKCanvas canvas, DrawingFromEnum from) { }

            public virtual SKPath GetRoutePath(RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2) { return new SKPath(); }

            public virtual Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2) { return new Rect(0, 0, 0, 0); }

            public virtual Rect GetRouteBound(InFromEnum inFrom, double ratio1, double ratio2, Action<object[]> Func) { return new Rect(0, 0, 0, 0); }

            public virtual void Create(Point p) { }

            public virtual void Drawing(Point p) { }

            public virtual void Delete() { }

            public virtual bool NextStep(Point p, out Point endPoint)
            {
                endPoint = default;
                return false;
            }

            public virtual List<Point> GetPath()
            {
                return new List<Point>();
            }
        }
    }
}
