/*
 * Declares a parameter: its internal name, the name shown to users, its value type and its default
 * value.
 */
using BradeZo.Viewer.View;
using System;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 参数的定义
    /// </summary>
    public interface IParaDefine : IDisposable, ISerialize
    {
        string Name { get; set; }
        string ShowName { get; set; }
        Type ValueType { get; set; }
        object DefaultValue { get; set; }
    }
}
