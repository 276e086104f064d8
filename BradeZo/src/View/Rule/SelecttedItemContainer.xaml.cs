/*
 * Edits a list parameter by picking objects on the map canvas. While the picker is on, the side
 * list and the editor canvas are hidden. Each single selection on Global.Canvas whose type equals
 * the list's element type, or implements it as an interface, then becomes a row and a list entry.
 * AddToPanel and RemoveFromPanel keep the rows and the model's list in step. Loaded subscribes to
 * canvas selection and Unloaded unsubscribes, so each load needs a matching unload.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static BradeZo.Model.Global;

namespace BradeZo.View.Rule
{
    public partial class SelecttedItemContainer : RuleParaEditorUserControl
    {
        private Brush BrushBtnSelectted = CoreHelper.ToBrush("#F08000");
        private Brush BrushBtnUnSelectted = CoreHelper.ToBrush("#505050");
        /// <summary>
        /// ItemSelecttion_SelectionChanged ignores every canvas selection while this is false.
        /// </summary>
        public bool PickerEnable { get; set; } = false;

        public SelecttedItemContainer()
        {
            InitializeComponent();
        }
        private void Btn_PickerInMap_Click(object sender, RoutedEventArgs e)
        {
            // Toggles picking. Parent must be set; EditorParent may be null.
            if (!PickerEnable)
            {
                PickerEnable = true;
                Parent.HideSideList();
                EditorParent?.HideCanvas();
                Btn_PickerInMap.Background = BrushBtnSelectted;
            }
            else
            {
                PickerEnable = false;
                Parent.ShowSideList();
                EditorParent?.ShowCanvas();
                Btn_PickerInMap.Background = BrushBtnUnSelectted;
            }
        }

        private void Btn_ClearAll_Click(object sender, RoutedEventArgs e)
        {
            // The rows and the list are cleared together, and the same list instance is stored
            // again.
            SP_Contaniner.Children.Clear();
            var list = Model.GetValue() as IList;
            list.Clear();
            Model.SetValue(list);
        }

        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Name.Text = Model.ShowName;
            // The subscription is made again on each load, and Unloaded removes it.
            Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;
            if (Model.GenericType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = Model.GetValue() as IList;
                if (list == null)
                {
                    list = Activator.CreateInstance(Model.GenericType.GetGenericTypeDefinition().MakeGenericType(Model.GenericType.GenericTypeArguments)) as IList;
                    Model.SetValue(list);
                }
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        // Passes false because these items are already in the list; true would add
                        // each one a second time.
                        AddToPanel(item, false);
                    }
                }
            }
        }

        public void AddToPanel(object obj, bool addToValue = true)
        {
            // Rows are compared by reference to their Model, so picking the same object again adds
            // nothing. Every child is expected to be an ObjectSelecttedItemViewer.
            if (SP_Contaniner.Children.Cast<ObjectSelecttedItemViewer>().Where(x => x.Model == obj).Count() == 0)
            {
                var item = new ObjectSelecttedItemViewer(obj);
                item.Parent = this;
                SP_Contaniner.Children.Add(item);
                var list = Model.GetValue() as IList;
                // The list is the instance held by the model, so adding to it changes the
                // parameter value directly.
                if (addToValue) list.Add(obj);
            }
        }
        public void RemoveFromPanel(ObjectSelecttedItemViewer item)
        {
            // The row and its object are removed only when a row with that model is present.
            if (SP_Contaniner.Children.Cast<ObjectSelecttedItemViewer>().Where(x => x.Model == item.Model).Count() > 0)
            {
                SP_Contaniner.Children.Remove(item);
                var list = Model.GetValue() as IList;
                list.Remove(item.Model);
            }
        }
        private void ItemSelecttion_SelectionChanged(object sender, BradeZo.Viewer.View.ItemSelecttion.SelectionChangedEventArgs e)
        {
            if (!PickerEnable) return;
            if (e.ItemSelecttion.Single != null)
            {
                if (Model.GenericType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var findType = Model.GenericType.GenericTypeArguments[0];
                    // Exact type match, for example when the element type is a view class and that
                    // view is selected.
                    if (e.ItemSelecttion.Single.GetType() == findType)
                    {
                        AddToPanel(e.ItemSelecttion.Single);
                    }
                    else
                    {
                        // Otherwise the element type must be an interface implemented by the
                        // selection. A subclass of a non-interface element type is not accepted.
                        if (e.ItemSelecttion.Single.GetType().GetInterfaces().Contains(findType))
                        {
                            AddToPanel(e.ItemSelecttion.Single);
                        }
                    }
                }
            }
        }

        private void RuleParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ItemSelecttion.SelectionChanged -= ItemSelecttion_SelectionChanged;
        }
    }
}
