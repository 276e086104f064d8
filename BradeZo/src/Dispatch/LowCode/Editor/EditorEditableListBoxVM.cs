/*
 * Saves and restores an EditorEditableListBox collection (LBItems) as JSON for an endpoint editor.
 * Serialize writes the collection ID and an Items array. A nested EditableItemsControl value is
 * stored only by its ID under "Value[ID]" together with Action. Deserialize rebuilds LBItems,
 * resolves each referenced ID through Global.Instance and sets the found control's Parent to the
 * new collection. It then assigns Value and notifies Parent. Unlike the named editors, items here
 * carry no Name or Addition.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorEditableListBoxVM : EndpointEditor
    {
        private static Type viewType = typeof(EditorEditableListBox);

        public override Type ViewType
        {
            get { return viewType; }
        }


        public override JObject Serialize()
        {
            // A null Value is saved as an empty string, which Deserialize cannot read back. The
            // restore then ends in the catch with Value unchanged.
            if (Value == null) return new JObject(new JProperty("Value", ""));
            var fan = Value as EditorEditableListBox.LBItems;
            var val = new JObject();
            val.Add(new JProperty("ID", fan.ID));
            var arr = new JArray();
            foreach (var sm in fan.Items)
            {
                // A nested entry holds just two keys, "Value[ID]" and "Action". The nested
                // control's own contents are not written here.
                if (sm.Value is EditableItemsControl eic)
                {
                    JObject jo = new JObject();
                    jo.Add(new JProperty("Value[ID]", eic.ID));
                    jo.Add(new JProperty("Action", sm.Action));
                    arr.Add(jo);
                }
                else
                {
                    // Plain items are serialized whole, but only Action and Value are read back,
                    // with Value read as a string.
                    var jo = JObject.FromObject(sm);
                    arr.Add(jo);
                }
            }
            val.Add(new JProperty("Items", arr));
            var rtn = new JObject();
            rtn.Add(new JProperty("Value", val));
            rtn.Add(new JProperty("ValueType", Value.GetType().FullName));
            return rtn;
        }

        public override void Deserialize(JToken jvalue)
        {
            try
            {
                var val = jvalue["Value"];
                long id = val["ID"].ToObject<long>();
                var arr = val["Items"] as JArray;
                EditorEditableListBox.LBItems items = new EditorEditableListBox.LBItems();
                items.ID = id;
                // The collection ID is passed to Global.Instance.IdAdd as soon as it is parsed.
                Global.Instance.IdAdd(id);
                bool action = false;
                foreach (var jt in arr)
                {
                    if (jt["Action"] != null)
                        action = jt["Action"].ToObject<bool>();
                    EditorEditableListBox.LBItem fi = new EditorEditableListBox.LBItem();
                    fi.Action =action;
                    // A "Value[ID]" key marks a nested control. The list-box lookup takes
                    // precedence over the key-value one, and a miss on both leaves the value unset
                    // here.
                    if (jt["Value[ID]"] != null)
                    {
                        long lbid=jt["Value[ID]"].ToObject<long>();
                        var lbitems=Global.Instance.GetLBItems(lbid);
                        var kvitems = Global.Instance.GetKVItems(lbid);
                        if (lbitems != null)
                        {
                            fi.Value = lbitems;
                            if (fi.Value is EditableItemsControl eic)
                            {
                                eic.Parent = items;
                            }
                        }
                        else if (kvitems != null)
                        {
                            fi.Value = kvitems;
                            if (fi.Value is EditableItemsControl eic)
                            {
                                eic.Parent = items;
                            }
                        }
                    }
                    else
                    {
                        var value = jt["Value"].ToString();
                        fi.Value = value;
                    }      
                    items.Add(fi);
                }
                Value = items;
                // Parent gets the rebuilt LBItems along with ValueType, which is object for this
                // editor.
                Parent.EditorValueInput(Value, ValueType);
            }
            catch { }
        }

        public override Type ValueType { get; set; } = typeof(object);
    }
}
