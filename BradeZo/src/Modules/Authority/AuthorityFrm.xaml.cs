/*
 * Login dialog: accepting copies the typed name, password and remember-me choice into public
 * properties and closes, so the caller reads them afterwards.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace BradeZo.Modules.Authority
{
    /// <summary>
    /// AuthorityFrm.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorityFrm : Window
    {
        public AuthorityFrm()
        {
            InitializeComponent();
        }

        public string Name { get; set;}
        public string Password { get;set;}
        public bool RememberMe { get; set;}
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void Click_Accept(object sender, RoutedEventArgs e)
        {
            Name = TB_Name.Text;
            Password=TB_Password.Password;
            // IsChecked is nullable; Value throws if the checkbox is ever indeterminate.
            RememberMe = CBX_RememberMe.IsChecked.Value;
            this.Close();
        }
    }
}
