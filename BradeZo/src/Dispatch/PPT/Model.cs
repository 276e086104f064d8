/*
 * Models a list of name/value/comment entries that round-trips through Newtonsoft JObject form and
 * can be deep-copied. EditableInfoType owns the list and hands each entry's reading, writing and
 * copying to EditableItemType. The JSON shape is an object with an "Items" array of objects that
 * carry Name, Value and Comment.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Viewer.View;
using System;
using DalmeTo;

namespace BradeZo.Dispatch.PPT
{
    public class EditableItemType : ISerialize, ICopiable
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Each of the three keys must exist: the JObject indexer returns null for a missing key,
        /// and ToString on it then throws. The obj argument is not used.
        /// </summary>
        public void Deserialize(Object obj, JObject jobj)
        {
            Name = jobj["Name"].ToString();
            Value = jobj["Value"].ToString();
            Comment = jobj["Comment"].ToString();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", this.Name));
            jobj.Add(new JProperty("Value", this.Value));
            jobj.Add(new JProperty("Comment", this.Comment));
            return jobj;
        }

        /// <summary>
        /// Copies the three strings into a new instance; src is ignored.
        /// </summary>
        public ICopiable IClone(object src = null)
        {
           var clone = new EditableItemType();
            clone.Name = this.Name;
            clone.Value = this.Value;
            clone.Comment = this.Comment;
            return clone;
        }
    }
    public class EditableInfoType : ISerialize, ICopiable
    {
        public Model.Global.SafeListObserverable<EditableItemType> Items { get; set; } = new Model.Global.SafeListObserverable<EditableItemType>();
        /// <summary>
        /// New entries are appended to whatever Items already holds. A missing "Items" key leaves
        /// the list unchanged. Each array element is read as an object.
        /// </summary>
        public void Deserialize(Object obj, JObject jobj)
        {
            if (jobj["Items"] != null)
            {
                var jarr = jobj["Items"] as JArray;
                foreach (var item in jarr)
                {
                    var jobjItems = item as JObject;
                    var variableItem = new EditableItemType();
                    variableItem.Deserialize(this, jobjItems);
                    Items.Add(variableItem);
                }
            }

        }

        /// <summary>
        /// Each entry is cloned separately, so editing an entry of the copy does not change the
        /// source entries.
        /// </summary>
        public ICopiable IClone(object src = null)
        {
           var clone = new EditableInfoType();
            
            Items.Foreach( item =>
            {
                var bas = item.IClone() ;
                clone.Items.Add( bas as EditableItemType);
            } );
            return clone;
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            var jarr = new JArray();
            Items.Foreach(item =>
            {
                var jobjItems = item.Serialize();
                jarr.Add(jobjItems);
            });
            jobj.Add(new JProperty("Items", jarr));
            return jobj;
        }



    }

}
