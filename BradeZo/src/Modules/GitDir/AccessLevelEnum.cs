/*
 * Access levels stored as spaced integers 0, 5, 10, 20, 30, 40 and 50, so they can be compared by
 * order.
 */
namespace BradeZo.Modules.GitDir
{
    /// <summary>
    /// 访问级别
    /// </summary>
    public enum AccessLevelEnum
    {
        NoAccess = 0,
        MinimalAccess = 5,
        Guest = 10,
        Reporter = 20,
        Developer = 30,
        Maintainer = 40,
        Owner = 50,
    }
}
