/*
 * Event handlers and helpers of the canvas control that link its menus, toolbar and side panels to
 * the shared state in Global.Instance. Editors open inside ConfigArea through ConfigAreaShow,
 * while the QA centre and the quick script open in the second area through ConfigArea2Show, and
 * ContainerGrid_SizeChanged keeps both areas sized to the grid. The simulator handlers collect the
 * current network plus every warehouse network, then start or stop each item's simulator.
 * Global.Instance.SimulatorEnable is set only after the items have started, and each start handler
 * refuses to run while it is true. The 3D view is a web page loaded into webView, and its width is
 * changed by dragging.
 */
using AvalonDock;
using AvalonDock.Layout;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Converters;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Simulator;
using BradeZo.Modules.APIDocuments;
using BradeZo.Modules.Authority;
using BradeZo.Modules.LeafCreator;
using BradeZo.Modules.LogViewer;
using BradeZo.Modules.QACenter;
using BradeZo.Modules.ScriptEditor;
using BradeZo.Modules.UndoRedo;
using BradeZo.View;
using BradeZo.View.Configs;
using BradeZo.View.Rule;
using BradeZo.View.Task;
using BradeZo.Viewer.View.SubCategoryDir;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace BradeZo.Viewer.View
{
    public partial class SCanvas : UserControl, INotifyPropertyChanged,ISCanvas
    {
#region Editor
        /// <summary>
        /// Opens the template viewer in the main config area; the Templete menu item calls this.
        /// </summary>
        public void OpenTempleteViewer()
        {
            TempleteViewer viewer = new TempleteViewer();
            ConfigAreaShow(viewer);
        }
#endregion
        #region  MENU 
        private void Menu_TaskCreater_Click(object sender, RoutedEventArgs e)
        {
            // Opens the task editor in the config area, passing an extra true flag that the other
            // menu handlers do not pass.
            ConfigAreaShow(new TaskEditor(), true);
        }

        private void ContainerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
         
            // In full-screen mode an open config panel takes the whole grid. The canvas info strip
            // and the toolbar are hidden by setting their heights to zero rather than their
            // visibility.
            if (ConfigAreaFullScreen && ConfigArea.Children.Count>0)
            {
                ConfigArea.Width = ContainerGrid.ActualWidth;
                ConfigArea.Height = ContainerGrid.ActualHeight;
                CanvasDrawInfo.Height = 0;
                BorderToolsbar.Height = 0;
            }
            // The second side area is sized from the control's own width. With an ActualWidth of
            // 1200 it is 600 wide for the QA centre and 420 wide for anything else, and it is
            // always as tall as the grid.
            if (ConfigArea2.Children.Count > 0)
            {
                var qa = ConfigArea2.Children[0] as QACenterFrm;
                if(qa!=null)
                {
                    ConfigArea2.Width = this.ActualWidth * 0.5;
                    ConfigArea2.Height = ContainerGrid.ActualHeight;
                }
                else
                {
                    ConfigArea2.Width = this.ActualWidth * 0.35;
                    ConfigArea2.Height = ContainerGrid.ActualHeight;
                }           
            }
        }
        private void Menu_AgvTypes_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new AgvTypeEditor());
        }
        private void Menu_StationTypes_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new StationTypeEditor());
        }
        private void Menu_RuleConfigViewer_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new RuleConfigViewer());
        }

        private void SizeConfig_Click(object sender,RoutedEventArgs e)
        {
            ConfigAreaShow(new SizeConfig());
        }
        private void Menu_Commus_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new BradeZo.View.Commu.CommuConfigViewer());
        }
        private void Menu_SimulatorConfigClick(object sender, RoutedEventArgs e)
        {
            
        }
        private void Menu_StopSimulatorClick(object sender, RoutedEventArgs e)
        {
            // Collects the current network first, then the warehouse networks; every simulator
            // handler builds the list in this order.
            var networks = new List<INetwork>();
            networks.Add(Global.Instance.CurrentNetwork);
            networks.AddRange(Global.Instance.WareHouseNetworks);
            foreach (var network in networks)
            {
                network.Items.Foreach((item) => { item.StopSimulator(); });
            }
            // The flag is cleared only after every item has stopped, and only then is the virtual
            // helper disposed.
            Global.Instance.SimulatorEnable = false;
            VirtualHelper.Instance.Dispose();
        }

        private void CB_Search_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops the routed SelectionChanged from bubbling to
            // ancestor elements, so the search box's own selection does not reach outer selectors.
            e.Handled = true;
        }
        /// <summary>
        /// Shows the QA button and calls QACenterFrm.GetUnviewAndReply when enabled; when disabled
        /// it only collapses the button.
        /// </summary>
        public void EnableQA(bool enable = true)
        {
            if (enable)
            {
                Btn_QA.Visibility = Visibility.Visible;
                QACenterFrm.GetUnviewAndReply();
            }
            else
                Btn_QA.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Layer

        public double MoveAreaX
        {
            get; set;
        }
        public double MoveAreaY
        {
            get; set;
        }
        #endregion
        #region DotInfo

        private void CB_CurrentDot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection is ignored, so the current dot keeps its last value. A selected
            // item that is not a DotInfo is cast to null and stored as such.
            if (CB_CurrentDot.SelectedItem == null)
                return;
            DotInfoCollection.Instance.CurrentDot = (CB_CurrentDot.SelectedItem as DotInfo);
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the Dots collection refreshes the combo box; other property changes
            // of the dot collection are ignored.
            if (e.PropertyName == "Dots")
            {
                CB_CurrentDot.Items.Refresh();
            }
        }

        #endregion
        #region Layer

        private void CB_CurrentLayer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CB_CurrentLayer.SelectedItem == null)
                return;
            // Sets the layer that the shared state uses as current; a non-Layer selection becomes
            // null through the cast.
            Global.Instance.CurrentLayer = CB_CurrentLayer.SelectedItem as Layer;
        }

        private void Btn_ClearSelecttedStationType_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selected station type and redraws, so the canvas shows no type filter.
            Global.Instance.SelecttedStationType = null;
            Global.Instance.Invalidate();
        }

        private void CB_StationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CB_StationType.SelectedItem == null)
                return;
            Global.Instance.SelecttedStationType = (CB_StationType.SelectedItem as BradeZo.Model.Interface.StationType);
            Global.Instance.Invalidate();
        }




        #endregion
        
        #region Events

        /// <summary>
        /// Detaches the handlers attached to the search box, the edit-mode event and the dot
        /// collection, so the shared singletons hold no reference to this control once it is
        /// unloaded.
        /// </summary>
        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            CB_Search.RemoveHandler(TextBox.TextChangedEvent, textChanged);
            Global.Instance.EditModeChangedEvent -= Instance_EditModeChangedEvent;
            DotInfoCollection.Instance.PropertyChanged -= Instance_PropertyChanged;
        }

       

        private void Instance_EditModeChangedEvent(object sender, Global.EditModeChangedEventArgs e)
        {
            // The change is applied through ThreadInvoker.Instance.RunByUiThread, so the button
            // and toolbar updates are routed to the UI thread.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                // Editing shows the drawing tools, ruler, knife and one-direction buttons and
                // their separators, and clears the lock button's colour. Locking collapses them
                // all and shows ColorLockEdit on the lock button.
                if (e.Editing)
                {
                    Btn_LockEdit.Background = Brushes.Transparent;
                    SP_Tools.Visibility = Visibility.Visible;
                    ToolbarBtn_Ruler.Visibility = Visibility.Visible;
                    ToolbarBtn_Knife.Visibility = Visibility.Visible;
                    ToolbarBtn_OneDirection.Visibility = Visibility.Visible;
                    Split_1.Visibility = Visibility.Visible;
                    Split_2.Visibility = Visibility.Visible;
                }
                else
                {
                    Btn_LockEdit.Background = ColorLockEdit;
                    SP_Tools.Visibility = Visibility.Collapsed;
                    ToolbarBtn_Ruler.Visibility = Visibility.Collapsed;
                    ToolbarBtn_Knife.Visibility = Visibility.Collapsed;
                    ToolbarBtn_OneDirection.Visibility = Visibility.Collapsed;
                    Split_1.Visibility = Visibility.Collapsed;
                    Split_2.Visibility = Visibility.Collapsed;
                }
            });
        }
        #endregion
        #region Monitors
        #endregion

        #region Menu-Modules


        private void Menu_ScriptConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new BradeZo.Modules.Castle.ScriptConfigViewer());
        }

        private void Menu_DependConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new BradeZo.Modules.ScriptEditor.DependConfigViewer());
        }

        private void Menu_ProtocolConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new BradeZo.Modules.ScriptEditor.ProtocolConfigViewer());
        }

        private void Menu_ElevatorConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new BradeZo.View.Configs.ElevatorConfigViewer());
        }

        private void Menu_SignalGeneratorConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new SignalGeneratorConfigViewer());
        }

        #endregion
        #region  CommandBar
        private void Btn_Search_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selection. The chosen SearchItem's Object decides where the
            // view moves.
            if (CB_Search.SelectedItem == null)
                return;
            var obj = CB_Search.SelectedItem as SearchItem;
            var item = (obj.Object as ICanGetViewPosition);
            // An object that reports a view position moves the draw offset there. If it is also an
            // item with a view, the second call moves the offset to that view's position, which
            // takes effect instead.
            if (item != null)
                Global.Canvas.SetDrawOffset(item.GetViewPosition());
            var mapItem = obj.Object as IItem;
            if (mapItem != null && mapItem.View != null)
                Global.Canvas.SetDrawOffset(mapItem.View.GetViewPosition());

            var cargoInfo = obj.Object as ICargoInfo;
            // A cargo is not drawn itself: each cargo found under the name is traced to its parent
            // container. When that parent is a cargo area owned by a map item, the owner's view is
            // focused and redrawn.
            if (cargoInfo != null)
            {
                var cargos = API.SearchCargos(cargoInfo.Name);
                ICargosContainer parent = null;
                foreach (var cargo in cargos)
                {
                    API.GetParent(cargo, ref parent);
                    if (parent != null && parent is ICargoArea)
                    {
                        var theOwner = (parent as ICargoArea).Owner;
                        var ownerItem = theOwner as IItem;
                        if (ownerItem != null)
                        {
                            var iitem = (ownerItem.View as ICanGetViewPosition);
                            if (iitem != null)
                            {
                                Point cg = iitem.GetViewPosition();
                                iitem.Focus = true;
                                ownerItem.View.SafeInvalidate();
                            }
                        }
                    }
                }
            }
        }

        private void StateMainCheck_Checked(object sender, RoutedEventArgs e)
        {
            // Turns cargo focus mode on; unchecking it below turns the mode off and clears every
            // focus it left behind.
            Global.Instance.CargoFocusMode = true;
        }

        private void StateMainCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            Global.Instance.CargoFocusMode = false;
            var networks = new List<INetwork>();
            networks.Add(Global.Instance.CurrentNetwork);
            networks.AddRange(Global.Instance.WareHouseNetworks);
            foreach (var network in networks)
            {
                // Visits each item of the current and warehouse networks and clears only the views
                // still focused, so only those are redrawn.
                network.Items.Foreach((item) =>
                {
                    var it = (item.View as ICanGetViewPosition);
                    if (it != null)
                    {
                        if (it.Focus)
                        {
                            it.Focus = false;
                            item.View.SafeInvalidate();
                        }
                    }
                    return false;
                });
            }
        }

        #endregion
        #region Menu-Show
        private void CWN_ShowRoadLength_Checked(object sender, RoutedEventArgs e)
        {
            // Each show option reads the CheckBox found inside its CWN element and redraws
            // everything. IsChecked.Value needs a checked or unchecked state and throws on an
            // indeterminate (null) one.
            Global.Instance.ShowRoadLength = BradeZo.Items.Common.FindChild<CheckBox>(Global.Canvas.CWN_ShowRoadLength).IsChecked.Value;
            Global.Instance.Invalidate();
        }
        private void CWN_ShowStationCoordinate_Checked(object sender, RoutedEventArgs e)
        {
            Global.Instance.ShowStationCoordinate = BradeZo.Items.Common.FindChild<CheckBox>(Global.Canvas.CWN_ShowStationCoordinate).IsChecked.Value;
            Global.Instance.Invalidate();
        }
        private void CWN_ShowAgvName_Checked(object sender, RoutedEventArgs e)
        {
            Global.Instance.ShowAgvName = BradeZo.Items.Common.FindChild<CheckBox>(Global.Canvas.CWN_ShowAgvName).IsChecked.Value;
            Global.Instance.Invalidate();
        }
        private void CWN_ShowStationName_Checked(object sender, RoutedEventArgs e)
        {
            Global.Instance.ShowStationMarkText = BradeZo.Items.Common.FindChild<CheckBox>(Global.Canvas.CWN_ShowStationName).IsChecked.Value;
            Global.Instance.Invalidate();
        }
        private void CWN_RelationDrag_Checked(object sender, RoutedEventArgs e)
        {
            Global.Instance.RelationDrag = BradeZo.Items.Common.FindChild<CheckBox>(Global.Canvas.CWN_RelationDrag).IsChecked.Value;
            Global.Instance.Invalidate();
        }
       
        #endregion

      

        private void SubCategory_Click(object sender, RoutedEventArgs e)
        {
            SubCategoryDefineWin win = new SubCategoryDefineWin();
            win.Show();
        }

        private void Menu_ROMConfig_Click(object sender, RoutedEventArgs e)
        {
            ROMConfigWin win = new ROMConfigWin();
            win.Show();
        }
      

        private void self_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the control drops the right-button state, so a release outside the control
            // cannot leave it stuck as pressed.
            mouseRightDown = false;
        }

        private void Menu_ScriptAutoRun_Click(object sender, RoutedEventArgs e)
        {
            var Config = new BradeZo.Modules.ScriptEditor.ScriptConfig();
            Config.ShowDialog();
        }

        private void Menu_SoftSimulator_Click(object sender, RoutedEventArgs e)
        {
            // Starting a simulation needs create access to the configuration. A second start is
            // refused with a message while one is already running.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.OperateConfig, AuthorityOperateEnum.Create))
                return;
            if (Global.Instance.SimulatorEnable)
            {
                MessageBox.Show(CoreHelper.Map("请先终止仿真再重新开始"));
                return;
            }

            try
            {
                // With no cargo infos defined, seed data is made first: three random cargo infos,
                // and one container each with a cargo box, a cargo car and a pallet. A cargo area
                // info is also made with a real size of 1 by 1 by 1.
                if (CargoInfoCollection.Instance.CargoInfos.Count == 0)
                {
                    API.RandomGenerateCargoInfo(3);
                    API.RandomGenerateContainerInfo(1, withPallet: false, withCargoBox: true, withCargoCar: false);
                    API.RandomGenerateContainerInfo(1, withPallet: false, withCargoBox: false, withCargoCar: true);
                    API.RandomGenerateContainerInfo(1, withPallet: true, withCargoBox: false, withCargoCar: false);
                    var cargoinfo = API.CargoAreaInfoFactory("自动生成");
                    cargoinfo.UseRealSize = true;
                    cargoinfo.RealSize = new CargoSize(1, 1, 1);
                }
            }
            catch (Exception ex)
            {

            }

            // Any exception from the seeding above is swallowed, and the virtual simulation starts
            // anyway.
            Global.Instance.SimulatorMode = Global.SimulatorModeEnum.Virtual;
            var networks = new List<INetwork>();
            networks.Add(Global.Instance.CurrentNetwork);
            networks.AddRange(Global.Instance.WareHouseNetworks);
            foreach (var network in networks)
            {
                network.Items.Foreach((item) => { item.StartSimulator(); });
            }
            // Set last, after every item's simulator has started; this is the flag that both start
            // handlers check and the stop handler clears.
            Global.Instance.SimulatorEnable = true;
        }

        private void Menu_WithCommuSimulator_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.OperateConfig, AuthorityOperateEnum.Create))
                return;
            if (Global.Instance.SimulatorEnable)
            {
                MessageBox.Show(CoreHelper.Map("请先终止仿真再重新开始"));
                return;
            }
            // The digital-twin start sets its mode and opens communication through VirtualHelper
            // before any item's simulator starts, then sets the same enable flag.
            Global.Instance.SimulatorMode = Global.SimulatorModeEnum.DigitalTwin;
            VirtualHelper.Instance.InitCommu();
            var networks = new List<INetwork>();
            networks.Add(Global.Instance.CurrentNetwork);
            networks.AddRange(Global.Instance.WareHouseNetworks);
            foreach (var network in networks)
            {
                network.Items.Foreach((item) => { item.StartSimulator(); });
            }
            Global.Instance.SimulatorEnable = true;
        }



        private void Authority_Click(object sender, RoutedEventArgs e)
        {
            // Opens the authority editor through the main window; the returned window is not used
            // afterwards.
            object win = Global.MainWin.ShowWindow<AuthorityEditFrm>();
  
        }

        private void VariableViewer_Click(object sender, RoutedEventArgs e)
        {
            VariableViewer viewer = new VariableViewer();
            viewer.Show();
        }

        private void DatabaseViewer_Click(object sender, RoutedEventArgs e)
        {
            DataViewer viewer = new DataViewer();
            viewer.Show();
        }

        private void ScriptEditor_Click(object sender, RoutedEventArgs e)
        {
            object win = Global.MainWin.ShowWindow<ScriptEditor>();
        }

        private void LeafDesigner_Click(object sender, RoutedEventArgs e)
        {
            object win = Global.MainWin.ShowWindow<BradeZo.Modules.LeafEditorWin>();
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            // Undo and redo go to the UnRedo singleton, which holds the history.
            UnRedo.Instance.Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            UnRedo.Instance.Redo();
        }

        private void Menu_X1_Click(object sender, RoutedEventArgs e)
        {
            // The rate items act as a radio group: the rate is set, every item is unchecked, then
            // the clicked one is checked. Every entry of SimulatorRateMI must be a MenuItem,
            // because Cast throws on any other element.
            Global.Instance.SimulatorRate = 1;
            foreach (MenuItem item in SimulatorRateMI.Items.Cast<MenuItem>())
                item.IsChecked = false;
            var it = sender as MenuItem;
            it.IsChecked = true;
        }

        private void Menu_X2_Click(object sender, RoutedEventArgs e)
        {
            // Same radio-group pattern as the 1x item, with a rate of 2.
            Global.Instance.SimulatorRate = 2;
            foreach (MenuItem item in SimulatorRateMI.Items.Cast<MenuItem>())
                item.IsChecked = false;
            var it = sender as MenuItem;
            it.IsChecked = true;
        }

        private void Menu_X3_Click(object sender, RoutedEventArgs e)
        {
            // Same radio-group pattern, with a rate of 3.
            Global.Instance.SimulatorRate = 3;
            foreach (MenuItem item in SimulatorRateMI.Items.Cast<MenuItem>())
                item.IsChecked = false;
            var it = sender as MenuItem;
            it.IsChecked = true;
        }

        private void Menu_X4_Click(object sender, RoutedEventArgs e)
        {
            // Same radio-group pattern, with a rate of 4.
            Global.Instance.SimulatorRate = 4;
            foreach (MenuItem item in SimulatorRateMI.Items.Cast<MenuItem>())
                item.IsChecked = false;
            var it = sender as MenuItem;
            it.IsChecked = true;
        }

        private void Menu_X8_Click(object sender, RoutedEventArgs e)
        {
            // Same radio-group pattern, with a rate of 8.
            Global.Instance.SimulatorRate = 8;
            foreach (MenuItem item in SimulatorRateMI.Items.Cast<MenuItem>())
                item.IsChecked = false;
            var it = sender as MenuItem;
            it.IsChecked = true;
        }

        private void GitVersionControl_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Modules.GitDir.Windows.GitConfig win = new BradeZo.Modules.GitDir.Windows.GitConfig();
            win.ShowDialog();
        }

        private void CWN_ShowSimData_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern as the other show options, here for the simulation data overlay.
            Global.Instance.ShowSimData = BradeZo.Items.Common.FindChild<CheckBox>(Global.Canvas.CWN_ShowSimData).IsChecked.Value;
            Global.Instance.Invalidate();
        }
        #region AgvMapEditor
        private void ExitAgvMapEdit_Click(object sender, RoutedEventArgs e)
        {
            ExitAgvMapEditor();
        }
        #endregion

        private void LogViewer_Click(object sender, RoutedEventArgs e)
        {
            LogViewerWin win = new LogViewerWin();
            win.Show();
        }

        private void QuickScript_Click(object sender, RoutedEventArgs e)
        {
            QuickScriptFrm frm = new QuickScriptFrm();
            // The quick script panel opens in the second side area, which
            // ContainerGrid_SizeChanged sizes to 35 percent of the width.
            ConfigArea2Show(frm);
        }

        private void Btn_QA_Click(object sender, RoutedEventArgs e)
        {
            QACenterFrm frm = new QACenterFrm();
            // A new QA centre form opens in the second side area, which is sized to half the
            // control's width while it is shown.
            ConfigArea2Show(frm);
        }

        private void Menu_APIViewer_Click(object sender, RoutedEventArgs e)
        {
            APIViewer viewer = new APIViewer();
            viewer.Show();
        }

        private void Templete_Click(object sender, RoutedEventArgs e)
        {
            OpenTempleteViewer();
        }
        private void mainGrid_Drop(object sender, DragEventArgs e)
        {        
            try
            {
                Type t = typeof(List<Templete>);
                // Only a drop carrying a List of Templete is handled. Every template in the list
                // is created at the same drop point, converted from control coordinates to view
                // coordinates by TransPointToView. Any exception is swallowed, and templates
                // created before it stay.
                var templetes = e.Data.GetData(t) as List<Templete>;
                if (templetes != null && templetes.Count > 0)
                {
                    foreach(var templete in templetes)
                    {
                        Point p = e.GetPosition(this);
                        templete.Create(TransPointToView(p), null);
                    }
                }            
            }
            catch
            {

            }      
        }

        private void Btn_Detail_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the detail grid between visible and collapsed.
            if(DetailGrid.Visibility == Visibility.Collapsed)
                DetailGrid.Visibility = Visibility.Visible;
            else
                DetailGrid.Visibility = Visibility.Collapsed;
        }
        
        private void Btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Resets every statistic together: the shared carry, navigation, waiting, distance and
            // task counters, this control's hourly carry tracking (prevHourCarryCount, prevHour
            // and carryInHours), and each vehicle's own counters.
            Global.Instance.CarryCount = 0;
            prevHourCarryCount = 0;
            prevHour = -1;
            Global.Instance.MaxNavigateTime = "";
            Global.Instance.AverageNavigateTime = "";
            Global.Instance.MaxWaittingTime = "";
            Global.Instance.AverageWaittingTime = "";
            Global.Instance.DistanceTotalValue = 0;
            Global.Instance.ValidTaskCountValue = 0;
            Global.Instance.ClearCarryCount();
            Global.Instance.ClearTcTime();
            Global.Instance.ClearAverageNavigateTime();
            Global.Instance.ClearWattingTimes();
            carryInHours.Clear();
            Global.Instance.Agvs.Foreach((agv) => {
                agv.ClearNavigateEfficiency();
                agv.ClearTCCount();
                agv.ClearRenavigateCount();
                agv.ClearAERR();
            });         
        }

        private void MapAnalysis_Click(object sender, RoutedEventArgs e)
        {
            // Runs the global map analysis, passing true.
            GlobalAnalysis(true);
        }


        private void Menu_Refresh3D_Click(object sender, RoutedEventArgs e)
        {
            // Marks the 3D scene for one refresh before showing the view again.
            Global.Instance._3DNeedRefresh = true;          
            Global.Instance._3DNeedRefreshCnt = 1;
            Show3D();       
        }
       
        public void Show3D()
        {
            // The border and the web view are shown first. Without any authority entry the URL is
            // left as it was and the old page stays.
            _3DBorder.Visibility = Visibility.Visible;
            webView.Visibility = Visibility.Visible;
            {
                var userInfo = Global.Instance.AuthorityEntityList.FirstOrDefault();
                if (userInfo != null)
                {
                    try
                    {
                        var ip = BradeZo.MainWindow.GetLocalIpAddress();

                        // The first authority entry's name and password are URL-escaped, with null
                        // becoming an empty string, and passed as query values to the viewer page
                        // on the local IP. Setting the Source is followed by a reload; any
                        // failure, such as a bad address, is swallowed.
                        string url = $"http://{ip}:10001/JavaScript/_3D/ThreeDViewer.html?userName={Uri.EscapeDataString(userInfo.Name ?? "")}&password={Uri.EscapeDataString(userInfo.Password ?? "")}";
                        webView.Source = new Uri(url);
                        webView?.Reload();
                    }
                    catch
                    {

                    }
                }
            }
        }
        public void Hide3D()
        {
            try
            {
                // Before hiding, the web view's browsing data and cache are cleared and caching is
                // turned off, through the DevTools protocol. The returned tasks are not awaited,
                // so the view collapses at once and any exception is swallowed.
                if (webView?.CoreWebView2?.Profile != null)
                {
                    webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
                    webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCache", "{}");
                    webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.setCacheDisabled", "{\"cacheDisabled\":true}");
                }
            }
            catch
            { 
            }         
            _3DBorder.Visibility = Visibility.Collapsed;
            webView.Visibility = Visibility.Collapsed;         
        }
        public void Hide3D_Click(object sender, RoutedEventArgs e)
        {
            Hide3D();
        }

        #region DockDesktop
        private void Dock_HandlerMouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        private void Dock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left press starts a possible drag of the 3D view's edge; the point is recorded in
            // ContainerGrid coordinates.
            if (e.ChangedButton == MouseButton.Left)
            {
                dragMouseDown = true;
                dragMousePoint = e.GetPosition(ContainerGrid);              
            }
        }
        private void main_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (dragMouseDown)
                {
                    // A move counts as a drag only after the pointer has gone at least 8 units
                    // from the press point, so a plain click does not resize the view.
                    double distance = (dragMousePoint - e.GetPosition(ContainerGrid)).Length;
                    if (distance >= 8)
                    {
                        dragMouseMove = true;
                    }
                }
            }
        }
        private void main_MouseUp(object sender, MouseButtonEventArgs e)
        {          
            // The press state is always cleared; the width changes only when a drag was detected.
            dragMouseDown = false;
            if (dragMouseMove)
            {
                dragMouseMove = false;
                Point p = e.GetPosition(ContainerGrid);

                // The view fills from the release point to the grid's right edge, less 2.5, with a
                // floor of 200. In a 1000-wide grid a release at X 700 gives 297.5, while a
                // release at X 900 gives 97.5, which is raised to 200.
                double width = ContainerGrid.ActualWidth - (p.X + 2.5);
                if (width < 200)
                    width = 200;
                webView.Width = width;


            }
        }
        #endregion
    }
}
