using Newtonsoft.Json.Linq;

namespace BradeZo.Model
{
    /// <summary>
    /// 地图上显示的属性：属性名 → 是否显示。属性面板的“在地图显示”开关写入（Set），
    /// 读回开关状态（Get），地图按 ShowIn 列出要显示的属性；随工程保存（ISerialize）。
    /// </summary>
    public class GPropertyInMapInfo : ISerialize
    {
        private readonly Dictionary<string, bool> shows = new Dictionary<string, bool>();

        public int Count
        {
            get { lock (shows) return shows.Count; }
        }

        public void Set(string name, bool show)
        {
            lock (shows) shows[name] = show;
        }

        /// <summary>
        /// null when the property was never toggled.
        /// </summary>
        public bool? Get(string name)
        {
            lock (shows) return shows.TryGetValue(name, out var show) ? show : null;
        }

        /// <summary>
        /// The properties switched on, in the order they were first toggled.
        /// </summary>
        public List<(string Name, bool Show)> ShowIn()
        {
            lock (shows) return shows.Where(x => x.Value).Select(x => (x.Key, x.Value)).ToList();
        }

        public JObject Serialize()
        {
            lock (shows) return new JObject(shows.Select(x => new JProperty(x.Key, x.Value)));
        }

        public void Deserialize(object obj, JObject jobj)
        {
            lock (shows)
            {
                shows.Clear();
                foreach (var p in jobj.Properties())
                    shows[p.Name] = p.Value.ToObject<bool>();
            }
        }
    }
}
