/*
 * Shows one owner's cargo areas in LV_Selectted and passes the chosen area, together with the
 * owner list, to the Editor control. When built from an owner list, the window copies the first
 * owner's CargoAreas into LV_Selectted on load and then keeps the list in step with later changes
 * to that collection. When built from a single container, it hands that container straight to
 * Editor and collapses the first column of SecondGrid. Owners and the selected item are sent to
 * Editor again whenever either of them changes.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// CargoSelecttorWin.xaml 的交互逻辑
    /// </summary>
    public partial class CargoSelecttorWin : Window
    {
        /// <summary>
        /// Owners must hold at least one entry, because Owners[0] throws on an empty list. Setting
        /// Owners here also forwards the list to Editor.MultiOwner through its setter.
        /// </summary>
        public CargoSelecttorWin(List<ICargoAreaOwner> owners)
        {            
            InitializeComponent();
            Owners = owners;
            FirstOwner = Owners[0];
        }

        /// <summary>
        /// This constructor never sets Owners or FirstOwner, so Editor.MultiOwner receives null and
        /// Window_Loaded adds no areas.
        /// </summary>
        public CargoSelecttorWin(ICargosContainer container)
        {
            InitializeComponent();
            this.Editor.SelecttedContainer = container;
            this.Editor.MultiOwner = Owners;
            this.SecondGrid.ColumnDefinitions[0].Width = new GridLength(0);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The existing areas are copied before the handler is subscribed, so later
            // notifications only apply their changes on top of this snapshot.
            if (FirstOwner?.CargoAreas != null)
            {
                foreach (ICargoArea c in FirstOwner.CargoAreas)
                    this.LV_Selectted.Items.Add(c);
                FirstOwner.CargoAreas.CollectionChanged += CargoAreas_CollectionChanged;
            }
        }

        private void CargoAreas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // WPF lists may only be changed on the thread that owns them, so the edits go to
            // RunByUiThread as a delegate. Replace and Move actions are not handled.
            ThreadInvoker.Instance.RunByUiThread(delegate
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (object c in e.NewItems)
                        this.LV_Selectted.Items.Add(c);
                }
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (object c in e.OldItems)
                        this.LV_Selectted.Items.Remove(c);
                }
                // A Reset carries no item lists, so the view is rebuilt from
                // FirstOwner.CargoAreas.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    this.LV_Selectted.Items.Clear();
                    foreach (ICargoArea c in FirstOwner.CargoAreas)
                        this.LV_Selectted.Items.Add(c);
                }
            });
        }

        List<ICargoAreaOwner> owners = null;
        /// <summary>
        /// The null check on Editor keeps the setter usable before the named controls exist.
        /// </summary>
        public List<ICargoAreaOwner> Owners { get { return owners; } set { owners = value; if (Editor != null) Editor.MultiOwner = Owners; } }
        private ICargoAreaOwner FirstOwner { get; set; }

        private void CB_OwnerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns only after the button is released, so a synthetic MouseLeftButtonUp
            // is raised afterwards for handlers that wait for that event.
            e.Handled = true;
            this.DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }
        #region 最大化、最小化、关闭

        /// <summary>
        /// 标记窗口的最大化状态，True为最大化，False为默认大小
        /// </summary>
        public bool MaxFlag { set; get; }
        /// <summary>
        /// 窗口最小化方法。先给WindowState赋值为Minimize
        /// </summary>
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 窗口最大化方法
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;
            // MaxFlag gives the direction of the toggle: when false, the current bounds are saved
            // and the window fills SystemParameters.WorkArea; when true, the saved bounds are
            // restored. WindowState is set to Normal first so that these manual bounds take
            // effect.
            if (MaxFlag == false)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                // ActualWidth and ActualHeight hold the rendered size even when Width and Height
                // were never set.
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;

                MaxFlag = true;
            }
            else
            {
                // If the saved bounds also fill the work area exactly, it is centred at 800x600.
                // For example, a 1920x1040 work area gives Left 560 and Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left &&
                topPrev == SystemParameters.WorkArea.Top &&
                heightPrev == SystemParameters.WorkArea.Height &&
                widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                MaxFlag = false;
            }
        }

        /// <summary>
        /// 窗口关闭方法
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// These are the bounds Max saves before filling the work area, and they stay 0 until the
        /// first maximise.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;

        private void LV_Selectted_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection leaves Editor on its last container. An item that is not an
            // ICargosContainer reaches Editor as null.
            if (LV_Selectted.SelectedItem == null) return;
            this.Editor.SelecttedContainer = LV_Selectted.SelectedItem as ICargosContainer;
            this.Editor.MultiOwner = Owners;
        }
    }
}
