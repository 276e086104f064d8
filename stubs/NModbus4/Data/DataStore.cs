// Stand-in for NModbus4 (namespace Modbus.Data): the four register tables a slave serves.
namespace Modbus.Data;

/// <summary>Coils, discrete inputs, holding registers and input registers, 65536 entries each, addressed from 0.</summary>
public class DataStore
{
    public ModbusDataCollection<bool> CoilsData { get; } = new();
    public ModbusDataCollection<bool> DiscreteInputsData { get; } = new();
    public ModbusDataCollection<ushort> HoldingRegistersData { get; } = new();
    public ModbusDataCollection<ushort> InputRegistersData { get; } = new();
}

/// <summary>One register table. Reads and writes are atomic with respect to each other.</summary>
public class ModbusDataCollection<T>
{
    public const int Size = 65536;
    readonly T[] values = new T[Size];

    /// <summary>Returns <paramref name="count"/> values from <paramref name="startAddress"/> on.</summary>
    public T[] Read(ushort startAddress, int count)
    {
        Check(startAddress, count);
        var result = new T[count];
        lock (values)
            Array.Copy(values, startAddress, result, 0, count);
        return result;
    }

    /// <summary>Stores <paramref name="data"/> from <paramref name="startAddress"/> on.</summary>
    public void Write(ushort startAddress, T[] data)
    {
        ArgumentNullException.ThrowIfNull(data);
        Check(startAddress, data.Length);
        lock (values)
            Array.Copy(data, 0, values, startAddress, data.Length);
    }

    static void Check(int start, int count)
    {
        if (count < 0 || start + count > Size)
            throw new ArgumentOutOfRangeException(nameof(count), $"Addresses {start}..{start + count - 1} lie outside 0..{Size - 1}.");
    }
}
