/*
 * Shows the detail page for one Q&A topic and keeps its list of session entries in step with the
 * server. When the control loads, it copies the topic JSON from the parent frame into Root, sets
 * the manager-only and tutorial-only controls, adds a header entry for the topic and starts a
 * repeating poll of RefreshSessions, which the Unloaded handler cancels. Every server call follows
 * one pattern. A JSON body with SN, the topic id and usually a URL-encoded user name is POSTed to
 * a data.php function, the reply's result flag is read, and UI changes are passed to the UI
 * thread. The favorite, learn, tutorial-conversion and manager-settings actions are button-driven
 * variants of that pattern and all read Root, so they depend on Root having been set.
 */
using Microsoft.CodeAnalysis;
using Modbus;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Model;
using BradeZo.Modules.RegisterDir;
using BradeZo.PublicAPI;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.QACenter
    {
    /// <summary>
    /// QA_PageDetail.xaml 的交互逻辑
    /// </summary>
    public partial class QA_PageDetail : QA_PageBase
        {

        /// <summary>
        /// Topic JSON that every request and label on the page reads (id, username, keywords,
        /// classify, istutorial, favoritecount and others). Loaded fills it from
        /// ParentFrm.TopicJson, and this page never writes into it afterwards, so counts derived
        /// from it do not accumulate.
        /// </summary>
        public JObject Root { get; set; }
        /// <summary>
        /// Handle for the polling task started in Loaded. It stays null until then, which is why
        /// Unloaded checks it before cancelling.
        /// </summary>
        private API.TaskControl control = null;
        public QA_PageDetail()
            {
            InitializeComponent();
            }

        /// <summary>
        /// Sets the third row of MainGrid (index 2) to a fixed pixel height, 150 by default.
        /// MainGrid must define at least three rows or the indexer throws.
        /// </summary>
        public void ChangeEditorHeight(double height = 150)
            {
            MainGrid.RowDefinitions[2].Height = new GridLength(height);
            }

        /// <summary>
        /// Fetches the topic's sessions and reconciles SP_Contaniner with them by session id,
        /// adding, updating or removing child entries. It runs once from Loaded and then on every
        /// poll tick, and Root must already hold the topic with an integer id.
        /// </summary>
        public void RefreshSessions()
            {
            JObject param = new JObject();
            param.Add("SN", Global.Instance.SN);
            param.Add("TopicId", Root["id"].ToObject<int>());

            // A null or empty account name is sent as an empty string; otherwise the name is
            // URL-encoded as UTF-8 before going into the JSON body.
            param.Add("UserName", string.IsNullOrEmpty(Modules.RegisterDir.ThemeConfig.Instance.AccountName) ? "" : HttpUtility.UrlEncode(Modules.RegisterDir.ThemeConfig.Instance.AccountName, Encoding.UTF8));
            string json = JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
            // The error callback is empty, so a failed poll leaves the panel as it was until the
            // next tick tries again.
            HttpTool.ajax(
                new AJAX()
                    {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-service.example") + "/webcommu/data.php?fn=GetSessions&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = json,
                    successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {
                        // JObject.Parse throws on a non-JSON body, and a reply with no result
                        // field fails on the ToObject call, so a malformed reply ends the callback
                        // with no UI change.
                        JObject res = JObject.Parse(responseStr);
                        bool result = res["result"].ToObject<bool>();

                        if (result)
                            {
                            string desc = res["message"].ToString();

                            // The as-cast yields null when rows is not an array, and in that case
                            // the panel is left untouched until the next poll.
                            JArray data = res["data"]["rows"] as JArray;
                            if (data != null)
                                {
                                // Panel changes are made through ThreadInvoker because WPF
                                // controls may only be touched from the thread that owns them.
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    // Snapshot of the current children, taken before any are
                                    // added. Cast throws if any child is not a QA_SessionBase, so
                                    // every child of the panel must derive from it. Because the
                                    // snapshot is fixed, an id repeated within one response is
                                    // added twice.
                                    List<QA_SessionBase> exits = SP_Contaniner.Children.Cast<QA_SessionBase>().ToList();
                                    foreach (var jtok in data)
                                        {
                                        int sid = jtok["id"].ToObject<int>();
                                        // Children whose SessionJson is null are skipped here and
                                        // in the removal pass below, so the poll never matches,
                                        // updates or deletes them.
                                        QA_SessionBase child = exits.Where(x => x.SessionJson != null && x.SessionJson["id"].ToObject<int>() == sid).FirstOrDefault();
                                        if (child == null)
                                            {
                                            string un = jtok["username"].ToString();
                                            // Rows written by the topic's author become QA_Session
                                            // entries, and all other rows become QA_Session_Answer
                                            // entries. The test is an exact string match on
                                            // username.
                                            if (un == Root["username"].ToString())
                                                {
                                                QA_Session session = new QA_Session();
                                                session.SessionJson = jtok as JObject;
                                                SP_Contaniner.Children.Add(session);
                                                }
                                            else
                                                {
                                                QA_Session_Answer session = new QA_Session_Answer();
                                                session.SessionJson = jtok as JObject;
                                                SP_Contaniner.Children.Add(session);
                                                }
                                            }
                                        else
                                            {
                                            // DeepEquals compares the whole JSON tree, so
                                            // RefreshData runs only when some field of the row
                                            // changed, and an unchanged poll causes no redraw.
                                            if (!JToken.DeepEquals(child.SessionJson, jtok))
                                                {
                                                child.SessionJson = jtok as JObject;
                                                child.RefreshData();
                                                }
                                            }
                                        }
                                    // Removal pass: ids present in the panel but absent from the
                                    // response are deleted. Example: the panel holds ids 3 and 5
                                    // and the response has 5 and 7. The loop above added 7 and
                                    // checked 5, and here Except yields 3, which is removed.
                                    List<int> rightids = SP_Contaniner.Children.Cast<QA_SessionBase>().Where(x => x.SessionJson != null).Select(x => x.SessionJson["id"].ToObject<int>()).ToList();
                                    List<int> newids = data.Select(x => x["id"].ToObject<int>()).ToList();
                                    // Except is evaluated lazily, but it reads the two lists built
                                    // above rather than the panel, so removing children inside the
                                    // loop does not change what it enumerates.
                                    IEnumerable<int> del_ids = rightids.Except(newids);
                                    if (del_ids != null && del_ids.Any())
                                        {
                                        foreach (int id in del_ids)
                                            {
                                            // Except yields each id once and FirstOrDefault picks
                                            // the first match, so if two entries share an id, only
                                            // one of them is removed per poll.
                                            QA_SessionBase child = SP_Contaniner.Children.Cast<QA_SessionBase>().Where(x => x.SessionJson != null).Where(x => x.SessionJson["id"].ToObject<int>() == id).FirstOrDefault();
                                            SP_Contaniner.Children.Remove(child);
                                            }
                                        }
                                });
                                }
                            else
                                {

                                }
                            }
                        }
                    ,
                    errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {

                    }
                }
                );
            }

        /// <summary>
        /// Wires the editor back to this page, takes the topic from the parent frame, configures
        /// the controls for managers and tutorials, adds the topic header entry and starts polling.
        /// If ParentFrm is null, Root keeps whatever was assigned through its setter.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
            {
            Editor.ParentFrm = this;

            // The header icon comes from the SKImageLib lookup, keyed by a path under the
            // application directory's Resources\SysImgs folder.
            Img.Source = DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\ICON_QA1.png"].ImageSource;

            if (ParentFrm != null)
                {
                Root = ParentFrm.TopicJson;
                // Managers get editable keywords and classifications. Other users have the keyword
                // box, the manager button, the online checkbox and the classification list
                // collapsed.
                if (QACenterFrm.QAInfo.Instance.IsManager)
                    {
                    TB_Keywords.Visibility = Visibility.Visible;
                    TB_Keywords.Text = Root["keywords"].ToString();
                    TB_Classify.ItemsSource = QA_QuestionPage.Classifies;
                    string classifilyText = Root["classify"].ToString();
                    // classify is stored as a semicolon-separated list, the same format
                    // Btn_Manager_Click sends back. "a;b" selects a and b, and an empty string
                    // still splits into one empty element, which is added too.
                    string[] arr = classifilyText.Split(';');
                    foreach (string item in arr)
                        {
                        TB_Classify.SelectedItems.Add(item);
                        }
                    }
                else
                    {
                    TB_Keywords.Visibility = Visibility.Collapsed;
                    Btn_Manager.Visibility = Visibility.Collapsed;
                    CBK_Online.Visibility = Visibility.Collapsed;
                    TB_Classify.Visibility = Visibility.Collapsed;
                    }
                // For tutorial topics (istutorial equal to 1), managers see the ratio and online
                // controls filled from Root, and for every user GetLearnInfo decides whether the
                // learn label and button are shown.
                if (Root["istutorial"].ToObject<int>() == 1)
                    {
                    if (QACenterFrm.QAInfo.Instance.IsManager)
                        {
                        TBK_ToTutorial.Visibility = Visibility.Collapsed;
                        TB_TutorialRatio.Visibility = Visibility.Visible;
                        CBK_Online.Visibility = Visibility.Visible;
                        // onlinetutorial is stored as a number, and only the value 1 checks the
                        // box.
                        CBK_Online.IsChecked = Root["onlinetutorial"].ToObject<int>() == 1 ? true : false;
                        TB_TutorialRatio.Text = Root["tutorialratio"].ToString();
                        }
                    //learn
                    {
                    JObject param = new JObject();
                    param.Add("SN", Global.Instance.SN);
                    param.Add("UserName", string.IsNullOrEmpty(Modules.RegisterDir.ThemeConfig.Instance.AccountName) ? "" : HttpUtility.UrlEncode(Modules.RegisterDir.ThemeConfig.Instance.AccountName, Encoding.UTF8));
                    param.Add("TopicId", Root["id"].ToObject<int>());
                    string json = JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
                    HttpTool.ajax(
                        new AJAX()
                            {
                            type = "POST",
                            url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-service.example") + "/webcommu/data.php?fn=GetLearnInfo&XDEBUG_SESSION_START=13988",
                            contentType = "application/json",
                            data = json,
                            successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                            {
                                JObject res = JObject.Parse(responseStr);
                                bool result = res["result"].ToObject<bool>();

                                // A true result hides the learn label and button, the same state
                                // Learn produces after a successful call. A false result shows
                                // them, and a failed request leaves their visibility unchanged.
                                if (result)
                                    {
                                    string desc = res["message"].ToString();

                                    ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                            TBK_LearnFlag.Visibility = Visibility.Collapsed;
                                            Btn_LearnFlag.Visibility = Visibility.Collapsed;
                                        });

                                    }
                                else
                                    {
                                        ThreadInvoker.Instance.RunByUiThread(() =>
                                        {
                                            TBK_LearnFlag.Visibility = Visibility.Visible;
                                            Btn_LearnFlag.Visibility = Visibility.Visible;
                                        });
                                    }
                                }
                            ,
                            errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                            {

                            }
                        }
                        );
                    }
                    }
                else
                    {
                    // Non-tutorial topics show TBK_ToTutorial to managers only and hide the ratio
                    // box from everyone.
                    if (QACenterFrm.QAInfo.Instance.IsManager)
                        TBK_ToTutorial.Visibility = Visibility.Visible;
                    TB_TutorialRatio.Visibility = Visibility.Collapsed;
                    }
                TBK_Title.Text = Root["topictitle"].ToString();
                string content = Root["content"].ToString();
                TBK_CreateTime.Text = Root["createTime"].ToString();
                TBK_Author.Text = Root["username"].ToString();
                TBK_FavoriteCount.Text = Root["favoritecount"].ToString();
                }


            // The first entry in the panel carries the topic itself through TopicJson, not
            // SessionJson. The poll only matches or removes children whose SessionJson is set.
            QA_Session session = new QA_Session();
            session.TopicJson = Root;
            // Editor receives the same Root, so it works on the same topic JSON as this page.
            Editor.Root = Root;
            SP_Contaniner.Children.Add(session);

            // One immediate refresh, then a repeating one through API.SetInterval with the value
            // 1000. The returned handle is kept so Unloaded can stop it.
            RefreshSessions();
            control = API.SetInterval(
                    delegate (API.TaskControl t)
                        {
                        RefreshSessions();
                        }, 1000, false);
            }

        /// <summary>
        /// Posts a favorite for this topic: UserName is the topic's author and FavoriteUserName is
        /// the current account. Both outcomes set the count label from Root's favoritecount, which
        /// this page never updates. With a stored count of 4, success shows 5 and a false result
        /// shows 3, however many times it runs.
        /// </summary>
        public void FavoriteSession()
            {
            JObject param = new JObject();
            param.Add("SN", Global.Instance.SN);
            param.Add("UserName", HttpUtility.UrlEncode((Root["username"]).ToString(), Encoding.UTF8));
            param.Add("FavoriteUserName", HttpUtility.UrlEncode(Modules.RegisterDir.ThemeConfig.Instance.AccountName == null ? "" : Modules.RegisterDir.ThemeConfig.Instance.AccountName, Encoding.UTF8));
            param.Add("TopicId", Root["id"].ToObject<int>());
            string json = JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
            HttpTool.ajax(
                new AJAX()
                    {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-service.example") + "/webcommu/data.php?fn=FavoriteSession&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = json,
                    successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {
                            JObject res = JObject.Parse(responseStr);
                            bool result = res["result"].ToObject<bool>();

                            if (result)
                                {
                                string desc = res["message"].ToString();
                                            ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                        MessageBox.Show("感谢您的收藏!");
                                        TBK_FavoriteCount.Text = (Root["favoritecount"].ToObject<int>() + 1).ToString();
                                        });
                                }
                            else
                                {
                                    //使用唯一键添加的，所以会返回0，ignore错误，需要清除收藏
                                    ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                    TBK_FavoriteCount.Text = (Root["favoritecount"].ToObject<int>() - 1).ToString();
                                });
                                }
                            }
                        ,
                            errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                            {

                            }
                        }
                        );
            }
        /// <summary>
        /// Favorite_Click and Btn_Favorite_Click both route to FavoriteSession, so either control
        /// sends the same request.
        /// </summary>
        private void Favorite_Click(object sender, RoutedEventArgs e)
            {
            FavoriteSession();
            }

        /// <summary>
        /// Asks the parent frame to switch to the question list, passing -1 as the second argument.
        /// </summary>
        public void ReturnToQuestList()
            {
            ParentFrm.ChangePage(QACenterFrm.PagesEnum.QuestionList, -1);
            }

        /// <summary>
        /// Cancels the poll started in Loaded so RefreshSessions stops being scheduled for this
        /// page. The null check covers a page unloaded before Loaded ran.
        /// </summary>
        private void QA_PageBase_Unloaded(object sender, RoutedEventArgs e)
            {
            if (control != null)
                control.Cancel();

            }

        private void Btn_Favorite_Click(object sender, RoutedEventArgs e)
            {
            FavoriteSession();
            }

        /// <summary>
        /// Asks the server to mark this topic as a tutorial, with Enable set to true and UserName
        /// taken from the topic's author rather than the current account. Only a true result shows
        /// a confirmation. The page's own controls switch to tutorial mode only when it is loaded
        /// with a topic whose istutorial is 1.
        /// </summary>
        private void Btn_ToTutorial_Click(object sender, RoutedEventArgs e)
            {
            JObject param = new JObject();
            param.Add("SN", Global.Instance.SN);
            param.Add("UserName", HttpUtility.UrlEncode((Root["username"]).ToString(), Encoding.UTF8));
            param.Add("TopicId", Root["id"].ToObject<int>());
            param.Add("Enable", true);
            string json = JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
            HttpTool.ajax(
                new AJAX()
                    {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-service.example") + "/webcommu/data.php?fn=MakeTopicToTutorial&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = json,
                    successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {
                        JObject res = JObject.Parse(responseStr);
                        bool result = res["result"].ToObject<bool>();

                        if (result)
                            {
                            string desc = res["message"].ToString();
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                MessageBox.Show("已转换为教程!");

                            });
                            }
                        else
                            {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {

                            });
                            }
                        }
                    ,
                    errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {

                    }
                }
                );
            }


        /// <summary>
        /// Records that the current account has learned this topic. A true result hides the learn
        /// label and button, matching the state Loaded sets when GetLearnInfo returns true. A false
        /// result or a failed request leaves them as they were.
        /// </summary>
        public void Learn()
            {
            JObject param = new JObject();
            param.Add("SN", Global.Instance.SN);
            param.Add("UserName", HttpUtility.UrlEncode(Modules.RegisterDir.ThemeConfig.Instance.AccountName == null ? "" : Modules.RegisterDir.ThemeConfig.Instance.AccountName, Encoding.UTF8));
            param.Add("TopicId", Root["id"].ToObject<int>());
            string json = JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
            HttpTool.ajax(
                new AJAX()
                    {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-service.example") + "/webcommu/data.php?fn=LearnTopic&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = json,
                    successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {
                        JObject res = JObject.Parse(responseStr);
                        bool result = res["result"].ToObject<bool>();

                        if (result)
                            {
                            string desc = res["message"].ToString();
                                ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                    TBK_LearnFlag.Visibility = Visibility.Collapsed;
                                    Btn_LearnFlag.Visibility = Visibility.Collapsed;
                                });
                            }
                        else
                            {
                                ThreadInvoker.Instance.RunByUiThread(() =>
                            {

                            });
                            }
                        }
                    ,
                    errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {

                    }
                }
                );
            }
        /// <summary>
        /// Btn_Learn_Click and Learn_Click both route to Learn, so either control sends the same
        /// request.
        /// </summary>
        private void Btn_Learn_Click(object sender, RoutedEventArgs e)
            {
            Learn();
            }

        private void Learn_Click(object sender, RoutedEventArgs e)
            {
            Learn();
            }

        /// <summary>
        /// Sends the manager's edits: keywords, tutorial ratio, online flag and selected
        /// classifications. The try block catches exceptions raised while building the body or
        /// starting the request, such as a missing id in Root, and drops them without a message.
        /// </summary>
        private void Btn_Manager_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                List<string> clasifies = new List<string>();
                foreach (var item in TB_Classify.SelectedItems)
                    clasifies.Add(item.ToString());
                JObject param = new JObject();
                param.Add("SN", Global.Instance.SN);
                param.Add("TopicId", Root["id"].ToObject<int>());
                param.Add("Keywords", HttpUtility.UrlEncode((TB_Keywords).Text, Encoding.UTF8));
                // Text that does not parse as a double falls back to the stored value: "0.5" sends
                // 0.5, while "abc" or an empty box resends Root's tutorialratio unchanged.
                param.Add("TutorialRatio", double.TryParse((TB_TutorialRatio).Text, out double ratio) ? (JToken)new JValue(ratio) : Root["tutorialratio"]);
                // Online goes out as a number: 1.0 when checked, and 0.0 when unchecked or
                // indeterminate.
                param.Add("Online", Convert.ToDouble((CBK_Online.IsChecked.GetValueOrDefault() ? 1 : 0)));
                // Selections are joined with ';', matching the split in Loaded, then URL-encoded.
                // Choosing a and b sends the encoded form of "a;b", and no selection sends an
                // empty string.
                param.Add("Classifies", HttpUtility.UrlEncode(String.Join(';', clasifies)));
                string json = JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
                HttpTool.ajax(
                    new AJAX()
                        {
                        type = "POST",
                        url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa-service.example") + "/webcommu/data.php?fn=SetKeywordsAndTutorialRatio&XDEBUG_SESSION_START=13988",
                        contentType = "application/json",
                        data = json,
                        successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                        {
                            JObject res = JObject.Parse(responseStr);
                            bool result = res["result"].ToObject<bool>();

                            // Only a true result gives feedback. A false result or a failed
                            // request leaves the edits on screen with no message.
                            if (result)
                                {
                                string desc = res["message"].ToString();
                                        ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    MessageBox.Show("设置成功！");
                                });
                                }
                            else
                                {
                                    ThreadInvoker.Instance.RunByUiThread(() =>
                                {

                                });
                                }
                            }
                        ,
                        errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                        {

                        }
                    }
                    );
                }
            catch
                {

                }

            }

        /// <summary>
        /// Selection changes are not acted on here; Btn_Manager_Click reads the classifications
        /// from TB_Classify only when it runs.
        /// </summary>
        private void Classify_SelectionChange(object sender, SelectionChangedEventArgs e)
            {

            }
        }
    }
