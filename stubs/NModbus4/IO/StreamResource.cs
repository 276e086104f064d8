// Stand-in for NModbus4 (namespace Modbus.IO): the byte channels a Modbus transport talks over.
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace Modbus.IO;

/// <summary>A byte channel: a TCP stream, a connected UDP socket or a serial port.</summary>
public abstract class StreamResource : IDisposable
{
    public abstract int ReadTimeout { get; set; }
    public abstract int WriteTimeout { get; set; }
    public abstract void Write(byte[] buffer);
    /// <summary>Reads at most <paramref name="count"/> bytes; throws <see cref="IOException"/> when the peer has closed.</summary>
    public abstract int Read(byte[] buffer, int offset, int count);
    /// <summary>Drops bytes that arrived before the next request.</summary>
    public virtual void DiscardInBuffer() { }
    public abstract void Dispose();

    /// <summary>Reads exactly <paramref name="count"/> bytes.</summary>
    public byte[] ReadExactly(int count)
    {
        var buffer = new byte[count];
        for (int done = 0; done < count;)
            done += Read(buffer, done, count - done);
        return buffer;
    }

    internal static StreamResource Of(TcpClient client) => new TcpResource(client);
    internal static StreamResource Of(UdpClient client) => new UdpResource(client);
    internal static StreamResource Of(SerialPort port) => new SerialResource(port);

    sealed class TcpResource : StreamResource
    {
        readonly TcpClient client;
        readonly NetworkStream stream;
        public TcpResource(TcpClient client) { this.client = client; stream = client.GetStream(); }
        public override int ReadTimeout { get => stream.ReadTimeout; set => stream.ReadTimeout = value; }
        public override int WriteTimeout { get => stream.WriteTimeout; set => stream.WriteTimeout = value; }
        public override void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);
        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = stream.Read(buffer, offset, count);
            return n > 0 ? n : throw new IOException("The Modbus peer closed the connection.");
        }
        public override void DiscardInBuffer()
        {
            var scratch = new byte[256];
            while (stream.DataAvailable && stream.Read(scratch, 0, scratch.Length) > 0) { }
        }
        public override void Dispose() => client.Dispose();
    }

    /// <summary>Each request and each response is one datagram; reads are served from the last datagram.</summary>
    sealed class UdpResource : StreamResource
    {
        readonly UdpClient client;
        byte[] datagram = Array.Empty<byte>();
        int next;
        public UdpResource(UdpClient client) { this.client = client; }
        public override int ReadTimeout { get => client.Client.ReceiveTimeout; set => client.Client.ReceiveTimeout = value; }
        public override int WriteTimeout { get => client.Client.SendTimeout; set => client.Client.SendTimeout = value; }
        public override void Write(byte[] buffer) => client.Send(buffer, buffer.Length);
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (next >= datagram.Length)
            {
                IPEndPoint from = null;
                try { datagram = client.Receive(ref from); }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
                { throw new TimeoutException("No Modbus response datagram arrived in time.", e); }
                next = 0;
            }
            int n = Math.Min(count, datagram.Length - next);
            Array.Copy(datagram, next, buffer, offset, n);
            next += n;
            return n;
        }
        public override void DiscardInBuffer()
        {
            datagram = Array.Empty<byte>();
            next = 0;
            while (client.Available > 0)
            {
                IPEndPoint from = null;
                client.Receive(ref from);
            }
        }
        public override void Dispose() => client.Dispose();
    }

    sealed class SerialResource : StreamResource
    {
        readonly SerialPort port;
        public SerialResource(SerialPort port) { this.port = port; }
        public override int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }
        public override int WriteTimeout { get => port.WriteTimeout; set => port.WriteTimeout = value; }
        public override void Write(byte[] buffer) => port.Write(buffer, 0, buffer.Length);
        public override int Read(byte[] buffer, int offset, int count) => port.Read(buffer, offset, count);
        public override void DiscardInBuffer() => port.DiscardInBuffer();
        public override void Dispose() => port.Dispose();
    }
}
