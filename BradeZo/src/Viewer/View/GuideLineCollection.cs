/*
 * Keeps a lock-protected list of guide lines belonging to one drawing. Adding a line sets its
 * Parent to the collection's drawing, and clearing the collection resets every Parent to null.
 * Lookup is by name, and iteration can stop early.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Viewer.View
{
    public class GuideLineCollection
    {
        public SDrawing Parent { get; set; }
        public GuideLineCollection(SDrawing parent)
        {
            Parent = parent;
        }
        public IList<GuideLine> GuideLines { get; set; } = new List<GuideLine>();

        private readonly object lockGuideLines = new object();
        public GuideLine this[string name]
        {
            get
            {
                lock (lockGuideLines)
                {
                    // Returns the first line with the given name, or null if no line has it.
                    return GuideLines.Where(x => x.Name == name).FirstOrDefault();
                }
            }
        }
        public int Count
        {
            get
            {
                lock (lockGuideLines)
                {
                    return GuideLines.Count;
                }
            }
        }
        /// <summary>
        /// Contains uses reference equality here, since GuideLine does not override Equals, so the
        /// same instance is never added twice. Only a newly added line has its Parent set.
        /// </summary>
        public void Add(GuideLine guideLine)
        {
            lock (lockGuideLines)
            {
                if (!GuideLines.Contains(guideLine))
                {
                    GuideLines.Add(guideLine);
                    guideLine.Parent = Parent;
                }
            }
        }
        public void Clear()
        {
            lock (lockGuideLines)
            {
                foreach (var item in GuideLines)
                {
                    item.Parent = default;

                }
                GuideLines.Clear();
            }
        }
        /// <summary>
        /// The callback runs while the lock is held, and iteration stops as soon as the callback
        /// returns true.
        /// </summary>
        public void Foreach(Func<GuideLine, bool> action)
        {
            lock (lockGuideLines)
            {
                foreach (var item in GuideLines)
                {
                    if (action.Invoke(item))
                    {
                        break;
                    }

                }
            }
        }
    }
}
