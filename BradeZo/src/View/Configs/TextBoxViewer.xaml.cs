/*
 * Shows one property of a restriction object as text. RefreshValue reads the property named by
 * PropertyInfo from Restriction by reflection into Value and TB_Value. Typed text reaches Value
 * when the box loses focus or the control unloads. SetValue passes Value and PropertyInfo to
 * CoreHelper.fromString and writes the result back to the property; GetValue returns the string
 * Value unchanged.
 */
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BradeZo.View.Configs
{
    /// <summary>
    /// TextBoxViewer.xaml 的交互逻辑
    /// </summary>
    public partial class TextBoxViewer : RestrictionControlType
    {
        public ICanRestrictionDevive RestrictionDevive
        {
            get => restrictionDevive;
            set
            {
                restrictionDevive = value;
                if (restrictionDevive != null)
                {
                }
            
            }
        }

        public List<double> Angles { get; set; } = new List<double>();

        ICanRestrictionDevive restrictionDevive = null;

        public TextBoxViewer()
        {
            InitializeComponent();
        }

        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = CoreHelper.Map("值");
            // Value starts as an empty string, so a control loaded before RefreshValue shows an
            // empty box.
            TB_Value.Text = Value.ToString();
            if (string.IsNullOrEmpty(TB_Value.Text)) TB_Value.Text = "";
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Value = TB_Value.Text;
        }

        private void TB_Value_LostFocus(object sender, RoutedEventArgs e)
        {
            Value = TB_Value.Text;
        }

        bool mouseDown = false;

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
            // Marks the press handled so it does not bubble up to parent elements.
            e.Handled = true;
        }

        string _value = "";

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged();
            }
        }
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseDown = false;
        }

        private void Border_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        public override void RefreshValue()
        {
            // The device is copied in before the early return, so it is updated even when no
            // restriction or property is set.
            RestrictionDevive = Device;
            if (Restriction == null || PropertyInfo == null) return;
            var obj = PropertyInfo.GetValue(Restriction);
            // A null property value becomes an empty string.
            Value = obj?.ToString() ?? "";
            TB_Value.Text = Value;

        }

        public override void SetValue()
        {
            if (Restriction == null || PropertyInfo == null) return;
            // Nothing is written when Restriction or PropertyInfo is missing.
            PropertyInfo.SetValue(Restriction, CoreHelper.fromString(Value, PropertyInfo));
        }

        public override object GetValue()
        {
            return Value;
        }
    }
}
