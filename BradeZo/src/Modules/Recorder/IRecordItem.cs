/*
 * A timestamped JSON record chained to its neighbours through Prev and Next, which makes a doubly
 * linked list.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BradeZo.Modules.Recorder
{
    /// <summary>
    /// 信息对象
    /// 需要添加反射
    /// 需要添加到JObj换算函数
    /// </summary>
    public interface IRecordItem
    {
        IRecordItem Prev { get; set; }
        IRecordItem Next { get; set; }
        JObject JObj { get; set; }
        DateTime Time { get; set; }
    }
}
