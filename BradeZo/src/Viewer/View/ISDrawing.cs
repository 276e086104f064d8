using System;
using System.Collections.Generic;
using System.Windows;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Model.Navigation;
using SkiaSharp;
using static BradeZo.Model.Navigation.RouteHelper;
using static BradeZo.Modules.RegisterDir.ArrayBindingWin;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// Anything the canvas can select: map drawings and the global helper views (rulers, borders,
    /// cut lines).
    /// </summary>
    public interface ISelectionDrawing
    {
        bool IsSelectted { get; set; }
    }

    /// <summary>
    /// A drawing on the map, as items, layers, the selection and the canvas see it. SDrawing is
    /// the one implementation; every map view derives from it.
    /// </summary>
    public interface ISDrawing : IRenderThing, ISelectionDrawing, IHandlerOwner, IMapUnit, System.ComponentModel.INotifyPropertyChanged
    {
        new bool IsSelectted { get; set; }
        Guid ID { get; set; }
        string TempleteName { get; set; }
        Item Model { get; set; }
        Layer Layer { get; set; }
        string LayerName { get; set; }
        SGroupView GroupParent { get; set; }
        Point Position { get; set; }
        Point KeyPoint { get; }
        object KeyInfo { get; }
        double Radian { get; set; }
        double? OriginWidth { get; set; }
        double? OriginHeight { get; set; }
        int InnerDepth { get; set; }
        int HitTestEnable { get; set; }
        bool IsLock { get; set; }
        bool DeleteFlag { get; set; }
        bool DontSave { get; set; }
        bool DontAnalysis { get; set; }
        bool ForceCalcAreaLocks { get; set; }
        bool NotShowAreaLock { get; set; }
        bool NeedInvalidate { get; set; }
        bool ManualMove { get; set; }
        bool FocusView { get; set; }
        bool MultiSelectable { get; set; }
        bool Animating { get; }
        Point? TargetAnimatePostion { get; set; }
        ArrayInfo BelongArrayInfo { get; set; }
        Guid BelongArrayInfoID { get; set; }
        ArrayInfoRoleEnum ArrayInfoRole { get; set; }
        SmartArray<(string, object, Type)?> GPropertyShowInMaps { get; set; }
        GPropertyInMapInfo GPropertyInMapInfo { get; set; }
        bool IsDash { get; set; }
        bool SpecialColorFlag { get; set; }
        System.Windows.Media.Color SpecialColor { get; set; }
        bool SpecialStrokeWidthFlag { get; set; }
        float SpecialStrokeWidth { get; set; }
        int DrawingStep { get; set; }
        int ParaStep { get; set; }
        BradeZo.Viewer.View.Toys.AttachToyCollection AttachToys { get; set; }
        bool IsInWarehouse { get; set; }
        string WareHouseFloorNumber { get; set; }
        Rect NormalAreaLocksBound { get; set; }
        SmartArray<IAreaLock> NormalAreaLocks { get; set; }

        event SDrawing.LocationEventHandler LocationEvent;

        ISDrawing Create(Point p, bool isDrawing = true);
        ISDrawing Drawing(Point p);
        bool NextStep(Point p);
        void ParaAction(string input);
        void Delete(bool force = false);
        ISDrawing Clone(INetwork _network = null);
        void Loaded();
        bool SafeInvalidate();
        bool GetIsLock();
        bool GetVisible();
        bool ShowDetect(Rect viewport);
        Point GetViewPosition();
        void Move(Point pos, bool manualMove = false, double ignoreValue = -1);
        void Resize(Size size, bool manualMove = false);
        void Rotate(double radian, bool manualMove = false);
        void MultiMove(Point center, Vector vector);
        void MultiResize(Point center, double xscale, double yscale);
        void MultiRotate(Point center, double radian);
        void PositionChanged();
        void CalcAreaLocks();
        void SetKeyInfo(object keyInfoPrev);
        bool KeyInfoChanged(object keyInfo);
        void AnimateMove((Point, Point?, double?, double) target);
        void AnimateDraw(SKCanvas canvas);
        void StopAnimate();
        string ConvertAnimateFrames();
        void AttachToyAnimation();
        void OnMouseLeave(Point p, System.Windows.Input.MouseEventArgs e);
        Newtonsoft.Json.Linq.JObject Serialize();
        void Reparse();
    }

    /// <summary>
    /// A drawing that groups other drawings (SGroupView).
    /// </summary>
    public interface ISGroupView : ISDrawing
    {
        /// <summary>The group's name; API.GetGroup finds groups by it.</summary>
        string Name { get; set; }
        /// <summary>The drawings the group holds.</summary>
        Global.SafeList<ISDrawing> Drawings { get; set; }
        /// <summary>Aliases of the grouped items' properties.</summary>
        BradeZo.Dispatch.PPT.EditableInfoType ItemsAlias { get; set; }
        /// <summary>Name of the template the group was made from, if any.</summary>
        string FromTempleteName { get; set; }
        Templete FromTemplete { get; set; }
        void DrawingsAdd(List<ISDrawing> drawings);
        Global.SafeList<ISDrawing> Break();
        void DeleteSelf();
    }

    /// <summary>
    /// A drawing that follows a path with its start or end handle (vehicles, pictures, point
    /// clouds): dragging that handle near a path snaps it onto the path.
    /// </summary>
    public interface IPathUser
    {
    }
}
