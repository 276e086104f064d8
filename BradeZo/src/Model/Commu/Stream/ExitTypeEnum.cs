/*
 * Two exit kinds; Normal has value 0 and is the default.
 */
using System;

namespace BradeZo.Model.Commu.Stream
{
    public enum ExitTypeEnum
    {
        Normal,
        Exception
    }
}
