/*
 * Represents a draggable handle with a position, a type and an enabled/caught state. It keeps a
 * lock-protected list of point handlers that can be added, removed, indexed or iterated. The list
 * property has a public setter, but the helper methods take the lock on whichever list is current.
 */
using static BradeZo.Viewer.View.Controls.PolygonView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BradeZo.Viewer.View
{
    public class Handler : IHandler,ISpecialPoint
    {
        public string Name { get; set; }
        public IHandlerOwner Parent { get; set; }
        public int PointHandlersCount
        {
            get
            {
                lock (lockPointHandlers)
                {
                    return PointHandlers.Count;
                }
            }
        }
        /// <summary>
        /// Returns null for an index outside 0 to Count-1. Reading PointHandlersCount takes the
        /// same lock again, which re-entrant C# locks allow.
        /// </summary>
        public PointHandler GetPointHander(int idx)
        {
            lock (lockPointHandlers)
            {
                if (idx < 0 || idx >= PointHandlersCount)
                {
                    return null;
                }
                else
                {
                    return PointHandlers[idx];
                }
            }
        }

        /// <summary>
        /// The action runs for every point handler while the lock is held.
        /// </summary>
        public void Foreach(Action<PointHandler> action)
        {
            lock (lockPointHandlers)
            {
                foreach (var item in PointHandlers)
                {
                    action.Invoke(item);
                }
            }
        }
        /// <summary>
        /// Ignores a point handler that is already in the list.
        /// </summary>
        public void AddPointHandler(PointHandler ph)
        {
            lock (lockPointHandlers)
            {
                if (!PointHandlers.Contains(ph))
                {
                    PointHandlers.Add(ph);
                }
            }
        }
        /// <summary>
        /// Does nothing when the point handler is not in the list.
        /// </summary>
        public void RemovePointHandler(PointHandler ph)
        {
            lock (lockPointHandlers)
            {
                if (PointHandlers.Contains(ph))
                {
                    PointHandlers.Remove(ph);
                }
            }
        }
        public Point Position { get; set; } = new Point(0, 0);
        public bool Enable { get; set; } = true;
        public bool Catch { get; set; } = false;
        /// <summary>
        /// Starts at (double.MinValue, double.MinValue) until a position is assigned.
        /// </summary>
        public Point PrevPosition { get; set; } = new Point(double.MinValue, double.MinValue);
        public HandlerTypeEnum Type { get; set; } = HandlerTypeEnum.Center;
        public IList<PointHandler> PointHandlers { get; set; } = new List<PointHandler>();

        private readonly object lockPointHandlers = new object();

    }
}
