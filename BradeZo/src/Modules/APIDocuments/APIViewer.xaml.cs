/*
 * Shows the program's public API as a tree in a browsing window. RefreshTree turns APIGlobal's
 * type list into namespace, enum, type and member nodes, leaving out anything marked with
 * NotAPIAttribute or whose full name is stored in a local SQLite table. Selecting a node runs
 * Refresh, which rebuilds the right-hand panel from reflection data and from XML documentation
 * entries found through CodeAnalysis_Parser, then posts the node's name to a web service and
 * appends any code samples it returns. A background loop polls the search combo box with a
 * debounce and fills its drop-down from the flat Items list. NavigateHistory records visited nodes
 * for Prev and Next. Window_Loaded must run before the rest: it opens the database, calls
 * APIGlobal.Instance.Init, starts the search loop, builds the tree and then selects the node named
 * by TagString.
 */
using MySqlX.XDevAPI;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Modules.APIDocuments.Viewer;
using BradeZo.Modules.Database;
using BradeZo.Modules.Database.DB;
using BradeZo.Modules.ScriptEditor;
using BradeZo.PublicAPI;
using BradeZo.UControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace BradeZo.Modules.APIDocuments
{
    public partial class APIViewer : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Back/forward list of visited nodes with a cursor, held in one static instance that every
        /// APIViewer shares. Index -1 means nothing has been visited; otherwise it points at the
        /// entry currently shown, and Prev and Next only move it.
        /// </summary>
        public class NavigateHistory
        {
            static NavigateHistory instance = new NavigateHistory();
            public static NavigateHistory Instance => instance;

            public List<HistoryItem> History { get; set; } = new List<HistoryItem>();
            public int Index { get; set; } = -1;

            /// <summary>
            /// Appends a visit at the cursor. Refresh calls this for every selected type, enum,
            /// interface, method, property or event, so repeated and back/forward selections both
            /// arrive here.
            /// </summary>
            public void Add(string name, object obj, APIInfoItemContainer item)
            {
                // The comparison uses the entry under the cursor, not the newest one. After Prev,
                // re-selecting the node Prev moved to matches here and returns early, so the
                // entries ahead of the cursor survive.
                var last = Index >= 0 && Index <= History.Count - 1 ? History[Index] : History.LastOrDefault();
                // Name and Object must both match. The Object check is by reference, so two
                // reflection objects that are not the same instance count as different visits.
                if (last != null && last.Name == name && last.Object == obj)
                    return;

                // A new visit made while the cursor is behind the end drops everything ahead of
                // it, as a browser does. With History [A,B,C] and Index 1, adding D removes C,
                // leaving [A,B,D] with Index 2.
                if (Index != History.Count - 1)
                {
                    if (Index + 1 < History.Count)
                        History.RemoveRange(Index + 1, History.Count - (Index + 1));
                }
                History.Add(new HistoryItem() { Name = name, Object = obj, Item = item });
                Index = History.Count - 1;
            }
            /// <summary>
            /// Moves the cursor back by one and re-selects that entry's tree node. At Index 0 or -1
            /// nothing happens.
            /// </summary>
            public void Prev()
            {
                if (Index > 0)
                {
                    Index--;
                    var item = History[Index];
                    APIInfoItemContainer obj = item.Item;
                    // Selection goes through the window stored in APIGlobal.Instance.CurrentWin,
                    // which is the APIViewer constructed most recently.
                    SelectTreeItem(APIGlobal.Instance.CurrentWin.TV_Items, obj);
                }
            }
            /// <summary>
            /// Mirror of Prev. It does nothing once the cursor is on the last entry.
            /// </summary>
            public void Next()
            {
                if (Index < History.Count - 1)
                {
                    Index++;
                    var item = History[Index];
                    APIInfoItemContainer obj = item.Item;
                    SelectTreeItem(APIGlobal.Instance.CurrentWin.TV_Items, obj);
                }
            }
        }

        /// <summary>
        /// One history entry. Name is the dotted full name used for the duplicate check, Object is
        /// the reflection object, and Item is the tree node that Prev and Next select again.
        /// ToString gives the name for display.
        /// </summary>
        public class HistoryItem
        {
            public string Name { get; set; }
            public object Object { get; set; }
            public APIInfoItemContainer Item { get; set; }
            public override string ToString()
            {
                return $"{Name}";
            }
        }

        /// <summary>
        /// Root namespace nodes. RefreshTree fills this and sets it as TV_Items.ItemsSource, and
        /// every type and member hangs below these nodes through Members.
        /// </summary>
        public SafeListObserverable<APIInfoItemContainer> InfoCollection { get; set; } = new SafeListObserverable<APIInfoItemContainer>();
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given. The
        /// event is raised only if something has subscribed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Dotted full name of a type to select once the tree's containers exist (see the end of
        /// Window_Loaded). An empty string means no selection, because SelectTreeItem ignores "".
        /// </summary>
        public string TagString { get; set; } = "";

        /// <summary>
        /// The combo box text-changed handler is kept in a field so that the search loop can remove
        /// and re-add this same delegate while it writes into the editor.
        /// </summary>
        System.Windows.RoutedEventHandler textChanged = null;
        /// <summary>
        /// Path of nodes from a root namespace down to the target node. SelectTreeItem sets it, and
        /// it is bound one-way onto the tree's selection in Window_Loaded.
        /// </summary>
        private List<APIInfoItemContainer> selectedItem = null;
        /// <summary>
        /// The node the tree reports as selected. Refresh renders it, and NoShow_Click and
        /// HotTag_Click store its FullName.
        /// </summary>
        private APIInfoItemContainer selecttedItem = null;
        /// <summary>
        /// SearchText is the latest combo box text, written by the text-changed handler.
        /// SearchTextPrev is the text the search loop last searched, so the same text is not
        /// searched twice.
        /// </summary>
        public string SearchText { get; set; } = "";
        public string SearchTextPrev { get; set; } = "";
        /// <summary>
        /// Controls the search polling loop that Window_Loaded starts. Window_Unloaded cancels it.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = null;
        Task SrearhTask = null;
        /// <summary>
        /// Flat list of every node RefreshTree kept, in the order it was built. Focus and the
        /// search loop scan it by substring.
        /// </summary>
        List<APIInfoItemContainer> Items { get; set; } = new List<APIInfoItemContainer>();
        /// <summary>
        /// Full names read from the HotTag table. A node whose FullName is in this list gets
        /// HotFlag set.
        /// </summary>
        List<string> Hots { get; set; } = new List<string>();

        /// <summary>
        /// Seven fixed categories. Window_Loaded uses them as the source of LV_Types and, by name,
        /// of MCB_Classifies.
        /// </summary>
        public List<Classify> Classifies { get; set; } = new List<Classify>()
        {
            new Classify("Agv相关"),
            new Classify("站点相关"),
            new Classify("系统API"),
            new Classify("货物系统"),
            new Classify("通讯"),
            new Classify("流程控制"),
            new Classify("数据存储"),
        };

        /// <summary>
        /// Window bounds saved by Max before it fills the work area, used to restore the window on
        /// the next toggle.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;
        /// <summary>
        /// Null means Window_Loaded decides from the presence of an "ismanager" file. A value set
        /// before loading skips that check, including the hiding of the manager-only controls.
        /// </summary>
        public bool? isManager = null;


        /// <summary>
        /// SQLite store that holds the NotAPIs and HotTag tables. It is created in Window_Loaded
        /// and stays null if that setup throws.
        /// </summary>
        public DataCenter DataCenter { get; set; } = null;
        /// <summary>
        /// Registers this window as APIGlobal.Instance.CurrentWin. The static navigation methods
        /// and NavigateHistory reach the tree only through that reference.
        /// </summary>
        public APIViewer()
        {
            InitializeComponent();

            APIGlobal.Instance.CurrentWin = this;
        }
        public Action Exit { get; set; }
        public string FocusName { get; set; }
        /// <summary>
        /// Selects the first node in Items whose FullName contains FocusName, ignoring case. Items
        /// lists each namespace before its members, so a short FocusName can match a namespace node
        /// first. Any exception from the selection is swallowed.
        /// </summary>
        public void Focus()
        {
            var item = Items.Where(x => x.FullName.ToUpper().Contains(FocusName.ToUpper())).FirstOrDefault();
            if (item != null)
            {
                try
                {
                    SelectTreeItem(APIGlobal.Instance.CurrentWin.TV_Items, item);
                }
                catch { }
            }
        }

        /// <summary>
        /// Lets the owner react to closing through the Exit callback, which may be unset.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Exit?.Invoke();
        }

        private void TV_Items_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void TV_Items_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TV_Items_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void TV_Items_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Setting this raises PropertyChanged, which the one-way binding from Window_Loaded passes
        /// on to the tree's bindable selected item.
        /// </summary>
        public List<APIInfoItemContainer> SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public string GetTypeString(MemberTypes type)
        {
            string type1 = "";
            if (type == MemberTypes.Property) type1 = "P";
            else if (type == MemberTypes.Method) type1 = "M";
            if (type == MemberTypes.TypeInfo) type1 = "T";
            if (type == MemberTypes.Field) type1 = "F";
            if (type == MemberTypes.Event) type1 = "E";
            return "";
        }
        /// <summary>
        /// Finds the type node whose dotted full name equals tag, anywhere in the tree, and
        /// publishes the path to it as SelectedItem. An empty tag or a name with no match changes
        /// nothing.
        /// </summary>
        public static void SelectTreeItem(TreeView treeView, string tag)
        {
            if (tag != "")
            {
                List<APIInfoItemContainer> follow = new List<APIInfoItemContainer>();
                var rslt = SelectTreeItemInner(treeView.Items.Cast<APIInfoItemContainer>(), tag, follow);
                if (follow.Count != 0)
                {
                    // SelectTreeItemInner builds the path from the leaf outward, so it is reversed
                    // to run from root to leaf. For a type TypeA under namespace N, the list
                    // [TypeA, N] becomes [N, TypeA].
                    follow.Reverse();
                    APIGlobal.Instance.CurrentWin.SelectedItem = follow;
                    // Only the first element after reversal is checked, which is the outermost
                    // node. A history entry is added here only when that outermost node is itself
                    // a type.
                    if (follow.FirstOrDefault().Type == APIInfoItemTypeEnum.Type)
                    {
                        var t = follow.FirstOrDefault().Object as Type;
                        var fullName = t.FullName.Replace("+", ".");
                        NavigateHistory.Instance.Add(fullName, t, follow.FirstOrDefault());
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that matches nodes holding a Type whose FullName, with "+" turned
        /// into ".", equals tag. Each level is checked before any level below it. On a hit the
        /// match is appended to follow, and each ancestor appends itself while the recursion
        /// unwinds. Types with a null FullName never match.
        /// </summary>
        internal static APIInfoItemContainer SelectTreeItemInner(IEnumerable<APIInfoItemContainer> members, string tag, List<APIInfoItemContainer> follow)
        {
            var item = members.Where(x =>
            {
                if (x.Object is Type)
                {
                    Type t = x.Object as Type;
                    if (t.FullName != null)
                    {
                        // Reflection writes nested types as "Outer+Inner". Replacing "+" lets
                        // callers pass the C# form "Outer.Inner".
                        var fullName = t.FullName.Replace("+", ".");
                        if (fullName == tag)
                            return true;
                    }
                }
                return false;
            }).FirstOrDefault();
            if (item != null)
            {
                follow.Add(item);
                return item;
            }
            // No direct hit at this level, so each child's Members are searched in turn. The first
            // subtree that finds a match wins, and its parent is added to the path.
            foreach (var sub in members)
            {
                var inner = SelectTreeItemInner(sub.Members, tag, follow);
                if (inner != null)
                {
                    follow.Add(sub);
                    return inner;
                }
            }
            return null;

        }

        /// <summary>
        /// Same as the tag overload, but matches a known node instance. Prev, Next, Focus and the
        /// search button use this overload.
        /// </summary>
        public static void SelectTreeItem(TreeView treeView, APIInfoItemContainer item)
        {
            List<APIInfoItemContainer> follow = new List<APIInfoItemContainer>();
            var rslt = SelectTreeItemInner(treeView.Items.Cast<APIInfoItemContainer>(), item, follow);
            if (follow.Count != 0)
            {
                follow.Reverse();
                APIGlobal.Instance.CurrentWin.SelectedItem = follow;
                if (follow.FirstOrDefault().Type == APIInfoItemTypeEnum.Type)
                {
                    var t = follow.FirstOrDefault().Object as Type;
                    var fullName = t.FullName.Replace("+", ".");
                    NavigateHistory.Instance.Add(fullName, t, follow.FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// Reference-equality form of the tree search. The match and its ancestors are appended to
        /// follow from the leaf outward, as in the tag version.
        /// </summary>
        internal static APIInfoItemContainer SelectTreeItemInner(IEnumerable<APIInfoItemContainer> members, APIInfoItemContainer item, List<APIInfoItemContainer> follow)
        {
            var _item = members.Where(x =>
            {
                if (x == item)
                    return true;
                return false;
            }).FirstOrDefault();
            if (_item != null)
            {
                follow.Add(_item);
                return _item;
            }
            foreach (var sub in members)
            {
                var inner = SelectTreeItemInner(sub.Members, item, follow);
                if (inner != null)
                {
                    follow.Add(sub);
                    return inner;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the tree node for a reflection Type, using the tree of the current window.
        /// </summary>
        public static void NavigateToType(Type type)
        {
            if (type.FullName != null)
            {

                var fullName = type.FullName.Replace("+", ".");
                // Generic instantiations carry their arguments in brackets. For example,
                // "System.Collections.Generic.List`1[[System.Int32, ...]]" is cut to
                // "System.Collections.Generic.List`1" so that it matches the node of the generic
                // definition.
                if (fullName.Contains("["))
                    fullName = fullName.Substring(0, fullName.IndexOf("["));
                    
                SelectTreeItem(APIGlobal.Instance.CurrentWin.TV_Items, fullName);
            }
            else
            {
                // When FullName is null, the name is rebuilt from Namespace and Name, and nesting
                // is not included.
                var fullName = type.Namespace + "." + type.Name;
                SelectTreeItem(APIGlobal.Instance.CurrentWin.TV_Items, fullName);
            }
        }

        /// <summary>
        /// Every tree selection change re-renders the detail panel for the newly selected node.
        /// </summary>
        private void TV_Items_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            selecttedItem = TV_Items.SelectedItem as APIInfoItemContainer;
            Refresh();
        }

        /// <summary>
        /// Rebuilds the detail panel for selecttedItem. A name header and a comment viewer always
        /// come first, then a viewer chosen by node kind, and finally any samples returned by the
        /// server. With nothing selected the panel keeps only the two empty viewers.
        /// </summary>
        public void Refresh()
        {
            // Clearing first means the panel shows only the current node. The sample callback
            // checks for this NameViewer later to detect that a newer Refresh has replaced it.
            SP_Contaniner.Children.Clear();
            NameViewer nv = new NameViewer();
            CommentViewer cv = new CommentViewer();
            SP_Contaniner.Children.Add(nv);
            SP_Contaniner.Children.Add(cv);

            if (selecttedItem != null)
            {
                object obj = selecttedItem.Object;
                // The namespace case is a separate if. Only the header is filled, and the else-if
                // chain below is still evaluated but matches none of its branches.
                if (selecttedItem.Type == APIInfoItemTypeEnum.NameSpace)
                {
                    nv.Name = (selecttedItem.Object as string) + " " + "命名空间";
                    nv.Namespace = "";
                    nv.Refresh();
                }
                if (selecttedItem.Type == APIInfoItemTypeEnum.Type)
                {
                    Type t = selecttedItem.Object as Type;
                    nv.Name = t.Name + " " + "类型";
                    nv.Namespace = "命名空间：" + t.Namespace;
                    nv.Refresh();

                    // XML documentation ids for types take the form "T:Namespace.Outer.Inner". The
                    // matching elements are collected from the loaded document, and Match keeps
                    // only the exact id.
                    List<XElement> eleList = new List<XElement>();
                    var fullName = t.FullName.Replace("+", ".");
                    string fullKey = $"T:{fullName}";
                    CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, fullKey);
                    var markers = Match(eleList, fullKey);

                    TypeViewer tv = new TypeViewer();
                    tv.Type = t;
                    tv.XMLInfo = markers;
                    SP_Contaniner.Children.Add(tv);
                    tv.Refresh();

                    // With no exact documentation entry the comment is set to an empty string so
                    // that the viewer still refreshes.
                    if (markers != null)
                    {
                        cv.Comment = markers.Summary;
                        cv.Refresh();
                    }
                    else
                    {
                        cv.Comment = "";
                        cv.Refresh();
                    }

                    NavigateHistory.Instance.Add(fullName, t, selecttedItem);
                }
                else if (selecttedItem.Type == APIInfoItemTypeEnum.Enum)
                {
                    Type t = selecttedItem.Object as Type;
                    nv.Name = t.Name + " " + "枚举";
                    string declareNamesapce = "";
                    // For a nested enum the relation line shows the declaring type. Enum Color
                    // inside Ns.Car shows "Ns.Car.Color"; a top-level enum shows Namespace.Name
                    // instead.
                    if (!string.IsNullOrEmpty(t.DeclaringType?.FullName))
                    {
                        declareNamesapce = t.DeclaringType?.FullName.Replace("+", ".");
                    }
                    nv.Namespace = "命名空间：" + t.Namespace + (declareNamesapce == "" ? "    定义关系：" + t.Namespace + "." + t.Name : "    定义关系：" + declareNamesapce + "." + t.Name);
                    nv.Refresh();

                    FieldsViewer fv = new FieldsViewer();
                    SP_Contaniner.Children.Add(fv);

                    List<XElement> eleList = new List<XElement>();
                    // The key is GetTypeString's prefix, a colon and the dotted full name, falling
                    // back to the bare Name when FullName is null.
                    var fullName = t.FullName == null ? t.Name : t.FullName.Replace("+", ".");
                    string fKey = $"{GetTypeString(t.MemberType)}:{fullName}";
                    CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, fKey);
                    List<(string fName, int fValue, string fComment)> infoMapping = new List<(string fName, int fValue, string fComment)>();
                    // Skip(1) drops the first field that GetFields returns. For an enum, GetFields
                    // also returns the public instance backing field value__ alongside the named
                    // constants.
                    var ENUMs = t.GetFields().Skip(1);
                    if (eleList.Count > 0)
                    {
                        // The first element found is read as the enum's own entry for the summary.
                        // The remaining elements are taken as its members, each turned into name,
                        // numeric value and summary.
                        var molecule = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(eleList.FirstOrDefault().ToString()); // summary
                        cv.Comment = molecule.Summary;
                        cv.Refresh();
                        foreach (var ele in eleList.Skip(1))
                        {
                            var mxi = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(ele.ToString());

                            var enumInfo = ENUMs.Where(x => x.Name == mxi.SingleName).FirstOrDefault();
                            // The value comes from parsing the member name against the enum type
                            // and casting the result to int.
                            int value = (int)Enum.Parse(t, mxi.SingleName);
                            infoMapping.Add((mxi.SingleName, value, mxi.Summary));
                        }
                    }
                    else
                    {
                        cv.Comment = "";
                        cv.Refresh();
                        foreach (var enumInfo in ENUMs)
                        {
                            int value = (int)Enum.Parse(t, enumInfo.Name);
                            infoMapping.Add((enumInfo.Name, value, ""));
                        }
                    }

                    fv.FieldsInfo = infoMapping;
                    fv.Title = "枚举值";
                    fv.Refresh();

                    NavigateHistory.Instance.Add(t.FullName.Replace("+", "."), t, selecttedItem);
                }
                else if (selecttedItem.Type == APIInfoItemTypeEnum.Function)
                {
                    // Method documentation comes from MethodDeclareViewer.GetMethodXML. When it
                    // returns null, the comment viewer keeps its fresh, unset state.
                    MethodInfo mi = selecttedItem.Object as MethodInfo;

                    var marker = MethodDeclareViewer.GetMethodXML(mi);

                    nv.Name = mi.Name + " " + "方法";
                    nv.Namespace = "命名空间：" + mi.ReflectedType?.Namespace;
                    nv.Refresh();

                    MethodDeclareViewer md = new MethodDeclareViewer();
                    md.MethodInfo = mi;
                    if (marker != null)
                    {
                        cv.Comment = marker.Summary;
                        cv.Refresh();
                    }
                    SP_Contaniner.Children.Add(md);
                    md.Refresh();
                    // The history name joins ReflectedType's dotted full name and the method name.
                    // If ReflectedType is null, only the method name is used.
                    NavigateHistory.Instance.Add(mi.ReflectedType == null ? mi.Name : mi.ReflectedType.FullName.Replace("+", ".") + mi.Name, mi, selecttedItem);
                }
                else if (selecttedItem.Type == APIInfoItemTypeEnum.Interface)
                {
                    Type t = selecttedItem.Object as Type;
                    nv.Name = t.Name + " " + "接口";
                    nv.Namespace = "命名空间：" + t.Namespace;
                    nv.Refresh();

                    List<XElement> eleList = new List<XElement>();
                    // Interfaces with a null FullName, such as some generic ones, fall back to
                    // Namespace plus Name for the "T:" key.
                    var fullName = t.FullName == null ? t.Namespace + "." + t.Name : t.FullName.Replace("+", ".");
                    string fullKey = $"T:{fullName}";
                    CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, fullKey);
                    var markers = Match(eleList, fullKey);

                    InterfaceViewer tv = new InterfaceViewer();
                    tv.Type = t;
                    tv.XMLInfo = markers;

                    SP_Contaniner.Children.Add(tv);
                    tv.Refresh();

                    if (markers != null)
                    {
                        cv.Comment = markers.Summary;
                        cv.Refresh();
                    }
                    else
                    {
                        cv.Comment = "";
                        cv.Refresh();
                    }

                    NavigateHistory.Instance.Add(fullName, t, selecttedItem);
                }
                else if (selecttedItem.Type == APIInfoItemTypeEnum.Property)
                {
                    // Property documentation may live under the declaring type, the property type
                    // or an implemented interface. GetPropertyXML tries each of these in turn.
                    PropertyInfo mi = selecttedItem.Object as PropertyInfo;

                    var marker = GetPropertyXML(mi);

                    nv.Name = mi.Name + " " + "属性";
                    nv.Namespace = "命名空间：" + mi.ReflectedType?.Namespace;
                    nv.Refresh();

                    PropertyTypeViewer md = new PropertyTypeViewer();
                    md.PropertyInfo = mi;
                    if (marker != null)
                    {
                        cv.Comment = marker.Summary;
                        cv.Refresh();
                    }
                    SP_Contaniner.Children.Add(md);
                    md.Refresh();
                    NavigateHistory.Instance.Add(mi.ReflectedType == null ? mi.Name : mi.ReflectedType.FullName.Replace("+", ".") + mi.Name, mi, selecttedItem);
                }
                else if (selecttedItem.Type == APIInfoItemTypeEnum.Event)
                {
                    // Events use the same fallback search, through GetEventXML.
                    EventInfo mi = selecttedItem.Object as EventInfo;
                    var marker = GetEventXML(mi);

                    nv.Name = mi.Name + " " + "事件";
                    nv.Namespace = "命名空间：" + mi.ReflectedType?.Namespace;
                    nv.Refresh();

                    EventTypeViewer md = new EventTypeViewer();
                    md.EventInfo = mi;
                    if (marker != null)
                    {
                        cv.Comment = marker.Summary;
                        cv.Refresh();
                    }
                    SP_Contaniner.Children.Add(md);
                    md.Refresh();
                    NavigateHistory.Instance.Add(mi.ReflectedType == null ? mi.Name : mi.ReflectedType.FullName.Replace("+", ".") + mi.Name, mi, selecttedItem);
                }

                // After the panel is built, the node's FullName is URL-encoded with UTF-8, wrapped
                // in a JSON object and posted to request stored samples for it.
                JObject jsonRoot = new JObject();
                jsonRoot.Add("FullName", HttpUtility.UrlEncode(selecttedItem.FullName, System.Text.Encoding.UTF8));
                var dataStrings = Newtonsoft.Json.JsonConvert.SerializeObject(jsonRoot, Newtonsoft.Json.Formatting.Indented);

                HttpTool.ajax(new AJAX()
                {
                    type = "POST",
                    url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.vendor.example") + "/webcommu/apidata.php?fn=APIGetSamples&XDEBUG_SESSION_START=13988",
                    contentType = "application/json",
                    data = dataStrings,
                    successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {
                        // The response must carry a boolean "result". When it is true, "data" is
                        // read as an array of samples, each with content1, content2, code, title
                        // and id.
                        var responseJobj = JObject.Parse(responseStr);
                        var result = responseJobj["result"].ToObject<bool>();
                        if (result)
                        {
                            // The callback is marshalled onto the UI thread because it creates
                            // controls and changes SP_Contaniner.
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                var arrays = responseJobj["data"] as JArray;
                                // If the panel no longer contains this call's NameViewer, a later
                                // Refresh has taken over, so samples for the old node are dropped.
                                if (arrays.Count > 0 && SP_Contaniner.Children.Contains(nv))
                                {
                                    foreach (JToken token in arrays)
                                    {
                                        var sample = token as JObject;
                                        var view = new SamplesViewer();
                                        view.ParentFrm = this;
                                        view.Content1 = sample["content1"].ToString();
                                        view.Content2 = sample["content2"].ToString();
                                        view.Code = sample["code"].ToString();
                                        view.Name = sample["title"].ToString();
                                        view.ID = sample["id"].ToObject<int>();
                                        SP_Contaniner.Children.Add(view);
                                        view.Refresh();
                                    }
                                }
                            });
                        }
                        else
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                            });
                        }
                    },
                    errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Returns the parsed documentation whose Name equals name exactly. With wholeMatch false
        /// and no exact hit, it falls back to the first element in the list instead of returning
        /// null.
        /// </summary>
        public static CodeAnalysis_Parser.MemberXmlInfo Match(List<XElement> eleList, string name, bool wholeMatch = true)
        {
            foreach (var ele in eleList)
            {
                var markers = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(ele.ToString());
                if (markers.Name == name)
                    return markers;
            }
            // 泛型名称匹配不是完全匹配， 【常常】
            if (wholeMatch)
                return null;
            else
                return CodeAnalysis_Parser.GetWholeInfoFromXmlMember(eleList.FirstOrDefault().ToString());
        }
        /// <summary>
        /// 属性可能来自于继承的函数
        /// </summary>
        public static CodeAnalysis_Parser.MemberXmlInfo GetPropertyXML(PropertyInfo info)
        {
            // Tries three documentation ids in order: "P:" with the declaring type, then with the
            // property type, then with each interface of the declaring type. For example,
            // "P:Ns.Outer.Inner.Speed". Each attempt has its own try, so one that throws, for
            // instance on a null FullName, moves on to the next. eleList is not cleared, so each
            // Match also rescans the elements found by earlier attempts.
            List<XElement> eleList = new List<XElement>();
            CodeAnalysis_Parser.MemberXmlInfo marker = null;
            try
            {
                bool parseSuccess = false;
                try
                {
                    CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, $"{"P"}:{info.DeclaringType.FullName.Replace("+", ".") + "." + info.Name}");
                    if (eleList.Count > 0)
                    {
                        marker = Match(eleList, $"{"P"}:{info.DeclaringType.FullName.Replace("+", ".") + "." + info.Name}");
                        if (marker != null)
                            return marker;
                    }
                }
                catch { }
                try
                {
                    CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, $"{"P"}:{info.PropertyType.FullName.Replace("+", ".") + "." + info.Name}");
                    if (eleList.Count > 0)
                    {
                        marker = Match(eleList, $"{"P"}:{info.PropertyType.FullName.Replace("+", ".") + "." + info.Name}");
                        if (marker != null)
                            return marker;
                    }
                }
                catch { }
                try
                {
                    var _interfaces = info.DeclaringType.GetInterfaces();
                    foreach (var _interface in _interfaces)
                    {
                        CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, $"{"P"}:{_interface.FullName.Replace("+", ".") + "." + info.Name}");
                        if (eleList.Count > 0)
                        {
                            marker = Match(eleList, $"{"P"}:{_interface.FullName.Replace("+", ".") + "." + info.Name}");
                            if (marker != null)
                                return marker;
                        }
                    }
                }
                catch { }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// 事件可能来自于继承的函数
        /// </summary>
        public static CodeAnalysis_Parser.MemberXmlInfo GetEventXML(EventInfo info)
        {
            // Event counterpart of GetPropertyXML. It uses the "E:" prefix and tries the declaring
            // type, the event handler type and then each interface.
            List<XElement> eleList = new List<XElement>();
            CodeAnalysis_Parser.MemberXmlInfo marker = null;
            try
            {
                bool parseSuccess = false;
                try
                {
                    CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, $"{"E"}:{info.DeclaringType.FullName.Replace("+", ".") + "." + info.Name}");
                    if (eleList.Count > 0)
                    {
                        marker = Match(eleList, $"{"E"}:{info.DeclaringType.FullName.Replace("+", ".") + "." + info.Name}");
                        if (marker != null)
                            return marker;
                    }
                }
                catch { }
                try
                {
                    CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, $"{"E"}:{info.EventHandlerType.FullName.Replace("+", ".") + "." + info.Name}");
                    if (eleList.Count > 0)
                    {
                        marker = Match(eleList, $"{"E"}:{info.EventHandlerType.FullName.Replace("+", ".") + "." + info.Name}");
                        if (marker != null)
                            return marker;
                    }
                }
                catch { }
                try
                {
                    var _interfaces = info.DeclaringType.GetInterfaces();
                    foreach (var _interface in _interfaces)
                    {
                        CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, $"{"E"}:{_interface.FullName.Replace("+", ".") + "." + info.Name}");
                        if (eleList.Count > 0)
                        {
                            marker = Match(eleList, $"{"E"}:{_interface.FullName.Replace("+", ".") + "." + info.Name}");
                            if (marker != null)
                                return marker;
                        }
                    }
                }
                catch { }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Finds the documentation for one constructor overload. ConstructorInfo.Name is ".ctor",
        /// and Substring(1) turns it into "ctor", so Ns.Car gives the key "M:Ns.Car.#ctor". Any
        /// exception returns null.
        /// </summary>
        public static CodeAnalysis_Parser.MemberXmlInfo GetConstructorXML(ConstructorInfo ctor)
        {
            try
            {
                List<XElement> eleList = new List<XElement>();
                CodeAnalysis_Parser.MemberXmlInfo marker = null;
                string fullName = "";
                if (ctor.DeclaringType.FullName != null)
                    fullName = ctor.DeclaringType.FullName.Replace("+", ".");
                else fullName = ctor.DeclaringType.Name;
                string fKey = $"{"M"}:{fullName}.#{ctor.Name.Substring(1)}";
                CodeAnalysis_Parser.SearchWholeElements(APIGlobal.Instance.XmlDoc.Root, eleList, fKey);
                if (eleList.Count > 0)
                {
                    var m = ctor as MethodBase;
                    // All entries found are parsed, and the overload whose documented parameter
                    // names, joined with commas, equal the constructor's own names is chosen. A
                    // constructor (int id, string name) needs "id,name". A parameterless one gives
                    // "" and matches an entry with no params.
                    var l = eleList.Select(x => CodeAnalysis_Parser.GetWholeInfoFromXmlMember(x.ToString())).ToList();
                    var lnames = l.Select(x => x.Param.Select(a => a.Name)).ToList();
                    string infoMapping = string.Join(",", m.GetParameters().Select(x => x.Name));
                    marker = l.Where(x => string.Join(",", x.Param.Select(a => a.Name)) == infoMapping).FirstOrDefault();
                    if (marker != null)
                        return marker;
                }
            }
            catch { }
            return null;
        }

        public DateTime SearchTextRecordTime { get; set; }
        /// <summary>
        /// Returns true, so the database filtering in RefreshTree depends only on QueryRes having
        /// been loaded.
        /// </summary>
        public bool CheckManager()
        {
            return true;
        }
        /// <summary>
        /// Snapshots of the NotAPIs and HotTag tables, each read once in Window_Loaded. Rows
        /// inserted later by NoShow_Click or HotTag_Click have no effect until the window is loaded
        /// again.
        /// </summary>
        QueryResult QueryRes { get; set; }
        QueryResult QueryResHotTag { get; set; }
        /// <summary>
        /// Hides the sample editor by giving grid row 2 zero height and collapsing CodeSubmit.
        /// </summary>
        public void HideCodeSubmit()
        {
            this.MainGrid.RowDefinitions[2].Height = new GridLength(0);
            CodeSubmit.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Startup sequence: bind the categories, decide manager mode, open the database and read
        /// both tables, initialise APIGlobal, start the search loop, build the tree, then wait for
        /// tree containers before binding the selection. The tables must be read before
        /// RefreshTree, because hot flags and hidden names come from them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LV_Types.ItemsSource = Classifies;
            MCB_Classifies.ItemsSource = Classifies.Select(x => x.Name).ToList();
            // Manager mode depends only on a file named "ismanager" in the application directory.
            // Without it, the hide, hot-tag, add-sample, sample-editor and category controls are
            // hidden.
            if (isManager == null)
            {
                if (File.Exists(Associate.GetApplicationDirectory() + "\\ismanager"))
                {
                    isManager = true;
                }
                else
                {
                    isManager = false;
                    NotShowBtn.Visibility = System.Windows.Visibility.Collapsed;
                    HotTagBtn.Visibility = System.Windows.Visibility.Collapsed;
                    AddSamples.Visibility = System.Windows.Visibility.Collapsed;
                    this.MainGrid.RowDefinitions[2].Height = new GridLength(0);
                    CodeSubmit.Visibility = System.Windows.Visibility.Collapsed;
                    MCB_Classifies.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            SamplesViewer.ParentFrm = this;
            

            try
            {
                // Opens a SQLite store named NotAPIsDB in the application directory. Any failure
                // in this block is swallowed, which leaves QueryRes null, so RefreshTree applies
                // no database filter, and leaves Hots empty.
                DataCenter = DataCenterHelper.DataCenterFactory<DBSqlite>("NotAPIsDB",
                    new Action<DBSqlite>(db =>
                    {
                        db.DbName = "NotAPIsDB";
                        db.SpecialFileDirectory = Associate.GetApplicationDirectory();
                    }));
                DTable notAPIsTable = new DTable("NotAPIs", "");
                notAPIsTable.AddField<int>("id", "", f =>
                    {
                        f.PRIMARY_KEY = true;
                        f.NOT_NULL = true;
                        f.AUTO_INCREMENT = true;
                    });
                notAPIsTable.AddField<String>("fullname", "禁用名称");
                // Both tables have an auto-increment integer primary key and a text fullname
                // column. CreateTable receives the SQLite statement built by DTableHelper from the
                // DTable definition.
                DataCenter.CreateTable("NotAPIs", DTableHelper.ToConstructorString(notAPIsTable, DataBaseTypeEnum.Sqlite));
                QueryRes = DataCenter.Query("NotAPIs");

                DTable hotTagTable = new DTable("HotTag", "");
                hotTagTable.AddField<int>("id", "", f =>
                    {
                        f.PRIMARY_KEY = true;
                        f.NOT_NULL = true;
                        f.AUTO_INCREMENT = true;
                    });
                hotTagTable.AddField<String>("fullname", "名称");
                DataCenter.CreateTable("HotTag", DTableHelper.ToConstructorString(hotTagTable, DataBaseTypeEnum.Sqlite));
                QueryResHotTag = DataCenter.Query("HotTag");
                // Keeps only the fullname column values from the HotTag rows.
                Hots = QueryResHotTag.SelectMany(x => x.DValues.Where(a => a.Name == "fullname").Select(b => b.Value.ToString())).ToList();
            }
            catch { }


            APIGlobal.Instance.Init();
            // Records the text and the time of each edit. The search loop uses the time to wait
            // until typing has paused.
            textChanged = new System.Windows.RoutedEventHandler((i, j) =>
            {
                var evt = j as System.Windows.Controls.TextChangedEventArgs;
                var comboxItem = i as System.Windows.Controls.ComboBox;
                SearchText = comboxItem.Text;
                SearchTextRecordTime = System.DateTime.Now;
            });
            // Cancels any earlier search loop before a new one starts, so that two loops never
            // poll the same combo box.
            if (SrearhTask != null)
            {
                cancellationTokenSource?.Cancel();
                SrearhTask = null;
                cancellationTokenSource = null;
            }
            cancellationTokenSource = new CancellationTokenSource();
            var searchToken = cancellationTokenSource.Token;
            // Polls every 200 ms until cancelled. It searches only when the text has at least 3
            // characters, differs from the last searched text, and was last edited more than 300
            // ms ago.
            SrearhTask = Task.Run(async () =>
            {
                while (!searchToken.IsCancellationRequested)
                {
                    if (!string.IsNullOrEmpty(SearchText) && SearchTextPrev != SearchText && SearchText.Length >= 3)
                    {
                        var node = SearchTextRecordTime;
                        // Duration makes the difference absolute. If "Agv" is typed at t=0, the
                        // poll at 200 ms skips it and the poll at about 400 ms runs the search.
                        if (node.Subtract(DateTime.Now).Duration().TotalMilliseconds > 300)
                        {
                            // search items
                            var searchs = new List<SearchItem>();
                            // Case-insensitive substring match against every node's FullName, run
                            // on the background thread.
                            foreach (var item in Items)
                            {
                                if (item.FullName.ToUpper().Contains(SearchText.ToUpper()))
                                    searchs.Add(new SearchItem() { Name = item.FullName, Object = item });
                            }
                            // Shorter names come first and equal lengths are sorted
                            // alphabetically, so "Ns.Agv" is listed before "Ns.AgvCar". Entries
                            // with a null Name sort first.
                            searchs = searchs.Distinct().OrderBy(x => x.Name?.Length).ThenBy(x=>x.Name).ToList();
                            try
                            {
                                // All combo box changes run on the UI thread. Exceptions from the
                                // dispatch are swallowed so the loop keeps running.
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    if (searchs.Count > 0)
                                    {
                                        // The handler is detached while ItemsSource and the editor
                                        // text are written, so that these writes do not update
                                        // SearchText or the timestamp and start another search.
                                        CB_Search.RemoveHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, textChanged);
                                        CB_Search.ItemsSource = searchs;
                                        CB_Search.IsDropDownOpen = true;

                                        // Setting ItemsSource can replace the typed text. The
                                        // template's PART_EditableTextBox gets the search text
                                        // back, with the caret moved to its end so typing can
                                        // continue.
                                        System.Windows.Controls.TextBox txtEditor = (System.Windows.Controls.TextBox)CB_Search.Template.FindName("PART_EditableTextBox", CB_Search);
                                        if (txtEditor != null)
                                        {
                                            txtEditor.Text = SearchText;
                                            txtEditor.CaretIndex = txtEditor.Text.Length;
                                        }

                                        CB_Search.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, textChanged);
                                    }
                                    else
                                    {
                                        CB_Search.ItemsSource = null;
                                        CB_Search.IsDropDownOpen = false;
                                    }

                                });
                            }
                            catch { }
                            // Set after the dispatch is queued, so the same text is not searched
                            // again until it changes.
                            SearchTextPrev = SearchText;
                        }
                    }
                    await Task.Delay(200);
                }
            }, cancellationTokenSource.Token);
            CB_Search.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, textChanged);

            // Switching virtualization off before filling the tree makes WPF create containers for
            // all nodes instead of only the visible ones.
            TV_Items.SetValue(System.Windows.Controls.VirtualizingStackPanel.IsVirtualizingProperty, false);
            RefreshTree();
            // Waits in 10 ms steps until the tree reports ContainersGenerated. Only then does it
            // bind SelectedItem to the tree and select TagString, both on the UI thread, and the
            // loop ends after that single pass.
            Task.Run(async () =>
            {
                while (true)
                {
                    if (TV_Items.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            TV_Items.SetBinding(BindableSelectedItem.SelectedItemProperty, new System.Windows.Data.Binding("SelectedItem")
                            {
                                Source = this,
                                Mode = System.Windows.Data.BindingMode.OneWay
                            });
                            SelectTreeItem(TV_Items, TagString);
                        });
                        break;
                    }
                    await Task.Delay(10);
                }
            });
        }

        /// <summary>
        /// Builds the tree and the flat Items list. For each namespace it adds enums sorted by
        /// name, then other types sorted by name. Each type gets its interfaces, properties,
        /// methods and events as child nodes. A node is left out if it carries NotAPIAttribute or
        /// if any column of any NotAPIs row equals its FullName.
        /// </summary>
        public void RefreshTree()
        {
            var nameSpaces = APIGlobal.Instance.APIInfos.GroupBy(x => x.Type.Namespace).OrderBy(x => x.GetType().Namespace.Length).ToList();
            foreach (var ns in nameSpaces)
            {
                APIInfoItemContainer infoItemContainer = new APIInfoItemContainer()

                {
                    Name = ns.Key,
                    Type = APIInfoItemTypeEnum.NameSpace,
                    Object = ns.Key,
                };

                // Each node is marked hot when its FullName appears among the HotTag names loaded
                // in Window_Loaded.
                infoItemContainer.HotFlag = Hots.Where(x => x == infoItemContainer.FullName).Any();

                // The filter compares every stored column value, not only fullname. A hidden
                // namespace is skipped together with all its members.
                if (CheckManager() && QueryRes != null)
                {
                    // filter by database
                    if (QueryRes.Where(x => x.DValues.Where(y => y.Value.ToString() == infoItemContainer.FullName).Any()).Any())
                        continue;
                }

                // A namespace that survives the filter goes into Items and InfoCollection even if
                // all its types are filtered out.
                Items.Add(infoItemContainer);
                infoItemContainer.Members = new SafeListObserverable<APIInfoItemContainer>();

                // Both lists scan all of APIInfos again for this namespace key, so the enum and
                // normal groups each come out sorted by type name.
                List<APIGlobal.APIInfo> enums = APIGlobal.Instance.APIInfos.Where(x => x.Type.Namespace == ns.Key && x.Type.IsEnum).OrderBy(x => x.Type.Name).ToList();
                List<APIGlobal.APIInfo> normals = APIGlobal.Instance.APIInfos.Where(x => x.Type.Namespace == ns.Key && x.Type.IsEnum == false).OrderBy(x => x.Type.Name).ToList();
                foreach (APIGlobal.APIInfo info in enums)
                {
                    NotAPIAttribute notAPI = Attribute.GetCustomAttribute(info.Type, typeof(NotAPIAttribute)) as NotAPIAttribute;
                    if (notAPI != null)
                        continue;
                    var enumMember = new APIInfoItemContainer()
                    {
                        Name = info?.Type.Name,
                        Type = APIInfoItemTypeEnum.Enum,
                        Object = info.Type
                    };
                    enumMember.HotFlag = Hots.Where(x => x == enumMember.FullName).Any();
                    if (CheckManager() && QueryRes != null)
                    {
                        // filter by database
                        if (QueryRes.Where(x => x.DValues.Where(y => y.Value.ToString() == enumMember.FullName).Any()).Any())
                            continue;
                    }
                    Items.Add(enumMember);
                    infoItemContainer.Members.Add(enumMember);
                }
                foreach (APIGlobal.APIInfo info in normals)
                {
                    NotAPIAttribute notAPI = Attribute.GetCustomAttribute(info.Type, typeof(NotAPIAttribute)) as NotAPIAttribute;
                    if (notAPI != null)
                        continue;

                    var typeMember = new APIInfoItemContainer()
                    {
                        Name = info?.Type.Name,
                        Type = APIInfoItemTypeEnum.Type,
                        Object = info.Type
                    };
                    typeMember.HotFlag = Hots.Where(x => x == typeMember.FullName).Any();

                    if (CheckManager() && QueryRes != null)
                    {
                        // filter by database
                        if (QueryRes.Where(x => x.DValues.Where(y => y.Value.ToString() == typeMember.FullName).Any()).Any())
                            continue;
                    }
                    Items.Add(typeMember);
                    infoItemContainer.Members.Add(typeMember);

                    // Special-name methods (property accessors, event add/remove, operators) are
                    // excluded, as is anything declared by FrameworkElement, by a type without a
                    // full name (an inherited generic base) or by a type whose full name contains
                    // "System.Windows". Sorting is by first character, then by length, so "Add",
                    // "Abort", "AddRange" come out in that order.
                    var methods = info.Type.GetMethods(BindingFlags.Public | BindingFlags.Instance | System.Reflection.BindingFlags.Static).Where(x => !x.IsSpecialName && x.DeclaringType.Name != "FrameworkElement" && x.DeclaringType.FullName != null && !x.DeclaringType.FullName.Contains("System.Windows")).OrderBy(x => x.Name[0]).ThenBy(x => x.Name.Length).ToList(); //"System.Windows" if need window dependency props
                    var props = info.Type.GetProperties(BindingFlags.Public | BindingFlags.Instance | System.Reflection.BindingFlags.Static).OrderBy(x => x.Name[0]).ThenBy(x => x.Name.Length);
                    var events = info.Type.GetEvents(BindingFlags.Public | BindingFlags.Instance | System.Reflection.BindingFlags.Static).OrderBy(x => x.Name[0]).ThenBy(x => x.Name.Length);

                    // Every interface the type implements is listed, including inherited ones. An
                    // interface marked NotAPI or stored in NotAPIs is skipped.
                    var mems = info.Type.GetInterfaces();
                    foreach (var _interface in mems)
                    {
                        NotAPIAttribute notAPIOf_interface = Attribute.GetCustomAttribute(_interface, typeof(NotAPIAttribute)) as NotAPIAttribute;
                        if (notAPIOf_interface != null)
                            continue;

                        var propertyMember = new APIInfoItemContainer()
                        {
                            Name = _interface.Name,
                            Type = APIInfoItemTypeEnum.Interface,
                            Object = _interface
                        };
                        propertyMember.HotFlag = Hots.Where(x => x == propertyMember.FullName).Any();
                        if (CheckManager() && QueryRes != null)
                        {
                            // filter by database
                            if (QueryRes.Where(x => x.DValues.Where(y => y.Value.ToString() == propertyMember.FullName).Any()).Any())
                                continue;
                        }
                        Items.Add(propertyMember);
                        typeMember.Members.Add(propertyMember);
                    }
                    foreach (var mi in props)
                    {
                        NotAPIAttribute notAPIOf_Prop = Attribute.GetCustomAttribute(mi, typeof(NotAPIAttribute)) as NotAPIAttribute;
                        if (notAPIOf_Prop != null)
                            continue;
                        var propertyMember = new APIInfoItemContainer()
                        {
                            Name = mi.Name,
                            Type = APIInfoItemTypeEnum.Property,
                            Object = mi
                        };
                        propertyMember.HotFlag = Hots.Where(x => x == propertyMember.FullName).Any();
                        if (CheckManager() && QueryRes != null)
                        {
                            // filter by database
                            if (QueryRes.Where(x => x.DValues.Where(y => y.Value.ToString() == propertyMember.FullName).Any()).Any())
                                continue;
                        }
                        Items.Add(propertyMember);
                        typeMember.Members.Add(propertyMember);
                    }
                    foreach (var mi in methods)
                    {
                        NotAPIAttribute notAPIOf_Method = Attribute.GetCustomAttribute(mi, typeof(NotAPIAttribute)) as NotAPIAttribute;
                        if (notAPIOf_Method != null)
                            continue;
                        var methodMember = new APIInfoItemContainer()
                        {
                            Name = mi.Name,
                            Type = APIInfoItemTypeEnum.Function,
                            Object = mi
                        };
                        methodMember.HotFlag = Hots.Where(x => x == methodMember.FullName).Any();
                        if (CheckManager() && QueryRes != null)
                        {
                            // filter by database
                            if (QueryRes.Where(x => x.DValues.Where(y => y.Value.ToString() == methodMember.FullName).Any()).Any())
                                continue;
                        }
                        Items.Add(methodMember);
                        typeMember.Members.Add(methodMember);
                    }
                    foreach (var mi in events)
                    {
                        NotAPIAttribute notAPIOf_Event = Attribute.GetCustomAttribute(mi, typeof(NotAPIAttribute)) as NotAPIAttribute;
                        if (notAPIOf_Event != null)
                            continue;
                        var eventdMember = new APIInfoItemContainer()
                        {
                            Name = mi.Name,
                            Type = APIInfoItemTypeEnum.Event,
                            Object = mi
                        };
                        eventdMember.HotFlag = Hots.Where(x => x == eventdMember.FullName).Any();
                        if (CheckManager() && QueryRes != null)
                        {
                            // filter by database
                            if (QueryRes.Where(x => x.DValues.Where(y => y.Value.ToString() == eventdMember.FullName).Any()).Any())
                                continue;
                        }
                        Items.Add(eventdMember);
                        typeMember.Members.Add(eventdMember);
                    }
                }
                // The total count is updated after each namespace, so at the end it shows the size
                // of Items.
                InfoCollection.Add(infoItemContainer);
                TBK_Total.Text = "总条目：" + Items.Count.ToString();
            }
            TV_Items.ItemsSource = InfoCollection;
        }


        /// <summary>
        /// Marking the event handled stops the combo box selection change from bubbling further.
        /// Navigation happens only through Btn_Search_Click.
        /// </summary>
        private void CB_Search_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Collects the same enums, types, interfaces, properties, methods and events that
        /// RefreshTree shows, without the NotAPI and database filters. It serialises each group to
        /// a JSON array and posts all of them, with Global.Instance.SN, in one request.
        /// </summary>
        private void GenerateAPIs_Click(object sender, RoutedEventArgs e)
        {
            List<Type> enumTypes = new List<Type>();
            List<Type> types = new List<Type>();
            List<Type> interfaces = new List<Type>();
            List<PropertyInfo> props = new List<PropertyInfo>();
            List<MethodInfo> methods = new List<MethodInfo>();
            List<EventInfo> events = new List<EventInfo>();

            var nameSpaces = APIGlobal.Instance.APIInfos.GroupBy(x => x.Type.Namespace).OrderBy(x => x.GetType().Namespace.Length).ToList();
            foreach (var ns in nameSpaces)
            {
                List<APIGlobal.APIInfo> enums = APIGlobal.Instance.APIInfos.Where(x => x.Type.Namespace == ns.Key && x.Type.IsEnum).OrderBy(x => x.Type.Name).ToList();
                List<APIGlobal.APIInfo> normals = APIGlobal.Instance.APIInfos.Where(x => x.Type.Namespace == ns.Key && x.Type.IsEnum == false).OrderBy(x => x.Type.Name).ToList();
                foreach (APIGlobal.APIInfo info in enums)
                {
                    enumTypes.Add(info.Type);
                }
                foreach (APIGlobal.APIInfo info in normals)
                {
                    types.Add(info.Type);
                    var methods1 = info.Type.GetMethods(BindingFlags.Public | BindingFlags.Instance | System.Reflection.BindingFlags.Static).Where(x => !x.IsSpecialName && x.DeclaringType.Name != "FrameworkElement" && x.DeclaringType.FullName != null && !x.DeclaringType.FullName.Contains("System.Windows")).OrderBy(x => x.Name[0]).ThenBy(x => x.Name.Length).ToList(); //"System.Windows" if need window dependency props
                    var props1 = info.Type.GetProperties(BindingFlags.Public | BindingFlags.Instance | System.Reflection.BindingFlags.Static).OrderBy(x => x.Name[0]).ThenBy(x => x.Name.Length);
                    var events1 = info.Type.GetEvents(BindingFlags.Public | BindingFlags.Instance | System.Reflection.BindingFlags.Static).OrderBy(x => x.Name[0]).ThenBy(x => x.Name.Length);

                    var mems = info.Type.GetInterfaces();
                    foreach (var _interface in mems)
                    {
                        // Interfaces are added once per implementing type, so one shared interface
                        // appears in the array several times.
                        interfaces.Add(_interface);
                    }
                    foreach (var mi in props1)
                    {
                        props.Add(mi);
                    }
                    foreach (var mi in methods1)
                    {
                        methods.Add(mi);
                    }
                    foreach (var mi in events1)
                    {
                        events.Add(mi);
                    }
                }
            }
            JArray enumsArr = new JArray();
            foreach (var item in enumTypes)
            {
                JObject o = new JObject();
                o.Add("name", item.Name);
                o.Add("fullname", item.FullName);
                o.Add("namespace", item.Namespace);
                o.Add("belongtype", item.DeclaringType?.FullName == null ? "" : item.DeclaringType?.FullName);
                enumsArr.Add(o);
            }
            JArray typeArr = new JArray();
            foreach (var item in types)
            {
                JObject o = new JObject();
                o.Add("name", item.Name);
                o.Add("fullname", item.FullName);
                o.Add("namespace", item.Namespace);
                o.Add("belongtype", item.DeclaringType?.FullName == null ? "" : item.DeclaringType?.FullName);
                typeArr.Add(o);
            }
            JArray interfaceArr = new JArray();
            foreach (var item in interfaces)
            {
                JObject o = new JObject();
                o.Add("name", item.Name);
                o.Add("fullname", item.FullName);
                o.Add("belongtype", item.DeclaringType?.FullName == null ? "" : item.DeclaringType?.FullName);
                interfaceArr.Add(o);
            }
            JArray propArr = new JArray();
            foreach (var item in props)
            {
                JObject o = new JObject();
                o.Add("name", item.Name);
                // Member full names use a colon between the declaring type and the member, as in
                // "Ns.Car:Speed", not the dotted form used in the tree.
                o.Add("fullname", item.DeclaringType?.FullName + ":" + item.Name);
                o.Add("belongtype", item.DeclaringType?.FullName == null ? "" : item.DeclaringType?.FullName);
                propArr.Add(o);
            }
            JArray methodArr = new JArray();
            foreach (var item in methods)
            {
                JObject o = new JObject();
                o.Add("name", item.Name);
                o.Add("fullname", item.DeclaringType?.FullName + ":" + item.Name);
                o.Add("belongtype", item.DeclaringType?.FullName == null ? "" : item.DeclaringType?.FullName);
                methodArr.Add(o);
            }
            JArray eventArr = new JArray();
            foreach (var item in events)
            {
                JObject o = new JObject();
                o.Add("name", item.Name);
                o.Add("fullname", item.DeclaringType?.FullName + ":" + item.Name);
                o.Add("belongtype", item.DeclaringType?.FullName == null ? "" : item.DeclaringType?.FullName);
                eventArr.Add(o);
            }



            // Each array is sent as its JSON text, URL-encoded with UTF-8, inside a string field
            // of the root object.
            JObject jsonRoot = new JObject();
            jsonRoot.Add("SN", BradeZo.Model.Global.Instance.SN);
            jsonRoot.Add("Enums", HttpUtility.UrlEncode(enumsArr.ToString(), System.Text.Encoding.UTF8));
            jsonRoot.Add("Types", HttpUtility.UrlEncode(typeArr.ToString(), System.Text.Encoding.UTF8));
            jsonRoot.Add("Interfaces", HttpUtility.UrlEncode(interfaceArr.ToString(), System.Text.Encoding.UTF8));
            jsonRoot.Add("Properties", HttpUtility.UrlEncode(propArr.ToString(), System.Text.Encoding.UTF8));
            jsonRoot.Add("Methods", HttpUtility.UrlEncode(methodArr.ToString(), System.Text.Encoding.UTF8));
            jsonRoot.Add("Events", HttpUtility.UrlEncode(eventArr.ToString(), System.Text.Encoding.UTF8));

            var dataStrings = Newtonsoft.Json.JsonConvert.SerializeObject(jsonRoot, Newtonsoft.Json.Formatting.Indented);

            HttpTool.ajax(new AJAX()
            {
                type = "POST",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://oa.vendor.example") + "/webcommu/apidata.php?fn=UploadAPIs&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = dataStrings,
                successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                {
                    var responseJobj = JObject.Parse(responseStr);
                    var result = responseJobj["result"].ToObject<bool>();
                    if (result)
                    {
                        // On a true "result" the server must also send "message". A confirmation
                        // box is shown on the UI thread.
                        string message = responseJobj["message"].ToString();
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            MessageBox.Show("设置成功！");
                        });
                    }
                    else
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                        });
                    }
                },
                errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                {
                }
            });
        }


        private void TB_Code_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {

        }

        private void TB_Code_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// True while the window is stretched over the work area by Max.
        /// </summary>
        public bool MaxFlag { get; set; }

        private void Min(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between filling SystemParameters.WorkArea and the bounds saved before.
        /// WindowState is set to Normal first so that the explicit Left, Top, Width and Height take
        /// effect.
        /// </summary>
        private void Max(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                this.Left = System.Windows.SystemParameters.WorkArea.Left;
                this.Top = System.Windows.SystemParameters.WorkArea.Top;
                this.Height = System.Windows.SystemParameters.WorkArea.Height;
                this.Width = System.Windows.SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // Saved bounds sitting exactly on the work area give 800x600 centred on the work
                // area's size. With a 1920x1040 work area that gives Left 560 and Top 220.
                // Otherwise the window goes back to the saved bounds.
                if (leftPrev == System.Windows.SystemParameters.WorkArea.Left &&
                    topPrev == System.Windows.SystemParameters.WorkArea.Top &&
                    heightPrev == System.Windows.SystemParameters.WorkArea.Height &&
                    widthPrev == System.Windows.SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = System.Windows.SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = System.Windows.SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                MaxFlag = false;
            }
        }
        /// <summary>
        /// DragMove returns only after the button is released. A MouseLeftButtonUp event is then
        /// raised by hand on the window, so that handlers of that event still see the release.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = Border.MouseLeftButtonUpEvent });
        }

        /// <summary>
        /// Back and forward buttons delegate to the shared NavigateHistory.
        /// </summary>
        private void Prev_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigateHistory.Instance.Prev();
        }

        private void Next_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigateHistory.Instance.Next();
        }

        /// <summary>
        /// Detaches the text handler and cancels the search loop. The container-wait task started
        /// in Window_Loaded has no token and is not stopped here.
        /// </summary>
        private void Window_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            CB_Search.RemoveHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, textChanged);
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Navigates only to a drop-down entry whose Name equals the typed text exactly. If none
        /// matches, SelectedItem becomes null and the exception that follows is swallowed, so
        /// nothing happens.
        /// </summary>
        private void Btn_Search_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (CB_Search.SelectedItem == null && string.IsNullOrEmpty(CB_Search.Text))
            {
                return;
            }
            CB_Search.SelectedItem = CB_Search.Items.Cast<SearchItem>().Where(x => x.Name == CB_Search.Text).FirstOrDefault();
            try
            {
                var searchItem = CB_Search.SelectedItem as SearchItem;
                var info = searchItem.Object as APIInfoItemContainer;
                SelectTreeItem(APIGlobal.Instance.CurrentWin.TV_Items, info);
            }
            catch { }
        }

        /// <summary>
        /// Drop-down entry for the search box. ToString supplies the text the combo box shows, and
        /// Object holds the tree node to navigate to.
        /// </summary>
        public class SearchItem
        {
            public string Name { get; set; }
            public object Object { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Named category shown in LV_Types and MCB_Classifies.
        /// </summary>
        public class Classify
        {
            public string Name { get; set; }
            public Classify(string name) { Name = name; }
        }


        /// <summary>
        /// Manager-only. Stores the selected node's FullName in NotAPIs, so that RefreshTree hides
        /// that node and its subtree the next time the window loads.
        /// </summary>
        private void NoShow_Click(object sender, RoutedEventArgs e)
        {
            if (isManager.GetValueOrDefault())
            {
                if (selecttedItem != null)
                {
                    DataCenter.Insert("NotAPIs", f =>
                    {
                        f["fullname"] = selecttedItem.FullName;
                    });
                }
            }
        }


        /// <summary>
        /// Manager-only. Stores the selected node's FullName in HotTag, which sets HotFlag on that
        /// node when the tree is next built.
        /// </summary>
        private void HotTag_Click(object sender, RoutedEventArgs e)
        {
            if (isManager.GetValueOrDefault())
            {
                if (selecttedItem != null)
                {
                    DataCenter.Insert("HotTag", f =>
                    {
                        f["fullname"] = selecttedItem.FullName;
                    });
                }
            }
        }

        /// <summary>
        /// Shows the sample editor row at a 2* height and puts the editor in new-sample mode, with
        /// Editting false and EdittingId -1.
        /// </summary>
        private void AddSamples_Click(object sender, RoutedEventArgs e)
        {
            this.MainGrid.RowDefinitions[2].Height = new GridLength(2, GridUnitType.Star);
            CodeSubmit.Visibility = System.Windows.Visibility.Visible;
            SamplesViewer.Editting = false;
            SamplesViewer.EdittingId = -1;
        }

        /// <summary>
        /// Opens the editor row and passes the existing sample's fields so that it can be edited.
        /// </summary>
        public void EditSample(int id, string name, string content1, string content2, string code)
        {
            this.MainGrid.RowDefinitions[2].Height = new GridLength(2, GridUnitType.Star);
            CodeSubmit.Visibility = System.Windows.Visibility.Visible;
            SamplesViewer.EditSample(id, name, content1, content2, code);
        }
        /// <summary>
        /// Deletes a sample only after the user confirms with Yes.
        /// </summary>
        public void DeleteSample(int id)
        {
            if (MessageBox.Show("确定删除？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                SamplesViewer.DeleteSample(id);
        }

        /// <summary>
        /// Reads the chosen category. No action is taken on it yet.
        /// </summary>
        private void LV_Types_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var classify = LV_Types.SelectedItem as Classify;
            if (classify != null)
            {
            }
        }

        private void MCB_Classifies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


    }


}
