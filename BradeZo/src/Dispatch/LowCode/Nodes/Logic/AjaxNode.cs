/*
 * Sends an HTTP request from a graph node each time its send input turns from false to true, and
 * reports the result on its outputs. The constructor builds the input and output endpoints and
 * registers them. Load then subscribes one handler to the send flag's value. At the moment of that
 * rising edge the handler reads the other inputs: it builds the URL from URL plus the query string
 * from GetQueryString, adds headers through GetHeader before sending, and writes status, body and
 * success or error flags back. The sendFlagPrev field holds the last seen flag value so that only
 * rising edges send.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using System.Collections;
using System.Net;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class AjaxNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new CommuNodeType();        //主分类
        public static string NameDefine { get; set; } = "Ajax";         //名称定义
        public static string FIcon { get; set; } = "\uE960";        //图标
        public static int SortIndex { get; set; } = 6;      //排序
        /// <summary>
        /// Computed once in the static initializer, where the current method is the type's static
        /// constructor, so DeclaringType is AjaxNode itself.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType!);       //属性列表


        public override string Name => NameDefine; //名称定义

        //定义属性端点和参数段点
        private ValueNodeInput<string> URL { get; set; }
        public ValueNodeInput<int?> Method { get; set; }
        private ValueNodeInput<string> ContentType { get; set; }
        private ValueNodeInput<bool?> SendFlag { get; set; }
        public ValueNodeInput<object> Head { get; set; }
        public ValueNodeInput<object> Query { get; set; }
        public ValueNodeInput<object> Data { get; set; }

        private ValueNodeOutput<bool?> Success { get; set; }
        private ValueNodeOutput<bool?> Error { get; set; }
        public ValueNodeOutput<object> Response { get; set; }
        public ValueNodeOutput<int?> ResponseStatus { get; set; }

        /// <summary>
        /// Maps the Method index, whose order matches the editor items Get and Post added in the
        /// constructor, to an HTTP verb: 0 gives GET and 1 gives POST, and any other value,
        /// including null, falls back to GET.
        /// </summary>
        public string GetMethod()
        {
            if (Method.Value == 0)
            {
                return "GET";
            }
            else if (Method.Value == 1)
            {
                return "POST";
            }
            else
            {
                return "GET";
            }
        }

        /// <summary>
        /// Returns "" when Query is null or is none of the three recognized shapes. Otherwise it
        /// returns "?" followed by the joined pairs, so a collection whose entries are all skipped
        /// still yields "?".
        /// </summary>
        public string GetQueryString()
        {
            if (Query.Value == null)
            {
                return "";
            }

            //判断是否为列表
            string str = "";
            // Entries with a blank name are skipped and names and values are URL-encoded. For
            // example, a=1 and b=x&y give "?a=1&b=x%26y".
            if (Query.Value is EditorEditableListView.KVItems items)
            {
                List<string> temp = new List<string>();
                foreach(var kv in items.Items)
                {
                    if (string.IsNullOrWhiteSpace(kv.Name))
                    {
                        continue;
                    }
                    temp.Add($"{System.Web.HttpUtility.UrlEncode(kv.Name)}={System.Web.HttpUtility.UrlEncode(kv.Value?.ToString())}");
                }
                str = "?" + string.Join("&", temp);
            }
            //判断是否为列表
            else if (Query.Value is BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox.LBItems lbItems)
            {
                List<string> temp = new List<string>();
                // Positions are the keys, and the counter advances only for non-null items, so the
                // items x, null, y give "?0=x&1=y".
                int cnt = 0;
                foreach (var item in lbItems.Items)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    temp.Add($"{cnt}={System.Web.HttpUtility.UrlEncode(item.Value?.ToString())}");
                    cnt++;
                }
                str = "?" + string.Join("&", temp);
            }
            //判断是否为字典
            else if (Query.Value is IDictionary thisDw)
            {
                List<string> temp = new List<string>();
                foreach (var x in thisDw.Keys)
                {
                    if (x == null)
                    {
                        continue;
                    }
                    //如果key为空 那么跳过
                    if (string.IsNullOrEmpty(x.ToString()))
                    {
                        continue;
                    }
                    temp.Add($"{System.Web.HttpUtility.UrlEncode(x.ToString())}={System.Web.HttpUtility.UrlEncode(thisDw[x].ToString())}");
                }
                str = "?" + string.Join("&", temp);
            }
            //返回拼接好的查询参数
            return str;
        }

        //获取请求头
        public void GetHeader(HttpWebRequest request)
        {
            if (Head.Value == null) return;
            //判断是否为列表
            if (Head.Value is EditorEditableListView.KVItems items)
            {
                foreach (var kv in items.Items)
                {
                    if (string.IsNullOrWhiteSpace(kv.Name))
                    {
                        continue;
                    }
                    request.Headers.Add(kv.Name, kv.Value?.ToString());
                }
            }
            //判断是否为列表
            else if (Head.Value is BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox.LBItems lbItems)
            {
                int cnt = 0;
                foreach (var item in lbItems.Items)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    request.Headers.Add(cnt.ToString(), item.Value?.ToString());
                    cnt++;
                }
            }
            //判断是否为字典
            else if(Head.Value is IDictionary thisDw)
            {
                foreach (var x in thisDw.Keys)
                {
                    request.Headers.Add(x?.ToString(), thisDw[x]?.ToString());
                }
            }
        }


        public AjaxNode() : base()
        {
            Helper = new Assist.HelperInfo()
                .Append(CoreHelper.Map("M模仿js中Ajax的功能块")).ToString();

            #region 节点数据

            URL = new ValueNodeInput<string>()
            {
                Name = "URL",
                Editor = new EditorTextBoxVM(),
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M需要访问的对端地址或API")).ToString()
            };

            // Holds an index into the editor items, not a verb string; GetMethod turns it into the
            // verb.
            Method = new ValueNodeInput<int?>()
            {
                Name = CoreHelper.Map("方法"),
                Editor = new EditorComboBoxVM(),
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("访问方式")).ToString()
            };
            Method.Editor.Items.Add("Get");
            Method.Editor.Items.Add("Post");
            // Defaults to 0, which is GET, in both the editor and the value.
            Method.Editor.Value = 0;
            Method.Value = 0;

            // Acts as the send trigger: the handler in Load issues a request only when this value
            // changes from false to true.
            SendFlag = new ValueNodeInput<bool?>()
            {
                Name = CoreHelper.Map("发送"),
                Editor = new EditorCheckBoxVM(),
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M发送标记当该引脚从")).ToString()
            };
            ContentType = new ValueNodeInput<string>()
            {
                Name = CoreHelper.Map("类型"),
                Editor = new EditorTextBoxVM(),
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("上下文类型")).ToString()
            };
            Head = new ValueNodeInput<object>()
            {
                Name = CoreHelper.Map("Headers数据"),
                Editor = null,
                ShowValuePreview = false,
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("Http数据头")).ToString(),
                ExpertEndpoint = true       //作为专家模式输入引脚
            };

            Query = new ValueNodeInput<object>()
            {
                Name = CoreHelper.Map("Querys数据"),
                Editor = null,
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("MHttp查询数据输入字典即可")).ToString()
            };
            Data = new ValueNodeInput<object>()
            {
                Name = CoreHelper.Map("Body数据"),
                Editor = null,
                ShowValuePreview = false,
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("Http发送的Body数据")).ToString()
            };

            Response = new ValueNodeOutput<object>()
            {
                Name = CoreHelper.Map("Response应答"),
                Editor = null,
                ShowValuePreview = false,
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("Http应答数据")).ToString()
            };
            ResponseStatus = new ValueNodeOutput<int?>()
            {
                Name = CoreHelper.Map("Response应答状态字"),
                Editor = null,
                ShowValuePreview = false,
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("Http应答状态字")).ToString()
            };

            Success = new ValueNodeOutput<bool?>()
            {
                Name = CoreHelper.Map("成功"),
                Editor = null,
            };
            Error = new ValueNodeOutput<bool?>()
            {
                Name = CoreHelper.Map("失败"),
                Editor = null,
            };

            #endregion

            InputsAdd(Method);
            InputsAdd(URL);

            InputsAdd(SendFlag);
            InputsAdd(Head);
            InputsAdd(ContentType);
            InputsAdd(Query);
            InputsAdd(Data);

            OutputsAdd(Success);
            OutputsAdd(Error);
            OutputsAdd(Response);
            OutputsAdd(ResponseStatus);
        }

        /// <summary>
        /// Last SendFlag value the handler accepted. Because it starts as false, a flag that is
        /// already true on the first notification sends at once.
        /// </summary>
        private bool sendFlagPrev = false;

        public override void Load()
        {
            // Requests are sent only when the notification comes from SendFlag and URL, Method and
            // the new value are all non-null. When any check fails, sendFlagPrev is not updated
            // either.
            Action<object, object> action = (obj, val) =>
            {
                if(obj == SendFlag && URL.Value != null && Method.Value != null && val != null)
                {
                    bool sendFlagCurr = (bool)val;
                    if(sendFlagCurr == true && sendFlagPrev == false)
                    {
                        // Both flags are cleared before every attempt so that the one set later
                        // turns from false to true even when the previous request ended the same
                        // way.
                        Success.Value = false;
                        Error.Value = false;
                        try
                        {
                            HttpTool.ajax(new AJAX()
                            {
                                type = GetMethod(),
                                url = URL.Value + GetQueryString(),
                                contentType = ContentType.Value == null || ContentType.Value == "" ? "application/x-www-form-urlencoded" : ContentType.Value,
                                data = Data.Value,
                                beforeSend = (request) =>
                                {
                                    if(Head.Value != null)
                                        GetHeader(request);
                                },
                                successWhole = (responseStr, response) =>
                                {
                                    // ResponseStatus changes only when a response object is
                                    // present. Otherwise it keeps the previous request's status,
                                    // while Response is always overwritten.
                                    if(response != null)
                                        ResponseStatus.Value = (int)response.StatusCode;
                                    Response.Value = responseStr;
                                    Success.Value = true;
                                },
                                errorWhole = (responseStr, response) =>
                                {
                                    if (response != null)
                                        ResponseStatus.Value = (int)response.StatusCode;
                                    Response.Value = responseStr;
                                    Error.Value = true;
                                }
                            });
                        }
                        catch
                        {
                            // Reached when an exception escapes the ajax call itself, for example
                            // while building the URL or query. Response and ResponseStatus keep
                            // their old values here.
                            Error.Value = true;
                        }
                    }
                    // Updated after every accepted notification, whether or not a request was made
                    // or succeeded, so holding the flag true sends only once.
                    sendFlagPrev = sendFlagCurr;
                }
            };

            // This subscription is the only path that sends requests, so the node does nothing
            // before Load runs.
            Assist.Subscribe(Assist.WhenAnyValue(SendFlag, x => x.Value), action, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
