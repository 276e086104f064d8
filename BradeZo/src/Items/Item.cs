/*
 * Base model for placed devices: each instance gets an ID, joins the global serialize list, wires
 * its mailbox and comm handlers, and is positioned through its View relative to a named reference
 * dot. Persistence is table-driven: static save tables list the stored properties, Serialize walks
 * them plus a child's table to write strings, and DeserializeEntity reverses this, removing the
 * keys it consumes. Deserialize picks the class from the "Type" key using a reflection scan of the
 * namespace, keeps the leftover JSON for Reparse and ends with DeserializeItem. A second static
 * table drives the property editor, converting between stored and displayed values.
 */
#nullable disable
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Viewer.View;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.ComponentModel;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Commu;
using BradeZo.Modules.Information;
using BradeZo.Modules.Recorder;
using BradeZo.PublicAPI;
using BradeZo.Items.RestrictionType;
using static BradeZo.Model.Global;
using static BradeZo.Dispatch.PPT.PropertyDetail;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;

namespace BradeZo.Items;
public class Item : IItem, ISimpleSerialize, ISystemObj, ICommuOwner, INotifyPropertyChanged, IGlobalPropertyOwner, ReparseObject, IRecordChild, IGPropertyShowInMapOwner
{
    /// <summary>
    /// 用来存储子类的信息(附加信息)的对象
    /// </summary>
    public object Tag { get; set; }
    /// <summary>
    /// 用来存储Web服务上传数据的临时缓存
    /// </summary>
    public object WebCache1 { get; set; }
    /// <summary>
    /// 用来存储Web服务上传数据的临时缓存
    /// </summary>
    public object WebCache2 { get; set; }
    /// <summary>
    /// 用来存储Web服务上传数据的临时缓存
    /// </summary>
    public object WebCache3 { get; set; }
    /// <summary>
    /// 构建之后额外执行的方法
    /// </summary>
    public virtual void Init()
    {
    }
    /// <summary>
    /// Recording and playback hooks do nothing here; GetInfos returns null, so a plain item has no
    /// info to record unless a subclass overrides these.
    /// </summary>
    public virtual void StartRecord()
    {

    }
    public virtual JObject GetInfos()
    {
        return null;
    }
    public virtual void PlayInfos()
    {

    }
    #region 属性动态改变通知事件
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// With no argument the compiler supplies the calling member's name, so a setter can call this
    /// bare; handlers run synchronously on the caller's thread.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    #region 属性
    public GPropertyCollection GProperties { get; set; }
    public LetterBox LetterBox { get; set; }
    /// <summary>
    /// 当前对象的参考系。
    /// </summary>
    [LowCodeProperty("参考系", PropertyRWEnum.RO)]
    public string DotInfoName
    {
        get
        {
            // Lazily replaces an empty name with the mapped system-origin name and resolves the
            // matching dot once, so reading the name also primes the cached Dot.
            if (string.IsNullOrEmpty(dotInfoName))
                dotInfoName = CoreHelper.Map("系统原点");
            if (dot == null)
                dot = DotInfoCollection.Instance[dotInfoName];
            return dotInfoName;
        }
        set
        {
            // A null assignment is ignored and the current reference is kept; an empty string is
            // stored and is replaced by the default on the next read.
            if (value == null) return;
            dotInfoName = value;
            // Setting the name always re-resolves Dot from the collection, overwriting any DotInfo
            // that was assigned directly.
            Dot = DotInfoCollection.Instance[dotInfoName];
            // Stations push the new reference name to each of their path models so the paths use
            // the same frame; path infos without a model are skipped.
            if(this is Station station)
            {
                if(station.PathInfos!=null && station.PathInfos.Count>0)
                    station.PathInfos.Foreach(item =>
                {
                    if (item.PathModel != null)
                        item.PathModel.DotInfoName = dotInfoName;
                });
            }
        }
    }
    public DotInfo Dot
    {
        get
        {
            // Going through the DotInfoName property rather than the field means its getter runs
            // first, filling in the default name and possibly the cached dot before the check
            // below.
            if (string.IsNullOrEmpty(DotInfoName))
                DotInfoName = CoreHelper.Map("系统原点");
            if (dot == null)
                dot = DotInfoCollection.Instance[DotInfoName];
            return dot;
        }
        set
        {
            // Assigning Dot directly does not change dotInfoName, so the two can disagree until
            // DotInfoName is set again.
            dot = value;
        }
    }
    private string dotInfoName = "";
    private DotInfo dot = null;
    /// <summary>
    /// 世界坐标
    /// </summary>
    public virtual Point Coordinate
    {
        // Position lives on the view; without one the item reports the origin and silently drops
        // writes, and no change notification is raised either way.
        get => View == null ? new Point(0, 0) : View.Position;
        set
        {
            if (View == null) return;
            View.Position = value;
        }
    }
    private Point realCoordinate;
    /// <summary>
    /// 真实坐标
    /// </summary>
    public virtual Point RealCoordinate
    {
        get => realCoordinate;
        set
        {
            realCoordinate = value;
            // Unlike Coordinate, this value is held on the item itself and raises PropertyChanged
            // under its own name.
            OnPropertyChanged(nameof(RealCoordinate));
        }
    }
    public bool NotUseVirtualSim { get; set; } = false;
    public virtual IDeviceMonitor DeviceMonitor { get; set; }
    public static List<PropertyInfo> PropertiesInfo
    {
        get; set;
    }
    /// <summary>
    /// Starts empty; the constructor assigns a new ID unless a project is loading, in which case
    /// the saved ID is set during deserialization.
    /// </summary>
    private Guid id = Guid.Empty;
    [LowCodeProperty("ID", PropertyRWEnum.RO)]
    public virtual Guid ID
    {
        get => id;
        set
        {
            id = value;
        }
    }
    public INetwork Network { get; set; }
    public ISDrawing View { get; set; }
    public SafeListObserverable<DataParser> DataParsers { get; set; } = new();
    public GPropertyInMapInfo GPropertyInMapInfo { get; set; } = new();
    public bool CriticalSection { get; set; } = false;
    public SafeList<ISubCategory> BelongSubCategorys { get; set; } = new SafeList<ISubCategory>();

