/*
 * Edits one bool field of a restriction with a checkbox. RefreshValue reads the bool through
 * PropertyInfo from Restriction into Enable and ticks the box to match. The box's Checked handler,
 * LostFocus and Unloaded copy the tick back into Enable. SetValue then writes Enable to the
 * restriction, and GetValue returns it. Enable is the state shared by these paths.
 */
using Microsoft.Win32;
using BradeZo.Items.RestrictionType;
using BradeZo.Modules.Algorithm;
using BradeZo.View;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BradeZo.View.Configs
{
    /// <summary>
    /// CheckBoxViewer.xaml 的交互逻辑
    /// </summary>
    public partial class CheckBoxViewer : RestrictionControlType
    {

        public ICanRestrictionDevive RestrictionDevive
        {
            get
            {
                return restrictionDevive;
            }
            set
            {
                restrictionDevive = value;
                if(restrictionDevive != null)
                {
                    
                }
            }
        }

        public List<double> Angles { get; set; } = new List<double>();

        ICanRestrictionDevive restrictionDevive = null;

        public CheckBoxViewer()
        {
            InitializeComponent();
        }

        bool mouseDown = false;

        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = CoreHelper.Map("开关");
            // Until RefreshValue runs, Enable is still false, so the box opens unticked.
            CBX_Value.IsChecked = Enable;
            
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // IsChecked is null only for a three-state box, which this one is not, so .Value
            // holds.
            Enable = CBX_Value.IsChecked.Value;
        }

        private void TB_Value_LostFocus(object sender, RoutedEventArgs e)
        {
            Enable = CBX_Value.IsChecked.Value;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
            // Marking the press handled stops it bubbling to the containing view.
            e.Handled = true; 
        }

        bool enable = false;
        /// <summary>
        /// The checkbox and the restriction never talk directly. A tick reaches the restriction
        /// only after an event has copied it into Enable and SetValue has then been called.
        /// </summary>
        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                enable = value; 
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

        public  override void RefreshValue()
        {
            // The device is stored before the null check, as in the angle editor.
            RestrictionDevive = Device;
            if (Restriction == null || PropertyInfo == null) return;

            var value = PropertyInfo.GetValue(Restriction);
            // Only an actual bool is taken; any other value leaves Enable unchanged.
            if (value is bool)
            {
                Enable = Convert.ToBoolean(value);
                // Enable's setter does not touch the checkbox, so the box is set here as well.
                CBX_Value.IsChecked = Enable;
            }
        }

        public  override void SetValue()
        {
            if (Restriction == null || PropertyInfo == null)
                return;

            
            // This is a reflection write, so if the property's type cannot take a bool, it throws.
            PropertyInfo.SetValue(Restriction, Enable);
        }

        public  override object GetValue()
        {
            //UI上的显示值
            return Enable;
        }

        private void CBX_Value_Checked(object sender, RoutedEventArgs e)
        {
            Enable = CBX_Value.IsChecked.Value;
        }
    }
}
