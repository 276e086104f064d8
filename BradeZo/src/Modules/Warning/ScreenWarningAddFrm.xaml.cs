/*
 * Modal name prompt. Verify stores the text box contents in WriteName and Cancel sets it to null,
 * and both close the window. After ShowDialog the caller treats null as cancelled.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Warning
{
    /// <summary>
    /// ScreenWarningAddFrm.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenWarningAddFrm : Window
    {
        public ScreenWarningAddFrm()
        {
            InitializeComponent();
        }
        public string WriteName { get; set; }
        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            this.WriteName = TB_Name.Text;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            WriteName = null;
            this.Close();
        }
    }
}
