/*
 * Sends HTTP GET and JSON POST requests through HttpWebRequest without blocking the caller, and
 * reports results only through callbacks. Each method returns once the request has started. A
 * continuation later calls either error, with a message and the response if one exists, or
 * success, with the whole body read as a string. Only status 200 counts as success.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using BradeZo.PublicAPI;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// GET HTTP请求
        /// </summary>
        /// <param name="url">请求url</param>
        /// <param name="success">请求成功，此回调返回HTTP结果</param>
        /// <param name="error">请求错误，此回调返回错误信息</param>
        public static void HttpGetAsync(string url, Action<string, HttpWebResponse> success, Action<string, HttpWebResponse> error)
        {
            var request = WebRequest.CreateHttp(url);
            request.GetResponseAsync().ContinueWith((responseTask) =>
            {
                // A failure before any response exists reaches error with a null response, so
                // error handlers must not assume the second argument is set. This covers
                // connection or name-lookup failures and any status the runtime raises as a
                // WebException.
                if (responseTask.Exception != null)
                {
                    error?.Invoke(responseTask.Exception.Message, null);
                    return;
                }
                var response = responseTask.Result as HttpWebResponse;
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    string msg = string.Format("请求数据失败. 返回的 HTTP 状态码：{0}", response.StatusCode);
                    error?.Invoke(msg, response);
                    return;
                }

                // StreamReader's default decoding is used: UTF-8 unless a byte-order mark says
                // otherwise, whatever charset the response declares.
                StreamReader sr = new StreamReader(response.GetResponseStream());
                var result = sr.ReadToEnd();
                success?.Invoke(result, response);

            });
        }
        /// <summary>
        /// 请求格式
        /// <para ></ para >
        /// <para>{"tid":1000,"task_code":"50.01","task_type":1,"source_address":"50.01","target_address":"50.02","ext_data": "{\"var1\":\"1\",\"var2\":\"2\"}"}</para>
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="jsonBody">Post请求body参数</param>
        /// <param name="success">请求成功，此回调返回HTTP结果</param>
        /// <param name="error">请求错误，此回调返回错误信息</param>
        public static void HttpPostAsync(string url, string jsonBody, Action<string, HttpWebResponse> success, Action<string, HttpWebResponse> error)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // HTTP/1.0 with KeepAlive off gives each post its own connection, which closes after
            // the reply.
            request.ProtocolVersion = HttpVersion.Version10;
            request.KeepAlive = false;

            //定义请求是post还是get
            request.Method = "POST";
            request.Credentials = CredentialCache.DefaultCredentials;
            //定义请求的文档类型
            request.ContentType = "application/json;charset=UTF-8";

            //获取要发送的数据
            var bytes = Encoding.UTF8.GetBytes(jsonBody);

            // If the request stream cannot be opened, error gets a null response and no response
            // is requested.
            request.GetRequestStreamAsync().ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    error?.Invoke(t.Exception.Message, null);
                    return;
                }
                var reqStream = t.Result;


                reqStream.Write(bytes, 0, bytes.Length);
                reqStream.FlushAsync();
                // Closing the stream completes the body, so the response is requested only after
                // this.
                reqStream.Close();

                // This repeats the GET method's handling: a non-200 status goes to error with the
                // response, and a 200 body goes to success.
                request.GetResponseAsync().ContinueWith((responseTask) =>
                {
                    if (responseTask.Exception != null)
                    {
                        error?.Invoke(responseTask.Exception.Message, null);
                        return;
                    }
                    var response = responseTask.Result as HttpWebResponse;
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        string msg = string.Format("请求数据失败. 返回的 HTTP 状态码：{0}", response.StatusCode);
                        error?.Invoke(msg, response);
                        return;
                    }

                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    var result = sr.ReadToEnd();

                    success?.Invoke(result, response);


                });

            });


        }
    }
}
