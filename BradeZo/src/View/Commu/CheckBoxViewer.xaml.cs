/*
 * Shows a boolean parameter of the inherited Model as a check box. The value is loaded on Loaded,
 * and IsChecked is written back from the Checked handler and again on Unloaded. Each write first
 * checks modify rights on communication configuration and is skipped when they are denied;
 * conversion errors are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

using BradeZo.UControl;
using BradeZo.Viewer.View;
using BradeZo.Model;
using BradeZo.Modules.Authority;

namespace BradeZo.View.Commu
{
    public partial class CheckBoxViewer : ParaEditorUserControl
    {

        public CheckBoxViewer()
        {
            InitializeComponent();
        }

        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = Model.ShowName;
            object obj = Model.GetValue();
            // A model value that is not a bool, including null, leaves the check box in its
            // default state.
            if (obj is bool target)
            {
                CBX_Value.IsChecked = target;
            }
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify,true)) return;
            try { Model.SetValue(Convert.ChangeType(CBX_Value.IsChecked, Model.GenericType)); } catch { }
        }

        private void CBX_Value_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify,true)) return;
            try { Model.SetValue(Convert.ChangeType(CBX_Value.IsChecked, Model.GenericType)); } catch { }
        }
    }
}
