using System.Windows;
using System.Windows.Controls;

namespace BradeZo.UControl
{
    /// <summary>A CheckBox drawn as an on/off switch; its template is in Themes/Generic.xaml.</summary>
    public class BulletCheckBox : CheckBox
    {
        static BulletCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BulletCheckBox), new FrameworkPropertyMetadata(typeof(BulletCheckBox)));
        }
    }
}
