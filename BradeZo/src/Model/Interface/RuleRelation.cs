/*
 * Pairs a rule with whether it is related as a rule parameter or as a trigger parameter.
 */
namespace BradeZo.Model.Interface
{
    public class RuleRelation
    {
        public enum RelationTypeEnum
        {
            AsRulePara,
            AsRuleTriggerPara
        }

        public RuleN RelationRule { get; set; }
        public RelationTypeEnum RelationType { get; set; }
    }
}
