using static BradeZo.Dispatch.LowCode.Connection;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Input is the start endpoint and Output the end. The node IDs and names are get-only here, so
    /// callers cannot set them directly.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// 视图
        /// </summary>
        IConnectionView ConnectionView { get; set; }
        /// <summary>
        /// 父级
        /// </summary>
        Network Parent { get; set; }
        /// <summary>
        /// 起始端点
        /// </summary>
        InputEndpoint Input { get; set; }
        /// <summary>
        /// 结束端点
        /// </summary>
        OutputEndpoint Output { get; set; }
        /// <summary>
        /// 起始端点所属节点
        /// </summary>
        long InputNodeID { get; }
        /// <summary>
        /// 结束端点所属节点
        /// </summary>
        long OutputNodeID { get; }
        /// <summary>
        /// 起始端点名称
        /// </summary>
        string InputName { get; }
        /// <summary>
        /// 结束名称
        /// </summary>
        string OutputName { get; }
        /// <summary>
        /// 链接类型
        /// </summary>
        ConnectionTypeEnum Type { get; set; }
    }
}