    /// <summary>
    /// 所有控制区域的集合
    /// </summary>
    public SmartArray<ControlArea> ControlAreas { get; set; } = new SmartArray<ControlArea>();
    /// <summary>
    /// 当从PLC连接的时候执行的方法。可以执行任何方法，或者替换为具体执行方法
    /// </summary>
    public virtual Action<ICommuOwner, ICommuMedia> ConnecttedCallback { get; set; } = new Action<ICommuOwner, ICommuMedia>((owner, media) =>
    {

    });
    /// <summary>
    /// 当断开连接的时候执行的方法。可以执行任何方法，或者替换为具体执行方法
    /// </summary>
    public virtual Action<ICommuOwner, ICommuMedia> DisconnecttedCallback { get; set; } = new Action<ICommuOwner, ICommuMedia>((owner, media) =>
    {

    });
    public TempVariables TempVars { get; set; } = new TempVariables();
    /// <summary>
    /// 在全局图形中是否启用干涉区域
    /// </summary>
    public bool EnableAreaLocksInGlobal { get; set; } = false;
    public bool OnlyCollisionWithRotate { get; set; } = false;
    public bool Record { get; set; } = false;
    public bool IsSimulator { get; set; } = false;
    #endregion

    #region 构造函数、关联方法等
    /// <summary>
    /// Property initializers such as Commus, ControlAreas and the other collections run before this
    /// body, so Commus is already populated when the handler is attached here.
    /// </summary>
    public Item()
    {
        // While a project is loading, no ID is generated, so the value read from the saved file by
        // DeserializeEntity is the only one the item gets.
        if (!Global.Instance.LoadingProject)
            ID = Global.GetID();
        // This registration is undone only in Delete; an item that is never deleted stays in the
        // global list.
        Global.Instance.SimpleSerializes.Add(this);

        if (Commus != null)
            Commus.CollectionChanged += Commus_CollectionChanged;
        LetterBox = new LetterBox(this);
        LetterBox.NewLetterEvent += LetterBox_NewLetterEvent;
        
        // With the external algorithm enabled, a background task polls every 500 ms for the
        // algorithm-side item with this ID, attaches the properties callback once found and then
        // exits. ID is read on each poll, so an ID assigned after construction, as during loading,
        // is the one matched; the loop keeps going as long as no match appears.
        if (Global.Instance.UseExAlgorithm)
        {
            Task.Run(async () =>
            {
                DalmeTo.IItem itemStruct = null;
                while (true)
                {
                    if(itemStruct == null)
                    {
                        itemStruct = DalmeTo.Program.GetItem(DalmeTo.Program.TransferItemPropertyTypeEnum.Item, ID);
                        if (itemStruct != null)
                        {
                            itemStruct.GetPropertiesAsyncEvent += ItemStruct_GetPropertiesAsyncEvent;
                            break;
                        }
                    }
                        
                    await Task.Delay(500);
                }
            });
        }
    }

