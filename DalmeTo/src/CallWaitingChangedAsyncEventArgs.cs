/*
 * Event payload of a single string; any handler holding it can replace Message later.
 */
using System;

namespace DalmeTo
{
    public class CallWaitingChangedAsyncEventArgs : EventArgs
    {
        public string Message { get; set; }

        public CallWaitingChangedAsyncEventArgs(string message)
        {
            Message = message;
        }
    }
}
