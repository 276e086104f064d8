
/*
 * Shared enums for action kinds, branch choice, control area types, travel direction, routing rule
 * and task end reason.
 */
namespace DalmeTo
{


    public enum ActionMode
    {
        Go, //移动
        Rotate,//转向
        PalletRotate,//货叉转动
        Waiting,//等待
        Action,//动作
        /// <summary>
        /// Each alias shares its target's number, for example ACTION2 = Rotate = 1, so the two are
        /// interchangeable and ToString on such a value may return either name.
        /// </summary>
        Move = Go, Wait = Waiting, DoSomething = Action, Pallet = PalletRotate, ACTION2 = Rotate
    };



    public enum BranchMode { Unknown, MaybeLeft, MaybeMiddle, MaybeRight, None = Unknown, Left = MaybeLeft, BranchLeft = MaybeLeft, Center = MaybeMiddle, Through = MaybeMiddle, BranchRight = MaybeRight };


    public enum ControlAreaTypeEnum
    {
        Normal, Collision, Parking,
        车辆导航控制 = Normal
    }

    public enum DirectionEnum
    {
        Both,
        StartToEnd,
        EndToStart,
        /// <summary>
        /// IN and Positive both equal 1, and OUT and Negative both equal 2, matching StartToEnd and
        /// EndToStart.
        /// </summary>
        BOTH = Both, Positive = StartToEnd, IN = StartToEnd, Negative = EndToStart, OUT = EndToStart
    }

    public enum GoToRule
    {
        HighestEfficiency,
        ShortestDistance,
        MustReach
    }

    /// <summary>
    /// 任务结束原因
    /// </summary>
    public enum FinishedReasonEnum
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown,
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        /// <summary>
        /// 错误
        /// </summary>
        Error,
        /// <summary>
        /// 主动结束
        /// </summary>
        Kill,
        /// <summary>
        /// Arrived is 1 like Success, and Killed is 3 like Kill.
        /// </summary>
        Killed = Kill, Arrived = Success
    }
}
