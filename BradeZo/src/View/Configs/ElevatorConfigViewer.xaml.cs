/*
 * Edits elevator configurations and their floors. The elevator list is bound to
 * ElevatorConfigCollection.Instance. Selecting a configuration shows its name and binds its Floors
 * to a second list. Selecting a floor loads its number, name and dot into editable fields. Every
 * handler except the combo box one first calls Model.Global.Instance.AuthorityAccess and returns
 * silently if refused. New configurations and floors are built in memory by the Add handlers and
 * joined to their owners only when the matching Apply handler runs, with AddElevator and AddFloor
 * marking that pending state.
 */
namespace BradeZo.View.Configs
{
    using BradeZo.Model;
    using BradeZo.Modules.Authority;
    using BradeZo.Modules.ElevatorDir;
    using BradeZo.UControl;
    using BradeZo.Viewer.View;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// ElevatorConfigViewer.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ElevatorConfigViewer : UserControl
    {
        /// <summary>
        /// True after AddFloor_Click until ApplyFloor_Click adds the new floor; selecting an
        /// existing floor clears it so Apply only updates that floor.
        /// </summary>
        private bool AddFloor = false;
        /// <summary>
        /// True after Add_Click until Apply_Click adds the new configuration; selecting an existing
        /// configuration clears it.
        /// </summary>
        private bool AddElevator = false;
        /// <summary>
        /// Configuration being edited: either the one selected in LV_Elevators or a new one not yet
        /// in any collection; LV_Floors is bound to its Floors.
        /// </summary>
        private ElevatorConfigType selecttedElevatorConfig = null;
        private ElevatorFloor selecttedElevatorFloor = null;
        /// <summary>
        /// Dot picked in CB_DotInfo, kept apart from the floor so the choice is written only by
        /// ApplyFloor_Click.
        /// </summary>
        private DotInfo selecttedDotInfo = null;

        public ElevatorConfigViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the elevator list one-way to the shared collection and disables every edit field
        /// until Add_Click or a selection gives something to edit.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.LV_Elevators.SetBinding(ListView.ItemsSourceProperty, new Binding("Configs") { Source = ElevatorConfigCollection.Instance, Mode = BindingMode.OneWay });

            this.Btn_Save.IsEnabled = false;
            this.TB_ElevatorName.IsEnabled = false;

            this.TB_FloorNumber.IsEnabled = false;
            this.TB_FloorName.IsEnabled = false;
            this.CB_DotInfo.IsEnabled = false;
            this.Btn_SaveFloor.IsEnabled = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.ConfigAreaClose();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Create)) return;

            // 전체 초기화
            this.TB_ElevatorName.Text = "";

            // Clearing the binding drops the previous configuration's floors before the new empty
            // configuration is bound below.
            BindingOperations.ClearAllBindings(this.LV_Floors);
            this.TB_FloorNumber.Text = "";
            this.TB_FloorName.Text = "";
            BindingOperations.ClearAllBindings(this.CB_DotInfo);

            this.selecttedElevatorConfig = null;
            this.selecttedElevatorFloor = null;
            this.selecttedDotInfo = null;

            // The new configuration lives only in this field until Apply_Click adds it to both
            // collections.
            this.selecttedElevatorConfig = new ElevatorConfigType();
            this.AddElevator = true;

            // 속성변경 바인딩
            this.Btn_Save.IsEnabled = true;
            this.TB_ElevatorName.IsEnabled = true;

            // LV_Elevators 선태 초기화
            this.LV_Elevators.SelectedIndex = -1;

            // 바인딩
            //LV_Floors
            this.CB_DotInfo.SetBinding(ComboBox.ItemsSourceProperty, new Binding("Dots") { Source = DotInfoCollection.Instance, Mode = BindingMode.OneWay });
            // Binding the unsaved configuration's Floors lets floors be added to it before the
            // configuration itself is saved.
            this.LV_Floors.SetBinding(ListView.ItemsSourceProperty, new Binding("Floors") { Source = this.selecttedElevatorConfig, Mode = BindingMode.OneWay });

            //속성변경 바인딩
            this.selecttedElevatorFloor = null;
            // Floor fields stay disabled until AddFloor_Click or a floor selection provides a
            // floor to edit.
            this.TB_FloorNumber.IsEnabled = false;
            this.TB_FloorName.IsEnabled = false;
            this.CB_DotInfo.IsEnabled = false;
            this.Btn_SaveFloor.IsEnabled = false;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Delete)) return;

            if (this.selecttedElevatorConfig == null) return;

            // Removed from both the bound collection and the global Elevators list, the same two
            // lists Apply_Click adds to.
            ElevatorConfigCollection.Instance.Configs.Remove(this.selecttedElevatorConfig);
            Model.Global.Instance.Elevators.Remove(this.selecttedElevatorConfig);

            // 속성변경 바인딩
            this.Btn_Save.IsEnabled = false;
            this.TB_ElevatorName.IsEnabled = false;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Modify)) return;

            if (this.selecttedElevatorConfig != null)
            {
                // The name is written on every Apply, so for an existing configuration this edits
                // it in place.
                this.selecttedElevatorConfig.Name = this.TB_ElevatorName.Text;

                // Only a configuration created by Add_Click is appended; clearing the flag makes a
                // second Apply just rename it instead of adding it twice.
                if (this.AddElevator)
                {
                    ElevatorConfigCollection.Instance.Configs.Add(this.selecttedElevatorConfig);
                    Model.Global.Instance.Elevators.Add(this.selecttedElevatorConfig);
                    this.AddElevator = false;
                }
            }
        }

        private void AddFloor_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Create)) return;

            // 층 속성 초기화
            this.selecttedElevatorFloor = null;
            this.TB_FloorNumber.Text = "";
            this.TB_FloorName.Text = "";
            BindingOperations.ClearAllBindings(this.CB_DotInfo);

            // 바인딩
            this.CB_DotInfo.SetBinding(ComboBox.ItemsSourceProperty, new Binding("Dots") { Source = DotInfoCollection.Instance, Mode = BindingMode.OneWay });

            // The new floor lives only in this field until ApplyFloor_Click adds it to the current
            // configuration.
            this.selecttedElevatorFloor = new ElevatorFloor();
            this.AddFloor = true;

            // 속성변경 바인딩
            this.TB_FloorNumber.IsEnabled = true;
            this.TB_FloorName.IsEnabled = true;
            this.CB_DotInfo.IsEnabled = true;
            this.Btn_SaveFloor.IsEnabled = true;

            // Clearing the selection raises LV_Floors_SelectionChanged, which returns at its null
            // check, so the blank fields for the new floor are not overwritten.
            this.LV_Floors.SelectedIndex = -1;

            // A new floor has no dot until one is picked in the combo box.
            selecttedDotInfo = null;
        }

        private void ApplyFloor_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Create)) return;

            if (this.selecttedElevatorFloor != null)
            {
                // When CoreHelper.isNumber rejects the text, FloorNumber keeps its previous value
                // while the name and dot are still written.
                if (CoreHelper.isNumber(this.TB_FloorNumber.Text)) this.selecttedElevatorFloor.FloorNumber = Convert.ToInt32(this.TB_FloorNumber.Text);
                this.selecttedElevatorFloor.Name = this.TB_FloorName.Text;

                // Takes the dot from selecttedDotInfo, so a floor saved with no combo choice gets
                // null.
                this.selecttedElevatorFloor.Dot = this.selecttedDotInfo;

                // The new floor is attached only once and only when a configuration is current;
                // the flag is then cleared so later Applies just update it.
                if (this.AddFloor && this.selecttedElevatorConfig != null)
                {
                    this.selecttedElevatorConfig.Add(this.selecttedElevatorFloor);
                    this.AddFloor = false;
                }
            }
        }

        private void DeleteFloor_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Delete)) return;

            if (this.selecttedElevatorFloor == null) return;

            // 속성변경 바인딩
            this.TB_FloorNumber.IsEnabled = false;
            this.TB_FloorName.IsEnabled = false;
            this.CB_DotInfo.IsEnabled = false;
            this.Btn_SaveFloor.IsEnabled = false;

            // Removes the floor from the current configuration's Floors list, which LV_Floors is
            // bound to.
            if (this.selecttedElevatorConfig != null) this.selecttedElevatorConfig.Floors.Remove(this.selecttedElevatorFloor);

            selecttedDotInfo = null;
        }

        private void LV_Elevators_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Read)) return;
            // A null selection, such as after Add_Click sets SelectedIndex to -1, is ignored so
            // pending Add state is kept.
            if (this.LV_Elevators.SelectedItem == null) return;
            this.AddElevator = false;

            // Replacing the reference with AddElevator already cleared drops any unsaved new
            // configuration.
            this.selecttedElevatorConfig = this.LV_Elevators.SelectedItem as ElevatorConfigType;
            this.TB_ElevatorName.Text = this.selecttedElevatorConfig.Name;

            // Clearing and rebinding makes LV_Floors show this configuration's floors and
            // CB_DotInfo the current dot list.
            BindingOperations.ClearAllBindings(this.LV_Floors);
            this.TB_FloorNumber.Text = "";
            this.TB_FloorName.Text = "";
            BindingOperations.ClearAllBindings(this.CB_DotInfo);

            // 바인딩
            this.CB_DotInfo.SetBinding(ComboBox.ItemsSourceProperty, new Binding("Dots") { Source = DotInfoCollection.Instance, Mode = BindingMode.OneWay });
            this.LV_Floors.SetBinding(ListView.ItemsSourceProperty, new Binding("Floors") { Source = this.selecttedElevatorConfig, Mode = BindingMode.OneWay });

            // 속성변경 바인딩
            this.Btn_Save.IsEnabled = true;
            this.TB_ElevatorName.IsEnabled = true;

            // No floor is current until one is picked in LV_Floors, so the floor fields are
            // disabled again.
            this.selecttedElevatorFloor = null;
            this.TB_FloorNumber.IsEnabled = false;
            this.TB_FloorName.IsEnabled = false;
            this.CB_DotInfo.IsEnabled = false;
            this.Btn_SaveFloor.IsEnabled = false;
        }

        private void LV_Floors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Read)) return;
            // A null selection, such as after AddFloor_Click clears it, is ignored so the pending
            // new floor is kept.
            if (this.LV_Floors.SelectedItem == null) return;
            this.AddFloor = false;

            this.selecttedElevatorFloor = this.LV_Floors.SelectedItem as ElevatorFloor;
            this.TB_FloorNumber.Text = this.selecttedElevatorFloor.FloorNumber.ToString();
            this.TB_FloorName.Text = this.selecttedElevatorFloor.Name;

            // Setting SelectedItem raises CB_DotInfo_SelectionChanged, which updates
            // selecttedDotInfo. The assignment at the end also covers a null Dot, which that
            // handler ignores.
            this.CB_DotInfo.SelectedItem = this.selecttedElevatorFloor.Dot;

            // 속성변경 바인딩
            this.TB_FloorNumber.IsEnabled = true;
            this.TB_FloorName.IsEnabled = true;
            this.CB_DotInfo.IsEnabled = true;
            this.Btn_SaveFloor.IsEnabled = true;

            selecttedDotInfo = this.selecttedElevatorFloor.Dot;
        }

        private void CB_DotInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, so a cleared combo box keeps the last chosen dot in
            // selecttedDotInfo.
            if (this.CB_DotInfo.SelectedItem == null) return;

            this.selecttedDotInfo = this.CB_DotInfo.SelectedItem as DotInfo;
        }
    }
}
