using System;
using BradeZo.Modules.ScriptEditor;

namespace BradeZo
{
    /// <summary>
    /// 应用脚本：运行时在后台线程调用 Main，停止时调用 Kill。
    /// </summary>
    public class AppDemo : IAppScript
    {
        /// <summary>
        /// Called on stop; Main may still be running on its background thread then.
        /// </summary>
        public void Main()
        {
        }

        public void Kill()
        {
        }
    }
}
