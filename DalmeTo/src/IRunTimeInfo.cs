/*
 * A named runtime entry with an optional, nullable-annotated Type.
 */
using System;

namespace DalmeTo
{
    public interface IRunTimeInfo
    {
        public string Name { get; set; }
        public Type? Type { get; set; }
    }
}
