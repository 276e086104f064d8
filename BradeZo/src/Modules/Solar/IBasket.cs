/*
 * A basket identified only by a Guid.
 */
using System;

namespace BradeZo.Modules.Solar
{
    public interface IBasket
    {
        Guid ID { get; set; }
    }
}
