/*
 * Draws a text element on a SkiaSharp canvas inside a box that can be moved, resized and rotated
 * with drag handles. Create, Drawing and NextStep drive placement: the box centre follows the
 * pointer until the second step ends drawing. Draw converts the model box to screen units and
 * loads the font, weight, colour, alignment and scaled size into one static paint. It then rotates
 * the canvas about the box centre and lays the text along straight paths, one per line, either as
 * cached text blobs or drawn directly. Fonts are looked up by name in a static list of system font
 * families, each of which caches one typeface per weight, and static tables register the editable
 * and saved properties.
 */
using System.Windows;
using System.Windows.Media;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Dispatch.PPT;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System.Windows.Input;

using static BradeZo.Viewer.View.Controls.TextView;
using BradeZo.Model.Interface;
using static BradeZo.Model.Interface.IText;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// Position is the top-left corner of the unrotated box and Size its extent; Radian turns the
    /// drawing about the box centre, and CalcBound keeps Bound as the axis-aligned box of that
    /// rotated rectangle.
    /// </summary>
    public class TextView : SDrawing
    {
        private Tuple<SKImage, SKRect> textSImg = null;
        /// <summary>
        /// Only assigned here, so Draw takes the cached text-blob branch; the other branch draws
        /// the text along paths directly on each frame, with no caching.
        /// </summary>
        private bool useBlob = true;
        /// <summary>
        /// The scaled font size and model width and height used for the current textBlobList; Draw
        /// compares them on each frame and rebuilds the blobs when any of them differs.
        /// </summary>
        private double prevSize = 0;
        private double prevWidth = 0;
        private double prevHeight = 0;
        /// <summary>
        /// The blobs Draw paints: one for a single-line layout, or one per line that fits
        /// vertically when wrapping.
        /// </summary>
        private List<SKTextBlob> textBlobList = new List<SKTextBlob>();

        #region Override Properties
        /// <summary>
        /// Added to the centre-to-pointer angle in DragHandler before normalising, so the rotation
        /// handle's direction is offset by a quarter turn from the angle GeometryHelper.Radian
        /// returns.
        /// </summary>
        public override double RadianOffset { get; set; } = Math.PI / 2;
        #endregion

        /// <summary>
        /// Angle from the group centre to this element's centre, stored by MultiRotate just before
        /// it carries the element around that centre.
        /// </summary>
        private double radianOrigin = 0;
        /// <summary>
        /// Move centres the box on p using the Size already set by the constructor, so the first
        /// click marks the text's centre, not its corner.
        /// </summary>
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p);
            Move(p);
            return this;
        }
        /// <summary>
        /// Only while drawing and in step 1 does the box centre follow the pointer; in other steps
        /// the pointer is ignored.
        /// </summary>
        public override ISDrawing Drawing(Point p)
        {
            if (IsDrawing)
            {
                if (DrawingStep == 1)
                {
                    Move(p);
                }
            }
            return this;
        }
        /// <summary>
        /// After the base class handles the step, reaching step 2 clears IsDrawing and returns true
        /// to signal that placement is finished; earlier steps return false.
        /// </summary>
        public override bool NextStep(Point p)
        {
            base.NextStep(p);
            if (DrawingStep == 2)
            {
                IsDrawing = false;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// CalcBound looks up the Center, Size and Rotate handlers and the Center attach point by
        /// type, so they must exist before it places them; assigning Font first also resolves
        /// CurrentFont.
        /// </summary>
        public override void baseInit()
        {
            Font = "Courier New";
            Handlers.Add(new() { Type = HandlerTypeEnum.Center });
            Handlers.Add(new() { Type = HandlerTypeEnum.Size });
            Handlers.Add(new() { Type = HandlerTypeEnum.Rotate });
            AttachPoints.Add(new() { Type = AttachPointTypeEnum.Center });
            base.baseInit();
        }
        /// <summary>
        /// Raised by the style setters below and cleared in Draw once textBlobList has been
        /// rebuilt.
        /// </summary>
        public bool NeedReGenerateBlob { get; set; } = true;

        private string text = "Text";
        private SKTextAlign textAlign = SKTextAlign.Left;
        private string font = "Courier New";
        private double fontSize = 30;
        private double fontSpacing = 0;
        private bool wrapOnOverFlow = false;
        private bool isVertical = false;
        private FontStyleEnum fontStyle = FontStyleEnum.Normal;
        /// <summary>
        /// Move runs before Resize, so the initial centring uses whatever Size holds at that
        /// moment; Resize then sets the 100 by 100 default.
        /// </summary>
        public TextView()
        {
            baseInit();
            Move(new(0, 0));
            Resize(new(100, 100));
        }
        public TextView(Point pos)
        {
            baseInit();
            Move(pos);
            Resize(new(100, 100));
        }

        /// <summary>
        /// Same order as the other constructors: handlers first, so the CalcBound triggered by Move
        /// can place them.
        /// </summary>
        public TextView(Point pos, Size size)
        {
            baseInit();
            Move(pos);
            Resize(size);
        }

        /// <summary>
        /// Breaks text into lines no wider than width (screen units) by character count alone,
        /// never at word boundaries. Each input line is cut by an estimate: the share of characters
        /// that fits, minus one. Results come from the shared paintText, so its typeface and
        /// TextSize must already be set, which Draw does before calling.
        /// </summary>
        public static List<string> GetTextFromWidth(string text, double width)
        {
            List<string> lines = new List<string>();
            var currentText = text;

            // Empty segments are dropped, so blank lines produce no output line and empty or
            // newline-only text yields an empty list.
            var textsByLines = text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

            foreach (var itemText in textsByLines)
            {
                if (itemText.Length > 0)
                {
                    currentText = itemText;

                    while (true)
                    {
                        if (currentText.Length == 0) break;
                        // Measures the whole remaining line with the static paint, so the result
                        // depends on the typeface and size that the last Draw of any TextView left
                        // on it.
                        var fullWidth = paintText.MeasureText(currentText);
                        if (fullWidth > width)
                        {
                            //计算宽度对比值
                            var w_v = width / fullWidth;
                            var total = currentText.Length;
                            var newTotalByV = total * w_v;
                            // Example: a 40-character line that measures 400 into width 150 gives
                            // a ratio of 0.375, 15 characters, and after the minus one, 14; the 26
                            // left over are measured again on the next pass.
                            var lessValue = (int)Math.Floor(newTotalByV) - 1;
                            // Ensures progress: each pass takes at least one character, so the
                            // loop ends even if a single glyph is wider than width.
                            if (lessValue < 1) lessValue = 1;
                            lines.Add(currentText.Substring(0, (int)(lessValue)));
                            currentText = currentText.Substring((int)lessValue);
                        }
                        else
                        {
                            lines.Add(currentText);
                            currentText = "";
                        }
                    }
                }
            }
            return lines;
        }
        public override Point KeyPoint { get => Center; }
        /// <summary>
        /// pos is the desired centre; Position stores the top-left corner, half the size up and
        /// left of it. CalcBound then refreshes the rotated bound and the handle positions.
        /// </summary>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            Position = new(pos.X - Size.Width / 2,
                                pos.Y - Size.Height / 2);
            ManualMove = manualMove;
            CalcBound();
        }
        /// <summary>
        /// Returns early when there is no Model or the element is hidden. All text is drawn between
        /// Save and Restore under a rotation about the screen box centre, and base.Draw runs
        /// afterwards.
        /// </summary>
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {

            if (Model == null || !GetVisible()) return;

            #region GetShoudDrawingValue

            // SPos and SSize are the screen-space box that every text path below is built from;
            // the model Position and Size stay in world units.
            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);

            var center = DrawingAsset.Center(SPos, SSize);

            #endregion

            // Self-assignment re-runs the Font setter, re-resolving CurrentFont and setting
            // NeedReGenerateBlob, so the cached branch rebuilds its blobs on every Draw.
            Font = Font;
            // A name with no matching system family leaves CurrentFont null; the fallback retries
            // with Courier New. If that also fails, the shared paint keeps the typeface from
            // whichever TextView drew last.
            if (CurrentFont == null) Font = "Courier New";
            if (CurrentFont != null) paintText.Typeface = CurrentFont.GetTypeface(ConvertToSKFontStyle(FontStyle));
            paintText.Color = GetFillColor();
            paintText.TextAlign = TextAlign;
            // The font size is stored in model units and scaled here, so zooming changes the
            // rendered size and forces a blob rebuild through prevSize.
            paintText.TextSize = (float)DrawingAsset.ConvertWithScale(FontSize);
            // Scales the paint's alpha by the element's Alpha before ChangeAlpha is applied; for
            // example, alpha 255 and Alpha 0.5 give 127 after the byte cast.
            paintText.Color = paintText.Color.WithAlpha((byte)(paintText.Color.Alpha * Alpha));
            ChangeAlpha(paintText);
            canvas.Save();
            // The pivot is the screen box centre, so the paths below are built as if unrotated and
            // the canvas transform turns them.
            canvas.RotateRadians((float)Radian, SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2);
            if (useBlob)
            {
                // Rebuilds when a style setter flagged it, the zoom changed the scaled font size,
                // or the model box was resized; otherwise the blobs from the previous frame are
                // reused.
                if (NeedReGenerateBlob || prevSize != DrawingAsset.ConvertWithScale(FontSize) || prevWidth != Size.Width || prevHeight != Size.Height)
                {
                    NeedReGenerateBlob = false;
                    prevSize = DrawingAsset.ConvertWithScale(FontSize);
                    prevWidth = Size.Width;
                    prevHeight = Size.Height;
                    // Builds the font from the paint's current typeface at the scaled size, with
                    // scale 1 and no skew; blob geometry is fixed at this size.
                    var PaintFont = new SKFont(paintText.Typeface, (float)prevSize, 1, 0);
                    textBlobList.Clear();
                    // With wrapping on, text that fits the scaled box width stays on one line;
                    // otherwise it is split by GetTextFromWidth.
                    if (WrapOnOverFlow)
                    {
                        var full = paintText.MeasureText(Text);
                        if (full < DrawingAsset.ConvertWithScale(Size.Width))
                        {
                            using (var path = new SKPath())
                            {
                                // The baseline sits half a font size below the top edge, on a
                                // horizontal path as wide as the box; the paint's alignment
                                // decides where along the path the glyphs start.
                                path.MoveTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                                path.LineTo(SPos.X + SSize.Width, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                                textBlobList.Add(SKTextBlob.CreatePathPositioned(Text, PaintFont, path, paintText.TextAlign, new SKPoint()));
                            }
                        }
                        else
                        {
                            var linesText = GetTextFromWidth(Text, DrawingAsset.ConvertWithScale(Size.Width));
                            using var path = new SKPath();
                            for (int i = 0; i < linesText.Count; i++)
                            {
                                path.Reset();
                                // The line pitch is FontSize + 5 model units, scaled. Example at
                                // scale 1 with FontSize 30 and box height 100: the offsets are 0,
                                // 35, 70 and 105, and only the fourth line is skipped, because 30
                                // + 105 = 135 exceeds 100.
                                var offsetToDraw = (float)(i * DrawingAsset.ConvertWithScale(FontSize + 5));
                                // Lines whose glyph height would pass the box bottom are skipped
                                // rather than clipped; since offsets only grow, every later line
                                // is skipped too.
                                if ((float)DrawingAsset.ConvertWithScale(FontSize) + offsetToDraw > SSize.Height) continue;

                                path.MoveTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2 + offsetToDraw));
                                path.LineTo(SPos.X + SSize.Width, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2 + offsetToDraw));
                                textBlobList.Add(SKTextBlob.CreatePathPositioned(linesText[i], PaintFont, path, paintText.TextAlign, new SKPoint()));
                            }
                        }
                    }
                    else
                    {
                        // Without wrapping, horizontal text gets one path across the box width;
                        // vertical text gets a path down the left edge, so glyphs are laid one
                        // after another downward.
                        if (!IsVertical)
                            using (var path = new SKPath())
                            {
                                path.MoveTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                                path.LineTo(SPos.X + SSize.Width, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                                textBlobList.Add(SKTextBlob.CreatePathPositioned(Text, PaintFont, path, paintText.TextAlign, new SKPoint()));
                            }
                        else
                        {
                            using (var path = new SKPath())
                            {
                                path.MoveTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                                // The vertical path's length is the box height, so glyphs laid out
                                // beyond it have no place on the path.
                                path.LineTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2) + SSize.Height);
                                textBlobList.Add(SKTextBlob.CreatePathPositioned(Text, PaintFont, path, paintText.TextAlign, new SKPoint()));
                            }
                        }
                    }

                }

                // Null blobs are skipped, so an entry that produced no blob does not break the
                // loop.
                if (textBlobList?.Count > 0)
                {
                    foreach (var textBlob in textBlobList)
                    {
                        if (textBlob == null) continue;
                        // prevSize equals the scaled size set above, because any mismatch would
                        // have forced a rebuild; resetting it keeps every blob drawn at the size
                        // it was built for.
                        paintText.TextSize = (float)prevSize;
                        // Blob glyph positions are already absolute screen coordinates, so they
                        // are drawn at offset zero.
                        canvas.DrawText(textBlob, 0, 0, paintText);
                    }
                }
            }
            else
            {
                // Same layouts as the cached branch, but the text is re-laid along a fresh path
                // with DrawTextOnPath on every frame.
                if (WrapOnOverFlow)
                {
                    var full = paintText.MeasureText(Text);
                    if (full < DrawingAsset.ConvertWithScale(Size.Width))
                    {
                        using (var path = new SKPath())
                        {
                            path.MoveTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                            path.LineTo(SPos.X + SSize.Width, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                            canvas.DrawTextOnPath(Text, path, 0, 0, paintText);
                        }
                    }
                    else
                    {
                        var linesText = GetTextFromWidth(Text, DrawingAsset.ConvertWithScale(Size.Width));
                        using var path = new SKPath();
                        for (int i = 0; i < linesText.Count; i++)
                        {
                            path.Reset();
                            var offsetToDraw = (float)(i * DrawingAsset.ConvertWithScale(FontSize + 5));
                            if ((float)DrawingAsset.ConvertWithScale(FontSize) + offsetToDraw > SSize.Height) continue;

                            path.MoveTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2 + offsetToDraw));
                            path.LineTo(SPos.X + SSize.Width, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2 + offsetToDraw));
                            canvas.DrawTextOnPath(linesText[i], path, 0, 0, paintText);
                        }
                    }
                }
                else
                {
                    if (!IsVertical)
                        using (var path = new SKPath())
                        {
                            path.MoveTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                            path.LineTo(SPos.X + SSize.Width, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));

                            canvas.DrawTextOnPath(Text, path, 0, 0, paintText);
                        }
                    else
                    {
                        using (var path = new SKPath())
                        {
                            path.MoveTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2));
                            path.LineTo(SPos.X, SPos.Y + ((float)DrawingAsset.ConvertWithScale(FontSize) / 2) + SSize.Height);

                            canvas.DrawTextOnPath(Text, path, 0, 0, paintText);
                        }
                    }
                }
            }
            // Restore removes the rotation, so base.Draw runs in the unrotated canvas state.
            canvas.Restore();

            base.Draw(canvas, from);
        }
        /// <summary>
        /// Bound is the axis-aligned rectangle around the rotated box. Handles are then placed:
        /// Center at the box centre, Size outside the bound's bottom-right and Rotate outside its
        /// top-right, each offset by Global.SelecttedSpace.
        /// </summary>
        public override void CalcBound()
        {
            var rect = new Rect(Position, Size);
            Bound = DrawingAsset.GetRectRotateBound(rect, Radian);
            // Skips handle placement when no handlers are registered yet, since the lookups by
            // type below need them.
            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Position +
                        new Vector(Size.Width / 2, Size.Height / 2);
                Handlers[HandlerTypeEnum.Size].Position = Bound.BottomRight + new Vector(Global.SelecttedSpace, Global.SelecttedSpace);
                Handlers[HandlerTypeEnum.Rotate].Position = Bound.TopRight + new Vector(Global.SelecttedSpace, -Global.SelecttedSpace);
                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
            }
            base.CalcBound();
        }
        public override void DragHandler(Handler handler, Point p)
        {
            // The pointer is converted with Global.Canvas.TransPointToView before any handler
            // maths, so all results are in the same units as Position.
            var t = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.Center)
            {
                Move(t);
            }
            else if (handler.Type == HandlerTypeEnum.Size)
            {
                // The first size drag records the starting size when RecordSize has no width; that
                // record supplies the aspect ratio for Shift.
                if (RecordSize.Width == 0) RecordSize = Size;
                // Width and height are measured along the unrotated axes from the top-left corner,
                // so a rotated box resizes as if it were upright.
                var wid = t.X - Position.X;
                var hei = t.Y - Position.Y;
                // A pointer above or left of the corner snaps the dimension to 10; values from 0
                // up to 10 pass unchanged.
                if (wid < 0) wid = 10; if (hei < 0) hei = 10;
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    // Shift keeps the recorded aspect ratio by deriving the width from the height;
                    // for a recorded 200 by 100 box, a height of 60 gives a width of 120.
                    var rk = RecordSize.Width / RecordSize.Height;
                    wid = rk * hei;
                }
                Resize(new(wid, hei));
            }
            else if (handler.Type == HandlerTypeEnum.Rotate)
            {
                // The angle from the box centre to the pointer, offset by RadianOffset and
                // normalised by GeometryHelper.RadianStd.
                var radian =
                    GeometryHelper.RadianStd(
                        GeometryHelper.Radian(Center, t) + RadianOffset);
                // Snapping passes π/4 for both arguments to GeometryHelper.AttachRadian with Shift
                // held, and otherwise π/2 and π/18 (10 degrees).
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) radian = GeometryHelper.AttachRadian(radian, Math.PI / 4, Math.PI / 4);
                else radian = GeometryHelper.AttachRadian(radian, Math.PI / 2, Math.PI / 18);
                Rotate(radian);
            }
            base.DragHandler(handler, p);
        }

        #region Old Multi
        /// <summary>
        /// Locked elements ignore every group operation. A group move shifts the top-left corner by
        /// the same vector as the group.
        /// </summary>
        public override void MultiMove(Point center, Vector vector)
        {
            if (GetIsLock()) return;
            Position = Position + vector;
            base.MultiMove(center, vector);
        }

        /// <summary>
        /// Scales this element's offset from the group centre and its size by the group factors.
        /// Example: with the centre at (0,0), Position (10,20), xscale 2 and yscale 1, the vector
        /// is (10,0), so Position becomes (20,20) and the width doubles.
        /// </summary>
        public override void MultiResize(Point center, double xscale, double yscale)
        {
            if (GetIsLock()) return;
            var radianX = Position.X - center.X;
            var radianY = Position.Y - center.Y;
            var crX = radianX * xscale;
            var crY = radianY * yscale;
            var resultX = crX - radianX;
            var resultY = crY - radianY;
            var vector = new Vector(resultX, resultY);
            Size = new(Size.Width * xscale, Size.Height * yscale);
            Position = Position + vector;
            base.MultiResize(center, xscale, yscale);
            base.MultiResize(center, xscale, yscale);
        }

        /// <summary>
        /// Carries the element's centre around the group centre by radian, keeping its distance,
        /// and adds radian to its own rotation, so the text turns with the group.
        /// </summary>
        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock()) return;
            var newradianOrigin = GeometryHelper.Radian(center, Center);
            radianOrigin = newradianOrigin;
            var dist = GeometryHelper.Dist(Center, center);
            Radian += radian;
            var resultVector = GeometryHelper.GetPointOnCircle(center, dist, radianOrigin + radian);
            // The new centre comes from the point on the circle; Position is recomputed as the
            // corner half a size away from it.
            Position = new(resultVector.X - Size.Width / 2, resultVector.Y - Size.Height / 2);
            base.MultiRotate(center, radian);
        }
        #endregion

        #region Old Paste
        #endregion
        #region Unique Properties
        [Copiable]
        public string Text { get => text; set { text = value; OnPropertyChanged(); } }
        [Copiable]
        public SKTextAlign TextAlign { get => textAlign; set { textAlign = value; NeedReGenerateBlob = true; OnPropertyChanged(); } }

        /// <summary>
        /// Null when Font names no family in FontFamilyInfoCollection; Draw then retries with
        /// Courier New.
        /// </summary>
        public FontFamilyInfo CurrentFont { get; set; }
        [Copiable]
        public string Font
        {
            get => font;
            // Assigning the name immediately resolves CurrentFont by exact name match and flags a
            // blob rebuild.
            set
            {
                font = value;
                CurrentFont = GetFontInfo(font);
                NeedReGenerateBlob = true;
                OnPropertyChanged();
            }
        }
        [Copiable]
        public double FontSize { get => fontSize; set { fontSize = value; NeedReGenerateBlob = true; OnPropertyChanged(); } }
        [Copiable]
        public double FontSpacing { get => fontSpacing; set { fontSpacing = value; NeedReGenerateBlob = true; OnPropertyChanged(); } }

        /// <summary>
        /// A linear, case-sensitive exact match on the WPF family source name; it returns null when
        /// nothing matches.
        /// </summary>
        public static FontFamilyInfo GetFontInfo(string name)
        {
            return FontFamilyInfoCollection.Where(x => x.FontName == name).FirstOrDefault();
        }
        /// <summary>
        /// Builds one FontFamilyInfo per WPF system family and, as a side effect, appends each name
        /// to FontFamilyNameCollection, so every call appends the names again.
        /// </summary>
        public static List<FontFamilyInfo> GetSystemFontFamilies()
        {
            var result = new List<FontFamilyInfo>();
            foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
            {
                var infoItem = new FontFamilyInfo(fontFamily.Source, fontFamily.LineSpacing, fontFamily.Baseline);
                result.Add(infoItem);
                FontFamilyNameCollection.Add(fontFamily.Source);
            }
            return result;
        }
        /// <summary>
        /// Static initialisers run in textual order, so this list exists before the next line fills
        /// it, and both are filled before PropertyDetail below copies the names into the font
        /// combo.
        /// </summary>
        public static List<string> FontFamilyNameCollection { get; set; } = new();
        public static List<FontFamilyInfo> FontFamilyInfoCollection = GetSystemFontFamilies();

        [Copiable]
        public bool WrapOnOverFlow { get => wrapOnOverFlow; set { wrapOnOverFlow = value; NeedReGenerateBlob = true; OnPropertyChanged(); } }
        [Copiable]
        public bool IsVertical { get => isVertical; set { isVertical = value; NeedReGenerateBlob = true; OnPropertyChanged(); } }

        /// <summary>
        /// Maps the element's weight enum to the Skia weight by name; any value outside the ten
        /// listed falls back to Normal.
        /// </summary>
        public static SKFontStyleWeight ConvertToSKFontStyle(FontStyleEnum style)
        {
            switch (style)
            {
                case FontStyleEnum.Thin:
                    return SKFontStyleWeight.Thin;
                case FontStyleEnum.ExtraLight:
                    return SKFontStyleWeight.ExtraLight;
                case FontStyleEnum.Light:
                    return SKFontStyleWeight.Light;
                case FontStyleEnum.Normal:
                    return SKFontStyleWeight.Normal;
                case FontStyleEnum.Medium:
                    return SKFontStyleWeight.Medium;
                case FontStyleEnum.SemiBold:
                    return SKFontStyleWeight.SemiBold;
                case FontStyleEnum.Bold:
                    return SKFontStyleWeight.Bold;
                case FontStyleEnum.ExtraBold:
                    return SKFontStyleWeight.ExtraBold;
                case FontStyleEnum.Black:
                    return SKFontStyleWeight.Black;
                case FontStyleEnum.ExtraBlack:
                    return SKFontStyleWeight.ExtraBlack;
                default:
                    return SKFontStyleWeight.Normal;
            }
        }
        [Copiable]
        public FontStyleEnum FontStyle { get => fontStyle; set { fontStyle = value; NeedReGenerateBlob = true; OnPropertyChanged(); } }
        #endregion

        #region Property Page
        /// <summary>
        /// Registers the base class entries first, then this element's editor rows in display
        /// order. Each row binds a property by lambda, takes a mapped label and edit-mode
        /// visibility, and then gets its control type.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);
            PropertyDetail pd = PPTHelper.PropertyAdd<TextView, Point>(collection,
                                                        c => c.Position,
                                                        "位置".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = PPTHelper.PropertyAdd<TextView, Size>(collection,
                                                        c => c.Size,
                                                        "尺寸".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = PPTHelper.PropertyAdd<TextView, string>(collection,
                                                        c => c.Text,
                                                        "文本".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = PPTHelper.PropertyAdd<TextView, SKTextAlign>(collection,
                                                        c => c.TextAlign,
                                                        "对齐方式".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboList.Add("左对齐".Map());
            pd.ComboList.Add("居中对齐".Map());
            pd.ComboList.Add("右对齐".Map());
            pd = PPTHelper.PropertyAdd<TextView, bool>(collection,
                                                        c => c.IsVertical,
                                                        "垂直文本".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd = PPTHelper.PropertyAdd<TextView, FontStyleEnum>(collection,
                                                        c => c.FontStyle,
                                                        "字体样式".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            // The weight combo uses index values and carries ten labels, one for each named weight
            // handled in ConvertToSKFontStyle.
            pd.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.Index;
            pd.ComboList.Add("极细".Map());
            pd.ComboList.Add("超细".Map());
            pd.ComboList.Add("细".Map());
            pd.ComboList.Add("普通".Map());
            pd.ComboList.Add("中等".Map());
            pd.ComboList.Add("略粗".Map());
            pd.ComboList.Add("粗".Map());
            pd.ComboList.Add("过粗".Map());
            pd.ComboList.Add("极粗".Map());
            pd.ComboList.Add("超级粗".Map());
            pd = PPTHelper.PropertyAdd<TextView, string>(collection,
                                                        c => c.Font,
                                                        "字体".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            // Filled from FontFamilyNameCollection, which the earlier static initialiser of
            // FontFamilyInfoCollection has already populated.
            pd.ComboList.AddRange(FontFamilyNameCollection);
            pd.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            pd = PPTHelper.PropertyAdd<TextView, Double>(collection,
                                                        c => c.FontSize,
                                                        "字体大小".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = PPTHelper.PropertyAdd<TextView, bool>(collection,
                                                        c => c.WrapOnOverFlow,
                                                        "溢出换行".Map(),
                                                        BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            return collection.Map;
        }
        /// <summary>
        /// In a static initialiser, GetCurrentMethod returns the type initialiser, so
        /// DeclaringType.Name is this class's name.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } =
                        new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Depends on PropertyShow above having been initialised first, which the textual order of
        /// static initialisers ensures.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        /// <summary>
        /// Declared with new to hide the base class's static members of the same names, so lookups
        /// through TextView get this type's save table.
        /// </summary>
        public new static SavePropertyDetailCollection PropertySave { get; set; } =
            new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public new static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } =
            addSavePropertyDetail(PropertySave);
        /// <summary>
        /// Same nine properties as the editor table, with FileSystem serialisation; these keys are
        /// plain strings, not passed through Map like the editor labels.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);
            SavePropertyDetail pd = SavePropertyDetailHelper.PropertyAdd<TextView, Point>(collection,
                                                        c => c.Position,
                                                        "位置",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<TextView, Size>(collection,
                                                        c => c.Size,
                                                        "尺寸",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<TextView, string>(collection,
                                                        c => c.Text,
                                                        "文本",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<TextView, SKTextAlign>(collection,
                                                        c => c.TextAlign,
                                                        "对齐方式",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<TextView, bool>(collection,
                                                        c => c.IsVertical,
                                                        "垂直文本",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<TextView, FontStyleEnum>(collection,
                                                        c => c.FontStyle,
                                                        "字体样式",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<TextView, string>(collection,
                                                        c => c.Font,
                                                        "字体",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<TextView, Double>(collection,
                                                        c => c.FontSize,
                                                        "字体大小",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<TextView, bool>(collection,
                                                        c => c.WrapOnOverFlow,
                                                        "溢出换行",
                                                        SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }
        #endregion

        /// <summary>
        /// Built once at type load from the properties marked Copiable on this class.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Registers the element for the toolbox with its name, control and item types, category
        /// and icon; the click handler and the single creation step's action are empty.
        /// </summary>
        public static SDrawingInfo Info { get; set; } =
            new SDrawingInfo()
            {
                Name = "文本",
                ControlType = typeof(TextView),
                ItemType = typeof(BradeZo.Items.Text),
                Type = SDrawingTypeCollection.GetSDrawingType(typeof(TextView), "一般元件"),
                Icon2 = "\uE714",
                IconSize = 16,
                ClickEvent = (o, e) =>
                {

                },
                ParaCreations = new()
                {
                    Paras = new()
                    {
                        new ParaCreation("起始点", "请确认放置位置", 0, 0)
                        {
                            Action = (para, sdrawing, input) =>
                            {
                            }
                        }
                    }
                }
            };
        /// <summary>
        /// Shared by every TextView and by GetTextFromWidth; Draw overwrites its typeface, colour,
        /// alignment and size before each use, and antialiasing is read once when the type loads.
        /// </summary>
        private static SKPaint paintText = new SKPaint()
        {
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
            TextAlign = SKTextAlign.Center,
            TextSize = 30,
        };

        private static SKColor simpleColor = CoreHelper.ToColor("#B0FFD400").ToSKColor();
        private static SKImage img = null;
        private static SKColor whiteColor = CoreHelper.ToColor("#ffffff").ToSKColor();

        /// <summary>
        /// Wraps one WPF system family: FontSpacing holds its LineSpacing and BaseLine its
        /// Baseline, both in the units WPF reports.
        /// </summary>
        public class FontFamilyInfo
        {
            public FontFamilyInfo(string fontName, double fontSpacing, double baseLine)
            {
                FontName = fontName;
                FontSpacing = fontSpacing;
                BaseLine = baseLine;
            }
            public string FontName { get; set; }
            public double FontSpacing { get; set; }
            public double BaseLine { get; set; }
            /// <summary>
            /// Returns one cached typeface per weight, always normal width and upright; the first
            /// request for a weight creates it by family name and stores it under the lock.
            /// </summary>
            public SKTypeface GetTypeface(SKFontStyleWeight style)
            {
                lock (lockTypefaceCaches)
                {
                    if (TypefaceCaches.ContainsKey(style)) return TypefaceCaches[style];
                    var ri = SKTypeface.FromFamilyName(FontName, style, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
                    TypefaceCaches.Add(style, ri);
                    return ri;
                }
            }
            private readonly object lockTypefaceCaches = new();
            /// <summary>
            /// Because GetFontInfo returns the shared instances from the static list, every
            /// TextView using the same font shares these cached typefaces.
            /// </summary>
            public Dictionary<SKFontStyleWeight, SKTypeface> TypefaceCaches { get; set; } = new();
        }
    }
}
