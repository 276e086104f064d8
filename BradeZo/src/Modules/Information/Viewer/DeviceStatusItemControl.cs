/*
 * Base control that links itself to its monitor item while loaded, so the polling loop pushes
 * values only to controls on screen.
 */
using System.Windows.Controls;

namespace BradeZo.Modules.Information.Viewer
{
    public class DeviceStatusItemControl:UserControl
    {
        public IMonitorItem Item { get; set; }


        public DeviceStatusItemControl()
        {
            Loaded += DeviceStatusItemControl_Loaded;
            Unloaded += DeviceStatusItemControl_Unloaded;
        }

        private void DeviceStatusItemControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {

            // Item must be set before the control loads or unloads; clearing Viewer stops the
            // polling loop from reading this item.
            Item.Viewer = null;
        }

        private void DeviceStatusItemControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            Item.Viewer = this;
        }

        /// <summary>
        /// Does nothing here; subclasses override it to show the value.
        /// </summary>
        public virtual void SetItemValue<T>(T value)
        {
            
        }

    }
}
