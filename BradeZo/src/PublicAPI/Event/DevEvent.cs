/*
 * Defines the delegate type for system events and the argument object it carries. The argument
 * holds a SystemBehavior value naming what happened. Optionally it also holds a ReceiveDataInfo
 * with the remote and local endpoints and the raw bytes of received data.
 */
using static BradeZo.Core.Enum_Untity;
using static BradeZo.PublicAPI.Event.SystemEventArgs;

namespace BradeZo.PublicAPI.Event
{
    public class DevEvent
    {
        public delegate void SystemEvent(object sender, SystemEventArgs e);
    }
    public class SystemEventArgs
    {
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
        /// <summary>
        /// Only the behavior is set here, so ReceiveInfo stays null unless a sender assigns it
        /// afterwards.
        /// </summary>
        public SystemEventArgs(SystemBehavior _behavior)
        {
            behavior = _behavior;
        }


        SystemBehavior behavior;
        public SystemBehavior Behavior
        {
            get => behavior; set => behavior = value;
        }
        ReceiveDataInfo receiveInfo;
        public ReceiveDataInfo ReceiveInfo { get => receiveInfo; set => receiveInfo = value; }

        /// <summary>
        /// Plain holder with no checks; ReceiveData may be null or empty as the sender leaves it.
        /// </summary>
        public class ReceiveDataInfo
        {
            public string ReceiveIp { get; set; }
            public int ReceivePort { get; set; }
            public string LocalIp { get; set; }
            public int LocalPort { get; set; }
            public byte[] ReceiveData { get; set; }
        }
    }
}
