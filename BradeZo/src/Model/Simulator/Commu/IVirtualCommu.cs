/*
 * A simulated communication channel. It pairs its own Commu medium with a TargetCommu, shows
 * itself through CommuOwner, and is set up by Init with a server medium and an optional
 * DevWithIpInfo.
 */
using BradeZo.Model.Commu;
using System;

namespace BradeZo.Model.Simulator.Commu
{
    public interface IVirtualCommu : ISimulator, IDisposable
    {
        /// <summary>
        /// 外部展示的通讯对象
        /// </summary>
        ICommuOwner CommuOwner { get; set; }
        ICommuMedia TargetCommu { get; set; }
        ICommuMedia Commu { get; set; }
        ISimulator Parent { get; set; }
        void Init(ICommuMedia server, DevWithIpInfo devInfo = null);
        void Dispose();
    }
}
