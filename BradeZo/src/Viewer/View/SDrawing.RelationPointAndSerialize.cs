/*
 * Keeps connected paths joined when one endpoint of a line or Bézier view moves, and converts
 * drawing views to and from flat JSON objects. SetPointByRelationPathRadians asks
 * GetRelationPathRadians for the paths attached at the moved end and moves their shared endpoints
 * to the new point. It turns Bézier handles so the handles meeting at a joint point in opposite
 * directions, and it returns the point the caller should use, which may be snapped onto a
 * neighbor's line or direction. Serialize and DeserializeEntity both find a PropertySave
 * collection on the runtime type by reflection and walk its map: one writes each entry as a string
 * under its key, and the other parses the strings back and assigns them. Deserialize applies a
 * JSON object to a model's existing view and keeps a deep copy of the keys it did not consume in
 * UnparsedJObj, which Reparse later replays.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace BradeZo.Viewer.View
{
    public partial class SDrawing : ISDrawing, INotifyPropertyChanged, ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing, ICanGetViewPosition, ReparseObject, IGPropertyShowInMapOwner, ISimpleSerialize
    {
        /// <summary>
        /// Moves the paths attached at mePath's endpoint, chosen by type, so that they follow pIn,
        /// and returns the point the caller should use for that endpoint. The result starts as pIn.
        /// It is replaced by a point projected onto a collinear neighboring line, or by an
        /// angle-snapped point when mePath is a line. When both apply, the angle snap is set later
        /// and wins.
        /// </summary>
        public static System.Windows.Point SetPointByRelationPathRadians(IPath mePath, RelationTypeEnum type, System.Windows.Point pIn)
        {
            // ooldPoint is the return value; every branch that does not snap leaves it equal to
            // pIn.
            System.Windows.Point ooldPoint = pIn;
            // Each entry is a tuple: the attached path, a nullable number used only when matching
            // entries, and which end of that path touches mePath's chosen endpoint.
            var search = SDrawing.GetRelationPathRadians(mePath, type);
            // tPoint is mePath's current endpoint selected by type, and hPoint is its opposite
            // end; both are read before anything below moves.
            System.Windows.Point tPoint = type == RelationTypeEnum.StartPoint ? mePath.GetStartPoint() : mePath.GetEndPoint();
            System.Windows.Point hPoint = type == RelationTypeEnum.StartPoint ? mePath.GetEndPoint() : mePath.GetStartPoint();

            if (search != null && search.Count > 0)
            {
                if (search.Count >= 1)
                {
                    (IPath, double?, RadianTypeEnum) otherPath = default;
                    // A line neighbor is preferred; when no line is attached, FirstOrDefault
                    // yields the default tuple.
                    var lineFind = search.Where(x => x.Item1 is LineView).FirstOrDefault();

                    var (linePath, lineRadian, lineRadianType) = lineFind;
                    // When lineFind equals (null, null, Start), it is treated as "no line found"
                    // and the first attached entry of any kind is used instead.
                    if (!(linePath == null && lineRadian == null && lineRadianType == RadianTypeEnum.Start))
                        otherPath = lineFind;
                    else
                        otherPath = search.FirstOrDefault();

                    // Four line and curve combinations are handled below, and a neighbor of any
                    // other kind only has its attached end moved, in the else branch. If mePath is
                    // neither a line nor a curve while the neighbor is one, nothing is moved here.
                    if (otherPath.Item1 is LineView || otherPath.Item1 is BezierView) //이어지는 패스가 선이나 커브일때
                    {
                        // A line is being dragged next to a curve. The curve's attached endpoint
                        // jumps to pIn, and its handle at that end keeps its old length but is
                        // turned to rad, which is measured from the line's old endpoint toward
                        // pIn.
                        if (mePath is LineView && otherPath.Item1 is BezierView)
                        {
                            var lView = mePath as LineView;
                            var cView = otherPath.Item1 as BezierView;
                            var rad = GeometryHelper.Radian(tPoint, pIn, 0);
                            if (otherPath.Item3 == RadianTypeEnum.Start)
                            {
                                var dist = GeometryHelper.Dist(cView.C1, cView.P1);
                                cView.C1 = GeometryHelper.PointOnCircle(pIn, dist, rad);
                                cView.P1 = pIn;
                            }
                            else if (otherPath.Item3 == RadianTypeEnum.End)
                            {
                                var dist = GeometryHelper.Dist(cView.C2, cView.P2);
                                cView.C2 = GeometryHelper.PointOnCircle(pIn, dist, rad);
                                cView.P2 = pIn;
                            }
                            cView.RefreshStationsMove();
                            cView.CalcBound();

                            // At mePath's opposite end, only the first attached entry is looked
                            // at. If it is a curve other than mePath, its handle there is turned
                            // to rad + π with its length kept, so the handles on the two ends of
                            // the line point in opposite directions.
                            var search2 = GetRelationPathRadians(mePath, type == RelationTypeEnum.StartPoint ? RelationTypeEnum.EndPoint : RelationTypeEnum.StartPoint);
                            if (search2.Count > 0)
                            {
                                var first = search2.FirstOrDefault();
                                if (!(first.Item1 == mePath))
                                {
                                    if (first.Item1 is BezierView fbv)
                                    {
                                        if (first.Item3 == RadianTypeEnum.Start)
                                        {
                                            var dist = GeometryHelper.Dist(fbv.P1, fbv.C1);
                                            fbv.C1 = GeometryHelper.PointOnCircle(fbv.P1, dist, rad + Math.PI);
                                        }
                                        else
                                        {
                                            var dist = GeometryHelper.Dist(fbv.P2, fbv.C2);
                                            fbv.C2 = GeometryHelper.PointOnCircle(fbv.P2, dist, rad + Math.PI);
                                        }
                                        fbv.RefreshStationsMove();
                                        fbv.CalcBound();
                                    }
                                }
                            }
                        }
                        else if (mePath is LineView && otherPath.Item1 is LineView)
                        {
                            // A line sits next to a line. The neighbor is adjusted only when the
                            // two directions pass the one-degree check below.
                            var bView = mePath as LineView;
                            var p2View = otherPath.Item1 as LineView;
                            var radMeP1Me = GeometryHelper.Radian(tPoint, hPoint);
                            // radSubP1P2 runs from the neighbor's far end to the end attached
                            // here; Item3 says whether P1 or P2 is the attached end.
                            var radSubP1P2 = GeometryHelper.Radian(otherPath.Item3 == RadianTypeEnum.Start ? p2View.P2 : p2View.P1, otherPath.Item3 == RadianTypeEnum.Start ? p2View.P1 : p2View.P2);

                            var mle1pNow = tPoint;
                            // mle2pNow is the neighbor's far end, so the segment from mle1pNow to
                            // mle2pNow spans from the shared joint to the neighbor's other end.
                            var mle2pNow = otherPath.Item3 == RadianTypeEnum.Start ? p2View.P2 : p2View.P1;

                            // The tolerance 1 * π / 180 is about 0.01745 radians. A mismatch of
                            // 0.5 degree between radMeP1Me and radSubP1P2 + π passes, while a
                            // mismatch of 2 degrees does not.
                            if (GeometryHelper.StdDiff(radMeP1Me, radSubP1P2 + Math.PI) <= 1 * Math.PI / 180)
                            {
                                var radPer = GeometryHelper.Dist(pIn, mle1pNow) / GeometryHelper.Dist(pIn, mle2pNow);
                                // SearchPoint returns t for pIn against the segment mle1pNow to
                                // mle2pNow, with -1 meaning no result. The same t is later
                                // evaluated on that segment with line.Position.
                                var t = LineView.SearchPoint(pIn, mle1pNow, mle2pNow, 100);
                                System.Windows.Point? newPoint = null;
                                // t must be found and lie within [0.01, 0.99]. For example, t =
                                // 0.5 gives the segment midpoint, while t = 0.995 is rejected, so
                                // the joint cannot land on or next to either end of the segment.
                                bool isValidT = t != -1 && t >= 0.01 && t <= 0.99;
                                if (isValidT)
                                {
                                    // The projected point is line.Position(t) on the segment;
                                    // CoreHelper converts between vector and point types.
                                    System.Geometry.Line line = new System.Geometry.Line(CoreHelper.ToVector(mle1pNow), CoreHelper.ToVector(mle2pNow));
                                    newPoint = CoreHelper.ToPoint(line.Position(t));
                                    // The projected point is written into mePath's P2 for
                                    // StartPoint and into its P1 for EndPoint. It is also written
                                    // into the neighbor's attached end, so both lines meet at it.
                                    if (type == RelationTypeEnum.StartPoint)
                                        bView.P2 = newPoint.Value;
                                    else if (type == RelationTypeEnum.EndPoint)
                                        bView.P1 = newPoint.Value;

                                    // The projected point becomes the value the caller receives.
                                    ooldPoint = newPoint.Value;
                                    if (otherPath.Item3 == RadianTypeEnum.Start)
                                        p2View.P1 = newPoint.Value;
                                    else if (otherPath.Item3 == RadianTypeEnum.End)
                                        p2View.P2 = newPoint.Value;

                                    // Stations and bounds are refreshed only after both lines hold
                                    // their new endpoints.
                                    bView.RefreshStationsMove();
                                    p2View.RefreshStationsMove();
                                    bView.CalcBound();
                                    p2View.CalcBound();
                                }
                                // newPoint is non-null only when isValidT held, so curves follow
                                // only a completed projection.
                                if (newPoint != null)
                                {
                                    // Every other attached entry, leaving out mePath and the exact
                                    // tuple already handled, is checked. Any curve among them has
                                    // only its endpoint moved onto the projected point; its
                                    // handles stay where they are, and only its bounds are
                                    // recalculated.
                                    var search2 = search.Where(x => { return x.Item1 != mePath && !(x.Item1 == otherPath.Item1 && x.Item2 == otherPath.Item2 && x.Item3 == otherPath.Item3); }).ToList();
                                    if (search2.Count > 0)
                                    {
                                        foreach (var item in search2)
                                        {
                                            if (item.Item1 is BezierView fbv)
                                            {
                                                if (item.Item3 == RadianTypeEnum.Start)
                                                {
                                                    fbv.P1 = newPoint.Value;
                                                }
                                                else if (item.Item3 == RadianTypeEnum.End)
                                                {
                                                    fbv.P2 = newPoint.Value;
                                                }
                                                fbv.CalcBound();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (mePath is BezierView && otherPath.Item1 is LineView)
                        {
                            // A curve is being dragged next to a line. The line's attached end
                            // moves to pIn, and rad is taken from the line's other end toward pIn.
                            var lView = otherPath.Item1 as LineView;
                            var cView = mePath as BezierView;
                            double rad = 0d;

                            if (otherPath.Item3 == RadianTypeEnum.Start)
                            {
                                rad = GeometryHelper.Radian(lView.P2, pIn); //line의 다른 한쪽 Point와 변경될 곡선 시작점 (곡선 끝점 회전 각도)
                                lView.P1 = pIn;
                                // At the line end that just moved, the first attached entry is
                                // checked. If it is a curve other than mePath, its handle there is
                                // turned to rad + π with its length kept.
                                var search2 = GetRelationPathRadians(lView, RelationTypeEnum.StartPoint);
                                if (search2.Count > 0)
                                {
                                    var first = search2.FirstOrDefault();
                                    if (!(first.Item1 == mePath))
                                    {
                                        if (first.Item1 is BezierView fbv)
                                        {
                                            if (first.Item3 == RadianTypeEnum.Start)
                                            {
                                                var dist = GeometryHelper.Dist(fbv.P1, fbv.C1);
                                                fbv.C1 = GeometryHelper.PointOnCircle(fbv.P1, dist, rad + Math.PI);
                                            }
                                            else
                                            {
                                                var dist = GeometryHelper.Dist(fbv.P2, fbv.C2);
                                                fbv.C2 = GeometryHelper.PointOnCircle(fbv.P2, dist, rad + Math.PI);
                                            }
                                            fbv.RefreshStationsMove();
                                            fbv.CalcBound();
                                        }
                                    }
                                }
                            }
                            else if (otherPath.Item3 == RadianTypeEnum.End)
                            {
                                rad = GeometryHelper.Radian(lView.P1, pIn); //line의 다른 한쪽 Point와 변경될 곡선 시작점 (곡선 끝점 회전 각도)
                                lView.P2 = pIn;
                                var search2 = GetRelationPathRadians(lView, RelationTypeEnum.EndPoint);
                                if (search2.Count > 0)
                                {
                                    var first = search2.FirstOrDefault();
                                    if (!(first.Item1 == mePath))
                                    {
                                        if (first.Item1 is BezierView fbv)
                                        {
                                            if (first.Item3 == RadianTypeEnum.Start)
                                            {
                                                var dist = GeometryHelper.Dist(fbv.P1, fbv.C1);
                                                fbv.C1 = GeometryHelper.PointOnCircle(fbv.P1, dist, rad + Math.PI);
                                            }
                                            else
                                            {
                                                var dist = GeometryHelper.Dist(fbv.P2, fbv.C2);
                                                fbv.C2 = GeometryHelper.PointOnCircle(fbv.P2, dist, rad + Math.PI);
                                            }
                                            fbv.RefreshStationsMove();
                                            fbv.CalcBound();
                                        }
                                    }
                                }
                            }
                            // The line is refreshed after both branches, so this runs even when
                            // Item3 matched neither end.
                            lView.RefreshStationsMove();
                            lView.CalcBound();

                            // mePath's own curve end moves to pIn, and its handle there keeps its
                            // old length but points along rad. If Item3 matched neither end, rad
                            // stays 0.
                            if (type == RelationTypeEnum.StartPoint)
                            {
                                var dist = GeometryHelper.Dist(cView.C2, cView.P2);
                                cView.C2 = GeometryHelper.PointOnCircle(pIn, dist, rad);
                                cView.P2 = pIn;
                            }
                            else if (type == RelationTypeEnum.EndPoint)
                            {
                                var dist = GeometryHelper.Dist(cView.C1, cView.P1);
                                cView.C1 = GeometryHelper.PointOnCircle(pIn, dist, rad);
                                cView.P1 = pIn;
                            }

                            cView.RefreshStationsMove();
                            cView.CalcBound();
                        }
                        else if (mePath is BezierView && otherPath.Item1 is BezierView)
                        {
                            // A curve sits next to a curve. mePath's handle at the moved end keeps
                            // its angle and length and is carried to pIn. The neighbor's handle
                            // keeps its own length but gets the opposite angle, rad + π, so the
                            // two handles stay opposite across the joint.
                            var bView = mePath as BezierView;
                            var sView = otherPath.Item1 as BezierView;
                            double rad = 0d;

                            if (type == RelationTypeEnum.StartPoint)
                            {
                                // rad is read from the handle before it moves, so the existing
                                // tangent direction is kept; if type matched neither end, rad
                                // stays 0.
                                rad = GeometryHelper.Radian(bView.P2, bView.C2);
                                var dist = GeometryHelper.Dist(bView.C2, bView.P2);
                                bView.C2 = GeometryHelper.PointOnCircle(pIn, dist, rad);
                                bView.P2 = pIn;
                            }
                            else if (type == RelationTypeEnum.EndPoint)
                            {
                                rad = GeometryHelper.Radian(bView.P1, bView.C1);
                                var dist = GeometryHelper.Dist(bView.C1, bView.P1);
                                bView.C1 = GeometryHelper.PointOnCircle(pIn, dist, rad);
                                bView.P1 = pIn;
                            }

                            if (otherPath.Item3 == RadianTypeEnum.Start)
                            {
                                var dist = GeometryHelper.Dist(sView.C1, sView.P1);
                                sView.C1 = GeometryHelper.PointOnCircle(pIn, dist, rad + Math.PI);
                                sView.P1 = pIn;
                            }
                            else if (otherPath.Item3 == RadianTypeEnum.End)
                            {
                                var dist = GeometryHelper.Dist(sView.C2, sView.P2);
                                sView.C2 = GeometryHelper.PointOnCircle(pIn, dist, rad + Math.PI);
                                sView.P2 = pIn;
                            }
                            bView.RefreshStationsMove();
                            sView.RefreshStationsMove();
                            bView.CalcBound();
                            sView.CalcBound();
                        }
                    }

                    else
                    {
                        // Neighbors that are neither lines nor curves only get their attached end
                        // set to pIn through IPath.
                        if (otherPath.Item3 == RadianTypeEnum.Start)
                            otherPath.Item1.SetStartPoint(pIn);
                        else if (otherPath.Item3 == RadianTypeEnum.End)
                            otherPath.Item1.SetEndPoint(pIn);
                    }
                }
                else
                {
                    foreach (var dot in search)
                    {
                        if (dot.Item3 == RadianTypeEnum.Start)
                            dot.Item1.SetStartPoint(pIn);
                        else if (dot.Item3 == RadianTypeEnum.End)
                            dot.Item1.SetEndPoint(pIn);
                    }
                }
            }

            // Angle snap for lines. When entries are attached at mePath's end opposite to type,
            // the returned point may be pulled so that the line runs straight into one of them.
            if (mePath is LineView lView_)
            {
                var search2 = GetRelationPathRadians(lView_, type == RelationTypeEnum.StartPoint ? RelationTypeEnum.EndPoint : RelationTypeEnum.StartPoint);
                double rad = 0d;
                // distOldPoint is the distance from pIn to the anchor end, which is P1 for
                // StartPoint and P2 for EndPoint. A snapped point keeps this length.
                double distOldPoint = 0d;

                if (type == RelationTypeEnum.StartPoint)
                    distOldPoint = GeometryHelper.Dist(pIn, lView_.P1);
                else if (type == RelationTypeEnum.EndPoint)
                    distOldPoint = GeometryHelper.Dist(pIn, lView_.P2);

                if (search2.Count >= 1)
                {
                    // rad is the direction from pIn to the anchor end, and it is compared against
                    // each neighbor's direction leaving the joint.
                    if (type == RelationTypeEnum.StartPoint)
                        rad = GeometryHelper.Radian(pIn, lView_.P1);
                    else if (type == RelationTypeEnum.EndPoint)
                        rad = GeometryHelper.Radian(pIn, lView_.P2);

                    // Each neighbor gives a reference direction that leaves the joint. For a line
                    // it runs from the attached end toward the far end; for a curve it runs from
                    // the attached endpoint toward its handle there.
                    foreach (var fPop in search2)
                    {
                        if (fPop.Item1 is LineView c)
                        {
                            double rotRb = 0d;
                            if (fPop.Item3 == RadianTypeEnum.Start)
                            {
                                rotRb = GeometryHelper.Radian(c.P1, c.P2);
                            }
                            else if (fPop.Item3 == RadianTypeEnum.End)
                            {
                                rotRb = GeometryHelper.Radian(c.P2, c.P1);
                            }
                            // The tolerance 15 * π / 180 is about 0.2618 radians, so a 10-degree
                            // difference snaps and a 20-degree difference does not.
                            if (GeometryHelper.StdDiff(rad, rotRb) <= 15 * Math.PI / 180)
                            {
                                if (type == RelationTypeEnum.StartPoint)
                                {
                                    // The snapped point sits distOldPoint away from the anchor at
                                    // rotRb + π, opposite the neighbor's reference direction. The
                                    // line from it to the anchor then runs along rotRb, continuing
                                    // straight into the neighbor.
                                    ooldPoint = GeometryHelper.PointOnCircle(lView_.P1, distOldPoint, rotRb + Math.PI);
                                }
                                else if (type == RelationTypeEnum.EndPoint)
                                {
                                    ooldPoint = GeometryHelper.PointOnCircle(lView_.P2, distOldPoint, rotRb + Math.PI);
                                }
                                // The first neighbor within tolerance wins, and no later entries
                                // are checked.
                                break;
                            }
                        }
                        else if (fPop.Item1 is BezierView ccomcp)
                        {
                            double rotRb = 0d;
                            if (fPop.Item3 == RadianTypeEnum.Start)
                            {
                                rotRb = GeometryHelper.Radian(ccomcp.P1, ccomcp.C1);
                            }
                            else if (fPop.Item3 == RadianTypeEnum.End)
                            {
                                rotRb = GeometryHelper.Radian(ccomcp.P2, ccomcp.C2);
                            }
                            // Same 15-degree test, using the curve's handle direction at the joint
                            // as the reference.
                            if (GeometryHelper.StdDiff(rad, rotRb) <= 15 * Math.PI / 180)
                            {
                                if (type == RelationTypeEnum.StartPoint)
                                {
                                    ooldPoint = GeometryHelper.PointOnCircle(lView_.P1, distOldPoint, rotRb + Math.PI);
                                }
                                else if (type == RelationTypeEnum.EndPoint)
                                {
                                    ooldPoint = GeometryHelper.PointOnCircle(lView_.P2, distOldPoint, rotRb + Math.PI);
                                }
                                // As with lines, the first curve within tolerance ends the loop.
                                break;
                            }
                        }
                    }
                }
            }

            // The caller receives pIn, the projected point, or the angle-snapped point, whichever
            // was set last.
            return ooldPoint;
        }


        //Json 지원 함수
        public virtual Newtonsoft.Json.Linq.JObject Serialize()
        {
            Newtonsoft.Json.Linq.JObject obj = new Newtonsoft.Json.Linq.JObject();
            Type type = this.GetType();
            // The lookup accepts static and instance members of any visibility, but the value is
            // read with a null target, which matches a static property shared by every instance of
            // the type.
            var propSave = type.GetProperty("PropertySave", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public) as PropertyInfo;
            if (propSave != null)
            {
                if ((propSave.GetValue(null) is SavePropertyDetailCollection pMap))
                {
                    // JObject.Add throws when a name already exists, so no Keyname may repeat or
                    // be "Type".
                    obj.Add(new Newtonsoft.Json.Linq.JProperty("Type",type.Name));
                    foreach (var item in pMap.Map)
                    {
                        var sp = item.Value;
                        object value = null;
                        // PInfo entries are read through a reflected property and GInfo entries
                        // through a GPropertyInfo; any other detail type leaves value null.
                        if (sp.DetailType == BradeZo.Dispatch.PPT.PropertyDetail.DetailTypeEnum.PInfo)
                        {
                            var pInfoLocal = sp.PropertyInfo;
                            value = pInfoLocal.GetValue(this);
                        }
                        else if (sp.DetailType == BradeZo.Dispatch.PPT.PropertyDetail.DetailTypeEnum.GInfo)
                        {
                            var gInfoLocal = sp.GPropertyInfo;
                            value = gInfoLocal.GetValue(this);
                        }

                        // ValueInvertConverter turns the live value into its saved form before
                        // string conversion.
                        if (sp.ValueInvertConverter != null)
                            value = sp.ValueInvertConverter(this, value);
                        // Every value is stored as a string whatever its type; DeserializeEntity
                        // parses it back with CoreHelper.fromString.
                        string valueString = CoreHelper.convertToString(value);
                        obj.Add(new Newtonsoft.Json.Linq.JProperty(sp.Keyname, valueString));
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Holds the JSON left over after Deserialize, for a later Reparse.
        /// </summary>
        public Newtonsoft.Json.Linq.JToken UnparsedJObj { get; set; }
        /// <summary>
        /// Replays UnparsedJObj onto this view, passing true so that GInfo keys are removed as they
        /// are applied. A null token or one without values does nothing.
        /// </summary>
        public void Reparse()
        {
            if (UnparsedJObj != null && UnparsedJObj.HasValues)
            {
                DeserializeEntity(UnparsedJObj as Newtonsoft.Json.Linq.JObject, this, true);
            }
        }
        /// <summary>
        /// For each PropertySave map entry whose Keyname is present in jobj, assigns the value to
        /// view and changes jobj along the way. The string is parsed to ValueConverterType when
        /// that is set, otherwise to the target's own type, and then goes through ValueConverter
        /// when present. PInfo keys are removed after assignment, while GInfo keys are removed only
        /// when canRemoveGInfo is true. Keys the map does not name are left in jobj.
        /// </summary>
        public static void DeserializeEntity(Newtonsoft.Json.Linq.JObject jobj, ISDrawing view, bool canRemoveGInfo = false)
        {
            var propSave = view.GetType().GetProperty("PropertySave", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public) as PropertyInfo;
            if (propSave != null)
            {
                if ((propSave.GetValue(null) is SavePropertyDetailCollection pMap))
                {
                    foreach (var item in pMap.Map)
                    {
                        var sp = item.Value;
                        if (sp.DetailType == BradeZo.Dispatch.PPT.PropertyDetail.DetailTypeEnum.PInfo)
                        {
                            var pInfoLocal = sp.PropertyInfo;
                            // A missing key leaves the property at its current value.
                            if (jobj[sp.Keyname] != null)
                            {
                                object vTemp = CoreHelper.fromString(jobj[sp.Keyname].ToString(), 
                                    sp.ValueConverterType == null ? pInfoLocal.PropertyType : sp.ValueConverterType, view);
                                if (sp.ValueConverter != null)
                                {
                                    vTemp = sp.ValueConverter(view, vTemp);
                                }
                                    
                                pInfoLocal.SetValue(view, vTemp);
                                // Removing the key means a later pass over the same object will
                                // not set this property again.
                                jobj.Remove(sp.Keyname);
                            }
                        }
                        else if (sp.DetailType == BradeZo.Dispatch.PPT.PropertyDetail.DetailTypeEnum.GInfo)
                        {
                            var gInfoLocal = sp.GPropertyInfo;
                            if (jobj[sp.Keyname] != null)
                            {
                                object vTemp = CoreHelper.fromString(jobj[sp.Keyname].ToString(), 
                                    sp.ValueConverterType == null ? gInfoLocal.Type : sp.ValueConverterType, view);
                                if (sp.ValueConverter != null)
                                {
                                    vTemp = sp.ValueConverter(view, vTemp);
                                }
                                gInfoLocal.SetValue(view, vTemp);

                                // GInfo keys stay by default, so the copy Deserialize keeps still
                                // carries them for Reparse.
                                if (canRemoveGInfo) jobj.Remove(sp.Keyname);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the model's existing view from jobj instead of creating a new one; when model.View
        /// is null, nothing is applied and null is returned. jobj must contain "Type" and
        /// "LayerName", because indexing a missing key yields null and the calls made on it then
        /// throw.
        /// </summary>
        public static ISDrawing Deserialize(IItem model, Newtonsoft.Json.Linq.JObject jobj)
        {
            string typeName = jobj["Type"].ToString();
            ISDrawing view = model.View;
            string layerName = jobj["LayerName"].ToObject<string>();
            var layer = Global.Instance.GetLayerFromName(layerName);
            if (view != null)
            {
                // The clone is taken after DeserializeEntity has removed the PInfo keys it
                // applied. UnparsedJObj therefore keeps the GInfo values plus any keys the map
                // does not name.
                DeserializeEntity(jobj, view);
                (view as SDrawing).UnparsedJObj = jobj.DeepClone();
            }
            return view;
        }
        //Json 지원 함수 끝
    }
}
