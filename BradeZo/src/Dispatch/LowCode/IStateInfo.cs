namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Same shape as IGroupInfo, but it binds through StateIOBinding instead of GroupIOBinding.
    /// </summary>
    public interface IStateInfo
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
        public StateIOBinding IOBinding { get; set; }
    }
}
