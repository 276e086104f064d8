/*
 * Delegate and event-argument types for AgvStruct's events: a restriction query answered with a
 * bool for a named restriction and decision info, a notice carrying a created decision, and an
 * empty task-finished notice.
 */
using System;
using DalmeTo.Core;

namespace DalmeTo
{
    public delegate bool DecisionRestrictionEventHandler(IAgv agv, DecisionRestrictionEventArgs e);

    public class DecisionRestrictionEventArgs : EventArgs
    {
        public string RestrictionName { get; set; }

        public IBaseInfo DecisionInfo { get; set; }
    }

    public delegate void CreateDecisionEventHandler(IAgv agv, CreateDecisionEventArgs e);

    public class CreateDecisionEventArgs : EventArgs
    {
        public IDecision CurrentDecision { get; set; }
    }

    public delegate void TaskFinishedEventHandler(IAgv agv, TaskFinishedEventArgs e);

    public class TaskFinishedEventArgs : EventArgs
    {
    }
}
