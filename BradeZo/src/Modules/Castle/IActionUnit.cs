/*
 * One step in a work flow. It keeps its defining IActionUnitDefine, its parent flow, its
 * parameters and child units, and links to the previous and next steps. Run is asynchronous and
 * yields an IResult. Result and Exception hold the outcome, and parameter values are read by name
 * through the indexer or GetParaValue.
 */
using static BradeZo.Model.Global;
using System;
using System.Threading.Tasks;

namespace BradeZo.Modules.Castle
{
    public interface IActionUnit:IDisposable
    {
        IActionUnitDefine GenerateBy { get; set; }
        IWorkFlow Parent { get; set; }
        int ID { get; }
        bool Running { get; set; }
        bool Finished { get; set; }
        bool AsyncMode { get; set; }
        SafeList<IPara> Paras { get; set; }
        SafeList<IActionUnit> Units { get; set; }

        IActionUnit Prev { get; set; }
        IActionUnit Next { get; set; }
        /// <summary>
        /// 准备输出的结果数据
        /// </summary>
        IResult Result { get; set; }
        Exception Exception { get; set; }
        object this[string paraName] { get; }
        object GetParaValue(string paraName);

        Task<IResult> Run();
    }
}
