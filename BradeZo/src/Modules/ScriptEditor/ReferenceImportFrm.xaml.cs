/*
 * Hosts the ReferenceImport control in a DockUserControl frame; the constructor passes its
 * settings, content grid and control bar to the base Init, and mouse presses on the border go to
 * the base handler.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using BradeZo.Windows;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// ReferenceImportFrm.xaml 的交互逻辑
    /// </summary>
    public partial class ReferenceImportFrm : DockUserControl
    {
        public ReferenceImportFrm()
        {
            InitializeComponent();
            Init(ModeEnum.NotDock, false, 900, 800, CoreHelper.Map("程序集引用配置"), "&#xe619;",MainGrid, controlBar);
        }

        /// <summary>
        /// 引用的Lib工具
        /// </summary>
        public UserControl ReferenceImport
        {
            // Typed as UserControl, so a caller must cast it to ReferenceImport to reach the
            // reference collections.
            get { return ReferenceImportCtrl; }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseLeftButtonDownProcess(sender, e);
        }
    }
}
