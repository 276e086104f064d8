/*
 * Edits the station types in Global.Instance.StationTypes. Choosing a type copies its name into
 * the editor, highlights its stations on the canvas and lists them. Apply renames the chosen type,
 * or creates one when nothing is chosen. Add clears the choice so the next Apply creates a type,
 * and Delete removes the chosen one. selecttedItem carries the choice between these handlers, and
 * each action first checks the matching property-operation right.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Authority;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.View.Configs
{
    /// <summary>
    /// StationTypeEditor.xaml 的交互逻辑
    /// </summary>
    public partial class StationTypeEditor : UserControl
    {
        public StationTypeEditor()
        {
            InitializeComponent();

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is bound one-way to the global collection, so added and removed types
            // appear without manual refresh.
            LV_StationTypes.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("StationTypes") { Source = Global.Instance, Mode = BindingMode.OneWay });
        }

        /// <summary>
        /// The type currently being edited; null means the next Apply creates a new type.
        /// </summary>
        StationType selecttedItem = null;
        private void LV_AgvTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Read, true)) return;
            // A cleared selection, as Add causes, returns here without touching selecttedItem or
            // the canvas.
            if (LV_StationTypes.SelectedItem == null) return;
            selecttedItem = LV_StationTypes.SelectedItem as StationType;
            TB_Name.FindChild<TextBox>().Text = selecttedItem.Name;

            if (selecttedItem != null)
            {
                // The canvas selection is replaced by the views of this type's stations; each view
                // is redrawn, then the selection rectangle is drawn around them.
                Global.Canvas.ItemSelecttion.Clear();
                foreach (IStation s in selecttedItem.Stations)
                {
                    Global.Canvas.ItemSelecttion.Add(s.View);
                    s.View.SafeInvalidate();
                }
                Global.Canvas.DrawSelecttionRectangle();


                // The old binding is cleared before binding to the new type's Stations, so the
                // second list follows only the current choice.
                BindingOperations.ClearBinding(LV_AllStations, ItemsControl.ItemsSourceProperty);
                LV_AllStations.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Stations") { Source = selecttedItem, Mode = BindingMode.OneWay });
            }
        }



        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Modify, true)) return;
            
            if (TB_Name.FindChild<TextBox>().Text == "")
            {
                MessageBox.Show(CoreHelper.Map("必须配置分类名称"));
                
                return;
            }

            // The duplicate-name check runs only when creating or renaming. With type "A" chosen
            // and "A" in the box, Apply just keeps the name; with "B" in the box while another
            // type is already named "B", it is rejected.
            if ((selecttedItem == null || selecttedItem.Name != TB_Name.FindChild<TextBox>().Text) && Global.Instance.StationTypes.Where(x => x.Name == TB_Name.FindChild<TextBox>().Text).Count() > 0)
            {
                MessageBox.Show(CoreHelper.Map("分类名称不能相同"));
                return;
            }

            if (selecttedItem != null)
            {
                selecttedItem.Name = TB_Name.FindChild<TextBox>().Text;
            }
            else
            {
                StationType stationType = new StationType();
                stationType.Name = TB_Name.FindChild<TextBox>().Text;
                Global.Instance.StationTypes.Add(stationType);
                // The new type becomes the current choice, so a second Apply renames it instead of
                // adding another.
                selecttedItem = stationType;
            }

        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ConfigAreaClose();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Create, true)) return;
            
            // Both SelectedItem and SelectedIndex are reset, and selecttedItem is cleared here
            // because the selection handler ignores a null selection.
            LV_StationTypes.SelectedItem = null;
            TB_Name.FindChild<TextBox>().Text = "";
            LV_StationTypes.SelectedIndex = -1;
            selecttedItem = null;

           
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate,AuthorityOperateEnum.Delete, true)) return;
           
            if (selecttedItem == null) return;
            Global.Instance.StationTypes.Remove(selecttedItem);
            // With the choice cleared, the name still in the box would create a new type on the
            // next Apply.
            selecttedItem = null;
        }



        private void LV_AllStations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        private void ShowAll_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
