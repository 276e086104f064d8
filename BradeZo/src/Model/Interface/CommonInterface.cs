/*
 * Event argument types for the navigation, route map, PBS, task, restriction and protocol parts of
 * the model. Each is a small EventArgs subclass that carries the values a raiser passes to its
 * handlers. Constructors copy their parameters straight into public settable properties, so a
 * handler can still change them after the event is built, and no type checks for null. NeedStop,
 * IsLock, Online, Offline and ReloadProtocol carry no data and only signal that the event
 * happened. Routing, DecisionRestriction and CreateDecision have empty constructors, so their
 * properties must be filled by object initializers.
 */
using BradeZo.Items;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BradeZo.Model.Interface
{
    #region IAGV
    /// <summary>
    /// Prev and Current are stored as given, null included. Decision is not set by the constructor
    /// and stays null until someone assigns it.
    /// </summary>
    public class EnterNewRouteEventArgs : EventArgs
    {
        public IRouteItem Prev { get; set; }
        public IRouteItem Current { get; set; }
        public Decision Decision { get; set; }
        public EnterNewRouteEventArgs(IRouteItem prev, IRouteItem current)
        {
            Prev = prev;
            Current = current;
        }
    }
    #endregion

    public class ChangeSpeedEventArgs : EventArgs
    {
        public double Prev { get; set; }
        public double Current { get; set; }
        public ChangeSpeedEventArgs(double prev, double current)
        {
            Prev = prev;
            Current = current;
        }
    }
    public class DoActionEventArgs : EventArgs
    {
        public string ActionName { get; set; }
        /// <summary>
        /// The null initializer is always overwritten by the only constructor, so Infos ends up as
        /// whatever the caller passed.
        /// </summary>
        public IRunTimeInfoCollection Infos { get; set; } = null;
        public DoActionEventArgs(string actionName, IRunTimeInfoCollection infos)
        {
            ActionName = actionName;
            Infos = infos;
        }
    }

    #region IRoute
    public class GetNewRoutesEventArgs : EventArgs
    {
        public IRoute Route { get; set; }
        public GetNewRoutesEventArgs(IRoute route)
        {
            Route = route;
        }
    }
    #endregion

    /// <summary>
    /// Three constructors cover a system error alone, a general error type alone, or both. When
    /// Message is omitted it is an empty string, never null.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorTypeEnum Type { get; set; }
        public SystemErrorEnum SystemError { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Fixes Type to ErrorTypeEnum.System, since the caller names only the system error.
        /// </summary>
        public ErrorEventArgs(SystemErrorEnum systemError, string message = "")
        {
            Type = ErrorTypeEnum.System;
            SystemError = systemError;
            Message = message;
        }
        /// <summary>
        /// SystemError is left at its enum default here, so it carries no value from the caller.
        /// </summary>
        public ErrorEventArgs(ErrorTypeEnum type, string message = "")
        {
            Type = type;
            Message = message;
        }
        public ErrorEventArgs(ErrorTypeEnum type, SystemErrorEnum systemError, string message = "")
        {
            Type = type;
            SystemError = systemError;
            Message = message;
        }

    }
    #region IRouteMap
    public class RouteFinishedEventArgs : EventArgs
    {
        public IRoute Route { get; set; }
        public bool Success { get; set; }
        public IRouteItem NextRouteItem { get; set; }
        /// <summary>
        /// The parameter order (success, route, next item) differs from the property order, so
        /// positional callers must follow this signature.
        /// </summary>
        public RouteFinishedEventArgs(bool success, IRoute route, IRouteItem nextRouteItem)
        {
            Success = success;
            Route = route;
            NextRouteItem = nextRouteItem;
        }
    }

    public class GetNewMarkIdEventArgs : EventArgs
    {
        public string MarkId { get; set; }
        public GetNewMarkIdEventArgs(string markId)
        {
            MarkId = markId;
        }
    }

    public class NeedStopEventArgs : EventArgs
    {
        public NeedStopEventArgs() { }
    }

    #endregion
    #region PBS 

    public class PBSDetectEventArgs : EventArgs
    {
        public PBSStatusEnum PbsStatus { get; set; }
        public PBSDetectEventArgs(PBSStatusEnum status)
        {
            PbsStatus = status;
        }
    }
    public class IsLockEventArgs : EventArgs
    {

        public IsLockEventArgs()
        {
        }
    }
    #endregion

    public class OnlineEventArgs : EventArgs
    {
        public OnlineEventArgs()
        {
        }
    }
    public class OfflineEventArgs : EventArgs
    {
        public OfflineEventArgs()
        {
        }
    }

    #region ITask

    public class TaskFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// The reason type is the enum nested in TaskEntity.TaskFinishedEventArgs. That is a
        /// different class from this one, even though the names match.
        /// </summary>
        public TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum FinishedReason { get; set; }
        public ITaskEntity Task { get; set; }
        public TaskFinishedEventArgs(ITaskEntity task, TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum reason)
        {
            Task = task;
            FinishedReason = reason;
        }
    }
    public class TaskAddedEventArgs : EventArgs
    {
        public ITaskEntity Task { get; set; }
        public TaskAddedEventArgs(ITaskEntity task)
        {
            Task = task;
        }
    }
    public class TaskErrorEventArgs : EventArgs
    {
        public ITaskEntity Task { get; set; }
        public TaskErrorEventArgs(ITaskEntity task)
        {
            Task = task;
        }
    }
    public class TaskRemovedEventArgs : EventArgs
    {
        public ITaskEntity Task { get; set; }
        public TaskRemovedEventArgs(ITaskEntity task)
        {
            Task = task;
        }
    }

    #endregion

    /// <summary>
    /// All five properties are set by the raiser through an initializer. If not set, they stay null
    /// or 0.0.
    /// </summary>
    public class RoutingEventArgs : EventArgs
    {
        public string MarkPrev { get; set; }
        public string MarkCur { get; set; }
        public IPathDir CurPath { get; set; }
        public IPathDir PrevPath { get; set; }
        public double InputAgvAngle { get; set; }
        public RoutingEventArgs()
        {
        }
    }

    #region Restriction
    public class DecisionRestrictionEventArgs : EventArgs
    {
        public Decision.BaseInfo DecisionInfo { get; set; }
        public string RestrictionName { get; set; }
        public DecisionRestrictionEventArgs()
        {
        }
    }
    #endregion

    #region 當協議更新時觸發 重載
    public class ReloadProtocolEventArgs : EventArgs
    {
        public ReloadProtocolEventArgs()
        {
        }
    }
    #endregion


    public class DynamicDetectAreaLockEventArgs : EventArgs
    {
        public List<IAgv> CollisionAgvs { get; set; }
        /// <summary>
        /// Keeps the caller's list reference rather than a copy, so later changes to that list show
        /// through CollisionAgvs.
        /// </summary>
        public DynamicDetectAreaLockEventArgs(List<IAgv> collisionAgvs)
        {
            CollisionAgvs = collisionAgvs;
        }
    }

    public class CreateDecisionEventArgs : EventArgs
    {
        /// <summary>
        /// CurrentDecision starts null because the constructor sets nothing.
        /// </summary>
        public Decision CurrentDecision { get; set; }
        public CreateDecisionEventArgs()
        {
        }
    }
}
