/*
 * Holds the settings and runtime state of cargo areas. Small records pair an area name with one
 * value for an owner to save. CargoAreaInfo carries one area's configured geometry and limits,
 * raises change notifications, and converts to and from JSON. CargoArea is the live area built
 * from one info and one owner, and it holds the children placed on it. CargoAreaInfo also hands
 * out integer IDs from a static list guarded by a lock, and CargoArea.Clone draws on it. CargoArea
 * keeps typed views of its children in step through the collection-changed event, and keeps a
 * short rolling list of flags saying whether each refresh saw the child set change.
 */
using Modbus.Data;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Navigation;
using BradeZo.Viewer.View;
using static BradeZo.Viewer.View.SDrawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Database;

namespace BradeZo.Items
{
    /// <summary>
    /// Pairs an area name with a double value. Deserialize reads both keys without checking for
    /// them, so a JSON object missing either key throws instead of keeping the default.
    /// </summary>
    public class CargoAreaLayerInfo : DalmeTo.ISerialize
    {
        public string Name { get; set; }
        public double LayerInfo { get; set; } = 0;
        #region ÐòÁÐ»¯
        public void Deserialize(object obj, JObject jobj)
        {
            Name = jobj[nameof(Name)].ToString();
            LayerInfo = jobj[nameof(LayerInfo)].ToObject<double>();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty(nameof(Name), Name));
            jobj.Add(new JProperty(nameof(LayerInfo), LayerInfo));
            return jobj;
        }
        #endregion
    }

    /// <summary>
    /// Same shape as the layer record, but it holds a boolean flag per named area, and both keys
    /// must be present when deserializing.
    /// </summary>
    public class CargoAreaCalcAreaLockInfo : DalmeTo.ISerialize
    {
        public string Name { get; set; }
        public bool NotCalc { get; set; } = false;
        #region ÐòÁÐ»¯
        public void Deserialize(object obj, JObject jobj)
        {
            Name = jobj[nameof(Name)].ToString();
            NotCalc = jobj[nameof(NotCalc)].ToObject<bool>();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty(nameof(Name), Name));
            jobj.Add(new JProperty(nameof(NotCalc), NotCalc));
            return jobj;
        }
        #endregion
    }

    /// <summary>
    /// ConstantAreaLock is written as its integer value and cast back on read, so renumbering the
    /// enum members would change the meaning of saved data.
    /// </summary>
    public class CargoAreaConstantAreaLockInfo : DalmeTo.ISerialize
    {
        public string Name { get; set; }
        public CargoAreaConstantAreaLockEnum ConstantAreaLock { get; set; } = CargoAreaConstantAreaLockEnum.None;
        #region ÐòÁÐ»¯
        public void Deserialize(object obj, JObject jobj)
        {
            Name = jobj[nameof(Name)].ToString();
            ConstantAreaLock = (CargoAreaConstantAreaLockEnum)jobj[nameof(ConstantAreaLock)].ToObject<int>();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty(nameof(Name), Name));
            jobj.Add(new JProperty(nameof(ConstantAreaLock), (int)ConstantAreaLock));
            return jobj;
        }
        #endregion
    }

    /// <summary>
    /// Name plus a visibility flag, in the same strict two-key format as the records above.
    /// </summary>
    public class CargoAreaOverlapShowInfo : DalmeTo.ISerialize
    {
        public string Name { get; set; }
        public bool Show { get; set; } = false;
        #region ÐòÁÐ»¯
        public void Deserialize(object obj, JObject jobj)
        {
            Name = jobj[nameof(Name)].ToString();
            Show = jobj[nameof(Show)].ToObject<bool>();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty(nameof(Name), Name));
            jobj.Add(new JProperty(nameof(Show), Show));
            return jobj;
        }
        #endregion
    }

    /// <summary>
    /// Contract for anything that owns cargo areas. It exposes the areas, take and place events
    /// with trigger methods, size and pallet angle, and lists of name-keyed per-area settings built
    /// from the record types above.
    /// </summary>
    public interface ICargoAreaOwner
    {
        event CargoTakeEventHandler CargoTakeEvent;
        event CargoPlaceEventHandler CargoPlaceEvent;
        void CargoTakeEventTrigger(CargoTakeEventArgs args);
        void CargoPlaceEventTrigger(CargoPlaceEventArgs args);

        SmartArray<ICargoArea> CargoAreas { get; set; }

        bool? EmptyQuick { get; set; }

        List<string> CargoAreasName { get; set; }

        string UnionName { get; }
        bool Empty { get; }
        double Width { get; set; }
        double Height { get; set; }
        double CargoPalletAngle { get; set; }
        List<CargoAreaLayerInfo> CargoAreasLayerInfos { get; set; }
        List<CargoAreaCalcAreaLockInfo> CargoAreaCalcAreaLockInfos { get; set; }
        List<CargoAreaConstantAreaLockInfo> CargoAreaConstantAreaLockInfos { get; set; }
        List<CargoAreaOverlapShowInfo> CargoAreaOverlapShowInfos { get; set; }

        /// <summary>
        /// Registers the owner's area name list and the four per-area settings lists with the save
        /// collection, each keyed by its property name in FileSystem serialize mode, then returns
        /// the collection's map.
        /// </summary>
        static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            var detail = SavePropertyDetailHelper.PropertyAdd<ICargoAreaOwner, List<string>>(collection, c => c.CargoAreasName, nameof(CargoAreasName), SavePropertyDetail.SerializeModeEnum.FileSystem);
            detail = SavePropertyDetailHelper.PropertyAdd<ICargoAreaOwner, List<CargoAreaLayerInfo>>(collection, c => c.CargoAreasLayerInfos, nameof(CargoAreasLayerInfos), SavePropertyDetail.SerializeModeEnum.FileSystem);
            detail = SavePropertyDetailHelper.PropertyAdd<ICargoAreaOwner, List<CargoAreaCalcAreaLockInfo>>(collection, c => c.CargoAreaCalcAreaLockInfos, nameof(CargoAreaCalcAreaLockInfos), SavePropertyDetail.SerializeModeEnum.FileSystem);
            detail = SavePropertyDetailHelper.PropertyAdd<ICargoAreaOwner, List<CargoAreaConstantAreaLockInfo>>(collection, c => c.CargoAreaConstantAreaLockInfos, nameof(CargoAreaConstantAreaLockInfos), SavePropertyDetail.SerializeModeEnum.FileSystem);
            detail = SavePropertyDetailHelper.PropertyAdd<ICargoAreaOwner, List<CargoAreaOverlapShowInfo>>(collection, c => c.CargoAreaOverlapShowInfos, nameof(CargoAreaOverlapShowInfos), SavePropertyDetail.SerializeModeEnum.FileSystem);

            return collection.Map;
        }
    }

    /// <summary>
    /// Configuration of a single cargo area. Each field-backed setter stores the value and raises
    /// PropertyChanged with its own name, even when the value is unchanged, so bindings refresh on
    /// every assignment, including each one made by Deserialize.
    /// </summary>
    public class CargoAreaInfo : ICargoAreaInfo
    {
        #region prop
        private string name = "";
        private bool enableLimitedQuality = false;
        private bool enableLimitedQuanlity = false;
        private string parentAreaName = "";
        private bool rigidConnection = true;
        private Point ownerDot = default;
        private double distance = 0;
        private double selfAngle = 0;
        private CargoSize size = new CargoSize(50, 50, 50);
        private CargoSize realSize = new CargoSize(1, 1, 1);
        private double angle = 0;
        private int index = 0;
        private bool useRealSize = false;
        /// <summary>
        /// Holds references to entries of the shared cargo catalogue, matched by name on load and
        /// saved back as names only.
        /// </summary>
        private SafeList<ICargoInfo> limitedCargoInfos = new SafeList<ICargoInfo>();
        private double limitedQuality = -1;
        private int limitedQuanlity = -1;
        private double limitedAngle = 360;
        private double friction = 0.5;
        private OwnerTypeEnum ownerType = OwnerTypeEnum.Agv;

        public CargoAreaUIType UIType { get; set; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                this.OnPropertyChanged();
            }
        }

        public bool EnableLimitedQuality
        {
            get => enableLimitedQuality;
            set
            {
                enableLimitedQuality = value;
                this.OnPropertyChanged();
            }
        }

        public bool EnableLimitedQuanlity
        {
            get => enableLimitedQuanlity;
            set
            {
                enableLimitedQuanlity = value;
                this.OnPropertyChanged();
            }
        }

        public OwnerTypeEnum OwnerType
        {
            get => ownerType;
            set
            {
                ownerType = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// ¸¸¹ÜÀí¶ÔÏóµÄ×ø±ê
        /// </summary>
        public Point OwnerDot
        {
            get => ownerDot;
            set
            {
                ownerDot = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// ¸¸¹ÜÀí¶ÔÏóµÄÖ÷è§×ø±êÖáÖÐÐÄ¾àÀë
        /// </summary>
        public double Distance
        {
            get => distance;
            set
            {
                distance = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// ¸¸¹ÜÀí¶ÔÏóµÄÐý×ª½Ç¶È
        /// </summary>
        public double SelfAngle
        {
            get => selfAngle;
            set
            {
                selfAngle = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// ÖÐÐÄ³ß´ç¼ÆËã´óÐ¡
        /// </summary>
        public CargoSize Size
        {
            get => size;
            set
            {
                size = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 容积 
        /// </summary>
        public CargoSize RealSize
        {
            get => realSize;
            set
            {
                realSize = value;
                this.OnPropertyChanged();
            }
        }

        public string ParentAreaName
        {
            get => parentAreaName;
            set
            {
                parentAreaName = value;
                this.OnPropertyChanged();
            }
        }

        public double Angle
        {
            get => angle;
            set
            {
                angle = value;
                this.OnPropertyChanged();
            }
        }
        public int Index
        {
            get => index;
            set
            {
                index = value;
                this.OnPropertyChanged();
            }
        }

        public bool RigidConnection
        {
            get => rigidConnection;
            set
            {
                rigidConnection = value;
                this.OnPropertyChanged();
            }
        }

        public bool UseRealSize
        {
            get => useRealSize;
            set
            {
                useRealSize = value;
                this.OnPropertyChanged();
            }
        }

        public SafeList<ICargoInfo> LimitedCargoInfos
        {
            get => limitedCargoInfos;
            set
            {
                limitedCargoInfos = value;
                this.OnPropertyChanged();
            }
        }

        public double LimitedQuality
        {
            get => limitedQuality;
            set
            {
                limitedQuality = value;
                this.OnPropertyChanged();
            }
        }

        public int LimitedQuanlity
        {
            get => limitedQuanlity;
            set
            {
                limitedQuanlity = value;
                this.OnPropertyChanged();
            }
        }

        public double LimitedAngle
        {
            get => limitedAngle;
            set
            {
                limitedAngle = value;
                this.OnPropertyChanged();
            }
        }

        public double Friction
        {
            get => friction;
            set
            {
                friction = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The three cache properties are plain auto-properties: they raise no PropertyChanged and
        /// take no part in Serialize or Deserialize.
        /// </summary>
        public Point PositionCache { get; set; }
        public double DistanceCache { get; set; }
        public double AngleCache { get; set; }
        #endregion


        /// <summary>
        /// This offset is saved and loaded like the field-backed properties, but setting it raises
        /// no change notification.
        /// </summary>
        public double _3DYOffset { get; set; } = 0;

        /// <summary>
        /// Only empties the limited list; the catalogue entries it referenced are left untouched.
        /// </summary>
        public void Dispose()
        {
            LimitedCargoInfos.Clear();
        }
        /// <summary>
        /// Shared by every CargoAreaInfo. lockCurID guards both this list and CurID, so allocation
        /// and registration go through GetCargoAreaID and AddID.
        /// </summary>
        static List<int> IDList = new List<int>();

        static int CurID = 1;
        static readonly object lockCurID = new object();

        /// <summary>
        /// Finds the first ID not in IDList, starting at CurID and moving upward, then records it
        /// and returns it. CurID is left on the returned value, so the next call starts by skipping
        /// it. Example: with IDList holding 1, 2 and 3 and CurID at 1, the loop steps CurID to 4,
        /// adds 4 and returns 4; the following call finds 4 taken and returns 5.
        /// </summary>
        public static int GetCargoAreaID()
        {
            lock (lockCurID)
            {
                // IndexOf scans the list linearly, so each step costs time in proportion to the
                // number of IDs recorded so far.
                while (true)
                {
                    if (IDList.IndexOf(CurID) == -1)
                        break;
                    CurID++;
                }
                IDList.Add(CurID);
                return CurID;
            }
        }

        /// <summary>
        /// ´ÓÒì³£¸´Ô­»Ö¸´IDÊ±µ÷ÓÃ
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static int AddID(int id)
        {
            // Keeps and registers the given ID when it is not listed; otherwise it falls back to a
            // fresh ID from GetCargoAreaID, so callers must use the returned value. Example:
            // restoring 7 while 7 is free returns 7; restoring 7 again returns the next free ID,
            // and GetCargoAreaID will also skip 7 from then on.
            lock (lockCurID)
            {
                int _id = id;
                if (IDList.IndexOf(_id) != -1)
                    _id = GetCargoAreaID();
                else IDList.Add(_id);
                return _id;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter's bare
        /// OnPropertyChanged() call reports itself.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region ÐòÁÐ»¯
        /// <summary>
        /// Applies only the keys present in jobj, so properties absent from the data keep their
        /// current values; on a fresh instance that means the field defaults.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj[nameof(Name)] != null)
                Name = jobj[nameof(Name)].ToObject<string>();
            if (jobj[nameof(UIType)] != null)
                UIType = (CargoAreaUIType)jobj[nameof(UIType)].ToObject<int>();
            if (jobj[nameof(EnableLimitedQuality)] != null)
                EnableLimitedQuality = jobj[nameof(EnableLimitedQuality)].ToObject<bool>();
            if (jobj[nameof(EnableLimitedQuanlity)] != null)
                EnableLimitedQuanlity = jobj[nameof(EnableLimitedQuanlity)].ToObject<bool>();
            // OwnerDot travels as the string written by CoreHelper.convertToString; a null or
            // empty string leaves the current point in place.
            if (jobj[nameof(OwnerDot)] != null)
            {
                var s = jobj[nameof(OwnerDot)].ToObject<string>();
                if (!string.IsNullOrEmpty(s))
                    OwnerDot = CoreHelper.fromString<Point>(s);
            }
            if (jobj[nameof(OwnerType)] != null)
                OwnerType = (OwnerTypeEnum)jobj[nameof(OwnerType)].ToObject<int>();

            if (jobj[nameof(ParentAreaName)] != null)
                ParentAreaName = jobj[nameof(ParentAreaName)].ToObject<string>();
            if (jobj[nameof(Distance)] != null)
                Distance = jobj[nameof(Distance)].ToObject<double>();
            if (jobj[nameof(SelfAngle)] != null)
                SelfAngle = jobj[nameof(SelfAngle)].ToObject<double>();
            // A fresh CargoSize is filled first and then assigned, so the setter fires once with a
            // complete value; RealSize below follows the same steps.
            if (jobj[nameof(Size)] != null)
            {
                CargoSize size = new CargoSize();
                size.Deserialize(this, jobj[nameof(Size)] as JObject);
                Size = size;
            }
            if (jobj[nameof(RealSize)] != null)
            {
                CargoSize size = new CargoSize();
                size.Deserialize(this, jobj[nameof(RealSize)] as JObject);
                RealSize = size;
            }
            if (jobj[nameof(Angle)] != null)
                Angle = jobj[nameof(Angle)].ToObject<double>();
            if (jobj[nameof(Index)] != null)
                Index = jobj[nameof(Index)].ToObject<int>();
            if (jobj[nameof(LimitedQuality)] != null)
                LimitedQuality = jobj[nameof(LimitedQuality)].ToObject<double>();
            if (jobj[nameof(LimitedQuanlity)] != null)
                LimitedQuanlity = jobj[nameof(LimitedQuanlity)].ToObject<int>();
            if (jobj[nameof(RigidConnection)] != null)
                RigidConnection = jobj[nameof(RigidConnection)].ToObject<bool>();
            if (jobj[nameof(UseRealSize)] != null)
                UseRealSize = jobj[nameof(UseRealSize)].ToObject<bool>();
            if (jobj[nameof(_3DYOffset)] != null)
                _3DYOffset = jobj[nameof(_3DYOffset)].ToObject<double>();
            if (jobj[nameof(Friction)] != null)
                Friction = jobj[nameof(Friction)].ToObject<double>();
            if (jobj[nameof(LimitedAngle)] != null)
                LimitedAngle = jobj[nameof(LimitedAngle)].ToObject<double>();

            // Names are resolved against CargoInfoCollection.Instance, so that catalogue must be
            // loaded before this runs. Names with no match are dropped, and found entries are
            // appended to whatever the list already holds rather than replacing it.
            if (jobj[nameof(LimitedCargoInfos)] != null)
            {
                var list = jobj[nameof(LimitedCargoInfos)].ToObject<List<string>>();
                if (list != null && list.Count > 0)
                {
                    foreach (var limitedCargoInfoStr in list)
                    {
                        // When several catalogue entries share a name, only the first one is
                        // taken.
                        var item = CargoInfoCollection.Instance.CargoInfos.Where(x => x.Name == limitedCargoInfoStr).FirstOrDefault();
                        if (item != null)
                            LimitedCargoInfos.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every persisted property under the same keys Deserialize reads. Nested sizes are
        /// written as their own objects, enums as integers, and the limited cargo list as names
        /// only.
        /// </summary>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty(nameof(Name), Name));
            jobj.Add(new JProperty(nameof(UIType), (int)UIType));
            jobj.Add(new JProperty(nameof(EnableLimitedQuality), EnableLimitedQuality));
            jobj.Add(new JProperty(nameof(EnableLimitedQuanlity), EnableLimitedQuanlity));
            jobj.Add(new JProperty(nameof(RigidConnection), RigidConnection));
            jobj.Add(new JProperty(nameof(OwnerDot), CoreHelper.convertToString(OwnerDot)));
            jobj.Add(new JProperty(nameof(Distance), Distance));
            jobj.Add(new JProperty(nameof(OwnerType), (int)OwnerType));
            jobj.Add(new JProperty(nameof(ParentAreaName), ParentAreaName));
            jobj.Add(new JProperty(nameof(SelfAngle), SelfAngle));
            jobj.Add(new JProperty(nameof(Size), Size.Serialize()));
            jobj.Add(new JProperty(nameof(UseRealSize), UseRealSize));
            jobj.Add(new JProperty(nameof(RealSize), RealSize.Serialize()));
            jobj.Add(new JProperty(nameof(Angle), Angle));
            jobj.Add(new JProperty(nameof(Index), Index));
            jobj.Add(new JProperty(nameof(LimitedQuality), LimitedQuality));
            jobj.Add(new JProperty(nameof(LimitedQuanlity), LimitedQuanlity));
            jobj.Add(new JProperty(nameof(LimitedAngle), LimitedAngle));
            jobj.Add(new JProperty(nameof(Friction), Friction));
            jobj.Add(new JProperty(nameof(LimitedCargoInfos), LimitedCargoInfos.Select(x => x.Name).ToList()));
            jobj.Add(new JProperty(nameof(_3DYOffset), _3DYOffset));
            return jobj;
        }

        #endregion
    }

    /// <summary>
    /// Live cargo area tied to one ICargoAreaInfo and one ICargoAreaOwner. ID stays -1 until a
    /// caller assigns one, as Clone does.
    /// </summary>
    public class CargoArea : ICargoArea
    {

        /// <summary>
        /// Fixed at construction from Global.GetID, independent of the integer ID.
        /// </summary>
        public Guid GUID { get; }

        /// <summary>
        /// ¼ÆËã³ö»õ¼ÜµÄ²ã¸ß
        /// </summary>
        public double LayerInfo { get; set; } = (double)0;

        public bool NotCalcAreaLock { get; set; } = false;

        public object Tag { get; set; }

        #region DataProtectItem

        public CargoAreaConstantAreaLockEnum ConstantAreaLock { get; set; } = CargoAreaConstantAreaLockEnum.None;
        /// <summary>
        /// ID
        /// </summary>
        [DataProtectItem(System.Data.SqlDbType.Int)]
        public int ID { get; set; } = -1;


        /// <summary>
        /// Name and UnionName are read through Info and Owner on each access and are null while the
        /// matching reference is null.
        /// </summary>
        [DataProtectItem(System.Data.SqlDbType.Text)]
        public string Name => Info?.Name;


        [DataProtectItem(System.Data.SqlDbType.Text)]
        public string UnionName => Owner?.UnionName;
        #endregion

        public ICargoAreaInfo Info { get; set; }
        public ICargoAreaOwner Owner { get; set; }

        /// <summary>
        /// The typed views stay in step only with the collection the constructor subscribed to; a
        /// collection assigned through the Children setter has no handler attached.
        /// </summary>
        private SmartArray<IContainerChild> children = new SmartArray<IContainerChild>();

        [DataProtectItem(System.Data.SqlDbType.Text)]
        public SmartArray<IContainerChild> Children { get => children; set => children = value; }

        public SmartArray<IContainerChild> ChildrenPrev { get; set; }

        /// <summary>
        /// Returns true when any flag in the rolling cache is true, that is, when at least one
        /// recent refresh saw the child set change. Example: [false, true, false] gives true;
        /// [false, false, false] gives false.
        /// </summary>
        public bool Web_IsChanged()
        {
            lock (_locker)
            {
                return (ChildrenChangedCache.Where(x => x == true).Count() <= 0 ? false : true);
            }
        }

        /// <summary>
        /// Appends under the same lock but does not trim, so the three-entry window is kept only by
        /// RefreshChildrenStatus.
        /// </summary>
        public void ChildrenChangedCacheAdd(bool _bool)
        {
            lock (_locker)
            {
                ChildrenChangedCache.Add(_bool);
            }
        }

        /// <summary>
        /// These two views are rebuilt by Children_CollectionChanged and are meant to be read, not
        /// filled directly.
        /// </summary>
        public SmartArray<IContainer> ContainerChildren { get; set; } = new SmartArray<IContainer>();
        public SmartArray<ICargo> CargoChildren { get; set; } = new SmartArray<ICargo>();
        public bool ChildrenChanged { get; set; }
        /// <summary>
        /// Rolling record of recent ChildrenChanged results, read by Web_IsChanged; every access in
        /// this class goes through _locker.
        /// </summary>
        public List<bool> ChildrenChangedCache { get; set; } = new List<bool>();

        private readonly object _locker = new object();

        /// <summary>
        /// Compares Children with the snapshot from the previous refresh and records whether it
        /// differs. The first call has no snapshot, so it copies Children and reports a change.
        /// Later calls use set difference, so only additions or removals count, and reordering does
        /// not. Example: snapshot {A,B} and current {B,C} give removed {A} and added {C}, so the
        /// snapshot is replaced and the flag is true; current {B,A} gives false.
        /// </summary>
        public void RefreshChildrenStatus()
        {
            if (ChildrenPrev == null)
            {
                ChildrenPrev = new SmartArray<IContainerChild>();
                ChildrenPrev.Replace(Children);

                ChildrenChanged = true;

                lock (_locker)
                {
                    // Once the count reaches four, the oldest flag is dropped, leaving the last
                    // three results. Example: [true,false,false] plus false becomes four entries,
                    // the leading true is removed, and [false,false,false] remains.
                    ChildrenChangedCache.Add(ChildrenChanged);
                    if (ChildrenChangedCache.Count >= 4)
                        ChildrenChangedCache.RemoveAt(0);
                }
            }
            else
            {
                // Except is deferred, so both differences are evaluated by the Count calls below,
                // against Children as it stands at that moment.
                var removedChildren = ChildrenPrev.Except(Children);
                var addedChildren = Children.Except(ChildrenPrev);
                if (removedChildren.Count() > 0 ||
                    addedChildren.Count() > 0)
                {
                    ChildrenPrev.Replace(Children);
                    ChildrenChanged = true;
                }
                else ChildrenChanged = false;

                lock (_locker)
                {
                    // Same three-entry trimming as on the first call.
                    ChildrenChangedCache.Add(ChildrenChanged);
                    if (ChildrenChangedCache.Count >= 4)
                        ChildrenChangedCache.RemoveAt(0);
                }
            }
        }


        public double ChangeRadian { get; set; } = 0;

        public int Quanlity
        {
            get
            {
                // Counts child entries, not the sum of their quantities.
                return Children.Count;
            }
        }

        public double Quality
        {
            get
            {
                // Adds up the children's Quality values; an area with no children returns 0.
                double sum = 0;
                Children.Foreach(child =>
                {
                    if (child is IContainerChild c)
                    {
                        sum += c.Quality;
                    }
                    else if (child is Cargo cargo)
                    {
                        sum += cargo.Info.Quality * cargo.Quanlity;
                    }
                });

                return sum;
            }
        }

        public Rect Bound { get; set; }

        #region ... ParentChildInfoBase ...
        public Point Position { get; set; }
        public double Radian { get; set; }
        #endregion

        public Stick Stick { get; set; }

        public Stick DragStick { get; set; }

        public Point PositionTemp { get; set; }
        public double RadianTemp { get; set; }
        public Size SizeTmp { get; set; }



        /// <summary>
        /// Children are disposed, not just detached, so anything else holding them afterwards sees
        /// disposed objects.
        /// </summary>
        public void Dispose()
        {
            Children.Foreach(cargo =>
            {
                cargo.Dispose();
            });
            Children.Clear();
        }

        public bool OverlapShow { get; set; } = false;
        public CargoArea(ICargoAreaInfo info, ICargoAreaOwner owner)
        {
            GUID = Global.GetID();

            Info = info;
            Owner = owner;
            // Subscribing before any child is added means both typed views start empty and follow
            // every later change.
            Children.CollectionChanged += Children_CollectionChanged;
        }

        /// <summary>
        /// Rebuilds both typed views in full on every change, whatever the kind of change.
        /// Filtering is by the concrete Container and Cargo classes, so other implementations of
        /// IContainer or ICargo are left out.
        /// </summary>
        private void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ContainerChildren.Replace(Children.Where(x => x is Container).Cast<IContainer>());
            CargoChildren.Replace(Children.Where(x => x is Cargo).Cast<ICargo>());
        }

        public void Draw()
        {
        }


        public void CalcBound()
        {

        }

        /// <summary>
        /// Creates a new, empty area for the given owner. It shares the same Info object rather
        /// than copying it, so edits to the info show in both areas. It gets a fresh ID, while
        /// children, Tag, LayerInfo and the lock and overlap settings start at their defaults.
        /// </summary>
        public ICargoArea Clone(ICargoAreaOwner owner)
        {
            var r = new CargoArea(Info, owner);
            r.ID = CargoAreaInfo.GetCargoAreaID();
            return r;
        }
    }
}
