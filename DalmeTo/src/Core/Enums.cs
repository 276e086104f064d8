namespace DalmeTo
{
    /// <summary>
    /// How a restriction acts on a decision; travels as its integer value (Restriction.Serialize).
    /// </summary>
    public enum RestrictionModeType
    {
        AffectBothIngoingAndOutgoing,
        ChangeValue,
        KeepAngle,
        PositiveChangeValue,
        SetRevert,
        StrongCut
    }

    /// <summary>
    /// Where a restriction was found for a decision: on the path, its entry or its exit station.
    /// </summary>
    public enum ModeType
    {
        Path,
        InStation,
        OutStation
    }

    /// <summary>
    /// Which end of a path a station sits on; sent as an int (WithStationInfo.RelationTypeInt).
    /// </summary>
    public enum RelationTypeEnum
    {
        Start = 0,
        Same = 0,
        FromIn = 0,
        Index_0 = 0,
        StartPoint = 0,
        End = 1,
        Opposite = 1,
        ToOut = 1,
        Index_1 = 1,
        EndPoint = 1
    }

    public enum RotateDirectionEnum
    {
        Auto = 0,
        顺时针 = 1,
        逆时针 = 2
    }

    /// <summary>
    /// The end of a path a vehicle enters by.
    /// </summary>
    public enum InFromEnum
    {
        Start = 0,
        FromIn = 0,
        End = 1,
        FromOut = 1
    }

    public enum LetterPriority
    {
        Normal,
        High
    }

    public enum TaskStatusEnum
    {
        Suspend, Running, Pause, Error, Finished
    }

    /// <summary>
    /// Cause of a block reason (BlockReason.Suppose); BlockReason.SupposeStringMapping gives its text.
    /// It crosses to the shell as an integer: NoBlock is 0, the causes follow in SupposeStringMapping's order.
    /// </summary>
    public enum Suppose
    {
        NoBlock,
        KeepDistanceWithTailAgv,
        AreaLocked,
        RouteBlocked,
        StationOccupied,
        SLockBlocked,
        PocketProtect,
        VirtualAreaLocked,
        RouteTemporaryUnavailable,
        SystemStationOccupied,
        VirtualRoute,
        AreaHitLock,
        DesiredStationSplitPath,
        ActiveStationSplitPathByMaxLength,
        ActiveStationSplitPathByMaxCount,
        RotateAreaLocked,
        TrafficControl,
        ManualControl,
        IgnoreWayBreak,
        None,
        CaseBypassStation,
        CrossTrackLimit,
        FinalResPointLock,
        FinalResPointNotRoute
    }
}
