/*
 * Describes an elevator that owns floors and communication media. GoToFloor, OpenDoor and
 * CloseDoor take commands, and three protocol events of the same kinds carry those requests to
 * subscribers. The Recv methods take in state reported back: the overall status, the current floor
 * and the door state of each floor. Floors are found by name or by floor number, and further
 * events announce floor, user and status changes.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System;

namespace BradeZo.Modules.ElevatorDir
{
    public interface IElevatorType : IPlacementOwner, IDisposable, ISerialize, ICommuOwner, ISimpleSerialize, IResourceOwner
    {
        #region 枚举,结构
        /// <summary>
        /// Overall car state, with values 0 to 7. Status holds it and StatusRecv takes it in.
        /// </summary>
        public enum ElevatorTypeStatusEnum
        {
            /// <summary>
            /// 向上
            /// </summary>
            Up = 0,

            /// <summary>
            /// 向下
            /// </summary>
            Down = 1,

            /// <summary>
            /// 停止
            /// </summary>
            Stopped = 2,

            /// <summary>
            /// 开门
            /// </summary>
            Open = 3,

            /// <summary>
            /// 关门
            /// </summary>
            Close = 4,

            /// <summary>
            /// 开启中
            /// </summary>
            Opening = 5,

            /// <summary>
            /// 关闭中
            /// </summary>
            Closing = 6,

            /// <summary>
            /// 等待开启
            /// </summary>
            OpenWaiting = 7,
        }

        /// <summary>
        /// Door state of one floor. IElevatorFloor.Status and FloorStatusRecv use this type, not
        /// the car-level enum above.
        /// </summary>
        public enum DoorTypeStatusEnum
        {
            /// <summary>
            /// 关闭
            /// </summary>
            Closed = 0,

            /// <summary>
            /// 关闭中
            /// </summary>
            Closing = 1,

            /// <summary>
            /// 开启
            /// </summary>
            Opened = 2,

            /// <summary>
            /// 开启中
            /// </summary>
            Opening = 3,
        }
        #endregion

        #region 事件
        /// <summary>
        /// The delegates are nested in the interface, so outside code names them as
        /// IElevatorType.FloorChangedEventHandler and so on.
        /// </summary>
        public delegate void FloorChangedEventHandler(object sender, FloorChangedEventArgs e);
        public event FloorChangedEventHandler FloorChangedEvent;

        //请求电梯
        public delegate void CallElevatorGoToFloorEventHandler(object sender, CallElevatorGoToFloorEventArgs e);
        public event CallElevatorGoToFloorEventHandler CallElevatorGoToFloorProtocolEvent;
        public delegate void CallElevatorOpenDoorEventHandler(object sender, CallElevatorOpenDoorEventArgs e);
        public event CallElevatorOpenDoorEventHandler CallElevatorOpenDoorProtocolEvent;
        public delegate void CallElevatorCloseDoorEventHandler(object sender, CallElevatorCloseDoorEventArgs e);
        public event CallElevatorCloseDoorEventHandler CallElevatorCloseDoorProtocolEvent;

        //用户的占用
        public delegate void UserChangedEventHandler(object sender, UserChangedEventArgs e);
        public event UserChangedEventHandler UserChangedEvent;

        public delegate void ElevatorStatusChangedEventHandler(object sender, ElevatorStatusChangedEventArgs e);
        public event ElevatorStatusChangedEventHandler ElevatorStatusChangedEvent;

        #endregion

        #region 成员
        string Name { get; set; }
        ElevatorTypeStatusEnum Status { get; set; }
        SafeListObserverable<ICommuMedia> Commus { get; set; }
        SafeListObserverable<IElevatorFloor> Floors { get; set; }
        /// <summary>
        /// There are two indexers: this one finds a floor by name, and the next finds it by its
        /// double floor number.
        /// </summary>
        IElevatorFloor this[string name] { get; }
        IElevatorFloor this[double floorNum] { get; }
        IElevatorFloor CurrentFloor { get; set; }
        /// <summary>
        /// Name and dot are optional and default to an empty string and null.
        /// </summary>
        IElevatorFloor AddFloor(double floorNum, string name = "", DotInfo dot = null);
        bool KeepOpenDoor { get; set; }
        int OpenDoorInterval { get; set; }
        #endregion

        #region 方法
        bool HaveOneSelectted();
        void GoToFloor(double floor);
        /// <summary>
        /// Doors are addressed by the same double floor number that the indexer and GoToFloor use.
        /// autoKeep is false unless it is given.
        /// </summary>
        void OpenDoor(double floor, bool autoKeep = false);
        void CloseDoor(double floor);
        /// <summary>
        /// Inbound side: these five methods receive status reported for the car, for its current
        /// floor and for each floor's door.
        /// </summary>
        void StatusRecv(ElevatorTypeStatusEnum status);
        void CurrentFloorRecv(double floor);
        void FloorDoorOpenedRecv(double floor);
        void FloorDoorClosedRecv(double floor);
        void FloorStatusRecv(double floor, DoorTypeStatusEnum status);
        #endregion
    }
}
