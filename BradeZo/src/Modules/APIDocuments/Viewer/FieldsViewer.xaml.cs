/*
 * Builds a three-column table of fields under a title. Refresh clears MainGrid, then adds one
 * auto-height row for each FieldsInfo entry, holding a border and read-only text boxes for name,
 * type and comment. CreateTextBlock makes each cell and places it in the grid. Title and
 * FieldsInfo must be set before Refresh for them to appear.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BradeZo.Viewer.View;


namespace BradeZo.Modules.APIDocuments.Viewer
{
    /// <summary>
    /// FieldsViewer.xaml 的交互逻辑
    /// </summary>
    public partial class FieldsViewer : UserControl
    {
        /// <summary>
        /// Light text and mid-grey cell borders, shared by every row.
        /// </summary>
        Brush textblockColor = CoreHelper.ToBrush("#f0f0f0");
        Brush borderColor = CoreHelper.ToBrush("#606060");
        public FieldsViewer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 字段信息, 名字,类型,说明
        /// </summary>
        public List<(string name, int type, string comment)> FieldsInfo { get; set; }
        public string Title { get; set; }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Despite the optional parameter, grid must be non-null, because the box is always added
        /// to it. Row, column and spans are set only when given; otherwise Grid's defaults apply. A
        /// read-only box with no border and a transparent background looks like plain text, but its
        /// content can still be selected.
        /// </summary>
        public TextBox CreateTextBlock(string content, Grid grid = null, int? row = null, int? column = null, int? rowSpan = null, int? columnSpan = null)
        {
            TextBox textBlock = new TextBox();
           
            textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            textBlock.VerticalAlignment = VerticalAlignment.Top;
            textBlock.Background = Brushes.Transparent;
            textBlock.TextAlignment = TextAlignment.Left;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Foreground = textblockColor;
            textBlock.IsReadOnly = true;
            textBlock.BorderThickness=new Thickness(0);
            textBlock.Text = content;
            grid.Children.Add(textBlock);
            if (row != null)
            {
                Grid.SetRow(textBlock, row.Value);
            }
            if (column != null)
            {
                Grid.SetColumn(textBlock, column.Value);
            }
            if (rowSpan != null)
            {
                Grid.SetRowSpan(textBlock, rowSpan.Value);
            }
            if (columnSpan != null)
            {
                Grid.SetColumnSpan(textBlock, columnSpan.Value);
            }
            return textBlock;
        }
        public void Refresh()
        {
            TBK_Title.Text = Title;
            // Children and row definitions are both cleared, so repeated calls rebuild the table
            // instead of stacking rows. A null FieldsInfo leaves the table empty.
            MainGrid.Children.Clear();
            this.MainGrid.RowDefinitions.Clear();
            if (FieldsInfo != null)
            {
                int row = 0;
                foreach (var info in FieldsInfo)
                {
                    //字段
                    var field = info;
                    //行数+1
                    MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto), });
                    var border = new Border();
                    border.BorderThickness = new Thickness(0.7, 0.7, 0.7, 0.7);
                    border.BorderBrush = borderColor;
                    Grid.SetRow(border, row);
                    Grid.SetColumnSpan(border, 3);
                    // The border is added before the cells so that, with equal Z-order, the text
                    // draws above it.
                    MainGrid.Children.Add(border);
                    
                    CreateTextBlock(field.name, MainGrid, row, 0);
                    // The type is an int and is shown as its number; for example, 3 shows as '3'.
                    CreateTextBlock(field.type.ToString(), MainGrid, row, 1);
                    CreateTextBlock(field.comment, MainGrid, row, 2);
                    row++;
                }
            }

        }
    }
}
