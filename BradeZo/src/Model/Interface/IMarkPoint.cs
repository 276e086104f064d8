using BradeZo.Items;
using BradeZo.Viewer.View;
using System;
using System.Windows;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// What a vehicle can be on (LocationInfo.GetAgvOn): a mark point or a path.
    /// </summary>
    public interface IAgvOn { }

    /// <summary>
    /// AGV的位置委托
    /// </summary>
    public interface IMarkPoint : IAgvOn
    {
        /// <summary>
        /// 标识点类型
        /// </summary>
        enum MarkPointTypeEnum
        {
            /// <summary>
            /// RFID识别
            /// </summary>
            RFID,
            /// <summary>
            /// 二维码识别
            /// </summary>
            QRCode,
            Coordinate,  //仿真用坐标定位
        }

        /// <summary>
        /// 标识点值的类型
        /// </summary>
        enum MarkPointValueTypeEnum
        {
            /// <summary>
            /// ValueType decides which of NumberValue or StringValue is meaningful. SetValue only
            /// succeeds when val matches this type.
            /// </summary>
            Number, //数字类型
            String, //字符串类型
        }

        /// <summary>
        /// 数值类型
        /// </summary>
        long NumberValue { get; set; }
        /// <summary>
        /// 字符串类型
        /// </summary>
        string StringValue { get; set; }

        /// <summary>
        /// 获取标识点的值类型
        /// </summary>
        /// <returns></returns>
        object GetValue();
        /// <summary>
        /// 设置值类型
        /// </summary>
        /// <param name="val" Type="Number/String">需要更新的值，根据Type进行更新</param>
        /// <returns>type类型匹配时更新成功</returns>
        bool SetValue(object val);
        /// <summary>
        /// 判定值是否相等
        /// </summary>
        /// <param name="value">被比较值</param>
        /// <returns>true为相同</returns>
        bool IsEqual(object value);
        /// <summary>
        /// 反转之后的值， 用于计算 具有 对向优先级的依据
        /// </summary>
        string MarkPointValueMirror { get; set; }
        /// <summary>
        /// 标识点的值类型
        /// </summary>
        MarkPointValueTypeEnum ValueType { get; set; }
        /// <summary>
        /// 标识点类型
        /// </summary>
        public MarkPointTypeEnum Type { get; set; }
        /// <summary>
        /// Read-only world-frame point. It is distinct from Position, which is logical and
        /// settable, so keep the two frames apart in distance math.
        /// </summary>
        Point WorldPoint { get; } //在世界坐标系中坐标  
        /// <summary>
        /// 在逻辑坐标系中的位置
        /// </summary>
        Point Position { get; set; }
        /// <summary>
        /// 标识所在建筑楼层(默认1F=0F)
        /// </summary>
        double BuildingLayer { get; set; }
        /// <summary>
        /// 执行配置的标识点用户扩展脚本
        /// </summary>
        Action ExtensionParse { get; set; }
        /// <summary>
        /// 关联站(被创建时如果该MarkPoint相关连的话，就记录站)
        /// 只是创建的时候记录
        /// </summary>
        IStation RelationSta { get; set; }
        /// <summary>
        /// 获取该标记点在网络中的位置
        /// </summary>
        /// <returns></returns>
        int GetCurrentIndex();
    }
}
