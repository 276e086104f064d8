/*
 * Draws one item's decorations and its cargo on a SkiaSharp canvas, and lays out cargo pictures
 * inside cargo areas. The instance Draw method runs a fixed layer order: array frame, toys, guide
 * line, selection border, handles, focus border, cargo info box, property panel, an overridable
 * end hook and a network mark. GetBoundGPropertyShowInMap measures the property panel and stores
 * MaxNameWidth, MaxValWidth and GPropertyShowInMapRectWidth; DrawGPropertyShowInMap reads those
 * fields, so the measuring call must run first for the panel to match its entries. The static
 * routines walk nested containers, drawing detailed or simplified icons for each one and the cargo
 * images last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using static BradeZo.Modules.RegisterDir.ArrayBindingWin;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Vector = System.Windows.Vector;
namespace BradeZo.Viewer.View
{
    public partial class SDrawing : ISDrawing
    {
        #region 货物绘制
        /// <summary>
        /// Builds one text line per child as name plus quantity and draws them in a rounded box
        /// just below SBound. The box is 8 units wide per character of the longest line and 20
        /// units tall per line, before scaling. For example, 3 children whose longest line has 12
        /// characters give a 96 by 60 box. A child that is neither a container nor a cargo reuses
        /// the previous child's name and quantity. Draw calls this only when ShowCargosChildren has
        /// items.
        /// </summary>
        public virtual void DrawCargos(SKCanvas canvas, IEnumerable<IContainerChild> children)
        {
            // The info box exists only in cargo focus mode; otherwise nothing is drawn.
            if (Global.Instance.CargoFocusMode)
            {
                string itemName = "";
                double quanlity = 0;
                List<string> textInfos = new List<string>();
                foreach (var c in children)
                {
                    if (c is Items.IContainer cont)
                    {
                        itemName = cont.Info.Name;
                        quanlity = cont.Quanlity;
                    }
                    else if (c is ICargo cargo)
                    {
                        itemName = cargo.Info.Name;
                        quanlity = cargo.Quanlity;
                    }
                    var str = $"{itemName} 数量:[ {quanlity} ]";
                    textInfos.Add(str);
                }
                // Width follows the character count of the longest line, not its measured pixel
                // width.
                var maxlen = textInfos.MaxBy(x => x.Length).Length;
                DrawingAsset.DrawRoundRect(canvas, DrawingAsset.AddOffset(this.SBound.Location, new Point(0, SBound.Height)).ToPoint(), DrawingAsset.ConvertWithScale(maxlen * 8), DrawingAsset.ConvertWithScale(textInfos.Count * 20), infoCargoColor, DrawingAsset.ConvertWithScale(1), infoCargoStroke);
                for (int i = 0; i < textInfos.Count; ++i)
                {
                    // Line i starts 4 units in from the left and i*20+8 below the box top, so each
                    // line gets its own 20-unit band.
                    DrawingAsset.DrawText(canvas, DrawingAsset.AddOffset(this.SBound.Location, new Point(DrawingAsset.ConvertWithScale(4), SBound.Height + DrawingAsset.ConvertWithScale(i * 20 + 8))).ToPoint(), textInfos[i], textCargoColor, DrawingAsset.ConvertWithScale(12), SKTextAlign.Left, "Microsoft YaHei");
                }
            }
        }

        /// <summary>
        /// Returns the same box that DrawCargos paints, but in unscaled Bound coordinates and
        /// passed through ExpandRectI with 5, so callers can get its area without drawing. Outside
        /// cargo focus mode the result is null. With 3 lines and 12 characters the rectangle starts
        /// at the bottom-left of Bound and is 96 by 60 before the expansion.
        /// </summary>
        public virtual Rect? CalcCargos(List<IContainerChild> children)
        {
            if (Global.Instance.CargoFocusMode)
            {
                string itemName = "";
                double quanlity = 0;
                List<string> textInfos = new List<string>();
                foreach (var c in children)
                {
                    if (c is Items.IContainer cont)
                    {
                        itemName = cont.Info.Name;
                        quanlity = cont.Quanlity;
                    }
                    else if (c is ICargo cargo)
                    {
                        itemName = cargo.Info.Name;
                        quanlity = cargo.Quanlity;
                    }
                    var str = $"{itemName} 数量:[ {quanlity} ]";
                    textInfos.Add(str);
                }
                var maxlen = textInfos.MaxBy(x => x.Length).Length;
                return DrawingAsset.ExpandRectI(new Rect(Bound.Location.X, Bound.Location.Y + Bound.Height, maxlen * 8, textInfos.Count * 20), 5f);
            }
            else return null;
        }
        #endregion
        #region 视口小地图绘制
        /// <summary>
        /// In cargo focus mode a focused item gets a border drawn around SBound with focusPaint.
        /// </summary>
        public virtual void DrawViewPreview(SKCanvas canvas)
        {
            if (Global.Instance.CargoFocusMode)
            {
                if (Focus)
                {
                    focusPaint.StrokeWidth = DrawingAsset.ConvertWithScale(3);
                    // The gap is 12 times the fast zoom factor, so it shrinks and grows with the
                    // view.
                    var exp = 12f * (float)Global.Canvas.ZoomFactor_Fast;
                    canvas.DrawRect(new SKRect(SBound.Left-exp, SBound.Top - exp, SBound.Right + exp, SBound.Bottom + exp), focusPaint);
                }
            }
        }

        /// <summary>
        /// Measures the property panel under the item. It starts 10 units below the item's bottom
        /// edge, is as wide as the longest name plus 30 plus the longest non-bool value, and is
        /// Count*voffset+15 tall. As a side effect it stores MaxNameWidth, MaxValWidth and
        /// GPropertyShowInMapRectWidth for DrawGPropertyShowInMap. An empty list, or any exception
        /// during measuring, returns null.
        /// </summary>
        public Rect? GetBoundGPropertyShowInMap()
        {
            try
            {
                var startPoint = Position + new Vector(0, Size.Height + 10);

                if (GPropertyShowInMaps.Count > 0)
                {
                    // The longest name is chosen by character count; ascending order plus
                    // LastOrDefault picks the longest, which is then measured.
                    string name = GPropertyShowInMaps.OrderBy(x => x?.Item1.Length).LastOrDefault()?.Item1;

                    object value;

                    // Bool values are left out because the panel draws them as circles, not text;
                    // the value with the longest string form sets the value column width.
                    var valueOrder = GPropertyShowInMaps
                        .Where(x => x?.Item2 is not bool)
                        .OrderBy(x => x?.Item2?.ToString().Length).LastOrDefault()?.Item2;

                    value = valueOrder;

                    // Measuring uses a fixed size of 13 with no zoom, so the stored widths are in
                    // model units; drawing scales them later.
                    TestFontPaint.TextSize = 13;

                    MaxNameWidth = DrawingAsset.MeasureText(TestFontPaint, name);

                    // When every value is a bool or null, 20 units are reserved for the value
                    // column.
                    if (value == null)
                        MaxValWidth = 20;
                    else
                        MaxValWidth = DrawingAsset.MeasureText(TestFontPaint, value.ToString());

                    // For example, 4 entries with a voffset of 20 give a height of 95.
                    var height = GPropertyShowInMaps.Count * voffset + 15;

                    GPropertyShowInMapRectWidth = MaxNameWidth + 30 + MaxValWidth;

                    return new Rect(startPoint, new Size(GPropertyShowInMapRectWidth, height));
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Paints the panel that GetBoundGPropertyShowInMap measured. Row centers start 10 units
        /// right and 25 units below the item's bottom edge and move down by voffset per row. Each
        /// row shows the name as a cached image, then either the value as text or a filled circle
        /// for a bool.
        /// </summary>
        public void DrawGPropertyShowInMap(SKCanvas canvas)
        {
            // The global hide switch overrides NeedDrawGPropertyShowInMaps.
            if (Global.Instance.HideGPropertyInMap)
                return;

            if (NeedDrawGPropertyShowInMaps)
            {
                var buttonOffset = new Vector(0, voffset);

                var centerStart = Position + new Vector(10, Size.Height + 25);

                var origin = Position + new Vector(0, Size.Height + 10);

                double buttonRadius = 8;

                // The width comes from the last bound measurement, so it is stale if the entries
                // changed without remeasuring.
                var width = DrawingAsset.ConvertWithScale(GPropertyShowInMapRectWidth);

                var height = GPropertyShowInMaps.Count * voffset + 15;

                DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(origin, false).ToPoint(), width, DrawingAsset.ConvertWithScale(height), RoundRectFill, DrawingAsset.ConvertWithScale(1), RoundRectStroke, DrawingAsset.ConvertWithScale(4));

                GPropertyShowInMaps.Foreach(info =>
                {
                    // Entries with no type draw nothing and return before centerStart advances, so
                    // they take no row.
                    if (info?.Item3 == null)
                    {
                        return false;
                    }

                    // The name image is looked up by the key "GName_" plus the name. The factory
                    // renders the name at size 13 on a transparent bitmap that is the text width
                    // plus 10 wide and 23 tall.
                    var img = DrawingAsset.SKImageInfo.GetSKImage("GName_" + info?.Item1, () =>
                    {
                        MeasureTextColorPaint.TextSize = 13;
                        MeasureTextColorPaint.TextAlign = SKTextAlign.Left;
                        var typeFace = TextView.GetFontInfo("Microsoft YaHei");
                        // The shared paint's typeface, size and alignment are set inside the
                        // factory, because other code in this method changes the same paint's
                        // size.
                        MeasureTextColorPaint.Typeface = typeFace.GetTypeface(SKFontStyleWeight.Normal);
                        var textWidth = DrawingAsset.MeasureText(MeasureTextColorPaint, info?.Item1) + 10;
                        var textHeight = MeasureTextColorPaint.TextSize + 10;
                        SKBitmap bitmap = new SKBitmap((int)textWidth, (int)textHeight);
                        using (var cvs = new SKCanvas(bitmap))
                        {
                            cvs.Clear(SKColors.Transparent);
                            // The baseline sits at textHeight/2 + textSize/2, which is 11.5 + 6.5
                            // = 18, so the glyphs sit roughly centered in the 23-unit bitmap.
                            cvs.DrawText(info?.Item1, new SKPoint(0, (float)textHeight / 2f + (float)MeasureTextColorPaint.TextSize/2f), MeasureTextColorPaint);
                        }
                        return SKImage.FromBitmap(bitmap);
                    });

                    var size = new Size(img.Width, img.Height);

                    // The cached image's pixel size is treated as a model-space size and converted
                    // to screen size. The next call draws it with its vertical middle on the row
                    // center.
                    var realSize=DrawingAsset.ConvertSize(size, false);

                    DrawingAsset.DrawImage(canvas, img, DrawingAsset.ConvertPoint(centerStart + new Vector(0, -size.Height / 2f), false), realSize);

                    var val=info?.Item2;
                    // Non-bool values are drawn as text at MaxNameWidth+10 from the row start,
                    // with the baseline 6.5 below the center, which is half of 13.
                    if (info?.Item3 != typeof(bool))
                    {
                        // The size is scaled here, unlike the fixed 13 used in the factory, so
                        // drawn text follows zoom.
                        MeasureTextColorPaint.TextSize = DrawingAsset.ConvertWithScale(13);
                        canvas.DrawText(val?.ToString() ?? "", DrawingAsset.ConvertPoint(centerStart + new Vector(MaxNameWidth+10, 6.5),false), MeasureTextColorPaint);
                    }
                    else
                    {
                        if (val is bool b)
                        {
                            // A bool becomes a circle of radius 8 whose left edge lines up with
                            // the text value column. True uses the trigger colors and false uses
                            // the normal ones; a non-bool value under a bool type draws nothing.
                            if (b)
                                DrawingAsset.DrawCircle(canvas, DrawingAsset.ConvertPoint(centerStart + new Vector(MaxNameWidth + 10 + buttonRadius, 0), false).ToPoint(), DrawingAsset.ConvertWithScale(buttonRadius), QSButtonTriggerFill.ToColor(), DrawingAsset.ConvertWithScale(1), QSButtonTriggerStroke);
                            else
                                DrawingAsset.DrawCircle(canvas, DrawingAsset.ConvertPoint(centerStart + new Vector(MaxNameWidth + 10 + buttonRadius, 0), false).ToPoint(), DrawingAsset.ConvertWithScale(buttonRadius), QSButtonFill.ToColor(), DrawingAsset.ConvertWithScale(1), QSButtonStroke);
                        }
                    }
                   
                    // Advances to the next row only after an entry is drawn.
                    centerStart += buttonOffset;

                    return false;
                });
            }
        }
        #endregion
        #region 装饰器
        /// <summary>
        /// Draws the item's layers in a fixed order, so later layers cover earlier ones: the array
        /// frame first and the network cross last.
        /// </summary>
        public virtual void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            //绘制集装箱识别交互区域
            if(BelongArrayInfo != null)
            {
                if (this.ArrayInfoRole == ArrayInfoRoleEnum.Anchor)
                {
                    // Only the first anchor of an array draws the array's shared frame, so it is
                    // painted once per array, not once per anchor.
                    if (this == BelongArrayInfo.Anchors[0].Object)
                    {
                        if (BelongArrayInfo.Rect != null)
                        {
                            BelongArrayInfo.Rect.Draw(canvas, BelongArrayInfo);
                        }
                    }
                }
            }


            // Render counters are copied from Global at draw time so the item records which render
            // pass it belongs to.
            RenderTimeCount = Global.Instance.RenderTimeCount;

            if (NeedDrawToysCache)
                DrawToys(canvas, from);

            //绘制导向线信息
            DrawGuideLine(canvas);

            // The selection border is drawn SelecttedSpace outside SBound, scaled by zoom. It is
            // skipped during multi-select and when IgnoreSelectBorder is set.
            var exp = (float)SelecttedSpace * (float)Global.Canvas.ZoomFactor_Fast;

            if (IsSelectted &&!IgnoreSelectBorder&& !Global.Instance.IsMultiSelect)
                canvas.DrawRect(new SKRect(SBound.Left-exp, SBound.Top - exp, SBound.Right + exp, SBound.Bottom + exp), selectBorderPaint);

            // Locked items get no handles.
            if (!GetIsLock())
                DrawHandler(canvas);

            // The dirty flag is cleared once the item's main layers are painted.
            IsDirty = false;

            DrawViewPreview(canvas);

            if (ShowCargosChildren?.Count > 0)
                DrawCargos(canvas, ShowCargosChildren);

            DrawGPropertyShowInMap(canvas);

            // Counts item redraws in a global tally.
            Global.Instance.ReDrawCountTmp++;

            CurrentRenderCount =Global.Instance.RenderCount;

            // DrawEnd lets subclasses paint on top before the network mark is added.
            DrawEnd(canvas, from);

            // An item whose model belongs to a network other than the current one gets a cross:
            // two 20-unit lines centered on KeyPoint.
            if(this.Model.Network!= Global.Instance.CurrentNetwork)
            {
                var p0 = KeyPoint + new System.Windows.Vector(0, -10);
                var p1 = KeyPoint + new System.Windows.Vector(0, 10);

                canvas.DrawLine(DrawingAsset.ConvertPoint(p0,false), DrawingAsset.ConvertPoint(p1,false), floorNetPaint);

                var p2 = KeyPoint + new System.Windows.Vector(-10, 0);
                var p3 = KeyPoint + new System.Windows.Vector(10, 0);
                
                canvas.DrawLine(DrawingAsset.ConvertPoint(p2,false), DrawingAsset.ConvertPoint(p3,false), floorNetPaint);
            }
        }
        /// <summary>
        /// Empty by default; subclasses override it to add their own layer.
        /// </summary>
        public virtual void DrawEnd(SKCanvas canvas, DrawingFromEnum from)
        {
        }
        #endregion


        /// <summary>
        /// 绘制完片货物
        /// </summary>
        public static void DrawCargos(SKCanvas canvas, IEnumerable<ICargoArea> cargoAreas, Size size, double radian)
        {
            // When a layer filter is set, areas on other nonzero layers are skipped, while layer 0
            // areas are always drawn. For example, a filter of 2 draws areas on layers 2 and 0 and
            // skips layer 1. With a filter of 0, every area is drawn.
            foreach (var area in cargoAreas)
            {
                if (Global.Instance.ShowCargoAreaLayerInfo != 0)
                {
                    if (area.LayerInfo != 0)
                    {
                        if (area.LayerInfo != Global.Instance.ShowCargoAreaLayerInfo)
                        {
                            continue;
                        }
                    }
                }
                // Areas with no info have nothing to draw.
                if (area.Info == null)
                {
                    continue;
                }
                // Each area is drawn with its temporary position, size and rotation, so pending
                // edits show before they are committed.
                DrawCargoContainer(canvas, area, area.PositionTemp, area.SizeTmp, area.RadianTemp, area.OverlapShow);

                // Stick and drag-stick lines are drawn after the area so they stay on top, with a
                // 1-unit width scaled by zoom.
                if (area.DragStick != null)
                {
                    DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(area.DragStick.P0.ToPoint(), false).ToPoint(), DrawingAsset.ConvertPoint(area.DragStick.P1.ToPoint(), false).ToPoint(), DrawingAsset.ConvertWithScale(1), DrawingAsset.lineColor);
                }
                if (area.Stick != null)
                {
                    DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(area.Stick.P0.ToPoint(), false).ToPoint(), DrawingAsset.ConvertPoint(area.Stick.P1.ToPoint(), false).ToPoint(), DrawingAsset.ConvertWithScale(1), DrawingAsset.lineColor);
                }
            }
        }

        /// <summary>
        /// 绘制有容纳大小的Container
        /// </summary>
        public static void DrawCargoContainer(SKCanvas canvas, ICargosContainer container, Point position, Size size, double radian, bool overlap = false)
        {
            // Each child container is drawn as a pallet, cargo car or cargo box, then the method
            // recurses into that child with the same position, size and rotation. Nested contents
            // therefore stack in one footprint.
            if (container.ContainerChildren.Count > 0)
            {
                foreach (var con in container.ContainerChildren)
                {
                    if (con.Info?.DefaultType == ContainerInfo.DefaultTypeEnum.Pallet)
                    {
                        // The simple icon is used when simple drawing is on globally or when the
                        // child's info asks for it.
                        if (!Global.Instance.UseSimpleCargoDraw && !con.Info.UseSimpleIcon)
                            DrawPallet(canvas, con, position, size, radian);
                        else
                        {
                            {
                                //绘制简易货物图标

                                var newRect = new Rect(position, size);

                                // The canvas is rotated around the footprint center in screen
                                // coordinates. Save and Restore keep the rotation from reaching
                                // later drawing.
                                var center = position + new Vector(size.Width / 2, size.Height / 2);

                                var cSKPoint = DrawingAsset.ConvertPoint(center, false);

                                canvas.Save();

                                canvas.RotateRadians((float)radian, cSKPoint.X, cSKPoint.Y);

                                // The icon is inset by 5% of the shorter side through a negative
                                // ExpandRectI amount. For example, a 100 by 60 footprint gives -3.
                                double len = size.Width < size.Height ? size.Width : size.Height;
                                double len2 = -len * 0.05;
                                var radiusRect = DrawingAsset.ConvertRectToWorld(DrawingAsset.ExpandRectI(newRect, (float)len2));

                                canvas.DrawRect(radiusRect, SimplePalletPaint);

                                SimplePalletLinePaint.StrokeWidth = DrawingAsset.ConvertWithScale(1);

                                // The simple pallet icon adds two diagonals that form an X over
                                // the filled rectangle.
                                canvas.DrawLine(radiusRect.Left, radiusRect.Top, radiusRect.Right, radiusRect.Bottom, SimplePalletLinePaint);

                                canvas.DrawLine(radiusRect.Left, radiusRect.Bottom, radiusRect.Right, radiusRect.Top, SimplePalletLinePaint);

                                canvas.Restore();
                            }
                        }
                    }
                    else if (con.Info?.DefaultType == ContainerInfo.DefaultTypeEnum.CargoCar)
                    {
                        // Cargo cars follow the same detailed-or-simple choice as pallets, but the
                        // simple icon has no diagonals.
                        if (!Global.Instance.UseSimpleCargoDraw && !con.Info.UseSimpleIcon)
                            DrawCargoCar(canvas, con, position, size, radian);
                        else
                        {
                            {
                                //绘制简易货物图标

                                var newRect = new Rect(position, size);

                                var center = position + new Vector(size.Width / 2, size.Height / 2);

                                var cSKPoint = DrawingAsset.ConvertPoint(center, false);

                                canvas.Save();

                                canvas.RotateRadians((float)radian, cSKPoint.X, cSKPoint.Y);

                                double len = size.Width < size.Height ? size.Width : size.Height;
                                double len2 = -len * 0.05;
                                var radiusRect = DrawingAsset.ConvertRectToWorld(DrawingAsset.ExpandRectI(newRect, (float)len2));

                                canvas.DrawRect(radiusRect, SimpleCargoCarPaint);

                                canvas.Restore();
                            }
                        }
                    }
                    else if (con.Info?.DefaultType == ContainerInfo.DefaultTypeEnum.CargoBox)
                    {
                        // Cargo boxes also draw only a filled inset rectangle in simple mode.
                        if (!Global.Instance.UseSimpleCargoDraw&& !con.Info.UseSimpleIcon)
                            DrawCargoBox(canvas, con, position, size, radian);
                        else
                        {
                            {
                                //绘制简易货物图标

                                var newRect = new Rect(position, size);

                                var center = position + new Vector(size.Width / 2, size.Height / 2);

                                var cSKPoint = DrawingAsset.ConvertPoint(center, false);

                                canvas.Save();

                                canvas.RotateRadians((float)radian, cSKPoint.X, cSKPoint.Y);

                                double len = size.Width < size.Height ? size.Width : size.Height;
                                double len2 = -len * 0.05;
                                var radiusRect = DrawingAsset.ConvertRectToWorld(DrawingAsset.ExpandRectI(newRect, (float)len2));

                                canvas.DrawRect(radiusRect, SimpleCargoBoxPaint);

                                canvas.Restore();
                            }
                        }
                    }
                    // Recursion happens after the child's own icon, so deeper contents are painted
                    // over it.
                    DrawCargoContainer(canvas, con, position, size, radian,overlap);
                }
            }
            // Cargo is drawn after all child containers, so it lies on top. Here only the global
            // switch picks simple mode; the per-info flag is not checked.
            if (container.CargoChildren.Count > 0)
            {
                if (!Global.Instance.UseSimpleCargoDraw)
                    DrawCargo(canvas, container, position, size, radian,overlap);
                else
                {
                    {
                        //绘制简易货物图标

                        var newRect = new Rect(position, size);

                        var center = position + new Vector(size.Width / 2, size.Height / 2);

                        var cSKPoint = DrawingAsset.ConvertPoint(center, false);

                        canvas.Save();

                        canvas.RotateRadians((float)radian, cSKPoint.X, cSKPoint.Y);

                        double len = size.Width < size.Height ? size.Width : size.Height;
                        // The inset here is 10%, twice the containers' 5%, so the cargo icon sits
                        // inside a pallet icon. For example, 100 by 60 gives -6.
                        double len2 = -len * 0.10;
                        var radiusRect = DrawingAsset.ConvertRectToWorld(DrawingAsset.ExpandRectI(newRect, (float)len2));

                        canvas.DrawRect(radiusRect, SimpleCargoPaint);

                        canvas.Restore();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the placeholder cargo image and caches it under the key "DrawCargo". It decodes
        /// DrawingAsset.defaultdata, scales it down by the factor from
        /// GetImageCompressionLevel(14), re-encodes it as JPEG and turns it into an SKImage.
        /// </summary>
        public static SKImage DrawNoPicCargoImage()
        {
            return DrawingAsset.SKImageInfo.GetSKImage("DrawCargo", () =>
            {
                var compression = DrawingAsset.GetImageCompressionLevel(14);

                byte[] resizedData;

                // 创建BitmapDecoder对象
                BitmapDecoder decoder = BitmapDecoder.Create(new MemoryStream(DrawingAsset.defaultdata), BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);

                // 获取原始位图
                BitmapSource originalBitmap = decoder.Frames[0];
                // 创建缩小后的BitmapSource对象
                BitmapSource resizedBitmap = new TransformedBitmap(
                    originalBitmap,
                    new System.Windows.Media.ScaleTransform(1.0 / compression, 1.0 / compression)
                );

                // 创建BitmapEncoder对象
                BitmapEncoder encoder = new JpegBitmapEncoder();

                // 设置编码器的图像帧
                encoder.Frames.Add(BitmapFrame.Create(resizedBitmap));

                // 创建MemoryStream对象
                MemoryStream memoryStream = new MemoryStream();

                // 保存缩小后的图片到MemoryStream
                encoder.Save(memoryStream);

                // 获取缩小后位图的二进制数据
                resizedData = memoryStream.ToArray();
                // 释放MemoryStream的资源
                memoryStream.Dispose();
                // The image is converted to a raster image so each draw uses already decoded
                // pixels instead of decoding again.
                return SKImage.FromEncodedData(resizedData).ToRasterImage();
            });
        }

        /// <summary>
        /// 绘制货物
        /// </summary>
        public static void DrawCargo(SKCanvas canvas, ICargosContainer container, Point position, Size size, double radian,bool overlap)
        {
            // A null container draws nothing.
            if (container == null)
                return;

            // Only cargos with an image path are drawn as pictures.
            var list = container.CargoChildren.Where(x => !string.IsNullOrEmpty(x.Info.ImagePath)).ToList();

            // The placeholder is drawn when no cargo has a picture or when more than 16 do. Both
            // sides use size.Width times 0.75, so it is square.
            if ((list == null || list.Count == 0)|| list?.Count>16) //无货物时绘制默认货物图标
            {
                var img = DrawNoPicCargoImage();
                double com = 0.75;
                double width = size.Width * com;
                double height = size.Width * com;
                {
                    canvas.Save();

                    Point mixCenter = position + new Vector(size.Width / 2, size.Height / 2);

                    Point mixcig1 = mixCenter - new Vector(width / 2, height / 2);

                    // The placeholder is rotated by the area's angle around the footprint center.
                    canvas.RotateDegrees((float)GeometryHelper.RadianToAngle(radian), DrawingAsset.ConvertPoint(mixCenter, false).X, DrawingAsset.ConvertPoint(mixCenter, false).Y);
                    DrawingAsset.DrawImage(canvas, img, DrawingAsset.ConvertPoint(mixcig1, false), DrawingAsset.ConvertSize(new Size(width, height), false), 1);

                    canvas.Restore();
                }
            }
            else if(list.Count>0)
            {
                var cargos = list;

                // Without overlap, pictures go in a grid inside a square of 75% of the width. Each
                // cell is that side divided by (count/2+1). For example, 5 cargos in a width of
                // 100 give a 75 side and cells 25 wide, so a row wraps after 3.
                if (!overlap)
                {
                    double com = 0.75;

                    double width = size.Width * com;
                    double height = size.Width * com;

                    int cgIndex = 0;
                    int cgRow = 0;
                    int cgCount = cargos.Count;

                    double mixwidth = width / (cgCount / 2 + 1);
                    double mixheight = height / (cgCount / 2 + 1);

                    Point mixCenter = position + new Vector(size.Width / 2, size.Height / 2);

                    // The grid origin is moved 2 units up and left of the square's corner.
                    Point mixcig1 = mixCenter - new Vector(width / 2, height / 2) - new Vector(2, 2);

                    var dir = Path.GetDirectoryName(Global.Instance.CurrentProjectPath);
                    // Image paths that start with "\Images" are resolved against a folder named
                    // after the cleaned project name, beside the project file; other paths are
                    // used as they are.
                    string realSrc = dir + "\\" + SCanvas.PureString(DataModel.model.ProjectName);

                    CargoQuanlityTextPaint.TextSize = DrawingAsset.ConvertWithScale(9);

                    foreach (var child in cargos)
                    {
                        //只绘制子Cargo
                        string dirr = "";
                        var src2 = child.Info.ImagePath;
                        if (src2.StartsWith("\\Images"))
                        {
                            dirr = realSrc + src2;
                        }
                        else
                        {
                            dirr = src2;
                        }

                        // Images are fetched from the shared library by their full resolved path.
                        var img = DrawingAsset.SKImageLib[dirr].SKImageSource;

                        Size imgsize = new Size(mixwidth, mixheight);
                        if (child.Info.Size.Width != 0 && child.Info.Size.Length != 0)
                        {
                            var wd = child.Info.Size.Width < child.Info.Size.Length ? child.Info.Size.Width : child.Info.Size.Length;
                            var wd2 = child.Info.Size.Width > child.Info.Size.Length ? child.Info.Size.Width : child.Info.Size.Length;
                            // per is the long side over the short side, so it is at least 1. With
                            // 40 and 60 it is 1.5, and a 25-wide cell becomes 25 by 37.5,
                            // re-centered on the footprint. The changed cell size carries over to
                            // later children.
                            var per = wd2 / wd;

                            var sdd = mixwidth;
                            var sfff = mixwidth * per;

                            mixwidth = sdd;
                            mixheight = sfff;

                            imgsize = new Size(mixwidth, mixheight);

                            mixcig1 = mixCenter - new Vector(mixwidth / 2, mixheight / 2);
                        }


                        // A cell's corner is the origin plus the column index times cell width and
                        // the row index times cell height.
                        double mix = mixcig1.X + (mixwidth + 0) * cgIndex;
                        double mixx = mixcig1.Y + (mixheight + 0) * cgRow;

                        Point mixpos = new Point(mix, mixx);

                        var key = DrawingAsset.ConvertPoint(mixCenter, false);
                        canvas.Save();
                        // Each picture turns around the footprint center by the area's radian plus
                        // the cargo's own image rotation, converted from degrees.
                        canvas.RotateRadians((float)radian + (float)GeometryHelper.AngleToRadian(child.Info.ImageRotate), key.X, key.Y);
                        DrawingAsset.DrawImage(canvas, img, DrawingAsset.ConvertPoint(mixpos, false), DrawingAsset.ConvertSize(imgsize, false), 1);
                        canvas.Restore();

                        cgIndex++;
                        // When the filled columns reach the square's width, the next picture
                        // starts a new row.
                        if (cgIndex * imgsize.Width >= width)
                        {
                            cgIndex = 0;
                            cgRow++;
                        }
                    }
                }
                else
                {
                    // With overlap, each cargo is drawn at its real size from API.ToPixelSize and
                    // centered on the footprint, so all pictures stack on one center.
                    var dir2 = Path.GetDirectoryName(Global.Instance.CurrentProjectPath);
                    string realSrc2 = dir2 + "\\" + SCanvas.PureString(DataModel.model.ProjectName);
                    Point mixCenter = position + new Vector(size.Width / 2, size.Height / 2);

                    CargoQuanlityTextPaint.TextSize = DrawingAsset.ConvertWithScale(9);

                    foreach (var child in cargos)
                    {

                        //只绘制子Cargo

                        string dirr = "";
                        var src2 = child.Info.ImagePath;
                        if (src2.StartsWith("\\Images"))
                        {
                            dirr = realSrc2 + src2;
                        }
                        else
                        {
                            dirr = src2;
                        }

                        var img = DrawingAsset.SKImageLib[dirr].SKImageSource;

                        Size imgsize = new(0, 0);

                        Point mixpos = default;
                        if (child.Info.Size.Width != 0 && child.Info.Size.Length != 0)
                        {
                            // A cargo with a zero width or length keeps a zero size and a default
                            // position, so its picture takes no area.
                            imgsize = new Size(API.ToPixelSize(child.Info.Size.Width), API.ToPixelSize(child.Info.Size.Length));

                            mixpos = mixCenter - new Vector(imgsize.Width / 2, imgsize.Height / 2);
                        }

                        var midx = mixpos.X;
                        var midy = mixpos.Y;

                        Point mixpos2 = new Point(midx, midy);

                        var key = DrawingAsset.ConvertPoint(mixCenter, false);
                        canvas.Save();
                        canvas.RotateRadians((float)radian + (float)GeometryHelper.AngleToRadian(child.Info.ImageRotate), key.X, key.Y);
                        DrawingAsset.DrawImage(canvas, img, DrawingAsset.ConvertPoint(mixpos2, false), DrawingAsset.ConvertSize(imgsize, false), 1);
                        canvas.Restore();
                    }
                }

            }
        }
    }
}
