/*
 * Hosts the script editor window, pairing an editor control with a project tree control and
 * registering both on the global model so one script editor is live at a time. Construction
 * retires any previous instance, then cross-links both controls with each other and this window
 * before initializing the editor control. Load and unload hook and unhook move and resize
 * notifications, forwarded through one event.
 */
using BradeZo.Viewer.View;
using BradeZo.Model;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace BradeZo.Modules.ScriptEditor
{
    public partial class ScriptEditor
    {
        public bool SearchFlag { get; set; } = false;

        public bool HideSide { get; set; } = false;

        /// <summary>
        /// The code structure view under the project tree.
        /// </summary>
        public Editor.CodeResourceViewerWin CodeResourceViewer => ScriptTreeViewCtrl?.ResViewer;

        public ScriptEditor()
        {
            Transparent = false;
            InitializeComponent();
            // A previously registered editor is retired: this instance's control back-references
            // are cleared, the old dock window is closed and both global slots are emptied before
            // this instance claims them.
            if (Model.Global.Instance.ScriptEditor != null)
            {
                ScriptEditorCtrl.Editor = null;
                ScriptTreeViewCtrl.Editor = null;
                Model.Global.Instance.ScriptEditor?.DockWin?.Close();
                Model.Global.Instance.ScriptEditor = null;
                Model.Global.Instance.ScriptTreeView = null;
            }
            Init(Windows.ModeEnum.NotDock, true, 1200, 800, CoreHelper.Map("脚本"), "&#xe7d0;", MainGrid, controlBar);
            ScriptTreeViewCtrl.ScriptEditor = ScriptEditorCtrl;
            ScriptEditorCtrl.ScriptTreeView = ScriptTreeViewCtrl;
            Model.Global.Instance.ScriptEditor = this;
            Model.Global.Instance.ScriptTreeView = ScriptTreeViewCtrl;
            ScriptEditorCtrl.Editor = this;
            ScriptTreeViewCtrl.Editor = this;
            // Runs after all links and global registrations are in place.
            ScriptEditorCtrl.Init();
        }

        public void HideHeader()
        {
            // Zeroing row 0 as well as collapsing the bar removes the header space instead of
            // leaving an empty row.
            MainGrid.RowDefinitions[0].Height = new(0);
            controlBar.Visibility = Visibility.Collapsed;
        }

        public delegate void LocationOrSizeChangedEventHandler(object sender, EventArgs args);

        /// <summary>
        /// Raised for both dock window moves and control resizes; the sender is whichever object
        /// raised the original event.
        /// </summary>
        public event LocationOrSizeChangedEventHandler? LocationOrSizeChanged;

        private void DockWin_LocationChanged(object? sender, EventArgs e)
        {
            LocationOrSizeChanged?.Invoke(sender, e);
        }

        private void ScriptEditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LocationOrSizeChanged?.Invoke(sender, e);
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseLeftButtonDownProcess(sender, e);
        }

        private void DockUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DockWin != null)
                DockWin.LocationChanged += DockWin_LocationChanged;
            SizeChanged += ScriptEditor_SizeChanged;
        }

        private void DockUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DockWin != null)
                DockWin.LocationChanged -= DockWin_LocationChanged;
            if (DockWin != null)
                SizeChanged -= ScriptEditor_SizeChanged;
            // The reference checks keep a newer editor's registration intact when an older
            // instance unloads.
            if (ReferenceEquals(Model.Global.Instance.ScriptEditor, this))
                Model.Global.Instance.ScriptEditor = null;
            if (ReferenceEquals(Model.Global.Instance.ScriptTreeView, ScriptTreeViewCtrl))
                Model.Global.Instance.ScriptTreeView = null;
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Collapsed leaves a 16-pixel first column and hides the tree; expanding restores 250
            // pixels.
            HideSide = !HideSide;
            if (HideSide)
            {
                SideGrid.ColumnDefinitions[0].Width = new(16);
                ScriptTreeViewCtrl.Visibility = Visibility.Collapsed;
            }
            else 
            {
                SideGrid.ColumnDefinitions[0].Width = new(250);
                ScriptTreeViewCtrl.Visibility = Visibility.Visible;
            }
        }
    }
}
