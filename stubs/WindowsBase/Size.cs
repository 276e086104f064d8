// Stand-in for System.Windows.Size of WPF's WindowsBase, for the kernel's net8.0 build (no WPF on Linux).
namespace System.Windows
{
    [Serializable]
    public struct Size
    {
        public Size(double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            Width = width;
            Height = height;
        }
        public double Width { get; }
        public double Height { get; }
    }
}
