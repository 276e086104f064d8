/*
 * Models a rotate-tool item drawn by a RotateToolView, built either with defaults or from two
 * points that go straight to the view. Its editor and save lists combine Item's entries with those
 * from IPathModel's static helpers, in that order. Loading is left entirely to the base class.
 */
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using PPT = BradeZo.Dispatch.PPT;

namespace BradeZo.Items;
public class RotateTool : Item
{
	public RotateTool() : base()
	{
		View = new RotateToolView();
		View.Model = this;
	}
	public RotateTool(System.Windows.Point p1, System.Windows.Point p2) : base() 
	{
		View = new RotateToolView(p1, p2);
		View.Model = this;
	}
	public override void Loaded()
	{
		base.Loaded();
	}
	public static Dictionary<string, PPT.PropertyDetail> addPropertyDetail(PPT.PropertyDetailCollection collection)
	{
		Item.addPropertyDetail(collection);
		IPathModel.addPropertyDetail(collection);
		return collection.Map;
	}

	public static Dictionary<string, PPT.SavePropertyDetail> addSavePropertyDetail(PPT.SavePropertyDetailCollection collection)
	{
		Item.addSavePropertyDetail(collection);
		IPathModel.addSavePropertyDetail(collection);
		return collection.Map;
	}
	/// <summary>
	/// Initializers run top to bottom, so each collection exists before the call that fills it.
	/// GetCurrentMethod inside them returns the static constructor, whose DeclaringType is
	/// RotateTool.
	/// </summary>
	public static List<PropertyInfo> PropertiesInfo { get; set; } = Model.Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);
	public static PPT.PropertyDetailCollection PropertyShow { get; set; } = new PPT.PropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
	public static PPT.SavePropertyDetailCollection PropertySave { get; set; } = new PPT.SavePropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
}
