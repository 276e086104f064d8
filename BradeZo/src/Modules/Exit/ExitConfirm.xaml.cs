/*
 * A password dialog that sets ExitResult to true only when the typed text equals
 * Global.Instance.SafetyExitPassword. The caller reads ExitResult after the window closes.
 */
using System.Windows;
using BradeZo.Model;

namespace BradeZo.Modules.Exit
{
    public partial class ExitConfirm : Window
    {
        public bool ExitResult { get; set; } = false;

        public ExitConfirm()
        {
            InitializeComponent();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // A wrong password still closes the window, leaving ExitResult false.
            if (TB_ExitPassword.Text == Global.Instance.SafetyExitPassword)
                ExitResult = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TB_ExitPassword.Focus();
        }
    }
}
