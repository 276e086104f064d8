/*
 * Models a picture item whose frames, animation and drawing quality live in a PictureView that
 * every constructor creates and links back to this model. Mouse over, down and up events for the
 * low-code layer are raised through trigger methods that log handler exceptions instead of passing
 * them on. The frame, animation and quality setters write to the view and then request a repaint
 * through SafeInvalidate. Static initializers build the editor property list and the save property
 * list once for this type, in declaration order, with Item's entries registered before the
 * picture's own.
 */
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using PPT = BradeZo.Dispatch.PPT;

namespace BradeZo.Items;
public class Picture : Item, IPic
{
	#region 事件定义部分
	[GetEventNode.LowCodeEvent("鼠标在图元上", "事件发起者", "")]
	public event AsButton_MouseOverEventHandler AsButton_MouseOverEvent;
	[GetEventNode.LowCodeEvent("鼠标按下图元", "事件发起者", "")]
	public event AsButton_MouseDownEventHandler AsButton_MouseDownEvent;
	[GetEventNode.LowCodeEvent("鼠标弹起", "事件发起者", "")]
	public event AsButton_MouseUpEventHandler AsButton_MouseUpEvent;
	/// <summary>
	/// Invokes the mouse-over subscribers. If a handler throws, the exception is traced with its
	/// stack and swallowed, so later handlers in the invocation list do not run but the caller
	/// carries on. Nothing happens when there are no subscribers.
	/// </summary>
	public void AsButton_MouseOverEventTrigger(AsButton_MouseOverEventArgs e)
	{
		try
		{
			AsButton_MouseOverEvent?.Invoke(this, e);
		}
		catch (Exception ex)
		{
			PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
		}
	}
	/// <summary>
	/// Same catch-and-trace pattern as the mouse-over trigger, for the mouse-down event.
	/// </summary>
	public void AsButton_MouseDownEventTrigger(AsButton_MouseDownEventArgs e)
	{
		try
		{
			AsButton_MouseDownEvent?.Invoke(this, e);
		}
		catch (Exception ex)
		{
			PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
		}
	}
	/// <summary>
	/// Same pattern, for the mouse-up event.
	/// </summary>
	public void AsButton_MouseUpEventTrigger(AsButton_MouseUpEventArgs e)
	{
		try
		{
			AsButton_MouseUpEvent?.Invoke(this, e);
		}
		catch (Exception ex)
		{
			PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
		}
	}
	#endregion
	/// <summary>
	/// Frame indexes for the four button states, each defaulting to 0 and exposed as integer text
	/// boxes below.
	/// </summary>
	[Copiable(true, false)]
	public int ButtonLeaveFrameIndex { get; set; } = 0;
	[Copiable(true, false)]
	public int ButtonOverFrameIndex { get; set; } = 0;
	[Copiable(true, false)]
	public int ButtonDownFrameIndex { get; set; } = 0;
	[Copiable(true, false)]
	public int ButtonUpFrameIndex { get; set; } = 0;
	private bool asButton = false;
	/// <summary>
	/// The view is created before its Model is set, which ties model and view together; the casts
	/// to PictureView elsewhere in this class rely on every constructor doing this.
	/// </summary>
	public Picture() : base()
	{
		View = new PictureView();
		View.Model = this;
	}
	public Picture(System.Windows.Point pos) : base() 
	{
		View = new PictureView(pos);
		View.Model = this;
	}
	public Picture(double x, double y) : base() 
	{ 
		View = new PictureView(new System.Windows.Point(x, y));
		View.Model = this;
	}
	[Copiable(true, false)]
	public string Text { get; set; }
	/// <summary>
	/// Maps each IPic quality level to the SkiaSharp filter quality of the same name. A value
	/// outside the four listed leaves the view's quality unchanged, but the repaint is still
	/// requested.
	/// </summary>
	public void SetQuality(IPic.PictureQualityEnum quality)
	{
		PictureView view = View as PictureView;
		if (quality == IPic.PictureQualityEnum.None) view.Quality = SKFilterQuality.None;
		else if (quality == IPic.PictureQualityEnum.Low) view.Quality = SKFilterQuality.Low;
		else if(quality == IPic.PictureQualityEnum.Medium) view.Quality = SKFilterQuality.Medium;
		else if(quality == IPic.PictureQualityEnum.High) view.Quality = SKFilterQuality.High;
		view.SafeInvalidate();
	}

	/// <summary>
	/// The setter stores the value and calls ButtonStatusChanged on every assignment, even when the
	/// new value equals the old one.
	/// </summary>
	[Copiable(true, false)]
	public bool AsButton 
	{ 
		get => asButton; 
		set 
		{ 
			asButton = value;
			ButtonStatusChanged();
		}
	}

	public void ButtonStatusChanged()
	{

    }

	/// <summary>
	/// Passes idx to the view as given and then repaints; this method does not compare idx with
	/// FramesCount.
	/// </summary>
	[GetMethodNode.LowCodeMethod("设置当前帧序号", "空", "帧序号")]
	public void SetCurrentFrameIndex(int idx)
	{
		PictureView view = View as PictureView;
		view.CurrentFrameIndex = idx;
		view.SafeInvalidate();
	}

	public void EnableAnimation(bool enable)
	{
		PictureView view = View as PictureView;
		view.IsAnimation = enable;
		view.SafeInvalidate();
	}

