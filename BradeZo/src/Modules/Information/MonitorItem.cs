/*
 * A display item whose value comes from a delegate that takes the item and a typed object. Clone
 * copies the delegate into a fresh item for each entity.
 */
using BradeZo.Model.Interface;
using BradeZo.Modules.Information.Viewer;
using System;

namespace BradeZo.Modules.Information
{
    public class MonitorItem<T, TValue> : MonitorItemBase
    {

        /// <summary>
        /// 取值
        /// </summary>
        public Func<IMonitorItem, T, TValue> GetValueInner { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public TValue Value;



        /// <summary>
        /// 显示器
        /// </summary>
        public DeviceStatusItemControl Viewer { get; set; }



        /// <summary>
        /// Found by name through reflection in MonitorItemBase.GetValue; a missing delegate or any
        /// exception gives default(TValue), which is null for reference and nullable types.
        /// </summary>
        public TValue GetValueInnerFunc(T obj)
        {
            try
            {
                if (GetValueInner != null)
                {
                    return GetValueInner(this, obj);
                }
            }
            catch
            {
            }
            return default(TValue);
        }

        public override IMonitorItem Clone(DeviceMonitorEntity parent)
        {
            // The delegate is shared, but the Viewer and Value are not copied, so each entity's
            // clone gets its own control.
            var item = new MonitorItem<T, TValue>();
            item.Parent = parent;
            item.Name = Name;
            item.Background = Background;
            item.Color = Color;
            item.GetValueInner = GetValueInner;
            item.Placement = Placement;
            item.ControlType = ControlType;
            return item;
        }

    }


}
