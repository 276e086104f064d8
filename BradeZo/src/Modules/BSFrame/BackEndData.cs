/*
 * Keeps two in-memory feeds of timestamped entries, console lines and warnings, each held in a
 * static singleton whose list is turned into JSON text for callers to poll. Generate builds a
 * JObject from its input, wraps it in BackEndData and appends it under a per-feed lock. A
 * background loop started by each constructor rebuilds the cached JSON text on a fixed period and
 * trims the list once it holds more than 32 entries. TakeAll only hands out that cached text, so
 * it can lag behind Generate by up to one loop period. Dispose raises BreakFlag, which stops the
 * loop and further Generate calls, and empties the list.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Modules.Warning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BradeZo.Modules.BSFrame
{
    /// <summary>
    /// One feed entry: the JSON object sent to clients, the source value it was built from in Info,
    /// its display index, and its creation time, which the trim loop treats as the entry's age.
    /// </summary>
    public class BackEndData
    {
        public JObject JObj { get; set; } = null;
        public DateTime Time { get; set; } = DateTime.Now;
        public string Data { get; set; } = "";
        public int Index { get; set; } = 0;
        /// <summary>
        /// Time is set again here, so age counts from construction; Data is a string snapshot of
        /// jobj taken now and does not follow later changes to JObj.
        /// </summary>
        public BackEndData(JObject jobj, object info, int index)
        {
            Time = DateTime.Now;
            JObj = jobj;
            Data = JObj.ToString();
            Info = info;
            Index = index;
        }
        public object Info { get; set; } = null;
    }
    public class ConsoleBackEndData : IDisposable
    {
        public static ConsoleBackEndData Instance => instance;
        public System.Threading.CancellationTokenSource TokenSource { get; set; }
        /// <summary>
        /// BreakFlag is raised before the list is cleared, so Generate calls that arrive afterwards
        /// return early instead of refilling it, and the loop exits on its next pass.
        /// </summary>
        public void Dispose()
        {

            BreakFlag = true;
            TokenSource?.Cancel();
            lock (_lock)
            {
                JsonData.Clear();
            }
        }
        public void Update((DateTime, string) info)
        {
            lock (_lock)
            {
            }
        }
        public string TakeAll()
        {
            // After Dispose an empty string is returned rather than the last snapshot.
            if (BreakFlag) return "";
            return CacheData;
        }
        /// <summary>
        /// idx -1 means a new entry: it receives GlobalIdx, which then advances; any other idx is
        /// stored as given and leaves the counter untouched. Example: with GlobalIdx 7, Generate(x)
        /// stores idx 7 and moves the counter to 8, while Generate(x, 3) stores idx 3 and the
        /// counter stays 7.
        /// </summary>
        public void Generate((DateTime, string) info, int idx = -1)
        {
            if (BreakFlag) return;
            lock (_lock)
            {
                var obj = new JObject
                {
                    new JProperty("idx", idx == -1 ? GlobalIdx : idx),
                    new JProperty("content", info.Item2),
                    new JProperty("date", info.Item1.ToString("yyyy-MM-dd HH:mm:ss:fff")),
                };
                JsonData.Add(new(obj, info, idx == -1 ? GlobalIdx : idx));
                if (idx == -1) GlobalIdx++;
            }
        }
        private readonly object _lock = new object();
        public List<BackEndData> JsonData { get; set; } = new List<BackEndData>();
        public int GlobalIdx { get; set; } = 0;
        public string CacheData { get; set; } = "";
        public bool BreakFlag { get; set; } = false;
        static ConsoleBackEndData instance = new();
        public ConsoleBackEndData()
        {
            TokenSource = new System.Threading.CancellationTokenSource();
            // The loop ends only through BreakFlag, checked at the top of each pass; the token
            // given to Task.Run only has an effect if it is cancelled before the task starts.
            Task.Run(async () =>
            {
                while (true)
                {
                    if (BreakFlag)
                    {
                        break;
                    }
                    lock (_lock)
                    {
                        JArray jarr = new();
                        // The inner lock takes the same object the thread already holds; Monitor
                        // locks are reentrant, so it does not block.
                        lock (_lock)
                        {
                            foreach (var item in JsonData)
                            {
                                jarr.Add(item.JObj);
                            }
                        }
                        // sum is the count before trimming, so a published snapshot can report
                        // more than 32 entries.
                        var resultObj = new JObject
                        {
                            new JProperty("sum", JsonData.Count),
                            new JProperty("consoles", jarr)
                        };
                        CacheData = resultObj.ToString();
                        if (JsonData.Count > 32)
                        {
                            // Only entries older than 5 seconds may go, oldest first, and no more
                            // than the excess over 32. Example: 40 entries of which 3 are older
                            // than 5 seconds gives removeCnt 8 and cnt 3, leaving 37; the rest
                            // wait for later passes. Duration makes the age positive whatever the
                            // order of subtraction.
                            var removes = JsonData.Where(x => x.Time.Subtract(DateTime.Now).Duration().TotalSeconds > 5).OrderBy(x => x.Time).ToList();
                            var removeCnt = JsonData.Count - 32;

                            for (int cnt = removeCnt < removes.Count ? removeCnt : removes.Count, i = 0; i < cnt; i++)
                            {
                                JsonData.Remove(removes[i]);
                            }
                        }
                    }
                    // The wait is outside the lock, so Generate and TakeAll are not blocked during
                    // the one-second pause.
                    await Task.Delay(1000);
                }
            }, TokenSource.Token).ContinueWith((task) =>
            {
            },
            TaskContinuationOptions.NotOnCanceled);
        }
    }
    /// <summary>
    /// Warnings feed: the same structure as the console feed, but entries come from DWarning
    /// objects, an existing warning can be refreshed with Update, and the loop runs every 5
    /// seconds.
    /// </summary>
    public class WarningsBackEndData : IDisposable
    {
        public static WarningsBackEndData Instance => instance;
        public System.Threading.CancellationTokenSource TokenSource { get; set; }
        public void Dispose()
        {

            BreakFlag = true;
            TokenSource?.Cancel();
            lock (_lock)
            {
                JsonData.Clear();
            }
        }
        /// <summary>
        /// Finds the first stored warning whose Source, Detail, WarningType and Level equal info's;
        /// it is removed and re-added through Generate with its old Index, so clients see the same
        /// idx while the entry gets a fresh Time, the new count and date, and moves to the end of
        /// the list. A warning with no match is ignored, not added. Generate's lock is re-entered
        /// by the same thread.
        /// </summary>
        public void Update(DWarning info)
        {
            lock (_lock)
            {
                var jobj = JsonData.Where(x => (x.Info as DWarning).Source == info.Source && (x.Info as DWarning).Detail == info.Detail
                && (x.Info as DWarning).WarningType == info.WarningType && (x.Info as DWarning).Level == info.Level
                && (x.Info as DWarning).Source == info.Source).FirstOrDefault();
                if (jobj != null)
                {
                    JsonData.Remove(jobj);
                    Generate(info, jobj.Index);
                }
            }
        }
        public string TakeAll()
        {
            if (BreakFlag) return "";
            return CacheData;
        }
        public void Generate(DWarning info, int idx = -1)
        {
            if (BreakFlag) return;
            lock (_lock)
            {
                // Each warning field is copied at this moment; later changes to the DWarning reach
                // clients only through another Update or Generate.
                var obj = new JObject
                {
                    new JProperty("idx", idx == -1 ? GlobalIdx : idx),
                    new JProperty("object", info.Source),
                    new JProperty("level", info.Level),
                    new JProperty("type", info.WarningType),
                    new JProperty("source", info.SourceType),
                    new JProperty("count", info.OccurCount),
                    new JProperty("content", info.Detail),
                    new JProperty("date", info.OccurTime.ToString("yyyy-MM-dd HH:mm:ss:fff")),
                };
                JsonData.Add(new(obj, info, idx == -1 ? GlobalIdx : idx));
                if (idx == -1) GlobalIdx++;
            }
        }
        private readonly object _lock = new object();
        public List<BackEndData> JsonData { get; set; } = new List<BackEndData>();
        public int GlobalIdx { get; set; } = 0;
        public string CacheData { get; set; } = "";
        public bool BreakFlag { get; set; } = false;
        static WarningsBackEndData instance = new();
        public WarningsBackEndData()
        {
            TokenSource = new System.Threading.CancellationTokenSource();
            Task.Run(async () =>
            {
                while (true)
                {
                    if (BreakFlag)
                    {
                        break;
                    }
                    lock (_lock)
                    {
                        JArray jarr = new();
                        lock (_lock)
                        {
                            foreach (var item in JsonData)
                            {
                                jarr.Add(item.JObj);
                            }
                        }
                        var resultObj = new JObject
                        {
                            new JProperty("sum", JsonData.Count),
                            new JProperty("warnings", jarr)
                        };
                        CacheData = resultObj.ToString();
                        if (JsonData.Count > 32)
                        {
                            // Same trim rule as the console feed: at most the excess over 32, only
                            // entries older than 5 seconds, oldest first.
                            var removes = JsonData.Where(x => x.Time.Subtract(DateTime.Now).Duration().TotalSeconds > 5).OrderBy(x => x.Time).ToList();
                            var removeCnt = JsonData.Count - 32;

                            for (int cnt = removeCnt < removes.Count ? removeCnt : removes.Count, i = 0; i < cnt; i++)
                            {
                                JsonData.Remove(removes[i]);
                            }
                        }
                    }
                    await Task.Delay(5000);
                }
            }, TokenSource.Token).ContinueWith((task) =>
            {
            },
            TaskContinuationOptions.NotOnCanceled);
        }
    }
}
