namespace DalmeTo.Cache
{
    /// <summary>
    /// Per-path weight entry. CurRatio accumulates through IncreaseRatio and returns to 0 on reset.
    /// </summary>
    public class TempletePathRatio : ITempletePathRatio
    {
        /// <summary>
        /// 路线
        /// </summary>
        public IPath Path { get; set; }
        /// <summary>
        /// 入站点
        /// </summary>
        public IStation InStation { get; set; }
        /// <summary>
        /// 出站点
        /// </summary>
        public IStation OutStation { get; set; }

        /// <summary>
        /// 当前比例
        /// </summary>
        public int CurRatio { get; set; } = 0;
    }
}
