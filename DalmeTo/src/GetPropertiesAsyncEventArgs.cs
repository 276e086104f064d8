/*
 * Holds one string for event handlers, set by the constructor and writable afterwards.
 */
using System;

namespace DalmeTo
{
    public class GetPropertiesAsyncEventArgs : EventArgs
    {
        public string Message { get; set; }

        public GetPropertiesAsyncEventArgs(string message)
        {
            Message = message;
        }
    }
}
