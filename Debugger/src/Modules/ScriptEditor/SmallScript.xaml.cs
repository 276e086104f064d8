/*
 * Hosts a small script panel that keeps its own list of assembly references and has an optional
 * using-definition area, shown or collapsed when the panel loads. The configuration button opens
 * ReferenceImportFrm and seeds Assemblies with CompilerAsset defaults when the list is empty. It
 * then hands the list to the dialog's in-use collection. When the dialog closes, that collection
 * is read back into Assemblies if the dialog's CloseType is Cancel.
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
using System.Windows.Controls.Primitives;
using IronPython.Runtime.Exceptions;

namespace Debugger.Modules.ScriptEditor
{
    /// <summary>
    /// SmallScript.xaml 的交互逻辑
    /// </summary>
    public partial class SmallScript : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Read only in Loaded, so a later change has no effect until ShowUsingDefine or
        /// HideUsingDefine is called.
        /// </summary>
        public bool UseUsing { get; set; } = false;

        public string Code { get; set; } = "";
        public AssemblyReferenceCollection Assemblies { get; set; } = new AssemblyReferenceCollection();
        public SmallScript()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (UseUsing)
                ShowUsingDefine();
            else
                HideUsingDefine();
        }

        /// <summary>
        /// Collapses grid rows 1 and 2 to zero height. ShowUsingDefine restores row 1 to 26 units
        /// and gives row 2 a star share.
        /// </summary>
        public void HideUsingDefine()
        {
            this.MainGrid.RowDefinitions[1].Height = new GridLength(0);
            this.MainGrid.RowDefinitions[2].Height = new GridLength(0);
        }

        public void ShowUsingDefine()
        {
            this.MainGrid.RowDefinitions[1].Height = new GridLength(26);
            this.MainGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
        }

        private void TB_Using_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {

        }

        private void TB_Using_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {

        }



        private void TB_Items_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {

        }

        private void TB_Items_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {

        }

        private void Btn_ConfigAssembly_Click(object sender, RoutedEventArgs e)
        {

            // ShowWindow is called with two null arguments and its result is cast. ReferenceImport
            // is then cast as well to reach the in-use collection.
            var win = DataModel.mainWin.ShowWindow<ReferenceImportFrm>(null, null) as ReferenceImportFrm;
            var frm = win.ReferenceImport as ReferenceImport;

            // An empty list is filled from CompilerAsset.GetDefaultAssembliesInfo() before it is
            // handed over, so a fresh panel starts from the defaults.
            if (Assemblies.Count == 0)
            {
                var ass = CompilerAsset.GetDefaultAssembliesInfo();
                ass.CopyTo(Assemblies);
            }
            Assemblies.CopyTo(frm.AssemblyReferenceCollection_Use);

            // The handler reads the dialog's in-use collection back into Assemblies only when
            // CloseType is Cancel. Any other close type leaves Assemblies as it was.
            win.DockItemCloseEvent += (x, ex) =>
            {
                if (win.CloseType == DockUserControl.CloseTypeEnum.Cancel)
                {
                    var frm = win.ReferenceImport as ReferenceImport;
                    frm.AssemblyReferenceCollection_Use.CopyTo(Assemblies);
                }
            };
        }
        private void Btn_Run_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Btn_Compile_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
