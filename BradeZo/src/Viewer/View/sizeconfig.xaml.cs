/*
 * Sets the map scale from one path whose real length is known. The user selects exactly one path
 * on the canvas, types its real length in meters and applies; the new scale is that length divided
 * by the path's drawn PathLength. The control subscribes to the canvas selection event when loaded
 * and unsubscribes when unloaded, and both Apply and selection handling require the map-modify
 * permission.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Authority;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SizeConfig.xaml 的交互逻辑
    /// </summary>
    public partial class SizeConfig : UserControl
    {
        public SizeConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Last single path picked on the canvas; it stays set until another single path is
        /// selected.
        /// </summary>
        private IPath selecttedPath = null;
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                return;
            // Each check shows a message and stops, so the scale changes only with a selected path
            // and a numeric length.
            if (selecttedPath == null)
            {
                MessageBox.Show(CoreHelper.Map("必须先选择一条已经实际长度的路径"));
                return;
            }
            if (string.IsNullOrEmpty(TB_Length.Text))
            {
                MessageBox.Show(CoreHelper.Map("必须设置该路径的实际长度单位米"));
                return;
            }
            if (!CoreHelper.isNumber(TB_Length.Text))
            {
                MessageBox.Show(CoreHelper.Map("长度值必须为数值您的输入不正确"));
                return;
            }
            var len = Convert.ToDouble(TB_Length.Text);
            // Worked example: a path drawn with PathLength 200 and a real length of 50 gives a
            // scale of 50 / 200 = 0.25.
            var scaleNew = len / selecttedPath.PathLength;
            Global.Instance.Scale = scaleNew;
            TB_CurrentScale.Text = Global.Instance.Scale.ToString();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ConfigAreaClose();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A thickness of zero means no path is selected yet; ItemSelecttion_SelectionChanged
            // sets it to 1 once one is chosen.
            Border_Selectted.BorderThickness = new Thickness(0);
            Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;
            TB_CurrentScale.Text = Global.Instance.Scale.ToString();
        }

        private void ItemSelecttion_SelectionChanged(object sender, ItemSelecttion.SelectionChangedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
            {
                return;
            }
            // Only a selection of exactly one item that is an IPath is taken; any other selection
            // keeps the previous path.
            if (e.ItemSelecttion.Count == 1 && (e.ItemSelecttion[0] as IPath) is IPath path)
            {
                TBK_PathName.Text = path.DefaultName;
                selecttedPath = path;
                Border_Selectted.BorderThickness = new Thickness(1);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here stops the canvas from calling this handler after the control has left
            // the view.
            Global.Canvas.ItemSelecttion.SelectionChanged -= ItemSelecttion_SelectionChanged ;
        }
    }
}
