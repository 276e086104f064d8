using static BradeZo.Model.Global;
using BradeZo.Modules.RegisterDir;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.UControl
{
    /// <summary>
    /// HelperButton.xaml 的交互逻辑
    /// </summary>
    public partial class HelperButton : UserControl
    {
        public string URL {
            get {
               
                return (string)GetValue(URLProperty); }
            set { SetValue(URLProperty, value); }
        }

        public static readonly DependencyProperty URLProperty =
            DependencyProperty.Register("URL", typeof(string), typeof(HelperButton), new PropertyMetadata(""));
        public HelperButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing when URL is empty or the BradeZo view is turned off. Otherwise the page
        /// opens inside the application.
        /// </summary>
        private void FButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(URL))
                return;
            if (ThemeConfig.Instance.NotShowBradeZo)
                return;
            MainWin.JumpToWebView(null, URL);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Checked once on load. Changing NotShowTooltip later does not hide or show a button
            // that is already loaded.
            if (ThemeConfig.Instance.NotShowTooltip)
            {
                this.Visibility = Visibility.Collapsed;
            }
        }
    }
}
