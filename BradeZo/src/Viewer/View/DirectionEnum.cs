namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 路径的方向性
    /// </summary>
    public enum DirectionEnum
    {
        /// <summary>
        /// 双向的
        /// </summary>
        Both,

        /// <summary>
        /// 单向的起点到终点
        /// </summary>
        StartToEnd,

        /// <summary>
        /// 单向的终点到起点
        /// </summary>
        EndToStart,

        /// <summary>
        /// 双向的（同 Both）
        /// </summary>
        Bidirect = Both,
    }
}
