/*
 * Title bar for a dockable item, driven by an IDockItem passed to Init. Init shows or hides the
 * icon-and-title column depending on where the bar sits in the layout, then BtnInit binds each
 * button's visibility to the item's Mode and TopMost. Button handlers either change the item
 * itself (top-most, fold) or forward to the item's floating DockWindow or to the main window in
 * DataModel.mainWin for docking and closing. The brushes are shared by all instances and switch
 * the border and triangle colours between hover, normal and folded states.
 */
namespace Debugger.Windows
{
    using Debugger.Model;
    using Debugger.UI.Adorners;

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// DockItemControlBar.xaml 的交互逻辑
    /// </summary>
    [NotAPI]
    public partial class DockItemControlBar : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Border colour when the pointer is not over the bar and the item is not folded.
        /// </summary>
        private static System.Windows.Media.Brush borderUnselecttedBrush = Debugger.Viewer.View.CoreHelper.ToBrush("#60f0f0f0");

        private static System.Windows.Media.Brush trangleUnselecttedBrush = Debugger.Viewer.View.CoreHelper.ToBrush("#c0c0c0");
        private static System.Windows.Media.Brush borderSelecttedBrush = Debugger.Viewer.View.CoreHelper.ToBrush("#f0f0f0");
        private static System.Windows.Media.Brush trangleSelecttedBrush = Debugger.Viewer.View.CoreHelper.ToBrush("#f0f0f0");
        /// <summary>
        /// Used for both the border and the triangle while the item is folded, so the folded state
        /// stays marked after the pointer leaves.
        /// </summary>
        private static System.Windows.Media.Brush trangleFoldBrush = Debugger.Viewer.View.CoreHelper.ToBrush("#ADFF2F");

        public static readonly DependencyProperty ContentOneProperty =
        DependencyProperty.Register("ContentOne", typeof(object), typeof(DockItemControlBar));

        public static readonly DependencyProperty ContentOneTemplateProperty =
        DependencyProperty.Register("ContentOneTemplate", typeof(DataTemplate), typeof(DockItemControlBar));

        public object ContentOne
        {
            get
            {
                return GetValue(ContentOneProperty);
            }
            set
            {
                SetValue(ContentOneProperty, value);
            }
        }

