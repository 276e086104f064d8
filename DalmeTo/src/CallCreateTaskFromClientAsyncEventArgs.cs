/*
 * Carries one string message as event data; the constructor stores it as given, null included.
 */
using System;

namespace DalmeTo
{
    public class CallCreateTaskFromClientAsyncEventArgs : EventArgs
    {
        public string Message { get; set; }

        public CallCreateTaskFromClientAsyncEventArgs(string message)
        {
            Message = message;
        }
    }
}
