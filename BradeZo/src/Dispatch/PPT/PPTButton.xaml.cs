/*
 * A property-grid row that shows a label and a push button and holds no value of its own. Pressing
 * the button passes the bound item and the property description to the callback in
 * Detail.ButtonFunc. initDetail reads Detail to set up the label, tooltip, button caption,
 * read-only state, show-in-map checkbox and helper link. SetName, GetShowInMapValue and
 * SetShowInMapValue also read Detail without a null check, so Detail must be assigned before any
 * of them runs. refreshValue and getPPTValue both return null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// PPTButton.xaml 的交互逻辑
    /// </summary>
    public partial class PPTButton : PPTBaseControl
    {
        /// <summary>
        /// A mouse press anywhere on the row border is reported to the global property monitor, if
        /// one is set.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(Model.Global.PropertyMonitor != null )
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
            // When the show-in-map option is hidden, the result is false whatever state the
            // checkbox holds.
            if (!Detail.ShowShowInMapBtn) return false;
            return CBK_ShowInMap.IsChecked.Value;
        }

        public override void SetShowInMapValue(bool show)
        {
            if (!Detail.ShowShowInMapBtn) return;
            ShowInMapFlag = show;
            CBK_ShowInMap.IsChecked = show;
        }

        public PPTButton()
        {
            InitializeComponent();
        }

        public override void initDetail()
        {
            // Only user-defined properties get the selection binding on the outer border.
            if (Detail.Type == PropertyDetail.PropertyTypeEnum.UserDefine)
            {
                PPTType.SelecttedBinding(this, MainBorder);
            }

            TextInfo = Detail.Name;
            // When UseReadOnlyTmp is set, ReadonlyTmp overrides the property's own IsReadonly.
            if (Detail.UseReadOnlyTmp) IsReadonly = Detail.ReadonlyTmp;
            else IsReadonly = Detail.IsReadonly;

            propertyInfoText.Text = Detail.Name;
            if(Detail.ToolTip != "") propertyInfoText.ToolTip = Detail.ToolTip;
            // The label is recoloured when the value differs from its default.
            if (!IsDefaultValue) propertyInfoText.Foreground = IsDefaultValueEnumConverter.ChangedColor;

            // The caption falls back to the property name when ButtonName is empty.
            if(Detail.ButtonName != "") button.Content = Detail.ButtonName;
            else button.Content = Detail.Name;

            SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
            // A true flag ticks the box, but a false flag leaves the checkbox in whatever state it
            // already has.
            if (ShowInMapFlag) CBK_ShowInMap.IsChecked = true;

            if (IsReadonly)
            {
                // In read-only mode the button is disabled and dimmed to 65% opacity.
                button.IsEnabled = false;
                button.Opacity = 0.65;
            }

            if(!string.IsNullOrEmpty(Detail.HelperURL))
            {
                HelperButton.Visibility = Visibility.Visible;
                HelperButton.URL = Detail.HelperURL;
            }
        }

        public override object refreshValue()
        {
            return null;
        }

        public override object getPPTValue()
        {
            return null;
        }

        public override object getOldValue()
        {
            return OldValue;
        }

        public override void RemoveSelf()
        {
            
        }

        private void FButton_Click(object sender, RoutedEventArgs e)
        {
            // With no callback set, the click does nothing.
            if (Detail.ButtonFunc != null) Detail.ButtonFunc(ItemOrDataModel, Detail);
        }

        private void ShowInMap_Checked(object sender, RoutedEventArgs e)
        {
        }

        
    }
}
