namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Shared by group nodes and their IO nodes; IsExtrance and IsExit mark entry and exit.
    /// </summary>
    public interface IGroupInfo
    {
        /// <summary>
        /// 是否是入口节点
        /// </summary>
        public bool IsExtrance { get; set; }
        /// <summary>
        /// 是否是出口节点
        /// </summary>
        public bool IsExit { get; set; }
        /// <summary>
        /// 绑定关系
        /// </summary>
        public GroupIOBinding IOBinding { get; set; }
    }
}
