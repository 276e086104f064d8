/*
 * Drives the account panel of the settings dialog. On load it fills the company, user name and
 * password boxes from the parent's Config, asks the server for a session id, shows a scannable QR
 * code tied to that id, and then polls the session once a second. In login mode, a poll reply
 * carrying account data fills the boxes and Config and posts a login. A reply saying the account
 * is not bound starts a second QR round in register mode, where polling waits for an authorization
 * record that Apply needs before it posts the registration form. The fields sessionId, verifyAuth,
 * registing and currentAuthInfo carry this state between the timer, the HTTP callbacks and Apply.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Modules.RegisterDir;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.CargoDir;
using QRCoder;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static BradeZo.Items.Common;

namespace BradeZo.Modules.Settings
{
    /// <summary>
    /// Settings_Account.xaml 的交互逻辑
    /// </summary>
    public partial class Settings_Account : UserControl, ISettingsChild
    {
        /// <summary>
        /// Owning settings window. It must be set before the control loads, because
        /// UserControl_Loaded reads its Config and the registration callback calls its Menu_Click.
        /// </summary>
        public SystemSettings Parent { get; set; }
        /// <summary>
        /// Set to true by either login callback once a login response parses. While true, Apply
        /// only copies the boxes into Config and sends nothing to the server.
        /// </summary>
        public bool LoginSuccess { get; set; } = false;
        public Settings_Account()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Session id returned by session_id.php. It is empty until the first answer arrives, and
        /// the timer skips polling while it is empty; each GenerateQRCode call replaces it.
        /// </summary>
        private string sessionId = "";
        /// <summary>
        /// False in login mode. It becomes true only after a register-mode session has been
        /// inserted on the server, which switches both the timer's query and Apply to the
        /// registration path.
        /// </summary>
        private bool verifyAuth = false;
        /// <summary>
        /// The not-bound reply returns on every tick, so this flag lets only the first one show the
        /// message and generate the register QR code.
        /// </summary>
        private bool registing = false;
        /// <summary>
        /// Authorization row from the register-mode poll, holding at least openid. It stays null
        /// until a scan is authorized, and Apply refuses to register while it is null.
        /// </summary>
        private JObject currentAuthInfo = null;
        /// <summary>
        /// Called when the settings are applied, and takes one of three paths: an already logged-in
        /// control saves the boxes to Config; register mode validates the form and posts a
        /// registration; otherwise it posts a login with the typed name and password. Each
        /// validation step stops at the first failure and shows a message.
        /// </summary>
        public void Apply()
        {
            if(LoginSuccess == true)
            {
                // Text is read from the TextBox that FindChild locates inside CB_Company, not from
                // CB_Company itself; the same pattern is used for every box in this class.
                this.Parent.Config.CompanyName = BradeZo.Items.Common.FindChild<TextBox>(this.CB_Company).Text;
                this.Parent.Config.AccountName = BradeZo.Items.Common.FindChild<TextBox>(this.CB_UserName).Text;
                this.Parent.Config.Password = BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password;
                // Persists the copied values; this path makes no network call.
                this.Parent.Config.Save();
            }
            else
            {
                if (verifyAuth == true)
                {
                    // The registration body needs the openid from the authorization poll, so
                    // without it the user is told to scan and bind first.
                    if (currentAuthInfo == null)
                    {
                        MessageBox.Show("请先扫描二维码，关注并绑定公众号！");
                        return;
                    }
                    if (BradeZo.Items.Common.FindChild<TextBox>(this.CB_Company).Text == "")
                    {
                        MessageBox.Show("请填写正确的公司名称或组织名称！");
                        return;
                    }
                    if (BradeZo.Items.Common.FindChild<TextBox>(this.CB_UserName).Text == "")
                    {
                        MessageBox.Show("请填写正确的用户名！");
                        return;
                    }
                    if (BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password == "")
                    {
                        MessageBox.Show("请填写正确的密码！");
                        return;
                    }
                    // Runs after the empty check, so an empty password gets its own message. For
                    // example, a 9-character password is rejected here and a 10-character one
                    // passes.
                    if (BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password.Length < 10)
                    {
                        MessageBox.Show("密码不可以小于10位！");
                        return;
                    }
                    if (BradeZo.Items.Common.FindChild<TextBox>(this.CB_Mobile).Text == "")
                    {
                        MessageBox.Show("请填写正确的手机号！");
                        return;
                    }
                    // Only a minimum of 11 characters is enforced, so a 12-digit value passes this
                    // check and reaches the digit check below.
                    if (BradeZo.Items.Common.FindChild<TextBox>(this.CB_Mobile).Text.Length < 11)
                    {
                        MessageBox.Show("手机号码不可以小于11位！");
                        return;
                    }
                    // Runs last, so only values that are non-empty and at least 11 characters long
                    // reach the isInteger test.
                    if (CoreHelper.isInteger(BradeZo.Items.Common.FindChild<TextBox>(this.CB_Mobile).Text) == false)
                    {
                        MessageBox.Show("手机号码必须全部为数字！");
                        return;
                    }
                    // Registration body: the password is sent twice, as password and
                    // confirmPassword; email is a fixed placeholder; and openid ties the new
                    // account to the authorized scan.
                    JObject jo = new JObject();
                    jo.Add(new JProperty("userName", BradeZo.Items.Common.FindChild<TextBox>(this.CB_UserName).Text));
                    jo.Add(new JProperty("password", BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password));
                    jo.Add(new JProperty("confirmPassword", BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password));
                    jo.Add(new JProperty("mobile", BradeZo.Items.Common.FindChild<TextBox>(this.CB_Mobile).Text));
                    jo.Add(new JProperty("email", "?"));
                    jo.Add(new JProperty("companyName", BradeZo.Items.Common.FindChild<TextBox>(this.CB_Company).Text));
                    jo.Add(new JProperty("openid", currentAuthInfo["openid"].ToString()));
                    jo.Add(new JProperty("mailverify", 0));
                    jo.Add(new JProperty("mode", 0));
                    // The call returns before the server answers. The outcome is handled only in
                    // successWhole, and errorWhole does nothing.
                    HttpTool.ajax(new AJAX()
                    {
                        type = "POST",
                        contentType = "application/json",
                        url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/register_new.php?XDEBUG_SESSION_START=11600",
                        data = jo.ToString(Newtonsoft.Json.Formatting.None),
                        successWhole = (string responseStr, HttpWebResponse response) =>
                        {
                            // Success is recognized only when the whole plain-text response
                            // exactly matches the success message. Any other body is shown to the
                            // user as it is.
                            if (responseStr == "注册成功")
                            {
                                MessageBox.Show("注册成功，请重新扫码登录！");
                                // Re-selecting the account menu entry through the parent brings
                                // the user back to this panel to scan again. The call is
                                // marshalled to the UI thread because it touches controls from an
                                // HTTP callback.
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    this.Parent.Menu_Click(this.Parent.Btn_Account, new RoutedEventArgs());
                                });
                            }
                            else
                            {
                                MessageBox.Show(responseStr);
                            }
                        },
                        errorWhole = (string responseStr, HttpWebResponse response) =>
                        {
                        }
                    });
                }
                else
                {
                    // Login mode checks only user name and password; company and mobile are not
                    // validated on this path.
                    if (BradeZo.Items.Common.FindChild<TextBox>(this.CB_UserName).Text == "")
                    {
                        MessageBox.Show("请填写正确的用户名！");
                        return;
                    }
                    if (BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password == "")
                    {
                        MessageBox.Show("请填写正确的密码！");
                        return;
                    }
                    // Login body; rememberLogin is always true.
                    JObject jo = new JObject();
                    jo.Add(new JProperty("userName", BradeZo.Items.Common.FindChild<TextBox>(this.CB_UserName).Text));
                    jo.Add(new JProperty("password", BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password));
                    jo.Add(new JProperty("rememberLogin", true));
                    HttpTool.ajax(new AJAX()
                    {
                        type = "POST",
                        contentType = "application/json",
                        url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/login_process.php?XDEBUG_SESSION_START=11600",
                        data = jo.ToString(Newtonsoft.Json.Formatting.None),
                        successWhole = (string responseStr, HttpWebResponse response) =>
                        {
                            // The reply is parsed as JSON with a str field. Both branches on the
                            // not-activated text are empty, so any reply that parses leads to the
                            // same outcome below.
                            JObject jo = JObject.Parse(responseStr);
                            if (jo["str"].ToString() == "登陆成功，您的帐户尚未激活，请点击激活邮件内的链接完成激活！")
                            {

                            }
                            else
                            {

                            }
                            this.LoginSuccess = true;
                            MessageBox.Show("登陆成功！");
                        },
                        errorWhole = (string responseStr, HttpWebResponse response) =>
                        {
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Fills the boxes from the saved Config, starts the one-second polling timer, and then
        /// requests the first QR code in login mode.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BradeZo.Items.Common.FindChild<TextBox>(this.CB_Company).Text = this.Parent.Config.CompanyName;
            BradeZo.Items.Common.FindChild<TextBox>(this.CB_UserName).Text = this.Parent.Config.AccountName;
            BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password = this.Parent.Config.Password;
            // A DispatcherTimer ticks on the UI dispatcher. Each tick sends at most one status
            // request, and verifyAuth decides which one.
            DispatcherTimer t = new DispatcherTimer();
            t.Interval = new TimeSpan(0, 0, 0, 1);
            t.Tick += (object? _sender, EventArgs _e) =>
            {
                // No request is sent until GenerateQRCode has stored a session id.
                if (sessionId != "")
                {
                    if (verifyAuth == false)
                    {
                        // Login-mode poll: asks whether a scan for this session has produced an
                        // account.
                        HttpTool.ajax(new AJAX()
                        {
                            type = "GET",
                            url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/weChat/session_process.php?fn=queryLoginWithWeChatPage&sessionId=" + sessionId + "&XDEBUG_SESSION_START=10000",
                            contentType = "application/x-www-form-urlencoded",
                            successWhole = (string responseStr, HttpWebResponse response) =>
                            {
                                // Any exception from parsing or from missing fields is swallowed,
                                // so a malformed reply only loses this tick and the next tick
                                // retries.
                                try
                                {
                                    // The reply format is read from its first character. '[' means
                                    // an array whose first element holds the account; '{' means an
                                    // object with a result message; an empty body or any other
                                    // start is ignored.
                                    if (responseStr != "")
                                    {
                                        if (responseStr[0] == '[')
                                        {
                                            // Only the first array element is used. If that
                                            // element is not an object, result becomes null and
                                            // the catch below absorbs the failure.
                                            JObject result = (JArray.Parse(responseStr)[0]) as JObject;
                                            JObject jo = new JObject();
                                            jo.Add(new JProperty("userName", result["userName"]));
                                            jo.Add(new JProperty("password", result["password"]));
                                            jo.Add(new JProperty("rememberLogin", true));
                                            // Config and the boxes are updated on the UI thread.
                                            // The login request below is built from result
                                            // directly, so it does not depend on that update
                                            // having run.
                                            ThreadInvoker.Instance.RunByUiThread(() =>
                                            {
                                                this.Parent.Config.CompanyName = result["companyName"].ToString();
                                                this.Parent.Config.AccountName = result["userName"].ToString();
                                                this.Parent.Config.Password = result["password"].ToString();
                                                BradeZo.Items.Common.FindChild<TextBox>(this.CB_Company).Text = this.Parent.Config.CompanyName;
                                                BradeZo.Items.Common.FindChild<TextBox>(this.CB_UserName).Text = this.Parent.Config.AccountName;
                                                BradeZo.Items.Common.FindChild<PasswordBox>(this.CB_Password).Password = this.Parent.Config.Password;
                                            });
                                            // The same login call as Apply's login path, but using
                                            // the credentials returned by the session poll instead
                                            // of the typed ones.
                                            HttpTool.ajax(new AJAX()
                                            {
                                                type = "POST",
                                                contentType = "application/json",
                                                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/login_process.php?XDEBUG_SESSION_START=11600",
                                                data = jo.ToString(Newtonsoft.Json.Formatting.None),
                                                successWhole = (string responseStr, HttpWebResponse response) =>
                                                {
                                                    JObject jo = JObject.Parse(responseStr);
                                                    if (jo["str"].ToString() == "登陆成功，您的帐户尚未激活，请点击激活邮件内的链接完成激活！")
                                                    {

                                                    }
                                                    else
                                                    {

                                                    }
                                                    this.LoginSuccess = true;
                                                    MessageBox.Show("登陆成功！");
                                                   
                                                },
                                                errorWhole = (string responseStr, HttpWebResponse response) =>
                                                {
                                                }
                                            });
                                        }
                                        else if (responseStr[0] == '{')
                                        {
                                            JObject result = (JObject.Parse(responseStr));
                                            if (result["result"] != null)
                                            {
                                                string r = result["result"].ToString();
                                                // Together with registing, this makes the switch to
                                                // registration happen once, even though the same
                                                // reply arrives on every tick until the session
                                                // changes.
                                                if (r == "您还未绑定微信，请先注册或绑定微信" && registing == false)
                                                {
                                                    registing = true;
                                                    MessageBox.Show(r);
                                                    // Starts a new session in register mode. Its id
                                                    // replaces the current one, and once it is inserted
                                                    // verifyAuth flips, so later ticks use the
                                                    // register-mode query.
                                                    this.GenerateQRCode(true, "register");
                                                }
                                            }
                                        }
                                    }
                                    
                                }
                                catch
                                {

                                }
                            },
                            errorWhole = (string responseStr, HttpWebResponse response) =>
                            {

                            }
                        });
                    }
                    else
                    {
                        // Register-mode poll: reads the session row to see whether the scan has
                        // been authorized.
                        HttpTool.ajax(new AJAX()
                        {
                            type = "GET",
                            url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/weChat/session_process.php?fn=querySessionPage&sessionId=" + sessionId + "&XDEBUG_SESSION_START=10000",
                            contentType = "application/x-www-form-urlencoded",
                            successWhole = (string responseStr, HttpWebResponse response) =>
                            {
                                // As in the login poll, parse errors or missing fields (for
                                // example no auth key) are swallowed and the next tick tries
                                // again.
                                try
                                {
                                    JObject result = (JArray.Parse(responseStr)[0]) as JObject;
                                    if (result["openid"] != null)
                                    {
                                        // auth must equal 1. The row is stored only the first
                                        // time, so the prompt to fill in the registration form
                                        // appears once.
                                        if (result["auth"].ToObject<int>() == 1)
                                        {
                                            if (currentAuthInfo == null)
                                            {
                                                this.currentAuthInfo = result;
                                                MessageBox.Show("授权成功！请填写注册信息完成注册！");
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            },
                            errorWhole = (string responseStr, HttpWebResponse response) =>
                            {

                            }
                        });
                    }
                }
            };
            t.Start();

            this.GenerateQRCode(false, "login");
        }
        /// <summary>
        /// Asks for a new session id and, if setRegisterInfo is true, inserts it for sign-up. It
        /// then requests a ticket for a JSON payload of method and session id and downloads the QR
        /// image for that ticket. Everything runs inside chained callbacks, so the method returns
        /// at once.
        /// </summary>
        public void GenerateQRCode(bool setRegisterInfo, string method)
        {
            // Written in the ticket callback and read in the UI-thread lambda, so it carries the
            // decoded image from one callback to the other.
            System.Drawing.Image qrCode = null;
            HttpTool.ajax(new AJAX()
            {
                type = "GET",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/weChat/session_id.php?fn=getSessionId",
                successWhole = (string responseStr, HttpWebResponse response) =>
                {
                    // Replacing sessionId here makes the timer poll the new session from its next
                    // tick.
                    sessionId = responseStr;
                    // In register mode the session is inserted first. The insert request and the
                    // ticket request below are both started without waiting for each other.
                    if (setRegisterInfo)
                    {
                        JObject jo3 = new JObject();
                        jo3.Add(new JProperty("sessionId", sessionId));
                        HttpTool.ajax(new AJAX()
                        {
                            type = "POST",
                            contentType = "application/json",
                            url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/weChat/session_process.php?fn=insertSession&XDEBUG_SESSION_START=11600",
                            data = jo3.ToString(Newtonsoft.Json.Formatting.None),
                            successWhole = (string responseStr, HttpWebResponse response) =>
                            {
                                // Only after the insert succeeds does polling switch to the
                                // authorization query and the registration fields, mobile box and
                                // scan-again button become visible.
                                this.verifyAuth = true;
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    this.RegisterInfo.Visibility = Visibility.Visible;
                                    this.CB_Mobile.Visibility = Visibility.Visible;
                                    this.ScanAgain.Visibility = Visibility.Visible;
                                });
                            },
                            errorWhole = (string responseStr, HttpWebResponse response) =>
                            {

                            }
                        });
                    }
                    JObject jo = new JObject();
                    // Builds a payload such as {"action":"login","sessionId":"abc"}, where action
                    // is the method argument.
                    jo.Add(new JProperty("action", method));
                    jo.Add(new JProperty("sessionId", sessionId));
                    // The payload is escaped twice; for example, a double quote becomes %22 after
                    // the first pass and %2522 after the second.
                    string str = Uri.EscapeDataString(Uri.EscapeDataString(jo.ToString()));
                    HttpTool.ajax(new AJAX()
                    {
                        type = "GET",
                        url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/weChat/tmp_ticket_str.php?str=" + str + "&XDEBUG_SESSION_START=10000",
                        contentType = "application/x-www-form-urlencoded",
                        successWhole = (string responseStr, HttpWebResponse response) =>
                        {
                            try
                            {
                                JObject result = (JObject.Parse(responseStr)) as JObject;
                                if (result["ticket"] != null)
                                {
                                    // The ticket is escaped once for the image request's query
                                    // string.
                                    string url = "https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket=" + Uri.EscapeDataString(result["ticket"].ToString());
                                    // The image is fetched synchronously inside this callback. The
                                    // bytes are copied into a MemoryStream and rewound to position
                                    // 0 so Image.FromStream reads from the start.
                                    WebRequest request = WebRequest.Create(url);
                                    using (WebResponse _response = request.GetResponse())
                                    {
                                        using (Stream stream = _response.GetResponseStream())
                                        {
                                            MemoryStream buffer = new MemoryStream();
                                            stream.CopyTo(buffer);
                                            buffer.Position = 0;
                                            qrCode = System.Drawing.Image.FromStream(buffer);
                                        }
                                    }
                                    ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                        // The System.Drawing image is re-encoded as PNG into
                                        // memory because a WPF Image control needs an ImageSource.
                                        // OnLoad makes BitmapImage read the whole stream during
                                        // EndInit, so the stream can be disposed at the end of
                                        // this block without losing the picture.
                                        using (MemoryStream memory = new MemoryStream())
                                        {
                                            qrCode.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                                            memory.Position = 0;
                                            var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                                            bitmapImage.BeginInit();
                                            bitmapImage.StreamSource = memory;
                                            bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                            bitmapImage.EndInit();
                                            SetImage(bitmapImage);
                                        }
                                    });
                                }
                            }
                            catch
                            {

                            }
                        },
                        errorWhole = (string responseStr, HttpWebResponse response) =>
                        {

                        }
                    });
                },
                errorWhole = (string responseStr, HttpWebResponse response) =>
                {
                }
            });
        }
        /// <summary>
        /// Shows the given image in the Image control that FindChild locates inside
        /// CB_EvaluationQRCode; callers must be on the UI thread.
        /// </summary>
        public void SetImage(System.Windows.Media.ImageSource image)
        {
            BradeZo.Items.Common.FindChild<System.Windows.Controls.Image>(this.CB_EvaluationQRCode).Source = image;
        }
    }
}
