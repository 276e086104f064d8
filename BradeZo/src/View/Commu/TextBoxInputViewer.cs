/*
 * Shows one model value as text and writes it back. On load, which needs Read rights, it shows the
 * display name and the value's ToString(); on losing focus and on unload, which need Modify
 * rights, it converts the text to Model.GenericType with Convert.ChangeType and stores it. A
 * failed conversion is swallowed and leaves the model value unchanged.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Authority;
using BradeZo.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Windows.Controls;

namespace BradeZo.View.Commu
{
    public partial class TextBoxInputViewer : ParaEditorUserControl
    {
        public TextBoxInputViewer()
        {
            InitializeComponent();
        }

        private void RuleParaEditorUserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Read))
                return;

            TBK_Name.Text = Model.ShowName;
            TB_Value.Text = Model.GetValue()?.ToString();
        }

        private void TB_Value_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify))
                return;

            try
            {
                // For example, with GenericType int, "12" stores 12, while "abc" throws
                // FormatException, is caught, and nothing is stored.
                Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType));
            }
            catch
            {
            }
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify))
                return;

            try
            {
                // Writing again on unload stores text that is still in the box when the control is
                // removed.
                Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType));
            }
            catch
            {
            }
        }
    }
}
