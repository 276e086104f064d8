/*
 * Lets the user browse one Agv's data parsers, filtered by send or receive direction, and view
 * each parser's root items as colour-highlighted JSON text. The list LV is bound to DataParsers,
 * which is rebuilt from Agv.DataParsers when the window loads and whenever a direction button
 * changes Mode. Selecting a parser builds a row of numbered buttons in SP_Paras, one per root
 * item, highlights the last button and renders its item. Clicking another button moves the
 * highlight and renders that item instead. ShowNormal turns the item's JSON into a FlowDocument
 * line by line, and the shared offset field keeps the rich text box's scroll position when
 * switching between items.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Modules.DataParserViewer
{
    /// <summary>
    /// DataParserViewerWin.xaml 的交互逻辑
    /// </summary>
    public partial class DataParserViewerWin : Window
    {
        /// <summary>
        /// Chooses which branch LV_SelectionChanged runs when a parser is selected; only Normal
        /// builds buttons and text.
        /// </summary>
        public enum ShowModeEnum { Normal, ObjectView }

        #region 公共属性

        /// <summary>
        /// Must be non-null by the time the window loads, because Window_Loaded and both mode
        /// handlers read Agv.DataParsers.
        /// </summary>
        public Agv Agv { get; set; }
        /// <summary>
        /// This is a plain auto-property, so assigning a new list raises no change notification;
        /// every place that replaces it also re-creates LV's binding.
        /// </summary>
        public List<DataParser> DataParsers { get; set; } = new List<DataParser>();
        public ShowModeEnum ShowMode { get; set; } = ShowModeEnum.Normal;
        #endregion

        #region 常规变量
        /// <summary>
        /// Colour for JSON names and for bracket and brace lines.
        /// </summary>
        private Brush commentColor = "#808080".ToBrush();
        /// <summary>
        /// Colour for string values, meaning a value part that contains a double quote.
        /// </summary>
        private Brush linenumberColor = "#FFFFFF".ToBrush();
        /// <summary>
        /// Colour for any unquoted value that is not true or false, such as numbers and null.
        /// </summary>
        private Brush numberColor = "#FF32E9E9".ToBrush();
        private Brush boolColor = "#FFECE31E".ToBrush();
        /// <summary>
        /// The next four brushes mark the index buttons: btnBack and btnForward for inactive ones,
        /// the Active pair for the one being shown.
        /// </summary>
        private Brush btnBack = "#B0B0B0".ToBrush();
        private Brush btnForward = "#FFFFFF".ToBrush();
        private Brush btnBackActive = "#D6E441".ToBrush();
        private Brush btnForwardActive = "#5F672E".ToBrush();
        private Style styleDefault = null!;
        /// <summary>
        /// The parser whose root items are currently listed as buttons.
        /// </summary>
        private DataParser selectedDataParser = null!;
        /// <summary>
        /// The currently highlighted index button; Button_Click resets its colours before
        /// highlighting the clicked one.
        /// </summary>
        private FButton buttonPrev = null!;
        /// <summary>
        /// Vertical scroll position of RichBox, saved on each button click and restored after every
        /// render.
        /// </summary>
        private double offset = 0;
        /// <summary>
        /// Starts as Send to match the hard-coded Send filter in Window_Loaded; the mode handlers
        /// compare against it to ignore repeated clicks.
        /// </summary>
        public DataParser.DataDirection Mode { get; set; } = DataParser.DataDirection.Send;
        private Brush btnModeNormal = "#B0B0B0".ToBrush();
        private Brush btnModeNormalForeground = "#FFFFFF".ToBrush();
        private Brush btnModeActive = "#9FD43B".ToBrush();
        private Brush btnModeActivelForeground = "#40511E".ToBrush();
        #endregion

        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="agv"></param>
        public DataParserViewerWin(Agv agv)
        {
            Agv = agv;
            InitializeComponent();
        }
        #endregion

        #region 页面加载事件

        /// <summary>
        /// 页面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the Send parsers first, which matches the default Mode and the initial button
            // state.
            DataParsers = Agv.DataParsers.Where(x => x.Direction == DataParser.DataDirection.Send).ToList();
            // Binds by property name with this window as Source, so LV reads whatever list
            // DataParsers holds at binding time.
            LV.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DataParsers") { Source = this, Mode = BindingMode.TwoWay });
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region 页面布局调整
        private void APICallRecrodsContainer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {

        }

        private void APICallRecrodsContainer_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }
        #endregion

        #region 控件标题栏按钮事件


        private void Close_Click(object sender, RoutedEventArgs e)
        {

            Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;//取消本次事件是防止出现BUG
            DragMove();
            // DragMove only returns once the left button is released, and that release is taken up
            // by the drag, so a left-button MouseUp is raised on the window afterwards.
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = Mouse.MouseUpEvent }); //鼠标左键松开
        }

        #endregion

        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection becomes null when the list is cleared or rebound; nothing is rebuilt in
            // that case.
            if (LV.SelectedItem == null) return;
            // The button style is looked up in application resources once, on the first selection,
            // and then reused.
            if (styleDefault == null)
                styleDefault = Application.Current.FindResource("V8通用按钮") as Style;
            this.selectedDataParser = LV.SelectedItem as DataParser;

            // 左侧的参数信息
            if (ShowMode == ShowModeEnum.Normal)
            {
                // Handlers are detached before clearing so the removed buttons no longer reference
                // Button_Click; the cast expects every child to be an FButton.
                foreach (var item in SP_Paras.Children)
                {
                    FButton button = item as FButton;
                    button.Click -= Button_Click;
                }
                SP_Paras.Children.Clear();
                // Reset so that a parser with no roots leaves nothing highlighted; LastOrDefault
                // then gives null and ShowNormal shows an empty document.
                this.buttonPrev = null!;
                int i = 0;
                foreach (var item in selectedDataParser.Roots)
                {
                    FButton button = new FButton();
                    button.HorizontalAlignment = HorizontalAlignment.Left;
                    button.Style = styleDefault;
                    button.Padding = new Thickness(2, 2, 3, 2);
                    button.Margin = new Thickness(1, 2, 0, 2);
                    button.FIcon = "";
                    button.FIcon3 = "";
                    button.FIcon3Margin = new Thickness(0);
                    button.FIcon3Size = 12;
                    button.CornerRadius = new CornerRadius(0);
                    button.Background = btnBack;
                    button.Foreground = btnForward;
                    button.FontSize = 10;
                    // Buttons are labelled by position, 0 for the first root, and carry their
                    // DataItem in Tag for Button_Click.
                    button.Content = i.ToString();
                    button.Tag = item;
                    // Overwritten on every pass, so after the loop it holds the last button, which
                    // matches the last root rendered below.
                    this.buttonPrev = button;
                    button.Click += Button_Click;
                    SP_Paras.Children.Add(button);
                    i++;
                }
                if (this.buttonPrev != null)
                {
                    this.buttonPrev.Background = btnBackActive;
                    this.buttonPrev.Foreground = btnForwardActive;
                }
                // Scrolls the button row to its end so the highlighted last button is visible.
                scrolls.ScrollToEnd();
                // offset still holds the position saved by the last button click, or 0 if none has
                // been clicked yet.
                ShowNormal(selectedDataParser.Roots.LastOrDefault());
            }

            // 对象视图
            else if (ShowMode == ShowModeEnum.ObjectView)
            {

            }
        }


        /// <summary>
        /// 普通展示
        /// </summary>
        public void ShowNormal(DataItem root)
        {
            FlowDocument mcFlowDoc = new FlowDocument();
            mcFlowDoc.LineHeight = 2;
            // A null root or a null FromJson skips parsing and leaves the document empty.
            var fromJson = root?.FromJson?.ToString();
            if (fromJson != null)
            {
                // Only the first brace line gets an extra line break, which leaves a blank line
                // after the opening brace.
                bool firstBraceLine = true;
                using (StringReader reader = new StringReader(fromJson))
                {
                    while (true)
                    {
                        string line = reader.ReadLine();
                        if (line == null) break;
                        // 去掉前后空格
                        var trimmed = line.Trim();
                        // Removing the trimmed text leaves only the surrounding whitespace, and
                        // each space is then tripled to widen the indent. For example, "  \"a\":
                        // 1" gives trimmed "\"a\": 1" and an indent of 6 spaces.
                        var indent = line.Replace(trimmed, "");
                        var wideIndent = indent.Replace(" ", "   ");
                        line = wideIndent + trimmed;
                        // Trimmed again because the line now begins with the widened indent.
                        if (line.Trim().StartsWith("[") || line.Trim().StartsWith("]"))
                        {
                            // A range placed at the document end appends text, and after Text is
                            // set it spans just the new text, so the formatting below applies to
                            // this line only.
                            TextRange range = new TextRange(mcFlowDoc.ContentEnd, mcFlowDoc.ContentEnd);
                            range.Text = line + Environment.NewLine;
                            range.ApplyPropertyValue(TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                            range.ApplyPropertyValue(TextElement.ForegroundProperty, commentColor);
                            range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                            range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                        }
                        else if (line.Trim().StartsWith("{") || line.Trim().StartsWith("}"))
                        {
                            TextRange range = new TextRange(mcFlowDoc.ContentEnd, mcFlowDoc.ContentEnd);
                            if (firstBraceLine)
                            {
                                firstBraceLine = false;
                                line += Environment.NewLine;
                            }
                            range.Text = line + Environment.NewLine;

                            range.ApplyPropertyValue(TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                            range.ApplyPropertyValue(TextElement.ForegroundProperty, commentColor);
                            range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                            range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                        }
                        else
                        {

                            // Finds the quotes around the name. For a line with no quote, both
                            // indexes are -1, so the name part is just the first character.
                            int index = line.IndexOf('"');
                            int index1 = line.IndexOf('"', index + 1);
                            // 第一个"之前的信息为名称，颜色用#808080 ，第一个“到最后一个” 即为数值
                            string firstString = new string(line.Take(index1 + 2).ToArray());
                            // Taking index1 + 2 characters keeps the closing quote and the
                            // character after it in the name part. For "      \"speed\": 12," the
                            // quotes are at 6 and 12, giving name "      \"speed\":" and value "
                            // 12,".
                            string secondString = new string(line.Skip(index1 + 2).ToArray());
                            // A quote left in the value part means a string value, as in "
                            // \"abc\"".
                            bool isLastTick = true;
                            if(secondString.IndexOf("\"") == -1)
                                isLastTick = false;
                            TextRange range = new TextRange(mcFlowDoc.ContentEnd, mcFlowDoc.ContentEnd);
                            range.Text = firstString;
                            range.ApplyPropertyValue(TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                            range.ApplyPropertyValue(TextElement.ForegroundProperty, commentColor);
                            range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                            range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                            if (isLastTick)
                            {
                                range = new TextRange(mcFlowDoc.ContentEnd, mcFlowDoc.ContentEnd);
                                range.Text = secondString + Environment.NewLine;
                                range.ApplyPropertyValue(TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                                range.ApplyPropertyValue(TextElement.ForegroundProperty, linenumberColor);
                                range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                                range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                            }
                            else
                            {
                                bool isWhat = false;
                                // Any unquoted value containing true or false in any letter case
                                // counts as a boolean; everything else, including null and a
                                // trailing "[" or "{", falls to numberColor.
                                if (secondString.ToLower().Contains("true") || secondString.ToLower().Contains("false"))
                                    isWhat = true;
                                if (isWhat)
                                {
                                    range = new TextRange(mcFlowDoc.ContentEnd, mcFlowDoc.ContentEnd);
                                    range.Text = secondString + Environment.NewLine;
                                    range.ApplyPropertyValue(TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                                    range.ApplyPropertyValue(TextElement.ForegroundProperty, boolColor);
                                    range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                                    range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                                }
                                else
                                {
                                    range = new TextRange(mcFlowDoc.ContentEnd, mcFlowDoc.ContentEnd);
                                    range.Text = secondString + Environment.NewLine;
                                    range.ApplyPropertyValue(TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                                    range.ApplyPropertyValue(TextElement.ForegroundProperty, numberColor);
                                    range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                                    range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                                }
                            }
                        }
                    }
                }
            }
            // Replacing the document resets its scroll position, so the saved offset is applied
            // again to keep the view steady when switching roots.
            RichBox.Document = mcFlowDoc;
            RichBox.ScrollToVerticalOffset(offset);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Saved before ShowNormal replaces the document, because the new document starts
            // scrolled to the top.
            offset = RichBox.VerticalOffset;
            if (this.buttonPrev != null)
            {
                this.buttonPrev.Background = btnBack;
                this.buttonPrev.Foreground = btnForward;
            }
            FButton button = sender as FButton;
            button.Background = btnBackActive;
            button.Foreground = btnForwardActive;
            this.buttonPrev = button;
            // Renders the item stored in Tag when the buttons were built in LV_SelectionChanged.
            ShowNormal(button.Tag as DataItem);
        }

        private void Border_MouseDown_Normal(object sender, MouseButtonEventArgs e)
        {

        }

        private void Border_MouseDown_ObjectView(object sender, MouseButtonEventArgs e)
        {

        }

        private void Btn_SendMode_Click(object sender, RoutedEventArgs e)
        {
            // Returns early when Send is already active, so repeated clicks do not clear the view.
            if (Mode == DataParser.DataDirection.Send) return;
            this.Mode = DataParser.DataDirection.Send;
            Btn_SendMode.Background = btnModeActive;
            Btn_SendMode.Foreground = btnModeActivelForeground;
            Btn_RecvMode.Background = btnModeNormal;
            Btn_RecvMode.Foreground = btnModeNormalForeground;
            // Clears the index buttons and the text, since the selected parser may no longer be in
            // the new list.
            SP_Paras.Children.Clear();
            RichBox.Document = new FlowDocument();
            // The old binding is removed and a new one is set after DataParsers is replaced,
            // because the property raises no change notification and LV would otherwise keep
            // showing the old list.
            BindingOperations.ClearAllBindings(LV);
            DataParsers = Agv.DataParsers.Where(x => x.Direction == this.Mode).ToList();
            LV.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DataParsers") { Source = this, Mode = BindingMode.TwoWay });
        }

        private void Btn_RecvMode_Click(object sender, RoutedEventArgs e)
        {
            // Does the same as the send handler with the directions swapped: it ignores a repeat,
            // swaps button colours, clears the view and rebinds LV to the Receive parsers.
            if (Mode == DataParser.DataDirection.Receive) return;
            Mode = DataParser.DataDirection.Receive;
            Btn_RecvMode.Background = btnModeActive;
            Btn_RecvMode.Foreground = btnModeActivelForeground;
            Btn_SendMode.Background = btnModeNormal;
            Btn_SendMode.Foreground = btnModeNormalForeground;
            SP_Paras.Children.Clear();
            RichBox.Document = new FlowDocument();
            BindingOperations.ClearAllBindings(LV);
            DataParsers = Agv.DataParsers.Where(x => x.Direction == this.Mode).ToList();
            LV.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DataParsers") { Source = this, Mode = BindingMode.TwoWay });
        }
    }
}
