/*
 * Shows one entry of a QA thread, either the question itself from TopicJson or a reply from
 * SessionJson. On load, a question fills the header and text and hides the vote, count and delete
 * controls. A reply goes through RefreshData, which picks one of four content panels (code, file,
 * image or plain text) by the first non-empty field in that order. It then tries to show the
 * reply's image from a local cache folder under Resources\QAFiles, downloading it first if it is
 * absent. Clicking the file link downloads the attachment into the same folder, renames it to its
 * original name and opens it with ExploreFile.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Modules.RegisterDir;
using BradeZo.UControl;
using System;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QA_Session.xaml 的交互逻辑
    /// </summary>
    public partial class QA_Session : QA_SessionBase
    {
        public QA_Session()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes false to GoodSession, where Good_Click passes true.
        /// </summary>
        private void NotGood_Click(object sender, RoutedEventArgs e)
        {
            GoodSession(false);
        }

        private void Good_Click(object sender, RoutedEventArgs e)
        {
            GoodSession(true);
        }

        /// <summary>
        /// Fills the header fields and chooses the panel; for example, a reply with both "code" and
        /// "imagelink" set shows only the code panel. Each field named here is read from
        /// SessionJson with ToString, so it is expected to be present.
        /// </summary>
        public override void RefreshData()
        {
            TBK_CreateTime.Text = SessionJson["createtime"].ToString();
            TBK_UserName.Text = SessionJson["username"].ToString();
            TBK_GoodCount.Text = SessionJson["goodcount"].ToString();
            TBK_NotGoodCount.Text = SessionJson["notgoodcount"].ToString();
            TB_Content.Text = SessionJson["content"].ToString();
            if (!string.IsNullOrEmpty(SessionJson["code"].ToString()))
            {
                BorderCode.Visibility = Visibility.Visible;
                BorderContent.Visibility = Visibility.Collapsed;
                BorderImage.Visibility = Visibility.Collapsed;
                BorderFile.Visibility = Visibility.Collapsed;
                TB_Code.Text = SessionJson["code"].ToString();
            }
            else if (!string.IsNullOrEmpty(SessionJson["filepath"].ToString()))
            {
                BorderCode.Visibility = Visibility.Collapsed;
                BorderContent.Visibility = Visibility.Collapsed;
                BorderImage.Visibility = Visibility.Collapsed;
                BorderFile.Visibility = Visibility.Visible;
                // The link shows "filename"; the download in TBK_Link_Click uses "filepath".
                TBK_Link.Text = SessionJson["filename"].ToString();
            }
            else if (!string.IsNullOrEmpty(SessionJson["imagelink"].ToString()))
            {
                BorderCode.Visibility = Visibility.Collapsed;
                BorderContent.Visibility = Visibility.Collapsed;
                BorderImage.Visibility = Visibility.Visible;
                BorderFile.Visibility = Visibility.Collapsed;
            }
            else
            {
                BorderCode.Visibility = Visibility.Collapsed;
                BorderContent.Visibility = Visibility.Visible;
                BorderImage.Visibility = Visibility.Collapsed;
                BorderFile.Visibility = Visibility.Collapsed;
            }
        }

        private void QA_SessionBase_Loaded(object sender, RoutedEventArgs e)
        {
            // A question takes precedence when both TopicJson and SessionJson are set. Its
            // creation time is read from "createTime", with a capital T, unlike the reply's
            // "createtime".
            if (TopicJson != null)
            {
                TBK_CreateTime.Text = TopicJson["createTime"].ToString();
                TBK_UserName.Text = TopicJson["username"].ToString();
                TBK_GoodCount.Text = TopicJson["goodcount"].ToString();
                TBK_NotGoodCount.Text = TopicJson["notgoodcount"].ToString();
                TB_Content.Text = TopicJson["content"].ToString();

                ///问题的整体显示时隐藏此按钮
                Btn_Delete.Visibility = Visibility.Collapsed;
                Btn_Good.Visibility = Visibility.Collapsed;
                Btn_NotGood.Visibility = Visibility.Collapsed;
                TBK_GoodCount.Visibility = Visibility.Collapsed;
                TBK_NotGoodCount.Visibility = Visibility.Collapsed;

                BorderCode.Visibility = Visibility.Collapsed;
                BorderContent.Visibility = Visibility.Visible;
                BorderImage.Visibility = Visibility.Collapsed;
                BorderFile.Visibility = Visibility.Collapsed;
            }
            else if (SessionJson != null)
            {
                RefreshData();
                // Delete stays visible only when the reply's username equals the saved account
                // name.
                if (SessionJson["username"].ToString() != ThemeConfig.Instance.AccountName)
                    Btn_Delete.Visibility = Visibility.Collapsed;

                var link = SessionJson["imagelink"].ToString();
                // The cache path is the application directory, then Resources\QAFiles, then the
                // link's last path segment; for example, a link ending in /img/a.png maps to
                // ...\Resources\QAFiles\a.png. An empty link gives the folder path itself, which
                // fails File.Exists and leads to the empty-link branch.
                string imageName = $@"{Associate.GetApplicationDirectory()}\Resources\QAFiles\{Path.GetFileName(link)}";
                // Any exception in this block is swallowed, leaving whatever visibility had been
                // set up to that point.
                try
                {
                    if (!File.Exists(imageName))
                    {
                        if (!string.IsNullOrEmpty(link))
                        {
                            // While the download runs, the image panel is a 50x50 rounded
                            // placeholder showing LoadingImg.
                            BorderCode.Visibility = Visibility.Collapsed;
                            BorderContent.Visibility = Visibility.Collapsed;
                            LoadingImg.Visibility = Visibility.Visible;
                            BorderImage.Width = 50;
                            BorderImage.Height = 50;
                            BorderImage.Background = LoadingImageBackColor;
                            BorderImage.CornerRadius = new CornerRadius(4);
                            // The continuation runs once the download ends in any state; a fault,
                            // a cancellation or a missing cache file hides the image panel.
                            DownloadFileAsync(link).ContinueWith(t =>
                            {
                                Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    LoadingImg.Visibility = Visibility.Collapsed;
                                    if (t.IsFaulted || t.IsCanceled || !File.Exists(imageName))
                                    {
                                        BorderImage.Visibility = Visibility.Collapsed;
                                        return;
                                    }
                                    double actualWidth = RightGrid.ActualWidth;
                                    BorderContent.Visibility = Visibility.Collapsed;
                                    // NaN restores automatic sizing after the fixed placeholder
                                    // size.
                                    BorderImage.Width = double.NaN;
                                    BorderImage.Height = double.NaN;
                                    BorderImage.Background = Brushes.Transparent;
                                    BorderImage.CornerRadius = new CornerRadius(0);
                                    BitmapImage bm = new BitmapImage(new Uri(imageName));
                                    Img.Source = bm;
                                    // Images narrower than RightGrid are given a width of bm.Width
                                    // divided by dpiScaleX; for example, 300 with a scale of 1.5
                                    // gives 200. Wider images keep Img's layout width.
                                    if (bm.Width < actualWidth)
                                        Img.Width = bm.Width / Global.Canvas.dpiScaleX;
                                });
                            });
                        }
                        else
                        {
                            BorderImage.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // A cached image gets the same layout as a successful download, without
                        // waiting.
                        LoadingImg.Visibility = Visibility.Collapsed;
                        double actualWidth = RightGrid.ActualWidth;
                        BorderCode.Visibility = Visibility.Collapsed;
                        BorderContent.Visibility = Visibility.Collapsed;
                        BorderImage.Width = double.NaN;
                        BorderImage.Height = double.NaN;
                        BorderImage.Background = Brushes.Transparent;
                        BorderImage.CornerRadius = new CornerRadius(0);
                        BitmapImage bm = new BitmapImage(new Uri(imageName));
                        Img.Source = bm;
                        if (bm.Width < actualWidth)
                            Img.Width = bm.Width / Global.Canvas.dpiScaleX;
                    }
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Opens the loaded image in a separate QA_ImagePreview window; nothing happens before an
        /// image has been set.
        /// </summary>
        private void Img_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Img.Source != null)
            {
                var previewer = new QA_ImagePreview();
                previewer.SetImage(Img.Source);
                previewer.Show();
            }
        }

        private void Btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSession();
        }

        private void TB_Code_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
        }

        private void TB_Code_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// The notice is shown before the download starts. The continuation runs whether or not the
        /// download succeeded and acts only if the file exists, and exceptions in the handler are
        /// ignored.
        /// </summary>
        private void TBK_Link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBox.Show("文件下载中，请稍后...");
                DownloadFileAsync(SessionJson["filepath"].ToString()).ContinueWith(t =>
                {
                    //当文件下载完成时，将这个文件由URL上的名称修改成本来的名称
                    Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        // The downloaded file is looked for under QAFiles using the last segment
                        // of "filepath".
                        string localfileName = $@"{Associate.GetApplicationDirectory()}\Resources\QAFiles\{Path.GetFileName(SessionJson["filepath"].ToString())}";
                        if (File.Exists(localfileName))
                        {
                            string fileName = Path.GetFileName(SessionJson["filename"].ToString());
                            // Path.GetFileName keeps only the last segment of "filename", so the
                            // target stays inside QAFiles; an empty, "." or ".." name falls back
                            // to the downloaded name.
                            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                                fileName = Path.GetFileName(localfileName);
                            string extension = Path.GetExtension(fileName);
                            string title = Path.GetFileNameWithoutExtension(fileName);
                            string fileFullName = $@"{Associate.GetApplicationDirectory()}\Resources\QAFiles\{fileName}";
                            int i = 1;
                            // Clashing names get a numbered suffix: if report.txt exists,
                            // report_(1).txt is tried, then report_(2).txt. When the original name
                            // equals the downloaded name, the file itself counts as a clash, so it
                            // becomes name_(1).
                            while (File.Exists(fileFullName))
                            {
                                fileFullName = $@"{Associate.GetApplicationDirectory()}\Resources\QAFiles\{title}" + $"_({i})" + extension;
                                i++;
                            }
                            // After the move, no file remains at the download name.
                            File.Move(localfileName, fileFullName);

                            try
                            {
                                // A failure to open the file is ignored, and the file stays
                                // renamed.
                                ExploreFile(fileFullName);
                            }
                            catch { }

                        }
                    });
                });
            }
            catch { }
        }
    }
}
