/*
 * Holds a map drawing's position, size, rotation, selection and visibility state, turns changes to
 * that state into dirty-rectangle and area-list updates, and passes mouse and keyboard input to
 * the drawing and its attached toys. Move, Resize and Rotate set their property and then call
 * CalcBound. CalcBound refreshes toy bounds and cache flags, queues extra rectangles through
 * DirtyRectsAdd, and calls AddDirtyArea, which merges the current and previous bounds into
 * RealDrawBound and posts a padded copy to the global dirty list. Clone builds a new model of the
 * same runtime type, copies its properties and this view's properties, and adds it to a network,
 * subject to a filter on the globally selected station type. Arrow keys move the drawing and Space
 * rotates it, after which origins of the current selection are recorded for a multi-translate if
 * none are recorded yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows;
using System.Reflection;
using System.Windows.Media;
using System.Xml.XPath;
using System.Windows.Input;
using System.Windows.Controls;
using Newtonsoft.Json;
using BradeZo.Viewer.View.Toys;
using BradeZo.Items;
using BradeZo.Model;
using SkiaSharp;
using SImage = SkiaSharp.SKImage;

using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using IAgv = BradeZo.Model.Interface.IAgv;
using BradeZo.Modules.Property;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using static BradeZo.Viewer.View.SDrawing;
using static BradeZo.Viewer.View.SCanvas;
using static BradeZo.Model.Global;
using System.Runtime.InteropServices;
using static BradeZo.Modules.RegisterDir.ArrayBindingWin;
using static BradeZo.Model.GlobalAsset;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Algorithm;
using Newtonsoft.Json.Linq;

namespace BradeZo.Viewer.View
{
    public partial class SDrawing : ISDrawing, INotifyPropertyChanged, ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing, BradeZo.Model.Interface.ICanGetViewPosition, ReparseObject, IGPropertyShowInMapOwner, ISimpleSerialize
    {
        /// <summary>
        /// 클론 유틸리티 함수
        /// </summary>
        /// <param name="_network">넷워크가 만약 알려진 경우, 이 인자가 값을 가진다. 맵을 다른것에서 가져다 쓰는 경우 이용</param>
        public virtual ISDrawing Clone(INetwork _network = null)
        {
            // When a station type is selected globally, only stations and paths whose own station
            // type equals it are cloned; with no selection, only those whose station type is null
            // are cloned. Returning null means nothing is created or added. Drawings that are
            // neither stations nor paths skip this filter.
            if (Global.Instance.SelecttedStationType != null)
            {
                if (this is Controls.StationView)
                {
                    BradeZo.Model.Interface.IStation staion = Model as BradeZo.Model.Interface.IStation;
                    if (staion.StationType != Global.Instance.SelecttedStationType)
                        return null;
                }
                if(this is IPath)
                {
                    IPathModel path = Model as IPathModel;
                    if (path.StationType != Global.Instance.SelecttedStationType)
                        return null;
                }
            }
            else
            {
                if (this is Controls.StationView)
                {
                    BradeZo.Model.Interface.IStation staion = Model as BradeZo.Model.Interface.IStation;
                    if (staion.StationType != null)
                        return null;
                }
                if(this is IPath)
                {
                    IPathModel path = Model as IPathModel;
                    if (path.StationType != null)
                        return null;
                }
            }

            // The clone is built through the model's runtime type with its parameterless
            // constructor, and clone.View is read right afterwards, so that constructor must leave
            // a view attached.
            Type type = Model.GetType();
            var clone = Activator.CreateInstance(type) as Items.Item;

            // The property lists come from a member named "PropertiesInfo", looked up by name on
            // the model type and the view type with no instance given. CopyProperties then copies
            // from this drawing's model into the new model and from this view into the new view.
            var ci = GlobalAsset.GetPropertyValue(clone.GetType(), "PropertiesInfo", null) as List<PropertyInfo>;
            var cv = GlobalAsset.GetPropertyValue(clone.View.GetType(), "PropertiesInfo", null) as List<PropertyInfo>;
            GlobalAsset.CopyProperties(ci, clone, Model, false);
            GlobalAsset.CopyProperties(cv, clone.View, this, false);

            // The selected station type is written onto the clone after the copy, so the clone
            // carries it whether or not the copied properties included it.
            if (Global.Instance.SelecttedStationType != null)
            {
                if (this is Controls.StationView)
                    (clone as BradeZo.Model.Interface.IStation).StationType = Global.Instance.SelecttedStationType;
                if(this is IPath)
                    (clone as IPathModel).StationType = Global.Instance.SelecttedStationType;
            }

            // The view's Loaded runs before the model's. CalcBound then computes bounds and dirty
            // areas from the copied position and size.
            clone.View.Loaded();
            clone.Loaded();
            clone.View.CalcBound();

            // For each cargo area of the source, Clone is called with the new owner, and the area
            // is registered in the shared cargo collection against the clone. Owners with no cargo
            // areas, or a null list, skip this.
            var icai = Model as Items.ICargoAreaOwner;
            if (icai != null)
            {
                if(icai.CargoAreas?.Count > 0)
                {
                    icai.CargoAreas.Foreach(cargoArea =>
                    {
                        cargoArea.Clone(clone as Items.ICargoAreaOwner);
                        Items.CargoInfoCollection.Instance.CargoAreaAdd(cargoArea as Items.CargoArea, clone as Items.ICargoAreaOwner);
                    });
                }
            }

            // An explicit network argument takes precedence, then the global map-editor network if
            // one is set, and otherwise the source model's own network. The clone is added on this
            // drawing's layer.
            INetwork net = null;
            if (_network != null)
                net = _network;
            else net = Global.Instance.AgvMapEditorObjectNetWork == null ? this.Model.Network : Global.Instance.AgvMapEditorObjectNetWork;

            Global.Instance.AddItems(clone, this.Layer, net);

            // The view of the clone is returned, not its model.
            return clone.View;
        }

        /// <summary>
        /// Holds the value Position had before its last assignment. The setter updates it even when
        /// the new value equals the old one.
        /// </summary>
        public Point PrevPosition { get; set; } = new Point(0, 0);

        private Point position = new Point(0, 0);
        [BradeZo.Model.Copiable(true, true)]
        public Point Position
        {
            get => position;
            set
            {
                // The old value is saved before the change notification. When MultiMove is off,
                // the location event fires and the model's real coordinate is recomputed from its
                // dot and coordinate, rounded to three decimals; 12.34567 becomes 12.346. During a
                // multi-move both steps are skipped, but the Coordinate notification and
                // PositionChanged still run on every assignment.
                PrevPosition = Position;
                position = value;
                OnPropertyChanged(nameof(Position));
                if (!Global.Instance.MultiMove)
                {
                    if (LocationEvent != null)
                        LocationEvent(this, new LocationEventArgs() { Location = Position });

                    if (Model?.Dot != null)
                    {
                        Point p = (Point)API.ToWorldPoint(DotInfoHelper.ConvertToDotCoordinate(Model?.Dot, this.Model.Coordinate));
                        this.Model.RealCoordinate = new Point(Math.Round(p.X, 3), Math.Round(p.Y, 3));
                    }
                }
                Model?.OnPropertyChanged("Coordinate");
                PositionChanged();
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called at the end of every Position assignment, including
        /// during multi-moves.
        /// </summary>
        public virtual void PositionChanged()
        {

        }

        public virtual Point Center
        {
            // Position is the top-left corner, so the center adds half the size; Position (10,20)
            // with Size (100,50) gives (60,45).
            get => Position + new Vector(Size.Width / 2, Size.Height / 2);
            set
            {
            }
        }
        public double PrevRadian { get; set; } = 0;
        private double radian = 0;
        [Save(SaveModeEnum.AllMode)]
        [Copiable(true, true)]
        public double Radian
        {
            get => radian;
            set
            {
                // Only the value and the notification change here; the bounds are not recomputed,
                // which is why Rotate calls CalcBound after assigning.
                PrevRadian = radian;
                radian = value;
                OnPropertyChanged(nameof(Radian));
            }
        }

        public virtual double RadianOffset { get; set; } = 0;

        public Size RecordSize { get; set; } = new Size(0, 0);

        public Size PrevSize { get; set; } = new Size(0, 0);

        /// <summary>
        /// New drawings start at 100 by 100. Like Position, the Size setter does not recompute
        /// bounds itself; Resize does that after assigning.
        /// </summary>
        private Size size = new Size(100, 100);
        [Save(SaveModeEnum.AllMode)]
        [Copiable(true, true)]
        public virtual Size Size
        {
            get => size;
            set
            {
                PrevSize = size;
                size = value;
                OnPropertyChanged(nameof(Size));
                // SizeChanged runs after the notification, so overrides already see the new Size
                // and can read the old one from PrevSize.
                SizeChanged();
            }
        }

        public virtual void SizeChanged()
        {
        }

        public Point RecordCenter { get; set; } = new Point(double.MaxValue, double.MaxValue);

        public SKPoint SPos { get; set; } = new SKPoint(0, 0);
        public SKPoint SCenter { get; set; } = new SKPoint(0, 0);
        public SKSize SSize { get; set; }

        public bool IsDrawing { get; set; } = false;

        /// <summary>
        /// 애니메이션 상태 여부
        /// </summary>
        private bool sdrawingAnimating = false;
        protected int animateCurrentFrame = 0; // 현재 프레임 인덱스
        protected int animateFrameCount = 0; // frame count information
        protected int animateFrameGlobalID = 0; // SDrawing 프레임 식별 id
        public List<AnimateFrame> AnimateFrames { get; set; } = new List<AnimateFrame>();
        #region LOCK 헬퍼
        private readonly object _lock = new object();

        #endregion

        public bool ForceCalcAreaLocks { get; set; } = false;

        private double voffset = 20;
        /// <summary>
        /// Entries are nullable (name, value, type) triples. CalcBound sets
        /// NeedDrawGPropertyShowInMaps from their count.
        /// </summary>
        public SmartArray<(string, object, Type)?> GPropertyShowInMaps { get; set; } = new SmartArray<(string, object, Type)?>();
        public float MaxNameWidth { get; set; } = 120;
        public float MaxValWidth { get; set; } = 100;
        public double GPropertyShowInMapRectWidth { get; set; } = 200;

        public long RenderTimeCount { get; set; } = 0;
        public bool NeedInvalidate { get; set; } = false;

        [Copiable(true, false)]
        public AttachToyCollection AttachToys { get; set; } = new AttachToyCollection();

        private Rect toysBound = new Rect(0, 0, 0, 0);
        private Rect toysBoundPrev = new Rect(0, 0, 0, 0);

        private List<Rect> boundTmps = new List<Rect>();

        public SDrawing()
        {
            // No new ID is generated while a project is loading.
            if (Global.Instance.LoadingProject == false)
                ID = Global.GetID();
            // Handlers, guide lines and attach points take this drawing as their owner.
            Handlers = new HandlerCollection(this);
            GuideLines = new GuideLineCollection(this);
            AttachPoints = new AttachPointCollection(this);

            // Every new drawing is registered in the global SimpleSerializes list, and DistinctSS
            // runs after each addition.
            Global.Instance.SimpleSerializes.Add(this);
            Global.Instance.DistinctSS();
        }

        /// <summary>
        /// Empty hook. Clone calls it on the new view before the new model's Loaded.
        /// </summary>
        public virtual void Loaded()
        {

        }

        public virtual void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            // This compares against the current position, so repeating the same target returns
            // early.
            if (Position == pos)
                return;

            // A positive ignoreValue drops moves that are smaller than it on both axes. With
            // ignoreValue 2 and current (0,0), a move to (1.5,1.9) is dropped, while (1.5,2.1)
            // goes through. A value of zero or less disables the check.
            if (ignoreValue > 0 && Math.Abs(Position.X - pos.X) < ignoreValue && Math.Abs(Position.Y - pos.Y) < ignoreValue)
                return;

            // Position is assigned before ManualMove, so the Position setter and PositionChanged
            // still see the previous ManualMove value. CalcBound then refreshes bounds and dirty
            // areas.
            Position = pos;
            ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>
        /// Unlike Move, there is no early return and no threshold, so the bounds are recomputed
        /// even when the size is unchanged.
        /// </summary>
        public virtual void Resize(Size size, bool manualMove = false)
        {
            Size = size;
            ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>
        /// The angle is absolute, not a delta; OnKeyDown passes Radian + HALF_PI for a quarter
        /// turn.
        /// </summary>
        public virtual void Rotate(double radian, bool manualMove = false)
        {
            Radian = radian;
            ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>
        /// These three hooks are empty here, so the base class does nothing while a group transform
        /// is in progress.
        /// </summary>
        public virtual void MultiMove(Point center, Vector vector)
        {

        }

        public virtual void MultiResize(Point center, double xscale, double yscale)
        {

        }

        public virtual void MultiRotate(Point center, double radian)
        {

        }

        /// <summary>
        /// This is where the base class refreshes its bounds after a multi-selection transform.
        /// </summary>
        public virtual void MultiMouseUp()
        {
            CalcBound();
        }

        public virtual void AttachToyAnimation()
        {
            // Each toy is checked and then animated, one toy at a time, in collection order.
            foreach (var item in AttachToys.AttachToys)
            {
                item.ToyCheck();
                item.Animation();
            }
        }

        /// <summary>
        /// 이전에 그려진 영역
        /// 해당 영역에 대한 애니메이션 처리 혹은 항상 그리기에 대한 처리를 분간하기 위함
        /// </summary>
        internal Rect RealDrawBound
        {
            get;
            set;
        }

        /// <summary>
        /// AddDirtyArea compares each new RealDrawBound against this value to decide whether the
        /// area list needs the drawing again.
        /// </summary>
        public Rect RealDrawBoundPrev { get; set; }

        private bool PrevIsSelectted { get; set; } = false;

        private bool isSelectted = false;

        public virtual bool IsSelectted
        {
            get => isSelectted;
            set
            {
                // PrevIsSelectted is always overwritten. The event, the handler bounds and both
                // invalidations run only on an actual change, so assigning the same value again
                // does nothing else.
                PrevIsSelectted = isSelectted;
                isSelectted = value;
                if (PrevIsSelectted != isSelectted)
                {
                    SelecttedChanged();
                    CalcHandlersBound();
                    Global.Instance.Invalidate();
                    SafeInvalidate();
                }
            }
        }


        /// <summary>
        /// CalcBound sets this to true as its last step.
        /// </summary>
        public bool IsDirty { get; set; } = false;
        /// <summary>
        /// Extra rectangles collected between bound calculations. Adding, combining and clearing
        /// all lock lockDirtyRects, so these steps can be called from different threads.
        /// </summary>
        public List<Rect> DirtyRects { get; set; } = new List<Rect>();
        private readonly object lockDirtyRects = new object();

        public virtual void Analysis(bool skipRelation=false)
        {
            
        }

        public void AddDirtyArea(bool inGroup = false)
        {
            // Deleted drawings add no dirty area and leave the area list untouched.
            if (DeleteFlag)
                return;

            var list = new List<Rect>() { Bound, PrevBound, BoundToys, BoundCache };
            // Handler bounds are added only for a selected drawing outside a group; grouped
            // drawings never add them.
            if (!inGroup)
            {
                if (IsSelectted)
                {
                    list.Add(HandlersBound);
                    list.Add(PrevHandlersBound);
                }
            }

            // While cargo children are shown on hover, their combined rectangle is repainted as
            // well.
            if (ShowCargosChildren?.Count > 0)
            {
                var crect = CalcCargos(ShowCargosChildren);
                if (crect != null)
                    list.Add(crect.Value);
            }
            // The extra rectangle from the previous call is added once and then reset. An area
            // dirtied last time is therefore repainted one more time after its source is gone.
            // GetAdditionDirtyRect below may set it again for the next call.
            if (PrevAdditionRect.Width != 0 && PrevAdditionRect.Height != 0)
            {
                list.Add(PrevAdditionRect);// 이전 프레임의 추가된 더리티영역
                PrevAdditionRect = new Rect(0, 0, 0, 0);
            }
            var drect = GetAdditionDirtyRect();
            list.Add(drect);
            RealDrawBound = GeometryHelper.CombineRect(list);
            // The extra rectangles are cleared once they are merged, so each one contributes to a
            // single call plus the one repeat through PrevAdditionRect.
            DirtyRectsClear();
            if (RealDrawBound.Width > 0 && RealDrawBound.Height > 0)
            {
                // The handler size, normalized with the bounds 8 and 30, is divided by the zoom
                // factor so the padding keeps a steady screen size. At zoom 2, a normalized size
                // of 10 gives 5, and with the default DirtyAreaSpace of 20 the expansion is 25. An
                // empty combined bound posts nothing.
                double hands = DrawingAsset.NormalizeValue(BradeZo.Model.Global.HandlerSize, 8, 30)/ Global.Canvas.ZoomFactor_Fast;
                var hrect = DrawingAsset.ExpandRectI(RealDrawBound, (float)hands + (float)DirtyAreaSpace);
                Global.Instance.DirtyList.Add(hrect, this, true);
            }
			// The area list is updated only when the combined bound differs from the previous
			// call.
			if(RealDrawBound != RealDrawBoundPrev)
				Global.Instance.AreaList.GoIn(this, RealDrawBound);
            RealDrawBoundPrev = RealDrawBound;
        }

        public Rect GetAdditionDirtyRect()
        {
            // Returns an empty rectangle when nothing is queued. Otherwise it returns the union,
            // and a union with nonzero width and height is also kept in PrevAdditionRect for one
            // repeat.
            lock (lockDirtyRects)
            {
                if (DirtyRects.Count == 0)
                    return new Rect(0, 0, 0, 0);
                var drect = GeometryHelper.CombineRect(DirtyRects);
                if (drect.Width != 0 && drect.Height != 0)
                    PrevAdditionRect = drect;// 이전 프레임의 추가된 더리티영역
                return drect;
            }
        }
        public void DirtyRectsClear()
        {
            lock (lockDirtyRects)
            {
                DirtyRects.Clear();
            }
        }

        public void DirtyRectsAdd(Rect rect)
        {
            // A rectangle is dropped only when both its width and height are zero; one with a
            // single zero side is still queued.
            if (rect.Width == 0 && rect.Height == 0)
                return;

            lock (lockDirtyRects)
            {
                DirtyRects.Add(rect);
            }
        }

        public long CurrentRenderCount { get; set; } = 0;

        private Rect bound = new Rect();
        public Rect Bound
        {
            get => bound;
            set
            {
                // Every assignment shifts the old value into PrevBound, so two assignments in one
                // pass lose the first bound from PrevBound.
                PrevBound = bound;
                bound = value;
            }
        }
        public Rect BoundToys { get; set; } = new Rect(0, 0, 0, 0);

        /// <summary>
        /// 확대/축소시 늦은 레이어
        /// </summary>
        public Rect BoundCache { get; set; } = new Rect(0, 0, 0, 0);

        public Rect PrevBound { get; set; } = new Rect(0, 0, double.NaN, double.NaN);
        public Rect PrevAdditionRect { get; set; } = new Rect(0, 0, 0, 0);
        public HashSet<(int, int)> InArea { get; set; } = new HashSet<(int, int)>();
        public object lockInArea { get; set; } = new object();
        public SKRect SBound { get; set; } = new SKRect(0, 0, 0, 0);
        public ArrayInfoRoleEnum ArrayInfoRole { get; set; } = ArrayInfoRoleEnum.None;
        public bool LockSize { get; set; } = false;

        public bool DeleteFlag { get; set; } = false;

        private bool visible = true;
        private bool visiblePrev = true;
        [Save(SaveModeEnum.AllMode)]
        [Copiable(true, true)]
        public bool Visible
        {
            get => visible;
            set
            {
                // While the drawing is locked, hiding is refused, but showing is still allowed.
                if (GetIsLock() && value == false)
                    return;
                visiblePrev = visible;
                visible = value;

                // The event fires only on a real change.
                if (visiblePrev != visible)
                    if (VisibleChanged != null)
                        VisibleChanged(this, new VisibleEventArgs() { Visible = visible });

                // Even an unchanged assignment deselects the drawing and removes it from the
                // canvas selection.
                IsSelectted = false;
                Global.Canvas.ItemSelecttion.Remove(this);
            }
        }

        private int depth = 0;
        [Save(SaveModeEnum.AllMode)]
        public int Depth
        {
            get
            {
                // A special depth overrides everything. Otherwise the depth is the layer's depth
                // plus InnerDepth: layer depth 3 and inner depth 2 give 5. Without a layer the
                // depth is 0.
                if (SpecialDepth.HasValue)
                    return SpecialDepth.Value;
                else return Layer == null? 0 : Layer.Depth + InnerDepth;
            }
        }
        public int DepthSimple { get; set; } = 0;

        public Layer Layer { get; set; }

        public string LayerName
        {
            get => Layer?.Name;
            set
            {
                // An unknown name falls back to the current layer. The chosen layer's network
                // refreshes its depths before Layer is assigned, and if both lookups give null,
                // Layer becomes null.
                Layer layer = Global.Instance.GetLayerFromName(value);
                if (layer == null)
                    layer = Global.Instance.CurrentLayer;
                layer?.Network?.RefreshDepthDelay();
                Layer = layer;
            }
        }

        public Items.Item Model { get; set; }

        public HandlerCollection Handlers { get; set; }
        public GuideLineCollection GuideLines { get; set; }
        public AttachPointCollection AttachPoints { get; set; }

        private Guid id = Guid.Empty;

        public virtual bool MultiSelectable { get; set; } = true;

        public bool Active { get; set; } = true;
        public virtual double SelecttedSpace { get; set; } = 10;
        public bool IgnoreSelectBorder { get; set; } = false; // 무시할 수 있는 몇몇 Toys들이 있음.
        /// <summary>
        /// Added to the handler padding in AddDirtyArea.
        /// </summary>
        public virtual double DirtyAreaSpace { get; set; } = 20; // 더티영역일때 추가로 처리해줘아야할 영역


        public virtual void CalcBound()
        {
            if (FirstInit)
            {
                FirstInit = false;
            }
            // 무슨 어레이 anchor를 변경했을 때 일부 갱신 처리
            if (BelongArrayInfo != null)
            {
                if (ArrayInfoRole == ArrayInfoRoleEnum.Anchor)
                {
                    // For the first anchor of an array, the array's whole bound, grown by 20, is
                    // queued as an extra dirty rectangle, so moving that anchor repaints the
                    // entire array. This assumes Anchors has at least one entry whenever the role
                    // is Anchor.
                    if (this == BelongArrayInfo.Anchors[0].Object)
                    {
                        DirtyRectsAdd(DrawingAsset.ExpandRectI(BelongArrayInfo.Bound, 20f));
                    }
                }
            }
            CalcBoundToys();
            // The cache flags follow the current counts, so they turn off again once the
            // collections become empty.
            NeedDrawToysCache = AttachToys.AttachToys.Count > 0;
            if (this is IPath)
            {
                (this as IPath).NeedRestrictionCache = (this as IPath).Restrictions.Count > 0;
                NeedDrawForbiddenAgvsString = (this as IPath).ForbiddenAgvsString.Count > 0;
            }
            NeedDrawGPropertyShowInMaps = GPropertyShowInMaps.Count > 0;
            // The shown-property panel's bound is queued only when such panels are not hidden
            // globally and the bound is not null.
            if (!Global.Instance.HideGPropertyInMap)
            {
                var gpbound = GetBoundGPropertyShowInMap();
                if (gpbound != null)
                    DirtyRectsAdd(gpbound.Value);
            }

            // A grouped drawing is first taken out of the area list and then adds its dirty area
            // in group mode, without handler bounds.
            if (!IsInGroup)
                AddDirtyArea();
            else
            {
                Global.Instance.AreaList.GoOut(this); //로드 할때 생각없이 그룹으로 추가해 버린 경우, 일단 그룹이면 나와
                AddDirtyArea(true);
            }

            // Area locks are recomputed only when the model enables them globally;
            // ForceCalcAreaLocks is not read here.
            if (Model?.EnableAreaLocksInGlobal == true)
                CalcAreaLocks();

            var path = this as IPath;
            if (path != null)
            {
                // A missing start or end station is filled from the first station info with the
                // matching relation type. Stations that are already set are kept.
                if (path.StartStation == null) path.StartStation = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.StartPoint).FirstOrDefault()?.StationModel;
                if (path.EndStation == null) path.EndStation = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.EndPoint).FirstOrDefault()?.StationModel;
            }
            IsDirty = true;
        }


        public bool FirstInit { get; set; } = true;
        [Copiable(true, false)]
        public bool IsInWarehouse { get; set; } = false;
        public string WareHouseFloorNumber { get; set; } = "1";
        public INetwork FloorNet { get; set; } = null;

        #region 재정비.
        public int HitTestEnable { get; set; } = 0;

        public bool ManualMove { get; set; } = false;
        public bool DontCalcStationInfo { get; set; } = false;

        public SmartArray<IAreaLock> NormalAreaLocks { get; set; } = new SmartArray<IAreaLock>();

        private Rect handlersBound = new Rect(); // 캐시 변수 . HandlerBound

        #endregion

        [Copiable(true, false)]
        public bool NotShowAreaLock { get; set; } = false;
        public GPropertyInMapInfo GPropertyInMapInfo { get; set; } = new GPropertyInMapInfo();
        public bool FocusView { get; set; } = false;

        public bool DontAnalysis { get; set; } = false;

        private Color specialColor = DefaultSpecialColor;
        private Color specialFillColor = DefaultSpecialFillColor;
        public SKColor SSpecialColor { get; set; } = DefaultSSpecialColor;
        public SKColor SSpecialFillColor { get; set; } = DefaultSSpecialFillColor;
        [Copiable(true, false)]
        public float SpecialStrokeWidth { get; set; } = 3;

        public bool IsDash { get; set; } = false;

        private Dictionary<SKPaint, byte> paintMapping = new Dictionary<SKPaint, byte>();

        public bool IsLock { get; set; } = false;

        public bool IsInGroup { get; set; } = false;

        public SGroupView GroupParent { get; set; } = null;

        private double pathLength = 0;
        public virtual bool IsPath { get; set; } = false;

        public double Alpha { get; set; } = 1;
        public bool NeedDrawToysCache { get; set; } = false;
        public bool NeedDrawGPropertyShowInMaps { get; set; } = false;
        public bool NeedDrawForbiddenAgvsString { get; set; } = false;

        public ArrayInfo BelongArrayInfo { get; set; }
        public Guid BelongArrayInfoID { get; set; }

        private int innerDepth = 0;
        private int? specialDepth = default;
        public bool DontSave { get; set; } = false;

        public virtual void baseInit()
        {
            
        }

        /// <summary>
        /// Raises the event with the new state. IsSelectted calls this only when the value actually
        /// changes.
        /// </summary>
        public virtual void SelecttedChanged()
        {
            if(SelectChangedEvent != null)
                SelectChangedEvent(this, new SelectChangedEventArgs() { IsSelectted = IsSelectted });
        }

        public virtual void OnMouseUp(Point p, System.Windows.Input.MouseEventArgs e)
        {
            // RecordSize is reset to zero. The event gets a default MouseEventArgs with no mode or
            // click count set.
            RecordSize = new Size(0, 0);
            if (MouseUpEvent != null)
                MouseUpEvent(this, new MouseEventArgs());
            // Only toys whose bound contains the point are hit-tested, and each one that reports a
            // hit in Item1 receives the call. Overlapping toys can all receive it, because the
            // loop does not stop at the first hit.
            foreach (var toy in AttachToys.AttachToys)
            {
                if (toy.Bound.Contains(p))
                {
                    if (toy.HitTest(p, HitTestMouseMode.MouseUp, HitTestMouseClickCount.One).Item1)
                        toy.OnMouseUp(p);
                }
            }
        }

        public virtual void OnMouseDown(Point p, HitTestMouseClickCount cnt, System.Windows.Input.MouseEventArgs e)
        {
            // The same bound-then-hit-test pattern applies, and the click count is forwarded to
            // the event and to the toys.
            if (MouseDownEvent != null)
                MouseDownEvent(this, new MouseEventArgs() { Mode = HitTestMouseMode.MouseDown, Count = cnt });
            foreach (var toy in AttachToys.AttachToys)
            {
                if (toy.Bound.Contains(p))
                {
                    if (toy.HitTest(p, HitTestMouseMode.MouseDown, cnt).Item1)
                        toy.OnMouseDown(p, cnt);
                }
            }
        }

        public virtual void OnMouseRightDown(Point p, HitTestMouseClickCount cnt, System.Windows.Input.MouseEventArgs e)
        {
            // Right presses reuse MouseDownEvent and set Mode to MouseRightDown, so subscribers
            // tell the buttons apart by Mode.
            if (MouseDownEvent != null)
                MouseDownEvent(this, new MouseEventArgs() { Mode = HitTestMouseMode.MouseRightDown, Count = cnt });
            foreach (var toy in AttachToys.AttachToys)
            {
                if (toy.Bound.Contains(p))
                {
                    if (toy.HitTest(p, HitTestMouseMode.MouseRightDown, cnt).Item1)
                        toy.OnMouseRightDown(p, cnt);
                }
            }
        }

        /// <summary>
        /// Filled on hover in cargo focus mode and cleared on leave. AddDirtyArea repaints their
        /// combined area while the list is non-empty.
        /// </summary>
        public List<IContainerChild> ShowCargosChildren { get; set; }
        public virtual void OnMouseOver(Point p, System.Windows.Input.MouseEventArgs e)
        {
            if (MouseMoveEvent != null)
                MouseMoveEvent(this, new MouseEventArgs() { Mode = HitTestMouseMode.MouseMove });
            foreach (var toy in AttachToys.AttachToys)
            {
                if (toy.Bound.Contains(p))
                {
                    if (toy.HitTest(p, HitTestMouseMode.MouseMove, HitTestMouseClickCount.One).Item1)
                        toy.OnMouseOver(p);
                }
            }

            // In cargo focus mode, every mouse move over a cargo-area owner collects all its
            // children again and invalidates the drawing.
            if (Global.Instance.CargoFocusMode)
            {
                var icai = Model as Items.ICargoAreaOwner;
                if (icai != null)
                {
                    ShowCargosChildren = API.GetAllChildren(icai);
                    
                    SafeInvalidate();
                }
            }
        }

        public virtual void OnMouseLeave(Point p, System.Windows.Input.MouseEventArgs e)
        {
            // Clearing the list and invalidating lets the previously shown hover area be repainted
            // without the cargo children.
            if(Global.Instance.CargoFocusMode)
            {
                var icai = Model as Items.ICargoAreaOwner;
                if(icai != null)
                {
                    ShowCargosChildren = null;
                    SafeInvalidate();
                }
            }
        }

        /// <summary>
        /// Arrow keys compute their target from this point, which defaults to Position.
        /// </summary>
        public virtual Point KeyPoint { get => Position; }

        public virtual void OnKeyDown(KeyEventArgs e)
        {
            // 여기선 cursor의 이동만 찾음.
            if (GetIsLock() == false)
            {
                Point p = KeyPoint;
                Vector v = new Vector();
                bool RotateRecalc = false;
                if (e.Key == Key.Up)
                {
                    // One arrow press moves 5 units, scaled by ConvertWithScale. Up is negative Y
                    // because screen Y grows downward.
                    v = new Vector(0, -DrawingAsset.ConvertWithScale(5));
                    e.Handled = true;
                    Move(p + v, true);
                }
                else if (e.Key == Key.Left)
                {
                    v = new Vector(-DrawingAsset.ConvertWithScale(5), 0);
                    e.Handled = true;
                    Move(p + v, true);
                }
                else if (e.Key == Key.Right)
                {
                    v = new Vector(DrawingAsset.ConvertWithScale(5), 0);
                    e.Handled = true;
                    Move(p + v, true);
                }
                else if (e.Key == Key.Down)
                {
                    v = new Vector(0, DrawingAsset.ConvertWithScale(5));
                    e.Handled = true;
                    Move(p + v, true);
                }
                else if ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && e.Key == Key.Space)
                {
                    if (!Global.Instance.IsMultiSelect)
                    {
                        // 짐받침 회전
                        var icai = Model as Items.ICargoAreaOwner;
                        if (icai != null)
                        {
                            bool makeError = false;
                            var iagv = icai as IAgv;
                            if (iagv != null)
                            {
                                if (iagv.EnablePalletRotateWithDetect == false)
                                    makeError = true;
                            }
                            if (makeError==false)
                            {
                                if (icai.CargoAreas?.Count > 0)
                                {
                                    icai.CargoPalletAngle = DecisionHelper.AngleStd2(icai.CargoPalletAngle + 90);
                                    SafeInvalidate();
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }
                else if (e.Key == Key.Space)
                {
                    if (!Global.Instance.IsMultiSelect)
                    {
                        // Plain Space rotates by a quarter turn without marking the key handled,
                        // so RotateRecalc is what triggers the selection snapshot below.
                        Rotate(Radian + HALF_PI, true);
                        RotateRecalc = true;
                    }
                }

                // After a move or rotation, if something is selected and no TranslateInfo exists,
                // the key point, angle, size and key info of each unlocked selected drawing are
                // recorded as origins. Locked drawings are skipped, and an existing TranslateInfo
                // is kept, so earlier origins are not overwritten.
                if (e.Handled || RotateRecalc)
                {
                    if (Global.Canvas.ItemSelecttion.Count > 0)
                    {
                        if (Global.Canvas.TranslateInfo == null)
                        {
                            Global.Canvas.TranslateInfo = new MultiTranslateInfo();
                            Global.Canvas.ItemSelecttion.Foreach(drawing =>
                            {
                                var sdrawing = (SDrawing)drawing;
                                if (sdrawing.GetIsLock())
                                    return false;
                                Global.Canvas.TranslateInfo.AddOrigin(sdrawing, sdrawing.KeyPoint, sdrawing.Radian, sdrawing.Size, sdrawing.KeyInfo);
                                return false;
                            });
                        }
                    }
                }
            }
            // KeyEvent is raised, and every toy receives the key whether or not it was handled
            // above.
            if (KeyEvent != null)
                KeyEvent(this, e);
            foreach (var toy in AttachToys.AttachToys)
            {
                toy.OnKeyDown(e);
            }
        }
    }
}