        public System.Windows.DataTemplate ContentOneTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(ContentOneTemplateProperty); }
            set { SetValue(ContentOneTemplateProperty, value); }
        }


        /// <summary>
        /// Wraps whatever Content the XAML supplied in a stretched Border and Grid, with a
        /// ContentPresenter holding the old content. The local border here is a new object and not
        /// the named border field that the hover and fold handlers recolour.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Border border = new Border();
            border.VerticalAlignment = VerticalAlignment.Stretch;
            border.HorizontalAlignment = HorizontalAlignment.Stretch;
            Grid g = new Grid();
            ContentPresenter cp = new ContentPresenter();
            cp.Content = this.Content;
            g.Children.Add(cp);
            border.Child = g;
            this.Content = border;
        }


        public IDockItem DockItem { get => dockItem; set => dockItem = value; }
        private IDockItem dockItem = null;

        #region constructor

        /// <summary>
        /// 构造函数
        /// </summary>
        public DockItemControlBar()
        {
            this.InitializeComponent();
            // Bindings in the XAML resolve ContentOne and ContentOneTemplate against the control
            // itself.
            this.DataContext = this;
        }

        #endregion constructor

        /// <summary>
        /// Must run before any button is used, because every handler and BtnInit dereference
        /// dockItem. whole=false always hides the icon and title. With whole=true, the parent
        /// decides. A Grid parent with more than one column hides them, and so does a StackPanel
        /// holding more than one child. If the bar is the only child of a StackPanel, that panel's
        /// Grid parent is checked for more than one column. For example, a StackPanel holding three
        /// bars hides the title in all three. If Parent is null at call time, none of the branches
        /// apply and the title stays visible.
        /// </summary>
        public void Init(IDockItem dockItem, bool whole = true)
        {
            this.dockItem = dockItem;
            // Reassigning each property to itself runs its setter again; in DockUserControl that
            // raises PropertyChanged for IconText and Title.
            dockItem.IconText = dockItem.IconText;
            dockItem.Title = dockItem.Title;
            this.TBK_Icon.Text = Debugger.Items.Common.ToIconFormat(dockItem.IconText);
            this.TBK_Title.Text = dockItem.Title;
            this.BtnInit();
            if (!whole)
            {
                // Setting column 0 to zero width removes the icon/title area from the layout, not
                // just its text.
                MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                this.TBK_Icon.Visibility = Visibility.Collapsed;
                this.TBK_Title.Visibility = Visibility.Collapsed;
            }
            else
            {

                Grid panel = this.Parent as Grid;
                if (panel != null)
                {
                    if (panel.ColumnDefinitions.Count > 1)
                    {
                        MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                        this.TBK_Icon.Visibility = Visibility.Collapsed;
                        this.TBK_Title.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    StackPanel stackPanel = this.Parent as StackPanel;
                    if (stackPanel != null)
                    {

                        if (stackPanel.Children.Count != 1)
                        {
                            MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                            this.TBK_Icon.Visibility = Visibility.Collapsed;
                            this.TBK_Title.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            Grid verticalPanel = stackPanel.Parent as Grid;
                            if (verticalPanel != null)
                            {
                                if (verticalPanel.ColumnDefinitions.Count > 1)
                                {
                                    MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                                    this.TBK_Icon.Visibility = Visibility.Collapsed;
                                    this.TBK_Title.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }
            }
            // Pushes the item's stored top-most and max state onto its floating window, if it has
            // one, so the window matches the item when the bar is attached.
            if (dockItem.DockWin != null)
            {
                dockItem.DockWin.Topmost = dockItem.TopMost;
                dockItem.DockWin.MaxFlag = dockItem.MaxFlag;
            }
        }

        /// <summary>
        /// Each binding uses dockItem as its source, so dockItem must already be set. Each lambda
        /// passed as ConverterParameter ignores its argument and reads this.dockItem.Mode directly.
        /// Calling this again replaces the earlier bindings, because SetBinding overwrites a
        /// property's existing binding. The resulting visibility table is as follows. The border
        /// and the dock button are visible only in Control mode. The top-most, minimise and
        /// maximise buttons are visible in Windows and NotDock modes. Any other mode value
        /// collapses everything.
        /// </summary>
        public void BtnInit()
        {
            this.border.SetBinding(System.Windows.UIElement.VisibilityProperty, new System.Windows.Data.Binding("Mode")
            {
                Source = this.dockItem,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = Converter.XConverter.FuncToObjectActionConverter,
                ConverterParameter = new System.Func<object, object>(a =>
                {
                    // Border frame around the bar is shown only while docked as a control.
                    if (this.dockItem.Mode == ModeEnum.Control)
                        return System.Windows.Visibility.Visible;
                    else if (this.dockItem.Mode == ModeEnum.Windows)
                        return System.Windows.Visibility.Collapsed;
                    else if (this.dockItem.Mode == ModeEnum.NotDock)
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Collapsed;
                })
            });
            // A MultiBinding on both Mode and TopMost makes this lambda run again when either one
            // changes, keeping the pin glyph in step with TopMost as well as with the mode.
            System.Windows.Data.MultiBinding mb = new System.Windows.Data.MultiBinding();
            mb.Converter = Converter.XConverter.FuncToObjectActionMultiConverter;
            mb.Mode = System.Windows.Data.BindingMode.OneWay;
            mb.Bindings.Add(new System.Windows.Data.Binding("Mode") { Source = this.dockItem, Mode = System.Windows.Data.BindingMode.OneWay });
            mb.Bindings.Add(new System.Windows.Data.Binding("TopMost") { Source = this.dockItem, Mode = System.Windows.Data.BindingMode.OneWay });
            mb.ConverterParameter = new System.Func<object, object>(a =>
            {
                // Besides returning the button's visibility, the lambda also sets the button glyph
                // and the dockModeLine visibility as side effects.
                if (this.dockItem.TopMost)
                {
                    this.Btn_TopMostChanged.FIcon3 = "\ue966";
                }
                else
                {
                    this.Btn_TopMostChanged.FIcon3 = "\ue70b";
                }
                // In Control mode the mode line is shown and the top-most button hidden; Windows
                // and NotDock invert both.
                if (this.dockItem.Mode == ModeEnum.Control)
                {
                    this.dockModeLine.Visibility = System.Windows.Visibility.Visible;
                    return System.Windows.Visibility.Collapsed;
                }
                else if (this.dockItem.Mode == ModeEnum.Windows)
                {
                    this.dockModeLine.Visibility = System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }
                else if (this.dockItem.Mode == ModeEnum.NotDock)
                {
                    this.dockModeLine.Visibility = System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            });
            this.Btn_TopMostChanged.SetBinding(System.Windows.UIElement.VisibilityProperty, mb);

            this.Btn_DockChanged.SetBinding(System.Windows.UIElement.VisibilityProperty, new System.Windows.Data.Binding("Mode")
            {
                Source = this.dockItem,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = Converter.XConverter.FuncToObjectActionConverter,
                ConverterParameter = new System.Func<object, object>(a =>
                {
                    if (this.dockItem.Mode == ModeEnum.Control)
                        return System.Windows.Visibility.Visible;
                    else if (this.dockItem.Mode == ModeEnum.Windows)
                        return System.Windows.Visibility.Collapsed;
                    else if (this.dockItem.Mode == ModeEnum.NotDock)
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Collapsed;
                })
            });


            this.Btn_Min.SetBinding(System.Windows.UIElement.VisibilityProperty, new System.Windows.Data.Binding("Mode")
            {
                Source = this.dockItem,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = Converter.XConverter.FuncToObjectActionConverter,
                ConverterParameter = new System.Func<object, object>(a =>
                {
                    if (this.dockItem.Mode == ModeEnum.Control)
                        return System.Windows.Visibility.Collapsed;
                    else if (this.dockItem.Mode == ModeEnum.Windows)
                        return System.Windows.Visibility.Visible;
                    else if (this.dockItem.Mode == ModeEnum.NotDock)
                        return System.Windows.Visibility.Visible;
                    return System.Windows.Visibility.Collapsed;
                })
            });


            this.Btn_Max.SetBinding(System.Windows.UIElement.VisibilityProperty, new System.Windows.Data.Binding("Mode")
            {
                Source = this.dockItem,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = Converter.XConverter.FuncToObjectActionConverter,
                ConverterParameter = new System.Func<object, object>(a =>
                {
                    if (this.dockItem.Mode == ModeEnum.Control)
                        return System.Windows.Visibility.Collapsed;
                    else if (this.dockItem.Mode == ModeEnum.Windows)
                        return System.Windows.Visibility.Visible;
                    else if (this.dockItem.Mode == ModeEnum.NotDock)
                        return System.Windows.Visibility.Visible;
                    return System.Windows.Visibility.Collapsed;
                })
            });
        }


        /// <summary>
        /// Asks the main window to undock this item; only reachable while the dock button is
        /// visible, which is Control mode.
        /// </summary>
        private void DockChanged(object sender, RoutedEventArgs e)
        {
            Debugger.Model.DataModel.mainWin.DockOutSide(this.dockItem);

        }

        /// <summary>
        /// Does nothing when the item has no floating window. Otherwise it flips TopMost and
        /// applies it to that window. The glyph is set here directly as well as by the
        /// multi-binding.
        /// </summary>
        private void TopMostChanged(object sender, RoutedEventArgs e)
        {
            if (dockItem.DockWin != null)
            {
                dockItem.TopMost = !dockItem.TopMost;
                dockItem.DockWin.Topmost = dockItem.TopMost;
                if (dockItem.DockWin.Topmost)
                {
                    this.Btn_TopMostChanged.FIcon3 = "\ue966";
                }
                else
                {
                    this.Btn_TopMostChanged.FIcon3 = "\ue70b";
                }
            }
        }

        /// <summary>
        /// Both window buttons forward to the floating window's own click handlers, which keeps one
        /// code path for minimise and maximise.
        /// </summary>
        private void Min(object sender, RoutedEventArgs e)
        {
            if (dockItem.DockWin != null)
                dockItem.DockWin.Btn_Min_Click();
        }

        private void Max(object sender, RoutedEventArgs e)
        {
            if (dockItem.DockWin != null)
                dockItem.DockWin.Btn_Max_Click();
        }

        /// <summary>
        /// Closing depends on mode. A floating window (Windows) is docked back into the main window
        /// rather than destroyed. A docked control is closed through the main window. A NotDock
        /// item is closed through the main window and then its own window is closed too. Any other
        /// mode does nothing. Sender and args are not read, so DockUserControl.Close calls this
        /// with nulls.
        /// </summary>
        public void Close(object sender, RoutedEventArgs e)
        {
            if (dockItem.Mode == ModeEnum.Windows)
            {
                Model.DataModel.mainWin.DockInSide(dockItem);
            }
            else if (dockItem.Mode == ModeEnum.Control)
            {
                Model.DataModel.mainWin.DockClose(dockItem);
            }
            else if (dockItem.Mode == ModeEnum.NotDock)
            {
                Model.DataModel.mainWin.DockClose(dockItem);
                if (dockItem.DockWin != null)
                    dockItem.DockWin.Close();
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            border.BorderBrush = borderSelecttedBrush;
            triangle.Fill = trangleSelecttedBrush;
        }

        /// <summary>
        /// Restores the fold colour rather than the plain colour when folded, so hovering doesn't
        /// erase the folded marking.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.dockItem.Fold)
            {
                this.border.BorderBrush = trangleFoldBrush;
                this.triangle.Fill = trangleFoldBrush;
            }
            else
            {
                border.BorderBrush = borderUnselecttedBrush;
                triangle.Fill = trangleUnselecttedBrush;
            }
        }

        /// <summary>
        /// Clicking the border toggles Fold; in DockUserControl, the Fold setter collapses or
        /// restores the content row. Folding turns the triangle to 0° and applies the fold colour.
        /// Unfolding turns it to 180° and leaves the colours to the next MouseLeave, since the
        /// pointer is still over the bar.
        /// </summary>
        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.dockItem.Fold = !this.dockItem.Fold;
            if (this.dockItem.Fold)
            {
                this.triangleTrans.Angle = 0;
                this.border.BorderBrush = trangleFoldBrush;
                this.triangle.Fill = trangleFoldBrush;
            }
            else
            {
                this.triangleTrans.Angle = 180;
            }
        }
    }
}
