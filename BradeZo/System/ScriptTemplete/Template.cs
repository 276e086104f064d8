using System;
using BradeZo.Modules.ScriptEditor;

namespace BradeZo
{
    /// <summary>
    /// 应用脚本 (script) 实现 IAppScript：运行时在后台线程调用 Main，停止时调用 Kill。
    /// 初始化脚本 (InitScript) 实现 ISystemInit：编译或启动时调用 Init，卸载时调用 Dispose。
    /// </summary>
    public class [ScriptName]
    {
        public void Main()
        {
        }

        public void Kill()
        {
        }

        public void Init()
        {
        }

        public void Dispose()
        {
        }
    }
}
