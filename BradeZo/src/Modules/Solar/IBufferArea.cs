/*
 * A buffer area identified by a Guid, with an integer capacity.
 */
using System;

namespace BradeZo.Modules.Solar
{
    public interface IBufferArea
    {
        Guid ID { get; set; }
        int Capacity { get; set; }
    }
}
