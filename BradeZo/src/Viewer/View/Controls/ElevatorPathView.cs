using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using SkiaSharp;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// The link an elevator makes between its stations on two floors: a straight path (as
    /// LineView) drawn dashed in the elevator colour. Elevators create it; it is not saved
    /// (its item is rebuilt from the elevator) and it is not on the toolbar.
    /// </summary>
    public class ElevatorPathView : LineView
    {
        /// <summary>Not on the toolbar: no drawing tool of its own.</summary>
        public static new SDrawingInfo Info { get; set; }
        /// <summary>The link's paint; its colour follows the theme ("地图画布电梯连接线颜色").</summary>
        public static SKPaint linePaint = new SKPaint
        {
            Color = new SKColor(0x00, 0xBE, 0xFF),
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
        };

        public ElevatorPathView()
        {
        }

        public ElevatorPathView(Point p1, Point p2) : base(p1, p2)
        {
        }

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (Model == null || !GetVisible() || PathShape == null)
                return;
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            float width = DrawingAsset.ConvertWithScale(GetStrokeWidth());
            linePaint.StrokeWidth = width;
            using (var dash = SKPathEffect.CreateDash(new[] { width * 4, width * 3 }, 0))
            using (var path = BuildScreenPath())
            {
                linePaint.PathEffect = dash;
                canvas.DrawPath(path, linePaint);
                linePaint.PathEffect = null;
            }
            if (!GetIsLock())
                DrawHandler(canvas);
            IsDirty = false;
        }

        public static new Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection) => LineView.addPropertyDetail(collection);
        public static new Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection) => LineView.addSavePropertyDetail(collection);
        public static new List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);
        public static new PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static new Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static new SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static new Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
    }
}
