/*
 * Edits a numeric angle parameter held by the inherited Model, either typed into TB_Value or
 * picked by dragging on MainBorder. The text box, CurAngle and Model are kept in step. Loading
 * reads the model, and each mouse move during a drag updates CurAngle and the text. Releasing the
 * mouse, leaving the text box or unloading writes the text back through Convert.ChangeType into
 * Model.GenericType. A failed conversion is swallowed, so the model keeps its previous value.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using BradeZo.Modules.Algorithm;
using System.Runtime.CompilerServices;

namespace BradeZo.View.Commu
{
    public partial class AngleSelecttorViewer : ParaEditorUserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
       => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Set by a press on the handle and cleared on release; while it is false, mouse moves over
        /// the border are ignored.
        /// </summary>
        bool mouseDown = false;
        private double curAngle = 0;

        public AngleSelecttorViewer()
        {
            InitializeComponent();
        }

        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = Model.ShowName;
            TB_Value.Text = Model.GetValue()?.ToString();
            // A null or unset model value shows as "0", and that "0" is written back so the model
            // is not left empty.
            if (string.IsNullOrEmpty(TB_Value.Text))
            {
                TB_Value.Text = "0";
                try { Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType)); } catch { }
            }


            // The text is either the model's value or "0" at this point; CurAngle is taken from it
            // so the dial matches the box.
            CurAngle = CoreHelper.ToDouble( TB_Value.Text).Value;
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try { Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType)); } catch { }
        }

        private void TB_Value_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!CoreHelper.isNumber(TB_Value.Text))
                TB_Value.Text = "0";
            CurAngle = CoreHelper.ToDouble(TB_Value.Text).Value;
            try { Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType)); } catch { }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
            e.Handled = true;
            // Capturing the mouse keeps MouseMove and MouseUp arriving when the pointer leaves the
            // dial, so a drag can continue outside it.
            Handler.CaptureMouse();
        }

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
                Point pt = e.GetPosition(MainBorder);
                // The point (25,25) in MainBorder coordinates is the dial's centre. Atan2 measures
                // from the positive x axis, and WPF's y axis points down, so a point at (50,25)
                // gives 0 and a point at (25,50) gives π/2.
                Point center = new Point(25, 25);
                double rad = GeometryHelper.RadianStd(Math.Atan2(pt.Y - center.Y, pt.X - center.X));
                CurAngle = GeometryHelper.RadianToAngle(rad);
                TB_Value.Text = CurAngle.ToString();
            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseDown = false;

            Point pt = e.GetPosition(MainBorder);
            Point center = new Point(25, 25);
            double rad = GeometryHelper.RadianStd(Math.Atan2(pt.Y - center.Y, pt.X - center.X));
            CurAngle =  GeometryHelper.RadianToAngle(rad);          
            TB_Value.Text = CurAngle.ToString();
            // Only the release commits to the model; moves during the drag change just the text
            // and CurAngle.
            try { Model.SetValue(Convert.ChangeType(TB_Value.Text, Model.GenericType)); } catch { }
            Handler.ReleaseMouseCapture();
        }

        private void Border_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Marks the press handled so it does not bubble up to parent elements.
            e.Handled = true;
        }
       
    }
}
