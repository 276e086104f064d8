/*
 * Gathers shared debugger helpers in one static class: a lock-guarded registry mapping numeric ids
 * to objects, a lock-guarded store of named, typed values attached to any object, a small JSON
 * key/value builder and reader, and a console trace pipeline. The trace extension methods write
 * each value to Console as a marker, a watch index, ">>>>", a timestamp and the text.
 * TextBoxOutputter is a TextWriter that gathers written characters in static buffers and, every
 * 200 ms from a background loop, cuts them at the marker and adds rows to a WPF ListBox on the UI
 * thread, as a running stream or as one live row per watch index.
 */
using Debugger.Dispatch;
using Debugger.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace Debugger.PublicAPI {
    public static class Tools {
        #region GUID
        /// <summary>
        /// Maps each registered id to its object; in this class it and GuidList are read and
        /// written only under lock (GuidList).
        /// </summary>
        public static Dictionary<long, object> GuidObjDic = new Dictionary<long, object>();
        /// <summary>
        /// Every id handed out so far; with the seed 100 the first new id is 101, and each new id
        /// is one above the largest entry here.
        /// </summary>
        public static List<long> GuidList = new List<long>() { 100 };
        /// <summary>
        /// Returns the object registered under value, or null when the id is unknown, which
        /// includes 0 since GetGUID never stores 0.
        /// </summary>
        public static object GetObjFromGUID(long value) {
            lock (GuidList) {
                if (GuidObjDic.ContainsKey(value))
                    return GuidObjDic[value];
                return null;
            }
        }
        /// <summary>
        /// An oldValue of 0 asks for a new id; any other value is kept as the object's id. Example:
        /// with ids {100, 101} a call with 0 returns 102 and maps it to obj; a call with 500
        /// registers 500, after which the next new id is 501.
        /// </summary>
        public static long GetGUID(long oldValue, object obj) {
            lock (GuidList) {
                if (oldValue == 0) {
                    // OrderBy then LastOrDefault picks the largest id; here the list only grows
                    // and starts with 100, so the default of 0 does not come into play.
                    long value = GuidList.OrderBy(x => x).LastOrDefault() + 1;
                    // If the new id already has a dictionary entry its object is replaced, instead
                    // of Add throwing on the duplicate key.
                    if (!GuidObjDic.ContainsKey(value))
                        GuidObjDic.Add(value, obj);
                    else
                        GuidObjDic[value] = obj;
                    GuidList.Add(value);
                    return value;
                } else {
                    // An id already in the list is returned as is and the object passed in is not
                    // stored, so the mapping made at first registration stays.
                    int idx = GuidList.IndexOf(oldValue);
                    if (idx == -1) {
                        if (!GuidObjDic.ContainsKey(oldValue))
                            GuidObjDic.Add(oldValue, obj);
                        else
                            GuidObjDic[oldValue] = obj;
                        GuidList.Add(oldValue);
                    }
                    return oldValue;
                }
            }
        }
        #endregion

        /// <summary>
        /// One shared instance; its indexer reads the static propertyDic, so every
        /// AdditionSenderProperty instance sees the same values.
        /// </summary>
        private static AdditionSenderProperty prop = new AdditionSenderProperty();
        [NotAPI]
        public static AdditionSenderProperty Prop { get { return prop; } }
        /// <summary>
        /// File name of the open project without folder or extension, e.g. a ProjectName of
        /// "Demo.proj" in any folder gives "Demo"; null or empty gives "".
        /// </summary>
        public static string ProjectName {
            get {
                if (DataModel.model.ProjectName != null && DataModel.model.ProjectName != "")
                    return Path.GetFileNameWithoutExtension(DataModel.model.ProjectName);
                else
                    return "";
            }
        }
        /// <summary>
        /// Attaches named values to any object used as a key (the sender). PropertyCreat defines or
        /// overwrites a value and fixes its type; the indexer reads it back converted to that type,
        /// or writes through the same conversion. Keys compare by the sender's Equals and
        /// GetHashCode, which is reference identity unless the sender's type overrides them.
        /// </summary>
        public class AdditionSenderProperty {
            /// <summary>
            /// One named value: its stored type decides the conversion on read and write, and
            /// DeepCopyFlag decides whether OBJECT writes through the indexer store a JSON copy.
            /// </summary>
            public class PropertyDataInfo {
                public string PropertyName { get; set; }
                public object PropertyValue { get; set; }
                public bool DeepCopyFlag { get; set; }
                public PropertyTypeEnum PropertyType { get; set; }
            }
            /// <summary>
            /// Guards propertyDic for PropertyCreat and both indexer accessors; being static, it is
            /// shared by all instances just as the dictionary is.
            /// </summary>
            private static readonly object propertyDicLock = new object();
            private static Dictionary<object, List<PropertyDataInfo>> propertyDic = new Dictionary<object, List<PropertyDataInfo>>();
            /// <summary>
            /// Returns false for a null sender or when the name exists with a different
            /// PropertyType; otherwise adds or overwrites the value and returns true. Names match
            /// with ==, so lookup is case-sensitive and the first entry with the name wins. The
            /// branches below cover a sender with a list, a sender mapped to a null list, and a new
            /// sender, and each builds the value the same way.
            /// </summary>
            public static bool PropertyCreat(object sender, string propertyName, object propertyValue, PropertyTypeEnum dataType = PropertyTypeEnum.OBJECT, bool deepCopy = false) {
                if (sender == null)
                    return false;
                lock (propertyDicLock) {
                    if (propertyDic.ContainsKey(sender)) {
                        if (propertyDic[sender] != null) {
                            int idx = -1;
                            // Linear search of the sender's list; idx stays -1 when the name is
                            // new.
                            for (int i = 0; i < propertyDic[sender].Count; i++) {
                                if (propertyName == propertyDic[sender][i].PropertyName) {
                                    idx = i;
                                    break;
                                }
                            }
                            if (idx == -1) {
                                PropertyDataInfo pdi = new PropertyDataInfo();
                                pdi.PropertyName = propertyName;
                                pdi.PropertyType = dataType;
                                pdi.DeepCopyFlag = deepCopy;
                                // Only OBJECT values can be deep-copied; other types are stored as
                                // passed and converted when read through the indexer. For example,
                                // an INT created with the string "42" keeps the string here and is
                                // returned as 42.
                                if (dataType != PropertyTypeEnum.OBJECT)
                                    pdi.PropertyValue = propertyValue;
                                else {
                                    if (deepCopy) {
                                        // A deep copy round-trips through JSON as the value's own
                                        // type. Later changes to the source object do not reach the
                                        // stored value.
                                        var str = JsonConvert.SerializeObject(propertyValue);
                                        var val = JsonConvert.DeserializeObject(str, propertyValue?.GetType());
                                        pdi.PropertyValue = val;
                                    } else {
                                        pdi.PropertyValue = propertyValue;
                                    }
                                }
                                propertyDic[sender].Add(pdi);
                            } else {
                                // A name keeps the type it was created with; a call with another
                                // type changes nothing and reports false. deepCopy here applies
                                // only to this write: the stored DeepCopyFlag stays as first set
                                // and is what the indexer setter uses.
                                if (propertyDic[sender][idx].PropertyType != dataType)
                                    return false;
                                if (dataType != PropertyTypeEnum.OBJECT)
                                    propertyDic[sender][idx].PropertyValue = propertyValue;
                                else {
                                    if (deepCopy) {
                                        var str = JsonConvert.SerializeObject(propertyValue);
                                        var val = JsonConvert.DeserializeObject(str, propertyValue?.GetType());
                                        propertyDic[sender][idx].PropertyValue = val;
                                    } else {
                                        propertyDic[sender][idx].PropertyValue = propertyValue;
                                    }
                                }
                            }
                        } else {
                            // The sender is present but mapped to null, so a fresh list replaces
                            // the null before the value is added.
                            PropertyDataInfo pdi = new PropertyDataInfo();
                            pdi.PropertyName = propertyName;
                            pdi.PropertyType = dataType;
                            pdi.DeepCopyFlag = deepCopy;
                            if (dataType != PropertyTypeEnum.OBJECT)
                                pdi.PropertyValue = propertyValue;
                            else {
                                if (deepCopy) {
                                    var str = JsonConvert.SerializeObject(propertyValue);
                                    var val = JsonConvert.DeserializeObject(str, propertyValue?.GetType());
                                    pdi.PropertyValue = val;
                                } else {
                                    pdi.PropertyValue = propertyValue;
                                }
                            }
                            propertyDic[sender] = new List<PropertyDataInfo>();
                            propertyDic[sender].Add(pdi);
                        }
                    } else {
                        // First value for this sender: a new one-item list is added under it.
                        PropertyDataInfo pdi = new PropertyDataInfo();
                        pdi.PropertyName = propertyName;
                        pdi.PropertyType = dataType;
                        pdi.DeepCopyFlag = deepCopy;
                        if (dataType != PropertyTypeEnum.OBJECT)
                            pdi.PropertyValue = propertyValue;
                        else {
                            if (deepCopy) {
                                var str = JsonConvert.SerializeObject(propertyValue);
                                var val = JsonConvert.DeserializeObject(str, propertyValue?.GetType());
                                pdi.PropertyValue = val;
                            } else {
                                pdi.PropertyValue = propertyValue;
                            }
                        }
                        List<PropertyDataInfo> tmps = new List<PropertyDataInfo>();
                        tmps.Add(pdi);
                        propertyDic.Add(sender, tmps);
                    }
                }
                return true;
            }
            /// <summary>
            /// Reads or writes a value created earlier by PropertyCreat; an unknown sender or name
            /// reads as null and a write to one is ignored, so the indexer never creates entries.
            /// </summary>
            public object this[object sender, string PropertyName] {
                get {
                    if (sender != null) {
                        lock (propertyDicLock) {
                            if (propertyDic.ContainsKey(sender)) {
                                if (propertyDic[sender] != null && propertyDic[sender].Count > 0) {
                                    foreach (var item in propertyDic[sender]) {
                                        if (item.PropertyName == PropertyName) {
                                            try {
                                                // The value is converted on every read by its stored
                                                // type, and FLOAT and DOUBLE both come back as
                                                // double. Convert returns the type's default for a
                                                // null value (false, 0), and "" for STRING.
                                                switch (item.PropertyType) {
                                                    case PropertyTypeEnum.BOOL:
                                                        return Convert.ToBoolean(item.PropertyValue);
                                                    case PropertyTypeEnum.BYTE:
                                                        return Convert.ToByte(item.PropertyValue);
                                                    case PropertyTypeEnum.SHORT:
                                                        return Convert.ToInt16(item.PropertyValue);
                                                    case PropertyTypeEnum.INT:
                                                        return Convert.ToInt32(item.PropertyValue);
                                                    case PropertyTypeEnum.LONG:
                                                        return Convert.ToInt64(item.PropertyValue);
                                                    case PropertyTypeEnum.FLOAT:
                                                        return Convert.ToDouble(item.PropertyValue);
                                                    case PropertyTypeEnum.DOUBLE:
                                                        return Convert.ToDouble(item.PropertyValue);
                                                    case PropertyTypeEnum.STRING:
                                                        return Convert.ToString(item.PropertyValue);
                                                    case PropertyTypeEnum.OBJECT:
                                                        return item.PropertyValue;
                                                }
                                            } catch {
                                                return null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return null;
                }
                set {
                    if (sender != null) {
                        lock (propertyDicLock) {
                            if (propertyDic.ContainsKey(sender)) {
                                if (propertyDic[sender] != null && propertyDic[sender].Count > 0) {
                                    foreach (var item in propertyDic[sender]) {
                                        if (item.PropertyName == PropertyName) {
                                            try {
                                                // Writes convert value to the stored type before
                                                // assigning, so the entry's type never changes; e.g.
                                                // setting an INT entry to "7" stores the int 7.
                                                switch (item.PropertyType) {
                                                    case PropertyTypeEnum.BOOL:
                                                        item.PropertyValue = Convert.ToBoolean(value);
                                                        break;
                                                    case PropertyTypeEnum.BYTE:
                                                        item.PropertyValue = Convert.ToByte(value);
                                                        break;
                                                    case PropertyTypeEnum.SHORT:
                                                        item.PropertyValue = Convert.ToInt16(value);
                                                        break;
                                                    case PropertyTypeEnum.INT:
                                                        item.PropertyValue = Convert.ToInt32(value);
                                                        break;
                                                    case PropertyTypeEnum.LONG:
                                                        item.PropertyValue = Convert.ToInt64(value);
                                                        break;
                                                    case PropertyTypeEnum.FLOAT:
                                                        item.PropertyValue = Convert.ToDouble(value);
                                                        break;
                                                    case PropertyTypeEnum.DOUBLE:
                                                        item.PropertyValue = Convert.ToDouble(value);
                                                        break;
                                                    case PropertyTypeEnum.STRING:
                                                        item.PropertyValue = Convert.ToString(value);
                                                        break;
                                                    case PropertyTypeEnum.OBJECT:
                                                        // Uses the DeepCopyFlag fixed at creation, not
                                                        // anything from this call.
                                                        if (item.DeepCopyFlag) {
                                                            var str = JsonConvert.SerializeObject(value);
                                                            var val = JsonConvert.DeserializeObject(str, value?.GetType());
                                                            item.PropertyValue = val;
                                                        } else {
                                                            item.PropertyValue = value;
                                                        }
                                                        break;
                                                }
                                            } catch {

                                            }
                                            // Stops at the first entry with this name, as the
                                            // getter does; when a conversion threw above, the old
                                            // value was left in place because the assignment never
                                            // ran.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        public static bool IsOpenedProject {
            get {
                return DataModel.model.IsOpenedProject;
            }
        }
        public static int SystemRamUsage {
            get {
                return (int)Global.Instance.RAM;
            }
        }
        public static bool PasswordCheck(string password) {
            return true;
        }
        public static string GetCurrentUserName() {
            return "";
        }
        public static Action SelfServerDefine {
            get;
            set;
        }
        public static void ChangeAuthority(string name, string password, bool rememberMe = false) {
        }
        #region Log类方法
        internal static void ToolsInit() {
        }
        #endregion
        public enum WarnningType {
            Error, Warnning, Info
        }
        /// <summary>
        /// Explicit values make casts to int stable regardless of member order, e.g.
        /// (int)LogType.Fatal is 3.
        /// </summary>
        public enum LogType {
            Info = 0,
            Warnning = 1,
            Error = 2,
            Fatal = 3
        }
        /// <summary>
        /// Chooses the Convert call used by the property indexer; FLOAT has no single-precision
        /// path there and is handled as double like DOUBLE.
        /// </summary>
        public enum PropertyTypeEnum {
            BOOL = 0,
            BYTE = 1,
            SHORT = 2,
            INT = 3,
            LONG = 4,
            FLOAT = 5,
            DOUBLE = 6,
            STRING = 7,
            OBJECT = 8
        }
        /// <summary>
        /// Builds a fixed 21-character stamp of day.month.two-digit-year
        /// hour:minute:second.milliseconds, filling the array by position instead of using a format
        /// string. A time of 14:05:09.123 becomes "14:05:09.123": Write2Chars gets 12 (123 / 10)
        /// for the first two millisecond digits and Digit(3) supplies the last.
        /// </summary>
        internal static string FormatDateTime(DateTime dt) {
            char[] txt = new char[21];
            Write2Chars(txt, 0, dt.Day);
            txt[2] = '.';
            Write2Chars(txt, 3, dt.Month);
            txt[5] = '.';
            // Only the last two year digits are kept, so every year maps into 00 to 99.
            Write2Chars(txt, 6, dt.Year % 100);
            txt[8] = ' ';
            Write2Chars(txt, 9, dt.Hour);
            txt[11] = ':';
            Write2Chars(txt, 12, dt.Minute);
            txt[14] = ':';
            Write2Chars(txt, 15, dt.Second);
            txt[17] = '.';
            Write2Chars(txt, 18, dt.Millisecond / 10);
            txt[20] = Digit(dt.Millisecond % 10);
            return new string(txt);
        }
        /// <summary>
        /// Writes value as two digits at offset and offset + 1 with a leading zero below 10 (7
        /// gives "07"); every caller passes a value from 0 to 99.
        /// </summary>
        private static void Write2Chars(char[] chars, int offset, int value) {
            chars[offset] = Digit(value / 10);
            chars[offset + 1] = Digit(value % 10);
        }
        /// <summary>
        /// Maps 0 to 9 onto '0' to '9' by adding the character code of '0'.
        /// </summary>
        private static char Digit(int value) {
            return (char)(value + '0');
        }
        /// <summary>
        /// Two independent stores: Add, ToJObject and ToString work on dic for building JSON, while
        /// Parse fills dicParse, which only GetItem reads. A parsed string therefore never shows up
        /// in ToString, and added values are never visible to GetItem.
        /// </summary>
        public class SimpleKV {
            private Dictionary<string, object> dic = new Dictionary<string, object>();
            private Dictionary<string, JToken> dicParse = new Dictionary<string, JToken>();
            /// <summary>
            /// Returns this so calls can chain, as in new SimpleKV().Add("a", 1).Add("b", 2); a
            /// repeated key throws from Dictionary.Add.
            /// </summary>
            public SimpleKV Add(string str, object val) {
                dic.Add(str, val);
                return this;
            }
            public JObject ToJObject() {
                JObject jobj = new JObject();
                foreach (var item in dic) {
                    jobj.Add(new JProperty(item.Key, item.Value));
                }
                return jobj;
            }
            /// <summary>
            /// JToken.ToString writes the built object as indented JSON text.
            /// </summary>
            public override string ToString() {
                JObject jobj = ToJObject();
                if (jobj == null)
                    return "";
                return jobj.ToString();
            }
            /// <summary>
            /// Replaces the previous parse result, and invalid JSON leaves dicParse empty. Each
            /// value is first passed through ToObject&lt;string&gt;(); one that cannot convert,
            /// such as a nested object or array, throws and the catch ends the loop, so keys before
            /// it are kept and the rest are skipped.
            /// </summary>
            public void Parse(string str) {
                try {
                    dicParse.Clear();
                    JObject jobj = JObject.Parse(str);
                    foreach (var item in jobj) {
                        item.Value.ToObject<string>();
                        dicParse.Add(item.Key, item.Value);
                    }
                } catch {
                }
            }
            /// <summary>
            /// Returns default(T) for a missing name or a value that cannot convert to T; e.g.
            /// after parsing {"n":"12"}, GetItem&lt;int&gt;("n") gives 12 and
            /// GetItem&lt;bool&gt;("n") gives false.
            /// </summary>
            public T GetItem<T>(string name) {
                if (!dicParse.ContainsKey(name))
                    return default(T);
                try {
                    return (T)dicParse[name].ToObject<T>();
                } catch {
                    return default(T);
                }
            }
        }
        /// <summary>
        /// Array overloads put a space after each element and pass the line on to trace(string);
        /// bools print as True or False, so {true, false} gives "True False ".
        /// </summary>
        public static void trace(this bool[] bools, int watchIdx = 0) {
            string str = "";
            for (int i = 0; i < bools.Length; i++) {
                str += bools[i].ToString() + " ";
            }
            trace(str, watchIdx);
        }
        /// <summary>
        /// Each byte as two uppercase hex digits, e.g. {10, 255} becomes "0A FF ".
        /// </summary>
        public static void trace(this byte[] bytes, int watchIdx = 0) {
            string str = "";
            for (int i = 0; i < bytes.Length; i++) {
                str += bytes[i].ToString("X2") + " ";
            }
            trace(str, watchIdx);
        }

        /// <summary>
        /// Four hex digits per value; a negative short prints its two's-complement bits, so -1
        /// becomes "FFFF".
        /// </summary>
        public static void trace(this short[] shorts, int watchIdx = 0) {
            string str = "";
            for (int i = 0; i < shorts.Length; i++) {
                str += shorts[i].ToString("X4") + " ";
            }
            trace(str, watchIdx);
        }

        /// <summary>
        /// Unlike the other array overloads, a null array is ignored here instead of failing on
        /// Length.
        /// </summary>
        public static void trace(this ushort[] ushorts, int watchIdx = 0) {
            if (ushorts == null)
                return;
            string str = "";
            for (int i = 0; i < ushorts.Length; i++) {
                str += ushorts[i].ToString("X4") + " ";
            }
            trace(str, watchIdx);
        }

        /// <summary>
        /// Eight hex digits per int, so -1 becomes "FFFFFFFF" and 16 becomes "00000010".
        /// </summary>
        public static void trace(this int[] ints, int watchIdx = 0) {
            string str = "";
            for (int i = 0; i < ints.Length; i++) {
                str += ints[i].ToString("X8") + " ";
            }
            trace(str, watchIdx);
        }
        /// <summary>
        /// Scalar overloads print the value's ToString under the current culture, so float and
        /// double may use a comma as decimal separator.
        /// </summary>
        public static void trace(this int _int, int watchIdx = 0) {
            trace(_int.ToString(), watchIdx);
        }
        public static void trace(this byte _byte, int watchIdx = 0) {
            trace(_byte.ToString(), watchIdx);
        }
        public static void trace(this short _short, int watchIdx = 0) {
            trace(_short.ToString(), watchIdx);
        }
        public static void trace(this long _long, int watchIdx = 0) {
            trace(_long.ToString(), watchIdx);
        }
        public static void trace(this float _float, int watchIdx = 0) {
            trace(_float.ToString(), watchIdx);
        }
        public static void trace(this double _double, int watchIdx = 0) {
            trace(_double.ToString(), watchIdx);
        }
        /// <summary>
        /// Marker written in front of every trace line; TextBoxOutputter splits the collected text
        /// on it. splitFlagArray captures the value once at type initialization, so assigning
        /// splitFlag later changes what trace writes but not how text is split.
        /// </summary>
        public static string splitFlag = "*&^-8-+a+";
        public static string[] splitFlagArray = { splitFlag };
        /// <summary>
        /// Separates the watch index from the rest of a trace line; the text before it is parsed as
        /// an int index.
        /// </summary>
        public static string[] splitIndexFlagArray = { ">>>>" };
        /// <summary>
        /// One ListBox row: Idx is the watch index (-1 for text without an index), Old marks rows
        /// pushed down by a newer value for the same index, and Show is carried over from the
        /// bottom row of that index. Every setter raises PropertyChanged so bound views refresh.
        /// </summary>
        public class ConsoleTextInfo : INotifyPropertyChanged {
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([CallerMemberName] string propertyName = "") {
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            private int idx;
            public int Idx {
                get {
                    return idx;
                }
                set {
                    idx = value;
                    OnPropertyChanged(nameof(Idx));
                }
            }
            private string text;
            public string Text {
                get {
                    return text;
                }
                set {
                    text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
            private bool old;
            public bool Old {
                get {
                    return old;
                }
                set {
                    old = value;
                    OnPropertyChanged(nameof(Old));
                }
            }
            private bool show;
            public bool Show {
                get {
                    return show;
                }
                set {
                    show = value;
                    OnPropertyChanged(nameof(Show));
                }
            }
            /// <summary>
            /// Setting through the properties raises PropertyChanged four times, though no handler
            /// can be attached yet.
            /// </summary>
            public ConsoleTextInfo(int idx, string text) {
                Idx = idx;
                Text = text;
                Old = false;
                Show = false;
            }
        }
        /// <summary>
        /// Receives written characters, buffers them, and lets bar turn the buffered text into
        /// ListBox rows on a 200 ms loop. output and recordText are static, so text written to any
        /// instance is shared by all instances, and each instance's loop drains the same buffers.
        /// </summary>
        public class TextBoxOutputter : TextWriter {
            /// <summary>
            /// Starts a fresh record; bar adds lines to it only while Global.Instance.Record is set
            /// when it runs.
            /// </summary>
            public void StartRecord() {
                Record_NewLines = new SmartArray<string>();
            }
            /// <summary>
            /// Returns {"newLines": [...]} with each recorded entry as it was split from the
            /// buffer, then calls SafeClear on the record.
            /// </summary>
            public JObject GetInfos() {
                JObject rt = new JObject();
                JArray jarr = new JArray();
                Record_NewLines.Foreach(line => {
                    jarr.Add(line);
                });
                rt.Add(new JProperty("newLines", jarr));
                Record_NewLines.SafeClear();
                return rt;
            }
            public void PlayInfos() {
            }
            public SmartArray<string> Record_NewLines {
                get; set;
            } = new SmartArray<string>();
            private System.Windows.Controls.ListBox listBox = null;
            /// <summary>
            /// Keeps the background loop started by the constructor running; setting it to false
            /// ends the loop after its current pass.
            /// </summary>
            public bool writeFlag = false;
            /// <summary>
            /// When false, stream mode neither adds rows nor clears output; watch mode does not
            /// read it.
            /// </summary>
            private bool openControl = true;
            /// <summary>
            /// Set by Write and cleared at the end of bar, so bar only touches the ListBox when
            /// something new was written.
            /// </summary>
            private bool newOutput = false;
            private System.Globalization.DateTimeFormatInfo dtFormat = new System.Globalization.DateTimeFormatInfo();
            private static StringBuilder output = new StringBuilder("");
            private static StringBuilder recordText = new StringBuilder("");
            /// <summary>
            /// Starts a background task that calls bar, waits 200 ms and repeats while writeFlag is
            /// true; it runs whether or not Write is ever called.
            /// </summary>
            public TextBoxOutputter(System.Windows.Controls.ListBox output, bool _openControl = true) {
                listBox = output;
                writeFlag = true;
                openControl = _openControl;
                Task.Run(() => {
                    while (writeFlag) {
                        bar();
                        Task.Delay(200).Wait();
                    }
                }).ContinueWith(task => {
                });
            }
            /// <summary>
            /// Empties the ListBox asynchronously on its own dispatcher thread; the buffered text
            /// in output is not touched.
            /// </summary>
            public void Clear() {
                listBox.Dispatcher.BeginInvoke(new Action(() => {
                    listBox.Items.Clear();
                    if (listBox.Items.Count > 0 && DataModel.model.ConsoleAutoScrollFlag)
                        listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 1]);
                }));
            }
            /// <summary>
            /// TextWriter's other Write overloads funnel into this one by default, so written text
            /// lands here one character at a time. Each buffer keeps at most the newest 1,048,576
            /// characters: at 1,048,580 the oldest 4 are cut from the front.
            /// </summary>
            public override void Write(char value) {
                lock (output) {
                    output.Append(value);
                    if (output.Length > 1048576)
                        output.Remove(0, output.Length - 1048576);
                    newOutput = true;
                }
                // recordText is filled in parallel under its own lock so bar can cut it into
                // recorded lines independently of what is shown.
                lock (recordText) {
                    recordText.Append(value);
                    if (recordText.Length > 1048576)
                        recordText.Remove(0, recordText.Length - 1048576);
                }
            }

            /// <summary>
            /// Runs on the background loop. The first part drains recordText into Record_NewLines;
            /// the second schedules UI-thread work that turns output into ListBox rows according to
            /// DataModel.model.ConsoleMode, and is skipped while StopTrace is set or nothing new
            /// arrived.
            /// </summary>
            public void bar() {
                lock (recordText) {
                    if (recordText.Length > 0) {
                        // Each trace call starts with the marker, so splitting on it yields one
                        // entry per call, with empty pieces dropped.
                        string[] arr = recordText.ToString().Split(splitFlagArray, StringSplitOptions.RemoveEmptyEntries);
                        if (arr != null && arr.Length > 0) {
                            foreach (var line in arr) {
                                if (Global.Instance.Record) {
                                    Record_NewLines.Add(line);
                                }
                                try {
                                    if (line.Contains(splitIndexFlagArray[0])) {
                                        string lineTrim = line.TrimEnd('\r', '\n');
                                        string[] idxArr = lineTrim.Split(splitIndexFlagArray, StringSplitOptions.RemoveEmptyEntries);
                                        string text = idxArr[1].Trim();
                                        string timeInfo = "";
                                        if (text.StartsWith("[")) {
                                            int idx = text.IndexOf("]:");
                                            if (idx > 0 + 20)
                                                timeInfo = text.Substring(1, idx - 1);
                                        }
                                        dtFormat.ShortDatePattern = "yyyy-MM-dd hh:mm:ss.ffff";
                                    } else {
                                    }
                                } catch {
                                }
                            }
                            // Cleared after each pass so no entry is recorded twice.
                            recordText.Clear();
                        }
                    }
                }
                if (newOutput && !DataModel.model.StopTrace) {
                    if (DataModel.model.ConsoleMode == DataModel.ConsoleModeEnum.Console_Stream) {
                        ThreadInvoker.Instance.RunByUiThread(() => {
                            lock (output) {
                                if (output.Length > 0 && listBox != null) {
                                    // Text written without trace carries no marker and no ">>>>",
                                    // so it comes through as one entry shown as an Idx -1 row.
                                    string[] arr = output.ToString().Split(splitFlagArray, StringSplitOptions.RemoveEmptyEntries);
                                    try {
                                        foreach (var line in arr) {
                                            // 数据线的值
                                            if (line.Contains(splitIndexFlagArray[0])) {
                                                string lineTrim = line.TrimEnd('\r', '\n');
                                                // A trace line "<marker>3>>>> [time]: hi" yields the
                                                // entry "3>>>> [time]: hi"; splitting that on ">>>>"
                                                // gives "3" as the index and " [time]: hi" as the
                                                // text.
                                                string[] idxArr = lineTrim.Split(splitIndexFlagArray, StringSplitOptions.RemoveEmptyEntries);
                                                string timeInfo = idxArr[0];
                                                // The filter list holds index strings, so matching
                                                // is on the exact text before ">>>>"; "03" and "3"
                                                // differ.
                                                if (DataModel.model.ConsoleFilterIdxList.Contains(timeInfo)) {
                                                    continue;
                                                }
                                                // A non-numeric index makes Convert.ToInt32 throw,
                                                // and an entry with nothing after ">>>>" has no
                                                // idxArr[1]; either way the catch below ends this
                                                // batch.
                                                if (openControl)
                                                    listBox.Items.Add(new ConsoleTextInfo(Convert.ToInt32(idxArr[0]), idxArr[1]));
                                            } else {
                                                if (openControl)
                                                    listBox.Items.Add(new ConsoleTextInfo(-1, line));
                                            }
                                        }
                                    } catch {
                                    }
                                    // Caps the list at 50,000 rows by dropping the oldest from the
                                    // top.
                                    while (listBox.Items.Count > 50000) {
                                        listBox.Items.RemoveAt(0);
                                    }
                                    if (openControl)
                                        output.Clear();
                                    // Auto-scroll keeps the newest row in view when the model asks
                                    // for it.
                                    if (listBox.Items.Count > 0 && DataModel.model.ConsoleAutoScrollFlag)
                                        listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 1]);
                                }
                            }
                        });
                    } else if (DataModel.model.ConsoleMode == DataModel.ConsoleModeEnum.Console_Watch) {
                        // Watch mode keeps rows ordered by watch index, with one current row per
                        // index followed by up to 31 older rows marked Old.
                        ThreadInvoker.Instance.RunByUiThread(() => {
                            lock (output) {
                                if (output.Length > 0 && listBox != null) {
                                    string[] arr = output.ToString().Split(splitFlagArray, StringSplitOptions.RemoveEmptyEntries);
                                    try {
                                        foreach (var line in arr) {
                                            // 数据线的值
                                            if (line.Contains(splitIndexFlagArray[0])) {
                                                string lineTrim = line.TrimEnd('\r', '\n');
                                                string[] idxArr = lineTrim.Split(splitIndexFlagArray, StringSplitOptions.RemoveEmptyEntries);
                                                int idx = Convert.ToInt32(idxArr[0]);
                                                string text = idxArr[1];
                                                if (DataModel.model.ConsoleFilterIdxList.Contains(idxArr[0])) {
                                                    continue;
                                                }
                                                // The first row with this index holds its current
                                                // value; a row with empty text counts as absent. A
                                                // new index is placed before the first row with a
                                                // larger index, or appended: rows for 1 and 5 plus a
                                                // new index 3 give 1, 3, 5.
                                                var oldConsoleTextInfo = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == idx).FirstOrDefault();
                                                if (oldConsoleTextInfo == null || string.IsNullOrEmpty(oldConsoleTextInfo.Text)) {
                                                    var nextConsoleTextInfo = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx > idx).FirstOrDefault();
                                                    if (nextConsoleTextInfo == null || string.IsNullOrEmpty(nextConsoleTextInfo.Text)) {
                                                        listBox.Items.Add(new ConsoleTextInfo(idx, text));
                                                    } else {
                                                        int insertIdx = listBox.Items.IndexOf(nextConsoleTextInfo);
                                                        if (insertIdx != -1)
                                                            listBox.Items.Insert(insertIdx, new ConsoleTextInfo(idx, text));
                                                    }
                                                } else {
                                                    // The first row becomes the new value and the
                                                    // previous first row is reinserted right after it as
                                                    // Old, so history reads newest to oldest: [A,
                                                    // B(old)] plus C becomes [C, A(old), B(old)].
                                                    // latestConsoleTextInfo, the bottom row of the
                                                    // group, supplies Show so the group's state carries
                                                    // over.
                                                    var sameIdxCount = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == idx).Count();
                                                    var latestConsoleTextInfo = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == idx).LastOrDefault();
                                                    int oldIdx = listBox.Items.IndexOf(oldConsoleTextInfo);
                                                    if (sameIdxCount < 32) {
                                                        var otherIdx = (ConsoleTextInfo)listBox.Items[oldIdx];
                                                        var consoleTextInfo = new ConsoleTextInfo(idx, text);
                                                        consoleTextInfo.Show = latestConsoleTextInfo.Show;
                                                        listBox.Items[oldIdx] = consoleTextInfo;
                                                        if (oldIdx != -1) {
                                                            otherIdx.Show = latestConsoleTextInfo.Show;
                                                            otherIdx.Old = true;
                                                            listBox.Items.Insert(oldIdx + 1, otherIdx);
                                                        }
                                                    } else {
                                                        // At 32 rows the bottom, oldest row is removed
                                                        // before the previous value is reinserted, so the
                                                        // group stays at 32.
                                                        var otherIdx = (ConsoleTextInfo)listBox.Items[oldIdx];
                                                        var consoleTextInfo = new ConsoleTextInfo(idx, text);
                                                        consoleTextInfo.Show = latestConsoleTextInfo.Show;
                                                        listBox.Items[oldIdx] = consoleTextInfo;
                                                        int lastIdx = listBox.Items.IndexOf(latestConsoleTextInfo);
                                                        if (lastIdx != -1) {
                                                            listBox.Items.Remove(latestConsoleTextInfo);
                                                            if (oldIdx != -1) {
                                                                otherIdx.Show = latestConsoleTextInfo.Show;
                                                                otherIdx.Old = true;
                                                                listBox.Items.Insert(oldIdx + 1, otherIdx);
                                                            }
                                                        }
                                                    }
                                                }
                                            } else {
                                                // Lines without an index share a single row with Idx
                                                // -1, overwritten by each new such line instead of
                                                // piling up.
                                                var unknownConsoleTextInfo = listBox.Items.Cast<ConsoleTextInfo>().Where(x => x.Idx == -1).FirstOrDefault();
                                                if (unknownConsoleTextInfo == null || string.IsNullOrEmpty(unknownConsoleTextInfo.Text)) {
                                                    listBox.Items.Add(new ConsoleTextInfo(-1, line));
                                                } else {
                                                    int unknownIdx = listBox.Items.IndexOf(unknownConsoleTextInfo);
                                                    listBox.Items[unknownIdx] = new ConsoleTextInfo(-1, line);
                                                }
                                            }
                                        }
                                    } catch {
                                    }
                                    while (listBox.Items.Count > 50000) {
                                        listBox.Items.RemoveAt(0);
                                    }
                                    // Watch mode clears output whatever openControl is.
                                    output.Clear();
                                }
                            }
                        });
                    }
                    newOutput = false;
                }
            }
            /// <summary>
            /// Reports UTF-8 as the writer's encoding; characters arrive already decoded in
            /// Write(char), so this value does not change how they are buffered.
            /// </summary>
            public override Encoding Encoding {
                get {
                    return System.Text.Encoding.UTF8;
                }
            }
        }

        /// <summary>
        /// Writes one tagged line to Console: marker, watchIdx, "&gt;&gt;&gt;&gt;", then "
        /// [yyyy-MM-dd HH:mm:ss.ffff]: " and the text. A null string writes nothing, and any
        /// exception from the console write is swallowed. Lines with watchIdx 0 are still tagged,
        /// so they appear under index 0 in watch mode.
        /// </summary>
        public static void trace(this string str, int watchIdx = 0) {
            if (str == null)
                return;
            try {
                Console.WriteLine(string.Format("{0}{1}>>>> [{2}]: {3}", splitFlag, watchIdx, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), str));
            } catch {
            }
        }
        /// <summary>
        /// Routes through trace(int, string, params object[]), giving output such as "x: 1, y: 2"
        /// under watchIdx.
        /// </summary>
        public static void trace(this System.Windows.Point point, int watchIdx = 0) {
            trace(watchIdx, "x: {0}, y: {1}", point.X, point.Y);
        }
        public static void trace(this System.Windows.Size size, int watchIdx = 0) {
            trace(watchIdx, "宽: {0}, 高: {1}", size.Width, size.Height);
        }
        public static void trace(this System.Windows.Rect rect, int watchIdx = 0) {
            trace(watchIdx, "x: {0}, y: {1}, 宽: {2}, 高: {3}", rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Formats first, then hands the result to trace(string, int).
        /// </summary>
        public static void trace(int watchIdx, string format, params object[] args) {
            trace(string.Format(format, args), watchIdx);
        }
        /// <summary>
        /// Always uses watch index 0. A call with exactly one int argument, such as trace("n={0}",
        /// 5), binds to trace(string, int) instead, so 5 becomes the watch index and the format is
        /// printed unfilled.
        /// </summary>
        public static void trace(string format, params object[] args) {
            trace(string.Format(format, args), 0);
        }

        public static void traceClear() {
        }
    }
}
