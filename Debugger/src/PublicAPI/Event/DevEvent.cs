/*
 * Declares a handler signature for system notifications and the argument object passed to it. Each
 * argument carries one behavior value, set in the constructor and reassignable afterwards. It can
 * also carry a ReceiveDataInfo describing both endpoints and the bytes of a received message,
 * which stays null unless assigned.
 */
using Debugger.Core.Enum_Untity;

namespace Debugger.PublicAPI.Event
{
    public class DevEvent
    {
        public DevEvent() { }

        /// <summary>
        /// Nested inside DevEvent, so subscribers refer to it as DevEvent.SystemEvent; DevEvent
        /// itself holds no state.
        /// </summary>
        public delegate void SystemEvent(object sender, SystemEventArgs e);
    }

    public class SystemEventArgs
    {
        public SystemEventArgs(SystemBehavior _behavior)
        {
            behavior = _behavior;
        }

        /// <summary>
        /// Null after construction and filled only through the setter, so handlers must check it
        /// before reading endpoint fields.
        /// </summary>
        private ReceiveDataInfo receiveInfo;

        public ReceiveDataInfo ReceiveInfo
        {
            get { return receiveInfo; }
            set { receiveInfo = value; }
        }

        public class ReceiveDataInfo
        {
            /// <summary>
            /// 接收端ip地址
            /// </summary>
            public string ReceiveIp { get; set; }

            /// <summary>
            /// 接收端端口号
            /// </summary>
            public int ReceivePort { get; set; }

            /// <summary>
            /// 本地ip
            /// </summary>
            public string LocalIp { get; set; }

            /// <summary>
            /// 本地端口
            /// </summary>
            public int LocalPort { get; set; }

            /// <summary>
            /// 接收的数据
            /// </summary>
            public byte[] ReceiveData { get; set; }
        }

        /// <summary>
        /// Each member carries a display label through DescriptionUserDefine.
        /// </summary>
        public enum SystemBehavior
        {
            [DescriptionUserDefine("打开项目")]
            OpenProject,

            [DescriptionUserDefine("开始仿真")]
            StartSim,

            [DescriptionUserDefine("即将关闭")]
            Closing,

            [DescriptionUserDefine("按键采集")]
            KeyBoardPress,

            [DescriptionUserDefine("未知对端通讯数据")]
            UnknownReceive
        }

        private SystemBehavior behavior;

        public SystemBehavior Behavior
        {
            get { return behavior; }
            set { behavior = value; }
        }
    }
}
