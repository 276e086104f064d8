/*
 * Declares IProtocol, the protocol side attached to an ICommuMedia. It keeps a reference back to
 * the medium, event maps, an IRequestBase and a packet monitor manager. It receives data through
 * the generic RecvData and is set up by Init. A second namespace block adds IRequestBase, with a
 * count, TimeoutDetect and a design interface.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Commu.Stream;
using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Net.NetworkInformation;
using System.Reflection.Metadata.Ecma335;

namespace BradeZo.Model.Commu.Protocol
{
    public interface IProtocol : IDisposable, IPCScript
    {
        ICommuMedia Commu { get; set; }
        SafeList<EventMapBase> Maps { get; set; }
        IRequestBase Request { get; set; }
        IPacketMonitorManager MonitorManager { get; set; }
        void RecvData<T>(ICommuMedia commu, DevWithIpInfo ipInfo, SBuffer<T> buffer);
        /// <summary>
        /// params lets Init be called with no arguments; args is then an empty array rather than
        /// null.
        /// </summary>
        void Init(params object[] args);
    }
}

namespace BradeZo.Model.Commu
{
    public interface IRequestBase
    {
        int Count { get; }
        void TimeoutDetect();
        IRequestDesign DesignInterface { get; set; }
    }
}
