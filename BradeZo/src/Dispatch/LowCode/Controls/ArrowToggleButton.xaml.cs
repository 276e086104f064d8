/*
 * A ToggleButton subclass whose only code loads its XAML part through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// ArrowToggleButton.xaml 的交互逻辑
    /// </summary>
    public partial class ArrowToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public ArrowToggleButton()
        {
            InitializeComponent();
        }
    }
}
