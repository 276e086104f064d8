/*
 * Output port list whose Add marks each port as an output before storing it; AddO creates a typed
 * output port and returns the list.
 */
using BradeZo.Model.Interface;

namespace BradeZo.Model.Rule;

public class ParaOutputs : RuleTriggerIOs
{
    public new ParaOutputs Add(IRuleTriggerIO io)
    {
        io.Direction = RuleTriggerIODirection.Output;
        return base.Add(io) as ParaOutputs;
    }

    public ParaOutputs AddO<T>(string name, string description)
    {
        return Add(new RuleTriggerValueOutput<T>(name, description));
    }
}
