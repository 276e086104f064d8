namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// A group keeps its member nodes in Subnet and links them through one entrance and one exit
    /// node.
    /// </summary>
    public interface IGroupNode : IGroupInfo
    {
        /// <summary>
        /// 代表组数据的子网络
        /// </summary>
        public Network Subnet { get; set; }
        /// <summary>
        /// 入口情况
        /// </summary>
        public GroupIONode EntranceNode { get; set; }
        /// <summary>
        /// 出口情况
        /// </summary>
        public GroupIONode ExitNode { get; set; }
    }


}