    /// <summary>
    /// Forwards the algorithm side's request text to the server helper and returns its string reply
    /// unchanged.
    /// </summary>
    private string ItemStruct_GetPropertiesAsyncEvent(object sender, DalmeTo.GetPropertiesAsyncEventArgs e)
    {
        var ret = BradeZo.Model.CommandRunHelper.ServerFunc.GetPropertiesAsyncInner(e.Message);
        return ret;
    }

    /// <summary>
    /// Hook for subclasses to react when comm media are added or removed; the base does nothing.
    /// </summary>
    protected virtual void Commus_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {

    }
    public virtual void AllLoaded()
    {

    }
    /// <summary>
    /// Called after the item's data is in place: for the item and for its view, when either accepts
    /// restrictions, it ensures a non-null list and points each restriction back to its owner. It
    /// then copies the view's depth into DepthSimple, so View must already be set when this runs.
    /// </summary>
    public virtual void Loaded()
    {
        if (this is ICanRestrictionDevive device)
        {
            if (device.Restrictions == null)
                device.Restrictions = new SmartArray<IRestriction>();
            if (device.Restrictions.Count > 0)
                device.Restrictions.Foreach(r => r.Owner = device);
        }
        if (View is ICanRestrictionDevive viewDevice)
        {
            if (viewDevice.Restrictions == null)
                viewDevice.Restrictions = new SmartArray<IRestriction>();
            if (viewDevice.Restrictions.Count > 0)
                viewDevice.Restrictions.Foreach(r => r.Owner = viewDevice);
        }
        View.DepthSimple = View.Depth;
    }
    public virtual async Task LetterBox_NewLetterEvent(object sender, NewLetterEventArgs e)
    {

    }
    /// <summary>
    /// 当删除设备前执行的方法
    /// </summary>
    public virtual void Delete()
    {
        // Teardown before removal: the item leaves every control area's hit lists (and the AGV
        // list when it is one), its mailbox and comm handlers are detached, it leaves the global
        // serialize list, its monitor entity is dropped and each sub-category removes it. These
        // steps mirror the constructor's subscriptions, so this should run once per item.
        if(ControlAreas?.Count > 0)
        {
            foreach(var controlArea in ControlAreas)
            {
                controlArea.HitItems.Remove(this);
                if (this is IAgv carrier)
                    controlArea.HitAgvs.Remove(carrier);
            }
        }
        LetterBox.NewLetterEvent -= LetterBox_NewLetterEvent;
        Global.Instance.SimpleSerializes.Remove(this);
        if (DeviceMonitor != null)
            DeviceMonitorCollection.Instance.RemoveEntity(DeviceMonitor.Name, this);
        if (Commus != null)
            Commus.CollectionChanged -= Commus_CollectionChanged;        
        BelongSubCategorys.Foreach(category =>
        {
            category.Remove(this);
        });
    }
    public virtual void StartSimulator()
    {
        IsSimulator = true;
    }
    public virtual void StopSimulator()
    {
        IsSimulator = false;
    }
    /// <summary>
    /// The move and rotate helpers all pass the view a (pivot, target position, angle in radians,
    /// step) tuple; a null position means no translation and a null angle means no rotation. Angles
    /// are given in degrees and converted, e.g. 90 becomes about 1.5708.
    /// </summary>
    public void AnimateMove(Point center, Point pos, double delta)
    {
        View.AnimateMove((center, pos, null, delta));
    }
    public void AnimateRotate(Point center, double angle, double delta)
    {
        View.AnimateMove((center, null, angle.AngleToRadian(), delta));
    }
    public void AnimateMoveRotate(Point center, Point pos, double angle, double delta)
    {
        View.AnimateMove((center, pos, angle.AngleToRadian(), delta));
    }
    /// <summary>
    /// Overloads without a center use the view's key point as the pivot.
    /// </summary>
    public void AnimateMove(Point pos, double delta)
    {
        View.AnimateMove((View.KeyPoint, pos, null, delta));
    }
    public void AnimateRotate(double angle, double delta)
    {
        View.AnimateMove((View.KeyPoint, null, angle.AngleToRadian(), delta));
    }
    public void AnimateMoveRotate(Point pos, double angle, double delta)
    {
        View.AnimateMove((View.KeyPoint, pos, angle.AngleToRadian(), delta));
    }
    /// <summary>
    /// 安全执行一个方法，出现任何错误都不会使软件崩溃
    /// </summary>
    public void SafeRun(Action func, bool printException = false)
    {
        // Every exception is swallowed; it is written to the trace only when printException is
        // true, and whatever the action did before failing is not rolled back.
        try
        {
            func();
        }
        catch (Exception e)
        {
            if (printException)
                Tools.trace(e.Message + "\r\n" + e.StackTrace);
        }
    }

