/*
 * A drag handle on an editable shape. It has an owner, current and previous positions, a caught
 * flag, and a kind that sets how dragging affects the owner. It also holds point handlers for
 * polygons.
 */
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;

namespace BradeZo.Viewer.View
{
    public interface IHandler : ISpecialPoint
    {
        string Name { get; set; }
        IHandlerOwner Parent { get; set; }
        Point Position { get; set; }
        bool Catch { get; set; }
        Point PrevPosition { get; set; }
        HandlerTypeEnum Type { get; set; } //处理方式
        IList<PolygonView.PointHandler> PointHandlers { get; set; }
    }

    public enum HandlerTypeEnum
    {
        Center,//中心移动
        Size,//等比例缩放
        P1,//左上
        P2,//右下
        C1,//圆点1
        C2,//圆点2
        Rotate,//旋转
        Point,//点
        ArcCenter,//弧线中心点
        RadiusPoint,//弧线半径点
        RotationAndRect,//旋转并缩放
    }
}
