/*
 * Property row that shows a record list read from the bound model. initDetail sets up the label,
 * read-only state, tooltip, changed-value colour, show-in-map checkbox and helper link, then calls
 * refreshValue. refreshValue reads the value with GetValue and, for a DateTime-to-string
 * dictionary, binds listView to that model property. RemoveSelf later drops that binding.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BradeZo.Model;
using BradeZo.UControl;
using BradeZo.Viewer.View;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// PPTListRecord.xaml 的交互逻辑
    /// </summary>
    public partial class PPTListRecord : PPTBaseControl
    {
        /// <summary>
        /// Passes a click on this row to the global property monitor; nothing happens when no
        /// monitor is set.
        /// </summary>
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
            // Uses Hidden rather than Collapsed, so the panel keeps its layout space when Detail
            // does not offer the show-in-map option.
            SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Hidden;
        }

        public override bool GetShowInMapValue()
        {
            if (!Detail.ShowShowInMapBtn)
                return false;
            return (bool)(CBK_ShowInMap.IsChecked);
        }

        public override void SetShowInMapValue(bool show)
        {
            if (!Detail.ShowShowInMapBtn)
                return;
            // Kept in ShowInMapFlag as well as in the checkbox, so a later initDetail can tick the
            // box again.
            ShowInMapFlag = show;
            CBK_ShowInMap.IsChecked = show;
        }
        public PPTListRecord()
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
            // When UseReadOnlyTmp is set, ReadonlyTmp takes precedence over the detail's normal
            // IsReadonly.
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

            // refreshValue is also run for its side effect: this is where the list binding is
            // first made.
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

            // Binds two-way by property path Info.Name against the model. Any other value type is
            // returned without touching listView.
            if (Info != null && value is Dictionary<DateTime, string>)
            {
                listView.SetBinding(ListView.ItemsSourceProperty, new Binding(Info.Name) { Mode = BindingMode.TwoWay, Source = ItemOrDataModel });
            }

            return value;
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
            // Removes the ItemsSource binding so listView stops tracking the model.
            BindingOperations.ClearAllBindings(this.listView);
        }

        private void FButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ShowInMap_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
