/*
 * Lets the user choose assembly references by moving entries from three source lists into a
 * fourth, in-use list. The three source collections come from CompilerAsset when the control is
 * constructed. The in-use collection starts empty and is filled and read from outside, as
 * SmallScript does. Each ListView is bound in the Loaded handler to its collection's
 * ReferenceAssCollection, so the four collection properties must be set before the control loads.
 * Replacing one of them afterwards does not rebind its list.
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
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Configuration;
using System.Reflection.Emit;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using static Debugger.Modules.ScriptEditor.PythonCompletionService;
using VirtualKey = System.Windows.Input.Key;
using static MaterialDesignThemes.Wpf.Theme.ToolBar;
using Debugger.Modules.ScriptEditor.Asset;
using OleDb = System.Data.OleDb;
using static IronPython.Modules._ast;
using Debugger.Modules.ScriptEditor.Asset.Config;
using Debugger.Windows;

namespace Debugger.Modules.ScriptEditor
{
    /// <summary>
    /// ReferenceImport.xaml 的交互逻辑
    /// </summary>
    public partial class ReferenceImport : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Source list for LV_DotNetLib, read from CompilerAsset once per instance. The next two
        /// properties do the same for LV_AppLib and LV_LocalLib.
        /// </summary>
        public AssemblyReferenceCollection AssemblyReferenceCollection_DotNet { get; set; } = CompilerAsset.AssemblyReferenceCollection_DotNet;
        public AssemblyReferenceCollection AssemblyReferenceCollection_Lib { get; set; } = CompilerAsset.AssemblyReferenceCollection_Lib;
        public AssemblyReferenceCollection AssemblyReferenceCollection_Local { get; set; } = CompilerAsset.AssemblyReferenceCollection_Local;
        /// <summary>
        /// The in-use list shown in LV_UsedLib. It starts empty for each instance and is the only
        /// collection the two buttons change.
        /// </summary>
        public AssemblyReferenceCollection AssemblyReferenceCollection_Use { get; set; } = new AssemblyReferenceCollection();
        public ReferenceImport()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Appends every selected entry from the three source lists to the in-use list, one list
        /// after another. It then clears all three selections so that a second click does not add
        /// the same entries again. No check is made here for entries already in use.
        /// </summary>
        private void Btn_AddToUse_Click(object sender, RoutedEventArgs e)
        {
            foreach (var v in this.LV_DotNetLib.SelectedItems)
            {
                var ass = v as AssemblyReference;
                AssemblyReferenceCollection_Use.Add(ass);
            }
            foreach (var v in this.LV_AppLib.SelectedItems)
            {
                var ass = v as AssemblyReference;
                AssemblyReferenceCollection_Use.Add(ass);
            }
            foreach (var v in this.LV_LocalLib.SelectedItems)
            {
                var ass = v as AssemblyReference;
                AssemblyReferenceCollection_Use.Add(ass);
            }
            this.LV_DotNetLib.UnselectAll();
            this.LV_AppLib.UnselectAll();
            this.LV_LocalLib.UnselectAll();
        }

        private void Btn_RemoveFromUse_Click(object sender, RoutedEventArgs e)
        {
            // Selected items are copied out first. Removing an item from the bound collection also
            // removes it from SelectedItems, and changing that collection while a foreach
            // enumerates it would throw.
            List<AssemblyReference> remove = new List<AssemblyReference>();
            foreach (var v in this.LV_UsedLib.SelectedItems)
            {
                var ass = v as AssemblyReference;
                remove.Add(ass);
            }
            foreach (var v in remove)
            {
                AssemblyReferenceCollection_Use.Remove(v);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each binding is OneWay to the collection's ReferenceAssCollection. The Source object
            // is captured at this point, so the properties must already hold the intended
            // collections when the control loads.
            this.LV_DotNetLib.SetBinding(System.Windows.Controls.ListView.ItemsSourceProperty, new System.Windows.Data.Binding("ReferenceAssCollection") { Source = AssemblyReferenceCollection_DotNet, Mode = System.Windows.Data.BindingMode.OneWay });
            this.LV_AppLib.SetBinding(System.Windows.Controls.ListView.ItemsSourceProperty, new System.Windows.Data.Binding("ReferenceAssCollection") { Source = AssemblyReferenceCollection_Lib, Mode = System.Windows.Data.BindingMode.OneWay });
            this.LV_LocalLib.SetBinding(System.Windows.Controls.ListView.ItemsSourceProperty, new System.Windows.Data.Binding("ReferenceAssCollection") { Source = AssemblyReferenceCollection_Local, Mode = System.Windows.Data.BindingMode.OneWay });
            this.LV_UsedLib.SetBinding(System.Windows.Controls.ListView.ItemsSourceProperty, new System.Windows.Data.Binding("ReferenceAssCollection") { Source = AssemblyReferenceCollection_Use, Mode = System.Windows.Data.BindingMode.OneWay });
        }
    }
}
