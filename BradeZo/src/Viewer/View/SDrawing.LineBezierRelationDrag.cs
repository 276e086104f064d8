/*
 * Moves a line by translation so that its midpoint lands on pIn, keeping its length and direction,
 * and drags connected paths along with it. Relations at each end of the line come from
 * GetRelationPathRadians. Each related BezierView has its matching endpoint snapped onto the
 * line's new end, and its control handle is realigned to the line's axis. Each nearly parallel
 * related LineView is shifted by the same offset and then handled the same way through recursion.
 * The caller's used list stops a neighbour from being recursed into twice, and the dragged line is
 * written last because the neighbour logic reads its old P1.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace BradeZo.Viewer.View
{
    public partial class SDrawing : ISDrawing, INotifyPropertyChanged, ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing, ICanGetViewPosition, ReparseObject, IGPropertyShowInMapOwner, ISimpleSerialize
    {
        /// <summary>
        /// Line 집합을 끝점(상황에 따라 시작점일수도 있음)에서 드래그 했을때 주변 집합에 영향을 줌
        /// </summary>
        public static void LineBezierRelationDrag(List<LineView> used,
            LineView line,
            Point pIn,
            RelationSide side = RelationSide.Both,
            Point? _p1Next = null,
            Point? _p2Next = null)
        {
            // The half-vector (P1 - P2)/2 is placed on either side of pIn to get the moved
            // endpoints, so pIn becomes the new midpoint. Example: P1 (0,0), P2 (10,0) and pIn
            // (20,5) give l2x -10, l2y 0, nextP1 (15,5) and nextP2 (25,5).
            double l2x = line.P1.X - line.P2.X;
            double l2y = line.P1.Y - line.P2.Y;
            Point nextP1 = new Point(l2x / 2 + pIn.X, l2y / 2 + pIn.Y);
            Point nextP2 = new Point(-l2x / 2 + pIn.X, -l2y / 2 + pIn.Y);

            /*
                왜 이렇게 계산하느냐
                lines[0] -> lines[1] 순으로 이어지는 것이 도면을 그을때 일반적이다.
                lines[1]에서 드래그 하는 경우로 계산해야 한다.
             */

            #region First point
            if (side == RelationSide.Both || side == RelationSide.End)
            {
                //1->2 순으로 정방향 연결을 했음
                //2->ing 정방향 연결되어 있거나 ing->2 역방향 연결 되어있으면
                List<(IPath, double?, RadianTypeEnum)> radians = GetRelationPathRadians(line, RelationTypeEnum.StartPoint);
                if (radians.Count >= 1)
                {
                    // Each related path is handled on its own; a path that is neither a BezierView
                    // nor a LineView is left untouched.
                    foreach ((IPath, double?, RadianTypeEnum) item in radians)
                    {
                        Point p1 = _p1Next == null ? line.GetStartPoint() : (Point)_p1Next;

                        BezierView bv = item.Item1 as BezierView;
                        if (bv != null)
                        {
                            // br is the line's axis after the move, from nextP1 toward nextP2;
                            // since the drag only translates, it equals the current axis.
                            double br = GeometryHelper.Radian(nextP1, nextP2);
                            if (item.Item3 == RadianTypeEnum.Start)
                            {
                                // For a bezier whose start is related here, the length of its
                                // first handle (P1 to C1) is kept, and bvr is the direction the
                                // handle leaves P1.
                                double bvl = GeometryHelper.Dist(bv.C1, bv.P1);
                                double bvr = GeometryHelper.Radian(bv.P1, bv.C1);

                                // The handle keeps its sense along the axis. If it already points
                                // along br within about 0.035 rad, it is rebuilt along br; if it
                                // points the opposite way, along br + π; any other angle is forced
                                // onto br. In every case it is placed bvl away from nextP2.
                                if (GeometryHelper.StdDiff(br, bvr) <= 0.03490658503988659)
                                {
                                    //1->2 정방향 연결
                                    //2->p1
                                    bv.C1 = GeometryHelper.PointOnCircle(nextP2, bvl, br);
                                    // The bezier's start is snapped onto the line's moved end,
                                    // nextP2, so the two stay joined.
                                    bv.P1 = nextP2;
                                }
                                else if (GeometryHelper.StdDiff(br + Math.PI, bvr) <= 0.03490658503988659)
                                {
                                    //1->2 방향연결
                                    //p1->2
                                    bv.C1 = GeometryHelper.PointOnCircle(nextP2, bvl, br + Math.PI);
                                    bv.P1 = nextP2;
                                }
                                else
                                {
                                    //1->2 방향연결의 역방향 연결
                                    //p1->2
                                    bv.C1 = GeometryHelper.PointOnCircle(nextP2, bvl, br);
                                    bv.P1 = nextP2;
                                }

                            }
                            else if (item.Item3 == RadianTypeEnum.End)
                            {
                                double bvl = GeometryHelper.Dist(bv.C2, bv.P2);
                                // At the bezier's end the handle is measured from C2 toward P2, so
                                // a match with br means the curve arrives travelling along the
                                // axis.
                                double bvr = GeometryHelper.Radian(bv.C2, bv.P2);

                                // To keep that arrival direction, C2 must sit behind the new P2,
                                // hence br + π; the opposite match puts C2 on the br side.
                                if (GeometryHelper.StdDiff(br, bvr) <= 0.03490658503988659)
                                {
                                    //1->2 정방향 연결
                                    //2->p1
                                    bv.C2 = GeometryHelper.PointOnCircle(nextP2, bvl, br + Math.PI);
                                    bv.P2 = nextP2;
                                }
                                else if (GeometryHelper.StdDiff(br + Math.PI, bvr) <= 0.03490658503988659)
                                {
                                    //1->2 방향연결
                                    //p1->2
                                    bv.C2 = GeometryHelper.PointOnCircle(nextP2, bvl, br);
                                    bv.P2 = nextP2;
                                }
                                else
                                {
                                    //1->2 방향연결의 역방향 연결
                                    //p1->2
                                    bv.C2 = GeometryHelper.PointOnCircle(nextP2, bvl, br);
                                    // When neither direction matches, C2 goes on the br side, as
                                    // in the opposite-match case.
                                    bv.P2 = nextP2;
                                }

                            }
                            // Once the endpoint and handle have changed, the bezier refreshes
                            // whatever depends on its geometry and recomputes its bounds; every
                            // moved path gets this same pair of calls.
                            bv.RefreshStationsMove();
                            bv.CalcBound();
                        }
                        else
                        {
                            LineView lv = item.Item1 as LineView;
                            if (lv != null)
                            {
                                // Only a neighbour line whose P1-to-P2 angle is within about 0.017
                                // rad of this line's is carried along; any other neighbour line
                                // stays where it is.
                                double l1r = GeometryHelper.Radian(line.P1, line.P2);
                                double l2r = GeometryHelper.Radian(lv.P1, lv.P2);
                                if (GeometryHelper.StdDiff(l1r, l2r) <= 0.017453292519943295)
                                {
                                    // v is this line's drag offset, read from its still-unchanged
                                    // P1. Shifting the neighbour's center by the same v makes a
                                    // chain of parallel lines move as one rigid piece.
                                    Vector v = nextP1 - line.P1;
                                    Point pointLv = lv.Center + v;
                                    // The neighbour keeps its own length and direction, rebuilt
                                    // around pointLv the same way nextP1 and nextP2 were built
                                    // around pIn.
                                    double lvx = lv.P1.X - lv.P2.X;
                                    double lvy = lv.P1.Y - lv.P2.Y;
                                    Point nextLvP1 = new Point(lvx / 2 + pointLv.X, lvy / 2 + pointLv.Y);
                                    Point nextLvP2 = new Point(-lvx / 2 + pointLv.X, -lvy / 2 + pointLv.Y);
                                    // A neighbour reported as Start continues only through its
                                    // StartPoint relations (side End); one reported as End
                                    // continues only through its EndPoint relations (side Start).
                                    if (item.Item3 == RadianTypeEnum.Start)
                                    {
                                        // used stops cycles: a neighbour already in the list is
                                        // not recursed into again, though its endpoints below are
                                        // still set. The method never adds line itself to used.
                                        if (!used.Contains(lv))
                                        {
                                            used.Add(lv);
                                            // The recursion runs before lv's P1 and P2 are
                                            // assigned, so inside it lv.P1 is still the old value
                                            // and the offset it computes equals v. The call ends
                                            // by writing the same nextLvP1 and nextLvP2.
                                            LineBezierRelationDrag(used, lv, pointLv, RelationSide.End, nextLvP1, nextLvP2);
                                        }
                                    }
                                    else if (item.Item3 == RadianTypeEnum.End)
                                    {
                                        if (!used.Contains(lv))
                                        {
                                            used.Add(lv);
                                            LineBezierRelationDrag(used, lv, pointLv, RelationSide.Start, nextLvP1, nextLvP2);
                                        }
                                    }
                                    // These writes also run when the recursion was skipped, so a
                                    // neighbour already in used still moves.
                                    lv.P1 = nextLvP1;
                                    lv.P2 = nextLvP2;
                                    lv.RefreshStationsMove();
                                    lv.CalcBound();
                                }
                            }
                        }
                    }
                }
            }
            #endregion


            #region Second point
            // This block mirrors the first one for relations at the line's other end: beziers snap
            // to nextP1 instead of nextP2, and the axis is reversed.
            if (side == RelationSide.Both || side == RelationSide.Start)
            {
                List<(IPath, double?, RadianTypeEnum)> radians = GetRelationPathRadians(line, RelationTypeEnum.EndPoint);
                if (radians.Count >= 1)
                {
                    foreach ((IPath, double?, RadianTypeEnum) item in radians)
                    {
                        Point p1 = _p2Next == null ? line.GetEndPoint() : (Point)_p2Next;

                        /*
                            Pizza edit 방식이면 p2->p1
                         */
                        BezierView bv = item.Item1 as BezierView;
                        if (bv != null)
                        {
                            // br points from nextP2 toward nextP1, the reverse of the first
                            // block's axis.
                            double br = GeometryHelper.Radian(nextP2, nextP1);
                            if (item.Item3 == RadianTypeEnum.Start)
                            {
                                double bvl = GeometryHelper.Dist(bv.C1, bv.P1);
                                double bvr = GeometryHelper.Radian(bv.P1, bv.C1);

                                // Same three-way rule as the first block: bvl is kept, and C1 is
                                // aligned with br or br + π around nextP1.
                                if (GeometryHelper.StdDiff(br, bvr) <= 0.03490658503988659)//1->2 연결 p1->2
                                {
                                    bv.C1 = GeometryHelper.PointOnCircle(nextP1, bvl, br);
                                    bv.P1 = nextP1;
                                }
                                else if (GeometryHelper.StdDiff(br + Math.PI, bvr) <= 0.03490658503988659) //2<-1 연결 2<-p1
                                {
                                    bv.C1 = GeometryHelper.PointOnCircle(nextP1, bvl, br + Math.PI);
                                    bv.P1 = nextP1;
                                }
                                else
                                {
                                    bv.C1 = GeometryHelper.PointOnCircle(nextP1, bvl, br);
                                    bv.P1 = nextP1;
                                }

                            }
                            else if (item.Item3 == RadianTypeEnum.End)
                            {
                                double bvl = GeometryHelper.Dist(bv.C2, bv.P2);
                                double bvr = GeometryHelper.Radian(bv.C2, bv.P2);

                                // The two tests come in the reverse order of the first block, but
                                // each direction gets the same result. Arriving along br + π
                                // leaves C2 on the br side; arriving along br puts it on br + π.
                                if (GeometryHelper.StdDiff(br + Math.PI, bvr) <= 0.03490658503988659)//1->2 연결 p1->2
                                {
                                    bv.C2 = GeometryHelper.PointOnCircle(nextP1, bvl, br);
                                    bv.P2 = nextP1;
                                }
                                else if (GeometryHelper.StdDiff(br, bvr) <= 0.03490658503988659) //2<-1 연결 2<-p1
                                {
                                    bv.C2 = GeometryHelper.PointOnCircle(nextP1, bvl, br + Math.PI);
                                    bv.P2 = nextP1;
                                }
                                else
                                {
                                    bv.C2 = GeometryHelper.PointOnCircle(nextP1, bvl, br);
                                    bv.P2 = nextP1;
                                }

                            }
                            // Refresh and bounds for the bezier moved on this side.
                            bv.RefreshStationsMove();
                            bv.CalcBound();
                        }
                        else
                        {
                            LineView lv = item.Item1 as LineView;
                            if (lv != null)
                            {
                                double l1r = GeometryHelper.Radian(line.P1, line.P2);
                                double l2r = GeometryHelper.Radian(lv.P1, lv.P2);
                                if (GeometryHelper.StdDiff(l1r, l2r) <= 0.017453292519943295)
                                {
                                    // The offset again comes from nextP1 and the old line.P1,
                                    // giving the same v as the first block, since both ends move
                                    // by one translation.
                                    Vector v = nextP1 - line.P1;
                                    Point pointLv = lv.Center + v;
                                    double lvx = lv.P1.X - lv.P2.X;
                                    double lvy = lv.P1.Y - lv.P2.Y;
                                    Point nextLvP1 = new Point(lvx / 2 + pointLv.X, lvy / 2 + pointLv.Y);
                                    Point nextLvP2 = new Point(-lvx / 2 + pointLv.X, -lvy / 2 + pointLv.Y);
                                    if (item.Item3 == RadianTypeEnum.Start)
                                    {
                                        if (!used.Contains(lv))
                                        {
                                            used.Add(lv);
                                            LineBezierRelationDrag(used, lv, pointLv, RelationSide.End, nextLvP1, nextLvP2);
                                        }
                                    }
                                    else if (item.Item3 == RadianTypeEnum.End)
                                    {
                                        // As in the first block, a neighbour already in used gets
                                        // no further recursion.
                                        if (!used.Contains(lv))
                                        {
                                            used.Add(lv);
                                            LineBezierRelationDrag(used, lv, pointLv, RelationSide.Start, nextLvP1, nextLvP2);
                                        }
                                    }
                                    // Written even when the recursion was skipped, so every
                                    // accepted neighbour ends at its shifted position.
                                    lv.P1 = nextLvP1;
                                    lv.P2 = nextLvP2;
                                    lv.RefreshStationsMove();
                                    lv.CalcBound();
                                }
                            }
                        }
                    }
                }
            }
            #endregion


            // The dragged line is updated last. If these writes came before the relation blocks, v
            // would be zero and parallel neighbours would not move.
            line.P1 = nextP1;
            line.P2 = nextP2;
            // Refresh dependants and bounds using the final coordinates.
            line.RefreshStationsMove();
            line.CalcBound();
        }
    }
}
