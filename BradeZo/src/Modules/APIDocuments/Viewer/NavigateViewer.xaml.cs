/*
 * A single link control. Refresh puts ShowText into TBK_Value, and a click navigates to Type
 * through APIViewer.NavigateToType, doing nothing while Type is null. ShowText must be set before
 * Refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// NavigateViewer.xaml 的交互逻辑
    /// </summary>
    public partial class NavigateViewer : UserControl
    {
       
        public NavigateViewer()
        {
            InitializeComponent();
        }

        public string ShowText { get; set; }
        public Type Type { get; set; }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (Type != null)
            {
               APIViewer.NavigateToType(Type);
            }
        }

        public void Refresh()
        {
            TBK_Value.Text = ShowText;
        }
    }
}
