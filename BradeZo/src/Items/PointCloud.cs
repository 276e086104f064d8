/*
 * Models a point-cloud item that owns a PointCloudView, which every constructor creates and links
 * back to this model. Beyond Item's properties it exposes one editable and saved Name. Static
 * members build the editor and save property lists once for this type.
 */
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using PPT = BradeZo.Dispatch.PPT;

namespace BradeZo.Items;
public class PointCloud : Item
{
	public PointCloud() : base()
	{
		View = new PointCloudView();
		View.Model = this;
	}
	public PointCloud(System.Windows.Point pos) : base() 
	{
		View = new PointCloudView(pos);
		View.Model = this;
	}
	public PointCloud(double x, double y) : base() 
	{ 
		View = new PointCloudView(new System.Windows.Point(x, y));
		View.Model = this;
	}
	public string Name { get; set; }
	/// <summary>
	/// Item's entries are registered before Name, which is shown as a text box in edit mode.
	/// </summary>
	public static Dictionary<string, PPT.PropertyDetail> addPropertyDetail(PPT.PropertyDetailCollection collection)
	{
		Item.addPropertyDetail(collection);
		PPT.PropertyDetail pd;
		pd = PPT.PPTHelper.PropertyAdd<PointCloud, string>(collection, c => c.Name,
			Viewer.View.CoreHelper.Map("名称"),
			PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
		pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
		return collection.Map;
	}

	public static Dictionary<string, PPT.SavePropertyDetail> addSavePropertyDetail(PPT.SavePropertyDetailCollection collection)
	{
		Item.addSavePropertyDetail(collection);
		PPT.SavePropertyDetail pd;
		pd = PPT.SavePropertyDetailHelper.PropertyAdd<PointCloud, string>(collection, c => c.Name,
			"名称",
			PPT.SavePropertyDetail.SerializeModeEnum.FileSystem);
		return collection.Map;
	}
	/// <summary>
	/// Initializers run in declaration order, so each collection is created before the line that
	/// fills it. GetCurrentMethod here yields the static constructor, so DeclaringType names
	/// PointCloud.
	/// </summary>
	public static List<PropertyInfo> PropertiesInfo { get; set; } = Model.Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);
	public static PPT.PropertyDetailCollection PropertyShow { get; set; } = new PPT.PropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
	public static PPT.SavePropertyDetailCollection PropertySave { get; set; } = new PPT.SavePropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
}
