using BradeZo.Items;
using BradeZo.Model.Interface;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 站点位于路径上的信息
    /// </summary>
    public interface IOnPathInfo
    {
        /// <summary>
        /// 路径
        /// </summary>
        IPath Path { get; set; }

        /// <summary>
        /// 路径模型
        /// </summary>
        IItem PathModel { get; }

        /// <summary>
        /// 关系类型
        /// </summary>
        RelationTypeEnum RelationType { get; set; }

        /// <summary>
        /// 入站点
        /// </summary>
        IStation InStation { get; }

        /// <summary>
        /// 出站点(如果是参训点)
        /// </summary>
        IStation OutStation { get; }

        /// <summary>
        /// 入角度
        /// </summary>
        double InAngle { get; }

        /// <summary>
        /// 出角度
        /// </summary>
        double OutAngle { get; }

        /// <summary>
        /// 路径离开电梯：另一端的站点不是该电梯的楼层站点
        /// </summary>
        bool IsOuterPathInfo { get; }

        /// <summary>
        /// 路径是电梯自身的路径
        /// </summary>
        bool IsElevatorPathInfo { get; }
    }
}
