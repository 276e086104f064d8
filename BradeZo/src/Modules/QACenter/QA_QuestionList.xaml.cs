/*
 * Shows one page of question briefs fetched from the Q&A server and keeps the scroll position
 * across navigation. GetTopicList posts the host's search text and filter flags with
 * PageSelector.CurrentPage. On the UI thread it then updates the page selector with the returned
 * total, replaces the briefs in SP_Contaniner, and either restores a saved scroll offset or
 * scrolls to the top. The host's VerOffset and PageRecord carry state between this list and the
 * rest of the page: EnterTopic records the current offset, and a PageRecord other than -1
 * overrides the page once.
 */
using BradeZo.Dispatch;
using QRCoder;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BradeZo.UControl;
using System.Windows.Media.Effects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using Modbus;
using BradeZo.PublicAPI;
using BradeZo.Modules.RegisterDir;
using System.Windows.Controls.Primitives;
using Application = System.Windows.Application;
using BradeZo.Viewer.View;
using System.Printing;
using System.Windows.Interop;
using BradeZo.Model;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QA_QuestionList.xaml 的交互逻辑
    /// </summary>
    public partial class QA_QuestionList : QA_PageBase
    {
        public QA_QuestionList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts every child to QA_Brief, which holds because GetTopicList adds nothing else to the
        /// container; exactly the passed brief is highlighted and all others are cleared.
        /// </summary>
        public void HighLightItem(QA_Brief brief)
        {
            foreach (QA_Brief item in SP_Contaniner.Children)
            {
                if (item != brief)
                    item.HighLight(false);
                else
                    item.HighLight(true);
            }
        }

        public void EnterTopic()
        {
            // Saved so that a later GetTopicList, seeing VerOffset other than -1, scrolls back to
            // this position.
            ParentFrm.VerOffset = sv.VerticalOffset;
        }

        public void GetTopicList()
        {
            // A recorded page is applied once and then reset to -1, so later calls use the
            // selector's own page.
            if (ParentFrm.PageRecord != -1)
            {
                PageSelector.CurrentPage = ParentFrm.PageRecord;
                ParentFrm.PageRecord = -1;
            }

            // Free-text fields are URL-encoded as UTF-8 before going into the JSON body; an empty
            // account name is sent as an empty string.
            JObject jObject = new JObject { { "SearchString", HttpUtility.UrlEncode(ParentFrm.SearchText, Encoding.UTF8) }, { "PageIndex", PageSelector.CurrentPage }, { "SN", Global.Instance.SN }, { "ShowFavorite", ParentFrm.ShowFavorite }, { "ShowSelf", ParentFrm.ShowSelf }, { "ShowUnview", ParentFrm.ShowUnview }, { "ShowReply", ParentFrm.ShowReply }, { "ShowTutorial", ParentFrm.ShowTutorial }, { "FocusAuthor", HttpUtility.UrlEncode(ParentFrm.FocusAuthor, Encoding.UTF8) }, { "UserName", string.IsNullOrEmpty(ThemeConfig.Instance.AccountName) ? "" : HttpUtility.UrlEncode(ThemeConfig.Instance.AccountName, Encoding.UTF8) } };
            string serializeObject = JsonConvert.SerializeObject(jObject, Formatting.Indented);
            HttpTool.ajax(new AJAX
            {
                type = "POST",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://qa.example") + "/webcommu/topicdata.php?fn=GetTopicList&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = serializeObject,
                successWhole = delegate (string responseStr, HttpWebResponse response)
                {
                    JObject responseJobj = JObject.Parse(responseStr);
                    // The "result" flag decides between rendering the rows and showing the
                    // server's message.
                    bool num = responseJobj["result"].ToObject<bool>();
                    if (num)
                    {
                        string text = responseJobj["message"]!.ToString();
                        JArray rows = responseJobj["data"]["rows"] as JArray;
                        JArray views = responseJobj["data"]["views"] as JArray;
                        // Controls are updated only through RunByUiThread, which marshals this
                        // work onto the UI thread from the HTTP callback.
                        ThreadInvoker.Instance.RunByUiThread(delegate
                        {
                            // Not forced, so the buttons rebuild here only when the total changed;
                            // the selector's handlers already rebuilt them when they changed the
                            // page.
                            PageSelector.ChangePages(responseJobj["data"]["count"].ToObject<int>());
                            SP_Contaniner.Children.Clear();
                            foreach (JToken item in rows)
                            {
                                QA_Brief brief = new QA_Brief
                                {
                                    ParentFrm = this,
                                    Root = item as JObject
                                };
                                // A topic whose id appears in the returned views list is marked as
                                // viewed; otherwise NotView keeps whatever value QA_Brief gives
                                // it.
                                if (views.Where((JToken x) => x["topicid"].ToObject<int>() == item["id"].ToObject<int>()).Any())
                                    brief.NotView = false;
                                SP_Contaniner.Children.Add(brief);
                            }

                            // -1 is the marker the page handlers set for "start at top"; any other
                            // value is a saved offset, and exceptions while scrolling to it are
                            // ignored.
                            if (ParentFrm.VerOffset != -1.0)
                            {
                                try
                                {
                                    sv.ScrollToVerticalOffset(ParentFrm.VerOffset);
                                }
                                catch { }
                            }
                            else
                            {
                                sv.ScrollToVerticalOffset(0.0);
                            }
                        });
                    }
                    else
                    {
                        ThreadInvoker.Instance.RunByUiThread(delegate
                        {
                            MessageBox.Show(responseJobj["message"].ToString());
                        });
                    }
                },
                errorWhole = delegate
                {
                }
            });
        }

        private void Question_Click(object sender, RoutedEventArgs e)
        {
            ParentFrm.ChangePage(QACenterFrm.PagesEnum.QuestionPage, idx: -1);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The back-reference is set before the first fetch because the selector's click
            // handlers call back into this list.
            PageSelector.ParentFrm = this;
            GetTopicList();
        }
    }
}
