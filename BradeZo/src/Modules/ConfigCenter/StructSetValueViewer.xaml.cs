/*
 * Renders a tree of ConfigSetValueViewer rows for Config.Root when the control loads. RenderItem
 * is recursive: the root itself gets no row and its children go into the given container. Each
 * other item gets a row, and its children go into that row's Container, so nesting in the panel
 * follows nesting in the config. RefreshExpand tells every row to check its expand button again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.ConfigCenter
{
    /// <summary>
    /// StructSetValueViewer.xaml 的交互逻辑
    /// </summary>
    public partial class StructSetValueViewer : UserControl
    {
        public event RefreshExpandEventHandler RefreshExpandEvent;
        public ConfigType Config { get; set; }
        public StructSetValueViewer()
        {
            InitializeComponent();
        }
        public void RefreshExpand()
        {
            RefreshExpandEvent?.Invoke(this, new RefreshExpandEventArgs());
        }
        public void RenderItem(StackPanel ParentContainer, ConfigItem item)
        {
            // A null item renders nothing, and so do items whose Children is null.
            if (item == null) return;
            if (!item.IsRoot)
            {
                ConfigSetValueViewer obj = new ConfigSetValueViewer(this, Config);
                obj.Item = item;
                ParentContainer.Children.Add(obj);
                if (item.Children?.Count > 0)
                {
                    foreach (var child in item.Children)
                    {
                        RenderItem(obj.Container, child);
                    }
                }
            }
            else
            {
                if (item.Children?.Count > 0)
                {
                    foreach (var child in item.Children)
                    {
                        RenderItem(ParentContainer, child);
                    }
                }
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SP_ColumnDefined.Children.Clear();
            // Drops subscribers from rows made on an earlier load before the rows are built again,
            // so old rows no longer react.
            RefreshExpandEvent = null;
            RenderItem(SP_ColumnDefined, Config.Root);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
    public class RefreshExpandEventArgs : EventArgs
    {
        public RefreshExpandEventArgs()
        {

        }
    }
    public delegate void RefreshExpandEventHandler(object sender, RefreshExpandEventArgs e);
}
