/*
 * Models a storage rack as a three-dimensional grid of slots (StorageUnit) addressed by integer X,
 * Y and Z indices, where Z is the layer and 0 the floor. StorageInfo keeps the grid twice, as the
 * Units list and as the coordinate-keyed StorageStatus dictionary, and keeps both in step when it
 * builds, loads or clones the grid. Building or loading the grid first replaces this storage's
 * generated CargoAreaInfo and then registers one CargoArea per slot with
 * CargoInfoCollection.Instance. Slots can be chained by ConnectByID/ConnectID strings in the
 * "X-Y-Z" form of StorageUnit.ToString. Storage registers StorageInfoStatus as its saved property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using static BradeZo.Model.Global;

namespace BradeZo.Items
{
    public class Storage : Item
    {
        /// <summary>
        /// One slot of the grid, identified by XID/YID/ZID and linked back to its Storage through
        /// Parent, which Serialize, StartHeight, FloorUnit and the chain walks all read.
        /// </summary>
        public class StorageUnit : ICargoAreaOwner, DalmeTo.ISerialize
        {
            public event CargoTakeEventHandler CargoTakeEvent;
            public event CargoPlaceEventHandler CargoPlaceEvent;
            /// <summary>
            /// Computed on each read by API.IsEmpty over CargoAreas; EmptyQuick below is a separate
            /// flag that nothing here sets.
            /// </summary>
            public bool Empty
            {
                get
                {
                    return API.IsEmpty(CargoAreas);
                }
            }
            private List<CargoAreaLayerInfo> cargoAreasLayerInfos = new List<CargoAreaLayerInfo>();
            public List<CargoAreaLayerInfo> CargoAreasLayerInfos { get => cargoAreasLayerInfos; set => cargoAreasLayerInfos = value; }

            private List<CargoAreaCalcAreaLockInfo> cargoAreaCalcAreaLockInfos = new List<CargoAreaCalcAreaLockInfo>();
            public List<CargoAreaCalcAreaLockInfo> CargoAreaCalcAreaLockInfos { get => cargoAreaCalcAreaLockInfos; set => cargoAreaCalcAreaLockInfos = value; }

            private List<CargoAreaConstantAreaLockInfo> cargoAreaConstantAreaLockInfos = new List<CargoAreaConstantAreaLockInfo>();
            public List<CargoAreaConstantAreaLockInfo> CargoAreaConstantAreaLockInfos { get => cargoAreaConstantAreaLockInfos; set => cargoAreaConstantAreaLockInfos = value; }


            private List<CargoAreaOverlapShowInfo> cargoAreaOverlapShowInfos = new List<CargoAreaOverlapShowInfo>();
            public List<CargoAreaOverlapShowInfo> CargoAreaOverlapShowInfos { get => cargoAreaOverlapShowInfos; set => cargoAreaOverlapShowInfos = value; }
            public double Width { get; set; } = 50;
            public double Height { get; set; } = 50;
            public double CargoPalletAngle { get; set; } = 0;

            public bool? EmptyQuick { get; set; }
            public void CargoTakeEventTrigger(CargoTakeEventArgs args) => CargoTakeEvent?.Invoke(this, args);
            public void CargoPlaceEventTrigger(CargoPlaceEventArgs args) => CargoPlaceEvent?.Invoke(this, args);
            /// <summary>
            /// Parent must be set because its ID is written. CargoAreas and the info lists are not
            /// written. RelateSta is read through its getter, so an upper slot with no value of its
            /// own writes its floor slot's value.
            /// </summary>
            public JObject Serialize()
            {
                var json = new JObject();
                json.Add(new JProperty("ParentID", Parent.ID));
                json.Add(new JProperty("XID", XID));
                json.Add(new JProperty("YID", YID));
                json.Add(new JProperty("ZID", ZID));
                json.Add(new JProperty("Used", Used));
                json.Add(new JProperty("Enable", Enable));
                json.Add(new JProperty("AreaID", AreaID));
                json.Add(new JProperty("ConnectByID", ConnectByID));
                json.Add(new JProperty("ConnectID", ConnectID));
                json.Add(new JProperty("RelateSta", RelateSta));
                return json;
            }

            /// <summary>
            /// XID, YID, ZID, Used and Enable must be present, while the last four keys are
            /// optional and keep their defaults when absent. ParentID is not read back: Parent
            /// comes from the constructor. StorageInfo.Deserialize catches any exception per slot.
            /// </summary>
            public void Deserialize(object obj, JObject jobj)
            {
                XID = jobj["XID"].ToObject<int>();
                YID = jobj["YID"].ToObject<int>();
                ZID = jobj["ZID"].ToObject<int>();
                Used = jobj["Used"].ToObject<bool>();
                Enable = jobj["Enable"].ToObject<bool>();
                if ((object)jobj["AreaID"] != null) AreaID = jobj["AreaID"].ToObject<int>();
                if ((object)jobj["ConnectByID"] != null) ConnectByID = jobj["ConnectByID"].ToObject<string>();
                if ((object)jobj["ConnectID"] != null) ConnectID = jobj["ConnectID"].ToObject<string>();
                if ((object)jobj["RelateSta"] != null) RelateSta = jobj["RelateSta"].ToObject<string>();
            }
            /// <summary>
            /// Sums the layer heights below this slot's layer. For example, with layer heights 100,
            /// 120 and 80 and ZID 2, it returns 100 + 120 = 220. It returns 0 without a Parent or
            /// when ZID is not below LayerCount, and it expects Parent.View to be a StorageView.
            /// </summary>
            public double StartHeight
            {
                get
                {
                    if (Parent == null) return 0;
                    var view = Parent.View as StorageView;
                    double accHeight = 0;
                    for (int i = 0; i < view.LayerCount; i++)
                    {
                        if (i == ZID) return accHeight;
                        accHeight += Convert.ToDouble(view.LayerHeight.Items[i].Value);
                    }
                    return 0;
                }
            }

            [JsonIgnore]
            public Storage Parent { get; set; }
            /// <summary>
            /// Gives "Name_ID" of the parent storage, or an empty string without one.
            /// </summary>
            public string UnionName { get { return Parent == null ? "" : Parent.Name + "_" + Parent.ID.ToString(); ; } }
            public BradeZo.Model.Navigation.RouteHelper.SmartArray<ICargoArea> CargoAreas { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<ICargoArea>();
            public List<string> CargoAreasName { get; set; } = new List<string>();
            
            public string ConnectByID { get; set; } = "";
            public string ConnectID { get; set; } = "";

            /// <summary>
            /// Yields strings such as "2-0-1"; GetPrevUnit and GetNextUnit compare ConnectByID and
            /// ConnectID against this text.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}-{1}-{2}", XID, YID, ZID);
            }

            public bool Used { get; set; } = false;
            public bool Enable { get; set; } = true;
            public int AreaID { get; set; } = -1;


            /// <summary>
            /// Finds the slot at the same X/Y on layer 0 in the parent's Units, or returns null
            /// when there is no parent or no match.
            /// </summary>
            public StorageUnit FloorUnit
            {
                get
                {
                    if (Parent == null) return null;
                    return Parent?.StorageInfoStatus?.Units?.Where(x => x.XID == XID & x.YID == YID & x.ZID == 0).FirstOrDefault();
                }
            }

            private string relateSta;
            /// <summary>
            /// An empty value on an upper layer falls back to the floor slot's value. For example,
            /// slot 1-2-3 with nothing set returns slot 1-2-0's value. A floor slot returns its own
            /// value even when empty.
            /// </summary>
            public string RelateSta
            {
                get
                {
                    if (string.IsNullOrEmpty(relateSta))
                    {
                        if (ZID != 0) return FloorUnit.RelateSta;
                        else return relateSta;
                    }
                    else return relateSta;
                }
                set => relateSta = value;
            }

            public StorageUnit(int xid, int yid, int zid, Storage parent)
            {
                XID = xid;
                YID = yid;
                ZID = zid;
                Parent = parent;
            }
            /// <summary>
            /// Follows ConnectByID links backwards, recursing from slot to slot, and stops at a
            /// slot whose link is empty or matches no slot in the parent's Units. For example, if A
            /// links to "0-0-0" and that slot's link is empty, it returns slot 0-0-0. Only Parent
            /// is taken from this instance; the walk starts from the argument.
            /// </summary>
            public StorageUnit GetPrevUnit(StorageUnit unit)
            {
                var parent = Parent;
                if (unit.ConnectByID != "")
                {
                    var nunit = parent?.StorageInfoStatus?.Units?.Where(x => x.ToString() == unit.ConnectByID)?.FirstOrDefault();
                    if (nunit != null) return GetPrevUnit(nunit);
                    else return unit;
                }
                else return unit;
            }
            /// <summary>
            /// Mirrors GetPrevUnit but follows ConnectID forwards to the last slot in the chain.
            /// </summary>
            public StorageUnit GetNextUnit(StorageUnit unit)
            {
                var parent = Parent;
                if (unit.ConnectID != "")
                {
                    var nunit = parent?.StorageInfoStatus?.Units?.Where(x => x.ToString() == unit.ConnectID)?.FirstOrDefault();
                    if (nunit != null) return GetNextUnit(nunit);
                    else return unit;
                }
                else return unit;
            }
            public int XID { get; set; }
            public int YID { get; set; }
            public int ZID { get; set; }
        }

        /// <summary>
        /// Holds the grid size and the slots. The indexer, CreateStorageStatus, Serialize and the
        /// copy loop in Clone take lockStorageStatus; Deserialize fills the collections without it.
        /// </summary>
        public class StorageInfo : DalmeTo.ISerialize, ICopiable
        {
            public Storage Parent { get; set; }
            public SafeList<StorageUnit> Units { get; set; } = new SafeList<StorageUnit>();
            //XYZ Int32 coord , StorageUnit
            public Dictionary<Tuple<int, int, int>, StorageUnit> StorageStatus { get; set; } = new Dictionary<Tuple<int, int, int>, StorageUnit>();
            private readonly object lockStorageStatus = new object();
            public StorageInfo(int xCnt, int yCnt, int zCnt, Storage parent)
            {
                XCnt = xCnt;
                YCnt = yCnt;
                ZCnt = zCnt;
                Parent = parent;
            }
            public StorageInfo(Storage parent)
            {
                XCnt = 1;
                YCnt = 1;
                ZCnt = 1;
                Parent = parent;
            }
            /// <summary>
            /// Leaves the counts at 0 and Parent null; Deserialize sets Parent from its obj
            /// argument.
            /// </summary>
            public StorageInfo() { }
            public int XCnt { get; set; }
            public int YCnt { get; set; }
            public int ZCnt { get; set; }

            /// <summary>
            /// Returns null while the grid is empty or when any index is negative or not below its
            /// count. An in-range key missing from StorageStatus makes the dictionary lookup throw.
            /// If zid is left out, the floor layer is returned.
            /// </summary>
            public StorageUnit this[int xid, int yid, int zid = 0]
            {
                get
                {
                    lock (lockStorageStatus)
                    {
                        if (StorageStatus.Count == 0) return null;
                        Tuple<int, int, int> key = new Tuple<int, int, int>(xid, yid, zid);
                        if (xid >= 0 & yid >= 0 & zid >= 0)
                        {
                            if (xid < XCnt & yid < YCnt & zid < ZCnt)
                            {
                                return StorageStatus[key];
                            }
                            else return null;
                        }
                        else return null;
                    }
                }
            }
            /// <summary>
            /// Removes and disposes any CargoAreaInfo already registered under this storage's
            /// generated name, so only one per storage ID stays in the collection. It then
            /// registers a new one sized from the view's real unit width and height, with height 0,
            /// which every slot CargoArea created afterwards shares.
            /// </summary>
            public void CreateCargoAreaInfo(Storage parentModel)
            {
                var view = parentModel.View as StorageView;
                var olCargoAreaInfo = CargoInfoCollection.Instance.CargoAreaInfos.Where(x => x.Name == ("自动生成_" + parentModel.ID.ToString())).FirstOrDefault();
                if (olCargoAreaInfo != null)
                {
                    CargoInfoCollection.Instance.CargoAreaInfos.Remove(olCargoAreaInfo);
                    olCargoAreaInfo.Dispose();
                }
                CargoAreaInfo = new CargoAreaInfo()
                {
                    Name = "自动生成_" + parentModel.ID.ToString(),
                    UseRealSize = true,
                    RealSize = new CargoSize()
                    {
                        Height = 0,
                        Width = view.UnitWidthReal,
                        Length = view.UnitHeightReal
                    }
                };
                CargoInfoCollection.Instance.CargoAreaInfos.Add(CargoAreaInfo);
            }
            public CargoAreaInfo CargoAreaInfo { get; set; }
            /// <summary>
            /// Under the lock, it rebuilds CargoAreaInfo, copies the counts onto both this object
            /// and the Storage model, and unregisters every existing slot's cargo areas. It then
            /// clears the collections and creates xcnt*ycnt*zcnt fresh slots; for example, 2x3x4
            /// gives 24 slots, added in x, then y, then z order. New slots carry default Enable,
            /// Used and link values.
            /// </summary>
            public void CreateStorageStatus(int xcnt, int ycnt, int zcnt)
            {
                lock (lockStorageStatus)
                {
                    var model = Parent;
                    var view = Parent.View as StorageView;
                    CreateCargoAreaInfo(model);
                    XCnt = xcnt;
                    YCnt = ycnt;
                    ZCnt = zcnt;
                    model.XCnt = XCnt;
                    model.YCnt = YCnt;
                    model.ZCnt = ZCnt;
                    StorageStatus.Clear();
                    foreach (var unit in Units)
                    {
                        if (unit.CargoAreas?.Count > 0)
                        {
                            foreach (var cargoArea in unit.CargoAreas)
                                CargoInfoCollection.Instance.CargoAreaRemove(cargoArea as CargoArea, unit);
                        }
                    }
                    Units.Clear();
                    for (int i = 0; i < xcnt; i++)
                    {
                        for (int j = 0; j < ycnt; j++)
                        {
                            for (int k = 0; k < zcnt; k++)
                            {
                                StorageUnit unit = new StorageUnit(i, j, k, Parent);
                                // A newly constructed unit always has AreaID -1, so each slot here
                                // draws a new ID.
                                int areaID = unit.AreaID == -1 ? BradeZo.Items.CargoAreaInfo.GetCargoAreaID() : unit.AreaID;
                                unit.AreaID = areaID;

                                // Each slot's CargoArea takes the slot's AreaID as its ID and is
                                // registered together with its owning unit.
                                CargoArea area = new CargoArea(CargoAreaInfo, unit) { ID = areaID };
                                CargoInfoCollection.Instance.CargoAreaAdd(area, unit);
                                Units.Add(unit);
                                StorageStatus.Add(new Tuple<int, int, int>(i, j, k), unit);
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Writes the three sizes and an array of slot objects.
            /// </summary>
            public JObject Serialize()
            {
                var json = new JObject();
                json.Add(new JProperty("Size_X", XCnt));
                json.Add(new JProperty("Size_Y", YCnt));
                json.Add(new JProperty("Size_Z", ZCnt));
                JArray storageArray = new JArray();
                //如果过滤已禁用货位 则无法保证货位索引有序性
                lock (lockStorageStatus)
                {
                    foreach (var item in StorageStatus)
                    {
                        var tuple = item.Key;
                        var usu = item.Value;
                        // Disabled slots are not written; loading recreates their coordinates as
                        // disabled slots in Units and StorageStatus.
                        if (!usu.Enable) continue;
                        JObject storageObj = usu.Serialize();

                        storageArray.Add(storageObj);
                    }
                }
                json.Add(new JProperty("Storages", storageArray));

                return json;
            }
            /// <summary>
            /// obj must be the owning Storage. It sets the sizes and the CargoAreaInfo first, then
            /// adds each saved slot to both collections together with its CargoArea. A slot whose
            /// JSON lacks a required key is dropped by the empty catch. It does not clear Units or
            /// StorageStatus first.
            /// </summary>
            public void Deserialize(object obj, JObject jobj)
            {
                if (obj == null) return;
                var model = obj as Storage;
                var view = model.View as StorageView;
                JObject json = jobj as JObject;
                int xcnt = json["Size_X"].ToObject<int>();
                int ycnt = json["Size_Y"].ToObject<int>();
                int zcnt = json["Size_Z"].ToObject<int>();

                Parent = model;
                CreateCargoAreaInfo(model);
                XCnt = xcnt;
                YCnt = ycnt;
                ZCnt = zcnt;
                model.XCnt = XCnt;
                model.YCnt = YCnt;
                model.ZCnt = ZCnt;
                //Units 和 StorageStatus 要一起维护
                if (json["Storages"] != null)
                {

                    JArray storageArray = json["Storages"] as JArray;
                    foreach (JToken storageObj in storageArray)
                    {
                        try
                        {
                            StorageUnit unit = new StorageUnit(0, 0, 0, model);
                            unit.Deserialize(model, storageObj as JObject);
                            Units.Add(unit);
                            StorageStatus.Add(new Tuple<int, int, int>(unit.XID, unit.YID, unit.ZID), unit);
                            // The indexer returns the slot just added, provided its coordinates
                            // fall inside the loaded sizes; otherwise it yields null, and the
                            // catch skips registration of that slot's CargoArea.
                            this[unit.XID, unit.YID, unit.ZID].Enable = unit.Enable;
                            //包装异常数据
                            int areaID = unit.AreaID == -1 ? BradeZo.Items.CargoAreaInfo.GetCargoAreaID() : unit.AreaID;
                            unit.AreaID = areaID;
                            CargoArea area = new CargoArea(CargoAreaInfo, unit) { ID = areaID };
                            CargoInfoCollection.Instance.CargoAreaAdd(area, unit);
                        }
                        catch
                        {

                        }
                    }
                }
                // Every coordinate inside the sizes that no saved slot covered becomes a disabled
                // slot with a new area ID. This is how disabled slots, which Serialize omits, come
                // back.
                for (int i = 0; i < xcnt; i++)
                {
                    for (int j = 0; j < ycnt; j++)
                    {
                        for (int k = 0; k < zcnt; k++)
                        {
                            var key = new Tuple<int, int, int>(i, j, k);
                            if (StorageStatus.ContainsKey(key)) continue;
                            StorageUnit unit = new StorageUnit(i, j, k, model) { Enable = false };
                            unit.AreaID = BradeZo.Items.CargoAreaInfo.GetCargoAreaID();
                            Units.Add(unit);
                            StorageStatus.Add(key, unit);
                            CargoArea area = new CargoArea(CargoAreaInfo, unit) { ID = unit.AreaID };
                            CargoInfoCollection.Instance.CargoAreaAdd(area, unit);
                        }
                    }
                }
                // Clears the view's drawing flag and requests a repaint so the loaded grid is
                // drawn.
                model.View.IsDrawing = false;
                model.View.Invalidate();
            }
            /// <summary>
            /// obj is the Storage that receives the copy. CreateStorageStatus builds a fresh grid
            /// with new area IDs. Then only Enable, ConnectByID and ConnectID are copied per
            /// coordinate; Used, AreaID and RelateSta are not. The copy is assigned to the model's
            /// StorageInfoStatus and its view is repainted.
            /// </summary>
            public StorageInfo Clone(object obj = null)
            {
                var model = obj as Storage;
                StorageInfo storageInfo = new StorageInfo(XCnt, YCnt, ZCnt, model);
                storageInfo.CreateStorageStatus(XCnt, YCnt, ZCnt);
                lock (lockStorageStatus)
                {
                    for (int i = 0; i < XCnt; i++)
                    {
                        for (int j = 0; j < YCnt; j++)
                        {
                            for (int k = 0; k < ZCnt; k++)
                            {
                                storageInfo[i, j, k].Enable = this[i, j, k].Enable;
                                storageInfo[i, j, k].ConnectByID = this[i, j, k].ConnectByID;
                                storageInfo[i, j, k].ConnectID = this[i, j, k].ConnectID;
                            }
                        }
                    }
                }

                model.StorageInfoStatus = storageInfo;
                model.View.IsDrawing = false;
                model.View.Invalidate();
                return storageInfo;
            }
            public ICopiable IClone(object obj = null)
            {
                return Clone(obj);
            }

        }
        /// <summary>
        /// The view links back to this model. The initial 1x1x1 StorageInfo has no slots, so the
        /// indexers return null until CreateStorageStatus or Deserialize fills it.
        /// </summary>
        public Storage()
        {
            View = new StorageView();
            View.Model = this;
            StorageInfoStatus = new StorageInfo(1, 1, 1, this);
        }
        /// <summary>
        /// The XCnt, YCnt and ZCnt properties below are written by StorageInfo whenever it builds
        /// or loads the grid.
        /// </summary>
        public string Name { get; set; }
        public int XCnt { get; set; }
        public int YCnt { get; set; }
        public int ZCnt { get; set; }
        /// <summary>
        /// Re-applies the view's real unit size to the shared CargoAreaInfo, with height 0, before
        /// the base load logic runs.
        /// </summary>
        public override void Loaded()
        {
            var view = View as StorageView;
            if (StorageInfoStatus?.CargoAreaInfo != null)
            {
                StorageInfoStatus.CargoAreaInfo.RealSize = new CargoSize()
                {
                    Height = 0,
                    Width = view.UnitWidthReal,
                    Length = view.UnitHeightReal
                };
            }
            base.Loaded();
        }
        [Copiable(true, false)]
        public StorageInfo StorageInfoStatus { get; set; }

        /// <summary>
        /// Returns null when no StorageInfo is attached; otherwise it uses the StorageInfo
        /// indexer's range rules.
        /// </summary>
        public StorageUnit this[int xid, int yid, int zid = 0]
        {
            get
            {
                if (StorageInfoStatus == null) return null;
                return StorageInfoStatus[xid, yid, zid];
            }
        }

        //属性说明
        public static List<System.Reflection.PropertyInfo> PropertiesInfo { get; set; } = GetCopiableProperties(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, false);
        /// <summary>
        /// Static initializers run in textual order, so PropertyShow and PropertySave exist before
        /// the add methods fill them. In these initializers GetCurrentMethod is the static
        /// constructor, whose DeclaringType is Storage.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        /// <summary>
        /// Adds the base Item entries, then StorageInfoStatus under a display label with the
        /// FileSystem serialize mode, which routes it through StorageInfo.Serialize and
        /// Deserialize.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);
            var XCntDetail = SavePropertyDetailHelper.PropertyAdd<Storage, StorageInfo>(collection,
            t => t.StorageInfoStatus, "储位设置", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }
        /// <summary>
        /// Adds only the base Item entries, so Storage shows no extra editable properties.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);
            return collection.Map;
        }

    }
}
