/*
 * Toggle button whose code-behind does nothing beyond loading its XAML markup in the constructor.
 */
using BradeZo.UControl;
using System.Windows.Controls.Primitives;

namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// FIconToggleButton.xaml 的交互逻辑
    /// </summary>
    public partial class FIconToggleButton : ToggleButton
    {
        public FIconToggleButton()
        {
            InitializeComponent();
        }
    }
}
