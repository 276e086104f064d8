/*
 * Four branch modes; Unknown comes first, so it is the default.
 */
namespace BradeZo.Items
{
    /// <summary>
    /// 分支模式
    /// </summary>
    public enum BranchMode
    {
        Unknown,
        MaybeLeft,
        MaybeMiddle,
        MaybeRight
    }
}
