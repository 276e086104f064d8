/*
 * Kinds of node in a code structure tree, from namespaces down to members.
 */
namespace BradeZo.Modules.ScriptEditor.Editor
{
    /// <summary>
    /// 代码结构树中元素的类型
    /// </summary>
    public enum CodeStructInfoTypeEnum
    {
        NameSpace,
        Interface,
        Type,
        Enum,
        Field,
        Property,
        Event,
        Function,
    }
}
