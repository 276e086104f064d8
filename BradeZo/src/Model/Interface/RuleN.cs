/*
 * A named rule template that holds typed parameters; it can be cloned for each use and saved to or
 * restored from JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Interface
{
    public class RuleN : IRuleN, DalmeTo.ISerialize
    {
        public string Name { get; set; }
        string showName = "";
        public string ShowName
        {
            get
            {
                // An empty display name is filled lazily from Name through CoreHelper.Map. Setting
                // it back to "" makes the next read map it again.
                if (showName == "")
                    showName = CoreHelper.Map(Name);
                return showName;
            }
            set
            {
                showName = value;
            }
        }
        public string Description { get; set; }

        public RuleParaCollection Paras { get; set; }=new RuleParaCollection();
        public RuleType RuleType { get; set; }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));
            jobj.Add(new JProperty("Paras", Paras.Serialize()));
            return jobj;
        }

        /// <summary>
        /// Only parameter values are restored, and only into parameters that already exist in
        /// Paras; Name is not read and obj is ignored.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            var paraToken = jobj["Paras"];
            Paras.Deserialize(null, paraToken as JObject);
        }

        public RuleParaValue<T> SetPara<T>(string name, string description)
        {
            var para = new RuleParaValue<T>();
            para.Name = name;
            para.Description = description;
            this.Paras.Add(para);
            return para;
        }
        public RuleN Clone()
        {
            var rule = new RuleN();
            rule.Name = Name;
            rule.RuleType = this.RuleType;
            rule.Description = Description;
            // The clone shares RuleType with the source, while its parameters are cloned with the
            // new rule as their parent.
            rule.Paras = Paras.Clone(rule);
            return rule;
        }
    }

}
