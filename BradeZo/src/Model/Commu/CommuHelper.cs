using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using System.Net;

namespace BradeZo.Model.Commu
{
    /// <summary>
    /// Helpers of the communication channels: the devices bound to a channel, the protocol's event
    /// maps, byte order conversions, the HTTP session, and JSON building.
    /// </summary>
    public static class CommuHelper
    {
        public enum EndianMode
        {
            /// <summary>The first byte is the most significant.</summary>
            BigEndian,
            /// <summary>The first byte is the least significant.</summary>
            SmallEndian,
        }

        #region 设备绑定
        /// <summary>The device entries of a channel: a server's or HTTP channel's ClientDevs, a client's Dev.</summary>
        private static IEnumerable<DevWithIpInfo> Devs(ICommuMedia media)
        {
            switch (media)
            {
                case Stream.IServer server: return server.ClientDevs?.ToList() ?? new List<DevWithIpInfo>();
                case Stream.Http http: return http.ClientDevs?.ToList() ?? new List<DevWithIpInfo>();
                case Stream.IClient client when client.Dev != null: return new[] { client.Dev };
            }
            return Enumerable.Empty<DevWithIpInfo>();
        }

        /// <summary>The channel's entry for the owner, or null.</summary>
        public static DevWithIpInfo GetDevInfo(this ICommuMedia media, ICommuOwner owner)
        {
            if (media == null || owner == null) return null;
            return Devs(media).FirstOrDefault(x => x?.Dev == owner);
        }

        /// <summary>
        /// Joins the devices to the started channel: each entry points at the channel and the
        /// channel is added to its device's Commus, which registers the device with the
        /// protocol's event maps.
        /// </summary>
        public static void BindingDevs(ICommuMedia media, IEnumerable<DevWithIpInfo> devs)
        {
            if (media == null || devs == null) return;
            foreach (var dev in devs.ToList())
            {
                if (dev == null) continue;
                dev.Commu = media;
                if (dev.Dev?.Commus == null) continue;
                // A channel already listed is taken out first, so the add registers the device again.
                dev.Dev.Commus.Remove(media);
                dev.Dev.Commus.Add(media);
            }
        }

        /// <summary>Parts the devices from the stopped channel, the reverse of BindingDevs.</summary>
        public static void UnbindingDevs(ICommuMedia media, IEnumerable<DevWithIpInfo> devs)
        {
            if (media == null || devs == null) return;
            foreach (var dev in devs.ToList())
            {
                if (dev == null) continue;
                dev.Connectted = false;
                if (dev.Dev?.Commus != null && dev.Dev.Commus.Contains(media))
                    dev.Dev.Commus.Remove(media);
            }
        }

        /// <summary>The event map of the channel's protocol for device type T, or null.</summary>
        public static EventMap<T> GetEventMap<T>(this ICommuMedia media)
        {
            return media?.Protocol?.Maps?.ToList().OfType<EventMap<T>>().FirstOrDefault();
        }

        /// <summary>Whether two endpoints have the same address (and port, unless ignorePort).</summary>
        public static bool IsEquals(EndPoint a, EndPoint b, bool ignorePort)
        {
            if (a is not IPEndPoint ipA || b is not IPEndPoint ipB) return false;
            var addressA = ipA.Address.IsIPv4MappedToIPv6 ? ipA.Address.MapToIPv4() : ipA.Address;
            var addressB = ipB.Address.IsIPv4MappedToIPv6 ? ipB.Address.MapToIPv4() : ipB.Address;
            return addressA.Equals(addressB) && (ignorePort || ipA.Port == ipB.Port);
        }
        #endregion

        #region 字节序
        private static ulong? ToNumber(IList<byte> bytes, EndianMode mode, int size)
        {
            if (bytes == null || bytes.Count == 0 || bytes.Count > size) return null;
            ulong value = 0;
            for (int i = 0; i < bytes.Count; i++)
            {
                byte b = mode == EndianMode.BigEndian ? bytes[i] : bytes[bytes.Count - 1 - i];
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>The number in the bytes (at most 1), or null when there are none or too many.</summary>
        public static byte? ToByte(this IList<byte> bytes, EndianMode mode) => (byte?)ToNumber(bytes, mode, 1);

        public static ushort? ToUShort(this IList<byte> bytes, EndianMode mode) => (ushort?)ToNumber(bytes, mode, 2);

        public static uint? ToUInt(this IList<byte> bytes, EndianMode mode) => (uint?)ToNumber(bytes, mode, 4);

        public static ulong? ToULong(this IList<byte> bytes, EndianMode mode) => ToNumber(bytes, mode, 8);

        /// <summary>The four bytes of the value in the given order.</summary>
        public static byte[] ToBytes(this uint value, EndianMode mode)
        {
            var bytes = new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            if (mode == EndianMode.SmallEndian) Array.Reverse(bytes);
            return bytes;
        }

        public static byte[] ToBytes(this int value, EndianMode mode) => ((uint)value).ToBytes(mode);

        /// <summary>CRC-16/CCITT (polynomial 0x1021, most significant bit first) of the first length bytes, from crc.</summary>
        public static short CalCRC16(short crc, byte[] data, int length)
        {
            ushort value = (ushort)crc;
            for (int i = 0; i < length && i < data.Length; i++)
            {
                value ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    value = (value & 0x8000) != 0 ? (ushort)((value << 1) ^ 0x1021) : (ushort)(value << 1);
            }
            return (short)value;
        }
        #endregion

        #region HTTP
        public static void AddSession(HttpRequest req, string key, string value) => req.HttpContext.Session.SetString(key, value);

        public static void RemoveSession(HttpRequest req, string key) => req.HttpContext.Session.Remove(key);

        public static void AddCookies(HttpRequest req, string key, string value) => req.HttpContext.Response.Cookies.Append(key, value);

        /// <summary>The request body as JSON (empty when it is none).</summary>
        public static Task<JObject> ToJObject(HttpRequest req) => req.HttpContext.AsJObject();
        #endregion

        #region JSON
        /// <summary>Sets the property name of the object to the value (a JToken, or any value as JSON).</summary>
        public static void JsonAdd(this JObject jobj, string name, object value)
        {
            jobj[name] = value switch
            {
                null => JValue.CreateNull(),
                JToken token => token,
                _ => JToken.FromObject(value),
            };
        }
        #endregion
    }
}
