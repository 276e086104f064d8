/*
 * Defines generic containers for packet handling. EventMap<T> binds register, unregister and
 * receive callbacks to a device of type T behind an untyped base, and DesignUnit<T> describes an
 * expected reply with its receive callback, timeout and timeout callback. PacketUnit<T> carries
 * one packet with its send-time runtime info, design, tag, time and medium. Callers reach EventMap
 * through EventMapBase's object-typed methods, which cast to T and remember the device so it can
 * later unregister itself.
 */
using BradeZo.Items;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Model.Commu
{
    public class EventMap<T> : EventMapBase
    {
        public Action<T> Register { get; set; }
        public Action<T> Unregister { get; set; }
        public Action<T, ICommuMedia, BradeZo.Model.Interface.IRunTimeInfoCollection> RecvAction { get; set; }
        public EventMap()
        {
            this.TargetType = typeof(T);
        }
        public T Dev { get; set; }
        /// <summary>
        /// Uses the device remembered by the last InnerRegister or InnerUnRegister, and does
        /// nothing when none was stored.
        /// </summary>
        internal override void UnRegisterSelf()
        {
            try
            {
                if (Dev != null)
                    Unregister?.Invoke(Dev);
            }
            catch (Exception ex)
            {
                ex.ToExceptionString();
            }
        }
        /// <summary>
        /// An object of the wrong type fails the cast to T. That error is caught and passed to
        /// ToExceptionString like any callback error, so callers get no exception.
        /// </summary>
        internal override void InnerUnRegister(object obj)
        {
            try
            {
                Dev = (T)obj;
                Unregister?.Invoke(Dev);
            }
            catch (Exception ex)
            {
                ex.ToExceptionString();
            }
        }
        /// <summary>
        /// Stores the device before invoking Register, so UnRegisterSelf can later undo it with the
        /// same object.
        /// </summary>
        internal override void InnerRegister(object obj)
        {
            try
            {
                Dev = (T)obj;
                Register?.Invoke(Dev);
            }
            catch (Exception ex)
            {
                ex.ToExceptionString();
            }
        }
    }
    /// <summary>
    /// 事件模板基类
    /// </summary>
    public class EventMapBase
    {
        /// <summary>
        /// 理解名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public Type TargetType { get; set; }

        /// <summary>
        /// 反注册自己
        /// </summary>
        internal virtual void UnRegisterSelf()
        {

        }

        /// <summary>
        /// Empty in the base; EventMap&lt;T&gt; overrides these to cast and forward.
        /// </summary>
        internal virtual void InnerUnRegister(object obj)
        {

        }

        internal virtual void InnerRegister(object obj)
        {

        }

    }

    /// <summary>
    /// 设计点
    /// </summary>
    public class DesignUnit<T>
    {
        /// <summary>
        /// 文本描述
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 接受报文的回调事件
        /// </summary>
        public Func<PacketUnit<T>, T, BradeZo.Model.Interface.IRunTimeInfoCollection, bool> ReceiveCallback { get; set; }

        /// <summary>
        /// 超时时间
        /// </summary>
        public double Timeout
        {
            get;
            set;
        } = 10.00;

        /// <summary>
        /// 超时回调事件
        /// </summary>
        public Action<PacketUnit<T>> TimeoutCallBack { get; set; }
    }
    /// <summary>
    /// 报文模板，用于列表绑定
    /// </summary>
    public class PacketUnit<T> : IDisposable
    {
        /// <summary>
        /// 报文本体
        /// </summary>
        public T Packet { get; set; }

        /// <summary>
        /// 发送时的运行时信息
        /// </summary>
        public BradeZo.Model.Interface.IRunTimeInfoCollection TransmitRuntimeInfo { get; set; }

        /// <summary>
        /// 标记
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// 设计单元
        /// </summary>
        public DesignUnit<T> Design { get; set; }

        public DateTime RecordTime { get; set; }

        public ICommuMedia Commu { get; set; }
        /// <summary>
        /// Empty here and virtual, so derived packet units can release their own resources.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
