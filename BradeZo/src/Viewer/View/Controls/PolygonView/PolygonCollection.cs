/*
 * Keeps an observable list of polygons and recolors them. A null argument resets every polygon to
 * black output, a dim gray stroke and a black Drawing. Any other polygon turns red, even one not
 * in Polygons, and the rest keep their colors.
 */
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace BradeZo.Viewer.View.Controls.PolygonView
{
    public class PolygonCollection
    {
        public ObservableCollection<PolygonInfo> Polygons { get; set; } = new ObservableCollection<PolygonInfo>();

        public void UpdateColors(PolygonInfo polygon)
        {
            if(polygon == null)
            {
                foreach(var p in Polygons)
                {
                    p.UpdateOutput(Colors.Black);
                    p.UpdateColorStroke(Colors.DimGray);
                    if(p.Drawing != null)
                        p.Drawing.Color = Colors.Black;
                }
            }
            else
            {
                polygon.UpdateOutput(Colors.Red);
                polygon.UpdateColorStroke(Colors.Red);
                if (polygon.Drawing != null)
                    polygon.Drawing.Color = Colors.Red;
            }
        }


    }
}
