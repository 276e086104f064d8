/*
 * Defines a basic rectangular drawing item that is placed by its center. Creation follows the
 * pointer until the second drawing step ends it. Later edits arrive through three handlers
 * (center, size, rotate) or through group move, resize and rotate. Each geometry change ends in
 * CalcBound, which recomputes the rotated bound and realigns the handlers and the center attach
 * point. Static members register the item's editable and saved properties and its palette entry.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using Point = System.Windows.Point;

namespace BradeZo.Viewer.View.Controls;

/// <summary>
///     基础图元
/// </summary>
public class BaseItemView : SDrawing
{
    public override ISDrawing Create(Point p, bool isDrawing = true)
    {
        // Drawing mode is always forced on here, whatever isDrawing says, and the item is then
        // centered on the first click.
        base.Create(p, true);
        Move(p);
        return this;
    }

    public override ISDrawing Drawing(Point p)
    {
        // The item tracks the pointer only while drawing is still at step 1; after that the
        // pointer is ignored.
        if (IsDrawing)
            if (DrawingStep == 1) Move(p);
        return this;
    }

    public override bool NextStep(Point p)
    {
        base.NextStep(p);
        // The base call runs first, so the step count checked here is the one it leaves; reaching
        // step 2 ends drawing and reports completion.
        if (DrawingStep == 2)
        {
            IsDrawing = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gives a 30x20 default size and creates the Center, Size and Rotate handlers plus the Center
    /// attach point. CalcBound looks these up by type, so all of them must exist.
    /// </summary>
    public virtual void baseInit()
    {
        Size = new Size(30, 20);
        Handlers.Add(new Handler { Type = HandlerTypeEnum.Center });
        Handlers.Add(new Handler { Type = HandlerTypeEnum.Size });
        Handlers.Add(new Handler { Type = HandlerTypeEnum.Rotate });
        AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Center });
    }

    #region 属性

    public bool SelecttedFlag1 { get; set; } = false;

    private Point centerPrev;
    /// <summary>
    /// Added to the pointer angle when dragging the rotate handler, so the offset is a quarter
    /// turn.
    /// </summary>
    public override double RadianOffset { get; set; } = Math.PI / 2;
    private double radianOrigin = 0;

    #endregion

    #region 构造析构函数

    public BaseItemView()
    {
        baseInit();
    }

    public BaseItemView(Point pos)
    {
        baseInit();
        Move(pos);
        Resize(new Size(30, 20));
    }

    public BaseItemView(Point pos, Size size)
    {
        baseInit();
        Move(pos);
        Resize(size);
    }

    #endregion

    #region 静态函数

    public override Point KeyPoint => Center;

    /// <summary>
    /// pos is the wanted center and Position is the top-left corner. For example, pos (100,50) with
    /// size 30x20 gives Position (85,40).
    /// </summary>
    public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
    {
        Position = new Point(pos.X - Size.Width / 2, pos.Y - Size.Height / 2);
        ManualMove = manualMove;
        CalcBound();
    }

    public override void Draw(SKCanvas canvas, DrawingFromEnum from)
    {
        if (Model == null) return;
        if (!GetVisible()) return;
        // World position, size and bound are converted to screen values before base.Draw, which
        // renders from these S-prefixed values.
        SPos = DrawingAsset.ConvertPoint(Position);
        SSize = DrawingAsset.ConvertSize(Size);
        SBound = DrawingAsset.ConvertRectToWorld(Bound);
        var SCenter = new Point(SPos.X + SSize.Width / 2f, SPos.Y + SSize.Height / 2f);


        base.Draw(canvas, from);
    }

    public void BaseDraw(SKCanvas canvas, DrawingFromEnum from)
    {
        base.Draw(canvas, from);
    }

    public override void CalcBound()
    {
        // Skipped while a project is loading, so the bound and handlers are not refreshed during
        // that time.
        if (Global.Instance.LoadingProject) return;
        //bound
        var rect = new Rect(Position, Size);
        // The bound is the axis-aligned box around the rectangle after it is rotated by Radian, so
        // it grows as the item turns.
        Bound = DrawingAsset.GetRectRotateBound(rect, Radian);
        //handlers
        if (Handlers.Count > 0)
        {
            Handlers[HandlerTypeEnum.Center].Position = Position + new Vector(Size.Width / 2, Size.Height / 2);
            // The size and rotate handlers sit just outside the rotated bound, offset by
            // SelecttedSpace, so they do not overlap the item.
            Handlers[HandlerTypeEnum.Size].Position =
                Bound.BottomRight + new Vector(Global.SelecttedSpace, Global.SelecttedSpace);
            Handlers[HandlerTypeEnum.Rotate].Position =
                Bound.TopRight + new Vector(Global.SelecttedSpace, -Global.SelecttedSpace);
            AttachPoints[AttachPointTypeEnum.Center].Position = Center;
        }

        base.CalcBound();
    }

    public void BaseCalcBound()
    {
        base.CalcBound();
    }

    public override void DragHandler(Handler handler, Point p)
    {
        // The raw point is converted to view coordinates first, so every handler below works in
        // the same space as Position.
        var pp = Global.Canvas.TransPointToView(p);
        if (handler.Type == HandlerTypeEnum.Center)
        {
            Move(pp, true);
        }
        else if (handler.Type == HandlerTypeEnum.Size)
        {
            // The size at the start of the drag is recorded once and then reused as the aspect
            // ratio for Shift-resizing.
            if (RecordSize.Width == 0) RecordSize = Size;
            // The new size is measured from the fixed top-left corner. A pointer above or left of
            // that corner sets the dimension to 10.
            var w = pp.X - Position.X;
            var h = pp.Y - Position.Y;
            if (w < 0) w = 10;
            if (h < 0) h = 10;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) ==
                ModifierKeys.Shift)
            {
                //等比缩放
                var ratio = RecordSize.Width / RecordSize.Height;
                // Width follows the height at the recorded ratio. A recorded size of 40x20 with h
                // = 15 gives w = 30.
                w = ratio * h;
            }

            Resize(new Size(w, h));
        }
        else if (handler.Type == HandlerTypeEnum.Rotate)
        {
            //旋转
            var newRadian = GeometryHelper.RadianStd(GeometryHelper.Radian(Center, pp) + RadianOffset);
            if ((Keyboard.Modifiers & ModifierKeys.Shift) ==
                ModifierKeys.Shift)
                newRadian = GeometryHelper.AttachRadian(newRadian, Math.PI / 4, Math.PI / 4);
            else
                newRadian = GeometryHelper.AttachRadian(newRadian, Math.PI / 2, Math.PI / 18);
            Rotate(newRadian);
        }

        base.DragHandler(handler, p);
    }

    public override void MultiMove(Point center, Vector vector)
    {
        if (GetIsLock()) return;
        Position += vector;
        base.MultiMove(center, vector);
    }

    public override void MultiResize(Point center, double xscale, double yscale)
    {
        if (GetIsLock()) return;
        // The top-left corner's offset from the group center is scaled. For center (0,0), Position
        // (10,20) and scales 2 and 0.5, the new Position is (20,10).
        var dx = Position.X - center.X;
        var dy = Position.Y - center.Y;
        var dxnew = dx * xscale;
        var dynew = dy * yscale;
        var dv = new Vector(dxnew - dx, dynew - dy);
        Size = new Size(Size.Width * xscale, Size.Height * yscale);
        Position += dv;
        base.MultiResize(center, xscale, yscale);
        base.MultiResize(center, xscale, yscale);
    }

    public override void MultiRotate(Point center, double radian)
    {
        if (GetIsLock()) return;
        // The item's center orbits the group center at the same distance by radian, and the item
        // also turns by the same amount.
        var oldRadian = GeometryHelper.Radian(center, Center);
        radianOrigin = oldRadian;
        var dist = GeometryHelper.Dist(Center, center);
        Radian = Radian + radian;
        var nextP = GeometryHelper.GetPointOnCircle(center, dist, radianOrigin + radian);
        // The new Position is worked back from the rotated center point.
        Position = new Point(nextP.X - Size.Width / 2, nextP.Y - Size.Height / 2);
        base.MultiRotate(center, radian);
    }

    #endregion

    #region 实现IDispatchObject接口

    #region 实现BaseItem的IPPTClassInfo和IPPTDispatchObject接口

    public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
    {
        // Base properties are registered first, then Position as an edit-mode text box.
        SDrawing.addPropertyDetail(collection);

        //添加此类特有的属性
        var item = collection.PropertyAdd<BaseItemView, Point>(c => c.Position, CoreHelper.Map("位置"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        item.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

        return collection.Map;
    }

    public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
    {
        SDrawing.addSavePropertyDetail(collection);
        return collection.Map;
    }

    #endregion

    #endregion

    #region 实现IListViewItem的ListViewInfo和ListViewItemSource

    public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// AllowShow false keeps this base type off the user palette. Its single creation parameter
    /// does nothing.
    /// </summary>
    public static SDrawingInfo Info { get; set; } = new()
    {
        Name = "基础类型",
        ControlType = typeof(BaseItemView),
        ItemType = typeof(BaseItem),
        Type = SDrawingTypeCollection.GetSDrawingType(typeof(BaseItemView), "一般元件"),
        Icon = "", 
        AllowShow = false,//不在用户界面上显示的控件，开发者使用
        IconSize = 15,
        ClickEvent = (sender, e) =>
        {
        },
        ParaCreations = new ParaCreationCollection()
        {
            Paras = new List<ParaCreation>
            {
                new("起始点", "请确认放置位置") { Action = (para, sdrawing, input) => { } }
            }
        },
    };

    #endregion

    #region PPT属性

    /// <summary>
    /// Static initializers run in text order, so each collection is created before the dictionary
    /// line that fills it.
    /// </summary>
    public static PropertyDetailCollection PropertyShow { get; set; } = new(MethodBase.GetCurrentMethod().DeclaringType.Name);
    public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
    public static SavePropertyDetailCollection PropertySave { get; set; } = new(MethodBase.GetCurrentMethod().DeclaringType.Name);
    public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

    #endregion
}
