/*
 * Declares the need-acknowledgement flag and registers it with two property systems: as an
 * edit-mode checkbox row for the property editor, and as a value saved to the file system. Each
 * helper adds to the given collection and returns that collection's map.
 */
using System.Collections.Generic;
using BradeZo.Dispatch.PPT;
using BradeZo.Viewer.View;

namespace BradeZo.Items
{
    public interface INeedAckItem
    {
        bool NeedAck { get; set; }

        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            var pd = collection.PropertyAdd((INeedAckItem c) => c.NeedAck, CoreHelper.Map("需应答"), PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyDetail.PropertyCtrlEnum.CheckBox);
            return collection.Map;
        }

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            var pd = collection.PropertyAdd((INeedAckItem c) => c.NeedAck, "需应答", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }
    }
}
