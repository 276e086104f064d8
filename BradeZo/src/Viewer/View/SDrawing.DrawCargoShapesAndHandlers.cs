/*
 * Part of SDrawing: static routines paint cargo shapes onto a SkiaSharp canvas, and instance
 * members support selection, redraw and attached toys. The shapes are a box with four corner
 * squares, a rounded body with four wheels, a slatted pallet, and area outlines. Each shape
 * routine builds rectangles in view space and maps them to canvas space through DrawingAsset. It
 * then rotates the canvas about the shape's mapped center between Save and Restore. The paints are
 * shared statics whose StrokeWidth each draw call overwrites, so every stroke sets its width just
 * before it is used. The instance members draw and hit-test handlers and guide lines, decide
 * whether the object needs painting, mark it dirty, and compute and draw the bounds of attached
 * toys.
 */
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BradeZo.Model;
using BradeZo.Viewer.View.Toys;
using BradeZo.Model.Interface;
using BradeZo.Modules.Property;
using _CLI = System.Windows.Forms;

namespace BradeZo.Viewer.View
{
    public partial class SDrawing : ISDrawing
    {
        /// <summary>
        /// Fits the shape in a slot 95% of the given size, centered in it. Example: size 100x60 at
        /// (0,0) gives a 95x57 box around center (50,30), and an inner rect 91.2x54.72, which is 4%
        /// of the real size smaller in each dimension.
        /// </summary>
        public static void DrawCargoBox(SKCanvas canvas, Items.ICargosContainer container, Point position, Size size, double radian)
        {
            // Nothing is drawn for a null container. Beyond this check, the container's contents
            // do not change the shape.
            if (container == null) return;
            var para = 0.95;
            var realWidth = size.Width * para;
            var realHeight = size.Height * para;
            var center = position + new Vector(size.Width / 2, size.Height / 2);
            // This mapped center is the pivot for RotateRadians, so the whole shape spins about
            // the middle of its slot.
            var realCenter = DrawingAsset.ConvertPoint(center);
            var realPos = center - new Vector(realWidth / 2, realHeight / 2);
            var realPosX = DrawingAsset.ConvertPoint(realPos).ToPoint();
            var paraBox = 1.0;
            var boxWidth = realWidth * paraBox;
            var boxHeight = realHeight * paraBox;
            var boxRect = new Rect(center - new Vector(boxWidth / 2, boxHeight / 2), new Size(boxWidth, boxHeight));
            // All drawing uses the mapped (W) rects. The view-space rects only serve to compute
            // them.
            var boxRectW = DrawingAsset.ConvertRectToWorld(boxRect);
            var paraWidth = boxWidth - realWidth * 0.04;
            var paraHeight = boxHeight - realHeight * 0.04;
            var boxRect2 = new Rect(center - new Vector(paraWidth / 2, paraHeight / 2), new Size(paraWidth, paraHeight));
            var boxRect2W = DrawingAsset.ConvertRectToWorld(boxRect2);

            // Each corner square is 10% of the box size. Its center sits 46% of the box size from
            // the center. With a 95-wide box, the centers are ±43.7 from the middle, so each
            // square spans 38.95 to 48.45 and pokes just past the box edge at 47.5.
            var cargoObjWidth = boxWidth * 0.1;
            var cargoObjHeight = boxHeight * 0.1;
            var paraw = 0.46;
            var parah = 0.46;

            var wheel1Rect = new Rect(center - new Vector(boxWidth * paraw, boxHeight * parah) - new Vector(cargoObjWidth * 1 / 2, cargoObjHeight * 1 / 2), new Size(cargoObjWidth, cargoObjHeight)); //绘制轮子，左上
            var wheel1RectW = DrawingAsset.ConvertRectToWorld(wheel1Rect);


            var wheel2Rect = new Rect(center - new Vector(-boxWidth * paraw, boxHeight * parah) - new Vector(cargoObjWidth * 1 / 2, cargoObjHeight * 1 / 2), new Size(cargoObjWidth, cargoObjHeight)); //绘制轮子，右上
            var wheel2RectW = DrawingAsset.ConvertRectToWorld(wheel2Rect);

            var wheel3Rect = new Rect(center - new Vector(boxWidth * paraw, -boxHeight * parah) - new Vector(cargoObjWidth * 1 / 2, cargoObjHeight * 1 / 2), new Size(cargoObjWidth, cargoObjHeight)); //绘制轮子，左下
            var wheel3RectW = DrawingAsset.ConvertRectToWorld(wheel3Rect);


            var wheel4Rect = new Rect(center - new Vector(-boxWidth * paraw, -boxHeight * parah) - new Vector(cargoObjWidth * 1 / 2, cargoObjHeight * 1 / 2), new Size(cargoObjWidth, cargoObjHeight)); //绘制轮子，右下
            var wheel4RectW = DrawingAsset.ConvertRectToWorld(wheel4Rect);

            // Stroke widths are fractions of the box width, passed through ConvertWithScale. This
            // keeps outlines in proportion to the shape on the canvas.
            var strokeWidth = DrawingAsset.ConvertWithScale(boxWidth * 0.04);
            var strokeWidth2 = DrawingAsset.ConvertWithScale(boxWidth * 0.05);
            var strokeWidth3 = DrawingAsset.ConvertWithScale(boxWidth * 0.04);
            var wheelStroke = DrawingAsset.ConvertWithScale(boxWidth * 0.01);

            {
                // Save here pairs with the Restore at the end of the block. Without that pair, the
                // rotation would leak into every later drawing on the canvas.
                canvas.Save();
                canvas.RotateRadians((float)radian, realCenter.X, realCenter.Y);

                // 绘制和填充基础货物区
                var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(boxRectW.Location);
                // Fill comes before stroke so the outline is painted on top of the fill.
                canvas.DrawRect((float)pos.X, (float)pos.Y, boxRectW.Width, boxRectW.Height, CargoBoxFillPaint);
                // The stroke paint is a shared static. Its width is set right before use because
                // another routine may have left a different width on it.
                CargoBoxStrokePaint.StrokeWidth = strokeWidth;
                canvas.DrawRect((float)pos.X, (float)pos.Y, boxRectW.Width, boxRectW.Height, CargoBoxStrokePaint);

                pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(boxRect2W.Location);
                // The inner rect is drawn over the outer one, so only a band about 2% wide of the
                // outer fill stays visible around it.
                canvas.DrawRect((float)pos.X, (float)pos.Y, boxRect2W.Width, boxRect2W.Height, CargoBoxFill2Paint);
                CargoBoxStroke2Paint.StrokeWidth = strokeWidth3;
                canvas.DrawRect((float)pos.X, (float)pos.Y, boxRect2W.Width, boxRect2W.Height, CargoBoxStroke2Paint);

                // 绘制左上轮子
                pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(wheel1RectW.Location);
                // The corner squares are drawn after the box, so they cover the box outline where
                // they overlap it.
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel1RectW.Width, wheel1RectW.Height, CargoBoxWheelFillPaint);
                CargoBoxWheelStrokePaint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel1RectW.Width, wheel1RectW.Height, CargoBoxWheelStrokePaint);

