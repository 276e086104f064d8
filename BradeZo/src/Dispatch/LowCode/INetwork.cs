using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// A node graph holding nodes, connections and the current selection as observable collections,
    /// so views follow every change. IsRoot marks the top-level network; groups keep their members
    /// in a Network of their own as Subnet. Changes should go through the add, remove and clear
    /// methods rather than the collection setters, so that selection and links stay consistent.
    /// MoveNodes shifts nodes by a pixel offset, for example (10, -5). Lock and Unlock turn editing
    /// off and on.
    /// </summary>
    public interface INetwork
    {
        /// <summary>
        /// 网络ID
        /// </summary>
        long NetID { get; set; }
        /// <summary>
        /// 是否是根级网络
        /// </summary>
        bool IsRoot { get; set; }
        /// <summary>
        /// 节点集合
        /// </summary>
        ObservableCollection<LowCodeNode> Nodes { get; set; }
        /// <summary>
        /// 链接集合
        /// </summary>
        ObservableCollection<Connection> Connections { get; set; }
        /// <summary>
        /// 被选中了的节点
        /// </summary>
        ObservableCollection<LowCodeNode> SelecttedNodes { get; set; }

        #region 节点关联操作
        /// <summary>
        /// 移动指定的多个节点坐标
        /// </summary>
        /// <param name="offset">偏移的像素坐标</param>
        void MoveNodes(Vector offset);
        /// <summary>
        /// 向已选择的节点组里添加一个节点
        /// </summary>
        /// <param name="node"></param>
        void AddSelecttedNode(LowCodeNode node);
        /// <summary>
        /// 向已选中的节点组里删除一个
        /// </summary>
        /// <param name="node"></param>
        void RemoveSelecttedNode(LowCodeNode node);
        /// <summary>
        /// 清空选择的节点
        /// </summary>
        void ClearSelecttedNodes();
        /// <summary>
        /// 添加一个节点
        /// </summary>
        /// <param name="node"></param>
        void AddNode(LowCodeNode node);
        /// <summary>
        /// 添加一组节点
        /// </summary>
        /// <param name="nodes"></param>
        void AddNodes(IList<LowCodeNode> nodes);
        /// <summary>
        /// 删除一个节点
        /// </summary>
        /// <param name="node"></param>
        void RemoveNode(LowCodeNode node);
        /// <summary>
        /// 删除一组节点
        /// </summary>
        /// <param name="nodes"></param>
        void RemoveNodes(IList<LowCodeNode> nodes);
        /// <summary>
        /// 清空网络中的所有节点
        /// </summary>
        void ClearNodes();
        #endregion

        #region 链接关联操作
        /// <summary>
        /// 添加一个链接
        /// </summary>
        /// <param name="connection"></param>
        void AddConnection(Connection connection);
        /// <summary>
        /// 添加一组链接
        /// </summary>
        /// <param name="connections"></param>
        void AddConnections(IList<Connection> connections);
        /// <summary>
        /// 移除已添加的链接
        /// </summary>
        /// <param name="connection"></param>
        void RemoveConnection(Connection connection);
        /// <summary>
        /// 移除一组链接
        /// </summary>
        /// <param name="connections"></param>
        void RemoveConnections(IList<Connection> connections);
        /// <summary>
        /// 清空所有的链接
        /// </summary>
        void ClearConnections();
        #endregion

        /// <summary>
        /// 锁定编辑
        /// </summary>
        void Lock();
        /// <summary>
        /// 解锁
        /// </summary>
        void Unlock();
    }
}
