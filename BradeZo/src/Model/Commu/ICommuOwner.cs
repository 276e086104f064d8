/*
 * Defines what an owner of communication media exposes: display text, an observable list of
 * attached media, an ID, a Record switch, and two callback properties that take the owner and a
 * medium. The static members describe how the Record switch is shown and how it is saved. Each add
 * method fills the collection it is given and returns that collection's Map.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Viewer.View;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace BradeZo.Model.Commu
{
    /// <summary>
    /// 通讯模块的拥有者
    /// </summary>
    public interface ICommuOwner
    {
        /// <summary>
        /// 给外界用户显示的文字
        /// </summary>
        string ShowText { get; }

        /// <summary>
        /// 挂接的通讯媒介
        /// </summary>
        Global.SafeListObserverable<ICommuMedia> Commus { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        Guid ID { get; set; }

        /// <summary>
        /// Record is the only member that the static helpers below register: it appears as a
        /// checkbox in the property page and is saved to the file system.
        /// </summary>
        bool Record { get; set; }

        /// <summary>
        /// 连接后的回掉函数
        /// </summary>
        Action<ICommuOwner, ICommuMedia> ConnecttedCallback { get; set; }

        /// <summary>
        /// 断开连接后的回掉函数
        /// </summary>
        Action<ICommuOwner, ICommuMedia> DisconnecttedCallback { get; set; }

        #region 属性页参数显示
        public static PropertyDetailCollection PropertyShow { get; set; }
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; }

        /// <summary>
        /// Registers an edit-mode title row followed by a Record checkbox row, in that order. The
        /// expression c =&gt; c.Record tells the collection which property the row reads and
        /// writes.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            var prop = collection.PropertyAdd(CoreHelper.Map("通讯"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            prop.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            prop = collection.PropertyAdd<ICommuOwner, bool>(c => c.Record, CoreHelper.Map("通讯记录"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            prop.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            return collection.Map; ;
        }
        #endregion

        #region 保存参数
        public static SavePropertyDetailCollection PropertySave { get; set; }
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; }

        /// <summary>
        /// Registers Record for file-system serialization under the key text passed here. The
        /// result is the collection's Map, so repeated calls return whatever that collection
        /// accumulates.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            var save = collection.PropertyAdd<ICommuOwner, bool>(c => c.Record,
                "通讯记录", SavePropertyDetail.SerializeModeEnum.FileSystem);

            return collection.Map;
        }
        #endregion
    }
}
