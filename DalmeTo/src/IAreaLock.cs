namespace DalmeTo
{
    /// <summary>
    /// 区域锁
    /// </summary>
    public interface IAreaLock
    {
        /// <summary>
        /// 固体区域
        /// </summary>
        (int, int) Area { get; set; }

        IAgv Agv { get; set; }

        IResPoint ResPoint { get; set; }

        /// <summary>
        /// Agv主体锁
        /// </summary>
        bool IsAgvBound { get; set; }

        IItem Item { get; set; }
    }
}
