/*
 * Two log enums, SLogSourceEnum and SLogTypeEnum, each numbered from 0 in declaration order, so
 * Script and Info are their defaults.
 */
using System;
using System.Threading.Tasks;

namespace BradeZo.Model
{
    public enum SLogSourceEnum
    {
        Script,
        UI,
        Backend,
        System,
        Warning,
        Task,
        Commu,
        Console,
    }

    public enum SLogTypeEnum
    {
        Info,
        Debug,
        Console,
        Warning,
        Error,
        Fatal
    }
}
