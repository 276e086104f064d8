/*
 * Edits a boolean rule parameter. On load it ticks the box from the model value. The checked state
 * is converted to the model's GenericType and written back when the box is checked and on unload,
 * and conversion failures are ignored.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BradeZo.View.Rule
{
    public partial class CheckBoxViewer : RuleParaEditorUserControl
    {
        public CheckBoxViewer()
        {
            InitializeComponent();
        }
        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = Model.ShowName;
            var value = Model.GetValue();
            // A value that is not a bool leaves the box in its default state.
            if (value is bool) CBX_Value.IsChecked = (bool)value;
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Model.SetValue(Convert.ChangeType(CBX_Value.IsChecked, Model.GenericType));
            }
            catch
            {
            }
        }

        private void CBX_Value_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Model.SetValue(Convert.ChangeType(CBX_Value.IsChecked, Model.GenericType));
            }
            catch
            {
            }
        }
    }
}
