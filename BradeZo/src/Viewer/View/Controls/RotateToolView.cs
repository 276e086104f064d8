/*
 * Represents a two-point line drawing on the canvas, defined by the endpoints P1 and P2. CalcBound
 * derives the length, the midpoint center and a stroke-padded bound from those endpoints. Draw
 * converts the endpoints to Skia screen coordinates before handing off to the base SDrawing
 * rendering. Static members are built once, when the type is first used. They supply the
 * reflection-based copiable property list, the property display and save maps, the type's
 * registration info and a shared dashed white line paint.
 */
using BradeZo.Dispatch;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using SkiaSharp;
using System.Geometry;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using SkiaSharp.Views.WPF;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// RotateTool
    /// </summary>

    public class RotateToolView : SDrawing
    {

        #region SP
        public GPropertyCollection GProperties { get; set; }


        public override void Delete(bool force = false)
        {
            base.Delete(force);
        }
        #endregion

        public string DefaultName => "RotateTool";
        #region

        public override string ToString()
        {
            return "RotateTool";
        }

        #endregion

        #region Drawing
        /// <summary>
        /// Yields the endpoint under construction: P2 while drawing at step 1, and null otherwise,
        /// including whenever IsDrawing is false.
        /// </summary>
        public Point? DrawingPoint
        {
            get
            {
                if (!IsDrawing) return null;
                else if (DrawingStep == 1)
                    return P2;
                return null;
            }
        }

        #endregion
        ///Other
        public override void baseInit()
        {
            // Set before base.baseInit runs, so the base initialization already sees the selection
            // border disabled.
            IgnoreSelectBorder = true;
            base.baseInit();
        }

        private Point p1 = new Point();
        [Copiable(true)]
        public Point P1
        {
            get { return p1; }
            set
            {
                // Raises a change notification with the property name on every assignment, even
                // when the new value equals the old one.
                p1 = value;
                OnPropertyChanged("P1");
            }
        }

        private Point p2 = new Point();
        [Copiable(true)]
        public Point P2
        {
            get { return p2; }
            set
            {
                p2 = value;
                OnPropertyChanged("P2");
            }
        }


        /// <summary>
        /// Screen-space copies of P1 and P2, refreshed at the start of each Draw; before the first
        /// draw they hold default values.
        /// </summary>
        public SKPoint SP1 { get; set; }
        public SKPoint SP2 { get; set; }


        public double Length { get; set; }



        [Copiable(true)]
        public override Point Center { get; set; }




        #region code1
        public bool SelecttedFlag1 { get; set; } = false;

        public SmartArray<IRestriction> Restrictions { get; set; } = new SmartArray<IRestriction>();


        public string Name { get; set; } = "";

        #endregion

        public RotateToolView()
        {
            // baseInit runs before the endpoints are assigned, so the first P1/P2 change
            // notifications fire on an initialized object; the default is a horizontal 100-unit
            // segment from (0,0) to (100,0).
            baseInit();
            P1 = new Point(0, 0);
            P2 = new Point(100, 0);
        }

        public RotateToolView(Point p1, Point p2)
        {
            baseInit();
            P1 = p1;
            P2 = p2;
        }


        #region DrawingItem

        /// <summary>
        /// Returns Center, which CalcBound sets to the midpoint of P1 and P2, so the key point
        /// follows the endpoints only after bounds are recalculated.
        /// </summary>
        public override Point KeyPoint
        {
            get
            {
                return Center;
            }
        }

        /// <summary>
        /// Reads always return 1 and the setter stores nothing, so the length CalcBound assigns is
        /// discarded.
        /// </summary>
        public override double PathLength { get => 1; set { } }

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // Skips drawing when there is no model or the item is hidden; otherwise it refreshes
            // screen-space center, endpoints, size and bound so base.Draw works with this frame's
            // geometry.
            if (Model == null || !GetVisible()) return;
            SCenter = DrawingAsset.ConvertPoint(Center);
            SP1 = DrawingAsset.ConvertPoint(P1);
            SP2 = DrawingAsset.ConvertPoint(P2);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRect(SP1, SP2);
            base.Draw(canvas, from);
        }


        public IPathShape PathShape { get; set; }

        public Point MiddlePoint { get; set; }



        public override void CalcBound()
        {

            // While a project is loading, derived geometry is left untouched and base.CalcBound is
            // skipped as well.
            if (Global.Instance.LoadingProject) return;

            // For the default endpoints (0,0) and (100,0): Length becomes 100, Center (50,0), and
            // Bound the segment's rectangle widened by the stroke width.
            Length = GeometryHelper.Dist(P1, P2);
            Center = GeometryHelper.Center(P1, P2);
            Bound = GeometryHelper.Rect(P1, P2, GetStrokeWidth());
            PathLength = GeometryHelper.CalcLineLength(P1, P2);


            base.CalcBound();


        }
        #endregion
        #region Assets

        /// <summary>
        /// Filled once during type initialization; GetCurrentMethod inside a static initializer
        /// resolves to this class's type constructor, so DeclaringType is RotateToolView.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            // Base SDrawing details are registered first, then those from PathHelper, into the
            // same collection whose Map is returned.
            PathHelper.addPropertyDetail(collection);
            return collection.Map;
        }


        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            return collection.Map;
        }


        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "移动工具",
            ControlType = typeof(RotateToolView),
            ItemType = typeof(RotateTool),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(RotateToolView), "一般元件"),
            Icon = "",
            AllowShow=false,
            IconSize = 13,
            ClickEvent = (object sender, RoutedEventArgs e) =>
            {
            },
            ParaCreations = new ParaCreationCollection()
        };
        public static SKColor lineColor = WPFExtensions.ToSKColor(CoreHelper.ToColor("#FFFFFF"));
        /// <summary>
        /// Shared by every instance: white, 5 wide, with round caps and joins, dashed 4 on and 4
        /// off with a phase of 8. IsAntialias is read from Global once when the type initializes,
        /// so later changes to that setting do not reach this paint.
        /// </summary>
        public static SKPaint linePaint = new SKPaint
        {
            Color = lineColor,
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 5,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { 4, 4 }, 8)
        };
        #region Property


        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Declared after PropertyShow because static initializers run in textual order; reversing
        /// them would hand addPropertyDetail a null collection.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        #endregion
        #endregion
    }



}
