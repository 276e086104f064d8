/*
 * Saves and restores an EditorEditableFramesBox collection as JSON, working like the bytes editor
 * but without a BitsLength field. Serialize writes the collection ID and one entry per item. A
 * nested EditableItemsControl value is replaced by its ID under "Value[ID]". Deserialize rebuilds
 * a FramesItems collection, re-attaches nested controls looked up through Global.Instance,
 * recomputes byte offsets and passes the collection to Parent. Each nested control must be
 * resolvable through Global.Instance before this runs.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorEditableFramesBoxVM : EndpointEditor
    {
        private static Type viewType = typeof(EditorEditableFramesBox);

        public override Type ViewType
        {
            get { return viewType; }
        }

        public override JObject Serialize()
        {
            // A null Value becomes {"Value":""}. A later Deserialize of that form fails on the ID
            // lookup, the catch absorbs it, and Value stays as it was.
            if (Value == null)
                return new JObject(new JProperty("Value", ""));
            EditorEditableFramesBox.FramesItems fia = Value as EditorEditableFramesBox.FramesItems;
            JObject val = new JObject();
            val.Add(new JProperty("ID", fia.ID));
            JArray ja = new JArray();
            foreach (EditorEditableFramesBox.FramesItem bi in fia.Items)
            {
                // Only the nested control's ID is stored, alongside the item's Name, Addition and
                // Action.
                if (bi.Value is EditableItemsControl eic)
                {
                    JObject jo = new JObject();
                    jo.Add(new JProperty("Name", bi.Name));
                    jo.Add(new JProperty("Value[ID]", eic.ID));
                    jo.Add(new JProperty("Addition", bi.Addition));
                    jo.Add(new JProperty("Action", bi.Action));
                    ja.Add(jo);
                }
                else
                {
                    // Other items are serialized whole. Deserialize reads only Name, Addition,
                    // Action and Value, and it takes Value as text.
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
                var val = jvalue["Value"];
                long id = val["ID"].ToObject<long>();
                var arr = val["Items"] as JArray;
                EditorEditableFramesBox.FramesItems fis = new EditorEditableFramesBox.FramesItems();
                fis.ID = id;
                // The restored collection ID is handed to Global.Instance.IdAdd before any item is
                // read.
                Global.Instance.IdAdd(id);
                bool action = false;
                foreach (var jt in arr)
                {
                    var name = jt["Name"].ToString();
                    var addition = jt["Addition"].ToString();
                    if (jt["Action"] != null)
                        action = jt["Action"].ToObject<bool>();
                    EditorEditableFramesBox.FramesItem fi = new EditorEditableFramesBox.FramesItem();
                    fi.Name = name;
                    fi.Addition = addition;
                    fi.Action = action;
                    // An ID is resolved as list-box items first and key-value items second. A hit
                    // gets its Parent set to the new collection.
                    if (jt["Value[ID]"] != null)
                    {
                        long lbid = jt["Value[ID]"].ToObject<long>();
                        var lbitems = Global.Instance.GetLBItems(lbid);
                        var kvitems = Global.Instance.GetKVItems(lbid);
                        if (lbitems != null)
                        {
                            fi.Value = lbitems;
                            if (fi.Value is EditableItemsControl eic)
                            {
                                eic.Parent = fis;
                            }
                        }
                        else if (kvitems != null)
                        {
                            fi.Value = kvitems;
                            if (fi.Value is EditableItemsControl eic)
                            {
                                eic.Parent = fis;
                            }
                        }
                    }
                    else
                    {
                        var value = jt["Value"].ToString();
                        fi.Value = value;
                    }
                    fis.Add(fi);
                }
                // Byte offsets are recomputed after the last item is added, so they cover the full
                // list.
                fis.ChangeBytesOffset();
                Value = fis;
                // The rebuilt collection reaches Parent only on success. Any exception above skips
                // this call.
                Parent.EditorValueInput(Value, ValueType);
            }
            catch { }
        }

        public override Type ValueType { get; set; } = typeof(object);
    }
}
