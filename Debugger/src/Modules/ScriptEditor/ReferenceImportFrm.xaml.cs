/*
 * Hosts the ReferenceImport control inside a non-docking DockUserControl window and exposes that
 * inner control to callers. The constructor runs InitializeComponent before Init so that MainGrid
 * and controlBar exist when they are passed in, along with a mapped title and a glyph entity.
 * Callers such as SmallScript read ReferenceImport, cast it back to its concrete type and work
 * with its in-use collection.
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
using Model;
using Newtonsoft.Json;
using Quartz.Impl.Triggers;
using ScintillaNET;
using ScintillaNET.WPF;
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
using static Debugger.Windows.DockUserControl;

namespace Debugger.Modules.ScriptEditor
{
    /// <summary>
    /// ReferenceImportFrm.xaml 的交互逻辑
    /// </summary>
    public partial class ReferenceImportFrm : DockUserControl
    {
        public ReferenceImportFrm()
        {
            InitializeComponent();
            Init(ModeEnum.NotDock, false, 900, 800,
                       CoreHelper.Map("程序集引用配置"),
                       "&#xe619;",
                       this.MainGrid, this.controlBar);
        }

        /// <summary>
        /// Typed as UserControl, so callers must cast it to ReferenceImport to reach its
        /// collections.
        /// </summary>
        public System.Windows.Controls.UserControl ReferenceImport
        {
            get => this.ReferenceImportCtrl;
        }

        /// <summary>
        /// Hands left-button presses on the border to the base class's MouseLeftButtonDownProcess.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseLeftButtonDownProcess(sender, e);
        }
    }
}
