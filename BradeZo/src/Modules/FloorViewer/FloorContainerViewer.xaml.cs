/*
 * Shows one FloorViewerItem for each network in Global.Instance.WareHouseNetworks, followed by one
 * for Global.Instance.CurrentNetwork, and marks the item whose network is
 * Global.Instance.CurrentAdditionNetwork. Loading fills the panel and subscribes to the collection
 * and to Global.Instance property changes, and unloading removes both handlers. Adds, removes and
 * becoming visible rebuild the whole panel through Refresh. A change of CurrentAdditionNetwork
 * only re-marks the existing items. Both paths run through ThreadInvoker.Instance.RunByUiThread.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.FloorViewer
{
    /// <summary>
    /// FloorContainerViewer.xaml 的交互逻辑
    /// </summary>
    public partial class FloorContainerViewer : UserControl
    {
        public FloorContainerViewer()
        {
            InitializeComponent();
        }

        public void Init()
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unlike Refresh, this build does not call ActiveDo on the items it creates.
            Panel.Children.Clear();
            foreach (INetwork fl in Global.Instance.WareHouseNetworks)
            {
                FloorViewerItem? fi = new FloorViewerItem();
                fi.Network = fl;
                Panel.Children.Add(fi);
            }
            FloorViewerItem? fi_1 = new FloorViewerItem();
            fi_1.Network = Global.Instance.CurrentNetwork;
            Panel.Children.Add(fi_1);
            Global.Instance.WareHouseNetworks.CollectionChanged += WareHouseNetworks_CollectionChanged;
            Global.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        private void Instance_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Global.Instance.CurrentAdditionNetwork))
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    foreach (var c in Panel.Children)
                    {
                        // The as-cast relies on the panel holding only FloorViewerItem children,
                        // which is all this class adds; any other child would leave fic null here.
                        var fic = c as FloorViewerItem;
                        if (fic.Network == Global.Instance.CurrentAdditionNetwork)
                            fic.ActiveDo(true);
                        else
                            fic.ActiveDo(false);
                    }
                });
            }
        }

        private void WareHouseNetworks_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove rebuild the panel; Replace, Move and Reset actions are ignored.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                Refresh();
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                Refresh();
            }
        }

        /// <summary>
        ///  刷新
        /// </summary>
        public void Refresh()
        {
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                // Clearing and rebuilding discards the old items, so every item is created fresh
                // for its network.
                Panel.Children.Clear();
                foreach (INetwork fl in Global.Instance.WareHouseNetworks)
                {
                    FloorViewerItem? fi = new FloorViewerItem();
                    fi.Network = fl;
                    Panel.Children.Add(fi);
                }
                FloorViewerItem? fi_1 = new FloorViewerItem();
                fi_1.Network = Global.Instance.CurrentNetwork;
                Panel.Children.Add(fi_1);

                // Each item whose network equals CurrentAdditionNetwork gets ActiveDo(true) and
                // the rest get ActiveDo(false); if none match, all are made inactive.
                foreach (var c in Panel.Children)
                {
                    var fic = c as FloorViewerItem;
                    if (fic.Network == Global.Instance.CurrentAdditionNetwork)
                        fic.ActiveDo(true);
                    else
                        fic.ActiveDo(false);
                }
            });
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handlers stops Global.Instance from holding this control through its
            // events and from rebuilding a panel that is no longer shown.
            Global.Instance.WareHouseNetworks.CollectionChanged -= WareHouseNetworks_CollectionChanged;
            Global.Instance.PropertyChanged -= Instance_PropertyChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Refresh();
            }
        }
    }
}
