/*
 * Shows a property as a labelled list view bound to the Items of an EditableInfoType value.
 * initDetail sets the label, read-only state and show-in-map toggle and keeps the result of
 * refreshValue as OldValue. refreshValue creates the binding, and RemoveSelf clears it. Selecting
 * a row stores it in selected and passes it to Detail.ListSelectionChanged.
 */
using BradeZo.UControl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using BradeZo.Model;

namespace BradeZo.Dispatch.PPT;
/// <summary>
/// PPTEditorListRecord.xaml 的交互逻辑
/// </summary>
public partial class PPTEditorListRecord : PPTBaseControl
{
    public PPTEditorListRecord()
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

        if (IsReadonly)
        {
        }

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

    /// <summary>
    /// Row currently chosen in the list view, or null when nothing is selected or the selection is
    /// not an EditableItemType; only listView_SelectionChanged sets it.
    /// </summary>
    EditableItemType selected = null;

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

        // The binding is made only when Info is set and the value is an EditableInfoType; in every
        // other case the list view keeps the ItemsSource it already had.
        if (Info != null)
        {
            if (ret is EditableInfoType etIT)
            {
                // The list view reads Items through a binding whose source is the value object
                // itself, not a list copied here.
                Binding binding = new Binding("Items");
                binding.Source = etIT;
                binding.Mode = BindingMode.Default;
                listView.SetBinding(ItemsControl.ItemsSourceProperty, binding);
            }
        }

        return ret;
    }

    public override object getPPTValue()
    {
        // Always returns null, whatever the list view contains.
        return null;
    }

    public override object getOldValue()
    {
        return OldValue;
    }

    public override void RemoveSelf()
    {
        // Clearing the bindings detaches the list view from the value object that refreshValue
        // bound it to.
        BindingOperations.ClearAllBindings(listView);
    }
    private void FButton_Click(object sender, RoutedEventArgs e)
    {
    }
    private void ShowInMap_Checked(object sender, RoutedEventArgs e)
    {
    }
    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
    }
    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
    }
    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
    }

    private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        selected = listView.SelectedItem as EditableItemType;
        if (Detail.ListSelectionChanged != null)
            Detail.ListSelectionChanged.Invoke(ItemOrDataModel, selected);

    }
}
