/*
 * Wraps a Modbus master from Modbus.Device so callers can talk to one slave unit over TCP, UDP or
 * a serial port, with Modbus TCP, RTU or ASCII framing chosen per link. An Init method stores the
 * link settings and records the transport and framing pair in modBusCommuType. It then calls the
 * matching ReConnect method, which disposes the previous master and link and builds new ones.
 * Modbus TCP framing runs through masterNet, and RTU or ASCII framing through masterSerial. Every
 * read and write checks connectStatus and picks the master by the enum's name. On any exception it
 * clears connectStatus and returns null, false or nothing instead of throwing. Reconnecting is
 * left to the caller, who watches ConnectStatus and calls the ReConnect method again.
 */
using Modbus.Device;
using System;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using static BradeZo.PublicAPI.ModBusCommunication;

namespace BradeZo.PublicAPI
{
    /// <summary>
    /// 支持Net(TCP/UDP)和串口(LIPC,RS232,RS485)
    /// 正常使用状态下发生任何通讯异常，都会通过ConnectStatus标记发起方重连。并且通讯不稳定使用ModBus的读写一定需要做重连机制，加上异步能提高界面流畅。这样处理的好处是客户端不需要处理状态重连和Dispose，KISS
    /// </summary>
    public class ModBusCommunication
    {
        /// <summary>
        /// Guards ReConnectTcp against overlapping attempts: it is set true when an attempt starts
        /// and cleared in every branch of the connect continuation. ReConnectUdp and
        /// ReConnectSerial neither read nor set it.
        /// </summary>
        public bool ReConnectting { get; set; } = false;
        /// <summary>
        /// Each value pairs a framing (TCP, RTU or ASCII) with a transport (NetTcp, NetUdp or
        /// Serial). The read and write methods dispatch on the text of the name, so renamed or
        /// added values must keep the MasterModbusTCP_, MasterModbusRTU_ or MasterModbusASCII_
        /// prefix. NULL matches none of them.
        /// </summary>
        private enum ModBusCommuTypeEnum
        {
            NULL,
            MasterModbusTCP_NetTcp,
            MasterModbusTCP_NetUdp,
            MasterModbusTCP_Serial,
            MasterModbusRTU_NetTcp,
            MasterModbusRTU_NetUdp,
            MasterModbusRTU_Serial,
            MasterModbusASCII_NetTcp,
            MasterModbusASCII_NetUdp,
            MasterModbusASCII_Serial
        }

        #region 私有变量参数

        /// <summary>
        /// Target host and port for the TCP and UDP links. The reconnect methods read these fields
        /// when they build a client, so a change made through the properties takes effect only at
        /// the next reconnect.
        /// </summary>
        private string ipAdress;
        private int port;
        /// <summary>
        /// Local UDP port to bind before connecting. The default -1, or any value not above zero,
        /// leaves the local port to the operating system; only ReConnectUdp reads it.
        /// </summary>
        private int bindPort = -1;

        /// <summary>
        /// Serial settings handed to the SerialPort constructor in ReConnectSerial; like the
        /// network settings, they apply only when a serial reconnect runs.
        /// </summary>
        private string portName;
        private int baudRate;
        private int dataBits;
        private Parity parity;
        private StopBits stopbits;
        /// <summary>
        /// Unit address sent with every request; it defaults to 1 and is overwritten by each Init
        /// method's optional argument, which also defaults to 1.
        /// </summary>
        private byte slaveID = 1;

        /// <summary>
        /// Gate for every read and write: while it is false they skip the device entirely. It is
        /// set true only right after a master is built. It is set false at the start of a TCP
        /// attempt, on a failed UDP or serial reconnect, and whenever a read or write throws.
        /// </summary>
        private bool connectStatus;
        private int reconnectTime = 5000;
        private int disconnectCnt = 0;

        private int timerInterval = 100;//周期，检测串口是否掉
        private System.Timers.Timer timer = null;
        /// <summary>
        /// Written by the Init methods and read by the reconnects and by every read and write; it
        /// stays NULL until an Init method runs.
        /// </summary>
        private ModBusCommuTypeEnum modBusCommuType = ModBusCommuTypeEnum.NULL;
        #endregion

        #region Prop



