/*
 * A property-grid row that edits a colour as text next to a swatch, with a dialog picker. The
 * current colour is kept in _color. refreshValue, SetValueEx, the dialog button and the text box's
 * LostFocus each update _color together with the text and a frozen swatch brush. GetValueEx
 * returns _color as a Color or as a new SolidColorBrush. getPPTValue checks the typed text: a
 * valid colour string is converted to the property's type through Info or GInfo. Otherwise the
 * text is reset from OldValue and null is returned.
 */
using BradeZo.UControl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// PPTColorPicker.xaml 的交互逻辑
    /// </summary>
    public partial class PPTColorPicker : PPTBaseControl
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
            // Detail may be null here, in which case the show-in-map row is left unchanged.
            if(Detail != null) SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
        }

        public override bool GetShowInMapValue()
        {
            if (!Detail.ShowShowInMapBtn) return false;
            return CBK_ShowInMap.IsChecked.Value;
        }

        public override void SetShowInMapValue(bool show)
        {
            if (!Detail.ShowShowInMapBtn) return;
            ShowInMapFlag = show;
            CBK_ShowInMap.IsChecked = show;
        }

        public PPTColorPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The field starts as white, so the dialog has a colour to open with before any value is
        /// loaded.
        /// </summary>
        private Color _color = Colors.White;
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
            if (!IsDefaultValue) propertyInfoText.Foreground = IsDefaultValueEnumConverter.ChangedColor;

            SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
            if (ShowInMapFlag) CBK_ShowInMap.IsChecked = true;

            // In read-only mode the text stays selectable but cannot be edited, is dimmed, and the
            // verify control is disabled.
            if (IsReadonly)
            {
                textBox.IsReadOnly  = true;
                textBox.Opacity = 0.65;
                verify.IsEnabled = false;
            }

            // OldValue is the raw model value, a string or a Color, and getPPTValue uses it to
            // restore rejected text.
            OldValue = refreshValue();
        }

        public override object refreshValue()
        {
            if (ItemOrDataModel == null) return null;
            // A value is only read when Info or GInfo describes the property.
            if (Info == null && GInfo == null) return null;
            object v = GetValue(ItemOrDataModel);
            // A string is always shown through ToNormalString, but _color and the swatch change
            // only if isColorString accepts it; otherwise the previous colour stays.
            if (v != null && v is string str)
            {
                textBox.Text = Viewer.View.CoreHelper.ToNormalString(v);
                if (Viewer.View.CoreHelper.isColorString(str))
                { 
                    _color = (Color)ColorConverter.ConvertFromString(str);
                    SolidColorBrush newBack = new SolidColorBrush(_color);
                    // Freezing makes the brush read-only, which lets WPF skip change tracking for
                    // it.
                    newBack.Freeze();
                    Border_Color.Background = newBack;
                }
            }else if (v != null && v is Color color)
            {
                _color = color;
                // Color.ToString gives the #AARRGGBB form, so opaque white appears as #FFFFFFFF.
                textBox.Text = _color.ToString();
                SolidColorBrush newBack = new SolidColorBrush(_color);
                newBack.Freeze();
                Border_Color.Background = newBack;
            }
            return v;
        }

        public override object getPPTValue()
        {
            if (Info == null && GInfo == null) return null;
            PropertyDetail detail = Detail;
            string strValue = textBox.Text;
            object ret = null;
            bool isColor = true;

            // The text is validated with the same isColorString test that refreshValue and
            // textBox_LostFocus use.
            if (!Viewer.View.CoreHelper.isColorString(strValue)) isColor = false;

            if(!isColor)
            {
                // Rejected text is replaced with the loaded value when OldValue is a string or a
                // Color; for any other OldValue the typed text stays, and null is returned either
                // way.
                if (OldValue is string)
                {
                    textBox.Text = Viewer.View.CoreHelper.ToNormalString(OldValue as string);
                }else if (OldValue is Color color)
                {
                    textBox.Text = color.ToString();
                }
                return null;
            }
            else
            {
                // Info takes precedence over GInfo, and fromString converts the text to the
                // property's own type.
                if (Info != null) ret = Viewer.View.CoreHelper.fromString(strValue, Info);
                else if (GInfo != null) ret = Viewer.View.CoreHelper.fromString(strValue, GInfo.Type);
                return ret;
            }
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
            WindowsAddition.ColorPickerFrm colorFrm = new WindowsAddition.ColorPickerFrm(_color);
            // ShowDialog returns a nullable bool, and only an explicit true applies the choice, so
            // cancelling leaves text, swatch and _color unchanged.
            if(colorFrm.ShowDialog() == true)
            {
                _color = colorFrm.SelectedColor;
                textBox.Text = _color.ToString();
                SolidColorBrush newBack = new SolidColorBrush(_color);
                newBack.Freeze();
                Border_Color.Background = newBack;
                ManualChanged = true;
            }
        }

        public override void SetValueEx(object value)
        {
            // Only a brush or a Color updates the display; any other value leaves it as it is.
            if(value is SolidColorBrush scv)
            {
                _color = scv.Color;
                textBox.Text = scv.Color.ToString();
                SolidColorBrush newBack = new SolidColorBrush(scv.Color);
                newBack.Freeze();
                Border_Color.Background = newBack;
            }else if(value is Color color)
            {
                _color = color;
                textBox.Text = color.ToString();
                SolidColorBrush newBack = new SolidColorBrush(_color);
                newBack.Freeze();
                Border_Color.Background = newBack;
            }
            // OldValue is replaced even when the value was neither a brush nor a Color.
            OldValue = value;
        }

        public override object GetValueEx(Type type)
        {
            try
            {
                if (type == typeof(SolidColorBrush))
                {
                    // Each request builds a new, unfrozen brush from the current _color.
                    SolidColorBrush colorBrush = new SolidColorBrush(_color);
                    return colorBrush;
                }
                else if (type == typeof(Color))
                {
                    return _color;
                }
            }catch(Exception ex)
            {
                // If building the result throws, the display is reset from OldValue and null is
                // returned.
                SetValueEx(OldValue);
            }
            // Requests for any other type also fall through to null.
            return null;
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that fails the check leaves _color and the swatch unchanged; only accepted text
            // updates them and marks the row as changed.
            if(Viewer.View.CoreHelper.isColorString(textBox.Text))
            {
                _color = (Color)ColorConverter.ConvertFromString(textBox.Text);
                SolidColorBrush newBack = new SolidColorBrush(_color);
                newBack.Freeze();
                Border_Color.Background = newBack;
                ManualChanged = true;
            }
        }

        private void ShowInMap_Checked(object sender, RoutedEventArgs e)
        {
        }

        
    }
}
