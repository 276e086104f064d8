/*
 * Describes one warning filter: which property it tests, the value to compare, whether it is
 * active, and whether it acts as a whitelist (OnlyMatch) or a blacklist. DateTimeRange supplies
 * the value for time filters, with both ends inclusive.
 */
using System;

namespace BradeZo.Modules.Warning
{
    public class DateTimeRange
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// Bounds are stored as given; if StartTime is later than EndTime, Inside matches no time
        /// at all.
        /// </summary>
        public DateTimeRange(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        /// <summary>
        /// 判断时间范围在内
        /// </summary>
        /// <returns></returns>
        public bool Inside(DateTime testTime)
        {
            // test can't be null

            if (testTime >= StartTime && testTime <= EndTime) return true;
            else return false;
        }
    }

    /// <summary>
    /// 对过滤结构化阐述
    /// 现用 属性
    /// </summary>
    public class DWarningFilter
    {
        /// <summary>
        /// 方式:名称，等级
        /// </summary>
        public FilterReasonEnum FilterReason { get; set; }

        /// <summary>
        /// 原因分为 过滤等级 或者过滤名称类型
        /// </summary>
        public object? Filter { get; set; }

        /// <summary>
        /// Display label for the reason; a reason with no label here, such as Time, yields an empty
        /// string.
        /// </summary>
        public string FilterReasonStr
        {
            get
            {
                if (FilterReason == FilterReasonEnum.Level) return "等级";
                else if (FilterReason == FilterReasonEnum.TypeString) return "类型";
                else if (FilterReason == FilterReasonEnum.Name) return "名称";
                else if (FilterReason == FilterReasonEnum.Source) return "源";
                else if (FilterReason == FilterReasonEnum.SourceType) return "源类型";
                else if (FilterReason == FilterReasonEnum.WarningType) return "告警类型";
                else return "";
            }
        }

        public string FilterStr
        {
            get
            {
                // Strings are returned unchanged; any other value, such as a boxed level or a
                // DateTimeRange, is shown through its ToString.
                if(Filter is string str) return str;
                else return Filter.ToString();
            }
        }

        /// <summary>
        /// 启用 ，该筛选器是否被启用
        /// </summary>
        public bool Enable { get; set; } = true;

        /// <summary>
        /// 仅匹配   True ：满足此筛选器的则只会显示
        ///          False： 满足此筛选器的则不会显示
        /// </summary>
        public bool OnlyMatch { get; set; } = false;

        public DWarningFilter()
        {

        }

        /// <summary>
        /// Enable keeps its default of true, so a filter built here is active at once.
        /// </summary>
        public DWarningFilter(FilterReasonEnum reason, object filter, bool onlyMatch = false)
        {
            FilterReason = reason;
            Filter = filter;
            OnlyMatch = onlyMatch;
        }
    }
}
