/*
 * Holds the answer editor inside a question page, with four input modes: plain text, code, a
 * picked or pasted image, and a picked file. Each toolbar button shows one mode and clears the
 * paths and text of the others. The chosen image and file live only in the path fields until Send.
 * Send_Click first uploads the image on the calling thread, then uploads any file on a worker
 * thread, and only after that calls Summit. Summit reads the resulting links and the text boxes
 * into one JSON post, then empties the staging fields. ParentFrm must be set before any button is
 * used, and Root must carry an "id" value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Model;
using BradeZo.Modules.RegisterDir;
using BradeZo.PublicAPI;
using BradeZo.UControl;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SM = System.Windows.Media;
using WF = System.Windows.Forms;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QA_Editor.xaml 的交互逻辑
    /// </summary>
    public partial class QA_Editor : UserControl
    {
        /// <summary>
        /// 父页面
        /// </summary>
        public QA_PageDetail ParentFrm { get; set; } = null;

        
        /// <summary>
        /// 当前问题根节点
        /// </summary>
        public JObject Root { get; set; } = null;
        #region 导入API
        /// <summary>
        /// Declares the gdi32 function that frees a GDI object handle, such as one returned by
        /// Bitmap.GetHbitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        #endregion
        /// <summary>
        /// 图片/文件的文件名
        /// </summary>
        private String FileName = "";
        /// <summary>
        /// 文件地址
        /// </summary>
        private String FilePath = "";
        /// <summary>
        /// 文件服务器地址
        /// </summary>
        private String FileLink = "";
        /// <summary>
        /// 图片文件完整地址
        /// </summary>
        private String ImagePath = "";
        /// <summary>
        /// 图片服务器链接
        /// </summary>
        private String ImageLink = "";
        /// <summary>
        /// Image转换成Base64字符串
        /// </summary>
        private String ImageBase64 = "";
        public QA_Editor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 工具栏按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolsBar_Click(object sender, RoutedEventArgs e)
        {
            // Only FButton senders are handled, and the button's Name picks the mode.
            if (sender is FButton fb)
            {
                // Text mode hides the code, image and file areas and sets the editor height to
                // 150. It clears the code text and the image and file paths but keeps ImageLink
                // and FileLink.
                if (fb.Name == "Btn_Text") { TB_Content.Visibility = Visibility.Visible; TB_Code.Visibility=Visibility.Collapsed; ImageBorder.Visibility = Visibility.Collapsed; FileBorder.Visibility= Visibility.Collapsed; ParentFrm.ChangeEditorHeight(150); TB_Code.Text = ""; ImagePath = ""; FilePath = ""; FileName = ""; }
                else if (fb.Name == "Btn_Code") { TB_Code.Visibility=Visibility.Visible;TB_Content.Visibility = Visibility.Collapsed; ImageBorder.Visibility = Visibility.Collapsed; FileBorder.Visibility = Visibility.Collapsed; ParentFrm.ChangeEditorHeight(350); TB_Content.Text = ""; ImagePath = ""; FilePath = ""; FileName = ""; }
                else if (fb.Name == "Btn_UploadImage")
                {
                    // The dialog is limited to JPEG and PNG extensions.
                    WF.OpenFileDialog fd = new WF.OpenFileDialog();
                    fd.Title = "请选择图片";
                    fd.Filter = "图片文件 (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png;";
                    fd.AddExtension = true;
                    // A previously chosen file is dropped before the dialog opens, so an image and
                    // a file are never staged together from this button.
                    FilePath = "";FileName = "";
                    TB_Code.Visibility = Visibility.Collapsed;FileBorder.Visibility= Visibility.Collapsed;ParentFrm.ChangeEditorHeight(150);
                    // On OK only the local path and a preview are stored; the upload waits for
                    // Send.
                    if (fd.ShowDialog() == WF.DialogResult.OK)
                    {
                        string path = fd.FileName;
                        ImagePath = path;
                        Img.Source = new BitmapImage(new Uri(path));
                        ImageBorder.Visibility = Visibility.Visible;
                        TB_Content.Visibility = Visibility.Collapsed; TB_Content.Text = ""; TB_Code.Text = "";
                    }
                    else
                    {
                        // Cancelling the dialog falls back to plain text mode and clears the code
                        // text and all staged paths.
                        TB_Code.Visibility = Visibility.Collapsed;TB_Content.Visibility = Visibility.Visible;
                        ImageBorder.Visibility = Visibility.Collapsed; FileBorder.Visibility= Visibility.Collapsed; ParentFrm.ChangeEditorHeight(150);
                        TB_Code.Text = ""; ImagePath = ""; FilePath = ""; FileName = "";
                    }

                }
                else if (fb.Name == "Btn_File")
                {
                    // The file area is shown here and collapsed again just before the dialog. It
                    // ends up visible only after a file within the size limit is picked.
                    TB_Code.Visibility = Visibility.Collapsed;TB_Content.Visibility = Visibility.Collapsed;ImageBorder.Visibility = Visibility.Collapsed;
                    FileBorder.Visibility = Visibility.Visible;ParentFrm.ChangeEditorHeight(150);TB_Content.Text = "";TB_Code.Text = ""; ImagePath = "";
                    WF.OpenFileDialog fd = new WF.OpenFileDialog();
                    fd.Title = "请选择文件";
                    fd.Filter = "文件 (*.*) | *.*;";
                    fd.AddExtension = true;
                    FilePath = ""; FileName = "";
                    TB_Code.Visibility = Visibility.Collapsed; FileBorder.Visibility = Visibility.Collapsed; ParentFrm.ChangeEditorHeight(150);
                    if (fd.ShowDialog() == WF.DialogResult.OK)
                    {
                        FileInfo fileInfo = new FileInfo(fd.FileName);
                        // The limit is 30 * 1024 * 1024 = 31,457,280 bytes. The test is strictly
                        // greater, so a file of exactly that size is accepted.
                        if (fileInfo.Length > 30 * 1024 * 1024)
                        {
                            // An oversized file is rejected with a message, and the editor returns
                            // to plain text mode.
                            System.Windows.MessageBox.Show("文件不可超过30M");TB_Code.Visibility = Visibility.Collapsed;TB_Content.Visibility = Visibility.Visible;
                            ImageBorder.Visibility = Visibility.Collapsed;FileBorder.Visibility = Visibility.Collapsed; ParentFrm.ChangeEditorHeight(150);
                            TB_Code.Text = "";ImagePath = ""; FilePath = ""; FileName = "";
                        }
                        else
                        {
                            string path = fd.FileName;
                            // TB_File shows the full path. FileName stays empty until Send_Click
                            // derives it.
                            FilePath = path; TB_File.Text = path;
                            FileBorder.Visibility = Visibility.Visible;TB_Content.Visibility = Visibility.Collapsed;
                            TB_Content.Text = "";TB_Code.Text = "";
                        }

                    }
                    else
                    {
                        // Cancelling resets to plain text mode, as in the image branch.
                        TB_Code.Visibility = Visibility.Collapsed;TB_Content.Visibility = Visibility.Visible;
                        ImageBorder.Visibility = Visibility.Collapsed; FileBorder.Visibility= Visibility.Collapsed;ParentFrm.ChangeEditorHeight(150);
                        TB_Code.Text = ""; ImagePath = "";FilePath = ""; FileName = "";
                    }
                }
            }
        }
        /// <summary>
        /// 将图片上传至服务器
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public string UploadFile(string fn)
        {

            // Posts the file synchronously with WebClient.UploadFile and parses the reply as JSON
            // whose "message" holds the stored link. Any exception, whether from the network, the
            // JSON parse or a missing "message" key, is swallowed and gives null.
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Headers.Add("Content-Type", "binary/octet-stream");
                    var result = wc.UploadFile(BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.example") + "/webcommu/data.php?fn=UploadSessionImage&XDEBUG_SESSION_START=13988", "POST", fn);
                    string backstr = Encoding.UTF8.GetString(result, 0, result.Length);
                    JObject data = JObject.Parse(backstr);
                    return data["message"].ToString();
                }
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// 上传文件至服务器（异步）
        /// </summary>
        /// <param name="fn"></param>
        /// <param name="finished"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public async Task UploadAnyFile(string fn, Action<string> finished, Action error)
        {
            // Runs the same kind of upload on a thread-pool task. Either finished (with the link)
            // or error is then called on the UI thread.
            try
            {
                await Task.Run(() =>
                {
                    using (var wc = new WebClient())
                    {
                        wc.Headers.Add("Content-Type", "binary/octet-stream");
                        var result = wc.UploadFile(BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.example") + "/webcommu/data.php?fn=UploadSessionFile&XDEBUG_SESSION_START=13988", "POST", fn);
                        string backstr = Encoding.UTF8.GetString(result, 0, result.Length);
                        JObject data = JObject.Parse(backstr);
                        return data["message"].ToString();
                    }

                }).ContinueWith(t =>
                {
                    // A null Exception means the upload and parse both completed, so t.Result
                    // holds the link. Reading t.Result on a faulted task would rethrow instead.
                    if (t.Exception == null)
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            finished?.Invoke(t.Result);
                        });
                    }
                    else
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            error?.Invoke();
                        });
                    }
                });
            }
            catch
            {
                // Catches only failures from starting or awaiting the chain; upload failures are
                // reported through the continuation.
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    error?.Invoke();
                });
            }

        }
        /// <summary>
        /// image转Base64字符串
        /// </summary>
        /// <param name="image"></param>
        /// <param name="mem"></param>
        /// <returns></returns>
        public string GetBase64(System.Drawing.Image image, bool mem)
        {
            // With mem true the image is re-encoded as JPEG; otherwise it keeps its original
            // format. The bytes are then Base64-encoded.
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, mem?System.Drawing.Imaging.ImageFormat.Jpeg:image.RawFormat);
                byte[] arr = ms.ToArray();
                return Convert.ToBase64String(arr);
            }
        }
        /// <summary>
        /// 发送按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // This upload blocks until the server replies. On failure ImageLink becomes null,
            // which Summit treats as empty.
            if (!string.IsNullOrEmpty(ImagePath))
            {
                ImageLink = UploadFile(ImagePath);
            }
            // FileName keeps only the last path part; for example, "C:\docs\a.pdf" gives "a.pdf".
            if (!string.IsNullOrEmpty(FilePath))
            {
                
                FileName = Path.GetFileName(FilePath);
                // The modal box must be dismissed before the upload starts.
                System.Windows.MessageBox.Show("文件上传中，请稍后...");
                // The task is not awaited, so Send_Click returns at once. Summit runs only after
                // FileLink is set. On failure the file state is cleared and the editor returns to
                // text mode.
                UploadAnyFile(FilePath, msg =>
                {
                    FileLink = msg;
                    ThreadInvoker.Instance.RunByUiThread(() => { Summit(); });
                }, () =>
                {
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        System.Windows.MessageBox.Show("文件上传失败，请重试"); TB_Code.Visibility = Visibility.Collapsed; TB_Content.Visibility = Visibility.Visible; ImageBorder.Visibility = Visibility.Collapsed; FileBorder.Visibility = Visibility.Collapsed; ParentFrm.ChangeEditorHeight(150);
                        TB_Code.Text = ""; ImagePath = ""; FilePath = ""; FileName = "";
                    });
                    
                });
            }
            else
            {
                // With no file to wait for, Summit is queued straight onto the UI thread.
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    Summit();
                });
            }
            
        }

        public void Summit()
        {
            // Sends if any of content text, file link or image link is non-empty, or if code text
            // is non-empty. For example, an image-only answer passes because ImageLink is set.
            // When all four are empty, only the prompt is shown.
            if (!(string.IsNullOrEmpty(TB_Content.Text) && string.IsNullOrEmpty(FileLink) && string.IsNullOrEmpty(ImageLink))||!string.IsNullOrEmpty(TB_Code.Text))
            {
                JObject requestParam = new JObject();
                // An empty account name is sent as an empty string; otherwise it is UTF-8
                // URL-encoded like the other text fields.
                requestParam.Add("SN", Global.Instance.SN); requestParam.Add("UserName",string.IsNullOrEmpty(ThemeConfig.Instance.AccountName)?"": HttpUtility.UrlEncode(ThemeConfig.Instance.AccountName,Encoding.UTF8));
                // Root must not be null, and its "id" must convert to int, or this line throws
                // before anything is sent.
                requestParam.Add("TopicId", Root["id"].ToObject<int>()); requestParam.Add("Content",HttpUtility.UrlEncode(TB_Content.Text,Encoding.UTF8));
                // Every text value is UTF-8 URL-encoded inside the JSON, so the server must decode
                // it. For example, a space becomes "+".
                requestParam.Add("Image",HttpUtility.UrlEncode(ImageLink, Encoding.UTF8));requestParam.Add("File", HttpUtility.UrlEncode(FileLink,Encoding.UTF8));
                requestParam.Add("Code",HttpUtility.UrlEncode(TB_Code.Text, Encoding.UTF8));requestParam.Add("FileName",HttpUtility.UrlEncode(FileName, Encoding.UTF8));
                // Staged links and paths are cleared before the request goes out, so after a
                // failed post the image or file must be chosen again.
                ImageLink = ""; ImagePath = "";
                FileLink = ""; FilePath = ""; FileName = "";
                string requestStr = JsonConvert.SerializeObject(requestParam, Newtonsoft.Json.Formatting.Indented);
                // Both callbacks hand their UI work to the UI thread through ThreadInvoker.
                HttpTool.ajax(new AJAX()
                {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.example") + "/webcommu/data.php?fn=CommitSession&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = requestStr,
                    //收到响应。
                    //responseStr文本
                    //response http响应类
                    successWhole = (responseStr, response) =>
                    {
                        // The reply must be JSON with a boolean "result"; when it is false, a
                        // "message" is also read.
                        JObject responseJobj = JObject.Parse(responseStr);
                        bool rt = responseJobj["result"].ToObject<bool>();
                        
                        if (rt)
                        {
                            //上传成功。
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                // On success the text boxes are emptied and the editor returns to
                                // text mode at height 150.
                                TB_Content.Text = ""; TB_Code.Text = ""; TB_Code.Visibility = Visibility.Collapsed; ImageBorder.Visibility = Visibility.Collapsed;
                                FileBorder.Visibility = Visibility.Collapsed; TB_Content.Visibility = Visibility.Visible; ParentFrm.ChangeEditorHeight(150);
                            });
                        }
                        else
                        {
                            //上传失败。
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                // On a rejected post the server's message is shown, and the typed
                                // text is kept for another try.
                                System.Windows.MessageBox.Show(responseJobj["message"].ToString());TB_Content.Visibility = Visibility.Visible;
                            });

                        }
                    },
                    //服务器处理错误，http状态码不正常。
                    //responseStr文本
                    //response http响应类
                    errorWhole = (responseStr, response) =>
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            // On an HTTP error only the content box is made visible again; no
                            // message is shown.
                            TB_Content.Visibility = Visibility.Visible;
                        });

                    },
                });
                
            }
            else
            {
                System.Windows.MessageBox.Show("请填写要发表的内容");
            }
            
        }
        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaving the editor is handed to the parent page.
            ParentFrm.ReturnToQuestList();
        }
        /// <summary>
        ///  清除图片按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Clears the image path, link and preview but leaves any staged file untouched.
            ImagePath = ""; ImageLink = "";Img.Source = null;
            ImageBorder.Visibility = Visibility.Collapsed; TB_Content.Visibility= Visibility.Visible;
        }
        /// <summary>
        /// 清除文件按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_FileDelete_Click(object sender, RoutedEventArgs e)
        {
            // Resets to plain text mode and clears the code text and the image and file paths.
            TB_Code.Visibility = Visibility.Collapsed; TB_Content.Visibility = Visibility.Visible; ImageBorder.Visibility = Visibility.Collapsed;
            FileBorder.Visibility = Visibility.Collapsed; ParentFrm.ChangeEditorHeight(150);
            TB_Code.Text = ""; ImagePath = "";FilePath = "";FileName = "";
        }
        /// <summary>
        /// 从剪切板获取图片资源
        /// </summary>
        /// <returns></returns>
        public static BitmapSource GetClipImage()
        {
            // Returns null when the clipboard holds no image.
            BitmapSource bs = null;
            if (System.Windows.Clipboard.ContainsImage())
            {
                bs =  System.Windows.Clipboard.GetImage();
            }
            return bs;
        }
        /// <summary>
        /// 检测ctrl+v2动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BitmapSource img= GetClipImage();
        }
        /// <summary>
        /// 文字框接收用户按下的键时生成的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TB_Content_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Matches Ctrl+V with Control as the only modifier, so Ctrl+Shift+V is ignored. The
            // key event is not marked handled, so normal text pasting still runs.
            if (Key.V == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
            {
                BitmapSource img= GetClipImage();
                if (img != null)
                {
                    // Saves the clipboard image as PNG under Resources\QAFiles, named with a
                    // seconds-resolution timestamp. Two pastes within the same second write to the
                    // same file.
                    String PicName = Associate.GetApplicationDirectory() + "\\Resources\\QAFiles\\" + "ClipImage_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
                    // FileMode.Create overwrites an existing file. A missing QAFiles directory
                    // makes this throw.
                    using (FileStream fileStream = new FileStream(PicName, FileMode.Create))
                    {
                        BitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(img));
                        encoder.Save(fileStream);
                    }
                    // Setting ImagePath stages the pasted image, so Send uploads it like a picked
                    // one.
                    ImagePath = PicName;
                    Img.Source = new BitmapImage(new Uri(PicName));
                    ImageBorder.Visibility = Visibility.Visible; TB_Content.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 禁用文本框的滚动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TB_Code_Scroll(object sender, ScrollEventArgs e)
        {
            // Marking the scroll event handled keeps the code box from scrolling its own content.
            e.Handled = true;
        }

        private void TB_Code_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled keeps the code box from scrolling with the mouse
            // wheel.
            e.Handled = true;
        }

        private void TB_Content_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same wheel suppression for the content box.
            e.Handled = true;
        }

        /// <summary>
        /// Same scroll suppression for the content box.
        /// </summary>
        private void TB_Content_Scroll(object sender, ScrollEventArgs e)
        {
            e.Handled = true;
        }
    }
}
