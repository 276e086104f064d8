// Stand-in for System.Windows.Vector of WPF's WindowsBase, for the kernel's net8.0 build (no WPF on Linux).
namespace System.Windows
{
    [Serializable]
    public struct Vector
    {
        public Vector(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
