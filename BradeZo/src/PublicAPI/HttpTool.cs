using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net;
using System.Text;

namespace BradeZo.PublicAPI
{
    /// <summary>
    /// One HTTP request in the manner of jQuery's $.ajax: the method (type), url, content type and
    /// body (data), a hook on the request before it is sent, and the callbacks that get the
    /// response text and the response.
    /// </summary>
    public class AJAX
    {
        /// <summary>GET, POST, PUT, DELETE …; GET when empty.</summary>
        public string type { get; set; } = "GET";
        public string url { get; set; }
        public string contentType { get; set; } = "application/x-www-form-urlencoded";
        /// <summary>The body: a string as it is, bytes as they are, anything else as JSON. A GET adds a string to the query.</summary>
        public object data { get; set; }
        public Action<HttpWebRequest> beforeSend { get; set; }
        /// <summary>Called with the response text and the response when the status is a success.</summary>
        public Action<string, HttpWebResponse> successWhole { get; set; }
        /// <summary>Called with the response text (or the error's message) and the response (null when there is none) otherwise.</summary>
        public Action<string, HttpWebResponse> errorWhole { get; set; }
    }

    public static class HttpTool
    {
        /// <summary>Sends the request on a worker thread; the callbacks run there too.</summary>
        public static void ajax(AJAX ajax)
        {
            if (ajax == null) return;
            Task.Run(() => Send(ajax));
        }

        private static void Send(AJAX ajax)
        {
            string text;
            HttpWebResponse response = null;
            bool success = false;
            try
            {
                string method = string.IsNullOrEmpty(ajax.type) ? "GET" : ajax.type.ToUpper();
                bool hasBody = method != "GET" && method != "HEAD";
                string url = ajax.url;
                if (!hasBody && ajax.data is string query && query != "")
                    url += (url.Contains('?') ? "&" : "?") + query;

#pragma warning disable SYSLIB0014
                var request = WebRequest.CreateHttp(url);
#pragma warning restore SYSLIB0014
                request.Method = method;
                if (!string.IsNullOrEmpty(ajax.contentType)) request.ContentType = ajax.contentType;
                ajax.beforeSend?.Invoke(request);
                if (hasBody && ajax.data != null)
                {
                    byte[] body = ajax.data switch
                    {
                        byte[] bytes => bytes,
                        string str => Encoding.UTF8.GetBytes(str),
                        JToken token => Encoding.UTF8.GetBytes(token.ToString(Formatting.None)),
                        _ => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ajax.data)),
                    };
                    using var stream = request.GetRequestStream();
                    stream.Write(body, 0, body.Length);
                }
                response = (HttpWebResponse)request.GetResponse();
                text = ReadText(response);
                success = true;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                response = errorResponse;
                text = ReadText(errorResponse);
            }
            catch (Exception ex)
            {
                text = ex.Message;
            }
            using (response)
            {
                if (success) ajax.successWhole?.Invoke(text, response);
                else ajax.errorWhole?.Invoke(text, response);
            }
        }

        private static string ReadText(HttpWebResponse response)
        {
            using var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
