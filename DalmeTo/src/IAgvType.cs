using ProtoBuf;

namespace DalmeTo
{
    /// <summary>
    /// Member numbers are the wire contract; keep them stable.
    /// </summary>
    [ProtoContract]
    public interface IAgvType
    {
        #region Ability
        [ProtoMember(1)]
        string Name { get; set; }
        [ProtoMember(2)]
        string Description { get; set; }
        /// <summary>
        /// 原地旋转
        /// </summary>
        [ProtoMember(3)]
        bool SupportRotate { get; set; }
        /// <summary>
        /// 支持原点偏移设置
        /// </summary>
        [ProtoMember(4)]
        bool SupportOffset { get; set; }
        /// <summary>
        /// 单向行走
        /// </summary>
        [ProtoMember(5)]
        bool OneDirectionDev { get; set; }
        /// <summary>
        /// 摆动
        /// </summary>
        [ProtoMember(6)]
        bool SupportSwing { get; set; }

        /// <summary>
        /// 最大允许转弯角度
        /// </summary>
        [ProtoMember(7)]
        double MaxTurnAngle { get; set; }

        /// <summary>
        /// 前传感器机械臂长度
        /// </summary>
        [ProtoMember(8)]
        double FrontPBSLength { get; set; }

        /// <summary>
        /// 后传感器机械臂长度
        /// </summary>
        [ProtoMember(9)]
        double BackPBSLength { get; set; }

        /// <summary>
        /// 车宽度
        /// </summary>
        [ProtoMember(10)]
        double Width { get; set; }

        /// <summary>
        /// 车长度
        /// </summary>
        [ProtoMember(11)]
        double Length { get; set; }

        /// <summary>
        /// 速度增益(米/秒)
        /// </summary>
        [ProtoMember(12)]
        double SpeedGain { get; set; }

        /// <summary>
        /// 导航深度
        /// </summary>
        [ProtoMember(13)]
        int NavigateDepth { get; set; }

        /// <summary>
        /// 导航允许最长时间
        /// </summary>
        [ProtoMember(14)]
        double MaxNavigateTime { get; set; }

        /// <summary>
        /// 锁区水平方向中心偏差(米)
        /// </summary>
        [ProtoMember(15)]
        double RotateOffsetH { get; set; }

        /// <summary>
        /// 锁区垂直方向中心偏差(米)
        /// </summary>
        [ProtoMember(16)]
        double RotateOffsetV { get; set; }

        /// <summary>
        /// 传感中心水平方向偏差(米)
        /// </summary>
        [ProtoMember(17)]
        double SensorOffsetH { get; set; }

        /// <summary>
        /// 传感中心垂直方向偏差(米)
        /// </summary>
        [ProtoMember(18)]
        double SensorOffsetV { get; set; }

        /// <summary>
        /// No comment is attached here; the meaning follows from how implementations read these
        /// flags.
        /// </summary>
        [ProtoMember(19)]
        bool AnyAngleRotate { get; set; }

        [ProtoMember(20)]
        bool AnyDirectionOffset { get; set; }
        #endregion
    }
}
