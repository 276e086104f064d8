// Stand-in for NModbus4 (namespace Modbus.Device): the Modbus masters the shell creates.
using System.IO.Ports;
using System.Net.Sockets;
using Modbus.IO;
using Modbus.Message;

namespace Modbus.Device;

/// <summary>A Modbus master: reads and writes the tables of a slave over its transport.</summary>
public interface IModbusMaster : IDisposable
{
    /// <summary>
    /// NModbus4's IModbusMaster also has ReadWriteMultipleRegisters and ExecuteCustomMessage; this
    /// stub lacks them, so code that calls them will not build against it.
    /// </summary>
    ModbusTransport Transport { get; }
    bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
    void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
    void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);
    void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    Task WriteSingleCoilAsync(byte slaveAddress, ushort coilAddress, bool value);
    Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value);
    Task WriteMultipleCoilsAsync(byte slaveAddress, ushort startAddress, bool[] data);
    Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data);
}

public abstract class ModbusMaster : IModbusMaster
{
    protected ModbusMaster(ModbusTransport transport) { Transport = transport; }

    public ModbusTransport Transport { get; }

    public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        => ReadBits(ModbusMessage.ReadCoils, slaveAddress, startAddress, numberOfPoints);

    public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        => ReadBits(ModbusMessage.ReadInputs, slaveAddress, startAddress, numberOfPoints);

    public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        => ReadRegisters(ModbusMessage.ReadHoldingRegisters, slaveAddress, startAddress, numberOfPoints);

    public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        => ReadRegisters(ModbusMessage.ReadInputRegisters, slaveAddress, startAddress, numberOfPoints);

    public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        => Transport.UnicastMessage(slaveAddress, ModbusMessage.WriteSingleCoilRequest(coilAddress, value));

    public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        => Transport.UnicastMessage(slaveAddress, ModbusMessage.WriteSingleRegisterRequest(registerAddress, value));

    public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        => Transport.UnicastMessage(slaveAddress, ModbusMessage.WriteMultipleCoilsRequest(startAddress, data));

    public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        => Transport.UnicastMessage(slaveAddress, ModbusMessage.WriteMultipleRegistersRequest(startAddress, data));

    public Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        => Task.Run(() => ReadCoils(slaveAddress, startAddress, numberOfPoints));

    public Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        => Task.Run(() => ReadInputs(slaveAddress, startAddress, numberOfPoints));

    public Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        => Task.Run(() => ReadHoldingRegisters(slaveAddress, startAddress, numberOfPoints));

    public Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        => Task.Run(() => ReadInputRegisters(slaveAddress, startAddress, numberOfPoints));

    public Task WriteSingleCoilAsync(byte slaveAddress, ushort coilAddress, bool value)
        => Task.Run(() => WriteSingleCoil(slaveAddress, coilAddress, value));

    public Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value)
        => Task.Run(() => WriteSingleRegister(slaveAddress, registerAddress, value));

    public Task WriteMultipleCoilsAsync(byte slaveAddress, ushort startAddress, bool[] data)
        => Task.Run(() => WriteMultipleCoils(slaveAddress, startAddress, data));

    public Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data)
        => Task.Run(() => WriteMultipleRegisters(slaveAddress, startAddress, data));

    bool[] ReadBits(byte function, byte slave, ushort start, ushort count)
        => ModbusMessage.Bits(Transport.UnicastMessage(slave, ModbusMessage.ReadRequest(function, start, count)), count);

    ushort[] ReadRegisters(byte function, byte slave, ushort start, ushort count)
        => ModbusMessage.Registers(Transport.UnicastMessage(slave, ModbusMessage.ReadRequest(function, start, count)), count);

    public void Dispose() => Transport.Dispose();
}

/// <summary>Modbus TCP framing (MBAP header) over a TCP stream, UDP datagrams or a serial line.</summary>
public class ModbusIpMaster : ModbusMaster
{
    ModbusIpMaster(StreamResource resource) : base(new ModbusIpTransport(resource)) { }

    public static ModbusIpMaster CreateIp(TcpClient tcpClient) => new(StreamResource.Of(tcpClient));
    public static ModbusIpMaster CreateIp(UdpClient udpClient) => new(StreamResource.Of(udpClient));
    public static ModbusIpMaster CreateIp(SerialPort serialPort) => new(StreamResource.Of(serialPort));
}

/// <summary>RTU or ASCII framing over a serial line, a TCP stream or UDP datagrams.</summary>
public class ModbusSerialMaster : ModbusMaster
{
    ModbusSerialMaster(ModbusTransport transport) : base(transport) { }

    public static ModbusSerialMaster CreateRtu(TcpClient tcpClient) => new(new ModbusRtuTransport(StreamResource.Of(tcpClient)));
    public static ModbusSerialMaster CreateRtu(UdpClient udpClient) => new(new ModbusRtuTransport(StreamResource.Of(udpClient)));
    public static ModbusSerialMaster CreateRtu(SerialPort serialPort) => new(new ModbusRtuTransport(StreamResource.Of(serialPort)));
    public static ModbusSerialMaster CreateAscii(TcpClient tcpClient) => new(new ModbusAsciiTransport(StreamResource.Of(tcpClient)));
    public static ModbusSerialMaster CreateAscii(UdpClient udpClient) => new(new ModbusAsciiTransport(StreamResource.Of(udpClient)));
    public static ModbusSerialMaster CreateAscii(SerialPort serialPort) => new(new ModbusAsciiTransport(StreamResource.Of(serialPort)));
}
