/*
 * Shows the license state: on load it reads the registration singleton, converts stored second
 * counts into days, fills the version, day, device-count, BS and 3D text blocks, and paints each
 * section's border with ActiveBrush when that part is active. Apply only closes the window.
 */
using BradeZo.Viewer.View;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.RegisterDir
{
    /// <summary>
    /// ActiveFrm.xaml 的交互逻辑
    /// </summary>
    public partial class ActiveFrm : Window
    {
        /// <summary>
        /// Brush shared by every border that marks an active license section.
        /// </summary>
        System.Windows.Media.Brush ActiveBrush = CoreHelper.ToBrush("#40FF00");
        public ActiveFrm()
        {
            InitializeComponent();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Version.Text = Register.Instance.RegInfoEntity.Version;
            // Seconds divided by 86400 give days, so a Time of 172800 gives 2; a missing entity
            // gives 0.
            Register.Instance.DaysRest = (int)(Register.Instance.RegInfoEntity?.Time / (60 * 60 * 24) ?? 0);
            TBK_Days.Text = string.Format(CoreHelper.Map("授权时间") + "{0}" + CoreHelper.Map("天"), Register.Instance.DaysRest);
            // Only more than one day counts as active, so exactly one remaining day leaves the
            // border unchanged.
            if (Register.Instance.DaysRest > 1)
                Border_SysReg.BorderBrush = ActiveBrush;
            TBK_AgvSum.Text = string.Format(CoreHelper.Map("数量:{0}"), Register.Instance.AgvDeviceSum);
            if (Register.Instance.AgvDeviceSum>0)
                Border_AgvReg.BorderBrush = ActiveBrush;
            if(Register.Instance.RegInfoEntity.BS_System)
            {
                Border_BSReg.BorderBrush = ActiveBrush;
                TBK_BSText.Text = CoreHelper.Map("已授权");
            }
            TBK_BSTime.Text = string.Format(CoreHelper.Map("授权时间") + "{0}" + CoreHelper.Map("天"), Register.Instance.RegInfoEntity.BSTime / (60 * 60 * 24));
            if (Register.Instance.RegInfoEntity.U3d_System)
            {
                Border_3DReg.BorderBrush = ActiveBrush;
                TBK_3D.Text = CoreHelper.Map("已授权");
            }
        }
    }
}
