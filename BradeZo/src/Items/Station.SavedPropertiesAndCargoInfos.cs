/*
 * Restores a station's landmark after loading and declares which Station properties are written to
 * file, with converters for fields saved as names. It also defines the nested produce/consume
 * cargo rule types with their JSON form and copying, and a cost used to rank stations by path
 * length and past reach count. The static property tables are built by static initializers.
 * PropertyDetail reads PropertyShow and PropertySaveDetail reads PropertySave, so within this file
 * each collection must be declared before the table built from it. Moving either table above its
 * collection would pass null into the builder.
 */
using Modbus.Device;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using static BradeZo.Model.Global;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items
{
	/// <summary>
	/// 描述一个站点实体
	/// </summary>
	public partial class Station : Item, IStation, ICargoAreaOwner, INeedAckItem
	{
		/// <summary>
		/// Static, so one array is shared by every Station instance rather than kept per station.
		/// </summary>
		private static SmartArray<BradeZo.Model.Interface.IStation> CallingStas = new SmartArray<BradeZo.Model.Interface.IStation>();

		/// <summary>
		/// Rebuilds MarkPoint from the saved value type, type, position and mirror value after the
		/// saved fields have been filled; obj and jobj are not read and the station itself is
		/// returned.
		/// </summary>
		public override IItem DeserializeItem(object obj, JObject jobj)
		{
			MarkPoint.ValueType = MarkPointValueType;
			MarkPoint.Type = MarkPointType;
			MarkPoint.Position = Position;
			// A station saved without a landmark value gets a fresh one from Global, and because
			// it is stored in the mirror it is written out on the next save.
			if (string.IsNullOrEmpty(MarkPointValueMirror)) MarkPointValueMirror = Global.Instance.GetMarkPoint();
			// The value is registered with Global before MarkPoint takes it, so Global's landmark
			// set includes this station's value.
			Global.Instance.MarkPointsAdd(MarkPointValueMirror);
			MarkPoint.SetValue(MarkPointValueMirror);
			return this;
		}

		/// <summary>
		/// Registers Item's entries first, then each Station property with its label and FileSystem
		/// mode, then the INeedAckItem and ICargoAreaOwner entries. x always holds the entry just
		/// added, so converter assignments apply to the property registered directly above them.
		/// The returned Map is the collection's own dictionary.
		/// </summary>
		public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
		{
			Item.addSavePropertyDetail(collection);
			var x = SavePropertyDetailHelper.PropertyAdd<Station, IMarkPoint.MarkPointValueTypeEnum>(collection, c => c.MarkPointValueType, "地标值类型", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, IMarkPoint.MarkPointTypeEnum>(collection, c => c.MarkPointType, "地标类型", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, string>(collection, c => c.MarkPointValueMirror, "地标设定值", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, SmartArray<RestrictionType.IRestriction>>(collection, c => c.Restrictions, "限制", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, SafeList<StationMatchInfo>>(collection, c => c.StationMatchInfos, "地标匹配信息", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, BaseItem.RotateDirectionEnum>(collection, c => c.RotateDirection, "旋转控制", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, double>(collection, c => c.CargoPalletAngle, "托盘角度", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.IsWorkStation, "工作站点", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, string>(collection, c => c.Sim_WorkIndex, "Sim_WorkIndex", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, string>(collection, c => c.Sim_ProduceCargos, "Sim_ProduceCargos", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, double>(collection, c => c.Sim_ConsumeCargosInterval, "Sim_ConsumeCargosInterval", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, string>(collection, c => c.Sim_NextWorkIndex, "Sim_NextWorkIndex", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, double>(collection, c => c.Sim_WorkingTime, "Sim_WorkingTime", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, string>(collection, c => c.Sim_CallAgvProperty, "Sim_CallAgvProperty", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, string>(collection, c => c.Sim_CallAgvs, "Sim_CallAgvs", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, double>(collection, c => c.Sim_CallInterval, "Sim_CallInterval", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.GetAllCargos, "GetAllCargos", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.SendAllCargos, "SendAllCargos", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.SupportContinousCall, "SupportContinousCall", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, int>(collection, c => c.Sim_WorkPriority, "Sim_WorkPriority", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.Sim_EnableDataStatistic, "Sim_EnableDataStatistic", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.AllowAreaLockExtend, "AllowAreaLockExtend", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, List<string>>(collection, c => c.SelecttedParkingsStrings, "SelecttedParkingsStrings", SavePropertyDetail.SerializeModeEnum.FileSystem);
			// Delegate.Combine chains this lambda after any existing converter; invoking a
			// combined Func returns the last delegate's result, so this lambda's return value
			// wins. It ignores val apart from the null check and rebuilds the name list from
			// SelecttedParkings, keeping the saved strings in step with the live parking objects.
			x.ValueInvertConverter =
				(Func<object, object, object>)Delegate.Combine(x.ValueInvertConverter, new Func<object, object, object>((station, val) =>
				{
					// A null value short-circuits without touching the station's list, so the
					// stored strings stay as they were.
					if (val == null) return null;
					var sta = station as Station;
					// Clearing first means repeated saves do not accumulate duplicate names.
					sta.SelecttedParkingsStrings.Clear();
					foreach (var ctrl in sta.SelecttedParkings)
					{
						sta.SelecttedParkingsStrings.Add(ctrl.Name);
					}
					return sta.SelecttedParkingsStrings;
				}));
			// StationType is stored as its name string: on load the name is looked up in Global's
			// StationTypes, and on save the object is turned back into its name.
			x = SavePropertyDetailHelper.PropertyAdd<Station, StationType>(collection, c => c.StationType, "站点分类", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x.ValueConverterType = typeof(string);
			x.ValueConverter = (Func<object, object, object>)Delegate.Combine(x.ValueConverter, new Func<object, object, object>((agv, val) =>
			{
				// FirstOrDefault yields null when no type has that name, so an unknown or renamed
				// type loads as no type at all.
				return Global.Instance.StationTypes.Where(x => x.Name == val as string).FirstOrDefault();
			}));
			x.ValueInvertConverter = (Func<object, object, object>)Delegate.Combine(x.ValueInvertConverter, new Func<object, object, object>((agv, val) =>
			{
				// A station with no type is written as an empty string, which then finds no match
				// on the next load.
				if (val == null) return "";
				return (val as StationType).Name;
			}));
			// Same pattern as the parking list: the saved names are rebuilt from
			// AvoidByPassControlAreas each time the value is converted, and a null value leaves
			// them untouched.
			x = SavePropertyDetailHelper.PropertyAdd<Station, List<string>>(collection, c => c.AvoidByPassControlAreasStrings, "AvoidByPassControlAreasStrings", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x.ValueInvertConverter =
				(Func<object, object, object>)Delegate.Combine(x.ValueInvertConverter, new Func<object, object, object>((station, val) =>
				{
					if (val == null) return null;
					var sta = station as Station;
					sta.AvoidByPassControlAreasStrings.Clear();
					foreach (var ctrl in sta.AvoidByPassControlAreas)
					{
						sta.AvoidByPassControlAreasStrings.Add(ctrl.Name);
					}
					return sta.AvoidByPassControlAreasStrings;
				}));
			x = SavePropertyDetailHelper.PropertyAdd<Station, int>(collection, c => c.WareHouseRow, "WareHous2Row", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, int>(collection, c => c.WareHouseColumn, "WareHous2Column", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.IsWareHouseElevator, "IsWareHouseElevator", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, ProduceCargoInfoCollection>(collection, c => c.Sim_ProduceCargoInfos, "Sim_ProduceCargoInfos", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, ConsumeInfoCollection>(collection, c => c.Sim_ConsumeInfos, "Sim_ConsumeInfos", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.EnableComplexProduceModel, "EnableComplexProduceModel", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.UseCargoAreaLock, "UseCargoAreaLock", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.StaEnable, "StaEnable", SavePropertyDetail.SerializeModeEnum.FileSystem);
			x = SavePropertyDetailHelper.PropertyAdd<Station, bool>(collection, c => c.IsWareHouseRoad, "IsWareHouseRoad", SavePropertyDetail.SerializeModeEnum.FileSystem);
			INeedAckItem.addSavePropertyDetail(collection);
			ICargoAreaOwner.addSavePropertyDetail(collection);
			return collection.Map;
		}

		/// <summary>
		/// MethodBase.GetCurrentMethod() inside a static initializer runs in Station's static
		/// constructor, so DeclaringType is Station here and in the initializers below.
		/// </summary>
		public static List<PropertyInfo> PropertiesInfo
		{
			get;
			set;
		} = Model.Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);

		public static PropertyDetailCollection PropertyShow
		{
			get;
			set;
		} = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);


		/// <summary>
		/// Filled from PropertyShow at type initialization; see the ordering rule above.
		/// </summary>
		public static Dictionary<string, PropertyDetail> PropertyDetail
		{
			get;
			set;
		} = addPropertyDetail(PropertyShow);


		public static SavePropertyDetailCollection PropertySave
		{
			get;
			set;
		} = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);


		/// <summary>
		/// Runs addSavePropertyDetail once at type initialization, so every Station shares one save
		/// table.
		/// </summary>
		public static Dictionary<string, SavePropertyDetail> PropertySaveDetail
		{
			get;
			set;
		} = addSavePropertyDetail(PropertySave);

		/// <summary>
		/// 获取工作站点对应的楼层
		/// </summary>
		public string WareHouseFloor
		{
			// Yields an empty string when the view is not attached to a floor net, so callers get
			// "" rather than null.
			get
			{
				if (View.FloorNet != null)
					return View.FloorNet.WareHouseFloorNumber;
				else
					return "";
			}
		}

		/// <summary>
		/// Both locks are static, so holding one blocks the matching work across all stations, not
		/// just this instance.
		/// </summary>
		internal static readonly object Lock_PickAgv = new object();
		internal static readonly object Lock_PickStation = new object();
		#region
		/// <summary>
		/// One produced cargo entry: name, quantity, limit and the area to place it in. Deserialize
		/// reads all four keys without checks, so each must be present in the JSON. PlaceArea
		/// defaults to an empty string for entries built in code.
		/// </summary>
		public class CargoProducePair : DalmeTo.ISerialize
		{
			public string CargoName
			{
				get;
				set;
			}

			public double Quanlity
			{
				get;
				set;
			}

			public double Limit
			{
				get;
				set;
			}

			public void Deserialize(object obj, JObject jobj)
			{
				CargoName = (jobj["CargoName"]).ToString();
				Quanlity = jobj["Quanlity"].ToObject<double>();
				Limit = jobj["Limit"].ToObject<double>();
				PlaceArea = (jobj["PlaceArea"]).ToString();
			}

			public JObject Serialize()
			{
				var jobj = new JObject();
				jobj.Add("CargoName", CargoName);
				jobj.Add("Quanlity", Quanlity);
				jobj.Add("Limit", Limit);
				jobj.Add("PlaceArea", PlaceArea);
				return jobj;
			}

			public string PlaceArea
			{
				get;
				set;
			} = "";

		}

		/// <summary>
		/// One consumed cargo entry: name, quantity and the area to fetch it from. Deserialize
		/// expects CargoName, Quanlity and GetArea to be present. GetArea defaults to an empty
		/// string.
		/// </summary>
		public class CargoConsumePair : DalmeTo.ISerialize
		{
			public string CargoName
			{
				get;
				set;
			}

			public double Quanlity
			{
				get;
				set;
			}

			public void Deserialize(object obj, JObject jobj)
			{
				CargoName = (jobj["CargoName"]).ToString();
				Quanlity = jobj["Quanlity"].ToObject<double>();
				GetArea = (jobj["GetArea"]).ToString();
			}

			public JObject Serialize()
			{
				var jobj = new JObject();
				jobj.Add("CargoName", CargoName);
				jobj.Add("Quanlity", Quanlity);
				jobj.Add("GetArea", GetArea);
				return jobj;
			}

			public string GetArea
			{
				get;
				set;
			} = "";
		}
		/// <summary>
		/// Holds the list of produce rules and saves it under an "Infos" array.
		/// </summary>
		public class ProduceCargoInfoCollection : DalmeTo.ISerialize
		{
			/// <summary>
			/// A missing "Infos" key leaves the list unchanged, and present entries are appended,
			/// so deserializing into a non-empty collection keeps the old entries as well.
			/// </summary>
			public void Deserialize(object obj, JObject jobj)
			{
				if (jobj["Infos"] != null)
				{
					var jarr = jobj["Infos"] as JArray;
					foreach (var jtok in jarr)
					{
						ProduceCargoInfo info = new();
						info.Deserialize(this, jtok as JObject);
						Infos.Add(info);
					}
				}

			}

			public JObject Serialize()
			{
				var jobj = new JObject();
				var jarr = new JArray();
				foreach (var info in Infos)
					jarr.Add(info.Serialize());
				jobj.Add("Infos", jarr);
				return jobj;
			}

			/// <summary>
			/// Deep copy: each rule is cloned, so editing the copy never changes this collection.
			/// </summary>
			public ProduceCargoInfoCollection Clone()
			{
				ProduceCargoInfoCollection ret = new();
				foreach (var info in Infos)
				{
					ret.Infos.Add(info.Clone());
				}
				return ret;
			}
			public SmartArray<ProduceCargoInfo> Infos
			{
				get;
				set;
			} = new();
		}
		/// <summary>
		/// One produce rule: which cargos appear and which are used up, with the interval between
		/// cycles. Change notification lets a bound view refresh the derived Name.
		/// </summary>
		public class ProduceCargoInfo : DalmeTo.ISerialize, System.ComponentModel.INotifyPropertyChanged
		{
			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
			public void OnPropertyChanged([CallerMemberName] string propertyName = "")
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
			public string Name
			{
				get
				{
					// Built from the lists on each read, e.g. produce A and B and consume C gives
					// "A,B@C"; with both lists empty it is just "@".
					return string.Join(",", ProduceInfos.Select(y => y.CargoName))
						+ "@"
						+ string.Join(",", ConsumeInfos.Select(y => y.CargoName));
				}
				// The assigned value is discarded; setting Name only raises PropertyChanged so
				// bindings re-read the joined string after the lists change.
				set
				{
					OnPropertyChanged("Name");
				}
			}
			public SmartArray<CargoProducePair> ProduceInfos
			{
				get;
				set;
			} = new();
			public SmartArray<CargoConsumePair> ConsumeInfos
			{
				get;
				set;
			} = new();
			/// <summary>
			/// Default of 5 holds only for rules created in code, since Deserialize always
			/// overwrites it.
			/// </summary>
			public double ProduceInterval
			{
				get;
				set;
			} = 5;
			/// <summary>
			/// Neither serialized nor cloned, so it is runtime-only and starts as null after
			/// loading or copying.
			/// </summary>
			public DateTime? TimeRecord
			{
				get;
				set;
			} = null;
			/// <summary>
			/// Both arrays are optional and are appended to the current lists, but ProduceInterval
			/// is read unconditionally and must be present.
			/// </summary>
			public void Deserialize(object obj, JObject jobj)
			{
				if (jobj["ProduceInfos"] != null)
				{
					var jarr = jobj["ProduceInfos"] as JArray;
					foreach (var jtok in jarr)
					{
						CargoProducePair info = new();
						info.Deserialize(this, jtok as JObject);
						ProduceInfos.Add(info);
					}
				}
				if (jobj["ConsumeInfos"] != null)
				{
					var jarr = jobj["ConsumeInfos"] as JArray;
					foreach (var jtok in jarr)
					{
						CargoConsumePair info = new();
						info.Deserialize(this, jtok as JObject);
						ConsumeInfos.Add(info);
					}
				}
				ProduceInterval = jobj["ProduceInterval"].ToObject<double>();
			}

			public JObject Serialize()
			{
				var jobj = new JObject();
				var jarr = new JArray();
				foreach (var info in ProduceInfos)
					jarr.Add(info.Serialize());
				jobj.Add("ProduceInfos", jarr);
				jarr = new JArray();
				foreach (var info in ConsumeInfos)
					jarr.Add(info.Serialize());
				jobj.Add("ConsumeInfos", jarr);
				jobj.Add("ProduceInterval", ProduceInterval);
				return jobj;
			}

			/// <summary>
			/// Builds new pair objects field by field so the copy shares no pair with the original;
			/// TimeRecord is left null in the copy.
			/// </summary>
			public ProduceCargoInfo Clone()
			{
				ProduceCargoInfo inf = new ();
				inf.ProduceInterval = ProduceInterval;
				foreach (var pro in ProduceInfos)
				{
					CargoProducePair p = new();
					p.CargoName = pro.CargoName;
					p.Quanlity = pro.Quanlity;
					p.Limit = pro.Limit;
					p.PlaceArea = pro.PlaceArea;
					inf.ProduceInfos.Add(p);
				}
				foreach (var consume in ConsumeInfos)
				{
					CargoConsumePair p = new();
					p.CargoName = consume.CargoName;
					p.Quanlity = consume.Quanlity;
					p.GetArea = consume.GetArea;
					inf.ConsumeInfos.Add(p);
				}
				return inf;
			}
		}
		#endregion
		#region
		/// <summary>
		/// Same shape as the produce collection: an optional "Infos" array appended on load,
		/// written back as "Infos", and cloned per entry.
		/// </summary>
		public class ConsumeInfoCollection : DalmeTo.ISerialize
		{
			public void Deserialize(object obj, JObject jobj)
			{
				if (jobj["Infos"] != null)
				{
					var jarr = jobj["Infos"] as JArray;
					foreach (var jtok in jarr)
					{
						ConsumeInfo info = new();
						info.Deserialize(this, jtok as JObject);
						Infos.Add(info);
					}
				}

			}

			public JObject Serialize()
			{
				var jobj = new JObject();
				var jarr = new JArray();
				foreach (var info in Infos)
					jarr.Add(info.Serialize());
				jobj.Add("Infos", jarr);
				return jobj;
			}

			public ConsumeInfoCollection Clone()
			{
				ConsumeInfoCollection ret = new();
				foreach (var info in Infos)
				{
					ret.Infos.Add(info.Clone());
				}
				return ret;
			}
			public SmartArray<ConsumeInfo> Infos
			{
				get;
				set;
			} = new();
		}
		public partial class ConsumeInfo : DalmeTo.ISerialize, System.ComponentModel.INotifyPropertyChanged
		{
			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
			public void OnPropertyChanged([CallerMemberName] string propertyName = "")
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
			/// <summary>
			/// Joins the consumed cargo names with commas, e.g. "C,D"; the setter ignores its value
			/// and only raises PropertyChanged.
			/// </summary>
			public string Name
			{
				get
				{
					return string.Join(",", ConsumeInfos.Select(y => y.CargoName));
				}
				set
				{
					OnPropertyChanged();
				}
			}
			/// <summary>
			/// Not part of the shown JSON fields, so it holds runtime state only.
			/// </summary>
			public DateTime? TimeRecord
			{
				get;
				set;
			} = null;
		}
		#endregion
		/// <summary>
		/// Scores station x as a candidate: with an AGV on this station, the factor is scaled by
		/// the Dijkstra length from x to the station named by that AGV's AgvOn. Example: length 10
		/// and a reach count of 4 give 10 × (4/2 + 1) = 30. Without an AGV, or when the lookup
		/// finds no station, the score is the factor alone, e.g. 3.
		/// </summary>
		private double dme(Station x)
		{
			var agv = AgvOns?.FirstOrDefault();
			if (agv != null)
			{
				var destStation = API.GetStation(AgvOns?.FirstOrDefault().AgvOn);
				if (destStation != null)
				{
					double len = Dijkstra.DijkstraAlgorithm(MapAnalysisInfo.Instance,
					x.CurrentIdx, destStation.CurrentIdx);
					// A zero distance (same node) is raised to 1 so the reach-count factor still
					// separates candidates instead of every one scoring 0.
					if (len == 0) len = 1;
					return len * (x.Sim_Data_AgvSuccessReachCnt / 2 + 1);
				}
			}
			return x.Sim_Data_AgvSuccessReachCnt / 2 + 1;
		}
	}
}
