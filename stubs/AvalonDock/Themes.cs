// Stand-in for AvalonDock.Themes and AvalonDock.Themes.VS2013 (not served here): a theme gives the
// docking manager its background and text colours.
using System.Windows.Media;

namespace AvalonDock.Themes
{
    public abstract class Theme
    {
        public abstract Brush Background { get; }

        public abstract Brush Foreground { get; }
    }

    public class Vs2013DarkTheme : Theme
    {
        public override Brush Background { get; } = Frozen(Color.FromRgb(0x1E, 0x1E, 0x1E));

        public override Brush Foreground { get; } = Frozen(Color.FromRgb(0xF1, 0xF1, 0xF1));

        internal static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }

    public class Vs2013LightTheme : Theme
    {
        public override Brush Background { get; } = Vs2013DarkTheme.Frozen(Color.FromRgb(0xEE, 0xEE, 0xF2));

        public override Brush Foreground { get; } = Vs2013DarkTheme.Frozen(Color.FromRgb(0x1E, 0x1E, 0x1E));
    }
}
