namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 传送带类型
    /// </summary>
    public enum ConveyorTypeEnum
    {
        /// <summary>
        /// 滚桶
        /// </summary>
        GunTong,

        /// <summary>
        /// 皮带(里面已经自带滚筒了而已)
        /// </summary>
        PiDai,

        /// <summary>
        /// 链条
        /// </summary>
        LianTiao,
    }
}
