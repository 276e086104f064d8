/*
 * Selects the rules that apply to a runtime situation. Both Take overloads filter
 * Global.Instance.RuleEntitys by rule type name, skip disabled entities, and collect every
 * non-null RuleN that an entity's Check returns. The generic overload first wraps a single value
 * in a new RunTimeInfoCollection. Results are held in Rules and looked up by name through the
 * indexer.
 */
using System.Linq;

namespace BradeZo.Model.Interface
{
    public class RuleCollection
    {
        public Navigation.RouteHelper.SmartArray<RuleN> Rules { get; set; } = new Navigation.RouteHelper.SmartArray<RuleN>();
        public RuleCollection Add(RuleN rule)
        {
            Rules.Add(rule);
            return this;
        }

        public static RuleCollection Take<T>(T value,string ruleName)
        {
            // Stays null when no entity has this rule type, so callers get null rather than an
            // empty collection. If entities exist but all are disabled or fail Check, the result
            // is an empty collection.
            RuleCollection ruleCollection = null;
            var ruleEntities = Global.Instance.RuleEntitys.Where(x => x.Rule.RuleType.Name == ruleName).ToList();
            if(ruleEntities.Count>0)
            {
                ruleCollection = new RuleCollection();
                IRunTimeInfoCollection systemRuntimes = new RunTimeInfoCollection();
                systemRuntimes.Add(value);

                foreach (var ruleEntity in ruleEntities)
                {
                    if (!ruleEntity.Enable)//规则失效
                        continue;

                    var rule=ruleEntity.Check(systemRuntimes);
                    if(rule!=null)
                        ruleCollection.Add(rule);
                }
            }

            return ruleCollection;
        }

        public static RuleCollection Take(IRunTimeInfoCollection runtimes,string ruleName)
        {
            RuleCollection ruleCollection = null;
            var ruleEntities = Global.Instance.RuleEntitys.Where(x => x.Rule.RuleType.Name == ruleName).ToList();
            if (ruleEntities.Count > 0)
            {
                ruleCollection = new RuleCollection();

                foreach (var ruleEntity in ruleEntities)
                {
                    if (!ruleEntity.Enable)//规则失效
                        continue;

                    var rule = ruleEntity.Check(runtimes);
                    if (rule != null)
                        ruleCollection.Add(rule);
                }
            }
            return ruleCollection;
        }

        public RuleN this[string name]
        {
            // Returns the first rule whose name matches exactly, or null when none matches.
            get=>Rules.Where(x => x.Name == name).FirstOrDefault();
        }
    }
}
