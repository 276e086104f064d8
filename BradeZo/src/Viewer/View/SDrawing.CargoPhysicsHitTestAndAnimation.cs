/*
 * Lays out a vehicle's cargo areas with a small point-and-stick simulation, and gives SDrawing its
 * hit testing, handler bounds and frame-stepped move/rotate animation. DrawCargoAreas calls
 * GetCargoAreaPosition, which chains non-rigid areas with Stick objects, advances their points
 * with UpdatePoints, and relaxes them three times with UpdateSticks and ContrainSticks. It then
 * writes Bound, Position and Radian back onto each area, and DrawCargoAreas and
 * CalcBoundCargoAreas read those values. AnimateMove splits a target move into per-frame steps,
 * and each AnimateDraw call consumes one step. Each step is also recorded through
 * AnimateFramesAdd, whose list is shared, under _lock, with ClearAnimateFrames and
 * ConvertAnimateFrames.
 */
namespace BradeZo.Viewer.View;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static BradeZo.Modules.Algorithm.GeometryHelper;

/// <summary>
/// 控件基类，绘制，平移，旋转，获得鼠标事件等功能
/// </summary>
public partial class SDrawing : ISDrawing
{
    #region Cargo Dynamic Physics

    /// <summary>
    /// Returns clones of the drag stick and the stick of every non-rigid area with Info, the drag
    /// stick first for each area, so callers can work on copies without moving the live points.
    /// </summary>
    public static List<Stick> CloneSticks(IAgv agv)
    {
        List<Stick> sticks = new List<Stick>();
        // A null vehicle, or one with no cargo areas, yields an empty list rather than null.
        if(agv is not null)
        {
            if(agv.CargoAreas?.Count > 0 )
            {
                foreach (ICargoArea cargoArea in agv.CargoAreas)
                {
                    var info = cargoArea.Info;
                    if (info is not null)
                    {
                        // Rigidly connected areas never own sticks, so they contribute nothing.
                        if (!info.RigidConnection)
                        {
                            if(cargoArea.DragStick is not null)
                                sticks.Add(cargoArea.DragStick.Clone());
                            
                            if (cargoArea.Stick is not null)
                                sticks.Add(cargoArea.Stick.Clone());
                        }
                    }
                }
            }
        }

        return sticks;
    }

    /// <summary>
    /// Verlet-style step: the velocity is not stored but read as the gap between the current and
    /// previous position. It is scaled by StickHelper.Friction and added again, so a point keeps
    /// drifting the way it last moved. Pinned points are left exactly where the caller set them.
    /// </summary>
    public static void UpdatePoints(List<PointV> points)
    {
        foreach (PointV point in points)
        {
            if (!point.Pinned)
            {
                // Example: X = 10, OldX = 8 and Friction = 0.9 give vx = 1.8, so the point moves
                // to 11.8 and OldX becomes 10.
                double vx = (point.X - point.OldX) * StickHelper.Friction;
                double vy = (point.Y - point.OldY) * StickHelper.Friction;

                // The old position must be saved before X and Y are advanced, or the next call
                // would see no motion.
                point.OldX = point.X;
                point.OldY = point.Y;

                point.X += vx;
                point.Y += vy;
            }
        }
    }

