/*
 * A WPF editor that lets the user pick an angle by dragging a handle around a circular dial or by
 * typing it into a text box, snapping the drag to preset directions taken from the bound device.
 * Setting RestrictionDevive rebuilds the marker shapes and fills Angles with the snap targets. The
 * mouse handlers turn the pointer position into an angle and store it in CurAngle. RefreshValue
 * and SetValue move that angle between CurAngle and a property of the Restriction object by
 * reflection.
 */
using Microsoft.Win32;
using BradeZo.Items.RestrictionType;
using BradeZo.Modules.Algorithm;
using BradeZo.View;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BradeZo.View.Configs
{
    /// <summary>
    /// AngleSelecttorViewer.xaml 的交互逻辑
    /// </summary>
    public partial class AngleSelecttorViewer : RestrictionControlType
    {

        public ICanRestrictionDevive RestrictionDevive
        {
            get
            {
                return restrictionDevive;
            }
            set
            {
                // A null value is stored but skips the block below, so the previous markers and
                // Angles are left as they were.
                restrictionDevive = value;
                if(restrictionDevive != null)
                {
                    P1.Visibility = Visibility.Collapsed;
                    P2.Visibility = Visibility.Collapsed;
                    P3.Visibility = Visibility.Collapsed;
                    P4.Visibility = Visibility.Collapsed;

                    Line1.Visibility = Visibility.Collapsed;
                    Line2.Visibility = Visibility.Collapsed;
                    // Clearing first means each assignment replaces the snap targets instead of
                    // adding to them.
                    Angles.Clear();
                    if(restrictionDevive is Viewer.View.IPath tmpIPath)
                    {
                        Point pointStart = tmpIPath.GetStartPoint();
                        Point pointEnd = tmpIPath.GetEndPoint();
                        // Angles are measured from the middle of the path toward each end, so for
                        // a straight path ang1 and ang2 point in opposite directions.
                        Point pointC = GeometryHelper.Center(pointStart, pointEnd);

                        //参考方向为向右，逆时针旋转
                        double ang1 = GeometryHelper.RadianToAngle(GeometryHelper.Radian(pointC, pointStart));
                        double ang2 = GeometryHelper.RadianToAngle(GeometryHelper.Radian(pointC, pointEnd));


                        P1.Visibility = Visibility.Visible;
                        P2.Visibility = Visibility.Visible;
                        
                        P1Rotate.Angle = ang1;
                        P2Rotate.Angle = ang2;

                        P3.Visibility = Visibility.Visible;
                        P4.Visibility = Visibility.Visible;

                        // P3 and P4 mark the directions perpendicular to the two path directions.
                        // The rotations use the raw sum, while the snap list gets the AngleStd
                        // result.
                        P3Rotate.Angle = ang1 + 90;
                        P4Rotate.Angle = ang2 + 90;

                        Angles.Add(ang1);
                        Angles.Add(ang2);

                        Angles.Add(GeometryHelper.AngleStd(ang1 + 90));
                        Angles.Add(GeometryHelper.AngleStd(ang2 + 90));


                        // Only Line1 is shown, aligned with the start direction. Line2 stays
                        // collapsed.
                        Line1.Visibility = Visibility.Visible;
                        Line1Rotate.Angle = ang1;
                       
                    }
                    // Stations and doors get the four fixed directions 0, 180, 90 and 270. The
                    // Door block below repeats this one.
                    if (restrictionDevive is Items.Station tmpStation)
                    {
                        P1.Visibility = Visibility.Visible;
                        P2.Visibility = Visibility.Visible;

                        P1Rotate.Angle = 0;
                        P2Rotate.Angle = 180;

                        P3.Visibility = Visibility.Visible;
                        P4.Visibility = Visibility.Visible;

                        P3Rotate.Angle = 90;
                        P4Rotate.Angle = 270;

                        Angles.Add(0);
                        Angles.Add(180);

                        Angles.Add(GeometryHelper.AngleStd(90));
                        Angles.Add(GeometryHelper.AngleStd(270));
                    }
                    if (restrictionDevive is Items.Door tmpDoor)
                    {
                        P1.Visibility = Visibility.Visible;
                        P2.Visibility = Visibility.Visible;

                        P1Rotate.Angle = 0;
                        P2Rotate.Angle = 180;

                        P3.Visibility = Visibility.Visible;
                        P4.Visibility = Visibility.Visible;

                        P3Rotate.Angle = 90;
                        P4Rotate.Angle = 270;

                        Angles.Add(0);
                        Angles.Add(180);

                        Angles.Add(GeometryHelper.AngleStd(90));
                        Angles.Add(GeometryHelper.AngleStd(270));
                    }
                }
            }
        }

        /// <summary>
        /// These are the snap targets used by the mouse handlers. Any value within 3 degrees of the
        /// pointer angle replaces it.
        /// </summary>
        public List<double> Angles { get; set; } = new List<double>();

        ICanRestrictionDevive restrictionDevive = null;

        public AngleSelecttorViewer()
        {
            InitializeComponent();
        }

        bool mouseDown = false;

        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = CoreHelper.Map("角度");
            // Shows the stored angle when the control loads. The text box is filled with "0" if
            // the text comes out empty.
            TB_Value.Text = CurAngle.ToString();
            if (String.IsNullOrEmpty(TB_Value.Text))
                TB_Value.Text = "0";
            
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Commits whatever was typed when the control unloads, rounded to two decimals.
            CurAngle = Math.Round(CoreHelper.ToDouble(TB_Value.Text).Value, 2);
        }

        private void TB_Value_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that is not a number is reset to "0" before it is parsed, so the next line
            // always has a number to work with.
            if (!CoreHelper.isNumber(TB_Value.Text))
                TB_Value.Text = "0";

            CurAngle = Math.Round(CoreHelper.ToDouble(TB_Value.Text).Value, 2);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
            e.Handled = true;
            // Capturing the mouse on the handle keeps move and up events coming while the pointer
            // is dragged outside the dial.
            Handler.CaptureMouse();
        }

        double curAngle = 0;
        public double CurAngle
        {
            get
            {
                return curAngle;
            }
            set
            {
                curAngle = value;
                // CallerMemberName makes this raise PropertyChanged for "CurAngle".
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is write-only. It updates the text box but not CurAngle, which catches up on
        /// LostFocus or Unloaded.
        /// </summary>
        public double CurAngleStr
        {
            set
            { 
                TB_Value.Text = value.ToString(); 
            }
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                Point pointn = e.GetPosition(MainBorder);
                // (40, 40) is taken as the center of MainBorder, so the pointer angle is measured
                // around that point.
                Point pointC = new Point(40, 40);

                //参考方向为向右，逆时针旋转
                double angleTmp = Math.Round(GeometryHelper.RadianToAngle(GeometryHelper.RadianStd(Math.Atan2(pointn.Y - pointC.Y, pointn.X - pointC.X))), 2);

                double angleAtken = Angles.Where(x => Math.Abs(x - angleTmp) < 3).FirstOrDefault();

                // An example with station targets 0 and 180: a pointer at 178.6 is 1.4 away from
                // 180, so CurAngle becomes 180. A pointer at 176 is 4 away, so CurAngle stays 176.
                // If more than one target is within 3 degrees, the first one in Angles wins.
                if (!Angles.Where(x => Math.Abs(x - angleTmp) < 3).Any())
                    CurAngle = angleTmp;
                else
                    CurAngle = Math.Round(angleAtken, 2);

                TB_Value.Text = CurAngle.ToString();

            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The release position runs through the same snapping as MouseMove, so the final value
            // does not depend on whether a move event arrived.
            mouseDown = false;

            Point pointn = e.GetPosition(MainBorder);
            Point pointC = new Point(40, 40);

            //参考方向为向右，逆时针旋转
            double angleTmp = Math.Round(GeometryHelper.RadianToAngle(GeometryHelper.RadianStd(Math.Atan2(pointn.Y - pointC.Y, pointn.X - pointC.X))), 2);

            double angleAtken = Angles.Where(x => Math.Abs(x - angleTmp) < 3).FirstOrDefault();


            if (!Angles.Where(x => Math.Abs(x - angleTmp) < 3).Any())
                CurAngle = angleTmp;
            else
                CurAngle = Math.Round(angleAtken, 2);

            TB_Value.Text = CurAngle.ToString();

            Handler.ReleaseMouseCapture();
        }

        private void Border_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Marks the event handled so that it does not reach the ancestor elements.
            e.Handled = true; 
        }

        public  override void RefreshValue()
        {
            // The markers are rebuilt from Device before the null checks, so they update even when
            // no restriction property is bound.
            RestrictionDevive = Device;
            if (Restriction == null || PropertyInfo == null) return;

            object value = PropertyInfo.GetValue(Restriction);
            // Only numeric property values are loaded. Anything else leaves CurAngle unchanged.
            if(value.IsNumber())
            {
                CurAngle = Convert.ToDouble(value);
                TB_Value.Text = CurAngle.ToString();
            }
        }

        public  override void SetValue()
        {
            if (Restriction == null || PropertyInfo == null)
                return;

            
            // Writes a double through reflection, so the bound property has to accept a double
            // value.
            PropertyInfo.SetValue(Restriction, CurAngle);
        }

        public  override object GetValue()
        {
            //UI上的显示值
            return CurAngle;
        }
    }
}
