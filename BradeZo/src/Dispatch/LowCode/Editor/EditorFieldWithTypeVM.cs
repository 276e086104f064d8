/*
 * Saves and restores a list of DatabaseFieldType entries as JSON for an endpoint editor. Serialize
 * writes the entries with a non-blank Name into an Items array. Deserialize builds a new
 * ObservableCollection from that array, assigns it to Value and passes it to Parent. No collection
 * ID is involved.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;
using System.Collections.ObjectModel;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorFieldWithTypeVM : EndpointEditor
    {
        private static Type viewType = typeof(EditorFieldWithType);

        public override Type ViewType
        {
            get { return viewType; }
        }

        public override JObject Serialize()
        {
            if (Value == null) return new JObject(new JProperty("Value", ""));
            var fan = Value as ObservableCollection<DatabaseFieldType>;
            var arr = new JArray();
            foreach (var sm in fan)
            {
                // Entries with a null, empty or whitespace Name are dropped, so they disappear
                // after a save and reload.
                if (string.IsNullOrWhiteSpace(sm.Name)) continue;
                var jo = JObject.FromObject(sm);
                arr.Add(jo);
            }
            var val = new JObject();
            val.Add(new JProperty("Items", arr));
            var rbo=new JObject();
            rbo.Add(new JProperty("Value", val));
            rbo.Add(new JProperty("ValueType", Value.GetType().FullName));
            return rbo;
        }

        public override void Deserialize(JToken jvalue)
        {
            try
            {
                // Unlike the other editors, the stored Value holds only Items, with no ID.
                var val = jvalue["Value"];
                var arr = val["Items"] as JArray;
                ObservableCollection<DatabaseFieldType> fields=new ObservableCollection<DatabaseFieldType>();
                foreach (var jt in arr)
                {
                    DatabaseFieldType fi= new DatabaseFieldType();
                    // Each entry must carry Name, ValueType, Addition, ConflictDetect and
                    // DefaultValue. A missing key throws, the catch swallows it, and Value and
                    // Parent are left untouched.
                    fi.Name= jt["Name"].ToString();
                    fi.ValueType= jt["ValueType"].ToString();
                    fi.Addition= jt["Addition"].ToString();
                    fi.ConflictDetect=jt["ConflictDetect"].ToObject<bool>();
                    fi.DefaultValue= jt["DefaultValue"].ToString();
                    fields.Add(fi);
                }
                Value = fields;
                Parent.EditorValueInput(Value, ValueType);
            }
            catch { }
        }

        public override Type ValueType { get; set; } = typeof(object);
    }
}
