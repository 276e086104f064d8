/*
 * Shows a window for picking one sub-category by name. Afterwards, the chosen object is available
 * in Selectted. On load, the names from SubCategoryCollection.Instance fill a ComboBox found
 * inside CB_SubCategorys. Apply matches the combo's text back to a sub-category. The title-bar
 * handlers drag and minimise the window, and switch it between filling the work area and its saved
 * bounds, which are kept in four fields.
 */
using BradeZo.Items;
using BradeZo.UControl;
using BradeZo.Viewer.View.CargoDir;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Viewer.View.SubCategoryDir
{
    /// <summary>
    /// SubCategorySelecttorWin.xaml 的交互逻辑
    /// </summary>
    public partial class SubCategorySelecttorWin : Window
    {
        /// <summary>
        /// These saved bounds are written only when Max fills the work area, and read back when it
        /// restores.
        /// </summary>
        double leftPrev = 0;

        double topPrev = 0;

        double widthPrev = 0;

        double heightPrev = 0;

        public SubCategorySelecttorWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only names are added, so a duplicate name shows twice, yet Apply always resolves to
            // the first match.
            var res = SubCategoryCollection.Instance.SubCategorys.Select(x => x.Name).ToList();
            foreach (var item in res)
            {
                (CB_SubCategorys.FindChild<System.Windows.Controls.ComboBox>() as System.Windows.Controls.ComboBox).Items.Add(item);
            }
        }

        public SubCategory Selectted { get; set; }  

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Empty text leaves Selectted as it was, but the window still closes.
            if (!string.IsNullOrEmpty(CB_SubCategorys.FindChild<System.Windows.Controls.ComboBox>().Text))
            {
                // Typed text that matches no name sets Selectted to null.
                Selectted = SubCategoryCollection.Instance.SubCategorys.Where(x =>
                x.Name == (CB_SubCategorys.FindChild<System.Windows.Controls.ComboBox>() as System.Windows.Controls.ComboBox).Text).FirstOrDefault();
            }

            this.Close();
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //左键按下的时候作用
            e.Handled = true;
            this.DragMove();
            // DragMove returns once the button is released. A left-button-up event is then raised
            // by hand, so handlers for that release still run.
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        /// <summary>
        /// MaxFlag is true while the window fills the work area through Max, not through
        /// WindowState.Maximized.
        /// </summary>
        public bool MaxFlag { get; set; } = false;

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Max(object sender, RoutedEventArgs e)
        {
            // Returning to Normal first lets the bounds set below take effect, even from a
            // minimised or maximised state.
            this.WindowState = WindowState.Normal;
            if (MaxFlag == false)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                // The actual rendered size is saved, not Width and Height, which may not be set.
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds exactly fill the work area, it gets an 800x600 centred
                // size; a 1920x1040 work area gives Left 560 and Top 220. Otherwise the saved
                // bounds return.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top &&
                   heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                MaxFlag = false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
