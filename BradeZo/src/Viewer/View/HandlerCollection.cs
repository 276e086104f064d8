/*
 * Keeps a lock-protected set of handles for one owner. Adding a handle sets its Parent to that
 * owner, and clearing the set resets every Parent to null. Handles can be looked up by type and
 * iterated with early exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Viewer.View
{
    public class HandlerCollection
    {
        public IHandlerOwner Parent { get; set; }

        /// <summary>
        /// Handler does not override Equals or GetHashCode, so the set compares handles by
        /// reference.
        /// </summary>
        public HashSet<Handler> Handlers { get; set; } = new HashSet<Handler>();

        private readonly object lockHandlers = new object();
        public Handler this[HandlerTypeEnum type]
        {
            get
            {
                lock (lockHandlers)
                {
                    // Returns a handle of the given type, or null if there is none. If several
                    // handles share a type, which one comes back depends on the HashSet's
                    // enumeration order.
                    return Handlers.Where(x => x.Type == type).FirstOrDefault();
                }
            }
        }
        public int Count
        {
            get
            {
                lock (lockHandlers)
                {
                    return Handlers.Count;
                }
            }
        }
        /// <summary>
        /// Parent is set only when the handle is new to the set.
        /// </summary>
        public void Add(Handler handler)
        {
            lock (lockHandlers)
            {
                if (!Handlers.Contains(handler))
                {
                    Handlers.Add(handler);
                    handler.Parent = Parent;
                }
            }
        }
        public void Clear()
        {
            lock (lockHandlers)
            {
                foreach (var item in Handlers)
                {
                    item.Parent = default;

                }
                Handlers.Clear();
            }
        }
        /// <summary>
        /// The callback runs under the lock, and iteration stops when it returns true.
        /// </summary>
        public void Foreach(Func<Handler, bool> action)
        {
            lock (lockHandlers)
            {
                foreach (var item in Handlers)
                {
                    if (action.Invoke(item))
                    {
                        break;
                    }

                }
            }
        }
        public HandlerCollection(IHandlerOwner parent)
        {
            Parent = parent;
        }
    }
}
