/*
 * Shows one selectable thumbnail inside a PictureSelecttor window. The selector sets ImgSrc,
 * ImgPath and Selecttor before the control is added. A click toggles a check-mark overlay together
 * with the Selectted flag. On selecting, the item takes the selector's running Index, and the
 * selector later sorts its results by that value. In single-select mode the click first clears
 * every item in the selector, then marks this one.
 */
using BradeZo.Items;
using BradeZo.Viewer.View;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Viewer.Asset;

public partial class Picture : UserControl
{
    private static string selecttedImg = Associate.GetApplicationDirectory() + @"\Resources\SysImgs\选中.svg";
    public PictureSelecttor Selecttor { get; set; }
    public ImageSource ImgSrc { get; set; }
    public string ImgPath { get; set; }
    public bool Selectted { get; set; } = false;
    public int Index { get; set; } = 0;

    public Picture()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (ImgSrc is not null)
            this.Img.Source = ImgSrc;
        this.SelecttedFlag.Source = selecttedImg.ConvertSvg2Img();
        this.SelecttedFlag.Visibility = Visibility.Hidden;
    }

    public void Unselect()
    {
        this.SelecttedFlag.Visibility = Visibility.Hidden;
        this.Selectted = false;
    }

    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (this.SelecttedFlag.Visibility == Visibility.Visible)
        {
            this.SelecttedFlag.Visibility = Visibility.Hidden;
            this.Selectted = false;
        }
        else
        {
            // Selecttor must already be set, because it is dereferenced here on every selecting
            // click.
            if (Selecttor.SingleSelect) Selecttor.ClearOtherSelectted();
            this.SelecttedFlag.Visibility = Visibility.Visible;
            this.Selectted = true;
            // Each new pick takes the next counter value, so a later pick sorts after an earlier
            // one. Deselecting does not give a value back.
            Index = Selecttor.Index;
            Selecttor.Index++;
        }
    }
}
