using BradeZo.Model.Interface;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 关联的路径属性
    /// </summary>
    public interface IRelationPathInfo
    {
        /// <summary>
        /// 本路径
        /// </summary>
        IPath Self { get; set; }

        /// <summary>
        /// 另外的路径
        /// </summary>
        IPath Other { get; set; }

        /// <summary>
        /// 连接类型
        /// </summary>
        RelationTypeEnum ConnectType { get; set; }
    }
}
