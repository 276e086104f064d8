/*
 * Sets up a loopback pair of communication media so a simulated device can talk to the program
 * over 127.0.0.1. Init uses the owner's first medium as the pattern. It either creates a UDP
 * virtual server on two free ports or reuses a server passed in. It then builds a matching UDP or
 * HTTP client whose local and remote ports are crossed with that server's. The server is added to
 * the owner's Commus, and media created here also go into Global.Instance.AllCommus. TargetCommu
 * and Commu keep both ends so Dispose can detach the server from the owner and dispose both.
 */
using BradeZo.Items;
using BradeZo.Model.Commu;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Stream = BradeZo.Model.Commu.Stream;

namespace BradeZo.Model.Simulator.Commu
{
    public class VirtualCommu : IVirtualCommu
    {
        public ISimulator Parent { get; set; }
        public ICommuOwner CommuOwner { get; set; }
        public ICommuMedia TargetCommu { get; set; }
        public ICommuMedia Commu { get; set; }
        public VirtualCommu(ISimulator parent, ICommuOwner item, ICommuMedia server = null, DevWithIpInfo devInfo = null)
        {
            Parent = parent;
            CommuOwner = item;
            Init(server, devInfo);
        }
        /// <summary>
        /// Passes no server, so whenever the owner has a medium, each call creates and registers
        /// another UDP virtual server.
        /// </summary>
        public void Init()
        {
            Init(null, null);
        }
        public void Init(ICommuMedia server, DevWithIpInfo devInfo)
        {
            
            var target = server;
            // If the owner has no medium, nothing is created and TargetCommu and Commu keep their
            // previous values, which are null on first use.
            if (CommuOwner.Commus.Count > 0)
            {
                var commuMedia = CommuOwner.Commus.FirstOrDefault();
                if (commuMedia != null)
                {
                    //find server
                    int serverPort = -1;
                    int clientPort = -1;//客戶端
                  

                    // The two ports are swapped between the ends. With serverPort 50001 and
                    // clientPort 50002, the virtual server listens on 50001 and sends to 50002.
                    // The client built below listens on 50002 and sends to 50001.
                    if (target == null)
                    {
                        //Add Server To Commus
                        serverPort = Stream.StreamHelper.GetValidFreePort();
                        clientPort = Stream.StreamHelper.GetValidFreePort();
        
                        var virtualServer = new Model.Commu.Stream.Udp();
                        virtualServer.ProtocolScript = commuMedia.ProtocolScript;
                        virtualServer.Paras.Get<string>("远端服务器IP").SetValue("127.0.0.1");
                        virtualServer.Paras.Get<int>("远端服务器端口").SetValue(clientPort);
                        virtualServer.Paras.Get<string>("本地服务器IP").SetValue("127.0.0.1");
                        virtualServer.Paras.Get<int>("本地服务器端口").SetValue(serverPort);
                        virtualServer.Name = CommuOwner.ShowText + "虚拟服务器";
                        virtualServer.IsSimulator = true;
                        virtualServer.Dev = new DevWithIpInfo()
                        {
                            Dev = CommuOwner,
                            Connectted = true,
   
                        };
                        Global.Instance.AllCommus.Add(virtualServer);
                        target = virtualServer;
                    }
                    else
                    {
                        // For a given server, the ports come from its LocalPort and from the
                        // device entry's Port, or 0 when no entry was found. If the server is
                        // neither an IServer nor Http, both ports stay -1.
                        if(server is Stream.IServer)
                        {
                            serverPort = (server as Stream.IServer).LocalPort;
                            clientPort = devInfo == null ? 0: devInfo.Port;
                        }else if(server is Stream.Http)
                        {
                            serverPort = (server as Stream.Http).LocalPort;
                            clientPort = devInfo == null ? 0 : devInfo.Port;
                        }
                    }

                    // The client's kind follows the owner's own medium, not the target. An IServer
                    // owner gets a UDP client, an Http owner gets an Http client, and anything
                    // else leaves client null.
                    ICommuMedia client = null;
                    //Add Client To Commus     
                    if (commuMedia is Stream.IServer)
                    {
                        // The client's Dev is the simulator parent cast to ICommuOwner, which is
                        // null when the parent does not implement that interface.
                        client = new Model.Commu.Stream.Udp();
                        client.ProtocolScript = commuMedia.ProtocolScript;
                        client.Paras.Get<string>("远端服务器IP").SetValue("127.0.0.1");
                        client.Paras.Get<int>("远端服务器端口").SetValue(serverPort);
                        client.Paras.Get<string>("本地服务器IP").SetValue("127.0.0.1");
                        client.Paras.Get<int>("本地服务器端口").SetValue(clientPort);
                        client.Name = CommuOwner.ShowText + "虚拟客户端";
                        client.IsSimulator = true;
                        client.Init();
                        Global.Instance.AllCommus.Add(client);
                        (client as Stream.Udp).Dev = new DevWithIpInfo()
                        {
                            Dev = Parent as ICommuOwner,
                            Connectted = true,
                        };
                    }
                    else if (commuMedia is Stream.Http)
                    {
                        client = new Model.Commu.Stream.Http();
                        client.ProtocolScript = commuMedia.ProtocolScript;
                        client.Paras.Get<string>("远程服务器URL或IP").SetValue("127.0.0.1");
                        client.Paras.Get<int>("远程服务器端口").SetValue(serverPort);
                        client.Paras.Get<string>("本地服务器URL或IP").SetValue("127.0.0.1");
                        client.Paras.Get<int>("本地服务器端口").SetValue(clientPort);
                        client.Name = CommuOwner.ShowText + "虚拟客户端";
                        client.IsSimulator = true;
                        client.Init();
                        Global.Instance.AllCommus.Add(client);
                        (client as Stream.Http).ClientDevs.Add(new DevWithIpInfo()
                        {
                            Dev = Parent as ICommuOwner,
                            Connectted = true,
                            IP = "127.0.0.1",
                            Port = clientPort,
                        });
                    }
                    // Adding the server to the owner's Commus ties it to the owner, and Dispose
                    // removes this same entry.
                    CommuOwner.Commus.Add(target);
                    // Only a server created here is initialised and given its Dev. A server passed
                    // in is left as its creator configured it.
                    if (server == null)
                    {
                        target.Init();
                        (target as Stream.Udp).Dev = new DevWithIpInfo()
                        {
                            Dev = CommuOwner,
                            Connectted = true,
                        };
                    }
                    TargetCommu = target;
                    Commu = client;
                }
            }

        }

        /// <summary>
        /// Detaches the server from the owner before disposing it. Every step is null-conditional,
        /// so Dispose also works after an Init that created nothing.
        /// </summary>
        public void Dispose()
        {
            CommuOwner?.Commus?.Remove(TargetCommu);
            TargetCommu?.Dispose();
            Commu?.Dispose();

        }
    }
}
