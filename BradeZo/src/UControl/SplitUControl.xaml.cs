/*
 * Holds the brush for a divider control in a WPF dependency property, so it can be bound or
 * styled. When nothing is set, the property falls back to a shared gray default.
 */
using System.Windows;
using System.Windows.Media;
namespace BradeZo.UControl;

public partial class Split : System.Windows.Controls.UserControl
{
    /// <summary>
    /// This brush is built once and shared as the default by every instance.
    /// </summary>
    private static Brush defaultBrush = Viewer.View.CoreHelper.ToBrush("#686868");
    public static readonly DependencyProperty SplitForegroundProperty = DependencyProperty.Register(nameof(SplitForeground), typeof(Brush), typeof(Split), new PropertyMetadata(defaultBrush));

    public Brush SplitForeground
    {
        get
        {
            return (Brush)this.GetValue(SplitForegroundProperty);
        }
        set
        {
            this.SetValue(SplitForegroundProperty, value);
        }
    }
    public Split()
    {
        InitializeComponent();
    }
}
