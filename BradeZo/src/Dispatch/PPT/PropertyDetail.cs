/*
 * Describes one editable property for a property panel: its label, key, control kind, value
 * limits, combo entries, callbacks and visibility rules. Each instance is bound either to a
 * reflected PropertyInfo or to an IGlobalProperty, and PropertyType resolves the value type from
 * whichever one is set. Both constructors register the instance in a caller-supplied dictionary
 * under the type name joined to the key, so a later detail with the same key replaces the earlier
 * one. RelationAdd builds RelationShow rules that tie this detail to another item by name, and
 * processControlShown tests a current value against one such rule.
 */
using BradeZo.Modules.Property;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization.Metadata;

namespace BradeZo.Dispatch.PPT
{
    public class PropertyDetail
    {
        /// <summary>
        /// Starts as None; SetControlType or the ControlType setter picks the control that edits
        /// the value.
        /// </summary>
        PropertyCtrlEnum controlType = PropertyCtrlEnum.None;
        ComboBoxValueTypeEnum comboBoxValueType = ComboBoxValueTypeEnum.Index;

        string tooltip = "";
        string keyname = "";
        string name = "";
        string typeName = "";
        double double_max = -100000;
        double double_min = 100000;
        bool isReadonly = false;
        bool refreshByValueChanged = false;
        public bool ShowShowInMapBtn { get; set; } = false;
        bool useReadOnlyTmp = false;
        bool readonlyTmp = false;
        /// <summary>
        /// Both scales default to 1, and this class only stores them without applying them itself.
        /// </summary>
        double numberInputScale = 1;
        double numberOutputScale = 1;


        public string HelperURL { get; set; } = "";

        /// <summary>
        /// 根据本对象的值，控制自身或其他对象的可见性
        /// </summary>
        List<RelationShow> enableControlList = new List<RelationShow>();
        /// <summary>
        /// Static list of combo entries, kept separate from the comboBoxDynamic delegate below.
        /// </summary>
        List<string> comboList = new List<string>();

        bool title_visibleChildren = true;
        bool control_visible = true;

        List<string> statusLEDLabelList = new List<string>();

        string buttonName = "";
        PropertyTypeEnum type = PropertyTypeEnum.System;
        WorkSystemModeEnum workMode = WorkSystemModeEnum.AllMode;
        ValueCheckTypeEnum valueCheckType = ValueCheckTypeEnum.NormalString;
        /// <summary>
        /// Receives an object and this detail; this class stores it but does not invoke it.
        /// </summary>
        Action<object, PropertyDetail> buttonFunc = null;
        /// <summary>
        /// 获取实际使用时的下拉框值
        /// </summary>
        Func<PropertyDetail, List<string>> comboBoxDynamic = null;

        /// <summary>
        /// Binds the detail to a reflected property. The map key is typeName followed directly by
        /// keyname with no separator, so "Pump" and "Speed" give "PumpSpeed"; a null map skips
        /// registration entirely.
        /// </summary>
        public PropertyDetail(Dictionary<string, PropertyDetail> _map, PropertyInfo info, string _typeName, string _keyname, string _name, bool _readonly = false)
        {
            keyname = _keyname;
            name = _name;
            isReadonly = _readonly;
            typeName = _typeName;
            PropertyInfo = info;
            // A new key is simply added; an existing key is removed and re-added with this
            // instance, so the most recently constructed detail owns the key.
            if (_map != null && !_map.ContainsKey(_typeName + keyname))
                _map.Add(_typeName + keyname, this);
            else if (_map?.ContainsKey(_typeName + keyname) == true)
            {
                _map.Remove(_typeName + keyname);
                _map.Add(_typeName + keyname, this);
            }
        }

        /// <summary>
        /// Binds the detail to a global property instead, leaving PropertyInfo null so PropertyType
        /// falls back to gproperty.Type.
        /// </summary>
        public PropertyDetail(Dictionary<string, PropertyDetail> _map, DetailTypeEnum detailType, IGlobalProperty gproperty,
            string _typeName, string _keyname, string _name, bool _readonly = false)
        {
            // Always GInfo; the detailType argument is not read.
            this.DetailType = DetailTypeEnum.GInfo;

            keyname = _keyname;
            name = _name;
            isReadonly = _readonly;
            typeName = _typeName;
            GPropertyInfo = gproperty;
            if (_map != null && !_map.ContainsKey(_typeName + keyname))
                _map.Add(_typeName + keyname, this);
            else if (_map?.ContainsKey(_typeName + keyname) == true)
            {
                _map.Remove(_typeName + keyname);
                _map.Add(_typeName + keyname, this);
            }
        }

