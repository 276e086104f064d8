/*
 * A settings section owned by a RailConfig that can apply itself.
 */
namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// 基础设置子项
    /// </summary>
    public interface ISettingsChild
    {
        RailConfig Parent { get; set; }
        void Apply();
    }
}
