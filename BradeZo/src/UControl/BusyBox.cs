/*
 * Defines a lookless busy-indicator control whose only state is the IsActive flag, false by
 * default. The static constructor overrides the default style key so WPF looks up a theme style
 * keyed by BusyBox for its template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BradeZo.UControl;

public class BusyBox : UserControl
{
    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register("IsActive", typeof(bool), typeof(BusyBox), 
            new PropertyMetadata(false));
    
    public bool IsActive
    {
        get
        {
            return (bool) GetValue(IsActiveProperty);
        }
        set
        {
            SetValue(IsActiveProperty, value);
        }
    }

    static BusyBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyBox), new FrameworkPropertyMetadata(typeof(BusyBox)));
    }
}
