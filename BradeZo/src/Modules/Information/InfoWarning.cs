using System;

namespace BradeZo.Modules.Information
{
    public enum InfoWarningLevel
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>
    /// 轮播中的一条提示
    /// </summary>
    public class InfoWarning
    {
        public DateTime OccurTime { get; set; }
        public string Message { get; set; }
        public InfoWarningLevel Level { get; set; }
        /// <summary>
        /// 为true时，OccurTime之后AutoDisposeTime秒移除
        /// </summary>
        public bool AutoDispose { get; set; }
        /// <summary>
        /// Seconds counted from OccurTime; only read when AutoDispose is true.
        /// </summary>
        public int AutoDisposeTime { get; set; }
    }
}
