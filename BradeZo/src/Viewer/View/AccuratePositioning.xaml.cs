/*
 * A window for entering an exact coordinate for a single selected station. On load, and whenever
 * the canvas selection becomes exactly one StationView, it stores that station and rebinds the
 * coordinate editor one-way to its RealCoordinate. Apply reads X and Y from the editor, converts
 * them through the station's Dot and moves the view onto that point. Unloaded removes the handler
 * that Loaded added.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View.Controls;
using System.Windows.Data;
using BradeZo.Viewer.View.CargoDir;
using System.Windows;

namespace BradeZo.Viewer.View;

public partial class AccuratePositioning : Window
{
    private IStation selecttedStation = null;
    public AccuratePositioning()
    {
        InitializeComponent();
    }

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        if (selecttedStation is null)
        {
            MessageBox.Show(CoreHelper.Map("必须先选择一个需要精定位的站点"));
            return;
        }
        // The values are read from the editor, not the station, so whatever the user has typed is
        // applied.
        var value = new Point((CB_Coordinate.FindChild<PointVectorConfig>().X), (CB_Coordinate.FindChild<PointVectorConfig>().Y));
        if (selecttedStation?.Dot is not null)
        {
            var view = selecttedStation.Dot.ConvertFromDotCoordinate(value.ToPixelPoint());
            // Position is the top-left corner, so half the size is subtracted to center the view.
            // For example, a converted point (100, 50) with a size of 40 × 20 gives (80, 40),
            // rounded to three decimals.
            selecttedStation.View.Position = new Point(Math.Round(view.X - selecttedStation.View.Size.Width / 2, 3), Math.Round(view.Y - selecttedStation.View.Size.Height / 2, 3));
            selecttedStation.View.SafeInvalidate();
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Global.Instance.AccuratePositioning = false;
        Close();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (Global.Canvas.ItemSelecttion.Count == 1 && Global.Canvas.ItemSelecttion[0] is StationView station)
        {
            selecttedStation = station.Model as IStation;
            station.Position = station.Position;
            RefreshStation();
        }
        Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;
    }
    public void RefreshStation()
    {
        // Clearing first drops the binding to the previously chosen station.
        BindingOperations.ClearAllBindings(CB_Coordinate.FindChild<PointVectorConfig>());
        CB_Coordinate.FindChild<PointVectorConfig>().SetBinding(PointVectorConfig.PositionProperty, new Binding { Source = selecttedStation as Station, Path = new PropertyPath(nameof(Station.RealCoordinate)), Mode = BindingMode.OneWay });
    }
    private void ItemSelecttion_SelectionChanged(object sender, ItemSelecttion.SelectionChangedEventArgs e)
    {
        // Selecting several items, or a non-station, keeps the previous station.
        if (e.ItemSelecttion.Count == 1 && e.ItemSelecttion[0] is StationView station)
        {
            selecttedStation = station.Model as IStation;
            RefreshStation();
        }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        BradeZo.Model.Global.Canvas.ItemSelecttion.SelectionChanged -= ItemSelecttion_SelectionChanged;
    }
}
