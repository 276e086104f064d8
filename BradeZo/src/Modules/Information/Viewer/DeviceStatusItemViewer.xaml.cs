/*
 * Displays one monitored device as a card that builds its item controls lazily. Loading registers
 * the card as the entity's Viewer; when Render is set, Refresh creates one DeviceStatusItemControl
 * for each item that has a ControlType. Each control is routed by its Placement into the image,
 * header, brief, tail or main container. Refresh builds only once per instance. Clicks report
 * selection to the parent DeviceStatusViewer, and the Selectted setter recolours the border.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BradeZo.Modules.Information.Viewer
{
    /// <summary>
    /// DeviceStatusItemViewer.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceStatusItemViewer : UserControl
    {
        public DeviceStatusViewer ParentViewer { get; set; }
        public DeviceMonitorEntity Entity { get; set; }
        /// <summary>
        /// Border brushes for the selected and unselected states, shared by every card.
        /// </summary>
        static System.Windows.Media.Brush SelecttedBrush = BradeZo.Viewer.View.CoreHelper.ToBrush("#FFA200");
        public static System.Windows.Media.Brush UnselecttedBrush = BradeZo.Viewer.View.CoreHelper.ToBrush("#505050");

        public DeviceStatusItemViewer()
        {
            InitializeComponent();
        }

        bool selectted = false;

        /// <summary>
        /// Set after the first build, so later Refresh calls do not add the item controls a second
        /// time.
        /// </summary>
        bool refreshFinished = false;

        public bool Render { get; set; }
        /// <summary>
        /// Set once the Loaded handler has run; nothing here resets it on unload.
        /// </summary>
        public bool LoadedFlag { get; set; }
        public bool Selectted
        {
            get => selectted; set
            {
                selectted = value; 
                if (selectted) MainBorder.BorderBrush = SelecttedBrush;
                else MainBorder.BorderBrush = UnselecttedBrush;
            }
        }

        public void AddToContainer(DeviceStatusItemControl control)
        {
            IMonitorItem item = control.Item;
            if(item.Placement== PlacementEnum.Image)
            {
                ContainerImage.Children.Add(control);
            }
            else if(item.Placement== PlacementEnum.Header)
            {
                ContainerHeader.Children.Add(control);
            }
            else if(item.Placement == PlacementEnum.Brief)
            {
                // Brief holds at most three controls, so a fourth brief item goes into the main
                // area.
                if (ContainerBrief.Children.Count < 3)
                    ContainerBrief.Children.Add(control);
                else ContainerMainArea.Children.Add(control);
            }
            else if(item.Placement == PlacementEnum.Tail)
            {
                ContainerTail.Children.Add(control);
            }
            else ContainerMainArea.Children.Add(control);
        }
        public void Refresh()
        {
            if (!refreshFinished)
            {
                ContainerImage.Children.Clear();
                ContainerHeader.Children.Clear();
                ContainerBrief.Children.Clear();
                ContainerMainArea.Children.Clear();
                foreach (var item in Entity.Items)
                {
                    // Items without a ControlType get no control and are skipped.
                    if (item.ControlType == null) continue;
                    // The type needs a public parameterless constructor and must derive from
                    // DeviceStatusItemControl. Item is assigned before AddToContainer because the
                    // routing reads its Placement.
                    DeviceStatusItemControl control = Activator.CreateInstance(item.ControlType) as DeviceStatusItemControl;
                    control.Item = item;
                    AddToContainer(control);
                }
                refreshFinished = true;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Entity.Viewer = this;
            LoadedFlag = true;
            // When Render is false, nothing is built here and Refresh has to be called later.
            if (Render) Refresh();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the back-reference stops the entity from pointing at a card that has left
            // the tree.
            Entity.Viewer = null;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ParentViewer.SelectItem(Entity);
            // On a double click, the first click has already selected the entity, so this only
            // adds the focus step.
            if (e.ClickCount == 2)
            {
                ParentViewer.FocusSelectItem(Entity);
            }
        }
    }
}
