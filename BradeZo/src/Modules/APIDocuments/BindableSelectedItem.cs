using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BradeZo.Modules.APIDocuments
{
    /// <summary>
    /// This class is an item which gives the ability to make properties from the TreeView bindable.
    /// </summary>
    public class BindableSelectedItem
    {
        /// <summary>
        /// This property gives the ability to make SelectedItem bindable.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
                               DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(BindableSelectedItem), new PropertyMetadata(null, OnSelectedItemPropertyChangedCallback));


        #region Callbacks

        /// <summary>
        /// This callback selects the item given by the new value in the TreeView.
        /// </summary>
        /// <param name="d">The TreeView.</param>
        /// <param name="e">The APIInformations.</param>
        private static void OnSelectedItemPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is null) return;
            TreeView? tree = d as TreeView;
            if (tree != null)
            {
                // Any other value type leaves search null.
                var search = e.NewValue as List<APIInfoItemContainer>;
                // The walk is started without being awaited, so the callback returns before the
                // item is selected.
                BrowseTreeViewItems(tree, search, tree.ItemContainerGenerator, tree.Items);
            }
        }


        /// <summary>
        /// Sets the current item to element.
        /// </summary>
        /// <param name="element">The dependency Object.</param>
        /// <param name="value">The Value.</param>
        public static void SetSelectedItem(DependencyObject element, object value)
        {
            element.SetValue(SelectedItemProperty, value);
        }


        /// <summary>
        /// Get the selected Item from the TreeView.
        /// </summary>
        /// <param name="element">Dependency Object.</param>
        /// <returns>The selected Item.</returns>
        public static object GetSelectedItem(DependencyObject element)
        {
            return element.GetValue(SelectedItemProperty);
        }


        /// <summary>
        /// Go through the treeview and search for the right item.
        /// </summary>
        /// <param name="treeView">The TreeView.</param>
        /// <param name="search">The search APIInfoItemContainer.</param>
        /// <param name="container">The container.</param>
        /// <param name="items">The collection of items.</param>
        public static async Task<bool> BrowseTreeViewItems(TreeView treeView, List<APIInfoItemContainer>? search, ItemContainerGenerator container, ItemCollection items)
        {
            for (int i = 0; i < container.Items.Count; i++)
            {
                // Items without a generated container, such as virtualized ones, are skipped.
                if (container.ContainerFromItem(items[i]) is not TreeViewItem tvi)
                {
                    continue;
                }

                // DataContext is typed object, so == here compares references, not values.
                if (tvi.DataContext == search.FirstOrDefault())
                {
                    // One element left means this is the last level of the path.
                    if (search.Count == 1)
                    {
                        tvi.IsSelected = true;
                        tvi.BringIntoView();
                    }
                    else
                    {
                        // The path list is consumed in place, one level per recursion, so the
                        // caller's list is shortened; a path of three items ends holding only the
                        // final item.
                        search.RemoveAt(0);
                        if (!tvi.IsExpanded)
                        {
                            tvi.IsExpanded = true;
                        }

                        // Expanding only requests child containers, which are generated later, so
                        // the loop yields until they exist; until then ContainerFromItem on the
                        // children would return null.
                        while (tvi.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                        {
                            await Task.Delay(1);
                        }
                        if (await BrowseTreeViewItems(treeView, search, tvi.ItemContainerGenerator, tvi.Items)) return true;
                    }

                }
            }
            return false;
        }


        #endregion  
    }

}
