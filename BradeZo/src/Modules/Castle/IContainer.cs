/*
 * Anything that holds an ordered list of action unit definitions. Its insert, remove and clear
 * operations sit alongside events that announce each kind of change.
 */
using static BradeZo.Model.Global;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 行为单元的容器
    /// </summary>
    public interface IContainer
    {
        SafeList<IActionUnitDefine> UnitDefines { get; set; }
        event UnitDeinesAddEventHandler UnitDeinesAdd;
        event UnitDeinesRemovedEventHandler UnitDeinesRemoved;
        event UnitDeinesClearEventHandler UnitDeinesClear;


        bool InsertChild(int idx, IActionUnitDefine child);
        bool RemoveChild(IActionUnitDefine child);
        bool Clear();
    }
}
