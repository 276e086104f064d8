/*
 * Implements a move tool drawn as an arrow on the canvas. The user fixes a start point and then
 * positions an end point; when the tool finishes, every selected item shifts by the arrow's vector
 * and the tool deletes itself. Drawing recomputes P2 on each call from the given point, applies
 * any snapping, fixed angle and fixed length, then refreshes the bounds. NextStep advances
 * ParaStep from locking the angle to locking the length and finishing. The typed-input actions in
 * Info write the same FixedAngle, FixedLength and ParaStep values as NextStep.
 */
using Newtonsoft.Json;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using BradeZo.Model.Navigation;
using BradeZo.Items.RestrictionType;
using BradeZo.Modules.Property;
using Microsoft.Win32.SafeHandles;

namespace BradeZo.Viewer.View.Controls
{
    public class MoveToolView : SDrawing
    {
        public GPropertyCollection GProperties { get; set; }
        public override void Delete(bool force = false)
        {
            base.Delete(force);
        }
        /// <summary>
        /// The setter discards its value, so the depth reads int.MaxValue whatever a caller
        /// assigns.
        /// </summary>
        public override int? SpecialDepth { get => int.MaxValue; set { } } 
        /// <summary>
        /// The tool always reports itself as selected, and assignments are dropped.
        /// </summary>
        public override bool IsSelectted { get => true; set { } }

        public string DefaultName { get { return "MoveTool"; } }
        public override string ToString()
        {
            return "MoveTool";
        }

        /// <summary>
        /// A point is returned only while drawing in step 1, where it is the live end point P2;
        /// every other state gives null.
        /// </summary>
        public Point? DrawingPoint 
        { 
            get 
            {
                if (!IsDrawing)
                    return null;
                else if (DrawingStep == 1)
                    return P2;
                else return null;
            } 
        }
        public SDrawing BindingDrawing { get; set; }
        public override void baseInit()
        {
            IgnoreSelectBorder = true;// 不要显示选择框
            base.baseInit();
        }

        Point p1 = new Point();
        [Copiable(true, false)]
        public Point P1
        {
            get => p1; set
            {
                p1 = value;
                OnPropertyChanged("P1");
            }
        }

        Point p2 = new Point();
        [Copiable(true, false)]
        public Point P2
        {
            get => p2; set
            {
                p2 = value;
                OnPropertyChanged("P2");
            }
        }

        public SKPoint SP1 { get; set; }
        public SKPoint SP2 { get; set; }
        public double Length { get; set; }
        [Copiable(true, false)]
        public override Point Center { get; set; }

        public RouteHelper.SmartArray<IRestriction> Restrictions { get; set; } = new();
        public string Name { get; set; } = "";
        /// <summary>
        /// NaN means unset. Once a number is stored, Drawing forces P2 onto that direction or
        /// distance from P1.
        /// </summary>
        public double FixedLength { get; set; } = double.NaN;
        public double FixedAngle { get; set; } = double.NaN;

        /// <summary>
        /// The wing length is scaled by ConvertWithScale, and the angle is the spread of each wing
        /// from the shaft, passed through AngleToRadian.
        /// </summary>
        double arrowLength = 10;
        double arrowAngle = 30;

        /// <summary>
        /// By default the arrow runs 100 units along the x axis from the origin.
        /// </summary>
        public MoveToolView()
        {
            baseInit();
            P1 = new(0, 0);
            P2 = new(100, 0);
        }
        public MoveToolView(Point p1, Point p2)
        {
            baseInit();
            P1 = p1;
            P2 = p2;
        }

        /// <summary>
        /// 关键点
        /// </summary>
        public override Point KeyPoint { get => Center; }

        public override double PathLength
        {
            get => 1;
            set
            {
            }
        }

