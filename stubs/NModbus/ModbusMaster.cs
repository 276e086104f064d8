// Stand-in for the NModbus library (namespace NModbus): a master bound to one slave, as
// Model/API.3.3.cs calls it (reads and writes without a slave address, and a connection
// status). It hands the requests to an NModbus4 stand-in master.
using System.Net.Sockets;
using Modbus.IO;

namespace NModbus;

/// <summary>A Modbus master talking to one slave; <see cref="ConnectStatus"/> turns false when a request fails on the link.</summary>
public interface IModbusMaster : IDisposable
{
    ModbusTransport Transport { get; }
    bool ConnectStatus { get; }
    ushort[] ReadHoldingRegisters(ushort startAddress, ushort numberOfPoints);
    void WriteMultipleRegisters(ushort startAddress, ushort[] data);
}

public class ModbusMaster : IModbusMaster
{
    readonly Modbus.Device.IModbusMaster master;
    readonly byte slaveAddress;

    public ModbusMaster(Modbus.Device.IModbusMaster master, byte slaveAddress)
    {
        this.master = master;
        this.slaveAddress = slaveAddress;
    }

    public ModbusTransport Transport => master.Transport;
    public bool ConnectStatus { get; private set; } = true;

    public ushort[] ReadHoldingRegisters(ushort startAddress, ushort numberOfPoints)
        => Run(() => master.ReadHoldingRegisters(slaveAddress, startAddress, numberOfPoints));

    public void WriteMultipleRegisters(ushort startAddress, ushort[] data)
        => Run(() => { master.WriteMultipleRegisters(slaveAddress, startAddress, data); return true; });

    T Run<T>(Func<T> request)
    {
        try
        {
            var result = request();
            ConnectStatus = true;
            return result;
        }
        catch (Exception e) when (e is IOException or TimeoutException or SocketException or ObjectDisposedException)
        {
            ConnectStatus = false;
            throw;
        }
    }

    public void Dispose() => master.Dispose();
}
