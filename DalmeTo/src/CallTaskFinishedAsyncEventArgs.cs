/*
 * Passes one string to event handlers through Message, assigned directly by the constructor.
 */
using System;

namespace DalmeTo
{
    public class CallTaskFinishedAsyncEventArgs : EventArgs
    {
        public string Message { get; set; }

        public CallTaskFinishedAsyncEventArgs(string message)
        {
            Message = message;
        }
    }
}
