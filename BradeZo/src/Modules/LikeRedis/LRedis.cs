using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BradeZo.Modules.LikeRedis
{
    /// <summary>
    /// 类似Redis的本地持久缓存：键对应一个值或一条有长度上限的链表。
    /// 每个键一个文件 {项目名}_lredis_{键}.json，放在程序目录的LikeRedis文件夹，改动后一秒内写盘
    /// </summary>
    public class LRedis : IDisposable
    {
        public static LRedis Instance { get; } = new LRedis();

        /// <summary>
        /// 链表的一项：写入时间和值
        /// </summary>
        public class LikeRedisChainItem
        {
            public DateTime Time { get; set; } = DateTime.Now;
            public JToken Value { get; set; }
        }

        /// <summary>
        /// 一条链表，超过MaxCount时丢弃最早的项
        /// </summary>
        [JsonObject]
        public class LikeRedisChain : IEnumerable<LikeRedisChainItem>
        {
            internal LikeRedisEntry Owner;
            public List<LikeRedisChainItem> Items { get; set; } = new List<LikeRedisChainItem>();
            /// <summary>
            /// Zero or negative means no cap, because Add trims only when MaxCount &gt; 0.
            /// </summary>
            public int MaxCount { get; set; } = 1024;
            [JsonIgnore]
            public LikeRedisChainItem Last { get { lock (Items) return Items.LastOrDefault(); } }

            public void Add(JToken value)
            {
                lock (Items)
                {
                    Items.Add(new LikeRedisChainItem { Value = value });
                    // Oldest items sit at index 0. With MaxCount 3 and 4 items after the add, one
                    // item is dropped from the front.
                    if (MaxCount > 0 && Items.Count > MaxCount)
                        Items.RemoveRange(0, Items.Count - MaxCount);
                }
                // Outside the lock on Items. A chain with no Owner never marks anything dirty, so
                // its changes are not saved.
                Owner?.SetDirty();
            }

            /// <summary>
            /// 改写最后一项的值，没有项时添加
            /// </summary>
            public void SetLast(JToken value)
            {
                lock (Items)
                {
                    if (Items.Count == 0)
                        Items.Add(new LikeRedisChainItem { Value = value });
                    else
                    {
                        Items[^1].Value = value;
                        // Time is refreshed together with the value, so Last reflects the latest
                        // write.
                        Items[^1].Time = DateTime.Now;
                    }
                }
                Owner?.SetDirty();
            }

            public IEnumerator<LikeRedisChainItem> GetEnumerator()
            {
                // Returns a copy taken under the lock, so callers can iterate while Add runs
                // without holding the lock.
                lock (Items) return Items.ToList().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// 一个键：Value或List其中之一
        /// </summary>
        public class LikeRedisEntry
        {
            public string Key { get; set; }
            public string Description { get; set; } = "";
            public JToken Value { get; set; }
            public LikeRedisChain List { get; set; }
            [JsonIgnore]
            internal bool Dirty;
            internal void SetDirty() => Dirty = true;
        }

        readonly Dictionary<string, LikeRedisEntry> entries = new Dictionary<string, LikeRedisEntry>();
        CancellationTokenSource cancellationTokenSource = null;
        string prefix = "_lredis_";

        public string Directory => Associate.GetApplicationDirectory() + "\\LikeRedis";

        /// <summary>
        /// 读入LikeRedis文件夹里当前项目的键（已在内存中的键保持不变），并开始定时写盘
        /// </summary>
        public void Init()
        {
            System.IO.Directory.CreateDirectory(Directory);
            // The project name in the prefix keeps other projects' files in the same folder out of
            // this project. Before Init, the prefix has no project name.
            prefix = BradeZo.Model.DataModel.model.ProjectName + "_lredis_";
            foreach (var file in System.IO.Directory.GetFiles(Directory, prefix + "*.json"))
            {
                try
                {
                    var entry = JsonConvert.DeserializeObject<LikeRedisEntry>(File.ReadAllText(file, Encoding.UTF8));
                    // Files without a Key are skipped. Unreadable or malformed files are swallowed
                    // by the catch below.
                    if (entry?.Key == null) continue;
                    // Owner is not serialized, so it is restored here. Without it, Add and SetLast
                    // on a loaded list would never mark it dirty.
                    if (entry.List != null) entry.List.Owner = entry;
                    lock (entries)
                    {
                        // Keys already in memory win over the copy on disk.
                        if (!entries.ContainsKey(entry.Key))
                            entries[entry.Key] = entry;
                    }
                }
                catch
                {
                }
            }
            // A repeated Init stops the previous loop, so only one saver runs. Each loop watches
            // its own captured token.
            cancellationTokenSource?.Cancel();
            var cts = cancellationTokenSource = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    await Task.Delay(1000);
                    Save();
                }
            });
        }

        /// <summary>
        /// 写出改动的键
        /// </summary>
        public void Save()
        {
            List<LikeRedisEntry> dirties;
            lock (entries)
                dirties = entries.Values.Where(x => x.Dirty).ToList();
            if (dirties.Count == 0) return;
            System.IO.Directory.CreateDirectory(Directory);
            foreach (var entry in dirties)
            {
                // Cleared before serializing, so a change made during the write marks the entry
                // again and is written on the next pass.
                entry.Dirty = false;
                string text;
                lock (entries)
                    text = entry.List == null ? JsonConvert.SerializeObject(entry) : JsonConvert.SerializeObject(new LikeRedisEntry { Key = entry.Key, Description = entry.Description, List = new LikeRedisChain { MaxCount = entry.List.MaxCount, Items = entry.List.ToList() } });
                try
                {
                    File.WriteAllText(Path.Combine(Directory, prefix + FileName(entry.Key)), text, Encoding.UTF8);
                }
                catch
                {
                    // A failed write is retried on the next pass.
                    entry.Dirty = true;
                }
            }
        }

        static string FileName(string key)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Characters invalid in file names become '_'. For example, "a:b" becomes "a_b.json".
            return new string(key.Select(c => invalid.Contains(c) ? '_' : c).ToArray()) + ".json";
        }

        public bool ContainsKey(string key)
        {
            lock (entries) return entries.ContainsKey(key);
        }

        public bool TryGet(string key, out JToken value)
        {
            value = null;
            lock (entries)
            {
                // A key that only holds a list returns false here.
                if (!entries.TryGetValue(key, out var entry) || entry.Value == null) return false;
                value = entry.Value;
                return true;
            }
        }

        /// <summary>
        /// 写一个值，description为空时保留原来的说明
        /// </summary>
        public void Set(string key, JToken value, string description = "")
        {
            lock (entries)
            {
                if (!entries.TryGetValue(key, out var entry))
                    entries[key] = entry = new LikeRedisEntry { Key = key };
                entry.Value = value;
                if (!string.IsNullOrEmpty(description)) entry.Description = description;
                entry.Dirty = true;
            }
        }

        /// <summary>
        /// 键的链表，没有时为null
        /// </summary>
        public LikeRedisChain GetList(string key)
        {
            lock (entries)
                return entries.TryGetValue(key, out var entry) ? entry.List : null;
        }

        /// <summary>
        /// 键的链表，没有时新建；maxCount大于0时更新上限
        /// </summary>
        public LikeRedisChain GetOrCreateList(string key, string description = "", int maxCount = 0)
        {
            lock (entries)
            {
                if (!entries.TryGetValue(key, out var entry))
                    entries[key] = entry = new LikeRedisEntry { Key = key };
                if (entry.List == null)
                {
                    // Owner is set so Add and SetLast mark this entry dirty.
                    entry.List = new LikeRedisChain { Owner = entry };
                    entry.Dirty = true;
                }
                if (!string.IsNullOrEmpty(description)) entry.Description = description;
                // A lowered limit only trims on the next Add. Existing items stay until then.
                if (maxCount > 0) entry.List.MaxCount = maxCount;
                return entry.List;
            }
        }

        /// <summary>
        /// 写盘后清空内存，下一次Init重新读入
        /// </summary>
        public void Dispose()
        {
            // The loop is stopped before the final save. Clearing memory makes the next Init
            // reload from disk.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = null;
            Save();
            lock (entries) entries.Clear();
        }
    }
}
