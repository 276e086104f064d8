/*
 * Lays out toys on a canvas around a central placeholder image, placing each toy at the distance
 * and angle stored on it. RefreshToys rebuilds the canvas from scratch: it clears the children,
 * puts the placeholder at the canvas centre, and adds one ToyPreviewWidgets per entry at a polar
 * offset from that centre, with each widget pointing back to this preview. The widgets handle
 * their own dragging and write the new distance and angle back to their toys. The canvas handlers
 * mark mouse events as handled.
 */
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static BradeZo.Viewer.View.ToysSelecttor;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ToyPreview.xaml 的交互逻辑
    /// </summary>
    public partial class ToyPreview : UserControl
    {
        private bool mousedown = false;

        List<ToysInfoShow> ShowList { get; set; } = new List<ToysInfoShow>();

        public ToyPreview()
        {
            InitializeComponent();
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mousedown = true;
            Focus();
            e.Handled = true;
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mousedown = false;
            e.Handled = true;
        }

        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            return;
        }

        public ToysSelecttor Selecttor { get; set; }

        /// <summary>
        /// 刷新玩具
        /// </summary>
        /// <param name="showList">玩具列表</param>
        public void RefreshToys(List<ToysSelecttor.ToysInfoShow> showList)
        {
            this.ShowList = showList;
            MainCanvas.Children.Clear();
            // ActualWidth and ActualHeight are both 0 before layout, so calling this before the
            // canvas is measured stacks everything at the origin.
            var Radom_center_Point = new Point(MainCanvas.ActualWidth / 2, MainCanvas.ActualHeight / 2);

            Image center = new Image();
            center.Source = Common.ConvertSvg2Img(Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\占位符.svg");
            center.Width = 50;
            center.Height = 50;
            MainCanvas.Children.Add(center);
            // The placeholder is at z-index 0 and the widgets are at 1, so toys always draw above
            // it.
            Panel.SetZIndex(center, 0);
            Canvas.SetLeft(center, Radom_center_Point.X - center.Width / 2);
            Canvas.SetTop(center, Radom_center_Point.Y - center.Height / 2);

            // A null or empty list leaves only the placeholder on the canvas.
            if (this.ShowList != null && this.ShowList.Count != 0)
            {
                foreach (var o in this.ShowList)
                {
                    var item = new ToyPreviewWidgets();
                    item.Width = o.Toy.Size.Width;
                    item.Height = o.Toy.Size.Height;
                    item.ParentPreview = this;
                    item.ToysInfoShow = o;
                    // Converts polar to canvas coordinates: distance 100 with radian 0 lands 100
                    // px right of centre, and with π/2 it lands 100 px below, because canvas Y
                    // grows downward.
                    var temporary_center_Point = new Point(Radom_center_Point.X + o.Toy.ParentDistance * Math.Cos(o.Toy.ParentRadian), Radom_center_Point.Y + o.Toy.ParentDistance * Math.Sin(o.Toy.ParentRadian));
                    // Position is the top-left corner, so half the size is subtracted. A 40×40 toy
                    // centred at (300,200) gets Position (280,180).
                    item.Position = new Point(temporary_center_Point.X - item.Width / 2, temporary_center_Point.Y - item.Height / 2);
                    MainCanvas.Children.Add(item);
                    Panel.SetZIndex(item, 1);
                }
            }
            return;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
