using BradeZo.UControl;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DalmeTo;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EU = BradeZo.Model;
using BradeZo.Model;
using System.Windows.Shapes;
using Line = System.Windows.Shapes.Line;
using System.Security.Policy;
using System.Collections.Concurrent;
using static BradeZo.Model.Navigation.RouteHelper;
using System.Threading.Channels;
using static BradeZo.Viewer.View._3DModuleInfo;
using System.Windows.Markup;

namespace BradeZo.Viewer.View
{
    public class _3DActionItemType : ISerialize
    {
        public _3DActionFrameType Parent { get; set; }
        /// <summary>
        /// Position in the parent frame's Items; Parent must be set before this is read.
        /// </summary>
        public int Idx { get => Parent.Items.IndexOf(this); }
        public Guid ID { get; set; }
        public string GetTransformsInfoString()
        {
            var jarr = new JArray();
            Transforms.Foreach((transform) =>
            {
                var jobj = transform.Serialize();
                jarr.Add(jobj);
            });
            return jarr.ToString();
        }
        /// <summary>
        /// Not a display label: a JSON text holding the parent frame's ID and this item's ID, so it
        /// changes with either ID.
        /// </summary>
        public string Name
        {
            get
            {
                var json = new JObject();
                json.Add(new JProperty("ParentID", Parent.ID));
                json.Add(new JProperty("ID", ID));
                return json.ToString();
            }
        }
        public DalmeTo.SmartArray<_3DTransform> Transforms { get; set; } = new DalmeTo.SmartArray<_3DTransform>();

        /// <summary>
        /// A fresh ID per instance; Deserialize replaces it when the JSON has one.
        /// </summary>
        public _3DActionItemType()
        {
            ID = Guid.NewGuid();
        }
        public JObject Serialize()
        {
            var json = new JObject();
            json.Add(new JProperty("ID", ID.ToString()));
            var transarr = new JArray();
            Transforms.Foreach((trans) =>
            {
                var jobj = trans.Serialize();
                transarr.Add(jobj);
            });
            json.Add(new JProperty("Transforms", transarr));
            return json;
        }

        /// <summary>
        /// Appends to Transforms without clearing it, so loading into a filled item keeps the old
        /// entries.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj["ID"] != null) ID = jobj["ID"].ToObject<Guid>();
            else ID = Guid.NewGuid();
            if (jobj["Transforms"] != null)
            {
                var arr = jobj["Transforms"] as JArray;
                foreach (var i in arr)
                {
                    _3DTransform transform = new _3DTransform();
                    transform.Deserialize(this, i as JObject);
                    Transforms.Add(transform);
                }
            }
        }

        /// <summary>
        /// Expects a JSON array of objects with "name" and a nine-number "transform" in X, Y, Z,
        /// RX, RY, RZ, SX, SY, SZ order, e.g. {"name":"Arm","transform":[0,0,5,0,90,0,1,1,1]}. A
        /// repeated name keeps only its first entry.
        /// </summary>
        public void ParseInfos(string strs)
        {
            try
            {
                Transforms.Clear(); // 清除之前可能保存的Mesh的_3DTransform数据
                // Any parse error is swallowed; as the list was cleared first, it then holds only
                // the entries read before the failure.
                JArray jarr = JArray.Parse(strs);
                foreach (var i in jarr)
                {
                    string meshName = i["name"].ToString();
                    // 判断是否有该部件：（如果有，不再新增；如果没有，则新增）
                    // .Any(x => x.MeshName == meshName) ==> 判断Transforms中是否有MeshName与meshName相同的值
                    if (!Transforms.Where(x => x.MeshName == meshName).Any())
                    {
                        JArray transArr = i["transform"] as JArray;

                        _3DTransform trans = new _3DTransform();
                        trans.MeshName = meshName;
                        trans.FromActionSetting = true;
                        trans.X = transArr[0].ToObject<double>();
                        trans.Y = transArr[1].ToObject<double>();
                        trans.Z = transArr[2].ToObject<double>();
                        trans.RX = transArr[3].ToObject<double>();
                        trans.RY = transArr[4].ToObject<double>();
                        trans.RZ = transArr[5].ToObject<double>();
                        trans.SX = transArr[6].ToObject<double>();
                        trans.SY = transArr[7].ToObject<double>();
                        trans.SZ = transArr[8].ToObject<double>();
                        Transforms.Add(trans);
                    }
                }
            }
            catch { }
        }
    }
}
