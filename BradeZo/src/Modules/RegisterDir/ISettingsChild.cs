/*
 * A settings section belonging to SystemSettings that can apply its values.
 */
namespace BradeZo.Modules.RegisterDir
{
    /// <summary>
    /// 基础设置子项
    /// </summary>
    public interface ISettingsChild
    {
        SystemSettings Parent { get; set; }
        void Apply();
    }
}
