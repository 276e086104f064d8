using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Xml.Serialization;

namespace BradeZo.Items
{
    /// <summary>
    /// 货物放置区域信息接口
    /// </summary>
    public interface ICargoAreaInfo : DalmeTo.ISerialize, IDisposable
    {
        /// <summary>
        /// 界面元素
        /// </summary>
        CargoAreaUIType UIType { get; set; }
        /// <summary>
        /// 启用限制质量
        /// </summary>
        bool EnableLimitedQuality { get; set; }
        /// <summary>
        /// 启用限制数量
        /// </summary>
        bool EnableLimitedQuanlity { get; set; }
        /// <summary>
        /// 刚性连接
        /// </summary>
        bool RigidConnection { get; set; }
        /// <summary>
        /// 使用真实大小
        /// </summary>
        bool UseRealSize { get; set; }
        /// <summary>
        /// 真实大小
        /// </summary>
        CargoSize RealSize { get; set; }
        /// <summary>
        /// 3D纵向偏移
        /// </summary>
        double _3DYOffset { get; set; }
        /// <summary>
        /// 限制角度
        /// </summary>
        double LimitedAngle { get; set; }
        /// <summary>
        /// 摩擦系数
        /// </summary>
        double Friction { get; set; }
        /// <summary>
        /// 所属类型
        /// </summary>
        OwnerTypeEnum OwnerType { get; set; }
        /// <summary>
        /// 上级容器
        /// </summary>
        string ParentAreaName { get; set; }
        /// <summary>
        /// 锚点位置
        /// </summary>
        System.Windows.Point OwnerDot { get; set; }
        /// <summary>
        /// 位置缓存
        /// </summary>
        System.Windows.Point PositionCache { get; set; }
        /// <summary>
        /// 编辑状态中的距离缓存
        /// </summary>
        double DistanceCache { get; set; }
        /// <summary>
        /// 编辑状态中的角度缓存
        /// </summary>
        double AngleCache { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        double Distance { get; set; }
        /// <summary>
        /// 大小
        /// </summary>
        CargoSize Size { get; set; }
        /// <summary>
        /// 角度
        /// </summary>
        double Angle { get; set; }
        /// <summary>
        /// 自身跟随角度
        /// </summary>
        double SelfAngle { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 在所在容器中的顺序(也是ID)
        /// </summary>
        int Index { get; set; }
        /// <summary>
        /// 限制质量
        /// </summary>
        double LimitedQuality { get; set; }
        /// <summary>
        /// 限制数量
        /// </summary>
        int LimitedQuanlity { get; set; }
        /// <summary>
        /// 限制货物列表
        /// </summary>
        SafeList<ICargoInfo> LimitedCargoInfos { get; set; }
    }
}
