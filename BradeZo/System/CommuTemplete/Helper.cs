using System;

namespace BradeZo
{
    /// <summary>
    /// 协议 [ScriptName] 的辅助方法。
    /// </summary>
    public static class [ScriptName]Helper
    {
    }
}
