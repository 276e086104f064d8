/*
 * A property-grid row that edits a boolean property through a checkbox. initDetail sets up the
 * label, read-only state, show-in-map checkbox and helper link from Detail. It then calls
 * refreshValue, which loads the current value from ItemOrDataModel, and stores the result as
 * OldValue. getPPTValue reports the checkbox state so it can be compared with OldValue.
 * ManualChanged records whether the checkbox was ticked after the last refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// PPTCheckBox.xaml 的交互逻辑
    /// </summary>
    public partial class PPTCheckBox : PPTBaseControl
    {
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Model.Global.PropertyMonitor != null)
            {
                Model.Global.PropertyMonitor.ItemMouseDown(this);
            }
        }

        public override void SetName(string name)
        {
            base.Name = name;
            propertyInfoText.Text = name;
            SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
        }

        public override bool GetShowInMapValue()
        {
            if (!Detail.ShowShowInMapBtn) return false;
            // When the show-in-map option is hidden, the result is false whatever state the
            // checkbox holds.
            return CBK_ShowInMap.IsChecked.Value;
        }

        public override void SetShowInMapValue(bool show)
        {
            if (!Detail.ShowShowInMapBtn) return;
            ShowInMapFlag = show;
            CBK_ShowInMap.IsChecked = show;
        }

        public PPTCheckBox()
        {
            InitializeComponent();
        }

        public override void initDetail()
        {
            if (Detail.Type == PropertyDetail.PropertyTypeEnum.UserDefine)
            {
                PPTType.SelecttedBinding(this, MainBorder);
            }

            TextInfo = Detail.Name;
            if (Detail.UseReadOnlyTmp) IsReadonly = Detail.ReadonlyTmp;
            else IsReadonly = Detail.IsReadonly;

            propertyInfoText.Text = Detail.Name;
            if(Detail.ToolTip != "") propertyInfoText.ToolTip = Detail.ToolTip;
            // The label is recoloured when the value differs from its default.
            if (!IsDefaultValue) propertyInfoText.Foreground = IsDefaultValueEnumConverter.ChangedColor;

            SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
            if (ShowInMapFlag) CBK_ShowInMap.IsChecked = true;

            if (IsReadonly)
            {
                // In read-only mode clicks are blocked through hit testing instead of disabling
                // the control, and the box is dimmed to 65% opacity.
                checkBox.IsHitTestVisible = false;
                checkBox.Opacity = 0.65;
            }

            // OldValue is the raw object read from the model, not the checkbox state, and it can
            // be null or a non-bool.
            OldValue = refreshValue();

            if (!string.IsNullOrEmpty(Detail.HelperURL))
            {
                HelperButton.Visibility = Visibility.Visible;
                HelperButton.URL = Detail.HelperURL;
            }
        }

        public override object refreshValue()
        {
            // With no bound model nothing is read, and the checkbox keeps its current state.
            if (ItemOrDataModel == null) return null;
            object v = GetValue(ItemOrDataModel);
            // A null or non-bool value is returned as is, without touching the checkbox or
            // ManualChanged.
            if (v is bool)
            {
                checkBox.IsChecked = (bool)v;
                // The flag is cleared after IsChecked is assigned, so a change-marking handler
                // raised by that assignment does not leave a programmatic load counted as a user
                // edit.
                ManualChanged = false;
            }
            return v;
        }

        public override object getPPTValue()
        {
            // The nullable IsChecked is returned boxed, without conversion.
            return checkBox.IsChecked;
        }

        public override object getOldValue()
        {
            return OldValue;
        }

        public override void RemoveSelf()
        {

        }

        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            // Marks the row as changed by the user; refreshValue clears the flag again.
            ManualChanged = true;
        }

        private void ShowInMap_Checked(object sender, RoutedEventArgs e)
        {
        }

        
    }
}
