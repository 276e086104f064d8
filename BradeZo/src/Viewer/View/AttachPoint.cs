/*
 * Keeps the attach points of a drawing and makes the drawing the owner of each one. An AttachPoint
 * holds a name, a position, a previous position, a type and a handler, and it is active only
 * through its Parent. AttachPointCollection guards its list with one private lock. Add and
 * AddRange skip duplicates and set each new point's Parent. Lookups return the first point
 * matching type and name, handler, or type alone, or null.
 */
using static BradeZo.Viewer.View.Controls.PolygonView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace BradeZo.Viewer.View;

public class AttachPoint : ISpecialPoint
{
    public IHandlerOwner Parent { get; set; }

    /// <summary>
    /// False while the point has no owner; otherwise it follows the owner's Active, so a point
    /// detached by Clear reads as inactive.
    /// </summary>
    public bool Active
    {
        get
        {
            if (Parent == null) return false;
            else return Parent.Active;
        }
    }
    public string Name { get; set; }
    public PointHandler PointHandler { get; set; }
    public Point Position { get; set; } = new Point(0, 0);
    public bool Catch { get; set; } = false;
    /// <summary>
    /// Starts at double.MinValue on both axes, so it differs from the starting Position of (0, 0).
    /// </summary>
    public Point PrevPosition { get; set; } = new Point(double.MinValue, double.MinValue);
    public AttachPointTypeEnum Type { get; set; } = AttachPointTypeEnum.Normal;
}

public class AttachPointCollection
{
    public SDrawing Parent { get; set; }

    /// <summary>
    /// The result takes apc1's Parent, and AddRange gives every copied point that Parent; a point
    /// held by both inputs appears once.
    /// </summary>
    public static AttachPointCollection Combine(AttachPointCollection apc1, AttachPointCollection apc2)
    {
        AttachPointCollection apc = new AttachPointCollection(apc1.Parent);
        apc.AddRange(apc1.AttachPoints);
        apc.AddRange(apc2.AttachPoints);
        return apc;
    }
    /// <summary>
    /// Name is matched with ordinal string equality; with several matches the earliest added wins.
    /// </summary>
    public AttachPoint this[AttachPointTypeEnum type, string name]
    {
        get
        {
            lock (lockAttachPoints)
            {
                return AttachPoints.Where(x => x.Type == type && x.Name == name).FirstOrDefault();
            }
        }
    }
    public AttachPoint this[PointHandler ph]
    {
        get
        {
            lock (lockAttachPoints)
            {
                return AttachPoints.Where(x => x.PointHandler == ph).FirstOrDefault();
            }
        }
    }
    public AttachPoint this[AttachPointTypeEnum type]
    {
        get
        {
            lock (lockAttachPoints)
            {
                return AttachPoints.Where(x => x.Type == type).FirstOrDefault();
            }
        }
    }
    public int Count
    {
        get
        {
            lock (lockAttachPoints)
            {
                return AttachPoints.Count;
            }
        }
    }
    /// <summary>
    /// AttachPoint does not override Equals, so Contains finds only the same instance; adding it
    /// again changes nothing, not even its Parent.
    /// </summary>
    public void Add(AttachPoint handler)
    {
        lock (lockAttachPoints)
        {
            if (!AttachPoints.Contains(handler))
            {
                AttachPoints.Add(handler);
                handler.Parent = Parent;
            }
        }
    }
    public void RemoveRange(IList<AttachPoint> handlers)
    {
        lock (lockAttachPoints)
        {
            foreach (var handler in handlers)
            {
                if (AttachPoints.Contains(handler))
                    AttachPoints.Remove(handler);
            }
        }
    }
    public void AddRange(IList<AttachPoint> handlers)
    {
        lock (lockAttachPoints)
        {
            foreach (var handler in handlers)
            {
                if (!AttachPoints.Contains(handler))
                {
                    AttachPoints.Add(handler);
                    handler.Parent = Parent;
                }
            }
        }
    }
    /// <summary>
    /// When no point has this handler, point is null, Contains is false and the list stays as it
    /// is.
    /// </summary>
    public void Remove(PointHandler ph)
    {
        lock (lockAttachPoints)
        {
            var point = AttachPoints.Where(x => x.PointHandler == ph).FirstOrDefault();
            if (AttachPoints.Contains(point))
            {
                AttachPoints.Remove(point);
            }
        }
    }
    /// <summary>
    /// Each owner is detached before the list is emptied.
    /// </summary>
    public void Clear()
    {
        lock (lockAttachPoints)
        {
            foreach (var point in AttachPoints)
            {
                point.Parent = null;
            }
            AttachPoints.Clear();
        }
    }
    /// <summary>
    /// The loop stops at the first point for which action returns true; with the default List,
    /// adding or removing points inside action throws during the loop.
    /// </summary>
    public void Foreach(Func<AttachPoint,bool> action)
    {
        lock (lockAttachPoints)
        {
            foreach (var attachPoint in AttachPoints)
            {
                if (action(attachPoint))
                    break;
            }
        }
    }
    public IList<AttachPoint> AttachPoints { get; set; } = new List<AttachPoint>();
    private readonly object lockAttachPoints = new object();
    public AttachPointCollection(SDrawing parent)
    {
        Parent = parent;
    }
}
