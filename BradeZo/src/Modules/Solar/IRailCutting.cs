/*
 * A serializable rail switching option, identified only by its name.
 */
using static BradeZo.Model.Global;
using BradeZo.Modules.BlankItem;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// 轨道切换的名字
    /// </summary>
    public interface IRailCutting : ISerialize
    {
        string Name { get; set; }
    }
}
