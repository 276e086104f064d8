/*
 * Shows one property as a labelled combo box and converts between the stored value and the box's
 * selection. initDetail sets the label, read-only state and show-in-map toggle, fills the items
 * from a fixed list or a dynamic provider, and then keeps the result of refreshValue as OldValue.
 * refreshValue reads the model value, optionally passes it through ValueInvertConverter, and
 * selects by position or by string depending on ComboBoxValueType. getPPTValue maps the current
 * selection back to a value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BradeZo.Model;
using BradeZo.UControl;

namespace BradeZo.Dispatch.PPT;

public partial class PPTComboBox : PPTBaseControl
{
    public PPTComboBox()
    {
        InitializeComponent();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public override void initDetail()
    {
        if (Detail.Type == PropertyDetail.PropertyTypeEnum.UserDefine)
        {
            PPTType.SelecttedBinding(this, MainBorder);
        }
        TextInfo = Detail.Name;

        if (Detail.UseReadOnlyTmp)
            IsReadonly = Detail.ReadonlyTmp;
        else
            IsReadonly = Detail.IsReadonly;
        propertyInfoText.Text = Detail.Name;
        if (Detail.ToolTip != "")
            propertyInfoText.ToolTip = Detail.ToolTip;
        if (!IsDefaultValue)
            propertyInfoText.Foreground = IsDefaultValueEnumConverter.ChangedColor;

        SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
        if (ShowInMapFlag)
            CBK_ShowInMap.IsChecked = true;

        // Clearing first keeps a repeated initDetail from appending the same items a second time.
        comboBox.Items.Clear();
        if (Detail.ComboBoxDynamic == null)
        {
            // The binding action runs before ComboList is read, so anything it changes on Detail
            // is what gets copied into the box.
            if (Detail.ComboListBindingAction != null)
                Detail.ComboListBindingAction.Invoke(ItemOrDataModel, Detail);

            foreach (var item in Detail.ComboList)
            {
                comboBox.Items.Add(item);
            }
        }
        else
        {
            // A dynamic provider takes precedence, so ComboList and ComboListBindingAction are not
            // used in this branch.
            var list = Detail.ComboBoxDynamic.Invoke(Detail);
            foreach (var item in list)
            {
                comboBox.Items.Add(item);
            }
        }

        // ComboBox.IsReadOnly only affects the editable text; turning off hit testing and focus is
        // what blocks mouse and keyboard selection, and the lower opacity marks the box as
        // inactive.
        if (IsReadonly)
        {
            comboBox.IsReadOnly = true;
            comboBox.IsHitTestVisible = false;
            comboBox.Focusable = false;
            comboBox.Opacity = 0.65;
        }

        // The items must already be in place here, because the selection is matched against them.
        OldValue = refreshValue();

        if (!string.IsNullOrEmpty(Detail.HelperURL))
        {
            HelperButton.Visibility = Visibility.Visible;
            HelperButton.URL = Detail.HelperURL;
        }
    }

    public override void SetName(string name)
    {
        Name = name;
        propertyInfoText.Text = name;
        SP_ShowInMap.Visibility = Detail.ShowShowInMapBtn ? Visibility.Visible : Visibility.Collapsed;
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

    private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Global.PropertyMonitor != null)
        {
            Global.PropertyMonitor.ItemMouseDown(this);
        }
    }
    public override object refreshValue()
    {
        if (ItemOrDataModel == null) return null;

        object ret = GetValue(ItemOrDataModel);

        if (Detail.ValueInvertConverter != null)
            ret = Detail.ValueInvertConverter.Invoke(ItemOrDataModel, ret);

        if (Detail.ComboBoxValueType == PropertyDetail.ComboBoxValueTypeEnum.Index)
        {
            // An int or enum value becomes the selected position, so 2 selects the third item;
            // values of any other type leave the selection as it was.
            if (ret is int || ret is Enum)
            {
                comboBox.SelectedIndex = (int)ret;
            }
        }
        else if(Detail.ComboBoxValueType == PropertyDetail.ComboBoxValueTypeEnum.String)
        {
            if (ret is string)
            {
                // The string is assigned as SelectedItem, so it selects something only when one of
                // the items equals it.
                comboBox.SelectedItem = ret;
            }
        }

        // Setting the selection above can raise SelectionChanged, whose handler sets
        // ManualChanged; resetting it afterwards keeps a refresh from counting as a manual change.
        ManualChanged = false;
        return ret;
    }

    public override object getPPTValue()
    {
        // 情况1：Info != null
        if (Info != null)
        {
            // For an enum-typed property the position becomes the enum value with that numeric
            // value: index 2 gives the member whose value is 2, and no selection (-1) gives -1.
            // This check comes before ComboBoxValueType.
            if (Info.PropertyType.IsEnum)
            {
                return Enum.ToObject(Info.PropertyType, comboBox.SelectedIndex);
            }
        }

        // 情况2：GInfo != null
        if (GInfo != null)
        {
            if (GInfo.Type.IsEnum)
            {
                return Enum.ToObject(GInfo.Type, comboBox.SelectedIndex);
            }
        }

        if (Detail.ComboBoxValueType == PropertyDetail.ComboBoxValueTypeEnum.Index)
        {
            return comboBox.SelectedIndex;
        }
        else if (Detail.ComboBoxValueType == PropertyDetail.ComboBoxValueTypeEnum.String)
        {
            return comboBox.SelectedItem;
        }
        return comboBox.SelectedIndex;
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
        ManualChanged = true;
    }

    private void ShowInMap_Checked(object sender, RoutedEventArgs e)
    {
    }
}
