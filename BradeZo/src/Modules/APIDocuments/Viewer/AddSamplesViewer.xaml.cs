/*
 * Lets the user write or edit a code sample for the API entry selected in the parent viewer's
 * tree, and sends it to a documentation server. EditSample fills the text boxes and switches to
 * edit mode, so the next Send_Click posts an update carrying EdittingId instead of a new upload.
 * DeleteSample leaves edit mode and posts a delete. Every request URL-encodes its text fields into
 * a JSON body. Each callback reads a boolean result, then either hides the submit panel and
 * refreshes ParentFrm or shows the server's message. FormatCode reformats C# text with Roslyn for
 * the Format button.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.PublicAPI;
using AvalonDock.Layout;
using AvalonDock;
using BradeZo.Modules.ScriptEditor;
using BradeZo.Viewer.View;
using BradeZo.Viewer;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Net;


namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// AddSamplesViewer.xaml 的交互逻辑
    /// </summary>
    public partial class AddSamplesViewer : UserControl
    {
        /// <summary>
        /// Id of the sample being edited. EditSample sets it and DeleteSample sets it to -1.
        /// Send_Click sends an update only while it is not -1.
        /// </summary>
        public int EdittingId { get; set; } = 0;
        /// <summary>
        /// Chooses between upload (false) and update (true) in Send_Click. EditSample sets it,
        /// DeleteSample clears it, and a successful send leaves it unchanged.
        /// </summary>
        public bool Editting { get; set; } = false;
        public AddSamplesViewer()
        {
         
            InitializeComponent();

            
        }

        private void TB_Content_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void TB_Content_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void TB_Content_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void TB_Content2_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void TB_Content2_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void TB_Content2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void TB_Code_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void TB_Code_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Reads the four text boxes and the tree's selected item first. If nothing is selected, or
        /// the selection is not an APIInfoItemContainer, the click does nothing. ParentFrm must be
        /// assigned, because it is read before any check.
        /// </summary>
        private void Send_Click(object sender, RoutedEventArgs e)
        {
            var value1 = TB_Content1.Text;
            var value2 = TB_Content2.Text;
            var code = TB_Code.Text;
            var name = TB_Name.Text;
            var parentItem = ParentFrm.TV_Items.SelectedItem as APIInfoItemContainer;
            if (parentItem != null)
            {
                if (!Editting)
                {
                    JObject upload = new JObject();
                    // Each text value is URL-encoded as UTF-8 before it goes into the JSON, so a
                    // title 'Add item' travels as 'Add+item'. The server receives encoded strings,
                    // not raw text.
                    upload.Add("Title", HttpUtility.UrlEncode(name, Encoding.UTF8));//标题
                    upload.Add("FullName", HttpUtility.UrlEncode(parentItem.FullName, Encoding.UTF8));
                    upload.Add("Content1", HttpUtility.UrlEncode(value1, Encoding.UTF8));
                    upload.Add("Content2", HttpUtility.UrlEncode(value2, Encoding.UTF8));
                    upload.Add("Code", HttpUtility.UrlEncode(code, Encoding.UTF8));
                    // Indented formatting only adds whitespace to the body; the fields are the
                    // same either way.
                    var data = JsonConvert.SerializeObject(upload, Newtonsoft.Json.Formatting.Indented);
                    HttpTool.ajax(new AJAX
                    {
                        type = "POST",
                        url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://docs.example") + "/webcommu/sampledata.php?fn=APIUploadSamples&XDEBUG_SESSION_START=13988",
                        contentType = "application/json", 
                        data = data, 
                        successWhole = (string responseStr, HttpWebResponse response) =>
                        {
                            // The callback expects a JSON object with a boolean 'result', plus a
                            // 'message' when result is false. Parsing runs in the callback itself,
                            // and only the UI work is marshalled.
                            var responseJobj = JObject.Parse(responseStr);
                            var result = responseJobj["result"].ToObject<bool>();
                            if (result)
                            {
                                // WPF controls may only be touched from their owning thread, so
                                // hiding the panel, refreshing the parent and clearing the inputs
                                // all go through RunByUiThread.
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    ParentFrm.HideCodeSubmit();
                                    ParentFrm.Refresh();
                                    TB_Name.Text = "";
                                    TB_Content1.Text= "";
                                    TB_Code.Text = "";
                                    TB_Content2.Text="";
                                });
                            }
                            else
                            {
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    MessageBox.Show(responseJobj["message"].ToString());
                                });
                            }
                        },
                        errorWhole = (string responseStr, HttpWebResponse response) =>
                        {
                            // On a transport or HTTP error, the raw response text is shown as it
                            // is.
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                MessageBox.Show(responseStr);
                            });

                        }
                    });

                }
                else
                {
                    // In edit mode, a send while EdittingId is -1 (the value DeleteSample leaves)
                    // posts nothing.
                    if (EdittingId != -1)
                    {
                        JObject upload = new JObject();
                        upload.Add("Title", HttpUtility.UrlEncode(name, Encoding.UTF8));//标题
                        // The ID goes in as a JSON number and, unlike the text fields, is not
                        // URL-encoded.
                        upload.Add("ID", EdittingId);
                        upload.Add("FullName", HttpUtility.UrlEncode(parentItem.FullName, Encoding.UTF8));
                        upload.Add("Content1", HttpUtility.UrlEncode(value1, Encoding.UTF8));
                        upload.Add("Content2", HttpUtility.UrlEncode(value2, Encoding.UTF8));
                        upload.Add("Code", HttpUtility.UrlEncode(code, Encoding.UTF8));
                        var data = JsonConvert.SerializeObject(upload, Newtonsoft.Json.Formatting.Indented);
                        HttpTool.ajax(new AJAX
                        {
                            type = "POST",
                            url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://docs.example") + "/webcommu/sampledata.php?fn=APIUpdateSamples&XDEBUG_SESSION_START=13988",
                            contentType = "application/json",
                            data = data,
                            successWhole = (string responseStr, HttpWebResponse response) =>
                            {
                                var responseJobj = JObject.Parse(responseStr);
                                var result = responseJobj["result"].ToObject<bool>();
                                if (result)
                                {
                                    ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                        ParentFrm.HideCodeSubmit();
                                        ParentFrm.Refresh();
                                        TB_Name.Text = "";
                                        TB_Content1.Text = "";
                                        TB_Code.Text = "";
                                        TB_Content2.Text = "";
                                    });
                                }
                                else
                                {
                                    ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                        MessageBox.Show(responseJobj["message"].ToString());
                                    });
                                }

                            },
                            errorWhole = (string responseStr, HttpWebResponse response) =>
                            {
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    MessageBox.Show(responseStr);
                                });

                            }
                        });
                    }
                }


            }
        }

        /// <summary>
        /// Loads an existing sample into the inputs and enters edit mode, so the next Send_Click
        /// posts an update for id rather than a new sample.
        /// </summary>
        public void EditSample(int id, string name, string content1, string content2, string code)
        {
            TB_Content1.Text = content1;
            TB_Content2.Text = content2;
            TB_Code.Text = code;
            TB_Name.Text = name;
            Editting = true;
            EdittingId = id;

        }
        /// <summary>
        /// 删除范例
        /// </summary>
        /// <param name="id"></param>
        public void DeleteSample(int id)
        {
            // Edit mode is reset before the request goes out, so it is cleared whatever the server
            // answers.
            Editting=false;
            EdittingId=-1;
            JObject upload = new JObject();
            // Only the id is sent. The text boxes are not read and, on success, are not cleared.
            upload.Add("ID", id);
            var data = JsonConvert.SerializeObject(upload, Newtonsoft.Json.Formatting.Indented);
            HttpTool.ajax(new AJAX
            {
                type = "POST",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://docs.example") + "/webcommu/sampledata.php?fn=DeleteSamples&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = data,
                successWhole = (string responseStr, HttpWebResponse response) =>
                {
                    var responseJobj = JObject.Parse(responseStr);
                    var result = responseJobj["result"].ToObject<bool>();
                    if (result)
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            ParentFrm.HideCodeSubmit();
                            ParentFrm.Refresh();
                            
                        });
                    }
                    else
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            MessageBox.Show(responseJobj["message"].ToString());
                        });
                    }

                },
                errorWhole = (string responseStr, HttpWebResponse response) =>
                {
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        MessageBox.Show(responseStr);
                    });

                }
            });
        }

        /// <summary>
        /// The owning APIViewer supplies the selected tree item and the HideCodeSubmit and Refresh
        /// calls. It must be assigned before any button or DeleteSample is used.
        /// </summary>
        public APIViewer ParentFrm
        {
            get;
            set;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ParentFrm.HideCodeSubmit();
        }


        /// <summary>
        /// 格式化代码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string FormatCode(string code, CancellationToken cancelToken = default)
        {
            // Roslyn parses the text into a syntax tree, and NormalizeWhitespace rewrites all
            // spacing with four-space indentation and CRLF line ends. For example, 'class A{void
            // M(){}}' becomes class A, then {, then an indented void M() with its own braces, then
            // }, each on its own line. Parsing tolerates syntax errors, so malformed code still
            // yields text.
            return CSharpSyntaxTree.ParseText(code, cancellationToken: cancelToken)
                .GetRoot(cancelToken)
                .NormalizeWhitespace(indentation: "    ", eol: "\r\n", elasticTrivia: false)
                .SyntaxTree
                .GetText(cancelToken)
                .ToString();
        }

        private void Format_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If formatting throws, the empty catch leaves the editor text as it was.
                TB_Code.Text = FormatCode(TB_Code.Text);
            }
            catch{ }
        }
    }
}
