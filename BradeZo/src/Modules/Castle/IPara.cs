/*
 * A runtime parameter value with its name and type, linked to the relation that produced it.
 */
using System;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 参数
    /// </summary>
    public interface IPara
    {
        IParaRelation GenerateBy { get; set; }
        string Name { get; }
        Type ValueType { get; }
        object Value { get; set; }
    }
}
