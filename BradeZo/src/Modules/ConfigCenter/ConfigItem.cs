/*
 * A single field in a configuration schema tree, holding a name, a value type, a remark and
 * ordered children, where each child points back to its parent. DeepClone copies a subtree with
 * fresh IDs, while Serialize and Deserialize turn it into nested JSON objects and back.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.ConfigCenter
{
    public class ConfigItem : ISerialize
    {
        public bool IsRoot { get; set; } = false;
        public Guid ID { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "";
        public ConfigTypeEnum Type { get; set; } = ConfigTypeEnum.String;
        public string Remark { get; set; } = "";
        public ConfigItem Parent { get; set; }

        /// <summary>
        /// Children are ordered; ColumnConfigViewer uses their index to place rows and watches this
        /// collection for changes.
        /// </summary>
        public SmartArray<ConfigItem> Children { get; set; } = new SmartArray<ConfigItem>();

        public ConfigItem DeepClone()
        {
            ConfigItem item = null;

            // A root is rebuilt as a ConfigRoot, so a cloned schema keeps its root type.
            if(IsRoot) item = new ConfigRoot();
            else item = new ConfigItem();

            item.IsRoot = IsRoot;
            item.Name = Name;
            item.Type = Type;
            // Every node in the copy gets a new ID, so the clone never shares IDs with the source
            // tree.
            item.ID = Guid.NewGuid();
            item.Remark = Remark;

            foreach(ConfigItem child in Children)
            {
                var child_clone = child.DeepClone();
                // Each copied child is pointed at the new parent, while the clone that is returned
                // keeps the constructor's null Parent.
                child_clone.Parent = item;
                item.Children.Add(child_clone);
            }

            return item;
        }

        /// <summary>
        /// IsRoot and Parent are not read from JSON: the root's type comes from the caller that
        /// constructs it, and each child's Parent is set from the nesting in the data.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            Name = jobj["Name"].ToString();
            ID = Guid.Parse(jobj["ID"].ToString());
            Type = (ConfigTypeEnum)jobj["Type"].ToObject<int>();
            Remark = jobj["Remark"].ToString();

            JArray jChildren = jobj["Children"] as JArray;
            // Each entry becomes a new ConfigItem, so ConfigRoot-specific defaults apply only to
            // the top node.
            foreach(JToken jct in jChildren)
            {
                ConfigItem child = new ConfigItem();
                child.Deserialize(this,jct as JObject);
                child.Parent = this;
                Children.Add(child);
            }
        }

        public JObject Serialize()
        {
            JObject obj = new JObject();

            obj.Add(new JProperty("ID",ID));
            obj.Add(new JProperty("Name",Name));
            obj.Add(new JProperty("Type",(int)Type));
            obj.Add(new JProperty("Remark",Remark));
            // The parent's ID is written as a string, with an empty string for a top node;
            // Deserialize ignores it and relinks children by nesting instead.
            obj.Add(new JProperty("Parent",Parent == null ? "":Parent.ID.ToString()));

            JArray jChildren = new JArray();
            foreach(var child in Children)
                jChildren.Add(child.Serialize());

            obj.Add(new JProperty("Children",jChildren));

            return obj;
        }
    }
}
