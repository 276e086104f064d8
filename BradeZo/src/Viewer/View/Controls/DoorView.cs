/*
 * A door element shown on the editing canvas. Construction sets a default 150 by 45 size, center,
 * size and rotate handlers and a center attach point. Draw picks the opened or closed image by the
 * door's status and paints it rotated about its center. CalcBound derives the rotated bound and
 * handler positions and then rebuilds the grid area locks. Static members supply palette metadata
 * and the property and save lists.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BradeZo.Viewer.View.Controls
{
	public class DoorView : BaseItemView
	{


        //DoorView==================
        public override void baseInit()
        {
			// The handlers and attach point are added before base.baseInit runs.
			Size = new Size(150, 45);
			Handlers.Add(new Handler() { Type = HandlerTypeEnum.Center });
			Handlers.Add(new Handler() { Type = HandlerTypeEnum.Size });
			Handlers.Add(new Handler() { Type = HandlerTypeEnum.Rotate });

			AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Center });

			base.baseInit();
		}

		public DoorView()
		{
			baseInit();
		}

		/// <summary>
		/// Resizes to 150 by 45, the same size baseInit sets, after moving to the given point.
		/// </summary>
		public DoorView(Point pos)
		{
			baseInit();
			Move(pos, false);
			Resize(new Size(150, 45), false);
		}

		public DoorView(Point pos, Size size)
		{
			baseInit();

			Move(pos, false);
			Resize(size, false);
		}
		//DoorView==================

		public override Point KeyPoint => Center;

		public override void Draw(SKCanvas canvas, DrawingFromEnum from)
		{
			// Nothing is drawn, not even the base overlay, while no model is attached or the item
			// is hidden.
			if (Model == null || !GetVisible())
				return;

            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);

            Door door = Model as BradeZo.Items.Door;
            // A stored image path that no longer exists is rebased onto the application directory
            // from its "\Resources" segment. For example, "X:\old\Resources\a.png" becomes the
            // application directory plus "\Resources\a.png". Paths without that segment stay
            // unchanged.
            if (!System.IO.File.Exists(door.ImgPathOpened))
            {
                if (door.ImgPathOpened.Contains("\\Resources"))
                {
                    var path = door.ImgPathOpened.Substring(door.ImgPathOpened.IndexOf("\\Resources"));
                    door.ImgPathOpened = Associate.GetApplicationDirectory() + path;

                }
            }
            if (!System.IO.File.Exists(door.ImgPathClosed))
            {
                if (door.ImgPathClosed.Contains("\\Resources"))
                {
                    var path = door.ImgPathClosed.Substring(door.ImgPathClosed.IndexOf("\\Resources"));
                    door.ImgPathClosed = Associate.GetApplicationDirectory() + path;

                }
            }

            // The image is looked up by the repaired path, so the rebasing above must run first.
            if (door.Status == Door.DoorStatusEnum.Opened)
                img = DrawingAsset.SKImageLib[door.ImgPathOpened].SKImageSource;
            else if (door.Status == Door.DoorStatusEnum.Closed)
                img = DrawingAsset.SKImageLib[door.ImgPathClosed].SKImageSource;

            // In focus view mode, items outside the focus use FocusViewAlpha scaled to 0 to 1. An
            // alpha of 128 would give about 0.5. Otherwise a selected door is drawn at half
            // opacity.
            double op = 1;
            if (BradeZo.Model.Global.Instance.FocusViewMode && !FocusView)
                op = ((double)BradeZo.Model.Global.FocusViewAlpha) / 255;
            else
                op = IsSelectted ? 0.5 : 1;

            // Save and Restore keep the rotation to the image only, so base.Draw paints in
            // unrotated space.
            canvas.Save();

            // The pivot is the screen-space center, which is SPos plus half of SSize.
            canvas.RotateRadians((float)Radian, SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2);

            DrawingAsset.DrawImage(canvas, img, SPos, SSize, op);

            canvas.Restore();


            base.Draw(canvas, from);
		}

		public override void CalcBound()
		{
			// Skipped while a project is loading, so bounds and locks keep their previous values.
			if (Global.Instance.LoadingProject)
				return;

			Rect basebound = new Rect(Position, Size);

			// Bound is the box around the rotated rectangle, so it grows with any angle that is
			// not a multiple of 90 degrees.
			Bound = DrawingAsset.GetRectRotateBound(basebound, Radian);
			if (Handlers.Count > 0)
			{
				Handlers[HandlerTypeEnum.Center].Position = Position + new Vector(Size.Width / 2, Size.Height / 2);
				// The size and rotate handles sit SelecttedSpace outside the bound's bottom-right
				// and top-right corners.
				Handlers[HandlerTypeEnum.Size].Position = Bound.BottomRight + new Vector(Global.SelecttedSpace, Global.SelecttedSpace);
				Handlers[HandlerTypeEnum.Rotate].Position = Bound.TopRight + new Vector(Global.SelecttedSpace, -Global.SelecttedSpace);
				AttachPoints[AttachPointTypeEnum.Center].Position = Center;
			}

			BaseCalcBound();

            CalcAreaLocks();
        }

        public override void CalcAreaLocks()
        {
            // Takes a snapshot of the current locks so that only these older entries are removed
            // later.
            var tmpAreaLocks = NormalAreaLocks.ToList();

            var w = Size.Width;
            var h = Size.Height;

            HashSet<(int, int)> res = new();
            // Collects the grid cells covered by the door's rectangle, centered on KeyPoint, with
            // the angle offset by a quarter turn.
            GeometryHelper.RectGetAreas(res, KeyPoint, w, h, Radian + Math.PI / 2, 0, 0, 0);
            foreach (var item in res)
            {
                AreaLock areaLock = new AreaLock(item, (BradeZo.Items.IItem)Model, null) { IsAgvBound = true };
                NormalAreaLocks.Add(areaLock);
            }
            // CalcAreaLocksBase runs while both the new and the old locks are in NormalAreaLocks.
            CalcAreaLocksBase(res);

            if (tmpAreaLocks.Count > 0)
            {
                foreach (var item in tmpAreaLocks)
                {
                    NormalAreaLocks.Remove(item);
                }
            }

            // The bound is recomputed from the final list, which holds only the new locks.
            NormalAreaLocksBound = AreaList.GetBound2(NormalAreaLocks);
        }

        /// <summary>
        /// Inside a static initializer, GetCurrentMethod().DeclaringType resolves to DoorView.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType);

        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "门/光栅",//图符名称
			ControlType = typeof(DoorView),//控件类型
			ItemType = typeof(Door),//数据类型
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(DoorView), "一般元件"),//图符类型选择
            Icon2 = "\uE7D7",
            IconSize = 15,
            ClickEvent = (sender, e) =>
            {
            },
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>()
				{
					new ParaCreation("起始点", "请确认放置位置", 0, 0)
					{
						Action=(para,sdrawing,input)=>
						{
						},
					},

				},
            },
        };

        #region 图符显示参数定义
        /// <summary>
        /// A static image shared by all DoorView instances, overwritten by each Draw call.
        /// </summary>
        static SKImage img = null;
        static Color textColor = CoreHelper.ToColor("#D0DEC7");
        #endregion

        #region 图符参数管理




        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Static initializers run in text order, so PropertyShow must stay above this line or
        /// addPropertyDetail receives null.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        /// <summary>
        /// 添加PropertyDetail的“属性”
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            // Fills the collection with the base item properties and returns its Map.
            BaseItemView.addPropertyDetail(collection);
            return collection.Map;
        }

        /// <summary>
        /// 属性及其“显示名称”
        /// </summary>
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Depends on PropertySave being initialized above it, for the same ordering reason as
        /// PropertyDetail.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        /// <summary>
        /// 添加SavePropertyDetail的“属性”
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            BaseItemView.addSavePropertyDetail(collection);
            return collection.Map;
        }


        #endregion
    }
}
