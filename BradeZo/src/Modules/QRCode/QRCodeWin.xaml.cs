/*
 * Shows a QR code image together with its URL as a clickable link in a WPF window. The constructor
 * only stores both values, and the Loaded handler applies them to the controls. Clicking the link
 * opens the URL in the main window's web view, and the button closes the window.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.PublicAPI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.QRCode
{
    /// <summary>
    /// QRCodeWin.xaml 的交互逻辑
    /// </summary>
    public partial class QRCodeWin : Window
    {
        private System.Windows.Media.DrawingImage bitmap = null;
        private string url = null;
        
        public QRCodeWin(System.Windows.Media.DrawingImage bitmap, string url)
        {
            this.InitializeComponent();
            this.bitmap = bitmap;
            this.url = url;
            
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.image.Source = bitmap;
            // new Uri throws if url is null or not a valid absolute URI.
            this.Hlink.NavigateUri = new Uri(url);
            // Replaces the link's existing text with the URL itself.
            this.Hlink.Inlines.Clear();
            this.Hlink.Inlines.Add(url);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Any exception here is ignored, so a failed jump leaves this window open.
                Global.MainWin.JumpToWebView(null, e.Uri.ToString());

            }
            catch { }
        }
    }
}
