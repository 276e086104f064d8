using System;
using BradeZo.Model.Commu;
using BradeZo.Model.Commu.Protocol;
using BradeZo.Model.Commu.Stream;

namespace BradeZo
{
    /// <summary>
    /// 通信协议脚本：通道以自身 (ICommuMedia) 构造本类，收到的数据交给 RecvData。
    /// </summary>
    public class [ScriptName] : Protocol
    {
        public [ScriptName](ICommuMedia commu)
        {
            // The channel passes itself in here, and it is kept in Commu before any data reaches
            // RecvData.
            Commu = commu;
        }

        public override void Init(params object[] args)
        {
        }

        public override void RecvData<T>(ICommuMedia commu, DevWithIpInfo ipInfo, SBuffer<T> buffer)
        {
        }
    }
}
