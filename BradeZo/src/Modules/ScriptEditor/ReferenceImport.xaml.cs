/*
 * Lets the user pick assembly references with four list views. Three views show the DotNet, Lib
 * and Local collections, which start as the CompilerAsset members of the same names, and the
 * fourth shows AssemblyReferenceCollection_Use as it is built. The Loaded handler binds each view
 * to its collection's ReferenceAssCollection property. The add and remove buttons move the
 * selected AssemblyReference items into or out of the use collection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// ReferenceImport.xaml 的交互逻辑
    /// </summary>
    public partial class ReferenceImport : UserControl
    {
        /// <summary>
        /// The source properties are settable, but only the values present when Loaded runs are
        /// bound; the properties raise no change notice, so a later assignment does not rebind.
        /// </summary>
        public AssemblyReferenceCollection AssemblyReferenceCollection_DotNet { get; set; } = CompilerAsset.AssemblyReferenceCollection_DotNet;
        public AssemblyReferenceCollection AssemblyReferenceCollection_Lib { get; set; } = CompilerAsset.AssemblyReferenceCollection_Lib;
        public AssemblyReferenceCollection AssemblyReferenceCollection_Local { get; set; } = CompilerAsset.AssemblyReferenceCollection_Local;
        /// <summary>
        /// Each control instance starts with its own empty collection.
        /// </summary>
        public AssemblyReferenceCollection AssemblyReferenceCollection_Use { get; set; } = new AssemblyReferenceCollection();


        public ReferenceImport()
        {
            InitializeComponent();
        }

        private void Btn_AddToUse_Click(object sender, RoutedEventArgs e)
        {
            // Selections from the three source lists are appended in this order: DotNet, then App,
            // then Local.
            foreach (var item in LV_DotNetLib.SelectedItems)
            {
                AssemblyReference ar = item as AssemblyReference;
                AssemblyReferenceCollection_Use.Add(ar);
            }
            foreach (var item in LV_AppLib.SelectedItems)
            {
                AssemblyReference ar = item as AssemblyReference;
                AssemblyReferenceCollection_Use.Add(ar);
            }
            foreach (var item in LV_LocalLib.SelectedItems)
            {
                AssemblyReference ar = item as AssemblyReference;
                AssemblyReferenceCollection_Use.Add(ar);
            }

            LV_DotNetLib.UnselectAll();
            LV_AppLib.UnselectAll();
        }

        private void Btn_RemoveFromUse_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing an item from the bound collection can
            // change LV_UsedLib.SelectedItems while it is being enumerated.
            List<AssemblyReference> mlst = new List<AssemblyReference>();
            foreach (var item in LV_UsedLib.SelectedItems)
            {
                AssemblyReference ar = item as AssemblyReference;
                mlst.Add(ar);
            }
            foreach (var item in mlst)
            {
                AssemblyReferenceCollection_Use.Remove(item);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // All four bindings are OneWay, so each list only reads its collection; changes come
            // from the button handlers acting on the collections directly.
            LV_DotNetLib.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ReferenceAssCollection") { Source = AssemblyReferenceCollection_DotNet, Mode = BindingMode.OneWay });
            LV_AppLib.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ReferenceAssCollection") { Source = AssemblyReferenceCollection_Lib, Mode = BindingMode.OneWay });
            LV_LocalLib.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ReferenceAssCollection") { Source = AssemblyReferenceCollection_Local, Mode = BindingMode.OneWay });
            LV_UsedLib.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ReferenceAssCollection") { Source = AssemblyReferenceCollection_Use, Mode = BindingMode.OneWay });

        }

    }
}
