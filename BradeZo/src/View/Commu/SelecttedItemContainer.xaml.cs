/*
 * Edits a Para whose value is either one object or a List<> of objects picked on the map canvas.
 * On Loaded it shows the parameter name and subscribes to canvas selection. It also creates an
 * empty list if one is needed and shows one ObjectSelecttedItemViewer per existing value. While
 * the picker is on, each matching canvas selection goes through AddToPanel, which updates both the
 * panel and the value. Removal runs through RemoveFromPanel, and Unloaded unsubscribes. Each path
 * first checks a CommuConfig right: Read, Create, Modify or Delete.
 */
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BradeZo.Model.Commu;
using BradeZo.Model;
using static BradeZo.Viewer.View.ItemSelecttion;
using BradeZo.Modules.Authority;

namespace BradeZo.View.Commu
{
    /// <summary>
    /// SelecttedItemContainer.xaml 的交互逻辑
    /// </summary>
    public partial class SelecttedItemContainer : ParaEditorUserControl
    {
        /// <summary>
        /// Off by default, so canvas selections are ignored until the map-picker button turns it
        /// on.
        /// </summary>
        public bool PickerEnable { get; set; } = false;

        private Brush BrushBtnSelectted = CoreHelper.ToBrush("#F08000");
        private Brush BrushBtnUnSelectted = CoreHelper.ToBrush("#505050");

        public SelecttedItemContainer()
        {
            InitializeComponent();
        }

        private void Btn_PickerInMap_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips picking mode and recolours the button to show the new state.
            if (!PickerEnable)
            {
                PickerEnable = true;
                Btn_PickerInMap.Background = BrushBtnSelectted;
            }
            else
            {
                PickerEnable = false;
                Btn_PickerInMap.Background = BrushBtnUnSelectted;
            }
        }

