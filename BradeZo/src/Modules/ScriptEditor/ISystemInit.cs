/*
 * Contract for the startup script: Init sets it up and Dispose tears it down.
 */
using static BradeZo.Model.Global;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// 最开始执行的脚本
    /// </summary>
    public interface ISystemInit : IPCScript
    {
        void Init();
        void Dispose();
    }
}
