/*
 * Links callers to the warning collections. WarningFactory builds a warning stamped with the
 * current time and lets the caller adjust it. It then passes the warning to DWarningCollection.Add
 * and writes a matching log entry, and its overloads afterwards attach Obj, Source and SourceType.
 * FilterMatch decides whether a FilterCollection hides a warning. WarningFilterFactory builds a
 * filter and adds it to a collection.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.Commu;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using static BradeZo.Modules.Warning.DWarningCollection;

namespace BradeZo.Modules.Warning
{
    public static class DWarningHelper
    {
        /// <summary>
        /// True means the warning is filtered out, and no filters means nothing is hidden. Only
        /// filters whose Enable is set take part.
        /// </summary>
        public static bool FilterMatch(this FilterCollection? filters, DWarning warning)
        {
            // 有Only true
            if (filters == null || filters.Filters.Count == 0) return false;
            // Enabled whitelist filters: if any exist, a warning must match at least one of them
            // or it is hidden at once; this loop does not test the Time reason.
            var onlyMatchFilters = filters.Filters.Where(x => x.OnlyMatch == true && x.Enable == true);
            bool onlymatch = false;

            foreach (var filter in onlyMatchFilters)
            {
                // Values are compared with object.Equals, so the types must agree: a Level filter
                // needs a boxed int (the string "3" does not match level 3), and a WarningType
                // filter needs the label from WarningTypeString, not the enum.
                if (filter.FilterReason == FilterReasonEnum.Name && filter.Filter.Equals(warning.Name)) onlymatch = true;
                else if(filter.FilterReason == FilterReasonEnum.Level && filter.Filter.Equals(warning.Level)) onlymatch = true;
                else if (filter.FilterReason == FilterReasonEnum.Source && filter.Filter.Equals(warning.Source)) onlymatch = true;
                else if (filter.FilterReason == FilterReasonEnum.SourceType && filter.Filter.Equals(warning.SourceType)) onlymatch = true;
                else if (filter.FilterReason == FilterReasonEnum.WarningType && filter.Filter.Equals(warning.WarningTypeString())) onlymatch = true;
                else if (filter.FilterReason == FilterReasonEnum.TypeString && filter.Filter.Equals(warning.TypeString)) onlymatch = true;
            }


            // Example: one enabled whitelist filter on Name "Pump" hides a warning named "Fan"
            // here, before any blacklist filter is looked at.
            if (onlyMatchFilters.Count() > 0 && onlymatch == false) return true; //这种情况不匹配


            // Enabled blacklist filters: the first one that matches hides the warning, and a
            // warning that matches none stays visible.
            var nOnlyMatchFilters = filters.Filters.Where(x => x.OnlyMatch != true && x.Enable == true);
            bool matchone = false;
            foreach (var filter in nOnlyMatchFilters)
            {
                if (filter.FilterReason == FilterReasonEnum.Name && filter.Filter.Equals(warning.Name)) matchone = true;
                else if (filter.FilterReason == FilterReasonEnum.Level && filter.Filter.Equals(warning.Level)) matchone = true;

                if (filter.FilterReason == FilterReasonEnum.Source && filter.Filter.Equals(warning.Source)) matchone = true;
                if (filter.FilterReason == FilterReasonEnum.SourceType && filter.Filter.Equals(warning.SourceType)) matchone = true;
                if (filter.FilterReason == FilterReasonEnum.WarningType && filter.Filter.Equals(warning.WarningTypeString())) matchone = true;
                if (filter.FilterReason == FilterReasonEnum.TypeString && filter.Filter.Equals(warning.TypeString)) matchone = true;
                if(filter.FilterReason == FilterReasonEnum.Time)
                {
                    // A Time filter hides warnings whose OccurTime lies inside its range, ends
                    // included; a Time filter holding any other object never matches.
                    if (filter.Filter is DateTimeRange) if ((filter.Filter as DateTimeRange).Inside(warning.OccurTime)) matchone = true;
                }

                if (matchone) return true; // 满足某条件就匹配
            }

            return false;
        }

        /// <summary>
        /// 告警工厂
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name">各种指令如：案例名称，等级</param>
        /// <param name="detail"></param>
        /// <param name="warning"></param>
        /// <returns></returns>
        public static DWarning? WarningFactory(WarningTypeEnum type, string name, string typeString, string detail, Action<DWarning>? warning = null)
        {
            // OccurTime records the creation moment; Level stays at its default of 1 unless the
            // callback changes it.
            var w = new DWarning()
            {
                WarningType = type,
                Name = name,
                Detail = detail,
                TypeString = typeString,
                OccurTime = DateTime.Now
            };
            // The callback runs before Add, so values it sets, such as Level or Source, take part
            // in the duplicate check and the popup config lookup.
            warning?.Invoke(w);
            DWarningCollection.Instance.Add(w);

            // Logged on every call, including a repeat that Add folds into an existing entry.
            if (type == WarningTypeEnum.Info) SLogHelper.SLogCreate($"{name}:{detail}", SLogTypeEnum.Info, SLogSourceEnum.Warning);
            else if (type == WarningTypeEnum.Warning) SLogHelper.SLogCreate($"{name}:{detail}", SLogTypeEnum.Warning, SLogSourceEnum.Warning);
            else if (type == WarningTypeEnum.Error) SLogHelper.SLogCreate($"{name}:{detail}", SLogTypeEnum.Error, SLogSourceEnum.Warning);
            return w;
        }

        public static DWarning? WarningFactory(WarningTypeEnum type, string name, string typeString, string detail, object? obj, Action<DWarning>? warning)
        {
            var w = WarningFactory(type, name, typeString, detail, warning);
            if (w == null) return null;
            w.Obj = obj;
            return w;
        }

        /// <summary>
        /// These assignments happen after the base overload has already called Add, so the
        /// duplicate check saw Source as the callback left it. When Add treated the warning as a
        /// repeat, the listed entry is the older object and does not receive these values.
        /// </summary>
        public static DWarning? WarningFactory(WarningTypeEnum type, string name, string typeString, string detail, string? source, string? sourceType,  Action<DWarning>? warning)
        {
            var w = WarningFactory(type, name, typeString, detail, warning);
            if (w == null) return null;
            w.Source = source;
            w.SourceType = sourceType;
            return w;
        }

        public static DWarning? WarningFactory(WarningTypeEnum type, string name, string typeString, string detail, string? source, string? sourceType, object? obj, Action<DWarning>? warning)
        {
            var w = WarningFactory(type, name, typeString, detail, warning);
            if (w == null) return null;
            w.Obj = obj;
            w.Source = source;
            w.SourceType = sourceType;
            return w;
        }

        /// <summary>
        /// Added through AddFilter, so no FilterChangedEvent is raised; Enable keeps its default of
        /// true.
        /// </summary>
        public static DWarningFilter WarningFilterFactory(this FilterCollection warnings, FilterReasonEnum reason, object obj, bool onlyMatch = false)
        {
            DWarningFilter filter = new DWarningFilter();
            filter.FilterReason = reason;
            filter.Filter = obj;
            filter.OnlyMatch = onlyMatch;
            warnings.AddFilter(filter);
            return filter;
        }
    }
}
