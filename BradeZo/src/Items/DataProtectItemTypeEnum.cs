/*
 * Five value kinds for protected items: Int, Real, Text, Boolean, DateTime.
 */
using System;

namespace BradeZo.Items
{
    public enum DataProtectItemTypeEnum
    {
        Int,
        Real,
        Text,
        Boolean,
        DateTime
    }
}
