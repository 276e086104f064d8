/*
 * Code-behind for one entry in a question-and-answer page. With TopicJson set, it shows the topic
 * as plain text and hides the rating controls. Otherwise RefreshData chooses a code, file, image
 * or text view from SessionJson. Images are downloaded into QAFiles the first time and read from
 * disk afterwards. File links download, rename the file to avoid collisions and reveal it in
 * Explorer. Rating and delete buttons forward to QA_SessionBase.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Modules.RegisterDir;
using System;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QA_Session_Answer.xaml 的交互逻辑
    /// </summary>
    public partial class QA_Session_Answer : QA_SessionBase
    {
        public QA_Session_Answer()
        {
            InitializeComponent();
        }

        

        private void NotGood_Click(object sender, RoutedEventArgs e)
        {
            GoodSession(false);
        }

        private void Good_Click(object sender, RoutedEventArgs e)
        {
            GoodSession(true);
        }

        /// <summary>
        /// Checks "code", then "filepath", then "imagelink", and otherwise shows the content,
        /// leaving exactly one of the four borders visible. For example, a session with both code
        /// and an image link shows only the code. Every key read here must exist in SessionJson.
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

        /// <summary>
        /// TopicJson takes precedence over SessionJson. The topic's time key is "createTime", while
        /// the session's is "createtime".
        /// </summary>
        private void QA_SessionBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (TopicJson != null)
            {
                TBK_CreateTime.Text = TopicJson["createTime"].ToString();
                TBK_UserName.Text = TopicJson["username"].ToString();
                TBK_GoodCount.Text = TopicJson["goodcount"].ToString();
                TBK_NotGoodCount.Text = TopicJson["notgoodcount"].ToString();

                TB_Content.Text = TopicJson["content"].ToString();

                Btn_Good.Visibility = Visibility.Collapsed;
                Btn_NotGood.Visibility = Visibility.Collapsed;
                TBK_GoodCount.Visibility = Visibility.Collapsed;
                TBK_NotGoodCount.Visibility = Visibility.Collapsed;

                BorderCode.Visibility = Visibility.Collapsed;
                BorderContent.Visibility = Visibility.Visible;
                BorderImage.Visibility = Visibility.Collapsed;
                BorderFile.Visibility = Visibility.Collapsed;
            }
            else if(SessionJson != null)
            {
                this.RefreshData();

                // The delete button stays visible only when the session's author equals the
                // current account name.
                if (SessionJson["username"].ToString() != ThemeConfig.Instance.AccountName)
                    Btn_Delete.Visibility = Visibility.Collapsed;

                string imageLink = SessionJson["imagelink"].ToString();

                // Uses the same folder and file-name part that DownloadFileAsync writes to, so an
                // existing file works as a local cache.
                string imageName = Associate.GetApplicationDirectory() + "\\Resources\\QAFiles\\" + Path.GetFileName(imageLink);
                // Only the synchronous part is inside this try; the continuation below runs later
                // and is not covered by it.
                try
                {
                    // With an empty image link, GetFileName returns "", so imageName is only the
                    // folder path, File.Exists is false, and the else branch hides the image
                    // border.
                    if (!File.Exists(imageName))
                    {
                        if (!string.IsNullOrEmpty(imageLink))
                        {
                            // A 50 by 50 rounded placeholder with the loading indicator stands in
                            // until the download finishes.
                            BorderContent.Visibility = Visibility.Collapsed;
                            LoadingImg.Visibility = Visibility.Visible;
                            BorderImage.Width = 50;
                            BorderImage.Height = 50;
                            BorderImage.Background = LoadingImageBackColor;
                            BorderImage.CornerRadius = new CornerRadius(4);
                            // DownloadFileAsync swallows its errors, so success is judged by
                            // whether the file now exists; the UI changes are marshalled back to
                            // the UI thread.
                            DownloadFileAsync(imageLink).ContinueWith(t =>
                            {
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    LoadingImg.Visibility = Visibility.Collapsed;
                                    if (t.IsFaulted || t.IsCanceled || !File.Exists(imageName))
                                    {
                                        BorderImage.Visibility = Visibility.Collapsed;
                                        return;
                                    }

                                    double actImgWidth = RightGrid.ActualWidth;
                                        BorderContent.Visibility = Visibility.Collapsed;
                                        // NaN returns the border to automatic sizing, undoing the
                                        // placeholder's fixed size.
                                        BorderImage.Width = double.NaN;
                                        BorderImage.Height = double.NaN;
                                        BorderImage.Background = Brushes.Transparent;
                                        BorderImage.CornerRadius = new CornerRadius(0);
                                    BitmapImage imageSource = new BitmapImage(new Uri(imageName));

                                        Img.Source = imageSource;
                                        // The width is set only when the image is narrower than
                                        // the right grid. For example, a width of 300 with
                                        // dpiScaleX 1.5 gives 200.
                                        if (imageSource.Width < actImgWidth)
                                            Img.Width = imageSource.Width / Model.Global.Canvas.dpiScaleX;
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
                        LoadingImg.Visibility = Visibility.Collapsed;

                        double actImgWidth = RightGrid.ActualWidth;
                        BorderContent.Visibility = Visibility.Collapsed;
                        BorderImage.Width = double.NaN;
                        BorderImage.Height = double.NaN;
                        BorderImage.Background = Brushes.Transparent;
                        BorderImage.CornerRadius = new CornerRadius(0);
                        BitmapImage imageSource = new BitmapImage(new Uri(imageName));

                        Img.Source = imageSource;
                        if (imageSource.Width < actImgWidth)
                            Img.Width = imageSource.Width / Model.Global.Canvas.dpiScaleX;
                    }

                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Opens a preview window only after an image has been loaded.
        /// </summary>
        private void Img_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Img.Source != null)
            {
                QA_ImagePreview form = new QA_ImagePreview();
                form.SetImage(Img.Source);
                form.Show();
            }
        }

        private void Btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSession();
        }

        private void Btn_Adopt_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TB_Code_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void TB_Code_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// The message box is modal, so the download starts only after it is closed. The outer try
        /// covers only starting the download; the continuation runs later, outside it.
        /// </summary>
        private void TBK_Link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBox.Show("文件下载中，请稍后...");
                DownloadFileAsync(SessionJson["filepath"].ToString()).ContinueWith(t =>
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            string current = Associate.GetApplicationDirectory() + "\\Resources\\QAFiles\\" + Path.GetFileName(SessionJson["filepath"].ToString());
                            if (File.Exists(current))
                            {
                                // Uses the session's "filename" as the saved name and falls back
                                // to the downloaded file's name when it is empty.
                                string filename = Path.GetFileName(SessionJson["filename"].ToString());
                                if (string.IsNullOrEmpty(filename))
                                    filename = Path.GetFileName(current);

                                string extension = Path.GetExtension(filename);
                                string filenameExt = Path.GetFileNameWithoutExtension(filename);

                                string newfile = Associate.GetApplicationDirectory() + "\\Resources\\QAFiles\\" + filename;
                                int i = 1;
                                // Appends _(1), _(2) and so on until the name is free, so
                                // report.pdf becomes report_(1).pdf if report.pdf exists. If the
                                // downloaded name equals the display name, that file counts as
                                // taken, and it is moved to _(1).
                                while (File.Exists(newfile))
                                {
                                    newfile = Associate.GetApplicationDirectory() + "\\Resources\\QAFiles\\" + filenameExt + $"_({i})" + extension;
                                    i++;
                                }

                                File.Move(current, newfile);
                                try
                                {
                                    this.ExploreFile(newfile);
                                }
                                catch
                                {

                                }
                            }
                        });
                    });
            }
            catch 
            { 
            }
        }
    }
}
