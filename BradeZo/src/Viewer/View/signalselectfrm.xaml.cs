/*
 * Lets the user build a list of signals: all known signals from the statically imported SIGNALs
 * collection are shown in LV_Signals, and the chosen ones in LV_UsedSignals. Selectted is the
 * result list; a caller can fill it before the window loads so those signals appear as already
 * chosen. Add and Remove change Selectted and LV_UsedSignals together so the two stay in step.
 */
using BradeZo.Model;
using BradeZo.Modules.Authority;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static BradeZo.Model.API;
using System.Collections.Generic;
namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SIGNALSelectFrm.xaml 的交互逻辑
    /// </summary>
    public partial class SIGNALSelectFrm : Window
    {
        /// <summary>
        /// Read by the caller after the window closes; items added to it before Loaded are copied
        /// into LV_UsedSignals when the window loads.
        /// </summary>
        internal List<SIGNALType> Selectted { get; set; } = new List<SIGNALType>();
        public SIGNALSelectFrm()
        {
            InitializeComponent();
        }
        private void Apply_Click(object sender, RoutedEventArgs e)
        {

        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lists are filled by appending to Items, so they are built here at load time
            // rather than through binding.
            foreach (var item in SIGNALs)
            {
                LV_Signals.Items.Add(item);
            }
            foreach(var item in Selectted)
            {
                LV_UsedSignals.Items.Add(item);
            }
        }

        private void ItemSelecttion_SelectionChanged(object sender, ItemSelecttion.SelectionChangedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
            {
                return;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void LV_Signals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void LV_UsedSignals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if(LV_Signals.SelectedItem !=null)
            {
                // The same selected item goes into both Selectted and LV_UsedSignals, so
                // Remove_Click can later find it in both by reference.
                Selectted.Add(LV_Signals.SelectedItem as SIGNALType);
                LV_UsedSignals.Items.Add(LV_Signals.SelectedItem);
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (LV_UsedSignals.SelectedItem != null)
            {
                // List.Remove drops only the first matching entry, and nothing happens if the item
                // is not in Selectted.
                Selectted.Remove(LV_UsedSignals.SelectedItem as SIGNALType);
                LV_UsedSignals.Items.Remove(LV_UsedSignals.SelectedItem );
            }
        }
    }
}
