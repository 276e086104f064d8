/*
 * Edits an angle rule parameter, which can be typed into a text box or set by dragging on a round
 * area. On load it shows the model's name and value, and writes "0" to the model when the value is
 * empty. CurAngle follows the text and raises PropertyChanged. A drag captures the mouse on
 * Handler, turns the pointer position around a fixed centre into an angle, and commits it to the
 * model on release. The text is also committed on focus loss and on unload. Each write converts
 * the text to the model's GenericType, and conversion failures are ignored.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static BradeZo.Viewer.View.ItemSelecttion;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// AngleSelecttorViewer.xaml 的交互逻辑
    /// </summary>
    public partial class AngleSelecttorViewer : RuleParaEditorUserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        bool mouseDown = false;

        public AngleSelecttorViewer()
        {
            InitializeComponent();
        }

        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = Model.ShowName;

            TB_Value.Text = Model.GetValue()?.ToString();
            if (string.IsNullOrEmpty(TB_Value.Text))
            {
                TB_Value.Text = "0";
                try
                {
                    // If the conversion fails, the model keeps its old value while the box still
                    // shows 0.
                    Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType));
                }
                catch
                {
                }
            }

            CurAngle = TB_Value.Text.ToDouble().Value;
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType));
            }
            catch
            {
            }
        }

        private void TB_Value_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that is not a number is reset to 0 so that the parse below has a number to work
            // on.
            if (!TB_Value.Text.isNumber()) TB_Value.Text = "0";
            CurAngle = TB_Value.Text.ToDouble().Value;
            try
            {
                Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType));
            }
            catch
            {
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
            e.Handled = true;
            // Capturing the mouse keeps move and up events coming even after the pointer leaves
            // the border.
            Handler.CaptureMouse();
        }

        double curAngle = 0;
        public double CurAngle
        {
            get => curAngle;
            set
            {
                curAngle = value;
                OnPropertyChanged();
            }
        }
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                var p = e.GetPosition(MainBorder);
                // (40, 40) is used as the centre of MainBorder in its own coordinates.
                var ori = new Point(40, 40);
                // Atan2 measures from the +X axis, and WPF's Y axis points down. For example, a
                // pointer at (80, 40) gives Atan2(0, 40) = 0, and one at (40, 80), below the
                // centre, gives π/2.
                CurAngle = GeometryHelper.RadianToAngle(GeometryHelper.RadianStd(Math.Atan2(p.Y - ori.Y, p.X - ori.X)));
                TB_Value.Text = CurAngle.ToString();
            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseDown = false;
            var p = e.GetPosition(MainBorder);
            var ori = new Point(40, 40);
            // The angle is worked out again from the release point, so a click without any move
            // still sets a value.
            CurAngle = GeometryHelper.RadianToAngle(GeometryHelper.RadianStd(Math.Atan2(p.Y - ori.Y, p.X - ori.X)));
            TB_Value.Text = CurAngle.ToString();
            try
            {
                Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType));
            }
            catch
            {
            }
            Handler.ReleaseMouseCapture();
        }

        private void Border_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Marks the press as handled so it does not bubble further up the element tree.
            e.Handled = true;
        }
    }
}
