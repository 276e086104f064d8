/*
 * Hosts a small script editor whose optional using-definition rows are shown or collapsed on load.
 * Through a reference import window, the user can edit the list of referenced assemblies. The
 * Assemblies list is copied into that window and copied back only when the window closes without
 * cancel.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BradeZo.Modules.ScriptEditor.Editor;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// SmallScript.xaml 的交互逻辑
    /// </summary>
    public partial class SmallScript : UserControl
    {
        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the control loads; after that,
        /// call ShowUsingDefine or HideUsingDefine directly.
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
        public void HideUsingDefine()
        {
            // Zero height collapses rows 1 and 2 of MainGrid while keeping their content;
            // ShowUsingDefine restores 26 pixels and one star.
            this.MainGrid.RowDefinitions[1].Height = new GridLength(0);
            this.MainGrid.RowDefinitions[2].Height = new GridLength(0);
        }
        public void ShowUsingDefine()
        {
            this.MainGrid.RowDefinitions[1].Height = new GridLength(26);
            this.MainGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
        }

        private void TB_Using_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void TB_Using_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void TB_Items_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void TB_Items_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void Btn_ConfigAssembly_Click(object sender, RoutedEventArgs e)
        {
            var win = DataModel.mainWin.ShowWindow<ReferenceImportFrm>() as ReferenceImportFrm;
            var view = win.ReferenceImport as ReferenceImport;

            // An empty list is seeded with the defaults from CompilerAsset, and they stay in
            // Assemblies even if the window is later cancelled.
            if(Assemblies.Count==0)
            {
                var rs = CompilerAsset.GetDefaultAssembliesInfo();
                rs.CopyTo(Assemblies);
            }

            Assemblies.CopyTo(view.AssemblyReferenceCollection_Use);
            // The window's edited list is copied back only on a close type other than Cancel, so
            // cancelling keeps the earlier list.
            win.DockItemCloseEvent += (a, c) =>
            {
                if (win.CloseType != Windows.DockUserControl.CloseTypeEnum.Cancel)
                {
                    var view = win.ReferenceImport as ReferenceImport;
                    view.AssemblyReferenceCollection_Use.CopyTo(Assemblies);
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