        /// <summary>
        /// ParaStep 0 locks the direction, 1 locks the length and applies the move, and 2 only
        /// applies the move. DrawingStep is set to 1 on every call so that Drawing keeps updating
        /// P2. The method always returns false.
        /// </summary>
        public override bool NextStep(Point p)
        {
            base.NextStep(p);
            DrawingStep = 1;
            if (ParaStep == 0)
            {
                if (BindingDrawing != null)
                {
                    // The click direction r0 is compared with four candidates: the bound line's
                    // two directions and each of them plus π/2. The first candidate within π/18
                    // (10°) becomes FixedAngle. For example, a click 5° away from r1 locks
                    // FixedAngle to r1, and this replaces any angle that was typed earlier.
                    var r0 = GeometryHelper.Radian(P1, p);
                    if (BindingDrawing is LineView line)
                    {
                        var r1 = GeometryHelper.Radian(line.P1, line.P2);
                        var r2 = GeometryHelper.Radian(line.P2, line.P1);
                        var r3 = GeometryHelper.Radian(line.P1, line.P2) + Math.PI / 2;
                        var r4 = GeometryHelper.Radian(line.P2, line.P1) + Math.PI / 2;
                        if (Math.Abs(GeometryHelper.StdDiff(r1, r0)) <= Math.PI / 18)
                            FixedAngle = GeometryHelper.RadianToAngle(r1);
                        else if (Math.Abs(GeometryHelper.StdDiff(r2, r0)) <= Math.PI / 18)
                            FixedAngle = GeometryHelper.RadianToAngle(r2);
                        else if (Math.Abs(GeometryHelper.StdDiff(r3, r0)) <= Math.PI / 18)
                            FixedAngle = GeometryHelper.RadianToAngle(r3);
                        else if (Math.Abs(GeometryHelper.StdDiff(r4, r0)) <= Math.PI / 18)
                            FixedAngle = GeometryHelper.RadianToAngle(r4);
                    }

                }
                // An angle that was typed or snapped is kept. Only when FixedAngle is still NaN
                // does the raw click direction become the angle.
                if(double.IsNaN(FixedAngle))
                    FixedAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(P1, p));
                ParaStep = 1;
            }
            else if (ParaStep == 1)
            {
                // The second click's distance from P1 becomes the fixed length, and Finished
                // applies the move immediately.
                FixedLength = GeometryHelper.Dist(P1, p);
                ParaStep = 2;
                Finished();
            }
            else if (ParaStep == 2)
            {
                Finished();
            }
            return false;
        }

        public void Finished()
        {
            // Every selected item is moved by P2 - P1 when something is selected. The tool is
            // removed in every case.
            if (Global.Canvas.ItemSelecttion.Count > 0)
            {
                Global.Canvas.MoveMultiSelectted(P2 - P1);
            }
            Global.Canvas.DeleteDrawingItem(this);
        }

