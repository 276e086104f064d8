/*
 * Declares the contract for an area that holds cargo: a container that is itself cargo-based and
 * disposable, with an ID, info and owner, Quanlity and Quality readings, position, radian and
 * bounds, temporary copies of position, radian and size, two Stick references, lock and overlap
 * settings, and a Clone that takes the owner for the copy. The file also declares the
 * constant-area-lock and area-UI enums and the take and place cargo event delegates.
 */
using AvalonDock.Layout;
using BradeZo.Model.Commu.Protocol;
using BradeZo.Viewer.View;
using static BradeZo.Viewer.View.SDrawing;
using System;
using System.Windows;
using static System.Collections.Specialized.BitVector32;
using static System.Net.Mime.MediaTypeNames;

namespace BradeZo.Items
{
    /// <summary>
    /// 货物放置区域接口
    /// </summary>
    public interface ICargoArea : ICargosContainer, ICargoBase, IDisposable
    {
        int ID { get; set; }
        ICargoAreaInfo Info { get; set; }
        ICargoAreaOwner Owner { get; set; }
        /// <summary>
        /// Quanlity is an int here, whereas ICargo declares its Quanlity as a double.
        /// </summary>
        int Quanlity { get; }
        double Quality { get; }
        Point PositionTemp { get; set; }
        double RadianTemp { get; set; }
        Size SizeTmp { get; set; }
        Rect Bound { get; set; }
        Point Position { get; set; }
        double Radian { get; set; }
        /// <summary>
        /// 2024.7.23 * 针对于区域的初始化、克隆情况要重新填入底盘引用
        /// </summary>
        Stick Stick { get; set; }
        /// <summary>
        /// 2024.7.23 * 也是底盘，只因为解算惯性需要先移出一份副本出来
        /// </summary>
        Stick DragStick { get; set; }
        double ChangeRadian { get; set; }
        /// <summary>
        /// The copy is attached to the owner passed in rather than to this area's Owner.
        /// </summary>
        ICargoArea Clone(ICargoAreaOwner owner);
        double LayerInfo { get; set; }
        bool NotCalcAreaLock { get; set; }
        CargoAreaConstantAreaLockEnum ConstantAreaLock { get; set; }
        bool OverlapShow { get; set; }
        object Tag { get; set; }
        bool ChildrenChanged { get; set; }
        void RefreshChildrenStatus();
        bool Web_IsChanged();
    }

    /// <summary>
    /// 固定区域锁定枚举
    /// </summary>
    public enum CargoAreaConstantAreaLockEnum
    {
        None,
        FourSide,
        TwoSide1,
        TwoSide2,
        FourPoint
    }

    /// <summary>
    /// 区域界面类型
    /// </summary>
    public enum CargoAreaUIType
    {
        Rect,
        WhiteBound,
        None
    }

    #region 事件
    /// <summary>
    /// 取货事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void CargoTakeEventHandler(object sender, CargoTakeEventArgs e);
    /// <summary>
    /// 放货事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void CargoPlaceEventHandler(object sender, CargoPlaceEventArgs e);
    #endregion
}
