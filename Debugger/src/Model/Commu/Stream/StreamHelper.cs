/*
 * Finds local ports not in use by TCP or UDP, judged from the system's current connection and
 * listener tables.
 */
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.Net.NetworkInformation;
namespace Debugger.Model.Commu.Stream
{
    /// <summary>
    /// 流帮助类
    /// </summary>
    public static class StreamHelper
    {
        /// <summary>
        /// 代表用来初始化仿真器的客户端端口
        /// </summary>
        internal static int SimulatorPortCnt { get; set; } = 0;

        /// <summary>
        /// 获取一个有效的空闲端口
        /// </summary>
        /// <returns></returns>
        public static int GetValidFreePort()
        {
            while (true)
            {
                // Probes upward from 12345 using the static SimulatorPortCnt, which is not reset,
                // so each call resumes after the last port probed: a first call returns 12345 if
                // free and leaves the counter at 1, and the next call starts at 12346.
                var tPort = 12345 + SimulatorPortCnt;

                if (DetectPort(tPort))
                {
                    SimulatorPortCnt++;
                    return tPort;
                }

                SimulatorPortCnt++;
                // The limit 53190 makes port 65535 (12345 + 53190) the last one probed before
                // giving up with -1.
                if (SimulatorPortCnt > (65535 - 12345))
                    break;
            }

            return -1;
        }

        /// <summary>
        /// 探测端口
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool DetectPort(int port)
        {
            // A port counts as in use if it appears as the local port of any active TCP
            // connection, TCP listener or UDP listener, on any local address; the result is a
            // snapshot of those tables.
            IPGlobalProperties iproperties = IPGlobalProperties.GetIPGlobalProperties();

            var activeTcpConnections = iproperties.GetActiveTcpConnections();
            foreach (TcpConnectionInformation tcpConnection in activeTcpConnections)
            {
                if (tcpConnection.LocalEndPoint.Port == port)
                {
                    return false;
                }
            }

            IPEndPoint[] tcpListeners = iproperties.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in tcpListeners)
            {
                if (endPoint.Port == port)
                {
                    return false;
                }
            }

            var udpListeners = iproperties.GetActiveUdpListeners();
            foreach (IPEndPoint endPoint in udpListeners)
            {
                if (endPoint.Port == port)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
