/*
 * Property row that edits a number with a slider. initDetail sets the label, read-only styling and
 * optional range, then reads the model value into the slider while the init flag is true.
 * ValueChanged writes slider moves back to the model, either to every item selected in the global
 * property monitor or else to this row's own model. It does so only when the detail asks for live
 * refresh, the row is editable and initialisation is over. getPPTValue reports the slider value as
 * a double.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BradeZo.Model;
using BradeZo.UControl;
using BradeZo.Viewer.View;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// PPTSlider.xaml 的交互逻辑
    /// </summary>
    public partial class PPTSlider : PPTBaseControl
    {
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Global.PropertyMonitor != null)
            {
                Global.PropertyMonitor.ItemMouseDown(this);
            }
        }

        /// <summary>
        /// Hides the base class event with new, so handlers attached through a PPTBaseControl
        /// reference do not receive what OnPropertyChanged raises.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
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

        /// <summary>
        /// True while initDetail runs. ValueChanged ignores slider changes during that time, so
        /// setting the range and initial value does not write back to the model.
        /// </summary>
        bool init = true;

        public PPTSlider()
        {
            InitializeComponent();
        }

        public override void initDetail()
        {
            if (Detail.Type == PropertyDetail.PropertyTypeEnum.UserDefine)
            {
                PPTType.SelecttedBinding(this, this.MainBorder);
            }
            init = true;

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

            if (IsReadonly)
            {
                // Disabling the slider blocks dragging, and opacity 0.65 marks it as read-only.
                slider.IsHitTestVisible = true;
                slider.IsEnabled = false;
                slider.Opacity = 0.65;
            }

            // The range is applied only when both bounds differ from their ±100000 values. For
            // example, min 0 with max 10 sets 0..10, but min 0 with max 100000 leaves the slider's
            // own range untouched.
            if (Detail.Double_min != -100000 && Detail.Double_max != 100000)
            {
                slider.Minimum = Detail.Double_min;
                slider.Maximum = Detail.Double_max;
            }

            // OldValue keeps the raw model value, while the slider shows it clamped to its Minimum
            // and Maximum, which is why the range is set first.
            this.OldValue = refreshValue();
            init = false;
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

            // Non-numeric values leave the slider where it is but are still returned. Outside
            // initDetail, setting Value here raises ValueChanged, which may write the value back
            // to the model.
            if (CoreHelper.IsNumber(value))
            {
                this.slider.Value = Convert.ToDouble(value);
            }

            return value;
        }

        public override object getPPTValue()
        {
            return this.slider.Value;
        }

        public override object getOldValue()
        {
            return OldValue;
        }

        public override void RemoveSelf()
        {
        }

        private void ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsReadonly && !init)
            {
                if (Detail != null && Detail.RefreshByValueChanged)
                {
                    //更新模型
                    if (Global.PropertyMonitor.SelecttedItems.Count > 0)
                    {
                        // With a multi-selection, every selected item gets the same new value. The
                        // row's own model is used only when nothing is selected.
                        foreach (var item in Global.PropertyMonitor.SelecttedItems)
                        {
                            SetValue(item, e.NewValue);
                        }
                    }
                    else
                    {
                        SetValue(ItemOrDataModel, e.NewValue);
                    }
                }
            }
        }

        private void ShowInMap_Checked(object sender, RoutedEventArgs e)
        {
        }
    }

}