        /// <summary>
        /// 当前项的可见性是否满足
        /// </summary>
        public static bool processControlShown(RelationShow show, object value)
        {
            // Boolean rules match only a bool value equal to BooleanFlag, so a boolean rule given
            // an int or an enum returns false.
            if (show.RelationShowMode == RelationShow.RelationShowModeEnum.boolean)
            {
                if (value is bool b)
                {
                    if (show.BooleanFlag == b)
                    {
                        return true;
                    }
                }
            }
            else if (show.RelationShowMode == RelationShow.RelationShowModeEnum.index)
            {
                // Index rules accept a boxed int equal to Index.
                if (value is int b)
                {
                    if (show.Index == b)
                    {
                        return true;
                    }
                }
                // Enums compare by their integer value after unboxing to int, so an enum member
                // whose value is 2 matches Index 2.
                if (value.GetType().IsEnum)
                {
                    if (show.Index == (int)value)
                        return true;
                }
            }
            // Any other mode or value type falls through to false.
            return false;
        }
        /// <summary>
        /// Same effect as setting ControlType.
        /// </summary>
        public void SetControlType(PropertyCtrlEnum type) { this.controlType = type; }
        /// <summary>
        /// Callback taking this detail plus three objects; this class only stores it.
        /// </summary>
        public Action<PropertyDetail, object, object, object> ValueChanged { get; set; } = null;
        public Func<object, object, object> ValueConverter { get; set; } = null;
        public Func<object, object, object> ValueInvertConverter { get; set; } = null;
        public Func<object, bool> VisibilityCheck { get; set; } = null;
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
        public List<string> ComboList
        {
            get => comboList;
            set => comboList = value;
        }
        /// <summary>
        /// 下拉框内容仅当值发生改变时刷新
        /// </summary>
        public Action<object, PropertyDetail> ComboListBindingAction { get; set; }
        public string ButtonName { get => buttonName; set => buttonName = value; }
        public WorkSystemModeEnum WorkMode { get => workMode; set => workMode = value; }
        public ValueCheckTypeEnum ValueCheckType { get => valueCheckType; set => valueCheckType = value; }


        /// <summary>
        /// Prefers the reflected property's type; when PropertyInfo is null it uses
        /// GPropertyInfo.Type, and it yields null if both are null.
        /// </summary>
        public Type PropertyType => (PropertyInfo==null) ?GPropertyInfo?.Type:PropertyInfo?.PropertyType;
        public IGlobalProperty GPropertyInfo { get; set; }

        public PropertyInfo PropertyInfo { get; set; }
        public double NumberInputScale { get => numberInputScale; set => numberInputScale = value; }
        public double NumberOutputScale { get => numberOutputScale; set => numberOutputScale = value; }

        public ComboBoxValueTypeEnum ComboBoxValueType
        {
            get => comboBoxValueType; set => comboBoxValueType = value;
        }
        public Action<object, EditableItemType> ListSelectionChanged { get; set; } = null;
        /// <summary>
        /// The getter returns the stored delegate without calling it; a caller invokes it with a
        /// detail to get the current combo entries.
        /// </summary>
        public Func<PropertyDetail, List<string>> ComboBoxDynamic
        {
            get
            {
                return comboBoxDynamic;
            }
            set => comboBoxDynamic = value;
        }
        public Action<object, PropertyDetail> ButtonFunc { get => buttonFunc; set => buttonFunc = value; }
        public PropertyCtrlEnum ControlType { get => controlType; set => controlType = value; }
        /// <summary>
        /// LedArray枚举项表达
        /// </summary>
        public List<string> StatusLEDLabelList
        {
            get => statusLEDLabelList; set => statusLEDLabelList = value;
        }

        /// <summary>
        /// 子项是否一开始展开或折叠，当且仅当类型是Title时才有效
        /// </summary>
        public bool Title_visibleChildren { get => title_visibleChildren; set => title_visibleChildren = value; }
        /// <summary>
        /// Rules added by the RelationAdd overloads are appended here in call order.
        /// </summary>
        public List<RelationShow> EnableControlList { get => enableControlList; set => enableControlList = value; }
        public bool Control_visible { get => control_visible; set => control_visible = value; }
        public bool RefreshByValueChanged { get => refreshByValueChanged; set => refreshByValueChanged = value; }
        public PropertyTypeEnum Type { get => type; set => type = value; }
        /// <summary>
        /// Stays PInfo unless the global-property constructor ran, which sets GInfo.
        /// </summary>
        public DetailTypeEnum DetailType { get; set; } = DetailTypeEnum.PInfo;

