/*
 * Shows a BindingValue as text when the control loads, and writes the edited text back into that
 * same BindingValue when the mouse leaves the text box. Numeric types appear as "min-max" when
 * both bounds are set and as a single value otherwise, bools appear as "1" or "0", and other types
 * use ToString. On mouse leave the text is parsed by Value.Type through CoreHelper.fromString. The
 * fields of the object held in Value are changed in place, so SetValue is never called and the
 * dependency property itself does not change.
 */
using static BradeZo.Viewer.View.Toys.BindingInfo;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ToyFrameEditTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class ToyFrameEditTextBox : UserControl
    {
        /// <summary>
        /// The metadata default is one BindingValue instance, which WPF returns for every control
        /// whose Value is never set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(BindingValue), typeof(ToyFrameEditTextBox), new PropertyMetadata(new BindingValue(), ValueChanged));

        public BindingValue Value
        {
            get { return (BindingValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The text box is filled only in UserControl_Loaded, and this callback is empty, so
        /// replacing Value after load does not change the shown text.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public ToyFrameEditTextBox()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception while filling the text is swallowed, which leaves the text box empty
            // or partly filled.
            try
            {
                if (Value != null)
                {
                    if (CoreHelper.IsNumber(Value.Type))
                    {
                        // A range wins over a single value: with MinValue 3 and MaxValue 7 the box
                        // shows "3-7", which TextBox_MouseLeave splits back into the two bounds.
                        if (Value.MaxValue != null && Value.MinValue != null)
                        {
                            textBox.Text = $"{Value.MinValue}-{Value.MaxValue}";
                        }
                        else if (Value.Value != null)
                        {
                            textBox.Text = $"{Value.Value}";
                        }
                    }
                    else if (Value.Type == typeof(bool))
                    {
                        if (Value.Value != null)
                        {
                            // Shows 1 or 0, both of which TextBox_MouseLeave accepts alongside
                            // TRUE/T and FALSE/F.
                            textBox.Text = ((bool)Value.Value) ? "1" : "0";
                        }
                    }
                    else
                    {
                        if (Value.Value != null)
                        {
                            textBox.Text = Value.Value.ToString();
                        }
                    }
                }
            }
            catch { }

            return;
        }

        private void TextBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            string str = textBox.Text;
            // Any exception thrown inside this block is caught below and clears the text box.
            try
            {
                if (CoreHelper.IsNumber(Value.Type))
                {
                    // "3-7", "3,7" and "[3~7]" each split into two parts and set MinValue and
                    // MaxValue. Text that starts with '-', such as "-5", is read as a single
                    // value. Three or more parts change nothing.
                    string[] range = str.TrimStart().StartsWith("-") ? new string[] { str } : str.Split(new char[] { ',', '-', '~' });
                    if (range.Length == 2)
                    {
                        string str1 = range[0].Trim(new char[] { '[', ']', '(', ')', '<', '>' });
                        string str2 = range[1].Trim(new char[] { '[', ']', '(', ')', '<', '>' });
                        // Both bounds are replaced, and Value.Value keeps whatever it held before.
                        Value.MinValue = CoreHelper.fromString(str1, Value.Type);
                        Value.MaxValue = CoreHelper.fromString(str2, Value.Type);
                    }
                    else if (range.Length == 1)
                    {
                        // Bracket characters are trimmed from both ends, so "[5]" becomes "5". The
                        // bounds are then cleared, so a later load shows the single value instead
                        // of a range.
                        string str1 = str.Trim(new char[] { '[', ']', '(', ')', '<', '>' });
                        Value.Value = CoreHelper.fromString(str1, Value.Type);
                        Value.MinValue = null;
                        Value.MaxValue = null;
                    }
                }
                else if (Value.Type == typeof(bool))
                {
                    // The word forms are compared in upper case, so "true", "True" and "t" all
                    // match. Any other text leaves Value.Value unchanged.
                    if ((str.ToUpper() == "TRUE") || (str == "1") || (str.ToUpper() == "T"))
                    {
                        Value.Value = true;
                    }
                    else if ((str.ToUpper() == "FALSE") || (str == "0") || (str.ToUpper() == "F"))
                    {
                        Value.Value = false;
                    }
                }
                else
                {
                    // Any type that is neither numeric nor bool stores the raw text as a string,
                    // whatever Value.Type is.
                    Value.Value = str;
                }
            }
            catch
            {
                // A failed parse empties the box and leaves the Value fields as they were before
                // the failing step.
                textBox.Text = "";
            }
        }
    }
}
