/*
 * Defines a callable function: its parameter and result definitions, an async body that maps a
 * runtime unit to a result, and a check run on a unit definition. Generate creates unit
 * definitions for a workflow.
 */
using static BradeZo.Model.Global;
using System;
using System.Threading.Tasks;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 功能的定义
    /// </summary>
    public interface IFunctionDefine : IInfo
    {
        IClassify Classify { get; set; }
        string Name { get; set; }
        SafeList<IParaDefine> ParasDefine { get; set; }
        Func<IActionUnit, Task<IResult>> Func { get; set; }
        Func<IActionUnitDefine, bool> Check { get; set; }
        IResultDefine ResultDefine { get; set; }
        IActionUnitDefine Generate(IWorkFlowDefine workflow);
        bool IsAsync { get; set; }
    }
}
