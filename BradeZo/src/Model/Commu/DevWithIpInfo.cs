/*
 * Describes a device reached over IP: a name, a linked device object, an address and port kept in
 * sync with an IPEndPoint, and connection and port-check flags raised through PropertyChanged. It
 * round-trips through JSON, storing the device only in its simple-serialized form and restoring it
 * by ID from Global.Instance.SimpleSerializes. When that ID isn't registered yet, the JSON is
 * cached and deserialization is retried on a 200 ms background DelayTask until the device appears.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using static BradeZo.Viewer.View.CoreHelper;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace BradeZo.Model.Commu
{
    public class DevWithIpInfo : IDevInfo, ISerialize, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICommuOwner Dev { get; set; }
        public string Name { get; set; }
        private DelayTask delayTask = new DelayTask(200, false);

        private bool connectted = false;
        public bool Connectted
        {
            get { return connectted; }
            set { connectted = value; OnPropertyChanged("Connectted"); }
        }

        private string ip = "";
        public string IP
        {
            get { return ip; }
            set { ip = value; RefreshEndPoint(); }
        }

        private int port = 0;

        public int Port
        {
            get { return port; }
            set { port = value; RefreshEndPoint(); }
        }
        public ICommuMedia Commu { get; set; }
        public IPEndPoint EndPoint { get; set; }

        public bool checkPort = false;
        public bool CheckPort
        {
            get { return checkPort; }
            set { checkPort = value; OnPropertyChanged("CheckPort"); }
        }

        private JObject JobjCache = null;
        public int UpStreamBytes { get; set; }
        public int DownStreamBytes { get; set; }
        /// <summary>
        /// Rebuilds EndPoint whenever IP or Port changes. A port outside 0..65535 is reset to 0,
        /// and the Port setter re-enters this method; for example Port 70000 ends as port 0. An IP
        /// string that isIpAddr rejects gives 127.0.0.1.
        /// </summary>
        public void RefreshEndPoint()
        {
            if (Port < 0 || Port > 65535)
                Port = 0;
            var ipstr = IP.isIpAddr() ? IP : "127.0.0.1";
            EndPoint = new IPEndPoint(IPAddress.Parse(ipstr), (Port >= 0 && Port <= 65535) ? Port : 0);
        }
        /// <summary>
        /// Dev is written only when it implements ISimpleSerialize; otherwise the JSON has no Dev
        /// entry and deserializing leaves Dev unchanged.
        /// </summary>
        public JObject Serialize()
        {
            var jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));
            if (Dev != null)
            {
                var ids = Dev as ISimpleSerialize;
                if (ids != null)
                    jobj.Add(new JProperty("Dev", ids.SimpleSerialize()));
            }
            jobj.Add(new JProperty("IP", IP));
            jobj.Add(new JProperty("Port", Port));
            jobj.Add(new JProperty("CheckPort", checkPort));
            return jobj;
        }
        /// <summary>
        /// Replays the cached JSON, if one is still held, so the device link can resolve after more
        /// objects have been registered.
        /// </summary>
        public void TryDeserialize()
        {
            if (JobjCache != null)
                Deserialize(null, JobjCache);
        }
        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj == null)
                return;
            // Only the first JSON is cached; retries pass the cache back in, and it is dropped
            // once the device ID resolves.
            if (JobjCache == null)
                JobjCache = jobj;
            Name = jobj["Name"].ToString();
            IP = jobj["IP"].ToString();
            Port = jobj["Port"].ToObject<int>();
            if (jobj["CheckPort"] != null)
                CheckPort = jobj["CheckPort"].ToObject<bool>();
            if (jobj["Dev"] != null)
            {
                // Only the stored device's ID is used, and Guid.Empty never matches.
                var simpleSerialize = Global.Instance.SimpleSerializes.ToList().Where(x => x.ID == jobj["Dev"]["ID"].JTokenToGuid() && x.ID != Guid.Empty).FirstOrDefault();
                if (simpleSerialize != null)
                {
                    JobjCache = null;
                    try
                    {
                        // A drawing links its Model rather than itself; items and other comm
                        // owners link directly. Errors here are swallowed.
                        if (simpleSerialize is SDrawing sd)
                            Dev = sd.Model;
                        else if (simpleSerialize is BradeZo.Items.IItem item)
                            Dev = item;
                        else if (simpleSerialize is ICommuOwner owner)
                            Dev = owner;
                    }
                    catch { }
                }
                else
                {
                    // Each retry reschedules itself while the ID is still missing, and a new call
                    // cancels any retry still pending on this instance.
                    delayTask.Action(() => { Deserialize(null, JobjCache); });
                }
            }
        }
    }
}
