/*
 * Builds and holds descriptors of values that are serialized to the file system, a database or
 * both, as chosen by SerializeModeEnum. SavePropertyDetailCollection owns a dictionary of
 * SavePropertyDetail keyed by type name joined to key, plus the list of reflected properties
 * already bound. The PropertyAdd extension methods create a detail, which registers itself in the
 * collection's map through its constructor, and then set its save mode; Combine merges another
 * collection into this one. Each SavePropertyDetail points either to a reflected PropertyInfo or
 * to an IGlobalProperty and carries scaling, save type and display settings.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Modules.Property;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BradeZo.Dispatch.PPT
{
    public static class SavePropertyDetailHelper
    {
        /// <summary>
        /// 可以增加可序列化在本地的值
        /// </summary>
        /// <param name="_keyname">用于保存时存储的名称，保存在文件系统的sys.config中或数据库的SYS_VALUE_AUX表中</param>
        /// <param name="workMode">保存模式</param>
        public static SavePropertyDetail PropertyAdd<T, TValue>(this SavePropertyDetailCollection show, System.Linq.Expressions.Expression<System.Func<T, TValue>> memberAccess, string _keyname, SavePropertyDetail.SerializeModeEnum workMode = SavePropertyDetail.SerializeModeEnum.FileSystem)
        {
            // A null expression returns null and registers nothing.
            if (memberAccess == null || memberAccess.Body == null) return null;
            PropertyInfo pf = null;
            // The cast requires a member-access body such as x => x.Speed; any other body throws
            // InvalidCastException.
            MemberExpression memberExpression = (MemberExpression)memberAccess.Body;

            PropertyInfo info = memberExpression.Member as PropertyInfo;
            // A property is bound only once per collection: if it is already in Properties, or the
            // member is not a property, pf stays null and the new detail gets no PropertyInfo.
            if (info != null && !show.Properties.Contains(info))
            {
                pf = info;
                show.Properties.Add(info); }
            // The member name is passed as the key and _keyname as the name, so the map key is
            // TypeName plus the member name ("Pump" and Speed give "PumpSpeed"); if that key
            // already exists, the earlier entry is kept and the new detail is still returned.
            var detail = new SavePropertyDetail(show.Map, pf, show.TypeName, memberExpression.Member.Name, _keyname);
            detail.WorkMode = workMode;
            return detail;

        }

        /// <summary>
        /// 可以增加可序列化在本地的属性，此属性可以肯定只是保存在数据库中的一普通属性，不依赖于任何类型对象
        /// </summary>
        /// <param name="show"></param>
        /// <param name="_keyname">此属性的名称</param>
        /// <param name="workMode">保存模式</param>
        public static SavePropertyDetail PropertyAdd(this SavePropertyDetailCollection show, string _keyname, SavePropertyDetail.SerializeModeEnum workMode = SavePropertyDetail.SerializeModeEnum.FileSystem)
        {
            // Key and name are both _keyname and no PropertyInfo is attached, so PropertyType is
            // null unless GPropertyInfo is set later.
            var detail = new SavePropertyDetail(show.Map, null, show.TypeName, _keyname, _keyname);
            detail.WorkMode = workMode;
            
            return detail;
        }
    }
    /// <summary>
    /// Groups save descriptors under one type name, which serves as the map key prefix.
    /// </summary>
    public class SavePropertyDetailCollection
    {
        string typeName = "";
        /// <summary>
        /// Filled by the SavePropertyDetail constructors that receive this dictionary.
        /// </summary>
        System.Collections.Generic.Dictionary<string, SavePropertyDetail> map = new System.Collections.Generic.Dictionary<string, SavePropertyDetail>();
        /// <summary>
        /// Reflected properties already bound by PropertyAdd, checked so that one property is not
        /// bound twice.
        /// </summary>
        System.Collections.Generic.List<System.Reflection.PropertyInfo> properties = new System.Collections.Generic.List<System.Reflection.PropertyInfo>();

        public SavePropertyDetailCollection(string typeName)
        {
            this.typeName = typeName;
        }
        public string TypeName { get => typeName; set => typeName = value; }
        public System.Collections.Generic.Dictionary<string, SavePropertyDetail> Map { get => map; set => map = value; }
        public System.Collections.Generic.List<PropertyInfo> Properties { get => properties; set => properties = value; }
        /// <summary>
        /// 整合另一分组，原分组加入新分组中，可能是父分组设置保存分组、使用分组设置合并
        /// </summary>
        public void Combine(SavePropertyDetailCollection other)
        {
            // A null argument leaves this collection unchanged.
            if (other == null) return;
            foreach (var kv in other.Map)
            {
                // Keys already present win, and the other collection's entry for the same key is
                // dropped.
                if (!Map.ContainsKey(kv.Key))
                    Map.Add(kv.Key, kv.Value);
            }
            // Only the first property of other is tested: if it is absent here, all of other's
            // properties are appended. When other has no properties, FirstOrDefault gives null,
            // which is normally not found, and AddRange adds nothing.
            if (this.Properties.IndexOf(other.Properties
                .FirstOrDefault()) == -1)
                this.Properties.AddRange(other.Properties);
        }
    }
    public class SavePropertyDetail
    {
        public enum ValueSaveTypeEnum
        {
            NoChange, Integer, Double, String
        }
        public enum SerializeModeEnum
        {
            FileSystem,DB,All
        }
        /// <summary>
        /// NoChange by default; SetSaveType and the SaveType setter write this same field.
        /// </summary>
        ValueSaveTypeEnum saveType = ValueSaveTypeEnum.NoChange;

        string tooltip = "";
        string keyname = "";
        string name = "";
        string typeName = "";
        double double_max = -100000;
        double double_min = 100000;
        bool isReadonly = false;
        bool refreshByValueChanged = false;

        bool useReadOnlyTmp = false;
        bool readonlyTmp = false;
        double numberInputScale = 1;
        double numberOutputScale = 1;
        System.Collections.Generic.List<string> comboList = new System.Collections.Generic.List<string>();

        bool title_visibleChildren = true;
        bool control_visible = true;

        System.Collections.Generic.List<string> statusLEDLabelList = new System.Collections.Generic.List<string>();
        SavePropertyDetail.SerializeModeEnum workMode = SavePropertyDetail.SerializeModeEnum.FileSystem;
        /// <summary>
        /// Stays PInfo unless the global-property constructor ran.
        /// </summary>
        public BradeZo.Dispatch.PPT.PropertyDetail.DetailTypeEnum DetailType { get; set; } = BradeZo.Dispatch.PPT.PropertyDetail.DetailTypeEnum.PInfo;
        /// <summary>
        /// Registers only when the key is free; on a duplicate key the earlier detail stays in the
        /// map and this instance is left unregistered.
        /// </summary>
        public SavePropertyDetail(System.Collections.Generic.Dictionary<string, SavePropertyDetail> _map, System.Reflection.PropertyInfo info, string _typeName, string _keyname, string _name, bool _readonly = false)
        {
            keyname = _keyname;
            name = _name;
            isReadonly = _readonly;
            typeName = _typeName;
            PropertyInfo = info;
            if (_map != null && !_map.ContainsKey(_typeName + keyname))
                _map.Add(_typeName + keyname, this);
        }
        /// <summary>
        /// 此属性的值对应到全局属性
        /// </summary>
        /// <param name="detailType">对应到全局属性中的小类型（分为StgInfo、CommInfo、PattInfo）</param>
        /// <param name="gproperty">对应到全局属性中的类型</param>
        /// <param name="_typeName">连接进入PropertyControl时的key值</param>
        /// <param name="_keyname">显示出来的key值</param>
        public SavePropertyDetail(System.Collections.Generic.Dictionary<string, SavePropertyDetail> _map, BradeZo.Dispatch.PPT.PropertyDetail.DetailTypeEnum detailType, IGlobalProperty gproperty,
            string _typeName, string _keyname, string _name, bool _readonly = false)
        {
            // Always GInfo; the detailType argument is not read.
            this.DetailType = BradeZo.Dispatch.PPT.PropertyDetail.DetailTypeEnum.GInfo;

            keyname = _keyname;
            name = _name;
            isReadonly = _readonly;
            typeName = _typeName;
            GPropertyInfo = gproperty;
            // Unlike the reflected-property constructor, this one replaces a duplicate key, so the
            // newest global-property detail owns it.
            if (_map != null && !_map.ContainsKey(_typeName + keyname))
                _map.Add(_typeName + keyname, this);
            else if (_map?.ContainsKey(_typeName + keyname) == true)
            {
                _map.Remove(_typeName + keyname);
                _map.Add(_typeName + keyname, this);
            }
        }
        public System.Type ValueConverterType { get; set; }
        public System.Func<object, object, object> ValueConverter { get; set; } = null;
        public System.Func<object, object, object> ValueInvertConverter { get; set; } = null;
        /// <summary>
        /// 默认保存为字符串时，根据属性的结果保存
        /// </summary>
        public void SetSaveType(ValueSaveTypeEnum type = ValueSaveTypeEnum.NoChange)
        {
            this.saveType = type;
        }
        public string ToolTip
        {
            get => tooltip; set => tooltip = value;
        }
        public string Keyname
        {
            get => keyname; set => keyname = value;
        }
        public string Name
        {
            get => name; set => name = value;
        }
        public string TypeName
        {
            get => typeName; set => typeName = value;
        }
        public double Double_max
        {
            get => double_max; set => double_max = value;
        }
        public double Double_min
        {
            get => double_min; set => double_min = value;
        }
        public bool IsReadonly
        {
            get => isReadonly; set => isReadonly = value;
        }
        /// <summary>
        /// 在运行时使用的只读状态，与IsReadonly异同：对于一开始是只读的控件，会在运行时会处理状态，变为可编辑状态
        /// </summary>
        public bool UseReadOnlyTmp { get => useReadOnlyTmp; set => useReadOnlyTmp = value; }
        public bool ReadonlyTmp { get => readonlyTmp; set => readonlyTmp = value; }
        /// <summary>
        /// 下拉框保存的值是对应的文字而非索引
        /// </summary>
        public System.Collections.Generic.List<string> ComboList
        {
            get => comboList;
            set => comboList = value;
        }
        /// <summary>
        /// 下拉框内容绑定一个额外的文字，纯规范，并不会处理用
        /// </summary>
        public System.Action<SavePropertyDetail> ComboListBindingAction { get; set; }
        /// <summary>
        /// 保存模式
        /// </summary>
        public SavePropertyDetail.SerializeModeEnum WorkMode { get => workMode; set => workMode = value; }

        /// <summary>
        /// 属性的类型
        /// </summary>
        public System.Type PropertyType => (PropertyInfo == null) ? GPropertyInfo?.Type : PropertyInfo?.PropertyType;
        /// <summary>
        /// 父类属性
        /// </summary>
        public System.Reflection.PropertyInfo PropertyInfo { get; set; }
        /// <summary>
        /// 属性类型是GInfo
        /// </summary>
        public IGlobalProperty GPropertyInfo { get; set; }
        /// <summary>
        /// 加载时，数字按此比率缩放，用于保存在本地时小数放大，防止映射到数据库产生精度损失
        /// </summary>
        public double NumberInputScale { get => numberInputScale; set => numberInputScale = value; }
        public double NumberOutputScale { get => numberOutputScale; set => numberOutputScale = value; }

        public ValueSaveTypeEnum SaveType { get => saveType; set => saveType = value; }
        /// <summary>
        /// LedArray枚举项表达
        /// </summary>
        public System.Collections.Generic.List<string> StatusLEDLabelList
        {
            get => statusLEDLabelList; set => statusLEDLabelList = value;
        }

        /// <summary>
        /// 子项是否一开始展开或折叠，当且仅当类型是Title时才有效
        /// </summary>
        public bool Title_visibleChildren { get => title_visibleChildren; set => title_visibleChildren = value; }
        public bool Control_visible { get => control_visible; set => control_visible = value; }
        public bool RefreshByValueChanged { get => refreshByValueChanged; set => refreshByValueChanged = value; }
    }
}
