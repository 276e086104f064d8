/*
 * Renders and hit-tests a signal generator panel whose model is a SignalGenerator. In normal mode
 * Draw paints a rounded panel with one numbered circular button per signal, and OnMouseDown maps a
 * click on those buttons to SimulatorIdx. In quick-signal mode it shows a foldable list of signals
 * resolved by name from API.SIGNALs. Each row is drawn as text, an LED or a percentage bar, plus a
 * tag whose area OnMouseUp uses to toggle folding. CalcBound places the handlers and the attach
 * point around the rotated bound, and Move asks a related object to reposition itself.
 */
using BradeZo.Dispatch;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using QRCoder;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System.Geometry;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UserControl = System.Windows.Controls.UserControl;


namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// SignalGenerator
    /// </summary>

    public class SignalGeneratorView : BaseItemView
    {

        ///最初构造
        public override void baseInit()
        {
            // Default size is 100 by 150. The three handlers and the center attach point must be
            // added here because CalcBound looks them up by type whenever Handlers is non-empty.
            Size = new Size(100, 150);
            Handlers.Add(new Handler()
            {
                Type = HandlerTypeEnum.Center
            });
            Handlers.Add(new Handler()
            {
                Type = HandlerTypeEnum.Size
            });
            Handlers.Add(new Handler()
            {
                Type = HandlerTypeEnum.Rotate
            });
            AttachPoints.Add(new AttachPoint()
            {
                Type = AttachPointTypeEnum.Center,

            });




            // Base initialization runs only after the handlers and attach point are registered.
            base.baseInit();

        }
        #region SP
        /// <summary>
        /// buttonRadius is the button circle radius and voffset the vertical spacing between rows;
        /// Draw and OnMouseDown both rely on them, so changing either shifts both the layout and
        /// the click mapping together.
        /// </summary>
        double buttonRadius = 10, voffset = 30, vheight = 20;

        /// <summary>
        /// Starts at -1 and is set by OnMouseDown to the row index of a clicked button.
        /// </summary>
        public int SimulatorIdx { get; set; } = -1;

        #endregion





        #region 构造

        public SignalGeneratorView()
        {
            baseInit();


        }
        public SignalGeneratorView(Point pos)
        {
            baseInit();
            Move(pos);
            // Moves first, then resizes to the same 100 by 150 that baseInit already set.
            Resize(new Size(100, 150));
        }
        public SignalGeneratorView(Point pos, Size size)
        {
            baseInit();
            Move(pos);
            Resize(size);
        }




        #endregion



        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            // After the base move, the model's related object, if any, is cast to Agv and asked to
            // reposition; if it is not an Agv the null-conditional call does nothing.
            base.Move(pos, manualMove, ignoreValue);
            var model = Model as SignalGenerator;
            if (model.RelationAgvObj != null)
                (model.RelationAgvObj as Agv)?.RelationSignalGeneratorReposition();
        }
        public override Point KeyPoint
        {
            get
            {
                return Center;
            }
        }

        /// <summary>
        /// These colors and the paints below are built once at type initialization and shared by
        /// every instance; the QS-prefixed ones are used in quick-signal mode.
        /// </summary>
        private static SKColor RoundRectFill = WPFExtensions.ToSKColor(CoreHelper.ToColor("#20008DFF"));
        private static SKColor RoundRectStroke = WPFExtensions.ToSKColor(CoreHelper.ToColor("#008DFF"));
        private static SKColor QSRoundRectFill = WPFExtensions.ToSKColor(CoreHelper.ToColor("#20E900FF"));
        private static SKColor QSRoundRectStroke = WPFExtensions.ToSKColor(CoreHelper.ToColor("#E900FF"));
        private static SKColor ButtonTriggerFill = WPFExtensions.ToSKColor(CoreHelper.ToColor("#723935"));
        private static SKColor ButtonTriggerStroke = WPFExtensions.ToSKColor(CoreHelper.ToColor("#CE5858"));
        private static SKColor QSButtonTriggerFill = WPFExtensions.ToSKColor(CoreHelper.ToColor("#E92416"));
        private static SKColor QSButtonTriggerStroke = WPFExtensions.ToSKColor(CoreHelper.ToColor("#5C1E1E"));
        public static SKColor ButtonFill = WPFExtensions.ToSKColor(CoreHelper.ToColor("#20395A"));
        private static SKColor ButtonStroke = WPFExtensions.ToSKColor(CoreHelper.ToColor("#008DFF"));
        public static SKColor QSButtonFill = WPFExtensions.ToSKColor(CoreHelper.ToColor("#30D0D0D0"));
        private static SKColor QSButtonStroke = WPFExtensions.ToSKColor(CoreHelper.ToColor("#D0D0D0"));

        public static Color TextColor = CoreHelper.ToColor("#FFFFFF");
        public static Color ValueTextColor = CoreHelper.ToColor("#FFF403");
        /// <summary>
        /// IsAntialias is captured from Global when the type initializes, so later changes to that
        /// setting do not reach these paints.
        /// </summary>
        internal static SKPaint ValueBarBorderPaint { get; set; } = new SKPaint()
        {
            Color = WPFExtensions.ToSKColor(CoreHelper.ToColor("#FFFFFF")),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
        };
        internal static SKPaint TagPaint { get; set; } = new SKPaint()
        {
            Color = WPFExtensions.ToSKColor(CoreHelper.ToColor("#A86FBE")),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
        };
        internal static SKPaint ValueBarPaint { get; set; } = new SKPaint()
        {
            Color = WPFExtensions.ToSKColor(CoreHelper.ToColor("#80FFF403")),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
        };
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // Skips drawing without a model or when hidden, then refreshes screen-space position,
            // size and bound for this frame.
            if (Model == null || !GetVisible()) return;
            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);

            // Drawing is clipped to the panel rectangle expanded by 20, so content that overflows
            // the item is cut off. The matching Restore must run on every path, and the quick-mode
            // drawing is wrapped in a try so an exception there cannot skip it.
            canvas.Save();
            var clip = new SKRect()
            {
                Location = SPos,
                Size = SSize
            };
            clip = DrawingAsset.ExpandRect(clip, 20);

            canvas.ClipRect(clip);


            var signggen = Model as SignalGenerator;
            // Row 0's button center is 20 units right of and below Position, and each later row is
            // voffset (30) lower: with four signals the buttons sit at y offsets 20, 50, 80 and
            // 110.
            var centerStart = Position + new Vector(20, 20);

            Vector buttonOffset = new Vector(0, voffset);
            if (!signggen.AsQuickSignalsViewer)
            {


                // Normal mode draws one button per signal, in trigger colors when signal.Trigger
                // is true. The signal number is centered on the button and its name is centered 40
                // units to the right.
                DrawingAsset.DrawRoundRect(canvas, SPos.ToPoint(), SSize.Width, SSize.Height, RoundRectFill, DrawingAsset.ConvertWithScale(1), RoundRectStroke, DrawingAsset.ConvertWithScale(8));


                signggen.Signals.Foreach(signal =>
                {

                    if (signal.Trigger)
                        DrawingAsset.DrawCircle(canvas, DrawingAsset.ConvertPoint(centerStart).ToPoint(), DrawingAsset.ConvertWithScale(buttonRadius), ButtonTriggerFill.ToColor(), DrawingAsset.ConvertWithScale(2), ButtonTriggerStroke);
                    else
                        DrawingAsset.DrawCircle(canvas, DrawingAsset.ConvertPoint(centerStart).ToPoint(), DrawingAsset.ConvertWithScale(buttonRadius), ButtonFill.ToColor(), DrawingAsset.ConvertWithScale(2), ButtonStroke);

                    DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(centerStart).ToPoint(), string.Format("{0}", signal.Number), TextColor, DrawingAsset.ConvertWithScale(8), SKTextAlign.Center);
                    DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(centerStart + new Vector(40, 0)).ToPoint(), string.Format("{0}", signal.Name), TextColor, DrawingAsset.ConvertWithScale(11), SKTextAlign.Center);

                    centerStart += buttonOffset;

                });
            }
            else
            {

                // In quick mode a folded panel shrinks to a 15 by 15 square in scaled units, while
                // an unfolded one uses the full size.
                if (!signggen.Fold)
                    DrawingAsset.DrawRoundRect(canvas, SPos.ToPoint(), SSize.Width, SSize.Height, QSRoundRectFill, DrawingAsset.ConvertWithScale(1), QSRoundRectStroke, DrawingAsset.ConvertWithScale(2));
                else
                    DrawingAsset.DrawRoundRect(canvas, SPos.ToPoint(), DrawingAsset.ConvertWithScale(15), DrawingAsset.ConvertWithScale(15), QSRoundRectFill, DrawingAsset.ConvertWithScale(1), QSRoundRectStroke, DrawingAsset.ConvertWithScale(2));



                ///Signals
                centerStart = Position + new Vector(10, 20);
                // Quick-mode rows start 10 units right of and 20 below Position. Labels are
                // left-aligned at that point, and value widgets start at half the panel width.
                try
                {

                    // The resolved list is rebuilt only while it is empty. Each name in
                    // QuickSignals is looked up in API.SIGNALs and unmatched names are dropped, so
                    // if none match, the lookup repeats on the next draw. A null list compares
                    // unequal to 0 and is not rebuilt here.
                    if (signggen.QuickSignalsConv?.Count == 0)
                    {
                        signggen.QuickSignalsConv = new List<API.SIGNALType>();


                        foreach (var signal in signggen.QuickSignals)
                        {
                            var getinfo = API.SIGNALs.Where(x => x.Name == signal)?.FirstOrDefault();

                            if (getinfo != null)
                                signggen.QuickSignalsConv.Add(getinfo);


                        }

                    }



                    // Rows are drawn only when unfolded; the tag further down is drawn in either
                    // state.
                    if (!signggen.Fold)
                        for (int j = 0; j < signggen.QuickSignalsConv.Count; ++j)
                        {
                            var signal = signggen.QuickSignalsConv[j];

                            // Null entries are skipped by continue before the row advance, so they
                            // take up no row space.
                            if (signal == null) continue;

                            ///动态更新
                            if (signal.DisposeFlag)
                            {
                                // A signal flagged with DisposeFlag is replaced, in the list and
                                // for this row, by the entry of the same name now in API.SIGNALs;
                                // if none exists the flagged object is drawn as is.
                                var getinfo = API.SIGNALs.Where(x => x.Name == signal.Name)?.FirstOrDefault();

                                if (getinfo != null)
                                {
                                    signggen.QuickSignalsConv[j] = getinfo;
                                    signal = getinfo;
                                }
                            }


                            // Alias is shown instead of Name whenever it is non-empty.
                            var nametxt = !string.IsNullOrEmpty(signal.Alias) ? signal.Alias : signal.Name;
                            DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(centerStart).ToPoint(), nametxt, TextColor, DrawingAsset.ConvertWithScale(13), SKTextAlign.Left);

                            if (signal.Control == API.SIGNALControlType.ValueShow)
                            {

                                DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(centerStart + new Vector((Size.Width / 2), 0)).ToPoint(), signal.ValueCache?.ToString(), ValueTextColor, DrawingAsset.ConvertWithScale(13), SKTextAlign.Left);

                            }
                            else if (signal.Control == API.SIGNALControlType.LED)
                            {
                                // The LED is lit for a nonzero numeric value or a true bool. The
                                // bool check runs second, so it decides when both apply; any other
                                // value leaves the LED off.
                                var ledon = false;
                                if (CoreHelper.IsNumber(signal.ValueCache))
                                {
                                    var v = Convert.ToDouble(signal.ValueCache);
                                    ledon = v == 0 ? false : true;
                                }
                                if (signal.ValueCache is bool v1)
                                {
                                    ledon = v1;
                                }

                                if (ledon)
                                    DrawingAsset.DrawCircle(canvas, DrawingAsset.ConvertPoint(centerStart + new Vector((Size.Width / 2) + buttonRadius, 0)).ToPoint(), DrawingAsset.ConvertWithScale(buttonRadius), QSButtonTriggerFill.ToColor(), DrawingAsset.ConvertWithScale(2), QSButtonTriggerStroke);
                                else
                                    DrawingAsset.DrawCircle(canvas, DrawingAsset.ConvertPoint(centerStart + new Vector((Size.Width / 2) + buttonRadius, 0)).ToPoint(), DrawingAsset.ConvertWithScale(buttonRadius), QSButtonFill.ToColor(), DrawingAsset.ConvertWithScale(2), QSButtonStroke);

                            }
                            else if (signal.Control == API.SIGNALControlType.Bar)
                            {

                                ///value
                                double value = 0;

                                if (CoreHelper.IsNumber(signal.ValueCache))
                                    value = Convert.ToDouble(signal.ValueCache);

                                // Value is clamped to 0..100, and non-numeric values count as 0.
                                if (value >= 100)
                                    value = 100;
                                if (value <= 0)
                                    value = 0;


                                // The bar starts at half the panel width and 10 units above the
                                // row's y, is 0.4 of the width wide and 18 high. The fill is inset
                                // by 2 on each side and scaled by value/100. With width 100 and
                                // value 50 this gives an outer bar of 40 by 18 and a fill of 18 by
                                // 14.
                                Point barpos = centerStart + new Vector(Size.Width/2, -voffset*0.5 + 5);
                                Rect barrect = new Rect(barpos, new Size(Size.Width * 0.4, voffset * 0.6));
                                Rect barrectfill = new Rect(barpos + new Vector(2, 2), new Size((Size.Width * 0.4 - 4) * (value / 100.0), voffset * 0.6 - 4));

                                canvas.DrawRect(DrawingAsset.ConvertRectToWorld(barrect), ValueBarBorderPaint);



                                canvas.DrawRect(DrawingAsset.ConvertRectToWorld(barrectfill), ValueBarPaint);


                                // The percentage is centered over the bar with up to two decimals,
                                // so 12.5 shows as 12.5% and 100 as 100%.
                                DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(centerStart + new Vector(Size.Width /2 + barrect.Width / 2, -1)).ToPoint(), value.ToString("0.##") + "%", ValueTextColor, DrawingAsset.ConvertWithScale(10), SKTextAlign.Center);


                            }


                            // Every drawn row advances by voffset, including rows whose control
                            // type adds nothing after the label.
                            centerStart += buttonOffset;

                        }


                    ///Tag
                    if (signggen.RelationAgvObj != null)
                    {
                        // This 11 by 11 rectangle at Position+(2,2) is the same area OnMouseUp
                        // tests to toggle Fold, so the two must change together.
                        Rect tagArea = new Rect(Position + new Vector(2, 2), new Size(11, 11));
                        canvas.DrawRoundRect(DrawingAsset.ConvertRectToWorld(tagArea), DrawingAsset.ConvertWithScale(2), DrawingAsset.ConvertWithScale(2), TagPaint);
                        DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(Position + new Vector(7.5, 8)).ToPoint(), "+", TextColor, DrawingAsset.ConvertWithScale(16), SKTextAlign.Center);

                    }


                }
                catch
                {
                }

            }

            // Restore removes the clip before base.Draw, so the base drawing is not limited to the
            // panel.
            canvas.Restore();

            base.Draw(canvas, from);

        }

        public override void OnMouseUp(Point p, System.Windows.Input.MouseEventArgs e)
        {

            // A release inside the tag rectangle toggles Fold and requests a repaint. The test
            // applies in either mode and whether or not the tag is drawn, and the base handler
            // still runs afterwards.
            Rect tagArea = new Rect(Position + new Vector(2, 2), new Size(11, 11));
            if (tagArea.Contains(p))
            {
                var signggen = Model as SignalGenerator;
                signggen.Fold = !signggen.Fold;
                SafeInvalidate();
            }

            base.OnMouseUp(p, e);
        }

        public override void OnMouseDown(Point p, SCanvas.HitTestMouseClickCount cnt, System.Windows.Input.MouseEventArgs e)
        {



            // 左键双击
            if (cnt == SCanvas.HitTestMouseClickCount.Double)
            {

            }
            // 左键拖动
            else if (cnt == SCanvas.HitTestMouseClickCount.One)
            {

                // Maps the click to a button row: subtract the first button center (20,20) and add
                // buttonRadius so each row's band begins at the top of its circle, then divide by
                // voffset. A click at Position+(22,52) gives (2,42), which is row 1; X 2 lies
                // within ±10, so SimulatorIdx becomes 1.
                var reporigin = p - Position - new Vector(20, 20) + new Vector(0, buttonRadius);
                int idx = (int)(reporigin.Y / voffset);

                // Only clicks whose X offset falls inside the circle's horizontal span update
                // SimulatorIdx; otherwise the previous value is kept.
                if (reporigin.X > -buttonRadius && reporigin.X < buttonRadius)
                {
                    SimulatorIdx = idx;
                }

            }
            base.OnMouseDown(p, cnt, e);
        }

        public override void CalcBound()
        {
            // While a project is loading nothing is recomputed, not even BaseCalcBound.
            if (Global.Instance.LoadingProject) return;

            Rect bounds = new Rect(Position, Size);

            // Bound is derived from the position-size rectangle together with the current Radian,
            // so the handle positions below follow rotation.
            Bound = DrawingAsset.GetRectRotateBound(bounds, Radian);



            // The guard avoids indexing handlers by type before baseInit has added them. The
            // center handler sits at the middle of the unrotated rectangle. The size and rotate
            // handles sit just outside the rotated bound's bottom-right and top-right corners,
            // offset by Global.SelecttedSpace.
            if (Handlers.Count > 0)
            {

                ///Rotate
                Handlers[HandlerTypeEnum.Center].Position = Position + new Vector(Size.Width / 2, Size.Height / 2);
                Handlers[HandlerTypeEnum.Size].Position = Bound.BottomRight + new Vector(Global.SelecttedSpace, Global.SelecttedSpace);
                Handlers[HandlerTypeEnum.Rotate].Position = Bound.TopRight + new Vector(Global.SelecttedSpace, -Global.SelecttedSpace);
                AttachPoints[AttachPointTypeEnum.Center].Position = Center;


            }

            BaseCalcBound();
        }

        #region Assets

        /// <summary>
        /// Built once during type initialization, using this class as the declaring type reported
        /// by GetCurrentMethod.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, false);

        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            BaseItemView.addPropertyDetail(collection);
            return collection.Map;
        }


        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            BaseItemView.addSavePropertyDetail(collection);
            return collection.Map;
        }


        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "信号发生器",
            ControlType = typeof(SignalGeneratorView),
            ItemType = typeof(SignalGenerator),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(SignalGeneratorView), "一般元件"),
            Icon2 = "\ue71e",
            IconSize = 15,
            ClickEvent = (object sender, RoutedEventArgs e) =>
            {
            },
            ParaCreations = new ParaCreationCollection
            {
                Paras = new List<ParaCreation>()
                {
                    new ParaCreation("起始点","请确认放置位置",0,0)
                    {
                        Action = (ParaCreation para, SDrawing sdrawing, string input) =>
                        {
                        }
                    },
                }
            }
        };


        #region Property


        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// PropertyShow is declared first because static initializers run in textual order and this
        /// call needs the collection to exist.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        #endregion
        #endregion
    }
}
