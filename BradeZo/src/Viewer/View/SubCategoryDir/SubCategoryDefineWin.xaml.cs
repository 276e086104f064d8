/*
 * An editor for the shared SubCategoryCollection.Instance. LV lists the categories. Selecting one
 * fills the name box, selects its children on the global canvas, and lists them in LV_Children.
 * The Add, Modify and Remove buttons each check authority first. Add and Modify set the Added or
 * Modified state that Apply then commits: a new category is added, or the selected one is renamed
 * through the collection's Modify together with its old name. Drag, Min, Max and Close behave as
 * in the create window.
 */
using BradeZo.Items;
using BradeZo.Modules.Authority;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Viewer.View.SubCategoryDir
{
    /// <summary>
    /// SubCategoryDefineWin.xaml 的交互逻辑
    /// </summary>
    public partial class SubCategoryDefineWin : Window
    {
        public SubCategoryDefineWin() => this.InitializeComponent();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A OneWay binding to SubCategorys, so the list follows changes the collection
            // reports.
            LV.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SubCategorys")
            {
                Source = SubCategoryCollection.Instance,
                Mode = BindingMode.OneWay
            });
        }
        /// <summary>
        /// The child last chosen in LV_Children. A selection that becomes null leaves the previous
        /// value in place.
        /// </summary>
        IItem selectItem = null;
        private void LV_Children_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_Children.SelectedItem == null) return;
            selectItem = LV_Children.SelectedItem as IItem;

        }

        #region 库
        ISubCategory selectted = null;
        /// <summary>
        /// Clicking a row drops any pending Add and marks that row as Modified, so Apply right
        /// after a click renames it.
        /// </summary>
        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV.SelectedItem == null) return;
            selectted = LV.SelectedItem as ISubCategory;
            if (Added != null) Added = null;
            ShowSelectted();
            Modified = selectted;

        }
        /// <summary>
        /// Added holds a new category that is not yet in the collection. Modified holds the
        /// selected one being edited. Apply prefers Added when choosing which object gets the name.
        /// </summary>
        ISubCategory Added { get; set; } = null;
        ISubCategory Modified { get; set; } = null;

        /// <summary>
        /// Clearing the ItemsSource binding makes LV_Children stop showing the previous category's
        /// children.
        /// </summary>
        public void DefaultShow()
        {
            (Common.FindChild<TextBox>(TB_Name)).Text = "";
            BindingOperations.ClearAllBindings(LV_Children);
        }
        /// <summary>
        /// Replaces the canvas selection with the views of this category's children, invalidates
        /// each, redraws the selection rectangle, then binds LV_Children to the same Children.
        /// </summary>
        public void ShowSelectted()
        {
            if (selectted == null) return;
            (Common.FindChild<TextBox>(TB_Name)).Text = selectted.Name;

            // The selection is cleared first so that only this category's children stay selected.
            Model.Global.Canvas.ItemSelecttion.Clear();
            foreach (IItem item in selectted.Children)
            {
                Model.Global.Canvas.ItemSelecttion.Add(item.View);
                item.View.SafeInvalidate();
            }
            Model.Global.Canvas.DrawSelecttionRectangle();
            LV_Children.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Children")
            {
                Source = selectted,
                Mode = BindingMode.OneWay
            });
        }
        /// <summary>
        /// Needs Create authority. The new SubCategory joins the collection only when Apply runs.
        /// </summary>
        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Create))
                return;
            Added = new SubCategory();
            DefaultShow();
        }
        /// <summary>
        /// Needs Modify authority and a selected category. It re-shows that category and cancels
        /// any pending Add.
        /// </summary>
        private void Btn_Modify_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Modify))
                return;
            if (selectted == null) return;
            ShowSelectted();
            Added = null;
            Modified = selectted;
        }

        /// <summary>
        /// After confirmation, the selected category is removed from the shared collection, and LV
        /// updates through its binding.
        /// </summary>
        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Delete))
                return;
            if (selectted == null) return;

            if (MessageBox.Show("确定删除该项该操作不可恢复".Map(), "警告".Map(), MessageBoxButton.YesNo) == MessageBoxResult.No) return;

            SubCategoryCollection.Instance.Remove(selectted as SubCategory);
            DefaultShow();
        }

        /// <summary>
        /// Needs both a selected category and a selected child. Only that child is taken out of the
        /// category's Children.
        /// </summary>
        private void Btn_RemoveChild_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Delete))
                return;
            if (selectted == null || selectItem == null) return;

            if (MessageBox.Show("确定删除该项该操作不可恢复".Map(), "警告".Map(), MessageBoxButton.YesNo) == MessageBoxResult.No) return;

            selectted.Remove(selectItem);
        }


        /// <summary>
        /// Apply needs Modify authority, a pending Add or Modify, and a non-empty name. It then
        /// writes the name and commits to the collection.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Modify))
                return;
            if (Added == null && Modified == null) return;

            //名称未填写
            if (string.IsNullOrEmpty((Common.FindChild<TextBox>(TB_Name)).Text))
            {
                MessageBox.Show("名称不可为空".Map());
                return;
            }

            // The old name is captured before it is overwritten, because Modify receives it.
            // Renaming "A" to "B" passes oldName "A".
            string oldName = Modified?.Name;

            ISubCategory Now = null;
            if (Added != null)
            {
                Now = Added;
            }
            else if (Modified != null)
            {
                //名称重复
                string nameTest = (Common.FindChild<TextBox>(TB_Name)).Text;
                // The duplicate check runs only on the modify path. A match that is the edited
                // category itself is allowed, so saving an unchanged name passes.
                SubCategory sc = SubCategoryCollection.Instance.SubCategorys.Where(x => x.Name == nameTest).FirstOrDefault();
                if (sc != null && sc != Modified)
                {
                    MessageBox.Show("名称已存在请更换名称后重试".Map());
                    return;
                }

                Now = Modified;
            }

            //新的或修改的
            Now.Name = (Common.FindChild<TextBox>(TB_Name)).Text;

            #region 触发需要联动的控件事件
            //添加库
            if (Added != null) SubCategoryCollection.Instance.Add(Added as SubCategory);
            //修改库
            if (Modified != null) SubCategoryCollection.Instance.Modify(Modified as SubCategory, oldName);

            // All state is reset after committing. Setting SelectedIndex to -1 fires
            // LV_SelectionChanged, which returns early on a null item, so the state stays cleared.
            selectted = null;
            Added = null;
            Modified = null;
            LV.SelectedIndex = -1;
            return;

            #endregion

        }
        #endregion

        #region 窗体客户区的事件函数
        /// <summary>
        /// The same drag handling as the create window: DragMove blocks until release, then a
        /// left-button-up is raised by hand.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //设置事件处理完毕
            e.Handled = true;
            //若客户区按下鼠标拖动窗体
            base.DragMove();
            //当客户区的鼠标抬起需要手动触发并告诉其他控件该事件被处理
            base.RaiseEvent(
            new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = Window.MouseLeftButtonUpEvent
            }
            );
        }
        #endregion
        #region 最大最小和关闭按钮点击方法
        /// <summary>
        /// MaxFlag and the saved bounds let Max toggle between filling the work area and the
        /// previous bounds.
        /// </summary>
        public bool MaxFlag { get; set; } = false;
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                //1.设置位置
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                //2.设置宽高(任务栏以上区域)
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // Saved bounds equal to the work area fall back to 800x600 centred. A 1366x728
                // work area gives Left 283, Top 64.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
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
        /// Closing discards any pending Add or Modify that was not applied.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        #endregion
    }
}
