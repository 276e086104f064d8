/*
 * Edits the match-info entries of SelecttedStation in a list view plus two editors, a mode combo
 * box and a text box. Loading fills the combo box, copies the station's non-null entries into
 * CheckMatchInfos for the list view and starts a blank draft entry. The newCreate flag decides
 * whether Apply adds SelectionMatchInfo to the station's list or only updates it in place. After
 * every add, edit or delete, the list is copied again and rebound. SelecttedStation must be set
 * before the window loads.
 */
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Modules
{
    /// <summary>
    /// StationMatchPointWin.xaml 的交互逻辑
    /// </summary>
    public partial class StationMatchPointWin : Window
    {
        /// <summary>
        /// Filtered copy of the station's entries, replaced with a new list on each refresh rather
        /// than changed in place.
        /// </summary>
        public List<StationMatchInfo> CheckMatchInfos { get; set; } = new List<StationMatchInfo>();
        /// <summary>
        /// True while SelectionMatchInfo is a draft that is not yet in the station's list.
        /// </summary>
        bool newCreate = false;
        public StationMatchPointWin()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Read by Window_Loaded, so it must be assigned before the window is shown.
        /// </summary>
        public IStation SelecttedStation { get; set; }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if(SelectionMatchInfo==null)
                return;
            // The flag is cleared after the add, so pressing Apply again updates the same object
            // instead of adding it a second time.
            if (newCreate)
            {
                SelectionMatchInfo.MatchInfo = (CB_MatchInfo.FindChild<TextBox>(null) as TextBox).Text;
                // SelectedIndex is cast straight to the enum, so the order of the combo items
                // fixes which mode each index means.
                SelectionMatchInfo.MatchMode= (StationMatchInfoModeEnum)(CB_Source.FindChild<ComboBox>(null)as ComboBox).SelectedIndex;
                SelecttedStation.StationMatchInfos.Add(SelectionMatchInfo);
                newCreate = false;
            }
            else
            {
                SelectionMatchInfo.MatchInfo = (CB_MatchInfo.FindChild<TextBox>(null) as TextBox).Text;
                SelectionMatchInfo.MatchMode = (StationMatchInfoModeEnum)(CB_Source.FindChild<ComboBox>(null) as ComboBox).SelectedIndex;

            }
            // Clearing and then setting the binding makes the list view read the new list instance
            // assigned to CheckMatchInfos.
            BindingOperations.ClearBinding(LV_MarkInfos, ListView.ItemsSourceProperty);
            CheckMatchInfos = SelecttedStation.StationMatchInfos.Where(x => x != null).ToList();
            LV_MarkInfos.SetBinding(ListView.ItemsSourceProperty, new Binding("CheckMatchInfos") { Source = this, Mode = BindingMode.OneWay });
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (CB_Source.FindChild<ComboBox>(null)as ComboBox).Items.Add(CoreHelper.Map("地标信息"));
            (CB_Source.FindChild<ComboBox>(null) as ComboBox).Items.Add(CoreHelper.Map("站点地标"));
            (CB_Source.FindChild<ComboBox>(null) as ComboBox).SelectedIndex = 0;
            BindingOperations.ClearBinding(LV_MarkInfos, ListView.ItemsSourceProperty);
            CheckMatchInfos = SelecttedStation.StationMatchInfos.Where(x => x != null).ToList();
            LV_MarkInfos.SetBinding(ListView.ItemsSourceProperty, new Binding("CheckMatchInfos") { Source = this, Mode = BindingMode.OneWay });
            // A blank draft means Apply creates a new entry when no row has been picked.
            SelectionMatchInfo = new StationMatchInfo();
            newCreate = true;

        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove returns only once the mouse button is released, and a left-button-up event
            // is then raised on the window by hand.
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            { RoutedEvent = MouseLeftButtonUpEvent });
        }

        public StationMatchInfo SelectionMatchInfo { get; set; }
        private void LV_MarkInfos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as after the list is rebound, keeps the current entry and the
            // editor contents.
            if (LV_MarkInfos.SelectedItem == null)
                return;
            SelectionMatchInfo = LV_MarkInfos.SelectedItem as StationMatchInfo;
            (CB_Source.FindChild<ComboBox>(null) as ComboBox).SelectedIndex = (int)SelectionMatchInfo.MatchMode;
            (CB_MatchInfo.FindChild<TextBox>(null) as TextBox).Text = SelectionMatchInfo.MatchInfo;
            // The picked row is already in the station's list, so Apply edits it in place.
            newCreate = false;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (SelectionMatchInfo == null)
                return;
            SelecttedStation.StationMatchInfos.Remove(SelectionMatchInfo);
            // After removal a fresh draft replaces the old reference, so Apply cannot act on the
            // removed entry.
            SelectionMatchInfo = new StationMatchInfo();
            newCreate = true;
            BindingOperations.ClearBinding(LV_MarkInfos, ListView.ItemsSourceProperty);
            CheckMatchInfos = SelecttedStation.StationMatchInfos.Where(x=>x!=null).ToList();
            LV_MarkInfos.SetBinding(ListView.ItemsSourceProperty, new Binding("CheckMatchInfos") { Source = this, Mode = BindingMode.OneWay });
        }

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            // The new entry's default mode and text are pushed into the editors, and the entry is
            // added only on Apply.
            SelectionMatchInfo = new StationMatchInfo();
            
            (CB_Source.FindChild<ComboBox>(null) as ComboBox).SelectedIndex = (int)SelectionMatchInfo.MatchMode;
            (CB_MatchInfo.FindChild<TextBox>(null) as TextBox).Text = SelectionMatchInfo.MatchInfo;
            newCreate = true;
        }
    }
}
