/*
 * Untyped output port; its named constructor passes required as false and sets Direction to
 * Output.
 */
using BradeZo.Model.Interface;

namespace BradeZo.Model.Rule;

public class RuleTriggerIOOutput : RuleTriggerIO
{
    public RuleTriggerIOOutput()
    {
    }

    public RuleTriggerIOOutput(string name, string description) : base(name, description, false)
    {
        Direction = RuleTriggerIODirection.Output;
    }
}
