/*
 * RequestPacket<T> records outgoing requests as timestamped PacketUnits and matches incoming data
 * against them. Its constructor registers it with RequestGlobal, whose loop calls TimeoutDetect
 * every 500 ms. That fires each design's TimeoutCallBack for packets older than its Timeout in
 * seconds. Recv offers incoming data to every recorded packet's ReceiveCallback and drops those
 * that accept it. RequestPacketHelper lets callers that hold only IRequestBase reach these methods
 * when the element type matches.
 */
using BradeZo.Model.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BradeZo.Model.Commu
{
    /// <summary>
    /// 应答方式1，具有重传指示
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RequestPacket<T> : IRequestBase
    {
        public RequestDesign<T> Design { get; set; }

        /// <summary>
        /// Values that are not RequestDesign&lt;T&gt; are ignored, leaving Design unchanged.
        /// </summary>
        public IRequestDesign DesignInterface { get => Design; set { if (value is RequestDesign<T>) Design = value as RequestDesign<T>; } }
        /// <summary>
        /// 当前包的数量
        /// </summary>
        public int Count => Packets.Count;
        /// <summary>
        /// 发送一个请求
        /// </summary>
        /// <param name="name">设计包名</param>
        /// <param name="data">包数据</param>
        /// <param name="commu">通讯介质</param>
        /// <param name="tag">标记信息</param>
        /// <param name="info">设备的动态属性</param>
        public void Transmit(string name, T data, ICommuMedia commu, object tag = null, IRunTimeInfoCollection info = null)
        {
            // An unknown name records nothing. The method only records the unit; nothing here
            // writes to commu.
            var design = Design.Designes.Where(x => x.Name == name).FirstOrDefault();

            if (design != null)
            {
                PacketUnit<T> unit = new PacketUnit<T>();
                unit.Packet = data;
                unit.Design = design;
                unit.Tag = tag;
                unit.Commu = commu;
                unit.TransmitRuntimeInfo = info;
                unit.RecordTime = DateTime.Now;

                Packets.Add(unit);
                // This caps the list at 63 units by dropping the oldest. For example, adding a
                // 64th unit makes Count 64, and one removal brings it back to 63.
                while (Count >= 64)
                    Packets.RemoveAt(0);
            }
        }

        public Global.SafeList<PacketUnit<T>> Packets { get; set; } = new Global.SafeList<PacketUnit<T>>();

        /// <summary>
        /// Each instance joins the global polling list and stays there until RemoveRequest is
        /// called with it or RequestGlobal is disposed.
        /// </summary>
        public RequestPacket()
        {
            RequestGlobal.Instance.AddRequest(this);
        }
        /// <summary>
        /// 需要重发
        /// </summary>
        public void Retransmit()
        {

        }

        public void TimeoutDetect()
        {
            Packets.Foreach(packet =>
            {
                // Duration makes the age positive whatever the subtraction order. With Timeout 3
                // and a 500 ms poll, the callback fires roughly 3 to 3.5 s after RecordTime.
                var cnt = (packet.RecordTime - DateTime.Now).Duration().TotalSeconds;
                if (cnt >= packet.Design.Timeout)
                {
                    // The timestamp is reset before the callback runs, so the callback repeats
                    // every Timeout seconds while the packet remains, even if it throws.
                    packet.RecordTime = DateTime.Now;
                    try
                    {
                        packet.Design.TimeoutCallBack?.Invoke(packet);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHelper.ToExceptionString(ex);
                    }
                }
            });
        }

        public void Recv(T data, IRunTimeInfoCollection info)
        {
            IList<PacketUnit<T>> removes = new List<PacketUnit<T>>();
            // One incoming value can satisfy several packets. Each packet whose ReceiveCallback
            // returns true is collected, and a callback that throws counts as no match.
            Packets.Foreach(pkt =>
            {
                try
                {
                    if (pkt.Design.ReceiveCallback(pkt, data, info))
                    {
                        removes.Add(pkt);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelper.ToExceptionString(ex);
                }
                return false;
            });

            // Removal happens after the pass, so the list is not changed while Foreach is walking
            // it.
            Packets.RemoveRange(removes);
        }
    }

    public static class RequestPacketHelper
    {
        /// <summary>
        /// 发送一个请求
        /// </summary>
        /// <param name="name">设计包名</param>
        /// <param name="data">包数据</param>
        /// <param name="commu">通讯介质</param>
        /// <param name="tag">标记信息</param>
        /// <param name="info">设备的动态属性</param>
        public static void Transmit<TData>(this IRequestBase _request, string name, TData data, ICommuMedia commu, object tag = null, IRunTimeInfoCollection info = null)
        {
            // The cast yields null when the request's element type differs from TData, and the
            // call then does nothing. For example, a RequestPacket<byte[]> given string data
            // ignores it.
            var request = _request as RequestPacket<TData>;
            request?.Transmit(name, data, commu, tag, info);
        }

        public static void Recv<TData>(this IRequestBase _request, TData data, IRunTimeInfoCollection info)
        {
            var request = _request as RequestPacket<TData>;
            request?.Recv(data, info);
        }
    }
}
