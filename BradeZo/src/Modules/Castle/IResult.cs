/*
 * A disposable execution result that holds a value and the result definition it follows.
 */
using System;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 执行结果
    /// </summary>
    public interface IResult : IDisposable
    {
        IResultDefine GenerateBy { get; set; }
        object Value { get; set; }
    }
}
