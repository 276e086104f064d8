/*
 * Lets the user pick several AGVs or stations for a parameter whose Model.GenericType is a List<>
 * of IAgv or IStation. The combo box holds each item's ShowText, not the items themselves. On load
 * the current list is shown as selected texts. Each selection change is mapped back to objects
 * looked up by ShowText in Global.Instance.SimpleSerializes, which are then added to or removed
 * from the model's own list in place. Reading and modifying are gated by
 * communication-configuration rights.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Authority;
using BradeZo.UControl;
using System;
using System.Collections;
using System.Linq;
using System.Windows.Controls;

namespace BradeZo.View.Commu
{
    public partial class MultiComboBoxViewer : ParaEditorUserControl
    {
        public MultiComboBoxViewer()
        {
            InitializeComponent();
        }

        private void Btn_SelectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Select all and clear only change SelectedItems; in this class the model list is
            // edited only in MCBX_Container_SelectionChanged.
            foreach (object obj in MCBX_Container.Items)
            {
                MCBX_Container.SelectedItems.Add(obj);
            }
        }

        private void Btn_ClearAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MCBX_Container.SelectedItems.Clear();
        }

        private void RuleParaEditorUserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Without read rights the name and items are never filled in.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Read,true)) return;

            TBK_Name.Text = Model.ShowName;

            // Only List<> parameters are handled here; for element types other than IAgv or
            // IStation the items source stays unset.
            if (Model.GenericType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
            {
                if (Model.GenericType.GenericTypeArguments[0] == typeof(IAgv))
                {
                    MCBX_Container.ItemsSource = Global.Instance.Agvs.Select(x => x.ShowText).ToList();
                }
                else if (Model.GenericType.GenericTypeArguments[0] == typeof(IStation))
                {
                    MCBX_Container.ItemsSource = Global.Instance.Stations.Select(x => x.ShowText).ToList();
                }

                IList listObj = Model.GetValue() as IList;
                if (listObj == null)
                {
                    // A missing list is replaced by a new empty list of the same closed type, such
                    // as List<IStation>, and stored in the model so later selection changes have a
                    // list to edit.
                    listObj = Activator.CreateInstance(Model.GenericType.GetGenericTypeDefinition().MakeGenericType(Model.GenericType.GenericTypeArguments)) as IList;
                    Model.SetValue(listObj);
                }

                if (listObj != null)
                {
                    foreach (var obj in listObj)
                    {
                        try
                        {
                            IItem item = obj as IItem;
                            // Entries that are not IItem are skipped; the rest are selected by
                            // their ShowText.
                            if (item != null)
                                MCBX_Container.SelectedItems.Add(item.ShowText);
                        }
                        catch { }
                    }
                }
            }
        }

        private void MCBX_Container_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify,true)) return;

            foreach (var addItem in e.AddedItems)
            {
                // Texts map back to objects by ShowText equality, taking the first match, so two
                // items sharing a ShowText resolve to the same object. The Contains check keeps
                // the list free of duplicates.
                var obj = Global.Instance.SimpleSerializes.OfType<IItem>().Where(x => object.Equals(x.ShowText, addItem)).FirstOrDefault();
                if (obj != null)
                {
                    IList listObj = Model.GetValue() as IList;
                    if (!listObj.Contains(obj)) listObj.Add(obj);
                }
            }

            foreach (var removeItem in e.RemovedItems)
            {
                var obj = Global.Instance.SimpleSerializes.OfType<IItem>().Where(x => object.Equals(x.ShowText, removeItem)).FirstOrDefault();
                if (obj != null)
                {
                    IList listObj = Model.GetValue() as IList;
                    // Removing an object that is not in the list leaves the list unchanged.
                    listObj.Remove(obj);
                }
            }
        }
    }
}
