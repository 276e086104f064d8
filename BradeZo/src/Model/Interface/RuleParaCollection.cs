/*
 * Keeps the ordered parameters of one rule or trigger and looks them up by value type and by name.
 * It saves and restores them as a JSON array under the key RuleParaCollection.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Model.Interface
{
    public class RuleParaCollection : DalmeTo.ISerialize
    {
        public Global.SafeList<RuleParaN> Paras { get; set; }=new Global.SafeList<RuleParaN>();
        public IRuleN Parent { get; set; }

        public void Add(RuleParaN para)
        {
            Paras.Add(para);
        }

        public void AddRange(IList<RuleParaN> paras)
        {
            Paras.AddRange(paras);
        }

        public void AddRange(params RuleParaN[] paras)
        {
            Paras.AddRange(paras);
        }

        public RuleParaValue<T> Get<T>()
        {
            // The type match is exact: the first parameter whose GenericType is T wins, and a list
            // whose element type is derived or an interface does not match.
            var para = Paras.Where(x => x.GenericType == typeof(T)).FirstOrDefault();
            if (para == null)
                return null;
            return para as RuleParaValue<T>;
        }

        public T Take<T>()
        {
            var para = Paras.Where(x => x.GenericType == typeof(T)).FirstOrDefault();
            if (para == null)
                return default(T);
            return (para as RuleParaValue<T>).Value;
        }

        public T Take<T>(string name)
        {
            // The name comparison ignores case and surrounding spaces. A missing parameter gives
            // default(T), so a missing double reads as 0.
            var para = Paras.Where(x => x.GenericType == typeof(T) && x.Name.ToLower().Trim() == name.ToLower().Trim()).FirstOrDefault();
            if (para == null)
                return default(T);
            return (para as RuleParaValue<T>).Value;
        }

        public RuleParaCollection Clone(IRuleN parent)
        {
            RuleParaCollection clone = new RuleParaCollection();
            clone.Parent = parent;
            this.Paras.Foreach(para =>
            {
                clone.Add(para.Clone(parent));
            });
            return clone;
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            JArray jarr = new JArray();
            this.Paras.Foreach(para =>
            {
                var jpara=para.Serialize();
                jarr.Add(jpara);
            });

            jobj.Add(new JProperty(this.GetType().Name, jarr));

            return jobj;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // The key is the class name, as written by Serialize, and its value must be an array.
            var jarr = jobj[this.GetType().Name] as JArray;
            foreach(var jtoken in jarr)
            {
                var paraName = jtoken["Name"].ToString();
                // Values are restored only into parameters already declared under exactly the same
                // name. Saved entries with unknown names are ignored, and declared parameters
                // missing from the JSON keep their current value.
                var para=this.Paras.Where(x => x.Name == paraName).FirstOrDefault();
                if(para!=null)
                {
                    para.Deserialize(null, jtoken as JObject);
                }
            }
        }
    }
}
