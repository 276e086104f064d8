/*
 * Builds the control from its markup by calling InitializeComponent in the constructor before any
 * other member runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Solar
{
    public partial class MultiRailConfig : UserControl
    {
        public MultiRailConfig()
        {
            InitializeComponent();
            
        }

        public void Apply()
        {
        }
    }
}
