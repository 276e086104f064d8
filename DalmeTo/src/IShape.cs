using System.Windows;

namespace DalmeTo
{
    /// <summary>
    /// 图形
    /// </summary>
    public interface IArcPath
    {
        /// <summary>
        /// 顶点1
        /// </summary>
        Point P1 { get; set; }

        /// <summary>
        /// 顶点2
        /// </summary>
        Point P2 { get; set; }

        Point Center { get; set; }

        double Radius { get; set; }

        double P1Angle { get; set; }

        double P2Angle { get; set; }
    }

    /// <summary>
    /// 贝塞尔路径
    /// </summary>
    public interface IBezierPath
    {
        /// <summary>
        /// 顶点1
        /// </summary>
        Point P1 { get; set; }

        /// <summary>
        /// 顶点2
        /// </summary>
        Point P2 { get; set; }

        /// <summary>
        /// 控制点1
        /// </summary>
        Point C1 { get; set; }

        /// <summary>
        /// 控制点2
        /// </summary>
        Point C2 { get; set; }
    }
}
