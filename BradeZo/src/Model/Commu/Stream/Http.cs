using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu.Protocol;
using BradeZo.Modules;
using BradeZo.Modules.Commu;
using BradeZo.View.Commu;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace BradeZo.Model.Commu.Stream
{
    /// <summary>
    /// HTTP服务通道的控制器，实现启动/关闭服务的方法
    /// </summary>
    public class Http : ICommuMedia, ICommuConfig, ISerialize, INotifyPropertyChanged
    {   
        public ICommuInfo CommuInfo { get; set; } = new CommuInfo();
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool working = false;
        public bool Enable { set; get; } = true;

        public bool IsSimulator { set; get; } = false;

        public ParaCollection Paras { set; get; } = new ParaCollection();

        public Global.SafeListObserverable<DevWithIpInfo> ClientDevs { set; get; } = new Global.SafeListObserverable<DevWithIpInfo>();

        /// <summary>
        /// Uses the StringBuffer kind, whose Clear does nothing, so clearing or disposing Data
        /// leaves nothing to release.
        /// </summary>
        public IDataContext<string> Data { set; get; } = new DataContext<string>(DataContext<string>.BufferTypeEnum.StringBuffer, 1024 * 1024);
        public string LocalIP { set; get; } = "127.0.0.1";
        public int LocalPort { set; get; } = 30000;

        public string RemoteIP { set; get; } = "127.0.0.1";
        public int RemotePort { set; get; } = 30001;
        /// <summary>
        /// The parameter names used here must match those in InitParas and Init exactly, because
        /// every lookup is by name string.
        /// </summary>
        public Http()
        {
            InitParas(this);
            Paras.Get<string>("本地服务器URL或IP").SetValue(LocalIP);
            Paras.Get<int>("本地服务器端口").SetValue(LocalPort);
            Paras.Get<string>("远程服务器URL或IP").SetValue(RemoteIP);
            Paras.Get<int>("远程服务器端口").SetValue(RemotePort);
            Paras.Get<Global.SafeListObserverable<DevWithIpInfo>>("绑定设备").SetValue(ClientDevs);
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value does not change.
        /// </summary>
        public bool Working
        {
            set
            {
                working = value;
                OnPropertyChanged("Working");
            }
            get => working;
        }

        /// <summary>
        /// 通道UID
        /// </summary>
        public int UID { set; get; }

        /// <summary>
        /// 通道名称
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// 通道描述
        /// </summary>
        public string Description { set; get; }

        /// <summary>
        /// 协议脚本
        /// </summary>
        public string ProtocolScript { set; get; }

        public IProtocol Protocol { set; get; }

        public ProtocolInitEntity ProtocolInitEntity { set; get; }

        public string CommuTypeName { set; get; }

        /// <summary>
        /// Registers the five channel parameters, each with the editor control it is shown in. Init
        /// later reads them by these same names.
        /// </summary>
        public static void InitParas(Http http)
        {
            var paras = http.Paras;

            paras.AddRange(
                new ParaValue<string> { Name = "本地服务器URL或IP", ControlType = typeof(TextBoxInputViewer) },
                new ParaValue<int> { Name = "本地服务器端口", ControlType = typeof(TextBoxInputViewer) },
                new ParaValue<string> { Name = "远程服务器URL或IP", ControlType = typeof(TextBoxInputViewer) },
                new ParaValue<int> { Name = "远程服务器端口", ControlType = typeof(TextBoxInputViewer) },


                new ParaValue<Global.SafeListObserverable<DevWithIpInfo>> { Name = "绑定设备", ControlType = typeof(TCPIPInfoViewer) });
        }

        #region 序列化/反序列化
        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public JObject Serialize()
        {
            // Writes the identity fields and the serialized parameter collection. The addresses,
            // ports and bound devices are stored only inside Paras.
            var jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));

            jobj.Add(new JProperty("Type", this.GetType().FullName));
            jobj.Add(new JProperty("Description", Description));

            jobj.Add(new JProperty("ProtocolScript", ProtocolScript));

            jobj.Add(new JProperty("CommuTypeName", CommuTypeName));
            jobj.Add(new JProperty("UID", UID));

            jobj.Add(new JProperty("Paras", Paras.Serialize()));
            return jobj;

        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public void Deserialize(object obj, JObject jobj)
        {
            // Parameters are restored first. The connection properties keep their old values until
            // Init copies them out of Paras.
            var paras = jobj["Paras"];
            Paras.Deserialize(null, (JObject)paras);


            Name = jobj["Name"].ToString();
            Description = jobj["Description"].ToString();

            ProtocolScript = jobj["ProtocolScript"].ToString();

            CommuTypeName = jobj["CommuTypeName"].ToString();
            UID = jobj["UID"].ToObject<int>();

            if (jobj["Owner"] != null)
            {
            }

            // Each deserialized channel registers itself in the global CommuEntitys collection.
            Global.Instance.CommuEntitys.Add(this);
        }

        #endregion

        WebApplicationBuilder builder;
        WebApplication app;
        

        /// <summary>
        /// 启动HTTP服务
        /// </summary>
        public void Connect()
        {
            // Close runs first, so any running app is stopped and builder is cleared; as a result,
            // every Connect creates a new builder. Close also disposes Protocol before Init(app)
            // is called on it below.
            this.Close();

            foreach(var dev in ClientDevs)
            {
                dev.Connectted = true;
            }
            Working = true;

            if (builder == null)
            {
                builder = WebApplication.CreateBuilder(new WebApplicationOptions()
                {
                    ContentRootPath = System.IO.Directory.GetCurrentDirectory()
                });

                // Suppresses all hosting log output.
                builder.Logging.SetMinimumLevel(LogLevel.None);
            }
            app = builder.Build();

            try
            {
                // The protocol receives the built app before the app starts. Its exceptions go to
                // ExceptionHelper, and the server starts anyway.
                Protocol?.Init(app);
            }
            catch (Exception ex)
            {
                ExceptionHelper.ToExceptionString(ex);
            }
            


            var serverUrl = $"http://{LocalIP}:{LocalPort}";

            // RunAsync is not awaited: Connect returns immediately, and the server keeps running
            // in the background until Close stops it.
            app.RunAsync(serverUrl);
        }
        

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Close()
        {
            Protocol?.Dispose();

            if (ClientDevs != null)
            {
                foreach (var dev in ClientDevs)
                {
                    dev.Connectted = false;
                }
            }
            Working = false;

            if (app != null)
            {
                try
                {
                    // The stop is waited for and the app is disposed, so the port is released
                    // before the next Connect builds a new app.
                    var oldApp = app;
                    // The field is cleared before stopping, so a repeated Close skips this block
                    // even if StopAsync throws.
                    app = null;
                    oldApp.StopAsync().GetAwaiter().GetResult();
                    ((IDisposable)oldApp).Dispose();
                }
                catch
                {

                }
            }

            if(builder != null)
            {
                try
                {
                    builder = null;
                }
                catch
                {

                }
            }

        }

        /// <summary>
        /// 初始化HTTP通讯模块，包括加载协议、读取配置参数并启动服务等
        /// </summary>
        public void Init()
        {
            // Unregisters the old protocol's maps and disposes it before any replacement is
            // created.
            if (Protocol != null)
            {
                Protocol.Maps.Foreach((map) =>
                {
                    if (map == null) return;
                    map.UnRegisterSelf();
                });

                Protocol?.Dispose();
                Protocol = null;
            }

            // A protocol registered under ProtocolScript is cloned for this channel and loaded.
            // Otherwise ProtocolScript is treated as a class name in the Protocol namespace, and
            // Protocol stays null if neither lookup resolves.
            var pitem = ProtocolInitCollection.Instance[ProtocolScript];
            if (pitem != null)
                ProtocolInitEntity = pitem.Clone(this);
            else
                ProtocolInitEntity = null;

            if (ProtocolInitEntity != null)
            {
                ProtocolInitEntity.Load(this);
                Protocol = ProtocolInitEntity.ProtocolInitObject;
            }
            else
                Protocol = ProtocolHelper.GetProtocolType(ProtocolScript)?.CreateLocalProtocol(this);

                // The connection settings are read back only here, so changes to Paras take effect
                // on the next Init.
                LocalIP = Paras.Take<string>("本地服务器URL或IP");
                LocalPort = Paras.Take<int>("本地服务器端口");
                RemoteIP = Paras.Take<string>("远程服务器URL或IP");
                RemotePort = Paras.Take<int>("远程服务器端口");
                ClientDevs = Paras.Take<Global.SafeListObserverable<DevWithIpInfo>>("绑定设备");
                if (ClientDevs != null)
                {
                    foreach (var dev in ClientDevs)
                    {
                        dev?.TryDeserialize();
                        // Each device is pointed at this channel before Connect marks it
                        // connected.
                        dev.Commu = this;
                    }

                    // Connect and device binding run only when the device list is present.
                    Connect();

                    CommuHelper.BindingDevs(this, ClientDevs);
                }

        }

        /// <summary>
        /// 关闭接收线程，释放网络资源
        /// </summary>
        public void ShutDown()
        {
            // After Close, clears the data buffers and unbinds the devices that Init bound.
            Close();
            Data.Dispose();


            CommuHelper.UnbindingDevs(this, ClientDevs);
        }

        public void Dispose()
        {
            if (ProtocolInitEntity?.CloneFrom != null)
            {
                // Removes this entity's record from the template it was cloned from; entries are
                // matched by reference on Item1.
                var temp = ProtocolInitEntity.CloneFrom.Children.Where(x => x.Item1 == ProtocolInitEntity).ToList();
                ProtocolInitEntity.CloneFrom.Children.RemoveRange(temp);
            }

            Protocol?.Maps.Foreach((map) =>
            {
                if (map == null) return;
                map.UnRegisterSelf();
            });

            // ShutDown reaches Close, which already disposes Protocol, so Protocol.Dispose runs
            // twice on this path.
            ShutDown();
            Protocol?.Dispose();
        }

        public void TestSendData(string str)
        {
            var data = Encoding.UTF8.GetBytes(str);
        }


        
        public bool SendData<T>(IDevInfo dev, T data, int length)
        {
            if (length == 0)
                return false;

            return false;
        }

        public bool SendData<T>(ICommuOwner owner, T data, int length)
        {
            if (length == 0)
                return false;

            return false;
        }
    }
}