	/// <summary>
	/// Reports 0 while the view has no frame list, and otherwise the list's count.
	/// </summary>
	public int FramesCount
	{
		get
		{
			PictureView view = View as PictureView;
			if (view.Frames == null) return 0;
			return view.Frames.Count;
		}
	}
    public string Name { get; set; }

    /// <summary>
    /// Registers Item's editor entries first, then name, carried text and the as-button checkbox,
    /// all in edit mode with labels translated through CoreHelper.Map.
    /// </summary>
    public static Dictionary<string, PPT.PropertyDetail> addPropertyDetail(PPT.PropertyDetailCollection collection)
	{
		Item.addPropertyDetail(collection);
		PPT.PropertyDetail pd;
		pd = PPT.PPTHelper.PropertyAdd<Picture, string>(collection, c => c.Name,
			Viewer.View.CoreHelper.Map("名称"),
			PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

		pd = PPT.PPTHelper.PropertyAdd<Picture, string>(collection, c => c.Text,
			Viewer.View.CoreHelper.Map("携带的文本"),
			PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

		pd = PPT.PPTHelper.PropertyAdd<Picture, bool>(collection, c => c.AsButton,
			Viewer.View.CoreHelper.Map("作为按钮"),
			PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

		// These calls run while pd still holds the AsButton detail, which ties the four frame
		// indexes to that checkbox. Moving them below the next assignment to pd would attach them
		// to a different detail.
		pd.RelationAdd<Picture, int>(true, c => c.ButtonLeaveFrameIndex);
		pd.RelationAdd<Picture, int>(true, c => c.ButtonOverFrameIndex);
		pd.RelationAdd<Picture, int>(true, c => c.ButtonDownFrameIndex);
		pd.RelationAdd<Picture, int>(true, c => c.ButtonUpFrameIndex);


		pd = PPT.PPTHelper.PropertyAdd<Picture, int>(collection, c => c.ButtonLeaveFrameIndex,
			Viewer.View.CoreHelper.Map("按钮离开帧序号"),
			PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.ValueCheckType = PPT.PropertyDetail.ValueCheckTypeEnum.Integer;
		pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

		pd = PPT.PPTHelper.PropertyAdd<Picture, int>(collection, c => c.ButtonOverFrameIndex,
			Viewer.View.CoreHelper.Map("按钮经过帧序号"),
			PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.ValueCheckType = PPT.PropertyDetail.ValueCheckTypeEnum.Integer;
		pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);		
		
		pd = PPT.PPTHelper.PropertyAdd<Picture, int>(collection, c => c.ButtonDownFrameIndex,
			Viewer.View.CoreHelper.Map("按钮按下帧序号"),
			PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.ValueCheckType = PPT.PropertyDetail.ValueCheckTypeEnum.Integer;
		pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);		
		
		pd = PPT.PPTHelper.PropertyAdd<Picture, int>(collection, c => c.ButtonUpFrameIndex,
			Viewer.View.CoreHelper.Map("按钮抬起帧序号"),
			PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.ValueCheckType = PPT.PropertyDetail.ValueCheckTypeEnum.Integer;
		pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

		return collection.Map;
	}

	/// <summary>
	/// Lists the properties written to file after Item's own, all in FileSystem mode and labelled
	/// with raw strings rather than mapped ones: name, button flag, the four frame indexes and the
	/// text.
	/// </summary>
	public static Dictionary<string, PPT.SavePropertyDetail> addSavePropertyDetail(PPT.SavePropertyDetailCollection collection)
	{
		Item.addSavePropertyDetail(collection);
		PPT.SavePropertyDetail pd;
		pd = PPT.SavePropertyDetailHelper.PropertyAdd<Picture, string>(collection, c => c.Name,
			"名称",
			PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = PPT.SavePropertyDetailHelper.PropertyAdd<Picture, bool>(collection, c => c.AsButton,
			"作为按钮",
			PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = PPT.SavePropertyDetailHelper.PropertyAdd<Picture, int>(collection, c => c.ButtonLeaveFrameIndex,
			"按钮离开帧序号",
			PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = PPT.SavePropertyDetailHelper.PropertyAdd<Picture, int>(collection, c => c.ButtonOverFrameIndex,
			"按钮经过帧序号",
			PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = PPT.SavePropertyDetailHelper.PropertyAdd<Picture, int>(collection, c => c.ButtonDownFrameIndex,
			"按钮按下帧序号",
			PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = PPT.SavePropertyDetailHelper.PropertyAdd<Picture, int>(collection, c => c.ButtonUpFrameIndex,
			"按钮抬起帧序号",
			PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
		pd = PPT.SavePropertyDetailHelper.PropertyAdd<Picture, string>(collection, c => c.Text,
			"Text",
			PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
		return collection.Map;
	}
	/// <summary>
	/// Static initializers run in textual order, so PropertyShow and PropertySave exist before the
	/// lines that fill them. GetCurrentMethod called inside an initializer returns the static
	/// constructor, whose DeclaringType is this class.
	/// </summary>
	public static List<PropertyInfo> PropertiesInfo { get; set; } = Model.Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);
	public static PPT.PropertyDetailCollection PropertyShow { get; set; } = new PPT.PropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	/// <summary>
	/// Stores the Map returned once PropertyShow is filled. Placing this line above PropertyShow
	/// would pass null to addPropertyDetail.
	/// </summary>
	public static Dictionary<string, PPT.PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
	public static PPT.SavePropertyDetailCollection PropertySave { get; set; } = new PPT.SavePropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
}
