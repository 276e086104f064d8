using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Model.Global;

namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// 复合轨中的一条轨道：一个轨道类型，和它在各切轨状态下的位姿
    /// </summary>
    public class Track : ITrack
    {
        public IRail Parent { get; set; }
        public ITrackType Type { get; set; }
        public SafeList<RailCuttingPosition> Cuttings { get; set; } = new SafeList<RailCuttingPosition>();
        public SafeList<(RailCuttingPosition, IPath)> CuttingPaths { get; set; } = new SafeList<(RailCuttingPosition, IPath)>();

        public override string ToString() => Type?.Name;

        public RailCuttingPosition GetCuttingPosition(string name)
        {
            // The first match wins when names repeat. With no match this returns null, and
            // Pose(null) gives the untransformed pose.
            return Cuttings.Where(x => x.Name == name).FirstOrDefault();
        }

        public ITrack Clone()
        {
            // CuttingPaths are not copied, so a clone starts with no paths on the map.
            var track = new Track { Parent = Parent, Type = Type };
            foreach (var cutting in Cuttings)
            {
                var copy = new RailCuttingPosition();
                // The serialize round trip builds new transform objects, so the clone shares none
                // with the source.
                copy.Deserialize(track, cutting.Serialize());
                track.Cuttings.Add(copy);
            }
            return track;
        }

        /// <summary>
        /// 轨道在cutting下的端点（曲轨另有两个控制点）和中心，像素，以复合轨中心为原点。
        /// 与复合轨编辑画面的算法相同
        /// </summary>
        public (List<Point> points, Point center) Pose(RailCuttingPosition cutting)
        {
            var points = new List<Point>();
            if (Type is CurveTrackType curve)
            {
                // Points are in pixels around the origin. The point order P1, P2, C1, C2 must
                // match the four-point branch of GeneratePath.
                var radius = API.ToPixelSize(curve.Radius);
                var p1 = GeometryHelper.PointOnCircle(new Point(), radius, GeometryHelper.AngleToRadian(curve.StartAngle));
                var p2 = GeometryHelper.PointOnCircle(new Point(), radius, GeometryHelper.AngleToRadian(curve.EndAngle));
                // Each control point lies 0.594 × radius along the tangent at its end, e.g. radius
                // 100 px gives 59.4 px. Abs keeps the distance positive for a negative radius.
                var dist = Math.Abs(radius * 0.594);
                points.Add(p1);
                points.Add(p2);
                points.Add(GeometryHelper.PointOnCircle(p1, dist, GeometryHelper.Radian(new Point(), p1) + Math.PI / 2));
                points.Add(GeometryHelper.PointOnCircle(p2, dist, GeometryHelper.Radian(new Point(), p2) - Math.PI / 2));
            }
            else if (Type is StraightTrackType straight)
            {
                var length = API.ToPixelSize(straight.Length);
                // The straight track is centred on the origin along the X axis.
                points.Add(new Point(-length / 2, 0));
                points.Add(new Point(length / 2, 0));
            }
            // The returned center adds up only VectorTrans offsets; a rotation turns the points
            // and leaves center as it is.
            var center = new Point();
            // A null cutting leaves the pose untransformed.
            cutting?.Trans.Foreach(trans =>
            {
                if (trans is VectorTrans vectorTrans)
                {
                    for (int i = 0; i < points.Count; i++)
                        points[i] += vectorTrans.Vector;
                    center += vectorTrans.Vector;
                }
                else if (trans is RotateTrans rotateTrans)
                {
                    for (int i = 0; i < points.Count; i++)
                        points[i] = (points[i] - rotateTrans.Center).Rotate(rotateTrans.Radian) + rotateTrans.Center;
                }
            });
            return (points, center);
        }

        /// <summary>
        /// 在地图上生成轨道在cutting下的路径（锁定、不保存，由Binding重建），记入复合轨的Paths；
        /// 返回轨道中心
        /// </summary>
        public List<(Point, RailCuttingPosition)> GeneratePath(RailCuttingPosition cutting)
        {
            var pose = Pose(cutting);
            Items.Item item;
            IPath path;
            // Four points mean a curve and become a Bezier, two mean a straight track and become a
            // Line. Any other type gets no path and an empty result.
            if (pose.points.Count == 4)
            {
                var bezier = new Items.Bezier();
                var view = bezier.View as BezierView;
                view.P1 = pose.points[0];
                view.P2 = pose.points[1];
                view.C1 = pose.points[2];
                view.C2 = pose.points[3];
                item = bezier;
                path = view;
            }
            else if (pose.points.Count == 2)
            {
                var line = new Items.Line();
                var view = line.View as LineView;
                view.P1 = pose.points[0];
                view.P2 = pose.points[1];
                item = line;
                path = view;
            }
            else
                return new List<(Point, RailCuttingPosition)>();
            (path as SDrawing).CalcBound();
            // These paths are locked and not saved, because they are rebuilt from the pose.
            path.IsLock = true;
            path.DontSave = true;
            // The path goes onto the current layer and network.
            Model.Global.Instance.AddItems(item, Model.Global.Instance.CurrentLayer, Model.Global.Instance.CurrentNetwork);
            // With a null Parent the path is still recorded in CuttingPaths.
            Parent?.Paths.Add((this, path));
            // Each call appends, so generating the same cutting twice adds a second path.
            CuttingPaths.Add((cutting, path));
            return new List<(Point, RailCuttingPosition)> { (pose.center, cutting) };
        }

        /// <summary>
        /// 当前切轨状态的路径画实线，其他状态的画虚线
        /// </summary>
        public void Draw(BlankView view, SKCanvas canvas, RailCutting cutting)
        {
            foreach (var (position, path) in CuttingPaths)
            {
                // States are compared by Name. With a null cutting every path is dashed.
                bool dash = position.Name != cutting?.Name;
                // The path is invalidated only when the dash state changes, not on every Draw.
                if (path is SDrawing drawing && drawing.IsDash != dash)
                {
                    drawing.IsDash = dash;
                    drawing.SafeInvalidate();
                }
            }
        }

        public JObject Serialize()
        {
            var jobj = new JObject();
            // A null Type writes a null TypeID, and reading it back gives a null Type again.
            jobj.Add(new JProperty("TypeID", Type?.ID));
            jobj.Add(new JProperty(nameof(Cuttings), new JArray(Cuttings.Select(x => x.Serialize()))));
            return jobj;
        }

        /// <summary>
        /// 类型按ID从TrackTypes找，所以要在TrackTypes读入之后
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            var id = jobj["TypeID"]?.ToObject<Guid?>();
            // A missing or unknown ID leaves Type null, and Pose then yields no points.
            Type = TrackTypes.Instance.Types.Where(x => x.ID == id).FirstOrDefault();
            Cuttings.Clear();
            if (jobj[nameof(Cuttings)] is JArray jarr)
            {
                foreach (var item in jarr.OfType<JObject>())
                {
                    var cutting = new RailCuttingPosition();
                    cutting.Deserialize(this, item);
                    Cuttings.Add(cutting);
                }
            }
        }

        public void Dispose()
        {
            CuttingPaths.Clear();
            Cuttings.Clear();
        }
    }

    public static class TrackHelper
    {
        public static ITrack TrackFactory(ITrackType type)
        {
            // The new track has no cuttings and a null Parent.
            return new Track { Type = type };
        }

        public static Vector ToVector(this Point p) => new Vector(p.X, p.Y);

        /// <summary>
        /// Coordinates are narrowed to float.
        /// </summary>
        public static System.Numerics.Vector2 ToVector2(this Point p) => new System.Numerics.Vector2((float)p.X, (float)p.Y);

        /// <summary>
        /// 旋转radian，方向与GeometryHelper.Radian相同
        /// </summary>
        public static Vector Rotate(this Vector v, double radian)
        {
            // This is the standard rotation, e.g. (1,0) by π/2 gives (0,1). With WPF's Y axis
            // pointing down, that turns clockwise on screen.
            double cos = Math.Cos(radian), sin = Math.Sin(radian);
            return new Vector(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
        }
    }
}
