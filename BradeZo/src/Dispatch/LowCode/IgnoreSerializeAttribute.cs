using System;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Marks a node property that Serialize does not write.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreSerializeAttribute : Attribute
    {
    }
}
