/*
 * Saves and restores an EditorEditableListView key-value collection (KVItems) as JSON for an
 * endpoint editor. Serialize writes the collection ID and per-item entries. An item holding a
 * nested EditableItemsControl is stored as Name, the control's ID under "Value[ID]", Addition and
 * Action. Deserialize rebuilds KVItems, resolves nested IDs through Global.Instance, points each
 * found control's Parent at the new collection, then sets Value and notifies Parent. Referenced
 * controls must already be resolvable through Global.Instance when this runs.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;

namespace BradeZo.Dispatch.LowCode.Editor
{
    public class EditorEditableListViewVM : EndpointEditor
    {
        private static Type viewType = typeof(EditorEditableListView);

        public override Type ViewType
        {
            get { return viewType; }
        }

        public override JObject Serialize()
        {
            // A null Value is written as an empty-string Value. Restoring that form throws on the
            // ID lookup and is absorbed by the catch.
            if (Value == null) return new JObject(new JProperty("Value", ""));
            var fan = Value as EditorEditableListView.KVItems;
            var val = new JObject();
            val.Add(new JProperty("ID", fan.ID));
            var arr = new JArray();
            foreach (var sm in fan.Items)
            {
                // The nested control is saved by ID only, so its items are not included in this
                // JSON.
                if (sm.Value is EditableItemsControl eic)
                {
                    JObject jo = new JObject();
                    jo.Add(new JProperty("Name", sm.Name));
                    jo.Add(new JProperty("Value[ID]", eic.ID));
                    jo.Add(new JProperty("Addition", sm.Addition));
                    jo.Add(new JProperty("Action", sm.Action));
                    arr.Add(jo);
                }
                else
                {
                    // Plain items are serialized with all public properties. Value comes back
                    // through ToString, so 3.5 is restored as "3.5".
                    var jo = JObject.FromObject(sm);
                    arr.Add(jo);
                }
            }
            val.Add(new JProperty("Items", arr));
            var rtn=new JObject();
            rtn.Add( new JProperty("Value", val));
            rtn.Add(new JProperty("ValueType", Value.GetType().FullName));
            return rtn;
        }

        public override void Deserialize(JToken jvalue)
        {
            try
            {
                // Each item needs Name and Addition keys. A missing one throws a null reference
                // and abandons the whole restore in the catch.
                var val = jvalue["Value"];
                long id = val["ID"].ToObject<long>();
                var arr = val["Items"] as JArray;
                EditorEditableListView.KVItems items = new EditorEditableListView.KVItems();
                items.ID = id;
                Global.Instance.IdAdd(id);
                bool action = false;
                foreach (var jt in arr)
                {
                    var name = jt["Name"].ToString();
                    var addition = jt["Addition"].ToString();
                    if (jt["Action"] != null)
                        action = jt["Action"].ToObject<bool>();
                    EditorEditableListView.Item fi = new EditorEditableListView.Item();
                    fi.Name = name;
                    fi.Addition = addition;
                    fi.Action = action;
                    // Resolution tries list-box items before key-value items. A nested list can
                    // therefore be either kind, and a hit is re-parented to the new KVItems.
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
                // Parent is notified only after every item parses.
                Parent.EditorValueInput(Value, ValueType);
            }
            catch { }
        }

        public override Type ValueType { get; set; } = typeof(object);
    }
}
