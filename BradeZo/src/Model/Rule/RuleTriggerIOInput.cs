/*
 * Untyped input port; the named constructor sets Direction to Input, while the parameterless one
 * leaves it at its default.
 */
using BradeZo.Model.Interface;

namespace BradeZo.Model.Rule;

public class RuleTriggerIOInput : RuleTriggerIO
{
    public RuleTriggerIOInput()
    {
    }

    public RuleTriggerIOInput(string name, string description, bool required = true) : base(name, description,
        required)
    {
        Direction = RuleTriggerIODirection.Input;
    }
}
