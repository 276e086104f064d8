/*
 * Editable, serializable definition of a workflow. It is a container of action unit definitions
 * that also owns parameter relations, and its insert and remove methods sit alongside add and
 * remove events. Generate builds a runtime workflow, WorkingFlow refers to one, and GenerateId
 * returns an int id.
 */
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System.ComponentModel;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 工作流的定义
    /// </summary>
    public interface IWorkFlowDefine : IContainer, INotifyPropertyChanged, ISerialize
    {
        int GlobalId { get; set; }
        string Name { get; set; }
        bool NewCreate { get; set; }
        SafeList<IParaRelation> ParaRelations { get; set; }
        SafeList<IActionUnitDefine> UnitDefines { get; set; }
        SafeList<IActionUnitDefine> Blocks { get; set; }
        IWorkFlow WorkingFlow { get; set; }
        bool InsertParaRelation(int idx, IParaRelation child);
        bool RemoveParaRelation(IParaRelation child);
        event ParaRelationsAddEventHandler ParaRelationsAdd;
        event ParaRelationsRemovedEventHandler ParaRelationsRemoved;
        IWorkFlow Generate();
        int GenerateId();
    }
}
