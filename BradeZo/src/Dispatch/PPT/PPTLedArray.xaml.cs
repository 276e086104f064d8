/*
 * Shows a property holding a bool[] or List<bool> as a grid with one PPT_Control_LED per element,
 * using star-sized columns of about 30 px and rows of 40 px. The grid is built in two places with
 * the same rule. The SizeChanged handler rebuilds it from OldValue at the new size, and
 * refreshValue rebuilds it from the freshly read value once a width is known. Only the element
 * count shapes the grid, and getPPTValue always returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BradeZo.Model;

namespace BradeZo.Dispatch.PPT;

public partial class PPTLedArray : PPTBaseControl
{
    public PPTLedArray()
    {
        InitializeComponent();
        SizeChanged += PPTLedArray_SizeChanged;
    }
    private bool firstCreate = true;
    /// <summary>
    /// Last size reported by SizeChanged; refreshValue skips building while the width is still 0.
    /// </summary>
    private double actualHeight { get; set; }
    private double actualWidth { get; set; }

    private void PPTLedArray_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        actualWidth = e.NewSize.Width;
        actualHeight = e.NewSize.Height;
        // Everything is cleared first, so each rebuild starts from an empty grid instead of adding
        // to the old one.
        grid.Children.Clear();
        grid.ColumnDefinitions.Clear();
        grid.RowDefinitions.Clear();
        firstCreate = false;

        // colCount stays a double, so the loop creates one column for every whole number below it.
        // Width 90 gives 3 columns; width 95 gives 3.17 and therefore 4 columns, because i = 3 is
        // still below 3.17.
        double colCount = actualWidth / 30;
        int objCount = 0;
        // A value of any other type, including null, gives a count of 0, which leaves one empty
        // row and no LEDs.
        if (OldValue is bool[] oldarr)
        {
            objCount = oldarr.Length;
        }
        else if (OldValue is List<bool> oldList)
        {
            objCount = oldList.Count;
        }

        // With width 90 and 10 elements, 10 / 3 = 3.33 is truncated to 3, and adding 1 gives 4
        // rows filled 3, 3, 3 and 1. With 9 elements the same formula also gives 4 rows, and the
        // last row stays empty.
        var rowCount = (int)(objCount / colCount) + 1;

        for (int i = 0; i < colCount; i++)
        {
            var columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions.Add(columnDefinition);
        }

        for (int i = 0; i < rowCount; i++)
        {
            var rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(40, GridUnitType.Pixel);
            grid.RowDefinitions.Add(rowDefinition);
        }

        var thisRow = 0;
        var thisCol = 0;
        // LEDs are placed left to right and wrap once thisCol reaches colCount, which matches the
        // number of columns created above.
        for (int i = 0; i < objCount; i++)
        {
            var obj = new PPT_Control_LED();

            grid.Children.Add(obj);

            Grid.SetRow(obj, thisRow);
            Grid.SetColumn(obj, thisCol);
            thisCol++;
            if (thisCol >= colCount)
            {
                thisCol = 0;
                thisRow++;
            }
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

        if (IsReadonly)
        {
        }

        // OldValue must be set here, because the resize handler sizes the grid from it rather than
        // reading the model again.
        OldValue = refreshValue();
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
    /// <summary>
    /// Before the first layout actualWidth is 0, so the call from initDetail builds nothing. The
    /// first SizeChanged then builds the grid from OldValue. Once the width is known, the grid is
    /// cleared and rebuilt using the same 30 px column rule as the resize handler.
    /// </summary>
    public override object refreshValue()
    {
        if (ItemOrDataModel == null) return null;
        object ret = GetValue(ItemOrDataModel);
        if (actualWidth != 0)
        {
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            firstCreate = false;
            double colCount = actualWidth / 30;
            int objCount = 0;
            // This is the same counting rule as in the resize handler, but it uses the value just
            // read instead of OldValue.
            if (ret is bool[] oldarr)
            {
                objCount = oldarr.Length;
            }
            else if (ret is List<bool> oldList)
            {
                objCount = oldList.Count;
            }

            var rowCount = (int)(objCount / colCount) + 1;

            for (int i = 0; i < colCount; i++)
            {
                var columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(1, GridUnitType.Star);
                grid.ColumnDefinitions.Add(columnDefinition);
            }

            for (int i = 0; i < rowCount; i++)
            {
                var rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(40, GridUnitType.Pixel);
                grid.RowDefinitions.Add(rowDefinition);
            }

            var thisRow = 0;
            var thisCol = 0;
            for (int i = 0; i < objCount; i++)
            {
                var obj = new PPT_Control_LED();

                grid.Children.Add(obj);

                Grid.SetRow(obj, thisRow);
                Grid.SetColumn(obj, thisCol);
                thisCol++;
                if (thisCol >= colCount)
                {
                    thisCol = 0;
                    thisRow++;
                }
            }
        }

        return ret;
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

    private void ShowInMap_Checked(object sender, RoutedEventArgs e)
    {
    }
}
