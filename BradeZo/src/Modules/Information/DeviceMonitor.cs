/*
 * Defines a named monitor template: a list of display items bound to an object type. Create turns
 * the template into a DeviceMonitorEntity for one object. It does this by cloning every item with
 * the new entity as the clone's parent. Those clones can then read values from that object.
 * Dispose drops the type and image references, disposes each item and empties the list.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace BradeZo.Modules.Information
{
    public class DeviceMonitor:IDeviceMonitor,IDisposable, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// 上一级
        /// </summary>
        public DeviceMonitorCollection Parent { get; set; }

        /// <summary>
        /// 监视器所属对象类型
        /// </summary>
        public Type ObjectType { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public string ImageSrc { get; set; }
        public ImageSource Image { get; set; }

        /// <summary>
        /// 子项
        /// </summary>
        public SafeList<IMonitorItem> Items { get; set; } = new SafeList<IMonitorItem>();

        /// <summary>
        /// 按名称索引
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IMonitorItem this[string name]
        {
            // Returns the first item whose Name equals the argument exactly, or null if none does;
            // unlike the collection indexer, no mapped name is tried.
            get { return this.Items.Where(x => x.Name == name).FirstOrDefault(); }
        } 

        /// <summary>
        /// 添加子项
        /// </summary>
        /// <param name="item"></param>
        public void Add(IMonitorItem item)
        {
            this.Items.Add(item);
        }

        /// <summary>
        /// 创建监视实体
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public DeviceMonitorEntity Create(object obj)
        {
            // The entity's Parent is not set here; CreateEntityFactory and
            // DeviceMonitorCollection.Remove set Object and Parent after calling Create.
            var entity = new DeviceMonitorEntity();
            entity.Name=Name;
            entity.ObjectType = ObjectType;
            entity.Object = obj;

            foreach (var item in Items)
            {
                // Each clone gets the entity as its Parent, which is what lets
                // MonitorItemBase.GetValue reach entity.Object; the template's own items keep the
                // template as parent and so yield null values.
                var clonedItem= item.Clone(entity);
                entity.Add(clonedItem);
            }

            return entity;
        }

        public void Dispose()
        {
            try
            {
                ObjectType = null;
                Image = null;
                ImageSrc = null;
            }
            catch
            {
            }

            // Items are disposed before the list is cleared, so each item gets its Dispose call
            // while it is still reachable.
            Items.Foreach(item => {
                item.Dispose();
            });

            Items.Clear();
        }
    }

}
