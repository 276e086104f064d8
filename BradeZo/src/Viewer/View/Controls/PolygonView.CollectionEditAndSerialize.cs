/*
 * Builds, edits, transforms and persists the segment list of a polygon shape. PolygonCollection
 * holds PolygonInfo segments whose clips are lines, arcs or cubic curves, and each clip's handles
 * are also registered in a point list through PointsAdd. Add turns connected source paths into
 * segments, while NextPath and ChangeVerbType drive interactive drawing through CurrentPolygon and
 * the shared arcOtherSide flag. Move, Resize, Rotate, Serialize and Clone walk Polygons while
 * holding lockPolygons. Deserialize and Clone end by installing the collection on the owning
 * PolygonView and calling its Finished.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using SkiaSharp;
using static BradeZo.Modules.Algorithm.GeometryHelper;
using static BradeZo.Viewer.View.SCanvas.PathRelation;
using Point = System.Windows.Point;

namespace BradeZo.Viewer.View.Controls
{
    public partial class PolygonView
    {
        /// <summary>
        /// Pairs an item with a group index, which is -1 unless a group is given to the
        /// constructor.
        /// </summary>
        public class ItemWithGroup
        {
            public Items.Item Item { get; set; }
            public int Group { get; set; } = -1;
            public ItemWithGroup(Items.Item item, int group = -1)
            {
                this.Item = item;
                this.Group = group;
            }
        }

        /// <summary>
        /// Carries a clip and its grouped items, with AddIn defaulting to true and Group defaulting
        /// to -1.
        /// </summary>
        public class PrepareSplitInfo
        {
            public IPathClip Clip { get; set; }
            public List<ItemWithGroup> Items { get; set; }
            public bool AddIn { get; set; } = true;
            public int Group { get; set; } = -1;
        }

        public partial class PolygonCollection : ISerialize, ICopiable
        {
            /// <summary>
            /// Appends a source path as one or more segments. A line, arc or Bezier becomes one new
            /// PolygonInfo, and a PolygonView contributes a copy of each of its own segments. The
            /// connection types on pathItem decide whether the new segment is taken in reverse.
            /// </summary>
            public void Add(PathRelationItem pathItem)
            {
                IPath path = pathItem.Src;

                PolygonInfo polygonTmp = null;

                // other is true when the next connection is SE or SS, or when there is no next
                // connection and the previous one is EE or ES. In those cases the segment is taken
                // end first.
                var other = false;
                if (pathItem.NextType == ConnType.SE || pathItem.NextType == ConnType.SS)
                    other = true;
                else if (pathItem.NextType == null
                    && (pathItem.PrevType == ConnType.EE || pathItem.PrevType == ConnType.ES))
                {
                    other = true;
                }

                if (path is LineView line)
                {
                    polygonTmp = new PolygonInfo(PolygonInfo.VerbTypeEnum.Line, Parent);
                    var clip = polygonTmp.Path as LineClip;
                    // Reversing a line swaps its endpoints, so P1 holds the source's end point and
                    // P2 its start point.
                    clip.P1 = new PointHandler { Point = other ? path.GetEndPoint() : path.GetStartPoint(), Parent = Parent };
                    clip.P2 = new PointHandler { Point = other ? path.GetStartPoint() : path.GetEndPoint(), Parent = Parent };
                    clip.CalcBound();
                    clip.StartPoint = clip.P1;
                    clip.EndPoint = clip.P2;

                    // The new handles are also registered in the collection's point list, in P1
                    // then P2 order.
                    PointsAdd(clip.P1);
                    PointsAdd(clip.P2);

                    Polygons.Add(polygonTmp);
                }
                else if (path is ArcView arc)
                {
                    polygonTmp = new PolygonInfo(PolygonInfo.VerbTypeEnum.Arc, Parent);
                    var clip = polygonTmp.Path as ArcClip;
                    // An arc is never reversed by swapping points: P1 and P2 keep the source's
                    // start and end, and the reversal is recorded in ArcOtherSide instead.
                    clip.P1 = new PointHandler { Point = path.GetStartPoint(), Parent = Parent };
                    clip.P2 = new PointHandler { Point = path.GetEndPoint(), Parent = Parent };
                    // Samples the arc at a distance of half its PathLength from the start point,
                    // and uses that position as the radius handle. For example, an arc with
                    // PathLength 100 gives the point 50 along it.
                    arc.GetPosAndTangent(path.GetStartPoint(), arc.PathLength / 2.0, out Point pos, out double r);

                    clip.RadiusPoint = pos;
                    clip.RadiusP = new PointHandler { Point = pos, Parent = Parent };
                    clip.Center = arc.Center;
                    // CalcRadiusPoint is called only once P1, P2, RadiusPoint and Center are all
                    // in place, and before CalcBound.
                    clip.CalcRadiusPoint(clip.RadiusPoint);
                    clip.CalcBound();
                    clip.StartPoint = clip.P1;
                    clip.EndPoint = clip.P2;

                    clip.ArcOtherSide = other;

                    // A reversed arc registers its endpoints end first, so the point list follows
                    // the reversed direction while P1 and P2 stay unchanged. The radius handle is
                    // registered last in both cases.
                    if (!clip.ArcOtherSide)
                    {
                        PointsAdd(clip.P1);
                        PointsAdd(clip.P2);
                    }
                    else
                    {
                        PointsAdd(clip.P2);
                        PointsAdd(clip.P1);
                    }
                    PointsAdd(clip.RadiusP);

                    Polygons.Add(polygonTmp);
                }
                else if (path is BezierView bez)
                {
                    polygonTmp = new PolygonInfo(PolygonInfo.VerbTypeEnum.Cubic, Parent);
                    var clip = polygonTmp.Path as CubicClip;
                    // A reversed Bezier swaps both the endpoints and the control points, so each
                    // control stays beside its own endpoint. For example, start A, end B, C1, C2
                    // becomes P1 = B, C1 = C2, C2 = C1, P2 = A.
                    clip.P1 = new PointHandler { Point = other ? path.GetEndPoint() : path.GetStartPoint(), Parent = Parent };
                    clip.P2 = new PointHandler { Point = other ? path.GetStartPoint() : path.GetEndPoint(), Parent = Parent };
                    clip.C1 = new PointHandler { Point = other ? bez.C2 : bez.C1, Parent = Parent };
                    clip.C2 = new PointHandler { Point = other ? bez.C1 : bez.C2, Parent = Parent };
                    clip.CalcBound();
                    clip.StartPoint = clip.P1;
                    clip.EndPoint = clip.P2;

                    // Only the endpoints are registered here; C1 and C2 are not added to the point
                    // list.
                    PointsAdd(clip.P1);
                    PointsAdd(clip.P2);

                    Polygons.Add(polygonTmp);
                }
                else if (path is PolygonView poly)
                {
                    // Segments of a nested polygon are copied one at a time. The other flag is not
                    // applied to them, so each copy keeps its stored direction and ArcOtherSide.
                    poly.Polygons.Foreach(info =>
                    {
                        polygonTmp = new PolygonInfo(info.VerbType, Parent);
                        // Create builds the copy from the source segment's clip, with isDrawing
                        // set. The copy's handles are then registered in the same per-type order
                        // used for single paths.
                        polygonTmp.Create(info.Path, isDrawing: true);

                        if (polygonTmp.Path is LineClip lclip)
                        {
                            PointsAdd(lclip.P1);
                            PointsAdd(lclip.P2);
                        }
                        else if (polygonTmp.Path is ArcClip aclip)
                        {
                            if (!aclip.ArcOtherSide)
                            {
                                PointsAdd(aclip.P1);
                                PointsAdd(aclip.P2);
                            }
                            else
                            {
                                PointsAdd(aclip.P2);
                                PointsAdd(aclip.P1);
                            }
                            PointsAdd(aclip.RadiusP);
                        }
                        else if (polygonTmp.Path is CubicClip cclip)
                        {
                            PointsAdd(cclip.P1);
                            PointsAdd(cclip.P2);
                        }

                        Polygons.Add(polygonTmp);
                    });

                }
            }

            /// <summary>
            /// Commits the segment being drawn and starts the next one. The current segment's
            /// handles are registered only at this point, in the same per-type order as Add. A
            /// fresh segment of the requested type is then created at p and becomes CurrentPolygon.
            /// On the first call CurrentPolygon is null, so only the new segment is started.
            /// </summary>
            public void NextPath(Point p, PolygonInfo.VerbTypeEnum type)
            {
                if (CurrentPolygon != null)
                {
                    if (CurrentPolygon.Path is LineClip lclip)
                    {
                        PointsAdd(lclip.P1);
                        PointsAdd(lclip.P2);
                    }
                    else if (CurrentPolygon.Path is ArcClip aclip)
                    {
                        if (!aclip.ArcOtherSide)
                        {
                            PointsAdd(aclip.P1);
                            PointsAdd(aclip.P2);
                        }
                        else
                        {
                            PointsAdd(aclip.P2);
                            PointsAdd(aclip.P1);
                        }
                        PointsAdd(aclip.RadiusP);
                    }
                    else if (CurrentPolygon.Path is CubicClip cclip)
                    {
                        PointsAdd(cclip.P1);
                        PointsAdd(cclip.P2);
                    }
                }

                CurrentPolygon = new PolygonInfo(type, Parent);
                // A new arc takes the collection-wide arcOtherSide flag, which ChangeVerbType can
                // toggle. The flag is set before Create builds the segment at p.
                if (CurrentPolygon.Path is ArcClip cclip1) cclip1.ArcOtherSide = arcOtherSide;
                CurrentPolygon.Create(p, isDrawing: true);
                Polygons.Add(CurrentPolygon);
            }

            public void Finished()
            {

            }

            /// <summary>
            /// Replaces the segment being drawn with one of another type that starts at the same
            /// point, and does nothing when no segment is in progress. The old segment is deleted
            /// and removed from Polygons before the replacement is created and appended, so
            /// Polygons still ends with CurrentPolygon.
            /// </summary>
            public void ChangeVerbType(PolygonInfo.VerbTypeEnum type)
            {
                if (CurrentPolygon != null)
                {
                    var pos = CurrentPolygon.Path.StartPoint.Point;
                    // Choosing Arc while an arc is already current flips arcOtherSide, so repeated
                    // Arc selections alternate the side. The flipped value stays in effect for
                    // arcs started later by NextPath.
                    if (CurrentPolygon.VerbType == PolygonInfo.VerbTypeEnum.Arc && type == PolygonInfo.VerbTypeEnum.Arc)
                        arcOtherSide = !arcOtherSide;

                    CurrentPolygon.Delete();
                    Polygons.Remove(CurrentPolygon);

                    CurrentPolygon = new PolygonInfo(type, Parent);
                    if (CurrentPolygon.Path is ArcClip cclip) cclip.ArcOtherSide = arcOtherSide;
                    CurrentPolygon.Create(pos, isDrawing: true);
                    Polygons.Add(CurrentPolygon);
                }
            }

            /// <summary>
            /// Translates every segment by vector. Each handle is moved through SetPoint, and cubic
            /// control points move too, so shapes are preserved. The arc Center is a plain Point
            /// and is shifted directly.
            /// </summary>
            public void Move(Vector vector)
            {
                lock (lockPolygons)
                {
                    foreach (var poly in Polygons)
                    {
                        if (poly.Path is LineClip lclip)
                        {
                            lclip.P1.SetPoint(lclip.P1.Point + vector);
                            lclip.P2.SetPoint(lclip.P2.Point + vector);
                        }
                        else if (poly.Path is ArcClip aclip)
                        {
                            aclip.P1.SetPoint(aclip.P1.Point + vector);
                            aclip.P2.SetPoint(aclip.P2.Point + vector);
                            aclip.RadiusP.SetPoint(aclip.RadiusP.Point + vector);
                            aclip.Center += vector;
                        }
                        else if (poly.Path is CubicClip cclip)
                        {
                            cclip.P1.SetPoint(cclip.P1.Point + vector);
                            cclip.P2.SetPoint(cclip.P2.Point + vector);
                            cclip.C1.SetPoint(cclip.C1.Point + vector);
                            cclip.C2.SetPoint(cclip.C2.Point + vector);
                        }
                    }
                }
            }

            /// <summary>
            /// Scales every segment about mainCenter by xscale and yscale. Each handle's offset
            /// from its segment's ClipCenter is scaled, and the whole segment is then shifted by
            /// how far ClipCenter itself moves when scaled about mainCenter. Together these give
            /// the same result as scaling each handle about mainCenter.
            /// </summary>
            public void Resize(Point mainCenter, double xscale, double yscale)
            {
                lock (lockPolygons)
                {
                    foreach (var poly in Polygons)
                    {
                        if (poly.Path is LineClip lclip)
                        {
                            // Worked example: mainCenter (0,0), ClipCenter (10,0), P1 (8,0) and
                            // xscale 2. v1 = (2,0), which scales to (4,0). ClipCenter moves from x
                            // 10 to 20, so nv = (10,0). p1 = 10 - 4 = 6, and 6 + 10 gives 16,
                            // which is 8 scaled by 2.
                            Vector v1 = lclip.ClipCenter - lclip.P1.Point;
                            v1 = new Vector(v1.X * xscale, v1.Y * yscale);
                            Vector v2 = lclip.ClipCenter - lclip.P2.Point;
                            v2 = new Vector(v2.X * xscale, v2.Y * yscale);

                            double x = lclip.ClipCenter.X - mainCenter.X;
                            double y = lclip.ClipCenter.Y - mainCenter.Y;
                            double nx = x * xscale;
                            double ny = y * yscale;
                            // dx and dy are the displacement of ClipCenter. When both scales are 1
                            // this displacement is zero and the offsets are unchanged, so the
                            // segment does not move.
                            double dx = nx - x;
                            double dy = ny - y;
                            Vector nv = new Vector(dx, dy);

                            Point p1 = lclip.ClipCenter - v1;
                            Point p2 = lclip.ClipCenter - v2;

                            lclip.P1.SetPoint(p1 + nv);
                            lclip.P2.SetPoint(p2 + nv);
                        }
                        else if (poly.Path is ArcClip aclip)
                        {
                            Vector v1 = aclip.ClipCenter - aclip.P1.Point;
                            v1 = new Vector(v1.X * xscale, v1.Y * yscale);
                            Vector v2 = aclip.ClipCenter - aclip.P2.Point;
                            v2 = new Vector(v2.X * xscale, v2.Y * yscale);
                            Vector v3 = aclip.ClipCenter - aclip.RadiusP.Point;
                            v3 = new Vector(v3.X * xscale, v3.Y * yscale);

                            double x = aclip.ClipCenter.X - mainCenter.X;
                            double y = aclip.ClipCenter.Y - mainCenter.Y;
                            double nx = x * xscale;
                            double ny = y * yscale;
                            double dx = nx - x;
                            double dy = ny - y;
                            Vector nv = new Vector(dx, dy);

                            Point p1 = aclip.ClipCenter - v1;
                            Point p2 = aclip.ClipCenter - v2;
                            Point p3 = aclip.ClipCenter - v3;

                            // The arc's radius handle is placed first, and CalcRadiusPoint runs
                            // again after each endpoint moves so the arc is recomputed from the
                            // updated radius point. Center is not scaled directly here.
                            aclip.RadiusP.SetPoint(p3 + nv);
                            aclip.P1.SetPoint(p1 + nv);
                            aclip.CalcRadiusPoint(aclip.RadiusP.Point);
                            aclip.P2.SetPoint(p2 + nv);
                            aclip.CalcRadiusPoint(aclip.RadiusP.Point);
                        }
                        else if (poly.Path is CubicClip cclip)
                        {
                            Vector v1 = cclip.ClipCenter - cclip.P1.Point;
                            v1 = new Vector(v1.X * xscale, v1.Y * yscale);
                            Vector v2 = cclip.ClipCenter - cclip.P2.Point;
                            v2 = new Vector(v2.X * xscale, v2.Y * yscale);
                            Vector v3 = cclip.ClipCenter - cclip.C1.Point;
                            v3 = new Vector(v3.X * xscale, v3.Y * yscale);
                            Vector v4 = cclip.ClipCenter - cclip.C2.Point;
                            v4 = new Vector(v4.X * xscale, v4.Y * yscale);

                            double x = cclip.ClipCenter.X - mainCenter.X;
                            double y = cclip.ClipCenter.Y - mainCenter.Y;
                            double nx = x * xscale;
                            double ny = y * yscale;
                            double dx = nx - x;
                            double dy = ny - y;
                            Vector nv = new Vector(dx, dy);

                            Point p1 = cclip.ClipCenter - v1;
                            Point p2 = cclip.ClipCenter - v2;
                            Point p3 = cclip.ClipCenter - v3;
                            Point p4 = cclip.ClipCenter - v4;

                            cclip.P1.SetPoint(p1 + nv);
                            cclip.P2.SetPoint(p2 + nv);
                            cclip.C1.SetPoint(p3 + nv);
                            cclip.C2.SetPoint(p4 + nv);
                        }
                    }
                }
            }

            /// <summary>
            /// Rotates every segment by radian about mainCenter. For each segment, the angle and
            /// distance of every handle from PathCenter are stored on the clip. PathCenter is then
            /// rotated about mainCenter to give focusNormal. Each handle is rebuilt at its old
            /// distance from focusNormal, with radian added to its old angle, so the segment turns
            /// rigidly, and PathCenter finally becomes focusNormal.
            /// </summary>
            public void Rotate(Point mainCenter, double radian)
            {
                lock (lockPolygons)
                {
                    foreach (var poly in Polygons)
                    {
                        if (poly.Path is LineClip lclip)
                        {
                            // ro is the angle from mainCenter to PathCenter. Adding radian to it
                            // while keeping the distance dis gives the rotated centre.
                            double ro = GeometryHelper.Radian(mainCenter, lclip.PathCenter, 0.0);
                            lclip.RadianOriginP1 = GeometryHelper.Radian(lclip.PathCenter, lclip.P1.Point, 0.0);
                            lclip.RadianOriginP2 = GeometryHelper.Radian(lclip.PathCenter, lclip.P2.Point, 0.0);
                            lclip.DisP1 = GeometryHelper.Dist(lclip.PathCenter, lclip.P1.Point);
                            lclip.DisP2 = GeometryHelper.Dist(lclip.PathCenter, lclip.P2.Point);
                            lclip.RadianOrigin = ro;

                            double dis = GeometryHelper.Dist(lclip.PathCenter, mainCenter);
                            Point focusNormal = GeometryHelper.GetPointOnCircle(mainCenter, dis, lclip.RadianOrigin + radian);

                            // Adding the same radian to each handle's own angle turns the segment
                            // about its centre by the same amount that the centre turns about
                            // mainCenter.
                            double rp1 = lclip.RadianOriginP1 + radian;
                            double rp2 = lclip.RadianOriginP2 + radian;

                            lclip.P1.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, lclip.DisP1, rp1));
                            lclip.P2.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, lclip.DisP2, rp2));
                            lclip.PathCenter = focusNormal;
                        }
                        else if (poly.Path is ArcClip aclip)
                        {
                            double ro = GeometryHelper.Radian(mainCenter, aclip.PathCenter, 0.0);
                            aclip.RadianOriginP1 = GeometryHelper.Radian(aclip.PathCenter, aclip.P1.Point, 0.0);
                            aclip.RadianOriginP2 = GeometryHelper.Radian(aclip.PathCenter, aclip.P2.Point, 0.0);
                            aclip.RadianOriginRadiusP = GeometryHelper.Radian(aclip.PathCenter, aclip.RadiusP.Point, 0.0);
                            aclip.RadianOriginCenter = GeometryHelper.Radian(aclip.PathCenter, aclip.Center, 0.0);
                            aclip.DisP1 = GeometryHelper.Dist(aclip.PathCenter, aclip.P1.Point);
                            aclip.DisP2 = GeometryHelper.Dist(aclip.PathCenter, aclip.P2.Point);
                            aclip.DisRadiusP = GeometryHelper.Dist(aclip.PathCenter, aclip.RadiusP.Point);
                            aclip.DisCenter = GeometryHelper.Dist(aclip.PathCenter, aclip.Center);
                            aclip.RadianOrigin = ro;

                            double dis = GeometryHelper.Dist(aclip.PathCenter, mainCenter);
                            Point focusNormal = GeometryHelper.GetPointOnCircle(mainCenter, dis, aclip.RadianOrigin + radian);

                            double rp1 = aclip.RadianOriginP1 + radian;
                            double rp2 = aclip.RadianOriginP2 + radian;
                            double rpr = aclip.RadianOriginRadiusP + radian;
                            double rpc = aclip.RadianOriginCenter + radian;

                            // For arcs, Center and the radius handle are rotated like the
                            // endpoints. CalcRadiusPoint then refreshes the arc from the rotated
                            // radius point.
                            aclip.Center = GeometryHelper.GetPointOnCircle(focusNormal, aclip.DisCenter, rpc);
                            aclip.RadiusP.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, aclip.DisRadiusP, rpr));
                            aclip.P1.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, aclip.DisP1, rp1));
                            aclip.P2.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, aclip.DisP2, rp2));

                            aclip.CalcRadiusPoint(aclip.RadiusP.Point);
                            aclip.PathCenter = focusNormal;
                        }
                        else if (poly.Path is CubicClip cclip)
                        {
                            double ro = GeometryHelper.Radian(mainCenter, cclip.PathCenter, 0.0);
                            cclip.RadianOriginP1 = GeometryHelper.Radian(cclip.PathCenter, cclip.P1.Point, 0.0);
                            cclip.RadianOriginP2 = GeometryHelper.Radian(cclip.PathCenter, cclip.P2.Point, 0.0);
                            cclip.RadianOriginC1 = GeometryHelper.Radian(cclip.PathCenter, cclip.C1.Point, 0.0);
                            cclip.RadianOriginC2 = GeometryHelper.Radian(cclip.PathCenter, cclip.C2.Point, 0.0);
                            cclip.DisP1 = GeometryHelper.Dist(cclip.PathCenter, cclip.P1.Point);
                            cclip.DisP2 = GeometryHelper.Dist(cclip.PathCenter, cclip.P2.Point);
                            cclip.DisC1 = GeometryHelper.Dist(cclip.PathCenter, cclip.C1.Point);
                            cclip.DisC2 = GeometryHelper.Dist(cclip.PathCenter, cclip.C2.Point);
                            cclip.RadianOrigin = ro;

                            double dis = GeometryHelper.Dist(cclip.PathCenter, mainCenter);
                            Point focusNormal = GeometryHelper.GetPointOnCircle(mainCenter, dis, cclip.RadianOrigin + radian);

                            double rp1 = cclip.RadianOriginP1 + radian;
                            double rp2 = cclip.RadianOriginP2 + radian;
                            double rpc1 = cclip.RadianOriginC1 + radian;
                            double rpc2 = cclip.RadianOriginC2 + radian;

                            cclip.P1.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, cclip.DisP1, rp1));
                            cclip.P2.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, cclip.DisP2, rp2));
                            // Control points are rotated with the endpoints, so the curve keeps
                            // its shape.
                            cclip.C1.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, cclip.DisC1, rpc1));
                            cclip.C2.SetPoint(GeometryHelper.GetPointOnCircle(focusNormal, cclip.DisC2, rpc2));

                            cclip.PathCenter = focusNormal;
                        }
                    }
                }
            }

            public void MouseUp(Point p)
            {
            }

            public void MouseDown(Point p)
            {
            }


            /// <summary>
            /// Produces an object with a single "Polygons" array holding one entry per segment, in
            /// list order. Each entry's ChipType is the clip's runtime class name, and Deserialize
            /// matches it against nameof of the clip classes. Points are written as strings by
            /// CoreHelper.convertToString.
            /// </summary>
            public JObject Serialize()
            {
                JObject pathList = new JObject();
                var polygons = new JArray();
                lock (lockPolygons)
                {
                    foreach (var info in Polygons)
                    {
                        var poly = info.Path;

                        var jobj = new JObject();
                        // A clip of any type other than the three handled below is written with
                        // ChipType alone.
                        jobj.Add(new JProperty("ChipType", poly.GetType().Name));
                        if (poly is LineClip)
                        {
                            jobj.Add(new JProperty("P1", CoreHelper.convertToString((poly as LineClip).P1.Point)));
                            jobj.Add(new JProperty("P2", CoreHelper.convertToString((poly as LineClip).P2.Point)));
                        }
                        else if (poly is CubicClip)
                        {
                            jobj.Add(new JProperty("P1", CoreHelper.convertToString((poly as CubicClip).P1.Point)));
                            jobj.Add(new JProperty("P2", CoreHelper.convertToString((poly as CubicClip).P2.Point)));
                            jobj.Add(new JProperty("C1", CoreHelper.convertToString((poly as CubicClip).C1.Point)));
                            jobj.Add(new JProperty("C2", CoreHelper.convertToString((poly as CubicClip).C2.Point)));
                        }
                        else if (poly is ArcClip)
                        {
                            jobj.Add(new JProperty("P1", CoreHelper.convertToString((poly as ArcClip).P1.Point)));
                            jobj.Add(new JProperty("P2", CoreHelper.convertToString((poly as ArcClip).P2.Point)));
                            jobj.Add(new JProperty("RadiusP", CoreHelper.convertToString((poly as ArcClip).RadiusP.Point)));
                            // Arcs also store Radius as a number, along with Center and
                            // ArcOtherSide. Deserialize rebuilds the arc from its points and does
                            // not read Radius.
                            jobj.Add(new JProperty("Radius", (poly as ArcClip).Radius));
                            jobj.Add(new JProperty("Center", CoreHelper.convertToString((poly as ArcClip).Center)));
                            jobj.Add(new JProperty("ArcOtherSide", (poly as ArcClip).ArcOtherSide));
                        }

                        polygons.Add(jobj);
                    }
                }
                pathList.Add(new JProperty("Polygons", polygons));
                return pathList;
            }

            /// <summary>
            /// Rebuilds segments from a "Polygons" array in the form Serialize writes, and installs
            /// them on obj as the owning PolygonView. Returns without changes when obj is null.
            /// Each rebuilt segment is appended to Polygons and its handles are registered in the
            /// same per-type order as Add.
            /// </summary>
            public void Deserialize(object obj, JObject jobj)
            {
                if (obj == null) return;
                var view = obj as PolygonView;
                Parent = view;
                // AttachPoints is replaced with a new collection bound to the view before any
                // segment is read.
                AttachPoints = new AttachPointCollection(view);
                if (jobj["Polygons"] != null)
                {
                    var polys = jobj["Polygons"] as JArray;
                    PolygonInfo info = null;
                    foreach (var item in polys)
                    {
                        // Entries whose ChipType matches none of the three clip names are skipped.
                        var typestr = item["ChipType"].ToString();
                        if (typestr == nameof(LineClip))
                        {
                            info = new PolygonInfo(PolygonInfo.VerbTypeEnum.Line, Parent);

                            var clip = info.Path as LineClip;
                            clip.P1 = new PointHandler { Point = CoreHelper.fromString<Point>(item["P1"], null), Parent = Parent };
                            clip.P2 = new PointHandler { Point = CoreHelper.fromString<Point>(item["P2"], null), Parent = Parent };
                            clip.CalcBound();
                            clip.StartPoint = clip.P1;
                            clip.EndPoint = clip.P2;

                            if (info.Path is LineClip lineClip)
                            {
                                PointsAdd(lineClip.P1);
                                PointsAdd(lineClip.P2);
                            }
                            Polygons.Add(info);
                        }
                        else if (typestr == nameof(CubicClip))
                        {
                            info = new PolygonInfo(PolygonInfo.VerbTypeEnum.Cubic, Parent);

                            var clip = info.Path as CubicClip;
                            clip.P1 = new PointHandler { Point = CoreHelper.fromString<Point>(item["P1"], null), Parent = Parent };
                            clip.P2 = new PointHandler { Point = CoreHelper.fromString<Point>(item["P2"], null), Parent = Parent };
                            clip.C1 = new PointHandler { Point = CoreHelper.fromString<Point>(item["C1"], null), Parent = Parent };
                            clip.C2 = new PointHandler { Point = CoreHelper.fromString<Point>(item["C2"], null), Parent = Parent };
                            clip.CalcBound();
                            clip.StartPoint = clip.P1;
                            clip.EndPoint = clip.P2;

                            if (info.Path is CubicClip cubicClip)
                            {
                                PointsAdd(cubicClip.P1);
                                PointsAdd(cubicClip.P2);
                            }
                            Polygons.Add(info);
                        }
                        else if (typestr == nameof(ArcClip))
                        {
                            info = new PolygonInfo(PolygonInfo.VerbTypeEnum.Arc, Parent);

                            var clip = info.Path as ArcClip;
                            // A missing ArcOtherSide reads as false. It is read before the handles
                            // are registered, because it sets their order.
                            clip.ArcOtherSide = (bool?)item["ArcOtherSide"] ?? false;
                            clip.P1 = new PointHandler { Point = CoreHelper.fromString<Point>(item["P1"], null), Parent = Parent };
                            clip.P2 = new PointHandler { Point = CoreHelper.fromString<Point>(item["P2"], null), Parent = Parent };
                            // The stored RadiusP feeds both RadiusPoint and the radius handle.
                            // CalcRadiusPoint works from it and the stored Center rather than from
                            // Radius.
                            var radiusPoint = CoreHelper.fromString<Point>(item["RadiusP"], null);
                            clip.RadiusPoint = radiusPoint;
                            clip.RadiusP = new PointHandler { Point = radiusPoint, Parent = Parent };
                            clip.Center = CoreHelper.fromString<Point>(item["Center"], null);
                            clip.CalcRadiusPoint(radiusPoint);
                            clip.CalcBound();
                            clip.StartPoint = clip.P1;
                            clip.EndPoint = clip.P2;

                            if (info.Path is ArcClip arcClip)
                            {
                                if (!arcClip.ArcOtherSide)
                                {
                                    PointsAdd(arcClip.P1);
                                    PointsAdd(arcClip.P2);
                                }
                                else
                                {
                                    PointsAdd(arcClip.P2);
                                    PointsAdd(arcClip.P1);
                                }
                                PointsAdd(arcClip.RadiusP);
                            }
                            Polygons.Add(info);
                        }
                    }
                }
                // The view receives this collection, and Finished runs even when the "Polygons"
                // array is absent.
                view.Polygons = this;

                view.Finished(silent: false);
            }

            /// <summary>
            /// Copies every segment into a new collection for obj. obj must be a PolygonView,
            /// because the copy is assigned to its Polygons and Finished is called on it. Source
            /// segments are read under lockPolygons, and each PolygonInfo is cloned against the new
            /// collection and parent.
            /// </summary>
            public PolygonCollection Clone(object obj = null)
            {
                var parent = obj as PolygonView;
                var c = new PolygonCollection(parent);
                lock (lockPolygons)
                {
                    // Clear runs first so that the copy holds only the cloned segments.
                    c.Clear();
                    foreach (var info in Polygons)
                    {
                        var i = info.Clone(c, parent);
                        c.Add(i);
                    }
                }

                parent.Polygons = c;
                parent.Finished(silent: false);

                return c;
            }

            /// <summary>
            /// Entry point for ICopiable. It delegates to Clone, so it has the same requirement on
            /// obj.
            /// </summary>
            public ICopiable IClone(object obj = null)
            {
                return Clone(obj);
            }
        }
    }
}
