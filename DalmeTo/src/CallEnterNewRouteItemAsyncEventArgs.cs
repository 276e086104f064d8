/*
 * Wraps a single string as event data; Message stays writable by handlers after construction.
 */
using System;

namespace DalmeTo
{
    public class CallEnterNewRouteItemAsyncEventArgs : EventArgs
    {
        public string Message { get; set; }

        public CallEnterNewRouteItemAsyncEventArgs(string message)
        {
            Message = message;
        }
    }
}
