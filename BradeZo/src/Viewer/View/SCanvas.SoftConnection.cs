/*
 * Joins two straight lines on the canvas with a smooth curve. SoftConnecttion finds the pair of
 * endpoints that lie closest together and asks GeometryHelper for a G2-continuous Bezier pair
 * running between the two lines. It checks that both curve ends land on a line, then builds the
 * curves. Each line is split where its curve meets it, and the line pieces that do not lead into
 * the curve along its tangent are deleted. If a curve end falls off both lines, a message box
 * tells the user and nothing is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {

        /// <summary>
        /// 柔性连接
        /// </summary>
        /// <param name="selecttion1"></param>
        /// <param name="selecttion2"></param>
        public void SoftConnecttion(IPath selecttion1, IPath selecttion2)
        {
            // Only line-to-line connections are handled; any other path type, including null,
            // returns without change.
            if (!(selecttion1 is LineView) || !(selecttion2 is LineView)) return;
            LineView line1 = selecttion1 as LineView;
            LineView line2 = selecttion2 as LineView;

            Point line1StartPoint = line1.GetStartPoint();
            Point line1EndPoint = line1.GetEndPoint();

            Point line2StartPoint = line2.GetStartPoint();
            Point line2EndPoint = line2.GetEndPoint();

            // The distances are stored in a fixed order: start-start, start-end, end-start,
            // end-end. The index of the smallest picks the branch below. On ties IndexOf returns
            // the first, so the lower index wins.
            List<double> dists = new List<double>();
            dists.Add(GeometryHelper.Dist(line1StartPoint, line2StartPoint));
            dists.Add(GeometryHelper.Dist(line1StartPoint, line2EndPoint));
            dists.Add(GeometryHelper.Dist(line1EndPoint, line2StartPoint));
            dists.Add(GeometryHelper.Dist(line1EndPoint, line2EndPoint));
            string relationStr = "";
            var minVal = dists.Min();
            int minIndex = dists.IndexOf(minVal);
            Point selected1, selected2;
            selected1 = new Point();
            selected2 = new Point();

            double? p1, p2;
            p1 = null;
            p2 = null;
            double angle1 = 0;
            double angle2 = 0;
            if (minIndex == 0)
            {
                selected1 = line1StartPoint;
                selected2 = line2StartPoint;
                // GetPathRadian is asked about each line at its chosen end. If either result is
                // null, the method does nothing further.
                p1 = GetPathRadian(line1, RelationTypeEnum.StartPoint);
                p2 = GetPathRadian(line2, RelationTypeEnum.StartPoint);
            }
            else if (minIndex == 1)
            {
                selected1 = line1StartPoint;
                selected2 = line2EndPoint;
                p1 = GetPathRadian(line1, RelationTypeEnum.StartPoint);
                p2 = GetPathRadian(line2, RelationTypeEnum.EndPoint);
            }
            else if (minIndex == 2)
            {
                selected1 = line1EndPoint;
                selected2 = line2StartPoint;
                p1 = GetPathRadian(line1, RelationTypeEnum.EndPoint);
                p2 = GetPathRadian(line2, RelationTypeEnum.StartPoint);
            }
            else if (minIndex == 3)
            {
                selected1 = line1EndPoint;
                selected2 = line2EndPoint;
                p1 = GetPathRadian(line1, RelationTypeEnum.EndPoint);
                p2 = GetPathRadian(line2, RelationTypeEnum.EndPoint);
            }

            List<Point> g2Points = new List<Point>();
            Point start1, start2, end1, end2;
            start1 = new Point();
            start2 = new Point();
            end1 = new Point();
            end2 = new Point();
            if (p1 != null && p2 != null)
            {
                // When the nearest ends are more than 1 unit apart, the curve bridges the gap. The
                // start points are those near ends and the end points are each line's opposite
                // end.
                if (!GeometryHelper.PointEquals(selected1, selected2, 1))
                {
                    start1 = selected1;
                    start2 = selected2;
                    end1 = GeometryHelper.PointEquals(line1.GetStartPoint(), selected1, 1) ? line1.GetEndPoint() : line1.GetStartPoint();
                    end2 = GeometryHelper.PointEquals(line2.GetStartPoint(), selected2, 1) ? line2.GetEndPoint() : line2.GetStartPoint();
                }
                else
                {
                    // Here the lines already meet within 1 unit, so both starts use selected1 as
                    // the shared corner. Each line's other end is found by testing it against
                    // selected1.
                    end1 = GeometryHelper.PointEquals(line1StartPoint, selected1, 1) ? line1EndPoint : line1StartPoint;
                    end2 = GeometryHelper.PointEquals(line2StartPoint, selected1, 1) ? line2EndPoint : line2StartPoint;
                    start1 = selected1;
                    start2 = selected1;
                }

                // Points are passed from line1's far end, through the join, to line2's far end.
                // Only a result of exactly 8 points is used: indexes 0 and 4 are read as the two
                // curve ends.
                g2Points = GeometryHelper.BezierG2Continuous(end1, start1, start2, end2);
                if (g2Points?.Count == 8)
                {
                    Point curveEnd1 = g2Points[0];
                    Point curveEnd2 = g2Points[4];
                    // Item1 equal to -1 means the point is not on the line within 0.5 units. These
                    // four flags record which line each curve end touches.
                    bool line1InsideEnd1 = line1.PointIsInside(curveEnd1, 0.5).Item1 != -1;
                    bool line1InsideEnd2 = line1.PointIsInside(curveEnd2, 0.5).Item1 != -1;

                    bool line2InsideEnd1 = line2.PointIsInside(curveEnd1, 0.5).Item1 != -1;
                    bool line2InsideEnd2 = line2.PointIsInside(curveEnd2, 0.5).Item1 != -1;

                    // If either curve end touches neither line, nothing is built and the user is
                    // told the minimum curvature radius cannot be met within the segments.
                    if (!line1InsideEnd1 && !line2InsideEnd1 || (!line1InsideEnd2 && !line2InsideEnd2))
                    {
                        MessageBox.Show("路径不满足最小曲率半径要求，一旦强行满足，曲线端点将超出两条线段，无法柔性连接");
                    }
                    else
                    {
                        List<BezierView> newBezierRelations = GeometryHelper.GenerateG2Bezier(g2Points, line1);
                        //g2Points要连接到line1
                        if (newBezierRelations.Count == 2)
                        {
                            BezierView paraln = null;
                            List<IPath> selected = new List<IPath>();
                            // Line1 is paired with the curve whose end touches it: the first curve
                            // if end 0 lies on line1, otherwise the second.
                            if (line1InsideEnd1) paraln = (BezierView)newBezierRelations[0];
                            else if (line1InsideEnd2) paraln = (BezierView)newBezierRelations[1];
                            selected.Add((IPath)line1);
                            selected.Add(paraln);
                            List<IPath> splits = SplitSelecttedPaths(selected);
                            // angleView is the curve's tangent direction on line1, from
                            // g2Points[0] toward g2Points[1].
                            double angleView = GeometryHelper.RadianToAngle(GeometryHelper.Radian(g2Points[0], g2Points[1], 0));
                            foreach (IPath item in splits)
                            {
                                LineView lineView = item as LineView;
                                if (lineView != null)
                                {
                                    // For each straight piece, the end away from the curve point
                                    // (matched within 5 units) is taken. The direction from that
                                    // end to the curve point is then compared with the tangent.
                                    Point viewPoint = GeometryHelper.PointEquals(lineView.GetStartPoint(), g2Points[0], 5) ? lineView.GetEndPoint() : lineView.GetStartPoint();
                                    double angleTemp = GeometryHelper.RadianToAngle(GeometryHelper.Radian(viewPoint, g2Points[0], 0));
                                    // Pieces more than 5 degrees off are deleted. Example: line1
                                    // runs from (0,0) to (100,0) and the curve starts at (60,0)
                                    // heading toward +x. The piece from (0,0) points the same way
                                    // and is kept. The piece from (100,0) points back about 180
                                    // degrees and is removed.
                                    if (Math.Abs(GeometryHelper.StdDiff2Angle(angleTemp, angleView).Item2) > 5) lineView.Delete(false);
                                }
                            }



                            selected = new List<IPath>();
                            // The same pairing is repeated for line2 using its own flags.
                            if (line2InsideEnd1) paraln = (BezierView)newBezierRelations[0];
                            else if (line2InsideEnd2) paraln = (BezierView)newBezierRelations[1];
                            selected.Add((IPath)line2);
                            selected.Add(paraln);
                            splits = SplitSelecttedPaths(selected);
                            // Line2 is trimmed against the second curve's tangent, from
                            // g2Points[4] toward g2Points[5], with the same 5-unit and 5-degree
                            // tests.
                            angleView = GeometryHelper.RadianToAngle(GeometryHelper.Radian(g2Points[4], g2Points[5], 0));
                            foreach (IPath item in splits)
                            {
                                LineView lineView = item as LineView;
                                if (lineView != null)
                                {
                                    Point viewPoint = GeometryHelper.PointEquals(lineView.GetStartPoint(), g2Points[4], 5) ? lineView.GetEndPoint() : lineView.GetStartPoint();
                                    double angleTemp = GeometryHelper.RadianToAngle(GeometryHelper.Radian(viewPoint, g2Points[4], 0));
                                    if (Math.Abs(GeometryHelper.StdDiff2Angle(angleTemp, angleView).Item2) > 5) lineView.Delete(false);
                                }
                            }

                        }
                    }

                }
            }
        }
    }
}
