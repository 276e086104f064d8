/*
 * A path traversed in one direction: InFrom tells which end is entered, which fixes the in and out
 * stations and angles. Invert and Clone each return a direction object.
 */
using System.Windows;

namespace DalmeTo
{
    /// <summary>
    /// 路径加入方向
    /// </summary>
    public interface IPathDir
    {
        public InFromEnum InFrom { get; set; }

        public IPathDir Invert();
        public IPath Path { get;  set; }
        public IStation InStation { get; }
        public IStation OutStation { get; }
        public double InAngle { get; }
        public double OutAngle { get; }
        public double Ratio { get; set; }

        public IPathDir Clone();

    }
}
