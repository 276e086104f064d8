/*
 * Attached property that, when set on a TreeView to a List<LeafItemContainer>, treats the list as
 * a path from root to target and walks the tree along it. At each level, the item containers are
 * compared with the list's first entry; a match either selects that item or expands it and
 * searches its children. The list is shortened from the front as levels match.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace BradeZo.Modules
{
    public class BindableSelectedItem
    {
        public static readonly DependencyProperty SelectedItemProperty =DependencyProperty.RegisterAttached("SelectedItem", typeof(object),typeof(BindableSelectedItem), new PropertyMetadata(null, OnSelectedItemPropertyChangedCallback));
        private static void OnSelectedItemPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a TreeView with a List<LeafItemContainer> value starts a search; any other
            // value is just stored.
            if (d == null) { return; }
            if (d is TreeView treeView)
            {
           if(e.NewValue is List<LeafItemContainer> searchContainer)
                    BrowseTreeViewItems(treeView, searchContainer, treeView.ItemContainerGenerator, treeView.Items);
            }
        }
        public static void SetSelectedItem(DependencyObject element, object value) { element.SetValue(SelectedItemProperty, value); }
        public static object GetSelectedItem(DependencyObject element) { return element.GetValue(SelectedItemProperty); }
        public static async Task<bool> BrowseTreeViewItems(TreeView treeView, List<LeafItemContainer> search, ItemContainerGenerator container, ItemCollection items)
        {
            for (int i = 0; i < container.Items.Count; i++)
            {
                TreeViewItem tvi;
                // Items without a generated TreeViewItem container are skipped.
                if (container.ContainerFromItem(items[i]) is not TreeViewItem)
                    continue;
                tvi = (TreeViewItem)container.ContainerFromItem(items[i]);
                // Comparing with == on object tests references, so the path must hold the tree's
                // own item instances.
                if(tvi.DataContext == search.FirstOrDefault())
                {
                    if(search.Count == 1)
                    {
                        tvi.IsSelected = true;
                        tvi.BringIntoView();
                    }
                    else
                    {
                        // Drop the matched level so the next level looks for the child. For
                        // example, the path [A, B, C] becomes [B, C] once A matches.
                        search.RemoveAt(0);
                        if (!tvi.IsExpanded)
                            tvi.IsExpanded = true;
                        // Expanding only queues container generation for the children. Polling
                        // until the containers exist lets ContainerFromItem find them in the
                        // recursive call.
                        while (tvi.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                        {
                            await Task.Delay(1);
                        }
                        if (await BrowseTreeViewItems(treeView, search, tvi.ItemContainerGenerator, tvi.Items))
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
