// Stand-in for the CAD SDK's entity classes (Teigha.DatabaseServices): the entities an ASCII DXF
// drawing holds, with the properties CADLoader reads. Explode splits a polyline into lines and arcs,
// and a block reference or dimension into its block's entities, placed where the block is inserted.
using System;
using System.Collections.Generic;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public abstract class Entity : DBObject
    {
        public string Layer { get; internal set; }

        /// <summary>Adds the simpler entities this one is made of.</summary>
        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new InvalidOperationException(GetType().Name + " cannot be exploded");
        }

        /// <summary>A copy of this entity moved by <paramref name="t"/>, on the same layer.</summary>
        internal abstract Entity TransformedBy(Transform2d t);
    }

    public class Line : Entity
    {
        public Point3d StartPoint { get; internal set; }
        public Point3d EndPoint { get; internal set; }

        internal override Entity TransformedBy(Transform2d t)
        {
            return new Line { Layer = Layer, StartPoint = t.Apply(StartPoint), EndPoint = t.Apply(EndPoint) };
        }
    }

    /// <summary>Runs counter-clockwise from StartAngle to EndAngle (radians).</summary>
    public class Arc : Entity
    {
        internal Point3d Center;
        internal double StartAngle, EndAngle;

        public double Radius { get; internal set; }
        public Point3d StartPoint { get { return PointAt(StartAngle); } }
        public Point3d EndPoint { get { return PointAt(EndAngle); } }

        private Point3d PointAt(double angle)
        {
            return new Point3d(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle));
        }

        /// <summary>The arc through <paramref name="start"/> and <paramref name="end"/>, counter-clockwise.</summary>
        internal static Arc Through(string layer, Point3d center, double radius, Point3d start, Point3d end)
        {
            return new Arc
            {
                Layer = layer, Center = center, Radius = radius,
                StartAngle = Math.Atan2(start.Y - center.Y, start.X - center.X),
                EndAngle = Math.Atan2(end.Y - center.Y, end.X - center.X)
            };
        }

        internal override Entity TransformedBy(Transform2d t)
        {
            Point3d start = t.Apply(StartPoint), end = t.Apply(EndPoint);
            // A mirror turns the arc clockwise: its ends swap to keep it counter-clockwise.
            if (t.Determinant < 0) { var s = start; start = end; end = s; }
            return Through(Layer, t.Apply(Center), Radius * t.LengthScale, start, end);
        }
    }

    public class Circle : Entity
    {
        public Point3d Center { get; internal set; }
        public double Radius { get; internal set; }

        internal override Entity TransformedBy(Transform2d t)
        {
            return new Circle { Layer = Layer, Center = t.Apply(Center), Radius = Radius * t.LengthScale };
        }
    }

    public class Ellipse : Entity
    {
        public Point3d Center { get; internal set; }
        /// <summary>From the centre to the end of the major axis.</summary>
        internal Point3d MajorAxis;

        public double MajorRadius { get { return Math.Sqrt(MajorAxis.X * MajorAxis.X + MajorAxis.Y * MajorAxis.Y); } }

        internal override Entity TransformedBy(Transform2d t)
        {
            return new Ellipse { Layer = Layer, Center = t.Apply(Center), MajorAxis = t.ApplyVector(MajorAxis) };
        }
    }

    public class DBPoint : Entity
    {
        public Point3d Position { get; internal set; }

        internal override Entity TransformedBy(Transform2d t)
        {
            return new DBPoint { Layer = Layer, Position = t.Apply(Position) };
        }
    }

    public class DBText : Entity
    {
        public Point3d Position { get; internal set; }
        public string TextString { get; internal set; }
        public double Height { get; internal set; }

        internal override Entity TransformedBy(Transform2d t)
        {
            return new DBText { Layer = Layer, Position = t.Apply(Position), TextString = TextString, Height = Height * t.LengthScale };
        }
    }

    /// <summary>A lightweight polyline: vertices, each with the bulge of the segment that starts at it
    /// (0 for a straight segment, the tangent of a quarter of the arc's angle otherwise).</summary>
    public class Polyline : Entity
    {
        internal readonly List<Point3d> Vertices = new List<Point3d>();
        internal readonly List<double> Bulges = new List<double>();
        internal bool Closed;

        public override void Explode(DBObjectCollection entitySet)
        {
            int segments = Closed ? Vertices.Count : Vertices.Count - 1;
            for (int i = 0; i < segments; i++)
            {
                Point3d p1 = Vertices[i], p2 = Vertices[(i + 1) % Vertices.Count];
                double bulge = Bulges[i];
                if (bulge == 0)
                {
                    entitySet.Add(new Line { Layer = Layer, StartPoint = p1, EndPoint = p2 });
                    continue;
                }
                // The centre lies on the chord's perpendicular bisector, left of the chord for a
                // counter-clockwise (positive) bulge under half a turn.
                double dx = p2.X - p1.X, dy = p2.Y - p1.Y, chord = Math.Sqrt(dx * dx + dy * dy);
                double half = 2 * Math.Atan(bulge);
                double offset = chord / 2 / Math.Tan(half);
                var center = new Point3d((p1.X + p2.X) / 2 - dy / chord * offset, (p1.Y + p2.Y) / 2 + dx / chord * offset);
                double radius = Math.Abs(chord / 2 / Math.Sin(half));
                entitySet.Add(bulge > 0 ? Arc.Through(Layer, center, radius, p1, p2) : Arc.Through(Layer, center, radius, p2, p1));
            }
        }

        internal override Entity TransformedBy(Transform2d t)
        {
            var copy = new Polyline { Layer = Layer, Closed = Closed };
            foreach (var v in Vertices) copy.Vertices.Add(t.Apply(v));
            foreach (var b in Bulges) copy.Bulges.Add(t.Determinant < 0 ? -b : b);
            return copy;
        }
    }

    /// <summary>An insert of a named block, placed by <see cref="Placement"/>.</summary>
    public class BlockReference : Entity
    {
        internal Func<BlockTableRecord> Block;
        internal Transform2d Placement;

        public override void Explode(DBObjectCollection entitySet) { ExplodeBlock(Block(), Placement, entitySet); }

        internal override Entity TransformedBy(Transform2d t)
        {
            return new BlockReference { Layer = Layer, Block = Block, Placement = t.Then(Placement) };
        }

        internal static void ExplodeBlock(BlockTableRecord block, Transform2d placement, DBObjectCollection entitySet)
        {
            // The block's base point goes to the insert point.
            var t = placement.Then(new Transform2d { E = -block.Origin.X, F = -block.Origin.Y });
            foreach (var e in block.Entities) entitySet.Add(e.TransformedBy(t));
        }
    }

    /// <summary>A dimension: its lines, arrows and text are the entities of its own block.</summary>
    public class RotatedDimension : Entity
    {
        internal Func<BlockTableRecord> Block;
        internal Transform2d Placement = Transform2d.Identity;

        public override void Explode(DBObjectCollection entitySet) { BlockReference.ExplodeBlock(Block(), Placement, entitySet); }

        internal override Entity TransformedBy(Transform2d t)
        {
            return new RotatedDimension { Layer = Layer, Block = Block, Placement = t.Then(Placement) };
        }
    }
}
