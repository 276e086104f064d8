/*
 * One named value together with its declared runtime Type.
 */
using System;
namespace BradeZo.Items
{
    public interface ICargoAInfo
    {
        string Name { get; set; }
        object Value { get; set; }
        Type Type { get; set; }
    }
}
