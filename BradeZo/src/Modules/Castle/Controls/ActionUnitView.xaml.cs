/*
 * Shows one node of a workflow tree, an IActionUnitDefine, inside the castle editor. On load it
 * builds one nested ActionUnitView for each child define and one ParaView for each parameter
 * relation. After that it keeps the child list in step through the define's add and remove events,
 * and shows Fault, EntityRunning and EntityResultString changes. Clicks find the CastleEditor by
 * walking Parent links up to the WorkFlowView, then set which container and index the block area
 * should insert into. Parent, ParentModel and ActionUnitDefine must be set before the control
 * loads.
 */
using Microsoft.Win32;
using BradeZo.Model;
using BradeZo.Modules.Castle.Windows;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Modules.Castle.Controls
{
    public static class ViewHelper
    {
        /// <summary>
        /// Climbs Parent links until it reaches a WorkFlowView and returns that view's Parent as a
        /// CastleEditor. It returns null if a Parent link is null or if the WorkFlowView's parent
        /// is not a CastleEditor.
        /// </summary>
        public static CastleEditor GetRoot(this IContainerView view)
        {
            if (view is WorkFlowView)
                return (view as WorkFlowView).Parent as CastleEditor;
            // Recursion stops at the first WorkFlowView, and a null Parent ends it through the
            // null-conditional call.
            return view.Parent?.GetRoot();
        }
    }
    /// <summary>
    /// ActionUnitView.xaml 的交互逻辑
    /// </summary>
    public partial class ActionUnitView : UserControl, IContainerView
    {
        /// <summary>
        /// The brushes are static, so every ActionUnitView shares the same instances. The border
        /// brushes are applied on Fault changes and the title brushes on EntityRunning changes.
        /// </summary>
        private static Brush FaultColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#D02000");
        private static Brush NormalColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#606060");
        private static Brush TitleRunningColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#3B5AA3");
        private static Brush TitleNormalColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#3B5AA3");

        /// <summary>
        /// 已收缩颜色
        /// </summary>
        private static Brush CollapsedColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#FFD400");
        /// <summary>
        /// 未收缩颜色
        /// </summary>
        private static Brush NoCollapsedColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#b0b0b0");

        /// <summary>
        /// 延时任务变量
        /// </summary>
        DelayTask delayTask = new DelayTask(200, true);

        /// <summary>
        /// This is a separate instance from delayTask, so cancelling the hover action on mouse
        /// leave does not cancel a pending syntax check.
        /// </summary>
        DelayTask delayTaskUI = new DelayTask(200, true);

        public ActionUnitView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 功能块定义
        /// </summary>
        public IActionUnitDefine ActionUnitDefine { get; set; }

        /// <summary>
        /// 父容器
        /// </summary>
        public IContainer ParentModel { get; set; }

        /// <summary>
        /// 父容器视图
        /// </summary>
        public IContainerView Parent { get; set; }


        /// <summary>
        /// Revealing the '+' button is handed to delayTaskUI instead of being applied at once.
        /// Btn_AddNewAction_MouseLeave cancels it and restores the hidden state with an 8-unit
        /// strip.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            delayTaskUI.Action(() => {
                Btn_AddNewAction.Visibility = System.Windows.Visibility.Visible;
                HoverBang.Height = 26;
            });
        }

        private void Btn_AddNewAction_MouseLeave(object sender, MouseEventArgs e)
        {
            delayTaskUI.Cancel();
            Btn_AddNewAction.Visibility = System.Windows.Visibility.Hidden;
            HoverBang.Height = 8;
        }

        /// <summary>
        /// 点击“+”功能块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_AddNewAction_Click(object sender, RoutedEventArgs e)
        {
            // Makes this unit itself the insertion container, with IndexOfParent -1.
            // Border_MouseLeftButtonDown instead makes the parent container the target.
            if (this.GetRoot() != null)
            {
                this.GetRoot().AddSelectedContainer = this.ActionUnitDefine;
                this.GetRoot().IndexOfParent = -1;
                this.GetRoot().ShowBlocksArea();
            }
        }

        /// <summary>
        /// 点击父功能块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.GetRoot() != null)
            {
                this.GetRoot().AddSelectedContainer = ParentModel;
                // IndexOfParent is the slot just after this unit among its siblings: if this unit
                // sits at index 2 of ParentModel.UnitDefines, the value is 3. ParentModel must be
                // set, since it is dereferenced here.
                this.GetRoot().IndexOfParent = ParentModel.UnitDefines.IndexOf(this.ActionUnitDefine) + 1;
                this.GetRoot().ShowBlocksArea();
            }
        }

        /// <summary>
        /// 加载完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ActionUnitDefine must be assigned before the control loads, because every line here
            // reads it without a null check.
            this.CBK_Enable.IsChecked = this.ActionUnitDefine.Enable;
            this.TB_IDString.Text = this.ActionUnitDefine.IDString;
            this.TBK_Name.Text = this.ActionUnitDefine.GenerateBy.Name;
            this.TBK_Comments.Text = this.ActionUnitDefine.Comments;

            if (this.ActionUnitDefine.Collapsed == true)
                this.Btn_Collapsed.Foreground = CollapsedColor;
            else if (this.ActionUnitDefine.Collapsed == false)
                this.Btn_Collapsed.Foreground = NoCollapsedColor;

            // Each child define gets its own ActionUnitView, which builds its own children when it
            // loads. The whole subtree is therefore produced recursively, one level per Loaded
            // event.
            foreach (var item in this.ActionUnitDefine.UnitDefines)
            {
                var view = new ActionUnitView();
                view.Parent = this;
                view.ParentModel = this.ActionUnitDefine;
                view.ActionUnitDefine = item;
                this.ChildrenContainer.Children.Add(view);
            }

            // The add hint is shown only while there are no child units;
            // ActionUnitDefine_UnitDeinesAdd and ActionUnitDefine_UnitDeinesRemoved keep it in
            // step afterwards.
            this.Show_AddNewAction.Visibility = this.ActionUnitDefine.UnitDefines?.Count > 0 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;

            DelayCheck();

            foreach (var item in this.ActionUnitDefine.ParaRelations)
            {
                var view = new ParaView();
                view.ParentModel = this.ActionUnitDefine;
                view.ParaRelation = item;
                this.ParasContainer.Children.Add(view);
            }
            if (this.ParasContainer.Children.Count == 0)
                this.Border_ParasContainer.Visibility = System.Windows.Visibility.Hidden;

            // Only defines whose generator is asynchronous keep the area for adding child units.
            if (!this.ActionUnitDefine.GenerateBy.IsAsync)
            {
                this.Border_AddNewAction.Visibility = System.Windows.Visibility.Hidden;
            }

            // These subscriptions come after the initial children are built, so later additions
            // and removals reach the view only through these events.
            this.ActionUnitDefine.UnitDeinesAdd += ActionUnitDefine_UnitDeinesAdd;
            this.ActionUnitDefine.UnitDeinesRemoved += ActionUnitDefine_UnitDeinesRemoved;
            this.ActionUnitDefine.UnitDeinesClear += ActionUnitDefine_UnitDeinesClear;
            this.ActionUnitDefine.PropertyChanged += ActionUnitDefine_PropertyChanged;
        }

        private void ActionUnitDefine_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only three property names are handled, and any other change is ignored. A fault
            // raises the border thickness from 1 to 1.5 and switches it to FaultColor; clearing
            // the fault restores both.
            if (e.PropertyName == nameof(this.ActionUnitDefine.Fault))
            {
                if (this.ActionUnitDefine.Fault)
                {
                    this.MainBorder.BorderThickness = new Thickness(1.5);
                    this.MainBorder.BorderBrush = FaultColor;
                }
                else
                {
                    this.MainBorder.BorderThickness = new Thickness(1);
                    this.MainBorder.BorderBrush = NormalColor;
                }
            }
            else if (e.PropertyName == nameof(this.ActionUnitDefine.EntityRunning))
            {
                if (this.ActionUnitDefine.EntityRunning)
                    this.TitleBorder.Background = TitleRunningColor;
                else
                    this.TitleBorder.Background = TitleNormalColor;
            }
            else if (e.PropertyName == nameof(this.ActionUnitDefine.EntityResultString))
            {
                this.TBK_RunningResult.Text = this.ActionUnitDefine.EntityResultString;
            }
        }

        /// <summary>
        /// 延时语法检查
        /// </summary>
        public void DelayCheck()
        {
            // Queues a syntax check of this unit through delayTask instead of running it
            // immediately. It is called after load and after every child add or remove.
            delayTask.Action(()=> 
            {
                WorkFlowHelper.CheckSyntax(this.ActionUnitDefine);
            });
        }
        /// <summary>
        /// 功能块清理完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActionUnitDefine_UnitDeinesClear(object sender, UnitDeinesClearEventArgs e)
        {
        }
        /// <summary>
        /// 删除功能块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActionUnitDefine_UnitDeinesRemoved(object sender, UnitDeinesRemovedEventArgs e)
        {
            UIElement removeItem = null;
            // Matches the child view by reference to the removed define and stops at the first
            // match. The removal happens after the loop, because changing Children while
            // enumerating it would throw.
            foreach (var item in this.ChildrenContainer.Children)
            {
                var view = item as ActionUnitView;
                if (view != null)
                {
                    if (view.ActionUnitDefine == e.Removed)
                    {
                        removeItem = item as UIElement;
                        break;
                    }
                }
            }
            //删除该子功能块
            if (removeItem != null)
                this.ChildrenContainer.Children.Remove(removeItem);
            //没有子功能块了,显示添加提示
            if (this.ChildrenContainer.Children.Count == 0)
                this.Show_AddNewAction.Visibility = System.Windows.Visibility.Visible;

            DelayCheck();
        }

        /// <summary>
        /// 新增功能块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActionUnitDefine_UnitDeinesAdd(object sender, UnitDeinesAddEventArgs e)
        {
            // Idx -1 appends the new view, and any other value inserts it at that position. That
            // position matches the model order only while ChildrenContainer holds one view per
            // child define, in the same order. For Idx 1, the new view lands between the first and
            // second existing children.
            var viwe = new ActionUnitView();
            viwe.Parent = this;
            viwe.ParentModel = this.ActionUnitDefine;
            viwe.ActionUnitDefine = e.Added;
            if (e.Idx == -1)
                this.ChildrenContainer.Children.Add(viwe);
            else
                this.ChildrenContainer.Children.Insert(e.Idx, viwe);
            this.Show_AddNewAction.Visibility = System.Windows.Visibility.Hidden;

            DelayCheck();
        }

        /// <summary>
        /// 点击收缩内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Collapsed_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing sets grid rows 1 and 2 to zero height, hiding their content. Expanding
            // restores row 1 to Auto and row 2 to Star. The define's Collapsed flag is updated as
            // well, so the state lives on the model.
            if (this.ActionUnitDefine.Collapsed == false)
            {
                this.ActionUnitDefine.Collapsed = true;
                this.Btn_Collapsed.Foreground = CollapsedColor;
                this.MainGrid.RowDefinitions[1].Height = new GridLength(0);
                this.MainGrid.RowDefinitions[2].Height = new GridLength(0);
            }
            else if (this.ActionUnitDefine.Collapsed == true)
            {
                this.ActionUnitDefine.Collapsed = false;
                this.Btn_Collapsed.Foreground = NoCollapsedColor;
                this.MainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Auto);
                this.MainGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// 点击删除功能块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Only the model is changed here, through the direct parent's RemoveChild. The view
            // disappears when the parent view's ActionUnitDefine_UnitDeinesRemoved handler
            // receives the removal. A unit without a DirectParent is left as it is.
            if (MessageBox.Show("请问是否确认删除该功能块？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (this.ActionUnitDefine.DirectParent != null)
                    this.ActionUnitDefine.DirectParent.RemoveChild(this.ActionUnitDefine);
            }
        }
    }
}
