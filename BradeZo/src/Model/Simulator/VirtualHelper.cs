using BradeZo.Model.Commu;
using BradeZo.Model.Simulator.Commu;
using System;
using System.Linq;
using Stream = BradeZo.Model.Commu.Stream;
using static BradeZo.Model.Global;

namespace BradeZo.Model.Simulator
{
    public class VirtualHelper : IDisposable
    {
        public class CommuMapping
        {
            public ICommuMedia Origin { get; set; }
            public ICommuMedia Target { get; set; }
            public CommuMapping(ICommuMedia origin, ICommuMedia target)
            {
                Origin = origin;
                Target = target;
            }
        }
        /// <summary>
        /// Media are compared by reference. Add does not reject duplicate origins, and lookups
        /// return the first match.
        /// </summary>
        public SafeList<CommuMapping> CommuMappings { get; set; } = new SafeList<CommuMapping>();

        static VirtualHelper instance = new VirtualHelper();
        public static VirtualHelper Instance => instance;
        public VirtualHelper()
        {
  
        }
        public ICommuMedia GetTarget(ICommuMedia origin)
        {
            var item = CommuMappings
                   .Where(x => x.Origin == origin)
                   .FirstOrDefault();
            if(item != null)
                return item.Target; 
            return null;
        }
        public ICommuMedia GetSource(ICommuMedia target)
        {
            var item = CommuMappings
                   .Where(x => x.Target == target)
                   .FirstOrDefault();
            if (item != null)
                return item.Origin;
            return null;
        }
        public void Add(ICommuMedia origin, ICommuMedia target)
        {
            CommuMappings.Add(new CommuMapping(origin, target));
        }
        /// <summary>
        /// Returns (null, null) when the device has no medium or its first medium is neither an
        /// IServer nor Http. devInfo is the device's entry on the original medium from CommuHelper.
        /// It may be null, in which case the client port recorded is 0.
        /// </summary>
        public static (ICommuMedia, DevWithIpInfo) ConfigVirtualCommu(ICommuOwner simTarget)
        {
            ICommuMedia commuTarget = null;
            DevWithIpInfo devInfo = null;
            var comuMedia = simTarget.Commus.FirstOrDefault();

            if (comuMedia != null)
            {
                if (comuMedia is Stream.IServer)
                {
                    // 找 透傳 Server 
                    var target = Instance.GetTarget(comuMedia as Stream.IServer);
                    devInfo = CommuHelper.GetDevInfo(comuMedia as Stream.IServer, simTarget);
                    if (target == null)
                    {
                        var server = new Model.Commu.Stream.UdpServer();
                        server.ProtocolScript = comuMedia.ProtocolScript;
                        var port = Stream.StreamHelper.GetValidFreePort();
                        server.Paras.Get<string>("本地服务器IP").SetValue("127.0.0.1");
                        server.Paras.Get<int>("本地服务器端口").SetValue(port);
                        server.Name = comuMedia.Name + "虚拟服务器";
                        server.IsSimulator = true;
                        server.ClientDevs?.Add(new DevWithIpInfo()
                        {
                            Dev = simTarget,
                            Connectted = true,
                            IP = "127.0.0.1",
                            Port = devInfo == null ? 0 : devInfo.Port
                        });
                        server.Init();
                        Global.Instance.AllCommus.Add(server);
                        Instance.Add(comuMedia as Stream.IServer, server);
                        target = server;
                    }
                    else
                    {
                        (target as Stream.IServer).ClientDevs.Add(new DevWithIpInfo()
                        {
                            Dev = simTarget,
                            Connectted = true,
                            IP = "127.0.0.1",
                            Port = devInfo == null ? 0 : devInfo.Port
                        });
                    }
                    commuTarget = target;

                }
                else if (comuMedia is Model.Commu.Stream.Http)
                {
                    var target = Instance.GetTarget(comuMedia as Stream.Http);
                    devInfo = CommuHelper.GetDevInfo(comuMedia as Stream.Http, simTarget);
                    if (target == null)
                    {
                        var http = new Model.Commu.Stream.Http();
                        http.ProtocolScript = comuMedia.ProtocolScript;
                        var port = Stream.StreamHelper.GetValidFreePort();
                        http.Paras.Get<string>("本地服务器URL或IP").SetValue("127.0.0.1");
                        http.Paras.Get<int>("本地服务器端口").SetValue(port);
                        http.Name = comuMedia.Name + "虚拟服务器";
                        http.IsSimulator = true;
                        http.Init();
                        http.ClientDevs.Add(new DevWithIpInfo() 
                        { Dev = simTarget, 
                            Connectted = true, IP = "127.0.0.1", 
                            Port = devInfo == null ? 0 : devInfo.Port 
                        });
                        Global.Instance.AllCommus.Add(http);
                        Instance.Add(comuMedia as Stream.Http, http);
                        target = http;
                    }
                    else
                    {
                        (target as Stream.Http).ClientDevs.Add(new DevWithIpInfo()
                        {
                            Dev = simTarget,
                            Connectted = true,
                            IP = "127.0.0.1",
                            Port = devInfo == null ? 0 : devInfo.Port
                        });
                    }
                    commuTarget = target;

                }
            }


            return (commuTarget, devInfo);
        }
        public void InitCommu()
        {
            CommuMappings.Foreach(mapping =>
            {
                mapping.Target.Init();
            });
        }

        public void Dispose()
        {

            CommuMappings.Foreach(mapping =>
            {
                mapping.Target.Dispose();
            });
            CommuMappings.Clear();

        }
    }



}
