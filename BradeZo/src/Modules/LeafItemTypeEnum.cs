/*
 * Leaf kinds: control, property, function or enum.
 */
using BradeZo.Items;
using System;

namespace BradeZo.Modules
{
    public enum LeafItemTypeEnum
    {
        Control, Property, Function, Enum
    }
}
