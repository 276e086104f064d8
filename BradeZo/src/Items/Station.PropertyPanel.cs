/*
 * Builds the property-editor entries for a station, added after the base Item entries and grouped
 * under header rows for station model, warehouse, simulation, automation and additional
 * properties. Each entry binds one Station member through a lambda, picks a control type and may
 * attach combo lists, converters, change handlers and related entries. A ValueConverter turns what
 * the editor holds into the stored type (a name into a StationType, a name list into ControlArea
 * objects), and a ValueInvertConverter turns it back. Change handlers keep mirror fields in step
 * with the model, such as the marker value string and the area name lists, and redraw the station
 * view. The method returns the collection's accumulated map.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Items.CargoSystem;
using BradeZo.Items.CargoSystem.Windows;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace BradeZo.Items
{
    public partial class Station : Item, IStation, ICargoAreaOwner, IDev, ISimpleSerialize, IItem, ISystemObj, ICommuOwner, System.ComponentModel.INotifyPropertyChanged, IGlobalPropertyOwner, ReparseObject, IRecordChild, IGPropertyShowInMapOwner, IPlacementOwner, ICanRestrictionDevive, ISimulationOwner, INeedAckItem
    {
        /// <summary>
        /// Static and marked new, so it hides Item.addPropertyDetail rather than overriding it, and
        /// a caller must call Station.addPropertyDetail by name to get the station entries.
        /// </summary>
        public static new Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            // The base Item entries are added first, so they come before every station entry added
            // below in the same collection.
            Item.addPropertyDetail(collection);
            // A PropertyAdd call with only a label, set to the Title control type, makes a header
            // row bound to no member; the same pattern opens each later group.
            PropertyDetail pd = collection.PropertyAdd(CoreHelper.Map("站点模型"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            pd = collection.PropertyAdd<Station, bool>(c => c.StaEnable, CoreHelper.Map("站点使能"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd = collection.PropertyAdd<Station, IMarkPoint.MarkPointValueTypeEnum>(c => c.MarkPointValueType, CoreHelper.Map("地标值类型"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboList.Add(CoreHelper.Map("整数类型"));
            pd.ComboList.Add(CoreHelper.Map("字符串类型"));
            // When the marker value type changes, the new type is pushed into MarkPoint first and
            // the existing mirror string is then re-applied under that type. If SetValue returns
            // false, the mirror is replaced by a fresh value from Global.Instance.GetMarkPoint()
            // and that value is applied, so MarkPoint is not left without a value it accepted.
            pd.ValueChanged = (d, obj, oldval, val) =>
            {
                if (obj == null)
                    return;
                Station station = obj as Station;
                // This must run before SetValue below, because the value is checked against the
                // type MarkPoint holds at that moment.
                station.MarkPoint.ValueType = station.MarkPointValueType;
                if(station.MarkPoint.SetValue(station.MarkPointValueMirror) == false)
                {
                    station.MarkPointValueMirror = Global.Instance.GetMarkPoint();
                    station.MarkPoint.SetValue(station.MarkPointValueMirror);
                }
            };

            pd = collection.PropertyAdd<Station, IMarkPoint.MarkPointTypeEnum>(c => c.MarkPointType, CoreHelper.Map("地标类型"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboList.Add(CoreHelper.Map("电子标签RFID"));
            pd.ComboList.Add(CoreHelper.Map("二维码"));
            pd.ComboList.Add(CoreHelper.Map("坐标"));
            pd = collection.PropertyAdd<Station, double>(c => c.CargoPalletAngle, CoreHelper.Map("托盘角度"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, bool>(c => c.IsWorkStation, CoreHelper.Map("工作站点"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);



            pd = collection.PropertyAdd<Station, string>(c => c.MarkPointValueMirror, CoreHelper.Map("地标设定值"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // The converter is added with += so it joins any converter already attached to this
            // entry. It only acts when the station's view is in Hex show mode. Every other input,
            // and any parse failure (the empty catch), returns val unchanged.
            pd.ValueConverter += (object obj, object val) =>
            {
                if (obj == null)
                    return val;
                Station station = obj as Station;
                StationView sv = station.View as StationView;
                if (sv.ShowMode == StationView.ShowModeEnum.Hex)
                {
                    try
                    {
                        string valstr = val.ToString();
                        // Only prefixed input is converted. In Hex mode "1F" passes through as
                        // "1F", while "0x1F" becomes "1F" and then 31, so "31" is stored.
                        if (valstr.StartsWith("#") || valstr.StartsWith("0x"))
                        {
                            // The two prefix checks run one after the other, so "#0x1F" also loses
                            // both prefixes and becomes "31"; "#FF" becomes "255".
                            if (valstr.StartsWith("#"))
                                valstr = valstr.Substring(1);
                            if (valstr.StartsWith("0x"))
                                valstr = valstr.Substring(2);
                            val = int.Parse(valstr, System.Globalization.NumberStyles.HexNumber).ToString();
                        }
                    }
                    catch
                    {
                    }
                }
                return val;
            };
            // The converted value is applied to MarkPoint. If MarkPoint rejects it, the mirror is
            // reset to the value MarkPoint still holds, so the text box shows what is actually in
            // effect and not the rejected input.
            pd.ValueChanged = (d, obj, oldval, val) =>
            {
                if (obj == null)
                    return;
                Station station = obj as Station;
                if(station.MarkPoint.SetValue(val) == false)
                    station.MarkPointValueMirror = station.MarkPoint.GetValue().ToString();
            };

            pd = collection.PropertyAdd<Station, StationType>(c => c.StationType, CoreHelper.Map("站点分类"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            // The list is rebuilt from Global.Instance.StationTypes each time the combo is bound,
            // so newly added types appear without re-registering the entry.
            pd.ComboListBindingAction = (agv, pd) =>
            {
                if (pd == null)
                    return;
                List<string> values = Global.Instance.StationTypes.Select(x => x.Name).ToList();
                // The blank first entry lets the user pick no type. The converter below turns it
                // into null unless a station type happens to be named with an empty string.
                values.Insert(0, "");
                pd.ComboList = values;
            };
            // The selected name is looked up in the current station types. With duplicate names
            // the first match wins, and a name that no longer exists gives null.
            pd.ValueConverter += (object agv, object val) =>
            {
                if (val == null)
                    return null;
                string name = val as string;
                StationType st = Global.Instance.StationTypes.Where(x => x.Name == name).FirstOrDefault();
                return st;
            };
            // This turns the stored StationType back into its Name for display; null stays null.
            pd.ValueInvertConverter += (object agv, object val) =>
            {
                if (val == null)
                    return null;
                StationType st = val as StationType;
                return st.Name;
            };
            pd = collection.PropertyAdd<Station, bool>(c => c.AllowAreaLockExtend, CoreHelper.Map("允许停泊扩大干涉区"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            pd = collection.PropertyAdd<Station, bool>(c => c.UseCargoAreaLock, CoreHelper.Map("启用货物干涉模型"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd = collection.PropertyAdd<Station, BaseItem.RotateDirectionEnum>(c => c.RotateDirection, CoreHelper.Map("旋转控制"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboList.Add(CoreHelper.Map("自动决定"));
            pd.ComboList.Add(CoreHelper.Map("顺时针"));
            pd.ComboList.Add(CoreHelper.Map("逆时针"));
            pd.HelperURL = "http://help.example/usermodel/upload/videos/TmpFile_28059681_MQ25AZr4ch53W9A8x5pX86JCHgx2hpL9amG6pPjhwInKYkTc6x_%E7%AB%99%E7%82%B9%E9%99%90%E5%88%B6%E6%97%8B%E8%BD%AC%E6%96%B9%E5%90%91.webm";
            // The need-ack entries shared through INeedAckItem are inserted here, so they appear
            // after the rotation entry and before the warehouse header.
            INeedAckItem.addPropertyDetail(collection);
            pd = collection.PropertyAdd(CoreHelper.Map("立库配置"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            pd = collection.PropertyAdd<Station, int>(c => c.WareHouseRow, CoreHelper.Map("库位行"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // The visibility check always returns true, so the row is shown whatever state the
            // station is in.
            pd.VisibilityCheck = (obj) => { return true; };

            pd = collection.PropertyAdd<Station, int>(c => c.WareHouseColumn, CoreHelper.Map("库位列"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd.VisibilityCheck = (obj) => { return true; };

            pd = collection.PropertyAdd<Station, bool>(c => c.IsWareHouseElevator, CoreHelper.Map("库位中的升降梯"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // Links the elevator width and height entries to this checkbox with the flag true; the
            // simulation checkbox below uses the same call with false for its simple fields.
            pd.RelationAdd<Station, double>(true, c => c.WareHouseElevatorWidth);
            pd.RelationAdd<Station, double>(true, c => c.WareHouseElevatorHeight);
            // Toggling the elevator flag redraws this station's view and also re-runs the
            // canvas-wide GlobalAnalysis, not only a local repaint.
            pd.ValueChanged = (d, obj, oldval, val) =>
            {
                if (obj == null)
                    return;
                Station station = obj as Station;
                station?.View?.SafeInvalidate();
                Global.Canvas.GlobalAnalysis(true);
            };

            pd = collection.PropertyAdd<Station, bool>(c => c.IsWareHouseRoad, CoreHelper.Map("立库中的路径"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // 仿真
            pd = collection.PropertyAdd(CoreHelper.Map("仿真"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            pd = collection.PropertyAdd<Station, string>(c => c.Sim_WorkIndex, CoreHelper.Map("工序号"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, int>(c => c.Sim_WorkPriority, CoreHelper.Map("工序优先级"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // The Integer check type restricts the priority text box to integer input, even though
            // the member is already an int.
            pd.ValueCheckType = Dispatch.PPT.PropertyDetail.ValueCheckTypeEnum.Integer;

            pd = collection.PropertyAdd<Station, bool>(c => c.EnableComplexProduceModel, CoreHelper.Map("使用复杂生产消耗模型"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd.RelationAdd<Station, double>(false, c => c.Sim_ConsumeCargosInterval);
            pd.RelationAdd<Station, string>(false, c => c.Sim_ProduceCargos);
            pd.RelationAdd<Station, double>(false, c => c.Sim_ProduceCargosInterval);
            // The two detailed collections are linked with true, while the interval and
            // cargo-string fields above are linked with false, so the checkbox treats the two
            // groups in opposite ways.
            pd.RelationAdd<Station, Station.ProduceCargoInfoCollection>(true, c => c.Sim_ProduceCargoInfos);
            pd.RelationAdd<Station, Station.ConsumeInfoCollection>(true, c => c.Sim_ConsumeInfos);
            pd = collection.PropertyAdd<Station, Station.ProduceCargoInfoCollection>(c => c.Sim_ProduceCargoInfos, CoreHelper.Map("生产货物详细信息"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            // The button opens a modal dialog that edits this station's produce-cargo details and
            // then spreads the result to the other selected stations.
            pd.ButtonFunc = (obj, pd) =>
            {
                Station self = obj as Station;
                // The other stations are collected when the button is pressed, before the dialog
                // opens. They are taken from the canvas selection, kept only if their drawing is a
                // StationView, mapped to their Station model, and the current station is excluded.
                List<Station> otherStas = Global.Canvas.ItemSelecttion.Selections.Where(x => x is StationView).Cast<ISDrawing>().Select(x => x.Model as Station).Where(x => x != self).ToList();
                SimProduceInfoConfig win = new SimProduceInfoConfig();
                win.Station = self;
                // Exit is set before ShowDialog so the copy runs when the dialog invokes it. For
                // example, with stations A, B and C selected and the button pressed on A, B and C
                // each receive their own Clone() of A's collection and do not share A's instance.
                win.Exit = () =>
                {
                    foreach (var otherSta in otherStas)
                    {
                        otherSta.Sim_ProduceCargoInfos = self.Sim_ProduceCargoInfos.Clone();
                    }
                };
                win.ShowDialog();
            };
            pd = collection.PropertyAdd<Station, Station.ConsumeInfoCollection>(c => c.Sim_ConsumeInfos, CoreHelper.Map("消耗货物详细信息"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            // Same flow as the produce button, but for consume details through
            // SimConsumeInfoConfig and Sim_ConsumeInfos.
            pd.ButtonFunc = (obj, pd) =>
            {
                Station self = obj as Station;
                List<Station> otherStas = Global.Canvas.ItemSelecttion.Selections.Where(x => x is StationView).Cast<ISDrawing>().Select(x => x.Model as Station).Where(x => x != self).ToList();
                SimConsumeInfoConfig win = new SimConsumeInfoConfig();
                win.Station = self;
                win.Exit = () =>
                {
                    foreach (var otherSta in otherStas)
                    {
                        otherSta.Sim_ConsumeInfos = self.Sim_ConsumeInfos.Clone();
                    }
                };
                win.ShowDialog();
            };
            pd = collection.PropertyAdd<Station, string>(c => c.Sim_ProduceCargos, CoreHelper.Map("放置货物信息"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, double>(c => c.Sim_ConsumeCargosInterval, CoreHelper.Map("消耗货物所需时间"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, double>(c => c.Sim_ProduceCargosInterval, CoreHelper.Map("生产货物所需时间"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, string>(c => c.Sim_NextWorkIndex, CoreHelper.Map("下一工序号"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, double>(c => c.Sim_WorkingTime, CoreHelper.Map("工作时间"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, string>(c => c.Sim_CallAgvProperty, CoreHelper.Map("召唤AGV类型"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, string>(c => c.Sim_CallAgvs, CoreHelper.Map("召唤AGV"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            pd = collection.PropertyAdd<Station, double>(c => c.Sim_CallInterval, CoreHelper.Map("召唤时间间隔"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            pd = collection.PropertyAdd<Station, bool>(c => c.GetAllCargos, CoreHelper.Map("是否取下所有货物"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd = collection.PropertyAdd<Station, bool>(c => c.SendAllCargos, CoreHelper.Map("是否提供所有货物"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd = collection.PropertyAdd<Station, bool>(c => c.SupportContinousCall, CoreHelper.Map("支持连续召唤"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd = collection.PropertyAdd<Station, bool>(c => c.Sim_EnableDataStatistic, CoreHelper.Map("启用仿真数据统计"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            // 自动化
            pd = collection.PropertyAdd(CoreHelper.Map("自动化"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            pd = collection.PropertyAdd<Station, SafeList<ControlArea>>(c => c.AvoidByPassControlAreas, CoreHelper.Map("避免绕行的区域"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.MultiComboBox);
            pd.ComboBoxValueType = Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            // The multi-select list offers the names of all control areas, of every type, and is
            // rebuilt at bind time.
            pd.ComboListBindingAction = (station, pd) =>
            {
                if (pd == null)
                    return;
                List<string> values = Global.Instance.ControlAreas.Select(x => x.Name).ToList();
                pd.ComboList = values;
            };
            // Turns the selected names into ControlArea objects. Names that match no current area
            // are dropped, and null input gives an empty list rather than null. For example, ["A",
            // "Gone"] with only A defined gives a list holding A. The station's name mirror is
            // then set to ["A"] and its view is redrawn.
            pd.ValueConverter += (station, val) =>
            {
                if (val == null)
                    return new SafeList<ControlArea>();
                var safe = new SafeList<ControlArea>();
                List<string> values = val as List<string>;
                foreach (var name in values)
                {
                    ControlArea ca = Global.Instance.ControlAreas.Where(x => x.Name == name).FirstOrDefault();
                    if (ca != null)
                    {
                        safe.Add(ca);
                    }
                }
                // The name mirror is refreshed here from the resolved list, not from the raw
                // input, so the dropped names never reach AvoidByPassControlAreasStrings.
                Station staion1 = station as Station;
                if(staion1 != null)
                {
                    staion1.AvoidByPassControlAreasStrings = safe.Select(x => x.Name).ToList();
                    staion1.View.SafeInvalidate();
                }    
                return safe;
            };
            // This turns the stored area list back into a list of names for the multi-select
            // control; null stays null.
            pd.ValueInvertConverter += (station, val) =>
            {
                if (val == null)
                    return null;
                List<string> names = new List<string>();
                SafeList<ControlArea> safe = val as SafeList<ControlArea>;
                foreach (var ca in safe)
                {
                    names.Add(ca.Name);
                }
                return names;
            };

            // After the value is stored, the name mirror is rebuilt again from the station's
            // AvoidByPassControlAreas property itself and the view is redrawn, so the mirror
            // matches what was stored.
            pd.ValueChanged = (d, obj, oldval, val) =>
            {
                Station station = obj as Station;
                if (station != null)
                {
                    station.AvoidByPassControlAreasStrings = station.AvoidByPassControlAreas.Select(x => x.Name).ToList();
                    station.View.SafeInvalidate();
                }
            };



            pd = collection.PropertyAdd<Station, SafeList<ControlArea>>(c => c.SelecttedParkings, CoreHelper.Map("选择的停车区域"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.MultiComboBox);
            pd.ComboBoxValueType = Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            // Only areas whose ControlType is Parking are offered. The null-conditional check also
            // leaves out any null entry in ControlAreas.
            pd.ComboListBindingAction = (station, pd) =>
            {
                if (pd == null)
                    return;
                List<string> values = Global.Instance.ControlAreas.Where(x=> x?.ControlType == ControlArea.ControlAreaTypeEnum.Parking).Select(x => x.Name).ToList();
                pd.ComboList = values;
            };
            // Works like the avoid-bypass converter, except that it fills
            // SelecttedParkingsStrings. The name lookup searches all control areas, not only the
            // parking ones offered in the list.
            pd.ValueConverter += (station, val) =>
            {
                if (val == null)
                    return new SafeList<ControlArea>();
                var safe = new SafeList<ControlArea>();
                List<string> values = val as List<string>;
                foreach (var name in values)
                {
                    ControlArea ca = Global.Instance.ControlAreas.Where(x => x.Name == name).FirstOrDefault();
                    if (ca != null)
                    {
                        safe.Add(ca);
                    }
                }
                Station staion1 = station as Station;
                if (staion1 != null)
                {
                    staion1.SelecttedParkingsStrings = safe.Select(x => x.Name).ToList();
                    staion1.View.SafeInvalidate();
                }
                return safe;
            };
            // This turns the stored parking list back into names for the control, matching the
            // avoid-bypass inverse; null stays null.
            pd.ValueInvertConverter += (station, val) =>
            {
                if (val == null)
                    return null;
                List<string> names = new List<string>();
                SafeList<ControlArea> safe = val as SafeList<ControlArea>;
                foreach (var ca in safe)
                {
                    names.Add(ca.Name);
                }
                return names;
            };

            // This rebuilds SelecttedParkingsStrings from the stored SelecttedParkings after each
            // change and redraws the station view.
            pd.ValueChanged = (d, obj, oldval, val) =>
            {
                Station station = obj as Station;
                if (station != null)
                {
                    station.SelecttedParkingsStrings = station.SelecttedParkings.Select(x => x.Name).ToList();
                    station.View.SafeInvalidate();
                }
            };


            // 附加
            pd = collection.PropertyAdd(CoreHelper.Map("附加属性"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            // Returns the map the collection has built up, which holds the base Item entries as
            // well as the station entries.
            return collection.Map;
        }

    }
}
