/*
 * Models a path item backed by a PolygonView, carrying path settings such as ratio, speed, rotate
 * direction and acknowledgement, each with a fixed default. After all items load, it turns stored
 * forbidden-vehicle names into Agv objects from the global list. Assigning a StationType keeps
 * that station type's Paths list in step with this polygon.
 */
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using PPT = BradeZo.Dispatch.PPT;

namespace BradeZo.Items;
public class Polygon : Item, IPathModel, INeedAckItem
{
	public double PathAdditionRatio { get; set; } = 1.0;
	public bool NeedAck { get; set; } = false;
	public double AgvSpeed { get; set; } = 3.0;
	public double SpecialFittingThreshold { get; set; } = -1.0;
	public BaseItem.RotateDirectionEnum RotateDirection { get; set; } = BaseItem.RotateDirectionEnum.Auto;
	public Polygon() :base()
	{
		View = new PolygonView();
		View.Model = this;
	}
	/// <summary>
	/// Clears the list first so that repeated calls do not pile up entries. A name with no matching
	/// Agv is skipped, and when several Agvs share a name only the first is taken.
	/// </summary>
	public override void AllLoaded()
	{
		IPath path = View as IPath;
		path.ForbiddenAgvs.Clear();
		foreach (string name in path.ForbiddenAgvsString)
		{
			Agv agv = Model.Global.Instance.Agvs.Where(x => x.Name == name).FirstOrDefault();
			if (agv != null)
				path.ForbiddenAgvs.Add(agv);
		}
		base.AllLoaded();
	}
	/// <summary>
	/// After each change stationTypePrev ends up equal to stationType, so the setter can remove
	/// this polygon from the old list before switching.
	/// </summary>
	private StationType stationTypePrev = null;
	private StationType stationType = null;
	public StationType StationType
	{
		get => stationType;
		// Setting A and then B removes this polygon from A.Paths and adds it to B.Paths. Setting
		// null afterwards only removes it from B.Paths. Assigning a value equal by == to the
		// current one does nothing.
		set
		{
			if (stationType == value)
				return;
			if (stationTypePrev != null)
				stationTypePrev.Paths.Remove(this);
			stationType = value;
			if(stationType != null)
				stationType.Paths.Add(this);
			stationTypePrev = stationType;
		}
	}

	/// <summary>
	/// Item's entries come first, then the shared path entries from IPathModel's static helper.
	/// </summary>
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
	public static List<PropertyInfo> PropertiesInfo { get; set; } = Model.Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);
	public static PPT.PropertyDetailCollection PropertyShow { get; set; } = new PPT.PropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
	public static PPT.SavePropertyDetailCollection PropertySave { get; set; } = new PPT.SavePropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
	public static Dictionary<string, PPT.SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
}
