/*
 * Base protocol whose receive, init and dispose hooks do nothing until a subclass overrides them.
 * It carries the channel, request, packet monitor and event maps that subclasses use.
 */
using BradeZo.Model.Commu.Stream;
using BradeZo.Modules;
using BradeZo.Modules.Commu;
using System;

namespace BradeZo.Model.Commu.Protocol
{
	public class Protocol : IProtocol, IDisposable, Global.IPCScript
    {   
        /// <summary>
        /// Http.Init and Http.Dispose call UnRegisterSelf on every non-null entry here before they
        /// drop the protocol.
        /// </summary>
        public Global.SafeList<EventMapBase> Maps { set; get; } = new Global.SafeList<EventMapBase>();
        public ICommuMedia Commu { set; get; }
        public IRequestBase Request { set; get; }

        public IPacketMonitorManager MonitorManager { set; get; }


        public virtual void RecvData<T>(ICommuMedia commu, DevWithIpInfo ipInfo, SBuffer<T> buffer)
        {

        }

        public virtual void Init(params object[] args)
        {

        }

        public virtual void Dispose()
        {
        }
    }
}
