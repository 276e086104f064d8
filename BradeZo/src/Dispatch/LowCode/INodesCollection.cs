namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// RelativeName locates this node set in the network hierarchy; Subnet holds the nodes.
    /// </summary>
    public interface INodesCollection
    {
        /// <summary>
        /// 相对的名称，用于在Network层级表示当前NODES集合的所在位置
        /// </summary>
        string RelativeName { get; set; }
        /// <summary>
        /// 代表组数据的子网络
        /// </summary>
        Network Subnet { get; set; }
    }
}
