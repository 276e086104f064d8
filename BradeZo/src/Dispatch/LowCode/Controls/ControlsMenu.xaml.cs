/*
 * Builds, by reflection, a catalogue of the node kinds the low-code editor can place, and presents
 * it as a popup menu. Categories appear in one list, the nodes of the chosen category in a context
 * menu, and recently used nodes in a second list. The catalogue lives in static lists that are
 * filled the first time a ControlsMenu is constructed, and it is shared by every instance and by
 * the static name lookup. Choosing a node creates it through its parameterless constructor, places
 * it at Position, initialises it, adds it to the current network and closes the hosting Popup.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Dispatch.LowCode.Nodes;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;


namespace BradeZo.Dispatch.LowCode.Controls
{
    /// <summary>
    /// ControlsMenu.xaml 的交互逻辑
    /// </summary>
    public partial class ControlsMenu : UserControl
    {
        /// <summary>
        /// Groups nodes by category: each entry pairs the first NodeSort seen for a Sort value with
        /// its nodes as (SortIndex, NameDefine, FIcon, class type). Groups and their entries keep
        /// the order of the reflection scan, which is unsorted.
        /// </summary>
        public static List<Tuple<NodeSort, List<Tuple<int, string?, string?, Type>>>> NodesInfoList = new();

        /// <summary>
        /// Flat record of every listed kind as (type, category, name, icon, category colour),
        /// including the kinds added after the scan; this class only fills it.
        /// </summary>
        public static List<Tuple<Type, NodeSort, string?, string?, Brush>> NodesInfoList2 = new();

        /// <summary>
        /// Public classes of the Editor namespace paired with their short type name.
        /// </summary>
        public static List<Tuple<string, Type>> EditorTypeList = new();

        public static bool GetNodesTypeListFlag
        {
            get
            {
                // An empty EditorTypeList is taken to mean the scan has not run yet.
                if (EditorTypeList.Count == 0)
                {
                    GetNodesTypeList();
                }
                return true;
            }
        }

        /// <summary>
        /// Looks a kind up by its short class name (Type.Name, without namespace) across all
        /// categories and returns the first match, or null. Only kinds held in NodesInfoList can be
        /// found.
        /// </summary>
        public static Type GetNodesFromName(string name)
        {
            foreach (var item in NodesInfoList)
            {
                var resClass = item.Item2.FirstOrDefault(x => x.Item4.Name == name);
                if (resClass != null)
                    return resClass.Item4;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds all three static lists. Every value is read with GetValue(null), so CanUse,
        /// NameDefine, FIcon, MainType and SortIndex must be static on the class or its direct
        /// base. If any of them other than CanUse is missing, or MainType is null, the scan throws.
        /// </summary>
        public static void GetNodesTypeList()
        {
            // Takes only public classes whose namespace is exactly Nodes.Logic; nested types are
            // excluded because IsPublic is false for them.
            List<Type> classTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => t.IsClass && t.IsPublic
            && t.Namespace == "BradeZo.Dispatch.LowCode.Nodes.Logic")
            .ToList();

            // Clearing first lets a rerun replace the entries rather than duplicate them.
            NodesInfoList.Clear();
            NodesInfoList2.Clear();
            EditorTypeList.Clear();


            foreach (var theClass in classTypes)
            {
                PropertyInfo? theProperty;
                // With Static but without FlattenHierarchy, GetProperty skips static properties
                // inherited from a base class, hence the retry on BaseType; only one level up is
                // searched.
                theProperty = theClass.GetProperty("CanUse", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                if (theProperty == null)
                {
                    // A class that declares no CanUse of its own takes the base type's static
                    // value; either one decides whether the kind is listed.
                    theProperty = theClass.BaseType?.GetProperty("CanUse", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                }
                // A kind with no CanUse anywhere is listed; only an explicit false excludes it.
                if (theProperty != null)
                {
                    var canUse = (bool)theProperty.GetValue(null);
                    if (!canUse)
                        continue;
                }


                var nameProperty = theClass.GetProperty("NameDefine", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (nameProperty == null) nameProperty = theClass.BaseType?.GetProperty("NameDefine", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                var fIconProperty = theClass.GetProperty("FIcon", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (fIconProperty == null) fIconProperty = theClass.BaseType?.GetProperty("FIcon", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                var mainTypeProperty = theClass.GetProperty("MainType", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                if (mainTypeProperty == null) mainTypeProperty = theClass.BaseType?.GetProperty("MainType", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                var sortIndexProperty = theClass.GetProperty("SortIndex", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (sortIndexProperty == null) sortIndexProperty = theClass.BaseType?.GetProperty("SortIndex", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);


                var name = nameProperty.GetValue(null) as string;
                var fIcon = fIconProperty.GetValue(null) as string;
                var mainType_value = mainTypeProperty.GetValue(null) as NodeSort;
                var sortIndex = (int)sortIndexProperty.GetValue(null);

                // Categories are matched by Sort value, not by NodeSort identity. For example,
                // kinds A then B whose MainType objects differ but share a Sort form one group [A,
                // B], keyed by A's NodeSort.
                var item_res = NodesInfoList.Where(x => x.Item1.Sort == mainType_value.Sort).FirstOrDefault();
                if (item_res == null)
                {
                    NodesInfoList2.Add(new(theClass, mainType_value, name, fIcon, mainType_value.Color));
                    NodesInfoList.Add(new Tuple<NodeSort, List<Tuple<int, string?, string?, Type>>>(
                        mainType_value, new List<Tuple<int, string?, string?, Type>>()
                        {
                            new(sortIndex,name, fIcon, theClass)
                        }));
                }
                else
                {
                    NodesInfoList2.Add(new(theClass, mainType_value, name, fIcon, mainType_value.Color));
                    item_res.Item2.Add(new(sortIndex, name, fIcon, theClass));
                }

            }

            // These four kinds go into NodesInfoList2 for their endpoint icons. Of them only the
            // state machine, scanned above from Nodes.Logic, also has a category.
            classTypes.Clear();

            classTypes.Add(typeof(GroupNode));
            classTypes.Add(typeof(GroupIONode));
            classTypes.Add(typeof(BradeZo.Dispatch.LowCode.Nodes.Logic.StateMachineNode));
            classTypes.Add(typeof(StateIONode));

            // The same lookups and CanUse filter apply, so each of these kinds must expose the
            // same static properties. The results go only into NodesInfoList2.
            foreach (var theClass in classTypes)
            {
                PropertyInfo? theProperty;
                theProperty = theClass.GetProperty("CanUse", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                if (theProperty == null)
                {
                    theProperty = theClass.BaseType?.GetProperty("CanUse", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                }
                if (theProperty != null)
                {
                    var canUse = (bool)theProperty.GetValue(null);
                    if (!canUse)
                        continue;
                }


                var nameProperty = theClass.GetProperty("NameDefine", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (nameProperty == null) nameProperty = theClass.BaseType?.GetProperty("NameDefine", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                var fIconProperty = theClass.GetProperty("FIcon", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (fIconProperty == null) fIconProperty = theClass.BaseType?.GetProperty("FIcon", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                var mainTypeProperty = theClass.GetProperty("MainType", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                if (mainTypeProperty == null) mainTypeProperty = theClass.BaseType?.GetProperty("MainType", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                var sortIndexProperty = theClass.GetProperty("SortIndex", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (sortIndexProperty == null) sortIndexProperty = theClass.BaseType?.GetProperty("SortIndex", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);


                var name = nameProperty.GetValue(null) as string;
                var fIcon = fIconProperty.GetValue(null) as string;
                var mainType_value = mainTypeProperty.GetValue(null) as NodeSort;
                var sortIndex = (int)sortIndexProperty.GetValue(null);

                NodesInfoList2.Add(new(theClass, mainType_value, name, fIcon, mainType_value.Color));
            }


            // Editor types use the same public, exact-namespace filter.
            classTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => t.IsClass && t.IsPublic
            && t.Namespace == "BradeZo.Dispatch.LowCode.Editor")
            .ToList();
            foreach (Type item in classTypes)
            {
                EditorTypeList.Add(new Tuple<string, Type>(item.Name, item));
            }
        }

        /// <summary>
        /// Hides FrameworkElement.Parent: inside this class, Parent is the Popup that hosts the
        /// menu, which is closed after a node is added.
        /// </summary>
        public Popup Parent { get; set; }

        /// <summary>
        /// Field initializers run before the constructor body, so reading this fills the static
        /// catalogue before the constructor copies its categories into NodesSortList.
        /// </summary>
        bool flag = GetNodesTypeListFlag;

        /// <summary>
        /// Most recent first, as (SortIndex, name, icon, type, category colour);
        /// CurrentUsedList.Items is kept in the same order.
        /// </summary>
        public List<Tuple<int, string?, string?, Type, Brush>> UsageNodeItemList { get; set; } = new();
        readonly object lockUsageNodeItemList = new object();
        /// <summary>
        /// Insertion trims once the count reaches this value, so at most seven entries remain. With
        /// seven stored, adding one makes eight, and the oldest, at index 7, is removed.
        /// </summary>
        int maxRecordSum = 8;

        public ControlsMenu(Popup parent)
        {
            InitializeComponent();
            Parent = parent;

            foreach (var item in NodesInfoList)
            {
                // The NodeSort objects themselves are the list items; the selection handler casts
                // them back.
                NodesSortList.Items.Add(item.Item1);
            }
        }

        private void NodesSortList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left press opens the node menu and is marked handled, so later handlers on the
            // route skip it.
            if (e.ChangedButton == MouseButton.Left)
            {
                ContextMenuMain.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Duplicates are detected by name, icon and type, ignoring SortIndex. A kind that is
        /// already recorded stays where it is and is not moved to the front. The colour comes from
        /// the category passed in.
        /// </summary>
        public void UsageNodeItemListAdd(Tuple<int, string?, string?, Type> item, NodeSort sort)
        {
            lock (lockUsageNodeItemList)
            {
                var res = UsageNodeItemList.FirstOrDefault(x => x.Item2 == item.Item2 && x.Item3 == item.Item3 && x.Item4 == item.Item4);
                if (res == null)
                {
                    var new_item = new Tuple<int, string?, string?, Type, Brush>(item.Item1, item.Item2, item.Item3, item.Item4, sort.Color);
                    UsageNodeItemList.Insert(0, new_item);
                    if (UsageNodeItemList.Count >= maxRecordSum)
                    {
                        var temp = UsageNodeItemList[maxRecordSum - 1];
                        UsageNodeItemList.RemoveAt(maxRecordSum - 1);
                        // Removing the same entry from CurrentUsedList keeps the two lists in
                        // step.
                        CurrentUsedList.Items.Remove(temp);
                    }
                    CurrentUsedList.Items.Insert(0, new_item);
                }
            }
        }

        /// <summary>
        /// Runs the action on each recent entry while holding the lock. The action must not add
        /// entries: Monitor locks are reentrant, and changing the list during enumeration throws.
        /// </summary>
        public void SafetyForUsageNodeItemList(Action<Tuple<int, string?, string?, Type, Brush>> action)
        {
            lock (lockUsageNodeItemList)
            {
                foreach (var item in this.UsageNodeItemList)
                {
                    action(item);
                }
            }
        }

        /// <summary>
        /// 添加图元位置
        /// </summary>
        public Point Position { get; set; }

        /// <summary>
        /// Rebuilds ContextMenuMain with the selected category's nodes in ascending SortIndex
        /// order, where OrderBy, being stable, keeps scan order for ties. Setting SelectedItem to
        /// null elsewhere also raises this event, hence the early return.
        /// </summary>
        private void NodesSortList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NodesSortList.SelectedItem == null) return;

            var nodeSortSelectted = NodesSortList.SelectedItem as NodeSort;
            ContextMenuMain.Items.Clear();

            var resItems = NodesInfoList.Where(x => x.Item1.Sort == nodeSortSelectted.Sort).FirstOrDefault();
            if (resItems != null && resItems.Item2 != null)
            {
                var sortRes = resItems.Item2.OrderBy(x => x.Item1).ToList();

                foreach (var res in sortRes)
                {
                    MenuItem menuItem = new MenuItem();

                    var sp1 = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(-30, 0, 0, 0) };



                    var icon = new TextBlock();
                    // The FIcon string is shown as text in an application-level style;
                    // FindResource throws if that key is missing.
                    icon.Style = Application.Current.FindResource("普通图标文本样式") as Style;
                    icon.Text = res.Item3;
                    sp1.Children.Add(icon);

                    var textblock = new TextBlock();
                    textblock.Margin = new Thickness(4, 0, 0, 0);
                    textblock.Text = res.Item2;
                    sp1.Children.Add(textblock);

                    // The tuple is kept in Tag so the click handler can recover which kind was
                    // chosen.
                    menuItem.Tag = res;
                    menuItem.Style = null;

                    menuItem.Header = sp1;
                    menuItem.Click += new RoutedEventHandler((_sender, _e) =>
                    {
                        var theType = (_sender as MenuItem).Tag as Tuple<int, string?, string?, Type>;
                        // The kind is recorded even when no network is open; nodeSortSelectted is
                        // the category captured when this menu was built.
                        UsageNodeItemListAdd(theType, nodeSortSelectted);
                        if (Global.Instance.CurrentNetwork != null)
                        {
                            var type = theType.Item4;
                            // Activator.CreateInstance needs a public parameterless constructor.
                            // Position is set before Init runs, and Inited is set after Init
                            // returns, before the node joins the network.
                            LowCodeNode node = Activator.CreateInstance(type) as LowCodeNode;
                            node.Position = Position;
                            node.Init();
                            node.Inited = true;
                            Global.Instance.CurrentNetwork.AddNode(node);
                        }

                        Parent.IsOpen = false;
                    });

                    ContextMenuMain.Items.Add(menuItem);
                }

            }
            // The menu opens even when the category has no nodes.
            ContextMenuMain.IsOpen = true;
            e.Handled = true;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing both selections makes a repeat pick of the same category or recent item a
            // change again, so SelectionChanged fires.
            NodesSortList.SelectedItem = null;
            CurrentUsedList.SelectedItem = null;
        }

        /// <summary>
        /// Creates the chosen recent kind the same way as a menu click, but without
        /// UsageNodeItemListAdd, so the order of recent entries stays unchanged.
        /// </summary>
        private void CurrentUsedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentUsedList.SelectedItem == null) return;

            var res = CurrentUsedList.SelectedItem as Tuple<int, string?, string?, Type, Brush>;
            if (Global.Instance.CurrentNetwork != null)
            {
                var type = res.Item4;
                LowCodeNode node = Activator.CreateInstance(type) as LowCodeNode;
                node.Position = Position;
                node.Init();
                node.Inited = true;
                Global.Instance.CurrentNetwork.AddNode(node);
            }

            // The node menu may still be open from an earlier category press, so it is closed
            // along with the popup.
            this.ContextMenuMain.IsOpen = false;

            Parent.IsOpen = false;

        }

        private void valueUpDown_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
