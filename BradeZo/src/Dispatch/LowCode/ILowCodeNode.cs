using BradeZo.Dispatch.LowCode.Controls;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// A node in a network. ID is unique, and CopyFromID records the node it was copied from. Name
    /// is get-only, so it cannot be set through this interface. Clone returns the concrete
    /// LowCodeNode type.
    /// </summary>
    public interface ILowCodeNode : IDisposable
    {
        /// <summary>
        /// Node的唯一ID
        /// </summary>
        long ID { get; set; }
        /// <summary>
        /// 副本来源ID
        /// </summary>
        long CopyFromID { get; set; }
        /// <summary>
        ///  父级网络
        /// </summary>
        Network Parent { get; set; }
        /// <summary>
        /// 节点位置
        /// </summary>
        Point Position { get; set; }
        /// <summary>
        /// 节点名称
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 是否被选中的
        /// </summary>
        bool IsSelectted { get; set; }
        /// <summary>
        /// 视图
        /// </summary>
        LowCodeControl NodeView { get; set; }
        /// <summary>
        /// 输入端点
        /// </summary>
        ObservableCollection<InputEndpoint> Inputs { get; set; }
        /// <summary>
        /// 输出端点
        /// </summary>
        ObservableCollection<OutputEndpoint> Outputs { get; set; }
        /// <summary>
        /// 克隆
        /// </summary>
        LowCodeNode Clone();
    }
}
