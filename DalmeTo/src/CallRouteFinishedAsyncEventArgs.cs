/*
 * Event data holding one string Message, stored as given with no validation.
 */
using System;

namespace DalmeTo
{
    public class CallRouteFinishedAsyncEventArgs : EventArgs
    {
        public string Message { get; set; }

        public CallRouteFinishedAsyncEventArgs(string message)
        {
            Message = message;
        }
    }
}
