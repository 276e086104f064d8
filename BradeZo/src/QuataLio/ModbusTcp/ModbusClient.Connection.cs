using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Modbus.Data;

namespace QuataLio.ModbusTcp
{
    /// <summary>
    /// Modbus客户端的连接部分：登记的客户端、地址、超时和本地数据区
    /// </summary>
    public partial class ModbusClient
    {
        /// <summary>
        /// 已登记的客户端
        /// </summary>
        public static List<ModbusClient> ModbusClients { get; } = new List<ModbusClient>();

        public ModbusClient(IPEndPoint endPoint)
        {
            IPEndPoint = endPoint;
            // The list is static and shared, so adding is locked.
            lock (ModbusClients) ModbusClients.Add(this);
        }

        public IPEndPoint IPEndPoint { get; }
        public DataStore DataStore { get; } = new();
        public TcpClient TcpClient { get; private set; }
        public int ConnectTimeout { get; set; } = 2000;
        public int SendTimeout { get; set; } = 2000;
        public int ReceiveTimeout { get; set; } = 2000;

        /// <summary>
        /// 以当前超时重新连接
        /// </summary>
        public bool Connect()
        {
            TcpClient?.Close();
            // Timeouts are copied here, so later changes apply only after the next Connect.
            TcpClient = new TcpClient { SendTimeout = SendTimeout, ReceiveTimeout = ReceiveTimeout };
            // Wait gives false after ConnectTimeout milliseconds but does not cancel the attempt;
            // a refused connection faults the task, so Wait throws.
            return TcpClient.ConnectAsync(IPEndPoint.Address, IPEndPoint.Port).Wait(ConnectTimeout) && TcpClient.Connected;
        }
    }
}
