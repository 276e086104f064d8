/*
 * Plain runtime holders: Para carries a parameter's Value and reads its name and type through its
 * relation's definition, giving null when a link is missing, while ResultDefine and Result
 * describe and carry a function's output.
 */
using static BradeZo.Model.Global;
using System;

namespace BradeZo.Modules.Castle
{
    public class Para : IPara
    {
        public IParaRelation GenerateBy { get; set; }
        public string Name => GenerateBy?.GenerateBy?.Name;
        public Type ValueType => GenerateBy?.GenerateBy?.ValueType;
        public object Value { get; set; }
    }

    public class ResultDefine : IResultDefine
    {
        public string Name { get; set; }
        public Type ValueType { get; set; }
    }

    public class Result : IResult, IDisposable
    {
        public IResultDefine GenerateBy { get; set; }
        public object Value { get; set; }
        public void Dispose()
        {
        }
    }
}
