/*
 * Shows a summary card for one Q&A topic, read from the JSON object in Root, inside the parent
 * question list. When the card loads it fills its text blocks from Root and posts a GetLearnInfo
 * request, whose answer sets IsLearn and switches the learned or not-learned marker. Hovering asks
 * the parent list to highlight the card, and leaving removes the highlight. Clicking posts an
 * EnterTopic request, stores the returned topic on the list's parent frame and switches that frame
 * to the detail page. Root must be set before Loaded fires.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Model;
using BradeZo.Modules.RegisterDir;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Web;
using System.Text;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QA_Brief.xaml 的交互逻辑
    /// </summary>
    public partial class QA_Brief : UserControl
    {
        /// <summary>
        /// Shared by every card; HighLight swaps the border between these two brushes.
        /// </summary>
        private static Brush NormalBorderColor = CoreHelper.ToBrush("#501f2124");
        private static Brush FocusBorderColor = CoreHelper.ToBrush("#f2b257");
        /// <summary>
        /// The topic record whose keys (topictitle, content, istutorial, id, counts and so on)
        /// Loaded and the click handler read; if it is null at load time the card keeps its XAML
        /// defaults.
        /// </summary>
        public JObject Root { get; set; }
        public QA_QuestionList ParentFrm { get; set; }
        /// <summary>
        /// Defaults to true, so the not-viewed marker shows unless the creator clears this before
        /// load; Loaded only ever makes that marker visible, never hides it.
        /// </summary>
        public Boolean NotView { get; set; } = true;
        private bool skip = false;
        public QA_Brief()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (NotView) TBK_NotView.Visibility = Visibility.Visible;
            if (Root != null)
            {
                TBK_Title.Text = Root["topictitle"].ToString();
                String content = Root["content"].ToString();
                // Long content is cut for the card: 200 characters show as the first 150 plus
                // "...", while exactly 150 characters show unchanged.
                if (content.Length > 150) TBK_Content.Text = content.Substring(0, 150) + "...";
                else TBK_Content.Text = content;
                // A tutorial topic shows its tutorial marker and ratio, and hides both learn
                // markers until the GetLearnInfo answer picks one of them.
                if (Root["istutorial"].ToObject<int>() == 1)
                {
                    TBK_Tutorial.Visibility = Visibility.Visible;
                    TBK_NotLearn.Visibility = Visibility.Collapsed;
                    TBK_Learn.Visibility = Visibility.Collapsed;

                    if (Root["onlinetutorial"].ToObject<int>() == 1)
                        TBK_Online.Visibility = Visibility.Visible;
                    TBK_TutorialRatio.Visibility = Visibility.Visible;
                    TBK_TutorialRatio.Text = "难度系数：" + Root["tutorialratio"].ToString();
                }

                
                TBK_CreateTime.Text = Root["createTime"].ToString();
                TBK_Author.Text = Root["username"].ToString();
                TBK_Classifies.Text = "[" + Root["classify"].ToString() + "]";
                TBK_SessionCount.Text = Root["sessioncount"].ToString();
                TBK_GoodCount.Text = Root["goodcount"].ToString();
                TBK_NotGoodCount.Text = Root["notgoodcount"].ToString();
                TBK_ViewCount.Text = Root["viewcount"].ToString();
                TBK_FavCount.Text = Root["favoritecount"].ToString();
                // The reward panel appears only for an offer score above zero; zero or a negative
                // score leaves it hidden.
                if (Root["offerscore"].ToObject<int>() > 0)
                {
                    SPOffer.Visibility = Visibility.Visible;
                    TBK_OfferReward.Text = Root["offerscore"].ToString();
                }

                // The request body holds the serial number, the UTF-8 URL-encoded account name (an
                // empty string when there is none) and the topic id as an int; the click handler
                // sends the same shape.
                JObject param = new JObject();
                param.Add("SN", Global.Instance.SN);
                param.Add("UserName", String.IsNullOrEmpty(ThemeConfig.Instance.AccountName) ? "" : HttpUtility.UrlEncode(ThemeConfig.Instance.AccountName, Encoding.UTF8));
                param.Add("TopicId", Root["id"].ToObject<int>());

                String requestDataStr = JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
                HttpTool.ajax(new AJAX
                {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.example") + $"/webcommu/communitydata.php?fn=GetLearnInfo&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = requestDataStr,
                    successWhole = (String responseStr, System.Net.HttpWebResponse response) =>
                    {
                        // UI changes are routed through RunByUiThread, while IsLearn is assigned
                        // directly inside this callback.
                        JObject jobject = JObject.Parse(responseStr);
                        Boolean result = jobject["result"].ToObject<Boolean>();
                        if (result)
                        {
                            String mes = jobject["message"].ToString();
                            IsLearn = true;
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                TBK_NotLearn.Visibility = Visibility.Collapsed;
                                TBK_Learn.Visibility = Visibility.Visible;
                            });
                        }else
                        {
                            // The not-learned marker is shown only for tutorial topics; for any
                            // other topic both learn markers stay collapsed.
                            IsLearn = false;
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                if(Root["istutorial"].ToObject<int>() == 1)
                                {
                                    TBK_NotLearn.Visibility = Visibility.Visible;
                                    TBK_Learn.Visibility = Visibility.Collapsed;
                                }
                            });
                        } 
                    },
                    errorWhole = (String responseStr, System.Net.HttpWebResponse response) =>
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Passing true gives the focus brush and false restores the normal one.
        /// </summary>
        public void HighLight(bool flag)
        {
            if (flag)
                MainBorder.BorderBrush = FocusBorderColor;
            else
                MainBorder.BorderBrush = NormalBorderColor;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // The choice of which card to highlight is left to the parent list, which receives
            // this card.
            ParentFrm?.HighLightItem(this);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving clears only this card's own highlight, without going through the parent
            // list.
            HighLight(false);
        }

        /// <summary>
        /// Tells the list a topic is being entered and records the list's current page in the
        /// frame's PageRecord before the EnterTopic request is sent.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ParentFrm.EnterTopic();

            ParentFrm.ParentFrm.PageRecord = ParentFrm.PageSelector.CurrentPage;
            JObject param = new JObject();
            param.Add("SN", Global.Instance.SN);
            param.Add("UserName", String.IsNullOrEmpty(ThemeConfig.Instance.AccountName) ? "" : HttpUtility.UrlEncode(ThemeConfig.Instance.AccountName, Encoding.UTF8));
            param.Add("TopicId", Root["id"].ToObject<int>());
            String requestDataStr = JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
            HttpTool.ajax(new AJAX
            {
                type = "POST",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.example") + $"/webcommu/communitydata.php?fn=EnterTopic&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = requestDataStr,
                successWhole = (String responseStr, System.Net.HttpWebResponse response) =>
                {
                    JObject responseJobj = JObject.Parse(responseStr);
                    Boolean result = responseJobj["result"].ToObject<Boolean>();
                    if (result)
                    {
                        String mes = responseJobj["message"].ToString();
                        // TopicJson is assigned before the page change is queued, so the detail
                        // page is switched to only after the returned topic data has been stored.
                        ParentFrm.ParentFrm.TopicJson = responseJobj["data"] as JObject;
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            ParentFrm?.ParentFrm?.ChangePage(QACenterFrm.PagesEnum.PageDetail, -1);
                        });
                    }
                    else
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            // On a failed result the server's message is shown to the user and the
                            // page stays as it is.
                            MessageBox.Show(responseJobj["message"].ToString());
                        });
                    }
                },
                errorWhole = (String responseStr, System.Net.HttpWebResponse response) =>
                {
                }
            });
        }
        /// <summary>
        /// Set by the GetLearnInfo callback in Loaded; until that answer arrives it keeps the
        /// default false.
        /// </summary>
        public Boolean IsLearn { get; set; }

        private void Btn_FocusAuthor_Click(object sender, RoutedEventArgs e)
        {
            // The author name is taken from the displayed text block, which Loaded filled from
            // Root["username"].
            ParentFrm.ParentFrm.FocusAuthorFunc(TBK_Author.Text);
            e.Handled = true;// 阻断事件传播.父级控件不再触发click事件
        }
    }
}
