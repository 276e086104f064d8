/*
 * Defines one action unit inside a workflow definition. The unit is itself a container of nested
 * unit definitions, raises property change notifications and can be serialized. It records the
 * function definition it came from, its parameter relations and its neighbours through Prev and
 * Next. Generate builds the runtime unit for a given workflow.
 */
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Modules.Information;
using BradeZo.Viewer.View;
using System.ComponentModel;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 行为单元的定义
    /// </summary>
    public interface IActionUnitDefine : IContainer, INotifyPropertyChanged, ISerialize
    {
        IWorkFlowDefine Parent { get; set; }
        IContainer DirectParent{ get; set; }
        IFunctionDefine GenerateBy { get; set; }
        bool EntityRunning { get; set; }
        string EntityResultString { get; set; }
        int ID { get; set; }
        string IDString { get; }
        string Comments { get; set; }
        bool Collapsed { get; set; }
        SafeList<IParaRelation> ParaRelations { get; set; }
        SafeList<IActionUnitDefine> UnitDefines { get; set; }
        bool Enable { get; set; }
        IClassify Classify { get; }
        IActionUnitDefine Prev { get; set; }
        IActionUnitDefine Next { get; set; }
        bool Fault { get; set; }

        //其他
        IActionUnit Generate(IWorkFlow workFlow);
    }
}
