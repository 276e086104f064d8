using Newtonsoft.Json.Linq;

namespace BradeZo.Modules.LikeRedis
{
    /// <summary>
    /// Typed access to LRedis. A value key holds one value; a record key holds a list whose items
    /// are tuples: (value, date) for AddDateValue, (value, name, date) for AddStringDateValue,
    /// read back by position with ToJsonValue (1 = value).
    /// </summary>
    public static class LHelper
    {
        private static JToken ToToken<T>(T value) => value == null ? JValue.CreateNull() : JToken.FromObject(value);

        public static void Write<T>(string key, T value, string description = "")
        {
            LRedis.Instance.Set(key, ToToken(value), description);
        }

        public static bool TryRead<T>(string key, out T value)
        {
            value = default;
            if (!LRedis.Instance.TryGet(key, out JToken token)) return false;
            try
            {
                value = token.ToObject<T>();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>The value of the key as it is stored: a number, text or bool, or the JSON of anything else.</summary>
        public static bool TryRead2(string key, out object value)
        {
            value = null;
            if (!LRedis.Instance.TryGet(key, out JToken token)) return false;
            value = token is JValue jvalue ? jvalue.Value : token;
            return true;
        }

        /// <summary>The value of the key, default(T) when it is missing or of another kind.</summary>
        public static T Read<T>(string key) => TryRead<T>(key, out T value) ? value : default;

        /// <summary>Appends the value to the key's record, keeping the newest maxCount items.</summary>
        public static void Add<T>(string key, T value, string description = "", int maxCount = 0)
        {
            LRedis.Instance.GetOrCreateList(key, description, maxCount).Add(ToToken(value));
        }

        public static LRedis.LikeRedisChain GetList(string key) => LRedis.Instance.GetList(key);

        /// <summary>Item index of a record item's tuple (1 = the value).</summary>
        public static T ToJsonValue<T>(this LRedis.LikeRedisChainItem item, int index)
        {
            var token = item?.Value?["Item" + index];
            return token == null ? default : token.ToObject<T>();
        }

        /// <summary>
        /// Records the value for the date bucket (e.g. the current hour): the newest item is
        /// rewritten while its date is the same; a new date starts a new item and returns true, so
        /// the caller starts its next bucket from zero. A null value is recorded as defaultValue.
        /// </summary>
        public static bool AddDateValue<T>(string key, T value, string date, T defaultValue, string description = "", int maxCount = 0)
        {
            var list = LRedis.Instance.GetOrCreateList(key, description, maxCount);
            var token = JToken.FromObject((value == null ? defaultValue : value, date));
            if (list.Last != null && list.Last.ToJsonValue<string>(2) == date)
            {
                list.SetLast(token);
                return false;
            }
            list.Add(token);
            return list.Count() > 1;
        }

        /// <summary>As AddDateValue, for the value of one object (name) in the date bucket.</summary>
        public static bool AddStringDateValue<T>(string key, T value, string name, string date, T defaultValue, string description = "", int maxCount = 0)
        {
            var list = LRedis.Instance.GetOrCreateList(key, description, maxCount);
            var token = JToken.FromObject((value == null ? defaultValue : value, name, date));
            var last = list.Last;
            if (last != null && last.ToJsonValue<string>(2) == name && last.ToJsonValue<string>(3) == date)
            {
                list.SetLast(token);
                return false;
            }
            list.Add(token);
            return list.Count() > 1;
        }

        /// <summary>The value recorded for the date bucket, default(T) when the newest item is of another date.</summary>
        public static T GetLastestDateValue<T>(string key, string date)
        {
            var last = GetList(key)?.Last;
            return last != null && last.ToJsonValue<string>(2) == date ? last.ToJsonValue<T>(1) : default;
        }

        public static T GetLastestStringDateValue<T>(string key, string name, string date)
        {
            var last = GetList(key)?.Last;
            return last != null && last.ToJsonValue<string>(2) == name && last.ToJsonValue<string>(3) == date ? last.ToJsonValue<T>(1) : default;
        }
    }
}
