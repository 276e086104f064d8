/*
 * Shows and edits the properties of the canvas selection as a stack of editor rows, one control
 * per property. With nothing selected it shows the static Global settings instead. A selection
 * change restarts a timer, and its tick rebuilds the rows. Each selected type supplies a static
 * PropertyShow collection, merged with its Child's when there is one; with several types, only
 * rows whose names every type shares are kept. Each row is found by key in pptDic, so change
 * notifications from the shown object refresh just the named rows. SetNewValue writes edited
 * values to every selected object and hands old/new pairs to undo, while RefreshShown hides or
 * shows rows whose visibility depends on other rows' values.
 */
using AvalonDock.Layout;
using BradeZo.Model;
using BradeZo.Dispatch.PPT;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Property;
using BradeZo.Modules.UndoRedo;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;
using static BradeZo.Dispatch.PPT.PropertyDetail;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 实现对画典中所选项参数的修改与查看
    /// 参数选项
    /// </summary>
    public partial class PropertyMonitor : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses whether Selection returns the view list or the model list of the canvas
        /// selection; SetPropertyShowModel switches between them.
        /// </summary>
        public enum PropertyShowMode : int
        {
            View,
            Model
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The optional parameter is filled with the caller's name by CallerMemberName; the
        /// ShowView and ShowModel setters pass nameof explicitly, which gives the same string.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Read on every rebuild; ShowView is checked first, so if both flags were true the view
        /// list wins, and with both false the empty list makes the panel show the global settings.
        /// </summary>
        public List<Object> Selection
        {
            get
            {
                if(ShowView)
                    return Global.Canvas.ItemSelecttion.ToViewList;
                else if(ShowModel)
                    return Global.Canvas.ItemSelecttion.ToModelList;
                else 
                    return new List<Object>();
            }
        }
        /// <summary>
        /// Debounces selection changes: each change calls Start, and the tick stops the timer
        /// before rebuilding, so a burst of changes leads to one rebuild.
        /// </summary>
        private DispatcherTimer ItemChangedTimer = new DispatcherTimer();
        /// <summary>
        /// Debounces change notifications from the shown object; it is only started by
        /// Notify_PropertyChanged and stops itself on tick.
        /// </summary>
        private DispatcherTimer PropertyChangedTimer = new DispatcherTimer();

        /// <summary>
        /// Defaults to true so a new panel shows the view side of the selection.
        /// </summary>
        private bool showView=true;
        public bool ShowView
        {
            get => this.showView;
            set
            {
                this.showView=value;
                OnPropertyChanged(nameof(ShowView));
            }
        }

        private bool showModel=false;
        public bool ShowModel
        {
            get => this.showModel;
            set
            {
                this.showModel= value;
                OnPropertyChanged(nameof(ShowModel));
            }
        }

        /// <summary>
        /// Sets both flags as a pair so only one side is active, then rebuilds at once instead of
        /// waiting for the timer; any other mode value leaves the flags alone but still rebuilds.
        /// </summary>
        public void SetPropertyShowModel(PropertyShowMode mode)
        {
            if(mode==PropertyShowMode.View)
            {
                this.ShowView= true;
                this.ShowModel= false;
            }
            else if(mode==PropertyShowMode.Model)
            {
                this.ShowView=false;
                this.ShowModel=true;
            }
            // Called directly with null arguments; Timer_Tick does not use sender or e.
            Timer_Tick(null, null);
        }

        /// <summary>
        /// The object whose values the rows read and whose PropertyChanged event is subscribed; it
        /// is replaced on each rebuild, after the old subscription is removed.
        /// </summary>
        object ShowingThing = null;
        Type ShowingType = null;

        /// <summary>
        /// Snapshot of Selection taken at each rebuild; SetNewValue writes to every element of it,
        /// and when it is empty writes go to Global.Instance.
        /// </summary>
        public List<Object> SelecttedItems { set; get; } = new List<object>();
        /// <summary>
        /// Each lock object guards one shared collection: pptDic, pptBaseDic and
        /// PropertyChangedList respectively.
        /// </summary>
        private readonly object lockPptDic = new object();
        private readonly object lockPptBaseDic = new object();

        private readonly object lockPropertyChanged = new object();

        /// <summary>
        /// 选择属性变化处理
        /// </summary>
        List<string> PropertyChangedList = new List<string>();

        /// <summary>
        /// Static instances shared by every panel.
        /// </summary>
        static public BooleanToBorderBrushConverter BooleanToBorderBrushConverter { get; set; } = new BooleanToBorderBrushConverter();
        static public BooleanToBackgroundBrushConverter BooleanToBackgroundBrushConverter { get; set; } = new BooleanToBackgroundBrushConverter();
        /// <summary>
        /// PPT点击数据
        /// </summary>
        IPPTBase selecttedPPT = null;

        /// <summary>
        /// Row lookup keyed by property name, or by the detail's Keyname for rows without a
        /// PropertyInfo; Dictionary.Add throws if two rows in one rebuild share a key.
        /// </summary>
        Dictionary<string, IPPTBase> pptDic = new Dictionary<string, IPPTBase>();
        /// <summary>
        /// Every created row in creation order; RefreshShown scans it to collect visibility
        /// relations.
        /// </summary>
        List<IPPTBase> pptBaseDic = new List<IPPTBase>();
        /// <summary>
        /// Built once when the class is initialized; a control type absent from this map makes
        /// getPPTTypeFromEnum return null, and no row is created for it.
        /// </summary>
        public static Dictionary<BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum, Type> pptTypeEnumToType= getPPTTypeEnumToType();
        /// <summary>
        /// 初始化
        /// </summary>
        public PropertyMonitor()
        {
            InitializeComponent();

            // Subscribes to the shared canvas selection; UserControl_Unloaded removes the handler.
            Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;

            ItemChangedTimer.Interval = new TimeSpan(200);
            ItemChangedTimer.IsEnabled = false;
            ItemChangedTimer.Stop();
            ItemChangedTimer.Tick += Timer_Tick;
            // Starting the timer here gives a first build after construction, so the panel shows
            // content without waiting for a selection change.
            ItemChangedTimer.Start();

            // Configured but left stopped; Notify_PropertyChanged starts it.
            PropertyChangedTimer.Interval = new TimeSpan(200);
            PropertyChangedTimer.IsEnabled = false;
            PropertyChangedTimer.Stop();
            PropertyChangedTimer.Tick += PropertyChangedTimer_Tick;
        }

        /// <summary>
        /// 签入属性变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSelecttion_SelectionChanged(object sender, ItemSelecttion.SelectionChangedEventArgs e)
        {
            // Restarting on each change postpones the rebuild until changes stop arriving for one
            // interval.
            ItemChangedTimer.Start();
        }

        /// <summary>
        /// 响应选中对象变化事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">触发事件</param>
        private void Timer_Tick(object sender,EventArgs e)
        {
            // Stopped first so the tick runs once per burst rather than repeating.
            ItemChangedTimer.Stop();
            lock (lockPptDic)
            {
                pptDic.Clear();
            }
            lock (lockPptBaseDic)
            {
                pptBaseDic.Clear();
            }
            // Each child is cast to IPPTBase and RemoveSelf is called on it before the collection
            // is cleared, so every child of StackList must be a row control.
            foreach (var item in Models)
            {
                IPPTBase ippt = item as IPPTBase;
                ippt.RemoveSelf();
            }
            Models.Clear();
            // maxItemsCount and mxkl describe the most numerous selected type; mxkl.Key is one
            // instance of it and later fixes ShowingType.
            int maxItemsCount = 0;
            KeyValuePair<object, int> mxkl = new KeyValuePair<object, int>();
            Dictionary<Type, PropertyDetailCollection> pptCombine = new Dictionary<Type, PropertyDetailCollection>();
            // ToList copies the selection, so later changes to the canvas selection do not alter
            // SelecttedItems until the next rebuild.
            SelecttedItems = Selection.Cast<Object>().ToList();
            if (SelecttedItems==null || SelecttedItems.Count == 0)
            {
                mxkl = new KeyValuePair<object, int>(Global.Instance, 1);
                maxItemsCount = 1;
                var type = typeof(Global);
                // PropertyShow is read with GetValue(null), so it must be a static property; an
                // instance property would make GetValue throw.
                PropertyInfo info1 = type.GetProperty("PropertyShow", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (info1 != null)
                {
                    var v = info1.GetValue(null) as PropertyDetailCollection;
                    pptCombine.Add(type, v);
                }
            }
            else
            {
                // Groups by runtime type; counts maps the first item of each group to the group's
                // size. Example: three lines and two texts give counts {firstLine: 3, firstText:
                // 2}.
                var types = SelecttedItems.GroupBy(x => x.GetType());
                Dictionary<Type, List<Object>> typesDic = new Dictionary<Type, List<object>>();
                Dictionary<object, int> counts = new Dictionary<object, int>();
                foreach (var k in types)
                {
                    var v = k.ToList();
                    if (v.Count == 0)
                    {
                        continue;
                    }
                    typesDic.Add(k.Key, v);
                    counts.Add(v[0], v.Count);
                }
                
                // With the example counts, maxItemsCount is 3 and mxkl is the first line; on a
                // tie, First picks the group enumerated first.
                maxItemsCount = counts.Max(x => x.Value);
                // mxkl为包含参数最多的那类，作以下备选项
                mxkl = counts.Where(x => x.Value == maxItemsCount).First();
                // 每行类型相同的所有属性
                foreach (var k in typesDic)
                {
                    Type type = k.Key;
                    // A type without a static PropertyShow gets no entry in pptCombine, which
                    // leaves it out of the row intersection below.
                    PropertyInfo info1 = type.GetProperty("PropertyShow", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (info1 != null)
                    {
                        var v = info1.GetValue(null) as PropertyDetailCollection;
                        pptCombine.Add(type, v);
                    }
                    // Child is read from the first item of the group only, so the child's rows
                    // come from that one item's child type.
                    PropertyInfo info2 = type.GetProperty("Child", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (info2 != null)
                    {
                        object dm = k.Value.FirstOrDefault();
                        var d = info2.GetValue(dm);
                        // 如果在blank
                        if (d!=null)
                        {
                            var type0 = d.GetType();
                            PropertyInfo info3 = type0.GetProperty("PropertyShow", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                            if (info3 != null)
                            {
                                var childPropertyShow = info3.GetValue(null) as PropertyDetailCollection;
                                // The child's rows go into a copy, so the type's shared
                                // PropertyShow keeps only its own.
                                var merged = new PropertyDetailCollection(pptCombine[type].TypeName);
                                merged.Combine(pptCombine[type]);
                                merged.Combine(childPropertyShow);
                                pptCombine[type] = merged;
                            }
                        }
                    }
                }
            }
            // pdList receives the rows to display; pdlist1 gathers every row of every type before
            // intersecting.
            List<PropertyDetail> pdList = new List<PropertyDetail>();
            // 进行属性筛选
            List<PropertyDetail> pdlist1 = new List<PropertyDetail>();
           
            if (pptCombine != null && pptCombine.Count > 0)
            {
                if (pptCombine.Count > 1)
                {
                    // Multiple types: all rows are pooled, then grouped by Name.
                    foreach (var dic in pptCombine)
                    {
                        foreach (var kp in dic.Value.Map)
                            pdlist1.Add(kp.Value);
                    }
                    if (pdlist1.Count > 0)
                    {
                        var fg = pdlist1.GroupBy(x => x.Name).ToDictionary(x => x.Key, x => x.ToList());
                        foreach (var db in fg)
                        {
                            // A name is kept only when it occurs once per type. Example: type A
                            // has X and Y, type B has Y and Z; Y appears twice, matching the two
                            // types, so only Y is shown, using A's detail as the first one pooled.
                            if (db.Value.Count == pptCombine.Count)
                                pdList.Add(db.Value[0]);
                        }
                    }
                }
                else
                {
                    // A single type shows all of its rows in Map order.
                    var mejk = pptCombine[pptCombine.Keys.First()];
                    foreach (var it in mejk.Map)
                    {
                        var pd = it.Value;
                        pdList.Add(pd);
                    }
                }
            }
            // mxkl.Key is set on both branches above, so this returns whenever no rows survive;
            // the panel is then left empty because Models was already cleared.
            if (pdList.Count == 0 && mxkl.Key!=null)
                return;
            // Detaches from the previously shown object so its notifications no longer refresh the
            // new rows.
            if (ShowingThing != null && ShowingThing is INotifyPropertyChanged pi)
            {
                pi.PropertyChanged -= Notify_PropertyChanged;
            }

            // The shown object is the first selected item whose type name matches the type of the
            // first row, so the values displayed come from one representative item.
            if (SelecttedItems.Count > 0 && pdList.Count > 0)
                ShowingThing = SelecttedItems.Where(x => x.GetType().Name == pdList[0].TypeName).First();
            else
                ShowingThing = mxkl.Key;
            // Taken from mxkl, the most numerous type, which can differ from the type of
            // ShowingThing.
            ShowingType = mxkl.Key.GetType();
            if (ShowingThing is INotifyPropertyChanged pit)
            {
                pit.PropertyChanged += Notify_PropertyChanged;
            }
            // Without read permission no property rows are built; createVerify runs its own check.
            if (Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Read))
            {
                foreach (var it in pdList)
                {
                    // Rows backed by an IGlobalProperty go through createPPTGP; all others use the
                    // reflected PropertyInfo.
                    if (it.DetailType == PropertyDetail.DetailTypeEnum.GInfo)
                        createPPTGP(ShowingThing, it, it.GPropertyInfo);
                    else
                        createPPT(ShowingThing, it, it.PropertyInfo);
                }
            }

            // Added after the property rows, so the verify control sits at the bottom of the
            // stack.
            createVerify(ShowingThing);

            // Row visibility depends on other rows' current values, so it is computed only after
            // every row exists.
            this.RefreshShown();

            // Each title row has TitleVisibleProcess called on it only after RefreshShown has set
            // every dependent row's visibility.
            foreach (var ed in Models)
            {
                if(ed is PPTTitle ppt)
                    ppt.TitleVisibleProcess();
            }
        }

        /// <summary>
        /// 修改数据后响应的事件
        /// </summary>
        /// <param name="sender">   触发对象     </param>
        /// <param name="e">        触发事件     </param>
        private void Notify_PropertyChanged(object sender,PropertyChangedEventArgs e)
        {
            // Names are collected without duplicates, so several changes to one property in the
            // interval refresh it once.
            lock (lockPropertyChanged)
            {
                if (!this.PropertyChangedList.Contains(e.PropertyName))
                    this.PropertyChangedList.Add(e.PropertyName);
            }
            // Each notification restarts the timer, delaying the refresh until notifications
            // pause.
            this.PropertyChangedTimer.Interval = new TimeSpan(200);
            this.PropertyChangedTimer.Start();
        }
        
        /// <summary>
        /// Each control type maps to exactly one row class; adding a control type requires an entry
        /// here, or its rows are not created.
        /// </summary>
        public static Dictionary<PropertyDetail.PropertyCtrlEnum,Type> getPPTTypeEnumToType()
        {
            Dictionary<PropertyCtrlEnum, Type> dic = new Dictionary<PropertyCtrlEnum, Type>();
            dic.Add(PropertyDetail.PropertyCtrlEnum.Button,             typeof(BradeZo.Dispatch.PPT.PPTButton));
            dic.Add(PropertyDetail.PropertyCtrlEnum.CheckBox,           typeof(BradeZo.Dispatch.PPT.PPTCheckBox));
            dic.Add(PropertyDetail.PropertyCtrlEnum.ComboBox,           typeof(BradeZo.Dispatch.PPT.PPTComboBox));
            dic.Add(PropertyDetail.PropertyCtrlEnum.TextBox,            typeof(BradeZo.Dispatch.PPT.PPTTextBox));
            dic.Add(PropertyDetail.PropertyCtrlEnum.Title,              typeof(BradeZo.Dispatch.PPT.PPTTitle));
            dic.Add(PropertyDetail.PropertyCtrlEnum.Verify,             typeof(BradeZo.Dispatch.PPT.PPTVerify));
            dic.Add(PropertyDetail.PropertyCtrlEnum.MultiComboBox,      typeof(BradeZo.Dispatch.PPT.PPTMultiComboBox));
            dic.Add(PropertyDetail.PropertyCtrlEnum.Slider,             typeof(BradeZo.Dispatch.PPT.PPTSlider));
            dic.Add(PropertyDetail.PropertyCtrlEnum.LedArray,           typeof(BradeZo.Dispatch.PPT.PPTLedArray));
            dic.Add(PropertyDetail.PropertyCtrlEnum.ColorPicker,        typeof(BradeZo.Dispatch.PPT.PPTColorPicker));
            dic.Add(PropertyDetail.PropertyCtrlEnum.ListRecord,         typeof(BradeZo.Dispatch.PPT.PPTListRecord));
            dic.Add(PropertyDetail.PropertyCtrlEnum.EditorListRecord,   typeof(BradeZo.Dispatch.PPT.PPTEditorListRecord));
            return dic;
        }

        /// <summary>
        /// Returns null rather than throwing for unmapped values.
        /// </summary>
        public static Type getPPTTypeFromEnum(PropertyDetail.PropertyCtrlEnum _enum)
        {
            if (pptTypeEnumToType.ContainsKey(_enum))
                return pptTypeEnumToType[_enum];
            else
                return null;
        }

        /// <summary>
        /// Passing null for both detail and info makes createPPT build the verify row.
        /// </summary>
        public void createVerify(object item)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Read))
                return;
            createPPT(item, null, null);
        }

        /// <summary>
        /// Builds one row: picks a control type, decides whether the current value equals the
        /// cached default, applies work-mode rules, then creates the control, adds it to Models and
        /// registers it in pptDic and pptBaseDic.
        /// </summary>
        public void createPPT(object item, PropertyDetail detail, PropertyInfo info)
        {
            // A null VisibilityCheck, or a null detail, does not hide the row; only an explicit
            // false does.
            if (detail?.VisibilityCheck?.Invoke(item)==false) return;        // 根据工控屏类型筛选工具箱属性
            // Button is the fallback when inference below matches none of the handled value types.
            PropertyDetail.PropertyCtrlEnum enumType = PropertyDetail.PropertyCtrlEnum.Button;
            String txtInfo = "";
            bool Defaultvalue = false;                                      // PropertyDetail映射中的属性值是否等于默认值
            // No detail and no property: this is the verify row, labelled "Verify".
            if (info == null && detail == null)
            {
                txtInfo = "Verify";
                enumType = PropertyDetail.PropertyCtrlEnum.Verify;
            }
            else if (info == null)
            {
                // A detail without a PropertyInfo uses its configured control type and an empty
                // label.
                enumType = detail.ControlType;
            }
            else
            {
                txtInfo = info.Name;
                // A PropertyInfo without a detail produces no row.
                if (detail == null)
                    return;
                object value = null;
                // Properties declared on a type that implements IBlankChild are read from the
                // Blank's Child, so the item must then be an Items.Blank; a blank with no child skips them.
                if(info.DeclaringType.GetInterface("IBlankChild")!=null)
                {
                    if ((item as Items.Blank).Child == null)
                        return;
                    value = info.GetValue((item as Items.Blank).Child);
                }
                else
                    value = info.GetValue(item);
                try
                {
                    // The default is looked up by detail name, property name and item type name;
                    // any exception here, including from Equals, marks the value as default.
                    var defaultCache = Global.PropertiesDefaultsCache.Instance.Get(detail.Name, info.Name, item.GetType().Name);
                    // The conditional binds last, so this reads (hasDefault || value != null) ?
                    // Equals : true. Example: default 0 and value 0 gives true; no default and
                    // value 5 gives null ?? false, so false; no default and a null value gives
                    // true.
                    if ((defaultCache != null && defaultCache.DefaultValue != null) || value != null ? defaultCache?.DefaultValue?.Equals(value) ?? false : true)
                        Defaultvalue = true;
                    // An empty string with no recorded default also counts as default.
                    if (value is string str && string.IsNullOrEmpty(str) && defaultCache?.DefaultValue == null)
                        Defaultvalue = true;
                }
                catch (Exception)
                {
                    Defaultvalue = true;
                }

                // The inverse converter runs after the default comparison, so that check uses the
                // stored value while control inference below sees the converted one.
                if (detail.ValueInvertConverter != null)
                {
                    value = detail.ValueInvertConverter(item, value);
                }

                // Inference is written back to detail.ControlType, so later rebuilds for the same
                // detail skip it.
                if (detail.ControlType == PropertyCtrlEnum.None)
                {
                    // Point and Rect are edited as text.
                    if (value is string || value is Point || value is Rect)
                    {
                        enumType = PropertyDetail.PropertyCtrlEnum.TextBox;
                        detail.ControlType = enumType;
                    }
                    else if (value is bool)
                    {
                        enumType = PropertyDetail.PropertyCtrlEnum.CheckBox;
                        detail.ControlType = enumType;
                    }
                    else if (value is double || value is int || value is UInt32 || value is short || value is long || value is UInt64 || value is UInt16 || value is Enum)
                    {
                        // Numbers and enums default to a text box, becoming a combo box when the
                        // detail supplies ComboList entries.
                        enumType = PropertyDetail.PropertyCtrlEnum.TextBox;
                        detail.ControlType = enumType;
                        if (detail != null && detail.ComboList.Count != 0)
                        {
                            enumType = PropertyDetail.PropertyCtrlEnum.ComboBox;
                            detail.ControlType = enumType;
                        }
                    }
                }
                else
                    enumType = detail.ControlType;
                // A non-empty ButtonName forces a button regardless of the inferred type.
                if (detail!=null && detail.ButtonName!="")
                {
                    enumType = PropertyDetail.PropertyCtrlEnum.Button;
                    detail.ControlType = enumType;
                }
            }   // else
            if (detail != null)
            {
                // The temporary read-only flags live on the shared detail, so they are reset on
                // every build before the mode rules decide them.
                detail.UseReadOnlyTmp = false;
                detail.ReadonlyTmp = false;
                // 强制进入编辑模式是否编辑才可编辑属性
                if (detail.WorkMode == WorkSystemModeEnum.EditMode)
                {
                    // In EditMode the row is shown read-only while not editing.
                    if (!Global.Instance.Editing)
                    {
                        detail.UseReadOnlyTmp = true;
                        detail.ReadonlyTmp = true;
                    }
                }
                else if (detail.WorkMode == WorkSystemModeEnum.OnlyEditShowMode)
                {
                    // OnlyEditShowMode rows are omitted outside editing; OnlyRunShowMode rows
                    // below are omitted while editing.
                    if (!Global.Instance.Editing)
                        return;
                }
                else if (detail.WorkMode == WorkSystemModeEnum.OnlyRunShowMode)
                {
                    if (Global.Instance.Editing)
                        return;
                }
            }
            /// 严格设定中属性类型
            if (detail != null && detail.ControlType != 0)
                enumType = detail.ControlType;
            // A control type set on the detail, other than 0, overrides what was computed above.
            Type t = getPPTTypeFromEnum(enumType);

            if (t != null)
            {
                // A text box needs a PropertyInfo to read and write, so detail-only text rows are
                // skipped.
                if (info == null && enumType == PropertyDetail.PropertyCtrlEnum.TextBox)
                    return;
                IPPTBase ipptb = null;

                // The three common row types are constructed directly; the rest go through
                // Activator, which needs a public parameterless constructor.
                if (t == typeof(BradeZo.Dispatch.PPT.PPTTitle))
                    ipptb = new BradeZo.Dispatch.PPT.PPTTitle();
                else if (t == typeof(BradeZo.Dispatch.PPT.PPTTextBox))
                    ipptb = new BradeZo.Dispatch.PPT.PPTTextBox();
                else if (t == typeof(BradeZo.Dispatch.PPT.PPTCheckBox))
                    ipptb = new BradeZo.Dispatch.PPT.PPTCheckBox();
                else
                    ipptb = Activator.CreateInstance(t) as IPPTBase;
                if (ipptb != null)
                {
                    // Adding to Models places the row in the panel; rows appear in creation order.
                    Models.Add(ipptb as UserControl);
                    ipptb.IsDefaultValue = Defaultvalue;
                    if (info != null)
                    {
                        // Keyed by property name so change notifications, which carry that name,
                        // find the row.
                        lock (lockPptDic)
                        {
                            this.pptDic.Add(info.Name, ipptb);
                        }
                    }
                    else
                    {
                        if(detail != null)
                            this.pptDic.Add(detail.Keyname, ipptb);
                    }
                }
                if (ipptb != null)
                {
                    // TextInfo, ItemOrDataModel and Info are assigned before setDetail is called.
                    ipptb.TextInfo = txtInfo;
                    ipptb.ItemOrDataModel = item;
                    ipptb.Info = info;
                    lock (lockPptBaseDic)
                    {
                        this.pptBaseDic.Add(ipptb);
                    }
                }
                if (detail != null)
                    ipptb.setDetail(detail);
            }
        }

        /// <summary>
        /// Same flow as createPPT for properties exposed through IGlobalProperty, with an
        /// additional per-row show-in-map flag.
        /// </summary>
        public void createPPTGP(object item, PropertyDetail detail, IGlobalProperty info)
        {
            // Unlike createPPT, this method checks read permission itself.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Read))
                return;
            if (detail?.VisibilityCheck?.Invoke(item) == false) return;        // 根据工控屏类型筛选工具箱属性
            PropertyDetail.PropertyCtrlEnum enumType = PropertyDetail.PropertyCtrlEnum.Button;
            String txtInfo = "";
            bool Defaultvalue = false;                                      // PropertyDetail映射中的属性值是否等于默认值
            if (info == null && detail == null)
            {
                txtInfo = "Verify";
                enumType = PropertyDetail.PropertyCtrlEnum.Verify;
            }
            else if (info == null)
            {
                enumType = detail.ControlType;
            }
            else
            {
                txtInfo = info.Name;
                if (detail == null)
                    return;
                // The value is read straight from the item; there is no Blank child redirection
                // here.
                object value = info.GetValue(item);
                try
                {
                    var defaultCache = Global.PropertiesDefaultsCache.Instance.Get(detail.Name, info.Name, item.GetType().Name);

                    // Same precedence as in createPPT: a null value with no default counts as
                    // default; otherwise the row is default only when the cached default equals
                    // the value.
                    if ((defaultCache != null && defaultCache.DefaultValue != null) || value != null ? defaultCache?.DefaultValue?.Equals(value) ?? false : true)
                        Defaultvalue = true;
                    if (value is string str && string.IsNullOrEmpty(str) && defaultCache?.DefaultValue == null)
                        Defaultvalue = true;
                }
                catch (Exception)
                {
                    Defaultvalue = true;
                }

                if (detail.ValueInvertConverter != null)
                {
                    value = detail.ValueInvertConverter(item, value);
                }

                if (detail.ControlType == PropertyCtrlEnum.None)
                {
                    if (value is string || value is Point || value is Rect)
                    {
                        enumType = PropertyDetail.PropertyCtrlEnum.TextBox;
                        detail.ControlType = enumType;
                    }
                    else if (value is bool)
                    {
                        enumType = PropertyDetail.PropertyCtrlEnum.CheckBox;
                        detail.ControlType = enumType;
                    }
                    else if (value is double || value is int || value is UInt32 || value is short || value is long || value is UInt64 || value is UInt16 || value is Enum)
                    {
                        enumType = PropertyDetail.PropertyCtrlEnum.TextBox;
                        detail.ControlType = enumType;
                        if (detail != null && detail.ComboList.Count != 0)
                        {
                            enumType = PropertyDetail.PropertyCtrlEnum.ComboBox;
                            detail.ControlType = enumType;
                        }
                    }
                }
                else
                    enumType = detail.ControlType;
                if (detail != null && detail.ButtonName != "")
                {
                    enumType = PropertyDetail.PropertyCtrlEnum.Button;
                    detail.ControlType = enumType;
                }
            }   // else
            if (detail != null)
            {
                detail.UseReadOnlyTmp = false;
                detail.ReadonlyTmp = false;
                // 强制进入编辑模式是否编辑才可编辑属性
                if (detail.WorkMode == WorkSystemModeEnum.EditMode)
                {
                    if (!Global.Instance.Editing)
                    {
                        detail.UseReadOnlyTmp = true;
                        detail.ReadonlyTmp = true;
                    }
                }
                else if (detail.WorkMode == WorkSystemModeEnum.OnlyEditShowMode)
                {
                    if (!Global.Instance.Editing)
                        return;
                }
                else if (detail.WorkMode == WorkSystemModeEnum.OnlyRunShowMode)
                {
                    if (Global.Instance.Editing)
                        return;
                }
            }
            /// 严格设定中属性类型
            if (detail != null && detail.ControlType != 0)
                enumType = detail.ControlType;
            Type t = getPPTTypeFromEnum(enumType);
            // Every non-button row is marked to offer a show-in-map toggle.
            if(enumType!= PropertyDetail.PropertyCtrlEnum.Button)
                detail.ShowShowInMapBtn = true;
            if (t != null)
            {
                if (info == null && enumType == PropertyDetail.PropertyCtrlEnum.TextBox)
                    return;
                // Every row type is created by Activator here.
                IPPTBase ipptb = Activator.CreateInstance(t) as IPPTBase;
                if (ipptb != null)
                {
                    Models.Add(ipptb as UserControl);
                    ipptb.IsDefaultValue = Defaultvalue;
                    if (info != null)
                    {
                        lock (lockPptDic)
                        {
                            this.pptDic.Add(info.Name, ipptb);
                        }
                    }
                    else
                    {
                        if (detail != null)
                            this.pptDic.Add(detail.Keyname, ipptb);
                    }
                }
                if (ipptb != null)
                {
                    ipptb.TextInfo = txtInfo;
                    ipptb.ItemOrDataModel = item;
                    ipptb.GInfo = info;
                    lock (lockPptBaseDic)
                    {
                        this.pptBaseDic.Add(ipptb);
                    }
                }
                if(detail!=null)
                    ipptb.setDetail(detail);

                // The saved flag is looked up by the row label (the property's Name) on whichever
                // of the three holder kinds the item is; a missing entry leaves the control's flag
                // unchanged, and failures are ignored.
                try
                {
                    if(item is ISDrawing d)
                    {
                        var visible = d.GPropertyInMapInfo?.Get(txtInfo);
                        if (visible != null) ipptb.SetShowInMapValue((bool)visible);
                    }
                    else if (item is Items.IItem d1)
                    {
                        var visible = d1.GPropertyInMapInfo?.Get(txtInfo);
                        if (visible != null) ipptb.SetShowInMapValue((bool)visible);
                    }
                    else if(item is Global glb)
                    {
                        var visible = glb.GPropertyInMapInfo?.Get(txtInfo);
                        if (visible != null)  ipptb.SetShowInMapValue((bool)visible);
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// 属性变化列表初始化
        /// </summary>
        /// <param name="sender">   属性对象    </param>
        /// <param name="e">        触发对象    </param>
        private void PropertyChangedTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the flush runs once per burst.
            PropertyChangedTimer.Stop();
            lock (lockPropertyChanged)
            {
                // Names without a matching row in pptDic are skipped; the list is cleared
                // afterwards so each name is refreshed once.
                foreach (var kp in this.PropertyChangedList)
                {
                    lock (lockPptDic)
                    {
                        if (pptDic.ContainsKey(kp))
                        {
                            var v = pptDic[kp];
                            v.refreshValue();
                        }
                    }
                }
                this.PropertyChangedList.Clear();
            }
        }

        /// <summary>
        /// Closing is delegated to the canvas.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.ConfigAreaClose();
        }

        /// <summary>
        /// The row controls are the children of StackList, so clearing or adding here changes what
        /// the panel shows.
        /// </summary>
        public UIElementCollection Models
        {
            get => StackList.Children;
        }


        /// <summary>
        /// Only rows whose detail is UserDefine take part in selection; clicking one marks it,
        /// unmarks every other row and remembers it in selecttedPPT.
        /// </summary>
        public void ItemMouseDown(IPPTBase ppt)
        {
            if(ppt.Detail!=null && ppt.Detail.Type == PropertyDetail.PropertyTypeEnum.UserDefine)
            {
                foreach (var item in Models)
                {
                    var it = item as IPPTBase;
                    if (ppt == it)
                    {
                        it.IsSelectted = true;
                        this.selecttedPPT = it;
                    }
                    else
                        it.IsSelectted = false;
                }
            }
        }
        /// <summary>
        /// Needs modify permission. For each editable row it updates the default flag and
        /// show-in-map flags, then writes changed values to each selected object, or to
        /// Global.Instance when nothing is selected, and passes all old/new pairs to undo as one
        /// batch.
        /// </summary>
        public void SetNewValue()
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Modify))
                return;

            // Collects one (target, property, old, new) entry per object written, for the undo
            // record.
            List<(object drawing, PropertyInfo info, object oldValue, object newValue)> propertyChanged = new List<(object, PropertyInfo, object, object)>();
            bool manualFlag = false;

            foreach (var item in Models)
            {
                // Title, verify and button rows carry no value to write.
                if (item is PPTTitle || item is PPTVerify || item is PPTButton)
                    continue;
                var uc = item as UserControl;
                if(!(uc is IPPTBase i))
                {
                    continue;
                }
                object value = i.getPPTValue();
                object ov = i.getOldValue();
                // Reset for each row; the default check repeats the one done at creation, now
                // against the edited value.
                manualFlag = false;
                try
                {
                    // The default-cache key uses whichever of Info or GInfo the row has; with
                    // neither, there is no default and the flag depends only on the value.
                    var defaultCache = i.Info != null ? Global.PropertiesDefaultsCache.Instance.Get(i.Detail.Name, i.Info?.Name, i.ItemOrDataModel.GetType().Name)
                        : i.GInfo != null ? Global.PropertiesDefaultsCache.Instance.Get(i.Detail.Name, i.GInfo?.Name, i.ItemOrDataModel.GetType().Name)
                        : null;

                    if ((defaultCache != null && defaultCache.DefaultValue != null) || value != null ? defaultCache?.DefaultValue?.Equals(value) ?? false : true)
                        manualFlag = true;
                    if (value is string str && string.IsNullOrEmpty(str) && defaultCache?.DefaultValue == null)
                        manualFlag = true;
                }
                catch (Exception)
                {
                    manualFlag = true;
                }

                i.IsDefaultValue = manualFlag;

                try
                {
                    // The toggle state is copied to every selected object, keyed by the detail's
                    // Name; exceptions are ignored.
                    if (i.Detail.ShowShowInMapBtn)
                    {
                        bool isShow = i.GetShowInMapValue();
                        if(SelecttedItems.Count>0)
                        {
                            foreach (var ell in SelecttedItems)
                            {
                                if (ell is ISDrawing drawing)
                                    drawing.GPropertyInMapInfo?.Set(i.Detail.Name, isShow);
                                else if (ell is Items.IItem IItem)
                                    IItem.GPropertyInMapInfo?.Set(i.Detail.Name, isShow);
                                else if (ell is Global glb)
                                    glb.GPropertyInMapInfo?.Set(i.Detail.Name, isShow);
                            }
                        }
                    }
                }
                catch { }

                // Rows the user did not touch are not written.
                if (!i.ManualChanged)
                {
                    continue;
                }
                // The flag is cleared before the null and equality checks, so a touched row whose
                // value turns out unchanged is not retried next time.
                i.ManualChanged = false;
                if (value==null)
                {
                    continue;
                }
                // Points within 0.01 of the old value, and equal rects, count as unchanged.
                if (value is Point newp && ov is Point oldp && GeometryHelper.PointEquals(newp, oldp, 0.01)) { continue; }
                if (value is Rect newr && ov is Rect oldr && GeometryHelper.RectEquals(newr, oldr)) { continue; }

                object valTemp = null;
                object k = null;
                // Select a Group of Items to setValue
                if (SelecttedItems.Count > 0)
                {
                    // Every selected object gets the same edited value, each converted for that
                    // object.
                    foreach (var nit in SelecttedItems)
                    {
                        if (nit == null) continue;
                        // 如果属性值无变化
                        if (value.Equals(ov)) continue;
                        // if UserControl PPT readOnly means not to set;
                        if (i.IsReadonly)
                            continue;

                        // The converter is applied to both new and old values, so the undo record
                        // holds the values as stored on the object.
                        if (i.Detail.ValueConverter != null)
                            valTemp = i.Detail.ValueConverter(nit, value);
                        else
                            valTemp = value;
                        if (i.Detail.ValueConverter != null)
                            k = i.Detail.ValueConverter(nit, ov);
                        else
                            k = ov;

                        // Recorded before SetValue, so the undo entry lists objects in write
                        // order.
                        propertyChanged.Add((nit, i.Info, k, valTemp));
                        // The ValueChanged callback runs after the write, so it observes the new
                        // value.
                        i.SetValue(nit, valTemp);

                        if (i.Detail.ValueChanged != null)
                            i.Detail.ValueChanged(i.Detail, nit, k, valTemp);
                        // If it is Property Of SDrawing
                        if (nit is ISDrawing drawing)
                        {
                            // Then Calculate new Bound of drawing
                            drawing.CalcBound();
                        }
                    }
                }
                else
                {
                    // With no selection the edit targets the global settings.
                    if (!value.Equals(ov) && !i.IsReadonly)
                    {
                        if (i.Detail.ValueConverter != null)
                            valTemp = i.Detail.ValueConverter(Global.Instance, value);
                        else
                            valTemp = value;
                        if (i.Detail.ValueConverter != null)
                            k = i.Detail.ValueConverter(Global.Instance, ov);
                        else
                            k = ov;

                        propertyChanged.Add((Global.Instance, i.Info, k, valTemp));
                        i.SetValue(Global.Instance, valTemp);
                        if (i.Detail.ValueChanged != null)
                            i.Detail.ValueChanged(i.Detail, Global.Instance, k, valTemp);
                    }
                }   // else
                // The written value becomes the baseline for the next comparison.
                i.OldValue = value;
            }   // foreach
            // Edited values can change which dependent rows are visible, so visibility is
            // recomputed before titles update.
            RefreshShown();
            foreach (var ed in Models)
            {
                if (ed is PPTTitle ppt)
                    ppt.TitleVisibleProcess();
            }

            // Moves focus to the canvas so the edited control leaves edit state.
            Global.Canvas.mainBorder.Focus();
            // Only a non-empty batch creates an undo step.
            if (propertyChanged?.Count>0)
                UnRedo.Instance.PropertyChangedAction(propertyChanged);
        }

        /// <summary>
        /// 根据Property中可以变化的属性决定现在形态下显示属性
        /// </summary>
        public void RefreshShown()
        {
            // Without read permission visibility is left untouched.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Read))
                return;
            // Groups every relation by its target key (RelationItem), pooled across all rows.
            Dictionary<string, List<PropertyDetail.RelationShow>> allRelationShow = new Dictionary<string, List<PropertyDetail.RelationShow>>();
            foreach (var it in pptBaseDic)
            {
                if (it.Detail != null)
                {
                    PropertyDetail pd = it.Detail;
                    foreach (var ke in pd.EnableControlList)
                    {
                        if (!allRelationShow.ContainsKey(ke.RelationItem))
                        {
                            List<PropertyDetail.RelationShow> oel = new List<PropertyDetail.RelationShow>();
                            oel.Add(ke);
                            allRelationShow.Add(ke.RelationItem, oel);
                        }
                        else
                            allRelationShow[ke.RelationItem].Add(ke);
                    }
                }
            }
            // Targets without a row in pptDic are ignored, and rows that no relation targets keep
            // their current visibility.
            foreach (var it in allRelationShow)
            {
                string rpk = it.Key;
                var values = it.Value;
                if (pptDic.ContainsKey(rpk))
                {
                    var ppttmp = pptDic[rpk];
                    if (ppttmp != null)
                    {
                        // Starts hidden; the row becomes visible if any relation whose source row
                        // exists passes processControlShown against that source's current value.
                        // Example: two relations target one row, and only one source value passes,
                        // so the row is shown.
                        bool isVisibility = false;
                        foreach (var kvp in values)
                        {
                            if (kvp.Belong != null)
                            {
                                if (pptDic.ContainsKey(kvp.Belong.Keyname))
                                {
                                    var pptBelong = pptDic[kvp.Belong.Keyname];
                                    var valBelong = pptBelong.getPPTValue();
                                    isVisibility |= PropertyDetail.processControlShown(kvp, valBelong);
                                }
                            }
                        }
                        // Collapsed removes the row from layout, not just from sight.
                        if (isVisibility)
                            (ppttmp as UserControl).Visibility = Visibility.Visible;
                        else
                            (ppttmp as UserControl).Visibility = Visibility.Collapsed;
                        // The result is stored on the detail as well.
                        if(ppttmp.Detail != null)
                        {
                            ppttmp.Detail.Control_visible = isVisibility;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 窗口按下Enter键及向工控机下载数据
        /// </summary>
        /// <param name="sender">   触发对象    </param>
        /// <param name="e">        触发事件    </param>
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown runs before the focused child control handles the key, so Enter
            // commits through the verify row.
            if (e.Key == Key.Enter)
            {
                if (Models.Count > 0)
                {
                    // SetNewValue is called on each verify row in the panel.
                    foreach (UIElement it in Models)
                    {
                        if (it is PPTVerify ppt)
                        {
                            ppt.SetNewValue();
                        }

                    }
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from the shown object and the selection and stops both timers, so no
            // rebuild or refresh runs after unload.
            if (ShowingThing != null && ShowingThing is INotifyPropertyChanged i)
            {
                i.PropertyChanged -= Notify_PropertyChanged;
            }
            Global.Canvas.ItemSelecttion.SelectionChanged -= ItemSelecttion_SelectionChanged;
            this.PropertyChangedTimer.Stop();
            ItemChangedTimer.Stop();
        }

        /// <summary>
        /// Switching modes rebuilds the rows immediately.
        /// </summary>
        private void ModeChangedView_Click(object sender, RoutedEventArgs e)
        {
            this.SetPropertyShowModel(PropertyShowMode.View);
        }
        /// <summary>
        /// Switching modes rebuilds the rows immediately.
        /// </summary>
        private void ModeChangedModel_Click(object sender, RoutedEventArgs e)
        {
            this.SetPropertyShowModel(PropertyShowMode.Model);
        }
    }
}
