/*
 * Shows a floating window that lists the members of a value as a tree, parsed from the text lines
 * in Datas. The user can step into and back out of that value by building an expression path.
 * Callers set Datas, IsDic and Editor before the window loads, and the Loaded handler filters each
 * line into a ValueItemContainer and binds the result to TV_Items. Expanding a node or pressing
 * the back button edits ScriptEditorCtrl.PrevNames, a path string shared with the script editor,
 * and passes the new path to MainWin.ExeDebugger.Print. A 600-second timer, leaving the window or
 * any key press hides it, and Refresh shows it again at a given point.
 */
using CSScriptLib;
using Debugger.Debug.Config;
using Debugger.Debug.Entity;
using Debugger.Debug.ScriptEditor;
using Debugger.Model;
using Debugger.Model.Global;
using Debugger.Model.Object;
using Debugger.Model.Scripter;
using Debugger.Model.Setting;
using Debugger.Viewer;
using Debugger.Viewer.View;
using ICSharpCode.SharpZipLib.Tar;
using log4net;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.Scripting.Hosting;
using Model;
using Newtonsoft.Json;
using Quartz.Impl.Triggers;
using ScintillaNET;
using ScintillaNET.WPF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Configuration;
using System.Linq;
using System.Reflection.Emit;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using static Debugger.Modules.ScriptEditor.PythonCompletionService;
using VirtualKey = System.Windows.Input.Key;
using static MaterialDesignThemes.Wpf.Theme.ToolBar;
using Debugger.Modules.ScriptEditor.Asset;
using OleDb = System.Data.OleDb;
using static IronPython.Modules._ast;
using Debugger.Modules.ScriptEditor.Asset.Config;
using IronPython.Runtime;
using System.Windows.Markup;

