/*
 * Draws an elevator station on a SkiaSharp canvas and registers it with the drawing wizard, the
 * property tree and save settings. Draw converts the world position, size and bound to screen
 * values and picks one of four images from the elevator's travel status and, when idle, its door
 * status. It then draws the image rotated about its centre, followed by unrotated name and floor
 * labels. The static property collections are built when the class is first used, and each one
 * must exist before the dictionary built from it.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.ElevatorDir;
using SkiaSharp;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;



namespace BradeZo.Viewer.View.Controls
{
    public class ElevatorView : StationView
    {
        public override JObject SimpleSerialize()
        {
            var json = base.SimpleSerialize();
            // Adds the elevator's MarkPoint value as "Name"; when MarkPoint is null, the `?.`
            // gives a null value instead of throwing.
            json.Add(new JProperty("Name", (Model as BradeZo.Items.Elevator).MarkPoint?.GetValue().ToString()));
            return json;
        }

        /// <summary>
        /// Inside a static initializer, GetCurrentMethod().DeclaringType resolves to ElevatorView,
        /// so the copiable properties are read from this class.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType);

        //制作向导设置数据
        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "电梯",
            ControlType = typeof(ElevatorView),
            ItemType = typeof(BradeZo.Items.Elevator),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(ElevatorView), "一般元件"),
            Icon2 = "\ue7d8",
            IconSize = 15,
            ClickEvent = (sender, e) => { },
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>()
                {
                    new ParaCreation("起始点", "请确认放置位置", 0, 0)
                    {
                        Action = (ParaCreation para, SDrawing sdrawing, string input) =>
                        {

                        }
                    }
                }
            }
        };

        public ElevatorView()
        {
            baseInit();
        }

        /// <summary>
        /// Move runs before Resize, so the control takes its position first and is then shrunk from
        /// the 120x150 default to 30x20.
        /// </summary>
        public ElevatorView(Point pos)
        {
            baseInit();
            Move(pos, false);
            Resize(new Size(30, 20), false);
        }

        public ElevatorView(Point pos, Size size)
        {
            baseInit();
            Move(pos, false);
            Resize(size, false);
        }

        public override void baseInit()
        {
            base.baseInit();
            // This 120x150 default applies to every constructor; the other constructors may
            // override it afterwards.
            Size = new Size(120, 150);
        }

        /// <summary>
        /// The image is static and shared by all elevator views, but Draw assigns it on every call
        /// before using it.
        /// </summary>
        static SKImage img = null;

        public static Color textColor = CoreHelper.ToColor("#D0DEC7");

        public static Color floorColor = CoreHelper.ToColor("#00FF00");

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (Model == null || !GetVisible()) return;
            // The screen values are recomputed on every draw, so they follow the current zoom and
            // pan.
            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            var model = Model as BradeZo.Items.Elevator;

            // Up and Down take priority; the door state is checked only when the elevator is
            // neither rising nor falling.
            if (model?.ElevatorConfig?.Status == IElevatorType.ElevatorTypeStatusEnum.Up) img = DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\ElevatorImages\\elevator-2.png"].SKImageSource;
            else if (model?.ElevatorConfig?.Status == IElevatorType.ElevatorTypeStatusEnum.Down) img = DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\ElevatorImages\\elevator-3.png"].SKImageSource;
            else
            {
                if (model.ElevatorFloor != null)
                {
                    if (model.ElevatorFloor.Status == IElevatorType.DoorTypeStatusEnum.Opened) img = DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\ElevatorImages\\elevator-5.png"].SKImageSource;
                    else img = DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\ElevatorImages\\elevator-1.png"].SKImageSource;
                }
                else
                {
                    img = DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\ElevatorImages\\elevator-1.png"].SKImageSource;
                }
            }
            double alpha = 1d;
            // In focus mode, an unfocused view fades to FocusViewAlpha/255, for example 128 gives
            // about 0.5. Otherwise a selected view is drawn at half opacity.
            if (Global.Instance.FocusViewMode && !FocusView) alpha = Global.FocusViewAlpha / 255d;
            else alpha = (IsSelectted ? 0.5 : 1);

            // Save/Restore limit the rotation to the image, so the labels drawn afterwards stay
            // upright.
            canvas.Save();
            canvas.RotateRadians((float)Radian, SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2);
            DrawingAsset.DrawImage(canvas, img, SPos, SSize, alpha);
            canvas.Restore();
            var pos = new Point(Position.X + Size.Width / 2, Position.Y + Size.Height / 2);

            // The name label sits below the bottom edge. With the default height of 150, it is
            // 75+22.5=97.5 below the centre, and the text height is also 22.5.
            var name = pos + new Vector(0, Size.Height / 2 + Size.Height * 0.15);
            // The floor number sits near the top edge. With a height of 150, it is -75+13.5=-61.5
            // from the centre.
            var floor = pos + new Vector(0, -Size.Height / 2 + Size.Height * 0.09);
            // The floor suffix is added only when both the config and the floor are present; with
            // just a config, only the name is shown.
            if (model?.ElevatorConfig != null && model.ElevatorFloor != null)
                DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(name), $"{model.ElevatorConfig.Name}-{model.ElevatorFloor.FloorNumber}楼", textColor, DrawingAsset.ConvertWithScale(Size.Height * 0.15));
            else if (model?.ElevatorConfig != null)
                DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(name), $"{model.ElevatorConfig.Name}", textColor, DrawingAsset.ConvertWithScale(Size.Height * 0.15));

            if (model?.ElevatorConfig?.CurrentFloor != null)
                DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(floor), $"{model.ElevatorConfig.CurrentFloor.FloorNumber}", floorColor, DrawingAsset.ConvertWithScale(Size.Height * 0.15));

            IStation.DrawResPoint(canvas, Model as IStation);
            BaseDraw(canvas, from);

        }

        public override void CalcBound()
        {
            base.CalcBound();
            // Area locks are recalculated only after the base bound has been refreshed.
            CalcAreaLocks();
        }

        //以下是界面树的属性显示，可编辑界面属性设置
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// This initializer relies on PropertyShow being declared, and so initialized, earlier in
        /// the class.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        /// <summary>
        /// `new` hides StationView's static method. The station's details are registered into the
        /// same collection, and its Map is returned.
        /// </summary>
        public static new Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            StationView.addPropertyDetail(collection);
            return collection.Map;
        }

        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        /// <summary>
        /// Works the same way as addPropertyDetail, but for the save settings collection declared
        /// just above.
        /// </summary>
        public static new Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            StationView.addSavePropertyDetail(collection);
            return collection.Map;
        }

    }

}
