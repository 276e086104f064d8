/*
 * Declares a result by name and by the CLR type of its value.
 */
using System;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 执行结果的定义
    /// </summary>
    public interface IResultDefine
    {
        string Name { get; set; }
        Type ValueType { get; set; }
    }
}
