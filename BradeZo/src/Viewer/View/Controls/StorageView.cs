/*
 * Draws and edits a rectangular storage grid on a Skia canvas and keeps its Storage model's unit
 * grid in step with the drawn size. The column and row counts come from truncating the size by
 * unit size plus spacing. That math runs in NextStep, ResizeFunc and MultiMouseUp, which rebuild
 * the model grid through CreateStorageStatus. Pointer handlers map a click back into the same
 * grid, after undoing rotation, to toggle unit state or link neighbours on the floor picked by
 * CurrentFloor. ResizeFlag, set by drags, multi-resize and property edits, postpones the grid
 * rebuild until the next mouse-up.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Viewer.View.Controls;

public class StorageView : SDrawing {
	public StorageView(){
		baseInit();
		Move(new Point(0,0));
		Resize(new Size(30,20));
	}
	public StorageView(Point pos, Size size)
	{
		baseInit();
		Move(pos);
		Resize(size);
	}
	/// <summary>
	/// Click modes for OnMouseDown; None makes a click only select, and a right click resets the
	/// mode to None.
	/// </summary>
	public enum OperateEnum {
		None,
		DefineUnused,
		Empty,
		WithCargo,
		Connection
	}
	public OperateEnum Operate {get;set;} = OperateEnum.None;
	public static List<System.Reflection.PropertyInfo> PropertiesInfo { get; set; }
	public static SDrawingInfo Info { get; set; }
	public string TextInfo {get;set;}
	public static RightMenuInfoCollection RightMenuInfoCollection { get; set; }
	/// <summary>
	/// The four Unit values are the stored sizes that every grid count, draw offset and hit test
	/// divides by.
	/// </summary>
	[Copiable(true)]
	public double UnitWidth { get; set; } = 120;
	[Copiable(true)]
	public double UnitHeight { get; set; } = 120;
	[Copiable(true)]
	public double UnitXSpace { get; set; } = 15;
	[Copiable(true)]
	public double UnitYSpace { get; set; } = 10;
	/// <summary>
	/// The Real properties convert through Model.API on every get and set, so the property panel
	/// edits converted values while the stored Unit fields keep the layout units.
	/// </summary>
	public double UnitWidthReal {
		get=>BradeZo.Model.API.ToWorldSize(UnitWidth);
		set=>UnitWidth=BradeZo.Model.API.ToPixelSize(value);
	}
	public double UnitHeightReal {
		get=>BradeZo.Model.API.ToWorldSize(UnitHeight);
		set=>UnitHeight=BradeZo.Model.API.ToPixelSize(value);
	}
	public double UnitXSpaceReal {
		get=>BradeZo.Model.API.ToWorldSize(UnitXSpace);
		set=>UnitXSpace=BradeZo.Model.API.ToPixelSize(value);
	}
	public double UnitYSpaceReal {
		get=>BradeZo.Model.API.ToWorldSize(UnitYSpace);
		set=>UnitYSpace=BradeZo.Model.API.ToPixelSize(value);
	}
	SKCanvas canvasCache = null;
	public override ISDrawing Create(Point p,bool isDrawing = true)
	{
		base.Create(p);
		Position = p;
		return this;
	}
	public override ISDrawing Drawing(Point p)
	{
		if(IsDrawing) {
			if(DrawingStep==1) {
				// Absolute differences keep the size positive when the pointer moves up or left of
				// the start, while Position stays at the start point; start (100,100) and pointer
				// (40,160) give 60x60.
				Size = new Size(Math.Abs(p.X-Position.X),Math.Abs(p.Y-Position.Y));
			}
			CalcBound();
		}
		return this;
	}
	public override bool NextStep(Point p)
	{
		base.NextStep(p);
		// Step 2 ends interactive drawing. Example: width 1000 and height 500 with defaults give
		// 1000/135 = 7.4 → 7 columns and 500/130 = 3.8 → 3 rows, and the model grid is rebuilt as
		// 7x3 with LayerCount layers.
		if(DrawingStep==2) {
			double width = Size.Width;
			double height = Size.Height;
			int xid = (int)(width /(UnitWidth+UnitXSpace));
			int yid = (int)(height / (UnitHeight+UnitYSpace));
			if(Model is Storage storage) storage.StorageInfoStatus.CreateStorageStatus(xid,yid,LayerCount);
			IsDrawing = false;
			Invalidate();
			return true;
		}
		return false;
	}
	/// <summary>
	/// Handlers are added as Center, Size, Rotate, and CalcBound looks each one up by its type, so
	/// all three must exist before CalcBound positions them.
	/// </summary>
	public override void baseInit()
	{
		Size = new Size(30,20);
		Handlers.Add(new Handler(){Type = HandlerTypeEnum.Center});
		Handlers.Add(new Handler(){Type = HandlerTypeEnum.Size});
		Handlers.Add(new Handler(){Type = HandlerTypeEnum.Rotate});
		AttachPoints.Add(new AttachPoint(){Type = AttachPointTypeEnum.Center});
		base.baseInit();
	}
	[Copiable(true)]
	public System.Windows.Media.Color VerBarColor { get; set; } = CoreHelper.ToColor("#35499C");
	[Copiable(true)]
	public System.Windows.Media.Color HorBarColor { get; set; } = CoreHelper.ToColor("#F97F27");
	[Copiable(true)]
	public System.Windows.Media.Color ConnectionColor { get; set; } = CoreHelper.ToColor("#F97F27");
	/// <summary>
	/// The paints are static and shared by every StorageView; Draw rewrites their stroke widths on
	/// each call for the current zoom.
	/// </summary>
	static SKPaint paintfill;
	static SKPaint paint_id;
	static SKPaint paint_id_border;
	static SKPaint paint1;
	static SKPaint paint2;
	static SKPaint paint_dash;
	static SKPaint paint_dash2;
	static SKPaint paint_hover;
	static SKPaint paint_hover2;
	public static SKColor whiteColor;
	public static SKColor greenColor;
	[Copiable(true)]
	public int LayerCount {get;set;} = 5;
	[Copiable(true)]
	public bool FirstFloorWithoutBar { get; set; } = false;
	/// <summary>
	/// The default list has five entries to match the default LayerCount of 5; item Names are the
	/// floor labels that CurrentFloor is compared with.
	/// </summary>
	[Copiable(true)]
	public EditableInfoType LayerHeight {get;set;} = new EditableInfoType(){
		Items = new (){new(){Name="1",Value="1.5"},new(){Name="2",Value="1.5"}, new(){Name = "3", Value = "1.5" }, new() { Name = "4", Value = "1.5" }, new() { Name = "5", Value = "1.5" } }
	};
	public override double DirtyAreaSpace { get; set; } = 150;
	/// <summary>
	/// A floor label, not an index: it is matched against LayerHeight item Names, and units are on
	/// it when ZID + 1 prints as this string.
	/// </summary>
	public string CurrentFloor { get; set; } = "1";
	public override double RadianOffset { get; set; } = 0;
	/// <summary>
	/// Model must be a Storage. Each unit on the current floor has its links copied to the units at
	/// the same column and row on every layer. The first two dash-separated fields are kept and the
	/// last is replaced by that unit's ZID; for example "3-2-0" is written as "3-2-2" on the unit
	/// with ZID 2. An empty link clears the other layers too. The string needs at least two
	/// non-empty fields.
	/// </summary>
	public void CopyConnectionInfoToOtherLayer()
	{
		Storage storage = Model as Storage;
		var curfloor = (storage.StorageInfoStatus.Units.Where(x => (x.ZID + 1).ToString() == CurrentFloor)).ToList();
		var floorunits = curfloor.OrderBy(x=>x.YID).ThenBy(x=>x.XID).ToList();
		foreach (var unit in floorunits)
		{
			//前一个站点、之后有连接的
			if (unit.ConnectByID != "") {
				string[] info = unit.ConnectByID.Split("-",StringSplitOptions.RemoveEmptyEntries);
				var oivs = (storage.StorageInfoStatus.Units.Where(x => x.XID == unit.XID && x.YID == unit.YID)).ToList();
				foreach (var oiv in oivs)
					oiv.ConnectByID = string.Format("{0}-{1}-{2}",info[0],info[1],oiv.ZID);
			}
			else if (unit.ConnectByID == "") {
				var oivs = (storage.StorageInfoStatus.Units.Where(x => x.XID == unit.XID && x.YID == unit.YID)).ToList();
				foreach (var oiv in oivs)
					oiv.ConnectByID = "";
			}
			if (unit.ConnectID != "") {
				string[] info = unit.ConnectID.Split("-",StringSplitOptions.RemoveEmptyEntries);
				var oivs = (storage.StorageInfoStatus.Units.Where(x => x.XID == unit.XID && x.YID == unit.YID)).ToList();
				foreach (var oiv in oivs)
					oiv.ConnectID = string.Format("{0}-{1}-{2}",info[0],info[1],oiv.ZID);
			}
			else if (unit.ConnectID == "") {
				var oivs = (storage.StorageInfoStatus.Units.Where(x => x.XID == unit.XID && x.YID == unit.YID)).ToList();
				foreach (var oiv in oivs)
					oiv.ConnectID = "";
			}
		}
		SafeInvalidate();
	}
	bool IsCurrentFloor(EditableItemType x) => x.Name == this.CurrentFloor;
	public override void Draw(SKCanvas canvas,DrawingFromEnum from)
	{
		this.canvasCache = canvas;
		if(Model == null || !GetVisible()) return;
		// Screen-space position, size and bound are refreshed on every draw before any geometry is
		// computed from them.
		SPos = DrawingAsset.ConvertPoint(Position,false);
		SSize = DrawingAsset.ConvertSize(Size,false);
		SBound = DrawingAsset.ConvertRectToWorld(Bound);
		// Same truncated grid counts as NextStep, so only whole cells that fit are drawn.
		int xid = (int)(Size.Width / (UnitWidth + UnitXSpace));
		int yid = (int)(Size.Height / (UnitHeight + UnitYSpace));
		int layer = LayerCount;
		var xwidth = UnitWidth + UnitXSpace;
		var yheight = UnitHeight + UnitYSpace;
		float xunit = (float)UnitWidth;
		float yunit = (float)UnitHeight;
		// The double-letter values are scaled screen sizes of one cell pitch (cell plus gap) and
		// of one cell without the gap.
		float xxunit = DrawingAsset.ConvertWithScale(UnitWidth + UnitXSpace);
		float yyunit = DrawingAsset.ConvertWithScale(UnitHeight + UnitYSpace);
		float xxcunit = (float)DrawingAsset.ConvertWithScale(UnitWidth);
		float yycunit = (float)DrawingAsset.ConvertWithScale(UnitHeight);
		Storage storage = Model as Storage;
		// Rotation is about the screen-space centre; the early return above happens before Save,
		// so the Restore after drawing pairs only with this Save.
		canvas.Save();
		canvas.RotateRadians((float)Radian,SPos.X+SSize.Width/2,SPos.Y + SSize.Height / 2);
		try {
			paint1.StrokeWidth = (float)DrawingAsset.ConvertWithScale(1.0);
			paint_dash.StrokeWidth = (float)DrawingAsset.ConvertWithScale(1.0);
			paint_dash.StrokeWidth = (float)DrawingAsset.ConvertWithScale(1.0);
			paint_hover.StrokeWidth = (float)DrawingAsset.ConvertWithScale(5.0);
			float inxsize = (float)DrawingAsset.ConvertWithScale(UnitWidth * 0.3);
			float inysize = (float)DrawingAsset.ConvertWithScale(UnitHeight * 0.3);
			float paddxysize = -(float)DrawingAsset.ConvertWithScale(5.0);
			float hoverx = 0, hovery = 0;
			Storage.StorageUnit target = null;
			int floor = 0;
			// Only one floor is drawn. Its index is the position of the LayerHeight item named
			// CurrentFloor, or of the first item when none matches. An empty list yields -1, so no
			// z passes the filter below.
			if(layer != 0) {
				var dic = LayerHeight.Items.Where(x => x.Name == CurrentFloor);
				var dir = dic?.FirstOrDefault();
				if(dir==null) dir = LayerHeight.Items.FirstOrDefault();
				floor = LayerHeight.Items.IndexOf(dir);
			}
			// A LayerCount of 0 is treated as one layer so the loops still run.
			layer = layer == 0 ? 1 : layer;
			for(int x = 0; x < xid; x++) {
				for(int y = 0; y < yid; y++) {
					for(int z = 0; z < layer;z++) {
						if(z != floor) {
							continue;
						}
						var unit = storage[x,y,z];
						if(unit == null) continue;
						//计算横杆防止在视图范围内绘制全部的形状
						var prev = unit.GetPrevUnit(unit);
						prev = prev == null ? unit : prev;
						var next = unit.GetNextUnit(unit);
						next = next == null ? unit : next;

						float xpos = (float)(SPos.X + prev.XID * xxunit);
						float ypos = (float)(SPos.Y + prev.YID * yyunit);

						float xpos2 = (float)(Position.X + prev.XID * xwidth);
						float ypos2 = (float)(Position.Y + prev.YID * yheight);

						float xpos3 = (float)(SPos.X + next.XID * xxunit) + xxcunit;
						float ypos3 = (float)(SPos.Y + next.YID * yyunit) + yycunit;

						// Example: prev XID 2 and next XID 4 give a world width of (4 - 2 + 1) *
						// 120 = 360, counting cell widths only.
						xunit = (float)((next.XID - prev.XID + 1) * UnitWidth);
						yunit = (float)((next.YID - prev.YID + 1) * UnitHeight);

						SKRect sbound = new SKRect(xpos,ypos,xpos3,ypos3);
						Rect bound = new Rect(xpos2,ypos2,xunit,yunit);

						// The numbered 4 to 6 values describe this single cell at (x, y); they are
						// used for per-cell overlays and cargo placement, while sbound is used for
						// run-wide fills.
						float xpos4 = (float)(SPos.X + x * xxunit);
						float ypos4 = (float)(SPos.Y + y * yyunit);
						float xpos5 = xpos4 + xxcunit;
						float ypos5 = ypos4 + yycunit;

						float xpos6 = (float)(Position.X + x * xwidth);
						float ypos6 = (float)(Position.Y + y * yheight);
						float xunit2 = (float)UnitWidth;
						float yunit2 = (float)UnitHeight;

						SKRect sbound2 = new SKRect(xpos4, ypos4, xpos5, ypos5);
						Rect bound2 = new Rect(xpos6, ypos6, xunit2, yunit2);

						if(unit != null) {
							if(unit.Enable) {
								// Fill and outline are drawn only when the unit shares its column
								// with prev, which avoids drawing the same spanning rectangle once
								// for each unit it covers.
								if(unit.XID == prev.XID) {
									canvas.DrawRect(sbound,paintfill);
								}
								if(unit.Used) {
									// Used cells get an inner rounded rectangle: the negative
									// 5-unit padding is passed to ExpandRect, with corner radii at
									// 30% of the unit size.
									canvas.DrawRoundRect(new(DrawingAsset.ExpandRect(sbound,paddxysize),inxsize,inysize),paint2);
								}
								if(unit.XID == prev.XID) {
									// Cells sharing a row or column with the hovered cell get an
									// extra outline, which crosshairs the hover position.
									if(HoverStorage != null && (HoverStorage.Item1 == x || HoverStorage.Item2 == y)) {
										paint_hover2.StrokeWidth = (float)DrawingAsset.ConvertWithScale(1.0);
										canvas.DrawRect(sbound,paint1);
										canvas.DrawRect(sbound,paint_hover2);
									} else
										canvas.DrawRect(sbound,paint1);
								}
								if(unit != null && unit.CargoAreas.Count > 0) {
									// Cargo is centred on the single-cell world rectangle and not
									// on the spanning run.
									SDrawing.DrawCargoAreas(canvas,unit,unit.CargoAreas,GeometryHelper.GetCenter(bound2),bound2.Size,0);
								}
							} else {
								// Disabled cells are invisible unless the view is selected, when
								// they get a dashed outline.
								if(IsSelectted)
									canvas.DrawRect(sbound2,paint_dash2);
							}
						} else if(unit == null) {
							canvas.DrawRect(sbound,paint_dash);
						}
						//RelateSta用于储位绑定相关联的站点
						if(!string.IsNullOrEmpty(unit.RelateSta)) {
							float textsize = DrawingAsset.ConvertWithScale(12);
							DrawingAsset.DrawText(canvas,new SKPoint(xpos4 + unit.RelateSta.Length * textsize / 2, ypos4 + textsize / 2),unit.RelateSta,whiteColor.ToColor(),textsize);
						}
						// Item3 is always 0 as set by OnMouseOver. The hovered unit and its prev's
						// screen corner are kept for the ID label drawn after the loops.
						if(HoverStorage != null && HoverStorage.Item1 == x && HoverStorage.Item2 == y && HoverStorage.Item3 == 0) {
							var expandsbound = DrawingAsset.ExpandRect(sbound2,2.5f);
							paint_hover.StrokeWidth = (float)DrawingAsset.ConvertWithScale(5.0);
							canvas.DrawRect(expandsbound,paint_hover);
							target = unit;
							hoverx = xpos;
							hovery = ypos;
						}
					}
				}
			}
			if(HoverStorage != null) {
				if(target != null) {
					// The label shows 1-based column, row and layer.
					string info = string.Format("ID: {0}-{1}-{2}",target.XID + 1,target.YID + 1,target.ZID + 1);
					float idSize = DrawingAsset.ConvertWithScale(12);
					float infoLen = DrawingAsset.MeasureText(info,idSize);
					paint_id_border.StrokeWidth = (float)DrawingAsset.ConvertWithScale(2.0);
					float addx = 0;
					// addx centres the label over one cell: a scaled cell of 120 and text of 80
					// give (120 - 80) / 2 = 20.
					if(infoLen > UnitWidth) addx = -(float)((infoLen - DrawingAsset.ConvertWithScale(UnitWidth)) / 2);
					else addx = (float)((DrawingAsset.ConvertWithScale(UnitWidth) - infoLen) / 2);
					float x = hoverx + addx - (float)DrawingAsset.ConvertWithScale(5);
					float y = (float)(hovery - DrawingAsset.ConvertWithScale(28));
					float x2 = hoverx + addx + infoLen + (float)DrawingAsset.ConvertWithScale(5);
					float y2 = hovery - (float)DrawingAsset.ConvertWithScale(8);
					canvas.DrawRect(new(x,y,x2,y2),paint_id);
					canvas.DrawRect(new(x,y,x2,y2),paint_id_border);
					DrawingAsset.DrawText(canvas,new SKPoint(hoverx + addx,(float)(hovery - DrawingAsset.ConvertWithScale(18))),info,whiteColor.ToColor(),idSize);
					//左右行列标识
					float fsize = DrawingAsset.ConvertWithScale(18);
					// The hovered row number is drawn at both the left and right edges, level with
					// the cell's middle; the column number is drawn below it above and below the
					// grid.
					string lefttopText = string.Format("{0}",target.YID + 1);
					float lefttopTextWidth = DrawingAsset.MeasureText(lefttopText,fsize);
					float lx = (float)(SPos.X - lefttopTextWidth - DrawingAsset.ConvertWithScale(20));
					float rx = (float)(SPos.X + SSize.Width + DrawingAsset.ConvertWithScale(20));
					DrawingAsset.DrawText(canvas,new SKPoint(lx,(float)(hovery + DrawingAsset.ConvertWithScale(UnitHeight / 2))),lefttopText,whiteColor.ToColor(),fsize);
					DrawingAsset.DrawText(canvas,new SKPoint(rx,(float)(hovery + DrawingAsset.ConvertWithScale(UnitHeight / 2))),lefttopText,whiteColor.ToColor(),fsize);
					//顶部底都标识
					string col = string.Format("{0}",target.XID + 1);
					float coltextw = DrawingAsset.MeasureText(col,fsize);
					float ty = (float)(SPos.X - lefttopTextWidth - DrawingAsset.ConvertWithScale(20));
					float by = (float)(SPos.Y + SSize.Height + DrawingAsset.ConvertWithScale(30));
					DrawingAsset.DrawText(canvas,new SKPoint(hoverx + (float)DrawingAsset.ConvertWithScale(UnitWidth / 2) - coltextw / 2,(float)(SPos.Y - DrawingAsset.ConvertWithScale(40))),col,whiteColor.ToColor(),fsize);
					DrawingAsset.DrawText(canvas,new SKPoint(hoverx + (float)DrawingAsset.ConvertWithScale(UnitWidth / 2) - coltextw / 2,by),col,whiteColor.ToColor(),fsize);
				}
			}
		} catch {

		}
		if(IsSelectted || IsDrawing) {
			// The header gets yid in its first slot and xid in its second, then the cell total xid
			// * yid.
			float w = DrawingAsset.DrawText(canvas,new SKPoint(SPos.X,(float)(SPos.Y - DrawingAsset.ConvertWithScale(70))),string.Format("行:{1}, 列:{0}, 总计:{2}",xid,yid,xid * yid),whiteColor.ToColor(),(float)DrawingAsset.ConvertWithScale(20));
			if(!string.IsNullOrEmpty(TextInfo)) {
				DrawingAsset.DrawText(canvas,new SKPoint((float)(SPos.X + w + DrawingAsset.ConvertWithScale(20)),(float)(SPos.Y - DrawingAsset.ConvertWithScale(70))),string.Format("当前操作：{0}",TextInfo),greenColor.ToColor(),(float)DrawingAsset.ConvertWithScale(20));
			}
		}
		canvas.Restore();
		// base.Draw runs after Restore, so whatever the base draws is not rotated by this view's
		// Radian.
		base.Draw(canvas,from);
	}
	/// <summary>
	/// Static initializers run in textual order, so PropertyShow exists before addPropertyDetail
	/// fills it; GetCurrentMethod inside the type initializer yields StorageView as the declaring
	/// type.
	/// </summary>
	public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

	public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection) {
		SDrawing.addPropertyDetail(collection);

		PropertyDetail pd = collection.PropertyAdd((StorageView c) => c.Position,CoreHelper.Map("位置"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

		pd = collection.PropertyAdd((StorageView c) => c.UnitHeightReal,CoreHelper.Map("单元长度"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
		// Changing a unit size or gap changes how many cells fit, so the flag is forced on and the
		// model grid is rebuilt at once.
		pd.ValueChanged = (d,obj,oldval,val) => {
			StorageView sv = obj as StorageView;
			if (sv != null) {
				Storage storage = sv.Model as Storage;
				sv.ResizeFlag = true;
				sv.ResizeFunc();
			}
		};
		pd = collection.PropertyAdd((StorageView c) => c.UnitWidthReal,CoreHelper.Map("单元宽度"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
		pd.ValueChanged = (d,obj,oldval,val) => {
			StorageView sv = obj as StorageView;
			if(sv != null) {
				Storage storage = sv.Model as Storage;
				sv.ResizeFlag = true;
				sv.ResizeFunc();
			}
		};
		pd = collection.PropertyAdd((StorageView c) => c.UnitXSpaceReal,CoreHelper.Map("单元水平间隔"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
		pd.ValueChanged = (d,obj,oldval,val) => {
			StorageView sv = obj as StorageView;
			if(sv != null) {
				Storage storage = sv.Model as Storage;
				sv.ResizeFlag = true;
				sv.ResizeFunc();
			}
		};
		pd = collection.PropertyAdd((StorageView c) => c.UnitYSpaceReal,CoreHelper.Map("单元垂直间隔"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
		pd.ValueChanged = (d,obj,oldval,val) => {
			StorageView sv = obj as StorageView;
			if(sv != null) {
				Storage storage = sv.Model as Storage;
				sv.ResizeFlag = true;
				sv.ResizeFunc();
			}
		};
		pd = collection.PropertyAdd((StorageView c) => c.LayerCount,CoreHelper.Map("层数"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
		pd.ValueChanged = (d,obj,oldval,val) => {
			StorageView sv = obj as StorageView;
			if(sv!=null) {
				// val must be a boxed int for this cast. The LayerHeight list is rebuilt with one
				// "1.5" entry per layer, discarding edited heights, so floor lookups keep matching
				// the layer count.
				int value = (int)val;
				sv.LayerHeight.Items.Clear();
				for(int i = 0;i < value;i++) {
					sv.LayerHeight.Items.Add(new EditableItemType() { Name = (i+1).ToString(),Value = "1.5" });
				}
				Storage storage = sv.Model as Storage;
				sv.ResizeFlag = true;
				sv.ResizeFunc();
			}
		};
		pd = collection.PropertyAdd((StorageView c) => c.LayerHeight,CoreHelper.Map("层高"),BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.EditorListRecord);
		pd.ValueChanged = (d,obj,oldval,val) => {
			StorageView sv = obj as StorageView;
			if(sv != null) {
				Storage storage = sv.Model as Storage;
				// ResizeFlag is not set here, so the grid is rebuilt only if a resize was already
				// pending.
				sv.ResizeFunc();
			}
		};
		// A Title row with no bound property groups the colour and bar settings listed after it.
		pd = collection.PropertyAdd(CoreHelper.Map("三维M"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
		pd = collection.PropertyAdd((StorageView c) => c.HorBarColor,CoreHelper.Map("水平横杆颜色"),BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
		pd = collection.PropertyAdd((StorageView c) => c.VerBarColor,CoreHelper.Map("垂直横杆颜色"),BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
		pd = collection.PropertyAdd((StorageView c) => c.ConnectionColor,CoreHelper.Map("连接器颜色"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
		pd = collection.PropertyAdd((StorageView c) => c.FirstFloorWithoutBar,CoreHelper.Map("第一层没有横杆"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
		return collection.Map;
	}

	public static SavePropertyDetailCollection PropertySave { get; set; }
	public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; }

	public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection) {
		SDrawing.addSavePropertyDetail(collection);

		// The raw Unit fields are saved rather than the converted Real views; Operate,
		// CurrentFloor and TextInfo are not in this list.
		SavePropertyDetail pd = collection.PropertyAdd((StorageView c) => c.UnitHeight,"单元高度", SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.UnitWidth, "单元宽度",SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.UnitXSpace,"单元水平间隔", SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.UnitYSpace,"单元垂直间隔", SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.LayerCount,"LayerCount", SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.LayerHeight,"LayerHeight", SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.FirstFloorWithoutBar, "FirstFloorWithoutBar", SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.HorBarColor, "HorBarColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.VerBarColor, "VerBarColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = collection.PropertyAdd((StorageView c) => c.ConnectionColor, "ConnectionColor", SavePropertyDetail.SerializeModeEnum.FileSystem);
		return collection.Map;
	}

	public override void OnMouseUp(Point p,System.Windows.Input.MouseEventArgs e)
	{
		// Rebuild happens before base handling, so a completed Size-handle drag updates the model
		// grid on release.
		ResizeFunc();
		base.OnMouseUp(p,e);
	}

	public void ResizeFunc()
	{
		// The flag makes repeated mouse-ups cheap: the grid is rebuilt once per pending resize and
		// then the flag is cleared.
		if(ResizeFlag) {
			double width = Size.Width;
			double height = Size.Height;
			int xid = (int)(width / (UnitWidth + UnitXSpace));
			int yid = (int)(height / (UnitHeight + UnitYSpace));
			if(Model is Storage storage) storage.StorageInfoStatus.CreateStorageStatus(xid,yid,LayerCount);
			Invalidate();
			ResizeFlag = false;
		}
	}
	public bool ResizeFlag { get; set; } = false;
	public override void OnMouseDown(Point p,SCanvas.HitTestMouseClickCount cnt,System.Windows.Input.MouseEventArgs e)
	{
		if(cnt == SCanvas.HitTestMouseClickCount.Double) {
		} else if(cnt == SCanvas.HitTestMouseClickCount.One){
			//计算点击的位置
			if (Operate != OperateEnum.None)
			{
				// The click is made relative to the top-left and rotated back by -Radian about the
				// half-size centre. It then falls into grid coordinates. Example at zero rotation:
				// offset (300,140) gives 300/135 → 2 and 140/130 → 1, so cell (2,1). Points in a
				// gap map to the cell before it, and small negative offsets truncate to 0.
				var cpoint = p - Position;
				//点击后做放置等操作
				Point rotatecpos = DrawingAsset.GetRotatePoint(new Point(Size.Width / 2, Size.Height / 2), cpoint,-Radian);
				int xid = (int)(rotatecpos.X / (UnitWidth + UnitXSpace));
				int yid = (int)(rotatecpos.Y / (UnitHeight + UnitYSpace));
				Storage st = Model as Storage;
				int floor = 0;
				var dic = LayerHeight.Items.Where(x => x.Name == CurrentFloor);
				var dir = dic?.FirstOrDefault();
				if(dir == null) dir = LayerHeight.Items.FirstOrDefault();
				floor = LayerHeight.Items.IndexOf(dir);
				// An empty LayerHeight list gives IndexOf -1, which is clamped to floor 0.
				floor = floor <= -1 ? 0 : floor;
				var target = st[xid,yid,floor];
				SelecttedUnit = target;
				if(Operate == OperateEnum.DefineUnused) {
					// Each click flips Enable, so clicking twice restores the cell.
					if(target != null) target.Enable = !target.Enable;
				} else if(Operate == OperateEnum.WithCargo) {
					//开始实现放置功能
					if(target!=null) target.Used = true;
				} else if(Operate == OperateEnum.Empty) {
					if (target != null) foreach (var cargoarea in target.CargoAreas) cargoarea.TakeAll();
				}else if(Operate == OperateEnum.Connection) {
					if(target != null) {
						//寻找下一个
						string nextUnitName = string.Format("{0}-{1}-{2}",target.XID+1,target.YID,target.ZID);
						//获取对应储位
						var storageview = st?.View as StorageView;
						if(st?.StorageInfoStatus?.Units?.Count > 0) {
							var nextUnit = st?.StorageInfoStatus?.Units?.Where(x => x.ToString() == nextUnitName)?.FirstOrDefault();
							if(nextUnit != null) {
								// Clicking the same target again unlinks both sides, so Connection
								// mode toggles a link to the right-hand neighbour.
								if(target.ConnectID != nextUnit.ToString()) {
									target.ConnectID = nextUnit.ToString();
									nextUnit.ConnectByID = target.ToString();
								} else {
									target.ConnectID = "";
									nextUnit.ConnectByID = "";
								}
							}
						}
					}
				}
			}
		}
		base.OnMouseDown(p,cnt,e);
	}
	public override void OnMouseRightDown(Point p,SCanvas.HitTestMouseClickCount cnt,System.Windows.Input.MouseEventArgs e)
	{
		// A right click leaves any edit mode and clears the status text shown in the selection
		// header.
		Operate = OperateEnum.None;
		TextInfo = "";
		base.OnMouseRightDown(p,cnt,e);
	}
	public Storage.StorageUnit SelecttedUnit { get; set; }
	public override void OnMouseOver(Point p,System.Windows.Input.MouseEventArgs e)
	{
		// Hover tracking runs only when this view is the sole selection; the cell is found with
		// the same inverse rotation and truncation as OnMouseDown.
		if(IsSelectted && BradeZo.Model.Global.Canvas.ItemSelecttion.Count == 1) {
			var cpoint = p - Position;
			Point rotatecpos = DrawingAsset.GetRotatePoint(new Point(Size.Width / 2,Size.Height / 2),cpoint,-Radian);
			int xid = (int)(rotatecpos.X / (UnitWidth + UnitXSpace));
			int yid = (int)(rotatecpos.Y / (UnitHeight + UnitYSpace));
			Storage st = Model as Storage;
			int floor = 0;
			var dic = LayerHeight.Items.Where(x => x.Name == CurrentFloor);
			var dir = dic?.FirstOrDefault();
			if(dir == null) dir = LayerHeight.Items.FirstOrDefault();
			floor = LayerHeight.Items.IndexOf(dir);
			floor = floor <= -1 ? 0 : floor;
			var target = st[xid,yid,floor];
			SelecttedUnit = target;
			// Pointing outside the grid leaves the previous HoverStorage in place, but the view is
			// still invalidated on every move.
			if(target != null) {
				HoverStorage = new(xid,yid,0);
			}
			Invalidate();
		}
		base.OnMouseOver(p,e);
	}

	bool multiRotate = false;
	double radianOrigin = 0,radianOrigin2 = 0;
	public override void DragHandler(Handler handler,Point p)
	{
		Point c = BradeZo.Model.Global.Canvas.TransPointToView(p);
		if(handler.Type == HandlerTypeEnum.Center) {
			// The Center handle places the view's centre under the pointer.
			Point lp = new Point(c.X - Size.Width / 2,c.Y - Size.Height / 2);
			Move(lp);
		} else if(handler.Type == HandlerTypeEnum.Rotate) {
			// RadianOffset is added before normalizing. With Ctrl held the angle is passed to
			// AttachRadian with 45° steps and a 45° range; otherwise with 90° steps and a 10°
			// range.
			double tRadian = GeometryHelper.RadianStd(GeometryHelper.Radian(Center,c,0) + RadianOffset);
			if(((int)Keyboard.Modifiers & (int)ModifierKeys.Control) == (int)ModifierKeys.Control) tRadian = GeometryHelper.AttachRadian(tRadian,Math.PI / 4,Math.PI / 4);
			else tRadian = GeometryHelper.AttachRadian(tRadian,Math.PI / 2,Math.PI / 180 * 10);
			Rotate(tRadian,true);
		} else if(handler.Type == HandlerTypeEnum.Size) {
			// RecordSize is captured on the first drag step while its width is still 0, and the
			// Ctrl branch uses it as the aspect ratio for height-driven resizing.
			if(RecordSize.Width == 0) RecordSize = Size;
			// Width and height are measured from the unrotated top-left, and a negative drag
			// becomes 10 rather than flipping the rectangle.
			double w = c.X - Position.X;
			double h = c.Y - Position.Y;
			if(w < 0) w = 10;
			if(h < 0) h = 10;
			if(((int)Keyboard.Modifiers & (int)ModifierKeys.Control) == (int)ModifierKeys.Control) {
				var k = RecordSize.Width / RecordSize.Height;
				w = k * h;
			}
			Resize(new Size(w,h));
			// The model grid is not rebuilt during the drag; the flag defers that to mouse-up.
			ResizeFlag = true;
		}
		base.DragHandler(handler,p);
	}
	Tuple<int,int,int> HoverStorage { get; set; }
	public override void SelecttedChanged()
	{
		// Losing selection drops the hover so row, column and ID labels disappear.
		if(!IsSelectted) {
			HoverStorage = null;
		}
	}
	public override void Rotate(double radian,bool manualMove = false)
	{
		// Rotation only updates Radian and the bound; the grid is unaffected because hit testing
		// undoes Radian.
		Radian = radian;
		ManualMove = manualMove;
		CalcBound();
	}

	public override void MultiMouseUp()
	{
		if(ResizeFlag) {
			double width = Size.Width;
			double height = Size.Height;
			int xid = (int)(width / (UnitWidth + UnitXSpace));
			int yid = (int)(height / (UnitHeight + UnitYSpace));
			if(Model is Storage storage) storage.StorageInfoStatus.CreateStorageStatus(xid,yid,LayerCount);
			Invalidate();
			ResizeFlag = false;
		}
		base.MultiMouseUp();
	}
	public override void CalcBound()
	{
		var rect = new Rect(Position,Size);
		var center = GeometryHelper.GetCenter(rect);
		// Clearing multiRotate makes the next group rotation capture a fresh starting angle.
		multiRotate = false;
		// Bound is the axis-aligned box of the rotated rectangle; the Size and Rotate handles sit
		// just outside its corners.
		Bound = DrawingAsset.GetRectRotateCenter(rect,center,Radian);
		// This guard covers CalcBound being reached before baseInit has added the handlers.
		if(Handlers.Count > 0) {
			Handlers[HandlerTypeEnum.Center].Position = Position + new Vector(Size.Width / 2,Size.Height / 2);
			Handlers[HandlerTypeEnum.Size].Position = Bound.BottomRight + new Vector(Global.SelecttedSpace,Global.SelecttedSpace);
			Handlers[HandlerTypeEnum.Rotate].Position = Bound.TopRight + new Vector(Global.SelecttedSpace,-Global.SelecttedSpace);
			AttachPoints[AttachPointTypeEnum.Center].Position = Center;
		}
		base.CalcBound();
	}

	public override void MultiMove(Point center,Vector vector)
	{
		if(GetIsLock()) return;
		Position += vector;
		base.MultiMove(center,vector);
	}
	public override void MultiResize(Point center,double xscale,double yscale)
	{
		if(GetIsLock()) return;
		// Scaling about the group centre moves the top-left proportionally; Position.X 200, centre
		// 100 and xscale 2 give an offset of 100 → 200, so X moves to 300.
		double v = Position.X - center.X;
		double v2 = Position.Y - center.Y;
		double d = v * xscale;
		double d2 = v2 * yscale;
		double d3 = d - v;
		double d4 = d2 - v2;
		Vector vector = new Vector(d3,d4);
		Size = new Size(Size.Width * xscale,Size.Height * yscale);
		Position += vector;
		base.MultiResize(center,xscale,yscale);
		base.MultiResize(center,xscale,yscale);
		// The grid is rebuilt on the next MultiMouseUp rather than per step.
		ResizeFlag = true;
	}
	public override void MultiRotate(Point center,double radian)
	{
		if(GetIsLock()) return;
		double v = GeometryHelper.Radian(center,Center,0);
		// The first call of a group rotation records this view's angle around the group centre and
		// its own Radian. Later calls add the total radian since that start instead of a per-step
		// delta.
		if(!multiRotate) {
			multiRotate = true;
			radianOrigin = v;
			radianOrigin2 = Radian;
		}
		double num = GeometryHelper.Dist(Center,center);
		Radian = radianOrigin2 + radian;
		// The view's centre is kept at the same distance from the group centre and moved to the
		// rotated angle.
		Point pointOnCircle = GeometryHelper.GetPointOnCircle(center,num,radianOrigin + radian);
		Position = new Point(pointOnCircle.X - Size.Width / 2,pointOnCircle.Y - Size.Height / 2);
		base.MultiRotate(center,radian);
	}
}
