using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// Bits of SDrawing.HitTestEnable. A drawing answers hit tests only while no bit is set.
    /// </summary>
    [Flags]
    public enum SCollectionHitTest
    {
        Nothing = 0,
        /// <summary>Hidden by a filter (e.g. the station type), so it cannot be picked.</summary>
        NoHit = 0b_0001,
    }

    /// <summary>
    /// HitTestEnable values compared as ints.
    /// </summary>
    public static class HitTestState
    {
        public const int Nothing = (int)SCollectionHitTest.Nothing;
    }

    /// <summary>
    /// The drawing's core state: property and mouse events, the special colours and their
    /// fallbacks to the layer, the creation steps the canvas drives (Create, Drawing, NextStep,
    /// ParaAction) and deletion.
    /// </summary>
    public partial class SDrawing
    {
        const double HALF_PI = Math.PI / 2;

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event LocationEventHandler LocationEvent;
        public event VisibleChangedEventHandler VisibleChanged;
        public event SelectChangedEventHandler SelectChangedEvent;
        public event MouseEventHandler MouseUpEvent;
        public event MouseEventHandler MouseDownEvent;
        public event MouseEventHandler MouseMoveEvent;
        public event KeyEventHandler KeyEvent;
        #endregion

        #region Special colours, width and depth
        private double? duf = null;
        private double? dug = null;

        [Copiable(true, false)]
        public bool SpecialColorFlag { get; set; } = false;

        [Copiable(true, false)]
        public Color SpecialColor
        {
            get => specialColor;
            set
            {
                specialColor = value;
                SSpecialColor = value.ToSKColor();
            }
        }

        [Copiable(true, false)]
        public bool SpecialFillColorFlag { get; set; } = false;

        [Copiable(true, false)]
        public Color SpecialFillColor
        {
            get => specialFillColor;
            set
            {
                specialFillColor = value;
                SSpecialFillColor = value.ToSKColor();
            }
        }

        [Copiable(true, false)]
        public bool SpecialStrokeWidthFlag { get; set; } = false;

        /// <summary>A fixed depth that overrides the layer depth (tools draw above everything).</summary>
        public virtual int? SpecialDepth
        {
            get => specialDepth;
            set => specialDepth = value;
        }

        /// <summary>The outline colour: the special colour when set, else the layer's.</summary>
        public virtual SKColor GetStrokeColor()
        {
            if (SpecialColorFlag)
                return SSpecialColor;
            return Layer?.SColor ?? DefaultSSpecialColor;
        }

        /// <summary>The fill colour: the special fill when set, else the layer's.</summary>
        public virtual SKColor GetFillColor()
        {
            if (SpecialFillColorFlag)
                return SSpecialFillColor;
            return Layer?.SFillColor ?? DefaultSSpecialFillColor;
        }

        /// <summary>The outline width in map units: the special width when set, else the layer's.</summary>
        public virtual float GetStrokeWidth()
        {
            if (SpecialStrokeWidthFlag)
                return SpecialStrokeWidth;
            return Layer?.StrokeWidth ?? 1f;
        }
        #endregion

        /// <summary>Length along a path (map units); paths compute it in CalcBound.</summary>
        public virtual double PathLength
        {
            get => pathLength;
            set => pathLength = value;
        }

        public virtual Point GetViewPosition() => KeyPoint;

        #region Creation on the canvas
        /// <summary>The click count of the creation: 1 after Create, then one more per NextStep.</summary>
        public int DrawingStep { get; set; } = 0;

        /// <summary>The typed parameter of the current step (ParaCreations[DrawingStep, ParaStep]).</summary>
        public int ParaStep { get; set; } = 0;

        /// <summary>
        /// First click of a creation: the drawing enters drawing mode and its item goes on the map
        /// (the network of the vehicle map being edited, else the current one).
        /// </summary>
        public virtual ISDrawing Create(Point p, bool isDrawing = true)
        {
            IsDrawing = isDrawing;
            DrawingStep = 1;
            ParaStep = 0;
            if (Model != null && Model.Network == null)
                Global.Instance.AddItems(Model, null, Global.Instance.AgvMapEditorObjectNetWork);
            return this;
        }

        /// <summary>The preview while the pointer moves during a creation; shapes follow the pointer in their override.</summary>
        public virtual ISDrawing Drawing(Point p)
        {
            return this;
        }

        /// <summary>A further click of a creation; true once the shape is complete.</summary>
        public virtual bool NextStep(Point p)
        {
            DrawingStep++;
            ParaStep = 0;
            return false;
        }

        /// <summary>
        /// Applies a typed value to the parameter of the current step (e.g. a width), then shows
        /// the prompt of the step that follows.
        /// </summary>
        public virtual void ParaAction(string input)
        {
            var info = Global.Canvas.DrawingItemInfo;
            if (info == null)
                return;
            var para = info.ParaCreations[DrawingStep, ParaStep];
            if (para == null)
                return;
            para.Action?.Invoke(para, this, input);
            para.OldString = input;
            Global.Canvas.CanvasDrawInfoText = info.ParaCreations[DrawingStep, ParaStep]?.Description ?? para.Description;
        }
        #endregion

        /// <summary>
        /// Takes the drawing and its item off the map. A locked drawing (locked layer or editing
        /// off) stays unless force is set.
        /// </summary>
        public virtual void Delete(bool force = false)
        {
            if (DeleteFlag)
                return;
            if (!force && GetIsLock())
                return;
            IsSelectted = false;
            Global.Canvas?.ItemSelecttion.Remove(this);
            AddDirtyArea();
            DeleteFlag = true;
            Global.Instance.AreaList.GoOut(this);
            Global.Instance.SimpleSerializes.Remove(this);
            if (Model != null)
            {
                Global.Instance.DeleteItem(Model);
                Model.Delete();
            }
            Global.Instance.Invalidate();
        }

        #region Properties shown and saved for every drawing
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            var pd = collection.PropertyAdd(CoreHelper.Map("图形"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.AllMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            pd = collection.PropertyAdd<SDrawing, string>(c => c.LayerName, CoreHelper.Map("图层"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            pd.ComboListBindingAction = (item, detail) =>
            {
                if (detail != null)
                    detail.ComboList = Global.Instance.Layers.Select(x => x.Name).ToList();
            };
            pd = collection.PropertyAdd<SDrawing, bool>(c => c.Visible, CoreHelper.Map("可见"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd = collection.PropertyAdd<SDrawing, bool>(c => c.IsLock, CoreHelper.Map("锁定"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // The drawing's attached toys are edited in the config area (ToysSelecttor), as
            // PictureView's "更改图片" opens its picture selector there.
            pd = collection.PropertyAdd(CoreHelper.Map("挂件"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            pd.ButtonFunc = (obj, detail) =>
            {
                var selecttor = new ToysSelecttor
                {
                    Parent = obj as SDrawing,
                    Exit = () => Global.Canvas.PropertyMonitor_Click(null, null),
                };
                Global.Canvas.ConfigAreaShow(selecttor);
            };
            return collection.Map;
        }

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            collection.PropertyAdd<SDrawing, Guid>(c => c.ID, "ID", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, string>(c => c.LayerName, "LayerName", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, Point>(c => c.Position, "Position", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, Size>(c => c.Size, "Size", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, double>(c => c.Radian, "Radian", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, bool>(c => c.Visible, "Visible", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, bool>(c => c.IsLock, "IsLock", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, int>(c => c.InnerDepth, "InnerDepth", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, bool>(c => c.SpecialColorFlag, "SpecialColorFlag", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, Color>(c => c.SpecialColor, "SpecialColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, bool>(c => c.SpecialFillColorFlag, "SpecialFillColorFlag", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, Color>(c => c.SpecialFillColor, "SpecialFillColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, bool>(c => c.SpecialStrokeWidthFlag, "SpecialStrokeWidthFlag", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, float>(c => c.SpecialStrokeWidth, "SpecialStrokeWidth", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, string>(c => c.TempleteName, "TempleteName", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, string>(c => c.FloorNetName, "FloorNetName", SavePropertyDetail.SerializeModeEnum.FileSystem);
            collection.PropertyAdd<SDrawing, bool>(c => c.NotShowAreaLock, "NotShowAreaLock", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }
        #endregion
    }
}
