/*
 * A clickable image tile used inside ToyPictureSelecttor, which shows an SVG and toggles a
 * selection mark. Each time a tile becomes selected, it copies the selector's current Index as its
 * own order number and then increments the selector's counter, so tiles clicked later get higher
 * numbers. Deselecting hides the mark and clears Selectted, but leaves Index and the counter
 * unchanged.
 */
using BradeZo.Items;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ToyPicture.xaml 的交互逻辑
    /// </summary>
    public partial class ToyPicture : UserControl
    {
        /// <summary>
        /// Path to the selection-mark SVG under the application directory, shared by all tiles.
        /// </summary>
        static string selecttedImg = Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\选中.svg";

        public ToyPictureSelecttor Selecttor { get; set; }

        public string ImgSrc { get; set; }

        public bool Selectted { get; set; } = false;

        /// <summary>
        /// Order in which this tile was selected. It stays at 0 until the first selection and keeps
        /// its last number after deselection.
        /// </summary>
        public int Index { get; set; } = 0;

        public ToyPicture()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ImgSrc != null)
            {
                Img.Source = Common.ConvertSvg2Img(ImgSrc);
            }
            SelecttedFlag.Source = Common.ConvertSvg2Img(selecttedImg);
            SelecttedFlag.Visibility = Visibility.Hidden;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(SelecttedFlag.Visibility==Visibility.Visible)
            {
                SelecttedFlag.Visibility = Visibility.Hidden;
                Selectted=false;
            }
            else
            {
                SelecttedFlag.Visibility = Visibility.Visible;
                Selectted=true;
                // With the counter at 2, this tile gets 2 and the counter becomes 3. Selecttor
                // must be set before the first click.
                Index=Selecttor.Index;
                Selecttor.Index++;
            }
        }
    }
}
