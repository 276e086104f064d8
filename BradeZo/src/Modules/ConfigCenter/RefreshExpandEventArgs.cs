/*
 * Event argument that carries no data, only signalling that an expand refresh is requested.
 */
using System;

namespace BradeZo.Modules.ConfigCenter
{
    public class RefreshExpandEventArgs : EventArgs
    {
        public RefreshExpandEventArgs()
        {
        }
    }
}
