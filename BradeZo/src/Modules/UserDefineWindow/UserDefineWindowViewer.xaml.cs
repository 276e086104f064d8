/*
 * Shows a project's page, served by a local HTTP server on port 10001, in a borderless window with
 * its own minimise, maximise, close and drag handling. Window_Loaded builds the URL from the local
 * IP and ProjectName, and that same URL feeds the QR-code dialog and the internal-browser jump.
 * Edit mode widens the window to 1200, reloads LeafDataStruct and opens a second web view on the
 * editor page for the matching .js file. Leaving edit mode narrows the window to 400. Max switches
 * between the work area and the saved bounds, tracked by MaxFlag, and closing removes the window
 * from UserDefineWindowViewers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using static BradeZo.Model.API;
using static BradeZo.Model.Global;
using BradeZo.Modules.QRCode;
using BradeZo.PublicAPI.WebHttp;

namespace BradeZo.Modules.UserDefineWindow
{
    /// <summary>
    /// 用户定义窗口
    /// </summary>
    public partial class UserDefineWindowViewer : Window
    {
        public UserDefineWindowViewer()
        {
            InitializeComponent();
        }
        #region 最大最小化/拖动全局
        /// <summary>
        /// True while Max has stretched the window over the work area; only Max sets or clears it,
        /// so it does not follow WindowState changes made elsewhere.
        /// </summary>
        public bool MaxFlag { get; set; }
        double leftPrev = 0;//最大化前位置
        double topPrev = 0;//最大化前位置
        double widthPrev = 0;//最大化前位置
        double heightPrev = 0;//最大化前位置
        /// <summary>
        /// Picks the default width (1200 or 400) when Max restores bounds that equal the work area.
        /// </summary>
        bool editMode = false;//编辑模式
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 最大化/还原
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            // The window is put back to Normal first so the Left/Top/Width/Height set below apply
            // to the visible window.
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                #region 最大化
                leftPrev = this.Left;
                topPrev = this.Top;
                // The rendered size is saved, so restoring works even when Width or Height was
                // never set explicitly.
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
                #endregion
            }
            else
            {
                // If the saved bounds equal the work area, they are not used; the window
                // gets a default 650-high size, centred. Example: a 1920×1040 work area outside
                // edit mode gives Width 400, Left 960-200=760, Top 520-325=195.
                if (leftPrev == SystemParameters.WorkArea.Left
                 && topPrev == SystemParameters.WorkArea.Top
                 && heightPrev == SystemParameters.WorkArea.Height
                 && widthPrev == SystemParameters.WorkArea.Width
                   )
                {
                    if (editMode)
                        this.Width = 1200;
                    else this.Width = 400;
                    this.Height = 650;
                    this.Left = SystemParameters.WorkArea.Width / 2 - Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - Height / 2;
                }
                else //还原
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                MaxFlag = false;
            }
        }
        /// <summary>
        /// 关闭
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 拖动支持
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns only after the left button is released, so the MouseLeftButtonUp
            // raised afterwards on this window lets handlers of that event still run.
            e.Handled = true;
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            { RoutedEvent = MouseLeftButtonUpEvent });
        }
        #endregion
        /// <summary>
        /// 对应工程名称
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// URL链接
        /// </summary>
        public string URL { get; set; }
        /// <summary>
        /// 本机IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 加载时
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first load navigates; if Source is already set, the URL, IP and title keep
            // their earlier values.
            if (this.webView.Source == null)
            {
                var ip = MainWindow.GetLocalIpAddress();
                IP = ip;
                string url = string.Format("http://{1}:10001/{0}", ProjectName.Replace('\\', '/').TrimStart('/'), ip);
                URL = url;//URL赋值
                this.webView.Source = new Uri(url);
                TBK_Title.Text = ProjectName;
                TBK_Url.Text = URL;
            }
        }

        public void Refresh()
        {
           // The null-conditional chain skips clearing the browser profile data while the web view
           // has no CoreWebView2 yet.
           webView?.CoreWebView2?.Profile?.ClearBrowsingDataAsync();
            try
            {
                // Server pages are refreshed before the reload so the web view fetches the new
                // content; any exception from either call is ignored, leaving the page as it was.
                HttpServer.Instance.RefreshPages();
                webView.Reload();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 窗口关闭时，将此视窗移除列表
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Drops this window from the shared UserDefineWindowViewers list, so the list no
            // longer holds it once it is closing.
            UserDefineWindowViewers.Remove(this);
        }

        private void TopMostChanged(object sender, RoutedEventArgs e)
        {
            //更改最置顶属性和旗瓣
            this.Topmost = !this.Topmost;
            // The button's third icon follows the new Topmost state.
            if (this.Topmost)
            {
                this.Btn_TopMostChanged.FIcon3 = "\ue966";
            }
            else
            {
                this.Btn_TopMostChanged.FIcon3 = "\ue70b";
            }
        }
        /// <summary>
        /// 打开二维码视窗
        /// </summary>
        private void Btn_ShowQRcode(object sender, RoutedEventArgs e)
        {
            var qrg = new QRCoder.QRCodeGenerator();
            // URL is set only in Window_Loaded, so this must run after load. ECCLevel.H is QR's
            // highest error-correction level, and GetGraphic(20) draws each module 20 units wide.
            var qrCodeData = qrg.CreateQrCode(URL, QRCoder.QRCodeGenerator.ECCLevel.H);
            var qrCode = new QRCoder.Xaml.XamlQRCode(qrCodeData);

            var imageSourceForBinding = qrCode.GetGraphic(20);
            //弹出二维码窗口
            var qrcodewin = new QRCodeWin(imageSourceForBinding, URL);
            qrcodewin.ShowDialog();
        }

        private void WebSite_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same URL in the main window's internal browser; any failure is ignored.
            try
            {
                //在内部浏览器打开URL链接
                MainWin.JumpToWebView(null, URL);
            }
            catch
            {
            }
        }

        private void Btn_Edit(object sender, RoutedEventArgs e)
        {
            // The view keeps 400 px and the editor takes the rest of the 1200-wide window, so the
            // editor gets roughly 800 px.
            MainGrid.ColumnDefinitions[0].Width = new GridLength(400, GridUnitType.Pixel);//视图
            MainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);//编辑器
            this.Width = 1200;
            editMode = true;
            //Focus for key down event
            webView2.Focus();
            System.Windows.Input.Keyboard.Focus(webView2);
            //Dispose source and reflash

            LeafDataStruct.Instance.Dispose();
            LeafDataStruct.Instance.SyntaxAnalysis();
            LeafDataStruct.Instance.Load();

            var fileName = this.ProjectName;//fileName=XXXX.html
            // Every ".html" in the name becomes ".js", e.g. "a.html" becomes "a.js". The full path
            // under the application's views folder is passed as the fileName query value.
            fileName = fileName.Replace(".html", ".js");//fileName=xxxx.js
            this.webView2.Source = new Uri(string.Format("http://{0}:10001/FrontEnd/Editor.html?fileName={1}", IP,
                Associate.GetApplicationDirectory() + "\\views\\" + fileName));
        }

        private void webView2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Btn_ExitEdit(object sender, RoutedEventArgs e)
        {
            // The editor column collapses to zero width, but webView2 keeps its page.
            MainGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);//视图
            MainGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);//编辑器
            this.Width = 400;
            editMode = false;
        }
    }
}
