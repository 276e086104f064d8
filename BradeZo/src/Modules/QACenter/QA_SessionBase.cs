/*
 * Base control for question-and-answer session views. It holds the topic or session JSON and the
 * parent page. It sends delete and like or dislike requests as JSON POSTs whose success callbacks
 * show messages on the UI thread. It also converts images, reveals files in Explorer, and
 * downloads files into Resources\QAFiles under the application directory. Derived controls fill
 * their UI by overriding RefreshData and call these helpers from button handlers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Modules.Database;
using BradeZo.Modules.RegisterDir;
using BradeZo.PublicAPI;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BradeZo.Modules.QACenter
{
    public class QA_SessionBase : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared background for the small placeholder shown while a session image downloads.
        /// </summary>
        public static System.Windows.Media.Brush LoadingImageBackColor = CoreHelper.ToBrush("#2f2f2f");

        public JObject TopicJson { get; set; }

        public JObject SessionJson { get; set; }

        public QA_PageDetail ParentFrm { get; set; }

        /// <summary>
        /// 重置信息
        /// </summary>
        public virtual void RefreshData() { }

        /// <summary>
        /// Sends the request only after the user confirms with Yes. SessionJson must hold an
        /// integer "id", or building the body throws before anything is sent.
        /// </summary>
        public void DeleteSession()
        {
            if (MessageBox.Show("确认删除该会话？", "确认", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                //参数

                JObject keyValues = new JObject();
                keyValues.Add("SN", Model.Global.Instance.SN);
                // A null account name or password is sent as an empty string; both are URL-encoded
                // as UTF-8 before going into the JSON body.
                keyValues.Add("UserName", HttpUtility.UrlEncode(ThemeConfig.Instance.AccountName == null ? "" : ThemeConfig.Instance.AccountName, Encoding.UTF8));
                keyValues.Add("Password", HttpUtility.UrlEncode(ThemeConfig.Instance.Password == null ? "" : ThemeConfig.Instance.Password, Encoding.UTF8));

                keyValues.Add("SessionId", SessionJson["id"].ToObject<int>());

                string JsonValue = JsonConvert.SerializeObject(keyValues, Newtonsoft.Json.Formatting.Indented);
                HttpTool.ajax(new AJAX
                {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa.example") + $"/webcommu/data.php?fn=DeleteSession&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = JsonValue,
                    successWhole = (responseStr, response) =>
                    {
                        // The callback may run off the UI thread, so the message box is marshalled
                        // with RunByUiThread. The response must be a JSON object with a boolean
                        // "result"; a false result or an error shows nothing.
                        JObject jObject = JObject.Parse(responseStr);
                        bool result = jObject["result"].ToObject<bool>();

                        if (result)
                        {
                            string message = jObject["message"].ToString();
                            ThreadInvoker.Instance.RunByUiThread(() => 
                            {
                                System.Windows.MessageBox.Show("已删除会话!");
                            });
                        }
                    },
                    errorWhole = (responseStr, response) =>
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing when SessionJson is null. UserName is the session's author and GoodUserName
        /// is the current account. Only a successful like, not a dislike, shows a thank-you
        /// message.
        /// </summary>
        public void GoodSession(bool isGood)
        {
            //参数
            if (SessionJson != null)
            {
                JObject keyValues = new JObject();
                keyValues.Add("SN", Model.Global.Instance.SN);
                keyValues.Add("UserName", HttpUtility.UrlEncode(SessionJson["username"].ToString(), Encoding.UTF8));
                keyValues.Add("GoodUserName", HttpUtility.UrlEncode(ThemeConfig.Instance.AccountName == null ? "" : ThemeConfig.Instance.AccountName, Encoding.UTF8));

                keyValues.Add("SessionId", SessionJson["id"].ToObject<int>());
                keyValues.Add("IsGood", isGood);

                string JsonValue = JsonConvert.SerializeObject(keyValues, Newtonsoft.Json.Formatting.Indented);
                HttpTool.ajax(new AJAX
                {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa.example") + $"/webcommu/data.php?fn=GoodSession&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = JsonValue,
                    successWhole = (responseStr, response) =>
                    {
                        JObject jObject = JObject.Parse(responseStr);
                        bool result = jObject["result"].ToObject<bool>();
                        if (result)
                        {
                            string message = jObject["message"].ToString();
                            if (isGood)
                            {
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    System.Windows.MessageBox.Show("感谢您的点赞!");
                                });
                            }
                        }
                    },
                    errorWhole = (responseStr, response) =>
                    {
                    }
                });
            }
        }


        /// <summary>
        /// 转换图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource ToImageSource(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat imageFormat)
        {
            // The image is encoded into memory in the given format and rewound so decoding starts
            // at byte zero. OnLoad makes EndInit read the whole stream, so the stream can be
            // disposed when the using block ends.
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                image.Save(ms, imageFormat);
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                bitmap.BeginInit();
                bitmap.StreamSource = ms;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
            }
            return bitmap;
        }

        /// <summary>
        /// 转换图片
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource ConvertImage(string base64)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage img = new System.Windows.Media.Imaging.BitmapImage();
                img.BeginInit();
                System.IO.MemoryStream mem = new System.IO.MemoryStream(Convert.FromBase64String(base64));
                mem.Seek(0, System.IO.SeekOrigin.Begin);
                img.StreamSource = mem;
                img.EndInit();
                return img;
            }
            catch { }
            return null;
        }


        /// <summary>
        /// 在资源管理器中定位文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>true:成功, false:失败</returns>
        public bool ExploreFile(string filePath)
        {
            // Returns false without starting Explorer when the file does not exist. A relative
            // path is resolved against the current directory, and the /select argument highlights
            // the file.
            if (File.Exists(filePath) == false)
            {
                return false;
            }

            //将路径转换为绝对路径
            filePath = Path.GetFullPath(filePath);
            System.Diagnostics.Process.Start("explorer.exe", string.Format("/select,\"{0}\"", filePath));
            return true;
        }

        /// <summary>
        /// Posts "File=&lt;path&gt;" and writes the response body into QAFiles under the path's
        /// file-name part. All exceptions are swallowed, so the task finishes normally even when
        /// the download fails, and callers check File.Exists afterwards. The token is never
        /// cancelled, and LongRunning gives the blocking I/O its own thread.
        /// </summary>
        static public async Task DownloadFileAsync(string file)
        {
            CancellationTokenSource ct = new CancellationTokenSource();
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\Resources\\QAFiles"))
                Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\Resources\\QAFiles");
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    var httpWebRequest = WebRequest.Create(BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa.example") + "/webcommu/data.php?fn=DownloadSessionImage&XDEBUG_SESSION_START=13988");
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    // ASCII encoding turns any non-ASCII character in the path into '?'.
                    byte[] buffer = Encoding.ASCII.GetBytes("File=" + @file);
                    httpWebRequest.ContentLength = buffer.Length;
                    Stream postData = httpWebRequest.GetRequestStream();
                    postData.Write(buffer, 0, buffer.Length);

                    using (var response = httpWebRequest.GetResponse())
                    {
                        using (var stream = response.GetResponseStream())
                        {
                            // File.Create overwrites an earlier download with the same file name,
                            // so the local copy is always the latest response.
                            using (var fileStream = File.Create(Associate.GetApplicationDirectory() + "\\Resources\\QAFiles\\" + Path.GetFileName(@file)))
                            {
                                stream.CopyTo(fileStream);
                            }
                        }
                    }
                }
                catch (Exception ex)
                { }
            }, ct.Token,
            TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
