/*
 * One simulated elevator floor. It holds the modelled floor it stands for, its door status, and
 * the time a door opening or closing costs.
 */
using BradeZo.Model.Interface;
using BradeZo.Modules.ElevatorDir;

namespace BradeZo.Model.Simulator
{
    public interface IFloorVirtual
    {
        IElevatorFloor SimTarget { get; set; }

        double DoorOpenCloseTimeCost { get; set; }
        /// <summary>
        /// 该楼层的门状态
        /// </summary>
        DoorStatusEnum DoorStatus { get; set; }
    }
}
