// Stand-in for the S7.Net library (Siemens S7 PLC protocol). A PLC is a device and the
// protocol is not rebuilt here: this Plc never connects. Open/OpenAsync throw a
// PlcException and IsConnected stays false, which is what the shell checks before it reads
// or writes; Read/Write throw a PlcException as they would without a connection.
namespace S7.Net;

/// <summary>The CPU families the shell names.</summary>
public enum PlcCpuType
{
    S7200,
    S7200Smart,
    S71200,
    S71500,
}

/// <summary>The memory area of a read or write.</summary>
public enum DataType
{
    Input,
    Output,
    Memory,
    DataBlock,
}

/// <summary>The type of the values read.</summary>
public enum VarType
{
    Bit,
    Byte,
    Word,
    DWord,
    Int,
    DInt,
    Real,
    String,
}

public class PlcException : Exception
{
    public PlcException(string message) : base(message) { }
}

/// <summary>A connection to one PLC, identified by CPU type, address, rack and slot.</summary>
public class Plc
{
    public Plc(PlcCpuType cpu, string ip, short rack, short slot)
    {
        CPU = cpu;
        IP = ip;
        Rack = rack;
        Slot = slot;
    }

    public PlcCpuType CPU { get; }
    public string IP { get; }
    public short Rack { get; }
    public short Slot { get; }

    /// <summary>Always false: the stand-in has no S7 protocol.</summary>
    public bool IsConnected => false;

    public void Open() => throw NotConnected("open");

    public Task OpenAsync() => Task.FromException(NotConnected("open"));

    public void Close() { }

    public object Read(string variable) => throw NotConnected("read " + variable + " from");

    public object Read(DataType dataType, int db, int startByteAdr, VarType varType, int varCount)
        => throw NotConnected($"read {varCount} {varType} at {dataType} {db}.{startByteAdr} from");

    public void Write(string variable, object value) => throw NotConnected("write " + variable + " to");

    public void Write(DataType dataType, int db, int startByteAdr, object value)
        => throw NotConnected($"write {dataType} {db}.{startByteAdr} to");

    PlcException NotConnected(string what)
        => new($"Cannot {what} the PLC at {IP} (rack {Rack}, slot {Slot}): this build has only a stand-in for S7.Net, which never connects.");
}
