/*
 * A small dialog that asks for a quantity. Apply_Click checks that TB_Number's text is present and
 * numeric, stores it in Quanlity, and closes. Closing by any other path leaves Quanlity at 0, so
 * the caller reads it after the dialog returns.
 */
using BradeZo.Items;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// CargoPlaceOrTakeWin.xaml 的交互逻辑
    /// </summary>
    public partial class CargoPlaceOrTakeWin : Window
    {
        public CargoPlaceOrTakeWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Remains 0 unless Apply_Click succeeds.
        /// </summary>
        public double Quanlity
        {
            get;
            set;
        } = 0;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = Mouse.MouseUpEvent });
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Missing text gets its own message, separate from the non-numeric check that follows.
            if(TB_Number?.FindChild<TextBox>().Text == null)
            {
                MessageBox.Show(CoreHelper.Map("必须设置要添加的数量"), CoreHelper.Map("警告"));
                return;
            }

            // Text that isNumber rejects is refused before it reaches the conversion below.
            if (TB_Number?.FindChild<TextBox>()?.Text.isNumber() == false)
            {
                MessageBox.Show(CoreHelper.Map("数量必须是数值"), CoreHelper.Map("警告"));
                return;
            }

            Quanlity = Convert.ToDouble(TB_Number?.FindChild<TextBox>().Text);
            this.Close();
        }
    }
}