        private void Btn_ClearAll_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Delete))
                return;
            SP_Contaniner.Children.Clear();
            // In list mode the same list instance is emptied in place and passed back to SetValue,
            // so every holder of that reference sees it empty.
            if (Model.GetValue() is IList)
            {
                IList selectResult = Model.GetValue() as IList;
                selectResult.Clear();
                
                Model.SetValue(selectResult);
            }
            else
            {
               
                Model.SetValue(null);
            }
        }
        private void RuleParaEditorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without Read rights nothing is shown and no subscription is made; the later -= in
            // Unloaded is then a no-op.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Read))
                return;
            TBK_Name.Text = Model.ShowName;
            Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;

            // List mode needs a constructed List<T>. For example, a List<IStation> parameter with
            // a null value gets a new empty List<IStation> stored before its entries are shown.
            if (Model.GenericType.GenericTypeArguments.Count() > 0 && Model.GenericType.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList selectResult = Model.GetValue() as IList;
                if (selectResult == null)
                {
                    // Rebuilds the exact List<T> from its definition and type arguments, because T
                    // is known only at run time.
                    selectResult =  Activator.CreateInstance(Model.GenericType.GetGenericTypeDefinition().MakeGenericType(Model.GenericType.GenericTypeArguments)) as IList;
                    Model.SetValue(selectResult);
                    
                }

                if (selectResult != null)
                {
                    foreach (var item in selectResult)
                    {
                        // addToValue is false because these items are already in the list;
                        // appending them again would duplicate them. AddToPanel still requires
                        // Create rights, so without them existing items are not shown.
                        AddToPanel(item, false);
                    }
                }
            }
            else if (Model.GetValue() != null && (Model.GenericType == Model.GetValue().GetType() || Model.GenericType == Model.GetValue().GetType().BaseType))
            {
                object? selectResult = Model.GetValue();
                if (selectResult != null)

                    AddToPanel(selectResult, false);
            }
            else if (Model.GetValue() != null && Model.GenericType == typeof(Model.Commu.DevWithIpInfo))
            {
                object? selectResult = Model.GetValue();

                if (selectResult != null)
                    AddToPanel(selectResult, false);
            }
        }

        public void AddToPanel(object obj, bool addToValue = true)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Create))
                return;
            // The mode is decided by the current value rather than GenericType, so a list-typed
            // Para whose value is still null is treated as single here.
            if (Model.GetValue() is IList)
            {
                // Duplicates are found by reference on each entry's Model; the Cast throws if the
                // panel holds any other kind of child.
                if (SP_Contaniner.Children.Cast<ObjectSelecttedItemViewer>().Where(x=> x.Model == obj).Count() == 0)
                {
                    var item = new ObjectSelecttedItemViewer(obj);
                    item.Parent = this;
                    SP_Contaniner.Children.Add(item);
                    IList selectResult = Model.GetValue() as IList;
                    if (addToValue)
                        selectResult.Add(obj);
                }
            }
            else
            {
                // Single mode keeps only one entry, and the value is replaced even when addToValue
                // is false.
                SP_Contaniner.Children.Clear();
                var item = new ObjectSelecttedItemViewer(obj);
                item.Parent = this;
                

                SP_Contaniner.Children.Add(item);
                // A canvas drawing picked for a DevWithIpInfo parameter is wrapped, with its Model
                // becoming Dev. The panel entry keeps the drawing itself while the stored value
                // holds the wrapper.
                if (Model.GenericType == typeof(DevWithIpInfo) && (obj.GetType().BaseType == typeof(BaseItemView) || obj.GetType().BaseType == typeof(SDrawing)))
                {
                    DevWithIpInfo model;
                    model = new DevWithIpInfo() { Dev = ((obj as SDrawing).Model) };
                    Model.SetValue(model);
                }
                else
                {
                    Model.SetValue(obj);
                }
            }
        }

        public void RemoveFromPanel(ObjectSelecttedItemViewer item)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Delete))
                return;
            // List mode removes the model from the stored list in place without calling SetValue;
            // single mode clears the value to null.
            if (SP_Contaniner.Children.Cast<ObjectSelecttedItemViewer>().Where(x => x.Model == item.Model).Count() > 0)
            {
                SP_Contaniner.Children.Remove(item);
                if (Model.GetValue() is IList)
                {
                    IList selectResult = Model.GetValue() as IList;
                    selectResult.Remove(item.Model);
                }
                else
                {
                    Model.SetValue(null);
                }
            }
        }

        private void ItemSelecttion_SelectionChanged(object sender, ItemSelecttion.SelectionChangedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig,AuthorityOperateEnum.Modify))
                return;
            if (!PickerEnable)
                return;
            // Nothing happens when Single is null.
            if (e.ItemSelecttion.Single != null)
            {
                Type singleItemType = e.ItemSelecttion.Single.GetType();

                // A List<T> parameter accepts the item when its type is T, implements T, or has T
                // as immediate base type; anything else is ignored.
                if (Model.GenericType.GenericTypeArguments.Count() > 0 && Model.GenericType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type tp = Model.GenericType.GenericTypeArguments[0];
                    if (e.ItemSelecttion.Single.GetType() == tp)
                    {
                        AddToPanel(e.ItemSelecttion.Single);
                    }
                    else if (e.ItemSelecttion.Single.GetType().GetInterfaces().Contains(tp))
                    {
                        AddToPanel(e.ItemSelecttion.Single);
                    }
                    else if (e.ItemSelecttion.Single.GetType().BaseType == tp)
                    {
                        AddToPanel(e.ItemSelecttion.Single);
                    }
                }
                else if (Model.GenericType == singleItemType || Model.GenericType == singleItemType.BaseType)
                {
                    AddToPanel(e.ItemSelecttion.Single);
                }
                else if (Model.GenericType == typeof(DevWithIpInfo) && (singleItemType.BaseType == typeof(BaseItemView) || singleItemType.BaseType == typeof(SDrawing)))
                {
                    AddToPanel(e.ItemSelecttion.Single);
                }
            }
        }

        private void ParaEditorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching from the long-lived canvas selection stops it from calling into, and
            // keeping alive, an editor that is no longer shown.
            Global.Canvas.ItemSelecttion.SelectionChanged -= ItemSelecttion_SelectionChanged;
        }
    }
}