namespace Debugger.Modules.ScriptEditor
{
    /// <summary>
    /// ShowValueViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ShowValueViewer : Window 
    {
        public static Brush titleColor = CoreHelper.ToBrush("#FF969696");
        public static Brush textColor = CoreHelper.ToBrush("#FFFFFFFF");
        /// <summary>
        /// Root nodes bound to TV_Items. Complex nodes get a single placeholder child so that the
        /// tree draws an expander before any real members exist.
        /// </summary>
        public SafeListObserverable<ValueItemContainer> ValueItems { get; set; } = new SafeListObserverable<ValueItemContainer>();
        /// <summary>
        /// One-shot auto-hide timer. Every start sets TimeSpan(0, 0, 600), which is ten minutes,
        /// and Time_Tick stops the timer before hiding the window.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer time = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Lines describing the value, split into key and value wherever an '=' is present. They
        /// must be filled before the window loads.
        /// </summary>
        public List<string> Datas { get; set; } = new List<string>();
        /// <summary>
        /// Taken from the last 'Count ' or 'Length ' line whose value parses as an integer. It sets
        /// how many '[i]' nodes are added.
        /// </summary>
        private int CountOrLength = 0;
        private Dictionary<string, string> TypeNameDic = new Dictionary<string, string>();

        private Brush returnStrColor = CoreHelper.ToBrush("#FF45C0EF");
        private Brush paraTypeColor = CoreHelper.ToBrush("#FFB1F109");
        private Brush paraCommentNameColor = CoreHelper.ToBrush("#FFAE81FF");


        private int curIndex = 0;

        public ShowValueViewer()
        {
            InitializeComponent();
        }

        public string Root { set; get; }

        /// <summary>
        /// When true, Loaded drops the Item, Comparer, Keys and Values lines and adds one synthetic
        /// '数据' node instead of index nodes.
        /// </summary>
        public bool IsDic { get; set; } = false;



        private EditorEntity editor;
        /// <summary>
        /// Must be set before the window loads, because Loaded calls Focus on it, and on its active
        /// document's Scintilla control, without a null check.
        /// </summary>
        public EditorEntity Editor
        {
            get
            {
                return editor;
            }
            set
            {
                editor = value;
            }
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            Topmost = true;
            time.Interval = new TimeSpan(0, 0, 600);
            time.IsEnabled = true;
            time.Tick += new System.EventHandler(Time_Tick);
            time.Start();
            editor.Focus();
            if (editor.ActiveDocument != null && editor.ActiveDocument.Scintilla != null) editor.ActiveDocument.Scintilla.Focus();

            // A list whose first line starts with '[' holds indexed entries and keeps its order.
            // Any other list is sorted with the default string comparer; the ThenBy on length only
            // orders strings that compare equal.
            if ((Datas.FirstOrDefault() ?? "").TrimStart(' ').FirstOrDefault() != '[')
            {
                Datas = Datas.OrderBy(x => x).ThenBy(x => x.Length).ToList();
            }

            TBK_TypeName.Text = Instance.ScriptEditor.ScriptEditorCtrl.PrevNames;
            foreach (string getData in Datas)
            {
                string info = getData.TrimStart(' ');
                info = info.TrimEnd(' ');

                if (info.StartsWith("{") && info.EndsWith("}"))
                {
                    continue;
                }

                // firstUpper marks a 'name =' line whose name does not begin with '_', and it
                // exempts the line from the uppercase-key filter below. For 'count = 3' the space
                // at index 5 is followed by '=', so the lowercase key is kept. '_x = 1' stays
                // false and is later skipped, as is 'count=3', which has no space.
                bool firstUpper = false;
                int spaceIndex = info.IndexOf(' ');
                if (spaceIndex != -1 && spaceIndex + 1 <= (info.Length - 1))
                {
                    char cNext = info[spaceIndex + 1];
                    if (cNext == '=' && info.FirstOrDefault() != '_')
                        firstUpper = true;
                }

                // Lines containing ': {' and ending in '}' become plain label nodes with no value
                // and no children.
                int indexExt = info.IndexOf(": {");
                if (indexExt != -1 && info.EndsWith("}"))
                {
                    ValueItemContainer container = new ValueItemContainer()
                    {
                        Name = info,
                    };
                    ValueItems.Add(container);
                    continue;
                }

                int eqIndex = info.IndexOf("=");
                if (eqIndex != -1)
                {
                    // The key keeps everything before the first '=', trailing space included. That
                    // is why the dictionary names below are compared with a trailing space.
                    string key = info.Substring(0, eqIndex);
                    if (IsDic)
                    {
                        if (key == "Item " ||
                            key == "Comparer " ||
                            key == "Keys " ||
                            key == "Values ")
                        {
                            continue;
                        }
                    }

                    if (!firstUpper)
                    {
                        if (key.Length >= 1 &&
                            !Char.IsUpper(key.FirstOrDefault()) &&
                            key.FirstOrDefault() != '[')                                
                        {
                            continue;
                        }
                    }

                    // Keys containing a dot or an inner space, such as 'A.B' or 'Foo Bar', are
                    // skipped by this check and the next one.
                    if (key.Contains(".") )
                    {
                        continue;
                    }

                    if (key.TrimStart(' ').TrimEnd(' ').Contains(" "))
                    {
                        continue;
                    }

                    string value = info.Substring(eqIndex + 1);
                    bool isComplex = false;
                    // A value that starts with '{' after leading spaces is treated as an object
                    // that can be expanded.
                    if (value.TrimStart(' ').StartsWith("{"))
                        isComplex = true;

                    if (value.EndsWith(","))
                        value = value.TrimEnd(',');

                    // This test runs on the untrimmed source line. For 'Count = 3' the value is '
                    // 3', which Convert.ToInt32 accepts with its surrounding whitespace, so
                    // CountOrLength becomes 3. A value that fails to parse leaves the previous
                    // number in place.
                    if (getData.TrimStart(' ').StartsWith("Count ")||
                        getData.TrimStart(' ').StartsWith("Length "))
                    {
                        try
                        {
                            CountOrLength = Convert.ToInt32(value);
                        }
                        catch
                        {
                        }
                    }

                    // The displayed name is the key plus ' = ', so 'Count ' shows as 'Count  = '.
                    // TV_Items_Expanded later trims those trailing spaces and the '=' when it
                    // builds a path.
                    ValueItemContainer container = new ValueItemContainer()
                    {
                        Name = key + " = ",
                        Value = value,
                        Complex = isComplex,
                    };

                    if (isComplex)
                    {
                        container.Members.Add(new ValueItemContainer()
                        {
                            Name = "计算中...",
                        });
                    }

                    ValueItems.Add(container);
                }
                else
                {
                    if (info.Contains("."))
                    {
                        continue;
                    }
                    ValueItemContainer container = new ValueItemContainer()
                    {
                        Name = info,
                    };
                    ValueItems.Add(container);
                }
            }

            // Dictionaries get one extra expandable node flagged IsDic. Expanding that node builds
            // a '.ToDebugString()' path instead of a member path.
            if (IsDic)
            {
                ValueItemContainer container = new ValueItemContainer()
                {
                    IsDic = true,
                    Name = "数据",
                    Complex = true,
                };
                container.Members.Add(new ValueItemContainer()
                {
                    Name = "计算中...",
                });
                ValueItems.Add(container);
            }

            // Index nodes are added only when some line starts with 'Count ' or 'Length ', the
            // parsed number is positive and the value is not a dictionary. For example, Count = 3
            // adds '[0]', '[1]' and '[2]' after the member nodes.
            if (Datas.Where(x=>x.TrimStart(' ').StartsWith("Count ") || x.TrimStart(' ').StartsWith("Length ")).Any())
            {
                if (CountOrLength > 0 && !IsDic)
                {
                    for (int i = 0; i < CountOrLength; i++)
                    {
                        ValueItemContainer container = new ValueItemContainer()
                        {
                            Name = $"[{i}]",
                        };
                        ValueItems.Add(container);
                    }
                }
            }

            TV_Items.ItemsSource = ValueItems;
        }

      
        /// <summary>
        /// Resets curIndex, stops the timer, shows and moves the window, then restarts the full
        /// 600-second interval, so each call starts a fresh countdown.
        /// </summary>
        public void Refresh(System.Windows.Point point)
        {
            curIndex = 0;
            time.IsEnabled = false;
            time.Stop();
            SetVisible(true);
            Left = point.X;
            Top = point.Y;
            Topmost = true;
            time.Interval = new TimeSpan(0, 0, 600);
            time.IsEnabled = true;
            time.Start();
        }

        /// <summary>
        /// Passing false collapses grid row 1 to zero height and hides TextBorder. Passing true
        /// gives the row a star share of the remaining space.
        /// </summary>
        public void HideRichTextBox(bool visible)
        {
            if (!visible)
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(0);
                this.TextBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                this.TextBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hiding acts only on a visible window. It also moves the window to Left = 6000, where it
        /// stays until Refresh sets a new position.
        /// </summary>
        public void SetVisible(bool v)
        {
            if (v)
            {
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                if (this.Visibility == System.Windows.Visibility.Visible)
                {
                    this.Visibility = System.Windows.Visibility.Hidden;
                    this.Left = 6000;
                }
            }
        }

        /// <summary>
        /// The timer is stopped before hiding so that it does not fire again until Refresh restarts
        /// it.
        /// </summary>
        private void Time_Tick(object sender, EventArgs e)
        {
            time.Stop();
            time.IsEnabled = false;
            SetVisible(false);
        }

        public EditorEntity ScriptEditor { get; set; }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Any mouse movement over the window cancels the auto-hide countdown. After that, the
        /// window is hidden by leaving it or by pressing a key.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            time.Stop();
            time.IsEnabled = false;
        }

        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SetVisible(false);

        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is no longer down, and
        /// that case is ignored here.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            SetVisible(false);
        }


