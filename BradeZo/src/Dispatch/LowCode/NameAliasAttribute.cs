using System;

namespace BradeZo
{
    /// <summary>
    /// The display name of a property, read by the GetNameAlias helpers of the low-code, rule and
    /// task editors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NameAliasAttribute : Attribute
    {
        public string Name { get; }
        public NameAliasAttribute(string name)
        {
            Name = name;
        }
    }
}
