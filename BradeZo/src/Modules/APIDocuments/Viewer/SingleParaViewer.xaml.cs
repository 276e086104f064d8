/*
 * Shows one parameter as its name, a link for its type and optional remarks. Callers set
 * TypeString, Name, Remarks and Type, then call Refresh.
 */
using BradeZo.Viewer.View;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// SingleParaViewer.xaml 的交互逻辑
    /// </summary>
    public partial class SingleParaViewer : UserControl
    {
        public string TypeString { get; set; } = "";
        public string Name { get; set; } = "";
        public string Remarks { get; set; } = "";
        public SingleParaViewer()
        {

            InitializeComponent();
        }

        public Type Type { get; set; }

        /// <summary>
        /// TypeString is the text shown on the link and Type is where it navigates to; the two are
        /// set separately.
        /// </summary>
        public void Refresh()
        {
            TBK_Name.Text = Name;
            navigateViewer.ShowText = TypeString;
            navigateViewer.Type = Type;
            navigateViewer.Refresh();
            // A null or empty Remarks collapses the remarks block so it takes no layout space.
            if (string.IsNullOrEmpty(Remarks))
                TBK_Remarks.Visibility = Visibility.Collapsed;
            TBK_Remarks.Text = Remarks;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // With no Type the button does nothing; otherwise the static NavigateToType call opens
            // that type's page.
            if (Type != null)
            {
                APIViewer.NavigateToType(Type);
            }
        }


    }
}