        /// <summary>
        /// Creates a boolean-mode rule that relates the named item to this detail through flag.
        /// </summary>
        public void RelationAdd(bool flag, string str)
        {
            EnableControlList.Add(new RelationShow(flag, str, this));
        }
        /// <summary>
        /// Creates an index-mode rule; which overload runs is chosen at compile time by the type of
        /// flag.
        /// </summary>
        public void RelationAdd(int flag, string str)
        {
            EnableControlList.Add(new RelationShow(flag, str, this));
        }
        /// <summary>
        /// Takes the related item's name from a member-access lambda, so x =&gt; x.Speed yields
        /// "Speed"; a null expression adds nothing.
        /// </summary>
        public void RelationAdd<T, TValue>(int flag, Expression<Func<T, TValue>> memberAccess)
        {
            if (memberAccess == null || memberAccess.Body == null) return;
            // The cast requires the lambda body to be a direct member access; any other body
            // throws InvalidCastException.
            var memberExpression = (MemberExpression)memberAccess.Body;
            EnableControlList.Add(new RelationShow(flag, memberExpression.Member.Name, this));
        }
        public void RelationAdd<T, TValue>(bool flag, Expression<Func<T, TValue>> memberAccess)
        {
            if (memberAccess == null || memberAccess.Body == null) return;
            var memberExpression = (MemberExpression)memberAccess.Body;
            EnableControlList.Add(new RelationShow(flag, memberExpression.Member.Name, this));
        }

        public enum DetailTypeEnum
        {
            PInfo, GInfo
        }
        public enum ComboBoxValueTypeEnum
        {
            Index, String
        }
        public enum PropertyCtrlEnum
        {
            None, Button, CheckBox, ComboBox, TextBox, Title, Verify
            , MultiComboBox, Slider, LedArray, ColorPicker, Chart, ListRecord, EditorListRecord
            // A value that is read and written as text; scripts name the text box this way.
            , ReadAndWrite = TextBox
        }


        public enum PropertyTypeEnum
        {
            System, UserDefine
        }

        public enum ValueCheckTypeEnum
        {
            NormalString,//无特定结构的一般字符串
            ColorString,
            Number,
            Integer,
            IPAddr,
            IPPort,
        }

        public enum WorkSystemModeEnum
        {
            AllMode, EditMode, OnlyEditShowMode, OnlyRunShowMode
            // Scripts name the run-time modes (viewer, simulation) this way.
            , Viewer = OnlyRunShowMode, ViewerAndSimulation = OnlyRunShowMode
        }
        /// <summary>
        /// Links its owning detail to another item named by RelationItem, holding either a bool
        /// flag or an int index; the constructor used decides RelationShowMode.
        /// </summary>
        public class RelationShow
        {
            public enum RelationShowModeEnum
            {
                boolean, index
            }
            PropertyDetail belong = null;
            /// <summary>
            /// These defaults only matter for the mode that was not chosen, since each constructor
            /// sets the field its own mode uses.
            /// </summary>
            bool booleanFlag = true;
            int index = 0;
            string relationItem = "";
            RelationShowModeEnum relationShowMode = RelationShowModeEnum.boolean;

            public RelationShow(bool _booleanFlag, string _relationItem, PropertyDetail belong)
            {
                booleanFlag = _booleanFlag;
                relationItem = _relationItem;
                this.belong = belong;
                this.relationShowMode = RelationShowModeEnum.boolean;
            }
            public RelationShow(int _index, string _relationItem, PropertyDetail belong)
            {
                index = _index;
                relationItem = _relationItem;
                this.belong = belong;
                this.relationShowMode = RelationShowModeEnum.index;
            }
            public bool BooleanFlag { get => booleanFlag; set => booleanFlag = value; }
            public int Index { get => index; set => index = value; }
            public string RelationItem { get => relationItem; set => relationItem = value; }
            public RelationShowModeEnum RelationShowMode { get => relationShowMode; set => relationShowMode = value; }
            /// <summary>
            /// RelationAdd sets this to the detail that created the rule.
            /// </summary>
            public PropertyDetail Belong { get => belong; set => belong = value; }
        }
    }

}
