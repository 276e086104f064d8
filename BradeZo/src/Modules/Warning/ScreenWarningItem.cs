/*
 * Holds the screen-alert settings for one warning name and builds, per incoming warning, the item
 * that the screen display binds to. ScreenWarningItemConfig.CreateItem copies the config's Name,
 * links the warning and the config back onto the item, and seeds the countdown: with the defaults
 * AutoClose true and AutoCloseTime 10 the item starts at 10, and with AutoClose false it starts at
 * null. The item raises change notifications for its countdown so a bound view can show it as it
 * is set. NewCreateScreenWarningEventArgs carries one created item to event listeners.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Modules.Warning
{
    /// <summary>
    /// 屏幕告警显示配置
    /// </summary>
    public class ScreenWarningItemConfig : ISerialize
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 启用
        /// </summary>
        public bool Enable { get; set; } = true;

        /// <summary>
        /// 显示第一次告警调用委托
        /// </summary>
        public Action<IDWarning> Operate { get; set; }

        /// <summary>
        /// 允许自动关闭
        /// </summary>
        public bool AutoClose { get; set; } = true;

        /// <summary>
        /// 如果允许自动关闭的话，间隔多少秒自动关闭
        /// </summary>
        public int AutoCloseTime { get; set; } = 10;

        /// <summary>
        /// 创建子项
        /// </summary>
        /// <param name="dwarning"></param>
        /// <returns></returns>
        public ScreenWarningItem CreateItem(IDWarning dwarning) => new ScreenWarningItem() { Name = Name, DWarning = dwarning, Config = this, AutoCloseTimeRest = AutoClose ? AutoCloseTime : null };

        #region Serialize/Deserialize
        /// <summary>
        /// Writes the four plain settings as JSON keys; Operate is a delegate and is not written,
        /// so it has to be assigned in code after loading.
        /// </summary>
        public JObject Serialize()
        {
            JObject obj = new JObject();
            CommuHelper.JsonAdd(obj, "Name", Name);
            CommuHelper.JsonAdd(obj, "Enable", Enable);
            CommuHelper.JsonAdd(obj, "AutoClose", AutoClose);
            CommuHelper.JsonAdd(obj, "AutoCloseTime", AutoCloseTime);
            return obj;
        }

        /// <summary>
        /// Reads back the keys that Serialize writes; Operate keeps whatever value it already had.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            // A null object leaves all current values, including the defaults, unchanged.
            if (jobj == null)
                return;
            // Each of the four keys must be present: a missing key makes the indexer return null,
            // and the following ToString or ToObject call then throws.
            this.Name = jobj["Name"].ToString();
            Enable = jobj["Enable"].ToObject<bool>();
            AutoClose = jobj["AutoClose"].ToObject<bool>();
            AutoCloseTime = jobj["AutoCloseTime"].ToObject<int>();
        }
        #endregion
    }

    /// <summary>
    /// 屏幕告警子项，用以屏幕显示
    /// </summary>
    public class ScreenWarningItem : IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // 通知属性已更改的方法
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                // CallerMemberName fills in the calling property's name, so the AutoCloseTimeRest
                // setter raises "AutoCloseTimeRest" without passing it.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 具体告警
        /// </summary>
        public IDWarning DWarning { get; set; }

        /// <summary>
        /// 发生时间
        /// </summary>
        public DateTime? OccurTime => this.DWarning?.OccurTime;

        /// <summary>
        /// 读取过
        /// </summary>
        public bool Read { get; set; } = false;

        /// <summary>
        /// Items built through CreateItem overwrite this 0 with either the configured seconds or
        /// null.
        /// </summary>
        private int? autoCloseTimeRest = 0;

        /// <summary>
        /// 如果自动关闭的话，当前还剩余多少时间
        /// </summary>
        public int? AutoCloseTimeRest
        {
            get => autoCloseTimeRest;
            set
            {
                autoCloseTimeRest = value;
                // Raised on every assignment, even when the value is unchanged, so each tick of
                // the countdown reaches the binding.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 对应配置
        /// </summary>
        public ScreenWarningItemConfig Config { get; set; }

        private bool showing = false;

        /// <summary>
        /// 是否正在显示窗体
        /// </summary>
        public bool Showing  
        {
            get => showing;
            set
            {
                // Unlike AutoCloseTimeRest, this setter raises no change notification.
                showing = value;
            }
        }
       

        public void Dispose()
        {
        }

        public ScreenWarningItem() { }
    }

    /// <summary>
    /// Event data that hands one newly created ScreenWarningItem to subscribers.
    /// </summary>
    public class NewCreateScreenWarningEventArgs : EventArgs
    {
        public ScreenWarningItem Item { get; set; }
        public NewCreateScreenWarningEventArgs(ScreenWarningItem item)
        {
            Item = item;
        }
    }
}
