/*
 * Dialog that lists a set of parameters for editing and writes the entered values back on Apply.
 * Window_Loaded adds one 25-pixel grid row per ParaType, with a label in column 0 and, in column
 * 1, a CheckBox for bool parameters or a styled TextBox for any other type. Each input keeps its
 * ParaType in Tag. Apply_Click walks the grid children, copies each input into its parameter, and
 * closes. InputsPara must be set before the window loads.
 */
using BradeZo.Core;
using static BradeZo.Model.TaskInfo.Task;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.View.Task;
public partial class TaskTestParaInputView : Window
{
    static Brush textBoxBackground = CoreHelper.ToBrush("#FFFFFF");
    static Brush textBoxBorderBrush = CoreHelper.ToBrush("#383838");
    static Brush textBoxForeground = CoreHelper.ToBrush("#181818");
    public TaskTestParaInputView()
    {
        InitializeComponent();
    }

    public IList<ParaType> InputsPara { get; set; }
    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        int rowIndex = 0;
        // With no parameter list the window closes at once instead of showing an empty grid.
        if (InputsPara is null)
        {
            Close();
            return;
        }
        foreach (var para in InputsPara)
        {
            Grid_Control.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(25)
            });
            // The label shows the mapped parameter name and the short type name, so an Int32
            // parameter reads as its name followed by [Int32].
            TextBlock unit = new TextBlock()
            {
                Style = Application.Current.FindResource("普通文本样式_靠左") as Style,
                Text =  $"{CoreHelper.Map(para.Name)} [{para.Type.Name}]",
                FontSize = 11,
            };
            if (para.Type == typeof(bool))
            {
                CheckBox input = new CheckBox()
                {
                    Style = Application.Current.FindResource("CheckBox_Property") as Style,
                    Tag = para
                };
                Grid.SetRow(input, rowIndex);
                Grid.SetColumn(input, 1);
                Grid_Control.Children.Add(input);
            }
            else
            {
                TextBox input = new TextBox()
                {
                    Style = Application.Current.FindResource("普通文本框样式_UI") as Style,
                    Background = textBoxBackground,
                    BorderBrush = textBoxBorderBrush,
                    Foreground = textBoxForeground,
                    Height = 23,
                    Tag = para
                };
                ControlAttachProperty.SetCornerRadius(input, new CornerRadius(4));
                input.BorderThickness = new Thickness(1);
                Grid.SetRow(input, rowIndex);
                Grid.SetColumn(input, 1);
                Grid_Control.Children.Add(input);
            }
            Grid.SetColumn(unit, 0);
            Grid.SetRow(unit, rowIndex);
            Grid_Control.Children.Add(unit);
            rowIndex++;
        }
    }

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in Grid_Control.Children)
        {
            // TextBox values are stored as the raw string whatever the parameter's type, and
            // Modify is set for every input, whether it changed or not.
            TextBox input = item as TextBox;
            if (input is not null)
            {
                ParaType para = input.Tag as ParaType;
                para.Value = input.Text;
                para.Modify = true;
            }
            CheckBox cInput = item as CheckBox;
            if (cInput is not null)
            {
                ParaType para = cInput.Tag as ParaType;
                // The value stored is the boxed IsChecked; label TextBlocks match neither cast and
                // are passed over.
                para.Value = (object)cInput.IsChecked;
                para.Modify = true;
            }
        }
        Close();
    }
}
