/*
 * Edits one rule parameter as text. Loaded shows the parameter's name and current value; on losing
 * focus and on unloading, the text is converted to the parameter's GenericType with
 * Convert.ChangeType and written back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// 文本输入控件
    /// </summary>
    public partial class TextBoxInputViewer : RuleParaEditorUserControl
    {
        public TextBoxInputViewer()
        {
            InitializeComponent();
        }

        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = Model.ShowName;
            TB_Value.Text = Model.GetValue()?.ToString();
        }

        private void TB_Value_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text that fails conversion, such as "abc" for an int parameter, is ignored, and
                // the parameter keeps its previous value.
                Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType));
            }
            catch
            {
            }
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writing again on unload keeps a value that was typed but never left by focus.
                Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType));
            }
            catch
            {
            }
        }
    }
}
