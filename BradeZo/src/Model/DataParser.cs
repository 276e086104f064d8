/*
 * Turns Newtonsoft JSON objects into trees of DataItem nodes and keeps a bounded history of those
 * trees in each parser, which is identified by name and direction. DataParserFactory finds or
 * creates the parser for an item, wraps each incoming JObject in a node named "Root", stores it
 * through AddRoot and then fills it with Parse, which hands arrays to ParseArray. FindCurrentValue
 * searches only the newest tree, while FindHistoryValue searches every stored tree. CommonPara is
 * a separate holder for a name, a value and a type.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeZo.Items;
using System.ComponentModel;

namespace BradeZo.Model
{
    /// <summary>
    /// One node of a parsed tree: object members and array elements become children, scalar members
    /// keep their text in Value, and Parent points toward the root.
    /// </summary>
    public class DataItem : IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Path { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Computed once in the constructor and not refreshed if Name or Parent change later.
        /// </summary>
        public string FullName { get; set; }
        public string Value { get; set; }
        public DateTime RecordTime { get; set; }
        public Type MaybeType { get; set; }
        public JToken FromJson { get; set; }
        public List<DataItem> Children { get; set; } = new List<DataItem>();
        public DataItem Parent { get; set; }
        public bool IsArray { get; set; }

        /// <summary>
        /// Collects names while walking Parent links to the root, then reverses them, so member b
        /// inside member a of a wrapped snapshot yields "Root.a.b".
        /// </summary>
        public string GetFullName()
        {
            var tmp = this;
            var path = new List<string>();
            while (true)
            {
                if (tmp == null) break;
                path.Add(tmp.Name);
                tmp = tmp.Parent;
            }
            path.Reverse();
            return string.Join(".", path);
        }


        public void AddChild(DataItem child)
        {
            Children.Add(child);
        }

        public DataItem(string name, DataItem parent, bool isArray = false, string value = null)
        {
            Name = name;
            Parent = parent;
            IsArray = isArray;
            if (value != null)
                Value = value;
            // Parent is assigned above first; otherwise the path would stop at this node. The
            // parent's Children list is not touched here, so callers add the node themselves.
            FullName = GetFullName();
            RecordTime = DateTime.Now;
        }
        /// <summary>
        /// Depth-first search in child order that matches either the short Name or the full dotted
        /// path. A matching node without a Value, such as an object or array node, returns null
        /// without searching its own children, and the caller's loop moves on to the next sibling.
        /// </summary>
        internal string FindCurValueInner(string name)
        {
            if (Name == name || FullName == name)
            {
                if (Value != null) return Value;
                else return null;
            }
            else
            {
                foreach (var child in Children)
                {
                    var found = child.FindCurValueInner(name);
                    if (found != null)
                        return found;
                }
                return null;
            }
        }


        public void Dispose()
        {
            foreach (var child in Children) child.Dispose();
        }
    }
    public class DataParser : IDisposable
    {
        public enum DataDirection
        {
            Send,
            Receive
        }

        public string Name { get; set; }

        /// <summary>
        /// Searches only the newest snapshot and returns null when none is stored or the name is
        /// absent from it.
        /// </summary>
        public string FindCurrentValue(string name)
        {
            if (Roots?.Count == 0) return null;
            var valueOfLast = Roots.LastOrDefault()?.FindCurValueInner(name);
            return valueOfLast;
        }
        /// <summary>
        /// Gives one entry per stored snapshot, newest first after the reverse, with null where a
        /// snapshot lacks the name; three snapshots give three entries.
        /// </summary>
        public string [] FindHistoryValue(string name)
        {
            if (Roots?.Count == 0) return null;
            var valueOfAll = new List<string>();
            foreach (var root in Roots)
            {
                var found = root.FindCurValueInner(name);
                valueOfAll.Add(found);
            }
            valueOfAll.Reverse();
            return valueOfAll.ToArray();
        }

        public DataDirection Direction { get; set; }

        public int MaxRecordCount { get; set; } = 16;

        public Global.SafeList<DataItem> Roots { get; set; } = new Global.SafeList<DataItem>();
        public DataParser(string name, DataDirection direction)
        {
            Name = name;
            Direction = direction;
        }

        public void Dispose()
        {
            foreach(var root in Roots)
                root.Dispose();
        }
        /// <summary>
        /// Once the count exceeds the limit the oldest snapshot is dropped, so with the default of
        /// 16 the seventeenth root evicts the first. Only one root is removed per call, so lowering
        /// MaxRecordCount shrinks the list gradually.
        /// </summary>
        public void AddRoot(DataItem dataItem)
        {
            Roots.Add(dataItem);
            if (Roots.Count > MaxRecordCount)
            {
                var first = Roots.FirstOrDefault();
                Roots.Remove(first);
            }
        }
        /// <summary>
        /// Object elements become children named like "items[0]" and are parsed by Parse. A nested
        /// array gets an indexed child, and the recursive call adds another node with the same
        /// indexed name beneath it. Scalar elements go under parent with the array's plain name, so
        /// a lookup by that name passes the value-less array node and returns the first scalar.
        /// </summary>
        internal void ParseArray(string name, JArray parentJArr, DataItem parent = null)
        {
            // Any exception, including a null parent at AddChild, silently abandons the rest of
            // the array and keeps the nodes already added.
            try
            {
                var array = new DataItem(name, parent, isArray: true);
                parent.AddChild(array);

                int cnt = 0;
                foreach (var item in parentJArr)
                {
                    if (item is JObject subJsonObj)
                    {
                        var child = new DataItem(string.Format("{0}[{1}]", name, cnt), array);
                        child.FromJson = subJsonObj;
                        array.AddChild(child);
                        this.Parse(subJsonObj, child);
                    }
                    else if (item is JArray subJsonArr)
                    {
                        var child = new DataItem(string.Format("{0}[{1}]", name, cnt), array, isArray: true);
                        child.FromJson = subJsonArr;
                        array.AddChild(child);
                        this.ParseArray(string.Format("{0}[{1}]", name, cnt), subJsonArr, child);
                    }
                    else
                    {
                        var value = item.ToString();
                        var child = new DataItem(name, parent, value: value);
                        parent.AddChild(child);
                    }
                    // Scalars are counted too, so indices match positions in the JSON array.
                    cnt++;
                }
            }
            catch { }
        }

        /// <summary>
        /// Visits members in order and stores any non-container token as text from ToString. parent
        /// must not be null; otherwise the first AddChild throws and the empty catch leaves nothing
        /// parsed.
        /// </summary>
        public void Parse(JObject parentJObj, DataItem parent = null)
        {
            try
            {
                foreach (var item in parentJObj)
                {
                    var key = item.Key;
                    var val = item.Value;
                    if (val is JObject subJsonObj)
                    {
                        var child = new DataItem(key, parent);
                        child.FromJson = subJsonObj;
                        parent.AddChild(child);
                        this.Parse(subJsonObj, child);
                    }
                    else if (val is JArray subJsonArr)
                    {
                        this.ParseArray(key, subJsonArr, parent);
                    }
                    else
                    {
                        var value = val.ToString();
                        var child = new DataItem(key, parent, value: value);
                        parent.AddChild(child);
                    }
                }
            }
            catch { }
        }
    }

    public static class DataParserHelper
    {
        /// <summary>
        /// A chainable form that accepts null. Member-call syntax on a DataItem binds to the
        /// instance AddChild, so this version is reached only through an explicit
        /// DataParserHelper.AddChild call.
        /// </summary>
        public static DataItem AddChild(this DataItem self, DataItem child)
        {
            if (self == null) return null;
            if (child == null) return self;

            self.AddChild(child);
            return self;
        }
        /// <summary>
        /// Returns null without touching item when fromJson is null. Otherwise it reuses the first
        /// parser matching both name and direction, or creates and registers one. The root is added
        /// to Roots before parsing, so it is visible there while its children are filled in.
        /// </summary>
        public static DataParser DataParserFactory(this IItem item, string name, DataParser.DataDirection direction, JObject fromJson = null)
        {
            if (fromJson == null) return null;
            var parser = item.DataParsers.FirstOrDefault(x => x.Name == name && x.Direction == direction);
            if (parser == null)
            {
                var newParser = new DataParser(name, direction);
                item.DataParsers.Add(newParser);
                parser = newParser;

                if (fromJson != null)
                {
                    var encapsulatedJObj = new DataItem("Root", null) { FromJson = fromJson };
                    newParser.AddRoot(encapsulatedJObj);
                    newParser.Parse(fromJson, encapsulatedJObj);
                }
            }
            else
            {
                if (fromJson != null)
                {
                    var encapsulatedJObj = new DataItem("Root", null) { FromJson = fromJson };
                    parser.AddRoot(encapsulatedJObj);
                    parser.Parse(fromJson, encapsulatedJObj);
                }
            }
            return parser;
        }

        /// <summary>
        /// Applies the same snapshot step to a parser already in hand; a null parser gives null and
        /// a null JSON leaves the parser unchanged.
        /// </summary>
        public static DataParser AddJson(this DataParser parser, JObject fromJson)
        {
            if (parser == null) return null;
            if (fromJson == null) return parser;

            var encapsulatedJObj = new DataItem("Root", null) { FromJson = fromJson };
            parser.AddRoot(encapsulatedJObj);
            parser.Parse(fromJson, encapsulatedJObj);
            return parser;
        }
    }
    public class CommonPara
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public Type Type { get; set; }

        public CommonPara(string name, object value, Type type)
        {
            Name = name;
            Value = value;
            Type = type;
        }
        /// <summary>
        /// The Type is taken from the value's runtime type, so a null value gives a null Type.
        /// </summary>
        public CommonPara(string name, object value) 
        {
            Name = name;
            Value = value;
            Type = value?.GetType();
        }
        public CommonPara(string name, Type type)
        {
            Name = name;
            Type = type;
        }
    }
}
