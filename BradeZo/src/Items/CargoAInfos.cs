/*
 * Keeps a named list of CargoAInfo entries that can be looked up, cloned and round-tripped through
 * JSON. Entries are matched by Name, but nothing stops two entries from sharing a name, and lookup
 * and removal by name act on the first match only. Serialize writes each entry as its Name, a
 * string form of Value and its TypeName. Deserialize rebuilds Type from that name and converts the
 * stored value back to it.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BradeZo.Items
{
    /// <summary>
    /// 序列化类型的时候需要的属性
    /// </summary>
    public class CargoAInfos : DalmeTo.ISerialize
    {
        /// <summary>
        /// 序列化类型的时候需要的属性
        /// </summary>
        public SafeListObserverable<CargoAInfo> Infos { get; set; } = new SafeListObserverable<CargoAInfo>();


        public void Add(CargoAInfo ainfo)
        {
            Infos.Add(ainfo);
        }

        /// <summary>
        /// Type comes from the value itself, so a null value gives an entry with a null Type, which
        /// Serialize then writes as a null TypeName.
        /// </summary>
        public void Add(string name, object value)
        {
            Infos.Add(new CargoAInfo()
            {
                Name = name,
                Value = value,
                Type = value?.GetType()
            });
        }

        public void Remove(CargoAInfo ainfo)
        {
            Infos.Remove(ainfo);
        }

        public void Remove(string name)
        {
            var ainfo = Infos.Where((x) => x.Name == name).FirstOrDefault();
            if (ainfo != null)
            {
                Infos.Remove(ainfo);
            }
        }
        public CargoAInfo this[string name]
        {
            get
            {
                return Infos.Where(x => x.Name == name).FirstOrDefault();
            }
        }

        /// <summary>
        /// Each entry is cloned into a new list, so adding or removing entries in the copy leaves
        /// this list alone. CargoAInfo.Clone copies the Value reference, so values of reference
        /// types are shared between the two.
        /// </summary>
        public CargoAInfos Clone()
        {
            var clone = new CargoAInfos();
            Infos.Foreach((info) => 
            {
                clone.Infos.Add(info.Clone());
            });
            return clone;
        }
        public void Deserialize(object obj, JObject jobj)
        {
            // Clearing first means a JSON object without an Infos key leaves this collection empty
            // rather than keeping the old entries.
            Infos.Clear();
            if (jobj["Infos"] != null)
            {
                var jarr = jobj["Infos"] as JArray;
                foreach (var item in jarr)
                {
                    var ainfo = (item as JObject);

                    var info = new CargoAInfo();
                    info.Name = ainfo["Name"].ToObject<string>();


                    var typename = ainfo["TypeName"].ToObject<string>();
                    // When the type name is empty or cannot be resolved, the entry keeps only its
                    // Name, and Type and Value stay null.
                    var type = string.IsNullOrEmpty(typename) ? null : Type.GetType(typename);
                    if (type!= null)
                    {
                        info.Type = type;
                        if(ainfo["Value"] is JValue jvalue)
                        {
                            // A value that does not convert to the recorded type is dropped
                            // without error and Value stays null, so one bad entry does not stop
                            // the rest from loading.
                            try { info.Value = jvalue.ToObject(type);}
                            catch { }
                        }
                    }

                    Infos.Add(info);
                }
            }
        }

        public JObject Serialize()
        {
            JArray jarr = new JArray();

            Infos.Foreach((info) =>
            {
                var ainfo = new JObject();
                ainfo.Add(new JProperty("Name", info.Name));
                ainfo.Add(new JProperty("Value", CoreHelper.convertToString(
                                            info.Value)));
                ainfo.Add(new JProperty("TypeName", info.TypeName));
                jarr.Add(ainfo);
            });

            var jobj = new JObject();
            jobj.Add(new JProperty("Infos", jarr));
            return jobj;

        }

    }
}
