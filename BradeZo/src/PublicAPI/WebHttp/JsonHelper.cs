/*
 * Builds a JSON object from key and value pairs. Create starts with an empty dictionary, Add
 * stores each pair and returns the helper for chaining, and ToObject turns every pair into a
 * property of a new JObject. ToString returns that object's JSON text.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class BSFrameModule
    {
        /// <summary>
        /// Json数据帮助类
        /// </summary>
        public class JsonHelper
        {
            internal Dictionary<string, dynamic> Dic { get => dic; set => dic = value; }

            /// <summary>
            /// 使用一个JsonHelper帮助类，快速Add方法创建Json数据
            /// </summary>
            public static JsonHelper Create()
            {
                JsonHelper jh = new JsonHelper();
                jh.Dic = new();
                return jh;
            }

            /// <summary>
            /// ToObject reads this field directly, so a helper made with new and no Add throws
            /// there. Create, or a first Add, sets the field up.
            /// </summary>
            Dictionary<string, dynamic> dic = null;
            /// <summary>
            /// 往Json帮助类中添加一个Json键值映射
            /// </summary>
            public JsonHelper Add(string key, dynamic obj)
            {
                if (Dic == null) Dic = new();
                // Dictionary.Add throws ArgumentException on a duplicate key, so each key can be
                // added only once.
                Dic.Add(key, obj);
                return this;
            }

            /// <summary>
            /// 把Dictionary的Json数据转化为Json对象
            /// </summary>
            public JObject ToObject()
            {
                JObject jo = new JObject();
                //遍历Dic
                foreach (var item in dic)
                {
                    string key = item.Key;
                    dynamic obj = item.Value;
                    // Each stored value becomes the content of a property named by its key.
                    jo.Add(new JProperty(key, obj));
                }
                return jo;
            }

            /// <summary>
            /// 把Dictionary的Json数据转化为Json字符串
            /// </summary>
            public override string ToString()
            {
                return ToObject().ToString();
            }

        }

    }
}
