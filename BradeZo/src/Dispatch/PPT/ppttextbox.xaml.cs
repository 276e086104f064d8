/*
 * Binds one editable property to a text box. refreshValue reads the bound value into the box, the
 * user edits it, and getPPTValue validates, converts, clamps and scales the text back into a
 * value, falling back to OldValue on bad input. ManualChanged records whether the text was edited
 * since the last programmatic refresh. SetValueEx and GetValueEx give a separate, type-driven path
 * for double, int, string, Thickness and CornerRadius that does not use Detail. Numbers are shown
 * multiplied by NumberInputScale and written back multiplied by NumberOutputScale.
 */
using MySqlX.XDevAPI.Relational;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// PPTTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class PPTTextBox : PPTBaseControl
    {
        /// <summary>
        /// Reports the press to the shared property monitor, if one is registered.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Model.Global.PropertyMonitor != null)
            {
                Model.Global.PropertyMonitor.ItemMouseDown(this);
            }
        }

        /// <summary>
        /// WPF rejects a Name that is not a valid identifier; in that case the prefixed form is
        /// tried, while the label still shows the name as given.
        /// </summary>
        public override void SetName(string name)
        {
            try { Name = name; } //暂时的处理措施，将用_来特殊处理名称
            catch { Name = "T_" + name;  }

            propertyInfoText.Text = name;
            if (Detail != null) this.SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// When the detail hides the map toggle, reading yields false and writing is ignored.
        /// </summary>
        public override bool GetShowInMapValue()
        {
            if (!Detail.ShowShowInMapBtn) return false;
            return CBK_ShowInMap.IsChecked.Value;
        }
        public override void SetShowInMapValue(bool show)
        {
            if (!Detail.ShowShowInMapBtn) return;
            // ShowInMapFlag is kept as well so that initDetail can restore the check box.
            ShowInMapFlag = show;   
            CBK_ShowInMap.IsChecked = show;
        }
        public PPTTextBox()
        {
            
            InitializeComponent();
        }

        /// <summary>
        /// Applies Detail to the control and ends by capturing OldValue through refreshValue, so
        /// OldValue is the bound value at setup time, or null if no model is bound yet.
        /// </summary>
        public override void initDetail()
        {
            if (Detail.Type == PropertyDetail.PropertyTypeEnum.UserDefine)
            {
                PPTType.SelecttedBinding(this, MainBorder);
            }
            TextInfo = Detail.Name;

            // A temporary read-only setting overrides the detail's own one when UseReadOnlyTmp is
            // set.
            if (Detail.UseReadOnlyTmp) IsReadonly = Detail.ReadonlyTmp;
            else IsReadonly = Detail.IsReadonly;

            propertyInfoText.Text = Detail.Name;

            if (Detail.ToolTip != "") propertyInfoText.ToolTip = Detail.ToolTip;

            // Colours the label when the value is marked as differing from its default.
            if (IsDefaultValue == false)
                this.propertyInfoText.Foreground = IsDefaultValueEnumConverter.ChangedColor;

            SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
            if (ShowInMapFlag) CBK_ShowInMap.IsChecked = true;
            // Read-only input is dimmed as well as locked.
            if (IsReadonly)
            {
                textBox.IsReadOnly = true;
                textBox.Opacity = 0.65;
            }
            // OldValue is the fallback that getPPTValue restores when later input fails
            // validation.
            OldValue = refreshValue();

            if (string.IsNullOrEmpty(Detail.HelperURL) == false)
            {
                HelperButton.Visibility = Visibility.Visible;
                HelperButton.URL = Detail.HelperURL;
            }
        }
        public override object refreshValue()
        {
            // No value is read while there is no bound model or no property metadata, and the text
            // box is left as it is.
            if      (ItemOrDataModel == null) return null;
            else if (Info == null && GInfo == null) return null;
            object value = GetValue(ItemOrDataModel);
            if (Detail.ValueInvertConverter != null) value = Detail.ValueInvertConverter(ItemOrDataModel, value);
            if (Detail.ValueCheckType == PropertyDetail.ValueCheckTypeEnum.Number)
            {
                // Example: a stored 0.25 with NumberInputScale 100 becomes the double 25 before
                // display.
                if (CoreHelper.IsNumber(value) && Detail.NumberInputScale != 1)
                {
                    double db = Convert.ToDouble(value);
                    value = db * Detail.NumberInputScale;
                }
                if (CoreHelper.IsNumber(value))
                {
                    // A number equal to its type's MinValue or MaxValue is shown as the mapped
                    // "not set" text; for example, an int of Int32.MaxValue with scale 1. After
                    // scaling, the value is a double, so only the double limits can match.
                    if ((
                            (value.GetType() == typeof(float) && ((float)value == Single.MinValue || (float)value == Single.MaxValue))
                         || (value.GetType() == typeof(double) && ((double)value == Double.MinValue || (double)value == Double.MaxValue))
                         || (value.GetType() == typeof(int) && ((int)value == Int32.MinValue || (int)value == Int32.MaxValue))
                         || (value.GetType() == typeof(short) && ((short)value == Int16.MinValue || (short)value == Int16.MaxValue))
                         || (value.GetType() == typeof(byte) && ((byte)value == Byte.MinValue || (byte)value == Byte.MaxValue))
                         || (value.GetType() == typeof(long) && ((long)value == Int64.MinValue || (long)value == Int64.MaxValue))
                            )
                    )
                    {
                        textBox.Text = CoreHelper.Map("未设置");
                        // Assigning Text fires textBox_TextChanged, which sets ManualChanged.
                        // Clearing the flag afterwards keeps a refresh from counting as a user
                        // edit.
                        ManualChanged = false;
                        return value;
                    }
                }

            }

            textBox.Text = CoreHelper.ToNormalString(value);
            ManualChanged = false;
            return value;
        }
        /// <summary>
        /// Returns null when the input fails validation, after putting the old value back into the
        /// box; otherwise it returns the converted, clamped and scaled value.
        /// </summary>
        public override object getPPTValue()
        {
            if (Info == null && GInfo == null) return null;
            PropertyDetail detail = Detail;
            string input = textBox.Text;
            object value = null;
            bool isNumber = false;
            bool correct = true;
            // NormalString accepts any text; only the other listed check types validate the input.
            if (detail.ValueCheckType == PropertyDetail.ValueCheckTypeEnum.NormalString)
            {

            }
            else if (detail.ValueCheckType == PropertyDetail.ValueCheckTypeEnum.Integer)
            {
                if (CoreHelper.isInteger(input) == false) correct = false;
            }
            else if (detail.ValueCheckType == PropertyDetail.ValueCheckTypeEnum.Number)
            {
                if (CoreHelper.isNumber(input) == false)
                {
                    correct = false;
                }
                else
                {
                    isNumber = true;
                }

            }
            else if (detail.ValueCheckType == PropertyDetail.ValueCheckTypeEnum.ColorString)
            {
                if (CoreHelper.isColorString(input) == false) correct = false;
            }
            else if (detail.ValueCheckType == PropertyDetail.ValueCheckTypeEnum.IPAddr)
            {
                if (CoreHelper.isIpAddr(input) == false) correct = false;
            }
            else if (detail.ValueCheckType == PropertyDetail.ValueCheckTypeEnum.IPPort)
            {
                if (CoreHelper.isPort(input) == false) correct = false;
            }

            if (correct == false)
            {
                // If the old value was an unset sentinel, the box goes back to the "not set" text
                // and the sentinel itself is returned instead of null.
                if (CoreHelper.IsNumber(OldValue))
                {
                    if ((
                        (OldValue.GetType() == typeof(float) && ((float)OldValue == Single.MinValue || (float)OldValue == Single.MaxValue))
                     || (OldValue.GetType() == typeof(double) && ((double)OldValue == Double.MinValue || (double)OldValue == Double.MaxValue))
                     || (OldValue.GetType() == typeof(int) && ((int)OldValue == Int32.MinValue || (int)OldValue == Int32.MaxValue))
                     || (OldValue.GetType() == typeof(short) && ((short)OldValue == Int16.MinValue || (short)OldValue == Int16.MaxValue))
                     || (OldValue.GetType() == typeof(byte) && ((byte)OldValue == Byte.MinValue || (byte)OldValue == Byte.MaxValue))
                     || (OldValue.GetType() == typeof(long) && ((long)OldValue == Int64.MinValue || (long)OldValue == Int64.MaxValue))
                        )
                    )
                    {
                        textBox.Text = CoreHelper.Map("未设置");
                        return OldValue;
                    }
                }
                textBox.Text = CoreHelper.ToNormalString(OldValue);
                return null;
            }
            // Conversion uses the property's own info when present, otherwise the type carried by
            // GInfo.
            if (Info != null) value = CoreHelper.fromString(input, Info);
            else if (GInfo != null) value = CoreHelper.fromString(input, GInfo.Type);

            if (detail != null)
            {
                // Clamping is skipped only while Double_min is 100000 and Double_max is -100000;
                // any other pair bounds numeric results. Example: bounds 0 to 10 and input "15"
                // give Double_max.
                if (detail.Double_min != 100000 || detail.Double_max != -100000)
                {
                    if (value is int || value is short || value is byte || value is long 
                      || value is uint || value is ushort || value is ulong
                      || value is float || value is double || value is decimal)
                    {
                        if (Convert.ToDouble(value) < detail.Double_min) value = detail.Double_min;
                        if (Convert.ToDouble(value) > detail.Double_max) value = detail.Double_max;
                    }
                }
                
            }
            // Output scaling runs after clamping, so the bounds apply to the number as typed.
            // Example: input "25" with NumberOutputScale 0.01 returns the double 0.25, undoing an
            // input scale of 100.
            if (isNumber && detail.NumberOutputScale != 1)
            {
                double db = Convert.ToDouble(value);
                db *= detail.NumberOutputScale;
                value = db;
            }
            return value;
        }
        public override object getOldValue()
        {
            return OldValue;
        }
        public override void RemoveSelf()
        {

        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This also fires for programmatic assignments, which is why refreshValue clears the
            // flag afterwards.
            ManualChanged = true;
        }
        /// <summary>
        /// 通过输入值设置 UI 上的内容
        /// </summary>
        public override void SetValueEx(object value)
        {
            // Types other than the five listed leave the text unchanged, but OldValue is updated
            // in every case, so a later parse failure in GetValueEx restores this value.
            if (value is double)
            {
                double val = (double)value;
                textBox.Text = val.ToString();
            }
            else if (value is int)
            {
                int val = (int)value;
                textBox.Text = val.ToString();
            }
            else if (value is string)
            {
                string val = value as string;
                textBox.Text = val;
            }
            else if (value is Thickness)
            {
                Thickness val = (Thickness)value;
                textBox.Text = val.ToString();
            }
            else if (value is CornerRadius)
            {
                CornerRadius val = (CornerRadius)value;
                textBox.Text = val.ToString();
            }
            OldValue = value;
        }
        /// <summary>
        /// 报告 UI 上的当前内容，转换为指定的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public override object GetValueEx(Type type)
        {
            // Thickness and CornerRadius need exactly four comma-separated numbers, with empty
            // entries dropped, so "1,,2,3,4" counts as four. Any other count, or a type not
            // listed, yields null. A failed conversion puts OldValue back into the box and also
            // yields null.
            try
            {
                if (type == typeof(double))
                {
                    double val = Convert.ToDouble(textBox.Text);
                    return val;
                }
                else if (type == typeof(int))
                {
                    int val = Convert.ToInt32(textBox.Text);
                    return val;
                }
                else if (type == typeof(string))
                {
                    return textBox.Text;
                }
                else if (type == typeof(Thickness))
                {
                    string[] vals = textBox.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length == 4)
                    {
                        double[] v = new double[4];
                        for (int i = 0; i < 4; i++)
                        {
                            v[i] = Convert.ToDouble(vals[i]);
                        }
                        Thickness val = new Thickness(v[0], v[1], v[2], v[3]);
                        return val;
                    }
                }
                else if (type == typeof(CornerRadius))
                {
                    string[] vals = textBox.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vals.Length == 4)
                    {
                        double[] v = new double[4];
                        for (int i = 0; i < 4; i++)
                        {
                            v[i] = Convert.ToDouble(vals[i]);
                        }
                        CornerRadius val = new CornerRadius(v[0], v[1], v[2], v[3]);
                        return val;
                    }
                }
            }
            catch
            {
                SetValueEx(OldValue);
            }
            return null;
        }

        private void ShowInMap_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Enter inserts a line break at the caret position; plain Enter is left to the
            // text box.
            if (e.Key == Key.Enter)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    int idx = textBox.SelectionStart;
                    textBox.Text = textBox.Text.Substring(0, idx) + Environment.NewLine + textBox.Text.Substring(idx);
                }
            }
        }
    }
}
