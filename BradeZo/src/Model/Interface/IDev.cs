/*
 * Defines what every device object offers: it joins the serialization, item, communication-owner,
 * change-notification, property, recorder and map-display interfaces, and adds a drawing view, a
 * read-only Radian, a read-only Position and a settable list of rule relations.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System.ComponentModel;
using System.Windows;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 设备状态
    /// </summary>
    public interface IDev : ISimpleSerialize, IItem, ISystemObj, ICommuOwner, INotifyPropertyChanged, IGlobalPropertyOwner,ReparseObject, IRecordChild, IGPropertyShowInMapOwner
    {
        /// <summary>
        /// 设备为绘图接口关联的对象
        /// </summary>
        Viewer.View.ISDrawing View { get; set; }
        /// <summary>
        /// 地图坐标
        /// </summary>
        double Radian { get; }

        /// <summary>
        /// There is no setter, so code holding only an IDev can read the position but cannot move
        /// the device through this interface.
        /// </summary>
        Point Position { get; }
        /// <summary>
        /// 门禁规则
        /// </summary>
        Global.SafeList<RuleRelation> RuleRelations { get; set; }
    }
}
