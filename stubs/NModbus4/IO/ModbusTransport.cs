// Stand-in for NModbus4 (namespace Modbus.IO): Modbus TCP (MBAP), RTU (CRC-16) and ASCII (LRC) framing.
using System.Text;
using Modbus.Message;

namespace Modbus.IO;

/// <summary>Sends one request PDU to a slave and returns its response PDU, retrying on I/O errors.</summary>
public abstract class ModbusTransport : IDisposable
{
    readonly object sync = new();

    protected ModbusTransport(StreamResource resource)
    {
        Resource = resource;
        ReadTimeout = 1000;
        WriteTimeout = 1000;
    }

    protected StreamResource Resource { get; }

    /// <summary>How many times a request is sent again after an I/O error or a timeout.</summary>
    public int Retries { get; set; } = 3;
    public int ReadTimeout { get => Resource.ReadTimeout; set => Resource.ReadTimeout = value; }
    public int WriteTimeout { get => Resource.WriteTimeout; set => Resource.WriteTimeout = value; }

    /// <summary>Runs one request/response exchange; a <see cref="SlaveException"/> is not retried.</summary>
    public byte[] UnicastMessage(byte slave, byte[] requestPdu)
    {
        lock (sync)
        {
            // NModbus4 waits WaitToRetryMilliseconds between attempts; this stub sends the request
            // again at once. With Retries = 3, a request goes out at most four times.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Resource.DiscardInBuffer();
                    Resource.Write(Frame(slave, requestPdu));
                    var response = ReadResponse(slave, requestPdu);
                    ModbusMessage.CheckResponse(slave, requestPdu, response);
                    return response;
                }
                catch (Exception e) when (e is IOException or TimeoutException && attempt < Retries)
                {
                }
            }
        }
    }

    protected abstract byte[] Frame(byte slave, byte[] pdu);
    protected abstract byte[] ReadResponse(byte slave, byte[] requestPdu);

    public void Dispose() => Resource.Dispose();
}

/// <summary>MBAP header (transaction, protocol 0, length, unit) before the PDU; no checksum.</summary>
public class ModbusIpTransport : ModbusTransport
{
    ushort transaction;

    public ModbusIpTransport(StreamResource resource) : base(resource) { }

    protected override byte[] Frame(byte slave, byte[] pdu)
    {
        transaction++;
        var frame = new byte[7 + pdu.Length];
        frame[0] = (byte)(transaction >> 8); frame[1] = (byte)transaction;
        frame[4] = (byte)((pdu.Length + 1) >> 8); frame[5] = (byte)(pdu.Length + 1);
        frame[6] = slave;
        pdu.CopyTo(frame, 7);
        return frame;
    }

    protected override byte[] ReadResponse(byte slave, byte[] requestPdu)
    {
        var header = Resource.ReadExactly(7);
        int length = header[4] << 8 | header[5];
        if (length < 2 || length > 254)
            throw new IOException($"Invalid MBAP length {length}.");
        var pdu = Resource.ReadExactly(length - 1);
        if ((header[0] << 8 | header[1]) != transaction)
            throw new IOException("The Modbus response belongs to another transaction.");
        return pdu;
    }
}

/// <summary>Address byte, PDU and CRC-16 (polynomial 0xA001, low byte first).</summary>
public class ModbusRtuTransport : ModbusTransport
{
    public ModbusRtuTransport(StreamResource resource) : base(resource) { }

    protected override byte[] Frame(byte slave, byte[] pdu)
    {
        var frame = new byte[pdu.Length + 3];
        frame[0] = slave;
        pdu.CopyTo(frame, 1);
        ushort crc = Crc16(frame, frame.Length - 2);
        frame[^2] = (byte)crc;
        frame[^1] = (byte)(crc >> 8);
        return frame;
    }

    protected override byte[] ReadResponse(byte slave, byte[] requestPdu)
    {
        var head = Resource.ReadExactly(3);
        var rest = Resource.ReadExactly(ModbusMessage.RemainingLength(head[1], head[2]) + 2);
        var frame = head.Concat(rest).ToArray();
        ushort crc = Crc16(frame, frame.Length - 2);
        if (frame[^2] != (byte)crc || frame[^1] != (byte)(crc >> 8))
            throw new IOException("Modbus RTU response has a wrong CRC.");
        if (frame[0] != slave)
            throw new IOException($"Modbus RTU response comes from slave {frame[0]}, not {slave}.");
        return frame[1..^2];
    }

    public static ushort Crc16(byte[] data, int length)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < length; i++)
        {
            crc ^= data[i];
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
        }
        return crc;
    }
}

/// <summary>':' + hex of address, PDU and LRC + CR LF.</summary>
public class ModbusAsciiTransport : ModbusTransport
{
    public ModbusAsciiTransport(StreamResource resource) : base(resource) { }

    protected override byte[] Frame(byte slave, byte[] pdu)
    {
        var body = new byte[pdu.Length + 2];
        body[0] = slave;
        pdu.CopyTo(body, 1);
        body[^1] = Lrc(body, body.Length - 1);
        return Encoding.ASCII.GetBytes(":" + Convert.ToHexString(body) + "\r\n");
    }

    protected override byte[] ReadResponse(byte slave, byte[] requestPdu)
    {
        var line = new StringBuilder();
        var one = new byte[1];
        do
        {
            Resource.Read(one, 0, 1);
            if (line.Length > 0 || one[0] == ':') line.Append((char)one[0]);
        } while (!(line.Length > 2 && line[^2] == '\r' && line[^1] == '\n'));
        string hex = line.ToString(1, line.Length - 3);
        if (hex.Length < 6 || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
            throw new IOException("Malformed Modbus ASCII response.");
        var body = Convert.FromHexString(hex);
        if (Lrc(body, body.Length - 1) != body[^1])
            throw new IOException("Modbus ASCII response has a wrong LRC.");
        if (body[0] != slave)
            throw new IOException($"Modbus ASCII response comes from slave {body[0]}, not {slave}.");
        return body[1..^1];
    }

    public static byte Lrc(byte[] data, int length)
    {
        byte sum = 0;
        for (int i = 0; i < length; i++) sum += data[i];
        return (byte)-sum;
    }
}
