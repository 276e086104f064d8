/*
 * Finds local ports that no TCP connection, TCP listener or UDP listener is using, trying
 * candidates upward from 12345.
 */
using BradeZo.Model.Commu.Low;
using System.Net;
using System.Net.NetworkInformation;

namespace BradeZo.Model.Commu.Stream
{
    public static class StreamHelper
    {
        /// <summary>
        /// Offset from 12345 of the next candidate port. It persists across calls, so each call
        /// resumes after the ports already tried or returned.
        /// </summary>
        internal static int SimulatorPortCnt { set; get; }

        public static int GetValidFreePort()
        {

            while (true)
            {
                var port = 12345 + SimulatorPortCnt;
                // For example, with the offset at 0 and port 12345 busy, 12346 is returned and the
                // offset becomes 2.
                if (DetectPort(port))
                {
                    SimulatorPortCnt++;
                    return port;
                }
                SimulatorPortCnt++;
                // Once the offset passes 65535 − 12345, the scan stops and -1 is returned.
                if (SimulatorPortCnt > 65535 - 12345)
                {
                    break;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns true when the port appears in none of the three snapshots. The port can still be
        /// taken between this check and its use.
        /// </summary>
        public static bool DetectPort(int port)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            TcpConnectionInformation[] tcpConnectionInformations = ipGlobalProperties.GetActiveTcpConnections();

            foreach (TcpConnectionInformation x in tcpConnectionInformations)
            {
                if (x.LocalEndPoint.Port == port)
                {
                    return false;
                }
            }

            // 活动的TCP监听端口

            IPEndPoint[] tcpListenPorts = ipGlobalProperties.GetActiveTcpListeners();

            foreach (IPEndPoint x in tcpListenPorts)
            {
                if (x.Port == port)
                {
                    return false;
                }
            }

            // 活动的UDP监听端口

            IPEndPoint[] udpListenPorts = ipGlobalProperties.GetActiveUdpListeners();

            foreach (IPEndPoint x in udpListenPorts)
            {
                if (x.Port == port)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
