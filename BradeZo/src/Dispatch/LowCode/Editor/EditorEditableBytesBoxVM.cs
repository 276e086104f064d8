/*
 * Saves and restores an EditorEditableBytesBox collection as JSON for an endpoint editor.
 * Serialize writes the collection ID and one entry per item. An item whose value is a nested
 * EditableItemsControl is stored by that control's ID under "Value[ID]" rather than inline.
 * Deserialize reverses this: it resolves each ID through Global.Instance, points the nested
 * control at the new collection, recomputes bit offsets and hands the result to Parent. A nested
 * control must already be resolvable through Global.Instance when an item refers to it.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorEditableBytesBoxVM : EndpointEditor
    {
        private static Type viewType = typeof(EditorEditableBytesBox);

        public override Type ViewType
        {
            get { return viewType; }
        }

        public override JObject Serialize()
        {
            // A null Value is written as an empty-string Value with no ValueType. Deserialize
            // cannot index into that string, so restoring it throws into the catch and leaves
            // Value unchanged.
            if (Value == null)
                return new JObject(new JProperty("Value", ""));
            EditorEditableBytesBox.BytesItems bia = Value as EditorEditableBytesBox.BytesItems;
            JObject val = new JObject();
            val.Add(new JProperty("ID", bia.ID));
            JArray ja = new JArray();
            foreach (EditorEditableBytesBox.BytesItem bi in bia.Items)
            {
                // A nested control is saved by reference, as its ID plus the item's own fields, so
                // none of its contents are written here.
                if (bi.Value is EditableItemsControl eic)
                {
                    JObject jo = new JObject();
                    jo.Add(new JProperty("Name", bi.Name));
                    jo.Add(new JProperty("Value[ID]", eic.ID));
                    jo.Add(new JProperty("Addition", bi.Addition));
                    jo.Add(new JProperty("Action", bi.Action));
                    jo.Add(new JProperty("BitsLength", bi.BitsLength));
                    ja.Add(jo);
                }
                else
                {
                    // A plain item is written with all its public properties. Deserialize reads
                    // Value back with ToString, so a stored number 5 returns as the string "5".
                    var jo = JObject.FromObject(bi);
                    ja.Add(jo);
                }
            }
            val.Add(new JProperty("Items", ja));
            JObject rtnval = new JObject();
            rtnval.Add(new JProperty("Value", val));
            rtnval.Add(new JProperty("ValueType", Value.GetType().FullName));
            return rtnval;
        }

        public override void Deserialize(JToken jvalue)
        {
            try
            {
                // Expected shape: {"Value":{"ID":7,"Items":[...]},"ValueType":"..."}. A missing
                // Name, Addition or BitsLength key in any item throws, and the catch then drops
                // the whole restore.
                var val = jvalue["Value"];
                long id = val["ID"].ToObject<long>();
                var arr = val["Items"] as JArray;
                EditorEditableBytesBox.BytesItems bis = new EditorEditableBytesBox.BytesItems();
                bis.ID = id;
                Global.Instance.IdAdd(id);
                bool action = false;
                foreach (var jt in arr)
                {
                    var name = jt["Name"].ToString();
                    var addition = jt["Addition"].ToString();
                    if (jt["Action"] != null)
                        action = jt["Action"].ToObject<bool>();
                    var bl = jt["BitsLength"].ToObject<int>();
                    EditorEditableBytesBox.BytesItem bi = new EditorEditableBytesBox.BytesItem();
                    bi.Name = name;
                    bi.Addition = addition;
                    bi.Action = action;
                    bi.BitsLength = bl;
                    // The list-box lookup is tried before the key-value one, so it wins if both
                    // find the ID. If neither finds it, the item is added without a value being
                    // set here.
                    if (jt["Value[ID]"] != null)
                    {
                        long lbid = jt["Value[ID]"].ToObject<long>();
                        var lbitems = Global.Instance.GetLBItems(lbid);
                        var kvitems = Global.Instance.GetKVItems(lbid);
                        if (lbitems != null)
                        {
                            bi.Value = lbitems;
                            if (bi.Value is EditableItemsControl eic)
                            {
                                eic.Parent = bis;
                            }
                        }
                        else if (kvitems != null)
                        {
                            bi.Value = kvitems;
                            if (bi.Value is EditableItemsControl eic)
                            {
                                eic.Parent = bis;
                            }
                        }
                    }
                    else
                    {
                        var value = jt["Value"].ToString();
                        bi.Value = value;
                    }
                    bis.Add(bi);
                }
                // Bit offsets are recomputed once, after every item is added and before the
                // collection becomes Value.
                bis.ChangeBitsOffset();
                Value= bis;
                Parent.EditorValueInput(Value, ValueType);
            }
            catch { }
        }

        public override Type ValueType { get; set; } = typeof(object);
    }
}
