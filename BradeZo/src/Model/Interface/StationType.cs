/*
 * Names a station type and keeps observable lists of its stations and paths. Only Name is
 * serialized, so after Deserialize both lists start empty. Deserialize appends the instance when
 * it is given a list, and ToString returns Name for display.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Viewer.View;
using System.Collections;
using System.Collections.Generic;
using static BradeZo.Model.Global;

namespace BradeZo.Model.Interface
{
    public class StationType : IStationType, DalmeTo.ISerialize
    {
        public string Name { get; set; }
        public SafeListObserverable<IStation> Stations { get; set; } = new SafeListObserverable<IStation>();
        public SafeListObserverable<IPathModel> Paths { get; set; } = new SafeListObserverable<IPathModel>();

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty(nameof(this.Name), this.Name));
            return jobj;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            this.Name = jobj[nameof(this.Name)].ToObject<string>();
            if (obj is IList list)
            {
                list.Add(this);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