    /// <summary>
    /// Bends the chain back when a stick turns too far from the stick before it. The first stick is
    /// never checked because there is nothing to compare it with. For each later stick, when the
    /// angle difference exceeds its owner's LimitedAngle, P1 is put on a circle around P0 with
    /// radius Length.
    /// </summary>
    public static void ContrainSticks(List<Stick> sticks)
    {
        double dafRad = Double.NaN;

        Stick dafStick = null;

        foreach (Stick stick in sticks)
        {
            // The stick's direction, as GeometryHelper.Radian gives it for the stick's two ends,
            // compared below with the previous stick's direction.
            double rad = GeometryHelper.Radian(stick.P1.ToPoint(), stick.P0.ToPoint(), 0);
            // dafRad is NaN only on the first iteration, which is how the first stick is skipped.
            if (!Double.IsNaN(dafRad))
            {
                var ret = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle(rad), GeometryHelper.RadianToAngle(dafRad));
                if (stick?.Owner?.Info is not null && stick.Owner?.Info.LimitedAngle is not null)
                {
                    double limitAngle = stick.Owner.Info.LimitedAngle ;
                    if (ret.Item2 > limitAngle)
                    {
                        if (dafStick is not null)
                        {
                            Point pt = new Point();
                            // The side of the turn chooses the sign of the correction, so P1 is
                            // pulled back toward the previous stick's direction from whichever
                            // side it overshot.
                            if (ret.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left)
                            {
                                // New direction is the previous stick's radian offset by a third
                                // of HALF_PI, plus π so that the point lies on the far side of P0.
                                double rot = dafRad + (HALF_PI / 3) + (Math.PI);
                                pt = GeometryHelper.PointOnCircle(stick.P0.ToPoint(), stick.Length, rot);
                            }
                            else if (ret.Item1 == GeometryHelper.AngleRelation.Clockwise_Right)
                            {
                                double rot = dafRad - (HALF_PI / 3) + (Math.PI);
                                pt = GeometryHelper.PointOnCircle(stick.P0.ToPoint(), stick.Length, rot);
                            }
                            stick.P1.X = pt.X;
                            stick.P1.Y = pt.Y;
                        }
                    }
                }
            }

            // Both values are updated for every stick, constrained or not, so each comparison is
            // always against the immediately preceding stick.
            dafRad = rad;

            dafStick = stick;
        }
    }

    /// <summary>
    /// Distance constraint: each stick is pushed back toward its Length by moving both ends half of
    /// the error along the stick. Pinned ends do not move, so a stick with one pinned end corrects
    /// only half the error per pass. Called repeatedly by GetCargoAreaPosition to converge.
    /// </summary>
    public static void UpdateSticks(List<Stick> sticks)
    {
        double dafRad = Double.NaN;

        Stick dafStick = null;

        foreach (Stick stick in sticks)
        {
            double dx = stick.P1.X - stick.P0.X;
            double dy = stick.P1.Y - stick.P0.Y;

            double dist = Math.Sqrt(dx * dx + dy * dy);

            // Guards the division below when both ends coincide.
            if (dist == 0)
                dist = 0.1;

            // Example: Length 10, dx 8, dy 0 gives diff 2 and offset 0.125, so moveX is 1. P0
            // moves to -1 and P1 to +1, and the stick is exactly 10 long again.
            double diff = stick.Length - dist;
            double offset = diff / dist / 2;

            double moveX = dx * offset;
            double moveY = dy * offset;

            // P0 moves against the stretch and P1 with it, so a stick that is too short grows at
            // both ends and a stick that is too long shrinks.
            if (!stick.P0.Pinned)
            {
                stick.P0.X -= moveX;
                stick.P0.Y -= moveY;
            }

            if (!stick.P1.Pinned)
            {
                stick.P1.X += moveX;
                stick.P1.Y += moveY;
            }
        }
    }

    /*摆盘物理动态计算
     * 由车身中心点出发，每个物理点向该物体的中心点添加一根棍子，
     * 并计算棍子长度，角度限制，然后物理移动
     * 由车身中心点物理移动，计算出摆盘的位置
     */
    public static void GetCargoAreaPosition(ICargoAreaOwner owner, IEnumerable<ICargoArea> cargoAreas, Point agvPos, Size agvSize, double agvRadian)
    {
        // dafPos and dafRad carry the attachment base from one area to the next. dafPos moves to
        // each rigid area's position, so the non-rigid areas that follow hang from it, while
        // dafRad stays at the vehicle radian throughout.
        Point dafPos = agvPos;
        double dafRad = agvRadian;

        //有可能是拖动了上一个pic而影响到下一个pic排版
        var dragging = cargoAreas.FirstOrDefault(c => c.Info is not null && !c.Info.RigidConnection);
        // The first non-rigid area with Info is the only one given a drag stick, which ties the
        // chain to the vehicle body.
        List<PointV> points = new List<PointV>();
        //Draw Sticks
        foreach (ICargoArea cargoArea in cargoAreas)
        {
            var info = cargoArea.Info;
            if (info is not null)
            {
                if (!info.RigidConnection)
                {
                    // Sticks are created in the second loop, so on the first call nothing exists
                    // yet. Breaking here skips inertia for this area and for every area after it
                    // in that call.
                    if(cargoArea.Stick is null)
                    {
                        break;
                    }

                    // Only the first non-rigid area with Info gets a drag stick. Both of its ends are created pinned,
                    // so UpdatePoints leaves them alone and they are set here directly from the
                    // vehicle pose on each call.
                    if (cargoArea == dragging)
                    {
                        // Scale factor: in display units it is agvSize.Width / 50, in real size it
                        // is owner width over real width. The same choice is repeated in every
                        // loop below.
                        double ratio = info.UseRealSize ? owner.Width / info.RealSize.Width : agvSize.Width / 50d;
                        if(dragging?.DragStick is not null)
                        {
                            dragging.DragStick.P0.Set(agvPos);

                            double ddist = GeometryHelper.Dist(info.OwnerDot, new Point(0, 0));
                            double dafRad2 = GeometryHelper.Radian(new Point(0, 0), info.OwnerDot);

                            // OwnerDot is turned into a polar offset from the origin and rotated
                            // with the vehicle, so the drag stick's far end follows the vehicle's
                            // heading and position exactly.
                            Point p1 = agvPos + new Vector(ddist * ratio * Math.Cos(agvRadian + dafRad2 + HALF_PI), ddist * ratio * Math.Sin(agvRadian + dafRad2 + HALF_PI));
                            dragging.DragStick.P1.Set(p1);

                            points.Add(dragging.DragStick.P0);
                            points.Add(dragging.DragStick.P1);
                        }
                    }

                    // Only P1 of each chain stick receives inertia. P0 is either a pinned
                    // drag-stick end or the P1 of the previous stick, which is already in the
                    // list.
                    points.Add(cargoArea.Stick.P1);
                }
            }
        }

        // Inertia is applied before the constraints, so the constraint passes below correct
        // positions that have already drifted.
        if (points?.Count > 0)
        {
            UpdatePoints(points);
        }

        // dafP0 links the chain: each new stick starts at the same PointV instance that ended the
        // previous stick, so moving one moves the other.
        List<Stick> sticks = new List<Stick>();
        PointV? dafP0 = null;

        //Compute Stick P0 & P1
        foreach (ICargoArea cargoArea in cargoAreas)
        {
            var info = cargoArea.Info;
            if (info is null)
            {
                continue;
            }

            //计算摆盘的位置
            double ratio = 1;
            double w = 1;
            double h = 1;

            // Display-unit example: agvSize.Width 100 gives ratio 2, so a Size of 20 by 30 becomes
            // w 40 and h 60.
            if (!cargoArea.Info.UseRealSize)
            {
                ratio = agvSize.Width / 50d;
                w = cargoArea.Info.Size.Width * ratio;
                h = cargoArea.Info.Size.Length * ratio;
            }
            else
            {
                // In real-size mode the ratio only scales OwnerDot offsets; w and h come straight
                // from RealSize through ToPixelSize.
                ratio = owner.Width / cargoArea.Info.RealSize.Width;
                w = ((double)cargoArea.Info.RealSize.Width).ToPixelSize();
                h = ((double)cargoArea.Info.RealSize.Length).ToPixelSize();
            }

            //计算与车身中心点的距离
            double dist = GeometryHelper.Dist(info.OwnerDot, new Point(0, 0));
            //计算与车身中心点的方向
            double dafRad2 = GeometryHelper.Radian(new Point(0, 0), info.OwnerDot);

            // Rigid areas skip the simulation entirely: they are placed directly from the vehicle
            // pose every call and never get sticks.
            if (info.RigidConnection)
            {
                // OwnerDot offset, scaled by the ratio and rotated by the vehicle radian plus the
                // dot's own direction, gives the attachment point on the vehicle.
                Point cargoPos = agvPos + new Vector(dist * ratio * Math.Cos(dafRad2 + dafRad + HALF_PI),
                  dist * ratio * Math.Sin(dafRad2 + dafRad + HALF_PI));

                // The area then sits info.Distance further out, along the vehicle heading turned
                // by info.Angle.
                Point pos = cargoPos + new Vector(info.Distance * Math.Cos(dafRad + HALF_PI + GeometryHelper.AngleToRadian(info.Angle)),
                info.Distance * Math.Sin(dafRad + HALF_PI + GeometryHelper.AngleToRadian(info.Angle)));

                // Later non-rigid areas are placed relative to this rigid area.
                dafPos = pos;

                cargoArea.Bound = new Rect(
                pos + new Vector(-w / 2, -h / 2),
                new Size(w, h));

                cargoArea.Position = pos;

                cargoArea.Radian = dafRad + GeometryHelper.AngleToRadian(info.SelfAngle);
            }
            else
            {
                // The OwnerDot offset here is not rotated by the vehicle radian; it only seeds the
                // stick positions on the first call, before the simulation takes over.
                Point p = dafPos + new Vector(dist * ratio * Math.Cos(dafRad2 + HALF_PI),
                    dist * ratio * Math.Sin(dafRad2 + HALF_PI));
                PointV? p0 = null;
                PointV? p1 = null;

                // The drag stick is built only once per area, with both ends pinned and a length
                // equal to the scaled OwnerDot distance. After that it is re-added every call so
                // the constraint passes see it.
                if(cargoArea == dragging)
                {
                    if(dragging?.DragStick is null)
                    {
                        p0 = new PointV(agvPos);
                        p0.Pinned = true;

                        p1 = new PointV(p);
                        p1.Pinned = true;

                        // The drag stick's pinned far end becomes the start of the first chain
                        // stick.
                        dafP0 = p1;

                        dragging.DragStick = new Stick(p0, p1);
                        dragging.DragStick.Length = dist * ratio;
                        dragging.DragStick.Owner = dragging;
                    }

                    sticks.Add(dragging.DragStick);
                }

                if (cargoArea.Stick is null)
                {
                    // P0 is shared with the previous stick's P1 rather than copied, which is what
                    // keeps the chain connected.
                    p0 = dafP0;

                    Point p0real = p + new Vector(info.Distance * Math.Cos(dafRad + HALF_PI + GeometryHelper.AngleToRadian(info.Angle)),
                        info.Distance * Math.Sin(dafRad + HALF_PI + GeometryHelper.AngleToRadian(info.Angle)));

                    // The free end is placed a further dist * ratio beyond the area's initial
                    // point along the same direction, and the rest length below matches that
                    // total.
                    Point p1real = p + new Vector((info.Distance + dist * ratio) * Math.Cos(dafRad + HALF_PI + GeometryHelper.AngleToRadian(info.Angle)),
                        (info.Distance + dist * ratio) * Math.Sin(dafRad + HALF_PI + GeometryHelper.AngleToRadian(info.Angle)));

                    p1 = new PointV(p1real);

                    // This stick's P1 becomes the next chain stick's P0.
                    dafP0 = p1;

                    cargoArea.Stick = new Stick(p0, p1);
                    // Example: Distance 20, OwnerDot distance 10 and ratio 2 give a rest length of
                    // 40.
                    cargoArea.Stick.Length = info.Distance + dist * ratio;
                    cargoArea.Stick.Owner = cargoArea;

                    // Bound, Position and Radian are given first-frame values here; the final loop
                    // overwrites them from the relaxed sticks.
                    dafPos = p0real;

                    cargoArea.Bound = new Rect(
                    p0real + new Vector(-w / 2, -h / 2),
                    new Size(w, h));

                    cargoArea.Position = p0real;

                    cargoArea.Radian = dafRad + GeometryHelper.AngleToRadian(info.SelfAngle);
                }

                // Existing sticks are reused each call, so the points keep their previous
                // positions and old positions, which gives the simulation its inertia.
                sticks.Add(cargoArea.Stick);
            }
        }

        if (sticks?.Count > 0)
        {
            // Three alternating passes of length and angle constraint; more passes would make the
            // chain stiffer, fewer would let it stretch more.
            for (int i = 0; i < 3; i++)
            {
                UpdateSticks(sticks);

                ContrainSticks(sticks);
            }
        }

        //Compute Cargo
        foreach (ICargoArea cargoArea in cargoAreas)
        {
            // Only areas with a stick are placed here; rigid areas already got their values in the
            // loop above.
            if (cargoArea.Stick is not null)
            {
                var info = cargoArea.Info;
                if (info is null)
                {
                    continue;
                }
                    
                double ratio = 1;
                double w = 1;
                double h = 1;

                if (!cargoArea.Info.UseRealSize)
                {
                    ratio = agvSize.Width / 50d;
                    w = cargoArea.Info.Size.Width * ratio;
                    h = cargoArea.Info.Size.Length * ratio;
                }
                else
                {
                    ratio = owner.Width / cargoArea.Info.RealSize.Width;
                    w = ((double)cargoArea.Info.RealSize.Width).ToPixelSize();
                    h = ((double)cargoArea.Info.RealSize.Length).ToPixelSize();
                }

                // The relaxed stick's direction, from P0 toward P1, becomes the area's direction.
                double rad = GeometryHelper.Radian(cargoArea.Stick.P0.ToPoint(), cargoArea.Stick.P1.ToPoint());
                // The area sits info.Distance * ratio along the stick from its start.
                Point pos = cargoArea.Stick.P0.ToPoint() + new Vector(info.Distance * ratio * Math.Cos(rad),
                info.Distance * ratio * Math.Sin(rad)); ;

                cargoArea.Bound = new Rect(
                pos + new Vector(-w / 2, -h / 2),
                new Size(w, h));

                cargoArea.Position = pos;

                // Adds the configured SelfAngle to the stick direction to give the drawing
                // rotation.
                cargoArea.Radian = rad + GeometryHelper.AngleToRadian(info.SelfAngle);
            }
        }

        // Only the local lists are emptied; the Stick and PointV objects stay on the cargo areas
        // for the next call.
        sticks.Clear();
        points.Clear();
        sticks = null;
        points = null;
    }

    /// <summary>
    /// 计算车身货物边界
    /// </summary>
    /// <param name="agvPos">车身位置</param>
    public static Rect CalcBoundCargoAreas(ICargoAreaOwner owner, IEnumerable<ICargoArea> cargoAreas, Point agvPos, Size agvSize, double agvRadian)
    {
        // Returns the union, via CombineRect, of the Bound of every area with Info. It does not
        // compute anything itself, so GetCargoAreaPosition must already have run for the bounds to
        // be current.
        List<Rect> list = new List<Rect>();
        Point dafPos = agvPos;
        double dafRad = agvRadian;
        foreach (ICargoArea cargoArea in cargoAreas)
        {
            var info = cargoArea.Info;
            if (info is null)
            {
                continue;
            }

            list.Add(cargoArea.Bound);
        }

        return list.CombineRect();
    }

    /// <summary>
    /// 车身货物绘制
    /// </summary>
    /// <param name="canvas">画布</param>
    /// <param name="agvPos">车身位置</param>
    public static void DrawCargoAreas(SKCanvas canvas, ICargoAreaOwner owner, IEnumerable<ICargoArea> cargoAreas, Point agvPos, Size agvSize, double agvRadian)
    {
        // Each draw first runs GetCargoAreaPosition, so the simulation advances exactly one step
        // per call, and then paints each area in the pose it produced.
        Point dafPos = agvPos;
        double dafRad = agvRadian;

        //AGV MainBody 
        GetCargoAreaPosition(owner, cargoAreas, agvPos, agvSize, agvRadian);

        //Draw Cargo Area
        foreach (ICargoArea cargoArea in cargoAreas)
        {
            var info = cargoArea.Info;
            if (info is null)
            {
                continue;
            }
                
            // Layer filter: a zero global setting shows every layer. Otherwise an area is skipped
            // only when its own layer is nonzero and differs, so areas on layer 0 are always
            // drawn.
            if (Global.Instance.ShowCargoAreaLayerInfo != 0)
            {
                if (cargoArea.LayerInfo != 0)
                {
                    if (cargoArea.LayerInfo != Global.Instance.ShowCargoAreaLayerInfo)
                    {
                        continue;
                    }
                }
            }

            double ratio = 1;

            double w = 1;
            double h = 1;

            if (!cargoArea.Info.UseRealSize)
            {
                // The same size rules as in GetCargoAreaPosition, so the painted rectangle matches
                // the Bound computed there.
                ratio = agvSize.Width / 50d;
                w = cargoArea.Info.Size.Width * ratio;
                h = cargoArea.Info.Size.Length * ratio;
            }
            else
            {
                ratio = owner.Width / cargoArea.Info.RealSize.Width;
                w = ((double)cargoArea.Info.RealSize.Width).ToPixelSize();
                h = ((double)cargoArea.Info.RealSize.Length).ToPixelSize();
            }

            // PositionTemp is the rectangle's top-left corner, found by moving from the centre by
            // half the width and height.
            cargoArea.PositionTemp = cargoArea.Position + new Vector(-w / 2, -h / 2);
            // ChangeRadian is an extra rotation added on top of the simulated radian, and only for
            // drawing.
            cargoArea.RadianTemp = cargoArea.Radian + cargoArea.ChangeRadian;
            cargoArea.SizeTmp = new Size(w, h);

            // The centre in canvas coordinates is the pivot for the rotation below.
            SKPoint v = cargoArea.Position.ConvertPoint(false);

            //摆盘表示
            if (Global.Instance.ShowCargoAreas)
            {
                // Save and Restore keep the rotation from leaking into later areas and into the
                // cargo drawing.
                canvas.Save();
                canvas.RotateRadians((float)cargoArea.RadianTemp, v.X, v.Y);
                DrawCargoArea(canvas, cargoArea, cargoArea.PositionTemp, w, h);
                canvas.Restore();
            }
        }

        //Draw Cargo
        DrawCargos(canvas, cargoAreas, agvSize, agvRadian);
    }
    #endregion

    #region PathHitTest 针对链接线路的PathHitTest

    /// <summary>
    /// A PathHit for PathHitTest
    /// </summary>
    public System.Windows.Media.PathGeometry PathHit { get; set; } = null;

    /// <summary>
    /// A Big PathHit for PathHitTest
    /// </summary>
    public System.Windows.Media.PathGeometry BigPathHit { get; set; } = null;

    /// <summary>
    /// 针对线路做线路命中检查必须复写此函数，因为这个函数在SelectmanagerPathFindXX，SelectmanagerPositionCTM中都用到
    /// 用所以需要足够细的方法可以做判断
    /// 还有一个问题，必须注意到召回的p会在PathHitTest方法外部用到，用于SelectmanagerPositionCTM 中的CTM记忆插入点的坐标设置
    /// 有了这个坐标，在拖动时，才煮到拖动时原始点可以正确计算
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public virtual Tuple<bool, double, Point> PathHitTest(Point p, double delta = 20)
    {
        // Any HitTestEnable state other than Nothing disables path hit testing.
        if (HitTestEnable != HitTestState.Nothing)
            return new Tuple<bool, double, Point>(false, this.radian, NaNPoint);

        // Only drawings that implement IPath can be hit here; all others always miss.
        var pathitf = this as IPath;
        if (pathitf != null)
        {
            Point ponline;
            double distance;
            if (pathitf.PathMouseNearly(p, out ponline, out distance, delta))
                return new Tuple<bool, double, Point>(true, distance, ponline);
        }

        // On a hit the second item is the distance to the path; on a miss it is the drawing's
        // radian and the point is NaNPoint.
        return new Tuple<bool, double, Point>(false,   this.radian, NaNPoint);
    }
    #endregion


    #region HitTest 剩余的hittest函数，找出鼠标交互节点选择了那个图元，画笔选择区域不在这里处理，见spaintmanager
    /// <summary>
    /// 图元被选择
    /// 再渲染选择摘要红色
    /// 碰撞检测，得到被选择的图元数据，交给selectactionmananger来进行处理，包括ispointin，ishit，操作，菜单，资料选择等等。
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public virtual Tuple<bool, Handler, Point> HitTest(Point p, SCanvas.HitTestMouseMode mode, SCanvas.HitTestMouseClickCount cnt, System.Windows.Input.MouseEventArgs e)
    {
        // Tests run in order: disabled or hidden, then handlers of a selected drawing, then the
        // bound for mouse events, then the precise shape. The first success returns.
        if (HitTestEnable != HitTestState.Nothing)
            return new Tuple<bool, Handler, Point>(false, null, NaNPoint);

        Tuple<bool, Handler> ret = null;
        // Drawings inside a group never answer individually.
        if (this.IsInGroup || !this.GetVisible())
            return new Tuple<bool, Handler, Point>(false, null, NaNPoint);

        // Handlers are only live while selected, and a handler hit returns that handler so the
        // caller can drag it.
        if (this.IsSelectted)
        {
            var h = this.HandlerHitTest(p);
            if (h != null)
            {
                if (mode == SCanvas.HitTestMouseMode.MouseDown)
                    this.OnMouseDown(p, cnt, e);
                else
                if (mode == SCanvas.HitTestMouseMode.MouseRightDown)
                    this.OnMouseRightDown(p, cnt, e);
                else
                if (mode == SCanvas.HitTestMouseMode.MouseMove)
                    this.OnMouseOver(p, e);

                return new Tuple<bool, Handler, Point> (true, h, NaNPoint);
            }
        }

        bool flag = false;
        // Mouse-down, right-down and move events fire on a bound hit even when the precise shape
        // test below then reports a miss.
        if (this.Bound.Contains(p))
        {
            flag = true;
            if (mode == SCanvas.HitTestMouseMode.MouseDown)
                this.OnMouseDown(p, cnt, e);
            else
            if (mode == SCanvas.HitTestMouseMode.MouseRightDown)
                this.OnMouseRightDown(p, cnt, e);
            else
            if (mode == SCanvas.HitTestMouseMode.MouseMove)
                this.OnMouseOver(p, e);
        }
        else
        {
            // MouseLeave is raised only when the point is outside the bound and the mode is
            // MouseLeave.
            if (mode == SCanvas.HitTestMouseMode.MouseLeave)
                this.OnMouseLeave(p, e);
        }

        // The precise test depends on the shape: IPath uses PathMouseNearly with its default
        // tolerance, ControlAreaView uses its Skia fill path, others use PathHit, and the bound is
        // the last fallback.
        var pitf = this as IPath;
        if (pitf != null)
        {
            Point pOnLine;
            double dist;
            if (pitf.PathMouseNearly(p, out pOnLine, out dist))
                return new Tuple<bool, Handler, Point>(true, null, NaNPoint);
        }
        else
        {
            if (this is ControlAreaView ctl)
            {
                var kp = p.ConvertPoint(false);

                // FillPath works in Skia coordinates, so the point is converted first; a null
                // FillPath counts as a miss.
                if (ctl.FillPath?.Contains((float)kp.X, (float)kp.Y) ?? false)
                    return new Tuple<bool, Handler, Point>(true, null, NaNPoint);
            }
            else
            if (this.PathHit is not null)
            {
                // PathHit, when set, replaces the rectangular bound as the precise shape.
                if (this.PathHit.FillContains(p))
                    return new Tuple<bool, Handler, Point>(true, null, NaNPoint);
            }
            else
            {
                // With no finer shape available, containment in the bound decides the result.
                if (flag)
                    return new Tuple<bool, Handler, Point>(true, null, NaNPoint);
            }
        }
        return new Tuple<bool, Handler, Point>(false, null, NaNPoint);
    }
    #endregion

    #region Handler 句柄处理

    /// <summary>
    /// 获得外围边界，主要用来显示红色边缘时使用
    /// </summary>
    public Rect PrevHandlersBound { get; set; }

    /// <summary>
    /// Each assignment pushes the old value into PrevHandlersBound, so the previous and current
    /// handler rectangles are both kept.
    /// </summary>
    public Rect HandlersBound
    {
        get
        {
            return handlersBound;
        }

        set
        {
            // Must be saved before overwriting, or the previous rectangle would be lost.
            PrevHandlersBound = handlersBound;
            handlersBound = value;
        }
    }

    /// <summary>
    /// 通过图元的句柄计算整个边界矩形 
    /// </summary>
    public void CalcHandlersBound()
    {
        // Axis-aligned bounding box of all handler positions. Example: handlers at (1,5) and (4,2)
        // give Rect(1,2,3,3).
        double minx = Double.MaxValue, maxx = Double.MinValue;
        double miny = Double.MaxValue, maxy = Double.MinValue;

        // With no handlers HandlersBound keeps its old value, which also avoids building a
        // rectangle from MaxValue and MinValue.
        if (this.Handlers.Count == 0)
            return;

        this.Handlers.Foreach(delegate (Handler handler)
        {
            minx = (handler.Position.X < minx) ? handler.Position.X : minx;
            maxx = (handler.Position.X > maxx) ? handler.Position.X : maxx;

            miny = (handler.Position.Y < miny) ? handler.Position.Y : miny;
            maxy = (handler.Position.Y > maxy) ? handler.Position.Y : maxy;
            return false;
        });

        HandlersBound = new Rect(minx, miny, Math.Abs(maxx - minx), Math.Abs(maxy - miny));
    }

    public virtual void DragHandler(Handler handler, Point p)
    {
        // The base implementation only refreshes the handler rectangle; derived classes override
        // this to move the handler.
        this.CalcHandlersBound();
    }

    #endregion

    #region Animation 动画处理
    /// <summary>
    /// Virtual, so derived views can report animation by other means; the base returns the flag set
    /// by AnimateMove and cleared when the last frame is drawn.
    /// </summary>
    public virtual bool Animating { get { return this.sdrawingAnimating; } }
    /// <summary>
    /// 是否在动画中，默认false，当设定为true时表示在动画中。在动画中的派生类，务必在动画播放完成后设定回false
    /// </summary>

    public bool SDrawingAnimating { get { return sdrawingAnimating; } set { this.sdrawingAnimating = value; } }

    /// <summary>
    /// 过程坐标.
    /// 这个坐标是最终坐标，目前处理的路由模式为Ctm，不用其他模式
    /// 可以处理从开始，中途，和结束，当前的变换坐标
    /// 用于动画绘制出现在正确的所在
    /// 例如扰流板绘制，当绘制到一半时，需要再提供此坐标给扰流板
    /// 适用于Ctm线条
    /// </summary>
    internal Point CurAnimatePoint { get; set; } = BradeZo.Model.Global.NAN;
    /// <summary>
    /// 过程角度
    /// </summary>
    internal double CurAnimateRadian { get; set; } = Double.NaN;
    /// <summary>
    /// 当前
    /// </summary>
    internal double CurAnimateRatio { get; set; } = Double.NaN;
    /// <summary>
    /// 目标动画角度
    /// </summary>
    internal double TargetAnimateAngle { get; set; } = Double.NaN;

    /// <summary>
    /// 目标动画点,最终需要设置到的按键点
    /// </summary>
    public Point? TargetAnimatePostion { get; set; } = null;
    /// <summary>
    /// 清空动画帧队列，每次动画开始时候，应先执行清空
    /// </summary>
    public void ClearAnimateFrames()
    {
        // The same _lock guards every access to AnimateFrames in this file, so clearing cannot
        // interleave with adding or serialising.
        lock (_lock)
        {
            this.AnimateFrames.Clear();
        }
    }

    /// <summary>
    /// 添加行走信息
    /// </summary>
    /// <param name="pos">位置点</param>
    /// <param name="angle">角度</param>
    public void AnimateFramesAdd(Point? pos, double angle)
    {
        // A null position adds no frame and does not advance the ID.
        if (!pos.HasValue) return;
        lock (_lock)
        {
            // IDs keep rising across clears, so a consumer can tell new frames from ones it has
            // already read.
            this.AnimateFrames.Add(new AnimateFrame(pos.Value, angle, animateFrameGlobalID));
            animateFrameGlobalID++;
            // At most 64 frames are kept: the 65th add drops the oldest.
            if (this.AnimateFrames?.Count > 64)//10 had better 
                this.AnimateFrames.RemoveAt(0);
        }
    }

    /// <summary>
    /// 获取json
    /// {"X":23,"Y":45}
    /// "X":23.4
    /// </summary>
    /// <returns></returns>
    public string ConvertAnimateFrames()
    {
        // Serialises the frames under the lock, so the JSON is a consistent snapshot even while
        // AnimateDraw keeps adding.
        lock (_lock)
        {
            JArray json = new JArray();

            foreach (AnimateFrame frame in AnimateFrames)
            {
                JObject frameJson = new JObject();
                frameJson.Add(new JProperty("X", frame.Position.X.ToString("0.0")));
                frameJson.Add(new JProperty("Y", frame.Position.Y.ToString("0.0")));
                frameJson.Add(new JProperty("A", frame.Angle.ToString("0.0")));
                frameJson.Add(new JProperty("I", frame.ID));
                json.Add(frameJson);
            }

            return json.ToString();
        }
    }

    /// <summary>
    /// The tuple is the current key point, an optional destination, an optional target radian and a
    /// duration in milliseconds. Either optional part may be missing; when both are missing nothing
    /// changes and no animation starts.
    /// </summary>
    public virtual void AnimateMove((Point, Point?, double?, double) target)
    {
        // Move plus rotate: both the offset and the rotation are split over the same number of
        // frames.
        if (target.Item2 != null && target.Item3 != null)
        {
            this.TargetAnimatePostion = target.Item2;
            var dest = target.Item2.Value;
            var radian = target.Item3.Value;

            // Translation is measured for the key point, not for Position, so the key point, not
            // the position origin, lands on the destination.
            animateKeyPointOffset = new Vector(target.Item1.X - this.Position.X, target.Item1.Y - this.Position.Y);
            // Works out to dest minus the key point; the key-point offset cancels.
            animateOffset = new Vector(dest.X - this.animateKeyPointOffset.X - this.Position.X, dest.Y - this.animateKeyPointOffset.Y - this.Position.Y);//最终距离
            // Milliseconds per frame, with a non-positive FPS treated as 1.
            var dstms = 1000 / (Global.Instance.FPS <= 0 ? 1 : Global.Instance.FPS);
            // The cast truncates. Example: 1000 ms at FPS 25 is 1000 / 40 = 25 frames.
            animateFrameCount = (int)(target.Item4 / dstms);//每秒25帧 1500 毫秒动画 need 1500/40 = 37.5 则需要 38 ，加上0 和最后一个 38 + 2 =40
            // Per-frame translation that AnimateDraw adds on each step.
            animateUnitOffset = animateOffset / animateFrameCount;//单位像素

            // Both angles are normalised to degrees before the difference is taken, so the turn
            // goes the way StdDiff2Angle chooses.
            var degree = GeometryHelper.AngleStd(GeometryHelper.RadianToAngle(radian));
            var adr = GeometryHelper.AngleStd(GeometryHelper.RadianToAngle(this.Radian));

            var diff = GeometryHelper.StdDiff2Angle(adr, degree);
            double sec = target.Item4 / dstms;
            TargetAnimateAngle = degree;
            // Per-frame rotation in radians, with the sign set below from the turn's side.
            var unitratio = GeometryHelper.AngleToRadian(diff.Item2) / sec;

            // Anticlockwise turns step with a negative increment, clockwise with a positive one,
            // and NoRotate or Dont leave the increment at 0.
            if (diff.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left)
                animateUnitRadian = -1.0f * unitratio;
            else
            if (diff.Item1 == GeometryHelper.AngleRelation.Clockwise_Right)
                animateUnitRadian = 1.0f * unitratio;
            else if(diff.Item1 == GeometryHelper.AngleRelation.NoRotate)
                animateUnitRadian = 0;
            else
            if (diff.Item1 == GeometryHelper.AngleRelation.Dont)
                animateUnitRadian = 0;

            animateCurrentFrame = 0;
            this.SDrawingAnimating = true;
        }
        else
        if (target.Item2 != null && target.Item3 == null)
        {
            // Move only: the rotation step is zeroed, but TargetAnimateAngle keeps its last value,
            // and AnimateDraw snaps to it on the final frame.
            this.TargetAnimatePostion = target.Item2;
            var dest = target.Item2.Value;

            animateKeyPointOffset = new Vector(target.Item1.X - this.Position.X, target.Item1.Y - this.Position.Y);
            animateOffset = new Vector(dest.X - this.animateKeyPointOffset.X - this.Position.X, dest.Y - this.animateKeyPointOffset.Y - this.Position.Y);//最终距离
            var dstms = 1000 / (Global.Instance.FPS <= 0 ? 1 : Global.Instance.FPS);
            animateFrameCount = (int)(target.Item4 / dstms);//每秒25帧 1500 毫秒动画 need 1500/40 = 37.5 则需要 38 ，加上0 和最后一个 38 + 2 =40
            animateUnitOffset = animateOffset / animateFrameCount;//单位像素
            animateUnitRadian = 0;
            animateCurrentFrame = 0;
            this.SDrawingAnimating = true;
        }
        else if (target.Item2 == null && target.Item3 != null)
        {
            // Rotate only: the position does not change and the turn always lasts 200 ms.
            var radian = target.Item3.Value;

            var degree = GeometryHelper.AngleStd(GeometryHelper.RadianToAngle(radian));
            var adr = GeometryHelper.AngleStd(GeometryHelper.RadianToAngle(this.Radian));

            var diff = GeometryHelper.StdDiff2Angle(adr, degree);
            var dstms = 1000 / (Global.Instance.FPS <= 0 ? 1 : Global.Instance.FPS);
            // Example: FPS 25 gives 200 / 40 = 5 frames.
            double sec = 200 / dstms;
            animateFrameCount = (int)(200 / dstms);
            TargetAnimateAngle = degree;
            var unitratio = GeometryHelper.AngleToRadian(diff.Item2) / sec;

            if (diff.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left)
                animateUnitRadian = -1.0f * unitratio;
            else
            if (diff.Item1 == GeometryHelper.AngleRelation.Clockwise_Right)
                animateUnitRadian = 1.0f * unitratio;
            else if (diff.Item1 == GeometryHelper.AngleRelation.NoRotate)
                animateUnitRadian = 0;
            else
             if (diff.Item1 == GeometryHelper.AngleRelation.Dont)
                animateUnitRadian = 0;

            animateCurrentFrame = 0;
            this.SDrawingAnimating = true;
        }
    }

    /// <summary>
    /// Stops at the current pose without snapping to the target; TargetAnimateAngle is left as it
    /// is.
    /// </summary>
    public virtual void StopAnimate()
    {
        animateCurrentFrame = 0;
        animateUnitRadian = 0;
        animateUnitOffset = new Vector(0, 0);
        this.SDrawingAnimating = false;
        TargetAnimatePostion = null;
    }

    /// <summary>
    /// 这个函数被倒数渲染的函数调用，一次，
    /// 修改位置，或者大小等等，然后在外面调用invalidate
    /// 留待派生类覆盖处理
    /// </summary>
    public virtual void AnimateDraw(SKCanvas canvas)
    {
        // Each call consumes one frame, so the animation length in wall time depends on how often
        // rendering calls this.
        if (this.SDrawingAnimating)
        {
            // The call after the last step snaps exactly to the target instead of stepping again,
            // which removes the rounding left by per-frame increments.
            if (animateCurrentFrame == animateFrameCount)
            {
                if(TargetAnimatePostion is not null)
                {
                    // Child drawings are flagged DontAnalysis while the group moves and cleared
                    // afterwards, so the move does not trigger their own analysis.
                    if(this is ISGroupView sgroup)
                    {
                        foreach(var drawing in sgroup.Drawings)
                            drawing.DontAnalysis = true;
                    }
                        
                    this.Move(TargetAnimatePostion.Value, false);

                    // The area locks are recomputed together with the bound at the final position.
                    this.ForceCalcAreaLocks = true;
                    this.CalcBound();

                    if (this is ISGroupView sgroup2)
                    {
                        foreach (var drawing in sgroup2.Drawings)
                            drawing.DontAnalysis = false;
                    }
                }
                // The final angle is always set, even for a move-only animation.
                this.Radian = GeometryHelper.AngleToRadian(TargetAnimateAngle);

                var agv = this as AgvView;
                if (agv is not null)
                {
                    Agv model = agv.Model as Agv;

                    // For a vehicle, the pallet angle follows the body angle plus 90 degrees
                    // unless rotation with detection is enabled.
                    if(!model.EnablePalletRotateWithDetect)
                       model.CargoPalletAngleInner = GeometryHelper.RadianToAngle(Radian) + 90;
                }

                // The last frame is recorded before the flag is cleared, as the existing note
                // requires.
                this.AnimateFramesAdd(this.KeyPoint, TargetAnimateAngle);//add last //放在前面,后台处理线程在Animting为false时开始处理行走信息
                animateCurrentFrame = 0;
                animateUnitRadian = 0;
                animateUnitOffset = new Vector(0, 0);
                this.SDrawingAnimating = false;
                TargetAnimatePostion = null;
            }
            else
            {
                // Groups move through Move so their children follow; a single drawing only shifts
                // Position.
                if (this is ISGroupView g)
                {
                    foreach (ISDrawing d in g.Drawings)
                        d.DontAnalysis = true;

                    this.Move(this.KeyPoint + animateUnitOffset,true);

                    foreach (ISDrawing d in g.Drawings)
                        d.DontAnalysis = false;
                }
                else
                {
                    // Per-frame translation step for a drawing that is not a group.
                    this.Position += animateUnitOffset;
                }

                double yaw =GeometryHelper.AngleToRadian(TargetAnimateAngle);

                // Rotation stops at the target: the step is replaced by the target when the
                // current difference is within 1 degree, or when stepping would change the turn's
                // side, meaning it would overshoot.
                if (!(DecisionHelper.RadianIsEqual(this.Radian, yaw)))
                {
                    var diff = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle(this.Radian), TargetAnimateAngle);
                    var diffAfterStep = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle(this.Radian + animateUnitRadian), TargetAnimateAngle);

                    var nextRadian = this.Radian + animateUnitRadian;

                    if (Math.Abs(diff.Item2) <= 1)
                        nextRadian = yaw;

                    if (diff.Item1 != diffAfterStep.Item1)
                        nextRadian = yaw;

                    this.Radian = nextRadian;
                }
                else
                    this.Radian = yaw;

                var agv = this as AgvView;
                if (agv is not null)
                {
                    Agv model = agv.Model as Agv;
                    if(!model.EnablePalletRotateWithDetect)
                        model.CargoPalletAngleInner = GeometryHelper.RadianToAngle(Radian) + 90;
                }

                // Every intermediate step is recorded with its angle in degrees, feeding the
                // capped frame list.
                this.AnimateFramesAdd(this.KeyPoint, GeometryHelper.RadianToAngle(this.Radian));

                // Advances the counter that the final-frame check compares against
                // animateFrameCount.
                animateCurrentFrame++;

                // Bound and area locks are refreshed each step so hit testing follows the moving
                // drawing.
                this.ForceCalcAreaLocks = true;
                this.CalcBound();

                // Only intermediate steps request a repaint here; the final snap does not.
                this.SafeInvalidate();
            }
        }
    }
    #endregion

    #region AGV当前在哪个区域中焦点

    public bool Focus { get; set; }
    #endregion
}
