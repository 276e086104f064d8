using System;

namespace DalmeTo.Core
{
    /// <summary>
    /// A task a vehicle carries (STask).
    /// </summary>
    public interface ISTask
    {
        Guid ID { get; set; }
        string FromMark { get; set; }
        string ToMark { get; set; }
        string TaskInfo { get; set; }
        /// <summary>
        /// Finished, Reason, Status and EndTime are independent setters, and nothing in this
        /// interface keeps them in step, so set them together.
        /// </summary>
        bool Finished { get; set; }
        IAgv WithAgv { get; set; }
        IViViItem BelongRoute { get; set; }
        FinishedReasonEnum Reason { get; set; }
        TaskStatusEnum Status { get; set; }
        IRoute CacheRoute { get; set; }
        IRoute CurRoute { get; set; }
        double Percent { get; set; }
        bool Waiting { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        IBlockReason BlockReason { get; set; }
        string Detail { get; set; }
        string Serialize();
        bool Kill();
    }
}
