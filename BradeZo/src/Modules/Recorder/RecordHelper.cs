using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using System;

namespace BradeZo.Modules.Recorder
{
    /// <summary>
    /// 流程项
    /// </summary>
    public class RecordItem : IRecordItem
    {
        /// <summary>
        /// 前一项
        /// </summary>
        public IRecordItem Prev { get; set; }
        /// <summary>
        /// 后一项
        /// </summary>
        public IRecordItem Next { get; set; }
        /// <summary>
        /// 接收或发送消息字典化存储
        /// </summary>
        public JObject JObj { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime Time { get; set; }
    }
    /// <summary>
    /// 记录服务
    /// </summary>
    public static class RecordHelper
    {
        /// <summary>
        /// Each call returns a new, separate RecordInfo; nothing is cached or shared between
        /// callers.
        /// </summary>
        public static RecordInfo RecordFactory()
        {
            return new RecordInfo();
        }
    }
}
