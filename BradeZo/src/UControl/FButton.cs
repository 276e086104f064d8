using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.UControl
{
    /// <summary>
    /// The shell's button: an image (Image, MouseOverImage while the mouse is over it) and up to
    /// three font glyphs beside the content. FIcon and FIcon2 are drawn in Iconfonts, FIcon3 in
    /// Segoe MDL2 Assets; an empty glyph is not shown. Its template is in Themes/Generic.xaml.
    /// </summary>
    public class FButton : Button
    {
        static FButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FButton), new FrameworkPropertyMetadata(typeof(FButton)));
        }

        private static DependencyProperty Register<T>(string name, T defaultValue, PropertyChangedCallback changed = null) =>
            DependencyProperty.Register(name, typeof(T), typeof(FButton), new PropertyMetadata(defaultValue, changed));

        public static readonly DependencyProperty ImageProperty = Register<ImageSource>(nameof(Image), null);
        public ImageSource Image { get => (ImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }

        public static readonly DependencyProperty MouseOverImageProperty = Register<ImageSource>(nameof(MouseOverImage), null);
        public ImageSource MouseOverImage { get => (ImageSource)GetValue(MouseOverImageProperty); set => SetValue(MouseOverImageProperty, value); }

        /// <summary>The cursor over the button.</summary>
        public static readonly DependencyProperty MouseCursorProperty = Register<Cursor>(nameof(MouseCursor), null,
            (d, e) => ((FButton)d).Cursor = (Cursor)e.NewValue);
        public Cursor MouseCursor { get => (Cursor)GetValue(MouseCursorProperty); set => SetValue(MouseCursorProperty, value); }

        public static readonly DependencyProperty FIconProperty = Register(nameof(FIcon), "");
        public string FIcon { get => (string)GetValue(FIconProperty); set => SetValue(FIconProperty, value); }

        public static readonly DependencyProperty FIcon2Property = Register(nameof(FIcon2), "");
        public string FIcon2 { get => (string)GetValue(FIcon2Property); set => SetValue(FIcon2Property, value); }

        public static readonly DependencyProperty FIcon3Property = Register(nameof(FIcon3), "");
        public string FIcon3 { get => (string)GetValue(FIcon3Property); set => SetValue(FIcon3Property, value); }

        public static readonly DependencyProperty FIconSizeProperty = Register(nameof(FIconSize), 14.0);
        public double FIconSize { get => (double)GetValue(FIconSizeProperty); set => SetValue(FIconSizeProperty, value); }

        public static readonly DependencyProperty FIcon2SizeProperty = Register(nameof(FIcon2Size), 14.0);
        public double FIcon2Size { get => (double)GetValue(FIcon2SizeProperty); set => SetValue(FIcon2SizeProperty, value); }

        public static readonly DependencyProperty FIcon3SizeProperty = Register(nameof(FIcon3Size), 14.0);
        public double FIcon3Size { get => (double)GetValue(FIcon3SizeProperty); set => SetValue(FIcon3SizeProperty, value); }

        /// <summary>The margin of FIcon and FIcon2.</summary>
        public static readonly DependencyProperty FIconMarginProperty = Register(nameof(FIconMargin), new Thickness(0, 0, 3, 0));
        public Thickness FIconMargin { get => (Thickness)GetValue(FIconMarginProperty); set => SetValue(FIconMarginProperty, value); }

        public static readonly DependencyProperty FIcon3MarginProperty = Register(nameof(FIcon3Margin), new Thickness(0, 0, 3, 0));
        public Thickness FIcon3Margin { get => (Thickness)GetValue(FIcon3MarginProperty); set => SetValue(FIcon3MarginProperty, value); }

        /// <summary>The font of FIcon and FIcon2.</summary>
        public static readonly DependencyProperty IconfontsProperty = Register(nameof(Iconfonts), new FontFamily("Segoe MDL2 Assets"));
        public FontFamily Iconfonts { get => (FontFamily)GetValue(IconfontsProperty); set => SetValue(IconfontsProperty, value); }

        /// <summary>The side of the icons on which the content stands.</summary>
        public static readonly DependencyProperty TextSetPostProperty = Register(nameof(TextSetPost), Dock.Right);
        public Dock TextSetPost { get => (Dock)GetValue(TextSetPostProperty); set => SetValue(TextSetPostProperty, value); }

        /// <summary>With IsColor the glyphs are drawn in FontBrush instead of Foreground.</summary>
        public static readonly DependencyProperty IsColorProperty = Register(nameof(IsColor), false);
        public bool IsColor { get => (bool)GetValue(IsColorProperty); set => SetValue(IsColorProperty, value); }

        public static readonly DependencyProperty FontBrushProperty = Register<Brush>(nameof(FontBrush), null);
        public Brush FontBrush { get => (Brush)GetValue(FontBrushProperty); set => SetValue(FontBrushProperty, value); }

        /// <summary>Without IsBackground the Background is not drawn.</summary>
        public static readonly DependencyProperty IsBackgroundProperty = Register(nameof(IsBackground), true);
        public bool IsBackground { get => (bool)GetValue(IsBackgroundProperty); set => SetValue(IsBackgroundProperty, value); }

        /// <summary>The background while the mouse is over the button (when AllowsAnimation).</summary>
        public static readonly DependencyProperty IsBackgroundColorProperty = Register<Brush>(nameof(IsBackgroundColor), (Brush)new SolidColorBrush(Color.FromArgb(0x30, 0x80, 0x80, 0x80)).GetAsFrozen());
        public Brush IsBackgroundColor { get => (Brush)GetValue(IsBackgroundColorProperty); set => SetValue(IsBackgroundColorProperty, value); }

        /// <summary>Whether the button lights up while the mouse is over it.</summary>
        public static readonly DependencyProperty AllowsAnimationProperty = Register(nameof(AllowsAnimation), true);
        public bool AllowsAnimation { get => (bool)GetValue(AllowsAnimationProperty); set => SetValue(AllowsAnimationProperty, value); }

        /// <summary>Whether a shadow shows under the button while the mouse is over it.</summary>
        public static readonly DependencyProperty ShowButtonShadowProperty = Register(nameof(ShowButtonShadow), Visibility.Visible);
        public Visibility ShowButtonShadow { get => (Visibility)GetValue(ShowButtonShadowProperty); set => SetValue(ShowButtonShadowProperty, value); }

        public static readonly DependencyProperty CornerRadiusProperty = Register(nameof(CornerRadius), new CornerRadius(0));
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        /// <summary>How the image fills the button (ArrayBindingWin sets Fill).</summary>
        public static readonly DependencyProperty ExIconProperty = Register(nameof(ExIcon), Stretch.Uniform);
        public Stretch ExIcon { get => (Stretch)GetValue(ExIconProperty); set => SetValue(ExIconProperty, value); }

        /// <summary>The background under the mouse; none keeps Background.</summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty = Register<Brush>(nameof(MouseOverBackground), null);
        public Brush MouseOverBackground { get => (Brush)GetValue(MouseOverBackgroundProperty); set => SetValue(MouseOverBackgroundProperty, value); }
    }
}
