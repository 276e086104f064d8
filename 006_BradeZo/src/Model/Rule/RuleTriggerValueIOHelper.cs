using BradeZo.Model.Interface;

namespace BradeZo.Model.Rule;

public static class RuleTriggerValueIOHelper
{
    /// <summary>
    /// Lets callers chain typed ports, as in inputs.Add&lt;int&gt;(...).Add&lt;bool&gt;(...).
    /// </summary>
    public static ParaInputs Add<T>(this ParaInputs inputs, string name, string description, bool required = true)
    {
        return inputs.AddI<T>(name, description, required);
    }

    public static ParaOutputs Add<T>(this ParaOutputs outputs, string name, string description)
    {
        return outputs.AddO<T>(name, description);
    }

    /// <summary>
    /// Returns null unless the port is the value port of exactly T in its direction. For example,
    /// an int input requested as long gives null.
    /// </summary>
    public static IRuleTriggerValueIO<T> ToObject<T>(this IRuleTriggerIO io)
    {
        if (io == null) return null;
        if (io.Direction == RuleTriggerIODirection.Input)
            return io as RuleTriggerValueInput<T>;
        if (io.Direction == RuleTriggerIODirection.Output)
            return io as RuleTriggerValueOutput<T>;
        return null;
    }

    public static RuleTriggerValueOutput<T> ToObject<T>(this RuleTriggerIOOutput io)
    {
        if (io == null) return null;
        return io as RuleTriggerValueOutput<T>;
    }
}
