/*
 * A settings section owned by a ScriptConfig that can apply itself.
 */
using Microsoft.Win32;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// 基础设置子项
    /// </summary>
    public interface ISettingsChild
    {
        ScriptConfig Parent { get; set; }
        void Apply();
    }
}
