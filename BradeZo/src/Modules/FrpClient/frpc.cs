using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using BradeZo.Modules.RegisterDir;
using BradeZo.Viewer.View;
using static BradeZo.Model.Global;

namespace BradeZo.Modules.FrpClient
{
    /// <summary>
    /// 内网穿透：每个启用的配置各启动一个frpc程序（程序目录下的frpc.exe），配置文件由这里写出
    /// </summary>
    public class frpc : IDisposable, DalmeTo.ISerialize
    {
        public static frpc Instance { get; } = new frpc();

        public SafeListObserverable<FrpcConfig> FrpcConfigs { get; set; } = new SafeListObserverable<FrpcConfig>();

        /// <summary>
        /// 启动已启用的配置（程序启动时，和读入项目的配置之后）
        /// </summary>
        public void Init()
        {
            FrpcConfigs.Foreach(config =>
            {
                // Only configs with Enable set are started, and each one gets its own frpc
                // process.
                if (config.Enable) config.StartProxy();
            });
        }

        public void Dispose()
        {
            FrpcConfigs.Foreach(config => config.StopProxy());
        }

        public JObject Serialize()
        {
            return FrpcConfigs.Serialize();
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // Every running frpc is stopped before the list is replaced, so no process outlives
            // the config object that owns it.
            Dispose();
            FrpcConfigs.Deserialize(this, jobj);
            // Deserialize only fills in fields, so this call is what restarts the enabled configs.
            Init();
        }
    }

    /// <summary>
    /// 一条穿透：本地地址端口映射到frp服务器的远端端口
    /// </summary>
    public class FrpcConfig : INotifyPropertyChanged, DalmeTo.ISerialize
    {
        public enum ProtocolTypeEnum
        {
            Tcp,
            Udp,
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public string ServerAddress { get; set; } = ThemeConfig.Server("portal.vendor.example");
        public int ServerPort { get; set; } = 7000;
        public string LocalIP { get; set; } = "127.0.0.1";
        public int LocalPort { get; set; }
        public int RemotePort { get; set; }
        public ProtocolTypeEnum ProtocolType { get; set; } = ProtocolTypeEnum.Tcp;

        bool enable = false;
        /// <summary>
        /// 启用即启动frpc，停用即结束它
        /// </summary>
        public bool Enable
        {
            get { return enable; }
            set
            {
                // Setting true restarts frpc even when it is already enabled, because StartProxy
                // stops the old process first.
                enable = value;
                if (value) StartProxy();
                else StopProxy();
                OnPropertyChanged(nameof(Enable));
            }
        }

        bool connectted = false;
        public bool Connectted
        {
            get { return connectted; }
            set
            {
                connectted = value;
                OnPropertyChanged(nameof(Connectted));
                OnPropertyChanged(nameof(ConnectState));
            }
        }

        public string ConnectState => CoreHelper.Map(Connectted ? "已连接" : "未连接");

        Process process = null;

        /// <summary>
        /// There is one file per local/remote port pair. For example, LocalPort 8080 and RemotePort
        /// 6000 give frpc_8080_6000.ini, so two configs with the same pair use the same file.
        /// </summary>
        string ConfigPath => Associate.GetApplicationDirectory() + $"\\frpc_{LocalPort}_{RemotePort}.ini";

        /// <summary>
        /// 写出配置并启动frpc，已在运行时先结束旧的
        /// </summary>
        public void StartProxy()
        {
            StopProxy();
            string exe = Associate.GetApplicationDirectory() + "\\frpc.exe";
            // Without frpc.exe nothing is started, and Connectted stays false from the StopProxy
            // call above.
            if (!File.Exists(exe)) return;
            // The old file is deleted first because the ini writes only add or replace keys.
            // Sections from an earlier run would otherwise stay in the file.
            File.Delete(ConfigPath);
            var ini = new IniFileHelper.IniFile(ConfigPath);
            ini.WriteValue("common", "server_addr", ServerAddress);
            ini.WriteValue("common", "server_port", ServerPort.ToString());
            string section = $"{LocalIP}_{LocalPort}_{RemotePort}";
            // Enum names are lowercased, giving tcp or udp.
            ini.WriteValue(section, "type", ProtocolType.ToString().ToLower());
            ini.WriteValue(section, "local_ip", LocalIP);
            ini.WriteValue(section, "local_port", LocalPort.ToString());
            ini.WriteValue(section, "remote_port", RemotePort.ToString());

            process = new Process();
            process.StartInfo.FileName = exe;
            process.StartInfo.Arguments = $"-c \"{ConfigPath}\"";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            // This is required for Exited to fire, which sets Connectted back to false when frpc
            // quits.
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) => Connectted = false;
            // Connectted only reflects that the process started, not that it reached the server.
            Connectted = process.Start();
        }

        public void StopProxy()
        {
            // The field is cleared first so that a second StopProxy does not act on the same
            // process.
            var p = process;
            process = null;
            if (p != null)
            {
                try
                {
                    // Kill can throw if the process exits in between. That is ignored and the
                    // process is still disposed.
                    if (!p.HasExited) p.Kill();
                }
                catch
                {
                }
                p.Dispose();
            }
            Connectted = false;
        }

        public JObject Serialize()
        {
            var jobj = new JObject();
            jobj.Add(new JProperty("ServerAddress", ServerAddress));
            jobj.Add(new JProperty("ServerPort", ServerPort));
            jobj.Add(new JProperty("LocalIP", LocalIP));
            jobj.Add(new JProperty("LocalPort", LocalPort));
            jobj.Add(new JProperty("RemotePort", RemotePort));
            jobj.Add(new JProperty("ProtocolType", ProtocolType.ToString()));
            // The backing field is saved, so the stored flag is the last setting and not whether
            // frpc is running.
            jobj.Add(new JProperty("Enable", enable));
            return jobj;
        }

        /// <summary>
        /// 只读回数据，启用的配置由frpc.Init启动
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            // Missing keys keep the current or default values.
            if (jobj["ServerAddress"] != null) ServerAddress = jobj["ServerAddress"].ToString();
            if (jobj["ServerPort"] != null) ServerPort = jobj["ServerPort"].ToObject<int>();
            if (jobj["LocalIP"] != null) LocalIP = jobj["LocalIP"].ToString();
            if (jobj["LocalPort"] != null) LocalPort = jobj["LocalPort"].ToObject<int>();
            if (jobj["RemotePort"] != null) RemotePort = jobj["RemotePort"].ToObject<int>();
            if (jobj["ProtocolType"] != null) ProtocolType = Enum.Parse<ProtocolTypeEnum>(jobj["ProtocolType"].ToString());
            // Enable is restored through the field so that reading does not start frpc.
            if (jobj["Enable"] != null) enable = jobj["Enable"].ToObject<bool>();
        }
    }
}
