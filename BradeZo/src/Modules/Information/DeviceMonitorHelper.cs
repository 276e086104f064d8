/*
 * Extension methods used to build the monitor tree. DeviceMonitorFactory registers a uniquely
 * named template. MonitorItemFactory attaches display items to a template. CreateEntityFactory
 * clones a template into one entity per object, inside the template's collection. The color and
 * image helpers set a property and return their target, so calls can be chained.
 */
using BradeZo.Viewer.View;
using System;
using System.Linq;
using System.Windows.Media;

namespace BradeZo.Modules.Information
{
    public static class DeviceMonitorHelper
    {


        /// <summary>
        /// 监视器构造工厂
        /// </summary>
        /// <param name="monitors"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static DeviceMonitor DeviceMonitorFactory<T>(this DeviceMonitorCollection monitors, string name)
        {
            // A null collection or empty name yields null and registers nothing.
            if (monitors == null || string.IsNullOrEmpty(name))
                return null;

            // Only templates are checked, by raw or mapped name; if one already exists the call
            // returns null, and no second template is added.
            var checkMonitor = monitors.DeviceMonitors.Where(x=>!(x is DeviceMonitorEntity)).Where(x => x.Name == name|| x.Name == CoreHelper.Map(name)).FirstOrDefault();
            if (checkMonitor != null) return null;

            var monitor = new DeviceMonitor();
            monitor.Name = name;
            monitor.ObjectType = typeof(T);
            monitor.Parent = monitors;

            monitors.Add(monitor);
            return monitor;
        }

        /// <summary>
        /// 监视实体构造工厂
        /// </summary>
        /// <param name="monitor"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static DeviceMonitorEntity CreateEntityFactory(this IDeviceMonitor monitor, object obj)
        {
            // Requires an exact runtime type match, so an object whose type is only derived from
            // ObjectType is rejected.
            if (monitor == null || obj == null)return null;
            if (obj.GetType() != monitor.ObjectType) return null;

            // At most one entity per template name and object reference; a repeated call returns
            // null.
            if (monitor.Parent!=null)
            {
                var checkMonitor = monitor.Parent.DeviceMonitors
                .Where(x=> x is DeviceMonitorEntity)
                .Cast<DeviceMonitorEntity>()
                .Where(x => (x.Name == monitor.Name || x.Name == CoreHelper.Map(monitor.Name))&&x.Object==obj).FirstOrDefault();
                if (checkMonitor != null) return null;
            }

            var entity = monitor.Create(obj);
            // Object and Parent are set here because Create leaves the entity's Parent unset.
            entity.Object = obj;
            entity.Parent = monitor.Parent;

            monitor.Parent.Add(entity);
            return entity;
        }

        /// <summary>
        /// 显示项工厂
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="monitor"></param>
        /// <param name="name"></param>
        /// <param name="controlType"></param>
        /// <param name="getValueFunc"></param>
        public static MonitorItem<T, TValue> MonitorItemFactory<T,TValue>(this DeviceMonitor monitor, string name,Type controlType, PlacementEnum placement, Func<IMonitorItem,T, TValue> getValueFunc)
        {
            if (monitor == null||string.IsNullOrEmpty(name))
                return null;

            // The item belongs to the template; entities get their own copies through Clone.
            var item = new MonitorItem<T, TValue>();
            item.Name = name;
            item.GetValueInner = getValueFunc;
            item.ControlType = controlType;
            item.Placement = placement;
            item.Parent = monitor;
            monitor.Add(item);
            return item;
        }

        /// <summary>
        /// 添加颜色
        /// </summary>
        /// <param name="item"></param>
        /// <param name="color"></param>
        public static IMonitorItem AddColor(this IMonitorItem item,Brush color)
        {
            // Goes through the Color setter, so bound controls are notified; the item is returned
            // for chaining.
            item.Color = color;
            return item;
        }

        /// <summary>
        /// 添加背景颜色
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <param name="color"></param>
        public static IMonitorItem AddBackgroundColor<T>(this IMonitorItem item,Brush color)
        {
            item.Background = color;
            return item;
        }

        public static DeviceMonitor AddImage(this DeviceMonitor monitor,string imageSrc)
        {
            // Stores only the path; the Image property is not set here.
            monitor.ImageSrc = imageSrc;

            return monitor;
        }

    }
}
