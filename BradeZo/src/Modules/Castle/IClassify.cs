/*
 * A named classification node with an icon. Parent and Children make it a tree, and Functions
 * holds the function definitions filed under it.
 */
using static BradeZo.Model.Global;
using BradeZo.Modules.Recorder;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 分类的接口
    /// </summary>
    public interface IClassify : IInfo
    {
        string Name { get; set; }
        IClassify Parent { get; set; }
        SafeList<IClassify> Children { get; set; }
        SafeList<IFunctionDefine> Functions { get; set; }
    }
}
