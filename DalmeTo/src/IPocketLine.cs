namespace DalmeTo
{
    /// <summary>
    /// One path inside a pocket, linked to its neighbours through Prev and Next.
    /// </summary>
    public interface IPocketLine
    {
        public IPath Path { get; set; }

        /// <summary>
        /// Prev Next 判断哪个是路口的进入口
        /// 可以使用 Path 的 通过方向（进入视角） 判断路口的进入
        /// </summary>
        public IStation Sta1 { get; }
        public IStation Sta2 { get; }
        public IPocketLine Prev { get; set; }
        public IPocketLine Next { get; set; }
    }
}
