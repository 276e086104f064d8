/*
 * A window that lists the images from ImagePaths as Picture items and returns the paths the user
 * chose. On load, each path becomes an image source, paths that yield null are skipped, and each
 * item is linked back to this window. Items use SingleSelect and the shared Index counter. Verify
 * hands Exit the selected paths in click order and then closes. Cancel closes without calling
 * Exit.
 */
using BradeZo.Viewer.View.Controls;
using System.Data;
using BradeZo.Model;
using BradeZo.Viewer.View.CargoDir;
using System.Windows;

namespace BradeZo.Viewer.Asset;

public partial class PictureSelecttor : Window
{

    public Action<List<string>> Exit { get; set; } = null;
    public List<string> ImagePaths { get; set; } = [];
    public bool SingleSelect { get; set; } = true;
    public int Index { get; set; } = 0;

    public PictureSelecttor()
    {
        InitializeComponent();
    }

    public void ClearOtherSelectted()
    {
        var children = this.Panel.Children.Cast<Picture>().OrderBy(x => x.Index).ToList();
        foreach (var item in children)
        {
            item.Selectted = false;
            item.Unselect();
        }
    }

    private void Verify_Click(object sender, RoutedEventArgs e)
    {
        var result = new List<string>();
        var children = this.Panel.Children.Cast<Picture>().OrderBy(x => x.Index).ToList();
        foreach (var item in children)
        {
            if (item.Selectted) result.Add(item.ImgPath);
        }
        Exit?.Invoke(result);
        this.Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // A null or empty list leaves the panel empty, so Verify then hands Exit an empty list.
        if (ImagePaths is null || ImagePaths.Count <= 0) return;
        foreach (var path in ImagePaths)
        {
            var imgSrc = PictureView.PathToImageSrc(path);
            if (imgSrc is null) continue;
            Picture item = new();
            item.ImgSrc = imgSrc;
            item.Selecttor = this;
            item.ImgPath = path;
            this.Panel.Children.Add(item);
        }
    }
}
