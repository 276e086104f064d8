/*
 * Canvas control for one rule trigger node. Init builds a pin control for each input and output,
 * places the node through Canvas.Left/Top bindings to the model's Position, and binds the border
 * colour to the selection state. Whenever the model moves or the grid resizes,
 * RefreshEndpointPosition recomputes every pin anchor. Left-button drags on the border either move
 * this node alone or pass deltas to the canvas, depending on the current selection and the Ctrl
 * key. Unloading calls Dispose, which drops the position subscription and the border bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// RuleTriggerItemView.xaml 的交互逻辑
    /// </summary>
    public partial class RuleTriggerItemView : UserControl,IDisposable
    {
        private static Brush RuleTriggerIOBorderBrush = Viewer.View.CoreHelper.ToBrush("#2A4364");
        private static Brush RuleTriggerIOBackground = Viewer.View.CoreHelper.ToBrush("#3A5A85");

        private static Brush NodeRunningColor = Viewer.View.CoreHelper.ToBrush("#FF4000");
        private static Brush NodeSelecttedColor = Viewer.View.CoreHelper.ToBrush("#FFA500");
        private static Brush NodeUnSelecttedColor = Viewer.View.CoreHelper.ToBrush("#3D2E64");

        public Model.Interface.IRuleTriggerN Model
        {
            get; set;
        }
        public Model.Rule.NetWork Network
        {
            get; set;
        }
        public RuleTriggerItemView(Model.Interface.IRuleTriggerN model) : base()
        {
            InitializeComponent();
            Init(model);

        }
        public void Dispose()
        {
            Model.PositionChanged -= Model_PositionChanged;

            BindingOperations.ClearAllBindings(mainBorder);
        }
        /// <summary>
        /// Pins go into SP_Endpoints with all inputs first, each group ordered by Idx, and each IO
        /// is cast to RuleTriggerIO for the pin constructor. When Init is called from the
        /// constructor, Network has not been assigned yet, so the pins receive null here.
        /// </summary>
        public void Init(Model.Interface.IRuleTriggerN model)
        {
            Model = model;
            Model.View = this;
            TBK_Name.Text = Model.ShowName;

            //UI
            List<Model.Rule.IRuleTriggerIO> InputList = Model.Inputs.IOs.OrderBy(x=>x.Idx).ToList();
            List<Model.Rule.IRuleTriggerIO> OutputList = Model.Outputs.IOs.OrderBy(x => x.Idx).ToList();
            foreach (var input in InputList)
            {
                RuleTriggerInputView ruleTriggerInputView = new RuleTriggerInputView(input as Model.Rule.RuleTriggerIO);
                ruleTriggerInputView.Network = Network;
                SP_Endpoints.Children.Add(ruleTriggerInputView);
            }
            foreach (var output in OutputList)
            {
                RuleTriggerOutputView ruleTriggerOutputView = new RuleTriggerOutputView(output as Model.Rule.RuleTriggerIO);
                ruleTriggerOutputView.Network = Network;
                SP_Endpoints.Children.Add(ruleTriggerOutputView);
            }

            // One-way bindings keep the control at Model.Position on the canvas, so changing the
            // model moves the control.
            SetBinding(Canvas.LeftProperty, new Binding("Position.X")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });
            SetBinding(Canvas.TopProperty, new Binding("Position.Y")
            {
                Source = Model,
                Mode = BindingMode.OneWay,
            });

            // The IsSelectted binding only triggers re-evaluation. The Func passed as the
            // parameter ignores its argument and reads Model.IsSelectted directly to choose the
            // selected or unselected brush.
            MultiBinding multiBinding = new MultiBinding();
            multiBinding.Converter = Converter.XConverter.FuncToObjectActionMultiConverter;
            multiBinding.Mode = BindingMode.OneWay;
            multiBinding.Bindings.Add(new Binding("IsSelectted")
            {
                Source= Model ,
                Mode=BindingMode.OneWay,
            });
            multiBinding.ConverterParameter = new Func<object, object?>((a) =>
            {
                if (Model.IsSelectted) return NodeSelecttedColor;
                else return NodeUnSelecttedColor;
            });
            mainBorder.SetBinding(Border.BorderBrushProperty, multiBinding);

            // Pin anchors are recomputed whenever the model's position changes.
            Model.PositionChanged += Model_PositionChanged;
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Network is assigned to every pin before GetPosition runs, so pins created while the
        /// node's Network was still unset receive it here. Children that are not pins are skipped.
        /// </summary>
        public void RefreshEndpointPosition()
        {

            foreach (var obj in SP_Endpoints.Children)
            {
                if (obj is RuleTriggerIOView pin)
                {
                    pin.Network = Network;
                    pin.GetPosition();
                }
            }
        }



        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshEndpointPosition();
        }
        

        private void Model_PositionChanged(object? sender, Model.Rule.PositionChangedEventArgs e)
        {
            RefreshEndpointPosition();
        }




        private void mainBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only single clicks start a drag. prevPosition records the grab point inside the
            // border, and capturing the mouse keeps move and up events arriving after the pointer
            // leaves the border.
            if (e.ClickCount == 1)
            {
                prevPosition = e.GetPosition(mainBorder);
                mainBorder.CaptureMouse();
                // There are four cases. If this node is the sole selection, the canvas is notified
                // and a single drag starts. If it is one of several selected nodes, a group move
                // starts without notifying the canvas. If it is unselected and Ctrl is held, the
                // canvas is notified and a group move starts. Otherwise the canvas is notified and
                // a single drag starts.
                if (Network.SelecttedItems.Contains(Model))
                {
                    if (Network.SelecttedItems.Count == 1)
                    {
                        mousedown = true;
                        Network.CanvasView?.RuleTriggerItemSelectted(this);
                    }
                    else
                    {
                        moveEveryone = true;
                    }
                }
                else
                {
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        Network.CanvasView?.RuleTriggerItemSelectted(this);
                        moveEveryone = true;
                    }
                    else
                    {
                        mousedown = true;
                        Network.CanvasView?.RuleTriggerItemSelectted(this);
                    }
                }
                e.Handled = true;
            }
        }
        private void mainBorder_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// mousedown means dragging this node alone, and moveEveryone means deltas go to the
        /// canvas. A prevPosition of double.MinValue means no grab point has been recorded yet.
        /// </summary>
        bool mousedown = false;
        bool moveEveryone = false;
        Point prevPosition = new Point(double.MinValue, double.MinValue);
        Point pendingMousePosition = new Point();
        private void mainBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (mousedown || moveEveryone)
            {
                var newPos = e.GetPosition(mainBorder);
                if(prevPosition.X == double.MinValue) prevPosition = newPos;
                // prevPosition stays fixed at the grab point. For example, a grab at (10,5) with
                // the pointer now at (14,7) gives dx=4, dy=2. The node moves by (4,2), and once
                // the Left/Top bindings move the border, the pointer is back at (10,5) relative to
                // it.
                if (!newPos.Equals(prevPosition))
                {
                    var dx = newPos.X - prevPosition.X;
                    var dy = newPos.Y - prevPosition.Y;
                    if (!moveEveryone)
                    {
                        Model.Position = new Point(Model.Position.X + dx, Model.Position.Y + dy);
                    }
                    else Network.CanvasView?.MoveRuleTriggerItem(new Vector(dx, dy));
                }
            }
        }
        private void mainBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Applies any last delta exactly as MouseMove does. It then ends both drag modes and
            // releases capture, even when no drag was active.
            if (mousedown || moveEveryone)
            {
                var newPos = e.GetPosition(mainBorder);
                if (prevPosition.X == double.MinValue) prevPosition = newPos;
                if (!newPos.Equals(prevPosition))
                {
                    var dx = newPos.X - prevPosition.X;
                    var dy = newPos.Y - prevPosition.Y;
                    if (!moveEveryone)
                    {
                        Model.Position = new Point(Model.Position.X + dx, Model.Position.Y + dy);
                    }
                    else Network.CanvasView?.MoveRuleTriggerItem(new Vector(dx, dy));

                }
            }
            mousedown = false;
            moveEveryone = false;
            mainBorder.ReleaseMouseCapture();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }
    }
}
