/*
 * Lets a user post a question to the QA center once their account is known to the server. On load,
 * the page tries to fetch a saved account with GetUserInfo; if that fails, or no account name is
 * saved, a login panel is shown and the question inputs are disabled. AuthorInput_Click checks
 * that both credential boxes are filled and passes them to CheckAuthor, which unlocks the form
 * and, for three specific server messages, saves the credentials to ThemeConfig and calls
 * GetUserInfo. GetUserInfo stores the returned user record, with the password added, in
 * QACenterFrm.QAInfo.Instance.UserInfo, which CommitQuestion reads. Every request is a JSON POST
 * through HttpTool.ajax with its text fields URL-encoded as UTF-8, and UI updates from the
 * callbacks go through Dispatch.ThreadInvoker.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BradeZo.Model;
using BradeZo.Modules.RegisterDir;
using BradeZo.PublicAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Button = System.Windows.Controls.Button;
using BradeZo.UControl;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QA_QuestionPage.xaml 的交互逻辑
    /// </summary>
    public partial class QA_QuestionPage : QA_PageBase
    {
        public QA_QuestionPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Category names bound to TB_Classify on load; the chosen entries are sent as these exact
        /// strings joined by ';', so editing an entry changes what the server receives.
        /// </summary>
        public static List<string> Classifies = new List<string>() 
        { 
            "软件使用" , "bug上报", "交管相关", "路径规划", "界面问题",
            "小测验", "脚本编程", "B/S灵风", "通讯对接", "流程开发", "其他" };

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in the order title, category, content, then reward; the first failing one
            // shows its message and returns, so one click shows at most one message.
            if (string.IsNullOrEmpty(TB_Title.Text))
            {
                MessageBox.Show("请填写标题！");
                return;
            }
            if (string.IsNullOrEmpty(TB_Classify.Text))
            {
                MessageBox.Show("请选择类别！");
                return;
            }
            if (string.IsNullOrEmpty(TB_Content.Text))
            {
                MessageBox.Show("请输入正文内容！");
                return;
            }
            // The amount is only validated while the reward box is checked; with it unchecked, 0
            // is sent whatever TB_Score holds.
            if (ScoreAdopt.IsChecked.GetValueOrDefault())
            {
                if (string.IsNullOrEmpty(TB_Score.Text))
                {
                    MessageBox.Show("请填写悬赏数额！");
                    return;
                }
                // The amount must pass CoreHelper.isInteger here before it reaches Convert.ToInt32
                // in the call below.
                if (!BradeZo.Viewer.View.CoreHelper.isInteger(TB_Score.Text))
                {
                    MessageBox.Show("悬赏数额必须是数字！");
                    return;
                }
            }
            // Each selected item's text is collected in SelectedItems order, e.g. selecting 软件使用
            // and 其他 gives "软件使用;其他".
            List<string> strs = new List<string>();
            foreach (var item in TB_Classify.SelectedItems)
            {
                strs.Add(item.ToString());
            }

            // Keywords are not validated and may be sent empty.
            CommitQuestion(TB_Title.Text, TB_Keywords.Text, string.Join(';', strs), TB_Content.Text,
                ScoreAdopt.IsChecked.Value, ScoreAdopt.IsChecked.Value ? Convert.ToInt32(TB_Score.Text) : 0);
        }

        private void Classify_SelectionChange(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the question list without sending anything, passing -1 as on a successful
            // commit.
            ParentFrm.ChangePage(QACenterFrm.PagesEnum.QuestionList, -1);
        }

        private void AuthorInput_Click(object sender, RoutedEventArgs e)
        {
            // Only the presence of a name and password is checked here; whether they are valid is
            // decided by the server in CheckAuthor.
            if (string.IsNullOrEmpty(TB_UserName.Text))
            {
                MessageBox.Show("请填写完整的用户名！");
                return;
            }
            if (string.IsNullOrEmpty(TB_Password.Password))
            {
                MessageBox.Show("请填写密码！");
                return;
            }
            
            CheckAuthor(TB_UserName.Text, TB_Password.Password);
        }

        /// <summary>
        /// Does nothing, and shows no message, while UserInfo is null, so GetUserInfo must have
        /// succeeded first; the user name, password and id are all taken from that stored record
        /// rather than from the form.
        /// </summary>
        public void CommitQuestion(string title, string keywords, string classifies, string content, bool reward, int rewardScore)
        {
            if (QACenterFrm.QAInfo.Instance.UserInfo != null)
            {
                JObject requestJson = new JObject();
                requestJson.Add("SN", Global.Instance.SN);
                requestJson.Add("UserName", HttpUtility.UrlEncode(QACenterFrm.QAInfo.Instance.UserInfo["username"].ToString(), Encoding.UTF8));
                requestJson.Add("Password", HttpUtility.UrlEncode(QACenterFrm.QAInfo.Instance.UserInfo["password"].ToString(), Encoding.UTF8));
                requestJson.Add("Title", HttpUtility.UrlEncode(title, Encoding.UTF8));
                requestJson.Add("Keywords", HttpUtility.UrlEncode(keywords, Encoding.UTF8));
                requestJson.Add("Classifies", HttpUtility.UrlEncode(classifies, Encoding.UTF8));
                requestJson.Add("Content", HttpUtility.UrlEncode(content, Encoding.UTF8));
                requestJson.Add("Reward", reward);
                requestJson.Add("RewardScore", rewardScore);
                requestJson.Add("UserInfoId", QACenterFrm.QAInfo.Instance.UserInfo["id"].ToObject<int>());

                // The body is indented JSON whose string fields were URL-encoded first, so a title
                // such as "a b" is sent as "a+b".
                string requestStr = JsonConvert.SerializeObject(requestJson, Formatting.Indented);
                HttpTool.ajax(new AJAX()
                {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-portal.example") + "/webcommu/portaldata.php?fn=CommitQuestion&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = requestStr,
                    successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {
                        // The response is expected to be JSON with a boolean "result" and a
                        // "message" string.
                        JObject responseObj = JObject.Parse(responseStr);
                        bool result = responseObj["result"].ToObject<bool>();
                        if (result)
                        {
                            var message = responseObj["message"].ToString();
                            // On success, the server message is shown and the page switches back
                            // to the question list, both run through RunByUiThread.
                            Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                MessageBox.Show(message);
                                ParentFrm.ChangePage(QACenterFrm.PagesEnum.QuestionList, -1);
                            });
                        }
                        else
                        {
                            MessageBox.Show(responseObj["message"].ToString());
                        }
                    },
                    errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {
                        // The error callback also parses the body as JSON and shows its "message"
                        // to the user.
                        JObject responseObj = JObject.Parse(responseStr);
                        bool result = responseObj["result"].ToObject<bool>();
                        MessageBox.Show(responseObj["message"].ToString());
                    }
                });
            }
        }

        /// <summary>
        /// Posts the typed credentials with the device SN; when "result" is true, the login panel
        /// is hidden and the question inputs are enabled whatever the message says.
        /// </summary>
        public void CheckAuthor(string userName, string password)
        {
            JObject requestJson = new JObject();
            requestJson.Add("SN", Global.Instance.SN);
            requestJson.Add("UserName", HttpUtility.UrlEncode(userName, Encoding.UTF8));
            requestJson.Add("Password", HttpUtility.UrlEncode(password, Encoding.UTF8));
            
            string requestStr = JsonConvert.SerializeObject(requestJson, Formatting.Indented);
            HttpTool.ajax(new AJAX()
            {
                type = "POST",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-portal.example") + "/webcommu/portaldata.php?fn=CheckUserInfo&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = requestStr,
                successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                {
                    JObject responseJobj = JObject.Parse(responseStr);
                    bool result = responseJobj["result"].ToObject<bool>();
                    if (result)
                    {
                        var message = responseJobj["message"].ToString();
                        // The server message is shown before the form is unlocked.
                        MessageBox.Show(message);

                        Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            AuthorBorder.Visibility = Visibility.Collapsed;
                            CommitBorder.IsEnabled = true;
                            TB_Title.IsEnabled = true;
                            TB_Keywords.IsEnabled = true;
                            TB_Classify.IsEnabled = true;
                            TB_Content.IsEnabled = true;
                        });
                        // Only these three messages (new user created, user already exists, user
                        // exists with SN updated) lead to saving the credentials and loading the
                        // user record; any other successful reply unlocks the form but leaves
                        // UserInfo unset, so CommitQuestion would then send nothing.
                        if (message == "创建新用户成功" || message == "系统存在该用户" || message == "用户已存在，SN改变，已经更新了SN")
                        {
                            // Saved before GetUserInfo runs because GetUserInfo reads the name and
                            // password from ThemeConfig, not from arguments.
                            BradeZo.Modules.RegisterDir.ThemeConfig.Instance.AccountName = userName;
                            BradeZo.Modules.RegisterDir.ThemeConfig.Instance.Password = password;
                            BradeZo.Modules.RegisterDir.ThemeConfig.Instance.Save();

                            Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                GetUserInfo();
                            });
                        }
                    }
                    else
                    {
                        Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            MessageBox.Show(responseJobj["message"].ToString());
                        });
                    }
                },
                errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                {
                }
            });
        }
        /// <summary>
        /// Reads the saved credentials from ThemeConfig, with null treated as an empty string. The
        /// optional action is called only when the server answers with "result" false or the
        /// request errors, so callers use it as the failure path; a successful reply never calls
        /// it.
        /// </summary>
        public static void GetUserInfo(Action action = null)
        {
            string userName = ThemeConfig.Instance.AccountName == null ? "" : ThemeConfig.Instance.AccountName;
            string password = ThemeConfig.Instance.Password == null ? "" : ThemeConfig.Instance.Password;

            JObject requestJson = new JObject();
            requestJson.Add("SN", Global.Instance.SN);
            requestJson.Add("UserName", HttpUtility.UrlEncode(userName, Encoding.UTF8));
            requestJson.Add("Password", HttpUtility.UrlEncode(password, Encoding.UTF8));

            string requestStr = JsonConvert.SerializeObject(requestJson, Formatting.Indented);
            HttpTool.ajax(new AJAX()
            {
                type = "POST",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-portal.example") + "/webcommu/portaldata.php?fn=QAGetUserInfo&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = requestStr,
                successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                {
                    JObject responseJobj = JObject.Parse(responseStr);
                    bool result = responseJobj["result"].ToObject<bool>();
                    if (result)
                    {
                        // The server's "data" object is copied and the saved password is added
                        // under "password", because CommitQuestion reads the password back from
                        // UserInfo; the record is cloned again before it is stored.
                        JObject copy = responseJobj["data"].DeepClone() as JObject;
                        copy.Add("password", password);
                        QACenterFrm.QAInfo.Instance.UserInfo = copy.DeepClone() as JObject;
                        if (QACenterFrm.QAInfo.Instance.UserInfo != null)
                        {
                            // IsManager is only ever set to true here, when "ismanager" equals 1.
                            if (QACenterFrm.QAInfo.Instance.UserInfo["ismanager"].ToObject<int>() == 1)
                                QACenterFrm.QAInfo.Instance.IsManager = true;
                        }
                    }
                    else
                    {
                        string msg = responseJobj["message"].ToString();
                        action?.Invoke();
                        Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                        });
                    }
                },
                errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                {
                    action?.Invoke();
                }
            });
        }

        /// <summary>
        /// Binds the categories and preselects the first one. With a saved account name, the form
        /// is locked only if GetUserInfo reports failure through its action; without one, the login
        /// panel is shown and the inputs are disabled immediately.
        /// </summary>
        private void QA_PageBase_Loaded(object sender, RoutedEventArgs e)
        {
            TB_Classify.ItemsSource = Classifies;
            TB_Classify.SelectedIndex = 0;
            if (!string.IsNullOrEmpty(ThemeConfig.Instance.AccountName))
            {
                GetUserInfo(() =>
                {
                    Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        AuthorBorder.Visibility = Visibility.Visible;
                        CommitBorder.IsEnabled = false;

                        TB_Title.IsEnabled = false;
                        TB_Keywords.IsEnabled = false;
                        TB_Classify.IsEnabled = false;
                        TB_Content.IsEnabled = false;
                    });
                });
            }
            else
            {
                AuthorBorder.Visibility = Visibility.Visible;
                CommitBorder.IsEnabled = false;
                TB_Title.IsEnabled = false;
                TB_Keywords.IsEnabled = false;
                TB_Classify.IsEnabled = false;
                TB_Content.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the amount box only while ScoreAdopt is checked; a null check state counts as
        /// unchecked.
        /// </summary>
        private void Score_Checked(object sender, RoutedEventArgs e)
        {
            if (ScoreAdopt.IsChecked.GetValueOrDefault())
                TB_Score.Visibility = Visibility.Visible;
            else
                TB_Score.Visibility = Visibility.Collapsed;
        }
    }
}
