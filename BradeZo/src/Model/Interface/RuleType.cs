/*
 * Groups rules under one named type: ShowName maps Name for display once and caches it, and
 * AddRule stores a rule in Rules and points the rule back at this type.
 */
using BradeZo.Viewer.View;

namespace BradeZo.Model.Interface
{
    public class RuleType : IRuleType
    {
        public string Name { get; set; }
        string showName = "";
        public string ShowName
        {
            get
            {
                if (showName == "")
                    showName = CoreHelper.Map(Name);
                return showName;
            }
            set => showName = value;
        }
        public string Description { get; set; }

        public Global.SafeListObserverable<RuleN> Rules { get; set; } = new Global.SafeListObserverable<RuleN>();

        /// <summary>
        /// This also sets the back-reference that RuleCollection.Take filters on by type name.
        /// </summary>
        public void AddRule(RuleN rule)
        {
            Rules.Add(rule);
            // This overwrites any earlier owner, but does not remove the rule from that type's
            // Rules.
            rule.RuleType = this;
        }
    }
}
