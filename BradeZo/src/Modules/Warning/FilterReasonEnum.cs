using BradeZo.Modules.Database;

namespace BradeZo.Modules.Warning
{
    /// <summary>
    /// 过滤原因
    /// </summary>
    public enum FilterReasonEnum
    {
        /// <summary>
        /// Each entry names the IDWarning field a filter matched on. Time corresponds to OccurTime.
        /// </summary>
        Name,//名字
        WarningType,//警告类型
        Level,//等级
        Source,//来源
        SourceType,//来源类型
        Time,//发生时间
        TypeString,//类型
    }
}
