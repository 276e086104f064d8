namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Deletion is deferred: RemoveFlag only marks the view, and the parent's delete method
    /// performs it.
    /// </summary>
    public interface IConnectionView
    {
        /// <summary>
        /// 释放
        /// </summary>
        void Dispose();
        /// <summary>
        /// 链接线的模型
        /// </summary>
        IConnection Model { get; set; }
        /// <summary>
        /// 标志是否被执行了删除操作——删除操作为缓冲，最终由父级的删除方法去执行
        /// </summary>
        bool RemoveFlag { get; set; }
        /// <summary>
        /// 是否选中状态
        /// </summary>
        bool SelectFlag { get; set; }
    }
}
