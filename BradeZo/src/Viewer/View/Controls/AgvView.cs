/*
 * Draws one AGV on a SkiaSharp canvas and handles its editing on the map: placing it, dragging its
 * handles, moving, resizing and rotating it alone or in a group. Each move or rotation goes
 * through CalcBound. CalcBound rebuilds the rotated bound and the dirty rectangles, and it queues
 * Analysis, which releases and takes station locks and lazily creates the route-line helpers that
 * Draw later uses. Draw has to run before DrawEnd, because DrawEnd places the name label with the
 * offset that Draw stores in soffset3. AnimateDraw turns the cargo pallet one step per frame. A
 * background loop started by baseInit moves 3D mesh states toward their target transforms about
 * every 16 ms. Static tables register the properties shown in the editor and the properties that
 * are saved.
 */
using SkiaSharp.Views.WPF;
namespace BradeZo.Viewer.View.Controls;

using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.View.Widgets;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using static BradeZo.Items.Agv;

/// <summary>
/// 当箱式样的AGV小车
/// </summary>
public class AgvView : SDrawing, IPathUser, I3DModuleOwnerInterface
{
    /// <summary>
    /// 简易序列化
    /// </summary>
    /// <returns></returns>
    public override Newtonsoft.Json.Linq.JObject SimpleSerialize()
    {
        // Starts from the base object's JSON and adds the model's Name, so the saved form carries
        // the AGV name next to the base fields.
        Newtonsoft.Json.Linq.JObject jobj = base.SimpleSerialize();
        jobj.Add(new Newtonsoft.Json.Linq.JProperty("Name", (this.Model as Agv).Name));

        return jobj;
    }

    /// <summary>
    /// 创建路径,如果不覆盖则需要过渡
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public override ISDrawing Create(Point p, bool isDrawing = true)
    {
        // Move treats its point as the centre, so after the base creation the new view is centred
        // on the click point instead of having its corner there.
        base.Create(p);
        this.Move(p);

        return this;
    }

    /// <summary>
    /// 绘制路径
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public override ISDrawing Drawing(Point p)
    {
        // Drawing only has an effect while drawing is active and at step 1. It sets Created before
        // moving, so the CalcBound that Move runs sees the flag and queues Analysis. If the
        // position is unchanged, Move returns early and the flag stays set until the next
        // CalcBound.
        if (this.IsDrawing)
        {
            if (this.DrawingStep == 1)
            {
                this.Created = true;
                this.Move(p);
            }
        }

        return this;
    }