    #region 编辑器
    /*编辑器*/
    public static Dictionary<string, Type> AllItemTypes { get; set; } = GetAllItemTypes();
    /// <summary>
    /// Static initializers run in textual order: the type map first, then this collection named
    /// after the declaring type, Item, and then PropertyDetail, which needs PropertyShow already
    /// built.
    /// </summary>
    public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection((MethodBase.GetCurrentMethod().DeclaringType).Name);
    public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(Item.PropertyShow);
    /// <summary>
    /// Scans the executing assembly once for public top-level classes whose namespace is exactly
    /// BradeZo.Items, keyed by simple name; Deserialize relies on this map to turn a saved "Type"
    /// string back into a class.
    /// </summary>
    public static Dictionary<string, Type> GetAllItemTypes()
    {
        Dictionary<string, Type> dic = new();
        var query = (from t in Assembly.GetExecutingAssembly().GetTypes()
                     where t.IsClass && t.IsPublic && t.Namespace == "BradeZo.Items"
                     select t).ToList();
        foreach (Type t in query)
        {
            dic.Add(t.Name, t);
        }
        return dic;
    }
    public static Type GetTypeFromName(string typeName)
    {
        // Unknown names return null instead of throwing; Deserialize then fails inside its try
        // block and returns null.
        if (AllItemTypes.ContainsKey(typeName))
            return AllItemTypes[typeName];
        return null;
    }
    /*序列化*/
    public virtual string ShowText { get; } = "";
    public virtual SafeListObserverable<ICommuMedia> Commus { get; set; } = new();
    /// <summary>
    /// The short form carries only the ID, unlike the full table-driven Serialize.
    /// </summary>
    public virtual JObject SimpleSerialize()
    {
        JObject node = new JObject();
        node.Add(new JProperty("ID", ID));
        return node;
    }
    public override string ToString()
    {
        // Yields text such as "ID: <guid>, Agv" for an instance of the Agv class.
        return string.Format("ID: {0}, {1}", ID, GetType().Name);
    }
    public virtual JObject Serialize()
    {      
        JObject node = new JObject();
        var type = GetType();
        // The lookup is made on the runtime type, so the save table used is the one that type
        // exposes; when none is found, the result is an empty JSON object.
        PropertyInfo prop = type.GetProperty("PropertySave", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (prop != null)
        {
            SavePropertyDetailCollection coll = prop.GetValue(null) as SavePropertyDetailCollection;
            IEnumerable<KeyValuePair<string, SavePropertyDetail>> entries = coll?.Map;
            // If the item has a Child with its own save table, the child's entries are appended
            // after the parent's, and a key present in both keeps the parent's entry: parent keys
            // {ID, A} plus child keys {A, B} give {ID, A, B}.
            PropertyInfo propchild = type.GetProperty("Child", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (propchild != null)
            {
                var item = this as IItem;
                var child = propchild.GetValue(item);
                if (child != null)
                {
                    PropertyInfo propchild_ = child.GetType().GetProperty("PropertySave", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (propchild_ != null)
                    {
                        SavePropertyDetailCollection coll_ = propchild_.GetValue(null) as SavePropertyDetailCollection;
                        if (coll_ != null && coll_.Map.Count != 0)
                            entries = coll.Map.Concat(coll_.Map.Where(x => !coll.Map.ContainsKey(x.Key)));
                    }
                }
            }
            if (coll != null)
            {
                // "Type" is written first so Deserialize can pick the class before it reads any
                // other key.
                node.Add("Type", type.Name);
                foreach (var prop_ in entries)
                {
                    var pd = prop_.Value;
                    object value = null;
                    if (pd.DetailType == DetailTypeEnum.PInfo)
                    {
                        // Properties declared on a type implementing IBlankChild are read from the
                        // Blank's Child rather than from this item.
                        var prop_info = pd.PropertyInfo;
                        // A blank with no child skips its child's rows.
                        if(prop_info.DeclaringType.GetInterface("IBlankChild") != null)
                        {
                            if ((this as Blank).Child == null)
                                continue;
                            value = prop_info.GetValue((this as Blank).Child, null);
                        }
                        else
                            value = prop_info.GetValue(this);
                    }
                    else if (pd.DetailType == DetailTypeEnum.GInfo)
                    {
                        // Global properties are read through their own accessor, with this item as
                        // the owner.
                        IGlobalProperty prop_info = pd.GPropertyInfo;
                        value = prop_info.GetValue(this);
                    }
                        
                    // The inverse converter turns the live value into its stored form before
                    // string conversion, e.g. a device monitor into its name, or null into an
                    // empty string.
                    if (pd.ValueInvertConverter != null)
                        value = pd.ValueInvertConverter(this, value);
                    var value_string = CoreHelper.convertToString(value);
                    // Each value is stored as a string under the detail's key name, whatever its
                    // original type.
                    node.Add(new JProperty(pd.Keyname, value_string));
                }
            }
        }
        return node;
    }
    /// <summary>
    /// Hook called at the end of Deserialize with the leftover JSON; the base returns itself
    /// unchanged.
    /// </summary>
    public virtual IItem DeserializeItem(object obj, JObject jobj)
    {
        return this;
    }
    /// <summary>
    /// Reverse of Serialize: for each saved detail whose key exists in jobj, parses the string to
    /// ValueConverterType if given, else to the property's type, applies ValueConverter and sets
    /// the result on the item or on the Blank's child. Consumed PInfo keys are always removed from
    /// jobj; GInfo keys are removed only when canRemoveGInfo is true, so after the first pass they
    /// remain for Reparse. Keys absent from jobj leave the property at its constructed value.
    /// </summary>
    public static void DeserializeEntity(Type type, JObject jobj, IItem item, bool canRemoveGInfo = false)
    {
        PropertyInfo prop = type.GetProperty("PropertySave", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (prop != null)
        {
            // Only a static table is read here; GetValue(null) is called with no instance.
            if (prop.GetValue(null) is SavePropertyDetailCollection coll)
            {
                foreach (var prop_ in coll.Map)
                {
                    var pd = prop_.Value;
                    if (pd.DetailType == DetailTypeEnum.PInfo)
                    {
                        var prop_info = pd.PropertyInfo;
                        if (jobj[pd.Keyname] != null)
                        {
                            object value = CoreHelper.fromString(jobj[pd.Keyname].ToString(),
                                pd.ValueConverterType == null ? prop_info.PropertyType : pd.ValueConverterType,item);
                            if (pd.ValueConverter != null)
                                value = pd.ValueConverter(item, value);
                            if (prop_info.DeclaringType.GetInterface("IBlankChild") != null)
                                prop_info.SetValue((item as Blank).Child, value);
                            else
                                prop_info.SetValue(item, value);
                            // Removing consumed keys leaves jobj holding only what this pass did
                            // not handle, which Deserialize keeps as UnparsedJObj.
                            jobj.Remove(pd.Keyname);
                        }
                    }                        
                    else if (pd.DetailType == DetailTypeEnum.GInfo)
                    {
                        IGlobalProperty prop_info = pd.GPropertyInfo;
                        if (jobj[pd.Keyname] != null)
                        {
                            object value = CoreHelper.fromString(jobj[pd.Keyname].ToString(),
                                pd.ValueConverterType == null ? prop_info.Type : pd.ValueConverterType,item);
                            if (pd.ValueConverter != null)
                            {
                                value = pd.ValueConverter(item, value);
                            }
                            prop_info.SetValue(item, value);
                            if(canRemoveGInfo)
                                jobj.Remove(pd.Keyname);
                        }
                    }
                }
                // The child's table is applied after the parent's; a PInfo key the parent already
                // handled has been removed and is not applied twice, while a GInfo key left in
                // place can be set again here.
                PropertyInfo propchild = type.GetProperty("Child", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (propchild != null)
                {
                    var child = propchild.GetValue(item);
                    if (child != null)
                    {
                        PropertyInfo propchild_ = child.GetType().GetProperty("PropertySave", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (propchild_ != null)
                        {
                            SavePropertyDetailCollection coll_ = propchild_.GetValue(null) as SavePropertyDetailCollection;
                            if (coll_ != null && coll_.Map.Count != 0)
                            {
                                foreach (var prop_ in coll_.Map)
                                {
                                    var pd = prop_.Value;
                                    if (pd.DetailType == DetailTypeEnum.PInfo)
                                    {
                                        var prop_info = pd.PropertyInfo;
                                        if (jobj[pd.Keyname] != null)
                                        {
                                            object value = CoreHelper.fromString(jobj[pd.Keyname].ToString(),
                                                pd.ValueConverterType == null ? prop_info.PropertyType : pd.ValueConverterType,item);
                                            if (pd.ValueConverter != null)
                                                value = pd.ValueConverter(item, value);
                                            if (prop_info.DeclaringType.GetInterface("IBlankChild") != null)
                                                prop_info.SetValue((item as Blank).Child, value);
                                            else
                                                prop_info.SetValue(item, value);
                                            jobj.Remove(pd.Keyname);
                                        }
                                    }
                                    else if (pd.DetailType == DetailTypeEnum.GInfo)
                                    {
                                        IGlobalProperty prop_info = pd.GPropertyInfo;
                                        if (jobj[pd.Keyname] != null)
                                        {
                                            object value = CoreHelper.fromString(jobj[pd.Keyname].ToString(),
                                                pd.ValueConverterType == null ? prop_info.Type : pd.ValueConverterType,item);
                                            if (pd.ValueConverter != null)
                                            {
                                                value = pd.ValueConverter(item, value);
                                            }
                                            prop_info.SetValue(item, value);
                                            if (canRemoveGInfo)
                                                jobj.Remove(pd.Keyname);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
    }
    public JToken UnparsedJObj { get; set; }
    /// <summary>
    /// Applies the leftover JSON a second time, now also removing GInfo keys as they are consumed;
    /// nothing happens when no keys were left over.
    /// </summary>
    public void Reparse()
    {
        if (UnparsedJObj != null && UnparsedJObj.HasValues)
        {
            DeserializeEntity(GetType(), UnparsedJObj as JObject, this, true);
        }            
    }
    /// <summary>
    /// Reads and removes "Type", creates that class with its parameterless constructor, fills it
    /// from the save table, keeps a copy of the remaining keys as UnparsedJObj, then lets the
    /// subclass read the rest through DeserializeItem. Any failure inside the try block, including
    /// an unknown type name, yields null rather than a partly built item.
    /// </summary>
    public static IItem Deserialize(JObject jobj)
    {
        string type = jobj["Type"].ToString();
        jobj.Remove("Type");
        var t = GetTypeFromName(type);
        Item item = null;
        try
        {
            item = Activator.CreateInstance(t) as Item;
            DeserializeEntity(t, jobj, item);
            if(item!=null)
                item.UnparsedJObj = jobj.DeepClone();
            item.DeserializeItem(null, jobj);
        }
        catch
        {
            return null;
        }
        return item;
    }
    public static SavePropertyDetailCollection PropertySave { get; set; }
    public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; }
    /// <summary>
    /// Builds the save table: comm-owner entries first, then Item's own. The key names are the JSON
    /// names, so renaming one means saved files no longer load that value.
    /// </summary>
    public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
    {
        ICommuOwner.addSavePropertyDetail(collection);
        var pd = collection.PropertyAdd<Item, Guid>(c => c.ID, "ID", SavePropertyDetail.SerializeModeEnum.FileSystem);
        pd = collection.PropertyAdd<Item, bool>(c => c.NotUseVirtualSim, "不使用虚拟仿真", SavePropertyDetail.SerializeModeEnum.FileSystem);
        pd = collection.PropertyAdd<Item, IDeviceMonitor>(c => c.DeviceMonitor, "设备监视", SavePropertyDetail.SerializeModeEnum.FileSystem);
        // The monitor is stored by name, so the saved text is parsed as a string and resolved in
        // the converter.
        pd.ValueConverterType = typeof(string);
        pd.ValueConverter += (item, val) =>
        {
            // Any monitor entity already bound to this item is removed first; the name is then
            // matched either directly or through CoreHelper.Map. A match gets a new entity created
            // for this item, while no match returns null and leaves the item without one.
            if (item is Item i && i.DeviceMonitor != null) DeviceMonitorCollection.Instance.RemoveEntity(i.DeviceMonitor.Name, i);
            var result = DeviceMonitorCollection.Instance.DeviceMonitors.Where(x => x.Name == val as string || x.Name == CoreHelper.Map(val as string)).FirstOrDefault();
            if (result != null)
                DeviceMonitorHelper.CreateEntityFactory(result, item);
            return result;
        };
        pd.ValueInvertConverter += (item, val) =>
        {
            if (val == null) return "";
            return (val as IDeviceMonitor).Name;
        };
        pd = collection.PropertyAdd<Item, string>(c => c.DotInfoName, "参考圆点", SavePropertyDetail.SerializeModeEnum.FileSystem);
        pd = collection.PropertyAdd<Item, bool>(c => c.EnableAreaLocksInGlobal, CoreHelper.Map("启用干涉区域"), SavePropertyDetail.SerializeModeEnum.FileSystem);
        pd = collection.PropertyAdd<Item, bool>(c => c.OnlyCollisionWithRotate, "OnlyCollisionWithRotate", SavePropertyDetail.SerializeModeEnum.FileSystem);
        pd = collection.PropertyAdd<Item, GPropertyInMapInfo>(c => c.GPropertyInMapInfo, "GPropertyInMapInfo", SavePropertyDetail.SerializeModeEnum.FileSystem);
        return collection.Map;
    }

    /// <summary>
    /// Builds the editor table shown in the property grid: the comm-owner rows first, then Item's
    /// rows under a "通用" title.
    /// </summary>
    public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
    {
        ICommuOwner.addPropertyDetail(collection);
        PropertyDetail pd = collection.PropertyAdd(CoreHelper.Map("通用"));
        pd.SetControlType(PropertyCtrlEnum.Title);
        pd = collection.PropertyAdd<Item, bool>(c => c.NotUseVirtualSim, CoreHelper.Map("不使用虚拟仿真"));
        pd.SetControlType(PropertyCtrlEnum.CheckBox);

        pd = collection.PropertyAdd<Item, IDeviceMonitor>(c => c.DeviceMonitor, CoreHelper.Map("设备监视"));
        pd.SetControlType(PropertyCtrlEnum.ComboBox);
        pd.ComboBoxValueType = ComboBoxValueTypeEnum.String;
        pd.ComboListBindingAction = (item, pd) =>
        {
            if (pd == null) return;
            // Lists only template monitors, not per-item entities, with an empty first entry so
            // the user can choose none.
            var result = DeviceMonitorCollection.Instance.DeviceMonitors.Where(x=>x is not DeviceMonitorEntity).Select(x => x.Name).ToList();
            result.Insert(0, "");
            pd.ComboList = result;
        };
        // Finds the slot of the entity already bound to this item; only when such an entity exists
        // and the chosen name matches a monitor is a new entity created from that monitor and
        // swapped into the same slot. Inserting at the index and then removing index+1 keeps the
        // list order: with the old entity at 3, the new one goes to 3 and the old one, pushed to
        // 4, is removed and disposed. Otherwise the list is untouched and the match, or null, is
        // returned.
        pd.ValueConverter += (item, val) =>
        {
            int index = -1;
            DeviceMonitor deviceMonitor = null;
            if (item is Item i && i.DeviceMonitor != null)
            {
                for (int n = 0; n < DeviceMonitorCollection.Instance.DeviceMonitors.Count; n++)
                {
                    if (DeviceMonitorCollection.Instance.DeviceMonitors[n] is DeviceMonitorEntity entity)
                    {
                        if ((entity.Name == i.DeviceMonitor.Name || CoreHelper.Map(entity.Name) == i.DeviceMonitor.Name) && entity.Object == item)
                        {
                            index = n;
                            deviceMonitor = DeviceMonitorCollection.Instance.DeviceMonitors[n];
                            break;
                        }
                    }
                }
            }
            var result = DeviceMonitorCollection.Instance.DeviceMonitors.Where(x => x.Name == val as string || x.Name == CoreHelper.Map(val as string)).FirstOrDefault();
            if (result != null && index != -1)
            {
                // For an AGV the property is set at once, before the new entity is created.
                if(item is Agv agv)
                    agv.DeviceMonitor = result;
                var newmonitor = result.Create(item);
                newmonitor.Object = item;
                newmonitor.Parent = result.Parent;
                DeviceMonitorCollection.Instance.DeviceMonitors.Insert(index, newmonitor);
                DeviceMonitorCollection.Instance.DeviceMonitors.RemoveAt(index + 1);
                deviceMonitor.Dispose();
            }
            return result;
        };
        pd.ValueInvertConverter += (item, val) =>
        {
            if (val == null) return "";
            return (val as IDeviceMonitor).Name;
        };
        pd = collection.PropertyAdd<Item, string>(c => c.DotInfoName, CoreHelper.Map("参考圆点"));
        pd.SetControlType(PropertyCtrlEnum.ComboBox);
        pd.ComboBoxValueType = ComboBoxValueTypeEnum.String;
        // Offers every dot name from the collection; the current value is neither filtered nor
        // moved to the front.
        pd.ComboListBindingAction = (item, pd) =>
        {
            if (pd == null) return;
            if (item == null) return;
            var defaultValue = (item as Item)?.DotInfoName;
            var dots = DotInfoCollection.Instance.Dots.Select(x => x.Name).ToList();

            pd.ComboList = dots;
        };
        // The grid shows the position in world units relative to the item's reference dot, while
        // the item itself holds pixel coordinates through its view.
        pd = collection.PropertyAdd<Item, Point>(c => c.Coordinate, CoreHelper.Map("M世界坐标参考圆点"));
        pd.SetControlType(PropertyCtrlEnum.TextBox);
        // The entered point is converted to pixels and then out of the dot's frame, and rounded to
        // three decimals, e.g. 12.34567 becomes 12.346.
        pd.ValueConverter += (item, val) =>
        {
            var i = item as Item;
            var pt = (Point)val;
            var pt2 = DotInfoHelper.ConvertFromDotCoordinate(i.Dot, API.ToPixelPoint(pt));
            return new Point(Math.Round(pt2.X, 3), Math.Round(pt2.Y, 3));
        };
        // For display the stored point is expressed in the dot's frame and then in world units,
        // also rounded to three decimals.
        pd.ValueInvertConverter += (item, val) =>
        {
            var pt = (Point)val;
            var i = item as Item;
            var pt2 = API.ToWorldPoint(DotInfoHelper.ConvertToDotCoordinate(i.Dot, pt));
            return new Point(Math.Round(pt2.X, 3), Math.Round(pt2.Y, 3));
        };
        pd = collection.PropertyAdd<Item, bool>(c => c.EnableAreaLocksInGlobal, CoreHelper.Map("启用干涉区域"));
        // Toggling this flag recomputes the view's area locks at once; a null owner is ignored,
        // and View must exist.
        pd.ValueChanged += (PropertyDetail d, object obj, object oldval, object val) =>
        {
            if (obj == null) return;
            Item item = obj as Item;
            item.View.CalcAreaLocks();
        };

        pd = collection.PropertyAdd<Item, bool>(c => c.OnlyCollisionWithRotate, CoreHelper.Map("干涉仅作用于旋转"));
        pd.SetControlType(PropertyCtrlEnum.CheckBox);
        // Same recomputation as for the global area-lock flag, so a change to rotation-only
        // collision takes effect immediately.
        pd.ValueChanged += (PropertyDetail d, object obj, object oldval, object val) =>
        {
            if (obj == null) return;
            Item item = obj as Item;
            item.View.CalcAreaLocks();
        };
        return collection.Map;
    }
    
    #endregion
    #endregion
}
