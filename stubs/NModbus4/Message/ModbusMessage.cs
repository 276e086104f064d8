// Stand-in for NModbus4 (namespace Modbus.Message): building request PDUs and reading response PDUs.
namespace Modbus.Message;

/// <summary>
/// Protocol data units (function code + data, without address and checksum) of the
/// functions the masters use: 1-4 reads, 5/6 single writes, 15/16 multiple writes.
/// </summary>
public static class ModbusMessage
{
    public const byte ReadCoils = 1, ReadInputs = 2, ReadHoldingRegisters = 3, ReadInputRegisters = 4,
        WriteSingleCoil = 5, WriteSingleRegister = 6, WriteMultipleCoils = 15, WriteMultipleRegisters = 16;

    public static byte[] ReadRequest(byte function, ushort startAddress, ushort count)
    {
        int max = function <= ReadInputs ? 2000 : 125;
        if (count < 1 || count > max)
            throw new ArgumentOutOfRangeException(nameof(count), $"Function {function} reads 1..{max} points, not {count}.");
        return new[] { function, Hi(startAddress), Lo(startAddress), Hi(count), Lo(count) };
    }

    public static byte[] WriteSingleCoilRequest(ushort address, bool value)
        => new[] { WriteSingleCoil, Hi(address), Lo(address), value ? (byte)0xFF : (byte)0, (byte)0 };

    public static byte[] WriteSingleRegisterRequest(ushort address, ushort value)
        => new[] { WriteSingleRegister, Hi(address), Lo(address), Hi(value), Lo(value) };

    public static byte[] WriteMultipleCoilsRequest(ushort startAddress, bool[] data)
    {
        ArgumentNullException.ThrowIfNull(data);
        if (data.Length < 1 || data.Length > 1968)
            throw new ArgumentOutOfRangeException(nameof(data), "1..1968 coils can be written at once.");
        var packed = PackBits(data);
        var pdu = new byte[6 + packed.Length];
        pdu[0] = WriteMultipleCoils;
        pdu[1] = Hi(startAddress); pdu[2] = Lo(startAddress);
        pdu[3] = Hi((ushort)data.Length); pdu[4] = Lo((ushort)data.Length);
        pdu[5] = (byte)packed.Length;
        packed.CopyTo(pdu, 6);
        return pdu;
    }

    public static byte[] WriteMultipleRegistersRequest(ushort startAddress, ushort[] data)
    {
        ArgumentNullException.ThrowIfNull(data);
        if (data.Length < 1 || data.Length > 123)
            throw new ArgumentOutOfRangeException(nameof(data), "1..123 registers can be written at once.");
        var pdu = new byte[6 + data.Length * 2];
        pdu[0] = WriteMultipleRegisters;
        pdu[1] = Hi(startAddress); pdu[2] = Lo(startAddress);
        pdu[3] = Hi((ushort)data.Length); pdu[4] = Lo((ushort)data.Length);
        pdu[5] = (byte)(data.Length * 2);
        for (int i = 0; i < data.Length; i++)
        {
            pdu[6 + i * 2] = Hi(data[i]);
            pdu[7 + i * 2] = Lo(data[i]);
        }
        return pdu;
    }

    /// <summary>Checks a response PDU against its request and throws <see cref="SlaveException"/> for an exception response.</summary>
    public static void CheckResponse(byte slave, byte[] request, byte[] response)
    {
        if (response.Length < 2)
            throw new IOException("Modbus response too short.");
        if (response[0] == (request[0] | 0x80))
            throw new SlaveException(slave, request[0], response[1]);
        if (response[0] != request[0])
            throw new IOException($"Modbus response has function {response[0]}, the request had {request[0]}.");
        if (request[0] <= ReadInputRegisters)
        {
            if (response[1] != response.Length - 2)
                throw new IOException("Modbus response byte count does not match its length.");
        }
        else if (response.Length != 5 || response[1] != request[1] || response[2] != request[2])
            throw new IOException("Modbus write response does not echo the request.");
    }

    /// <summary>Number of bytes that follow the first two bytes (function, first data byte) of a response PDU.</summary>
    public static int RemainingLength(byte function, byte secondByte)
    {
        if ((function & 0x80) != 0) return 0;
        if (function <= ReadInputRegisters) return secondByte;
        return 3;
    }

    public static bool[] Bits(byte[] response, int count)
    {
        var result = new bool[count];
        for (int i = 0; i < count; i++)
            result[i] = (response[2 + i / 8] & (1 << (i % 8))) != 0;
        return result;
    }

    public static ushort[] Registers(byte[] response, int count)
    {
        var result = new ushort[count];
        for (int i = 0; i < count; i++)
            result[i] = (ushort)(response[2 + i * 2] << 8 | response[3 + i * 2]);
        return result;
    }

    static byte[] PackBits(bool[] data)
    {
        var packed = new byte[(data.Length + 7) / 8];
        for (int i = 0; i < data.Length; i++)
            if (data[i]) packed[i / 8] |= (byte)(1 << (i % 8));
        return packed;
    }

    static byte Hi(ushort v) => (byte)(v >> 8);
    static byte Lo(ushort v) => (byte)v;
}
