/*
 * Input port list whose Add marks each port as an input before storing it, and whose AddI creates
 * a typed input port and returns the list.
 */
using BradeZo.Model.Interface;

namespace BradeZo.Model.Rule;

public class ParaInputs : RuleTriggerIOs
{
    public new ParaInputs Add(IRuleTriggerIO io)
    {
        io.Direction = RuleTriggerIODirection.Input;
        return base.Add(io) as ParaInputs;
    }

    public ParaInputs AddI<T>(string name, string description, bool required = true)
    {
        return Add(new RuleTriggerValueInput<T>(name, description, required));
    }
}
