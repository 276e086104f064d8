using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using System;
using System.Security.Cryptography;
using System.Windows;
using DalmeTo;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 三维全集动作类型
    /// </summary>
    public class _3DActionFrameType : ISerialize
    {
        /// <summary>
        /// 模型路径
        /// </summary>
        public string ModulePath { get; set; }

        /// <summary>
        /// 父级
        /// </summary>
        public _3DModuleInfo Parent { get; set; }

        /// <summary>
        /// ID ，关联其他的子项
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 在父级中的ID
        /// </summary>
        public int Idx { get => Parent.Frames.IndexOf(this); }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));
            jobj.Add(new JProperty("ModulePath", ModulePath));
            jobj.Add(new JProperty("ID", ID.ToString()));
            JArray jarr = new JArray();
            // Items are written in collection order, and Deserialize appends them back in that
            // order.
            this.Items.Foreach((item) =>
            {
                var _jobj = item.Serialize();
                jarr.Add(_jobj);
            });
            jobj.Add(new JProperty("Items", jarr));
            return jobj;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj[@"Name"] != null)
                Name = jobj["Name"].ToObject<string>();
            if (jobj[@"ModulePath"] != null)
                ModulePath = jobj["ModulePath"].ToObject<string>();
            // A missing ID is replaced with a new Guid, so every loaded frame ends up with one.
            if (jobj[@"ID"] != null)
                ID = jobj["ID"].ToObject<Guid>();
            else
                ID = Guid.NewGuid();

            if (jobj[@"Items"] != null)
            {
                JArray jarr = jobj[@"Items"] as JArray;
                // Each item gets this frame as its Parent before it deserializes. Items are
                // appended to any that already exist.
                foreach (var fr in jarr)
                {
                    _3DActionItemType at = new _3DActionItemType() { Parent = this };
                    at.Deserialize(this, fr as JObject);
                    Items.Add(at);
                }
            }
        }

        /// <summary>
        /// 子项集合
        /// </summary>
        public SmartArray<_3DActionItemType> Items { get; set; } = new SmartArray<_3DActionItemType>();
    }
}