        public string IpAdress
        {
            get { return ipAdress; }
            set { ipAdress = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        public int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        public int DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }

        public Parity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        public StopBits Stopbits
        {
            get { return stopbits; }
            set { stopbits = value; }
        }

        /// <summary>
        /// Callers poll this after a read or write returns null or false, or after ReConnectTcp, to
        /// decide whether to call a ReConnect method again.
        /// </summary>
        public bool ConnectStatus
        {
            get { return connectStatus; }
            set { connectStatus = value; }
        }
        /// <summary>
        /// Must be set before the UDP Init call or ReConnectUdp for the bind to happen; changing it
        /// later has no effect on an open link.
        /// </summary>
        public int BindPort { get => bindPort; set => bindPort = value; }

        public byte SlaveID { get => slaveID; set => slaveID = value; }

        #endregion

        #region 构造

        public ModBusCommunication()
        {

        }

        /// <summary>
        /// Closes and disposes whichever of the three links exist, plus masterNet, and swallows any
        /// exception they raise so disposal never throws. The class declares no IDisposable, so
        /// this runs only when called by name, not through a using block.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (tcpClient != null)
                {
                    tcpClient.Close();
                    tcpClient.Dispose();
                }
                if (udpClient != null)
                {
                    udpClient.Close();
                    udpClient.Dispose();
                }
                if (serialPort != null)
                {
                    serialPort.Close();
                    serialPort.Dispose();

                }
                if (masterNet != null)
                    masterNet.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Each ReConnect method closes and replaces only its own kind of link. After switching to
        /// another transport, the earlier link stays open until Dispose.
        /// </summary>
        TcpClient tcpClient;
        UdpClient udpClient;
        SerialPort serialPort;
        #endregion

        #region 初始化模式<Client>

        /// <summary>
        /// TestOK
        /// </summary>
        /// <param name="_ipAdress"></param>
        /// <param name="_port"></param>
        public void InitMasterModBusASCII_NetTcp(string _ipAdress, int _port, byte _slaveID = 1)
        {
            // Settings are stored first because ReConnectTcp reads them from the fields, not from
            // arguments.
            this.ipAdress = _ipAdress;
            this.port = _port;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusASCII_NetTcp;
           // The returned task is not awaited, so Init returns before the connection exists;
           // ConnectStatus reads false until the connect continuation succeeds.
           ReConnectTcp();
        }

        /// <summary>
        /// TestOK
        /// </summary>
        /// <param name="_ipAdress"></param>
        /// <param name="_port"></param>
        public void InitMasterModBusASCII_NetUdp(string _ipAdress, int _port, byte _slaveID = 1)
        {
            // Same store-then-reconnect order as the TCP variant, since ReConnectUdp also reads
            // only the fields.
            this.ipAdress = _ipAdress;
            this.port = _port;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusASCII_NetUdp;
            // ReConnectUdp runs synchronously here; its true or false result is dropped, and
            // ConnectStatus carries the outcome instead.
            ReConnectUdp();
        }

        /// <summary>
        /// TestOK
        /// </summary>
        /// <param name="_portName"></param>
        /// <param name="_baudRate"></param>
        /// <param name="_dataBits"></param>
        /// <param name="_parity"></param>
        /// <param name="_stopbits"></param>
        public void InitMasterModBusASCII_SerialPort(string _portName, int _baudRate, byte _slaveID = 1, int _dataBits = 8, Parity _parity = Parity.None,
            StopBits _stopbits = StopBits.One)
        {
            // All serial settings are stored before ReConnectSerial, which passes them to the
            // SerialPort constructor.
            this.portName = _portName;
            this.baudRate = _baudRate;
            this.dataBits = _dataBits;
            this.parity = _parity;
            this.stopbits = _stopbits;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusASCII_Serial;
            // Opening the port happens inside ReConnectSerial, so a missing or busy port leaves
            // ConnectStatus false instead of throwing from this call.
            ReConnectSerial();
        }

        /// <summary>
        /// RTU framing over a TCP stream: same flow as the ASCII TCP variant, but the continuation
        /// builds masterSerial with CreateRtu.
        /// </summary>
        public void InitMasterModBusRTU_NetTcp(string _ipAdress, int _port, byte _slaveID = 1)
        {
            this.ipAdress = _ipAdress;
            this.port = _port;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusRTU_NetTcp;
            ReConnectTcp();
        }

        /// <summary>
        /// RTU framing over UDP: ReConnectUdp builds an RTU master on the connected UdpClient
        /// before this returns.
        /// </summary>
        public void InitMasterModBusRTU_NetUdp(string _ipAdress, int _port, byte _slaveID = 1)
        {
            this.ipAdress = _ipAdress;
            this.port = _port;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusRTU_NetUdp;
            ReConnectUdp();
        }

        /// <summary>
        /// RTU framing over the serial port; data bits, parity and stop bits default to 8, none and
        /// one.
        /// </summary>
        public void InitMasterModBusRTU_SerialPort(string _portName, int _baudRate, byte _slaveID = 1, int _dataBits = 8, Parity _parity = Parity.None,
            StopBits _stopbits = StopBits.One)
        {
            this.portName = _portName;
            this.baudRate = _baudRate;
            this.dataBits = _dataBits;
            this.parity = _parity;
            this.stopbits = _stopbits;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusRTU_Serial;
            ReConnectSerial();
        }

        /// <summary>
        /// Modbus TCP framing over TCP, the only TCP-transport mode whose continuation fills
        /// masterNet.
        /// </summary>
        public void InitMasterModBusTCP_NetTcp(string _ipAdress, int _port, byte _slaveID = 1)
        {
            this.ipAdress = _ipAdress;
            this.port = _port;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusTCP_NetTcp;
            ReConnectTcp();
        }

        /// <summary>
        /// Modbus TCP framing carried in UDP datagrams, built synchronously through ReConnectUdp
        /// into masterNet.
        /// </summary>
        public void InitMasterModBusTCP_NetUdp(string _ipAdress, int _port, byte _slaveID = 1)
        {
            this.ipAdress = _ipAdress;
            this.port = _port;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusTCP_NetUdp;
            ReConnectUdp();
        }

        /// <summary>
        /// Modbus TCP framing over the serial port, which ReConnectSerial puts in masterNet rather
        /// than masterSerial.
        /// </summary>
        public void InitMasterModBusTCP_SerialPort(string _portName, int _baudRate, byte _slaveID = 1, int _dataBits = 8, Parity _parity = Parity.None,
            StopBits _stopbits = StopBits.One)
        {
            this.portName = _portName;
            this.baudRate = _baudRate;
            this.dataBits = _dataBits;
            this.parity = _parity;
            this.stopbits = _stopbits;
            this.slaveID = _slaveID;
            this.modBusCommuType = ModBusCommuTypeEnum.MasterModbusTCP_Serial;
            ReConnectSerial();
        }
        #endregion

        #region 重连Client
        /// <summary>
        /// Replaces the TCP link and master: it disposes both masters and the old client, then
        /// starts a connect whose continuation builds the master matching modBusCommuType. Nothing
        /// inside is awaited, so the returned task completes as soon as the connect is scheduled.
        /// Success shows up later as ConnectStatus true.
        /// </summary>
        public async Task ReConnectTcp()
        {
            // A call made while an attempt is pending returns at once and leaves the pending
            // client alone.
            if (ReConnectting)
                return;
            ReConnectting = true;
            // Both masters are disposed whatever the framing was, before the client they wrap is
            // closed.
            if (masterNet != null)
                masterNet.Dispose();
            if (masterSerial != null)
                masterSerial.Dispose();
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient.Dispose();
            }
            try
            {
               
                // A new TcpClient is built on every attempt, because a closed TcpClient cannot be
                // connected again.
                // Cleared before the connect is scheduled, so the status reads false during the
                // attempt and the continuation sets it true on success.
                connectStatus = false;
                tcpClient = new TcpClient();
                // The continuation runs when ConnectAsync ends, possibly on another thread.
                // connectStatus, ReConnectting and the master fields are therefore written away
                // from the caller's thread. connectResult itself is never observed.
                var connectResult = tcpClient.ConnectAsync(ipAdress, port).ContinueWith(
                    t =>
                    {
                        // A refused, unreachable or timed-out connect only frees the guard;
                        // connectStatus keeps the false value set before the connect.
                        if (t.Exception != null)
                        {
                            ReConnectting = false;
                        }
                        else
                        {
                            if (tcpClient.Client != null) //java服务器没有开启是null
                            {
                                // These bound blocking socket sends and receives to 1.5 s,
                                // separate from the master's own timeouts set below.
                                tcpClient.SendTimeout = 1500; //发送阻塞等待ACK时间
                                tcpClient.ReceiveTimeout = 1500;
                            }
                            else
                            {
                                connectStatus = false;
                                ReConnectting = false;
                                return;
                            }
                            // Framing is chosen here. A type that is not a TCP-transport variant
                            // falls to the last else, which only frees the guard and leaves
                            // connectStatus false.
                            if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusTCP_NetTcp)
                            {
                                masterNet = ModbusIpMaster.CreateIp(tcpClient);
                                // With no retries, a single timeout or bad reply throws straight
                                // to the read or write wrapper, which then clears connectStatus.
                                masterNet.Transport.Retries = 0;   //不重试
                                // The read timeout is copied from Transport so callers can tune it
                                // between reconnects; the write timeout stays fixed at 1500 ms.
                                masterNet.Transport.ReadTimeout = Transport.ReadTimeout;
                                masterNet.Transport.WriteTimeout = 1500;
                                connectStatus = true;
                                ReConnectting = false;
                            }
                            else if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusRTU_NetTcp)
                            {
                                // RTU frames over the TCP stream use masterSerial, which is where
                                // the read and write methods send the MasterModbusRTU_ types.
                                masterSerial = ModbusSerialMaster.CreateRtu(tcpClient);
                                masterSerial.Transport.Retries = 0;   //不重试
                                masterSerial.Transport.ReadTimeout = Transport.ReadTimeout;
                                masterSerial.Transport.WriteTimeout = 1500;
                                connectStatus = true;
                                ReConnectting = false;
                            }
                            else if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusASCII_NetTcp)
                            {
                                // ASCII frames over the TCP stream, also through masterSerial,
                                // with the same no-retry and timeout setup.
                                masterSerial = ModbusSerialMaster.CreateAscii(tcpClient);
                                masterSerial.Transport.Retries = 0;   //不重试
                                masterSerial.Transport.ReadTimeout = Transport.ReadTimeout;
                                masterSerial.Transport.WriteTimeout = 1500;
                                connectStatus = true;
                                ReConnectting = false;
                            }
                            else
                                ReConnectting = false;
                        }
                    });

               

               

            }
            catch
            {}
        }

        /// <summary>
        /// Rebuilds the UDP link and master synchronously and reports the outcome both as the
        /// return value and in connectStatus. A type that is not a UDP variant skips every branch
        /// and ends at false.
        /// </summary>
        public bool ReConnectUdp()
        {
            if (masterNet != null)
                masterNet.Dispose();
            if (masterSerial != null)
                masterSerial.Dispose();
            // The old socket is closed first so a fixed bindPort can be bound again by the new
            // client.
            if (udpClient != null)
            {
                udpClient.Close();
                udpClient.Dispose();
            }
            try
            {
                if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusTCP_NetUdp)
                {
                    udpClient = new UdpClient();
                    // Bind must come before Connect, because Connect binds an OS-chosen local port
                    // and a later Bind would throw. The local port is bound on all local
                    // addresses.
                    if (bindPort > 0)
                        udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, bindPort));
                    // UDP Connect only fixes the default remote endpoint and exchanges no packet,
                    // so a true result does not show that the device answers; the first read or
                    // write is the first real test.
                    udpClient.Connect(ipAdress, port);
                    // CreateIp over UDP keeps Modbus TCP framing in each datagram and fills
                    // masterNet.
                    masterNet = ModbusIpMaster.CreateIp(udpClient);
                    masterNet.Transport.Retries = 0;   //不重试
                    masterNet.Transport.ReadTimeout = Transport.ReadTimeout;
                    masterNet.Transport.WriteTimeout = 1500;
                    connectStatus = true;
                    return true;
                }
                else if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusRTU_NetUdp)
                {
                    udpClient = new UdpClient();
                    if (bindPort > 0)
                        udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, bindPort));
                    udpClient.Connect(ipAdress, port);

                    // RTU frames in UDP datagrams go through masterSerial.
                    masterSerial = ModbusSerialMaster.CreateRtu(udpClient);
                    
                    masterSerial.Transport.Retries = 0;   //不重试
                    masterSerial.Transport.ReadTimeout = Transport.ReadTimeout;
                    masterSerial.Transport.WriteTimeout = 1500;
                    connectStatus = true;
                    return true;
                }
                else if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusASCII_NetUdp)
                {
                    udpClient = new UdpClient();
                    if (bindPort > 0)
                        udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, bindPort));
                    udpClient.Connect(ipAdress, port);

                    // ASCII frames in UDP datagrams, again through masterSerial.
                    masterSerial = ModbusSerialMaster.CreateAscii(udpClient);
                    masterSerial.Transport.Retries = 0;   //不重试
                    masterSerial.Transport.ReadTimeout = Transport.ReadTimeout;
                    masterSerial.Transport.WriteTimeout = 1500;
                    connectStatus = true;
                    return true;
                }
            }
            catch { }
            // Reached after an exception from Bind, Connect or master creation, whose details are
            // discarded, and for a non-UDP type.
            connectStatus = false;
            return false;
        }

        /// <summary>
        /// Rebuilds the serial link the same way ReConnectUdp does: synchronously, with a true or
        /// false result mirrored in connectStatus and no ReConnectting guard.
        /// </summary>
        public bool ReConnectSerial()
        {
            if (masterNet != null)
                masterNet.Dispose();
            if (masterSerial != null)
                masterSerial.Dispose();
            if (serialPort != null)
            {
                serialPort.Close();
                serialPort.Dispose();
            }
            try
            {
                if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusTCP_Serial)
                {
                    // SerialPort takes name, baud rate, parity, data bits and stop bits in that
                    // order, which differs from the Init methods' parameter order.
                    serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopbits);
                    // Open throws when the port does not exist or is already held; that lands in
                    // the catch and yields false.
                    serialPort.Open();
                    // Modbus TCP framing on the serial line still uses masterNet, so the
                    // MasterModbusTCP_ dispatch reaches it.
                    masterNet = ModbusIpMaster.CreateIp(serialPort);
                    masterNet.Transport.Retries = 0;   //不重试
                    masterNet.Transport.ReadTimeout = Transport.ReadTimeout;
                    masterNet.Transport.WriteTimeout = 1500;
                    connectStatus = true;
                    return true;
                }
                else if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusRTU_Serial)
                {
                    serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopbits);
                    serialPort.Open();
                    // RTU framing on the serial line goes to masterSerial.
                    masterSerial = ModbusSerialMaster.CreateRtu(serialPort);
                    masterSerial.Transport.Retries = 0;   //不重试
                    masterSerial.Transport.ReadTimeout = Transport.ReadTimeout;
                    masterSerial.Transport.WriteTimeout = 1500;
                    connectStatus = true;
                    return true;
                }
                else if (modBusCommuType == ModBusCommuTypeEnum.MasterModbusASCII_Serial)
                {
                    serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopbits);
                    serialPort.Open();
                    masterSerial = ModbusSerialMaster.CreateAscii(serialPort);
                    masterSerial.Transport.Retries = 0;   //不重试
                    masterSerial.Transport.ReadTimeout = Transport.ReadTimeout;
                    masterSerial.Transport.WriteTimeout = 1500;
                    connectStatus = true;
                    return true;
                }


            }
            catch { }
            // Reached after any exception from constructing or opening the port or creating the
            // master, and for a non-serial type.
            connectStatus = false;
            return false;
        }
        #endregion

        /// <summary>
        /// masterNet serves every MasterModbusTCP_ type and masterSerial every RTU and ASCII type.
        /// While connectStatus is true, the read and write methods call the one matching
        /// modBusCommuType without a null check.
        /// </summary>
        ModbusIpMaster masterNet;
        ModbusSerialMaster masterSerial;
        /// <summary>
        /// The link's read timeout: there before the first connect finishes (and after it fails),
        /// kept across reconnects, and taken by every master created.
        /// </summary>
        public TransportTimeouts Transport { get; } = new TransportTimeouts();
        /// <summary>
        /// Read timeout in milliseconds, default 1500. A change applies only to masters built by
        /// later reconnects, because each reconnect copies the value when it creates its master.
        /// </summary>
        public class TransportTimeouts { public int ReadTimeout { get; set; } = 1500; }

        #region 通讯发送Client
        /// <summary>
        /// Client
        /// </summary>
        /// <param name="startAdress"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public async Task<bool[]> ReadCoilsAsync(ushort startAdress, ushort number)
        {
            try
            {
                // Returns null when not connected, when the type matches no prefix, or when the
                // call throws. Callers must treat null as failure, not as an empty read.
                if (connectStatus)
                {
                    // Dispatch is by enum name: MasterModbusTCP_NetUdp contains MasterModbusTCP_
                    // and goes to masterNet, while MasterModbusRTU_Serial contains
                    // MasterModbusRTU_ and goes to masterSerial.
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        return await masterNet.ReadCoilsAsync(slaveID, startAdress, number);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        return await masterSerial.ReadCoilsAsync(slaveID, startAdress, number);
                }
            }
            catch (Exception ex)
            {
                // Any exception, a timeout included, marks the link down, so every later call is
                // skipped until a ReConnect method succeeds.
                connectStatus = false;
            }
            return null;
        }
        /// <summary>
        /// Client
        /// </summary>
        /// <param name="startAdress"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public async Task<ushort[]> ReadHoldingRegistersAsync(ushort startAdress, ushort number)
        {
            // Same gate, dispatch and null-on-failure rule as ReadCoilsAsync, returning one ushort
            // per holding register.
            try
            {
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        return await masterNet.ReadHoldingRegistersAsync(slaveID, startAdress, number);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        return await masterSerial.ReadHoldingRegistersAsync(slaveID, startAdress, number);
                }
            }
            catch (Exception ex)
            {
                // The failure clears the gate shared by all reads and writes, not just this kind
                // of request.
                connectStatus = false;
            }
            return null;
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="startAdress"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public async Task<ushort[]> ReadInputRegistersAsync(ushort startAdress, ushort number)
        {
            // Reads the input register table with the same gate, dispatch and null result on
            // failure.
            try
            {
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        return await masterNet.ReadInputRegistersAsync(slaveID, startAdress, number);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        return await masterSerial.ReadInputRegistersAsync(slaveID, startAdress, number);
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
            return null;
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="startAdress"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public async Task<bool[]> ReadInputsAsync(ushort startAdress, ushort number)
        {
            // Reads discrete inputs, one bool per input, with the same null-on-failure rule.
            try
            {
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        return await masterNet.ReadInputsAsync(slaveID, startAdress, number);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        return await masterSerial.ReadInputsAsync(slaveID, startAdress, number);
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
            return null;
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="coilAdress"></param>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        public async Task WriteSingleCoilAsync(ushort coilAdress, bool writeValue)
        {
            try
            {
                // Gives the caller no result: a write skipped because connectStatus is false and a
                // write that failed both end silently, so ConnectStatus must be checked
                // afterwards.
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        await masterNet.WriteSingleCoilAsync(slaveID, coilAdress, writeValue);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        await masterSerial.WriteSingleCoilAsync(slaveID, coilAdress, writeValue);
                }
            }
            catch (Exception ex)
            {
                // A failed write is not retried here; the next call is skipped until a reconnect
                // succeeds.
                connectStatus = false;
            }
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="coilAdress"></param>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        public async Task WriteSingleRegisterAsync(ushort coilAdress, ushort writeValue)
        {
            // Writes one register value at coilAdress; like the other async writes, it neither
            // throws nor reports failure.
            try
            {
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        await masterNet.WriteSingleRegisterAsync(slaveID, coilAdress, writeValue);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        await masterSerial.WriteSingleRegisterAsync(slaveID, coilAdress, writeValue);
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="coilAdress"></param>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        public async Task WriteMultipleCoilsAsync(ushort coilAdress, bool[] writeValue)
        {
            try
            {
                if (connectStatus)
                {
                    // Coils are written from coilAdress onward, one per element of writeValue, in
                    // a single request.
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        await masterNet.WriteMultipleCoilsAsync(slaveID, coilAdress, writeValue);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        await masterSerial.WriteMultipleCoilsAsync(slaveID, coilAdress, writeValue);
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="coilAdress"></param>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        public async Task WriteMultipleRegistersAsync(ushort coilAdress, ushort[] writeValue)
        {
            try
            {
                if (connectStatus)
                {
                    // Registers are written from coilAdress onward, one per element of writeValue,
                    // in a single request.
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        await masterNet.WriteMultipleRegistersAsync(slaveID, coilAdress, writeValue);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        await masterSerial.WriteMultipleRegistersAsync(slaveID, coilAdress, writeValue);
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="startAdress"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool[] ReadCoils(ushort startAdress, ushort number)
        {
            try
            {
                // Blocking twin of ReadCoilsAsync with the same null-on-failure rule; it holds the
                // calling thread for up to the read timeout.
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        return masterNet.ReadCoils(slaveID, startAdress, number);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        return masterSerial.ReadCoils(slaveID, startAdress, number);
                }
            }
            catch (Exception ex)
            {
                // Same handling as the async reads: the link is marked down and null is returned.
                connectStatus = false;
            }
            return null;
        }
        /// <summary>
        /// Client
        /// </summary>
        /// <param name="startAdress"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public ushort[] ReadHoldingRegisters(ushort startAdress, ushort number)
        {
            try
            {
                // Blocking read of holding registers; null means not connected or failed.
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        return masterNet.ReadHoldingRegisters(slaveID, startAdress, number);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        return masterSerial.ReadHoldingRegisters(slaveID, startAdress, number);
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
            return null;
        }
        /// <summary>
        /// Client
        /// </summary>
        /// <param name="startAdress"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public ushort[] ReadInputRegisters(ushort startAdress, ushort number)
        {
            try
            {
                // Blocking read of input registers, with the same gate and null result.
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        return masterNet.ReadInputRegisters(slaveID, startAdress, number);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        return masterSerial.ReadInputRegisters(slaveID, startAdress, number);
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
            return null;
        }
        /// <summary>
        /// Client
        /// </summary>
        /// <param name="startAdress"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool[] ReadInputs(ushort startAdress, ushort number)
        {
            try
            {
                // Blocking read of discrete inputs, with the same gate and null result.
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        return masterNet.ReadInputs(slaveID, startAdress, number);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        return masterSerial.ReadInputs(slaveID, startAdress, number);
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
            return null;
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="coilAdress"></param>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        public bool WriteSingleCoil(ushort coilAdress, bool writeValue)
        {
            try
            {
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        masterNet.WriteSingleCoil(slaveID, coilAdress, writeValue);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        masterSerial.WriteSingleCoil(slaveID, coilAdress, writeValue);
                    // true means the master call returned without an exception; false covers both
                    // a write skipped while disconnected and one that threw.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Clearing the gate here means the next write returns false at once instead of
                // waiting for another timeout.
                connectStatus = false;
            }
            return false;
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="coilAdress"></param>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        public bool WriteSingleRegister(ushort coilAdress, ushort writeValue)
        {
            try
            {
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        masterNet.WriteSingleRegister(slaveID, coilAdress, writeValue);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        masterSerial.WriteSingleRegister(slaveID, coilAdress, writeValue);
                    // Same true and false meaning as WriteSingleCoil, for one register value.
                    return true;
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
            return false;
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="coilAdress"></param>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        public bool WriteMultipleCoils(ushort coilAdress, bool[] writeValue)
        {
            try
            {
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        masterNet.WriteMultipleCoils(slaveID, coilAdress, writeValue);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        masterSerial.WriteMultipleCoils(slaveID, coilAdress, writeValue);
                    // true only after the whole coil array went out in one request without an
                    // exception.
                    return true;
                }
            }
            catch (Exception ex)
            {
                connectStatus = false;
            }
            return false;
        }

        /// <summary>
        /// Client
        /// </summary>
        /// <param name="coilAdress"></param>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        public bool WriteMultipleRegisters(ushort coilAdress, ushort[] writeValue)
        {
            try
            {
                if (connectStatus)
                {
                    if (modBusCommuType.ToString().Contains("MasterModbusTCP_"))
                        masterNet.WriteMultipleRegisters(slaveID, coilAdress, writeValue);
                    else if (modBusCommuType.ToString().Contains("MasterModbusRTU_") || modBusCommuType.ToString().Contains("MasterModbusASCII_"))
                        masterSerial.WriteMultipleRegisters(slaveID, coilAdress, writeValue);
                    // true only after the whole register array went out in one request without an
                    // exception.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The failure clears the shared gate, so later reads return null and writes return
                // false until a ReConnect method succeeds.
                connectStatus = false;
            }
            return false;
        }
        #endregion
    }
}
