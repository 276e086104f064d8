/*
 * Defines the scheduling task record and the result returned when a task is submitted. STask opts
 * into Json.NET serialization, so only members marked JsonProperty persist, and the agv and block
 * reason are also mirrored as strings. It also offers a hand-built JSON form and a Kill that
 * detaches the task from its agv. TaskResult carries a message, a success flag and the task
 * entity, and derives its ID from that entity.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DalmeTo.Core
{
    /// <summary>
    /// OptIn means the routes and the block reason are left out of Json.NET output; each setter
    /// fills in a string mirror of the agv and the block reason.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class STask : ISTask
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        [JsonProperty]
        public Guid ID { get; set; }
        /// <summary>
        /// 源标记
        /// </summary>
        [JsonProperty]
        public string FromMark { get; set; }
        /// <summary>
        /// 目标标记
        /// </summary>
        [JsonProperty]
        public string ToMark { get; set; }
        /// <summary>
        /// 任务信息
        /// </summary>
        [JsonProperty]
        public string TaskInfo { get; set; }
        /// <summary>
        /// 是否结束
        /// </summary>
        [JsonProperty]
        public bool Finished { get; set; }
        /// <summary>
        /// 作用于Agv
        /// </summary>
        [JsonProperty]
        public IAgv WithAgv
        {
            get => withAgv;
            set
            {
                // Setting the agv also updates WithAgvName, so the name stays in step with the
                // object; a null agv gives a null name.
                withAgv = value;
                WithAgvName = withAgv?.Name;
            }
        }
        private IAgv withAgv = null;
        [JsonProperty]
        public string WithAgvName { get; set; }
        public IViViItem BelongRoute { get; set; }
        /// <summary>
        /// 任务完成原因
        /// </summary>
        [JsonProperty]
        public FinishedReasonEnum Reason { get; set; }
        /// <summary>
        /// 运行状态
        /// </summary>
        [JsonProperty]
        public TaskStatusEnum Status { get; set; }
        public IRoute CacheRoute { get; set; }

        public IRoute CurRoute { get; set; }

        /// <summary>
        /// 完成程度
        /// </summary>
        [JsonProperty]
        public double Percent { get; set; }
        /// <summary>
        /// 等待状态
        /// </summary>
        [JsonProperty]
        public bool Waiting { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonProperty]
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonProperty]
        public DateTime EndTime { get; set; }
        private IBlockReason blockReason = null;
        
        public IBlockReason BlockReason
        {
            get => blockReason;
            set
            {
                // The short-string form is computed once, when the value is set; if the reason
                // object changes later, BlockReasonStr keeps the text from the time of assignment.
                blockReason = value;
                BlockReasonStr = BlockReason?.ToShortString();
            }
        }
        public string BlockReasonStr { get; set; }

        [JsonProperty]
        public string Detail { get; set; }

        public string Serialize()
        {
            // Builds the JSON by hand rather than through the attributes, so its field set and
            // shapes differ from Json.NET output.
            JObject obj = new JObject();

            obj.Add(new JProperty("ID", ID));
            obj.Add(new JProperty("FromMark", FromMark));
            obj.Add(new JProperty("ToMark", ToMark));
            obj.Add(new JProperty("TaskInfo", TaskInfo));
            obj.Add(new JProperty("Finished", Finished));
            // Only the agv's name is written, and a null agv gives a null value.
            obj.Add(new JProperty("WithAgv", WithAgv?.Name));
            // Both enums are written as their integer values, not as names.
            obj.Add(new JProperty("Reason", (int)Reason));
            obj.Add(new JProperty("Status", (int)Status));
            // The cast truncates the percent, so 99.7 is written as 99.
            obj.Add(new JProperty("Percent", (int)Percent));
            obj.Add(new JProperty("Waiting", Waiting));
            obj.Add(new JProperty("StartTime", StartTime));
            obj.Add(new JProperty("EndTime", EndTime));
            // The block reason is turned into its short string at serialization time rather than
            // read from BlockReasonStr.
            obj.Add(new JProperty("BlockReason", BlockReason?.ToShortString()));
            obj.Add(new JProperty("Detail", Detail));
            return obj.ToString();
        }

        public bool Kill()
        {
            // A task with no agv cannot be killed, and Kill reports that by returning false
            // without any other effect.
            if (WithAgv == null) return false;
            // The agv is asked to kill the task by its ID string first; only after that is the
            // task removed from the agv's task list.
            WithAgv.TaskKill(ID.ToString());
            WithAgv.Tasks.Remove(this);
            return true;
        }
    }

    public class TaskResult
    {
        public string Message { get; set; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 任务ID
        /// </summary>
        public Guid ID
        {
            // ID is read live from Entity, so it is Guid.Empty until an entity is attached.
            get => Entity==null? Guid.Empty : Entity.ID;
        }
        /// <summary>
        /// 原始任务Id
        /// </summary>
        public Guid OriginID { get; set; }
        /// <summary>
        /// 调度数据实体
        /// </summary>
        public ISTask Entity { get; set; }
        /// <summary>
        /// Only the message and flag are set here, so Entity and OriginID stay unset until a caller
        /// assigns them.
        /// </summary>
        public TaskResult(string message, bool success)
        {
            Message = message;
            Success = success;
        }

    }

}