    /// <summary>
    /// 下一步
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public override bool NextStep(Point p)
    {
        // After the base class handles the point, reaching step 2 ends the drawing mode and
        // returns true. Any other step returns false, so the placement is still in progress.
        base.NextStep(p);

        if (this.DrawingStep == 2)
        {
            this.IsDrawing = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// 托盘是否正在动画
    /// </summary>
    public bool PalletAnimating { get; set; }

    /// <summary>
    /// 是否正在动画
    /// </summary>
    public override bool Animating => PalletAnimating || SDrawingAnimating;

    /// <summary>
    /// 三维动画任务退出标记
    /// </summary>
    public bool TaskBreakFlag { get; set; }

    /// <summary>
    /// Registers the three handles and the centre attach point that CalcBound later positions by
    /// their type enum. The handles have to exist before the first Move, because CalcBound only
    /// positions handles when there are any. The method then starts a background loop that lives
    /// until TaskBreakFlag is set, and finally runs the base initialisation.
    /// </summary>
    public override void baseInit()
    {
        this.Handlers.Add(new Handler() { Type = HandlerTypeEnum.Center });
        this.Handlers.Add(new Handler() { Type = HandlerTypeEnum.Size });
        this.Handlers.Add(new Handler() { Type = HandlerTypeEnum.Rotate });
        this.AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Center });
 
        // TrafficControlTextColorPaint is static, so its typeface is loaded by whichever instance
        // is initialised first, and every later AgvView skips this step.
        if (TrafficControlTextColorPaint.Typeface == null)
        {
            var topbarFont = TextView.GetFontInfo("Microsoft YaHei");
            TrafficControlTextColorPaint.Typeface = topbarFont.GetTypeface(SKFontStyleWeight.Normal);
        }

        // Runs on the thread pool, not on the drawing thread. It reads and changes Transforms and
        // MeshMatrix, which other code also fills, so each pass works on whatever the collections
        // hold at that moment. Nothing happens until at least one mesh matrix exists.
        Task.Run(async () =>
        {
            while (true)
            {

                if (MeshMatrix.Count > 0)
                {
                    List<_3DTransform> needChecks = new List<_3DTransform>();
                    Transforms.Foreach((transform) =>
                    {
                        // Binds each transform to its mesh by name the first time only, using the
                        // first mesh whose MeshName matches. A transform whose mesh is not loaded
                        // is marked done in the next step, so its callback can still fire.
                        if (transform.MeshMatrix == null) transform.MeshMatrix = MeshMatrix.Where(x => x.MeshName == transform.MeshName).FirstOrDefault();
                        // A transform whose mesh is not loaded has nothing to move and counts as done.
                        if (transform.MeshMatrix == null) { transform.NeedTrans = false; needChecks.Add(transform); return; }
                        // Copies the transform's action setting onto the mesh before any axis is
                        // stepped, so the mesh state shows which action is driving it during the
                        // motion.
                        transform.MeshMatrix.FromActionSetting = transform.FromActionSetting;

                        bool needTrans = false;
                        // Each axis uses the same rule: while the gap is larger than twice the
                        // step, move one step toward the target, otherwise snap exactly onto the
                        // target. Example with X at 0, target 10 and StepX 3: 10 > 6 gives 3, then
                        // 7 > 6 gives 6, then 4 is not > 6, so X snaps to 10 and this axis is done
                        // on the third tick.
                        if (Math.Abs(transform.MeshMatrix.X - transform.X) > Math.Abs(transform.StepX * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.X += transform.MeshMatrix.X > transform.X ? -transform.StepX : transform.StepX;
                        }
                        else { transform.MeshMatrix.X = transform.X; }

                        if (Math.Abs(transform.MeshMatrix.Y - transform.Y) > Math.Abs(transform.StepY * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.Y += transform.MeshMatrix.Y > transform.Y ? -transform.StepY : transform.StepY;
                        }
                        else { transform.MeshMatrix.Y = transform.Y; }

                        if (Math.Abs(transform.MeshMatrix.Z - transform.Z) > Math.Abs(transform.StepZ * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.Z += transform.MeshMatrix.Z > transform.Z ? -transform.StepZ : transform.StepZ;
                        }
                        else { transform.MeshMatrix.Z = transform.Z; }

                        // The scale axes SX, SY and SZ follow the same step-or-snap rule as the
                        // position axes. They use their own step sizes, so one axis can finish
                        // earlier than the others.
                        if (Math.Abs(transform.MeshMatrix.SX - transform.SX) > Math.Abs(transform.StepSX * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.SX += transform.MeshMatrix.SX > transform.SX ? -transform.StepSX : transform.StepSX;
                        }
                        else { transform.MeshMatrix.SX = transform.SX; }

                        if (Math.Abs(transform.MeshMatrix.SY - transform.SY) > Math.Abs(transform.StepSY * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.SY += transform.MeshMatrix.SY > transform.SY ? -transform.StepSY : transform.StepSY;
                        }
                        else { transform.MeshMatrix.SY = transform.SY; }

                        if (Math.Abs(transform.MeshMatrix.SZ - transform.SZ) > Math.Abs(transform.StepSZ * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.SZ += transform.MeshMatrix.SZ > transform.SZ ? -transform.StepSZ : transform.StepSZ;
                        }
                        else { transform.MeshMatrix.SZ = transform.SZ; }


                        // The rotation axes RX, RY and RZ are stepped the same way. The values are
                        // compared and stepped linearly, with no wrap-around.
                        if (Math.Abs(transform.MeshMatrix.RX - transform.RX) > Math.Abs(transform.StepRX * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.RX += transform.MeshMatrix.RX > transform.RX ? -transform.StepRX : transform.StepRX;
                        }
                        else { transform.MeshMatrix.RX = transform.RX; }

                        if (Math.Abs(transform.MeshMatrix.RY - transform.RY) > Math.Abs(transform.StepRY * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.RY += transform.MeshMatrix.RY > transform.RY ? -transform.StepRY : transform.StepRY;
                        }
                        else { transform.MeshMatrix.RY = transform.RY; }

                        if (Math.Abs(transform.MeshMatrix.RZ - transform.RZ) > Math.Abs(transform.StepRZ * 2))
                        {
                            needTrans = true;
                            transform.MeshMatrix.RZ += transform.MeshMatrix.RZ > transform.RZ ? -transform.StepRZ : transform.StepRZ;
                        }
                        else { transform.MeshMatrix.RZ = transform.RZ; }

                        // A transform counts as still moving if any one of its nine axes took a
                        // step on this tick. Only transforms that moved on no axis are collected
                        // as completion candidates.
                        transform.NeedTrans = needTrans;

                        if (!needTrans) needChecks.Add(transform);
                    });

                    List<Guid> needRemoveIds = new List<Guid>();

                    // Several transforms can share one ID and form one group. DistinctBy keeps one
                    // candidate per ID. The group's FinishedCallback fires once, and only when no
                    // member with that ID still needs moving. After that, every member with that
                    // ID is removed, so the callback cannot fire again for the group.
                    needChecks = needChecks.DistinctBy(x => x.ID).ToList();
                    foreach (var needCheck in needChecks)
                    {
                        Guid id = needCheck.ID;
                        if (!Transforms.Where(x => x.ID == id && x.NeedTrans).Any())
                        {
                            needCheck.FinishedCallback?.Invoke();
                            needRemoveIds.Add(id);
                        }
                    }

                    // Removal runs in a separate pass after all callbacks, so Transforms is not
                    // changed while the completion check is still reading it.
                    foreach (Guid needRemoveId in needRemoveIds)
                    {
                        List<_3DTransform> removes = Transforms.Where(x => x.ID == needRemoveId).ToList();
                        foreach (var remove in removes)
                        {
                            Transforms.Remove(remove);
                        }
                    }

                }

                // The 16 ms wait gives roughly 60 ticks per second. The break flag is checked
                // after the wait, so setting TaskBreakFlag ends the loop within one more tick.
                await Task.Delay(16);

                if (TaskBreakFlag)
                {
                    break;
                }
            }
        });

        base.baseInit();
    }

    /// <summary>
    /// One-shot flag. Drawing sets it, and the next CalcBound clears it and queues Analysis.
    /// </summary>
    bool Created { get; set; } = false;

    Tuple<SKImage, SKRect> textSImg = null;

    /// <summary>
    /// 是否是跑截的路
    /// </summary>
    public bool MaybeDerail { get; set; } = false;

    /// <summary>
    /// Holds the last name for which Draw loaded a typeface, so the font lookup runs only when the
    /// model name changes and not on every frame.
    /// </summary>
    string prevName = "";

    double prevSize = 0;

    SKTypeface typeface = null;

    SKTextBlob textBlob = null;


    /// <summary>
    /// Sensor offset rotated by the current heading and scaled to the screen. Draw writes it, and
    /// DrawEnd reads it to centre the name label over the sensor position.
    /// </summary>
    Point soffset3 = new Point();

    /// <summary>
    /// Flag set chosen by SetRefreshView and tested bitwise by DrawRefreshView and
    /// DrawRefreshViewNavigate.
    /// </summary>
    protected Agv.StatusViewEnum StatusView = Agv.StatusViewEnum.None;
    public bool NeedCacheRouteDirty { get; set; } = false;
    /// <summary>
    /// Added as a dirty rectangle by CalcBound only while the view is selected, so the redraw area
    /// covers the cache route drawn for a selected AGV.
    /// </summary>
    public Rect CacheRouteDirty { get; set; } = new Rect(0, 0, 0, 0);

    /// <summary>
    /// CalcBound runs Analysis through this object instead of calling it directly, whenever a
    /// manual move or a new placement has happened.
    /// </summary>
    DelayTask delayTask = new DelayTask(100, true);

    /// <summary>
    /// Added to the pointer angle in the rotate handler. It matches the + π/2 that Draw and
    /// CalcBound add to Radian when they rotate the image and the bound.
    /// </summary>
    public override double RadianOffset { get; set; } = Math.PI / 2;

    #region 载具动画处理
    /// <summary>
    /// 每个动画单元角度
    /// </summary>
    protected double animateUnitRadian_Pallet = 0;

    /// <summary>
    /// Counts the frames drawn since the pallet animation started. It is reset to 0 at the start,
    /// on stop and on completion.
    /// </summary>
    protected int animateCurrentFrame_Pallet = 0;

    /// <summary>
    /// Whole number of frames that PalletAnimateMove computed for the requested duration.
    /// </summary>
    protected int animateFrameCount_Pallet = 0;

    /// <summary>
    /// Angle from the group rotation centre to this view's centre, saved by MultiRotate before the
    /// view is moved on the circle.
    /// </summary>
    double radianOrigin = 0;


    /// <summary>
    /// Agv名称画刷
    /// </summary>
    public SKPaint AgvNameTextColorPaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#FFFFFF").ToSKColor(),
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        TextAlign = SKTextAlign.Center,
    };

    /// <summary>
    /// Backing field of AgvNameTextColor. Its setter keeps this value, AgvNameTextSKColor and the
    /// paint colour in step.
    /// </summary>
    private Color agvNameTextColor = CoreHelper.ToColor("#FFFFFF");

    public SKColor AgvNameTextSKColor { get; set; } = CoreHelper.ToColor("#FFFFFF").ToSKColor();

    /// <summary>
    /// Text size in pixels used to render the cached name bitmap. The off-network label uses 0.7
    /// times this value, scaled to the screen.
    /// </summary>
    public double AgvNameTextSize { get; set; } = 20.0f;

    /// <summary>
    /// 动画帧
    /// </summary>
    public RouteHelper.SmartArray<_3DTransform> Transforms { get; set; } = new RouteHelper.SmartArray<_3DTransform>();

    /// <summary>
    /// 动画帧
    /// </summary>
    public RouteHelper.SmartArray<_3DMatrix> MeshMatrix { get; set; } = new RouteHelper.SmartArray<_3DMatrix>();

    string _3dModuleMeshNames = "";

    /// <summary>
    /// Cache fields of the 3D model, readable and writable from outside.
    /// </summary>
    public string _3DModuleImageCache { get; set; } = null;

    public double _3DModuleWidthCache { get; set; } = -1.0;

    public double _3DModuleLengthCache { get; set; } = -1.0;

    public double _3DModuleHeightCache { get; set; } = -1.0;

    /// <summary>
    /// 3D模型刷新标记,当3D模型发生变化时，这里会为true
    /// </summary>
    public bool _3DModuleRefreshFlag { get; set; } = true;
    #endregion

    /// <summary>
    /// 当前地图网络节点
    /// </summary>
    public INetwork MapNetWork { get; set; }

    /// <summary>The heading in degrees (Radian in degrees).</summary>
    public double Angle
    {
        // Converts between degrees and the Radian stored by the base class, so setting Angle
        // changes Radian directly.
        get => GeometryHelper.RadianToAngle(Radian);
        set => Radian = GeometryHelper.AngleToRadian(value);
    }
    /// <summary>
    /// Cached pixel size taken from the model. A width of 0 means it is not computed yet.
    /// </summary>
    Size size = new Size(0, 0);

    /// <summary>
    /// Default constructor. It initialises, moves to the origin and resizes to 100 by 100.
    /// Initialisation comes first so that the handles exist when Move runs CalcBound.
    /// </summary>
    public AgvView()
    {
        baseInit();
        this.Move(new Point(0, 0));
        this.Resize(new Size(100, 100));
    }

    /// <summary>
    /// Same as the default constructor, but the view is centred at the given point.
    /// </summary>
    public AgvView(Point pos)
    {
        baseInit();
        this.Move(pos);
        this.Resize(new Size(100, 100));
    }

    /// <summary>
    /// Same order as the other constructors: initialise, then move, then resize with the given
    /// size.
    /// </summary>
    public AgvView(Point pos, Size size)
    {
        baseInit();
        this.Move(pos);
        this.Resize(size);
    }

    /// <summary>
    /// The centre is used as the reference point for sensor offsets, the signal generator placement
    /// and the station distance checks.
    /// </summary>
    public override Point KeyPoint => Center;

    /// <summary>
    /// 要求取货的动作
    /// </summary>
    [Copiable(true, false)]
    public string BeforePickCargoAction { get; set; }

    /// <summary>
    /// 要求放货以后执行的动作
    /// </summary>
    [Copiable(true, false)]
    public string AfterDropCargoAction { get; set; }

    /// <summary>
    /// 取货动画动作
    /// </summary>
    [Copiable(true, false)]
    public string PickCargoAction { get; set; }

    /// <summary>
    /// 放货动画动作
    /// </summary>
    [Copiable(true, false)]
    public string DropCargoAction { get; set; }

    /// <summary>
    /// The incoming point is the centre, and Position is the top-left corner, so half of Size is
    /// subtracted. A non-manual move is skipped when nothing changed, or when ignoreValue is
    /// positive and both axes moved less than it. Example: with ignoreValue 2, a move of (1, 1.5)
    /// is skipped and a move of (1, 3) is applied. Manual moves always apply.
    /// </summary>
    public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1.0)
    {
        Agv agv = this.Model as Agv;
        Point curUnchangedPosition = new Point(pos.X - this.Size.Width / 2, pos.Y - this.Size.Height / 2);
        if (!manualMove)
        {
            if (this.Position == curUnchangedPosition) return;

            if (ignoreValue > 0 && Math.Abs(this.Position.X - curUnchangedPosition.X) < ignoreValue && Math.Abs(this.Position.Y - curUnchangedPosition.Y) < ignoreValue)
            {
                return;
            }
        }
        // A linked signal generator is moved to a polar offset from KeyPoint, using the model's
        // distance and angle, so it travels with the AGV.
        if (agv != null && agv.RelationSignalGenerator != null)
        {
            Point signalGeneratorPosition = this.KeyPoint + new Vector(agv.RelationSignalGeneratorDist * Math.Cos(agv.RelationSignalGeneratorRadian), agv.RelationSignalGeneratorDist * Math.Sin(agv.RelationSignalGeneratorRadian));
            SignalGeneratorView view = agv.RelationSignalGenerator.View as SignalGeneratorView;
            view.Move(signalGeneratorPosition);
        }
        this.Position = curUnchangedPosition;
        this.ManualMove = manualMove;

        // A manual move clears the base class's pending animation frames before the bound is
        // recomputed.
        if (manualMove)
        {
            this.ClearAnimateFrames();
        }

        // CalcBound sees the ManualMove flag set just above, so a manual move also queues
        // Analysis.
        CalcBound();
    }

    /// <summary>
    /// 记录路线
    /// </summary>
    public RecordRouteLine RecordRouteLine { get; set; }
    /// <summary>
    /// 历史路线
    /// </summary>
    public HistoryRouteLine HistoryRouteLine { get; set; }
    /// <summary>
    /// 缓存路线
    /// </summary>
    public NormalRouteLine CacheRouteLine { get; set; }
    /// <summary>
    /// 正常路线
    /// </summary>
    public NormalRouteLine NormalRouteLine { get; set; }
    /// <summary>
    /// PBS前向路线
    /// </summary>
    public FrontPBSLine FrontPBSLine { get; set; }
    /// <summary>
    /// PBS后向路线
    /// </summary>
    public BackPBSLine BackPBSLine { get; set; }

    /// <summary>
    /// Bound路线
    /// </summary>
    public BoundLine BoundLine { get; set; }

    /// <summary>
    /// The bound is recomputed first, because CalcBound adds the cache-route dirty rectangle only
    /// while the view is selected, and a change in selection changes that area.
    /// </summary>
    public override void SelecttedChanged()
    {
        this.CalcBound();

        base.SelecttedChanged();
    }

    /// <summary>
    /// Rotation offset converted from the AGV type's units to pixels. It is 0 when the model or its
    /// type is missing.
    /// </summary>
    public double RotateOffsetH => (this.Model as Agv)?.AgvType?.RotateOffsetH.ToPixelSize() ?? 0;
    public double RotateOffsetV => (this.Model as Agv)?.AgvType?.RotateOffsetV.ToPixelSize() ?? 0;

    /// <summary>
    /// Sensor offset in pixels. Draw shifts the image by it, and CalcBound shifts the bound
    /// rectangle by it.
    /// </summary>
    public double SensorOffsetH => (this.Model as Agv)?.AgvType?.SensorOffsetH.ToPixelSize() ?? 0;
    public double SensorOffsetV => (this.Model as Agv)?.AgvType?.SensorOffsetV.ToPixelSize() ?? 0;

    public static SKPathEffect NotNetPathEffect
    {
        get;
        set;
    }

    /// <summary>
    /// Shared dash effect applied to the outline of AGVs that are not on the current network. It is
    /// assigned from outside.
    /// </summary>
    public static SKPathEffect NotNetAgvBorderPathEffect
    {
        get;
        set;
    }

    /// <summary>
    /// Picks one of three renderings. An AGV that is not on the current network is drawn as an
    /// outlined box with its name and floor. A very small AGV is drawn as a filled rectangle.
    /// Otherwise the full image is drawn with route and status layers. It also refreshes SPos,
    /// SSize and SBound, which DrawEnd relies on.
    /// </summary>
    public override void Draw(SKCanvas canvas, DrawingFromEnum from)
    {
        if (this.Model == null) return;

        if (!GetVisible()) return;

        Point soffset2 = new Point((float)DrawingAsset.ConvertWithScale(SensorOffsetH), (float)DrawingAsset.ConvertWithScale(SensorOffsetV));

        SPos = DrawingAsset.ConvertPoint(Position);
        SSize = DrawingAsset.ConvertSize(Size);
        SBound = DrawingAsset.ConvertRectToWorld(Bound);

        Agv agv = this.Model as Agv;

        // An AGV on neither the current network nor the additional network gets the dashed
        // placeholder rendering.
        if (agv.Network != Global.Instance.CurrentNetwork && agv.Network != Global.Instance.CurrentAdditionNetwork)
        {
            AgvNotNetPaint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(1.5f);
            AgvNotNetPaint.PathEffect = NotNetAgvBorderPathEffect;

            // The typeface is loaded again only when the model name differs from the one cached
            // last time.
            if (prevName != (this.Model as Agv).Name)
            {
                prevName = (this.Model as Agv).Name;
                prevName = string.IsNullOrEmpty(prevName) ? "Agv" : prevName;
                prevSize = DrawingAsset.ConvertWithScale(20);
                var topbarFont = TextView.GetFontInfo("Microsoft YaHei");
                NotNetAgvNameTextPaint.Typeface = topbarFont.GetTypeface(SKFontStyleWeight.Normal);
            }

            SKPoint pos = DrawingAsset.Center(SPos, SSize);
            // Sensor offset expressed as a length and a direction plus heading. Example: offsets 3
            // and 4 give dist 5. The resulting vector is scaled and kept in soffset3 for DrawEnd.
            double dist = Math.Sqrt(this.SensorOffsetH * this.SensorOffsetH + this.SensorOffsetV * this.SensorOffsetV);
            double radian = GeometryHelper.Radian(new Point(this.SensorOffsetH, this.SensorOffsetV), new Point(0, 0)) + this.Radian - Math.PI / 2;
            Point soffset3 = new Point(dist * Math.Cos(radian), dist * Math.Sin(radian));
            this.soffset3 = new Point((float)DrawingAsset.ConvertWithScale(soffset3.X), (float)DrawingAsset.ConvertWithScale(soffset3.Y));
            var p = DrawingAsset.AddOffset(pos, this.soffset3);


            string text = (string.IsNullOrEmpty(((Agv)this.Model).Name) ? ((Agv)this.Model).ID.ToString() : ((Agv)this.Model).Name);

            // Label text is the model name, followed by " @ " and the floor number when FloorNet
            // is set.
            var name = $"{(this.Model as Agv).Name}{(FloorNet == null ? "" : " @ " + FloorNet.WareHouseFloorNumber)}";

            NotNetAgvNameTextPaint.TextSize = (float)DrawingAsset.ConvertWithScale(AgvNameTextSize * 0.7f);

            canvas.Save();
            // The canvas is rotated about the view centre by Radian + π/2 for the box shapes only,
            // then restored, so the name text is drawn upright.
            canvas.RotateRadians((float)(this.Radian + Math.PI / 2), SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2);
            canvas.DrawRoundRect(new SKRoundRect(SKRect.Create(DrawingAsset.AddOffset(SPos, soffset2), SSize), (float)DrawingAsset.ConvertWithScale(Size.Width * 0.1f)), AgvNotNetPaint);
            canvas.DrawRect(SKRect.Create(DrawingAsset.AddOffset(SPos, soffset2), SSize), NotNetAgvNamePaint);
            canvas.Restore();
            canvas.DrawText(name, new SKPoint(p.X, p.Y + NotNetAgvNameTextPaint.TextSize / 2), NotNetAgvNameTextPaint);
        }
        else
        {
            // 判断是否是极小尺寸的Agv
            if (SSize.Width < 10 && SSize.Height < 10)
            {
                // The paint is static and created lazily on first use, so every small AGV shares
                // it. ChangeAlpha adjusts it on each draw.
                if (paint2 == null) paint2 = new SKPaint()
                {
                    Color = simpleColor,
                    IsAntialias = Global.Instance.MapIsAntialias,
                    Style = SKPaintStyle.Fill,
                    TextAlign = SKTextAlign.Center,
                    TextSize = 24,
                };
                ChangeAlpha(paint2);

                canvas.DrawRect(new SKRect((float)SPos.X, (float)SPos.Y, (float)SPos.X + (float)SSize.Width, (float)SPos.Y + (float)SSize.Height), paint2);
            }
            else
            {
                // The image is looked up by the model's ImgPath and stored in a static field that
                // every instance overwrites while drawing.
                img = DrawingAsset.SKImageLib[(this.Model as Agv).ImgPath].SKImageSource;

                var anyTaskInfo = ((Agv)this.Model).Tasks.Where(x => x.TaskInfo?.ToString() == "推挤任务").Any();

                // The alpha is chosen in priority order. In focus mode, a view without focus uses
                // FocusViewAlpha/255. A focused view is opaque. A view with a task whose TaskInfo
                // text matches the fixed label uses 0.7. Otherwise a selected view uses 0.5 and
                // any other view uses 1. Example: a selected view, not in focus mode and with no
                // matching task, draws at 0.5.
                var selectAlpha = Alpha;
                if (Global.Instance.FocusViewMode && !FocusView) selectAlpha = Global.FocusViewAlpha / 255.0;
                else if(FocusView) selectAlpha = 1;
                else if (anyTaskInfo) selectAlpha = 0.7;
                else selectAlpha = IsSelectted ? 0.5 : 1;
                canvas.Save();
                canvas.RotateRadians((float)(this.Radian + Math.PI / 2), SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2);
                DrawingAsset.DrawImage(canvas, img, DrawingAsset.AddOffset(SPos, soffset2), SSize, selectAlpha);
                // The status frame is drawn inside the rotated canvas, so it turns with the image.
                // The renavigate marker is drawn after Restore because it applies the heading
                // itself.
                this.DrawRefreshView(canvas);
                canvas.Restore();
                this.DrawRefreshViewNavigate(canvas);

                var pos = DrawingAsset.Center(SPos, SSize);


                // The history route is drawn only for the focused view in focus mode, and only
                // when the focus history has a route.
                if (Global.Instance.FocusViewMode && FocusView)
                {
                    if (HistoryRouteLine != null && (this.Model as IAgv).FocusHistory.BelongSimpleRoute != null)
                        this.HistoryRouteLine?.DrawRoute(canvas, (this.Model as IAgv), RouteGlobal.Instance.HistoryRouteLineInfo, (this.Model as IAgv).FocusHistory.BelongSimpleRoute);
                }

                // 绘制缓存路线
                if (IsSelectted && !Global.Instance.IsMultiSelect)
                {
                    if (!Global.Instance.Replay)
                    {
                        if ((this.Model as IAgv)?.CacheRoute != null) this.CacheRouteLine?.DrawRoute(canvas, RouteGlobal.Instance.CacheRouteLineInfo, (this.Model as IAgv)?.CacheRoute, (this.Model as IAgv)?.CacheRoute?.Routes?.ToListUL());

                        var crt = (this.Model as IAgv)?.CurRoute;
                        if (crt != null)
                        {
                            this.NormalRouteLine?.DrawRoute(canvas, RouteGlobal.Instance.NormalRouteLineInfo, crt, crt.Routes.ToListUL());

                            if (Global.Instance.EnablePBS)
                            {
                                this.FrontPBSLine?.DrawRoute(canvas, RouteGlobal.Instance.FrontPBSRouteLineInfo, crt, crt.Routes.ToListUL());
                                this.BackPBSLine?.DrawRoute(canvas, RouteGlobal.Instance.BackPBSRouteLineInfo, crt, crt.Routes.ToListUL());
                            }
                        }
                    }
                    else
                    {
                        if (agv.RouteRecordInfos?.Count > 0)
                            this.RecordRouteLine.DrawRoute(canvas, this.Model as Agv, RouteGlobal.Instance.CacheRouteLineInfo, RouteGlobal.Instance.NormalRouteLineInfo, agv.RouteRecordInfos);
                    }
                }

                // 绘制边界线
                if (Global.Instance.ShowAgvSizeBorder)
                    this.BoundLine?.Draw(canvas, RouteGlobal.Instance.BoundLineInfo);

                // 绘制Agv接收点
                if (Global.Instance.ShowAgvLocationRecv)
                {
                    // double.Equals treats NaN as equal to NaN, so a receive point whose X is NaN
                    // counts as not received and is not drawn.
                    if (!agv.AgvRecvPoint.X.Equals(double.NaN))
                    {
                        var pt = DrawingAsset.ConvertPoint(agv.AgvRecvPoint);
                        canvas.DrawCircle((float)pt.X, (float)pt.Y, 4, recvPointPaint);
                    }
                }

                // Cargo areas are drawn around the unshifted centre, at the pallet angle converted
                // from degrees.
                if (agv != null && agv.CargoAreas.Count > 0)
                    SDrawing.DrawCargoAreas(canvas, agv, agv.CargoAreas, this.Position + new Vector(this.Size.Width / 2, this.Size.Height / 2), this.Size, GeometryHelper.AngleToRadian(agv.CargoPalletAngle));

                double dist = Math.Sqrt(this.SensorOffsetH * this.SensorOffsetH + this.SensorOffsetV * this.SensorOffsetV);
                double radian = GeometryHelper.Radian(new Point(this.SensorOffsetH, this.SensorOffsetV), new Point(0, 0)) + this.Radian - Math.PI / 2;
                Point soffset3 = new Point(dist * Math.Cos(radian), dist * Math.Sin(radian));
                this.soffset3 = new Point((float)DrawingAsset.ConvertWithScale(soffset3.X), (float)DrawingAsset.ConvertWithScale(soffset3.Y));

                // Same name-change check as in the off-network branch, but this one sets a bold
                // typeface on the per-instance name paint used by DrawEnd.
                if (prevName != (this.Model as Agv).Name)
                {
                    prevName = (this.Model as Agv).Name;
                    prevName = string.IsNullOrEmpty(prevName) ? "Agv" : prevName;
                    prevSize = DrawingAsset.ConvertWithScale(20);
                    var topbarFont = TextView.GetFontInfo("Microsoft YaHei");
                    AgvNameTextColorPaint.Typeface = topbarFont.GetTypeface(SKFontStyleWeight.Bold);
                }

                if (this.MaybeDerail)
                {
                    // The question-mark marker is a circle with a scaled radius of 20. Its centre
                    // sits 20 units above the top edge, that is half the height plus 20 above the
                    // centre.
                    SKPoint derailPos = DrawingAsset.AddOffset(pos, new Vector(0, -DrawingAsset.ConvertWithScale(this.Size.Height / 2) - DrawingAsset.ConvertWithScale(20)));
                    canvas.DrawCircle(derailPos.X, derailPos.Y, (float)DrawingAsset.ConvertWithScale(20), derailPaint);

                    DrawingAsset.DrawText(canvas, derailPos, "?", WhiteColor.ToColor(), (float)DrawingAsset.ConvertWithScale(30), SKTextAlign.Center, "Microsoft YaHei");
                }

                if (IsSelectted && !Global.Instance.IsMultiSelect)
                {
                    // Route information text is drawn after the AGV and its markers, so it sits on
                    // top of them.
                    if ((this.Model as IAgv)?.CacheRoute != null) this.CacheRouteLine?.DrawRouteInfo(canvas, RouteGlobal.Instance.CacheRouteLineInfo, (this.Model as IAgv)?.CacheRoute, (this.Model as IAgv)?.CacheRoute?.Routes?.ToListUL());
                }

                if (agv.HandLock)
                {
                    // The lock icon is 30 by 30 at (-15, half height + 10) from the centre.
                    // CalcBound adds a matching dirty area, so moving the icon means changing both
                    // places.
                    SKPoint lockPos = DrawingAsset.AddOffset(pos, new Vector(-DrawingAsset.ConvertWithScale(15), DrawingAsset.ConvertWithScale(this.Size.Height / 2) + DrawingAsset.ConvertWithScale(10)));
                    img = DrawingAsset.SKImageLib[HandLockImg].SKImageSource;
                    DrawingAsset.DrawImage(canvas, img, lockPos, DrawingAsset.ConvertSize(new Size(30, 30), false), 1);
                }

                base.Draw(canvas, from);
            }
        }
    }

    /// <summary>
    /// Draws the overlays that go on top of everything else: the name image, the waiting badge and
    /// the bypass badge. All of them are placed around the soffset3 computed by the last Draw.
    /// </summary>
    public override void DrawEnd(SKCanvas canvas, DrawingFromEnum from)
    {
        Agv agv = (this.Model as Agv);

        // 绘制名称
        SKPoint pos = DrawingAsset.Center(SPos, SSize);
        if (Global.Instance.ShowAgvName)
        {
            // WhiteColor is static, so this alpha change also affects other views that draw text
            // with it afterwards.
            if (Global.Instance.FocusViewMode && !FocusView) WhiteColor = WhiteColor.WithAlpha((byte)Global.FocusViewAlpha);
            else WhiteColor = WhiteColor.WithAlpha((byte)255);

            // The name image is requested under a key built from the name. The factory renders the
            // text into a transparent bitmap when GetSKImage calls it.
            SKImage nameImg = DrawingAsset.SKImageInfo.GetSKImage("AgvName_" + (this.Model as Agv).Name,
                () =>
                {
                    AgvNameTextColorPaint.TextSize = (float)AgvNameTextSize;
                    // The bitmap is the measured text width plus 10 by the text size plus 10.
                    // Example: size 20 and a measured width of 50 give a 60 by 30 bitmap with the
                    // centred baseline at 15 + 10 = 25.
                    var size = DrawingAsset.MeasureText(AgvNameTextColorPaint, (this.Model as Agv).Name) + 10;
                    var height = AgvNameTextSize + 10;
                    SKBitmap bitmap = new SKBitmap((int)size, (int)height);

                    using (var textCanvas = new SKCanvas(bitmap))
                    {
                        textCanvas.Clear(SKColors.Transparent);
                        string text = $"{(this.Model as Agv).Name}";
                        textCanvas.DrawText(text, new SKPoint(size / 2, (float)height / 2 + (float)AgvNameTextSize / 2), AgvNameTextColorPaint);
                    }
                    return SKImage.FromBitmap(bitmap);
                });

            var npos = DrawingAsset.AddOffset(pos, soffset3);
            // The image's pixel size is converted to screen size, so the label scales with the map
            // zoom.
            SKSize nsize = DrawingAsset.ConvertSize(new Size(nameImg.Width, nameImg.Height));
            DrawingAsset.DrawImage(canvas, nameImg, new SKPoint(npos.X - (float)nsize.Width / 2, npos.Y - (float)nsize.Height / 2), nsize, 1);

            if (agv.Waiting)
            {
                // The waiting badge is the AGV width plus 10 wide and 26 high, centred 20 units
                // above the name. It shows the block reason on the upper line and the truncated
                // jam time on the lower line.
                double xSpace = Size.Width + 10;
                double height = 26;
                Point on1 = DrawingAsset.AddOffset(npos, new Point(0, DrawingAsset.ConvertWithScale(-21.5))).ToPoint();
                Point on2 = DrawingAsset.AddOffset(npos, new Point(0, DrawingAsset.ConvertWithScale(-8.5))).ToPoint();

                Point rpos = DrawingAsset.AddOffset(npos, new Point(0, DrawingAsset.ConvertWithScale(-20))).ToPoint();
                SKPoint pos1 = (rpos + new Vector(DrawingAsset.ConvertWithScale(-xSpace / 2), DrawingAsset.ConvertWithScale(-height / 2))).ToSKPoint();

                // The badge colour comes from jam-time bands: below 10, below 20, below 30, below
                // 60, and everything else. Example: a value of 25 selects the third colour. The
                // paint is static and shared.
                if (agv.TrafficJamTimeReal < 10) OnMarkInfoPaint.Color = color_0_10;
                else if (agv.TrafficJamTimeReal < 20) OnMarkInfoPaint.Color = color_10_20;
                else if (agv.TrafficJamTimeReal < 30) OnMarkInfoPaint.Color = color_20_30;
                else if (agv.TrafficJamTimeReal < 60) OnMarkInfoPaint.Color = color_30_60;
                else OnMarkInfoPaint.Color = color_60;

                canvas.DrawRect(new SKRect((float)pos1.X, (float)pos1.Y, (float)pos1.X + (float)DrawingAsset.ConvertWithScale(xSpace)
                    , (float)pos1.Y + (float)DrawingAsset.ConvertWithScale(height)), OnMarkInfoPaint);
  
                TrafficControlTextColorPaint.TextSize = (float)DrawingAsset.ConvertWithScale(9);
                canvas.DrawText($"{agv.CurrentBlockReason?.ToShortString()}", on1.ToSKPoint(), TrafficControlTextColorPaint);
                canvas.DrawText($"{(int)agv.TrafficJamTimeReal}", on2.ToSKPoint(), TrafficControlTextColorPaint);
            }

            // 绘制禁止停靠点
            if (agv.WithBypass)
            {
                // The bypass badge is a fixed 40 by 16 box, 30 units below the name, with a fixed
                // text label.
                double xSpace = 40;
                double height = 16;

                Point rpos = DrawingAsset.AddOffset(npos, new Point(0, DrawingAsset.ConvertWithScale(30))).ToPoint();

                SKPoint pos1 = (rpos + new Vector(DrawingAsset.ConvertWithScale(-xSpace / 2), DrawingAsset.ConvertWithScale(-height / 2))).ToSKPoint();
                canvas.DrawRect(new SKRect((float)pos1.X, (float)pos1.Y, (float)pos1.X + (float)DrawingAsset.ConvertWithScale(xSpace)
                    , (float)pos1.Y + (float)DrawingAsset.ConvertWithScale(height)), MustBypassPointPaint);

                DrawingAsset.DrawText(canvas, rpos, $"{"避让路径"}"
                            , WhiteColor.ToColor()
                            , (float)DrawingAsset.ConvertWithScale(9), SKTextAlign.Center, "Microsoft YaHei");
            }
        }
    }


    /// <summary>
    /// Stores the status both on the model record and locally. Only the local copy drives drawing.
    /// </summary>
    public void SetRefreshView(Agv.StatusViewEnum statusView)
    {
        (this.Model as Agv).Record_AgvStatus = statusView;
        StatusView = statusView;
    }

    /// <summary>
    /// Draws nothing for None or when any WithoutRoute bit is set. Otherwise it frames the AGV with
    /// a rounded rectangle 10 units larger than its size. If both the waiting and running bits are
    /// set, the waiting style wins because it is tested first.
    /// </summary>
    public void DrawRefreshView(SKCanvas canvas)
    {
        if (StatusView == Agv.StatusViewEnum.None) return;
        if ((StatusView & Agv.StatusViewEnum.WithoutRoute) != Agv.StatusViewEnum.None) return;

        // 计算传感器位移
        double dist = Math.Sqrt(this.SensorOffsetH * this.SensorOffsetH + this.SensorOffsetV * this.SensorOffsetV);
        // The heading is left out here, unlike in the other offset calculations, because the
        // caller has already rotated the canvas.
        double radian = GeometryHelper.Radian(new Point(this.SensorOffsetH, this.SensorOffsetV), new Point(0, 0)) - Math.PI;

        Vector soffset = new Vector(dist * Math.Cos(radian), dist * Math.Sin(radian));
        double xspace = this.Size.Width + 10, yspace = this.Size.Height + 10;
        Point sKeyPoint = KeyPoint + soffset;
        Point rpos = sKeyPoint + new Vector(-xspace / 2, -yspace / 2);

        // 待机状态
        if ((StatusView & Agv.StatusViewEnum.RouteAndWaitting) != Agv.StatusViewEnum.None)
        {
            var agv = (this.Model as IAgv);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(rpos, false).ToPoint(), DrawingAsset.ConvertWithScale(xspace), DrawingAsset.ConvertWithScale(yspace), backColorWaitTmp, DrawingAsset.ConvertWithScale(5), simpleColorWaitTmp, DrawingAsset.ConvertWithScale(11));
        }
        // 运动状态
        else if ((StatusView & Agv.StatusViewEnum.RouteAndRunning) != Agv.StatusViewEnum.None)
        {
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(rpos, false).ToPoint(), DrawingAsset.ConvertWithScale(xspace), DrawingAsset.ConvertWithScale(yspace), backColorTmp, DrawingAsset.ConvertWithScale(2), simpleColorTmp, DrawingAsset.ConvertWithScale(11));
        }
    }

    /// <summary>
    /// Draws only the renavigate marker: a 12 by 12 rounded square inset 6 units from the top-left
    /// corner. The heading is added to the offset because this runs on an unrotated canvas.
    /// </summary>
    public void DrawRefreshViewNavigate(SKCanvas canvas)
    {
        if (StatusView == Agv.StatusViewEnum.None) return;

        // 计算传感器位移
        double dist = Math.Sqrt(this.SensorOffsetH * this.SensorOffsetH + this.SensorOffsetV * this.SensorOffsetV);
        double radian = GeometryHelper.Radian(new Point(this.SensorOffsetH, this.SensorOffsetV), new Point(0, 0)) + this.Radian - Math.PI / 2;

        Vector soffset = new Vector(dist * Math.Cos(radian), dist * Math.Sin(radian));

        // 重新规划路径
        if ((StatusView & Agv.StatusViewEnum.Renavigate) != Agv.StatusViewEnum.None)
        {
            double ns = 12, ns1 = 12;
            Point nsPos = KeyPoint + new Vector(-this.Size.Width / 2 + 6, -this.Size.Height / 2 + 6) + soffset;
            Point nsPos1 = nsPos + new Vector(-ns / 2, -ns1 / 2);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(nsPos1, false).ToPoint(), DrawingAsset.ConvertWithScale(ns), DrawingAsset.ConvertWithScale(ns1), backColorNavigateTmp, DrawingAsset.ConvertWithScale(2), simpleColorNavigateTmp, DrawingAsset.ConvertWithScale(6));
        }
    }

    /// <summary>
    /// 计算边界
    /// </summary>
    public override void CalcBound()
    {
        // The bound rectangle is shifted by the sensor offset, but it rotates around the unshifted
        // centre. Example: Position (0,0), Size 100×50 and offset (10,0) give the rectangle
        // (10,0,100,50) with centre (60,25), and the rotation centre is (50,25).
        Vector sensorOffset = new Vector(this.SensorOffsetH, this.SensorOffsetV);
        Rect rect = new Rect(this.Position + sensorOffset, this.Size);
        Point center = GeometryHelper.GetCenter(rect);
        Point rotateCenter = center - sensorOffset;
        Agv agv = this.Model as Agv;

        List<Rect> rects = new List<Rect>();
        // Each extra area that must be redrawn is added as a dirty rectangle: the history route,
        // the lock icon, the selected cache route, the area locks, the bound line and the cargo.
        // The view's own Bound is set separately.
        if (Global.Instance.FocusViewMode && FocusView)
        {
            if (HistoryRouteLine != null && (this.Model as IAgv).FocusHistory.BelongSimpleRoute != null)
            {
                rects.Add((this.HistoryRouteLine?.GetRouteBound((this.Model as IAgv), (this.Model as IAgv).FocusHistory.BelongSimpleRoute)).Value);
                DirtyRectsAdd(GeometryHelper.CombineRect(rects));
            }
        }

        // 手动锁定图标区域
        if (agv?.HandLock ?? false)
        {
            Point lockPos = center + new Vector(-15, this.Size.Height / 2 + 10);
            DirtyRectsAdd(GeometryHelper.CalcBoundEx(new List<Point>() { lockPos }, 30));
        }

        if (IsSelectted) DirtyRectsAdd(CacheRouteDirty);

        // Rotated by Radian + π/2, the same angle Draw uses for the image, so the bound fits what
        // is drawn.
        this.Bound = DrawingAsset.GetRectRotateCenter(rect, rotateCenter, this.Radian + Math.PI / 2);

        // The handles are placed from the new bound: move at the centre, size past the
        // bottom-right corner, rotate past the top-right corner, each offset by the selection
        // spacing.
        if (this.Handlers.Count > 0)
        {
            this.Handlers[HandlerTypeEnum.Center].Position = this.Position + new Vector(this.Size.Width / 2, this.Size.Height / 2);
            this.Handlers[HandlerTypeEnum.Size].Position = this.Bound.BottomRight + new Vector(Global.SelecttedSpace, Global.SelecttedSpace);
            this.Handlers[HandlerTypeEnum.Rotate].Position = this.Bound.TopRight + new Vector(Global.SelecttedSpace, -Global.SelecttedSpace);
            this.AttachPoints[AttachPointTypeEnum.Center].Position = this.Center;
        }

        // Consumes both one-shot flags and queues one Analysis, so only placements and user moves
        // trigger station re-analysis, not animation moves.
        if (this.ManualMove || this.Created)
        {
            this.Created = false;
            this.ManualMove = false;
            delayTask.Action(() =>
            {
                this.Analysis();
            });
        }

        // One-shot request, set by the pallet animation. The lock areas are recalculated, and
        // their area is redrawn only when it has a non-zero size.
        if (ForceCalcAreaLocks)
        {
            ForceCalcAreaLocks = false;
            agv.SafeCalcLockAreas();
            if (agv.AreaLocksBound.Width != 0 || agv.AreaLocksBound.Height != 0)
                DirtyRectsAdd(AreaList.GetRectFromAreas(agv.AreaLocksBound, Global.Instance.CollisionAreaSize));
        }

        if (this.BoundLine != null) DirtyRectsAdd(this.BoundLine.CalcBound());

        if (agv != null && agv.CargoAreas.Count > 0)
        {
            Rect cargoBound = SDrawing.CalcBoundCargoAreas(agv, agv.CargoAreas, this.Position + new Vector(this.Size.Width / 2, this.Size.Height / 2), this.Size, this.Radian + GeometryHelper.AngleToRadian(agv.CargoPalletAngle));
            // Both dimensions must be non-zero before the cargo bound is added. An empty bound is
            // skipped.
            if (cargoBound.Width != 0 && cargoBound.Height != 0)
            {
                DirtyRectsAdd(cargoBound);
            }
        }

        base.CalcBound();
    }

    /// <summary>
    /// 释放与目标站点无关的站点锁定
    /// </summary>
    /// <param name="agv"></param>
    /// <param name="targetSta"></param>
    public void RefreshLockPoint(IAgv agv, IStation targetSta)
    {
        // Runs only when the AGV has no cache route. It releases locks held by this AGV on
        // stations that do not overlap the target station, or whose key point is farther away than
        // their own width. Example: a station 40 wide with its key point 50 away is released even
        // if the bounds overlap.
        if (targetSta == null) return;

        if (agv.CacheRoute == null || (agv.CacheRoute?.Empty ?? false) || agv.CacheRoute?.Count == 0)
        {
            foreach (Station station in Global.Instance.Stations)
            {
                if (station == null) continue;

                if (!station.View.Bound.IntersectsWith(targetSta.View.Bound) || GeometryHelper.Dist(station.View.KeyPoint, targetSta.View.KeyPoint) > station.View.Size.Width)
                {
                    if (station.ResPoint.IsLock && station.ResPoint.LockAgv == agv)
                    {
                        station.ResPoint.UnLock();
                        station.ResPoint.SLock_UnLockAll(agv);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 位置分析
    /// </summary>
    /// <param name="skipRelation"></param>
    public override void Analysis(bool skipRelation = false)
    {
        // Resets the location to unknown and recomputes the lock areas. Then it releases stale
        // station locks, using the same rule as RefreshLockPoint but measured against this view,
        // and locks the station tied to the mark point.
        IAgv agv = this.Model as IAgv;
        agv.Location.SetLocation(LocationInfo.LocationTypeEnum.Unknown, null, null);
        agv.CalcLockAreas(true);

        if (agv.CacheRoute == null || (agv.CacheRoute?.Empty ?? false) || agv.CacheRoute?.Count == 0)
        {
            foreach (Station station in Global.Instance.Stations)
            {
                if (station == null) continue;

                if (!station.View.Bound.IntersectsWith(this.Bound) || GeometryHelper.Dist(station.View.KeyPoint, this.KeyPoint) > station.View.Size.Width)
                {
                    if (station.ResPoint.IsLock && station.ResPoint.LockAgv == agv)
                    {
                        station.ResPoint.UnLock();
                        station.ResPoint.SLock_UnLockAll(agv);
                    }
                }
            }
        }

        // Runs after the releases, so a station tied to the current mark point ends up locked even
        // if the loop above just unlocked it.
        if (agv.Location.OnMarkPoint != null) agv.Location.OnMarkPoint?.RelationSta?.ResPoint?.Lock(agv, null);

        // The route-line helpers are created here on first analysis. Before that, Draw and
        // RouteLineCalc skip them through their null checks.
        if (RecordRouteLine == null) RecordRouteLine = new RecordRouteLine(this.Model as IAgv);
        if (HistoryRouteLine == null) HistoryRouteLine = new HistoryRouteLine(this.Model as IAgv);
        if (CacheRouteLine == null) CacheRouteLine = new NormalRouteLine(this.Model as IAgv);
        if (NormalRouteLine == null) NormalRouteLine = new NormalRouteLine(this.Model as IAgv);
        if (FrontPBSLine == null) FrontPBSLine = new FrontPBSLine(this.Model as IAgv);
        if (BackPBSLine == null) BackPBSLine = new BackPBSLine(this.Model as IAgv);
        if (BoundLine == null) BoundLine = new BoundLine(this.Model as IAgv);
    }

    /// <summary>
    /// 托盘动画目标角度
    /// </summary>
    internal double TargetAnimateAngle_Pallet { get; set; }

    /// <summary>
    /// 托盘旋转动画
    /// </summary>
    /// <param name="target"></param>
    public virtual void PalletAnimateMove((Point, double?, double) target)
    {
        // The target tuple holds a point, a target radian and a duration in milliseconds. Example:
        // FPS 25 gives 40 ms per frame, a 1000 ms duration gives 25 frames, and a 90° difference
        // gives π/2 ÷ 25 per frame.
        double targetRadian = target.Item2.Value;
        double targetAngle = GeometryHelper.AngleStd(GeometryHelper.RadianToAngle(targetRadian));
        double currentAngle = GeometryHelper.AngleStd((this.Model as Agv).CargoPalletAngle);
        var diff = GeometryHelper.StdDiff2Angle(currentAngle, targetAngle);

        // An FPS of 0 or less is treated as 1, which avoids division by zero.
        double frameTime = 1000.0 / (Global.Instance.FPS <= 0 ? 1 : Global.Instance.FPS);
        animateFrameCount_Pallet = (int)(target.Item3 / frameTime);
        double frameCount = target.Item3 / frameTime;
        TargetAnimateAngle_Pallet = targetAngle;

        double unitRadian = GeometryHelper.AngleToRadian(diff.Item2) / frameCount;
        // The relation from StdDiff2Angle sets the sign of the step. No rotation, or the Dont
        // relation, gives a zero step.
        if (diff.Item1 == GeometryHelper.AngleRelation.Anticlockwise_Left) animateUnitRadian_Pallet = -1 * unitRadian;
        else if (diff.Item1 == GeometryHelper.AngleRelation.Clockwise_Right) animateUnitRadian_Pallet = 1 * unitRadian;
        else if (diff.Item1 == GeometryHelper.AngleRelation.NoRotate) animateUnitRadian_Pallet = 0;
        else if (diff.Item1 == GeometryHelper.AngleRelation.Dont) animateUnitRadian_Pallet = 0;

        animateCurrentFrame_Pallet = 0;
        PalletAnimating = true;
    }

    public override void StopAnimate()
    {
        animateCurrentFrame_Pallet = 0;
        animateUnitRadian_Pallet = 0;
        PalletAnimating = false;
        base.StopAnimate();
    }

    /// <summary>
    /// Advances the pallet by one frame before the base animation runs. Within 3° of the target it
    /// snaps and stops. Otherwise it adds the unit step, and it snaps early when within 1° or when
    /// the step would cross the target, which shows up as a change in the relation.
    /// </summary>
    public override void AnimateDraw(SKCanvas canvas)
    {
        Agv agv = this.Model as Agv;

        if (PalletAnimating)
        {
            if (Math.Abs(GeometryHelper.StdDiff2Angle(agv.CargoPalletAngle, TargetAnimateAngle_Pallet).Item2) <= 3)
            {
                // The final angle is normalised by AngleStd2 and written through CargoPalletAngle.
                // The frames in between are written through CargoPalletAngleInner.
                agv.CargoPalletAngle = DecisionHelper.AngleStd2(TargetAnimateAngle_Pallet);
                animateCurrentFrame_Pallet = 0;
                animateUnitRadian_Pallet = 0;
                PalletAnimating = false;
            }
            else
            {
                double targetRadian = GeometryHelper.AngleToRadian(TargetAnimateAngle_Pallet);
                if (!DecisionHelper.RadianIsEqual(GeometryHelper.AngleToRadian(agv.CargoPalletAngle), targetRadian, null))
                {
                    var curDiff = GeometryHelper.StdDiff2Angle(agv.CargoPalletAngle, TargetAnimateAngle_Pallet);
                    double nextRadian = GeometryHelper.AngleToRadian(agv.CargoPalletAngle) + animateUnitRadian_Pallet;
                    var nextDiff = GeometryHelper.StdDiff2Angle(GeometryHelper.RadianToAngle(nextRadian), TargetAnimateAngle_Pallet);

                    if (Math.Abs(curDiff.Item2) <= 1) nextRadian = targetRadian;
                    if (curDiff.Item1 != nextDiff.Item1) nextRadian = targetRadian;

                    agv.CargoPalletAngleInner = GeometryHelper.RadianToAngle(nextRadian);
                }
                else agv.CargoPalletAngleInner = GeometryHelper.RadianToAngle(targetRadian);

                // Asks the following CalcBound to recompute the lock areas, because turning the
                // pallet changes the cargo footprint.
                ForceCalcAreaLocks = true;
                CalcBound();
                animateCurrentFrame_Pallet++;
            }
        }

        base.AnimateDraw(canvas);

        // While the pallet is still turning, the linked signal generator is moved again after the
        // base animation.
        if (PalletAnimating)
        {
            if (agv.RelationSignalGenerator != null)
            {
                Point signalGeneratorPosition = this.KeyPoint + new Vector(agv.RelationSignalGeneratorDist * Math.Cos(agv.RelationSignalGeneratorRadian), agv.RelationSignalGeneratorDist * Math.Sin(agv.RelationSignalGeneratorRadian));
                SignalGeneratorView view = agv.RelationSignalGenerator.View as SignalGeneratorView;
                view.Move(signalGeneratorPosition);
            }
        }
    }

    /// <summary>
    /// Unless the pallet rotates with detection, it follows the body: the pallet angle becomes the
    /// heading in degrees plus 90.
    /// </summary>
    public override void Rotate(double radian, bool manualMove = false)
    {
        this.Radian = radian;
        this.ManualMove = manualMove;

        Agv agv = this.Model as Agv;
        if (!agv.EnablePalletRotateWithDetect) agv.CargoPalletAngleInner = GeometryHelper.RadianToAngle(this.Radian) + 90;

        CalcBound();
    }

    /// <summary>
    /// 计算路线边界
    /// </summary>
    public void RouteLineCalc()
    {
        if ((this.Model as IAgv)?.CacheRoute != null) this.CacheRouteLine?.GetRouteBound((this.Model as IAgv)?.CacheRoute, (this.Model as IAgv)?.CacheRoute?.Routes?.ToListUL());

        var crt = (this.Model as IAgv)?.CurRoute;
        if (crt != null)
        {
            this.NormalRouteLine?.GetRouteBound(crt, crt.Routes.ToListUL());

            if (Global.Instance.EnablePBS)
            {
                this.FrontPBSLine?.GetRouteBound(crt, crt.Routes.ToListUL());
                this.BackPBSLine?.GetRouteBound(crt, crt.Routes.ToListUL());
            }

            this.BoundLine?.CalcBound();
        }
    }

    /// <summary>
    /// The screen point is converted to view coordinates once and used by all three handle types.
    /// </summary>
    public override void DragHandler(Handler handler, Point p)
    {
        Point viewPoint = Global.Canvas.TransPointToView(p);

        if (handler.Type == HandlerTypeEnum.Center)
        {
            // Dragging the centre handle takes the AGV out of mouse simulation and moves it
            // manually. When an external algorithm is used, the new position is reported over RPC,
            // or through the static client when no RPC object exists.
            this.ClearAnimateFrames();
            if ((object)Global.Instance.MouseSimPositionAgv == this.Model) Global.Instance.MouseSimPositionAgv = null;

            this.Move(viewPoint, true);

            if (Global.Instance.UseExAlgorithm)
            {
                if (CommandRunHelper.ClientRPCObj != null)
                {
                    CommandRunHelper.ClientRPCObj?.ChangeAgvOn((this.Model as IAgv).Name, viewPoint);
                }
                else DalmeTo.Program.ClientFunc.ChangeAgvOnStatic((this.Model as IAgv).Name, viewPoint);
            }
        }
        else if (handler.Type == HandlerTypeEnum.Size)
        {
            // The first drag records the starting size, which is detected by a zero width, as the
            // reference for the aspect ratio.
            if (RecordSize.Width == 0) RecordSize = this.Size;

            double width = viewPoint.X - this.Position.X;
            double height = viewPoint.Y - this.Position.Y;
            // A drag past the top-left corner gives a negative size, which is clamped to 10.
            if (width < 0) width = 10;
            if (height < 0) height = 10;

            // With Shift held, the width follows the height at the recorded ratio. Example: a
            // recorded 100×50 gives ratio 2, so a height of 30 sets the width to 60.
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift)
            {
                double ratio = RecordSize.Width / RecordSize.Height;
                width = ratio * height;
            }

            this.Resize(new Size(width, height), true);
        }
        else if (handler.Type == HandlerTypeEnum.Rotate)
        {
            // The pointer angle from the centre plus RadianOffset is normalised and then passed to
            // AttachRadian: with π/4 and π/4 when Shift is held, otherwise with π/2 and π/18
            // (10°).
            double radian = GeometryHelper.RadianStd(GeometryHelper.Radian(this.Center, viewPoint) + this.RadianOffset);
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift)
                radian = GeometryHelper.AttachRadian(radian, Math.PI / 4, Math.PI / 4);
            else
                radian = GeometryHelper.AttachRadian(radian, Math.PI / 2, Math.PI / 18);

            // After a manual rotation the lock areas are recalculated, because the footprint has
            // turned.
            this.Rotate(radian, true);
            (this.Model as IAgv).SafeCalcLockAreas();
        }

        base.DragHandler(handler, p);
    }

    public override void MultiMove(Point center, Vector vector)
    {
        // A locked view ignores group moves, group resizes and group rotations.
        if (GetIsLock()) return;

        this.Position += vector;
        this.ClearAnimateFrames();

        base.MultiMove(center, vector);
    }

    public override void MultiResize(Point center, double xscale, double yscale)
    {
        if (GetIsLock()) return;

        // The corner's offset from the group centre is scaled. Example: centre (0,0), Position
        // (10,20) and scales 2 and 0.5 give new offsets (20,10), so Position becomes (20,10). The
        // size is scaled by the same factors.
        double dx = this.Position.X - center.X;
        double dy = this.Position.Y - center.Y;
        double newDx = dx * xscale;
        double newDy = dy * yscale;
        Vector offset = new Vector(newDx - dx, newDy - dy);

        this.Size = new Size(this.Size.Width * xscale, this.Size.Height * yscale);
        this.Position += offset;

        base.MultiResize(center, xscale, yscale);
        base.MultiResize(center, xscale, yscale);
    }

    public override void MultiRotate(Point center, double radian)
    {
        if (GetIsLock()) return;

        // The view turns by the group angle, and its centre is moved around the group centre at
        // the same distance, to the old angle plus the rotation.
        radianOrigin = GeometryHelper.Radian(center, this.Center);
        double dist = GeometryHelper.Dist(this.Center, center);
        this.Radian += radian;

        Point newCenter = GeometryHelper.GetPointOnCircle(center, dist, radianOrigin + radian);
        this.Position = new Point(newCenter.X - this.Size.Width / 2, newCenter.Y - this.Size.Height / 2);

        base.MultiRotate(center, radian);
    }

    /// <summary>
    /// Colour pairs drawn by the status frames: the Tmp pair for the running state, WaitTmp for
    /// waiting and NavigateTmp for the renavigate marker.
    /// </summary>
    public static SKColor simpleColorTmp = CoreHelper.ToColor("#A0C9FF00").ToSKColor();
    public static SKColor backColorTmp = CoreHelper.ToColor("#10C9FF00").ToSKColor();

    public static SKColor simpleColorWaitTmp = CoreHelper.ToColor("#A0FF5100").ToSKColor();
    public static SKColor backColorWaitTmp = CoreHelper.ToColor("#10FF5100").ToSKColor();

    public static SKColor simpleColorNavigateTmp = CoreHelper.ToColor("#60FF5100").ToSKColor();
    public static SKColor backColorNavigateTmp = CoreHelper.ToColor("#FF5100").ToSKColor();

    static SKPaint paint2 = null;
    /// <summary>
    /// Colour of the shared paint for tiny AGVs. That paint is created lazily in Draw.
    /// </summary>
    static SKColor simpleColor = CoreHelper.ToColor("#B0FFD400").ToSKColor();
    static SKColor derailColor = CoreHelper.ToColor("#FF4000").ToSKColor();
    static SKPaint derailPaint = new SKPaint()
    {
        Color = derailColor,
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill,
    };

    /// <summary>
    /// Static and reassigned during each Draw, so it only holds the image of the view drawn last.
    /// </summary>
    static SKImage img = null;
    public static SKColor WhiteColor = CoreHelper.ToColor("#ffffff").ToSKColor();

    /// <summary>
    /// 名称
    /// </summary>
    static SKPaint namePaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#ffffff").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill,
        TextAlign = SKTextAlign.Center,
    };

    /// <summary>
    /// Agv接收点画笔
    /// </summary>
    static SKPaint recvPointPaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#FF0000").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill,
    };

    /// <summary>
    /// 禁止停靠点画笔
    /// </summary>
    static SKPaint MustBypassPointPaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#65AE51").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill,
    };

    /// <summary>
    /// Agv黑盒画笔
    /// </summary>
    static SKPaint NotNetAgvNamePaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#20000000").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill,
    };

    /// <summary>
    /// Agv黑盒名称画笔
    /// </summary>
    static SKPaint NotNetAgvNameTextPaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#f0f0f0").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill,
        TextAlign = SKTextAlign.Center,
    };

    /// <summary>
    /// Jam-time band colours chosen in DrawEnd for the waiting badge. They are listed in band order
    /// from below 10 to 60 and above.
    /// </summary>
    static SKColor color_0_10 = CoreHelper.ToColor("#71A832").ToSKColor();

    static SKColor color_10_20 = CoreHelper.ToColor("#a6a832").ToSKColor();

    static SKColor color_20_30 = CoreHelper.ToColor("#a88732").ToSKColor();

    static SKColor color_30_60 = CoreHelper.ToColor("#a85832").ToSKColor();

    static SKColor color_60 = CoreHelper.ToColor("#a83432").ToSKColor();

    /// <summary>
    /// 在地图上的信息画笔
    /// </summary>
    public static SKPaint OnMarkInfoPaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#C64141").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Fill,
    };

