/*
 * Hosts a window for editing a RuleTriggerCollection. Triggers are listed, added through a dialog
 * or from a named logic template, and removed after confirmation. Selecting a trigger rebuilds a
 * stack of per-parameter editor controls. On load, the window registers its model and trigger
 * canvas with the shared Global network. The canvas row can be collapsed or shown, and the window
 * border changes color with activation.
 */
using BradeZo.Model.Interface;
using BradeZo.Model.Rule;
using BradeZo.UControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BradeZo.Viewer.View;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// RuleTriggerEditorViewer.xaml 的交互逻辑
    /// </summary>
    public partial class RuleTriggerEditorViewer : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded hands it to the network and
        /// binds the trigger list to it.
        /// </summary>
        public RuleTriggerCollection Model { get; set; }
        public RuleTriggerEditorViewer()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shared by every instance; Window_Activated and Window_Deactivated swap them onto
        /// MainBorder.
        /// </summary>
        static Brush ActiveBorderBrush = "#8E62FF".ToBrush();
        static Brush DeactiveBorderBrush = "#686868".ToBrush();
        /// <summary>
        /// ShowDialog blocks until the dialog closes. A null SelecttedRuleTrigger is taken as no
        /// choice, and in that case nothing is added. Otherwise the new trigger is both remembered
        /// and selected in the list.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            AddNewRuleTriggerViewer viewer = new AddNewRuleTriggerViewer();
            viewer.ShowDialog();
            if (viewer.SelecttedRuleTrigger != null)
            {
                this.Model.Triggers.Add(viewer.SelecttedRuleTrigger);
                selecttedRuleTrigger = viewer.SelecttedRuleTrigger;
                LV_Triggers.SelectedItem = viewer.SelecttedRuleTrigger;
            }
        }
        RuleTrigger selecttedRuleTrigger = null;
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedRuleTrigger == null) return;
            // The prompt and caption text pass through Map() before display. Answering No leaves
            // the collection untouched.
            if (MessageBox.Show("确定要删除该触发配置删除后无法恢复".Map(), "询问".Map(), MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            this.Model.Triggers.Remove(selecttedRuleTrigger);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The Global network is shared state, so opening this window points it at this
            // window's model and canvas.
            Global.Instance.NetWork.BindingRuleTriggerCollection = this.Model;
            TriggerCanvas.Network = Global.Instance.NetWork;
            Global.Instance.NetWork.CanvasView = this.TriggerCanvas;
            Global.Instance.NetWork.ContentContainer = this.TriggerCanvas.contentContainer;

            // The one-way binding to Model.Triggers means adds and removes on the collection show
            // up in the list without further code here.
            LV_Triggers.SetBinding(ListView.ItemsSourceProperty, new System.Windows.Data.Binding
            {
                Source = this.Model,
                Path = new System.Windows.PropertyPath("Triggers"),
                Mode = BindingMode.OneWay,
            });
        }

        /// <summary>
        /// Rebuilds the parameter editors from scratch on every selection change. When nothing is
        /// selected, the panel is simply left empty.
        /// </summary>
        private void LV_Triggers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selecttedRuleTrigger = LV_Triggers.SelectedItem as RuleTrigger;
            if (selecttedRuleTrigger == null)
            {
                SP_RuleTriggerParas.Children.Clear();
                return;
            }

            if (selecttedRuleTrigger != null)
            {
                SP_RuleTriggerParas.Children.Clear();

                selecttedRuleTrigger.Paras.Paras.Foreach(para =>
                {
                    var type = para.ControlType;
                    // Each parameter's ControlType is created through its parameterless
                    // constructor and used as a RuleParaEditorUserControl. Each editor is given
                    // this window, ConfigViewer and its parameter.
                    RuleParaEditorUserControl userControl = Activator.CreateInstance(type) as RuleParaEditorUserControl;
                    userControl.Parent = ConfigViewer;
                    userControl.EditorParent = this;
                    userControl.Model = para;
                    SP_RuleTriggerParas.Children.Add(userControl);
                });
            }
        }

        public void HideCanvas()
        {
            Border_CanvasContainer.Visibility = Visibility.Collapsed;
            TriggerCanvas.Visibility = Visibility.Collapsed;
            Border_CanvasContainer.Height = 0;

            // Row 3 of MainGrid holds the canvas; setting it to zero height collapses the space,
            // and ShowCanvas restores it to Auto.
            this.MainGrid.RowDefinitions[3].Height = new GridLength(0);
        }
        public void ShowCanvas()
        {
            Border_CanvasContainer.Visibility = Visibility.Visible;
            TriggerCanvas.Visibility = Visibility.Visible;
            Border_CanvasContainer.Height = 500;

            this.MainGrid.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Auto);
        }
        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove returns only after the left button is released. A MouseLeftButtonUp is then
            // raised by hand for handlers that still expect one.
            DragMove();
            base.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        public RuleConfigViewer ConfigViewer { get; set; }

        /// <summary>
        /// Looks up the template whose Name equals the button's trimmed text; if none matches,
        /// nothing happens. The clone is added to the model and parented to it. Each of its inputs
        /// is subscribed so that changes to the input's Value are passed to trigger.Subscribe.
        /// </summary>
        private void Btn_AddLogic(object sender, RoutedEventArgs e)
        {
            FButton button = sender as FButton;
            string name = button.Content.ToString().Trim(' ');
            TriggerLogic logic = (from x in Global.Instance.TriggerLogics where x.Name == name select x).FirstOrDefault();
            if (logic != null)
            {
                IRuleTriggerN trigger = logic.Clone();
                this.Model.Triggers.Add(trigger);
                trigger.Parent = this.Model;
                foreach (var paraIn in trigger.Inputs.IOs)
                {
                    paraIn.WhenAnyValue("Value").Subscribe(trigger.Subscribe, false);
                }
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            this.MainBorder.BorderBrush = ActiveBorderBrush;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.MainBorder.BorderBrush = DeactiveBorderBrush;
        }
    }
}
