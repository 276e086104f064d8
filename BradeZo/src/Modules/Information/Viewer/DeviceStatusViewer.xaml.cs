using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using BradeZo.Items;
using BradeZo.Viewer.View;
using BradeZo.Windows;

namespace BradeZo.Modules.Information.Viewer
{
    /// <summary>
    /// 设备状态监视：每个监视实体一张卡片。显示期间DeviceMonitorCollection刷新卡片的值
    /// </summary>
    public partial class DeviceStatusViewer : DockUserControl
    {
        public DeviceStatusViewer()
        {
            InitializeComponent();
            Init(ModeEnum.Control, false, 800, 400, CoreHelper.Map("设备状态"), "&#xe708;", MainGrid, controlBar);
            EmbeddedMode = EmbeddedModeEnum.RightDock;
        }

        private void DockUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clear first so a second Loaded does not add every card twice.
            Container.Children.Clear();
            DeviceMonitorCollection.Instance.DeviceMonitors.Foreach(monitor => AddCard(monitor));
            // Unloaded detaches this handler, so each Loaded/Unloaded pair stays balanced.
            // Attaching twice would make every change add cards twice.
            DeviceMonitorCollection.Instance.DeviceMonitors.CollectionChanged += DeviceMonitors_CollectionChanged;
            // While set, the collection pushes value refreshes to the cards. It is cleared on
            // unload.
            DeviceMonitorCollection.Instance.Viewer = this;
        }

        private void DockUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DeviceMonitorCollection.Instance.DeviceMonitors.CollectionChanged -= DeviceMonitors_CollectionChanged;
            DeviceMonitorCollection.Instance.Viewer = null;
        }

        private void DeviceMonitors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The collection may change off the UI thread, so card edits are moved onto the
            // dispatcher.
            Dispatcher.InvokeAsync(() =>
            {
                // Reset carries no item lists, so the cards are rebuilt from the current contents.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    Container.Children.Clear();
                    DeviceMonitorCollection.Instance.DeviceMonitors.Foreach(monitor => AddCard(monitor));
                    return;
                }
                // OldItems and NewItems are null for some actions. Cards are matched to removed
                // items by entity reference.
                foreach (var old in e.OldItems?.OfType<DeviceMonitorEntity>() ?? Enumerable.Empty<DeviceMonitorEntity>())
                {
                    var card = Cards.FirstOrDefault(x => x.Entity == old);
                    if (card != null) Container.Children.Remove(card);
                }
                // Non-entity monitors pass the filter here, but AddCard drops them.
                foreach (var item in e.NewItems?.OfType<DeviceMonitor>() ?? Enumerable.Empty<DeviceMonitor>())
                    AddCard(item);
            });
        }

        System.Collections.Generic.IEnumerable<DeviceStatusItemViewer> Cards => Container.Children.OfType<DeviceStatusItemViewer>();

        /// <summary>
        /// 模板不显示，只显示实体
        /// </summary>
        void AddCard(DeviceMonitor monitor)
        {
            if (monitor is DeviceMonitorEntity entity)
                Container.Children.Add(new DeviceStatusItemViewer { ParentViewer = this, Entity = entity, Render = true });
        }

        public void SelectItem(DeviceMonitorEntity entity)
        {
            // At most one card ends up selected. A null or unknown entity deselects all.
            foreach (var card in Cards)
                card.Selectted = card.Entity == entity;
        }

        /// <summary>
        /// 地图移到实体对应的设备
        /// </summary>
        public void FocusSelectItem(DeviceMonitorEntity entity)
        {
            if (entity.Object is Agv agv && agv.View != null)
                Model.Global.Canvas.SetDrawOffset(agv.View.GetViewPosition());
        }
    }
}
