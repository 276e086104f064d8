/*
 * Turns vehicle and cargo footprints into sets of grid cells, and supplies the angle, distance,
 * rectangle and Bézier helpers that this work needs. A rectangle is given by its center, size,
 * heading and optional offsets. It is reduced to four corners on its half-diagonal circle, and the
 * edges between them are sampled by GetLineSegmentAreas3 into cells of
 * Model.Instance.CollisionAreaSize; the cells are added to a caller's HashSet and also returned as
 * a list. RectRotateGetAreas sweeps that rectangle through a turn in 30 degree steps and adds
 * cargo footprints from CargoAreasLockArea along the way. On the ICargoAreaOwner path,
 * GetCargoAreaPosition first writes each area's Position and Radian, which RectGetAreas then
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Windows;
using Vector = System.Windows.Vector;

namespace DalmeTo
{
    /// <summary>
    /// The only field is the fixed angle scale. The grid and pixel helpers read
    /// Model.Instance.Scale and Model.Instance.CollisionAreaSize on every call, so a change to
    /// either affects the next result at once. GetCargoAreaPosition writes into the cargo area
    /// objects it is given.
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// 角度与弧度换算比例，弧度 * 57.29577951308232 = 角度
        /// </summary>
        static readonly double angle2RadianScale = 180 / Math.PI;

        /// <summary>
        /// 世界尺寸换算为像素尺寸
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static double ToWorldSize(this double size)
        {
            // Multiplies by Model.Instance.Scale, read at call time; with Scale = 2, 10 becomes
            // 20. ToPixelSize divides by the same value, so the two undo each other.
            return size * Model.Instance.Scale;
        }

        /// <summary>
        /// 像素尺寸换算为世界尺寸
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static double ToPixelSize(this double size)
        {
            // Divides by Model.Instance.Scale; with Scale = 2, 10 becomes 5. Because this is
            // double division, a Scale of zero yields infinity or NaN rather than an exception.
            return size / Model.Instance.Scale;
        }

        /// <summary>
        /// 将Point转换为Vector
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static Vector2 ToVector(this Point p)
        {
            // Narrows each coordinate from double to float, so digits beyond about seven
            // significant places are lost; converting back with ToPoint does not restore them.
            return new Vector2((float)p.X, (float)p.Y);
        }

        /// <summary>
        /// 将vector转换为Point
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Point ToPoint(this Vector2 vector)
        {
            return new Point(vector.X, vector.Y);
        }

        /// <summary>
        /// 缩放坐标
        /// </summary>
        /// <param name="p"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static Point ScalePoint(this Point p, double scale)
        {
            // Scales about the origin, not about any other point; a scale of 0.5 maps (10, 4) to
            // (5, 2).
            return new Point(p.X * scale, p.Y * scale);
        }

        /// <summary>
        /// 根据矩形中心，宽高，方向和行车轨迹的旋转方向获取占用面积
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="agv">需要考虑载货区长度</param>
        /// <param name="palletRadian"></param>
        /// <param name="rotateWith"></param>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="length"></param>
        /// <param name="radian"></param>
        /// <param name="radianWork"></param>
        /// <param name="relation"></param>
        /// <param name="rotateRadian">车身旋转角度</param>
        /// <param name="offsetH"></param>
        /// <param name="offsetV"></param>
        /// <param name="addHash"></param>
        /// <returns></returns>
        public static List<(int, int)> RectRotateGetAreas(HashSet<(int, int)> ret,
            IAgv agv,
            double palletRadian,
            bool rotateWith,
            Point center,
            double width,
            double length,
            double radian,
            AngleRelation relation,
            double rotateRadian,
            double radianWork = 0, double offsetH = 0, double offsetV = 0, bool addHash = true)
        {
            // Sweeps a rectangle through a turn. It traces the start heading, each whole 30 degree
            // step and the end heading radian ± |rotateRadian|, each through RectGetAreas into
            // both ret and areaRes. The direction comes only from relation, and the sign of
            // rotateRadian is dropped. Any other relation traces one rectangle at radian. Example:
            // a clockwise rotateRadian of 75 degrees traces body rectangles at +0, +30, +60 and
            // +75 degrees, and cargo areas only at +30 and +60.
            var areaRes = new List<(int, int)>();
            // 30度递转
            double angleBy30 = AngleToRadian(30);
            // 若旋转角度不为0需要累加
            if (relation == AngleRelation.Anticlockwise_Left || relation == AngleRelation.Clockwise_Right)
            {
                // Remaining turn still to sweep, counted down by 30 degrees per step.
                var radianAcc = Math.Abs(rotateRadian);
                var radianTemp = radian;
                // The pallet heading advances with the body only when rotateWith is set; otherwise
                // every cargo trace uses the unchanged palletRadian.
                var radianPallet = palletRadian;
                areaRes.AddRange(RectGetAreas(ret, center, width, length, radian, radianWork, offsetH, offsetV, addHash));
                while (radianAcc > 0)
                {
                    // Stops before a step that would overshoot the remaining turn; the leftover,
                    // smaller than 30 degrees, is covered by the end-heading trace after the loop.
                    // If a step leaves exactly zero, the loop has already traced the end heading,
                    // so those cells are appended to areaRes twice.
                    if (radianAcc - angleBy30 < 0)
                    {
                        break;
                    }
                    if (relation == AngleRelation.Clockwise_Right)
                    {
                        // Clockwise adds to the heading. With WPF's downward Y axis, a growing
                        // angle turns clockwise on screen.
                        radianTemp += angleBy30;
                        if (rotateWith)
                            radianPallet += angleBy30;
                    }
                    else if (relation == AngleRelation.Anticlockwise_Left)
                    {
                        radianTemp -= angleBy30;
                        if (rotateWith)
                            radianPallet -= angleBy30;
                    }
                    areaRes.AddRange(RectGetAreas(ret, center, width, length, radianTemp, radianWork, offsetH, offsetV, addHash));
                    // Cargo areas are traced only at the intermediate steps, always around the
                    // unshifted center; the start and end headings get only the body rectangle.
                    areaRes.AddRange(CargoAreasLockArea(ret, agv, radianPallet, center, addHash));
                    radianAcc -= angleBy30;
                }
                // The end trace uses the full |rotateRadian| rather than radianTemp, so the last
                // rectangle lands on the target heading even when the stepping fell short of it.
                if (relation == AngleRelation.Clockwise_Right)
                    areaRes.AddRange(RectGetAreas(ret, center, width, length, radian + Math.Abs(rotateRadian), radianWork, offsetH, offsetV, addHash));
                else if (relation == AngleRelation.Anticlockwise_Left)
                    areaRes.AddRange(RectGetAreas(ret, center, width, length, radian - Math.Abs(rotateRadian), radianWork, offsetH, offsetV, addHash));
            }
            else
                areaRes.AddRange(RectGetAreas(ret, center, width, length, radian, radianWork, offsetH, offsetV, addHash));
            // areaRes can list the same cell many times, because overlapping traces are all
            // appended; ret is a set and holds each cell once.
            return areaRes;
        }



        /// <summary>
        /// 根据矩形中心，宽高和方向获取占用面积
        /// </summary>
        /// <param name="total"></param>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="length"></param>
        /// <param name="radian"></param>
        /// <param name="radianWork"></param>
        /// <param name="offsetH"></param>
        /// <param name="offsetV"></param>
        /// <param name="addHash"></param>
        /// <returns></returns>
        public static List<(int, int)> RectGetAreas(HashSet<(int, int)> total, Point center, double width, double length, double radian, double radianWork = 0, double offsetH = 0, double offsetV = 0, bool addHash = true)
        {
            // Only the outline is traced: four corners are placed around the shifted center and
            // each edge is sampled into cells. Interior cells are not added, so a rectangle much
            // larger than a cell yields a hollow ring of cells.
            List<(int, int)> res = new List<(int, int)>();
            // Half the diagonal; every corner lies this far from the center.
            var radiusBig = Math.Sqrt(width * width + length * length) / 2;

            // Each corner angle is its direction in the unrotated rectangle plus radian,
            // radianWork and a quarter turn. Because of the quarter turn, at radian = 0 the length
            // runs along X and the width along Y: with width 2 and length 4, TR lands at center +
            // (2, 1).
            var angleTR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, -length / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleBR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, length / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleTL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, -length / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleBL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, length / 2), 0) + radian + radianWork + Math.PI / 2;

            // Length of the (offsetH, offsetV) offset, which is applied after rotation.
            var radianTo = Math.Sqrt(offsetH * offsetH + offsetV * offsetV);

            // Direction from the offset point back to the origin, half a turn from the offset's
            // own direction. With no offset, Radian of two equal points returns 0 and radianTo is
            // 0, so the center does not move.
            var radianBase = GeometryHelper.Radian(new Point(offsetH, offsetV), new Point(0, 0), 0);
            // radianWork enters here with a minus sign, while the corner angles add it. Example at
            // radian = radianWork = 0: offsetH = 10 and offsetV = 0 give radianBase = π and act =
            // π/2, which moves the center by (0, 10).
            var act = radianBase + (radian - radianWork) - Math.PI / 2;
            Vector newPos = new Vector(radianTo * Math.Cos(act), radianTo * Math.Sin(act));

            // The corners are placed around this shifted point, not around center.
            Point astarCenter = center + newPos;
            Point TL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTL);
            Point TR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTR);
            Point BR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBR);
            Point BL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBL);

            // Edges are walked TL→TR→BR→BL→TL. Each edge includes both of its ends, so every
            // corner cell appears twice in res.
            res.AddRange(GetLineSegmentAreas3(total, TL, TR, addHash));
            res.AddRange(GetLineSegmentAreas3(total, TR, BR, addHash));
            res.AddRange(GetLineSegmentAreas3(total, BR, BL, addHash));
            res.AddRange(GetLineSegmentAreas3(total, BL, TL, addHash));

            return res;
        }

        /// <summary>
        /// 根据矩形中心，宽高和方向获取四个顶点的占用面积(用于计算四个点离出约束或者障碍时使用)
        /// </summary>
        /// <param name="total"></param>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radian"></param>
        /// <param name="radianWork"></param>
        /// <param name="offsetH"></param>
        /// <param name="offsetV"></param>
        /// <param name="addHash"></param>
        /// <returns></returns>
        public static List<(int, int)> RectGetAreasFourPoint(HashSet<(int, int)> total, Point center, double width, double height, double radian, double radianWork = 0, double offsetH = 0, double offsetV = 0, bool addHash = true)
        {
            // Uses the same corner construction as RectGetAreas but produces only the cells under
            // the four corners, with no edge sampling between them.
            List<(int, int)> res = new List<(int, int)>();
            var radiusBig = Math.Sqrt(width * width + height * height) / 2;

            var angleTR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleBR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleTL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleBL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;

            var radianTo = Math.Sqrt(offsetH * offsetH + offsetV * offsetV);

            var radianBase = GeometryHelper.Radian(new Point(offsetH, offsetV), new Point(0, 0), 0);
            var act = radianBase + (radian - radianWork) - Math.PI / 2;
            Vector newPos = new Vector(radianTo * Math.Cos(act), radianTo * Math.Sin(act));

            Point astarCenter = center + newPos;
            Point TL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTL);
            Point TR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTR);
            Point BR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBR);
            Point BL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBL);
            // Each call is a zero-length segment, so stepCount is forced to 1 and the loop runs for i =
            // 0 and 1. Each corner's cell is therefore listed twice in res and once in total.
            res.AddRange(GetLineSegmentAreas3(total, TL, TL, addHash));
            res.AddRange(GetLineSegmentAreas3(total, TR, TR, addHash));
            res.AddRange(GetLineSegmentAreas3(total, BR, BR, addHash));
            res.AddRange(GetLineSegmentAreas3(total, BL, BL, addHash));

            return res;
        }

        /// <summary>
        /// 根据矩形中心，宽高和方向获取两条边的占用面积(RECT1)
        /// </summary>
        /// <param name="total"></param>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radian"></param>
        /// <param name="radianWork"></param>
        /// <param name="offsetH"></param>
        /// <param name="offsetV"></param>
        /// <param name="addHash"></param>
        /// <returns></returns>
        public static List<(int, int)> RectGetAreasTwoSide1(HashSet<(int, int)> total, Point center, double width, double height, double radian, double radianWork = 0, double offsetH = 0, double offsetV = 0, bool addHash = true)
        {
            // Same corners as RectGetAreas, but only edges TL–TR and BR–BL are traced. With no
            // offset and radian = 0 these are the two width edges, lying at X = center.X ±
            // length/2 and running along Y.
            List<(int, int)> res = new List<(int, int)>();
            var radiusBig = Math.Sqrt(width * width + height * height) / 2;

            var angleTR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleBR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleTL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleBL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;

            var radianTo = Math.Sqrt(offsetH * offsetH + offsetV * offsetV);

            var radianBase = GeometryHelper.Radian(new Point(offsetH, offsetV), new Point(0, 0), 0);
            var act = radianBase + (radian - radianWork) - Math.PI / 2;
            Vector newPos = new Vector(radianTo * Math.Cos(act), radianTo * Math.Sin(act));

            Point astarCenter = center + newPos;
            Point TL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTL);
            Point TR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTR);
            Point BR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBR);
            Point BL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBL);
            res.AddRange(GetLineSegmentAreas3(total, TL, TR, addHash));
            res.AddRange(GetLineSegmentAreas3(total, BR, BL, addHash));

            return res;
        }


        /// <summary>
        /// 根据矩形中心，宽高和方向获取两条边的占用面积(RECT2)
        /// </summary>
        /// <param name="total"></param>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radian"></param>
        /// <param name="radianWork"></param>
        /// <param name="offsetH"></param>
        /// <param name="offsetV"></param>
        /// <param name="addHash"></param>
        /// <returns></returns>
        public static List<(int, int)> RectGetAreasTwoSide2(HashSet<(int, int)> total, Point center, double width, double height, double radian, double radianWork = 0, double offsetH = 0, double offsetV = 0, bool addHash = true)
        {
            // Traces the other pair of edges from RectGetAreasTwoSide1: TR–BR and BL–TL. With no
            // offset and radian = 0 these are the length sides, running along X at Y = center.Y ±
            // width/2.
            List<(int, int)> res = new List<(int, int)>();
            var radiusBig = Math.Sqrt(width * width + height * height) / 2;

            var angleTR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleBR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleTL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + radianWork + Math.PI / 2;
            var angleBL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + radianWork + Math.PI / 2;

            var radianTo = Math.Sqrt(offsetH * offsetH + offsetV * offsetV);

            var radianBase = GeometryHelper.Radian(new Point(offsetH, offsetV), new Point(0, 0), 0);
            var act = radianBase + (radian - radianWork) - Math.PI / 2;
            Vector newPos = new Vector(radianTo * Math.Cos(act), radianTo * Math.Sin(act));

            Point astarCenter = center + newPos;
            Point TL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTL);
            Point TR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTR);
            Point BR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBR);
            Point BL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBL);
            res.AddRange(GetLineSegmentAreas3(total, TR, BR, addHash));
            res.AddRange(GetLineSegmentAreas3(total, BL, TL, addHash));
            return res;
        }

        /// <summary>
        /// 根据矩形中心，宽高和方向获取占用面积
        /// </summary>
        /// <param name="total"></param>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radian"></param>
        /// <param name="addHash"></param>
        /// <returns></returns>
        public static List<(int, int)> RectGetAreasSimple(HashSet<(int, int)> total, Point center, double width, double height, double radian, bool addHash = true)
        {
            // Same outline as RectGetAreas with radianWork and both offsets at zero, so the
            // corners sit around center itself.
            List<(int, int)> res = new List<(int, int)>();
            var radiusBig = Math.Sqrt(width * width + height * height) / 2;

            var angleTR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, -height / 2), 0) + radian + Math.PI / 2;
            var angleBR = GeometryHelper.Radian(new Point(0, 0), new Point(width / 2, height / 2), 0) + radian + Math.PI / 2;
            var angleTL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, -height / 2), 0) + radian + Math.PI / 2;
            var angleBL = GeometryHelper.Radian(new Point(0, 0), new Point(-width / 2, height / 2), 0) + radian + Math.PI / 2;

            Point astarCenter = center;
            Point TL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTL);
            Point TR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleTR);
            Point BR = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBR);
            Point BL = GeometryHelper.PointOnCircle(astarCenter, radiusBig, angleBL);

            res.AddRange(GetLineSegmentAreas3(total, TL, TR, addHash));
            res.AddRange(GetLineSegmentAreas3(total, TR, BR, addHash));
            res.AddRange(GetLineSegmentAreas3(total, BR, BL, addHash));
            res.AddRange(GetLineSegmentAreas3(total, BL, TL, addHash));

            return res;
        }






        /// <summary>
        /// 放大整数部分
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static int GetExpandNumber(double num)
        {
            // Rounds a non-integer toward negative infinity: 2.7 gives 2 and -0.3 gives -1. An
            // exact negative integer drops one further, so -2.0 gives -3, while 2.0 stays 2.
            return num >= 0 ? (int)num : (int)num - 1;
        }

        /// <summary>
        /// 获取两点之间的所有点的额范围占用
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="P1"></param>
        /// <param name="P2"></param>
        public static void GetLineSegmentAreas(HashSet<(int, int)> ret, Point P1, Point P2)
        {
            // Cell edge length, in the same units as the points. A zero size returns with ret
            // untouched instead of dividing by zero.
            double a = Model.Instance.CollisionAreaSize;
            if (a == 0)
                return;
            double expandX = P2.X - P1.X;
            double expandY = P2.Y - P1.Y;
            double dist = Dist(P1, P2);
            // Sets the sample count. Once the segment is that long, samples lie at least 0.75 of a
            // cell apart, and both ends are always sampled. Example: a = 10 and a length of 30
            // give stepCount = 4, steps of 7.5 and five samples. A segment shorter than 7.5 still gets
            // stepCount = 1, so only its two ends are sampled.
            int stepCount = (int)(dist / (a * 0.75));
            stepCount = stepCount == 0 ? 1 : stepCount;
            //求出间隔整数
            double ch_X = expandX / stepCount / a;
            double ch_Y = expandY / stepCount / a;

            double startX = P1.X / a;
            double startY = P1.Y / a;

            // The bound is inclusive, so stepCount + 1 samples are taken and the cell under P2 is
            // always added.
            for (int i = 0; i <= stepCount; i++)
            {
                int x = GetExpandNumber(startX + ch_X * i);
                int y = GetExpandNumber(startY + ch_Y * i);
                ret.Add((x, y));
            }
        }

        /// <summary>
        /// 获取两点之间的所有点的额范围占用
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="P1"></param>
        /// <param name="P2"></param>
        public static List<(int, int)> GetLineSegmentAreas3(HashSet<(int, int)> ret, Point P1, Point P2, bool addHash = true)
        {
            // Samples the segment the same way as GetLineSegmentAreas, and also returns the cells
            // in order from P1 to P2, keeping repeats. ret may be null, or left unwritten with
            // addHash = false, when only the list is wanted.
            List<(int, int)> res = new List<(int, int)>();
            double a = Model.Instance.CollisionAreaSize;
            if (a == 0)
                return res;
            double expandX = P2.X - P1.X;
            double expandY = P2.Y - P1.Y;
            double dist = Dist(P1, P2);
            int stepCount = (int)(dist / (a * 0.75));
            stepCount = stepCount == 0 ? 1 : stepCount;
            //求出间隔整数
            double ch_X = expandX / stepCount / a;
            double ch_Y = expandY / stepCount / a;

            // Dividing by the cell size puts the samples in cell units, so each one only needs
            // rounding down to become a cell index. Example: a = 10, P1 = (5, 5) and P2 = (35, 5)
            // give stepCount = 4 and ch_X = 0.75. The X samples are then 0.5, 1.25, 2.0, 2.75 and
            // 3.5, which fall in cells 0, 1, 2, 2 and 3.
            double startX = P1.X / a;
            double startY = P1.Y / a;

            for (int i = 0; i <= stepCount; i++)
            {
                var number_x = startX + ch_X * i;
                var number_y = startY + ch_Y * i;
                // Uses the same rounding as GetExpandNumber, written inline.
                int x = number_x >= 0 ? (int)number_x : (int)number_x - 1;
                int y = number_y >= 0 ? (int)number_y : (int)number_y - 1;
                // ret is written only when addHash is true and ret is non-null; res is filled
                // either way.
                if (addHash && ret != null)
                    ret.Add((x, y));
                res.Add((x, y));
            }
            return res;
        }
        /// <summary>
        /// 是否有交集
        /// </summary>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <returns></returns>
        public static bool IsIntersect(this HashSet<(int, int)> l1, HashSet<(int, int)> l2)
        {
            // Maps both sets to the tuples' hash codes and compares every pair, returning true at
            // the first equal code; an empty set on either side gives false. hash2 is a lazy
            // Select, so it runs again for every element of hash1.
            var hash1 = l1.Select(x => x.GetHashCode());
            var hash2 = l2.Select(x => x.GetHashCode());
            foreach (var item in hash1)
            {
                foreach (var other in hash2)
                {
                    if (item == other)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 是否有交集
        /// </summary>
        /// <param name="first"></param>
        /// <param name="self"></param>
        /// <param name="bound"></param>
        /// <returns></returns>
        public static bool IntersectAny(this ICollection<(int, int)> first, ICollection<(int, int)> self, Rect bound)
        {
            // A null collection on either side counts as no overlap.
            if (first == null || self == null)
                return false;
            var firstInBound = new List<(int, int)>();
            foreach (var item in first)
            {
                // Only cells of first that fall inside bound, edges included, take part; bound is
                // compared directly against the integer cell indices.
                if (item.Item1 >= bound.Left
                    && item.Item1 <= bound.Right
                    && item.Item2 >= bound.Top
                    && item.Item2 <= bound.Bottom)
                    firstInBound.Add(item);
            }
            if (firstInBound.Count() == 0)
                return false;
            // Pairwise tuple comparison. self is not filtered, but any match needs a cell from
            // first, which already lies inside bound.
            foreach (var firstCell in firstInBound)
            {
                foreach (var selfCell in self)
                {
                    if (firstCell.Item1 == selfCell.Item1 && firstCell.Item2 == selfCell.Item2)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// list与hash一定要分清
        /// </summary>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <returns></returns>
        public static bool IsIntersect(this HashSet<(int, int)> l1, List<(int, int)> l2)
        {
            // Same pairwise hash-code check as the HashSet overload; passing a List picks this
            // overload, and duplicates in l2 only repeat comparisons.
            var hash1 = l1.Select(x => x.GetHashCode());
            var hash2 = l2.Select(x => x.GetHashCode());
            foreach (var item in hash1)
            {
                foreach (var other in hash2)
                {
                    if (item == other)
                    {
                        return true;
                    }
                }
            }
            return false;

        }


        /// <summary>
        /// 曼哈顿距离
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double Manhatten(this Point p1, Point p2)
        {
            // Sum of the distances along each axis: (0,0) to (3,4) gives 7, against a
            // straight-line Dist of 5.
            return Math.Abs(p1.X - p2.X) + Math.Abs(p1.Y - p2.Y);
        }
        /// <summary>
        /// 合并两个矩形
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="rect2"></param>
        /// <returns></returns>
        public static Rect Combine(this Rect rect, Rect rect2)
        {
            // Takes the smaller left and top edges and the larger right and bottom edges, so any
            // gap between the two inputs is included. Example: (0,0,2,2) and (5,1,1,3) give
            // (0,0,6,4).
            double x = rect.X < rect2.X ? rect.X : rect2.X;
            double x2 = rect.X + rect.Width > rect2.X + rect2.Width ? rect.X + rect.Width : rect2.X + rect2.Width;
            double y = rect.Y < rect2.Y ? rect.Y : rect2.Y;
            double y2 = rect.Y + rect.Height > rect2.Y + rect2.Height ? rect.Y + rect.Height : rect2.Y + rect2.Height;
            return new Rect(x, y, x2 - x, y2 - y);
        }
        /// <summary>
        /// 合并多个矩形
        /// </summary>
        /// <param name="rects"></param>
        /// <returns></returns>
        public static Rect CombineRect(this List<Rect> rects)
        {
            // A null or empty list gives the zero rectangle at the origin.
            if (rects == null || rects.Count == 0)
                return new Rect(0, 0, 0, 0);
            double x = double.MaxValue;
            double x2 = double.MinValue;
            double y = double.MaxValue;
            double y2 = double.MinValue;

            bool hasAny = false;
            foreach (var item in rects)
            {
                // Skips a rectangle only when both its width and its height are zero; a zero-width
                // strip that has height still widens the result.
                if (item.Width == 0 && item.Height == 0)
                {
                    continue;
                }
                x = item.X < x ? item.X : x;
                x2 = item.X + item.Width > x2 ? item.X + item.Width : x2;
                y = item.Y < y ? item.Y : y;
                y2 = item.Y + item.Height > y2 ? item.Y + item.Height : y2;
                hasAny = true;
            }
            // Also returns the zero rectangle when every input was skipped, so that case looks the
            // same as a real zero rectangle at the origin.
            if (!hasAny || x == double.MaxValue || x2 == double.MinValue || y == double.MaxValue || y2 == double.MinValue)
                return new Rect(0, 0, 0, 0);
            return new Rect(x, y, x2 - x, y2 - y);
        }
        /// <summary>
        /// 计算多个点形成的最小边界面积
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Rect CombinePoints(this List<Point> points)
        {
            // Bounding box of the points with no margin, unlike CalcBoundEx. A single point gives
            // a zero-size rectangle at that point, and an empty list gives (0,0,0,0). points must
            // not be null, because foreach reads it directly.
            double x = double.MaxValue;
            double x2 = double.MinValue;
            double y = double.MaxValue;
            double y2 = double.MinValue;
            bool hasAny = false;
            foreach (var item in points)
            {
                x = item.X < x ? item.X : x;
                x2 = item.X > x2 ? item.X : x2;
                y = item.Y < y ? item.Y : y;
                y2 = item.Y > y2 ? item.Y : y2;
                hasAny = true;
            }
            if (!hasAny || x == double.MaxValue || x2 == double.MinValue || y == double.MaxValue || y2 == double.MinValue)
                return new Rect(0, 0, 0, 0);
            return new Rect(x, y, x2 - x, y2 - y);
        }
        /// <summary>
        /// 根据方向和半径，或者圆周上的点
        /// </summary>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <param name="radian"></param>
        /// <returns></returns>
        public static Point GetPointOnCircle(this Point center, double radius, double radian)
        {
            // Same formula as PointOnCircle. Radian 0 points along +X; with WPF's downward Y, π/2
            // points down the screen.
            return new Point(center.X + radius * Math.Cos(radian), center.Y + radius * Math.Sin(radian));
        }
        /// <summary>
        /// 获取矩形中心
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Point GetCenter(this Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }
        /// <summary>
        /// 弧度吸附
        /// </summary>
        /// <param name="srcRadian"></param>
        /// <param name="radian"></param>
        /// <param name="allowance"></param>
        /// <returns></returns>
        public static double AttachRadian(double srcRadian, double radian, double allowance)
        {
            double res = 0;
            // Remainder of srcRadian modulo radian. Math.Floor rounds down, so the remainder stays
            // in [0, radian) for negative inputs as well.
            double y = srcRadian - Math.Floor(srcRadian / radian) * radian;
            double Y = radian - y;
            double m = Math.Round(srcRadian / radian);

            // Snaps when the value lies within allowance of the multiple below or above it.
            // Example: srcRadian = 1.5, radian = π/2 ≈ 1.5708 and allowance = 0.1 give y = 1.5 and
            // Y ≈ 0.071, so the result snaps to 1 × π/2. With srcRadian = 0.8 neither gap is under
            // 0.1, and 0.8 is returned unchanged.
            if (y < allowance || Y < allowance)
                res = m * radian;
            else
                res = srcRadian;
            return res;
        }

        /// <summary>
        /// 海伦公式求出三角形的三点算出三角形的面积
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <returns></returns>
        public static double CalcTriangleArea(Point A, Point B, Point C)
        {
            double a = Dist(A, B);//求得AB距离
            double b = Dist(B, C);//求得BC距离
            double c = Dist(A, C);//求得AC距离
            // Semi-perimeter for Heron's formula. Example: sides 3, 4 and 5 give p = 6 and
            // √(6·3·2·1) = 6. For nearly collinear points, rounding can make the product slightly
            // negative, and Math.Sqrt then returns NaN.
            double p = (a + b + c) / 2;
            return Math.Sqrt(p * (p - a) * (p - b) * (p - c));
        }

        /// <summary>
        /// 行列式求三角形的面积
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <returns></returns>
        public static double CalcTriangleArea2(Point A, Point B, Point C)
        {
            // Shoelace form, which avoids square roots. Example: A = (0,0), B = (4,0) and C =
            // (0,3) give terms 0, -12 and 0, and |−12| / 2 = 6.
            return Math.Abs(B.X * A.Y - A.X * B.Y +
                            (C.X * B.Y - B.X * C.Y) +
                            (A.X * C.Y - C.X * A.Y)) / 2;
        }

        #region 计算出两点的弧度,两坐标点,以及限制转换弧度
        /// <summary>
        /// 获取两个点之间的距离
        /// </summary>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <returns></returns>
        public static double Dist(Point pt0, Point pt1)
        {
            return Math.Sqrt((pt1.X - pt0.X) * (pt1.X - pt0.X) + (pt1.Y - pt0.Y) * (pt1.Y - pt0.Y));
        }
        /// <summary>
        /// 求两个点的距离
        /// </summary>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <returns></returns>
        public static double Dist(System.Numerics.Vector2 pt0, System.Numerics.Vector2 pt1)
        {
            // Vector2 components are float, so the differences, products and sum are computed in
            // float; only the square root widens the result to double.
            return Math.Sqrt((pt1.X - pt0.X) * (pt1.X - pt0.X) + (pt1.Y - pt0.Y) * (pt1.Y - pt0.Y));
        }
        /// <summary>
        /// 求两点之间距离的平方
        /// </summary>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <returns></returns>
        public static double Dist2(Point pt0, Point pt1)
        {
            // Squared distance, which skips the square root; compare it against a squared
            // threshold.
            return (pt1.X - pt0.X) * (pt1.X - pt0.X) + (pt1.Y - pt0.Y) * (pt1.Y - pt0.Y);
        }
        /// <summary>
        /// Widens the vectors to Point and delegates, so both overloads share the same quadrant
        /// rules and snapping.
        /// </summary>
        public static double Radian(Vector2 p1, Vector2 p2, double angle = 0)
        {
            return Radian(new Point(p1.X, p1.Y), new Point(p2.X, p2.Y), angle);
        }
        public static double Radian(Point p1, Point p2, double angle = 0)
        {

            // Vertical and coincident cases are handled first so that y / x never divides by zero.
            // Straight down the screen (p2.Y larger) gives π/2, straight up gives 3π/2 and equal
            // points give 0. These early returns skip the snapping by angle below.
            if (p1.X == p2.X)
            {
                if (p1.Y > p2.Y)
                {
                    return 270 * Math.PI / 180;
                }
                else if (p1.Y < p2.Y)
                    return Math.PI / 2;
                else
                    return 0;
            }
            var x = p2.X - p1.X;
            var y = p2.Y - p1.Y;
            // Math.Atan returns values in (-π/2, π/2); the two corrections below map the result
            // into [0, 2π). Example: x = -1, y = -1 gives π/4 + π = 5π/4, and x = 1, y = -1 gives
            // -π/4 + 2π = 7π/4.
            var radian = Math.Atan(y / x);
            if (x < 0)
                radian += Math.PI;
            if (x > 0 && y < 0)
                radian += 2 * Math.PI;

            // Snaps to the nearest multiple of angle. Math.Round's default rounds halves to even.
            // Example: angle = π/2 and radian = 7π/4 give round(3.5) = 4, so the result is 2π,
            // just outside [0, 2π).
            if (angle != 0)
            {
                var round = Math.Round(radian / angle);
                radian = angle * round;
            }
            return radian;
        }
        /// <summary>
        /// 求球上一点
        /// </summary>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Point PointOnCircle(this Point center, double radius, double angle)
        {
            // Angle 0 points along +X, and angles grow toward +Y.
            return new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle));
        }
        /// <summary>
        /// 已知最近两点和夹角求圆心
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static Point GetCircleCenterPoint(Point start, Point end, double radius)
        {
            // Finds a center lying radius away from both points. Coincident points give a NaN
            // point, and a radius of exactly half the distance gives the midpoint. Only one of the
            // two possible centers is returned. A radius below half the distance makes the value
            // under the square root negative, so the coordinates come out NaN.
            double d = Dist(start, end);
            if (start.X == end.X && start.Y == end.Y)
            {
                return new Point(double.NaN, double.NaN);
            }
            if (radius == d / 2)
            {
                return new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
            }
            // Vertical chord: the center lies on the horizontal line through the midpoint, and the
            // solution with the larger X is taken.
            if (start.X == end.X)
            {
                double x = start.X + Math.Sqrt((radius * radius - ((start.Y - end.Y) / 2) * ((start.Y - end.Y) / 2)));
                return new Point(x, (start.Y + end.Y) / 2);
            }
            // k and h describe the perpendicular bisector as x = k − h·y. Substituting that into
            // the circle of the given radius around start gives a·y² + b·y + c = 0, which is
            // solved with the + root. x1 therefore holds the center's Y, and the center's X
            // follows from the bisector.
            double k = (end.Y * end.Y - start.Y * start.Y + end.X * end.X - start.X * start.X) / ((end.X - start.X) * 2);
            double h = (end.Y - start.Y) / (end.X - start.X);
            double a = h * h + 1;
            double b = 2 * h * start.X - 2 * h * k - 2 * start.Y;
            double c = start.X * start.X - 2 * start.X * k + k * k + start.Y * start.Y - radius * radius;
            double x1 = (-1 * b + Math.Sqrt(b * b - 4 * a * c)) / (2 * a);
            return new Point(k - h * x1, x1);
        }
        /// <summary>
        /// 弧度大小比较
        /// </summary>
        /// <param name="radian1"></param>
        /// <param name="radian2"></param>
        /// <returns></returns>
        public static double StdDiff(this double radian1, double radian2)
        {
            //当切线夹角大于180度时候，和期望的方向夹角应该取360-夹角.,小于等于180度保留原值
            double res = Math.Abs(radian1 - radian2) % (2 * Math.PI);
            // Results lie in [0, π]. Example: 0.1 and 6.2 differ by 6.1, which exceeds π, so the
            // result is 2π − 6.1 ≈ 0.183.
            if (res > Math.PI) res = 2 * Math.PI - res;
            return res;
        }
        /// <summary>
        /// 角度大小比较
        /// </summary>
        /// <param name="angle1"></param>
        /// <param name="angle2"></param>
        /// <returns></returns>
        public static double StdDiffAngle(this double angle1, double angle2)
        {
            // Degree version of StdDiff, with results in [0, 180]: 350 and 10 give 20.
            double res = Math.Abs(angle1 - angle2) % 360;
            if (res > 180) res = 360 - res;
            return res;
        }
        /// <summary>
        /// 计算两个角度之间的方向，以及匹配的角度
        /// </summary>
        /// <param name="angle1"></param>
        /// <param name="angle2"></param>
        /// <returns></returns>
        public static (AngleRelation Relation, double angle) StdDiff2Angle(this double angle1, double angle2)
        {
            //地图->车辆角度差
            // 大于180，得到逆时针方向
            // 小于180，得到顺时针方向
            while (angle1 < 0)
            {
                // Both angles are brought into [0, 360]; 360 itself is kept, since only values
                // above 360 are reduced.
                angle1 += 360;
            }
            while (angle2 < 0)
            {
                angle2 += 360;
            }
            angle1 = angle1 > 360 ? angle1 % 360 : angle1;
            angle2 = angle2 > 360 ? angle2 % 360 : angle2;
            // Example: angle1 = 350 and angle2 = 10 give res = 340, which folds to 20; angle1 is
            // larger, so the result is (Clockwise_Right, 20). angle1 = 10 and angle2 = 30 also
            // give (Clockwise_Right, 20). So Clockwise_Right means the short way from angle1 to
            // angle2 runs through increasing angles. 0 and 360 give Clockwise_Right with a
            // difference of 0.
            double res = Math.Abs(angle1 - angle2) % 360;
            if (res > 180)
            {
                res = 360 - res;
                // 逆时针方向
                if (angle1 < angle2)
                {
                    return (AngleRelation.Anticlockwise_Left, res);
                }
                else if (angle1 == angle2)
                {
                    return (AngleRelation.NoRotate, res);
                }
                // 顺时针方向
                else if (angle1 > angle2)
                {
                    return (AngleRelation.Clockwise_Right, res);
                }
            }
            else
            {
                // 顺时针方向
                if (angle1 < angle2)
                {
                    return (AngleRelation.Clockwise_Right, res);
                }
                else if (angle1 == angle2)
                {
                    return (AngleRelation.NoRotate, res);
                }
                else if (angle1 > angle2)
                {
                    // 逆时针方向
                    return (AngleRelation.Anticlockwise_Left, res);
                }
            }
            // Reached only when none of the comparisons above hold, for example with a NaN input,
            // which then reports NoRotate with a NaN difference.
            return (AngleRelation.NoRotate, res);
        }
        /// <summary>
        /// 弧度大小比较
        /// </summary>
        /// <param name="radian1"></param>
        /// <param name="radian2"></param>
        /// <returns></returns>
        public static double StdDiff(this double? radian1, double? radian2)
        {
            // A missing value on either side gives NaN rather than an exception, and any < or >
            // test on NaN is false.
            if (radian1 == null || radian2 == null)
                return double.NaN;
            return radian1.Value.StdDiff(radian2.Value);
        }
        public static double StdDiff(this double radian1, double? radian2)
        {
            if (radian2 == null)
                return double.NaN;
            // Lifts radian1 to a nullable so that the null check lives in one overload.
            return StdDiff((double?)radian1, radian2);
        }
        /// <summary>
        /// 弧度强制到0-2π
        /// </summary>
        /// <param name="radian"></param>
        /// <returns></returns>
        public static double RadianStd(double radian)
        {
            // Adds or subtracts whole turns until the value lies in [0, 2π). The number of passes
            // grows with the size of the input: 7π needs three subtractions to reach π. NaN fails
            // both tests and is returned unchanged.
            double normalized = radian;
            while (true)
            {
                if (normalized >= Math.PI * 2)
                {
                    normalized = normalized - Math.PI * 2;
                }
                else if (normalized < 0)
                {
                    normalized = normalized + Math.PI * 2;
                }
                else
                    break;
            }
            return normalized;
        }
        /// <summary>
        /// 角度强制到0-360
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double AngleStd(double angle)
        {
            // Truncates toward zero at hundredths before wrapping, so anything below 0.01 degree
            // is dropped. Results lie in [0, 360): 370.129 gives 10.12 and −10 gives 350.
            int hundredths = (int)(angle * 100);
            int wrappedHundredths = hundredths % 36000;
            if (wrappedHundredths < 0)
                wrappedHundredths += 36000;
            return (double)wrappedHundredths / 100.0;
        }
        /// <summary>
        /// 角度换弧度
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double AngleToRadian(this double angle)
        {
            // Divides by the degrees-per-radian scale; 30 gives about 0.5236, which is π/6.
            return angle / angle2RadianScale;
        }
        /// <summary>
        /// 弧度换角度
        /// </summary>
        /// <param name="radian"></param>
        /// <returns></returns>
        public static double RadianToAngle(this double radian)
        {
            return radian * angle2RadianScale;
        }

        /// <summary>
        /// 判断矩形是否相等，由于精度损失，所以使用精度小值判定
        /// </summary>
        /// <param name="r1"></param>
        /// <param name="r2"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool rectIsEqual(Rect r1, Rect r2, double epsilon)
        {
            // Each of X, Y, Width and Height may differ by up to epsilon, inclusive.
            bool res = Math.Abs(r1.X - r2.X) <= epsilon &&
               Math.Abs(r1.Y - r2.Y) <= epsilon &&
               Math.Abs(r1.Width - r2.Width) <= epsilon &&
               Math.Abs(r1.Height - r2.Height) <= epsilon;
            return res;
        }
        /// <summary>
        /// 点是否离开一段距离
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static bool PointIsAway(Point p1, Point p2, double distance = 2.0)
        {
            // True when either axis differs by more than distance, so this is exactly the negation
            // of pointIsEqual with the same tolerance. With distance 2, (0,0) and (2,2) are not
            // away, but (0,0) and (2.1,0) are.
            return Math.Abs(p1.X - p2.X) > distance || Math.Abs(p1.Y - p2.Y) > distance;
        }
        /// <summary>
        /// 判断点是否相同，由于精度损失，所以使用精度小值判定
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool pointIsEqual(Point p1, Point p2, double epsilon = 2)
        {
            // Uses a square tolerance box: at epsilon 2, (0,0) and (2,2) count as equal though
            // they are about 2.83 apart.
            bool res = Math.Abs(p1.X - p2.X) <= epsilon &&
                Math.Abs(p1.Y - p2.Y) <= epsilon;
            return res;
        }
        /// <summary>
        /// 点是否相等
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool PointEquals(this Point? p1, Point? p2, double epsilon = 1)
        {
            // Both values must be present, because .Value on a null Point? throws
            // InvalidOperationException. The default tolerance here is 1, not pointIsEqual's 2.
            return pointIsEqual(p1.Value, p2.Value, epsilon);
        }
        /// <summary>
        /// 点是否相等,使用圆
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool PointEquals(this Point p1, Point p2, double epsilon = 1)
        {
            // Uses pointIsEqual's square box with a default tolerance of 1; PointEqualsCircle is
            // the round test.
            return pointIsEqual(p1, p2, epsilon);
        }
        /// <summary>
        /// 点是否相等,使用圆
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool PointEqualsCircle(this Point p1, Point p2, double epsilon = 1)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            // Strict less-than, so points exactly epsilon apart are not equal, unlike the
            // inclusive box tests.
            return Math.Sqrt(dx * dx + dy * dy) < epsilon;
        }

        /// <summary>
        /// 矩形是否相等
        /// </summary>
        /// <param name="r1"></param>
        /// <param name="r2"></param>
        /// <returns></returns>
        public static bool RectEquals(this Rect r1, Rect r2)
        {
            // A fixed tolerance of 1 applies to each of position and size.
            return rectIsEqual(r1, r2, 1);
        }
        /// <summary>
        /// 点是否在线段中（证明可过）
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="pf"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool getPointIsInLine(Point p1, Point p2, Point pf, double epsilon = 0.5)
        {
            // A zero-length segment never contains a point, not even one equal to its ends.
            if (p1.X == p2.X && p1.Y == p2.Y)
            {
                return false;
            }

            // A point within the square epsilon box of either end counts as on the segment before
            // any projection is done.
            if (pointIsEqual(p1, pf, epsilon) || pointIsEqual(p2, pf, epsilon))
            {
                return true;
            }

            // Dot product of p1→pf with p1→p2. A negative value means pf projects before p1, and a
            // value above d2, the squared length, means it projects beyond p2.
            double r = (pf.X - p1.X) * (p2.X - p1.X) + (pf.Y - p1.Y) * (p2.Y - p1.Y);
            if (r < 0)
            {
                return false;
            }

            double d2 = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
            if (r > d2)
            {
                return false;
            }

            // Foot of the perpendicular from pf. The point counts as on the line when it is within
            // 1 unit of it, a fixed distance that does not use epsilon. Example: p1 = (0,0), p2 =
            // (10,0) and pf = (5,0.8) give r = 50, d2 = 100, foot (5,0) and distance 0.8, so the
            // result is true.
            double scale = r / d2;
            double newX = p1.X + (p2.X - p1.X) * scale;
            double newY = p1.Y + (p2.Y - p1.Y) * scale;

            double dist = Math.Sqrt((pf.X - newX) * (pf.X - newX) + (newY - pf.Y) * (newY - pf.Y));

            return dist < 1;
        }

        /// <summary>
        /// 根据圆弧获取中间点
        /// </summary>
        /// <param name="ArcCenter"></param>
        /// <param name="P1"></param>
        /// <param name="P2"></param>
        /// <param name="Radius"></param>
        /// <returns></returns>
        public static Point getMiddlePointInArc(Point ArcCenter, Point P1, Point P2, double Radius)
        {
            // Takes the chord's midpoint and its direction from ArcCenter, then normalises that
            // direction and scales it to Radius; the returned point is this scaled direction. If
            // the midpoint coincides with ArcCenter, the length is 0 and the result is NaN.
            Point pm = new Point((P1.X + P2.X) / 2, (P1.Y + P2.Y) / 2);

            //求圆辉的方向向量
            Point pfx = new Point(pm.X - ArcCenter.X, pm.Y - ArcCenter.Y);
            double pfxLength = Math.Sqrt(pfx.X * pfx.X + pfx.Y * pfx.Y);
            //向量归一化
            Point normalLen = new Point(pfx.X / pfxLength, pfx.Y / pfxLength);

            return new Point(Radius * normalLen.X, Radius * normalLen.Y);

        }
        #endregion 计算出两点的弧度
        #region 贝塞尔曲线

        /// <summary>
        /// Result of BezierRLimitCheck: the sampled (t, point) pairs whose turning radius is below
        /// the limit, and the t where the radius was smallest.
        /// </summary>
        public class OverLimitPos
        {
            public List<(double, Point)> OverLimited { get; set; } = new List<(double, Point)>();
            public double TAtMinR { get; set; }
        }

        public class NearlyInfo
        {
            public bool On { get; set; }
            public Point Point { get; set; }
            public double Percent { get; set; }
        }

        /// <summary>
        /// 转化为平面坐标
        /// </summary>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <returns></returns>
        public static Point[] Interpolate(Point pt0, Point pt1)
        {
            // Produces one point per whole unit of length, with at least one. Samples start at t =
            // 1/n, so pt0 is left out and pt1 is always the last point: a length of 3.7 gives
            // points at t = 1/3, 2/3 and 1.
            int numPoints = (int)Math.Max(1, Dist(pt0, pt1));
            Point[] p = new Point[numPoints];
            for (int i = 0; i < numPoints; ++i)
            {
                double dt = (i + 1f) / numPoints;
                double X1 = (1 - dt) * pt0.X + dt * pt1.X;
                double Y1 = (1 - dt) * pt0.Y + dt * pt1.Y;
                p[i] = new Point(X1, Y1);
            }
            return p;

        }
        /// <summary>
        /// 三阶贝塞尔差值，根据控制点计算出曲线上点
        /// </summary>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <param name="pt3"></param>
        /// <returns></returns>
        public static List<Tuple<Point, double>> FlattenCubic(Point pt0, Point pt1, Point pt2, Point pt3)
        {
            // Uses the control polygon's length as the sample count. That length is never shorter
            // than the curve, so the samples are on average at most about one unit apart.
            return FlattenCubic(pt0, pt1, pt2, pt3, (int)Math.Max(1, Dist(pt0, pt1) + Dist(pt1, pt2) + Dist(pt2, pt3)));
        }
        /// <summary>
        /// 三阶贝塞尔差值，根据控制点和长度计算出曲线上点
        /// </summary>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <param name="pt3"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static List<Tuple<Point, double>> FlattenCubic(Point pt0, Point pt1, Point pt2, Point pt3, double length)
        {
            // The length is truncated to a count, and below 1 no points are produced. As in
            // Interpolate, t runs from 1/n to 1, so pt0 is skipped and pt3 is last.
            int numPoints = (int)length;
            List<Tuple<Point, double>> list = new List<Tuple<Point, double>>();
            for (int i = 0; i < numPoints; ++i)
            {
                double dt = (i + 1f) / numPoints;
                double X = (1 - dt) * (1 - dt) * (1 - dt) * pt0.X + 3 * dt * (1 - dt) * (1 - dt) * pt1.X +
                    3 * dt * dt * (1 - dt) * pt2.X + dt * dt * dt * pt3.X;
                double Y = (1 - dt) * (1 - dt) * (1 - dt) * pt0.Y + 3 * dt * (1 - dt) * (1 - dt) * pt1.Y +
                    3 * dt * dt * (1 - dt) * pt2.Y + dt * dt * dt * pt3.Y;


                // Fx and Fy are the first derivative B′(t) = 3(1−t)²(P1−P0) + 6t(1−t)(P2−P1) +
                // 3t²(P3−P2), expanded per control point; its direction is the tangent heading.
                double Fx = -3 * pt0.X * (1 - dt) * (1 - dt) +
                          3 * pt1.X * ((1 - dt) * (1 - dt) - 2 * dt * (1 - dt)) +
                          3 * pt2.X * (-1 * dt * dt + (1 - dt) * 2 * dt) +
                          3 * pt3.X * dt * dt;

                double Fy = -3 * pt0.Y * (1 - dt) * (1 - dt) +
                              3 * pt1.Y * ((1 - dt) * (1 - dt) - 2 * dt * (1 - dt)) +
                              3 * pt2.Y * (-1 * dt * dt + (1 - dt) * 2 * dt) +
                              3 * pt3.Y * dt * dt;

                // Math.Atan2 returns values in (−π, π], whereas Radian returns [0, 2π). Where the
                // derivative vanishes, Atan2(0, 0) gives 0.
                double radian = Math.Atan2(Fy, Fx);
                list.Add(new Tuple<Point, double>(new Point(X, Y), radian));

            }
            return list;
        }
        /// <summary>
        /// 计算不合法位置
        /// </summary>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <param name="pt3"></param>
        /// <param name="limitR"></param>
        /// <returns></returns>
        public static OverLimitPos? BezierRLimitCheck(Point pt0, Point pt1, Point pt2, Point pt3, double limitR = 100)
        {
            List<(double, Point)> cantEnter = new List<(double, Point)>();
            double tAtMinRadius = double.MaxValue;
            double minRadius = double.MaxValue;
            // Samples curvature at t = 0, 0.05, 0.10 and so on, building t by repeated addition.
            for (double t = 0; t <= 1; t += 0.05)
            {
                var curvature = BezierK(pt0, pt1, pt2, pt3, t);
                // Zero curvature (a straight stretch) and NaN (a zero derivative, which BezierK
                // cannot divide by) are skipped, so a radius is taken only where it is finite.
                if (curvature == 0 || Double.IsNaN(curvature))
                    continue;
                // The turning radius is the reciprocal of |curvature|: k = 0.02 gives 50, which is
                // below the default limit of 100.
                var radius = Math.Abs(1 / curvature);
                if (radius < minRadius)
                {
                    minRadius = radius;
                    tAtMinRadius = t;
                }
                if (radius < limitR)
                {
                    // Position at t, from the same cubic Bernstein form as FlattenCubic, recorded
                    // together with its t.
                    var X = (1 - t) * (1 - t) * (1 - t) * pt0.X + 3 * t * (1 - t) * (1 - t) * pt1.X +
                  3 * t * t * (1 - t) * pt2.X + t * t * t * pt3.X;
                    var Y = (1 - t) * (1 - t) * (1 - t) * pt0.Y + 3 * t * (1 - t) * (1 - t) * pt1.Y +
                    3 * t * t * (1 - t) * pt2.Y + t * t * t * pt3.Y;
                    cantEnter.Add((t, new Point(X, Y)));
                }

            }
            // null means no sampled radius was under limitR, including when every sample was
            // skipped. Otherwise OverLimited is non-empty, because the sample with the minimum
            // radius was itself recorded.
            if (minRadius < limitR)
            {
                return new OverLimitPos()
                {
                    OverLimited = cantEnter,
                    TAtMinR = tAtMinRadius
                };
            }
            return null;
        }
        /// <summary>
        /// 计算曲率
        /// </summary>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <param name="pt3"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static double BezierK(Point pt0, Point pt1, Point pt2, Point pt3, double t)
        {
            // Fx and Fy form the first derivative; Fxx and Fyy form the second, B″(t) = 6(1−t)(P2
            // − 2P1 + P0) + 6t(P3 − 2P2 + P1).
            double Fx = -3 * pt0.X * (1 - t) * (1 - t) +
              3 * pt1.X * ((1 - t) * (1 - t) - 2 * t * (1 - t)) +
              3 * pt2.X * (-1 * t * t + (1 - t) * 2 * t) +
              3 * pt3.X * t * t;

            double Fy = -3 * pt0.Y * (1 - t) * (1 - t) +
                          3 * pt1.Y * ((1 - t) * (1 - t) - 2 * t * (1 - t)) +
                          3 * pt2.Y * (-1 * t * t + (1 - t) * 2 * t) +
                          3 * pt3.Y * t * t;

            double Fxx = 6 * (1 - t) * (pt2.X - 2 * pt1.X + pt0.X) +
             6 * t * (pt3.X - 2 * pt2.X + pt1.X);

            double Fyy = 6 * (1 - t) * (pt2.Y - 2 * pt1.Y + pt0.Y) +
                          6 * t * (pt3.Y - 2 * pt2.Y + pt1.Y);

            double k = double.NaN;

            Point p = new Point(Fx, Fy);
            Point pp = new Point(Fxx, Fyy);
            // Signed curvature (x′y″ − x″y′) / (x′² + y′²)^1.5, whose sign gives the turn
            // direction, positive toward increasing angle. A straight line gives 0, and a zero
            // first derivative leaves NaN.
            double abs = p.X * pp.Y - pp.X * p.Y;
            double tt = Math.Pow(p.X * p.X + p.Y * p.Y, 1.5);
            if (tt != 0)
                k = abs / tt;

            return k;
        }
        #endregion 贝塞尔曲线

        #region 控制点位置计算
        /// <summary>
        /// 镜像位置
        /// </summary>
        /// <param name="p"></param>
        /// <param name="center"></param>
        /// <returns></returns>
        public static Point GetPointMirror(this Point p, Point center)
        {
            // Reflects p through center: same distance, opposite direction. Example: center (0,0)
            // and p (3,4) give about (−3,−4), with small rounding from the trig round trip. A p
            // equal to center returns center.
            double radian = Radian(center, p, 0);
            double dis = Dist(center, p);

            radian = radian + Math.PI;

            return center.PointOnCircle(dis, radian);
        }
        /// <summary>
        /// 计算中点
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static Point Center(this Point p1, Point p2)
        {
            return new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
        }
        /// <summary>
        /// 计算尺寸
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static Size Size(this Point p1, Point p2)
        {
            // Uses absolute differences, so the order of the two points does not matter.
            return new Size(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
        }
        /// <summary>
        /// 获取矩形
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static Rect Rect(this Point p1, Point p2, double delta = 5)
        {
            // Bounding box of the two points, grown by delta on every side.
            return CalcBoundEx(new List<Point>() { p1, p2 }, delta);
        }
        /// <summary>
        /// 计算出最小区域，向外
        /// </summary>
        /// <param name="points"></param>
        /// <param name="space"></param>
        /// <returns></returns>
        public static Rect CalcBoundEx(IList<Point> points, double space = 5)
        {
            // Example: points (0,0) and (10,4) with space 5 give X = −5, Y = −5, width 20 and
            // height 14.
            Rect rect = new Rect();
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point pos in points)
            {
                if (pos.X < minX)
                    minX = pos.X;
                if (pos.X > maxX)
                    maxX = pos.X;
                if (pos.Y < minY)
                    minY = pos.Y;
                if (pos.Y > maxY)
                    maxY = pos.Y;
            }

            // Only an empty list leaves max below min; it returns the zero rectangle without
            // applying space. A negative space larger than half the spread would make Width
            // negative, and WPF's Rect rejects that with an exception.
            if (maxX < minX || maxY < minY)
                return new Rect();
            rect.X = minX - space;
            rect.Y = minY - space;
            rect.Width = maxX - minX + space * 2;
            rect.Height = maxY - minY + space * 2;
            return rect;
        }
        #endregion 控制点位置计算

        #region 获取区域
        /// <summary>
        /// 范围简化
        /// </summary>
        /// <param name="areas"></param>
        /// <returns></returns>
        public static HashSet<(int, int)> SimpleAreas(this HashSet<(int, int)> areas)
        {
            // Keeps only extreme cells: the lowest and highest Y in each column, and the lowest
            // and highest X in each row. Example: a filled 3×3 block from (0,0) to (2,2) keeps its
            // 8 border cells and drops (1,1). Cells inside a concave notch are dropped as well.
            HashSet<(int, int)> res = new HashSet<(int, int)>();
            // The ordering has no effect on the result, because res is a set.
            var groupArea_x = areas.GroupBy(x => x.Item1).OrderBy(x => x.Key);
            foreach (var g in groupArea_x)
            {
                res.Add((g.Key, g.Min(x => x.Item2)));
                res.Add((g.Key, g.Max(x => x.Item2)));
            }
            var groupArea_y = areas.GroupBy(x => x.Item2).OrderBy(x => x.Key);
            foreach (var g in groupArea_y)
            {
                res.Add((g.Min(x => x.Item1), g.Key));
                res.Add((g.Max(x => x.Item1), g.Key));
            }
            return res;
        }
        public static List<(int, int)> SimpleAreas(this List<(int, int)> areas)
        {
            // Duplicates are removed first, and the returned list follows the set's enumeration
            // order.
            var hashSet = new HashSet<(int, int)>(areas);
            return SimpleAreas(hashSet).ToList();
        }
        public static HashSet<(int, int)> SimpleAreasHash(List<(int, int)> areas)
        {
            var hashSet = new HashSet<(int, int)>(areas);
            return SimpleAreas(hashSet);
        }
        public static List<(int, int)> CargoAreasLockArea(HashSet<(int, int)> total, IAgv agv, double tangent, Point posPath, bool addHash = true)
        {
            // Traces the footprint of each of the vehicle's cargo areas, placed at posPath with
            // heading tangent; with no cargo areas the list is empty. Each area is positioned from
            // its OwnerDot and its Distance and Angle, then traced by RectGetAreas at tangent plus
            // SelfAngle plus ChangeRadian plus a quarter turn.
            var cargoAreaRes = new List<(int, int)>();
            if (agv.CargoAreas == null || agv.CargoAreas.Count == 0)
                return cargoAreaRes;
            foreach (var c in agv.CargoAreas)
            {
                // Skips areas whose Children list is empty. A null Children makes the comparison
                // false, so such an area is still traced.
                if (c.Children?.Count == 0)
                    continue;
                var cargoAreaInfo = c.Info;
                double scale = 1;
                double realWidth = 1;
                double realLength = 1;
                // Without real size, the stored width and length are used as they are, with scale
                // 1. With real size, they are converted by ToPixelSize, and scale becomes the
                // vehicle width over the area width, which is used only for the placement offsets
                // below.
                if (!cargoAreaInfo.UseRealSize)
                {
                    realWidth = cargoAreaInfo.Size.Width;
                    realLength = cargoAreaInfo.Size.Length;
                }
                else
                {
                    scale = agv.Width / cargoAreaInfo.Size.Width;
                    realWidth = cargoAreaInfo.Size.Width.ToPixelSize();
                    realLength = cargoAreaInfo.Size.Length.ToPixelSize();
                }


                double radian = tangent;
                // OwnerDot is treated as a polar offset from the vehicle center and turned by
                // tangent plus a quarter turn. Example: OwnerDot (0, −10), tangent 0 and scale 1
                // give radius 10 and angle 3π/2, so the dot lands at posPath + (10, 0).
                double radius = GeometryHelper.Dist(cargoAreaInfo.OwnerDot, new Point(0, 0));
                double angle = GeometryHelper.Radian(new Point(0, 0), cargoAreaInfo.OwnerDot, 0);
                Point ownerDotPos = posPath + new Vector(radius * scale * Math.Cos(angle + radian + Math.PI / 2), radius * scale * Math.Sin(angle + radian + Math.PI / 2));
                // From the owner dot, the area center moves Distance·scale along tangent + π/2 +
                // Angle, with Angle in degrees; at tangent 0 and Angle 0 that is straight along
                // +Y.
                Point pos = ownerDotPos + new Vector(cargoAreaInfo.Distance * scale * Math.Cos(radian + Math.PI / 2 + AngleToRadian(cargoAreaInfo.Angle)), cargoAreaInfo.Distance * scale * Math.Sin(radian + Math.PI / 2 + AngleToRadian(cargoAreaInfo.Angle)));
                Rect areaRes = new Rect(pos + new Vector(-realWidth / 2, -realLength / 2), new Size(realWidth, realLength));
                Point pos_c = pos;
                var radianToC = radian + AngleToRadian(cargoAreaInfo.SelfAngle);
                // The quarter turn added here and the one RectGetAreas adds internally together
                // make half a turn on top of the area's heading.
                cargoAreaRes.AddRange(
                    GeometryHelper.RectGetAreas(
                        total, pos_c,
                        realWidth, realLength,
                        radianToC + c.ChangeRadian + Math.PI / 2,
                        addHash: addHash));
            }
            return cargoAreaRes;
        }
        /// <summary>
        /// 获取载货区占位
        /// </summary>
        /// <param name="total"></param>
        /// <param name="owner"></param>
        /// <param name="position"></param>
        /// <param name="radian"></param>
        /// <param name="scaleWidth"></param>
        public static void CargoAreasLockArea(HashSet<(int, int)> total, ICargoAreaOwner owner, Point position, double radian, double scaleWidth = 50)
        {
            // The owner is read as an IItem for its width and length. GetCargoAreaPosition runs
            // first so that each area's Position and Radian are current before RectGetAreas reads
            // them below.
            var item = owner as IItem;
            double width = item.Width.ToPixelSize();

            if (owner.CargoAreas.Count > 0)
            {
                int count = 0;
                GetCargoAreaPosition(owner, owner.CargoAreas, position, new Size(item.Width, item.Length), radian);
                foreach (var c in owner.CargoAreas)
                {
                    if (c.Children.Count == 0)
                    {
                        count++;
                        continue;
                    }

                    double scale = 1;
                    double realWidth = 1;
                    double realLength = 1;
                    if (!c.Info.UseRealSize)
                    {
                        // Without real size, sizes are scaled by the owner's pixel width over
                        // scaleWidth, so a pixel width of 100 with the default 50 doubles them.
                        // With real size, they are converted by ToPixelSize instead.
                        scale = width / scaleWidth;
                        realWidth = c.Info.Size.Width * scale;
                        realLength = c.Info.Size.Length * scale;
                    }
                    else
                    {
                        scale = item.Width / c.Info.Size.Width;
                        realWidth = c.Info.Size.Width.ToPixelSize();
                        realLength = c.Info.Size.Length.ToPixelSize();
                    }
                    // No addHash argument is passed, so when total is non-null the cells always go
                    // into it; the returned list is discarded.
                    RectGetAreas(total, c.Position, realWidth, realLength, c.Radian + c.ChangeRadian + Math.PI / 2);
                    count++;
                }

            }
        }
        /// <summary>
        /// Places every cargo area relative to agvPos and agvRadian, and writes its Bound, Position
        /// and Radian. Each area is placed from the vehicle, not from the previous area. Areas with
        /// a null Info keep their earlier values. Radian leaves out ChangeRadian, which the tracing
        /// callers add themselves.
        /// </summary>
        public static void GetCargoAreaPosition(ICargoAreaOwner owner, IEnumerable<ICargoArea> cargoAreas,
           Point agvPos, Size agvSize, double agvRadian)
        {
            Point lastPos = agvPos;
            double lastRadian = agvRadian;
            var ownerItem = owner as IItem;
            var firstarea = cargoAreas.FirstOrDefault();

            foreach (var area in cargoAreas)
            {
                var cargoArea = area.Info;
                if (cargoArea == null)
                    continue;

                double scale = 1;
                double realWidth = 1;
                double realLength = 1;
                double realHeight = 1;
                if (!area.Info.UseRealSize)
                {
                    // Without real size, scale is the vehicle width over 50. With real size, it is
                    // the owner's width over the area width, and in that case it stretches only
                    // the offsets, not the converted dimensions.
                    scale = agvSize.Width / 50;
                    realWidth = area.Info.Size.Width * scale;
                    realLength = area.Info.Size.Length * scale;
                }
                else
                {
                    scale = ownerItem.Width / area.Info.Size.Width;
                    realWidth = area.Info.Size.Width.ToPixelSize();
                    realLength = area.Info.Size.Length.ToPixelSize();
                }
                //计算货区中心
                double radius = GeometryHelper.Dist(cargoArea.OwnerDot, new Point(0, 0));
                var angle = GeometryHelper.Radian(new Point(0, 0), cargoArea.OwnerDot, 0);
                // Example: OwnerDot (0, −10) with scale 1 lands at agvPos + (10, 0) when agvRadian
                // is 0, and at agvPos + (0, 10) when agvRadian is π/2.
                Point ownerDotPos = agvPos + new Vector(radius * scale *
                                          Math.Cos(angle + agvRadian + Math.PI / 2),
                                          radius * scale *
                                          Math.Sin(angle + agvRadian + Math.PI / 2));
                Point pos = ownerDotPos + new Vector(cargoArea.Distance * scale *
                                 Math.Cos(agvRadian + Math.PI / 2 + AngleToRadian(cargoArea.Angle)),
                                 cargoArea.Distance * scale *
                                 Math.Sin(agvRadian + Math.PI / 2 + AngleToRadian(cargoArea.Angle)));

                lastPos = pos;
                // Bound is axis-aligned around the center and ignores the heading; the rotated
                // footprint comes from RectGetAreas, using Position and Radian.
                area.Bound = new Rect(pos + new Vector(-realWidth / 2, -realLength / 2), new Size(realWidth, realLength));
                area.Position = pos;
                area.Radian = agvRadian + AngleToRadian(cargoArea.SelfAngle);
            }
        }
        #endregion 获取区域

        /// <summary>
        /// Zero, Dont, is the value of an unset field. RectRotateGetAreas treats it like NoRotate
        /// and traces a single rectangle.
        /// </summary>
        public enum AngleRelation
        {
            Dont = 0,
            Anticlockwise_Left = 1,
            NoRotate = 2,
            Clockwise_Right = 3,
            /// <summary>
            /// Aliases share the listed values: C and Equal are the same value as NoRotate and
            /// compare equal to it. ToString may return any of the names that share a value.
            /// </summary>
            C = NoRotate, Equal = NoRotate, CCW = Anticlockwise_Left, Left = Anticlockwise_Left, Small = Anticlockwise_Left,
            Big = Clockwise_Right, CurrentAngleBasedMap = Clockwise_Right,
        }
    }
}
