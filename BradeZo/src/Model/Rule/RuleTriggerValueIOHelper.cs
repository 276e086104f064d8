using BradeZo.Model.Interface;

namespace BradeZo.Model.Rule;

public static class RuleTriggerValueIOHelper
{
    /// <summary>
    /// Typed ports for Global.InitTriggerLogic, which calls these by name through using static
    /// (a using static does not offer extension methods that way, so these take no this).
    /// </summary>
    public static ParaInputs Add<T>(ParaInputs inputs, string name, string description, bool required = true)
    {
        return inputs.AddI<T>(name, description, required);
    }

    public static ParaOutputs Add<T>(ParaOutputs outputs, string name, string description)
    {
        return outputs.AddO<T>(name, description);
    }

    /// <summary>
    /// Returns null unless the port is the value port of exactly T in its direction. For example,
    /// an int input requested as long gives null.
    /// </summary>
    public static IRuleTriggerValueIO<T> ToObject<T>(IRuleTriggerIO io)
    {
        if (io == null) return null;
        if (io.Direction == RuleTriggerIODirection.Input)
            return io as RuleTriggerValueInput<T>;
        if (io.Direction == RuleTriggerIODirection.Output)
            return io as RuleTriggerValueOutput<T>;
        return null;
    }

    public static RuleTriggerValueOutput<T> ToObject<T>(RuleTriggerIOOutput io)
    {
        if (io == null) return null;
        return io as RuleTriggerValueOutput<T>;
    }
}
