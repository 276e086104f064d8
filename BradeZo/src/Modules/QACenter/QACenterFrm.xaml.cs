using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.RegisterDir;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using static BradeZo.Modules.QACenter.QA_QuestionList;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QACenterFrm.xaml 的交互逻辑
    /// </summary>
    public partial class QACenterFrm : UserControl
    {
        private static Brush SelectedToolsbarColor = "#282828".ToBrush();
        /// <summary>
        /// Process-wide holder of the current user's info and manager flag, shared through
        /// Instance.
        /// </summary>
        public class QAInfo
        {
            private static QAInfo instance = new QAInfo();
            public static QAInfo Instance { get => instance; }
            public Newtonsoft.Json.Linq.JObject UserInfo { get; set; }
            public bool IsManager { get; set; } = false;
            public QAInfo()
            {
            }
        }
        public enum PagesEnum
        {
            PageDetail,
            QuestionList,
            QuestionPage,
        }
        /// <summary>
        /// Toolbar index (1 to 7) of the last list view opened, or -1 before any. It decides
        /// whether VerOffset survives a click.
        /// </summary>
        private int prev = -1;

        /// <summary>
        /// -1 is the value these two get whenever the list view changes, so no earlier position is
        /// reused.
        /// </summary>
        public double VerOffset { get; set; } = -1;
        public int PageRecord { get; set; } = -1;
        public string SearchText { get; set; } = "";
        public bool ShowTutorial { get; set; } = false;
        public bool ShowFavorite { get; set; } = false;
        public bool ShowSelf { get; set; } = false;
        public bool ShowUnview { get; set; } = false;
        public bool ShowReply { get; set; } = false;

        /// <summary>
        /// Empty means no author filter; it is set only by FocusAuthorFunc.
        /// </summary>
        public string FocusAuthor { get; set; } = "";

        public QACenterFrm()
        {
            InitializeComponent();
        }
        public JObject TopicJson { get; set; }

        public PagesEnum CurrentPageEnum { get; set; }
        /// <summary>
        /// Each call throws away the current page and builds a new one. Filter and scroll state
        /// therefore live on this frame, not on the page. idx -1 leaves the toolbar highlight
        /// unchanged. Otherwise only the button whose Tag converts to idx is highlighted, and
        /// Convert.ToInt32 throws on a Tag that is not numeric.
        /// </summary>
        public void ChangePage(PagesEnum page, int idx = -1)
        {
            if (idx != -1)
            {
                // 调整选中的切换
                foreach (var c in Grid_Toolsbar.Children)
                {
                    BradeZo.UControl.FButton button = c as BradeZo.UControl.FButton;
                    if (button != null)
                    {
                        if (button.Tag != null && Convert.ToInt32(button.Tag) == idx)
                        {
                            button.Background = SelectedToolsbarColor;
                        }
                        else
                        {
                            button.Background = System.Windows.Media.Brushes.Transparent;
                        }
                    }

                }
            }
            // Only one page is ever a child of MainGrid.
            MainGrid.Children.Clear();

            if (page == PagesEnum.QuestionPage)
            {
                QA_QuestionPage questionPage = new QA_QuestionPage();
                questionPage.ParentFrm = this;
                MainGrid.Children.Add(questionPage);
            }
            else if (page == PagesEnum.QuestionList)
            {
                // Opening the list also refreshes the learning progress from the server.
                RefreshLearning();
                QA_QuestionList questionList = new QA_QuestionList();
                questionList.ParentFrm = this;
                MainGrid.Children.Add(questionList);

            }
            else if (page == PagesEnum.PageDetail)
            {
                QA_PageDetail pageDetail = new QA_PageDetail();
                pageDetail.ParentFrm = this;
                MainGrid.Children.Add(pageDetail);
            }


            CurrentPageEnum = page;

        }
        /// <summary>
        /// Refreshes the unread and reply badges on the main canvas. It does nothing when the
        /// Q&amp;A centre is switched off.
        /// </summary>
        public static void GetUnviewAndReply()
        {
            if (ThemeConfig.Instance.CloseQA) return;

            try
            {
                JObject jobj = new JObject();
                jobj.Add("SN", Global.Instance.SN);
                // The account name is URL-encoded in UTF-8 inside the JSON, so a space is sent as
                // "+". An empty or null name is sent as "".
                jobj.Add("UserName",
                    string.IsNullOrEmpty(ThemeConfig.Instance.AccountName) ? "" :
                    System.Web.HttpUtility.UrlEncode(ThemeConfig.Instance.AccountName, System.Text.Encoding.UTF8));
                

                string strContent =
                Newtonsoft.Json.JsonConvert.SerializeObject(jobj, Newtonsoft.Json.Formatting.Indented);

                PublicAPI.HttpTool.ajax(new PublicAPI.AJAX()
                {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/webcommu/qadata.php?fn=GetUnviewAndReplyTopics&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = strContent,
                    successWhole = (responseStr, response) =>
                    {
                        //{"result":true,"message":"成功"}
                        JObject responseJobj = JObject.Parse(responseStr);
                        bool result = responseJobj["result"].ToObject<bool>();
                        if (result)
                        {

                            string message = responseJobj["message"].ToString();

                            // Each count is read from the first row of its result set, under the
                            // key "COUNT(id)".
                            int unviews = responseJobj["data"]["unviews"][0]["COUNT(id)"].ToObject<int>();
                            int replies = responseJobj["data"]["replies"][0]["COUNT(id)"].ToObject<int>(); ;

                            // Badge controls are touched only on the UI thread.
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                // A zero count hides the badge instead of showing "0".
                                if (unviews == 0)
                                {
                                    Global.Canvas.Border_UnView.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    Global.Canvas.Border_UnView.Visibility = Visibility.Visible;
                                    Global.Canvas.TBK_UnView.Text = unviews.ToString();
                                }
                                if (replies == 0)
                                {
                                    Global.Canvas.Border_Replies.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    Global.Canvas.Border_Replies.Visibility = Visibility.Visible;
                                    Global.Canvas.TBK_Replies.Text = replies.ToString();

                                }

                            });
                        }
                        else
                        {

                        }
                    },
                    errorWhole = (responseStr, response) =>
                    {
                    }
                });

            }
            catch { };
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ConfigArea2Close();
        }
        /// <summary>
        /// The server's data value is used as a percentage. It goes to the bar unchanged and to the
        /// label with one decimal, so 42.37 becomes "42.4%".
        /// </summary>
        public void RefreshLearning()
        {
            JObject jobj = new JObject();
            jobj.Add("SN", Global.Instance.SN);
            jobj.Add("UserName", string.IsNullOrEmpty(ThemeConfig.Instance.AccountName) ? "" :
                System.Web.HttpUtility.UrlEncode(ThemeConfig.Instance.AccountName, System.Text.Encoding.UTF8));

            string strContent =
            Newtonsoft.Json.JsonConvert.SerializeObject(jobj, Newtonsoft.Json.Formatting.Indented);

            PublicAPI.HttpTool.ajax(new PublicAPI.AJAX()
            {
                type = "POST",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.service.example") + "/webcommu/qadata.php?fn=GetLearnPrecent&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = strContent,
                successWhole = (responseStr, response) =>
                {
                    //{"result":true,"message":"成功"}
                    JObject responseJobj = JObject.Parse(responseStr);
                    bool result = responseJobj["result"].ToObject<bool>();
                    if (result)
                    {
                        string message = responseJobj["message"].ToString();
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            LearnProgress.Value = responseJobj["data"].ToObject<double>();
                            TBK_LearnProgress.Text = Math.Round(responseJobj["data"].ToObject<double>(), 1).ToString("0.0") + "%";
                        });
                    }
                    else
                    {
                    }
                },
                errorWhole = (responseStr, response) =>
                {
                }
            });
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // User info is requested before the list is first shown. No toolbar button is
            // highlighted yet because idx is left at -1.
            QA_QuestionPage.GetUserInfo();
            ChangePage(PagesEnum.QuestionList);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Question_Click(object sender, RoutedEventArgs e)
        {
        }



        private void EnableCheck_Checked(object sender, RoutedEventArgs e)
        {
            var sdr = sender as BulletCheckBox;
            // Closing asks for confirmation. On No the event is marked handled and the box is
            // unchecked again.
            if (sdr.IsChecked==true)
            {
                if (MessageBox.Show("确认关闭智库吗？后期你可以在主菜单中打开", "询问", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {

                    if (sdr.IsChecked == true)
                    {
                        MessageBox.Show("您主动关闭了智库，如需打开，请点击主菜单 - 智库重新开启");
                        // Saving CloseQA keeps the centre closed across restarts, and
                        // GetUnviewAndReply returns early from then on.
                        ThemeConfig.Instance.CloseQA= true;
                        ThemeConfig.Instance.Save();
                        Global.Canvas.EnableQA(false);
                        Global.Canvas.ConfigArea2Close();
                    }
                }
                else
                {
                    e.Handled = true; ;
                    sdr.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Every filter handler resets all filters and then sets only its own, so filters never
        /// combine. The index passed to ChangePage must match the button's Tag. The scroll offset
        /// is kept only when the same view is clicked again.
        /// </summary>
        public void FocusAuthorFunc(string author)
        {
            if(prev!= 1) VerOffset = -1;
            PageRecord = -1;
            SearchText = "";
            ShowTutorial = false;
            ShowFavorite = false;
            ShowSelf = false;
            ShowUnview = false;
            ShowReply = false;
            FocusAuthor = author;
            ChangePage(PagesEnum.QuestionList, 1);
            prev = 1;
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // A search always drops the old scroll offset because the search text may differ.
            VerOffset = -1;
            PageRecord = -1;
            SearchText = TB_SearchText.Text;
            ShowTutorial = false;
            ShowFavorite = false;
            ShowSelf = false;
            ShowUnview = false;
            ShowReply = false;
            FocusAuthor = "";
            ChangePage(PagesEnum.QuestionList, 2);
            prev = 2;
        }

        private void Favorite_Click(object sender, RoutedEventArgs e)
        {
            // Clicking Favorites twice keeps the list's scroll position; coming from another view
            // starts at the top.
            if(prev != 3) VerOffset = -1;
            PageRecord = -1;
            SearchText = "";
            ShowTutorial = false;
            ShowFavorite = true;
            ShowSelf = false;
            ShowUnview = false;
            ShowReply = false;
            FocusAuthor = "";
            ChangePage(PagesEnum.QuestionList, 3);
            prev = 3;
        }
        private void Self_Click(object sender, RoutedEventArgs e)
        {
            if (prev != 4) VerOffset = -1;
            PageRecord = -1;
            SearchText = "";
            ShowTutorial = false;
            ShowFavorite = false;
            ShowSelf = true;
            ShowUnview = false;
            ShowReply = false;
            FocusAuthor = "";
            ChangePage(PagesEnum.QuestionList, 4);
            prev = 4; 
        }

        private void Unview_Click(object sender, RoutedEventArgs e)
        {
            if (prev != 5) VerOffset = -1;
            PageRecord = -1;
            SearchText = "";
            ShowTutorial = false;
            ShowFavorite = false;
            ShowSelf = false;
            ShowUnview = true;
            ShowReply = false;
            FocusAuthor = "";
            ChangePage(PagesEnum.QuestionList, 5);
            prev = 5;
        }
        private void Reply_Click(object sender, RoutedEventArgs e)
        {
            if (prev != 6) VerOffset = -1;
            PageRecord = -1;
            SearchText = "";
            ShowTutorial = false;
            ShowFavorite = false;
            ShowSelf = false;
            ShowUnview = false;
            ShowReply = true;
            FocusAuthor = "";
            ChangePage(PagesEnum.QuestionList, 6);
            prev = 6;
        }

        private void Tutorial_Click(object sender, RoutedEventArgs e)
        {
            if (prev != 7) VerOffset = -1;
            PageRecord = -1;
            SearchText = "";
            ShowTutorial = true;
            ShowFavorite = false;
            ShowSelf = false;
            ShowUnview = false;
            ShowReply = false;
            FocusAuthor = "";
            ChangePage(PagesEnum.QuestionList, 7);
            prev = 7;
        }
    }
}
