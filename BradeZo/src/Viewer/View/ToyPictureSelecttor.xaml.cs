/*
 * A window that lists a toy's images as ToyPicture tiles and hands the chosen image paths to the
 * Exit callback. Window_Loaded adds one tile for each ImgsSort entry and links each tile back to
 * this window, so tiles draw their order numbers from Index. Verify_Click sorts the tiles by the
 * number each took when selected and passes the selected ImgSrc values, in click order, to Exit
 * before closing. Cancel closes without calling Exit.
 */
using BradeZo.Viewer.View.Toys;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ToyPictureSelecttor.xaml 的交互逻辑
    /// </summary>
    public partial class ToyPictureSelecttor : Window
    {
        /// <summary>
        /// Selection counter shared by all tiles. Each selection reads it and then increments it.
        /// </summary>
        public int Index { get; set; } = 0;

        public BindingInfo BindingInfo { get; set; }

        public ToyPictureSelecttor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口退出触发
        /// </summary>
        public System.Action<List<string>> Exit { get; set; } = null;

        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            List<string> result = new List<string>();
            // Cast requires every child of Panel to be a ToyPicture. Sorting by Index puts
            // re-selected tiles after those picked earlier, because re-selection takes a fresh,
            // higher number.
            var panellist = Panel.Children.Cast<ToyPicture>().OrderBy(x => x.Index).ToList();
            foreach (var picture in panellist)
            {
                if (picture.Selectted)
                    result.Add(picture.ImgSrc);
            }
            if (Exit != null)
                Exit(result);

            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // BindingInfo has to be assigned before the window loads; otherwise the panel stays
            // empty.
            if (BindingInfo != null)
            {
                foreach (var img in BindingInfo.ToyInfo.ImgsSort)
                {
                    var item = new ToyPicture();
                    // Only the Value of each ImgsSort entry is used, as the image path.
                    item.ImgSrc = img.Value;
                    item.Selecttor = this;
                    Panel.Children.Add(item);
                }
            }
        }
    }
}
