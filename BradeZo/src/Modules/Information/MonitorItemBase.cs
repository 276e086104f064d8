/*
 * Base for display items. It keeps the item's name, placement, control type and text and
 * background brushes, and notifies bindings when a brush changes. GetValue finds GetValueInnerFunc
 * on the runtime type through reflection. It calls that method with the parent entity's Object, so
 * only items owned by an entity produce values.
 */
using BradeZo.Model.Interface;
using BradeZo.Modules.Information.Viewer;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Media;

namespace BradeZo.Modules.Information
{
    public class MonitorItemBase : IMonitorItem,IDisposable,INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 上一级
        /// </summary>
        public DeviceMonitor Parent { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }


        public PlacementEnum Placement { get; set; } = PlacementEnum.MainArea;

        /// <summary>
        /// 显示控件
        /// </summary>
        public DeviceStatusItemControl Viewer { get; set; }

        /// <summary>
        /// 取值方法信息
        /// </summary>
        internal MethodInfo GetValueMethodInfo { get; set; }

        /// <summary>
        /// 显示控件类型
        /// </summary>
        public Type ControlType { get; set; }


        /// <summary>
        /// 缓存
        /// </summary>
        public object ValueCahce { get; set; }

        /// <summary>
        /// White text by default; the background default has alpha 00, so it is transparent.
        /// </summary>
        Brush color = CoreHelper.ToBrush("#ffffff");
        public Brush Color
        {
            get { return color; }
            set { color = value; OnPropertyChanged(nameof(Color)); }
        }

        Brush background = CoreHelper.ToBrush("#00ffffff");
        public Brush Background
        {
            get { return background; }

            set { background = value; OnPropertyChanged(nameof(Background)); }
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public virtual IMonitorItem Clone(DeviceMonitorEntity parent)
        {
            // Returns null here; MonitorItem overrides it, and DeviceMonitor.Create relies on that
            // override.
            return null;
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public object GetValue()
        {
            // Looked up once on the runtime type and cached, so a MonitorItem finds its own
            // generic GetValueInnerFunc.
            if (GetValueMethodInfo == null)
                GetValueMethodInfo = this.GetType().GetMethod("GetValueInnerFunc", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static);

            // Template items and items with no parent return null; entities with no Object also
            // return null.
            if (Parent is DeviceMonitorEntity)
            {
                var entity = Parent as DeviceMonitorEntity;
                if (entity.Object == null) return null;
                if (GetValueMethodInfo != null)
                    return GetValueMethodInfo.Invoke(this, new object[] { entity.Object });
                else
                    return null;
            }

            return null;
        }

 

        public void Dispose()
        {
           
        }
    }


}
