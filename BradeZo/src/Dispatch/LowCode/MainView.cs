namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Editor commands that group or ungroup the selected nodes and navigate into groups.
    /// </summary>
    public interface MainView
    {
        /// <summary>
        /// 组合功能
        /// </summary>
        void GroupFunction();
        /// <summary>
        /// 打散功能
        /// </summary>
        void UnGroupFunction();
        /// <summary>
        /// 将选中节点生成CallWeb
        /// </summary>
        void OpenINodesCollectionFunction();
        void PreviewGroupFunction(GroupNode group);
        /// <summary>
        /// Shows name in the breadcrumb for the given network.
        /// </summary>
        void SetBreadCrumbPath(string name, Network network);
    }
}
