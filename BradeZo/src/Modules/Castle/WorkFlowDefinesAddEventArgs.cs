/*
 * Event data carrying one added workflow definition, set in the constructor and read-only.
 */
using System;

namespace BradeZo.Modules.Castle
{
    public class WorkFlowDefinesAddEventArgs : EventArgs
    {
        public WorkFlowDefinesAddEventArgs(IWorkFlowDefine added)
        {
            Added = added;
        }

        public IWorkFlowDefine Added { get; }
    }
}