        private void TV_Items_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void TV_Items_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void TV_Items_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }


        private void TV_Items_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }



        private void TV_Items_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {


        }
        // 当TreeView中某项被展开时
        private void TV_Items_Expanded(object sender, RoutedEventArgs e)
        {
            // 获取展开的节点项
            TreeViewItem selectedItem = e.OriginalSource as TreeViewItem;

            // Expanded bubbles up from nested items, and OriginalSource is the item actually
            // expanded. An index name is appended directly to PrevNames, the dictionary node
            // appends '.ToDebugString()', and any other node appends '.' and its name. Trailing
            // spaces and '=' are then trimmed. With PrevNames 'obj', 'Items  = ' gives 'obj.Items'
            // and '[2]' gives 'obj[2]'.
            if (selectedItem != null)
            {
                var parent = (selectedItem).GetParentItem();

                var getData = selectedItem.DataContext as ValueItemContainer;

                string name = getData.Name;
                string newName = "";

                if (name.StartsWith("["))
                {
                    newName = Instance.ScriptEditor.ScriptEditorCtrl.PrevNames + name;
                    newName = newName.TrimEnd(' ', '=');
                }
                else
                {
                    if (getData.IsDic)
                    {
                        newName = Instance.ScriptEditor.ScriptEditorCtrl.PrevNames + $".ToDebugString()";
                        newName = newName.TrimEnd(' ', '=');                        
                    }
                    else
                    {
                        newName = Instance.ScriptEditor.ScriptEditorCtrl.PrevNames + "."+name;
                        newName = newName.TrimEnd(' ', '=');
                    }
                }

                // The new path is printed through the debugger and stored as PrevNames, so the
                // next expansion or back step starts from it.
                MainWin.ExeDebugger.Print(newName);
                Instance.ScriptEditor.ScriptEditorCtrl.PrevNames = newName;
            }
        }

        /// <summary>
        /// Steps the path back one level. The text before the last '[' is tried first, then the
        /// text before the last '.', and an empty prefix is never stored. 'obj.Items[2]' becomes
        /// 'obj.Items', and 'obj.Items' becomes 'obj'.
        /// </summary>
        private void Btn_PrevClick(object sender, RoutedEventArgs e)
        {
            var preName = Instance.ScriptEditor.ScriptEditorCtrl.PrevNames;
            int loc = preName.LastIndexOf("[");
            if(loc!=-1)
            {
                string newName = preName.Substring(0, loc);

                if (newName.Length > 0)
                {
                    MainWin.ExeDebugger.Print(newName);
                    Instance.ScriptEditor.ScriptEditorCtrl.PrevNames = newName;
                    return;
                }
            }
            loc = preName.LastIndexOf(".");
            if (loc != -1)
            {
                string newName = preName.Substring(0, loc);
                if (newName.Length > 0)
                {
                    MainWin.ExeDebugger.Print(newName);
                    Instance.ScriptEditor.ScriptEditorCtrl.PrevNames = newName;
                }
            }
        }
    }
}