        public override ISDrawing Drawing(Point p)
        {
            if (IsDrawing)
            {
                if (DrawingStep == 1)
                {
                    if (!Global.Canvas.CanvasDrawInfoInput.IsFocused)
                        Global.Canvas.CanvasDrawInfoInput.Focus();
                    // Each later adjustment overwrites P2, so precedence runs Shift snap, then
                    // line snap, then FixedAngle, then FixedLength. The length stays the raw
                    // cursor distance until FixedLength replaces it.
                    P2 = p;
                    var length = GeometryHelper.Dist(P2, P1);
                    var refp = p;
                    var refr = GeometryHelper.Radian(P1, refp);
                    // With Shift held, the direction is normalised by RadianStd and passed to
                    // AttachRadian with π/4 as both step and tolerance. The length from P1 stays
                    // the same.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        double fillr = GeometryHelper.RadianStd(GeometryHelper.Radian(P1, refp));
                        fillr = GeometryHelper.AttachRadian(fillr, Math.PI / 4, Math.PI / 4);
                        P2 = GeometryHelper.GetPointOnCircle(P1, length, fillr);
                    }
                    if (BindingDrawing != null)
                    {
                        if (BindingDrawing is LineView line)
                        {
                            var r1 = GeometryHelper.Radian(line.P1, line.P2);
                            var r2 = GeometryHelper.Radian(line.P2, line.P1);
                            var r3 = GeometryHelper.Radian(line.P1, line.P2) + Math.PI / 2;
                            var r4 = GeometryHelper.Radian(line.P2, line.P1) + Math.PI / 2;
                            // The test uses refr, the unsnapped cursor direction. A line direction
                            // or perpendicular within π/18 therefore replaces any Shift result.
                            if (Math.Abs(GeometryHelper.StdDiff(r1, refr)) <= Math.PI / 18) P2 = GeometryHelper.GetPointOnCircle(P1, length, r1);
                            else if (Math.Abs(GeometryHelper.StdDiff(r2, refr)) <= Math.PI / 18) P2 = GeometryHelper.GetPointOnCircle(P1, length, r2);
                            else if (Math.Abs(GeometryHelper.StdDiff(r3, refr)) <= Math.PI / 18) P2 = GeometryHelper.GetPointOnCircle(P1, length, r3);
                            else if (Math.Abs(GeometryHelper.StdDiff(r4, refr)) <= Math.PI / 18) P2 = GeometryHelper.GetPointOnCircle(P1, length, r4);
                        }
                    }
                    if (!double.IsNaN(FixedAngle))
                    {
                        // A fixed angle keeps the current distance but forces the direction.
                        P2 = GeometryHelper.GetPointOnCircle(P1, length, GeometryHelper.AngleToRadian(FixedAngle));
                    }

                    if (!double.IsNaN(FixedLength))
                    {
                        // The distance is FixedLength converted by API.ToPixelSize, and the
                        // direction still comes from FixedAngle.
                        P2 = GeometryHelper.GetPointOnCircle(P1, API.ToPixelSize(FixedLength), GeometryHelper.AngleToRadian(FixedAngle));
                    }
                    // Length, Center and Bound are refreshed from the new P2.
                    CalcBound();
                }
            }
            return this;
        }
        public static SKColor lineColor = CoreHelper.ToColor("#FFFF00").ToSKColor();
        public static SKPaint linePaint = new SKPaint
        {
            Color = lineColor, //颜色
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke, //画笔模式描边
            StrokeWidth = 5, //画笔宽度
            StrokeCap = SKStrokeCap.Round, //线条末端样式
            StrokeJoin = SKStrokeJoin.Round //线条连接处样式
        };

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // Nothing is drawn when there is no model or the item is hidden.
            if (Model == null || !GetVisible()) return;

            SCenter = DrawingAsset.ConvertPoint(Center);

            SP1 = DrawingAsset.ConvertPoint(P1);
            SP2 = DrawingAsset.ConvertPoint(P2);
            SSize = DrawingAsset.ConvertSize(Size);
            // SBound spans the two converted end points.
            SBound = DrawingAsset.ConvertRect(SP1, SP2);

            DrawingAsset.DrawLine(canvas, SP1, SP2, DrawingAsset.ConvertWithScale(3), lineColor);

            // r1 points from the tip back toward P1. The wing points sit at ±arrowAngle around P2
            // as if the shaft lay along angle 0. The canvas is then rotated by r1 about SP2 so the
            // wings trail back along the shaft. Save and Restore confine that rotation to the two
            // wing strokes.
            var r1 = GeometryHelper.Radian(P2, P1);
            var p1r = GeometryHelper.PointOnCircle(P2, DrawingAsset.ConvertWithScale(arrowLength), GeometryHelper.AngleToRadian(arrowAngle));
            var p1l = GeometryHelper.PointOnCircle(P2, DrawingAsset.ConvertWithScale(arrowLength), -GeometryHelper.AngleToRadian(arrowAngle));

            canvas.Save();
            canvas.RotateRadians((float)r1, SP2.X, SP2.Y);
            DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(p1r), SP2, DrawingAsset.ConvertWithScale(3), lineColor);
            DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(p1l), SP2, DrawingAsset.ConvertWithScale(3), lineColor);
            canvas.Restore();

            base.Draw(canvas, from);
        }
        public System.Geometry.IPathShape PathShape { get; set; }
        public Point MiddlePoint { get; set; }
        public override void CalcBound()
        {
            // The method does nothing while a project is loading, so Length, Center and Bound stay
            // as they are until a later call.
            if (Global.Instance.LoadingProject)
                return;
            // The Center set here is also what KeyPoint returns.
            Length = GeometryHelper.Dist(P1, P2);
            Center = GeometryHelper.Center(P1, P2);
            Bound = GeometryHelper.Rect(P1, P2,GetStrokeWidth());
            PathLength = GeometryHelper.CalcLineLength(P1, P2);
            base.CalcBound();
        }

        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            PathHelper.addPropertyDetail(collection);
            return collection.Map;
        }
        /// <summary>
        /// The registries are built once for the type. GetCurrentMethod inside a static initializer
        /// yields the static constructor, whose declaring type is MoveToolView, so that name keys
        /// the collection.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            return collection.Map;
        }
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        /// <summary>
        /// The list comes from GetCopiableProperties and is computed once for the type.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);
        /// <summary>
        /// AllowShow is false and ClickEvent is empty. The tool's inputs are the angle and length
        /// prompts in ParaCreations.
        /// </summary>
        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "移动工具",
            ControlType = typeof(MoveToolView),
            ItemType = typeof(MoveTool),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(MoveToolView), "一般元件"),
            Icon = "",
            AllowShow = false,
            IconSize = 13,
            ClickEvent = (sender, e) =>
            {
            },
            ParaCreations =new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>
                {
                    new ParaCreation("角度", "请设置线段角度",1,   0)
                    {
                        // Empty or non-numeric input is ignored and the step stays unchanged. A
                        // number sets FixedAngle and moves to ParaStep 1, so the next NextStep
                        // call takes the length branch instead of deriving the angle from the
                        // click.
                        Action = (para, sdrawing, input) =>
                        {
                            if (string.IsNullOrEmpty(input))
                                return;
                            if (!CoreHelper.isNumber(input))
                                return;
                            (sdrawing as MoveToolView).FixedAngle = Convert.ToDouble(input);
                            sdrawing.ParaStep = 1;
                        }
                    },
                    new ParaCreation("长度", "请设置线段长度(单位：米)", 1, 1)
                    {
                        Action = (para, sdrawing, input) =>
                        {
                            if (string.IsNullOrEmpty(input))
                                return;
                            if (!CoreHelper.isNumber(input))
                                return;
                            (sdrawing as MoveToolView).FixedLength = Convert.ToDouble(input);
                            // The prompt labels this value in metres. ParaStep 2 makes the next
                            // NextStep call run only Finished, which applies the move at the fixed
                            // length.
                            sdrawing.ParaStep = 2;
                        }
                    }
                }
            }
        };
    }
}
