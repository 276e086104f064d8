/*
 * Models a rectangle item drawn by a RectangleView, which is built either with defaults or from a
 * position and size, and whose Model is set back to this item. The rectangle adds no properties of
 * its own, so its editor and save lists hold only Item's entries. Static initializers create each
 * collection before the line that fills it.
 */
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using PPT = BradeZo.Dispatch.PPT;

namespace BradeZo.Items;
public class Rectangle : Item
{
	public Rectangle() : base()
	{
		View = new RectangleView();
		View.Model = this;
	}
	public Rectangle(Point pos, Size size) : base() 
	{
		View = new RectangleView(pos, size);
		View.Model = this;
	}
	public static Dictionary<string, PPT.PropertyDetail> addPropertyDetail(PPT.PropertyDetailCollection collection)
	{
		Item.addPropertyDetail(collection);
		return collection.Map;
	}

	public static Dictionary<string, PPT.SavePropertyDetail> addSavePropertyDetail(PPT.SavePropertyDetailCollection collection)
	{
		Item.addSavePropertyDetail(collection);
		return collection.Map;
	}
	/// <summary>
	/// GetCurrentMethod here returns the static constructor, so DeclaringType is Rectangle.
	/// </summary>
	public static List<PropertyInfo> PropertiesInfo { get; set; } = Model.Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);
	public static PPT.PropertyDetailCollection PropertyShow { get; set; } = new PPT.PropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
	public static PPT.SavePropertyDetailCollection PropertySave { get; set; } = new PPT.SavePropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
}