    /// <summary>
    /// Agv黑盒画笔
    /// </summary>
    static SKPaint AgvNotNetPaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#E4D341").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Stroke,
        TextAlign = SKTextAlign.Center,
    };

    /// <summary>
    /// 手动锁定
    /// </summary>
    static string HandLockImg = Associate.GetApplicationDirectory() + @"\Resources\Imgs\锁定.png";

    /// <summary>
    /// 交通管制文字画笔
    /// </summary>
    public static SKPaint TrafficControlTextColorPaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#FFFFFF").ToSKColor(),
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        TextAlign = SKTextAlign.Center
    };

    /// <summary>
    /// Agv名称颜色
    /// </summary>
    public Color AgvNameTextColor { get => agvNameTextColor; set { agvNameTextColor = value; this.AgvNameTextSKColor = this.agvNameTextColor.ToSKColor(); this.AgvNameTextColorPaint.Color = this.AgvNameTextSKColor; } }

    /// <summary>
    /// 三维显示模型
    /// </summary>
    [Copiable(true, false)]
    public _3DModuleInfo _3DModule { get; set; }

    /// <summary>
    /// 三维模型网格名
    /// </summary>
    [Copiable(true, false)]
    public string _3DModuleMeshNames { get => _3dModuleMeshNames; set { _3dModuleMeshNames = value; OnPropertyChanged(nameof(_3DModuleMeshNames)); } }

    /// <summary>
    /// 原始尺寸
    /// </summary>
    public Size OriginSize => base.Size;

    /// <summary>
    /// 尺寸
    /// </summary>
    public override Size Size
    {
        // On the first read, or after a reset, the size is taken from the model's width and height
        // converted to pixels. Without an IAgv model the base size is returned and nothing is
        // cached.
        get
        {
            if (size.Width == 0.0)
            {
                IAgv agv = this.Model as IAgv;
                if (agv == null) return base.Size;

                size = new Size((agv.Width).ToPixelSize(), (agv.Height).ToPixelSize());
            }
            return size;
        }
        // A width of 0 clears the cache, so the next read recomputes it from the model. A non-zero
        // value is stored only in the base and does not replace a cached size.
        set
        {
            if (value.Width == 0.0) size = new Size(0, 0);
            base.Size = value;
        }
    }

    /// <summary>
    /// 属性展示
    /// </summary>
    public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

    /// <summary>
    /// 属性列表
    /// </summary>
    public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = AgvView.addPropertyDetail(PropertyShow);

    /// <summary>
    /// 需要保存的属性
    /// </summary>
    public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

    /// <summary>
    /// 需要保存的属性列表
    /// </summary>
    public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

    /// <summary>
    /// 当前类的可Copy属性列表
    /// </summary>
    public static List<System.Reflection.PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);

    /// <summary>
    /// 图形信息
    /// </summary>
    public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
    {
        Name = "AGV小车",
        ControlType = typeof(AgvView),
        ItemType = typeof(Agv),
        Type = SDrawingTypeCollection.GetSDrawingType(typeof(AgvView), "设备元件"),
        Icon = "\xE648",
        IconSize = 16,
        ClickEvent = (sender, e) =>
        {
        },
        ParaCreations = new ParaCreationCollection()
        {
            Paras = new List<ParaCreation>()
            {
                new ParaCreation("起始点","请确认放置位置",0,0)
                {
                    Action=(para,sdrawing,input)=>
                    {
                    }
                },
            }
        },
    };

    /// <summary>
    /// 创建属性表页面
    /// </summary>
    /// <param name="collection"></param>
    /// <returns></returns>
    public new static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
    {
        SDrawing.addPropertyDetail(collection);

        var p = collection.PropertyAdd<AgvView, Point>(c => c.Position, "位置".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

        p = collection.PropertyAdd("私有地图编辑".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
        // Creates a private map network if the AGV has none, then opens the map editor for the
        // model and asks for a redraw.
        p.ButtonFunc = (obj, pd) =>
        {
            AgvView agvView = (obj as AgvView);
            if (agvView.MapNetWork == null) agvView.MapNetWork = new Network();
            Global.Canvas.EnterAgvMapEditor((agvView.Model as IAgv));
            Global.Instance.Invalidate();
        };

        p = collection.PropertyAdd<AgvView, Color>(c => c.AgvNameTextColor, "Agv名称颜色".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
        // The new colour is applied through the property setter and the paint is synced again,
        // then the view is scheduled for a redraw.
        p.ValueChanged = (d, obj, oldval, val) =>
        {
            var view = (obj as AgvView);
            var color = (Color)val;
            view.AgvNameTextColor = color;
            view.AgvNameTextColorPaint.Color = view.AgvNameTextSKColor;
            view.SafeInvalidate();
        };

        p = collection.PropertyAdd<AgvView, double>(c => c.AgvNameTextSize, "Agv名称字体大小".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
        p.ValueChanged = (d, obj, oldval, val) =>
        {
            var view = (obj as AgvView);
            view.SafeInvalidate();
        };

        p = collection.PropertyAdd<AgvView, Point>(c => c.Position, "位置".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

        #region 3D设计器

        p = collection.PropertyAdd("三维M".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

        p = collection.PropertyAdd<AgvView, _3DModuleInfo>(c => c._3DModule, "三维模型".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
        p.ButtonName = "设置";
        // Opens the 3D viewer modally. After it closes, its resulting info is assigned to every
        // selected AgvView and to this view, so the model chosen for one applies to the whole
        // selection.
        p.ButtonFunc = (obj, pd) =>
        {
            AgvView agvView = (obj as AgvView);
            if (agvView._3DModule == null) agvView._3DModule = new _3DModuleInfo();
            _3DViewer viewer = new _3DViewer(agvView._3DModule, agvView);
            viewer.ShowDialog();

            List<AgvView> views = Global.Canvas.ItemSelecttion.Selections.Where(x => x is AgvView).Cast< AgvView>().ToList();
            foreach (var view in views)
            {
                view._3DModule = viewer.Info;
                view.SafeInvalidate();
            }

            agvView._3DModule = viewer.Info;
        };

        p = collection.PropertyAdd<AgvView, string>(c => c.BeforePickCargoAction, "取货之前动画动作".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
        p.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
        // Lists the names of the 3D model's frames. An empty string is put first, so the action
        // can be set to nothing. The list is left unchanged when the model has no frames.
        p.ComboListBindingAction = (obj, pd) =>
        {
            if (pd == null) return;

            AgvView agvView = (obj as AgvView);
            if (agvView?._3DModule?.Frames != null)
            {
                List<string> eventNames = agvView._3DModule.Frames.Select(x => x.Name).ToList();
                eventNames.Insert(0, "");
                pd.ComboList = eventNames;
            }
        };

        p = collection.PropertyAdd<AgvView, string>(c => c.PickCargoAction, "取货动画动作".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
        p.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
        p.ComboListBindingAction = (obj, pd) =>
        {
            if (pd == null) return;

            AgvView agvView = (obj as AgvView);
            if (agvView?._3DModule?.Frames != null)
            {
                List<string> eventNames = agvView._3DModule.Frames.Select(x => x.Name).ToList();
                eventNames.Insert(0, "");
                pd.ComboList = eventNames;
            }
        };

        p = collection.PropertyAdd<AgvView, string>(c => c.DropCargoAction, "放货动画动作".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
        p.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
        p.ComboListBindingAction = (obj, pd) =>
        {
            if (pd == null) return;

            AgvView agvView = (obj as AgvView);
            if (agvView?._3DModule?.Frames != null)
            {
                List<string> eventNames = agvView._3DModule.Frames.Select(x => x.Name).ToList();
                eventNames.Insert(0, "");
                pd.ComboList = eventNames;
            }
        };

        p = collection.PropertyAdd<AgvView, string>(c => c.AfterDropCargoAction, "放货之后动画动作".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
        p.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
        p.ComboListBindingAction = (obj, pd) =>
        {
            if (pd == null) return;

            AgvView agvView = (obj as AgvView);
            if (agvView?._3DModule?.Frames != null)
            {
                List<string> eventNames = agvView._3DModule.Frames.Select(x => x.Name).ToList();
                eventNames.Insert(0, "");
                pd.ComboList = eventNames;
            }
        };


        p = collection.PropertyAdd("执行取货动画".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
        p.ButtonName = "执行";
        // Looks up the frame named by PickCargoAction and applies the transforms of its first
        // item, unless API reports that they are already done. A missing frame, or a frame with no
        // items, does nothing.
        p.ButtonFunc = (obj, pd) =>
        {
            AgvView agvView = (obj as AgvView);
            if (!string.IsNullOrEmpty(agvView.PickCargoAction))
            {
                // 触发帧更新
                _3DActionFrameType frame = agvView?._3DModule?.Frames?.Where(x => x.Name==agvView.PickCargoAction).FirstOrDefault();
                if (frame != null && frame.Items.Count>0)
                {
                    if(!API.CheckTransformsDone(agvView, frame.Items.FirstOrDefault().Transforms.ToList()))
                        API._3DSetTransform(agvView, frame.Items.FirstOrDefault().Transforms.ToList());
                }
            }
        };

        p = collection.PropertyAdd("执行放货动画".Map(), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
        p.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
        p.ButtonName = "执行";
        // Same as the pick button, but for the frame named by DropCargoAction.
        p.ButtonFunc = (obj, pd) =>
        {
            AgvView agvView = (obj as AgvView);
            if (!string.IsNullOrEmpty(agvView.DropCargoAction))
            {
                // 触发帧更新
                _3DActionFrameType frame = agvView?._3DModule?.Frames?.Where(x => x.Name == agvView.DropCargoAction).FirstOrDefault();
                if (frame != null && frame.Items.Count > 0)
                {
                    if (!API.CheckTransformsDone(agvView, frame.Items.FirstOrDefault().Transforms.ToList()))
                        API._3DSetTransform(agvView, frame.Items.FirstOrDefault().Transforms.ToList());
                }
            }
        };

        #endregion

        return collection.Map;
    }


    /// <summary>
    /// 创建需要保存的属性对照表
    /// </summary>
    /// <param name="collection"></param>
    /// <returns></returns>
    public new static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
    {
        SDrawing.addSavePropertyDetail(collection);

        // 运行时属性
        var p = collection.PropertyAdd<AgvView, INetwork>(c => c.MapNetWork, nameof(MapNetWork), SavePropertyDetail.SerializeModeEnum.FileSystem);
        p.ValueConverterType = typeof(Network);

        p = collection.PropertyAdd<AgvView, Color>(c => c.AgvNameTextColor, nameof(AgvNameTextColor), SavePropertyDetail.SerializeModeEnum.FileSystem);

        p = collection.PropertyAdd<AgvView, double>(c => c.AgvNameTextSize, nameof(AgvNameTextSize), SavePropertyDetail.SerializeModeEnum.FileSystem);

        #region 3D显示模型
        p = collection.PropertyAdd<AgvView, _3DModuleInfo>(c => c._3DModule, nameof(_3DModule), SavePropertyDetail.SerializeModeEnum.FileSystem);
        #endregion

        p = collection.PropertyAdd<AgvView, string>(c => c.PickCargoAction, nameof(PickCargoAction), SavePropertyDetail.SerializeModeEnum.FileSystem);
        p = collection.PropertyAdd<AgvView, string>(c => c.DropCargoAction, nameof(DropCargoAction), SavePropertyDetail.SerializeModeEnum.FileSystem);

        p = collection.PropertyAdd<AgvView, string>(c => c.BeforePickCargoAction, nameof(BeforePickCargoAction), SavePropertyDetail.SerializeModeEnum.FileSystem);
        p = collection.PropertyAdd<AgvView, string>(c => c.AfterDropCargoAction, nameof(AfterDropCargoAction), SavePropertyDetail.SerializeModeEnum.FileSystem);

        return collection.Map;
    }

}
