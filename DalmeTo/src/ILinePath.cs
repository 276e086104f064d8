/*
 * A straight segment given by two WPF Point end points, P1 and P2.
 */
using System.Windows;


namespace DalmeTo
{
    /// <summary>
    /// 折线路径
    /// 一条线也是路径
    /// </summary>
    public interface ILinePath
    {
        public Point P1 { get; set; }
        public Point P2 { get; set; }
    }
}
