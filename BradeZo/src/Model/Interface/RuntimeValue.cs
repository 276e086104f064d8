/*
 * Describes a named runtime entry with a Type, plus a generic subclass that adds a typed Value;
 * Type is set separately from T.
 */
using System;

namespace BradeZo.Model.Interface
{
    public class RunTimeValue<T> : RunTimeInfo,IRunTimeValue<T>
    {
        public T Value { get; set; }
    }
    public class RunTimeInfo : IRunTimeInfo
    {
        public string Name { get; set; }
        public Type Type { get; set; }

    }
}
