/*
 * Edits a list parameter by choosing entries in a multi-select combo box. On load it offers the
 * display texts of all AGVs or stations, makes sure the model holds a list, and preselects the
 * entries already in it. Later selection changes map each text back to an object through
 * Global.Instance.SimpleSerializes and add it to the model's list or remove it. The list instance
 * stays in the model and is changed in place.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.UControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BradeZo.View.Rule
{
    public partial class MultiComboBoxViewer : RuleParaEditorUserControl
    {
        public MultiComboBoxViewer()
        {
            InitializeComponent();
        }

        private void Btn_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Each addition goes through SelectionChanged, so the model list fills as well once
            // Loaded has attached the handler.
            foreach (var item in MCBX_Container.Items)
            {
                MCBX_Container.SelectedItems.Add(item);
            }
        }

        private void Btn_ClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Clearing reports every item as removed, which empties the model list through
            // SelectionChanged.
            MCBX_Container.SelectedItems.Clear();
        }
        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = Model.ShowName;
            // Only List<> parameters get options and a value; for other types only the name is
            // shown.
            if (Model.GenericType.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (Model.GenericType.GenericTypeArguments[0] == typeof(IAgv))
                {
                    MCBX_Container.ItemsSource = Global.Instance.Agvs.Select(x => x.ShowText).ToList();
                }
                else if (Model.GenericType.GenericTypeArguments[0] == typeof(IStation))
                {
                    MCBX_Container.ItemsSource = Global.Instance.Stations.Select(x => x.ShowText).ToList();
                }
                var list = Model.GetValue() as IList;
                if (list == null)
                {
                    // Builds an empty list of the same closed type, for example List<IAgv>, and
                    // stores it so that the selection handler always has a list to change.
                    list = Activator.CreateInstance(Model.GenericType.GetGenericTypeDefinition().MakeGenericType(Model.GenericType.GenericTypeArguments)) as IList;
                    Model.SetValue(list);
                }
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        try
                        {
                            IItem convertedItem = item as IItem;
                            // Items are preselected by their display text, because the combo box
                            // holds strings and not the objects themselves.
                            if (convertedItem != null) MCBX_Container.SelectedItems.Add(convertedItem.ShowText);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            // Attached only after the preselection, so that adding those entries does not write
            // them back into the list.
            MCBX_Container.SelectionChanged += MCBX_Container_SelectionChanged;
        }

        private void MCBX_Container_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var addItem in e.AddedItems)
            {
                // The match is made on ShowText, and the first object with that text wins when
                // several share it.
                var find = Global.Instance.SimpleSerializes.OfType<IItem>().Where(x => x.ShowText == addItem).FirstOrDefault();
                if (find != null)
                {
                    var list = Model.GetValue() as IList;
                    // The Contains check keeps the same object from being added twice.
                    if (!list.Contains(find)) list.Add(find);
                }
            }
            foreach (var removeItem in e.RemovedItems)
            {
                // An item is dropped from the list only if no entry with that text is still
                // selected.
                if (MCBX_Container.SelectedItems.IndexOf(removeItem) == -1)
                {
                    var find = Global.Instance.SimpleSerializes.OfType<IItem>().Where(x => x.ShowText == removeItem).FirstOrDefault();
                    if (find != null)
                    {
                        var list = Model.GetValue() as IList;
                        list.Remove(find);
                    }
                }
            }

        }
    }
}
