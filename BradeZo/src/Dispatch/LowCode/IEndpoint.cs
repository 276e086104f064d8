using System.ComponentModel;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// 端点接口
    /// </summary>
    public interface IEndpoint
    {
        /// <summary>
        /// 端点视图
        /// </summary>
        IEndpointView View { get; set; }
        /// <summary>
        /// 端点类型
        /// </summary>
        EndpointType Type { get; set; }
        /// <summary>
        /// 端点名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 端点所属节点
        /// </summary>
        LowCodeNode Parent { get; set; }
        /// <summary>
        /// 编辑器
        /// </summary>
        EndpointEditor Editor { get; set; }
        /// <summary>
        /// 值预览
        /// </summary>
        string ValuePreview { get; set; }
        /// <summary>
        /// 端点的所有链接
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Connection> Connections { get; set; }
        /// <summary>
        /// 端点的排序ID
        /// </summary>
        int SortIndex { get; set; }
        /// <summary>
        /// 是否隐藏链接端点
        /// </summary>
        bool HideConnectionEndpoint { get; set; }
        /// <summary>
        /// 向端点添加链接
        /// </summary>
        /// <param name="connection"></param>
        void ConnectionsAdd(Connection connection);
        /// <summary>
        /// 从端点删除链接
        /// </summary>
        /// <param name="connection"></param>
        void ConnectionsRemove(Connection connection);
    }
}
