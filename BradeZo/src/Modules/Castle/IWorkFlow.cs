/*
 * Runtime instance of a workflow definition. It holds its parameters and action units, also
 * exposed as collections, and tracks whether it is running, enabled and finished. Run executes it
 * with a parameter list and produces a result.
 */
using static BradeZo.Model.Global;
using System;
using System.Threading.Tasks;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 工作流
    /// </summary>
    public interface IWorkFlow : IDisposable
    {
        IWorkFlowDefine GenerateBy { get; set; }
        SafeList<IPara> Paras { get; set; }
        SafeList<IActionUnit> Units { get; set; }
        UnitCollection Blocks { get; }
        ParaCollection ParaCs { get; }
        bool Running { get; set; }
        bool Enable { get; set; }
        bool Finished { get; set; }
        Task<IResult> Run(SafeList<IPara> paras);
    }
}
