using System;

namespace BradeZo.Modules.Warning
{
    /// <summary>
    /// 告警条目
    /// </summary>
    public interface IDWarning
    {
        #region 成员
        /// <summary>
        /// Info, Warning and Error are 0, 1 and 2 by order. Keep that order if types are compared
        /// numerically.
        /// </summary>
        WarningTypeEnum WarningType { get; set; }//警告类型
        int Level { get; set; } //级别
        string TypeString { get; set; } //类型
        DateTime OccurTime { get; set; } //发生时间
        int OccurCount { get; set; } //发生个数
        string Name { get; set; } //名称
        string Source { get; set; } //指示对象
        string SourceType { get; set; } //指示对象类型
        string Detail { get; set; } //详细信息
        int BelongTaskId { get; set; }//所属任务
        /// <summary>
        /// Settable flag. FilterReasonEnum lists the fields a filter can act on.
        /// </summary>
        bool Filter { get; set; }//是否需要过滤
        #endregion 成员
    }

    /// <summary>
    /// 告警类型枚举
    /// </summary>
    public enum WarningTypeEnum
    {
        Info, //提示
        Warning, //警告
        Error, //错误
    }
}
