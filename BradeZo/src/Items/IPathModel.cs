/*
 * Describes the editable and saved settings of an AGV path: speed, fitting tolerance, station
 * category, traffic-control cost, rotation direction and the inherited acknowledgement flag.
 * addPropertyDetail builds editor rows under two title rows, and addSavePropertyDetail registers
 * the same values for file storage. Both convert a StationType to and from its Name by looking it
 * up in Global.Instance.StationTypes. Both end by calling the INeedAckItem helper, so the flag is
 * added last.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BradeZo.Items
{
    /// <summary>
    /// AGV路径模型
    /// </summary>
    public interface IPathModel : INeedAckItem
    {
        public static Color WindowFrameColorStatic = CoreHelper.ToColor("#383838");

        public static Color GroundLineColorStatic = CoreHelper.ToColor("#FFFF00");



        double PathAdditionRatio { get; set; }

        double AgvSpeed { get; set; }

        StationType StationType { get; set; }

        double SpecialFittingThreshold { get; set; }

        
        BaseItem.RotateDirectionEnum RotateDirection { get; set; }

        /// <summary>
        /// Each PropertyAdd returns the new row, and pd is reassigned to it so that the setters
        /// that follow configure that row.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            // A PropertyAdd with only a caption and no selector makes a section heading, marked by
            // the Title control type.
            var pd = collection.PropertyAdd("通用", PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Title);

            pd = collection.PropertyAdd((IPathModel c) => c.AgvSpeed, CoreHelper.Map("Agv在路径行驶速度"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Number;
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);
            
            pd = collection.PropertyAdd((IPathModel c) => c.SpecialFittingThreshold, CoreHelper.Map("特殊拟合容差"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Number;
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);

            pd = collection.PropertyAdd((IPathModel c) => c.StationType, CoreHelper.Map("站点分类"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = PropertyDetail.ComboBoxValueTypeEnum.String;

            // The list is rebuilt from the current global station types whenever this action runs,
            // with an empty entry put at index 0 to allow no category; types A and B give "", "A",
            // "B".
            pd.ComboListBindingAction = (agv, pd) =>
            {
                // This pd is the row passed in when the action is called, not the outer variable;
                // with no row there is nothing to fill.
                if (pd == null)
                    return;
                List<string> StationTypes;
                StationTypes = Global.Instance.StationTypes.Select(x => x.Name).ToList();
                StationTypes.Insert(0, "");
                pd.ComboList = StationTypes;
            };
            // Turns the chosen name back into a StationType by the first Name match, so the empty
            // entry, or a name no longer in the global list, gives null.
            pd.ValueConverter += (agv, val) => 
            {
                if (val == null)
                    return null;
                var s = val as string;
                var rt = Global.Instance.StationTypes.Where(x => x.Name == s).FirstOrDefault();
                return rt;
            };
            // The reverse direction shows the current StationType by its Name, and a null category
            // stays null.
            pd.ValueInvertConverter += (agv, val) =>
            {
                if (val == null)
                    return null;
                var stationType = val as StationType;
                return stationType.Name;
            };
            
            
            pd = collection.PropertyAdd("交通管制", PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.Title);
            pd = collection.PropertyAdd((IPathModel c) => c.PathAdditionRatio, CoreHelper.Map("特殊交管代价"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Number;
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.TextBox);
            pd.HelperURL = "http://oa.example/usermodel/upload/videos/TmpFile_38381314_MQ25AZr4ch53W9A8x5pX86JCHgx2hpL9amG6pPjhwInKYkTc6x_%E7%89%B9%E6%AE%8A%E4%BA%A4%E7%AE%A1%E4%BB%A3%E4%BB%B7%E7%9A%84%E9%99%90%E5%88%B6.webm";

            // The options are appended to this row's ComboList in a fixed order: decide
            // automatically, clockwise, counter-clockwise.
            pd = collection.PropertyAdd((IPathModel c) => c.RotateDirection, CoreHelper.Map("旋转控制"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboList.Add(CoreHelper.Map("自动决定"));
            pd.ComboList.Add(CoreHelper.Map("顺时针"));
            pd.ComboList.Add(CoreHelper.Map("逆时针"));

            // Adds the acknowledgement checkbox to the same collection after the path rows. Its
            // returned map is not needed, because the collection's Map is returned below.
            INeedAckItem.addPropertyDetail(collection);
            return collection.Map;
        }

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            var pd = collection.PropertyAdd((IPathModel c) => c.AgvSpeed, "AgvSpeed", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = collection.PropertyAdd((IPathModel c) => c.SpecialFittingThreshold, "特殊拟合容差", SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd((IPathModel c) => c.PathAdditionRatio, "特殊交管代价", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // Unlike the other saved keys, this key goes through CoreHelper.Map, so the stored key
            // is whatever that call returns.
            pd = collection.PropertyAdd((IPathModel c) => c.RotateDirection, CoreHelper.Map("旋转控制"), SavePropertyDetail.SerializeModeEnum.FileSystem);

            pd = collection.PropertyAdd((IPathModel c) => c.StationType, "站点分类", SavePropertyDetail.SerializeModeEnum.FileSystem);
            // The category is stored as its Name string. ValueConverterType gives the stored form,
            // ValueConverter maps a loaded name to the first matching global StationType (null if
            // none matches), and ValueInvertConverter writes the Name.
            pd.ValueConverterType = typeof(string);
            pd.ValueConverter += (agv, val) =>
            {
                var rt = Global.Instance.StationTypes.Where(x => x.Name == (val as string)).FirstOrDefault();
                return rt;
            };
            pd.ValueInvertConverter += (agv, val) =>
            {
                // A missing category is written as an empty string rather than null.
                if (val == null)
                    return "";
                var stationType = val as StationType;
                return stationType.Name;
            };


            // Adds the NeedAck save entry to the same collection.
            INeedAckItem.addSavePropertyDetail(collection);
            return collection.Map;
        }
    }
}
