// Stand-in for System.Windows.Rect of WPF's WindowsBase, for the kernel's net8.0 build (no WPF on Linux).
// Same rules as WPF: Empty has X = Y = +infinity and Width = Height = -infinity, and intersects nothing.
namespace System.Windows
{
    [Serializable]
    public struct Rect
    {
        double _x, _y, _width, _height;
        public Rect(double x, double y, double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            _x = x; _y = y; _width = width; _height = height;
        }
        public Rect(Point location, Size size)
        {
            _x = location.X; _y = location.Y; _width = size.Width; _height = size.Height;
        }

        public static Rect Empty { get; } = new Rect
        {
            _x = double.PositiveInfinity, _y = double.PositiveInfinity,
            _width = double.NegativeInfinity, _height = double.NegativeInfinity
        };
        public bool IsEmpty => _width < 0;

        public double X { get => _x; set { ThrowIfEmpty(); _x = value; } }
        public double Y { get => _y; set { ThrowIfEmpty(); _y = value; } }
        public double Width
        {
            get => _width;
            set { ThrowIfEmpty(); if (value < 0) throw new ArgumentException("Width cannot be negative."); _width = value; }
        }
        public double Height
        {
            get => _height;
            set { ThrowIfEmpty(); if (value < 0) throw new ArgumentException("Height cannot be negative."); _height = value; }
        }
        public double Left => _x;
        public double Top => _y;
        public double Right => IsEmpty ? double.NegativeInfinity : _x + _width;
        public double Bottom => IsEmpty ? double.NegativeInfinity : _y + _height;
        /// <summary>True when the two rectangles overlap or touch; false when either is empty.</summary>
        public bool IntersectsWith(Rect rect)
            => !IsEmpty && !rect.IsEmpty && rect.Left <= Right && rect.Right >= Left && rect.Top <= Bottom && rect.Bottom >= Top;
        void ThrowIfEmpty() { if (IsEmpty) throw new InvalidOperationException("Cannot modify the empty rect."); }
    }
}
