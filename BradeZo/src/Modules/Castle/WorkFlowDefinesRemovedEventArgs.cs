/*
 * Event data carrying one removed workflow definition, set in the constructor and read-only.
 */
using System;

namespace BradeZo.Modules.Castle
{
    public class WorkFlowDefinesRemovedEventArgs : EventArgs
    {
        public WorkFlowDefinesRemovedEventArgs(IWorkFlowDefine removed)
        {
            Removed = removed;
        }

        public IWorkFlowDefine Removed { get; }
    }
}
