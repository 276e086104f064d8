/*
 * Template for monitoring one kind of object. It is a named set of monitor items for ObjectType,
 * grouped in a DeviceMonitorCollection and shown with an image. Create builds a
 * DeviceMonitorEntity for a given object.
 */
using static BradeZo.Model.Global;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace BradeZo.Modules.Information
{
    public interface IDeviceMonitor : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Redeclares the PropertyChanged event that INotifyPropertyChanged already requires.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
        string Name { get; set; }
        DeviceMonitorCollection Parent { get; set; }
        SafeList<IMonitorItem> Items { get; set; }
        Type ObjectType { get; set; }

        /// <summary>
        /// 图像来源(Assets,File,Base64)
        /// </summary>
        string ImageSrc { get; set; }

        /// <summary>
        /// 装饰图像(不要数据库)
        /// </summary>
        ImageSource Image { get; set; }
        DeviceMonitorEntity Create(object obj);
    }
}
