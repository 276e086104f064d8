/*
 * Property row for a multi-select combo box whose value is a list of strings. initDetail fills the
 * choices from Detail.ComboList, optionally letting Detail.ComboListBindingAction act on it for
 * the current model first. It then applies read-only styling and records OldValue through
 * refreshValue. refreshValue pushes the model's list into the selection and clears ManualChanged,
 * while user selection changes set it again. getPPTValue reads the current selection back as a new
 * list, and the Loaded handler repeats the OldValue capture.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BradeZo.Model;
using BradeZo.UControl;
using BradeZo.Viewer.View;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// PPTMultiComboBox.xaml 的交互逻辑
    /// </summary>
    public partial class PPTMultiComboBox : PPTBaseControl
    {
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Global.PropertyMonitor != null)
            {
                Global.PropertyMonitor.ItemMouseDown(this);
            }
        }

        public override void SetName(string name)
        {
            this.Name = name;
            this.propertyInfoText.Text = name;
            SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Hidden;
        }

        public override bool GetShowInMapValue()
        {
            // Reports false whenever the show-in-map option is not offered, whatever the checkbox
            // holds.
            if (!Detail.ShowShowInMapBtn)
                return false;
            return (bool)(CBK_ShowInMap.IsChecked);
        }

        public override void SetShowInMapValue(bool show)
        {
            if (!Detail.ShowShowInMapBtn)
                return;
            ShowInMapFlag = show;
            CBK_ShowInMap.IsChecked = show;
        }
        public PPTMultiComboBox()
        {
            InitializeComponent();
        }

        public override void initDetail()
        {
            if (Detail.Type == PropertyDetail.PropertyTypeEnum.UserDefine)
            {
                PPTType.SelecttedBinding(this, this.MainBorder);
            }
            this.TextInfo = Detail.Name;
            if (Detail.UseReadOnlyTmp)
                this.IsReadonly = Detail.ReadonlyTmp;
            else
                this.IsReadonly = Detail.IsReadonly;
            propertyInfoText.Text = Detail.Name;

            if (Detail.ToolTip != "")
                this.propertyInfoText.ToolTip = Detail.ToolTip;
            if (!IsDefaultValue)
                propertyInfoText.Foreground = IsDefaultValueEnumConverter.ChangedColor;
            SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Hidden;
            if (ShowInMapFlag)
                CBK_ShowInMap.IsChecked = true;

            List<string> list = new List<string>();

            // Must run before the copy below, since it receives the model and Detail and can
            // change the ComboList read next.
            if (Detail.ComboListBindingAction != null)
                Detail.ComboListBindingAction(ItemOrDataModel, Detail);
           
                foreach (var item in Detail.ComboList)
            {
                list.Add(item);
            }

           
            // ItemsSource gets a copy, so later changes to Detail.ComboList do not show up until
            // initDetail runs again.
            comboBox.ItemsSource = list;

            if (IsReadonly)
            {
                comboBox.IsReadOnly = true;
                comboBox.Opacity = 0.65;
            }

            this.OldValue = refreshValue();

            if (!String.IsNullOrEmpty(Detail.HelperURL))
            {
                HelperButton.Visibility = Visibility.Visible;
                HelperButton.URL = Detail.HelperURL;
            }
        }

        public override object refreshValue()
        {
            if (ItemOrDataModel == null)
            {
                return null;
            }
            object value = GetValue(ItemOrDataModel);
            // Applied before the type check below, so a converter can turn another stored form
            // into the List<string> that gets selected.
            if (Detail.ValueInvertConverter != null)
                value = Detail.ValueInvertConverter(ItemOrDataModel, value);

            try
            {
                if (comboBox.SelectedItems != null)
                {
                    // Only a List<string> replaces the selection; any other value, including null,
                    // leaves the current selection as it is. Errors while selecting are swallowed.
                    if (value is List<string> strList)
                    {
                        comboBox.SelectedItems.Clear();
                        foreach (var item in strList)
                        {
                            comboBox.SelectedItems.Add(item);
                        }

                    }
                }
            }
            catch { }

            // Reset after the selection is set, because each SelectedItems change fires
            // comboBox_SelectionChanged and marks the row as edited. Without this reset, a refresh
            // would look like a user edit.
            ManualChanged = false;
            return value;
        }

        public override object getPPTValue()
        {
            List<string> list = new List<string>();
            if (comboBox.SelectedItems != null)
            {
                foreach (var item in comboBox.SelectedItems)
                {
                    // Items that are not strings become null entries. An empty selection yields an
                    // empty list, never null.
                    list.Add(item as string);
                }
            }

            return list;
        }

        public override object getOldValue()
        {
            return OldValue;
        }

        public override void RemoveSelf()
        {
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ManualChanged = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Captures OldValue and the selection again once the control is loaded, so OldValue
            // matches the model at that point.
            this.OldValue = refreshValue();
        }

        private void ShowInMap_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
