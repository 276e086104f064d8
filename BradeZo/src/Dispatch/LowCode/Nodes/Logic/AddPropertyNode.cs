/*
 * Registers a named global property of a chosen value type (bool, int, double or string) on one of
 * five owner kinds, then reads or writes that property on a connected object. The four
 * configuration inputs each store their selection in a private field and call Recreate, which
 * drops the earlier registration and builds a new one from the current fields. Write and Read act
 * as triggers: a true value does the transfer, and every value is passed on to the matching
 * completion output. One handler, wired up in Load, serves all six subscribed inputs.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Dispatch.PPT;
using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class AddPropertyNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "添加附加属性";
        public static string FIcon { get; set; } = "\uE6B5";
        public static int SortIndex { get; set; } = 4;

        public override string Name
        {
            get
            {
                return NameDefine;
            }
        }
        /// <summary>
        /// The combo box value is an index into the Items list filled in the constructor, so 0
        /// selects Agv and 4 selects 路径; the handler turns the index back into the item text.
        /// </summary>
        ValueNodeInput<int?> ObjectType { get; set; } = new() { Name = "对象类型", Editor = new EditorComboBoxVM() };
        ValueNodeInput<string> GPropertyName { get; set; } = new() { Name = "附加属性名称", Editor = new EditorTextBoxVM() };
        /// <summary>
        /// Same index scheme: 0 (布尔) maps to bool, 1 (整数) to int, 2 (浮点数) to double and 3 (字符串) to
        /// string, both in Recreate and in the read and write branches.
        /// </summary>
        ValueNodeInput<int?> GPropertyType { get; set; } = new() { Name = "属性类型", Editor = new EditorComboBoxVM() };
        ValueNodeInput<bool?> CanSave { get; set; } = new() { Name = "可保存", Editor = new EditorCheckBoxVM() };
        /// <summary>
        /// Has no editor, so it is set only through a connection; a write needs a value
        /// implementing IGlobalPropertyOwner, while a read passes any non-null value to GetValue.
        /// </summary>
        ValueNodeInput<object> Object { get; set; } = new() { Name = "对象" };
        ValueNodeInput<bool?> Write { get; set; } = new() { Name = "写属性", Editor = new EditorCheckBoxVM() };
        /// <summary>
        /// Converted with Assist.To to the selected value type only when a write fires, so changing
        /// this input alone writes nothing.
        /// </summary>
        ValueNodeInput<object> Data { get; set; } = new() { Name = "值", Editor = new EditorTextBoxVM() };
        ValueNodeInput<bool?> Read { get; set; } = new() { Name = "读属性", Editor = new EditorCheckBoxVM() };
        ValueNodeOutput<object> OutData { get; set; } = new() { Name = "输出值" };
        ValueNodeOutput<bool?> WriteTO { get; set; } = new() { Name = "写完成" };
        ValueNodeOutput<bool?> ReadTO { get; set; } = new() { Name = "读完成" };

        /// <summary>
        /// The property this node last created; Recreate uses it to remove the registration under
        /// the old name after the name input changes.
        /// </summary>
        GlobalPropertyBase prevGProperty = null;
        /// <summary>
        /// Cached selections read by Recreate and by the read and write branches; gpropertyType
        /// starts as null and the others as empty, and Recreate's guard treats both states as
        /// unset.
        /// </summary>
        string gpropertyName = "", gpropertyType = null, objectType = "";
        bool canSave = false;

        public AddPropertyNode()
        {
            // The order of these items fixes the indices the combo boxes report, so inserting or
            // reordering items changes which owner kind or value type a stored index selects.
            ObjectType.Editor.Items.Add("Agv");
            ObjectType.Editor.Items.Add("站点");
            ObjectType.Editor.Items.Add("文本");
            ObjectType.Editor.Items.Add("图片");
            ObjectType.Editor.Items.Add("路径");
            GPropertyType.Editor.Items.Add("布尔");
            GPropertyType.Editor.Items.Add("整数");
            GPropertyType.Editor.Items.Add("浮点数");
            GPropertyType.Editor.Items.Add("字符串");

            InputsAdd(ObjectType);
            InputsAdd(GPropertyName);
            InputsAdd(GPropertyType);
            InputsAdd(CanSave);
            InputsAdd(Object);
            InputsAdd(Write);
            InputsAdd(Data);
            InputsAdd(Read);

            OutputsAdd(OutData);
            OutputsAdd(WriteTO);
            OutputsAdd(ReadTO);
        }

        public void Recreate()
        {
            // Without a name, a value type and an owner type, nothing is deleted or created.
            if (string.IsNullOrEmpty(gpropertyName) || gpropertyType == null || string.IsNullOrEmpty(objectType))
                return;
            // The old property is deleted only if the name changed and the registry still returns
            // this exact instance for the old name; after renaming "A" to "B", an "A" that is now
            // a different object is left alone.
            if (prevGProperty != null && prevGProperty.Name != gpropertyName && GlobalPropertyHelper.Exist(prevGProperty.Name) == prevGProperty)
                GlobalPropertyHelper.GPropertyDelete(prevGProperty);
            // Any property already under the new name is removed, including the one this node made
            // on an earlier call, so changing only the value type or owner kind replaces the
            // registration instead of colliding with it.
            var res = GlobalPropertyHelper.Exist(gpropertyName);
            if (res != null)
            {
                GlobalPropertyHelper.GPropertyDelete(res);
            }
            // The owner kind supplies the first generic argument and the value type the second;
            // the detail registered in edit mode gets a check box for bool and a text box for int,
            // double and string.
            if (gpropertyType == "布尔")
            {
                if (objectType == "Agv")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Agv, bool>(gpropertyName);
                else if (objectType == "站点")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Station, bool>(gpropertyName);
                else if (objectType == "文本")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Text, bool>(gpropertyName);
                else if (objectType == "图片")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Picture, bool>(gpropertyName);
                else if (objectType == "路径")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Viewer.View.IPath, bool>(gpropertyName);
                var pd = GlobalPropertyHelper.PropertyAdd(prevGProperty, PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            else if (gpropertyType == "整数")
            {
                if (objectType == "Agv")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Agv, int>(gpropertyName);
                else if (objectType == "站点")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Station, int>(gpropertyName);
                else if (objectType == "文本")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Text, int>(gpropertyName);
                else if (objectType == "图片")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Picture, int>(gpropertyName);
                else if (objectType == "路径")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Viewer.View.IPath, int>(gpropertyName);
                var pd = GlobalPropertyHelper.PropertyAdd(prevGProperty, PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            else if (gpropertyType == "浮点数")
            {
                if (objectType == "Agv")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Agv, double>(gpropertyName);
                else if (objectType == "站点")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Station, double>(gpropertyName);
                else if (objectType == "文本")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Text, double>(gpropertyName);
                else if (objectType == "图片")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Picture, double>(gpropertyName);
                else if (objectType == "路径")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Viewer.View.IPath, double>(gpropertyName);
                var pd = GlobalPropertyHelper.PropertyAdd(prevGProperty, PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            else if (gpropertyType == "字符串")
            {
                if (objectType == "Agv")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Agv, string>(gpropertyName);
                else if (objectType == "站点")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Station, string>(gpropertyName);
                else if (objectType == "文本")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Text, string>(gpropertyName);
                else if (objectType == "图片")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Items.Picture, string>(gpropertyName);
                else if (objectType == "路径")
                    prevGProperty = GlobalPropertyHelper.GPropertyFactory<BradeZo.Viewer.View.IPath, string>(gpropertyName);
                var pd = GlobalPropertyHelper.PropertyAdd(prevGProperty, PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            // Save registration is added only while the box is ticked; since every change rebuilds
            // the property, ticking or unticking re-runs the whole delete-and-create sequence.
            if (canSave)
                GlobalPropertyHelper.SavePropertyAdd(prevGProperty, SavePropertyDetail.SerializeModeEnum.All);
        }

        public override void Load()
        {
            // obj is the input endpoint whose Value changed and val is its new value; the
            // reference comparisons below choose the branch.
            Action<object, object> act = (obj, val) =>
            {
                if (obj == ObjectType)
                {
                    // A null selection keeps the previous cached value and skips Recreate.
                    if (val != null)
                    {
                        objectType = ObjectType.Editor.Items[(int)val];
                        Recreate();
                    }
                }
                else if (obj == GPropertyName)
                {
                    if(val != null)
                    {
                        // A non-string value becomes null here, which Recreate's guard treats as
                        // having no name.
                        gpropertyName = val as string;
                        Recreate();
                    }
                }
                else if(obj == GPropertyType)
                {
                    if (val != null)
                    {
                        gpropertyType = GPropertyType.Editor.Items[(int)val];
                        Recreate();
                    }
                }
                else if(obj == CanSave)
                {
                    if (val != null)
                    {
                        // Reads the endpoint's own Value rather than val; only an explicit true
                        // enables saving.
                        canSave = CanSave.Value != null && CanSave.Value.Value;
                        Recreate();
                    }
                }
                else if (obj == Write)
                {
                    // Only true performs the write; false or null skip it but still reach the
                    // WriteTO assignment.
                    if ((bool?)val == true)
                    {
                        try
                        {
                            // If the cached type matches none of the four, nothing is written; an
                            // exception from the conversion or SetValue is caught and discarded.
                            if (Object.Value != null && Object.Value is IGlobalPropertyOwner ipo)
                            {
                                if (gpropertyType == "布尔")
                                    GlobalPropertyHelper.SetValue(ipo, gpropertyName, Assist.To<bool>(Data.Value));
                                else if (gpropertyType == "整数")
                                    GlobalPropertyHelper.SetValue(ipo, gpropertyName, Assist.To<int>(Data.Value));
                                else if (gpropertyType == "浮点数")
                                    GlobalPropertyHelper.SetValue(ipo, gpropertyName, Assist.To<double>(Data.Value));
                                else if (gpropertyType == "字符串")
                                    GlobalPropertyHelper.SetValue(ipo, gpropertyName, Assist.To<string>(Data.Value));
                            }
                        }
                        catch { }
                    }
                    // Passes the trigger value through unchanged, so a true here follows the write
                    // attempt, not a confirmed write.
                    WriteTO.Value = (bool?)val;
                }
                else if(obj == Read)
                {
                    // With a null Object or an unmatched type, OutData keeps its previous value
                    // while ReadTO still takes the trigger value.
                    if ((bool?)val == true)
                    {
                        if (Object.Value != null)
                        {
                            if (gpropertyType == "布尔")
                                OutData.Value = GlobalPropertyHelper.GetValue<bool>(Object.Value, gpropertyName);
                            else if (gpropertyType == "整数")
                                OutData.Value = GlobalPropertyHelper.GetValue<int>(Object.Value, gpropertyName);
                            else if (gpropertyType == "浮点数")
                                OutData.Value = GlobalPropertyHelper.GetValue<double>(Object.Value, gpropertyName);
                            else if (gpropertyType == "字符串")
                                OutData.Value = GlobalPropertyHelper.GetValue<string>(Object.Value, gpropertyName);
                        }
                    }
                    ReadTO.Value = (bool?)val;
                }
            };
            // Each subscription forwards the endpoint and its new value to act, so the inputs have
            // no effect until Load has run.
            Assist.Subscribe(Assist.WhenAnyValue(ObjectType, x => x.Value), act, true);
            Assist.Subscribe(Assist.WhenAnyValue(GPropertyName, x => x.Value), act, true);
            Assist.Subscribe(Assist.WhenAnyValue(GPropertyType, x => x.Value), act, true);
            Assist.Subscribe(Assist.WhenAnyValue(CanSave, x => x.Value), act, true);
            Assist.Subscribe(Assist.WhenAnyValue(Write, x => x.Value), act, true);
            Assist.Subscribe(Assist.WhenAnyValue(Read, x => x.Value), act, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// In a static initializer GetCurrentMethod returns the type initializer, whose
        /// DeclaringType is this class, so the endpoint list is gathered for AddPropertyNode.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
