/*
 * The smallest shared contract: one read-write Guid ID.
 */
using System;

namespace DalmeTo
{
    public interface ITrans
    {
        public Guid ID { get; set; } //唯一标识符
    }
}
