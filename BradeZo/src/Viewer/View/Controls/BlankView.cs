using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.BlankItem;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using static BradeZo.Dispatch.PPT.PropertyDetail;
using static BradeZo.Dispatch.PPT.SavePropertyDetail;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// The view of Items.Blank: a placeholder put on the map with one click (its key point, the
    /// center). The child bound to the blank (IBlankChild, e.g. a solar rail) is built around that
    /// point and follows it: moving the view moves the child, and the view draws a dashed frame
    /// around the child's extent, then lets the child draw itself.
    /// </summary>
    public class BlankView : SDrawing
    {
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType);

        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "空白对象",
            ControlType = typeof(BlankView),
            ItemType = typeof(Blank),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(BlankView), "一般元件"),
            Icon2 = "\xE739",
            IconSize = 15,
            ClickEvent = (sender, e) => { },
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>
                {
                    new ParaCreation("位置", "请确认位置", 0, 0) { Action = (para, sdrawing, input) => { } },
                }
            }
        };

        /// <summary>Half the side of the frame drawn while no child is bound (map units).</summary>
        private const double EmptyHalfSize = 20;

        private Point center = new Point();

        [Copiable(true, false)]
        public override Point Center
        {
            get => center;
            set { center = value; OnPropertyChanged(nameof(Center)); }
        }

        public override Point KeyPoint => Center;

        public override bool MultiSelectable { get; set; } = true;

        /// <summary>The child bound to the blank item, if any.</summary>
        public IBlankChild BlankChild => (Model as Blank)?.Child;

        /// <summary>
        /// One paint is shared by all blank views, so Draw sets its dash, width and color on every
        /// call.
        /// </summary>
        private static readonly SKPaint framePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            IsAntialias = true,
            Color = new SKColor(0x80, 0x80, 0x80),
        };

        public BlankView()
        {
            baseInit();
            CalcBound();
        }

        public override void baseInit()
        {
            // Added before base.baseInit. CalcBound indexes this handler and attach point by type.
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Center });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Center });
            base.baseInit();
        }

        #region Creation
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p, isDrawing);
            Center = p;
            CalcBound();
            return this;
        }

        public override ISDrawing Drawing(Point p)
        {
            // Step 1 moves the placeholder and its child with the pointer. A locked view stays
            // put.
            if (IsDrawing == true && DrawingStep == 1)
                Move(p);
            return this;
        }

        public override bool NextStep(Point p)
        {
            // base.NextStep runs first, and the view finishes once DrawingStep reaches 2.
            base.NextStep(p);
            if (DrawingStep >= 2)
            {
                IsDrawing = false;
                CalcBound();
                return true;
            }
            return false;
        }
        #endregion

        #region Geometry
        /// <summary>The child is built while the model loads, before Center is read, so it is put at the blank here.</summary>
        public override void Loaded()
        {
            base.Loaded();
            BlankChild?.Move(Center);
            CalcBound();
        }

        /// <summary>Puts the key point at pos; the child is placed around the same point.</summary>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            // Locked views ignore the move. The child is moved to the same point, then the frame
            // is rebuilt from it.
            if (GetIsLock())
                return;
            Center = pos;
            ManualMove = manualMove;
            BlankChild?.Move(pos);
            CalcBound();
        }

        public override void Resize(Size size, bool manualMove = false)
        {
            // Only the child is resized. The frame follows from the child's new extent in
            // CalcBound.
            BlankChild?.Resize(size);
            ManualMove = manualMove;
            CalcBound();
        }

        public override void Rotate(double radian, bool manualMove = false)
        {
            Radian = radian;
            // Radian is absolute here: the child gets the new angle, not a delta.
            BlankChild?.Rotate(radian);
            ManualMove = manualMove;
            CalcBound();
        }

        public override void MultiMove(Point center, Vector vector)
        {
            if (GetIsLock())
                return;
            // Only the offset moves the key point, and the child is re-placed at the result.
            Center += vector;
            BlankChild?.Move(Center);
            CalcBound();
        }

        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock())
                return;
            // The key point turns about the group center and Radian accumulates. The child is
            // moved before it is rotated to the total angle.
            Center = center.GetRotatePoint(Center, radian);
            Radian += radian;
            BlankChild?.Move(Center);
            BlankChild?.Rotate(Radian);
            CalcBound();
        }

        public override void DragHandler(Handler handler, Point p)
        {
            if (handler.Type == HandlerTypeEnum.Center)
                Move(Global.Canvas.TransPointToView(p));
            base.DragHandler(handler, p);
        }

        /// <summary>The frame: the child's extent with the key point, or a small square around the key point.</summary>
        private Rect Frame()
        {
            // The 40×40 square round the key point is always part of the frame, and a usable child
            // extent is united with it. Example: Center (100,100) and a child extent at (130,90)
            // of size 50×20 give a frame from (80,80) to (180,120).
            var frame = new Rect(Center.X - EmptyHalfSize, Center.Y - EmptyHalfSize, EmptyHalfSize * 2, EmptyHalfSize * 2);
            var child = BlankChild;
            if (child != null)
            {
                try
                {
                    child.CalcBound();
                    var size = child.GetSize();
                    // An extent that is empty, has no width or height, has a NaN X or has an
                    // infinite width is left out.
                    if (!size.IsEmpty && size.Width > 0 && size.Height > 0
                        && !double.IsNaN(size.X) && !double.IsInfinity(size.Width))
                        frame.Union(size);
                }
                catch (Exception)
                {
                    // A child without geometry yet keeps the default frame.
                }
            }
            return frame;
        }

        public override void CalcBound()
        {
            var frame = Frame();
            Position = frame.TopLeft;
            Size = frame.Size;
            Bound = GeometryHelper.CalcBoundEx(new List<Point> { frame.TopLeft, frame.BottomRight }, 5);
            // The count check lets CalcBound run before baseInit has added the handlers.
            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Center;
                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
            }
            // base.CalcBound runs last, so it sees Position, Size and Bound already set.
            base.CalcBound();
        }
        #endregion

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (Model == null || GetVisible() == false)
                return;
            // The frame and cross below are drawn from these screen values, so they are recomputed
            // on every draw.
            SCenter = DrawingAsset.ConvertPoint(Center, false);
            SPos = DrawingAsset.ConvertPoint(Position, false);
            SSize = DrawingAsset.ConvertSize(Size, false);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);

            float dash = DrawingAsset.ConvertWithScale(4);
            using (var effect = SKPathEffect.CreateDash(new[] { dash, dash }, 0))
            {
                framePaint.PathEffect = effect;
                framePaint.StrokeWidth = DrawingAsset.ConvertWithScale(1);
                framePaint.Color = IsSelectted ? GetStrokeColor() : new SKColor(0x80, 0x80, 0x80);
                canvas.DrawRect(new SKRect(SPos.X, SPos.Y, SPos.X + SSize.Width, SPos.Y + SSize.Height), framePaint);
                // PathEffect is cleared before the using block disposes the effect, so the shared
                // paint never keeps a disposed effect.
                framePaint.PathEffect = null;
            }
            // A cross marks the key point.
            float arm = DrawingAsset.ConvertWithScale(5);
            DrawingAsset.DrawLine(canvas, new Point(SCenter.X - arm, SCenter.Y), new Point(SCenter.X + arm, SCenter.Y), DrawingAsset.ConvertWithScale(1), GetStrokeColor());
            DrawingAsset.DrawLine(canvas, new Point(SCenter.X, SCenter.Y - arm), new Point(SCenter.X, SCenter.Y + arm), DrawingAsset.ConvertWithScale(1), GetStrokeColor());

            // The child draws last, over the frame and cross.
            BlankChild?.Draw(this, canvas);
            base.Draw(canvas, from);
        }

        #region PPT属性设置
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            var ele = PPTHelper.PropertyAdd<BlankView, Point>(collection, c => c.Center, CoreHelper.Map("位置"), WorkSystemModeEnum.EditMode);
            ele.SetControlType(PropertyCtrlEnum.TextBox);
            return collection.Map;
        }

        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            SavePropertyDetailHelper.PropertyAdd<BlankView, Point>(collection, c => c.Center, "Center", SerializeModeEnum.FileSystem);
            return collection.Map;
        }

        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        #endregion
    }
}
