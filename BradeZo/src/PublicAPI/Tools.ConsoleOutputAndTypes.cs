/*
 * Captures console text through TextBoxOutputter, a TextWriter that appends each character to two
 * static buffers shared by every instance. A background loop calls bar every 200 ms. bar first
 * drains recordText into the recorder, ConsoleBackEndData and the "ConsoleRecord" cache. It then,
 * on the UI thread, turns output into ConsoleTextInfo rows of a WPF ListBox. Lines are cut at
 * splitFlagArray, and a line containing the index marker carries a numeric index before it. Stream
 * mode appends rows, while watch mode keeps the newest text per index on top with older rows
 * below. The file also holds log and property enums, the SqlAssetInterface contract and the
 * SimpleKV JSON helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace BradeZo.PublicAPI
{

    public static partial class Tools
    {

        #region ConsoleText



        /// <summary>
        /// 控制台字符串拓展类，用于加载ListView
        /// </summary>
        public class ConsoleTextInfo : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing fields for the four properties. Each setter raises PropertyChanged with the
            /// property's name, so bound item templates refresh.
            /// </summary>
            private int idx;
            private string text;
            private bool old;
            private bool show;

            /// <summary>
            /// 属性通知
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// 属性被触发
            /// </summary>
            /// <param name="propertyName"></param>
            public void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="idx">输出索引</param>
            /// <param name="text">输出文字</param>
            public ConsoleTextInfo(int idx, string text)
            {
                // Fields are assigned directly, so construction raises no PropertyChanged events
                // and both flags start false.
                this.idx = idx;
                this.text = text;
                this.old = false;
                this.show = false;
            }
            /// <summary>
            /// 输出返回的索引
            /// </summary>
            public int Idx { get => idx; set { idx = value; this.OnPropertyChanged("Idx"); } }

            /// <summary>
            /// 输出返回的文本
            /// </summary>
            public string Text { get => text; set { text = value; this.OnPropertyChanged("Text"); } }

            /// <summary>
            /// 输出返回的old属性置位
            /// </summary>
            public bool Old { get => old; set { old = value; this.OnPropertyChanged("Old"); } }

            /// <summary>
            /// 输出返回的show属性置位
            /// </summary>
            public bool Show { get => show; set { show = value; this.OnPropertyChanged("Show"); } }
        }



        #endregion



        /// <summary>
        /// 自定义文本打印器
        /// </summary>
        public class TextBoxOutputter : TextWriter, Modules.Recorder.IRecordChild
        {
            /// <summary>
            /// 数据缓存
            /// </summary>
            private static StringBuilder output = new StringBuilder("");
            /// <summary>
            /// 记录信息
            /// </summary>
            private static StringBuilder recordText = new StringBuilder("");
            /// <summary>
            /// 链接到打印数据的列表
            /// </summary>
            private ListBox listBox = null;
            /// <summary>
            /// 写入状态开启标志
            /// </summary>
            public bool writeFlag = false;
            /// <summary>
            /// 打开控制台控制标志
            /// </summary>
            private bool openControl = true;
            /// <summary>
            /// 是否有新的输出标志
            /// </summary>
            private bool newOutput = false;
            /// <summary>
            /// 时间格式化
            /// </summary>
            DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
            #region IRecordChild

            /// <summary>
            /// 开始记录命令
            /// </summary>
            public void StartRecord()
            {
                // Replaces the record list with an empty one, so lines collected before this call
                // are dropped.
                Record_NewLines = new Model.Navigation.RouteHelper.SmartArray<string>();
            }

            /// <summary>
            /// 获取命令信息
            /// </summary>
            /// <returns></returns>
            public JObject GetInfos()
            {
                JObject jo = new JObject();

                JArray jarr = new JArray();
                // Copies every recorded line into a "newLines" array and then clears the list, so
                // each call returns only the lines added since the previous call or since
                // StartRecord.
                Record_NewLines.Foreach(line => { jarr.Add(line); });
                jo.Add(new JProperty("newLines", jarr));

                Record_NewLines.SafeClear();

                return jo;

            }

            /// <summary>
            /// 播放命令行
            /// </summary>
            public void PlayInfos()
            {

            }


            #endregion


            /// <summary>
            /// 记录
            /// </summary>
            public Model.Navigation.RouteHelper.SmartArray<string> Record_NewLines { get; set; } = new Model.Navigation.RouteHelper.SmartArray<string>();

            /// <summary>
            /// 自定义文本打印器构造函数
            /// </summary>
            /// <param name="output">TextControl引用</param>
            public TextBoxOutputter(ListBox output, bool _openControl = true)
            {
                this.listBox = output;
                this.writeFlag = true;
                this.openControl = _openControl;

                // The loop runs until the public writeFlag is set false. The buffers are static,
                // so when more than one instance exists, every instance's loop drains the same
                // text.
                Task.Run(() =>
                {
                    while (writeFlag)
                    {
                        bar();
                        // Because of this delay, written text reaches the list about 200 ms later,
                        // plus the time the UI dispatch takes.
                        Task.Delay(200).Wait();
                    }
                }).ContinueWith((task) =>
                {

                });

            }

            /// <summary>
            /// 清空数据
            /// </summary>
            public void Clear()
            {
                // Runs asynchronously on the list's dispatcher and removes only list items. Text
                // still buffered in output or recordText is shown on later polls.
                listBox.Dispatcher.BeginInvoke(new Action(() =>
                {
                    listBox.Items.Clear();

                    if (listBox.Items.Count > 0 && Model.DataModel.model.ConsoleAutoScrollFlag)
                        listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 1]);

                }));

            }

            /// <summary>
            /// 函数栈入口
            /// </summary>
            /// <param name="value"></param>
            public override void Write(char value)
            {
                // Write(char) is the only write override, so the base TextWriter routes Write and
                // WriteLine through here one character at a time. Each buffer is capped at 1048576
                // characters by dropping the oldest ones: at 1048577 characters, one is removed
                // from the front.
                lock (output)
                {
                    output.Append(value);
                    if (output.Length > 1024 * 1024)
                        output.Remove(0, output.Length - 1048576);

                    // Setting the flag under the output lock tells bar that the list needs
                    // updating.
                    newOutput = true;
                }
                lock (recordText)
                {
                    recordText.Append(value);
                    if (recordText.Length > 1024 * 1024)
                        recordText.Remove(0, recordText.Length - 1048576);
                }
            }


            /// <summary>
            /// 用于多线程访问的函数，将缓存的数据传递给控件
            /// </summary>
            public void bar()
            {
                // This first phase works on recordText only, and holds its lock for the whole
                // pass, so Write blocks on that lock meanwhile.
                lock (recordText)
                {
                    if (recordText.Length > 0)
                    {
                        // Empty entries are removed, so consecutive separators make no blank
                        // lines. Any text after the last separator is handled as a line of its
                        // own, then cleared with the rest.
                        var newLines = recordText.ToString().Split(splitFlagArray, StringSplitOptions.RemoveEmptyEntries);
                        if (newLines != null)
                        {
                            if (newLines.Length > 0)
                            {
                                foreach (var newline in newLines)
                                {
                                    // Lines are added to the recorder only while the global Record
                                    // flag is on, and this happens before the try, so a line that
                                    // fails later stays recorded.
                                    if (Model.Global.Instance.Record)
                                    {
                                        Record_NewLines.Add(newline);
                                    }
                                    // Any exception, such as a missing text part or an unparsable
                                    // time, skips the rest of this line's steps and moves on to
                                    // the next line.
                                    try
                                    {
                                        // Only the first marker in splitIndexFlagArray decides
                                        // whether a line is indexed, though the split below cuts
                                        // on every marker in the array.
                                        if (newline.Contains(splitIndexFlagArray[0]))
                                        {

                                            var trimmedLine = newline.TrimEnd('\r', '\n');
                                            // The index part goes to parts[0] and the text to
                                            // parts[1]. A line with nothing after the marker makes
                                            // parts[1] throw, and that line is skipped.
                                            var parts = trimmedLine.Split(splitIndexFlagArray, StringSplitOptions.RemoveEmptyEntries);

                                            var remain = parts[1].Trim();


                                            string timeStr = "";
                                            // A time is taken only when the text starts with "["
                                            // and "]:" appears after position 20. A 24-character
                                            // stamp in the pattern below puts "]:" at 25 and
                                            // yields characters 1 to 24. Shorter bracket prefixes,
                                            // or no "]:" at all, fall back to the current time.
                                            if (remain.StartsWith("["))
                                            {
                                                int idx = remain.IndexOf("]:");
                                                if(idx > 20)
                                                    timeStr = remain.Substring(1, idx - 1);
                                            }

                                            // If the time text cannot be converted,
                                            // Convert.ToDateTime throws, and neither the back-end
                                            // entry nor the cache entry is made for this line.
                                            dtFormat.ShortDatePattern = "yyyy-MM-dd hh:mm:ss.ffff";
                                            // The text passed on is parts[1] as split, with the
                                            // bracketed time still in it. remain is used only to
                                            // find the time.
                                            Modules.BSFrame.ConsoleBackEndData.Instance.Generate((timeStr != "" ? Convert.ToDateTime(timeStr, dtFormat) : DateTime.Now, parts[1]), -1);


                                            // The time is parsed a second time here. The cache
                                            // insert is skipped silently when the global instance
                                            // or its DataCenter is null.
                                            Model.Global.Instance?.DataCenter?.InsertCache("ConsoleRecord", f =>
                                            {
                                                f["IndexNum"] = parts[0];
                                                f["PrintText"] = parts[1];
                                                f["PrintTime"] = (timeStr != "" ? Convert.ToDateTime(timeStr, dtFormat) : DateTime.Now);
                                            });
                                        }
                                        else
                                        {
                                            // A line without an index gets the current time and an
                                            // empty IndexNum.
                                            Modules.BSFrame.ConsoleBackEndData.Instance.Generate((DateTime.Now, newline), -1);
                                            Model.Global.Instance?.DataCenter?.InsertCache("ConsoleRecord", f =>
                                            {
                                                f["IndexNum"] = "";
                                                f["PrintText"] = newline;
                                                f["PrintTime"] = DateTime.Now;
                                            });
                                        }
                                    }
                                    catch { }

                                }

                                // Clearing happens only when at least one line was produced. A
                                // buffer holding only separators yields no lines and is kept until
                                // more text arrives.
                                recordText.Clear();
                            }
                        }
                    }
                }

                if (newOutput)
                {
                    // Returning here leaves newOutput set and output untouched, so the buffered
                    // text, within its cap, is shown once tracing resumes.
                    if (Model.DataModel.model.StopTrace)
                        return;

                    // Stream mode adds one row per line, in arrival order.
                    if (Model.DataModel.model.ConsoleMode == Model.DataModel.ConsoleModeEnum.Console_Stream)
                    {


                        Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>

                        {
                            lock (output)
                            {
                                if (output.Length > 0)
                                {
                                    if (listBox != null)
                                    {
                                        // All buffered lines are handled in one pass on the UI
                                        // thread while the output lock is held, so Write waits
                                        // until the pass ends.
                                        var newLines = output.ToString().Split(splitFlagArray, StringSplitOptions.RemoveEmptyEntries);
                                        // A line that throws, such as one with a non-numeric index
                                        // or nothing after the marker, ends the loop for this
                                        // batch. The lines after it are not added, and the buffer
                                        // is still cleared below.
                                        try
                                        {
                                            foreach (var newline in newLines)
                                            {
                                                if (newline.Contains(splitIndexFlagArray[0]))
                                                {


                                                    var trimmedLine = newline.TrimEnd('\r', '\n');
                                                    var parts = trimmedLine.Split(splitIndexFlagArray, StringSplitOptions.RemoveEmptyEntries);

                                                    // The index is compared to ConsoleFilterIdxList as
                                                    // text, and matching lines are dropped before any
                                                    // row is made.
                                                    var idx = parts[0];

                                                    if (Model.DataModel.model.ConsoleFilterIdxList.Contains(idx))
                                                    {
                                                        continue;
                                                    }

                                                    // With openControl false no rows are added, and the
                                                    // buffer is not cleared below either, so output
                                                    // keeps growing up to its cap.
                                                    if (openControl)
                                                        listBox.Items.Add(new ConsoleTextInfo(idx: Convert.ToInt32(parts[0]), text: parts[1]));
                                                }
                                                else
                                                {
                                                    if (openControl)
                                                        listBox.Items.Add(new ConsoleTextInfo(idx: -1, text: newline));
                                                }
                                            }
                                        }
                                        catch { }
                                        // The list is capped at 50000 rows by removing from the
                                        // top, so the oldest rows go first.
                                        while (listBox.Items.Count > 50000)
                                        {
                                            listBox.Items.RemoveAt(0);
                                        }

                                        if (openControl)
                                            output.Clear();
                                        // When auto-scroll is on, the view follows the newest row.
                                        if (listBox.Items.Count > 0 && Model.DataModel.model.ConsoleAutoScrollFlag)
                                            listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 1]);

                                    }
                                }
                            }
                        });
                    }
                    else if (Model.DataModel.model.ConsoleMode == Model.DataModel.ConsoleModeEnum.Console_Watch)
                    {
                        // Watch mode keeps, per index, one current row followed by older rows
                        // flagged Old. Unlike stream mode, it updates the list and clears the
                        // buffer whatever openControl is.
                        Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>

                        {
                            lock (output)
                            {
                                if (output.Length > 0)
                                {
                                    if (listBox != null)
                                    {
                                        var newLines = output.ToString().Split(splitFlagArray, StringSplitOptions.RemoveEmptyEntries);
                                        try
                                        {
                                            foreach (var newline in newLines)
                                            {
                                                if (newline.Contains(splitIndexFlagArray[0]))
                                                {

                                                    var trimmedLine = newline.TrimEnd('\r', '\n');
                                                    var parts = trimmedLine.Split(splitIndexFlagArray, StringSplitOptions.RemoveEmptyEntries);

                                                    // The index is converted before the filter check, so
                                                    // a non-numeric index throws and ends this batch
                                                    // even if it would have been filtered.
                                                    var idx = Convert.ToInt32(parts[0]);
                                                    var text = parts[1];

                                                    if (Model.DataModel.model.ConsoleFilterIdxList.Contains(parts[0]))
                                                    {
                                                        continue;
                                                    }

                                                    // The first row with this index is the current one,
                                                    // because new text always replaces that row in place
                                                    // and pushes the previous row below it.
                                                    ConsoleTextInfo existingItem = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == idx).FirstOrDefault();
                                                    if (existingItem == null || string.IsNullOrEmpty(existingItem.Text))//不存在
                                                    {
                                                        // A new index goes before the first row with a
                                                        // larger index. With rows 1, 3 and 5, index 4 is
                                                        // inserted before 5, giving 1, 3, 4, 5. When no
                                                        // larger row exists, it is appended.
                                                        ConsoleTextInfo nextLargerItem = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx > idx).FirstOrDefault();//匹配到刚好超过本身的最大值
                                                        if (nextLargerItem == null || string.IsNullOrEmpty(nextLargerItem.Text))//不存在
                                                        {
                                                            listBox.Items.Add(new ConsoleTextInfo(idx, text));
                                                        }
                                                        else
                                                        {
                                                            int insertIndex = listBox.Items.IndexOf(nextLargerItem);
                                                            if (insertIndex != -1) listBox.Items.Insert(insertIndex, new ConsoleTextInfo(idx, text));
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Counts the current row plus the Old rows for this
                                                        // index.
                                                        int countCnt = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == idx).Count();

                                                        ConsoleTextInfo lastItem = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == idx).LastOrDefault();//同一ID最后匹配
                                                        int index = listBox.Items.IndexOf(existingItem);
                                                        // Below 32 rows, the current row is swapped for the
                                                        // new text and the previous current row is
                                                        // reinserted just under it, flagged Old. With rows A
                                                        // (current) and B (old), new text C gives C, A
                                                        // (old), B (old). The Show flag is copied from the
                                                        // group's last row to both rows.
                                                        if (countCnt < 32)
                                                        {
                                                            ConsoleTextInfo originItem = (ConsoleTextInfo)listBox.Items[index];
                                                            ConsoleTextInfo insertObj = new ConsoleTextInfo(idx, text);
                                                            insertObj.Show = lastItem.Show;
                                                            listBox.Items[index] = insertObj;
                                                            if (index != -1)
                                                            {
                                                                originItem.Show = lastItem.Show;
                                                                originItem.Old = true;
                                                                listBox.Items.Insert(index + 1, originItem);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // At 32 rows or more, the group's last row is
                                                            // removed before the previous current row is
                                                            // reinserted, so the group stays at 32. Replacing
                                                            // keeps 32, removing leaves 31, and inserting
                                                            // restores 32.
                                                            ConsoleTextInfo originItem = (ConsoleTextInfo)listBox.Items[index];
                                                            ConsoleTextInfo insertObj = new ConsoleTextInfo(idx, text);
                                                            insertObj.Show = lastItem.Show;
                                                            listBox.Items[index] = insertObj;
                                                            int lastIndex = listBox.Items.IndexOf(lastItem);
                                                            if (lastIndex != -1)
                                                            {
                                                                listBox.Items.Remove(lastItem);
                                                                if (index != -1)
                                                                {
                                                                    originItem.Show = lastItem.Show;
                                                                    originItem.Old = true;
                                                                    listBox.Items.Insert(index + 1, originItem);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else//非指定输出
                                                {
                                                    // All lines without an index share one row with Idx
                                                    // -1, which each new such line replaces, so only the
                                                    // newest one stays visible.
                                                    ConsoleTextInfo existingItem = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == -1).FirstOrDefault();
                                                    if (existingItem == null || string.IsNullOrEmpty(existingItem.Text))
                                                    {
                                                        listBox.Items.Add(new ConsoleTextInfo(idx: -1, text: newline));
                                                    }
                                                    else
                                                    {
                                                        int index = listBox.Items.IndexOf(existingItem);
                                                        listBox.Items[index] = new ConsoleTextInfo(idx: -1, text: newline);
                                                    }
                                                }

                                            }
                                        }
                                        catch { }
                                        // Same 50000-row cap as stream mode, and the buffer is
                                        // then cleared in full.
                                        while (listBox.Items.Count > 50000)
                                        {
                                            listBox.Items.RemoveAt(0);
                                        }
                                        output.Clear();
                                    }
                                }
                            }
                        });

                    }



                    // Reset even when the mode matches neither branch. In that case output keeps
                    // its text until a displaying mode is selected and new writes set the flag
                    // again.
                    newOutput = false;
                }
            }

            /// <summary>
            /// 编码函数
            /// </summary>
            public override Encoding Encoding
            {
                // Characters are stored as they arrive, so this value only reports UTF-8 to
                // callers.
                get { return System.Text.Encoding.UTF8; }
            }
        }

        #region Log

        /// <summary>
        /// 日志类型
        /// </summary>
        public enum LogType
        {
            /// <summary>
            /// Underlying values run 0 to 3 from Info to Fatal.
            /// </summary>
            Info,
            Warnning,
            Error,
            Fatal
        }



        #endregion


        #region DataPool

        /// <summary>
        /// Nine kinds in this order, with underlying values 0 for BOOL through 8 for OBJECT, which
        /// matters wherever they are stored as numbers.
        /// </summary>
        public enum PropertyTypeEnum
        {
            BOOL,
            BYTE,
            SHORT,
            INT,
            LONG,
            FLOAT,
            DOUBLE,
            STRING,
            OBJECT
        }


        /// <summary>
        /// Contract for a table store named by DbName. It covers open and close, table existence
        /// and creation, and queries, inserts and upserts driven by a DPStruct, with the OC members
        /// also taking an OCOperateRecordStruct.
        /// </summary>
        public interface SqlAssetInterface
        {
            string DbName { get; set; }

            bool Open();
            bool Close();
            void OpenOrCreateDatabase(string dbName, bool ignoreProjectName = false);

            bool TableExist(string tableName);

            bool CreateTable(string tableName);

            bool QueryTableBoolean(string tableName, DPStruct dp);

            List<Dictionary<string, object>> QueryTable(string tableName, DPStruct dp);

            bool InsertTable(string tableName, DPStruct dp);

            bool InsertOrUpdateTable2(string tableName, DPStruct dp);

            bool RemoveOC(string tableName, DPStruct dp, DPStruct.OCOperateRecordStruct record);

            bool ClearOC(string tableName, DPStruct dp, DPStruct.OCOperateRecordStruct record);

            bool InsertOrUpdateTableOC(string tableName, DPStruct dp, DPStruct.OCOperateRecordStruct record);
        }

        #endregion


        #region Helper

        /// <summary>
        /// Keeps two separate dictionaries. Add fills dic, which ToJObject and ToString write out.
        /// Parse fills dicParse, which GetItem reads, so added values are not readable through
        /// GetItem and parsed values do not appear in ToString.
        /// </summary>
        public class SimpleKV
        {
            Dictionary<string, dynamic> dic = new Dictionary<string, dynamic>();
            Dictionary<string, JToken> dicParse = new Dictionary<string, JToken>();


            public SimpleKV Add(string str, dynamic val)
            {
                // Dictionary.Add throws on a duplicate key. Returning this allows chains such as
                // Add("a", 1).Add("b", "x").
                dic.Add(str, val);
                return this;
            }


            public JObject ToJObject()
            {
                JObject jo = new JObject();
                foreach (var dv in dic)
                {
                    // Each value becomes a JProperty whose content Json.NET builds from the stored
                    // value.
                    jo.Add(new JProperty(dv.Key, dv.Value));
                }
                return jo;
            }
            public override string ToString()
            {
                var jo = ToJObject();
                if (jo == null) return "";
                return jo.ToString();
            }

            public void Parse(string str)
            {
                try
                {
                    // Clearing first drops the earlier parsed values, even when the new string
                    // then fails to parse.
                    dicParse.Clear();

                    JObject jo = JObject.Parse(str);
                    foreach (var kv in jo)
                    {
                        // Each value is converted to string before it is stored. A nested object
                        // or array throws, and the catch ends parsing, keeping only the keys read
                        // before it. Invalid JSON leaves the dictionary empty.
                        var val = kv.Value.ToObject<string>();
                        dicParse.Add(kv.Key, kv.Value);
                    }
                }
                catch
                {

                }

            }

            public T GetItem<T>(string name)
            {
                // A missing key returns default(T), such as null, 0 or false.
                if (!dicParse.ContainsKey(name))
                    return default(T);

                try
                {
                    // A failed conversion also returns default(T). GetItem<int> on "abc" gives 0,
                    // which looks the same as a stored 0.
                    return dicParse[name].ToObject<T>();
                }
                catch
                {
                    return default(T);
                }

            }
        }

        public partial class AdditionSenderProperty
        {

        }

        /// <summary>
        /// The order differs from LogType: Error is 0 here but 2 there, so numeric casts between
        /// the two enums do not keep the names.
        /// </summary>
        public enum WarnningType { Error, Warnning, Info }

        #endregion

    }
}