                // 绘制右上轮子
                pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(wheel2RectW.Location);
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel2RectW.Width, wheel2RectW.Height, CargoBoxWheelFillPaint);
                CargoBoxWheelStrokePaint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel2RectW.Width, wheel2RectW.Height, CargoBoxWheelStrokePaint);

                // 绘制左下轮子
                pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(wheel3RectW.Location);
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel3RectW.Width, wheel3RectW.Height, CargoBoxWheelFillPaint);
                CargoBoxWheelStrokePaint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel3RectW.Width, wheel3RectW.Height, CargoBoxWheelStrokePaint);

                // 绘制右下轮子
                pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(wheel4RectW.Location);
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel4RectW.Width, wheel4RectW.Height, CargoBoxWheelFillPaint);
                CargoBoxWheelStrokePaint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel4RectW.Width, wheel4RectW.Height, CargoBoxWheelStrokePaint);
                canvas.Restore();
            }
        }
        /// <summary>
        /// Draws a rounded body with four wheels under the same rotation scheme as DrawCargoBox.
        /// The wheels are painted first, so the body covers their inner parts.
        /// </summary>
        public static void DrawCargoCar(SKCanvas canvas, Items.ICargosContainer container, Point position, Size size, double radian)
        {
            if (container == null) return;
            var para = 0.95;
            var realWidth = size.Width * para;
            // Both real dimensions come from size.Width, so the proportions follow the width
            // alone. size.Height only shifts the center.
            var realHeight = size.Width * para;
            var center = position + new Vector(size.Width / 2, size.Height / 2);
            var realCenter = DrawingAsset.ConvertPoint(center);
            var realPos = center - new Vector(realWidth / 2, realHeight / 2);
            var realPosX = DrawingAsset.ConvertPoint(realPos).ToPoint();

            var boxWidth = realWidth;
            // Example: width 100 gives real 95x95, a body of 95x80.75, and an inner rect of
            // 80.75x64.6.
            var boxHeight = realHeight * 0.85;
            var boxRect = new Rect(center - new Vector(boxWidth / 2, boxHeight / 2), new Size(boxWidth, boxHeight));
            var boxRectW = DrawingAsset.ConvertRectToWorld(boxRect);
            var paraWidth = boxWidth * 0.85;
            var paraHeight = boxHeight * 0.8;
            var boxRect2 = new Rect(center - new Vector(paraWidth / 2, paraHeight / 2), new Size(paraWidth, paraHeight));
            var boxRect2W = DrawingAsset.ConvertRectToWorld(boxRect2);

            var paraw = 0.37;
            var parah = 0.46;
            // Wheels are 20% of the body width and 10% of the real height. Their centers sit ±37%
            // horizontally and ±46% vertically. At width 100, that is a 19x9.5 wheel centered at
            // (±35.15, ±43.7). Each wheel spans 38.95 to 48.45 vertically, so most of it lies
            // outside the body's half-height of 40.375.
            var cargoObjWidth = boxWidth * 0.2;
            var cargoObjHeight = realHeight * 0.1;
            var wheel1Rect = new Rect(center - new Vector(realWidth * paraw, realHeight * parah) - new Vector(cargoObjWidth * 1 / 2, cargoObjHeight * 1 / 2), new Size(cargoObjWidth, cargoObjHeight)); //绘制轮子，左上
            var wheel1RectW = DrawingAsset.ConvertRectToWorld(wheel1Rect);
            var wheel2Rect = new Rect(center - new Vector(-realWidth * paraw, realHeight * parah) - new Vector(cargoObjWidth * 1 / 2, cargoObjHeight * 1 / 2), new Size(cargoObjWidth, cargoObjHeight)); //绘制轮子，右上
            var wheel2RectW = DrawingAsset.ConvertRectToWorld(wheel2Rect);
            var wheel3Rect = new Rect(center - new Vector(realWidth * paraw, -realHeight * parah) - new Vector(cargoObjWidth * 1 / 2, cargoObjHeight * 1 / 2), new Size(cargoObjWidth, cargoObjHeight)); //绘制轮子，左下
            var wheel3RectW = DrawingAsset.ConvertRectToWorld(wheel3Rect);
            var wheel4Rect = new Rect(center - new Vector(-realWidth * paraw, -realHeight * parah) - new Vector(cargoObjWidth * 1 / 2, cargoObjHeight * 1 / 2), new Size(cargoObjWidth, cargoObjHeight)); //绘制轮子，右下
            var wheel4RectW = DrawingAsset.ConvertRectToWorld(wheel4Rect);

            // strokeWidth2 is used below as the corner radius of the rounded body, not as a line
            // width.
            var strokeWidth = DrawingAsset.ConvertWithScale(boxWidth * 0.05);
            var strokeWidth2 = DrawingAsset.ConvertWithScale(boxWidth * 0.05);
            var wheelStroke = DrawingAsset.ConvertWithScale(boxWidth * 0.015);

            // The rotation is applied once for all of the body and wheel drawing below, and it is
            // undone by the final Restore.
            canvas.Save();
            canvas.RotateRadians((float)radian, realCenter.X, realCenter.Y);

            // 绘制左上轮子
            {
                var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(wheel1RectW.Location);
                // Wheels are drawn before the body. The body's fill then hides the inner part of
                // each wheel, leaving only the parts outside the body visible.
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel1RectW.Width, wheel1RectW.Height, CargoCarWheelFillPaint);
                CargoCarWheelStrokePaint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel1RectW.Width, wheel1RectW.Height, CargoCarWheelStrokePaint);
            }

            // 绘制右上轮子
            {
                var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(wheel2RectW.Location);
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel2RectW.Width, wheel2RectW.Height, CargoCarWheelFillPaint);
                CargoCarWheelStrokePaint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel2RectW.Width, wheel2RectW.Height, CargoCarWheelStrokePaint);
            }

            // 绘制左下轮子
            {
                var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(wheel3RectW.Location);
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel3RectW.Width, wheel3RectW.Height, CargoCarWheelFillPaint);
                CargoCarWheelStrokePaint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel3RectW.Width, wheel3RectW.Height, CargoCarWheelStrokePaint);
            }

            // 绘制右下轮子
            {
                var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(wheel4RectW.Location);
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel4RectW.Width, wheel4RectW.Height, CargoCarWheelFillPaint);
                CargoCarWheelStrokePaint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, wheel4RectW.Width, wheel4RectW.Height, CargoCarWheelStrokePaint);
            }

            // 绘制和填充基础货物区
            {
                var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(boxRectW.Location);
                // The corner radius is 5% of the body width, converted to canvas scale, for both
                // the x and y radii.
                canvas.DrawRoundRect((float)pos.X, (float)pos.Y, boxRectW.Width, boxRectW.Height, strokeWidth2, strokeWidth2, CargoCarFillPaint);
                CargoCarStrokePaint.StrokeWidth = strokeWidth;
                canvas.DrawRoundRect((float)pos.X, (float)pos.Y, boxRectW.Width, boxRectW.Height, strokeWidth2, strokeWidth2, CargoCarStrokePaint);

                pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(boxRect2W.Location);
                canvas.DrawRect((float)pos.X, (float)pos.Y, boxRect2W.Width, boxRect2W.Height, CargoCarFill2Paint);
                // The inner rect's outline uses the thin wheel stroke, while the body's outline
                // uses the thicker strokeWidth.
                CargoCarStroke2Paint.StrokeWidth = wheelStroke;
                canvas.DrawRect((float)pos.X, (float)pos.Y, boxRect2W.Width, boxRect2W.Height, CargoCarStroke2Paint);
            }
            canvas.Restore();
        }
        /// <summary>
        /// Draws a pallet as a grid of slats. There are three vertical base slats and five
        /// horizontal stack slats, all under one rotation about the mapped center.
        /// </summary>
        public static void DrawPallet(SKCanvas canvas, Items.ICargosContainer container, Point position, Size size, double radian)
        {
            if (container == null) return;
            var para = 0.95;
            var realWidth = size.Width * para;
            // As in DrawCargoCar, both real dimensions come from size.Width.
            var realHeight = size.Width * para;
            var center = position + new Vector(size.Width / 2, size.Height / 2);
            var realCenter = DrawingAsset.ConvertPoint(center);
            var realPos = center - new Vector(realWidth / 2, realHeight / 2);
            var realPosX = DrawingAsset.ConvertPoint(realPos).ToPoint();

            // Each slat is one eighth of the real size thick. Vertical slats run the full real
            // height, and horizontal slats run the full real width.
            var baseLineWidth = realWidth / 8;
            var baseLineHeight = realHeight;
            var stackHeight = realHeight / 8;
            var stackWidth = realWidth;
            // The vertical slats sit at the center and at ±w. The horizontal slats sit at 0, ±h
            // and ±2h. Example: width 100 gives real 95, slat 11.875, w 41.325 and h 20.9. The
            // outer vertical slats then reach 47.26 from the center, just inside the 47.5
            // half-size.
            var w = realWidth * 0.435;
            var h = realWidth * 0.22;

            var baseLine1Rect = new Rect(center - new Vector(baseLineWidth / 2, baseLineHeight / 2), new Size(baseLineWidth, baseLineHeight)); //绘制垂直的线作为基底
            var baseLine1RectW = DrawingAsset.ConvertRectToWorld(baseLine1Rect);
            var baseLine2Rect = new Rect(center - new Vector(baseLineWidth / 2 + w, baseLineHeight / 2), new Size(baseLineWidth, baseLineHeight)); //绘制垂直的线作为基底
            var baseLine2RectW = DrawingAsset.ConvertRectToWorld(baseLine2Rect);
            var baseLine3Rect = new Rect(center - new Vector(baseLineWidth / 2 - w, baseLineHeight / 2), new Size(baseLineWidth, baseLineHeight)); //绘制垂直的线作为基底
            var baseLine3RectW = DrawingAsset.ConvertRectToWorld(baseLine3Rect);
            var stackLine1Rect = new Rect(center - new Vector(stackWidth / 2, stackHeight / 2), new Size(stackWidth, stackHeight)); //绘制叠加的横线
            var stackLine1RectW = DrawingAsset.ConvertRectToWorld(stackLine1Rect);
            // The y offsets follow the same sign rule as the vertical slats: adding h moves the
            // slat up by h in view coordinates, and subtracting h moves it down.
            var stackLine2Rect = new Rect(center - new Vector(stackWidth / 2, stackHeight / 2 + h), new Size(stackWidth, stackHeight)); //绘制叠加的横线
            var stackLine2RectW = DrawingAsset.ConvertRectToWorld(stackLine2Rect);
            var stackLine3Rect = new Rect(center - new Vector(stackWidth / 2, stackHeight / 2 - h), new Size(stackWidth, stackHeight)); //绘制叠加的横线
            var stackLine3RectW = DrawingAsset.ConvertRectToWorld(stackLine3Rect);
            var stackLine4Rect = new Rect(center - new Vector(stackWidth / 2, stackHeight / 2 + h * 2), new Size(stackWidth, stackHeight)); //绘制叠加的横线
            var stackLine4RectW = DrawingAsset.ConvertRectToWorld(stackLine4Rect);
            var stackLine5Rect = new Rect(center - new Vector(stackWidth / 2, stackHeight / 2 - h * 2), new Size(stackWidth, stackHeight)); //绘制叠加的横线
            var stackLine5RectW = DrawingAsset.ConvertRectToWorld(stackLine5Rect);

            // The outline width is a fixed one unit passed through ConvertWithScale, not a
            // fraction of the pallet size.
            var strokeWidth2 = DrawingAsset.ConvertWithScale(1);

            {
                canvas.Save();
                canvas.RotateRadians((float)radian, realCenter.X, realCenter.Y);
                #region 绘制和填充基础货物区
                {
                    // The vertical slats are painted first. The horizontal slats after them lie on
                    // top where the two sets cross.
                    var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(baseLine1RectW.Location);
                    canvas.DrawRect((float)pos.X, (float)pos.Y, baseLine1RectW.Width, baseLine1RectW.Height, CargoFill6Paint);
                    CargoStroke2Paint.StrokeWidth = strokeWidth2;
                    canvas.DrawRect((float)pos.X, (float)pos.Y, baseLine1RectW.Width, baseLine1RectW.Height, CargoStroke2Paint);
                }
                {
                    var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(baseLine2RectW.Location);
                    canvas.DrawRect((float)pos.X, (float)pos.Y, baseLine2RectW.Width, baseLine2RectW.Height, CargoFill6Paint);
                    CargoStroke2Paint.StrokeWidth = strokeWidth2;
                    canvas.DrawRect((float)pos.X, (float)pos.Y, baseLine2RectW.Width, baseLine2RectW.Height, CargoStroke2Paint);
                }
                {
                    var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(baseLine3RectW.Location);
                    canvas.DrawRect((float)pos.X, (float)pos.Y, baseLine3RectW.Width, baseLine3RectW.Height, CargoFill6Paint);
                    CargoStroke2Paint.StrokeWidth = strokeWidth2;
                    canvas.DrawRect((float)pos.X, (float)pos.Y, baseLine3RectW.Width, baseLine3RectW.Height, CargoStroke2Paint);
                }
                {
                    // The horizontal slats use a different fill paint (CargoFill7Paint) from the
                    // vertical ones but share the same outline paint.
                    var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(stackLine1RectW.Location);
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine1RectW.Width, stackLine1RectW.Height, CargoFill7Paint);
                    CargoStroke2Paint.StrokeWidth = strokeWidth2;
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine1RectW.Width, stackLine1RectW.Height, CargoStroke2Paint);
                }
                {
                    var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(stackLine2RectW.Location);
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine2RectW.Width, stackLine2RectW.Height, CargoFill7Paint);
                    CargoStroke2Paint.StrokeWidth = strokeWidth2;
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine2RectW.Width, stackLine2RectW.Height, CargoStroke2Paint);
                }
                {
                    var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(stackLine3RectW.Location);
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine3RectW.Width, stackLine3RectW.Height, CargoFill7Paint);
                    CargoStroke2Paint.StrokeWidth = strokeWidth2;
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine3RectW.Width, stackLine3RectW.Height, CargoStroke2Paint);
                }
                {
                    var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(stackLine4RectW.Location);
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine4RectW.Width, stackLine4RectW.Height, CargoFill7Paint);
                    CargoStroke2Paint.StrokeWidth = strokeWidth2;
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine4RectW.Width, stackLine4RectW.Height, CargoStroke2Paint);
                }
                {
                    var pos = SkiaSharp.Views.WPF.WPFExtensions.ToPoint(stackLine5RectW.Location);
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine5RectW.Width, stackLine5RectW.Height, CargoFill7Paint);
                    CargoStroke2Paint.StrokeWidth = strokeWidth2;
                    canvas.DrawRect((float)pos.X, (float)pos.Y, stackLine5RectW.Width, stackLine5RectW.Height, CargoStroke2Paint);
                }
                #endregion
                canvas.Restore();
            }
        }

        /// <summary>
        /// 绘制Area，有四种UIType，分别为None, Rect,RoundRect,WhiteBound区服类型
        /// </summary>
        /// <param name="canvas">画布</param>
        /// <param name="area">仓储分区</param>
        /// <param name="pos">位置</param>
        /// <param name="width">分区宽度</param>
        /// <param name="height">分区高度</param>
        public static void DrawCargoArea(SKCanvas canvas, Items.ICargoArea area, Point pos, double width, double height)
        {
            // area must be non-null, since its Info is read with no check. Only WhiteBound and
            // Rect produce output. Every other UIType falls through without drawing.
            if (area.Info.UIType == BradeZo.Items.CargoAreaUIType.None)
            {
                return;
            }
            else if (area.Info.UIType == BradeZo.Items.CargoAreaUIType.WhiteBound)
            {
                // The arm length of each corner bracket is a quarter of the width, used for both
                // horizontal and vertical arms. Example: width 200 and height 80 give arms of 50,
                // so the vertical arms cover 50 of the 80 height.
                var val = width / 4;
                whiteBoundPaint.StrokeWidth = DrawingAsset.ConvertWithScale(2);
                // Every MoveTo starts a new subpath, so the path holds eight separate segments and
                // is stroked in one DrawPath call. The using block disposes the native path
                // afterwards.
                using (var p3 = new SKPath())
                {
                    // Top-left corner: one arm to the right and one arm down from pos.
                    p3.MoveTo(DrawingAsset.ConvertPoint(pos)); p3.LineTo(DrawingAsset.ConvertPoint(pos + new Vector(val, 0)));
                    p3.MoveTo(DrawingAsset.ConvertPoint(pos)); p3.LineTo(DrawingAsset.ConvertPoint(pos + new Vector(0, val)));

                    // Top-right corner: arms run left and down from (width, 0).
                    p3.MoveTo(DrawingAsset.ConvertPoint(pos + new Vector(width, 0))); p3.LineTo(DrawingAsset.ConvertPoint(pos + new Vector(width - val, 0)));
                    p3.MoveTo(DrawingAsset.ConvertPoint(pos + new Vector(width, 0))); p3.LineTo(DrawingAsset.ConvertPoint(pos + new Vector(width, val)));

                    // Bottom-left corner: arms run right and up from (0, height).
                    p3.MoveTo(DrawingAsset.ConvertPoint(pos + new Vector(0, height))); p3.LineTo(DrawingAsset.ConvertPoint(pos + new Vector(val, height)));
                    p3.MoveTo(DrawingAsset.ConvertPoint(pos + new Vector(0, height))); p3.LineTo(DrawingAsset.ConvertPoint(pos + new Vector(0, height - val)));

                    // Bottom-right corner: arms run left and up from (width, height).
                    p3.MoveTo(DrawingAsset.ConvertPoint(pos + new Vector(width, height))); p3.LineTo(DrawingAsset.ConvertPoint(pos + new Vector(width - val, height)));
                    p3.MoveTo(DrawingAsset.ConvertPoint(pos + new Vector(width, height))); p3.LineTo(DrawingAsset.ConvertPoint(pos + new Vector(width, height - val)));
                    canvas.DrawPath(p3, whiteBoundPaint);
                }

            }
            else if (area.Info.UIType == BradeZo.Items.CargoAreaUIType.Rect)
            {
                // 绘制分区
                CargoAreaFill.Color = AreaFill.ToSKColor();
                // Colors are copied from AreaFill and AreaStroke on every call, so a change to
                // those values shows on the next draw.
                CargoAreaStroke.Color = AreaStroke.ToSKColor();
                CargoAreaStroke.StrokeWidth = DrawingAsset.ConvertWithScale(1);

                // 屏幕坐标转换为世界坐标
                var rectPos = DrawingAsset.ConvertPoint(pos).ToPoint(); //左上角
                // The position goes through ConvertPoint, while the sizes go through
                // ConvertWithScale, because a size is a length and has no origin to map.
                var rectWidth = DrawingAsset.ConvertWithScale(width);
                var rectHeight = DrawingAsset.ConvertWithScale(height);

                canvas.DrawRect((float)rectPos.X, (float)rectPos.Y, rectWidth, rectHeight, CargoAreaFill);
                // Fill then stroke, both on the same unrotated rectangle, so the outline lies over
                // the fill edge.
                canvas.DrawRect((float)rectPos.X, (float)rectPos.Y, rectWidth, rectHeight, CargoAreaStroke);
            }
        }

        public void DrawHandler(SKCanvas canvas)
        {
            // Handlers are drawn only for a single selection. With multi-select on, or when the
            // object is not selected, nothing is drawn.
            if (IsSelectted) if (!BradeZo.Model.Global.Instance.IsMultiSelect)
                {
                    Handlers.Foreach(handler =>
                    {
                        // Size handlers are hidden while LockSize is set, and disabled handlers
                        // are never drawn. The callback returns false in every case.
                        if (LockSize && handler.Type == HandlerTypeEnum.Size) return false;
                        if (!handler.Enable) return false;
                        DrawingAsset.DrawHandler(handler, canvas, true);

                        return false;
                    });
                }
        }
        public void DrawGuideLine(SKCanvas canvas)
        {
            // && binds tighter than ||. Guide lines therefore show either for a single selection
            // or at any time while IsDrawing is set, whatever the selection state.
            if (IsSelectted && !BradeZo.Model.Global.Instance.IsMultiSelect || IsDrawing)
            {
                GuideLines.Foreach(guideLine =>
                {
                    DrawingAsset.DrawGuideLine(guideLine, canvas);
                    return false;
                });
            }
        }
        public Handler HandlerHitTest(Point p)
        {
            // An empty handler list returns null without iterating.
            if (Handlers.Count == 0) return null;
            Handler hit = null;
            Handlers.Foreach(handler =>
            {
                // Locked size handlers cannot be hit. Unlike DrawHandler, this test does not skip
                // disabled handlers.
                if (LockSize && handler.Type == HandlerTypeEnum.Size) return false;

                // The distance in view units is multiplied by the zoom factor to get a
                // screen-scale distance. That distance is compared with the value NormalizeValue
                // derives from HandlerSize with the bounds 8 and 30.
                var dist = Modules.Algorithm.GeometryHelper.Dist(p, handler.Position);
                dist *= BradeZo.Model.Global.Canvas.ZoomFactor_Fast;

                if (dist < BradeZo.Viewer.View.DrawingAsset.NormalizeValue(
                    BradeZo.Model.Global.HandlerSize, 8, 30))
                {
                    // The callback returns true only on a hit. hit holds the handler matched.
                    hit = handler;
                    return true;
                }
                return false;
            });

            return hit;
        }
        //==============================================Implement ISDrawing================================================
        #region Implement ISDgrawing
        public bool ShowDetect(Rect viewport)
        {
            if (Animating) return true; // 动画中的东西必须要立即刷新, 否则动画会丢帧
            // Outside of animation, the object is drawn only when its RealDrawBound overlaps the
            // viewport. Touching or any overlap counts.
            if (RealDrawBound.IntersectsWith(viewport)) return true;
            return false;
        }

        public virtual bool DontDrawInMiddleCanvas()
        {
            // !(!isSelectted && !IsDrawing) equals isSelectted || IsDrawing. So selected,
            // in-progress or grouped objects are kept off the middle canvas, as are animating ones
            // and those needing the property display.
            if (!(!isSelectted && !IsDrawing) || IsInGroup) return true;
            if (sdrawingAnimating) return true;
            if (NeedDrawGPropertyShowInMaps) return true;
            return false;
        }

        public bool Invalidate()
        {
            // The bound is recomputed at once, so callers see the new bound as soon as this
            // returns. The result is always true.
            IsDirty = true;
            CalcBound();
            // 取消可能正在等待的刷新请求(否则就会刷新两次了)
            NeedInvalidate = false;
            return true;
        }

        public bool SafeInvalidate()
        {
            // Only raises the flag and defers the work. A later Invalidate clears the flag again.
            // The result is always true.
            NeedInvalidate = true;
            return true;
        }

        public void SafeRun(Action func, bool printException = false)
        {
            // No exception ever leaves this method. Failures are swallowed and traced only when
            // printException is true.
            try
            {
                func();
            }
            catch (Exception err)
            {
                if (printException) PublicAPI.Tools.trace(err.Message + "\r\n" + err.StackTrace, 0);
            }
        }

        public bool GetIsLock()
        {
            // A MoveToolView instance is never reported as locked, whatever its layer or editing
            // state.
            if (GetType() == typeof(BradeZo.Viewer.View.Controls.MoveToolView)) return false;
            // Otherwise the object counts as locked if its layer is locked, if it is locked
            // itself, or if editing is off. Without a layer, only its own lock and the editing
            // flag count.
            return Layer != null ? Layer.IsLock || IsLock || Global.Instance.Editing == false : IsLock || Global.Instance.Editing == false;
        }

        public bool GetVisible()
        {
            // Without a layer the object is reported invisible. With a layer, both the layer and
            // the object must be visible.
            if (Layer == null) return false;
            return Layer != null ? Layer.Visible && Visible : Visible;
        }

        public void CalcBoundToys()
        {
            // The previous toy bound is kept before recomputing. BoundToys is the union of the old
            // and new bounds, so it covers both where the toys were and where they are now.
            toysBoundPrev = toysBound;
            // boundTmps is a reused list, cleared first so bounds from the previous call are not
            // combined again.
            boundTmps.Clear();

            foreach (var toy in AttachToys.AttachToys)
            {
                // Each toy recomputes its own bound before the bound is read, so the union uses
                // fresh values.
                toy.CalcBound();
                boundTmps.Add(toy.Bound);
            }

            toysBound = BradeZo.Modules.Algorithm.GeometryHelper.CombineRect(boundTmps);
            BoundToys = BradeZo.Modules.Algorithm.GeometryHelper.CombineRect(new List<Rect>() { toysBoundPrev, toysBound });
        }

        public void DrawToys(SKCanvas canvas, DrawingFromEnum from)
        {
            // Each attached toy draws itself in list order onto the same canvas, receiving the
            // same from value. Later toys paint over earlier ones.
            if (AttachToys.AttachToys.Count > 0)
            {
                foreach (var toy in AttachToys.AttachToys)
                {
                    toy.Draw(canvas, from);
                }
            }
        }
        #endregion
    }
}
